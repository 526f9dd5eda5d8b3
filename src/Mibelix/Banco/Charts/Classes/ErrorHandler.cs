/*
 * Reports an exception to the user in a modal error dialog. The dialog combines a support notice,
 * the exception message and its stack trace.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Mibelix.Banco.Charts.Classes
{
    public class ErrorHandler
    {
        /// <summary>
        /// Creating an instance is the whole action: the dialog opens at once and blocks until the
        /// user confirms it.
        /// </summary>
        public ErrorHandler(Exception ex)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Leider ist ein Fehler aufgetreten. Bitte setzen Sie sich mit dem Banco-Support 0900/5550100 ").Append("(0,60 EUR pro Minute aus dem Festnetz der Deutschen Telekom, Handytarife können abweichen) ");
            builder.Append("in Verbindung.\n\n").Append("Fehler: " + ex.Message + "\n\n").Append("Trace: " + ex.StackTrace);
            MessageBox.Show(builder.ToString(), "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }


}
