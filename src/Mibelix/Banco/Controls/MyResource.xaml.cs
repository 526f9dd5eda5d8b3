/*
 * ResourceDictionary subclass whose constructor adds nothing of its own.
 */
using System.Windows;

namespace Mibelix.Banco.Controls
{
    public class MyResource : ResourceDictionary
    {
        public MyResource()
        {
        }
    }
}
