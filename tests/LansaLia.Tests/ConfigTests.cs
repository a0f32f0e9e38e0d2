/*
 * Tests IniHelper on a temp file and how MaxPusles scales the platform targets. IniHelper replaces
 * keys only within their own section and adds new keys and sections. A null value removes a key,
 * and a null key removes a whole section. Absent keys, sections and files read as an empty string.
 */
using System;
using System.IO;
using Xunit;

namespace LansaLia.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void IniHelperWritesReadsAndDeletes()
        {
            string path = Path.GetTempFileName();
            try
            {
                // Version appears in two sections so writes can be checked to touch only the named
                // one; the spaces in "Wheel = 0.56" must not reach the value.
                File.WriteAllText(path, "; comment\n[Setting]\nVersion=1\nWheel = 0.56\n[Other]\nVersion=9\n");
                var ini = new IniHelper(path);
                ini.WriteValue("Setting", "Version", "3");
                ini.WriteValue("Setting", "MaxPusles", "100000");
                ini.WriteValue("New", "Key", "v");
                Assert.Equal("3", ini.ReadValue("Setting", "Version"));
                Assert.Equal("100000", ini.ReadValue("Setting", "MaxPusles"));
                Assert.Equal("0.56", ini.ReadValue("Setting", "Wheel"));
                Assert.Equal("9", ini.ReadValue("Other", "Version"));
                Assert.Equal("v", ini.ReadValue("New", "Key"));

                ini.WriteValue("Setting", "Version", null);
                Assert.Equal("", ini.ReadValue("Setting", "Version"));
                Assert.Equal("0.56", ini.ReadValue("Setting", "Wheel"));
                Assert.Equal("", ini.ReadValue("Setting", "Missing"));
                // A null key drops the whole section: the comment line stays and [Other] follows
                // it directly.
                ini.WriteValue("Setting", null, null);
                Assert.Equal("", ini.ReadValue("Setting", "Wheel"));
                Assert.Equal("9", ini.ReadValue("Other", "Version"));
                Assert.StartsWith("; comment\n[Other]", File.ReadAllText(path));
                Assert.Equal("", new IniHelper(path + ".missing").ReadValue("Setting", "Version"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MaxPuslesFromTheIniScalesTheLegTargets()
        {
            // Uses its own Devices instead of a shared fixture, because MaxPusles must be in the
            // ini before the constructor's ReloadConfig.
            using (var d = new Devices("MaxPusles=100000"))
            {
                int mark = d.Platform.Count;
                d.Start();
                // Mid height is 127 of a 255 stroke: 127 * 100000 / 255, where the default gives 99607.
                Assert.Equal(49803, Devices.Legs(d.Platform.Wait(mark, f => Devices.Legs(f)[0] >= 49803))[0]);
            }
        }
    }
}
