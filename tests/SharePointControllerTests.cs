using System;
using System.IO;
using System.Linq;
using QUALEFEN.Modules.SharePointFileExplorer.SharePoint;
using Xunit;
using FileInfo = QUALEFEN.Modules.SharePointFileExplorer.SharePoint.FileInfo;

namespace QUALEFEN.Modules.SharePointFileExplorer.Tests
{
    /// <summary>
    /// SharePointController against the SharePoint stand-in, on files and folders made here.
    /// </summary>
    public class SharePointControllerTests : IDisposable
    {
        /// <summary>
        /// The library titled Documents keeps its files in the folder "Shared Documents";
        /// SPGetDocumentLibraryProperties maps the one to the other.
        /// </summary>
        private const string LIBRARY = "Documents";
        private const string LIBRARYFOLDER = "Shared Documents";

        private readonly SharePointController controller = new SharePointController(Sites.User, Sites.Password, Sites.Domain, Sites.SharePointUrl);
        private readonly StoreFolder folder = new StoreFolder();

        public void Dispose()
        {
            folder.Dispose();
        }

        /// <summary>
        /// Gives a site-relative path such as "Shared Documents/&lt;folder&gt;/A", the form that
        /// SPCreateFolder, SPDeleteFolder, SPGetFolders and SPGetFiles take.
        /// </summary>
        private string Relative(string path = "")
        {
            return LIBRARYFOLDER + "/" + folder.Name + path;
        }

        /// <summary>
        /// Prefixes Relative with the site URL, the form taken by the upload, copy, rename and
        /// file-delete calls.
        /// </summary>
        private string Absolute(string path = "")
        {
            return Sites.SharePointUrl + Relative(path);
        }

        [Fact]
        public void UnreachableSiteEndsInTheControllersError()
        {
            // Loopback port 1 is expected to fail the connection, and the controller reports that
            // failure as an Exception with its fixed message.
            SharePointController unreachable = new SharePointController(Sites.User, Sites.Password, Sites.Domain, "http://127.0.0.1:1/sites/demo");
            Exception error = Assert.Throws<Exception>(() => unreachable.SPGetDocumentLibraries());
            Assert.Equal("SPGetDocumentLibraries failed, please check your information for SharePoint again", error.Message);
        }

        [Fact]
        public void DocumentLibrariesAreTitledAndMappedToTheirFolders()
        {
            // Exactly two libraries, compared without regard to order.
            Assert.Equal(new[] { "Archive", LIBRARY }, controller.SPGetDocumentLibraries().OrderBy(name => name));

            DocumentLibraryInfo info = controller.SPGetDocumentLibraryInfos().Single(library => library.DocumentLibraryName == LIBRARY);
            // The expected count is every file and folder at any depth under the library's folder,
            // counted on disk at that moment, including the test's own folder.
            int itemCount = Directory.GetFileSystemEntries(Sites.OnDisk(LIBRARYFOLDER), "*", SearchOption.AllDirectories).Length;
            Assert.Equal(itemCount, info.DocumentLibraryItemCount);

            Assert.Equal(LIBRARYFOLDER, controller.SPGetDocumentLibraryProperties()[LIBRARY]);
            Assert.Equal("Archive", controller.SPGetDocumentLibraryProperties()["Archive"]);
        }

        [Fact]
        public void CreatesAFolderOnceOnly()
        {
            controller.SPCreateFolder(Relative("/New"));
            Assert.True(Directory.Exists(folder.OnDisk("/New")));
            Assert.Throws<Exception>(() => controller.SPCreateFolder(Relative("/New")));
        }

        [Fact]
        public void ListsTheFoldersAndFilesOfOneLevelWithTheirDetails()
        {
            // Listings are one level deep: the root gives A but not B.
            Assert.Equal(new[] { "A" }, controller.SPGetFolders(LIBRARY, LIBRARYFOLDER, Relative()));
            Assert.Equal(new[] { "B" }, controller.SPGetFolders(LIBRARY, LIBRARYFOLDER, Relative("/A")));
            Assert.Equal(new[] { "a.txt" }, controller.SPGetFiles(LIBRARY, LIBRARYFOLDER, Relative()));

            FolderInfo folderInfo = controller.SPGetFolderInfos(LIBRARY, LIBRARYFOLDER, Relative()).Single();
            Assert.Equal(Relative("/A"), folderInfo.FolderRelativePath);
            Assert.Equal(Environment.UserName, folderInfo.FolderAuthor);

            // With a trailing slash on the path, the same single file is still found.
            FileInfo fileInfo = controller.SPGetFileInfos(LIBRARY, LIBRARYFOLDER, Relative("/")).Single();
            Assert.Equal("a.txt", fileInfo.FileName);
            Assert.Equal("txt", fileInfo.FileExtension);
            // 5 bytes, the length of "hello".
            Assert.Equal(5, fileInfo.FileSize);
            Assert.Equal(Environment.UserName, fileInfo.FileAuthor);
            Assert.Equal(Relative("/a.txt"), fileInfo.FileRelativePath);
            // The fake path uses the library title in place of its folder name.
            Assert.Equal(LIBRARY + "/" + folder.Name + "/a.txt", fileInfo.FileFakeRelativePath);
            Assert.Equal(File.GetLastWriteTime(folder.OnDisk("/a.txt")).ToString("yyyy-MM-dd HH:mm:ss"), fileInfo.FileLastModificationTime);
        }

