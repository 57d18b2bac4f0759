<%@ Page Language="C#" Inherits="DotNetNuke.Framework.DefaultPage" %>
<%-- Stand-in for the DotNetNuke host page: one form holding the module view. --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>SharePoint File Explorer</title>
</head>
<body>
    <form id="Form" runat="server" enctype="multipart/form-data">
    </form>
</body>
</html>
