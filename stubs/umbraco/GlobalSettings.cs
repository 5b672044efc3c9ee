// Stand-in for the CMS host: the site's paths and its languages file.
using System.Web;
using System.Xml;

namespace umbraco
{
    public class GlobalSettings
    {
        /// <summary>The back office's virtual path.</summary>
        public static string Path
        {
            get { return "/umbraco"; }
        }

        /// <summary>The site's physical root folder.</summary>
        public static string FullpathToRoot
        {
            get { return HttpRuntime.AppDomainAppPath; }
        }
    }
}

namespace umbraco.cms.businesslogic.language
{
    /// <summary>
    /// A language of the site, read from config/languages.xml.
    /// </summary>
    public class Language
    {
        public int id;
        public string CultureAlias;
        public string FriendlyName;

        public Language(int id)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(GlobalSettings.FullpathToRoot + "/config/languages.xml");
            XmlElement lang = (XmlElement)doc.SelectSingleNode("/languages/language[@id='" + id + "']");
            if (lang == null)
            {
                throw new System.ArgumentException("No language with id " + id);
            }
            this.id = id;
            CultureAlias = lang.GetAttribute("culture");
            FriendlyName = lang.GetAttribute("name");
        }
    }
}
