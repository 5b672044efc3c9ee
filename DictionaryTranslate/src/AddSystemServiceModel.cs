using System;
using System.Xml;
using System.Web;

namespace DictionaryTranslate
{
    /// <summary>
    /// The AddSystemServiceModel class adds the required service model sections for the DictionaryTranslate package to the Web.Config
    /// This means that a developer no longer has to manually add the section themselves when using this package.
    /// When un-installing the package, the code will remove these nodes if the install was previously successful.
    /// </summary>
    /// <remarks>
    /// The required sections are:
    /// NB: We are adding the <code>readerQuotas</code> and some additional attributes
    /// to the standard service model node as these values are required in order to allow
    /// the development of 'full' web applications to access the XmlHTTPRequest calls made
    /// by Silverlight. The values passed are quite open, in order to stipulate closer
    /// restrictions a developer will need to manually augment the service model node 
    /// either in the package or from the Web.Config on install they are relaxing the 
    /// security restrictions that would be otherwise in place. We have added them to
    /// ease the initial set-up burden and to allow you to get the dictionary translation
    /// functionality up and running quickly.
    /// 
    /// <system.serviceModel>
    ///  <bindings>
    ///   <basicHttpBinding>
    ///    <binding name="BasicHttpBinding_LanguageService" closeTimeout="00:01:00"
    ///           openTimeout="00:01:00" receiveTimeout="00:10:00" sendTimeout="00:01:00"
    ///          allowCookies="false" bypassProxyOnLocal="false" hostNameComparisonMode="StrongWildcard"
    ///           maxBufferSize="65536" maxBufferPoolSize="524288" maxReceivedMessageSize="65536"
    ///          messageEncoding="Text" textEncoding="utf-8" transferMode="Buffered"
    ///          useDefaultWebProxy="true">
    ///       <readerQuotas maxDepth="32" maxStringContentLength="8192" maxArrayLength="16384"
    ///                maxBytesPerRead="4096" maxNameTableCharCount="16384" />
    ///       <security mode="None">
    ///        <transport clientCredentialType="None" proxyCredentialType="None"
    ///                realm="">
    ///          <extendedProtectionPolicy policyEnforcement="Never" />
    ///        </transport>
    ///       <message clientCredentialType="UserName" algorithmSuite="Default"/>
    ///       </security>
    ///   </binding>
    ///  </basicHttpBinding>
    /// </bindings>
    ///  <client>
    ///    <endpoint address="http://api.microsofttranslator.com/v1/Soap.svc"
    ///        binding="basicHttpBinding" bindingConfiguration="BasicHttpBinding_LanguageService"
    ///        contract="TranslatorService.LanguageService" name="BasicHttpBinding_LanguageService" />
    ///  </client>
    /// </system.serviceModel>
    /// </remarks>
    public class AddSystemServiceModel : umbraco.interfaces.IPackageAction
    {
        /// <summary>
        /// Execution method to run the action of adding the service model elements to the root web.config file
        /// </summary>
        /// <param name="packageName"></param>
        /// <param name="xmlData"></param>
        /// <returns>true or false if the task was successful</returns>
        public bool Execute(string packageName, XmlNode xmlData)
        {
            // boolean variable to show if the adding of all the service model elements was successful - false by default
            bool addSystemServiceModelBindingSuccess = false;
            // Each flag covers one half of the configuration, the binding or the client
            // endpoint. Execute returns true only when both are set.
            bool addSystemServiceModelEndpointSuccess = false;

            // MapPath needs a live HttpContext, so this action can only run inside a web request.
            // Outside one, HttpContext.Current is null and the exception escapes, because this
            // line is before the try.
            string webConfigPath = HttpContext.Current.Server.MapPath("~/web.config");

            try
            {
                // lets create a new Xml Document using the web.config as the data source
                XmlDocument updatedWebConfig = new XmlDocument();
                // With no resolver, Load does not fetch any external DTD or entity that web.config
                // refers to.
                updatedWebConfig.XmlResolver = null;
                updatedWebConfig.Load(webConfigPath);

                // add the entire service model section if it isn't there already
                // if its not there - there is no need to check for the individual nodes
                // as they will all have to be created
                if (updatedWebConfig.SelectSingleNode("//system.serviceModel") == null)
                {
                    /*** SECTION 01 ***/
                    // we need to add the service model section to the web.config
                    XmlNode webConfigSystemServiceModelConfigurationNodes = xmlData.SelectSingleNode("//system.serviceModel");

                    // we can just append the service model to the end of the Web.Config as for the purposes
                    // of the dictionary translation function in Umbraco - it doesn't have to be in the
                    // correct place
                    updatedWebConfig.SelectSingleNode("//configuration").AppendChild(updatedWebConfig.ImportNode(webConfigSystemServiceModelConfigurationNodes, true));

                    /*** SECTION 02 ***/
                    // passed the future stage of the flow control so we know we have "really" added the service model
                    // node too
                    addSystemServiceModelEndpointSuccess = true;
                    // Both flags are set here because appending the whole imported section adds
                    // the bindings and the client in one step.
                    addSystemServiceModelBindingSuccess = true;
                }
                else
                {
                    /*** SECTION 03 ***/
                    // check to see if the node exists, if it doesn't then the task of 
                    // adding the whole config section is neccessary
                    if (updatedWebConfig.SelectSingleNode("//system.serviceModel/bindings") == null)
                    {
                        //we need to get the node we are going to copy
                        XmlNode webConfigAddbindingsNode = xmlData.SelectSingleNode("//bindings");
                        // Only the first bindings node in the package XML is copied, so the
                        // package data must hold exactly one bindings block under
                        // system.serviceModel.
                        updatedWebConfig.SelectSingleNode("//system.serviceModel").AppendChild(updatedWebConfig.ImportNode(webConfigAddbindingsNode, true));

                        // The flag is set right after the append and does not look at the result.
                        // Any failure throws to the catch instead, which returns false.
                        addSystemServiceModelBindingSuccess = true;
                    }

                    /*** SECTION 04 ***/
                    else if (updatedWebConfig.SelectSingleNode("//system.serviceModel/bindings/basicHttpBinding") == null)
                    {
                        //we need to get the node we are going to copy
                        XmlNode webConfigAddbasicHttpBindingNode = xmlData.SelectSingleNode("//basicHttpBinding");
                        // The bindings node exists but has no basicHttpBinding, so the package's
                        // whole basicHttpBinding element is appended under it.
                        updatedWebConfig.SelectSingleNode("//system.serviceModel/bindings").AppendChild(updatedWebConfig.ImportNode(webConfigAddbasicHttpBindingNode, true));

                        addSystemServiceModelBindingSuccess = true;
                    }
                    else
                    {
                        // if it already exists - we just need to add this as a node
                        XmlNode webConfigAddbasicHttpBindingInternalNode = xmlData.SelectSingleNode("//binding");
                        // A basicHttpBinding list already exists, so only the binding element is
                        // added, unless a binding with the same name is already there (a second
                        // install), as a duplicate name makes the configuration invalid.
                        if (updatedWebConfig.SelectSingleNode("//system.serviceModel/bindings/basicHttpBinding/binding [@name='" + webConfigAddbasicHttpBindingInternalNode.Attributes["name"].Value + "']") == null)
                        {
                            updatedWebConfig.SelectSingleNode("//system.serviceModel/bindings/basicHttpBinding").AppendChild(updatedWebConfig.ImportNode(webConfigAddbasicHttpBindingInternalNode, true));
                        }

                        addSystemServiceModelBindingSuccess = true;
                    }
                    /*** SECTION 05 ***/
                    if (updatedWebConfig.SelectSingleNode("//system.serviceModel/client") == null)
                    {
                        //we need to get the node we are going to copy
                        XmlNode webConfigAddClientNode = xmlData.SelectSingleNode("//client");
                        // The client section is handled separately from the bindings, so an
                        // existing bindings section does not stop the endpoint being added.
                        updatedWebConfig.SelectSingleNode("//system.serviceModel").AppendChild(updatedWebConfig.ImportNode(webConfigAddClientNode, true));

                        addSystemServiceModelEndpointSuccess = true;
                    }
                    else
                    {
                        // if it already exists - we just need to add this as a node
                        XmlNode webConfigAddClientInternalNode = xmlData.SelectSingleNode("//endpoint");
                        // Like the binding branch, an endpoint whose name is already there is not
                        // added again.
                        if (updatedWebConfig.SelectSingleNode("//system.serviceModel/client/endpoint [@name='" + webConfigAddClientInternalNode.Attributes["name"].Value + "']") == null)
                        {
                            updatedWebConfig.SelectSingleNode("//system.serviceModel/client").AppendChild(updatedWebConfig.ImportNode(webConfigAddClientInternalNode, true));
                        }

                        addSystemServiceModelEndpointSuccess = true;
                    }
                }

                // save the file now with the edits to the root element
                updatedWebConfig.Save(webConfigPath);

                // Both flags are set on every path that reaches Save, so when Save succeeds this
                // returns true. A failure before or during Save lands in the catch.
                if (addSystemServiceModelBindingSuccess && addSystemServiceModelEndpointSuccess)
                {
                    return true;
                }
                else
                {
                    // at least one of the update parts of the task has failed
                    return false;
                }
                    
            }
            catch (Exception)
            {
                // some kind of a failure what has happened
                return false;
            }
        }

