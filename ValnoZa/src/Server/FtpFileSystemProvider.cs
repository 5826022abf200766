/*
 * Builds each session's file system with its root taken from the logged-in user's account. The
 * user's record names a directory entry, and that entry's path becomes the root, with the username
 * appended when useHome is set. If the username, user or directory entry is not found, the default
 * path from Constants stays the root. The root is created when missing, so a session does not
 * start in a folder that does not exist.
 */
using ConfigUtil;
using ValnoZa;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ValnoZa.Server
{
    //SetUserPath
    public class FtpFileSystemProvider : IFileSystemClassFactory
    {
        public Task<IUnixFileSystem> Create(IAccountInformation accountInformation)
        {
            // This fallback root is used whenever any lookup below yields null.
            string mRootPath = Constants.DEFAULT_DIR_PATH;
            DotNetFileSystem result = null;
            try
            {
                string mUsername = accountInformation.FtpUser.Identity.Name;
                User dbUser = null;
                if(mUsername != null)
                {
                    dbUser = UserManager.Instance.getUser(mUsername);
                    if(dbUser != null)
                    {
                        string dirId = dbUser.dirId;
                        Dir dir = DirManager.Instance.getDir(dirId);
                        if(dir != null)
                        {
                            mRootPath = dir.path;
                            if (dir.useHome)
                            {
                                // For example, path /data with useHome set and user u1 gives
                                // /data/u1.
                                mRootPath = Path.Combine(mRootPath, mUsername);
                            }
                        }

                    }
                }

                if (!Directory.Exists(mRootPath))
                {
                    Directory.CreateDirectory(mRootPath);
                }
                result = new DotNetFileSystem(mRootPath, false);

            }catch(Exception e)
            {
                // Any failure is logged and rethrown, so the session gets no null file system.
                Logs.error(e.Message, e);
                throw;
            }

            return Task.FromResult((IUnixFileSystem)result);
        }
    }
}
