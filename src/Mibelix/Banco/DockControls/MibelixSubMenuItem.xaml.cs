/*
 * A single sub-menu entry that shows a title, marks its selected state through the border's Tag
 * ("1" or "0") and raises Click with its page on a left mouse press.
 */
using System.Windows.Media;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.DockControls {
    public partial class MibelixSubMenuItem {
        public delegate void ClickDel(MibelixOption.mibelixPages page);
        public event ClickDel Click;
        private bool mIsSelected = false;
        private Brush mBackground = Brushes.DarkBlue;
        private MibelixOption.mibelixPages mPage;

        public MibelixSubMenuItem() {
            InitializeComponent();
        }

        /// <summary>
        /// Only writes "1" or "0" into bord.Tag; it does not repaint the background itself.
        /// </summary>
        public bool IsSelected {
            get { return mIsSelected; }
            set {
                mIsSelected = value;
                if (value) {
                    bord.Tag = "1";
                }
                else {
                    bord.Tag = "0";
                }
            }
        }

        public string Key { get; set; }

        /// <summary>
        /// Paints bord with mBackground only if the item is already selected, so IsSelected must be
        /// set before Page for the brush to apply.
        /// </summary>
        public MibelixOption.mibelixPages Page {
            get { return mPage; }
            set {
                mPage = value;
                if (mIsSelected) bord.Background = mBackground;
            }
        }

        /// <summary>
        /// Both accessors read cX1_Brushes from the colour settings; the setter stores it in
        /// mBackground, the brush the Page setter paints with.
        /// </summary>
        public System.Windows.Media.Brush MyBackground {
            get { return MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.cX1_Brushes); }
            set { mBackground = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.cX1_Brushes); }
        }

        /// <summary>
        /// Sets the brush the Page setter uses for a selected item.
        /// </summary>
        public System.Windows.Media.Brush SelBackground {
            get { return mBackground; }
            set { mBackground = value;}
        }

        public string Text {
            get { return tbName.Text; }
            set { tbName.Text = value; }
        }

        /// <summary>
        /// Reports the stored page; with no subscriber the press does nothing.
        /// </summary>
        private void UserControl_MouseLeftButtonDown (object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (Click != null) {
                Click(mPage);
            }
        }
    }
}
