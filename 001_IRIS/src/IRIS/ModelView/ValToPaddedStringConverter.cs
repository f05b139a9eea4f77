/*
 * One-way WPF value converter that turns a double into a dot-padded label with one decimal and a
 * comma separator. Any other value gives an empty string, and ConvertBack always returns 0.0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IRIS.ModelView
{
    public class ValToPaddedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = "";
            if (value is double)
                text = string.Format(" {0:0.0}", Math.Truncate((double)value * 10) / 10).Replace('.', ',').PadLeft(50, '.');
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0.0;
        }
    }
}
