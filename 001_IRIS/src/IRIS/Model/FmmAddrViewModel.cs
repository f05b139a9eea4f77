/*
 * Describes one register mapping entry: which measurement, in what data type, at which address.
 * Two static tables drive everything. dataIdList lists the selectable measurements, and
 * dataTypeList lists the data types together with their register counts. The instance stores only
 * positions into these tables (dataIdx, dataTypeIdx) plus a base address and offset. The Id-based
 * properties translate between enum ids and those positions by linear search. Name, RegisterCount
 * and AddressString are computed on read, and each index or address setter notifies the derived
 * property that depends on it. The tables are static, so every instance shares them.
 */
using System.Collections.Generic;

namespace IRIS.Model
{
    public class FmmAddrViewModel : Notifier
    {
        /// <summary>
        /// Measurement ids in groups: 1..26, then 64..95, then 128..129, then 192..207 and
        /// 208..212. The gaps are in the values themselves, so code must map ids to positions by
        /// search, never by arithmetic. Value 0 has no entry in dataIdList.
        /// </summary>
        private enum FmmDataIdEnum
        {
            FMM_DATA_MEAS_Empty = 0,
            FMM_DATA_MEAS_Ia = 1,
            FMM_DATA_MEAS_Ib = 2,
            FMM_DATA_MEAS_Ib_r = 3,
            FMM_DATA_MEAS_Ic = 4,
            FMM_DATA_MEAS_Ua = 5,
            FMM_DATA_MEAS_Ub = 6,
            FMM_DATA_MEAS_Uc = 7,
            FMM_DATA_MEAS_Uab = 8,
            FMM_DATA_MEAS_Ubc = 9,
            FMM_DATA_MEAS_Uca = 10,
            FMM_DATA_MEAS_3u0 = 11,
            FMM_DATA_MEAS_Pa = 12,
            FMM_DATA_MEAS_Qa = 13,
            FMM_DATA_MEAS_Sa = 14,
            FMM_DATA_MEAS_Pb = 15,
            FMM_DATA_MEAS_Qb = 16,
            FMM_DATA_MEAS_Sb = 17,
            FMM_DATA_MEAS_Pc = 18,
            FMM_DATA_MEAS_Qc = 19,
            FMM_DATA_MEAS_Sc = 20,
            FMM_DATA_MEAS_P = 21,
            FMM_DATA_MEAS_Q = 22,
            FMM_DATA_MEAS_S = 23,
            FMM_DATA_MEAS_I2 = 24,
            FMM_DATA_MEAS_U2 = 25,
            FMM_DATA_MEAS_3I0 = 26,

            FMM_DATA_MEAS_Ia1 = 64,
            FMM_DATA_MEAS_Ib1 = 65,
            FMM_DATA_MEAS_Ib_r1 = 66,
            FMM_DATA_MEAS_Ic1 = 67,
            FMM_DATA_MEAS_Ua1 = 68,
            FMM_DATA_MEAS_Ub1 = 69,
            FMM_DATA_MEAS_Uc1 = 70,
            FMM_DATA_MEAS_Uab1 = 71,
            FMM_DATA_MEAS_Ubc1 = 72,
            FMM_DATA_MEAS_Uca1 = 73,
            FMM_DATA_MEAS_3u01 = 74,
            FMM_DATA_MEAS_Pa1 = 75,
            FMM_DATA_MEAS_Qa1 = 76,
            FMM_DATA_MEAS_Sa1 = 77,
            FMM_DATA_MEAS_Pb1 = 78,
            FMM_DATA_MEAS_Qb1 = 79,
            FMM_DATA_MEAS_Sb1 = 80,
            FMM_DATA_MEAS_Pc1 = 81,
            FMM_DATA_MEAS_Qc1 = 82,
            FMM_DATA_MEAS_Sc1 = 83,
            FMM_DATA_MEAS_P1 = 84,
            FMM_DATA_MEAS_Q1 = 85,
            FMM_DATA_MEAS_S1 = 86,
            FMM_DATA_MEAS_I21 = 87,
            FMM_DATA_MEAS_U21 = 88,
            FMM_DATA_MEAS_3I01 = 89,
            FMM_DATA_MEAS_Pp1 = 90,
            FMM_DATA_MEAS_Pg1 = 91,
            FMM_DATA_MEAS_Qp1 = 92,
            FMM_DATA_MEAS_Qg1 = 93,
            FMM_DATA_MEAS_Sp1 = 94,
            FMM_DATA_MEAS_Sg1 = 95,

