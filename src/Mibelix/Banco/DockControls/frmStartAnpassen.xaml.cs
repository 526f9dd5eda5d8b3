/*
 * A dialog for customising the "Uebersicht" start view, which is a set of DockBar entries stored
 * under KEY_START. On load, the five element checkboxes are ticked for bars that are not hidden,
 * and the two combo boxes get indices from the StartGrid1/StartGrid2 settings. Clicking one of six
 * template images frames it, stores its number in mVorlage and presets the checkboxes and combos.
 * OK, or a double click, calls SaveUebersicht. With a template chosen it gives each ticked element
 * a position, alignment and height and hides the rest; without one it only toggles visibility.
 * Both paths then save the combo indices.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Ribbon;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Interaktionslogik für frmStartAnpassen.xaml
    /// </summary>
    public partial class frmStartAnpassen : Window
    {
        public frmStartAnpassen()
        {
            InitializeComponent();
            // The dialog is tied to the global owner window, so it stays in front of it.
            Owner = Global.Owner;
        }
        /// <summary>
        /// Callers read this after Close: true only after OK or a template double click, which have
        /// already saved the layout.
        /// </summary>
        public bool Result = false;
        /// <summary>
        /// 0 means no template was chosen; 1 to 6 selects a layout in SetzeVorlage and a frame
        /// position in zeigeVorlage.
        /// </summary>
        private int mVorlage = 0;
        /// <summary>
        /// Group key shared by every DockBar lookup in this class, including the static
        /// ElementSichtbar.
        /// </summary>
        private const string KEY_START = "Uebersicht";
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            SaveUebersicht();
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        #region Vorlagen
        private void imgVorlage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both the frame and the template number are taken from the clicked image, so each
            // template image can use this same handler.
            Image img = sender as Image;
            if (img != null)
            {
                SetRahmenToImage(img);
                string key = img.Name;
                // The prefix "imgVorlage" is 10 characters long, so an image named imgVorlage3
                // yields "3" and selects template 3.
                int nr = MibelixProcs.StringToInt(key.Substring(10));
                WaehleVorlage(nr);
            }
        }
        #endregion
        #region Übersicht anzeigen

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Result = false;
            // Checkboxes are only ever set to true here, so an element that is hidden, or missing,
            // keeps the checkbox's initial XAML state.
            zeigeUebersicht();
            zeigeGrid(1, cboDaten1);
            zeigeGrid(2, cboDaten2);
            // Each opening starts with no template, and zeigeVorlage then hides the selection
            // frame.
            mVorlage = 0;
            zeigeVorlage();
        }

        private void zeigeUebersicht()
        {
            if (ElementSichtbar("Grafik"))
                chkGrafik.IsChecked = true;
            if (ElementSichtbar("Hinweise"))
                chkHinw.IsChecked = true;
            if (ElementSichtbar("Daten1"))
                chkDaten1.IsChecked = true;
            if (ElementSichtbar("Daten2"))
                chkDaten2.IsChecked = true;
            if (ElementSichtbar("Zahlung"))
                chkZahl.IsChecked = true;
        }

        private void SaveUebersicht()
        {
            // The template path reads the current checkboxes, so changes made after picking a
            // template still apply to the saved layout.
            if (mVorlage > 0)
            {
                SetzeVorlage();
            }
            else
            {
                // Konten has no checkbox and is always made visible in the plain visibility path.
                pSetzeElementSichtbar("Konten", true);
                pSetzeElementSichtbar("Grafik", (bool)chkGrafik.IsChecked);
                pSetzeElementSichtbar("Hinweise", (bool)chkHinw.IsChecked);
                pSetzeElementSichtbar("Daten1", (bool)chkDaten1.IsChecked);
                pSetzeElementSichtbar("Daten2", (bool)chkDaten2.IsChecked);
                pSetzeElementSichtbar("Zahlung", (bool)chkZahl.IsChecked);
            }
            // Indices are stored as strings. An empty selection (-1) is saved as "-1" and read
            // back as 0 by zeigeGrid's range check.
            MibelixOption.Setting.StartGrid1 = cboDaten1.SelectedIndex.ToString();
            MibelixOption.Setting.StartGrid2 = cboDaten2.SelectedIndex.ToString();
        }
        /// <summary>
        /// Changes only the visibility state and leaves position, alignment and height alone. A
        /// missing bar produces a message box, and the caller carries on with the next element.
        /// </summary>
        private void pSetzeElementSichtbar(string key, bool vis)
        {
            DockBar bar = MibelixOption.Serializer.DockBar(KEY_START, key);
            if (bar == null)
            {
                MessageBox.Show("Element " + key + " nicht gefunden", "StartAnpasen.ElementSichtbar");
            }
            else
            {
                DockState state = (DockState)bar.State;
                // Only the switch between Hidden and visible is handled. A bar in any other
                // non-hidden state keeps that state when vis is true.
                switch (state)
                {
                    case DockState.Hidden:
                        if (vis)
                            bar.State = (int)DockState.Normal;
                        break;
                    default:
                        if (!vis)
                            bar.State = (int)DockState.Hidden;
                        break;
                }
            }
        }

        /// <summary>
        /// Index 1 reads StartGrid1; any other value reads StartGrid2.
        /// </summary>
        private void zeigeGrid(int Index, ComboBox cbo)
        {
            string x;
            if (Index == 1)
                x = MibelixOption.Setting.StartGrid1;
            else
                x = MibelixOption.Setting.StartGrid2;
            int i = MibelixProcs.StringToInt(x);
            // Values outside 0 to 4 fall back to 0; for example, a stored "7" selects the first
            // entry.
            if (i < 0 || i > 4)
                i = 0;
            cbo.SelectedIndex = i;
        }
        #endregion


        private void SetzeVorlage()
        {
            // nr only goes up when an element is placed, so visible elements get consecutive
            // positions from 1 with no gaps. For template 1 with only Hinweise unticked: Konten 1,
            // Grafik 2, Zahlung 3, Daten1 4, and Hinweise is hidden.
            int nr = 1;
            // mVorlage values outside 1 to 6 match no case, so nothing is changed, not even
            // visibility.
            switch (mVorlage)
            {
                case 1:
                    pSetzeElement("Konten", nr++, DockAlign.Left, 10);
                    // In template 1 Daten2 is never placed: it is hidden when unticked and
                    // otherwise left as stored.
                    if (!((bool)chkDaten2.IsChecked)) pSetzeElementSichtbar("Daten2", false);
                    if (((bool)chkGrafik.IsChecked)) pSetzeElement("Grafik", nr++, DockAlign.Left, 10);
                    else pSetzeElementSichtbar("Grafik", false);
                    if (((bool)chkZahl.IsChecked)) pSetzeElement("Zahlung", nr++, DockAlign.Right, 10);
                    else pSetzeElementSichtbar("Zahlung", false);
                    if (((bool)chkDaten1.IsChecked)) pSetzeElement("Daten1", nr++, DockAlign.Right, 10);
                    else pSetzeElementSichtbar("Daten1", false);
                    if (((bool)chkHinw.IsChecked)) pSetzeElement("Hinweise", nr++, DockAlign.Right, 5);
                    else pSetzeElementSichtbar("Hinweise", false);
                    break;
                case 2:
                    pSetzeElement("Konten", nr++, DockAlign.Left, 10);
                    if (((bool)chkZahl.IsChecked)) pSetzeElement("Zahlung", nr++, DockAlign.Left, 10);
                    else pSetzeElementSichtbar("Zahlung", false);
                    if (((bool)chkGrafik.IsChecked)) pSetzeElement("Grafik", nr++, DockAlign.Left, 10);
                    else pSetzeElementSichtbar("Grafik", false);
                    if (((bool)chkDaten1.IsChecked)) pSetzeElement("Daten1", nr++, DockAlign.Right, 10);
                    else pSetzeElementSichtbar("Daten1", false);
                    if (((bool)chkDaten2.IsChecked)) pSetzeElement("Daten2", nr++, DockAlign.Left, 5);
                    else pSetzeElementSichtbar("Daten2", false);
                    if (((bool)chkHinw.IsChecked)) pSetzeElement("Hinweise", nr++, DockAlign.Right, 5);
                    else pSetzeElementSichtbar("Hinweise", false);
                    break;
                case 3:
                    pSetzeElement("Konten", nr++, DockAlign.Left, 10);
                    if (((bool)chkZahl.IsChecked)) pSetzeElement("Zahlung", nr++, DockAlign.Left, 10);
                    else pSetzeElementSichtbar("Zahlung", false);
                    if (((bool)chkGrafik.IsChecked)) pSetzeElement("Grafik", nr++, DockAlign.Left, 10);
                    else pSetzeElementSichtbar("Grafik", false);
                    if (((bool)chkDaten1.IsChecked)) pSetzeElement("Daten1", nr++, DockAlign.Right, 10);
                    else pSetzeElementSichtbar("Daten1", false);
                    if (((bool)chkDaten2.IsChecked)) pSetzeElement("Daten2", nr++, DockAlign.Right, 10);
                    else pSetzeElementSichtbar("Daten2", false);
                    if (((bool)chkHinw.IsChecked)) pSetzeElement("Hinweise", nr++, DockAlign.Right, 5);
                    else pSetzeElementSichtbar("Hinweise", false);
                    break;
                case 4:
                    // Templates 4 to 6 put Konten at the top; templates 1 to 3 put it on the left.
                    pSetzeElement("Konten", nr++, DockAlign.Top, 5);
                    if (((bool)chkDaten1.IsChecked)) pSetzeElement("Daten1", nr++, DockAlign.Left, 10);
                    else pSetzeElementSichtbar("Daten1", false);
                    if (((bool)chkZahl.IsChecked)) pSetzeElement("Zahlung", nr++, DockAlign.Right, 10);
                    else pSetzeElementSichtbar("Zahlung", false);
                    if (((bool)chkHinw.IsChecked)) pSetzeElement("Hinweise", nr++, DockAlign.Right, 5);
                    else pSetzeElementSichtbar("Hinweise", false);
                    if (((bool)chkDaten2.IsChecked)) pSetzeElement("Daten2", nr++, DockAlign.Left, 5);
                    else pSetzeElementSichtbar("Daten2", false);
                    if (((bool)chkGrafik.IsChecked)) pSetzeElement("Grafik", nr++, DockAlign.Right, 10);
                    else pSetzeElementSichtbar("Grafik", false);
                    break;
                case 5:
                    pSetzeElement("Konten", nr++, DockAlign.Top, 10);
                    if (((bool)chkDaten1.IsChecked)) pSetzeElement("Daten1", nr++, DockAlign.Left, 10);
                    else pSetzeElementSichtbar("Daten1", false);
                    if (((bool)chkZahl.IsChecked)) pSetzeElement("Zahlung", nr++, DockAlign.Right, 10);
                    else pSetzeElementSichtbar("Zahlung", false);
                    if (((bool)chkDaten2.IsChecked)) pSetzeElement("Daten2", nr++, DockAlign.Left, 10);
                    else pSetzeElementSichtbar("Daten2", false);
                    if (((bool)chkHinw.IsChecked)) pSetzeElement("Hinweise", nr++, DockAlign.Right, 5);
                    else pSetzeElementSichtbar("Hinweise", false);
                    if (((bool)chkGrafik.IsChecked)) pSetzeElement("Grafik", nr++, DockAlign.Bottom, 10);
                    else pSetzeElementSichtbar("Grafik", false);
                    break;
                case 6:
                    pSetzeElement("Konten", nr++, DockAlign.Top, 10);
                    if (((bool)chkDaten1.IsChecked)) pSetzeElement("Daten1", nr++, DockAlign.Left, 10);
                    else pSetzeElementSichtbar("Daten1", false);
                    if (((bool)chkDaten2.IsChecked)) pSetzeElement("Daten2", nr++, DockAlign.Left, 10);
                    else pSetzeElementSichtbar("Daten2", false);
                    if (((bool)chkGrafik.IsChecked)) pSetzeElement("Grafik", nr++, DockAlign.Right, 10);
                    else pSetzeElementSichtbar("Grafik", false);
                    if (((bool)chkZahl.IsChecked)) pSetzeElement("Zahlung", nr++, DockAlign.Right, 10);
                    else pSetzeElementSichtbar("Zahlung", false);
                    if (((bool)chkHinw.IsChecked)) pSetzeElement("Hinweise", nr++, DockAlign.Right, 5);
                    else pSetzeElementSichtbar("Hinweise", false);
                    break;
            }
        }

        /// <summary>
        /// Writes the full layout of one bar and sets its state to Normal, so a previously hidden
        /// element shows up again. A missing bar only produces a message box.
        /// </summary>
        private void pSetzeElement(string Key, int pos, DockAlign align, int hoehe)
        {
            DockBar bar = MibelixOption.Serializer.DockBar(KEY_START, Key);
            if (bar == null)
            {
                MessageBox.Show("Element " + Key + " nicht gefunden", "StartAnpasen.SetzeElement");
            }
            else
            {
                bar.Pos = pos;
                bar.Align = (int)align;
                bar.Height = hoehe;
                bar.State = (int)DockState.Normal;
            }
        }
        #region Vorlagen

        /// <summary>
        /// Only the frame is moved here; the checkboxes are left alone, so Window_Loaded can call
        /// this without overwriting the loaded visibility.
        /// </summary>
        private void zeigeVorlage()
        {
            if (mVorlage > 0)
            {
                switch (mVorlage)
                {
                    case 1:
                        SetRahmenToImage(imgVorlage1);
                        break;
                    case 2:
                        SetRahmenToImage(imgVorlage2);
                        break;
                    case 3:
                        SetRahmenToImage(imgVorlage3);
                        break;
                    case 4:
                        SetRahmenToImage(imgVorlage4);
                        break;
                    case 5:
                        SetRahmenToImage(imgVorlage5);
                        break;
                    case 6:
                        SetRahmenToImage(imgVorlage6);
                        break;
                }
            }
            else imgRahmen.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Sets mVorlage before the presets, so a later save uses the template path. The presets
        /// only suggest values, and the user can still change any checkbox before OK.
        /// </summary>
        private void WaehleVorlage(int Index)
        {
            mVorlage = Index;
            zeigeVorlage();
            switch (mVorlage)
            {
                case 1:
                    chkGrafik.IsChecked = true;
                    chkDaten1.IsChecked = true;
                    chkHinw.IsChecked = false;
                    chkZahl.IsChecked = true;
                    // Templates 1, 2, 4 and 5 leave cboDaten2 at its current selection.
                    cboDaten1.SelectedIndex = 0;
                    chkDaten2.IsChecked = false;
                    break;
                case 2:
                    chkGrafik.IsChecked = true;
                    chkDaten1.IsChecked = true;
                    chkHinw.IsChecked = false;
                    chkZahl.IsChecked = true;
                    cboDaten1.SelectedIndex = 0;
                    chkDaten2.IsChecked = false;
                    break;
                case 3:
                    chkGrafik.IsChecked = true;
                    chkDaten1.IsChecked = true;
                    chkHinw.IsChecked = false;
                    chkZahl.IsChecked = true;
                    cboDaten1.SelectedIndex = 0;
                    chkDaten2.IsChecked = true;
                    cboDaten2.SelectedIndex = 3;
                    break;
                case 4:
                    // Template 4 is the only preset that turns Grafik off.
                    chkGrafik.IsChecked = false;
                    chkDaten1.IsChecked = true;
                    chkHinw.IsChecked = true;
                    chkZahl.IsChecked = true;
                    cboDaten1.SelectedIndex = 1;
                    chkDaten2.IsChecked = false;
                    break;
                case 5:
                    chkGrafik.IsChecked = true;
                    chkDaten1.IsChecked = true;
                    chkHinw.IsChecked = false;
                    chkZahl.IsChecked = true;
                    chkDaten1.IsChecked = true;
                    cboDaten1.SelectedIndex = 0;
                    chkDaten2.IsChecked = false;
                    break;
                case 6:
                    chkGrafik.IsChecked = true;
                    chkDaten1.IsChecked = true;
                    chkHinw.IsChecked = false;
                    chkZahl.IsChecked = true;
                    // Combo indices set here stay inside zeigeGrid's 0 to 4 range.
                    cboDaten1.SelectedIndex = 4;
                    chkDaten1.IsChecked = true;
                    cboDaten2.SelectedIndex = 0;
                    chkDaten2.IsChecked = true;
                    break;
            }
        }
        private void imgVorlage_Click(int Index)
        {
            WaehleVorlage(Index);
        }
        /// <summary>
        /// Does the same as choosing the template and then pressing OK: it saves and closes in one
        /// step.
        /// </summary>
        private void imgVorlage_DblClick(int Index)
        {
            WaehleVorlage(Index);
            Result = true;
            SaveUebersicht();
            Close();
        }

        /// <summary>
        /// The frame is put in the image's grid cell, which assumes the frame and all template
        /// images share one Grid.
        /// </summary>
        private void SetRahmenToImage(Image img)
        {
            Grid.SetRow(imgRahmen, Grid.GetRow(img));
            Grid.SetColumn(imgRahmen, Grid.GetColumn(img));
            imgRahmen.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion

        /// <summary>
        /// Static, so it can be used without a dialog instance. It returns false both for a Hidden
        /// bar and, after a message box, for a missing one. Every other DockState counts as
        /// visible.
        /// </summary>
        public static bool ElementSichtbar(string key)
        {
            DockBar bar = MibelixOption.Serializer.DockBar(KEY_START, key);
            if (bar == null)
            {
                MessageBox.Show("Element " + key + " nicht gefunden", "StartAnpasen.ElementSichtbar");
            }
            else
            {
                DockState state = (DockState)bar.State;
                switch (state)
                {
                    case DockState.Hidden:
                        return false;
                    default:
                        return true;
                }
            }
            return false;
        }

    }
}
