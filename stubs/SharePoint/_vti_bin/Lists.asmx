<%@ WebService Language="C#" Class="SharePointStandIn.Lists" %>
<%-- Stand-in for a SharePoint site's Lists web service. --%>
