/*
 * A launcher form reads USB.ini beside its own executable and values under a fixed HKLM registry
 * key, then decides whether the main file must first go through BanCoReg8.exe or can be opened
 * directly. Form1_Load calls DoRegCheck, which fills the shared static state (mAppPath, mPfad,
 * mDatei, mbDoReg, mbMehr) and sets up the controls. If DoRegCheck asks for a direct start,
 * DoStart(true) runs and the form closes before the user interacts with it; otherwise the dialog's
 * start button, conversion links and reminder link act on that same state. Each of these actions
 * ends in StartProcess, with DoReg placed in front whenever mbDoReg is set. Steps are appended to
 * USBStart.log in the startup folder, and DoRegCheck truncates that log first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Mibelix.Banco.Option;

namespace BanCo_USBStarter
{
	public class frmMain : System.Windows.Forms.Form
	{
		#region Const
		private const string REG_BANCO = @"HKEY_LOCAL_MACHINE\Software\Mibelix AG\MIBELIX-BanCo8\";
		/// <summary>
		/// Full key path including the hive name, as Registry.GetValue requires; the values Root,
		/// Local, USB, USBVersion and Remind are all read under it.
		/// </summary>
		private const string REG_PATH = @"HKEY_LOCAL_MACHINE\Software\Mibelix AG\MIBELIX-BanCo8\Path";
		private const string INI_USB = "USB.ini";
		/// <summary>
		/// Fallback used when USB.ini has no Ext entry.
		/// </summary>
		private const string USB_EXT = ".mibelix";
		private const string REMINDER = "SetupReminder.exe";
		private const string BANCO_REG = "BanCoReg8.exe";
		private const string EXE_CONVERT = "BanCo8Convert.exe";
		/// <summary>
		/// Passed to StartProcess, which shell-executes it, or handed to BanCoReg8.exe after "--".
		/// </summary>
		private const string DATEI = "MibelixBanCo8.mibelix";
		private const string INI_CONVERT = "USBConvert.ini";
		#endregion
		#region Params
		/// <summary>
		/// Set by DoRegCheck when the registration is missing, points to another folder or has a
		/// different version, and by DoStart when chkRegAlways is checked; start and conversion
		/// then go through BanCoReg8.exe.
		/// </summary>
		private static bool mbDoReg = false;
		/// <summary>
		/// True means the tab area is shown; zeigeMehr sizes the form from it.
		/// </summary>
		private static bool mbMehr=true;
		/// <summary>
		/// Working directory for every launched program; it always ends with a backslash because it
		/// is taken from mAppPath or the normalized USB path.
		/// </summary>
		private static string mPfad;
		private static string mOldPfad;
		/// <summary>
		/// Form height without the tab area, measured once in Form1_Load before any resizing.
		/// </summary>
		private static int mHeight;
		private static string mDatei;
		/// <summary>
		/// Filled at the start of DoRegCheck with a trailing backslash, so file names are appended
		/// directly.
		/// </summary>
		private static string mAppPath;	// Starter-Pfad
		#endregion
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Button cmdStart;
		private System.Windows.Forms.Button cmdMore;
		private System.Windows.Forms.LinkLabel lblConvert;
		private System.Windows.Forms.TabControl tabMehr;
		private System.Windows.Forms.TabPage tabConvert;
		private System.Windows.Forms.TabPage tabConvOld;
		private System.Windows.Forms.LinkLabel lblConvOld;
		private System.Windows.Forms.TabPage tabReminder;
		private System.Windows.Forms.LinkLabel lblReminder;
		private System.Windows.Forms.Label lblWait;
		private System.Windows.Forms.TabPage tabOptionen;
		private System.Windows.Forms.CheckBox chkRegAlways;
		private System.Windows.Forms.CheckBox chkShow;
		/// <summary>
		/// Its interval is set to 5000 ms in InitializeComponent; after an interactive launch it
		/// closes the form.
		/// </summary>
		private System.Windows.Forms.Timer timerWait;

		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			this.cmdStart = new System.Windows.Forms.Button();
			this.cmdMore = new System.Windows.Forms.Button();
			this.lblConvert = new System.Windows.Forms.LinkLabel();
			this.tabMehr = new System.Windows.Forms.TabControl();
			this.tabConvert = new System.Windows.Forms.TabPage();
			this.tabConvOld = new System.Windows.Forms.TabPage();
			this.lblConvOld = new System.Windows.Forms.LinkLabel();
			this.tabReminder = new System.Windows.Forms.TabPage();
			this.lblReminder = new System.Windows.Forms.LinkLabel();
			this.tabOptionen = new System.Windows.Forms.TabPage();
			this.chkRegAlways = new System.Windows.Forms.CheckBox();
			this.lblWait = new System.Windows.Forms.Label();
			this.chkShow = new System.Windows.Forms.CheckBox();
			this.timerWait = new System.Windows.Forms.Timer(this.components);
			this.tabMehr.SuspendLayout();
			this.tabConvert.SuspendLayout();
			this.tabConvOld.SuspendLayout();
			this.tabReminder.SuspendLayout();
			this.tabOptionen.SuspendLayout();
			this.SuspendLayout();
			// 
			// cmdStart
			// 
			this.cmdStart.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cmdStart.Location = new System.Drawing.Point(187, 97);
			this.cmdStart.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.cmdStart.Name = "cmdStart";
			this.cmdStart.Size = new System.Drawing.Size(154, 28);
			this.cmdStart.TabIndex = 1;
			this.cmdStart.Text = "Starten";
			this.cmdStart.UseVisualStyleBackColor = true;
			this.cmdStart.Click += new System.EventHandler(this.cmdStart_Click);
			// 
			// cmdMore
			// 
			this.cmdMore.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cmdMore.Location = new System.Drawing.Point(400, 97);
			this.cmdMore.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.cmdMore.Name = "cmdMore";
			this.cmdMore.Size = new System.Drawing.Size(108, 28);
			this.cmdMore.TabIndex = 3;
			this.cmdMore.Text = "Mehr";
			this.cmdMore.UseVisualStyleBackColor = true;
			this.cmdMore.Visible = false;
			this.cmdMore.Click += new System.EventHandler(this.cmdMore_Click);
			// 
			// lblConvert
			// 
			this.lblConvert.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblConvert.Location = new System.Drawing.Point(13, 26);
			this.lblConvert.Name = "lblConvert";
			this.lblConvert.Size = new System.Drawing.Size(522, 29);
			this.lblConvert.TabIndex = 4;
			this.lblConvert.TabStop = true;
			this.lblConvert.Text = "lblConvert";
			this.lblConvert.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblConvert.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblConvert_LinkClicked);
			// 
			// tabMehr
			// 
			this.tabMehr.Controls.Add(this.tabConvert);
			this.tabMehr.Controls.Add(this.tabConvOld);
			this.tabMehr.Controls.Add(this.tabReminder);
			this.tabMehr.Controls.Add(this.tabOptionen);
			this.tabMehr.Location = new System.Drawing.Point(4, 148);
			this.tabMehr.Name = "tabMehr";
			this.tabMehr.SelectedIndex = 0;
			this.tabMehr.Size = new System.Drawing.Size(556, 109);
			this.tabMehr.TabIndex = 5;
			// 
			// tabConvert
			// 
			this.tabConvert.Controls.Add(this.lblConvert);
			this.tabConvert.Location = new System.Drawing.Point(4, 25);
			this.tabConvert.Name = "tabConvert";
			this.tabConvert.Padding = new System.Windows.Forms.Padding(3);
			this.tabConvert.Size = new System.Drawing.Size(548, 80);
			this.tabConvert.TabIndex = 0;
			this.tabConvert.Text = "Übernahme";
			this.tabConvert.UseVisualStyleBackColor = true;
			// 
			// tabConvOld
			// 
			this.tabConvOld.Controls.Add(this.lblConvOld);
			this.tabConvOld.Location = new System.Drawing.Point(4, 25);
			this.tabConvOld.Name = "tabConvOld";
			this.tabConvOld.Padding = new System.Windows.Forms.Padding(3);
			this.tabConvOld.Size = new System.Drawing.Size(548, 80);
			this.tabConvOld.TabIndex = 1;
			this.tabConvOld.Text = "Konvertierung aus früherer Version";
			this.tabConvOld.UseVisualStyleBackColor = true;
			// 
			// lblConvOld
			// 
			this.lblConvOld.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.lblConvOld.Location = new System.Drawing.Point(6, 11);
			this.lblConvOld.Name = "lblConvOld";
			this.lblConvOld.Size = new System.Drawing.Size(530, 57);
			this.lblConvOld.TabIndex = 5;
			this.lblConvOld.TabStop = true;
			this.lblConvOld.Text = "lblConvOld";
			this.lblConvOld.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblConvOld.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblConvOld_LinkClicked);
			// 
			// tabReminder
			// 
			this.tabReminder.Controls.Add(this.lblReminder);
			this.tabReminder.Location = new System.Drawing.Point(4, 25);
			this.tabReminder.Name = "tabReminder";
			this.tabReminder.Size = new System.Drawing.Size(548, 80);
			this.tabReminder.TabIndex = 2;
			this.tabReminder.Text = "Reminder installieren";
			this.tabReminder.UseVisualStyleBackColor = true;
			// 
			// lblReminder
			// 
			this.lblReminder.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.lblReminder.Location = new System.Drawing.Point(34, 3);
			this.lblReminder.Name = "lblReminder";
			this.lblReminder.Size = new System.Drawing.Size(478, 77);
			this.lblReminder.TabIndex = 5;
			this.lblReminder.TabStop = true;
			this.lblReminder.Text = "lblReminder";
			this.lblReminder.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblReminder.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblReminder_LinkClicked);
			// 
			// tabOptionen
			// 
			this.tabOptionen.Controls.Add(this.chkRegAlways);
			this.tabOptionen.Location = new System.Drawing.Point(4, 25);
			this.tabOptionen.Name = "tabOptionen";
			this.tabOptionen.Padding = new System.Windows.Forms.Padding(3);
			this.tabOptionen.Size = new System.Drawing.Size(548, 80);
			this.tabOptionen.TabIndex = 3;
			this.tabOptionen.Text = "Optionen";
			this.tabOptionen.UseVisualStyleBackColor = true;
			// 
			// chkRegAlways
			// 
			this.chkRegAlways.AutoSize = true;
			this.chkRegAlways.Location = new System.Drawing.Point(144, 33);
			this.chkRegAlways.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.chkRegAlways.Name = "chkRegAlways";
			this.chkRegAlways.Size = new System.Drawing.Size(265, 20);
			this.chkRegAlways.TabIndex = 2;
			this.chkRegAlways.Text = "Initialisierung bei jedem Start durchführen";
			this.chkRegAlways.UseVisualStyleBackColor = true;
			// 
			// lblWait
			// 
			this.lblWait.AutoSize = true;
			this.lblWait.Location = new System.Drawing.Point(347, 109);
			this.lblWait.Name = "lblWait";
			this.lblWait.Size = new System.Drawing.Size(93, 16);
			this.lblWait.TabIndex = 6;
			this.lblWait.Text = "Bitte warten ...";
			this.lblWait.Visible = false;
			// 
			// chkShow
			// 
			this.chkShow.AutoSize = true;
			this.chkShow.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(232)))), ((int)(((byte)(232)))));
			this.chkShow.Location = new System.Drawing.Point(4, 264);
			this.chkShow.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.chkShow.Name = "chkShow";
			this.chkShow.Size = new System.Drawing.Size(321, 20);
			this.chkShow.TabIndex = 7;
			this.chkShow.Text = "Dieses Fenster bei jedem Programmstart anzeigen";
			this.chkShow.UseVisualStyleBackColor = false;
			// 
			// timerWait
			// 
			this.timerWait.Interval = 5000;
			this.timerWait.Tick += new System.EventHandler(this.timerWait_Tick);
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.ClientSize = new System.Drawing.Size(546, 289);
			this.Controls.Add(this.chkShow);
			this.Controls.Add(this.tabMehr);
			this.Controls.Add(this.cmdMore);
			this.Controls.Add(this.cmdStart);
			this.Controls.Add(this.lblWait);
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "USB-Version";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.tabMehr.ResumeLayout(false);
			this.tabConvert.ResumeLayout(false);
			this.tabConvOld.ResumeLayout(false);
			this.tabReminder.ResumeLayout(false);
			this.tabOptionen.ResumeLayout(false);
			this.tabOptionen.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void Form1_Load(object sender, System.EventArgs e)
		{
			try
			{
				// zeigeMehr adds tabMehr.Top + 5 back, so the expanded height equals the designer
				// height. With Height 320 and tabMehr.Top 148, mHeight is 167, giving 320 expanded
				// and 167 collapsed.
				mHeight = Height - tabMehr.Top-5;
				// True only in direct-start mode. DoStart(true) returns true on both of its paths,
				// so the form closes without waiting for input.
				if (DoRegCheck())
				{
					if (DoStart(true))
					{
						Close();
					}
				}
				else
				{
					// DoRegCheck leaves mbMehr true, so the dialog opens with the tab area
					// expanded.
					zeigeMehr();
				}
				try
				{
					// The optional picture and icon files in the startup folder replace the
					// designer resources; if a file is missing, the exception is swallowed and the
					// designer resource stays.
					Bitmap bm = new Bitmap(mAppPath + "USBStart.jpg");
					if (bm != null)
					{
						BackgroundImage = bm;
						chkShow.BackColor = Color.FromArgb(240, 240, 240);
					}
				}
				catch { }
				try
				{
					this.Icon = Icon.ExtractAssociatedIcon(mAppPath + "SolroVan.ico");
				}
				catch { }
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.ToString(), "USB-Version Starter");
			}
		}
		#region DoLog
		/// <summary>
		/// Each call opens, writes one timestamped line and closes the file; bClearLog truncates
		/// the file first. Write errors are not caught here and reach the caller.
		/// </summary>
		private void DoLog(string Text, bool bClearLog=false)
		{
			StreamWriter sw;
			if (bClearLog)
				sw = new FileInfo(System.Windows.Forms.Application.StartupPath + @"\USBStart.log").CreateText();
			else
				sw = new FileInfo(System.Windows.Forms.Application.StartupPath + @"\USBStart.log").AppendText();
			sw.WriteLine(System.DateTime.Now.ToString() + " : " + Text);
			sw.Close();
		}
		#endregion
		private void zeigeMehr()
		{
			if (mbMehr)
			{
				Height = mHeight + tabMehr.Top + 5;
				cmdMore.Text = "<< Mehr";
			}
			else
			{
				Height = mHeight;
				cmdMore.Text = "Mehr >>";
			}
		}
		#region DoRegCheck
		/// <summary>
		/// Prüfung durchführen, KonvertierungsBtn aktivieren.
		/// Rückgabe: Wenn in der USB.ini festgelegt: Direkter Start ohne weiteren Dialog
		/// </summary>
		private bool DoRegCheck()
		{
			try
			{
				string RootPath, USBPath, UseSign, Remind, RegAlways, USBVersion, sTmp, BanCoVersion;
				bool bRoot = false;
				bool DirectStart = false;

				DoLog("DoRegCheck: Start", true);
				mAppPath = Application.StartupPath;
				if (!mAppPath.EndsWith(@"\")) mAppPath += @"\";
				DoLog("  Start-Pfad: " + mAppPath);
				// An empty result falls back to the default extension.
				UseSign = clsINIFile.ReadIniValue(mAppPath + INI_USB, "USB", "Ext");
				if (UseSign.Length == 0)
					UseSign = USB_EXT;
				DoLog(" Registry lesen");
				// Root "USB" means the local install path is stored under Local; otherwise Root
				// itself is that path. bRoot only changes a log message.
				RootPath = ReadRegistryValue("Root");
				if (RootPath == "USB")
				{
					bRoot = true;
					DoLog("Root=USB");
					RootPath = ReadRegistryValue("Local");
				}
				else
				{
					bRoot = false;
				}
				USBPath = ReadRegistryValue("USB");
				// Adding the trailing backslash lets the path be compared with mAppPath and have
				// file names appended.
				if (USBPath != "")
				{
					if (!USBPath.EndsWith(@"\"))
						USBPath += @"\";
				}
				if (RootPath != "")
				{
					if (!RootPath.EndsWith(@"\"))
						RootPath += @"\";
				}
				USBVersion = ReadRegistryValue("USBVersion");
				DoLog("  Reg:Root-Pfad : " + RootPath);
				DoLog("  Reg:USB -Pfad : " + USBPath);
				DoLog("  Reg:USBVersion: " + USBVersion);

				// Unless USB=1, the method returns before the paths and links are set, so mPfad
				// and mDatei stay unset and the labels keep their designer texts.
				sTmp = clsINIFile.ReadIniValue(mAppPath + INI_USB, "USB", "USB");
				if (sTmp == "1") DoLog("  Is USB-Version");
				else
				{
					DoLog("  Is Standard-Version!");
					return false;
				}
				sTmp = clsINIFile.ReadIniValue(mAppPath + INI_USB, "USB", "Show");
				DoLog("  USB.ini : Show = " + sTmp);
				// Any value other than "1", including a missing entry, selects direct start: the
				// start controls are hidden and the wait label is shown.
				if (sTmp == "1")
					chkShow.Checked = true;
				else
				{
					DoLog("Direkt-Start");
					chkShow.Checked = false;
					chkShow.Visible = false;
					cmdStart.Visible = false;
					lblWait.Visible = true;
					DirectStart = true;
				}
				sTmp = clsINIFile.ReadIniValue(mAppPath + INI_USB, "USB", "PrgName");
				RegAlways = clsINIFile.ReadIniValue(mAppPath + INI_USB, "USB", "RegAlways");
				DoLog("  USB.ini : RegAlways = " + RegAlways);
				if (RegAlways == "1")
					chkRegAlways.Checked = true;
				else
					chkRegAlways.Checked = false;
				// Outcomes: an empty USB value means register; a registered path equal to the app
				// path (case-insensitive) leads to a version check; any other path means register.
				// For example, E:\BanCo\ and a registry value e:\banco become equal once the
				// backslash is added. In every branch mDatei is DATEI.
				if (USBPath.Length == 0)
				{
					DoLog("  USB nicht registriert");
					mbDoReg = true;
					mPfad = mAppPath; 
					mDatei = DATEI;

				}
				else
				{
					mPfad = mAppPath;
					if (mPfad.ToUpper() == USBPath.ToUpper())
					{
						BanCoVersion = clsINIFile.ReadIniValue(mPfad + @"FixData\Version.ini", "Version", "Version" );
						DoLog("  BanCoVer = " + BanCoVersion);
						// USBVersion from the registry must equal Version in FixData\Version.ini;
						// any difference forces registration.
						if (USBVersion != BanCoVersion)
						{
							DoLog("  Registrierung korrekt, aber alte USB-Version");
							mDatei = DATEI;
							mbDoReg = true;
						}
						else
						{
							mPfad = USBPath;
							mDatei = DATEI;
							if (bRoot)
								DoLog("  Registrierung korrekt");
							else
								DoLog("  USB-Reg korrekt, aber ggf.alte Version installiert");
						}
					}
					else
					{
						DoLog("  USB nicht im korrekten Pfad registriert");
						mbDoReg = true;
						mPfad = mAppPath;
						mDatei = DATEI;
					}
				}
				// Returns before the tabs are configured, because the dialog is not shown in
				// direct-start mode.
				if (DirectStart) return true;
				DoLog(" Lokale Version prüfen");
				// The transfer tab is offered only when a local path is known; the directory and
				// USB.ini checks below only write to the log.
				if (RootPath.Length != 0)
				{ // Regkey gefunden
					lblConvert.Text = "Klicken Sie hier, um Ihre lokalen Daten aus Version 8 in die USB-Version zu übernehmen";
					lblConvert.Links[0].LinkData = "Convert";
					lblConvert.Links.Add(0, lblConvert.Text.Length,"Convert");
					mOldPfad = RootPath;
					if (Directory.Exists(RootPath))
					{
						if (!File.Exists(RootPath + INI_USB))
						{
							DoLog("  USB.ini existiert lokal nicht - lokale Version nicht USB-fähig");
						}
						else DoLog("  USB.ini existiert lokal");
					}
					else DoLog("  Lokales Verzeichnis existiert nicht");
				}
				else
				{
					// RemoveByKey matches the tab page's Name.
					tabMehr.TabPages.RemoveByKey("tabConvert");
				}
				lblConvOld.Text = "Klicken Sie hier, um Daten aus einer früheren Version (5, 6 oder 7) zu übernehmen.";
				lblConvOld.Links[0].LinkData = "ConvertOld";
				lblConvOld.Links.Add(0, lblConvOld.Text.Length,"ConvertOld");
				DoLog(" Reminder prüfen");
				Remind = ReadRegistryValue("Remind");
				DoLog("  Reminder-Eintrag in Registry = " + Remind);
				// An empty Remind value, whether the key or the value is missing, offers the
				// reminder installer; otherwise its tab is removed.
				if (Remind.Length == 0)
				{
					DoLog("  Reminder lokal nicht installiert");
					lblReminder.Text = "Klicken Sie hier, um den BanCo-Reminder lokal auf diesem PC zu installieren. Der Reminder erinnert Sie an fällige manuelle Aufträge.";
					lblReminder.Links[0].LinkData = "Reminder";
					lblReminder.Links.Add(0,lblReminder.Text.Length,"Reminder");
				}
				else
				{
					tabMehr.TabPages.RemoveByKey("tabReminder");
				}
				mbMehr = true;
				DoLog("DoRegCheck: End");
				return false;

			}
			catch (System.SystemException ex)
			{
				// Only SystemException is caught; returning false then shows the dialog.
				DoLog("Fehler: DoRegCheck: " + ex.ToString() );
				MessageBox.Show(ex.ToString(), "DoRegCheck");
			}
			return false;
		}
		#endregion
		private void cmdMore_Click(object sender, System.EventArgs e)
		{
			// cmdMore is hidden in the designer and becomes visible only after ConvertOld
			// finishes.
			mbMehr=!mbMehr;
			zeigeMehr();
		}

		#region ConvOld
		private void lblConvOld_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			ConvertOld();
		}

		private void ConvertOld()
		{
			DoLog("ConvOld_Start");
			string Msg = "Durch die Konvertierung werden alle Daten und Einstellungen in der USB-Version überschrieben!\n\n" +
				"Wenn Sie zusätzliche Daten von einer früheren Version übernehmen möchten, so kopieren Sie bitte die Datenbank auf den USB-Stick und fügen diese über 'Neuer Benutzer' hinzu.\n\n" +
				"Möchten Sie die Konvertierung durchführen?";
			if (MessageBox.Show(Msg, "Konvertierung", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				mbMehr=false;
				zeigeMehr();
				lblWait.Visible=true;
				cmdMore.Visible=false;
				cmdStart.Enabled=false;
				// StartProcess blocks the UI thread while it waits, so Refresh repaints the
				// collapsed form and wait label first.
				Refresh();
				if (mbDoReg)
				{
					// The converter command goes after "--" to BanCoReg8, so registration and
					// conversion run in a single call.
					DoReg(mPfad, "BanCo8Convert.exe USB");
				}
				else
				{
					StartProcess(mPfad, EXE_CONVERT, "USB", true);
				}
				lblWait.Visible=false;
				cmdMore.Visible=true;
				cmdStart.Enabled=true;
			}
		}
		#endregion
		private void  ConvertLokal()
		{
			DoLog("Übernahme_Start");
			MessageBox.Show("Achtung: Ihre lokale Version von MIBELIX-BanCo wird nach Start der USB-Version nicht mehr lauffähig sein!\n" +
				"Wenn Sie die lokale Version weiternutzen möchten, so müssen Sie diese danach neu installieren " +
				"oder lokal ebenfalls die USB-Version nutzen.\n" +
				"Näheres dazu finden Sie in der Anleitung zur USB-Version.");
			string Msg = "Durch die Übernahme werden alle Daten und Einstellungen in der USB-Version überschrieben!\n\n" +
				"Wenn Sie zusätzliche Daten von einer lokalen Version übernehmen möchten, so kopieren Sie bitte die Datenbank auf den USB-Stick und fügen diese über 'Neuer Benutzer' hinzu.\n\n" +
				"Möchten Sie die Übernahme durchführen?";
			if (MessageBox.Show(Msg, "Übernahme", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
				== DialogResult.Yes)
			{
				// The link is never re-enabled, so the transfer can run only once per session.
				lblConvert.Enabled=false;
				if (mbDoReg)
				{
					DoReg(mPfad, "BanCo8Convert.exe USBLokal");
				}
				else
				{
					StartProcess(mPfad, EXE_CONVERT, "USBLokal", true);
				}
			}

		}
		#region DoReg
		/// <summary>
		/// Registrierung durchführen. Es wird BanCoReg8.exe gestartet. Die Datei, die mit BanCo starten soll ist im Param angegeben.
		/// </summary>
		private void DoReg(string ExePath, string Datei)
		{
			DoLog("DoReg: Starte BanCoReg8.exe: " + ExePath);
			DoLog("DoReg: für Datei = " + Datei);
			// If the file is missing, only a message appears; DoStart still returns true and the
			// form closes.
			if (!File.Exists(ExePath + BANCO_REG))
			{
				MessageBox.Show("BanCoReg8.exe nicht gefunden!");
				DoLog("BanCoReg8.exe nicht gefunden!");
			}
			else
			{
				// The arguments are non-empty, so StartProcess adds the runas verb and Windows
				// asks for elevation; the call waits for BanCoReg8 to exit.
				StartProcess(ExePath, BANCO_REG, " /verysilent /LOG=innolog.txt --" + Datei, true);
			}
		}
		#endregion

		#region DoStart
		/// <summary>
		/// Start der USB-Version
		/// </summary>
		private bool  DoStart(bool bDirekt)
		{
			DoLog("DoStart Direkt=" + bDirekt.ToString());
			// Only an interactive start saves the checkboxes. Show is written only when unchecked;
			// a checked box keeps the file's existing value.
			if (!bDirekt)
			{
				if (!chkShow.Checked)
				{
					clsINIFile.WriteIniValue(mAppPath + INI_USB, "USB", "Show", "0");
					DoLog("  Write USB.ini : Show = 0");
				}
				if (chkRegAlways.Checked)
				{
					clsINIFile.WriteIniValue(mAppPath + INI_USB, "USB", "RegAlways", "1");
					DoLog("  Write USB.ini : RegAlways = 1");
					// A checked box also forces registration for the current start, not only for
					// later ones.
					mbDoReg = true;
				}
				else
				{
					DoLog("  Write USB.ini : RegAlways = 0");
					clsINIFile.WriteIniValue(mAppPath + INI_USB, "USB", "RegAlways", "0");
				}

				mbMehr=false;
				zeigeMehr();
				lblWait.Visible=true;
				cmdMore.Visible=false;
				cmdStart.Enabled=false;
				Refresh();
			}
			if (mbDoReg)
			{
				DoLog("  DoReg: " + mPfad + " " + mDatei);
				DoReg(mPfad, mDatei);
				// DoReg waits for BanCoReg8, so closing afterwards is safe.
				return true;
			}
			else
			{
				DoLog(" Starte " + mPfad + mDatei);
				// Empty arguments mean no elevation and no waiting. In dialog mode the timer
				// closes the form 5 s later, so DoStart returns false and cmdStart_Click leaves
				// the form open.
				StartProcess(mPfad, mDatei, "", false);
				if (bDirekt) {
					return true;
				}
				else
				{
					DoWait();
					return false;
				}

			}

		}
		#endregion

		/// <summary>
		/// Startet den angegeben Prozess mit den possib. Aruments und wartet ggf. bis der Prozess abgeschlossen ist.
		/// </summary>
		/// <param name="ExePath">Pfad zur Ausführung. Pfad muss mit "\" enden. </param>
		/// <param name="Datei">Exe-Datei die ausgeführt Werden soll.</param>
		/// <param name="Args">Argmente für die Datei oder bei .bat/.cmd auch nötig.</param>
		/// <param name="bWait">Soll gewartet werden bis Prozess geschlossen ist.</param>
		private void StartProcess(string ExePath, string Datei, string Args, bool bWait)
		{
			// Any start failure, such as a missing exe, is logged and shown, and the
			// caller continues as if it had started.
			try
			{
				System.Diagnostics.Process prc = new System.Diagnostics.Process();
				DoLog("StartProcess - Args=" + Args);
				// With UseShellExecute true, FileName is resolved against WorkingDirectory, so
				// Datei is a bare file name and ExePath must end with a backslash.
				prc.StartInfo.UseShellExecute = true;
				prc.StartInfo.WorkingDirectory = ExePath;
				prc.StartInfo.FileName = Datei;

				prc.StartInfo.Arguments = Args;
				// Any argument string triggers a UAC elevation prompt; an empty one starts the
				// process normally.
				if (Args.Length != 0)
					prc.StartInfo.Verb = "runas";
				prc.Start();
				if (bWait)
				{
					// Blocks the UI thread until the process exits.
					prc.WaitForExit();
				}
			}
			catch (System.Exception ex)
			{
				DoLog("Fehler: StartProcess: " + ExePath + Datei + " : " + ex.ToString());
				MessageBox.Show(ex.Message, "StartProcess");
			}
			return;
		}

		#region cmdStart_Click
		private void lblConvert_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			ConvertLokal();
		}
		#endregion

		#region Reminder
		private void lblReminder_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Disabling the link first prevents a second install while the installer runs.
			lblReminder.Enabled = false;
			DoLog("Reminder installieren");
			DoLog("Starte " + mPfad + mDatei);
			StartProcess(mPfad, REMINDER, "", true);
		}
		#endregion
		#region cmdStart_Click
		private void cmdStart_Click(object sender, System.EventArgs e)
		{
			if (DoStart(false))
			{
				Close();
			}

		}
		/// <summary>
		/// Ausgewählten Registykey lesen
		/// </summary>
		/// <param name="valueName">Schlüssel(value) einer Variablen</param>
		private string ReadRegistryValue(string valueName)
		{
			try
			{
				// GetValue returns null only when the key is missing; a missing value under an
				// existing key yields the default "". Callers get "" in both cases and on
				// exceptions.
				object regValue = Registry.GetValue(REG_PATH, valueName, "");
				if (regValue == null)
				{
					DoLog("ReadRegistry: Eintrag existiert nicht:" + valueName);
					return "";
				}
				return regValue.ToString();
			}
			catch (System.SystemException ex)
			{
				DoLog("Fehler: ReadRegistryValue: " + ex.ToString());
				return "";
			}
		}
		#endregion
		#region DoWait
		private void DoWait()
		{
			DoLog("Timer gestartet");
			timerWait.Start();
		}

		private void timerWait_Tick(object sender, System.EventArgs e)
		{
			DoLog("Close by Timer");
			// Disabling the timer stops further ticks before the form closes.
			timerWait.Enabled=false;
			Close();
		}
		#endregion
	}
}
