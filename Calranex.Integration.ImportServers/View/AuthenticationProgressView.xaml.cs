using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Calranex.Integration.ImportServers.View
{    
    /// <summary>
    /// Interaction logic for AuthenticationProgressView.xaml
    /// </summary>
    public partial class AuthenticationProgressView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the AuthenticationProgressView class.
        /// </summary>
        public AuthenticationProgressView()
        {
            InitializeComponent();
            // Replaces the grid's built-in sorting with sorts applied to the bound DataView.
            dgAuthIPList.Sorting += new DataGridSortingEventHandler(dgAuthIPList_Sorting);
        }

        /// <summary>
        /// performs sorting while clicking the column header
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgAuthIPList_Sorting(object sender, DataGridSortingEventArgs e)
        {
            //checks whether data grid column is not equal to null
            //and then checks whether the user sorting is enabled for the column
            if (e.Column != null && e.Column.CanUserSort)
            {
                // ItemsSource must be the bound DataView; any other source fails this cast.
                DataView dataGridDataView = (DataView)dgAuthIPList.ItemsSource;
                //if column header string is equal to "IP Address"
                //the data grid is sorted by the numeric Tag column
                if (e.Column.Header.ToString() == "IP Address")
                {
                    // The direction stored on the column picks the next order. The first click
                    // sorts ascending and each further click flips it.
                    if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                    {
                        dataGridDataView.Sort = "Tag desc";
                        e.Column.SortDirection = System.ComponentModel.ListSortDirection.Descending;

                    }
                    else
                    {
                        dataGridDataView.Sort = "Tag asc";
                        e.Column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                    }
                }
                //if column header string is equal to "Status" then the data grid is sorted by status
                else if (e.Column.Header.ToString() == "Status")
                {
                    if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                    {
                        // "status" resolves to the Status column because DataTable column names
                        // match without regard to case.
                        dataGridDataView.Sort = "status desc";
                        e.Column.SortDirection = System.ComponentModel.ListSortDirection.Descending;

                    }
                    else
                    {
                        dataGridDataView.Sort = "status asc";
                        e.Column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                    }
                }
                //if column header string is equal to "Status Message" then the data grid is sorted by status message
                else if (e.Column.Header.ToString() == "Status Message")
                {
                    if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                    {
                        dataGridDataView.Sort = "StatusMessage desc";
                        e.Column.SortDirection = System.ComponentModel.ListSortDirection.Descending;

                    }
                    else
                    {
                        dataGridDataView.Sort = "StatusMessage asc";
                        e.Column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
                    }
                }
                // Marked handled so the grid does not apply its own sort over the view's.
                e.Handled = true;
            }
        }
    }
}
