/*
 * Picks the colour of a chart series for one row of the shared evaluation Global.gAusw.
 * GetSeriaColorAsColor first chooses a colour type and an ID from the evaluation variant, the row
 * label in column 0 and the row's stored data. GetColor then looks for a user-defined colour of
 * that type and ID in MibelixOption.Farben. When none exists, it falls back to built-in RGB
 * values, and GetDefaultColor supplies these from a 27-entry palette chosen by row index. Every
 * lookup with a valid row also writes the type and ID it chose into the static fields mTyp and
 * mID.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Media;
using Color = System.Drawing.Color;

namespace Mibelix.Banco.Auswertung
{
    public static class clsAuswColor
    {
        /// <summary>
        /// Shared state overwritten by every call with iRow &gt; -1, so it holds only the last
        /// row's colour type and ID. A caller must read it straight after its own call.
        /// </summary>
        public static int mTyp;
        public static int mID;
        /// <summary>
        /// Converts the GDI colour into a WPF brush, copying alpha, red, green and blue.
        /// </summary>
        public static SolidColorBrush GetSeriaColorAsBrush(int iRow, int iID)
        {
            Color c = GetSeriaColorAsColor(iRow, iID);
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
        }

        /// <summary>
        /// Returns the colour as a packed ARGB int. For iRow below 0 the colour is the default
        /// empty Color, whose ToArgb is 0.
        /// </summary>
        public static int GetSeriaColor(int iRow, int iID)
        {
            Color clr = new();
            clr = GetSeriaColorAsColor(iRow, iID);
            return clr.ToArgb();
        }
        private static Color GetSeriaColorAsColor(int iRow, int iID)
        {
            Color clr = new();
            int id = 0;
            int iColType = 0;
            string sName = "";

            if (iRow > -1)
            {                
                // The label is trimmed and then compared exactly and case-sensitively with the
                // fixed labels below.
                sName = Global.gAusw.Data(iRow, 0).Trim();
                switch (Global.gAusw.Variante)
                {
                    // In-and-out variant, colour type 5. The fixed labels map to enum colours. Any
                    // other label containing "Einnahmen:" takes RowData minus 1000, and every
                    // remaining row takes RowData minus 3000. For example, RowData 1005 on an
                    // "Einnahmen:" row gives id 5.
                    case Global.eVariante.EinAus:
                        iColType = 5;
                        if (sName == "Einnahmen") id = (int)BanCoColors.eColors.Einnahmen;
                        else if (sName == "Ausgaben") id = (int)BanCoColors.eColors.Ausgaben;
                        else if (sName == "Saldo") id = (int)BanCoColors.eColors.Saldo;
                        else if (sName == "Summe") id = (int)BanCoColors.eColors.Saldo;
                        else if (sName.Contains("Einnahmen:")) id = Global.gAusw.cData.Data(iRow).RowData - 1000;
                        else id = Global.gAusw.cData.Data(iRow).RowData - 3000;
                        break;
                    case Global.eVariante.Aus:
                        // With a single account each row gets its own id from RowData minus 3000.
                        // Otherwise every row shares the Ausgaben colour.
                        if (Global.gAusw.EinzelKto) id = Global.gAusw.cData.Data(iRow).RowData - 3000;
                        else id = (int)BanCoColors.eColors.Ausgaben;
                        iColType = 5;
                        break;
                    case Global.eVariante.Ein:
                        // Same rule as the Aus variant, but with the offset 1000 and the Einnahmen
                        // colour.
                        if (Global.gAusw.EinzelKto) id = Global.gAusw.cData.Data(iRow).RowData - 1000;
                        else id = (int)BanCoColors.eColors.Einnahmen;
                        iColType = 5;
                        break;
                    case Global.eVariante.Kontostand:
                        // Account-balance variant, colour type 6. Only the "Summe" row is fixed;
                        // the others use RowData unchanged.
                        if (sName == "Summe") id = (int)BanCoColors.eColors.Saldo;
                        else id = Global.gAusw.cData.Data(iRow).RowData;
                        iColType = 6;
                        break;
                    case Global.eVariante.KategorieVergleich:
                        // Category comparison, colour type 3. Only the two "ohne Kategorie" rows
                        // are fixed.
                        if (sName == "Einnahmen ohne Kategorie") id = (int)BanCoColors.eColors.Einnahmen;
                        else if (sName == "Ausgaben ohne Kategorie") id = (int)BanCoColors.eColors.Ausgaben;
                        else id = Global.gAusw.cData.Data(iRow).RowData;
                        iColType = 3;
                        break;
                    default:
                        // All other variants take the row's AuswahlID and colour type 4.
                        id = Global.gAusw.cData.Data(iRow).AuswahlID;
                        iColType = 4;
                        break;
                }
                // Any id from -4 to 0 is looked up again by label. If no label matches, id keeps
                // its value, so a row with id 0 and an unknown label goes to GetColor with id 0.
                if (id < 1 && id > -5)
                {
                    if (sName == "Summe") id = (int)BanCoColors.eColors.Gesamt;
                    else if (sName == "Saldo") id = (int)BanCoColors.eColors.Saldo;
                    else if (sName == "Einnahmen ohne Kategorie") id = (int)BanCoColors.eColors.EinnahmenOhneKat;
                    else if (sName == "Ausgaben ohne Kategorie") id = (int)BanCoColors.eColors.AusgabenOhneKat;
                    else if (sName == "Einnahmen") id = (int)BanCoColors.eColors.Einnahmen;
                    else if (sName == "Ausgaben") id = (int)BanCoColors.eColors.Ausgaben;
                }
                mTyp = iColType;
                // mID prefers a positive iID passed by the caller, but the colour itself is still
                // looked up with the computed id. For example, iID 7 and computed id 3 record mID
                // 7 but return the colour for 3.
                mID = iID > 0 ? iID : id;
                return GetColor(iColType, id, iRow);
            }
            else return clr;
        }

        /// <summary>
        /// A user-defined colour for (iTyp, ID) wins and returns at once, so none of the fallbacks
        /// below apply to it, including the Saldo override.
        /// </summary>
        public static Color GetColor(int iTyp, int ID, int iRow)
        {
            clsFarbe f = MibelixOption.Farben.Typ(iTyp).FarbeByRef(ID);
            if (f != null)
            {
                Color clr = new();
                // f.Color is a packed ARGB int, so the stored alpha is kept.
                clr = Color.FromArgb(f.Color);
                return clr;
            }
            int iRed = 0; int iGreen = 0; int iBlue = 0;
            switch (iTyp)
            {
                case 5: //Table for Ein/Aus
                    // With a single account, type 5 uses the row palette. Otherwise ID 0 or -13
                    // gets green and every other ID gets red.
                    if (Global.gAusw.EinzelKto) GetDefaultColor(iRow, ref iRed, ref iGreen, ref iBlue);
                    else
                    {
                        if (ID == 0 || ID == -13)
                        {
                            //green
                            iRed = 105; iGreen = 188; iBlue = 37;
                        }
                        else//ausgaben
                        {
                            //red
                            iRed = 249; iGreen = 84; iBlue = 25;
                        }
                    }
                    break;
                case 3: //table for AlleKonten
                    // For type 3 only -13 and -14 have fixed colours; all other IDs fall back to
                    // the row palette.
                    if (ID == -13)//einnahmen
                    {
                        iRed = 21; iGreen = 211; iBlue = 21;//green
                    }
                    else if (ID == -14)//ausgaben
                    {
                        iRed = 248; iGreen = 88; iBlue = 6;//red
                    }
                    else GetDefaultColor(iRow, ref iRed, ref iGreen, ref iBlue);
                    break;
                default:
                    GetDefaultColor(iRow, ref iRed, ref iGreen, ref iBlue);
                    break;
            }
            // The Saldo ID replaces whatever fallback colour was chosen above. In Start and
            // ChangeStart mode it takes the serializer's Summe colour; in other modes it takes the
            // fixed blue.
            if (ID == (int)BanCoColors.eColors.Saldo)
            {
                if (Global.gModus == Global.eModus.ChangeStart || Global.gModus == Global.eModus.Start)
                {
                    MibelixSerializer s = MibelixOption.Serializer;
                    if (s != null)
                    {
                        try
                        {
                            // The hex string is read as RRGGBB from its first six characters. For
                            // example, "FF8000" gives red 255, green 128 and blue 0. A shorter or
                            // non-hex string throws, and the catch uses the fixed RGB 254, 155, 49
                            // instead.
                            string sColor = s.Colors.Farben.GetColorAsHex(BanCoColors.eColors.Summe);
                            iBlue = int.Parse(sColor.Substring(4, 2), NumberStyles.HexNumber);
                            iGreen = int.Parse(sColor.Substring(2, 2), NumberStyles.HexNumber);
                            iRed = int.Parse(sColor.Substring(0, 2), NumberStyles.HexNumber);
                        }
                        catch
                        {
                            iRed = 254; iGreen = 155; iBlue = 49;
                        }
                    }
                    else { iRed = 254; iGreen = 155; iBlue = 49; }
                }
                else
                {
                    iRed = 4; iGreen = 192; iBlue = 227; //blue
                }
            }
            Color cp = new();
            // FromArgb with three arguments sets alpha to 255, so fallback colours are always
            // opaque.
            cp = Color.FromArgb(iRed, iGreen, iBlue);
            return cp;
        }
        public static void GetDefaultColor(int iRow, ref int iRed, ref int iGreen, ref int iBlue)
        {
            // Row 27 gets the same colour as row 0, row 28 the same as row 1, and so on. A
            // negative iRow gives a negative remainder, so no case matches and the ref values keep
            // what the caller passed in; GetColor passes 0, 0, 0.
            switch (iRow % 27)//max number of diffrent colors
            {
                case 0: //orange
                    iRed = 255; iGreen = 171; iBlue = 80; break;
                case 1: //yellow
                    iRed = 255; iGreen = 238; iBlue = 90; break;
                case 2: //blue
                    iRed = 4; iGreen = 192; iBlue = 227; break;
                case 3: //green
                    iRed = 154; iGreen = 205; iBlue = 50; break;
                case 4: //red
                    iRed = 255; iGreen = 83; iBlue = 0; break;
                case 5: //lightblue
                    iRed = 0; iGreen = 128; iBlue = 255; break;
                case 6: //grayblue
                    iRed = 128; iGreen = 128; iBlue = 192; break;
                case 7: //darkgreen
                    iRed = 0; iGreen = 157; iBlue = 0; break;
                case 8: //darkred
                    iRed = 168; iGreen = 0; iBlue = 0; break;
                case 9: //teal
                    iRed = 0; iGreen = 128; iBlue = 128; break;
                case 10: //violet
                    iRed = 159; iGreen = 64; iBlue = 255; break;
                case 11://gray
                    iRed = 144; iGreen = 144; iBlue = 144; break;
                case 12: //lightcyan
                    iRed = 111; iGreen = 255; iBlue = 255; break;
                case 13:
                    iRed = 0; iGreen = 64; iBlue = 128; break;
                case 14:
                    iRed = 255; iGreen = 128; iBlue = 64; break;
                case 15:
                    iRed = 91; iGreen = 91; iBlue = 91; break;
                case 16:
                    iRed = 128; iGreen = 128; iBlue = 255; break;
                case 17:
                    iRed = 255; iGreen = 205; iBlue = 64; break;
                case 18:
                    iRed = 192; iGreen = 192; iBlue = 192; break;
                case 19:
                    iRed = 255; iGreen = 128; iBlue = 192; break;

                case 20:
                    iRed = 128; iGreen = 0; iBlue = 64; break;
                case 21:
                    iRed = 128; iGreen = 0; iBlue = 128; break;
                case 22:
                    iRed = 0; iGreen = 66; iBlue = 0; break;
                case 23:
                    iRed = 255; iGreen = 0; iBlue = 128; break;
                case 24:
                    iRed = 68; iGreen = 68; iBlue = 68; break;
                case 25:
                    iRed = 64; iGreen = 0; iBlue = 128; break;
                case 26:
                    iRed = 132; iGreen = 192; iBlue = 2; break;
            }
        }
    }
}
