/*
 * Holds an ID with the display text that ToString returns for list display.
 */
namespace Mibelix.Banco.Exe.Forms
{
    class clsMedium
    {
        public int ID;
        public string Text;

        public override string ToString()
        {
            return this.Text;
        }
    }
}
