/*
 * Stores one number per value kind for a single variant and orders variants by Number. get marks a
 * missing kind by returning Double.MaxValue, which callers test for to tell an absent value from a
 * real one.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Eine Variante  umfasst wahlweise Daten zu drei verschiedenen Prozessen (Finanzierungsformen):
    /// - MBV (Modul Bausparen Variante),
    /// - MBV/VV (Modul Bausparen Variante/Vermögensverwaltung) und 
    /// - BVV (Bausparen Variable Verwendung) 
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataItemVariante : IDataItemVariante, IComparable
    {
        private Dictionary<EnumDataContainerValues, Double> _dic = new Dictionary<EnumDataContainerValues, Double>();

         /// <summary>
         /// Defaults to Int32.MaxValue, so a variant that was never numbered sorts after every
         /// numbered one.
         /// </summary>
         public int Number { get; set; }
        public String Text { get; set; }

        public DataItemVariante()
        {
            this.Number = Int32.MaxValue;
            this.Text = "";
        }

        /// <summary>
        /// Dictionary.Add throws an ArgumentException if the same type is added twice; each kind
        /// can be set only once per variant.
        /// </summary>
        public void add(EnumDataContainerValues type, double value)
        {
            _dic.Add(type, value);
        }


        /// <summary>
        /// The stored value stays unrounded; only the result is rounded to two decimals, so
        /// 1234.5678 reads back as 1234.57.
        /// </summary>
        public double get(EnumDataContainerValues type)
        {
            if (!_dic.ContainsKey(type))
            {
                return Double.MaxValue;
            }
            return Math.Round(_dic[type], 2);
        }

        public int Count()
        {
            return this._dic.Count;
        }

        /// <summary>
        /// other must be a DataItemVariante; any other type fails the cast and throws.
        /// </summary>
        public int CompareTo(object other)
        {
            return this.Number.CompareTo(((DataItemVariante)other).Number);
        }

    }


}
