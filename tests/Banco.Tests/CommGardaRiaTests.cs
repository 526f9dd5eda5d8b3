using System.IO;
using System.Reflection;
using System.Threading;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Option;
using Mibelix.Banco.Stubs;
using Xunit;

namespace Banco.Tests
{
    /// <summary>Jobs through GardaRia (005) and the function gate (012 clsFreischalt); helpers in CommTests.</summary>
    [Collection("Comm")]
    public class CommGardaRiaTests
    {
        [Fact]
        public void FirstInitWritesTheBankFileThatTheFirstStartTakesOverAsATrial()
        {
            string fix = CommTests.NeuesVerzeichnis(), alle = CommTests.NeuesVerzeichnis();
            Assert.True(new GardaRia(true).NewFile(fix + "Banco8.dat", "12345678", "Beispiel GmbH, Musterstadt"));
            MibelixOption.Paths.FixData = fix;
            MibelixOption.Paths.AllUser = alle;
            UserDaten user = new LicFile(new UserDaten()).User;
            Assert.Equal("12345678", user.BLZ);
            Assert.Equal("Beispiel GmbH, Musterstadt", user.BankName);
            Assert.Equal(gardaRiaState.TestStarted, user.State);
            Assert.True(File.Exists(alle + "Banco8.dat"));
        }

        [Fact]
        public void TheLicenceCheckAgainstTheRefusingServerLeavesTheProgramInItsTrial()
        {
            string alle = CommTests.NeuesVerzeichnis();
            MibelixOption.Paths.AllUser = alle;
            using (VendorServer server = new VendorServer(Path.Combine(CommTests.Daten(), "stub.pfx")))
            {
                File.WriteAllText(alle + "BanCoZedi.ini", "[Comm]\r\nIP=" + server.Url + "\r\n");
                GardaRia comm = new GardaRia();
                Assert.Equal(gardaRiaState.TestStarted, comm.User.State);
                comm.User.Vorname = "Erika";
                comm.User.EMail = "erika@example.org";
                comm.Modus = gardaRiaModus.CheckUser;
                ManualResetEvent fertig = new ManualResetEvent(false);
                comm.Finished += () => fertig.Set();
                // Send() shows the connection window, which starts StartSend; here StartSend runs without it.
                typeof(GardaRia).GetField("mConnWin", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(comm, new ConnWin("Freischaltung", "") { Comm = comm });
                typeof(GardaRia).GetMethod("StartSend", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(comm, null);
                Assert.True(fertig.WaitOne(30000));

                Assert.StartsWith("ALFMSG:8:AKCHK:", server.Nachrichten[0]);
                Assert.Equal(gardaRiaResult.Error, comm.Result);
                Assert.Equal(gardaRiaFehler.KundeNichtFreigeschaltet, comm.Error.Code);
                Assert.Equal(gardaRiaState.TestStarted, new GardaRia().User.State);
            }
        }
    
        [Fact]
        public void TheFunctionsAreOpenDuringTheTrialAndClosedWhenItIsOver()
        {
            string alle = CommTests.NeuesVerzeichnis();
            MibelixOption.Paths.AllUser = alle;
            MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DoRefresh);
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Auswertung));

            CommTests.Speichere(alle + "Banco8.dat", u => u.StartDatum = CommTests.Tag(-31));
            MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DoRefresh);
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Auswertung));
        }

        [Fact]
        public void TheBasicVersionSendsTransfersButNoDirectDebitsForeignTransfersOrStatements()
        {
            string alle = CommTests.NeuesVerzeichnis();
            MibelixOption.Paths.AllUser = alle;
            CommTests.Speichere(alle + "Banco8.dat", u => u.State = gardaRiaState.RegBasis);
            MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DoRefresh);
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.PermitSend));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPASingleDebit));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllTransA));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbKontoAuszug));
        }
    }
}
