/*
 * Checks FTP logins against UserManager. On success it returns an authenticated principal whose
 * Name claim is the username, and otherwise it reports an invalid login. FtpFileSystemProvider
 * reads that claim through Identity.Name to pick the root directory.
 */
using ConfigUtil;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ValnoZa.Server
{
    //유저 계정 관리 처리 프로그램
    internal class FtpUserMembershipProvider : IMembershipProvider
    {
        public Task<MemberValidationResult> ValidateUserAsync(string username, string password)
        {

             // Any non-null result from login counts as success, and the returned value is not
             // used further.
             if (UserManager.Instance.login(username, password) != null)
             {

                 // The principal gets two roles, the username itself and the fixed role "user",
                 // under the authentication type "custom".
                 ClaimsPrincipal principal = new ClaimsPrincipal(
                                 new ClaimsIdentity(
                                     new Claim[]
                                 {
                                     new Claim(ClaimTypes.Name, username), //name
                                         new Claim(ClaimTypes.Role, username),
                                         new Claim(ClaimTypes.Role, "user") //Role
                                 },
                                     "custom"
                                 )
                             );

                 return Task.FromResult(new MemberValidationResult(
                           MemberValidationStatus.AuthenticatedUser, principal)
                           );
             }
          

            return Task.FromResult(new MemberValidationResult(
                MemberValidationStatus.InvalidLogin));
        }
    }
}
