namespace Mibelix.Banco.NetClient {
    partial class frmConnection {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConnection));
            this.cmdClose = new System.Windows.Forms.Button();
            this.picBack = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lstOut = new System.Windows.Forms.ListBox();
            this.lblProtokoll = new System.Windows.Forms.Label();
            this.lblFortschritt = new System.Windows.Forms.Label();
            this.lblAktuell = new System.Windows.Forms.Label();
            this.backWorker = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.picBack)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdClose
            // 
            this.cmdClose.Location = new System.Drawing.Point(121, 370);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(108, 24);
            this.cmdClose.TabIndex = 6;
            this.cmdClose.Text = "Ok";
            this.cmdClose.UseVisualStyleBackColor = true;
            this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
            // 
            // picBack
            // 
            this.picBack.Location = new System.Drawing.Point(-3, -47);
            this.picBack.Name = "picBack";
            this.picBack.Size = new System.Drawing.Size(172, 462);
            this.picBack.TabIndex = 7;
            this.picBack.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cmdClose);
            this.panel1.Controls.Add(this.lblStatus);
            this.panel1.Controls.Add(this.progressBar);
            this.panel1.Controls.Add(this.lstOut);
            this.panel1.Controls.Add(this.lblProtokoll);
            this.panel1.Controls.Add(this.lblFortschritt);
            this.panel1.Controls.Add(this.lblAktuell);
            this.panel1.Location = new System.Drawing.Point(158, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(355, 403);
            this.panel1.TabIndex = 5;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new System.Drawing.Point(81, 5);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(148, 16);
            this.lblStatus.TabIndex = 10;
            this.lblStatus.Text = "Sendevorgang starten";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(84, 36);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(268, 14);
            this.progressBar.TabIndex = 9;
            // 
            // lstOut
            // 
            this.lstOut.FormattingEnabled = true;
            this.lstOut.ItemHeight = 16;
            this.lstOut.Location = new System.Drawing.Point(6, 85);
            this.lstOut.Name = "lstOut";
            this.lstOut.Size = new System.Drawing.Size(346, 276);
            this.lstOut.TabIndex = 8;
            // 
            // lblProtokoll
            // 
            this.lblProtokoll.AutoSize = true;
            this.lblProtokoll.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProtokoll.Location = new System.Drawing.Point(3, 66);
            this.lblProtokoll.Name = "lblProtokoll";
            this.lblProtokoll.Size = new System.Drawing.Size(69, 16);
            this.lblProtokoll.TabIndex = 7;
            this.lblProtokoll.Text = "Protokoll:";
            // 
            // lblFortschritt
            // 
            this.lblFortschritt.AutoSize = true;
            this.lblFortschritt.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFortschritt.Location = new System.Drawing.Point(3, 36);
            this.lblFortschritt.Name = "lblFortschritt";
            this.lblFortschritt.Size = new System.Drawing.Size(75, 16);
            this.lblFortschritt.TabIndex = 6;
            this.lblFortschritt.Text = "Fortschritt:";
            // 
            // lblAktuell
            // 
            this.lblAktuell.AutoSize = true;
            this.lblAktuell.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAktuell.Location = new System.Drawing.Point(3, 5);
            this.lblAktuell.Name = "lblAktuell";
            this.lblAktuell.Size = new System.Drawing.Size(56, 16);
            this.lblAktuell.TabIndex = 5;
            this.lblAktuell.Text = "Aktuell:";
            // 
            // backWorker
            // 
            this.backWorker.WorkerReportsProgress = true;
            this.backWorker.WorkerSupportsCancellation = true;
            this.backWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backWorker_DoWork);
            this.backWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backWorker_RunWorkerCompleted);
            // 
            // frmConnection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(525, 415);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.picBack);
            this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConnection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Aufträge senden";
            this.Load += new System.EventHandler(this.frmConnection_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picBack)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button cmdClose;
        private System.Windows.Forms.PictureBox picBack;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.ListBox lstOut;
        private System.Windows.Forms.Label lblProtokoll;
        private System.Windows.Forms.Label lblFortschritt;
        private System.Windows.Forms.Label lblAktuell;
        private System.ComponentModel.BackgroundWorker backWorker;
    }
}
