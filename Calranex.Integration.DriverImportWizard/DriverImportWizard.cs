namespace Calranex.Integration.DriverImportWizard
{
    using System.Windows.Forms;
    using System.Reflection;
    using System.Xml.Serialization;
    using System.Management;
    using System.IO;

    using Microsoft.ConfigurationManagement.AdminConsole;
    using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

    using Calranex.Integration.UI.Common.ViewModel;
    using Calranex.Integration.Common;
    using Calranex.Integration.DriverImportWizard.ViewModel;

    /// <summary>
    /// The main dialog hosting the wizard control view
    /// </summary>
    public partial class DriverImportWizard : SmsCustomDialog
    {
        #region Data Members

        /// <summary>
        /// The view model instance
        /// </summary>
        DriverImportWizardViewModel _DriverImportVM;

        WqlConnectionManager connection; 

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the DriverImportWizard class.
        /// </summary>
        public DriverImportWizard()
        {
            InitializeComponent();
            // Stored statically so the console folder browser in SaveDriverViewModel can parent
            // its dialog to this window; opening another wizard instance overwrites both values.
            Model.DriverImportHelper.Handle = this.Handle;
            Model.DriverImportHelper.Parent = this.Parent;
            string executionDir = new FileInfo(Application.ExecutablePath).DirectoryName;
            // The logger config is found relative to the console executable: one folder up, then
            // XmlStorage\Extensions\Calranex\IMC. The logger must be initialized before the first
            // LogInfo call below.
            string configurationFilePath = Path.Combine(executionDir, @"..", @"XmlStorage", @"Extensions", @"Calranex",@"IMC",@"Calranex.Integration.DriverImportWizard.dll.config");
            Calranex.Integration.Common.CIMCApplicationLogger.IntializeLogger(configurationFilePath);
            Calranex.Integration.Common.CIMCApplicationLogger.Instance.LogInfo("#############################################");
            Calranex.Integration.Common.CIMCApplicationLogger.Instance.LogInfo("    Starting the Driver Import Wizard");
            Calranex.Integration.Common.CIMCApplicationLogger.Instance.LogInfo("#############################################");
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Sets the data context for the wizard control view
        /// </summary>
        void SetUpDataContext()
        {
         
           // connection stays null when Initialize got no pageData; the view model receives it as
           // it is.
           _DriverImportVM = new DriverImportWizardViewModel(connection);

            this.wizardControlView1.DataContext = this._DriverImportVM;
          
            // The wizard's close button closes this form, so it also goes through the exit
            // confirmation in FormClosing.
            _DriverImportVM.CloseButtonHandler += new WizardControlViewModel.CloseButtonHandlerDelegate(this.Close);
        }

        /// <summary>
        /// This event handler cancels the background thread(s) initialted based on the user response
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// Form event argument with cancel parameter
        /// </param>
        private void DriverImportWizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Answering No cancels the close, and any background work keeps running.
            if (MessageBox.Show(
                Properties.Resources.AreYouSureWantToExit, 
                Properties.Resources.CreateCalranexUCSCSeriesServerDriverPackage, 
                MessageBoxButtons.YesNo, 
                MessageBoxIcon.Question) == DialogResult.No) 
            { 
                e.Cancel = true; 
                return; 
            }


            // Background work is cancelled only after the user confirms the exit.
            this._DriverImportVM.CancelBackgroundWorker();

            Calranex.Integration.Common.CIMCApplicationLogger.Instance.LogInfo("#############################################");
            Calranex.Integration.Common.CIMCApplicationLogger.Instance.LogInfo("    Closing the Driver Import Wizard");
            Calranex.Integration.Common.CIMCApplicationLogger.Instance.LogInfo("#############################################");
        }

        #endregion
        #region Override methods

        /// <summary>
        /// Initializes the wizard
        /// </summary>
        /// <param name="assembly">The assembly</param>
        /// <param name="propertySheet">The sheet containing any parameters of interest</param>
        /// <param name="pageData">Data for the dialog being opened</param>
        /// <returns>
        /// True if the wizard was Initialized successfully else false.
        /// </returns>
        public override bool Initialize(Assembly assembly, SmsFormData propertySheet, SmsPageData pageData)
        {
            if (pageData != null)
            {
                 // A direct cast: a ConnectionManager of any other type throws
                 // InvalidCastException here.
                 connection= (Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine.WqlConnectionManager)(pageData.ConnectionManager);
            }
            // Must run after the connection is assigned, because the view model takes the
            // connection when it is constructed.
            this.SetUpDataContext();
            
            return base.Initialize(assembly, propertySheet, pageData);
        }

        /// <summary>
        /// Clean up.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

       
    }
}
