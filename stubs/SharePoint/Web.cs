// Stand-in for a SharePoint site, which can't be had here: its document libraries are the
// top-level folders of a store folder on disk, and its users are set in web.config.
namespace SharePointStandIn
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Web;

    public static class Web
    {
        public const string NS = "http://schemas.microsoft.com/sharepoint/soap/";

        /// <summary>
        /// The web's server-relative URL, such as "/sites/demo".
        /// </summary>
        public static readonly string Url = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/');

        public static readonly string Store = Path.GetFullPath(Path.Combine(HttpRuntime.AppDomainAppPath, ConfigurationManager.AppSettings["StoreFolder"]));

        /// <summary>
        /// Library folder names, in order.
        /// </summary>
        public static string[] Libraries
        {
            get { return Directory.GetDirectories(Store).Select(Path.GetFileName).OrderBy(name => name).ToArray(); }
        }

        /// <summary>
        /// A library is titled by its folder name unless a "Title:folder" setting names it.
        /// </summary>
        public static string Title(string folder)
        {
            return ConfigurationManager.AppSettings["Title:" + folder] ?? folder;
        }

        /// <summary>
        /// The folder of the library with that title or folder name.
        /// </summary>
        public static string Library(string listName)
        {
            string folder = Libraries.FirstOrDefault(name => name == listName || Title(name) == listName);
            if (folder == null)
                throw new ArgumentException("List does not exist: " + listName);
            return folder;
        }

        /// <summary>
        /// The place in the store of an absolute, server-relative or site-relative URL.
        /// </summary>
        public static string Map(string url)
        {
            string path = url.Contains("://") ? Uri.UnescapeDataString(new Uri(url).AbsolutePath) : url;
            if (path.StartsWith(Url + "/"))
                path = path.Substring(Url.Length);
            return Path.Combine(Store, path.Trim('/'));
        }

        public static string ServerUrl(string storePath)
        {
            return Url + "/" + storePath.Substring(Store.Length + 1);
        }
    }

    /// <summary>
    /// HTTP Basic authentication against the "User:name" settings; a domain in front of the name
    /// (DOMAIN\name) is ignored.
    /// </summary>
    public class BasicAuthentication : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += Authenticate;
        }

        public void Dispose()
        {
        }

        private static void Authenticate(object sender, EventArgs e)
        {
            HttpApplication application = (HttpApplication)sender;
            string header = application.Request.Headers["Authorization"];
            if (header != null && header.StartsWith("Basic "))
            {
                string[] credential = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new char[] { ':' }, 2);
                string user = credential[0].Substring(credential[0].IndexOf('\\') + 1);
                if (credential.Length == 2 && ConfigurationManager.AppSettings["User:" + user] == credential[1])
                    return;
            }
            application.Response.StatusCode = 401;
            application.Response.AddHeader("WWW-Authenticate", "Basic realm=\"SharePoint\"");
            application.CompleteRequest();
        }
    }
}
