/*
 * Wraps one provider connection and turns the extensions' needs into provider queries and instance
 * writes. These cover the integration's own controller, pool and task records, server import,
 * drivers, categories, console folders and boot images. Every lookup fetches all instances of a
 * class and filters them in memory through Instances and FindInstance, and Save writes a
 * dictionary of string values and commits it with one Put. Some public methods catch exceptions,
 * log them and return null or false. The others, including ImportCalranexServer, the driver and
 * boot image additions and the task deletion, let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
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

        /// <summary>
        /// The properties GetCIMCPropertyList copies into its dictionary. A property of the record
        /// not named here is never read back.
        /// </summary>
        static readonly string[] cimcProperties =
        {
            "ResourceId", "Name", "SerialNumber", "IPAddress", "IPSubnets", "MACAddress", "Description", "Model",
            "UserName", "Password", "IsSecure", "Port"
        };

        /// <summary>
        /// Shared by every call. The wrapper opens and closes nothing itself.
        /// </summary>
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
            // Returns the first instance the query yields whose value equals the given one,
            // ignoring case. A null value matches only a null stored value.
            return Instances(className).FirstOrDefault(item => string.Equals(item[property].StringValue, value, StringComparison.OrdinalIgnoreCase));
        }

        #region CIMC record

        /// <summary>
        /// The controller record of a device as property name and value, or null when it has none.
        /// </summary>
        public Dictionary<string, string> GetCIMCPropertyList(string resourceId)
        {
            IResultObject record = FindInstance(CIMCClass, "ResourceId", resourceId);
            // The Password value comes back as stored, still encrypted. GetSystemByResourceID
            // decrypts it.
            return record == null ? null : cimcProperties.ToDictionary(name => name, name => record[name].StringValue);
        }

        /// <summary>
        /// Writes the given values into the controller record of the device named by ResourceId.
        /// </summary>
        public bool UpdateCIMCRecord(Dictionary<string, string> propertyList)
        {
            try
            {
                // A list without ResourceId throws KeyNotFoundException, which the catch below
                // turns into a logged false.
                IResultObject record = FindInstance(CIMCClass, "ResourceId", propertyList["ResourceId"]);
                if (record == null)
                    return false;
                // Every entry is written, ResourceId included, which rewrites it with the same
                // value it was found by.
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
            // One Put commits all the values together after the loop.
            record.Put();
        }

        string SiteCode
        {
            // The same value is the key for Encrypt in ImportCalranexServer and for Decrypt in
            // GetSystemByResourceID, so both use the site of this connection.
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
            // Serial tag, host UUID and host MAC identify the machine. OverwriteExistingRecord is
            // passed as true so a repeated import replaces the existing entry.
            IResultObject import = connection.ExecuteMethod("SMS_Site", "ImportMachineEntry", new Dictionary<string, object>
            {
                { "NetbiosName", server.SerialTag },
                { "SMBIOSGUID", server.HostUUID },
                { "MACAddress", server.HostMACAddress },
                { "OverwriteExistingRecord", true }
            });
            // A nonzero ReturnValue stops the import before any controller record is written.
            if (import["ReturnValue"].IntegerValue != 0)
                return "Configuration Manager refused the import of the server";

            // The record is matched by serial number, so importing the same server again updates
            // its record instead of adding a second one.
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
            // Empty means success. ImportServer passes this string straight to its completion
            // event.
            return string.Empty;
        }

        #endregion

        #region Drivers and boot images

        /// <summary>The boot images of an architecture (9 is x64) and OS version, by package ID and name.</summary>
        public Dictionary<string, string> GetBootImageListByArchitecture(string architecture, string imageOSVersion)
        {
            try
            {
                // Architecture is compared as an exact string. ImageOSVersion must start with the
                // given version ignoring case, and a null version matches every image. A repeated
                // PackageID or any provider error ends in the catch and returns null.
                return Instances("SMS_BootImagePackage")
                    .Where(image => image["Architecture"].StringValue == architecture
                        && (image["ImageOSVersion"].StringValue ?? string.Empty).StartsWith(imageOSVersion ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(image => image["PackageID"].StringValue, image => image["Name"].StringValue);
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while listing the boot images", exception);
                return null;
            }
        }

        public bool IsDriverPackageAlreadyExists(DriverPackageInformation packageInformation)
        {
            // Matches name and version exactly and case-sensitively, unlike FindInstance. There is
            // no catch, so a provider error reaches the caller.
            return Instances("SMS_DriverPackage").Any(package => package["Name"].StringValue == packageInformation.PackageName
                && package["Version"].StringValue == packageInformation.Version);
        }

        /// <summary>A new driver package with its content kept in the package source path; null when it fails.</summary>
        public IResultObject CreateDriverPackage(DriverPackageInformation packageInformation)
        {
            try
            {
                IResultObject package = connection.CreateInstance("SMS_DriverPackage");
                package["Name"].StringValue = packageInformation.PackageName;
                package["Version"].StringValue = packageInformation.Version;
                package["Description"].StringValue = packageInformation.Description;
                package["PkgSourcePath"].StringValue = packageInformation.PackageSourcePath;
                package["PkgSourceFlag"].IntegerValue = 2;
                package.Put();
                // Returns the instance just committed, which later calls take as driverPackage.
                return package;
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while creating the driver package", exception);
                return null;
            }
        }

        /// <summary>The unique ID of the driver category of that name, made when the site has none.</summary>
        public string CreateCategory(string categoryName)
        {
            try
            {
                // Looks up the existing category by its localized name, ignoring case, so a second
                // call with the same name reuses the category.
                IResultObject category = FindInstance("SMS_CategoryInstance", "LocalizedCategoryInstanceName", categoryName);
                if (category == null)
                {
                    // The provider shows the localized name as LocalizedCategoryInstanceName, which is read-only.
                    category = connection.CreateInstance("SMS_CategoryInstance");
                    // A fresh GUID after the "DriverCategories:" prefix gives each new category
                    // its own ID.
                    category["CategoryInstance_UniqueID"].StringValue = "DriverCategories:" + Guid.NewGuid();
                    category["CategoryTypeName"].StringValue = "DriverCategories";
                    IResultObject localizedName = connection.CreateEmbeddedObjectInstance("SMS_Category_LocalizedProperties");
                    localizedName["CategoryInstanceName"].StringValue = categoryName;
                    localizedName["LocaleID"].IntegerValue = 1033;
                    // Only one localized name is stored, and it is the name the lookup above
                    // compares against on later calls.
                    category.SetArrayItems("LocalizedInformation", new List<IResultObject> { localizedName });
                    category.Put();
                }
                // Whether the category existed or was just made, AddDriverCategory takes this ID.
                // A null from the catch makes AddDriverCategory do nothing.
                return category["CategoryInstance_UniqueID"].StringValue;
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while creating the driver category", exception);
                return null;
            }
        }

        /// <summary>The ID of the console folder of that name, type and parent, made when the site has none.</summary>
        public string CreateConsoleFolder(string folderName, ContainerItemType objectType, int parentFolderId)
        {
            try
            {
                // The name is compared case-sensitively here, unlike in FindInstance. A folder
                // counts as a match only when its type and parent also match.
                IResultObject folder = Instances("SMS_ObjectContainerNode").FirstOrDefault(node => node["Name"].StringValue == folderName
                    && node["ObjectType"].IntegerValue == (int)objectType && node["ParentContainerNodeID"].IntegerValue == parentFolderId);
                if (folder == null)
                {
                    folder = connection.CreateInstance("SMS_ObjectContainerNode");
                    folder["Name"].StringValue = folderName;
                    folder["ObjectType"].IntegerValue = (int)objectType;
                    folder["ParentContainerNodeID"].IntegerValue = parentFolderId;
                    folder.Put();
                }
                // Returned as text. AddItemToFolder parses it back to an integer.
                return folder["ContainerNodeID"].StringValue;
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while creating the console folder", exception);
                return null;
            }
        }

        /// <summary>Imports the driver of an INF file; the error, if any, comes back in errorMessage.</summary>
        public IResultObject ImportInfDriver(string driverPath, string infFile, out string errorMessage)
        {
            // Reset first, so callers can test for an empty message after a successful import.
            errorMessage = string.Empty;
            try
            {
                // The new driver comes back as an embedded object, not yet an instance of the site.
                IResultObject result = connection.ExecuteMethod("SMS_Driver", "CreateFromINF",
                    new Dictionary<string, object> { { "DriverPath", driverPath }, { "INFFile", infFile } });
                // Turns the embedded driver into a site instance. The source path and enabled flag
                // are set on it before the single Put.
                IResultObject driver = connection.CreateInstance(result["Driver"].ObjectValue);
                driver["ContentSourcePath"].StringValue = driverPath;
                driver["IsEnabled"].BooleanValue = true;
                driver.Put();
                return driver;
            }
            catch (Exception exception)
            {
                // The message names the full INF path. The exception itself is not logged here,
                // only reported through errorMessage.
                errorMessage = "Unable to import the driver " + Path.Combine(driverPath, infFile) + ": " + exception.Message;
                return null;
            }
        }

        public void AddDriversToDriverPackage(IResultObject driverPackage, IResultObject driver)
        {
            // The package takes the driver's content, which the site keeps apart from the driver's CI.
            int driverId = driver["CI_ID"].IntegerValue;
            // Gathers every content ID linked to the driver's CI_ID. If none is found, an empty
            // array is still passed on.
            int[] contentIds = Instances("SMS_CIToContent").Where(content => content["CI_ID"].IntegerValue == driverId)
                .Select(content => content["ContentID"].IntegerValue).ToArray();
            // Because bRefreshDPs is false, this call does not refresh distribution points. There
            // is no catch, so failures reach the caller.
            driverPackage.ExecuteMethod("AddDriverContent", new Dictionary<string, object>
            {
                { "ContentIDs", contentIds },
                { "ContentSourcePath", new[] { driver["ContentSourcePath"].StringValue } },
                { "bRefreshDPs", false }
            });
        }

        public void AddItemToFolder(string instanceKey, ContainerItemType objectType, string folderId)
        {
            IResultObject item = connection.CreateInstance("SMS_ObjectContainerItem");
            item["InstanceKey"].StringValue = instanceKey;
            item["ObjectType"].IntegerValue = (int)objectType;
            // folderId must be the decimal ID that CreateConsoleFolder returns. A null or
            // non-numeric value makes int.Parse throw.
            item["ContainerNodeID"].IntegerValue = int.Parse(folderId);
            item.Put();
        }

        public void AddDriverToBootImagePackage(IResultObject driver, string bootImageId)
        {
            IResultObject bootImage = FindInstance("SMS_BootImagePackage", "PackageID", bootImageId);
            // ReferencedDrivers is a lazy property: an array of SMS_Driver_Details.
            bootImage.Get();
            List<IResultObject> referencedDrivers = bootImage.GetArrayItems("ReferencedDrivers");
            int driverId = driver["CI_ID"].IntegerValue;
            // A driver already referenced by ID is left alone. Repeating the call adds no
            // duplicate and skips the Put.
            if (!referencedDrivers.Any(details => details["ID"].IntegerValue == driverId))
            {
                IResultObject driverDetails = connection.CreateEmbeddedObjectInstance("SMS_Driver_Details");
                driverDetails["ID"].IntegerValue = driverId;
                driverDetails["SourcePath"].StringValue = driver["ContentSourcePath"].StringValue;
                referencedDrivers.Add(driverDetails);
                // The whole list, old entries plus the new one, replaces the array before the Put.
                bootImage.SetArrayItems("ReferencedDrivers", referencedDrivers);
                bootImage.Put();
            }
        }

        public void AddDriverCategory(IResultObject driver, string categoryId)
        {
            // A null or empty ID, as CreateCategory returns on failure, or an ID already assigned,
            // changes nothing and saves nothing.
            if (string.IsNullOrEmpty(categoryId) || driver["CategoryInstance_UniqueIDs"].StringArrayValue.Contains(categoryId))
                return;
            // Appends to the driver's existing category IDs instead of replacing them.
            driver["CategoryInstance_UniqueIDs"].StringArrayValue = driver["CategoryInstance_UniqueIDs"].StringArrayValue.Concat(new[] { categoryId }).ToArray();
            driver.Put();
        }

        /// <summary>Rebuilds a boot image from its source and updates its distribution points.</summary>
        public void UpdateBootImage(string bootImageId)
        {
            // The boot image is found by package ID ignoring case, and RefreshPkgSource is called
            // with no parameters.
            FindInstance("SMS_BootImagePackage", "PackageID", bootImageId).ExecuteMethod("RefreshPkgSource", new Dictionary<string, object>());
        }

        #endregion

        #region Configuration pools

        /// <summary>The integration's class holding the configuration pools.</summary>
        const string PoolClass = "Calranex_ConfigurationPool";

        public List<CalranexConfigurationPool> GetConfigurationPoolsList()
        {
            try
            {
                // PoolType is cast straight from its stored integer, and the list is sorted by ID.
                return Instances(PoolClass).Select(pool => new CalranexConfigurationPool
                {
                    ID = pool["PoolID"].IntegerValue,
                    Name = pool["Name"].StringValue,
                    PoolType = (ConfigurationPoolType)pool["PoolType"].IntegerValue,
                    PoolData = pool["PoolData"].StringValue,
                    ExtraData = pool["ExtraData"].StringValue
                }).OrderBy(pool => pool.ID).ToList();
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while reading the configuration pools", exception);
                return null;
            }
        }

        /// <summary>Stores a new pool, giving it the next ID, or updates the stored pool of its ID.</summary>
        public bool SaveConfigurationPool(CalranexConfigurationPool pool)
        {
            try
            {
                List<IResultObject> pools = Instances(PoolClass).ToList();
                IResultObject stored = pools.FirstOrDefault(item => item["PoolID"].IntegerValue == pool.ID);
                // An ID of 0, or an ID no stored pool has, creates a new pool. The new pool gets a
                // fresh ID, never the one given.
                if (pool.ID == 0 || stored == null)
                {
                    // One more than the highest stored ID, or 1 when none is stored. For example,
                    // stored IDs 1, 2 and 5 give 6. The new ID is written back into the caller's
                    // pool object, and gaps below the maximum are never reused.
                    pool.ID = pools.Select(item => item["PoolID"].IntegerValue).DefaultIfEmpty(0).Max() + 1;
                    stored = connection.CreateInstance(PoolClass);
                    stored["PoolID"].IntegerValue = pool.ID;
                }
                stored["Name"].StringValue = pool.Name;
                stored["PoolType"].IntegerValue = (int)pool.PoolType;
                stored["PoolData"].StringValue = pool.PoolData;
                stored["ExtraData"].StringValue = pool.ExtraData;
                stored.Put();
                return true;
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while saving the configuration pool", exception);
                return false;
            }
        }

        public bool DeleteConfigurationPool(int poolId)
        {
            try
            {
                // A missing pool returns false without logging.
                IResultObject stored = Instances(PoolClass).FirstOrDefault(item => item["PoolID"].IntegerValue == poolId);
                if (stored == null)
                    return false;
                stored.Delete();
                return true;
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while deleting the configuration pool", exception);
                return false;
            }
        }

        #endregion

        #region Configuration tasks

        /// <summary>The integration's class holding the configuration tasks.</summary>
        const string TaskClass = "Calranex_ConfigurationTask";

        public IList<ConfigurationTaskStatus> GetAllTasks()
        {
            try
            {
                // ServerID is read from ResourceId, the same value the controller record is keyed
                // by. Tasks are sorted by ID.
                return Instances(TaskClass).Select(task => new ConfigurationTaskStatus
                {
                    TaskId = task["TaskID"].IntegerValue,
                    TaskName = task["TaskName"].StringValue,
                    ServerID = task["ResourceId"].StringValue,
                    TaskStatus = task["TaskStatus"].StringValue,
                    StatusMessage = task["StatusMessage"].StringValue
                }).OrderBy(task => task.TaskId).ToList();
            }
            catch (Exception exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while reading the configuration tasks", exception);
                return null;
            }
        }

        public bool DeleteConfigurationTask(int taskId)
        {
            // There is no catch, so a provider error here reaches the caller. A missing task
            // simply returns false.
            IResultObject task = Instances(TaskClass).FirstOrDefault(item => item["TaskID"].IntegerValue == taskId);
            if (task == null)
                return false;
            task.Delete();
            return true;
        }

        /// <summary>
        /// A device's serial number, controller address and credentials, the password decrypted with
        /// the site code; null for a device without a controller record.
        /// </summary>
        public CalranexUCSServer GetSystemByResourceID(string resourceId)
        {
            Dictionary<string, string> record = GetCIMCPropertyList(resourceId);
            if (record == null)
                return null;
            bool isSecure;
            // A value that TryParse cannot read leaves isSecure false, so the credentials fall
            // back to unsecured.
            bool.TryParse(record["IsSecure"], out isSecure);
            // Only the serial, address and credentials are filled in. The other fields keep their
            // defaults.
            return new CalranexUCSServer
            {
                SerialTag = record["SerialNumber"],
                IPAddress = record["IPAddress"],
                Credentials = new CIMCCredentials(record["UserName"], Utilities.Decrypt(record["Password"], SiteCode), isSecure, record["Port"])
            };
        }

        #endregion
    }
}
