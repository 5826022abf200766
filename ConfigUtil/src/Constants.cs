using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace ConfigUtil
{
    public class Constants
    {
        public static readonly string PRODUCTNAME = "Scan Receiver";

        // The programs, their libraries and the config file sit in one folder.
        public static readonly string BASE_PATH = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string DEFAULT_LOG_PATH = Path.Combine(BASE_PATH, "logs");
        public static readonly string DEFAULT_DIR_PATH = Path.Combine(BASE_PATH, "ScanData");
        public static readonly string DEFAULT_SSL_CERT_PATH = Path.Combine(BASE_PATH, "server.pfx");

        // Self-signed default certificate, shipped in this assembly and opened with the server's certificate password.
        private const string DEFAULT_CERT_PW = "CHANGE_ME_CERT_PASSWORD";
        public static readonly byte[] DEFAULT_CERT_BYTES = readResource("ConfigUtil.server.pfx");
        public static readonly X509Certificate2 DEFAULT_CERT = new X509Certificate2(DEFAULT_CERT_BYTES, DEFAULT_CERT_PW);

        private static byte[] readResource(string name)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name)!)
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
