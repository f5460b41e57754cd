/*
 * Hosts the pool manager's WPF view inside a Configuration Manager console dialog and ties its
 * lifetime to that dialog. The constructor builds the controls and starts logging. The console
 * then calls Initialize, which stores the console's WQL connection in the shared
 * ExecutionContextData singleton before creating the view model, because that view model loads
 * pools through the connection when it is constructed. The view model's close command calls back
 * into the form's Close, so every close, from either path, passes through a Yes/No confirmation
 * that can cancel it.
 */
using Calranex.Integration.PoolManager.Model;
using Calranex.Integration.PoolManager.View;
using Calranex.Integration.PoolManager.ViewModel;
using Calranex.Integration.Common;
using Calranex.Integration.Types;
using Calranex.Integration.UI.Common.View.ConfigurationPools;
using Calranex.Integration.UI.Common.ViewModel.ConfigurationPools;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace Calranex.Integration.PoolManager
{
    public partial class ConfigurationPools : SmsCustomDialog
    {
        public override bool Initialize(Assembly assembly, SmsFormData propertySheet, SmsPageData pageData)
        {
            // Must run before SetDataContext, because the view model constructor reads pools
            // through CMWrapper, which is built from this connection. The cast throws if the
            // console's connection manager is not a WqlConnectionManager.
            ExecutionContextData.Instance.SetConnectionManager((WqlConnectionManager)pageData.ConnectionManager);
            SetDataContext();
            return base.Initialize(assembly, propertySheet, pageData);
        }
        public ConfigurationPools()
        {
            InitializeComponent();
            // The logger config is found relative to the console executable's folder. For example,
            // an executable in ...\AdminConsole\bin resolves to
            // ...\AdminConsole\XmlStorage\Extensions\Calranex\IMC\Calranex.Integration.ProfilesManager.dll.config.
            string executionPath = new FileInfo(Application.ExecutablePath).DirectoryName;
            string configPath = Path.Combine(executionPath, "..", "XmlStorage", "Extensions", "Calranex", "IMC", "Calranex.Integration.ProfilesManager.dll.config");
            CIMCApplicationLogger.IntializeLogger(configPath);
            CIMCApplicationLogger.Instance.LogInfo("#############################################");
            CIMCApplicationLogger.Instance.LogInfo("    Starting the Configuration Pools Management Utility");
            CIMCApplicationLogger.Instance.LogInfo("#############################################");
        }

        private void SetDataContext()
        {
            ConfigurationPoolManagerViewModel dataContext = new ConfigurationPoolManagerViewModel();
            this.configurationPoolManagerView1.DataContext = dataContext;
            // Routes the view model's close command to Form.Close, so closing from inside the view
            // also raises FormClosing and its confirmation prompt.
            dataContext.CloseButtonHandler += this.Close;
        }

        private void ConfigurationPools_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Answering No cancels the close and skips the closing log banner; answering Yes lets
            // the form close and writes the banner.
            if (MessageBox.Show(Properties.Resources.AreYouSureWantToExit, Properties.Resources.CalranexUCSPoolsManagerHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                e.Cancel = true;
                return;
            }
            CIMCApplicationLogger.Instance.LogInfo("#############################################");
            CIMCApplicationLogger.Instance.LogInfo("    Closing the Pool Management");
            CIMCApplicationLogger.Instance.LogInfo("#############################################");
        }
    }
}
