/*
 * Builds one outgoing text message. Elements are collected in order as strings, and Puffer joins
 * them behind the "ALFMSG:8:" prefix and the identifier, each followed by a colon, ending with
 * "MSGEND".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Hilfklasse zur Erzeugung des Sende-Puffers
    /// </summary>
    class SendPuffer
    {
        private string mKennung = "";  // 'AIPDT' oder 'AIUDT'
        private const string MSG_START = "ALFMSG:8:";
        private const string MSG_END = "MSGEND";
        private int mVersion = 2;
        private List<string> mPuffer = null;

        public SendPuffer(string Kennung)
        {
            mKennung = Kennung;
            mPuffer = new List<string>();
        }
        public SendPuffer(string Kennung, int Version)
        {
            mKennung = Kennung;
            mVersion = Version;
            mPuffer = new List<string>();
        }

        public void Add(string element)
        {
            mPuffer.Add(element);
        }
        public void Add(int element)
        {
            mPuffer.Add(Convert.ToString(element));
        }
        public void Add(string element, bool binary)
        {
            // The binary form prefixes the character count, e.g. "a:b" becomes "@3@a:b", so the
            // element's extent is stated even when it contains colons. Plain Add inserts text
            // unchanged, so a colon in it reads as a separator.
            if (binary) element = "@" + Convert.ToString(element.Length) + "@" + element;
            mPuffer.Add(element);
        }

        public string Puffer
        {
            get
            {
                // Example: new SendPuffer("AIPDT") followed by Add(5) and Add("x") yields
                // "ALFMSG:8:AIPDT:5:x:MSGEND".
                StringBuilder sb = new StringBuilder();
                sb.Append(MSG_START);
                sb.Append(mKennung + ":");
                foreach (string s in mPuffer)
                {
                    sb.Append(s + ":");
                }
                sb.Append(MSG_END);
                return sb.ToString();
            }
        }


    }
}
