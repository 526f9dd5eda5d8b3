/*
 * Declares the public class clsResult, which has no members.
 */
using System.Windows.Forms;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Db;
using Mibelix.Banco.Send;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Login;
namespace Mibelix.Banco.NetApi
{
  public class clsResult
  {

  }

}
