using System.Windows.Controls;

namespace GARTELIX.ConfigModule.Views
{
    /// <summary>
    /// 添加/编辑备份任务对话框（BackupAddViewModel 由 LayDialog 按注册创建）
    /// </summary>
    public partial class BackupAddView : UserControl
    {
        public BackupAddView()
        {
            InitializeComponent();
        }
    }
}
