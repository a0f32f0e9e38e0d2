using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LansaLia.Tests
{
    /// <summary>
    /// One device on 127.0.0.1 as the tests play it: records every datagram that reaches its port.
    /// </summary>
    public sealed class Peer : IDisposable
    {
        public readonly UdpClient Socket;
        readonly List<byte[]> got = new List<byte[]>();

        public Peer(int port)
        {
            Socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    while (true)
                    {
                        byte[] b = Socket.Receive(ref from);
                        lock (got) got.Add(b);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public int Count { get { lock (got) return got.Count; } }

        public List<byte[]> Since(int from)
        {
            lock (got) return got.GetRange(from, got.Count - from);
        }

        /// <summary>The first datagram from index 'from' on that matches, waiting up to 5 s.</summary>
        public byte[] Wait(int from, Func<byte[], bool> match)
        {
            for (var sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < 5000; Thread.Sleep(5))
                foreach (byte[] b in Since(from))
                    if (match(b))
                        return b;
            throw new TimeoutException("no matching datagram on port " + ((IPEndPoint)Socket.Client.LocalEndPoint).Port);
        }

        public void Dispose()
        {
            Socket.Close();
        }
    }

    /// <summary>A device started once for all the tests of a class.</summary>
    public sealed class StartedDevices : Devices
    {
        public StartedDevices()
        {
            Start();
        }
    }

    /// <summary>
    /// Plays the I/O board (7408), the main platform (7409) and the seat (7410) on 127.0.0.1, with a
    /// YSConfig.ini in a temp folder that points the library at them.
    /// </summary>
    public class Devices : IDisposable
    {
        public readonly Peer Board = new Peer(7408), Platform = new Peer(7409), Seat = new Peer(7410);
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly SimulateDevice Device = new SimulateDevice();
        bool started;

        public Devices(params string[] settings)
        {
            Directory.CreateDirectory(Folder);
            Configure(settings);
            Device.ConfigPath = Folder;
            Device.ReloadConfig();
        }

        /// <summary>
        /// Writes the ini; the given "key=value" settings come first, so they win over the defaults.
        /// </summary>
        public void Configure(params string[] settings)
        {
            File.WriteAllLines(Path.Combine(Folder, "YSConfig.ini"), new[] { "[Setting]" }.Concat(settings).Concat(new[] {
                "Clutch=2.1,3.0", "Brake=3.0,2.1", "CaliThrottle=2.0,3.0", "HandBrake=2.5,3.1", "Wheel=0.56",
                "RoundScale=8", "Huizhong=0", "Version=1", "PlatformIP=127.0.0.1", "PlatformLocalIP=127.0.0.1",
                "SeatIP=127.0.0.1", "SeatLocalIP=127.0.0.1", "BoardIP=127.0.0.1" }));
        }

        /// <summary>Starts the device and waits for the end of the rise (the seat at mid height).</summary>
        public void Start()
        {
            int mark = Seat.Count;
            Device.Start();
            started = true;
            Seat.Wait(mark, f => Legs(f)[0] == 74705);
            Thread.Sleep(50);
        }

        public void Stop()
        {
            Device.Stop();
            started = false;
        }

        /// <summary>The six leg targets of a platform frame (big-endian int32 at 20).</summary>
        public static int[] Legs(byte[] f)
        {
            return Enumerable.Range(0, 6).Select(i => IPAddress.NetworkToHostOrder(BitConverter.ToInt32(f, 20 + 4 * i))).ToArray();
        }

        /// <summary>The main platform's legs once they have settled on what 'until' accepts.</summary>
        public int[] Main(Func<int[], bool> until)
        {
            return Legs(Platform.Wait(Platform.Count, f => until(Legs(f))));
        }

        /// <summary>The main platform's legs once a move has had time to pass the filter window.</summary>
        public int[] Steady()
        {
            Thread.Sleep(300);
            return Main(l => true);
        }

        /// <summary>A 120-byte board frame: header, every io at 1 (released), then the changes.</summary>
        public static byte[] Frame(Action<byte[]> set)
        {
            byte[] f = new byte[120];
            f[0] = 0xAA; f[1] = 0xBB; f[2] = 0xCC; f[3] = 0xDD;
            for (int i = 4; i < 44; i++)
                f[i] = 1;
            set(f);
            return f;
        }

        /// <summary>Sends the frame from the board's socket every 2 ms until 'done' holds (3 s at most).</summary>
        public bool Feed(byte[] frame, Func<bool> done)
        {
            for (var sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < 3000; Thread.Sleep(2))
            {
                if (done())
                    return true;
                Board.Socket.Send(frame, frame.Length, new IPEndPoint(IPAddress.Loopback, 8410));
            }
            return done();
        }

        public void Dispose()
        {
            if (started)
                Stop();
            Board.Dispose();
            Platform.Dispose();
            Seat.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
