<%@ WebService Language="C#" Class="SharePointStandIn.Dws" %>
<%-- Stand-in for a SharePoint site's Dws web service. --%>
