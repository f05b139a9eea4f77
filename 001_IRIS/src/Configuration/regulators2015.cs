using System;
using System.Xml.Serialization;

namespace Configuration
{
	public class TeleInput
	{
		public const uint FL_CFG_MAX_RMC_IN_GROUP = 80;        // Количество ТУ, которое устройство поддерживает
		public const uint TELEIN_SINGLE_CMD_IN_GROUP = 80;
		public const uint TELEIN_DOUBLE_CMD_IN_GROUP = 40;
		public const uint TELEIN_MAX_SIGNAL_IN_GROUP = 1024;

		public enum InTypes
		{
			SINGLE_CMD = 0,
			DOUBLE_CMD = 1
		}

		/// <summary>
		/// группы телеуправляющих сигналов
		/// </summary>
		public enum InGroups
		{
			MBRTU = 0,      // Modbus RTU
			MBTCP,          // Modbus TCP
			IEC101SINGLE,   // IEC 101 или 104 одиночная команда
			IEC101DOUBLE,   // IEC 101 или 104 двойная команда
			IEC104SINGLE,   // IEC 104 одиночная команда
			IEC104DOUBLE,   // IEC 104 двойная команда
		}

		public class TeleInputGroupInfo
		{
			public UInt32 BaseAddr;     // Базовый адрес Modbus-а для данной группы
			public InGroups Group;       // Тип телеуправляющих сигналов
			public string Name;          // Тип регулятора
			public InTypes Type;         // Тип команд (обычный или двойной)
			public UInt32 SignalOffset;   // На сколько надо сдвинуть сигнал, чтобы он был одновременно и IEC104 и Modbus

			/// <summary>
			/// The enum value doubles as the index into GroupInfo, so the array order must follow
			/// InGroups.
			/// </summary>
			public int GroupIdx { get { return (int)Group; } }

			// получить имя сигнала для ТУ с заданным индексом в группе
			public string GetSignalDefaultName(uint signalIdx)
			{
				return "ТУ " + (signalIdx + 1).ToString();
			}

			public string GetSignalDefaultNameFl(uint signalIdx)
			{
				if (Type == InTypes.SINGLE_CMD)
				{
					return "ТУ " + (signalIdx + 1).ToString();
				}
				else
				{
					// A double command uses two signal slots, with even slots as OFF and odd slots
					// as ON. For example, signalIdx 5 gives "ТУ 3 ON".
					return "ТУ " + (signalIdx / 2 + 1).ToString() + (((signalIdx % 2) == 0) ? " OFF" : " ON");
				}
			}

			// получить количество доступных сигналов ТУ для данной группы
			public UInt32 GetSignalCount()     // сколько сигналов в группе
			{

				// A single-command group has 80 signals and a double-command group has 40.
				return (Type == InTypes.SINGLE_CMD) ? TeleInput.TELEIN_SINGLE_CMD_IN_GROUP : TELEIN_DOUBLE_CMD_IN_GROUP;
			}
		}

		/// <summary>
		/// Коллекция характеристик групп ТУ регуляторов
		/// </summary>
		public static TeleInputGroupInfo[] GroupInfo
		{
			get { return groupInfo; }
		}

		/// <summary>
		/// Entries follow the InGroups order so that GroupInfo[GroupIdx] describes that group.
		/// ModbusRTU and ModbusTCP share base address 0x0980, and so do the IEC101 and IEC104
		/// pairs, so they are told apart only by SignalOffset. The offsets step by 1024, which
		/// equals TELEIN_MAX_SIGNAL_IN_GROUP, so the signal ranges of different groups never
		/// overlap.
		/// </summary>
		private static TeleInputGroupInfo[] groupInfo = new TeleInputGroupInfo[]
		{
			new TeleInputGroupInfo
			{
				BaseAddr = 0x0980,
				Group = InGroups.MBRTU,
				Name = "ТУ: ModbusRTU",
				Type = InTypes.DOUBLE_CMD,
				SignalOffset = 0,
			},
			
			new TeleInputGroupInfo
			{
				BaseAddr = 0x0980,
				Group = InGroups.MBTCP,
				Name = "ТУ: ModbusTCP",
				Type = InTypes.DOUBLE_CMD,
				SignalOffset = 1024,
			},

			new TeleInputGroupInfo
			{
				BaseAddr = 0x0480,
				Group = InGroups.IEC101SINGLE,
				Name = "ТУ: IEC101",
				Type = InTypes.SINGLE_CMD,
				SignalOffset = 2048,
			},

			new TeleInputGroupInfo
			{
				BaseAddr = 0x0500,
				Group = InGroups.IEC101DOUBLE,
				Name = "ТУ: IEC101 (двухпозиционные)",
				Type = InTypes.DOUBLE_CMD,
				SignalOffset = 3072,
			},

			new TeleInputGroupInfo
			{
				BaseAddr = 0x0480,
				Group = InGroups.IEC104SINGLE,
				Name = "ТУ: IEC104",
				Type = InTypes.SINGLE_CMD,
				SignalOffset = 4096,
			},

			new TeleInputGroupInfo
			{
				BaseAddr = 0x0500,
				Group = InGroups.IEC104DOUBLE,
				Name = "ТУ: IEC104 (двухпозиционные)",
				Type = InTypes.DOUBLE_CMD,
				SignalOffset = 5120,
			}
		};
	}

