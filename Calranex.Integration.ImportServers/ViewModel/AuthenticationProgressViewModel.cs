using System;
using System.Collections.Generic;
using Calranex.Integration.UI.Common.ViewModel;
using Calranex.Integration.ImportServers.Properties;
using Calranex.Integration.Threads;
using Calranex.Integration.Types;
using System.Data;
using System.Threading;

namespace Calranex.Integration.ImportServers.ViewModel
{
    /// <summary>
    /// Drives the parallel credential check of each server's management controller. Rows are keyed
    /// by IP address and successful results are collected by serial tag. Progress counts cover the
    /// whole table, not only the servers checked in this pass.
    /// </summary>
    class AuthenticationProgressViewModel : WizardControlViewModelBase
    {
        #region Declarations

        /// <summary>
        /// One event per queued server, handed to its collector. The array is sized to the servers
        /// still to check, not to the table.
        /// </summary>
        private ManualResetEvent[] _doneEvents;
        private int authCompletedCount;
        /// <summary>
        /// Keyed by SerialTag and left null until the first successful check, so null and empty
        /// both mean no server passed.
        /// </summary>
        public Dictionary<string, CalranexUCSServerInformation> ServerInformationDictionary;
        private DataTable _serverInformationTable;
        #endregion

        #region Public Members

        public CIMCCredentials CimcCredentials { get; set; }

        public override string DisplayName
        {
            get
            {
                return Resources.CIMCAuthenticationProgress;
            }
        }

        public List<string> IPAddressList { get; set; }

