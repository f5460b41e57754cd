using System.Windows;

namespace Calranex.Integration.UI.Common.View.ConfigurationPools
{
    /// <summary>
    /// The pool editor's window; its DataContext is the editor view model of the pool's type.
    /// </summary>
    public partial class CommonPoolView : Window
    {
        public CommonPoolView()
        {
            InitializeComponent();
        }
    }
}
