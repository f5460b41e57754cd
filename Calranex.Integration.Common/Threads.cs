/*
 * Provides two thread-pool work items. One logs in to a controller over the XML API and reads the
 * server's details; the other imports such details into the site. Each instance handles one
 * server, catches every failure and reports exactly once through its event before setting its
 * ManualResetEvent, so a caller waiting on the events knows every report has been delivered. The
 * events are raised on the pool thread that ran the item.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Calranex.Integration.Common;
using Calranex.Integration.ConfigurationManager;
using Calranex.Integration.Types;
using Calranex.Integration.XMLAPIUtils;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace Calranex.Integration.Threads
{
    /// <summary>
    /// Logs in to one management controller and reads the server's identity and network settings.
    /// Runs as a thread-pool work item and reports through AuthenticateCIMCCompleted.
    /// </summary>
    public class ServerInformationCollector
    {
        public delegate void AuthenticateCIMCCompletedDelegate(string cimcIPAddress, CalranexUCSServerInformation serverInformation, string errorString);

        public event AuthenticateCIMCCompletedDelegate AuthenticateCIMCCompleted;

        readonly string ipAddress;
        readonly CIMCCredentials credentials;
        readonly ManualResetEvent doneEvent;

        public ServerInformationCollector(string ipAddress, CIMCCredentials credentials, ManualResetEvent doneEvent)
        {
            this.ipAddress = ipAddress;
            this.credentials = credentials;
            this.doneEvent = doneEvent;
        }

        /// <summary>
        /// threadContext is not used. All input comes from the constructor.
        /// </summary>
        public void AuthenticateCIMC(object threadContext)
        {
            CalranexUCSServerInformation information = null;
            string error = string.Empty;
            try
            {
                // The session is disposed before the result is reported, whether reading succeeded
                // or not.
                using (XmlApiSession session = new XmlApiSession(ipAddress, credentials))
                {
                    // First() throws when the controller lists no rack unit, which ends in the
                    // catch with no information.
                    XElement rackUnit = session.ResolveClass("computeRackUnit").First();
                    // Management and host interface are optional. When either is absent its fields
                    // stay null, and the controller address falls back to the address dialed.
                    XElement management = session.ResolveClass("mgmtIf").FirstOrDefault();
                    XElement hostInterface = session.ResolveClass("adaptorHostEthIf").FirstOrDefault();
                    information = new CalranexUCSServerInformation
                    {
                        SerialTag = (string)rackUnit.Attribute("serial"),
                        Model = (string)rackUnit.Attribute("model"),
                        Description = (string)rackUnit.Attribute("description"),
                        HostUUID = (string)rackUnit.Attribute("uuid"),
                        HostMACAddress = (string)hostInterface?.Attribute("mac"),
                        CIMCInformation = new CIMCInformation
                        {
                            IPAddress = (string)management?.Attribute("extIp") ?? ipAddress,
                            SubnetMask = (string)management?.Attribute("extMask"),
                            MACAddress = (string)management?.Attribute("mac")
                        },
                        Credentials = credentials
                    };
                }
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Authentication of the Calranex IMC " + ipAddress + " failed", exception);
                // An XmlApiException's message is passed on as it is. Any other exception gets a
                // prefix naming the read.
                error = exception is XmlApiException ? exception.Message : "Unable to read the server information: " + exception.Message;
                information = null;
            }
            // Raised before the done event is set, so a waiter knows the handlers have run. With
            // no subscriber, only the event is set.
            AuthenticateCIMCCompleted?.Invoke(ipAddress, information, error);
            doneEvent.Set();
        }
    }

    /// <summary>
    /// Imports one server into the site. Runs as a thread-pool work item and reports through
    /// ImportServerCompleted.
    /// </summary>
    public class ImportCalranexServerThreadPool
    {
        public delegate void ImportServerCompletedDelegate(string serialNumber, string errorString);

        public event ImportServerCompletedDelegate ImportServerCompleted;

        readonly CalranexUCSServerInformation server;
        readonly ManualResetEvent doneEvent;
        readonly WqlConnectionManager connection;

        public ImportCalranexServerThreadPool(CalranexUCSServerInformation server, ManualResetEvent doneEvent, WqlConnectionManager connection)
        {
            this.server = server;
            this.doneEvent = doneEvent;
            this.connection = connection;
        }

        /// <summary>
        /// Each call builds its own ConfigMgrWrapper on the shared connection. threadContext is not
        /// used.
        /// </summary>
        public void ImportServer(object threadContext)
        {
            string error;
            try
            {
                // An empty string means success. A refused import comes back as its message rather
                // than as an exception.
                error = new ConfigMgrWrapper(connection).ImportCalranexServer(server);
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Import of the server " + server.SerialTag + " failed", exception);
                error = "Failed to import the server: " + exception.Message;
            }
            // Reports by serial tag rather than by controller address.
            ImportServerCompleted?.Invoke(server.SerialTag, error);
            // Set last, after the report, as in AuthenticateCIMC.
            doneEvent.Set();
        }
    }
}