        public DataTable ServerInformationTable
        {
            get
            {
                // Built lazily. IPAddress is the primary key so the completion callback can use
                // Rows.Find, and adding a second row with the same address throws. Tag is an Int64
                // so the view can sort addresses numerically.
                if (_serverInformationTable == null)
                {
                    _serverInformationTable = new DataTable();
                    DataColumn ipAddress = new DataColumn("IPAddress");
                    _serverInformationTable.Columns.Add(ipAddress);
                    _serverInformationTable.PrimaryKey = new DataColumn[] { ipAddress };

                    _serverInformationTable.Columns.Add("Status");
                    _serverInformationTable.Columns.Add("StatusMessage");
                    _serverInformationTable.Columns.Add(new DataColumn("Tag", typeof(System.Int64)));
                }
                return _serverInformationTable;
            }

            // A replacement table needs the same IPAddress key and the Status, StatusMessage and
            // Tag columns, because the callback and the view use them by name.
            set 
            {
                _serverInformationTable = value;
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
        /// gets the progress bar Max value
        /// </summary>
        public int ProgressBarMaxValue { get; set; }

        /// <summary>
        /// gets the progress bar Current value
        /// </summary>
        public int ProgressBarCurrentValue { get; set; }

        /// <summary>
        /// gets the authentication status message
        /// </summary>
        public string AuthenticationStatusMessage { get; set; }

        /// <summary>
        /// gets the authentication process
        /// </summary>
        public string AuthenticationProgress { get; set; }

        public delegate void AuthenticationCompleteDelegate();

        /// <summary>
        /// declare the AuthComplete event
        /// </summary>
        public event AuthenticationCompleteDelegate AuthComplete;

        #endregion

        #region Overidden Methods

        /// <summary>
        /// Method is used to revert the wizard settings.
        /// </summary>
        public override bool IsValidToMoveBack()
        { 
            //revert the progress bar settings by calling the OnPropertyChanged event explicitly
            ProgressBarCurrentValue = 0;
            // The progress properties are plain auto-properties that raise no change of their own,
            // so the view only sees the reset through these explicit notifications.
            OnPropertyChanged("ServerInformationView");
            OnPropertyChanged("ProgressBarCurrentValue");
            OnPropertyChanged("ProgressBarMaxValue");
            return true;
        }

        /// <summary>
        /// Method is used to validated the next wizard
        /// </summary>
        /// <returns></returns>
        public override bool IsValidToMoveNext()
        {
            //checks the serverInformationDictionary has reference
            //if success servers count is equal to zero then authentication is failed for all ip's
            if (ServerInformationDictionary == null || ServerInformationDictionary.Count == 0)
            {
                //gets the error message of the wizard control 
                ErrorMessage = Resources.AuthenticationOfCalranexIMCFailedForAllTheIPA;
                return false;
            }
            return true;
        }        
        #endregion

        #region Threading Methods

        /// <summary>
        /// This method is used to create authentication thread pool
        /// </summary>
        /// <param name="serversList"></param>
        public void CreateAuthThreadPool(Dictionary<string, object> serversList)
        {
            // Keys are IP addresses and every value must be a CIMCCredentials. Only the servers
            // still to check are passed, and the other table rows count as already done. Example:
            // 10 rows and 4 entries start the status at 6 of 10. The table must already exist,
            // since it is read through the field.
            int count = serversList.Count;

            //if count is zero means none servers to authenticate. so return with updated information
            if (count == 0)
            {
                // gets the authentication completed count
                this.authCompletedCount = _serverInformationTable.Rows.Count;
                //updates the progress bar current value with the authentiation completed count
                ProgressBarCurrentValue = authCompletedCount;
                //assigns the ServerInformationTable count to the progress bar max value
                this.ProgressBarMaxValue = _serverInformationTable.Rows.Count;
                //assigns the string of ServerInformationTable authenticationcompleted count and the ServerInformationTable count to the authentication status message
                AuthenticationStatusMessage = string.Format(Resources.AuthenticatingCIMCX0OfX1, authCompletedCount, ProgressBarMaxValue);
                //assigns complete to the authenticationprogress
                this.AuthenticationProgress = "Complete";
                //invokes the AuthComplete
                if (AuthComplete != null)
                {
                    // With nothing to check, completion is raised at once on the calling thread.
                    AuthComplete();
                }
            }
            else
            {
                // gets the authentication completed count
                this.authCompletedCount = _serverInformationTable.Rows.Count - count;
                //assigns the ServerInformationTable count to the progress bar max value
                this.ProgressBarMaxValue = _serverInformationTable.Rows.Count;
                //assigns the string of ServerInformationTable authenticationcompleted count and the ServerInformationTable count to the authentication status message
                AuthenticationStatusMessage = string.Format(Resources.AuthenticatingCIMCX0OfX1, authCompletedCount, ProgressBarMaxValue);
                //assigns Processing 0 to the authentication progress
                AuthenticationProgress = string.Format(Resources.ProcessingX0, 0);

                //releases the doneevents of the previous pass once each is set
                if (_doneEvents != null)
                {
                    foreach (ManualResetEvent doneEvent in _doneEvents)
                    {
                        doneEvent.WaitOne();
                        doneEvent.Dispose();
                    }
                }

                //initializing the doneevents for the threading
                _doneEvents = new ManualResetEvent[count];
                ServerInformationCollector[] collector = new ServerInformationCollector[count];

                // used to check the thread initialized just for authenticating information for the ip address which was not present in inventory
                int iDoneCount = 0;
                foreach (KeyValuePair<string, object> address in serversList)
                {
                    _doneEvents[iDoneCount] = new ManualResetEvent(false);
                    // Each key must already have a row in the table, because the callback finds
                    // its row by this address.
                    ServerInformationCollector validator = new ServerInformationCollector(address.Key, (CIMCCredentials)address.Value, this._doneEvents[iDoneCount]);
                    collector[iDoneCount] = validator;                    
                    // Subscribed before the work item is queued, so a check that finishes at once
                    // still reports back.
                    collector[iDoneCount].AuthenticateCIMCCompleted += new ServerInformationCollector.AuthenticateCIMCCompletedDelegate(AuthenticateCIMCCompleted);
                    //perform the action for authenticating the as user account in asynchronous manner using thread pool
                    ThreadPool.QueueUserWorkItem(new WaitCallback(validator.AuthenticateCIMC), iDoneCount);
                    iDoneCount++;
                }
            }
            
        }

        /// <summary>
        /// Serializes completion callbacks. They arrive on thread-pool threads and all update the
        /// counter, the DataTable and the dictionary.
        /// </summary>
        object lockObj = new object();

        /// <summary>
        /// This method invokes after the authentication was completed
        /// </summary>
        /// <param name="serverInformation"></param>
        void AuthenticateCIMCCompleted(string cimcIPAddress, CalranexUCSServerInformation serverInformation, string errorString)
        {
            // The counter, the percentage and the row update must happen together under the lock.
            // The percentage uses integer division: 3 of 7 gives 300 / 7 = 42.
            lock(lockObj)
            { 
            //increment authentication completed count
            this.authCompletedCount++;
            
            //updates the progress bar with the Authentication Completed count
            this.ProgressBarCurrentValue = authCompletedCount;
            //calculate the current authentication Progress
            int currentProgress = (authCompletedCount * 100) / ProgressBarMaxValue;
            //update the status message along with the current authentication completed count
            AuthenticationStatusMessage = string.Format(Resources.AuthenticatingCIMCX0OfX1, authCompletedCount, ProgressBarMaxValue);
            //update the current authentication process
            this.AuthenticationProgress = string.Format(Resources.ProcessingX0, currentProgress);
            
            OnPropertyChanged("ProgressBarCurrentValue");
            OnPropertyChanged("AuthenticationStatusMessage");
            OnPropertyChanged("AuthenticationProgress");

            //finds the row to update the success and failed servers while authenticating
            var row = ServerInformationTable.Rows.Find(cimcIPAddress);
            
            //check if the error string is empty and serverinformation has reference then updated the romw status to success else updated the row segments to failed
            if (serverInformation != null && string.IsNullOrEmpty(errorString))
            {
                row["Status"] = AuthenticationStatus.Success;
                row["StatusMessage"] = Resources.SuccessfullyAuthenticatedTheCalranexIMCWithTh;

                ////create a new object to hold server information dictionary
                if (ServerInformationDictionary == null)
                {
                    ServerInformationDictionary = new Dictionary<string, CalranexUCSServerInformation>();
                }
                // A later success with the same serial tag overwrites the earlier one, so two
                // addresses that report one tag leave a single entry.
                ServerInformationDictionary[serverInformation.SerialTag] = serverInformation;
            }
            else
            {
                // Anything short of both a result and an empty error counts as a failure.
                row["Status"] = AuthenticationStatus.Failed;
                row["StatusMessage"] = errorString;
            }

            //assigns complete to the authentication progress
            if (authCompletedCount == ProgressBarMaxValue)
            {
                AuthenticationProgress = "Complete";

                ////check that if handler is not null then invoke delegate
                if (AuthComplete != null)
                {
                    // Raised once, when the last server finishes. It runs on that server's
                    // thread-pool thread while the lock is still held.
                    AuthComplete();

                }
            }
            }
        }

        #endregion
    }
}
