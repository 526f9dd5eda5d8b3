/*
 * Holds several financing variants for the Barwerte chart and lays their values out as columns
 * along one x axis. Each variant is a DataItemVariante, and a Double.MaxValue returned by its get
 * is treated as no entry. has and hasEntries scan all variants to decide whether the Eigenkapital,
 * Restschuld and Einnahmen columns exist. getColPos turns that into a column index per value type,
 * and addDataPoints2Series shifts that index by the variant's block width so that the variants
 * stand one after another. The two createRandom methods build demo variants, with and without
 * Einnahmen and Entlastungen.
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
    public class DataContainerMBVVBarwerte : DataContainerBase, IDataContainerMBVVBarwerte, IEnumerable
    {
        #region Fields

        // Liste für DataItemVariante
        private List<DataItemVariante> _lst = new List<DataItemVariante>();

        #endregion

        #region Constructors

        public DataContainerMBVVBarwerte() : base("Barwerte", EnumDiagrammType.ModulBVVBarwerte)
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

        /// <summary>
        /// Returns the list itself, so variants a caller adds to it take part in the column checks
        /// and drawing.
        /// </summary>
        public List<DataItemVariante> getList()
        {
            return _lst;
        }

        /// <summary>
        /// Returns if one of the varianten has entries for the einnahmen
        /// </summary>
        /// <returns>true if at least one variant has einnahmen</returns>
        public bool hasEinnahmen()
        {
            return has(EnumDataContainerValues.Einnahmen);
        }

        public bool hasEntlastungen()
        {
            return has(EnumDataContainerValues.Entlastungen);
        }

        /// <summary>
        /// Restschuld and Eigenkapital use hasEntries, so only positive values count, while
        /// Einnahmen and Entlastungen use has and only need some entry.
        /// </summary>
        public bool hasRestschuld()
        {
            return hasEntries(EnumDataContainerValues.Restschuld);
        }

        public bool hasEigenkapital()
        {
            return hasEntries(EnumDataContainerValues.Eigenkapital);
        }

        /// <summary>
        /// Returns true as soon as any variant has an entry other than Double.MaxValue for value,
        /// so a zero entry counts; with no variants it returns false.
        /// </summary>
        private bool has(EnumDataContainerValues value)
        {
            // Iterating this goes through the IEnumerable implementation, that is over _lst in
            // insertion order.
            foreach (DataItemVariante div in this)
            {
                if (div.get(value) != Double.MaxValue)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stricter than has: the entry must also be greater than 0, so variants that all have
        /// Restschuld 0 do not make that column appear.
        /// </summary>
        private bool hasEntries(EnumDataContainerValues value)
        {
            foreach (DataItemVariante div in this)
            {
                if (div.get(value) != Double.MaxValue && div.get(value) > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each call adds the points of one value type for one variant. The variant's block starts
        /// at the type's column from getColPos plus actVariante times the block width, so calls for
        /// variants 0, 1, 2 place their points in consecutive blocks.
        /// </summary>
        public void addDataPoints2Series(Series s, EnumDataContainerValues type, int actVariante)
        {
            // actVariante is a 0-based index into the variant list; an index outside the list
            // makes the indexer throw ArgumentOutOfRangeException.
            DataItemVariante div = _lst[actVariante];
            int count = div.Count();
            // Bestimme die Spalte, zu der wir Werte hinzufügen sollen
            int xPos = this.getColPos(type);

            DataPoint dp = null;

            // in the variants the restschuld and the eigenkapital are not necessary
            // so we do not have to jump over the entries which contain MaxValue
            if (!hasRestschuld())
            {
                // When no variant has a positive Restschuld or Eigenkapital, that column is left
                // out of every variant and the block width drops by one for each, e.g. a Count()
                // of 6 without Restschuld gives count 5.
                count--;
            }
            if (!hasEigenkapital())
            {
                count--;
            }
            // Example: with count 6 and xPos 2 for Ausgaben with Eigenkapital present, variant 0
            // starts at 2, variant 1 at 8 and variant 2 at 14.
            int offset = xPos + (actVariante == 0 ? 0 : actVariante * count);
            // count bestimmt wieviele Spalten weitergesprungen werden muss um eine neue Variante zu erstellen

            if (type == EnumDataContainerValues.Nettobarwert)
            {
                // Nettobarwert spans the whole block, one point per column from offset to offset +
                // count - 1 and all with the same value, e.g. offset 1 and count 6 give x 1 to 6.
                for (int j = offset; j < offset + count; j++)
                {
                    dp = new DataPoint(j, div.get(type));
                    dp.SetValueXY(" ", dp.YValues[0]);
                    s.Points.Add(dp);
                }

                // und dazu noch ein Punkt für die Beschriftung
                // Die Positioniert den Namen der Variante im Diagramm
                int idx = 3;
                // idx chooses the point whose Y value the label point takes over: 3 when both
                // Restschuld and Eigenkapital are present, 2 when one is missing and 1 when both
                // are.
                if (!hasRestschuld())
                {
                    idx--;
                }
                if (!hasEigenkapital())
                {
                    idx--;
                }

                // The name goes on point 3 - (6 - count) of the series, or on point 1 when that is
                // negative, e.g. count 6 gives point 3, count 4 gives point 1, and count 2 gives
                // -1 and so point 1; variants are numbered from 1 in the label.
                if (3 - (6 - count) < 0)
                {
                    s.Points[1].SetValueXY("Variante " + (actVariante + 1).ToString(), s.Points[idx].YValues[0]);
                }
                else
                {
                    s.Points[3 - (6 - count)].SetValueXY("Variante " + (actVariante + 1).ToString(), s.Points[idx].YValues[0]);
                }
            }
            else
            {
                // Every other type gets two neighbouring points, at offset and offset + 1, with
                // the same value and a blank X label.
                dp = new DataPoint(offset, div.get(type));
                dp.SetValueXY(" ", dp.YValues[0]);
                s.Points.Add(dp);
                dp = new DataPoint(offset + 1, div.get(type));
                dp.SetValueXY(" ", dp.YValues[0]);
                s.Points.Add(dp);
            }
            // Set again on every call, so the last call decides: a call for variant 0 shows the
            // series in the legend and a call for any other variant hides it.
            s.IsVisibleInLegend = (actVariante == 0);
        }

        // Berechnet die x-Position in der globalen Liste von Punkten
        private int getColPos(EnumDataContainerValues type)
        {
            // Each offset is -1 when its column is absent and moves every later column one step
            // left, e.g. with Eigenkapital and Restschuld present but no Einnahmen, Ausgaben is 2,
            // Restschuld 3, Einnahmen 4 and Entlastungen also 4.
            int offsetEK = hasEigenkapital() ? 0 : -1;
            int offsetRS = hasRestschuld() ? 0 : -1;
            int offsetEin = hasEinnahmen() ? 0 : -1;
            int posZumEintragen = 0;

            switch (type)
            {
                // Nettobarwert and Eigenkapital share column 1; a type not listed in the switch
                // gets 0.
                case EnumDataContainerValues.Nettobarwert:
                    posZumEintragen = 1;
                    break;
                case EnumDataContainerValues.Eigenkapital:
                    posZumEintragen = 1;
                    break;
                case EnumDataContainerValues.Ausgaben:
                    posZumEintragen = 2 + offsetEK;
                    break;
                case EnumDataContainerValues.Restschuld:
                    posZumEintragen = 3 + offsetEK;
                    break;
                case EnumDataContainerValues.Einnahmen:
                    posZumEintragen = 4 + offsetEK + offsetRS;
                    break;
                case EnumDataContainerValues.Entlastungen:
                    posZumEintragen = 5 + offsetEK + offsetRS + offsetEin;
                    break;
            }

            return posZumEintragen;
        }
        public void createRandomVermietung(int count)
        {
            var r = new System.Random();
            for (int ix = 0; ix < count; ix++)
            {
                var dy = createVariante(ix);
                // Number is 1-based while Text keeps the 0-based ix, e.g. ix 0 gives Number 1 and
                // a text ending in 0.
                dy.Number = ix + 1;
                dy.Text = "Variante mit der Bezeichnung " + ix.ToString();
                dy.add(EnumDataContainerValues.Nettobarwert, r.Next(25000, 30000));
                dy.add(EnumDataContainerValues.Eigenkapital, r.Next(100000, 200000));
                dy.add(EnumDataContainerValues.Ausgaben, r.Next(100000, 200000));
                dy.add(EnumDataContainerValues.Restschuld, r.Next(100000, 200000));
                dy.add(EnumDataContainerValues.Einnahmen, r.Next(100000, 200000));
                dy.add(EnumDataContainerValues.Entlastungen, r.Next(100000, 200000));
                addVariante(dy);
            }
        }

        /// <summary>
        /// These variants carry no Einnahmen or Entlastungen, so on a list built only here
        /// hasEinnahmen and hasEntlastungen return false. Nettobarwert is drawn between 250000 and
        /// 299999 instead of between 25000 and 29999.
        /// </summary>
        public void createRandomEigennutzung(int count)
        {
            var r = new System.Random();
            for (int ix = 0; ix < count; ix++)
            {
                var dy = createVariante(ix);
                dy.Number = ix + 1;
                dy.Text = "Variante mit der Bezeichnung " + ix.ToString();
                dy.add(EnumDataContainerValues.Nettobarwert, r.Next(250000, 300000));
                dy.add(EnumDataContainerValues.Eigenkapital, r.Next(100000, 200000));
                dy.add(EnumDataContainerValues.Ausgaben, r.Next(100000, 200000));
                dy.add(EnumDataContainerValues.Restschuld, r.Next(100000, 200000));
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
