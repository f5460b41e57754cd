/*
 * Exercises the server import wizard: the input page turns one of four address sources plus
 * credentials into a map from address to credentials, the authentication pass checks each
 * controller and fills a status table, the import pass writes chosen servers into the site, and
 * the address and port rules sit underneath. The Input and Next helpers reproduce the order in
 * which the page touches the input view model, because its defaults and error messages depend on
 * which properties were read before IsValidToMoveNext. The authentication and import tests start
 * the view models' worker pools and then wait, at most 30 seconds, on a completion event or a
 * progress string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Calranex.Integration.Common;
using Calranex.Integration.ConfigurationManager;
using Calranex.Integration.ImportServers.ViewModel;
using Calranex.Integration.Types;
using Cimc;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Xunit;

namespace Calranex.Tests
{
    public class ImportServersTests
    {
        /// <summary>
        /// Expected both from the Port indexer and from ErrorMessage when a port outside 1 to 65535
        /// or a non-number is refused.
        /// </summary>
        const string PortRangeError = "Entered port is out of range (Port range: 1 - 65535)";

        /// <summary>Validates the page's fields as its bindings do, the edited one last, then asks to move on.</summary>
        static bool Next(ImportServersInputViewModel input, string edited = "Port")
        {
            foreach (string field in new[] { "IPCombination", "FromAddress", "ToAddress", "FileName", "NetworkAddress", "SubnetMask", "UserName", "Password", "Port", edited })
                _ = input[field];
            // The tests pass ErrorMessage as the failure text, so a refusal shows why.
            return input.IsValidToMoveNext();
        }

        static ImportServersInputViewModel Input(Action<ImportServersInputViewModel> source)
        {
            // Every case shares these credentials, and the success test expects them back
            // unchanged on each address.
            ImportServersInputViewModel input = new ImportServersInputViewModel { UserName = "admin", Password = "password" };
            // Cleared so that only the source the lambda sets is selected.
            input.IsSourceIPCombination = false;
            _ = input.IsSecure; // the view reads it when it loads, which fills in the default port
            // Runs after the defaults, so a lambda can still override Port or Password to build a
            // refused case.
            source(input);
            return input;
        }

        [Fact]
        public void EachAddressSourceGivesItsAddressesWithTheCredentials()
        {
            string csv = Path.GetTempFileName();
            // The first line holds two single addresses and the second a range, so the CSV source
            // must handle both forms.
            File.WriteAllText(csv, "127.0.0.9,127.0.0.10\n127.0.0.12-127.0.0.13\n");
            var sources = new Dictionary<Action<ImportServersInputViewModel>, string[]>
            {
                { i => { i.IsSourceIPCombination = true; i.IPCombination = "127.0.0.1, 127.0.0.5-127.0.0.7"; }, new[] { "127.0.0.1", "127.0.0.5", "127.0.0.6", "127.0.0.7" } },
                { i => { i.IsSourceIPRange = true; i.FromAddress = "127.0.0.010"; i.ToAddress = "127.0.0.12"; }, new[] { "127.0.0.10", "127.0.0.11", "127.0.0.12" } },
                { i => { i.IsSourceCSVFile = true; i.FileName = csv; }, new[] { "127.0.0.9", "127.0.0.10", "127.0.0.12", "127.0.0.13" } },
                { i => { i.IsSourceSubnetMask = true; i.NetworkAddress = "127.0.0.0"; i.SubnetMask = "30 (255.255.255.252)"; }, new[] { "127.0.0.1", "127.0.0.2" } },
            };
            foreach (var source in sources)
            {
                ImportServersInputViewModel input = Input(source.Key);
                Assert.True(Next(input), input.ErrorMessage);
                // Assert.Equal compares sequences, so the order of the keys matters as well as
                // their set.
                Assert.Equal(source.Value, input.IPAddressList.Keys);
                CIMCCredentials credentials = Assert.IsType<CIMCCredentials>(input.IPAddressList.Values.First());
                // With IsSecure false, the default port read at load is "80", and it is carried as
                // a string.
                Assert.Equal(new object[] { "admin", "password", false, "80" }, new object[] { credentials.UserName, credentials.Password, credentials.IsSecure, credentials.Port });
            }
            File.Delete(csv);

            // Port 70000 is above 65535, so the check fails even though the address is valid.
            ImportServersInputViewModel refused = Input(i => { i.IsSourceIPCombination = true; i.IPCombination = "127.0.0.1"; i.Port = "70000"; });
            Assert.False(Next(refused));
            Assert.Equal(PortRangeError, refused.ErrorMessage);
            refused = Input(i => { i.IsSourceIPCombination = true; i.IPCombination = "127.0.0.300"; });
            // The last octet 300 is above 255. The combination field is the one edited, so its
            // message is the one reported.
            Assert.False(Next(refused, "IPCombination"));
            Assert.Equal("127.0.0.300 is not a valid IP Address or IP Address range", refused.ErrorMessage);
            // FromAddress is set twice, a valid value and then an invalid one, as a user editing
            // the field would.
            refused = Input(i => { i.IsSourceIPRange = true; i.FromAddress = "127.0.0.1"; i.FromAddress = "127.0.0.x"; i.ToAddress = "127.0.0.12"; });
            Assert.False(Next(refused, "FromAddress"));
            Assert.Equal("Enter a valid IP Address", refused.ErrorMessage);
            // A network address with no subnet mask chosen.
            refused = Input(i => { i.IsSourceSubnetMask = true; i.NetworkAddress = "127.0.0.0"; });
            Assert.False(Next(refused));
            Assert.Equal("Select a value for Subnet Mask", refused.ErrorMessage);
            // The page asks the password's check when it loads, so an untouched password is refused.
            refused = Input(i => { i.IsSourceIPCombination = true; i.IPCombination = "127.0.0.1"; i.Password = null; });
            Assert.False(Next(refused));
            Assert.Equal("Please enter a valid CIMC Password", refused.ErrorMessage);
        }

        /// <summary>
        /// Server details given to each CimcServer. The authentication test expects serial, model,
        /// mask and hostMac back, with hostMac, not mac, as the host MAC address.
        /// </summary>
        static readonly Dictionary<string, string> serverData = new Dictionary<string, string>
        {
            { "serial", "FCH1911V1XY" }, { "model", "UCSC-C220-M4S" }, { "description", "Calranex rack server" },
            { "uuid", "1B2C3D4E-0000-1111-2222-333344445555" }, { "mask", "255.0.0.0" }, { "mac", "00:25:B5:00:00:21" }, { "hostMac", "00:25:B5:AA:00:01" }
        };

        [Fact]
        public void AuthenticatesEachControllerAndCollectsThoseThatPass()
        {
            // Both controllers share port 18021 but are built with different passwords, so the
            // shared credentials should pass the first and fail the second.
            using (new CimcServer("127.0.0.21", 18021, "admin", "password", serverData))
            using (new CimcServer("127.0.0.22", 18021, "admin", "other", serverData))
            {
                AuthenticationProgressViewModel authentication = new AuthenticationProgressViewModel();
                CIMCCredentials credentials = new CIMCCredentials("admin", "password", false, "18021");
                Dictionary<string, object> addresses = new Dictionary<string, object> { { "127.0.0.21", credentials }, { "127.0.0.22", credentials } };
                foreach (string address in addresses.Keys)
                {
                    // Rows exist before the pool starts, since results go to the row found by
                    // IPAddress, which Rows.Find later uses as the key.
                    DataRow row = authentication.ServerInformationTable.NewRow();
                    row["IPAddress"] = address;
                    row["Status"] = AuthenticationStatus.Running;
                    row["Tag"] = Utilities.retIpTag(address);
                    authentication.ServerInformationTable.Rows.Add(row);
                }
                using (ManualResetEvent complete = new ManualResetEvent(false))
                {
                    // Subscribed before the pool starts so that a fast completion is not missed.
                    authentication.AuthComplete += () => complete.Set();
                    authentication.CreateAuthThreadPool(addresses);
                    // WaitOne returns false on timeout, which fails the test instead of hanging
                    // it.
                    Assert.True(complete.WaitOne(TimeSpan.FromSeconds(30)));
                }

                DataRow passed = authentication.ServerInformationTable.Rows.Find("127.0.0.21");
                DataRow failed = authentication.ServerInformationTable.Rows.Find("127.0.0.22");
                Assert.Equal(AuthenticationStatus.Success.ToString(), passed["Status"].ToString());
                Assert.Equal(AuthenticationStatus.Failed.ToString(), failed["Status"].ToString());
                // Message reported for the controller that refused the password.
                Assert.Equal("Authorization required", failed["StatusMessage"]);
                Assert.Equal("Complete", authentication.AuthenticationProgress);
                Assert.True(authentication.IsValidToMoveNext());
                // Only the controller that passed is collected, so exactly one entry is expected.
                CalranexUCSServerInformation server = Assert.Single(authentication.ServerInformationDictionary.Values);
                Assert.Equal(new[] { "FCH1911V1XY", "UCSC-C220-M4S", "127.0.0.21", "255.0.0.0", "00:25:B5:AA:00:01" },
                    new[] { server.SerialTag, server.Model, server.CIMCInformation.IPAddress, server.CIMCInformation.SubnetMask, server.HostMACAddress });
            }
        }

        [Fact]
        public void AControllerThatCannotBeReachedFailsItsRow()
        {
            AuthenticationProgressViewModel authentication = new AuthenticationProgressViewModel();
            DataRow row = authentication.ServerInformationTable.NewRow();
            row["IPAddress"] = "127.0.0.23";
            authentication.ServerInformationTable.Rows.Add(row);
            using (ManualResetEvent complete = new ManualResetEvent(false))
            {
                authentication.AuthComplete += () => complete.Set();
                authentication.CreateAuthThreadPool(new Dictionary<string, object> { { "127.0.0.23", new CIMCCredentials("admin", "password", false, "18023") } });
                Assert.True(complete.WaitOne(TimeSpan.FromSeconds(30)));
            }
            Assert.Equal(AuthenticationStatus.Failed.ToString(), row["Status"].ToString());
            // Only the start is checked, because the rest of the message carries the connection
            // failure.
            Assert.StartsWith("Unable to connect to the Calranex IMC", (string)row["StatusMessage"]);
            // With no row passing, the wizard must not move on.
            Assert.False(authentication.IsValidToMoveNext());
        }

        [Fact]
        public void ASecondPassWithNothingNewToCheckTurnsBackAndNextOn()
        {
            // The wizard's constructor names its WPF views, which Mono lacks; its authentication pass does not.
            ImportServersViewModel wizard = (ImportServersViewModel)FormatterServices.GetUninitializedObject(typeof(ImportServersViewModel));
            // The private overload is picked by its exact parameter types; GetMethod returns null
            // if the signature changes, and Invoke then throws.
            MethodInfo authenticate = typeof(ImportServersViewModel).GetMethod("CreateServerInformationView", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(Dictionary<string, object>), typeof(AuthenticationProgressViewModel) }, null);
            AuthenticationProgressViewModel authentication = new AuthenticationProgressViewModel();
            Dictionary<string, object> addresses = new Dictionary<string, object> { { "127.0.0.24", new CIMCCredentials("admin", "password", false, "18024") } };
            // Two passes over the same addresses with the same view model. The second has nothing
            // new to check and must still turn both buttons back on.
            for (int pass = 0; pass < 2; pass++)
            {
                // As Next does on entering the authentication page.
                wizard.EnableBackButton = wizard.EnableNextButton = false;
                authenticate.Invoke(wizard, new object[] { addresses, authentication });
                // SpinUntil returns false at the timeout, so a pass that never re-enables the
                // buttons fails here.
                Assert.True(SpinWait.SpinUntil(() => wizard.EnableBackButton && wizard.EnableNextButton, TimeSpan.FromSeconds(30)));
            }
            Assert.Equal("Complete", authentication.AuthenticationProgress);
            Assert.Equal(AuthenticationStatus.Failed.ToString(), authentication.ServerInformationTable.Rows.Find("127.0.0.24")["Status"].ToString());
        }

        [Fact]
        public void ImportsTheChosenServersIntoTheSite()
        {
            WqlConnectionManager connection = new WqlConnectionManager();
            // Credentials are secure on port 443, so the stored record should show IsSecure as
            // "True".
            CalranexUCSServerInformation server = new CalranexUCSServerInformation
            {
                SerialTag = "FCH1911V1XY", Model = "UCSC-C220-M4S", Description = "Calranex rack server",
                HostUUID = "1B2C3D4E-0000-1111-2222-333344445555", HostMACAddress = "00:25:B5:AA:00:01",
                CIMCInformation = new CIMCInformation { IPAddress = "127.0.0.21", SubnetMask = "255.0.0.0", MACAddress = "00:25:B5:00:00:21" },
                Credentials = new CIMCCredentials("admin", "password", true, "443")
            };
            ImportProgressViewModel import = new ImportProgressViewModel();
            DataRow row = import.ServerInformationTable.NewRow();
            // The import table's rows are keyed by serial number, and the pool writes each
            // server's status back to the matching row.
            row["SerialNumber"] = server.SerialTag;
            import.ServerInformationTable.Rows.Add(row);

            import.CreateImportServerThreadPool(new List<CalranexUCSServerInformation> { server }, connection);
            // Import completion is seen only through the ImportProgress string, so it is polled.
            Assert.True(SpinWait.SpinUntil(() => import.ImportProgress == "Complete", TimeSpan.FromSeconds(30)));

            Assert.Equal(AuthenticationStatus.Success.ToString(), row["Status"].ToString());
            // Exactly one system is expected in the site after importing one server, named by its
            // serial.
            IResultObject device = Assert.Single(connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_R_System").Cast<IResultObject>());
            Assert.Equal("FCH1911V1XY", device["Name"].StringValue);
            Dictionary<string, string> record = new ConfigMgrWrapper(connection).GetCIMCPropertyList(device["ResourceId"].StringValue);
            Assert.Equal("127.0.0.21", record["IPAddress"]);
            Assert.Equal("True", record["IsSecure"]);
            // The stored password is encrypted; decrypting it with the same key string gives back
            // the plain text.
            Assert.Equal("password", Utilities.Decrypt(record["Password"], "CAL"));
        }

        [Fact]
        public void AddressRulesKeepRangesInOrderAndSubnetsToTheirHosts()
        {
            // A range whose end comes before its start gives null rather than an empty list.
            Assert.Null(Utilities.GenerateAddressListFromRange("127.0.0.9", "127.0.0.8"));
            Assert.Equal("To IP Address must not be less than From IP Address", Utilities.ValidateToAddress("127.0.0.8", "127.0.0.9"));
            Assert.Equal(string.Empty, Utilities.ValidateToAddress("127.0.1.0", "127.0.0.255"));
            Assert.Equal(2, Utilities.GenerateAddressListFromRange("127.0.0.255", "127.0.1.0").Count);

            string error;
            // A /24 spans 256 addresses; leaving out the network and broadcast addresses gives 254
            // hosts.
            Assert.Equal(254, Utilities.ValidateSubnetMaskCombination("127.0.3.0", "255.255.255.0", out error).Count);
            Assert.Equal(new[] { "127.0.3.129", "127.0.3.130" }, Utilities.ValidateSubnetMaskCombination("127.0.3.128", "255.255.255.252", out error).Keys);
            // A /29 network starts on a multiple of 8, so .4 is not a network address and the
            // result is null with an error.
            Assert.Null(Utilities.ValidateSubnetMaskCombination("127.0.3.4", "255.255.255.248", out error));
            Assert.Equal("127.0.3.4 is not the network address of the subnet 255.255.255.248", error);

            // A missing file gives null with an error instead of throwing.
            Assert.Null(Utilities.ValidateCSVFileInPut(Path.Combine(Path.GetTempPath(), "missing.csv"), out error));
            Assert.Equal("Select an existing CSV file", error);
            string csv = Path.GetTempFileName();
            File.WriteAllText(csv, "127.0.0.1,127.0.0.x\n");
            // One bad entry refuses the whole file.
            Assert.Null(Utilities.ValidateCSVFileInPut(csv, out error));
            Assert.Equal("127.0.0.x is not a valid IP Address or IP Address range", error);
            File.WriteAllText(csv, "\n");
            // A file with only a line break holds no address.
            Assert.Null(Utilities.ValidateCSVFileInPut(csv, out error));
            Assert.Equal("The CSV file holds no IP Address", error);
            File.Delete(csv);

            Assert.True(Utilities.retIpTag("127.0.0.10") > Utilities.retIpTag("127.0.0.9"));
        }

        [Fact]
        public void PortsRunFromOneTo65535AndTheSecureFlagPicksTheDefault()
        {
            ImportServersInputViewModel input = new ImportServersInputViewModel();
            // An empty value means accepted. "0080" passes with its leading zeros. "8O" has a
            // letter O, and a blank is refused the same way as 0 and 65536.
            foreach (var port in new Dictionary<string, string> { { "1", "" }, { "0080", "" }, { "65535", "" }, { "0", PortRangeError }, { "65536", PortRangeError }, { "8O", PortRangeError }, { " ", PortRangeError } })
            {
                input.Port = port.Key;
                Assert.Equal(port.Value, input["Port"]);
            }
            // Switching IsSecure rewrites Port to that mode's default, replacing any port typed
            // before.
            input.IsSecure = true;
            Assert.Equal("443", input.Port);
            input.IsSecure = false;
            Assert.Equal("80", input.Port);
        }
    }
}
