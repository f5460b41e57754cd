/*
 * Lets the user get a driver zip either by download, with OS choices built from the two version
 * flags given to the constructor, or by picking a local zip, and checks the inputs before the
 * wizard may move on. Setting OSSelected calls PopulateDownloadList, which does nothing until
 * OpenDownloadCredentialsDialog has created DownloadVM and which reuses the credentials and
 * response stored on it. The IDataErrorInfo indexer writes each result into validationResult; for
 * OSSelected and DownloadPath it also keeps per-field copies, which IsValidToMoveNext reads in
 * download mode. Validating FileName also asks Configuration Manager, through the WQL connection,
 * whether the package is already imported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;

using Calranex.Integration.UI.Common.ViewModel;
using Calranex.Integration.UI.Common.Command;
using Calranex.Integration.UI.Common.View;
using Calranex.Integration.Common;
using Calranex.Integration.Types;
using System.IO;
using System.Net;
using Microsoft.Win32;

using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Calranex.Integration.ConfigurationManager;


namespace Calranex.Integration.DriverImportWizard.ViewModel
{
    /// <summary>
    /// Driver source page. When NetworkShare is false, the package is downloaded with calranex.com
    /// credentials into DownloadPath. When it is true, a local zip is chosen in FileName.
    /// Validation results go into a shared validationResult and into per-field copies.
    /// </summary>
    class SaveZipViewModel : WizardControlViewModelBase, IDataErrorInfo
    {
        #region Data Members
        string _osSelected = string.Empty;
        
        /// <summary>
        /// Every case of the indexer writes here and Error returns it, so Error holds the result of
        /// whichever property was validated last.
        /// </summary>
        string validationResult = string.Empty;
        /// <summary>
        /// False selects download mode and true selects a local zip file; several validations
        /// depend on it.
        /// </summary>
        bool _networkShare;
        /// <summary>
        /// Set once by the constructor; together with isR2 it decides which OS entries OSList
        /// offers and is passed to ValidateZipFile.
        /// </summary>
        bool isSP1;
        bool isR2;
        /// <summary>
        /// Used only to build the ConfigMgrWrapper that checks for an already imported package
        /// during FileName validation.
        /// </summary>
        WqlConnectionManager wqlConnection;
        CcoImageDetails _driverZip;
        ICommand _downloadCredentialCommand;
        string _fileName;
        ICommand _browseCommand;
        string _DownloadPath;
        ICommand _DownloadPathCommand;
        
        #endregion

        #region Properties
        public override string DisplayName
        {
            get
            {
                return "Get Drivers";
            }
        }

        /// <summary>
        /// OS List
        /// </summary>
        public List<string> OSList
        {
            get
            {
                // The list is rebuilt on every read. Example: isSP1 true and isR2 true give 2008
                // R2, 2012 and 2012 R2; isSP1 false and isR2 true give 2008 R2 and 2012 R2.
                List<string> osLst = new List<string>();
                if (isSP1)
                {
                    osLst.Add(Properties.Resources.SaveZipViewModel_OSList_Windows_Server_2008_R2);
                    osLst.Add(Properties.Resources.SaveZipViewModel_OSList_Windows_Server_2012);
                }
                else
                {
                    osLst.Add(Properties.Resources.SaveZipViewModel_OSList_Windows_Server_2008_R2);
                }

                if (isR2)
                {
                    osLst.Add(Properties.Resources.WindowsServer2012R2);
                }

                // Assigning the default goes through the OSSelected setter, so reading this list
                // can raise OSSelected and call PopulateDownloadList.
                if (string.IsNullOrEmpty(OSSelected))
                {
                    OSSelected = osLst[0];
                }

                return osLst;
            }
        }

        /// <summary>
        /// Gets or sets the Driver Zip List
        /// </summary>
        public ObservableCollection<CcoImageDetails> DriverZipList { get; set; }

        /// <summary>
        /// Gets or sets the driver zip selected
        /// </summary>
        public CcoImageDetails DriverZip
        {
            get
            {
                return _driverZip;
            }
            set
            {
                _driverZip = value;
                OnPropertyChanged("DriverZip");
            }
        }

        /// <summary>
        /// Download Credential Command
        /// </summary>
        public ICommand DownloadCredentialCommand
        {
            get
            {
                if (_downloadCredentialCommand == null)
                {
                    _downloadCredentialCommand = new CustomCommand(() => this.OpenDownloadCredentialsDialog(), true);
                }
                return _downloadCredentialCommand;
            }
        }

        /// <summary>
        /// To construct the download dialog and attach it to the View
        /// </summary>
        private void OpenDownloadCredentialsDialog()
        {
            try
            {
                // The download view model is created once and reused, so values set on it by an
                // earlier run of the dialog stay for later runs and for PopulateDownloadList.
                if (DownloadVM == null)
                {
                    DownloadVM = new DownloadViewModel()
                    {
                        PlatformListVisibility = Visibility.Hidden.ToString(),
                        HeaderText = Properties.Resources.EnterTheCredentialsForCalranexComAndProxyServ
                    };
                }

               
                // These three component names must match the ones in PopulateDownloadList, which
                // compares ComponentName with its own name to decide whether to fetch again. An OS
                // matching none of them leaves ComponentName unchanged.
                if (string.Compare(OSSelected, Properties.Resources.SaveZipViewModel_OSList_Windows_Server_2008_R2, true) == 0)
                {
                    DownloadVM.ComponentName = "UCS SCU Windows 2008-R2-x64 Driver package for UCS C-Series Servers";
                }
                else if (string.Compare(OSSelected, Properties.Resources.SaveZipViewModel_OSList_Windows_Server_2012, true) == 0)
                {
                    DownloadVM.ComponentName = "UCS SCU Windows 2012 Driver package for UCS C-Series Servers";
                }
                else if (string.Compare(OSSelected, Properties.Resources.WindowsServer2012R2, true) == 0)
                {
                    DownloadVM.ComponentName = "UCS SCU Windows 2012-R2-x64 Driver package for UCS C-Series Servers";
                }


                DownloadVM.PlatformSelected = "C240";

                Calranex.Integration.UI.Common.DownloadDialog dialog = new Calranex.Integration.UI.Common.DownloadDialog(DownloadVM); 
                // Only HasValue is tested, not the value, so a false result also goes on to read
                // DownloadList.
                if (dialog.ShowDialog().HasValue)
                {
                    if (DownloadVM.DownloadList != null)
                    {
                        DriverZipList = new ObservableCollection<CcoImageDetails>(DownloadVM.DownloadList);
                        // The first entry becomes the selection; an empty DownloadList makes this
                        // index throw, which the catch below logs.
                        DriverZip = DriverZipList[0];
                    }
                    // Raised even when DownloadList was null, so bindings re-read the list.
                    OnPropertyChanged("DriverZipList");
                }
            }
            catch (Exception e)
            {
                // Any failure while showing the dialog or reading its list is logged and not
                // rethrown.
                CIMCApplicationLogger.Instance.LogError("Exception while downloading credentials", e);
            }
        }

        /// <summary>
        /// DownloadVM instance
        /// </summary>
        public DownloadViewModel DownloadVM { get; set; }

        /// <summary>
        /// SaveZipViewModel conostructor
        /// </summary>
        /// <param name="isSCCMSP1">isSCCMSP1</param>
        /// <param name="isSCCM2012R2">isSCCM2012R2</param>
        /// <param name="connection">connection</param>
        public SaveZipViewModel(bool isSCCMSP1, bool isSCCM2012R2, WqlConnectionManager connection)
        {
            // The constructor only stores its arguments; no list is built until OSList or a
            // command is used.
            this.isSP1 = isSCCMSP1;
            this.isR2 = isSCCM2012R2;
            this.wqlConnection = connection;
        }

        /// <summary>
        /// To specify the Networkshare or Download option is selected
        /// </summary>
        public bool NetworkShare 
        { 
            get
            {
                return this._networkShare; 
            }
            set
            {
                this._networkShare = value;
                // Raising change for the mode-dependent fields lets bound views validate
                // OSSelected, DownloadPath and FileName again, since each of their indexer results
                // depends on NetworkShare.
                this.OnPropertyChanged("NetworkShare");
                this.OnPropertyChanged("OSSelected");
                this.OnPropertyChanged("DownloadPath");
                this.OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Disable Back in Case of downloaded driver pack
        /// </summary>
        /// <returns></returns>
        public override bool IsValidToMoveBack()
        {
            // Back is disabled in both modes.
            return false;
        }

        /// <summary>
        /// Gets or sets the selected OS and refreshes the download list
        /// </summary>
        public string OSSelected
        {
            get
            {
                return _osSelected;
            }
            set
            {
                _osSelected = value;
                base.OnPropertyChanged("OSSelected");
                // This runs after the change notice, so the list is refreshed for the new OS; it
                // returns at once until the credentials dialog has created DownloadVM.
                this.PopulateDownloadList();
            }
        }
        /// <summary>
        /// Populate Download List
        /// </summary>
        private void PopulateDownloadList()
        {
            if (DownloadVM == null)
                return;

            // The share mode uses a local zip, so the download list is only refreshed in download
            // mode.
            if (!NetworkShare)
            {
                string imgName = string.Empty;

                if (string.Compare(OSSelected,Properties.Resources.SaveZipViewModel_OSList_Windows_Server_2008_R2, true) == 0)
                {
                    imgName = "UCS SCU Windows 2008-R2-x64 Driver package for UCS C-Series Servers";
                }
                else if (string.Compare(OSSelected, Properties.Resources.SaveZipViewModel_OSList_Windows_Server_2012, true) == 0)
                {
                    imgName = "UCS SCU Windows 2012 Driver package for UCS C-Series Servers";
                }
                else if (string.Compare(OSSelected, Properties.Resources.WindowsServer2012R2, true) == 0)
                {
                    imgName = "UCS SCU Windows 2012-R2-x64 Driver package for UCS C-Series Servers";
                }

                // A fetch happens only when the OS differs from the component last fetched,
                // compared case-insensitively. Example: after the dialog set the 2008 R2 name,
                // choosing 2012 gives a different name, so the list is cleared and fetched again.
                if (string.Compare(DownloadVM.ComponentName, imgName, true) != 0)
                {
                    // The list is null while no download dialog has returned one.
                    if (this.DriverZipList != null)
                    {
                        this.DriverZipList.Clear();
                    }
                    // The user name and password come from what was entered in the credentials
                    // dialog, and the proxy and XML response stored on DownloadVM are reused.
                    NetworkCredential creds = new NetworkCredential(DownloadVM.UserName, DownloadVM.Password);
                    var lst = Utilities.GetImageListByComponent(DownloadVM.XmlResponse, DownloadVM.Proxy, creds, imgName);
                    // On a null result ComponentName is not updated, so the next OS change tries
                    // again; the list cleared above stays empty.
                    if (lst != null)
                    {
                        DownloadVM.ComponentName = imgName;
                        this.DriverZipList = new ObservableCollection<CcoImageDetails>(lst);
                        DriverZip = DriverZipList[0];
                        OnPropertyChanged("DriverZipList");
                    }
                }
            }
        }

        /// <summary>
        /// BootImageVersion
        /// </summary>
        public string BootImageVersion { get; set; }

        /// <summary>
        /// Validation of Next enablement for Download Wizard
        /// </summary>
        /// <returns></returns>
        public override bool IsValidToMoveNext()
        {
            // Cleared on every call so an earlier message never lingers.
            this.ErrorMessage = string.Empty;
            if (!NetworkShare)
            {
                // Download mode checks the download folder, then the OS, then a chosen zip; the
                // first failure is the message shown.
                if (!string.IsNullOrEmpty(errDownloadPath))
                {
                    // Download mode reads the per-field copies rather than Error, so a later
                    // validation of another property cannot hide a failed download folder or OS.
                    ErrorMessage = errDownloadPath;
                }
                else if (!string.IsNullOrEmpty(errOSSelected))
                {
                    ErrorMessage = errOSSelected;
                }
                else if (DriverZip == null)
                {
                    this.ErrorMessage = "Select a driver zip version to download by providing the calranex.com credentials";
                }
            }
            else if (!string.IsNullOrEmpty(this.Error))
            {
                // FileName keeps no per-field copy, so share mode reads the shared result.
                this.ErrorMessage = this.Error;
            }
            return string.IsNullOrEmpty(this.ErrorMessage);
        }

        /// <summary>
        /// Gets or set the FileName to which the resolution of the Driver package will be saved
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
                base.OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Command to browse for the driver zip file
        /// </summary>
        public ICommand BrowseCommand
        {
            get
            {
                if (_browseCommand == null)
                {
                    _browseCommand = new CustomCommand(() => this.CallOpenFileDialog(), true);
                }
                return _browseCommand;
            }
        }

        /// <summary>
        /// UI interactions, open file dialog to select the zip
        /// </summary>
        private void CallOpenFileDialog()
        {
            Microsoft.Win32.OpenFileDialog openDialog = new Microsoft.Win32.OpenFileDialog();
            // The dialog starts at the root of drive C and shows only .zip files.
            openDialog.InitialDirectory = @"c:\";
            openDialog.Filter = "zip files|*.zip";
            openDialog.Multiselect = false;

            // ShowDialog returns a nullable bool; only true updates FileName, so cancelling keeps
            // the previous file.
            if (openDialog.ShowDialog() == true)
            {
                FileName = openDialog.FileName;
            }
        }

        /// <summary>
        /// Gets or set the DownloadPath for the Driver package to be save
        /// </summary>
        public string DownloadPath
        {
            get
            {
                return _DownloadPath;
            }
            set
            {
                _DownloadPath = value;
                base.OnPropertyChanged("DownloadPath");
            }
        }

        /// <summary>
        /// Command to open folder dialog to select the location where driver pack it to be save
        /// </summary>
        public ICommand DownloadPathCommand
        {
            get
            {
                if (_DownloadPathCommand == null)
                {
                    // This parameterless CallOpenFolderDialog uses the WinForms folder browser,
                    // and the chosen folder is later checked only with Directory.Exists.
                    _DownloadPathCommand = new CustomCommand(() => this.CallOpenFolderDialog(), true);
                }
                return _DownloadPathCommand;
            }
        }

        /// <summary>
        /// UI interactions, open folder dialog to select the folder
        /// </summary>
        private void CallOpenFolderDialog()
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.ShowNewFolderButton = true;
            DialogResult dialogResult = folderBrowserDialog.ShowDialog();
            // Any result other than OK leaves DownloadPath unchanged.
            if (dialogResult == DialogResult.OK)
            {
                DownloadPath = folderBrowserDialog.SelectedPath;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Interface property for the validation result.
        /// </summary>
        public string Error
        {
            get
            {
                return this.validationResult;
            }
        }

        /// <summary>
        /// Interface method for the validation rule
        /// </summary>
        /// <param name="columnName">
        /// The column name.
        /// </param>
        /// <returns>
        /// Returns the Validation Result.
        /// </returns>
        public string this[string columnName]
        {
            get
            {
                // A property not listed here returns validationResult unchanged, that is, the
                // result of the last listed property validated.
                switch (columnName)
                {
                    case "FileName":
                        // The zip is checked only in share mode; in download mode FileName is
                        // never an error.
                        if (this.NetworkShare)
                        {
                            DriverPackageInformation pkgInfo = null;
                            // ValidateZipFile returns the message and, through pkgInfo, the
                            // package details; pkgInfo may be null, in which case no duplicate
                            // check is made.
                            this.validationResult = Calranex.Integration.Common.Utilities.ValidateZipFile(this.FileName, this.isSP1, out pkgInfo);

                            if (pkgInfo != null)
                            {
                                // The boot image version follows the package name, so it is set as
                                // a side effect of validation.
                                this.BootImageVersion = this.GetBootImageVersion(pkgInfo.PackageName);
                                ConfigMgrWrapper configMgrInstance = new ConfigMgrWrapper(this.wqlConnection);
                                // A duplicate replaces whatever ValidateZipFile returned, even an
                                // empty result, and a new wrapper is built on each validation, so
                                // each one queries Configuration Manager again.
                                if (configMgrInstance.IsDriverPackageAlreadyExists(pkgInfo))
                                {
                                    this.validationResult = "Selected driver package is imported already in to configuration manager";
                                }
                            }

                        }
                        else
                        {
                            this.validationResult = string.Empty;
                        }
                        break;
                    case "OSSelected":
                        if (this.NetworkShare)
                        {
                            this.validationResult = string.Empty;
                        }
                        else
                        {
                            // OSSelected is empty only until OSList has been read, since reading
                            // OSList fills in the first entry.
                            if (string.IsNullOrEmpty(this.OSSelected))
                            {
                                this.validationResult = "Select an Operating System to proceed";
                            }
                            else
                            {
                                // Download mode takes the boot image version from the OS name
                                // instead of a package name.
                                this.BootImageVersion = this.GetBootImageVersion(this.OSSelected);
                                this.validationResult = string.Empty;
                            }
                            // The copy is written only in download mode; in share mode it keeps
                            // its last value, but IsValidToMoveNext reads it only in download
                            // mode.
                            this.errOSSelected = this.validationResult;
                        }
                        break;
                    case "DownloadPath":
                        if (!this.NetworkShare)
                        {
                            // Directory.Exists is false for a path that is missing or cannot be
                            // reached, so both give the same message.
                            if (string.IsNullOrEmpty(this.DownloadPath) || !System.IO.Directory.Exists(this.DownloadPath))
                            {
                                this.validationResult = "Download location selected is not valid";
                            }
                            else
                            {
                                this.validationResult = string.Empty;
                            }
                            this.errDownloadPath = this.validationResult;
                        }
                        else
                        {
                            this.validationResult = string.Empty;
                        }
                        break;
                }
                return this.validationResult;
            }
        }

        #endregion

        /// <summary>
        /// Per-field copies read by IsValidToMoveNext; each is null until its property is first
        /// validated, which IsNullOrEmpty treats as no error.
        /// </summary>
        private string errDownloadPath;
        private string errOSSelected;
        /// <summary>
        /// Gets the boot image version based on the OS choosen
        /// </summary>
        /// <param name="osSelected">The OS that was selected</param>
        private string GetBootImageVersion(string osSelected)
        {
            string bootVerion = string.Empty;

            // The order of tests matters: a name with neither 2008 R2 nor either 2012 R2 spelling
            // falls to the last branch. Example: "Windows Server 2012 R2" takes the second branch,
            // "Windows Server 2012" the last.
            if (osSelected.Contains("2008 R2"))
            {
                bootVerion = Properties.Resources.SaveZipViewModel_this__6_1_7600;
            }
            else if (osSelected.Contains("2012 R2") || osSelected.Contains("2012R2"))
            {
                // Check done by searching the keyword "2012 R2" or "2012R2"
                bootVerion = Properties.Resources.SaveZipViewModel_this__6_3_9600;
            }
            else
            {
                bootVerion = Properties.Resources.SaveZipViewModel_this__6_2_9200;
            }
            return bootVerion;
        }
    }
}
