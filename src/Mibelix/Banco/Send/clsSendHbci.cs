/*
 * Builds and transmits one bank's pending HBCI/FinTS orders through the shared Global.Hb session.
 * Send starts the session, selects the bank's user and, if configured, prompts for the chip card
 * or key disk. It then calls HbFill, which either builds a single activation transfer or lets
 * FillRequests walk the matching Aufträge rows and pass each one to a filler chosen by its
 * Kennung. The fillers write into Global.Hb's shared order objects and register a request through
 * a SetIt-style call. After sending, Send evaluates the response, checks for parameter updates and
 * may keep the PIN. On connection errors, CheckNewUrl looks for new server data, first online and
 * then in a local INI file.
 */
using System;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using mibelixRights = Mibelix.Banco.Option.MibelixOption.mibelixRights;
using HbInstFlags = Mibelix.Banco.Send.eBankflags;

namespace Mibelix.Banco.Send
{
	/// <summary>
	/// Stateless helper class; all shared state lives in Global, Global.Hb and the option classes.
	/// </summary>
	internal static class clsSendHbci
	{
		/// <summary>
		/// Returns the negation of the flag that HbAntwortAuswerten reports through its out
		/// parameter. That flag starts false, so the method returns true whenever the send step is
		/// never reached, for example when user selection or Hb.Init fails. It returns false
		/// directly only when an exception is caught.
		/// </summary>
		public static bool Send(int Status, clsBank Bank)
		{
			// Holds the name of the stage in progress so the exception handler can report where
			// the failure happened; it stays empty if the failure comes before Hb.Init.
			string position = "";
			try
			{
				bool ret = false;

				// Every later step, including InsertMedium and the fillers, reads Global.Hb, so it
				// must be initialised first.
				Global.InitHb();
				if (clsDb.HbSetUserByID(Bank))
				{
					Log.Add("ShowInsertMedium = " + MibelixOption.Flag.ShowInsertMedium);
					// The prompt comes before Hb.Init so the user can insert the security medium
					// before the session is opened.
					if (MibelixOption.Flag.ShowInsertMedium)
					{
						InsertMedium();
					}
					position = "Hb.Init";
					if (Global.Hb.Init(true))
					{
						// Only PIN/TAN banks that have no TAN medium name and are not
						// retrieval-only get their medium name checked, and this happens before
						// any order is filled.
						if (Bank.Modus == HbSecModus.HB_HBCI_PIN_TAN)
						{
							if (Bank.TANMedBez == "")
							{
								if (!Bank.NurAbruf)
								{
									clsHbciAdmin.CheckTANMediumBez(Bank, false);
								}
							}
						}

						position = "FillRequests";
						// HbFill can return true without registering anything, because
						// FillRequests reports success as soon as one row passes the account
						// filters. The RequestCount check below therefore keeps empty sends from
						// going out.
						if (HbFill(Bank, Status))
						{
							if (Global.Hb.RequestCount() > 0)
							{
								position = "Hb.Send";
								Global.Hb.Send();
								// The error code is captured right after Send so the branches
								// below and later code see the result of this transmission.
								Global.LastErrorCode = Global.Hb.Fehler.Code;
								// Error 20912 after sending leads to the server-data lookup; error
								// 9955 leads to a TAN medium check with the flag set to true.
								if (Global.LastErrorCode == 20912)
								{
									CheckNewUrl(Bank);
								}
								else if (Global.LastErrorCode == 9955)
								{
									// Auftrag braucht sicherheitsmedium
									clsHbciAdmin.CheckTANMediumBez(Bank, true);
								}
								position = "AntwortAuswerten";
								// Global.Sent is OR-accumulated, so once any send in the program
								// has set it, it stays true.
								Global.Sent = clsResult.HbAntwortAuswerten(out ret, false, Bank.BankID, 1) | Global.Sent;
								clsFreischalt.CheckPay();

								position = "HbCheckParamUpdate";
								// Parameter updates are checked only after the response has been
								// evaluated.
								clsParams.HbCheckParamUpdate(Bank.BankID, false);
							}
							else
								Log.Add("Request-Count = 0");
						}
						else
						{
							Log.Out("Sendevorgang abgebrochen");
							Log.Out("HbFill - keine Aufträge zum Senden");
						}
					}
					else
					{
						Log.Add("Hb.Init = False");
						Global.LastErrorCode = Global.Hb.Fehler.Code;
						// An init failure with code 20912 or 900 also triggers the server-data
						// lookup, the same as error 20912 after sending.
						if ((Global.LastErrorCode == 20912) || (Global.LastErrorCode == 900))
						{
							CheckNewUrl(Bank);
						}
					}
				}
				else
				{
					Log.Add("HbSetUserByID = False");
				}

				// Runs on every path that does not throw, including failed user selection and
				// failed init, so a PIN entered during this attempt can be kept.
				RememberPIN(Bank);
				Log.HbciLogAdd();

				return !ret;
			}
			catch (System.Exception ex)
			{
				// Logs the stage and full exception, flushes the HBCI log and shows a message box;
				// the caller then receives false.
				Log.Add("SendHbci.Send: Exception Pos = " + position);
				Log.Add("SendHbci.Send: Exception = " + ex.ToString());
				Log.HbciLogAdd();
				MibelixOption.MsgBox("Abbruch des Sendevorgangs!" + Environment.NewLine + "Fehler: " + ex.Message
					+ Environment.NewLine + "Fehlerposition: " + position, "HbSend: SendHbci.Send");
				return false;
			}
		}

		/// <summary>
		/// Acts only when the user has XActive and XDoRememberPIN set and the session holds a
		/// non-empty PIN. It then adds an entry with the bank's ID to Global.XBankPins, copies the
		/// PIN onto the Bank object and clears it from the session user. An empty PIN is only
		/// logged.
		/// </summary>
		private static void RememberPIN(clsBank Bank)
		{
			if (Global.Hb.User.XActive)
			{
				if (Global.Hb.User.XDoRememberPIN)
				{
					if (Global.Hb.User.PIN != "")
					{
						Log.Add("RememberPIN: " + Bank.BankName);
						clsBank PinBank = Global.XBankPins.Add();
						PinBank.BankID = Bank.BankID;
						Bank.PIN = Global.Hb.User.PIN;
						Global.Hb.User.PIN = "";
					}
					else
					{
						Log.Add("RememberPIN EMPTY: " + Bank.BankName);
					}
				}
			}
		}

