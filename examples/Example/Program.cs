// Example host: does what a simulator program does with LansaLia, against the device stand-in.
// Its argument is the folder of the YSConfig.ini to use (stubs/DeviceStandIn points at 127.0.0.1).
using System;
using System.Threading;
using LansaLia;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            var device = new SimulateDevice();
            // ConfigPath is set before ReloadConfig so the reload reads that folder's ini; with no
            // argument, args[0] throws.
            device.ConfigPath = args[0];
            device.ReloadConfig();

            Console.WriteLine("Start: rise to mid height");
            device.Start();
            // Leaves time for the rise to mid height before any attitude is sent.
            Thread.Sleep(2000);

            // Each pass gives the platform pitch p and roll p/2 and the seat pitch p only: 0.03
            // gives roll 0.015, and the last pass returns both to level.
            foreach (double pitch in new[] { 0.03, -0.03, 0.0 })
            {
                Console.WriteLine("SetAttitude: pitch {0}, roll {1}, seat pitch {0}", pitch, pitch / 2);
                device.SetAttitude(new Attitude { Pitch = pitch, Roll = pitch / 2 }, new Attitude { Pitch = pitch });
                Thread.Sleep(500);
            }

            State s = device.GetState();
            Console.WriteLine("GetState: wheel {0} brake {1} clutch {2} throttle {3} handbrake {4} key on {5} start {6} horn {7} gear 1 {8} belt {9}",
                s.WheelPos, s.Brake, s.Clutch, s.Throttle, s.Handbrake, s.KEYON, s.KEYStart, s.Horn, s.Gear1, s.SafeBelt);

            Console.WriteLine("Led1 and MagLock on");
            device.Led1 = true;
            device.MagLock = true;
            Console.WriteLine("SetWheelMode 2");
            // The tests read this back as torque 30, y1 torque 10 and set positions of 163840
            // counts per 90 degrees.
            device.SetWheelMode(2, 10, 30, new[] { 90, 180, 270, 360 });
            Console.WriteLine("EngineAcc 10 Hz, 1000 pulses");
            // Vibration runs for 200 ms, then is switched off with the same frequency and count.
            device.EngineAcc(true, 10, 1000);
            Thread.Sleep(200);
            device.EngineAcc(false, 10, 1000);

            Console.WriteLine("Stop: lamps off, down to 0");
            device.Stop();
        }
    }
}
