// Stand-in for FubarDev.WebDavServer, which NuGet does not serve: only the types and members that the LiteDB
// property store uses, the file and folder entries of a folder on disk, and a store base class that runs the
// store's overrides as a WebDAV host would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using FubarDev.WebDavServer.FileSystem;
using FubarDev.WebDavServer.Model.Headers;
using FubarDev.WebDavServer.Props.Dead;

namespace FubarDev.WebDavServer
{
    public interface IWebDavContext
    {
    }
}

namespace FubarDev.WebDavServer.FileSystem
{
    public interface IFileSystem
    {
    }

    public interface IEntry
    {
        string Name { get; }

        /// <summary>
        /// The path relative to the file system's root; the root's is empty.
        /// </summary>
        Uri Path { get; }

        ICollection? Parent { get; }
    }

    public interface ICollection : IEntry
    {
    }

    public interface IEntityTagEntry : IEntry
    {
        EntityTag ETag { get; }
    }
}

namespace FubarDev.WebDavServer.FileSystem.DotNet
{
    /// <summary>
    /// A folder on disk as a file system.
    /// </summary>
    public class DotNetFileSystem : IFileSystem
    {
        public DotNetDirectory Root { get; }

        public DotNetFileSystem(string rootPath)
        {
            Root = new DotNetDirectory(new DirectoryInfo(rootPath), null, "");
        }
    }

    public abstract class DotNetEntry : IEntry
    {
        protected DotNetEntry(FileSystemInfo info, DotNetDirectory? parent, string path)
        {
            Info = info;
            Parent = parent;
            Path = new Uri(path, UriKind.Relative);
        }

        public FileSystemInfo Info { get; }
        public string Name => Parent == null ? string.Empty : Info.Name;
        public Uri Path { get; }
        public ICollection? Parent { get; }
    }

    public class DotNetDirectory : DotNetEntry, ICollection
    {
        public DotNetDirectory(DirectoryInfo info, DotNetDirectory? parent, string path) : base(info, parent, path)
        {
        }

        public DotNetDirectory CreateCollection(string name)
        {
            var info = Directory.CreateDirectory(System.IO.Path.Combine(Info.FullName, name));
            return new DotNetDirectory(info, this, Path.OriginalString + Uri.EscapeDataString(name) + "/");
        }

        public DotNetFile CreateDocument(string name)
        {
            var info = new FileInfo(System.IO.Path.Combine(Info.FullName, name));
            info.Create().Dispose();
            return new DotNetFile(info, this, Path.OriginalString + Uri.EscapeDataString(name));
        }
    }

    public class DotNetFile : DotNetEntry
    {
        public DotNetFile(FileInfo info, DotNetDirectory parent, string path) : base(info, parent, path)
        {
        }
    }
}

namespace FubarDev.WebDavServer.Model.Headers
{
    public struct EntityTag
    {
        /// <summary>
        /// A new, unique tag.
        /// </summary>
        public EntityTag(bool isWeak)
        {
            IsWeak = isWeak;
            Value = Guid.NewGuid().ToString("D");
        }

        public bool IsWeak { get; }
        public string Value { get; }

        public XElement ToXml()
        {
            return new XElement(GetETagProperty.PropertyName, ToString());
        }

        public override string ToString()
        {
            return (IsWeak ? "W/" : string.Empty) + "\"" + Value + "\"";
        }
    }
}

namespace FubarDev.WebDavServer.Props.Dead
{
    public interface IDeadPropertyFactory
    {
    }

    public class GetETagProperty
    {
        public static readonly XName PropertyName = XName.Get("getetag", "DAV:");
    }
}

namespace FubarDev.WebDavServer.Props.Store
{
    public interface IPropertyStore
    {
        int Cost { get; }

        Task<IReadOnlyCollection<XElement>> GetAsync(IEntry entry, CancellationToken cancellationToken);

        Task SetAsync(IEntry entry, IEnumerable<XElement> elements, CancellationToken cancellationToken);

        Task RemoveAsync(IEntry entry, CancellationToken cancellationToken);

        Task<IReadOnlyCollection<bool>> RemoveAsync(IEntry entry, IEnumerable<XName> keys, CancellationToken cancellationToken);

        Task<EntityTag> UpdateETagAsync(IEntry entry, CancellationToken cancellationToken);
    }

    public interface IPropertyStoreFactory
    {
        IPropertyStore Create(IFileSystem fileSystem);
    }

    public interface IFileSystemPropertyStore : IPropertyStore
    {
        bool IgnoreEntry(IEntry entry);
    }

    public abstract class PropertyStoreBase : IPropertyStore
    {
        protected PropertyStoreBase(IDeadPropertyFactory deadPropertyFactory)
        {
            DeadPropertyFactory = deadPropertyFactory;
        }

        protected IDeadPropertyFactory DeadPropertyFactory { get; }

        public abstract int Cost { get; }

        public abstract Task<IReadOnlyCollection<XElement>> GetAsync(IEntry entry, CancellationToken cancellationToken);

        public abstract Task SetAsync(IEntry entry, IEnumerable<XElement> elements, CancellationToken cancellationToken);

        public abstract Task RemoveAsync(IEntry entry, CancellationToken cancellationToken);

        public abstract Task<IReadOnlyCollection<bool>> RemoveAsync(IEntry entry, IEnumerable<XName> keys, CancellationToken cancellationToken);

        /// <summary>
        /// What a host calls for an entry's ETag: entries without one of their own get a new dead ETag.
        /// </summary>
        public Task<EntityTag> UpdateETagAsync(IEntry entry, CancellationToken cancellationToken)
        {
            return entry is IEntityTagEntry tagged ? Task.FromResult(tagged.ETag) : UpdateDeadETagAsync(entry, cancellationToken);
        }

        protected abstract Task<EntityTag> UpdateDeadETagAsync(IEntry entry, CancellationToken cancellationToken);
    }
}
