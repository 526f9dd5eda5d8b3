/*
 * Holds one login user as UserList.Fill reads it, with full paths and the restricted flag derived
 * from Benutzertyp; ToString returns UserName, so lists that show UserData objects display the
 * name.
 */
namespace Mibelix.Banco.Login
{
  public class UserData
  {
    public int    UserID { get; set; }
    public string UserName  { get; set; }
    public string DbPath    { get; set; }
    public string IniFile   { get; set; }
    public bool   Eingeschr { get; set; }
    public bool   ADO       { get; set; }
    public bool   Aktiv     { get; set; }
    public bool   HasPassword { get; set; }
    public bool   PwdResetAllowed { get; set; }
    public int    DbId    { get; set; }
    public string DbMail    { get; set; }
    public string Rechte    { get; set; }

    public int    EingeschrBenutzerId { get; set; }

    public override string ToString()
    {
      return this.UserName;
    }
  }
}
