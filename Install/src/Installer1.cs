/*
 * Manages the install lifecycle of a Windows app that ships an FTP server, a WebDAV server and a
 * Windows service, all resolved relative to the folder holding this assembly. RunInstaller(true)
 * lets installation tools find this class, and they call OnBeforeInstall, OnAfterInstall and
 * OnBeforeUninstall. Before install, it kills the product's processes, deletes the two daemon
 * executables and unregisters the existing service. After install, it creates Start Menu
 * shortcuts, replaces netsh firewall rules for both servers and starts the app, with elevation if
 * needed. Before uninstall, it removes those rules, kills the processes, and deletes the shortcuts
 * folder and daemon files.
 */
using IWshRuntimeLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;

namespace Install
{
    [RunInstaller(true)]
    public partial class Installer1 : Installer
    {
        //설치 후 같이 실행될 프로그램 이름 
        private const string ftpProductName = "BF FTP Server";
        private const string webDavProductName = "BF WebDav Server";
        /// <summary>
        /// Also names the Start Menu subfolder that CreateShortCut fills and OnBeforeUninstall
        /// deletes with everything in it.
        /// </summary>
        private const string appName = "Bluefield Scan Receiver";
        private const string exeFileApp = "BFScanReceiverApp.exe";
        private const string exeFileFTPServer = "BFFtpServer.exe";
        private const string exeFileFTPServerDaemon = "BFFtpServerDaemon.exe";
        private const string exeFileWebDavServer = "BFWebDavServer.exe";
        private const string exeFileWebDavServerDaemon = "BFWebDavServerDaemon.exe";
        private const string exeFileSYTEBEXScanSvc = "BFScanReceiverSvc.exe";
        private const string exeFileUninstall = "Uninstall.exe";
        private const string lnkFileApp = "BFScanReceiverApp.lnk";
        private const string lnkFileUninstall = "Uninstall.lnk";
        private const string icoFileApp = "scanner.ico";
        private const string icoFileUninstall = "scanner_delete.ico";
        private const string descriptionApp = "Bluefield Scan Receiver 설정";
        private const string descriptionUninstall = "Bluefield Scan Receiver 제거";
        private const string conf = "BFScanConfig.conf";

        /// <summary>
        /// Compared with ServiceController.ServiceName, so this must be the service's registered
        /// key name, not its display name.
        /// </summary>
        private const string serviceName = "BFScanReceiverSvc";

        /// <summary>
        /// 생성자
        /// </summary>
        public Installer1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 설치전 실행계층
        ///  - 제거 대상 프로그램을 미리 신호전송한다.
        /// </summary>
        /// <param name="savedState"></param>
        protected override void OnBeforeInstall(IDictionary savedState)
        {
            // GetProcessesByName matches names without ".exe", hence the extension is stripped;
            // killing first releases file locks before files are replaced.
            killProcessByName(Path.GetFileNameWithoutExtension(exeFileApp));
            killProcessByName(Path.GetFileNameWithoutExtension(exeFileFTPServer));
            killProcessByName(Path.GetFileNameWithoutExtension(exeFileFTPServerDaemon));
            killProcessByName(Path.GetFileNameWithoutExtension(exeFileWebDavServer));
            killProcessByName(Path.GetFileNameWithoutExtension(exeFileWebDavServerDaemon));
            // The installer assembly's own folder is treated as the install directory; every later
            // path is combined with it.
            string currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // These deletes sit outside any try, so a failure here propagates out of
            // OnBeforeInstall; the kills above aim to keep the files unlocked.
            if (File.Exists(Path.Combine(currentDirectory, exeFileFTPServerDaemon)))
            {
                File.Delete(Path.Combine(currentDirectory, exeFileFTPServerDaemon));
            }
            if (File.Exists(Path.Combine(currentDirectory, exeFileWebDavServerDaemon)))
            {
                File.Delete(Path.Combine(currentDirectory, exeFileWebDavServerDaemon));
            }

            try
            {
                // Any error, from the lookup or from the unregister, is swallowed, so a leftover
                // or missing service never blocks the install.
                if (isInstalledService(serviceName))
                {
                    ServiceInstaller svcInstaller = new ServiceInstaller();
                    InstallContext context = new InstallContext();
                    svcInstaller.Context = context;
                    svcInstaller.ServiceName = serviceName;
                    // A fresh InstallContext and a null saved state are enough for
                    // ServiceInstaller to remove the service by name.
                    svcInstaller.Uninstall(null);
                }
            }
            catch (Exception)
            {
            }

            // The base call comes last, so BeforeInstall handlers run only after the cleanup
            // above.
            base.OnBeforeInstall(savedState);
        }

