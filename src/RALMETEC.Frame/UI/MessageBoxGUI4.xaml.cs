/*
 * Asks how many times to clone and reports the number through CloneCountEvent. Digit-only input is
 * enforced on typing, and each text change clamps the value to between 1 and
 * LocalEnv.ConfInfo.CloneOrderCount, keeping the last valid value in CloneCount. Confirm, by
 * button or Enter, closes the dialog and raises the event with that value.
 */
using RALMETEC.Frame.Utils;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALMETEC.Frame.UI
{
    /// <summary>
    /// MessageBoxGUI4.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoxGUI4 : Window
    {
        /// <summary>
        /// 克隆次数
        /// </summary>
        private int CloneCount = 1;
        /// <summary>
        /// 确认克隆次数事件
        /// </summary>
        public event Action<int> CloneCountEvent;

        public MessageBoxGUI4()
        {
            InitializeComponent();
            this.Loaded += MessageBoxGUI4_Loaded;
        }

        /// <summary>
        /// Focuses the count box with the caret at the end, so the user can type at once.
        /// </summary>
        private void MessageBoxGUI4_Loaded(object sender, RoutedEventArgs e)
        {
            //焦点放在输入框
            tbCopyCount.Focus();
            //光标放在输入框最后
            tbCopyCount.SelectionStart = tbCopyCount.Text.Length;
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
            this.Close();
        }

        /// <summary>
        /// Empty text does nothing; otherwise CloneCount, the last clamped value, is sent rather
        /// than re-parsing the box.
        /// </summary>
        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            //判断数量是否不为空
            if (!string.IsNullOrWhiteSpace(this.tbCopyCount.Text))
            {
                this.Close();
                CloneCountEvent?.Invoke(CloneCount);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region 控制只能输入大于0的整数
        /// <summary>
        /// With CloneOrderCount 10, "25" becomes "10" and "0" becomes "1"; text too long for an
        /// int, such as "99999999999", reverts to the current CloneCount. Rewriting Text re-enters
        /// this handler, but the clamped value parses back to itself, so it settles. Empty text
        /// leaves CloneCount as it was.
        /// </summary>
        private void tbCopyCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            if (!string.IsNullOrEmpty(tbCopyCount.Text))
            {
                //是整数的时候
                if (int.TryParse(tbCopyCount.Text, out value))
                {
                    if (value > LocalEnv.ConfInfo.CloneOrderCount)
                    {
                        value = LocalEnv.ConfInfo.CloneOrderCount;
                    }
                    if (value <= 0)
                    {
                        value = 1;
                    }
                    CloneCount = value;
                    tbCopyCount.Text = value.ToString();
                    //光标设置到text最后
                    tbCopyCount.SelectionStart = tbCopyCount.Text.Length;
                }
                else
                {
                    //不是整数（粘贴的文字或超出范围）时恢复为当前次数
                    tbCopyCount.Text = CloneCount.ToString();
                }
            }
        }

        private void tbCopyCount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9]+");
            // Rejects any typed text with a non-digit, so minus signs and spaces never arrive;
            // pasted text is not filtered here and is handled by TextChanged.
            e.Handled = re.IsMatch(e.Text);
        }

        private void tbCopyCount_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter confirms like the button; the handler ignores its arguments, so null is
                // passed.
                btnConfirm_Click(null, null);
            }
        }
        #endregion
    }
}
