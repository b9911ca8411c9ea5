/*
 * Startup handler: local settings are loaded first, then the login window is shown without
 * blocking, so startup returns right after Show.
 */
using System.Windows;
using RALMETEC.Frame.UI;
using RALMETEC.Frame.Utils;

namespace RALMETEC.Frame
{
    /// <summary>
    /// 读取 App.config 后打开登录窗体；登录窗体、修改密码窗体与主窗体之间来回切换，
    /// 由 LoginHandler.AppExit（关闭按钮、主窗体关闭、强制退出）显式结束程序
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            LocalEnv.Load();
            new LoginGUI().Show();
        }
    }
}
