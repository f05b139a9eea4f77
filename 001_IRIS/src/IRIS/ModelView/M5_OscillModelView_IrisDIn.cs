/*
 * Manages the oscillogram page of an Iris DIN device: the list of trigger signs with their
 * thresholds and live values, and the list of oscillograms stored on the device. ReinitSettings
 * builds the sign collections from the device's setting descriptors and runs once from the
 * constructor. Update is the polling step. It reads the Modbus memory map, writes each sign's
 * current value, trigger state and blocking, then rebuilds the oscillogram list while keeping the
 * user's selection. OscillsInfo is shared with the WPF view through _collectionOfObjectsSync.
 * SetParent must be called before Update, because Update ends by looking up downloaded files in
 * the parent's registration folder.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading;
using IRIS.Model;
using IRIS.Utilites;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace IRIS.ModelView
{
    /// <summary>
    /// Holds two pairs of sign collections: every sign, plus the subset the user has checked.
    /// Update writes live values and trigger bits into the full collections. UpdateSettings copies
    /// checkbox state into the viewed subsets. The oscillogram list is replaced as a whole by
    /// Update rather than edited item by item.
    /// </summary>
    public class M5_OscillModelView_IrisDin : Notifier
    {
        /// <summary>
        /// Guards OscillsInfo; the same object is registered with WPF collection synchronization in
        /// the constructor and for each list Update swaps in, so background additions and the
        /// view's reads are serialized on it.
        /// </summary>
        readonly object _collectionOfObjectsSync = new object();
        /// <summary>
        /// Built from setting 21 in the constructor. Every sign that ReinitSettings adds stores
        /// this same object in pPoFlagsDo, which is why the constructor creates it before calling
        /// ReinitSettings.
        /// </summary>
        private ModelSetting PoFlagsOsc_;
        /// <summary>
        /// Built from setting 311 in the constructor, using the min, max, step and divider of the
        /// IrisDinUst descriptor, like the other setting fields here.
        /// </summary>
        private ModelSetting OscLength_;
        private ModelSetting oscD_;
        private ModelSetting listChannels_;
        /// <summary>
        /// Backing value for PuskOscill. Update refreshes it from GetProcessPuskOscill on every
        /// poll, before any of the checks that can make Update return false.
        /// </summary>
        private bool puskOscill_;
        /// <summary>
        /// Last oscillogram count accepted by Update. Update compares it with the freshly read
        /// count so it can skip the list rebuild when both are zero.
        /// </summary>
        private ushort countOscil_;
        /// <summary>
        /// Replaced as a whole by Update, not edited in place. Any instance assigned here must
        /// first be registered with EnableCollectionSynchronization on _collectionOfObjectsSync, as
        /// the constructor and Update both do.
        /// </summary>
        private ObservableCollection<M5_Oscill> oscillsInfo_;
        /// <summary>
        /// Seconds. Update sets it from setting 313 divided by 1000.0, so a raw value of 2500 gives
        /// 2.5.
        /// </summary>
        private double durationOscills_;
        /// <summary>
        /// Owner view model set by SetParent. Update and checkedPass use null-conditional calls on
        /// it, but UpdateOscIsDownloadedFlag calls GetPathReg on it directly.
        /// </summary>
        private BaseIrisModelView parent;
        /// <summary>
        /// Each entry pairs a sign (po) with a copied flag (isChecked). This class never adds
        /// entries; UpdateSettings only refreshes isChecked on the entries already present.
        /// </summary>
        public List<PoDoCheckedModel> poOscCheckedList = new List<PoDoCheckedModel>();
        public List<PoDoCheckedModel> poOscPrimaryCheckedList = new List<PoDoCheckedModel>();


        #region
        /// <summary>
        /// Signs whose live value Update takes from the secondary analog array. ReinitSettings sets
        /// the sort to NumSIgnForView ascending, then clears and refills the collection.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoOsc_ = new SortableObservableCollection<M4_PoSign>
        {
        };
        /// <summary>
        /// Replacing the collection raises the change notification but does not repopulate it;
        /// ReinitSettings always works on the collection that is current at the time it runs.
        /// </summary>
        public SortableObservableCollection<M4_PoSign> PoOsc
        {
            get => PoOsc_;
            set
            {
                PoOsc_ = value;
                NotifyPropertyChangedNew(nameof(PoOsc));
            }
        }
        /// <summary>
        /// The checked subset of PoOsc. It holds the same M4_PoSign instances, in the order
        /// UpdateSettings added them, with no duplicates.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoOscViewed_ = new SortableObservableCollection<M4_PoSign>
        {
        };
        #endregion

        public SortableObservableCollection<M4_PoSign> PoOscViewed
        {
            get => PoOscViewed_;
            set
            {
                PoOscViewed_ = value;
                NotifyPropertyChangedNew(nameof(PoOscViewed));
            }
        }

        #region
        /// <summary>
        /// Signs filled only when Global.IsNewVer105 is true, with NumBitPo 9 to 14. Update takes
        /// their values from the primary analog array.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoOscPrimary_ = new SortableObservableCollection<M4_PoSign>
        {
        };
        public SortableObservableCollection<M4_PoSign> PoOscPrimary
        {
            get => PoOscPrimary_;
            set
            {
                PoOscPrimary_ = value;
                NotifyPropertyChangedNew(nameof(PoOscPrimary));
            }
        }

        /// <summary>
        /// The checked subset of PoOscPrimary, maintained by UpdateSettings the same way
        /// PoOscViewed is.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoOscPrimaryViewed_ = new SortableObservableCollection<M4_PoSign>
        {
        };
        #endregion

        public SortableObservableCollection<M4_PoSign> PoOscPrimaryViewed
        {
            get => PoOscPrimaryViewed_;
            set
            {
                PoOscPrimaryViewed_ = value;
                NotifyPropertyChangedNew(nameof(PoOscPrimaryViewed));
            }
        }
        /// <summary>
        /// Assigning a new object here does not change the pPoFlagsDo references that existing
        /// signs already hold. They keep the object that was current when ReinitSettings ran.
        /// </summary>
        public ModelSetting PoFlagsOsc
        {
            get => PoFlagsOsc_;

            set
            {
                PoFlagsOsc_ = value;
                NotifyPropertyChanged("PoFlagsOsc");
            }
        }

        public ModelSetting OscLength
        {
            get => OscLength_;

            set
            {
                OscLength_ = value;
                NotifyPropertyChangedNew("OscLength");
            }
        }

        public ModelSetting OscD
        {
            get => oscD_;

            set
            {
                oscD_ = value;
                NotifyPropertyChangedNew("OscD");
            }
        }
        

        public ModelSetting ListChannels
        {
            get => listChannels_;

            set
            {
                listChannels_ = value;
                NotifyPropertyChangedNew("ListChannels");
            }
        }

        /// <summary>
        /// Mirrors the device's process start flag. Update writes it on every poll, even when a
        /// later read in that poll fails.
        /// </summary>
        public bool PuskOscill
        {
            get => puskOscill_;

            set
            {
                puskOscill_ = value;
                NotifyPropertyChangedNew("PuskOscill");
            }
        }

        /// <summary>
        /// Changes no state. It only raises PropertyChanged for the name "PoOscFilter", so that
        /// bindings on that name re-read their source after Update has written new values.
        /// </summary>
        void UpdatePoOsc()
        {
            NotifyPropertyChanged("PoOscFilter");
        }

        /// <summary>
        /// Device oscillogram count. Update writes it only after a non-null read, and only when the
        /// read count or the previous count is non-zero.
        /// </summary>
        public ushort CountOscil
        {
            get => countOscil_;

            set
            {
                countOscil_ = value;
                NotifyPropertyChangedNew("CountOscil");
            }
        }

        /// <summary>
        /// Update assigns this while holding _collectionOfObjectsSync, so the change notification
        /// is raised inside the lock. Readers that take the lock see either the old instance or the
        /// new one, never a half-built list.
        /// </summary>
        public ObservableCollection<M5_Oscill> OscillsInfo
        {
            get => oscillsInfo_;

            set
            {
                oscillsInfo_ = value;
                NotifyPropertyChangedNew("OscillsInfo");
            }
        }

        /// <summary>
        /// Appends one entry to the current OscillsInfo under the shared lock. Nothing checks for
        /// an existing entry with the same id, and the next Update that rebuilds the list replaces
        /// the whole collection, including this entry.
        /// </summary>
        public void addOscillInfo(uint idx, uint id, string name, float duration, DateTime creatTimeOsc, string reason,
            string reasonShort, string devName, string devSN)
        {
            var oscillInfo = new M5_Oscill(idx, id, name, duration, creatTimeOsc, reason, reasonShort, devName, devSN);
            lock (_collectionOfObjectsSync)
            {
                OscillsInfo.Add(oscillInfo);
            }
        }

        /// <summary>
        /// Sets download progress to 0 and clears the download-in-progress flag on every listed
        /// oscillogram. Update returns early while any entry has IsStartDonwloadOsc set, so
        /// clearing these flags lets the next Update rebuild the list again.
        /// </summary>
        public void ResetOscillInfoPercentDown()
        {
            foreach (M5_Oscill oscillInfo in OscillsInfo)
            {
                oscillInfo.PercentDownload = 0;
                oscillInfo.IsStartDonwloadOsc = false;
            }
        }

        /// <summary>
        /// Empties OscillsInfo while holding the shared lock. Clear runs on the first pass, which
        /// sets Count to zero and ends the loop; with an empty collection the body never runs.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < OscillsInfo.Count; i++)
            {
                lock (_collectionOfObjectsSync)
                {
                    OscillsInfo.Clear();
                }
            }
        }

        /// <summary>
        /// Brings the viewed subsets in line with each sign's checkbox: checked signs are added if
        /// absent, unchecked ones are removed. It then copies each checkbox state into the matching
        /// isChecked entry of both checked lists.
        /// </summary>
        public bool UpdateSettings()
        {
            // Dispatcher.Invoke is synchronous, so UpdateSettings returns only after the UI thread
            // has run this block. The viewed collections are bound to the view and are changed
            // only on that thread.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                for (int i = 0; i < PoOsc.Count; i++)
                {
                    if (PoOsc[i].IsCheckedCheckbox)
                    {
                        // The Contains check keeps a sign from being added twice when
                        // UpdateSettings runs repeatedly while its box stays checked. New signs go
                        // at the end, so the viewed order is the order of checking, not
                        // NumSIgnForView.
                        if (!PoOscViewed.Contains(PoOsc[i])) PoOscViewed.Add(PoOsc[i]);
                    }
                    else
                    {
                        // Remove on a sign that is not in the subset just returns false, so
                        // unchecked signs need no membership test.
                        PoOscViewed.Remove(PoOsc[i]);
                    }
                }

                for (int i = 0; i < PoOscPrimary.Count; i++)
                {
                    if (PoOscPrimary[i].IsCheckedCheckbox)
                    {
                        if (!PoOscPrimaryViewed.Contains(PoOscPrimary[i])) PoOscPrimaryViewed.Add(PoOscPrimary[i]);
                    }
                    else
                    {
                        PoOscPrimaryViewed.Remove(PoOscPrimary[i]);
                    }
                }

                // Both lists hold the sign itself in po, so the copied flag is whatever
                // IsCheckedCheckbox is at the moment UpdateSettings runs.
                for (int i = 0; i < poOscCheckedList.Count; i++)
                {
                    poOscCheckedList[i].isChecked = poOscCheckedList[i].po.IsCheckedCheckbox;
                }

                for (int i = 0; i < poOscPrimaryCheckedList.Count; i++)
                {
                    poOscPrimaryCheckedList[i].isChecked = poOscPrimaryCheckedList[i].po.IsCheckedCheckbox;
                }
            }));

            // Always returns true. No path inside this method reports failure.
            return true;
        }
        public double DurationOscill
        {
            get => durationOscills_;

            set
            {
                durationOscills_ = value;
                NotifyPropertyChangedNew("DurationOscill");
            }
        }

        string[] cosFiBlockReason = new[] { "123", "123" };

        /// <summary>
        /// Decides whether a sign is blocked and builds the tooltip text. Each failed minimum check
        /// adds one line, and the power check adds a final line. Any failed check sets IsBlocked
        /// and replaces BlockedTooltip with the collected text. The cosFiBlock argument is not
        /// read.
        /// </summary>
        private void SetCosFiBlockReason(int cosFiBlock,M4_PoSign poSign,float[] data1, int I2n, int U2n)
        {
            
            var isBlockedFlag = false;

            // Reads the values by the fixed indexes named here: iA at 17, iB at 18, iC at 20, the
            // line voltages at 24 to 26, and the two cos values at 35 and 37. data1 must therefore
            // have at least 38 elements.
            var iA = data1[17];
            var iB = data1[18];
            var iC = data1[20];
            var uAB = data1[24];
            var uBC = data1[25];
            var uCA = data1[26];

            // Absolute values are used, so a negative reading is compared by its size only, both
            // against the 0.0001 limit.
            var cosFi = Math.Abs(data1[35]);
            var cosF2 = Math.Abs(data1[37]);

            // I2n equal to 0 selects 5, and any other value selects 1. U2n equal to 0 selects 100,
            // and any other value selects 400.
            int multiplierCurrent = I2n ==0 ? 5 : 1;
            int multiplierVoltage = U2n == 0 ? 100 : 400;


            // Worked thresholds: with I2n = 0 the current minimum is 5 × 0.01 = 0.05, otherwise
            // 0.01. With U2n = 0 the voltage minimum is 100 × 0.05 = 5, otherwise 400 × 0.05 = 20.
            // So iA = 0.03 blocks when I2n is 0 but passes when I2n is 1.
            var minIA = multiplierCurrent * 0.01f;
            var minIC = multiplierCurrent * 0.01f;
            var minUAB = multiplierVoltage * 0.05f;
            var minUBC = multiplierVoltage * 0.05f;

            // Collects one line per failed check, so several failures appear together in one
            // tooltip. The iB value and the uCA value are read but are not checked.
            var blockedTable = "";

            if (iA < minIA)
            {
                blockedTable += "Малый ток фазы А \r\n";
                isBlockedFlag = true;
            }

            if (iC < minIC)
            {
                blockedTable += "Малый ток фазы С \r\n";
                isBlockedFlag = true;
            }

            if (uAB < minUAB)
            {
                blockedTable += "Малое напряжение AB \r\n";
                isBlockedFlag = true;
            }

            if (uBC < minUBC)
            {
                blockedTable += "Малое напряжение BC \r\n";
                isBlockedFlag = true;
            }

            // Blocks only when both absolute cos values are below 0.0001. Either one being larger
            // is enough to pass this check.
            if (cosFi < 0.0001f && cosF2 < 0.0001f)
            {
                blockedTable += "Малая мощность";

                isBlockedFlag = true;
            }


            // When no check fails, only IsBlocked is cleared. BlockedTooltip keeps the text from
            // the last blocked state.
            if (isBlockedFlag)
            {
                poSign.IsBlocked = true;
                poSign.BlockedTooltip = blockedTable;
            }
            else
            {
                poSign.IsBlocked = false;
            }


        }

        /// <summary>
        /// Polls the device once. It reads the process flag, settings 7 and 8, and the secondary,
        /// primary and trigger-bit arrays; if any array read returns null, it returns false. It
        /// then refreshes every sign, updates the duration, and reads the oscillogram count and
        /// list. It returns true without touching the list when the count and the stored count are
        /// both zero, or when any download is in progress. Otherwise it builds and swaps in a new
        /// list. I2n and U2n only reach SetCosFiBlockReason.
        /// </summary>
        public bool Update(int I2n, int U2n, List<string> DiNameList, string devName, string devSN)
        {

            // Uses a null-conditional call, so Update runs this far even before SetParent.
            parent?.NotifierRes();


            // Each memory-map read is followed by a 10 ms Thread.Sleep, so Update blocks its
            // calling thread for at least 40 ms before the array reads start.
            var puskOscill = Global.modbusClient.GetMemMap().GetProcessPuskOscill();
            Thread.Sleep(10);

            // Settings 7 and 8 are treated as flags: any value above zero is true. flag8 decides
            // whether index 18 joins the current maximum and whether sign 2 is visible. flag7
            // decides which voltage indexes are used.
            var flag7 = Global.modbusClient.GetMemMap().GetUst(7)>0;
            Thread.Sleep(10);
            var flag8 = Global.modbusClient.GetMemMap().GetUst(8)>0;
            Thread.Sleep(10);

            PuskOscill = puskOscill;
            Thread.Sleep(10);

            // A null secondary or primary array ends the poll with false. By this point PuskOscill
            // has already been written, but no sign has changed yet.
            float[] data1 = Global.modbusClient.GetMemMap().GetAOSSecondary();
            if (data1 == null)
                return false;

            float[] data1Primary = Global.modbusClient.GetMemMap().GetAOSPrimary();
            if (data1Primary == null)
                return false;

            bool[] data2 = Global.modbusClient.GetMemMap().GetPOOsc();
          
            // This cast throws InvalidCastException if the memory map is not MMIrisDin. The value
            // it returns is only passed on to SetCosFiBlockReason.
            var cosdiblock = ((MemoryMapDevice.MMIrisDin)Global.modbusClient.GetMemMap()).GetCosFiBlockReason();

            // This null test comes after the reads above, so a null trigger-bit array also ends
            // the poll with false before any sign is changed.
            if (data2 == null)
                return false;

            // Matches each sign by NumBitPo. Signs with no matching case, such as 8, 16, 17 and
            // 18, keep their previous CurValueSign and only get their trigger bit refreshed at the
            // end of the loop.
            for (int i = 0; i < PoOsc.Count(); i++)
            {

                switch (PoOsc[i].NumBitPo)
                {
                    case 0:
                        // Example: data1[17] = 1.2, data1[18] = 3.4 and data1[20] = 2.0 give 3.4
                        // when flag8 is true and 2.0 when it is false, because index 18 is then
                        // left out.
                        PoOsc[i].CurValueSign = flag8 ? Math.Max(Math.Max(data1[17], data1[18]), data1[20]) : Math.Max(data1[17], data1[20]);
                        break;


                    case 1:
                        PoOsc[i].CurValueSign = flag8 ? Math.Max(Math.Max(data1[17], data1[18]), data1[20]) : Math.Max(data1[17], data1[20]);
                        break;


                    case 2:
                        // Besides the value, this case hides the sign whenever flag8 is false and
                        // shows it otherwise, so its visibility follows setting 8 on every poll.
                        PoOsc[i].CurValueSign = data1[28];

                        if (!flag8)
                        {
                            PoOsc[i].IsVisible = false;
                        }
                        else
                        {
                            PoOsc[i].IsVisible = true;
                        }

                        break;


                    case 3:
                        // With flag7 the value is the largest of indexes 21 to 23; without it, the
                        // larger of 24 and 25.
                        PoOsc[i].CurValueSign = flag7 ? Math.Max(Math.Max(data1[21], data1[22]), data1[23]) : Math.Max(data1[24], data1[25]);

                        break;


                    case 4:
                        PoOsc[i].CurValueSign = flag7 ? Math.Max(Math.Max(data1[21], data1[22]), data1[23]) : Math.Max(data1[24], data1[25]);

                        break;


                    case 5:
                        PoOsc[i].CurValueSign = data1[27];

                        break;


                    case 6:
                        // Signs 6 and 7 exist only when ReinitSettings ran with Global.IsNewVer105
                        // set, so these cases are reached only then.
                        PoOsc[i].CurValueSign = data1[56];

                        break;


                    case 7:
                        PoOsc[i].CurValueSign = data1[57];

                        break;


                    case 9:
                        PoOsc[i].CurValueSign = data1[39];
                        break;


                    case 10:
                        PoOsc[i].CurValueSign = data1[39];
                        break;

                    case 11:
                        PoOsc[i].CurValueSign = data1[40];
                        break;
                    case 12:
                        PoOsc[i].CurValueSign = data1[40];
                        break;

                    case 13:
                        PoOsc[i].CurValueSign = data1[41];
                        break;
                    case 14:
                        PoOsc[i].CurValueSign = data1[41];
                        break;

                    case 15:
                        // Shows the absolute value of index 42, then recomputes blocking from the
                        // raw array and the I2n and U2n arguments.
                        PoOsc[i].CurValueSign = Math.Abs(data1[42]);
                        SetCosFiBlockReason(cosdiblock, PoOsc[i], data1, I2n, U2n);
                        break;

                    case 19:
                        // Signs 19 and 20 are blocked exactly when the value at index 34 is 0, and
                        // unblocked for any other value, including negative ones.
                        PoOsc[i].CurValueSign = data1[34];
                        if (PoOsc[i].CurValueSign == 0)
                        {
                            PoOsc[i].IsBlocked = true;
                        }
                        else
                        {
                            PoOsc[i].IsBlocked = false;
                        }

                        break;
                    case 20:
                        PoOsc[i].CurValueSign = data1[34];
                        if (PoOsc[i].CurValueSign == 0)
                        {
                            PoOsc[i].IsBlocked = true;
                        }
                        else
                        {
                            PoOsc[i].IsBlocked = false;
                        }

                        break;

                }
                // Reads the trigger bit at the sign's own NumBitPo. The array must have an element
                // for every NumBitPo in use; the signs ReinitSettings adds go up to 20, which
                // requires at least 21 elements.
                PoOsc[i].Po = data2[PoOsc[i].NumBitPo];
            }
        
            // Same matching as the first loop, but reads data1Primary for the listed cases.
            for (int i = 0; i < PoOscPrimary.Count(); i++)
            {
                switch (PoOscPrimary[i].NumBitPo)
                {
                    case 0:
                        // The flag8 rule is the same as in the first loop: index 18 is included
                        // only when flag8 is true.
                        PoOscPrimary[i].CurValueSign = flag8 ?
                                Math.Max(Math.Max(data1Primary[17], data1Primary[18]), data1Primary[20]) : Math.Max(data1Primary[17], data1Primary[20]);
                        break;

                    case 1:
                        PoOscPrimary[i].CurValueSign = flag8 ? 
                            Math.Max(Math.Max(data1Primary[17], data1Primary[18]), data1Primary[20]) : Math.Max(data1Primary[17], data1Primary[20]);
                        break;

                    case 2:
                        PoOscPrimary[i].CurValueSign = data1Primary[28];

                        if (!flag8)
                        {
                            PoOscPrimary[i].IsVisible = false;
                        } else
                        {
                            PoOscPrimary[i].IsVisible = true;
                        }
                       
                        break;

                     case 3:
                        PoOscPrimary[i].CurValueSign = flag7  ? Math.Max(Math.Max(data1Primary[21], data1Primary[22]), data1Primary[23]) : Math.Max(data1Primary[24], data1Primary[25]);
                        break;

                    case 4:
                        PoOscPrimary[i].CurValueSign = flag7 ? Math.Max(Math.Max(data1Primary[21], data1Primary[22]), data1Primary[23]) : Math.Max(data1Primary[24], data1Primary[25]);
                        break;

                    case 5:
                        PoOscPrimary[i].CurValueSign = data1Primary[27];
                        break;

                    case 6:
                        PoOscPrimary[i].CurValueSign = data1Primary[56];
                        break;

                    case 7:
                        PoOscPrimary[i].CurValueSign = data1Primary[57];
                        break;

                    case 9:
                        // Cases 9 to 14 divide by 1000, so a raw primary value of 12500 is shown
                        // as 12.5.
                        PoOscPrimary[i].CurValueSign = data1Primary[39] / 1000.0f;
                        break;

                    case 10:
                        PoOscPrimary[i].CurValueSign = data1Primary[39] / 1000.0f;
                        break;

                    case 11:
                        PoOscPrimary[i].CurValueSign = data1Primary[40] / 1000.0f;
                        break;

                    case 12:
                        PoOscPrimary[i].CurValueSign = data1Primary[40] / 1000.0f;
                        break;

                    case 13:
                        PoOscPrimary[i].CurValueSign = data1Primary[41] / 1000.0f;
                        break;

                    case 14:
                        PoOscPrimary[i].CurValueSign = data1Primary[41] / 1000.0f;
                        break;

                    case 15:
                        // This case writes into PoOsc at the same loop index i, not into
                        // PoOscPrimary, and uses the secondary array.
                        PoOsc[i].CurValueSign = Math.Abs(data1[42]);
                        SetCosFiBlockReason(cosdiblock, PoOsc[i], data1, I2n, U2n);
                        break;
                }
                // The trigger bit is read from the same data2 array that the first loop uses.
                PoOscPrimary[i].Po = data2[PoOscPrimary[i].NumBitPo];
            }

            // Read after both sign loops, so a failed count or list read below still leaves the
            // sign values updated.
            int durrationOscill = Global.modbusClient.GetMemMap().GetUst(313);
        
            DurationOscill = durrationOscill / 1000.0;
            
            // Raised once, after both loops, rather than once per sign.
            UpdatePoOsc();

            // A null count ends the poll with false, leaving CountOscil and the list unchanged.
            ushort? countOscil = Global.modbusClient.GetMemMap().ReadCountOscill();

            if (countOscil == null)
                return false;

            // The count is already known to be non-null here, so this test reduces to: read count
            // is 0 and stored count is 0. In that case there is nothing to list and nothing to
            // clear. If the stored count is non-zero, the code continues, so the list is rebuilt
            // empty.
            if (((countOscil == null ? new int?() : (int?)countOscil.GetValueOrDefault()) == 0) && CountOscil == 0)
                return true;

            // Updated before the list read, so CountOscil can hold the new count even when
            // GetOscillsList then returns null.
            CountOscil = (ushort)countOscil;

            // Requests CountOscil entries starting at 0. The version flag and the input names list
            // are passed through unchanged.
            List<MemoryMapDevice.OscillInfomations> oscillList = Global.modbusClient.GetMemMap().GetOscillsList(CountOscil, 0, Global.IsNewVer105, DiNameList);
            if (oscillList == null)
                return false;

            // While any entry is downloading, the current collection is kept as it is. Replacing
            // it would drop the entry that carries the download progress.
            // ResetOscillInfoPercentDown clears these flags.
            for (int i = 0; i < OscillsInfo.Count; i++)
            {
                if (OscillsInfo[i].IsStartDonwloadOsc == true)
                {
                    return true;
                }
            }

            // Selection is carried over by creation time, not by object identity or list position,
            // because every entry is about to be recreated.
            List<M5_Oscill> isSelectedList = new List<M5_Oscill>();
            foreach (var item in OscillsInfo)
            {
                if (item.IsSelected == true)
                {
                    isSelectedList.Add(item);
                }
            }

            // Built without the lock. This new instance is not visible to the view until the swap
            // below.
            var newOscillsInfo = new ObservableCollection<M5_Oscill>();

            uint index = 0;
            // Walks the device list from its end, so the last device entry gets index 1. With
            // three entries, oscillList[2] becomes index 1 and oscillList[0] becomes index 3.
            for (int i = oscillList.Count - 1; i >= 0; i--)
            {
                index++;
                // The display name is the fixed prefix plus the oscillogram number. The duration
                // is narrowed to float for M5_Oscill.
                var oscill = new M5_Oscill(index, oscillList[i].oscNum, "Осциллограмма " + oscillList[i].oscNum, 
                                (float)oscillList[i].durationOsc, 
                                oscillList[i].dateTimeFile, 
                                oscillList[i].reasonStr, 
                                oscillList[i].reasonStrShort, 
                                devName, devSN);

                // An entry is selected again if any previously selected entry has exactly the same
                // dateTimeFile. If two oscillograms share a creation time, both are selected.
                var isSelectedBoolExactExist = false;
                for (int j = 0; j < isSelectedList.Count; j++)
                {
                    if (oscillList[i].dateTimeFile == isSelectedList[j].GetCreateTimeOsc())
                    {
                        isSelectedBoolExactExist = true;
                        break;
                    }
                }
                oscill.IsSelected = isSelectedBoolExactExist;

                newOscillsInfo.Add(oscill);
            }

            // The whole collection is swapped under the lock rather than edited in place. The new
            // instance is registered with EnableCollectionSynchronization on the UI thread first,
            // as the constructor's one is.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(newOscillsInfo, _collectionOfObjectsSync);
            }));
            lock (_collectionOfObjectsSync)
            {
                OscillsInfo = newOscillsInfo;
            }
            // Runs after the swap, so the downloaded flags are set on the new entries. It takes
            // the lock itself, after the lock above has been released.
            UpdateOscIsDownloadedFlag();

            return true;
        }

        /// <summary>
        /// Marks each listed oscillogram as downloaded when a matching .cfg file exists in the
        /// parent's folder, and clears the mark otherwise. It calls parent.GetPathReg, so SetParent
        /// must have been called.
        /// </summary>
        public void UpdateOscIsDownloadedFlag()
        {
            string dir = parent.GetPathReg();

            lock (_collectionOfObjectsSync)
            {
                foreach (var oscillograma in OscillsInfo)
                {
                    // Example: a folder D and an entry whose NameOscForPk is N are checked as D,
                    // then the platform separator, then N.cfg. Only the .cfg file is tested.
                    if (File.Exists(dir + Path.DirectorySeparatorChar + oscillograma.NameOscForPk + ".cfg"))
                    {//если есть в папке с таким именем
                        oscillograma.IsDownloaded = true;
                    }
                    else
                    {
                        oscillograma.IsDownloaded = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when access is null or not positive and the parent's authorization
        /// call returns false. Positive access skips authorization and returns true.
        /// </summary>
        private bool checkedPass()
        {
            var res = Global.modbusClient.GetMemMap().GetAccess();

            if (res == null || (int?)res <= 0)
            {
                // With no parent, the null-conditional call yields null, which is not equal to
                // false, so the method returns true.
                if (parent?.startAuthorization() == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stores the owner that Update notifies and that UpdateOscIsDownloadedFlag asks for the
        /// folder path. Calling it again replaces the previous owner.
        /// </summary>
        public void SetParent(BaseIrisModelView irisModel)
        {
            this.parent = irisModel;
        }

        /// <summary>
        /// Creates the oscillogram list, builds the four setting objects, then calls
        /// ReinitSettings. The sign collections are filled by the time the constructor returns.
        /// </summary>
        public M5_OscillModelView_IrisDin()
        {
            oscillsInfo_ = new ObservableCollection<M5_Oscill>();

            // BeginInvoke only queues the registration on the UI thread and does not wait.
            // Application.Current must exist when this object is created.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                BindingOperations.EnableCollectionSynchronization(oscillsInfo_, _collectionOfObjectsSync);
            }));

            // Each setting copies the descriptor's Min, Max, Step and Divider from
            // IrisDinUst.GetSetting, with the same trailing arguments false, an empty label and 0
            // used throughout this file.
            int numSett = 22;
            var settFlagDo = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            
            oscD_ = new ModelSetting(numSett,
                    settFlagDo.Min,
                    settFlagDo.Max,
                    settFlagDo.Step,
                    settFlagDo.Divider,
                    false,
                    "", 0);

            numSett = 25;
            settFlagDo = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            listChannels_ = new ModelSetting(numSett,
                    settFlagDo.Min,
                    settFlagDo.Max,
                    settFlagDo.Step,
                    settFlagDo.Divider,
                    false,
                    "", 0);


            numSett = 21;
            settFlagDo = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            PoFlagsOsc_ = new ModelSetting(numSett,
                    settFlagDo.Min,
                    settFlagDo.Max,
                    settFlagDo.Step,
                    settFlagDo.Divider,
                    false,
                    "", 0);

            numSett = 311;
            settFlagDo = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            OscLength_ = new ModelSetting(numSett,
                    settFlagDo.Min,
                    settFlagDo.Max,
                    settFlagDo.Step,
                    settFlagDo.Divider,
                    false,
                    "", 0);
            // Must come after PoFlagsOsc_ is assigned. Each sign ReinitSettings creates reads
            // PoFlagsOsc into pPoFlagsDo, and would otherwise store null.
            ReinitSettings();

        }

        /// <summary>
        /// Empties both sign collections and refills them with newly created signs and settings.
        /// Repeated calls therefore do not duplicate signs. Which signs appear depends on
        /// Global.IsNewVer105 at the time of the call, and the viewed subsets and checked lists are
        /// left untouched.
        /// </summary>
        public void ReinitSettings()
        {
            // The sort key and direction are set before any sign is added, so PoOsc orders by
            // NumSIgnForView ascending.
            PoOsc.SortingSelector = x => x.NumSIgnForView;
            PoOsc.Ascending = true;

            if (PoOsc != null && PoOsc.Count > 0)
            {
                PoOsc.Clear();
            }

            if (PoOscPrimary != null && PoOscPrimary.Count > 0)
            {
                PoOscPrimary.Clear();
            }

            //add imax
            int numSett = 106;
            // Each plain sign follows this pattern: read the descriptor for its setting number,
            // wrap it in a new ModelSetting stored in GranSignPo, then add the sign with its
            // NumBitPo and display order.
            var defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            var imax = new ModelSetting(numSett,
                                    defSett.Min,
                                    defSett.Max,
                                    defSett.Step,
                                    defSett.Divider,
                                    false,
                                    "", 
                                    0);

            // NumBitPo links the sign to both a case in Update's switch and an index into the
            // trigger-bit array. NumSIgnForView sets its place in the sorted collection.
            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = imax,
                Name = "Imax = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 0,
                Tip = "Срабатывает при превышении действующим значением любого из подключенных фазных токов величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 1
            });

            //add imin
            numSett = 108;
            defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            var imin = new ModelSetting(numSett,
                                    defSett.Min,
                                    defSett.Max,
                                    defSett.Step,
                                    defSett.Divider,
                                    false,
                                    "", 
                                    0);

            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = imin,
                Name = "Imin = ",
                SignBigLittle = "≤",
                Dimenshion = "А",
                NumBitPo = 1,
                Tip = "Срабатывает при снижении действующего значения всех подключенных фазных токов ниже величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 2
            });

            //add 3I0max
            numSett = 107;
            defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            var tripleI0max = new ModelSetting(numSett,
                                    defSett.Min,
                                    defSett.Max,
                                    defSett.Step,
                                    defSett.Divider,
                                    false,
                                    "", 
                                    0);

            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = tripleI0max,
                Name = "3I0max = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 2,
                Tip = "Срабатывает при превышении действующим значением тока нулевой последовательности величины уставки.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 3
            });

            //add Umax
            numSett = 109;
            defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            var umax = new ModelSetting(numSett,
                                    defSett.Min,
                                    defSett.Max,
                                    defSett.Step,
                                    defSett.Divider,
                                    false,
                                    "", 
                                    0);

            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = umax,
                Name = "Umax = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 3,
                Tip = "Срабатывает при превышении действующим значением любого подключенного линейного или фазного напряжения величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 6
            });

            //add Umin
            numSett = 110;
            defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            var umin = new ModelSetting(numSett,
                                    defSett.Min,
                                    defSett.Max,
                                    defSett.Step,
                                    defSett.Divider,
                                    false,
                                    "", 
                                    0);

            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = umin,
                Name = "Umin = ",
                SignBigLittle = "≤",
                Dimenshion = "В",
                NumBitPo = 4,
                Tip = "Срабатывает при снижении действующего значения всех подключенных линейных или фазных напряжений ниже величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 7
            });

            //add 3U0max
            numSett = 111;
            defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            var tripleU0max = new ModelSetting(numSett,
                                    defSett.Min,
                                    defSett.Max,
                                    defSett.Step,
                                    defSett.Divider,
                                    false,
                                    "", 0);

            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = tripleU0max,
                Name = "3U0max = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 5,
                Tip = "Срабатывает при превышении действующим значением напряжения нулевой последовательности величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 8
            });

            // Everything in this block is added only for the newer protocol flag. Signs 6 and 7 go
            // into PoOsc. Signs 9 to 14 go into PoOscPrimary, whose values Update divides by 1000.
            if (Global.IsNewVer105)
            {
                //add I2max
                numSett = 152;
                defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
                var i2max = new ModelSetting(numSett,
                                        defSett.Min,
                                        defSett.Max,
                                        defSett.Step,
                                        defSett.Divider,
                                        false,
                                        "", 0);

                PoOsc.Add(new M4_PoSign()
                {
                    GranSignPo = i2max,
                    Name = "I2max = ",
                    SignBigLittle = "≥",
                    Dimenshion = "А",
                    NumBitPo = 6,
                    Tip = "Срабатывает при превышении действующим значением тока обратной последовательности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 4
                });

                //add U2max
                numSett = 154;
                defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
                var u2max = new ModelSetting(numSett,
                                        defSett.Min,
                                        defSett.Max,
                                        defSett.Step,
                                        defSett.Divider,
                                        false,
                                        "", 0);

                PoOsc.Add(new M4_PoSign()
                {
                    GranSignPo = u2max,
                    Name = "U2max = ",
                    SignBigLittle = "≥",
                    Dimenshion = "В",
                    NumBitPo = 7,
                    Tip = "Срабатывает при превышении действующим значением напряжения обратной последовательности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 9
                });

                //add Pmax
                numSett = 155;
                defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
                var pmax = new ModelSetting(numSett,
                                        defSett.Min,
                                        defSett.Max,
                                        defSett.Step,
                                        defSett.Divider,
                                        false,
                                        "", 0);

                // The first sign placed in PoOscPrimary. Update reads its value from the primary
                // array at index 39.
                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = pmax,
                    Name = "Pmax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "кВт",
                    NumBitPo = 9,
                    Tip = "Срабатывает при превышении значением трехфазной активной мощности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 10
                });

                //add Pmin
                numSett = 156;
                defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
                var pmin = new ModelSetting(numSett,
                                        defSett.Min,
                                        defSett.Max,
                                        defSett.Step,
                                        defSett.Divider,
                                        false,
                                        "", 0);

                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = pmin,
                    Name = "Pmin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "кВт",
                    NumBitPo = 10,
                    Tip = "Срабатывает при снижении значения трехфазной активной мощности ниже величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 11
                });

                //add Qmax
                numSett = 157;
                defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
                var qmax = new ModelSetting(numSett,
                                        defSett.Min,
                                        defSett.Max,
                                        defSett.Step,
                                        defSett.Divider,
                                        false,
                                        "", 0);

                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = qmax,
                    Name = "Qmax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "квар",
                    NumBitPo = 11,
                    Tip = "Срабатывает при превышении значением трехфазной реактивной мощности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 12
                });

                //add Qmin
                numSett = 158;
                defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
                var qmin = new ModelSetting(numSett,
                                        defSett.Min,
                                        defSett.Max,
                                        defSett.Step,
                                        defSett.Divider,
                                        false,
                                        "", 0);

                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = qmin,
                    Name = "Qmin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "квар",
                    NumBitPo = 12,
                    Tip = "Срабатывает при снижении значения трехфазной реактивной мощности ниже величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 13
                });

                //add Smax
                numSett = 159;
                defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
                var smax = new ModelSetting(numSett,
                                        defSett.Min,
                                        defSett.Max,
                                        defSett.Step,
                                        defSett.Divider,
                                        false,
                                        "", 0);

                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = smax,
                    Name = "Smax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "кВА",
                    NumBitPo = 13,
                    Tip = "Срабатывает при превышении значением трехфазной полной мощности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 14
                });

                //add Smin
                numSett = 160;
                defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
                var smin = new ModelSetting(numSett,
                                        defSett.Min,
                                        defSett.Max,
                                        defSett.Step,
                                        defSett.Divider,
                                        false,
                                        "", 0);

                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = smin,
                    Name = "Smin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "кВА",
                    NumBitPo = 14,
                    Tip = "Срабатывает при снижении значения трехфазной полной мощности ниже величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 15
                });
            }

            // Sign 15 has no GranSignPo. Instead it carries two settings in DopSettings, settings
            // 168 and 169. IsBlockedVisible lets the blocking that SetCosFiBlockReason computes in
            // Update be shown.
            if (Global.IsNewVer105)
            {
                //add cosfiMin
                numSett = 168;
                var defSettSrab = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
               
                int indexVoz = 169;
                var defSettVoz = MemoryMapDevice.IrisDinUst.GetSetting(indexVoz);

                // IsListUst marks this as a multi-setting sign, and IsCosValue marks its value as
                // a cos reading. The threshold comparison sign is hidden by
                // IsVisibleUstBolsheRavno = false.
                PoOsc.Add(new M4_PoSign()
                {
                    DopSettings = new ObservableCollection<ModelSetting>()
                    {
                        new ModelSetting(numSett,
                                        defSettSrab.Min,
                                        defSettSrab.Max,
                                        defSettSrab.Step,
                                        defSettSrab.Divider,
                                        false,
                                        "Срабатывание", 0),

                        new ModelSetting(indexVoz,
                                        defSettVoz.Min,
                                        defSettVoz.Max,
                                        defSettVoz.Step,
                                        defSettVoz.Divider,
                                        false,
                                        "Возврат", 0)
                    },

                    Name = "|COSmin| =",
                    Dimenshion = "",
                    NumBitPo = 15,
                    Tip = "Срабатывает при снижении модуля коэффициента мощности ниже величины уставки.\r\nРаботает с регулируемой уставкой на возврат.\r\nВАЖНО! Уставка срабатывания должна быть меньше величины уставки возврата.",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = true,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleUstBolsheRavno = false,
                    IsCosValue = true,
                    IsBlockedVisible = true

                }) ;
            }


            //add dImax
            if (Global.IsNewVer105)
            {
                // Four signs, with NumBitPo 8, 16, 17 and 18, each pair a trip setting with a
                // second setting, both in percent. Update has no case for these bits, so only
                // their trigger bit is refreshed; their current value and state display are turned
                // off.
                numSett = 153;
                var defSettSrab = MemoryMapDevice.IrisDinUst.GetSetting(numSett);

                int indexVoz = 164;
                var defSettVoz = MemoryMapDevice.IrisDinUst.GetSetting(indexVoz);

                // Trip setting 153 is paired with setting 164. The pairs for the following signs
                // are 162 with 166, 163 with 167, and 161 with 165.
                PoOsc.Add(new M4_PoSign()
                {
                    DopSettings = new ObservableCollection<ModelSetting>()
                    {
                        new ModelSetting(numSett,
                                        defSettSrab.Min,
                                        defSettSrab.Max,
                                        defSettSrab.Step,
                                        defSettSrab.Divider,
                                        false,
                                        "Срабатывание", 0)
                        {
                             Dimenshion = "%",
                             ToolTip = "От предшествующего значения параметра"
                        },

                        new ModelSetting(indexVoz,
                                        defSettVoz.Min,
                                        defSettVoz.Max,
                                        defSettVoz.Step,
                                        defSettVoz.Divider,
                                        false,
                                        "Зона\nнечувствительности", 0)
                        {
                             Dimenshion = "%",
                             ToolTip = "От номинального значения"
                        }

                    },

                    Name = "dImax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "%",
                    NumBitPo = 8,
                    Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) фазных токов величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false
                });

                ////add dI2max
                numSett = 162;
                defSettSrab = MemoryMapDevice.IrisDinUst.GetSetting(numSett);

                indexVoz = 166;
                defSettVoz = MemoryMapDevice.IrisDinUst.GetSetting(indexVoz);

                PoOsc.Add(new M4_PoSign()
                {
                    DopSettings = new ObservableCollection<ModelSetting>()
                    {
                        new ModelSetting(numSett,
                                        defSettSrab.Min,
                                        defSettSrab.Max,
                                        defSettSrab.Step,
                                        defSettSrab.Divider,
                                        false,
                                        "Срабатывание", 0)
                        {
                             Dimenshion = "%",
                             ToolTip = "От предшествующего значения параметра"
                        },

                        new ModelSetting(indexVoz,
                                        defSettVoz.Min,
                                        defSettVoz.Max,
                                        defSettVoz.Step,
                                        defSettVoz.Divider,
                                        false,
                                        "Зона\nнечувствительности", 0)
                        {
                             Dimenshion = "%",
                             ToolTip = "От номинального значения"
                        }

                    },
                    Name = "dI2max = ",
                    Dimenshion = "%",
                    NumBitPo = 16,
                    Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока обратной последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false
                });

                ////add d3I0max
                numSett = 163;
                defSettSrab = MemoryMapDevice.IrisDinUst.GetSetting(numSett);

                indexVoz = 167;
                defSettVoz = MemoryMapDevice.IrisDinUst.GetSetting(indexVoz);

                PoOsc.Add(new M4_PoSign()
                {
                    DopSettings = new ObservableCollection<ModelSetting>()
                    {
                        new ModelSetting(numSett,
                                        defSettSrab.Min,
                                        defSettSrab.Max,
                                        defSettSrab.Step,
                                        defSettSrab.Divider,
                                        false,
                                        "Срабатывание", 0)
                        {
                             Dimenshion = "%",
                             ToolTip = "От предшествующего значения параметра"
                        },

                        new ModelSetting(indexVoz,
                                        defSettVoz.Min,
                                        defSettVoz.Max,
                                        defSettVoz.Step,
                                        defSettVoz.Divider,
                                        false,
                                        "Зона\nнечувствительности", 0)
                        {
                             Dimenshion = "%",
                             ToolTip = "От номинального значения"
                        }

                    },
                    Name = "d3I0max =",
                    Dimenshion = "%",
                    NumBitPo = 17,
                    Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока нулевой последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false
                });

                ////add dUmax_%
                numSett = 161;
                defSettSrab = MemoryMapDevice.IrisDinUst.GetSetting(numSett);

                indexVoz = 165;
                defSettVoz = MemoryMapDevice.IrisDinUst.GetSetting(indexVoz);

                PoOsc.Add(new M4_PoSign()
                {
                    DopSettings = new ObservableCollection<ModelSetting>()
                    {
                        new ModelSetting(numSett,
                                        defSettSrab.Min,
                                        defSettSrab.Max,
                                        defSettSrab.Step,
                                        defSettSrab.Divider,
                                        false,
                                        "Срабатывание", 0)
                        {
                             Dimenshion = "%",
                             ToolTip = "От предшествующего значения параметра"
                        },

                        new ModelSetting(indexVoz,
                                        defSettVoz.Min,
                                        defSettVoz.Max,
                                        defSettVoz.Step,
                                        defSettVoz.Divider,
                                        false,
                                        "Зона\nнечувствительности", 0)
                        {
                             Dimenshion = "%",
                             ToolTip = "От номинального значения"
                        }

                    },
                    Name = "dUmax = ",
                    Dimenshion = "%",
                    NumBitPo = 18,
                    Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) напряжений величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального напряжения прибора), пусковой орган не срабатывает.",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false
                });

            }

            //add fmax
            numSett = 229;
            // Added regardless of the version flag. Update shows index 34 for this sign and blocks
            // it when that value is 0.
            defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            var fmax = new ModelSetting(numSett,
                                    defSett.Min,
                                    defSett.Max,
                                    defSett.Step,
                                    defSett.Divider,
                                    false,
                                    "",
                                    0);

            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = fmax,
                Name = "Fmax = ",
                SignBigLittle = "≥",
                Dimenshion = "Гц",
                NumBitPo = 19,
                Tip = "Срабатывает при превышении частоты сети величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 19
            });


            //add fmin
            numSett = 238;
            defSett = MemoryMapDevice.IrisDinUst.GetSetting(numSett);
            var fmin = new ModelSetting(numSett,
                                    defSett.Min,
                                    defSett.Max,
                                    defSett.Step,
                                    defSett.Divider,
                                    false,
                                    "",
                                    0);

            // Shares index 34 and the zero-value blocking rule with sign 19. Only this sign sets
            // IsBlockedVisible, so its blocked state can be shown.
            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = fmin,
                Name = "Fmin = ",
                SignBigLittle = "≤",
                Dimenshion = "Гц",
                NumBitPo = 20,
                Tip = "Срабатывает при снижении частоты сети ниже величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 20,
                IsBlockedVisible = true
            });
        }
    }
}
