namespace Calranex.Integration.DriverImportWizard
{
    public partial class DriverImportWizard
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private Calranex.Integration.UI.Common.View.WizardControlView wizardControlView1;
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// Builds the layout of the dialog
        /// </summary>
        private void InitializeComponent()
        {
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.wizardControlView1 = new Calranex.Integration.UI.Common.View.WizardControlView();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            this.elementHost1.Location = new System.Drawing.Point(0, 81);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(745, 466);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.wizardControlView1;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Properties.Resources.DriverImportHeader;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(745, 80);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // DriverImportWizard
            // 
            this.ClientSize = new System.Drawing.Size(746, 551);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.elementHost1);
            this.Icon = Properties.Resources.icon;
            this.Name = "DriverImportWizard";
            this.Text = Properties.Resources.CreateCalranexUCSCSeriesServerDriverPackage;
            base.Title = Properties.Resources.CreateCalranexUCSCSeriesServerDriverPackage;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DriverImportWizard_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
