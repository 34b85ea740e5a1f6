/*
 * Turns a hex string into bytes, two characters per byte, reversing the hex form that ReadData
 * stores.
 */
using System;

namespace syverel.UI.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// "0A1B" gives { 0x0A, 0x1B }.
        /// </summary>
        public static byte[] StringToByteArray(this string hex)
        {
            // An odd length drops the last character, so "ABC" gives { 0xAB }.
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
