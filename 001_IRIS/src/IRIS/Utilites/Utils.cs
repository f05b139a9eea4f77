/*
 * Number-formatting helpers tied to the current thread's culture, plus a lookup from a small code
 * to a serial baud rate.
 */
using System;

namespace IRIS.Utilites
{
    public static class Utils
    {

        /// <summary>
        /// Получение разделителя целой и дробной части
        /// </summary>
        /// <returns></returns>
        public static string GetSeparator()
        {
            return System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        }

        /// <summary>
        /// Заменить разделитель целой и дробной части на системный
        /// </summary>
        public static string ReplaceSeparator(string value)
        {
            string separator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // Both comma and dot become the culture's separator, so under a comma-separator
            // culture "3.14" becomes "3,14".
            return value.Replace(",", separator).Replace(".", separator);
        }


        public static int CodeToBaudrate(int code)
        {
            // Codes 0 to 6 map to rising baud rates. Any other code, including a negative one,
            // falls back to 115200, the same as code 6.
            switch (code)
            {
                case 0:
                    return 9600;
                case 1:
                    return 14400;
                case 2:
                    return 19200;
                case 3:
                    return 28800;
                case 4:
                    return 38400;
                case 5:
                    return 57600;
                case 6:
                    return 115200;
                default:
                    return 115200;
            }
        }
    }
}
