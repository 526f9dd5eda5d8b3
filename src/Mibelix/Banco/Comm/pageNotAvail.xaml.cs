/*
 * Wizard page telling the user that a requested function is not in their current version. The
 * constructor does not call Init, so the texts stay unset until Init runs. Init gets the function
 * text and the minimum version from Global.FunctionText, uses separate wording for EBICS, and
 * switches between test and unlock wording depending on whether the user's state is TestStarted.
 * Plausi always lets the wizard continue.
 */
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaction logic for pageNotAvail.xaml
    /// </summary>
    public partial class pageNotAvail : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        private Mibelix.Banco.Option.MibelixOption.mibelixFunctions mFunct = 0;
        UserDaten mUser = null;

        public pageNotAvail(Wizard wiz, UserDaten user, Mibelix.Banco.Option.MibelixOption.mibelixFunctions funct)
        {
            InitializeComponent();
            Wiz = wiz;
            mUser = user;
            mFunct = funct;
        }

        public void Init()
        {
            // FunctionText fills vneu through its out parameter. Only the non-EBICS branch uses
            // it.
            gardaRiaState vneu;

            tbFunction.Text = Global.FunctionText(mFunct, out vneu);

            if (mFunct == Mibelix.Banco.Option.MibelixOption.mibelixFunctions.EBICS)
            {
               tbVersion.Text = "Sehr geehrter Kunde," +
                  "\ndas EBICS-Modul ist nicht freigeschaltet.";

               if (mUser.State == gardaRiaState.TestStarted)
                   tbFreischalt.Text = "Um das EBICS-Modul zu testen, klicken Sie auf \"Weiter\"";
               else
                   tbFreischalt.Text = "Um das EBICS-Modul freizuschalten, klicken Sie auf \"Weiter\"";

            }
            else
            {
               if (mUser.State == gardaRiaState.TestStarted)
                  tbVersion.Text = "Sehr geehrter Kunde," +
                     "\ndieser Programmpunkt ist in der von Ihnen getesten " + mUser.VersionName(mUser.State) +
                     " nicht enthalten, sondern erst ab der " + mUser.VersionName(vneu);
               else
                  tbVersion.Text = "Sehr geehrter Kunde," +
                                    "\ndieser Programmpunkt ist in der von Ihnen erworbenen " + mUser.VersionName(mUser.State) +
                                    " nicht enthalten, sondern erst ab der " + mUser.VersionName(vneu);

               if (mUser.State == gardaRiaState.TestStarted)
                  tbFreischalt.Text = "Um diese höhere Version zu testen, klicken Sie auf \"Weiter\"";
               else
                  tbFreischalt.Text = "Um diese höhere Version freizuschalten, klicken Sie auf \"Weiter\"";

            }
        }
        public Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi()
        {
            // Both conditions must hold. For example, state 30 with EBICS calls SetKaufTabsEBICS,
            // while state 20 with EBICS, or state 30 with another function, changes nothing.
            if (((int)mUser.State >= 30) && (mFunct == Mibelix.Banco.Option.MibelixOption.mibelixFunctions.EBICS))
            {
                Wiz.SetKaufTabsEBICS();
            }
            return true;
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// The constructor sets Wiz. Plausi needs it to be non-null in the EBICS case.
        /// </summary>
        public Wizard Wiz { get; set; }
    }
}
