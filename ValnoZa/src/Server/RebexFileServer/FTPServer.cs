/*
 * Runs one Rebex FileServer that can serve FTP, SFTP or both, configured from the static Constants
 * and from the user and directory managers. start creates the server, applies settings and
 * bindings, registers users and starts it. It then blocks the calling thread on a ManualResetEvent
 * until stop sets that event. stop halts the server, releases the wait, and disposes and nulls
 * both the server and the event. A later start therefore builds fresh ones.
 */
using ConfigUtil;
using Rebex;
using Rebex.Net;
using Rebex.Net.Servers;
using Rebex.Security.Certificates;
using System.IO;

namespace ValnoZa.Server.RebexFileServer
{
    class FTPServer : IFTPServer
    {
        /// <summary>
        /// Assigned anew by each start and set back to null by stop.
        /// </summary>
        private FileServer? server;
        /// <summary>
        /// True only between a successful Start and either stop or a failure in start. stop calls
        /// Stop and Set only when it is true.
        /// </summary>
        bool isRun = false;
        private ManualResetEvent? _stopEvent = new ManualResetEvent(false);

        public FTPServer()
        {
            Rebex.Licensing.Key = "YOUR_REBEX_LICENSE_KEY";
        }

        public void start()
        {
            try
            {

                // stop disposes and nulls the event, so a restart has to create it again. Reset
                // clears any signal left over from an earlier run.
                if(_stopEvent == null)
                {
                    _stopEvent = new ManualResetEvent(false);
                }
                _stopEvent.Reset();

                Logs.info("Run FTP Server ... ");
                server = new FileServer();

                // The using block disposes the server once the wait returns or an exception leaves
                // the block.
                using (server)
                {
                    // Both helpers work on the server field, so they must run after it is assigned
                    // and before Start.
                    initServerConfig();
                    initUser();

                    isRun = true;
                    // server 시작
                    server.Start();
                    Logs.info("Run FTP Server SUCCESS ");

                    // Blocks this thread until stop sets the event. start does not return until
                    // then.
                    _stopEvent.WaitOne();
                }

            } catch (Exception e)
            {
                // isRun is cleared and the exception is rethrown, so the caller sees the failure.
                Logs.info("Start Fail - "+ e.Message, e);
                isRun = false;
                throw;
            }
        }

        public void stop()
        {
            // When no server exists, stop does nothing.
            if(server != null)
            {
                try
                {
                    if (isRun)
                    {
                        // server 정지
                        server.Stop();
                        // Releases the WaitOne in start, letting that thread leave its using
                        // block.
                        _stopEvent.Set();
                        isRun = false;
                    }
                } finally
                {
                    // The finally block runs even when Stop throws, so a non-null server and its
                    // event are always disposed and cleared.
                    server.Dispose();
                    server = null;

                    _stopEvent.Dispose();
                    _stopEvent =  null;
                    Logs.info("FTP Server Stop");
                }
            }
        }

