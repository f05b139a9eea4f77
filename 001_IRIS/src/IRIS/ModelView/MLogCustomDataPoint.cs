/*
 * Wraps one MLogRecord as an OxyPlot data point and supplies display strings for it. The
 * constructor fixes the point once: X is the record's recordNum and Y is the measurement at
 * measIdx in vals. Date, Percent and Tooltip format the record's stop time, the plotted Y value
 * and all nine stored values.
 */
using System;

using OxyPlot;

using IRIS;
using IRIS.Model;
using System.Windows;

namespace IRIS.ModelView
{
    public class MLogCustomDataPoint : IDataPointProvider
    {
        private MLogRecord record_;
        /// <summary>
        /// Two-decimal format applied to every value in the tooltip, e.g. 3.14159 gives "3.14".
        /// </summary>
        private const string PercentDoubleFormate = "#0.00";
        private DataPoint dp;

        public MLogRecord Record
        {
            get
            {
                return record_;
            }
        }

        public DataPoint GetDataPoint()
        {
            return dp;
        }

        public string Date
        {
            get
            {
                return record_.datetimeStop.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }
        public string Percent
        {
            get
            {
                // Shows the plotted Y with one decimal, e.g. 12.345 gives "12.3".
                return dp.Y.ToString("#0.0");
            }
        }

        public string Tooltip
        {
            get
            {
                // The tooltip reads vals[0] through vals[8], so the record needs at least nine
                // values; the first eight get the "В" suffix and the last gets "%".
                string[] c = { "U+", "U-", "Ug", "Uab", "Ug+", "Ug-", "Uasym", "Uskew", "kpU" };
                return Date + "\n" +
                c[0] + ": " + record_.vals[0].ToString(PercentDoubleFormate) + "В\n" +
                c[1] + ": " + record_.vals[1].ToString(PercentDoubleFormate) + "В\n" +
                c[2] + ": " + record_.vals[2].ToString(PercentDoubleFormate) + "В\n" +
                c[3] + ": " + record_.vals[3].ToString(PercentDoubleFormate) + "В\n" +
                c[4] + ": " + record_.vals[4].ToString(PercentDoubleFormate) + "В\n" +
                c[5] + ": " + record_.vals[5].ToString(PercentDoubleFormate) + "В\n" +
                c[6] + ": " + record_.vals[6].ToString(PercentDoubleFormate) + "В\n" +
                c[7] + ": " + record_.vals[7].ToString(PercentDoubleFormate) + "В\n" +
                c[8] + ": " + record_.vals[8].ToString(PercentDoubleFormate) + "%";
            }
        }

        public MLogCustomDataPoint( double x, MLogRecord record, int measIdx )
        {
            record_ = record;
            // A null record produces a point with NaN coordinates instead of reading record.vals.
            if( record == null )
            {
                dp = new DataPoint(Double.NaN, Double.NaN);
                return;
            }
            // measIdx must be a valid index into vals; it selects which measurement becomes Y.
            dp = new DataPoint((double)record.recordNum, record.vals[measIdx]);
        }
    }
}
