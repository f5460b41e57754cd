using System.Windows.Controls;

namespace Calranex.Integration.DriverImportWizard.View
{
    /// <summary>
    /// Interaction logic for SaveDriverView.xaml
    /// </summary>
    public partial class SaveDriverView : UserControl
    {
        public SaveDriverView()
        {
            this.InitializeComponent();
        }
    }
}
