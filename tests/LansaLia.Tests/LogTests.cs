/*
 * Checks that a device started with RealtimeData=1 writes a dated run log and a CSV of realtime
 * rows while it moves. After a pitch move, SetXX is expected to drive the first three platform
 * legs to 100000 and the other three to 0.
 */
using System;
using System.IO;
using Xunit;

namespace LansaLia.Tests
{
    public class LogTests
    {
        [Fact]
        public void StartLogsAndRealtimeDataWritesTheCsv()
        {
            // Under Mono the C:\tmp\ paths are plain file names in the working directory.
            string day = DateTime.Now.ToString("yyyy-MM-dd");
            string csv = Path.GetFullPath(@"C:\tmp\" + day + "Runingdata.csv");
            string log = Path.GetFullPath(@"C:\tmp\" + day + "App.Run.Log.txt");
            // Files from earlier runs on the same day are deleted first, so the row count and log
            // text come from this run only.
            File.Delete(csv);
            File.Delete(log);
            using (var d = new Devices("RealtimeData=1"))
            {
                d.Start();
                d.Device.SetAttitude(new Attitude { Pitch = 0.05 });
                d.Steady();
                d.Device.SetXX();
                Assert.Equal(new[] { 100000, 100000, 100000, 0, 0, 0 }, d.Main(l => l[0] == 100000));
                d.Stop();
            }
            string[] rows = File.ReadAllLines(csv);
            Assert.StartsWith("time,WheelPos,Clutch,Brake,Throttle,", rows[0]);
            Assert.True(rows.Length > 10);
            // rows[1] is the first data row after the header, and it has 16 fields.
            Assert.Equal(16, rows[1].Split(',').Length);
            Assert.Contains("start DllVersion:", File.ReadAllText(log));
        }
    }
}