            FMM_DATA_MEAS_F = 128,
            FMM_DATA_MEAS_CosFi = 129,

            FMM_DATA_MEAS_DI_PACKED = 192,
            FMM_DATA_MEAS_DI = 193,
            FMM_DATA_MEAS_DI1 = 194,
            FMM_DATA_MEAS_DI2 = 195,
            FMM_DATA_MEAS_DI3 = 196,
            FMM_DATA_MEAS_DI4 = 197,
            FMM_DATA_MEAS_DI5 = 198,
            FMM_DATA_MEAS_DI6 = 199,
            FMM_DATA_MEAS_DI7 = 200,
            FMM_DATA_MEAS_DI8 = 201,
            FMM_DATA_MEAS_DI9 = 202,
            FMM_DATA_MEAS_DI10 = 203,
            FMM_DATA_MEAS_DI11 = 204,
            FMM_DATA_MEAS_DI12 = 205,
            FMM_DATA_MEAS_DI13 = 206,
            FMM_DATA_MEAS_DI14 = 207,

            FMM_DATA_MEAS_DO_PACKED = 208,
            FMM_DATA_MEAS_DO = 209,
            FMM_DATA_MEAS_DO1 = 210,
            FMM_DATA_MEAS_DO2 = 211,
            FMM_DATA_MEAS_DO3 = 212
        }
        /// <summary>
        /// Type codes stored as ints: both in the ival of dataIdList entries and in the Id of
        /// dataTypeList entries. UNKNOWN, BOOL and BYTE have no entry in dataTypeList.
        /// </summary>
        public enum FmmTypeEnum
        {
            FMM_TYPE_UNKNOWN,
            FMM_TYPE_BOOL,
            FMM_TYPE_BYTE,
            FMM_TYPE_INT16,
            FMM_TYPE_UINT16,
            FMM_TYPE_INT32,
            FMM_TYPE_UINT32,
            FMM_TYPE_FLOAT
        }

        /// <summary>
        /// Upper limit for a base address, applied by FmmViewModel.BaseAddr. Nothing in this class
        /// checks it.
        /// </summary>
        public const int FMM_MAX_BASE_OFFSET = 45000;

        /// <summary>
        /// Selection flag for the entry; it has no effect on the address or data fields.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Instance properties that return the shared static tables, so views can bind to them per
        /// item. Editing a returned list affects every instance.
        /// </summary>
        public List<IdNameModel> DataIdList
        {
            get { return dataIdList; }
        }

        public List<IdNameModel> DataTypeList
        {
            get { return dataTypeList; }
        }

