/*
 * Checks how SimulateDevice decodes the board's input frame into State and which commands it sends
 * the board, on one started device shared by the class. Frames start with every io at 1 and only
 * the tested fields changed. They are fed from the board socket until a condition on the State
 * object holds. The same State instance from GetState is re-read after feeding, so it is updated
 * in place. Tests that change the ini, lamps or error callback restore them in finally, because
 * the next test reuses the device.
 */
using System;
using System.Threading;
using Xunit;

namespace LansaLia.Tests
{
    public class CockpitTests : IClassFixture<StartedDevices>
    {
        readonly StartedDevices d;

        public CockpitTests(StartedDevices devices)
        {
            d = devices;
        }

        /// <summary>
        /// fval n is a little-endian float at 44 + 4n, so fval 8 sits at 76.
        /// </summary>
        static void Put(byte[] f, int fval, float value)
        {
            BitConverter.GetBytes(value).CopyTo(f, 44 + 4 * fval);
        }

        [Fact]
        public void ControlsAreDecodedByVersion()
        {
            // Fetched once; the conditions below keep reading this object while frames arrive.
            State s = d.Device.GetState();
            byte[] frame = Devices.Frame(f =>
            {
                // An io at 0 counts as active: io10 gives KEYON, and under Version 1 the test also
                // expects KEYStart.
                f[4 + 9] = 0;   // io10: key on
                f[4 + 11] = 0;  // io12: horn
                f[4 + 20] = 0;  // io21: first gear
                f[4 + 6] = 0;   // io7: high beam
                f[4 + 13] = 0;  // io14: wiper mist
                // The expected 66 for the handbrake fits fval 8 at 2.9 within HandBrake=2.5,3.1:
                // (2.9 − 2.5) / 0.6 ≈ 0.67.
                Put(f, 0, 2400); Put(f, 1, 2400); Put(f, 2, 2330); Put(f, 8, 2.9f);
                BitConverter.GetBytes(163840).CopyTo(f, 100);
            });
            // Feed's result is not checked here; the assertions after it fail if the pedals never
            // reached these values.
            d.Feed(frame, () => s.Throttle == 33 && s.Brake == 66 && s.Clutch == 33);
            Assert.True(s.KEYON && s.KEYStart && !s.KEYACC && s.Horn && s.Gear1 && !s.Gear2 && !s.TurnLeft);
            Assert.True(s.Highbeam && !s.HighbeamRaise && s.WiperMist && !s.WiperLow);
            // actPos 163840 is the count WheelForceCommands sends for 90 degrees; here it must
            // read as −90 to six decimals.
            Assert.Equal(-90, s.WheelPos, 6);
            Assert.Equal(new double[] { 66, 33, 33, 66 }, new double[] { s.Brake, s.Clutch, s.Throttle, s.Handbrake });

            try
            {
                // 2: lamps and turn signals from voltage bands, the belt from io27.
                d.Configure("Version=2");
                // Configure only rewrites the file; ReloadConfig is what makes the device use
                // Version 2.
                d.Device.ReloadConfig();
                frame = Devices.Frame(f => { Put(f, 4, 2.7f); Put(f, 6, 1.8f); Put(f, 3, 0.8f); Put(f, 5, 3f); Put(f, 7, 3f); });
                Assert.True(d.Feed(frame, () => s.TurnLeft && s.Lowbeam && s.Outlinelamp && s.WiperMist && s.SafeBelt && !s.Horn));

                // 3 with SafeBeltMode 1: the belt switch is inverted.
                d.Configure("Version=3", "SafeBeltMode=1");
                d.Device.ReloadConfig();
                Assert.True(d.Feed(frame, () => !s.SafeBelt && s.Highbeam == false && s.WiperSpeed == 3));
                // The frame is reused with io27 cleared: under SafeBeltMode 1, io27 at 1 reads as
                // no belt and io27 at 0 as belt on.
                frame[4 + 26] = 0;
                Assert.True(d.Feed(frame, () => s.SafeBelt));

                // 58: emergency and the four keys.
                d.Configure("Version=58");
                d.Device.ReloadConfig();
                frame = Devices.Frame(f => { f[4 + 1] = 0; f[4 + 12] = 0; Put(f, 3, 3.5f); });
                Assert.True(d.Feed(frame, () => s.Emergency && s.KEY1 && !s.KEY2 && !s.WiperLow && s.WiperSpeed == 1));
            }
            finally
            {
                // With no settings this writes the defaults (Version=1) again, and the reload
                // applies them for the other tests.
                d.Configure();
                d.Device.ReloadConfig();
            }
        }

