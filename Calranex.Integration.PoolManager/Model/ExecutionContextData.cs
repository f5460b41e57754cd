/*
 * Holds the state the pool manager shares between the form and its view models: the console's WQL
 * connection and a ConfigMgrWrapper built from it. The form sets the connection at Initialize.
 * Later callers reach the wrapper through CMWrapper, which creates it on first use from whatever
 * connection is current.
 */
using Calranex.Integration.ConfigurationManager;
using Calranex.Integration.Common;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System;
using System.Windows.Forms;

namespace Calranex.Integration.PoolManager.Model
{
    public sealed class ExecutionContextData
    {
        /// <summary>
        /// Created once by the static initializer; the private constructor keeps every caller on
        /// this single instance.
        /// </summary>
        private static readonly ExecutionContextData instance = new ExecutionContextData();
        WqlConnectionManager wqlConnection;
        ConfigMgrWrapper cmWrapper;

        public static ExecutionContextData Instance
        {
            get { return instance; }
        }

        public WqlConnectionManager ConnectionManager
        {
            get { return this.wqlConnection; }
        }

        private ExecutionContextData()
        {
            string configurationFilePath = "C:\\Program Files (x86)\\Microsoft Configuration Manager\\AdminConsole\\XmlStorage\\Extensions\\Calranex\\Calranex.Integration.ServerConfigurationUtility.config";
            CIMCApplicationLogger.IntializeLogger(configurationFilePath);
        }

        public void SetConnectionManager(WqlConnectionManager connection)
        {
            this.wqlConnection = connection;
            // Clearing the cached wrapper makes the next CMWrapper access build a new one on this
            // connection rather than reuse one bound to the previous connection.
            this.cmWrapper = null;
        }

        public ConfigMgrWrapper CMWrapper
        {
            get
            {
                if (cmWrapper == null)
                {
                    this.cmWrapper = new ConfigMgrWrapper(wqlConnection);

                }
                return cmWrapper;
            }
        }

        public string SiteCode
        {
            get
            {
                try
                {
                    // Any exception, such as the NullReferenceException thrown when no connection
                    // has been set, is logged and returned as an empty string, so callers must
                    // treat empty as an unknown site code.
                    return this.ConnectionManager.NamedValueDictionary["ConnectedSiteCode"].ToString();
                }
                catch (Exception ex)
                {
                    CIMCApplicationLogger.Instance.LogError("Exception while while fetching site code", ex);
                    return string.Empty;
                }
            }
        }
    }
}
