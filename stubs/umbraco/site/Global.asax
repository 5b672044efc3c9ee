<%@ Application Language="C#" %>
<%-- Stand-in for the CMS host's start: creates one instance of each ApplicationBase plug-in in bin. --%>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        umbraco.BusinessLogic.Plugins.Create<umbraco.BusinessLogic.ApplicationBase>();
    }
</script>
