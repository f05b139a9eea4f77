/*
 * Decodes a binary event-log image into ElRecord objects, ordered by record number from highest to
 * lowest. Parse first checks an 8-byte header: a version word, then a signature word. It then
 * walks fixed 32-byte records, reading a common head and a payload whose meaning depends on the
 * event type. A record is kept only when its CRC check passes and its timestamp is not the epoch.
 * Records is replaced at the start of every call, so a failed header check leaves it empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Modbus.Utility;

namespace IRIS.Model
{
    public class ElModel
    {
        const uint El_FILE_VERSION = 1;
        const uint El_FILE_SIGNATURE = 0xFEED0EDA;
        /// <summary>
        /// The header size is used only in the minimum-length test. An image of exactly 8 bytes
        /// with a valid header returns true with no records.
        /// </summary>
        const uint El_FILE_DATA_OFFSET = 8;

        public List<ElRecord> Records = new List<ElRecord>();
        public ElModel()
        {

        }

        public bool Parse(byte[] data)
        {
            Records = new List<ElRecord>();

            if (data == null || data.Length < El_FILE_DATA_OFFSET)
            {
                return false;
            }
            int idx = 0;

            if (BitConverter.ToUInt32(data, idx) != El_FILE_VERSION)
            {
                return false;
            }
            idx += 4;
            if (BitConverter.ToUInt32(data, idx) != El_FILE_SIGNATURE)
            {
                return false;
            }
            idx += 4;

            int payloadOffset = 8;
            // Trailing bytes short of a full record are ignored. A 72-byte image gives (72 - 8) /
            // 32 = 2 records, and so does a 75-byte one.
            int recCount = (data.Length - payloadOffset) / 32;
            DateTime dt0 = new DateTime(1970, 1, 1);

            for (int beginByte = 0; beginByte < recCount; ++beginByte)
            {
                ElRecord curRecord = new ElRecord();
                // The CRC window covers the whole 32-byte record from its first byte. It is taken
                // before idx starts moving through the fields.
                bool crcOk = Modbus.Utility.Crc.crcCheck(data, idx, 32);

                curRecord.recordNum = BitConverter.ToUInt32(data, idx); 
                idx += 4;

                UInt64 tmpTime = BitConverter.ToUInt64(data, idx);
                // 6307200000000 ms is 200 × 365 × 86400 × 1000. Larger times are replaced by 1000
                // ms, so they decode as one second past the epoch and pass the epoch test below.
                if (tmpTime > 6307200000000)//200 years
                {
                    tmpTime = 1000; //essentially zero
                }
                curRecord.datetime = dt0.AddMilliseconds((double)tmpTime);
                idx += 8;

                curRecord.eIfc = (ElRecord.EventInterface)data[idx];
                ++idx;
                curRecord.eType = (ElRecord.EventType)data[idx];
                ++idx;


                // The payload starts 14 bytes into the record. Types without a case leave the
                // payload fields of the record unset.
                switch (curRecord.eType)
                {
                    case ElRecord.EventType.EL_TYPE_SET_TIME:
                        {
                            tmpTime = BitConverter.ToUInt64(data, idx);
                            if (tmpTime > 6307200000000)//200 years
                            {
                                tmpTime = 1000; //essentially zero
                            }
                            curRecord.newDatetime = dt0.AddMilliseconds((double)tmpTime);

                            // The time-source byte directly follows the 8-byte new time.
                            curRecord.timeSource = (ElRecord.EventTimeSource)data[idx + 8];    
                            break;
                        }
                    case ElRecord.EventType.EL_TYPE_SET_ACL:
                        {
                            curRecord.acl = data[idx];
                            break;
                        }
                    case ElRecord.EventType.EL_TYPE_SET_DI:
                    case ElRecord.EventType.EL_TYPE_SET_DO:
                        {
                            curRecord.idx = data[idx];
                            curRecord.val = data[idx + 1];
                            break;
                        }
                    case ElRecord.EventType.EL_TYPE_CHANGE_UST:
                        {
                            curRecord.vals32[0] = BitConverter.ToInt32(data, idx);
                            curRecord.vals32[1] = BitConverter.ToInt32(data, idx + 4);
                            break;
                        }
                }
                // The payload always takes 16 bytes whatever the type read. With the 2 padding
                // bytes the record ends at 4 + 8 + 1 + 1 + 16 + 2 = 32, so idx lands on the next
                // record's CRC window.
                idx += 16;
              
                //skip struct aling
                idx += 2;

                try
                {
                    // Only a raw time of exactly 0 produces dt0, so only those records and CRC
                    // failures are dropped.
                    if (curRecord.datetime!= dt0 & crcOk)
                    {
                        Records.Add(curRecord);
                    }
                }
                catch (Exception)
                {
                }
            }

            // Ordered by record number from highest to lowest, so the highest number comes first.
            Records = Records.OrderByDescending(r =>
            {
                return (r.recordNum);
            }).ToList();

            return true;
        }

    }
}
