<%@ WebService Language="C#" Class="SharePointStandIn.Copy" %>
<%-- Stand-in for a SharePoint site's Copy web service. --%>
