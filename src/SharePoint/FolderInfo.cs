/*
 * Holds the descriptive fields of one SharePoint folder as a plain data object: identifier, name,
 * creation and last-modification times, author, last editor and relative path. All seven values
 * are strings behind pass-through properties; nothing validates, converts or relates them.
 */
namespace QUALEFEN.Modules.SharePointFileExplorer.SharePoint {
    public class FolderInfo {

        private string _folderID;
        private string _folderName;
        private string _folderCreatedTime;
        private string _folderLastModificationTime;
        private string _folderAuthor;
        private string _folderModifiedBy;
        private string _folderRelativePath;
    
        #region public properties
        public string FolderID {
            get {
                return _folderID;
            }
            set {
                _folderID = value;
            }
        }
    
        public string FolderName {
            get {
                return _folderName;
            }
            set {
                _folderName = value;
            }
        }
    
        /// <summary>
        /// Times are kept as text, so ordering by these values compares characters, which need not
        /// follow time order.
        /// </summary>
        public string FolderCreatedTime {
            get {
                return _folderCreatedTime;
            }
            set {
                _folderCreatedTime = value;
            }
        }
    
        public string FolderLastModificationTime {
            get {
                return _folderLastModificationTime;
            }
            set {
                _folderLastModificationTime = value;
            }
        }
    
        public string FolderAuthor {
            get {
                return _folderAuthor;
            }
            set {
                _folderAuthor = value;
            }
        }
    
        public string FolderModifiedBy {
            get {
                return _folderModifiedBy;
            }
            set {
                _folderModifiedBy = value;
            }
        }
    
        /// <summary>
        /// The path is stored exactly as assigned; the class never joins it with a site URL.
        /// </summary>
        public string FolderRelativePath {
            get {
                return _folderRelativePath;
            }
            set {
                _folderRelativePath = value;
            }
        }
        #endregion
    }
}
