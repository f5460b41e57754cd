// Stand-in for the SMS Provider's server side: the keys it assigns to new instances and the
// methods the extensions call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    static class ProviderMethods
    {
        /// <summary>Keys the provider assigns when an instance of these classes is first saved.</summary>
        static readonly Dictionary<string, Action<WqlConnectionManager, Dictionary<string, object>>> generatedKeys =
            new Dictionary<string, Action<WqlConnectionManager, Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase)
        {
            { "SMS_R_System", (c, p) => p["ResourceId"] = c.NextKey() },
            { "SMS_DriverPackage", (c, p) => p["PackageID"] = c.NamedValueDictionary["ConnectedSiteCode"] + (c.NextKey() & 0xFFFFF).ToString("X5") },
            { "SMS_Driver", (c, p) => p["CI_UniqueID"] = "DriverCI_" + (p["CI_ID"] = c.NextKey()) },
            { "SMS_CategoryInstance", (c, p) => p["CategoryInstanceID"] = c.NextKey() },
            { "SMS_ObjectContainerNode", (c, p) => p["ContainerNodeID"] = c.NextKey() },
            { "SMS_ObjectContainerItem", (c, p) => p["MemberID"] = c.NextKey() },
        };

        internal static void AssignKeys(WqlConnectionManager connection, string className, Dictionary<string, object> properties)
        {
            if (!generatedKeys.TryGetValue(className, out Action<WqlConnectionManager, Dictionary<string, object>> assign))
                return;
            List<KeyValuePair<string, object>> given = properties.ToList();
            assign(connection, properties);
            foreach (KeyValuePair<string, object> property in given)
                properties[property.Key] = property.Value;
        }

        /// <summary>
        /// Read-only properties the provider fills from others at every save: a category's name
        /// comes from its first localized name.
        /// </summary>
        internal static void FillReadOnly(string className, Dictionary<string, object> properties)
        {
            if (string.Equals(className, "SMS_CategoryInstance", StringComparison.OrdinalIgnoreCase))
                properties["LocalizedCategoryInstanceName"] = ((WqlEmbeddedObject[])properties["LocalizedInformation"])[0].Properties["CategoryInstanceName"];
        }

        internal static IResultObject Run(WqlConnectionManager connection, string className, WqlResultObject instance, string methodName, Dictionary<string, object> parameters)
        {
            switch (className + "." + methodName)
            {
                case "SMS_Site.ImportMachineEntry":
                    return ImportMachineEntry(connection, parameters);
                case "SMS_Driver.CreateFromINF":
                    return Output(connection, new Dictionary<string, object> { { "Driver", CreateFromINF(connection, (string)parameters["DriverPath"], (string)parameters["INFFile"]) } });
                case "SMS_DriverPackage.AddDriverContent":
                    // The provider also takes content source paths and whether to refresh
                    // distribution points, and copies the content into the package. This stub
                    // ignores every parameter but ContentIDs and only records package-to-content
                    // links.
                    foreach (int contentId in (int[])parameters["ContentIDs"])
                    {
                        if (Find(connection, "SMS_CIToContent", content => content["ContentID"].IntegerValue == contentId) == null)
                            throw new ArgumentException("No content has the ID " + contentId);
                        IResultObject link = connection.CreateInstance("SMS_PackageToContent");
                        link["PackageID"].StringValue = instance["PackageID"].StringValue;
                        link["ContentID"].IntegerValue = contentId;
                        link.Put();
                    }
                    return Output(connection, new Dictionary<string, object>());
                case "SMS_BootImagePackage.RefreshPkgSource":
                    // The provider refreshes the package from its source and updates its
                    // distribution points; this stub only raises SourceVersion by one.
                    instance.Get();
                    instance["SourceVersion"].IntegerValue = instance["SourceVersion"].IntegerValue + 1;
                    instance.Put();
                    return Output(connection, new Dictionary<string, object>());
                default:
                    throw new NotSupportedException(className + "." + methodName);
            }
        }

        /// <summary>
        /// A driver as the provider reads it from an INF file: its class, its provider (a %string%
        /// resolved from [Strings]) and whether it is boot critical (storage controllers are); it gets
        /// its CI and the CI's content, and comes back as an embedded object.
        /// </summary>
        static WqlEmbeddedObject CreateFromINF(WqlConnectionManager connection, string driverPath, string infFile)
        {
            // The provider reads the whole INF, including the driver's version, date and hardware
            // IDs. This stub keeps only [Version] and [Strings] entries and uses only Class and
            // Provider, so other driver properties stay unset.
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string section = null;
            foreach (string raw in File.ReadAllLines(Path.Combine(driverPath, infFile)))
            {
                string line = raw.Split(';')[0].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Trim('[', ']');
                else if (line.Contains("=") && (string.Equals(section, "Version", StringComparison.OrdinalIgnoreCase) || string.Equals(section, "Strings", StringComparison.OrdinalIgnoreCase)))
                    values[section + "." + line.Split('=')[0].Trim()] = line.Substring(line.IndexOf('=') + 1).Trim().Trim('"');
            }
            if (!values.TryGetValue("Version.Class", out string driverClass))
                throw new InvalidOperationException(infFile + " is not a driver INF file");
            values.TryGetValue("Version.Provider", out string provider);
            if (provider != null && provider.StartsWith("%") && values.TryGetValue("Strings." + provider.Trim('%'), out string resolved))
                provider = resolved;
            WqlResultObject driver = (WqlResultObject)connection.CreateInstance("SMS_Driver");
            driver["DriverINFFile"].StringValue = infFile;
            driver["DriverClass"].StringValue = driverClass;
            driver["DriverProvider"].StringValue = provider;
            driver["DriverBootCritical"].BooleanValue = new[] { "SCSIAdapter", "HDC" }.Contains(driverClass, StringComparer.OrdinalIgnoreCase);
            driver["LocalizedDisplayName"].StringValue = Path.GetFileNameWithoutExtension(infFile);
            AssignKeys(connection, "SMS_Driver", driver.Properties);
            IResultObject content = connection.CreateInstance("SMS_CIToContent");
            content["CI_ID"].IntegerValue = driver["CI_ID"].IntegerValue;
            content["ContentID"].IntegerValue = connection.NextKey();
            content.Put();
            return driver.Embedded();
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
