<%@ WebHandler Language="C#" Class="QUALEFEN.Modules.SharePointFileExplorer.FileExplorerHandler" %>