        [Fact]
        public void LampsAndLockAreSentWhenTheyChange()
        {
            try
            {
                // The count taken before the change marks where the command it causes will appear.
                int mark = d.Board.Count;
                d.Device.Led1 = true;
                byte[] c = d.Board.Wait(mark, b => true);
                // Expects cmd 3 with output byte 0 still 0 and output bytes 4 and 6 at 1; the next
                // command shows MagLock on byte 0 while byte 4 stays set.
                Assert.Equal(new byte[] { 3, 0, 1, 0, 1 }, new[] { c[3], c[12], c[12 + 4], c[12 + 5], c[12 + 6] });

                mark = d.Board.Count;
                d.Device.MagLock = true;
                c = d.Board.Wait(mark, b => true);
                Assert.Equal(new byte[] { 3, 1, 1 }, new[] { c[3], c[12], c[12 + 4] });

                mark = d.Board.Count;
                // Setting the same values again must send nothing, so commands go out only when a
                // value changes.
                d.Device.Led1 = true;
                d.Device.MagLock = true;
                Thread.Sleep(100);
                Assert.Equal(mark, d.Board.Count);
            }
            finally
            {
                d.Device.Led1 = false;
                d.Device.MagLock = false;
            }
        }

        [Fact]
        public void WheelForceCommands()
        {
            int mark = d.Board.Count;
            d.Device.SetWheelMode(2, 10, 30, new[] { 90, 180, 270, 360 });
            byte[] c = d.Board.Wait(mark, b => true);
            Assert.Equal(2, c[3]);
            // 30 goes to offset 4, 10 to the y1 torque at 44, and speed is 0.
            Assert.Equal(new short[] { 30, 0, 10 }, new[] { BitConverter.ToInt16(c, 4), BitConverter.ToInt16(c, 6), BitConverter.ToInt16(c, 44) });
            // Each 90 degrees becomes 163840 counts, so 360 gives 655360.
            Assert.Equal(new[] { 163840, 327680, 491520, 655360 }, new[] { BitConverter.ToInt32(c, 28), BitConverter.ToInt32(c, 32), BitConverter.ToInt32(c, 36), BitConverter.ToInt32(c, 40) });

            mark = d.Board.Count;
            d.Device.LockWheel(50);
            c = d.Board.Wait(mark, b => true);
            // LockWheel(50) sends cmd 1 with 5 at offset 6; a second identical call sends nothing,
            // so only mark + 1 frames exist.
            Assert.Equal(new[] { 1, 5 }, new int[] { c[3], BitConverter.ToInt16(c, 6) });
            d.Device.LockWheel(50);
            Thread.Sleep(100);
            Assert.Equal(mark + 1, d.Board.Count);

            d.Device.UnlockWheel();
            c = d.Board.Wait(mark + 1, b => true);
            Assert.Equal(2, c[3]);
            // UnlockWheel returns to cmd 2 with 25, 700 and 12 rather than SetWheelMode's 30, 0
            // and 10, but still carries the last set position 655360.
            Assert.Equal(new short[] { 25, 700, 12 }, new[] { BitConverter.ToInt16(c, 4), BitConverter.ToInt16(c, 6), BitConverter.ToInt16(c, 44) });
            Assert.Equal(655360, BitConverter.ToInt32(c, 40));
        }

        [Fact]
        public void ServoAlarmCallsUpdateError()
        {
            int code = 0;
            // The code placed in m_ErrorCode1 at offset 108 must reach this callback; resetting it
            // to null keeps it out of later tests.
            d.Device.updateError = (id, text) => { code = id; return 0; };
            try
            {
                byte[] frame = Devices.Frame(f => BitConverter.GetBytes((short)0x31).CopyTo(f, 108));
                Assert.True(d.Feed(frame, () => code == 0x31));
            }
            finally
            {
                d.Device.updateError = null;
            }
        }
    }
}
