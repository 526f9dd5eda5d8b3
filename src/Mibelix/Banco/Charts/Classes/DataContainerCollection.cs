/*
 * Keeps a list of chart data containers and finds them by diagram type, by type plus Guid, or by
 * 1-based position among the Fremdmittel or FremdmittelRiester containers. Containers stay in the
 * order they were added. Every lookup scans from the start and returns the first match, or null
 * when nothing matches. Enumeration runs over the same list, so it yields the containers in
 * insertion order.
 */
using Mibelix.Banco.Charts.Enums;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mibelix.Banco.Charts.Classes
{
    class DataContainerCollection : IEnumerable
    {
        List<DataContainerBase> _lst = new List<DataContainerBase>();

        public DataContainerCollection()
        {
        }

        /// <summary>
        /// Does not check for duplicates: adding a second container of the same type keeps both,
        /// and get(type) then finds the earlier one.
        /// </summary>
        public void add(DataContainerBase value)
        {
            _lst.Add(value);
        }

        public DataContainerBase get(EnumDiagrammType type)
        {
            foreach (var item in _lst)
            {
                if (item.type.Equals(type))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Only DataContainerFremdmittel and DataContainerFremdmittelRiester items are compared by
        /// ID, so a container of any other class is not returned here even when its type matches.
        /// </summary>
        public DataContainerBase get(EnumDiagrammType type, Guid id)
        {
            foreach (var item in _lst)
            {
                if (item.type.Equals(type))
                {
                    if (item is DataContainerFremdmittel)
                    {
                        if (((DataContainerFremdmittel)item).ID.Equals(id))
                        {
                            return item;
                        }
                    }
                    else if (item is DataContainerFremdmittelRiester)
                    {
                        if (((DataContainerFremdmittelRiester)item).ID.Equals(id))
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// pos is 1-based: 1 returns the first Fremdmittel container, while 0, a negative value or
        /// a value beyond the number of such containers gives null.
        /// </summary>
        public DataContainerBase getFremdmittel(int pos)
        {
            int count = 0;
            for (int ix = 0; ix < _lst.Count; ix++)
            {
                DataContainerBase item = _lst[ix];
                // An item counts only when its type is Fremdmittel and it is a
                // DataContainerFremdmittel, e.g. with [Fremdmittel A, Gesamtzinsen, Fremdmittel B]
                // a pos of 2 returns B.
                if (item.type.Equals(EnumDiagrammType.Fremdmittel))
                {
                    if (item is DataContainerFremdmittel)
                    {
                        count++;
                        if (count == pos)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same 1-based counting as getFremdmittel but only counts FremdmittelRiester
        /// items of class DataContainerFremdmittelRiester.
        /// </summary>
        public DataContainerBase getFremdmittelRiester(int pos)
        {
            int count = 0;
            for (int ix = 0; ix < _lst.Count; ix++)
            {
                DataContainerBase item = _lst[ix];
                if (item.type.Equals(EnumDiagrammType.FremdmittelRiester))
                {
                    if (item is DataContainerFremdmittelRiester)
                    {
                        count++;
                        if (count == pos)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Implemented explicitly, so foreach over the collection works but each item comes back as
        /// object and has to be cast to DataContainerBase.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _lst.GetEnumerator();
        }

        /// <summary>
        /// Checks if the given type is avaialble
        /// </summary>
        /// <param name="type">the type to check</param>
        /// <returns>true, if type is found, else false</returns>
        public bool Contains(EnumDiagrammType type)
        {
            // Suche in der Datensammlung nach einem Datencontainer
            // mit dem angegebenen Typ.
            foreach (DataContainerBase item in _lst)
            {
                // For enum values == gives the same result as the Equals calls used in get.
                if (item.type == type) return true;
            }
            return false;
        }
    }
}
