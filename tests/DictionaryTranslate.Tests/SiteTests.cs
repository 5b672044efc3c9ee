using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DictionaryTranslate.Tests
{
    /// <summary>
    /// Starts the site with stubs/start and stops it with stubs/stop.
    /// </summary>
    public class Site : IDisposable
    {
        public const string Url = "http://127.0.0.1:8089";
        /// <summary>
        /// The folder five levels above the test binary's is taken as the repository root; the
        /// scripts, run/site and run/translator.pid are all resolved against it.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string SitePath = Path.Combine(Root, "run/site");

        public Site()
        {
            Run("stubs/start");
        }

        public void Dispose()
        {
            Run("stubs/stop");
        }

        /// <summary>
        /// Runs a script with bash from Root and fails the calling test on a nonzero exit. Standard
        /// output is read to the end before WaitForExit, because a full redirected pipe would block
        /// the script and the wait would not return.
        /// </summary>
        public static void Run(string script)
        {
            ProcessStartInfo start = new ProcessStartInfo("bash", script) { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }

    /// <summary>
    /// Through the running site over HTTP, as a site owner clicks.
    /// </summary>
    public class SiteTests : IClassFixture<Site>
    {
        const string InstallPage = "/umbraco/installPackage.aspx";
        const string EditorPage = "/umbraco/settings/editDictionaryItem.aspx";
        static readonly string WebConfig = Path.Combine(Site.SitePath, "web.config");
        /// <summary>
        /// The App ID lives in its own file under the site's config folder, apart from web.config.
        /// </summary>
        static readonly string AppIdConfig = Path.Combine(Site.SitePath, "config/pritavik_dictionaryTranslate.config");

        static string Get(string path)
        {
            // A new WebClient per call keeps no cookies, so each request stands alone.
            return new WebClient().DownloadString(Site.Url + path);
        }

        /// <summary>Posts back the page just fetched, with its __VIEWSTATE and __EVENTVALIDATION.</summary>
        static string PostBack(string path, string page, NameValueCollection fields)
        {
            // Only inputs whose name starts with two underscores, written in name, id, value
            // order, are copied; for example name="__VIEWSTATE" id="__VIEWSTATE" value="..." adds
            // the field __VIEWSTATE with its value.
            foreach (Match hidden in Regex.Matches(page, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                fields.Add(hidden.Groups[1].Value, hidden.Groups[2].Value);
            }
            // UploadValues sends the fields as a form-encoded POST, and the reply bytes are read
            // as UTF-8.
            return Encoding.UTF8.GetString(new WebClient().UploadValues(Site.Url + path, fields));
        }

        /// <summary>Clicks Install or Uninstall, which change web.config.</summary>
        static string Click(string button)
        {
            // A browser posts a submit button as its name with its text as value; Substring(3)
            // drops the btn prefix, so btnInstall posts Install=Install.
            string page = PostBack(InstallPage, Get(InstallPage), new NameValueCollection { { button, button.Substring(3) } });
            Restarted();
            return page;
        }

        /// <summary>
        /// A change to web.config restarts the application; fastcgi-mono-server4 loses a request that
        /// comes while the old one unloads, so the next click waits as a site owner's would.
        /// </summary>
        static void Restarted()
        {
            Thread.Sleep(3000);
        }

        static string SaveAppId(string appId)
        {
            // These are the rendered names of the App ID textbox and the Save button inside the
            // install page's control.
            return PostBack(InstallPage, Get(InstallPage), new NameValueCollection { { "ctl01$txtAppIDKey", appId }, { "ctl01$btnSave", "Save" } });
        }

        static int Count(string text, string part)
        {
            // Regex.Escape turns part into a literal, so quotes and dots in markup match as
            // written; matches do not overlap.
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }

        /// <summary>The README's steps: Install, point the endpoint at the stand-in, save an App ID.</summary>
        static void Installed()
        {
            // Install is clicked only when web.config has no endpoint yet, so later tests reuse
            // the earlier install.
            if (!File.ReadAllText(WebConfig).Contains("<endpoint"))
            {
                Click("btnInstall");
            }
            // The file is written back even when an earlier test already changed the address, and
            // Restarted follows the write.
            File.WriteAllText(WebConfig, File.ReadAllText(WebConfig).Replace("http://api.microsofttranslator.com/v1/Soap.svc", "http://127.0.0.1:8090/v1/Soap.svc"));
            Restarted();
            // The package's own config file overwrites any App ID file that an earlier test
            // deleted or rewrote, and Save then fills in my-app-id.
            File.Copy(Path.Combine(Site.Root, "DictionaryTranslate/config/pritavik_dictionaryTranslate.config"), AppIdConfig, true);
            SaveAppId("my-app-id");
        }

        /// <summary>Clicks Translate on the dictionary editor with the three languages' fields as given.</summary>
        static string Translate(string english, string french, string german)
        {
            string page = Get(EditorPage);
            // The first image input on the page is taken as the Translate button; an image
            // button's click is posted as its name with .x and .y coordinates.
            string button = Regex.Match(page, "type=\"image\" name=\"([^\"]+)\"").Groups[1].Value;
            // The three arguments go to the fields for language ids 1, 2 and 3, which the tests
            // below treat as English, French and German.
            return PostBack(EditorPage, page, new NameValueCollection {
                { "ctl00$body$1", english }, { "ctl00$body$2", french }, { "ctl00$body$3", german },
                { button + ".x", "5" }, { button + ".y", "5" } });
        }

        static string Field(string page, int languageId)
        {
            // The value attribute is optional in the pattern because an empty textbox renders
            // without one; Groups[1] is then empty and Field returns "". Decoding turns &#39; back
            // into an apostrophe.
            Match input = Regex.Match(page, "<input type=\"text\" (?:value=\"([^\"]*)\" )?name=\"ctl00\\$body\\$" + languageId + "\"");
            Assert.True(input.Success);
            return WebUtility.HtmlDecode(input.Groups[1].Value);
        }

        [Fact]
        public void InstallSaveAppIdAndUninstall()
        {
            // Uninstalling first means the test starts without the binding, whatever earlier tests
            // left.
            Click("btnUninstall");

            Assert.Contains("AddSystemServiceModel: True", Click("btnInstall"));
            string config = File.ReadAllText(WebConfig);
            Assert.Equal(1, Count(config, "<binding name=\"BasicHttpBinding_LanguageService\""));
            Assert.Equal(1, Count(config, "<endpoint address=\"http://api.microsofttranslator.com/v1/Soap.svc\""));

            string saved = SaveAppId("typed-app-id");
            Assert.Contains("Your App ID is saved.", saved);
            // After a save, the page no longer renders the App ID textbox.
            Assert.DoesNotContain("txtAppIDKey", saved);
            Assert.Contains("<appID key=\"typed-app-id\" />", File.ReadAllText(AppIdConfig));

            Assert.Contains("AddSystemServiceModel: True", Click("btnUninstall"));
            config = File.ReadAllText(WebConfig);
            Assert.Equal(0, Count(config, "<binding "));
            Assert.Equal(0, Count(config, "<endpoint "));
        }

        [Fact]
        public void Translate_FillsEachEmptyLanguageFromTheFilledOne()
        {
            Installed();

            string page = Translate("", "bonjour le monde", "");

            Assert.Contains("speechBubble success", page);
            Assert.Equal("hello the world", Field(page, 1));
            Assert.Equal("bonjour le monde", Field(page, 2));
            Assert.Equal("hallo der welt", Field(page, 3));
        }

        [Fact]
        public void Translate_EditorsAtOnce_EachGetsTheirOwnItemTranslated()
        {
            Installed();
            // Mono's configuration reading is not thread-safe on the first read after a restart.
            Translate("hello", "", "");
            string[] pages = new string[8];

            // Eight requests at once alternate between two items; an even page must hold only
            // hello's translations and an odd page only chat's, so no request may pick up
            // another's words.
            Parallel.For(0, pages.Length, i => pages[i] = i % 2 == 0 ? Translate("hello", "", "") : Translate("", "chat", ""));

            for (int i = 0; i < pages.Length; i++)
            {
                Assert.Equal(i % 2 == 0 ? new[] { "hello", "bonjour", "hallo" } : new[] { "cat", "chat", "katze" }, new[] { Field(pages[i], 1), Field(pages[i], 2), Field(pages[i], 3) });
            }
        }

        [Theory]
        [InlineData("", "", "", "Please fill in one language to do a translation.")]
        [InlineData("hello", "", "hallo", "Please fill in one only &#39;one&#39; language to do a translation.")]
        public void Translate_NoneOrTwoFilled_ShowsErrorAndChangesNothing(string english, string french, string german, string message)
        {
            Installed();

            string page = Translate(english, french, german);

            Assert.Contains("<div class=\"speechBubble error\"><b>Error</b> " + message, page);
            // Every field must come back exactly as posted.
            Assert.Equal(new[] { english, french, german }, new[] { Field(page, 1), Field(page, 2), Field(page, 3) });
        }

        [Theory]
        [InlineData(null, "Config file does not exist.")]
        [InlineData("<dictionaryTranslate><appID key=\"\" /></dictionaryTranslate>", "No AppID can be found in the config file")]
        public void Translate_WithoutAnAppId_ShowsErrorAndChangesNothing(string config, string message)
        {
            Installed();
            // In the first case the App ID file stays deleted; in the second it is rewritten with
            // an empty key. Each case reaches its own error message.
            File.Delete(AppIdConfig);
            if (config != null)
            {
                File.WriteAllText(AppIdConfig, config);
            }

            string page = Translate("hello", "", "");

            Assert.Contains("<div class=\"speechBubble error\">", page);
            Assert.Contains(message, page);
            Assert.DoesNotContain("speechBubble success", page);
            // French stays empty, so nothing was translated into it.
            Assert.Equal("", Field(page, 2));
        }

        [Fact]
        public void Translate_ServiceStopped_PutsTheErrorIntoTheEmptyFields()
        {
            Installed();
            Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(Site.Root, "run/translator.pid")))).Kill();
            try
            {
                string page = Translate("hello", "", "");

                Assert.Equal("hello", Field(page, 1));
                Assert.StartsWith("Error: ", Field(page, 2));
                Assert.StartsWith("Error: ", Field(page, 3));
            }
            finally
            {
                Site.Run("stubs/start");
            }
        }
    }
}
