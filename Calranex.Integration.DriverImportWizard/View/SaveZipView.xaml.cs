using System.Windows.Controls;

namespace Calranex.Integration.DriverImportWizard.View
{
    /// <summary>
    /// Interaction logic for SaveZipView.xaml
    /// </summary>
    public partial class SaveZipView : UserControl
    {
        public SaveZipView()
        {
            this.InitializeComponent();
        }
    }
}
