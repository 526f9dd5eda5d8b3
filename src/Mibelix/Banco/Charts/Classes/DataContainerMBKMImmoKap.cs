/*
 * Holds the pieces for the chart of Immobilienwert and Kapitalvermögen. Pieces are named after an
 * EnumDataContainerValues member and kept in insertion order. addDataPoints2Series looks a piece
 * up by that name and places its value at fixed x positions with a chart type chosen for that
 * piece. The HasRiester and HasBaukindergeld flags only change the legend text built by
 * composeZulagenChartLegende. createRandom builds one piece for each of the four drawn types.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms.DataVisualization.Charting;

namespace Mibelix.Banco.Charts.Classes
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerMBKMImmoKap : DataContainerBase, IDataContainerMBKMImmoKap
    {
        #region Fields

        // Liste für DataItemPiece
        private List<DataItemPiece> _lst = new List<DataItemPiece>();

        #endregion

        #region Constructors

        public DataContainerMBKMImmoKap() : base("Immobilienwert und Kapitalvermögen", EnumDiagrammType.ModulBKMImmobilienwert2Kapitalvermoegen)
        {

        }

        #endregion

        #region Properties

        /// <summary>
        /// This flag and HasBaukindergeld are read only by composeZulagenChartLegende.
        /// </summary>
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

        #endregion

        #region Methods

        /// <summary>
        /// The Text is the enum member's name, and the private get and getZulagenPiece match pieces
        /// by exactly that text, so a piece renamed afterwards can no longer be found by type.
        /// </summary>
        public DataItemPiece createPiece(EnumDataContainerValues type)
        {
            var dip = new DataItemPiece();
            dip.Text = type.ToString();

            return dip;
        }

        public void addYear(DataItemYear year)
        {
            System.Windows.Forms.MessageBox.Show("Not Implemented");
        }

        /// <summary>
        /// Duplicates are kept; lookups return the piece added first.
        /// </summary>
        public void addPiece(DataItemPiece piece)
        {
            _lst.Add(piece);
        }

        /// <summary>
        /// Returns the list itself, so changes a caller makes to it also change what this container
        /// draws.
        /// </summary>
        public List<DataItemPiece> getList()
        {
            return _lst;
        }

        // Gibt das Stück vom Typ type aus der Liste zurück. Wenn keines gefunden wird wird null geliefert.
        private DataItemPiece get(EnumDataContainerValues type)
        {
            // Returns the first piece whose Text equals type.ToString(), or null when no piece has
            // that text.
            foreach (var item in _lst)
            {
                if (item.Text.Equals(type.ToString()))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends a suffix to the base text from the flags: both flags set gives
        /// Wohnriester/Baukindergeld, one flag set gives only that name, and neither flag leaves
        /// the base text unchanged.
        /// </summary>
        public string composeZulagenChartLegende()
        {
            string titel = "Zulagen des Eigentümers ";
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
        /// Does the same as get(EnumDataContainerValues.Zulagen) but is public.
        /// </summary>
        public DataItemPiece getZulagenPiece()
        {
            foreach (var item in _lst)
            {
                if (item.Text.Equals(EnumDataContainerValues.Zulagen.ToString()))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// A piece of the requested type must have been added first: otherwise get returns null and
        /// reading Value throws a NullReferenceException. Types other than the four in the switch
        /// leave the series unchanged.
        /// </summary>
        public void addDataPoints2Series(Series s, EnumDataContainerValues type)
        {
            switch (type)
            {
                case EnumDataContainerValues.Kapitaleinsatz:
                    // All five points at x 1 to 5 carry the same value, so the line runs flat,
                    // e.g. the 25000 set by createRandom gives a horizontal line at 25000.
                    for (int ix = 1; ix < 6; ix++)
                    {
                        s.Points.Add(new DataPoint(ix, this.get(type).Value));
                    }
                    s.BorderWidth = 3;
                    s.ChartType = SeriesChartType.Line;
                    break;
                // Immobilienanteil fills x 1 to 2 as an area, Zulagen fills x 2 to 3 and
                // Kapitalvermoegen is one stacked column at x 4, so the parts follow each other
                // along the axis.
                case EnumDataContainerValues.Immobilienanteil:
                    s.Points.Add(new DataPoint(1, this.get(type).Value));
                    s.Points.Add(new DataPoint(2, this.get(type).Value));
                    s.ChartType = SeriesChartType.Area;
                    break;
                case EnumDataContainerValues.Zulagen:
                    s.Points.Add(new DataPoint(2, this.get(type).Value));
                    s.Points.Add(new DataPoint(3, this.get(type).Value));
                    s.ChartType = SeriesChartType.Area;
                    break;
                case EnumDataContainerValues.Kapitalvermoegen:
                    s.Points.Add(new DataPoint(4, this.get(type).Value));
                    s.ChartType = SeriesChartType.StackedColumn;
                    break;
            }
        }

        /// <summary>
        /// Adds the pieces in the order Kapitaleinsatz, Immobilienanteil, Zulagen and
        /// Kapitalvermoegen, each named by createPiece so that addDataPoints2Series can find it.
        /// </summary>
        public void createRandom()
        {
            var r = new System.Random();
            var dip = createPiece(EnumDataContainerValues.Kapitaleinsatz);
            // Kapitaleinsatz is fixed, while the other three values are drawn between 100000 and
            // 199999.
            dip.Value = 25000;
            addPiece(dip);
            dip = createPiece(EnumDataContainerValues.Immobilienanteil);
            dip.Value = r.Next(100000, 200000);
            addPiece(dip);
            dip = createPiece(EnumDataContainerValues.Zulagen);
            dip.Value = r.Next(100000, 200000);
            addPiece(dip);
            dip = createPiece(EnumDataContainerValues.Kapitalvermoegen);
            dip.Value = r.Next(100000, 200000);
            addPiece(dip);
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
