/*
 * Pairs a security mode with its combo label. ToString returns the label, so the control shows
 * Text while SetComboSicherheit matches on Modus.
 */
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci.Einr
{
    // Klasse SicherheitsModus
    // wird verwendet in frmWizard.ComboSicherheits...

    class SicherheitsModus
    {
        public string Text;
        public HbSecModus Modus;

        public SicherheitsModus(HbSecModus modus, string text)
        {
            Modus = modus; Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
