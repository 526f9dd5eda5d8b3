/*
 * Reads a PDF file and pulls out the embedded invoice XML, from the rsm:CrossIndustryDocument
 * opening tag through its closing tag, then reads ram:ID and ram:Name from it. GetRechnungData
 * first searches the file as plain text, then inflates each PDF stream until one contains the tag.
 * ParseZUGFeRD loads that text as XML and sets ID, Name and OK. Only the file-path constructor
 * runs this, and OK, ID and Name are set once there.
 */
using System;

using System.Data.SqlClient;

using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;


namespace Mibelix.Banco.Parser
{
    public class MibelixZUGFeRD
    {
        private string pdfFile;

        // ram:ID and ram:Name as the parse reads them; OK is its result.
        public string ID { get; private set; }
        public string Name { get; private set; }
        public bool OK { get; private set; }

        // Konstruktor
        public MibelixZUGFeRD() { }

        // Konstruktor
        public MibelixZUGFeRD(string sFile)
        {
            pdfFile = sFile;
            OK = ParseZUGFeRD();
        }

        private bool ParseZUGFeRD()
        {
            string RechnungData = GetRechnungData();
            string sUEid = "";
            string sUEnam = "";

            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(RechnungData);
                XmlNodeList XmlNodeList = xDoc.ChildNodes;

                foreach (XmlNode n in XmlNodeList)
                {
                    // The indexer returns null when a top-level node has no such child, and the
                    // resulting exception makes the parse report false. When there are several
                    // top-level nodes, the last one's values win.
                    sUEid = n["ram:ID"].InnerText;
                    sUEnam = n["ram:Name"].InnerText;
                }
                ID = sUEid;
                Name = sUEnam;
            }
            catch
            {
                // An empty string from GetRechnungData also ends up here, because LoadXml throws
                // on it.
                return false;
            }
            return true;
        }

        private string GetRechnungData()
        {
            string sZuge = "";

            try
            {
                using (StreamReader sr = new StreamReader(pdfFile))
                {
                    string sSource = "";
                    int iStart = 0;
                    int iEnd = 0;

                    sSource = sr.ReadToEnd();
                    iStart = sSource.IndexOf("<rsm:CrossIndustryDocument");
                    // The embedded invoice is mostly a FlateDecode (zlib) stream, so when the plain
                    // text lacks it, each stream is inflated in turn and searched the same way.
                    if (iStart < 0)
                    {
                        byte[] bPdf = File.ReadAllBytes(pdfFile);
                        // Latin-1 maps each byte to exactly one char, so string indexes equal byte
                        // offsets in bPdf.
                        string sRoh = Encoding.GetEncoding(28591).GetString(bPdf);
                        int iPos = 0;
                        while ((iStart < 0) && ((iPos = sRoh.IndexOf("stream", iPos, StringComparison.Ordinal)) >= 0))
                        {
                            // Data starts after "stream" plus its line end. With "stream\r\n" at
                            // 100, data starts at 108; with only "\n", it starts at 107.
                            int iDaten = iPos + ((iPos + 6 < sRoh.Length) && (sRoh[iPos + 6] == '\r') ? 8 : 7);
                            iPos = sRoh.IndexOf("endstream", Math.Min(iDaten, sRoh.Length), StringComparison.Ordinal);
                            if (iPos < 0)
                                break;
                            try
                            {
                                // The first two bytes of each stream are skipped because they are
                                // the zlib header, which DeflateStream does not accept.
                                using (StreamReader sd = new StreamReader(new DeflateStream(new MemoryStream(bPdf, iDaten + 2, iPos - iDaten - 2), CompressionMode.Decompress)))
                                    sSource = sd.ReadToEnd();
                                iStart = sSource.IndexOf("<rsm:CrossIndustryDocument");
                            }
                            catch { }
                            // Moving past "endstream" keeps the next search from matching the
                            // "stream" inside it.
                            iPos += "endstream".Length;
                        }
                    }
                    iEnd = sSource.IndexOf("</rsm:CrossIndustryDocument>") + "</rsm:CrossIndustryDocument>".Length;
                    if ((iStart >= 0) && (iEnd > 0) && (iEnd > iStart))
                        sZuge = sSource.Substring(iStart, iEnd - iStart);
                }
            }
            catch
            {
                return "";
            }

            return sZuge;
        }
    }
}