        /// <summary>
        /// In each entry, Id is an FmmDataIdEnum value, Name is the display text and ival is a
        /// FmmTypeEnum code. Every analog entry carries FLOAT, and every DI/DO entry carries
        /// UINT16. Entry order defines the positions stored in dataIdx: the 26 lowercase entries
        /// take positions 0..25, the 64.. group 26..57, F 58, CosFi 59, then the DI and DO entries
        /// 60..80.
        /// </summary>
        private static List<IdNameModel> dataIdList = new List<IdNameModel>
        {
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ia, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "ia"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ib, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "ib"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ib_r, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "ib_r"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ic, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "ic"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ua, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "ua"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ub, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "ub"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Uc, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "uc"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Uab, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "uab"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ubc, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "ubc"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Uca, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "uca"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_3u0, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "3u0"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Pa, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "pa"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Qa, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "qa"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Sa, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "sa"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Pb, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "pb"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Qb, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "qb"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Sb, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "sb"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Pc, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "pc"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Qc, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "qc"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Sc, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "sc"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_P, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "p"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Q, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "q"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_S, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "s"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_I2, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "i2"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_U2, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "u2"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_3I0, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "3i0"},

            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ia1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Ia"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ib1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Ib"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ib_r1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Ib_r"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ic1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Ic"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ua1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Ua"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ub1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Ub"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Uc1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Uc"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Uab1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Uab"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Ubc1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Ubc"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Uca1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Uca"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_3u01, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "3U0"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Pa1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Pa"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Qa1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Qa"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Sa1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Sa"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Pb1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Pb"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Qb1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Qb"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Sb1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Sb"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Pc1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Pc"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Qc1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Qc"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Sc1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Sc"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_P1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "P"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Q1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Q"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_S1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "S"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_I21, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "I2"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_U21, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "U2"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_3I01, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "3I0"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Pp1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Pp"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Pg1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Pg"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Qp1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Qp"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Qg1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Qg"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Sp1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Sp"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_Sg1, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "Sg"},

            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_F, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "F"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_CosFi, ival = (int)FmmTypeEnum.FMM_TYPE_FLOAT, Name = "CosFi"},

            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI_PACKED, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI все"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI встроенный"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI1, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI1"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI2, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI2"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI3, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI3"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI4, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI4"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI5, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI5"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI6, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI6"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI7, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI7"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI8, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI8"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI9, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI9"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI10, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI10"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI11, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI11"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI12, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI12"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI13, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI13"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DI14, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DI14"},

            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DO_PACKED, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DO все"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DO, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DO встроенный"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DO1, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DO1"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DO2, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DO2"},
            new IdNameModel {Id = (int) FmmDataIdEnum.FMM_DATA_MEAS_DO3, ival = (int)FmmTypeEnum.FMM_TYPE_UINT16, Name = "DO3"}
        };

        /// <summary>
        /// Here ival means the number of 16-bit registers the type uses, not a type code as in
        /// dataIdList. The order here is not the enum order, so a position differs from its Id:
        /// FLOAT has Id 7 but sits at position 4.
        /// </summary>
        private static List<IdNameModel> dataTypeList = new List<IdNameModel>
        {
            new IdNameModel
            {
                // Position 0 is the default data type, both for a new instance and when DataTypeId
                // is given an id that is not in this table.
                Id = (int) FmmTypeEnum.FMM_TYPE_UINT16,
                Name = "16 Bit Unsigned",
                ival = 1
            },
            new IdNameModel
            {
                Id = (int) FmmTypeEnum.FMM_TYPE_INT16,
                Name = "16 Bit Signed",
                ival = 1
            },
            new IdNameModel
            {
                Id = (int) FmmTypeEnum.FMM_TYPE_UINT32,
                Name = "32 Bit Unsigned",
                ival = 2
            },
            new IdNameModel
            {
                Id = (int) FmmTypeEnum.FMM_TYPE_INT32,
                Name = "32 Bit Signed",
                ival = 2
            },
            new IdNameModel
            {
                Id = (int) FmmTypeEnum.FMM_TYPE_FLOAT,
                Name = "32 Bit Float",
                ival = 2
            }
        };

        /// <summary>
        /// Positions into dataIdList and dataTypeList, both starting at 0. Out-of-range values make
        /// DataId, Name, DataTypeId and RegisterCount throw on read.
        /// </summary>
        private int dataIdx;
        private int dataTypeIdx;
        /// <summary>
        /// Both addresses start at 0 and are combined only for display in AddressString.
        /// </summary>
        private ushort baseAddr;
        private ushort addrOffset;
        /// <summary>
        /// A new entry starts at the first measurement, the first data type and address 0.
        /// </summary>
        public FmmAddrViewModel()
        {
        }

        /// <summary>
        /// Notifies only on an actual change.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    NotifyPropertyChangedNew("IsSelected");
                }
            }
        }

        /// <summary>
        /// Setting a different position also notifies Name, which is read from dataIdList at this
        /// position. There is no range check, so out-of-range values are stored as given.
        /// </summary>
        public int DataIdx
        {
            get { return dataIdx; }
            set
            {
                if (dataIdx != value)
                {
                    dataIdx = value;
                    NotifyPropertyChangedNew("DataIdx");
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Reads the enum id of the entry at dataIdx, cast to ushort. All ids in the table fit.
        /// </summary>
        public ushort DataId
        {   
            get
            {
                return (ushort)DataIdList[dataIdx].Id;
            }
            set
            {
                // Position 0 is the fallback. An id that is absent from dataIdList, such as 0 or a
                // value inside one of the gaps, selects the first entry.
                int idx = 0;
                // Takes the first match in a linear search. For example, assigning 128 finds F at
                // position 58.
                for (int i=0; i<dataIdList.Count; i++)
                {
                    if (dataIdList[i].Id == value)
                    {
                        idx = i;
                        break;
                    }
                }
                // Goes through DataIdx, so Name is notified only when the position actually
                // changes.
                DataIdx = idx;
            }
        }

        /// <summary>
        /// Display text of the selected measurement. Its change notification comes from the DataIdx
        /// setter.
        /// </summary>
        public string Name
        {
            get
            {
                return dataIdList[dataIdx].Name;
            }
        }

        /// <summary>
        /// Changing the position also notifies RegisterCount, because that count is read from the
        /// same table row.
        /// </summary>
        public int DataTypeIdx
        {
            get { return dataTypeIdx; }
            set
            {
                if (dataTypeIdx != value)
                {
                    dataTypeIdx = value;
                    NotifyPropertyChangedNew("DataTypeIdx");
                    NotifyPropertyChanged("RegisterCount");
                }
            }
        }

        /// <summary>
        /// Getter returns the FmmTypeEnum code of the selected row. Setter maps a type code back to
        /// its position in dataTypeList.
        /// </summary>
        public ushort DataTypeId
        {
            get
            {
                return (ushort)dataTypeList[dataTypeIdx].Id;
            }
            set
            {
                // An unknown type code, including UNKNOWN, BOOL or BYTE, falls back to position 0.
                int idx = 0;
                for (int i = 0; i < dataTypeList.Count; i++)
                {
                    if (dataTypeList[i].Id == value)
                    {
                        idx = i;
                        break;
                    }
                }
                // Example: assigning 7 (FLOAT) finds position 4, so DataTypeIdx becomes 4 and
                // RegisterCount becomes 2.
                DataTypeIdx = idx;
            }
        }

        /// <summary>
        /// Takes its count from the row at dataTypeIdx: 1 for the 16-bit types and 2 for the 32-bit
        /// and float types.
        /// </summary>
        public ushort RegisterCount
        {
            get
            {
                return (ushort) DataTypeList[dataTypeIdx].ival;
            }
        }

        /// <summary>
        /// Stores the value without any range check. AddressString depends on it, so it is notified
        /// as well.
        /// </summary>
        public ushort BaseAddr
        {
            get { return baseAddr; }
            set
            {
                if (baseAddr != value)
                {
                    baseAddr = value;
                    NotifyPropertyChangedNew("BaseAddr");
                    NotifyPropertyChanged("AddressString");
                }
            }
        }

        /// <summary>
        /// Added to BaseAddr to give the final register address, so AddressString is notified on
        /// change.
        /// </summary>
        public ushort AddrOffset
        {
            get { return addrOffset; }
            set
            {
                if (addrOffset != value)
                {
                    addrOffset = value;
                    NotifyPropertyChangedNew("AddrOffset");
                    NotifyPropertyChanged("AddressString");
                }
            }
        }

        /// <summary>
        /// Computed on each read from baseAddr and addrOffset. Its notifications come from those
        /// two setters.
        /// </summary>
        public string AddressString
        {
            get
            {
                // The ushort sum is computed as int, so it never wraps. For example, 40000 + 1
                // gives "40001 (0x9C41)". "X4" pads to at least four hex digits, so a sum above
                // 0xFFFF shows five.
                return (baseAddr + addrOffset) + " (0x" + (baseAddr + addrOffset).ToString("X4") + ")";
            }
        }
    }
}
