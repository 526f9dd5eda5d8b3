/*
 * Shows the chosen account's name, icon, balance and balance date in a header, with a drop-down
 * list of every account added through Add. A left click toggles the drop-down. ExpandBorder takes
 * bdDrop out of grdMain, shows it through a PopupAdorner 29 units below the header and animates
 * its height open. CollapseBorder animates it shut and then collapses it. Picking a list entry
 * copies its data into the header and raises KontoChanged with the new id. mWinHeight starts at 0,
 * so WindowHeight must be set before expanding, or the 130 minimum applies.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.DockControls {
    public partial class MibelixKontoHeader {
        public delegate void KontoChangedDel(int NewKontoId);
        /// <summary>
        /// Raised only from a list selection by the user; setting KontoId from code updates the
        /// header without firing it.
        /// </summary>
        public event KontoChangedDel KontoChanged;

        private bool mIsSelected = false;
        private double mWinHeight = 0;
        private int mKontoId = 0;

        public MibelixKontoHeader() {
            InitializeComponent();
        }

        /// <summary>
        /// Entries appear in call order. Duplicate ids are not checked, and the KontoId setter
        /// takes the first match.
        /// </summary>
        public void Add(string Konto, string Saldo, int KontoId, ImageSource Icon, string SaldoStand) {
            MibelixKontoInfo KontoInfo = new MibelixKontoInfo();
            KontoInfo.KontoName = Konto;
            KontoInfo.Saldo = Saldo;
            KontoInfo.KontoId = KontoId;
            KontoInfo.Icon = Icon;
            KontoInfo.Stand = SaldoStand;

            lstKonten.Items.Add(KontoInfo);
            KontoInfo = null;
        }

        public void Clear() {
            lstKonten.Items.Clear();
        }

        public System.Windows.Media.ImageSource Icon {
            get { return imgIcon.Source; }
            set { imgIcon.Source = value; }
        }

        /// <summary>
        /// Changes only when the value differs and a list item with that id exists. An unknown id,
        /// or one set before Add, leaves both the header and mKontoId unchanged.
        /// </summary>
        public int KontoId {
            get { return mKontoId; }
            set {
                if (value != mKontoId) {
                    // Speichern
                    foreach (MibelixKontoInfo item in lstKonten.Items) {
                        if (item.KontoId == value) {
                            KontoName = item.KontoName;
                            Icon = item.Icon;
                            Saldo = item.Saldo;
                            this.Stand = item.Stand;
                            mKontoId = value;
                            break;
                        }
                    }
                }
            }
        }

        public string KontoName {
            get { return tbKonto.Text; }
            set { tbKonto.Text = value; }
        }

        public string Saldo {
             get { return tbSaldo.Text; }
            set { tbSaldo.Text = value; }
        }

        public string Stand {
             get { return tbStand.Text; }
            set { tbStand.Text = value; }
        }

        public double WindowHeight {
            set { mWinHeight = value; }
        }

        private void UserControl_MouseLeftButtonDown (object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (bdDrop.Visibility == Visibility.Visible) {
                CollapseBorder(bdDrop);
            }
            else
                ExpandBorder();
        }

        private void bdDrop_MouseLeave (object sender, System.Windows.Input.MouseEventArgs e) {
            Border b = sender as Border;
            if (b != null) {
                CollapseBorder(b);
            }
        }

        private void ExpandBorder() {
            // The drop border takes the full header width, while panel and list are 40 narrower
            // and capped at 500: a 300-wide header gives 260, and a 700-wide one gives 500.
            bdDrop.Width = bdMain.ActualWidth;

            double MaxWidth = bdMain.ActualWidth - 40;
            if (MaxWidth > 500) MaxWidth = 500;

            spDrop.Width = MaxWidth;
            lstKonten.Width = MaxWidth;

            Point pos = bdMain.PointToScreen(new Point(0, 0));

            // The window height is raised to at least 130 and the list height is kept at zero or
            // more, so the heights below never go negative. For example, 130 gives a border of 80,
            // a panel of 60 and a list of 0.
            if (mWinHeight < 130) mWinHeight = 130;

            double newheight = mWinHeight - 50;

            spDrop.Height = newheight - 20;
            lstKonten.Height = Math.Max(0, newheight - 88);

            bdDrop.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // FillBehavior.Stop removes the animated height after the half second, so the border
            // falls back to its non-animated Height value.
            DoubleAnimation Anim = new DoubleAnimation(0, newheight, new Duration(TimeSpan.FromSeconds(0.5)), FillBehavior.Stop);

            // A WPF element can have only one visual parent, so bdDrop is taken out of grdMain
            // before the PopupAdorner is given it.
            grdMain.Children.Remove(bdDrop);
            PopupAdorner PAdorn = new PopupAdorner(this, bdDrop, new Vector(0, 29));
            bdDrop.Visibility = Visibility.Visible;
            PAdorn.Show();

            bdDrop.BeginAnimation(Border.HeightProperty, Anim);

        }

        private void CollapseBorder(Border b) {
            // Completed must set Collapsed, because FillBehavior.Stop would otherwise snap the
            // border back to its full height after the quarter second.
            DoubleAnimation Anim = new DoubleAnimation(b.ActualHeight, 0,
                   new Duration(TimeSpan.FromSeconds(0.25)), FillBehavior.Stop);
            Anim.Completed += delegate(object s, EventArgs ev) {
                b.Visibility = Visibility.Collapsed;
            };
            b.BeginAnimation(Border.HeightProperty, Anim);
        }

        private void lstKonten_SelectionChanged (object sender, SelectionChangedEventArgs e) {
            MibelixKontoInfo Info = lstKonten.SelectedItem as MibelixKontoInfo;
            if (Info != null) {
                CollapseBorder(bdDrop);
                KontoName = Info.KontoName;
                // Uses the header's Stand as it stands now. If the id differs, the KontoId setter
                // on the next line overwrites this text with the item's plain Saldo and sets
                // Stand.
                tbSaldo.Text = Info.Saldo + " Euro vom " + this.Stand;
                KontoId = Info.KontoId;
                Icon = Info.Icon;

                // Without the null check, raising the event with no subscriber would throw.
                if (KontoChanged != null) {
                    KontoChanged(KontoId);
                }
            }
        }
    }
}
