/*
 * Runs the file-transfer service. Start launches a background worker that waits for the network,
 * copies configuration into the static Constants and the user and directory managers, and then
 * builds and starts the Rebex FTPServer. The ftpServerThreadAlive flag is the only link between
 * the worker and Stop: clearing it ends the network wait early and makes the worker return before
 * it loads anything. StartServer is reached only when LoadConfig returns true. Two helpers report
 * a local IPv4 address as a string, or an empty string when none is found.
 */
using ValnoZa.Server;
using ValnoZa.Server.RebexFileServer;
using ConfigUtil;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Reflection;


namespace ValnoZa
{
    class ServiceMain
    {
        /// <summary>
        /// Read once from the file version of the running assembly and written into the start and
        /// failure log lines.
        /// </summary>
        public static readonly string VERSION = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        private Thread? ftpServerThread;
        /// <summary>
        /// Set true by Start and cleared by Stop. The worker checks it on each polling pass and
        /// once more before it loads the configuration.
        /// </summary>
        private bool ftpServerThreadAlive = false;
        /// <summary>
        /// Null until StartServer constructs a server. Stop and the StartServer failure path call
        /// stop on it only when it is set.
        /// </summary>
        private IFTPServer? _ftpServer;

        public void Start()
        {
            ftpServerThreadAlive = true;

            // ftpServer Thread 할당
            ftpServerThread = new Thread(ftpServerRun);
            // A background thread does not keep the process alive when the process exits.
            ftpServerThread.IsBackground = true;
            ftpServerThread.Start();
        }

