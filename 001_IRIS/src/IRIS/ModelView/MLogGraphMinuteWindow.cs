/*
 * Provides a fixed list of time-window lengths in minutes and converts between a minute count and
 * its position in that list, as a WPF value converter. Convert turns minutes into a list index,
 * and ConvertBack turns an index back into minutes. Both depend on the order of windowValuesList,
 * so reordering it changes which index stands for which window. Each entry's Name renders its
 * length in minutes, hours or days.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using IRIS;
using IRIS.Model;
using System.Windows.Data;
using System.Windows;

namespace IRIS.ModelView
{
    public class MLogWindowMinuteValue
    {
        public int Minutes { get; set; }
        public string Name
        {
            get
            {
                // Integer division truncates: 360 gives "6 ч", 90 gives "1 ч", and 2000 gives "1
                // д".
                if (Minutes < 60)
                {
                    return Minutes.ToString() + " мин";
                }
                if (Minutes < 1440)
                {
                    return (Minutes / 60).ToString() + " ч";
                }
                return (Minutes / 1440).ToString() + " д";
            }
        }

    }
    public class MLogMinuteWindow_CB_Converter : System.Windows.Data.IValueConverter
    {
        
        /// <summary>
        /// List order defines the index mapping: index 0 is 1 minute and index 5 is 1440 minutes,
        /// one day.
        /// </summary>
        public static List<MLogWindowMinuteValue> windowValuesList = new List<MLogWindowMinuteValue>()
        {
            new MLogWindowMinuteValue() { Minutes = 1 },
            new MLogWindowMinuteValue() { Minutes = 5 },
            new MLogWindowMinuteValue() { Minutes = 15 },
            new MLogWindowMinuteValue() { Minutes = 60 },
            new MLogWindowMinuteValue() { Minutes = 6*60 },
            new MLogWindowMinuteValue() { Minutes = 24*60 },
        };


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value converts to 0, which matches no entry, so the result is -1.
            int val = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            for (int i = 0; i < windowValuesList.Count; i++)
            {
                if (val == windowValuesList[i].Minutes)
                {
                    return i;
                }
            }
            // -1 means the minute count is not one of the listed windows, e.g. 30.
            return -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int val = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            // Indices outside the list, including -1, map back to 0 minutes.
            if (val >= 0 && val < windowValuesList.Count)
            {
                return windowValuesList[val].Minutes;
            }
            return 0;
        }
    }


}
