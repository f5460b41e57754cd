using System.Collections.Generic;
using System.Windows;
using Calranex.Integration.Types;

namespace Calranex.Integration.UI.Common.View.ConfigurationPools
{
    /// <summary>
    /// Offers the pool types by their display names; OK returns the chosen one in SelectedPoolType.
    /// </summary>
    public partial class CreateNewPool : Window
    {
        public CreateNewPool(Dictionary<string, ConfigurationPoolType> poolTypes)
        {
            InitializeComponent();
            cmbPoolType.ItemsSource = poolTypes;
        }

        public ConfigurationPoolType SelectedPoolType { get; private set; }

        void OK_Click(object sender, RoutedEventArgs e)
        {
            SelectedPoolType = cmbPoolType.SelectedItem is KeyValuePair<string, ConfigurationPoolType> type ? type.Value : ConfigurationPoolType.None;
            DialogResult = true;
        }
    }
}
