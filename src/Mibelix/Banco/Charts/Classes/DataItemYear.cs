using System;
using System.Collections.Generic;
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Item für Jahrs-Daten
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataItemYear : IDataItemYear, IComparable
    {
        public int Year {  get; set; }

        /// <summary>
        /// Liste mit Schlüsel/Werte
        /// </summary>
        private Dictionary<EnumDataContainerValues, Double> dic = new Dictionary<EnumDataContainerValues, Double>();

        public DataItemYear()
        {
        }

        /// <summary>
        /// Adding the same type twice to one year throws ArgumentException.
        /// </summary>
        public void add(EnumDataContainerValues type, double value)
        {
            dic.Add(type, value);
        }

        /// <summary>
        /// Gibt Schlüssel Wert zurück
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public double get(EnumDataContainerValues type)
        {
            // Unlike DataItemVariante.get, a missing type throws KeyNotFoundException; check
            // contains first.
            return Math.Round(dic[type], 2);
        }

        /// <summary>
        /// Überprüft, ob Inhalt vorhanden ist, z.B. e->HasValue
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool contains(EnumDataContainerValues type)
        {
            return this.dic.ContainsKey(type);
        }

        public int CompareTo(object other)
        {
            // Orders by year only; comparing with another type throws InvalidCastException.
            return this.Year.CompareTo(((DataItemYear)other).Year);
        }

    }
}
