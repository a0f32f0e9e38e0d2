/*
 * Holds two static UDP sockets for talking to the platform. Init binds the main socket to local
 * port 8411 and aims it at port 7409 on the platform address, or on the local address when
 * SimulateDevice.bdebug is set. It also tries a second socket on port 8412, and a failure there is
 * only logged. A shared flag makes Init run once until close clears it, and before a successful
 * Init every Send does nothing.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Diagnostics;


namespace BlendDemo
{
    class MyUDP
    {


        /// <summary>
        /// Set only after the main socket binds. It guards every Send and makes repeated Init calls
        /// return true without binding again.
        /// </summary>
        static bool  binitailed =false;
        private static UdpClient Sendclient17;
        private static UdpClient Sendclient;
        private static IPEndPoint Sendendpoint;
        private static IPEndPoint Recendpoint;

        /// <summary>
        /// /初始化UDP服务器监听
        /// </summary>
        /// <returns></returns>
        public static bool Init()
        {
           
                if (binitailed) return true;
                try
                {
                        if (LansaLia.SimulateDevice.bdebug)
                        {
                            Sendendpoint = new IPEndPoint(LansaLia.SimulateDevice.PlatformLocalIP, 7409);
                        }
                        else
                        {
                            Sendendpoint = new IPEndPoint(LansaLia.SimulateDevice.PlatformIP, 7409);
                        }

                        // Binds to the configured local address and port, so Init fails when that
                        // address is not on this host.
                        IPEndPoint localendpoint = new IPEndPoint(LansaLia.SimulateDevice.PlatformLocalIP, 8411);
                        Sendclient = new UdpClient(localendpoint);
                   
                    try
                    {
                        // If this bind fails, Sendclient17 stays null and Init still succeeds, but
                        // Send(buf, remote) then sends nothing.
                        Sendclient17 = new UdpClient(new IPEndPoint(LansaLia.SimulateDevice.SeatLocalIP, 8412));
                    }
                    catch (Exception e )
                    {
                        System.Diagnostics.Debug.WriteLine("17.101初始化失败");
                    }
                    binitailed = true;
                    return true;
                }
                catch (Exception e)
                {
                    binitailed = false;
                    return false;
                }
            
           
        }

        /// <summary>
        /// Sends on the main socket to the platform endpoint; socket errors are rethrown to the
        /// caller.
        /// </summary>
        public static void Send(byte[] buf)
        {
            if (binitailed)
            {
                try
                {
                    if (Sendclient != null)
                    {
                        Sendclient.Send(buf, buf.Length, Sendendpoint);
                    }
                }
                catch (Exception e)
                {
                    throw;
                }
            }
            
        }

        /// <summary>
        /// Same as Send(buf), but sends only the first len bytes.
        /// </summary>
        public static void Send(byte[] buf,int len)
        {
            if (binitailed)
            {
                try
                {
                    if (Sendclient != null)
                    {

                        Sendclient.Send(buf, len, Sendendpoint);
                    }
                }
                catch (Exception e)
                {
                    throw;
                }
            }

        }

        /// <summary>
        /// Sends through the second socket to the given endpoint and discards any error.
        /// </summary>
        public static void Send( byte[]buf, IPEndPoint remote)
        {
            if (binitailed)
            {
                try
                {
                    if (Sendclient17 != null)
                    {
                        Sendclient17.Send(buf, buf.Length, remote);
                    }
                }
                catch (Exception e)
                {
                }
            }

        }

        static void SendThread()
        {
            Byte[] sendBytes = Encoding.Default.GetBytes("Hello from UDP broadcast");
            while (true)
            {
                Send(sendBytes);
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Closes both sockets and clears the flag, so the next Init creates fresh sockets.
        /// </summary>
        public static void close()
        {
            if (Sendclient != null) Sendclient.Close();
            if (Sendclient17 != null) Sendclient17.Close();
            binitailed = false;
        }
        /// <summary>
        /// Blocks on the main socket and prints each datagram; receive errors are swallowed and the
        /// loop continues.
        /// </summary>
        static void RecvThread()
        {
            while (true)
            {
                try
                {
                    byte[] recvBytes = Sendclient.Receive(ref Recendpoint);
                    string receiveString = Encoding.Default.GetString(recvBytes);
                    Console.WriteLine(receiveString);
                    Thread.Sleep(10);
                }
                catch (Exception e)
                {
                }
            }
        }





    }
}
