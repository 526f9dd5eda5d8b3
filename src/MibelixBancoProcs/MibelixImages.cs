/*
 * Loads PNG images from three subfolders of a skin folder into memory and finds them by file name
 * without extension, ignoring case. Fill must run before any lookup finds an image, and each call
 * replaces everything loaded before. Lookups never return null: a missing folder or name gives an
 * item with that name and no image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mibelix.Banco.Procs
{
    /// <summary>Ein Bild des Skins mit seinem Namen (Dateiname ohne Endung).</summary>
    public class ImageItem
    {
        public string Name { get; set; }
        public ImageSource Image { get; set; }
    }

    /// <summary>
    /// Die Bilder des Skin-Ordners (Einstellung ePathMibelixADD): Unterordner Toolbar, Icons und
    /// Konten mit *.png. Ein unbekannter Name liefert ein leeres Bild.
    /// </summary>
    public class MibelixImages
    {
        /// <summary>
        /// The keys are the three folder names, compared without regard to case.
        /// </summary>
        private readonly Dictionary<string, List<ImageItem>> mBilder = new Dictionary<string, List<ImageItem>>(StringComparer.OrdinalIgnoreCase);

        public void Fill(string path)
        {
            mBilder.Clear();
            foreach (string ordner in new[] { "Toolbar", "Icons", "Konten" })
            {
                var list = new List<ImageItem>();
                // A null path counts as empty, which leaves the folder name as a relative path.
                string dir = Path.Combine(path ?? "", ordner);
                if (Directory.Exists(dir))
                    foreach (string f in Directory.GetFiles(dir, "*.png").OrderBy(f => f))
                    {
                        try
                        {
                            var bmp = new BitmapImage();
                            bmp.BeginInit();
                            // OnLoad reads the whole file during EndInit, so the file is not kept
                            // open afterwards. Freeze makes the bitmap read-only and usable from
                            // other threads.
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            bmp.UriSource = new Uri(f);
                            bmp.EndInit();
                            bmp.Freeze();
                            list.Add(new ImageItem { Name = Path.GetFileNameWithoutExtension(f), Image = bmp });
                        }
                        catch (Exception) { }
                    }
                // Every folder gets an entry, which is an empty list when the folder does not
                // exist.
                mBilder[ordner] = list;
            }
        }

        private ImageItem ByName(string ordner, string name)
        {
            List<ImageItem> list;
            ImageItem item = null;
            if (mBilder.TryGetValue(ordner, out list))
                item = list.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
            // The fallback item carries the requested name and a null Image.
            return item ?? new ImageItem { Name = name };
        }

        public ImageItem ToolbarByName(string name) { return ByName("Toolbar", name); }
        public ImageItem IconByName(string name) { return ByName("Icons", name); }
        public ImageItem KontoIconByName(string name) { return ByName("Konten", name); }

        public List<ImageItem> Konten
        {
            // The loaded list itself is returned, so changes made by a caller affect later
            // lookups. Before Fill a new empty list is returned.
            get { List<ImageItem> list; return mBilder.TryGetValue("Konten", out list) ? list : new List<ImageItem>(); }
        }
    }
}
