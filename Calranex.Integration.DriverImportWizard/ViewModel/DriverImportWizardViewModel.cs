/*
 * Drives a five-page wizard that imports server drivers into Configuration Manager over a
 * WqlConnectionManager. The constructor detects the server version, then builds the pages in a
 * fixed order (zip source, extract location, boot images, progress, summary); later code reaches
 * them by index 0–4. Moving to page 2 fills the boot image list. Finish moves to the progress page
 * and starts a BackgroundWorker that gets and extracts the zip, reads the package description,
 * imports each INF, and adds drivers to the package, a console folder and the chosen boot images.
 * The worker writes its result into the summary page, which RunWorkerCompleted then shows.
 */
using Calranex.Integration.Common;
using Calranex.Integration.ConfigurationManager;
using Calranex.Integration.DriverImportWizard.Properties;
using Calranex.Integration.Types;
using Calranex.Integration.UI.Common;
using Calranex.Integration.UI.Common.ViewModel;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Calranex.Integration.DriverImportWizard.ViewModel
{
    class DriverImportWizardViewModel : WizardControlViewModel
    {

        /// <summary>
        /// Thresholds compared against the server's reported version using System.Version, part by
        /// part, so "5.00.7958.1000" counts as at least both values.
        /// </summary>
        private const string SCCM2012SP1 = "5.00.7804.1000";
        private const string SCCM2012R2 = "5.00.7958.1000";
        /// <summary>
        /// Set only by the parameterized constructor; with the parameterless one it stays null and
        /// isSCCM2012SP1 returns false.
        /// </summary>
        private readonly WqlConnectionManager connection;
        private bool isSCCMSP1;
        /// <summary>
        /// Set as a side effect of isSCCM2012SP1, which must run before SaveZipViewModel is
        /// created.
        /// </summary>
        private bool isSCCM2012R2;
        public DriverImportWizardViewModel() { }

        /// <summary>
        /// Reads ConnectedServerVersion from the connection. It returns true when the version is at
        /// or above the SP1 threshold and sets isSCCM2012R2 when it is at or above the R2
        /// threshold. Example: "5.00.7958.1000" returns true and sets R2; "5.00.7711.0000" leaves
        /// both false. A string that System.Version cannot parse throws out of the constructor.
        /// </summary>
        private bool isSCCM2012SP1()
        {
            bool result = false;
            if(connection != null && connection.NamedValueDictionary["ConnectedServerVersion"] != null)
            {
                var versionString = connection.NamedValueDictionary["ConnectedServerVersion"];
                var version = new Version(versionString.ToString());
                CIMCApplicationLogger.Instance.LogInfo("Configuration Manager Version is " + version.ToString());
                if (version.CompareTo(new Version(SCCM2012SP1)) >= 0)
                    result = true;
                if (version.CompareTo(new Version(SCCM2012R2)) >= 0)
                    isSCCM2012R2 = true;
            }
            return result;
        }
        /// <summary>
        /// The page must change to the progress page first, because InvokeBackgroundWorker casts
        /// CurrentPage.ViewModel to DriverImportProgressViewModel.
        /// </summary>
        protected override void FinishAction()
        {
            if (CanMoveToNextPage)
            {
                MoveToNextPage();
                InvokeBackgroundWorker();
            }
        }

        public string SiteServerName
        {
            set;
            get;
        }

        /// <summary>
        /// Order matters here: connection is assigned before the version check, and the check sets
        /// isSCCM2012R2 before both flags are passed to SaveZipViewModel.
        /// </summary>
        public DriverImportWizardViewModel(WqlConnectionManager wqlConnection)
            : this()
        {
            this.connection = wqlConnection;
            this.isSCCMSP1 = isSCCM2012SP1();
            List<CompleteStep> stepList = new List<CompleteStep>();
            stepList.Add(new CompleteStep()
            {
                //Seting up the point where we need to download the CCS build / entry point for the driver import wizard
                ViewType = typeof(View.SaveZipView),
                ViewModel = new SaveZipViewModel(this.isSCCMSP1, this.isSCCM2012R2, connection)
            });

            stepList.Add(new CompleteStep()
            {
                //Seting up the point where we are extracing the driver from the download
                ViewType = typeof(View.SaveDriverView),
                ViewModel = new SaveDriverViewModel()
            });

            stepList.Add(new CompleteStep()
            {
                //This is where we get users selection
                ViewType = typeof(View.BootImageSelectionView),
                ViewModel = new BootImageSelectionViewModel()
            });

            stepList.Add(new CompleteStep()
            {
                //This where we display the progress of driver import 
                ViewType = typeof(View.DriverImportProgressView),
                ViewModel = new DriverImportProgressViewModel()
            });
            stepList.Add(new CompleteStep()
            {
                //Summary view
                ViewType = typeof(View.SummaryView),
                ViewModel = new SummaryViewModel()
            });

            // The page order fixed here is what the numeric indexes elsewhere depend on: 0 zip, 1
            // extract path, 2 boot images, 3 progress, 4 summary.
            Pages = new System.Collections.ObjectModel.ReadOnlyCollection<CompleteStep>(stepList);
           
            this.FinishButtonContent = "Import Drivers";
            this.FinishButtonToolTip = "Import the drivers and create driver package";
        }

        /// <summary>
        /// Finish is enabled only on the boot image page, so stepping back from it turns Finish
        /// off. If the current page refuses, its ErrorMessage is shown instead.
        /// </summary>
        protected override void MoveToPreviousPage()
        {
            if(this.CanMoveToPreviousPage)
            {
                base.MoveToPreviousPage();

                this.EnableFinishButton = false;
            }
            else
            {
                MessageBox.Show(this.CurrentPage.ViewModel.ErrorMessage, Resources.CreateCalranexUCSCSeriesServerDriverPackage, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        protected override void MoveToNextPage()
        {
            try
            {
                if (this.CanMoveToNextPage)
                {
                    base.MoveToNextPage();
                    // Index 2 is the boot image page. The list is fetched, and Next is disabled so
                    // the wizard can only end here through Finish.
                    if (CurrentPageIndex == 2)
                    {
                        PopulateBootImageSelection();
                        this.EnableFinishButton = true;
                        this.EnableNextButton = false;
                    }
                    // Index 3 is the progress page. All navigation is off while the worker runs;
                    // RunWorkerCompleted moves on to the summary.
                    if (CurrentPageIndex == 3)
                    {
                        this.EnableFinishButton = false;
                        this.EnableBackButton = false;
                        this.EnableNextButton = false;
                    }
                }
                else
                {
                    MessageBox.Show(this.CurrentPage.ViewModel.ErrorMessage, Resources.CreateCalranexUCSCSeriesServerDriverPackage, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception exception)
            {
                // Errors from page logic or from filling the boot image list are logged and shown
                // rather than passed to the UI framework.
                CIMCApplicationLogger.Instance.LogError("Exception while moving to the next page", exception);
                MessageBox.Show(exception.Message, Resources.CreateCalranexUCSCSeriesServerDriverPackage, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Gets the boot image list
        /// </summary>
        private void PopulateBootImageSelection()
        {
            // Does nothing unless the current page is the boot image page. It asks
            // ConfigMgrWrapper for boot images using the literal "9" and the BootImageVersion
            // chosen on page 0. Each entry becomes an unselected row, and adding a row raises
            // RowChanged, which recomputes SelectAll. A null result leaves the table empty.
            BootImageSelectionViewModel bootImageSelectViewModel = this.CurrentPage.ViewModel as BootImageSelectionViewModel;
            if(bootImageSelectViewModel != null)
            {
                DataTable driverInformationTable = bootImageSelectViewModel.DriverInformationTable;
                ConfigMgrWrapper wrapper = new ConfigMgrWrapper(connection);
                SaveZipViewModel saveZipViewModel = this.Pages[0].ViewModel as SaveZipViewModel;
                Dictionary<string, string> bootlist = wrapper.GetBootImageListByArchitecture("9", saveZipViewModel.BootImageVersion);
                if (bootlist != null)
                {
                    foreach (var boot in bootlist)
                    {
                        DataRow row = driverInformationTable.NewRow();
                        row["Selected"] = false;
                        row["BootId"] = boot.Key;
                        row["BootName"] = boot.Value;
                        driverInformationTable.Rows.Add(row);
                    }
                }
                // Refreshes IsBootImageSettingsEnabled, which is true only if rows were just
                // added.
                bootImageSelectViewModel.UpdateUi();
            }
        }

        /// <summary>
        /// Background worker to import the drivers to configuration manager
        /// </summary>
        BackgroundWorker DriverImportBgWorker = new BackgroundWorker();

        /// <summary>
        /// Cancels the background thread
        /// </summary>
        public void CancelBackgroundWorker()
        {
            // CancelAsync only raises CancellationPending; it does not stop DoWork by itself.
            if (DriverImportBgWorker.IsBusy)
                DriverImportBgWorker.CancelAsync();
        }


        /// <summary>
        /// Invokes the background thread
        /// </summary>
        public void InvokeBackgroundWorker()
        {
            (this.CurrentPage.ViewModel as DriverImportProgressViewModel).ProgressBarCurrentValue = 0;
            // Handlers are added on every call and RunWorkerAsync throws if the worker is already
            // busy. FinishAction is the only caller shown. ReportProgress throws unless
            // WorkerReportsProgress is set, which is why it is set before starting.
            DriverImportBgWorker.WorkerSupportsCancellation = true;
            DriverImportBgWorker.WorkerReportsProgress = true;
            DriverImportBgWorker.DoWork += DriverImportBgWorker_DoWork;
            DriverImportBgWorker.ProgressChanged += DriverImportBgWorker_ProgressChanged;
            DriverImportBgWorker.RunWorkerCompleted += DriverImportBgWorker_RunWorkerCompleted;
            DriverImportBgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The work that needs to be done after driver import is complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DriverImportBgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the thread that started the worker, the UI thread via FinishAction.
            // SummaryText was already written in DoWork's finally, so UpdateUI only notifies the
            // view. The base MoveToNextPage goes from page 3 to page 4 without this class's index
            // checks.
            DriverImportProgressViewModel viewModel = this.CurrentPage.ViewModel as DriverImportProgressViewModel;
            viewModel.ProgressBarCurrentValue = 100;
            viewModel.ImportProgress = "Complete";
            viewModel.UpdateSource();
            (this.Pages[4].ViewModel as SummaryViewModel).UpdateUI();
            base.MoveToNextPage();
            this.EnableBackButton = false;
        }

        /// <summary>
        /// Update the progress bar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DriverImportBgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is always one of the status strings passed to ReportProgress in this
            // class, so ToString yields the message shown and logged.
            DriverImportProgressViewModel viewModel = this.CurrentPage.ViewModel as DriverImportProgressViewModel;
            viewModel.ProgressBarCurrentValue = e.ProgressPercentage;
            viewModel.ImportProgress = string.Format("Processing {0}%...", e.ProgressPercentage );
            viewModel.ImportStatusMessage = e.UserState.ToString();
            CIMCApplicationLogger.Instance.LogInfo(viewModel.ImportStatusMessage);
            viewModel.UpdateSource();
        }

        /// <summary>
        /// Reports progress at fixed points: 1 start, 4 download, 10 extract, 20 package creation,
        /// 25–80 spread over the drivers, 80–100 over boot image updates, then 100. Early returns
        /// and exceptions still reach the finally block, so the summary page always receives text
        /// listing errors and successes.
        /// </summary>
        private void DriverImportBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<string> successString = new List<string>();
            List<string> errorString = new List<string>();
            IResultObject driverPackage = null;
            string errorMessage = string.Empty;
            //Download the driver Zip
            DriverImportBgWorker.ReportProgress(1, "Getting the driver Zip file");
            try
            {
                string driverZipFile = GetDriverZipPath(out errorMessage);
                // Only a non-empty message means failure; on success GetDriverZipPath leaves it
                // null.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    CIMCApplicationLogger.Instance.LogError("Failed to get the driver details from calranex.com: " + errorMessage);
                    e.Result = "Driver download from calranex.com failed";
                    errorString.Add(e.Result.ToString());
                    return;
                }
                CIMCApplicationLogger.Instance.LogInfo("Got the driver Zip file :" + driverZipFile);
                SaveDriverViewModel saveDriverViewModel = this.Pages[1].ViewModel as SaveDriverViewModel;
                DriverImportBgWorker.ReportProgress(10, "Extracting the driver Zip file");
                //Extract the driver Zip file
                bool fileExtracted = Utilities.ExtractZipFile(driverZipFile, saveDriverViewModel.DriverSavePath);
                if (!fileExtracted)
                {
                    CIMCApplicationLogger.Instance.LogError(string.Empty, "Extraction of Zip failed");
                    e.Result = "Failed to extract the driver zip file";
                    errorString.Add("Failed to extract the driver zip file.");
                    return;
                }
                else
                {
                    successString.Add("Successfully extracted the driver zip file.");
                    CIMCApplicationLogger.Instance.LogInfo("Successfully extracted the driver zip file.");
                }

                //Get the selected boot image list
                List<string> bootIdList = GetBootImageList();

                //Get the driver package information
                DriverPackageInformation packageInformation = this.GetDriverPackageName(saveDriverViewModel.DriverSavePath, saveDriverViewModel.PackageSavePath);

                // For packages whose name contains "2012", the chipset folder is deleted before
                // the INF scan so its drivers are never imported. "R2" in the name selects the R2
                // folder. A missing folder throws, which is logged at debug level and ignored.
                if (packageInformation.PackageName.Contains("2012"))
                {
                    CIMCApplicationLogger.Instance.LogInfo("User is importing 2012 or 2012 R2 drivers So skip chipset for now..");
                    try
                    {
                        String driverPath = Path.Combine(saveDriverViewModel.DriverSavePath, "w2k12_ChipInt");
                        if (packageInformation.PackageName.Contains("R2"))
                        {
                            driverPath = Path.Combine(saveDriverViewModel.DriverSavePath, "w2k12r2_ChipInt");
                        }
                        CIMCApplicationLogger.Instance.LogInfo("Skip chipset from the location:", driverPath);
                        System.IO.Directory.Delete(driverPath, true);
                    }
                    catch (Exception exe)
                    {
                        CIMCApplicationLogger.Instance.LogDebug("Ignore the exception", exe.Message, exe.StackTrace);
                    }
                }
                //Get the driver list
                List<DriverImportInformation> driverInformation = GetDriverInformationList(saveDriverViewModel.DriverSavePath, bootIdList);
                CIMCApplicationLogger.Instance.LogInfo("GetDriverInformationList done");
                // GetDriverInformationList returns null both when no INF exists and when the scan
                // fails, so a non-null list always has at least one entry.
                if (driverInformation == null)
                {
                    e.Result = "There are no drivers available for importing";
                    errorString.Add("There are no drivers available for importing.");
                    return;
                }

                ConfigMgrWrapper wrapper = new ConfigMgrWrapper(connection);
                CIMCApplicationLogger.Instance.LogInfo("Creating the Driver package now");
                DriverImportBgWorker.ReportProgress(20, string.Format("Creating the {0} driver package", packageInformation.PackageName));
                driverPackage = wrapper.CreateDriverPackage(packageInformation);
                if (driverPackage == null)
                {
                    // With no package, the driver loop is skipped entirely and only this error
                    // reaches the summary.
                    DriverImportBgWorker.ReportProgress(100, "Failed to Create driver package");
                    errorString.Add("Failed to Create driver package" + packageInformation.PackageName + ".");
                }
                else
                {
                    driverPackage.Get();
                    // Category and folder failures are only logged. Import continues with the
                    // empty value, so later category or folder calls receive it as is.
                    string driverCategory = wrapper.CreateCategory("Calranex UCS Windows PE Drivers (x64)");
                    if (string.IsNullOrEmpty(driverCategory))
                    {
                        CIMCApplicationLogger.Instance.LogError("Unable to create category for WinPE drivers");
                    }
                    string driverFolder = wrapper.CreateConsoleFolder(packageInformation.PackageName, ContainerItemType.Driver, 0);
                    if(string.IsNullOrEmpty(driverFolder))
                    {
                        CIMCApplicationLogger.Instance.LogError("Unable to create folder for drivers");
                    }

                    double progress = 25;
                    int maxValue = 80;
                    // The 25–80 range is split evenly over the drivers. Example: 11 drivers gives
                    // a step of 5, so reports read 25, 30, … 75. The count cannot be zero here
                    // because an empty scan returned early.
                    double driverLoop = (maxValue - progress) / driverInformation.Count;
                    foreach (var item in driverInformation)
                    {
                        DriverImportBgWorker.ReportProgress((int)progress, string.Format("Importing the driver: \n{0}\\{1}", item.DriverPath, item.DriverName));
                        IResultObject resultObject = wrapper.ImportInfDriver(item.DriverPath, item.DriverName, out errorMessage);
                        // A driver counts as imported only when an object came back and no error
                        // message was set; otherwise it is listed as a failure and nothing is
                        // added for it.
                        if (resultObject != null && string.IsNullOrEmpty(errorMessage))
                        {
                            resultObject.Get();
                            CIMCApplicationLogger.Instance.LogInfo(string.Empty, "Adding the driver to the driver package now..", item.DriverName);
                            wrapper.AddDriversToDriverPackage(driverPackage, resultObject);
                            // The driver's CI_UniqueID is what places it in the console folder
                            // created above.
                            wrapper.AddItemToFolder(resultObject["CI_UniqueID"].StringValue, ContainerItemType.Driver, driverFolder);
                            //Add to the boot image if selected
                            string finalPath = Path.Combine(item.DriverPath , item.DriverName);
                            //for 2012 R2 skip these drivers for the boot image
                            if (finalPath.Contains("w2k12r2_StoCis\\fnic2k12.inf") || finalPath.Contains("w2k12r2_StoEmuLpe1x002\\oemsetup.inf") || finalPath.Contains("w2k12r2_NetQle8362\\iSCSI\\ql40xscs.inf") || finalPath.Contains("w2k12r2_StoEmuOce1x102\\oemsetup.inf")) 
                            {
                                // These four INF paths stay in the package and folder but are kept
                                // out of every boot image, and are still reported as a success.
                                CIMCApplicationLogger.Instance.LogDebug(string.Empty, "Skipping the driver for boot image as it is not required.", finalPath);
                                successString.Add("Successfully imported and added the " + finalPath + " to the package.");
                                continue;
                            }
                            // An exact string match on the package version; only for 2.0.2 and
                            // 2.0.3 are the listed Broadcom INFs kept out of boot images.
                            if (packageInformation.Version.CompareTo("2.0.2") == 0 || packageInformation.Version.CompareTo("2.0.3") == 0 )
                            {
                                if ((finalPath.Contains("w2k8r2_NetBcm\\bxvbd.inf")) || (finalPath.Contains("w2k8r2_NetBcm\\evbd.inf"))
                                    || (finalPath.Contains("w2k12r2_NetBcm\\bxvbd.inf")) || (finalPath.Contains("w2k12r2_NetBcm\\evbd.inf")))
                                {
                                    CIMCApplicationLogger.Instance.LogDebug(string.Empty, "Skipping the driver for boot image as it is not required.", finalPath);
                                    successString.Add("Successfully imported and added the " + finalPath + " to the package.");
                                    continue;
                                }
                            } 
                            // The same check runs for each selected boot image. A driver that
                            // passes is added to that image and tagged with the WinPE category
                            // each time.
                            foreach (var id in item.BootImageIDList)
                            {
                                if (this.IsDriverRequiredForBootImage(resultObject))
                                {
                                    CIMCApplicationLogger.Instance.LogInfo(string.Empty, "Adding the driver to the boot image package now..", item.DriverName);
                                    wrapper.AddDriverToBootImagePackage(resultObject, id);
                                    wrapper.AddDriverCategory(resultObject, driverCategory);
                                }
                            }
                            successString.Add("Successfully imported and added the " + Path.Combine(item.DriverPath, item.DriverName) + " to the package.");
                        }
                        else
                        {
                            CIMCApplicationLogger.Instance.LogError(string.Empty, errorMessage);
                            errorString.Add("Failed to import the " + Path.Combine(item.DriverPath, item.DriverName) + " to the package");
                        }
                        progress = progress + driverLoop;
                    }
                    // The "update point" choice from page 2 redistributes boot images once after
                    // all drivers are added. The range is 80–100, so 4 images give 80, 85, 90, 95.
                    // With no selected ids the step divides by zero into infinity, but the loop
                    // body never runs.
                    BootImageSelectionViewModel bootImagePage = this.Pages[2].ViewModel as BootImageSelectionViewModel;
                    if(bootImagePage.UpdatePoint)
                    {
                        progress = 80;
                        maxValue = 100;
                        driverLoop = (maxValue - progress) / bootIdList.Count;
                        foreach (var item in bootIdList)
                        {
                            DriverImportBgWorker.ReportProgress((int)progress, "Updating the boot image now");
                            wrapper.UpdateBootImage(item);
                            progress = progress + driverLoop;
                        }
                    }

                    DriverImportBgWorker.ReportProgress(100, "Complete");

                }

            }
            catch (Exception exception)
            {
                // Any unexpected failure is summarized by one generic line; the details are only
                // in the log.
                CIMCApplicationLogger.Instance.LogError("Exception in method:", exception);
                errorString.Add("There was an error while importing drivers");
            }
            finally
            {
                //Show the summary view
                SummaryViewModel summaryViewModel = this.Pages[4].ViewModel as SummaryViewModel;
                // The summary lists errors first, then any successes; with no errors it shows the
                // success header followed by every success line. It is assigned from the worker
                // thread, and the view is refreshed later in RunWorkerCompleted.
                StringBuilder strBuilder = new StringBuilder();
                if (errorString.Count >= 1)
                {
                    strBuilder.AppendLine("Driver Import Wizard completed with errors\n\n");
                    strBuilder.AppendLine("Errors:\n\n");
                    errorString.ForEach(x => strBuilder.AppendLine(x));
                    
                    if (successString.Count >= 1)
                    {
                        strBuilder.AppendLine("\n\nSuccess: \n\n");
                        successString.ForEach(x => strBuilder.AppendLine(x));
                    }
                }
                else
                {
                    strBuilder.AppendLine("Driver Import Wizard completed Successfully \n\n");
                    successString.ForEach(x => strBuilder.AppendLine(x));
                }

                summaryViewModel.SummaryText = strBuilder.ToString();
            }
        }

        /// <summary>
        /// Decides whether an imported driver goes into boot images. True when DriverBootCritical
        /// is set, when the class is SCSIAdapter or Net (case-insensitive), or when the provider
        /// contains LSI or BROADCOM in any case; otherwise false. Example: class "Display" from
        /// provider "Intel" gives false. Any exception, such as a null provider string, also gives
        /// false.
        /// </summary>
        private bool IsDriverRequiredForBootImage(IResultObject driverObj)
        {
            bool result = true;
            try
            {
                bool bootDriverRequired = driverObj["DriverBootCritical"].BooleanValue;
                if (bootDriverRequired)
                    return result;

                string driverClass = driverObj["DriverClass"].StringValue;
                string driverProvider = driverObj["DriverProvider"].StringValue;

                if (string.Compare(driverClass, "SCSIAdapter", true) == 0 || //SCSIAdapter
                    string.Compare(driverClass, "Net", true) == 0 ||           //Net
                    driverProvider.ToUpper().Contains("LSI") == true ||         //LSI
                    driverProvider.ToUpper().Contains("BROADCOM") == true)     //Broadcom
                    return result;

                result = false;

            }
            catch(Exception exception)
            {
                result = false;
                CIMCApplicationLogger.Instance.LogError("Exception while getting the driver package name", exception);
            }
            return result;
        }


        /// <summary>
        /// Gets the list of boot image list as string array
        /// </summary>
        /// <returns></returns>
        private List<string> GetBootImageList()
        {
            // Reads the selection live from page 2's table, so it reflects the checkboxes as they
            // were when Finish was pressed.
            return (this.Pages[2].ViewModel as BootImageSelectionViewModel).SelectedBootImage;
        }


        /// <summary>
        /// Gets the driver information list from the extracted Zip
        /// </summary>
        /// <param name="driversPath"></param>
        /// <param name="bootImageList"></param>
        /// <returns></returns>
        private List<DriverImportInformation> GetDriverInformationList(string driversPath, List<string> bootImageList)
        {
            // Searches the extracted folder and all subfolders for *.inf files, one entry per file
            // with its folder and name. It returns null rather than an empty list when nothing
            // matches or the scan throws. Every entry shares the same boot id list instance.
            List<DriverImportInformation> driverImportInfoList = null;
            try
            {
                DirectoryInfo filesInDriverPath = new DirectoryInfo(driversPath);
                FileInfo[] fileArray = filesInDriverPath.GetFiles("*.inf", SearchOption.AllDirectories);
                if (fileArray.Length > 0)
                {
                    foreach (FileInfo file in fileArray)
                    {
                        if (driverImportInfoList == null)
                            driverImportInfoList = new List<DriverImportInformation>();

                        driverImportInfoList.Add(new DriverImportInformation()
                        {
                            DriverName = file.Name,
                            DriverPath = file.DirectoryName,
                            BootImageIDList = bootImageList
                        });

                    }
                }
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while getting the list of files", exception);
                driverImportInfoList = null;
            }
            return driverImportInfoList;
        }

        
        /// <summary>
        /// Gets the driver package name from the extracted Zip
        /// </summary>
        /// <param name="driverPath"></param>
        /// <param name="driverPackagePath"></param>
        /// <returns></returns>
        private DriverPackageInformation GetDriverPackageName(string driverPath, string driverPackagePath)
        {
            // Deserializes DriverPackageInfo.xml from the root of the extracted folder and stamps
            // the package source path onto it. It returns null when the file is absent or
            // deserialization throws.
            DriverPackageInformation driverPackageInformation = null;
            try
            {
                //Get the package information file
                string packageInformationFile = Path.Combine(driverPath, "DriverPackageInfo.xml");
                CIMCApplicationLogger.Instance.LogInfo("Getting the package informtion from the file " + packageInformationFile);
                if (!System.IO.File.Exists(packageInformationFile))
                {
                    CIMCApplicationLogger.Instance.LogError("Driver package information file doesn't exist");
                }
                else
                {
                    driverPackageInformation = Utilities.DeSerialize<DriverPackageInformation>(packageInformationFile);
                }

                if (driverPackageInformation != null)
                    driverPackageInformation.PackageSourcePath = driverPackagePath;

            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while getting the driver package name", exception);
            }
            return driverPackageInformation;
        }

        /// <summary>
        /// Downloads the drivers from calranex.com depending upon the authentication
        /// </summary>
        /// <param name="errorstring"></param>
        /// <returns></returns>
        private string GetDriverZipPath(out string errorstring)
        {
            // A network share choice returns the user's file path directly with no download or
            // checksum. Otherwise the zip is downloaded to DownloadPath\ImageName with the given
            // credentials and optional proxy. When a checksum is supplied and does not match, the
            // file is deleted and an error is set. The path is returned even after an error, so
            // callers must check errorstring first.
            errorstring = null;
            string filePath = null;
            SaveZipViewModel saveZipViewModel = this.Pages[0].ViewModel as SaveZipViewModel;
            if (saveZipViewModel.NetworkShare == true)
            {
                return saveZipViewModel.FileName;
            }

            try
            {
                CcoImageDetails driverInformation = saveZipViewModel.DriverZip;
                string downloadUrl = string.Empty;

                filePath = Path.Combine(saveZipViewModel.DownloadPath, driverInformation.ImageName);
                DriverImportBgWorker.ReportProgress(4, "Downloading Drivers from Calranex.com");
                downloadUrl = driverInformation.Url;

                CIMCApplicationLogger.Instance.LogInfo("Image Name", driverInformation.ImageName);
                CIMCApplicationLogger.Instance.LogInfo("Version", driverInformation.Version);
                CIMCApplicationLogger.Instance.LogInfo("Url", driverInformation.Url);
                CIMCApplicationLogger.Instance.LogInfo("IpUrl", driverInformation.IpUrl);
                CIMCApplicationLogger.Instance.LogInfo("ChecksumMd5", driverInformation.ChecksumMd5);
                CIMCApplicationLogger.Instance.LogInfo("FileDescription", driverInformation.FileDescription);
                CIMCApplicationLogger.Instance.LogInfo("Size", driverInformation.Size.ToString());


                using (WebClient www = new WebClient())
                {
                    www.Credentials = driverInformation.Credentials;
                    if (driverInformation.Proxy != null)
                        www.Proxy = driverInformation.Proxy;
                    www.DownloadFile(downloadUrl, filePath);
                }

                if (!string.IsNullOrEmpty(driverInformation.ChecksumMd5) && !FileMatchesMd5(filePath, driverInformation.ChecksumMd5))
                {
                    CIMCApplicationLogger.Instance.LogError("Checksum of the downloaded driver file does not match", filePath);
                    File.Delete(filePath);
                    errorstring = "Checksum of the downloaded driver file does not match";
                }
            }
            catch (WebException webException)
            {
                CIMCApplicationLogger.Instance.LogError("Exception in driver download ", webException);
                errorstring = webException.Message;
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception in driver download", exception);
                errorstring = exception.Message;
            }
            return filePath;
        }

        /// <summary>
        /// Hashes the file and formats the digest as hex without dashes (bytes AB-CD become
        /// "ABCD"). The result is compared case-insensitively against the trimmed expected value.
        /// </summary>
        private static bool FileMatchesMd5(string filePath, string expectedMd5)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                string actual = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
                return string.Equals(actual, expectedMd5.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
