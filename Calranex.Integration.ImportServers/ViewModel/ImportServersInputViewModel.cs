/*
 * Collects one page of an import wizard: where server addresses come from (an IP combination, a
 * From/To range, a network address with subnet mask, or a CSV file) plus the user name, password,
 * secure flag and port used for every server. Bound views read the IDataErrorInfo indexer per
 * property, which validates that field for the active mode and stores its message in a field
 * shared by all fields. The combination and CSV checks also set IPAddressList. IsValidToMoveNext
 * then reads the cached credential and port errors, builds the list for range and subnet modes,
 * and refuses to advance while IPAddressList is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Calranex.Integration.ImportServers.Properties;
using Calranex.Integration.Types;
using Calranex.Integration.UI.Common.Command;
using Calranex.Integration.UI.Common.ViewModel;


namespace Calranex.Integration.ImportServers.ViewModel
{

    public enum AuthenticationStatus
    {
        Success,
        Running,
        Failed
    }

    /// <summary>
    /// Import Servers Input View Model
    /// </summary>
    public class ImportServersInputViewModel : WizardControlViewModelBase, IDataErrorInfo
    {
        #region members declarations & ctor

        private string _toAddress;
        private string _fileName;
        private bool _isSourceCSVFile;
        private string _password;
        private string _userName;
        private bool _isSourceSubnetMask;
        private bool _isSourceIPRange;
        string _fromAddress = String.Empty;
        /// <summary>
        /// Holds the message from whichever field was validated last; Error returns it, and
        /// IsValidToMoveNext also writes it for the subnet case, so its meaning depends on call
        /// order.
        /// </summary>
        string validationResult = String.Empty;
        /// <summary>
        /// The IP combination mode is the one active when the page opens.
        /// </summary>
        bool _isSourceIPCombination = true;
        private string _IPCombination;
        /// <summary>
        /// Maps the drop-down text to the mask it stands for; the placeholder maps to "0", which
        /// SubnetMaskString and both subnet checks treat as "no mask chosen". SubnetMaskList
        /// exposes only the keys, so SubnetMask always holds display text, never the mask itself.
        /// </summary>
        private static readonly Dictionary<string, string> dictSubnetMask = new Dictionary<string, string> 
        {
            { "<Select Subnet Mask>", "0" },
           { "24 (255.255.255.0)", "255.255.255.0" },
           { "25 (255.255.255.128)", "255.255.255.128" },
            { "26 (255.255.255.192)", "255.255.255.192" },
           { "27 (255.255.255.224)", "255.255.255.224" },
           { "28 (255.255.255.240)", "255.255.255.240" },
            { "29 (255.255.255.248)", "255.255.255.248" },
            { "30 (255.255.255.252)", "255.255.255.252" } 
        };

        private string _networkAddress;
        /// <summary>
        /// Starts on the placeholder key, so subnet mode begins with no mask selected and fails
        /// validation until one is picked.
        /// </summary>
        string _subnetMask = "<Select Subnet Mask>";
        private bool _isSecure;
        private string _port;
        private ICommand _browseCommand;
        private Dictionary<string, object> _ipAddressList;
        /// <summary>
        /// Set only by the indexer when the view asks about UserName, Password or Port; they stay
        /// null until then and reflect the last value checked, which is what IsValidToMoveNext
        /// relies on.
        /// </summary>
        private string errUserName, errPassword, errPort;


        /// <summary>
        /// DisplayName
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return "Enter Calranex IMC Address Input";
            }
        }


        /// <summary>
        /// IsSourceIPCombination
        /// </summary>
        public bool IsSourceIPCombination
        {
            get
            {
                return _isSourceIPCombination;
            }
            set
            {
                _isSourceIPCombination = value;
                // Raising the dependent field's change makes the view query the indexer again, so
                // its error appears or clears under the new mode flag; the other mode setters do
                // the same for their fields.
                OnPropertyChanged("IsSourceIPCombination");
                OnPropertyChanged("IPCombination");

            }
        }

        /// <summary>
        /// IsSourceIPRange
        /// </summary>
        public bool IsSourceIPRange
        {
            get
            {
                return _isSourceIPRange;
            }
            set
            {
                _isSourceIPRange = value;
                OnPropertyChanged("IsSourceIPRange");
                OnPropertyChanged("FromAddress");
                OnPropertyChanged("ToAddress");
            }
        }

        /// <summary>
        /// IsSourceCSVFile
        /// </summary>
        public bool IsSourceCSVFile
        {
            get
            {
                return _isSourceCSVFile;
            }
            set
            {
                _isSourceCSVFile = value;
                OnPropertyChanged("IsSourceCSVFile");
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// IsSourceSubnetMask
        /// </summary>
        public bool IsSourceSubnetMask
        {
            get
            {
                return _isSourceSubnetMask;
            }
            set
            {
                _isSourceSubnetMask = value;
                OnPropertyChanged("IsSourceSubnetMask");
                OnPropertyChanged("NetworkAddress");
                OnPropertyChanged("SubnetMask");
            }
        }

        /// <summary>
        /// IPCombination
        /// </summary>
        public string IPCombination
        {
            get
            {
                return _IPCombination;
            }
            set
            {
                _IPCombination = value;
                OnPropertyChanged("IPCombination");
            }
        }

        /// <summary>
        /// NetworkAddress
        /// </summary>
        public string NetworkAddress
        {
            get
            {
                return _networkAddress;
            }
            set
            {
                _networkAddress = value;
                OnPropertyChanged("NetworkAddress");
                // NetworkAddress and SubnetMask raise each other's change so both are re-validated
                // together whenever either one is edited.
                OnPropertyChanged("SubnetMask");
            }
        }

        /// <summary>
        /// SubnetMask
        /// </summary>
        public string SubnetMask
        {
            get
            {
                return _subnetMask;
            }
            set
            {
                _subnetMask = value;
                OnPropertyChanged("SubnetMask");
                OnPropertyChanged("NetworkAddress");
            }
        }

        /// <summary>
        /// FromAddress
        /// </summary>
        public string FromAddress
        {
            get
            {
                return _fromAddress;
            }
            set
            {
                // Only FromAddress is normalized; ToAddress is stored as typed. The value must not
                // be null, because getIPAddress trims it. Raising ToAddress lets its check, which
                // compares against FromAddress, run again.
                _fromAddress = getIPAddress(value);
                OnPropertyChanged("FromAddress");
                OnPropertyChanged("ToAddress");
            }
        }

        /// <summary>
        /// Normalizes each octet of the given IP address (removes leading zeros and whitespace).
        /// </summary>
        public string getIPAddress(string ip)
        {
            string normalized = String.Empty;
            string[] octets = ip.Trim().Split(new char[] { '.' });
            for (int i = 0; i < octets.Length; i++)
            {
                if (octets[i].Trim().Length > 0)
                {
                    // An octet that is not a whole number is kept as typed, so the address
                    // check reports it.
                    int octet;
                    normalized = normalized + (Int32.TryParse(octets[i].Trim(), out octet) ? octet.ToString() : octets[i].Trim()) + ".";
                }
                else
                {
                    // An empty octet keeps only its dot, so the number of dots, and thus the octet
                    // count seen by the address check, is preserved.
                    normalized += ".";
                }
            }
            // Drops the dot appended after the last octet. Split always yields at least one
            // element, so normalized is never empty here; an empty input gives "." and returns "".
            return normalized.Substring(0, normalized.Length - 1);
        }


        /// <summary>
        /// ToAddress
        /// </summary>
        public string ToAddress
        {
            get
            {
                return _toAddress;
            }
            set
            {
                _toAddress = value;
                OnPropertyChanged("ToAddress");
                // Re-raising FromAddress lets the view re-check the start of the range after the
                // end changes.
                OnPropertyChanged("FromAddress");
            }
        }

        /// <summary>
        /// UserName
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Password
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// IsSecure
        /// </summary>
        public bool IsSecure
        {
            get
            {
                // Reading the flag fills an empty port with the secure or plain default resource,
                // so a getter call can change Port and raise its change notification.
                if (String.IsNullOrEmpty(Port))
                {
                    Port = _isSecure ? Resources.Port_443 : Resources.Port_80;
                }
                return _isSecure;
            }
            set
            {
                _isSecure = value;
                // Choosing secure or plain always overwrites any port the user typed with the
                // matching default.
                Port = _isSecure ? Resources.Port_443 : Resources.Port_80;
                OnPropertyChanged("IsSecure");
            }
        }

        /// <summary>
        /// Port
        /// </summary>
        public string Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }

        /// <summary>
        /// FileName
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// BrowseCommand
        /// </summary>
        public ICommand BrowseCommand
        {
            get
            {
                if (_browseCommand == null)
                {
                    // Created on first read and reused after that; running it opens the file
                    // dialog.
                    _browseCommand = new CustomCommand(() => CallOpenFileDialog(), true);
                }
                return _browseCommand;
            }
        }

        /// <summary>
        /// IPAddressList
        /// </summary>
        public Dictionary<string, object> IPAddressList
        {
            get
            {
                if (_ipAddressList != null)
                {
                    // Returns a new dictionary on each read that keeps the stored keys but
                    // replaces every value with credentials built from the current fields, so
                    // edits made after the list was generated still apply. Reading IsSecure here
                    // can fill an empty Port.
                    var addressCredentialPair = new Dictionary<string, object>();

                    foreach (var address in _ipAddressList)
                    {
                        addressCredentialPair[address.Key] = new CIMCCredentials(UserName, Password, IsSecure, Port);
                    }
                    return addressCredentialPair;
                }
                else
                {
                    // A null list stays null, which IsValidToMoveNext treats as "no usable
                    // addresses".
                    return _ipAddressList;
                }
            }
            set
            {
                // Stored as given; the getter never hands this instance back, only the rebuilt
                // copy.
                _ipAddressList = value;
            }
        }

        /// <summary>
        /// SubnetMaskList
        /// </summary>
        public IEnumerable<string> SubnetMaskList
        {
            get
            {
                return dictSubnetMask.Keys;
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Determines whether [is valid to move back].
        /// </summary>
        /// <returns>True if valid to move back; false otherwise.</returns>
        public override bool IsValidToMoveBack()
        {
            return true;
        }

        /// <summary>
        /// Determines whether [is valid to move next].
        /// </summary>
        /// <returns>True if valid to move next; false otherwise.</returns>
        public override bool IsValidToMoveNext()
        {

            // Credential and port errors take priority in this order, and the first non-empty one
            // becomes ErrorMessage before any address list is built.
            bool isValid = false;

            if (!String.IsNullOrEmpty(errUserName))
            {
                ErrorMessage = errUserName;
            }
            else if (!String.IsNullOrEmpty(errPassword))
            {
                ErrorMessage = errPassword;
            }
            else if (!String.IsNullOrEmpty(errPort))
            {
                ErrorMessage = errPort;
            }
            else
            {
                // Only range and subnet modes build the list here; CSV and combination modes rely
                // on the list the indexer last set when the view validated those fields.
                if (IsSourceIPRange)
                {
                    IPAddressList = Calranex.Integration.Common.Utilities.GenerateAddressListFromRange(FromAddress, ToAddress);
                }
                else if (IsSourceSubnetMask)
                {
                    // Same placeholder check as the indexer, repeated because the indexer may not
                    // have run for SubnetMask since the last change.
                    if (String.Compare(SubnetMaskString, "0", true) == 0)
                    {
                        validationResult = "Select a value for Subnet Mask";
                        IPAddressList = null;
                    }
                    else
                    {
                        IPAddressList = Calranex.Integration.Common.Utilities.ValidateSubnetMaskCombination(NetworkAddress, SubnetMaskString, out validationResult);
                    }
                }

                if (IPAddressList == null)
                {
                    // Falls back to a generic resource message when the last validation left no
                    // text; otherwise shows whatever field message Error currently holds.
                    ErrorMessage = String.IsNullOrEmpty(Error) ? Resources.PleaseProvideProperInputsToProceed : Error;
                }
                else
                {
                    isValid = true;
                }
            }

            return isValid;
        }

        // The Adapter will use this property to notify the UI about the errors

        /// <summary>
        /// Error
        /// </summary>
        public string Error
        {
            get { return validationResult; }
        }

        /// <summary>
        /// this
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "FromAddress":
                        // Fields of an inactive mode report no error, so switching modes clears
                        // their warnings once the view re-queries them.
                        validationResult = IsSourceIPRange ? Calranex.Integration.Common.Utilities.ValidateIPAddress(FromAddress) : String.Empty;
                        break;
                    case "ToAddress":
                        validationResult = IsSourceIPRange ? Calranex.Integration.Common.Utilities.ValidateToAddress(ToAddress, FromAddress) : String.Empty;
                        break;
                    case "FileName":
                        if (IsSourceCSVFile)
                        {
                            // Validating the file also replaces IPAddressList with the result,
                            // which is how CSV mode supplies the addresses used by
                            // IsValidToMoveNext.
                            IPAddressList = Calranex.Integration.Common.Utilities.ValidateCSVFileInPut(FileName, out validationResult);
                        }
                        else
                        {
                            validationResult = String.Empty;
                        }
                        break;
                    case "UserName":
                        // A name of only spaces is rejected, whereas the password check below
                        // rejects only null or empty, so a password of spaces passes.
                        if (String.IsNullOrEmpty(UserName) || (String.IsNullOrEmpty(UserName.Trim())))
                        {
                            validationResult = Resources.PleaseEnterCIMCUserName;
                        }
                        else
                        {
                            validationResult = String.Empty;
                        }
                        errUserName = validationResult;
                        break;
                    case "Password":
                        if (String.IsNullOrEmpty(Password))
                        {
                            validationResult = Resources.PleaseEnterAValidCIMCPassword;
                        }
                        else
                        {
                            validationResult = String.Empty;
                        }
                        errPassword = validationResult;
                        break;
                    case "IPCombination":
                        if (IsSourceIPCombination)
                        {
                            // As with CSV, validating the combination text sets IPAddressList as a
                            // side effect.
                            IPAddressList = Calranex.Integration.Common.Utilities.ValidateIPCombination(IPCombination, out validationResult);
                        }
                        else
                        {
                            validationResult = String.Empty;
                        }
                        break;
                    case "NetworkAddress":
                        // Nested choice: inactive mode gives no error, an empty address gives the
                        // prompt, and otherwise the general IP check decides.
                        validationResult = IsSourceSubnetMask ? String.IsNullOrEmpty(NetworkAddress) ? "Enter a value for Network Address" : Calranex.Integration.Common.Utilities.ValidateIPAddress(NetworkAddress) : String.Empty;
                        break;
                    case "SubnetMask":
                        // Fails only in subnet mode with the placeholder or an unknown key, both
                        // of which SubnetMaskString turns into "0".
                        validationResult = IsSourceSubnetMask ? (String.Compare(SubnetMaskString, "0", true) == 0) ? "Select a value for Subnet Mask" : String.Empty : String.Empty;
                        break;
                    case "Port":
                        if (!String.IsNullOrWhiteSpace(Port))
                        {
                            // Leading zeros are stripped before matching, so "0080" is checked as
                            // "80", and "0" is checked as an empty string. Null, empty or
                            // all-space input gets the range error directly.
                            validationResult = Regex.IsMatch(Port.TrimStart(new char[] { '0' }), Resources.RegExPortNumber)
                                ? string.Empty : Resources.PortRangeError;
                        }
                        else
                        {
                            validationResult = Resources.PortRangeError;
                        }
                        errPort = validationResult;
                        break;
                    // Any other property name leaves the shared message untouched, so it returns
                    // the previous field's message.
                    default:
                        break;
                }
                return validationResult;
            }
        }

        /// <summary>
        /// SubnetMaskString
        /// </summary>
        private string SubnetMaskString
        {
            get
            {
                return (!String.IsNullOrEmpty(SubnetMask)) && dictSubnetMask.ContainsKey(SubnetMask) ? dictSubnetMask[SubnetMask] : "0";
            }
        }

        #endregion


        /// <summary>
        ///     Method for browsing CSv file.
        /// </summary>
        private void CallOpenFileDialog()
        {
            // Uses the WPF file dialog limited to .csv files.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog {DefaultExt = ".csv", Filter = "CSV Files (.csv)|*.csv"};

            // ShowDialog returns a nullable bool, so cancel or null leaves FileName unchanged.
            if (openFileDialog.ShowDialog() == true)
            {
                // Setting FileName raises its change, so the view re-validates it and the indexer
                // reloads IPAddressList from the chosen file.
                FileName = openFileDialog.FileName;
            }
        }
    }
}
