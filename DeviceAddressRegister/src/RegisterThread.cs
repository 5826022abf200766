/*
 * Automates adding one address-book entry to a printer's web admin pages through a headless
 * browser. SetDriver installs a matching driver and opens Chrome, falling back to Edge, and must
 * run before Run, which uses _driver directly. Run parses an INI-style settings file into a
 * dictionary, logs in with one of four login forms chosen by page title, and removes an existing
 * entry with the same name. It then fills the new-entry form for the configured scan type. Run
 * always ends in Exit through its finally block, and failures in SetDriver and ParseFile also call
 * Exit, which quits the browser and ends the application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ConfigUtil;
using DeviceAddressRegister.Helpers;
using Microsoft.Win32;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Edge;
using WebDriverManager;
using WebDriverManager.Helpers;
using WebDriverManager.DriverConfigs.Impl;
using Architecture = WebDriverManager.Helpers.Architecture;

namespace DeviceAddressRegister;

internal class RegisterThread
{
    private readonly LogManager Log = new();
    /// <summary>
    /// Stays null until SetDriver succeeds; Exit expects this and catches the
    /// NullReferenceException that quitting a null driver raises.
    /// </summary>
    public IWebDriver _driver = null;

    /// <summary>
    /// The inner try attempts Chrome, and any exception there, whether from driver download or
    /// browser launch, moves on to the Edge setup. The outer catch runs only if the Edge attempt
    /// also throws, so the exception it classifies comes from Edge. It shows a warning or error,
    /// then ends the process through Exit.
    /// </summary>
    public void SetDriver()
    {
        try
        {
            try
            {
                // MatchingBrowser resolves the driver version that fits the installed browser, and
                // Architecture.Auto picks the bitness of the running system, so no driver has to
                // be shipped with the program.
                new DriverManager().SetUpDriver(new ChromeConfig(), VersionResolveStrategy.MatchingBrowser, Architecture.Auto);
                Log.Log("[INFO] Chrome 드라이버를 설치했습니다.");
                var options = new ChromeOptions();
                // The direct proxy and bypass-all arguments keep requests to the printer off any
                // system proxy. Certificate errors are ignored, so pages with certificates the
                // browser rejects still load, and headless=new runs without a visible window.
                options.AddArguments("--proxy-server='direct://'");
                options.AddArguments("--proxy-bypass-list=*");
                options.AddArguments("--disable-extensions");
                options.AddArguments("--start-maximized");
                options.AddArguments("--disable-gpu");
                options.AddArguments("--disable-dev-shm-usage");
                options.AddArguments("--no-sandbox");
                options.AddArguments("--ignore-certificate-errors");
                options.AddArguments("--headless=new");
                // Eager lets navigation return once the DOM is ready, without waiting for images
                // and other subresources.
                options.PageLoadStrategy = PageLoadStrategy.Eager;
                var service = ChromeDriverService.CreateDefaultService();
                // Keeps the driver's console window from appearing beside the form.
                service.HideCommandPromptWindow = true;
                _driver = new ChromeDriver(service, options);
            }
            catch
            {
                // Same setup as Chrome, using the Edge driver and options types.
                new DriverManager().SetUpDriver(new EdgeConfig(), VersionResolveStrategy.MatchingBrowser, Architecture.Auto);
                Log.Log("[INFO] Edge 드라이버를 설치했습니다.");

                var option = new EdgeOptions();
                option.AddArguments("--disable-extensions");
                option.AddArguments("--proxy-server='direct://'");
                option.AddArguments("--proxy-bypass-list=*");
                option.AddArguments("--start-maximized");
                option.AddArguments("--disable-gpu");
                option.AddArguments("--disable-extensions");
                option.AddArguments("--disable-dev-shm-usage");
                option.AddArguments("--no-sandbox");
                option.AddArguments("--ignore-certificate-errors");
                option.AddArguments("--headless=new");
                option.PageLoadStrategy = PageLoadStrategy.Eager;
                var service = EdgeDriverService.CreateDefaultService();
                service.HideCommandPromptWindow = true;
                _driver = new EdgeDriver(service, option);
            }
        }

        catch (Exception ex)
        {
            // The marquee is stopped before the modal message box, so it does not keep animating
            // while the user reads the warning.
            StopLoading();

            if (ex is WebDriverException)
            {
                Log.Log("[WARNING] WebDriverException 드라이버 할당 중 문제가 생긴 경우입니다.\n" +
                        $"메세지: {ex.Message}" + $"\n[자세한 메세지]\n{ex.StackTrace}");
                Warning("브라우저를 확인해주세요.");
            }
            else if (ex is System.Net.WebException)
            {
                Log.Log($"[WARNING] 인터넷 연결 응답을 받지 못한 경우입니다.\n{ex.Message}" +
                        $"\n[자세한 메세지]\n{ex.StackTrace}");
                Warning("인터넷을 확인해주세요.");
            }
            else if (ex.Message.Contains("Not able to get chrome version or not installed"))
            {
                Log.Log($"[WARNING] 접근 가능한 브라우저가 없는 경우입니다.\n" +
                        $"메세지: {ex.Message}" + $"\n[자세한 메세지]\n{ex.StackTrace}");
                Warning("브라우저를 확인해주세요.");
            }
            else
            {
                Log.Log($"[ERROR] 예상하지 못한 오류입니다.\n{ex.Message}\n[자세한 메세지]\n{ex.StackTrace}");
                Error("알 수 없는 오류가 발생했습니다.\n" + ex.Message);
            }

            // Every setup failure ends here after its message box, which quits the driver and
            // closes the application.
            Exit();
        }
    }

    /// <summary>
    ///     TextFile을 파싱하는 함수입니다. 파일의 Encoding을 확인한 후
    ///     파일의 타입에 따라 IP 주소를 파싱하셔 UserIp 엔트리에 저장합니다.
    /// </summary>
    /// <param name="textFilePath">Text 파일 경로</param>
    /// <returns>
    ///     Text 파일의 내용을 Dictionary로 반환합니다.<br />
    ///     Key에는 PrintIP, AdminId, AdminPw, UserIp 등이 들어있으며<br />
    ///     Value에는 원래 Text 파일의 값들이 들어있습니다.<br />
    /// </returns>
    private Dictionary<string, string> ParseFile(string textFilePath)
    {
        // Values are added with Add, so each key is present at most once; UserIp is added later by
        // the switch from the other values.
        var _dic = new Dictionary<string, string>();

        try
        {
            // One stream serves both encoding detection and reading. The value DetectFileEncoding
            // returns goes to Encoding.GetEncoding, so it must be a code page or name that
            // GetEncoding accepts.
            var fs = File.OpenRead(textFilePath);
            var encode = BrowserVersionHelper.DetectFileEncoding(fs);
            Log.Log($"[INFO] 파일 인코딩: {System.Text.Encoding.GetEncoding(encode)}");
            using (var sr = new StreamReader(fs, System.Text.Encoding.GetEncoding(encode)))
            {
                var iniFile = new IniFile();
                iniFile.Load(sr, throwOnMissing: false);
                // Section and key names must match the file. PASSWORD and USERPW are stored
                // exactly as read and are passed through CryptUtil.AES_decrypt only when Run types
                // them into the page.
                _dic.Add("PrintIP", iniFile["PRINTER_INFO"]["PRINTERIP"].ToString());
                _dic.Add("AdminId", iniFile["PRINTER_INFO"]["USERNAME"].ToString());
                _dic.Add("AdminPw", iniFile["PRINTER_INFO"]["PASSWORD"].ToString());
                _dic.Add("isSSL", iniFile["ADDRESS_INFO"]["SSL"].ToString());
                _dic.Add("FileScanType", iniFile["ADDRESS_INFO"]["SCANTYPE"].ToString());
                _dic.Add("Email", iniFile["ADDRESS_INFO"]["EMAIL"].ToString());
                _dic.Add("Name", iniFile["ADDRESS_INFO"]["NAME"].ToString());
                _dic.Add("HostIP", iniFile["ADDRESS_INFO"]["HOSTIP"].ToString());
                _dic.Add("UserId", iniFile["ADDRESS_INFO"]["USERID"].ToString());
                _dic.Add("UserPw", iniFile["ADDRESS_INFO"]["USERPW"].ToString());
                _dic.Add("Path", iniFile["ADDRESS_INFO"]["PATH"].ToString());
            }

            switch (_dic["FileScanType"])
            {
                //Email
                case "1":
                    _dic.Add("UserIp", _dic["Email"]);
                    break;
                //SMB
                case "2":
                    _dic.Add("UserIp", _dic["HostIP"]);
                    break;
                //FTP
                case "3":
                    _dic.Add("UserIp", (_dic["isSSL"] == "true") ? "ftps://" + _dic["HostIP"] : "ftp://" + _dic["HostIP"]);
                    break;
                //WebDav
                case "4":
                    _dic.Add("UserIp", _dic["isSSL"] == "true" ? "https://" + _dic["HostIP"] : "http://" + _dic["HostIP"]);
                    break;
            }

            if (fs != null) fs.Close();
            Log.Log("[INFO] 파일 로드 완료");
        }
        catch (Exception ex)
        {
            // FileNotFoundException gets its own message; any other exception gets the generic
            // one.
            if (ex is FileNotFoundException)
            {
                Error("파일을 찾을 수 없습니다.");
                Log.Log($"[ERROR] 메세지: {ex.Message}" + "\n지정된 경로에 파일이 없는 경우 입니다.");
            }
            else
            {
                Error("알 수 없는 오류가 발생했습니다.");
                Log.Log($"[ERROR] 예상하지 못한 오류입니다. \n" +
                        $" 메세지: {ex.Message}" +
                        $" \n" +
                        $" [자세한 메세지]\n{ex.StackTrace}");
            }

            // Called after the message box, so the user sees the error before the browser and
            // application close.
            Exit();
        }

        return _dic;
    }

    /// <summary>
    /// Because this method is async void, callers cannot await it or catch its exceptions.
    /// ParseFile runs on the caller's thread and the browser steps run on a thread-pool thread.
    /// SetDriver must have assigned _driver first.
    /// </summary>
    public async void Run(string textFilePath)
    {
        var _dic = ParseFile(textFilePath);
        var encoding = System.Text.Encoding.UTF8;

        await Task.Run(() =>
        {
            // With the 20-second implicit wait, each FindElement below keeps polling for up to 20
            // seconds before throwing NoSuchElementException. A selector that no longer matches
            // therefore shows up after a delay as the admin-account-or-network warning.
            try
            {
                //プリンター接続
                _driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(20);
                // The title of this first page decides which login form follows; each branch types
                // the admin ID and the decrypted admin password into that form's fields and clicks
                // its submit control.
                _driver.Navigate().GoToUrl($"http://{_dic["PrintIP"]}");
                //RICを使用する機種と、HTMLで動く機種で場合分けが必要
                if (_driver.Title.Contains("IC카드인증") ||
                    _driver.Title.Contains("IC Card"))
                {
                    Log.Log("[INFO] 솔루션 포함 기종");
                    _driver.FindElement(By.Name("userID")).SendKeys(_dic["AdminId"]);
                    _driver.FindElement(By.Name("password")).SendKeys(CryptUtil.AES_decrypt(_dic["AdminPw"]));
                    _driver.FindElement(By.Id("login")).Click();
                }
                else if (_driver.Title.Contains("Default Authentication"))
                {
                    Log.Log("[INFO] 2세대 솔루션 미포함 기종");
                    _driver.FindElement(By.Name("deptid")).SendKeys(_dic["AdminId"]);
                    _driver.FindElement(By.Name("password")).SendKeys(CryptUtil.AES_decrypt(_dic["AdminPw"]));
                    _driver.FindElement(By.XPath("//*[@id=\"loginContents\"]/div[2]/fieldset/input"))
                        .Click();
                }
                else if (_driver.Title.Contains("DepartmentID"))
                {
                    Log.Log("[INFO] 부문 ID 기종");
                    _driver.FindElement(By.Name("deptid")).SendKeys(_dic["AdminId"]);
                    _driver.FindElement(By.Name("password")).SendKeys(CryptUtil.AES_decrypt(_dic["AdminPw"]));
                    _driver.FindElement(By.XPath("//*[@id=\"loginContents\"]/div[3]/fieldset/input[1]"))
                        .Click();
                }
                else
                {
                    // Any title not matched above is treated as this form, so an unknown page
                    // shows up as NoSuchElementException once the implicit wait runs out.
                    Log.Log("[INFO] 솔루션 미포함 기종");
                    _driver.FindElement(By.XPath("//*[@id='USERNAME']")).SendKeys(_dic["AdminId"]);
                    _driver.FindElement(By.XPath("//*[@id='PASSWORD_T']"))
                        .SendKeys(CryptUtil.AES_decrypt(_dic["AdminPw"]));
                    _driver.FindElement(By.XPath("//*[@id='loginContents']/div[3]/fieldset/button")).Click();
                }

                // Success is logged without checking the resulting page; a rejected login surfaces
                // later, when the address-book link cannot be found.
                Log.Log($"[INFO] 기종 정보: [{_driver.Title}]");
                Log.Log("[INFO] 로그인 성공");
                // Reloading the root page after login brings back the navigation bar whose
                // address-book link is clicked next.
                _driver.Navigate().GoToUrl($"http://{_dic["PrintIP"]}");
                //アドレス帳リターンボタン押下
                _driver.FindElement(By.XPath("//*[@id=\"navGeneral\"]/ul/li[3]/a/span")).Click();
                try
                {
                    // The row 52 link of the first list layout is tried first. If it is missing,
                    // the catch treats the page as the second-generation layout and clicks the row
                    // 1 link instead. If that also fails, the exception goes to the outer handler.
                    _driver.FindElement(
                        By.XPath(
                            "//*[@id=\"subAddressBookList\"]/div/div[2]/table/tbody/tr[52]/td[1]/a[2]"
                        )).Click();
                }
                catch
                {
                    Log.Log("[INFO] 2세대 기종");
                    encoding = System.Text.Encoding.GetEncoding("ks_c_5601");
                    _driver.FindElement(
                        By.XPath(
                            "//*[@id=\"subAddressBookList\"]/div/div/table/tbody/tr[1]/td[1]/a[2]"
                        )).Click();
                }

                // Cells are read by position: td[0] holds the selection checkbox, td[2] the name
                // and td[3] the destination compared with UserIp.
                var adrsList = _driver.FindElement(By.XPath("//*[@id=\"AdrsListTable\"]/table"));
                var tbody = adrsList.FindElement(By.TagName("tbody"));
                var adrs = tbody.FindElements(By.TagName("tr"));
                if (adrs.Count > 0)
                    foreach (var item in adrs)
                    {
                        var ip = item.FindElements(By.TagName("td"))[3].Text;
                        var name = item.FindElements(By.TagName("td"))[2].Text;
                        var IsSameName = _dic["Name"] == name;
                        var IsSameIP = _dic["UserIp"] == ip;
                        if (IsSameName && IsSameIP)
                        {
                            Log.Log($"[INFO] 존재하는 사용자");
                            throw new AlreadyUserException();
                        }

                        if (IsSameName)
                        {
                            Log.Log($"[INFO] 사용자 재등록");
                            item
                                .FindElements(By.TagName("td"))[0]
                                .FindElement(By.TagName("input"))
                                .Click();
                            //削除クリック
                            _driver
                                .FindElement(By.XPath("//*[@id='Del_adrs']"))
                                .Click();
                            //OKボタン押下
                            _driver.SwitchTo().Alert().Accept();
                            // Only the first row with the same name is deleted; the rows gathered
                            // earlier belong to the page as it was before the delete.
                            break;
                        }
                    }

                //アドレス帳新規アドレス選択
                _driver.FindElement(By.XPath("//*[@id=\"contents\"]/div[4]/div/div[1]/fieldset[1]/input[1]"))
                    .Click();

                //アドレス帳新規アドレス登録ボタン押下
                _driver.FindElement(By.Id("Class")).Click();
                // Option value 2 is picked when FileScanType is 1 and value 7 otherwise; if no
                // option carries that value, nothing is clicked and the form keeps its current
                // choice.
                var scanType = _driver.FindElement(By.Id("Class"));
                var optionList = scanType.FindElements(By.TagName("option"));
                Log.Log($"[INFO] 스캔 타입: {_dic["FileScanType"]} (1: Email 2 : SMB, 3: FTP, 4: WebDav)");
                if (_dic["FileScanType"] == "1")
                {
                    foreach (var item in optionList)
                        if (item.GetAttribute("value") == "2")
                        {
                            item.Click();
                            break;
                        }

                    // Class_Button is clicked only after the type option is chosen, before the
                    // name and address fields are filled.
                    _driver.FindElement(By.Id("Class_Button")).Click();
                    _driver.FindElement(By.XPath("//*[@id='ANAME']")).SendKeys(_dic["Name"]);
                    _driver.FindElement(By.XPath("//*[@id='AAD1']")).SendKeys(_dic["UserIp"]);
                }
                //SMB,FTP,WebDav
                else
                {
                    foreach (var item in optionList)
                        if (item.GetAttribute("value") == "7")
                        {
                            item.Click();
                            break;
                        }

                    // The folder-based types fill the same name and address fields as email. They
                    // then fill the folder path, the login name, and the decrypted password twice,
                    // the second time into the confirmation field.
                    _driver.FindElement(By.Id("Class_Button")).Click();
                    _driver.FindElement(By.XPath("//*[@id='ANAME']"))
                        .SendKeys(_dic["Name"]);
                    _driver.FindElement(By.XPath("//*[@id='AAD1']"))
                        .SendKeys(_dic["UserIp"]);

                    //フォルダパスをクリック
                    _driver
                        .FindElement(By.XPath("//*[@id='FldPathBtn']"))
                        .Click();
                    //フォルダパスを入力
                    _driver
                        .FindElement(By.XPath("//*[@id='APATH']"))
                        .SendKeys(_dic["Path"]);
                    //ログイン名を入力
                    _driver
                        .FindElement(By.XPath("//*[@id='AUSER']"))
                        .SendKeys(_dic["UserId"]);
                    //ログインパスワードを入力
                    _driver
                        .FindElement(By.XPath("//*[@id='APWORD']"))
                        .SendKeys(CryptUtil.AES_decrypt(_dic["UserPw"]));
                    //ログインパスワード確認を入力
                    _driver
                        .FindElement(By.XPath("//*[@id='APWORD_RE']"))
                        .SendKeys(CryptUtil.AES_decrypt(_dic["UserPw"]));
                    //ログイン時の認証プロトコルをクリック
                    _driver
                        .FindElement(By.XPath("//*[@id='contents']/div[3]/fieldset/input[1]"))
                        .Click();
                    var authType =
                        _driver
                            .FindElement(By.Id(@""));

                    authType.Click();
                    var isOption = authType
                        .FindElements(By.TagName("option"));
                    // FileScanType 2, 3 and 4 select option values 7, 6 and 12 respectively; the
                    // first matching option is clicked, and with no match none is.
                    foreach (var item in isOption)
                    {
                        var itemValue = item.GetAttribute("value");
                        if (_dic["FileScanType"] == "2" && itemValue == "7")
                        {
                            item.Click();
                            break;
                        }

                        if (_dic["FileScanType"] == "3" && itemValue == "6")
                        {
                            item.Click();
                            break;
                        }

                        if (_dic["FileScanType"] == "4" && itemValue == "12")
                        {
                            item.Click();
                            break;
                        }
                    }
                }

                // Saves the entry for both branches. Only after this click are completion logged,
                // the loading bar stopped and the success box shown.
                _driver
                    .FindElement(By.Id("OK_Button"))
                    .Click();

                Log.Log("[INFO] 주소록 등록 완료");
                StopLoading();
                Info("주소록 등록이 완료되었습니다.");
            }
            catch (Exception ex)
            {
                // Exceptions are told apart by type. AlreadyUserException gets no log line here
                // because one was written where it was thrown.
                StopLoading();

                if (ex is NotSupportRUI)
                {
                    Error("지원하지 않는 기종입니다.");
                }
                else if (ex is AlreadyUserException)
                {
                    Warning("이미 등록된 사용자입니다.");
                }
                else if (ex is NoSuchElementException || ex is UnhandledAlertException)
                {
                    Log.Log("[ERROR] 관리자 계정 또는 인터넷 오류 입니다.\n" +
                            $"메세지: {ex.Message}" + $"\n[자세한 메세지]\n{ex.StackTrace}");
                    Warning("관리자 계정 혹은 인터넷을 확인해주세요.");
                }
                else if (ex is WebDriverTimeoutException)
                {
                    Log.Log("[ERROR] 인터넷 연결이 느리거나, 불안정한 경우 발생할 수 있습니다.\n" +
                            $"메세지: {ex.Message}" + $"\n[자세한 메세지]\n{ex.StackTrace}");
                    Warning("인터넷이 불안정합니다.");
                }
                else if (ex is System.Runtime.InteropServices.COMException)
                {
                    Log.Log("[ERROR] 인터넷 연결이 끊긴 경우 발생할 수 있습니다.\n" +
                            $"메세지: {ex.Message}" + $"\n[자세한 메세지]\n{ex.StackTrace}");
                    Warning("인터넷이 불안정합니다.\n");
                }
                else
                {
                    // Also receives KeyNotFoundException when the parsed dictionary lacks a key,
                    // such as UserIp for an unknown scan type.
                    Log.Log("[ERROR] 파일 형식이 알맞지 않은 경우이거나, 예상하지 못한 오류입니다.\n" +
                            $"메세지: {ex.Message}" +
                            $"\n[자세한 메세지]\n{ex.StackTrace}");
                    Error($"알 수 없는 오류가 발생했습니다.\n");
                }
            }
            finally
            {
                // Runs after success and after every caught exception, so each Run quits the
                // browser and ends the application.
                Exit();
            }
        });
    }


    /// <summary>
    /// Returns true only when a subkey named softwareName, such as chrome.exe, exists under App
    /// Paths in HKEY_LOCAL_MACHINE; a missing App Paths key or subkey gives false.
    /// </summary>
    private static bool IsInstalled(string softwareName)
    {
        var localKey = Registry.LocalMachine;
        var key = localKey.OpenSubKey($@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths");
        var subkey = key?.OpenSubKey(softwareName);
        if (subkey != null) return true;

        return false;
    }

    /// <summary>
    /// Run calls this from a thread-pool thread, so the change is marshalled with Invoke to the
    /// thread that owns LoadingBar. A speed of 0 halts the marquee. MainForm.main_form must already
    /// be set.
    /// </summary>
    public void StopLoading()
    {
        if (MainForm.main_form.LoadingBar.InvokeRequired)
            MainForm.main_form.LoadingBar.Invoke(new MethodInvoker(() =>
            {
                MainForm.main_form.LoadingBar.MarqueeAnimationSpeed = 0;
            }));
        else
            MainForm.main_form.LoadingBar.MarqueeAnimationSpeed = 0;
    }

    /// <summary>
    /// DefaultDesktopOnly shows the box on the active desktop with no owner window, so it can be
    /// called from Run's worker thread; the call blocks until the user presses OK.
    /// </summary>
    public void Info(string message)
    {
        MessageBoxButtons buttons = MessageBoxButtons.OK;
        var messageBoxTitle = "완료";
        MessageBox.Show(message, messageBoxTitle,
            buttons, MessageBoxIcon.Information,
            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
    }

    /// <summary>
    /// Same as Info, with the warning icon and title.
    /// </summary>
    public void Warning(string message)
    {
        MessageBoxButtons buttons = MessageBoxButtons.OK;
        var messageBoxTitle = "경고";
        MessageBox.Show(message, messageBoxTitle,
            buttons, MessageBoxIcon.Warning,
            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
    }

    /// <summary>
    /// Same as Info, with the error icon and title.
    /// </summary>
    public void Error(string message)
    {
        MessageBoxButtons buttons = MessageBoxButtons.OK;
        var messageBoxTitle = "오류";
        MessageBox.Show(message, messageBoxTitle,
            buttons, MessageBoxIcon.Error,
            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
    }


    /// <summary>
    /// Quits the browser, then ends the application. Application.Exit is used when the current
    /// thread runs a message loop, and Environment.Exit(1) otherwise. Run calls this from a
    /// thread-pool thread, where Application.MessageLoop is false, so a finished Run ends the
    /// process with exit code 1 even after success.
    /// </summary>
    private void Exit()
    {
        Log.Log("[INFO] ============== 프로세스 종료 ==============");
        try
        {
            _driver.Quit();
        }
        catch (Exception ex)
        {
            // Reached when SetDriver never assigned _driver; the failure is only logged, and
            // shutdown continues with the application exit below.
            if (ex is NullReferenceException)
                Log.Log("NullReferenceException: 할당되지 않은 driver를 종료하려고 했습니다.");
            else
                Log.Log($"[ERROR] 예상하지 못한 에러입니다.\n" +
                        $"메세지: {ex.Message}" + $"\n[자세한 메세지]\n{ex.StackTrace}");
        }

        try
        {
            if (Application.MessageLoop)
                Application.Exit();
            else
                Environment.Exit(1);
        }
        catch (Exception ex)
        {
            if (ex is NullReferenceException)
                Log.Log("NullReferenceException: 할당되지 않은 Application을 종료하려고 했습니다.");
            else
                Log.Log($"[ERROR] 예상하지 못한 에러입니다.\n" +
                        $"메세지: {ex.Message}" + $"\n[자세한 메세지]\n{ex.StackTrace}");
        }
    }

    #region TryClass

    /// <summary>
    /// Thrown when a list row matches both name and destination; it carries no message and is
    /// recognised by type in Run's catch.
    /// </summary>
    public class AlreadyUserException : Exception
    {
        public AlreadyUserException()
        {
        }
    }

    /// <summary>
    /// Recognised by type in Run's catch, where it maps to the unsupported-model error box.
    /// </summary>
    public class NotSupportRUI : Exception
    {
        public NotSupportRUI()
        {
        }
    }

    #endregion
}
