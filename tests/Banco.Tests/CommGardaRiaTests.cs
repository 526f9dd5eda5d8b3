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
        // the licence file as the vendor's answer leaves it; the gate reads it again
        static void Lizenz(string alle, System.Action<UserDaten> aendern)
        {
            CommTests.Speichere(alle + "Banco8.dat", aendern);
            // The result is dropped; the call is made only for its refresh.
            MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DoRefresh);
        }

        [Fact]
        public void FirstInitWritesTheBankFileThatTheFirstStartTakesOverAsATrial()
        {
            // Two separate folders keep the bank file written by NewFile (FixData) apart from the
            // user folder (AllUser), so the last assert shows that reading the licence leaves
            // Banco8.dat in AllUser.
            string fix = CommTests.NeuesVerzeichnis(), alle = CommTests.NeuesVerzeichnis();
            // The BLZ and bank name given here come back through the licence read below, with the
            // state set to the trial.
            Assert.True(new GardaRia(true).NewFile(fix + "Banco8.dat", "12345678", "Beispiel GmbH, Musterstadt"));
            // The paths are set only after NewFile and before LicFile is built, so that the read
            // finds the new file in fix.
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
                // The ini in AllUser sends the [Comm] traffic to the server's HTTPS URL, which
                // carries the port the listener was given.
                File.WriteAllText(alle + "BanCoZedi.ini", "[Comm]\r\nIP=" + server.Url + "\r\n");
                GardaRia comm = new GardaRia();
                // With no licence file in the new folder, the user is in the trial.
                Assert.Equal(gardaRiaState.TestStarted, comm.User.State);
                comm.User.Vorname = "Erika";
                comm.User.EMail = "erika@example.org";
                comm.Modus = gardaRiaModus.CheckUser;
                // The job ends on another thread; Finished sets the event, and a WaitOne that
                // times out after 30 seconds returns false and fails the test.
                ManualResetEvent fertig = new ManualResetEvent(false);
                comm.Finished += () => fertig.Set();
                // Send() shows the connection window, which starts StartSend; here StartSend runs without it.
                typeof(GardaRia).GetField("mConnWin", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(comm, new ConnWin("Freischaltung", "") { Comm = comm });
                // Result and Error are read only once Finished has fired.
                typeof(GardaRia).GetMethod("StartSend", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(comm, null);
                Assert.True(fertig.WaitOne(30000));

                // Nachrichten holds the requests already decoded from base64; the first is the
                // check request that CheckUser sends.
                Assert.StartsWith("ALFMSG:8:AKCHK:", server.Nachrichten[0]);
                Assert.Equal(gardaRiaResult.Error, comm.Result);
                // The server's refusal, code 9041, comes back as KundeNichtFreigeschaltet.
                Assert.Equal(gardaRiaFehler.KundeNichtFreigeschaltet, comm.Error.Code);
                // A new GardaRia reads the licence again and still finds the trial, so a refusal
                // does not end it.
                Assert.Equal(gardaRiaState.TestStarted, new GardaRia().User.State);
            }
        }
    
        [Fact]
        public void TheFunctionsAreOpenDuringTheTrialAndClosedWhenItIsOver()
        {
            string alle = CommTests.NeuesVerzeichnis();
            MibelixOption.Paths.AllUser = alle;
            // MibelixOption is static, so this refresh drops what an earlier test left in the
            // gate.
            MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.DoRefresh);
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Auswertung));
            // a trial without its own version tests the Profi version: the search, but no invoices
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SUCHE));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RECHNUNG));

            // A trial tied to the Business version opens the invoices that the default trial keeps
            // closed.
            Lizenz(alle, u => u.TestVer = gardaRiaState.RegBusiness);
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RECHNUNG));

            // With the start date 31 days back the trial is over, and even the functions it opened
            // are closed.
            Lizenz(alle, u => u.StartDatum = CommTests.Tag(-31));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Auswertung));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SUCHE));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RECHNUNG));
        }

        [Fact]
        public void EachEditionOpensItsFunctionsAndNoHigherOnes()
        {
            string alle = CommTests.NeuesVerzeichnis();
            MibelixOption.Paths.AllUser = alle;
            // the basic version sends transfers, but no direct debits, foreign transfers or statements
            Lizenz(alle, u => u.State = gardaRiaState.RegBasis);
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.PermitSend));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPASingleDebit));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllTransA));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.HbKontoAuszug));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SUCHE));

            // the higher editions open what pageNotAvail places in them (functions the older list does not name) and no more
            Lizenz(alle, u => u.State = gardaRiaState.RegSpezial);
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SUCHE));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RECHNUNG));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Modules_BenutzerRechte));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.LastTermin));     // the list's own edition stays
            gardaRiaState abVer;
            // FunctionText gives the function's label and, through abVer, the edition that opens
            // it; RegBusiness fits RECHNUNG being closed under RegSpezial above.
            Assert.Equal("Rechnungen erfassen", new GardaRia().FunctionText(MibelixOption.mibelixFunctions.RECHNUNG, out abVer));
            Assert.Equal(gardaRiaState.RegBusiness, abVer);

            // Business opens the invoices and the user-rights module that RegSpezial kept closed.
            Lizenz(alle, u => u.State = gardaRiaState.RegBusiness);
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.RECHNUNG));
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.UEBANZ));
            Assert.True(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Modules_BenutzerRechte));
            Assert.False(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.EBICS));          // a module of its own
        }
    }
}
