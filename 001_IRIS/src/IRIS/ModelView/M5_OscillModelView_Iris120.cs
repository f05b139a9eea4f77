/*
 * Keeps the oscillograph view model for an Iris120 device: the list of start-trigger signs with
 * their thresholds, the subsets the user chose to show, and the list of oscillograms stored on the
 * device. The constructor builds the device settings and calls ReinitSettings, which fills PoOsc
 * and, when Global.IsNewVer105 is set, PoOscPrimary, with signs that all share the PoFlagsOsc
 * setting. Update polls the Modbus memory map and writes current values and pickup states into
 * every sign. It also reads the recording duration and rebuilds OscillsInfo from the device list
 * while keeping user selections. UpdateSettings copies checkbox states into the viewed lists on
 * the UI thread. OscillsInfo is shared with worker threads through one lock object that WPF
 * collection synchronization also uses, and SetParent must be called before Update reaches its
 * rebuild step.
 */
using IRIS.Model;
using IRIS.Utilites;
using Modbus;
using Modbus.ModbusClientNS;
using Modbus.MemoryMap;
using static Modbus.MemoryMap.MemoryMapDevice;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace IRIS.ModelView
{
    /// <summary>
    /// Every public property setter stores the value and then raises a change notification, so
    /// bindings see the assignment of a new collection or setting object. Changes to items inside a
    /// collection rely on the collection's own events instead.
    /// </summary>
    public class M5_OscillModelView_Iris120: Notifier
    {
        /// <summary>
        /// Must run while Application.Current exists, since it posts work to its Dispatcher. The
        /// four settings are created before ReinitSettings runs because every sign it builds
        /// captures the PoFlagsOsc object; with the opposite order each sign would get a null flags
        /// setting.
        /// </summary>
        public M5_OscillModelView_Iris120()
        {
            oscillsInfo_ = new ObservableCollection<M5_Oscill>();
            // BeginInvoke queues the registration and returns at once, so synchronization of this
            // first collection takes effect only when the UI thread processes the queue, after the
            // constructor has finished.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(oscillsInfo_, _collectionOfObjectsSync);
            }));

            // Each id is looked up in Iris120Ust for its limits and used as it stands.
            oscD_ = CreateSetting(33);
            listChannels_ = CreateSetting(36);
            PoFlagsOsc_ = CreateSetting(32);
            OscLength_ = CreateSetting(277);

            ReinitSettings();
        }

        /// <summary>
        /// Copies Min, Max, Step and Divider of the device setting with this id into a new
        /// ModelSetting carrying the given display name. The remaining constructor arguments are
        /// fixed at false and 0 for every setting made here.
        /// </summary>
        private static ModelSetting CreateSetting(int id, string name = "")
        {
            SettingsNew setting = Iris120Ust.GetSetting(id);
            return new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider, false, name, 0);
        }

        /// <summary>
        /// Same as CreateSetting, but marks the result with a percent dimension and a tooltip. It
        /// is used for the pickup and dead-zone pairs of the delta signs, which are entered as
        /// percentages.
        /// </summary>
        private static ModelSetting CreateDeltaSetting(int id, string name, string toolTip)
        {
            ModelSetting setting = CreateSetting(id, name);
            setting.Dimenshion = "%";
            setting.ToolTip = toolTip;
            return setting;
        }

        /// <summary>
        /// Rebuilds both sign lists from scratch with new M4_PoSign and ModelSetting objects, so
        /// threshold values held in the previous signs are not carried over. Current, voltage and
        /// frequency signs are added in every case. The negative-sequence, power, cos and delta
        /// signs are added only when Global.IsNewVer105 is true; otherwise PoOscPrimary stays
        /// empty.
        /// </summary>
        public void ReinitSettings()
        {
            // Elements are shown sorted by NumSIgnForView, lowest first. Several elements share
            // 9, so their relative order is not fixed by this key.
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

            // NumBitPo is each sign's bit position. Update uses it both to pick the case in the
            // IdPoIris120 switch and to index the pickup array returned by GetPOOsc, so these
            // values must stay in step with that enum and array. Every sign gets the same
            // PoFlagsOsc object.
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(104),
                Name = "Imax = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 0,
                Tip = "Срабатывает при превышении действующим значением любого из подключенных фазных токов величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 1
            });
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(106),
                Name = "Imin = ",
                SignBigLittle = "≤",
                Dimenshion = "А",
                NumBitPo = 1,
                Tip = "Срабатывает при снижении действующего значения всех подключенных фазных токов ниже величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 2
            });
            // Update hides this sign whenever the current-scheme flag read from the device is off,
            // which matches the tip that it only works with the Ia/Ib/Ic connection.
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(105),
                Name = "3I0max = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 2,
                Tip = "Срабатывает при превышении действующим значением тока нулевой последовательности величины уставки.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 3
            });
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(107),
                Name = "Umax = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 3,
                Tip = "Срабатывает при превышении действующим значением любого подключенного линейного или фазного напряжения величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 6
            });
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(108),
                Name = "Umin = ",
                SignBigLittle = "≤",
                Dimenshion = "В",
                NumBitPo = 4,
                Tip = "Срабатывает при снижении действующего значения всех подключенных линейных или фазных напряжений ниже величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 7
            });
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(109),
                Name = "3U0max = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 5,
                Tip = "Срабатывает при превышении действующим значением напряжения нулевой последовательности величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 8
            });

            // Bits 6 to 18 exist only under this flag. Without it the list goes straight from bit
            // 5 to bits 19 and 20.
            if (Global.IsNewVer105)
            {
                PoOsc.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(181),
                    Name = "I2max = ",
                    SignBigLittle = "≥",
                    Dimenshion = "А",
                    NumBitPo = 6,
                    Tip = "Срабатывает при превышении действующим значением тока обратной последовательности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 4
                });
                PoOsc.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(183),
                    Name = "U2max = ",
                    SignBigLittle = "≥",
                    Dimenshion = "В",
                    NumBitPo = 7,
                    Tip = "Срабатывает при превышении действующим значением напряжения обратной последовательности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 9
                });
                // Power signs go to PoOscPrimary rather than PoOsc. Update fills them from the
                // primary value array divided by 1000, matching their кВт, квар and кВА units.
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(184),
                    Name = "Pmax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "кВт",
                    NumBitPo = 9,
                    Tip = "Срабатывает при превышении значением трехфазной активной мощности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 10
                });
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(185),
                    Name = "Pmin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "кВт",
                    NumBitPo = 10,
                    Tip = "Срабатывает при снижении значения трехфазной активной мощности ниже величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 11
                });
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(186),
                    Name = "Qmax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "квар",
                    NumBitPo = 11,
                    Tip = "Срабатывает при превышении значением трехфазной реактивной мощности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 12
                });
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(187),
                    Name = "Qmin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "квар",
                    NumBitPo = 12,
                    Tip = "Срабатывает при снижении значения трехфазной реактивной мощности ниже величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 13
                });
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(188),
                    Name = "Smax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "кВА",
                    NumBitPo = 13,
                    Tip = "Срабатывает при превышении значением трехфазной полной мощности величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 14
                });
                PoOscPrimary.Add(new M4_PoSign
                {
                    GranSignPo = CreateSetting(189),
                    Name = "Smin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "кВА",
                    NumBitPo = 14,
                    Tip = "Срабатывает при снижении значения трехфазной полной мощности ниже величины уставки.",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 15
                });

                // The cos sign has no GranSignPo; its pickup and return thresholds sit in
                // DopSettings. IsBlockedVisible is set because Update computes its IsBlocked
                // through SetCosFiBlockReason on every poll.
                PoOsc.Add(new M4_PoSign
                {
                    DopSettings = new ObservableCollection<ModelSetting>
                    {
                        CreateSetting(197, "Срабатывание"),
                        CreateSetting(198, "Возврат")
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
                });
                // Each of the four delta signs (bits 8, 16, 17, 18) carries a pickup and a
                // dead-zone percentage in DopSettings and hides the current value. Update has no
                // case for them, so it only refreshes their Po state.
                PoOsc.Add(new M4_PoSign
                {
                    DopSettings = new ObservableCollection<ModelSetting>
                    {
                        CreateDeltaSetting(182, "Срабатывание", "От предшествующего значения параметра"),
                        CreateDeltaSetting(193, "Зона\nнечувствительности", "От номинального значения")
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
                PoOsc.Add(new M4_PoSign
                {
                    DopSettings = new ObservableCollection<ModelSetting>
                    {
                        CreateDeltaSetting(191, "Срабатывание", "От предшествующего значения параметра"),
                        CreateDeltaSetting(195, "Зона\nнечувствительности", "От номинального значения")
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
                PoOsc.Add(new M4_PoSign
                {
                    DopSettings = new ObservableCollection<ModelSetting>
                    {
                        CreateDeltaSetting(192, "Срабатывание", "От предшествующего значения параметра"),
                        CreateDeltaSetting(196, "Зона\nнечувствительности", "От номинального значения")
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
                PoOsc.Add(new M4_PoSign
                {
                    DopSettings = new ObservableCollection<ModelSetting>
                    {
                        CreateDeltaSetting(190, "Срабатывание", "От предшествующего значения параметра"),
                        CreateDeltaSetting(194, "Зона\nнечувствительности", "От номинального значения")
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

            // Frequency signs are added regardless of the version flag. Update marks both as
            // blocked whenever the frequency reading is exactly 0.
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(254),
                Name = "Fmax = ",
                SignBigLittle = "≥",
                Dimenshion = "Гц",
                NumBitPo = 19,
                Tip = "Срабатывает при превышении частоты сети величины уставки.",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 19
            });
            PoOsc.Add(new M4_PoSign
            {
                GranSignPo = CreateSetting(259),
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

        /// <summary>
        /// Full list of trigger signs offered for selection; UpdateSettings copies the checked ones
        /// into PoOscViewed. Assigning a new collection here does not carry over the sorting
        /// selector that ReinitSettings set on the old one.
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
        /// Subset of PoOsc whose checkbox is checked. It is maintained by UpdateSettings, which
        /// adds and removes the same object instances that PoOsc holds.
        /// </summary>
        public SortableObservableCollection<M4_PoSign> PoOscViewed
        {
            get => PoOscViewed_;
            set
            {
                PoOscViewed_ = value;
                NotifyPropertyChangedNew(nameof(PoOscViewed));
            }
        }

        /// <summary>
        /// Signs shown in primary units; this list is filled only when Global.IsNewVer105 is true.
        /// </summary>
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
        /// Checked subset of PoOscPrimary, kept by UpdateSettings in the same way as PoOscViewed.
        /// </summary>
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
        /// Single flags setting shared by every sign through pPoFlagsDo. Replacing it here does not
        /// update the signs, which still hold the object captured during ReinitSettings.
        /// </summary>
        public ModelSetting PoFlagsOsc
        {
            get { return PoFlagsOsc_; }
            set
            {
                PoFlagsOsc_ = value;
                NotifyPropertyChanged(nameof(PoFlagsOsc));
            }
        }

        public ModelSetting OscLength
        {
            get => OscLength_;
            set
            {
                OscLength_ = value;
                NotifyPropertyChangedNew(nameof(OscLength));
            }
        }

        public ModelSetting OscD
        {
            get => oscD_;
            set
            {
                oscD_ = value;
                NotifyPropertyChangedNew(nameof(OscD));
            }
        }

        public ModelSetting ListChannels
        {
            get => listChannels_;
            set
            {
                listChannels_ = value;
                NotifyPropertyChangedNew(nameof(ListChannels));
            }
        }
        /// <summary>
        /// Set by Update from the memory map's start state on each poll, before any value array is
        /// read.
        /// </summary>
        public bool PuskOscill
        {
            get => puskOscill_;
            set
            {
                puskOscill_ = value;
                NotifyPropertyChangedNew(nameof(PuskOscill));
            }
        }

        /// <summary>
        /// Raises a change notification for the name PoOscFilter. Update calls it once per poll,
        /// after refreshing sign values, so anything bound to that name is re-evaluated.
        /// </summary>
        private void UpdatePoOsc()
        {
            NotifyPropertyChanged("PoOscFilter");
        }

        /// <summary>
        /// Last oscillogram count read from the device. Update compares it with the new count to
        /// skip a rebuild when both are 0.
        /// </summary>
        public ushort CountOscil
        {
            get => countOscil_;
            set
            {
                countOscil_ = value;
                NotifyPropertyChangedNew(nameof(CountOscil));
            }
        }

        /// <summary>
        /// Update replaces this collection as a whole rather than editing it, so code that kept the
        /// old reference keeps seeing the old list. Update registers each new collection with
        /// _collectionOfObjectsSync before assigning it.
        /// </summary>
        public ObservableCollection<M5_Oscill> OscillsInfo
        {
            get => oscillsInfo_;
            set
            {
                oscillsInfo_ = value;
                NotifyPropertyChangedNew(nameof(OscillsInfo));
            }
        }

        /// <summary>
        /// Creates one entry and appends it under the shared lock, so it can be called from a
        /// worker thread once the collection is registered for synchronization. No check for a
        /// duplicate id is made.
        /// </summary>
        public void addOscillInfo(uint idx, uint id, string name, float duration, DateTime creatTimeOsc, string reason, string reasonShort, string devName, string devSN)
        {
            M5_Oscill oscill = new M5_Oscill(idx, id, name, duration, creatTimeOsc, reason, reasonShort, devName, devSN);
            lock (_collectionOfObjectsSync)
            {
                OscillsInfo.Add(oscill);
            }
        }

        /// <summary>
        /// Сбрасывае процент загрузки осциллограмем на 0(начать качать заново)
        /// </summary>
        public void ResetOscillInfoPercentDown()
        {
            // Iterates without taking the lock. Clearing IsStartDonwloadOsc matters to Update,
            // which returns early without rebuilding the list while any item still has it set.
            foreach (M5_Oscill oscill in OscillsInfo)
            {
                oscill.PercentDownload = 0;
                oscill.IsStartDonwloadOsc = false;
            }
        }
        /// <summary>
        /// Очистить список осциллограмм (например, если на устройстве упали все)
        /// </summary>
        public void Clear()
        {
            // With an empty list the body never runs. Otherwise the first pass clears the list
            // under the lock, Count drops to 0 and the loop ends.
            for(int i = 0; i < OscillsInfo.Count; i++)
            {
                lock (_collectionOfObjectsSync)
                {
                    OscillsInfo.Clear();
                }
            }
        }

        /// <summary>
        /// Runs its body synchronously on the UI thread through Dispatcher.Invoke, so the viewed
        /// collections, which are not registered for synchronization, are only changed there.
        /// Always returns true.
        /// </summary>
        public bool UpdateSettings()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Обновление списка отображаемых ПО
                for (int i = 0; i < PoOsc.Count; i++)
                {
                    // Contains keeps the viewed list free of duplicates when this runs repeatedly,
                    // and Remove of a sign that is not there does nothing. Example: A checked and
                    // B unchecked with Viewed = [B] gives Viewed = [A] after one call.
                    if (PoOsc[i].IsCheckedCheckbox)
                    {
                        if (!PoOscViewed.Contains(PoOsc[i]))
                        {
                            PoOscViewed.Add(PoOsc[i]);
                        }
                    }
                    else
                    {
                        PoOscViewed.Remove(PoOsc[i]);
                    }
                }
                for (int i = 0; i < PoOscPrimary.Count; i++)
                {
                    if (PoOscPrimary[i].IsCheckedCheckbox)
                    {
                        if (!PoOscPrimaryViewed.Contains(PoOscPrimary[i]))
                        {
                            PoOscPrimaryViewed.Add(PoOscPrimary[i]);
                        }
                    }
                    else
                    {
                        PoOscPrimaryViewed.Remove(PoOscPrimary[i]);
                    }
                }
                // Only refreshes entries already in these lists by copying each sign's checkbox
                // state into isChecked; nothing is added or removed.
                for(int i = 0; i < poOscCheckedList.Count; i++)
                {
                    poOscCheckedList[i].isChecked = poOscCheckedList[i].po.IsCheckedCheckbox;
                }
                for (int i = 0; i < poOscPrimaryCheckedList.Count; i++)
                {
                    poOscPrimaryCheckedList[i].isChecked = poOscPrimaryCheckedList[i].po.IsCheckedCheckbox;
                }
            });

            return true;
        }

        /// <summary>
        /// Oscillogram duration that Update reads as a 32-bit register pair and divides by 1000.
        /// </summary>
        public double DurationOscill
        {
            get => durationOscills_;
            set { durationOscills_ = value; NotifyPropertyChangedNew(nameof(DurationOscill)); }
        }

        /// <summary>
        /// Public lists pairing a sign with a checked flag. In this class only UpdateSettings
        /// touches them, and only their isChecked values.
        /// </summary>
        public List<PoDoCheckedModel> poOscCheckedList = new List<PoDoCheckedModel>();
        public List<PoDoCheckedModel> poOscPrimaryCheckedList = new List<PoDoCheckedModel>();

        string[] cosFiBlockReason = new string[]{"123", "123"};
        /// <summary>
        /// Decides whether the cos sign is blocked from data1: currents Ia and Ic (elements 17 and
        /// 20), voltages Uab and Ubc (24 and 25), and the magnitudes of elements 35 and 37. Each
        /// failed check appends one reason line to the text, and any failure sets IsBlocked and
        /// replaces BlockedTooltip with that text.
        /// </summary>
        private void SetCosFiBlockReason(int cosFiBlock, M4_PoSign poSign, float[] data1, int I2n, int U2n)
        {
            bool hasBlock = false;
            float Ia = data1[17];
            float Ib = data1[18];
            float Ic = data1[20];
            float Uab = data1[24];
            float Ubc = data1[25];
            float Uca = data1[26];

            float CosFiSignAdv = Math.Abs(data1[35]);
            float CosFiSignDeg = Math.Abs(data1[37]);

            // Example: I2n = 0 gives Imin 5, so minimumCurrent = 0.05, while I2n = 1 gives 0.01.
            // U2n = 0 gives minimumVoltage 100 * 0.05 = 5; any other U2n gives 400 * 0.05 = 20.
            // With I2n = 1, Ia = 0.005 adds the phase A reason.
            int Imin = I2n == 0 ? 5 : 1;
            int Umin = U2n == 0 ? 100 : 400;

            float minimumCurrent = Imin * 0.01f;
            float minimumVoltage = Umin * 0.05f;

            string strReason = "";

            if (Ia < minimumCurrent)
            {
                strReason += "Малый ток фазы А \r\n";
                hasBlock = true;
            }
            if (Ic < minimumCurrent)
            {
                strReason += "Малый ток фазы С \r\n";
                hasBlock = true;
            }
            if (Uab < minimumVoltage)
            {
                strReason += "Малое напряжение AB \r\n";
                hasBlock = true;
            }
            if (Ubc < minimumVoltage)
            {
                strReason += "Малое напряжение BC \r\n";
                hasBlock = true;
            }
            // Both magnitudes must be under 0.0001 for this reason to apply; a small value in only
            // one of them does not block. This reason is added last and has no trailing line
            // break.
            if (CosFiSignAdv < 0.0001f && CosFiSignDeg < 0.0001f)
            {
                strReason += "Малая мощность";
                hasBlock = true;
            }

            // When no check fails, IsBlocked is cleared but BlockedTooltip keeps the text from the
            // last blocked call.
            if (hasBlock)
            {
                poSign.IsBlocked = true;
                poSign.BlockedTooltip = strReason;
            }
            else
            {
                poSign.IsBlocked = false;
            }
        }

        /// <summary>
        /// Polls the device once and pushes the results into the signs and the oscillogram list.
        /// Returns false when a read yields null (secondary or primary values, pickup bits, count
        /// or oscillogram list), and true otherwise, including the early exits for an empty device
        /// or an active download. The memory map must be an MMIris120, or the cast below throws.
        /// The 10 ms sleeps block the calling thread for at least 40 ms per call.
        /// </summary>
        public bool Update(int I2n, int U2n, List<string> DiNameList, string devName, string devSN)
        {
            // parent may still be null here, and the null-conditional skips the call. The rebuild
            // at the end still dereferences parent through UpdateOscIsDownloadedFlag.
            parent?.NotifierRes();

            bool puskOsc = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetProcessPuskOscill();
            System.Threading.Thread.Sleep(10);
            // Settings 13 and 14 are read as booleans (any value above 0 is true) into
            // isUScopeLinear and isIScopeFull. These choose how the current and voltage readings
            // below are combined.
            bool isUScopeLinear = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUst(13) > 0;
            System.Threading.Thread.Sleep(10);
            bool isIScopeFull = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUst(14) > 0;
            System.Threading.Thread.Sleep(10);
            PuskOscill = puskOsc;
            System.Threading.Thread.Sleep(10);

            // A null array means the read failed, and the poll stops before any sign is changed;
            // PuskOscill has already been updated by then.
            float[] aos = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSSecondary();
            if (aos == null)
            {
                return false;
            }

            float[] aosPrimary = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSPrimary();
            if (aosPrimary == null)
            {
                return false;
            }

            bool[] poOsc = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetPOOsc();
            // Read before the poOsc null check, so the cast and this read happen even when the
            // pickup bits are missing.
            int cosFiBlock = ((MMIris120)Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)).GetCosFiBlockReason();
            if (poOsc == null)
            {
                return false;
            }

            // After each case the pickup array from GetPOOsc is indexed by NumBitPo, so it must
            // hold at least 21 entries for the bits up to 20 used in ReinitSettings.
            for (int i = 0; i < PoOsc.Count(); i++)
            {
                switch ((IdPoIris120)PoOsc[i].NumBitPo)
                {
                    case IdPoIris120.IMax:
                        // With isIScopeFull the largest of Ia, Ib and Ic (elements 17, 18, 20) is
                        // shown; otherwise the larger of Ia and Ic is shown. Example: Ia 4.8, Ib
                        // 5.1, Ic 4.9 gives 5.1 with the flag and 4.9 without it. IMin shows the
                        // same maximum.
                        PoOsc[i].CurValueSign = isIScopeFull ? Math.Max(Math.Max(aos[17], aos[18]), aos[20]) : Math.Max(aos[17], aos[20]);
                        break;
                    case IdPoIris120.IMin:
                        PoOsc[i].CurValueSign = isIScopeFull ? Math.Max(Math.Max(aos[17], aos[18]), aos[20]) : Math.Max(aos[17], aos[20]);
                        break;
                    case IdPoIris120.I0Max:
                        PoOsc[i].CurValueSign = aos[28];
                        // 3I0max is hidden unless the full current scheme is on, but its value is
                        // refreshed either way.
                        if (!isIScopeFull)
                        {
                            PoOsc[i].IsVisible = false;
                        }
                        else
                        {
                            PoOsc[i].IsVisible = true;
                        }

                        break;
                    case IdPoIris120.UMax:
                        // With isUScopeLinear the largest of elements 21 to 23 is used; otherwise
                        // the larger of elements 24 and 25 is used, which SetCosFiBlockReason
                        // reads as Uab and Ubc.
                        PoOsc[i].CurValueSign = isUScopeLinear ? Math.Max(Math.Max(aos[21], aos[22]), aos[23]) : Math.Max(aos[24], aos[25]);
                        break;
                    case IdPoIris120.UMin:
                        PoOsc[i].CurValueSign = isUScopeLinear ? Math.Max(Math.Max(aos[21], aos[22]), aos[23]) : Math.Max(aos[24], aos[25]);
                        break;
                    case IdPoIris120.U0Max:
                        PoOsc[i].CurValueSign = aos[27];
                        break;
                    case IdPoIris120.I2Max:
                        PoOsc[i].CurValueSign = aos[56];
                        break;
                    case IdPoIris120.U2Max:
                        PoOsc[i].CurValueSign = aos[57];
                        break;
                    case IdPoIris120.PMax:
                        PoOsc[i].CurValueSign = aos[39];
                        break;
                    case IdPoIris120.PMin:
                        PoOsc[i].CurValueSign = aos[39];
                        break;
                    case IdPoIris120.QMax:
                        PoOsc[i].CurValueSign = aos[40];
                        break;
                    case IdPoIris120.QMin:
                        PoOsc[i].CurValueSign = aos[40];
                        break;
                    case IdPoIris120.SMax:
                        PoOsc[i].CurValueSign = aos[41];
                        break;
                    case IdPoIris120.SMin:
                        PoOsc[i].CurValueSign = aos[41];
                        break;
                    case IdPoIris120.CosFi:
                        // The sign shows the magnitude, so a negative cos value displays as
                        // positive. Its block state is recomputed on every poll.
                        PoOsc[i].CurValueSign = Math.Abs(aos[42]);
                        SetCosFiBlockReason(cosFiBlock, PoOsc[i], aos, I2n, U2n);
                        break;
                    case IdPoIris120.FMax:
                        PoOsc[i].CurValueSign = aos[34];
                        // The comparison with 0 is exact: only a zero frequency blocks the sign,
                        // and any nonzero reading, however small, unblocks it.
                        PoOsc[i].IsBlocked = PoOsc[i].CurValueSign == 0;
                        break;
                    case IdPoIris120.FMin:
                        PoOsc[i].CurValueSign = aos[34];
                        PoOsc[i].IsBlocked = PoOsc[i].CurValueSign == 0;
                        break;
                    default:
                        break;
                }
                // Delta signs fall through to default, so for them only this pickup state is
                // refreshed.
                PoOsc[i].Po = poOsc[PoOsc[i].NumBitPo];
            }

            // Uses the same mapping as the loop above, but reads from aosPrimary.
            for (int i = 0; i < PoOscPrimary.Count(); i++)
            {
                switch ((IdPoIris120)PoOscPrimary[i].NumBitPo)
                {
                    case IdPoIris120.IMax:
                        PoOscPrimary[i].CurValueSign = isIScopeFull ? Math.Max(Math.Max(aosPrimary[17], aosPrimary[18]), aosPrimary[20]) : Math.Max(aosPrimary[17], aosPrimary[20]);
                        break;
                    case IdPoIris120.IMin:
                        PoOscPrimary[i].CurValueSign = isIScopeFull ? Math.Max(Math.Max(aosPrimary[17], aosPrimary[18]), aosPrimary[20]) : Math.Max(aosPrimary[17], aosPrimary[20]);
                        break;
                    case IdPoIris120.I0Max:
                        PoOscPrimary[i].CurValueSign = aosPrimary[28];
                        if (!isIScopeFull)
                        {
                            PoOscPrimary[i].IsVisible = false;
                        }
                        else
                        {
                            PoOscPrimary[i].IsVisible = true;
                        }

                        break;
                    case IdPoIris120.UMax:
                        PoOscPrimary[i].CurValueSign = isUScopeLinear ? Math.Max(Math.Max(aosPrimary[21], aosPrimary[22]), aosPrimary[23]) : Math.Max(aosPrimary[24], aosPrimary[25]);
                        break;
                    case IdPoIris120.UMin:
                        PoOscPrimary[i].CurValueSign = isUScopeLinear ? Math.Max(Math.Max(aosPrimary[21], aosPrimary[22]), aosPrimary[23]) : Math.Max(aosPrimary[24], aosPrimary[25]);
                        break;
                    case IdPoIris120.U0Max:
                        PoOscPrimary[i].CurValueSign = aosPrimary[27];
                        break;
                    case IdPoIris120.I2Max:
                        PoOscPrimary[i].CurValueSign = aosPrimary[56];
                        break;
                    case IdPoIris120.U2Max:
                        PoOscPrimary[i].CurValueSign = aosPrimary[57];
                        break;
                    case IdPoIris120.PMax:
                        // Example: aosPrimary[39] = 12500 becomes 12.5, shown against the sign's
                        // кВт unit; Q and S are scaled the same way.
                        PoOscPrimary[i].CurValueSign = aosPrimary[39] / 1000;
                        break;
                    case IdPoIris120.PMin:
                        PoOscPrimary[i].CurValueSign = aosPrimary[39] / 1000;
                        break;
                    case IdPoIris120.QMax:
                        PoOscPrimary[i].CurValueSign = aosPrimary[40] / 1000;
                        break;
                    case IdPoIris120.QMin:
                        PoOscPrimary[i].CurValueSign = aosPrimary[40] / 1000;
                        break;
                    case IdPoIris120.SMax:
                        PoOscPrimary[i].CurValueSign = aosPrimary[41] / 1000;
                        break;
                    case IdPoIris120.SMin:
                        PoOscPrimary[i].CurValueSign = aosPrimary[41] / 1000;
                        break;
                    case IdPoIris120.CosFi:
                        PoOsc[i].CurValueSign = Math.Abs(aos[42]);
                        SetCosFiBlockReason(cosFiBlock, PoOsc[i], aos, I2n, U2n);
                        break;
                    default:
                        break;
                }
                // Primary signs take their pickup state from the same poOsc array, so bits 9 to 14
                // must be present in it.
                PoOscPrimary[i].Po = poOsc[PoOscPrimary[i].NumBitPo];
            }

            int duration = 0;
            // Two registers from address 592 form one 32-bit value, with the first register as the
            // low half. Example: {0x86A0, 0x0001} gives 100000, so DurationOscill becomes 100.0. A
            // failed or short read leaves duration at 0.
            ushort[] test = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadRegisters(592, 2);
            if (test != null && test.Length == 2)
            {
                duration = test[0] | (test[1] << 16);
            }
            DurationOscill = (double)duration / 1000.0;

            UpdatePoOsc();

            // Считывание списка осциллограмм
            ushort? count = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadCountOscill();
            // A null count is a failed read. A count of 0 while CountOscil is also 0 leaves the
            // list as it is. If the device drops from some count to 0, the code continues and
            // rebuilds an empty list.
            if (count == null)
            {
                return false;
            }
            else if (count == 0 && CountOscil == 0)
            {
                return true;
            }

            CountOscil = (ushort)count;
            // Requests CountOscil entries starting at 0, passing the version flag and DiNameList
            // through to the memory map.
            List<OscillInfomations> oscillInfos = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetOscillsList(CountOscil,0, Global.IsNewVer105, DiNameList);
            if(oscillInfos == null)
            {
                return false;
            }

            // While any oscillogram is being downloaded the list is not rebuilt, so the
            // downloading item and its progress stay in place. The count and sign values have
            // already been updated by this point.
            for (int i = 0; i < OscillsInfo.Count; ++i)
            {
                if (OscillsInfo[i].IsStartDonwloadOsc)
                {
                    return true;
                }
            }

            // Selection survives the rebuild: the currently selected items are collected first and
            // then matched below by creation time.
            List<M5_Oscill> oscsLocal = new List<M5_Oscill>();
            foreach (M5_Oscill oscill in OscillsInfo)
            {
                if (oscill.IsSelected)
                {
                    oscsLocal.Add(oscill);
                }
            }

            ObservableCollection<M5_Oscill> oscillsInfoTemp = new ObservableCollection<M5_Oscill>();
            uint oscidx = 0;
            // The device list is walked from its end, so its last entry gets display index 1.
            // Example: three entries at device positions 0, 1 and 2 get indexes 3, 2 and 1.
            for (int i = oscillInfos.Count-1; i >= 0; --i)
            {
                oscidx += 1;
                M5_Oscill oscill = new M5_Oscill(oscidx, oscillInfos[i].oscNum, "Осциллограмма " + oscillInfos[i].oscNum, (float)oscillInfos[i].durationOsc, oscillInfos[i].dateTimeFile, oscillInfos[i].reasonStr, oscillInfos[i].reasonStrShort, devName, devSN);

                // попробуем найти в старом, чтобы отметить IsSelected
                bool isSel = false;
                foreach (M5_Oscill oscOld in oscsLocal)
                {
                    // Matching uses only the file date-time, not oscNum.
                    if (oscillInfos[i].dateTimeFile == oscOld.GetCreateTimeOsc())
                    {
                        isSel = true;
                        break;
                    }
                }
                oscill.IsSelected = isSel;

                oscillsInfoTemp.Add(oscill);
            }
            // The new collection is registered with WPF on the UI thread before it is published,
            // so later changes from worker threads share _collectionOfObjectsSync.
            Application.Current.Dispatcher.Invoke(() =>
            {
                BindingOperations.EnableCollectionSynchronization(oscillsInfoTemp, _collectionOfObjectsSync);
            });
            // The swap takes the same lock as addOscillInfo, Clear and UpdateOscIsDownloadedFlag,
            // so it does not overlap with them.
            lock (_collectionOfObjectsSync)
            {
                OscillsInfo = oscillsInfoTemp;
            }

            // Download flags are computed after the swap, so every new entry reflects the files
            // currently on disk.
            UpdateOscIsDownloadedFlag();

            return true;
        }

        /// <summary>
        /// Needs SetParent first, because parent is used without a null check. An entry counts as
        /// downloaded when a .cfg file named by its NameOscForPk exists in the directory returned
        /// by GetPathReg.
        /// </summary>
        public void UpdateOscIsDownloadedFlag()
        {
            string pathdir = parent.GetPathReg();
            // Проверяем скачана ли осциллограмма
            lock (_collectionOfObjectsSync)
            {
                foreach (M5_Oscill oscill in OscillsInfo)
                {
                    if (File.Exists($"{pathdir}{Path.DirectorySeparatorChar}{oscill.NameOscForPk}.cfg"))
                    {
                        oscill.IsDownloaded = true;
                    }
                    else
                    {
                        oscill.IsDownloaded = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the device reports an access level above 0. Otherwise it asks parent
        /// to authorize and returns false only when that call returns false. With no parent, null
        /// == false is false, so the method returns true.
        /// </summary>
        private bool checkedPass()
        {
            byte? access = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess();
            if ((access == null) || (access <= 0))
            {
                if(parent?.startAuthorization() == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stores the owner model used at the start of Update, for the registry path in
        /// UpdateOscIsDownloadedFlag, and for authorization in checkedPass.
        /// </summary>
        public void SetParent(BaseIrisModelView irisModel)
        {
            this.parent = irisModel;
        }

        private ModelSetting PoFlagsOsc_;
        private ModelSetting OscLength_;
        private ModelSetting oscD_;
        private ModelSetting listChannels_;
        private bool puskOscill_;
        private ushort countOscil_;
        private ObservableCollection<M5_Oscill> oscillsInfo_;
        /// <summary>
        /// Single lock shared with WPF through EnableCollectionSynchronization for every
        /// OscillsInfo collection. It is also taken by the methods that add to, clear, swap or scan
        /// the list.
        /// </summary>
        private readonly object _collectionOfObjectsSync = new object();
        private double durationOscills_;
        private BaseIrisModelView parent;

        /// <summary>
        /// Initialized at declaration, before the constructor body runs, so ReinitSettings can add
        /// to PoOsc from the constructor.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoOsc_ = new SortableObservableCollection<M4_PoSign>();
        private SortableObservableCollection<M4_PoSign> PoOscViewed_ = new SortableObservableCollection<M4_PoSign>();
        private SortableObservableCollection<M4_PoSign> PoOscPrimary_ = new SortableObservableCollection<M4_PoSign>();
        private SortableObservableCollection<M4_PoSign> PoOscPrimaryViewed_ = new SortableObservableCollection<M4_PoSign>();
    }
}
