/*
 * Turns motion frames into packets and sends them to the device over UDP or a serial port.
 * SendAction can pass each frame through a per-axis moving-average filter, then builds either a
 * MyUDPMessage or a hand-packed serial frame. SendActionNofilter bypasses the average but refills
 * its windows, and WriteReg sends register writes. Every path ends in Sendbytes, which picks MyUDP
 * or MyCom from PortType. The settings and filter windows are static and shared by every caller,
 * and Init must run before any send that touches the windows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LansaLia;

namespace BlendDemo
{
    class MyPort
    {
        
        /// <summary>
        /// 端口类型（UDP0，串口1）
        /// </summary>
        public static int PortType =0;
        /// <summary>
        /// 几轴设备
        /// </summary>
        public static int Axises =6;
        /// <summary>
        /// Used only when PortType is not 0: true sends the 28-byte frame with a CRC, and false
        /// sends the 11-byte frame.
        /// </summary>
        public static bool bxieyileixing = false;

        //滤波相关
        public static int FilterLen = 20;
        public static bool filterEnalbed = true;
        /// <summary>
        /// One FIFO of FilterLen samples per axis; Init must run before Filter, or dlistarry is
        /// empty. Init builds the windows aside and swaps them in, so it can run while sending.
        /// </summary>
        static List<List<int>> dlistarry = new List<List<int>>();
        /// <summary>
        /// SendAction adds AxisOff[0..5] to the first six positions to build XYZUVW.
        /// SendActionNofilter does not apply these offsets.
        /// </summary>
        public static int[] AxisOff = new int[7];

        /// <summary>
        /// Builds seven windows, one for each axis index 0 to 6, each prefilled with FilterLen
        /// zeros. Until a window fills, its filtered output is pulled toward zero.
        /// </summary>
        public static void Init()
        {
            //滤波初始化
            List<List<int>> lists = new List<List<int>>();
            for (int i = 0; i < 7; i++)
            { 
                List<int> list=new List<int>();
                for (int j = 0; j < FilterLen; j++)
                {
                    list.Add(0);
                }
                lists.Add(list);
            }
            dlistarry = lists;
        }
        
        /// <summary>
        /// Slides each axis window by one, dropping the oldest sample and appending the new
        /// position, then returns a new frame holding the window means. Dac is shared by reference
        /// with the input frame, and XYZUVW is the new frame's own array.
        /// </summary>
        public static myacction Filter(myacction ma)
        {
            myacction ret = new myacction();
            ret.BaseDout=ma.BaseDout;
            ret.Dac=ma.Dac;
            ret.time=ma.time;

            for (int i = 0; i < 7; i++)
            {
                dlistarry[i].RemoveAt(0);
                dlistarry[i].Add(ma.position[i]);
                ret.position[i] = GetMean(dlistarry[i]);
            }
            return ret;
        }

        /// <summary>
        /// Integer mean, truncated toward zero: a window summing to 39 over 20 samples gives 1, and
        /// a sum of -39 gives -1. An empty window (FilterLen 0) throws DivideByZeroException.
        /// </summary>
        static int GetMean(List<int> ml)
        {
            int sum = 0;

            for (int i = 0; i < ml.Count; i++)
            {
                sum += ml[i];
            }
            return sum / ml.Count;
        }


        /// <summary>
        /// 发送动作
        /// </summary>
        /// <param name="ma"></param>
        public static void SendAction( myacction ma)
        {
            // Filter returns a new object, so with filtering on the caller's XYZUVW is left
            // untouched below. With filtering off, the caller's own array is overwritten.
            if (filterEnalbed)
            {
                ma = Filter(ma);
            }

            if (PortType == 0)
            {
                MyUDPMessage s1;
                // An axis count of exactly 3 sends the three-axis message on channel 0; every
                // other count sends six-axis on channel 1.
                if (Axises == 3)
                {
                    s1 = new MyUDPMessage(MsgKind.Play3Axis);
                    s1.ObjectChannel = 0;
                }
                else
                {
                    s1 = new MyUDPMessage(MsgKind.Play6Axis);
                    s1.ObjectChannel = 1;
                }

                s1.FunctionCode = 0x1401;
                s1.time = ma.time;//时间和速度不能换位置
                s1.XYZ = ma.position;
                // Position 1000 with offset -50 is sent as 950 in XYZUVW, while XYZ still carries
                // the positions without offsets.
                for (int i = 0; i < 6; i++)
                {
                    ma.XYZUVW[i] = ma.position[i] + AxisOff[i];
                }
                s1.XYZUVW = ma.XYZUVW;
                s1.BaseDout = (short)ma.Dac[0];

                s1.Dac = 0x12345678;
                byte[] bs = s1.GetBytes();
                Sendbytes(bs);
            }
            else
            {
        
                if( bxieyileixing)
                {
                    // Layout: two header bytes, a type byte, axes 1-4 as 16-bit and axes 5-7 as
                    // 32-bit little-endian, then three bytes from Dac. The CRC of bytes 0-25
                    // follows, low byte first. For example, position 300 is written as bytes 0x2C,
                    // 0x01.
                    byte[] bs = new byte[28];
                    bs[0] = 0xf8;
                    bs[1] = 0x8f;
                    bs[2] = 2;

                    bs[3] = (byte)ma.position[0];   //轴1位置命令
                    bs[4] = (byte)(ma.position[0] >> 8);
                    bs[5] = (byte)ma.position[1];   //轴2位置命令
                    bs[6] = (byte)(ma.position[1] >> 8);
                    bs[7] = (byte)ma.position[2];   //轴3位置命令
                    bs[8] = (byte)(ma.position[2] >> 8);
                    bs[9] = (byte)ma.position[3];   //轴4位置命令
                    bs[10] = (byte)(ma.position[3] >> 8);
                    bs[11] = (byte)ma.position[4];   //轴5位置命令
                    bs[12] = (byte)(ma.position[4] >> 8);
                    bs[13] = (byte)(ma.position[4] >> 16);
                    bs[14] = (byte)(ma.position[4] >> 24);
                    bs[15] = (byte)ma.position[5];   //轴6位置命令
                    bs[16] = (byte)(ma.position[5] >> 8);
                    bs[17] = (byte)(ma.position[5] >> 16);
                    bs[18] = (byte)(ma.position[5] >> 24);
                    bs[19] = (byte)ma.position[6];   //轴7位置命令
                    bs[20] = (byte)(ma.position[6] >> 8);
                    bs[21] = (byte)(ma.position[6] >> 16);
                    bs[22] = (byte)(ma.position[6] >> 24);
                    bs[23] = (byte)ma.Dac[0];           //基座DOUT
                    bs[24] = (byte)(ma.Dac[1] >> 8);
                    bs[25] = (byte)(ma.Dac[2] >> 16);

                    UInt16 u1 = NSCRC.CRC.CRC16RTU(bs, 26);
                    bs[26] = (byte)u1;
                    bs[27] = (byte)(u1 >> 8);
                    Sendbytes(bs);
                }
                 else
                {
       
                // Each of axes 1-4 is cut to its low byte (300 is sent as 44). The last byte is a
                // fixed zero, and this frame has no checksum.
                byte[] bs = new byte[11];
                bs[0] = 0xf8;
                bs[1] = 0x8f;
                bs[2] = 2;
                bs[3] = (byte)ma.position[0];
                bs[4] = (byte)ma.position[1];
                bs[5] = (byte)ma.position[2];
                bs[6] = (byte)ma.position[3];
                bs[7] = (byte)ma.Dac[0];
                bs[8] = (byte)(ma.Dac[1] >> 8);
                bs[9] = (byte)(ma.Dac[2] >> 16);
                bs[10] = 0;
                Sendbytes(bs);
                }
            } 
        }

        /// <summary>
        /// 发送动作不经过滤波
        /// </summary>
        /// <param name="ma"></param>
        public static void SendActionNofilter(myacction ma)
        {
            try
            {
                // Only the UDP path exists here; when PortType is not 0, nothing is sent and the
                // windows stay unchanged.
                if (PortType == 0)
                {
                    // Pushes the current position FilterLen times so that every window holds only
                    // this value. A later SendAction then averages from here instead of ramping
                    // from old samples. If Init has not run, the resulting exception is discarded
                    // by the catch.
                    for (int i = 0; i < FilterLen; i++)
                    {
                        for (int j = 0; j < 7; j++)
                        {
                            dlistarry[j].Add(ma.position[j]);
                            dlistarry[j].RemoveAt(0);
                        }
                    }

                    MyUDPMessage s1;

                    if (Axises == 3)
                    {
                        s1 = new MyUDPMessage(MsgKind.Play3Axis);
                        s1.ObjectChannel = 0;
                    }
                    else
                    {
                        s1 = new MyUDPMessage(MsgKind.Play6Axis);
                        s1.ObjectChannel = 1;
                    }
                    s1.FunctionCode = 0x1401;
                    s1.time = ma.time;
                    s1.XYZ = ma.position;
                    // No AxisOff is added here, so XYZUVW equals the raw positions.
                    for (int i = 0; i < 6; i++)
                    {
                        ma.XYZUVW[i] = ma.position[i];
                    }
                    s1.XYZUVW = ma.XYZUVW;
                    s1.BaseDout = (short)ma.Dac[0];
                    s1.Dac = 0x12345678;
                    byte[] bs = s1.GetBytes();
                    Sendbytes(bs);
                }
            }
            catch (Exception e)
            {
 
            }            
        }


        /// <summary>
        /// 写特殊数据
        /// </summary>
        /// <param name="ms"></param>
        public static void WriteReg(mySpecial ms)
        {
            if (PortType == 0)
            {

                MyUDPMessage s1 = new MyUDPMessage(MsgKind.Reg);
                s1.FunctionCode = 0x1201;
                s1.ObjectChannel = 2;
                s1.RegStart = ms.RegStart;
                s1.RegNum = ms.RegNum;
                s1.RegData = ms.RegData;

                byte[] bs = s1.GetBytes();
                MyPort.Sendbytes(bs);
            }
            else
            {
                byte[] bs = new byte[10];
                Sendbytes(bs);
            }

        }


        /// <summary>
        /// The transport is chosen on every call, so changing PortType redirects the next packet.
        /// MyUDP drops packets until MyUDP.Init has succeeded.
        /// </summary>
        public static void Sendbytes(byte[] bs)
        {
            
            if (PortType == 0)
            {
                MyUDP.Send(bs);
            }
            else
            {
                MyCom.Send(bs);
            }
        }

    }
}
