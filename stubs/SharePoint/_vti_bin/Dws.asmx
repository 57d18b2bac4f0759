<%@ WebService Language="C#" Class="SharePointStandIn.Dws" %>
