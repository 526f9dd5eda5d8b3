/*
 * Adds security settings to the access data: the medium, the security mode, flags and PIN values,
 * plus read-only display names derived from them. RDHVerfahren and ModusName map each signature
 * mode to the same short label and return an empty string for PIN/TAN or any mode not listed.
 * MediumName combines the medium with that label, and IsPinTan tests the mode.
 */
using System;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
    public partial class MibelixZugang
    {
        /// <summary>
        /// Medium selects the text that MediumName returns, while Modus drives IsPinTan and both
        /// label properties.
        /// </summary>
        public HbMedium Medium { get; set; }
        public HbSecModus Modus { get; set; }
        public int Flags { get; set; }

        public string PIN { get; set; }
        internal string PINEntwertet { get; set; }
        internal string PINProtokoll { get; set; }
        public string RDHVerfahren
        {
            get
            {
                // PinTan breaks out to the empty-string return, as does any value not listed; for
                // example RdhRdh10 gives "RDH-10".
                switch (this.Modus)
                {
                    case HbSecModus.PinTan:
                        break;
                    case HbSecModus.Ddv:
                        return "DDV";

                    case HbSecModus.Ebics:
                        return "EBICS";

                    case HbSecModus.RdhRah10:
                        return "RAH-10";

                    case HbSecModus.RdhRah7:
                        return "RAH-7";

                    case HbSecModus.RdhRah9:
                        return "RAH-9";

                    case HbSecModus.RdhRdh1:
                        return "RDH-1";

                    case HbSecModus.RdhRdh10:
                        return "RDH-10";

                    case HbSecModus.RdhRdh2:
                        return "RDH-2";

                    case HbSecModus.RdhRdh3:
                        return "RDH-3";

                    case HbSecModus.RdhRdh5:
                        return "RDH-5";

                    case HbSecModus.RdhRdh7:
                        return "RDH-7";

                    case HbSecModus.RdhRdh9:
                        return "RDH-9";

                    default:
                        break;
                }
                return "";
            }
        }
        /// <summary>
        /// The same mode comparison that ParseResponse makes directly when choosing how to decrypt.
        /// </summary>
        public bool IsPinTan
        {
            get
            {
                if (this.Modus == Mibelix.Banco.Procs.HbSecModus.PinTan)
                    return true;
                return false;
            }
        }
        public string MediumName
        {
            get
            {
                // A file medium in RDH-10 mode yields "Sicherheitsdatei Modus RDH-10". A chip card
                // in PIN/TAN mode yields "Chipkarte mit " followed by an empty label, and any
                // medium not listed yields an empty string.
                switch (this.Medium)
                {
                    case HbMedium.DateiRdh:
                        return "Sicherheitsdatei Modus " + this.ModusName;
                    case HbMedium.DateiPinTan:
                        return "HBCI/FinTS-PIN/TAN";
                    case HbMedium.ChipKarte:
                        return "Chipkarte mit " + this.ModusName;
                    default:
                        break;
                }
                return "";

            }
        }       

        public string ModusName
        {
            get
            {
                // Same mapping as RDHVerfahren; a change to one list has to be repeated in the
                // other to keep the two labels consistent.
                switch (this.Modus)
                {
                    case HbSecModus.PinTan:
                        break;
                    case HbSecModus.Ddv:
                        return "DDV";

                    case HbSecModus.Ebics:
                        return "EBICS";

                    case HbSecModus.RdhRah10:
                        return "RAH-10";

                    case HbSecModus.RdhRah7:
                        return "RAH-7";

                    case HbSecModus.RdhRah9:
                        return "RAH-9";

                    case HbSecModus.RdhRdh1:
                        return "RDH-1";

                    case HbSecModus.RdhRdh10:
                        return "RDH-10";

                    case HbSecModus.RdhRdh2:
                        return "RDH-2";

                    case HbSecModus.RdhRdh3:
                        return "RDH-3";

                    case HbSecModus.RdhRdh5:
                        return "RDH-5";

                    case HbSecModus.RdhRdh7:
                        return "RDH-7";

                    case HbSecModus.RdhRdh9:
                        return "RDH-9";

                    default:
                        break;
                }
                return "";

            }
        }
    }
}