		/// <summary>
		/// While an activation is pending, one HKCCS transfer is built from clsFreischalt.Auftrag
		/// on the activation account, and both BankSend and Status are ignored. Otherwise the work
		/// goes to FillRequests. In the activation case the result is true only if SetIt returns a
		/// positive value.
		/// </summary>
		static bool HbFill(clsBank BankSend, int Status)
		{
			if (clsFreischalt.IsFreischaltung)
			{
				KontoDaten cfreiKlt = Global.Konten.ItemByID(clsFreischalt.KontoID);
				Global.Hb.Auftrag.Daten.Kennung = "HKCCS";
				Global.Hb.Auftrag.Daten.Konto.Nummer = cfreiKlt.KontoNummer;
				Global.Hb.Auftrag.Daten.Konto.BLZ = cfreiKlt.BLZ_Konto;
				Global.Hb.Auftrag.Daten.Konto.IBAN = cfreiKlt.IBAN;
				Global.Hb.Auftrag.Daten.Konto.BIC = cfreiKlt.BIC;
				Global.Hb.Auftrag.Daten.Konto.UnterKonto = cfreiKlt.UnterKonto;
				// The counter-account IBAN and BIC are written into the Nummer and BLZ fields of
				// GegenKonto.
				Global.Hb.Auftrag.Daten.GegenKonto.Nummer = clsFreischalt.Auftrag.GegenKonto.IBAN;
				Global.Hb.Auftrag.Daten.GegenKonto.BLZ = clsFreischalt.Auftrag.GegenKonto.BIC;
				Global.Hb.Auftrag.Daten.Name.set_Item(1, cfreiKlt.Inhaber);
				Global.Hb.Auftrag.Daten.Betrag.set_Wert(clsFreischalt.Auftrag.Betrag.Wert);
				Global.Hb.Auftrag.Daten.Betrag.set_Währung(clsFreischalt.Auftrag.Betrag.Waehrung);
				Global.Hb.Auftrag.Daten.GegenName.set_Item(1, clsFreischalt.Auftrag.Empfaenger);
				Global.Hb.Auftrag.Daten.GegenName.set_Item(2, "");
				Global.Hb.Auftrag.Daten.TextSchl = 51;
				Global.Hb.Auftrag.Daten.TextSchlStr = "51";
				Global.Hb.Auftrag.Daten.Vwz.set_Item(1, clsFreischalt.Auftrag.Verwendungszweck);
				// The fixed ID -99 is passed in place of a database row ID, since this order does
				// not come from the Aufträge table.
				if (Global.Hb.Auftrag.SetIt(-99, Global.Hb.Auftrag.Daten.Kennung) > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
				return FillRequests(BankSend, Status);
		}

		/// <summary>
		/// Reads every Aufträge row of the HBCI type with the given Status and fills one request
		/// per row that passes the account filters. Fillers report results by value: a positive ret
		/// means registered; 0 means preparation failed, and the user is asked whether to continue;
		/// -1 from some cases aborts the whole fill. A row that no case touches keeps ret = -1 and
		/// is skipped silently. Afterwards, automatic balance and transaction queries are added for
		/// accounts that received an order.
		/// </summary>
		static bool FillRequests(clsBank Bank, int Status)
		{
			int ret;
			string KontoNr = "";
			string BLZ, Währung, UKonto, IBAN, BIC;
			string Kennung = "";
			bool ret1 = false;
			int ID;
			KontoDaten cKonto;
			// Account IDs that received at least one registered order in this run; only these
			// accounts get automatic queries after the loop.
			System.Collections.Generic.Dictionary<int, bool> Sammlers
				 = new System.Collections.Generic.Dictionary<int, bool>();
			// Account IDs that already got an explicit HKSAL request, so the automatic balance
			// query is not added a second time.
			System.Collections.Generic.Dictionary<int, bool> Saldens
				 = new System.Collections.Generic.Dictionary<int, bool>();
			// Account IDs that already got an explicit transaction request (HKCAZ, HKKAN, HKKAZ),
			// so the automatic transaction query is skipped for them.
			System.Collections.Generic.Dictionary<int, bool> UmsSaldens
				 = new System.Collections.Generic.Dictionary<int, bool>();

			try
			{
				// Zu versendende Aufträge
				RecordSet Aufträge = new RecordSet("SELECT * FROM Aufträge WHERE Typ = "
					+ ((int)SendTyp.HbType) + " And Status = " + Status, Global.Db);
				// With no matching rows, false makes Send log that the send was aborted.
				if (Aufträge.EOF)
				{
					Log.Add("FillRequests : EOF, keine Aufträge");
					return false; // kann nur im manuellen Modus vorkommen, da sonst nach SucheUnversandt sicher eine satz verfügbar wäre
				}

				while (!Aufträge.EOF)
				{
					int KontoID = Aufträge.GetLong("KontoID");

					cKonto = null;
					// Without the general HBCI right, cKonto stays null, so the row is skipped
					// without a message.
					bool HasRight = MibelixOption.Rechte.HasRight(mibelixRights.HbRight, KontoID);
					if (HasRight)
					{
						cKonto = Global.Konten.ItemByID(KontoID);
						// The account is missing or not active, so the user is told which row and
						// account are affected and the row is skipped.
						if (cKonto == null)
						{
							Kennung = Aufträge.GetValue("Kennung");
							ID = Aufträge.GetLong("ID");
							Log.Add("cKonto == null für " + Kennung + " / ID = " + ID
								+ " KontoID = " + KontoID);
							System.Windows.MessageBox.Show("Für diesen Auftrag mit Kennung " + Kennung
								+ " (" + Hbci.HbciSegmente.GetSegmentText(Kennung) + ") und ID " + ID
								+ " ist das zugehörige Konto (mit ID " + KontoID
								+ ") nicht vorhanden oder aktuell nicht aktiv/sichtbar."
								, "FillRequests: Konto ungültig");
						}
					}
					if (cKonto != null)
					{
						// Rows for accounts of another bank, or for accounts not in this bank's
						// send list, are skipped.
						if ((cKonto.BankID == Bank.BankID) && (IsSendeKonto(KontoID, Bank)))
						{
							// An AktivKontoId of 0 means all accounts; any other value limits the
							// run to that single account.
							if ((Global.AktivKontoId == 0) || (Global.AktivKontoId == KontoID))
							{
								// ret1 is set before the switch, so the method reports true even
								// if this row's fill fails.
								ret1 = true;

								KontoNr = cKonto.KontoNummer;
								BLZ = cKonto.BLZ_Konto;
								Währung = cKonto.KontoWährung;
								UKonto = cKonto.UnterKonto;
								IBAN = cKonto.IBAN;
								BIC = cKonto.BIC;
								Global.Hb.Auftrag.Daten.Konto.KontoName = cKonto.KontoName;

								// Reset for every row: cases whose option or rights checks fail
								// leave -1, which is neither success nor the prompting 0.
								ret = -1;
								Kennung = "";
								Kennung = Aufträge.GetValue("Kennung");

								ID = Aufträge.GetLong("ID");
								string DatumVon = Aufträge.GetValue("DatumVon");
								string DatumBis = Aufträge.GetValue("DatumBis");

								switch (Kennung)
								{
									// Kontostand
									case "HKBAZ":
									case "DKBAZ":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbKontoBestand, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												ret = Global.Hb.ZahlVerkehr.GetBestand(ID, KontoNr, BLZ
													, ref UKonto, IBAN, BIC);
											}
										}
										break;

									// SEPA Kontostand abfragen
									case "HKCAZ":
										if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
										{
											ret = Global.Hb.Umsatz.SetItSEPA(ID, KontoNr, BLZ, Währung, IBAN
												, BIC, UKonto, true, Aufträge.GetValue("DatumVon")
												, Aufträge.GetValue("DatumBis"));
											// Marking the account keeps the automatic transaction
											// query after the loop from adding a second request.
											if ((ret > 0) && Global.UmsAutom)
												if (!UmsSaldens.ContainsKey(KontoID))
													UmsSaldens.Add(KontoID, true);
										}
										break;

									// Depotübersicht
									case "HKCDB":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DtZrv, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												// The account number and bank code are joined with a
												// colon into the last argument.
												ret = Global.Hb.Bestand.SetGVSEPABestand("HKCDB", ID, false
													, IBAN, BIC, KontoNr + ":" + BLZ);
											}
										}
										break;

									// SEPA-Überweisung Terminierte Sammelüberweisung löschen
									case "HKCSB":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DtZrv, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												ret = Global.Hb.Bestand.SetGVSEPABestand("HKCSB", ID, false
													, IBAN, BIC, KontoNr + ":" + BLZ);
											}
										}
										break;

									// SEPA-Lastschrift Mitteilung über Nicht eingelöste Lastschriften des Vortags
									case "HKDBS":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Lastschrift, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												// Unlike HKCDB and HKCSB, this call passes true and
												// an empty string instead of the number and bank
												// code.
												ret = Global.Hb.Bestand.SetGVSEPABestand("HKDBS", ID, true
													, IBAN, BIC, "");
											}
										}

										break;

									// SEPA: Standing Orders/ Terminierte Sammelüberweisung, Terminierte Sammellastschrift
									case "HKCMB":
									case "HKBMB":
									case "HKDMB":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Sammler, false))
										{
											// FillSEPASammelBestand checks the HbUmsatz right
											// itself and returns 0 without it, which triggers the
											// prompt below.
											ret = FillSEPASammelBestand(Kennung, ID, KontoID);
										}
										break;

									// SEPA-Dauerauftrag, Lastschrift Umschlüsselung Kontonummer
									case "HKDSW":
										// The FillHK... and FillDK... helpers check rights
										// themselves and return 0 when they are missing, so a
										// missing right leads to the prompt rather than a silent
										// skip.
										ret = FillHKDSW(Bank.BankID, KontoID, Aufträge);
										break;

