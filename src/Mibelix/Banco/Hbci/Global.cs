/*
 * Keeps shared state in static members of Global: message buffers, dialog and reference IDs, TAN
 * flags and one MibelixBPD. It also provides string helpers and helpers for per-user text files.
 * Those files live in mAppPath and are named blz plus ".sid" or ".kid". Each holds lines of a user
 * ID padded to 30 characters, a colon and a value; the Get methods read a value and the Set
 * methods append or rewrite its line. GVListe collects segment identifiers with their versions
 * through GVErlaubt, whose Text comes from HbciSegmente.GetSegmentText. Log gathers text in memory
 * and can mirror it to a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mibelix.Banco.Hbci;
using Mibelix;
//Für Sepa
using System.Xml.Serialization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mibelix.Banco.Hbci
{
    public static class Global
    {
        private static string pathLogFile = "";

        public static bool IsSyncMode = true;

        public static string m_AufsetzpunktID { get; set; }
        public static byte[] m_SignedMessage { get; set; }
        public static byte[] m_CryptedMessage { get; set; }
        public static byte[] byteArrayToSend { get; set; }

        public static string m_Referenz { get; set; }
        public static bool m_weitereInformationen = false;


        //Pin Tan
        public static string WeitereTanfolgt { get; set; }
        public static bool TanAbfrage = false;
        public static string m_ChallengeHdd { get; set; }
        public static string Tan { get; set; }
        public static int m_TanProzess = 0;
        public static byte[] m_hashTan { get; set; }

        public static MibelixVerfahren m_Verfahren { get; set; }
        public static bool m_update_bpds = false;
        public static int m_last_segment_pos = 0;
        
        /// <summary>
        /// Starts as "0" and, being static, is shared by every caller; nothing in Global resets it.
        /// </summary>
        public static string DialogID = "0";

        public static bool IsSyncFailed = false;
        public static string mAppPath = "";

        //Unterstützte TanVerfahren
        public static List<string> m_ListUnterstuetzteTanVerfahren = new List<string>();
        public static List<bool> m_ListTanMediumBezeichnung = new List<bool>();

        public static string m_EntwertetePIN {get; set; }

        /// <summary>
        /// Created once at type initialisation, so anything that fills or replaces it affects every
        /// user of Global.
        /// </summary>
        public static MibelixBPD bpd = new MibelixBPD();

        /// <param name="array">values to concat</param>
        public static string ConvertStringArrayToStringJoin(String[] array)
        {
            // Null entries become empty fields and a null array throws ArgumentNullException. For
            // example, {"a", "", "c"} gives "a::c".
            string DataReturn = String.Join(":", array);

            return DataReturn;

        }

        /// <summary>
        /// Marks rather than deletes. Before the first occurrence of HIKAZ, HISAL and DIBUM it
        /// inserts a 20-character begin marker. Before the next HNHBS after that point it inserts
        /// an end marker. Later occurrences stay unmarked, and an identifier with no HNHBS after it
        /// gets only the begin marker.
        /// </summary>
        public static string RemoveUms(string s)
        {
            string sRet = "";
            sRet = s;

            try
            {
                int Pos = sRet.IndexOf("HIKAZ");
                if (Pos != -1)
                {
                    
                    sRet = sRet.Insert(Pos, "------BeginUms------");
                    
                    // Searching from Pos still finds the HNHBS after the identifier, because the
                    // begin marker inserted at Pos contains no HNHBS.
                    int EndPos = sRet.IndexOf("HNHBS", Pos);
                    if (EndPos != -1)
                    {
                        sRet = sRet.Insert(EndPos, "------EndUms------");
                    }
                }

                // This search runs on the already marked string. If HIKAZ and HISAL come before
                // the same HNHBS, a second end marker is placed right before it, after the first.
                Pos = sRet.IndexOf("HISAL");
                if (Pos != -1)
                {
    
                    sRet = sRet.Insert(Pos, "------BeginUms------");

                    int EndPos = sRet.IndexOf("HNHBS", Pos);
                    if (EndPos != -1)
                    {
                        sRet = sRet.Insert(EndPos, "------EndUms------");
                    }

                }


                Pos = sRet.IndexOf("DIBUM");
                if (Pos != -1)
                {
                  
                    sRet = sRet.Insert(Pos, "------BeginUms------");

                    int EndPos = sRet.IndexOf("HNHBS", Pos);
                    if (EndPos != -1)
                    {
                        sRet = sRet.Insert(EndPos, "------EndUms------");
                    }
                }

            }
            catch (Exception)
            {
                
            }

            // A null input makes IndexOf throw; the empty catch swallows that and null is
            // returned.
            return sRet;
        }


        /// <summary>
        /// Returns the text after the first ':' on the first line of the .kid file that contains
        /// benutzerkennung anywhere. A shorter ID therefore also matches a line holding a longer ID
        /// that contains it. A missing file, no match or an empty value all give "0".
        /// </summary>
        public static string GetKSID(string blz, string benutzerkennung)
        {
            string ret = "";

            string file = Path.Combine(mAppPath, blz + ".kid");
            if (File.Exists(file))
            {
                using (StreamReader sr = new StreamReader(file, System.Text.Encoding.Default))
                {
                    string line;
                    // Read and display lines from the file until the end of 
                    // the file is reached.
                    bool bFound = false;
                    // bFound is tested only after the next ReadLine, so one more line is read
                    // after a match before the loop stops. ret keeps the first match.
                    while ((line = sr.ReadLine()) != null && !bFound)
                    {
                        if (line.Contains(benutzerkennung))
                        {
                            bFound = true;
                            // A line without ':' gives IndexOf -1, which becomes 0, so the whole
                            // line is returned. For example, "user01" padded to 30 characters
                            // followed by ":7" gives startPos 31 and returns "7".
                            int startPos = line.IndexOf(":");
                            startPos += 1;
                            ret = line.Substring(startPos, line.Length - startPos);


                        }
                    }
                    sr.Close();
                }
            }

            if (string.IsNullOrEmpty(ret))
            {
                ret = "0";
            }
            return ret;
        }

        /// <summary>
        /// Puts '?' before each of @ + : ' and ?, leaving other characters alone; "a:b?" becomes
        /// "a?:b??". Null or empty input gives an empty string.
        /// </summary>
        public static string EntwerteString(string pin)
        {
            //[@+:'?]
            string retVal = "";
            string pattern = @"[@+:'?]";
            if (!string.IsNullOrEmpty(pin))
            {
                foreach (char b in pin)
                {
                    Regex reg = new Regex(pattern);

                    if (reg.Match(b.ToString()).Success)
                    {
                        retVal = retVal + "?" + b.ToString();
                    }
                    else
                    {
                        retVal = retVal + b.ToString();
                    }
                }
            }
            return retVal;
        }


        /// <summary>
        /// Same lookup as GetKSID, on the .sid file. A missing file or no match returns an empty
        /// string instead of "0".
        /// </summary>
        public static string GetSID(string blz, string benutzerkennung)
        {
            string ret = "";

            string file = Path.Combine(mAppPath,blz + ".sid");
            if (File.Exists(file))
            {
                using (StreamReader sr = new StreamReader(file, System.Text.Encoding.Default))
                {
                    string line;
                    // Read and display lines from the file until the end of 
                    // the file is reached.
                    bool bFound = false;
                    while ((line = sr.ReadLine()) != null && !bFound)
                    {
                        if (line.Contains(benutzerkennung))
                        {
                            bFound = true;
                            int startPos = line.IndexOf(":");
                            startPos += 1;
                            ret = line.Substring(startPos, line.Length - startPos);


                        }
                    }
                    sr.Close();
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Rewrites the value on the user's line in the .sid file, or adds a new line. The value
        /// from GetSID is overwritten by the loop whenever a matching line exists, and it is only
        /// used in that case.
        /// </summary>
        public static void SetSID(string blz, string benutzerkennung, string signaturId)
        {
            string SIDservice = Global.GetSID(blz, benutzerkennung);

            string path = Path.Combine(mAppPath,blz + ".sid");
            string line = "";
            string line2 = "";
            string newLine = "";
            if (File.Exists(path))
            {
                using (StreamReader sr = new StreamReader(path, System.Text.Encoding.Default))
                {
                    // Read and displaey lines from the file until the end of 
                    // the file is reached.
                    bool bFound = false;
                    // Unlike the Get methods, this loop does not stop at a match. With several
                    // matching lines, the last one supplies line2 and the old value.
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.Contains(benutzerkennung))
                        {
                            bFound = true;
                            int startPos = line.IndexOf(":");
                            startPos += 1;
                            SIDservice = line.Substring(startPos, line.Length - startPos);

                            line2 = line;
                        }
                    }

                    // The reader is closed here so the append below can open the same file for
                    // writing. Otherwise the using block would keep it open until its end.
                    sr.Close();

                    if (!bFound)
                    {
                        string lineToWrite = benutzerkennung.PadRight(30) + ":" + signaturId;
                        using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.Default))
                        {
                            sw.WriteLine(lineToWrite);

                            sw.Close();
                        }
                    }
                }

                if (!string.IsNullOrEmpty(line2))
                {
                    newLine = line2;
                    // Only ':' plus the old value is swapped. For example, a line ending ":5" with
                    // signaturId "6" ends ":6".
                    newLine = newLine.Replace(":" + SIDservice, ":" + signaturId);

                    // The whole file is read back, every occurrence of the old line text is
                    // replaced, and the result is written over the file.
                    File.WriteAllText(path, File.ReadAllText(path).Replace(line2, newLine));
                }
            }
            else
            {

                // A missing file is created by the appending StreamWriter, holding only this line.
                string lineToWrite = benutzerkennung.PadRight(30) + ":" + signaturId;
                using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.Default))
                {
                    sw.WriteLine(lineToWrite);

                    sw.Close();
                }

            }
        }



        /// <summary>
        /// Same read, append or rewrite steps as SetSID, applied to the .kid file and ksid.
        /// </summary>
        public static void SetKSID(string blz, string benutzerkennung, string ksid)
        {
            string oldKsid = Global.GetKSID(blz, benutzerkennung);

            string path = Path.Combine(mAppPath, blz + ".kid");
            string line = "";
            string line2 = "";
            string newLine = "";
            if (File.Exists(path))
            {
                using (StreamReader sr = new StreamReader(path, System.Text.Encoding.Default))
                {
                    // Read and displaey lines from the file until the end of 
                    // the file is reached.
                    bool bFound = false;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.Contains(benutzerkennung))
                        {
                            bFound = true;
                            int startPos = line.IndexOf(":");
                            startPos += 1;
                            oldKsid = line.Substring(startPos, line.Length - startPos);

                            line2 = line;
                        }
                    }

                    sr.Close();

                    if (!bFound)
                    {
                        string lineToWrite = benutzerkennung.PadRight(30) + ":" + ksid;
                        using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.Default))
                        {
                            sw.WriteLine(lineToWrite);

                            sw.Close();
                        }
                    }
                }

                if (!string.IsNullOrEmpty(line2))
                {
                    newLine = line2;
                    newLine = newLine.Replace(":" + oldKsid, ":" + ksid);

                    File.WriteAllText(path, File.ReadAllText(path).Replace(line2, newLine));
                }
            }
            else
            {

                string lineToWrite = benutzerkennung.PadRight(30) + ":" + ksid;
                using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.Default))
                {
                    sw.WriteLine(lineToWrite);

                    sw.Close();
                }

            }
        }

    }



    /// <summary>
    /// Add keeps one GVErlaubt per identifier and merges a repeated identifier into that entry's
    /// versions. GVs hands out the live list, so entries added through it skip that merge.
    /// </summary>
    public class GVListe
    {

        private List<GVErlaubt> m_GVs = new List<GVErlaubt>();
        public List<GVErlaubt> GVs
        {
            get { return m_GVs; }
        }

        public void Add(string kennung, int Version)
        {
            // Ist das Element bereits enthalten?
            bool found = false;
            foreach (GVErlaubt v in m_GVs)
            {
                if (v.Kennung == kennung)
                {
                    v.AddVersion(Version);
                    found = true;
                }
            }
            if (!found)
            {
                GVErlaubt gv = new GVErlaubt(kennung, Version);
                m_GVs.Add(gv);
            }
        }

        public int Count()
        {
            return m_GVs.Count;
        }

        /// <summary>
        /// True as soon as the identifier is listed, whatever its versions. The comparison is exact
        /// and case-sensitive.
        /// </summary>
        public bool IsAllowed(string Kennung)
        {
            try
            {
                foreach (GVErlaubt actGV in m_GVs)
                {
                    if (actGV.Kennung == Kennung)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the highest version of the first matching entry, or 0 when the identifier is
        /// absent. An absent identifier and one listed only with version 0 therefore give the same
        /// result.
        /// </summary>
        public int MaxVersion(string kennung)
        {
            foreach (GVErlaubt actGV in m_GVs)
            {
                if (actGV.Kennung == kennung)
                {
                    return actGV.MaxVersion();
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Versions of one identifier, stored without duplicates.
    /// </summary>
    public class GVErlaubt
    {
        private List<int> m_Versionen = new List<int>();

        public GVErlaubt(string kennung, int Version)
        {
            Kennung = kennung;
            m_Versionen.Add(Version);
        }

        public string Kennung { get; set; }

        /// <summary>
        /// Adding a version already present does nothing, so adding 3, 5, 3 keeps {3, 5}.
        /// </summary>
        public void AddVersion(int version)
        {
            if (!SupportsVersion(version))
            {
                m_Versionen.Add(version);
            }
        }

        public bool SupportsVersion(int version)
        {
            foreach (int v in m_Versionen)
            {
                if (v == version)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Starts at 0, so {3, 5, 4} gives 5 while a list of only negative versions gives 0.
        /// </summary>
        public int MaxVersion()
        {
            int ret = 0;
            foreach (int v in m_Versionen)
            {
                if (v > ret)
                    ret = v;
            }
            return ret;
        }

        /// <summary>
        /// An identifier without a case in GetSegmentText shows as "Auftrag: " followed by the
        /// identifier.
        /// </summary>
        public string Text
        {
            get
            {
                return HbciSegmente.GetSegmentText(this.Kennung);
            }
        }
    }
    /// <summary>
    /// Every public method ends in Append. Clear empties only the in-memory buffer; text already
    /// written to ProtokollPath stays in the file.
    /// </summary>
    public static class Log
    {
        private static StringBuilder mLog = new StringBuilder();
        public static string ProtokollPath;

        /// <summary>
        /// The buffer is appended before the file, so a failing file write still leaves the text in
        /// memory; the exception is swallowed.
        /// </summary>
        private static void Append(string text)
        {
            try
            {
                mLog.Append(text + System.Environment.NewLine);
                if (!string.IsNullOrEmpty(ProtokollPath))
                {
                    System.IO.File.AppendAllText(ProtokollPath, text + System.Environment.NewLine);
                }
            }
            catch (Exception)
            {
                
            }
        }
        
        public static void Add(string text)
        {
            // The extra NewLine plus the one Append adds leaves an empty line after each entry.
            // DateTime.Now.ToString() uses the current culture's format.
            Append(DateTime.Now.ToString() + ": " + text + System.Environment.NewLine);
        }

        public static void AddSendDoConnect(string typ, string header, string message)
        {
            Append("_____ " + DateTime.Now.ToString() + " " + typ + " " + header + "_______");
            Append(message);
            AddNewLine();
        }
        
        public static void AddNewLine()
        {
            // Passing NewLine through Append yields two line breaks, that is, one empty line in
            // the output.
            Append(System.Environment.NewLine);
        }

        public static void AddValue(string message, string Value)
        {
            // The label is padded to 20 characters so values line up; "Dialog" gets 14 trailing
            // spaces. Longer labels are not cut.
            Append(message.PadRight(20) + Value);
        }

        public static void Clear()
        {
            mLog.Clear();
        }

        public static void Error(string message)
        {
            Append("_____ " + DateTime.Now.ToString() + " ERROR _______");
            Append(message);
            AddNewLine();
        }

        public static string GetLog()
        {
            // Adds one more line break to the returned text without changing the buffer.
            return mLog.ToString() + System.Environment.NewLine;
        }

        public static void Separator()
        {
            Append("____________________________________________");
        }

        public static void Read(string header, string message)
        {
            Append("_____ " + DateTime.Now.ToString() + " EMPFANGEN " + header + "_______");
            Append(message);
            AddNewLine();
            AddNewLine();
        }

        public static void Send(string typ, string header, string message)
        {
            // Send differs from Read only in taking the type label as a parameter; both follow the
            // message with two AddNewLine calls.
            Append("_____ " + DateTime.Now.ToString() + " " + typ + " " + header + "_______");
            Append(message);
            AddNewLine();
            AddNewLine();
        }

        public static void Decrypted(string header,string message)
        {
            AddNewLine();
            Append("_____ " + DateTime.Now.ToString() + " UNVERSCHLUESSELT" + header + "_______");
            Append(message);
            AddNewLine();
            AddNewLine();
        }

        public static void ValueNachricht(string message, string Value)
        {
            // PadLeft right-aligns the label in 7 characters; "ID" gets 5 leading spaces.
            Append(message.PadLeft(7) + Value);
        }

    }

    /// <summary>
    /// Plain property holder. Every field is a string except BtchBookg, and nothing here checks or
    /// formats the values.
    /// </summary>
    public class SepaXmlData
    {
        public string MsgId { get; set; }
        public string CreDtTm { get; set; }
        public string NbOfTxs { get; set; }
        public string CtrlSum { get; set; }
        public string Nm1 { get; set; }
        public string PmtInfId { get; set; }
        public string PmtMtd { get; set; }
        public bool BtchBookg { get; set; }
        public string Cd { get; set; }
 
        public string ReqdExctnDt { get; set; }
        public string IBAN1 { get; set; }
        public string BICAbsender { get; set; }
        public string BICEmpf { get; set; }
        public string ChrgBr { get; set; }
        public string EndToEndId { get; set; }
        public string CCy { get; set; }
        
        public string Nm2 { get; set; }
        public string Nm3 { get; set; }
        public string IBAN2 { get; set; }

        public string Ustrd { get; set; }
    }
}
