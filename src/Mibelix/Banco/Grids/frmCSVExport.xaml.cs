/*
 * Modal dialog that asks which rows to export. The radio buttons set Option to 0 for all rows or 1
 * for selected rows, and Option stays 0 if neither is checked. Only OK, or Return, closes with
 * DialogResult true; the close buttons and Escape leave it unset.
 */
namespace Mibelix.Banco.Grids
{
   using System.Windows;
   using System.Windows.Input;

   /// <summary>
   /// Interaction logic for frmCSVExport.xaml
   /// </summary>
   public partial class frmCSVExport : Window
   {
      private int _option = 0;
      public int Option 
      { 
         get 
         {
            return _option;
         } 
      }

      public frmCSVExport()
      {
         InitializeComponent();
         Owner = Global.Owner;
      }

      private void btnClose_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }

      private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         // Return acts like OK from any focused control; marking it handled keeps the key from
         // reaching that control.
         if (e.Key == Key.Return)
         {
            btnOK_Click(null, null);
            e.Handled = true;
         }
         else if (e.Key == Key.Escape)
            Close();
      }

      private void rbAll_Checked(object sender, RoutedEventArgs e)
      {
         _option = 0;
      }

      private void rbSelected_Checked(object sender, RoutedEventArgs e)
      {
         _option = 1;
      }

      private void btnOK_Click(object sender, RoutedEventArgs e)
      {
         DialogResult = true;
         Close();
      }

      private void btnClose_Click_1(object sender, RoutedEventArgs e)
      {
         Close();
      }
   }
}
