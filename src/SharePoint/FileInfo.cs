/*
 * Mutable record describing one file. SharePointController.SPGetFileInfos fills it field by field
 * from a list-item row's ows_ attributes, and SPRenameFile matches it by name to get the item ID.
 * Text fields read from attributes are set to an empty string when the row lacks that attribute.
 */
namespace QUALEFEN.Modules.SharePointFileExplorer.SharePoint
{
    public class FileInfo
    {
        private string _fileID;
        private string _fileBaseName;
        private string _fileName;
        private string _fileExtension;
        private string _fileCreatedTime;
        private string _fileLastModificationTime;
        /// <summary>
        /// Parsed with int.Parse from the row's ows_FileSizeDisplay text.
        /// </summary>
        private int _fileSize;
        private string _fileAuthor;
        /// <summary>
        /// Holds only the text after the last '#' of ows_Editor. FileAuthor is copied from
        /// ows__Author without that trimming.
        /// </summary>
        private string _fileModifiedBy;
        /// <summary>
        /// The queried folder path joined directly with the file name, without the rewriting used
        /// for the fake path.
        /// </summary>
        private string _fileRelativePath;
        /// <summary>
        /// The queried folder with its first segment replaced by the library name and empty
        /// segments dropped, plus the file name. For example, folder "Shared Documents/A/" in
        /// library "Docs" gives "Docs/A/" + name.
        /// </summary>
        private string _fileFakeRelativePath;

        public string FileID
        {
            set { _fileID = value; }
            get { return _fileID; }
        }

        public string FileBaseName
        {
            set { _fileBaseName = value; }
            get { return _fileBaseName; }
        }

        public string FileName
        {
            set { _fileName = value; }
            get { return _fileName; }
        }

        public string FileExtension
        {
            set { _fileExtension = value; }
            get { return _fileExtension; }
        }

        public string FileCreatedTime
        {
            set { _fileCreatedTime = value; }
            get { return _fileCreatedTime; }
        }

        public string FileLastModificationTime
        {
            set { _fileLastModificationTime = value; }
            get { return _fileLastModificationTime; }
        }

        public int FileSize
        {
            set { _fileSize = value; }
            get { return _fileSize; }
        }

        public string FileAuthor
        {
            set { _fileAuthor = value; }
            get { return _fileAuthor; }
        }

        public string FileModifiedBy
        {
            set { _fileModifiedBy = value; }
            get { return _fileModifiedBy; }
        }

        public string FileRelativePath
        {
            set { _fileRelativePath = value; }
            get { return _fileRelativePath; }
        }

        public string FileFakeRelativePath
        {
            set { _fileFakeRelativePath = value; }
            get { return _fileFakeRelativePath; }
        }

        public FileInfo()
        {
        }
    }
}
