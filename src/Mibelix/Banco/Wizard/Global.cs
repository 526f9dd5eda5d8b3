/*
 * Keeps one shared window reference, null until some code assigns it.
 */
using System.Windows;
using System.Windows.Controls.Ribbon;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Mibelix.Banco.Wizard
{
	public static class Global
    {
		public static Window Owner;
		
	}
}
