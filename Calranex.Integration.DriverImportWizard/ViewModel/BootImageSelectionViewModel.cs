/*
 * Backs the boot image selection page with a DataTable of boot images that the view binds to
 * through its default view. The table has BootId as primary key, BootName, and a Selected flag.
 * The wizard fills the table when this page is reached and later reads SelectedBootImage and
 * UpdatePoint while importing. A RowChanged handler keeps the SelectAll checkbox in step with the
 * rows. Moving back empties the table so the next visit can fill it again.
 */
using Calranex.Integration.UI.Common;
using Calranex.Integration.UI.Common.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Calranex.Integration.DriverImportWizard.ViewModel
{
    public class BootImageSelectionViewModel : WizardControlViewModelBase
    {
        #region Member Variables

        /// <summary>
        /// Created on first access to DriverInformationTable; the constructor touches that
        /// property, so the field is never null after construction.
        /// </summary>
        private DataTable _driverInformationTable;
        private bool _selectAll = false;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the user interface driver information table that holds the bind information.
        /// </summary>
        public DataTable DriverInformationTable
        {
            get
            {
                if (_driverInformationTable == null)
                {
                    _driverInformationTable = new DataTable();

                    DataColumn idColumn = new DataColumn("BootId");
                    _driverInformationTable.Columns.Add(idColumn);
                    // BootId is the primary key, so adding a second row with the same id throws;
                    // this is why IsValidToMoveBack clears the table before the page can be filled
                    // again.
                    _driverInformationTable.PrimaryKey = new DataColumn[] { idColumn };

                    _driverInformationTable.Columns.Add("BootName");
                    _driverInformationTable.Columns.Add("Selected", typeof(Boolean));
                }
                return _driverInformationTable;
            }
        }

        public bool IsBootImageSettingsEnabled
        {
            get
            {
                // True only when at least one boot image row exists. The view is not notified when
                // rows change, so UpdateUi must be called after filling the table.
                return _driverInformationTable.Rows.Count > 0;
            }
        }

        public bool UpdatePoint
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the boot image to import the driver
        /// </summary>
        public List<string> SelectedBootImage
        {
            get
            {
                List<string> bootImage = new List<string>();
                foreach (DataRow row in _driverInformationTable.Rows)
                {
                    // Casting to bool needs every row to carry a Selected value;
                    // PopulateBootImageSelection sets it to false on each row it adds.
                    if ((bool)row["Selected"])
                    {
                        bootImage.Add(row["BootId"].ToString());
                    }
                }
                return bootImage;
            }
        }

        /// <summary>
        /// Gets the user interface driver information table default view that holds the default view information.
        /// </summary>
        public DataView DriverInformationView
        {
            get
            {
                return DriverInformationTable.DefaultView;
            }
        }

        /// <summary>
        /// Display name of the view
        /// </summary>
        public override string DisplayName
        {
            get { return "Select boot images"; }
        }

        /// <summary>
        /// Select all the rows
        /// </summary>
        public bool SelectAll
        {
            get { return _selectAll; }
            // Each row write raises RowChanged, which recomputes _selectAll. For example, setting
            // true on three unselected rows gives false after the first two rows and true after
            // the last, so the field ends equal to value.
            set
            {
                _selectAll = value;
                foreach (DataRow row in _driverInformationTable.Rows)
                {
                    row["Selected"] = value;
                }
                OnPropertyChanged("SelectAll");
            }
        }

        #endregion

        #region Constructors

        public BootImageSelectionViewModel()
        {
            // The subscription lives for the lifetime of the view model; the table is created by
            // this property access.
            this.DriverInformationTable.RowChanged += new DataRowChangeEventHandler(CheckBox_CheckedChanged);
        }

        #endregion

        #region Methods

        private void CheckBox_CheckedChanged(object sender, DataRowChangeEventArgs e)
        {
            // SelectAll becomes true only when every row is selected. One unchecked row among five
            // makes it false, and the checkbox is refreshed through OnPropertyChanged.
            if (this._driverInformationTable.Rows.OfType<DataRow>().All(x => ((bool)x["Selected"])))
            {
                _selectAll = true;
            }
            else
            {
                _selectAll = false;
            }
            OnPropertyChanged("SelectAll");
        }

        /// <summary>
        /// Determines whether we are allowed to move to the next page
        /// </summary>
        /// <returns></returns>
        public override bool IsValidToMoveNext()
        {
            // Selecting no boot image is allowed, so Next is never blocked here.
            return true;
        }

        /// <summary>
        /// Clears the boot image selection when moving back
        /// </summary>
        /// <returns></returns>
        public override bool IsValidToMoveBack()
        {
            // Emptying the rows lets PopulateBootImageSelection add the same BootIds again on the
            // next visit without a primary-key conflict. UpdatePoint is reset and announced so the
            // bound checkbox clears.
            _driverInformationTable.Clear();
            _selectAll = false;
            this.UpdatePoint = false;
            OnPropertyChanged("UpdatePoint");
            return true;
        }

        /// <summary>
        /// Called by the wizard after it adds rows, because IsBootImageSettingsEnabled depends on
        /// the row count and raises no notification of its own.
        /// </summary>
        public void UpdateUi()
        {
            OnPropertyChanged("IsBootImageSettingsEnabled");
        }

        #endregion

    }
}
