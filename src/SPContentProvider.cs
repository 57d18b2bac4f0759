/*
 * Connects a Telerik file browser to SharePoint document libraries, turning each browser operation
 * on a path into SharePointController calls. The constructor takes the SharePoint base URL from
 * the first view path, and takes encrypted credentials from the current user's profile or, failing
 * that, from session. The controller is built lazily from those decrypted credentials, and the
 * library dictionary is then fetched through it, so every operation depends on both. Incoming
 * paths pass through GetDocumentLibraryName and ProcessRelativePath, which strip the base URL and
 * replace the first segment with its dictionary value. Operations report success with an empty
 * string and failure with a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using Telerik.Web.UI;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using Telerik.Web.UI.Widgets;
using QUALEFEN.Modules.SharePointFileExplorer.SharePoint;
using DotNetNuke.Entities.Host;
using FileInfo = QUALEFEN.Modules.SharePointFileExplorer.SharePoint.FileInfo;

namespace QUALEFEN.Modules.SharePointFileExplorer
{
    /// <summary>
    /// Methods marked override implement the Telerik provider contract; the private helpers handle
    /// path parsing and building items.
    /// </summary>
    public class SPContentProvider : FileBrowserContentProvider
    {
        /// <summary>
        /// Names of the user profile properties that hold the encrypted SharePoint user name and
        /// password.
        /// </summary>
        private const string SPUSER = "SPUserName";
        private const string SPPASSWORD = "SPPassword";

        /// <summary>
        /// Relative URL of the handler that serves file content; GetItemUrl appends a path query to
        /// it.
        /// </summary>
        private string _itemHandlerPath = "DesktopModules/SharePointFileExplorer/FileExplorerHandler.ashx"; //Path to FileExplorerHandler

        private string _sharepointUrl;
        private string _encryptSPUserName;
        private string _encryptSPPassword;

        /// <summary>
        /// Cached on first use by DocumentLibraryDictionary. Keys are first path segments as the
        /// browser shows them; values are what ProcessRelativePath puts in their place.
        /// </summary>
        private Dictionary<string, string> _documentLibraryDictionary;
        private string _sessionedSPDomain;
        private SharePointController _sharePointController;

        #region Properties
        private string ItemHandlerPath
        {
            get
            {
                return this._itemHandlerPath;
            }
        }

        private string SharePointUrl
        {
            get
            {
                return this._sharepointUrl;
            }
        }

        private string EncryptSPUserName
        {
            get { return this._encryptSPUserName; }
        }

        private string EncryptSPPassword
        {
            get { return this._encryptSPPassword; }
        }

        private string SessionedSPDomain
        {
            get { return this._sessionedSPDomain; }
        }

        /// <summary>
        /// Created once per provider instance. The stored credentials are decrypted with Host.GUID
        /// as the key, so they must have been encrypted with that same key.
        /// </summary>
        public SharePointController SharePointController
        {
            get
            {
                if (_sharePointController == null)
                {
                    PortalSecurity portalSecurity = new PortalSecurity();
                    string spUser = portalSecurity.Decrypt(Host.GUID, EncryptSPUserName);
                    string spPwd = portalSecurity.Decrypt(Host.GUID, EncryptSPPassword);
                    _sharePointController = new SharePointController(spUser, spPwd, this.SessionedSPDomain, this.SharePointUrl);
                }
                return _sharePointController;
            }
        }

        /// <summary>
        /// Fetched from SharePoint on first access through the lazily built controller, then reused
        /// for every later path lookup.
        /// </summary>
        public Dictionary<string, string> DocumentLibraryDictionary
        {
            get
            {
                if (_documentLibraryDictionary == null)
                {
                    _documentLibraryDictionary = SharePointController.SPGetDocumentLibraryProperties();
                }
                return _documentLibraryDictionary;
            }
        }
        #endregion

        #region Constructor
        public SPContentProvider(HttpContext context, string[] searchPatterns, string[] viewPaths, string[] uploadPaths, string[] deletePaths, string selectedUrl, string selectedItemTag)
            : base(context, searchPatterns, viewPaths, uploadPaths, deletePaths, selectedUrl, selectedItemTag)
        {
            // Keeps everything up to and including the last slash. For example, "X/Site/Lib"
            // becomes "X/Site/". Every later path operation strips or prepends this value, so it
            // must be set before any operation runs.
            if (viewPaths[0] != null)
                _sharepointUrl = viewPaths[0].Substring(0, viewPaths[0].LastIndexOf('/') + 1);

            // Get user-defined sp user & password
            UserInfo currUser = UserController.GetCurrentUserInfo();
            // Profile credentials win only when both values are present. Otherwise the session
            // dictionaries are read, keyed by user name; a missing user key there throws. If
            // neither source applies, both fields stay null.
            if (string.IsNullOrEmpty(currUser.Profile.GetPropertyValue(SPUSER)) || string.IsNullOrEmpty(currUser.Profile.GetPropertyValue(SPPASSWORD)))
            {
                if (context.Session["TempSPUserName"] != null && context.Session["TempSPPassword"] != null)
                {
                    _encryptSPUserName = ((Dictionary<string, string>)context.Session["TempSPUserName"])[currUser.Username];
                    _encryptSPPassword = ((Dictionary<string, string>)context.Session["TempSPPassword"])[currUser.Username];
                }
            }
            else
            {
                _encryptSPUserName = currUser.Profile.GetPropertyValue(SPUSER);
                _encryptSPPassword = currUser.Profile.GetPropertyValue(SPPASSWORD);
            }

            // The domain comes from session in every case and is null when the session has no
            // entry.
            _sessionedSPDomain = (string)context.Session["TempSPDomain"];
        }
        #endregion

        #region Override Methods
        public override bool CheckDeletePermissions(string folderPath)
        {
            return true;
        }

        public override bool CheckWritePermissions(string folderPath)
        {
            return true;
        }

        /// <summary>
        /// Returns an empty string on success, or a message the browser shows when the name exists
        /// or the call fails.
        /// </summary>
        public override string CreateDirectory(string path, string name)
        {
            // The trailing slash makes path + name form a new segment rather than extending the
            // last one.
            if (!path.EndsWith("/"))
                path += "/";

            string documentLibraryName = GetDocumentLibraryName(path);
            List<string> folders = SharePointController.SPGetFolders(documentLibraryName, DocumentLibraryDictionary[documentLibraryName], ProcessRelativePath(path));
            // Compares the name exactly against the names of the existing subfolders at this
            // level.
            if (folders.Contains(name))
                return name + " already exists...";

            string folderPath = ProcessRelativePath(path + name);
            // ProcessRelativePath always ends a non-empty result with "/", so it is trimmed before
            // the create call.
            if (folderPath.EndsWith("/"))
                folderPath = folderPath.TrimEnd('/');

            try
            {
                SharePointController.SPCreateFolder(folderPath);
                return string.Empty;
            }
            catch (Exception ex)
            {
                return "CreateDirectory failed: " + ex.Message;
            }
        }

        /// <summary>
        /// Returns the first segment after the base URL as an unmapped dictionary key. For
        /// "&lt;base&gt;Docs/A/b.txt" it returns "Docs". A path without the base URL is split as it
        /// stands.
        /// </summary>
        private string GetDocumentLibraryName(string path)
        {
            if (path.Contains(SharePointUrl))
                path = path.Substring(path.IndexOf(SharePointUrl) + SharePointUrl.Length);
            return path.Split(new char[] { '/' })[0];
        }

        /// <summary>
        /// Strips the base URL, swaps the first segment for its dictionary value, and rejoins the
        /// non-empty segments with a "/" after each. For example, "&lt;base&gt;Docs/A//B" with Docs
        /// mapped to L gives "L/A/B/". A first segment missing from the dictionary throws
        /// KeyNotFoundException.
        /// </summary>
        private string ProcessRelativePath(string path)
        {
            if (path.Contains(SharePointUrl))
                path = path.Substring(path.IndexOf(SharePointUrl) + SharePointUrl.Length);

            string[] paths = path.Split(new char[] { '/' });
            string documentLibraryName = DocumentLibraryDictionary[paths[0]];
            paths[0] = documentLibraryName;

            string relativePath = string.Empty;
            foreach (string str in paths)
            {
                if (str != "" && str != null)
                    relativePath = relativePath + str + "/";
            }
            return relativePath;
        }

        /// <summary>
        /// Lists the folder's files and subfolders first, and deletes the folder only when both
        /// lists are empty.
        /// </summary>
        public override string DeleteDirectory(string path)
        {
            string relativePath = ProcessRelativePath(path);
            if (relativePath.EndsWith("/"))
                relativePath = relativePath.TrimEnd('/');

            string documentLibraryName = GetDocumentLibraryName(path);
            List<string> files = SharePointController.SPGetFiles(documentLibraryName, DocumentLibraryDictionary[documentLibraryName], relativePath);
            List<string> subfolders = SharePointController.SPGetFolders(documentLibraryName, DocumentLibraryDictionary[documentLibraryName], relativePath);

            if (files.Count > 0 || subfolders.Count > 0)
            {
                return "Please remove files/fub-folders before deleting folder...";
            }
            else
            {
                try
                {
                    SharePointController.SPDeleteFolder(relativePath);
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    return "DeleteDirectory failed: " + ex.Message;
                }
            }
        }

        public override string DeleteFile(string path)
        {
            try
            {
                // The delete call gets the full URL, made of the base URL plus the mapped relative
                // path, with the trailing slash added by ProcessRelativePath removed.
                SharePointController.SPDeleteFile(GetDocumentLibraryName(path), (SharePointUrl + ProcessRelativePath(path)).TrimEnd('/'));
                return string.Empty;
            }
            catch (Exception ex)
            {
                return "DeleteFile failed: " + ex.Message;
            }
        }

        public override Stream GetFile(string url)
        {
            try
            {
                // Returns null when the controller returns no bytes. Any exception is replaced by
                // one with a fixed message, so the inner error text does not reach the caller.
                byte[] file = SharePointController.SPGetFileContent((SharePointUrl + ProcessRelativePath(url)).TrimEnd('/'));
                if (file != null)
                    return new MemoryStream(file);
                else
                    return null;
            }
            catch
            {
                throw new Exception("GetFile failed");
            }
        }

        public override string GetFileName(string url)
        {
            // Trimming first lets a folder URL such as "a/b/c/" yield "c" instead of an empty
            // string.
            if (url.EndsWith("/"))
            {
                url = url.TrimEnd(new char[] { '/' });
            }

            string fileName = url.Substring(url.LastIndexOf('/') + 1);
            return fileName;
        }

        public override string GetPath(string url)
        {
            // Keeps the trailing slash, so "a/b/c.txt" gives "a/b/". A URL with no slash gives an
            // empty string.
            return url.Substring(0, url.LastIndexOf('/') + 1);
        }

        public override string MoveFile(string path, string newPath)
        {
            #region Check if the operations can be done directly or not
            // The parent directories are cut off before any prefixing, then both are brought to
            // the same base-prefixed form so the comparison further down is made like for like.
            string sourcePath = path.Substring(0, path.LastIndexOf('/'));
            string newDirPath = newPath.Substring(0, newPath.LastIndexOf('/'));
            if (!sourcePath.Contains(SharePointUrl))
            {
                sourcePath = SharePointUrl + sourcePath;
                path = SharePointUrl + path;
            }
            if (!newDirPath.Contains(SharePointUrl))
            {
                newDirPath = SharePointUrl + newDirPath;
                newPath = SharePointUrl + newPath;
            }
            #endregion
            try
            {
                string sourceFileUrl = (SharePointUrl + ProcessRelativePath(path)).TrimEnd('/');
                string documentLibraryName = GetDocumentLibraryName(path);
                // A move within the same folder becomes a rename to the last segment of newPath.
                // Across folders, the file is copied first and the source is deleted only after
                // the copy call returns without an exception.
                if (sourcePath == newDirPath)
                {
                    string newFileName = newPath.Substring(newPath.LastIndexOf('/') + 1);
                    SharePointController.SPRenameFile(documentLibraryName, DocumentLibraryDictionary[documentLibraryName], sourceFileUrl, newFileName);
                    return string.Empty;
                }
                else
                {
                    string[] desFileUrls = { (SharePointUrl + ProcessRelativePath(newPath)).TrimEnd('/') };
                    SharePointController.SPCopyFileLocal(sourceFileUrl, desFileUrls);
                    SharePointController.SPDeleteFile(documentLibraryName, sourceFileUrl);
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                return "MoveFile failed " + ex.Message;
            }
        }

        /// <summary>
        /// Splits each path into a parent directory, which keeps its trailing slash, and a last
        /// segment. For example, "L/A/B" gives dirName "B" and sourceDir "L/A/".
        /// </summary>
        public override string MoveDirectory(string path, string newPath)
        {
            string documentLibraryName = GetDocumentLibraryName(path);
            string relativePath = ProcessRelativePath(path);
            string newRelativePath = ProcessRelativePath(newPath);
            if (relativePath.EndsWith("/"))
                relativePath = relativePath.TrimEnd('/');
            if (newRelativePath.EndsWith("/"))
                newRelativePath = newRelativePath.TrimEnd('/');

            string dirName = relativePath.Substring(relativePath.LastIndexOf('/') + 1);
            string sourceDir = relativePath.Substring(0, relativePath.LastIndexOf('/') + 1);
            string newDir = newRelativePath.Substring(0, newRelativePath.LastIndexOf('/') + 1);
            try
            {
                // Same parent and same name means there is nothing to do. Same parent with a new
                // name means a rename. A different parent means the folder is moved there under
                // its existing name, and the last segment of newPath is not used.
                if (sourceDir == newDir)
                {
                    string newDirName = newRelativePath.Substring(newRelativePath.LastIndexOf('/') + 1);
                    if (dirName == newDirName)
                        return dirName + " already exists...";
                    else
                    {
                        SharePointController.SPRenameFolder(documentLibraryName, DocumentLibraryDictionary[documentLibraryName], SharePointUrl + relativePath, newDirName);
                        return string.Empty;
                    }
                }
                else
                {
                    SharePointController.SPMoveFolderLocal(documentLibraryName, DocumentLibraryDictionary[documentLibraryName], dirName,
                        SharePointUrl + sourceDir, SharePointUrl + newDir);
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                return "MoveDirectory failed " + ex.Message;
            }
        }

        /// <summary>
        /// Both URLs are built the same way, so an exact match means copying a file onto itself,
        /// and a message is returned instead.
        /// </summary>
        public override string CopyFile(string path, string newPath)
        {
            string[] desFileUrls = { (SharePointUrl + ProcessRelativePath(newPath)).TrimEnd('/') };
            string sourceFileUrl = (SharePointUrl + ProcessRelativePath(path)).TrimEnd('/');
            if (sourceFileUrl == desFileUrls[0])
                return sourceFileUrl.Substring(sourceFileUrl.LastIndexOf('/') + 1) + " already exists...";
            try
            {
                SharePointController.SPCopyFileLocal(sourceFileUrl, desFileUrls);
                return string.Empty;
            }
            catch (Exception ex)
            {
                return "CopyFile failed " + ex.Message;
            }
        }

        /// <summary>
        /// Uses the same parent and name split as MoveDirectory. The copy keeps dirName, and the
        /// last segment of newPath is ignored.
        /// </summary>
        public override string CopyDirectory(string path, string newPath)
        {
            string documentLibraryName = GetDocumentLibraryName(path);
            string relativePath = ProcessRelativePath(path);
            string newRelativePath = ProcessRelativePath(newPath);

            if (relativePath.EndsWith("/"))
                relativePath = relativePath.TrimEnd('/');
            if (newRelativePath.EndsWith("/"))
                newRelativePath = newRelativePath.TrimEnd('/');

            string dirName = relativePath.Substring(relativePath.LastIndexOf('/') + 1);
            string sourceDir = relativePath.Substring(0, relativePath.LastIndexOf('/') + 1);
            string newDir = newRelativePath.Substring(0, newRelativePath.LastIndexOf('/') + 1);

            // Any copy into the source's own parent is refused, whatever name the destination
            // carries.
            if (sourceDir == newDir)
                return dirName + " alread exists...";
            else
            {
                try
                {
                    SharePointController.SPCopyFolderLocal(documentLibraryName, DocumentLibraryDictionary[documentLibraryName], dirName,
                        SharePointUrl + sourceDir, SharePointUrl + newDir);
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    return "CopyDirectory failed " + ex.Message;
                }
            }
        }

        /// <summary>
        /// Fills in only the files of the folder; the subdirectory argument is null, and
        /// directories come from ResolveRootDirectoryAsTree.
        /// </summary>
        public override DirectoryItem ResolveDirectory(string path)
        {
            DirectoryItem root = new DirectoryItem(GetDirectoryName(path), GetDirectoryPath(path), path, string.Empty, GetPermissions(), GetChildFiles(path), null);
            return root;
        }

        /// <summary>
        /// Each file gets its display path from FileFakeRelativePath and a URL that points at the
        /// item handler rather than at SharePoint directly.
        /// </summary>
        private FileItem[] GetChildFiles(string path)
        {
            List<FileItem> childFiles = new List<FileItem>();

            string documentLibraryName = GetDocumentLibraryName(path);
            List<FileInfo> fileInfos = SharePointController.SPGetFileInfos(documentLibraryName, DocumentLibraryDictionary[documentLibraryName], ProcessRelativePath(path));
            foreach (FileInfo fileInfo in fileInfos)
            {
                // The base URL and the file's relative path are joined with "|||". GetItemUrl then
                // appends more fields with the same separator.
                FileItem file = new FileItem(fileInfo.FileName, fileInfo.FileExtension, fileInfo.FileSize, fileInfo.FileFakeRelativePath, GetItemUrl(SharePointUrl + "|||" + fileInfo.FileRelativePath), string.Empty, GetPermissions());
                // Extra attributes carry the modification time and author so the browser can show
                // them as columns.
                file.Attributes.Add("ModificationDate", fileInfo.FileLastModificationTime);
                file.Attributes.Add("OwnerName", fileInfo.FileAuthor);
                childFiles.Add(file);
            }
            return childFiles.ToArray();
        }

        /// <summary>
        /// Appends the encrypted user name, encrypted password and domain as stored, without
        /// decrypting them, then URL-encodes the whole string into the handler's path query value.
        /// </summary>
        private string GetItemUrl(string path)
        {
            path = path + "|||" + EncryptSPUserName + "|||" + EncryptSPPassword + "|||" + SessionedSPDomain;
            string encoded = Context.Server.UrlEncode(path);
            return string.Format("{0}?path={1}", this.ItemHandlerPath, encoded);
        }

        /// <summary>
        /// The mirror image of ResolveDirectory: it fills in only the child directories, and the
        /// file list is null.
        /// </summary>
        public override DirectoryItem ResolveRootDirectoryAsTree(string path)
        {
            DirectoryItem root = new DirectoryItem(GetDirectoryName(path), GetDirectoryPath(path), path, string.Empty, GetPermissions(), null, GetChildDirectories(path));
            return root;
        }

        private DirectoryItem[] GetChildDirectories(string path)
        {
            List<DirectoryItem> childDirectories = new List<DirectoryItem>();
            string documentLibraryName = GetDocumentLibraryName(path);
            List<FolderInfo> folderInfos = SharePointController.SPGetFolderInfos(documentLibraryName, DocumentLibraryDictionary[documentLibraryName], ProcessRelativePath(path));

            foreach (FolderInfo folderInfo in folderInfos)
            {
                // Assumes path has no trailing slash; a child URL is the parent path plus "/" plus
                // the folder name.
                string url = path + "/" + folderInfo.FolderName;
                DirectoryItem directory = new DirectoryItem(folderInfo.FolderName, path, url, string.Empty, GetPermissions(), null, null);
                directory.Attributes.Add("ModificationDate", folderInfo.FolderLastModificationTime);
                directory.Attributes.Add("OwnerName", folderInfo.FolderAuthor);
                childDirectories.Add(directory);
            }
            return childDirectories.ToArray();
        }

        /// <summary>
        /// Every file and directory item gets read, upload and delete rights.
        /// </summary>
        private PathPermissions GetPermissions()
        {
            return PathPermissions.Read | PathPermissions.Upload | PathPermissions.Delete;
        }

        /// <summary>
        /// These split on the last slash: "a/b/c" gives the path "a/b/" and the name "c".
        /// </summary>
        private string GetDirectoryPath(string path)
        {
            return path.Substring(0, path.LastIndexOf('/') + 1);
        }

        private string GetDirectoryName(string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        public override string StoreBitmap(Bitmap bitmap, string url, ImageFormat format)
        {
            return "It is not implemented yet...";
        }

        /// <summary>
        /// The target is the mapped folder URL, which ends in "/", with the file name passed
        /// separately. The extra arguments are not read.
        /// </summary>
        public override string StoreFile(UploadedFile file, string path, string name, params string[] arguments)
        {
            string relativePath = ProcessRelativePath(path);
            try
            {
                SharePointController.SPUploadFile(SharePointUrl + relativePath, name, file.InputStream);
                return string.Empty;
            }
            catch (Exception ex)
            {
                return "StoreFile failed " + ex.Message;
            }
        }

        /// <summary>
        /// Tells the browser that directory creation is available, so it routes those requests to
        /// CreateDirectory.
        /// </summary>
        public override bool CanCreateDirectory
        {
            get
            {
                return true;
            }
        }
        #endregion
    }
}
