<%@ WebService Language="C#" Class="SharePointStandIn.Copy" %>
