// Stand-in for Subsembly.EBICS.Admin (commercial, not available): the set-up wizard (new contact with a new key
// file), acceptance of the bank keys, the INI letter, the PIN change and the key upgrade, with only the members
// 040 MibelixNet calls. Works with the EBICS stand-in (Ebics.cs) and its stand-in bank.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;


namespace Subsembly.EBICS.Admin
{
    /// <summary>Where the wizard puts the key files of new contacts.</summary>
    public interface IEbicsContactFolder { string FolderPath { get; } }

    /// <summary>Small input dialog: one text box per label.</summary>
    static class Eingabe
    {
        internal static string[] Zeige(IWin32Window owner, string titel, params string[] felder)
        {
            using (var f = new Form { Text = titel, Width = 420, Height = 80 + felder.Length * 30, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                var boxen = felder.Select((t, i) =>
                {
                    f.Controls.Add(new Label { Text = t.TrimStart('*'), Left = 10, Top = 12 + i * 30, Width = 150 });
                    var b = new TextBox { Left = 170, Top = 10 + i * 30, Width = 220, UseSystemPasswordChar = t.StartsWith("*") };
                    f.Controls.Add(b); return b;
                }).ToArray();
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 230, Top = 10 + felder.Length * 30 };
                var ab = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Left = 310, Top = 10 + felder.Length * 30 };
                f.Controls.Add(ok); f.Controls.Add(ab); f.AcceptButton = ok; f.CancelButton = ab;
                return f.ShowDialog(owner) == DialogResult.OK ? boxen.Select(b => b.Text.Trim()).ToArray() : null;
            }
        }
    }

    public class EbicsWizard
    {
        readonly IEbicsContactFolder mFolder;
        public string TraceText { get; private set; } = "";
        public EbicsWizard(IEbicsContactFolder folder) { mFolder = folder; }

        /// <summary>Asks for the access data and a PIN, makes a new key file for the user, sends its key to the bank (INI, HIA) and returns the contact;
        /// null when the bank refuses (its code is shown). The new key takes the place of the key file only once the bank has it.</summary>
        public EbicsContact NewContact(IWin32Window owner, EbicsContact vorlage, string titel)
        {
            var w = Eingabe.Zeige(owner, titel, "Bezeichnung", "Host-URL", "Host-ID (BLZ)", "Kunden-ID", "Teilnehmer-ID", "*PIN", "*PIN wiederholen");
            if (w == null) { TraceText = "abgebrochen"; return null; }
            if (w[5] == "" || w[5] != w[6]) { MessageBox.Show("Die PINs stimmen nicht überein.", titel); TraceText = "PIN"; return null; }
            string datei = Path.Combine(mFolder.FolderPath, w[4] + "_" + w[2] + ".ses"), neu = datei + ".neu";
            EbicsSecurityMediumFile.Create(neu, w[5], 2048);
            TraceText = "Neuer Kontakt " + w[4] + "@" + w[2] + ", Schlüsseldatei " + datei;
            var contact = new EbicsContact { ContactName = w[0], HostURL = w[1], HostID = w[2], PartnerID = w[3], UserID = w[4], SecurityMediumID = datei };
            var medium = contact.CreateSecurityMedium();
            medium.Select(neu); medium.Authenticate(w[5]);
            foreach (var art in new[] { "INI", "HIA" })
            {
                var order = new EbicsOrder { OrderType = art, Upload = true };
                contact.Send(order, medium, new EbicsTransportWin32());
                TraceText += "\r\n" + order.TransactionTraceText;
                if (order.Success) continue;
                medium.Release(); File.Delete(neu);
                MessageBox.Show("Die Bank hat den Schlüssel (" + art + ") abgelehnt: " + (order.BusinessReturnCode ?? order.TechnicalReturnCode) + "\r\nDer Zugang wurde nicht eingerichtet; eine vorhandene Schlüsseldatei " + datei + " bleibt unverändert.", titel);
                return null;
            }
            medium.Release();
            File.Copy(neu, datei, true); File.Delete(neu);
            return contact;
        }
    }

    public static class EbicsAdmin
    {
        /// <summary>Shows the hashes of the bank keys; the user compares them with the bank's letter.</summary>
        public static bool AcceptBankKeys(EbicsContact contact, EbicsPubKeyInfo auth, EbicsPubKeyInfo encr)
        {
            if (MessageBox.Show("Hashwerte der Bankschlüssel:\r\n" + auth.Hash + "\r\n" + encr.Hash + "\r\n\r\nStimmen sie mit den Angaben der Bank überein?",
                    "EBICS Bankschlüssel", MessageBoxButtons.YesNo) != DialogResult.Yes) return false;
            contact.BankAuthenticationPubKey = auth; contact.BankEncryptionPubKey = encr;
            return true;
        }

        /// <summary>Writes the INI letter (user data and key hash) next to the key file and opens it.</summary>
        public static void GenerateUserKeysIniLetter(EbicsContact contact)
        {
            var key = contact.UserSignaturePubKey;
            if (key == null) return;
            string datei = contact.SecurityMediumID + ".ini.txt";
            File.WriteAllText(datei, "INI-Brief\r\n\r\nHost-ID: " + contact.HostID + "\r\nKunden-ID: " + contact.PartnerID + "\r\nTeilnehmer-ID: " + contact.UserID +
                "\r\nDatum: " + DateTime.Now + "\r\nSignaturversion: " + contact.SignatureVersion + "\r\nSchlüssellänge: " + key.ModulusBitLength +
                "\r\nHashwert: " + key.Hash + "\r\n\r\n\r\nOrt, Datum, Unterschrift\r\n");
            System.Diagnostics.Process.Start(datei);
        }

        /// <summary>Doubles the key length in the key file and reports the new key to the bank (HCS).</summary>
        public static EbicsOrder UpgradeKeys(IWin32Window owner, EbicsContact contact)
        {
            if (contact?.UserSignaturePubKey == null) return null;
            var x = XElement.Load(contact.SecurityMediumID);
            x.SetAttributeValue("Bits", Math.Max(4096, (int)x.Attribute("Bits")));
            var order = new EbicsOrder { OrderType = "HCS", Upload = true };
            contact.Send(order, contact.Adopted, new EbicsTransportWin32());
            if (order.Success) x.Save(contact.SecurityMediumID);
            return order;
        }
    }

    public static class EbicsChangePasswordForm
    {
        /// <summary>Asks for the old and the new PIN and re-protects the key file.</summary>
        public static bool ChangePassword(IWin32Window owner, string titel, EbicsContact contact)
        {
            var w = Eingabe.Zeige(owner, titel, "*Bisherige PIN", "*Neue PIN", "*Neue PIN wiederholen");
            if (w == null) return false;
            var m = contact.CreateSecurityMedium();
            if (!m.Select(contact.SecurityMediumID) || !m.Authenticate(w[0])) { MessageBox.Show("PIN falsch", titel); return false; }
            if (w[1] == "" || w[1] != w[2]) { MessageBox.Show("Die neuen PINs stimmen nicht überein.", titel); return false; }
            var x = XElement.Load(contact.SecurityMediumID);
            x.SetAttributeValue("Pin", EbicsSecurityMediumFile.PinHash(w[1]));
            x.Save(contact.SecurityMediumID);
            return true;
        }
    }
}
