using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

namespace QUALEFEN.Modules.SharePointFileExplorer.Tests
{
    /// <summary>
    /// A browser session on the stand-in host page: keeps its cookies and posts the page's form
    /// back with its hidden fields, as a browser would.
    /// </summary>
    internal class PortalClient
    {
        public const string MODULE = "SharePointFileExplorer$";
        public const string EXPLORER = MODULE + "fileExplorerSP$";

        private readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        private readonly string url;

        /// <summary>
        /// Opens the page as the portal user (null: anonymous).
        /// </summary>
        public PortalClient(string portalUser)
        {
            url = Sites.PortalUrl + (portalUser == null ? string.Empty : "?user=" + portalUser);
            Html = http.GetStringAsync(url).Result;
        }

        public string Html { get; private set; }

        public string HintMessage
        {
            get
            {
                Match hint = Regex.Match(Html, "<textarea[^>]*tbHintMessage\"[^>]*>([^<]*)</textarea>");
                return hint.Success ? HttpUtility.HtmlDecode(hint.Groups[1].Value).Trim() : null;
            }
        }

        /// <summary>
        /// Posts the form with the page's hidden fields and these name/value pairs; a file, when
        /// given, goes in the explorer's file field.
        /// </summary>
        public HttpResponseMessage Post(IDictionary<string, string> fields, string fileName = null, byte[] file = null)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            foreach (Match hidden in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                if (!fields.ContainsKey(hidden.Groups[1].Value))
                    form.Add(new StringContent(HttpUtility.HtmlDecode(hidden.Groups[2].Value)), hidden.Groups[1].Value);
            }
            foreach (KeyValuePair<string, string> field in fields)
                form.Add(new StringContent(field.Value), field.Key);
            if (file != null)
                form.Add(new ByteArrayContent(file), EXPLORER + "file", fileName);
            HttpResponseMessage response = http.PostAsync(url, form).Result;
            if (response.Content.Headers.ContentType.MediaType == "text/html")
                Html = response.Content.ReadAsStringAsync().Result;
            return response;
        }

        public void SignIn(string user, string password, bool remember)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                { "__EVENTTARGET", MODULE + "btnShowDocumentLibraries" },
                { MODULE + "tbModuleUserName", user },
                { MODULE + "tbModulePassword", password }
            };
            if (remember)
                fields.Add(MODULE + "chkBoxRememberInfo", "on");
            Post(fields);
        }

        /// <summary>
        /// Opens a folder in the explorer, as a click on it does.
        /// </summary>
        public void Open(string folderPath)
        {
            Post(new Dictionary<string, string> { { EXPLORER + "open", folderPath } });
        }

        /// <summary>
        /// The link of a file that the explorer lists, decoded.
        /// </summary>
        public string FileLink(string fileName)
        {
            return HttpUtility.HtmlDecode(Regex.Match(Html, "<a href=\"([^\"]*)\">" + Regex.Escape(fileName) + "</a>").Groups[1].Value);
        }

        /// <summary>
        /// Calls an explorer command and returns the message it shows (empty: done).
        /// </summary>
        public string Explorer(string command, string path, string target = "")
        {
            Post(new Dictionary<string, string> { { EXPLORER + "command", command }, { EXPLORER + "path", path }, { EXPLORER + "target", target } });
            Match message = Regex.Match(Html, "<p class=\"rfeMessage\">([^<]*)</p>");
            return message.Success ? HttpUtility.HtmlDecode(message.Groups[1].Value) : string.Empty;
        }

        public byte[] Download(string link)
        {
            return http.GetByteArrayAsync(new System.Uri(new System.Uri(url), link)).Result;
        }
    }
}
