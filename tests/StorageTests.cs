/*
 * Tests the storage managers through the interface. FiveCalls and MirrorsTree run the same steps
 * against any backend, and the facts pick a backend by name through
 * StorageManagerFactory.CreateInstance. NewTree makes a local folder with a.txt holding "a" and
 * sub/b.txt holding "b", used as the upload source. Remote folders get a GUID suffix so repeated
 * runs do not meet earlier data.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SeldeTix.Optimizer.Logic.Storage;
using Xunit;

namespace WelriLioSeldeTix.Tests
{
    public class StorageTests
    {
        internal static string NewTree(string name)
        {
            var root = SeldeTixTests.NewFolder(name);
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(Path.Combine(root, "a.txt"), "a");
            File.WriteAllText(Path.Combine(root, "sub", "b.txt"), "b");
            return root;
        }

        /// <summary>
        /// The five calls of one storage, under a new folder of the test's own.
        /// </summary>
        internal static void FiveCalls(IStorageManager storage, string folder)
        {
            folder += "-" + Guid.NewGuid().ToString("N");
            var local = Path.Combine(NewTree(folder), "a.txt");

            Assert.True(storage.CreateDirectory(folder));
            Assert.True(storage.UploadFile(local, folder + "/a.txt"));
            // Entries ending in '/' are dropped before comparing, so a listing that includes such
            // entries still matches the single uploaded file.
            Assert.Equal(new[] { folder + "/a.txt" }, storage.ExploreDirectory(folder).Where(p => !p.EndsWith("/")));
            Assert.Equal("a", Encoding.UTF8.GetString(storage.DownloadFile(folder + "/a.txt")));
            Assert.True(storage.DeleteFile(folder + "/a.txt"));
            // After the delete, the download must fail and return null rather than throw.
            Assert.Null(storage.DownloadFile(folder + "/a.txt"));
            Assert.Empty(storage.ExploreDirectory(folder + "-missing"));
        }

        internal static void MirrorsTree(IStorageManager storage, string folder)
        {
            folder += "-" + Guid.NewGuid().ToString("N");
            var tree = NewTree(folder + "-tree");
            storage.CreateDirectory(folder);
            var log = new StringBuilder();

            StorageManagerFactory.UploadDirectory(tree, folder, storage, log);
            // In the log, "*>:" precedes each uploaded file and ">>:" each folder, in the order
            // a.txt, sub, sub/b.txt. "\r" is removed so Windows line endings compare equal.
            Assert.Equal("*>:" + folder + "/a.txt\n>>:" + folder + "/sub\n*>:" + folder + "/sub/b.txt\n", log.ToString().Replace("\r", ""));
            Assert.Equal("b", Encoding.UTF8.GetString(storage.DownloadFile(folder + "/sub/b.txt")));

            log.Clear();
            StorageManagerFactory.UploadDirectory(tree, folder, storage, log);
            // A second run over the same tree is expected to log only the folder line: files
            // already present are not sent again.
            Assert.Equal(">>:" + folder + "/sub\n", log.ToString().Replace("\r", ""));

            log.Clear();
            // Passing true as the last argument makes both files be uploaded and logged again.
            StorageManagerFactory.UploadDirectory(tree, folder, storage, log, true);
            Assert.Equal("*>:" + folder + "/a.txt\n>>:" + folder + "/sub\n*>:" + folder + "/sub/b.txt\n", log.ToString().Replace("\r", ""));
        }

        [Fact]
        public void LocalStorageMakesTheFiveCalls()
        {
            var storage = StorageManagerFactory.CreateInstance("Local");
            Assert.IsType<LocalStorageManager>(storage);
            FiveCalls(storage, "local-calls");
            Assert.False(storage.DeleteFile("local-calls/none.txt"));
        }

        [Fact]
        public void ProxyStorageForwardsToTheNamedStorage()
        {
            // The lower-case name still resolves, and the second argument true wraps the backend
            // in a ProxyStorageManager.
            var storage = StorageManagerFactory.CreateInstance("local", true);
            Assert.IsType<ProxyStorageManager>(storage);
            FiveCalls(storage, "proxy-calls");
        }

        [Fact]
        public void FtpStorageMakesTheFiveCalls()
        {
            FiveCalls(StorageManagerFactory.CreateInstance("ftp"), "ftp-calls");
        }

        [Fact]
        public void S3StorageMakesTheFiveCallsAndTakesATree()
        {
            var storage = StorageManagerFactory.CreateInstance("s3");
            FiveCalls(storage, "s3-calls");
            MirrorsTree(storage, "s3-mirror");
        }

        [Fact]
        public void UnknownStorageTypeGivesNull()
        {
            Assert.Null(StorageManagerFactory.CreateInstance("tape"));
            Assert.Null(StorageManagerFactory.CreateInstance(null));
        }

        [Fact]
        public void UploadDirectoryMirrorsATreeIntoLocalStorage()
        {
            MirrorsTree(StorageManagerFactory.CreateInstance("local"), "local-mirror");
        }
    }
}
