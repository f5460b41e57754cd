/*
 * Drives the CIMC property page and its ModifyCredentials dialog against the site read from
 * site.xml. Each test looks a device up by ResourceId, builds the page from SmsPageData holding
 * the connection and that device, then shows it and reads or sets its controls by their designer
 * names through Forms. The credential tests read the stored record back through ConfigMgrWrapper.
 * The last test checks Utilities.Encrypt and Decrypt under the site code CAL, which the stored
 * password relies on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Calranex.Integration.CIMCInformationPage;
using Calranex.Integration.Common;
using Calranex.Integration.ConfigurationManager;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Xunit;

namespace Calranex.Tests
{
    public class CIMCPropertyPageTests
    {
        /// <summary>
        /// ResourceIds of two devices in site.xml: the first has a CIMC record the page shows, the
        /// second has none, so the page hides its grid and credential controls.
        /// </summary>
        const string WithRecord = "16777220", WithoutRecord = "16777221";
        readonly WqlConnectionManager connection = new WqlConnectionManager();

        public CIMCPropertyPageTests()
        {
            // xUnit builds a new instance for each test, so each test opens its own connection to
            // site.xml here.
            connection.Connect("site.xml");
        }

        CIMCPropertyPage OpenPage(string resourceId)
        {
            // Single throws when the ResourceId matches no device or more than one, so a wrong id
            // fails here instead of giving the page a null PropertyManager.
            IResultObject device = connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_R_System").Cast<IResultObject>()
                .Single(d => d["ResourceId"].StringValue == resourceId);
            // The page gets the same two SmsPageData fields the console host fills: the connection
            // and the selected device.
            return new CIMCPropertyPage(new SmsPageData { ConnectionManager = connection, PropertyManager = device });
        }

        [Fact]
        public void ShowsTheRecordOfADeviceAndHidesTheGridWithoutOne()
        {
            CIMCPropertyPage page = OpenPage(WithRecord);
            using (Forms.Show(page))
            {
                DataGridView grid = Forms.Find<DataGridView>(page, "dgViewPropertValue");
                // Column 0 holds the label and column 1 the value; ToDictionary throws on a
                // repeated label, so each label must appear once.
                Dictionary<string, string> rows = grid.Rows.Cast<DataGridViewRow>().ToDictionary(r => (string)r.Cells[0].Value, r => (string)r.Cells[1].Value);
                // The keys are compared as a sequence, so both the set and the order of the eight
                // labels are checked.
                Assert.Equal(new[] { "Resource ID", "Serial Number", "IP Address", "IP Subnet", "MAC Address", "Description", "Model", "Username" }, rows.Keys);
                Assert.Equal("127.0.0.11", rows["IP Address"]);
                Assert.Equal("admin", rows["Username"]);
                // The heading ends with the device's serial number after a colon.
                Assert.EndsWith(": FCH1234V0AB", Forms.Find<Label>(page, "label1").Text);
                Assert.True(grid.Visible);
            }

            // A device without a record keeps the grid and the Modify Credentials group hidden,
            // and the heading says the information is unavailable.
            page = OpenPage(WithoutRecord);
            using (Forms.Show(page))
            {
                Assert.False(Forms.Find<DataGridView>(page, "dgViewPropertValue").Visible);
                Assert.False(Forms.Find<GroupBox>(page, "GrpBoxModCredentials").Visible);
                Assert.Equal("Calranex Integrated Management Controller Information unavailable", Forms.Find<Label>(page, "label1").Text);
            }
        }

        /// <summary>Enters the current credentials, clicks Modify Credentials and answers the windows it opens.</summary>
        List<Form> ModifyCredentials(CIMCPropertyPage page, Form host, string password, System.Action<ModifyCredentials> fill)
        {
            // Collects every window the click opens, in order, so callers can count them and check
            // their types.
            List<Form> opened = new List<Form>();
            Forms.Find<CheckBox>(page, "ChkBoxModCredentials").Checked = true;
            Forms.Find<TextBox>(page, "TxtBoxUsername").Text = "admin";
            Forms.Find<TextBox>(page, "TxtBoxPassword").Text = password;
            // Ticking the check box and entering the current user name and password come first,
            // because the click checks them. Each window reported while the click runs is
            // recorded. The ModifyCredentials dialog goes to fill, which closes it through OK. Any
            // other window is closed at once so the click can return.
            Forms.WhileModal(host, () => Forms.Find<Button>(page, "ModifyCredentials").PerformClick(), window =>
            {
                opened.Add(window);
                if (window is ModifyCredentials dialog)
                    fill(dialog);
                else
                    window.Close();
            });
            return opened;
        }

        /// <summary>
        /// Sets all four fields, then clicks OK. The dialog's DialogResult then shows whether it
        /// accepted them: None means it refused and stayed open.
        /// </summary>
        static void Fill(ModifyCredentials dialog, string user, string password, bool secure, string port)
        {
            Forms.Find<TextBox>(dialog, "txtNewUsername").Text = user;
            Forms.Find<TextBox>(dialog, "txtNewPassword").Text = password;
            Forms.Find<CheckBox>(dialog, "chkSecure").Checked = secure;
            Forms.Find<TextBox>(dialog, "txtPort").Text = port;
            Forms.Find<Button>(dialog, "btnOK").PerformClick();
        }

        [Fact]
        public void ModifiesTheCredentialsOnlyAfterTheCurrentOnesMatch()
        {
            CIMCPropertyPage page = OpenPage(WithRecord);
            using (Form host = Forms.Show(page))
            {
                // With the wrong current password exactly one window opens and it is not the
                // dialog, because fill would fail the test. The stored user name stays admin.
                List<Form> opened = ModifyCredentials(page, host, "wrong", dialog => Assert.Fail("the dialog opened"));
                Assert.Single(opened);
                Assert.Equal("admin", new ConfigMgrWrapper(connection).GetCIMCPropertyList(WithRecord)["UserName"]);

                // The current password "password" matches the record, so the one window opened is
                // the dialog, filled with a new user, password, secure flag and port 8443.
                opened = ModifyCredentials(page, host, "password", dialog => Fill(dialog, "root", "n3w-secret", true, "8443"));
                Assert.IsType<ModifyCredentials>(Assert.Single(opened));
            }

            // Read after the host form is disposed, from a fresh ConfigMgrWrapper, so this checks
            // what was stored and not what the page holds.
            Dictionary<string, string> record = new ConfigMgrWrapper(connection).GetCIMCPropertyList(WithRecord);
            Assert.Equal("root", record["UserName"]);
            // The password is stored encrypted: it differs from the text entered but decrypts
            // under the site code CAL.
            Assert.NotEqual("n3w-secret", record["Password"]);
            Assert.Equal("n3w-secret", Utilities.Decrypt(record["Password"], "CAL"));
            // The secure flag and the port are stored as text.
            Assert.Equal("True", record["IsSecure"]);
            Assert.Equal("8443", record["Port"]);
        }

        /// <summary>
        /// Each row has exactly one bad field: a user name of only a space, an empty password, port
        /// 65536 above the 16-bit range, or an empty port.
        /// </summary>
        [Theory]
        [InlineData(" ", "secret", "80")]
        [InlineData("root", "", "80")]
        [InlineData("root", "secret", "65536")]
        [InlineData("root", "secret", "")]
        public void TheCredentialsDialogRefusesWhatTheImportWizardRefuses(string user, string password, string port)
        {
            // Shown without blocking, so the test can click its buttons and the dialog stays open
            // between the refused fill and the accepted one.
            using (ModifyCredentials dialog = new ModifyCredentials())
            {
                dialog.Show();
                Fill(dialog, user, password, false, port);
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                // After a refusal the same dialog accepts valid values, and the zero-padded port
                // 0080 passes.
                Fill(dialog, "root", "secret", false, "0080");
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
        }

        [Fact]
        public void APasswordDecryptsOnlyUnderItsSiteCode()
        {
            // Encrypt and Decrypt under the same site code give back the original text.
            string stored = Utilities.Encrypt("password", "CAL");
            Assert.Equal("password", Utilities.Decrypt(stored, "CAL"));
            // A different site code does not give back the original.
            Assert.NotEqual("password", Utilities.Decrypt(stored, "XYZ"));
            // Text that was never encrypted decrypts to an empty string rather than throwing.
            Assert.Equal(string.Empty, Utilities.Decrypt("not encrypted", "CAL"));
        }
    }
}
