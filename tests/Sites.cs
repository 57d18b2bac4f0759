using System;
using System.IO;
using Xunit;

// The tests share the two running sites and their store, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QUALEFEN.Modules.SharePointFileExplorer.Tests
{
    /// <summary>
    /// The sites that ./start serves, the SharePoint stand-in's user and its store on disk.
    /// </summary>
    internal static class Sites
    {
        public const string SharePointUrl = "http://127.0.0.1:8481/sites/demo/";
        public const string PortalUrl = "http://127.0.0.1:8480/Default.aspx";
        public const string User = "spuser";
        public const string Password = "sp-secret";
        public const string Domain = "DEMO";

        public static readonly string Store = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../site/store"));

        public static string OnDisk(string relativePath)
        {
            return Path.Combine(Store, relativePath);
        }
    }

    /// <summary>
    /// A new folder in "Shared Documents" (titled Documents) holding a.txt, A/b.txt and A/B/,
    /// removed again on Dispose.
    /// </summary>
    internal class StoreFolder : IDisposable
    {
        public readonly string Name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public StoreFolder()
        {
            Directory.CreateDirectory(Path.Combine(OnDisk(), "A", "B"));
            File.WriteAllText(OnDisk("/a.txt"), "hello");
            File.WriteAllText(OnDisk("/A/b.txt"), "inner");
        }

        /// <summary>
        /// The path below the folder, such as "/A/b.txt", on disk.
        /// </summary>
        public string OnDisk(string path = "")
        {
            return Sites.OnDisk("Shared Documents/" + Name + path);
        }

        public void Dispose()
        {
            Directory.Delete(OnDisk(), true);
        }
    }
}
