/*
 * Shows a message with three buttons. Each one closes the window and then raises its own event:
 * MClosed, Reserve or Add. The reserve button appears only when the configuration enables it.
 */
using RALMETEC.Frame.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALMETEC.Frame.UI
{
    /// <summary>
    /// MessageBoxGUI3.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoxGUI3 : Window
    {
        public bool IsOk = false;
        public event Action MClosed;
        public event Action Add;
        public event Action Reserve;

        public MessageBoxGUI3()
        {
            InitializeComponent();

            //是否展示预约按钮
            if (LocalEnv.ConfInfo.IsShowReserveButton)
            {
                // Visibility is fixed at construction from LocalEnv.ConfInfo.IsShowReserveButton.
                this.reserver.Visibility = Visibility.Visible;
            }
            else
            {
                this.reserver.Visibility = Visibility.Collapsed;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public void setWarnMsg(string warnMsg)
        {
            tbMsg.Text = warnMsg;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The window closes before the event runs, so handlers act with the dialog already
            // gone; with no subscribers nothing is raised.
            Close();
            this.MClosed?.Invoke();
        }

        private void reserver_Click(object sender, RoutedEventArgs e)
        {
            Close();
            this.Reserve?.Invoke();
        }

        private void add_Click(object sender, RoutedEventArgs e)
        {
            Close();
            this.Add?.Invoke();
        }
    }
}
