using System;
using System.Collections.Generic;
using Mibelix.Banco.Charts.Interfaces;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Container für Zusatzinfos - kann ggf auch ohne interface benutzt werden ergo public
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataContainerZusatzinfos : IDataContainerZusatzinfos
    {
        /// <summary>
        /// list of years + infos 
        /// </summary>
        List<DataItemYearZusatzinfos> _lstYears = new List<DataItemYearZusatzinfos>();
        public DataContainerZusatzinfos() 
        { }

        /// <summary>
        /// create instance for that one year info singe
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        public DataItemYearZusatzinfos createYear(int year)
        {
            // Only builds the item; it must be passed to addYear to appear in the list.
            DataItemYearZusatzinfos item = new DataItemYearZusatzinfos();
            item.Year = year;
            return item;
        }

        public void addYear(DataItemYearZusatzinfos year)
        {
            _lstYears.Add(year);
        }

        /// <summary>
        /// Returns the live list, so changes by the caller change this container.
        /// </summary>
        public List<DataItemYearZusatzinfos> getList()
        {
            return _lstYears;
        }

        /// <summary>
        /// Adds one year with up to three notes; addText skips blank strings and throws on a null
        /// one. Calling twice for the same year adds a second entry rather than merging.
        /// </summary>
        public void createRandom(int year, String text1, String text2, String text3) 
        {
            DataItemYearZusatzinfos item = createYear(year);
            item.addText(text1);
            item.addText(text2);
            item.addText(text3);
            addYear(item);
        }
      
    }

}
