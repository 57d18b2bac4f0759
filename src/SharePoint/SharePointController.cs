/*
 * Wraps the SharePoint Lists, Copy and Dws SOAP services to list document libraries, browse
 * folders and files, read and upload file bytes, and create, rename, copy, move and delete items.
 * Each proxy is built lazily from the shared base URL and credential that a constructor stores.
 * Browsing goes through one recursive CAML query in SPGetItems; rows are then kept only when their
 * server URL sits directly under the requested folder. Folder creation and deletion use Dws, file
 * content uses Copy, and deletes and renames send Lists UpdateListItems batches; failures inside
 * try blocks are rethrown as plain exceptions with a fixed message.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QUALEFEN.Modules.SharePointFileExplorer.WSCopy;
using QUALEFEN.Modules.SharePointFileExplorer.WSDws;
using QUALEFEN.Modules.SharePointFileExplorer.WSLists;
using System.IO;
using System.Net;
using System.Linq;

namespace QUALEFEN.Modules.SharePointFileExplorer.SharePoint
{
    public class SharePointController
    {
        #region init

        /// <summary>
        /// Service endpoint paths relative to the site. Each proxy's Url is the base URL, forced to
        /// end with '/', followed by one of these.
        /// </summary>
        private const string LISTS = "_vti_bin/Lists.asmx";
        private const string COPY = "_vti_bin/Copy.asmx";
        private const string DWS = "_vti_bin/Dws.asmx";

        /// <summary>
        /// Used only to build the credential lazily; they stay null when the NetworkCredential
        /// constructor is used.
        /// </summary>
        private string _sharepointUsername;
        private string _sharepointPassword;
        private string _sharepointDomain;
        /// <summary>
        /// Base site URL. The first access to any service property appends a trailing '/' here, so
        /// path trimming in the rename, copy and move methods sees that slash only once some
        /// service has been created.
        /// </summary>
        private string _sharepointUrl;
        private Lists _listsService;
        private Copy _copyService;
        private Dws _dwsService;
        private NetworkCredential _sharepointNetworkCredential;


        /// <summary>
        /// Built on first read from the stored user name, password and domain, then cached. Each
        /// service proxy copies this value into its Credentials when created, so assigning a new
        /// credential later does not change proxies already built.
        /// </summary>
        public NetworkCredential SharepointNetworkCredential
        {
            get
            {
                if (_sharepointNetworkCredential == null)
                {
                    _sharepointNetworkCredential = new NetworkCredential(_sharepointUsername, _sharepointPassword, _sharepointDomain);

                }
                return _sharepointNetworkCredential;
            }
            set { _sharepointNetworkCredential = value; }
        }

        /// <summary>
        /// Lazily creates the Lists proxy used for list enumeration, item queries and
        /// UpdateListItems batches; later reads return the same instance.
        /// </summary>
        public Lists ListsService
        {
            get
            {
                if (_listsService == null)
                {
                    if (!_sharepointUrl.EndsWith("/")) _sharepointUrl += "/";
                    _listsService = new Lists
                    {
                        Url = _sharepointUrl + LISTS,
                        Credentials = SharepointNetworkCredential
                    };
                }
                return _listsService;
            }
        }

        /// <summary>
        /// Lazily creates the Copy proxy used to read file bytes, upload content and copy files
        /// within the server; later reads return the same instance.
        /// </summary>
        public Copy CopyService
        {
            get
            {
                if (_copyService == null)
                {
                    if (!_sharepointUrl.EndsWith("/")) _sharepointUrl += "/";
                    _copyService = new Copy
                    {
                        Url = _sharepointUrl + COPY,
                        Credentials = SharepointNetworkCredential
                    };
                }
                return _copyService;
            }
        }

        /// <summary>
        /// Lazily creates the Dws proxy used to create and delete folders, whose string results are
        /// checked by SPDwsErrorResult.
        /// </summary>
        public Dws DwsService
        {
            get
            {
                if (_dwsService == null)
                {
                    if (!_sharepointUrl.EndsWith("/")) _sharepointUrl += "/";
                    _dwsService = new Dws
                    {
                        Url = _sharepointUrl + DWS,
                        Credentials = SharepointNetworkCredential
                    };
                }
                return _dwsService;
            }
        }

        /// <summary>
        /// Stores the parts for a lazily built credential; no network call happens until a service
        /// property is read.
        /// </summary>
        public SharePointController(string username, string password, string domain, string url)
        {
            _sharepointUsername = username;
            _sharepointPassword = password;
            _sharepointDomain = domain;
            _sharepointUrl = url;
        }

        /// <summary>
        /// Uses the given credential as is, so the user name, password and domain fields remain
        /// unset.
        /// </summary>
        public SharePointController(NetworkCredential networkCredential, string url)
        {
            SharepointNetworkCredential = networkCredential;
            _sharepointUrl = url;
        }
        #endregion

        #region Document libraries

        /// <summary>
        /// Returns the Title of each list from GetListCollection whose ServerTemplate attribute
        /// equals the string "101". Any failure, including from the service call, is rethrown as a
        /// plain Exception carrying only this message.
        /// </summary>
        public List<string> SPGetDocumentLibraries()
        {
            List<string> documentLibList = new List<string>();
            try
            {
                XmlNode documents = ListsService.GetListCollection();
                foreach (XmlElement sub in documents.ChildNodes)
                {
                    if (sub.GetAttribute("ServerTemplate").Equals("101"))
                    {
                        string documentLibraryName = sub.GetAttribute("Title");
                        documentLibList.Add(documentLibraryName);
                    }
                }
                return documentLibList;
            }
            catch
            {
                throw new Exception("SPGetDocumentLibraries failed, please check your information for SharePoint again");
            }
        }

        /// <summary>
        /// Same list filter as SPGetDocumentLibraries, but returns a DocumentLibraryInfo per match
        /// with description and item count added.
        /// </summary>
        public List<DocumentLibraryInfo> SPGetDocumentLibraryInfos()
        {
            List<DocumentLibraryInfo> documentLibList = new List<DocumentLibraryInfo>();
            try
            {
                XmlNode documents = ListsService.GetListCollection();
                foreach (XmlElement sub in documents.ChildNodes)
                {
                    if (sub.GetAttribute("ServerTemplate").Equals("101"))
                    {
                        DocumentLibraryInfo documentLibraryInfo = new DocumentLibraryInfo();
                        documentLibraryInfo.DocumentLibraryName = sub.GetAttribute("Title");

                        // Presence is tested by a substring search over the element's markup. When
                        // it succeeds, GetAttribute supplies the value, and GetAttribute itself
                        // yields an empty string if no such attribute exists.
                        documentLibraryInfo.DocumentLibraryDescription = sub.OuterXml.Contains("Description") ? sub.GetAttribute("Description") : "";
                        // ItemCount text goes through int.Parse, so non-numeric text throws and
                        // surfaces as the generic failure below.
                        documentLibraryInfo.DocumentLibraryItemCount = sub.OuterXml.Contains("ItemCount") ? int.Parse(sub.GetAttribute("ItemCount")) : 0;
                        documentLibList.Add(documentLibraryInfo);                        
                    }
                }
                return documentLibList;
            }
            catch
            {
                throw new Exception("SPGetDocumentLibraryInfo failed");
            }
        }

        /// <summary>
        /// Maps each matching library's Title to the first path segment of its default view URL
        /// after the web URL prefix. For example, WebFullUrl "/sites/a" and DefaultViewUrl
        /// "/sites/a/Lib/Forms/AllItems.aspx" give webUrl "/sites/a/", remainder
        /// "Lib/Forms/AllItems.aspx", and the value "Lib". Libraries missing either attribute are
        /// skipped.
        /// </summary>
        public Dictionary<string, string> SPGetDocumentLibraryProperties()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            try
            {
                XmlNode documents = ListsService.GetListCollection();
                foreach (XmlElement sub in documents.ChildNodes)
                {
                    if (sub.GetAttribute("ServerTemplate").Equals("101"))
                    {
                        string documentLibraryName = sub.GetAttribute("Title");
                        string documentLibraryViewName = sub.GetAttribute("DefaultViewUrl");
                        string webUrl = sub.GetAttribute("WebFullUrl");
                        if (documentLibraryViewName.Length > 0 && webUrl.Length > 0)
                        {
                            webUrl = webUrl + "/";
                            string documentLibraryViewNameFixed = null;
                            if (documentLibraryViewName.Contains(webUrl))
                                documentLibraryViewNameFixed = documentLibraryViewName.Substring(documentLibraryViewName.IndexOf(webUrl) + webUrl.Length);
                            else
                                documentLibraryViewNameFixed = documentLibraryViewName;
                            // Keeps the text up to the first '/'. A remainder with no '/' makes
                            // Substring throw, and a duplicate Title makes Add throw; both end in
                            // the generic failure below.
                            documentLibraryViewNameFixed = documentLibraryViewNameFixed.Substring(0, documentLibraryViewNameFixed.IndexOf('/'));
                            dict.Add(documentLibraryName, documentLibraryViewNameFixed);
                        }
                    }
                }
                return dict;
            }
            catch
            {
                throw new Exception("SPGetDocumentLibraryProperties failed");
            }
        }

        #endregion

        #region Items

        /// <summary>
        /// Runs one GetListItems call on the named library, filtered by FSObjType equal to
        /// itemType; SPGetFolders and SPGetFolderInfos pass "1", the file methods pass "0". The
        /// query options ask for RecursiveAll scope starting at folderPath, which is XML-escaped.
        /// Empty ViewFields and null view, row limit and webID are passed through, and the raw
        /// result node is returned for the caller to parse.
        /// </summary>
        private XmlNode SPGetItems(string documentLibraryName, string folderPath, string itemType)
        {
            XmlDocument xd = new XmlDocument();
            XmlNode query = xd.CreateNode(XmlNodeType.Element, "Query", "");
            XmlNode viewFields = xd.CreateNode(XmlNodeType.Element, "ViewFields", "");            
            XmlNode queryOptions = xd.CreateNode(XmlNodeType.Element, "QueryOptions", "");
            queryOptions.InnerXml = "<QueryOptions>" +
                                          "<ViewAttributes Scope='RecursiveAll'/>" +
                                          "<Folder>" + System.Security.SecurityElement.Escape(folderPath) + "</Folder>" +
                                        "</QueryOptions>";
            viewFields.InnerXml = "";
            query.InnerXml = "<Where>" +
                                   "<Eq>" +
                                     "<FieldRef Name='FSObjType'/>" +
                                       "<Value Type='Lookup'>" + itemType + "</Value>" +
                                   "</Eq>" +
                                 "</Where>";
            try
            {
                return ListsService.GetListItems(documentLibraryName, null, query, viewFields, null, queryOptions, null);
            }
            catch
            {
                throw new Exception("GetItems failed");
            }
        }

        /// <summary>
        /// Lists the names of folders directly inside folderPath. folderPath gets a trailing '/'
        /// first because the match below concatenates it with the item name.
        /// </summary>
        public List<string> SPGetFolders(string documentLibraryName, string documentLibraryViewName, string folderPath)
        {
            XmlDocument xd = new XmlDocument();
            List<string> foldersCollection = new List<string>();
            if (!folderPath.EndsWith("/"))
                folderPath += "/";
            XmlNode nodes = SPGetItems(documentLibraryName, folderPath, "1");
            if (nodes == null)
                return null;
            xd.LoadXml(nodes.OuterXml);
            // Rows come back as z:row elements. Because the query is recursive, this list also
            // holds items from deeper folders.
            XmlNodeList xRowList = xd.GetElementsByTagName("z:row");
            for (int i = 0; i < xRowList.Count; i++)
            {
                string folderName = xRowList.Item(i).OuterXml.Contains("ows_LinkFilename") ? xRowList.Item(i).Attributes["ows_LinkFilename"].Value : "";
                string folderFullPath = xRowList.Item(i).OuterXml.Contains("ows_ServerUrl") ? xRowList.Item(i).Attributes["ows_ServerUrl"].Value : "";
                if (folderPath == "") folderPath = documentLibraryViewName + "/";
                if (folderName != null && folderFullPath != null)
                {
                    // Keeps only direct children. With folderPath "Lib/A/" and name "B", a
                    // ServerUrl of "/Lib/A/B" contains "Lib/A/B" and is kept, while "/Lib/A/X/B"
                    // is not.
                    if (folderFullPath.Contains(folderPath + folderName))
                    {
                        foldersCollection.Add(folderName);
                    }
                }
            }
            return foldersCollection;
        }

        /// <summary>
        /// Same query and direct-child filter as SPGetFolders, but builds a FolderInfo per match
        /// with ID, times, author and editor read from the row's ows_ attributes.
        /// </summary>
        public List<FolderInfo> SPGetFolderInfos(string documentLibraryName, string documentLibraryViewName, string folderPath)
        {
            XmlDocument xd = new XmlDocument();
            List<FolderInfo> folderInfoCollection = new List<FolderInfo>();
            if (!folderPath.EndsWith("/"))
                folderPath += "/";
            XmlNode nodes = SPGetItems(documentLibraryName, folderPath, "1");
            if (nodes == null)
                return null;
            xd.LoadXml(nodes.OuterXml);
            XmlNodeList xRowList = xd.GetElementsByTagName("z:row");
            for (int i = 0; i < xRowList.Count; i++)
            {
                string folderName = xRowList.Item(i).OuterXml.Contains("ows_LinkFilename") ? xRowList.Item(i).Attributes["ows_LinkFilename"].Value : "";
                string folderFullPath = xRowList.Item(i).OuterXml.Contains("ows_ServerUrl") ? xRowList.Item(i).Attributes["ows_ServerUrl"].Value : "";
                if (folderPath == "") folderPath = documentLibraryViewName + "/";
                if (folderName != null && folderFullPath != null)
                {
                    if (folderFullPath.Contains(folderPath + folderName))
                    {
                        string folderAuthor = xRowList.Item(i).OuterXml.Contains("ows_Author") ? xRowList.Item(i).Attributes["ows_Author"].Value : "";
                        // Keeps only the text after the last '#', so a value like "7;#Name"
                        // becomes "Name"; values without '#' are kept whole.
                        if (folderAuthor.Contains('#')) folderAuthor = folderAuthor.Substring(folderAuthor.LastIndexOf('#') + 1);

                        string folderModifiedBy = xRowList.Item(i).OuterXml.Contains("ows_Editor") ? xRowList.Item(i).Attributes["ows_Editor"].Value : "";
                        if (folderModifiedBy.Contains('#')) folderModifiedBy = folderModifiedBy.Substring(folderModifiedBy.LastIndexOf('#') + 1);

                        FolderInfo folderInfo = new FolderInfo();
                        folderInfo.FolderName = folderName;
                        // The relative path is the slash-terminated folderPath plus the name, e.g.
                        // "Lib/A/" + "B" gives "Lib/A/B".
                        folderInfo.FolderRelativePath = folderPath + folderName;
                        folderInfo.FolderID = xRowList.Item(i).OuterXml.Contains("ows_ID") ? xRowList.Item(i).Attributes["ows_ID"].Value : "";
                        folderInfo.FolderCreatedTime = xRowList.Item(i).OuterXml.Contains("ows_Created") ? xRowList.Item(i).Attributes["ows_Created"].Value : "";
                        folderInfo.FolderLastModificationTime = xRowList.Item(i).OuterXml.Contains("ows_Modified") ? xRowList.Item(i).Attributes["ows_Modified"].Value : "";
                        folderInfo.FolderAuthor = folderAuthor;
                        folderInfo.FolderModifiedBy = folderModifiedBy;

                        folderInfoCollection.Add(folderInfo);
                    }
                }
            }
            return folderInfoCollection;
        }

        /// <summary>
        /// Lists files directly inside folderPath as FileInfo records. Unlike the other listing
        /// methods, this one uses folderPath as given, so the direct-child match needs it to end in
        /// '/'. SPRenameFile passes a parent path that keeps its last slash.
        /// </summary>
        public List<FileInfo> SPGetFileInfos(string documentLibraryName, string documentLibraryViewName, string folderPath)
        {
            XmlDocument xd = new XmlDocument();
            List<FileInfo> fileInfoCollection = new List<FileInfo>();
            XmlNode nodes = SPGetItems(documentLibraryName, folderPath, "0");
            if (nodes == null)
                return null;
            xd.LoadXml(nodes.OuterXml);
            XmlNodeList xRowList = xd.GetElementsByTagName("z:row");
            for (int i = 0; i < xRowList.Count; i++)
            {
                string fileName = xRowList.Item(i).OuterXml.Contains("ows_LinkFilename") ? xRowList.Item(i).Attributes["ows_LinkFilename"].Value : "";
                string fileFullPath = xRowList.Item(i).OuterXml.Contains("ows_ServerUrl") ? xRowList.Item(i).Attributes["ows_ServerUrl"].Value : "";
                // An empty folderPath falls back to the view name plus '/'. That value then drives
                // the direct-child match and both relative paths below.
                if (folderPath == "") folderPath = documentLibraryViewName + "/";
                // Builds the fake path by replacing the first segment with the library name and
                // dropping empty segments. For example, "Shared Documents/A/B/" in library "Docs"
                // becomes "Docs/A/B/". The result is the same for every row.
                string[] folderPathArray = folderPath.Split('/');
                folderPathArray[0] = documentLibraryName;
                string folderPathFinal = string.Empty;
                foreach (string folder in folderPathArray)
                {
                    if (folder != null && folder != "")
                    {
                        folderPathFinal = folderPathFinal + folder + "/";
                    }
                }
                if (fileName != null && fileFullPath != null)
                {
                    if (fileFullPath.Contains(folderPath + fileName))
                    {
                        FileInfo fileInfo = new FileInfo();
                        string fileModifiedBy = xRowList.Item(i).OuterXml.Contains("ows_Editor") ? xRowList.Item(i).Attributes["ows_Editor"].Value : "";
                        if (fileModifiedBy.Contains("#")) fileModifiedBy = fileModifiedBy.Substring(fileModifiedBy.LastIndexOf('#') + 1);

                        fileInfo.FileID = xRowList.Item(i).OuterXml.Contains("ows_ID") ? xRowList.Item(i).Attributes["ows_ID"].Value : "";
                        fileInfo.FileBaseName = xRowList.Item(i).OuterXml.Contains("ows_BaseName") ? xRowList.Item(i).Attributes["ows_BaseName"].Value : "";
                        fileInfo.FileName = fileName;
                        fileInfo.FileExtension = xRowList.Item(i).OuterXml.Contains("ows_DocIcon") ? xRowList.Item(i).Attributes["ows_DocIcon"].Value : "";
                        fileInfo.FileLastModificationTime = xRowList.Item(i).OuterXml.Contains("ows_Modified") ? xRowList.Item(i).Attributes["ows_Modified"].Value : "";
                        fileInfo.FileCreatedTime = xRowList.Item(i).OuterXml.Contains("ows_Created") ? xRowList.Item(i).Attributes["ows_Created"].Value : "";
                        // Note the double underscore: this reads a different field from ows_Author.
                        fileInfo.FileAuthor = xRowList.Item(i).OuterXml.Contains("ows__Author") ? xRowList.Item(i).Attributes["ows__Author"].Value : "";
                        fileInfo.FileModifiedBy = fileModifiedBy;
                        fileInfo.FileRelativePath = folderPath + fileName;
                        fileInfo.FileFakeRelativePath = folderPathFinal + fileName;                        
                        // The displayed size text is parsed as an int. A missing attribute yields
                        // an empty string here, which int.Parse rejects with an exception that is
                        // not caught in this method.
                        fileInfo.FileSize = int.Parse(xRowList.Item(i).OuterXml.Contains("ows_FileSizeDisplay") ? xRowList.Item(i).Attributes["ows_FileSizeDisplay"].Value : "");

                        fileInfoCollection.Add(fileInfo);
                    }
                }
            }
            return fileInfoCollection;
        }

        /// <summary>
        /// Name-only variant of SPGetFileInfos. It gives folderPath a trailing '/', runs the same
        /// file query and direct-child filter, and returns just the link file names.
        /// </summary>
        public List<string> SPGetFiles(string documentLibraryName, string documentLibraryViewName, string folderPath)
        {
            XmlDocument xd = new XmlDocument();
            List<string> filesCollection = new List<string>();
            if (!folderPath.EndsWith("/"))
                folderPath += "/";
            XmlNode nodes = SPGetItems(documentLibraryName, folderPath, "0");
            if (nodes == null)
                return null;
            xd.LoadXml(nodes.OuterXml);
            XmlNodeList xRowList = xd.GetElementsByTagName("z:row");
            for (int i = 0; i < xRowList.Count; i++)
            {
                string fileName = xRowList.Item(i).OuterXml.Contains("ows_LinkFilename") ? xRowList.Item(i).Attributes["ows_LinkFilename"].Value : "";
                string fileFullPath = xRowList.Item(i).OuterXml.Contains("ows_ServerUrl") ? xRowList.Item(i).Attributes["ows_ServerUrl"].Value : "";
                if (folderPath == "") folderPath = documentLibraryViewName + "/";
                if (fileName != null && fileFullPath != null)
                {
                    if (fileFullPath.Contains(folderPath + fileName))
                    {
                        filesCollection.Add(fileName);
                    }
                }
            }
            return filesCollection;
        }

        /// <summary>
        /// Downloads a file's bytes through the Copy service's GetItem, which also returns field
        /// metadata that is not used here; any failure becomes a plain Exception.
        /// </summary>
        public byte[] SPGetFileContent(string fileAbsoluteUrl)
        {
            FieldInformation[] fields = new FieldInformation[] { new FieldInformation() };
            try
            {
                byte[] attachmentContents;
                CopyService.GetItem(fileAbsoluteUrl, out fields, out attachmentContents);
                return attachmentContents;
            }
            catch
            {
                throw new Exception("SPGetFileContent failed " + fields.ToString());
            }
        }

        /// <summary>
        /// Uploads a stream as a new file at folderAbsolutePath + fileName through CopyIntoItems,
        /// with a single space as the source URL and one empty field entry.
        /// </summary>
        public void SPUploadFile(string folderAbsolutePath, string fileName, Stream fileContent)
        {
            if (!folderAbsolutePath.EndsWith("/"))
                folderAbsolutePath += "/";
            string[] destinationUrls = new string[] { folderAbsolutePath + fileName };
            FieldInformation[] fieldInformations = new FieldInformation[] { new FieldInformation() };
            // The whole stream is buffered in memory. The array is sized from Length and filled by
            // CopyTo from the stream's current position, so the stream must support Length.
            byte[] content = new byte[fileContent.Length];
            fileContent.CopyTo(new MemoryStream(content));
            CopyResult[] results = new CopyResult[] { new CopyResult(), new CopyResult() };
            try
            {
                uint copyIntoItemsResult = CopyService.CopyIntoItems(" ", destinationUrls, fieldInformations,
                                                                     content, out results);
                // On a zero return, every per-destination result is still inspected, and any
                // ErrorMessage counts as failure. The throw inside the try is caught below and
                // replaced by the same message.
                if (copyIntoItemsResult == 0)
                {
                    foreach (CopyResult result in results)
                    {
                        if (result.ErrorMessage != null)
                            throw new Exception("SPUploadFile failed");
                    }
                }
            }
            catch
            {
                throw new Exception("SPUploadFile failed");
            }
        }

        /// <summary>
        /// Creates a folder through Dws; the service reports errors inside its returned string,
        /// which SPDwsErrorResult inspects. folderPath is site-relative, as SPCopyFolderLocal
        /// passes it without a leading '/'.
        /// </summary>
        public void SPCreateFolder(string folderPath)
        {
            try
            {
                string result = DwsService.CreateFolder(folderPath);
                if (SPDwsErrorResult(result)) throw new Exception("SPCreateFolder failed");
            }
            catch
            {
                throw new Exception("SPCreateFolder failed");
            }
        }

        /// <summary>
        /// Deletes a folder through Dws with the same error check and rethrow pattern as
        /// SPCreateFolder.
        /// </summary>
        public void SPDeleteFolder(string folderPath)
        {
            try
            {
                string result = DwsService.DeleteFolder(folderPath);
                if (SPDwsErrorResult(result))
                    throw new Exception("SPDeleteFolder failed");
            }
            catch
            {
                throw new Exception("SPDeleteFolder failed");
            }
        }

        /// <summary>
        /// Deletes one file with an UpdateListItems Delete batch that identifies the item by its
        /// escaped FileRef. The list and its default view are looked up first because the batch and
        /// call use their internal Name values, not the display name.
        /// </summary>
        public void SPDeleteFile(string documentLibraryName, string fileAbsolutePath)
        {
            // GetListAndView with an empty view name is read as list node first, view node second.
            // These lookups sit outside the try, so their exceptions reach the caller unchanged.
            XmlNode documentLibraryAndViewProperties = ListsService.GetListAndView(documentLibraryName, "");
            string documentLibraryInternalName = documentLibraryAndViewProperties.ChildNodes[0].Attributes["Name"].Value;
            string documentLibraryViewName = documentLibraryAndViewProperties.ChildNodes[1].Attributes["Name"].Value;
            XmlDocument xd = new XmlDocument();
            XmlElement updates = xd.CreateElement("Batch");
            updates.InnerXml = "<Method ID='1' Cmd='Delete'>" +
                                  "<Field Name='ID'>1</Field>" +
                                  "<Field Name='FileRef'>" + System.Security.SecurityElement.Escape(fileAbsolutePath) + "</Field></Method>";
            updates.SetAttribute("ListVersion", "1");
            updates.SetAttribute("ViewName", documentLibraryViewName);
            try
            {
                XmlNode result = ListsService.UpdateListItems(documentLibraryInternalName, updates);
                // Success is read from the first result's first child text. Only "0x00000000"
                // returns normally; any other value throws, and the catch turns that into the same
                // message.
                if (result.ChildNodes[0].ChildNodes[0].InnerText.Equals("0x00000000"))
                    return;
                else
                    throw new Exception("SPDeleteFile failed");
            }
            catch
            {
                throw new Exception("SPDeleteFile failed");
            }
        }

        /// <summary>
        /// Renames a folder by updating its BaseName through UpdateListItems. The absolute path is
        /// split into old name and parent, the parent is made site-relative, and SPGetFolderInfos
        /// looks up the folder to get its item ID. If no folder has the old name, the method
        /// returns without change. For example, with base URL U, the path U + "Lib/A/" gives old
        /// name "A" and parent "Lib/".
        /// </summary>
        public void SPRenameFolder(string documentLibraryName, string documentLibraryViewName, string folderAbsolutePath, string newFolderName)
        {
            if (folderAbsolutePath.EndsWith("/"))
                folderAbsolutePath = folderAbsolutePath.TrimEnd('/');
            string folderOldName = folderAbsolutePath.Substring(folderAbsolutePath.LastIndexOf('/') + 1);
            string folderParentPath = folderAbsolutePath.Substring(0, folderAbsolutePath.LastIndexOf('/') + 1);
            if (folderParentPath.Contains(_sharepointUrl))
                folderParentPath = folderParentPath.Substring(folderParentPath.IndexOf(_sharepointUrl) + _sharepointUrl.Length);
            // Removes a leading '/' that remains when _sharepointUrl has not yet gained its
            // trailing slash, which is the case before any service proxy has been created.
            if (folderParentPath.StartsWith("/")) folderParentPath = folderParentPath.TrimStart('/');
            List<FolderInfo> folderInfos = SPGetFolderInfos(documentLibraryName, documentLibraryViewName, folderParentPath);
            // Takes the first folder whose name matches exactly; the string comparison is
            // case-sensitive.
            FolderInfo folder = folderInfos.FindAll(info => info.FolderName == folderOldName).FirstOrDefault();
            if (folder != null)
            {
                XmlDocument xd = new XmlDocument();
                XmlNode documentLibraryAndViewProperties = ListsService.GetListAndView(documentLibraryName, "");
                string documentLibraryInternalName = documentLibraryAndViewProperties.ChildNodes[0].Attributes["Name"].Value;
                string documentLibraryViewInternalName = documentLibraryAndViewProperties.ChildNodes[1].Attributes["Name"].Value;

                XmlElement updates = xd.CreateElement("Batch");
                updates.InnerXml = "<Method ID='1' Cmd='Update'>" +
                                        "<Field Name='ID'>" + System.Security.SecurityElement.Escape(folder.FolderID) + "</Field>" +
                                        "<Field Name='FileRef'>" + System.Security.SecurityElement.Escape(folderAbsolutePath) + "</Field>" +
                                        "<Field Name='BaseName'>" + System.Security.SecurityElement.Escape(newFolderName) + "</Field>" +
                                    "</Method>";
                updates.SetAttribute("ListVersion", "1");
                updates.SetAttribute("ViewName", documentLibraryViewInternalName);
                // This call and the lookups above are not wrapped in try/catch, so service
                // exceptions reach the caller as thrown.
                XmlNode result = ListsService.UpdateListItems(documentLibraryInternalName, updates);
                if (result.ChildNodes[0].ChildNodes[0].InnerText.Equals("0x00000000"))
                    return;
                else
                    throw new Exception("SPRenameFolder failed");
            }
        }

        /// <summary>
        /// Renames a file the same way as SPRenameFolder, looking it up through SPGetFileInfos on
        /// its parent path to obtain the item ID. No match means no change and no exception.
        /// </summary>
        public void SPRenameFile(string documentLibraryName, string documentLibraryViewName, string fileAbsolutePath, string newFileName)
        {
            string fileOldName = fileAbsolutePath.Substring(fileAbsolutePath.LastIndexOf('/') + 1);
            // The parent keeps its final '/', which the direct-child match in SPGetFileInfos
            // depends on.
            string fileParentPath = fileAbsolutePath.Substring(0, fileAbsolutePath.LastIndexOf('/') + 1);
            if (fileParentPath.Contains(_sharepointUrl))
                fileParentPath = fileParentPath.Substring(fileParentPath.IndexOf(_sharepointUrl) + _sharepointUrl.Length);
            if (fileParentPath.StartsWith("/")) fileParentPath = fileParentPath.TrimStart('/');
            List<FileInfo> fileInfoCollection = SPGetFileInfos(documentLibraryName, documentLibraryViewName, fileParentPath);
            FileInfo file = fileInfoCollection.FindAll(info => info.FileName == fileOldName).FirstOrDefault();
            if (file != null)
            {
                XmlDocument xd = new XmlDocument();
                XmlNode documentLibraryAndViewProperties = ListsService.GetListAndView(documentLibraryName, "");
                string documentLibraryInternalName = documentLibraryAndViewProperties.ChildNodes[0].Attributes["Name"].Value;
                string documentLibraryViewInternalName = documentLibraryAndViewProperties.ChildNodes[1].Attributes["Name"].Value;

                // Only the text before the last '.' is sent as BaseName; for example,
                // "report.v2.docx" becomes "report.v2". A name with no '.' is sent whole.
                if (newFileName.Contains('.'))
                    newFileName = newFileName.Substring(0, newFileName.LastIndexOf('.'));

                XmlElement updates = xd.CreateElement("Batch");
                updates.InnerXml = "<Method ID='1' Cmd='Update'>" +
                                        "<Field Name='ID'>" + System.Security.SecurityElement.Escape(file.FileID) + "</Field>" +
                                        "<Field Name='FileRef'>" + System.Security.SecurityElement.Escape(fileAbsolutePath) + "</Field>" +
                                        "<Field Name='BaseName'>" + System.Security.SecurityElement.Escape(newFileName) + "</Field>" +
                                    "</Method>";
                updates.SetAttribute("ListVersion", "1");
                updates.SetAttribute("ViewName", documentLibraryViewInternalName);
                XmlNode result = ListsService.UpdateListItems(documentLibraryInternalName, updates);
                if (result.ChildNodes[0].ChildNodes[0].InnerText.Equals("0x00000000"))
                    return;
                else
                    throw new Exception("SPRenameFile failed");
            }
        }

        /// <summary>
        /// Copies one server file to one or more destination URLs with CopyIntoItemsLocal. The
        /// results array starts as two placeholders and is replaced by the service's out value.
        /// </summary>
        public void SPCopyFileLocal(string copyFromUrl, string[] copyToUrls)
        {
            CopyResult[] results = new CopyResult[] { new CopyResult(), new CopyResult() };
            try
            {
                uint copyResult = CopyService.CopyIntoItemsLocal(copyFromUrl, copyToUrls, out results);
                // A zero return can still carry per-destination errors, as in SPUploadFile.
                if (copyResult == 0 && Array.TrueForAll(results, res => res.ErrorMessage == null))
                    return;
                else
                    throw new Exception("SPCopyFileLocal failed");
            }
            catch
            {
                // Any failure lands here, including the throw inside the try. Messages are
                // gathered from results whose DestinationUrl is null and appended to the exception
                // text.
                string errors = string.Empty;
                foreach (CopyResult res in results)
                {
                    if (res.DestinationUrl == null)
                    {
                        errors += res.ErrorMessage;
                    }
                }
                throw new Exception("SPCopyFileLocal failed " + errors);
            }
        }

        /// <summary>
        /// Recursively copies folderName from one parent to another. Parents get trailing slashes
        /// and are reduced to site-relative form for Dws and the list queries, while file copies
        /// use the absolute forms. The target folder is created before its files are copied, then
        /// each subfolder is handled by a recursive call with both parents extended by folderName.
        /// For example, parents U+"Lib/A/" and U+"Lib/B/" with folder "X" create "Lib/B/X" and copy
        /// U+"Lib/A/X/f" to U+"Lib/B/X/f".
        /// </summary>
        public void SPCopyFolderLocal(string documentLibraryName, string documentLibraryViewName, string folderName, string fromAbsoluteParentPath, string toAbsoluteParentPath)
        {
            if (!fromAbsoluteParentPath.EndsWith("/")) fromAbsoluteParentPath += "/";
            if (!toAbsoluteParentPath.EndsWith("/")) toAbsoluteParentPath += "/";
            string fromParentPath = fromAbsoluteParentPath;
            if (fromParentPath.Contains(_sharepointUrl))
                fromParentPath = fromParentPath.Substring(fromParentPath.IndexOf(_sharepointUrl) + _sharepointUrl.Length);
            string toParentPath = toAbsoluteParentPath;
            if (toParentPath.Contains(_sharepointUrl))
                toParentPath = toParentPath.Substring(toParentPath.IndexOf(_sharepointUrl) + _sharepointUrl.Length);
            SPCreateFolder(toParentPath.TrimStart('/') + folderName);
            // The listing path has no trailing '/'; SPGetFiles and SPGetFolders add it themselves.
            List<string> fileCollection = SPGetFiles(documentLibraryName, documentLibraryViewName, fromParentPath + folderName);
            if (fileCollection.Count > 0)
            {
                foreach (string fileName in fileCollection)
                {
                    string[] destinationUrls = new string[] { toAbsoluteParentPath + folderName + "/" + fileName };
                    SPCopyFileLocal(fromAbsoluteParentPath + folderName + "/" + fileName, destinationUrls);
                }
            }
            List<string> folderCollection = SPGetFolders(documentLibraryName, documentLibraryViewName, fromParentPath + folderName);
            if (folderCollection.Count > 0)
            {
                foreach (string folder in folderCollection)
                {
                    // Child parents are passed without a trailing '/', which the recursive call
                    // adds at its start.
                    SPCopyFolderLocal(documentLibraryName, documentLibraryViewName, folder, fromAbsoluteParentPath + folderName, toAbsoluteParentPath + folderName);
                }
            }
        }

        /// <summary>
        /// Moves a folder by copying it in the same order as SPCopyFolderLocal, with subfolders
        /// handled by SPCopyFolderLocal, and then deleting the source through Dws. An exception in
        /// any earlier step stops the method before the delete, so the source is kept.
        /// </summary>
        public void SPMoveFolderLocal(string documentLibraryName, string documentLibraryViewName, string folderName, string fromAbsoluteParentPath, string toAbsoluteParentPath)
        {
            if (!fromAbsoluteParentPath.EndsWith("/")) fromAbsoluteParentPath += "/";
            if (!toAbsoluteParentPath.EndsWith("/")) toAbsoluteParentPath += "/";
            string fromParentPath = fromAbsoluteParentPath;
            if (fromParentPath.Contains(_sharepointUrl))
                fromParentPath = fromParentPath.Substring(fromParentPath.IndexOf(_sharepointUrl) + _sharepointUrl.Length);
            string toParentPath = toAbsoluteParentPath;
            if (toParentPath.Contains(_sharepointUrl))
                toParentPath = toParentPath.Substring(toParentPath.IndexOf(_sharepointUrl) + _sharepointUrl.Length);
            SPCreateFolder(toParentPath.TrimStart('/') + folderName);
            List<string> fileCollection = SPGetFiles(documentLibraryName, documentLibraryViewName, fromParentPath + folderName);
            if (fileCollection.Count > 0)
            {
                foreach (string fileName in fileCollection)
                {
                    string[] destinationUrls = new string[] { toAbsoluteParentPath + folderName + "/" + fileName };
                    SPCopyFileLocal(fromAbsoluteParentPath + folderName + "/" + fileName, destinationUrls);
                }
            }
            List<string> folderCollection = SPGetFolders(documentLibraryName, documentLibraryViewName, fromParentPath + folderName);
            if (folderCollection.Count > 0)
            {
                foreach (string folder in folderCollection)
                {
                    SPCopyFolderLocal(documentLibraryName, documentLibraryViewName, folder, fromAbsoluteParentPath + folderName, toAbsoluteParentPath + folderName);
                }
            }
            // Deletion comes last and removes the source folder, subfolders included, by its
            // site-relative path.
            SPDeleteFolder(fromParentPath.TrimStart('/') + folderName);
        }

        /// <summary>
        /// Reads only the first node of a Dws result fragment and reports an error when that node
        /// is named Error. DTD processing is ignored and no resolver is set, so parsing fetches no
        /// external resources.
        /// </summary>
        private bool SPDwsErrorResult(string ResultFragment)
        {
            StringReader strReader = new StringReader(ResultFragment);
            XmlTextReader xtr = new XmlTextReader(strReader);
            xtr.DtdProcessing = DtdProcessing.Ignore;
            xtr.XmlResolver = null;
            xtr.Read();
            if (xtr.Name.Equals("Error")) return true;
            else return false;
        }

        #endregion
    }
}
