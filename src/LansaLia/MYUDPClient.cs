/*
 * Wraps a UdpClient that is bound to a local endpoint and sends datagrams to one fixed remote
 * endpoint. One of the init overloads must succeed before Send does anything; until then, and
 * after close, Send returns without sending. The binitailed flag is the state they share. It makes
 * repeated init calls no-ops, and close clears it so a later init can bind a new socket.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;

using System.Threading;
using System.Diagnostics;
namespace LansaLia
{
    class MYUDPClient
    {
        private UdpClient client;
        private IPEndPoint LocalEp;
        private IPEndPoint RemoteEp;

        private bool binitailed = false;

        public bool init(IPEndPoint local, IPEndPoint remote)
        {
            
            try
            {
                // A second call returns true without rebinding, even if the new endpoints differ
                // from the first ones.
                if (binitailed)
                    return true;        
                
                // Binding throws if the local port is already in use; the catch then leaves the
                // object uninitialised, and init returns false.
                client = new UdpClient(local);

                RemoteEp = remote;
                
                binitailed = true;

            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
                binitailed = false;
            }
            return binitailed;       
        }

        public bool init(string localip, int localport, string remoteip, int remoteport)
        {
            if (!binitailed)
            {
                // IPAddress.Parse throws on a malformed address, and this overload has no catch,
                // so that exception reaches the caller.
                IPEndPoint local = new IPEndPoint(IPAddress.Parse(localip), localport);
                IPEndPoint remote = new IPEndPoint(IPAddress.Parse(remoteip), remoteport);
                this.init(local, remote);
            }
            return binitailed;

        }


        public void Send(byte[] buf)
        {
            if (binitailed)
            {
                try
                {

                    if (client != null)
                    {
                        // Sends the whole buffer; socket errors are rethrown to the caller
                        // unchanged.
                        client.Send(buf, buf.Length, RemoteEp);
                    }
                }
                catch(Exception )
                {
                    throw;
                }
            }
        }

        public void Send(byte[] buf, int len)
        {
            if (binitailed)
            {
                try
                {

                    if (client != null)
                    {
                        // Only the first len bytes are sent, e.g. len 4 on a 10-byte buffer sends
                        // bytes 0 to 3.
                        client.Send(buf, len, RemoteEp);
                    }
                }
                catch (Exception )
                {
                    throw; 
                }
            }
        }


        public void close()
        {
            if(client!=null)
                client.Close();
            // Clearing the flag lets a later init create a fresh socket on the same or another
            // local endpoint.
            binitailed = false;
        }

        private void RecvThread()
        {
            while (true)
            {
                try
                {
                    byte[] receivebytes = client.Receive(ref RemoteEp);
                    string receivestr = System.Text.Encoding.Default.GetString(receivebytes);

                    Console.WriteLine(receivestr);
                    Thread.Sleep(1);
                }
                catch (Exception)
                { }
            }

            
        }
    


    }
}
