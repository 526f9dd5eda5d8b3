/*
 * Collects the orders of one sending run and sends them together. Init clears the list and opens
 * the database, and Add creates an order for an account. Send passes all queued orders in the
 * database to MibelixSend, lets each order read its result and attaches MT940 text to transaction
 * fetches. Send always closes the database, and GetStatus and MT940 answer for single order IDs
 * afterwards.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Send;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Mibelix.Banco.NetApi
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("8869ABB8-8897-4D26-AEAE-60AA72C3295A")]
    public class clsOnline : IOnlineHelper
    {
        private bool mbAskBeforeSend;
        private bool mbAskRememberPIN;
        private bool mbAutoClose;
        private bool mbSendMany;

        /// <summary>
        /// Orders added since the last Init; Send updates each of them from the database.
        /// </summary>
        private List<clsAuftrag> mCol = new List<clsAuftrag>();
        /// <summary>
        /// Null until the first Send; after that it maps order IDs to the MT940 text of that run.
        /// </summary>
        private Dictionary<int, string> MT940Results;

        /// <summary>
        /// The list only serves for result updates; the order is queued once one of its request
        /// methods has created an order row.
        /// </summary>
        public clsAuftrag Add(int KontoID)
        {
            clsAuftrag auftr = new clsAuftrag();
            auftr.KontoID = KontoID;
            mCol.Add(auftr);
            return auftr;
        }

        public bool Init()
        {
            mCol.Clear();
            mbSendMany = false;
            return Global.OpenDB();
        }

        /// <summary>
        /// Results are copied back only when HbDoSend returns true. DeleteUnsendRequests removes
        /// the remaining open orders through Global.DeleteOffenAuftr, whether or not sending
        /// succeeded.
        /// </summary>
        public bool Send(bool DeleteUnsendRequests)
        {
            bool isSend = false;

            if (HbDoSend(mbAskBeforeSend, mbAutoClose, out MT940Results))
            {
                foreach( clsAuftrag a in mCol)
                {
                    a.SetResults();
                    if (a.IsUmsAbruf)
                    {
                        if (MT940Results.ContainsKey(a.AuftragsID))
                        {
                            string sMT940 = "";
                            MT940Results.TryGetValue(a.AuftragsID, out sMT940);
                            a.MT940 = sMT940;
                        }
                    }
                }
                isSend = true;
            }

            if (DeleteUnsendRequests)
            {
                Global.DeleteOffenAuftr();
            }

            Global.CloseDB();

            return isSend;
        }

        /// <summary>
        /// Needs the NetApiAuftrVerw license; without it a message box is shown and nothing is
        /// sent. The out dictionary starts out empty, so Send finds an empty map when SendX is not
        /// reached.
        /// </summary>
        private bool HbDoSend(bool bAskIfSend, bool bAutoClose, out Dictionary<int, string> MT940Results)
        {
            MT940Results = new Dictionary<int, string>();

            try
            {
                bool bTryToSend = false;
                bool bUserAbort = false;

                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.NetApiAuftrVerw))
                {
                    MibelixSend instance = new MibelixSend();

                    if (Global.OpenDB())
                    {
                        MibelixKonten procKonten = new MibelixKonten(Global.Db);
                        bTryToSend = instance.SendX(Global.Db, procKonten, out bUserAbort, bAskIfSend, bAutoClose, out MT940Results);
                        procKonten = null;
                    }
                }
                else
                {
                    MessageBox.Show("Sende-Vorgang nicht erlaubt!", "HbDoSend");
                }
                if (bUserAbort)
                    bTryToSend = true;
                else
                {
                    Global.Error.SetLastError(ErrCodes.UserAbort);
                }

                return bTryToSend;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Abbruch des Sendevorgangs!" + Environment.NewLine +
                    "Fehler: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Needs a prior Send, since MT940Results is only assigned there; an unknown ID gives an
        /// empty string.
        /// </summary>
        public string MT940( int AuftragsID)
        {
            if (MT940Results.ContainsKey(AuftragsID))
            {
                string s;
                MT940Results.TryGetValue(AuftragsID, out s);
                return s;
            }
            else
                return "";
        }

        /// <summary>
        /// Maps the order's status from the Aufträge table the same way as clsAuftrag.SetResults
        /// and returns the eStatus number. Unknown IDs and other status values give Empty. Opens
        /// and closes the database itself.
        /// </summary>
        public int GetStatus(int AuftragsID)
        {
            eStatus retVal = eStatus.Empty;
            Global.OpenDB();
            RecordSet rs = new RecordSet("select * from Aufträge where ID = " + AuftragsID, Global.Db);
            if (rs != null && !rs.EOF)
            {
                switch (rs.GetLong("Status"))
                {
                    case 4:
                        retVal = eStatus.Success;
                        break;
                    case 2:
                        retVal = eStatus.Warning;
                        break;
                    case 3:
                        retVal = eStatus.Error;
                        break;
                }
            }
            rs.Close();
            Global.CloseDB();
            return (int)retVal;
        }
    }
}