									// EKA - Kontoauszug
									case "HKEKA":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbKontoAuszug, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												// The statement account must be set on the shared
												// Auszug object before SetEKA registers the request.
												FillAuftragsKonto(KontoID, Global.Hb.Auszug.Konto);
												ret = Global.Hb.Auszug.SetEKA(ID, Aufträge.GetLong("AusfTag")
													.ToString(), Aufträge.GetValue("AusfDatum"));
												if (ret > 0)
												{
													// When neither a day nor a date is given, a
													// paper-free statement request is added with
													// -KontoID as its ID. A negative account ID is
													// passed as the request ID, as in the automatic
													// queries below, rather than a row ID.
													if (Aufträge.GetLong("AusfTag") == 0
														&& Aufträge.GetValue("AusfDatum") == "")
													{
														Global.Hb.Auszug.SetKAU(-KontoID);
													}
												}
											}
										}
										break;

									// EPK - Kontoauszug Pdf
									case "HKEKP":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbKontoAuszug, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												FillAuftragsKonto(KontoID, Global.Hb.Auszug.Konto);
												ret = Global.Hb.Auszug.SetEKP(ID
													, Aufträge.GetLong("AusfTag").ToString()
													, Aufträge.GetValue("AusfDatum"));
											}
										}
										break;

									// SEPA-Umsatzabfrage
									case "HKKAN":
										if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
										{
											ret = Global.Hb.Umsatz.SetIt(ID, KontoNr, BLZ, Währung
												, UKonto, true, null, null);
											if (ret > 0 && Global.UmsAutom)
												if (!UmsSaldens.ContainsKey(KontoID))
													UmsSaldens.Add(KontoID, true);
										}
										break;

									// Kontoauszug anfordern Papier frei
									case "HKKAU":
										if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
										{
											FillAuftragsKonto(KontoID, Global.Hb.Auszug.Konto);
											ret = Global.Hb.Auszug.SetKAU(ID);
										}
										break;

									// SEPA-Umsatzabfrage Pdf
									case "HKKAZ":
										if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
										{
											// Only this HKKAZ path corrects the start date against
											// the bank's limit; HKCAZ passes the row's dates
											// unchanged.
											CheckDatumVon(ref DatumVon, DatumBis);
											ret = Global.Hb.Umsatz.SetItSEPA(ID, KontoNr, BLZ, Währung, IBAN
												, BIC, UKonto, false, DatumVon, DatumBis);
											if ((ret > 0) && Global.UmsAutom)
												if (!UmsSaldens.ContainsKey(KontoID))
													UmsSaldens.Add(KontoID, true);
										}
										break;

									// SEPA Kreditkartenumsatzabfrage
									case "HKKDM":
										ret = FillHKKDM(Bank.BankID, KontoID, Aufträge);
										break;

									// SEPA-Umschlüsselung Lastschrift
									case "HKLSW":
										ret = FillHKLSW(Bank.BankID, KontoID, Aufträge);
										break;

									//  Prepaid Kundenkontoauszug
									case "HKPPD":
										ret = FillHKPPD(Bank.BankID, KontoID, Aufträge);
										break;

									// Saldenabfrage (mit SEPA Parametern)
									case "HKSAL":
										if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
										{
											ret = Global.Hb.Saldo.SetItSEPA(ID, KontoNr, BLZ, Währung, IBAN
												, BIC, UKonto);
											if (ret > 0 && Global.SaldenAutom)
												if (!Saldens.ContainsKey(KontoID))
													Saldens.Add(KontoID, true);
										}
										break;

									// SEPA-Sammelüberweisung löschen
									case "HKSLB":
										ret = FillHKSLB(ID, KontoID);
										break;
									// SEPA-Lastschrift hkBsl Terminierte Sammeloeberweisung löschen
									case "HKTSB":
										ret = FillHKTSB(ID, KontoID);
										break;

									// SEPA-Umbuchung, Eigenüberweisung
									case "HKUMB":
										if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
										{
											// A -1 from HbGVAuftrag (option disabled) makes
											// FillRequests return false, so Send does not transmit
											// even the requests already registered.
											ret = HbGVAuftrag(Bank.BankID, KontoID, Aufträge);
											if (ret == -1)
											{
												return false;
											}
										}
										break;

									// Zahlungsverkehrsdatei freigeben
									case "HKZDF":
									case "DKZDF":
										if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
										{
											ret = SendZDF(ID, KontoID, Aufträge);
											if (ret == -1)
											{
												return false;
											}
										}
										break;

									// Zahlungsverkehrsdatei löschen
									case "HKZDL":
									case "DKZDL":
										if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
										{
											ret = SendZDL(ID, KontoID, Aufträge);
											if (ret == -1)
											{
												return false;
											}
										}
										break;

									case "HKCCS":
									case "HKCSA":
									case "HKCSE":
									case "HKCDE":
									case "HKCDL":
									case "HKCDN":
									case "HKCSL":
									case "HKCUM":
									case "HKIPZ":
									case "HKAUP":
										if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
										{
											string EmpfKtoIBAN = Aufträge.GetValue("EmpfKonto");
											// A German IBAN always allows a plain HKCCS transfer,
											// while the other Kennungen in this group need the
											// DtZrv option. A non-German IBAN needs the SEPA
											// option for every Kennung here.
											if (EmpfKtoIBAN.StartsWith("DE"))
											{
												if ((Kennung == "HKCCS")    // Überweisung IBAN DE
													|| MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DtZrv, false))
												{
													ret = HbGVAuftrag(Bank.BankID, KontoID, Aufträge);
													if (ret == -1)
													{
														return false;
													}
												}
											}
											else if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPA))
											{
												ret = HbGVAuftrag(Bank.BankID, KontoID, Aufträge);
												if (ret == -1)
												{
													return false;
												}
											}
										}
										break;

									// Einzellastschrift
									case "HKDSA":
									case "HKDSE":
									case "HKDSL":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Lastschrift, false))
										{
											Log.Add("FillRequest: Einzellastschrift IsAllowed");
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
											{
												Log.Add("FillRequest: Einzellastschrift HasRight");
												// The check uses "HKDSE" for all three single-debit
												// Kennungen. If the account does not support it, the
												// debit is routed through SepaEinzelSammelLast
												// instead.
												if (cKonto.GVErlaubt("HKDSE"))
												{
													Log.Add("FillRequest: Einzellastschrift HbGVAuftrag");
													ret = HbGVAuftrag(Bank.BankID, KontoID, Aufträge);
													if (ret == -1)
													{
														return false;
													}
												}
												else
												{
													Log.Add("FillRequest: Einzellastschrift " + Kennung
														+ " nicht erlaubt - Sammler");
													ret = clsSammel.SepaEinzelSammelLast(Bank.BankID
														, KontoID, Aufträge);
												}
											}
										}
										break;

									case "HKBSE":
									case "HKBSL":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Lastschrift, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
											{
												if (cKonto.GVErlaubt("HKBSE"))
												{
													ret = HbGVAuftrag(Bank.BankID, KontoID, Aufträge);
													if (ret == -1)
													{
														return false;
													}
												}
												else
													ret = clsSammel.SepaEinzelSammelLast(Bank.BankID, KontoID, Aufträge);
											}
										}
										break;

									case "HKDSC":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Lastschrift, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
											{
												if (cKonto.GVErlaubt("HKDSC"))
												{
													ret = HbGVAuftrag(Bank.BankID, KontoID, Aufträge);
													if (ret == -1)
													{
														return false;
													}
												}
												else
													ret = clsSammel.SepaEinzelSammelLast(Bank.BankID, KontoID, Aufträge);
											}
										}
										break;

									// Sammelüberweisung, Sammellastschrift
									case "HKCCM":
									case "HKCME":
									case "HKBME":
									case "HKDME":
									case "HKDMC":
									case "HKIPM":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Sammler, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
											{
												// A SendDirekt value of 0 builds the collective
												// order from stored items; any other value uses the
												// direct SEPA path.
												if (Aufträge.GetLong("SendDirekt") == 0)
													ret = clsSammel.HbGVSammelauftrag(Aufträge, true, Kennung);
												else
													ret = clsSammel.SammelSepaSendDirekt(Aufträge);
											}
										}
										break;

									// SEPA-Sammelüberweisung Terminiert, Sammellastschrift Terminiert                                       
									case "HKCML":
									case "HKBML":
									case "HKDML":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Sammler, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
											{
												ret = HbGVAuftrag(Bank.BankID, KontoID, Aufträge);
												if (ret > 0)
												{
													// Replacing the fifth character with "B" turns, for
													// example, "HKCML" into "HKCMB". The matching
													// scheduled-collection inventory query is then added
													// with ID -KontoID when the account allows it; its
													// result does not change ret.
													if (cKonto.GVErlaubt(Kennung.Substring(0, 4) + "B"))
														// Terminierte Bestandsabfrage
														FillSEPASammelBestand(Kennung.Substring(0, 4) + "B"
															, -KontoID, KontoID);
												}
											}
										}
										break;

									// Avisauftrag, Avisauftrag SEPA Belastungen
									case "HKAOM":
									case "HKAUB":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPA, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
											{
												ret = HbGVAuftrag(Bank.BankID, KontoID, Aufträge);
												if (ret == -1)
												{
													return false;
												}
											}
										}
										break;

									// Depot
									case "HKOAN":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbDepot, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												// The depot account must be set on the shared Depot
												// data before SetOAN.
												Global.Hb.Depot.Daten.Konto.Nummer = KontoNr;
												Global.Hb.Depot.Daten.Konto.BLZ = BLZ;
												Global.Hb.Depot.Daten.Konto.UnterKonto = UKonto;
												ret = Global.Hb.Depot.SetOAN(ID);
											}
										}
										break;

									// Wertpapier Depotaufstellung
									case "HKWPD":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbDepotAufstellung, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												ret = Global.Hb.Depot.SetWPD(ID, KontoNr, BLZ, UKonto);
											}
										}
										break;

									// Depotbuchung
									case "HKWPO":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbDepot, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
											{
												Global.Hb.Depot.Daten.Konto.Nummer = KontoNr;
												Global.Hb.Depot.Daten.Konto.BLZ = BLZ;
												Global.Hb.Depot.Daten.Konto.UnterKonto = UKonto;
												// For depot bookings, the EmpfKonto, EmpfBLZ and VWZ
												// columns supply the counter depot's number, bank
												// code and subaccount, and Memo is passed to SetWPO.
												Global.Hb.Depot.Daten.GegenKonto.Nummer
													= Aufträge.GetValue("EmpfKonto");
												Global.Hb.Depot.Daten.GegenKonto.BLZ
													= Aufträge.GetValue("EmpfBLZ");
												Global.Hb.Depot.Daten.GegenKonto.UnterKonto
													= Aufträge.GetValue("VWZ");
												ret = Global.Hb.Depot.SetWPO(ID, Aufträge.GetValue("Memo"));
											}
										}
										break;

									// Wertpapierauftrag
									case "HKWPS":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbDepot, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
											{
												Global.Hb.Depot.Daten.Konto.Nummer = KontoNr;
												Global.Hb.Depot.Daten.Konto.BLZ = BLZ;
												Global.Hb.Depot.Daten.Konto.UnterKonto = UKonto;
												// In these rows the VWZ column holds the order ID
												// and the Memo column the order number.
												Global.Hb.Depot.AuftragsID = Aufträge.GetValue("VWZ");
												Global.Hb.Depot.Ordernummer = Aufträge.GetValue("Memo");
												ret = Global.Hb.Depot.SetWPS(ID);
											}
										}
										break;

									// Wertpapierkurs anfordern
									case "HKWPR":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbDepot, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												ret = Global.Hb.Depot.SetWPR(ID, Aufträge.GetValue("Memo"));
											}
										}
										break;

									// Wertpapierkursliste beziehen
									case "HKWPK":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbDepot, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												// The numeric Turnus column is passed as a string
												// here, while HKWSD passes it as an int.
												Global.Hb.Depot.Daten.Turnus = Aufträge.GetLong("Turnus").ToString();
												ret = Global.Hb.Depot.SetWPK(ID, Aufträge.GetValue("Memo"));
											}
										}
										break;

									// Vormerkliste für Wertpapierauftrag
									case "HKWSD":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbDepot, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												Global.Hb.Depot.Daten.Konto.Nummer = KontoNr;
												Global.Hb.Depot.Daten.Konto.BLZ = BLZ;
												Global.Hb.Depot.Daten.Konto.UnterKonto = UKonto;
												ret = Global.Hb.Depot.SetWSD(ID
													, (int)Aufträge.GetLong("Turnus")
													, Aufträge.GetValue("Memo"));
											}
										}
										break;

									// Preisanfrage an Börse (Einzel-Wertpapieraufträge)
									case "HKWSO":
										if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbDepot, false))
										{
											if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
											{
												Global.Hb.Depot.Daten.Konto.Nummer = KontoNr;
												Global.Hb.Depot.Daten.Konto.BLZ = BLZ;
												Global.Hb.Depot.Daten.Konto.UnterKonto = UKonto;
												ret = Global.Hb.Depot.SetWSO(ID);
											}
										}
										break;

									// DK Dta - Umsatz Auftrag
									case "DKBUM":
										// The row's Turnus column is passed as the Typ argument;
										// FillDKBUM maps a value of 4 to 3.
										ret = FillDKBUM(ID, KontoID, (int)Aufträge.GetLong("Turnus"));
										break;

									// DK Dta - Kontostand
									case "DKKKS":
										ret = FillDKKKS(ID, KontoID);
										break;

									// DK Dta - Kontoumsatz
									case "DKKKU":
										ret = FillDKKKU(ID, KontoID, Aufträge.GetValue("DatumVon")
											, Aufträge.GetValue("DatumBis"));
										break;

									default:
										// An unknown Kennung is logged and set to 0, so the user
										// gets the continue-or-abort prompt.
										Log.Out("FillRequests: Auftrag " + Kennung + " NICHT gesendet");
										ret = 0;
										break;
								}

								// Only a positive result records the account for the automatic
								// queries; a result of -1 falls through both branches.
								if (ret > 0)
								{
									if (!Sammlers.ContainsKey(KontoID))
									{
										Sammlers.Add(KontoID, true);
									}
								}
								else if (ret == 0)
								{
									// Answering No stops the whole fill and returns false, so
									// nothing is sent. Answering Yes moves on to the next row
									// without registering the failed one.
									if (MibelixOption.MsgBox("Bei der Vorbereitung des Sendens eines Auftrags ist"
										 + " ein Fehler aufgetreten. Dieser Auftrag wird nicht versendet:"
										 + Kennung + Environment.NewLine + Environment.NewLine
										 + Global.Hb.Fehler.Text + Environment.NewLine + Environment.NewLine
										 + "Möchten Sie die übrigen Aufträge ggf. trotzdem versenden?",
										 MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
									{
										return false;
									}
								}
							}
						}
					}

					Aufträge.MoveNext();
				}

				// Kontostände abfragen
				if (Global.SaldenAutom || Global.UmsAutom)
				{
					// Loops over all known accounts but acts only on those in Sammlers, so
					// accounts without a successful order in this run get no automatic queries.
					for (int K = 0; K < Global.Konten.Count; K++)
					{
						int i = Global.Konten.Items[K].KontoID;

						if (Sammlers.ContainsKey(i))
						{
							KontoDaten item = Global.Konten.Items[K];
							if (Global.SaldenAutom && (!Saldens.ContainsKey(i)))
							{
								if (item.GVErlaubt("HKSAL"))
								{
									if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, i))
									{
										RecordSet konto = new RecordSet();
										if (clsDb.SucheKontoByID(i, konto))
										{
											// Bit 2 of the account's Abruf setting enables the
											// automatic balance query. For example, Abruf = 3
											// enables both the balance and the transaction query,
											// and Abruf = 1 enables only the transaction query.
											if ((konto.GetLong("Abruf") & 2) == 2)
											{
												// Automatic requests use the negated account ID as
												// their ID, since they have no Aufträge row.
												ret = Global.Hb.Saldo.SetItSEPA(-i, item.KontoNummer
													, item.BLZ_Konto, item.KontoWährung, item.IBAN
													, item.BIC, item.UnterKonto);
											}

											konto.Close();
										}
									}
								}
							}

							if (Global.UmsAutom && (!UmsSaldens.ContainsKey(i)))
							{
								if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, i))
								{
									RecordSet konto = new RecordSet();
									if (clsDb.SucheKontoByID(i, konto))
									{
										// Bit 1 of Abruf enables the automatic transaction query,
										// which starts at the date computed by
										// GetUmsAbfrageAbDatum.
										if ((konto.GetLong("Abruf") & 1) == 1)
										{
											string UmsDatum = MibelixProcs.GetUmsAbfrageAbDatum(i, ""
												, Global.Db, Global.IsSqlServer);
											// The CAMT request HKCAZ is preferred when the bank
											// does not carry the SepaOnly flag and the account
											// allows HKCAZ. Otherwise HKKAZ is used if allowed,
											// and if neither is allowed no query is added.
											if (((item.BankFlags & (int)HbInstFlags.SepaOnly) == 0)
												&& item.GVErlaubt("HKCAZ"))
											{
												Log.Add("Auto-Abruf CAMT für Konto " + item.KontoNummer);
												ret = Global.Hb.Umsatz.SetItSEPA(-i
													, item.KontoNummer, item.BLZ_Konto, item.KontoWährung
													, item.IBAN, item.BIC, item.UnterKonto, true
													, UmsDatum, null);
											}
											else if (item.GVErlaubt("HKKAZ"))
											{
												ret = Global.Hb.Umsatz.SetItSEPA(-i, item.KontoNummer
													, item.BLZ_Konto, item.KontoWährung, item.IBAN
													, item.BIC, item.UnterKonto, false, UmsDatum, null);
											}
										}

										konto.Close();
									}
								}
							}
						}
					}
				}

				Aufträge.Close();

				// True means at least one row passed the account filters, not that a request was
				// registered; Send checks RequestCount for that.
				return ret1;
			}
			catch (System.Exception ex)
			{
				// The message combines the library's last error text with the exception. KontoNr
				// and Kennung in the log belong to the last row processed.
				MibelixOption.MsgBox("Bei der Vorbereitung des Sendens eines Auftrags ist untenstehender Fehler"
					 + " aufgetreten. Der Sendevorgang wird abgebrochen."
					 + Environment.NewLine + Environment.NewLine
					 + Global.Hb.Fehler.Text + Environment.NewLine + ex.Message, "Send.FillRequests");
				Log.Add("FillRequest: Exception: \n" + ex.ToString());
				Log.Add("FillRequest: Konto: " + KontoNr + " / Kennung = " + Kennung);
				return false;
			}
		}

		/// <summary>
		/// Fills the shared Auftrag.Daten from the row and its account, adds fields that depend on
		/// the Kennung, and registers the order with SetIt. It returns -1 when a required option is
		/// disabled, which makes FillRequests abort. It returns 0 when a transfer between own
		/// accounts is not supported or an exception occurs, which makes FillRequests prompt.
		/// </summary>
		static int HbGVAuftrag(int BankID, int KontoID, RecordSet rsAufträge)
		{
			string Kennung;

			try
			{
				KontoDaten cKonto = Global.Konten.ItemByID(KontoID);

				Kennung = rsAufträge.GetValue("Kennung");
				Global.Hb.Auftrag.Daten.Kennung = Kennung;
				// The account holder goes into Name slot 1; the payee name below goes into
				// GegenName slot 0.
				Global.Hb.Auftrag.Daten.Name.set_Item(1, cKonto.Inhaber);
				FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);

				Global.Hb.Auftrag.Daten.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
				Global.Hb.Auftrag.Daten.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
				Global.Hb.Auftrag.Daten.GegenKonto.Land = rsAufträge.GetValue("BankLand");
				Global.Hb.Auftrag.Daten.Betrag.set_Wert(rsAufträge.GetValue("Betrag"));
				Global.Hb.Auftrag.Daten.Betrag.set_Währung(rsAufträge.GetValue("Währung"));
				Global.Hb.Auftrag.Daten.GegenName.set_Item(0, rsAufträge.GetValue("Name"));
				// For these Kennungen the Memo column carries the order ID (logged as DZAZV or
				// XML). For all others, the TextSchl column is written to the numeric key, its
				// string form and the purpose code.
				if ((Kennung == "HKAUB") || (Kennung == "HKSTP"))
				{
					Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("Memo");
					Log.Add("DZAZV in Memo = " + rsAufträge.GetValue("Memo"));
				}
				else if (Kennung == "HKAUP")
				{
					Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("Memo");
					Log.Add("XML in Memo = " + rsAufträge.GetValue("Memo"));
				}
				else
				{
					Global.Hb.Auftrag.Daten.TextSchl
						 = MibelixProcs.StringToInt(rsAufträge.GetValue("TextSchl"));
					Global.Hb.Auftrag.Daten.TextSchlStr = rsAufträge.GetValue("TextSchl");
					Global.Hb.Auftrag.Daten.PurposeCode = rsAufträge.GetValue("TextSchl");
				}
				Global.Hb.Auftrag.Daten.EndToEndId = rsAufträge.GetValue("EndToEndId");
				// The purpose text is passed through the parser's AutoText before it is stored.
				Global.Hb.Auftrag.Daten.Vwz.set_Item(0, Global.Hb.Parser
					 .AutoText(rsAufträge.GetValue("VWZ")));

				switch (Kennung)
				{
					case "HKAOM":
						Global.Hb.Auftrag.Daten.GegenKonto.Land = rsAufträge.GetValue("BankLand");
						break;

					// andere Überweisung Umbuchung, Eigenüberweisung
					case "HKUMB":
						// Umwandlung HKUMB ist nur noch in Ausnahmefällen zulässig. 
						// Wenn das Institut HKUMB übergeben hat wird dieser Auftrag versendet.
						if (!cKonto.GVErlaubt("HKUMB"))    // Nur sehr wenige Konten (ältere HBCI 2.2 DK) können HKUMB
						{
							// If the account does not support HKUMB but allows DKURK, the Kennung
							// on the shared data is changed to DKURK. If neither is supported, the
							// user is told and 0 is returned.
							if (cKonto.GVErlaubt("DKURK"))       // DK (DTA/FiBu) 
								Global.Hb.Auftrag.Daten.Kennung = "DKURK";
							else
							{
								MibelixOption.MsgBox("Umbuchung wird nicht unterstützt!", "Send.HbGVAuftrag");
								return 0;
							}
						}
						break;

					// Terminierte SEPA-Sammellastschrift, Terminierte SEPA-Sammelüberweisung
					case "HKSLL":
					case "HKTSL":
					case "HKCML":
					case "HKBML":
					case "HKDML":
						if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Sammler, false))
							return -1;
						// Scheduled collective orders need the Sammler option and take their
						// schedule from AuftragsID, Turnus, DatumVon (first execution) and
						// DatumBis.
						Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("AuftragsID");
						Global.Hb.Auftrag.Daten.Turnus = rsAufträge.GetLong("Turnus").ToString();
						Global.Hb.Auftrag.Daten.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
						Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("DatumBis");
						break;

					// Terminierte Überweisung löschen, Terminierte Lastschrift löschen
					case "HKCDE":
					case "HKCDL":
					case "HKCDN":
						if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DtZrv, false))
						{
							return -1;
						}
						Global.Hb.Auftrag.Daten.AusfTag = rsAufträge.GetLong("AusfTag").ToString();
						Global.Hb.Auftrag.Daten.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
						Global.Hb.Auftrag.Daten.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
						Global.Hb.Auftrag.Daten.Turnus = rsAufträge.GetLong("turnus").ToString();
						Global.Hb.Auftrag.Daten.LetztmalsAusf = rsAufträge.GetValue("DatumBis");
						// HKCDE does not get an AuftragsId; HKCDL and HKCDN take it from the row.
						if (Kennung != "HKCDE")
							Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("AuftragsID");
						break;

					// SEPA-Lastschrift, SEPA-Lastschrift terminiert, singulär
					case "HKDSA":
					case "HKDSE":
					case "HKDSL":
					case "HKBSE":
					case "HKDSC":
					case "HKBSL":
						if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Lastschrift, false))
						{
							Log.Add("FillSEPA: Lastschrift nicht erlaubt");
							return -1;
						}
						Global.Hb.Auftrag.Daten.AusfTag = rsAufträge.GetLong("AusfTag").ToString();
						Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("AusfDatum");
						Global.Hb.Auftrag.Daten.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
						Global.Hb.Auftrag.Daten.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
						Global.Hb.Auftrag.Daten.Turnus = rsAufträge.GetValue("Turnus");
						Global.Hb.Auftrag.Daten.LetztmalsAusf = rsAufträge.GetValue("DatumBis");
						// Mandate data is set from the row's MandatsRef through the SEPA helper
						// before the creditor ID.
						clsSepa.SEPASetzeMandatsDaten(Global.Hb.Auftrag.Daten
							, rsAufträge.GetValue("MandatsRef"));
						Global.Hb.Auftrag.Daten.GläubigerID = rsAufträge.GetValue("GläubigerID");
						// Every debit Kennung here except HKDSE also carries the AuftragsID
						// column.
						if (Kennung != "HKDSE")
							Global.Hb.Auftrag.Daten.AuftragsId
								= rsAufträge.GetValue("AuftragsID");
						break;
					// Terminierte SEPA-Überweisung, [Terminierte] SEPA-Sammelüberweisung                         
					case "HKCSA":
					case "HKCSE":
					case "HKCSL":
						if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DtZrv, false))
						{
							Log.Add("FillSEPA: Terminaufträge nicht erlaubt");
							return -1;
						}
						Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("AusfDatum");
						// HKCSE is the only one of these three without an AuftragsId.
						if (Kennung != "HKCSE")
						{
							Global.Hb.Auftrag.Daten.AuftragsId
								= rsAufträge.GetValue("AuftragsID");
						}
						break;
				}
				// The call uses Daten.Kennung, not the row's Kennung, so the switch from HKUMB to
				// DKURK takes effect here.
				return Global.Hb.Auftrag.SetIt(rsAufträge.GetLong("ID"), Global.Hb.Auftrag.Daten.Kennung);
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.Message, "HbGVAuftrag");
				Log.Add("HbGVAuftrag: " + ex.ToString());
				return 0;
			}
		}

		/// <summary>
		/// Applies only to security modes other than PIN/TAN. For chip cards with no stored PIN,
		/// the prompt depends on the reader options: always without SPE, PCSCSPE with PC/SC,
		/// otherwise SPE. A chip card with a PIN already set always gets the prompt. For any other
		/// medium, a prompt appears only if a PIN is set and the security file is on a removable
		/// drive.
		/// </summary>
		public static void InsertMedium()
		{
			if (Global.Hb.User.SecModus != EvviDex.HbSecModus.HB_HBCI_PIN_TAN)
			{
				if (Global.Hb.User.Medium == EvviDex.HbMedium.HB_CHIP)
				{
					Log.Add("InsertMedium: Chipkarte");
					if (Global.Hb.User.PIN == "") //sonst ist Kartenpin schon beim Anmeldedialog hinterlegt
					{
						bool IsImmer = false;
						Log.Add("InsertMedium: UseSPE = "
							+ MibelixOption.Serializer.AllUsers.Reader.StandardReader.UseSPE);
						if (MibelixOption.Serializer.AllUsers.Reader.StandardReader.UseSPE)
						{
							if (MibelixOption.Serializer.AllUsers.Reader.StandardReader.UsePCSC)
							{
								Log.Add("InsertMedium: UsePCSC = "
									+ MibelixOption.Serializer.AllUsers.Reader.StandardReader.UsePCSC);
								if (MibelixOption.Serializer.AllUsers.Reader.StandardReader.PCSCSPE)
								{
									IsImmer = true;
								}
							}
							else if (MibelixOption.Serializer.AllUsers.Reader.StandardReader.SPE)
							{
								IsImmer = true;
							}
						}
						else
						{
							IsImmer = true;
						}

						if (IsImmer)
						{
							Log.Add("InsertMedium: Show");
							MibelixOption.MsgBox("Bitte stecken Sie Ihre Chipkarte für " + Global.Hb.User.BankName
								 + " ins Lesegerät.", "Chipkarte", MessageBoxButton.OK
								 , MibelixOption.mibelixFlags.MB_TOP | MibelixOption.mibelixFlags.MB_IDI_HAND);
						}
					}
					else
					{
						Log.Add("InsertMedium: Show");
						MibelixOption.MsgBox("Bitte stecken Sie Ihre Chipkarte für " + Global.Hb.User.BankName
							 + " ins Lesegerät.", "Chipkarte", MessageBoxButton.OK, MibelixOption.mibelixFlags.MB_TOP
							 | MibelixOption.mibelixFlags.MB_IDI_HAND);
					}
				}
				else if (Global.Hb.User.PIN != "")      // HB_DISK
				{
					try
					{
						// Any failure resolving the drive of the security file is only logged, and
						// no prompt is shown.
						System.IO.DriveInfo diskInfo = new System.IO.DriveInfo
							(System.IO.Directory.GetDirectoryRoot(Global.Hb.User.DiskFileName));
						if (diskInfo.DriveType == System.IO.DriveType.Removable)
						{
							Log.Add("InsertMedium: Show");
							MibelixOption.MsgBox("Bitte legen Sie den Datenträger mit Ihrer Sicherheitsdatei "
								 + Global.Hb.User.DiskFileName + " für " + Global.Hb.User.BankName
								 + " ein.", "Sicherheitsdatei", MessageBoxButton.OK
								 , MibelixOption.mibelixFlags.MB_TOP | MibelixOption.mibelixFlags.MB_IDI_HAND);
						}
					}
					catch (System.Exception ex)
					{
						Log.Add("InsertMedium: Exception bei DriveInfo: " + ex.Message);
						Log.Add("InsertMedium: Pfad: " + Global.Hb.User.DiskFileName);
					}
				}
			}
		}

		/// <summary>
		/// Copies seven identifying fields of the account from Global.Konten onto the given HBCI
		/// account object. Callers use it for orders, statements and payment files alike.
		/// </summary>
		public static void FillAuftragsKonto(int KontoID, RenneDor.clsKonto cKonto)
		{
			KontoDaten KontoData = Global.Konten.ItemByID(KontoID);
			cKonto.Nummer = KontoData.KontoNummer;
			cKonto.BLZ = KontoData.BLZ_Konto;
			cKonto.UnterKonto = KontoData.UnterKonto;
			cKonto.Währung = KontoData.KontoWährung;
			cKonto.KontoName = KontoData.KontoName;
			cKonto.IBAN = KontoData.IBAN;
			cKonto.BIC = KontoData.BIC;
		}

		/// <summary>
		/// Requires the HbEinzug right and returns 0 without it, which makes FillRequests prompt.
		/// The first-execution field is filled from the Memo column.
		/// </summary>
		static int FillHKLSW(int BankID, int KontoID, RecordSet rsAufträge)
		{
			if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
			{
				FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);
				Global.Hb.Auftrag.Daten.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
				Global.Hb.Auftrag.Daten.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
				Global.Hb.Auftrag.Daten.Kennung = rsAufträge.GetValue("Kennung");
				Global.Hb.Auftrag.Daten.Betrag.set_Wert(rsAufträge.GetValue("Betrag"));
				Global.Hb.Auftrag.Daten.Betrag.set_Währung(rsAufträge.GetValue("Währung"));
				Global.Hb.Auftrag.Daten.GegenName.set_Item(0, rsAufträge.GetValue("Name"));
				Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("AuftragsID");
				Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("AusfDatum");
				Global.Hb.Auftrag.Daten.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
				Global.Hb.Auftrag.Daten.ErstmalsAusf = rsAufträge.GetValue("Memo");
				return Global.Hb.Auftrag.SetIt(rsAufträge.GetLong("ID"),
					 rsAufträge.GetValue("Kennung"));
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// The EmpfKonto and EmpfBLZ columns go into the counter account's IBAN and BIC fields. The
		/// Memo column is written to both RefNr and ErstmalsAusf.
		/// </summary>
		static int FillHKDSW(int BankID, int KontoID, RecordSet rsAufträge)
		{
			if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
			{
				FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);
				Global.Hb.Auftrag.Daten.GegenKonto.IBAN = rsAufträge.GetValue("EmpfKonto");
				Global.Hb.Auftrag.Daten.GegenKonto.BIC = rsAufträge.GetValue("EmpfBLZ");
				Global.Hb.Auftrag.Daten.Kennung = rsAufträge.GetValue("Kennung");
				Global.Hb.Auftrag.Daten.Betrag.set_Wert(rsAufträge.GetValue("Betrag"));
				Global.Hb.Auftrag.Daten.Betrag.set_Währung(rsAufträge.GetValue("Währung"));
				Global.Hb.Auftrag.Daten.GegenName.set_Item(0, rsAufträge.GetValue("Name"));
				Global.Hb.Auftrag.Daten.AuftragsId = rsAufträge.GetValue("AuftragsID");
				Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("AusfDatum");
				Global.Hb.Auftrag.Daten.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
				Global.Hb.Auftrag.Daten.EndToEndId = rsAufträge.GetValue("EndToEndId");
				Global.Hb.Auftrag.Daten.GläubigerID = rsAufträge.GetValue("GläubigerID");
				Global.Hb.Auftrag.Daten.MandatsRef = rsAufträge.GetValue("MandatsRef");
				Global.Hb.Auftrag.Daten.Vwz.set_Item(0, rsAufträge.GetValue("VWZ"));
				Global.Hb.Auftrag.Daten.RefNr = rsAufträge.GetValue("Memo");
				Global.Hb.Auftrag.Daten.ErstmalsAusf = rsAufträge.GetValue("Memo");
				return Global.Hb.Auftrag.SetIt(rsAufträge.GetLong("ID"),
					 rsAufträge.GetValue("Kennung"));
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Sets only the account, counter account, Kennung and amount before registering; without
		/// the HbEinzug right it returns 0.
		/// </summary>
		static int FillHKPPD(int BankID, int KontoID, RecordSet rsAufträge)
		{
			if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
			{
				FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);
				Global.Hb.Auftrag.Daten.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
				Global.Hb.Auftrag.Daten.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
				Global.Hb.Auftrag.Daten.Kennung = rsAufträge.GetValue("Kennung");
				Global.Hb.Auftrag.Daten.Betrag.set_Wert(rsAufträge.GetValue("Betrag"));
				Global.Hb.Auftrag.Daten.Betrag.set_Währung(rsAufträge.GetValue("Währung"));
				return Global.Hb.Auftrag.SetIt(rsAufträge.GetLong("ID")
					 , rsAufträge.GetValue("Kennung"));
			}
			else
				return 0;
		}

		/// <summary>
		/// Requires both the Kredikarte option and the HbEinzug right, otherwise it returns 0. It
		/// fills slot 1 of Name, Vwz and GegenName, and the GegenName slot takes the EmpfKonto
		/// column.
		/// </summary>
		static int FillHKKDM(int BankID, int KontoID, RecordSet rsAufträge)
		{
			if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Kredikarte, false))
			{
				if (MibelixOption.Rechte.HasRight(mibelixRights.HbEinzug, KontoID))
				{
					FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);
					Global.Hb.Auftrag.Daten.Name.set_Item(1, rsAufträge.GetValue("Name"));
					Global.Hb.Auftrag.Daten.Vwz.set_Item(1, rsAufträge.GetValue("Memo"));
					Global.Hb.Auftrag.Daten.GegenName.set_Item(1, rsAufträge.GetValue("EmpfKonto"));
					Global.Hb.Auftrag.Daten.Kennung = rsAufträge.GetValue("Kennung");
					return Global.Hb.Auftrag.SetIt(rsAufträge.GetLong("ID"),
						 rsAufträge.GetValue("Kennung"));
				}
			}
			return 0;
		}

		static int FillDKKKS(int AuftrID, int KontoID)
		{
			if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
			{
				KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
				// The account number and subaccount are passed twice, once in each argument pair.
				return Global.Hb.Saldo.SetKKS(AuftrID, cKonto.KontoNummer, cKonto.BLZ_Konto
					, cKonto.UnterKonto, cKonto.KontoNummer, cKonto.UnterKonto);
			}
			else
				return 0;
		}

		static int FillDKKKU(int AuftrID, int KontoID, string DatumVon, string DatumBis)
		{
			if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
			{
				KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
				return Global.Hb.Umsatz.SetKKU(AuftrID, cKonto.KontoNummer, cKonto.BLZ_Konto
					, cKonto.UnterKonto, cKonto.KontoNummer, cKonto.UnterKonto, DatumVon, DatumBis);
			}
			else
				return 0;
		}

		static int FillDKBUM(int AuftrID, int KontoID, int Typ)
		{
			if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
			{
				KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
				// A Turnus value of 4 is sent as 3; all other values are passed unchanged.
				if (Typ == 4)
					Typ = 3;
				return Global.Hb.Umsatz.SetBUM(AuftrID, cKonto.KontoNummer, Typ, "", "");
			}
			else
			{
				return 0;
			}
		}

		static int FillHKSLB(int AuftrID, int KontoID)
		{
			if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
			{
				KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
				// The same as FillHKTSB except that the boolean passed to SetGVSammelBestand is
				// true here.
				return Global.Hb.Bestand.SetGVSammelBestand(AuftrID, true, cKonto.KontoNummer
					, cKonto.BLZ_Konto, cKonto.UnterKonto);
			}
			else
				return 0;
		}

		static int FillHKTSB(int AuftrID, int KontoID)
		{
			if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
			{
				KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
				return Global.Hb.Bestand.SetGVSammelBestand(AuftrID, false, cKonto.KontoNummer
					, cKonto.BLZ_Konto, cKonto.UnterKonto);
			}
			else
				return 0;
		}

		/// <summary>
		/// Checks the HbUmsatz right even when called from the Sammler cases. It uses the account's
		/// IBAN and BIC and passes the subaccount as the last argument.
		/// </summary>
		static int FillSEPASammelBestand(string Kennung, int AuftrID, int KontoID)
		{
			if (MibelixOption.Rechte.HasRight(mibelixRights.HbUmsatz, KontoID))
			{
				KontoDaten cKonto = Global.Konten.ItemByID(KontoID);
				return Global.Hb.Bestand.SetGVSEPABestand(Kennung, AuftrID, true, cKonto.IBAN
					, cKonto.BIC, cKonto.UnterKonto);
			}
			else
				return 0;
		}

		/// <summary>
		/// Linear search of the bank's account list; an empty list returns false, so none of the
		/// rows is sent.
		/// </summary>
		static bool IsSendeKonto(int KontoID, clsBank Bank)
		{
			for (int i = 0; i < Bank.Konten.Count; i++)
			{
				if (KontoID == Bank.Konten[i].KontoID)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Loads the Zahlungsverkehr row named by BestandID and fills the payment-file data with
		/// the new execution date from AusfDatum, then requests release. A missing row, a failed
		/// fill or an exception returns -1, which makes FillRequests return false.
		/// </summary>
		public static int SendZDF(int AuftrID, int KontoID, RecordSet rsAufträge)
		{
			try
			{
				Log.Add("SendZDF - Start");
				int ID = rsAufträge.GetLong("BestandID");
				Log.Add("SendZDF - ID = " + ID);
				RecordSet ZVDatei = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = "
					+ ID, Global.Db);
				if (ZVDatei.EOF)
				{
					MessageBox.Show("Zahlungsverkehrsdatei mit ID = " + ID + " nicht gefunden.", "SendZDF");
					ZVDatei.Close();
					return -1;
				}
				string AusfDatumNeu = rsAufträge.GetValue("AusfDatum");
				Log.Add("SendZDF - AusfDatumNeu = " + AusfDatumNeu);
				int ret = -1;
				if (SetZahlDatei(ZVDatei, KontoID, AusfDatumNeu))
				{
					Log.Add("SendZDF - Freigabe");
					ret = Global.Hb.ZahlVerkehr.Freigabe(AuftrID);
				}
				ZVDatei.Close();
				return ret;
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.ToString(), "SendZDF");
				Log.Add(ex.ToString());
				return -1;
			}
		}

		/// <summary>
		/// Like SendZDF but with no try block and an empty new execution date. The result of
		/// SetZahlDatei is ignored, so deletion is requested whenever the row exists.
		/// </summary>
		public static int SendZDL(int AuftrID, int KontoID, RecordSet rsAufträge)
		{
			int ID = rsAufträge.GetLong("BestandID");
			RecordSet ZVDatei = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = "
				+ ID, Global.Db);
			if (ZVDatei.EOF)
			{
				MessageBox.Show("Zahlungsverkehrsdatei mit ID = " + ID + " nicht gefunden.", "SendZDL");
				ZVDatei.Close();
				return -1;
			}
			else
			{
				SetZahlDatei(ZVDatei, KontoID, "");
				ZVDatei.Close();
				return Global.Hb.ZahlVerkehr.Loeschen(AuftrID);
			}
		}

		/// <summary>
		/// Copies a Zahlungsverkehr row into the shared ZahlVerkehr.Datei; the total amount takes
		/// the account's currency. A GutLast value starting with "G" marks a credit, and any other
		/// value, including empty, marks a debit. Only the hash's length and first 15 characters
		/// are logged. Exceptions show a message and return false.
		/// </summary>
		static bool SetZahlDatei(RecordSet rs, int KontoID, string AusfDatumNeu)
		{
			try
			{
				Log.Add("SetZahlDatei - Start");
				EvviDex.clsZVDaten cZvDatei = Global.Hb.ZahlVerkehr.Datei;
				if (cZvDatei == null)
				{
					Log.Add("ZVDaten = null");
				}
				Log.Add("SetZahlDatei - Konto");
				FillAuftragsKonto(KontoID, cZvDatei.Konto);

				cZvDatei.DateiFormat = rs.GetLong("Flags");
				Log.Add("SetZahlDatei - DateiFormat = " + cZvDatei.DateiFormat);
				cZvDatei.AnzahlSaetze = rs.GetLong("Anzahl");
				cZvDatei.AuftragsID = rs.GetValue("AuftragsId");
				cZvDatei.AusfDatum = rs.GetValue("AusführungsDatum");
				cZvDatei.Betragssumme.set_Wert(rs.GetValue("Betrag"));
				cZvDatei.Betragssumme.set_Währung(cZvDatei.Konto.Währung);
				cZvDatei.ErstellDatum = rs.GetValue("ErstellDatum");
				string GutLast = rs.GetValue("GutLast");
				Log.Add("SetZahlDatei - GutLast = " + GutLast);
				if (GutLast.StartsWith("G"))
					cZvDatei.Gutschrift = true;
				else
					cZvDatei.Gutschrift = false;
				cZvDatei.Einreichername = rs.GetValue("Einreichername");
				cZvDatei.DateiID = rs.GetValue("DateiId");
				Log.Add("SetZahlDatei - DateiID = " + cZvDatei.DateiID);
				cZvDatei.Hashwert = rs.GetValue("HashWert");
				Log.Add("SetZahlDatei - Hash = " + cZvDatei.Hashwert.Length + " / "
					+ MibelixProcs.Left(cZvDatei.Hashwert, 15));

				cZvDatei.AusfDatumNeu = AusfDatumNeu;

				Log.Add("SetZahlDatei - Finished");
				return true;
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(ex.ToString(), "Send.SetZahlDatei");
				Log.Add(ex.ToString());
				return false;
			}
		}

		static void CheckNewUrl(clsBank Bank)
		{
			string url, version;

			string one = "Es konnte keine Verbindung zum HBCI/FinTS-Server unter der URL" + Environment.NewLine
				 + Bank.URL + Environment.NewLine + "hergestellt werden." + Environment.NewLine + Environment.NewLine;
			// If the lookup finds nothing, no message is shown here.
			if (SucheHbciBlz(Bank.Modus, Bank.BLZ, out url, out version))
			{
				// The version string is turned into the stored integer form by dropping dots and
				// right-padding to three digits: "3.0" becomes "30" and then 300, and "2.2"
				// becomes 220.
				int hbciver = MibelixProcs.StringToInt(version.Replace(".", "").PadRight(3, '0'));
				// If the URL is unchanged and the found version is not higher, the user only gets
				// connectivity advice. Otherwise they are offered the new data, and it is written
				// to the database only if they answer Yes.
				if ((url == Bank.URL) && (hbciver <= Bank.HBCIVersion))
				{
					MessageBox.Show(one + "Ihre Zugangs-Daten sind aktuell. Bitte prüfen Sie Ihre" +
						 " Internet-Verbindung und die Einstellungen in Ihrer Firewall. Eventuell gibt" +
						 " es auch temporäre Probleme bei Ihrem Institut. Bitte versuchen Sie es später wieder."
						 , "MIBELIX-BanCo");
				}
				else
				{
					if (MessageBox.Show(one + "Es wurden neue Zugangs-Daten für Ihr Institut gefunden:"
						 + Environment.NewLine + "URL = " + url + Environment.NewLine
						 + "HBCI-Version = " + version + Environment.NewLine
						 + "Möchten Sie diese übernehmen?",
						 "Neue Zugangsdaten", MessageBoxButton.YesNo, MessageBoxImage.Question
						 , MessageBoxResult.No) == MessageBoxResult.Yes)
					{
						clsDb.DbWriteNewUrl(Bank.BankID, url, hbciver);
					}
				}

			}
		}

		/// <summary>
		/// Tries the online lookup first. If that fails, it reads HbciData.ini from the data
		/// directory, where tab-separated lines begin with the bank code, and the first such line
		/// wins. PIN/TAN uses column 3 for the URL and column 4 for the version, falling back to
		/// column 2 when 4 is empty. Other modes use columns 1 and 2.
		/// </summary>
		static bool SucheHbciBlz(HbSecModus modus, string blz, out string url, out string version)
		{
			if (MibelixProcs.SucheHbciDataOnline(modus, blz, out url, out version))
			{
				return true;
			}
			else
			{
				string Zeile;
				bool ret = false;
				string cFilePath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.DataDir) + "HbciData.ini";
				if (System.IO.File.Exists(cFilePath))
				{
					System.IO.StreamReader sr = new System.IO.StreamReader(cFilePath);
					// The out values are reset only when the file exists; otherwise they keep
					// whatever the failed online lookup assigned.
					url = "";
					version = "";
					while ((Zeile = sr.ReadLine()) != null)
					{
						if (Zeile.Contains('\t'))
							if (Zeile.StartsWith(blz))
							{
								string[] HbciData = Zeile.Split('\t');
								if (modus == HbSecModus.HB_HBCI_PIN_TAN)
								{
									if (HbciData[4] == "")
										version = HbciData[2];
									else
										version = HbciData[4];
									url = HbciData[3];
								}
								else
								{
									url = HbciData[1];
									version = HbciData[2];
								}
								ret = true;
								break;
							}
					}
					sr.Close();
				}
				return ret;
			}
		}

		/// <summary>
		/// Moves DatumVon forward to the oldest date the bank's parameters allow, but only when
		/// DatumVon is an 8-character HBCI date and the allowed day count is between 11 and 365.
		/// For example, with 90 days allowed, a start 120 days back and an empty end date, the end
		/// counts as today and the start is set to 90 days back.
		/// </summary>
		static void CheckDatumVon(ref string DatumVon, string DatumBis)
		{
			if ((Global.Hb != null) && (DatumVon != null) && (DatumVon.Length == 8))
			{
				if (Global.Hb.Parameter.BPD() != null)
				{
					DrateNia.clsBPD BPD = Global.Hb.Parameter.BPD();
					string MaxTage = BPD.GetValue(DrateNia.enBPDValues.mibelixBPDUmsTageGesp, "", 0, null);
					if (string.IsNullOrEmpty(MaxTage))
					{
						Log.Add("CheckDatumVon: MaxTage = null");
					}
					else
					{
						int maxTage = MibelixProcs.StringToInt(MaxTage);
						Log.Add("CheckDatumVon: MaxTage = " + maxTage);
						if ((maxTage > 10) && (maxTage < 366))
						{
							System.DateTime vonDatum = MibelixProcs.ConvHbci2Date(DatumVon);
							System.DateTime minDatum = System.DateTime.Today.AddDays(-maxTage);
							System.DateTime bisDatum = string.IsNullOrEmpty(DatumBis) ? System.DateTime.Today : MibelixProcs.ConvHbci2Date(DatumBis);
							Log.Add("CheckDatumVon: VonDatum = " + vonDatum.ToShortDateString());
							Log.Add("CheckDatumVon: MinDatum = " + minDatum.ToShortDateString());
							Log.Add("CheckDatumVon: BisDatum = " + bisDatum.ToShortDateString());
							// If even the end date is before the allowed range, the request is
							// left unchanged and only a warning is shown.
							if (bisDatum < minDatum)
							{
								// Der vom Benutzer gewählte Zeitraum(BisDatum) liegt außerhalb des möglichen Bereichs.
								Log.Add("CheckDatumVon: Warnung anzeigen");
								MessageBox.Show("Der Abruf-Zeitraum " + vonDatum.ToShortDateString()
									 + " bis " + bisDatum.ToShortDateString()
									 + " liegt außerhalb des möglichen Bereichs."
									 + Environment.NewLine + "Der Auftrag wird versendet,"
									 + " wird aber voraussichtlich von der Bank deshalb abgelehnt."
									 , "Umsatz-Abruf");
							}
							else if (vonDatum < minDatum)
							{
								Log.Add("CheckDatumVon: VonDatum korrigiert");
								DatumVon = MibelixProcs.ConvDate2Hbci(minDatum);
							}
						}
					}
				}
			}
		}
	}
}
