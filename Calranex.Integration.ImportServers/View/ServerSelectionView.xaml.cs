/*
 * Code-behind for the server selection control; it adds no behaviour beyond its XAML.
 */
using System.Windows.Controls;

namespace Calranex.Integration.ImportServers.View
{
    /// <summary>
    /// Interaction logic for ServerSelectionView.xaml
    /// </summary>
    public partial class ServerSelectionView : UserControl
    {
        public ServerSelectionView()
        {
            // Builds the controls declared in the XAML; without it the control shows nothing.
            InitializeComponent();
        }
    }
}
