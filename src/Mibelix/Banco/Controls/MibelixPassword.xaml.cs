/*
 * Password input with a "show password" check box that swaps between a masked PasswordBox (Pass1)
 * and a plain TextBox (txtPass1), copying the text across on every switch. Two dependency
 * properties control whether the check box is shown and checked, and their change callbacks push
 * the new value into chkShowPass. chkShowPass_Click performs the swap and raises CheckBoxClicked.
 * The IsChecked setter calls that handler itself, so setting the property in code swaps the boxes
 * just as a click does. Password reads whichever box is in use and writes both of them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Reflection;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaction logic for MibelixPassword.xaml
    /// </summary>
    public partial class MibelixPassword : UserControl
    {
        /// <summary>
        /// Defaults to true, so the check box stays visible unless a caller sets false, which
        /// collapses it.
        /// </summary>
        public static readonly DependencyProperty CheckBoxVisibleProperty = DependencyProperty.Register("CheckBoxVisible", typeof(bool), typeof(MibelixPassword), new PropertyMetadata(true, OnCaptionVisibilityChangedEvent));
        /// <summary>
        /// Registered under the name "IsChecked" with a default of true; the parameterless
        /// constructor turns it off again.
        /// </summary>
        public static readonly DependencyProperty CheckBoxCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(MibelixPassword), new PropertyMetadata(true, OnCheckBoxCheckedChangedEvent));

        public MibelixPassword()
        {
            try
            {
                InitializeComponent();
                // Changing the value from the default true to false fires
                // OnCheckBoxCheckedChangedEvent, which unchecks chkShowPass. The string
                // constructor skips this step, so its property keeps the default and no callback
                // reaches the check box.
                this.SetValue(CheckBoxCheckedProperty, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MibelixPassword()");
            }
        }

        public MibelixPassword(string CheckText)
        {
            try
            {
               InitializeComponent();
               chkShowPass.Content = CheckText;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MibelixPassword(bool)");
            }
        }

        private static void OnCaptionVisibilityChangedEvent(object obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                MibelixPassword control = obj as MibelixPassword;
                // Collapsed rather than Hidden, so a hidden check box takes no layout space.
                if ((bool)e.NewValue) control.chkShowPass.Visibility = Visibility.Visible;
                else control.chkShowPass.Visibility = Visibility.Collapsed;
            }
            catch
            {
            }
        }

        private static void OnCheckBoxCheckedChangedEvent(object obj, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                MibelixPassword control = obj as MibelixPassword;
                // Only the check mark is updated here; the visible box is swapped by
                // chkShowPass_Click, not by this callback.
                control.chkShowPass.IsChecked = (bool)e.NewValue;
            }
            catch
            {
            }

        }

        /// <summary>
        /// Shows the full exception text and sets Handled so the dispatcher does not pass the
        /// exception on.
        /// </summary>
        void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string errorMessage = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(errorMessage, "MibelixPassword", MessageBoxButton.OK, MessageBoxImage.Error);

            e.Handled = true;
        }

        public void SetFocus()
        {
            // Focus goes to whichever of the two boxes is currently visible.
            if (chkShowPass.IsChecked.Value)
                txtPass1.Focus();
            else
                Pass1.Focus();
        }

        public bool CheckBoxVisible
        {
            get { return (bool)GetValue(CheckBoxVisibleProperty); }
            set { SetValue(CheckBoxVisibleProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(CheckBoxCheckedProperty); }
            set
            {
                try
                {
                    SetValue(CheckBoxCheckedProperty, value);
                    chkShowPass.IsChecked = value;
                    // Called with null arguments to run the same swap and CheckBoxClicked
                    // notification that a user click would.
                    chkShowPass_Click(null, null);
                 }
                catch
                {
                }
            }
        }

        public string Password
        {
            get
            {
                // The plain box is returned as typed, while the masked one is trimmed; for example
                // " abc " gives " abc " when shown and "abc" when masked.
                if (chkShowPass.IsChecked.Value)
                    return txtPass1.Text;
                else
                    return Pass1.Password.Trim();

            }
            set
            {
                // Both boxes get the value, so it survives a later toggle in either direction.
                this.txtPass1.Text = value;
                Pass1.Password = value;
            }
        }

        public string CheckBoxCaption
        {
            get { return chkShowPass.Content.ToString(); }
            set { chkShowPass.Content = value; }
        }

        public int MaxLength
        {
            // Reads only txtPass1; this works because the setter keeps both boxes at the same
            // limit.
            get { return this.txtPass1.MaxLength; ; }
            set
            {
                this.txtPass1.MaxLength = value;
                this.Pass1.MaxLength = value;
            }
        }

        public int SelectionStart
        {
            get { return this.txtPass1.SelectionStart; }
            set
            {
                this.txtPass1.SelectionStart = value;
                // Places the caret in the masked box too and selects one character from there.
                SetSelection(this.Pass1, value, 1);
            }
        }

        void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // PasswordBox has no public Select, so the non-public Select(start, length) is looked
            // up and invoked through reflection.
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }

        public static CustomPopupPlacementCallback SimplePlacementCallback
        {
            get { return new CustomPopupPlacementCallback(GetSimplePlacement); }
        }

        /// <summary>
        /// Returns a single placement at the target's top-left corner and ignores the sizes and
        /// offset passed in; on an exception it shows the message and returns null.
        /// </summary>
        public static CustomPopupPlacement[] GetSimplePlacement(Size popupSize, Size targetSize, Point offset)
        {
            try
            {
                CustomPopupPlacement placement = new CustomPopupPlacement();
                placement.Point = new Point(0, 0);
                placement.PrimaryAxis = PopupPrimaryAxis.None;
                return new CustomPopupPlacement[] { placement };
            }
            catch (Exception ex)
            {
                MessageBox.Show("MIBELIXPassword Placement: " + Environment.NewLine + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Raised after each swap with the new checked state.
        /// </summary>
        public event CheckBoxClickEventHandler CheckBoxClicked;
        public delegate void CheckBoxClickEventHandler(bool bChecked);


        private void chkShowPass_Click(object sender, RoutedEventArgs e)
        {
            bool bShow = chkShowPass.IsChecked.Value;
            if (bShow)
            {
                // The text is copied before the visibility changes, so the value carries over into
                // the box that becomes visible.
                this.txtPass1.Text = Pass1.Password;
                this.txtPass1.Visibility = Visibility.Visible;
                this.Pass1.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Pass1.Password = txtPass1.Text;
                this.txtPass1.Visibility = Visibility.Collapsed;
                this.Pass1.Visibility = Visibility.Visible;
            }
            if (CheckBoxClicked != null)
                CheckBoxClicked(bShow);
        }
    }
}
