<%@ Page Language="C#" %>
<%-- Stand-in for the CMS host's package installer: runs the package's Actions and shows its installer control. --%>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="umbraco.interfaces" %>
<script runat="server">
    XmlDocument package = new XmlDocument();

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        package.Load(Server.MapPath("~/App_Data/package.xml"));
        installer.Controls.Add(LoadControl(package.SelectSingleNode("/package/control").InnerText));
    }

    void RunActions(string xpath, bool install)
    {
        string name = package.SelectSingleNode("/package/name").InnerText;
        foreach (XmlElement action in package.SelectNodes(xpath))
        {
            IPackageAction packageAction = FindAction(action.GetAttribute("alias"));
            bool done = install ? packageAction.Execute(name, action) : packageAction.Undo(name, action);
            result.Text += "<p>" + action.GetAttribute("alias") + ": " + done + "</p>";
        }
    }

    IPackageAction FindAction(string alias)
    {
        foreach (IPackageAction packageAction in umbraco.BusinessLogic.Plugins.Create<IPackageAction>())
        {
            if (packageAction.Alias() == alias)
            {
                return packageAction;
            }
        }
        throw new InvalidOperationException("No package action with alias " + alias);
    }

    protected void btnInstall_Click(object sender, EventArgs e)
    {
        RunActions("/package/Actions/Action[@runat='install']", true);
    }

    protected void btnUninstall_Click(object sender, EventArgs e)
    {
        RunActions("/package/Actions/Action[@undo='true']", false);
    }
</script>
<html>
<body>
    <form runat="server">
        <asp:Button ID="btnInstall" runat="server" Text="Install" CausesValidation="false" OnClick="btnInstall_Click" />
        <asp:Button ID="btnUninstall" runat="server" Text="Uninstall" CausesValidation="false" OnClick="btnUninstall_Click" />
        <asp:Literal ID="result" runat="server" EnableViewState="false" />
        <asp:PlaceHolder ID="installer" runat="server" />
    </form>
</body>
</html>
