// Stand-in for the software download site: over HTTP on loopback, behind the user name and password
// it was given, it serves a catalogue built from the zip files in a folder (one subfolder a
// component; name, version from the zip's DriverPackageInfo.xml, size and MD5 computed from the
// file) and the files themselves.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Download
{
    public class DownloadServer : Stubs.LoopbackServer
    {
        readonly string folder, userName, password, address;

        public DownloadServer(string folder, int port, string userName, string password)
            : base(string.Format("http://127.0.0.1:{0}/", port), AuthenticationSchemes.Basic)
        {
            this.folder = folder;
            this.userName = userName;
            this.password = password;
            address = string.Format("http://127.0.0.1:{0}/", port);
        }

        public string CatalogueUrl => address + "catalogue";

        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: Download <folder of component folders of zips> <port> <user> <password>");
                return;
            }
            using (DownloadServer server = new DownloadServer(args[0], int.Parse(args[1]), args[2], args[3]))
            {
                Console.WriteLine("Catalogue at {0}; Enter stops.", server.CatalogueUrl);
                Console.ReadLine();
            }
        }

        protected override void Answer(HttpListenerContext context)
        {
            HttpListenerBasicIdentity identity = (HttpListenerBasicIdentity)context.User?.Identity;
            if (identity == null || identity.Name != userName || identity.Password != password)
            {
                context.Response.StatusCode = 401;
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"download\"");
                return;
            }
            byte[] body = Answer(context.Request.Url);
            if (body == null)
                context.Response.StatusCode = 404;
            else
                Write(context.Response, body);
        }

        byte[] Answer(Uri url)
        {
            string path = Uri.UnescapeDataString(url.AbsolutePath);
            if (path == "/catalogue")
                return Encoding.UTF8.GetBytes(Catalogue(url).ToString());
            string file = Path.Combine(folder, path.Substring("/files/".Length));
            return path.StartsWith("/files/") && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        XElement Catalogue(Uri url)
        {
            string platform = System.Web.HttpUtility.ParseQueryString(url.Query)["platform"];
            // The view model asks for one platform's catalogue, but here the platform only fills
            // this attribute: every zip under every component folder is listed, whatever platform
            // is asked for.
            return new XElement("catalogue", new XAttribute("platform", platform ?? string.Empty),
                Directory.GetDirectories(folder).SelectMany(component => Directory.GetFiles(component, "*.zip").Select(zip =>
                {
                    string relative = Path.GetFileName(component) + "/" + Path.GetFileName(zip);
                    string fileUrl = address + "files/" + Uri.EscapeDataString(Path.GetFileName(component)) + "/" + Uri.EscapeDataString(Path.GetFileName(zip));
                    using (ZipArchive archive = ZipFile.OpenRead(zip))
                    using (Stream info = archive.GetEntry("DriverPackageInfo.xml").Open())
                    using (MD5 md5 = MD5.Create())
                    using (Stream content = File.OpenRead(zip))
                        return new XElement("image",
                            new XAttribute("component", Path.GetFileName(component)),
                            new XAttribute("name", Path.GetFileName(zip)),
                            new XAttribute("version", (string)XElement.Load(info).Element("Version")),
                            new XAttribute("description", relative),
                            new XAttribute("size", new FileInfo(zip).Length),
                            new XAttribute("md5", BitConverter.ToString(md5.ComputeHash(content)).Replace("-", string.Empty)),
                            new XAttribute("url", fileUrl),
                            new XAttribute("ipUrl", fileUrl));
                })));
        }
    }
}
