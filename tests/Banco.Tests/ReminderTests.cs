using System.IO;
using Mibelix.Banco.Reminder;
using Xunit;

namespace Banco.Tests
{
    public class ReminderTests
    {
        [Fact]
        public void StartLogBeginsAFreshFileAndDoLogAppends()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "old run\n");
            Subs.PathLog = path;
            Subs.StartLog("start");
            Subs.DoLog("second");
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(": start", lines[0]);
            Assert.EndsWith(": second", lines[1]);
        }
    }
}
