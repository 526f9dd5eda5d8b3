/*
 * Declares the communication module choice and the modes the wizard runs in.
 */
using System.Windows;

namespace Mibelix.Banco.Comm
{
	public enum CommModule
	{
		Ebics = 0,
		EBICS = Ebics
	}

	enum WizMode
	{
		PrgStart = 0,
		Standard = 1,
		NotAvail = 2,
		Upgrade = 3,
		BetaTest = 4,
		BuyEBICS = 5
	}
}
