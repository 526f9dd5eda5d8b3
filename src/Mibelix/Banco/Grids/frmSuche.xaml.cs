/*
 * Find dialog that runs each search through a callback given by the caller. Each search passes the
 * case flag, the text, and whether to start from the beginning. A false result shows the end label
 * and resets the button. The button caption holds the state: "_Suchen" starts a new search,
 * "_Weitersuchen" continues, and any key in the text box resets it. Closing sends
 * Global.EXIT_SUCHE through the callback.
 */
namespace Mibelix.Banco.Grids
{
   using System;
   using System.Windows;
   using System.Windows.Input;

   /// <summary>
   /// Interaction logic for frmSuche.xaml
   /// </summary>
   public partial class frmSuche : Window
   {
      bool mbCase = false;
      /// <summary>
      /// callback-Aufrufer zum Suchvorgang
      /// </summary>
      public delegate bool CallbackDelegate(bool CaseSensitive, string Text, bool FromStart);
      /// <summary>
      /// Called by every search and by Window_Closed.
      /// </summary>
      CallbackDelegate _callback;

      public frmSuche()
      {
         InitializeComponent();
         Owner = Global.Owner;
         txtSuche.Focus();
      }

      public frmSuche(CallbackDelegate callback)
      {
         InitializeComponent();
         txtSuche.Focus();
         _callback = callback;
      }

      /// <summary>
      /// Takes the same path as the button, so it continues from the last hit while the caption is
      /// "_Weitersuchen".
      /// </summary>
      public void Weitersuchen()
      {
         btnSuche_Click(null, null);
      }

      private void btnClose_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }

      private void btnSuche_Click(object sender, RoutedEventArgs e)
      {
         if (string.IsNullOrEmpty(txtSuche.Text.Trim()))
            return;
         lblSuchEnde.Visibility = Visibility.Hidden;
         // The caption is read before it is overwritten. FromStart is true only for the first
         // search after a reset.
         bool bNew = btnSuche.Content.ToString() == "_Suchen";
         btnSuche.Content = "_Weitersuchen";
         if (!_callback(mbCase, txtSuche.Text, bNew))
         {
            lblSuchEnde.Visibility = Visibility.Visible;
            btnSuche.Content = "_Suchen";
         }
      }

      private void chkCase_Click(object sender, RoutedEventArgs e)
      {
         mbCase = chkCase.IsChecked.Value;
      }

      private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         // F3 alone, or Ctrl with F or F3, searches. Other Ctrl combinations, including
         // Ctrl+Return, fall through unhandled.
         if ((e.KeyboardDevice.IsKeyDown(Key.LeftCtrl)) ||
            (e.KeyboardDevice.IsKeyDown(Key.RightCtrl))       ||
            (e.Key == Key.F3))
         {
            switch (e.Key)
            {
               case Key.F3:
               case Key.F:
                  btnSuche_Click(null, null);
                  e.Handled = true;
                  break;
            }
         }
         else if (e.Key == Key.Return)
         {
            btnSuche_Click(null, null);
            e.Handled = true;
         }
         else if (e.Key == Key.Escape)
            Close();
      }

      private void txtSuche_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         // Any key in the box, even an arrow key, makes the next search start from the beginning.
         btnSuche.Content = "_Suchen";
      }

      private void Window_Closed(object sender, EventArgs e)
      {
         // Both flags are false here; only the text Global.EXIT_SUCHE marks this call apart from a
         // search.
         _callback(false, Global.EXIT_SUCHE, false);
      }
   }
}
