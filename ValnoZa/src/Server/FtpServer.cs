using ConfigUtil;
using ValnoZa;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace ValnoZa.Server
{
    internal class FtpServer
    {
        private IHost _server;
        private bool isRun = false;


        /// <summary>
        /// Blocks the calling thread until the host shuts down; the host is disposed when Run
        /// returns.
        /// </summary>
        public void start()
        {
            try
            {
                Logs.info("Run FTP Server ... ");
                _server = CreateFTPHostBuilder().Build();
                // The host stays locked until Run returns, so stop can wait for that.
                using(_server)
                lock(_server)
                {
                    isRun = true;

                    Logs.info("Run FTP Server SUCCESS ");
                    _server.Run();
                    isRun = false;
                }
            }catch(Exception e)
            {
                // Logged, then rethrown, so the caller still sees the failure.
                Logs.info("Start Fail - " + e.Message, e);
                isRun = false;
                throw;
            }
        }

        /// <summary>
        /// Options are read from Constants when the builder is created, so configuration must be
        /// loaded before this is called.
        /// </summary>
        public static IHostBuilder CreateFTPHostBuilder() {
            
            return Host.CreateDefaultBuilder().ConfigureServices(services => 
            {
                //해당코드들은 Server 예제 코드에 있던 부분들

                //로그
                services.AddLogging(lb => lb.AddSerilog(Constants.logger));

                //FTP  
                services.AddFtpServer(builder => builder.UseDotNetFileSystem()); 

                //연결된 클라이언트의 연결 상태를 지속적으로 확인하는 부분
                services.Configure<FtpServerOptions>(opt => 
                {
                    opt.Port = Constants.SERVER_CONF_PORT;
                    // A one-day check interval means idle clients are effectively never dropped
                    // for inactivity.
                    opt.ConnectionInactivityCheckInterval = TimeSpan.FromDays(1);
                });

                //FTP Active Data Port 포트 전용 기능(포트를 별도로 지정해서 클라이언트에 정보 전달) 설정 부분
                if (!Constants.IS_AUTO_DATA_PORT)
                {
                    services.Configure<PortCommandOptions>(opt => opt.DataPort = Constants.SERVER_CONF_DATA_PORT);
                }
                else
                {
                    // A null data port leaves the source port of active-mode connections to the
                    // system.
                    services.Configure<PortCommandOptions>(opt => opt.DataPort = null);
                }

                //FTP Pasv Data Socket 포트  범위 설정
                if (!Constants.IS_AUTO_PASSIVE)
                {
                    // Without this range, passive ports fall back to the library defaults.
                    services.Configure<SimplePasvOptions>(opt => { 
                        opt.PasvMinPort = Constants.PASSIVER_PORT_START; 
                        opt.PasvMaxPort = Constants.PASSIVER_PORT_END; 
                    });
                }

                //FTP SSL 설정 부분
                if (Constants.USE_SSL)
                {
#pragma warning disable CA1416 // 플랫폼 호환성 확인
                    X509Certificate2 cert = null;
                    if(Constants.CERT_TYPE == ConfigBean.CERT_TYPE.DEFAULT)
                    {
                        // The instance from the store is the default; a file at SERVER_CERT_PATH
                        // replaces it.
                        cert = Constants.SERVER_CERT;
                        //인스턴스(SERVER_CERT) 값 덮어씌우는 경우
                        if (File.Exists(Constants.SERVER_CERT_PATH)) 
                        {
                            cert = new X509Certificate2(Constants.SERVER_CERT_PATH, Constants.SERVER_CERT_PW);
                        }
                    }
                    else
                    {
                        // With no separate certificate path, the server certificate file and
                        // password are used, and Constants is overwritten so later builds see the
                        // same values.
                        if (Constants.OTHER_CERT_PATH == null)
                        {
                            Constants.OTHER_CERT_PATH = Constants.SERVER_CERT_PATH;
                            Constants.OTHER_CERT_NO = Constants.SERVER_CERT_PW;
                        }

                        
                        // Throws if the file is missing or the password is wrong; the exception
                        // escapes the builder.
                        cert = new X509Certificate2(Constants.OTHER_CERT_PATH, Constants.OTHER_CERT_NO);
                    }

                    services.Configure<AuthTlsOptions>(opt => {
                        opt.ServerCertificate = cert; //FTP SSL (서버 인증서 해시값)
                        // Explicit FTPS: clients connect in plain text and upgrade with AUTH TLS.
                        opt.ImplicitFtps = false; //FTP SSL Type (Implicit FTPS : true , Explicit FTPS(Default) : false)
                    });
                    // Replaces the default login state machine so logins wait for TLS.
                    services.AddScoped<IFtpLoginStateMachine, CustomFtpLoginStateMachine>(); //FTP SSL 클라이언트가 소유하고 있는 인증서 여부
#pragma warning restore CA1416 // 플랫폼 호환성 확인
                }
                
                //HostedFtpService 설정 부분 - 서버시작시 자동 실행부분
                services.AddHostedService<HostedFtpService>();

                //MembershipProvider 설정 부분 - 만들어진 어카운트 정보
                services.AddSingleton<IMembershipProvider, FtpUserMembershipProvider>();

                //IUnixFileSystem 클래스 설정 (FTP NO_CONNECTION 5(폴더 없음, 폴더 찾을 수 없음) 문제 처리 시 수정본)
                services.AddSingleton<FubarDev.FtpServer.FileSystem.IFileSystemClassFactory, FtpFileSystemProvider>();

            });
        }

        /// <summary>
        /// Only while start is running, asks the host to stop and waits until Run has returned;
        /// disposal always happens.
        /// </summary>
        public void stop()
        {
            if (_server != null)
            {
                try
                {
                    if(isRun)
                    {
                        _server.Services.GetRequiredService<IHostApplicationLifetime>().StopApplication();
                        lock (_server) { }
                    }
                }
                finally
                {
                    _server.Dispose();
                    Logs.info("Server Stop");
                }
            }
        }

    }
}