        /// <summary>
        /// Method to return value to umbraco business logic system - this links the alias in the package
        /// to this class - without this even if the Execute and undo methods are called, they won't be run
        /// </summary>
        /// <returns>AddSystemServiceModel - the alias of this class used in the package.xml</returns>
        public string Alias()
        {
            // This must match the alias attribute of the Action element in the package XML, as
            // shown in SampleXml, or the action is never matched to this class.
            return "AddSystemServiceModel";
        }

        /// <summary>
        /// Method called by the umbraco infrastructure to undo the package that was added in the Execute method -
        /// NB: the Alias method is required but not explicity called
        /// </summary>
        /// <param name="packageName"></param>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        public bool Undo(string packageName, XmlNode xmlData)
        {
            // boolean variable to show if the adding of all the service model elements was successful - false by default
            bool removeSystemServiceModelBindingSuccess = false;
            // Undo treats a missing node as already removed, so both flags end up true on every
            // path that reaches Save.
            bool removeSystemServiceModelEndpointSuccess = false;

            // As in Execute, this line is outside the try and depends on HttpContext.Current being
            // present.
            string webConfigPath = HttpContext.Current.Server.MapPath("~/web.config");

            try
            {
                // lets create a new Xml Document using the web.config as the data source
                XmlDocument updatedWebConfig = new XmlDocument();
                // External resolution is disabled the same way as in Execute.
                updatedWebConfig.XmlResolver = null;
                updatedWebConfig.Load(webConfigPath);

                // as we are adding and removing portions of the service model and not the entire
                // node, we need to split up the removal of the service model node
                // of the web.config in the same way as we do with the removal

                // <system.serviceModel>
                //  <bindings>
                //    <basicHttpBinding>
                //      <binding name="BasicHttpBinding_LanguageService"  />
                //    </basicHttpBinding>
                //  </bindings>
                //  <client>
                //    <endpoint  name="BasicHttpBinding_LanguageService" contract="TranslatorService.LanguageService" />
                //  </client>
                //</system.serviceModel>

                // Get the value of the binding we have just added
                string bindingName = xmlData.SelectSingleNode("//binding").Attributes["name"].Value;
                // The lookup is by name anywhere in the document. The name is put straight into
                // the XPath, so a name containing an apostrophe would break the expression and the
                // catch would return false.
                XmlNode webConfigServiceModelBindingNode = updatedWebConfig.SelectSingleNode("//binding [@name='" + bindingName + "']");
                if (webConfigServiceModelBindingNode != null)
                {
                    // The node is removed through a fixed parent path. If the matching binding
                    // sits under some other parent, RemoveChild throws and Undo returns false.
                    updatedWebConfig.SelectSingleNode("//system.serviceModel/bindings/basicHttpBinding").RemoveChild(webConfigServiceModelBindingNode);

                    // declare as true so the overall removal outcome will still be successful
                    removeSystemServiceModelBindingSuccess = true;
                }
                else
                {
                    // the node didn't exist in the first place
                    removeSystemServiceModelBindingSuccess = true;
                }

                // Get the value of the endpoint we have just added
                string endpointName = xmlData.SelectSingleNode("//endpoint").Attributes["name"].Value;
                // The endpoint name is taken from the package XML, so it matches the name Execute
                // added.
                XmlNode webConfigServiceModelEndpointNode = updatedWebConfig.SelectSingleNode("//endpoint [@name='" + endpointName + "']");
                if (webConfigServiceModelEndpointNode != null)
                {
                    // Only the first endpoint with this name is removed. The client and bindings
                    // containers stay, even if Execute created them and they are now empty.
                    updatedWebConfig.SelectSingleNode("//system.serviceModel/client").RemoveChild(webConfigServiceModelEndpointNode);

                    // declare as true so the overall removal outcome will still be successful
                    removeSystemServiceModelEndpointSuccess = true;
                }
                else
                {
                    // the node didn't exist in the first place
                    removeSystemServiceModelEndpointSuccess = true;
                }

                // save the file now with the edits to the root element
                updatedWebConfig.Save(webConfigPath);

                // Both flags are always true here, so this returns true whenever the load,
                // removals and save did not throw.
                if (removeSystemServiceModelBindingSuccess && removeSystemServiceModelEndpointSuccess)
                {
                    return true;
                }
                else
                {
                    // at least one of the update parts of the task has failed
                    return false;
                }

            }
            catch
            {
                // some kind of a failure what has happened
                return false;
            }
        }

