/*
 * Edits the proxy verification settings held in Conf.Metadata(): three global values (retry count,
 * timeout in ms, source count) shown in text boxes, and the verifies list shown in datalist. Each
 * change goes to the in-memory configuration and is then written with Conf.Update, and refresh
 * rebinds the grid afterwards. The row chosen in the grid is tracked with its index in verifies,
 * and the add, update, delete and enable handlers act on it. The global values are stored by
 * save_Click after confirmation, or by Window_Closing when they pass its checks.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvnoTia.Configs;
using EvnoTia.Dao;
using EvnoTia.Model;

namespace EvnoTia.View
{
    /// <summary>
    /// VerifySet.xaml 的交互逻辑
    /// </summary>
    public partial class VerifySet : Window
    {
        public VerifySet(VerifyLoad data)
        {
            InitializeComponent();
            // The boxes start from the stored global values; refresh then fills the grid and the
            // enabled count.
            this.retryTimes.Text = Conf.Metadata().verifyReTryTimes.ToString();
            this.timeoutMs.Text = Conf.Metadata().verifyTimeOut.ToString();
            this.sourceTarget.Text = Conf.Metadata().verifyTimes.ToString();
            refresh();
        }

        /// <summary>
        /// Checks the inputs in a fixed order and stops at the first failure with a modal message;
        /// the global retry, timeout and source boxes are checked too because their values are
        /// copied into the entry.
        /// </summary>
        public void addUrl_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(url.Text))
            {
                MyMessageBox.ShowDialog("验证Url不能为空");
                return;
            }

            if (!IsInt(this.retryTimes.Text))
            {
                MyMessageBox.ShowDialog("重试次数必须大于0的整数");
                return;
            }

            if (!IsInt(this.interval.Text))
            {
                MyMessageBox.ShowDialog("间隔时间必须大于0的整数且大于1000(1秒)");
                return;
            }

            if (!IsInt(this.timeoutMs.Text))
            {
                MyMessageBox.ShowDialog("验证超时时间必须大于0的整数且大于1000(1秒)");
                return;
            }
            if (!IsInt(this.sourceTarget.Text))
            {
                MyMessageBox.ShowDialog("代理源数量必须大于0的整数且大于1");
                return;
            }

            // Reached only after IsInt, so the parse cannot throw; an interval of "500" passes
            // IsInt but is stopped here.
            if (Int32.Parse(this.interval.Text) < 1000)
            {
                MyMessageBox.ShowDialog("间隔时间必须大于1000(1秒)");
                return;
            }

            if (Int32.Parse(this.timeoutMs.Text) < 1000)
            {
                MyMessageBox.ShowDialog("验证超时时间必须大于1000(1秒)");
                return;
            }

            if (Int32.Parse(this.sourceTarget.Text) < 1)
            {
                MyMessageBox.ShowDialog("代理源数量必须大于1");
                return;
            }

            if (string.IsNullOrWhiteSpace(note.Text))
            {
                MyMessageBox.ShowDialog("描述信息不能为空");
                return;
            }

            // A three-state check box can report null, and .Value is read from both boxes below,
            // so both must be definite.
            if (this.http.IsChecked == null || this.https.IsChecked == null)
            {
                MyMessageBox.ShowDialog("http或者https必须选择其一");
                return;
            }

            if (string.IsNullOrWhiteSpace(this.statusCode.Text))
            {
                MyMessageBox.ShowDialog("响应码不能为空");
                return;
            }

            // The non-modal Show with an empty callback returns at once, so the method ends while
            // the message is still open.
            if (this.http.IsChecked == false && this.https.IsChecked == false)
            {
                MyMessageBox.Show("至少选择一个验证模式", (a, b) =>
                {

                });
                return;

            }
            // With no selection a new entry is appended; otherwise the fields of
            // verifies[selectedIndex] are overwritten in place, so the entry keeps its position
            // and any property not set here, such as Id.
            if (selectedRow == null)
            {
                Verify v = new Verify
                {
                    Interval = Int32.Parse(this.interval.Text.Trim()),
                    Url = this.url.Text,

                    Enable = this.isEnable.IsChecked.Value,

                    Note = note.Text,

                    Http = this.http.IsChecked.Value,

                    Https = this.https.IsChecked.Value,

                    RetryTimes = Int32.Parse(this.retryTimes.Text),

                    TimeoutMs = Int32.Parse(this.timeoutMs.Text),

                    SourceTarget = Int32.Parse(this.sourceTarget.Text),

                    StatusCode = this.statusCode.Text
                };

                Conf.Metadata().verifies.Add(v);
                Conf.Update();

            }
            else
            {
                Conf.Metadata().verifies[selectedIndex].Note = note.Text;
                Conf.Metadata().verifies[selectedIndex].Url = this.url.Text;
                Conf.Metadata().verifies[selectedIndex].Enable = this.isEnable.IsChecked.Value;
                Conf.Metadata().verifies[selectedIndex].Http = this.http.IsChecked.Value;
                Conf.Metadata().verifies[selectedIndex].Https = this.https.IsChecked.Value;
                Conf.Metadata().verifies[selectedIndex].Interval = Int32.Parse(this.interval.Text);
                Conf.Metadata().verifies[selectedIndex].RetryTimes = Int32.Parse(this.retryTimes.Text);
                Conf.Metadata().verifies[selectedIndex].SourceTarget = Int32.Parse(this.sourceTarget.Text);
                Conf.Metadata().verifies[selectedIndex].StatusCode = this.statusCode.Text;
                Conf.Metadata().verifies[selectedIndex].TimeoutMs = Int32.Parse(this.timeoutMs.Text);
                Conf.Update();
            }
            refresh();

        }

        public void UpdUrl_Click(object sender, RoutedEventArgs e)
        {
            if (selectedRow == null)
            {
                MyMessageBox.ShowDialog("请先选择要修改的验证Url");
                return;
            }
            // The modal dialog blocks until it closes, so Conf.Update and refresh run after any
            // changes it made to the objects passed in.
            new AddVerifyUrl(selectedRow, Conf.Metadata().verifies).ShowDialog();
            Conf.Update();
            refresh();
        }


        public void DelUrl_Click(object sender, RoutedEventArgs e)
        {
            if (selectedRow == null)
            {
                MyMessageBox.ShowDialog("请先选择要删除的验证Url");
                return;
            }
            // Copied to a local because the confirmation is non-modal: the callback runs later,
            // when selectedRow may point at another row or be null.
            Verify row = selectedRow;
            MyMessageBoxCan.Show("确定要删除选中的验证Url吗", (a, b) =>
            {
                if (b.Result == "Yes")
                {
                    // The list is written before ChecksIPThread.refreshVerify is called, and the
                    // grid is rebuilt last.
                    Conf.Metadata().verifies.Remove(row);
                    Conf.Update();
                    ChecksIPThread.refreshVerify();
                    refresh();
                }
            });
        }

        public void save_Click(object sender, RoutedEventArgs e)
        {
            // The non-modal message lets the method return at once; the box is reset to the
            // default only if the user clicks the message's Yes button, since only that raises the
            // callback.
            if (!IsInt(this.retryTimes.Text))
            {
                MyMessageBox.Show("重试次数必须大于0的整数且小于10", (o, s) =>
                  {
                      this.retryTimes.Text = "3";
                  });

                return;
            }
            // IsInt already rejects 0 and below, so retries are limited to 1 through 10; "11"
            // passes IsInt and is stopped here.
            if (Int32.Parse(this.retryTimes.Text) < 0 || Int32.Parse(this.retryTimes.Text) > 10)
            {
                MyMessageBox.ShowDialog("重试次数必须大于0的整数且小于10");
                return;
            }


            if (!IsInt(this.interval.Text))
            {
                MyMessageBox.Show("间隔时间必须大于0的整数且大于1000(1秒)", (o, s) =>
                {
                    this.interval.Text = "1000";
                });
                return;
            }

            if (!IsInt(this.timeoutMs.Text))
            {
                MyMessageBox.Show("验证超时时间必须大于0的整数且大于1000(1秒)", (o, s) =>
                {
                    this.timeoutMs.Text = "1000";
                });
                return;
            }
            if (!IsInt(this.sourceTarget.Text))
            {
                MyMessageBox.Show("代理源数量必须大于0的整数且大于1", (o, s) =>
                {
                    this.sourceTarget.Text = "1";
                });

                return;
            }

            if (Int32.Parse(this.interval.Text) < 1000)
            {
                MyMessageBox.Show("间隔时间必须大于1000(1秒)", (o, s) =>
                {
                    this.interval.Text = "1000";
                });
                return;
            }

            if (Int32.Parse(this.timeoutMs.Text) < 1000)
            {
                MyMessageBox.Show("验证超时时间必须大于1000(1秒)", (o, s) =>
                {
                    this.timeoutMs.Text = "1000";
                });
                return;
            }

            if (Int32.Parse(this.sourceTarget.Text) < 1)
            {
                MyMessageBox.Show("代理源数量必须大于1", (o, s) =>
                {
                    this.sourceTarget.Text = "1";
                });
                return;
            }


            // Values are written only on "Yes"; on "No", which the dialog also raises on close, the
            // boxes go back to the saved values, so closing the window does not store them.
            MyMessageBoxCan.Show("是否要保存当前数据", (r, g) =>
            {
                if (g.Result == "Yes")
                {
                    Conf.Metadata().verifyReTryTimes = Int32.Parse(this.retryTimes.Text);
                    Conf.Metadata().verifyTimeOut = Int32.Parse(this.timeoutMs.Text);
                    Conf.Metadata().verifyTimes = Int32.Parse(this.sourceTarget.Text);
                    Conf.Update();

                }
                else
                {
                    this.retryTimes.Text = Conf.Metadata().verifyReTryTimes.ToString();
                    this.timeoutMs.Text = Conf.Metadata().verifyTimeOut.ToString();
                    this.sourceTarget.Text = Conf.Metadata().verifyTimes.ToString();
                }
            });


        }

        /// <summary>
        /// 当前选择的行
        /// </summary>
        private Verify selectedRow = null;
        /// <summary>
        /// Set together with selectedRow; -1 when nothing is selected, and addUrl_Click and
        /// isEnable_Click index verifies with it.
        /// </summary>
        private int selectedIndex = -1;

        /// <summary>
        /// 选中行：记下它和它在 verifies 中的位置
        /// </summary>
        public void datalist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedRow = datalist.SelectedItem as Verify;
            // Looked up in the full verifies list, not in the grid's filtered copy: with verifies
            // [A with empty Id, B], the grid shows only B at position 0, while B is at 1 in
            // verifies.
            selectedIndex = selectedRow == null ? -1 : Conf.Metadata().verifies.IndexOf(selectedRow);
            if (selectedRow != null)
            {
                // Shows the selected entry's Enable in the shared check box, which isEnable_Click
                // then toggles for that row.
                this.isEnable.IsChecked = selectedRow.Enable;
            }
        }

        /// <summary>
        /// 右键监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void datalist_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the right click handled stops it from routing further.
            e.Handled = true;
        }


        /// <summary>
        /// 检查是否为int型其中大于0
        /// </summary>
        /// <param name="inString"></param>
        /// <returns></returns>
        public static bool IsInt(string inString)
        {
            // Only text that parses as a positive int passes: "5" and " 5" pass, while "0", "-3",
            // "1.5" and "3000000000" (too large for int) fail.
            if (string.IsNullOrWhiteSpace(inString))
            {
                return false;
            }
            return int.TryParse(inString, out _) && Int32.Parse(inString) > 0;
        }

        public void isEnable_Click(object sender, RoutedEventArgs e)
        {
            if (selectedRow == null)
            {
                return;
            }
            // Changes only the in-memory list; it reaches disk with the next Conf.Update, for
            // example in Window_Closing.
            selectedRow.Enable = !selectedRow.Enable;
            Conf.Metadata().verifies[selectedIndex].Enable = selectedRow.Enable;
            ChecksIPThread.refreshVerify();
            refresh();
        }

        public void Window_Closing(object sender, CancelEventArgs e)
        {
            // Values outside save_Click's limits (retries 1 to 10, timeout from 1000) are not stored.
            if (!IsInt(this.retryTimes.Text) || !IsInt(this.timeoutMs.Text) || !IsInt(this.sourceTarget.Text)
                || Int32.Parse(this.retryTimes.Text) > 10 || Int32.Parse(this.timeoutMs.Text) < 1000)
            {
                return;
            }
            // Stores without asking, so values typed in the boxes but never confirmed in
            // save_Click are still written on close when they are in range.
            Conf.Metadata().verifyReTryTimes = Int32.Parse(this.retryTimes.Text);
            Conf.Metadata().verifyTimeOut = Int32.Parse(this.timeoutMs.Text);
            Conf.Metadata().verifyTimes = Int32.Parse(this.sourceTarget.Text);
            Conf.Update();
        }

        public void refresh()
        {
            // A new list is built on each call, so the grid shows a snapshot; entries with an
            // empty Id are hidden from both the grid and the count, so three entries, one with an
            // empty Id and two others enabled, give a count of 2.
            this.datalist.ItemsSource = Conf.Metadata().verifies.Where(t => t.Id != Guid.Empty).ToList();
            this.verifyEnable.Content = "验证列表(" + Conf.Metadata().verifies.Where(t => t.Id != Guid.Empty).Where(a => a.Enable).Count() + ")";
        }
    }
}
