/*
 * Hosts the import servers wizard as a console custom dialog, a WinForms form with a stretched
 * header picture above an ElementHost that carries the WPF wizard view. The constructor builds the
 * controls and starts logging from the extension's config file. Initialize then takes the WQL
 * connection from the page data and, through SetDataContext, creates the wizard view model and
 * binds it to the view. Every close request, whether from the window or the wizard's close button,
 * passes through FormClosing, which asks for confirmation unless the import progress page reports
 * completion.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Calranex.Integration.UI;
using System.Windows;
using System.Windows.Forms.Integration;
using Calranex.Integration.ImportServers.ViewModel;
using Calranex.Integration.ImportServers.View;
using Calranex.Integration.UI.Common.View;
using Calranex.Integration.UI.Common.ViewModel;
using Calranex.Integration.Common;

namespace Calranex.Integration.ImportServers
{
    public class ImportServers : SmsCustomDialog
    {
        /// <summary>
        /// Stays null until Initialize receives page data. The view model captures whatever value
        /// it holds at the moment SetDataContext runs.
        /// </summary>
        WqlConnectionManager connection = null;

        /// <summary>
        /// Null until SetDataContext runs. FormClosing reads the import progress page through it
        /// and falls back to the exit prompt when it is missing.
        /// </summary>
        ImportServersViewModel wizVM = null;

        private IContainer components = null;

        private ElementHost elementHost1;

        private WizardControlView wizControlView;

        private PictureBox pictureBox1;

        public ImportServers()
        {
            InitializeComponent();

            // The config file is found relative to the console executable, one folder up and then
            // under XmlStorage\Extensions. The logger must be set up from it before the banner
            // lines below are logged.
            string configurationFilePath = System.IO.Path.Combine(new System.IO.FileInfo(System.Windows.Forms.Application.ExecutablePath).DirectoryName, "..", "XmlStorage", "Extensions", "Calranex", "IMC", "Calranex.Integration.ImportServers.dll.config");
            CIMCApplicationLogger.IntializeLogger(configurationFilePath);

            CIMCApplicationLogger.Instance.LogInfo("#############################################");
            CIMCApplicationLogger.Instance.LogInfo("    Starting the Import Servers Wizard");
            CIMCApplicationLogger.Instance.LogInfo("#############################################");
        }

        /// <summary>
        /// Must run after InitializeComponent, because wizControlView is created there. It must
        /// also run after connection is stored, because the view model keeps the connection it is
        /// given at construction.
        /// </summary>
        private void SetDataContext()
        {
            wizVM = new ImportServersViewModel(connection);
            wizControlView.DataContext = wizVM;

            // The wizard's close button closes the form, so the exit confirmation in FormClosing
            // still runs.
            wizVM.CloseButtonHandler += new WizardControlViewModel.CloseButtonHandlerDelegate(CloseDialog);
        }

        private void CloseDialog()
        {

            this.Close();
        }

        /// <summary>
        /// Runs for every close request. Setting e.Cancel to true keeps the form open.
        /// </summary>
        private void ImportServers_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Index 3 is the import progress page, fixed by the page order in
                // ImportServersViewModel. If wizVM was never created, this throws and the catch
                // below still shows the prompt.
                ImportProgressViewModel importProgressVM = (ImportProgressViewModel)wizVM.Pages[3].ViewModel;
                // The comparison ignores case. Any other progress value, including null, means the
                // import is unfinished, so the user is asked before the wizard closes.
                if (string.Compare(importProgressVM.ImportProgress, "Complete", true) != 0)
                {
                    if (System.Windows.MessageBox.Show(Properties.Resources.AreYouSureWantToExit,
                        Properties.Resources.WizardTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CIMCApplicationLogger.Instance.LogError("Error while closing  importing servers wizard ", ex);
                if (System.Windows.MessageBox.Show(Properties.Resources.AreYouSureWantToExit,
                        Properties.Resources.WizardTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
            // This is logged even when the close was cancelled above.
            CIMCApplicationLogger.Instance.LogInfo("#############################################");
            CIMCApplicationLogger.Instance.LogInfo("    Closing the Import Servers Wizard");
            CIMCApplicationLogger.Instance.LogInfo("#############################################");

        }

        public override bool Initialize(Assembly assembly, SmsFormData propertySheet, SmsPageData pageData)
        {
            // The connection and view model are only set up when page data is supplied. Without
            // it, wizVM stays null.
            if (pageData != null)
            {
                connection = (WqlConnectionManager)pageData.ConnectionManager;
                SetDataContext();
            }

            // The base initialization runs whether or not page data was supplied, and only after
            // the data context has been set.
            return base.Initialize(assembly, propertySheet, pageData);
        }

        private void elementHost1_ChildChanged(object sender, ChildChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The header picture spans y 2 to 83. The host starts at y 85, just below it, and holds
        /// the wizard view for the rest of the client area.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.wizControlView = new Calranex.Integration.UI.Common.View.WizardControlView();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Properties.Resources.ImportServersHeader;
            this.pictureBox1.Location = new System.Drawing.Point(0, 2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(828, 81);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // elementHost1
            // 
            this.elementHost1.Location = new System.Drawing.Point(2, 85);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(826, 581);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.ChildChanged += new System.EventHandler<System.Windows.Forms.Integration.ChildChangedEventArgs>(this.elementHost1_ChildChanged);
            this.elementHost1.Child = this.wizControlView;
            // 
            // ImportServers
            // 
            this.ClientSize = new System.Drawing.Size(825, 665);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.elementHost1);
            this.Icon = Properties.Resources.Icon;
            this.Name = "ImportServers";
            this.Text = Properties.Resources.WizardTitle;
            this.Title = Properties.Resources.WizardTitle;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImportServers_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
