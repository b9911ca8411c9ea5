/*
 * Runs the login window. On load it fills the title and server list from LocalEnv, then restores
 * the remembered user name, server and password from the INI section "Login". A restored password
 * is kept in memoryPwd while the box shows only asterisks, and isMemory marks that state until the
 * user edits the box. Clicking login validates the input, copies the credentials and chosen server
 * into LocalEnv, and runs login() on the thread pool. login() reports progress through dispatcher
 * calls, saves the history on success and opens Window1, whose Loaded event hides this window.
 */
using RALMETEC.Frame.Utils;
using Ats.Foundation.Message;
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using RALMETEC.Frame.UI;

namespace RALMETEC.Frame.UI
{
    /// <summary>
    /// LoginGUI.xaml 的交互逻辑
    /// </summary>
    public partial class LoginGUI : Window
    {
        #region 记住密码用到的变量
        /// <summary>
        /// INI section name; the four constants below are the keys written by WriteHistory and read
        /// back by ReadHistory.
        /// </summary>
        private const string LoginData = "Login";
        private const string UserName = "UserName";
        private const string Password = "Password";
        private const string ServerName = "ServerName";
        private const string Number = "Number";

        //是否存在读到的内存中密码
        private bool isMemory = false;
        //从内存中读取出的密码
        private string memoryPwd = null;
        /// <summary>
        /// Stored length of the remembered password, as text read from the INI file; used only to
        /// build an asterisk placeholder of that length.
        /// </summary>
        private string memoryPwdNum = null;

        #endregion

        private Window1 window1;
        private UpdatePasswordWin _updatePasswordWin;

        public LoginGUI()
        {
            InitializeComponent();
            this.Loaded += LoginGUI_Loaded;
            // Together these three handlers keep isMemory honest: focus clears an auto-filled box,
            // any edit drops the flag, and leaving an empty box restores the placeholder.
            this.pbPwd.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(this.pbPwd_GotKeyboardFocus);
            this.pbPwd.PasswordChanged += new RoutedEventHandler(this.pbPwd_PasswordChanged);
            this.pbPwd.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(this.pbPwd_LostKeyboardFocus);
            //根据配置文件设置窗体图标
            this.Icon = LocalEnv.ServerInfo.AppImage;
        }

        /// <summary>
        /// Attached to Window1 in login(); the login window is hidden, not closed, once the main
        /// window has loaded.
        /// </summary>
        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void pbPwd_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //当失去焦点且输入框中无密码，且内存中有密码时，显示内存中的密码
            if (string.IsNullOrWhiteSpace(this.pbPwd.Password) && !string.IsNullOrWhiteSpace(memoryPwd))
            {
                // With a stored length the box gets that many asterisks, e.g. "6" gives "******";
                // a non-numeric length leaves the box empty but still sets isMemory. Without a
                // stored length the remembered value itself goes into the box.
                if (!string.IsNullOrEmpty(memoryPwdNum))
                {
                    int num = 0;
                    string numStr = string.Empty;
                    if (int.TryParse(memoryPwdNum,out num))
                    {
                        for (int i = 0; i < num; i++)
                        {
                            numStr += "*";
                        }
                    }
                    pbPwd.Password = numStr;
                }
                else
                {
                    pbPwd.Password = memoryPwd;
                }
                // Set after the assignment because assigning Password raises PasswordChanged,
                // which clears isMemory; reversing the order would leave the flag false.
                isMemory = true;
            }
        }

