/*
 * Dialog that asks for the PIN or password of one bank, showing the security medium, the bank name
 * and the comma-joined account names. On OK the entered text is stored and Result becomes true
 * only if the text has at least two characters; callers read Result() and PIN() after the form
 * closes. When the save checkbox is shown and ticked, the PIN is also handed to SavePin. The
 * on-screen pin pad appends its keys to the text box.
 */
using System;
using 
System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System.Security.Policy;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// Eingabe des Bank-Passworts
    /// </summary>
    internal class clsPIN : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdOk;
        private System.Windows.Forms.CheckBox chkShowPIN;
        private System.Windows.Forms.TextBox txtPIN;
        private System.Windows.Forms.Label lblKonten;
        private System.Windows.Forms.Label lblBank;
        private System.Windows.Forms.Label lblMedium;
        private System.Windows.Forms.Label lblPIN;
        private System.Windows.Forms.Label lblKt;
        private System.Windows.Forms.Label lblBnk;
        private System.Windows.Forms.Label lblMed;
        private System.Windows.Forms.Label lblTitel;

        private mibelixPinPad.mibelixPinPad mibelixPinPad1;
        private PictureBox picBack;
        private System.Windows.Forms.CheckBox chkSavePin;
        private clsBankDaten mBank = null;
        private string msKonten = "";
        /// <summary>
        /// Stays false after Cancel, after closing the window, or after OK with fewer than two
        /// characters.
        /// </summary>
        private bool mResult = false;
        private string mPIN = "";
        private string mBackPicture = "";
        private bool mbShowSavePin = false;

        public clsPIN(clsBankDaten Bank, bool bShowSavePin)
        {
            mbShowSavePin = bShowSavePin;
            // A path to a background image; when it is empty, the Load handler loads no picture.
            mBackPicture = MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackgroundPbDraw);
            mBank = Bank;
            // Joins the account names with a separator before every name but the first, e.g.
            // accounts A and B give "A, B".
            foreach (KontoDaten k in mBank.Konten)
            {
                if (msKonten.Length != 0) msKonten += ", ";
                msKonten += k.KontoName;
            }
            // The labels are filled later in clsPIN_Load, once the controls created here exist.
            InitializeComponent();
        }
        public bool Result()
        {
            return mResult;
        }
        public string PIN()
        {
            return mPIN;
        }
        /// <summary>
        /// Windows Form Designer generated code
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.chkSavePin = new System.Windows.Forms.CheckBox();
            this.mibelixPinPad1 = new mibelixPinPad.mibelixPinPad();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdOk = new System.Windows.Forms.Button();
            this.chkShowPIN = new System.Windows.Forms.CheckBox();
            this.txtPIN = new System.Windows.Forms.TextBox();
            this.lblKonten = new System.Windows.Forms.Label();
            this.lblBank = new System.Windows.Forms.Label();
            this.lblMedium = new System.Windows.Forms.Label();
            this.lblPIN = new System.Windows.Forms.Label();
            this.lblKt = new System.Windows.Forms.Label();
            this.lblBnk = new System.Windows.Forms.Label();
            this.lblMed = new System.Windows.Forms.Label();
            this.lblTitel = new System.Windows.Forms.Label();
            this.picBack = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBack)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.chkSavePin);
            this.panel1.Controls.Add(this.mibelixPinPad1);
            this.panel1.Controls.Add(this.cmdCancel);
            this.panel1.Controls.Add(this.cmdOk);
            this.panel1.Controls.Add(this.chkShowPIN);
            this.panel1.Controls.Add(this.txtPIN);
            this.panel1.Controls.Add(this.lblKonten);
            this.panel1.Controls.Add(this.lblBank);
            this.panel1.Controls.Add(this.lblMedium);
            this.panel1.Controls.Add(this.lblPIN);
            this.panel1.Controls.Add(this.lblKt);
            this.panel1.Controls.Add(this.lblBnk);
            this.panel1.Controls.Add(this.lblMed);
            this.panel1.Controls.Add(this.lblTitel);
            this.panel1.Location = new System.Drawing.Point(158, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(384, 416);
            this.panel1.TabIndex = 0;
            // 
            // chkSavePin
            // 
            this.chkSavePin.AutoSize = true;
            this.chkSavePin.Location = new System.Drawing.Point(42, 256);
            this.chkSavePin.Name = "chkSavePin";
            this.chkSavePin.Size = new System.Drawing.Size(302, 20);
            this.chkSavePin.TabIndex = 13;
            this.chkSavePin.Text = "PIN während der Laufzeit des Tickers speichern";
            this.chkSavePin.UseVisualStyleBackColor = true;
            // 
            // mibelixPinPad1
            // 
            this.mibelixPinPad1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mibelixPinPad1.Location = new System.Drawing.Point(39, 296);
            this.mibelixPinPad1.Margin = new System.Windows.Forms.Padding(4);
            this.mibelixPinPad1.Name = "mibelixPinPad1";
            this.mibelixPinPad1.Size = new System.Drawing.Size(305, 98);
            this.mibelixPinPad1.TabIndex = 12;
            this.mibelixPinPad1.mibelixKeyPressEvent += new mibelixPinPad.mibelixPinPad.mibelixKeyPress(this.mibelixPinPad1_mibelixKeyPressEvent);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(198, 212);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(81, 24);
            this.cmdCancel.TabIndex = 11;
            this.cmdCancel.Text = "Abbrechen";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdOk
            // 
            this.cmdOk.Location = new System.Drawing.Point(84, 212);
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.Size = new System.Drawing.Size(81, 24);
            this.cmdOk.TabIndex = 10;
            this.cmdOk.Text = "Ok";
            this.cmdOk.UseVisualStyleBackColor = true;
            this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
            // 
            // chkShowPIN
            // 
            this.chkShowPIN.AutoSize = true;
            this.chkShowPIN.Location = new System.Drawing.Point(288, 174);
            this.chkShowPIN.Name = "chkShowPIN";
            this.chkShowPIN.Size = new System.Drawing.Size(79, 20);
            this.chkShowPIN.TabIndex = 9;
            this.chkShowPIN.Text = "anzeigen";
            this.chkShowPIN.UseVisualStyleBackColor = true;
            this.chkShowPIN.CheckedChanged += new System.EventHandler(this.chkShowPIN_CheckedChanged);
            // 
            // txtPIN
            // 
            this.txtPIN.Location = new System.Drawing.Point(122, 172);
            this.txtPIN.Name = "txtPIN";
            this.txtPIN.PasswordChar = '*';
            this.txtPIN.Size = new System.Drawing.Size(157, 22);
            this.txtPIN.TabIndex = 8;
            // 
            // lblKonten
            // 
            this.lblKonten.AutoSize = true;
            this.lblKonten.Location = new System.Drawing.Point(119, 118);
            this.lblKonten.Name = "lblKonten";
            this.lblKonten.Size = new System.Drawing.Size(49, 16);
            this.lblKonten.TabIndex = 7;
            this.lblKonten.Text = "Konten";
            // 
            // lblBank
            // 
            this.lblBank.AutoSize = true;
            this.lblBank.Location = new System.Drawing.Point(119, 83);
            this.lblBank.Name = "lblBank";
            this.lblBank.Size = new System.Drawing.Size(47, 16);
            this.lblBank.TabIndex = 6;
            this.lblBank.Text = "Institut";
            // 
            // lblMedium
            // 
            this.lblMedium.AutoSize = true;
            this.lblMedium.Location = new System.Drawing.Point(119, 48);
            this.lblMedium.Name = "lblMedium";
            this.lblMedium.Size = new System.Drawing.Size(166, 16);
            this.lblMedium.TabIndex = 5;
            this.lblMedium.Text = "EBICS-Sicherheits-Medium";
            // 
            // lblPIN
            // 
            this.lblPIN.AutoSize = true;
            this.lblPIN.Location = new System.Drawing.Point(17, 175);
            this.lblPIN.Name = "lblPIN";
            this.lblPIN.Size = new System.Drawing.Size(99, 16);
            this.lblPIN.TabIndex = 4;
            this.lblPIN.Text = "PIN / Passwort:";
            // 
            // lblKt
            // 
            this.lblKt.AutoSize = true;
            this.lblKt.Location = new System.Drawing.Point(17, 118);
            this.lblKt.Name = "lblKt";
            this.lblKt.Size = new System.Drawing.Size(53, 16);
            this.lblKt.TabIndex = 3;
            this.lblKt.Text = "Konten:";
            // 
            // lblBnk
            // 
            this.lblBnk.AutoSize = true;
            this.lblBnk.Location = new System.Drawing.Point(17, 83);
            this.lblBnk.Name = "lblBnk";
            this.lblBnk.Size = new System.Drawing.Size(51, 16);
            this.lblBnk.TabIndex = 2;
            this.lblBnk.Text = "Institut:";
            // 
            // lblMed
            // 
            this.lblMed.AutoSize = true;
            this.lblMed.Location = new System.Drawing.Point(17, 48);
            this.lblMed.Name = "lblMed";
            this.lblMed.Size = new System.Drawing.Size(58, 16);
            this.lblMed.TabIndex = 1;
            this.lblMed.Text = "Medium:";
            // 
            // lblTitel
            // 
            this.lblTitel.AutoSize = true;
            this.lblTitel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitel.Location = new System.Drawing.Point(17, 0);
            this.lblTitel.Name = "lblTitel";
            this.lblTitel.Size = new System.Drawing.Size(180, 16);
            this.lblTitel.TabIndex = 0;
            this.lblTitel.Text = "Bitte geben Sie die PIN ein";
            // 
            // picBack
            // 
            this.picBack.Location = new System.Drawing.Point(-3, -32);
            this.picBack.Name = "picBack";
            this.picBack.Size = new System.Drawing.Size(172, 472);
            this.picBack.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picBack.TabIndex = 8;
            this.picBack.TabStop = false;
            // 
            // clsPIN
            // 
            this.AcceptButton = this.cmdOk;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(554, 429);
            this.Controls.Add(this.picBack);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "clsPIN";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.clsPIN_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBack)).EndInit();
            this.ResumeLayout(false);

        }

        private void clsPIN_Load(object sender, System.EventArgs e)
        {
            if (mBackPicture.Length != 0) picBack.Load(mBackPicture);
            // EBICS shows the security file path for Disk, and PayPal has its own text. Any other
            // mode counts as HBCI, where a medium other than Disk or Chip falls back to PIN/TAN.
            // An EBICS medium that is neither Disk nor Chip keeps the designer text.
            if (mBank.Modus == HbSecModus.EbicsT)
            {   // EBICS
                if (mBank.Medium == clsBankDaten.eMedium.Disk) lblMedium.Text = "EBICS mit Sicherheitsdatei\n" + mBank.Datei;
                else if (mBank.Medium == clsBankDaten.eMedium.Chip) lblMedium.Text = "EBICS mit Chipkarte";
            }
            else if (mBank.Modus == HbSecModus.PayPal) lblMedium.Text = "PayPal";
            else
            {
                if (mBank.Medium == clsBankDaten.eMedium.Disk)
                {
                    lblMedium.Text = "HBCI mit Sicherheitsdatei";
                }
                else if (mBank.Medium == clsBankDaten.eMedium.Chip)
                {
                    lblMedium.Text = "HBCI mit Chipkarte";
                }
                else
                {
                    lblMedium.Text = "HBCI mit PIN/TAN";
                }
            }
            lblBank.Text = mBank.BankName;
            lblKonten.Text = msKonten;
            this.Text = "PIN eingeben";
            // The save option is hidden unless the caller asked for it, so the user can tick it
            // only in that case.
            chkSavePin.Visible = mbShowSavePin;

        }

        private void cmdCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void cmdOk_Click(object sender, System.EventArgs e)
        {
            // A PIN of zero or one character is treated like Cancel: the dialog closes with
            // mResult false and nothing is saved.
            if (txtPIN.Text.Length > 1)
            {
                mResult = true;
                mPIN = txtPIN.Text;
                if (chkSavePin.Checked)
                {
                    // SavePin keeps the first PIN stored per BankID; a second save for the same
                    // bank does not replace it.
                    SavePin.Save(mBank.BankID, mPIN);
                }
            }
            Close();
        }

        private void mibelixPinPad1_mibelixKeyPressEvent(object sender, mibelixPinPad.mibelixPinPad.mibelixKeyPressEventArgs e)
        {
            // Pin pad keys are always appended at the end, whatever the caret position or
            // selection.
            txtPIN.Text = txtPIN.Text + e.Key;
        }

        private void chkShowPIN_CheckedChanged(object sender, System.EventArgs e)
        {
            // '\0' turns masking off; '*' restores it.
            if (chkShowPIN.Checked) txtPIN.PasswordChar = '\0';
            else txtPIN.PasswordChar = '*';
        }

    }
}
