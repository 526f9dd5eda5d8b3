/*
 * Plain data holder with public fields describing one bank user's online connection, security
 * setup and application data path; it has no behaviour.
 */
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using System;

namespace Mibelix.Banco.Send
{
    public class clsUser {
		public String BLZOnline;
		public String BankName;
		public int    HBCIVersion;
		public String IPAddress;
		public int    BankId;
		public int    SecModus;
		public int    Port;
		public int    Medium;
		public int    KeyLen;
		public bool	  AddMedium;
		public String PathAppData;
	}
}
