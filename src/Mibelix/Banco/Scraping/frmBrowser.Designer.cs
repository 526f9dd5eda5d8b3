namespace Mibelix.Banco.Scraping
{
    partial class frmBrowser
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.web = new WebBrowser();
            this.panDebug = new System.Windows.Forms.Panel();
            this.cmdBack = new System.Windows.Forms.Button();
            this.lblSchritt = new System.Windows.Forms.Label();
            this.cmdLast = new System.Windows.Forms.Button();
            this.lblDebug = new System.Windows.Forms.Label();
            this.cmdNext = new System.Windows.Forms.Button();
            this.timerStart = new System.Windows.Forms.Timer(this.components);
            this.panDebug.SuspendLayout();
            this.SuspendLayout();
            // 
            // web
            // 
            this.web.Dock = System.Windows.Forms.DockStyle.Fill;
            this.web.Location = new System.Drawing.Point(0, 0);
            this.web.MinimumSize = new System.Drawing.Size(20, 20);
            this.web.Name = "web";
            this.web.Size = new System.Drawing.Size(1084, 711);
            this.web.TabIndex = 0;
            this.web.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
            this.web.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser1_Navigated);
            // 
            // panDebug
            // 
            this.panDebug.BackColor = System.Drawing.Color.FromArgb(192, 192, 255);
            this.panDebug.Controls.Add(this.cmdBack);
            this.panDebug.Controls.Add(this.lblSchritt);
            this.panDebug.Controls.Add(this.cmdLast);
            this.panDebug.Controls.Add(this.lblDebug);
            this.panDebug.Controls.Add(this.cmdNext);
            this.panDebug.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panDebug.Location = new System.Drawing.Point(0, 678);
            this.panDebug.Name = "panDebug";
            this.panDebug.Size = new System.Drawing.Size(1084, 33);
            this.panDebug.TabIndex = 1;
            // 
            // cmdBack
            // 
            this.cmdBack.Location = new System.Drawing.Point(306, 1);
            this.cmdBack.Name = "cmdBack";
            this.cmdBack.Size = new System.Drawing.Size(51, 30);
            this.cmdBack.TabIndex = 4;
            this.cmdBack.Text = "<<";
            this.cmdBack.UseVisualStyleBackColor = true;
            this.cmdBack.Click += new System.EventHandler(this.cmdBack_Click);
            // 
            // lblSchritt
            // 
            this.lblSchritt.AutoSize = true;
            this.lblSchritt.Location = new System.Drawing.Point(363, 11);
            this.lblSchritt.Name = "lblSchritt";
            this.lblSchritt.Size = new System.Drawing.Size(37, 13);
            this.lblSchritt.TabIndex = 3;
            this.lblSchritt.Text = "Schritt";
            // 
            // cmdLast
            // 
            this.cmdLast.Location = new System.Drawing.Point(214, 0);
            this.cmdLast.Name = "cmdLast";
            this.cmdLast.Size = new System.Drawing.Size(86, 30);
            this.cmdLast.TabIndex = 2;
            this.cmdLast.Text = "wiederholen";
            this.cmdLast.UseVisualStyleBackColor = true;
            this.cmdLast.Click += new System.EventHandler(this.cmdLast_Click);
            // 
            // lblDebug
            // 
            this.lblDebug.AutoSize = true;
            this.lblDebug.Location = new System.Drawing.Point(8, 10);
            this.lblDebug.Name = "lblDebug";
            this.lblDebug.Size = new System.Drawing.Size(101, 13);
            this.lblDebug.TabIndex = 1;
            this.lblDebug.Text = "Debug Einzelschritt:";
            // 
            // cmdNext
            // 
            this.cmdNext.Location = new System.Drawing.Point(115, 1);
            this.cmdNext.Name = "cmdNext";
            this.cmdNext.Size = new System.Drawing.Size(93, 29);
            this.cmdNext.TabIndex = 0;
            this.cmdNext.Text = "Nächster Schritt";
            this.cmdNext.UseVisualStyleBackColor = true;
            this.cmdNext.Click += new System.EventHandler(this.cmdNext_Click);
            // 
            // timerStart
            // 
            this.timerStart.Tick += new System.EventHandler(this.timerStart_Tick);
            // 
            // frmBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1084, 711);
            this.Controls.Add(this.panDebug);
            this.Controls.Add(this.web);
            this.Name = "frmBrowser";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MIBELIX-BanCo Screenscraping";
            this.Load += new System.EventHandler(this.frmBrowser_Load);
            this.panDebug.ResumeLayout(false);
            this.panDebug.PerformLayout();
            this.ResumeLayout(false);
        }

        private WebBrowser web;
        private System.Windows.Forms.Panel panDebug;
        private System.Windows.Forms.Button cmdNext;
        private System.Windows.Forms.Label lblDebug;
        private System.Windows.Forms.Button cmdLast;
        private System.Windows.Forms.Timer timerStart;
        private System.Windows.Forms.Label lblSchritt;
        private System.Windows.Forms.Button cmdBack;
    }
}
