using System.IO;
using ConfigUtil;
using Serilog.Core;
using static ConfigUtil.LogConstants;

namespace AlsaRel.util
{
    /// <summary>
    /// Set by the WebDAV server program that loads this store.
    /// </summary>
    public class Constants
    {
        public static Logger logger = LogHandler.GetLogger(LogModule.webdav_server);
        public static bool USE_WEBDAV_SERVER = false;
        // The LiteDB file of dead properties, at the root of the served folder.
        public static string WEB_DAV_DB_PATH = Path.Combine(ConfigUtil.Constants.DEFAULT_DIR_PATH, AlsaRel.Server.LiteDBProperty.LiteDBPropertyStore.PropDbFileName);
    }
}