        private void initServerConfig()
        {
            // 사용자 인증 방식 설정
            server.Settings.AllowedAuthenticationMethods = AuthenticationMethods.Password;
            // 기본 레벨 디렉토리 ( " / " ) 기준 -> 윈도우 경로 (" C:\ "  <-이런 형태로) 사용가능 
            server.Settings.AcceptWindowsPaths = true;
            // 무동작세션 강제종료 시간 ( 초 단위 ) 120초
            server.Settings.MaxIdleDuration = 120;
            server.Settings.MaxPendingConnectionsQueueLength = 256;
            server.Settings.FtpRequireDataSessionResumption = false;


            // server log    -  제공되는 logger 
            server.LogWriter = new LogWriter(Constants.logType);

            #region FTP 설정
            // FTP and SFTP are bound independently on the same server, so one or both listeners
            // can be active.
            if (Constants.USE_FTP_SERVER)
            {
                // server bind
                server.Bind(Constants.SERVER_CONF_PORT, FileServerProtocol.Ftp);
                // SSL/TLS 유무 - 외부 인증서 파일(pfx) 의 경우 인증서 Id/Pw 를 입력 받아야함.
                if (Constants.USE_SSL)
                {
                    server.Settings.FtpControlProtection = FtpProtection.Protected; // 제어 TLS
                    server.Settings.FtpDataProtection = FtpProtection.Protected; // 데이터 TLS
                    server.Settings.TlsParameters.Version = Rebex.Net.TlsVersion.TLS10 | Rebex.Net.TlsVersion.TLS11 | Rebex.Net.TlsVersion.TLS12 | Rebex.Net.TlsVersion.TLS13;
                    // ServerCipherPreference makes the server's own cipher order take priority
                    // over the client's during the TLS handshake.
                    server.Settings.TlsParameters.Options |= Rebex.Net.TlsOptions.ServerCipherPreference;

                    // ssl - cert file 설정
                    CertificateChain cert = null;
                    // For DEFAULT, the embedded bytes are loaded first and replaced whenever a pfx
                    // exists at SERVER_CERT_PATH. An existing file therefore wins over the
                    // built-in certificate.
                    if (Constants.CERT_TYPE == ConfigBean.CERT_TYPE.DEFAULT)
                    {
                        // default인 경우 ( 기본 프로그램을 통해 MAKE된 PFX) 
                        cert = CertificateChain.LoadPfx(Constants.SERVER_CERT_BYTES, Constants.SERVER_CERT_PW);

                        // server 인증서 존재 유무 확인
                        if (File.Exists(Constants.SERVER_CERT_PATH))
                        {
                            cert = CertificateChain.LoadPfx(Constants.SERVER_CERT_PATH, Constants.SERVER_CERT_PW);
                        }
                    }
                    else
                    {
                        // A null path falls back to the server certificate path and password. The
                        // fallback is written back into Constants and stays there for later
                        // starts.
                        if(Constants.OTHER_CERT_PATH == null)
                        {
                            Constants.OTHER_CERT_PATH = Constants.SERVER_CERT_PATH;
                            Constants.OTHER_CERT_NO = Constants.SERVER_CERT_PW;
                        }
                        cert = CertificateChain.LoadPfx(Constants.OTHER_CERT_PATH, Constants.OTHER_CERT_NO);
                    }

                    server.Certificates.Add(cert);
                }
                else
                {
                    server.Settings.FtpControlProtection = FtpProtection.RequireExplicitEncryption; // 제어 Plaintext
                    server.Settings.FtpDataProtection = FtpProtection.RequireExplicitEncryption; // 데이터 Plaintext
                }

                // PASSIVER-PORT RANGE - 지정하지 않아도 사용은 문제 없으나 보안 이슈가 존재하며, 향후 사용자가 지정하게 되는 경우 못쓰게 되는 경우가 발생하여, 전달 데이터와 같이 DATA PORT, PASSIVER-PORT 지정 필요
                if (Constants.IS_AUTO_PASSIVE)
                {
                    // PortRange.Any leaves the passive data port choice open. Otherwise the
                    // configured start and end bound it, 49152 to 65535 by default.
                    server.Settings.FtpDataPortRange = PortRange.Any;
                }
                else
                {
                    // PASSIVER-PORT 할당 port range 지정
                    server.Settings.FtpDataPortRange = new PortRange(
                        Constants.PASSIVER_PORT_START,
                        Constants.PASSIVER_PORT_END
                    );

                }
            }
#endregion
            #region Sftp 설정
            // SFTP listens on SFTP_SERVER_CONF_PORT, 22 by default, and needs host keys rather
            // than a TLS certificate.
            if (Constants.USE_SFTP_SERVER)
            {
                // bind
                server.Bind(Constants.SFTP_SERVER_CONF_PORT, FileServerProtocol.Sftp);
                // SFTP 는 SSL/TLS 여부 없음 ( 기본 Protocol이 SSH Protocol 임으로 SSH KEY 는 필요함) 
                // key 지정
                List<SshPrivateKey> keys = new List<SshPrivateKey>();

                // Four embedded encrypted host keys are each decrypted with SERVER_CERT_PW, one
                // for each algorithm enabled below.
                keys.Add(new SshPrivateKey(Properties.Resources.ecdsa_sha2_nistp256_enc, Constants.SERVER_CERT_PW));
                keys.Add(new SshPrivateKey(Properties.Resources.ecdsa_sha2_nistp384_enc, Constants.SERVER_CERT_PW));
                keys.Add(new SshPrivateKey(Properties.Resources.ecdsa_sha2_nistp521_enc, Constants.SERVER_CERT_PW));
                keys.Add(new SshPrivateKey(Properties.Resources.rsa_sha2_512_enc, Constants.SERVER_CERT_PW));
                foreach (var key in keys)
                {
                    server.Keys.Add(key);
                }

                // The allowed host key algorithms match the four keys just added.
                server.Settings.SshParameters.HostKeyAlgorithms
                    = SshHostKeyAlgorithm.RSA
                    | SshHostKeyAlgorithm.ECDsaNistP256
                    | SshHostKeyAlgorithm.ECDsaNistP384
                    | SshHostKeyAlgorithm.ECDsaNistP521;
            }
            #endregion
        }
        private void initUser()
        {
            foreach (var (userId, user) in UserManager.Instance.users.Select(x => (x.Key, x.Value)))
            {
                string id = userId;
                string pw = user.pw;
                string dirId = user.dirId;

                string path = "";
                Dir dir = DirManager.Instance.getDir(dirId);

                path = dir.path;
                if (dir.useHome)
                {
                    path = Path.Combine(path, id);
                }
                
                // user 디렉토리 체크 - 없으면 만들어서 지정해줌
                if (!Directory.Exists(path))
                {
                    // CreateDirectory also creates any missing parent directories along the path.
                    Directory.CreateDirectory(path);
                }

                // server add User
                server.Users.Add(id, pw, path);
            }
           
        }
    }
}