	public class TeleOutput
	{
		public const uint FL_CFG_MAX_TDOUT_IN_GROUP = 128;         // Количество выходных дискретных сигналов, которые устройство поддерживает
		public const uint FL_CFG_MAX_TAOUT_IN_GROUP = 64;         // Количество выходных аналоговых сигналов, которые устройство поддерживает

		public enum OutTypes
		{
			DISCRETE = 0,
			ANALOG = 1
		}

		/// <summary>
		/// группы телесигналов
		/// </summary>
		public enum OutGroups
		{
			MB_BINARY = 0,      // Modbus дискретные сигналы
			MB_ANALOG,          // Modbus аналоговые сигналы
			IEC101_BINARY,  // IEC 101 или 104 одиночная команда
			IEC101_ANALOG,  // IEC 101 или 104 аналоговый сигнал
		}


		public class TeleOutputGroupInfo
		{
			public UInt32 BaseAddr;     // Базовый адрес Modbus-а для данной группы
			public OutGroups Group;       // Тип телеуправляющих сигналов
			public string Name;          // Тип регулятора
			public OutTypes Type;         // Тип сигналов (дискретный или аналоговый)

			/// <summary>
			/// The enum value doubles as the index into GroupInfo, so the array order must follow
			/// OutGroups.
			/// </summary>
			public int GroupIdx { get { return (int)Group; } }
			
			// получить количество доступных сигналов ТУ для данной группы
			public UInt32 GetSignalCount()     // сколько сигналов в группе
			{
				// A discrete group has 128 signals and an analog group has 64.
				return (Type == OutTypes.DISCRETE) ? TeleOutput.FL_CFG_MAX_TDOUT_IN_GROUP : TeleOutput.FL_CFG_MAX_TAOUT_IN_GROUP;
			}
		}

		/// <summary>
		/// Коллекция характеристик групп ТУ регуляторов
		/// </summary>
		public static TeleOutputGroupInfo[] GroupInfo
		{
			get { return groupInfo; }
		}

		#region новые структуры

  	    /// <summary>
  	    /// Entries follow the OutGroups order so that GroupInfo[GroupIdx] describes that group.
  	    /// Each Modbus group serves both RTU and TCP, and each IEC group serves both 101 and 104.
  	    /// </summary>
  	    private static TeleOutputGroupInfo[] groupInfo = new TeleOutputGroupInfo[]
		{
            new TeleOutputGroupInfo
            {
                BaseAddr = 0x4700,
				Group = OutGroups.MB_BINARY,
                Name = "ТC: ModbusRTU/TCP",
                Type = OutTypes.DISCRETE
            },
			
 			new TeleOutputGroupInfo
            {
                BaseAddr = 0x4800,
				Group = OutGroups.MB_ANALOG,
                Name = "ТИ: ModbusRTU/TCP",
                Type = OutTypes.ANALOG
            },

			new TeleOutputGroupInfo
            {// в телесигналах группы IEC101_BINARY  и IEC104_BINARY) 
				// адреса телесигналов одинаковы, то есть номер телесигнала = адрес телесигнала,
				// кроме значения 0, которое общее
				// поэтому для характеристик телесигналов IEC104_BINARY установлены те же значения
				// как и для IEC101_BINARY, так группы IEC104_BINARY не существует
                BaseAddr = 0x0580,   
				Group = OutGroups.IEC101_BINARY,
                Name = "ТС: IEC101/104",
                Type = OutTypes.DISCRETE
            },
			
			new TeleOutputGroupInfo
            {
                BaseAddr = 0x0600,
				Group = OutGroups.IEC101_ANALOG,
                Name = "ТИ: IEC101/104",
                Type = OutTypes.ANALOG
            }
		};
        #endregion

    }

}
