/*
 * Code-behind for a user control that does nothing beyond loading its XAML layout.
 */
using RALMETEC.Frame.Utils;
using System.Windows;
using System.Windows.Controls;

namespace RALMETEC.Frame.UI
{
    /// <summary>
    /// MessageBoxUI.xaml 的交互逻辑
    /// 提示信息 窗体
    /// </summary>
    public partial class MessageBoxUI : UserControl
    {
        public MessageBoxUI()
        {
            InitializeComponent();
        }
    }
}
