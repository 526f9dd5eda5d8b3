/*
 * Hosts the card-reader setup wizard. Before any page runs, the constructor copies settings paths,
 * the saved driver and the timeouts into CardReader.Global and clears this run's flags. It then
 * adds the start page, the protocol page and finally the detection page. Detection starts only
 * once its reader grid becomes visible while Global.bAuto is set.
 */
using System;
using System.Windows;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.CardReader
{
    /// <summary>
    /// Assistent Kartenleser einrichten: Start, Protokoll (PC/SC oder CT-API), automatische Erkennung, ggf. manuell
    /// </summary>
    public partial class MibelixCTInstall : Window
    {
        public Start s = new Start();
        public Protokoll p = new Protokoll();
        public AutoErkennung ae = new AutoErkennung();
        public Manuel m = new Manuel();

        public MibelixCTInstall()
        {
            InitializeComponent();
            Global.gfrm = this;
            // Must be set before the standard reader is read below.
            Global.mSerializer = MibelixOption.Serializer;
            Global.gsPathAllUsers = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAllUsers);
            Global.gsPathCurUser = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAppData);
            Serialize.CardReader std = Global.mSerializer.AllUsers.Reader.StandardReader;
            Global.gDriver = std.Driver ?? "";
            Global.gTime1 = std.Timeout1.ToString();
            Global.gTime2 = std.Timeout2.ToString();
            // Flags from an earlier wizard run must not decide which reader becomes standard.
            Global.bHBCI = Global.bPINTAN = Global.bFromProtokoll = false;

            wiz.BtnCloseClicked += (o, e) => Close();
            wiz.BtnFinishClicked += (o, e) => Close();
            // Die Erkennung startet, sobald ihre Seite erscheint (OnLoad setzt bAuto).
            ae.grdReaders.IsVisibleChanged += (o, e) =>
            {
                // BeginInvoke defers detection until the visibility change has finished, so the
                // page is drawn first.
                if ((bool)e.NewValue && Global.bAuto)
                    Dispatcher.BeginInvoke(new Action(ae.StartAutoErkennung));
            };
            wiz.AddPage("Start", s);
            s.SetInfoText();
            wiz.AddPage("Protokoll", p);
            p.SetProtokoll();
            SetWizard();
        }

        /// <summary>Die Erkennung folgt auf die Protokollwahl; sie liest Global.gProtokoll erst beim Start.</summary>
        public void SetWizard()
        {
            // The count check keeps repeated calls from adding the detection page twice.
            if (wiz.Count() < 3)
                wiz.AddPage("Erkennung", ae, "Fertig stellen");
        }
    }
}
