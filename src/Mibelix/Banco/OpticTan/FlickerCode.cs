using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Mibelix.Banco.OpticTan
{
    /// <summary>Die Teile der Challenge (HHD-Version, Startcode, Datenelemente 1-3), die der Flickercode zeigt</summary>
    public static class Global
    {
        public static string Version = "";
        public static string StartCode = "";
        public static string Bde1 = "";
        public static string Bde2 = "";
        public static string Bde3 = "";
    }

    /// <summary>
    /// Optischer chipTAN (HHD 1.3/1.4): zeigt den Flickercode als fünf Balken (Takt + 4 Datenbits).
    /// </summary>
    public class FlickerCode : UserControl
    {
        private readonly Timer timer = new Timer();
        private Orientation mOrientation = Orientation.Horizontal;
        private int mFlickerSize;
        private List<int> lHalbBytes = new List<int>();
        private int iPos;
        private bool bTakt;

        public FlickerCode()
        {
            DoubleBuffered = true;
            BackColor = Color.Black;
            timer.Tick += (s, e) => { if (!bTakt) iPos = (iPos + 1) % lHalbBytes.Count; bTakt = !bTakt; Invalidate(); };
        }

        public int Interval { get { return timer.Interval; } set { timer.Interval = Math.Max(1, value); } }

        public Orientation Orientation { get { return mOrientation; } set { mOrientation = value; SetSize(); } }

        /// <summary>Breite der fünf Balken zusammen (bzw. Höhe, senkrecht)</summary>
        public int FlickerSize { get { return mFlickerSize; } set { mFlickerSize = Math.Max(0, value); SetSize(); } }

        private void SetSize()
        {
            if (mFlickerSize < 1) return;
            Size s = new Size(mFlickerSize + 64, mFlickerSize / 2 + 55);
            Size = mOrientation == Orientation.Horizontal ? s : new Size(s.Height, s.Width);
        }

        /// <summary>Startet das Flackern für die Challenge in Global.</summary>
        public void Start()
        {
            // Synchronisation 0FFF, dann jedes Byte niederwertiges Halbbyte zuerst
            string s = "0FFF" + Berechne(Global.Version, Global.StartCode, Global.Bde1, Global.Bde2, Global.Bde3);
            lHalbBytes = new List<int>();
            for (int i = 0; i + 1 < s.Length; i += 2)
            {
                lHalbBytes.Add(Convert.ToInt32(s.Substring(i + 1, 1), 16));
                lHalbBytes.Add(Convert.ToInt32(s.Substring(i, 1), 16));
            }
            iPos = 0;
            bTakt = true;
            timer.Start();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (lHalbBytes.Count == 0) return;
            bool bWaage = mOrientation == Orientation.Horizontal;
            int lang = bWaage ? Width - 64 : Height - 64, quer = (bWaage ? Height : Width) - 40;
            int breite = lang / 5;
            for (int i = 0; i < 5; i++)
            {
                bool bHell = i == 0 ? bTakt : ((lHalbBytes[iPos] >> (i - 1)) & 1) == 1;
                Rectangle r = bWaage ? new Rectangle(32 + i * breite + 3, 30, breite - 6, quer - 10) : new Rectangle(30, 32 + i * breite + 3, quer - 10, breite - 6);
                e.Graphics.FillRectangle(bHell ? Brushes.White : Brushes.Black, r);
            }
            // Markierungen zum Anlegen des TAN-Generators über dem ersten und letzten Balken
            foreach (int x in new[] { 32 + breite / 2, 32 + lang - breite / 2 })
                e.Graphics.FillPolygon(Brushes.White, bWaage ? new[] { new Point(x - 8, 6), new Point(x + 8, 6), new Point(x, 20) } : new[] { new Point(6, x - 8), new Point(6, x + 8), new Point(20, x) });
        }

        /// <summary>
        /// Der Flickercode (hex): LC | LS [Steuerbyte 01 bei HHD 1.4] Startcode | je Datenelement Länge und Daten |
        /// Luhn-Prüfziffer und XOR-Prüfziffer. Ziffern gehen als BCD (mit F aufgefüllt), anderer Text als ASCII
        /// (in der Länge Bit 6 gesetzt bei HHD 1.4, Bit 4 bei HHD 1.3); Bit 7 von LS kündigt das Steuerbyte an.
        /// </summary>
        public static string Berechne(string version, string startCode, params string[] bde)
        {
            bool bHHD14 = (version ?? "").Trim() == "14";
            string sStart = Bcd(startCode ?? "");
            StringBuilder sb = new StringBuilder(((sStart.Length / 2) | (bHHD14 ? 0x80 : 0)).ToString("X2"));
            StringBuilder sbLuhn = new StringBuilder();
            if (bHHD14) { sb.Append("01"); sbLuhn.Append("01"); }
            sb.Append(sStart); sbLuhn.Append(sStart);
            foreach (string de in bde.Where(d => !string.IsNullOrEmpty(d)))
            {
                bool bZiffern = de.All(char.IsDigit);
                string sDaten = bZiffern ? Bcd(de) : string.Concat(Encoding.GetEncoding(28591).GetBytes(de).Select(b => b.ToString("X2")));
                sb.Append(((sDaten.Length / 2) | (bZiffern ? 0 : bHHD14 ? 0x40 : 0x10)).ToString("X2")).Append(sDaten);
                sbLuhn.Append(sDaten);
            }
            string s = (sb.Length / 2 + 1).ToString("X2") + sb;
            int luhn = 0;
            for (int i = 0; i < sbLuhn.Length; i++)
            {
                int z = Convert.ToInt32(sbLuhn[i].ToString(), 16);
                if (i % 2 == 1) { z *= 2; z = z / 10 + z % 10; }
                luhn += z;
            }
            int xor = s.Aggregate(0, (x, c) => x ^ Convert.ToInt32(c.ToString(), 16));
            return s + ((10 - luhn % 10) % 10).ToString("X1") + xor.ToString("X1");
        }

        private static string Bcd(string ziffern) { return ziffern.Length % 2 == 1 ? ziffern + "F" : ziffern; }
    }
}
