// Stand-in for the content-provider types of Telerik UI for ASP.NET AJAX, which can't be had
// here: what a provider overrides and the items it hands back.
namespace Telerik.Web.UI.Widgets
{
    using System;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Web;

    [Flags]
    public enum PathPermissions
    {
        Read = 1,
        Upload = 2,
        Delete = 4
    }

    public abstract class FileBrowserItem
    {
        private readonly NameValueCollection _attributes = new NameValueCollection();

        protected FileBrowserItem(string name, string tag, PathPermissions permissions)
        {
            Name = name;
            Tag = tag;
            Permissions = permissions;
        }

        public string Name { get; private set; }

        public string Tag { get; private set; }

        public PathPermissions Permissions { get; private set; }

        /// <summary>
        /// Values shown in the grid column whose unique name is the key.
        /// </summary>
        public NameValueCollection Attributes
        {
            get { return _attributes; }
        }
    }

    public class DirectoryItem : FileBrowserItem
    {
        public DirectoryItem(string name, string location, string fullPath, string tag, PathPermissions permissions, FileItem[] files, DirectoryItem[] directories)
            : base(name, tag, permissions)
        {
            Location = location;
            FullPath = fullPath;
            Files = files ?? new FileItem[0];
            Directories = directories ?? new DirectoryItem[0];
        }

        public string Location { get; private set; }

        public string FullPath { get; private set; }

        public FileItem[] Files { get; private set; }

        public DirectoryItem[] Directories { get; private set; }
    }

    public class FileItem : FileBrowserItem
    {
        public FileItem(string name, string extension, long length, string location, string url, string tag, PathPermissions permissions)
            : base(name, tag, permissions)
        {
            Extension = extension;
            Length = length;
            Location = location;
            Url = url;
        }

        public string Extension { get; private set; }

        public long Length { get; private set; }

        public string Location { get; private set; }

        public string Url { get; private set; }
    }

    /// <summary>
    /// What RadFileExplorer calls for each thing a user does; created from
    /// Configuration.ContentProviderTypeName.
    /// </summary>
    public abstract class FileBrowserContentProvider
    {
        /// <summary>
        /// This stub keeps only the context and drops the other arguments. Telerik's provider keeps
        /// them as properties such as SearchPatterns, ViewPaths, UploadPaths and DeletePaths.
        /// </summary>
        protected FileBrowserContentProvider(HttpContext context, string[] searchPatterns, string[] viewPaths, string[] uploadPaths, string[] deletePaths, string selectedUrl, string selectedItemTag)
        {
            Context = context;
        }

        public HttpContext Context { get; private set; }

        public abstract bool CanCreateDirectory { get; }

        public abstract bool CheckDeletePermissions(string folderPath);

        public abstract bool CheckWritePermissions(string folderPath);

        public abstract DirectoryItem ResolveRootDirectoryAsTree(string path);

        public abstract DirectoryItem ResolveDirectory(string path);

        public abstract string CreateDirectory(string path, string name);

        public abstract string DeleteDirectory(string path);

        public abstract string DeleteFile(string path);

        public abstract string MoveFile(string path, string newPath);

        public abstract string MoveDirectory(string path, string newPath);

        public abstract string CopyFile(string path, string newPath);

        public abstract string CopyDirectory(string path, string newPath);

        public abstract string StoreFile(UploadedFile file, string path, string name, params string[] arguments);

        public abstract string StoreBitmap(Bitmap bitmap, string url, ImageFormat format);

        public abstract Stream GetFile(string url);

        public abstract string GetFileName(string url);

        public abstract string GetPath(string url);
    }
}
