// Stand-in for the CMS host: the package action contract, the plug-in base class and how the
// host finds both in the site's bin.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.Compilation;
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

    public static class Plugins
    {
        /// <summary>Creates one instance of each class in the site's assemblies that is a T.</summary>
        public static List<T> Create<T>()
        {
            List<T> plugins = new List<T>();
            foreach (Assembly assembly in BuildManager.GetReferencedAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (typeof(T).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                    {
                        plugins.Add((T)Activator.CreateInstance(type));
                    }
                }
            }
            return plugins;
        }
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
