using System;
using System.Collections.Generic;
using System.Net;
using Calranex.Integration.Common;
using Calranex.Integration.Types;

namespace Calranex.Integration.UI.Common.ViewModel
{
    /// <summary>
    /// The download site's sign-in: its user name and password, an optional proxy, and the
    /// packages its catalogue offers for the platform and component.
    /// </summary>
    public class DownloadViewModel : NotifyPropertyChanged
    {
        string errorMessage;

        public string HeaderText { get; set; }
        public string PlatformListVisibility { get; set; }
        public string PlatformSelected { get; set; }
        public string ComponentName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>The proxy's address (http://host:port), empty for none.</summary>
        public string ProxyAddress { get; set; }

        public string CatalogueUrl { get; set; } = Properties.Settings.Default.CatalogueUrl;

        public IWebProxy Proxy
        {
            get { return string.IsNullOrWhiteSpace(ProxyAddress) ? null : new WebProxy(ProxyAddress); }
        }

        /// <summary>The catalogue as the download site sent it.</summary>
        public string XmlResponse { get; private set; }

        public List<CcoImageDetails> DownloadList { get; private set; }

        public string ErrorMessage
        {
            get { return errorMessage; }
            private set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Fetches the catalogue for the platform and picks the component's packages; false, with
        /// ErrorMessage, when the site refuses or offers none.
        /// </summary>
        public bool GetDownloadList()
        {
            NetworkCredential credentials = new NetworkCredential(UserName, Password);
            IWebProxy proxy = Proxy;
            DownloadList = null;
            try
            {
                using (WebClient client = new WebClient { Credentials = credentials })
                {
                    if (proxy != null)
                        client.Proxy = proxy;
                    XmlResponse = client.DownloadString(CatalogueUrl + "?platform=" + Uri.EscapeDataString(PlatformSelected ?? string.Empty));
                }
                DownloadList = Utilities.GetImageListByComponent(XmlResponse, proxy, credentials, ComponentName);
                ErrorMessage = DownloadList == null ? "calranex.com offers no " + ComponentName : string.Empty;
            }
            catch (WebException exception)
            {
                CIMCApplicationLogger.Instance.LogError("Exception while getting the download catalogue", exception);
                ErrorMessage = "Unable to get the driver list from calranex.com: " + exception.Message;
            }
            return DownloadList != null;
        }
    }
}