        private void ftpServerRun()
        {
            Logs.info("Start Server (v" + VERSION + ")");

            int times = 0;
            // Polls about once a second. For example, if the network comes up on check 5, the wait
            // ends after four one-second sleeps. When times passes 120, the loop stops waiting and
            // startup goes on even though no network was reported.
            while (ftpServerThreadAlive)
            {
                times++;
                Logs.info($"IsNetworkAvailable() Check Count : {times}");
                if (times > 120)
                {
                    break;
                }
                if (NetworkInterface.GetIsNetworkAvailable()) {
                    Logs.info("GetIsNetworkAvailable() Check OK");
                    break;
                }

                Thread.Sleep(1000);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // Stop was called during the wait, so nothing is loaded or started.
            if (!ftpServerThreadAlive)
            {
                return;
            }

            if (!LoadConfig())
            {
                Logs.error("Start Server (v" + VERSION + ") Fail - LoadConfig Returned Error");
                return;
            }

            StartServer();
        }

        /// <summary>
        /// Copies the configuration into the static Constants fields, registers users and
        /// directories, and logs the resulting settings. Any exception that escapes the outer block
        /// is logged and makes the result false. Fields set before the failure keep their new
        /// values.
        /// </summary>
        public bool LoadConfig()
        {
            bool isLoaded = true;
            ConfigBean config = null;
            try
            {
                config = ConfigManager.Instance.getConfig();
                // FtpServer 사용 여부
                Constants.USE_FTP_SERVER = config.ftpServer.isUse();

                Constants.SERVER_CONF_HOST_IP_ADDR = config.ftpServer.hostIpAddress;
                // PORT
                try
                {
                    Constants.SERVER_CONF_PORT = int.Parse(config.ftpServer.port);

                }
                catch (Exception e2)
                {
                    Constants.SERVER_CONF_PORT = 21;
                }
                // SSL, TLS
                Constants.USE_SSL = config.ftpServer.isUseSSL();
                Constants.IS_AUTO_DATA_PORT = config.ftpServer.isAutoDataPort();
                // DATA_PORT
                try
                {
                    Constants.SERVER_CONF_DATA_PORT = int.Parse(config.ftpServer.dataPort);
                }
                catch (Exception e2)
                {
                    Constants.SERVER_CONF_DATA_PORT = 20;
                }
                Constants.IS_AUTO_PASSIVE = config.ftpServer.isAutoPassive();

                // 수동모드
                try
                {
                    Constants.PASSIVER_PORT_START = int.Parse(config.ftpServer.passivePortStart);
                }
                catch (Exception e2)
                {
                    Constants.PASSIVER_PORT_START = 49152;
                }
                try
                {
                    Constants.PASSIVER_PORT_END = int.Parse(config.ftpServer.passivePortEnd);
                }
                catch (Exception e2)
                {
                    Constants.PASSIVER_PORT_END = 65535;
                }
                // SftpServer 사용 여부
                Constants.USE_SFTP_SERVER = config.sftpServer.isUse();
                // SFTP PORT
                try
                {
                    Constants.SFTP_SERVER_CONF_PORT = int.Parse(config.sftpServer.port);
                }
                catch (Exception e2)
                {
                    Constants.SFTP_SERVER_CONF_PORT = 22; // default value
                }

                // Every configured user and directory is added on each call, and the worker calls
                // this once per start.
                foreach (var item in config.users)
                {
                    UserManager.Instance.addUser(item.id, item.no, item.dirid);
                }

                foreach (var item in config.dirs)
                {
                    DirManager.Instance.addDir(item.id, item.path, item.isUseUserHome());
                }

                Constants.CERT_TYPE = ConfigBean.findCertType(config.adminConfigInfo.certType);
                // Only the OTHER certificate type reads a path and a password from the
                // configuration. The password is stored after CryptUtil.AES_decrypt, and is left
                // untouched when certNo is null or empty.
                if (Constants.CERT_TYPE == ConfigBean.CERT_TYPE.OTHER) //기타 인증서파일 사용시
                {
                    Constants.OTHER_CERT_PATH = config.adminConfigInfo.certPath;
                    if (!string.IsNullOrEmpty(config.adminConfigInfo.certNo))
                    {
                        Constants.OTHER_CERT_NO = CryptUtil.AES_decrypt(config.adminConfigInfo.certNo);
                    }
                }

                Logs.info("========== FTP CONFIG ==========");
                Logs.info($"= USE_FTP_SERVER : {Constants.USE_FTP_SERVER}");
                if (Constants.USE_FTP_SERVER)
                {
                    Logs.info("= SERVER_CONF_HOST_IP_ADDR : " + Constants.SERVER_CONF_HOST_IP_ADDR);
                    Logs.info($"= SERVER_CONF_PORT : {Constants.SERVER_CONF_PORT}");
                    Logs.info($"= USE_SSL : {Constants.USE_SSL}");
                    Logs.info($"= SERVER_CONF_DATA_PORT : {Constants.SERVER_CONF_DATA_PORT}");
                    // The passive range is logged as AUTO when automatic passive mode is on;
                    // otherwise it is logged as start ~ end.
                    Logs.info("= SERVER_CONF_PASSIVE_PORT : " + (config.ftpServer.isAutoPassive() ? "AUTO" : Constants.PASSIVER_PORT_START.ToString() + " ~ " + Constants.PASSIVER_PORT_END.ToString()));
                    Logs.info("= CERT_TYPE : " + Constants.CERT_TYPE.ToString());
                    if (Constants.CERT_TYPE == ConfigBean.CERT_TYPE.OTHER) //기타 인증서파일 사용시
                    {
                        // Only the certificate path is logged here, not the decrypted password.
                        Logs.info("= OTHER_CERT_PATH : " + Constants.OTHER_CERT_PATH);
                    }
                }
                Logs.info($"= USE_SFTP_SERVER : {Constants.USE_SFTP_SERVER}");
                if (Constants.USE_SFTP_SERVER)
                {
                    Logs.info($"= SFTP_SERVER_CONF_PORT : {Constants.SFTP_SERVER_CONF_PORT}");
                }
                Logs.info("= LOG_SET_TYPE : " + config.adminConfigInfo.logSetType);
                Logs.info("= LOG_PATH : " + config.adminConfigInfo.logPath);
                Logs.info("= LOG_LEVEL : " + config.adminConfigInfo.logLevel);
            }
            catch (Exception ex)
            {
                Logs.error("- LoadConfig Fail - " + ex.Message, ex);
                isLoaded = false;
            }
            return isLoaded;
        }

        /// <summary>
        /// A failure to construct or start the server is logged, not rethrown. If the object was
        /// created, stop is called on it. If the constructor itself throws, _ftpServer keeps its
        /// earlier value.
        /// </summary>
        public void StartServer()
        {
            try
            {
                _ftpServer = new Server.RebexFileServer.FTPServer();
                _ftpServer.start();
            } catch (Exception ex1)
            {
                Logs.error("- StartServer() Fail - " + ex1.Message, ex1);

                if (_ftpServer != null)
                {
                    _ftpServer.stop();
                }
            }
          
        }
        /// <summary>
        /// Stops the server first, then clears the flag so that a worker still waiting for the
        /// network exits without starting one. The flag is cleared only once Start has created the
        /// thread.
        /// </summary>
        public void Stop()
        {
            if(_ftpServer != null)
            {
                _ftpServer.stop();
            }
            
            if (ftpServerThread != null)
            {
                ftpServerThreadAlive = false;
            }
        }
        /// <summary>
        /// Resolves the machine's own host name through DNS and returns the first IPv4 entry. IPv6
        /// entries are skipped, and an empty string means no IPv4 entry was found.
        /// </summary>
        private static string GetHostIP()
        {
            IPHostEntry localhostIP = Dns.GetHostEntry(Dns.GetHostName());
            string ip = string.Empty;
            for (int i = 0; i < localhostIP.AddressList.Length; i++)
            {
                if (localhostIP.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    ip = localhostIP.AddressList[i].ToString();
                    break;
                }
            }

            return ip;
        }

        /// <summary>
        /// Returns the first IPv4 unicast address on an Ethernet or Wi-Fi interface that has at
        /// least one gateway other than 0.0.0.0. An error while querying the interfaces is logged
        /// and gives an empty string, as does finding no match.
        /// </summary>
        public string GetPhysicalIPAdress()
        {
            try
            {
                foreach (NetworkInterface i in NetworkInterface.GetAllNetworkInterfaces()) // go through all interfaces on the system 
                {
                    GatewayIPAddressInformationCollection s = i.GetIPProperties().GatewayAddresses;
                    if (s.Count > 0) // if there is a gateway
                    {
                        foreach (GatewayIPAddressInformation j in s)
                        {
                            if (!j.Equals(null))
                            {
                                if (!j.Address.ToString().Equals("0.0.0.0")) // don't need to test that, but you can do if you are interested...
                                {
                                    if (i.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || i.NetworkInterfaceType == NetworkInterfaceType.Ethernet) // look for WiFi or Ethernet
                                    {
                                        foreach (UnicastIPAddressInformation h in i.GetIPProperties().UnicastAddresses)
                                        {
                                            if (h.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                            {
                                                return h.Address.ToString();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logs.error(e.Message, e);
                return string.Empty;
            }
            return string.Empty;
        }
    }
}
