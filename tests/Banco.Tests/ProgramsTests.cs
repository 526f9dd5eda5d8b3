using System.IO;
using Mibelix.Banco.Option;
using Xunit;

namespace Banco.Tests
{
    [Collection("Comm")]   // sets MibelixOption.Paths
    public class ProgramsTests
    {
        [Fact]
        public void TheUpdateCheckOffersAnUpdateOnlyWhenUpdateIniIsNewerThanTheProgram()
        {
            MibelixOption.Paths.CurUser = CommTests.NeuesVerzeichnis();
            foreach (var fall in new[] { ("20991231", true), ("20000101", false) })
            {
                var upd = new Mibelix.Banco.Update.clsUpdate();
                Directory.CreateDirectory(upd.UpdatePath);
                File.WriteAllText(upd.UpdatePath + "update.ini", "[Update]\r\nDate=" + fall.Item1 + "\r\nMinVersion=0\r\nalle=8.9.0*BanCo8Update.exe*1000*" + fall.Item1 + "\r\n");
                Assert.Equal(fall.Item2, upd.CheckUpdate());
            }
        }
    }
}
