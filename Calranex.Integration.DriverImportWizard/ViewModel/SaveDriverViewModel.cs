using System;
using System.ComponentModel;
using System.Windows.Input;

using Calranex.Integration.UI.Common.ViewModel;
using Calranex.Integration.UI.Common.Command;
using System.Windows.Forms;
using Calranex.Integration.Common;
using System.Management;
using Calranex.Integration.Types;
using Microsoft.ConfigurationManagement.AdminConsole; 



namespace Calranex.Integration.DriverImportWizard.ViewModel
{
    /// <summary>
    /// Page that collects two UNC folders, one for the driver package source and one for the driver
    /// source. The two folders must differ.
    /// </summary>
    class SaveDriverViewModel : WizardControlViewModelBase, IDataErrorInfo
    {
         #region Data Members
        string validationResult = string.Empty;        
        string _packageSavePath;
        string _driverSavePath;
        System.Windows.Input.ICommand _browsePackageSavePathCommand;
        System.Windows.Input.ICommand _browseDriverSavePathCommand;

        #endregion

        #region Properties
        public override string DisplayName
        {
            get
            {
                return "Save drivers";
            }
        }
        
        /// <summary>
        /// Validation of Next enablement for Save Driver Wizard
        /// </summary>
        /// <returns></returns>
        public override bool IsValidToMoveNext()
        {
            this.ErrorMessage = string.Empty;
            // Error reflects only the last validated property. errPackageSavePath and
            // errDriverSavePath keep each path's own result, so one valid path cannot hide an
            // error on the other.
            if (!string.IsNullOrEmpty(Error))
            {
                ErrorMessage = Error;
            }

            else if (!string.IsNullOrEmpty(errPackageSavePath))
            {
                ErrorMessage = errPackageSavePath;
            }
            else if (!string.IsNullOrEmpty(errDriverSavePath))
            {
                ErrorMessage = errDriverSavePath;
            }
            return string.IsNullOrEmpty(this.ErrorMessage);
        }

        /// <summary>
        /// Validation to enable back button Save Driver Wizard
        /// </summary>
        /// <returns></returns>
        public override bool IsValidToMoveBack()
        {
            return true;
        }
        /// <summary>
        /// Gets or sets the PkgSavePath
        /// </summary>
        public string PackageSavePath
        {
            get
            {
                return _packageSavePath;
            }

            set
            {
                _packageSavePath = value;
                base.OnPropertyChanged("PackageSavePath");
            }
        }

        /// <summary>
        /// Gets or sets the DriverSavePath
        /// </summary>
        public string DriverSavePath
        {
            get
            {
                return _driverSavePath;
            }
            set
            {
                _driverSavePath = value;
                base.OnPropertyChanged("DriverSavePath");
            }
        }

        /// <summary>
        /// Command to Browse the Package Save Folder
        /// </summary>
        public ICommand BrowsePackageSavePathCommand
        {
            get
            {
                if (_browsePackageSavePathCommand == null)
                {
                    _browsePackageSavePathCommand = new CustomCommand(() => { this.PackageSavePath = this.CallOpenFolderDialog(this.PackageSavePath); }, true);
                }
                return _browsePackageSavePathCommand;
            }
        }

        /// <summary>
        /// Open Browse dialog to select Folder for Package Folder
        /// </summary>
        /// <param name="initDirectory">Initial directory string </param>
        /// <returns></returns>
        private string CallOpenFolderDialog(string initDirectory)
        {
            string selectedPath = initDirectory;
            try
            {
                // The folder is chosen through the console's browser, which is parented through
                // the handle stored by the dialog. A path is kept only if CheckNetFolderPath
                // accepts it; otherwise this returns the folder chosen before, so cancelling or a
                // rejected path keeps the existing value.
                string smsPathSelected = Microsoft.ConfigurationManagement.AdminConsole.Common.SmsFolderBrowserHelper.BrowseFolder(Model.DriverImportHelper.Handle, Model.DriverImportHelper.Parent, initDirectory, false);
                if (Microsoft.ConfigurationManagement.AdminConsole.OsdCommon.OsdUtilities.CheckNetFolderPath(smsPathSelected))
                {
                    selectedPath = smsPathSelected;
                }
            }
            catch (Exception e)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while opening folder dialog", e);
            }
            return selectedPath;
        }

        /// <summary>
        /// Command to Browse the Driver Save Folder
        /// </summary>
        public ICommand BrowseDriverSavePathCommand
        {
            get
            {
                if (_browseDriverSavePathCommand == null)
                {
                    _browseDriverSavePathCommand = new CustomCommand(() => { this.DriverSavePath = this.CallOpenFolderDialog(this.DriverSavePath); }, true);
                }
                return _browseDriverSavePathCommand;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Interface Property for the validation results
        /// </summary>
        public string Error
        {
            get
            {
                return this.validationResult;
            }
        }
       
        /// <summary>
        /// Performs all the validations against the view models bindable propeties
        /// </summary>
        /// <param name="columnName">Property name that has to be validated</param>
        /// <returns>The Validation result message in case of error, else an empty string</returns>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "PackageSavePath":
                        // After this case, errPackageSavePath holds the message with the "for
                        // driver package source" suffix, not the raw result from ValidateUncShare.
                        errPackageSavePath = Utilities.ValidateUncShare(this.PackageSavePath);
                        if (!string.IsNullOrEmpty(errPackageSavePath))
                        {
                            validationResult = string.Format("{0} for driver package source", errPackageSavePath);
                        }
                        else
                        {
                            validationResult = string.Empty;
                        }
                        errPackageSavePath = validationResult;
                        break;
                    case "DriverSavePath":
                        errDriverSavePath = Utilities.ValidateUncShare(this.DriverSavePath);
                        if (!string.IsNullOrEmpty(errDriverSavePath))
                        {
                            validationResult = string.Format("{0} for driver source", errDriverSavePath);
                        }
                        else
                        {
                            validationResult = string.Empty;
                        }
                        errDriverSavePath = validationResult;
                        break;
                }

                // The same-folder check is case-insensitive, so \\srv\share and \\SRV\Share count
                // as the same. It runs only when the property just validated passed its own check.
                // Its message goes only into validationResult, so IsValidToMoveNext sees it
                // through Error.
                if (string.IsNullOrEmpty(validationResult) && (string.Compare(PackageSavePath, DriverSavePath, true) == 0))
                {
                    validationResult = "The Driver Zip location and Driver Package location can't be same.";
                }
                return validationResult;
            }
        }

        #endregion

        /// <summary>
        /// Error information with the package save path
        /// </summary>
        private string errPackageSavePath;

        /// <summary>
        /// Error information with the driver save path
        /// </summary>
        private string errDriverSavePath;

    }
}
