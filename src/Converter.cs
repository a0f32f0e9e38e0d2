using System;
using System.Runtime.InteropServices;

/// <summary>
/// Copies a struct to and from bytes by its marshalled layout, as buttonRec exchanges them with
/// the I/O board.
/// </summary>
public class Converter
{
    public static byte[] StructToBytes(object structObj)
    {
        int size = Marshal.SizeOf(structObj);
        byte[] bytes = new byte[size];
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(structObj, ptr, false);
            Marshal.Copy(ptr, bytes, 0, size);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
        return bytes;
    }

    public static object BytesToStruct(byte[] bytes, Type type)
    {
        int size = Marshal.SizeOf(type);
        IntPtr ptr = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.Copy(bytes, 0, ptr, size);
            return Marshal.PtrToStructure(ptr, type);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }
}
