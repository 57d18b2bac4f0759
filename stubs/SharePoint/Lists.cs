// Stand-in for a SharePoint site's Lists web service (_vti_bin/Lists.asmx), holding the
// operations that the module calls. Replies carry no whitespace between elements.
namespace SharePointStandIn
{
    using System;
    using System.IO;
    using System.Web.Services;
    using System.Xml;
    using Mono.Unix;

    [WebService(Namespace = Web.NS)]
    public class Lists : WebService
    {
        private const string VIEW = "AllItems";

        [WebMethod]
        public XmlNode GetListCollection()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement lists = doc.CreateElement("Lists", Web.NS);
            foreach (string folder in Web.Libraries)
                lists.AppendChild(ListElement(doc, folder));
            return lists;
        }

        /// <summary>
        /// Rows for the items at any depth below the Folder of queryOptions (else the library)
        /// whose FSObjType is the query's Value: 1 folders, 0 files.
        /// </summary>
        [WebMethod]
        public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID)
        {
            string library = Web.Library(listName);
            string folder = Text(queryOptions, "Folder");
            // Only the text of the first Value element is read, so the field name and operator in
            // the query are ignored. SharePoint evaluates the whole CAML query.
            string type = Text(query, "Value");
            string root = string.IsNullOrEmpty(folder) || folder.Trim('/') == string.Empty ? Path.Combine(Web.Store, library) : Web.Map(folder);

            XmlDocument doc = new XmlDocument();
            XmlElement items = doc.CreateElement("listitems", Web.NS);
            XmlElement data = doc.CreateElement("rs", "data", "urn:schemas-microsoft-com:rowset");
            items.AppendChild(data);
            if (Directory.Exists(root))
            {
                // Entries are listed at every depth below root. SharePoint's GetListItems returns
                // only the folder's own items unless queryOptions ask for a recursive scope, and
                // it honours rowLimit, which this stub ignores.
                foreach (string path in Directory.GetFileSystemEntries(root, "*", SearchOption.AllDirectories))
                {
                    bool isFolder = Directory.Exists(path);
                    if (type == null || type == (isFolder ? "1" : "0"))
                        data.AppendChild(Row(doc, path, isFolder));
                }
            }
            data.SetAttribute("ItemCount", data.ChildNodes.Count.ToString());
            return items;
        }

        [WebMethod]
        public XmlNode GetListAndView(string listName, string viewName)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement listAndView = doc.CreateElement("ListAndView", Web.NS);
            listAndView.AppendChild(ListElement(doc, Web.Library(listName)));
            XmlElement view = doc.CreateElement("View", Web.NS);
            view.SetAttribute("Name", VIEW);
            listAndView.AppendChild(view);
            return listAndView;
        }

        /// <summary>
        /// Cmd Delete removes the file at FileRef; Cmd Update renames the item at FileRef to
        /// BaseName, a file keeping its extension. One Result per Method.
        /// </summary>
        [WebMethod]
        public XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            Web.Library(listName);
            XmlDocument doc = new XmlDocument();
            XmlElement results = doc.CreateElement("Results", Web.NS);
            foreach (XmlElement method in ((XmlElement)updates).GetElementsByTagName("Method"))
            {
                XmlElement result = doc.CreateElement("Result", Web.NS);
                result.SetAttribute("ID", method.GetAttribute("ID") + "," + method.GetAttribute("Cmd"));
                XmlElement errorCode = doc.CreateElement("ErrorCode", Web.NS);
                result.AppendChild(errorCode);
                try
                {
                    Apply(method);
                    errorCode.InnerText = "0x00000000";
                }
                catch (Exception ex)
                {
                    errorCode.InnerText = "0x81020016";
                    XmlElement errorText = doc.CreateElement("ErrorText", Web.NS);
                    errorText.InnerText = ex.Message;
                    result.AppendChild(errorText);
                }
                results.AppendChild(result);
            }
            return results;
        }

        private static void Apply(XmlElement method)
        {
            string path = Web.Map(Field(method, "FileRef"));
            switch (method.GetAttribute("Cmd"))
            {
                case "Delete":
                    // Delete here removes only files, so a FileRef that names a folder fails. In
                    // SharePoint, a Delete on a folder's FileRef removes the folder.
                    if (!File.Exists(path))
                        throw new FileNotFoundException("Item does not exist");
                    File.Delete(path);
                    break;
                case "Update":
                    string renamed = Path.Combine(Path.GetDirectoryName(path), Field(method, "BaseName"));
                    if (Directory.Exists(path))
                        Directory.Move(path, renamed);
                    else
                        File.Move(path, renamed + Path.GetExtension(path));
                    break;
                default:
                    throw new NotSupportedException("Cmd " + method.GetAttribute("Cmd"));
            }
        }

        private static string Field(XmlElement method, string name)
        {
            foreach (XmlElement field in method.GetElementsByTagName("Field"))
            {
                if (field.GetAttribute("Name") == name)
                    return field.InnerText;
            }
            throw new ArgumentException("No field " + name);
        }

        private static string Text(XmlNode node, string name)
        {
            XmlElement element = node as XmlElement;
            XmlNodeList found = element == null ? null : element.GetElementsByTagName(name);
            return found != null && found.Count > 0 ? found[0].InnerText : null;
        }

        private static XmlElement ListElement(XmlDocument doc, string folder)
        {
            string path = Path.Combine(Web.Store, folder);
            XmlElement list = doc.CreateElement("List", Web.NS);
            list.SetAttribute("Title", Web.Title(folder));
            list.SetAttribute("Name", folder);
            list.SetAttribute("ServerTemplate", "101");
            list.SetAttribute("DefaultViewUrl", Web.Url + "/" + folder + "/Forms/" + VIEW + ".aspx");
            list.SetAttribute("WebFullUrl", Web.Url);
            list.SetAttribute("Description", string.Empty);
            list.SetAttribute("ItemCount", Directory.GetFileSystemEntries(path, "*", SearchOption.AllDirectories).Length.ToString());
            return list;
        }

        /// <summary>
        /// Owner, times and size come from the disk; the ID is the inode number.
        /// </summary>
        private static XmlElement Row(XmlDocument doc, string path, bool isFolder)
        {
            UnixFileSystemInfo info = UnixFileSystemInfo.GetFileSystemEntry(path);
            string name = Path.GetFileName(path);
            string owner = info.OwnerUser.UserName;
            XmlElement row = doc.CreateElement("z", "row", "#RowsetSchema");
            row.SetAttribute("ows_ID", info.Inode.ToString());
            row.SetAttribute("ows_LinkFilename", name);
            row.SetAttribute("ows_BaseName", isFolder ? name : Path.GetFileNameWithoutExtension(name));
            row.SetAttribute("ows_ServerUrl", Web.ServerUrl(path));
            row.SetAttribute("ows_Created", Directory.GetCreationTime(path).ToString("yyyy-MM-dd HH:mm:ss"));
            row.SetAttribute("ows_Modified", Directory.GetLastWriteTime(path).ToString("yyyy-MM-dd HH:mm:ss"));
            row.SetAttribute("ows_Author", info.OwnerUserId + ";#" + owner);
            row.SetAttribute("ows_Editor", info.OwnerUserId + ";#" + owner);
            if (!isFolder)
            {
                row.SetAttribute("ows_DocIcon", Path.GetExtension(name).TrimStart('.'));
                row.SetAttribute("ows_FileSizeDisplay", info.Length.ToString());
                row.SetAttribute("ows__Author", owner);
            }
            return row;
        }
    }
}