        /// <summary>
        /// Scans every installed service with an exact, case-sensitive name comparison; returns
        /// false if enumeration throws.
        /// </summary>
        private bool isInstalledService(string serviceName)
        {
            try
            {
                foreach (ServiceController item in ServiceController.GetServices())
                {
                    if (item.ServiceName == serviceName)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// 설치 후 계층
        ///  - 현재 설치된 디렉토리를 기준으로해 시작메뉴에 바로가기 링크를 생성한다. ※ 관리자권한(UAC) 설정 확인 필요
        /// </summary>
        /// <param name="savedState"></param>
        protected override void OnAfterInstall(IDictionary savedState)
        {
            // Everything after the base call is wrapped in a try-catch that ignores errors, so a
            // shortcut, firewall or launch failure never fails the install.
            base.OnAfterInstall(savedState);
            try
            {
                string currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                Thread.Sleep(1000);

                // Return values are ignored; a failed shortcut leaves the rest of this method
                // running.
                CreateShortCut(currentDirectory, lnkFileApp, exeFileApp, icoFileApp, descriptionApp);
                CreateShortCut(currentDirectory, lnkFileUninstall, exeFileUninstall, icoFileUninstall, descriptionUninstall);

                string ftpServerFullPath = Path.Combine(currentDirectory, exeFileFTPServer);
                // For about 2000 ms, the loop reruns the netsh delete, each call waiting for netsh
                // to exit. Ticks are 100 ns units, converted through TimeSpan to milliseconds. For
                // example, if one netsh run takes 300 ms, about seven deletes run before the
                // break.
                long currTicks = DateTime.Now.Ticks;
                while (true)
                {
                    double elapsedTicks = DateTime.Now.Ticks - currTicks;
                    double elapsedSpan = new TimeSpan(Convert.ToInt64(elapsedTicks)).TotalMilliseconds;

                    if (elapsedSpan > 2000)
                        break;

                    SetFirewall(ftpServerFullPath, ftpProductName, false); //방화벽 등록 전에 기존 설정을 먼저 제거
                }
                // A single add follows the deletes, leaving exactly one rule for this program.
                SetFirewall(ftpServerFullPath, ftpProductName, true);

                string webDavServerFullPath = Path.Combine(currentDirectory, exeFileWebDavServer);
                currTicks = DateTime.Now.Ticks;
                while (true)
                {
                    double elapsedTicks = DateTime.Now.Ticks - currTicks;
                    double elapsedSpan = new TimeSpan(Convert.ToInt64(elapsedTicks)).TotalMilliseconds;

                    if (elapsedSpan > 2000)
                        break;

                    SetFirewall(webDavServerFullPath, webDavProductName, false); //방화벽 등록 전에 기존 설정을 먼저 제거
                }
                SetFirewall(webDavServerFullPath, webDavProductName, true);

                // Makes the install folder the process's current directory, which the elevated
                // start below passes as WorkingDirectory.
                Directory.SetCurrentDirectory(currentDirectory);
                // The app is started only when no process with its name exists yet.
                if (!isRunedProcess(Path.GetFileNameWithoutExtension(exeFileApp)))
                {
                    var fullPath = Path.Combine(currentDirectory, exeFileApp);
                    // Without admin rights, shell execute with the "runas" verb asks UAC for
                    // elevation. If the user declines, Process.Start throws, and the outer catch
                    // ignores it.
                    if (!IsAdministrator())
                    {
                        Process.Start(new ProcessStartInfo()
                        {
                            UseShellExecute = true,
                            FileName = fullPath,
                            WorkingDirectory = Environment.CurrentDirectory,
                            Verb = "runas"
                        });
                    }
                    else
                    {
                        // Already elevated, so a plain start inherits the installer's rights.
                        Process.Start(fullPath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// True when at least one running process has this name.
        /// </summary>
        private bool isRunedProcess(string pName)
        {
            Process[] procs = Process.GetProcessesByName(pName);

            if (procs == null || procs.Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 제거 전 계층
        ///  - 시작메뉴에 있는 바로가기 링크를 제거한다.
        /// </summary>
        /// <param name="savedState"></param>
        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            // Uses the same paths and names as OnAfterInstall, so the netsh delete matches the
            // rules added there.
            string currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string ftpServerFullPath = Path.Combine(currentDirectory, exeFileFTPServer);
            string webDavServerFullPath = Path.Combine(currentDirectory, exeFileWebDavServer);
            SetFirewall(ftpServerFullPath, ftpProductName, false);
            SetFirewall(webDavServerFullPath, webDavProductName, false);

            // Processes are killed before any file or folder removal, so nothing is locked.
            killProcessByName(Path.GetFileNameWithoutExtension(exeFileApp));
            killProcessByName(Path.GetFileNameWithoutExtension(exeFileFTPServer));
            killProcessByName(Path.GetFileNameWithoutExtension(exeFileFTPServerDaemon));
            killProcessByName(Path.GetFileNameWithoutExtension(exeFileWebDavServer));
            killProcessByName(Path.GetFileNameWithoutExtension(exeFileWebDavServerDaemon));

            // SpecialFolder.StartMenu is the current user's Start Menu, the same place
            // CreateShortCut wrote to.
            string startMenu = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            startMenu = Path.Combine(startMenu, appName);
            if (Directory.Exists(startMenu))
            {
                Directory.Delete(startMenu, true);
            }

            // Unlike in OnBeforeInstall's service step, there is no try here, so a delete failure
            // leaves this method with an exception.
            if (File.Exists(Path.Combine(currentDirectory, exeFileFTPServerDaemon)))
            {
                File.Delete(Path.Combine(currentDirectory, exeFileFTPServerDaemon));
            }
            if (File.Exists(Path.Combine(currentDirectory, exeFileWebDavServerDaemon)))
            {
                File.Delete(Path.Combine(currentDirectory, exeFileWebDavServerDaemon));
            }

            // The base call comes last, so BeforeUninstall handlers run after cleanup.
            base.OnBeforeUninstall(savedState);
        }

        /// <summary>
        /// 코드 자동 서명
        /// </summary>
        /// <param name="rootPath">현재 프로그램이 설치된 기준 디렉토리</param>
        /// <param name="appName">자동 서명을 수행할 대상 Exe 파일 명칭</param>
        /// <returns></returns>
        public bool SetCodeSign(string rootPath, string appName)
        {
            // Runs signtool.exe from the CodeSign subfolder, with cert.pfx in that folder and a
            // timestamp server, on rootPath\appName. It returns false only if starting or waiting
            // throws, not when signtool exits with an error.
            string codeSignFullPath = Path.Combine(rootPath, "CodeSign");
            string appFullPath = Path.Combine(rootPath, appName);
            string signToolFullPath = Path.Combine(codeSignFullPath, "signtool.exe");

            string cmdline = string.Format("sign /f \"{0}\\cert.pfx\" /p \"{1}\" /t \"{2}\" \"{3}\"", codeSignFullPath, "<PFX_PASSWORD>", "http://timestamp.comodoca.com/authenticode", appFullPath);

            try
            {
                var p = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    FileName = signToolFullPath,
                    Arguments = cmdline,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    Verb = "runas",

                };

                using (var process = new Process
                {
                    EnableRaisingEvents = false,
                    StartInfo = p
                })
                {
                    process.StartInfo.Verb = "runas";
                    process.Start();
                    process.WaitForExit();
                    process.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 바로가기 링크 생성(※ 관리자권한(UAC) 설정 확인 필요)
        /// </summary>
        /// <param name="rootPath">현재 프로그램이 설치된 기준 디렉토리</param>
        /// <param name="lnkName">바로가기 링크 명칭</param>
        /// <param name="exeFile">실행 명령어</param>
        /// <param name="icoFile">보여지는 아이콘</param>
        /// <param name="description">설명문</param>
        /// <returns></returns>
        public bool CreateShortCut(string rootPath, string lnkName, string exeFile, string icoFile, string description)
        {
            // Creating the folder happens outside the try, so a failure there throws instead of
            // returning false.
            var startMenu = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            startMenu = Path.Combine(startMenu, appName);
            if (!Directory.Exists(startMenu))
            {
                Directory.CreateDirectory(startMenu);
            }
            try
            {
                // WSH's CreateShortcut only builds the link in memory. Save writes the .lnk and
                // overwrites one of the same name.
                WshShell wshShell = new WshShellClass();
                IWshShortcut iwShort = (IWshShortcut)wshShell.CreateShortcut(Path.Combine(startMenu, lnkName));

                iwShort.TargetPath = Path.Combine(rootPath, exeFile);
                iwShort.IconLocation = Path.Combine(rootPath, icoFile);
                iwShort.Description = description;
                iwShort.Save();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 윈도우 방화벽 설정
        /// </summary>
        /// <param name="fullpath">방화벽 예외 등록할 FullPath</param>
        /// <param name="name">FullPath URL과 결합될 이름(=설명문)</param>
        /// <param name="enable">등록 옵션(true:등록, false:제거)</param>
        /// <returns></returns>
        public bool SetFirewall(string fullpath, string name, bool enable)
        {
            // Picks a netsh command template in which {0} is the program path and {1} the rule
            // name. With enable=true on Windows 6.0 or later, for example, the result is:
            // advfirewall firewall add rule name="N" dir=in action=allow program="P" enable=yes.
            string strAddCmdLine = string.Empty;
            string strAddCmdLine2 = string.Empty;
            if (enable)
            {
                strAddCmdLine =
        "firewall add allowedprogram \"{0}\" \"{1}\" ENABLE";
                strAddCmdLine2 =
         "advfirewall firewall add rule name=\"{1}\" dir=in action=allow program=\"{0}\" enable=yes";
            }
            else
            {
                // The older delete syntax keys only on the program path, so the name is not used
                // there.
                strAddCmdLine =
        "firewall delete allowedprogram \"{0}\"";
                strAddCmdLine2 =
          "advfirewall firewall delete rule name=\"{1}\" program=\"{0}\"";
            }
            try
            {
                // A major OS version below 6 falls back to the older "firewall" context, and 6 or
                // above uses "advfirewall".
                string _cmdstr = strAddCmdLine;
                //윈도우OS버젼이 Windows Vista 이상일경우를 체크
                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    _cmdstr = strAddCmdLine2;
                }

                string cmdline = string.Format(_cmdstr, fullpath, name);
                var p = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    FileName = "netsh.exe",
                    Arguments = cmdline,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };

                using (var process = new Process
                {
                    EnableRaisingEvents = false,
                    StartInfo = p
                })
                {
                    // The result is true whenever netsh ran, whatever its exit code; false means
                    // only that starting or waiting threw.
                    process.Start();
                    process.WaitForExit();
                    process.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 프로세스 찾아 강제 종료
        /// </summary>
        /// <param name="pName">강제 종료할 프로세스 명칭</param>
        private void killProcessByName(string pName)
        {
            // Does nothing when no process has this name.
            Process[] procs = Process.GetProcessesByName(pName);

            if (procs == null || procs.Length == 0)
            {
                return;
            }

            // Each Kill is in its own try, so a process that has already exited or cannot be
            // opened does not stop the rest. Each kill waits for the process to end, so its file is
            // no longer locked afterwards.
            foreach (Process p in procs)
            {
                try
                {
                    p.Kill();
                    p.WaitForExit();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 관리자 권한 여부를 확인한다.
        /// </summary>
        /// <returns></returns>
        public bool IsAdministrator()
        {
            // Under UAC, an unelevated token from an admin account does not pass
            // IsInRole(Administrator), so this reports only effective elevation.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity == null)
            {
                return false;
            }
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
