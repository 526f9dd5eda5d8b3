/*
 * Holds the program mode and the PIN and PUK entered most recently, and opens modal dialogs that
 * ask for a PIN, or for a PUK with a new PIN. Both dialog methods return an empty string when the
 * dialog is cancelled or throws, so the result alone cannot tell these cases apart. GetPUK also
 * leaves the entered values in gPIN and gPUK for later use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Chipcard;
using System.Windows.Resources;
using System.Security.Cryptography;
using System.Xml.Serialization;


namespace Mibelix.Banco.ChipcardVerwaltung
{
    /// <summary>
    /// Values are sparse (0, 2, 4, 6, 7); changePIN and eingabeGeheim share the values of ChangePIN
    /// and InitChip, so they compare equal and ToString may give either name.
    /// </summary>
    public enum ePrgModus
    {
        Normal = 0,
        InitChip = 2,
        Chip = 4,
        ChangePIN = 6,
        EntsperrenPIN = 7,
        // the names the bank-access wizard (009) uses
        changePIN = ChangePIN,
        eingabeGeheim = InitChip
    }


    public static class Global
    {
        #region "Public Variables"
        public static ePrgModus gPrgModus = ePrgModus.Normal; 

        public static string gPIN = "";
        public static string gPUK = "";
        #endregion

        #region "Public Functions"

        public static string GetPIN(string Text, Window owner)
        {
            try
            {
                frmPIN New = new frmPIN(Text);
                New.Owner = owner;
                New.ShowDialog();

                if (New.DialogResult.Value)
                {
                    return New.PIN;
                }
            }
            catch (Exception ex)
            {
            }

            return "";
        }

        public static string GetPUK(string Text, Window owner)
        {
            try
            {
                frmPUK New = new frmPUK();
                New.Owner = owner;
                New.ShowDialog();

                // Cleared before the result is checked so that a cancelled dialog leaves no
                // earlier PIN or PUK behind.
                gPIN = "";
                gPUK = "";

                if (New.DialogResult.Value)
                {
                    gPUK = New.PUK;
                    gPIN = New.PIN;
                    return New.PIN;
                }
            }
            catch (Exception ex)
            {
            }
            return "";
        }

        #endregion

    }
}
