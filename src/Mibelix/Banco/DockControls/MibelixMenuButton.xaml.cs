/*
 * Minimal menu button whose only behavior is exposing the text of the tbName text block as a Text
 * property; everything else comes from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaction logic for MibelixMenuButton.xaml
    /// </summary>
    public partial class MibelixMenuButton : UserControl
    {

        public MibelixMenuButton()
        {
            InitializeComponent();
        }

        public string Text
        {
            get
            {
                return tbName.Text;
            }
            set
            {
                tbName.Text = value;
            }
        }
    
    }
}
