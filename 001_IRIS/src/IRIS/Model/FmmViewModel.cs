/*
 * Holds the settings for one register map: an enabled flag, a base address capped at
 * FmmAddrViewModel.FMM_MAX_BASE_OFFSET, a byte order, scale coefficients and a list of
 * FmmAddrViewModel entries. The base address can be set as a number or as text. The text path goes
 * through the same capped setter. The byte order is stored as a position in a static table and
 * translated from and to its id by search.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IRIS.Model
{
    public class FmmViewModel : Notifier
    {
        /// <summary>
        /// Ids 0..3, matching their positions in byteOrderList.
        /// </summary>
        private enum FmmByteOrderEnum
        {
            FMM_BO_ABCD = 0,
            FMM_BO_DCBA = 1,
            FMM_BO_BADC = 2,
            FMM_BO_CDAB = 3
        }

        public FmmViewModel()
        {
        }

        /// <summary>
        /// Static, so all instances share one table. Entry order sets the positions stored in
        /// byteOrderIdx.
        /// </summary>
        private static List<IdNameModel> byteOrderList = new List<IdNameModel>
        {
            new IdNameModel
            {
                Id = (int) FmmByteOrderEnum.FMM_BO_ABCD,
                Name = "Big-endian (ABCD)"
            },
            new IdNameModel
            {
                Id = (int) FmmByteOrderEnum.FMM_BO_DCBA,
                Name = "Little-endian (DCBA)"
            },
            new IdNameModel
            {
                Id = (int) FmmByteOrderEnum.FMM_BO_BADC,
                Name = "Big-endian byte swap (BADC)"
            },
            new IdNameModel
            {
                Id = (int) FmmByteOrderEnum.FMM_BO_CDAB,
                Name = "Little-endian byte swap (CDAB)"
            }
        };

        /// <summary>
        /// A public static collection, so every user of the field shares one object. In each entry,
        /// fval is the scale factor paired with the Name, for example 1/1000 for "I" and 1/10 for
        /// "PQSW". The values are computed as double and stored as float.
        /// </summary>
        public static ObservableCollection<IdNameModel> DefaultCoeffList = new ObservableCollection<IdNameModel>
        {
            new IdNameModel
            {
                Name = "I",
                fval = (float) (1.0/1000.0)
            },
            new IdNameModel
            {
                Name = "U",
                fval = (float) (1.0/100.0)
            },
            new IdNameModel
            {
                Name = "PQSW",
                fval = (float) (1.0/10.0)
            },
            new IdNameModel
            {
                Name = "F",
                fval = (float) (1.0/1000.0)
            },
            new IdNameModel
            {
                Name = "CosFi",
                fval = (float) (1.0/1000.0)
            }
        };

        /// <summary>
        /// All three start at their defaults: disabled, base address 0 and the first byte order.
        /// </summary>
        private bool isEnabled;
        private ushort baseAddr;
        private int byteOrderIdx;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    NotifyPropertyChangedNew("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Accepts a new value only if it differs and is at most 45000. Anything larger is dropped
        /// silently and raises no event.
        /// </summary>
        public ushort BaseAddr
        {
            get { return baseAddr; }
            set
            {
                // BaseAddrStr is derived from baseAddr, so it is notified too.
                if (baseAddr != value && value <= FmmAddrViewModel.FMM_MAX_BASE_OFFSET)
                {
                    baseAddr = value;
                    NotifyPropertyChangedNew("BaseAddr");
                    NotifyPropertyChanged("BaseAddrStr");
                }
            }
        }

        /// <summary>
        /// Text view of the base address for input fields.
        /// </summary>
        public string BaseAddrStr
        {
            get
            {
                return baseAddr.ToString();
            }
            set
            {   
                ushort i;
                // Text that is not a whole number from 0 to 65535 is ignored. Text that parses
                // still has to pass the 45000 cap: "50000" parses but leaves the address
                // unchanged.
                if (ushort.TryParse(value, out i))
                {
                    BaseAddr = i;
                }
            }
        }

        public List<IdNameModel> ByteOrderList
        {
            get { return byteOrderList; }
        }

        /// <summary>
        /// No range check. A position outside 0..3 makes ByteOrderId throw on read.
        /// </summary>
        public int ByteOrderIdx
        {
            get { return byteOrderIdx; }
            set
            {
                if (byteOrderIdx != value)
                {
                    byteOrderIdx = value;
                    NotifyPropertyChangedNew("ByteOrderIdx");
                }
            }
        }

        /// <summary>
        /// Getter returns the id of the selected row. Setter searches for the row with that id.
        /// </summary>
        public int ByteOrderId
        {
            get
            {
                return byteOrderList[byteOrderIdx].Id;
            }
            set
            {
                // An unknown id falls back to position 0, which is ABCD. Because ids equal
                // positions, any id from 0 to 3 selects the same position.
                int idx = 0;
                for (int i=0; i<byteOrderList.Count; i++)
                {
                    if (byteOrderList[i].Id == value)
                    {
                        idx = i;
                        break;
                    }
                }
                ByteOrderIdx = idx;
            }
        }

        /// <summary>
        /// Starts empty and is not filled from DefaultCoeffList here.
        /// </summary>
        private ObservableCollection<IdNameModel> coeffList = new ObservableCollection<IdNameModel>();

        public ObservableCollection<IdNameModel> CoeffList
        {
            get { return coeffList; }
            set
            {
                // Notifies only when a different collection object is assigned. Changes inside the
                // collection are reported by the ObservableCollection itself.
                if (coeffList != value)
                {
                    coeffList = value;
                    NotifyPropertyChangedNew("CoeffList");
                }
            }
        }

        /// <summary>
        /// Starts empty. The same reference check as CoeffList controls notification when the list
        /// is replaced.
        /// </summary>
        private ObservableCollection<FmmAddrViewModel> addrList = new ObservableCollection<FmmAddrViewModel>();

        public ObservableCollection<FmmAddrViewModel> AddrList
        {
            get { return addrList; }
            set
            {
                if (addrList != value)
                {
                    addrList = value;
                    NotifyPropertyChangedNew("AddrList");
                }
            }
        }
    }
}
