/*
 * Reads counter log files from raw bytes into record lists and derives monthly totals. ParsePcld
 * and ParsePclh each replace their list and run the shared Parse. ParsePcld then rebuilds dic_pclm
 * by summing dic_pcld per calendar month of record start. Version holds the format number from the
 * last header that passed the version check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IRIS.Model
{
    public class PcLogModel
    {
        public const uint PCLOG_FILE_VERSION_2 = 2;
        public const uint PCLOG_FILE_VERSION_3 = 3;
        private const uint PCLOG_FILE_SIGNATURE = 0xFEEDF00D;
        private const uint PCLOG_FILE_DATA_OFFSET = 8;

        public List<PcLogRecord> dic_pcld = new List<PcLogRecord>();
        public List<PcLogRecord> dic_pclh = new List<PcLogRecord>();
        public List<PcLogRecord> dic_pclm = new List<PcLogRecord>();

        uint version = PCLOG_FILE_VERSION_2;
        public uint Version
        {
            get { return version; }
        }

        public void ParsePcld(byte[] data)
        {
            dic_pcld = new List<PcLogRecord>();
            Parse(data, dic_pcld);
            update_pclm_by_pcld();
        }

        public void ParsePclh(byte[] data)
        {
            dic_pclh = new List<PcLogRecord>();
            Parse(data, dic_pclh);
        }

        /// <summary>
        /// Layout: an 8-byte header (uint32 version 2 or 3, then a uint32 signature), followed by
        /// 40-byte records. Each record holds a uint32 record number, 4 bytes with the skip flag in
        /// the first byte, uint32 start and stop seconds from the dtModbus base, and six uint32
        /// counters. Values are read in the machine's byte order. A null or short buffer, or a
        /// wrong header, returns false and leaves the list empty. A trailing partial record is
        /// ignored, so 100 bytes give (100 - 8) / 40 = 2 records.
        /// </summary>
        bool Parse(byte[] data, List<PcLogRecord> records)
        {
            if (data == null || data.Length < 8)
            {
                return false;
            }
            uint ui;

            var pos = 0;
            ui = BitConverter.ToUInt32(data, pos);
            if (ui != PCLOG_FILE_VERSION_2 && ui != PCLOG_FILE_VERSION_3)
            {
                return false;
            }
            this.version = ui;
            pos += 4;

            ui = BitConverter.ToUInt32(data, pos);
            if (ui != PCLOG_FILE_SIGNATURE)
            {
                return false;
            }
            pos += 4;

            var recordsInFileCount = (data.Length - 8) / 40;
            var dtModbus = new DateTime(1970, 1, 1);
            for (int i = 0; i < recordsInFileCount; i++)
            {
                PcLogRecord r = new PcLogRecord();
                r.recordNum = BitConverter.ToUInt32(data, pos);
                pos += 4;

                r.isSkip = (data[pos] == 0 ? false : true);
                pos += 4;

                ui = BitConverter.ToUInt32(data, pos);
                // Seconds become ticks at 10,000,000 per second, and the long literal keeps the
                // product out of uint range, so 3600 lands one hour after the base.
                r.datetimeStart = new DateTime(dtModbus.Ticks + ui * 10000000L);
                pos += 4;
                ui = BitConverter.ToUInt32(data, pos);
                r.datetimeStop = new DateTime(dtModbus.Ticks + ui * 10000000L);
                pos += 4;

                for (int j = 0; j < 6; j++)
                {
                    r.powerCounterInt[j] = BitConverter.ToUInt32(data, pos);
                    pos += 4;
                }

                try
                {
                    // Records whose start time equals the base (zero seconds) are treated as empty
                    // slots and dropped.
                    if (r.datetimeStart != dtModbus)
                    { records.Add(r); }
                }
                catch
                { }
                ;
            }

            // Records end up ordered by record number, not by time.
            var sorted = records.OrderBy(r => r.recordNum).ToList();
            records.Clear();
            records.AddRange(sorted);

            return true;
        }

        /// <summary>
        /// Walks dic_pcld in record-number order and merges each run of adjacent records whose
        /// start falls in the same year and month. Counters are summed element by element, the stop
        /// time comes from the last record in the run, and isSkip is set if any record had it.
        /// Counters are copied into a fresh record so the source records stay unchanged. A month
        /// that reappears after a different month starts a new entry.
        /// </summary>
        public void update_pclm_by_pcld()
        {
            dic_pclm = new List<PcLogRecord>();
            PcLogRecord currM = null;
            foreach (var r in dic_pcld)
            {
                if (currM == null)
                {
                    currM = new PcLogRecord();
                    currM.datetimeStart = r.datetimeStart;
                    currM.datetimeStop = r.datetimeStop;
                    r.powerCounterInt.CopyTo(currM.powerCounterInt, 0);
                    currM.isSkip = r.isSkip;
                }
                else
                {
                    if (currM.datetimeStart.Year == r.datetimeStart.Year
                        && currM.datetimeStart.Month == r.datetimeStart.Month)
                    {

                        for (int i = 0; i < currM.powerCounterInt.Length; i++)
                        {
                            currM.powerCounterInt[i] += r.powerCounterInt[i];
                        }
                        currM.datetimeStop = r.datetimeStop;
                        currM.isSkip |= r.isSkip;
                    }
                    else
                    {
                        dic_pclm.Add(currM);
                        currM = new PcLogRecord();
                        currM.datetimeStart = r.datetimeStart;
                        currM.datetimeStop = r.datetimeStop;
                        r.powerCounterInt.CopyTo(currM.powerCounterInt, 0);
                        currM.isSkip = r.isSkip;
                    }
                }
            }
            if (currM != null)
            {
                dic_pclm.Add(currM);
            }
        }

    }
}
