using System.Windows.Controls;
using System.Windows;

namespace Calranex.Integration.ImportServers.View
{
    /// <summary>
    /// Interaction logic for ImportServersInputView.xaml
    /// </summary>
    public partial class ImportServersInputView : UserControl
    {
        public ImportServersInputView()
        {
            InitializeComponent();
        }

        private void UpdateSource(TextBox txtBox)
        {
            // Text must have a binding, or bx is null and UpdateSource throws.
            System.Windows.Data.BindingExpression bx = txtBox.GetBindingExpression(TextBox.TextProperty);
            bx.UpdateSource();
        }

        private void txtBoxFileName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Commits the typed file name to the bound source when focus leaves.
            UpdateSource(txtBoxFileName);
        }

        private void pwdBoxPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A PasswordBox offers no bindable password, so the view model gets it here and its
            // check is asked as a binding would; the page also runs this when it loads.
            ViewModel.ImportServersInputViewModel viewModel = (ViewModel.ImportServersInputViewModel)DataContext;
            viewModel.Password = pwdBoxPassword.Password;
            _ = viewModel["Password"];
        }
    }
}
