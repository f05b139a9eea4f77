/*
 * Turns the raw bytes of an oscillogram file into header fields and a packed sample buffer. Parse
 * chooses the signal-table length, data offset and expected format version from the device type.
 * It then reads a fixed header from byte 0 and validates the signature, version, channel counts
 * and sampling rate. Next it walks fixed-size records from the data offset and keeps, in slices,
 * only those ending in the marker word, with the marker stripped. OscillogramToComtradeConverter
 * reads these fields, slices, DiNames, DoNames and UstTn to write COMTRADE files.
 */
using System;
using System.Collections.Generic;

namespace TortaNex
{
	/// <summary>
	/// Класс для парсинга содержимого файла осциллограммы
	/// </summary>
	public class IvaOscill
	{

		private const int MAX_SIGNALS = 32;
		public const int OscillogramDataOffset = 512; // Стандартное смещение файла осциллограммы в байтах
		private const int MAX_SIGNALS_NINJA = 8;
		private const int MAX_SIGNALS_IRIS120 = 8;
		private const int MAX_SIGNALS_IRISSOPT = 16;
		public const int OscillogramDataOffsetNinja = 256; // Стандартное смещение файла осциллограммы в байтах
		public const int OscillogramDataOffsetIris120 = 256; // Стандартное смещение файла осциллограммы в байтах

		/// <summary>
		/// Set by Parse; decides the header layout here and the channel naming and scaling in the
		/// converter.
		/// </summary>
		public DevicesIris TypeDevice;

		// Заголовок
		public uint Signature;
		public uint Signature2;
		public DateTime StartTime;			// Дата - время в формате DateTime
		public uint Version;
		
		// Остальной заголовок
		public int AnalogCount;				// Количество каналов аналоговых сигналов
		public int DigitalCount;			// Количество каналов цифровых сигналов
		public int DiCount;					// Количество каналов дискретных входных сигналов
		public int DoCount;					// Количество каналов дискретных выходных сигналов
		public int PredRecordCount;			// Количество отсчетов предзаписи (отсчет, с которого начиналась запись осциллограммы)
		/// <summary>
		/// Has room for 32 ids, but Parse fills only the first maxSignals entries: 8 for IrisNinja,
		/// Iris120 and IrisDin, 16 for IrisSopt and 32 for IrisClassic.
		/// </summary>
		public int[] signalIdList = new int[MAX_SIGNALS];
		public int startSignalId;           // Стартовый номер сигнала
		public int OscNum;                  // Номер осциллограммы
		public int RecordsCount;			// Количество отсчетов в файле
		public int Frequency;				// Частота дискретизации
		/// <summary>
		/// Per-signal multiplier; the converter writes it as the COMTRADE multiplier of the channel
		/// in the same slot.
		/// </summary>
		public float[] signalK = new float[MAX_SIGNALS];
		/// <summary>
		/// Records copied from the file without their trailing marker word: analog Int16 words
		/// first, then the packed discrete words.
		/// </summary>
		public byte[] slices;
		public float k_transI;				// Коэффициент трансформации токов
		public float k_transU;				// Коэффициент трансформации напряжений
		/// <summary>
		/// Filled only for Iris120 and IrisDin when the second signature matches; the converter
		/// uses entry i as the primary ratio of analog channel i.
		/// </summary>
		public float[] k_trans = new float[MAX_SIGNALS];

		/// <summary>
		/// Список имеющихся в осциллограмме входных дискретных сигналов
		/// </summary>
		public List<string> DiNames = new List<string>(); 

		/// <summary>
		/// Список имеющихся в осциллограмме выходных дискретных сигналов
		/// </summary>
		public List<string> DoNames = new List<string>();

		/// <summary>
		/// Stored from Parse's ustTn argument; the converter compares it with UstTn.Phase and
		/// UstTn.Line to rename the first six analog channels. Parse does not fill DiNames or
		/// DoNames.
		/// </summary>
		public int UstTn = -1;

