/*
 * Checks the rise on Start and the descent on Stop, run twice on one Devices so that a Start after
 * a Stop must behave like the first one. Main platform frames are 50 bytes. The rise starts near 0
 * and ends with the first three legs at 99607 and the seat's two at 74705.
 */
using System.Linq;
using Xunit;

namespace LansaLia.Tests
{
    public class StartStopTests
    {
        [Fact]
        public void StartRisesToMidHeightAndStopLowersToZero()
        {
            using (var d = new Devices())
            {
                for (int run = 0; run < 2; run++)
                {
                    int main = d.Platform.Count, seat = d.Seat.Count;
                    d.Start();
                    d.Platform.Wait(main, f => Devices.Legs(f)[0] == 99607);
                    var rise = d.Platform.Since(main).Select(Devices.Legs).ToList();
                    Assert.Equal(50, d.Platform.Since(main)[0].Length);
                    // More than 100 frames shows the rise ramps up instead of jumping.
                    Assert.True(rise[0][0] < 1000 && rise.Count > 100);
                    Assert.Equal(new[] { 99607, 99607, 99607, 0, 0, 0 }, rise.First(l => l[0] == 99607));
                    Assert.Equal(new[] { 74705, 74705, 0, 0, 0, 0 }, Devices.Legs(d.Seat.Wait(seat, f => Devices.Legs(f)[0] == 74705)));
                    // Then both targets are sent every cycle: the seat holds mid height too.
                    main = d.Platform.Count;
                    seat = d.Seat.Count;
                    Assert.Equal(99607, Devices.Legs(d.Platform.Wait(main, f => true))[0]);
                    Assert.Equal(74705, Devices.Legs(d.Seat.Wait(seat, f => true))[1]);

                    main = d.Platform.Count;
                    seat = d.Seat.Count;
                    d.Stop();
                    // Read straight after Stop returns: by then the last frame sent to each device
                    // has all six legs at 0, after more than 100 frames of descent.
                    Assert.Equal(new int[6], Devices.Legs(d.Platform.Since(main).Last()));
                    Assert.Equal(new int[6], Devices.Legs(d.Seat.Since(seat).Last()));
                    Assert.True(d.Platform.Since(main).Count > 100);
                }
            }
        }
    }
}
