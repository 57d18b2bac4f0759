using System;
using System.Web;
using DotNetNuke.Entities.Host;
using DotNetNuke.Security;
using QUALEFEN.Modules.SharePointFileExplorer.SharePoint;

namespace QUALEFEN.Modules.SharePointFileExplorer
{
    /// <summary>
    /// Sends a library file as a download. The path parameter is the one that
    /// SPContentProvider.GetItemUrl builds: site URL|||file's site-relative path|||user|||password|||domain,
    /// with the user and password encrypted as the module keeps them.
    /// </summary>
    public class FileExplorerHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get
            {
                return true;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            string[] parts = context.Request.QueryString["path"].Split(new string[] { "|||" }, StringSplitOptions.None);
            string sharepointUrl = parts[0];
            string fileRelativePath = parts[1];
            PortalSecurity portalSecurity = new PortalSecurity();
            SharePointController sharePointController = new SharePointController(portalSecurity.Decrypt(Host.GUID, parts[2]), portalSecurity.Decrypt(Host.GUID, parts[3]), parts[4], sharepointUrl);
            byte[] file = sharePointController.SPGetFileContent(sharepointUrl + fileRelativePath);

            context.Response.ContentType = "application/octet-stream";
            context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileRelativePath.Substring(fileRelativePath.LastIndexOf('/') + 1) + "\"");
            context.Response.BinaryWrite(file);
        }
    }
}
