// Stand-in for the controls of Telerik UI for ASP.NET AJAX that the module uses, which can't be
// had here. They do the controls' part plainly: RadFileExplorer lists what its content provider
// resolves and calls the provider for each operation posted from its form.
namespace Telerik.Web.UI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.Web.UI.Widgets;

    public class FileManagerDialogConfiguration
    {
        public FileManagerDialogConfiguration()
        {
            SearchPatterns = new string[] { "*.*" };
        }

        /// <summary>
        /// The assembly-qualified name of the FileBrowserContentProvider to create.
        /// </summary>
        public string ContentProviderTypeName { get; set; }

        public string[] SearchPatterns { get; set; }

        public string[] ViewPaths { get; set; }

        public string[] UploadPaths { get; set; }

        public string[] DeletePaths { get; set; }

        /// <summary>
        /// In bytes.
        /// </summary>
        public int MaxUploadFileSize { get; set; }
    }

    public class GridTemplateColumn
    {
        public string HeaderText { get; set; }

        public string SortExpression { get; set; }

        public string UniqueName { get; set; }

        public string DataField { get; set; }
    }

    public class GridColumnCollection : List<GridTemplateColumn>
    {
        public GridTemplateColumn FindByUniqueName(string uniqueName)
        {
            GridTemplateColumn column = FindByUniqueNameSafe(uniqueName);
            if (column == null)
                throw new ArgumentException("No column named " + uniqueName);
            return column;
        }

        /// <summary>
        /// Null when no column has that unique name.
        /// </summary>
        public GridTemplateColumn FindByUniqueNameSafe(string uniqueName)
        {
            return Find(column => column.UniqueName == uniqueName);
        }
    }

    /// <summary>
    /// Here RadGrid is a plain class holding only its columns, whereas Telerik's RadGrid is a
    /// data-bound web control.
    /// </summary>
    public class RadGrid
    {
        private readonly GridColumnCollection _columns = new GridColumnCollection();

        public GridColumnCollection Columns
        {
            get { return _columns; }
        }
    }

    /// <summary>
    /// Only the input stream is exposed here; Telerik's UploadedFile also gives the file name,
    /// content type and length.
    /// </summary>
    public class UploadedFile
    {
        private readonly HttpPostedFile _file;

        public UploadedFile(HttpPostedFile file)
        {
            _file = file;
        }

        public Stream InputStream
        {
            get { return _file.InputStream; }
        }
    }

    /// <summary>
    /// Shows a tree of the view paths with their folders, a grid of the opened folder's folders
    /// and files, and a form that calls the content provider on the paths that the grid shows.
    /// The provider is created after the page's Load, when the module has configured the control.
    /// </summary>
    public class RadFileExplorer : WebControl
    {
        private readonly FileManagerDialogConfiguration _configuration = new FileManagerDialogConfiguration();
        private readonly RadGrid _grid = new RadGrid();
        private FileBrowserContentProvider _provider;
        private string _message;

        private static readonly string[][] commands = {
            new string[] { "CreateDirectory", "New folder (name)" },
            new string[] { "DeleteDirectory", "Delete folder" },
            new string[] { "DeleteFile", "Delete file" },
            new string[] { "MoveFile", "Rename/move file (new path)" },
            new string[] { "MoveDirectory", "Rename/move folder (new path)" },
            new string[] { "CopyFile", "Copy file (new path)" },
            new string[] { "CopyDirectory", "Copy folder (new path)" },
            new string[] { "StoreFile", "Upload into folder" },
            new string[] { "GetFile", "Open file" } };

        public FileManagerDialogConfiguration Configuration
        {
            get { return _configuration; }
        }

        public RadGrid Grid
        {
            get { return _grid; }
        }

        public string Skin
        {
            get { return (string)ViewState["Skin"] ?? "Default"; }
            set { ViewState["Skin"] = value; }
        }

        private string CurrentFolder
        {
            get { return (string)ViewState["Folder"] ?? Configuration.ViewPaths[0]; }
            set { ViewState["Folder"] = value; }
        }

        private string Posted(string field)
        {
            return Page.Request.Form[UniqueID + "$" + field];
        }

        /// <summary>
        /// Each request creates the provider anew and runs any posted command here, before Render
        /// lists the folders. Telerik's explorer instead works through client-side callbacks with
        /// its own tree and grid.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            _provider = (FileBrowserContentProvider)Activator.CreateInstance(Type.GetType(Configuration.ContentProviderTypeName, true),
                Context, Configuration.SearchPatterns, Configuration.ViewPaths, Configuration.UploadPaths, Configuration.DeletePaths, string.Empty, string.Empty);
            if (Posted("open") != null)
                CurrentFolder = Posted("open");
            if (Posted("command") != null)
                _message = Run(Posted("command"), Posted("path") ?? string.Empty, Posted("target") ?? string.Empty);
        }

        private string Run(string command, string path, string target)
        {
            switch (command)
            {
                case "CreateDirectory":
                    return _provider.CanCreateDirectory ? _provider.CreateDirectory(path, target) : "Creating folders is not allowed";
                case "DeleteDirectory":
                    return CanDelete(path) ? _provider.DeleteDirectory(path) : "Deleting is not allowed in " + path;
                case "DeleteFile":
                    return CanDelete(path) ? _provider.DeleteFile(path) : "Deleting is not allowed in " + path;
                case "MoveFile":
                    return _provider.MoveFile(path, target);
                case "MoveDirectory":
                    return _provider.MoveDirectory(path, target);
                case "CopyFile":
                    return _provider.CopyFile(path, target);
                case "CopyDirectory":
                    return _provider.CopyDirectory(path, target);
                case "StoreFile":
                    HttpPostedFile file = Page.Request.Files[UniqueID + "$file"];
                    if (file == null || file.FileName == string.Empty)
                        return "Choose a file to upload";
                    if (file.ContentLength > Configuration.MaxUploadFileSize)
                        return "The file is larger than " + Configuration.MaxUploadFileSize + " bytes";
                    if (!InPaths(path, Configuration.UploadPaths) || !_provider.CheckWritePermissions(path))
                        return "Uploading is not allowed in " + path;
                    return _provider.StoreFile(new UploadedFile(file), path, Path.GetFileName(file.FileName));
                case "GetFile":
                    Stream stream = _provider.GetFile(path);
                    Page.Response.Clear();
                    Page.Response.ContentType = "application/octet-stream";
                    Page.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + _provider.GetFileName(path) + "\"");
                    stream.CopyTo(Page.Response.OutputStream);
                    Page.Response.End();
                    return string.Empty;
                default:
                    return "Unknown command " + command;
            }
        }

        private bool CanDelete(string path)
        {
            return InPaths(path, Configuration.DeletePaths) && _provider.CheckDeletePermissions(path);
        }

        /// <summary>
        /// True when path is one of the paths or lies below one.
        /// </summary>
        private static bool InPaths(string path, string[] paths)
        {
            return paths != null && paths.Any(allowed => path == allowed || path.StartsWith(allowed.TrimEnd('/') + "/"));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"{0}\" class=\"RadFileExplorer RadFileExplorer_{1}\"><p class=\"rfeSkin\">Skin: {1}</p>", ClientID, HttpUtility.HtmlEncode(Skin));
            if (!string.IsNullOrEmpty(_message))
                writer.Write("<p class=\"rfeMessage\">{0}</p>", HttpUtility.HtmlEncode(_message));

            writer.Write("<p>Path <input name=\"{0}$path\" size=\"60\" /> Name or new path <input name=\"{0}$target\" size=\"60\" /> <input type=\"file\" name=\"{0}$file\" /></p><p>", UniqueID);
            foreach (string[] command in commands)
                writer.Write("<button type=\"submit\" name=\"{0}$command\" value=\"{1}\">{2}</button> ", UniqueID, command[0], command[1]);
            writer.Write("</p><ul class=\"rfeTree\">");
            foreach (string viewPath in Configuration.ViewPaths)
            {
                DirectoryItem root = _provider.ResolveRootDirectoryAsTree(viewPath);
                writer.Write("<li>{0}<ul>", OpenButton(root));
                foreach (DirectoryItem directory in root.Directories)
                    writer.Write("<li>{0}</li>", OpenButton(directory));
                writer.Write("</ul></li>");
            }

            string folder = CurrentFolder;
            writer.Write("</ul><table class=\"rfeGrid\"><caption>{0}</caption><tr><th>Name</th><th>Path</th>", HttpUtility.HtmlEncode(folder));
            foreach (GridTemplateColumn column in Grid.Columns)
                writer.Write("<th>{0}</th>", HttpUtility.HtmlEncode(column.HeaderText));
            writer.Write("</tr>");
            foreach (DirectoryItem directory in _provider.ResolveRootDirectoryAsTree(folder).Directories)
                RenderRow(writer, OpenButton(directory), directory.FullPath, directory.Attributes);
            foreach (FileItem file in _provider.ResolveDirectory(folder).Files)
                RenderRow(writer, string.Format("<a href=\"{0}\">{1}</a>", HttpUtility.HtmlAttributeEncode(file.Url), HttpUtility.HtmlEncode(file.Name)), folder + "/" + file.Name, file.Attributes);
            writer.Write("</table></div>");
        }

        private string OpenButton(DirectoryItem directory)
        {
            return string.Format("<button type=\"submit\" name=\"{0}$open\" value=\"{1}\">{2}</button>", UniqueID, HttpUtility.HtmlAttributeEncode(directory.FullPath), HttpUtility.HtmlEncode(directory.Name));
        }

        private void RenderRow(HtmlTextWriter writer, string name, string path, NameValueCollection attributes)
        {
            writer.Write("<tr><td>{0}</td><td>{1}</td>", name, HttpUtility.HtmlEncode(path));
            foreach (GridTemplateColumn column in Grid.Columns)
                writer.Write("<td>{0}</td>", HttpUtility.HtmlEncode(attributes[column.UniqueName]));
            writer.Write("</tr>");
        }
    }

    /// <summary>
    /// Only Text exists here; Telerik's RadComboBoxItem also has a Value.
    /// </summary>
    public class RadComboBoxItem
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// These arguments carry no values in this stub, whereas Telerik's carry the old and new text
    /// and value.
    /// </summary>
    public class RadComboBoxSelectedIndexChangedEventArgs : EventArgs
    {
    }

    public delegate void RadComboBoxSelectedIndexChangedEventHandler(object sender, RadComboBoxSelectedIndexChangedEventArgs e);

    /// <summary>
    /// Renders its items as a select; with AutoPostBack a change posts back and raises
    /// SelectedIndexChanged.
    /// </summary>
    [ParseChildren(true)]
    public class RadComboBox : WebControl, IPostBackDataHandler
    {
        private readonly List<RadComboBoxItem> _items = new List<RadComboBoxItem>();

        public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<RadComboBoxItem> Items
        {
            get { return _items; }
        }

        public bool AutoPostBack { get; set; }

        public int SelectedIndex
        {
            get { return (int?)ViewState["SelectedIndex"] ?? 0; }
            set { ViewState["SelectedIndex"] = value; }
        }

        public RadComboBoxItem SelectedItem
        {
            get { return SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null; }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            int index;
            if (!int.TryParse(postCollection[postDataKey], out index) || index == SelectedIndex)
                return false;
            SelectedIndex = index;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new RadComboBoxSelectedIndexChangedEventArgs());
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Telerik's RadComboBox renders its own input and drop-down markup with client script,
            // not a select element.
            writer.Write("<select id=\"{0}\" name=\"{1}\"", ClientID, UniqueID);
            if (AutoPostBack)
                writer.Write(" onchange=\"{0}\"", Page.ClientScript.GetPostBackEventReference(this, string.Empty));
            writer.Write(">");
            for (int i = 0; i < Items.Count; i++)
                writer.Write("<option value=\"{0}\"{1}>{2}</option>", i, i == SelectedIndex ? " selected=\"selected\"" : string.Empty, HttpUtility.HtmlEncode(Items[i].Text));
            writer.Write("</select>");
        }
    }
}
