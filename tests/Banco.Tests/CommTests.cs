/*
 * Tests the licence file and two communication features against temporary files: the trial and its
 * expiry, holding trial days when the clock is set back, refusing a changed licence file, and the
 * grace period after a registration moves to another computer; then stored depot prices and an
 * update ini fetched from a local server. Lade and Speichere both go through LicFile, and
 * Speichere loads, changes and saves, so a test can age stored dates before its next load. Every
 * file sits in its own new directory, so no two tests share one.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Option;
using Mibelix.Banco.Stubs;
using Xunit;

namespace Banco.Tests
{
    [Collection("Comm")]   // both Comm classes set MibelixOption.Paths
    public class CommTests
    {
        /// <summary>
        /// Today shifted by tage days as yyyyMMdd; Tag(-31) is 31 days ago, one day past the 30-day
        /// trial.
        /// </summary>
        internal static string Tag(int tage) { return DateTime.Today.AddDays(tage).ToString("yyyyMMdd"); }

        internal static string NeueDatei()
        {
            // A GUID-named directory per call keeps each test away from files of earlier runs;
            // only the file name inside is fixed.
            string dir = Path.Combine(Path.GetTempPath(), "comm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "Banco8.dat");
        }

        internal static string NeuesVerzeichnis()
        {
            // Uses NeueDatei only for its fresh directory; the trailing separator lets callers
            // append file names by concatenation, as with ordner + "update.ini".
            return Path.GetDirectoryName(NeueDatei()) + Path.DirectorySeparatorChar;
        }

        internal static string Daten([CallerFilePath] string quelle = "")
        {
            // CallerFilePath is filled in at compile time, so the folder is found next to this
            // source file rather than the build output.
            return Path.Combine(Path.GetDirectoryName(quelle), "Data", "Comm");
        }

        internal static UserDaten Lade(string file, bool erwartet = true)
        {
            UserDaten user = new UserDaten();
            // LadeUser's result is asserted against erwartet, so a caller expecting a refused file
            // passes false; the user is returned either way.
            Assert.Equal(erwartet, new LicFile(user, true) { LicenseFile = file }.LadeUser());
            return user;
        }

        internal static void Speichere(string file, Action<UserDaten> aendern)
        {
            UserDaten user = new UserDaten();
            LicFile lic = new LicFile(user, true) { LicenseFile = file };
            // Loading first means the fields the action leaves alone are written back with their
            // stored values.
            lic.LadeUser();
            aendern(user);
            lic.SaveUser(true);
        }

        [Fact]
        public void FirstStartBeginsTheTrialAndAnExpiredTrialStaysOverWithoutAValidCode()
        {
            string file = NeueDatei();
            UserDaten user = Lade(file);
            Assert.Equal(gardaRiaState.TestStarted, user.State);
            Assert.Equal(30, user.RestTage);
            Assert.Equal(Tag(0), user.StartDatum);

            // A start date 31 days back with LastDatum emptied puts the file one day past the
            // 30-day trial.
            Speichere(file, u => { u.StartDatum = Tag(-30 - 1); u.LastDatum = ""; });
            UserDaten abgelaufen = new UserDaten();
            LicFile lic = new LicFile(abgelaufen, true) { LicenseFile = file };
            lic.LadeUser();
            Assert.Equal(gardaRiaState.TestOver, abgelaufen.State);
            Assert.Equal(0, abgelaufen.RestTage);

            // A wrong code returns false, and the reload shows TestOver, so nothing stored
            // changed.
            Assert.False(lic.RestartCode("ZZZZZZ"));
            Assert.Equal(gardaRiaState.TestOver, Lade(file).State);
        }

        [Fact]
        public void SettingTheClockBackDoesNotGiveBackTrialDays()
        {
            string file = NeueDatei();
            Lade(file);
            // LastDatum ten days ahead is kept as the date reached: 30 - 10 = 20 days remain, and
            // LastDatum is not moved back to today.
            Speichere(file, u => u.LastDatum = Tag(10));   // the program already ran 10 days "later"
            UserDaten user = Lade(file);
            Assert.Equal(30 - 10, user.RestTage);
            Assert.Equal(Tag(10), user.LastDatum);
        }

        [Fact]
        public void AChangedLicenceFileIsNotLoadedAndNotOverwritten()
        {
            string file = NeueDatei();
            Lade(file);
            string[] zeilen = File.ReadAllLines(file);
            for (int i = 0; i < zeilen.Length; i++)
                if (zeilen[i].StartsWith("State=")) zeilen[i] = "State=" + Convert.ToBase64String(Encoding.UTF8.GetBytes("35"));
            File.WriteAllLines(file, zeilen);

            UserDaten user = new UserDaten();
            LicFile lic = new LicFile(user, true) { LicenseFile = file };
            // Loading fails, the state stays below RegBasis, SaveUser refuses too, and the file
            // still equals the edited lines.
            Assert.False(lic.LadeUser());
            Assert.True(user.State < gardaRiaState.RegBasis);
            Assert.False(lic.SaveUser(true));
            Assert.Equal(zeilen, File.ReadAllLines(file));
        }

        [Fact]
        public void ARegistrationMovedToAnotherComputerLapsesAfterTheGracePeriod()
        {
            string file = NeueDatei();
            Lade(file);
            // A different SysInfo makes the next load stamp SysInfoChgDatum with today and leave
            // 14 days with the registration kept.
            Speichere(file, u => { u.State = gardaRiaState.RegProfi; u.SysInfo = "ANDERER-PC"; });
            UserDaten user = Lade(file);
            Assert.Equal(gardaRiaState.RegProfi, user.State);
            Assert.Equal(Tag(0), user.SysInfoChgDatum);
            Assert.Equal(14, user.RestTage);

            // A change date 15 days back exceeds the 14 days, so the registration drops to
            // TestOver.
            Speichere(file, u => u.SysInfoChgDatum = Tag(-14 - 1));
            Assert.Equal(gardaRiaState.TestOver, Lade(file).State);
        }
    
        // Depot prices (005 colAktien): fetched prices go into Kurse.ai8, made on first use from the template in FixData, and are
        // read back for the depot chart; storing the same days again adds nothing.
        [Fact]
        public void FetchedPricesAreStoredInKurseAi8AndReadBack()
        {
            // FixData is the build output's template folder and AllUser an empty directory, so
            // Kurse.ai8 has to be made from the template.
            MibelixOption.Paths.FixData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData") + Path.DirectorySeparatorChar;
            MibelixOption.Paths.AllUser = NeuesVerzeichnis();
            colAktien col = new colAktien();
            clsAktie a = col.Add("123456", "DE0001234567", "Muster AG");
            a.KursAdd("20250102", "50,10");
            a.KursAdd("20250103", "52,40");
            Assert.True(col.WriteToDB(null));
            // The same two days are written again; reading back still gives two prices.
            Assert.True(col.WriteToDB(null));
            colAktien neu = new colAktien();
            Assert.True(neu.ReadDB());
            Assert.Equal(1, neu.Count);
            Assert.Equal("Muster AG", neu.Item(0).Name);
            Assert.Equal(2, neu.Item(0).KursCount);
            Assert.Equal("52,40", neu.Item(0).Kurs(1).Kurs);
        }

        [Fact]
        public void TheUpdateIniFromTheUpdateServerNamesTheNewVersionAndOffersTheUpgradeOnlyToItsBanks()
        {
            string alle = NeuesVerzeichnis(), ordner = NeuesVerzeichnis();
            MibelixOption.Paths.AllUser = alle;
            MibelixOption.Paths.CurUser = NeuesVerzeichnis();
            File.WriteAllText(ordner + "update.ini", "[Update]\r\nDate=20991231\r\nMinVersion=8.0.0\r\nalle=8.9.0*BanCo8Update.exe*1000*20991231\r\n"
                + "[Changes]\r\n8.9.0=Neu\\Schneller\r\n[Upgrade]\r\nNewVersion=9\r\nVonBlz=10000000\r\nBisBlz=19999999\r\nFile=BanCo9.exe\r\n");
            using (UpdateServer server = new UpdateServer(ordner))
            {
                // BanCoZedi.ini in AllUser points the update URL at the local server.
                File.WriteAllText(alle + "BanCoZedi.ini", "[Update]\r\nURL=" + server.Url + "\r\n");
                Mibelix.Banco.Update.clsUpdate upd = new Mibelix.Banco.Update.clsUpdate { CommBlz = "12345678" };
                // as clsUpdate.DownloadIni loads it (without its progress window)
                Directory.CreateDirectory(upd.UpdatePath);
                ManualResetEvent fertig = new ManualResetEvent(false);
                Mibelix.Banco.Sockets.MibelixSocket sock = new Mibelix.Banco.Sockets.MibelixSocket();
                sock.Complete += () => fertig.Set();
                sock.Progress += p => { };
                // An error also sets the event, so a failed download ends the wait and fails the
                // asserts that follow.
                sock.OnError += (text, quelle) => fertig.Set();
                sock.Download(Mibelix.Banco.Update.clsUpdate.UpdateUrl + "update.ini", upd.UpdatePath + "update.ini");
                Assert.True(fertig.WaitOne(30000));

                Assert.True(upd.ReadUpdateIni());
                Assert.Equal("8.9.0", upd.Version);
                Assert.Equal(new[] { "Neu", "Schneller" }, upd.Changes);
                // 12345678 lies within VonBlz 10000000 to BisBlz 19999999, so the upgrade is
                // offered; 50010517 lies outside.
                Assert.True(upd.UpgradeExists);

                Mibelix.Banco.Update.clsUpdate andereBank = new Mibelix.Banco.Update.clsUpdate { CommBlz = "50010517" };
                andereBank.ReadUpdateIni();
                Assert.False(andereBank.UpgradeExists);

                // the program's own version (the build's) is not below MinVersion: the newer 8.9.0 is offered
                Assert.StartsWith("8.", MibelixOption.GetSetting(MibelixOption.mibelixSettings.Programmversion));
                Assert.True(upd.CheckUpdate());
                Assert.False(upd.IsVersionToOld);
                // an older release (dated before the program) is not offered, nor one that needs a later version
                File.WriteAllText(upd.UpdatePath + "update.ini", "[Update]\r\nDate=20000101\r\nMinVersion=7.0.0\r\nalle=7.9.0*BanCo7Update.exe*1000*20000101\r\n");
                // Date 20000101 and version 7.9.0 are older than the program, so no update.
                Assert.False(upd.CheckUpdate());
                File.WriteAllText(upd.UpdatePath + "update.ini", "[Update]\r\nDate=20991231\r\nMinVersion=8.5.0\r\nalle=8.9.0*BanCo8Update.exe*1000*20991231\r\n");
                // MinVersion 8.5.0 is above the program's version: nothing offered and
                // IsVersionToOld set.
                Assert.False(upd.CheckUpdate());
                Assert.True(upd.IsVersionToOld);
            }
        }
    }
}
