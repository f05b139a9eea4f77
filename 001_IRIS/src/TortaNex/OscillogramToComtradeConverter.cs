/*
 * Writes a parsed IvaOscill as a COMTRADE pair: a text configuration file and an ASCII data file.
 * The static name tables map the signal ids from the oscillogram header to analog and discrete
 * channel names per device type. CreateComtradeFiles first writes the cfg: counts, one line per
 * analog and then per discrete channel, line frequency, sampling rate, start and trigger times and
 * data format. It then writes one dat line per record by decoding slices with the record layout
 * Parse used, minus the marker word. Parse must already have run on the oscillogram.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using IRIS;
using IRIS.Properties;

namespace TortaNex
{
	/// <summary>
	/// Класс для конвертации формата осциллограммы в Comtrade формат
	/// </summary>
	public class OscillogramToComtradeConverter
	{
		/// <summary>
		/// Analog names looked up by signal id; an id at or past a list's end falls back to A_ plus
		/// the channel index.
		/// </summary>
		private static List<string> signalIdListAnalog = new List<string>
		{
		"U1", "U2", "U3",
		"I1", "I2", "I3",
		"f",
		"id1", "id2", "id3",
		"ud1", "ud2", "ud3", "f",
		"ia_f", "ib_f", "ic_f",
		"ua_f", "ub_f", "uc_f",
		"uab_f", "ubc_f", "uca_f",
		"3u0_f",
		"ia", "ib", "ib_r", "ic",
		"ua", "ub", "uc",
		"uab", "ubc", "uca", "3u0", "3i0",
		"Ia", "Ib", "Ib_r", "Ic",
		"Ua", "Ub", "Uc",
		"Uab", "Ubc", "Uca", "3U0", "3I0",
		"ia_av", "ic_av", "3u0_av", "uab_av", "ubc_av",
		"Ia_av", "Ic_av", "3U0_av", "Uab_av", "Ubc_av",
		"f_av",
		"P", "Q", "S", "cosFi",
        "P_av", "Q_av", "S_av", "cosFi_av",
		"f_max",
		"ia_max", "ib_max", "ic_max",
		"ua_max", "ub_max", "uc_max",
		"uab_max", "ubc_max", "3u0_max",
		"Ia_max", "Ib_max", "Ic_max",
		"Ua_max", "Ub_max", "Uc_max",
		"Uab_max", "Ubc_max", "3U0_max",
		};
		private static List<string> signalIdListAnalogSopt = new List<string>
		{
		"ud1", "ud2", "ud3",
		"U+", "U-", "Ug",
		"Uab", "Ug+", "Ug-",
		"dU", "dUg", "КпU"
		};
		private static List<string> signalIdListAnalogNinja = new List<string>
		{
		"U1", "U2", 
		"I1", "I2", 
		};


		/// <summary>
		/// Indexed by the numeric value of the device type, so the entry order here must follow
		/// that enum's order.
		/// </summary>
		private static List<string>[] signalIdListAnalogAll = new[]
		{
			signalIdListAnalog,

			signalIdListAnalogNinja,
			signalIdListAnalog,
			signalIdListAnalog,
			signalIdListAnalogNinja,
			signalIdListAnalog,
			signalIdListAnalogSopt
		};

		/// <summary>
		/// Discrete names used only for IrisClassic, looked up by the ids stored after the analog
		/// ids in signalIdList.
		/// </summary>
		private static List<string> signalIdListDiscrete = new List<string>
		{
		"dIn", "dOut",  
		"PO_MAX_IA", "PO_MAX_IB", "PO_MAX_IB_r", "PO_MAX_IC", "PO_MAX_3I0",
		"PO_MAX_UA", "PO_MAX_UB", "PO_MAX_UC", "PO_MAX_3U0", 
		"PO_MAX_UAB", "PO_MAX_UBC", "PO_MAX_UCA",
		"PO_MAX_IDA", "PO_MAX_IDB", "PO_MAX_IDC",
		"PO_MAX_UDA", "PO_MAX_UDB", "PO_MAX_UDC",
		"PO_MIN_IA", "PO_MIN_IB", "PO_MIN_IB_r", "PO_MIN_IC",
		"PO_MIN_UA", "PO_MIN_UB", "PO_MIN_UC",
		"PO_MIN_UAB", "PO_MIN_UBC", "PO_MIN_UCA",
		"PO_MIN_IA_NOT_VALID", "PO_MIN_IC_NOT_VALID",
		"PO_MIN_UA_NOT_VALID", "PO_MIN_UB_NOT_VALID", "PO_MIN_UC_NOT_VALID",
		"PO_MIN_UAB_NOT_VALID", "PO_MIN_UBC_NOT_VALID", "PO_MIN_3U0_NOT_VALID",
		"PO_U_IA", "PO_U_IB", "PO_U_IB_r", "PO_U_IC",
		"PO_U_UA", "PO_U_UB", "PO_U_UC", "PO_U_UAB", "PO_U_UBC", "PO_U_UCA",
		};


		private static List<string> signalIdListDiscreteNinja = new List<string>
		{
		"dIn", "dOut",
		};


		/// <summary>
		/// Создание файлов комтрейда из файла осциллограммы
		/// </summary>
		/// <param name="oscillogram">Невыпаршенный файл осциллограммы</param>
		/// <param name="cfgFilePath">Путь к cfg файлу</param>
		/// <param name="datFilePath">Путь к dat файлу</param>
		public static void CreateComtradeFiles(
			IvaOscill oscillogram, 
			string cfgFilePath, 
			string datFilePath,
			int modeWriteOsc = 0
			)
		{
			// The cfg is written in code page 866, so Cyrillic names such as КпU and user signal
			// names are encoded in that code page.
			using (var writerConfig = new StreamWriter(
                cfgFilePath
                , false
                , Encoding.GetEncoding(866))
                )
			{
				// The first cfg line ends with 2013, the COMTRADE revision year.
				writerConfig.WriteLine(String.Format(
					CultureInfo.InvariantCulture,
"MT,IRIS,{1}", 
					oscillogram.AnalogCount + oscillogram.DigitalCount,
					2013
					));
				// The second line gives the total, analog and discrete channel counts, for example
				// 30,6A,24D.
				writerConfig.WriteLine(String.Format(
					CultureInfo.InvariantCulture, 
"{0},{1}A,{2}D",
					oscillogram.DigitalCount + oscillogram.AnalogCount, 
					oscillogram.AnalogCount, 
					oscillogram.DigitalCount
					));


				// Counter shared across both loops: it equals the analog index in the first loop,
				// then continues past it, so discrete channels take the numbers and signalIdList
				// slots after the analog ones.
				var channelType = 0;
				for (int i = 0; i < oscillogram.AnalogCount; i++)
				{
					var name = (oscillogram.signalIdList[channelType] < signalIdListAnalogAll[(int)oscillogram.TypeDevice].Count) 
						? signalIdListAnalogAll[(int)oscillogram.TypeDevice][oscillogram.signalIdList[channelType]]
						: "A_"+i;

					// A wiring mode of phase or line overrides the first six names whatever their
					// ids are.
					if (oscillogram.UstTn == (int) UstTn.Phase && i < 6)
					{
						name = new List<string>() {"Ua", "Ub", "Uc", "Ia", "Ib", "Ic"}[i];
					}
					else if (oscillogram.UstTn == (int)UstTn.Line && i < 6)
					{
						name = new List<string>() { "Uab", "3U0", "Ubc", "Ia", "Ib", "Ic" }[i];
					}

					// The unit comes from id ranges per device: ids 0-2 are volts and 3-5 amperes,
					// or 0-1 and 2-3 for IrisNinja. Other ids get no unit and a primary ratio of 1
					// unless one of the cases below replaces it.
					var unit = String.Empty;
					double k_trans = 1;
					if (oscillogram.TypeDevice == DevicesIris.IrisClassic)
					{
						if (oscillogram.signalIdList[channelType] < 3)
						{
							unit = "V";
						}
						else if (oscillogram.signalIdList[channelType] < 6)
						{
							unit = "A";
						}
					}
					else if (oscillogram.TypeDevice == DevicesIris.IrisNinja)
					{
						if (oscillogram.signalIdList[channelType] < 2)
						{
							unit = "V";
						}
						else if (oscillogram.signalIdList[channelType] < 4)
						{
							unit = "A";
						}
					}
					else if (oscillogram.TypeDevice == DevicesIris.Iris120 || oscillogram.TypeDevice == DevicesIris.IrisDin)
					{
						if (oscillogram.signalIdList[channelType] < 3)
						{
							unit = "V";
						}
						else if (oscillogram.signalIdList[channelType] < 6)
						{
							unit = "A";
						}
					}
					else if (oscillogram.TypeDevice == DevicesIris.IrisSopt)
					{
						if (name == "КпU")
						{
							unit = "%";
						}
						else
						{
							unit = "V";
						}
						// Every IrisSopt analog channel, including the percent one, is scaled by
						// the voltage ratio.
						k_trans = oscillogram.k_transU;
					}

					// When the second signature is present, IrisClassic scales currents and
					// voltages by separate ratios; channels without a unit keep 1.
					if (oscillogram.TypeDevice == DevicesIris.IrisClassic && oscillogram.Signature2 == 0x05C17701)
					{
						if (unit == "A") k_trans = oscillogram.k_transI;
						if (unit == "V") k_trans = oscillogram.k_transU;
					}

					if (oscillogram.TypeDevice == DevicesIris.Iris120 || oscillogram.TypeDevice == DevicesIris.IrisDin)
					{
						if (oscillogram.Signature2 == 0x05C17701)
						{
							k_trans = oscillogram.k_trans[i];
						}
					}

					// The line follows COMTRADE's analog layout: multiplier a is this signal's
					// coefficient, offset b and skew are 0 and the range is Int16. Then come the
					// primary ratio, secondary 1 and S, marking the values as secondary.
					var k_r = (double)oscillogram.signalK[channelType];
					writerConfig.WriteLine(String.Format(
						CultureInfo.InvariantCulture, 
						"{0},{1},,,{2},{3},0.0,0.0,{4},{5},{6},1,S",
						i+1,			// Номер канала
						name,			// Обозначение канала
						unit,			// Единица измерения канала
						k_r.ToString("F16").Replace(',','.'),
						"-32768",		// Минимальное значение сигнала
						"32767",		// Максимальное значение сигнала
						k_trans.ToString("F6").Replace(',','.')
						));

					channelType++;
				}

				// Discrete names depend on the device: id lookup for IrisClassic, backpack
				// numbering for IrisNinja, and BackPackHelper base names plus optional user names
				// for IrisDin. Iris120 and IrisSopt get DI/DO numbering with optional names, and
				// any other device leaves the name empty.
				for (int i = 0; i < oscillogram.DigitalCount; i++)
				{
					var name = "";
					if (oscillogram.TypeDevice == DevicesIris.IrisClassic)
					{
						name = oscillogram.signalIdList[channelType] < signalIdListDiscrete.Count
							? signalIdListDiscrete[oscillogram.signalIdList[channelType]]
							: "D_" + i;
					}
					else if (oscillogram.TypeDevice == DevicesIris.IrisNinja)
					{
						if (i < oscillogram.DiCount)
						{
							name = String.Format("dIn backpack {0}", i + 1);
						}
						else if (i < oscillogram.DiCount + oscillogram.DoCount)
						{
							name = String.Format("dOut backpack {0}", i + 1 - oscillogram.DiCount);
						}
						else
						{
							name = "D_" + i;
						}
					}
					else if (oscillogram.TypeDevice == DevicesIris.IrisDin)
					{
						if (i < oscillogram.DiCount)
						{
							name = IRIS.BackPackHelper.GetDiBaseName(DevicesIris.IrisDin, (uint)i) + (i < oscillogram.DiNames.Count ? " " + oscillogram.DiNames[i] : "");
						}
						else if (i < oscillogram.DiCount + oscillogram.DoCount)
						{
							var idx = i - oscillogram.DiCount;
							name = IRIS.BackPackHelper.GetDoBaseName(DevicesIris.IrisDin, (uint)idx) + (idx < oscillogram.DoNames.Count ? " " + oscillogram.DoNames[idx] : "");
						}
						else
						{
							name = "D_" + i;
						}

					}
					else if (oscillogram.TypeDevice == DevicesIris.Iris120 || oscillogram.TypeDevice == DevicesIris.IrisSopt)
					{
						if (i < oscillogram.DiCount)
						{
							// The first input is labelled DI without a number, so i=0 gives "DI. "
							// and i=3 gives "DI3. ".
							if (i == 0)
							{
								name = "DI. " + (i < oscillogram.DiNames.Count ? oscillogram.DiNames[i] : "");
							}
							else
							{
								name = String.Format("DI{0}. ", i) + (i < oscillogram.DiNames.Count ? oscillogram.DiNames[i] : "");
							}
						}
						else if (i < oscillogram.DiCount + oscillogram.DoCount)
						{
							var idx = i - oscillogram.DiCount;
							if (idx == 0)
							{
								name = "DO. " + (idx < oscillogram.DoNames.Count ? oscillogram.DoNames[idx] : "");
							}
							else
							{
								name = String.Format("DO{0}. ", idx) + (idx < oscillogram.DoNames.Count ? oscillogram.DoNames[idx] : "");
							}
						}
						else
						{
							name = "D_" + i;
						}
					}

					writerConfig.WriteLine(String.Format(
						CultureInfo.InvariantCulture, 
"{0},{1},,,0",
						channelType+1,	// Номер канала
						name			// Обозначение канала
						));
					channelType++;
				}
				// Line frequency is inferred from the sampling rate: 125, 250, 500, 1000 and 2000
				// Hz mean 50 Hz, and any other rate means 60 Hz.
				if (oscillogram.Frequency == 1000 || oscillogram.Frequency == 2000 || oscillogram.Frequency == 250 || oscillogram.Frequency == 125 || oscillogram.Frequency == 500)
				{
					writerConfig.WriteLine(50.ToString(CultureInfo.InvariantCulture));			// Частота сети в Гц
				}
				else
				{
					writerConfig.WriteLine(60.ToString(CultureInfo.InvariantCulture));			// Частота сети в Гц	
				}
				writerConfig.WriteLine(1.ToString(CultureInfo.InvariantCulture));				// Количество частот выборки
				writerConfig.WriteLine(String.Format(
					CultureInfo.InvariantCulture,
"{0},{1}",
					oscillogram.Frequency,
					oscillogram.RecordsCount
					));
				// The first sample time is the trigger time moved back by the pre-record length in
				// 100 ns ticks; for example, 500 pre-records at 1000 Hz move it back 0.5 s, which
				// is 5,000,000 ticks.
				var startTime = oscillogram.StartTime.Ticks - (long)(oscillogram.PredRecordCount * 1.0 / (oscillogram.Frequency) * 10000000);
				var dtStart = new DateTime(startTime);
				// Printed as dd/MM/yyyy,HH:mm:ss and six fractional digits: milliseconds, then
				// microseconds from (Ticks/10)%1000, so 12 ms 345 µs gives .012345.
				writerConfig.WriteLine(String.Format(CultureInfo.InvariantCulture,
"{0:dd}/{0:MM}/{0:yyyy},{0:HH:mm:ss}.{1}{2}",
					dtStart,
					dtStart.Millisecond.ToString().PadLeft(3, '0'),
					((dtStart.Ticks / 10) % 1000).ToString().PadLeft(3, '0')
					));
				// The second time line is the trigger instant itself, as read from the header.
				var dtStart2 = oscillogram.StartTime;
				writerConfig.WriteLine(String.Format(CultureInfo.InvariantCulture,
"{0:dd}/{0:MM}/{0:yyyy},{0:HH:mm:ss}.{1}{2}",
					dtStart2,
					dtStart2.Millisecond.ToString().PadLeft(3, '0'),
					((dtStart2.Ticks / 10) % 1000).ToString().PadLeft(3, '0')
					));
				writerConfig.WriteLine("ASCII");	// Тип файла данных (ASCII/BINARY)
				writerConfig.WriteLine("1");		// Коэффициент масштабирования
				writerConfig.WriteLine("+00h00, +00h00");
				writerConfig.WriteLine("0, 0");
			}

			// The stride per record in slices is Parse's record size minus the marker word, so
			// records are read back to back.
			var num = oscillogram.RecordsCount;
			var step = ((oscillogram.DigitalCount + 15) / 16 + oscillogram.AnalogCount) * 2;
			using ( var writerData = new StreamWriter( datFilePath, false , Encoding.Default ) )
			{
				for (int i = 0; i < num; i++)
				{
					// Each line starts with the 1-based sample number and a timestamp in
					// microseconds; for example, the fourth sample at 1000 Hz is stamped 3000.
					writerData.Write(String.Format(
						CultureInfo.InvariantCulture, 
						"{0,10},{1,10}",
						i + 1,
						(uint)(1000000.0 / oscillogram.Frequency * i)
						));
					{
						for (int j = 0; j < oscillogram.AnalogCount; j++)
						{
							// Analog value j is the j-th Int16 word of the record.
							var value = BitConverter.ToInt16(oscillogram.slices, i * step + 2 * j);
							writerData.Write(String.Format(
								CultureInfo.InvariantCulture, 
								",{0,10}", 
								value
								));
						}
					}
					if (oscillogram.DigitalCount != 0)
					{
						for (int j = 0; j < oscillogram.DigitalCount; j++)
						{
							var inWordBit = j % 16;
							// Discrete channel j is bit j%16 of word j/16 after the analog words;
							// for example, j=17 is bit 1 of the second discrete word.
							var digitalValue = (BitConverter.ToUInt16(oscillogram.slices, i * step + 2 * oscillogram.AnalogCount + 2 * (j / 16)) & (1 << inWordBit)) != 0 ? "1" : "0";
							writerData.Write(String.Format(
								CultureInfo.InvariantCulture, 
								",{0,2}",
								digitalValue
								));
						}
					}
					writerData.WriteLine();
				}
			}
		}
	}
}
