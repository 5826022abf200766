using FubarDev.FtpServer;
using Microsoft.Extensions.Hosting;
using System.Threading;
using System.Threading.Tasks;

namespace ValnoZa.Server
{
    //서버 시작시 자동으로 실행되도록 처리한 프로그램
    internal class HostedFtpService : IHostedService
    {
        /// <summary>
        /// Lifetime is tied to the generic host: the host calls StartAsync on Run and StopAsync on
        /// shutdown.
        /// </summary>
        private readonly IFtpServerHost _ftpServerHost;

        //서버 Core 실행
        public HostedFtpService(IFtpServerHost ftpServerHost)
        {
            _ftpServerHost = ftpServerHost;
        }

		//서버 시작 함수부분
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Forwards directly to the FTP core, so cancellation and errors come from the library.
            return _ftpServerHost.StartAsync(cancellationToken);
        }

		//서버 종료 함수부분
        public Task StopAsync(CancellationToken cancellationToken)
        {
            return _ftpServerHost.StopAsync(cancellationToken);
        }
    }
}
