/*
 * Selects the payments due in the chosen run month and fills the preview grid. It leaves their IDs
 * in Global.IDs and Global.EmpfIDs for Berechnung.SaveSamel. Both paths query payments with Flags
 * 0 joined to their recipients, optionally limited to one group. A payment is due when
 * Berechnung.GetNextTermin, or GetLastTermin on a repeat run, returns a date in the run's month
 * that is not after the run date. Transfers form one group, while debits are split into four by
 * the sequence in the recipient's mandate reference, giving one preview row per non-empty group.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Sammellauf
{
    public static class clsLauf
    {
        public static bool DoSammellauf()
        {
            // Uses the same dispatch rule as Berechnung.SaveSamel, so selection and saving take
            // matching paths as long as gGutLas is unchanged between them.
            if (Global.gGutLas == 1)
                return DoSammellaufGutschrift();
            else
                return DoSammellaufLastschrift();
        }
        //#####################################################################################################################################################
        private static bool DoSammellaufGutschrift()
        {
            try
            {
                DateTime dNext;
                DateTime dAkt = (DateTime)Global.gfrm.s.dt.SelectedDate;

                int iCnt = 0;
                double dSum = 0;

                string sSelect = "SELECT * FROM Zahlungen Z INNER JOIN Empfänger E ON E.ID = Z.EmpfID and Z.Typ = " + ((int)AuftragTyp.AuftragsTyp.Ueberweisung).ToString() + " and Z.Flags = 0";

                // Index 0 of the group list means no filter. The chosen item's Tag is parsed as a
                // number; if it is not numeric, TryParse leaves 0 and the query filters on Gruppe
                // = 0.
                if (Global.gfrm.s.cboGroup.SelectedIndex > 0)
                {
                    ComboBoxItem cb = (ComboBoxItem)Global.gfrm.s.cboGroup.SelectedItem;
                    long lGruppe;
                    long.TryParse(Convert.ToString(cb.Tag), out lGruppe);
                    sSelect += " and Z.Gruppe = " + lGruppe.ToString();
                }

                // Replacing the lists drops any earlier selection before the new one is built.
                Global.IDs = new List<List<int>>();
                Global.IDs.Add(new List<int>()); //Einmalige
                
                Global.EmpfIDs = new List<List<int>>();
                Global.EmpfIDs.Add(new List<int>()); //Einmalige

                RecordSet rKon = new RecordSet(sSelect, Global.gDB);
                rKon.MoveFirst();
                while (!rKon.EOF)
                {
                    //Last transaction?
                    DateTime dLetztmalig = new DateTime(2099, 1, 1);
                    if (!string.IsNullOrWhiteSpace(rKon.GetValue("Letztmals")))
                    {
                        dLetztmalig = rKon.GetValue("Letztmals").ConvHbci2Date();
                    }
                    // On a repeat run the date already due this month is sought backwards from
                    // NextTermin, bounded by Erstmals. Otherwise the next date is sought, bounded
                    // by Letztmals.
                    if (Global.bWiederholen)
                        dNext = Berechnung.GetLastTermin(dAkt, rKon.GetValue("NextTermin").ConvHbci2Date(), rKon.GetValue("Erstmals").ConvHbci2Date(), rKon.GetLong("Turnus"));
                    else
                        dNext = Berechnung.GetNextTermin(dAkt, rKon.GetValue("NextTermin").ConvHbci2Date(), dLetztmalig, rKon.GetLong("Turnus"));

                    // The due test requires the same month and year as the run date, a date not
                    // later than the run date, and not MinValue, which the helpers return for no
                    // date. Example: with a run date on the 20th, a payment date on the 5th of the
                    // same month is due, but one on the 25th is not.
                    if (dNext.Month == dAkt.Month && dNext.Year == dAkt.Year && dNext <= dAkt && dNext > DateTime.MinValue)
                    {
                        dSum += rKon.GetValue("Betrag").BetragWert();
                        Global.IDs[0].Add(rKon.GetLong("ID"));
                        Global.EmpfIDs[0].Add(rKon.GetLong("EmpfID"));
                        iCnt++;
                    }
                    rKon.MoveNext();
                }

                // When nothing is due, the user is told and false is returned, with Global.IDs
                // left as the empty lists just built.
                if (iCnt < 1)
                {
                    MessageBox.Show("Es wurden keine fälligen Aufträge gefunden.", "Sammellauf erstellen");
                    return false;
                }

                Global.gfrm.v.grdSammel.Items.Clear();
                Global.gfrm.v.ColSequenz.Visibility = Visibility.Collapsed;
                clsVorschau nvw = new clsVorschau();
                nvw.Anzahl = iCnt;
                nvw.Betrag = dSum.FormatBetragOut();

                List<string> sK = new List<string>();
                List<int> ID = new List<int>();
                GetKonten(ref sK, ref ID);
                nvw.Konten = sK;
                nvw.iID = ID;
                if (ID.Count > 0)
                    nvw.Stand = (Convert.ToDouble(Global.gKonten.ItemByID(ID[0]).Saldo) - dSum).FormatBetragOut();
                else
                    nvw.Stand = (-dSum).FormatBetragOut();

                Global.gfrm.v.grdSammel.Items.Add(nvw);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.Message, "Sammelüberweisunglauf erstellen");
                return false;
            }
            return true;
        }
        //#####################################################################################################################################################
        private static bool DoSammellaufLastschrift()
        {
            try
            {
                DateTime dNext;
                DateTime dAkt = (DateTime)Global.gfrm.s.dt.SelectedDate;

                // Counters and sums per group, indexed like Global.IDs.
                int[] iCnt = new int[4];
                double[] dSum = new double[4];

                string sSelect = "SELECT * FROM Zahlungen Z INNER JOIN Empfänger E ON E.ID = Z.EmpfID and Z.Typ = " + ((int)AuftragTyp.AuftragsTyp.Lastschrift).ToString() + " and Z.Flags = 0";
                
                if (Global.gfrm.s.cboGroup.SelectedIndex > 0)
                {
                    ComboBoxItem cb = (ComboBoxItem)Global.gfrm.s.cboGroup.SelectedItem;
                    long lGruppe;
                    long.TryParse(Convert.ToString(cb.Tag), out lGruppe);
                    sSelect += " and Z.Gruppe = " + lGruppe.ToString();
                }

                Global.IDs = new List<List<int>>();
                Global.IDs.Add(new List<int>()); //Einmalige
                Global.IDs.Add(new List<int>()); //Erstmalige
                Global.IDs.Add(new List<int>()); //Wiederkehrende
                Global.IDs.Add(new List<int>()); //letztmalige
                
                Global.EmpfIDs = new List<List<int>>();
                Global.EmpfIDs.Add(new List<int>()); //Einmalige
                Global.EmpfIDs.Add(new List<int>()); //Erstmalige
                Global.EmpfIDs.Add(new List<int>()); //Wiederkehrende
                Global.EmpfIDs.Add(new List<int>()); //letztmalige

                int iInd = 0;
                int iEmpf = 0;
                RecordSet rKon = new RecordSet(sSelect, Global.gDB);
                rKon.MoveFirst();
                while (!rKon.EOF)
                {
                    //Last transaction?
                    DateTime dLetztmalig = new DateTime(2099, 1, 1);
                    if (!string.IsNullOrWhiteSpace(rKon.GetValue("Letztmals")))
                    {
                        dLetztmalig = rKon.GetValue("Letztmals").ConvHbci2Date();
                    }
                    if (Global.bWiederholen)
                        dNext = Berechnung.GetLastTermin(dAkt, rKon.GetValue("NextTermin").ConvHbci2Date(), rKon.GetValue("Erstmals").ConvHbci2Date(), rKon.GetLong("Turnus"));
                    else
                        dNext = Berechnung.GetNextTermin(dAkt, rKon.GetValue("NextTermin").ConvHbci2Date(), dLetztmalig, rKon.GetLong("Turnus"));

                    // Same due test as the transfer path. The group comes from the recipient's
                    // current mandate sequence, which costs one extra query per due payment.
                    if (dNext.Month == dAkt.Month && dNext.Year == dAkt.Year && dNext <= dAkt && dNext > DateTime.MinValue)
                    {
                        iEmpf = (int)rKon.GetLong("EmpfID");
                        // GetSequenzAsInt gives 0 for OOFF, 1 for FRST and 3 for FNAL; anything
                        // else, or a missing recipient, gives 2.
                        iInd = GetSequenzAsInt(iEmpf);
                        iCnt[iInd]++;
                        dSum[iInd] += rKon.GetValue("Betrag").BetragWert();
                        Global.IDs[iInd].Add(rKon.GetLong("ID"));
                        Global.EmpfIDs[iInd].Add(iEmpf);
                    }
                    rKon.MoveNext();
                }

                if (iCnt[0] + iCnt[1] + iCnt[2] + iCnt[3] == 0)
                {
                    MessageBox.Show("Es wurden keine fälligen Aufträge gefunden.", "Sammellauf erstellen");
                    return false;
                }
                Global.gfrm.v.grdSammel.Items.Clear();

                clsVorschau nvw = new clsVorschau();
                List<string> sK = new List<string>();
                List<int> ID = new List<int>();
                GetKonten(ref sK, ref ID);

                // Adds one preview row per non-empty group in index order, which is the order
                // SaveSammelLastschrift's iDoRow counter follows.
                for (int i = 0; i < 4; i++)
                {
                    if (iCnt[i] > 0)
                    {
                        nvw = new clsVorschau();
                        nvw.Sequenz = GetSequenzFromIndex(i);
                        nvw.Anzahl = iCnt[i];
                        // All rows share the same account name and ID lists.
                        nvw.Konten = sK;
                        nvw.iID = ID;
                        nvw.Betrag = dSum[i].FormatBetragOut();
                        if (ID.Count > 0)
                        {
                            nvw.Index = 0;
                            nvw.Konto = Global.gKonten.ItemByID(ID[0]).KontoName;
                            // For debits the group total is added to the first account's Saldo.
                            nvw.Stand = (Convert.ToDouble(Global.gKonten.ItemByID(ID[0]).Saldo) + dSum[i]).FormatBetragOut();
                        }
                        else
                            nvw.Stand = (-dSum[i]).FormatBetragOut();

                        Global.gfrm.v.grdSammel.Items.Add(nvw);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.Message, "Sammellastschriftlauf erstellen");
                return false;
            }
            return true;
        }
        //#####################################################################################################################################################
        private static string GetSequenz(int EmpfID)
        {
            // Returns the sequence part of the recipient's Mandatsref, or an empty string when no
            // recipient has this ID.
            RecordSet rSam = new RecordSet("Select * from Empfänger where ID = " + EmpfID.ToString(), Global.gDB);
            rSam.MoveFirst();
            if (!rSam.EOF)
            {
                return (MandatsRef.Sequenz(rSam.GetValue("Mandatsref")));
            }
            else
                return string.Empty;
        }
        //#####################################################################################################################################################
        private static int GetSequenzAsInt(int EmpfID)
        {
            RecordSet rSam = new RecordSet("Select * from Empfänger where ID = " + EmpfID.ToString(), Global.gDB);
            rSam.MoveFirst();
            if (!rSam.EOF)
            {
                // Any value other than OOFF, FRST and FNAL, including RCUR and an empty value,
                // gives index 2.
                string sSeq = MandatsRef.Sequenz(rSam.GetValue("Mandatsref"));
                if (sSeq == "OOFF")
                    return 0;
                else if (sSeq == "FRST")
                    return 1;
                else if (sSeq == "FNAL")
                    return 3;
                else
                    return 2;
            }
            else
                return 2;
        }
        //#####################################################################################################################################################
        private static string GetSequenzFromIndex(int iInd)
        {
            // Display label for a group index; any index other than 0, 1 and 3 is shown as
            // recurring.
            switch (iInd)
            {
                case 0:
                    return "Einmalig";
                case 1:
                    return "Erstmalig";
                case 3:
                    return "Letztmalig";
                default:
                    return "Wiederkehrend";
            }
        }
        //#####################################################################################################################################################
        private static void GetKonten(ref List<string> sK, ref List<int> ID)
        {
            // In modSammel only the account whose ID equals Global.KontoID is listed, stopping at
            // the first match; otherwise every account in the combo box is listed. sK and ID stay
            // parallel, with name and ID at the same position. If nothing matches, both stay empty
            // and the preview uses its no-account case.
            foreach (KontoDaten kd in Global.gfrm.o.cboKonto.Items)
            {
                if (Global.gModus == Global.eModus.modSammel)
                {
                    if (kd.KontoID == Global.KontoID)
                    {
                        sK.Add(kd.KontoName);
                        ID.Add(kd.KontoID);
                        break;
                    }
                }
                else
                {
                    sK.Add(kd.KontoName);
                    ID.Add(kd.KontoID);
                }
            }
        }
        //#####################################################################################################################################################
    }
}
