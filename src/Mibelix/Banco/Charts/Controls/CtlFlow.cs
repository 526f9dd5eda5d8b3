/*
 * Shows a horizontal row of LabelItem controls in a flow panel that scrolls while the mouse rests
 * over one of two edge picture boxes, whose timers move the scroll position 20 pixels every 80 ms.
 * Items come in through Add, which hooks each LabelItem's click to CtlFlow_labelClicked; a click
 * clears every selection, marks the clicked item and raises selectionChanged. Setting
 * SelectedControl marks the item without clearing the others, scrolls it into view and raises the
 * same event. Callers call AllAdded after adding items so that the next Paint hides the scroll bar
 * and repaints the panel.
 */
using Mibelix.Banco.Charts.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Mibelix.Banco.Charts.Controls
{
    /// <summary>
    /// FlowLayoutPanel zum anzeigen der LabelItems
    /// </summary>
    public partial class CtlFlow : UserControl
    {
        #region EVENTS

        /// <summary>
        /// Raised with the selected item as the sender, both after a click and after
        /// SelectedControl is set.
        /// </summary>
        public event SelectionChangedEventHandler selectionChanged;
        public delegate void SelectionChangedEventHandler(object sender);

        #endregion

        #region PRIVATE FIELDS

        /// <summary>
        /// Pixels moved per timer tick; with the 80 ms interval from init this comes to about 250
        /// pixels per second.
        /// </summary>
        private const int _SCROLL_WIDTH = 20;

        /// <summary>
        /// Edge box colour while the mouse is outside it; _colEnter is used while the mouse is over
        /// it.
        /// </summary>
        private Color _colLeave = Color.FromArgb(153, 180, 209);
        private Color _colEnter = Color.FromArgb(185, 209, 234);
        /// <summary>
        /// Set by AllAdded and cleared again by the next Paint.
        /// </summary>
        private bool _firstPaint = false;
        private LabelItem _selectedItem = null;

        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Liefert das selektierte Control
        /// </summary>
        public Control SelectedControl
        {
            // Null until an item has been clicked or assigned.
            get => _selectedItem;
            set
            {
                // A null value is ignored: the selection stays as it was and no event is raised.
                if (value != null)
                {
                    // The cast throws InvalidCastException for anything that is not a LabelItem.
                    _selectedItem = (LabelItem)value;
                    _selectedItem.Selected = true;
                    // Scrolls before raising the event, so handlers see the item in view.
                    this.ScrollControlToVisible(_selectedItem);
                    
                    raiseSelectionChangedEvent(_selectedItem);

                }
            }
        }
        /// <summary>
        /// Anzahl der bereits vorhandenen Objekte
        /// </summary>
        public int ItemCount { get => flowPanel.Controls.Count; }

        # endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Konstruktor
        /// </summary>
        public CtlFlow()
        {
            this.InitializeComponent();

            this.init();

        }
        /// <summary>
        /// scrollt bis zum übergebenen Control
        /// </summary>
        public void ScrollControlToVisible(Control ctl)
        {
            // Stays -1 when ctl is not in the panel.
            var indexItem = -1;
            for (int i = 0; i < flowPanel.Controls.Count; i++)
            {
                if (flowPanel.Controls[i].Equals(ctl))
                {
                    indexItem = i;
                    break;
                }

            }

            // Takes this item's width plus margins as every item's width.
            int widthOfLabelItem = ctl.Width + ctl.Margin.Left + ctl.Margin.Right;

            // Integer division gives how many whole items fit in the visible panel width.
            var itemOnPage = flowPanel.Width / widthOfLabelItem;

            // Places the item at the right edge: panel 711, item 100+3+3=106 gives 6 per page, so
            // index 10 yields 106*(10-6+1)=530.
            int xOffset = widthOfLabelItem * (indexItem - itemOnPage + 1);

            // The setter takes a positive offset, while reading AutoScrollPosition returns a
            // negative X.
            this.flowPanel.AutoScrollPosition = new Point(xOffset, 0);

        }


        /// <summary>
        /// Control zur FlowLayoutPanel hinzufügen
        /// </summary>
        public void Add(Control ctl)
        {
            // Added before addRegionToCtl is called on it.
            flowPanel.Controls.Add(ctl);

            // Other control types are added but get no click handler.
            if (ctl is LabelItem)
            {
                ((LabelItem)ctl).addRegionToCtl();
                ((LabelItem)ctl).labelClicked += CtlFlow_labelClicked;
            }

        }
        /// <summary>
        /// erst nach dem Einfügen hinzufügen sonst bleiben die PictureBox im LabelItem eingeblendet
        /// </summary>
        public void AllAdded()
        {
            _firstPaint = true;
        }
        /// <summary>
        /// Control an bestimmter Position ermitteln
        /// </summary>
        public Control getControl(int pos)
        {
            // An index outside the collection throws ArgumentOutOfRangeException.
            return flowPanel.Controls[pos];
        }
        /// <summary>
        /// Control mit passendem Style ermitteln
        /// </summary>
        public Control getControl(EnumChartStyles style)
        {
            // The foreach casts every child to LabelItem and returns the first item with a
            // matching style, or null when none matches.
            foreach (LabelItem item in flowPanel.Controls)
            {
                if (item.StyleType.Equals(style))
                {
                    return item;
                }

            }
            return null;

        }
        /// <summary>
        /// Control mit passendem Typ ermitteln
        /// </summary>
        public Control getControl(EnumDiagrammType type)
        {
            // Same search as the style overload, matched on DiagrammType.
            foreach (LabelItem item in flowPanel.Controls)
            {
                if (item.DiagrammType.Equals(type))
                {
                    return item;
                }

            }
            return null;

        }
        /// <summary>
        /// alle LabelItems in FlowLayoutPanel zurücksetzen
        /// </summary>
        public void resetSelection()
        {

            // Children that are not LabelItems are skipped.
            foreach (Control ctl in flowPanel.Controls)
            {
                if (ctl is LabelItem)
                {
                    ((LabelItem)ctl).Selected = false;
                }
            }

        }
        /// <summary>
        /// LabelItem selektieren
        /// </summary>
        public void selectLabelItem(Control ctl)
        {
            // Non-LabelItems are ignored.
            if (ctl is LabelItem)
            {
                ((LabelItem)ctl).setSelected();
            }

        }
        /// <summary>
        /// Control aus FlowLayoutPanel entfernen
        /// </summary>
        public void removeControl(Control ctl)
        {
            // A control not in the panel is ignored.
            if (flowPanel.Controls.Contains(ctl))
            {
                flowPanel.Controls.Remove(ctl);

            }
        }
        /// <summary>
        /// die Anzahl der LabelItems in FlowLayoutPanel ermitteln
        /// </summary>
        public int countItems()
        {
            // Same value as ItemCount.
            return flowPanel.Controls.Count;

        }

        #endregion


        #region SCROLLING
        private void timRight_Tick(object sender, EventArgs e)
        {

                // AutoScrollPosition.X reads negative, so Math.Abs turns it into the positive
                // offset the setter expects: a reading of -100 sets 120.
                flowPanel.AutoScrollPosition = new Point(Math.Abs(flowPanel.AutoScrollPosition.X)
                                                                           + _SCROLL_WIDTH, 0);
            

        }

        private void timLeft_Tick(object sender, EventArgs e)
        {
            
                // Same conversion as in timRight_Tick, stepping 20 pixels back: a reading of -100
                // sets 80.
                flowPanel.AutoScrollPosition = new Point(Math.Abs(flowPanel.AutoScrollPosition.X)
                                                                           - _SCROLL_WIDTH, 0);
          
        }
        #endregion

        #region EVENTHANDLING

        private void picRight_MouseLeave(object sender, EventArgs e)
        {
            picRight.BackColor = _colLeave;
            picRight.BorderStyle = BorderStyle.None;
            // Scrolling lasts only while the mouse stays over the box.
            timRight.Enabled = false;
        }

        private void picRight_MouseEnter(object sender, EventArgs e)
        {
            picRight.BackColor = _colEnter;
            picRight.BorderStyle = BorderStyle.FixedSingle;
            timRight.Enabled = true;
        }

        private void picLeft_MouseLeave(object sender, EventArgs e)
        {
            picLeft.BackColor = _colLeave;
            picLeft.BorderStyle = BorderStyle.None;
            timLeft.Enabled = false;
        }

        private void picLeft_MouseEnter(object sender, EventArgs e)
        {
            flowPanel.AutoScroll = false;
            picLeft.BackColor = _colEnter;
            picLeft.BorderStyle = BorderStyle.FixedSingle;
            timLeft.Enabled = true;
        }

        private void CtlFlow_labelClicked(object sender)
        {
            // Clearing first leaves at most one item selected after a click.
            resetSelection();

            // If the sender is not a LabelItem, all items stay cleared and no event is raised.
            if (sender is LabelItem)
            {
                ((LabelItem)sender).Selected = true;
                _selectedItem = (LabelItem)sender;

                raiseSelectionChangedEvent(_selectedItem);
            }
        }

        /// <summary>
        /// Every paint keeps AutoScroll off and the scroll bar hidden; the first paint after
        /// AllAdded also invalidates the panel once.
        /// </summary>
        private void CtlFlow_Paint(object sender, PaintEventArgs e)
        {
            if (_firstPaint)
            {
                flowPanel.AutoScroll = false;
                flowPanel.HorizontalScroll.Visible = false;
                flowPanel.Invalidate();
                _firstPaint = false;
            }

            flowPanel.AutoScroll = false;
            flowPanel.HorizontalScroll.Visible = false;

        }

        #endregion

        #region helper

        /// <summary>
        /// Runs after InitializeComponent and sets some values the designer already set, plus the
        /// timer intervals and the initial colours.
        /// </summary>
        private void init()
        {
            picRight.BackgroundImage = Mibelix.Banco.Charts.Properties.Resources.tile_right_orange;
            picLeft.BackgroundImage = Mibelix.Banco.Charts.Properties.Resources.tile_left_orange;

            flowPanel.AutoScroll = true;
            flowPanel.HorizontalScroll.Visible = false;

            this.timLeft.Interval = 80;
            this.timRight.Interval = 80;

            picLeft.BackColor = this._colLeave;
            picRight.BackColor = this._colLeave;

            // Hooks mouse, timer and Paint handlers here rather than in the designer code.
            addEventHandler();

        }

        private void addEventHandler()
        {
            picLeft.MouseEnter += new EventHandler(picLeft_MouseEnter);
            picLeft.MouseLeave += new EventHandler(picLeft_MouseLeave);

            picRight.MouseEnter += new EventHandler(picRight_MouseEnter);
            picRight.MouseLeave += new EventHandler(picRight_MouseLeave);

            timLeft.Tick += new EventHandler(timLeft_Tick);
            timRight.Tick += new EventHandler(timRight_Tick);

            this.Paint += new PaintEventHandler(CtlFlow_Paint);
        }


        /// <summary>
        /// Passes the selected control as the sender; the null check skips the call when nothing is
        /// subscribed.
        /// </summary>
        protected virtual void raiseSelectionChangedEvent(Control ctl)
        {
            if (selectionChanged != null)
            {
                selectionChanged(ctl);
            }

        }
        #endregion
    }

}
