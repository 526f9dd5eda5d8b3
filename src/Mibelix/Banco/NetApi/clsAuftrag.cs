/*
 * Represents one bank order for one account as seen by COM callers. Each request method first
 * checks the licensed feature with Global.IsAllowed, then the user's rights on the account, then
 * lets Global create the order row. The returned order ID and the status Ready are kept here.
 * Batch orders are built by adding items with AddSammelEinzel and then calling WriteSammel, which
 * writes header, items and order row in one database transaction. After clsOnline has sent the
 * orders, SetResults reads the outcome back from the Aufträge table.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System.Windows;

namespace Mibelix.Banco.NetApi
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("BE6DDABE-EBDD-4C77-BC83-432E32D3862B")]

    public class clsAuftrag : IAuftragHelper 
    {
        #region private+public Variables
        /// <summary>
        /// Order code written into the header and order rows; set by the request methods, or by
        /// pGetKennung for batches.
        /// </summary>
        private string mKennung;
        /// <summary>
        /// Set from the value Global or pAddSammel returns; request methods only treat values above
        /// zero as success, and SetResults and clsOnline look results up by it.
        /// </summary>
        internal int AuftragsID;
        /// <summary>
        /// Set by clsOnline.Add before any request method runs; every rights check and every new
        /// order row uses it.
        /// </summary>
        internal int KontoID;
        public eZahlTyp ZahlungsTyp;
        public eSammelTyp SammelTyp;
        public string Datum;
        public string GlaeubigerID;
        public string Sequenz;
        /// <summary>
        /// Payment data filled through Daten. It is replaced after each queued payment or batch,
        /// and during WriteSammel it points at each batch item in turn.
        /// </summary>
        private AuftragsDaten mDaten = new AuftragsDaten();
        private string mEinzelKennung;
        private int mAnzahl;    // Sammel - Anzahl der Auftraege
        private double mBetrag;    // Sammel - Gesamtbetrag
        /// <summary>
        /// Next SammelEinzel row ID, advanced once per batch item so the items get consecutive IDs.
        /// </summary>
        private int mEinzelID;
        private int mReturnCode = 0;
        private string mReturnText = "";
        eStatus mStatus = eStatus.Empty;
        /// <summary>
        /// Set by the transaction fetch methods so clsOnline.Send attaches MT940 text to this
        /// order.
        /// </summary>
        internal bool IsUmsAbruf = false;
        /// <summary>
        /// Batch items waiting for WriteSammel; nothing here clears the list, so a second
        /// WriteSammel writes the same items again.
        /// </summary>
        private List<AuftragsDaten> mSammel = new List<AuftragsDaten>();
        #endregion

        public clsAuftrag()
        {
            pNeueDaten();
        }

        /// <summary>
        /// Callers fill the payment fields through this property before Zahlung; after a successful
        /// Zahlung it returns a new object.
        /// </summary>
        public AuftragsDaten Daten
        {
            get { return mDaten; }
        }

        public string MT940 { get; set; }
        public string ReturnText { get; set; }

        #region Einzelerfassung

        /// <summary>
        /// Needs the OnlineSaldo license and the BALOnline right on KontoID. A missing right
        /// records NoRights. A missing license, or an order ID of zero or less, returns false
        /// without setting an error here.
        /// </summary>
        public bool SaldoAbruf()
        {
            if (Global.IsAllowed(enFunctions.OnlineSaldo))
            {
                if (MibelixOption.Rechte.HasRight( MibelixOption.mibelixRights.BALOnline, KontoID ))
                {
                    AuftragsID = Global.AddHKSAL(KontoID);
                    if (AuftragsID > 0)
                    {
                        mStatus = eStatus.Ready;
                        mKennung = "HKSAL";
                        return true;
                    }
                }
                else
                {
                    Global.Error.SetLastError(ErrCodes.NoRights, "");
                }
            }
            return false;
        }

        /// <summary>
        /// Works like SaldoAbruf, but queues a transaction fetch for the optional date range, which
        /// is passed on unchanged. The order is marked so Send collects its MT940 text.
        /// </summary>
        public bool UmsatzAbruf(string VonDatum = "", string BisDatum = "")
        {
            if (Global.IsAllowed(enFunctions.OnlineUms))
            {
                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.BALOnline, KontoID))
                {
                    AuftragsID = Global.AddHKKAZ(KontoID, VonDatum, BisDatum);
                    if (AuftragsID > 0)
                    {
                        mStatus = eStatus.Ready;
                        mKennung = "HKKAZ";
                        IsUmsAbruf = true;
                        return true;
                    }
                }
                else
                {
                    Global.Error.SetLastError(ErrCodes.NoRights, "");
                }
            }
            return false;
        }

        /// <summary>
        /// Same checks and flags as UmsatzAbruf, but the order is created through Global.AddHKCAZ.
        /// </summary>
        public bool UmsatzAbrufCamt(string VonDatum = "", string BisDatum = "")
        {
            if (Global.IsAllowed(enFunctions.OnlineUms))
            {
                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.BALOnline, KontoID))
                {
                    AuftragsID = Global.AddHKCAZ(KontoID, VonDatum, BisDatum);
                    if (AuftragsID > 0)
                    {
                        mStatus = eStatus.Ready;
                        mKennung = "HKKAZ";
                        IsUmsAbruf = true;
                        return true;
                    }
                }
                else
                {
                    Global.Error.SetLastError(ErrCodes.NoRights, "");
                }
            }
            return false;
        }

        /// <summary>
        /// Both transfer types are checked against the Ueberweisung license and each direct debit
        /// type against its own feature. Any other type leaves f as None, and the result then
        /// depends on Global.IsAllowed for None.
        /// </summary>
        public bool Zahlung(eZahlTyp Typ)
        {
            enFunctions f = enFunctions.None;
            if (Typ == eZahlTyp.Ueberweisung)
                f = enFunctions.Ueberweisung;
            else if (Typ == eZahlTyp.TerminUeberweisung)
                f = enFunctions.Ueberweisung;
            else if (Typ == eZahlTyp.Auslandsueberweisung)
                f = enFunctions.Ausland;
            else if (Typ == eZahlTyp.BasisLastschrift)
                f = enFunctions.BasisLas;
            else if (Typ == eZahlTyp.FirmenLastschrift)
                f = enFunctions.FirmenLas;
            else if (Typ == eZahlTyp.Cor1Lastschrift)
                f = enFunctions.Cor1Las;

            if (Global.IsAllowed(f))
            {
                // Payments need both BALOffen and BALZahlung on the account; lacking either one
                // records NoRights.
                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.BALOffen, KontoID) &&
                    MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.BALZahlung, KontoID))
                {
                    AuftragsID = Global.AddZahlung(Typ, KontoID, mDaten);
                    if (AuftragsID > 0)
                    {
                        mStatus = eStatus.Ready;
                        // Replaces the payment data so the next Zahlung on this object starts from
                        // empty fields with currency EUR.
                        pNeueDaten();
                        return true;
                    }
                }
                else
                {
                    Global.Error.SetLastError(ErrCodes.NoRights, "");
                }
            }
            return false;
        }
        #endregion

        public eStatus Status
        {
            get { return mStatus; }
        }

        private void pNeueDaten()
        {
            mDaten = new AuftragsDaten();
            mDaten.Betrag.Waehrung = "EUR";
        }

        #region Sammel

        /// <summary>
        /// Beim Sammel muss pro Einzelauftrag zuerst AddEinzel aufgerufen werden
        /// danach wird der SammelAuftrag mit WriteSammel angelegt
        /// </summary>
        public void AddSammelEinzel(AuftragsDaten EinzelAuftrag)
        {
            mSammel.Add(EinzelAuftrag);
        }

        public int SammelEinzelCount { get { return mSammel.Count; } }

        /// <summary>
        /// Any SammelTyp other than Ueberweisung is checked against the direct debit batch license.
        /// The same two rights as in Zahlung are needed, and then pAddSammel writes the batch.
        /// </summary>
        public bool WriteSammel( string SammelName )
        {
            enFunctions f;
            if (SammelTyp == eSammelTyp.Ueberweisung)
                f = enFunctions.SammelUeberweisung;
            else
                f = enFunctions.SammelLastschrift;

            if (Global.IsAllowed(f))
            {
                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.BALOffen, KontoID) &&
                    MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.BALZahlung, KontoID))
                {
                    AuftragsID = pAddSammel( SammelName );
                    if (AuftragsID > 0)
                    {
                        mStatus = eStatus.Ready;
                        pNeueDaten();
                        return true;
                    }
                }
                else
                {
                    Global.Error.SetLastError(ErrCodes.NoRights, "");
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the batch header, its items and an Aufträge row. Returns the new Aufträge ID, or
        /// 0 if there are no items or on any error; an error is set as the last error and leaves
        /// none of these rows.
        /// </summary>
        private int pAddSammel( string SammelName )
        {
            try
            {
                // An empty batch returns 0 before a transaction is opened, so WriteSammel returns
                // false without a last error.
                if (mSammel.Count < 1)
                    return 0;

                Global.Db.BeginTrans();
                RecordSet rsSammel = new RecordSet();
                // New IDs are the current highest ID plus one, taken inside the transaction.
                int ID = Global.FindLastID("Sammelaufträge") + 1;

                // Reset before pGetKennung, so a SammelTyp it does not handle leaves both codes
                // empty instead of keeping those of an earlier batch.
                mKennung = "";
                mEinzelKennung = "";
                mAnzahl = 0;
                mBetrag = 0;
                pGetKennung();      // setzt die Kennungen

                // The ID = 0 filter only serves to open the table for AddNew.
                rsSammel.Open("Select * from Sammelaufträge WHERE ID = 0", Global.Db);
                rsSammel.AddNew();
                rsSammel.SetLong("ID", ID);
                rsSammel.SetLong("KontoID", KontoID);
                rsSammel.SetValue("Kennung", mKennung);
                rsSammel.SetValue("RefNr", "");

                // An empty name becomes Sammelauftrag_ plus the ID, for example Sammelauftrag_42.
                if (SammelName == "")
                    rsSammel.SetValue("Name", "Sammelauftrag_" + ID);
                else
                    rsSammel.SetValue("Name", SammelName);


                rsSammel.SetLong("Flags", 16);
                rsSammel.SetValue("GläubigerID", GlaeubigerID);
                rsSammel.SetValue("Sequenz", Sequenz);
                // Betrag starts as "0" and Anzahl is left unset here; both are filled in once the
                // items are written and summed.
                rsSammel.SetValue("Betrag", "0");
                rsSammel.SetValue("Währung", "EUR");
                rsSammel.SetValue("AusfDatum", Datum);
                rsSammel.SetValue("Datum", MibelixProcs.TodayHbci());
                rsSammel.SetValue("Zeit", MibelixProcs.NowHbci());
                rsSammel.Update();
                rsSammel.Close();

                // The new SammelID has no items yet, so this set starts empty and collects the new
                // rows.
                RecordSet rsEinzel = new RecordSet("Select * from SammelEinzel where SammelID = " +
                    Convert.ToString(ID), Global.Db);

                // mSammel[i] entspricht AuftragsDaten
                mEinzelID = Global.FindLastID("SammelEinzel") + 1;
                for (int i = 0; i < mSammel.Count; i++)
                {
                    mDaten = mSammel[i];
                    pAddEinzel(rsEinzel, ID);
                    mEinzelID++;
                }

                rsEinzel.Update();
                rsEinzel.Close();

                // Example: items of 10.00, 5.50 and 4.50 leave mBetrag at 20.00, so the header
                // gets Anzahl 3 and that total formatted by Betrag2String.
                mAnzahl = mSammel.Count;
                // Reopens the header row just written so count and total can be stored;
                // pSammelToAuftrag then reads them from this record set.
                rsSammel.Open("Select * from Sammelaufträge WHERE ID = " + ID, Global.Db);
                rsSammel.SetLong("Anzahl", mAnzahl);
                rsSammel.SetValue("Betrag", MibelixProcs.Betrag2String(mBetrag));
                rsSammel.Update();
                ID = pSammelToAuftrag(rsSammel);
                rsSammel.Close();
                // Commits only after the Aufträge row exists, so any exception before this point
                // rolls back header, items and order together.
                Global.Db.CommitTrans();

                return ID;
            }
            catch (Exception ex)
            {
                // Besides the rollback, the error is shown in a message box and recorded as
                // Unspecified with the exception text; with RaiseError set, that call throws out
                // of this catch.
                if (Global.Db != null) Global.Db.RollbackTrans();
                System.Windows.Forms.MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + ex.Message, "Import Sammel");
                Global.Error.SetLastError(ErrCodes.Unspecified, ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Appends one SammelEinzel row from the current mDaten under mEinzelID, and adds its
        /// amount, parsed by BetragWert, to mBetrag.
        /// </summary>
        private void pAddEinzel(RecordSet rs, int SammelID)
        {
            rs.AddNew();
            rs.SetLong("ID", mEinzelID);
            rs.SetLong("SammelID", SammelID);
            rs.SetValue("Konto_Empf", mDaten.GegenKonto.Nummer);
            rs.SetValue("Kennung", mEinzelKennung);
            rs.SetValue("BLZ_Empf", mDaten.GegenKonto.BLZ);
            rs.SetValue("Name", mDaten.Empfaenger.Name);
            rs.SetValue("Betrag", mDaten.Betrag.Wert);
            rs.SetValue("Währung", mDaten.Betrag.Waehrung);
            rs.SetValue("Vwz", mDaten.Verwendungszweck);
            rs.SetValue("Mandatsref", mDaten.Mandatsref);
            rs.SetValue("EndToEndID", mDaten.EndToEndID);
            mBetrag = mBetrag + MibelixProcs.BetragWert(mDaten.Betrag.Wert);
        }

        /// <summary>
        /// A transfer batch with an empty Datum gets HKCCM, one with an execution date HKCME; both
        /// use the item code HKCCS.
        /// </summary>
        private void pGetKennung()
        {
            switch (SammelTyp)
            {
                case eSammelTyp.Ueberweisung:
                    if (string.IsNullOrEmpty(Datum))
                        mKennung = "HKCCM";
                    else
                        mKennung = "HKCME";
                    mEinzelKennung = "HKCCS";

                    break;
                case eSammelTyp.BasisLast:
                    mKennung = "HKDME";
                    mEinzelKennung = "HKDSE";
                    break;
                case eSammelTyp.FirmenLast:
                    mKennung = "HKBME";
                    mEinzelKennung = "HKBSE";
                    break;
                case eSammelTyp.Cor1Last:
                    mKennung = "HKDMC";
                    mEinzelKennung = "HKDSC";
                    break;
            }
        }

        /// <summary>
        /// Creates the order row that stands for the whole batch, copying account, total, currency,
        /// execution date, name and creditor ID from the header row rs points at. Typ 0 and Status
        /// 256 are fixed, and the new ID becomes AuftragsID.
        /// </summary>
        private int pSammelToAuftrag(RecordSet rs)
        {
            int ID = Global.FindLastID("Aufträge") + 1;

            RecordSet rsAuftrag = new RecordSet("Select * from Aufträge where ID = 0", Global.Db);
            rsAuftrag.AddNew();
            rsAuftrag.SetLong("ID", ID);
            rsAuftrag.SetLong("Typ", 0);
            rsAuftrag.SetLong("Status", 256);
            rsAuftrag.SetLong("KontoID", rs.GetLong("KontoID"));
            rsAuftrag.SetValue("Betrag", MibelixProcs.FormatBetrag(rs.GetValue("Betrag")));
            rsAuftrag.SetValue("Währung", rs.GetValue("Währung"));
            rsAuftrag.SetValue("Kennung", mKennung);
            rsAuftrag.SetValue("AusfDatum", rs.GetValue("AusfDatum"));
            rsAuftrag.SetValue("Name", rs.GetValue("Name"));       // Name des Sammelaufs
            rsAuftrag.SetLong("Turnus", rs.GetLong("Anzahl"));   // Anzahl
            rsAuftrag.SetLong("SammelID", rs.GetLong("ID"));
            rsAuftrag.SetValue("GläubigerID", rs.GetValue("GläubigerID"));
            rsAuftrag.SetValue("Datum", MibelixProcs.TodayHbci());
            rsAuftrag.SetValue("Zeit", MibelixProcs.NowHbci());

            rsAuftrag.Update();
            rsAuftrag.Close();
            return ID;
        }
        #endregion

        /// <summary>
        /// Called by clsOnline.Send after sending. Status 4 becomes Success, 2 becomes Warning and
        /// 3 becomes Error; any other value leaves Status as it was, for example Ready. ReturnText
        /// gets the row's ErrText.
        /// </summary>
        internal void SetResults()
        {
            RecordSet rs = new RecordSet("select * from Aufträge where ID = " + AuftragsID, Global.Db);
            if (rs != null && !rs.EOF)
            {
                ReturnText = rs.GetValue("ErrText");
                switch (rs.GetLong("Status"))
                {
                    case 4:
                        mStatus = eStatus.Success;
                        break;
                    case 2:
                        mStatus = eStatus.Warning;
                        break;
                    case 3:
                        mStatus = eStatus.Error;
                        break;
                }
            }
            rs.Close();
        }

    }
}
