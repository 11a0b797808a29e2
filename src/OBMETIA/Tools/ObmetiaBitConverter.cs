/*
 * Wraps System.BitConverter one for one, so byte order is that of the running machine, as
 * IsLittleEndian reports. The FromBytes overloads decode one value through an out parameter and
 * return the number of bytes consumed, which lets a caller step an offset through a buffer field
 * by field. Bad arguments behave as in BitConverter: a null array, an index outside the array or
 * too few bytes after startIndex throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

namespace OBMETIA.Tools
{
    internal static class ObmetiaBitConverter
    {
        /// <summary>
        /// Read once when the type initializes; it only mirrors BitConverter and does not change
        /// any conversion.
        /// </summary>
        public static readonly bool IsLittleEndian = BitConverter.IsLittleEndian;
        
        [SecuritySafeCritical]
        public static long DoubleToInt64Bits(double value)
        {
            return (BitConverter.DoubleToInt64Bits(value));
        }

        public static byte[] GetBytes(bool value)
        {
            return BitConverter.GetBytes(value); 
        }

        public static byte[] GetBytes(char value)
        {
            return BitConverter.GetBytes(value);
        }

        [SecuritySafeCritical]
        public static byte[] GetBytes(short value)
        {
            return BitConverter.GetBytes(value);
        }

        [SecuritySafeCritical]
        public static byte[] GetBytes(int value)
        {
            return BitConverter.GetBytes(value);
        }

        [SecuritySafeCritical]
        public static byte[] GetBytes(long value)
        {
            return BitConverter.GetBytes(value);
        }

        [CLSCompliant(false)]
        public static byte[] GetBytes(ushort value)
        {
            return BitConverter.GetBytes(value);
        }

        [CLSCompliant(false)]
        public static byte[] GetBytes(uint value)
        {
            return BitConverter.GetBytes(value);
        }

        [CLSCompliant(false)]
        public static byte[] GetBytes(ulong value)
        {
            return BitConverter.GetBytes(value);
        }

        [SecuritySafeCritical]
        public static byte[] GetBytes(float value)
        {
            return BitConverter.GetBytes(value);
        }

        [SecuritySafeCritical]
        public static byte[] GetBytes(double value)
        {
            return BitConverter.GetBytes(value);
        }

        [SecuritySafeCritical]
        public static double Int64BitsToDouble(long value)
        {
            return BitConverter.Int64BitsToDouble(value);
        }

        public static bool ToBoolean(byte[] value, int startIndex)
        {
            return BitConverter.ToBoolean(value, startIndex);
        }

        /// <summary>
        /// Returns sizeof(bool), which is 1 and matches the single byte ToBoolean reads;
        /// Marshal.SizeOf would report 4 for bool.
        /// </summary>
        public static int FromBytes(byte[] value, int startIndex, out bool outValue)
        {
            outValue = BitConverter.ToBoolean(value, startIndex);
            return sizeof(bool);
        }

        public static char ToChar(byte[] value, int startIndex)
        {
            return BitConverter.ToChar(value, startIndex);
        }

        /// <summary>
        /// sizeof(char) is 2, the number of bytes ToChar reads.
        /// </summary>
        public static int FromBytes(byte[] value, int startIndex, out char outValue)
        {
            outValue = BitConverter.ToChar(value, startIndex);
            return sizeof(char);
        }

        [SecuritySafeCritical]
        public static double ToDouble(byte[] value, int startIndex)
        { return BitConverter.ToDouble(value, startIndex); }

        /// <summary>
        /// Marshal.SizeOf on the boxed result gives 8 for double. For example, reading an int at
        /// offset 0 returns 4, and reading a double there next returns 8, so the following field
        /// starts at 12.
        /// </summary>
        public static int FromBytes(byte[] value, int startIndex, out double outValue)
        {
            outValue = BitConverter.ToDouble(value, startIndex);
            return Marshal.SizeOf(outValue);
        }

        [SecuritySafeCritical]
        public static short ToInt16(byte[] value, int startIndex)
        {
            return BitConverter.ToInt16(value, startIndex);
        }

        /// <summary>
        /// Returns 2, the size of Int16.
        /// </summary>
        public static int FromBytes(byte[] value, int startIndex, out Int16 outValue)
        {
            outValue = BitConverter.ToInt16(value, startIndex);
            return Marshal.SizeOf(outValue);
        }

        [SecuritySafeCritical]
        public static int ToInt32(byte[] value, int startIndex)
        {
            return BitConverter.ToInt32(value, startIndex);
        }

        /// <summary>
        /// Returns 4.
        /// </summary>
        public static int FromBytes(byte[] value, int startIndex, out int outValue)
        {
            outValue = BitConverter.ToInt32(value, startIndex);
            return Marshal.SizeOf(outValue);
        }

        [SecuritySafeCritical]
        public static long ToInt64(byte[] value, int startIndex)
        {
            return BitConverter.ToInt64(value, startIndex);
        }

        /// <summary>
        /// Returns 8.
        /// </summary>
        public static int FromBytes(byte[] value, int startIndex, out long outValue)
        {
            outValue = BitConverter.ToInt64(value, startIndex);
            return Marshal.SizeOf(outValue);
        }
        [SecuritySafeCritical]
        public static float ToSingle(byte[] value, int startIndex)
        {
            return BitConverter.ToSingle(value, startIndex);
        }

        /// <summary>
        /// Returns 4 for float.
        /// </summary>
        public static int FromBytes(byte[] value, int startIndex, out float outValue)
        {
            outValue = BitConverter.ToSingle(value, startIndex);
            return Marshal.SizeOf(outValue);
        }
        /// <summary>
        /// Produces hyphen-separated hex pairs, such as "0A-FF" for the bytes 0x0A and 0xFF.
        /// </summary>
        public static string ToString(byte[] value, int startIndex, int length)
        {
            return BitConverter.ToString(value, startIndex, length);
        }

        public static string ToString(byte[] value)
        {
            return BitConverter.ToString(value);
        }

        public static string ToString(byte[] value, int startIndex)
        {
            return BitConverter.ToString(value, startIndex);
        }

        [CLSCompliant(false)]
        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            return BitConverter.ToUInt16(value, startIndex);
        }

        /// <summary>
        /// Returns 2.
        /// </summary>
        public static int FromBytes(byte[] value, int startIndex, out ushort outValue)
        {
            outValue = BitConverter.ToUInt16(value, startIndex);
            return Marshal.SizeOf(outValue);
        }

        [CLSCompliant(false)]
        public static uint ToUInt32(byte[] value, int startIndex)
        {
            return BitConverter.ToUInt32(value, startIndex);
        }

        /// <summary>
        /// Returns 4.
        /// </summary>
        public static int FromBytes(byte[] value, int startIndex, out uint outValue)
        {
            outValue = BitConverter.ToUInt32(value, startIndex);
            return Marshal.SizeOf(outValue);
        }

        [CLSCompliant(false)]
        public static ulong ToUInt64(byte[] value, int startIndex)
        {
            return BitConverter.ToUInt64(value, startIndex);
        }

        /// <summary>
        /// Returns 8.
        /// </summary>
        public static int FromBytes(byte[] value, int startIndex, out ulong outValue)
        {
            outValue = BitConverter.ToUInt64(value, startIndex);
            return Marshal.SizeOf(outValue);
        }
    }
}
