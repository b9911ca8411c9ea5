/*
 * A draggable confirmation window that shows the message passed to setWarnMsg and reports which
 * button the user pressed. Both button handlers first set DialogResult when the thread is modal,
 * then close the window, then record the choice in IsOk and raise events. Cancel raises MClosed.
 * OK raises MOK and then OnOk, so Data must be assigned before the user clicks OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALMETEC.Frame.UI
{
    /// <summary>
    /// MessageBoxGUI.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoxGUI : Window
    {
        public MessageBoxGUI()
        {
            InitializeComponent();
        }

        public event Action MClosed;
        public event Action MOK;
        public event Action<object> OnOk;
        /// <summary>
        /// Passed unchanged to OnOk subscribers when OK is clicked.
        /// </summary>
        public object Data;
        public bool IsOk;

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
            try
            {
                // Setting DialogResult on a window shown with ShowDialog closes it and makes
                // ShowDialog return that value. On a window that is not a dialog WPF throws, and
                // the empty catch discards the exception.
                if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)//判断窗体是否是以ShowDialog模式打开的
                {
                    DialogResult = false; 
                }
            }
            catch
            {

            }
            Close();
            IsOk = false;
            if (MClosed != null)
                MClosed();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)//判断窗体是否是以ShowDialog模式打开的
                {
                    DialogResult = true;
                }
            }
            catch
            {

            }
            Close();
            IsOk = true;
            if (MOK != null)
                MOK();
            if (OnOk != null)
                OnOk(Data);
        }
    }
}
