/*
 * A WPF user control that stands for one output choice, table or chart, shown as a radio button
 * with a picture and a caption. Setting Modus picks the caption and the picture pair, and Selected
 * drives the radio button's check state. While the radio button is unchecked, moving the pointer
 * in and out swaps between two pictures. A mouse press on the control or a click on the radio
 * button checks it and refreshes the picture through ShowGrafik, which raises Checked; ButtonClick
 * follows, both keyed by the mode's name. Refresh takes the text and surface colours from the
 * shared option serializer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Option;
using System.Windows.Threading;


namespace Mibelix.Banco.Controls
{
    /// <summary>
    ///     User control for choosing between table and chart output
    /// </summary>

    public partial class MibelixAuswButton : UserControl
    {
        #region Eigenschaften

        /// <summary>
        /// The default is 0, which matches neither enum member, and the callback runs only on a
        /// real change, so until Modus is set mModus stays 0 and the mouse handlers take the Grafik
        /// branches.
        /// </summary>
        public static readonly DependencyProperty ModusProperty = DependencyProperty.Register("Modus", typeof(eModus), typeof(MibelixAuswButton), new PropertyMetadata(default(eModus), OnModusChangedEvent));
        /// <summary>
        /// The default true raises no callback, so the initial value leaves the radio button
        /// untouched; only a later change to Selected reaches OnSelectedChangedEvent.
        /// </summary>
        public static readonly DependencyProperty CheckBoxSelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(MibelixAuswButton), new PropertyMetadata(true, OnSelectedChangedEvent));
        /// <summary>
        /// die moegliche Ausgabe-Arten
        /// </summary>       
        public enum eModus { Tabelle = 1, Grafik }
        /// <summary>
        /// Art, die dargestellt werden soll
        /// </summary>
        public eModus Modus
        {
            get { return ((eModus)GetValue(ModusProperty)); }
            set { SetValue(ModusProperty, value); }
        }
        /// <summary>
        /// Gibt an ob dieses Element Ausgewaehlt ist
        /// </summary>
        public bool Selected
        {
            get { return ((bool)GetValue(CheckBoxSelectedProperty)); }
            set { SetValue(CheckBoxSelectedProperty, value); }
        }

        #endregion

        #region Public Delegates

        /// <summary>
        /// Raised only from ShowGrafik's checked branch, so Checked is true whenever this fires.
        /// </summary>
        public delegate void RBCheckedEventHandler(string Key, Boolean Checked);
        public event RBCheckedEventHandler Checked;
        /// <summary>
        /// In this class Key is mModus.ToString(), for example "Tabelle" or "Grafik", ID is 0 and
        /// Reserve is empty.
        /// </summary>
        public delegate void ButtonClickEventHandler(string Key, int ID, string Reserve);
        public event ButtonClickEventHandler ButtonClick;

        #endregion

        #region Private Member

        /// <summary>
        /// Written only by OnModusChangedEvent; the mouse handlers and ShowGrafik read this field
        /// rather than the Modus property.
        /// </summary>
        private eModus mModus;

        #endregion

        #region PublicMethods
        public MibelixAuswButton()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MibelixAuswButton()");
            }
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var text = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(text, "MibelixAuswButton", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        /// <summary>
        /// ControlSettings is coloured first, and the control and the label then copy its brushes,
        /// so all three show the same colour pair.
        /// </summary>
        public void Refresh()
        {
            var _MibelixSerializer = MibelixOption.Serializer;
            ControlSettings.Foreground = _MibelixSerializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.AuswahlText);
            ControlSettings.Background = _MibelixSerializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.AuswahlFlaeche);

            Foreground = ControlSettings.Foreground;
            Background = ControlSettings.Background;

            lbl.Foreground = ControlSettings.Foreground;
            lbl.Background = ControlSettings.Background;
        }

        /// <summary>
        /// Activates or deactivates the control. If it is acitvated the default appear is shown, else
        /// the disabled appearance.
        /// </summary>
        /// <param name="b">true: enabled; false: disabled</param>
        public void Enabled(bool b)
        {
            rb.IsEnabled = b;
            img.IsEnabled = b;
            lbl.IsEnabled = b;
        }
         
        /// <summary>
        /// Sets the check state of the radio button.
        /// </summary>
        /// <param name="bChecked">Boolean</param>
        public void DoChecked(Boolean bChecked)
        {
            // Only the radio state changes here; the picture and the Checked and ButtonClick
            // events are left as they are.
            rb.IsChecked = bChecked;
        }

        #endregion

        #region private Operations

        /// <summary>
        /// The _select pictures are shown while checked and also when the pointer leaves an
        /// unchecked control; the _mouseover pictures are shown while the pointer is over an
        /// unchecked control and after ShowGrafik finds it unchecked.
        /// </summary>
        private string Img_Grid = "pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Controls/Resources/Tabelle_mouseover.jpg";
        private string Img_Grid_Selected = "pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Controls/Resources/Tabelle_select.jpg";
        private string Img_Graph = "pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Controls/Resources/Grafik_mouseover.jpg";
        private string Img_Graph_Selected = "pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Controls/Resources/Grafik_select.jpg";

        private static void OnModusChangedEvent(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                MibelixAuswButton _Btn = obj as MibelixAuswButton;
                // The field is kept in step here because the handlers never read the dependency
                // property.
                _Btn.mModus = (eModus)e.NewValue;

                // Any value other than Tabelle takes the Grafik branch, so the caption and the
                // picture are always one of the two pairs.
                if ((eModus)e.NewValue == eModus.Tabelle)
                {
                    _Btn.lbl.Content = "Tabelle";
                    var _Bm = new BitmapImage(new Uri(_Btn.Img_Grid_Selected, UriKind.Absolute));
                    _Btn.img.Source = _Bm;
                }
                else
                {
                    _Btn.lbl.Content = "Grafik";
                    var _Bm = new BitmapImage(new Uri(_Btn.Img_Graph_Selected, UriKind.Absolute));
                    _Btn.img.Source = _Bm;
                }
            }
            catch { }
        }

        private static void OnSelectedChangedEvent(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                MibelixAuswButton _Btn = obj as MibelixAuswButton;
                _Btn.rb.IsChecked = (bool)e.NewValue;
                // The handler reads neither sender nor e, so null arguments are accepted. With
                // true the call returns at once because the radio button is already checked; with
                // false it is not called, so the radio button stays unchecked.
                if ((bool)e.NewValue)
                    _Btn.UserControl_MouseDown(null, null);
            }
            catch { }
        }

        /// <summary>
        /// Hovering an unchecked control shows the _mouseover picture of its mode.
        /// </summary>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            /*wenn der Radiobutton schon auf "Checked" geschalten ist nichts mehr tun*/
            if (rb.IsChecked.Value)
                return;

            if (mModus == eModus.Tabelle)
            {
                var _Bm = new BitmapImage(new Uri(Img_Grid, UriKind.Absolute));
                img.Source = _Bm;
            }
            else
            {
                var _Bm = new BitmapImage(new Uri(Img_Graph, UriKind.Absolute));
                img.Source = _Bm;
            }
        }

        /// <summary>
        /// Leaving restores the _select picture, the same one OnModusChangedEvent set.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            /*wenn der Radiobutton schon auf "Checked" geschalten ist nichts mehr tun*/
            if (rb.IsChecked.Value)
                return;

            if (mModus == eModus.Tabelle)
            {
                var _Bm = new BitmapImage(new Uri(Img_Grid_Selected, UriKind.Absolute));
                img.Source = _Bm;
            }
            else
            {
                var _Bm = new BitmapImage(new Uri(Img_Graph_Selected, UriKind.Absolute));
                img.Source = _Bm;
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press on an already checked control is ignored, so a press never unchecks it and
            // raises no events a second time.
            if (rb.IsChecked.Value)
                return;

            // The guard above leaves IsChecked false here, so this sets it to true.
            rb.IsChecked = !rb.IsChecked;
            ShowGrafik();

            var h = ButtonClick;
            if (h != null)
                h(mModus.ToString(), 0, "");
        }

        /// <summary>
        /// Unlike a press on the control, this has no guard: a checked radio button stays checked
        /// when clicked again, and Checked and ButtonClick are raised again.
        /// </summary>
        private void rb_Click(object sender, RoutedEventArgs e)
        {
            ShowGrafik();

            var h = ButtonClick;
            if (h != null)
                h(mModus.ToString(), 0, "");
        }

        /// <summary>
        /// Picks the picture from the radio state and the mode, for example checked with Tabelle
        /// gives Tabelle_select.jpg, and raises Checked only in the checked case.
        /// </summary>
        private void ShowGrafik()
        {
            if (!rb.IsChecked.Value)
            {
                if (mModus == eModus.Tabelle)
                {
                    var _Bm = new BitmapImage(new Uri(Img_Grid, UriKind.Absolute));
                    img.Source = _Bm;
                }
                else
                {
                    var _Bm = new BitmapImage(new Uri(Img_Graph, UriKind.Absolute));
                    img.Source = _Bm;
                }
            }
            else
            {
                if (mModus == eModus.Tabelle)
                {
                    var _Bm = new BitmapImage(new Uri(Img_Grid_Selected, UriKind.Absolute));
                    img.Source = _Bm;
                }
                else
                {
                    var _Bm = new BitmapImage(new Uri(Img_Graph_Selected, UriKind.Absolute));
                    img.Source = _Bm;
                }

                var h = Checked;
                if (h != null)
                    h(mModus.ToString(), rb.IsChecked.Value);
            }
        }

        #endregion
    }
}
