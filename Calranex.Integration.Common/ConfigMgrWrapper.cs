using System;
using System.Collections.Generic;
using System.Linq;
using Calranex.Integration.Common;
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
                foreach (KeyValuePair<string, string> property in propertyList)
                    record[property.Key].StringValue = property.Value;
                record.Put();
                return true;
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while updating the CIMC record", exception);
                return false;
            }
        }

        #endregion
    }
}
