/*
 * Opens one MainWindow at startup and passes it the only command-line argument, or an empty string
 * otherwise.
 */
namespace ConvertTo8
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            string File = "";

            // With zero or several arguments, File stays empty, so MainWindow always receives a
            // non-null string.
            if (e.Args.Length == 1)
            {
                File = e.Args[0];
            }

            MainWindow window = new MainWindow(File);
            window.Show();
        }
    }
}
