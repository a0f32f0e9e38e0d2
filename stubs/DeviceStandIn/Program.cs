// Stand-in for the cockpit's devices, for running LansaLia without the hardware: the I/O board
// (127.0.0.1:7408), the main platform (7409) and the seat (7410). It prints what reaches them and,
// given name=value arguments, sends the board's input frame holding those values to the library
// (127.0.0.1:8410) every 5 ms. Fields not given are 0. It runs until stopped (Ctrl+C).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
    static class Program
    {
        static readonly Dictionary<int, string> lastLegs = new Dictionary<int, string>();

        static void Main(string[] args)
        {
            byte[] frame = Frame(args);
            UdpClient board = Listen(7408, Command);
            Listen(7409, Platform);
            Listen(7410, Platform);
            var library = new IPEndPoint(IPAddress.Loopback, 8410);
            while (true)
            {
                if (args.Length > 0)
                    board.Send(frame, frame.Length, library);
                Thread.Sleep(5);
            }
        }

        static UdpClient Listen(int port, Action<int, byte[]> show)
        {
            var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(() =>
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                while (true)
                {
                    byte[] b = socket.Receive(ref from);
                    lock (lastLegs)
                        show(port, b);
                }
            }) { IsBackground = true }.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            return socket;
        }

        static int BigEndian(byte[] b, int at)
        {
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(b, at));
        }

        /// <summary>A platform frame: printed when its six leg targets differ from the last.</summary>
        static void Platform(int port, byte[] f)
        {
            string name = port == 7409 ? "platform" : "seat    ";
            if (f.Length != 50)
            {
                Console.WriteLine("{0} {1} bytes", name, f.Length);
                return;
            }
            string legs = string.Join(" ", Enumerable.Range(0, 6).Select(i => BigEndian(f, 20 + 4 * i).ToString().PadLeft(7)));
            string last;
            if (lastLegs.TryGetValue(port, out last) && last == legs)
                return;
            lastLegs[port] = legs;
            Console.WriteLine("{0} {1} time {2} legs {3}", name, port, BigEndian(f, 16), legs);
        }

        /// <summary>A board command: cmd, torques, speed, max position, output bytes, set positions.</summary>
        static void Command(int port, byte[] c)
        {
            if (c.Length != 48)
            {
                Console.WriteLine("board    {0} bytes", c.Length);
                return;
            }
            Console.WriteLine("board    {0} cmd {1} torque {2} y1torque {3} speed {4} maxpos {5} out {6} setpos {7}",
                port, c[3], BitConverter.ToInt16(c, 4), BitConverter.ToInt16(c, 44), BitConverter.ToInt16(c, 6),
                BitConverter.ToInt32(c, 8), BitConverter.ToString(c, 12, 8),
                string.Join(" ", Enumerable.Range(0, 4).Select(i => BitConverter.ToInt32(c, 28 + 4 * i))));
        }

        /// <summary>The board's 120-byte input frame from io1..io40, fval0..fval13, actPos, m_ErrorCode1.</summary>
        static byte[] Frame(string[] args)
        {
            byte[] f = new byte[120];
            f[0] = 0xAA; f[1] = 0xBB; f[2] = 0xCC; f[3] = 0xDD;
            foreach (string arg in args)
            {
                string[] kv = arg.Split('=');
                string name = kv[0];
                int n;
                if (kv.Length != 2)
                    throw new ArgumentException("expected name=value: " + arg);
                if (name.StartsWith("io") && int.TryParse(name.Substring(2), out n) && n >= 1 && n <= 40)
                    f[3 + n] = byte.Parse(kv[1]);
                else if (name.StartsWith("fval") && int.TryParse(name.Substring(4), out n) && n >= 0 && n < 14)
                    BitConverter.GetBytes(float.Parse(kv[1], CultureInfo.InvariantCulture)).CopyTo(f, 44 + 4 * n);
                else if (name == "actPos")
                    BitConverter.GetBytes(int.Parse(kv[1])).CopyTo(f, 100);
                else if (name == "m_ErrorCode1")
                    BitConverter.GetBytes(short.Parse(kv[1])).CopyTo(f, 108);
                else
                    throw new ArgumentException("unknown field: " + arg);
            }
            return f;
        }
    }
}
