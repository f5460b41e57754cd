/*
 * Code-behind for the import progress control; it adds no behaviour beyond its XAML.
 */
using System.Windows.Controls;

namespace Calranex.Integration.ImportServers.View
{
    /// <summary>
    /// Interaction logic for ImportProgressView.xaml
    /// </summary>
    public partial class ImportProgressView : UserControl
    {
        public ImportProgressView()
        {
            // Builds the controls declared in the XAML; without it the control shows nothing.
            InitializeComponent();
        }
    }
}
