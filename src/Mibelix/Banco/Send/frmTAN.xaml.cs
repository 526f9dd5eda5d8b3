/*
 * Shows a modal TAN prompt for one banking order and hands the entered TAN back to the caller. The
 * caller fills the public fields (challenge texts, HHD data, mode, card number, order data) before
 * showing the window. Window_Loaded then builds the prompt text, sizes the window, draws the
 * mode's graphic (flicker code, photo/QR image or chipTAN USB reader) and lists the order details.
 * OK or Enter copies the trimmed TAN into TAN and sets Result to true. Cancel closes with Result
 * still false. Window position and the optic and HHD 1.4 flags are stored when the window unloads
 * or closes.
 */
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;
using Mibelix.Banco.WpfControls;
using RenneDor;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Input;
using WinForms = System.Windows.Forms;
using System.Timers;



namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Interaction logic for frmTAN.xaml
    /// </summary>
    public partial class frmTAN : Window
    {
        /// <summary>
        /// Selects which graphic column zeigeGrafik builds: Zweischritt shows none, and Optic,
        /// Photo, QR and ChipUsb each have their own branch.
        /// </summary>
        public enum eModus
        {
            ChipUsb,
            Optic,
            Photo,
            QR,
            Zweischritt,
            OpticToUSB,
        }

        /// <summary>
        /// Result, not this field, is what OK sets and what the caller reads.
        /// </summary>
        private bool mbResult = false;

        /// <summary>
        /// Used only for administrative segments, to look up the institute name in Global.Konten.
        /// </summary>
        public int BankID;
        /// <summary>
        /// Output. Window_Loaded resets it to false, and only OK sets it to true, so closing the
        /// window any other way reports no TAN.
        /// </summary>
        public bool Result;

        /// <summary>
        /// Output. Window_Loaded resets it to empty, and OK sets it to the trimmed entry.
        /// </summary>
        public string TAN;
        /// <summary>
        /// Must not be null. An empty string selects the free-TAN prompt, and any other text is
        /// rendered with &lt;br&gt; and &lt;b&gt; markup by SetChallengeText. SetHeight also reads
        /// its Length.
        /// </summary>
        public string Challenge;
        public string ChaText;
        /// <summary>
        /// Holds the HHD flicker string for Optic mode, or Base64 image data for Photo and QR. Null
        /// or whitespace hides the graphic column.
        /// </summary>
        public string ChaHHD;
        public string CardNr;
        public int TANMaxLen;
        /// <summary>
        /// Must be set before loading, since zeigeDaten reads Kennung, account and order fields
        /// from it unconditionally.
        /// </summary>
        public clsAuftragsDaten AuftrDaten;

        /// <summary>
        /// One-shot timer that defers the chipTAN USB call until after the window has loaded. It is
        /// nulled once it fires.
        /// </summary>
        private Timer mTimer;

        public eModus Modus;

        private static string mPathAppData;

        /// <summary>
        /// Dialog width without the graphic column: 550 on screens narrower than 1100 px, otherwise
        /// 700.
        /// </summary>
        private double BaseWidth;

        private static Action EmptyDelegate = new Action(() => { });

        public frmTAN()
        {
            InitializeComponent();


            // Loads the background from the image path in the settings. The path is turned into a
            // Uri, so it must be a valid absolute path or URI.
            Owner = Global.Owner;

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.iniBackgroundSendImageFile));
            image.EndInit();

            imgBack.Source = image;
            imgBack.Stretch = Stretch.Fill;

        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without calling OK, so Result stays false and TAN stays empty.
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores only the saved position, not the size, because SetHeight and zeigeGrafik
            // compute the size below.
            MibelixOption.FormLoadOnlyPos("SendTANForm", this);

            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.SendUseOptic))
                txtTAN.IsChecked = true;
            else
                txtTAN.IsChecked = false;

            // With no challenge the bank expects any unused TAN from a list. Otherwise the
            // challenge text, its label and the maximum TAN length are applied.
            if (Challenge == "")
            {
                tbTitel.Text = "Bitte geben Sie für den unten stehenden Auftrag eine unverbrauchte TAN ein:";
                txtChallenge.Visibility = Visibility.Hidden;
            }
            else
            {
                tbTitel.Text = "Bitte geben Sie für den unten stehenden Auftrag die angeforderte TAN ein:";
                tbChallengeLabel.Text = ChaText;
                txtTAN.MaxLength = TANMaxLen;
                SetChallengeText();
                txtChallenge.Visibility = Visibility.Visible;
                tbChallengeLabel.Visibility = Visibility.Visible;
            }

            // Outputs are reset on every load, so a reused instance never returns a stale TAN.
            Result = false;
            TAN = "";

            // SetHeight runs before zeigeDaten, and zeigeDaten's SCA branch may overwrite the
            // title set above.
            SetHeight();
            zeigeDaten();
            CheckCapsLock();

            txtTAN.SetFocus();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            OK();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Persists the user's choices from this dialog, so the next TAN dialog starts with the
            // same settings.
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.SendUseOptic, txtTAN.IsChecked);
            MibelixOption.Flag.UseChipTANHHD14 = chkChipUsbHhd14.IsChecked.Value;
        }

        private void MibelixFormBase_Closed(object sender, EventArgs e)
        {
            MibelixOption.FormSavePos("SendTANForm", this);
        }

        private void OK()
        {
            Result = true;
            // Trimming removes stray spaces from typing or pasting before the TAN is sent back.
            TAN = txtTAN.Password.Trim();
            Log.Add("frmTAN: TAN eingegeben");
            Close();
        }

        private void SetHeight()
        {
            // Working area of the monitor holding this window, in physical pixels.
            int screenHeight = WinForms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea.Height;
            Log.Add("TAN SetHeight: screenHeight = " + screenHeight.ToString() + " / Challenge.Length = " + Challenge.Length.ToString());
            // WPF heights are in device-independent units, so the pixel height is divided by the
            // vertical DPI scale. Scales outside 0.5 to 2 are treated as 1. For example, 1440 px
            // at scale 1.5 gives 960, so a challenge over 300 characters gets a height of 800.
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            double faktor = dpi.DpiScaleY;
            Log.Add("  dpi.ScaleY = " + dpi.DpiScaleY.ToString() + " / faktor = " + faktor.ToString());
            if (faktor < 0.5 || faktor > 2)
                faktor = 1;
            if (faktor != 1)
            {
                screenHeight = (int)((double)screenHeight / faktor);
                Log.Add("   dpi screenHeight = " + screenHeight.ToString());

            }
            // Only long challenges enlarge the window. Below 200 characters, or on small screens,
            // the XAML height stays.
            if (Challenge.Length > 300)
            {
                if (screenHeight > 900)
                    Height = 800;
                else if (screenHeight > 800)
                    Height = 730;
                else if (screenHeight > 700)
                    Height = 640;
            }
            else if (Challenge.Length > 200)
            {
                if (screenHeight > 700)
                    Height = 640;
            }
        }
        /// <summary>
        /// Prüft, ob die Feststellltaste aktiviert ist und warnt ggf. den Benutzer.
        /// </summary>
        private void CheckCapsLock()
        {
            // Warns only when the CheckCapsLock option is enabled. The flag is also passed to
            // MsgBox.
            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.CheckCapsLock))
            {
                if (Keyboard.IsKeyToggled(Key.Capital))
                {
                    String Text = "Die Feststelltaste ist aktiviert." +
                        Environment.NewLine + Environment.NewLine +
                        "Sie sollten die Feststelltaste deaktivieren, bevor Sie die TAN eingeben.";
                    MibelixOption.MsgBox(Text, "Feststelltaste ist aktiviert", MessageBoxButton.OK, MessageBoxImage.Warning, MibelixOption.mibelixFlags.CheckCapsLock);
                }
            }
        }

        /// <summary>
        /// Zeigt die optische TAN an
        /// </summary>
        private void ShowOpticTAN(string ChaHHD)
        {
            Log.Add("ChallengeHHD: >" + ChaHHD + "<");
            // Logs the split parts and passes them to the flicker control. If the split fails,
            // only a log entry is written and no flicker code is shown.
            bool ret = SplitChallengeHHD(ChaHHD, out string HHDVersion, out string StartCode, out string Param1, out string Param2, out string Param3);
            if (ret)
            {
                Log.Add("HHDVersion: " + HHDVersion);
                Log.Add("StartCode : " + StartCode);
                Log.Add("Param1    : " + Param1);
                Log.Add("Param2    : " + Param2);
                Log.Add("Param3    : " + Param3);
                optTanCtrl.ShowOptic(HHDVersion, StartCode, Param1, Param2, Param3);
            }
            else
            {
                Log.Add("SplitChallengeHHD: False");
            }
        }

        /// <summary>
        /// Zeigt die photoTAN-Grafik an.
        /// Die Grafik wird aus dem Base64-String erzeugt.
        /// </summary>
        private void ShowPhotoTAN()
        {
            // Strings of 20 characters or fewer are ignored, and only the first 20 characters are
            // logged.
            if (ChaHHD.Length > 20)
            {
                Log.Add("  ShowPhotoTAN : " + ChaHHD.Substring(0, 20));
                try
                {
                    // aus Base64
                    Byte[] bytes = Convert.FromBase64String(ChaHHD);

                    using (MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length))
                    {
                        // BitmapCacheOption.OnLoad decodes the image completely now, which is
                        // required because the using block disposes the stream right after.
                        imgTan.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                        Log.Add("  ShowPhotoTAN : Stretch uniform");
                        imgTan.Stretch = Stretch.Uniform;
                    }

                }
                catch (Exception ex)
                {
                    Log.Add(" ShowPhotoTAN : " + ex.ToString());
                    MessageBox.Show("photoTAN-Grafik konnte nicht aus Base64-String erzeugt werden:\n" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Zeigt die QR-Grafik an
        /// Die Grafik kommt als Base64-Datei
        /// </summary>
        private void ShowQRTAN()
        {
            // Same decoding as ShowPhotoTAN, but errors are not logged, only shown.
            if (ChaHHD.Length > 20)
            {
                Log.Add("  ShowQRTAN : " + ChaHHD.Substring(0, 20));
                try
                {
                    // aus Base64
                    Byte[] bytes = Convert.FromBase64String(ChaHHD);

                    using (MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length))
                    {
                        imgTan.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                        imgTan.Stretch = Stretch.Uniform;
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show("TAN-Grafik QR konnte nicht aus Base64-String erzeugt werden:\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Erzeugt die TAN über den chipTAN-USB-Kartenleser und bietet bei Fehlern eine Wiederholung an.
        /// </summary>
        private void ShowChipTanUsb()
        {
            // Runs from the timer thread on first show and from the UI thread via the button. It
            // loops while the user agrees to retry after a missing card, missing reader or reader
            // error.
            bool Retry = false;
            Log.Add("  ShowChipTAN USB : ChaHHD=" + ChaHHD);
            do
            {
                Retry = false;
                // A new reader object is created on each attempt, and its Result is read right
                // after construction.
                MibelixChipTANUSB chipTAN = new MibelixChipTANUSB(ChaHHD);
                eResult ret = chipTAN.Result;
                Log.Add("  ShowChipTAN USB : Result = " + ret.ToString());

                if (ret == eResult.eNoChipcard)
                {
                    Log.Add("  ShowChipTAN USB : NoChipcard");
                    if (MessageBox.Show("Bitte stecken Sie die angegebene Chipkarte in Ihren Leser", "chipTAN USB", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        Log.Add("  ShowChipTAN USB : Retry");
                        Retry = true;
                    }
                }
                else if (ret == eResult.eNoReader)
                {
                    Log.Add("  ShowChipTAN USB : NoReader");
                    if (MessageBox.Show("Bitte schließen Sie Ihren Kartenleser an und stecken Sie die angegebene Chipkarte in Ihren Leser", "chipTAN USB", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        Log.Add("  ShowChipTAN USB : Retry");
                        Retry = true;
                    }
                }
                else if (ret == eResult.eOk)
                {
                    Log.Add("  ShowChipTAN USB : OK");
                    // mainthread zwingen, die TAN einzutragen.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        txtTAN.Password = chipTAN.TAN;
                        OK();
                    }));
                }
                else if (ret == eResult.eBesetzt)
                {
                    Log.Add("  ShowChipTAN USB : Besetzt");
                }
                else if (ret == eResult.eAbgebrochen)
                {
                    Log.Add("  ShowChipTAN USB : Cancel");
                }
                else
                {
                    Log.Add("  ShowChipTAN USB : Fehler : " + chipTAN.Error);

                    if (MessageBox.Show("Fehler beim Zugriff auf den Kartenleser bei ChipTAN USB:" + Environment.NewLine +
                        chipTAN.Error + Environment.NewLine +
                        Environment.NewLine +
                        "Möchten Sie es erneut versuchen?", "Fehler bei chipTAN USB",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Log.Add("  ShowChipTAN USB : Retry");
                        Retry = true;
                    }
                }
            } while (Retry);
        }

        /// <summary>
        /// Zerlegt die HHD-Challenge in einzelne Teile
        /// </summary>
        private bool SplitChallengeHHD(string ChaHHD, out string HHDVersion, out string StartCode, out string Param1, out string Param2, out string Param3)
        {
            // All outputs start empty, so they stay empty for any part that is not found.
            HHDVersion = "";
            StartCode = "";
            Param1 = "";
            Param2 = "";
            Param3 = "";
            int Result = 0;
            int Laenge;
            int pos;
            long length;
            bool ret = false;

            // The first two decimal digits are the length of the rest of the string in HHD
            // 1.2/1.3. For example, "0812345678" gives 8, which equals 10 - 2.
            Laenge = MibelixProcs.StringToInt(ChaHHD.Substring(0, 2));
            if (Laenge == ChaHHD.Length - 2)    // Version 1.3 oder 1.2
            {
                HHDVersion = "13";
                length = 0;
                pos = 2;
                // The start code is read like every other field. If it has no length, the result
                // stays false.
                Result = LeseHHD(ref pos, ref StartCode);
                if (Result != 0)
                {
                    if (pos < ChaHHD.Length)
                    {
                        length = LeseHHD(ref pos, ref Param1);
                        if (length != 0)
                            ret = true;
                        // Success requires a non-empty Param1, or a string that ends right after
                        // the start code. Param2 is optional.
                        if (length != 0 && pos < ChaHHD.Length)
                            LeseHHD(ref pos, ref Param2);
                    }
                    else
                        ret = true;
                }
            }
            else
            {
                // Otherwise the first three digits give the remaining length, as in HHD 1.4.
                Laenge = MibelixProcs.StringToInt(ChaHHD.Substring(0, 3));
                if (Laenge == ChaHHD.Length - 3)    // Version 1.4
                {
                    HHDVersion = "14";
                    pos = 3;
                    // Two hex characters hold the start code length. Values above 127 have the top
                    // bit set: 128 is removed, and 4 characters are skipped before the start code
                    // is cut. For example, "8F" gives 15.
                    Result = Convert.ToInt32(ChaHHD.Substring(pos, 2), 16);
                    if (Result > 127)
                    {
                        Result -= 128;
                        pos += 4;
                        StartCode = ChaHHD.Substring(pos, Result);
                        pos += Result;
                    }
                    if (Result != 0)
                    {
                        if (pos < ChaHHD.Length)
                        {
                            length = LeseHHD(ref pos, ref Param1);
                            if (length != 0)
                            {
                                ret = true;
                            }
                            // Up to three parameters are read, each only if the previous one was
                            // non-empty and characters remain.
                            if (length != 0 && pos < ChaHHD.Length)
                            {
                                length = LeseHHD(ref pos, ref Param2);
                                if (length != 0 && pos < ChaHHD.Length)
                                {
                                    LeseHHD(ref pos, ref Param3);
                                }
                            }
                        }
                        else
                            ret = true;
                    }
                }
                else
                {
                    // Neither length prefix matched, so the user is shown the raw string and its
                    // parsed length, and false is returned.
                    MibelixOption.MsgBox("Länge Challenge HHD nicht korrekt" + Environment.NewLine + ChaHHD + " Länge = " + Laenge.ToString(), "HbSend.frmTAN");
                    Log.Add("Länge Challenge HHD nicht korrekt" + Environment.NewLine + ChaHHD + " Länge = " + Laenge.ToString());
                }
            }

            return ret;
        }
        /// <summary>
        /// Liest aus der ChallengeHHD einen Parameter
        /// </summary>
        private int LeseHHD(ref int pos, ref string Wert)
        {
            // Reads the ChaHHD field, not SplitChallengeHHD's parameter. Returns 0 when fewer than
            // two characters are left for the length prefix.
            if (pos > ChaHHD.Length - 2)
                return 0;
            // Reads a two-digit decimal length and then that many characters, advancing pos past
            // both. For example, "05ABCDE" at pos 2 gives Wert "ABCDE" and pos 9.
            int Laenge = MibelixProcs.StringToInt(ChaHHD.Substring(pos, 2));
            pos += 2;
            // Lengths above 36 are rejected with a message, and 0 is returned so the caller stops
            // reading further fields.
            if (Laenge < 0 || Laenge > 36)
            {
                MibelixOption.MsgBox("Länge in ChallengeHHD nicht korrekt" + Environment.NewLine + ChaHHD + " / Pos = " + pos + " / Länge = " + Laenge.ToString(), "HbSend.frmTAN");
                Log.Add("Länge in ChallengeHHD nicht korrekt" + Environment.NewLine + ChaHHD + " / Pos = " + pos + " / Länge = " + Laenge.ToString());
                Laenge = 0;
            }
            else
            {

                Wert = ChaHHD.Substring(pos, Laenge);
                pos += Laenge;
                // A zero-length field at the very end returns 1, so callers count it as present
                // and report success.
                if (pos >= ChaHHD.Length && Laenge == 0)
                    Laenge = 1;
            }
            return Laenge;
        }

        private void zeigeDaten()
        {
            bool gefunden = false;
            string Institut = "";

            // The graphic is set up first because it fixes the window width before the texts are
            // filled.
            zeigeGrafik();

            Log.Add(" ShowTANWindow: Kennung = " + AuftrDaten.Kennung);
            // Dialog setup and account or balance queries get a notice about strong customer
            // authentication instead of order details. The switch inside labels only the segments
            // this condition lets through.
            if (AuftrDaten.Kennung == "HKIDN" | AuftrDaten.Kennung == "HKKAZ" | AuftrDaten.Kennung == "HKCAZ" | AuftrDaten.Kennung == "HKSAL")
            {
                // Neue Anzeige SCA

                tbTitel.Text = "Neue Sicherheitsbestimmungen: starke Kunden-Authentifizierung erforderlich";
                switch (AuftrDaten.Kennung)
                {
                    case "HKEKA":
                        tbAuftrag.Text = "Aktueller Vorgang: Kontoauszug abrufen";
                        break;
                    case "HKEKP":
                        tbAuftrag.Text = "Aktueller Vorgang: pdf-Kontoauszug abrufen";
                        break;
                    case "HKIDN":
                        tbAuftrag.Text = "Aktueller Vorgang: Dialogaufbau zum Institut";
                        break;
                    case "HKKAZ":
                    case "HKCAZ":
                        tbAuftrag.Text = "Aktueller Vorgang: Umsatz-Abfrage";
                        break;
                    case "HKSAL":
                        tbAuftrag.Text = "Aktueller Vorgang: Salden-Abfrage";
                        break;
                    case "HKSYN":
                        tbAuftrag.Text = "Aktueller Vorgang: Synchronisierung";
                        break;
                }
                tbDatenTitel.Visibility = Visibility.Collapsed;
                AddDaten("Aufgrund neuer Sicherheitsbstimmungen muss bei");
                AddDaten("Ihrem Institut jetzt auch bei einem reinen Konto-Abruf");
                AddDaten("in bestimmten Abständen eine TAN eingegeben werden.");
                AddDaten("");
                AddDaten("Ihr Institut hat für diesen Vorgang eine TAN angefordert.");

                // For dialog setup the bank from Global.BankSend is shown with its account list.
                // If the bank is not found, the order's account name is used.
                if (AuftrDaten.Kennung == "HKIDN")
                {
                    tbKonto.Text = Environment.NewLine + "Institut";
                    clsBank ItemBank = Global.BankSend.ItemByid(Global.BankId);

                    if (ItemBank == null)
                    {
                        tbKontoDaten.Text = Environment.NewLine + AuftrDaten.Konto.KontoName;
                        tbKonto.Text = Environment.NewLine + "Institut";
                    }
                    else
                    {
                        tbKonto.Text = "Institut" + Environment.NewLine + "Konten";
                        tbKontoDaten.Text = ItemBank.BankName + Environment.NewLine + ItemBank.KontoListe;
                    }
                }
                else
                {
                    tbKonto.Text = Environment.NewLine + "Konto";
                    tbKontoDaten.Text = Environment.NewLine + AuftrDaten.Konto.KontoName +
                        Environment.NewLine + AuftrDaten.Konto.Nummer + " / " + AuftrDaten.Konto.BLZ;
                }
                Log.Add(" ShowTANWindow: SCA Konto = " + tbKontoDaten.Text);
            }
            else
            {
                // Administrative segments (PIN change, phone, TAN-generator sync and similar)
                // refer to an institute rather than an account.
                switch (AuftrDaten.Kennung)
                {
                    case "HKPAE":
                    case "DKPAE":
                    case "HKTLF":
                    case "DKTLF":
                    case "HKPSP":
                    case "HKTSY":
                        gefunden = true;
                        break;
                }

                if (gefunden)
                {
                    int i = 1;
                    // Global.Konten is walked from index 1 to Count. The first entry with a
                    // matching BankID supplies the institute name.
                    while (i <= Global.Konten.Count)
                    {
                        if (Global.Konten.Items[i].BankID == BankID)
                        {
                            Institut = Global.Konten.Items[i].BankName;
                            break;
                        }
                        i++;
                    }
                }
                // The unlock-payment text takes precedence over the segment description.
                if (clsFreischalt.IsFreischaltung)
                    tbAuftrag.Text = "Überweisung des Freischaltbetrags von Konto:";
                else if (gefunden)
                    tbAuftrag.Text = HbciSegmente.GetSegmentText(AuftrDaten.Kennung) +" für Institut " + Institut;
                else
                    tbAuftrag.Text = HbciSegmente.GetSegmentText(AuftrDaten.Kennung) + " für Konto:";

                if (!gefunden)
                {
                    tbKonto.Text = "Name:" + Environment.NewLine + "Konto-Nr.:" + Environment.NewLine + "BLZ:";
                    tbKontoDaten.Text = AuftrDaten.Konto.KontoName + Environment.NewLine + AuftrDaten.Konto.Nummer + Environment.NewLine + AuftrDaten.Konto.BLZ;
                }

                if (gefunden)
                {
                    if (AuftrDaten.Kennung == "HKTSY")
                    {
                        tbDatenLabel.Text = "Bitte beachten Sie:";
                        AddDaten("Für die TAN-Generator-Synchronisierung wird eine TAN mit ATC benötigt.");
                        AddDaten("Bitte entnehmen Sie der Bedienungsanleitung Ihres TAN-Generators,");
                        AddDaten("wie Sie den ATC anzeigen lassen können.");
                    }
                }
                else
                {
                    int nr;
                    // Batch orders show the first name, the number of orders from Turnus and the
                    // total amount. HKKDM shows subject and text, and all other orders show
                    // recipient, BIC/IBAN, amount and reference.
                    if (AuftrDaten.Sammel)
                    {
                        // nr is passed by reference, so it is set to 1 before each read to fetch
                        // the first entry.
                        nr = 1;
                        AddDaten("Name:", AuftrDaten.Name.get_Item(ref nr));
                        AddDaten("Aufträge:", Convert.ToString(AuftrDaten.Turnus));
                        AddDaten("Betrag:", AuftrDaten.Betrag.get_Währung() + " " + AuftrDaten.Betrag.get_Wert());
                    }
                    else if (AuftrDaten.Kennung == "HKKDM")
                    {
                        nr = 1;
                        AddDaten("Betreff:", AuftrDaten.Name.get_Item(ref nr));
                        nr = 1;
                        AddDaten("Text:", AuftrDaten.Vwz.get_Item(ref nr));
                    }
                    else
                    {
                        nr = 1;
                        AddDaten("Empfänger:", AuftrDaten.GegenName.get_Item(ref nr));
                        AddDaten("BIC/IBAN:", AuftrDaten.GegenKonto.BLZ + " / " + SepaCheck.FormatIBAN(AuftrDaten.GegenKonto.Nummer, false));
                        AddDaten("Betrag:", AuftrDaten.Betrag.get_Währung() + " " + MibelixProcs.FormatBetragOut(AuftrDaten.Betrag.get_Wert()));
                        nr = 1;
                        AddDaten("Verwendungszweck:", AuftrDaten.Vwz.get_Item(ref nr));
                    }
                }
            }
        }

        private void zeigeGrafik()
        {
            // Two-step mode and an empty HHD string show no graphic, so both side columns are
            // collapsed and the width is fixed at 700.
            if (Modus == eModus.Zweischritt || string.IsNullOrWhiteSpace(ChaHHD))
            {
                // Wenn NIchts anzuzeigen ist, dann keine Grafik anzeigen
                colOptic.Width = new GridLength(0);
                colSplit.Width = new GridLength(0);
                Width = 700;
            }
            else
            {
                int GrafikWidth = 350;
                int screenWidth = WinForms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea.Width;
                if (screenWidth < 1100)
                {
                    // On narrow screens the base width shrinks, and the graphic spacer column is
                    // set to 10.
                    BaseWidth = 550;
                    colGrafik.Width = new GridLength(10);
                }
                else
                {
                    BaseWidth = 700;
                }
                   
                // Optic mode fixes its column at 300 but widens the window by 350. Every other
                // branch sets the column to GrafikWidth and widens by the same amount, so Photo on
                // a 1000 px screen gives 550 + 300 = 850.
                if (Modus == eModus.Optic)
                {
                    colOptic.Width = new GridLength(300);
                    Width = BaseWidth + GrafikWidth;
                    ShowOpticTAN(ChaHHD);
                    grdOpticTAN.Visibility = Visibility.Visible;
                    {
                        if (!string.IsNullOrEmpty(CardNr))
                        {
                            tbKartennummer.Text = "Kartennummer: " + CardNr;
                        }
                    }

                }
                else if (Modus == eModus.Photo)
                {
                    GrafikWidth = 300;
                    grdPhotoTAN.Visibility = Visibility.Visible;
                    ShowPhotoTAN();
                }
                else if (Modus == eModus.QR)
                {
                    GrafikWidth = 300;
                    grdPhotoTAN.Visibility = Visibility.Visible;
                    ShowQRTAN();
                }
                else if (Modus == eModus.ChipUsb)
                {
                    GrafikWidth = 320;
                    grdChipUsb.Visibility = Visibility.Visible;
                    if (!string.IsNullOrEmpty(CardNr))
                    {
                        tbKarteChipUsb.Text = "Kartennummer: " + CardNr;
                    }
                    Log.Add("UseChipTANHHD1.4 = " + MibelixOption.Flag.UseChipTANHHD14.ToString());
                    chkChipUsbHhd14.IsChecked = MibelixOption.Flag.UseChipTANHHD14;

                    // erst als extra Task anzeigen, damit der Browser-Auftrag abgesendet und im Hintergrund auf die TAN wartet.
                    mTimer = new Timer();
                    mTimer.Interval = 100;
                    mTimer.Elapsed += MTimer_Elapsed;
                    mTimer.Start();
                }

                // Modes without their own branch (such as OpticToUSB) still get the default
                // 350-wide column, but no graphic is drawn.
                if (Modus != eModus.Optic)
                {
                    colOptic.Width = new GridLength(GrafikWidth);
                    this.Width = BaseWidth + GrafikWidth;
                }
            }
        }

        private void MTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping and clearing the timer makes the reader call run only once.
            mTimer.Stop();
            mTimer = null;
            ShowChipTanUsb();
        }

        private void OpticTan_Resize(object sender, EventArgs e)
        {
        }


       private void AddDaten(string Text)
        {
            // Appends a line to the data column, with no leading line break when the column is
            // still empty.
            if (tbDaten.Text == "")
            {
                tbDaten.Text = Text;
            }
            else
            {
                tbDaten.Text = tbDaten.Text + Environment.NewLine + Text;
            }
        }

        /// <summary>
        /// Adds a label and its value as one line each, keeping the label and data columns aligned
        /// row by row. Both columns must start empty for this to hold.
        /// </summary>
        private void AddDaten(string Text, string Daten)
        {
            if (tbDatenLabel.Text == "")
            {
                tbDatenLabel.Text = Text;
            }
            else
            {
                tbDatenLabel.Text = tbDatenLabel.Text + Environment.NewLine + Text;
            }
            if (tbDaten.Text == "")
            {
                tbDaten.Text = Daten;
            }
            else
            {
                tbDaten.Text = tbDaten.Text + Environment.NewLine + Daten;
            }
        }

        private void pinpad_Click(object sender, MibelixPinPad.mibelixKeyPressEventArgs e)
        {
            // Pin-pad keys are appended, and the caret is moved to the end so typing continues
            // after them.
            txtTAN.Password = txtTAN.Password + e.Key;
            txtTAN.SelectionStart = txtTAN.Password.Length;
            txtTAN.SetFocus();
        }


        private void txtTAN_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter submits directly. Handled stops the key from reaching other handlers, such as
            // a default button.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                OK();
            }
        }

        private void SetChallengeText()
        {
            // <br> becomes a line break. The text is then split at <b> and </b>: each tag flushes
            // the text collected so far, plain before <b> and bold before </b>. A '<' that starts
            // neither tag is not copied, and a '<' in the last three characters is copied as text.
            string Text = Challenge.Replace("<br>", Environment.NewLine);
            StringBuilder sb = new StringBuilder();


            for (int i = 0; i < Text.Length; i++)
            {
                if (i < Text.Length - 3 && Text[i] == '<')
                {
                    if (Text.Substring(i, 3) == "<b>")
                    {
                        AddText(sb, false);
                        i = i + 2;
                    }
                    else if (Text.Substring(i, 4) == "</b>")
                    {
                        AddText(sb, true);
                        i = i + 3;
                    }
                }
                else
                {
                    sb.Append(Text[i]);
                }
            }
            // Trailing text after the last tag is flushed as plain text.
            if (sb.Length > 0)
            {
                AddText(sb, false);
            }
        }
        private void AddText(StringBuilder sb, bool bold)
        {
            if (sb.Length > 0)
            {
                // Each flush becomes its own paragraph, so bold parts appear on separate lines,
                // not inline. Empty buffers add nothing.
                Paragraph p = new Paragraph(new Run(sb.ToString()));
                if (bold)
                {
                    p.FontWeight = FontWeights.Bold;
                }
                txtChallenge.Document.Blocks.Add(p);
                sb.Clear();
            }
        }

        private void OptTanCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void BtnChipUsbNeu_Click(object sender, RoutedEventArgs e)
        {
            // Lets the user rerun the reader call, for example after a busy or cancelled result,
            // which offers no retry.
            Log.Add(" ChipTAN USB : TAN neu erzeugen");
            ShowChipTanUsb();
        }

        private void ChkChipUsbHhd14_Checked(object sender, RoutedEventArgs e)
        {
            // The flag is updated at once, not only on unload, so a following reader call in this
            // dialog already sees the new value.
            MibelixOption.Flag.UseChipTANHHD14 = chkChipUsbHhd14.IsChecked.Value;
            Log.Add("Checked: UseChipTANHHD1.4 = " + MibelixOption.Flag.UseChipTANHHD14.ToString());
        }
    }
}
