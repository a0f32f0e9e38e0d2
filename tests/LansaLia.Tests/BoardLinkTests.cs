/*
 * Drives a buttonRec directly, without SimulateDevice. A frame sent from a board socket to port
 * 8410 must appear decoded in recData, and UpdateButton must then send sedData as a 48-byte
 * command. The test expects that command on the same ephemeral socket the frame came from.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace LansaLia.Tests
{
    public class BoardLinkTests
    {
        [Fact]
        public void FrameIsDecodedAndCommandGoesBackToTheBoard()
        {
            var btn = new buttonRec();
            // Sized to the 8 output bytes at offset 12 and the 4 set positions at offset 28 of the
            // command.
            btn.sedData.m_OutIo = new byte[8];
            btn.sedData.m_RegConfig = new byte[8];
            btn.sedData.m_SetPos = new int[4];
            using (var board = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // With a 3 s timeout, Receive throws instead of hanging when no command comes
                // back.
                board.Client.ReceiveTimeout = 3000;
                // Close in the finally block releases the link even when an assertion fails.
                btn.Awake();
                try
                {
                    byte[] frame = Devices.Frame(f =>
                    {
                        // Only io12 is cleared; io13 staying at the frame's default 1 shows each
                        // io byte lands in its own field.
                        f[4 + 11] = 0;                                       // io12
                        BitConverter.GetBytes(2.5f).CopyTo(f, 44 + 4 * 8);   // fval8
                        BitConverter.GetBytes(163840).CopyTo(f, 100);        // actPos
                        BitConverter.GetBytes((short)7).CopyTo(f, 108);      // m_ErrorCode1
                    });
                    board.Send(frame, frame.Length, new IPEndPoint(IPAddress.Loopback, 8410));
                    // Polls for NewData at most 300 × 10 ms = 3 s.
                    for (int i = 0; i < 300 && !btn.NewData; i++)
                        Thread.Sleep(10);
                    Assert.True(btn.NewData);
                    Assert.Equal(0, btn.recData.io12);
                    Assert.Equal(1, btn.recData.io13);
                    Assert.Equal(2.5f, btn.recData.fval[8]);
                    Assert.Equal(163840, btn.recData.actPos);
                    Assert.Equal(7, btn.recData.m_ErrorCode1);

                    btn.sedData.cmd = 2;
                    btn.sedData.m_MaxTorque = 25;
                    btn.sedData.m_MaxVel = 700;
                    btn.sedData.m_MaxPos = 1456355;
                    btn.sedData.m_OutIo[4] = 1;
                    btn.sedData.m_SetPos[3] = 983040;
                    btn.sedData.m_y1Torque = 12;
                    btn.UpdateButton();
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] cmd = board.Receive(ref from);
                    Assert.Equal(48, cmd.Length);
                    // The header is AA 55 90, then cmd; the multi-byte fields that follow are
                    // little-endian, unlike the big-endian platform frames.
                    Assert.Equal(new byte[] { 0xAA, 0x55, 0x90, 2 }, new[] { cmd[0], cmd[1], cmd[2], cmd[3] });
                    Assert.Equal(25, BitConverter.ToInt16(cmd, 4));
                    Assert.Equal(700, BitConverter.ToInt16(cmd, 6));
                    Assert.Equal(1456355, BitConverter.ToInt32(cmd, 8));
                    // m_OutIo[4] lands at 12 + 4 and m_SetPos[3] at 28 + 4 × 3.
                    Assert.Equal(1, cmd[12 + 4]);
                    Assert.Equal(983040, BitConverter.ToInt32(cmd, 28 + 12));
                    Assert.Equal(12, BitConverter.ToInt16(cmd, 44));
                }
                finally
                {
                    btn.Close();
                }
            }
        }
    }
}
