/*
 * Exercises the package action that adds a basicHttpBinding binding and a client endpoint, both
 * named BasicHttpBinding_LanguageService, to web.config and takes them out again. For each test
 * the constructor makes a fresh temporary folder the ASP.NET application root and sets a current
 * HttpContext. The test writes web.config there through WebConfig, calls Execute or Undo with the
 * Action node from package.xml, then reloads the file and counts nodes by XPath. Dispose clears
 * the context and deletes the folder. The HttpContext collection keeps these tests from running in
 * parallel with other tests in that collection, which set the same static context.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Xunit;

namespace DictionaryTranslate.Tests
{
    /// <summary>
    /// AddSystemServiceModel on a web.config in a temporary folder, handed the Action node of
    /// package.xml as the host hands it.
    /// </summary>
    [Collection("HttpContext")]
    public class AddSystemServiceModelTests : IDisposable
    {
        /// <summary>
        /// Both paths select by the name attribute, so nodes named other never count toward them.
        /// </summary>
        const string Binding = "//system.serviceModel/bindings/basicHttpBinding/binding[@name='BasicHttpBinding_LanguageService']";
        const string Endpoint = "//system.serviceModel/client/endpoint[@name='BasicHttpBinding_LanguageService']";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named folder
        /// and web.config.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly XmlNode action;
        readonly AddSystemServiceModel packageAction = new AddSystemServiceModel();

        public AddSystemServiceModelTests()
        {
            Directory.CreateDirectory(folder);
            // HttpRuntime reads the application's virtual and physical paths from these AppDomain
            // keys, so code that resolves the site root through HttpRuntime lands in the temporary
            // folder.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", folder + "/");
            // SimpleWorkerRequest gives a current HttpContext without a running web server; its
            // output goes to a throwaway StringWriter.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("default.aspx", "", new StringWriter()));
            XmlDocument package = new XmlDocument();
            package.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "package.xml"));
            // Only the first Action node of package.xml is used, and it is passed unchanged to
            // both Execute and Undo.
            action = package.SelectSingleNode("/package/Actions/Action");
        }

        public void Dispose()
        {
            HttpContext.Current = null;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// With a string, the file is first rewritten as a minimal configuration holding it after
        /// an empty system.web; with null it only reloads what the action left on disk. For
        /// example, "" gives &lt;configuration&gt;&lt;system.web /&gt;&lt;/configuration&gt;, with
        /// no serviceModel section at all.
        /// </summary>
        XmlDocument WebConfig(string serviceModel = null)
        {
            string path = Path.Combine(folder, "web.config");
            if (serviceModel != null)
            {
                File.WriteAllText(path, "<configuration><system.web />" + serviceModel + "</configuration>");
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        /// <summary>
        /// The cases cover no system.serviceModel section, an empty one, one with a foreign
        /// endpoint but no basicHttpBinding, and one with a foreign binding but no client. Execute
        /// runs twice, so the single-node checks also show that a second run adds no duplicates.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("<system.serviceModel />")]
        [InlineData("<system.serviceModel><bindings /><client><endpoint name='other' /></client></system.serviceModel>")]
        [InlineData("<system.serviceModel><bindings><basicHttpBinding><binding name='other' /></basicHttpBinding></bindings></system.serviceModel>")]
        public void Execute_AddsTheBindingAndEndpointOnceToWhatIsThere(string serviceModel)
        {
            WebConfig(serviceModel);

            Assert.True(packageAction.Execute("DictionaryTranslate", action));
            Assert.True(packageAction.Execute("DictionaryTranslate", action));

            XmlDocument config = WebConfig();
            Assert.Single(config.SelectNodes("//system.serviceModel"));
            Assert.Single(config.SelectNodes(Binding));
            Assert.Single(config.SelectNodes(Endpoint));
            Assert.Equal("http://api.microsofttranslator.com/v1/Soap.svc", ((XmlElement)config.SelectSingleNode(Endpoint)).GetAttribute("address"));
            // A node named other must survive: one remains where the case had one, and zero for
            // the cases without.
            Assert.Equal(serviceModel.Contains("other") ? 1 : 0, config.SelectNodes("//*[@name='other']").Count);
        }

        [Fact]
        public void Undo_TakesOutTheBindingAndEndpointByNameOnly()
        {
            // A binding and an endpoint named other sit beside the ones Execute adds, so Undo has
            // to remove by name and not clear whole sections; the count of 2 checks that both
            // survive.
            WebConfig("<system.serviceModel><bindings><basicHttpBinding><binding name='other' /></basicHttpBinding></bindings><client><endpoint name='other' /></client></system.serviceModel>");
            Assert.True(packageAction.Execute("DictionaryTranslate", action));

            Assert.True(packageAction.Undo("DictionaryTranslate", action));

            XmlDocument config = WebConfig();
            Assert.Null(config.SelectSingleNode(Binding));
            Assert.Null(config.SelectSingleNode(Endpoint));
            Assert.Equal(2, config.SelectNodes("//*[@name='other']").Count);
        }

        [Fact]
        public void AFailureGivesFalse()
        {
            // The unclosed tag makes loading web.config fail, and both methods must report that as
            // false rather than throw.
            File.WriteAllText(Path.Combine(folder, "web.config"), "<configuration><broken");

            Assert.False(packageAction.Execute("DictionaryTranslate", action));
            Assert.False(packageAction.Undo("DictionaryTranslate", action));
        }
    }
}
