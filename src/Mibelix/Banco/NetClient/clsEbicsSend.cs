/*
 * Sends the EBICS orders HVE, HVS, HVU and HVZ for one contact and security medium and evaluates
 * the bank's replies. Each send method builds its order, sends it over a Win32 transport and
 * passes it to ShowResults to log and display return codes. A non-null OrderData counts as
 * success, and exceptions are logged and turned into false or null. HVU and HVZ also parse the
 * response into order details: SendHVU opens frmBestandOrder itself, and GetAndShowVEU does the
 * same on top of SendHVZ.
 */
using System;
using Subsembly.EBICS;

namespace Mibelix.Banco.NetClient
{
    static class clsEbicsSend
    {
        public static bool SendHVE(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium, EbicsOrderDetails details)
        {
            try
            {
                EbicsOrderHVE aHVE = new EbicsOrderHVE();
                EbicsHVPickOrderParams hvParams = new EbicsHVPickOrderParams("HVEOrderParams");
                hvParams.OrderID = details.OrderID;
                hvParams.OrderType = details.OrderType;

                EbicsErrorClass error = EbicsErrorClass.None;
                // The order takes its parameters from details. Success is judged further down by
                // OrderData, not by the error value that Send returns.
                aHVE.SetOrderParams(contact, details);
                EbicsTransportWin32 transport = new EbicsTransportWin32();
                error = contact.Send(aHVE, secMedium, transport);

                // ShowResults runs before the success check, so the bank's return codes are shown
                // even when no order data came back.
                ShowResults(aHVE);
                if (aHVE.OrderData != null)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aHVE.OrderData.ToString());
                    return (true);
                }
                else
                    return(false);
            }
            catch (Exception ex)
            {
                Log.Add("Fehler: " + ex.ToString());
                return (false);
            }
        }
        /// <summary>
        /// Same flow as SendHVE, only with an HVS order; returns true only when order data was
        /// received.
        /// </summary>
        public static bool SendHVS(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium, EbicsOrderDetails details)
        {
            try
            {
                EbicsOrderHVS aHVS = new EbicsOrderHVS();
                EbicsHVPickOrderParams hvParams = new EbicsHVPickOrderParams("HVSOrderParams");
                hvParams.OrderID = details.OrderID;
                hvParams.OrderType = details.OrderType;

                EbicsErrorClass error = EbicsErrorClass.None;
                aHVS.SetOrderParams(contact, details);
                EbicsTransportWin32 transport = new EbicsTransportWin32();
                error = contact.Send(aHVS, secMedium, transport);

                ShowResults(aHVS);
                if (aHVS.OrderData != null)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aHVS.OrderData.ToString());
                    return(true);
                }
                else
                    return(false);
            }
            catch (Exception ex)
            {
                Log.Add("Fehler: " + ex.ToString());
                return(false);
            }
        }
        /// <summary>
        /// Unlike HVE and HVS, this order is sent without order details or SetOrderParams.
        /// </summary>
        public static bool SendHVU(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            try
            {
                EbicsOrderHVU aHVU = new EbicsOrderHVU();
                EbicsErrorClass error = EbicsErrorClass.None;
                EbicsTransportWin32 transport = new EbicsTransportWin32();
                error = contact.Send(aHVU, secMedium, transport);

                ShowResults(aHVU);
                if(aHVU.OrderData != null)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aHVU.OrderData.ToString());
                    // Parses the received data for the contact's protocol version;
                    // ResponseOrderDetails is read only after this call.
                    aHVU.ProcessResponseOrderData(contact.Version);
                    EbicsOrderDetails[] details = aHVU.ResponseOrderDetails;
                    foreach (EbicsOrderDetails d in details)
                    {
                        Log.Add(d.ToString());
                    }
                    // An empty detail list still returns true, just without opening the dialog.
                    if(details.Length > 0)
                    {   // Anzeige öffnen
                        // ShowDialog blocks until the window is closed, so SendHVU returns only
                        // afterwards.
                        frmBestandOrder bestand = new frmBestandOrder(BankID, contact, secMedium, details);
                        bestand.ShowDialog();
                    }
                    return(true);
                }
                else
                    return(false);
            }
            catch(Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                return (false);
            }
        }
        /// <summary>
        /// Returns the parsed details on success. It returns null both when no data arrived and on
        /// an exception, so callers cannot tell those two cases apart.
        /// </summary>
        public static EbicsOrderDetails[] SendHVZ(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            try
            {
                EbicsOrderHVZ aHVZ = new EbicsOrderHVZ();
                EbicsErrorClass error = EbicsErrorClass.None;
                EbicsTransportWin32 transport = new EbicsTransportWin32();
                error = contact.Send(aHVZ, secMedium, transport);

                ShowResults(aHVZ);
                if(aHVZ.OrderData != null)
                {
                    Log.Add("erfolgreich");
                    Log.AddEbics("Empfangen", aHVZ.OrderData.ToString());
                    aHVZ.ProcessResponseOrderData(contact.Version);
                    EbicsOrderDetails[] details = aHVZ.ResponseOrderDetails;
                    foreach (EbicsOrderDetails d in details)
                    {
                        Log.Add(d.ToString());
                    }
                    return(details);
                }
                else
                    return(null);
            }
            catch (Exception ex)
            {
                Log.Add("FEHLER: " + ex.ToString());
                return(null);
            }
        }
        public static void GetAndShowVEU(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            EbicsOrderDetails[] details = SendHVZ(BankID, contact, secMedium);
            // Both null (failure) and an empty array skip the dialog.
            if (details != null && details.Length > 0)
            {   // Anzeige öffnen
                frmBestandOrder bestand = new frmBestandOrder(BankID, contact, secMedium, details);
                bestand.ShowDialog();
            }
        }
        /// <summary>
        /// Builds one message from the technical and business return codes, logs each part, and
        /// shows the message only if it is non-empty.
        /// </summary>
        public static void ShowResults(EbicsOrder aOrder)
        {
            string retMsg = "";
            Log.Add("  EbicsShowResult: Start");
            // The technical code is reported only when it differs from 000000 or no business code
            // exists. For example, 000000 together with a business code shows just the business
            // code, while 000000 alone is still shown.
            if(aOrder.TechnicalReturnCode != null)
            {
                // Bug in Subsembly-Library Version 3.1.3: TechnicalReturnCode wird immer zurückgegeben,      5.0-21
                // auch wenn nichts zurückgegeben wurde.
                // Fehlercode auf "000000" prüfen und BusinessReturnCode wird positiv erkannt
                if(aOrder.TechnicalReturnCode.ReturnCode != "000000" || aOrder.BusinessReturnCode == null)
                {
                    Log.Add(aOrder.TechnicalReturnCode.ToString());
                    retMsg = aOrder.TechnicalReturnCode.ToString();
                }
            }
            if(aOrder.BusinessReturnCode != null)
            {
                Log.Add(aOrder.BusinessReturnCode.ToString());
                // Adds a line break only when both codes are present.
                if(retMsg.Length > 0)
                {
                    retMsg += "\r\n";
                }
                retMsg += aOrder.BusinessReturnCode.ToString();
            }
            if(retMsg.Length > 0)
            {   // Es wurde eine Antwort zurückgeliefert
                System.Windows.Forms.MessageBox.Show("Rückmeldung des Instituts:\r\n" + retMsg, "EBICS-Rückmeldung");
            }
            // The trace text is logged after the message box is dismissed, because MessageBox.Show
            // is modal.
            if(Global.ExtendedLog)
            {
                Log.Add("-------Trace Order--------");
                Log.Add(aOrder.TransactionTraceText);
            }
        }
    }
}
