/*
 * Stores WebDAV dead properties as rows in a LiteDB collection, one row per property and entry, in
 * the database the connection manager holds for the WebDAV database path. Each row's Id joins the
 * property name with the entry's path, so writing the same property again replaces its row through
 * Upsert. Entries from the .NET file system are keyed by their full local path, others by their
 * URI text. Reads parse the stored XML back into elements and hide the ETag row, which only
 * UpdateDeadETagAsync writes; SetAsync and the keyed RemoveAsync refuse to change it.
 */
using FubarDev.WebDavServer.FileSystem;
using FubarDev.WebDavServer.FileSystem.DotNet;
using FubarDev.WebDavServer.Model.Headers;
using FubarDev.WebDavServer.Props.Dead;
using FubarDev.WebDavServer.Props.Store;
using LiteDB;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AlsaRel.util;

namespace AlsaRel.Server.LiteDBProperty
{

    public class LiteDBPropertyStore : PropertyStoreBase, IFileSystemPropertyStore
    {
        internal const string PropDbFileName = ".properties.db";

        internal const string CollectionName = "props";

        private readonly ILogger<LiteDBPropertyStore> _logger;

        private readonly string _dbFileName;

        
        public LiteDBPropertyStore(IDeadPropertyFactory deadPropertyFactory, string dbFileName, ILogger<LiteDBPropertyStore> logger)
            : base(deadPropertyFactory)
        {
            _logger = logger;
            _dbFileName = Constants.WEB_DAV_DB_PATH;

            // Opening the database here creates its file before the first request reaches the
            // store.
            init();
        }


        public override int Cost => 10;

        /// <summary>
        /// True only for an entry directly at the root (parent path empty) named like the property
        /// database; an entry without a parent yields null, which is not equal to the empty string,
        /// so it is never ignored.
        /// </summary>
        public bool IgnoreEntry(IEntry entry)
        {
            return entry.Parent?.Path.OriginalString == string.Empty
                && entry.Name == PropDbFileName;
        }

        public override Task<IReadOnlyCollection<XElement>> GetAsync(IEntry entry, CancellationToken cancellationToken)
        {

            // The ETag row is stored with the others, so it is filtered out here.
            return Task.FromResult(GetAll(entry).Where(x => x.Name != GetETagProperty.PropertyName).ToList() as IReadOnlyCollection<XElement>);
        }

        public override Task SetAsync(IEntry entry, IEnumerable<XElement> elements, CancellationToken cancellationToken)
        {
            var newElements = new List<XElement>();
            foreach (var xElement in elements)
            {
                if (xElement.Name == GetETagProperty.PropertyName)
                {
                    _logger.LogWarning("The ETag property must not be set using the property store.");
                    continue;
                }

                newElements.Add(xElement);
            }

            // All ETag elements were already dropped above, so SetAll's own ETag check cannot
            // trigger from this call.
            SetAll(entry, newElements);

            return Task.FromResult(0);
        }

        public override Task RemoveAsync(IEntry entry, CancellationToken cancellationToken)
        {
            var col = getDB().GetCollection<PropertyEntry>(CollectionName, BsonAutoId.ObjectId);

            // The first delete removes the entry's own rows. For a collection, the second also
            // removes rows under it, e.g. "C:\share\a" removes "C:\share\a\b.txt" but not
            // "C:\share\ab.txt".
            col.DeleteMany(x => x.Path == getEntryPath(entry));
            if (entry is ICollection)
            {
                // Trimming before appending the separator keeps a path that already ends in a
                // slash from ending in two; non-.NET entries use '/' because their paths are URI
                // text.
                var prefix = getEntryPath(entry).TrimEnd('/', '\\') + (entry is DotNetEntry ? System.IO.Path.DirectorySeparatorChar : '/');
                // The null check keeps StartsWith from being called on rows without a path.
                col.DeleteMany(x => (x.Path != null) && (x.Path.StartsWith(prefix)));
            }
            return Task.FromResult(0);
        }

