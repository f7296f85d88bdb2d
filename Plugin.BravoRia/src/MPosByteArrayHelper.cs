using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Byte array helpers of the connection, the parsers and the command builders.
    /// </summary>
    internal static class MPosByteArrayHelper
    {
        /// <summary>
        /// Joins the arrays in order; null arrays are skipped.
        /// </summary>
        public static byte[] concat(params byte[][] arrays)
        {
            return arrays.Where(x => x != null).SelectMany(x => x).ToArray();
        }

        /// <summary>
        /// Returns every index where pattern starts in data, in ascending order; matches do not
        /// overlap.
        /// </summary>
        public static List<int> searchBytePattern(byte[] pattern, byte[] data)
        {
            List<int> positions = new List<int>();
            for (int i = 0; i + pattern.Length <= data.Length; i++)
            {
                if (data.AsSpan(i, pattern.Length).SequenceEqual(pattern))
                {
                    positions.Add(i);
                    i += pattern.Length - 1;
                }
            }
            return positions;
        }

        /// <summary>
        /// Returns up to length bytes from index; fewer when data ends first.
        /// </summary>
        public static byte[] getSubDataArray(byte[] data, int index, int length)
        {
            return data.Skip(index).Take(length).ToArray();
        }

        /// <summary>
        /// "1B 40" for { 0x1B, 0x40 }; empty for null.
        /// </summary>
        public static string hexaString(byte[] data)
        {
            return data == null ? "" : BitConverter.ToString(data).Replace('-', ' ');
        }
    }
}
