// Stand-in for the translation service: a SOAP 1.1 server on 127.0.0.1 (port given as the
// first argument, path /v1/Soap.svc) answering LanguageService's Translate. It translates word
// by word from glossary.txt, whose first row names the languages of its columns; words it lacks
// stay as they are.
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

class Program
{
    const string Ns = "http://api.microsofttranslator.com/v1/soap.svc";

    static string[][] glossary;

    static void Main(string[] args)
    {
        string[] rows = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "glossary.txt"));
        glossary = Array.ConvertAll(rows, row => row.Split('\t'));
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/v1/Soap.svc/");
        listener.Start();
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string reply;
            try
            {
                if (context.Request.Headers["SOAPAction"] != "\"" + Ns + "/LanguageService/Translate\"")
                {
                    throw new InvalidOperationException("Unknown SOAPAction " + context.Request.Headers["SOAPAction"]);
                }
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
                ns.AddNamespace("t", Ns);
                XmlNode call = request.SelectSingleNode("//t:Translate", ns);
                string result = TranslateText(call.SelectSingleNode("t:text", ns).InnerText,
                    call.SelectSingleNode("t:from", ns).InnerText, call.SelectSingleNode("t:to", ns).InnerText);
                reply = "<TranslateResponse xmlns=\"" + Ns + "\"><TranslateResult>" + SecurityElement.Escape(result) + "</TranslateResult></TranslateResponse>";
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                reply = "<s:Fault><faultcode>s:Client</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></s:Fault>";
            }
            byte[] body = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + reply + "</s:Body></s:Envelope>");
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    static string TranslateText(string text, string from, string to)
    {
        int fromColumn = Column(from), toColumn = Column(to);
        string[] words = text.Split(' ');
        for (int w = 0; w < words.Length; w++)
        {
            foreach (string[] row in glossary)
            {
                if (row[fromColumn] == words[w].ToLowerInvariant())
                {
                    words[w] = row[toColumn];
                    break;
                }
            }
        }
        return string.Join(" ", words);
    }

    static int Column(string culture)
    {
        int column = Array.IndexOf(glossary[0], culture.Split('-')[0].ToLowerInvariant());
        if (column < 0)
        {
            throw new ArgumentException("Language not supported: " + culture);
        }
        return column;
    }
}
