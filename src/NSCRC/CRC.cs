/*
 * Computes the Modbus RTU CRC-16: start at 0xFFFF, XOR in each byte, then shift right eight times,
 * XORing 0xA001 whenever the bit shifted out was 1.
 */
using System;

namespace NSCRC
{
    class CRC
    {
        public static UInt16 CRC16RTU(Byte[] pszBuf, int unLength)
        {

            UInt16 wCrcValue = 0xFFFF;
            for (uint i = 0; i < unLength; ++i)
            {
                wCrcValue = (UInt16)(wCrcValue ^ pszBuf[i]);
                for (int j = 0; j < 8; j++)
                    if ((wCrcValue & 1) == 1)
                    {
                        wCrcValue >>= 1;
                        wCrcValue = (UInt16)(wCrcValue ^ 0xA001);

                    }
                    else
                        wCrcValue >>= 1;
            }

            return wCrcValue;
        }
        public static Byte[] CRC16RTU_b(Byte[] pszBuf)
        {

            UInt16 wCrcValue = CRC16RTU(pszBuf, pszBuf.Length);

            // The checksum is returned low byte first, the order Modbus RTU frames carry it.
            Byte[] b = new byte[]{(byte) (wCrcValue&0xFF),((byte)(wCrcValue>>8))};
            return b;

        }

    }
}
