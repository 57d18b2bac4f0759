/*
 * Plain data holder for one document library's title, description and item count.
 * SPGetDocumentLibraryInfos fills one per matching list, using an empty description and a count of
 * 0 when those attributes are not found.
 */
namespace QUALEFEN.Modules.SharePointFileExplorer.SharePoint
{
    public class DocumentLibraryInfo
    {
        private string _documentLibraryName;
        private string _documentLibraryDescription;
        private int _documentLibraryItemCount;

        public string DocumentLibraryName
        {
            set { _documentLibraryName = value; }
            get { return _documentLibraryName; }
        }

        public string DocumentLibraryDescription
        {
            set { _documentLibraryDescription = value; }
            get { return _documentLibraryDescription; }
        }

        public int DocumentLibraryItemCount
        {
            set { _documentLibraryItemCount = value; }
            get { return _documentLibraryItemCount; }
        }

        public DocumentLibraryInfo()
        {
        }
    }
}