        public override Task<IReadOnlyCollection<bool>> RemoveAsync(IEntry entry, IEnumerable<XName> keys, CancellationToken cancellationToken)
        {
            var result = new List<bool>();

            var deadProperties = GetAll(entry)
                .ToDictionary(x => x.Name);

            foreach (var key in keys)
            {
                // Keys the entry does not have add no result, so the returned list can be shorter
                // than keys.
                if (!deadProperties.TryGetValue(key, out var _))
                {
                    continue;
                }

                if (key == GetETagProperty.PropertyName)
                {
                    _logger.LogWarning("The ETag property must not be set using the property store.");
                    result.Add(false);
                    continue;
                }
                string id = CreateId(key, entry);
                // Uses the same Id scheme as SetAll; the result is true when a row was actually
                // deleted.
                var deletedCount = getDB().GetCollection<PropertyEntry>(CollectionName, BsonAutoId.ObjectId).DeleteMany(x => x.Id == id);
                result.Add(deletedCount != 0);
            }

            return Task.FromResult(result as IReadOnlyCollection<bool>);
        }

        protected override Task<EntityTag> UpdateDeadETagAsync(IEntry entry, CancellationToken cancellationToken)
        {
            var etag = new EntityTag(false);
            var name = GetETagProperty.PropertyName;
            var line = new PropertyEntry
            {
                Id = CreateId(name, entry),
                Language = null,
                Path = getEntryPath(entry),
                XmlName = name.ToString(),
                Value = etag.ToXml().ToString(SaveOptions.DisableFormatting)
            };
            // The Id depends only on the ETag name and the entry, so Upsert replaces the entry's
            // previous ETag row.
            getDB().GetCollection<PropertyEntry>(CollectionName, BsonAutoId.ObjectId).Upsert(line);

            return Task.FromResult(etag);
        }

        /// <summary>
        /// Example: key "{DAV:}displayname" and path "C:\share\a.txt" give
        /// "{DAV:}displayname:C:\share\a.txt".
        /// </summary>
        private static string CreateId(XName key, IEntry entry)
        {

            return $"{key}:{getEntryPath(entry)}";
        }
        /// <summary>
        /// Falls back to the URI text when the entry is not a DotNetEntry or when reading its full
        /// name throws.
        /// </summary>
        private static string getEntryPath(IEntry entry)
        {
            var path = entry.Path.ToString(); // URI

            try
            {
                if (entry is DotNetEntry)
                {
                    path = ((DotNetEntry)entry).Info.FullName; // パス
                }
            }
            catch (Exception)
            {
            }
            return path;
        }

        private IReadOnlyCollection<XElement> GetAll(IEntry entry)
        {
            string path = getEntryPath(entry);
            // Every row stored for the path is parsed back into an element, including the ETag
            // row.
            return getDB().GetCollection<PropertyEntry>(CollectionName, BsonAutoId.ObjectId)
                .Find(x => x.Path == path)
                .Select(x =>
                    XElement.Parse(x.Value))
                .ToList();

        }

        private void SetAll(IEntry entry, IEnumerable<XElement> elements)
        {
            // Only entries that carry their own entity tag skip ETag elements here.
            var isEntityTagEntry = entry is IEntityTagEntry;

            LiteDatabase connection = getDB();
            try
            {
                // All upserts commit together; on any exception they are rolled back and the
                // exception is rethrown, so no partial set remains.
                connection.BeginTrans();
                var col = connection.GetCollection<PropertyEntry>(CollectionName, BsonAutoId.ObjectId);

                foreach (var element in elements)
                {
                    if (isEntityTagEntry && element.Name == GetETagProperty.PropertyName)
                    {
                        _logger.LogWarning("The ETag property must not be set using the property store.");
                        continue;
                    }

                    var key = element.Name;

                    var item = new PropertyEntry
                    {
                        Id = CreateId(key, entry),
                        Path = getEntryPath(entry),
                        XmlName = key.ToString(),
                        Language = element.Attribute(XNamespace.Xml + "lang")?.Value,
                        Value = element.ToString(SaveOptions.DisableFormatting),
                    };
                    col.Upsert(item);
                }


                connection.Commit();
            }
            catch (Exception)
            {
                connection.Rollback();
                throw;
            }
        }

        // テーブル初期化
        private void init()
        {
            getDB();
        }

        /// <summary>
        /// Returns the same instance on every call because the manager caches it by path.
        /// </summary>
        private LiteDatabase getDB()
        {
            return LiteDBConnectionManager.Instance.getDB(_dbFileName);
        }


    }


}
