/*
 * Stores HBCI identifiers per bank code and user in two places: text files in Globals.PathAppData
 * and an XML document. The text files are KID_<blz>.kid for customer system IDs and SID_<blz>.sid
 * for signature IDs. Each line is the user padded to 30 characters, a colon, and the value. The
 * text getters scan for a matching user line; the text setters either append a line or rewrite the
 * matched line in place. The XML side works on the shared m_config tree (HbciConfig/Banken/Bank),
 * which GetBankNode reloads from disk on every lookup; missing Bank, Benutzer, KSID and SigID
 * nodes are created on demand and saved at once. SetXmlPath must run before Load, Save or any _xml
 * method, because ConfigFileName builds the path from _pathNeu.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Mibelix.Banco.Hbci
{
    public static class HbciConfigFile
    {
        /// <summary>
        /// Expected root name; CheckValidXML discards a loaded tree whose root has any other name
        /// and writes a fresh one in its place.
        /// </summary>
        private const string ROOT_NODE = "HbciConfig";
        /// <summary>
        /// Replaced by every GetBankNode call, so a node fetched earlier only reaches disk through
        /// Save if no later lookup has reloaded the tree in between.
        /// </summary>
        private static XElement m_config = null;

        private const string KID_ENDING = ".kid";
        private const string KID_START = "KID_";

        /// <summary>
        /// Returns "0" for a null or empty user, a missing file, no matching line or an empty
        /// value, so the result is never empty. For example, the line "user1" padded + ":ABC" read
        /// for user "user1" yields "ABC", with nothing trimmed after the colon.
        /// </summary>
        public static string GetKundensystemID( string blz, string benutzerkennung)
        {
            string ksid = "";
            string kidFileName = Path.Combine(Globals.PathAppData, KID_START + blz+ KID_ENDING);
            if (string.IsNullOrEmpty(benutzerkennung)) return "0";

            if (File.Exists(kidFileName))
            {
                using (StreamReader sr = new StreamReader(kidFileName, System.Text.Encoding.Default))
                {
                    string line;
                    bool kidFound = false;
                    while ((line = sr.ReadLine()) != null && (!kidFound))
                    {
                        // Matching compares the user column before the first colon; the first
                        // matching line wins.
                        if (line.Split(':')[0].Trim() == benutzerkennung)
                        {
                            kidFound = true;
                            // IndexOf takes the first colon, so a value that itself contains
                            // colons is kept whole.
                            int index = line.IndexOf(":");
                            index++;
                            ksid = line.Substring(index, line.Length - index);
                        }
                    }
                    sr.Close();
                }
            }
            else
            {
                // A missing file is only logged; the ID then falls back to "0" below.
                Log.Add("Datei mit KundensystemID nicht gefunden:" + kidFileName);

            }
            if (string.IsNullOrEmpty(ksid))
            {
                //erstmal KSID auf 0 setzen
                ksid = "0";
            }
            return ksid;
        }

        private const string SID_ENDING = ".sid";
        private const string SID_START = "SID_";

        /// <summary>
        /// Same lookup as GetKundensystemID but against the .sid file, with no user check and no
        /// default: a missing file or user yields an empty string.
        /// </summary>
        public static string GetSignaturID( string blz, string benutzerkennung)
        {
            string sid = "";

            string kidFileName = Path.Combine(Globals.PathAppData, SID_START + blz + SID_ENDING);
            if (File.Exists(kidFileName))
            {
                using (StreamReader sr = new StreamReader(kidFileName, System.Text.Encoding.Default))
                {
                    string line;
                    bool kidFound = false;
                    while ((line = sr.ReadLine()) != null && (!kidFound))
                    {
                        if (line.Split(':')[0].Trim() == benutzerkennung)
                        {
                            kidFound = true;
                            int index = line.IndexOf(":");
                            index++;
                            sid = line.Substring(index, line.Length - index);
                        }
                    }
                    sr.Close();
                }
            }
            return sid;
        }
        /// <summary>
        /// Appends a padded "user:id" line when the file or the user's line is missing. Otherwise
        /// it edits the matched line by swapping ":" + old value for ":" + new value, then replaces
        /// that line's text in the whole file.
        /// </summary>
        public static void SetSignaturID( string blz, string benutzerkennung, string signaturId)
        {
            string sidOld = GetSignaturID(blz, benutzerkennung);

            string kidFileName = Path.Combine(Globals.PathAppData, SID_START + blz + SID_ENDING);

            string origKID = "";
            string newKID = "";

            if (File.Exists(kidFileName))
            {
                using (StreamReader sr = new StreamReader(kidFileName, System.Text.Encoding.Default))
                {
                    string origKIDLine;
                    bool kidFound = false;

                    // Unlike the getter, this loop reads to the end, so origKID and sidOld come
                    // from the last matching line.
                    while ((origKIDLine = sr.ReadLine()) != null)
                    {
                        if (origKIDLine.Split(':')[0].Trim() == benutzerkennung)
                        {
                            kidFound = true;
                            int index = origKIDLine.IndexOf(":");
                            index++;
                            sidOld = origKIDLine.Substring(index, origKIDLine.Length - index);
                            origKID = origKIDLine;
                        }
                    }
                    // Closing the reader here releases the file before the append-mode
                    // StreamWriter below opens it again.
                    sr.Close();
                    if (!kidFound)
                    {
                        string line = benutzerkennung.PadRight(30) + ":" + signaturId;
                        using (StreamWriter w = new StreamWriter(kidFileName, true, System.Text.Encoding.Default))
                        {
                            w.WriteLine(line);
                            w.Close();
                        }
                    }

                }
                // Runs after the reader's using block has ended, so ReadAllText and WriteAllText
                // can reopen the file; origKID is set only when a match was found.
                if (!string.IsNullOrEmpty(origKID))
                {
                    newKID = origKID;

                    // Example: a line for "user1" ending ":5", with sidOld "5" and signaturId "6",
                    // becomes the same padded line ending ":6".
                    newKID = newKID.Replace(":" + sidOld, ":" + signaturId);

                    string fullText = File.ReadAllText(kidFileName);
                    // string.Replace swaps every occurrence of the original line's text anywhere
                    // in the file, not just the matched line.
                    fullText = fullText.Replace(origKID, newKID);
                    File.WriteAllText(kidFileName, fullText);
                }
            }
            else
            {
                // No file yet: the append-mode StreamWriter creates it, with this as its first
                // line.
                string line = benutzerkennung.PadRight(30) + ":" + signaturId;
                using (StreamWriter w = new StreamWriter(kidFileName, true, System.Text.Encoding.Default))
                {
                    w.WriteLine(line);
                    w.Close();
                }
            }
        }

        /// <summary>
        /// Same append-or-rewrite flow as SetSignaturID, applied to the .kid file with the same
        /// 30-character padding, so GetKundensystemID can read the value back.
        /// </summary>
        public static void SetKundensystemID( string blz, string benutzerkennung, string ksid)
        {
            string kidOld = GetKundensystemID(blz, benutzerkennung);

            string kidFileName = Path.Combine(Globals.PathAppData, KID_START + blz + KID_ENDING); 

            string origKID = "";
            string newKID = "";

            if (File.Exists(kidFileName))
            {
                using (StreamReader sr = new StreamReader(kidFileName, System.Text.Encoding.Default))
                {
                    string origKIDLine;
                    bool kidFound = false;

                    while ((origKIDLine = sr.ReadLine()) != null)
                    {
                        if (origKIDLine.Split(':')[0].Trim() == benutzerkennung)
                        {
                            kidFound = true;
                            int index = origKIDLine.IndexOf(":");
                            index++;
                            kidOld = origKIDLine.Substring(index, origKIDLine.Length - index);
                            origKID = origKIDLine;
                        }
                    }
                    sr.Close();
                    if (!kidFound)
                    {
                        string line = benutzerkennung.PadRight(30) + ":" + ksid;
                        using (StreamWriter w = new StreamWriter(kidFileName, true, System.Text.Encoding.Default))
                        {
                            w.WriteLine(line);
                            w.Close();
                        }
                    }

                }
                if (!string.IsNullOrEmpty(origKID))
                {
                    newKID = origKID;

                    // Example: a line ending ":0" with kidOld "0" and ksid "4711" ends in ":4711"
                    // after the swap.
                    newKID = newKID.Replace(":" + kidOld, ":" + ksid);

                    string fullText = File.ReadAllText(kidFileName);
                    fullText = fullText.Replace(origKID, newKID);
                    File.WriteAllText(kidFileName, fullText);
                }
            }
            else
            {
                string line = benutzerkennung.PadRight(30)+":"+ksid;
                using (StreamWriter w = new StreamWriter(kidFileName, true, System.Text.Encoding.Default))
                {
                    w.WriteLine(line);
                    w.Close();
                }

            }
        }

        /// <summary>
        /// Any failure replaces m_config with an empty HbciConfig/Banken tree and saves it over the
        /// configured path. That covers a missing file, an unreadable file or text that is not XML,
        /// even though the log message names only the not-found case.
        /// </summary>
        public static void Load()
        {
            try
            {
                m_config = XElement.Load(ConfigFileName());
                CheckValidXML();
            }
            catch (Exception )
            {
                MakeXML();
                Log.Error("Die HBCI-Config File wurde nicht gefunden.");
            }
        }

        /// <summary>
        /// Write errors, including a null m_config, are logged and swallowed, so callers cannot
        /// tell whether the file was written.
        /// </summary>
        public static void Save()
        {
            try
            {
                m_config.Save(ConfigFileName());
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        /**********************************************
        * KSID
        * *********************************************/

        private static XElement GetKSIDNode(string BLZ, string Benutzer)
        {
            // Returns the bank's KSID child whose Kennung attribute equals the user, the last such
            // child winning. If none matches, it adds a new KSID node holding the last non-empty
            // KSID that has no attributes, so an ID stored without a user carries over. With no
            // KSID children at all, an empty one is added; any exception is logged and gives null.
            try
            {
                XElement bank = GetBankNode(BLZ);
                var ksids = bank.Elements().Where((n) => n.Name == "KSID").ToList();

                if (ksids.Count() == 0)
                {
                    return AddNode(bank, "KSID", "");
                }
                XElement node = null;
                // Set only when a Kennung match is found; while false, the code after the loop
                // adds a new node.
                bool ksidOenneAttr = false;
                string lastKSID = "";
                for (int i = 0; i < ksids.Count(); i++)
                {
                    if (ksids.ToList()[i].HasAttributes)
                    {
                        if (ksids.ToList()[i].Attribute("Kennung").Value == Benutzer)
                        {
                            node = ksids.ToList()[i];
                            ksidOenneAttr = true;
                        }
                    }
                    else
                    {
                        // Example: children <KSID>ABC</KSID> and <KSID Kennung="u2">X</KSID> with
                        // user u1 give lastKSID "ABC", so a new <KSID>ABC</KSID> is added and
                        // returned.
                        if (!string.IsNullOrEmpty(ksids.ToList()[i].Value))
                        {
                            lastKSID = ksids.ToList()[i].Value;
                        }
                    }
                }
                if (!ksidOenneAttr)
                {
                    node = AddNode(bank, "KSID", lastKSID);
                }

                return node;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns the node's text, which may be an ID inherited by GetKSIDNode or "" for a freshly
        /// created node; failures also give "" after logging.
        /// </summary>
        public static string GetKSID_xml(string BLZ, string Benutzer)
        {
            try
            {
                XElement ksidNode = GetKSIDNode(BLZ, Benutzer);
                if (ksidNode != null)
                {
                    if (ksidNode.HasAttributes == false)
                    {
                        // Der Knoten enthält noch keinen Kennung-Eintrag, deswegen diesen setzen
                        // --> Verhindert, dass unter Umständen KSID-Daten-Nodes mit Attribut statt ohne Attribut erzeugt wird.
                        ksidNode.SetAttributeValue("Kennung", Benutzer);
                        Save();
                    }
                    return ksidNode.Value;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Stamps the node with the user's Kennung, stores the value and saves. If the lookup
        /// failed, a new KSID node is appended to a freshly reloaded bank node first; any exception
        /// is only logged and nothing is stored.
        /// </summary>
        public static void SetKSID_xml(string BLZ, string Benutzer, string KSID)
        {
            try
            {
                XElement ksidNode = GetKSIDNode(BLZ, Benutzer);
                if (ksidNode == null)
                {
                    ksidNode = AddNode(GetBankNode(BLZ), "KSID", "");
                }
                ksidNode.SetAttributeValue("Kennung", Benutzer);
                ksidNode.Value = KSID;
                Save();
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        /**********************************************
         * SigID
         * *********************************************/

        private static XElement GetSigIDNode(string BLZ, string Benutzer)
        {
            // Finds the bank's Benutzer element whose Kennung child equals the user, creating and
            // saving one if absent, then returns its first SigID child, adding one set to "1" when
            // there is none. Because GetBankNode has just reloaded m_config, the returned node
            // belongs to the current tree, so a later Save writes changes to it. A Benutzer
            // without a Kennung child throws in the filter and the method returns null.
            try
            {
                CheckValidXML();
                XElement bank = GetBankNode(BLZ);
                var users = bank.Elements("Benutzer").Where(b => b.Element("Kennung").Value == Benutzer);
                XElement user;
                if (users.Count() == 0)
                {
                    user = new XElement("Benutzer", new XElement("Kennung", Benutzer));
                    bank.Add(user);
                    Save();
                }
                else
                {
                    user = users.FirstOrDefault();
                }

                var sig = user.Elements().Where((s) => s.Name == "SigID");
                if (sig.Count() == 0)
                {
                    XElement node = AddNode(user, "SigID", "1");
                    return node;
                }
                else
                {
                    return sig.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// New users therefore start at 1; any failure, such as a null node or non-numeric text, is
        /// logged and also returns 1.
        /// </summary>
        public static int GetSigID_xml (string BLZ, string Benutzer)
        {
            try
            {
                XElement node = GetSigIDNode(BLZ, Benutzer);
                return int.Parse(node.Value);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return 1;
            }
        }

        public static void SetSigID_xml(string BLZ, string Benutzer, int SignaturID)
        {
            try
            {
                XElement node = GetSigIDNode(BLZ, Benutzer);
                // Overwrites the stored number directly; a null node ends in the catch, so nothing
                // is saved.
                node.Value = SignaturID.ToString();
                Save();
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// The incremented value is saved right away, since GetSigIDNode reloads the file on every
        /// lookup.
        /// </summary>
        public static void IncrementSigID(string BLZ, string Benutzer)
        {
            try
            {
                XElement node = GetSigIDNode(BLZ, Benutzer);
                // Example: stored "7" becomes "8". Non-numeric text makes int.Parse throw, so the
                // value stays as it was and only a log entry results.
                int i = int.Parse(node.Value);
                i++;
                node.Value = i.ToString();
                Save();
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        /********************************************
         * Allgemein
         * ******************************************/

        private static XElement GetBankNode(string BLZ)
        {
            // Reloads m_config from disk on every call, discarding unsaved in-memory changes, and
            // returns the first Bank whose BLZ child equals BLZ. A missing bank is appended under
            // the first Banken element and saved. A missing file, a Bank without BLZ or no Banken
            // element is logged and gives null.
            try
            {
                m_config = XElement.Load(ConfigFileName());
                // A wrongly rooted document is replaced by an empty tree and saved here, so a new
                // bank is then added to that new tree.
                CheckValidXML();

                var banks = m_config.Descendants("Bank").Where(bank => bank.Element("BLZ").Value == BLZ);
                if (banks.Count() == 0)
                {
                    XElement bank = new XElement("Bank", new XElement("BLZ", BLZ));
                    XElement banken = m_config.Descendants("Banken").FirstOrDefault();
                    banken.Add(bank);
                    Save();
                    return bank;
                }
                return banks.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Folder holding HbciConfig.xml; while empty, Path.Combine yields the bare file name,
        /// which resolves against the current directory.
        /// </summary>
        public  static string _pathNeu="";

        public static void SetXmlPath(string path)
        {
            _pathNeu = path;
        }

        /// <summary>
        /// A null _pathNeu makes Path.Combine throw, so this logs the error and returns an empty
        /// string.
        /// </summary>
        private  static string ConfigFileName()
        {
            try
            {

                    string AssemblyLocation = _pathNeu;
                    return System.IO.Path.Combine(AssemblyLocation, @"HbciConfig.xml");


            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return "";
            }
        }

        /// <summary>
        /// Saves the whole m_config right after adding, so parent must be part of the current
        /// m_config tree for the change to reach disk.
        /// </summary>
        private static XElement AddNode(XElement parent, string name, string value)
        {
            XElement child = new XElement(name, value);
            parent.Add(child);
            Save();
            return child;
        }

        /// <summary>
        /// Builds the minimal root with an empty Banken element, which GetBankNode needs to add
        /// banks, and writes it over the configured file.
        /// </summary>
        private static void MakeXML()
        {
            m_config = new XElement(ROOT_NODE, new XElement("Banken"));
            Save();
        }

        /// <summary>
        /// Checks only the root's name; a correctly named root without a Banken child passes.
        /// </summary>
        private static void CheckValidXML()
        {
            if (m_config == null)
            {
                MakeXML();
            }
            else
            {
                if (m_config.Name != ROOT_NODE)
                {
                    MakeXML();
                }
            }
        }
    }
}
