/*
 * Converts a System.Drawing bitmap into a WPF Image by encoding it as PNG in memory and decoding
 * it into a BitmapImage. A null bitmap yields an Image with no source.
 */
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Überträgt die Grafik eines Windows-Forms-Diagramms in ein WPF-Image.
    /// </summary>
    public static class clsChart
    {
        public static Image ConvertImageToWpfImage(System.Drawing.Bitmap bmp)
        {
            var img = new Image();
            if (bmp == null) return img;
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Position = 0;
                var bi = new BitmapImage();
                bi.BeginInit();
                // OnLoad makes EndInit read all the data at once, so the stream can be disposed at
                // the end of the using block. Freeze then makes the image usable from other
                // threads.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = ms;
                bi.EndInit();
                bi.Freeze();
                img.Source = bi;
            }
            return img;
        }
    }
}
