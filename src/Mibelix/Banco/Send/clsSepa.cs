/*
 * Splits a tab-separated mandate string into the mandate reference, signature date and sequence
 * type on the order data; missing trailing fields leave those properties unchanged.
 */
using System;
using Mibelix.Banco.Procs;
using EvviDex;
using RenneDor;


namespace Mibelix.Banco.Send
{
    static class clsSepa
    {
        public static void SEPASetzeMandatsDaten(clsAuftragsDaten Daten, string MandatsDaten)
        {
            string[] sArr = MandatsDaten.Split('\t');
            Daten.MandatsRef = sArr[0];
            if (sArr.Length > 1) Daten.DtOfSgntr = sArr[1];
            if (sArr.Length > 2) Daten.SequenceTyp = sArr[2];
        }
    }
}
