/*
 * Holds the server list for the wizard's selection step in a lazily built table keyed by serial
 * number, with IP address, model and a boolean Selected column, shown to the view through its
 * default DataView. Setting SelectAll writes its value into every row, while
 * CheckBox_CheckedChanged recomputes the flag from the rows so that a header checkbox follows
 * single-row edits. SelectedServers collects the serial numbers of checked rows, moving forward
 * needs at least one checked row, and moving back discards the table so that the next access
 * builds a new empty one.
 */
using System.Collections.Generic;
using System.Linq;
using Calranex.Integration.UI.Common.ViewModel;
using System.Data;
using Calranex.Integration.ImportServers.Properties;

namespace Calranex.Integration.ImportServers.ViewModel
{
    public class ServerSelectionViewModel: WizardControlViewModelBase
    {
        private System.Data.DataTable _serverInformationTable;
        private bool _selectAll;

        public System.Data.DataTable ServerInformationTable
        {
            get
            {
                if (_serverInformationTable == null)
                {
                    _serverInformationTable = new System.Data.DataTable();
                    System.Data.DataColumn serialnumber = new System.Data.DataColumn("SerialNumber");
                    _serverInformationTable.Columns.Add(serialnumber);
                    // With SerialNumber as the primary key, adding a second row with the same
                    // serial number throws.
                    _serverInformationTable.PrimaryKey = new System.Data.DataColumn[] { serialnumber };
                    _serverInformationTable.Columns.Add("IPAddress");
                    _serverInformationTable.Columns.Add("Model");
                    // SelectedServers, IsValidToMoveNext and CheckBox_CheckedChanged all cast this
                    // column straight to bool, so a row that leaves it empty makes those casts
                    // throw.
                    _serverInformationTable.Columns.Add("Selected", typeof(bool));
                }
                return _serverInformationTable;
            }
        }

        /// <summary>
        /// Gets the selected Server list to import
        /// </summary>
        public List<string> SelectedServers
        {
            get
            {
                List<string> selectedServers = new List<string>();
                // Reads the backing field rather than the property, so it throws if the table was
                // never built or was dropped by IsValidToMoveBack.
                foreach (System.Data.DataRow row in _serverInformationTable.Rows)
                {
                    if ((bool)row["Selected"])
                    {
                        selectedServers.Add(row["SerialNumber"].ToString());
                    }
                }
                return selectedServers;
            }
        }

        public System.Data.DataView ServerInformationView
        {
            get
            {
                return ServerInformationTable.DefaultView;
            }
        }

        public bool SelectAll
        {
            get
            {
                return _selectAll;
            }

            set
            {
                _selectAll = value;
                // Skipping the loop when the table is null means that setting the flag never
                // creates the table.
                if (_serverInformationTable != null)
                {
                    foreach (DataRow row in _serverInformationTable.Rows)
                    {
                        row["Selected"] = value;
                    }
                }
                OnPropertyChanged("SelectAll");
            }
        }

        /// <summary>
        /// Event gets triggered when the selected states changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CheckBox_CheckedChanged(object sender, System.Data.DataRowChangeEventArgs e)
        {
            // All is true for a table with no rows, so the flag becomes true then. Writing the
            // field rather than the property keeps this handler from rewriting every row.
            if (_serverInformationTable.Rows.OfType<DataRow>().All(x => (bool)x["Selected"]))
            {
                _selectAll = true;
            }
            else
            {
                _selectAll = false;
            }
            OnPropertyChanged("SelectAll");
        }

        #region Overidden Methods

        //determines whether to show authentication progress based on the selected servers state
        public override bool IsValidToMoveNext()
        {
            //checks any of the servers are selected
            if (ServerInformationTable.Rows.OfType<DataRow>().Any(x => (bool)x["Selected"]))
            {
                return true;
            }
            else
            {
                //Gets the error message of the wizcontrol
                ErrorMessage = Resources.SelectAServerToImportToProceedFurther;
                return false;
            }
        }

        //Revert the changes made.
        public override bool IsValidToMoveBack()
        {
            // Going through the property raises the SelectAll notification before the table is
            // dropped.
            SelectAll = false;
            _serverInformationTable = null;
            return true;
        }
        #endregion

        #region Overidden Methods

        public override string DisplayName
        {
            get
            {
                return "Select Servers";
            }
        }
        #endregion
    }
}
