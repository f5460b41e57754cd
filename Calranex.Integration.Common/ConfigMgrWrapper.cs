using System;
using System.Collections.Generic;
using System.Linq;
using Calranex.Integration.Common;
using Calranex.Integration.Types;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace Calranex.Integration.ConfigurationManager
{
    /// <summary>
    /// Reads and writes the integration's records and the site's objects through the console's
    /// connection to the SMS Provider.
    /// </summary>
    public class ConfigMgrWrapper
    {
        /// <summary>The integration's class holding a server's management controller record.</summary>
        const string CIMCClass = "Calranex_CIMCInformation";

        static readonly string[] cimcProperties =
        {
            "ResourceId", "Name", "SerialNumber", "IPAddress", "IPSubnets", "MACAddress", "Description", "Model",
            "UserName", "Password", "IsSecure", "Port"
        };

        readonly WqlConnectionManager connection;

        public ConfigMgrWrapper(WqlConnectionManager connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// All instances of a class; the callers pick what they need, so no value is put into the query.
        /// </summary>
        IEnumerable<IResultObject> Instances(string className)
        {
            return connection.QueryProcessor.ExecuteQuery("SELECT * FROM " + className).Cast<IResultObject>();
        }

        IResultObject FindInstance(string className, string property, string value)
        {
            return Instances(className).FirstOrDefault(item => string.Equals(item[property].StringValue, value, StringComparison.OrdinalIgnoreCase));
        }

        #region CIMC record

        /// <summary>
        /// The controller record of a device as property name and value, or null when it has none.
        /// </summary>
        public Dictionary<string, string> GetCIMCPropertyList(string resourceId)
        {
            IResultObject record = FindInstance(CIMCClass, "ResourceId", resourceId);
            return record == null ? null : cimcProperties.ToDictionary(name => name, name => record[name].StringValue);
        }

        /// <summary>
        /// Writes the given values into the controller record of the device named by ResourceId.
        /// </summary>
        public bool UpdateCIMCRecord(Dictionary<string, string> propertyList)
        {
            try
            {
                IResultObject record = FindInstance(CIMCClass, "ResourceId", propertyList["ResourceId"]);
                if (record == null)
                    return false;
                Save(record, propertyList);
                return true;
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while updating the CIMC record", exception);
                return false;
            }
        }

        static void Save(IResultObject record, Dictionary<string, string> propertyList)
        {
            foreach (KeyValuePair<string, string> property in propertyList)
                record[property.Key].StringValue = property.Value;
            record.Put();
        }

        string SiteCode
        {
            get { return connection.NamedValueDictionary["ConnectedSiteCode"].ToString(); }
        }

        #endregion

        #region Server import

        /// <summary>
        /// Makes the server a device of the site through the provider's machine import and stores its
        /// controller record, the password encrypted with the site code. Returns the error, or empty.
        /// </summary>
        public string ImportCalranexServer(CalranexUCSServerInformation server)
        {
            IResultObject import = connection.ExecuteMethod("SMS_Site", "ImportMachineEntry", new Dictionary<string, object>
            {
                { "NetbiosName", server.SerialTag },
                { "SMBIOSGUID", server.HostUUID },
                { "MACAddress", server.HostMACAddress },
                { "OverwriteExistingRecord", true }
            });
            if (import["ReturnValue"].IntegerValue != 0)
                return "Configuration Manager refused the import of the server";

            IResultObject record = FindInstance(CIMCClass, "SerialNumber", server.SerialTag) ?? connection.CreateInstance(CIMCClass);
            Save(record, new Dictionary<string, string>
            {
                { "ResourceId", import["ResourceID"].StringValue },
                { "Name", server.SerialTag },
                { "SerialNumber", server.SerialTag },
                { "IPAddress", server.CIMCInformation.IPAddress },
                { "IPSubnets", server.CIMCInformation.SubnetMask },
                { "MACAddress", server.CIMCInformation.MACAddress },
                { "Description", server.Description },
                { "Model", server.Model },
                { "UserName", server.Credentials.UserName },
                { "Password", Utilities.Encrypt(server.Credentials.Password, SiteCode) },
                { "IsSecure", server.Credentials.IsSecure.ToString() },
                { "Port", server.Credentials.Port }
            });
            return string.Empty;
        }

        #endregion
    }
}
