using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Calranex.Integration.Types;

namespace Calranex.Integration.XMLAPIUtils
{
    /// <summary>
    /// A logged-in session with a management controller's XML API: each request is an XML element
    /// posted to the controller, over HTTPS when the credentials say so.
    /// </summary>
    public sealed class XmlApiSession : IDisposable
    {
        readonly string address;
        string cookie;

        /// <summary>Logs in; a refused login or an unreachable controller throws XmlApiException.</summary>
        public XmlApiSession(string ipAddress, CIMCCredentials credentials)
        {
            address = string.Format("{0}://{1}:{2}", credentials.IsSecure ? "https" : "http", ipAddress, credentials.Port);
            XElement answer = Send(new XElement("aaaLogin", new XAttribute("inName", credentials.UserName ?? string.Empty),
                new XAttribute("inPassword", credentials.Password ?? string.Empty)));
            cookie = (string)answer.Attribute("outCookie");
        }

        /// <summary>The controller's objects of one class.</summary>
        public IEnumerable<XElement> ResolveClass(string classId)
        {
            XElement answer = Send(new XElement("configResolveClass", new XAttribute("cookie", cookie),
                new XAttribute("inHierarchical", "false"), new XAttribute("classId", classId)));
            XElement configs = answer.Element("outConfigs");
            return configs == null ? Enumerable.Empty<XElement>() : configs.Elements(classId);
        }

        /// <summary>Downloads a file the controller serves to this session.</summary>
        public byte[] Download(string path)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Cookie] = "sessionCookie=" + cookie;
                return Call(() => client.DownloadData(address + path));
            }
        }

        XElement Send(XElement request)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml";
                byte[] reply = Call(() => client.UploadData(address + "/nuova", Encoding.UTF8.GetBytes(request.ToString(SaveOptions.DisableFormatting))));
                XElement answer = XElement.Load(new MemoryStream(reply));
                if (answer.Attribute("errorCode") != null)
                    throw new XmlApiException((string)answer.Attribute("errorDescr") ?? "The Calranex IMC refused the request");
                return answer;
            }
        }

        static byte[] Call(Func<byte[]> request)
        {
            try
            {
                return request();
            }
            catch (WebException exception)
            {
                throw new XmlApiException("Unable to connect to the Calranex IMC: " + exception.Message);
            }
        }

        public void Dispose()
        {
            if (cookie == null)
                return;
            try
            {
                Send(new XElement("aaaLogout", new XAttribute("cookie", cookie), new XAttribute("inCookie", cookie)));
            }
            catch (XmlApiException)
            {
                // The session ends on the controller by itself when the logout is lost.
            }
            cookie = null;
        }
    }

    public static class XMLAPIUtils
    {
        /// <summary>
        /// Logs in to the server's controller, gets its KVM console launch file and opens it with
        /// Java Web Start of the registered Java runtime. Returns the error, or empty.
        /// </summary>
        public static string LaunchKVMConsole(string serialNumber, string ipAddress, CIMCCredentials credentials, bool is64BitJre)
        {
            string javaWebStart = Common.Utilities.GetJavaWebStartPath(is64BitJre);
            if (javaWebStart == null)
                return "No Java runtime with Java Web Start is installed";
            try
            {
                string launchFile = Path.Combine(Path.GetTempPath(), serialNumber + "-kvm.jnlp");
                using (XmlApiSession session = new XmlApiSession(ipAddress, credentials))
                    File.WriteAllBytes(launchFile, session.Download("/kvm.jnlp"));
                Process.Start(new ProcessStartInfo(javaWebStart, "\"" + launchFile + "\"") { UseShellExecute = false });
                return string.Empty;
            }
            catch (Exception exception)
            {
                Common.CIMCApplicationLogger.Instance.LogError("Exception while launching the KVM console of " + serialNumber, exception);
                return string.Format("Unable to launch the KVM console of {0}: {1}", serialNumber, exception.Message);
            }
        }
    }

    public class XmlApiException : Exception
    {
        public XmlApiException(string message) : base(message)
        {
        }
    }
}
