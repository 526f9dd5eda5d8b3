using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Steht an Stelle einer Seite, deren Funktion in dieser Version nicht freigeschaltet ist (MainWindow.FunctionAllowed).
    /// </summary>
    public partial class pageNotAllowed : MibelixPageBase
    {
        public pageNotAllowed(MibelixOption.mibelixFunctions Funktion)
        {
            InitializeComponent();
            Title = "Funktion nicht freigeschaltet";
            lblText.Text = "Die Funktion \"" + Funktion.ToString().Replace('_', ' ') + "\" ist in Ihrer Version von " + Global.ProgrammName
                + " nicht enthalten. Unter \"Freischaltung\" können Sie eine Version mit dieser Funktion freischalten.";
        }
    }
}
