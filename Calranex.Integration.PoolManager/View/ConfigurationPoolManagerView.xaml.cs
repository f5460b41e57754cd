/*
 * Code-behind whose only work is loading the control's XAML markup through InitializeComponent
 * when it is constructed.
 */
using System.Windows.Controls;

namespace Calranex.Integration.PoolManager.View
{
    /// <summary>
    /// Interaction logic for ConfigurationPoolManagerView.xaml
    /// </summary>
    public partial class ConfigurationPoolManagerView : UserControl
    {
        public ConfigurationPoolManagerView()
        {
            InitializeComponent();
        }
    }
}
