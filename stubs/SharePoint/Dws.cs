// Stand-in for a SharePoint site's Document Workspace web service (_vti_bin/Dws.asmx), holding
// the operations that the module calls.
namespace SharePointStandIn
{
    using System.IO;
    using System.Web.Services;

    [WebService(Namespace = "http://schemas.microsoft.com/sharepoint/soap/dws/")]
    public class Dws : WebService
    {
        private const string RESULT = "<Result/>";

        /// <summary>
        /// url is site-relative, such as "Shared Documents/folder".
        /// </summary>
        [WebMethod]
        public string CreateFolder(string url)
        {
            string path = Web.Map(url);
            if (Directory.Exists(path))
                return "<Error ID=\"13\">AlreadyExists</Error>";
            if (!Directory.Exists(Path.GetDirectoryName(path)))
                return "<Error ID=\"10\">FolderNotFound</Error>";
            Directory.CreateDirectory(path);
            return RESULT;
        }

        /// <summary>
        /// Removes the folder with its content.
        /// </summary>
        [WebMethod]
        public string DeleteFolder(string url)
        {
            string path = Web.Map(url);
            if (!Directory.Exists(path))
                return "<Error ID=\"10\">FolderNotFound</Error>";
            Directory.Delete(path, true);
            return RESULT;
        }
    }
}
