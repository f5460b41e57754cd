using System.ComponentModel;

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
}
