/*
 * Pairs a registration state with a display name, and ToString returns that name so a combo box
 * shows it.
 */
namespace Mibelix.Banco.Comm
{
    internal class clsRegver
    {
        public gardaRiaState ver;
        public string name;

        public override string ToString()
        {
            return name;
        }
    }
}
