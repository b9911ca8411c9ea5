// 替身：MDT.Tools.Wpf.AutoUpdater.DiyMessageBox 的更新提示框（确定/取消）
using System.Windows;

namespace MDT.Tools.Wpf.AutoUpdater.DiyMessageBox
{
    public enum ResultBox
    {
        OK,
        Cancel
    }

    public partial class MessageBoxOkCancel : Window
    {
        public ResultBox resultBox = ResultBox.Cancel;

        public MessageBoxOkCancel()
        {
            InitializeComponent();
        }

        /// <summary>强制更新：只留确定</summary>
        public void ForceChange()
        {
            btnCancel.Visibility = Visibility.Collapsed;
            tbMsg.Text = "当前版本过低，必须更新后才能使用。";
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            resultBox = ResultBox.OK;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            resultBox = ResultBox.Cancel;
            Close();
        }
    }
}