        [Fact]
        public void UploadsAFileAndReadsItBack()
        {
            byte[] content = { 0, 1, 2, 255 };
            controller.SPUploadFile(Absolute(), "up.bin", new MemoryStream(content));
            Assert.Equal(content, File.ReadAllBytes(folder.OnDisk("/up.bin")));
            Assert.Equal(content, controller.SPGetFileContent(Absolute("/up.bin")));
            // Uploading into a folder that does not exist throws instead of creating it.
            Assert.Throws<Exception>(() => controller.SPUploadFile(Absolute("/Missing"), "up.bin", new MemoryStream(content)));
        }

        [Fact]
        public void CopiesAFile()
        {
            controller.SPCopyFileLocal(Absolute("/a.txt"), new[] { Absolute("/A/copy.txt") });
            Assert.Equal("hello", File.ReadAllText(folder.OnDisk("/A/copy.txt")));
            Assert.Throws<Exception>(() => controller.SPCopyFileLocal(Absolute("/missing.txt"), new[] { Absolute("/A/copy.txt") }));
        }

        [Fact]
        public void RenamesAFileKeepingItsExtensionAndAFolder()
        {
            // Renaming to renamed.md yields renamed.txt, because the file keeps its old extension.
            controller.SPRenameFile(LIBRARY, LIBRARYFOLDER, Absolute("/a.txt"), "renamed.md");
            Assert.True(File.Exists(folder.OnDisk("/renamed.txt")));
            Assert.False(File.Exists(folder.OnDisk("/a.txt")));

            controller.SPRenameFolder(LIBRARY, LIBRARYFOLDER, Absolute("/A"), "C");
            Assert.True(File.Exists(folder.OnDisk("/C/b.txt")));
            Assert.False(Directory.Exists(folder.OnDisk("/A")));
        }

        [Fact]
        public void CopiesAndMovesAFolderWithItsContent()
        {
            controller.SPCreateFolder(Relative("/Copy"));
            // The folder name is passed apart from its parent URL, and the copy lands at Copy/A,
            // leaving A in place.
            controller.SPCopyFolderLocal(LIBRARY, LIBRARYFOLDER, "A", Absolute(), Absolute("/Copy"));
            Assert.True(File.Exists(folder.OnDisk("/Copy/A/b.txt")));
            Assert.True(Directory.Exists(folder.OnDisk("/Copy/A/B")));
            Assert.True(Directory.Exists(folder.OnDisk("/A")));

            // The target lies in the Archive library, outside the StoreFolder, so the test creates
            // it first and deletes it itself at the end.
            string archived = Sites.OnDisk("Archive/" + folder.Name);
            Directory.CreateDirectory(archived);
            controller.SPMoveFolderLocal(LIBRARY, LIBRARYFOLDER, "A", Absolute(), Sites.SharePointUrl + "Archive/" + folder.Name);
            Assert.True(File.Exists(Path.Combine(archived, "A", "b.txt")));
            Assert.True(Directory.Exists(Path.Combine(archived, "A", "B")));
            Assert.False(Directory.Exists(folder.OnDisk("/A")));
            Directory.Delete(archived, true);
        }

        [Fact]
        public void DeletesAFileAndAFolder()
        {
            // A second delete of the same file throws.
            controller.SPDeleteFile(LIBRARY, Absolute("/a.txt"));
            Assert.False(File.Exists(folder.OnDisk("/a.txt")));
            Assert.Throws<Exception>(() => controller.SPDeleteFile(LIBRARY, Absolute("/a.txt")));

            // Unlike the provider's DeleteDirectory, this call deletes A even though A still has
            // content.
            controller.SPDeleteFolder(Relative("/A"));
            Assert.False(Directory.Exists(folder.OnDisk("/A")));
            Assert.Throws<Exception>(() => controller.SPDeleteFolder(Relative("/A")));
        }
    }
}
