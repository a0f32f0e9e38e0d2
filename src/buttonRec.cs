/*
 * Exchanges fixed-layout binary frames with a remote device over UDP. Awake binds local port 8410
 * and starts a background thread that receives datagrams. That thread keeps those that start with
 * AA BB CC DD and are at least as long as UDP_Rec_Data, unpacks them into recData and sets
 * NewData. SendData stamps three header bytes into sedData, packs it and sends it to RemotePoint.
 * Each received datagram replaces RemotePoint with its sender, so later sends follow the most
 * recent sender.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

public  class buttonRec
{    
    
    /// <summary>
    /// Pack = 1 removes padding, so the struct matches the frame byte for byte. It holds 4 header
    /// bytes, 40 I/O bytes, 14 floats (56 bytes), an int (4), four Int16 (8) and 8 register bytes,
    /// 120 bytes in all. That is the minimum length PrecessData accepts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UDP_Rec_Data
    {
        public byte start1;
        public byte start2;
        public byte start3;
        public byte start4;

        public byte io1;
        public byte io2;
        public byte io3;
        public byte io4;
        public byte io5;
        public byte io6;
        public byte io7;
        public byte io8;
        public byte io9;
        public byte io10;
        public byte io11;
        public byte io12;
        public byte io13;
        public byte io14;
        public byte io15;
        public byte io16;
        public byte io17;
        public byte io18;
        public byte io19;
        public byte io20;

        public byte io21;
        public byte io22;
        public byte io23;
        public byte io24;
        public byte io25;
        public byte io26;
        public byte io27;
        public byte io28;
        public byte io29;
        public byte io30;
        public byte io31;
        public byte io32;
        public byte io33;
        public byte io34;
        public byte io35;
        public byte io36;
        public byte io37;
        public byte io38;
        public byte io39;
        public byte io40;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public float[] fval;

        public int actPos;
        public Int16 actVel;
        public Int16 actTorque;
        public Int16 m_ErrorCode1;
        public Int16 m_ErrorCode2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_RegReturn;
    } ;

    private Thread thRec;
    
    /// <summary>
    /// Set true after the first successful send and never cleared by this class.
    /// </summary>
    public bool bSendingData = false;
    public UDP_Rec_Data recData = new UDP_Rec_Data();

    /// <summary>
    /// Static and shared by every instance, as are Sendclient and ipLocalEndPoint. A second
    /// instance's IniSock cannot bind port 8410 again and stays uninitialised, so only one instance
    /// can be initialised at a time.
    /// </summary>
    static IPEndPoint RemotePoint;
    
    /// <summary>
    /// This struct has no Pack setting, so default alignment applies when it is marshalled, unlike
    /// the receive struct.
    /// </summary>
    public struct UDP_Send_Data
    {
        public byte start1;
        public byte start2;
        public byte start3;
        public byte cmd;
        public Int16 m_MaxTorque;
        public Int16 m_MaxVel;
        public int m_MaxPos;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_OutIo;
                  
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] m_RegConfig;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] m_SetPos;

        public Int16 m_y1Torque;
    }
    
    public UDP_Send_Data sedData = new UDP_Send_Data();
    
    static UdpClient Sendclient;
    static IPEndPoint ipLocalEndPoint;
    public bool binitailed = false;
    public bool NewData = false;

    void IniSock()
    {
        try
        {
            // Repeated Awake calls do nothing once setup has succeeded; a failed setup leaves the
            // flag false and can be retried.
            if (binitailed)
                return;
            // Commands go to the configured board address until the first frame names its sender.
            RemotePoint = new IPEndPoint(LansaLia.SimulateDevice.BoardIP, 7408);
            
            // IPAddress.Any accepts datagrams on every local interface; the same socket both sends
            // commands and receives frames.
            ipLocalEndPoint = new IPEndPoint(IPAddress.Any, 8410);
            
            Sendclient = new UdpClient(ipLocalEndPoint);

            thRec = new Thread(PrecessData);
            // A background thread does not keep the process alive at exit.
            thRec.IsBackground = true;            
            thRec.Start();

            binitailed = true;
        }
        catch (Exception e)
        {
            Debug.WriteLine(e.ToString());
        }     
    }
        
    public void Awake()
    {
        IniSock(); 
    }
    
    public void UpdateButton()
    {
        SendData();
    } 

    public void Close()
    {
        // Clearing the flag first makes SendData return at once from here on.
        binitailed = false; 
                
        if (thRec != null)
            thRec.Abort(); 
        
        if(Sendclient!=null)
            Sendclient.Close();
    }

    public void SendData()
    {
        if (!binitailed)
            return;        
        // The three header bytes are written on every send, so callers fill only cmd and the
        // payload fields.
        sedData.start1 = 0xaa;
        sedData.start2 = 0x55;
        sedData.start3 = 0x90;

        byte[] bytes = Converter.StructToBytes(sedData);

        // Nothing here catches a send failure, so socket errors reach the caller.
        Sendclient.Send(bytes, bytes.Length, RemotePoint);
        
        bSendingData = true;        
    }

    public void SendString(string s)
    {
        sedData.start1 = 0x55;
        sedData.start2 = 0xaa;
        sedData.start3 = 0x90;

        // Sends only the string's ASCII bytes as the whole datagram, without packing sedData;
        // characters outside ASCII become '?'. There is no binitailed check, so IniSock must have
        // run first.
        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(s);

        Sendclient.Send(bytes, bytes.Length, RemotePoint);
    }

    private void PrecessData()
    {
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        byte[] receivedata = new byte[1024];
        int recSize = Marshal.SizeOf(typeof(UDP_Rec_Data));

        while (true)
        {
            try
            {
                // Blocks until a datagram arrives, and overwrites the shared RemotePoint with the
                // sender's address.
                receivedata  = Sendclient.Receive(ref RemotePoint);

                // Frames shorter than the struct or lacking the AA BB CC DD header are rejected;
                // bytes beyond the struct's length are not checked.
                if (receivedata != null && receivedata.Length >= recSize &&
                    receivedata[0] == 0xaa && receivedata[1] == 0xbb && receivedata[2] == 0xcc && receivedata[3] == 0xdd)
                {
                    // recData is replaced as a whole, and NewData tells the reader that a fresh
                    // frame is waiting; this class never clears it.
                    recData = (UDP_Rec_Data)Converter.BytesToStruct(receivedata, typeof(UDP_Rec_Data));
                    NewData = true;
                }
                else
                {
                   // The printed value is milliseconds since the previous datagram of either kind,
                   // because the stopwatch restarts after every receive; before the first restart
                   // it prints 0.
                   System.Console.WriteLine("err" + sw.Elapsed.TotalMilliseconds);
                }
                sw.Reset();
                sw.Start();
  
            }
            catch (Exception e)
            {
                // Any failure, including a socket error, is logged, and the loop goes on
                // receiving.
                Debug.WriteLine(e.ToString());
            }   

        }
    }

}
