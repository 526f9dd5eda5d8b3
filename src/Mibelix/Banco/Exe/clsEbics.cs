/*
 * Decides whether a FinTS business transaction may be run on an EBICS account and performs EBICS
 * administration tasks. EbicsGVErlaubt maps the transaction code to an EBICS order type and checks
 * it against the order list stored on the account. If the order is refused, it shows
 * EbicsOrderText's description. ChangePIN, PrintIniBrief and UpgradeKeys each hand their mode to
 * EbicsAdmin, which creates a MibelixSend and runs the task for the given bank.
 */
using System;
using System.Windows;

namespace Mibelix.Banco.Exe
{
    public static class clsEbics
    {
        public static bool EbicsGVErlaubt(string GV, bool bShow = true, int KontoID = 0)
        {
            string Bankorder;
            // Several codes share one order type; e.g. HKCCS and HKCME both map to CCT. An unknown
            // code is used unchanged as the order type.
            switch (GV)
            {
                case "HKAUB": Bankorder = "AZV"; break;
                case "HKBME": Bankorder = "CDB"; break;
                case "HKCAZ": Bankorder = "C53"; break;
                case "HKCCM": Bankorder = "CCT"; break;
                case "HKCCS": Bankorder = "CCT"; break;
                case "HKCME": Bankorder = "CCT"; break;
                case "HKCSE": Bankorder = "CCT"; break;
                case "HKDMC": Bankorder = "CD1"; break;
                case "HKDME": Bankorder = "CDD"; break;
                case "HKDSC": Bankorder = "CD1"; break;
                case "HKDSE": Bankorder = "CDD"; break;
                case "HKIPM": Bankorder = "CIP"; break;
                case "HKEKA": Bankorder = "BKA"; break;
                case "HKEKP": Bankorder = "BKA"; break;
                case "HKSUB": Bankorder = "IZV"; break;
                case "HKSLA": Bankorder = "IZV"; break;
                case "HKSLE": Bankorder = "IZV"; break;
                case "HKTSE": Bankorder = "IZV"; break;
                case "HKKAZ": Bankorder = "STA"; break;
                default: Bankorder = GV; break;
            }
            string OrderStr = "";
            // A KontoID of 0 selects the currently active account.
            if (KontoID == 0)
                KontoID = User.AktivKontoId;
            OrderStr = User.Konten.ItemByID(KontoID).EbicsOrders;
            // An empty order list on the account means no restriction, so everything is allowed.
            // Otherwise a substring test decides: HKCCS becomes CCT and passes for a list
            // containing CCT, but fails for one with only STA and C53.
            if (OrderStr.Length > 0)
            {
                if (OrderStr.Contains(Bankorder))
                    return (true);
            }
            else
                return (true);
            // With bShow false the caller gets false without any message.
            if (bShow)
                Option.MibelixOption.MsgBox("Der Geschäftsvorfall \"" + EbicsOrderText(Bankorder) + "\" kann für das aktuell gewählte EBICS-Konto nicht durchgeführt werden.", Global.ProgrammName);
            return (false);
        }
        public static string EbicsOrderText(string Kennung)
        {
            // An unknown code gives an empty text, which then appears as empty quotes in the
            // refusal message.
            switch (Kennung)
            {
                case "HKD": return ("Kontodaten abrufen");
                case "AZV": return ("Auslandsüberweisung");
                case "BKA": return ("pdf-Auszug abrufen");
                case "C53": return ("Umsätze abrufen CAMT");
                case "CDB": return ("SEPA-Firmen-Lastschrift");
                case "CCT": return ("SEPA-Überweisung");
                case "CD1": return ("SEPA-COR1-Lastschrift");
                case "CDD": return ("SEPA-Basis-Lastschrift");
                case "IZV": return ("Inlandszahlung (DTAUS)");
                case "PTK": return ("Protokolldatei abholen");
                case "STA": return ("Umsätze abrufen");
            }
            return ("");
        }

        public static bool ChangePIN(int BankID)
        {
            if (Option.MibelixOption.MsgBox("Möchten Sie die PIN Ihres Sicherheitsmediums ändern?", Global.ProgrammName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // A PIN stored in the bank record is cleared only after a successful change.
                // ChangePIN returns true once the change has succeeded, even if no bank record is
                // found.
                if (EbicsAdmin(Send.EbicsAdm.ChangePIN, BankID))
                {
                    var RecBank = new Db.RecordSet();
                    if (clsDb.SucheBankByID(BankID, RecBank))
                    {
                        if (RecBank.GetValue("PIN") != "")
                        {
                            RecBank.SetValue("PIN", "");
                            RecBank.Update();
                            Option.MibelixOption.MsgBox("Die PIN-Vorgabe in der Datenbank wurde gelöscht. Falls Sie diese benötigen, geben Sie bitte hier auch die neue PIN ein.");
                        }
                        RecBank.Close();
                    }
                    return (true);
                }
            }
            // False when the user answers No or the PIN change fails.
            return (false);
        }
        public static void PrintIniBrief(int BankID)
        {
            if (EbicsAdmin(Send.EbicsAdm.SigFile, BankID))
            {
            }
        }
        public static void UpgradeKeys(int BankID)
        {
            if (MessageBox.Show("Möchten Sie die Schlüssel-Länge erhöhen bzw. den Schlüssel aktualisieren?" + Environment.NewLine + "Dies ist in der Regel nur nötig, wenn Ihr Institut Sie dazu auffordert.", "EBICS: Schlüssel-Länge erhöhen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (EbicsAdmin(Send.EbicsAdm.ModifyAuth, BankID))
                {
                }
            }
        }
        public static bool EbicsAdmin(Send.EbicsAdm modus, int BankID)
        {
            // Protocol retrieval first asks for a date range, and closing that dialog without a
            // result returns false. All other modes pass empty date strings.
            if (modus == Send.EbicsAdm.GetProtokoll)
            {
                Forms.frmEbicsProtokoll frmProtokoll = new Forms.frmEbicsProtokoll();
                frmProtokoll.ShowDialog();
                if (frmProtokoll.Result)
                {
                    Send.MibelixSend Mibelix = new Send.MibelixSend();
                    return (Mibelix.EbicsAdmin(modus, BankID, User.Db, frmProtokoll.VonDatum, frmProtokoll.BisDatum));
                }
            }
            else
            {
                Send.MibelixSend Mibelix = new Send.MibelixSend();
                return (Mibelix.EbicsAdmin(modus, BankID, User.Db, "", ""));
            }
            return (false);
        }
    }
}
