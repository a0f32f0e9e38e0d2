/*
 * Builds a UDP control packet and reads the header back from one. A packet is a 12-byte header (8
 * control bytes, then 4 addressing bytes) followed by a payload whose layout depends on DataKind.
 * GetBytes joins GetAppControlField, GetAppWhoField and GetAppDataField, writing every multi-byte
 * value high byte first. The payload passes through the shared AppDataField.
 */
using System;
using System.Linq;
using System.Text;

namespace BlendDemo
{
    class MyUDPMessage
    {
        /// <summary>
        /// Register packet length is 12 header bytes plus the 6-byte register payload. The
        /// byte-array constructor picks its branch by comparing against these three totals.
        /// </summary>
        public static int RegLength = 18;
        public static int Axis3Length = 40;
        public static int Axis6Length = 60;

        //control filed
        public short ConfirmCode = 0x55ba;
        public short PassCode = 0x0000;
        public short FunctionCode = 0x1001;
        public short ObjectChannel = 0x0000;

        //who
        public short WhoAccept = -1;
        public short WhoReply = -1;

        //data control
        public int line = 0;
        public int time = 10;
        //three axis
        public int[] XYZ = new int[3];

        //six axis 
        public int[] XYZUVW = new int[6];

        //base
        public Int16 BaseDout = 0x1234;
        public int Dac = 0x5678ABCD;
        public Int16 exit = 0xAB;

        //register
        public Int16 RegStart = 0x0000;
        public Int16 RegNum = 0x0000;
        public Int16 RegData = 0x0000;

        //data field
        public byte[] AppDataField = new byte[6];

        /// <summary>
        /// Picks the payload layout in GetAppDataField. The default Reg matches the 6-byte
        /// AppDataField above.
        /// </summary>
        public MsgKind DataKind = MsgKind.Reg;


        public MyUDPMessage()
        {

        }
        /// <summary>
        /// Presizes AppDataField to the payload length GetAppDataField produces for the kind (6, 26
        /// or 38 bytes), because GetBytes sizes the packet from this field.
        /// </summary>
        public MyUDPMessage(MsgKind kind)
        {
            DataKind = kind;
            if (DataKind == MsgKind.Reg)
                AppDataField = new byte[6];
            else if (DataKind == MsgKind.Play3Axis)
                AppDataField = new byte[26];
            if (DataKind == MsgKind.Play6Axis)
                AppDataField = new byte[38];

        }

        /// <summary>
        /// Reads header fields from a received packet as big-endian 16-bit pairs at offsets 4-11.
        /// ConfirmCode, PassCode and the payload bytes are not read. Any other length only logs and
        /// leaves every field at its default.
        /// </summary>
        public MyUDPMessage(byte[] bs)
        {
            int n = bs.Length;
            if (n == RegLength)
            {
                DataKind = MsgKind.Reg;

                // Two bytes form one 16-bit value: 0x10, 0x01 give 0x1001, while 0xFF, 0xFF give
                // 0xFFFF, which the Int16 cast turns into -1.
                FunctionCode = (Int16)((bs[4] << 8) | (bs[5]));
                ObjectChannel = (Int16)((bs[6] << 8) | (bs[7]));
                WhoAccept = (Int16)((bs[8] << 8) | (bs[9]));
                WhoReply = (Int16)((bs[10] << 8) | (bs[11]));

                AppDataField = new byte[6];

            }
            else if (n == Axis3Length)
            {
                DataKind = MsgKind.Reg;
                FunctionCode = (Int16)((bs[4] << 8) | (bs[5]));
                ObjectChannel = (Int16)((bs[6] << 8) | (bs[7]));
                WhoAccept = (Int16)((bs[8] << 8) | (bs[9]));
                WhoReply = (Int16)((bs[10] << 8) | (bs[11]));

                AppDataField = new byte[28];

            }
            else if (n == Axis6Length)
            {
                DataKind = MsgKind.Reg;
                FunctionCode = (Int16)((bs[4] << 8) | (bs[5]));
                ObjectChannel = (Int16)((bs[6] << 8) | (bs[7]));
                WhoAccept = (Int16)((bs[8] << 8) | (bs[9]));
                WhoReply = (Int16)((bs[10] << 8) | (bs[11]));

                AppDataField = new byte[48];
                Console.WriteLine(string.Format("UDP receive data Axis6Length length={0}", n));
            }
            else
                Console.WriteLine(string.Format("UDP receive data error length={0}", n));
        }

