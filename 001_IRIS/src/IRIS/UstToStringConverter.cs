/*
 * WPF value converter that shows an int as up to four CP866 characters taken from its BitConverter
 * bytes, and packs an edited string back into an int. Convert stops at the first zero byte.
 * ConvertBack keeps only printable ASCII bytes among the first four.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace IRIS
{
    public class UstToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = "";
            // Any value that is not an int, including null, is shown as an empty string.
            if (value is int)
            {
                byte[] bytes = BitConverter.GetBytes((int)value);
                s = Encoding.GetEncoding("CP866").GetString(bytes);
                //выбросим '\0'
                int ind = s.IndexOf('\0');
                if (ind >= 0)
                    s = s.Substring(0, ind);
            }
            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int n = 0;
            if (value is string)
            {
                byte[] bytes = Encoding.GetEncoding("CP866").GetBytes(value as string);
                for (int i = 0; i < bytes.Length && i < 4; i++)
                {
                    // A skipped byte leaves its slot zero. On a little-endian machine, a non-ASCII
                    // first character gives a zero low byte, so Convert would then show nothing.
                    if ((bytes[i] >= 32) && (bytes[i] < 127))
                    {
                        // Byte i goes to bits 8*i, so "AB" packs to 0x4241; characters after the
                        // fourth do not fit in the int and are lost.
                        n |= bytes[i] << (8 * i);
                    }
                }
            }
            return n;
        }
    }
}
