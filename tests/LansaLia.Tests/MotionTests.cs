/*
 * Checks how attitudes, filters and vibration move the leg targets of the main platform and the
 * seat, on one StartedDevices shared by the class. A level attitude gives 100000 on the first
 * three legs, so the tests compare against that after Steady lets a move settle. Each test leaves
 * the device level or restores the setting it changed, because later tests start from its state.
 */
using System.Linq;
using Xunit;

namespace LansaLia.Tests
{
    public class MotionTests : IClassFixture<StartedDevices>
    {
        readonly StartedDevices d;

        public MotionTests(StartedDevices devices)
        {
            d = devices;
        }

        [Fact]
        public void PitchTiltsFrontAgainstRearAndAPoseOutOfReachKeepsTheLast()
        {
            d.Device.SetAttitude(new Attitude { Pitch = 0.05 });
            int[] legs = d.Steady();
            // Legs 1 and 2 stay equal while leg 0 moves to the other side of 100000, so pitch
            // tilts leg 0 against that pair.
            Assert.Equal(legs[1], legs[2]);
            Assert.True(legs[0] > 100000 == legs[1] < 100000 && legs[0] != 100000);

            // Pitch 1.0 is out of reach, so the targets must stay where pitch 0.05 put them.
            d.Device.SetAttitude(new Attitude { Pitch = 1.0 });
            Assert.Equal(legs, d.Steady());
        }

        [Fact]
        public void SeatAccZMovesTheSeatOnly()
        {
            var level = new Attitude();
            var seat = new Attitude { Acc_z = 4 };
            int mark = d.Seat.Count;
            for (int i = 0; i < 3; i++)
                d.Device.SetAttitude(level, seat);
            d.Steady();
            Assert.Equal(new[] { 100000, 100000, 100000 }, d.Main(l => true).Take(3));
            // Acc_z on the seat attitude moves the seat away from 74705 with its two legs equal,
            // while the main platform stays level.
            int[] seatLegs = Devices.Legs(d.Seat.Wait(mark, f => Devices.Legs(f)[0] != 74705));
            Assert.Equal(seatLegs[0], seatLegs[1]);
            d.Device.SetAttitude2Axis(level);
        }

        [Fact]
        public void PlatformFilterlenSetsTheRamp()
        {
            try
            {
                foreach (int len in new[] { 1, 20 })
                {
                    // Length 1 makes the second frame after the change already hold the target;
                    // with length 20 that frame lies strictly between level and the target.
                    d.Device.PlatformFilterlen = len;
                    d.Device.SetAttitude(new Attitude());
                    d.Steady();
                    int mark = d.Platform.Count;
                    d.Device.SetAttitude(new Attitude { Pitch = 0.05 });
                    int[] target = d.Steady();
                    int second = Devices.Legs(d.Platform.Wait(mark + 1, f => true))[0];
                    if (len == 1)
                        Assert.Equal(target[0], second);
                    else
                        Assert.InRange(second, System.Math.Min(100001, target[0] + 1), System.Math.Max(99999, target[0] - 1));
                }
            }
            finally
            {
                // Puts back 20 so later tests ramp as before.
                d.Device.PlatformFilterlen = 20;
            }
        }

        [Fact]
        public void LoweringFilterPlatformShortensTheAccZWindow()
        {
            var level = new Attitude();
            var bump = new Attitude { Acc_z = 6 };
            try
            {
                d.Device.SetAttitude(bump);
                d.Device.SetAttitude(bump);
                int[] full = d.Steady();
                d.Device.SetAttitude(level);
                d.Device.SetAttitude(level);
                d.Steady();
                d.Device.FilterPlatform = 1;
                d.Device.SetAttitude(bump);
                // After FilterPlatform 1, one bump reaches the targets that needed two sends at
                // the setting of 2.
                Assert.Equal(full, d.Steady());
            }
            finally
            {
                // Restores 2, then levels twice, the same number of sends the bump needed at that
                // setting.
                d.Device.FilterPlatform = 2;
                d.Device.SetAttitude(level);
                d.Device.SetAttitude(level);
            }
        }

        [Fact]
        public void PoseDegreeSettersConvertToRadiansAndNotify()
        {
            var pose = new my6pos();
            var changed = new System.Collections.Generic.List<string>();
            pose.PropertyChanged += (o, e) => changed.Add(e.PropertyName);
            pose.ADU = 90;
            pose.BDU = 30;
            // ADU in degrees stores A in radians, so 90 gives π/2; each setter raises the radian
            // property's event before the degree one.
            Assert.Equal(System.Math.PI / 2, pose.A, 9);
            Assert.Equal(System.Math.PI / 6, pose.B, 9);
            Assert.Equal(new[] { "A", "ADU", "B", "BDU" }, changed);
        }

        [Fact]
        public void VibrationSwingsTheTargetsAroundMidHeight()
        {
            d.Device.SetAttitude(new Attitude());
            d.Steady();
            System.Action swings = () =>
            {
                int mark = d.Platform.Count;
                System.Threading.Thread.Sleep(300);
                var leg0 = d.Platform.Since(mark).Select(f => Devices.Legs(f)[0]).ToList();
                // Swinging means leg 0 goes more than 900 above and below 100000 within 300 ms;
                // the message lists the samples.
                Assert.True(leg0.Max() > 100900 && leg0.Min() < 99100, string.Join(",", leg0));
            };
            System.Action still = () => Assert.Equal(100000, d.Steady()[0]);

            d.Device.EngineAcc(true, 10, 1000);
            swings();
            d.Device.EngineAcc(false, 10, 1000);
            still();
            // Vibration can also be switched on through SetConfig with a nonzero amplitude, and an
            // amplitude of 0 stops it.
            d.Device.SetConfig(new DeviceConfig { VibrationAmplitude = 1000, VibrationFreq = 10 });
            swings();
            d.Device.SetConfig(new DeviceConfig { VibrationAmplitude = 0, VibrationFreq = 10 });
            still();
        }
    }
}
