/*
 * Drives a four-page wizard that collects server addresses and credentials, authenticates each
 * address, lets the user pick servers and imports the picked ones over the WQL connection. Each
 * page change reads the previous page's view model by its fixed index in Pages and fills the next
 * page's DataTable with one row per server. It then hands the slow work to that page's view model
 * through a delegate BeginInvoke, so it runs on a thread-pool thread. Authenticated servers, keyed
 * by serial tag, are copied into ServerInformationDictionary when the selection page opens and
 * looked up again when Finish starts the import. Within this class, Back and Next are turned on
 * again only by the authentication-complete handler.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Calranex.Integration.UI;
using System.Windows;
using Calranex.Integration.Common;
using Calranex.Integration.ImportServers.View;
using Calranex.Integration.Types;
using System.Data;
using System.Collections.ObjectModel;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Calranex.Integration.UI.Common.ViewModel;
using Calranex.Integration.UI.Common;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace Calranex.Integration.ImportServers.ViewModel
{
    class ImportServersViewModel : WizardControlViewModel
    {
        /// <summary>
        /// Passed unchanged to the import work; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        WqlConnectionManager connection;

        /// <summary>
        /// Matches the signature of AuthenticationProgressViewModel.CreateAuthThreadPool so that
        /// method can be started asynchronously with BeginInvoke.
        /// </summary>
        public delegate void CreateAuthThreadPoolDelegate(Dictionary<string, object> serverList);

        /// <summary>
        /// Matches ImportProgressViewModel.CreateImportServerThreadPool for the same asynchronous
        /// start.
        /// </summary>
        public delegate void CreateImportServerThreadPoolDelegate(List<CalranexUCSServerInformation> serverList,WqlConnectionManager connection);

        /// <summary>
        /// Keyed by serial tag; it is filled when the selection page opens and read by
        /// FinishAction, so Finish depends on that page having been reached first.
        /// </summary>
        Dictionary<string, CalranexUCSServerInformation> ServerInformationDictionary { get; set; }

        public ImportServersViewModel()
        {
            // The page order fixed here is relied on elsewhere, where Pages[0] to Pages[3] are
            // cast to specific view model types.
            Pages = AddPagesToWizard();
            this.FinishButtonContent = "Import Servers";
            this.FinishButtonToolTip = "Import Servers in to Configuration Manager";
        }

        public ImportServersViewModel(WqlConnectionManager connection)
            : this()
        {
            this.connection = connection;
        }

        /// <summary>
        /// Adds the user control pages to wizard
        /// </summary>
        /// <returns></returns>
        ReadOnlyCollection<CompleteStep> AddPagesToWizard()
        {
            // Index 0 is input, 1 is authentication progress, 2 is server selection and 3 is
            // import progress; reordering these breaks every hard-coded cast in this class.
            List<CompleteStep> pagesList = new List<CompleteStep>()
            {
                new CompleteStep()
                {                    
                    ViewModel = new ImportServersInputViewModel(),
                    ViewType = typeof(ImportServersInputView)
                },
                new CompleteStep()
                {
                    ViewModel = new AuthenticationProgressViewModel(),
                    ViewType = typeof(AuthenticationProgressView)
                },
                new CompleteStep()
                {
                    ViewModel = new ServerSelectionViewModel(),
                    ViewType = typeof(ServerSelectionView)
                },
                new CompleteStep()
                {
                    ViewModel = new ImportProgressViewModel(),
                    ViewType = typeof(ImportProgressView)
                }
            };

            return new ReadOnlyCollection<CompleteStep>(pagesList);
        }

        
        /// <summary>
        /// Function which gets invoked when user clicks on Finish button
        /// </summary>
        protected override void FinishAction()
        {
            if (CanMoveToNextPage)
            {
                // Calls the base move, not this class's override, so the page switch logic is
                // skipped and the import page (index 3) is shown directly.
                base.MoveToNextPage();
                // All buttons stay off from here on, because nothing in this class enables them
                // again after an import starts.
                this.EnableBackButton = false;
                EnableNextButton = false;
                EnableFinishButton = false;

                // SelectedServers holds serial tags, which the import overload resolves through
                // ServerInformationDictionary.
                ServerSelectionViewModel serverSelectionViewModel = (ServerSelectionViewModel)Pages[2].ViewModel;
                CreateServerInformationView(serverSelectionViewModel.SelectedServers, (ImportProgressViewModel)Pages[3].ViewModel);                
            }
            else
            {
                // The current page's view model supplies the reason it cannot move on.
                MessageBox.Show(this.CurrentPage.ViewModel.ErrorMessage, Properties.Resources.WizardTitle,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Wizard previous page
        /// </summary>
        protected override void MoveToPreviousPage()
        {
            if (CanMoveToPreviousPage)
            {
                base.MoveToPreviousPage();
            }
            else
            {
                MessageBox.Show(this.CurrentPage.ViewModel.ErrorMessage, Properties.Resources.WizardTitle,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Finish is offered only on the server selection page; stepping back from it to an
            // earlier page turns Finish off.
            if (this.CurrentPageIndex == 2)
            {
                EnableFinishButton = true;
            }
            else
            {
                EnableFinishButton = false;
            }
        }

        /// <summary>
        /// Wizard Next Page
        /// </summary>
        protected override void MoveToNextPage()
        {
            try
            {
                if (CanMoveToNextPage)
                {
                    base.MoveToNextPage();

                    // CurrentPageIndex is read after the base move, so case 1 means the
                    // authentication page was just entered and case 2 means the selection page
                    // was.
                    switch (this.CurrentPageIndex)
                    {
                        case 1:
                            ImportServersInputViewModel importServersInputVM = (ImportServersInputViewModel)Pages[0].ViewModel;
                            if (importServersInputVM.IPAddressList != null)
                            {
                                // Back and Next are disabled before authentication starts, and
                                // stay so until authProgressVM_AuthComplete turns them on again.
                                EnableBackButton = false;
                                EnableNextButton = false;
                                CreateServerInformationView(importServersInputVM.IPAddressList, (AuthenticationProgressViewModel)Pages[1].ViewModel);
                            }
                            break;
                        case 2:
                            AuthenticationProgressViewModel authViewModel = (AuthenticationProgressViewModel)Pages[1].ViewModel;
                            // Stored on this class so FinishAction can later map selected serial
                            // tags back to full server information.
                            ServerInformationDictionary = authViewModel.ServerInformationDictionary;

                            if (ServerInformationDictionary != null)
                            {
                                CreateServerInformationView(ServerInformationDictionary, (ServerSelectionViewModel)Pages[2].ViewModel);
                                // From the selection page the only way on is Finish, which runs
                                // the import.
                                EnableNextButton = false;
                                EnableFinishButton = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    MessageBox.Show(this.CurrentPage.ViewModel.ErrorMessage, Properties.Resources.WizardTitle,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from work started with BeginInvoke run on another thread and do not
                // reach this handler; only errors in the synchronous page setup are logged here.
                CIMCApplicationLogger.Instance.LogError(this.CurrentPage.ViewModel.ErrorMessage, ex);
                MessageBox.Show(this.CurrentPage.ViewModel.ErrorMessage, Properties.Resources.WizardTitle,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region SERVER INFORMATION
        /// <summary>
        /// Adds one Running row per selected serial tag to the import table, then starts the import
        /// of those servers asynchronously; a tag missing from ServerInformationDictionary throws
        /// KeyNotFoundException.
        /// </summary>
        private void CreateServerInformationView(List<string> serversList, ImportProgressViewModel importProgressVM)
        {
            DataTable dTable = importProgressVM.ServerInformationTable;
            List<CalranexUCSServerInformation> selectedUCSInformationList = new List<CalranexUCSServerInformation>();
            foreach (string serialTag in serversList)
            {
                DataRow rowObj = dTable.NewRow();
                CalranexUCSServerInformation serverInfo = ServerInformationDictionary[serialTag];

                rowObj["IPAddress"] = serverInfo.CIMCInformation.IPAddress;
                rowObj["SerialNumber"] = serverInfo.SerialTag;
                rowObj["Status"] = AuthenticationStatus.Running;
                rowObj["StatusMessage"] = Properties.Resources.ImportingServer;
                dTable.Rows.Add(rowObj);

                selectedUCSInformationList.Add(serverInfo);
            }

            CreateImportServerThreadPoolDelegate delegateThread = importProgressVM.CreateImportServerThreadPool;
            // No callback is given, so this method returns at once while the import proceeds on a
            // thread-pool thread.
            delegateThread.BeginInvoke(selectedUCSInformationList, this.connection, null, null);


        }

        /// <summary>
        /// Lists every authenticated server unchecked; the dictionary key is written as the serial
        /// number.
        /// </summary>
        private void CreateServerInformationView(Dictionary<string, CalranexUCSServerInformation> serversDict, ServerSelectionViewModel serverSelectionViewModel)
        {
            DataTable dTable = serverSelectionViewModel.ServerInformationTable;

            foreach (KeyValuePair<string, CalranexUCSServerInformation> item in serversDict)
            {
                DataRow rowObj = dTable.NewRow();
                rowObj["Selected"] = false;
                rowObj["IPAddress"] = item.Value.CIMCInformation.IPAddress;
                rowObj["SerialNumber"] = item.Key;
                rowObj["Model"] = item.Value.Model;
                dTable.Rows.Add(rowObj);
            }

            // Subscribed after the rows are added, so adding them does not raise
            // CheckBox_CheckedChanged; only later edits such as ticking a box do.
            serverSelectionViewModel.ServerInformationTable.RowChanged += new DataRowChangeEventHandler(serverSelectionViewModel.CheckBox_CheckedChanged);
        }

        /// <summary>
        /// Fills the authentication table and starts authenticating only the addresses that still
        /// need it. All entries are assumed to share one credential set, taken from the first
        /// value, so an empty dictionary makes First throw.
        /// </summary>
        private void CreateServerInformationView(Dictionary<string, object> ipAddressList, AuthenticationProgressViewModel authProgressVM)
        {
            DataTable dtTable = authProgressVM.ServerInformationTable;

            Dictionary<string, object> addressListToAuthWith = new Dictionary<string, object>();

            CIMCCredentials cimcCred = (CIMCCredentials)ipAddressList.Values.First();
            CIMCCredentials currentCimcCreds = authProgressVM.CimcCredentials;

            // Reuses earlier results only when secure flag, password, port and user name all match
            // the stored credentials, compared case-sensitively; any difference starts over.
            if (currentCimcCreds != null && cimcCred.IsSecure == currentCimcCreds.IsSecure && string.Compare(cimcCred.Password, currentCimcCreds.Password, false) == 0 && string.Compare(cimcCred.Port, currentCimcCreds.Port, false) == 0 && string.Compare(cimcCred.UserName, currentCimcCreds.UserName, false) == 0)
            {
                // The list is built before deleting so the row collection is not changed while it
                // is enumerated. Example: rows exist for A and B and the new list holds B and C; A
                // is removed, C is added and authenticated, and B keeps its earlier result.
                IEnumerable<string> removeList = dtTable.Rows.Cast<DataRow>().Select(row => row["IPAddress"].ToString()).Where(ipAddress => !ipAddressList.ContainsKey(ipAddress)).ToList();

                foreach (string ipAddres in removeList)
                {
                    // remove the row for table
                    DataRow rowToRemove = dtTable.Rows.Find(ipAddres);
                    // Rows.Find and Rows.Contains below require IPAddress to be the table's
                    // primary key, otherwise they throw.
                    if (rowToRemove != null)
                    {
                        rowToRemove.Delete();
                    }

                    // remove from the collection
                    if (authProgressVM.ServerInformationDictionary != null)
                    {
                        ICollection<CalranexUCSServerInformation> collection = authProgressVM.ServerInformationDictionary.Values;
                        // SingleOrDefault throws if two loaded servers share this IP address.
                        var loadedServere = collection.SingleOrDefault(server => server.CIMCInformation.IPAddress.Equals(ipAddres));
                        if (loadedServere != null)
                        {
                            string serialNum = loadedServere.SerialTag;
                            if (!string.IsNullOrEmpty(serialNum) && authProgressVM.ServerInformationDictionary.ContainsKey(serialNum))
                            {
                                authProgressVM.ServerInformationDictionary.Remove(serialNum);
                            }
                        }
                    }
                }

                // Lazily evaluated, but it enumerates the input dictionary rather than the table,
                // so adding rows in the loop does not disturb it.
                var itemsToAdd = ipAddressList.Where(item => !dtTable.Rows.Contains(item.Key));

                foreach (KeyValuePair<string, object> itemToAdd in itemsToAdd)
                {
                    // Only addresses with no existing row are passed to authentication.
                    addressListToAuthWith[itemToAdd.Key] = itemToAdd.Value;

                    DataRow rowObj = dtTable.NewRow();
                    rowObj["IPAddress"] = itemToAdd.Key;
                    rowObj["Status"] = AuthenticationStatus.Running;
                    rowObj["StatusMessage"] = Properties.Resources.AuthenticatingCIMC;
                    rowObj["Tag"] = Calranex.Integration.Common.Utilities.retIpTag(itemToAdd.Key.ToString());
                    dtTable.Rows.Add(rowObj);
                }
            }
            else
            {
                // clear the server inforamtion and server dictionary
                authProgressVM.ServerInformationTable = null;
                // Dropping the dictionary discards all earlier authentication results, because
                // they were made with other credentials.
                authProgressVM.ServerInformationDictionary = null;
                // Stored so the next visit can compare against these credentials.
                authProgressVM.CimcCredentials = cimcCred;
                // Read again because dtTable still refers to the table that was just replaced.
                dtTable = authProgressVM.ServerInformationTable;

                foreach (KeyValuePair<string, object> newItem in ipAddressList)
                {
                    addressListToAuthWith[newItem.Key] = newItem.Value;

                    DataRow rowObj = dtTable.NewRow();
                    rowObj["IPAddress"] = newItem.Key;
                    rowObj["Status"] = AuthenticationStatus.Running;
                    rowObj["StatusMessage"] = Properties.Resources.AuthenticatingCIMC;
                    rowObj["Tag"] = Calranex.Integration.Common.Utilities.retIpTag(newItem.Key.ToString());
                    dtTable.Rows.Add(rowObj);
                }
            }
            authProgressVM.AuthComplete += new AuthenticationProgressViewModel.AuthenticationCompleteDelegate(authProgressVM_AuthComplete); 
            CreateAuthThreadPoolDelegate createAuthThreadDelegate = authProgressVM.CreateAuthThreadPool;
            // Authentication runs on a thread-pool thread; when it finishes, AuthComplete
            // re-enables the buttons disabled before this call.
            createAuthThreadDelegate.BeginInvoke(addressListToAuthWith, null, null);
                      

        }

        /// <summary>
        /// Restores Back and Next once authentication ends, letting the user move to server
        /// selection.
        /// </summary>
        void authProgressVM_AuthComplete()
        {
            EnableNextButton = true;
            EnableBackButton = true;
        }
        #endregion
    }
}
