/*
 * Collects new controller credentials in a modal dialog and hands them to the caller through
 * read-only properties once OK succeeds. OK runs ValidateFields, which checks user name, password
 * and port in that order and marks only the first failure next to its field through the error
 * provider. Cancel closes through the button's DialogResult without any checks. Toggling the
 * secure box rewrites the port, so a port typed before toggling is lost.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Calranex.Integration.CIMCInformationPage
{
    /// <summary>
    /// Asks for the controller's new user name, password, secure flag and port. OK closes the
    /// dialog only when the fields pass the checks the import wizard applies to them.
    /// </summary>
    public class ModifyCredentials : Form
    {
        /// <summary>
        /// Accepts 1 to 65535 with no leading zero. For example, 65535 passes through the last
        /// branch, while 65536 fails because its final digit is outside 3[0-5].
        /// </summary>
        const string PortPattern = "^(([1-9][0-9]{0,3})|([1-5][0-9]{4})|(6([0-4][0-9]{3}|5([0-4][0-9]{2}|5([0-2][0-9]|3[0-5])))))$";

        private IContainer components;
        private Label lblUsername;
        private Label lblPassword;
        private Label lblPort;
        private TextBox txtNewUsername;
        private TextBox txtNewPassword;
        private TextBox txtPort;
        private CheckBox chkSecure;
        private Button btnOK;
        private Button btnCancel;
        private ErrorProvider errorProvider;

        public ModifyCredentials()
        {
            InitializeComponent();
        }

        public string NewUsername
        {
            get { return txtNewUsername.Text; }
        }

        public string NewPassword
        {
            get { return txtNewPassword.Text; }
        }

        public bool IsSecure
        {
            get { return chkSecure.Checked; }
        }

        public string Port
        {
            get { return txtPort.Text; }
        }

        /// <summary>
        /// The first failing field gets its message; an empty result means all fields are valid.
        /// </summary>
        private string ValidateFields(out Control field)
        {
            // Removes marks from an earlier attempt so that only the current failure shows.
            errorProvider.Clear();
            // The out field is set before each check, so on return it names the control whose
            // check failed.
            field = txtNewUsername;
            if (string.IsNullOrWhiteSpace(NewUsername))
                return "Please enter CIMC User name";
            field = txtNewPassword;
            // A whitespace-only password passes this check, unlike a whitespace-only user name.
            if (string.IsNullOrEmpty(NewPassword))
                return "Please enter a valid CIMC Password";
            field = txtPort;
            // Leading zeros are trimmed first, so "080" is checked as "80" and passes. "0" or
            // "000" trims to an empty string, which the pattern rejects.
            if (string.IsNullOrWhiteSpace(Port) || !Regex.IsMatch(Port.TrimStart('0'), PortPattern))
                return "Entered port is out of range (Port range: 1 - 65535)";
            return string.Empty;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Control field;
            string error = ValidateFields(out field);
            if (string.IsNullOrEmpty(error))
            {
                // OK is set before Close so the caller's ShowDialog returns OK. Since btnOK is the
                // AcceptButton, pressing Enter also goes through validation.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                errorProvider.SetError(field, error);
            }
        }

        private void chkSecure_CheckedChanged(object sender, EventArgs e)
        {
            // As in the import wizard, switching the secure flag sets the protocol's default port.
            txtPort.Text = chkSecure.Checked ? "443" : "80";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.lblUsername = new Label();
            this.lblPassword = new Label();
            this.lblPort = new Label();
            this.txtNewUsername = new TextBox();
            this.txtNewPassword = new TextBox();
            this.txtPort = new TextBox();
            this.chkSecure = new CheckBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.errorProvider = new ErrorProvider(this.components);
            this.lblUsername.Location = new Point(12, 15);
            this.lblUsername.Size = new Size(100, 20);
            this.lblUsername.Text = "New Username";
            this.txtNewUsername.Location = new Point(120, 12);
            this.txtNewUsername.Name = "txtNewUsername";
            this.txtNewUsername.Size = new Size(160, 20);
            this.lblPassword.Location = new Point(12, 45);
            this.lblPassword.Size = new Size(100, 20);
            this.lblPassword.Text = "New Password";
            this.txtNewPassword.Location = new Point(120, 42);
            this.txtNewPassword.Name = "txtNewPassword";
            this.txtNewPassword.Size = new Size(160, 20);
            this.txtNewPassword.UseSystemPasswordChar = true;
            this.chkSecure.Location = new Point(120, 72);
            this.chkSecure.Name = "chkSecure";
            this.chkSecure.Size = new Size(160, 20);
            this.chkSecure.Text = "Secure (HTTPS)";
            this.chkSecure.CheckedChanged += new EventHandler(this.chkSecure_CheckedChanged);
            this.lblPort.Location = new Point(12, 105);
            this.lblPort.Size = new Size(100, 20);
            this.lblPort.Text = "Port";
            this.txtPort.Location = new Point(120, 102);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new Size(160, 20);
            this.txtPort.Text = "80";
            this.btnOK.Location = new Point(124, 140);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(205, 140);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(310, 178);
            this.Controls.AddRange(new Control[] { this.lblUsername, this.txtNewUsername, this.lblPassword, this.txtNewPassword,
                this.chkSecure, this.lblPort, this.txtPort, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ModifyCredentials";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Modify Credentials";
        }
    }
}
