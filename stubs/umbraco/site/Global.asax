<%@ Application Language="C#" %>
<%-- Stand-in for the CMS host's start: creates one instance of each ApplicationBase plug-in in bin. --%>
<script runat="server">
    void Application_Start(object sender, EventArgs e)
    {
        foreach (System.Reflection.Assembly assembly in System.Web.Compilation.BuildManager.GetReferencedAssemblies())
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(umbraco.BusinessLogic.ApplicationBase)) && !type.IsAbstract)
                {
                    Activator.CreateInstance(type);
                }
            }
        }
    }
</script>
