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

        [Fact]
        public void FirstInitWritesTheLicenceFileOnlyForAnEightDigitNumericBankCodeInRange()
        {
            var main = System.Reflection.Assembly.Load("FirstInit").GetType("Mibelix.Banco.FirstInit.Program")
                .GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            MibelixOption.Paths.AllUser = MibelixOption.Paths.CurUser = CommTests.NeuesVerzeichnis();
            foreach (var fall in new[] { ("12345678", true), ("1234567", false), ("1234567X", false), ("00000000", false), ("99999999", false) })
            {
                MibelixOption.Paths.Root = MibelixOption.Paths.FixData = CommTests.NeuesVerzeichnis();
                File.WriteAllText(MibelixOption.Paths.FixData + "BanCoInit.ini", "[Setup]\r\nBLZ=" + fall.Item1 + "\r\n");
                main.Invoke(null, null);
                Assert.Equal(fall.Item2, File.Exists(MibelixOption.Paths.FixData + "Banco8.dat"));
            }
        }
    }
}
