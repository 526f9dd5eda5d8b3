using System;
using System.Drawing;
using System.Windows.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.OpticTan;

namespace OpticTan
{
    /// <summary>
    /// OpticTan [Version Startcode BDE1 [BDE2 [BDE3]]] [-s Sekunden] [-png Datei]: zeigt den Flickercode der Challenge
    /// (ohne Challenge die Simulation des Steuerelements), schreibt ihn auf die Konsole und schließt nach den Sekunden.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            int iSek = 0;
            string sPng = null;
            var teile = new System.Collections.Generic.List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-s" && i + 1 < args.Length) iSek = int.Parse(args[++i]);
                else if (args[i] == "-png" && i + 1 < args.Length) sPng = args[++i];
                else teile.Add(args[i]);
            }
            while (teile.Count < 5) teile.Add("");

            // no user logged in: the flicker settings (interval, orientation, size) of a new user
            MibelixOption.Serializer = new Mibelix.Banco.Serialize.MibelixSerializer();
            Application.EnableVisualStyles();
            MibelixOpticControl ctl = new MibelixOpticControl { Dock = DockStyle.Fill };
            Form frm = new Form { Text = "chipTAN optisch", ClientSize = ctl.Size };
            frm.Controls.Add(ctl);
            if (teile[0] == "")
                ctl.ShowSimulation();
            else
                ctl.ShowOptic(teile[0], teile[1], teile[2], teile[3], teile[4]);
            Console.WriteLine("Flickercode: " + FlickerCode.Berechne(Global.Version, Global.StartCode, Global.Bde1, Global.Bde2, Global.Bde3));
            if (iSek > 0)
            {
                Timer t = new Timer { Interval = iSek * 1000 };
                t.Tick += (o, e) =>
                {
                    if (sPng != null)
                    {
                        using (Bitmap bmp = new Bitmap(frm.Width, frm.Height))
                        {
                            using (Graphics g = Graphics.FromImage(bmp))
                                g.CopyFromScreen(frm.Location, Point.Empty, frm.Size);
                            bmp.Save(sPng);
                        }
                    }
                    frm.Close();
                };
                t.Start();
            }
            Application.Run(frm);
        }
    }
}