        /// <summary>
        /// Returns a sample xml showing an example of how this package might look in the Xml
        /// definition of the package - not called by the umbraco infrastructure
        /// </summary>
        /// <returns>XmlNode</returns>
        public XmlNode SampleXml()
        {
            // could this be any more of a mouthful?
            string sample = "<Action runat=\"install\" undo=\"true/false\" alias=\"AddSystemServiceModel\"><system.serviceModel><bindings><basicHttpBinding><binding name=\"BasicHttpBinding_LanguageService\" closeTimeout=\"00:01:00\" openTimeout=\"00:01:00\" receiveTimeout=\"00:10:00\" sendTimeout=\"00:01:00\" allowCookies=\"false\" bypassProxyOnLocal=\"false\" hostNameComparisonMode=\"StrongWildcard\" maxBufferSize=\"65536\" maxBufferPoolSize=\"524288\" maxReceivedMessageSize=\"65536\" messageEncoding=\"Text\" textEncoding=\"utf-8\" transferMode=\"Buffered\" useDefaultWebProxy=\"true\"><readerQuotas maxDepth=\"32\" maxStringContentLength=\"8192\" maxArrayLength=\"16384\" maxBytesPerRead=\"4096\" maxNameTableCharCount=\"16384\" /><security mode=\"None\"><transport clientCredentialType=\"None\" proxyCredentialType=\"None\" realm=\"\"><extendedProtectionPolicy policyEnforcement=\"Never\" /></transport><message clientCredentialType=\"UserName\" algorithmSuite=\"Default\" /></security></binding></basicHttpBinding></bindings><client><endpoint address=\"http://api.microsofttranslator.com/v1/Soap.svc\" binding=\"basicHttpBinding\" bindingConfiguration=\"BasicHttpBinding_LanguageService\" contract=\"TranslatorService.LanguageService\" name=\"BasicHttpBinding_LanguageService\" /></client></system.serviceModel></Action>";
            // parse the string into proper Xml and return it
            return umbraco.cms.businesslogic.packager.standardPackageActions.helper.parseStringToXmlNode(sample);
        }
    }
}
