/*
 * Drives the application's EBICS and PayPal traffic. It reads bank access data and outbox orders
 * from the database, opens the EBICS security medium with a PIN, sends or downloads orders, and
 * writes statements, balances, account lists and order statuses back. Public entry points either
 * run an action directly or hand this instance to the connection form kept in Global.frmConn.
 * SendAsync maps a mode string onto AsyncSendBanken or one of the Async* access methods. Most
 * EBICS paths run in the same order: LoginUser, EbicsLeseKontakt, EbicsGetSecMedium, one or more
 * EbicsSend* calls, then EbicsResults to record the outcome and FinishLog to append trace output.
 * State is shared through the static Global (connection, paths, log flags, form, protocol dates)
 * and a few instance fields.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO; 
using System.Text;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Paypal;
using System.Data;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

using System.Security.Cryptography;

using Subsembly.EBICS;
using Subsembly.EBICS.Win32;
using Subsembly.EBICS.Admin;

namespace Mibelix.Banco.NetClient
{
	/// <summary>
	/// EBICS- und PayPal-Client
	/// </summary>
	public class MibelixNet
	{
		// Delegaten und Events
		public delegate void ProgressDel(int percent, string text);
        public delegate void ProgressLastRowDel(string text);
		public delegate void ShowActionDel(string text);
		public delegate void StatusChangedDel(string text);
		/// <summary>
		/// These four events are raised only through the Conn_* handlers that InitConnWin attaches
		/// to the connection form. Those handlers are attached only if Progress already has a
		/// subscriber when the form is created, so all four stay silent otherwise.
		/// </summary>
		public event ShowActionDel ShowAction;
		public event StatusChangedDel StatusChanged;
		public event ProgressDel Progress;
        public event ProgressLastRowDel ProgressLastRow;
        
		/// <summary>
		/// Passed unchanged into every frmConnection this class creates; nothing in this class
		/// raises it itself.
		/// </summary>
		public event SendFinishedEventHandler SendFinished;
	
		// Eigenschaften
		public clsUser User { get; set; }
        /// <summary>
        /// Holds whatever clsEbicsSend.SendHVZ returned for the last SendHVZ call; SendHVZ reports
        /// failure exactly when this is null.
        /// </summary>
        public EbicsOrderDetails[] SignOrders { get; set; }

		// private Membervariable
		private bool mShowDebug = false;
		/// <summary>
		/// Set by LoginUser from the ParserLog flag and not reset afterwards. When true, the
		/// parser's Logger output is appended to the log after PayPal, MT940 and CAMT imports.
		/// </summary>
		private bool gParserLog = false;
        /// <summary>
        /// Set in the constructor when SendSim.ini exists in the app-data folder. EbicsSendAZV then
        /// skips its upload, and EbicsResults replaces the outcome of every order it evaluates with
        /// a created status and a fixed simulation text.
        /// </summary>
        private bool gSendSim = false;
        /// <summary>
        /// Bank list of the PayPal send in progress. PayPalSend sets it for each account so
        /// paypal_OnProgress can read CancelSend, and clears it after the account is done.
        /// </summary>
        private clsBanken mBanken = null;

        /// <summary>
        /// The trace listener most recently added by Einr, NeuesMedium or LoginUser. FinishLog
        /// copies its collected text into the log, and the finalizer flushes it and removes it from
        /// Trace.Listeners.
        /// </summary>
        private LoggingTraceListener aListener = null;
        private XmlDocument xmlTrace = new XmlDocument();

		private EbicsTrace mTrace = new EbicsTrace();

        /// <summary>
        /// Lazy cache for the umlaut option: ReplaceUmlaute reads the setting on first use and
        /// reuses mReplaceUmlaute afterwards, so a changed setting only takes effect for a new
        /// MibelixNet instance.
        /// </summary>
        private bool mReplaceUmlauteLoaded = false;
        private bool mReplaceUmlaute = false;

		// Methoden
		public MibelixNet(Mibelix.Banco.Db.Connection db)
		{
			// The constructor fills the shared state that every other method relies on:
			// Global.DbConn and the root and app-data paths must be in place before User is
			// created and before any database query runs.
			Log.Clear();

            Global.DbConn = db;

			Global.PathBanCoRoot = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathBanCoRoot);
			Mibelix.Banco.NetClient.Log.Add("  BanCoRoot="+Global.PathBanCoRoot);
			
			// Both paths are later joined by plain string concatenation (for example PathAppData +
			// "SendSim.ini", PathBanCoRoot + a relative key file), so the stored settings need a
			// trailing path separator.
			Global.PathAppData   = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAppData);
			Mibelix.Banco.NetClient.Log.Add("  AppData="+Global.PathAppData);
			
            Log.Add("MIBELIX-BanCo-Version: " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.VersionDB));
			
            // Only the presence of this file matters; its content is never read.
            if (File.Exists(Global.PathAppData + "SendSim.ini"))
            {
                Log.Add("  SendSim = true!!!");
                gSendSim = true;
            }

			// DebugLog
			if (Global.DebugLog == false)
			{
				// Debug logging is only switched on in this constructor, never off. If another
				// instance or LoginUser already enabled it, the log path set then is kept.
				Global.DebugLog = MibelixOption.GetFlag(MibelixOption.mibelixFlags.logging);
				if (Global.DebugLog == true)
				{
					Global.PathLog  = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathLog)+"MibelixNet.Log";
				}
			}

			Log.Add("");
			Log.Add("___________________________");
			Log.Add("MibelixNet gestartet");

			// Versionsnummer
			System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
			// The product version of the executing assembly is logged together with the EBICS
			// library's assembly version, so each log records which builds were running.
			System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(asm.Location);
			string versionName = versionInfo.ProductVersion;

			Log.Add("DLL-Version: "+versionName);
            Log.Add("Sub-Version: " + typeof(Subsembly.EBICS.EbicsVersion).Assembly.GetName().Version.ToString());

            User = new clsUser(Global.PathBanCoRoot);
			Log.Add(" PathRoot="+Global.PathBanCoRoot);

            // ServicePointManager is process-wide, so this callback applies to every HTTPS request
            // in the process. The += runs on each construction, so every new MibelixNet adds one
            // more copy of the same check.
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateServerCertificate);

		}


		// Destruktor
		~MibelixNet()
		{
			// Runs on the finalizer thread. It flushes and detaches the listener and swallows
			// every exception, because there is nowhere to report one from here.
			try
			{
				if(aListener!=null)
				{
					System.Diagnostics.Trace.Flush(); 
					System.Diagnostics.Trace.Listeners.Remove(aListener);
					aListener.Flush(); 
					aListener.Close(); 
					aListener = null;
				}
			}
			catch { } // Fehler ignorieren
		}


        /// <summary>
        /// Accepts a server certificate when there are no policy errors at all. Otherwise it
        /// accepts only when the issuer name contains one fixed bank name and the sender is an
        /// HttpWebRequest whose address equals one fixed EBICS URL. The comparison is an exact
        /// string match, so a different path, port or trailing slash is refused. A
        /// non-HttpWebRequest sender with errors is always refused.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            // akzeptieren nur bei Postbank und mit Konto-URL
            if (certificate.Issuer.Contains("Postbank"))
            {
                HttpWebRequest request = sender as HttpWebRequest;
                if (request != null)
                {
                    if (request.Address.ToString() == "https://ebics-tpb.postbank.de/tristan/ebics")
                    {
                        return true;
                    }
                }
            }

            // hier liegt ein Fehler vor
            return false;
        }

        /// <summary>
        /// Clear: all saved infos are deleted
        /// </summary>

        public void Clear()
		{
			// Only drops the shared database reference. The log, User and listener are untouched,
			// and later queries through Global.DbConn would run against null until a connection is
			// set again.
			Log.Add("MibelixNet: Clear");

            if (Global.DbConn != null)
            {
                Log.Add("MibelixNet: Clear: DbConn = null");
                Global.DbConn = null;
            }
        }

		/// <summary>
		/// Send: all pending requests are sent
		/// </summary>
        /// 

        public bool Send(int Status)
        {
            // Same as Send(Status, false), so the "no orders" message box is shown when nothing is
            // pending.
            return Send(Status, false);
        }

        /// <summary>
        /// Groups every account with sendable outbox orders of the given Status by BankID into a
        /// clsBanken list, then hands the list to the connection form through ShowConnWin. Returns
        /// false when nothing can be sent. True only means the list was handed over; success of the
        /// individual sends is decided later in AsyncSendBanken.
        /// </summary>
        public bool Send(int Status, bool bSendHbci)
        {
			// Prozedur-Variablen
			bool bEbics      = true;
			bool bLogFinish  = true;
        	List<int> Banken = null;
			
			Log.Add("  Send Status " + Status.ToString());

			// Benutzer anmelden
			if (LoginUser() == false)
			{
			    Log.Add(" LoginUser = False -> EXIT Send");
				return false;
			}

			// Banken zusammenstellen
			Log.Add("Konten auslesen");
			clsKonten kontoListe = new clsKonten(Global.DbConn, false, bSendHbci);

			clsBanken anchor     = new clsBanken();

			Log.Add("Konten-Schleife");
			// For each account the identifiers are registered with the rights module, the orders
			// this user may send are counted, and the count is added to anchor.Requests.
			// Conn_Progress later uses that total as the denominator of the progress percentage.
			foreach (KontoDaten Konto in kontoListe)
			{
				int KontoID = Konto.KontoID;
                MibelixOption.Rechte.SetKontoID(KontoID, Konto.BLZ_Konto,Konto.KontoNummer, Konto.UnterKonto, false);

				Banken = new List<int>();
				int AnzAuftr = CountRequests(KontoID, Status, Banken);
				anchor.Requests += AnzAuftr;
				Log.Add("Konto " + Konto.KontoNummer + " Aufträge: " + AnzAuftr.ToString());

				if (AnzAuftr > 0)
				{
					// Bank in Banken suchen oder neu aufnehmen
					bool Found = false;
					// Linear search keeps one entry per BankID. An account whose bank is already
					// listed adds its count and itself to that entry. Example: two accounts of
					// bank 7 with 3 and 2 orders give one entry with AnzAuftr 5 and two Konten.
					foreach (clsBankDaten Bank in anchor)
					{
						if (Bank.BankID == Konto.BankID)
						{
							Found = true;
							Bank.AnzAuftr = Bank.AnzAuftr + AnzAuftr;
							Bank.Konten.Add(Konto);
							break;
						}
					}
					if (Found == false)
					{
						clsBankDaten NewBank = new clsBankDaten();
						NewBank.BankID = Konto.BankID;
						NewBank.Konten.Add(Konto);
						NewBank.AnzAuftr = AnzAuftr;
						// BankID 0 means there is no BankDaten row to read. Such an account only
						// receives a name and mode when its type is PayPal; otherwise the entry
						// keeps its default mode.
						if (NewBank.BankID != 0)
						{
							RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + Konto.BankID.ToString(), Global.DbConn);
							// Name and mode are copied only when the recordset reports state 1.
							// The stored Sicherheitsmodus decides whether AsyncSendBanken routes
							// this bank to PayPalSend, to EbicsSendOrders, or to neither.
							if (rs.State() == 1)
							{
								NewBank.BankName = rs.GetValue("BankName");
								NewBank.Modus = (HbSecModus)rs.GetLong("Sicherheitsmodus");
								bEbics = false;
							}
						}
                        else if (Konto.KontoTyp == mibelixKontoTyp.Paypal)
                        {
                            NewBank.Modus = HbSecModus.PayPal;
                            NewBank.BankName = "PayPal";
                        }
						anchor.Add(NewBank);
					}
				}
			}
			// With bSendHbci set, an empty list returns false without a message box.
			if (anchor.Count == 0)
			{
				Log.Add("BanksToSend = 0");
                if (!bSendHbci)
					MessageBox.Show("Es gibt keine EBICS- oder PayPal-Aufträge, die gesendet werden können.", "MibelixNet");
				return false;
			}

			// Connection-Fenster aufrufen
			Log.Add("Conn-Win anzeigen");

			if(bEbics==true)
                bLogFinish = MibelixOption.GetFlag(MibelixOption.mibelixFlags.LogFinish);

			// ShowConnWin creates the form with the list and Status and starts its DoSend; the
			// sending itself happens behind that call, not in this method.
			ShowConnWin(anchor, Status);

			return true;
		}

		/// <summary>
		/// Einrichten eines neuen Zugangs
		/// </summary>

		public bool Einr()
		{
			// Interactive first-time setup. It runs the library's contact wizard, stores the new
			// contact in a .contact file and in BankDaten, and downloads the account list with HKD
			// right away when the bank keys already came back. Every exit path calls FinishLog so
			// the collected trace reaches the log.
			try
			{
                // Prozedur-Variablen
                int BankID = 0;

                Log.Add("EBICS-Einrichtung starten");
				
				// Benutzer anmelden 
				if (LoginUser() == false) return false;

                // Only when extended logging is not yet on: a listener is added and its written
                // lines are forwarded to Log.Add immediately, in addition to the collected trace
                // that FinishLog appends.
                if (!Global.ExtendedLog)
                {
                    Log.Add("  Trace + ExtendedLog aktivieren");
                    aListener = new LoggingTraceListener();
                    System.Diagnostics.Trace.Listeners.Add(aListener);
                    aListener.WriteLineEvent += Log.Add;
                    Global.ExtendedLog = true;
                }

				// EBICS ContactWizard - Neuen Zugang anlegen
				EbicsWizard aWizard;
                MibelixContactFolder aContactFolder = new MibelixContactFolder();
				aWizard = new EbicsWizard(aContactFolder);
				
				Log.Add("Wizard starten");
				// Returns null when the wizard is cancelled; nothing has been stored at that
				// point.
				EbicsContact contact = aWizard.NewContact(null, null, "MIBELIX-BanCo EBICS-Einrichtung");
				
				Log.Add(aWizard.TraceText);
				
				if (contact == null)
				{
					Log.Add("Einrichtung abgebrochen");
					FinishLog();
					return false;
				}
				
				// File first, then database. A failed file save is only logged, while a failed
				// database save yields BankID 0 and ends the setup with false.
				EbicsSaveContactToFile(contact);
				BankID = EbicsSaveContactToDB(contact);
				
				if (BankID != 0)
				{
					// Both bank keys present means the key exchange has already been answered, so
					// accounts can be fetched now. Without them the user is told to synchronise
					// the access once the bank has activated it, and the method returns true.
					if (contact.BankAuthenticationPubKey != null && contact.BankEncryptionPubKey != null)
					{
						InitConnWin();
						// Show is non-modal, so the status texts of the following steps appear in
						// the open form. The form is closed and Global.frmConn cleared on both
						// exits below.
						Global.frmConn.Show();
						
						ShowAktion("Konten abrufen");
						clsBankDaten Bank = new clsBankDaten();
						Bank.BankID = BankID;
						Bank.Modus  = HbSecModus.EBICS;
                        // The wizard's medium type decides Bank.Medium: File means a key file on
                        // disk, every other type a chip card.
                        if (contact.SecurityMediumType == EbicsSecurityMediumType.File)
                            Bank.Medium = clsBankDaten.eMedium.Disk; else
                            Bank.Medium = clsBankDaten.eMedium.Chip;
                        Bank.BankName = contact.ContactName;

						// Sicherheitsmedium holen + vorhandene PIN übernehmen
						IEbicsSecurityMedium secMedium = EbicsGetSecMedium(contact, Bank); // Sicherheitsmedium lesen
						if (secMedium == null)
						{
							Log.Add("  secMedium == null: EXIT");
							FinishLog();
							Global.frmConn.Close();
							Global.frmConn = null;
							return false; 
						}

                        // EbicsGetSecMedium has already opened the medium and authenticated it
                        // with the PIN. HKD writes the downloaded accounts into the Konten table
                        // through SaveKontenToDB.
                        bool aBool = EbicsSendHKD(BankID, contact, secMedium); // Konten holen

						Log.Add("  Result = " + aBool.ToString());
						FinishLog();
						Global.frmConn.Close();
						Global.frmConn = null;
						return aBool;
					}
					else MessageBox.Show("Die Einrichtung des Zugangs war erfolgreich. Sobald dieser vom Institut freigeschaltet ist, können Sie den Zugang in MIBELIX-BanCo über 'Verwalten > Konten > Zugänge/Medien' synchronisieren.", "MIBELIX-BanCo");
					FinishLog();
					return true;
				}
				else
				{
					Log.Add("  BankID = 0: EXIT");
					FinishLog();
					return false;
				}
			}
			catch(Exception ex)
			{
				Log.Add("  Einr: Fehler: " + ex.ToString());
				FinishLog();
				return false;
			}
		}

        /// <summary>
        /// Neues Medium einrichten
        /// </summary>

        public int NeuesMedium()
        {
            // Prozedur-Variablen
            int BankID = 0;

            // Works like Einr but writes no .contact file and downloads no accounts. It returns
            // the new or matched BankID, or 0 on cancel, failure or exception. The listener added
            // here is not hooked to Log.Add, so its text reaches the log only through FinishLog.
            try
            {
                Log.Add("EBICS: neues Medium");
                if (LoginUser() == false) return 0;

                if (!Global.ExtendedLog)
                {
                    Log.Add("  Trace + ExtendedLog aktivieren");
                    aListener = new LoggingTraceListener();
                    System.Diagnostics.Trace.Listeners.Add(aListener);
                    Global.ExtendedLog = true;
                }

                // EBICS ContactWizard - Neuen Zugang anlegen
                EbicsWizard aWizard;
                MibelixContactFolder aContactFolder = new MibelixContactFolder();
                aWizard = new EbicsWizard(aContactFolder);

                Log.Add("Wizard starten");
                EbicsContact contact = aWizard.NewContact(null, null, "MIBELIX-BanCo EBICS-Einrichtung");

                if (contact == null)
                {
                    Log.Add("Einrichtung abgebrochen");
                    FinishLog();
                    return 0;
                }
                // EbicsSaveContactToDB matches an existing BankDaten row by user ID and host ID,
                // so running the wizard again for the same user updates that row instead of adding
                // a new one.
                BankID = EbicsSaveContactToDB(contact);

                if (BankID != 0)
                {
                    if (contact.BankAuthenticationPubKey != null && contact.BankEncryptionPubKey != null)
                    {
                        MessageBox.Show("Das Medium wurde erfolgreich angelegt.", "MIBELIX-BanCo");
                    }
                    else MessageBox.Show("Das Medium wurde erfolgreich angelegt. Sobald dieser Zugang vom Institut freigeschaltet ist, können Sie das Medium synchronisieren und dann verwenden.", "MIBELIX-BanCo");
                    
                    FinishLog();
                    return BankID;
                }
                else
                {
                    Log.Add("  BankID = 0: EXIT");
                    FinishLog();
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Log.Add("  Einr: Fehler: " + ex.ToString());
                FinishLog();
                return 0;
            }
        }


		/// <summary>
		/// Parameter abrufen
		/// </summary>

		public bool Params(int KontoID)
		{
			// Benutzer anmelden
			if (LoginUser() == false) return false;

			Log.Add("EBICS-Parameter abrufen");

			// ShowConnWin() uses ShowDialog, which returns only after the window is closed; the
			// parameter download below therefore runs after the form is gone.
			ShowConnWin();

			// EBICS-Parameter abrufen
			ShowAktion("EBICS-Parameter abrufen");

            // Liste der Konten
            clsKonten kontoListe = new clsKonten(Global.DbConn);
			// Liste der Banken, die angefordert werden sollen (hier: nur 1)
			clsBankDaten BankToSend = new clsBankDaten();

			// Scans all accounts for KontoID and returns false when none matches. For the matching
			// account, its bank gets an HPD request first and an HKD download only if HPD returned
			// data.
			foreach (KontoDaten Konto in kontoListe)
			{
				if (Konto.KontoID == KontoID)
				{
					Log.Add("Kontakt lesen und setzen");
					BankToSend.BankID = Konto.BankID;
					// EbicsLeseKontakt also fills BankToSend's name, mode, medium and PIN, which
					// EbicsGetSecMedium relies on next.
					EbicsContact contact = EbicsLeseKontakt(BankToSend);
					if (contact == null) return false;

					IEbicsSecurityMedium Sicherheitsmedium = EbicsGetSecMedium(contact, BankToSend);
					if (Sicherheitsmedium == null)
					{
						Log.Add("  secMedium == null: EXIT");
						return false;
					}

					// BPD (HPD) holen 
					bool bSucc1 = EbicsSendHPD(Konto.BankID, contact, Sicherheitsmedium);

                    if (bSucc1)
                        bSucc1 = EbicsSendHKD(Konto.BankID, contact, Sicherheitsmedium);

					FinishLog();
					return bSucc1;
				}
			}

			return false;
		}

		/// <summary>
		/// Protokoll von der Bank abrufen
		/// </summary>

		public bool Protokoll(int BankID, string VonDatum, string BisDatum)
		{
			try
			{
				Log.Add("EBICS-Protokoll abrufen");
				if (LoginUser() == false) return false;

                // The dates are passed through Global because EbicsSendPTK reads
                // Global.ProtokollVonDatum and Global.ProtokollBisDatum instead of parameters. A
                // value that is not exactly 8 characters long falls back to the default range
                // there.
                Global.frmConn = new frmConnection(this.SendFinished, this, null, 0);

				Global.ProtokollVonDatum = VonDatum;
				Global.ProtokollBisDatum = BisDatum;

				Global.frmConn.DoProtokoll(this, BankID);

                return true;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "EBICS.Protokoll");
                return false;
            }
		}

		/// <summary>
		/// Ordner-Tabelle eines Kontakts abrufen
		/// </summary>

		public bool AsyncGetKonten(int BankID)
		{
			// Worker behind the "sync" mode of SendAsync. It reads the contact, opens the medium
			// and downloads the account list with HKD, showing a success box only on true. It does
			// not call LoginUser; Sync does that before handing over to the form.
			try
			{
				clsBankDaten BankToSend = new clsBankDaten();
				BankToSend.BankID = BankID;

				EbicsContact contact = EbicsLeseKontakt(BankToSend);
				if (contact == null) 
				{
					Log.Add("  contact == null: EXIT");
					return false;
				}

				IEbicsSecurityMedium Sicherheitsmedium = EbicsGetSecMedium(contact, BankToSend);
				if (Sicherheitsmedium == null)
				{
					Log.Add("  secMedium == null: EXIT");
					return false;
				}
				
                bool bAbruf = EbicsSendHKD(BankID, contact, Sicherheitsmedium); // Konten abrufen 

				Log.Add("  Result = " + bAbruf.ToString());
                if (bAbruf == true)
				{
					MessageBox.Show("Aktualisierung des Zugangs erfolgreich", "MIBELIX-BanCo");
				}
				return bAbruf;
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				MessageBox.Show("Beim Abruf der Konten ist folgender Fehler aufgetreten:\n" + ex.ToString());
				return false;
			}
		}

        /// <summary>
        /// Bankschlüssel holen + Ordner-Tabelle abrufen
        /// </summary>

        public bool SyncBankKeys(int BankID, bool bExitEXE)
        {
            // Only logs in and hands BankID and bExitEXE to the form's DoSyncBankKeys. True means
            // the hand-over worked, not that the keys were synchronised.
            try
            {
                Log.Add("  SyncBankKeys: BankID = " + BankID.ToString());
                if (LoginUser() == false) return false;

                Global.frmConn = new frmConnection(this.SendFinished, this, null, 0);
                Global.frmConn.DoSyncBankKeys(this, BankID, bExitEXE);

                return true;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Konten ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }
        }

		/// <summary>
		/// Worker behind the "bankkeys" mode: the same contact and medium steps as AsyncGetKonten,
		/// followed by EbicsGetBankKeys.
		/// </summary>
		public bool AsyncGetBankKeys(int BankID)
		{
			try
			{
				clsBankDaten BankToSend = new clsBankDaten();
				BankToSend.BankID = BankID;
				
				EbicsContact contact = EbicsLeseKontakt(BankToSend);
				if (contact == null) 
				{
					Log.Add("  contact == null: EXIT");
					return false;
				}
				
				IEbicsSecurityMedium Sicherheitsmedium = EbicsGetSecMedium(contact, BankToSend);
				if (Sicherheitsmedium == null)
				{
					Log.Add("  secMedium == null: EXIT");
					return false;
				}
				
                if(EbicsGetBankKeys(BankID, contact, Sicherheitsmedium)==true) // Bankkeys abrufen 
				{
					MessageBox.Show("Abruf der Bankschlüssel erfolgreich", "MIBELIX-BanCo");
                    return true;
                }
				return false;
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				MessageBox.Show("Beim Abruf der Bankschlüssel ist folgender Fehler aufgetreten:\n" + ex.ToString());
				return false;
			}
		}


		/// <summary>
		/// Downloads the bank's public keys (HPB). Once EbicsAdmin.AcceptBankKeys returns true for
		/// the authentication and encryption key, the contact with its new keys is written back to
		/// BankDaten. Success also requires that the save lands on the same BankID; a different ID
		/// means the user/host pair matched another row or a new row was added, and false is
		/// returned.
		/// </summary>
		private bool EbicsGetBankKeys(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
		{
			try
			{
				ShowProgress("Öffentliche Bankschlüssel holen");
                Log.Add("  EbicsSendSyncBankKeys");

				EbicsOrderHPB aHPB   = new EbicsOrderHPB();
				Log.Add("    Send");

				EbicsTransportWin32 aTransport = new EbicsTransportWin32();
				// The order object evaluated afterwards is the one DownloadBankKeys returns, which
				// replaces the reference to the order just sent.
				contact.Send(aHPB, secMedium, aTransport);
				aHPB = contact.DownloadBankKeys(secMedium, aTransport);

				Log.Add("Trace:");
				Log.Add(aHPB.TransactionTraceText);

				if(aHPB!=null)
					Log.Add("    aHPB.Success = "+aHPB.Success);
				if (aHPB != null && aHPB.Success)
				{
					if (aHPB.AuthenticationPubKeyInfo != null && aHPB.EncryptionPubKeyInfo != null)
					{
						Log.Add("    AcceptBankKeys");
                        if (EbicsAdmin.AcceptBankKeys(contact, aHPB.AuthenticationPubKeyInfo, aHPB.EncryptionPubKeyInfo))
                        {
                            ShowProgress("erfolgreich");

							Log.Add("  SaveContactToDB");
							int aBankId = EbicsSaveContactToDB(contact);
                            if (BankID == aBankId)
                            {
                                Log.Add("  Result = success");
                                return true;
                            }
                            else
                            {
                                Log.Add("  Success, aber BankID neu: EXIT");
                                return false;
                            }
                        }
						else
						{
							Log.Add("  BankKeys wurden nicht akzepiert");
							return false;
						}
					}
				}
				// Fehler
				if (aHPB.TechnicalReturnCode.ReturnCode == "061001")
				{
                    MessageBox.Show("Der Zugang ist vom Institut noch nicht freigeschaltet", "MIBELIX-BanCo");
				}
				else
				{
                    MessageBox.Show("Beim Abruf der Bankschlüssel trat ein Fehler auf. Eventuell ist der Zugang vom Institut noch nicht freigeschaltet.", "MIBELIX-BanCo");
				}

				Log.Add("  TechnicalReturnCode: " + aHPB.TechnicalReturnCode.ToString());
				Log.Add("  BusinessReturnCode: "  + aHPB.BusinessReturnCode.ToString());
                Log.Add("  BankKeys null: EXIT");

                return false;
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				MessageBox.Show("Beim Abruf der Bankschlüssel ist folgender Fehler aufgetreten:\n" + ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Worker behind the "keysync" mode. Bank keys are fetched first, and the account download
		/// runs only if the keys were accepted and stored under the same BankID.
		/// </summary>
		public bool AsyncGetKeysAndSync(int BankID)
		{
			try
			{
				ShowStatus("Bankschlüssel holen");

				clsBankDaten BankToSend = new clsBankDaten();
				BankToSend.BankID = BankID;
				
				EbicsContact contact = EbicsLeseKontakt(BankToSend);
				if (contact == null) 
				{
					Log.Add("  contact == null: EXIT");
					return false;
				}
				
				IEbicsSecurityMedium Sicherheitsmedium = EbicsGetSecMedium(contact, BankToSend);
				if (Sicherheitsmedium == null)
				{
					Log.Add("  secMedium == null: EXIT");
					return false;
				}
				
				Log.Add("  EbicsSendSyncBankKeys");
				if(EbicsGetBankKeys(BankID, contact, Sicherheitsmedium)==true) // Bankkeys abrufen 
				{
					bool bAbruf = EbicsSendHKD(BankID, contact, Sicherheitsmedium);
					Log.Add("  Result = "+bAbruf);
					if (bAbruf == true)
					{
						MessageBox.Show("Synchronisierung des Zugangs erfolgreich");
					}
					return bAbruf;
				}
				return false;
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				MessageBox.Show("Bei der Synchronisierung des Zugangs ist folgender Fehler aufgetreten:\n" + ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// EBICS-Kundensystem-Protokoll
		/// </summary>

		public bool AsyncProtokoll(int BankID)
		{
			// Worker behind the "protokoll" mode: a PTK download over the date range that
			// Protokoll left in Global.
			try
			{
				ShowAktion("EBICS-Protokoll abrufen");

				clsBankDaten BankToSend = new clsBankDaten();
				BankToSend.BankID = BankID;

				Log.Add("Kontakt lesen und setzen");
				EbicsContact contact = EbicsLeseKontakt(BankToSend);
				if (contact == null) return false;

				IEbicsSecurityMedium Sicherheitsmedium = EbicsGetSecMedium(contact, BankToSend);
				if (Sicherheitsmedium == null)
				{
					Log.Add("  secMedium == null: EXIT");
					return false;
				}

				// EBICS-Protokoll holen
				bool bSucc2 = EbicsSendPTK(BankID, contact, Sicherheitsmedium);

				FinishLog();
				return bSucc2;
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				MessageBox.Show("Bei der Synchronisierung des Zugangs ist folgender Fehler aufgetreten:\n" + ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Konten/Ordner aktualisieren
		/// </summary>
		/// <param name="BankID"></param>
		/// <returns></returns>

		public bool Sync(int BankID)
		{
            // Hands the account update to the connection form, which runs the work; the method
            // returns true right after the hand-over.
            if (LoginUser() == false) return false;

            Log.Add("HKD - Konten/Zugang aktualisieren");
            Global.frmConn = new frmConnection(SendFinished, this, null, 0);
            Global.frmConn.DoSync(this, BankID);

			return true;
		}

		public bool BankKeysAndSync(int BankID)
		{
            // Same hand-over pattern as Sync, for fetching bank keys followed by the account
            // update.
            if (LoginUser() == false) return false;

            Log.Add("BankKeys and Sync");
            Global.frmConn = new frmConnection(SendFinished, this, null, 0);
            Global.frmConn.DoBankKeysAndSync(this, BankID);

			return true;
		}

		/// <summary>
		/// Zugang - PIN ändern
		/// </summary>
		public bool ChangePIN(int BankID)
		{
			// The library's password dialog gets Global.frmConn as owner and the contact as read
			// from the database; the medium is not opened beforehand.
			if (LoginUser() == false) return false;

			Log.Add("ChangePIN");
			clsBankDaten BankToSend = new clsBankDaten();
			BankToSend.BankID = BankID;

			EbicsContact contact = EbicsLeseKontakt(BankToSend);

			bool Flag = EbicsChangePasswordForm.ChangePassword(Global.frmConn, "PIN ändern", contact);
			return Flag;
		}

		public void PrintIniBrief(int BankID)
		{
			if (LoginUser() == false) return;

			Log.Add("Print INI");
			clsBankDaten BankToSend = new clsBankDaten();
			BankToSend.BankID = BankID;

			EbicsContact contact = EbicsLeseKontakt(BankToSend);
			if (contact == null) return;

			// AdoptSecurityMedium runs first so the contact carries the user keys from the opened
			// medium when the INI letter is generated from it.
			IEbicsSecurityMedium Sicherheitsmedium = EbicsGetSecMedium(contact, BankToSend);
			if (Sicherheitsmedium == null)
			{
				Log.Add("  secMedium == null: EXIT");
				return;
			}
			contact.AdoptSecurityMedium(Sicherheitsmedium);
			EbicsAdmin.GenerateUserKeysIniLetter(contact);
		}

        /// <summary>
        /// Schlüssel-Upgrade des Mediums
        /// </summary>

        public void UpgradeKeys(int BankID)
        {
            Log.Titel = "EBICS Schlüsseländerung";
            Log.Add("Upgrade Keys");

            if (LoginUser() == false) return;

            // Raises the key length through EbicsAdmin.UpgradeKeys, with a freshly shown
            // connection form as owner window. A successful order is persisted by writing the
            // contact, including its new keys, back to BankDaten. No order and an unsuccessful
            // order show the same advice text.
            clsBankDaten BankToSend = new clsBankDaten();
            BankToSend.BankID = BankID;

            EbicsContact contact = EbicsLeseKontakt(BankToSend);

            IEbicsSecurityMedium Sicherheitsmedium = EbicsGetSecMedium(contact, BankToSend);

            contact.AdoptSecurityMedium(Sicherheitsmedium);
            Log.Add("UpgradeKeys - showForm");
            frmConnection frm = new frmConnection(null, this, null, 0);
            frm.Show();
            frm.Text = "Schlüssel-Länge erhöhen";
            Log.Add("Upgrade Keys aufrufen");

            EbicsOrder order = EbicsAdmin.UpgradeKeys(frm, contact);
            if (order == null)
            {
                Log.Add("UpgradeKeys nicht erfolgreich - order == null");
                MessageBox.Show("Schlüssel-Länge erhöhen war nicht erfolgreich." + Environment.NewLine +
                                "Bei generellen Problemen oder wenn Sie EBICS-Version 2.3 nutzen, müssen Sie den Zugang bei der Bank zurücksetzen lassen und neue Schlüssel einreichen.", "Schlüssel-Länge erhöhen");
            }
            else
            {
                if (order.Success)
                {
                    Log.Add("UpgradeKeys erfolgreich - Write Contact to DB");
                    EbicsSaveContactToDB(contact);
                }
                else
                {
                    MessageBox.Show("Schlüssel-Länge erhöhen war nicht erfolgreich." + Environment.NewLine +
                                    "Bei generellen Problemen oder wenn Sie EBICS-Version 2.3 nutzen, müssen Sie den Zugang bei der Bank zurücksetzen lassen und neue Schlüssel einreichen.", "Schlüssel-Länge erhöhen");
                    Log.Add("UpgradeKeys nicht erfolgreich");
                    EbicsShowResults(order);
                }
                // The order trace is logged for both outcomes once an order object exists.
                Log.AddEbics("UpgradeKeys", order.TransactionTraceText);
            }

            Log.Add("UpgradeKeys - hideForm");
            frm.Close();
            frm = null;
        }

		public bool SendHVS(int BankID, EbicsOrderDetails details)
		{
			if (LoginUser() == false) return false;

			// ShowConnWin is modal here as well, so the window is already closed when the
			// cancellation request below is sent.
			ShowConnWin();
			ShowAktion("Order stornieren: " + details.OrderID);
			
			clsBankDaten BankToSend = new clsBankDaten();
			BankToSend.BankID = BankID;
			
			Log.Add("Kontakt lesen und setzen");
			
			EbicsContact contact = EbicsLeseKontakt(BankToSend);
			if (contact == null) return false;
			
			IEbicsSecurityMedium Sicherheitsmedium = EbicsGetSecMedium(contact, BankToSend);
			if (Sicherheitsmedium == null)
			{
				Log.Add("  secMedium == null: EXIT");
				return false;
			}
			
			// clsEbicsSend.SendHVS sends the cancellation for details.OrderID with the opened
			// medium; FinishLog follows whatever it returns.
			bool b1 = clsEbicsSend.SendHVS(BankID, contact, Sicherheitsmedium, details);
			
			FinishLog();
			return b1;
			
		}

		/// <summary>
		/// EBICS-VEU-Übersicht
		/// </summary>
		/// <param name="BankID"></param>
		/// <returns></returns>

		public bool SendHVU(int BankID)
		{
			// Benutzer anmelden
			if (LoginUser() == false) return false;

			Log.Add("VEU-Übersicht abrufen");
			
			clsBankDaten BankToSend = new clsBankDaten();
			BankToSend.BankID = BankID;

			Log.Add("Kontakt lesen und setzen");

			EbicsContact contact = EbicsLeseKontakt(BankToSend);
			if (contact == null) return false;

			IEbicsSecurityMedium Sicherheitsmedium = EbicsGetSecMedium(contact, BankToSend);
			if (Sicherheitsmedium == null)
			{
				Log.Add("  secMedium == null: EXIT");
				return false;
			}
			
			bool b1 = clsEbicsSend.SendHVU(BankID, contact, Sicherheitsmedium);

			// The medium is released right after the overview call, since nothing in this method
			// uses it again.
			Sicherheitsmedium.Release();
			FinishLog();
			return b1;
		}

		public bool SendHVZ(int BankID)
		{
            if (LoginUser() == false) return false;

			clsBankDaten BankToSend = new clsBankDaten(); BankToSend.BankID = BankID;

			Log.Add("Kontakt lesen und setzen");

			EbicsContact contact = EbicsLeseKontakt(BankToSend);
			if (contact == null) return false;

			IEbicsSecurityMedium Sicherheitsmedium = EbicsGetSecMedium(contact, BankToSend);
			if (Sicherheitsmedium == null)
			{
				Log.Add("  secMedium == null: EXIT");
				return false;
			}

			// The result list is kept in SignOrders for the caller; the boolean only reports
			// whether anything came back.
			SignOrders = clsEbicsSend.SendHVZ(BankID, contact, Sicherheitsmedium);

			Sicherheitsmedium.Release();
			FinishLog();
			
			return (SignOrders != null);
		}

		public bool GetAndShowSignOrders(int BankID)
		{
			if (LoginUser() == false) return false;

			clsBankDaten BankToSend = new clsBankDaten();
			BankToSend.BankID = BankID;

			Log.Add("Kontakt lesen und setzen");

			EbicsContact contact = EbicsLeseKontakt(BankToSend);
			if (contact == null) return false;

			IEbicsSecurityMedium Sicherheitsmedium = EbicsGetSecMedium(contact, BankToSend);
            if (Sicherheitsmedium == null)
			{
				Log.Add("  secMedium == null: EXIT");
				return false;
			}

			// The VEU view runs with the opened medium, which is released as soon as the call
			// returns.
			clsEbicsSend.GetAndShowVEU(BankID, contact, Sicherheitsmedium);

			Sicherheitsmedium.Release();
			FinishLog();
			
			return true;			
		}

		// Eigenschaften

		public bool ShowDebug
		{
			get { return mShowDebug; }
			set { mShowDebug = value; }
		}

		// Hilfsmethoden
		public bool LoginUser()
		{
            // PathLog neue Version
            if (Global.DebugLog == false)
			{
                // Prepares logging for an action rather than checking any credential. It switches
                // on file logging when a log path is configured, adds a trace listener when the
                // ExtendedLog flag is set, and reads the ParserLog flag. It ends with return true,
                // and none of its statements returns false.
                Global.PathLog  = MibelixOption.Setting.PathLogfile;
                if (string.IsNullOrEmpty(Global.PathLog) == false)
                {
                    Global.DebugLog = true;
                    Log.Add("");
			        Log.Add("_____________________________");
                    Log.Add("MibelixNet - Logging aktiviert");
                }
            }

            // Trace + ExtendedLog aktivieren
            try
            {
                // Each call with this flag set adds a new LoggingTraceListener and points
                // aListener at it; a listener added by an earlier call stays registered in
                // Trace.Listeners.
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.ExtendedLog))
                {
                    Log.Add("  Trace + ExtendedLog aktivieren");
                    aListener = new LoggingTraceListener();
                    System.Diagnostics.Trace.Listeners.Add(aListener);
                    Global.ExtendedLog = true;
                }
            }
            catch(System.Exception ex)
            {
                Log.Add("Trace-FEHLER: " + ex.ToString());
            }

			// Parser-Log aktivieren
            try
            {
                // Parser logging is only ever switched on here; once set, gParserLog stays true
                // for this instance.
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.ParserLog))
                {
                    Log.Add("  Parser-Protokoll aktivieren");
                    gParserLog = true;
                }
            }
            catch(System.Exception ex)
            {
                Log.Add("Parser-Log-FEHLER: " + ex.ToString());
            }

			return true;
		}

		private void LogoutUser()
		{
            User.Logout();
		}

		// Methoden zum Ausgeben des Logs
		public String GetLog()
		{
			return Log.GetLog();
		}

		/// <summary>
		/// Füllt eine MibelixKonto-Struktur aus einem KontoDaten-Konto
		/// </summary>

		private void FillAuftragsKonto(KontoDaten VonKonto, MibelixKonto Konto)
		{
			// Copies number, bank code, currency, IBAN and BIC of the ordering account into the
			// order's own account structure, which the SEPA generator uses for the ordering side.
			Konto.Nummer   = VonKonto.KontoNummer;
			Konto.BLZ      = VonKonto.BLZ_Konto;
			Konto.Waehrung = VonKonto.KontoWährung;
            Konto.IBAN     = VonKonto.IBAN;
			Konto.BIC      = VonKonto.BIC;
		}

		private bool IsRelativePath(string sPath)
		{
            if (sPath == "") return false;
            else if (sPath.Substring(0, 2) == "\\\\") return false; // UNC - Pfad
            else if (sPath.Substring(1, 1) == ":") return false; // Laufwerksangabe (C:)
            else return true;
		}

		/// <summary>
		/// Fills Bank.PIN in three steps: a PIN already set on Bank is kept, else the PIN stored by
		/// SavePin for this BankID is used, else the PIN dialog asks. It returns false only when
		/// the dialog is cancelled. The PIN is not verified here; EbicsGetSecMedium does that by
		/// authenticating the medium.
		/// </summary>
		private bool GetPIN(clsBankDaten Bank, bool bShowSavePin = false)
		{
			Log.Add("  Prüfe, ob PIN gespeichert");
			// PIN holen (erstmalig vorhandene nehmen)
			if (Bank.PIN.Length == 0)
			{
				Bank.PIN = SavePin.GetPin(Bank.BankID);
				if (Bank.PIN.Length == 0)
				{
					clsPIN PinForm = new clsPIN(Bank, false);
					PinForm.ShowDialog();
					if (PinForm.Result() == false)
					{
						Log.Add("  PIN.Result = false");
						return false; 
					}
					Bank.PIN = PinForm.PIN();
				}
			}
			return true;
		}


		/// <summary>
		/// Builds the SEPA XML for one single order from its Aufträge row: the ordering account
		/// comes from Konto, and counterpart, amount, names and purpose come from rs. HKCCS and
		/// HKCSE produce a credit transfer; every other Kennung is built as a direct debit with
		/// mandate data and creditor ID. Any exception returns an empty string, which
		/// EbicsSendSEPASingle treats as "do not send".
		/// </summary>
		public string GeneriereSepaXmlEinzel(KontoDaten Konto, RecordSet rs, string Kennung)
		{
			// Prozedur-Variablen
			string ausfDatum = "";

			try
			{
				// Parser-Init

				MibelixAuftrag Daten = new MibelixAuftrag();
				Daten.Kennung = Kennung;
				// HKCCS executes today; every other Kennung takes the execution date from the
				// AusfDatum column of the row.
				if (Kennung == "HKCCS")
				{
					ausfDatum = MibelixProcs.TodayHbci();
				}
				else
				{
					ausfDatum = rs.GetValue("AusfDatum");
				}
				Daten.AusfDatum = ausfDatum;
				Log.Add("  AusfDatum = " + ausfDatum);

				// Auftraggeber-Konto
				Daten.AuftragGeber = ReplaceUmlaute(Konto.Inhaber.Replace('\t', ' '));

				FillAuftragsKonto(Konto, Daten.Konto);

				// Gegen-Konto
				Daten.GegenKonto.IBAN = rs.GetValue("EmpfKonto");
				Daten.GegenKonto.BIC = rs.GetValue("EmpfBLZ");

				// Betrag
				Daten.Betrag.Wert     = rs.GetValue("Betrag");
				Daten.Betrag.Waehrung = rs.GetValue("Währung");

				// Empfänger + VWZ + ID + Schl
				Daten.Empfaenger      = ReplaceUmlaute(rs.GetValue("Name").Replace('\t', ' '));
				// Tabs become spaces in owner, recipient name and purpose. The purpose is first
				// expanded by AutoText.Get and passed through ReplaceUmlaute before its tabs are
				// replaced.
				Daten.Verwendungszweck= ReplaceUmlaute(AutoText.Get(rs.GetValue("Vwz"))).Replace('\t', ' ');
				Daten.EndToEndID      = rs.GetValue("EndToEndId");
				Daten.TextSchl        = rs.GetValue("TextSchl");
				
				MibelixSepa Sepa; 
				string XML = "";
				
				if (Kennung == "HKCCS")
				{
					Log.Add("  SEPA-Überweisung");
					Sepa = new MibelixSepa(mibelixGutLastKennung.Gutschrift);
					Sepa.Add(Daten);
					XML = Sepa.GenerateXML(mibelixXMLFormat.EBICS, mibelixXMLVersion.Version_08);
				}
				else if (Kennung == "HKCSE")
				{
					Log.Add("  SEPA-Termin-Überweisung");
					Sepa = new MibelixSepa(mibelixGutLastKennung.Gutschrift);
					Sepa.Add(Daten);
					XML = Sepa.GenerateXML(mibelixXMLFormat.EBICS, mibelixXMLVersion.Version_08);
				}
				else
				{
					// Lastschrift
					Log.Add("  Lastschrift - SetzeMandatsDaten");
					// Direct-debit path: the Mandatsref column holds tab-separated mandate fields,
					// which SEPASetzeMandatsDaten spreads onto Daten.
					SEPASetzeMandatsDaten(Daten, rs.GetValue("Mandatsref"));

					try
					{
						// A failing creditor ID read is only logged, and generation continues
						// without it.
						Daten.GläubigerID = rs.GetValue("GläubigerID");
						Log.Add("  Lastschrift - GID = " + Daten.GläubigerID);
					}
					catch(System.Exception ex)
					{
						Log.Add("  Fehler bei Gläubiger-ID: " + ex.Message);
					}

					Sepa = new MibelixSepa(mibelixGutLastKennung.Lastschrift);
					Sepa.Add(Daten);
					XML = Sepa.GenerateXML(mibelixXMLFormat.EBICS, mibelixXMLVersion.Version_08);

					// When the generator returns nothing, its own parser log is copied into this
					// log so the reason can be read there.
					if (string.IsNullOrEmpty(XML))
					{
						Log.Add("XML leer - Parser-Log:");
						Log.Add(Logger.Log);
						Log.Add("");
					}
				
				}
				return XML;
			}
			catch(Exception ex)
			{
				Log.Add("Fehler: " + ex.ToString());
				return "";
			}
		}


        /// <summary>
        /// Replaces the seven German special letters with two-letter spellings when the
        /// EbicsUmlauteErsetzen option is on. Example: "Straße Köln" becomes "Strasse Koeln". With
        /// the option off the text is returned unchanged.
        /// </summary>
        private string ReplaceUmlaute(string text)
        {
            if (mReplaceUmlauteLoaded == false)
            {
                mReplaceUmlaute = MibelixOption.Flag.EbicsUmlauteErsetzen;
                Log.Add("  Umlaute ersetzen = " + mReplaceUmlaute.ToString());
                mReplaceUmlauteLoaded = true;
            }

            if (mReplaceUmlaute)
            {
                string sTemp = text.Replace("ä", "ae");
                sTemp = sTemp.Replace("ö", "oe");
                sTemp = sTemp.Replace("ü", "ue");
                sTemp = sTemp.Replace("Ä", "Ae");
                sTemp = sTemp.Replace("Ö", "Oe");
                sTemp = sTemp.Replace("Ü", "Ue");
                sTemp = sTemp.Replace("ß", "ss");
                return sTemp;
            }
            else
            {
                return text;
            }
        }

		/// <summary>
		/// Splits the stored mandate string at tabs: the first part is the mandate reference, the
		/// second the signature date, the third (if present) the sequence type. Example:
		/// "REF1&lt;tab&gt;S&lt;tab&gt;FRST" sets all three, while "REF1&lt;tab&gt;S" logs a
		/// warning and falls back to RCUR. With no tab at all, reading the second part throws; the
		/// catch logs it and only Mandatsref has been set.
		/// </summary>
		private void SEPASetzeMandatsDaten(MibelixAuftrag Daten, string MandatsDaten)
		{
			try  
			{ 	
				string[] arr;
				arr = MandatsDaten.Split(new char[]{'\t'}); // Separator = Tab
				Daten.Mandatsref = arr[0];
				Daten.DtOfSgntr  = arr[1];
				if (arr.GetUpperBound(0) > 1)
				{
					Daten.SequenceTyp = arr[2];
				}
				else
				{
					Log.Add("Fehlerhafte Mandats-Daten - keine Sequenz");
					Daten.SequenceTyp = "RCUR"; // Fallback
				}
			}
			catch
			{
				Log.Add("Fehlerhafte Mandats-Daten: " + MandatsDaten);
			}
		}

		// Erzeuge den SEPA-XML-code aus Sammel-Tabellen
		// SammelID = ID des zu exportierenden Eintrags

		public string GeneriereSepaXmlSammel(KontoDaten Konto, int SammelID, string Kennung)
		{
			// Prozedur-Variablen
			string ausfDatum = "";
			// Builds one SEPA XML document for a bulk order: the header comes from the
			// Sammelaufträge row with SammelID, one payment entry per SammelEinzel row in ID
			// order. It returns an empty string when either table has no rows, when no entry was
			// added, or on any exception, and EbicsSendSEPASammel treats an empty string as "do
			// not send".
			int pos = 0;
            string EinzelBeschr;
			bool bLS = false;
			MibelixSepa Sepa;

			try
			{
				// Sammelmaster eröffnen
				RecordSet Sammel = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.DbConn);
				if (Sammel.RecordCount == 0)
				{
					Log.Add("  Sammel.RecordCount 0");
					return "";
				}
					
				// Sammeleinzelaufträge eröffnen
				RecordSet Einzel = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString() + " ORDER BY ID", Global.DbConn);
				if (Einzel.RecordCount == 0)
				{
					Log.Add("  Einzel.RecordCount 0");
					return "";
				}

                // The Kennung stored on the bulk order is only logged; the Kennung argument
                // decides credit or debit, the date rule and the order type.
                string SKennung = Sammel.GetValue("Kennung");
                string sSequenz = Sammel.GetValue("Sequenz");
				
				Log.Add("  Kennung Sammel: " + SKennung);
				// Any sequence that is not exactly four characters long, including a missing one,
				// is replaced by RCUR. This value later overrides the per-entry sequence taken
				// from the mandate data.
				Log.Add("  Sammel Sequenz: " + sSequenz);
				// Sequenz sicherstellen
				if(sSequenz==null || sSequenz.Length != 4)
					sSequenz = "RCUR"; // Fallback

				// Prüfen, ob Auftrag eine Sammellastschrift oder Sammelüberweisung ist
				int KID = Sammel.GetLong("KontoID");

				// HKCCM, HKCME and HKIPM build credit transfers. Every other Kennung, including
				// one not listed anywhere, builds a direct debit and switches on the mandate
				// handling in the loop.
				if(Kennung=="HKCCM" || Kennung == "HKCME")
				{
					Sepa = new MibelixSepa(mibelixGutLastKennung.Gutschrift);
					Log.Add("  Gutschrift");
				}
				else if(Kennung=="HKIPM")
				{
					Sepa = new MibelixSepa(mibelixGutLastKennung.Gutschrift);
					Log.Add("  Gutschrift");
				}
				else
				{
					Sepa = new MibelixSepa(mibelixGutLastKennung.Lastschrift);
					Log.Add("  Lastschrift");
					bLS = true;
				}

				// Ausführungsdatum
				if(Kennung=="HKDME" || Kennung == "HKBME" || Kennung == "HKCME" || Kennung == "HKDMC")
				{
					// Only the dated kinds take the execution date from the bulk order, and only
					// when it has 8 characters; otherwise ausfDatum stays empty. All other kinds
					// execute today.
					string sDatum = Sammel.GetValue("AusfDatum");
					if(sDatum.Length == 8)
					{
						Log.Add("  Datum = " + sDatum);
						ausfDatum = sDatum;
					}
				}
				else
				{
					ausfDatum = MibelixProcs.TodayHbci();
				}

				Log.Add("  Einzelaufträge lesen: " + Einzel.RecordCount.ToString());
				while (!Einzel.EOF)
				{
					// pos only numbers the log lines of the entries.
					pos++;
					EinzelBeschr = Einzel.GetValue("Name");

					Log.Add("  " + pos.ToString() + ":" + EinzelBeschr);

					MibelixAuftrag Daten = new MibelixAuftrag();

					Daten.Kennung   = Kennung;
					Daten.RefNr     = Sammel.GetValue("RefNr");
					Daten.AusfDatum = ausfDatum;

					Daten.AuftragGeber = ReplaceUmlaute(Konto.Inhaber);

					// Auftraggeber-Konto
					FillAuftragsKonto(Konto, Daten.Konto);

					// Gegen-Konto
					Daten.GegenKonto.IBAN = Einzel.GetValue("Konto_Empf");
					Daten.GegenKonto.BIC  = Einzel.GetValue("BLZ_Empf");

					// Betrag
					Daten.Betrag.Wert     = Einzel.GetValue("betrag");
					Daten.Betrag.Waehrung = Einzel.GetValue("Währung");

					// Empfänger + VWZ
					Daten.Empfaenger      = ReplaceUmlaute(Einzel.GetValue("Name").Replace('\t', ' '));
					Daten.Verwendungszweck= ReplaceUmlaute(AutoText.Get(Einzel.GetValue("Vwz"))).Replace('\t', ' ');

					if(bLS)
					{
						// The mandate string is split first, then the bulk order's sequence
						// replaces the sequence from the mandate, so all entries of one bulk debit
						// carry the same sequence type.
						SEPASetzeMandatsDaten(Daten, Einzel.GetValue("Mandatsref"));

						try
						{
                            Daten.SequenceTyp = sSequenz;
						}
						catch
						{ }

						try
						{
							// The creditor ID comes from the bulk order, not from the entry.
							Daten.GläubigerID = Sammel.GetValue("GläubigerID");
						}
						catch
						{ }
					}
					Daten.TextSchl = Einzel.GetValue("TextSchl");

					Sepa.Add(Daten);
					Einzel.MoveNext();
				}

				Log.Add("  Einzelaufträge in Parser: " + Sepa.Count);
				if(Sepa.Count > 0)
				{
					// The last argument is true only for HKIPM, the kind that EbicsSendOrders
					// labels as an instant (Echtzeit) bulk transfer.
					return Sepa.GenerateXMLSammel(mibelixXMLFormat.EBICS, mibelixXMLVersion.Version_08, Kennung == "HKIPM");
				}
				else
				{
					return "";
				}
			}
			catch(Exception ex)
			{
				Log.Add("Fehler: " + ex.ToString());
				return "";
			}
		}

		private void InitConnWin()
		{
			InitConnWin(null, 0);
		}

		/// <summary>
		/// Replaces Global.frmConn with a new form on every call. The four forwarding handlers are
		/// attached only if this instance's Progress event has a subscriber at this moment, so a
		/// subscriber added later hears nothing from this form.
		/// </summary>
		private void InitConnWin(clsBanken Banken, int Status)
		{
            // Initialize Events 
            Global.frmConn = new frmConnection(SendFinished, this, Banken, Status);
            if (this.Progress != null)
			{
				Global.frmConn.Progress += new frmConnection.DelProgress(Conn_Progress);
				Global.frmConn.Aktion   += new frmConnection.DelAktion(Conn_Aktion);
				Global.frmConn.Status   += new frmConnection.DelStatus(Conn_Status);
                Global.frmConn.ProgressLastRow += new frmConnection.DelProgress(Conn_ProgressLastRow);
            }
		}

        /// <summary>
        /// Forwards the form's last-row text; the bank list argument is not used.
        /// </summary>
        private void Conn_ProgressLastRow(string text, clsBanken banken)
        {
            if(this.ProgressLastRow!=null)
            {
                this.ProgressLastRow(text);
            }
        }

		/// <summary>
		/// Conn_Status and Conn_Aktion forward form texts to StatusChanged and ShowAction, checking
		/// for subscribers each time they are raised.
		/// </summary>
		private void Conn_Status(string text)
		{
			if(this.StatusChanged!=null)
			{
				StatusChanged(text);
			}
		}

		private void Conn_Aktion(string text)
		{
			if(this.ShowAction!=null)
			{
				ShowAction(text);
			}
		}

		/// <summary>
		/// Turns the form's counters into a percentage with integer arithmetic: 100 * Progress /
		/// Requests. Example: 3 of 12 requests done gives 25, 1 of 3 gives 33. Nothing is raised
		/// when the form passes no bank list.
		/// </summary>
		private void Conn_Progress(string text, clsBanken Banken)
		{
			if (Progress != null)
			{
				if (Banken != null)
				{
					Progress(100 * Banken.Progress / Banken.Requests, text);
				}
			}
		}


		/// <summary>
		/// Modal: ShowDialog blocks until the window is closed, so whatever the caller does next
		/// runs after the window is gone.
		/// </summary>
		private void ShowConnWin()
		{
			InitConnWin();

            Global.frmConn.ShowDialog();
		}

		/// <summary>
		/// Non-modal entry used by Send: the form receives the bank list and Status, and its DoSend
		/// starts the sending.
		/// </summary>
		private void ShowConnWin(clsBanken Banken, int Status)
		{
			InitConnWin(Banken, Status);

            Global.frmConn.DoSend();
		}

		private void CloseConnWin()
		{
            Global.frmConn.Close();
            Global.frmConn = null;
		}

		/// <summary>
		/// The status helpers log first and update the form only when one exists, so they can be
		/// called from paths that run without a window.
		/// </summary>
		private void ShowAktion(string Text)
		{
			Log.Add(Text);
            if (Global.frmConn != null) Global.frmConn.ShowAktion(Text);
		}

		private void ShowProgress(string Text)
		{
			Log.Add(Text);
            if (Global.frmConn != null) Global.frmConn.ShowProgress(Text);
		}

		/// <summary>
		/// ShowStatus also goes through ShowProgress, so a status text appears both as a progress
		/// line and as the status.
		/// </summary>
		private void ShowStatus(string Text)
		{
			ShowProgress(Text);
            if (Global.frmConn != null) Global.frmConn.ShowStatus(Text);
		}

        // Anzahl Aufträge bestimmen
        private int CountRequests(int KontoID, int Status, List<int> Aufträge)
        {
            // Prozedur-Variablen
            int Anzahl = 0;

            // Counts the outbox orders of one account that have the given Status and that the
            // current rights allow, and appends their IDs to Aufträge. Retrieval kinds (HKCAZ,
            // HKKAZ, HKSAL, HKEKA, HKEKP) need the retrieval right, every other listed kind the
            // send right, and a Kennung not in the switch is never counted. Example: two HKCCS and
            // one HKKAZ with only the send right count 2.
            Log.Add("  CountRequests");

            RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = " + KontoID.ToString() + " AND Typ = " + ((int)AuftragTyp.atOutbox).ToString() +
                                         " AND Status = " + ((int)Status).ToString(), Global.DbConn);

            while (!rs.EOF)
            {
                string sKennung = rs.GetValue("Kennung");
                Log.Add("    Kennung = " + sKennung);

                // Recht auf Senden prüfen
                bool bRight = false;
                switch (sKennung)
                {
                    case "HKCAZ":
                    case "HKKAZ":
                    case "HKSAL":
                    case "HKEKA":
                    case "HKEKP":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.GVG_Abruf, KontoID)) { bRight = true; }
                        else
                        {
                            Log.Add("Kein Recht für Abruf von KontoID = " + KontoID.ToString());
                        }
                        break;
                    case "HKSUB":
                    case "HKCCM":
                    case "HKCCS":
                    case "HKCME":
                    case "HKCSE":
                    case "HKIPM":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.GVG_Senden, KontoID)) bRight = true;
                        else Log.Add("Kein Recht für Senden von KontoID = " + KontoID.ToString());
                        break;
                    case "HKDSE":
                    case "HKDSC":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.GVG_Senden, KontoID)) bRight = true;
                        else Log.Add("Kein Recht für Senden von KontoID = " + KontoID.ToString());
                        break;
                    case "HKSLA":
                    case "HKBME":
                    case "HKDMC":
                    case "HKDME":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.GVG_Senden, KontoID)) bRight = true;
                        else Log.Add("Kein Recht für Senden von KontoID = " + KontoID.ToString());
                        break;
                    case "HKAUB":
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.GVG_Senden, KontoID)) bRight = true;
                        else Log.Add("Kein Recht für Senden von KontoID = " + KontoID.ToString());
                        break;
                }
                if (bRight)
                {
                    Anzahl++;
                    int id = rs.GetLong("ID");
                    Aufträge.Add(id);
                }
                rs.MoveNext();
            }

            return Anzahl;
        }

        /// <summary>
        /// EBICS-Kontaktdaten in XML-Datei schreiben
        /// </summary>
        /// <param name="contact"></param>
        private void EbicsSaveContactToFile(EbicsContact contact)
        {
            try
            {
                Log.Add("Schreibe Kontakt in Datei");
                if (contact.SecurityMediumType == EbicsSecurityMediumType.File)
                {
                    Log.Add(contact.ContactName.ToString());
                    string filename = contact.SecurityMediumID + ".contact";
                    Log.Add("  Datei        = " + filename);
                    contact.Save(filename, contact.Version);
                }
                else
                {
                    Log.Add("Chipkarte - nicht schreiben");
                }
            }
            catch (Exception ex)
            {
                Log.Add("  Fehler:" + ex.ToString());
            }

        }

        /// <summary>
        /// EBICS-Kontaktdaten aus XML-Datei auslesen
        /// </summary>
        /// <param name="contact"></param>
        private void EbicsReadContactFromFile(EbicsContact contact)
        {
            // Counterpart of EbicsSaveContactToFile: loads "<medium path>.contact" into the given
            // contact when that file exists; a missing file leaves the contact as it was.
            try
            {
                Log.Add("Lese Kontakt aus Datei");
                if (contact.SecurityMediumType == EbicsSecurityMediumType.File)
                {
                    Log.Add(contact.ContactName.ToString());
                    string filename = contact.SecurityMediumID + ".contact";
                    Log.Add("  Datei        = " + filename);
                    if (System.IO.File.Exists(filename))
                    {
                        Log.Add("  Existiert - Load");
                        contact.Load(filename, contact.Version);
                    }
                }
                else
                {
                    Log.Add("Chipkarte - nicht lesen");
                }

            }
            catch (Exception ex)
            {
                Log.Add("  Fehler:" + ex.ToString());
            }
        }

        /// <summary>
        /// EBICS-Kontaktdaten in der DB speichern
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        private int EbicsSaveContactToDB(EbicsContact contact)
        {
            // Persists a contact in BankDaten and returns its BankID, or 0 on any exception. The
            // row is found by user ID plus host ID through SucheBank, which leaves the recordset
            // positioned on it; otherwise a new row with the next free ID is added. The full
            // contact goes into GVs as base64 of its V24 buffer, which EbicsLeseKontakt reads
            // first; the separate columns are written too, so the per-column read path also finds
            // values.
            try
            {
                Log.Add("Schreibe Kontakt in Datenbank");
                Log.Add(contact.ContactName.ToString());
                int BankID; // neue Bank/Zugang

                RecordSet rs = new RecordSet("SELECT * FROM BankDaten", Global.DbConn); // Bankdatei öffnen

                string UserID = contact.UserID.ToString();
                string BLZ = contact.HostID.ToString();

                if (SucheBank(rs, UserID, BLZ))
                {
                    Log.Add("Kontakt in Datenbank gefunden");
                    BankID = rs.GetLong("ID");
                }
                else
                {
                    Log.Add("Neuer Kontakt");
                    rs.AddNew();
                    BankID = Database.GetNextId("BankDaten", Global.DbConn);
                    rs.SetLong("ID", BankID);
                    rs.SetLong("Flags", 0);
                }

                Log.Add("  BankID       = " + BankID);

                EbicsDataBuffer contactBuf = contact.ToBuffer(EbicsVersion.V24);
                string contactString = contactBuf.ToBase64();
                Log.Add("  WriteContactToGVs: " + contactString.Length);

                rs.SetValue("GVs", contactString);
                rs.SetValue("Benutzerkennung", UserID);
                rs.SetValue("Bankleitzahl", BLZ);

                // BankName is set to the host ID here, for an existing row as well as a new one.
                rs.SetValue("BankName", BLZ); // Zunächst BLZ
                rs.SetValue("MediumName", contact.ContactName);
                rs.SetValue("KundenID", contact.PartnerID);
                rs.SetValue("Kommunikationsadresse", contact.HostURL.ToString());
                rs.SetLong("Sicherheitsmedium", (int)contact.SecurityMediumType);
                rs.SetValue("EbicsVersion", EbicsVersionConverter.ToString(contact.Version));
                
                // Several columns carry EBICS values under other names: HbciVersion holds the
                // EBICS version, Port the authentication version, KeyLen the encryption version
                // and BankLand the signature version, each as the enum's integer.
                // EbicsLeseKontakt's per-column path reads the same columns back.
                rs.SetLong("HbciVersion", (int)contact.Version);
                rs.SetLong("Port", (int)contact.AuthenticationVersion); // Authentiz.-Version abgelegt
                rs.SetLong("Sicherheitsmodus", (int)HbSecModus.EBICS);
                Log.Add("  ContactName  = " + contact.ContactName.ToString());
                Log.Add("  UserID       = " + contact.UserID.ToString());
                Log.Add("  PartnerID    = " + contact.PartnerID.ToString());
                Log.Add("  Version      = " + contact.Version);
                Log.Add("  AuthVersion  = " + contact.AuthenticationVersion);
                Log.Add("  SignVersion  = " + contact.SignatureVersion);
                Log.Add("  EncrVersion  = " + contact.EncryptionVersion);

				if(contact.SecurityMediumType == EbicsSecurityMediumType.File)
				{	
                    Uri uBanCoRoot = new Uri(Global.PathBanCoRoot);
                    Uri uDatei = new Uri(contact.SecurityMediumID);
                    Uri Datei = uBanCoRoot.MakeRelativeUri(uDatei);
                    string DateiString = System.Uri.UnescapeDataString(Datei.ToString()).ToString();

                    rs.SetValue("SicherheitsDatei", DateiString);
					Log.Add("  Datei        = " + DateiString);
				}
				else
				{
					rs.SetValue("SicherheitsDatei", contact.SecurityMediumID);
					Log.Add("  Chipkarte    = " + contact.SecurityMediumID);
				}
				// The PIN column is cleared on every save, so a PIN stored there earlier is gone
				// afterwards.
				rs.SetValue("PIN", "");
				rs.SetLong("KeyLen", (int)contact.EncryptionVersion);
				rs.SetLong("BankLand", (int)contact.SignatureVersion);

				// Bank-Schlüssel sichern
				if (contact.BankAuthenticationPubKey != null && contact.BankEncryptionPubKey != null)
				{
					// The bank keys are serialized into memory, read back as bytes and stored as
					// ASCII strings in BankKey1 (authentication) and BankKey2 (encryption);
					// EbicsLeseKontakt reverses this with Encoding.ASCII.GetBytes and Load. 8096
					// is only the initial capacity; the streams grow as needed.
					MemoryStream aStream1 = new MemoryStream(8096);
					MemoryStream aStream2 = new MemoryStream(8096);
					
					contact.BankAuthenticationPubKey.Save(aStream1, contact.Version);
					contact.BankEncryptionPubKey.Save(aStream2, contact.Version);

					Log.Add("  AuthKey.Leng = " + aStream1.Length);
					Log.Add("  EncrKey.Leng = " + aStream2.Length);

					byte[] byt1 = new byte[aStream1.Length];
					byte[] byt2 = new byte[aStream2.Length];

					aStream1.Seek(0, SeekOrigin.Begin);
					aStream2.Seek(0, SeekOrigin.Begin);

					aStream1.Read(byt1, 0, (int)aStream1.Length);
					aStream2.Read(byt2, 0, (int)aStream2.Length);

					string as1 = Encoding.ASCII.GetString(byt1);
					string as2 = Encoding.ASCII.GetString(byt2);

					Log.Add("  BankKeys in DB setzen");
					rs.SetValue("BankKey1", as1);
					rs.SetValue("BankKey2", as2);
				}
				else
				{
					Log.Add("  BankKeys leer");
					rs.SetValue("BankKey1", "");
					rs.SetValue("BankKey2", "");
				}

				// All fields are written with one Update; an exception anywhere above returns 0,
				// which Einr and NeuesMedium treat as failure.
				rs.Update();
				return BankID;
			}
			catch (Exception ex)
			{
				Log.Add("  Fehler:" + ex.ToString());
				return 0;
			}
		}
        
        /// <summary>
        /// EBICS-Kontaktdaten aus DB (XML) lesen
        /// </summary>
        /// <param name="Bank"></param>
        /// <returns></returns>
		
        private EbicsContact EbicsLeseKontakt(clsBankDaten Bank)
		{
			// Builds an EbicsContact from the BankDaten row of Bank.BankID and fills Bank's
			// display name (only if still empty), mode, medium and PIN on the way. It returns null
			// when there is no such row, and also on any exception, which additionally shows a
			// message box.
			try
			{
				bool bFound = false; // true wenn alle benötigten Werte im XML vorhanden sind

                ShowProgress("Zugangsdaten lesen");
				EbicsContact contact = null;

				Log.Add("Lese Kontakt aus Datenbank");
				RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + Bank.BankID.ToString(), Global.DbConn); // Bankdatei öffnen

				if (rs.RecordCount > 0)
				{
					contact = new EbicsContact();

					if (Bank.BankName == "")
						Bank.BankName = rs.GetValue("BankName"); // Zur Anzeige

					// The mode is set to EBICS whatever the stored Sicherheitsmodus says.
					Bank.Modus  = HbSecModus.EBICS;

					// Erst mal versuchen, vom neuen Format (Kontakt als Buffer in GVs) zu lesen
					string sContact;
					try
					{
						sContact = rs.GetValue("GVs");

						// A GVs value of 50 characters or fewer counts as "no serialized contact",
						// and so does a value that fails to load; both fall through to the
						// per-column format.
						if (sContact != null && sContact.Length > 50 )
						{
							Log.Add("  LoadContactFromGVs: GVs.Length = " + sContact.Length);
							// Read with EbicsVersion.V24, the same version EbicsSaveContactToDB
							// uses when it writes GVs.
							EbicsDataBuffer contactBuf = new EbicsDataBuffer(sContact);
							contact.FromBuffer(contactBuf, EbicsVersion.V24);

							Log.Add("  UserID       = " + contact.UserID);
							Log.Add("  PartnerID    = " + contact.PartnerID);
							Log.Add("  Version      = " + (int)contact.Version);
							Log.Add("  EBICS-Version= " + EbicsVersionConverter.ToString(contact.Version));
							Log.Add("  AuthVersion  = " + contact.AuthenticationVersion);
							Log.Add("  SignVersion  = " + contact.SignatureVersion);
							Log.Add("  EncrVersion  = " + contact.EncryptionVersion);


                            if (contact.SecurityMediumType == EbicsSecurityMediumType.File)
                            {
                                EbicsSetFileName(contact, rs, Bank);
                            }
							else
							{
								Log.Add("  Chipkarte    = " + contact.SecurityMediumID);
								Bank.Medium = clsBankDaten.eMedium.Chip;
							}

							Log.Add("  ContactName  = " + contact.ContactName);
							Log.Add("  Auth-Version = " + contact.AuthenticationVersion);
							bFound = true;
						}
					}
					catch(System.Exception ex)
					{
						Log.Add("  LoadContactFromGVs: " + ex.ToString());
					}

					// wenn dieses nicht klappt, dann altes Format (alle Parameter einzeln in separaten Datenbankfeldern)
					if (bFound == false)
					{
						Log.Add("  LoadContactFromDB einzeln");
						
						contact.UserID    = rs.GetValue("Benutzerkennung");
						contact.HostID    = rs.GetValue("Bankleitzahl");
						contact.ContactName= rs.GetValue("BankName");
						contact.PartnerID = rs.GetValue("KundenID");
						contact.HostURL   = rs.GetValue("Kommunikationsadresse");

						// A stored medium value of 1 means a key file, every other value a chip
						// card.
						if (rs.GetLong("Sicherheitsmedium").ToString() == "1")
							contact.SecurityMediumType = EbicsSecurityMediumType.File;
						else	contact.SecurityMediumType = EbicsSecurityMediumType.Card;
						contact.Version = (EbicsVersion)rs.GetLong("HBCIVersion");
						Log.Add("  Version in DB= " + rs.GetLong("HBCIVersion"));

						Log.Add("  UserID       = " + contact.UserID);
						Log.Add("  PartnerID    = " + contact.PartnerID);
						// Mapping of stored integers to security versions: Port 512 selects X002,
						// else X001; KeyLen 131072 selects E002, else E001; BankLand 2 selects
						// A005, 4 selects A006, anything else A004.
						if (rs.GetLong("Port") == 512)
						{
							contact.AuthenticationVersion = EbicsSecurityCode.X002;
						}
						else
						{
							contact.AuthenticationVersion = EbicsSecurityCode.X001;
						}
						if (rs.GetLong("KeyLen") == 131072)
						{
							contact.EncryptionVersion = EbicsSecurityCode.E002;
						}
						else
						{
							contact.EncryptionVersion = EbicsSecurityCode.E001;
						}
						if (rs.GetLong("BankLand") == 2)
						{
							contact.SignatureVersion = EbicsSecurityCode.A005;
						}
						else if (rs.GetLong("BankLand") == 4)
						{
							contact.SignatureVersion = EbicsSecurityCode.A006;
						}
						else
						{
							contact.SignatureVersion = EbicsSecurityCode.A004;
						}

						Log.Add("  Version      = " + (int)contact.Version);
						Log.Add("  EBICS-Version= " + EbicsVersionConverter.ToString(contact.Version));
						Log.Add("  AuthVersion  = " + contact.AuthenticationVersion);
						Log.Add("  SignVersion  = " + contact.SignatureVersion);
						Log.Add("  EncrVersion  = " + contact.EncryptionVersion);

						if (contact.SecurityMediumType == EbicsSecurityMediumType.File) // Datei
						{
							EbicsSetFileName(contact, rs, Bank);
						}
						else
						{
							contact.SecurityMediumID = rs.GetValue("SicherheitsDatei");
							Log.Add("  Chipkarte    = " + contact.SecurityMediumID);
							Bank.Medium = clsBankDaten.eMedium.Chip;
						}
						Log.Add("  ContactName  = " + contact.ContactName);
						Log.Add("  Auth-Version = " + contact.AuthenticationVersion);

						// Bankschlüssel
						string as1 = rs.GetValue("BankKey1");
						string as2 = rs.GetValue("BankKey2");
						
						// Bank keys are restored only when both strings are non-empty; otherwise
						// the contact is returned without bank keys.
						if (as1 != null && as2 != null && as1.Length>0 && as2.Length > 0)
						{
							byte[] byt1 = Encoding.ASCII.GetBytes(as1);
							byte[] byt2 = Encoding.ASCII.GetBytes(as2);

							MemoryStream aStream1= new MemoryStream(byt1);
							MemoryStream aStream2 = new MemoryStream(byt2);

							EbicsPubKeyInfo key1 = new EbicsPubKeyInfo();
							EbicsPubKeyInfo key2 = new EbicsPubKeyInfo();

							aStream1.Seek(0, SeekOrigin.Begin);
							aStream2.Seek(0, SeekOrigin.Begin);

							key1.Load(aStream1, contact.Version);
							key2.Load(aStream2, contact.Version);

							contact.BankAuthenticationPubKey    = key1;
							contact.BankEncryptionPubKey = key2;
						}
						else
						{
							Log.Add("  keine Bankschlüssel");
						}
					}

					// The PIN column replaces Bank.PIN on every read, so a PIN set on Bank before
					// this call is overwritten. GetPIN falls back to SavePin or the dialog only
					// when this column was empty.
					string PIN = rs.GetValue("PIN");
					Bank.PIN = PIN;
				}

				return contact;
			}

			catch (Exception ex)
			{
				Log.Add("  FEHLER: " + ex.ToString());
				MessageBox.Show("Fehler bei EbicsLeseKontakt:\n"+ex.ToString());
				return null;
			}
		}


        /// <summary>
        /// alle Dateinamen in allen Formen normalisieren für später
        /// </summary>
        /// <param name="contact"> aktueller Kontakt </param>
        /// <param name="rs"> aktueller Datensatz </param>
        /// <param name="Bank"> aktuelle Bank </param>
        private void EbicsSetFileName(EbicsContact contact, RecordSet rs, clsBankDaten Bank)
        {
            // Resolves the key-file path for a file medium. The path in BankDaten wins over the
            // one in the contact, a relative path is made absolute against PathBanCoRoot, and the
            // file is probed with the older file medium first and the SMB key-file medium second.
            // When only the SMB medium reads it, its class name is recorded in
            // contact.SecurityMediumClassName. Errors show a message box and are not passed on.
            try
            {
                // alle Dateinamen in allen Formen normalisieren für später
                string sDatei = rs.GetValue ("Sicherheitsdatei");
                Log.Add("  Datei in DB = " + sDatei);
                if(string.IsNullOrWhiteSpace(sDatei))
                {
                    Log.Add("Pfad leer - verwende Pfad aus contact: " + contact.SecurityMediumID);
                }
                else
                {
                    contact.SecurityMediumID = sDatei;
                }
                
                if (IsRelativePath(contact.SecurityMediumID))
                    {
                        Log.Add ("Pfad relativ zu " + Global.PathBanCoRoot);
                        contact.SecurityMediumID = Path.GetFullPath (Global.PathBanCoRoot + contact.SecurityMediumID);
                    }
				Log.Add("  Datei       = " + contact.SecurityMediumID);
				
				// check Datei
				bool Success;
				IEbicsSecurityMedium media = new EbicsSecurityMediumFile();
				Success = media.Select(contact.SecurityMediumID);
				if(Success)
				{
					Log.Add("  Altes Format (.ses)");
				}
				else
				{
					media = new EbicsSecurityMediumFileSMB();
					Success = media.Select(contact.SecurityMediumID);
					if (Success)
					{
						Log.Add("  SMB-Format (.key)");
                        contact.SecurityMediumClassName = media.GetType().FullName;
					}
					else
					{
						Log.Add("  Unbekanntes Datei-Format!");
					}
				}
				// The probe medium is released in every case; the medium used for signing is
				// created separately in EbicsGetSecMedium.
				media.Release();
				Bank.Medium = clsBankDaten.eMedium.Disk;
				Bank.Datei = contact.SecurityMediumID;
				
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString(), "EbicsSetFileName");
		}
		}

		/// <summary>
		/// Liefert ein offenes Sicherheitsmedium zurück
		/// </summary>

		private IEbicsSecurityMedium EbicsGetSecMedium(EbicsContact contact, clsBankDaten Bank)
		{
			// Returns an opened, PIN-authenticated security medium, or null after telling the user
			// why: missing key file, cancelled PIN entry, unreadable medium or wrong PIN. On the
			// last two failures the medium is released before returning. On success the caller
			// owns the medium and releases it when done, as EbicsSendOrders does after its loop.
			ShowProgress("Sicherheitsmedium lesen");

			// bei Datei prüfen, ob existiert
			if(contact.SecurityMediumType == EbicsSecurityMediumType.File)
			{
				if(File.Exists(contact.SecurityMediumID) == false)
				{
					Log.Add("  Datei nicht gefunden: " + contact.SecurityMediumID);
					MessageBox.Show("Sicherheitsdatei nicht gefunden:\r\n"+contact.SecurityMediumID, "MIBELIX-BanCo EBICS");
					return null;
				}
				else
				{
					Log.Add("  Datei existiert");
				}
			}

			if(GetPIN(Bank, false) == false)
			{
				Log.Add("  PIN-Eingabe abgebrochen");
				return null; // Exit
			}

			// Sicherheits-Medium (File, Chipkarte) erzeugen + PIN prüfen
			Log.Add("  CreateSecurityMedium");
			IEbicsSecurityMedium secMedium = contact.CreateSecurityMedium();
			
			// Sicherheitsmedium lesen	
			if (secMedium.Select(contact.SecurityMediumID) == false)
			{
				Log.Add("Fehler beim Lesen des Sicherheitsmediums: " + EbicsSecurityMediumError.GetErrorText(contact.SecurityMediumType, contact.SecurityMediumID, secMedium.LastError));      
				MessageBox.Show("Fehler beim Lesen des Sicherheitsmediums:\r\n"+contact.SecurityMediumID, "MIBELIX-BanCo EBICS");
				secMedium.Release();
				return null;
			}
			// Prüfen, ob PIN falsch
			else if (secMedium.Authenticate(Bank.PIN) == false)
			{
				Log.Add("PIN-Fehler: " + EbicsSecurityMediumError.GetErrorText(contact.SecurityMediumType, contact.SecurityMediumID, secMedium.LastError));
				MessageBox.Show("PIN falsch", "EBICS", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				secMedium.Release();
				return null;
			}
			return secMedium;
		}

		/// <summary>
		/// Linear search from the first row. On a match it returns true with the recordset still
		/// positioned on that row, which EbicsSaveContactToDB needs to read the ID and update that
		/// row; on false the cursor is at EOF.
		/// </summary>
		private bool SucheBank(RecordSet rs, string Benutzer, string BLZ)
		{
			rs.MoveFirst();
			while (!rs.EOF)
			{
				if (rs.GetValue("Benutzerkennung") == Benutzer)
				{
					if (rs.GetValue("Bankleitzahl") == BLZ)
					{
						return true;
					}
				}
				rs.MoveNext();
			}
			return false;
		}

		/// <summary>
		/// Same scan keyed on account number, bank code and KundenID, leaving the cursor on the
		/// match.
		/// </summary>
		private bool SucheKonto(RecordSet rs, String Konto, string BLZ, string AccountID)
		{
			rs.MoveFirst();
			while (!rs.EOF)
			{
				if (rs.GetValue("Kontonummer") == Konto)
				{
					if (rs.GetValue("BLZ_Konto") == BLZ)
					{
						// Suche unter Berücksichtigung von AccountID
						if (rs.GetValue("KundenID") == AccountID)
						{
							return true;
						}
					}
				}
				rs.MoveNext();
			}
			return false;
		}

		/// <summary>
		/// Same three-column scan with the same cursor rule.
		/// </summary>
		private bool SucheKontoNewDb(RecordSet rs, String Konto, string BLZ, string AccountID)
		{
			rs.MoveFirst();
			while (!rs.EOF)
			{
				if (rs.GetValue("Kontonummer") == Konto)
				{
					if (rs.GetValue("BLZ_Konto") == BLZ)
					{
						if (rs.GetValue("KundenID") == AccountID)
						{
							return true;
						}
					}
				}
				rs.MoveNext();
			}
			return false;
		}

		/// <summary>
		/// Matches on account number and bank code only, ignoring KundenID. SaveKontenToDB uses it,
		/// so two accounts with the same number and bank code under different account IDs map to
		/// one row.
		/// </summary>
		private bool SucheKontoInDb(RecordSet rs, String Konto, string BLZ)
		{
			rs.MoveFirst();
			while (!rs.EOF)
			{
				if (rs.GetValue("Kontonummer") == Konto)
				{
					if (rs.GetValue("BLZ_Konto") == BLZ)
					{
							return true;
					}
				}
				rs.MoveNext();
			}
			return false;
		}

		// Ermittelt die Konten und schreibt sie in die DB
		// contact wegen DocumentElement
		private int SaveKontenToDB(XmlDocument myXML, int BankID, EbicsContact contact)
		{
			// Parses the HKD response XML and upserts one Konten row per AccountInfo element for
			// this BankID, returning how many elements were processed, or 0 on exception. Existing
			// rows are found by account number and bank code, new ones get consecutive ID and Nr
			// values. Each row also receives the order types listed in the user's permissions,
			// joined with "+".
			try
			{
				ShowProgress("Konten in Datenbank schreiben (ohne AccountID)");

				Log.Add("SaveKontenToDB BankID=" + BankID);

				int KontoAnz = 0;
				string SQL;

				SQL = "SELECT * FROM Konten ORDER BY[Nr]";
				RecordSet rs = new RecordSet(SQL, Global.DbConn);
				// IDs are computed once before the loop and incremented locally, so all new rows
				// of one response are numbered consecutively. Example: largest ID 41 and largest
				// Nr 9 give the first new account ID 42 and Nr 10, the second 43 and 11.
				int id = GetNextID("ID", "Konten", Global.DbConn);
				int Nr = GetNextID("Nr", "Konten", Global.DbConn);

				// Namespace aus Antwort ermitteln.
				// EbicsNamespace wird aus der EBICS-Version des Kontakts gebildet.

				string sNSlocal = myXML.DocumentElement.Name;
				string EbicsNamespace = myXML.NamespaceURI;

				Log.Add("  NamespaceURI = " + EbicsNamespace);
				Log.Add("  DocumentNamespaceURI  = " + myXML.DocumentElement.NamespaceURI);

				Log.Add("  DocumentElement.Name  = " + myXML.DocumentElement.Name);
				Log.Add("  DocumentElement.First = " + myXML.DocumentElement.FirstChild.Name);

				// Lookups use the namespace derived from the contact's EBICS version, not the one
				// in the document; the document's own values above are only logged.
				EbicsNamespace = EbicsVersionConverter.GetEbicsNamespace(contact.Version);
				Log.Add("  EBICSNamespace = " + EbicsNamespace);

				// hier wird das 'h00x'-Präfix bestimmt
				if (sNSlocal.Substring(0, 3) == "h00")
				{
					// The root element's qualified name supplies the prefix for the UserInfo
					// lookup, which is done by qualified name. Example: a root named "h004:Data"
					// gives "h004:" and a search for "h004:UserInfo"; an unprefixed root gives ""
					// and a search for plain "UserInfo".
					sNSlocal = sNSlocal.Substring(0, 5);
				}
				else sNSlocal = "";

				string sH = sNSlocal;
				Log.Add("  sH = " + sH);

				string KontoBesitzer = "";
				XmlNode node1 = myXML.GetElementsByTagName("AddressInfo", EbicsNamespace).Item(0);
				if (node1 != null) Log.Add("  AddressInfo gefunden");

				// The first Name child of AddressInfo becomes the default account holder for all
				// accounts.
				foreach (XmlNode node1n in node1.ChildNodes)
				{
					if (node1n.LocalName == "Name")
					{
						KontoBesitzer = node1n.InnerText.ToString();
						Log.Add("  Konto-Inhaber = " + KontoBesitzer);
						break;
					}
				}

				XmlNode node2 = myXML.GetElementsByTagName("PartnerInfo", EbicsNamespace).Item(0);
				if (node2 == null) Log.Add("Keine Partner-Informationen gefunden");

				//Für die Unterschriften-Rechte die UserInfo bzw. deren Permissions auswerten
				//node3 ist eine Collection der Nodes
				XmlNodeList node3 = myXML.GetElementsByTagName(sH + "UserInfo");
				if (node3 == null) Log.Add("Keine User-Informationen gefunden");
				else if (node3.Count == 0) Log.Add("User-Infos leer");

				//Kontoinformationen auswerten
				//Jedes Element ist vom Typ AccountInfo (eine Struktur).
				foreach (XmlNode AccNode in myXML.GetElementsByTagName("AccountInfo", EbicsNamespace))
				{
					//Attribute des AccountInfo-Elements
					string AccNr = "";
					string BLZvon = "";
					string IBAN = "";
					string BICcode = "";
					string AccountID = "";
					string KtoWährung = "EUR";

					// Currency defaults to EUR when the attribute is missing.
					foreach (XmlAttribute attribute in AccNode.Attributes)
					{
						if (attribute.Name == "ID")
						{
							AccountID = attribute.InnerText;
							Log.Add("AccountID : " + AccountID);
						}
						if (attribute.Name == "Currency")
						{
							KtoWährung = attribute.InnerText;
							Log.Add("KtoWährung: " + KtoWährung);
						}
					}
					//node4 ist der Iterator über alle Child-Nodes der Node AccountInfo.
					foreach (XmlNode node4 in AccNode)
					{
						switch (node4.LocalName)
						{
							// The international attribute separates the identifiers: "true" marks
							// the IBAN (AccountNumber) or BIC (BankCode), any other value the
							// national account number or bank code. An element without that
							// attribute is ignored.
							case "AccountNumber":
								//Attribute des AccountNumber-Elements
								foreach (XmlAttribute attribute in node4.Attributes)
								{
									if (attribute.Name == "international")
									{
										if (attribute.Value == "true")
										{
											IBAN = node4.InnerText;
										}
										else
										{
											AccNr = node4.InnerText;
                                            Log.AddEbics("", "Konto: " + node4.InnerText);
                                        }
									}
								}
								break;

							case "BankCode":
								//Attribute des BankCode-Elements
								foreach (XmlAttribute attribute in node4.Attributes)
								{
									if (attribute.Name == "international")
									{
										if (attribute.Value == "true")
										{
											BICcode = node4.InnerText;
										}
										else
										{
											BLZvon = node4.InnerText;
										}
									}
								}
								break;

							// Only a non-empty holder replaces KontoBesitzer. Because
							// KontoBesitzer lives outside the account loop, a replaced value
							// carries over to later accounts that have no holder of their own.
							case "AccountHolder":
								//Der Name des Kontoinhabers wird hier nur
								//überschrieben, wenn er im Konto-Element vorhanden ist.
								if (node4.InnerText.Length != 0)
									KontoBesitzer = node4.InnerText;
								break;
						}
					}

					Log.Add("  Suche Konto " + AccNr + " / " + BLZvon + " / " + AccountID);

					// SucheKontoInDb leaves the recordset on the found row, so the SetValue calls
					// after the if/else update it; in the else branch AddNew positions on the new
					// row instead.
					if (SucheKontoInDb(rs, AccNr, BLZvon))
					{
						Log.Add("Konto in Datenbank gefunden");
						rs.SetLong   ("BankID", BankID);
						ShowProgress("Vorhandenes Konto: " + AccNr + " / " + BLZvon);
					}
					else //Konto nicht vorhanden, muss also neu angelegt werden
					{
						Log.Add("Neues Konto");
						ShowProgress("Neues Konto: " + AccNr + " / " + BLZvon);
						Log.Add("  KontoNummer=" + AccNr + " / BLZ=" + BLZvon);

						rs.AddNew();
						rs.SetValue("KundenID"      , AccountID);
						rs.SetLong   ("ID"          , id);
						rs.SetLong   ("Nr"          , Nr);
						id++;
						Nr++;
						rs.SetLong   ("BankID"      , BankID);
						rs.SetValue("IBAN"          , IBAN);
						rs.SetValue("BIC"           , BICcode);
						rs.SetValue("BLZ_Konto"     , BLZvon);
						rs.SetValue("Kontonummer"   , AccNr);
						rs.SetLong   ("Flags"       , 0);
						rs.SetLong   ("UmsZeitraum" , 0);
						rs.SetValue("Kontoname"     , "");
					}
					//Name soll immer aktualisiert werden, da er sich ändern kann.
					rs.SetValue("Name", KontoBesitzer);
					// Name, online flag, sub-account text, type, retrieval flag, currency and
					// permitted order types are written for found and new accounts alike.
					rs.SetBool("OnlineKonto", true);
					rs.SetValue("UnterKonto", "UnterKto");

                    string EbicsAuftr = "";
                    // Zweite Schleife, die in die UserInfo-Nodes geht.
                    // Es werden von den node3-Einträgen nur die Permission-Elemente ausgelesen,
                    // deren Auftragsarten gesammelt werden.
                    foreach (XmlNode node5 in node3)
					{
						Log.Add("UInfo ChildNodes: " + (node5.ChildNodes.Count));
						foreach (XmlNode node6 in node5.ChildNodes)
						{
							if (node6.LocalName == "Permission")
							{
								string OrderTypes = "";
								string RessourceMaxAmount = "";
								string AccId = "";

								Log.Add("Perm ChildNodes: " + (node6.ChildNodes.Count));
								foreach (XmlNode node7 in node6.ChildNodes)
								{
									if (node7.LocalName == "OrderTypes")
									{
										// Spaces between order types become "+", and each
										// Permission adds a trailing "+". Example: "STA CCT" in
										// one permission and "PTK" in another give "STA+CCT+PTK+".
										OrderTypes = node7.InnerText.Replace(" ", "+");
									}
									if (node7.LocalName == "MaxAmount")
									{
										RessourceMaxAmount = node7.InnerText.ToString();
									}
								}

								//die Kombination aus gewünschtem Konto + AccountId muss passen
								//oder AccountId ist leer
								if (AccountID == AccId || AccId.Length == 0)
								{
									if (OrderTypes.Length > 0)
									{
										EbicsAuftr += OrderTypes + "+";
									}
								}
							}
						}
					}

					rs.SetLong   ("KontoTyp"        , 1);
					rs.SetLong   ("Abruf"           , 1);
					rs.SetValue("KontoWährung"      , KtoWährung);
					rs.SetValue("Kontoproduktbezeichnung", "");
                   
                    rs.SetValue("EbicsOrders", EbicsAuftr);
                    Log.Add("  EbicsOrders=" + EbicsAuftr);

					rs.SetBool("NurErlaubteGVs", false);
					KontoAnz += 1;
				}
				rs.Update();

				Log.Add("  SavedKontenToDB : " + KontoAnz);
				return KontoAnz;
			}
			catch (Exception ex)
			{
				Log.Add("SaveKontoToDB: Fehler : " + ex.ToString());
				return 0;
			}
		}

		/// <summary>
		/// Processes the outbox orders of each account of a PayPal bank entry, with one
		/// PaypalWrapper per account. Orders are read sorted by Kennung descending, so HKSAL comes
		/// before HKKAZ and its balance is reused instead of fetched twice. Kennungen other than
		/// HKSAL and HKKAZ are deleted without being sent. Returns true unless an exception
		/// escapes, so individual failures show only in the order status.
		/// </summary>
		private bool PayPalSend(clsBankDaten Bank, int Status, clsBanken Banken)
		{
			try
			{
                string s1 = "PayPal: ";

                int nCount = Bank.AnzAuftr;
				ShowStatus(s1 + nCount.ToString() + " Aufträge senden");

                // Registers one "PAY" function use per bank send, as EbicsSendOrders does with
                // "EBI".
                Mibelix.Banco.Exe.clsCounter.AddFuncCount("PAY");

                ShowAktion("Aufträge an " + Bank.BankName + " senden");

				foreach (KontoDaten Konto in Bank.Konten)
				{
                    string SaldoDatum = "";
                    string Saldo = "";

                    Log.Add("_______________ PayPal  _________________");
					Log.Add("  Konto: " + Konto.KontoNummer);
					
					PaypalWrapper paypal = new Mibelix.Banco.Paypal.PaypalWrapper();
                    paypal.OnProgress += paypal_OnProgress;
					// The account number field holds the API user name; only the lengths of
					// password and key are logged.
					paypal.Credentials = new Credentials
					{
						ApiUsername = Konto.KontoNummer,
						ApiPassword = Konto.ApiPassword,
						ApiKey = Konto.ApiKey
					};

					Log.Add("  ApiPassword = .... " + Konto.ApiPassword.Length);

                    Log.Add("  ApiKey      = .... " + Konto.ApiKey.Length);

					paypal.Details = MibelixOption.Flag.PayPalDetailsAbruf;
                    Log.Add("  Details     = " + paypal.Details.ToString());

                    Log.Add("  ReadDBTable");
                    RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = " + Konto.KontoID + " AND Typ = " + ((int)AuftragTyp.atOutbox) +
										         " AND Status = " + (int)Status + " ORDER BY Kennung DESC", Global.DbConn);

					// Set before the order loop so paypal_OnProgress can read CancelSend of this
					// send; reset to null after each account.
					mBanken = Banken;
					rs.MoveFirst();
					while (!rs.EOF)
					{
						// Cancel is checked before each order; orders after the cancel stay in the
						// outbox untouched.
						if (Banken.CancelSend)
						{
							break;
						}
						int AuftrID = rs.GetLong("ID");
						string sKennung = rs.GetValue("Kennung");
						Log.Add("  Kennung = " + sKennung);
						switch (sKennung)
						{
							case "HKSAL":
								// Falls Saldo bereits vorhanden, wird der Auftrag gelöscht 
								// Dies sollte eigentlich nie vorkommen
								if (SaldoDatum.Length > 0)
								{
									// A second balance order for the same account is deleted
									// instead of sent, since a balance has already been fetched.
									AuftragLoeschen(AuftrID);
								}
								else
								{
									PayPalSendSAL(paypal, Konto, AuftrID, ref SaldoDatum, ref Saldo);
								}
								break;
							
							case "HKKAZ":
								string Von = rs.GetValue("DatumVon");
								string Bis = rs.GetValue("DatumBis");
								Log.Add("  Von = " + Von);
								Log.Add("  Bis = " + Bis);

								// Saldo bestimmen
								// wird nur dann ausgeführt, wenn Umsätze bis heute abgerufen werden
								if (PayPalNeedSaldo(Bis, SaldoDatum))
								{
									// A balance is fetched here only when none exists yet for this
									// account and the range is open or ends today. The extra
									// request is counted in both Progress and Requests, keeping
									// the percentage consistent. Example: 1 of 4 done plus the
									// balance gives Progress 2 of Requests 5, 40 percent.
									PayPalSendSAL(paypal, Konto, AuftrID, ref SaldoDatum, ref Saldo);

                                    clsBanken anchor = Banken;
									anchor.Progress = anchor.Progress + 1; 
                                    clsBanken anchor2 = Banken;
                                    anchor2.Requests = anchor2.Requests + 1; // neuer Request nach Saldo
                                    Global.ShowProgress(Banken);
                                }

								// Umsätze holen
								Log.Add("PayPal: HKKAZ: SaldoDatum = " + SaldoDatum);
                                bool bDetails = false;
                                // The balance is passed on only when one was fetched and the range
                                // reaches today; otherwise Saldo is emptied, so
                                // WritePayPalToDatabase receives no balance.
                                if (string.IsNullOrEmpty(SaldoDatum) == false && PayPalUmsAbrufBisHeute(Bis))
                                    bDetails = true;

                                if (bDetails == false) Saldo = "";
                                
                                // TimeStamp stays empty here, so PayPalSendKAZ takes its
                                // date-range branch for every call from this loop.
                                string TimeStamp = "";

                                Log.Add("  Memo = " + TimeStamp);

                                PayPalSendKAZ(paypal, Konto, Von, Bis, AuftrID, Saldo, TimeStamp);
								break;
							
							default:
								AuftragLoeschen(AuftrID);
								break;
						}
                        clsBanken anchor3 = Banken;
                        // Every order, whether sent, deleted or left out, advances Progress by
                        // one.
                        anchor3.Progress = anchor3.Progress + 1;
                        Global.ShowProgress(Banken);
                        rs.MoveNext();
					}

                    Log.Add("____PayPal-Log____");
                    Log.Add(paypal.GetLog());

					mBanken = null;
				}
				Log.Add("PayPalSend beendet");
				return true;
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				MessageBox.Show("Fehler beim PayPal-Abruf: " + ex.ToString());
				return false;
			}
		}

        /// <summary>
        /// Called by the wrapper while transactions arrive. Setting e.Cancel passes a user cancel
        /// of the whole send on to the running download; it reads mBanken, which PayPalSend sets
        /// for the duration of each account.
        /// </summary>
        void paypal_OnProgress(object sender, ProgressEventArgs e)
        {
            Global.ShowProgressLastRow("Bitte warten - Umsätze werden übermittelt. Bisher: " + e.Records);

            if (this.mBanken.CancelSend)
                e.Cancel = true;
        }
        
        /// <summary>
        /// Fetches the account balance. On success the first result item supplies amount and
        /// booking date, which are written to the Konten row and returned through the ref
        /// parameters, so PayPalSend knows a balance exists. The order status is set from the
        /// result in both cases.
        /// </summary>
        private bool PayPalSendSAL(PaypalWrapper paypal, KontoDaten Konto, int AuftrID, ref string SaldoDatum, ref string Saldo)
		{
			ShowStatus("PayPal-Saldo abrufen");
			PaypalResult aResult = paypal.HoleSaldo();
			PayPalSetStatus(AuftrID, aResult);
			
			if (aResult.Response == Response.Success)
			{
				Saldo      = aResult.Items[0].Betrag;
				SaldoDatum = aResult.Items[0].BuchungsDatum;
				Log.Add("Saldo: " + SaldoDatum + " " + aResult.Items[0].Betrag);
				SaveSaldoToKonto(Konto.KontoID, Saldo, SaldoDatum, "");
				return true;
			}
			else
            {
				return false;
            }
		}

		/// <summary>
		/// Fetches transactions by timestamp or by date range, then stores them through
		/// PayPalResultKAZ when the response is Success or Partial. An exception in the fetch is
		/// only logged and leaves aResult null; the Items access below then throws, and the outer
		/// catch returns false. An empty item list returns false without setting the order status.
		/// </summary>
		private bool PayPalSendKAZ(PaypalWrapper paypal, KontoDaten Konto, string Von, string Bis, int AuftrID, string Saldo, string TimeStamp)
		{
			ShowStatus("PayPal-Umsätze abrufen");
			
			Log.Add("  Von: " + Von + " Bis: " + Bis);
			PaypalResult aResult = null;

            ShowProgress("Bitte warten - Umsätze werden übermittelt");

            if (string.IsNullOrEmpty(TimeStamp) == false)
            {
                try
                {
                    Log.Add("  paypal.HoleUmsaetzeByTimestamp : " + TimeStamp);
                    aResult = paypal.HoleUmsaetzeByTimestamp(TimeStamp, "");
                }
                catch
                {
                    Log.Add("Catch bei paypal.HoleUmsaetzeByTimeStamp()");
                }
            }
            else
            {
                try
                {
                    Log.Add("  paypal.HoleUmsaetze");
                    aResult = paypal.HoleUmsaetze(Von, Bis);
                }
                catch(Exception ex)
                {
                    Log.Add("Catch bei paypal.HoleUmsaetze()");
                    Log.Add(ex.Message);
                }
            }
            try
            {
                ShowProgress("Antwort auswerten");
                if (aResult.Items.Count != 0) 
				{
					PayPalSetStatus(AuftrID, aResult);
                    if (aResult.Response == Response.Success || aResult.Response == Response.Partial)
                    {
                        PayPalResultKAZ(aResult, Saldo, Konto, TimeStamp);
                        return true;
                    }
                    else
                    {
                        ShowProgress("Keine Umsätze übermittelt");
                        return false;
                    }
				}
				else
				{
                    ShowProgress("Antwort leer");
                    return false;
				}
			}
			catch(Exception ex)
			{
				Log.Add("UmsResult:Catch: " + ex.ToString());
				return false;
			}
		}


        /// <summary>
        /// Turns each PayPal result item into a MibelixUmsatz and writes the list with
        /// WritePayPalToDatabase, passing the balance and Callback for progress. Purpose lines are
        /// the e-mail (if any), "type | status" (or the status alone) and the transaction ID, plus
        /// subject and note when detail retrieval is on. Any exception shows a message box and
        /// skips the database write.
        /// </summary>
        private void PayPalResultKAZ(PaypalResult Result, string Saldo, KontoDaten Konto, string TimeStamp)
		{
			try
			{
				int Anzahl = 0;
				int z = 0;
				List<MibelixUmsatz> Umsaetze = new List<MibelixUmsatz>();
				Log.Add("Umsätze auswerten");
				ShowProgress(Result.Items.Count.ToString() + " Umsätze gelesen");
				ShowProgress("Umsätze übernehmen ");
				z = 50;
				Anzahl = 0;

				foreach (PaypalResultItem aItem in Result.Items)
				{
					Anzahl++;
					// z counts down from 50, so the progress row is refreshed every 50 items.
					// Example: 120 items refresh it after items 50 and 100.
					z--;
					if (z <= 0)
					{
						Global.ShowProgressLastRow("Umsätze übernehmen " + Anzahl.ToString());
						z = 50;
					}
					MibelixUmsatz Umsatz = new MibelixUmsatz();
					Umsatz.Betrag.Wert             = aItem.Betrag;
					Umsatz.Betrag.Waehrung         = aItem.Waehrung;
					Umsatz.Buchungsdatum           = aItem.BuchungsDatum;
					Umsatz.Wertstellungsdatum      = aItem.BuchungsDatum;
					string sTyp;
					if(string.IsNullOrEmpty(aItem.Typ))
					{
						sTyp = aItem.Status;
					}
					else
					{
						sTyp = aItem.Typ + " | " + aItem.Status;
					}
					string sID = aItem.BuchungsId;
					if(string.IsNullOrEmpty(sID)) sID = "";
					if(string.IsNullOrEmpty(aItem.Email))
					{
						Umsatz.VWZ.Add(sTyp);
						Umsatz.VWZ.Add(sID);
					}
					else
					{
						Umsatz.VWZ.Add(aItem.Email);
						Umsatz.VWZ.Add(sTyp);
						Umsatz.VWZ.Add(sID);
					}

                    if (MibelixOption.Flag.PayPalDetailsAbruf)
                    {
                        Log.Add(" Details speichern");
                        if (string.IsNullOrWhiteSpace(aItem.Details.Subject) == false)
                        {
                            Umsatz.VWZ.Add(aItem.Details.Subject);
                            Log.Add(" Subject = " + aItem.Details.Subject);
                        }
                        if (string.IsNullOrWhiteSpace(aItem.Details.Note) == false)
                        {
                            Umsatz.VWZ.Add(aItem.Details.Note);
                            Log.Add(" Note = " + aItem.Details.Note);
                        }
                    }

                    Umsatz.Name.Add(aItem.Name);
					Umsatz.Buchungstext            = aItem.Typ;
					
					Umsatz.Netto.Wert              = aItem.NettoBetrag;
					Umsatz.Gebuehr.Wert            = aItem.Gebuehr;
					Umsatz.Primanota               = aItem.BuchungsId;
					
					// The PayPal timestamp is split after 16 characters: the first 16 go to Ref,
					// the rest to BankRef. Example: a 22-character value yields 16 and 6
					// characters. A non-empty value shorter than 16 characters makes Substring
					// throw.
					if(string.IsNullOrEmpty(aItem.PaypalTimestamp) == false)
					{
						Umsatz.Ref                 = aItem.PaypalTimestamp.Substring(0, 16);
						Umsatz.BankRef             = aItem.PaypalTimestamp.Substring(16, aItem.PaypalTimestamp.Length - 16);
					}

					Umsatz.Status                  = 1;

					Umsaetze.Add(Umsatz);

					// A fee becomes its own transaction with AuftID -1 and the purpose "Gebühr",
					// sharing date, name, references and transaction ID with the payment. The test
					// is a literal string comparison, so only exactly "0,00" counts as no fee.
					if(string.IsNullOrEmpty(aItem.Gebuehr) == false)
						if(aItem.Gebuehr != "0,00")
					{
						// Eine PayPal-Gebühr im Parser extra als eigenen (Gebühr-)Umsatz anlegen
						MibelixUmsatz UmsGebuehr = new MibelixUmsatz();

						UmsGebuehr.Betrag.Wert              = aItem.Gebuehr;
						UmsGebuehr.Buchungsdatum            = aItem.BuchungsDatum;
						UmsGebuehr.Wertstellungsdatum       = aItem.BuchungsDatum;
						UmsGebuehr.Buchungstext             = aItem.Typ;
						UmsGebuehr.Name.Add(aItem.Name);
						UmsGebuehr.VWZ.Add(aItem.Email);
						UmsGebuehr.VWZ.Add("Gebühr");
						UmsGebuehr.Buchungstext             = "Gebühr";

						UmsGebuehr.AuftID = -1;
                        UmsGebuehr.Primanota                = aItem.BuchungsId;
						
						if(string.IsNullOrEmpty(aItem.PaypalTimestamp) == false)
						{
							UmsGebuehr.Ref                 = aItem.PaypalTimestamp.Substring(0, 16);
							UmsGebuehr.BankRef             = aItem.PaypalTimestamp.Substring(16, aItem.PaypalTimestamp.Length - 16);
						}
						Umsaetze.Add(UmsGebuehr);
					}
				
				}
				Log.Add("Anzahl Umsätze: " + Umsaetze.Count);
				ShowProgress("Umsätze in Datenbank schreiben");
				if(Konto == null || Global.DbConn == null)
				{
					MessageBox.Show("Konto oder DB == null", "PayPal");
				}
                MibelixWriteToDB.WritePayPalToDatabase(Konto.KontoID, Umsaetze, Global.DbConn, Callback, Saldo);
				Log.Add("Umsätze in Datenbank geschrieben");

				if(this.gParserLog)
				{
					Log.Add("---Parser-Protokoll---");
					Log.Add(Logger.Log);
				}

				Log.Add("Umsätze auswerten beendet");

			}

			catch(Exception ex)
			{
				MessageBox.Show(ex.ToString(), "PayPal");
				Log.Add("PayPalResultKAZ:Catch: " + ex.ToString());
			}
		}

        /// <summary>
        /// Progress callback for the database writers: shows the text and percentage on the form's
        /// last row. Status is not used, and any display error is swallowed.
        /// </summary>
        public void Callback(int Status, double pcnt, string Text)
        {
            try
            {
                Global.ShowProgressLastRow(Text + "  " + pcnt.ToString() + " %");
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Maps a PayPal result onto an order status. Success and Partial set 4 with "Auftrag
        /// erfolgreich (0010)"; every other response sets 3 with "short message: long message
        /// (code)" from the first item. A null result does nothing, and ID 0 only shows the text.
        /// </summary>
        private void PayPalSetStatus(int ID, PaypalResult Result)
		{
			int status    = 3; // 3 = error, 4 = success
			string aText  = "";
			string RetErr = "";
			
			if (Result == null)
				return; 
			
			Log.Add("Status: " + Result.Response.ToString());
			// PayPals verschiedene Antwortfälle entsprechend auswerten:
			// Success | Failure | FailureWithWarning | Partial | SuccessWithWarning | Unknown | Warning
			if (Result.Response == Response.Success ||
				Result.Response == Response.Partial)
			{
				status = 4;
				RetErr = "0010";
				aText = "Auftrag erfolgreich";
			}
			else
			{
				// For every non-success response the first item supplies the code and both
				// messages.
				RetErr = Result.Items[0].ErrorCode;	
				aText  = Result.Items[0].ErrorShortMessage;
				aText  = aText + ": " + Result.Items[0].ErrorLongMessage; 
			}

            if(RetErr!="")
                aText = aText + " (" + RetErr + ")"; // Fehlercode einheitlich mit Leerzeichen

            ShowStatus(aText);
			if (ID != 0)
			{
				Log.Add("Rückmeldung: " + aText);
				SetAuftragStatus(ID, status, aText);
			}
		}
		/// <summary>
		/// True only when no balance has been fetched yet and the range reaches today. Example:
		/// empty Bis and empty SaldoDatum give true; any SaldoDatum gives false.
		/// </summary>
		private bool PayPalNeedSaldo(string Bis, string SaldoDatum)
		{
			Log.Add("PayPalNeedSaldo: Bis/SaldoDatum = " + Bis + " / " + SaldoDatum);

			if (string.IsNullOrEmpty(SaldoDatum))
			{
				return PayPalUmsAbrufBisHeute(Bis);
			}
			else return false;
		}
		/// <summary>
		/// Compares Bis with today's date in the 8-character HBCI form; an empty Bis counts as
		/// "until today".
		/// </summary>
		private bool PayPalUmsAbrufBisHeute(string Bis)
		{
			if (string.IsNullOrEmpty(Bis)) return true;
            else if (MibelixProcs.TodayHbci() == Bis)
            {
                // Bis ist heute - Saldo immer holen
                return true;
            }
			return false;
		}
		/// <summary>
		/// Deletes one order row by ID; an error shows a message box and is otherwise ignored.
		/// </summary>
		private void AuftragLoeschen(int ID)
		{
			try
			{
				Global.DbConn.Execute("DELETE FROM Aufträge WHERE ID=" + ID);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Fehler beim Löschen eines Auftrags: " + ex.ToString());
			}
		}

		/// <summary>
		/// Deletes every outbox order with this status across all accounts; errors are swallowed
		/// without notice.
		/// </summary>
		private void LoescheAuftraege(int status)
		{
			try
			{
				Global.DbConn.Execute("DELETE FROM Aufträge WHERE Typ = " + (int)AuftragTyp.atOutbox +
					" AND Status = " + status);
			}
			catch { }
		}

        /// <summary>
        /// Dispatches one action by mode string: "send" sends the given bank list, and "sync",
        /// "bankkeys", "keysync" and "protokoll" work on BankID. "paypal" and any unknown mode do
        /// nothing and return false. FinishLog runs after every mode.
        /// </summary>
        public bool SendAsync(string modus, clsBanken Banken, int Status, int BankID)
        {
            bool Success = false;
            if (modus == "send")
            {
                Success = AsyncSendBanken(Banken, Status);
            }
            else
            {
                if (modus == "paypal")
                {
                }
                else
                {
                    if (modus == "sync")
                    {
                        Success = AsyncGetKonten(BankID);
                    }
                    else if (modus == "bankkeys")
                    {
                        Success = AsyncGetBankKeys(BankID);
                    }
                    else if (modus == "keysync")
                    {
                        Success = AsyncGetKeysAndSync(BankID);
                    }
                    else if (modus == "protokoll")
                    {
                        Success = AsyncProtokoll(BankID);
                    }

                }
            }
            Log.Add("Before FinishLog");
            FinishLog();
            return Success;
        }

		/// <summary>
		/// SendBanks
		/// Sendet die Aufträge aller Banken, je Bank über die Konten
		/// </summary>
        /// 

        public bool AsyncSendBanken(clsBanken Banken, int Status)
		{
			// Sends all banks of the list one after another and returns the AND of their results.
			// It resets the cancel flag and the progress counter first, stops before the next bank
			// once CancelSend is set, and routes each bank by mode to PayPalSend or
			// EbicsSendOrders. A bank with orders but another mode leaves Return at the previous
			// bank's value (false for the first bank), and that value enters bSuccess again.
			try
			{
				bool Return    = false;
				bool bSuccess  = true;

				Banken.CancelSend = false;
				Banken.SendActive = true;
				Banken.Progress   = 0;

                if (Global.DebugLog)
                {
                    ShowProgress("Achtung: es wird ein unverschlüsseltes Protokoll erstellt");
                    ShowProgress(Global.PathLog);
                }
				
				Log.Add("SendBanken");
				foreach (clsBankDaten Bank in Banken)
				{
					// Auftragsschleife abbrechen
					if (Banken.CancelSend)
					{
						break;
					}
					// Prüfen, ob Aufträge existieren
					if (Bank.AnzAuftr > 0)
					{
						Log.Add("SendBank: " + Bank.BankName + "  Modus=" + Bank.Modus);
						
						// PayPal
					    if(Bank.Modus == HbSecModus.PayPal) 
						{
							Return = PayPalSend(Bank, Status, Banken);
						}
						// EBICS
						else if(Bank.Modus == HbSecModus.EBICS)
						{
							Return = EbicsSendOrders(Bank, Status, Banken);
						}
                        
						bSuccess = bSuccess & Return;
					}
				}

                // After the loop, Status 128 removes every remaining outbox order with that
                // status, whether it was sent, left out or cancelled.
                if (Status == 128)
                {
                    LoescheAuftraege(Status);
                }

				return bSuccess;
			}
			catch (Exception ex)
			{
				Log.Add("Fehler: " + ex.ToString());
				MessageBox.Show("Fehler: " + ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Sends or fetches every outbox order with Status for all accounts of one EBICS bank,
		/// using one contact and one opened medium that is released at the end. Each Kennung maps
		/// to one EbicsSend* method, and the upload kinds additionally need
		/// UserSave.CanSendAuftrag. Progress advances by one per order, and an unknown Kennung only
		/// shows a message.
		/// </summary>
		private bool EbicsSendOrders(clsBankDaten Bank, int Status, clsBanken Banken)
		{
			try
			{
				bool bSuccess   = true;

				// Prozedur-Variablen
				string Kennung = "";
				bool bKAZAbgerufen = false;
				string mt940 = "";
				int nStatus = 0;
				string ResultText = "";
				bool bSave = false;

				Log.Add("EbicsSendOrders - start");
				
				Log.Add("  Kontakt lesen und setzen");

				// With retrieval per access switched on, the first HKKAZ downloads the statement
				// once, and later HKKAZ orders of other accounts reuse mt940, status and text
				// instead of sending again; MibelixMT940 filters the shared data by account
				// number.
				bool bAbrufZugang = MibelixOption.Flag.EbicsAbrufZugang;
				
				Log.Add("  Abruf Umsätze pro Zugang = " + bAbrufZugang.ToString());

                // Registers one "EBI" function use per bank send.
                Mibelix.Banco.Exe.clsCounter.AddFuncCount("EBI");

				EbicsContact contact = EbicsLeseKontakt(Bank);
				
				if (contact == null)
				{
					Log.Add("EBICS-Bankkontakt nicht gefunden: " + Bank.BankName);
					return false;
				}

				Log.Add("EBICS-Bankkontakt gefunden: " + contact.ContactName);
				Log.Add("HostID = " + contact.HostID);
				Log.Add("URL    = " + contact.HostURL);

				// Sicherheitsmedium lesen
				IEbicsSecurityMedium secMedium = EbicsGetSecMedium(contact, Bank);
				if (secMedium == null)
				{
					Log.Add("  secMedium == null: return");
					return false;
				}

				// After AdoptSecurityMedium the contact holds the user keys, which is why the next
				// line can read the signature key's bit length.
				contact.AdoptSecurityMedium(secMedium);

				Log.Add("  UserSignatureKey Length: "+contact.UserSignaturePubKey.ModulusBitLength);

				ShowAktion("Aufträge an " + Bank.BankName + " senden");

				// Iteration über die Liste der Konten dieser Bank
				Log.Add("  Anzahl Konten: " + Bank.Konten.Count);
				foreach (KontoDaten Konto in Bank.Konten)
				{
					Log.Add("  Konto = " + Konto.ToString());
                    RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = " + Konto.KontoID +
                        " AND Typ = " + ((int)AuftragTyp.atOutbox) +
                        " AND Status = " + (int)Status, Global.DbConn);

					//Auftragsschleife 
                    while (!rs.EOF)
					{
						Kennung = rs.GetValue("Kennung");
						Log.Add(" HBCI-Kennung = " + Kennung);

						// "bSuccess && Send(...)" short-circuits: once bSuccess is false, the
						// remaining AZV, BKA, C53 and SEPA orders of this bank are not sent, while
						// progress still advances and their status stays unchanged. HKKAZ combines
						// with "&" and still runs.
						switch (Kennung)
						{
                            case "HKAUB": // Auslandsüberweisung
								bSuccess = bSuccess && EbicsSendAZV(rs, contact, Konto, secMedium, "Auslands-Überweisung senden");
								break;
                            
                            case "HKEKA":
                            case "HKEKP":
                                bSuccess = bSuccess && EbicsSendBKA(rs, contact, Konto, secMedium);
                                break;

                            case "HKCAZ": // C53-camt-Umsätze
								bSuccess = bSuccess && EbicsSendC53(rs, contact, Konto, secMedium);
								break;

                            case "HKCCM": // SEPA-Sammelüberweisung
                            case "HKCME": // SEPA-Sammelüberweisung - Termin
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    bSuccess = bSuccess && EbicsSendSEPASammel(rs, contact, Konto, secMedium, "Sammel-Überweisung senden", Kennung);
                                }
                                break;

                            case "HKCCS": // SEPA-Einzelüberweisung
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    bSuccess = bSuccess && EbicsSendSEPASingle(rs, contact, Konto, secMedium, "Überweisung senden", Kennung);
                                }
                                break;

                            case "HKCSE": // SEPA-Einzel-Terminüberweisung
                                if (UserSave.CanSendAuftrag(rs, true))
                                {
                                    bSuccess = bSuccess && EbicsSendSEPASingle(rs, contact, Konto, secMedium, "Termin-Überweisung senden", Kennung);
                                }
                                break;

                            case "HKDSE": // SEPA-Einzel-Lastschrift
                            case "HKDSC": // SEPA-Einzel-Firmenlastschrift
								if (UserSave.CanSendAuftrag(rs, true))
								{
									bSuccess = bSuccess && EbicsSendSEPASingle(rs, contact, Konto, secMedium, "Lastschrift senden", Kennung);
								}
								break;

							case "HKDME": // SEPA-Sammel-Lastschrift
							case "HKBME":
							case "HKDMC":
								if (UserSave.CanSendAuftrag(rs, true))
								{
									bSuccess = bSuccess && EbicsSendSEPASammel(rs, contact, Konto, secMedium, "Sammel-Lastschrift senden", Kennung);
								}
								break;

							case "HKIPM":
								if (UserSave.CanSendAuftrag(rs, true))
								{
									bSuccess = bSuccess && EbicsSendSEPASammel(rs, contact, Konto, secMedium, "Echtzeit-Sammel-Überweisung senden", Kennung);
								}
								break;
							case "HKKAZ":
								if (bAbrufZugang && bKAZAbgerufen)
								{
									Log.Add("  Abruf für Konto " + Konto.KontoNummer + " überspringen");
									if (string.IsNullOrWhiteSpace(mt940))
									{
										Log.Add("  MT940 für dieses Konto leer");
									}
									else
									{
										// Reuse path: the mt940 of the first download is parsed
										// again for this account (bAbrufZugang true, so no second
										// MT940 file is written), and the first order's status and
										// text are copied onto this order. A failed first download
										// leaves bKAZAbgerufen false, so the next HKKAZ downloads
										// again.
										EbicsResultSTA(mt940, Konto, bAbrufZugang, bSave);
									}
									Log.Add("  Auftrags-Status setzen: " + nStatus.ToString());
									SetAuftragStatus(rs.GetLong("ID"), nStatus, ResultText);
								}
								else
								{
									bKAZAbgerufen = EbicsSendSTA(rs, contact, Konto, secMedium, ref mt940, out nStatus, out ResultText, out bSave);
									Log.Add("  bKAZAbgerufen = " + bKAZAbgerufen);
                                    if (bAbrufZugang)
                                    {
										Log.Add("  Status = " + nStatus.ToString() + " / Text = " + ResultText);
									}
									bSuccess = bSuccess & bKAZAbgerufen;
									// With this flag, pending items (VMK) are fetched after each
									// actual statement download; their result does not affect
									// bSuccess.
									if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.BuchungsTagVormerkZugang))
									{
										EbicsSendVMK(contact, Konto, secMedium);
									}
								}
								break;
							default:
								MessageBox.Show("Der Auftrag " + Kennung + " wird per EBICS nicht versendet.", "EBICS SendOrders");
								break;
						}
                        clsBanken anchor = Banken;
						anchor.Progress = anchor.Progress + 1;
                        Global.ShowProgress(Banken);
                        rs.MoveNext();
					}
				}
				Log.Add("  secMedium.Release");
				// Released once after all accounts; the earlier returns happen before a medium
				// exists.
				secMedium.Release();

				Log.Add("EbicsSendOrders - end");

				return bSuccess;

            }
			catch (Exception ex)
			{
				Log.Add("Fehler: " + ex.ToString());
				MessageBox.Show("Fehler: " + ex.ToString());
				return false;
			}
		}

        /// <summary>
        /// Downloads the customer's account and permission data (HKD) and stores it through
        /// SaveKontenToDB. A failure inside Execute is only logged, so the return codes are still
        /// shown by EbicsShowResults. True means data came back, whatever number of accounts was
        /// written.
        /// </summary>
        private bool EbicsSendHKD(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
		{
			try
			{
				ShowStatus("Konten online holen");

 				// Download customer parameters (HKD)
				EbicsOrder aHKD        = new EbicsOrder();
				EbicsTransport aTransport = new EbicsTransport();

				aHKD.Upload = false;
				// DZHNN is also used for the HPD and BKA downloads and, per the log text in
				// EbicsSendAZV, for uploads that carry only the transport signature.
				aHKD.OrderAttribute = "DZHNN";
				aHKD.OrderType      = "HKD";
				EbicsStandardOrderParams aStdOrderParams = new EbicsStandardOrderParams();
				aHKD.OrderParams = aStdOrderParams;

				Log.Add("Konten holen (HKD)");
				Log.Add("  Execute Transaction");
				EbicsTransaction aTransac = null;
				try
				{
					// Execute errors are caught here so that the order data and return codes left
					// on aHKD can still be evaluated below.
					aTransac = new EbicsTransaction(contact, aHKD, secMedium.GetSecurityOperations(contact));
					aTransac.Execute(aTransport);
					Log.Add("Trace:");
					Log.Add(aTransac.TraceText);
				}
				catch(System.Exception ex)
				{
					Log.Add("FEHLER: " + ex.ToString());
					Log.Add("Trace:");
					if(aTransac != null)
                    {
						Log.Add(aTransac.TraceText);
					}
					if(aHKD != null)
                    {
						Log.Add(aHKD.TransactionTraceText);
					}
				}

                Log.Add("  Log.AddEbics");
                try {
                    if (aHKD.OrderData != null)
                        if (!string.IsNullOrEmpty(aHKD.OrderData.ToString())) Log.AddEbics("Empfangen", aHKD.OrderData.ToString());
                } catch(System.Exception ex)
                {
                    Log.Add("Fehler: " + ex.ToString());
                }
                Log.Add("  EbicsShowResults");
				EbicsShowResults(aHKD);

				if (aHKD.OrderData.Length > 0)
				{
					Log.Add("erfolgreich");
					XmlDocument myXML = EbicsUtil.DataToXml(aHKD.OrderData);

					Log.Add("Neue Konten in Datenbank schreiben");
					int KontoAnz = SaveKontenToDB(myXML, BankID, contact);
					Log.Add("Anzahl neuer Konten: " + KontoAnz);
					return true;
				}
				return false;
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				MessageBox.Show("Beim Abruf der Konten ist folgender Fehler aufgetreten:\n" + ex.ToString());
				return false;
			}
		}

        /// <summary>
        /// Requests parameters with the contact's Send helper and no order parameters; true when
        /// any data came back, which is then logged.
        /// </summary>
        private bool EbicsSendHPD(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
		{
			try
            {
                // Transport
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();
				
				Log.Add(" HPD (BPD) holen - start");
				
				EbicsOrder aHPB = new EbicsOrder();
				aHPB.Upload = false;
				aHPB.OrderAttribute = "DZHNN";
				aHPB.OrderType      = "HKD";
                aHPB.OrderParams    = null; // ohne params

				EbicsErrorClass ret = (EbicsErrorClass)(-1);

                ShowStatus("Bankparameter holen");
				
				// Download bank parameters (HPD)
				Log.Add("Bankparameter holen (HPD)");
                // The outcome is read from the order object afterwards.
                ret = contact.Send(aHPB, secMedium, aTransport);

                EbicsShowResults(aHPB);

				if (aHPB.OrderData.Length > 0)
				{
					Log.Add("erfolgreich");

					Log.AddEbics("Empfangen", aHPB.OrderData.ToString());

					// Inhalt des zurückgelieferten Kontakt parsen 
					XmlDocument myXML = EbicsUtil.DataToXml(aHPB.OrderData);

					Log.Add("Parameter:" + aHPB.OrderData.ToString());

					return true;
				}
				return false;
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				return false;
			}

		}


		/// <summary>
		/// Downloads the customer protocol for a date range and shows its entries in a modal
		/// frmProtokoll window. The range defaults to the last 14 days up to today; each Global
		/// protocol date overrides its end only when it is exactly 8 characters long.
		/// </summary>
		private bool EbicsSendPTK(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
		{
			try
			{
				ShowStatus("EBICS-Protokoll abrufen");

				Log.Add("Protokoll holen (PTK)");
				
				// Datum
				DateTime von = System.DateTime.Today.AddDays(-14);
				DateTime bis = System.DateTime.Today;
				if(Global.ProtokollVonDatum != null && Global.ProtokollVonDatum.Length == 8)
				{
					von = MibelixProcs.ConvHbci2Date(Global.ProtokollVonDatum);
				}
				if(Global.ProtokollBisDatum != null && Global.ProtokollBisDatum.Length == 8)
				{
					bis = MibelixProcs.ConvHbci2Date(Global.ProtokollBisDatum);
				}
				Log.Add(" von " + von.ToShortDateString());
				Log.Add(" bis " + bis.ToShortDateString());

				EbicsOrderPTK aPTK = new EbicsOrderPTK(von, bis);
				EbicsErrorClass ret = (EbicsErrorClass)(-1);
				EbicsTransportWin32 aTransport = new EbicsTransportWin32();
				ret = contact.Send(aPTK, secMedium, aTransport);

				EbicsShowResults(aPTK);

				if (aPTK.OrderData.Length > 0)
				{
					Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aPTK.OrderData.ToString());

                    frmProtokoll frm = new frmProtokoll();
					Log.Add("Einträge: " + aPTK.ProtocolEntries.Count);
					foreach (EbicsProtocolEntry aEntry in aPTK.ProtocolEntries)
					{
                        // Each entry is shown as date and order text, time and result text, action
                        // text and, when present, the display file, followed by a separator line.
                        frm.Append(aEntry.TimeStamp.ToShortDateString() + ": " + aEntry.OrderText);
						frm.Append("     "+aEntry.TimeStamp.ToShortTimeString() + ":   " + aEntry.ResultText);
						frm.Append("              " + aEntry.ActionText);
						if (string.IsNullOrEmpty(aEntry.DisplayFile) == false)
							frm.Append(aEntry.DisplayFile);
						frm.Append("_______________________________________________");
						Log.Add(aEntry.TimeStamp.ToString()+":"+aEntry.OrderText + " / " + aEntry.ResultText + " / " + aEntry.ActionText);
					}
					frm.ShowDialog();

                    return true;
                }
				return false;
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				MessageBox.Show("FEHLER: " + ex.ToString(), "EBICS-Protokoll abrufen");
				return false;
			}
		}



		/// <summary>
		/// Uploads a foreign payment whose ready-made text is in the Memo column, encoded as ASCII
		/// bytes. The UploadOnly account flag selects DZHNN (transport signature only, per the log)
		/// instead of OZHNN (signed order). With send simulation the upload is skipped, and
		/// EbicsResults still records the order as created.
		/// </summary>
		private bool EbicsSendAZV(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium, string Auftrag)
		{
			try
			{
				int AuftrID = rs.GetLong("ID");
				ShowStatus(Auftrag);

				string Text = rs.GetValue("Memo");
				Log.AddEbics("Auftrag", Text);

				ASCIIEncoding encoding = new ASCIIEncoding();

				EbicsOrderAZV azv = new EbicsOrderAZV(encoding.GetBytes(Text));

				if ((Konto.KontoFlags & (int)MibelixKonto.KtoFlag.UploadOnly) == (int)MibelixKonto.KtoFlag.UploadOnly)
				{
					azv.OrderAttribute = "DZHNN";
					Log.Add("  nur Transportunterschrift");
				}
				else
				{
					azv.OrderAttribute = "OZHNN";
					Log.Add("  Auftrag mit Unterschrift");
				}

				EbicsErrorClass ret = (EbicsErrorClass)(-1);
				
				EbicsTransportWin32 aTransport = new EbicsTransportWin32();
				
				if (gSendSim)
					Log.Add("--->  SendSim - AZV wird nicht versendet! <----");
				else
					ret = contact.Send(azv, secMedium, aTransport);

				return EbicsResults(AuftrID, azv);
			}
			catch (Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				return false;
			}

		}

		/// <summary>
		/// EBICS SEPA-Sammelauftrag einreichen
		/// </summary>
		/// <param name="rs"></param>
		/// <param name="contact"></param>
		/// <param name="Konto"></param>
		/// <param name="secMedium"></param>
		/// <param name="Auftrag"></param>
		/// <param name="Kennung"></param>

		private bool EbicsSendSEPASammel(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium, string Auftrag, string Kennung)
		{
			// Generates the bulk SEPA XML, uploads it under the EBICS order type matching Kennung,
			// records the outcome on the order and, on success, runs SammelNachSend to mark the
			// bulk order sent and possibly create its next instance. An empty XML returns false
			// before anything is sent and without changing the order status.
			try
			{
				int AuftrID = rs.GetLong("ID");					// Auftrags-ID zum Zurückmelden
				int SammelID = rs.GetLong("SammelID");			// Sammelauftrags ID
				ShowStatus(Auftrag);

				string Text = GeneriereSepaXmlSammel(Konto, SammelID, Kennung);

				Log.AddEbics("Auftrag", Text);
				if (string.IsNullOrEmpty(Text))
				{
					Log.Add("XML leer - Auftrag wird nicht versendet - Exit");
					Log.Add("Parser.Log:");
					Log.Add(Logger.Log);
					return false;
				}

				// ASCIIEncoding writes "?" for every character above 127, so names and purposes
				// arrive unchanged only if the XML is plain ASCII; ReplaceUmlaute covers the
				// German letters when its option is on.
				ASCIIEncoding encoding = new ASCIIEncoding();
				EbicsDataBuffer xmlData = new EbicsDataBuffer(encoding.GetBytes(Text)); 

				EbicsOrder Order     = new EbicsOrder();
				// Kennung to order type: HKCCM and HKCME send CCT, HKBME CDB, HKDMC CD1, HKDME
				// CDD, HKIPM CIP. A Kennung not listed leaves OrderType unset.
				switch (Kennung) // gewünschte Order extrahieren
				{
					case "HKCCM":
						Order.OrderType = "CCT";
						break;
                    case "HKCME":
                        Order.OrderType = "CCT";
                        break;
                    case "HKBME":
						Order.OrderType = "CDB";
						break;
					case "HKDMC":
						Order.OrderType = "CD1";
						break;
					case "HKDME":
						Order.OrderType = "CDD";
						break;
					case "HKIPM":
						Order.OrderType = "CIP";
						break;
				}
				Log.Add("  Sende EBICS-Kennung " + Order.OrderType);
				Order.OrderData = xmlData;
				Order.Upload    = true;
				Order.OrderParams  = new EbicsStandardOrderParams();

				if((Konto.KontoFlags & (int)MibelixKonto.KtoFlag.UploadOnly)==(int)MibelixKonto.KtoFlag.UploadOnly)
				{
					Order.OrderAttribute = "DZHNN";
					Log.Add("  nur Transportunterschrift");
				}
				else
				{
					Order.OrderAttribute = "OZHNN";
					Log.Add("  Auftrag mit Unterschrift");
				}
				EbicsErrorClass ret = (EbicsErrorClass)(-1);
                EbicsTransportWin32 aTransport = new EbicsTransportWin32();

                ret = contact.Send(Order, secMedium, aTransport);

				// The bulk order is finished only when EbicsResults reports success; a rejected
				// upload leaves the bulk order untouched.
				bool b1 = EbicsResults(AuftrID, Order);
                if(b1)
                {
					Log.Add("AuftrID = " + AuftrID + "  SammelID = " + SammelID);
                    SammelNachSend(SammelID);
				}
				return b1;
			}
			catch (Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				return false;
			}

		}

        /// <summary>
        /// EBICS SEPA-Einzelauftrag einreichen
        /// </summary>
        /// <param name="rs"></param>
        /// <param name="contact"></param>
        /// <param name="Konto"></param>
        /// <param name="secMedium"></param>
        /// <param name="Auftrag"></param>
        /// <param name="Kennung"></param>

        private bool EbicsSendSEPASingle(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium, string Auftrag, string Kennung)
        {
            // Same flow for a single order: generate the XML from the order row, map Kennung to
            // the order type (HKCCS and HKCSE to CCT, HKDSC to CD1, HKDSE to CDD), choose the
            // signature attribute from UploadOnly, upload, and record the result.
            try
            {
                int AuftrID = rs.GetLong("ID");
                ShowStatus(Auftrag);

                string Text = GeneriereSepaXmlEinzel(Konto, rs, Kennung);

                Log.AddEbics("Auftrag", Text);

                if (string.IsNullOrEmpty(Text))
                {
                    Log.Add("XML leer - Auftrag wird nicht versendet");
                    return false;
                }

                ASCIIEncoding encoding = new ASCIIEncoding();
                EbicsDataBuffer xmlData = new EbicsDataBuffer(encoding.GetBytes(Text));

                EbicsOrder Order = new EbicsOrder();

                switch (Kennung) // gewünschte Order extrahieren
                {
                    case "HKCCS":
                        Order.OrderType = "CCT";
                        break;
                    case "HKCSE":
                        Order.OrderType = "CCT";
                        break;
                    case "HKDSC":
                        Order.OrderType = "CD1";
                        break;
                    case "HKDSE":
                        Order.OrderType = "CDD";
                        break;
                }
                Log.Add("  Sende EBICS-Kennung " + Order.OrderType);
                
                Order.OrderData = xmlData;
                Order.Upload = true;
                Order.OrderParams = new EbicsStandardOrderParams();

                if ((Konto.KontoFlags & (int)MibelixKonto.KtoFlag.UploadOnly) == (int)MibelixKonto.KtoFlag.UploadOnly)
                {
                    Order.OrderAttribute = "DZHNN";
                    Log.Add("  nur Transportunterschrift");
                }
                else
                {
                    Order.OrderAttribute = "OZHNN";
                    Log.Add("  Auftrag mit Unterschrift");
                }

                EbicsErrorClass ret = (EbicsErrorClass)(-1);

                EbicsTransportWin32 aTransport = new EbicsTransportWin32();

                ret = contact.Send(Order, secMedium, aTransport);

                bool b1 = EbicsResults(AuftrID, Order);
                return b1;
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// Umsatzliste (STA) von der Bank abholen
        /// </summary>
        /// <param name="rs"></param>
        /// <param name="contact"></param>
        /// <param name="Konto"></param>
        /// <param name="secMedium"></param>
        /// <param name="mt940"></param>
        /// <param name="status"></param>
        /// <param name="ResultText"></param>
        /// <param name="SaveSaldo"></param>

        private bool EbicsSendSTA(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium, ref string mt940, out int status, out string ResultText, out bool SaveSaldo)
        {
            // Downloads MT940 statements (STA) for the order's date range and stores them for this
            // account. On data it hands the text back through mt940 so EbicsSendOrders can reuse
            // it for other accounts, and SaveSaldo reports whether the range ended today. status
            // and ResultText come from EbicsResults; an exception outside the transaction sets
            // Fehlerhaft and an empty text.
            SaveSaldo = false;
            try
            {
                ShowStatus("Umsätze abrufen");

                // prepare request header
                EbicsOrderSTA esta = new EbicsOrderSTA();

                EbicsStandardOrderParams aPar = new EbicsStandardOrderParams();

                string DatumV = rs.GetValue("DatumVon");
                string DatumB = rs.GetValue("DatumBis");
                Log.Add("Abruf von " + DatumV);
                Log.Add("Abruf bis " + DatumB);
                // SetDateRange decides SaveSaldo as well and returns null when the dates cannot be
                // parsed.
                aPar.DateRange = SetDateRange(DatumV, DatumB, out SaveSaldo);

                esta.OrderParams = aPar;

                // send request to host
                EbicsErrorClass ret = (EbicsErrorClass)(-1);
                Log.Add("  Erzeuge Transaction");
                EbicsTransaction aTransaction = new EbicsTransaction(contact, esta, secMedium.GetSecurityOperations(contact));
                // Product name and institute ID are sent with the transaction; the product string
                // carries the running application's version.
                aTransaction.Product = "MIBELIX-BanCo " + Application.ProductVersion;
                aTransaction.ProductInstituteID = "MIBELIX-BanCo";

                Log.Add("  Execute Transaction");
                try
                {
                    EbicsTransportWin32 aTransport = new EbicsTransportWin32();

                    ret = aTransaction.Execute(aTransport);
                }
                catch (System.Exception ex)
                {
                    Log.Add("FEHLER: " + ex.ToString());
                    Log.Add("Trace:");
                    if (aTransaction != null)
                    {
                        Log.Add(aTransaction.TraceText);
                    }
                    if (esta != null)
                    {
                        Log.Add(esta.TransactionTraceText);
                    }
                }

                // Antwort auswerten
                ShowProgress("Antwort auswerten");

                if (esta.OrderData != null)
                {
                    if (esta.OrderData.Length > 0)
                    {
                        if (Global.DebugLog) 
                        {
                            Log.AddEbics("Empfangen", esta.OrderData.ToString());
                        }
                        ShowProgress("Abruf erfolgreich");

                        if (Global.ExtendedLog)
                        {
                            try
                            {
                                Log.Add("Order-Data:" + esta.OrderData.ToString());
                            }
                            catch
                            { }
                        }

                        EbicsDataBuffer bufMT940 = esta.OrderData;
                        mt940 = bufMT940.ToString();

                        // bAbrufZugang is false here because this is the first parse of a fresh
                        // download, so the optional MT940 file is written.
                        EbicsResultSTA(mt940, Konto, false, SaveSaldo);									// soll in DB
                    }
                }
                return EbicsResults(rs.GetLong("ID"), esta, out status, out ResultText);
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der Umsätze ist folgender Fehler aufgetreten:\n" + ex.ToString());
                status = (int)AuftragStatus.Fehlerhaft;
                ResultText = "";
                return false;
            }
        }

        /// <summary>
		/// Vormerkposten (VMK) abrufen
		/// </summary>
		/// <param name="contact"></param>
		/// <param name="Konto"></param>
		/// <param name="secMedium"></param>

		private bool EbicsSendVMK(EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium)
		{
			// Downloads pending items (MT942) and replaces the account's stored pending items with
			// them. It is not tied to an order row, so EbicsResults gets ID 0 and only shows the
			// outcome.
			try
			{
				ShowStatus("Vormerkposten abrufen");

				// prepare request header
				EbicsOrderVMK esta = new EbicsOrderVMK();

				EbicsStandardOrderParams aPar = new EbicsStandardOrderParams();

				esta.OrderParams = aPar;

				// send request to host
				EbicsErrorClass ret = (EbicsErrorClass)(-1);
				EbicsTransaction aTransaction = new EbicsTransaction(contact, esta, secMedium.GetSecurityOperations(contact));
				aTransaction.Product = "MIBELIX-BanCo " + Application.ProductVersion;
				aTransaction.ProductInstituteID = "MIBELIX-BanCo";

				Log.Add("  Execute Transaction");
				try
				{
					EbicsTransportWin32 aTransport = new EbicsTransportWin32();

					ret = aTransaction.Execute(aTransport);
				}
				catch (System.Exception ex)
				{
					Log.Add("FEHLER: " + ex.ToString());
				}

				// Antwort auswerten
				ShowProgress("Antwort auswerten");

                if (esta.OrderData != null)
                {

                    if (esta.OrderData.Length > 0)
                    {
                        
                        if (Global.DebugLog)
						{
                            Log.AddEbics("Empfangen", esta.OrderData.ToString());
						}
						ShowProgress("Abruf erfolgreich");

						if (Global.ExtendedLog) 
						{
							try {
								Log.Add("Order-Data:" + esta.OrderData.ToString());
							}
							catch
							{ }
						}

						EbicsDataBuffer bufMT942 = esta.OrderData;
						string mt942 = bufMT942.ToString();

						EbicsResultVMK(mt942, Konto);									// soll in DB
					}
				}

				return EbicsResults(0, esta);
			}
			catch (Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				MessageBox.Show("Beim Abruf der Umsätze ist folgender Fehler aufgetreten:\n" + ex.ToString());
				return false;
			}
		}


        /// <summary>
        /// EBICS CAMT-Umsatzdaten abholen (C53)
        /// </summary>
        /// <param name="rs"></param>
        /// <param name="contact"></param>
        /// <param name="Konto"></param>
        /// <param name="secMedium"></param>


        private bool EbicsSendC53(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium)
        {
            // Downloads camt statements (C53), joins all returned documents into one string and
            // parses it for the account's IBAN. The order status is set by EbicsResults, and
            // SaveSaldo comes from the date range as in EbicsSendSTA.
            try
            {
                ShowStatus("Umsätze im CAMT-Format abrufen");

                bool SaveSaldo;
                
                EbicsOrderC53 esta = new EbicsOrderC53();
                EbicsStandardOrderParams aPar = new EbicsStandardOrderParams();

                string DatumV = rs.GetValue("DatumVon");
                string DatumB = rs.GetValue("DatumBis");
                Log.Add("Abruf von " + DatumV);
                Log.Add("Abruf bis " + DatumB);
                aPar.DateRange = SetDateRange(DatumV, DatumB, out SaveSaldo);

                esta.OrderParams = aPar;

                // send request to host
                EbicsErrorClass ret = (EbicsErrorClass)(-1);
                Log.Add("  Erzeuge Transaction");
                EbicsTransaction aTransaction = new EbicsTransaction(contact, esta, secMedium.GetSecurityOperations(contact));
                aTransaction.Product = "MIBELIX-BanCo " + Application.ProductVersion;
                aTransaction.ProductInstituteID = "MIBELIX-BanCo";

                Log.Add("  Execute Transaction");
                try
                {
                    EbicsTransportWin32 aTransport = new EbicsTransportWin32();

                    ret = aTransaction.Execute(aTransport);
                }
                catch (System.Exception ex)
                {
                    Log.Add("FEHLER: " + ex.ToString());
                }

                // Antwort auswerten
                ShowProgress("Antwort auswerten");

				if (esta.OrderData != null)
				{
					if (esta.OrderData.Length > 0)
					{
						if (Global.DebugLog)
						{
							Log.AddEbics("Empfangen", esta.OrderData.ToString());
						}
						ShowProgress("Abruf erfolgreich");

						if (Global.ExtendedLog) 
						{
							try {
                                Log.Add("");
                                Log.Add("Order-Data:" + esta.OrderData.ToString());
                                Log.Add("");
                            }
							catch
							{ }
						}

						System.Text.StringBuilder sb = new System.Text.StringBuilder();

						foreach(EbicsOrderCamtDocument cd in esta.CamtDocuments)
						{
							Log.Add("   Filename:  " + cd.FileName);
							Log.Add("     Filelength:" + cd.FileData.Length);
							// Each document is decoded with Encoding.Default and appended, so
							// MibelixCAMT receives several documents in one string.
							string aString = System.Text.Encoding.Default.GetString(cd.FileData);
							
							Log.Add("     FileData: " + MibelixProcs.Left(aString, 40));
							sb.Append(aString); // mehrere Camtdocuments zusammenhängen
						}
							
						Log.Add("CAMT Länge = " + sb.Length);
						if(sb.Length==0)
						{
							Log.Add("CAMT leer");
						}
						else
						{
							Log.Add("CAMT : " + MibelixProcs.Left(sb.ToString(),60));
						}

						EbicsResultCamtUms(sb.ToString(), Konto, SaveSaldo);
					}
				}
				return EbicsResults(rs.GetLong("ID"), esta);
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				MessageBox.Show("Beim Abruf der CAMT-Umsätze ist folgender Fehler aufgetreten:\n" + ex.ToString());
				return false;
			}
        }

        /// <summary>
        /// Downloads account statements (BKA) and passes the raw data with the account to
        /// clsResult.EbicsResultBKA; the order status is set as for the other downloads.
        /// </summary>
        private bool EbicsSendBKA(RecordSet rs, EbicsContact contact, KontoDaten Konto, IEbicsSecurityMedium secMedium)
        {
            try 
            {
                ShowStatus("Kontoauszüge abrufen");

                EbicsOrder esta = new EbicsOrder();
                esta.OrderType = "BKA";
                esta.Upload = false;
                esta.OrderAttribute = "DZHNN";
                esta.OrderParams = new EbicsStandardOrderParams();

                EbicsErrorClass ret = (EbicsErrorClass)(-1);
                Log.Add("  Erzeuge Transaction");
                EbicsTransaction aTransaction = new EbicsTransaction(contact, esta, secMedium.GetSecurityOperations(contact));
                aTransaction.Product = "MIBELIX-BanCo " + Application.ProductVersion;
                aTransaction.ProductInstituteID = "MIBELIX-BanCo";

                Log.Add("  Execute Transaction");
                try
                {
                    EbicsTransportWin32 aTransport = new EbicsTransportWin32();

                    ret = aTransaction.Execute(aTransport);
                }
                catch (System.Exception ex)
                {
                    Log.Add("FEHLER: " + ex.ToString());
                }

                // Antwort auswerten
                ShowProgress("Antwort auswerten");

                if (esta.OrderData != null)
                {
                    if (esta.OrderData.Length > 0)
                    {
                        ShowProgress("Abruf erfolgreich");

                        if (Global.ExtendedLog)
                        {
                            try
                            {
                                Log.Add("");
                                Log.Add("Order-Data:" + esta.OrderData.ToString());
                                Log.Add("");
                            }
                            catch
                            { }
                        }
                        
                        clsResult.EbicsResultBKA(esta.OrderData, Konto);
                    }
                }
                return EbicsResults(rs.GetLong("ID"), esta);
            } catch(Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                MessageBox.Show("Beim Abruf der CAMT-Umsätze ist folgender Fehler aufgetreten:\n" + ex.ToString());
                return false;
            }

        }

		/// <summary>
		/// Wandelt das HBCI-Format in das Date-Format
		/// </summary>

		private EbicsDateRange SetDateRange(string Von, string Bis, out bool SaveSaldo)		
		{
			// Converts the 8-character dates into an EbicsDateRange. An empty start means three
			// years before today, an empty end means today. SaveSaldo is true only when the range
			// ends today. Malformed dates show a message box and return null with SaveSaldo false.
			SaveSaldo = false;
			try
			{
				Log.Add("  SetDateRange: Start");
				EbicsDateRange DateRange = new EbicsDateRange();

				// VonDatum
				if(Von.Length == 0)
				{
					DateRange.DateRangeStart = System.DateTime.Today.AddYears(-3);
				}
				else
				{
					// Characters 0 to 3 are the year, 4 and 5 the month, 6 and 7 the day; a month
					// of 13 or a day of 00 makes the DateTime constructor throw.
					int y = int.Parse(Von.Substring(0, 4));
					int m = int.Parse(Von.Substring(4, 2));
					int d = int.Parse(Von.Substring(6, 2));
					DateRange.DateRangeStart = new System.DateTime(y, m, d);
				}

				// BisDatum
				if(Bis.Length == 0)
				{
					DateRange.DateRangeEnd = System.DateTime.Today;
					SaveSaldo = true;
				}
				else
				{
					int y = int.Parse(Bis.Substring(0, 4));
					int m = int.Parse(Bis.Substring(4, 2));
					int d = int.Parse(Bis.Substring(6, 2));
					DateRange.DateRangeEnd = new System.DateTime(y, m, d);

					// Saldo nur bei Abruf bis heute speichern
					if (DateRange.DateRangeEnd == System.DateTime.Today)
					{
						SaveSaldo = true;
					}
				}

				Log.Add("  SetDateRange: EndDatum  = " + DateRange.DateRangeEnd);
				Log.Add("  SetDateRange: SaveSaldo = " + SaveSaldo);
				return DateRange;
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
				MessageBox.Show("Fehler:\n"+ex.ToString(), "SetDateRange");
				return null;
			}
		}


		/// <summary>
		/// Shows the bank's return codes in a message box: the technical code when it is not
		/// "000000" or when no business code exists, followed by the business code when present.
		/// Nothing is shown when neither applies, and the order trace is logged with extended
		/// logging.
		/// </summary>
		private void EbicsShowResults(EbicsOrder aOrder)
		{
			string sCodes = "";
			Log.Add("  EbicsShowResult: Start");

			if (aOrder.TechnicalReturnCode != null)
            {
				if (aOrder.TechnicalReturnCode.ReturnCode != "000000" || aOrder.BusinessReturnCode == null)
                {
					Log.Add(aOrder.TechnicalReturnCode.ToString());
					sCodes = aOrder.TechnicalReturnCode.ToString();
				}
			}
			
			if (aOrder.BusinessReturnCode != null)
            {
				Log.Add(aOrder.BusinessReturnCode.ToString());
				if (sCodes.Length > 0) sCodes += "\r\n";
				sCodes += aOrder.BusinessReturnCode.ToString();
			}
			
			if (sCodes.Length > 0)
            {
				MessageBox.Show("Rückmeldung des Instituts:\r\n" + sCodes);
			}

			if (Global.ExtendedLog)
			{
				Log.Add("-------Trace Order--------");
				Log.Add(aOrder.TransactionTraceText);
			}
		}

        /// <summary>
        /// Overload for callers that need only the boolean.
        /// </summary>
        private bool EbicsResults(int ID, EbicsOrder aOrder)
        {
            int status;
            string Text;
            return EbicsResults(ID, aOrder, out status, out Text);
        }

        /// <summary>
        /// Derives the order status and text from the return codes, stores them on order ID (unless
        /// ID is 0) and returns true for a created status or status 2. The business code decides
        /// first: OK gives Erstellt, otherwise Fehlerhaft. The text is the report text or the
        /// library's text for the code's symbolic name, the technical text is appended, and the
        /// deciding code follows in parentheses.
        /// </summary>
        private bool EbicsResults(int ID, EbicsOrder aOrder, out int status, out string Text)
		{
			status = (int)AuftragStatus.Fehlerhaft; // 3 = error, 4 = success
			Text = "";
			string RetErr = "";

			if (aOrder.BusinessReturnCode != null)
			{
				Log.Add("Business-Return-Code: " + aOrder.BusinessReturnCode.ReturnCode.ToString());
				
				if (aOrder.BusinessReturnCode.OK)
				{
                    Log.Add("Business-Return-Code OK: status = success");
					status = (int)AuftragStatus.Erstellt;
				}
                else
				{
					Log.Add("Business-Return-Code NOT OK: status = error");
					status = (int)AuftragStatus.Fehlerhaft;
				}
				if (aOrder.BusinessReturnCode.ReportText != null)
				{
					Text = aOrder.BusinessReturnCode.ReportText;
					Log.Add(" Business-ReportText = " + Text);
				}
				else
				{
					string Symbol = EbicsReturnCode.GetSymbolicName(aOrder.BusinessReturnCode.ReturnCode, true);
					Log.Add(" SymbolicName = " + Symbol);
					Text = EbicsReturnCode.GetReportText(Symbol, true);
				}

                RetErr = aOrder.BusinessReturnCode.ReturnCode.ToString();
				if (Text.Length == 0) if (aOrder.BusinessReturnCode.ReturnCode == "090005") Text = "Keine Download-Daten verfügbar";
			}

            // status starts as Fehlerhaft, so the inner test only passes after an OK business
            // code; an order without a business code stays Fehlerhaft whatever the technical code
            // says. A technical code that is not OK but counts as Success keeps Erstellt;
            // otherwise the order fails and the technical code becomes the one shown.
            if (aOrder.TechnicalReturnCode != null)
            {
                // Bei Fehler im Businesscode (status=3 z.B. Auftrag nicht erlaubt): Businesstext verwenden
                if (status != (int)AuftragStatus.Fehlerhaft)
                {
                    if (aOrder.TechnicalReturnCode.OK)
                    {
                        Log.Add("Technical-Return-Code OK: status = success");
                        status = (int)AuftragStatus.Erstellt;
                    }
                    else
                    {
                        if (aOrder.TechnicalReturnCode.Success && status==(int)AuftragStatus.Erstellt)
                        {
                            Log.Add("Business-Return-Code Success: status nicht ändern");
                        }
                        else
                        {
                            Log.Add("Business-Return-Code NOT OK: status = error");
                            status = (int)AuftragStatus.Fehlerhaft;
                            RetErr = aOrder.TechnicalReturnCode.ReturnCode.ToString();
                        }

                    }
                }
                if (aOrder.TechnicalReturnCode.ReportText != null)
                {
                    Log.Add(" Technical-ReportText = " + aOrder.TechnicalReturnCode.ReportText);
                    Text = Text + aOrder.TechnicalReturnCode.ReportText;
                }
                else
                {
                    string Symbol = EbicsReturnCode.GetSymbolicName(aOrder.TechnicalReturnCode.ReturnCode, false);
                    Log.Add(" SymbolicName = " + Symbol);
                    Text = Text + EbicsReturnCode.GetReportText(Symbol, false);
                }
                if (RetErr == "") RetErr = aOrder.TechnicalReturnCode.ReturnCode.ToString();
            }
			
            // Example: business OK with report text "R" and technical text "T" gives "RT (business
            // code)". Without a business code the technical code fills the parentheses.
            if (RetErr != "") Text = Text + " (" + RetErr + ")";
			
			// Simulation overrides everything above, so every evaluated order is marked created
			// with the simulation text.
			if (gSendSim)
			{
				Text   = "SendSim - Auftrag als erfolgreich gekennzeichnet, aber nicht gesendet!!!";
				status = (int)AuftragStatus.Erstellt;
			}

			ShowProgress("Rückmeldung: " + Text);
			if (ID != 0)
			{
				Log.Add("  Auftrags-Status setzen");
				if(SetAuftragStatus(ID, status, Text)==false)
				{
					Log.Add(" SetAuftragsStatus= false");
				}
			}

			if (Global.ExtendedLog) 
			{
				Log.Add("-------Trace Order--------");
				Log.Add(aOrder.TransactionTraceText);
			}

			if (status == (int)AuftragStatus.Erstellt || status == 2)
				{
					return true;
				}
			return false;
		}

		

		/// <summary>
		/// Parses MT940 text for one account and writes its transactions with WriteEBICSToDatabase;
		/// SaveSaldo lets the writer store the balance. The optional MT940 file and the full MT940
		/// log line are produced only when bAbrufZugang is false, that is on the first parse of a
		/// download and not when EbicsSendOrders reuses it for another account. Errors are only
		/// logged.
		/// </summary>
		private void EbicsResultSTA(string mt, KontoDaten Konto, bool bAbrufZugang, bool SaveSaldo)
		{
			try
			{
                // Ergebnis in eine Datei schreiben, falls eingestellt
				if(bAbrufZugang == false)
                {
					if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.SaveEBICSMT940))
					{
						EbicsWriteMT940(mt, Konto);
					}
				}


				if (Global.ExtendedLog && bAbrufZugang == false) 
				{
					Log.Add("______________");
					Log.Add("MT940=" + mt);
				}
				Log.Add("  ParseFromMT940Ebics mt.length=" + mt.Length);

				Log.Add("  Parse für Konto " + Konto.KontoNummer);
				// The account number restricts the parse to this account's statements, which is
				// what lets one download serve several accounts.
				MibelixMT940 UmsList = new MibelixMT940(mt, Konto.KontoNummer);

				ShowProgress(UmsList.Count + " Umsätze gefunden");
				if (UmsList.Count > 0) // also Umsätze wirklich da 
				{
					if (Global.ExtendedLog)
					{
						try
						{
                            foreach (MibelixUmsatz aUms in UmsList.Umsaetze)
                            {
                                Log.Add("Datum/Name/Betrag: " + aUms.Buchungsdatum + " / " + aUms.Name.GetFirst() + " / " + aUms.Betrag.Wert);
                            }
						}
						catch(Exception ex)
						{
							Log.Add("FEHLER: " + ex.ToString());
						}
					}

					ShowProgress("In Datenbank schreiben");

                    MibelixWriteToDB.WriteEBICSToDatabase(Konto.KontoID, UmsList.Umsaetze, Global.DbConn, this.ParserCallback, SaveSaldo);
                    Log.Add("Nach WriteToDatabase: Global.DbConn null = " + (Global.DbConn == null));

					if (gParserLog || Global.ExtendedLog)
					{
						Log.Add("----------- Parser-Log -----------");
						Log.Add(Logger.Log);
						Log.Add("--------- Ende Parser-Log --------");
					}
                }
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
			}
		}

        /// <summary>
        /// Progress callback for the MT940 writer; it shows only the text.
        /// </summary>
        private void ParserCallback(int Status, double percent, string text)
        {
            ShowProgress(text);
        }

		/// <summary>
		/// Parses MT942 pending items and hands them to WriteUngebuchteUms for this account.
		/// </summary>
		private void EbicsResultVMK(string mt, KontoDaten Konto)
		{
			try
			{
				if (Global.ExtendedLog) 
				{
					Log.Add("______________");
					Log.Add("MT942=" + mt);
				}
				Log.Add("  ParseFromMT942Ebics");
				string BLZ = Konto.BLZ_Konto;
				if (string.IsNullOrEmpty(BLZ)) BLZ = Konto.BIC;

                ShowProgress("Vormerkposten auswerten und in Datenbank schreiben");

                MibelixMT942 Result = new MibelixMT942(mt);
                Log.Add("MT942 Count = " + Result.Umsaetze.Count);

                // Vormerkungen in DB schreiben
                WriteUngebuchteUms(Result.Umsaetze, Konto);
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
			}
		}

        /// <summary>
        /// Replaces the pending items of one account. All OffeneUmsätze rows of this account and
        /// pending type are deleted first, so an empty MT942 leaves none behind. Items with an
        /// empty amount are skipped; the rest get consecutive IDs from the next free ID and status
        /// TempUmsatz.
        /// </summary>
        private void WriteUngebuchteUms(List<MibelixUmsatz> umsaetze, KontoDaten Konto)
        {
            try
            {
                Log.Add("WriteUngebuchteUms: Delete");
                Log.Add("WriteUngebuchteUms: DbConn.Status = " + Global.DbConn.State());
                Log.Add("WriteUngebuchteUms: Konto null = " + (Konto == null));
                Log.Add("WriteUngebuchteUms: Konto.KontoID = " + Konto.KontoID);

                // löschen nach Konto und Typ
                Global.DbConn.Execute("DELETE FROM OffeneUmsätze WHERE KontoID = " + Konto.KontoID +
                    " AND Typ = " + ((int)clsUngebuchte.Typ).ToString());

                Log.Add("WriteUngebuchteUms: umsaetze null = " + (umsaetze == null));
                Log.Add("WriteUngebuchteUms: Count = " + umsaetze.Count);
                if (umsaetze.Count > 0)
                {
                    Log.Add("WriteUngebuchteUms: New Recordset");
                    RecordSet aRS = new RecordSet("SELECT * FROM OffeneUmsätze WHERE KontoID = " + Konto.KontoID, Global.DbConn);
                    int id = Database.GetNextId("OffeneUmsätze", Global.DbConn);
                    
                    Log.Add("WriteUngebuchteUms: For each");
                    foreach (MibelixUmsatz aUms in umsaetze)
                    {
                        if (aUms.Betrag.Wert != "")
                        {
                            Log.Add("WriteUngebuchteUms: Add " + aUms.Betrag.Wert + " / " + aUms.VWZ.GetAll('\t'));
                            aRS.AddNew();
                            aRS.SetLong("ID", id);
                            id += 1;

                            aRS.SetLong("Typ", (int)clsUngebuchte.Typ);
                            aRS.SetLong("Status", (int)clsUngebuchte.Status.TempUmsatz);
                            aRS.SetLong("KontoID", Konto.KontoID);
                            aRS.SetValue("KontoNummer", aUms.GegenKonto.Nummer);
                            aRS.SetValue("BLZ_Konto", aUms.GegenKonto.BLZ);
                            aRS.SetValue("Betrag", aUms.Betrag.Wert);
                            aRS.SetValue("Währung", aUms.Betrag.Waehrung);
                            aRS.SetValue("Name", aUms.Name.GetAll('\t'));
                            aRS.SetValue("VWZ", aUms.VWZ.GetAll('\t'));
                            aRS.SetValue("BuchungsDatum", aUms.Buchungsdatum);
                            aRS.SetValue("Wertstellungsdatum", aUms.Wertstellungsdatum);
                        }
                    }
                    aRS.Update();
                    aRS.Close();
                }

            }
            catch (Exception ex)
            {
                Log.Add("WriteUngebuchteUms: Exception: " + ex.ToString());
                MessageBox.Show("Fehler beim Schreiben der Vormerkposten: " + Environment.NewLine + ex.Message, "WriteUngebuchteUms");
            }
        }


		/// <summary>
		/// Handles a camt download packed as a ZIP archive. It checks the four-byte ZIP local file
		/// header signature, reads the size, name-length and extra-length fields from their fixed
		/// header offsets and logs them, then passes the buffer's text to MibelixCAMT for the
		/// account's IBAN. Example: name length 12 and extra length 0 put the file data at 30 + 12
		/// + 0 = 42.
		/// </summary>
		private void EbicsResultC53(EbicsDataBuffer bufCamt, KontoDaten Konto, bool SaveSaldo)
		{
			try
			{
				ShowProgress("CAMT-Umsätze auswerten");

				Log.Add("Order-Data:" + bufCamt.ToHex().Substring(0,40));

				if (bufCamt[0] == 0x50 && bufCamt[1] == 0x4B &&
				    bufCamt[2] == 0x03 && bufCamt[3] == 0x04 )
				{
					int packing = bufCamt[8] * 256 + bufCamt[9];
					Log.Add ("Komprimierung = " + packing);
					// Little-endian 32-bit values: the lowest byte comes first. Example: bytes 10
					// 00 00 00 at offset 18 give 16.
					int filelen = bufCamt[18] + bufCamt[19] * 256 + bufCamt[20] * 65536 + bufCamt[21] * 16777216;
					Log.Add ("FileLen = " + filelen);
					int uncompbytes = bufCamt[22] + bufCamt[23] * 256 + bufCamt[24] * 65536 + bufCamt[25] * 16777216;
					Log.Add ("Uncompressed Size = " + uncompbytes);
					int flenlen = bufCamt[26] + bufCamt[27] * 256;
					Log.Add ("FileNameLen = " + flenlen);
					int extralen = bufCamt[28] + bufCamt[29] * 256;
					Log.Add ("ExtraLen = " + extralen);
					byte[] filename = new byte[flenlen];
					Array.Copy (bufCamt.Bytes, 30, filename, 0, flenlen);
					ShowProgress ("Datei-Name: " + System.Text.Encoding.Default.GetString(filename));
					int filestart = 30 + flenlen + extralen;
					Log.Add ("FileStart = " + filestart);
					ShowProgress("CAMT-Datensatz auswerten");
					Log.Add("CAMT-Parsen für Konto " + Konto.KontoID + " IBAN = " + Konto.IBAN);

					MibelixCAMT Camt = new MibelixCAMT(bufCamt.ToString(), Konto.IBAN);
					int cnt = Camt.Count;
					if(cnt==0)
					{
						ShowProgress("Es wurden keine CAMT-Umsätze gefunden");
					}
					else
					{
						ShowProgress(cnt + " Umsätze übernehmen");

						ShowProgress("Umsätze in Datenbank schreiben");

                        MibelixWriteToDB.WriteEBICSToDatabase(Konto.KontoID, Camt.Umsaetze, Global.DbConn, Callback, SaveSaldo);
					}
					Camt.Close();
                    if (Global.ExtendedLog || this.gParserLog)
                    {
                        Log.Add(Logger.Log);
                    }
				}
                else
                {
					Log.Add ("Keine Zip-Datei: " + bufCamt.ToHex().Substring(0,20));
                }
			   
			}
			catch(Exception ex)
			{
				Log.Add("PayPalResultC53:Catch: " + ex.ToString());
			}
		}

       
        /// <summary>
		/// Lesen der Umsätze aus dem zusammengesetzten C53-CAMT-String
		/// </summary>
		/// <param name="camtString"></param>
		/// <param name="Konto"></param>
		/// <param name="SaveSaldo"></param>

		private void EbicsResultCamtUms(string camtString, KontoDaten Konto, bool SaveSaldo)
		{
			// Parses the joined camt text for the account's IBAN and writes the transactions; an
			// empty result only shows a message. Camt.Close runs in both branches, and the parser
			// log is appended when extended or parser logging is on.
			try
			{
				ShowProgress("CAMT-Umsätze auswerten");
				Log.Add("CAMT-Parsen für Konto " + Konto.KontoID + " IBAN = " + Konto.IBAN);

				MibelixCAMT Camt = new MibelixCAMT(camtString, Konto.IBAN);
				int cnt = Camt.Count;
				if(cnt==0)
				{
					ShowProgress("Es wurden keine CAMT-Umsätze gefunden");
				}
				else
				{
					ShowProgress(cnt + " Umsätze übernehmen");
					ShowProgress("Umsätze in Datenbank schreiben");

                    MibelixWriteToDB.WriteEBICSToDatabase(Konto.KontoID, Camt.Umsaetze, Global.DbConn, Callback, SaveSaldo); 

				}
				Camt.Close();
				if(Global.ExtendedLog || this.gParserLog)
                {
					Log.Add(Logger.Log);
				}
			}
			catch(Exception ex)
			{
				Log.Add("EbicsResultCamtUms:Catch: " + ex.ToString());
			}
		}

		/// <summary>
		/// MT940-Datei ins MT-Verzeichnis schreiben
		/// </summary>
		/// <param name="mt"></param>
		
		private void EbicsWriteMT940(string mt, KontoDaten Konto)
		{
			// Appends the MT940 text to "<account number>[_date[_time]].sta" in the configured
			// folder: format "1" adds today's date, "2" date and time, any other value only the
			// number. Pfad is concatenated directly, so it must end with a path separator. With
			// EBICSUmsIgnorieren set, the intermediate balance tags :60M: and :62M: are rewritten
			// to the final tags :60F: and :62F: before writing.
			try
			{
				Log.Add("EBICS-MT940-Datei schreiben");

				string Pfad    = MibelixOption.GetSetting(MibelixOption.mibelixSettings.EBICSPath);
				string SettFormat = MibelixOption.GetSetting(MibelixOption.mibelixSettings.EBICSFormat);
                bool   SettUmsIgnorieren = MibelixOption.GetFlag(MibelixOption.mibelixFlags.EBICSUmsIgnorieren);

				Log.Add("  Pfad   =" + Pfad);
				Log.Add("  Format =" + SettFormat);
                Log.Add("  Replace=" + SettUmsIgnorieren);
				if(System.IO.Directory.Exists(Pfad))
				{
					string kt = Konto.KontoNummer;
					switch(SettFormat)
					{
						case "1":
                            kt = kt + "_" + MibelixProcs.TodayHbci();
							break;
						case "2":
                            kt = kt + "_" + MibelixProcs.TodayHbci() + "_" + MibelixProcs.NowHbci();
							break;
					}
					kt += ".sta";
					Log.Add("  Datei =" + kt);

                    if (SettUmsIgnorieren)
                    {
                        mt = mt.Replace(":60M:" , ":60F:");
						mt = mt.Replace(":62M:" , ":62F:");
                    }
                    
					// The writer opens in append mode, so several downloads under the same name,
					// such as repeated ones on one day with format "1", accumulate in one file.
					using(System.IO.StreamWriter sw=new System.IO.StreamWriter(Pfad+kt, true))
					{
						sw.Write(mt);
					}
				}
				else 
				{
					Log.Add("EBICS-Datei schreiben: Pfad existiert nicht");
				}
			}
			catch(Exception ex)
			{
				Log.Add("FEHLER: " + ex.ToString());
			}
		}



		/// <summary>
		/// Speichert den Saldo im KontoDatensatz ab
		/// </summary>
		/// <param name="KontoID"></param>
		/// <param name="Saldo"></param>
		/// <param name="SaldoStand"></param>
		/// <param name="SaldoZeit"></param>
		/// <returns></returns>

		private bool SaveSaldoToKonto(int KontoID, string Saldo, string SaldoStand, string SaldoZeit)
		{
			// Stamps the account row with the current date and time (SaldoStand column) and
			// today's date (SaldoAbruf). Only when Saldo is non-empty are amount, balance date and
			// time stored; the SaldoStand parameter goes into the SaldoDatum column.
			try
			{
				Log.Add("  SaveSaldoToKonto " + KontoID);

				RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), Global.DbConn);
				if (rs.RecordCount == 0 || rs.EOF)
				{
					Log.Add("Konto nicht gefunden: " + KontoID);
					return false;
				}

				rs.SetValue("SaldoStand", System.DateTime.Now.ToString());
				rs.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());

				if (Saldo.Length > 0)
				{
                    rs.SetValue("Saldo", Saldo);
					rs.SetValue("SaldoDatum", SaldoStand);
					rs.SetValue("SaldoZeit",  SaldoZeit);	
				}
				rs.Update();
				return true;
			}
			catch(Exception ex)
            {
				Log.Add("Fehler: " + ex.ToString());
				return false;
            }
		}

		/// <summary>
		/// Records today as the transaction retrieval date of the account.
		/// </summary>
		private bool SaveUmsStandToKonto(int KontoID)
		{
            RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = " + KontoID.ToString(), Global.DbConn);
			if (rs.RecordCount == 0 || rs.EOF)
			{
				Log.Add("Konto nicht gefunden: " + KontoID);
				return false;
			}

            rs.SetValue("UmsStand", MibelixProcs.TodayHbci());
			rs.Update();
			return true;
		}

		/// <summary>
		/// SammelID: Nachbearbeitung nach send
		/// Kopie des Sammelauftrags mit neuem Termin
		/// </summary>

		private bool SammelNachSend(int SammelID)
		{
			// Runs after a successful bulk upload. Bulk orders with a positive Turnus and one of
			// the listed Kennungen get a copy with the next execution date; HKIPM is not among
			// them. The original is then set to status 1 with today's date.
			try
			{
				Log.Add("SammelNachSend");
				RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.DbConn);
				if (rs.RecordCount == 0 || rs.EOF)
				{
					Log.Add("  Sammelauftrag nicht gefunden: " + SammelID);
					return false;
				}
				string Kennung  = rs.GetValue("Kennung");
				int Turnus      = rs.GetLong("Turnus");

				if (Turnus > 0 && (Kennung == "HKSUB" || Kennung == "HKSLA" || Kennung == "HKCCM" ||
					Kennung == "HKCME" || Kennung == "HKDME" || Kennung == "HKBME" ||Kennung == "HKDMC"))
				{
					Log.Add("  SammelCopyAuftrag");

					// Auftrag kopieren und Datum fortschreiben
					SammelCopyAuftrag(SammelID);
				}

				rs.SetLong ("Status", 1);
				rs.SetValue("Datum", MibelixProcs.TodayHbci());
				rs.Update();
				return true;
			}
			catch(Exception ex)
            {
				Log.Add("SammelNachSend: Fehler: " + ex.ToString());
				return false;
            }
		}

		/// <summary>
		/// SammelCopyAuftrag kopieren - Datum fortschreiben
		/// </summary>

		private bool SammelCopyAuftrag(int SammelID)
		{
			// Copies a bulk order and all its entries under new IDs. The new master is added
			// through a recordset queried with ID 0, used only as an insert target; it gets status
			// Setup, the outbox type, the current date and time and an execution date moved on by
			// Turnus months. A failed master copy returns false before any entry is copied, while
			// a failure during the entry copy leaves the new master without all its entries.
			int NeueSammelID = 0;
			try
			{
				RecordSet rs = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.DbConn);
				NeueSammelID = Database.GetNextId("Sammelaufträge", Global.DbConn);
				RecordSet rs2 = new RecordSet("SELECT * FROM Sammelaufträge WHERE ID = 0", Global.DbConn);

				rs2.AddNew();
				rs2.SetLong("ID",    NeueSammelID);
				rs2.SetLong("KontoID", rs.GetLong("KontoID"));
				rs2.SetLong("Status", (int)AuftragStatus.Setup);
				rs2.SetLong("Typ", (int)AuftragTyp.atOutbox);
				rs2.SetLong("Flags", 0);
				rs2.SetValue("Kennung", rs.GetValue("Kennung"));
				rs2.SetLong("turnus", rs.GetLong("turnus"));
				rs2.SetValue("Name", rs.GetValue("Name"));
				rs2.SetLong("Anzahl", rs.GetLong("Anzahl"));
				rs2.SetValue("Währung", rs.GetValue("Währung"));
				rs2.SetValue("betrag", rs.GetValue("betrag"));
				rs2.SetValue("RefNr", rs.GetValue("RefNr"));
				rs2.SetValue("Datum", MibelixProcs.TodayHbci());
				rs2.SetValue("Zeit", MibelixProcs.NowHbci());
				rs2.SetValue("AusfDatum", GetNextTermin(rs.GetValue("AusfDatum"), rs.GetLong("turnus")));
				rs2.SetValue("GläubigerID", rs.GetValue("GläubigerID"));
				rs2.Update();
			}
			catch(Exception)
            {
				return false;
            }

			// Sammeleinzelaufträge kopieren
			try
			{
                RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString(), Global.DbConn);
                RecordSet rs2 = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = 0", Global.DbConn);

				// Entry IDs are consecutive from the next free ID; the copies get ZahlID, Turnus
				// and Kategorie set to 0.
				int id = Database.GetNextId("SammelEinzel", Global.DbConn);

				while (!rs.EOF)
				{
					rs2.AddNew();
					rs2.SetLong("ID",        id);
					id++;												// für jeden Eintrag neue ID
					rs2.SetValue("Konto_Empf",rs.GetValue("Konto_Empf"));
					rs2.SetLong("SammelID",  NeueSammelID);
					rs2.SetValue("Kennung",  rs.GetValue("Kennung"));
					rs2.SetValue("BLZ_Empf", rs.GetValue("BLZ_Empf"));
					rs2.SetValue("Name",     rs.GetValue("Name"));
					rs2.SetValue("Währung",  rs.GetValue("Währung"));
					rs2.SetValue("betrag",   rs.GetValue("betrag"));
					rs2.SetValue("TextSchl", rs.GetValue("TextSchl"));
					rs2.SetValue("Vwz",      rs.GetValue("Vwz"));
					rs2.SetLong("ZahlID",      0);
					rs2.SetLong("Turnus",      0);
					rs2.SetLong("Kategorie",   0);
					rs2.SetValue("Mandatsref", rs.GetValue("Mandatsref"));
					rs.MoveNext();
				}
				rs2.Update();
			}
			catch(Exception)
            {
				return false;
            }
			return true;
		}

		/// <summary>
		/// Das nächste Datum für den nächsten Sammelauftrag einer Serie ermitteln
		/// </summary>

		private string GetNextTermin(string Datum, int Turnus)
		{
			// Moves an 8-character date forward by Turnus months; Turnus 0 or -1 returns an empty
			// date. AddMonths clamps to the month end, so a date on the 31st moved by one month
			// into a 30-day month lands on the 30th.
			DateTime cDatum;
			if (Turnus == -1 || Turnus == 0)
				return "";
			cDatum = ConvHbci2Date(Datum);
			cDatum = cDatum.AddMonths(Turnus);
			return MibelixProcs.ConvDate2Hbci(cDatum);
		}

		/// <summary>
		/// Parses the 8-character form as year (4), month (2) and day (2); shorter strings or
		/// invalid values throw.
		/// </summary>
		private DateTime ConvHbci2Date(string Datum)
		{
			int y = Int32.Parse(Datum.Substring(0, 4));
			int m = Int32.Parse(Datum.Substring(4, 2));
			int d = Int32.Parse(Datum.Substring(6, 2));
			DateTime retVal = new DateTime(y, m, d);
			return retVal;
		}

		private string ConvTime2Hbci(DateTime Zeit)
		{
			string m  = Zeit.Minute.ToString().PadRight(2, '0');
			string s  = Zeit.Second.ToString().PadRight(2, '0');
			return Zeit.Hour.ToString().PadRight(2, '0') + m + s;
		}

		/// <summary>
		/// Flushes the listener and copies its collected trace into the log; only aListener, the
		/// most recent listener, is read. Every exception is swallowed, so finishing an action does
		/// not fail because of logging.
		/// </summary>
		private void FinishLog()
		{
			try
			{
				if(aListener!=null)
				{
					Log.Add("\r\n_________TRACE__________\r\n");
					aListener.Flush();
					if(!string.IsNullOrEmpty(aListener.GetTrace()))
					{
						Log.Add(aListener.GetTrace());
					}
				}
			}
			catch(Exception)
			{
				// muss zB wegen Connection-Lost ignoriert werden
			}
		}

		/// <summary>
		/// Next free value of a numeric column, computed as maximum plus one. Example: a largest Nr
		/// of 9 gives 10.
		/// </summary>
		private int GetNextID(string sKey, string sTabelle, Mibelix.Banco.Db.Connection Db)
		{
			RecordSet rs = new RecordSet();
			int nMax;
			nMax = rs.GetMax(sKey, sTabelle, Db);
			rs = null;
			return nMax + 1;
		}

		/// <summary>
		/// Writes status and text to one Aufträge row. Erstellt also moves the row from the outbox
		/// to the old box with today's date and time and, when UserSave.SaveSend is on and the
		/// order has an amount, rewrites its signature with the current user's name. Fehlerhaft ORs
		/// the error bit into Flags, so repeated failures leave the flags as they are. Returns
		/// false when the row is missing, or on an exception, which also shows a box.
		/// </summary>
		private bool SetAuftragStatus(int ID, int status, string ErrText)
		{
			try
			{
				Log.Add("  Auftrags-Status setzen: ID = " + ID + " Status = " + status);
				RecordSet rs = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Aufträge WHERE ID = " + ID.ToString(), Global.DbConn);
				Log.Add("SetAuftragStatus: Global.DbConn.state = " + Global.DbConn.State());
				Log.Add("SetAuftragStatus: rs.State = " + rs.State());
				if (rs.RecordCount == 0 || rs.EOF)
				{
					Log.Add("Auftrag nicht gefunden: " + ID);
					return false;
				}
				rs.SetLong("Status", status);
                rs.SetValue("ErrText", ErrText);
				// bei Erstellt Typ auf Senden + Datum + Zeit 
				if (status == (int)AuftragStatus.Erstellt)
				{
					rs.SetLong("Typ", (int)AuftragTyp.atOldBox);
					rs.SetValue("Datum", MibelixProcs.TodayHbci());
					rs.SetValue("Zeit", MibelixProcs.NowHbci());

					// Signaturdaten setzen
					if (UserSave.SaveSend)
					{
						Log.Add(" SaveSend");
						string signatur;
						string Code, Name;

						bool bIrr = false;
						string Betrag = rs.GetValue("Betrag");
						if (Betrag != "")
						{

							signatur = rs.GetValue("Signatur");
							Log.Add("Signatur = " + signatur);
							// The saved code of the previous signature is kept while the name is
							// replaced by the current UserSave name; a non-empty code sets the
							// bIrr argument of the new signature.
							Mibelix.Banco.Exe.clsUserSave.AuftrGetSavedUser(signatur, out Code, out Name);
							Name = UserSave.Name;
							if (!string.IsNullOrEmpty(Code))
							{
								bIrr = true;
							}
							string sig = Mibelix.Banco.Exe.clsUserSave.AuftrSetSavedUser(Code, Name, bIrr, UserSave.SaveSend);
							Log.Add("Signatur neu = " + sig);
							rs.SetValue("Signatur", sig);
						}
					}
				}
				else if(status == (int)AuftragStatus.Fehlerhaft)								// bei 3 = error Fehler in Flags setzen
				{
					// Fehler setzen
					int flags = rs.GetLong("Flags");
					flags = flags | (int)MibelixKonto.AuftrFlag.Fehler;
					rs.SetLong("Flags", flags);
				}
				rs.Update();
				return true;
			}
			catch(Exception ex)
			{
                Log.Add("  SetAuftragStatus: Exception: " + ex.ToString());
				MessageBox.Show(ex.ToString(), "SetAuftragStatus");
				return false;
			}
		}

    }
}
