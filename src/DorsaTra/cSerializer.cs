/*
 * Converts structs to and from their marshalled byte layout by copying through a temporary
 * unmanaged buffer sized by Marshal.SizeOf. Deserialize on a whole array checks its result by
 * serializing it again and comparing every byte. The offset overload reads size bytes from
 * startIndex without that check.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace DorsaTra
{
    public static class cSerializer
    {
        public static byte[] Serialize<T>(T s) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] buffer = new byte[size];
            IntPtr dataPtr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(s, dataPtr, true);
            Marshal.Copy(dataPtr, buffer, 0, size);
            Marshal.FreeHGlobal(dataPtr);
            return buffer;

        }

        public static T Deserialize<T>(byte[] array) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr dataPtr = Marshal.AllocHGlobal(size);
            T s;
            try
            {
                // An array shorter than the struct makes Marshal.Copy throw before any check runs.
                Marshal.Copy(array, 0, dataPtr, size);
                s = (T)Marshal.PtrToStructure(dataPtr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(dataPtr);
            }
            byte[] d = Serialize(s);
            // Throws if the array is longer than the struct or if any byte differs after the round
            // trip.
            if (!d.SequenceEqual(array))
            {
                throw new IndexOutOfRangeException();
            }
            return s;
        }

        public static T Deserialize<T>(byte[] array, int startIndex) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr dataPtr = Marshal.AllocHGlobal(size);
            T s;
            try
            {
                Marshal.Copy(array, startIndex, dataPtr, size);
                s = (T)Marshal.PtrToStructure(dataPtr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(dataPtr);
            }
            return s;
        }
    }
}
