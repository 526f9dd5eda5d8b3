/*
 * Holds several financing variants for the chart of Objektwert, Ausgaben and Einnahmen.
 * addDataPoints2Series appends one point per variant for a chosen value type to a chart series, in
 * list order, so series for different types line up by variant index. createRandom builds demo
 * variants with Objektanteil, Bruttoausgaben, Einnahmen and Nettoausgaben.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms.DataVisualization.Charting;

namespace Mibelix.Banco.Charts.Classes
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerMBVVObjektAusEin : DataContainerBase, IDataContainerMBVVObjektAusEin, IEnumerable
    {
        #region Fields

        // Liste für DataItemVariante
        private List<DataItemVariante> _lst = new List<DataItemVariante>();

        #endregion

        #region Constructors

        public DataContainerMBVVObjektAusEin() : base("Objektwert / Ausgaben / Einnahmen", EnumDiagrammType.ModulBVVObjektwert2Ausgaben2Einnahmen)
        {

        }

        #endregion

        #region Methods

        public DataItemVariante createVariante(int number)
        {
            var dip = new DataItemVariante();
            dip.Number = number;

            return dip;
        }

        public void addYear(DataItemYear dc)
        {
            System.Windows.Forms.MessageBox.Show("Not Implemented");
        }

        public void addVariante(DataItemVariante dc)
        {
            _lst.Add(dc);
        }

        public List<DataItemVariante> getList()
        {
            return _lst;
        }

        /// <summary>
        /// Points are appended, not replaced, so calling twice with the same series doubles its
        /// points.
        /// </summary>
        public void addDataPoints2Series(Series s, EnumDataContainerValues type)
        {
            // Iteriere über alle Varianten
            for (int ix = 0; ix < _lst.Count; ix++)
            {
                DataItemVariante item = _lst[ix];

                // Wenn kein Wert eingetragen ist, dann strukturbedingt 0 eintragen
                DataPoint dp = null;
                // Double.MaxValue from get marks a variant that has no entry for this type;
                // writing 0 instead keeps exactly one point per variant in the series.
                if (item.get(type) != Double.MaxValue)
                {
                    // Every point is created with X 0, so only its position in the series
                    // separates the variants.
                    dp = new DataPoint(0, item.get(type));
                }
                else
                {
                    dp = new DataPoint(0, 0);
                }
                s.Points.Add(dp);
            }
        }

        /// <summary>
        /// Builds count variants; with count 0 or less none is added.
        /// </summary>
        public void createRandom(int count)
        {
            var r = new System.Random();
            for (int ix = 0; ix < count; ix++)
            {
                var dy = createVariante(ix);
                // Number is 1-based while Text uses the 0-based ix, e.g. ix 2 gives Number 3 and a
                // text ending in 2.
                dy.Number = ix + 1;
                dy.Text = "Variante mit der Bezeichnung " + ix.ToString();
                dy.add(EnumDataContainerValues.Objektanteil, r.Next(100, 20000));
                dy.add(EnumDataContainerValues.Bruttoausgaben, r.Next(100, 20000));
                dy.add(EnumDataContainerValues.Einnahmen, r.Next(100, 20000));
                dy.add(EnumDataContainerValues.Nettoausgaben, r.Next(100, 20000));
                addVariante(dy);
            }
        }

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
