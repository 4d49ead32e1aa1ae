<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<%@ Import Namespace="Selrira.Globalization.Mvc" %>
<!DOCTYPE html>
<html>
<head><title><%: Html.GetString("IndexTitle", "Home.Index") %></title></head>
<body>
    <h1><%: Html.GetString("HelloWorld", "Home") %></h1>
    <h2><%: Html.GetString("IndexTitle", "Home.Index") %></h2>
    <p>Resource expression: <asp:Literal runat="server" Text="<%$ Resources:Home, HelloWorld %>" /></p>
    <p>Page resource: <%: GetLocalResourceObject("IndexTitle") %></p>
    <p>Missing key: <%: Html.GetString("NotInTheTable", "Home") %></p>
</body>
</html>
