/*
 * Decodes a binary voltage-quality log image into PqRecord objects ordered by ascending record
 * number. After the 8-byte version and signature header, it reads fixed 28-byte records. Each
 * holds a record number, flag bits, a stop time in seconds since 1970, and per-phase under and
 * over percentages in hundredths. A record is kept only when its CRC check passes and its stop
 * time is not the epoch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Modbus.Utility;

namespace IRIS.Model
{
    public class PqRecord
    {
        /// <summary>
        /// These are single bits tested within the uint flags field, and a record may carry several
        /// at once.
        /// </summary>
        public enum Flags
        {
            PQ_FLAG_IS_OUTSIDE_GLOBAL = 64,
            PQ_FLAG_IS_REBOOTED = 128,
            PQ_FLAG_TN = 256
        };

        public const int PHASE_COUNT = 3;
        public int recordNum = -1;
        public uint flags = 0;
        public DateTime datetimeStop;
        public double[] u_under_percent = new double[PHASE_COUNT];
        public double[] u_over_percent = new double[PHASE_COUNT];
    }

    public class PqModel
    {
        /// <summary>
        /// The header's first word must equal 1.
        /// </summary>
        const uint Pq_FILE_VERSION_2 = 1;
        const uint Pq_FILE_SIGNATURE = 0xFEEDD0FA;
        const uint Pq_FILE_DATA_OFFSET = 8;

        public List<PqRecord> Records = new List<PqRecord>();
        public PqModel()
        {

        }

        public bool Parse(byte[] data)
        {

			Records = new List<PqRecord>();

            if (data == null || data.Length < Pq_FILE_DATA_OFFSET)
            {
                return false;
            }
            int idx = 0;


            if (BitConverter.ToUInt32(data, idx) != Pq_FILE_VERSION_2)
            {
                return false;
            }
			idx += 4;
			if (BitConverter.ToUInt32(data, idx) != Pq_FILE_SIGNATURE)
			{
				return false;
			}
			idx += 4;

			int payloadOffset = 8;
            // A record is 4 + 4 + 4 + 6 + 6 + 4 padding = 28 bytes; trailing bytes short of a
            // record are ignored.
            int recCount = (data.Length - payloadOffset) / 28;

            DateTime dt0 = new DateTime(1970, 1, 1);

			for (int beginByte = 0; beginByte < recCount; ++beginByte)
			{
				PqRecord curRecord = new PqRecord();
                bool crcOk = Modbus.Utility.Crc.crcCheck(data, idx, 28);

                curRecord.recordNum = BitConverter.ToInt32(data, idx);
                idx += 4;

				curRecord.flags = BitConverter.ToUInt32(data, idx);
				idx += 4;

				uint tmpTime = BitConverter.ToUInt32(data, idx);
				curRecord.datetimeStop = new DateTime(dt0.Ticks + tmpTime * TimeSpan.TicksPerSecond);
				idx += 4;
                
                for (int ii = 0; ii < PqRecord.PHASE_COUNT; ++ii)
				{
					// Under-deviations are stored unsigned and negated here, so raw 512 becomes
					// -5.12; over-deviations stay positive.
					curRecord.u_under_percent[ii] = -(BitConverter.ToUInt16(data, idx) / 100.0);
					idx += 2;
				}
                for (int ii = 0; ii < PqRecord.PHASE_COUNT; ++ii)
				{
					curRecord.u_over_percent[ii] = BitConverter.ToUInt16(data, idx) / 100.0;
					idx += 2;
				}
                //skip struct aling
                idx += 2;
                // Two 2-byte skips move past the 4 padding bytes, so idx lands on the next record.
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
