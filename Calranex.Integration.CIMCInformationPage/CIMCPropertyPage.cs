/*
 * Shows the stored properties of one controller record in a read-only grid on a Configuration
 * Manager console property page, and lets the user change its credentials once the current ones
 * are confirmed. The constructor builds the controls, and then InitializeGrid loads the record for
 * the selected resource into cimcPropertyList through ConfigMgrWrapper. That shared dictionary is
 * read by the username and password checks and is changed in place by the modify handler, which
 * writes the whole dictionary back. If loading fails or returns null, the grid and the credentials
 * group are hidden and only a message remains.
 */
using Calranex.Integration.Common;
using Calranex.Integration.ConfigurationManager;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calranex.Integration.CIMCInformationPage
{
    public class CIMCPropertyPage : SmsPageControl
    {
        /// <summary>
        /// Taken from the page data's connection manager; it supplies the connected site code and
        /// is passed to ConfigMgrWrapper.
        /// </summary>
        readonly WqlConnectionManager connection;
        /// <summary>
        /// Created in InitializeGrid and reused by ModifyCredentials_Click to write the changed
        /// record back.
        /// </summary>
        ConfigMgrWrapper objCMWrapper;

        private IContainer components;
        private Label label1;
        private PictureBox pictureBox1;
        private DataGridView dgViewPropertValue;
        private GroupBox GrpBoxModCredentials;
        private Button ModifyCredentials;
        private TextBox TxtBoxPassword;
        private TextBox TxtBoxUsername;
        private Label Password;
        private Label Username;
        private Label label2;
        private ErrorProvider errorProvider1;
        private ErrorProvider errorProvider2;
        private CheckBox ChkBoxModCredentials;
        private DataGridViewTextBoxColumn columnName;
        private DataGridViewTextBoxColumn columnValue;

        /// <summary>
        /// Used as the extra argument to Encrypt and Decrypt, so the password is encrypted and
        /// decrypted with the site this console is connected to; returns an empty string when there
        /// is no connection.
        /// </summary>
        string SiteCode
        {
            get
            {
                if(null!=connection)
                    return connection.NamedValueDictionary["ConnectedSiteCode"].ToString();
                return String.Empty;
            }
        }

        /// <summary>
        /// Starts empty and is replaced by the wrapper's result, which may be null; keys are
        /// matched case-sensitively by every reader below.
        /// </summary>
        Dictionary<string, string> cimcPropertyList = new Dictionary<string, string>();

        public CIMCPropertyPage(SmsPageData pageData): base(pageData)
        {
            connection = (WqlConnectionManager)pageData.ConnectionManager;
            InitializeComponent();
            // Must run after InitializeComponent, because it writes to label1, the grid and the
            // group box.
            InitializeGrid();
            
            //Validation of control
            errorProvider1.SetIconAlignment(TxtBoxUsername, ErrorIconAlignment.MiddleRight);
            errorProvider2.SetIconAlignment(TxtBoxPassword, ErrorIconAlignment.MiddleRight);
            // The designer already leaves the box unchecked, so CheckedChanged does not fire here
            // and the text boxes stay disabled from the designer settings.
            ChkBoxModCredentials.Checked = false;
            // The button is enabled by the designer, so this line is what disables it until the
            // box is checked.
            ModifyCredentials.Enabled = ChkBoxModCredentials.Checked;
        }

        private void InitializeGrid()
        {
            try
            {
                Title = Properties.Resources.CalranexIntegratedManagementControllerInforma1;
                //Get the details from configmanager
                objCMWrapper = new ConfigMgrWrapper(connection);
                // Looks up the record by the ResourceId property of the console item this page was
                // opened for.
                cimcPropertyList = objCMWrapper.GetCIMCPropertyList(this.PropertyManager["ResourceId"].StringValue);
                // if PropertyList is Null, show the message stating unable to read the values
                if (null == cimcPropertyList)
                {
                    dgViewPropertValue.Visible = false;
                    GrpBoxModCredentials.Visible = false; 
                    label1.Text = Properties.Resources.CalranexIntegratedManagementControllerInforma;
                    return;
                }
                // Appends the serial number to the designer title, e.g. "...Controller
                // Information: ABC123"; a missing SerialNumber key throws and lands in the catch
                // below, which hides the page content.
                label1.Text += ": " + cimcPropertyList["SerialNumber"];
                string strItemString;
                // else show the values passed from Configmanager, except exclude values Name, IsSecure, Port and Password
                foreach (var v in cimcPropertyList)
                {
                    // Comparisons are case-sensitive, so a key such as "port" would pass this
                    // filter; a row is added only if getItemString also knows the key, and rows
                    // appear in the dictionary's enumeration order.
                    if (0 != string.Compare(v.Key, "Name", false) && 
                        0 != string.Compare(v.Key, "IsSecure", false) && 
                        0 != string.Compare(v.Key, "Port", false) && 
                        0 != string.Compare(v.Key, "Password", false))
                    {
                        strItemString = string.Empty;
                        if (getItemString(v.Key,out strItemString))
                            dgViewPropertValue.Rows.Add(strItemString, v.Value);
                    }
                }
                dgViewPropertValue.AutoSize = false;
            }
            catch (Exception exp)
            {
                // Any failure while reading or filling leaves the page in the same hidden state as
                // a null result.
                CIMCApplicationLogger.Instance.LogError("Excpetion while getting value", exp);
                label1.Text = Properties.Resources.CalranexIntegratedManagementControllerInforma;
                dgViewPropertValue.Visible = false;
                GrpBoxModCredentials.Visible = false; 
            }
        }

        /// <summary>
        /// Maps a record key to its grid label through an exact, case-sensitive match, e.g.
        /// "MACAddress" gives "MAC Address"; for any other key it sets retVal to null and returns
        /// false so the caller skips the row.
        /// </summary>
        private bool getItemString(string item,out string retVal)
        {
            bool retValSet = false;
            //Assign different Label name to the keys
            switch (item)
            {
                case "IPAddress":
                    retVal = "IP Address";
                    retValSet = true;
                    break;
                case "IPSubnets":
                    retVal = "IP Subnet";
                    retValSet = true;
                    break;
                case "MACAddress":
                    retVal = "MAC Address";
                    retValSet = true;
                    break;
                case "ResourceId":
                    retVal = "Resource ID";
                    retValSet = true;
                    break;
                case "SerialNumber":
                    retVal = "Serial Number";
                    retValSet = true;
                    break;
                case "Description":
                    retVal = "Description";
                    retValSet = true;
                    break;
                case "Model":
                    retVal = "Model";
                    retValSet = true;
                    break;
                case "UserName":
                    retVal = "Username";
                    retValSet = true;
                    break;
                default:
                    retVal = null;
                    retValSet = false;
                    break;
            }
            return retValSet;
        }

        public override void InitializePageControl()
        {
            base.InitializePageControl();
        }

        

        /*
         * Event of Button Modify Credentials
         * Launches modal dialog for modifying the properties
         */
        private void ModifyCredentials_Click(object sender, EventArgs e)
        {
            //If Username is NOT valid, prepare errorProvider1 and show the message, don't show modal dialog to modify credentials
            if (0 < String.Compare(errorProvider1.GetError(TxtBoxUsername), string.Empty, false))
            {
                // Compare against the empty string with a result above zero is true for any
                // non-empty error text, so a pending username error is shown and the dialog is not
                // opened; checking the box runs validation at once, so empty boxes already carry
                // an error here.
                MessageBox.Show(errorProvider1.GetError(TxtBoxUsername));
                return; 
            }

            //If password is not valid prepare errorProvider2  and show the message, don't show modal dialog to modify credentials
            if (0 < String.Compare(errorProvider2.GetError(TxtBoxPassword), string.Empty, false))
            {
                MessageBox.Show(errorProvider2.GetError(TxtBoxPassword));
                return;
            }

            //Instantiate modal dialog to modify the credentials
            ModifyCredentials modCredentials = new ModifyCredentials();

            //Launch it as ShowDialog
            DialogResult ModifyCredstatus = modCredentials.ShowDialog();

            //When DialogResult equals OK it means the changes have been initiatited call configmgr to update the records
            //Also encrpt the password
            if (DialogResult.OK == ModifyCredstatus)
            {
                // The dictionary is changed in place, so later validation compares against the new
                // username and password.
                cimcPropertyList["UserName"] = modCredentials.NewUsername;
                //Specify siteCode in encrption and decryption
                cimcPropertyList["Password"] = Calranex.Integration.Common.Utilities.Encrypt(modCredentials.NewPassword, SiteCode);
                // bool.ToString stores "True" or "False".
                cimcPropertyList["IsSecure"] = modCredentials.IsSecure.ToString();
                cimcPropertyList["Port"] = modCredentials.Port;
                // Sends the whole dictionary, including the unchanged display properties, in a
                // single update.
                objCMWrapper.UpdateCIMCRecord(cimcPropertyList);
            }

            //Release the modal dialog's window and resources
            modCredentials.Dispose();
        }

        /*
         * Event for TextBoxUsername
         */
        private void TxtBoxUsername_TextChanged(object sender, EventArgs e)
        { ValidateUserName();}

        /*
         * Event for TextBoxPassword
         */
        private void TxtBoxPassword_TextChanged(object sender, EventArgs e)
        {ValidatePassword(); }

        /*
         * Function for UserName Validation
         */
        private void ValidateUserName()
        {
            // Read on every keystroke. Three outcomes follow: blank text gives "Enter a Valid
            // Username!", an exact case-sensitive match clears the error, and anything else gives
            // "Invalid Username!"; for example, stored "admin" against typed "Admin" is a
            // mismatch.
            string storedUsername = cimcPropertyList["UserName"];

            //Don't allow the user to manipulate empty username
            if (String.IsNullOrWhiteSpace(TxtBoxUsername.Text))
                errorProvider1.SetError(TxtBoxUsername,"Enter a Valid Username!");
            else
            {
                // Clear removes every error held by this provider; each box has its own provider,
                // so this never clears the password box's error.
                errorProvider1.Clear();
                //If the username typed by the user is NOT EMPTY and no match with username in record set error
                if (!String.IsNullOrWhiteSpace(TxtBoxUsername.Text) && 0 == string.Compare(TxtBoxUsername.Text,storedUsername,false))
                    errorProvider1.Clear();
                else
                    errorProvider1.SetError(TxtBoxUsername,"Invalid Username!");
                
            }
        }

        /*
         * Function for Password Validation
         */
        private void ValidatePassword()
        {
            //Decrypt the password from repository
            //Specify the Site code to Decrypt
            string storedPassword = Calranex.Integration.Common.Utilities.Decrypt(cimcPropertyList["Password"],SiteCode);

            // The stored password is decrypted on every keystroke and compared case-sensitively,
            // with the same three outcomes as the username check.
            if (String.IsNullOrWhiteSpace(TxtBoxPassword.Text))
                errorProvider2.SetError(TxtBoxPassword,"Enter a valid Password!");
            else
            {
                errorProvider2.Clear();
                //If the password typed by the user is NOT EMPTY and no match with password in record set error
                if (!String.IsNullOrWhiteSpace(TxtBoxPassword.Text) && 0 == string.Compare(TxtBoxPassword.Text,storedPassword,false))
                    errorProvider2.Clear();
                else
                    errorProvider2.SetError(TxtBoxPassword,"Password does not match!");
                
            }
        }
        /*
         * Event of Checkbox chkBoxModCredentials
         * Checkbox is initially unchecked. ModifyCredentials button is disabled and
         * all fields related to Modify Credentials are disabled
         * When the checkbox is checked, Modify Credentials button is enabled
         * and all fields related to ModifyCredentials will get enabled
         */
        private void ChkBoxModCredentials_CheckStateChanged(object sender, EventArgs e)
        {
            // Ties all three credential controls to the checkbox state.
            TxtBoxUsername.Enabled = ChkBoxModCredentials.Checked;
            TxtBoxPassword.Enabled = ChkBoxModCredentials.Checked;
            ModifyCredentials.Enabled = ChkBoxModCredentials.Checked;

            //If each of the txtBoxes are enabled, validate the respective values
            //in case if it is disabled clear the respective error
            if (ChkBoxModCredentials.Checked)
            {
                // Runs both checks right away so empty or wrong boxes show their errors as soon as
                // editing is enabled.
                ValidateUserName();
                ValidatePassword();
            }
            else
            {
                // Clears both providers so no error icons stay next to boxes that are now
                // disabled.
                errorProvider1.Clear();
                errorProvider2.Clear();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the two error providers created in InitializeComponent.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the checkbox, button and both text boxes to their handlers;
        /// the grid is read-only with Property and Value columns, the password box masks its
        /// characters, and both text boxes start disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CIMCPropertyPage));
            DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
            this.label1 = new Label();
            this.pictureBox1 = new PictureBox();
            this.dgViewPropertValue = new DataGridView();
            this.GrpBoxModCredentials = new GroupBox();
            this.ChkBoxModCredentials = new CheckBox();
            this.ModifyCredentials = new Button();
            this.TxtBoxPassword = new TextBox();
            this.TxtBoxUsername = new TextBox();
            this.Password = new Label();
            this.Username = new Label();
            this.label2 = new Label();
            this.errorProvider1 = new ErrorProvider(this.components);
            this.errorProvider2 = new ErrorProvider(this.components);
            this.columnName = new DataGridViewTextBoxColumn();
            this.columnValue = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            ((ISupportInitialize)this.dgViewPropertValue).BeginInit();
            this.GrpBoxModCredentials.SuspendLayout();
            ((ISupportInitialize)this.errorProvider1).BeginInit();
            ((ISupportInitialize)this.errorProvider2).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(7, 71);
            this.label1.Name = "label1";
            this.label1.Size = new Size(251, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Calranex Integrated Management Controller Information";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(451, 50);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // dgViewPropertValue
            // 
            this.dgViewPropertValue.AllowUserToAddRows = false;
            this.dgViewPropertValue.AllowUserToDeleteRows = false;
            this.dgViewPropertValue.AllowUserToResizeRows = false;
            this.dgViewPropertValue.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgViewPropertValue.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerCellStyle.BackColor = SystemColors.Control;
            headerCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            headerCellStyle.ForeColor = SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = SystemColors.HighlightText;
            headerCellStyle.WrapMode = DataGridViewTriState.True;
            this.dgViewPropertValue.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.dgViewPropertValue.ColumnHeadersHeight = 25;
            this.dgViewPropertValue.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgViewPropertValue.Columns.AddRange(new DataGridViewColumn[] {
                this.columnName,
                this.columnValue});
            this.dgViewPropertValue.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.dgViewPropertValue.Location = new Point(10, 96);
            this.dgViewPropertValue.Name = "dgViewPropertValue";
            this.dgViewPropertValue.ReadOnly = true;
            this.dgViewPropertValue.RowHeadersVisible = false;
            this.dgViewPropertValue.RowHeadersWidth = 5;
            this.dgViewPropertValue.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgViewPropertValue.RowTemplate.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            this.dgViewPropertValue.RowTemplate.ReadOnly = true;
            this.dgViewPropertValue.RowTemplate.Resizable = DataGridViewTriState.False;
            this.dgViewPropertValue.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgViewPropertValue.ShowEditingIcon = false;
            this.dgViewPropertValue.Size = new Size(433, 284);
            this.dgViewPropertValue.TabIndex = 3;
            // 
            // GrpBoxModCredentials
            // 
            this.GrpBoxModCredentials.Controls.Add(this.ChkBoxModCredentials);
            this.GrpBoxModCredentials.Controls.Add(this.ModifyCredentials);
            this.GrpBoxModCredentials.Controls.Add(this.TxtBoxPassword);
            this.GrpBoxModCredentials.Controls.Add(this.TxtBoxUsername);
            this.GrpBoxModCredentials.Controls.Add(this.Password);
            this.GrpBoxModCredentials.Controls.Add(this.Username);
            this.GrpBoxModCredentials.Controls.Add(this.label2);
            this.GrpBoxModCredentials.Location = new Point(10, 393);
            this.GrpBoxModCredentials.Name = "GrpBoxModCredentials";
            this.GrpBoxModCredentials.Size = new Size(433, 148);
            this.GrpBoxModCredentials.TabIndex = 4;
            this.GrpBoxModCredentials.TabStop = false;
            this.GrpBoxModCredentials.Text = "Modify Credentials of Calranex IMC";
            // 
            // ChkBoxModCredentials
            // 
            this.ChkBoxModCredentials.AutoSize = true;
            this.ChkBoxModCredentials.Location = new Point(9, 19);
            this.ChkBoxModCredentials.Name = "ChkBoxModCredentials";
            this.ChkBoxModCredentials.Size = new Size(112, 17);
            this.ChkBoxModCredentials.TabIndex = 14;
            this.ChkBoxModCredentials.Text = "Modify Credentials";
            this.ChkBoxModCredentials.UseVisualStyleBackColor = true;
            this.ChkBoxModCredentials.CheckedChanged += new EventHandler(this.ChkBoxModCredentials_CheckStateChanged);
            // 
            // ModifyCredentials
            // 
            this.ModifyCredentials.Location = new Point(316, 110);
            this.ModifyCredentials.Name = "ModifyCredentials";
            this.ModifyCredentials.Size = new Size(103, 23);
            this.ModifyCredentials.TabIndex = 12;
            this.ModifyCredentials.Text = "Modify Credentials";
            this.ModifyCredentials.UseVisualStyleBackColor = true;
            this.ModifyCredentials.Click += new EventHandler(this.ModifyCredentials_Click);
            // 
            // TxtBoxPassword
            // 
            this.TxtBoxPassword.AcceptsReturn = true;
            this.TxtBoxPassword.AcceptsTab = true;
            this.TxtBoxPassword.Enabled = false;
            this.TxtBoxPassword.Location = new Point(119, 111);
            this.TxtBoxPassword.Name = "TxtBoxPassword";
            this.TxtBoxPassword.Size = new Size(147, 20);
            this.TxtBoxPassword.TabIndex = 11;
            this.TxtBoxPassword.UseSystemPasswordChar = true;
            this.TxtBoxPassword.TextChanged += new EventHandler(this.TxtBoxPassword_TextChanged);
            // 
            // TxtBoxUsername
            // 
            this.TxtBoxUsername.Enabled = false;
            this.TxtBoxUsername.Location = new Point(119, 76);
            this.TxtBoxUsername.Name = "TxtBoxUsername";
            this.TxtBoxUsername.Size = new Size(147, 20);
            this.TxtBoxUsername.TabIndex = 10;
            this.TxtBoxUsername.TextChanged += new EventHandler(this.TxtBoxUsername_TextChanged);
            // 
            // Password
            // 
            this.Password.AutoSize = true;
            this.Password.Location = new Point(33, 115);
            this.Password.Name = "Password";
            this.Password.Size = new Size(53, 13);
            this.Password.TabIndex = 9;
            this.Password.Text = "Password";
            // 
            // Username
            // 
            this.Username.AutoSize = true;
            this.Username.Location = new Point(33, 80);
            this.Username.Name = "Username";
            this.Username.Size = new Size(55, 13);
            this.Username.TabIndex = 7;
            this.Username.Text = "Username";
            // 
            // label2
            // 
            this.label2.Location = new Point(6, 40);
            this.label2.Name = "label2";
            this.label2.Size = new Size(405, 29);
            this.label2.TabIndex = 0;
            this.label2.Text = "Enter current username and password below. Click Modify Credentials to change username and password.";
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // errorProvider2
            // 
            this.errorProvider2.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider2.ContainerControl = this;
            // 
            // columnName
            // 
            this.columnName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.columnName.HeaderText = "Property";
            this.columnName.MinimumWidth = 175;
            this.columnName.Name = "columnName";
            this.columnName.ReadOnly = true;
            // 
            // columnValue
            // 
            this.columnValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.columnValue.HeaderText = "Value";
            this.columnValue.MinimumWidth = 200;
            this.columnValue.Name = "columnValue";
            this.columnValue.ReadOnly = true;
            this.columnValue.Width = 255;
            // 
            // CIMCPropertyPage
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.AutoScroll = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.GrpBoxModCredentials);
            this.Controls.Add(this.dgViewPropertValue);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label1);
            this.Name = "CIMCPropertyPage";
            this.Size = new Size(457, 560);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            ((ISupportInitialize)this.dgViewPropertValue).EndInit();
            this.GrpBoxModCredentials.ResumeLayout(false);
            this.GrpBoxModCredentials.PerformLayout();
            ((ISupportInitialize)this.errorProvider1).EndInit();
            ((ISupportInitialize)this.errorProvider2).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
