using System;
using System.Collections.Generic;
using Calranex.Integration.UI.Common.ViewModel;
using Calranex.Integration.ImportServers.Properties;
using Calranex.Integration.Types;
using System.Data;
using Calranex.Integration.Threads;
using System.Threading;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace Calranex.Integration.ImportServers.ViewModel
{
    /// <summary>
    /// Imports the chosen servers in parallel, one thread-pool work item per server, and records
    /// each outcome in a row keyed by serial number.
    /// </summary>
    class ImportProgressViewModel : WizardControlViewModelBase
    {
        #region Declarations

        private ManualResetEvent[] _doneEvents;
        private int importCompletedCount;
        private DataTable _serverInformationTable;
        #endregion

        #region Public Members

        public override string DisplayName
        {
            get
            {
                return "Import Servers Progress";
            }
        }
        #endregion

        #region Overidden Methods

        //Revert the changes made.
        public override bool IsValidToMoveBack()
        {
            return true;
        }

        //determines whether to show import servers progress
        public override bool IsValidToMoveNext()
        {
            return true;
        }
        #endregion
        public List<string> IPAddressList { get; set; }

        /// <summary>
        /// SerialNumber is the primary key, so the completion callback's Rows.Find needs a row for
        /// every serial number an import reports. There is no setter, so rows must be added to this
        /// table.
        /// </summary>
        public DataTable ServerInformationTable
        {
            get
            {
                if (_serverInformationTable == null)
                {
                    _serverInformationTable = new DataTable();
                    DataColumn serialNumber = new DataColumn("SerialNumber");
                    _serverInformationTable.Columns.Add(serialNumber);
                    _serverInformationTable.PrimaryKey = new DataColumn[] { serialNumber };

                    _serverInformationTable.Columns.Add("IPAddress");
                    _serverInformationTable.Columns.Add("Status");
                    _serverInformationTable.Columns.Add("StatusMessage");
                }
                return _serverInformationTable;
            }
        }

        public DataView ServerInformationView
        {
            get
            {
                return ServerInformationTable.DefaultView;
            }
        }
        /// <summary>
        /// gets the max value of the progress bar
        /// </summary>
        public int ProgressBarMaxValue { get; set; }

        /// <summary>
        /// gets the current value of the progress bar
        /// </summary>
        public int ProgressBarCurrentValue { get; set; }

        /// <summary>
        /// gets the import status message
        /// </summary>
        public string ImportStatusMessage { get; set; }

        /// <summary>
        /// gets the import process
        /// </summary>
        public string ImportProgress { get; set; }

        #region Threading Methods

        /// <summary>
        /// This method is used to create import server thread pool
        /// </summary>
        /// <param name="serversList"></param>
        public void CreateImportServerThreadPool(List<CalranexUCSServerInformation> serversList, WqlConnectionManager connection)
        {
            // Progress is measured against this list only. With an empty list nothing is queued,
            // the maximum stays zero and no callback runs to mark the progress complete.
            int count = serversList.Count;
            //assign the serversList count to the progress bar maximum value
            ProgressBarMaxValue = count;
            //updates the authentication message to the current authenticated count.
            this.ImportStatusMessage = string.Format(Resources.AuthenticatingCIMCX0OfX1, 1, ProgressBarMaxValue);
            //updates the initial status of the authentication process
            this.ImportProgress = string.Format(Resources.ProcessingX0, 0);
            
            //initialize the event for threading
            this._doneEvents = new ManualResetEvent[count];
            ImportCalranexServerThreadPool[] importServerPool = new ImportCalranexServerThreadPool[count];

            for (int i = 0; i < count; i++)
            {

                _doneEvents[i] = new ManualResetEvent(false);
                ImportCalranexServerThreadPool importServer = new ImportCalranexServerThreadPool(serversList[i], _doneEvents[i], connection);
                importServerPool[i] = importServer;
                // Subscribed before queueing, so an import that finishes at once still reports
                // back.
                importServerPool[i].ImportServerCompleted += new ImportCalranexServerThreadPool.ImportServerCompletedDelegate(ImportProgressViewModel_ImportServerCompleted);
                // The index is the work item state; the server itself is given to the constructor.
                ThreadPool.QueueUserWorkItem(new WaitCallback(importServer.ImportServer), i);

            }
            
        }

        /// <summary>
        /// Serializes completion callbacks from thread-pool threads, which share the counter and
        /// the DataTable.
        /// </summary>
        object lockObj = new object();

        /// <summary>
        /// This method invokes after the import of a server was completed
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="errorString"></param>
        void ImportProgressViewModel_ImportServerCompleted(string serialNumber, string errorString)
        {
            // The percentage uses integer division: 3 of 8 imports gives 300 / 8 = 37.
            lock (lockObj)
            {
                //increment import completed count
                this.importCompletedCount++;

                //updates the progress bar with the import completed count
                this.ProgressBarCurrentValue = importCompletedCount;
                //calculate the current import progress
                int currentProgress = (importCompletedCount * 100) / ProgressBarMaxValue;
                //update the status message along with the current import completed count
                ImportStatusMessage = string.Format(Resources.ImportingX0OfX1Servers, importCompletedCount, ProgressBarMaxValue);
                //update the current import progress
                this.ImportProgress = string.Format(Resources.ProcessingX0, currentProgress);

                // Auto-properties raise no change notifications, so each update is announced here.
                OnPropertyChanged("ProgressBarCurrentValue");
                OnPropertyChanged("ImportStatusMessage");
                OnPropertyChanged("ImportProgress");

                //finds the row to update the row status if the import has been successful
                var row = ServerInformationTable.Rows.Find(serialNumber);

                // Success depends only on the error string; an empty or null error counts as
                // imported.
                if (string.IsNullOrEmpty(errorString))
                {
                    row["Status"] = AuthenticationStatus.Success;
                    row["StatusMessage"] = "Successfully Imported the sever in to Configuration Manager";
                }
                else
                {
                    row["Status"] = AuthenticationStatus.Failed;
                    row["StatusMessage"] = errorString;
                }

                //assigns complete to the authentication progress
                if (importCompletedCount == ProgressBarMaxValue)
                {
                    // Unlike the authentication step, no completion event is raised here; only the
                    // progress text changes, and its change is announced.
                    ImportProgress = "Complete";
                    OnPropertyChanged("ImportProgress");
               }
            }
        }
        #endregion
    }
}
