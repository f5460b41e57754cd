using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Windows.Input;
using System.Xml.Serialization;

namespace Calranex.Integration.Types
{
    /// <summary>
    /// Base of the view models and bound items: raises PropertyChanged by name.
    /// </summary>
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The user name, password and connection settings of a management controller.
    /// </summary>
    public class CIMCCredentials
    {
        public CIMCCredentials(string userName, string password, bool isSecure, string port)
        {
            UserName = userName;
            Password = password;
            IsSecure = isSecure;
            Port = port;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsSecure { get; set; }
        public string Port { get; set; }
    }

    /// <summary>
    /// The management controller's own network settings.
    /// </summary>
    public class CIMCInformation
    {
        public string IPAddress { get; set; }
        public string SubnetMask { get; set; }
        public string MACAddress { get; set; }
    }

    /// <summary>
    /// A rack server as its management controller reports it.
    /// </summary>
    public class CalranexUCSServerInformation
    {
        public string SerialTag { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
        public string HostMACAddress { get; set; }
        public string HostUUID { get; set; }
        public CIMCInformation CIMCInformation { get; set; }
        public CIMCCredentials Credentials { get; set; }
    }

    /// <summary>
    /// A driver package offered by the software download site.
    /// </summary>
    public class CcoImageDetails
    {
        public string ImageName { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
        public string IpUrl { get; set; }
        public string ChecksumMd5 { get; set; }
        public string FileDescription { get; set; }
        public long Size { get; set; }
        public ICredentials Credentials { get; set; }
        public IWebProxy Proxy { get; set; }

        public override string ToString()
        {
            return ImageName;
        }
    }

    /// <summary>
    /// A driver zip's DriverPackageInfo.xml: the package it makes.
    /// </summary>
    [XmlRoot("DriverPackageInformation")]
    public class DriverPackageInformation
    {
        public string PackageName { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }

        /// <summary>Where the driver package's content is kept; set by the wizard, not read from the file.</summary>
        [XmlIgnore]
        public string PackageSourcePath { get; set; }
    }

    /// <summary>
    /// One INF file of an extracted driver zip, and the boot images it may go to.
    /// </summary>
    public class DriverImportInformation
    {
        public string DriverName { get; set; }
        public string DriverPath { get; set; }
        public List<string> BootImageIDList { get; set; }
    }

    /// <summary>
    /// The site's object types of console folders.
    /// </summary>
    public enum ContainerItemType
    {
        Driver = 25
    }

    public enum ConfigurationPoolType
    {
        None,
        IpPool,
        MacPool,
        WwnnPool,
        WwpnPool
    }

    /// <summary>
    /// A named range of addresses that server configurations draw from. PoolData holds the range
    /// as first-last; it stays empty until the pool is saved.
    /// </summary>
    public class CalranexConfigurationPool : NotifyPropertyChanged
    {
        string name, poolData;

        public int ID { get; set; }
        public ConfigurationPoolType PoolType { get; set; }
        public string ExtraData { get; set; }
        public ICommand EditPool { get; set; }
        public ICommand DeletePool { get; set; }

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }

        public string PoolData
        {
            get { return poolData; }
            set { poolData = value; OnPropertyChanged("PoolData"); }
        }
    }

    public enum TaskStatus
    {
        New,
        InProgress,
        Completed,
        Error
    }

    /// <summary>
    /// A configuration task run on a server, with its status as a TaskStatus name.
    /// </summary>
    public class ConfigurationTaskStatus
    {
        public int TaskId { get; set; }
        public string TaskName { get; set; }
        public string ServerID { get; set; }
        public string TaskStatus { get; set; }
        public string StatusMessage { get; set; }
    }

    /// <summary>
    /// A server of the site with its management controller's address and credentials.
    /// </summary>
    public class CalranexUCSServer
    {
        public string SerialTag { get; set; }
        public string IPAddress { get; set; }
        public CIMCCredentials Credentials { get; set; }
    }
}
