/*
 * Window that shows protocol text in a read-only multi-line box with a fixed-width font; each
 * Append adds its text followed by CR LF. Append touches the control, so it must be called on the
 * thread that created the form.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// Anzeige des EBICS-Protokolls (PTK), Zeile für Zeile
    /// </summary>
    public class frmProtokoll : Form
    {
        private readonly TextBox txtProtokoll = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font("Courier New", 9F) };

        public frmProtokoll()
        {
            Text = "EBICS-Protokoll";
            Size = new Size(700, 500);
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(txtProtokoll);
        }

        public void Append(string Zeile)
        {
            txtProtokoll.AppendText(Zeile + "\r\n");
        }
    }
}
