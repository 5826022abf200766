using System;
using System.IO;

namespace DeviceAddressRegister
{
    /// <summary>
    /// Appends timestamped lines to DeviceAddressRegister.log beside the program.
    /// </summary>
    public class LogManager
    {
        private static readonly object fileLock = new object();
        private static readonly string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceAddressRegister.log");

        public bool IsDebug { get; set; }

        public void Log(string msg)
        {
            write(msg);
        }

        public void Log(string msg, Exception e)
        {
            write(msg + Environment.NewLine + e);
        }

        /// <summary>
        /// Written only when IsDebug is set.
        /// </summary>
        public void DebugLog(string msg)
        {
            if (IsDebug) write(msg);
        }

        private static void write(string msg)
        {
            lock (fileLock)
            {
                File.AppendAllText(logPath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {msg}{Environment.NewLine}");
            }
        }
    }
}
