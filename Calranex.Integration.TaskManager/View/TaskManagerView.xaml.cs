using System.Windows.Controls;

namespace Calranex.Integration.TaskManager.View
{
    /// <summary>
    /// Interaction logic for TaskManagerView.xaml
    /// </summary>
    public partial class TaskManagerView : UserControl
    {
        public TaskManagerView()
        {
            InitializeComponent();
        }
    }
}
