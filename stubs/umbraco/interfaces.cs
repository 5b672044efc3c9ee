// Stand-in for the CMS host: the package action contract and the plug-in base class.
using System.Xml;

namespace umbraco.interfaces
{
    public interface IPackageAction
    {
        bool Execute(string packageName, XmlNode xmlData);
        string Alias();
        bool Undo(string packageName, XmlNode xmlData);
        XmlNode SampleXml();
    }
}

namespace umbraco.BusinessLogic
{
    /// <summary>
    /// Base class of plug-ins; the site's Global.asax creates one of each when the site starts.
    /// </summary>
    public abstract class ApplicationBase
    {
    }
}

namespace umbraco.cms.businesslogic.packager.standardPackageActions
{
    public class helper
    {
        public static XmlNode parseStringToXmlNode(string value)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(value);
            return doc.DocumentElement;
        }
    }
}
