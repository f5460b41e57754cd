// Stand-in for the SMS Provider's server side: the keys it assigns to new instances and the
// methods the extensions call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    static class ProviderMethods
    {
        /// <summary>Keys the provider assigns when an instance of these classes is first saved.</summary>
        static readonly Dictionary<string, string> generatedKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "SMS_R_System", "ResourceId" },
        };

        internal static void AssignKeys(WqlConnectionManager connection, string className, Dictionary<string, object> properties)
        {
            if (generatedKeys.TryGetValue(className, out string key) && !properties.ContainsKey(key))
                properties[key] = connection.NextKey();
        }

        internal static IResultObject Run(WqlConnectionManager connection, string className, WqlResultObject instance, string methodName, Dictionary<string, object> parameters)
        {
            switch (className + "." + methodName)
            {
                case "SMS_Site.ImportMachineEntry":
                    return ImportMachineEntry(connection, parameters);
                default:
                    throw new NotSupportedException(className + "." + methodName);
            }
        }

        static IResultObject Output(WqlConnectionManager connection, Dictionary<string, object> values)
        {
            values["ReturnValue"] = 0;
            return new WqlResultObject(connection, "__PARAMETERS", values, null);
        }

        static IResultObject Find(WqlConnectionManager connection, string className, Func<IResultObject, bool> match)
        {
            return connection.QueryProcessor.ExecuteQuery("SELECT * FROM " + className).Cast<IResultObject>().FirstOrDefault(match);
        }

        /// <summary>
        /// Adds a device by name, SMBIOS GUID and MAC address, or finds the one with that name or GUID
        /// and overwrites it when asked.
        /// </summary>
        static IResultObject ImportMachineEntry(WqlConnectionManager connection, Dictionary<string, object> parameters)
        {
            lock (connection.Sync)
            {
                string name = (string)parameters["NetbiosName"], guid = (string)parameters["SMBIOSGUID"];
                IResultObject device = Find(connection, "SMS_R_System", d => string.Equals(d["Name"].StringValue, name, StringComparison.OrdinalIgnoreCase)
                    || (!string.IsNullOrEmpty(guid) && string.Equals(d["SMBIOSGUID"].StringValue, guid, StringComparison.OrdinalIgnoreCase)));
                bool exists = device != null;
                if (!exists || (bool)parameters["OverwriteExistingRecord"])
                {
                    device = device ?? connection.CreateInstance("SMS_R_System");
                    device["Name"].StringValue = name;
                    device["SMBIOSGUID"].StringValue = guid;
                    device["MACAddresses"].StringArrayValue = new[] { (string)parameters["MACAddress"] };
                    device.Put();
                }
                return Output(connection, new Dictionary<string, object> { { "ResourceID", device["ResourceId"].IntegerValue }, { "MachineExists", exists } });
            }
        }
    }
}
