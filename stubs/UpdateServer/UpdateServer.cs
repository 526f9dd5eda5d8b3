// Stand-in for the update server of 020 (update.ini and the installer files under .../Update/Update8/).
// Plain HTTP on 127.0.0.1, serving the files of one folder by name; the program is pointed at it by
// <IniPfad>BanCoZedi.ini, section [Update], URL=http://127.0.0.1:<Port>/ (tests start it; it does not
// run inside the program).
using System.IO;

namespace Mibelix.Banco.Stubs
{
    public class UpdateServer : StubHttpServer
    {
        public UpdateServer(string ordner) : base(null, (pfad, inhalt) =>
        {
            string file = Path.Combine(ordner, Path.GetFileName(System.Uri.UnescapeDataString(pfad)));
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        })
        {
        }
    }
}
