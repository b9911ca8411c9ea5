/*
 * A draggable password-change window for the user name given to its constructor. The two LostFocus
 * handlers give early feedback in tbTips. btn_Ok_Click repeats the same checks in full before
 * calling UpdatePassword, which asks LoginHandler to change the password on LocalEnv.ServerInfo
 * and turns the returned code into a message. After a successful change, or a click on either
 * return button, the window hides, opens a new LoginGUI and closes itself. Every check compares
 * trimmed passwords, so leading and trailing spaces are ignored.
 */
using RALMETEC.Frame.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALMETEC.Frame.UI
{
    /// <summary>
    /// UpdatePasswordWin.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePasswordWin : Window
    {
        public UpdatePasswordWin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before the user name is
        /// stored.
        /// </summary>
        public UpdatePasswordWin(string userName): this()
        {
            this._userName = userName;
        }

        /// <summary>
        /// 修改用户密码的用户名
        /// </summary>
        private string _userName = null;

        // 失去焦点 (再次输入的新密码验证)
        private void Pb_newPwd_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only an exact MEDIUM result from CheckPasswordStrength passes. Any other strength
            // value is rejected with the length and character-class hint.
            if (LoginVerificationHelper.CheckPasswordStrength(this.pb_newPwd.Password.Trim()) != LoginVerificationHelper.PasswordStrength.MEDIUM)
            {
                this.tbTips.Visibility = Visibility.Visible;
                this.tbTips.Text = "密码长度为8位以上（含8位），且必须包括字母、数字和至少一个特殊字符";
                return;
            }
            // Checked after strength, so a weak password shows the strength hint first even when
            // it also equals the old one.
            if (this.pb_newPwd.Password.Trim() == this.pb_oldPwd.Password.Trim())
            {
                this.tbTips.Visibility = Visibility.Visible;
                this.tbTips.Text = "新密码与原密码相同";
                this.pb_newPwd.Focus();
                return;
            }
            this.tbTips.Visibility = Visibility.Hidden;
            this.tbTips.Text = " ";
        }

        // 失去焦点 (再次输入的新密码是否一致)
        private void Pb_againNewPwd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (LoginVerificationHelper.CheckPasswordStrength(this.pb_againNewPwd.Password.Trim()) != LoginVerificationHelper.PasswordStrength.MEDIUM)
            {
                this.tbTips.Visibility = Visibility.Visible;
                this.tbTips.Text = "密码长度为8位以上（含8位），且必须包括字母、数字和至少一个特殊字符";
                this.pb_againNewPwd.Focus();
                return;
            }
            // The strength check on the confirmation runs first, so the mismatch message only
            // appears once the confirmation itself is strong enough.
            if (this.pb_newPwd.Password.Trim() != this.pb_againNewPwd.Password.Trim())
            {
                this.tbTips.Visibility = Visibility.Visible;
                this.tbTips.Text = "二次输入的新密码不一致";
                this.pb_againNewPwd.Focus();
                return;
            }
            this.tbTips.Visibility = Visibility.Hidden;
            this.tbTips.Text = " ";
        }

        private void Pb_newPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {

        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 返回登录页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_return_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            // The new LoginGUI is shown before this window closes. With WPF's default shutdown
            // mode, the application therefore still has an open window when this one goes away.
            LoginGUI lg = new LoginGUI();
            lg.Show();
            this.Close();
        }

        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            // A blank or whitespace-only old password stops here and moves focus to its box.
            if (string.IsNullOrWhiteSpace(this.pb_oldPwd.Password.Trim()))
            {
                this.tbTips.Visibility = Visibility.Visible;
                this.tbTips.Text = "请输入原密码";
                this.pb_oldPwd.Focus();
                return;
            }
            // The checks below run in the same order as the LostFocus handlers. Each returns at
            // the first failure and puts focus on the offending box, so the user sees one tip at a
            // time.
            if (LoginVerificationHelper.CheckPasswordStrength(this.pb_newPwd.Password.Trim()) != LoginVerificationHelper.PasswordStrength.MEDIUM)
            {
                this.tbTips.Visibility = Visibility.Visible;
                this.tbTips.Text = "密码长度为8位以上（含8位），且必须包括字母、数字和至少一个特殊字符";
                this.pb_newPwd.Focus();
                return;
            }
            if (this.pb_newPwd.Password.Trim() == this.pb_oldPwd.Password.Trim())
            {
                this.tbTips.Visibility = Visibility.Visible;
                this.tbTips.Text = "新密码与原密码相同";
                this.pb_newPwd.Focus();
                return;
            }
            if (LoginVerificationHelper.CheckPasswordStrength(this.pb_againNewPwd.Password.Trim()) != LoginVerificationHelper.PasswordStrength.MEDIUM)
            {
                this.tbTips.Visibility = Visibility.Visible;
                this.tbTips.Text = "密码长度为8位以上（含8位），且必须包括字母、数字和至少一个特殊字符";
                this.pb_againNewPwd.Focus();
                return;
            }
            if (this.pb_newPwd.Password.Trim() != this.pb_againNewPwd.Password.Trim())
            {
                this.tbTips.Visibility = Visibility.Visible;
                this.tbTips.Text = "二次输入的新密码不一致";
                this.pb_againNewPwd.Focus();
                return;
            }
            this.tbTips.Visibility = Visibility.Hidden;
            this.tbTips.Text = " ";
            string msg;

            // 登录校验
            bool isSuccess = this.UpdatePassword(this.pb_oldPwd.Password.Trim(), this.pb_newPwd.Password.Trim(), out msg);

            if (isSuccess)
            {
                this.Hide();
                LoginGUI lg = new LoginGUI();
                lg.Show();
                this.Close();
                this.tbTips.Visibility = Visibility.Hidden;
            }
            else
            {
                // On failure the window stays open and the message from UpdatePassword replaces
                // the tip text.
                this.tbTips.Visibility = Visibility.Visible;
                this.tbTips.Text = msg;
            }
        }

        /// <summary>
        /// 更新密码
        /// </summary>
        private bool UpdatePassword(string oldPassword, string newPassword, out string message)
        {
            bool isSuccess = false;
            message = "";
            // A null result is reported as being unable to reach the server; otherwise Code
            // selects the outcome.
            LoginResult loginResult = LoginHandler.Instance.UpdatePassword(this._userName, oldPassword, newPassword, LocalEnv.ServerInfo);


            if (loginResult != null)
            {
                // Codes are compared case-insensitively, and a null Code becomes empty, so it
                // falls through to the generic failure text. Only "0000" counts as success and
                // leaves message empty. "5010" passes the server's own Msg through, and any
                // unlisted code gives the generic failure message.
                if ("0000".Equals(loginResult.Code ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    isSuccess = true;
                }
                else if ("5006".Equals(loginResult.Code ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    message = "user does not exist";
                }
                else if ("5005".Equals(loginResult.Code ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    message = "user name can not be empty";
                }
                else if ("5008".Equals(loginResult.Code ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    message = "no product permission";
                }
                else if ("5009".Equals(loginResult.Code ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    message = "原密码错误";
                }
                else if ("5010".Equals(loginResult.Code ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    message = loginResult.Msg;
                }
                else
                {
                    message = "修改密码失败";
                }
            }
            else
            {
                message = "无法连接到服务器";
            }
            return isSuccess;
        }

        /// <summary>
        /// Behaves like btn_return_Click: it goes back to a fresh login window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            LoginGUI lg = new LoginGUI();
            lg.Show();
            this.Close();
        }
    }
}
