/*
 * Code-behind for the driver import progress page; it only loads the page's XAML layout.
 */
using System.Windows.Controls;

namespace Calranex.Integration.DriverImportWizard.View
{
    /// <summary>
    /// Interaction logic for DriverImportProgressView.xaml
    /// </summary>
    public partial class DriverImportProgressView : UserControl
    {
        public DriverImportProgressView()
        {
            this.InitializeComponent();
        }
    }
}
