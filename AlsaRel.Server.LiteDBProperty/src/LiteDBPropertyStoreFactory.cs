/*
 * Builds property stores for the WebDAV server; every store uses the single LiteDB file named by
 * the WebDAV database path constant, whatever file system it is created for. Create opens or
 * reuses that database through the connection manager before constructing the store, and gives
 * each store the injected logger and dead-property factory.
 */
using FubarDev.WebDavServer;
using FubarDev.WebDavServer.FileSystem;
using FubarDev.WebDavServer.FileSystem.DotNet;
using FubarDev.WebDavServer.Props.Dead;
using FubarDev.WebDavServer.Props.Store;
using Microsoft.Extensions.Logging;
using AlsaRel.util;

namespace AlsaRel.Server.LiteDBProperty
{
    public class LiteDBPropertyStoreFactory : IPropertyStoreFactory
    {
        private readonly IWebDavContext _webDavContext;

        private readonly ILogger<LiteDBPropertyStore> _logger;

        private readonly IDeadPropertyFactory _deadPropertyFactory;

        public LiteDBPropertyStoreFactory(
            IWebDavContext webDavContext,
            ILogger<LiteDBPropertyStore> logger,
            IDeadPropertyFactory deadPropertyFactory)
        {
            _webDavContext = webDavContext;
            _logger = logger;
            _deadPropertyFactory = deadPropertyFactory;
        }

        public IPropertyStore Create(IFileSystem fileSystem)
        {
            LiteDBConnectionManager.Instance.getDB(Constants.WEB_DAV_DB_PATH);
            return new LiteDBPropertyStore(_deadPropertyFactory, Constants.WEB_DAV_DB_PATH, _logger);
        }


            }

}
