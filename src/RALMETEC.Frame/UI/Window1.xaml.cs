/*
 * Top-level window. Its constructor fills the title, icon and user and server labels from
 * LocalEnv, Initialize starts the client update check, and closing the window calls LoginHandler's
 * AppExit.
 */
using RALMETEC.Frame.Update;
using RALMETEC.Frame.Utils;
using System;
using System.Windows;

namespace RALMETEC.Frame.UI
{
    /// <summary>
    /// 主窗体：登录成功后由 LoginGUI 打开
    /// </summary>
    public partial class Window1 : Window
    {
        public Window1()
        {
            // This must run before the next lines, because it creates tbUser and tbServer from the
            // XAML.
            InitializeComponent();
            this.Title = LocalEnv.ServerInfo.AppName;
            this.Icon = LocalEnv.ServerInfo.AppImage;
            this.tbUser.Text = "用户：" + LocalEnv.UserInfo.FullName;
            this.tbServer.Text = "服务器：" + LocalEnv.ServerInfo.Name;
        }

        /// <summary>
        /// 登录后初始化：检查客户端更新
        /// </summary>
        public void Initialize()
        {
            ClientUpdate.Instance.UpdateClient();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            LoginHandler.Instance.AppExit();
        }
    }
}
