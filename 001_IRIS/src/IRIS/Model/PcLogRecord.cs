/*
 * Holds one power-counter log entry: a record number, start and stop times, a skip flag and six
 * raw unsigned counters.
 */
using System;

using Modbus.Utility;

namespace IRIS.Model
{
    public class PcLogRecord
    {
        public const int ELECTRIC_POWER_COUNTERS_COUNT = 6;

        public uint recordNum = 0;
        public DateTime datetimeStart;
        public DateTime datetimeStop;
        /// <summary>
        /// New entries start marked as skipped.
        /// </summary>
        public bool isSkip = true;
        public uint[] powerCounterInt = new uint[ELECTRIC_POWER_COUNTERS_COUNT];
       
        public PcLogRecord()
        {
        }

        public PcLogRecord(DateTime start, DateTime stop)
        {
            datetimeStart = start;
            datetimeStop = stop;
        }
    }
}
