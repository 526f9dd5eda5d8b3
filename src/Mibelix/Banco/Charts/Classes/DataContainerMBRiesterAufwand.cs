/*
 * Holds named pieces for the chart of Zulagen against the total own expense. Each DataItemPiece
 * carries free text and a value, and the pieces are kept in insertion order and can be enumerated
 * through IEnumerable. The HasRiester and HasBaukindergeld flags decide both HasZulagen and the
 * suffix that composeZulagenChartLegende adds. createRandom uses that legend text as the name of
 * its first piece.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Classes
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerMBRiesterAufwand : DataContainerBase, IDataContainerMBRiesterAufwand, IEnumerable
    {
        #region Fields

        // Liste für DataItemPiece
        private List<DataItemPiece> _lst = new List<DataItemPiece>();

        #endregion

        #region Constructors

        public DataContainerMBRiesterAufwand() : base("Der Anteil Ihrer Zulagen und Ihr gesamter eigener Aufwand über alle Jahre", EnumDiagrammType.ModulBRiester2GesamtaufwandAltogether)
        {

        }

        #endregion

        #region Properties

        public bool HasRiester
        {
            get;
            set;
        }

        public bool HasBaukindergeld
        {
            get;
            set;
        }

        public bool HasZulagen
        {
            get
            {
                return HasBaukindergeld || HasRiester;
            }
            // The private setter discards its value, so HasZulagen always follows the two flags
            // and is true when either of them is set.
            private set { }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Both flags give the combined Wohnriester/Baukindergeld suffix, a single flag gives its
        /// own name, and neither flag leaves the base text.
        /// </summary>
        public string composeZulagenChartLegende()
        {
            string titel = "Zulagen ";
            if (HasRiester && HasBaukindergeld)
            {
                titel += " (Wohnriester/Baukindergeld)";
            }
            else if (HasRiester)
            {
                titel += " (Wohnriester)";
            }
            else if (HasBaukindergeld)
            {
                titel += " (Baukindergeld)";
            }
            return titel;
        }

        /// <summary>
        /// The text is free here rather than an enum name, and this class does not look pieces up
        /// by their text.
        /// </summary>
        public DataItemPiece createPiece(string text)
        {
            var dip = new DataItemPiece();
            dip.Text = text;

            return dip;
        }

        public void addYear(DataItemYear dc)
        {
            System.Windows.Forms.MessageBox.Show("Not Implemented");
        }

        public void addPiece(DataItemPiece dc)
        {
            _lst.Add(dc);
        }

        /// <summary>
        /// Returns the list itself, so pieces a caller adds to it also show up in enumeration.
        /// </summary>
        public List<DataItemPiece> getList()
        {
            return _lst;
        }

        public void createRandom()
        {
            // The flags are set before the legend text is composed, so the first piece is named
            // with the combined Wohnriester/Baukindergeld suffix.
            HasBaukindergeld = true;
            HasRiester = true;
            var r = new System.Random();
            var dip = createPiece(composeZulagenChartLegende());
            dip.Value = r.Next(100, 20000);
            // Only the Zulagen piece is marked Exploded; the own-expense piece is not.
            dip.Exploded = true;
            addPiece(dip);
            dip = createPiece("gesamter eigener Aufwand");
            dip.Value = r.Next(100, 20000);
            addPiece(dip);
        }

        /// <summary>
        /// Enumeration yields the pieces in the order addPiece received them.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _lst.GetEnumerator();
        }
        #endregion

        #region Properties

        public string ChartTitel
        {
            get
            {
                return chartTitle;
            }

            set
            {
                chartTitle = value;
            }
        }

        #endregion
    }
}
