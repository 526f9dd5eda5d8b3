/*
 * Edits print options on a wizard page. ShowOptions rebuilds optDruck with headers and one
 * OptionControl per flag, skipping options marked expert-only unless expert mode is on. It also
 * moves spBeleg, which holds the receipts-per-page combo box, into the same list. The Expert
 * setter rebuilds the list. SaveOptions stores the combo box choice and calls optDruck.Save for
 * the flag controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Option {
    /// <summary>
    /// Interaktionslogik für Drucken.xaml
    /// </summary>
    public partial class Drucken : MibelixWizardPage {
        public Drucken(Boolean Expert) {
            InitializeComponent();
            mExpert = Expert;
            ShowOptions();
        }

        private Boolean mExpert = false;

        public Boolean Expert {
            set {
                mExpert = value;
                ShowOptions();
            }
        }

        public Grid GetGrid() {
            return grd;
        }

        public override bool OnLoad() {
            return true;
        }

        public override Boolean Plausi() {
            return true;
        }
        public void OnWizardBackClick() {
        }

        public void OnWizardForwardClick() {
        }
        public void SaveOptions() {
            // SelectedIndex is zero-based, so +1 stores a count starting at 1.
            MibelixOption.Setting.DruckBelegProSeite = cboBeleg.SelectedIndex + 1;
            optDruck.Save();
        }


        private void ShowOptions() {
            optDruck.Clear();

            optDruck.AddHeader("Drucken - Allgemein");
            AddOption(MibelixOption.mibelixFlags.DruckUmsKatFull, "Bei mehrzeiligem Umsatz-Druck vollen Kategorie-Namen drucken", true);
            AddOption(MibelixOption.mibelixFlags.UmsDruckEndToEndId, "Beim Drucken der Details oder mehrzeiligem Druck die EndToEndId (Referenz) mitdrucken");
            AddOption(MibelixOption.mibelixFlags.DruckBetrFarbig, "Bei Umsatz-Druck negative Beträge rot drucken", true);

            optDruck.AddHeader("Belegdruck");
            AddOption(MibelixOption.mibelixFlags.DruckBeleg, "Automatisch Belegdruck vorschlagen, wenn Zahlungen übermittelt wurden");
            AddOption(MibelixOption.mibelixFlags.DruckBelegLast, "Beim Belegdruck auch Lastschriften drucken");
            AddOption(MibelixOption.mibelixFlags.BelegSammelDetails,"Beim Belegdruck von Sammelaufträgen auch die Details der Einzelaufträge drucken", true);
            // spBeleg is removed from grd first because a WPF element can have only one parent
            // panel.
            grd.Children.Remove(spBeleg);
            optDruck.AddContainer(spBeleg);
            spBeleg.Margin = new Thickness(0, 5, 0, 0);
            int p = MibelixOption.Setting.DruckBelegProSeite;
            // Any stored value outside 1..2 becomes 3. For example, 0 selects index 2 and 2
            // selects index 1.
            if (p < 1 || p > 2) p = 3;
            cboBeleg.SelectedIndex = p-1;
        }

        private void AddOption(MibelixOption.mibelixFlags flag, String Text, Boolean OnlyExpert) {
            // The option is added when it is not expert-only, or when expert mode is on.
            if(!OnlyExpert || mExpert) {
                OptionControl x = new OptionControl(flag, Text);
                optDruck.Add(x);
            }
        }
        /// <summary>
        /// Works like the three-argument overload but also sets IsEnabled after the control is
        /// added.
        /// </summary>
        private void AddOption(MibelixOption.mibelixFlags flag, String Text, Boolean OnlyExpert, Boolean Enabled) {
            if(!OnlyExpert || mExpert) {
                OptionControl x = new OptionControl(flag, Text);
                optDruck.Add(x);
                x.IsEnabled = Enabled;
            }
        }
        /// <summary>
        /// Options added through this overload are shown in both normal and expert mode.
        /// </summary>
        private void AddOption(MibelixOption.mibelixFlags flag, String Text) {
            AddOption(flag, Text, false);
        }
    }
}
