<%@ WebService Language="C#" Class="SharePointStandIn.Lists" %>
