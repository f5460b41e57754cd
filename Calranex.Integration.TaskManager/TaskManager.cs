using System.Windows.Forms;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Calranex.Integration.Common;
using Calranex.Integration.TaskManager.ViewModel;
using Calranex.Integration.TaskManager.Model;
using Calranex.Integration.Types;
using System.Reflection;
using System.Windows.Forms.Integration;

namespace Calranex.Integration.TaskManager
{
    /// <summary>
    /// This class provides the UI for the task manager
    /// </summary>
    public partial class TaskManager : SmsCustomDialog
    {
        #region TaskManager public methods
        /// <summary>
        /// ctor
        /// </summary>
        public TaskManager()
        {
            // This creates taskManagerView1, which SetDataContext needs.
            InitializeComponent();
            // File path for logging
            string filePath = System.IO.Path.Combine(new System.IO.FileInfo(System.Windows.Forms.Application.ExecutablePath).DirectoryName,
                @"..",
               "XmlStorage", "Extensions", "Calranex", "IMC", "Calranex.Integration.TaskManager.dll.config");

            //Set the configuration file path for logging. 
            CIMCApplicationLogger.IntializeLogger(filePath);

            // The config path is resolved relative to the console executable. With the executable
            // in ...\AdminConsole\bin, the ".." step gives
            // ...\AdminConsole\XmlStorage\Extensions\Calranex\IMC\Calranex.Integration.TaskManager.dll.config.
            CIMCApplicationLogger.Instance.LogInfo("#############################################");
            CIMCApplicationLogger.Instance.LogInfo("    Starting the Calranex IMC Task Manager Utility");
            CIMCApplicationLogger.Instance.LogInfo("#############################################");
        }

        /// <summary>
        /// Overloaded ctor
        /// </summary>
        /// <param name="connection">WQL connection manager</param>
        public TaskManager(WqlConnectionManager connection)
        {
            // This constructor sets the data context itself; the parameterless one leaves that to
            // Initialize.
            InitializeComponent();
          
            // File path for logging
            string filePath = System.IO.Path.Combine(new System.IO.FileInfo(System.Windows.Forms.Application.ExecutablePath).DirectoryName,
                @"..",
             "XmlStorage", "Extensions", "Calranex", "IMC", "Calranex.Integration.TaskManager.dll.config");

            //Set the configuration file path for logging. 
            CIMCApplicationLogger.IntializeLogger(filePath);

            CIMCApplicationLogger.Instance.LogInfo("#############################################");
            CIMCApplicationLogger.Instance.LogInfo("    Starting the Calranex IMC Task Manager Utility");
            CIMCApplicationLogger.Instance.LogInfo("#############################################");

            // The connection must be stored before SetDataContext, because the new view model
            // starts a background load through the shared wrapper as soon as it is constructed.
            ExecutionContextData.Instance.SetConnectionManager(connection);

            SetDataContext();

           
        }

        /// <summary>
        /// Initialize the dialog
        /// </summary>
        /// <param name="assembly">calling assembly</param>
        /// <param name="propertySheet">The property sheet</param>
        /// <param name="pageData">Page data</param>
        /// <returns>True or false</returns>
        public override bool Initialize(Assembly assembly, SmsFormData propertySheet, SmsPageData pageData)
        {
            // The console supplies the connection through the page data, and storing it discards
            // any wrapper built on an earlier connection. A connection of another type is stored
            // as null.
            ExecutionContextData.Instance.SetConnectionManager(pageData.ConnectionManager as WqlConnectionManager);
            SetDataContext();

            return base.Initialize(assembly, propertySheet, pageData);
        }


        /// <summary>
        /// Each call replaces the view's data context with a new view model, which starts its own
        /// timer and background load when constructed.
        /// </summary>
        private void SetDataContext()
        {

            TaskManagerViewModel viewModel = new TaskManagerViewModel();
            taskManagerView1.DataContext = viewModel;

            // Confirming the view model's close prompt closes this dialog through this handler.
            viewModel.CloseButtonHandler +=
                new TaskManagerViewModel.CloseButtonHandlerDelegate(this.Close);
        }
        #endregion TaskManager public methods

    }
}
