/*
 * Drives the module's page over HTTP through PortalClient and checks which of its states appears:
 * a hint message, the SharePoint sign-in form or the file explorer. Each test starts from a fresh
 * portal user, so no remembered sign-in from another test leaks in. Two tests change shared state,
 * the host's web.config and the site's store directory, and put it back in a finally block. File
 * tests create their own folder in the store through StoreFolder and delete it on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

namespace QUALEFEN.Modules.SharePointFileExplorer.Tests
{
    /// <summary>
    /// The module's page in the stand-in host, over HTTP.
    /// </summary>
    public class ViewFileExplorerTests
    {
        /// <summary>
        /// Markers searched for in the returned HTML: the first appears when the explorer is
        /// rendered, the second is the user name box of the sign-in form.
        /// </summary>
        private const string EXPLORERSHOWN = "class=\"RadFileExplorer";
        private const string FORMSHOWN = "tbModuleUserName";

        private static string NewPortalUser()
        {
            // The first eight hex digits of a new GUID make a portal user name that no earlier
            // test has used.
            return "portaluser" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Changes the host's web.config and opens the page once the host has restarted.
        /// </summary>
        private static PortalClient OpenWithWebConfig(string webConfig, string settings)
        {
            File.WriteAllText(webConfig, settings);
            // The pause is a fixed three seconds, not a check; a request sent before the host
            // reloads would still see the old settings.
            Thread.Sleep(3000);
            return new PortalClient(NewPortalUser());
        }

        [Fact]
        public void MissingModuleSettingsShowTheSetupHint()
        {
            // web.config sits in the portal folder next to the store, so its path is resolved from
            // Store.
            string webConfig = Path.Combine(Sites.Store, "../portal/web.config");
            string settings = File.ReadAllText(webConfig);
            try
            {
                // Renaming the key leaves the SP_DOMAIN setting absent while the rest of the file
                // stays the same.
                PortalClient page = OpenWithWebConfig(webConfig, settings.Replace("key=\"SP_DOMAIN\"", "key=\"SP_DOMAIN_LEFT_OUT\""));
                Assert.Equal("Module needs to be set first...\nPlease contact Administrator to set it", page.HintMessage);
            }
            finally
            {
                // Writes back the original text and waits again, so later tests get the full
                // settings even when the assertion fails.
                OpenWithWebConfig(webConfig, settings);
            }
        }

        [Fact]
        public void SiteWithoutLibrariesShowsTheNoLibraryMessage()
        {
            string libraries = Sites.Store + ".away";
            // Moving the store aside and creating an empty folder in its place leaves the site
            // with no libraries.
            Directory.Move(Sites.Store, libraries);
            try
            {
                Directory.CreateDirectory(Sites.Store);
                PortalClient page = new PortalClient(NewPortalUser());
                page.SignIn(Sites.User, Sites.Password, false);
                // The expected message names the site URL without its trailing slash, for example
                // ".../sites/demo".
                Assert.Equal("Sorry...\nYou don't have any document library under site: " + Sites.SharePointUrl.TrimEnd('/'), page.HintMessage);
                Assert.Contains("value=\"" + Sites.User + "\"", page.Html);
            }
            finally
            {
                // Directory.Delete without recursion only succeeds on the empty folder created
                // above, and must run before the original store can be moved back.
                Directory.Delete(Sites.Store);
                Directory.Move(libraries, Sites.Store);
            }
        }

        [Fact]
        public void AnonymousVisitorIsAskedToLogInFirst()
        {
            // A null user makes the request anonymous.
            PortalClient page = new PortalClient(null);
            Assert.Equal("Please login using your DNN account first...", page.HintMessage);
            Assert.DoesNotContain(FORMSHOWN, page.Html);
        }

        [Fact]
        public void SignInForTheSessionShowsEveryLibrary()
        {
            string portalUser = NewPortalUser();
            PortalClient page = new PortalClient(portalUser);
            Assert.Contains(FORMSHOWN, page.Html);
            page.SignIn(Sites.User, Sites.Password, false);
            Assert.Contains(EXPLORERSHOWN, page.Html);
            // Each library is listed as a button whose value is the site URL plus the library
            // name.
            Assert.Contains("value=\"" + Sites.SharePointUrl + "Documents\">Documents</button>", page.Html);
            Assert.Contains("value=\"" + Sites.SharePointUrl + "Archive\">Archive</button>", page.Html);

            // A new client for the same portal user gets the form again, because a sign-in without
            // remember lasts only for its session.
            Assert.Contains(FORMSHOWN, new PortalClient(portalUser).Html);
        }

        [Fact]
        public void SignInAndRememberShowsTheExplorerInALaterSession()
        {
            using (StoreFolder folder = new StoreFolder())
            {
                string portalUser = NewPortalUser();
                new PortalClient(portalUser).SignIn(Sites.User, Sites.Password, true);
                // With remember set, a later client for the same portal user sees the explorer
                // without signing in.
                PortalClient later = new PortalClient(portalUser);
                Assert.Contains(EXPLORERSHOWN, later.Html);
                later.Open(Sites.SharePointUrl + "Documents/" + folder.Name);
                string link = later.FileLink("a.txt");
                // The decoded download link ends with "|||" and the domain, here "|||DEMO".
                Assert.EndsWith("|||" + Sites.Domain, HttpUtility.UrlDecode(link));
                Assert.Equal(File.ReadAllBytes(folder.OnDisk("/a.txt")), later.Download(link));
            }
        }

        [Fact]
        public void WrongPasswordShowsTheErrorAndTheFormWithTheUserName()
        {
            foreach (bool remember in new[] { false, true })
            {
                PortalClient page = new PortalClient(NewPortalUser());
                page.SignIn(Sites.User, "wrong", remember);
                Assert.Equal("Error happened...\nSPGetDocumentLibraries failed, please check your information for SharePoint again", page.HintMessage);
                Assert.Contains("value=\"" + Sites.User + "\"", page.Html);
                Assert.DoesNotContain(EXPLORERSHOWN, page.Html);
            }
        }

        [Fact]
        public void LogoutBringsTheFormBack()
        {
            foreach (bool remember in new[] { false, true })
            {
                string portalUser = NewPortalUser();
                PortalClient page = new PortalClient(portalUser);
                page.SignIn(Sites.User, Sites.Password, remember);
                // Posting btnLogout, prefixed with MODULE, as the event target acts as a click on
                // the logout button.
                page.Post(new Dictionary<string, string> { { "__EVENTTARGET", PortalClient.MODULE + "btnLogout" } });
                Assert.Contains(FORMSHOWN, page.Html);
                // After logout, even a remembered sign-in no longer applies to a new client.
                Assert.Contains(FORMSHOWN, new PortalClient(portalUser).Html);
            }
        }

        [Fact]
        public void SkinChanges()
        {
            PortalClient page = new PortalClient(NewPortalUser());
            page.SignIn(Sites.User, Sites.Password, false);
            // Combobox value "2" selects Web20, and "1" below selects Office2007.
            page.Post(new Dictionary<string, string> { { "__EVENTTARGET", PortalClient.MODULE + "comboboxSkins" }, { PortalClient.MODULE + "comboboxSkins", "2" } });
            Assert.Contains("Skin: Web20", page.Html);
            page.Post(new Dictionary<string, string> { { "__EVENTTARGET", PortalClient.MODULE + "comboboxSkins" }, { PortalClient.MODULE + "comboboxSkins", "1" } });
            Assert.Contains("Skin: Office2007", page.Html);
        }

        [Fact]
        public void FileLinkDownloadsTheFile()
        {
            using (StoreFolder folder = new StoreFolder())
            {
                PortalClient page = new PortalClient(NewPortalUser());
                page.SignIn(Sites.User, Sites.Password, false);
                page.Open(Sites.SharePointUrl + "Documents/" + folder.Name);
                // The password must not appear in the link, even after URL-decoding.
                Assert.DoesNotContain(Sites.Password, HttpUtility.UrlDecode(page.FileLink("a.txt")));
                Assert.Equal(File.ReadAllBytes(folder.OnDisk("/a.txt")), page.Download(page.FileLink("a.txt")));
            }
        }
    }
}
