using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AlsaRel.Server.LiteDBProperty;
using AlsaRel.util;
using FubarDev.WebDavServer.FileSystem.DotNet;
using FubarDev.WebDavServer.Props.Dead;
using FubarDev.WebDavServer.Props.Store;
using LiteDB;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ScanReceiver.Tests
{
    public class PropertyStoreTests
    {
        private static readonly XNamespace ns = "urn:test";
        private static readonly CancellationToken none = CancellationToken.None;

        private static LiteDBPropertyStore NewStore(out DotNetFileSystem fileSystem)
        {
            string root = Support.NewTempDir();
            Constants.WEB_DAV_DB_PATH = Path.Combine(root, ".properties.db");
            fileSystem = new DotNetFileSystem(root);
            return (LiteDBPropertyStore)new LiteDBPropertyStoreFactory(null, NullLogger<LiteDBPropertyStore>.Instance, null).Create(fileSystem);
        }

        [Fact]
        public void StoreKeepsPropertiesButNeverHandsOutOrRemovesTheETag()
        {
            var store = NewStore(out var fileSystem);
            var file = fileSystem.Root.CreateDocument("a.pdf");
            store.SetAsync(file, new[] { new XElement(ns + "author", "kim"), new XElement(GetETagProperty.PropertyName, "\"forged\"") }, none).Wait();
            var etag = store.UpdateETagAsync(file, none).Result;

            Assert.Equal(new[] { "author" }, store.GetAsync(file, none).Result.Select(x => x.Name.LocalName));
            var removed = store.RemoveAsync(file, new[] { GetETagProperty.PropertyName, ns + "author", ns + "missing" }, none).Result;
            Assert.Equal(new[] { false, true }, removed);
            Assert.Empty(store.GetAsync(file, none).Result);
            var row = LiteDBConnectionManager.Instance.getDB(Constants.WEB_DAV_DB_PATH).GetCollection<PropertyEntry>("props").FindAll().Single();
            Assert.Equal(etag.ToXml().ToString(SaveOptions.DisableFormatting), row.Value);
        }

        [Fact]
        public void RemovingAFolderRemovesTheRowsUnderIt()
        {
            var store = NewStore(out var fileSystem);
            var folder = fileSystem.Root.CreateCollection("docs");
            var inner = folder.CreateDocument("in.pdf");
            var outer = fileSystem.Root.CreateDocument("docs.pdf");
            foreach (var entry in new FubarDev.WebDavServer.FileSystem.IEntry[] { folder, inner, outer })
            {
                store.SetAsync(entry, new[] { new XElement(ns + "tag", entry.Name) }, none).Wait();
            }

            store.RemoveAsync(folder, none).Wait();
            Assert.Empty(store.GetAsync(folder, none).Result);
            Assert.Empty(store.GetAsync(inner, none).Result);
            Assert.Single(store.GetAsync(outer, none).Result);
        }

        [Fact]
        public void OnlyTheDatabaseFileAtTheRootIsIgnored()
        {
            var store = NewStore(out var fileSystem);
            var folder = fileSystem.Root.CreateCollection("sub");
            var root = fileSystem.Root;
            Assert.True(store.IgnoreEntry(new DotNetFile(new FileInfo(Constants.WEB_DAV_DB_PATH), root, ".properties.db")));
            Assert.False(store.IgnoreEntry(new DotNetFile(new FileInfo(Path.Combine(folder.Info.FullName, ".properties.db")), folder, "sub/.properties.db")));
            Assert.False(store.IgnoreEntry(new DotNetFile(new FileInfo(Path.Combine(root.Info.FullName, "a.db")), root, "a.db")));
        }

        [Fact]
        public void CheckpointLoopRunsUntilDisposeClosesTheFiles()
        {
            string db = Path.Combine(Support.NewTempDir(), ".properties.db");
            Constants.USE_WEBDAV_SERVER = true;
            var manager = new LiteDBConnectionManager();
            Constants.USE_WEBDAV_SERVER = false;
            var task = typeof(LiteDBConnectionManager).GetField("dbCheckPointTask", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.False(((Task)task.GetValue(manager)).IsCompleted);
            manager.getDB(db).GetCollection<PropertyEntry>("props").Insert(new PropertyEntry { Id = "x", Path = "p", Value = "<v/>" });

            manager.Dispose();
            Assert.Null(task.GetValue(manager));
            Assert.Empty(manager.connectionMap);
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(db), ".properties-log.db")));
            using (var reopened = new LiteDatabase(db))
            {
                Assert.Equal(1, reopened.GetCollection<PropertyEntry>("props").Count());
            }
        }
    }
}
