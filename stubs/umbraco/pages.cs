// Stand-in for the CMS host: the back office's master page, base page and panel controls.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace umbraco.presentation.masterpages
{
    public delegate void MasterPageLoadHandler(object sender, EventArgs e);

    public class umbracoPage : MasterPage
    {
        /// <summary>Raised each time a page on this master loads, with the master page as sender.</summary>
        public static new event MasterPageLoadHandler Load;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Load != null)
            {
                Load(this, e);
            }
        }
    }
}

namespace umbraco.BasePages
{
    public class BasePage : Page
    {
        public enum speechBubbleIcon { save, info, error, success, warning }

        /// <summary>
        /// Umbraco shows the bubble through client script; this stub instead appends an
        /// HTML-encoded div to the server form, so the text lands in the page markup.
        /// </summary>
        public void speechBubble(speechBubbleIcon i, string header, string body)
        {
            Form.Controls.Add(new LiteralControl("<div class=\"speechBubble " + i + "\"><b>"
                + HttpUtility.HtmlEncode(header) + "</b> " + HttpUtility.HtmlEncode(body) + "</div>"));
        }
    }
}

namespace umbraco.uicontrols
{
    public class UmbracoPanel : Panel
    {
        public readonly PanelMenu Menu = new PanelMenu();

        protected override void OnInit(EventArgs e)
        {
            Controls.AddAt(0, Menu);
            base.OnInit(e);
        }
    }

    public class PanelMenu : WebControl
    {
        public void InsertSplitter()
        {
            Controls.Add(new LiteralControl("<span class=\"splitter\">|</span>"));
        }

        public ImageButton NewImageButton()
        {
            ImageButton button = new ImageButton();
            Controls.Add(button);
            return button;
        }
    }

    public class Pane : Panel
    {
    }
}
