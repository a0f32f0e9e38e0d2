/*
 * Keeps one shared serial connection. Init closes any open port and then opens a new one with the
 * given port name and rate. Both Send overloads write through whichever port is current at the
 * time of the call.
 */
using System;

namespace BlendDemo
{
    class MyCom
    {
        public static SerialClass MsgCom = new SerialClass();
        public static bool Init(string scom, int b)
        {
            try
            {
                if (MsgCom.isopned) MsgCom.closePort();
                MsgCom = new SerialClass(scom,b);
                return MsgCom.isopned;

            }
            catch (Exception e)
            {
                return false;
            }
        }

        public static void Send(byte[] buf)
        {
            MsgCom.Write(buf, buf.Length);

        }
        public static void Send(byte[] buf,int len)
        {
            MsgCom.Write(buf,len);

        }

    }
}
