<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoPage.master" Inherits="umbraco.BasePages.BasePage" %>
<%-- Stand-in for the CMS host's dictionary item editor: one Pane with one TextBox for each language. --%>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="umbraco" %>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="umbraco.uicontrols" %>
<script runat="server">
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        XmlDocument languages = new XmlDocument();
        languages.Load(Server.MapPath("~/config/languages.xml"));
        foreach (XmlElement language in languages.SelectNodes("/languages/language"))
        {
            Pane pane = new Pane();
            pane.Controls.Add(new LiteralControl("<p>" + HttpUtility.HtmlEncode(language.GetAttribute("name")) + "</p>"));
            PlaceHolder container = new PlaceHolder();
            TextBox text = new TextBox();
            text.ID = language.GetAttribute("id");
            container.Controls.Add(text);
            pane.Controls.Add(container);
            Panel1.Controls.Add(pane);
        }
    }
</script>
<asp:Content ContentPlaceHolderID="body" runat="server">
    <umb:UmbracoPanel ID="Panel1" runat="server" />
</asp:Content>
