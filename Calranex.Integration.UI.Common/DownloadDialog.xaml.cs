using System.Windows;
using Calranex.Integration.UI.Common.ViewModel;

namespace Calranex.Integration.UI.Common
{
    /// <summary>
    /// Asks for the download site's credentials and proxy; OK closes once the catalogue answered.
    /// </summary>
    public partial class DownloadDialog : Window
    {
        readonly DownloadViewModel viewModel;

        public DownloadDialog(DownloadViewModel viewModel)
        {
            InitializeComponent();
            DataContext = this.viewModel = viewModel;
        }

        void OK_Click(object sender, RoutedEventArgs e)
        {
            viewModel.Password = pwdBoxPassword.Password;
            if (viewModel.GetDownloadList())
                DialogResult = true;
        }
    }
}
