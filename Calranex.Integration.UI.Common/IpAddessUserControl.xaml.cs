/*
 * Code-behind for a user control that exposes its address text as the string dependency property
 * IPAddress and loads its markup in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calranex.Integration.UI.Common
{
    /// <summary>
    /// An input for one IPv4 address, bound two-way through IPAddress.
    /// </summary>
    public partial class IpAddessUserControl : UserControl
    {
        /// <summary>
        /// The default is an empty string, and BindsTwoWayByDefault makes a plain binding write
        /// edits back to its source. The registered name must match the wrapper below.
        /// </summary>
        public static readonly DependencyProperty IPAddressProperty = DependencyProperty.Register("IPAddress", typeof(string),
            typeof(IpAddessUserControl), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public IpAddessUserControl()
        {
            InitializeComponent();
        }

        public string IPAddress
        {
            get { return (string)GetValue(IPAddressProperty); }
            set { SetValue(IPAddressProperty, value); }
        }
    }
}
