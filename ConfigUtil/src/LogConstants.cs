/*
 * Declares the enums that name each logging module, used as log file name prefixes, and each
 * selectable minimum log level.
 */
namespace ConfigUtil
{
    public class LogConstants
    {
        public enum LogModule
        {
            ftp_server,
            webdav_server,
            scan_receiver_app,
            service
        }

        public enum LogType
        {
            ALL = 1,
            DEBUG,
            INFO,
            WARN,
            ERROR,
            FATAL,
            OFF
        }
    }
}
