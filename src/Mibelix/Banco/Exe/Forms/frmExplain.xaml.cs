/*
 * Shows a small help window explaining that the conditions of a transaction rule are AND-combined.
 * Both constructors run InitializeComponent and then Init. Init colours the window and its bottom
 * toolbar, adds one OK entry, builds the title from a setting and composes the explanatory text.
 * The second constructor first stores a type code that decides how the top sentence ends. Any
 * toolbar click closes the window.
 */
using System.Windows;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmExplain : MibelixFormBase
    {
        /// <summary>
        /// This type code picks the rule kind being described. The parameterless constructor leaves
        /// it at 0.
        /// </summary>
        private int _Typ = 0;
        public frmExplain()
                : base()
        {
            
            InitializeComponent();
            Init();

        }
        public frmExplain(int Typ)
            : base()
        {

            InitializeComponent();
            // This must be assigned before Init runs, because Init's switch reads it to finish the
            // top sentence.
            _Typ = Typ;
            Init();

        }
        private void Init()
        {
            Background = MibelixOption.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.WindowBackground);

            // The toolbar copies the background set just above, so this line has to come after
            // that assignment.
            tbUnten.Background = this.Background;

            // This adds the only toolbar entry, with the key "ok", so every click that reaches
            // tbUnten_Click comes from it.
            tbUnten.Add("OK", "ok");

            // The title is the Rechner setting followed by a fixed suffix. For example, a setting
            // of "PC1" gives "PC1:Umsatz-Regel Assistent ...".
            Title = MibelixOption.GetSetting(MibelixOption.mibelixSettings.Rechner) + ":Umsatz-Regel Assistent ausführlichere Erläuterungen";

            txtTop.Text = "Die hier angegebenen Bedingungen sind UND-verknüpft.\r\n" +
                "Das bedeutet, wurden mehrere Bedingungen erfasst, müssen alle eingetragenen Bedingungen erfüllt sein, damit die Regel greift und ";

            // This completes the open sentence in txtTop: 0 category, 1 counter-booking, 2 VWZ
            // recipient, 3 colour marking, 4 split. Any other value appends nothing.
            switch (_Typ)
            {
                case 0:
                    txtTop.Text += "die gewünschte Kategorie bei einem neuen Umsatz in Zukunft automatisch gewählt wird.";
                    break;
                case 2:
                    txtTop.Text += "der gewünschte VWZ-Empfänger bei einem neuen Umsatz in Zukunft automatisch gewählt wird.";
                    break;
                case 4:
                    txtTop.Text += "ein neuer Umsatz in Zukunft automatisch wie gewünscht gesplittet wird.";
                    break;
                case 1:
                    txtTop.Text += "die gewünschte Gegenbuchung bei einem neuen Umsatz in Zukunft automatisch erstellt wird.";
                    break;
                case 3:
                    txtTop.Text += "die gewünschte Farbmarkierung bei einem neuen Umsatz in Zukunft automatisch gewählt wird.";
                    break;
            }

            txtBottom.Text = "In den oberen sechs Standardbedingungen muss das Häkchen gesetzt sein, damit die Bedingung erfasst werden kann. "
                 + "Ist das Häkchen gesetzt, wird diese Bedingung auch geprüft. Über < Neue 'UND' verknüpfte Bedingung hinzufügen > werden bis zu 4 weitere Zeilen für Bedingungen erzeugt. "
                 + "Sind diese Zeilen vorhanden, werden auch die enthaltenen Bedingungen geprüft. Nicht benötigte Zusatz-Zeilen löschen Sie über < entfernen >. \r\n\r\n"
                 +"Bitte Speichern Sie die erfassten Bedingungen.";
        }

        /// <summary>
        /// The key is not checked, so whichever entry is clicked simply closes the window.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            Close();
        }
    }
}
