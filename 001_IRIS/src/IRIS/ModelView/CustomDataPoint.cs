/*
 * Column item for an OxyPlot column series. Each column holds six energy counters, each divided by
 * 1000, and the time span and interruption flag of the log records it covers. The constructor
 * seeds the column from one PcLogRecord, and AddRecordData merges more records into it. A record
 * with a negative recordNum gives a placeholder: its counters are kept, but the first real record
 * merged in replaces its times and skip flag. X returns the label value, which is separate from
 * CategoryIndex, the column's position on the axis.
 */
using IRIS.Model;
using System;

using OxyPlot;
using OxyPlot.Series;

namespace IRIS.ModelView
{
    public class CustomDataPoint: ColumnItem
    {
        /// <summary>
        /// Label value shown for the column, separate from CategoryIndex; MyColumnSeries gives no
        /// tracker hit for columns whose label is negative.
        /// </summary>
        private int xLabel;
        /// <summary>
        /// Becomes true once any record with recordNum &gt;= 0 has set Start, Stop and IsSkip,
        /// either in the constructor or in AddRecordData.
        /// </summary>
        private bool hasRealData = false;
        /// <summary>
        /// Set on the first merge into a column that already has real data; the IsSkip merge rule
        /// below depends on it.
        /// </summary>
        private bool hasMerged = false;

        public double X
        {
            get
            {
                return xLabel;
            }
        }

        public bool IsSkip { get; set; }

        public string InterruptedWarningString
        {
            get
            {
                // Empty when there was no interruption, so callers can concatenate it without a
                // check; the Russian text warns that measurements were interrupted in the
                // interval.
                if (IsSkip)
                    return "В ИНТЕРВАЛЕ БЫЛО ПРЕРЫВАНИЕ ИЗМЕРЕНИЙ!\n";
                return "";
            }
        }

        public DataPoint GetDataPoint()
        {
            // Uses CategoryIndex, the column position, as x, not the X label.
            return new DataPoint(CategoryIndex, Value);
        }

        public DateTime Start { get; set; }
        public DateTime Stop { get; set; }
        public double Wpp { get; set; }
        public double Wqp { get; set; }
        public double Wsp { get; set; }
        public double Wpg { get; set; }
        public double Wqg { get; set; } 
        public double Wsg { get; set; }

        public CustomDataPoint(OxyColor color, int xOffset_, int xLabel_, double y, PcLogRecord record)
        {
            Value = y;
            CategoryIndex = xOffset_;
            xLabel = xLabel_;
            Color = color;
            // The counter slots are interleaved: indices 0..5 fill Wpp, Wpg, Wqp, Wqg, Wsp, Wsg in
            // that order. Dividing by 1000.0 gives a double, for example 12345 becomes 12.345.
            Wpp = (record.powerCounterInt[0]) / 1000.0;
            Wpg = (record.powerCounterInt[1]) / 1000.0;
            Wqp = (record.powerCounterInt[2]) / 1000.0;
            Wqg = (record.powerCounterInt[3]) / 1000.0;
            Wsp = (record.powerCounterInt[4]) / 1000.0;
            Wsg = (record.powerCounterInt[5]) / 1000.0;
            Start = record.datetimeStart;
            Stop = record.datetimeStop;
            IsSkip = record.isSkip;
            // A negative recordNum marks a placeholder; its times and skip flag are overwritten by
            // the first real record passed to AddRecordData.
            if (record.recordNum >= 0)
                hasRealData = true;
        }

        public bool HasRealData
        {
            get
            {
                return hasRealData;
            }
        }

        public void AddRecordData(PcLogRecord record)
        {
            // Counters are summed in every case, so values seeded by a placeholder stay in the
            // total.
            Wpp += (record.powerCounterInt[0]) / 1000.0;
            Wpg += (record.powerCounterInt[1]) / 1000.0;
            Wqp += (record.powerCounterInt[2]) / 1000.0;
            Wqg += (record.powerCounterInt[3]) / 1000.0;
            Wsp += (record.powerCounterInt[4]) / 1000.0;
            Wsg += (record.powerCounterInt[5]) / 1000.0;
            if (hasRealData)
            {
                if (record.datetimeStart < Start)
                    Start = record.datetimeStart;
                if (record.datetimeStop > Stop)
                    Stop = record.datetimeStop;
                // The first merged record replaces the placeholder's flag; after that the column
                // is flagged when any merged record was interrupted. For example, skip + no-skip
                // gives true.
                IsSkip = (hasMerged && IsSkip) || record.isSkip;
                hasMerged = true;
            }
            else
            {
                // The column so far holds only placeholder data, so this record's span and flag
                // are taken as they are rather than widened or combined.
                Start = record.datetimeStart;
                Stop = record.datetimeStop;
                IsSkip = record.isSkip;
                hasRealData = true;
            }
        }
    }
}
