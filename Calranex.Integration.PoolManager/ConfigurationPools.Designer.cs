namespace Calranex.Integration.PoolManager
{
    partial class ConfigurationPools
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.configurationPoolManagerView1 = new Calranex.Integration.PoolManager.View.ConfigurationPoolManagerView();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            //
            // pictureBox1
            //
            this.pictureBox1.Image = global::Calranex.Integration.PoolManager.Properties.Resources.ConfigPoolHeader;
            this.pictureBox1.Location = new System.Drawing.Point(1, 2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(640, 89);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            //
            // elementHost1
            //
            this.elementHost1.Location = new System.Drawing.Point(0, 93);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(641, 451);
            this.elementHost1.TabIndex = 0;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.configurationPoolManagerView1;
            //
            // ConfigurationPools
            //
            this.ClientSize = new System.Drawing.Size(641, 545);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.elementHost1);
            this.Icon = Calranex.Integration.PoolManager.Properties.Resources.icon;
            this.Name = "PoolsManager";
            this.ShowInTaskbar = true;
            this.Text = Properties.Resources.CalranexUCSPoolsManagerHeader;
            this.Title = Properties.Resources.CalranexUCSPoolsManagerHeaderManage;

            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConfigurationPools_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private Calranex.Integration.PoolManager.View.ConfigurationPoolManagerView configurationPoolManagerView1;

    }
}
