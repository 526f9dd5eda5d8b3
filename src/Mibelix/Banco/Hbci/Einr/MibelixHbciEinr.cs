/*
 * Public entry points that run the setup wizard: Start for a new access, MediumChange, MediumAdd
 * and Profilwechsel. Each first calls pInitGlobalVars to set the connection, owner, paths and a
 * false Result. It then sets ChangeMedium, AddMedium and Profil so that Global.HbciFirstInit picks
 * the right follow-up step, shows frmWizard modally and clears Db and Owner with pResetGlobalVars.
 * Start, MediumChange and Profilwechsel return Global.Result as the wizard left it.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Einr;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Mibelix.Banco.Hbci.Einr
{
    public class MibelixHbciEinr
    {
        public bool Start(Connection dB, Window owner)
        {
            // Start des Wizards zum Einrichten eines (neuen) Zuganges

            try
            {
                pInitGlobalVars(dB, owner);
                Global.ChangeMedium = false;
                Global.AddMedium = false;
                Global.Profil = false;
                // User ID and customer ID are cleared so values from an earlier run do not carry
                // into a fresh setup.
                Global.Benutzer = "";
                Global.KundenId = "";

                frmWizard frm = new frmWizard();
                frm.Owner = owner;
                frm.ShowDialog();
                pResetGlobalVars();
                return Global.Result;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SolmeMex.Start");
                return false;
            }
        }

        /// <summary>
        /// The old access data is loaded first. If the bank row is missing, the wizard is not shown
        /// and the result stays false.
        /// </summary>
        public bool MediumChange(Connection dB, Window owner, int BankID)
        {
            // Wechsel des Mediums (Einrichten eines neuen Zuganges)

            pInitGlobalVars(dB, owner);
            Global.OldBankId = BankID;
            Global.ChangeMedium = true;
            Global.Profil = false;
            Global.AddMedium = false;

            if (pSetzeZugangsdaten(dB, BankID))
            {
                frmWizard frm = new frmWizard();
                frm.Owner = owner;
                frm.ShowDialog();
            }

            pResetGlobalVars();
            return Global.Result;
        }

        /// <summary>
        /// Only BLZ and HBCI version are taken from the existing access, not its medium or mode.
        /// The return value is true whenever the bank row exists, whatever the wizard's outcome.
        /// </summary>
        public bool MediumAdd(Connection dB, Window owner, int KontoID, int BankID)
        {
            // Setzt ein Medium als zweites alternatives Medium hinzu

            RecordSet rsBank = new RecordSet();
            pInitGlobalVars(dB, owner);
            Global.OldBankId = BankID;
            Global.OldKontoId = KontoID;
            Global.ChangeMedium = false;
            Global.Profil = false;
            Global.AddMedium = true;

            if (Global.SucheBankByID(BankID, rsBank))
            {
                Global.BLZ = rsBank.GetValue("Bankleitzahl");
                Global.HbciVersion = rsBank.GetLong("HBCIVersion");

                frmWizard frm = new frmWizard();
                frm.Owner = owner;
                frm.ShowDialog();
                rsBank.Close();
            }
            else
            {
                MessageBox.Show("Bank nicht gefunden!", "HbciEinr.Convert");
                return false;
            }

            pResetGlobalVars();
            return true;
        }

        public bool Profilwechsel(Connection dB, Window owner, int BankID, string text)
        {
            // Wechsel der Profilnummer (Einrichten eines neuen Zuganges)

            pInitGlobalVars(dB, owner);
            Global.OldBankId = BankID;
            Global.ChangeMedium = false;
            Global.Profil = true;
            // AddMedium is cleared so it does not carry over from an earlier
            // MediumAdd call in the same process.
            Global.AddMedium = false;
            // The wizard is opened in automatic profile mode with the caller's text. Unlike the
            // other entry points, no Owner is set on it.
            Global.ProfilAuto = true;
            Global.ProfilText = text;

            if (pSetzeZugangsdaten(dB, BankID))
            {
                frmWizard frm = new frmWizard();
                frm.ShowDialog();
            }

            pResetGlobalVars();
            return Global.Result;
        }

        private void pInitGlobalVars(Connection db, Window owner)
        {
            Global.Db = db;
            Global.Owner = owner;
            Global.PathAllUser = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAllUser);
            Global.PathFixData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathFixData);
            // Cleared so that a cancelled or failed wizard reports false.
            Global.Result = false;
        }

        private void pResetGlobalVars()
        {
            Global.Db = null;
            Global.Owner = null;
        }

        /// <summary>
        /// Copies BLZ, version, medium and mode of the existing access. The current and the Old
        /// values start out equal, so the wizard opens on the access as it stands. The stored
        /// security file path is expanded to a full path.
        /// </summary>
        private bool pSetzeZugangsdaten(Connection db, int BankID)
        {
            RecordSet rsBank = new RecordSet();
            if (Global.SucheBankByID(BankID, rsBank))
            {
                Global.BLZ = rsBank.GetValue("Bankleitzahl");
                Global.HbciVersion = rsBank.GetLong("HBCIVersion");
                Global.OldMedium = (HbMedium)rsBank.GetLong("Sicherheitsmedium");
                Global.Medium = Global.OldMedium;
                Global.OldModus = (HbSecModus)rsBank.GetLong("Sicherheitsmodus");
                Global.Modus = Global.OldModus;

                MibelixSend Send = new MibelixSend();
                Send.SetUser(db, BankID, "");
                Global.MediaFileName = MibelixOption.GetFullPath(rsBank.GetValue("SicherheitsDatei"));
                Send = null;
                rsBank.Close();
                return true;
            }
            else
            {
                MessageBox.Show("Bank nicht gefunden!", "HbciEinr.Convert");
                return false;
            }
        }
    }
}