        private void pbPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any change, typed or programmatic, marks the box as user input; code that fills the
            // box must set isMemory afterwards.
            isMemory = false;
        }

        private void pbPwd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //是自动填充的密码时，点击清除，修改为用户自己输入
            if (isMemory)
            {
                // Clearing the box fires PasswordChanged, so isMemory becomes false and the next
                // login uses what the user types.
                this.pbPwd.Password = "";
            }
        }

        #region 窗体初始化
        /// <summary>
        /// 窗体初始化，配置好窗体标题，窗体服务器列表等
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoginGUI_Loaded(object sender, RoutedEventArgs e)
        {
            //读取配置文件，设置窗体标题
            if (!string.IsNullOrEmpty(LocalEnv.ServerInfo.LoginTitle))
            {
                // Only a configured title replaces the title from the XAML.
                this.tbLoginTitle.Text = LocalEnv.ServerInfo.LoginTitle;
            }

            //配置服务器列表
            foreach (var item in LocalEnv.ConfInfo.ServerInfos)
            {
                this.comboBoxServer.Items.Add(item.Name);
            }
            if (this.comboBoxServer.Items.Count > 0)
            {
                // Defaults to the first server; ReadHistory may switch to the remembered one.
                this.comboBoxServer.SelectedIndex = 0;
            }

            //设置登陆信息提示框，进度条等
            this.tbTips.Visibility = Visibility.Collapsed;
            this.pbLoginProcess.Visibility = Visibility.Collapsed;
            // Tips and progress bar start hidden; SetInfo and SetProcess toggle between them
            // later.
            this.tbTips.Text = "";

            //加载历史登录信息
            ReadHistory();
        }

        //读取历史登录信息
        private void ReadHistory()
        {
            //读取历史登录信息
            string userName = IniFileHelper.ReadValue(LoginData, UserName);
            // Empty or missing keys yield blank values, which the checks below treat as nothing
            // remembered.
            string pwd = IniFileHelper.ReadValue(LoginData, Password);
            string serName = IniFileHelper.ReadValue(LoginData, ServerName);
            memoryPwdNum = IniFileHelper.ReadValue(LoginData, Number);

            //用户名
            if (!string.IsNullOrWhiteSpace(userName))
            {
                this.tbUsername.Text = userName;

            }

            //密码（别的用户或别的机器记住的密码解不开，不填充）
            memoryPwd = string.IsNullOrWhiteSpace(pwd) || string.IsNullOrWhiteSpace(userName) ? null : EncrypterHelper.Decrypt(pwd, userName);
            // memoryPwd is only set when both user name and stored password are non-blank, because
            // decryption is keyed by the user name. The box receives only asterisks, while the
            // decrypted value stays in memoryPwd for login.
            if (memoryPwd != null)
            {
                int num = 0;
                string numStr = string.Empty;
                if (int.TryParse(memoryPwdNum, out num))
                {
                    for (int i = 0; i < num; i++)
                    {
                        numStr += "*";
                    }
                }
                pbPwd.Password = numStr;
                // Must follow the assignment above, since setting Password raises PasswordChanged
                // and clears isMemory.
                isMemory = true;
            }

            //根据配置文件里的服务器信息进行配置
            if (!string.IsNullOrEmpty(serName))
            {
                // The remembered server is used only if it still matches a configured name
                // exactly; otherwise the first entry is selected.
                bool hadServer = false;
                foreach (var item in LocalEnv.ConfInfo.ServerInfos)
                {
                    if (item.Name.Equals(serName))
                    {
                        hadServer = true;
                        break;
                    }
                }
                if (hadServer)
                {
                    // Setting Text selects the matching item.
                    this.comboBoxServer.Text = serName;
                }
                else
                {
                    this.comboBoxServer.SelectedIndex = 0;
                }
            }
            else
            {
                this.comboBoxServer.SelectedIndex = 0;
            }
        }

        //将用户名密码写入ini文件，只有当登录成功，勾选记住我才会写入文件
        private void WriteHistory()
        {
            // Runs through the Dispatcher because login() calls this from a thread-pool thread and
            // the checkbox, boxes and combo belong to the UI thread.
            this.Dispatcher.Invoke(delegate
            {
                // A null IsChecked is treated like unchecked and clears all remembered values.
                if (cbRemember.IsChecked.HasValue)
                {
                    //选中记住密码
                    if (cbRemember.IsChecked.Value)
                    {
                        string pwdTmp;
                        //判断是输入的密码还是自动读取的密码
                        if (!isMemory)
                        {
                            // A typed password is passed through getEncryptDic and serialized; an
                            // auto-filled one reuses memoryPwd, the value ReadHistory decrypted
                            // from this same stored form, so both paths give the same kind of
                            // string before Encrypt.
                            pwdTmp = MsgHelper.Serializer(EncrypterHelper.getEncryptDic(this.pbPwd.Password));
                        }
                        else
                        {
                            pwdTmp = memoryPwd;
                        }
                        //密码加密
                        pwdTmp = EncrypterHelper.Encrypt(pwdTmp, this.tbUsername.Text);
                        IniFileHelper.WriteValue(LoginData, UserName, this.tbUsername.Text);
                        IniFileHelper.WriteValue(LoginData, Password, pwdTmp);
                        IniFileHelper.WriteValue(LoginData, ServerName, this.comboBoxServer.Text);
                        // Stores the length of what the box shows; when auto-filled that is the
                        // asterisk string, so a remembered length of 6 is written back as 6.
                        IniFileHelper.WriteValue(LoginData, Number, this.pbPwd.Password.Length.ToString());
                    }
                    else
                    {
                        // Unchecking "remember" blanks all four keys, so the next start restores
                        // nothing.
                        IniFileHelper.WriteValue(LoginData, UserName, string.Empty);
                        IniFileHelper.WriteValue(LoginData, Password, string.Empty);
                        IniFileHelper.WriteValue(LoginData, ServerName, string.Empty);
                        IniFileHelper.WriteValue(LoginData, Number, string.Empty);
                    }
                }
                else
                {
                    IniFileHelper.WriteValue(LoginData, UserName, string.Empty);
                    IniFileHelper.WriteValue(LoginData, Password, string.Empty);
                    IniFileHelper.WriteValue(LoginData, ServerName, string.Empty);
                    IniFileHelper.WriteValue(LoginData, Number, string.Empty);
                }
            });
        }

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Exit goes through LoginHandler rather than closing the window.
            LoginHandler.Instance.AppExit();
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window with the left mouse button.
            this.DragMove();
        }
        private void SetInfo(string str)
        {
            // Ends a login attempt: hides the progress bar, shows the message and restores the
            // login button to its enabled "登录" state. It is called both from the UI thread and
            // from the login worker, hence the dispatcher call.
            Action<string> changeInfo = delegate (string info)
            {
                this.pbLoginProcess.Visibility = Visibility.Collapsed;
                this.tbTips.Visibility = Visibility.Visible;
                this.tbTips.Text = info;
                this.btnLogin.Content = "登录";
                this.btnLogin.IsEnabled = true;
            };
            this.tbTips.Dispatcher.Invoke(changeInfo, System.Windows.Threading.DispatcherPriority.Normal, new object[] { str });
        }
        

        /// <summary>
        /// 登录按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The button caption doubles as a mode switch: after a 5011 response with strength
            // checking on, it reads "修改密码" and a click opens the password-change window instead of
            // logging in.
            if (this.btnLogin.Content.Equals("修改密码"))
            {
                this.Hide();
                // Sets the selected server in LocalEnv before opening UpdatePasswordWin, as the
                // normal login path does.
                foreach (var item in LocalEnv.ConfInfo.ServerInfos)
                {
                    if (item.Name.Equals(comboBoxServer.Text))
                    {
                        LocalEnv.UserInfo.ServerInfo = item;
                        LocalEnv.ServerInfo = item;
                        break;
                    }
                }
                UpdatePasswordWin updatePasswordWin = new UpdatePasswordWin(tbUsername.Text.Trim());
                updatePasswordWin.Show();
                this.Close();
                return;
            }
            //禁用登录按钮，启动登陆线程
            btnLogin.IsEnabled = false;
            btnLogin.Content = "正在登录...";
            if (string.IsNullOrWhiteSpace(tbUsername.Text))
            {
                SetInfo("用户名为空，请填写完整");
                return;
            }
            if (string.IsNullOrWhiteSpace(pbPwd.Password))
            {
                SetInfo("密码为空，请重新输入");
                return;
            }

            //将用户名密码等信息保存到全局配置中
            LocalEnv.UserInfo.UserName = this.tbUsername.Text;
            // For an auto-filled box this is only the asterisks and is replaced below.
            LocalEnv.UserInfo.Password = this.pbPwd.Password;

            //初始化log.config
            LoggerFactory.Instance().ConfigureClassic(LocalEnv.LogInfo.LogPath, LocalEnv.LogInfo.LogLevel);

            // The remembered value is sent instead of the placeholder, and login() passes isMemory
            // to LoginHandler so it can tell the two cases apart.
            if (isMemory)
            {
                LocalEnv.UserInfo.Password = memoryPwd;
            }

            //根据服务器列表控件的值来修改全局配置中的服务器地址
            foreach (var item in LocalEnv.ConfInfo.ServerInfos)
            {
                // If no configured name matches the combo text, LocalEnv.ServerInfo keeps its
                // previous value.
                if (item.Name.Equals(comboBoxServer.Text))
                {
                    LocalEnv.UserInfo.ServerInfo = item;
                    LocalEnv.ServerInfo = item;
                    break;
                }
            }

            // The request runs off the UI thread so the window stays responsive; login() touches
            // controls only through dispatcher calls.
            ThreadPool.QueueUserWorkItem(delegate
            {
                login();
            });
        }

        private void login()
        {
            //设置登录进度条到10
            SetProcess(10);

            // Progress runs 10, 20 before the request, 40 after it, then 60 and 80 while Window1
            // is built.
            SetProcess(20);
            //发起登录请求
            LoginResult result = LoginHandler.Instance.Login(LocalEnv.UserInfo.UserName, LocalEnv.UserInfo.Password, isMemory,LocalEnv.ServerInfo);

            SetProcess(40);
            // A null result is reported as a connection failure.
            if (result != null)
            {
                //登录成功
                if ("0001".Equals(result.Code ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    //将用户名密码等信息写入ini文件
                    WriteHistory();

                    //登陆成功之后要把用户id，公共的服务器，客户端配置信息等放入全局的配置文件中
                    LocalEnv.UserInfo.UserId = result.userId;
                    LocalEnv.UserInfo.FullName = result.Name;
                    LocalEnv.UserInfo.Termids = result.accountTermIds;
                    // An empty product list defaults to "BOND".
                    LocalEnv.UserInfo.prods = string.IsNullOrEmpty(result.prods) ? "BOND" : result.prods;

                    DateTime dt = DateTimeEx.GetDatetime(result.ServerTime);
                    // Offset of the server clock from the local clock in ticks of 100 ns; a server
                    // 2 seconds ahead gives 20,000,000.
                    LocalEnv.ServerInfo.Add_ServerTicks = dt.Ticks - DateTime.Now.Ticks;

                    //初始化User窗口
                    this.Dispatcher.Invoke(delegate {
                        // Window1 must be created on the UI thread; Loaded is hooked before Show
                        // so the login window hides once it appears, and MainWindow is moved to
                        // Window1.
                        SetProcess(60);
                        window1 = new Window1();
                        window1.Loaded += Window1_Loaded;
                        window1.Initialize();
                        Application.Current.MainWindow = window1;
                        SetProcess(80);
                        window1.Show();
                    });
                }
                //展示错误信息
                else
                {
                    //如果配置文件要求密码强度验证
                    if (LocalEnv.ConfInfo.IsCheckPassWordStrength)
                    {
                        // With strength checking on, code 5011 shows a "password too simple"
                        // message and switches the button into password-change mode; other codes
                        // show their text from ConstCode.
                        if ("5011".Equals(result.Code))
                        {
                            // Same as SetInfo except for the button caption.
                            Action<string> changeInfo = delegate (string info)
                            {
                                this.pbLoginProcess.Visibility = Visibility.Collapsed;
                                this.tbTips.Visibility = Visibility.Visible;
                                this.tbTips.Text = info;
                                this.btnLogin.Content = "修改密码";
                                this.btnLogin.IsEnabled = true;
                            };
                            this.tbTips.Dispatcher.Invoke(changeInfo, System.Windows.Threading.DispatcherPriority.Normal, new object[] { "密码过于简单，请重新设定" });
                        }
                        else {
                            SetInfo(ConstCode.Instance.getMsg(result.Code));
                        }
                    }
                    else
                    {
                        //没有勾选密码强度验证，且是5011直接登录
                        if ("5011".Equals(result.Code))
                        {
                            //将用户名密码等信息写入ini文件
                            WriteHistory();

                            //登陆成功之后要把用户id，公共的服务器，客户端配置信息等放入全局的配置文件中
                            LocalEnv.UserInfo.UserId = result.userId;
                            LocalEnv.UserInfo.FullName = result.Name;
                            LocalEnv.UserInfo.Termids = result.accountTermIds;
                            LocalEnv.UserInfo.prods = string.IsNullOrEmpty(result.prods) ? "BOND" : result.prods;

                            DateTime dt = DateTimeEx.GetDatetime(result.ServerTime);
                            LocalEnv.ServerInfo.Add_ServerTicks = dt.Ticks - DateTime.Now.Ticks;

                            //初始化User窗口
                            this.Dispatcher.Invoke(delegate {
                                SetProcess(60);
                                window1 = new Window1();
                                window1.Loaded += Window1_Loaded;
                                window1.Initialize();
                                Application.Current.MainWindow = window1;
                                SetProcess(80);
                                window1.Show();
                            });
                        }
                        else {
                            SetInfo(ConstCode.Instance.getMsg(result.Code));
                        }
                    }
                }
            }
            else
            {
                SetInfo("无法连接到服务器");
            }
        }

        /// <summary>
        /// 设置进度条进度
        /// </summary>
        /// <param name="v"></param>
        private void SetProcess(double v)
        {
            // Invoke is synchronous, so the worker waits until the bar is updated; showing the bar
            // hides the tip text.
            this.pbLoginProcess.Dispatcher.Invoke(delegate {
                //改变进度条
                this.tbTips.Visibility = Visibility.Collapsed;
                this.pbLoginProcess.Visibility = Visibility.Visible;
                this.pbLoginProcess.Value = v;
            });
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the label toggles the server drop-down.
            comboBoxServer.IsDropDownOpen = !comboBoxServer.IsDropDownOpen;
        }
    }
}
