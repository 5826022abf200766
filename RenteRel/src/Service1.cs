using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace RenteRel
{
    /// <summary>
    /// The service the app controls: it runs the FTP/SFTP server program while it runs.
    /// </summary>
    public class Service1 : ServiceBase
    {
        private Process? serverProcess;

        public Service1()
        {
            ServiceName = "RenteRel";
        }

        protected override void OnStart(string[] args)
        {
            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.FTP_SERVER_EXE);
            try
            {
                serverProcess = Constants.processStartUser ? startAsLoginUser(exePath) : Process.Start(new ProcessStartInfo(exePath)
                {
                    UseShellExecute = false,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                });
                if (serverProcess != null) Logs.info("Server Start : " + exePath + " (pid " + serverProcess.Id + ")");
            }
            catch (Exception e)
            {
                Logs.error("Server Start Fail - " + e.Message, e);
            }
        }

        protected override void OnStop()
        {
            try
            {
                if (serverProcess != null && !serverProcess.HasExited)
                {
                    serverProcess.Kill();
                    serverProcess.WaitForExit(10000);
                }
                Logs.info("Server Stop");
            }
            catch (Exception e)
            {
                Logs.error("Server Stop Fail - " + e.Message, e);
            }
            finally
            {
                serverProcess?.Dispose();
                serverProcess = null;
            }
        }

        /// <summary>
        /// Starts the program with the token of the user logged in at the console. Returns null, logged, when that fails.
        /// </summary>
        private Process? startAsLoginUser(string exePath)
        {
            IntPtr token = IntPtr.Zero;
            try
            {
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out token)) throw new Win32Exception(Marshal.GetLastWin32Error());
                var si = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                if (!CreateProcessAsUser(token, exePath, null, IntPtr.Zero, IntPtr.Zero, false, CREATE_NO_WINDOW, IntPtr.Zero,
                        Path.GetDirectoryName(exePath), ref si, out PROCESS_INFORMATION pi))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);
                return Process.GetProcessById(pi.dwProcessId);
            }
            catch (Exception e)
            {
                Logs.error("Server Start As Login User Fail - " + e.Message, e);
                return null;
            }
            finally
            {
                if (token != IntPtr.Zero) CloseHandle(token);
            }
        }

        private const uint CREATE_NO_WINDOW = 0x08000000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string? commandLine, IntPtr processAttributes,
            IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string? currentDirectory,
            ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
