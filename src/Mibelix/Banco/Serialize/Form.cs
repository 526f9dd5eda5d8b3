/*
 * Stores one window's key, position, size and maximized flag; CurrentUser.GetWindow creates zeroed
 * entries.
 */
namespace Mibelix.Banco.Serialize
{
    public class Form
    {
        #region Properties
        public string Key { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public bool IsMaximized { get; set; }
        #endregion
    }
}
