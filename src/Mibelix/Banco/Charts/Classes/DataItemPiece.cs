using Mibelix.Banco.Charts.Interfaces;
using System;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Item für Value und Text (eine Zeichnung / Value für ein Kuchenstück)
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataItemPiece : IDataItemPiece
    {

        /// <summary>
        /// Der anzuzeigende Text im Diagramm (Kategoriename)
        /// </summary>
        public String Text { get; set; } = null;
        /// <summary>
        /// Wenn dieser Value Wert in einem PieChart gesetzt ist, dann wird das Kuchenstück rausgezogen
        /// </summary>
        public bool Exploded { get; set; }

        /// <summary>
        /// Value des Kategorienamens (Text im Diagramm)
        /// </summary>
        public double Value
        {
            // Only the read value is rounded to two places; the stored value keeps full precision,
            // e.g. 12.345678 is read as 12.35.
            get
            {
                return Math.Round(_value, 2);
            }
            set { _value = value; }
        }

        private double _value = 0;

    }


}
