/*
 * A generic draggable host window. Callers put any UI element into its content area through
 * CustomContent and set the header text through CustomTitle, and both read and write the named
 * XAML elements directly. When the window closes, by the close button or otherwise, the Closed
 * handler returns focus to the owner window if one was assigned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALMETEC.Frame.UI
{
    /// <summary>
    /// 通用打开窗体
    /// </summary>
    public partial class OpenFormGUI : Window
    {
        public OpenFormGUI()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 自定义内容相关
        /// </summary>
        public UIElement CustomContent
        {
            set
            {
                // A Border holds a single child, so assigning replaces any earlier content.
                bContent.Child = value;
            }
            get
            {
                return bContent.Child;
            }
        }

        public string CustomTitle
        {
            set
            {
                tbTitle.Text = value;
            }
            get
            {
                return tbTitle.Text;
            }
        }

        /// <summary>
        /// 关闭关闭后将焦点回归给UI_Main 主窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, System.EventArgs e)
        {
            if (Owner != null)
            {
                Owner.Focus();
            }
        }
    }
}
