using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Mibelix.Banco.OpticTanWpf
{
    /// <summary>
    /// Optical chipTAN (HHD flicker code) for the TAN window: builds the flicker code from the challenge parts
    /// (HHD version, start code, data elements 1-3) and shows it as five flickering bars (clock + 4 data bits).
    /// </summary>
    public class MibelixOpticWpf : UserControl
    {
        readonly Rectangle[] balken = new Rectangle[5];
        readonly DispatcherTimer timer = new DispatcherTimer();
        List<int> halbBytes = new List<int>();
        int pos;
        bool takt;

        public MibelixOpticWpf()
        {
            var grid = new UniformGrid { Columns = 5, Background = Brushes.Black };
            for (int i = 0; i < 5; i++)
            {
                balken[i] = new Rectangle { Fill = Brushes.Black, Margin = new Thickness(4) };
                grid.Children.Add(balken[i]);
            }
            Content = grid;
            timer.Interval = TimeSpan.FromMilliseconds(50);
            timer.Tick += (s, e) => Zeige();
        }

        /// <summary>Starts the flicker for the challenge; Version "14" marks HHD 1.4 (with control byte).</summary>
        public void ShowOptic(string Version, string StartCode, string Param1, string Param2, string Param3)
        {
            string code = FlickerCode(Version, StartCode, new[] { Param1, Param2, Param3 });
            // sync, then each byte low half first
            halbBytes = new List<int> { 0x0, 0xF, 0xF, 0xF };
            for (int i = 0; i < code.Length; i += 2)
            {
                halbBytes.Add(Convert.ToInt32(code.Substring(i + 1, 1), 16));
                halbBytes.Add(Convert.ToInt32(code.Substring(i, 1), 16));
            }
            pos = 0;
            takt = true;
            timer.Start();
        }

        void Zeige()
        {
            if (halbBytes.Count == 0) return;
            int hb = halbBytes[pos];
            balken[0].Fill = takt ? Brushes.White : Brushes.Black;
            for (int b = 0; b < 4; b++) balken[b + 1].Fill = ((hb >> b) & 1) == 1 ? Brushes.White : Brushes.Black;
            if (!takt) pos = (pos + 1) % halbBytes.Count;
            takt = !takt;
        }

        /// <summary>
        /// Hex string LC | LS [control byte] start code | (length, data) per data element | Luhn and XOR check.
        /// Digits go as BCD (padded with F), other text as ASCII with bit 6 set in the length.
        /// </summary>
        internal static string FlickerCode(string version, string startCode, string[] des)
        {
            bool hhd14 = (version ?? "").Trim() == "14";
            var sb = new StringBuilder();
            var luhnDaten = new StringBuilder();
            string sc = Bcd(startCode ?? "");
            sb.Append((sc.Length / 2 + (hhd14 ? 0x80 : 0)).ToString("X2"));
            if (hhd14) { sb.Append("01"); luhnDaten.Append("01"); }
            sb.Append(sc); luhnDaten.Append(sc);
            foreach (string de in des.Where(d => !string.IsNullOrEmpty(d)))
            {
                bool ziffern = de.All(char.IsDigit);
                string daten = ziffern ? Bcd(de) : string.Concat(Encoding.GetEncoding(28591).GetBytes(de).Select(b => b.ToString("X2")));
                sb.Append((daten.Length / 2 + (ziffern ? 0 : 0x40)).ToString("X2"));
                sb.Append(daten); luhnDaten.Append(daten);
            }
            string s = (sb.Length / 2 + 1).ToString("X2") + sb;
            int luhn = 0;
            for (int i = 0; i < luhnDaten.Length; i++)
            {
                int z = Convert.ToInt32(luhnDaten[i].ToString(), 16);
                if (i % 2 == 1) { z *= 2; z = z / 10 + z % 10; }
                luhn += z;
            }
            int xor = s.Aggregate(0, (x, c) => x ^ Convert.ToInt32(c.ToString(), 16));
            return s + ((10 - luhn % 10) % 10).ToString("X1") + xor.ToString("X1");
        }

        static string Bcd(string ziffern) => ziffern.Length % 2 == 1 ? ziffern + "F" : ziffern;
    }
}
