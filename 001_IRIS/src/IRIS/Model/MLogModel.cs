/*
 * Decodes a binary measurement-log image into MLogRecord objects ordered by ascending record
 * number. Parse checks the 8-byte version and signature header, then reads fixed 30-byte records.
 * Each record holds a record number, a skip flag, a stop time in whole seconds since 1970 and nine
 * values stored in hundredths. A record is kept only when its CRC check passes and its stop time
 * is not the epoch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Modbus.Utility;

namespace IRIS.Model
{
    /// <summary>
    /// MEAS_COUNT sizes vals and also bounds the parse loop, so it fixes 18 bytes of each record.
    /// </summary>
    public class MLogRecord
    {
        public const int MEAS_COUNT = 9;
        public int recordNum = -1;
        public bool isSkiped = false;
        public DateTime datetimeStop;
        public double[] vals = new double[MEAS_COUNT];
    }

    public class MLogModel
    {
        const uint MLog_FILE_VERSION = 1;
        const uint MLog_FILE_SIGNATURE = 0xFEEDDADA;
        const uint MLog_FILE_DATA_OFFSET = 8;

        public List<MLogRecord> Records = new List<MLogRecord>();
        public MLogModel()
        {

        }

        public bool Parse(byte[] data)
        {

			Records = new List<MLogRecord>();

            if (data == null || data.Length < MLog_FILE_DATA_OFFSET)
            {
                return false;
            }
            int idx = 0;


			if (BitConverter.ToUInt32(data, idx) != MLog_FILE_VERSION)
            {
                return false;
            }
			idx += 4;
			if (BitConverter.ToUInt32(data, idx) != MLog_FILE_SIGNATURE)
			{
				return false;
			}
			idx += 4;

			int payloadOffset = 8;
            // A record is 4 + 1 + 1 + 4 + 9 × 2 + 2 = 30 bytes; trailing bytes short of a record
            // are ignored.
            int recCount = (data.Length - payloadOffset) / 30;

            DateTime dt0 = new DateTime(1970, 1, 1);

			for (int beginByte = 0; beginByte < recCount; ++beginByte)
			{
				MLogRecord curRecord = new MLogRecord();
                bool crcOk = Modbus.Utility.Crc.crcCheck(data, idx, 30);

                curRecord.recordNum = BitConverter.ToInt32(data, idx);
                idx += 4;

				// The byte right after the record number is skipped unread.
				++idx;
				curRecord.isSkiped = (data[idx] != 0);
				++idx;

				uint tmpTime = BitConverter.ToUInt32(data, idx);
				curRecord.datetimeStop = new DateTime(dt0.Ticks + tmpTime * TimeSpan.TicksPerSecond);
				idx += 4;
                
                for (int ii = 0; ii < MLogRecord.MEAS_COUNT; ++ii)
				{
					// Values are unsigned hundredths: raw 23015 reads as 230.15, so none come out
					// negative.
					curRecord.vals[ii] = BitConverter.ToUInt16(data, idx) / 100.0;
					idx += 2;
				}

                //skip struct aling
                idx += 2;
                
                try
                {
                    if (curRecord.datetimeStop != dt0 & crcOk)
                    {
                        Records.Add(curRecord);
                    }
                }
                catch (Exception)
                {
                }
			}

            Records = Records.OrderBy(r =>
            {
                return (r.recordNum);
            }).ToList();

            return true;
        }

    }
}
