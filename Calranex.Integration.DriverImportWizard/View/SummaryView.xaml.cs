/*
 * Code-behind for the wizard's final summary page; it loads the XAML layout and has an empty
 * radio-button handler.
 */
using Calranex.Integration.DriverImportWizard.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Calranex.Integration.DriverImportWizard.View
{
    /// <summary>
    /// Interaction logic for SummaryView.xaml
    /// </summary>
    public partial class SummaryView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SummaryView()
        {
            this.InitializeComponent();
        }

        private void rdBtnNetworkShare_Checked_1(object sender, RoutedEventArgs e)
        {

        }
    }
}
