/*
 * Shows a small always-on-top progress window and registers one address-book entry on a printer's
 * web interface by driving a browser through Selenium. The constructor first calls SetDriver,
 * which reads the settings file into AddrInfo and starts an Edge driver, falling back to Chrome.
 * It then calls Start, which uses _driver and AddrInfo on a worker thread to log in, skip or
 * replace an existing entry and enter the new one. Outcomes end in ShowMessageBox followed by
 * Stop, which quits the browser and exits; closing the form also calls Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.IO;
using System.Reflection;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using OpenQA.Selenium.Edge;
using OpenQA.Selenium.DevTools;
using DeviceAddressRegister.Helpers;
using DeviceAddressRegister.Util;
using System.Text;
using OpenQA.Selenium.Chrome;
using WebDriverManager.Helpers;
using WebDriverManager;
using WebDriverManager.DriverConfigs.Impl;
using WebDriverManager.DriverConfigs;
using ConfigUtil;



namespace DeviceAddressRegister
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Static handle to the most recently constructed form, set first thing in the constructor.
        /// </summary>
        public static MainForm main_form;
        /// <summary>
        /// Shared browser session: SetDriver creates it, Start and AcceptAlert use it, and Stop
        /// releases it and sets it to null.
        /// </summary>
        public IWebDriver _driver;
        /// <summary>
        /// Settings from ParseFile, keyed by the names it adds there, plus the derived UserIp
        /// entry.
        /// </summary>
        private Dictionary<string, string> AddrInfo;
        private bool debug_mode;
        
        /// <summary>
        /// Start fills this in from PrintIP and RUIPort before the first navigation.
        /// </summary>
        private string RUI_URL = "";
        private string CHROME_CHECKER = "https://googlechromelabs.github.io/chrome-for-testing/known-good-versions-with-downloads.json";
        private string CHROME_URL = "https://chromedriver.storage.googleapis.com/";
        private string EDGE_URL = "https://msedgewebdriverstorage.z22.web.core.windows.net/";
        private string TEMP = "C:/PrintSpool/UserData";

        /// <summary>
        /// SetDriver must run before Start, because Start reads AddrInfo and _driver without
        /// checks. Start is async void, so the constructor returns once the worker task is queued,
        /// and the form can appear while registration runs.
        /// </summary>
        public MainForm(bool debug_mode = false)
        {
            main_form = this;

            InitializeComponent();
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
          
            FormClosing += new FormClosingEventHandler(Form_Closing);
            this.debug_mode = debug_mode;
            // Debug mode also turns on debug-level logging, and in SetDriver it keeps the browser
            // visible instead of headless.
            Constants.Log.IsDebug = debug_mode;
            LoadingBar.Style = ProgressBarStyle.Marquee;
            LoadingBar.MarqueeAnimationSpeed = 30;
            stateLabel.Text = "주소록을 등록중 입니다 ...";
            SetDriver();
            Start();
        }

        /// <summary>
        /// Tries Edge first. Any exception on that path, including a failed driver download or
        /// launch, moves to Chrome after quitting a half-built driver. Each path first checks that
        /// its driver hosts are reachable, so a blocked site gives a firewall warning instead of a
        /// driver error. If Chrome also fails, an error box is shown and Stop ends the run.
        /// </summary>
        private void SetDriver()
        {

            try
            {
                if(!NetUtil.CheckConnection(EDGE_URL))
                {
                    ShowMessageBox("드라이버 다운로드 주소에 접근할 수 없습니다.\n방화벽을 확인해주세요.", 2);
                    Stop();
                }
                
                // This value is only logged; DriverManager below resolves the driver version on
                // its own.
                string browserVersion = BrowserVersionHelper.GetMatchingBrowserVersion();

                string assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Constants.Log.Log(" ============== Process Start ============== ");
                Constants.Log.Log("[INFO] Edge Version : " + browserVersion);
                Constants.Log.Log("[INFO] File Version : " + assemblyVersion);
                // Parsing happens here, inside the Edge try and before any driver exists, so the
                // Chrome fallback reuses AddrInfo without reading the file again.
                string file_path = @"C:\PrintSpool\addr.ini";
                // Extract Address Data From Text File 
                AddrInfo = ParseFile(file_path);

                EdgeOptions options = new EdgeOptions();
                options.AddArguments("--start-maximized");
                options.AddArguments("--disable-gpu");
                options.AddArguments("--disable-extensions");
                options.AddArguments("--disable-dev-shm-usage");
                options.AddArguments("--ignore-certificate-errors");
                options.AddArguments("profile-directory=Profile 1");
                // Without debug mode the browser runs headless, so the progress form is the only
                // visible window.
                if (!debug_mode)
                {
                    options.AddArguments("--headless=new");
                    
                }
                Constants.Log.Log("[INFO] Option Setted");
                
                DriverManager driverManager = new DriverManager();
                // MatchingBrowser makes WebDriverManager fetch the driver build that fits the
                // installed Edge version before EdgeDriverService looks for it.
                driverManager.SetUpDriver(new EdgeConfig(), VersionResolveStrategy.MatchingBrowser, WebDriverManager.Helpers.Architecture.Auto);
                var service = EdgeDriverService.CreateDefaultService();
                // Keeps the driver's console window from appearing next to the form.
                service.HideCommandPromptWindow = true;
                _driver = new EdgeDriver(service, options);
                Constants.Log.Log("[INFO] Edge Driver Setted");

            }
            catch (Exception ex)
            {
                Constants.Log.Log("[ERROR] (1) Edge Download Driver Fail ", ex);
                Constants.Log.Log("[ERROR MESSAGE] " + ex.Message);
                Constants.Log.Log("[INFO] Try Chrome Browser...");
                // 에지 실패시 크롬 실행 
                if (_driver != null)
                {
                    // A driver that did start before the failure is quit so its browser does not
                    // linger beside the Chrome one.
                    _driver.Quit();
                    _driver.Dispose();
                    _driver = null;
                }
                try
                {
                    // Both Chrome hosts are checked; if either one is unreachable, the firewall
                    // warning is shown.
                    if (!NetUtil.CheckConnection(CHROME_CHECKER)
                        || !NetUtil.CheckConnection(CHROME_URL))
                    {
                        ShowMessageBox("드라이버 다운로드 주소에 접근할 수 없습니다.\n방화벽을 확인해주세요.", 2);
                        Stop();
                    }

                    DriverManager driverManager = new DriverManager();
                    ChromeConfig chromeConfig = new ChromeConfig();
                    driverManager.SetUpDriver(chromeConfig, VersionResolveStrategy.MatchingBrowser, WebDriverManager.Helpers.Architecture.Auto);
                    ChromeOptions options = new ChromeOptions();
                    // These two arguments make Chrome connect directly instead of through a system
                    // proxy.
                    options.AddArguments("--proxy-server='direct://'");
                    options.AddArguments("--proxy-bypass-list=*");
                    options.AddArguments("--disable-extensions");
                    options.AddArguments("--start-maximized");
                    options.AddArguments("--disable-gpu");
                    options.AddArguments("--disable-dev-shm-usage");     // /dev/shm 사용 안 함
                    options.AddArguments("--no-sandbox");                // 리눅스 호환성용
                    options.AddArguments("--ignore-certificate-errors");
                    // With Eager, navigation returns once the DOM is ready instead of waiting for
                    // every resource.
                    options.PageLoadStrategy = PageLoadStrategy.Eager;
                    if (!debug_mode)
                    {
                        options.AddArguments("--headless=new");
                    }
                    

                    Constants.Log.Log("[INFO] Option Setted");
                    var service = ChromeDriverService.CreateDefaultService();
                    service.HideCommandPromptWindow = true;
                    _driver = new ChromeDriver(service, options);
                    Constants.Log.Log("[INFO] Chrome Driver Setted");
                }
                catch (Exception ex2)
                {
                    Constants.Log.Log("[ERROR] (2) Download Chrome Driver Faile", ex2);
                    Constants.Log.Log("[ERROR MESSAGE] " + ex2.Message);
                    // With both browsers failed, Start has no driver to use, so the run is stopped
                    // here.
                    ShowMessageBox("환경 설정 구성에 실패하였습니다.\n관리자에게 문의해 주세요.", 3);
                    Stop();
                }
            }
        }

        /// <summary>
        /// Reads the INI settings into a flat dictionary and derives UserIp, the destination stored
        /// in the printer entry, from FileScanType. The file encoding is detected from the stream
        /// first so that text in the file decodes correctly. A missing file or any read or lookup
        /// error shows an error box and calls Stop.
        /// </summary>
        private Dictionary<string,string> ParseFile(string textFilePath)
        {
            Dictionary<string, string> textFileInfo = new Dictionary<string, string>();
            try
            {
                var fileStream = File.OpenRead(textFilePath);
                string encodingName = BrowserVersionHelper.DetectFileEncoding(fileStream);
                Constants.Log.Log($"[INFO] 파일 인코딩: {Encoding.GetEncoding(encodingName)}");
                using (StreamReader reader = new StreamReader(fileStream, Encoding.GetEncoding(encodingName)))
                {
                    IniFile iniFile = new IniFile();
                    iniFile.Load(reader, false); // 'true' for case sensitivity

                    // The dictionary keys on the left are the names Start reads back, so renaming
                    // one here means changing it there too.
                    textFileInfo.Add("PrintIP", iniFile["PRINTER_INFO"]["PRINTERIP"].ToString());
                    textFileInfo.Add("AdminId", iniFile["PRINTER_INFO"]["USERNAME"].ToString());
                    textFileInfo.Add("AdminPw", iniFile["PRINTER_INFO"]["PASSWORD"].ToString());
                    textFileInfo.Add("RUIPort", iniFile["PRINTER_INFO"]["RUIPORT"].ToString());

                    textFileInfo.Add("isSSL", iniFile["ADDRESS_INFO"]["SSL"].ToString());
                    textFileInfo.Add("FileScanType", iniFile["ADDRESS_INFO"]["SCANTYPE"].ToString());
                    textFileInfo.Add("Email", iniFile["ADDRESS_INFO"]["EMAIL"].ToString());
                    textFileInfo.Add("Name", iniFile["ADDRESS_INFO"]["NAME"].ToString());
                    textFileInfo.Add("HostIP", iniFile["ADDRESS_INFO"]["HOSTIP"].ToString());
                    textFileInfo.Add("UserId", iniFile["ADDRESS_INFO"]["USERID"].ToString());
                    textFileInfo.Add("UserPw", iniFile["ADDRESS_INFO"]["USERPW"].ToString());
                    textFileInfo.Add("Path", iniFile["ADDRESS_INFO"]["PATH"].ToString());
                    textFileInfo.Add("Port", iniFile["ADDRESS_INFO"]["PORT"].ToString());

                }
                // "" 포트번호 미입력 시 
                string portTemp = ":" + textFileInfo["Port"].Trim();
                // Example: PORT "2121" gives ":2121". A blank or whitespace-only PORT trims to
                // nothing, leaving just ":", which is cleared so the URL carries no port.
                if (portTemp == ":")
                    portTemp = "";
                // A value other than "1" to "4" adds no UserIp entry.
                switch (textFileInfo["FileScanType"])
                {
                    case "1":
                        // For e-mail scans, the destination is the e-mail address itself.
                        textFileInfo.Add("UserIp", textFileInfo["Email"]);
                        break;

                    case "2":
                        // For SMB, the destination is the bare host, with no scheme or port.
                        textFileInfo.Add("UserIp", textFileInfo["HostIP"]);
                        break;

                    case "3":
                        textFileInfo.Add("UserIp", textFileInfo["isSSL"] == "true"? "ftps://" + textFileInfo["HostIP"] + portTemp : "ftp://" + textFileInfo["HostIP"] + portTemp);

                        break;
                    case "4":
                        
                        // WebDAV uses the same scheme choice: https when SSL is "true", otherwise
                        // http.
                        textFileInfo.Add("UserIp", textFileInfo["isSSL"] == "true"? "https://" + textFileInfo["HostIP"] + portTemp : "http://" + textFileInfo["HostIP"] + portTemp);

                        break;
                }
                try
                {
                    if (fileStream != null) {
                        fileStream.Close();
                    }
                        
                    Constants.Log.DebugLog("[Dictionary Value] END");
                }
                catch { }
                Constants.Log.Log("[INFO] 파일 로드 완료");



            }
            catch(FileNotFoundException ex)
            {
                // FileNotFoundException is caught before the general handler so that a missing
                // file gets its own message.
                ShowMessageBox("설정 파일 위치를 확인해주세요.", 3);
                Constants.Log.Log("[ERROR] File Not Found Exception " , ex);
                Stop();
            }
            catch (Exception ex)
            {
                ShowMessageBox("설정 파일을 확인해주세요.", 3);
                Constants.Log.Log("[ERROR] Parse File  ERROR " , ex);
                Stop();
            }

            return textFileInfo;
        }

        /// <summary>
        /// Runs the whole browser session on a thread-pool thread so the marquee keeps animating;
        /// every message box and Stop call below happens from that thread. It logs in and opens the
        /// address list. If an entry with the same name and destination exists, it stops. If an
        /// entry has the same name but a different destination, it deletes that entry. It then
        /// enters the new entry with fields chosen by FileScanType.
        /// </summary>
        public async void Start()
        {
            Constants.Log.DebugLog("[INFO] Start Address Register");
            await Task.Run(() =>
            {

                // AddrInfo Constant Data
                string Id = AddrInfo["AdminId"];
                // Both passwords are stored encrypted in the settings file and decrypted with
                // CryptUtil, which returns null if decryption fails.
                string Pw = CryptUtil.AES_decrypt(AddrInfo["AdminPw"]);
                string Name = AddrInfo["Name"];
                string uid = AddrInfo["UserId"];
                string upw = CryptUtil.AES_decrypt(AddrInfo["UserPw"]);
                string UserIp = AddrInfo["UserIp"];
                string fpath = AddrInfo["Path"];
                string ip = AddrInfo["PrintIP"]?.Trim();
                string port = AddrInfo["RUIPort"];
                if (port == "")
                    RUI_URL = @"http://" + ip + ":8000";
                else
                    RUI_URL = @"https://" + ip + ":" + port;


                try
                {

                    // The implicit wait makes each FindElement below poll for up to 20 seconds
                    // before throwing NoSuchElementException, which gives pages time to load after
                    // clicks.
                    _driver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(20);
                    _driver.Navigate().GoToUrl(RUI_URL);
                    Constants.Log.Log("[INFO] 기종 정보: [" + _driver.Title  + "]");
                    Constants.Log.DebugLog("[INFO] URL : " + RUI_URL);
                    // The login form differs by device, which is told apart by page title: an
                    // IC-card title, "Default Authentication", or anything else. Each case has its
                    // own field locators.
                    if (_driver.Title.Contains("IC카드인증") || _driver.Title.Contains("IC Card"))
                    {
                        Constants.Log.Log("[INFO] ICCard Device");
                        _driver.FindElement(By.Name("userID")).SendKeys(Id);
                        Constants.Log.DebugLog("(1-1) OK");
                        _driver.FindElement(By.Name("password")).SendKeys(Pw);
                        Constants.Log.DebugLog("(1-2) OK");
                        _driver.FindElement(By.Id("login")).Click();
                        Constants.Log.DebugLog("(1-3) OK");
                    }
                    else if (_driver.Title.Contains("Default Authentication") )
                    {
                        Constants.Log.DebugLog("[INFO] 2nd Device");
                        _driver.FindElement(By.Name("deptid")).SendKeys(Id);
                        Constants.Log.DebugLog("(1-1) OK");
                        _driver.FindElement(By.Name("password")).SendKeys(Pw);
                        Constants.Log.DebugLog("(1-2) OK");
                        _driver.FindElement(By.XPath("//*[@id='loginContents']/div[2]/fieldset/input")).Click();
                        Constants.Log.DebugLog("(1-3) OK");
                    }else
                    {
                        Constants.Log.Log("[INFO] Default Device : [" + _driver.Title + "]");
                        _driver.FindElement(By.XPath("//*[@id='USERNAME']")).SendKeys(Id);
                        Constants.Log.DebugLog("(1-1) OK");
                        _driver.FindElement(By.XPath("//*[@id='PASSWORD_T']")).SendKeys(Pw);
                        Constants.Log.DebugLog("(1-2) OK");
                        _driver.FindElement(By.XPath("//*[@id='loginContents']/div[3]/fieldset/button")).Click();
                        Constants.Log.DebugLog("(1-3) OK");
                    }
                    // Loading the root URL again after login reaches the page the next block
                    // navigates from.
                    _driver.Navigate().GoToUrl(RUI_URL);
                    Constants.Log.DebugLog("(1-4) OK");

                }
                catch (Exception ex)
                {
                    // Any login failure, including a field that is never found, is reported to the
                    // user as an account or RUI port problem.
                    ShowMessageBox("관리자 로그인 계정 혹은 RUI 포트를 확인해주세요", 2);
                    Constants.Log.Log("[ERROR] Login Error : " + ex.ToString());
                    Stop();

                }

                try
                {
                    // This menu item can only be clicked once logged in, which is why success is
                    // logged after the click.
                    _driver.FindElement(By.XPath("//*[@id='navGeneral']/ul/li[3]/a/span")).Click();
                    Constants.Log.Log("[INFO] Authentication Success");
                    var table = _driver.FindElement(By.XPath("//*[@id='subAddressBookList']/div/div[2]/table/tbody"));
                    Constants.Log.DebugLog("(2-1) OK");


                    // Opens the address list whose first cell matches the given text. If no row
                    // matches, the loop ends without clicking anything.
                    foreach (var t in table.FindElements(By.TagName("tr")))
                    {
                        var column = t.FindElements(By.TagName("td"))[0];
                        if (column.Text == "주소 리스트 01")
                        {
                            column.FindElement(By.TagName("a")).Click();
                            break;
                        }
                    }
                    Constants.Log.DebugLog("(2-2) OK");
                    Constants.Log.Log("[INFO] Check for Existing Registration");

                    Constants.Log.DebugLog("(3-1) OK");

                    var contents = _driver.FindElement(By.XPath("//*[@id='AdrsListTable']/table/tbody"));
                    Constants.Log.DebugLog("(3-2) OK");

                    var contentRows = contents.FindElements(By.TagName("tr"));
                    Constants.Log.DebugLog("(3-3) OK");


                    // In each row, the third cell holds the entry name and the fourth its
                    // destination; these are compared with Name and UserIp.
                    foreach (var row in contentRows)
                    {
                        var columns = row.FindElements(By.TagName("td"));
                        string path = columns[3].Text;
                        string name = columns[2].Text;
                        bool bName = Name == name;
                        bool bPath = UserIp == path;
                        // A matching name and destination means the entry is already registered,
                        // so the run stops with a warning.
                        if (bName && bPath)
                        {
                            Constants.Log.Log("[INFO] Existing User");
                            ShowMessageBox("이미 등록된 사용자 입니다.", 2);
                            Stop();
                        }
                        else if (bName)
                        {
                            // A matching name with another destination: tick the row's checkbox,
                            // delete the row, and confirm the browser dialog with AcceptAlert. The
                            // code then falls through to add the entry again; break limits this to
                            // the first such row.
                            Constants.Log.Log("[INFO] Renew User Information");
                            row.FindElements(By.TagName("td"))[0].FindElement(By.TagName("input")).Click();
                            _driver.FindElement(By.XPath("//*[@id='Del_adrs']")).Click();
                            AcceptAlert();
                            break;
                        }



                    }
                    Constants.Log.DebugLog("(3-4) OK");
                    // Opens the new-entry form; the Class dropdown then selects the entry type.
                    _driver.FindElement(By.XPath("//*[@id='contents']/div[4]/div/div[1]/fieldset[1]/input[1]")).Click();
                    Constants.Log.DebugLog("(3-5) OK");
                    _driver.FindElement(By.Id("Class")).Click();
                    Constants.Log.DebugLog("(3-6) OK");
                    Constants.Log.Log("[INFO] Start Entering Information");
                    // int.Parse throws FormatException on non-numeric text, and the general catch
                    // below handles it.
                    int ScanType = int.Parse(AddrInfo["FileScanType"]);
                    var options = _driver.FindElement(By.Id("Class")).FindElements(By.TagName("option"));
                    Constants.Log.Log($"[INFO] Scan Type : {ScanType} (1: Email 2 : SMB, 3: FTP, 4: WebDav)");
                    // E-mail entries need only a name and address. Every other type takes option
                    // "7" and also needs a folder path, credentials and a protocol choice.
                    if (ScanType == 1)
                    {
                        foreach (var op in options)
                        {
                            //2 : Smb, 6 : Ftp, 7: WebDAV, 12: AutoSelect
                            if (op.GetAttribute("value") == "2")
                            {
                                op.Click();
                                break;
                            }
                        }
                        Constants.Log.DebugLog("(4-1) OK");
                        _driver.FindElement(By.Id("Class_Button")).Click();
                        Constants.Log.DebugLog("(4-2) OK");
                        _driver.FindElement(By.XPath("//*[@id='ANAME']")).SendKeys(Name);
                        Constants.Log.DebugLog("(4-3) OK");
                        _driver.FindElement(By.XPath("//*[@id='AAD1']")).SendKeys(UserIp);
                        Constants.Log.DebugLog("(4-4) OK");
                    }
                    else
                    {

                        foreach (var op in options)
                        {
                            //2 : Smb, 6 : Ftp, 7: WebDAV, 12: AutoSelect
                            if (op.GetAttribute("value") == "7")
                            {
                                op.Click();
                                break;
                            }
                        }
                        Constants.Log.DebugLog("(4-1) OK");
                        _driver.FindElement(By.Id("Class_Button")).Click();
                        Constants.Log.DebugLog("(4-2) OK");
                        _driver.FindElement(By.XPath("//*[@id='ANAME']")).SendKeys(Name);
                        _driver.FindElement(By.XPath("//*[@id='AAD1']")).SendKeys(UserIp);
                        _driver.FindElement(By.XPath("//*[@id='FldPathBtn']")).Click();
                        Constants.Log.DebugLog("(4-3) OK");
                        _driver.FindElement(By.XPath("//*[@id='APATH']")).SendKeys(fpath);
                        _driver.FindElement(By.XPath("//*[@id='AUSER']")).SendKeys(uid);
                        _driver.FindElement(By.XPath("//*[@id='APWORD']")).SendKeys(upw);
                        // The password is typed twice because the form has a separate confirmation
                        // field.
                        _driver.FindElement(By.XPath("//*[@id='APWORD_RE']")).SendKeys(upw);
                        _driver.FindElement(By.XPath("//*[@id='contents']/div[3]/fieldset/input[1]")).Click();
                        Constants.Log.DebugLog("(4-4) OK");

                        IWebElement select = _driver.FindElement(By.Id(""));
                        select.Click();
                        Constants.Log.DebugLog("(4-5) OK");
                        var netOps = select.FindElements(By.TagName("option"));
                        // The protocol option is picked from ScanType: 2 selects "2", 3 selects
                        // "6" and 4 selects "12". If nothing matches, the current selection stays.
                        foreach (var netOp in netOps)
                        {
                            //Windows 2, FTP 6, WebDav 12
                            string attrValue = netOp.GetAttribute("value");
                            if (ScanType == 2 && attrValue == "2")
                            {
                                netOp.Click();
                                break;
                            }
                            else if (ScanType == 3 && attrValue == "6")
                            {
                                netOp.Click();
                                break;
                            }
                            else if (ScanType == 4 && attrValue == "12")
                            {
                                netOp.Click();
                                break;
                            }

                        }
                        Constants.Log.DebugLog("(4-6) OK");
                    }
                    Constants.Log.Log("[INFO] Entering Information Done");

                    try
                    {
                        _driver.FindElement(By.Id("OK_Button")).Click();
                    }
                    catch (Exception e)
                    {
                        // The failure is logged here and rethrown so that the type-specific
                        // handlers below still decide which message the user sees.
                        Constants.Log.Log("OK Error ", e);
                        throw;
                    }
                    Constants.Log.Log("[INFO] Registration Done !!");
                    // Success also ends with Stop, which quits the browser and exits.
                    ShowMessageBox("주소록 등록이 완료되었습니다.");
                    Stop();
                }
                catch (UnhandledAlertException e)
                {
                    // An open dialog blocks further driver commands, so it is accepted before Stop
                    // quits the browser. These handlers must stay above the Exception catch
                    // because both exception types are more specific.
                    AcceptAlert();
                    ShowMessageBox("주소록 등록에 실패하였습니다.\n메세지 : " + e.Message, 3);
                    Constants.Log.Log("[ERROR] " + e.ToString());
                    Stop();
                }
                catch (NoSuchElementException e)
                {
                    Constants.Log.Log("[ERROR] NoSuchElementException", e);
                    Constants.Log.Log("[ERROR] " + e.ToString());
                    ShowMessageBox("주소록 등록에 실패하였습니다.\n로그를 확인해주세요.", 3);
                    Stop();
                }
                catch (Exception e)
                {
                    Constants.Log.Log("[ERROR] RegisterThread ERROR", e);
                    Constants.Log.Log("[ERROR] " + e.ToString());
                    ShowMessageBox("주소록 등록에 실패하였습니다.\n로그를 확인해주세요.", 3);
                    Stop();
                }

            });
        }

        /// <summary>
        /// Switches to the open browser dialog, accepts it and returns its text. If no dialog is
        /// open, or on any other driver error, it logs and returns an empty string, so callers can
        /// invoke it without checking first.
        /// </summary>
        public string AcceptAlert()
        {
            try
            {
                IAlert alert = _driver.SwitchTo().Alert();
                string alertMessage = alert.Text;
                Console.WriteLine("Alert message: " + alertMessage);
                alert.Accept();
                return alertMessage;
            }
            catch (Exception ex)
            {
                Constants.Log.Log("[ERROR] AcceptAlert " + ex.Message );
                return "";
                
            }
        }

        /// <summary>
        /// Shuts down in a fixed order: freeze the marquee, quit and then dispose the driver, then
        /// exit. Each step has its own catch so that a null _driver or a failed Invoke does not
        /// block the next step. Application.MessageLoop is per thread, so a call from Start's
        /// worker thread, which runs no loop, takes the Environment.Exit branch.
        /// </summary>
        public void Stop()
        {
            try
            {
                // InvokeRequired is true only off the UI thread. The control is then changed
                // through Invoke, since a control may only be touched on the thread that created
                // it.
                if (LoadingBar.InvokeRequired)
                {
                    LoadingBar.Invoke(new MethodInvoker(delegate
                    {
                        LoadingBar.MarqueeAnimationSpeed = 0;
                    }));
                }
            }
            catch { }
            // Quit closes the browser and ends the driver process; Dispose follows in its own try.
            try { _driver.Quit(); } catch { }
            try
            {
                _driver.Dispose();
                _driver = null;
            } catch { }
            try
            {
                if (Application.MessageLoop)
                {
                    Application.Exit();
                }
                else { Environment.Exit(1); }
            }
            catch { }
            
            Constants.Log.Log(" ============== Process End ============== ");

        }

        /// <summary>
        /// Type 1 shows an information box, 2 a warning, and any other value an error.
        /// DefaultDesktopOnly lets the box appear from a worker thread without an owner window.
        /// Show blocks the calling thread until the box is dismissed, so a Stop call that follows
        /// waits for the user.
        /// </summary>
        public void ShowMessageBox(string msg, int type = 1)
        {
            try
            {
                if (LoadingBar.InvokeRequired)
                {
                    LoadingBar.Invoke(new MethodInvoker(delegate
                    {
                        LoadingBar.MarqueeAnimationSpeed = 0;
                    }));
                }
            }
            catch { }
            if (type == 1)
            {
                MessageBox.Show(msg, "정보",  MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
            else if (type == 2)
            {
                MessageBox.Show(msg, "경고", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
            else
            {
                MessageBox.Show(msg, "에러", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// Closing the window by hand also quits the browser and exits, even while Start is still
        /// running.
        /// </summary>
        private void Form_Closing(Object sender, FormClosingEventArgs e)
        {
            try
            {
                Stop();
            }
            catch { }
        }
    }
}
