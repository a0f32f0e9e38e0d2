using System;

namespace LansaLia.Tests
{
    /// <summary>
    /// Plays the I/O board and both platforms on 127.0.0.1 for the tests.
    /// </summary>
    public sealed class Devices
    {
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
    }
}
