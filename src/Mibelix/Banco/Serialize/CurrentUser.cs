/*
 * Holds one user's stored state: version number, grid, options, docked bar pages, exports and
 * window placements. The lookup helpers scan the lists by Key and return the first match.
 * GetWindow instead creates and stores a zeroed entry when no window matches.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Serialize
{
    public class CurrentUser
    {
        #region Members
        /// <summary>
        /// Every member is created at construction, so a new instance holds no null list or object
        /// here.
        /// </summary>
        public VersionNr Version = new VersionNr();
        public MibelixGrid Grid = new MibelixGrid();
        public Options Option = new Options();
        public List<DockPage> DockBars = new List<DockPage>();
        public Export Exports = new Export();
        public List<Form> Windows = new List<Form>();
        #endregion

        #region Functions
        public CurrentUser()
        {
            // Export's own lists are set here, so Fields and LastExports start empty rather than
            // null.
            Exports.Fields = new List<Felder>();
            Exports.LastExports = new List<LastExport>();
        }

        /// <summary>
        /// Searches every page with the given key, not just the first, and returns the first bar
        /// found there; null if nothing matches.
        /// </summary>
        public DockBar DockBar(string sDockBarPage, string sDockBar)
        {
            foreach (DockPage es in DockBars)
            {
                if (es.Key == sDockBarPage)
                {
                    foreach (DockBar e in es.PageDockBars)
                    {
                        if (e.Key == sDockBar) return e;
                    }
                }
            }
            return null;
        }

        public List<DockBar> PageDockBars(string sKey)
        {
            foreach (DockPage es in DockBars)
            {
                if (es.Key == sKey)
                {
                    return es.PageDockBars;
                }
            }
            return null;
        }

        public DockPage GetDockPage(string sKey)
        {
            foreach (DockPage es in DockBars)
            {
                if (es.Key == sKey) return es;
            }
            return null;
        }

        public Form GetWindow(string sKey)
        {
            foreach (Form es in Windows)
            {
                if (es.Key == sKey) return es;
            }

            // A missing key gets a new entry with zero position and size, so later calls with that
            // key return this same object.
            Form neu = new Form();
            neu.Top = 0;
            neu.Left = 0;
            neu.Height = 0;
            neu.Key = sKey;
            neu.IsMaximized = false;
            neu.Width = 0;

            Windows.Add(neu);
            return neu;
        }
        #endregion
    }
}
