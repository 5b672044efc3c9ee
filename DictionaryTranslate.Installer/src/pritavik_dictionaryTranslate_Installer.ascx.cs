/*
 * Writes the key typed into the text box into the key attribute of the appID element in an XML
 * config file, then hides the input panel and shows the done panel.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.IO;
using System.Xml;
using System.Web.Configuration;

namespace DictionaryTranslate.Installer
{
    public class DictionaryTranslateInstaller : System.Web.UI.UserControl
    {
        protected Panel pnlInstall;
        protected TextBox txtAppIDKey;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Button btnSave;
        protected Panel pnlDone;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            string configFilePath = Server.MapPath("~/config/pritavik_dictionaryTranslate.config");
            if (!File.Exists(configFilePath))
            {
                // Leaving early keeps the input panel visible and shows no message.
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(configFilePath);
            XmlNode root = doc.DocumentElement;

            // A missing appID element or key attribute makes this throw a NullReferenceException
            // before anything is saved.
            root.SelectSingleNode("appID").Attributes.GetNamedItem("key").Value = txtAppIDKey.Text;


            doc.Save(configFilePath);


            // The panels switch only after the save succeeds.
            pnlInstall.Visible = false;
            pnlDone.Visible = true;

        }
    }
}
