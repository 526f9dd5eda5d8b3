/*
 * Summary pop-up for a transaction page that shows a heading plus incoming, outgoing and total
 * amounts with the account currency appended. Update fills the labels and opens the pop-up: bdDrop
 * is moved into a PopupAdorner and animated to a height of 100. Leaving it with the mouse or
 * clicking its close image collapses it. The close image also sets bCollapsed, which blocks
 * further Update calls until CollapseOptions clears it. A move image raises BtnMoveClicked, and
 * MoveImage chooses which corner arrow it shows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Grids
{
    /// <summary>
    /// Interaktionslogik für ExpandableSum.xaml
    /// </summary>
    public partial class ExpandableSum : UserControl
    {
        /// <summary>
        /// Raised when the move image is clicked; the handler receives the mouse event args.
        /// </summary>
        public event EventHandler BtnMoveClicked;

        public Uri uriObenRechts = new Uri("pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Grids/Resources/oben_rechts.png", UriKind.Absolute);
        public Uri uriObenLinks = new Uri("pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Grids/Resources/oben_links.png", UriKind.Absolute);
        public Uri uriUntenRechts = new Uri("pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Grids/Resources/unten_rechts.png", UriKind.Absolute);
        public Uri uriUntenLinks = new Uri("pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Grids/Resources/unten_links.png", UriKind.Absolute);
        /// <summary>
        /// True once Expand got the pop-up shown; CollapseOptions only animates when it is set.
        /// </summary>
        private bool mExpanded = false;
        /// <summary>
        /// Suffix appended directly to each amount, so it carries its own leading space; each
        /// Update replaces it with its Waehrung argument.
        /// </summary>
        private string KontoWahrung = " EUR";
        private MibelixOption.mibelixPages page = MibelixOption.mibelixPages.Ums;
        /// <summary>
        /// Set by the close image; while true, Update ignores new sums so the pop-up stays closed.
        /// </summary>
        private bool bCollapsed = false;

        /// <summary>
        /// Paints the heading in the colour of the current page, the transactions page by default.
        /// </summary>
        public ExpandableSum()
        {            
            InitializeComponent();
            spTop.Background = MibelixOption.GetPageColor(page);
            this.lblTop.Background = MibelixOption.GetPageColor(page);
            lblTop.Foreground = Brushes.White;
        }

        /// <summary>
        /// Stores the currency and, if bMargin is true, moves the control to mrgn before showing
        /// the sums; does nothing at all while bCollapsed is set.
        /// </summary>
        public void Update(string sTop, string sEin, string sAus, string sSum, Thickness mrgn, bool bMargin, string Waehrung)
        {
            if (bCollapsed)
                return;
            KontoWahrung = Waehrung;
            if (bMargin)
                this.Margin = mrgn;
            ShowSums(sTop, sEin, sAus, sSum);
        }

        private void ShowSums(string sTop, string sEin, string sAus, string sSum)
        {
            this.lblTop.Content = "Summierung: " + sTop;
            this.lblEin.Content = sEin + KontoWahrung;
            this.lblAus.Content = sAus + KontoWahrung;
            this.lblSum.Content = sSum + KontoWahrung;
            // Any "-" anywhere in the total text, e.g. "-12,50", turns it red; the check is on the
            // text, not on a parsed number.
            lblSum.Foreground = sSum.IndexOf("-") > -1 ? Brushes.Red : Brushes.Black;
            Expand();
        }

        public void ExpandOptions()
        {
            Expand();
        }

        public MibelixOption.mibelixPages Page
        {
            set
            {
                page = value;
                spTop.Background = MibelixOption.GetPageColor(page);
                lblTop.Background = MibelixOption.GetPageColor(page); 
            }
        }

        /// <summary>
        /// Write-only: 0 shows the top right, 1 the top left, 2 the bottom left and 3 the bottom
        /// right image, each time built as a new BitmapImage between BeginInit and EndInit.
        /// </summary>
        public int MoveImage
        {
            set
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                switch (value)
                {
                    case 0:
                        image.UriSource = uriObenRechts;
                        break;
                    case 1:
                        image.UriSource = uriObenLinks;
                        break;
                    case 2:
                        image.UriSource = uriUntenLinks;
                        break;
                    case 3:
                        image.UriSource = uriUntenRechts;
                        break;
                }
                image.EndInit();
                imgMove.Source = image;
            }
        }

        /// <summary>
        /// Collapses only a shown pop-up but always clears bCollapsed, so the next Update shows
        /// sums again even after the user closed it.
        /// </summary>
        public void CollapseOptions()
        {
            if (mExpanded)
                Collapse();
            bCollapsed = false;
        }

        #region Private Methods

        /// <summary>
        /// Returns at once while the pop-up is visible, so repeated Update calls only change the
        /// labels; any exception while showing leaves mExpanded false.
        /// </summary>
        private void Expand()
        {
            if (bdDrop.Visibility == Visibility.Visible)
                return;

            try
            {
                this.RenderTransformOrigin = new Point(0.5, 0.5);
                bdDrop.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                // The height goes to a fixed 100, not to the measured size.
                DoubleAnimation anim = new DoubleAnimation(0, 100, TimeSpan.FromSeconds(0.25), FillBehavior.Stop);

                // bdDrop must leave grdMain first because an element can have only one visual
                // parent.
                grdMain.Children.Remove(bdDrop);
                PopupAdorner popup = new PopupAdorner(this, bdDrop, new Vector(0, 0));
                bdDrop.Visibility = Visibility.Visible;
                popup.Show();
                bdDrop.BeginAnimation(UserControl.HeightProperty, anim);
                mExpanded = true;
            }
            catch
            {
                mExpanded = false;
            }
        }

        /// <summary>
        /// Clears mExpanded first, then shrinks the pop-up from its current height to 0 in 0.05 s
        /// and hides it when the animation ends, since FillBehavior.Stop would otherwise restore
        /// the height; exceptions are swallowed.
        /// </summary>
        private void Collapse()
        {
            mExpanded = false;
            try
            {
                DoubleAnimation anim = new DoubleAnimation(bdDrop.ActualHeight, 0, TimeSpan.FromSeconds(0.05), FillBehavior.Stop);

                anim.Completed += new EventHandler((s, ev) =>
                {
                    bdDrop.Visibility = Visibility.Hidden;
                });

                bdDrop.BeginAnimation(UserControl.HeightProperty, anim);
            }
            catch
            {
            }
        }

        #endregion Private Methods

        private void bdDrop_MouseLeave(object sender, MouseEventArgs e)
        {
            Collapse();
        }

        private void imgMove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (BtnMoveClicked != null)
            {
                BtnMoveClicked(this, e);
            }
        }

        private void imgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bCollapsed = true;
            Collapse();
        }

        /// <summary>
        /// The override cursor applies to the whole application, so the MouseLeave handler resets
        /// it to null.
        /// </summary>
        private void imgMove_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void imgMove_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
    }
}
