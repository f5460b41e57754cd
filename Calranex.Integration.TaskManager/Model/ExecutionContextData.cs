using System.Security.Cryptography;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Calranex.Integration.ConfigurationManager;
using Calranex.Integration.Common;

namespace Calranex.Integration.TaskManager.Model
{
    /// <summary>
    /// Singelton class to get execution context data for the given Task Manager
    /// </summary>
    public sealed class ExecutionContextData
    {
        #region Private Data

        /// <summary>
        /// Instance is a singleton object
        /// </summary>
        private static readonly ExecutionContextData instance = new ExecutionContextData();

        /// <summary>
        /// The connection manager
        /// </summary>
        private WqlConnectionManager wqlConnection;

        /// <summary>
        /// The CM Connection Manager
        /// </summary>
        private ConfigMgrWrapper cmWrapper;

        #endregion Private Data

        #region Public Members
        /// <summary>
        /// The singleton object
        /// </summary>
        public static ExecutionContextData Instance
        {
            get
            {
                // The static readonly field is created once, when the type is first used, so all
                // callers share one connection and one wrapper.
                return instance;
            }
        }

        /// <summary>
        /// Gets Connection Manager
        /// </summary>
        public WqlConnectionManager ConnectionManager
        {
            get
            {
                return wqlConnection;
            }
        }
        #endregion Public Members

        #region Private ctor
        /// <summary>
        /// Private ctor
        /// </summary>
        private ExecutionContextData()
        {
            //Set the configuration file path for logging. 
            string filePath = @"C:\Program Files (x86)\Microsoft Configuration Manager\AdminConsole\XmlStorage\Extensions\Calranex\Calranex.Integration.ServerConfigurationUtility.config";
            // This runs once, while the single instance is built, so the logger is set to this
            // fixed path before any member is reached.
            CIMCApplicationLogger.IntializeLogger(filePath);

        }
        #endregion Private ctor

        #region Public Methods
        /// <summary>
        /// Set the connection manager
        /// </summary>
        /// <param name="connection">Connection Manager</param>
        public void SetConnectionManager(WqlConnectionManager connection)
        {
            wqlConnection = connection;
            // Clearing the cached wrapper makes CMWrapper rebuild it on the new connection.
            // Otherwise it would keep querying through the previous one.
            cmWrapper = null;
        }

        /// <summary>
        /// Gets the ConfigMgr Wrapper
        /// </summary>
        public ConfigMgrWrapper CMWrapper
        {
            get
            {
                if (this.cmWrapper == null)
                {
                    // The wrapper is built lazily from whatever connection is current. If
                    // SetConnectionManager has not been called yet, it is built with a null
                    // connection.
                    this.cmWrapper = new ConfigMgrWrapper(wqlConnection);
                }

                return this.cmWrapper;
            }
        }

        /// <summary>
        /// Gets the site Code to which the console is connented
        /// </summary>
        public string SiteCode
        {
            get
            {               
                try
                {
                    // Any failure, including no connection yet or a missing key, yields an empty
                    // string instead of an exception.
                    return ConnectionManager.NamedValueDictionary["ConnectedSiteCode"].ToString();
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Check if the JRE is 64 bit or not
        /// </summary>
        public bool Is64BitJRE { get; set;}

        #endregion Public Methods
    }
}
