/*
 * Edits a configuration pool's name and address range in a base view model whose three subclasses
 * differ only in how an address is named and parsed. The constructor splits the pool's stored
 * "first-last" text into two fields. A binding that validates on data errors reads the per-field
 * messages from the indexer, and Error runs the same checks in field order for Save. Save writes
 * the trimmed values into the pool object and hands it to ConfigMgrWrapper, putting the old values
 * back if that fails. The owner listens to CloseButtonHandler, which a successful Save and Cancel
 * both raise.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Calranex.Integration.ConfigurationManager;
using Calranex.Integration.Types;
using Calranex.Integration.UI.Common.Command;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace Calranex.Integration.UI.Common.ViewModel.ConfigurationPools
{
    /// <summary>
    /// The editor of one pool: a name no other pool of its type has, and the first and last address
    /// of its range in the type's format, the last not before the first. Save stores the pool in the
    /// site, fills its PoolData and asks the owner to close.
    /// </summary>
    public abstract class PoolViewModel : NotifyPropertyChanged, IDataErrorInfo
    {
        public delegate void CloseButtonHandlerDelegate();

        /// <summary>
        /// Raised with no arguments. Nothing else ends the editor, and with no subscriber the
        /// invoke simply does nothing.
        /// </summary>
        public event CloseButtonHandlerDelegate CloseButtonHandler;

        readonly CalranexConfigurationPool pool;
        /// <summary>
        /// The names this pool must not take. It is a copy of the caller's list, so removing this
        /// pool's own name leaves the caller's collection untouched.
        /// </summary>
        readonly ObservableCollection<string> otherNames;
        readonly ConfigMgrWrapper wrapper;
        string name, firstAddress, lastAddress, errorMessage;

        /// <param name="poolNames">The names of the pools of this type, this pool's among them.</param>
        protected PoolViewModel(CalranexConfigurationPool pool, ObservableCollection<string> poolNames, WqlConnectionManager connection)
        {
            this.pool = pool;
            otherNames = new ObservableCollection<string>(poolNames);
            // Remove drops only the first exact, case-sensitive match. Renaming a pool to its own
            // name in another case therefore passes the duplicate check, and a new pool whose name
            // is not listed removes nothing.
            otherNames.Remove(pool.Name);
            wrapper = new ConfigMgrWrapper(connection);
            name = pool.Name;
            string[] range = (pool.PoolData ?? string.Empty).Split('-');
            firstAddress = range[0];
            lastAddress = range.Length > 1 ? range[1] : string.Empty;
        }

        /// <summary>
        /// Names the pool type in messages, as in "A MAC Pool named Lab exists already".
        /// </summary>
        public abstract string Title { get; }

        /// <summary>The address format, as shown to the user.</summary>
        public abstract string Format { get; }

        /// <summary>The numeric value of an address in the type's format, or null when it is not one.</summary>
        protected abstract ulong? Parse(string address);

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public string FirstAddress
        {
            get { return firstAddress; }
            // Also raises LastAddress because that field's order check depends on the first
            // address. Without it, a "before the first" message would stay shown after the first
            // address is corrected.
            set { firstAddress = value; OnPropertyChanged("FirstAddress"); OnPropertyChanged("LastAddress"); }
        }

        public string LastAddress
        {
            get { return lastAddress; }
            set { lastAddress = value; OnPropertyChanged("LastAddress"); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; OnPropertyChanged("ErrorMessage"); }
        }

        public ICommand SaveCommand
        {
            get { return new CustomCommand(Save); }
        }

        public ICommand CancelCommand
        {
            get { return new CustomCommand(() => CloseButtonHandler?.Invoke()); }
        }

        public string Error
        {
            // Checks Name, FirstAddress and LastAddress in that order and gives the first nonempty
            // message. FirstOrDefault gives null when every field passes, which ?? turns into an
            // empty string.
            get { return new[] { "Name", "FirstAddress", "LastAddress" }.Select(column => this[column]).FirstOrDefault(error => error.Length > 0) ?? string.Empty; }
        }

        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Name":
                        if (string.IsNullOrWhiteSpace(Name))
                            return "Enter a name for the pool";
                        // The check trims the entered name and ignores case, so " lab " clashes
                        // with an existing "Lab"; Save stores the trimmed form.
                        return otherNames.Contains(Name.Trim(), StringComparer.OrdinalIgnoreCase) ? "A " + Title + " named " + Name.Trim() + " exists already" : string.Empty;
                    case "FirstAddress":
                        return Parse(FirstAddress) == null ? "Enter the first address as " + Format : string.Empty;
                    case "LastAddress":
                        if (Parse(LastAddress) == null)
                            return "Enter the last address as " + Format;
                        // Lifted comparison: if FirstAddress does not parse, the result is false,
                        // so only the first field reports. Example with MAC pools: first
                        // 00:25:B5:00:00:10 and last 00:25:B5:00:00:0F fail, since 0x0025B5000010
                        // > 0x0025B500000F. Equal addresses pass as a one-address range.
                        return Parse(FirstAddress) > Parse(LastAddress) ? "The last address must not be before the first address" : string.Empty;
                    default:
                        return string.Empty;
                }
            }
        }

        void Save()
        {
            // Shows the first failing field even when its binding displays nothing. The pool
            // object is not touched until every field passes.
            ErrorMessage = Error;
            if (ErrorMessage.Length > 0)
                return;
            // Kept so a failed save can restore the caller's object as it was, while the edited
            // fields stay here for another try.
            string savedName = pool.Name, savedData = pool.PoolData;
            pool.Name = Name.Trim();
            // The "first-last" form the constructor splits again; addresses keep the case the user
            // typed.
            pool.PoolData = FirstAddress.Trim() + "-" + LastAddress.Trim();
            if (!wrapper.SaveConfigurationPool(pool))
            {
                pool.Name = savedName;
                pool.PoolData = savedData;
                ErrorMessage = "Unable to save the pool in Configuration Manager";
                return;
            }
            // The owner is asked to close only after the site has accepted the pool.
            CloseButtonHandler?.Invoke();
        }

        /// <summary>Hexadecimal bytes separated by colons, as MAC addresses and world wide names are written.</summary>
        protected static ulong? ParseColonHex(string address, int bytes)
        {
            string[] parts = (address ?? string.Empty).Trim().Split(':');
            // Needs exactly the given number of parts, each two hex digits in either case. Only
            // the whole string is trimmed, so "0:25:..." or a space beside a colon fails.
            if (parts.Length != bytes || parts.Any(part => part.Length != 2 || !part.All(Uri.IsHexDigit)))
                return null;
            // Each byte is shifted in from the right, so "00:25:B5:00:00:01" becomes
            // 0x0025B5000001. Eight bytes exactly fill the 64-bit ulong.
            return parts.Aggregate(0UL, (value, part) => (value << 8) | Convert.ToByte(part, 16));
        }
    }

    public class IpAddressPoolViewModel : PoolViewModel
    {
        public IpAddressPoolViewModel(CalranexConfigurationPool pool, ObservableCollection<string> poolNames, WqlConnectionManager connection)
            : base(pool, poolNames, connection)
        {
        }

        public override string Title => "IP Pool";

        public override string Format => "an IP address (0.0.0.0)";

        protected override ulong? Parse(string address)
        {
            // Accepted only when ValidateIPAddress gives an empty string. Its value is then what
            // retIpTag returns, cast to ulong, and that value is what the range order check
            // compares.
            return Calranex.Integration.Common.Utilities.ValidateIPAddress(address).Length == 0 ? (ulong)Calranex.Integration.Common.Utilities.retIpTag(address) : (ulong?)null;
        }
    }

    public class MacPoolViewModel : PoolViewModel
    {
        public MacPoolViewModel(CalranexConfigurationPool pool, ObservableCollection<string> poolNames, WqlConnectionManager connection)
            : base(pool, poolNames, connection)
        {
        }

        public override string Title => "MAC Pool";

        public override string Format => "a MAC address (00:25:B5:00:00:00)";

        protected override ulong? Parse(string address) => ParseColonHex(address, 6);
    }

    /// <summary>The editor of a WWNN or a WWPN pool.</summary>
    public class WwnWwpViewModel : PoolViewModel
    {
        readonly ConfigurationPoolType poolType;

        public WwnWwpViewModel(CalranexConfigurationPool pool, ObservableCollection<string> poolNames, WqlConnectionManager connection)
            : base(pool, poolNames, connection)
        {
            // Set after the base constructor has run, which is fine because the base constructor
            // never reads Title. Any type other than WwnnPool is titled as a WWPN pool.
            poolType = pool.PoolType;
        }

        public override string Title => poolType == ConfigurationPoolType.WwnnPool ? "WWNN Pool" : "WWPN Pool";

        public override string Format => "a world wide name (20:00:00:25:B5:00:00:00)";

        protected override ulong? Parse(string address) => ParseColonHex(address, 8);
    }
}
