/*
 * Holds an ordered list of variants, each mapping value kinds to numbers, and turns one chosen
 * kind into chart points. Callers build a variant with createVariante, fill it, store it with
 * addVariante, then call addDataPoints2Series once per series; each call appends one point per
 * stored variant in list order. The caller sets HasRiester and HasBaukindergeld, which drive both
 * HasZulagen and the legend text from composeZulagenChartLegende. createRandom fills the list with
 * test data.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Container für Objekt/Netto Daten, liefert einzelne Char.DataPoints zurück
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataContainerMBVVObjektNetto : DataContainerBase, IDataContainerMBVVObjektNetto, IEnumerable
    {
        /// <summary>
        /// Variants in insertion order; getList hands out this same list and GetEnumerator walks
        /// it, so changes made through either show up in later series.
        /// </summary>
        private List<DataItemVariante> _lst = new List<DataItemVariante>();

        public DataContainerMBVVObjektNetto() : base("Objektwert / Nettoaufwand", EnumDiagrammType.ModulBVVObjektwerte2Nettoaufwand)
        { }

        /// <summary>
        /// Only creates and numbers the variant; it is not part of the container until passed to
        /// addVariante.
        /// </summary>
        public DataItemVariante createVariante(int number)
        {
            DataItemVariante item = new DataItemVariante();
            item.Number = number;
            return item;
        }

        public void addYear(DataItemYear dc)
        {
            MessageBox.Show("Not Implemented");
        }

        public void addVariante(DataItemVariante dc)
        {
            _lst.Add(dc);
        }

        public List<DataItemVariante> getList()
        {
            return _lst;
        }

        public bool HasRiester { get; set; }
        public bool HasBaukindergeld { get; set; }

        /// <summary>
        /// Both flags are tested first so that both names appear together; with neither flag set
        /// only the base text is returned.
        /// </summary>
        public String composeZulagenChartLegende()
        {
            String textLegende = "Gesamtbetrag Zulagen ";
            if (HasRiester && HasBaukindergeld)
            {
                textLegende += " (Wohnriester/Baukindergeld)";
            }
            else if (HasRiester)
            {
                textLegende += " (Wohnriester)";
            }
            else if (HasBaukindergeld)
            {
                textLegende += " (Baukindergeld)";
            }
            return textLegende;
        }

        public bool HasZulagen
        {
            get
            {
                return HasBaukindergeld || HasRiester;
            }
            private set { }
        }

        /// <summary>
        /// A variant with no value for the type still gets a point with y = 0 instead of being
        /// skipped, so every series gets exactly one point per variant and series for different
        /// types stay aligned. Every point uses x = 0, so placement follows the order of the points
        /// in the series.
        /// </summary>
        public void addDataPoints2Series(Series s, EnumDataContainerValues type)
        {
            for (int i = 0; i < _lst.Count; i++)
            {
                DataItemVariante item = _lst[i]; //Sortierung der List geht im Diagramm runter
                DataPoint point = null;
                if (item.get(type) != Double.MaxValue)//Wenn Wert vorhanden!
                {
                    point = new DataPoint(0, item.get(type));
                }
                else
                {
                    point = new DataPoint(0, 0);
                }

                s.Points.Add(point);
            }
        }

        /// <summary>
        /// With count = 3 this appends variants numbered 1, 2 and 3 whose texts end in 0, 1 and 2;
        /// each of the four values is drawn from 100 to 19999. A second call appends more variants
        /// rather than replacing the list.
        /// </summary>
        public void createRandom(int count)
        {
            Random rand = new Random();

            for (int j = 0; j < count; j++)
            {
                DataItemVariante item = createVariante(j);
                item.Number = j + 1; //beginnt bei 0, daher muss Sortierung angepasst werden!
                item.Text = "Variante mit der Bezeichnung " + j;
                item.add(EnumDataContainerValues.Objektwert, rand.Next(100, 20000));
                item.add(EnumDataContainerValues.Objektanteil, rand.Next(100, 20000));
                item.add(EnumDataContainerValues.Zulagen, rand.Next(100, 20000));
                item.add(EnumDataContainerValues.Nettoaufwand, rand.Next(100, 20000));
                addVariante(item);
            }

            // Only Baukindergeld is flagged, so HasZulagen becomes true and the legend gets the
            // Baukindergeld suffix.
            this.HasBaukindergeld = true;
        }

         IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator)_lst.GetEnumerator();
        }

        public string ChartTitel { get { return this.chartTitle; } set { chartTitle = value; } }
    }



  }