		/// <summary>
		/// Распарсить осциллограмму
		/// </summary>
		/// <param name="data">Массив байт, считанных из файла осциллограммы</param>
		public void Parse(
			Byte[] data,
			DevicesIris typeDevice, 
			int ustTn = -1
			)
		{
			TypeDevice = typeDevice;
			UstTn = ustTn;
			// For a device value not listed in the switch, all three stay 0, so version 0 is what
			// the header must carry.
			int maxSignals = 0;
			int oscillogramDataOffset = 0;
			int version = 0;
			switch (TypeDevice)
			{
				case DevicesIris.IrisNinja:
					maxSignals = MAX_SIGNALS_NINJA;
					oscillogramDataOffset = OscillogramDataOffsetNinja;
					version = 10;
					break;
				case DevicesIris.IrisClassic:
					maxSignals = MAX_SIGNALS;
					oscillogramDataOffset = OscillogramDataOffset;
					version = 2;
					break;
				case DevicesIris.Iris120:
				case DevicesIris.IrisDin:
					maxSignals = MAX_SIGNALS_NINJA;
					oscillogramDataOffset = OscillogramDataOffsetIris120;
					version = 10;
					break;
				case DevicesIris.IrisSopt:
					maxSignals = MAX_SIGNALS_IRISSOPT;
					oscillogramDataOffset = 256;
					version = 20;
					break;
			}

			// Only the header area up to the data offset is required here; records are
			// bounds-checked separately below.
			if (data.Length < oscillogramDataOffset)
			{
				throw new Exception("Too little number of bytes.");
			}

			var index = 0;

			Signature = BitConverter.ToUInt32(data, index);
			index += sizeof (UInt32);
			Version = data[index];
			index += 1;
			AnalogCount = data[index];
			index += 1;
			DiCount = data[index];
			index += 1;
			DoCount += data[index];
			index += 1;
			DigitalCount = DiCount + DoCount;
			var dtZero = new DateTime(1970, 1, 1);
			// The stored Int64 counts microseconds since the Unix epoch; multiplying by 10 gives
			// 100 ns ticks, so 1,500,000 lands 1.5 s after it.
			StartTime = new DateTime(dtZero.Ticks + BitConverter.ToInt64(data, index)*10);
			index += sizeof (Int64);
			Frequency = BitConverter.ToUInt16(data, index);
			index += sizeof (UInt16);
			PredRecordCount = BitConverter.ToUInt16(data, index);
			index += sizeof (UInt16);
			// Two header bytes are skipped unread.
			index += sizeof(UInt16);        // Хвост
			startSignalId = BitConverter.ToUInt16( data, index );
			index += sizeof( UInt16 );
			OscNum = BitConverter.ToInt32( data, index );
			index += sizeof( Int32 );

			// Header fields end at byte 28. The id table and then the scale table follow, each
			// with maxSignals entries, so Signature2 sits at byte 220 for 32 signals and at byte
			// 76 for 8.
			for (int i = 0; i < maxSignals; i++)
			{
				signalIdList[i] = BitConverter.ToUInt16(data, index);
				index += sizeof (UInt16);
			}
			for (int i = 0; i < maxSignals; i++)
			{
				signalK[i] = BitConverter.ToSingle(data, index);
				index += sizeof (float);
			}

			// Both the fixed signature and the per-device version from the switch must match, or
			// parsing stops with an exception.
			if (Signature != 0x05C17700)
			{
				throw new Exception("Incorrect signature.");
			}
			if (Version != version)
			{
				throw new Exception("File version not supported.");
			}
			// Only when Signature2 equals the second signature value are transformation ratios
			// read after it; otherwise they stay as they were, 0 on a new instance.
			Signature2 = BitConverter.ToUInt32(data, index);
			index += sizeof(UInt32);
			if ((TypeDevice == DevicesIris.IrisClassic) && (Signature2 == 0x05C17701))
			{
				k_transI = BitConverter.ToSingle(data, index);
				index += sizeof(Single);
				k_transU = BitConverter.ToSingle(data, index);
				index += sizeof(Single);
			}

			if (TypeDevice == DevicesIris.Iris120 || TypeDevice == DevicesIris.IrisDin)
			{
				if (Signature2 == 0x05C17701)
				{
					for (int i = 0; i < maxSignals; i++)
					{
						k_trans[i] = BitConverter.ToSingle(data, index);
						index += sizeof(Single);
					}
				}
			}

			// Rejects more than 300 discrete channels for IrisDin, more than 120 for any other
			// device, and more than 16 analog channels for any device.
			if ( ( ( TypeDevice == DevicesIris.IrisDin && DigitalCount > 300 ) ||
				TypeDevice != DevicesIris.IrisDin && DigitalCount > 120 || AnalogCount > MAX_SIGNALS_IRISSOPT ) )
			{
				throw new Exception("Too many channels count.");
			}
			if (Frequency != 1000
				&& Frequency != 1200
				&& Frequency != 2000
				&& Frequency != 2400
				&& Frequency != 125
				&& Frequency != 250
				&& Frequency != 300
				&& Frequency != 500
				&& Frequency != 600
				)
			{
				throw new Exception("Incorrect frequency.");
			}

			var pos = oscillogramDataOffset;
			// Record size in bytes is one word per 16 discrete channels rounded up, one word per
			// analog channel, plus a trailing marker word; for example, 20 discrete and 6 analog
			// give (2+6+1)*2 = 18.
			var size = (((DigitalCount + 15)/16) + AnalogCount + 1)*2;
			RecordsCount = 0;
			// Counts consecutive whole records ending in 0xABCD; the first record without it, or
			// an incomplete tail, ends the data.
			while (pos + size <= data.Length)
			{
				if (BitConverter.ToUInt16(data, pos + size - 2) != 0xABCD)
				{
					break;
				}
				RecordsCount++;
				pos += size;
			}

			// A second pass copies each counted record minus its 2-byte marker, so slices is
			// RecordsCount*(size-2) bytes, the same stride the converter reads with.
			slices = new byte[RecordsCount * (size - 2)];
			pos = oscillogramDataOffset;
			for (var i = 0; i < RecordsCount; i++)
			{
				Array.Copy(data, pos, slices, (size - 2) * i, size - 2);
				pos += size;
			}
		}             
	}
}
