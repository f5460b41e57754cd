// Stand-in for a rack server's management controller: answers the XML API requests the extensions
// send (login, class queries, logout, the KVM console's launch file) over HTTP on the loopback address and port it is given,
// checks the user name and password it was given and answers from the server data it was given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Cimc
{
    public class CimcServer : Stubs.LoopbackServer
    {
        readonly string ipAddress, userName, password;
        readonly Dictionary<string, string> server;
        readonly HashSet<string> sessions = new HashSet<string>();

        /// <param name="server">serial, model, description, uuid, mask, mac (the controller's), hostMac</param>
        public CimcServer(string ipAddress, int port, string userName, string password, Dictionary<string, string> server)
            : base(string.Format("http://{0}:{1}/", ipAddress, port), AuthenticationSchemes.Anonymous)
        {
            this.ipAddress = ipAddress;
            this.userName = userName;
            this.password = password;
            this.server = server;
        }

        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: Cimc <ip> <port> <user> <password> [serial=.. model=.. description=.. uuid=.. mask=.. mac=.. hostMac=..]");
                return;
            }
            Dictionary<string, string> data = args.Skip(4).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            using (new CimcServer(args[0], int.Parse(args[1]), args[2], args[3], data))
            {
                Console.WriteLine("Listening on {0}:{1}; Enter stops.", args[0], args[1]);
                Console.ReadLine();
            }
        }

        string Data(string key) => server.TryGetValue(key, out string value) ? value : string.Empty;

        protected override void Answer(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath == "/kvm.jnlp")
            {
                lock (sessions)
                    if (!sessions.Contains(context.Request.Cookies["sessionCookie"]?.Value ?? string.Empty))
                    {
                        context.Response.StatusCode = 403;
                        return;
                    }
                Write(context.Response, Encoding.UTF8.GetBytes(KvmLaunchFile().ToString()));
                return;
            }
            Write(context.Response, Encoding.UTF8.GetBytes(Answer(context.Request).ToString(SaveOptions.DisableFormatting)));
        }

        /// <summary>The Java Web Start file that opens this server's KVM console.</summary>
        XElement KvmLaunchFile()
        {
            return new XElement("jnlp", new XAttribute("spec", "1.0+"), new XAttribute("codebase", "http://" + ipAddress + "/"),
                new XElement("information", new XElement("title", "KVM Console " + Data("serial"))),
                new XElement("application-desc", new XAttribute("main-class", "KvmViewer"), new XElement("argument", ipAddress)));
        }

        XElement Answer(HttpListenerRequest request)
        {
            XElement call = XElement.Load(new StreamReader(request.InputStream));
            string cookie = (string)call.Attribute("cookie");
            // Any path but /kvm.jnlp is read as an XML API call here, whereas the controller takes
            // these calls at /nuova. Sessions here never expire and aaaRefresh is answered as an
            // unknown method, while the controller accepts aaaRefresh and ends a session that is
            // not refreshed within its refresh period.
            switch (call.Name.LocalName)
            {
                case "aaaLogin":
                    if ((string)call.Attribute("inName") != userName || (string)call.Attribute("inPassword") != password)
                        return Error(call, "551", "Authorization required");
                    string session = Guid.NewGuid().ToString("N");
                    lock (sessions)
                        sessions.Add(session);
                    return new XElement("aaaLogin", new XAttribute("cookie", ""), new XAttribute("response", "yes"),
                        new XAttribute("outCookie", session), new XAttribute("outRefreshPeriod", "600"));
                case "aaaLogout":
                    lock (sessions)
                        sessions.Remove((string)call.Attribute("inCookie"));
                    return new XElement("aaaLogout", new XAttribute("cookie", ""), new XAttribute("response", "yes"), new XAttribute("outStatus", "success"));
                case "configResolveClass":
                    lock (sessions)
                        if (!sessions.Contains(cookie))
                            return Error(call, "552", "Authorization required");
                    return new XElement("configResolveClass", new XAttribute("cookie", cookie), new XAttribute("response", "yes"),
                        new XElement("outConfigs", Objects((string)call.Attribute("classId"))));
                default:
                    return Error(call, "100", "Unknown method");
            }
        }

        IEnumerable<XElement> Objects(string classId)
        {
            switch (classId)
            {
                case "computeRackUnit":
                    yield return new XElement(classId, new XAttribute("dn", "sys/rack-unit-1"), new XAttribute("serial", Data("serial")),
                        new XAttribute("model", Data("model")), new XAttribute("description", Data("description")), new XAttribute("uuid", Data("uuid")));
                    break;
                case "mgmtIf":
                    yield return new XElement(classId, new XAttribute("dn", "sys/rack-unit-1/mgmt/if-1"), new XAttribute("extIp", ipAddress),
                        new XAttribute("extMask", Data("mask")), new XAttribute("mac", Data("mac")));
                    break;
                case "adaptorHostEthIf":
                    yield return new XElement(classId, new XAttribute("dn", "sys/rack-unit-1/adaptor-1/host-eth-eth0"), new XAttribute("name", "eth0"),
                        new XAttribute("mac", Data("hostMac")));
                    break;
            }
        }

        static XElement Error(XElement call, string code, string description)
        {
            return new XElement(call.Name, new XAttribute("cookie", (string)call.Attribute("cookie") ?? ""), new XAttribute("response", "yes"),
                new XAttribute("errorCode", code), new XAttribute("errorDescr", description));
        }
    }
}
