/*
 * Holds the parameters of one Modbus file transfer: device address, local and remote file names,
 * chunk size, open and read/write timeouts and retry count.
 */
using Modbus.ModbusClientNS;
using Modbus.Utility;
using System;
using System.IO.Ports;

namespace ComHelper
{
    class BgContext
    {
		public UInt16 mbAddr = 1;
		public string LocalFileName = "";
		public string RemoteFileName = "";
		public byte chunkSize = 240;
		public UInt32 openTimeoutMs = 10 * 1000;
		public UInt32 rwTimeoutMs = 200;
		public UInt32 retryCount = 5;

		/// <summary>
		/// Every field is overwritten here, so the initializer defaults above never survive
		/// construction.
		/// </summary>
		public BgContext(UInt16 mbAddr_, string localFileName_, string RemoteFileName_, byte chunkSize_, UInt32 opentimeOutsMs_, UInt32 rwTimeoutsMs_, UInt32 retryCount_)
		{
			mbAddr = mbAddr_;
			LocalFileName = localFileName_;
			RemoteFileName = RemoteFileName_;
			chunkSize = chunkSize_;
			openTimeoutMs = opentimeOutsMs_;
			rwTimeoutMs = rwTimeoutsMs_;
			retryCount = retryCount_;
		}
    }
}
