/*
 * Drives SPContentProvider the way a user would: each test posts RadFileExplorer commands through
 * the module's page with PortalClient, then checks the result on disk and in the rendered HTML.
 * xUnit builds a new instance for every test, so every test gets a fresh StoreFolder and a fresh
 * signed-in page, and Dispose removes the folder afterwards. The assertions expect that folder to
 * hold a.txt reading "hello" and a folder A holding b.txt reading "inner" and an empty subfolder
 * B. Messages come back as text: empty means the command succeeded, and any other text is the
 * provider's or the explorer's refusal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace QUALEFEN.Modules.SharePointFileExplorer.Tests
{
    /// <summary>
    /// SPContentProvider as the explorer on the module's page calls it, on a folder made here.
    /// </summary>
    public class SPContentProviderTests : IDisposable
    {
        private readonly StoreFolder folder = new StoreFolder();
        /// <summary>
        /// Opens the page as a new portal user name on each instance, such as "explorer" followed
        /// by the first 8 hex digits of a Guid.
        /// </summary>
        private readonly PortalClient page = new PortalClient("explorer" + Guid.NewGuid().ToString("N").Substring(0, 8));
        private readonly string path;

        public SPContentProviderTests()
        {
            // Explorer paths use the library title "Documents" rather than the library's folder.
            // They are absolute URLs under Sites.SharePointUrl, and the upload and delete checks
            // compare them against the configured paths.
            path = Sites.SharePointUrl + "Documents/" + folder.Name;
            // Signs in with remember off before any test posts, so every command below runs on the
            // signed-in page.
            page.SignIn(Sites.User, Sites.Password, false);
        }

        public void Dispose()
        {
            folder.Dispose();
        }

        [Fact]
        public void BrowsesFolderByFolderWithModificationDateAndOwner()
        {
            page.Open(path);
            // The two extra headers come from the explorer's Grid.Columns and follow the fixed
            // Name and Path headers.
            Assert.Contains("<th>Modification Date</th><th>Owner Name</th>", page.Html);
            Assert.Contains("value=\"" + path + "/A\">A</button>", page.Html);
            // The grid cell shows the write time as yyyy-MM-dd HH:mm:ss, and the owner is expected
            // to be the account running the tests.
            string modified = File.GetLastWriteTime(folder.OnDisk("/a.txt")).ToString("yyyy-MM-dd HH:mm:ss");
            Assert.Contains(">a.txt</a></td><td>" + path + "/a.txt</td><td>" + modified + "</td><td>" + Environment.UserName + "</td>", page.Html);
            // b.txt lies inside A, and the grid lists only one level, so it appears only after A
            // is opened.
            Assert.DoesNotContain(">b.txt</a>", page.Html);

            page.Open(path + "/A");
            Assert.Contains(">b.txt</a>", page.Html);
            Assert.Contains("value=\"" + path + "/A/B\">B</button>", page.Html);
        }

        [Fact]
        public void CreatesAFolderButNotOverAnExistingOne()
        {
            Assert.Equal(string.Empty, page.Explorer("CreateDirectory", path, "New"));
            Assert.True(Directory.Exists(folder.OnDisk("/New")));
            // A second folder with an existing name is refused with the provider's message, not an
            // exception.
            Assert.Equal("A already exists...", page.Explorer("CreateDirectory", path, "A"));
        }

        [Fact]
        public void DeletesOnlyAnEmptyFolderWithinTheLibraries()
        {
            // A still holds b.txt and B, so the provider refuses to delete it; the empty B on the
            // next line is deleted.
            Assert.Equal("Please remove files/fub-folders before deleting folder...", page.Explorer("DeleteDirectory", path + "/A"));
            Assert.Equal(string.Empty, page.Explorer("DeleteDirectory", path + "/A/B"));
            Assert.False(Directory.Exists(folder.OnDisk("/A/B")));
            // This message is the explorer's own refusal, which it gives before calling the
            // provider, for a path outside the Documents library.
            Assert.StartsWith("Deleting is not allowed", page.Explorer("DeleteDirectory", Sites.SharePointUrl + "Other/A"));
        }

        [Fact]
        public void DeletesAFile()
        {
            Assert.Equal(string.Empty, page.Explorer("DeleteFile", path + "/a.txt"));
            Assert.False(File.Exists(folder.OnDisk("/a.txt")));
        }

        [Fact]
        public void RenamesAndMovesAFile()
        {
            Assert.Equal(string.Empty, page.Explorer("MoveFile", path + "/a.txt", path + "/renamed.txt"));
            Assert.True(File.Exists(folder.OnDisk("/renamed.txt")));
            Assert.Equal(string.Empty, page.Explorer("MoveFile", path + "/renamed.txt", path + "/A/renamed.txt"));
            Assert.Equal("hello", File.ReadAllText(folder.OnDisk("/A/renamed.txt")));
            Assert.False(File.Exists(folder.OnDisk("/renamed.txt")));
            // Moving into a folder that does not exist returns a failure message, and the source
            // file stays where it was.
            Assert.StartsWith("MoveFile failed", page.Explorer("MoveFile", path + "/A/renamed.txt", path + "/Missing/renamed.txt"));
            Assert.True(File.Exists(folder.OnDisk("/A/renamed.txt")));
        }

        [Fact]
        public void RenamesAndMovesAFolderWithItsContent()
        {
            Assert.Equal(string.Empty, page.Explorer("MoveDirectory", path + "/A", path + "/C"));
            Assert.True(File.Exists(folder.OnDisk("/C/b.txt")));
            // D is created on disk first, and the move then places C inside it, together with
            // b.txt and B.
            Directory.CreateDirectory(folder.OnDisk("/D"));
            Assert.Equal(string.Empty, page.Explorer("MoveDirectory", path + "/C", path + "/D/C"));
            Assert.True(File.Exists(folder.OnDisk("/D/C/b.txt")));
            Assert.True(Directory.Exists(folder.OnDisk("/D/C/B")));
            Assert.False(Directory.Exists(folder.OnDisk("/C")));
        }

        [Fact]
        public void CopiesAFileAndAFolderButNotOntoItsOwnParent()
        {
            Assert.Equal(string.Empty, page.Explorer("CopyFile", path + "/a.txt", path + "/A/a.txt"));
            Assert.Equal("hello", File.ReadAllText(folder.OnDisk("/A/a.txt")));
            Assert.True(File.Exists(folder.OnDisk("/a.txt")));

            Directory.CreateDirectory(folder.OnDisk("/D"));
            Assert.Equal(string.Empty, page.Explorer("CopyDirectory", path + "/A", path + "/D/A"));
            Assert.True(File.Exists(folder.OnDisk("/D/A/b.txt")));
            Assert.True(Directory.Exists(folder.OnDisk("/D/A/B")));
            Assert.True(Directory.Exists(folder.OnDisk("/A")));
            // Copying A onto its own path is refused with the provider's message.
            Assert.Equal("A alread exists...", page.Explorer("CopyDirectory", path + "/A", path + "/A"));
        }

        [Fact]
        public void UploadsAFileWithinTheSizeLimitIntoTheLibraries()
        {
            byte[] content = { 1, 2, 3 };
            Dictionary<string, string> upload = new Dictionary<string, string> { { PortalClient.EXPLORER + "command", "StoreFile" }, { PortalClient.EXPLORER + "path", path + "/A" } };
            page.Post(upload, "up.bin", content);
            Assert.Equal(content, File.ReadAllBytes(folder.OnDisk("/A/up.bin")));

            // 6 * 1048576 + 1 = 6291457 bytes, one byte over the 6291456-byte limit in the
            // message. The explorer therefore rejects the file before the provider sees it, and
            // the check below confirms that nothing was written.
            page.Post(upload, "big.bin", new byte[6 * 1048576 + 1]);
            Assert.Contains("The file is larger than 6291456 bytes", page.Html);
            // Same command and file, but aimed at the Other library, which lies outside the upload
            // paths.
            upload[PortalClient.EXPLORER + "path"] = Sites.SharePointUrl + "Other";
            page.Post(upload, "up.bin", content);
            Assert.Contains("Uploading is not allowed", page.Html);
            Assert.False(File.Exists(folder.OnDisk("/A/big.bin")));
        }

        [Fact]
        public void OpensAFile()
        {
            Dictionary<string, string> open = new Dictionary<string, string> { { PortalClient.EXPLORER + "command", "GetFile" }, { PortalClient.EXPLORER + "path", path + "/A/b.txt" } };
            // GetFile clears the response and writes the file's bytes as an attachment, so the
            // whole body is b.txt's content.
            Assert.Equal("inner", page.Post(open).Content.ReadAsStringAsync().Result);
        }
    }
}
