using System.Collections.Generic;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Mehrzeiliger Text (Name, Verwendungszweck); in der Datenbank stehen die Zeilen mit Tab getrennt.
    /// GetFirst/GetNext lesen die Zeilen der Reihe nach.
    /// </summary>
    public class MibelixHbciText
    {
        private List<string> mZeilen = new List<string>();
        private int mPos = 0;

        public MibelixHbciText() { }

        public MibelixHbciText(string sText)
        {
            SetAll(sText);
        }

        public int Count { get { return mZeilen.Count; } }

        public string AsString { get { return string.Concat(mZeilen); } }

        public void Add(string sText)
        {
            mZeilen.Add(sText ?? "");
        }

        public void SetAll(string sText, char sep = '\t')
        {
            mZeilen.Clear();
            mPos = 0;
            if (!string.IsNullOrEmpty(sText)) mZeilen.AddRange(sText.Split(sep));
        }

        /// <summary>
        /// Setzt Zeile iZeile (ab 1); fehlende Zeilen davor werden leer angelegt.
        /// </summary>
        public void SetText(int iZeile, string sText)
        {
            while (mZeilen.Count < iZeile) mZeilen.Add("");
            mZeilen[iZeile - 1] = sText ?? "";
        }

        public string GetAll(char sep)
        {
            return string.Join(sep.ToString(), mZeilen);
        }

        public string GetAll(string sep = "\t")
        {
            return string.Join(sep, mZeilen);
        }

        public string GetFirst()
        {
            mPos = 0;
            return GetNext();
        }

        public string GetNext()
        {
            return mPos < mZeilen.Count ? mZeilen[mPos++] : "";
        }
    }
}
