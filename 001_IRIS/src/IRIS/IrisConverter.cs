/*
 * Packs strings into little-endian integer arrays and unpacks them, using a named code page (CP866
 * by default) for the bytes. The packing methods pad the last element with zero bytes. The
 * unpacking methods decode each element separately and cut the text at the first NUL character, so
 * the padding is dropped on a round trip, along with anything after an embedded NUL.
 */
using System;
using System.Text;

namespace IRIS
{
    class IrisConverter
    {
        public static int[] StrToInt32Arr(string str, string codePage = "CP866")
        {
            byte[] bytes = Encoding.GetEncoding(codePage).GetBytes(str);
            // Rounds up: 5 bytes give (5+3)/4 = 2 ints, and the second int holds the fifth byte in
            // its low 8 bits with zeros above.
            int[] vals = new int[(bytes.Length + 3) / 4];
            for (int i = 0; i < (bytes.Length + 3) / 4; i++)
            {
                // Byte 4i goes to the lowest 8 bits; positions past the end of the byte array
                // contribute 0.
                vals[i] = (bytes.Length <= 4 * i) ? 0 : bytes[4 * i]
                        | ((bytes.Length <= 4 * i + 1) ? 0 : bytes[4 * i + 1]) << 8
                        | ((bytes.Length <= 4 * i + 2) ? 0 : bytes[4 * i + 2]) << 16
                        | ((bytes.Length <= 4 * i + 3) ? 0 : bytes[4 * i + 3]) << 24;
            }
            return vals;
        }
        public static string Int32ArrToStr(int[] vals, string codePage = "CP866")
        {
            string res = "";
            byte[] bytes = new byte[4];
            for (int i = 0; i < vals.Length; i++)
            {
                bytes[0] = (byte)(vals[i]);
                bytes[1] = (byte)(vals[i] >> 8);
                bytes[2] = (byte)(vals[i] >> 16);
                bytes[3] = (byte)(vals[i] >> 24);
                // All four bytes are decoded for every element, zero bytes included, and the trim
                // below removes them.
                res += Encoding.GetEncoding(codePage).GetString(bytes);
            }
            if (res.IndexOf('\0') >= 0) res = res.Substring(0, res.IndexOf('\0'));
            return res;
        }

        public static ushort[] StrToUShortArr(string str, string codePage = "CP866")
        {
            byte[] bytes = Encoding.GetEncoding(codePage).GetBytes(str);
            // An odd byte count gets one extra element, whose high byte is 0.
            ushort[] res = new ushort[(bytes.Length + 1) / 2];
            for (int i = 0; i < (bytes.Length + 1) / 2; i++)
            {
                // Byte 2i goes in the low half, so "AB" becomes 0x4241.
                res[i] = (ushort)((bytes.Length <= 2 * i) ? 0 : bytes[2 * i]
                        | ((bytes.Length <= 2 * i + 1) ? 0 : bytes[2 * i + 1]) << 8);
            }
            return res;
        }

        public static string UShortArrToStr(ushort[] vals, string codePage = "CP866")
        {
            string res = "";
            byte[] bytes = new byte[2];
            for (int i = 0; i < vals.Length; i++)
            {
                bytes[0] = (byte)(vals[i]);
                bytes[1] = (byte)(vals[i] >> 8);
                res += Encoding.GetEncoding(codePage).GetString(bytes);
            }
            if (res.IndexOf('\0') >= 0) res = res.Substring(0, res.IndexOf('\0'));
            return res;
        }
    }
}
