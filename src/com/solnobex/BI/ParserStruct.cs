/*
 * Copies raw bytes into a temporary unmanaged buffer and marshals them into a T, reading exactly
 * as many bytes as T's unmanaged layout needs.
 */
using System;
using System.Runtime.InteropServices;

namespace com.solnobex.BI
{
    public class ParserStruct<T>
    {
        public static void ByteArrayToStructure(byte[] bytearray, ref T obj)
        {
            // The byte count comes from obj's marshalled size, so obj must already hold a value
            // before the call.
            int len = Marshal.SizeOf(obj);
            IntPtr i = Marshal.AllocHGlobal(len);
            try
            {
                Marshal.Copy(bytearray, 0, i, len);
                obj = (T)Marshal.PtrToStructure(i, typeof(T));        // 将内存空间转换为目标结构体 
            }
            finally
            {
                Marshal.FreeHGlobal(i);
            }
        }

        public static void ByteArrayToStructure(byte[] bytearray, int index, ref T obj)
        {
            int len = Marshal.SizeOf(obj);
            IntPtr i = Marshal.AllocHGlobal(len);
            try
            {
                // Reads len bytes from index onward, so index plus len must fit within the array.
                Marshal.Copy(bytearray, index, i, len);
                obj = (T)Marshal.PtrToStructure(i, typeof(T));        // 将内存空间转换为目标结构体 
            }
            finally
            {
                Marshal.FreeHGlobal(i);
            }
        }
    }
}
