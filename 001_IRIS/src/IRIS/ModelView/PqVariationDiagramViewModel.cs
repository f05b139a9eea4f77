/*
 * Supplies plot helpers for a voltage-deviation diagram built with OxyPlot, plus a WPF binding
 * converter for choosing a time window. PqCustomDataPoint turns one PqRecord into a point whose X
 * is the record number and whose Y is the over or under percent of one phase. It also builds that
 * point's hover text from the same record. The tracker manipulator keeps the hover text visible
 * after the mouse is released, while the histogram series opts out of tracker hits. The converter
 * and PqWindowHoursValue map a fixed list of hour counts to and from combo-box indices.
 */
using IRIS.Model;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using static OxyPlot.Axes.Axis;

namespace IRIS.ModelView
{
    public class PqStaysOpenTrackerManipulator : TrackerManipulator
    {
        public PqStaysOpenTrackerManipulator(IPlotView plotView) : base(plotView)
        {
            // Snapping with PointsOnly makes the tracker jump to real data points rather than to
            // interpolated positions along the line.
            base.Snap = true;
            base.PointsOnly = true;
        }

        /// <summary>
        /// Left empty so that releasing the mouse does not hide the tracker, as the base class
        /// would, and the tooltip stays on screen.
        /// </summary>
        public override void Completed(OxyMouseEventArgs e)
        {
            // Do Nothing
        }
    }

    public class PqCustomDataPoint : IDataPointProvider
    {
        private PqRecord record_;
        private DataPoint dp;
        const string PercentDoubleFormate = "#0.00";

        public PqRecord Record { get { return record_; } }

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
                // Uses one decimal here, while the tooltip uses two decimals via
                // PercentDoubleFormate.
                return dp.Y.ToString("#0.0");
            }
        }
        public string Tooltip
        {
            get
            {
                string[] phaseField;
                // Bit 256 of flags selects single-phase labels; otherwise the three values are
                // labelled as phase-pair voltages.
                if ((record_.flags & 256u) != 0)
                {
                    phaseField = new string[3] { "Ua", "Ub", "Uc" };
                }
                else
                {
                    phaseField = new string[3] { "Uab", "Ubc", "Uca" };
                }

                // The three lines follow the index order of u_under_percent and u_over_percent.
                // Bit 64 adds a poor-quality line, and the over value is prefixed with a plus
                // sign.
                return Date + "\n" +
                    ((record_.flags & 64u) != 0 ? "Плохое качество U за окно наблюдения\n" : "") +
                    "Отклонение U за 10 минут:\n" +
                    phaseField[0] + ": " + record_.u_under_percent[0].ToString(PercentDoubleFormate) + "%" + " ... " + "+" + record_.u_over_percent[0].ToString(PercentDoubleFormate) + "%\n" +
                    phaseField[1] + ": " + record_.u_under_percent[1].ToString(PercentDoubleFormate) + "%" + " ... " + "+" + record_.u_over_percent[1].ToString(PercentDoubleFormate) + "%\n" +
                    phaseField[2] + ": " + record_.u_under_percent[2].ToString(PercentDoubleFormate) + "%" + " ... " + "+" + record_.u_over_percent[2].ToString(PercentDoubleFormate) + "%"
                    ;
            }
        }


        public PqCustomDataPoint(double x, PqRecord record, int phaseIdx, bool isOver)
        {
            this.record_ = record;
            // A null record yields a NaN point, which OxyPlot treats as a gap. record_ stays null,
            // so Date and Tooltip must not be read on such a point.
            if (record == null)
            {
                this.dp = new DataPoint(double.NaN, double.NaN);
                return;
            }
            // X comes from recordNum, so points are placed in record order. phaseIdx picks one of
            // the three phases, and isOver picks the upper or lower deviation.
            if (isOver)
                this.dp = new DataPoint(record.recordNum, record.u_over_percent[phaseIdx]);
            else
                this.dp = new DataPoint(record.recordNum, record.u_under_percent[phaseIdx]);
        }
    }
    public class CustomHistogramSeries : HistogramSeries
    {
        /// <summary>
        /// Returning null means the tracker never reports a hit on this series, so hovering shows
        /// no values for the histogram bars.
        /// </summary>
        public override TrackerHitResult GetNearestPoint(ScreenPoint point, bool interpolate)
        {
            return null;
        }
    }

    public class MyLineSeries : LineSeries
    {
    }
    public class PqWindowHoursValue
    {
        public int Hours {  get; set; }
        /// <summary>
        /// Day labels use integer division: 48 gives "2 д", and 36 would be rounded down to "1 д".
        /// </summary>
        public string Name { get {
                if (Hours < 24)
                    return Hours.ToString() + " ч";
                else
                    return (Hours/24).ToString() + " д";
            } }
    }
    public class PqHourWindow_CB_Converter : IValueConverter
    {
        /// <summary>
        /// Order matters: a combo-box index is the position in this list, so inserting an entry
        /// shifts every stored index.
        /// </summary>
        public static List<PqWindowHoursValue> windowValuesList = new List<PqWindowHoursValue> { 
            new PqWindowHoursValue(){ Hours = 1},
            new PqWindowHoursValue(){ Hours = 2},
            new PqWindowHoursValue(){ Hours = 4},
            new PqWindowHoursValue(){ Hours = 8},
            new PqWindowHoursValue(){ Hours = 12},
            new PqWindowHoursValue(){ Hours = 24},
            new PqWindowHoursValue(){ Hours = 24*2},
            new PqWindowHoursValue(){ Hours = 24*3},
            new PqWindowHoursValue(){ Hours = 24*4},
            new PqWindowHoursValue(){ Hours = 24*5},
            new PqWindowHoursValue(){ Hours = 24*6},
            new PqWindowHoursValue(){ Hours = 24*7} };
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Maps hours to their list position, e.g. 48 gives 6. A value that is not in the list
            // gives -1, which leaves the combo box with no selection.
            var val = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            for (int i = 0;i<windowValuesList.Count;i++)
            {
                if (val == windowValuesList[i].Hours)
                    return i;
            }
            return -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int val = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            // Maps an index back to hours. An index of -1, or any other out-of-range index,
            // returns 0 hours.
            if (val >= 0 && val < windowValuesList.Count)
                return windowValuesList[val].Hours;
            else
                return 0;
        }
    }

}
