/*
 * Code-behind for the boot image selection page; it only loads its XAML layout through
 * InitializeComponent.
 */
using Calranex.Integration.DriverImportWizard.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Calranex.Integration.DriverImportWizard.View
{
    /// <summary>
    /// Interaction logic for BootImageSelectionView.xaml
    /// </summary>
    public partial class BootImageSelectionView : UserControl
    {
        public BootImageSelectionView()
        {
            this.InitializeComponent();
        }
    }
}
