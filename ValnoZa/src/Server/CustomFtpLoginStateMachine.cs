/*
 * Wraps the library's login state machine so that USER is refused with reply 504 until an
 * authentication mechanism has been selected. Every other command, and USER after a mechanism is
 * chosen, goes to the base handler.
 */
using FubarDev.FtpServer;
using FubarDev.FtpServer.BackgroundTransfer;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace ValnoZa.Server
{
    //필수는 아님
    //서버의 인증서 사용을위해 처리한 로직
    internal class CustomFtpLoginStateMachine : FtpLoginStateMachine
    {
        public CustomFtpLoginStateMachine(IFtpConnection connection, IFtpHostSelector hostSelector) : base(connection, hostSelector)
        {

        }

        protected override async Task<IFtpResponse> ExecuteCommandAsync(FtpCommand ftpCommand, CancellationToken cancellationToken = default)
        {
            // Trimming and upper-casing the name means " user " also matches.
            if(ftpCommand.Name.Trim().ToUpperInvariant() == "USER" && SelectedAuthenticationMechanism == null)
            {
                return new FtpResponse(504, T("Unsupported security mechanism"));
            }

            return await base.ExecuteCommandAsync(ftpCommand, cancellationToken);
        }
    }
}
