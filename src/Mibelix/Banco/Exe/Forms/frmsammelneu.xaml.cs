/*
 * Runs a WPF dialog that creates or edits one row of the Sammelaufträge table, either as a
 * collective transfer (mbGutschrift true) or as a collective direct debit. The constructors only
 * store their arguments; Init then reads them to set up the controls, and in edit mode it loads
 * the saved row through ShowData. The OK button runs Save, which checks the input with Plausi and
 * then calls SaveSammel for a new row or ChangeSammel for an existing one. Both compute the
 * Kennung, check that the account allows it and write the fields through SaveChanges. mKontoID is
 * set only by the account combo's selection handler, and SaveChanges writes it to the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Sepa;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Exe;


namespace Mibelix.Banco.Exe.Forms
{
     public partial class frmSammelNeu : Window
     {
          #region Interne DatenStrukturen
          /// <summary>
          /// True when an existing row (mSammelID) is edited. This changes the title, loads the row
          /// through ShowData and skips the creation-only fields in SaveChanges.
          /// </summary>
          private bool mbEdit = false;
          private int mSammelID = 0;
          /// <summary>
          /// True for a collective transfer, false for a collective debit. This decides which
          /// panels are shown, whether the Gläubiger-ID is checked and whether Sequenz is written.
          /// </summary>
          private bool mbGutschrift = true;
          private string mGID = "";
          /// <summary>
          /// A value of 2 marks the script-driven call (see the comment in Init): the date and
          /// remittance panels are hidden and Plausi stops early.
          /// </summary>
          private int mModus = 0;
          /// <summary>
          /// Execution date as an integer in the form MibelixProcs.ConvHbci2Date parses. It is only
          /// read when mModus is 2; 0 or below selects immediate execution.
          /// </summary>
          private int mDate = 0;
          /// <summary>
          /// Account written to the row. It is only assigned in cboKonto_SelectionChanged, so it
          /// stays 0 until a KontoDaten item has been selected.
          /// </summary>
          private int mKontoID = 0;
          /// <summary>
          /// Name the entry had before editing. Plausi compares it with the typed name and only
          /// runs the duplicate check when it is non-empty and differs.
          /// </summary>
          private string mName = "";
          private string mKennung = ""; // Kennung zum Bearbeiten
          #endregion
          #region Konstruktoren
          /// <summary>
          /// Like every constructor, this one sets its fields before calling Init, because Init
          /// reads mbGutschrift, mbEdit, mModus, mGID, mKennung and mDate.
          /// </summary>
          public frmSammelNeu()
          {
               Init();
          }
          public frmSammelNeu(bool bGut)
          {
               mbGutschrift = bGut;
               Init();
          }

          /// <summary>
          /// Used by script processing: mKennung preselects cboTyp, and when Modus is 2, GID and
          /// iDate fill the Gläubiger-ID and the date.
          /// </summary>
          public frmSammelNeu(bool bGut, int Modus, string GID, string Kennung, int iDate)
          {
               mbGutschrift = bGut;
               mModus = Modus;
               mGID = GID;
               mKennung = Kennung;
               mDate = iDate;
               Init();
          }
          public frmSammelNeu(bool bGut,bool bEdit, int aktSammelID)
          {
               mbEdit = bEdit;
               mSammelID = aktSammelID;
               mbGutschrift = bGut;
               Init();
          }
          #endregion
          #region private Methoden
          /// <summary>
          /// InitializeComponent has to run first, because every later step accesses the named
          /// controls. The order of the later steps matters too: the mode 2 block and the Kennung
          /// switch run last, so they override the defaults set above them.
          /// </summary>
          private void Init()
          {

               InitializeComponent();
               Owner = Global.MainWin;

               Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Param);
               tbUnten.Background = Background;

               chkEchzeit.IsEnabled = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Echtzeitueberweisung, false);

               dtAm.SelectedDate = DateTime.Now;

               // Fills the combo with Giro accounts only and tries to preselect the active
               // account. If that account is not in the list, the index stays below 0, which the
               // edit branch below handles.
               User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.Giro);
               cboKonto.SelectKontoWithID(User.AktivKontoId);
               // Wenn nicht gefunden, aber bearbeitet wird, dann gegen unbekanntes Konto austauschen
               if (cboKonto.SelectedIndex < 0 && mbEdit)
               {
                    // Falls back to the account stored in the edited row. If that row does not
                    // exist, the first entry is selected.
                    var Rst = new RecordSet("Select * from Sammelaufträge where ID = "+mSammelID, User.Db);
                    Rst.MoveFirst();
                    if(!Rst.EOF)
                         cboKonto.SelectKontoWithID(Rst.GetLong("KontoID"));
                    else 
                         cboKonto.SelectedIndex = 0;
               }

               // 1 SAmmelueberweisung
               if (mbGutschrift)
               {
                    //Überschriften für Edit/Neu Eintrag
                    if (!mbEdit)
                         Title = "Neue Sammelüberweisung anlegen";
                    else
                         Title = "Sammelüberweisung bearbeiten";

                    //Remittanceinformationen
                    grdLas.Visibility = Visibility.Collapsed;
                    grdGut.Visibility = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Echtzeitueberweisung) ? Visibility.Visible : Visibility.Collapsed;
               }
               else // 2 Sammellastschrift
               {
                    // For debits the Gläubiger-ID always comes from the active account, so a GID
                    // passed to the constructor is replaced here. Only mode 2 writes mGID into the
                    // text box again below.
                    mGID = User.GID.GetIDByKonto(User.AktivKontoId);
                    txtGID.Text = mGID;
                    // Überschriften für neue- oder Edit-Buchung
                    if (!mbEdit)
                    {
                         Title = "Neue Sammellastschrift anlegen";
                         // Datumsfelder automatisch einstellen
                         rbAm.IsChecked = true;
                         // The handler is called directly with null arguments so that the date
                         // grid and the Turnus combo become enabled to match the radio state that
                         // was just set.
                         rbAm_Click(null, null);
                         // New debits default to tomorrow. Plausi rejects any date that is not
                         // later than today, so the default passes that check.
                         dtAm.SelectedDate = DateTime.Now.AddDays(1);
                    }
                    else
                         Title = "Sammellastschrift bearbeiten";

                    // Label "Ausführen"
                    lblAusfuehren.Content = "Einziehen";

                    //Remittanceinformationen
                    clsSammel.FillSequenzCombo(cboSequenz);
                    clsSammel.FillSammelTypCombo(cboTyp, User.AktivKontoId);

                    grdGut.Visibility = Visibility.Collapsed;
               }
               clsSammel.FillTurnusCombo(cboTurnus);

               chkSammel.IsChecked = MibelixOption.Flag.SammelEinzelbuchung;

               // Edit mode loads the stored values. A new entry gets a generated name, and that
               // name is kept in mName as the baseline for Plausi's duplicate check.
               if (mbEdit)
                   ShowData();
               else
               {
                    // Noch keine Daten
                    txtName.Text = clsSammel.GetNewSammelName(mbGutschrift);
                    mName = txtName.Text;
               }

               // These keys are the ones tbUnten_Click switches on.
               tbUnten.Add("OK", "ok");
               tbUnten.Add("Abbrechen", "cancel");
               // Voreinstellungen setzen
               // Wenn aus der Scriptverarbeitung gekommen wird, werden einige Werte schon mitgegeben.
               if (mModus == 2)
               {
                    // In script mode the date, transfer and debit panels are hidden and the panel
                    // height is fixed at 40. The execution choice comes only from mDate.
                    grdDatum.Visibility = Visibility.Collapsed;
                    grdGut.Visibility = Visibility.Collapsed;
                    grdLas.Visibility = Visibility.Collapsed;
                    sp.Height = 40;
                    txtGID.Text = mGID;
                    if (mDate > 0)
                    {
                         dtAm.SelectedDate = MibelixProcs.ConvHbci2Date(mDate.ToString());
                         rbAm.IsChecked = true;
                         rbAm_Click(null, null);
                    }
                    else
                    {
                         rbSofort.IsChecked = true;
                         rbSofort_Click(null, null);
                    }
               }

               // Beim Bearbeiten den Typ anhand der Kennung einstellen
               if (!string.IsNullOrEmpty(mKennung))
               {
                    // Maps each pair of Kennung values to one cboTyp index: the first pair selects
                    // index 0, the second index 1 and the third index 2. Any other Kennung leaves
                    // the current selection unchanged.
                    switch (mKennung)
                    {
                        case "HKDME" :
                        case "HKDSE":
                              cboTyp.SelectedIndex = 0;
                              break;

                        case "HKBME":
                        case "HKBSE":
                              cboTyp.SelectedIndex = 1;
                              break;

                        case "HKDMC":
                        case "HKDSC":
                              cboTyp.SelectedIndex = 2;
                              break;
                    }
               }
          }
          //Zeigt die bereit gespeicherten Daten an
          private void ShowData()
          {
               RecordSet Rst = new RecordSet("Select * from Sammelaufträge where ID = " + mSammelID.ToString(), User.Db);

               Rst.MoveFirst();
               if (!Rst.EOF)
               {
                    txtName.Text = Rst.GetValue("Name");
                    txtGID.Text = Rst.GetValue("GläubigerID");
                    // An empty stored Gläubiger-ID falls back to the value Init placed in mGID.
                    if (string.IsNullOrEmpty(txtGID.Text))
                         txtGID.Text = mGID;
                    int kto = Rst.GetLong("KontoID");

                    cboKonto.SelectKontoWithID(kto);

                    if (Rst.GetValue("Kennung") == "HKIPM")
                         chkEchzeit.IsChecked = true;

                    String sDate = Rst.GetValue("AusfDatum");

                    // Hier speichern wir auch die Kennung ab für den Fall, dass diese fortgeschrieben wird.
                    mKennung = Rst.GetValue("Kennung");

                    // Maps FRST, RCUR, OOFF and FNAL to indexes 0 to 3. Other values leave
                    // cboSequenz unchanged.
                    switch (Rst.GetValue("Sequenz"))
                    {
                         case "FRST": cboSequenz.SelectedIndex = 0; break;
                         case "RCUR": cboSequenz.SelectedIndex = 1; break;
                         case "OOFF": cboSequenz.SelectedIndex = 2; break;
                         case "FNAL": cboSequenz.SelectedIndex = 3; break;
                    }
                    // Only bit 0x0100 of Flags is tested. SaveChanges writes Flags as exactly
                    // 0x0100 or 0, depending on rbBanCo.
                    if ((Rst.GetLong("Flags") & 0x0100) == 0x0100)
                         rbBanCo.IsChecked = true;

                    // Ausführungstermin
                    if (string.IsNullOrEmpty(sDate))
                    {
                         if (mbGutschrift)
                         {
                              rbSofort.IsEnabled = true;
                              rbSofort.IsChecked = true;
                              dtAm.SelectedDate = DateTime.Now;
                         }
                         else
                         {
                              rbSofort.IsEnabled = false;
                              rbSofort.IsChecked = false;
                              rbAm.IsEnabled = true;
                              rbAm.IsChecked = true;
                         }
                    }
                    else
                    {
                         // A stored date re-enables both options and selects the dated one.
                         // DisplayDate is set as well, so the calendar opens on that month.
                         rbSofort.IsEnabled = true;
                         rbSofort.IsChecked = false;
                         rbAm.IsEnabled = true;
                         rbAm.IsChecked = true;
                         grdManual.IsEnabled = true;
                         dtAm.DisplayDate = MibelixProcs.ConvHbci2Date(sDate);
                         dtAm.SelectedDate = MibelixProcs.ConvHbci2Date(sDate);


                         cboTurnus.IsEnabled = true;
                         cboTurnus.SelectedIndex = clsSammel.SelectTurnusCombvo(Rst.GetLong("Turnus"));

                    }
               }
          }

          // Hier wird gespeichert - oder auch nicht.
          private void Save()
          {
               // Bevor wir was speichern, Plausi
               if (!Plausi()) return;
               bool bSave = false;

               mName = txtName.Text;

               if (mbEdit)
                    bSave = ChangeSammel();
               else
                    bSave = SaveSammel();

               MibelixOption.Flag.SammelEinzelbuchung = chkSammel.IsChecked.Value;

               if (bSave)
               {
                    User.DataChanged = true;
                    DialogResult = true;
               }
               Close();
          }

          private void btnCancel_Click(object sender, RoutedEventArgs e)
          {
               Close();
          }
          #endregion
          /// <summary>
          /// The keys are the ones added to tbUnten in Init. Cancel sets DialogResult to false
          /// explicitly, while a failed save only closes the window.
          /// </summary>
          private void tbUnten_Click(string key)
          {
               switch (key)
               {
                    case "ok":
                         Save();
                         break;
                    case "cancel":
                         DialogResult = false;
                         Close();
                         break;
               }
          }

          /// <summary>
          /// This is the only place mKontoID is assigned. The handler also refills cboTyp with the
          /// types of the newly selected account.
          /// </summary>
          private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
          {
               // With no active account and no selection the first entry is forced; the change
               // this raises then takes over mKontoID.
               if (User.AktivKontoId == 0 && cboKonto.SelectedIndex < 0)
               {
                    if (cboKonto.Items.Count > 0)
                         cboKonto.SelectedIndex = 0;

               }
               else
               {
                   KontoDaten cd = cboKonto.SelectedItem as KontoDaten;
                   if (cd != null)
                   {
                     mKontoID = cd.KontoID;
                     clsSammel.FillSammelTypCombo(cboTyp, cd.KontoID);
                   }

               }
          }
          // Hier wird eine kleine Plausi auf die Eingabewerte gemacht
          private bool Plausi()
          {
               List<string> errors = new List<string>();

               // Kein Konto ausgewählt?
               if (cboKonto.SelectedIndex < 0)
               {
                    errors.Add("Bitte wählen Sie das passenden Konto!"); 
                    cboKonto.Focus();
               }
               // Name vorhand?
               string entryname = txtName.Text.Trim();
               // In script mode (mModus 2) a non-empty name ends validation at once and returns
               // true, so the duplicate, Gläubiger-ID and date checks are skipped. mName is then
               // not updated here; Save sets it right after.
               if(string.IsNullOrEmpty(entryname))
               {
                    errors.Add("Bitte geben Sie den Name des Sammelauftrags ein!");
                    txtName.Focus();
               }else if (mModus == 2)
                    return true ;
               // Example: a new entry generated as "A" and renamed to "B" triggers CheckSammelName
               // for "B" with the current mSammelID. Keeping "A" skips the lookup.
               if (mName != "" && mName != entryname)
               {
                    if (clsSammel.CheckSammelName(entryname, mSammelID))
                    {
                         errors.Add("Einen Sammelauftrag mit Name '" + entryname + "' existiert bereits!");
                         txtName.Focus();
                    }
               }

               // Only debits need a Gläubiger-ID. SepaCheck.CheckGlaubigerID validates its format.
               if (!mbGutschrift)
               {
                    string sGID = txtGID.Text.Trim();
                    if (string.IsNullOrEmpty(sGID))
                    {
                         errors.Add("Bitte geben Sie Ihre Gläubiger - ID ein!");
                         txtGID.Focus();
                    }
                    else if (!SepaCheck.CheckGlaubigerID(sGID))
                    {
                         errors.Add("Ihre Gläubiger - ID ist ungültig!");
                         txtGID.Focus();
                    }
               }

               // Datum muss in der Zukunft liegen
               int ad = dtAm.SelectedDate.HasValue ? (int)dtAm.SelectedDate.Value.ToOADate() : 0;
               int td = (int)DateTime.Today.ToOADate();
               if (!rbSofort.IsChecked.Value && ad <= td)
               {
                    errors.Add("Ausführungsdatum muss in der Zukunft liegen!");
                    dtAm.Focus();
               }

               if (errors.Count > 0)
               {
                    string s = "";
                    for (int i = 0; i < errors.Count; i++)
                    {
                         s += errors[i] + System.Environment.NewLine;
                    }
                    MessageBox.Show(s,"Fehler",MessageBoxButton.OK);
                    return false;
               }
               // Stores the trimmed name, which SaveChanges then writes.
               mName = entryname;
               return true;

          }
          private void imgUms_MouseUp(object sender, MouseButtonEventArgs e)
          {
               MessageBox.Show("Wenn Ihr Institut dies unterstützt, wird diese Sammelüberweisung als Instant Payment (Echtzeitüberweisung) ausgeführt\n" +
                                                                             "Die Zahlungen sind dann fast sofort bei den Empfängern. Dabei können durch Ihr Institut zusätzliche Kosten entstehen.","Echtzeitüberweisung");            
          }

          /// <summary>
          /// Inserts a new row. An empty Kennung from CheckSammelKennung aborts without a message.
          /// If clsGVs.HbGVErlaubt refuses the Kennung for mKontoID, a message naming the Kennung
          /// and its kind is shown and false is returned.
          /// </summary>
          private bool SaveSammel()
          {
               string sKennung = clsSammel.CheckSammelKennung(mbGutschrift, cboTyp.Text, mKennung, rbBanCo.IsChecked.Value,
                                                              rbSofort.IsChecked.Value, chkEchzeit.IsChecked.Value);
               if (string.IsNullOrEmpty(sKennung))
                    return false;
               if (clsGVs.HbGVErlaubt(sKennung, false, mKontoID))
               {
                    RecordSet Rst = new RecordSet("Select * from Sammelaufträge", User.Db);
                    Rst.AddNew();

                    // The new ID comes from clsDb.FindLastID. A result of 0 becomes ID 1. The ID
                    // is set before SaveChanges, whose Update commits the row.
                    Int32 id = clsDb.FindLastID("Sammelaufträge");
                    if (id == 0)
                         id++;
                    Rst.SetLong("ID", id);
                    SaveChanges(Rst, sKennung);
                    Rst.Close();
                    // Publishes the new ID through clsSammel.gAktSammelID.
                    clsSammel.gAktSammelID = id;
               }
               else
               {
                    if (sKennung == "HKIPM")
                         sKennung += " :Echtzeitüberweisungen";
                    else if (sKennung == "HKCCM" || sKennung == "HKCME")
                         sKennung += ": Sammelüberweisungen";
                    else
                         sKennung += ": Sammellastschriften";
                    MessageBox.Show(sKennung + " werden für dieses Konto nicht unterstützt.", Title, MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                    return false;
               }
                    

               return true;
          }
          /// <summary>
          /// Updates the row mSammelID using the same Kennung and permission checks as SaveSammel.
          /// It then calls clsSammel.UpdateSammelDetails and moves an existing linked Aufträge row
          /// to the selected account.
          /// </summary>
          private bool ChangeSammel()
          {
               string sKennung = clsSammel.CheckSammelKennung(mbGutschrift, cboTyp.Text, mKennung, rbBanCo.IsChecked.Value,
                                                              rbSofort.IsChecked.Value, chkEchzeit.IsChecked.Value);
               if (string.IsNullOrEmpty(sKennung))
                    return false;
               if (clsGVs.HbGVErlaubt(sKennung, false, mKontoID))
               {
                    RecordSet Rst = new RecordSet("Select * from Sammelaufträge where ID = " + mSammelID.ToString(), User.Db);

                    Rst.MoveFirst();
                    SaveChanges(Rst, sKennung);
                    Rst.Close();
                    // Update der SammelDetails
                    clsSammel.UpdateSammelDetails(mSammelID);
                    // Schreiben der Daten in der zuvor angelegten Auftrag
                    // Nur aktualisieren, wenn eine Aufträge existiert
                    if (clsSammel.DoesAuftragExist(mSammelID))
                    {
                        // Only the first Aufträge row with this SammelID has its KontoID updated.
                        using (RecordSet AufRst = new RecordSet("Select * from Aufträge where SammelID = " + mSammelID, User.Db))
                        {
                            AufRst.MoveFirst();
                            if (!AufRst.EOF)
                            {
                                AufRst.SetLong("KontoID", mKontoID);
                                AufRst.Update();
                            }
                        }
                    }
               }
               else
               {
                    // Unlike SaveSammel, the message text replaces the Kennung here, except for
                    // HKIPM, which keeps its code.
                    if (mbGutschrift)
                    {
                         if (sKennung == "HKIPM")
                              sKennung += " :Echtzeitüberweisungen";
                         else
                              sKennung = "Sammelüberweisungen";
                    }
                    else
                         sKennung = "Sammellastschriften";
                    MessageBox.Show(sKennung + " werden für dieses Konto nicht unterstützt.", Title, MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                    return false;
               }

               return true;
          }
          /// <summary>
          /// Writes all fields to the current record and commits them with the final Update.
          /// Callers must have positioned rs on a new or existing row first.
          /// </summary>
          private void SaveChanges(RecordSet rs,string sKennung)
          {
               rs.SetLong("KontoID", mKontoID);
               rs.SetValue("Kennung", sKennung);
               rs.SetValue("Name", mName);
               // Typ is always written as 16.
               rs.SetLong("Typ", 16);
               rs.SetValue("GläubigerID", txtGID.Text.Trim());
               if (!mbGutschrift) rs.SetValue("Sequenz", clsSammel.GetSequenzTyp(cboSequenz.SelectedIndex));
               // Nur beim NEUANLEGEN von Sammelaufträgen
               if (!mbEdit)
               {
                    rs.SetValue("Betrag", "0");
                    rs.SetValue("Währung", "EUR");
                    rs.SetValue("Datum", MibelixProcs.TodayHbci());
                    rs.SetValue("Zeit", MibelixProcs.NowHbci());
               }
               // Immediate execution is stored as an empty AusfDatum with Turnus 0. ShowData reads
               // the empty date back as "Sofort".
               if (rbSofort.IsChecked.Value)
               {
                    rs.SetValue("AusfDatum", "");
                    rs.SetLong("Turnus", 0);
               }
               else
               {
                    rs.SetValue("AusfDatum", MibelixProcs.ConvDate2Hbci(dtAm.SelectedDate.Value));
                    rs.SetLong("Turnus", clsSammel.GetTurnusAsLong(cboTurnus.SelectedIndex, true));
               }

               // Flags is replaced completely, not combined with the stored value, so any other
               // bits in it are lost.
               if (rbBanCo.IsChecked.Value)
                    rs.SetLong("Flags", 0x0100);
               else
                    rs.SetLong("Flags", 0x0000);

               // A signature is written only when the four-eyes rule and User.SaveBuch are both
               // active. Otherwise the stored Signatur stays untouched.
               if (User.Is4AugenPrinzip)
               {
                    if (User.SaveBuch)
                    {
                         rs.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
                    }
               }
               rs.Update();

          }
          #region EventHandlers
          /// <summary>
          /// Both radio handlers derive the state from rbAm alone, so after either click the date
          /// grid and Turnus are enabled exactly when rbAm is checked.
          /// </summary>
          private void rbAm_Click(object sender, RoutedEventArgs e)
          {
               grdManual.IsEnabled = (bool)rbAm.IsChecked;
               cboTurnus.IsEnabled = (bool)rbAm.IsChecked;
          }

          private void rbSofort_Click(object sender, RoutedEventArgs e)
          {
               grdManual.IsEnabled = (bool)rbAm.IsChecked;
               cboTurnus.IsEnabled = (bool)rbAm.IsChecked;
          }

          /// <summary>
          /// Index 0 of cboTurnus shows the manual date grid, and every other index hides it.
          /// </summary>
          private void cboTurnus_SelectionChanged(object sender, SelectionChangedEventArgs e)
          {
               grdManual.Visibility = cboTurnus.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
          }


          #endregion

     }
}
