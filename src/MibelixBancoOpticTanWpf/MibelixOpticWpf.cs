/*
 * Hosts a Windows Forms flicker-code control inside WPF by making it the host's only child, and
 * passes each display request on to that control.
 */
using System.Windows.Forms.Integration;
using Mibelix.Banco.OpticTan;

namespace Mibelix.Banco.OpticTanWpf
{
    /// <summary>Die optische TAN-Grafik (Flickercode) des Windows-Forms-Controls MibelixOpticControl in WPF-Fenstern.</summary>
    public class MibelixOpticWpf : WindowsFormsHost
    {
        private readonly MibelixOpticControl mOptic = new MibelixOpticControl();

        public MibelixOpticWpf()
        {
            Child = mOptic;
        }

        public void ShowOptic(string version, string startCode, string bde1, string bde2, string bde3)
        {
            // The five strings go to the hosted control unchanged; nothing is checked or converted
            // here.
            mOptic.ShowOptic(version, startCode, bde1, bde2, bde3);
        }
    }
}
