using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AlsaRel.Server.LiteDBProperty;
using AlsaRel.util;
using FubarDev.WebDavServer.FileSystem;
using FubarDev.WebDavServer.FileSystem.DotNet;
using FubarDev.WebDavServer.Props.Store;
using Microsoft.Extensions.Logging.Abstractions;

namespace LiteDBPropertyExample
{
    /// <summary>
    /// Usage: LiteDBPropertyExample.exe [folder]. Uses the property store on that folder as a WebDAV host would.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string root = Path.GetFullPath(args.Length > 0 ? args[0] : "webdav-root");
            Directory.CreateDirectory(root);
            Constants.USE_WEBDAV_SERVER = true;
            Constants.WEB_DAV_DB_PATH = Path.Combine(root, ".properties.db");

            var fileSystem = new DotNetFileSystem(root);
            IPropertyStore store = new LiteDBPropertyStoreFactory(null, NullLogger<LiteDBPropertyStore>.Instance, null).Create(fileSystem);
            var folder = fileSystem.Root.CreateCollection("docs");
            var file = folder.CreateDocument("scan.pdf");
            XNamespace ns = "urn:example";

            store.SetAsync(file, new[] { new XElement(ns + "author", "kim"), new XElement(ns + "pages", "3") }, CancellationToken.None).Wait();
            store.SetAsync(folder, new[] { new XElement(ns + "color", "blue") }, CancellationToken.None).Wait();
            print("file", store, file);
            print("folder", store, folder);

            Console.WriteLine("etag of file: " + store.UpdateETagAsync(file, CancellationToken.None).Result);
            print("file after etag", store, file);

            var removed = store.RemoveAsync(file, new[] { ns + "author", ns + "missing" }, CancellationToken.None).Result;
            Console.WriteLine("remove author, missing: " + string.Join(", ", removed));
            print("file after remove", store, file);

            store.RemoveAsync(folder, CancellationToken.None).Wait();
            print("folder after folder remove", store, folder);
            print("file after folder remove", store, file);

            LiteDBConnectionManager.Instance.Dispose();
            Console.WriteLine("connections closed: " + Constants.WEB_DAV_DB_PATH);
        }

        private static void print(string title, IPropertyStore store, IEntry entry)
        {
            IEnumerable<XElement> props = store.GetAsync(entry, CancellationToken.None).Result;
            Console.WriteLine($"{title} ({props.Count()}): " + string.Join(" ", props.Select(x => x.ToString(SaveOptions.DisableFormatting))));
        }
    }
}