        /// <summary>
        /// Each value is written high byte first (shift right 8), then low byte (truncating cast).
        /// The default ConfirmCode 0x55ba becomes 0x55, 0xBA.
        /// </summary>
        public byte[] GetAppControlField()
        {
            Byte[] buffer = new Byte[8];
            buffer[0] = (byte)(ConfirmCode >> 8);
            buffer[1] = (byte)ConfirmCode;
            buffer[2] = (byte)(PassCode >> 8);
            buffer[3] = (byte)PassCode;

            buffer[4] = (byte)(FunctionCode >> 8);
            buffer[5] = (byte)FunctionCode;

            buffer[6] = (byte)(ObjectChannel >> 8);
            buffer[7] = (byte)ObjectChannel;

            return buffer;

        }

        /// <summary>
        /// Uses the same encoding, so the default -1 goes out as FF FF.
        /// </summary>
        public byte[] GetAppWhoField()
        {
            Byte[] buffer = new Byte[4];
            buffer[0] = (byte)(WhoAccept >> 8);
            buffer[1] = (byte)WhoAccept;
            buffer[2] = (byte)(WhoReply >> 8);
            buffer[3] = (byte)WhoReply;

            return buffer;

        }
        /// <summary>
        /// Builds the payload for DataKind, stores it in AppDataField and returns it. For a value
        /// outside the three kinds it returns null and leaves the field unchanged.
        /// </summary>
        public byte[] GetAppDataField()
        {
            if (DataKind == MsgKind.Play3Axis)
            {
                byte[] tmp = new byte[26];
                Byte[] buffer = BitConverter.GetBytes(time);
                // On a little-endian host, reversing BitConverter's output gives big-endian order.
                // Payload bytes 0-3 are not written and stay zero.
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 4, 4);

                buffer = BitConverter.GetBytes(XYZ[0]);
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 8, 4);

                buffer = BitConverter.GetBytes(XYZ[1]);
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 12, 4);

                buffer = BitConverter.GetBytes(XYZ[2]);
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 16, 4);

                // BaseDout fills 2 bytes at offset 20 and Dac 4 bytes at 22, ending exactly at 26.
                buffer = BitConverter.GetBytes(BaseDout);
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 20, 2);

                buffer = BitConverter.GetBytes(Dac);
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 22, 4);

                AppDataField = tmp;
                return tmp;
            }
            else if (DataKind == MsgKind.Play6Axis)
            {
                byte[] tmp = new byte[38];
                Byte[] buffer = BitConverter.GetBytes(time);
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 4, 4);

                for (int i = 0; i < 6; i++)
                {
                    buffer = BitConverter.GetBytes(XYZUVW[i]);
                    Array.Reverse(buffer);
                    // Axis i lands at offset 8 + 4i, so axis 5 fills 28-31 and BaseDout follows at
                    // 32.
                    Array.Copy(buffer, 0, tmp, 8 + 4 * i, 4);
                }

                buffer = BitConverter.GetBytes(BaseDout);
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 32, 2);

                buffer = BitConverter.GetBytes(Dac);
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 34, 4);

                AppDataField = tmp;
                return tmp;

            }
            else if (DataKind == MsgKind.Reg)
            {
                byte[] tmp = new byte[6];

                Byte[] buffer = BitConverter.GetBytes(RegStart);
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 0, 2);

                buffer = BitConverter.GetBytes(RegNum);
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 2, 2);

                buffer = BitConverter.GetBytes(RegData);
                Array.Reverse(buffer);
                Array.Copy(buffer, 0, tmp, 4, 2);

                AppDataField = tmp;
                return tmp;
            }
            else
                return null;
        }
        public byte[] GetBytes()
        {
            // The packet is sized from AppDataField before GetAppDataField rebuilds it. For
            // Play3Axis that gives 12 + 26 = 38 bytes.
            byte[] msg = new byte[AppDataField.Length + 12];

            byte[] tmp = GetAppControlField();

            Array.Copy(tmp, 0, msg, 0, 8);

            tmp = GetAppWhoField();

            Array.Copy(tmp, 0, msg, 8, 4);

            // This call matters for its side effect: the copy below reads the new payload from
            // AppDataField.
            GetAppDataField();

            Array.Copy(AppDataField, 0, msg, 12, AppDataField.Length);

            return msg;
        }
    }
}
