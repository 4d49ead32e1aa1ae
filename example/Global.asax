<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Mvc" %>
<%@ Import Namespace="System.Web.Routing" %>
<%@ Import Namespace="Selrira.Globalization.Mvc.DbResources.Repositories" %>
<script runat="server">
    void Application_Start()
    {
        RouteTable.Routes.MapRoute("Default", "{controller}/{action}", new { controller = "Home", action = "Index" });

        var repository = new RepositoryFactory().CreateRepository();
        if (!repository.CheckIfResourceTableExists())
        {
            repository.CreateResourceTable();
            repository.InsertSampleDataToResourceTable();
        }
    }
</script>
