/*
 * Shows a selectable list of accounts with an optional search box, an "ALLE KONTEN" entry and an
 * add link. A caller fills the list with Clear and Add, then calls Show, which toggles the search
 * box, applies colours, shows a hint when the list is empty and appends the extra entries.
 * Selection runs both ways: the KontoID setter selects an item from code and can suppress the
 * SelectionChanged that follows through the shared mNoEvent flag, while a user selection stores
 * the id and raises KontoChanged. Search text only toggles each item's IsActive flag, and per-item
 * menu clicks and double-clicks are forwarded as events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.DockControls
{
    public partial class MibelixKontoListe : System.Windows.Controls.UserControl
    {
        public delegate void KontoChangedDel(int NewKontoId);
        public delegate void DoubleClickDel(int NewKontoId);
        public delegate void KontoAddDel();
        public delegate void MenuClickDel(string key, int kontoId);

        public event KontoChangedDel KontoChanged;
        public event DoubleClickDel DoubleClick;
        public event KontoAddDel KontoAdd;
        public event MenuClickDel MenuClick;

        /// <summary>
        /// The search box is shown once the list holds 10 or more items and hidden below that.
        /// </summary>
        private const int ANZ_SUCHBOX = 10;

        /// <summary>
        /// Id of the selected account: -1 at start matches no item, and 0 is the "ALLE KONTEN"
        /// entry inserted by Show.
        /// </summary>
        private int mKontoID = -1;
        /// <summary>
        /// The id held before KontoID was set to 0, so switching back to it from "ALLE KONTEN"
        /// raises no KontoChanged.
        /// </summary>
        private int mLastKontoID = -1;
        /// <summary>
        /// When true, the next SelectionChanged is swallowed and the flag is reset; because it
        /// starts true, the first selection change after construction raises nothing.
        /// </summary>
        private bool mNoEvent = true;
        /// <summary>
        /// Tracks whether the search box is currently shown; it starts true to match the initial
        /// layout.
        /// </summary>
        private bool mbSuchbox = true;

        public MibelixKontoListe()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Every new item starts active for the search filter and forwards its menu clicks to this
        /// control's MenuClick event; the search box and colours are updated only when Show runs.
        /// </summary>
        public void Add(string Konto, string Saldo, int KontoId, ImageSource Icon, string SaldoStand, string Iban, bool IsBold, bool IsEnabled)
        {
            MibelixKontoInfo info = new MibelixKontoInfo();
            info.KontoName = Konto;
            info.Saldo = Saldo;
            info.KontoId = KontoId;
            info.Icon = Icon;
            info.Stand = SaldoStand;
            info.IsActive = true;
            info.IBAN = Iban;
            info.IsBold = IsBold;
            info.IsEnabled = IsEnabled;
            info.MenuClick += new MibelixKontoInfo.DelMenuClick(Info_MenuClick);

            lstKonten.Items.Add(info);
            info = null;

        }

        /// <summary>
        /// Entries that are not MibelixKontoInfo, such as the add link, are skipped.
        /// </summary>
        public void SetColors()
        {
            this.Background = Mibelix.Banco.Option.MibelixOption.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.lightGray);
            this.Foreground = Mibelix.Banco.Option.MibelixOption.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.darkBlue);
            lstKonten.Background = this.Background;

            for (int i = 0; i < lstKonten.Items.Count; i++)
            {
                MibelixKontoInfo info = lstKonten.Items[i] as MibelixKontoInfo;
                if (info != null)
                {
                    info.Background = this.Background;
                    info.Foreground = this.Foreground;
                }
            }
        }

        /// <summary>
        /// Counts every item present at that moment. Show calls this before adding its own entries,
        /// so they do not count on that call: 9 accounts hide the box with no margin, while 12 show
        /// it and push the list down 24 pixels to make room.
        /// </summary>
        private void SetSuchBox()
        {
            if (mbSuchbox)
            {
                if (lstKonten.Items.Count < ANZ_SUCHBOX)
                {
                    lstKonten.Margin = new Thickness(0);
                    grdSuche.Visibility = Visibility.Collapsed;
                    mbSuchbox = false;
                }
            }
            else
            {
                if (lstKonten.Items.Count >= ANZ_SUCHBOX && !mbSuchbox)
                {
                    mbSuchbox = true;
                    lstKonten.Margin = new Thickness(0, 24, 0, 0);
                    grdSuche.Visibility = Visibility.Visible;
                }
            }
        }

        private void Info_MenuClick(string key, int kontoId)
        {
            if (MenuClick != null) MenuClick(key, kontoId);
        }

        /// <summary>
        /// Only the items are removed; KontoID, the remembered last id, the search text and the
        /// search box state stay as they are.
        /// </summary>
        public void Clear()
        {
            lstKonten.Items.Clear();
        }

        /// <summary>
        /// Each call adds another "ALLE KONTEN" entry and another link to whatever is already in
        /// the list, so Clear and Add are expected to come before it.
        /// </summary>
        public void Show(bool showAddLink, bool showAllKonten, ImageSource AlleKontenIcon)
        {
            SetSuchBox();
            SetColors();
            if (lstKonten.Items.Count == 0)
            {
                lstKonten.Visibility = Visibility.Hidden;
                spHinweis.Visibility = Visibility.Visible;
            }
            else
            {
                lstKonten.Visibility = Visibility.Visible;
                spHinweis.Visibility = Visibility.Hidden;

                // Only added for two or more accounts. Its KontoId of 0 is what KontoID = 0
                // selects, and it has no menu-click wiring.
                if (showAllKonten && lstKonten.Items.Count > 1)
                {
                    MibelixKontoInfo info = new MibelixKontoInfo();
                    info.KontoName = "ALLE KONTEN";
                    info.Saldo = "";
                    info.IBAN = "";
                    info.Stand = "";
                    info.KontoId = 0;
                    info.Icon = AlleKontenIcon;
                    info.IsActive = true;
                    lstKonten.Items.Insert(0, info);

                }

                // The link is a TextBlock item, so the selection, search, colour and text loops,
                // which look only at MibelixKontoInfo, all skip it.
                if (showAddLink)
                {
                    System.Windows.Documents.Hyperlink lnk = new System.Windows.Documents.Hyperlink();
                    lnk.Inlines.Add("Konto hinzufügen");
                    lnk.Click += new RoutedEventHandler(Lnk_Click);
                    TextBlock tbLnk = new TextBlock();
                    tbLnk.Margin = new Thickness(0, 5, 0, 0);
                    tbLnk.HorizontalAlignment = HorizontalAlignment.Center;
                    tbLnk.Inlines.Add(lnk);
                    lstKonten.Items.Add(tbLnk);
                }
            }
        }

        private void Lnk_Click(object sender, RoutedEventArgs e)
        {
            if (KontoAdd != null)
            {
                KontoAdd();
            }
        }

        /// <summary>
        /// Traced: with 5 selected, setting 5 again is silent. Setting 0 records 5 as the last id,
        /// and the selection change raises KontoChanged(0) unless mNoEvent is still set from
        /// construction. From 0, setting 5 is silent again. Any other new id raises KontoChanged
        /// through SelectionChanged. The flag is reset afterwards because a silent set that changes
        /// no selection would otherwise leave it true and swallow the user's next click.
        /// </summary>
        public int KontoID
        {
            set
            {
                bool suppress = false;
                if (value == mKontoID)
                {
                    mNoEvent = true;
                    suppress = true;
                }
                else if (mKontoID == 0 && value == mLastKontoID)
                {
                    mNoEvent = true;
                    suppress = true;
                }

                if (value == 0 && mKontoID != 0)
                {
                    mLastKontoID = mKontoID;
                }

                mKontoID = value;

                SelectItem();
                if (suppress)
                {
                    mNoEvent = false;
                }
            }
            get
            {
                return mKontoID;
            }
        }

        /// <summary>
        /// The id is written to the field directly, not through the KontoID setter, so mLastKontoID
        /// is not updated. SelectByClick is only ever set to true, so SelectItem always runs here
        /// to sync the items' Selected flags. A null selection or the link TextBlock raises
        /// nothing.
        /// </summary>
        private void lstKonten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mNoEvent)
            {
                mNoEvent = false;
            }
            else
            {

                MibelixKontoInfo info = lstKonten.SelectedItem as MibelixKontoInfo;
                if (info != null)
                {
                    mKontoID = info.KontoId;
                    if (SelectByClick)
                    {
                        SelectItem();
                    }

                    if (KontoChanged != null)
                    {
                        KontoChanged(this.KontoID);
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring match on KontoName; blank or whitespace text reactivates all
        /// items. "ALLE KONTEN" is filtered too, so typing "GIRO" deactivates it.
        /// </summary>
        private void txtSuche_TextChanged(object sender, TextChangedEventArgs e)
        {
            string txt = txtSuche.Text.Trim().ToUpper();

            foreach (object itm in lstKonten.Items)
            {
                MibelixKontoInfo info = itm as MibelixKontoInfo;

                if (info != null)
                {
                    if (txt == "" || info.KontoName.ToUpper().Contains(txt))
                    {
                        info.IsActive = true;
                    }
                    else
                    {
                        info.IsActive = false;
                    }

                }
            }
        }

        private void btnSuche_Click(object sender, RoutedEventArgs e)
        {
            // Emptying the text fires TextChanged, which reactivates every item.
            txtSuche.Text = "";
        }

        /// <summary>
        /// If several items share the id, each is marked Selected and the last one becomes
        /// SelectedItem; errors while selecting or scrolling are ignored.
        /// </summary>
        private void SelectItem()
        {
            for (int i = 0; i < lstKonten.Items.Count; i++)
            {
                MibelixKontoInfo info = lstKonten.Items[i] as MibelixKontoInfo;
                if (info != null)
                {
                    if (info.KontoId == mKontoID)
                    {
                        try
                        {
                            lstKonten.SelectedItem = info;
                            lstKonten.ScrollIntoView(info);
                            info.Selected = true;
                        }
                        catch
                        {
                        }
                    }
                    else if (info.Selected)
                    {
                        info.Selected = false;
                        if (lstKonten.SelectedItem == info)
                        {
                            // Clearing SelectedItem raises SelectionChanged, which would reset
                            // mNoEvent; saving and restoring the flag keeps a pending suppression
                            // for the selection this loop makes next.
                            bool noEvent = mNoEvent;
                            lstKonten.SelectedItem = null;
                            mNoEvent = noEvent;
                        }
                    }
                }
            }
            SelectByClick = true;
        }
        private bool SelectByClick = true;

        /// <summary>
        /// Only the first item with that id is updated; an unknown id changes nothing.
        /// </summary>
        public void SetText(int kontoID, string Text, bool bold)
        {
            for (int i = 0; i < lstKonten.Items.Count; i++)
            {
                MibelixKontoInfo info = lstKonten.Items[i] as MibelixKontoInfo;
                if (info != null)
                {
                    if (info.KontoId == kontoID)
                    {
                        info.KontoName = Text;
                        info.IsBold = bold;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Raised only when the clicked element's visual parent is neither a Control nor a
        /// scrollbar Thumb, so double-clicks on the scrollbar are ignored. It sends the current
        /// mKontoID, not the id of the item under the pointer.
        /// </summary>
        private void LstKonten_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.Windows.DependencyObject obj = System.Windows.Media.VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource);
            if (!(obj is Control) && !(obj.GetType() == typeof(System.Windows.Controls.Primitives.Thumb)) )
            {
                if (DoubleClick != null)
                {
                    DoubleClick(mKontoID);
                }
            }
        }
    }
}
