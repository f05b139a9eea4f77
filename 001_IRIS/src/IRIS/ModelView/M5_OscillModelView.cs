/*
 * Builds and refreshes the data behind an oscillograph settings and recordings screen for one
 * device. The constructor and ReinitSettings create ModelSetting objects from the device setting
 * table (IvaUst.GetSetting). They also fill two lists of trigger signs, one for secondary values
 * and one for primary values. Each sign carries a setpoint, a bit number into the trigger-state
 * array, and a shared flags setting. Update is polled with a device name and serial: it reads
 * measured values, trigger bits and the recording count through Global.modbusClient's memory map,
 * writes them onto the signs, and rebuilds the recording list. The recording list is shared with
 * background writers through one lock object registered with WPF collection synchronization.
 */
using IRIS.Model;
using IRIS.Utilites;
using Modbus;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static Modbus.MemoryMap.MemoryMapDevice;
using System.Windows.Media.Media3D;
using System.Collections.ObjectModel;
using IRIS.ModelView;

namespace IRIS.ModelView
{
    /// <summary>
    /// Every setter here raises a change notification through Notifier so that bound views re-read
    /// the value. The parent reference must be supplied through SetParent before any code that
    /// reads it runs.
    /// </summary>
    public class M5_OscillModelView : Notifier
    {
        /// <summary>
        /// Flags setting object that every trigger sign created in ReinitSettings receives as
        /// pPoFlagsDo; assigning a new object later does not reach signs that already exist.
        /// </summary>
        private ModelSetting PoFlagsOsc_;
        /// <summary>
        /// Setting built from table entry 153 in the constructor and exposed as OscLength.
        /// </summary>
        private ModelSetting OscLength_;
        /// <summary>
        /// Setting built from table entry 34 in the constructor and exposed as OscD.
        /// </summary>
        private ModelSetting oscD_;
        /// <summary>
        /// Setting built from table entry 37 in the constructor and exposed as ListChannels.
        /// </summary>
        private ModelSetting listChannels_;
        /// <summary>
        /// Last value read by Update from GetProcessPuskOscill.
        /// </summary>
        private bool puskOscill_;
        /// <summary>
        /// Recording count from the last successful ReadCountOscill in Update; a zero here together
        /// with a zero read lets Update skip the list refresh.
        /// </summary>
        private ushort countOscil_;
        /// <summary>
        /// Trigger signs whose current values Update fills from the secondary value array.
        /// </summary>
        SortableObservableCollection<M4_PoSign> PoOsc_ = new SortableObservableCollection<M4_PoSign>();
        /// <summary>
        /// Exposed for binding but not filled by any code in this class.
        /// </summary>
        SortableObservableCollection<M4_PoSign> PoOscViewed_ = new SortableObservableCollection<M4_PoSign>();
        /// <summary>
        /// Power trigger signs, added only when Global.IsNewVer105 is set; Update fills them from
        /// the primary value array.
        /// </summary>
        SortableObservableCollection<M4_PoSign> PoOscPrimary_ = new SortableObservableCollection<M4_PoSign>();
        /// <summary>
        /// Exposed for binding but not filled by any code in this class.
        /// </summary>
        SortableObservableCollection<M4_PoSign> PoOscPrimaryViewed_ = new SortableObservableCollection<M4_PoSign>();
        /// <summary>
        /// List of stored recordings; it is replaced as a whole by Update and appended to by
        /// addOscillInfo.
        /// </summary>
        private ObservableCollection<M5_Oscill> oscillsInfo_;
        /// <summary>
        /// Lock shared by every writer of the recording list; the same object is registered with
        /// BindingOperations, so WPF takes it while reading the list on the UI thread.
        /// </summary>
        private readonly object _collectionOfObjectsSync = new object();
        /// <summary>
        /// Owning view model; null until SetParent is called, and read by Update, checkedPass and
        /// the second version-gated block of ReinitSettings.
        /// </summary>
        BaseIrisModelView parent;
        /// <summary>
        /// Creates four settings from fixed table entries, each with its Min, Max, Step and
        /// Divider, and then builds the trigger sign lists.
        /// </summary>
        public M5_OscillModelView()
        {
            oscillsInfo_ = new ObservableCollection<M5_Oscill>();
            // BeginInvoke queues the registration on the UI dispatcher and returns at once, so the
            // registration finishes some time after the constructor returns.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(oscillsInfo_, _collectionOfObjectsSync);
            }));
            // One id variable is reused for each table lookup; each ModelSetting is given the same
            // id it was looked up with, so the id and its limits stay paired.
            int id = 34;
            MemoryMapDevice.SettingsNew settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            oscD_ =  new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider);
            id = 37;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            listChannels_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider);
            id = 32;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            PoFlagsOsc_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider);
            id = 153;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            OscLength_ = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider);
            // Called last because the signs take PoFlagsOsc, which must already hold the setting
            // created from entry 32.
            ReinitSettings();
        }

        /// <summary>
        /// Empties both sign lists and fills them again. Six signs always go into PoOsc. With
        /// Global.IsNewVer105, two more signs go into PoOsc and six power signs go into
        /// PoOscPrimary. A second version-gated block then adds five signs that each hold two
        /// settings. Calling it again gives the same contents, because the lists are cleared first.
        /// </summary>
        public void ReinitSettings()
        {
            // Sets the sort key and direction the sortable collection uses; the NumSIgnForView
            // values below set the order, not the order of the Add calls.
            PoOsc.SortingSelector = x => x.NumSIgnForView;
            PoOsc.Ascending = true;

            // Clears in place rather than replacing the collections, so bindings to PoOsc and
            // PoOscPrimary keep the same objects.
            if (PoOsc != null && PoOsc.Count > 0)
            {
                PoOsc.Clear();
            }   
            if (PoOscPrimary != null && PoOscPrimary.Count > 0)
            {
                PoOscPrimary.Clear();
            }

            int id = 85;
            MemoryMapDevice.SettingsNew settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            // The setpoint shows the setting limits for its table entry; NumBitPo picks the
            // element of the GetPOOsc array that Update copies into this sign's Po.
            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "Imax = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = (int)MemoryMapDevice.IdPo.ImaxOcs,
                Tip = "Срабатывает при превышении действующим значением любого из подключенных фазных токов уставки",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 1
            });

            id = 87;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "Imin = ",
                SignBigLittle = "≤",
                Dimenshion = "А",
                NumBitPo = (int)MemoryMapDevice.IdPo.IminOsc,
                Tip = "Срабатывает при снижении действующего значения всех подключенных фазных токов ниже уставки",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 2
            });

            id = 86;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "3I0max = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = (int)MemoryMapDevice.IdPo.I0Ocs,
                Tip = "Срабатывает при превышении действующим значением тока нулевой последовательности уставки",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 3,
            });

            id = 90;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "Umax = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = (int)MemoryMapDevice.IdPo.UmaxOcs,
                Tip = "Срабатывает при превышении действующим значением любого подключенного линейного или фазного напряжения уставки",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 6,
            });

            id = 91;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "Umin = ",
                SignBigLittle = "≤",
                Dimenshion = "В",
                NumBitPo = (int)MemoryMapDevice.IdPo.UminOcs,
                Tip = "Срабатывает при снижении действующего значения всех подключенных линейных или фазных напряжений ниже уставки",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 7,
            });

            id = 95;
            settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
            PoOsc.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "3U0max = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = (int)MemoryMapDevice.IdPo.U0Ocs,
                Tip = "Срабатывает при превышении действующим значением напряжения нулевой последовательности уставки",
                pPoFlagsDo = PoFlagsOsc,
                NumSIgnForView = 8,
            });

            // I2max and U2max go into the secondary list; Pmax through Smin go into the primary
            // list, where Update divides their readings by 1000.
            if (Global.IsNewVer105)
            {
                id = 144;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                PoOsc.Add(new M4_PoSign()
                {
                    GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "I2max = ",
                    SignBigLittle = "≥",
                    Dimenshion = "А",
                    NumBitPo = (int)MemoryMapDevice.IdPo.I2Ocs,
                    Tip = "Срабатывает при превышении действующим значением тока обратной последовательности уставки",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 4,
                });

                id = 146;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                // This sign uses view order 9, and so do the five signs in the next block, so
                // their relative order depends on how the collection sorts equal keys.
                PoOsc.Add(new M4_PoSign()
                {
                    GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "U2max = ",
                    SignBigLittle = "≥",
                    Dimenshion = "В",
                    NumBitPo = (int)MemoryMapDevice.IdPo.U2Ocs,
                    Tip = "Срабатывает при превышении действующим значением напряжения обратной последовательности уставки",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 9,
                });

                id = 147;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                // Power signs go into the primary list only; Update reads them from GetAOSPrimary,
                // where values are divided by 1000 to match the кВт, квар and кВА units shown.
                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "Pmax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "кВт",
                    NumBitPo = (int)MemoryMapDevice.IdPo.PMAXOsc,
                    Tip = "Срабатывает при превышении значением трехфазной активной мощности уставки",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 10,
                });

                id = 148;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "Pmin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "кВт",
                    NumBitPo = (int)MemoryMapDevice.IdPo.PMINOsc,
                    Tip = "Срабатывает при снижении значения трехфазной активной мощности ниже уставки",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 11,
                });

                id = 149;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "Qmax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "квар",
                    NumBitPo = (int)MemoryMapDevice.IdPo.QMAXOsc,
                    Tip = "Срабатывает при превышении значением трехфазной реактивной мощности уставки",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 12,
                });

                id = 150;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "Qmin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "квар",
                    NumBitPo = (int)MemoryMapDevice.IdPo.QMINOsc,
                    Tip = "Срабатывает при снижении значения трехфазной реактивной мощности ниже уставки",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 13,
                });

                id = 151;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "Smax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "кВА",
                    NumBitPo = (int)MemoryMapDevice.IdPo.SMAXOsc,
                    Tip = "Срабатывает при превышении значением трехфазной полной мощности уставки",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 14,
                });

                id = 152;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                PoOscPrimary.Add(new M4_PoSign()
                {
                    GranSignPo = new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider), Name = "Smin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "кВА",
                    NumBitPo = (int)MemoryMapDevice.IdPo.SMINOsc,
                    Tip = "Срабатывает при снижении значения трехфазной полной мощности ниже уставки",
                    pPoFlagsDo = PoFlagsOsc,
                    NumSIgnForView = 15,
                });
            }

            // The signs in this block read parent.IsHaveUpdate, so the parent given to SetParent
            // must be present whenever this block runs.
            if (Global.IsNewVer105)
            {
                id = 165;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                int id2 = 166;
                MemoryMapDevice.SettingsNew settings2 = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id2);

                // The cos sign has no single setpoint; its two DopSettings are a trip value and a
                // return value, and its tip text requires the trip value to be smaller than the
                // return value.
                PoOsc.Add(new M4_PoSign()
                {
                    DopSettings = new ObservableCollection<ModelSetting>()
                    {
                        new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "Срабатывание"),
                        new ModelSetting(id2, settings2.Min, settings2.Max, settings2.Step, settings2.Divider, false, "Возврат"),
                    },
                    
                    Name = "|COSmin| =",
                    Dimenshion = "",
                    NumBitPo = (int)MemoryMapDevice.IdPo.COSosd,
                    Tip = "Срабатывает при снижении модуля коэффициента мощности ниже уставки. Работает с регулируемой уставкой на возврат. Уставка срабатывания должна быть меньше уставки возврата.",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = true,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleUstBolsheRavno = false,
                    IsCosValue = true,
                    IsBlockedVisible = true,
                    IsVisiblePo = parent.IsHaveUpdate
                });

                id = 145;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                id2 = 159;
                settings2 = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id2);

                // Each of the four delta signs pairs a trip percentage (relative to the preceding
                // value) with a dead-zone percentage (relative to nominal), and hides its state
                // through IsVisibleSostPo = false.
                PoOsc.Add(new M4_PoSign()
                {
                    DopSettings = new ObservableCollection<ModelSetting>()
                    {
                        new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "Срабатывание") { Dimenshion = "%", ToolTip = "От предшествующего значения параметра"}, 
                        new ModelSetting(id2, settings2.Min, settings2.Max, settings2.Step, settings2.Divider, false, "Зона\nнечувствительности") { Dimenshion = "%", ToolTip = "От номинального значения"}, 
                    },
                    
                    Name = "dImax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "%",
                    NumBitPo = (int)MemoryMapDevice.IdPo.dImaxOcs,
                    Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) фазных токов уставки. При превышении уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false,
                    IsVisiblePo = parent.IsHaveUpdate
                });

                id = 157;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                id2 = 161;
                settings2 = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id2);


                PoOsc.Add(new M4_PoSign()
                {
                    DopSettings = new ObservableCollection<ModelSetting>()
                    {
                        new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "Срабатывание") { Dimenshion = "%", ToolTip = "От предшествующего значения параметра"},
                        new ModelSetting(id2, settings2.Min, settings2.Max, settings2.Step, settings2.Divider, false, "Зона\nнечувствительности") { Dimenshion = "%", ToolTip = "От номинального значения"}
                    },
                   
                    Name = "dI2max = ",
                    Dimenshion = "%",
                    NumBitPo = (int)MemoryMapDevice.IdPo.dI2Ocs,
                    Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока обратной последовательности уставки. При превышении уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false,
                    IsVisiblePo = parent.IsHaveUpdate
                });

                id = 158;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);
                id2 = 162;
                settings2 = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id2);

                PoOsc.Add(new M4_PoSign()
                {
                    DopSettings = new ObservableCollection<ModelSetting>()
                    {
                        new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "Срабатывание") { Dimenshion = "%", ToolTip = "От предшествующего значения параметра"},
                        new ModelSetting(id2, settings2.Min, settings2.Max, settings2.Step, settings2.Divider, false, "Зона\nнечувствительности") { Dimenshion = "%" , ToolTip = "От номинального значения"}
                    },
                    
                    Name = "d3I0max =",
                    Dimenshion = "%",
                    NumBitPo = (int)MemoryMapDevice.IdPo.d3I0Ocs,
                    Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока нулевой последовательности уставки. При превышении уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false,
                    IsVisiblePo = parent.IsHaveUpdate
                });

                id = 156;
                settings = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id);

                id2 = 160;
                settings2 = Modbus.MemoryMap.MemoryMapDevice.IvaUst.GetSetting(id2);
                PoOsc.Add(new M4_PoSign()
                {
                    DopSettings = new ObservableCollection<ModelSetting>()
                    {
                        new ModelSetting(id, settings.Min, settings.Max, settings.Step, settings.Divider, false, "Срабатывание") { Dimenshion = "%", ToolTip = "От предшествующего значения параметра"},
                        new ModelSetting(id2, settings2.Min, settings2.Max, settings2.Step, settings2.Divider, false, "Зона\nнечувствительности") { Dimenshion = "%", ToolTip = "От номинального значения"}
                    },
                    Name = "dUmax = ",
                    Dimenshion = "%",
                    NumBitPo = (int)MemoryMapDevice.IdPo.dUOcs,
                    Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) напряжений уставки. При превышении уставки срабатывания в зоне нечувствительности (процент от номинального напряжения прибора), пусковой орган не срабатывает",
                    pPoFlagsDo = PoFlagsOsc,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false,
                    IsVisiblePo = parent.IsHaveUpdate
                });
            }
        }

        /// <summary>
        /// Replacing the collection raises PoOsc, so bindings switch to the new object;
        /// ReinitSettings and Update keep using whatever object the property holds at call time.
        /// </summary>
        public SortableObservableCollection<M4_PoSign> PoOsc
        {
            get => PoOsc_;
            set { PoOsc_ = value; NotifyPropertyChangedNew("PoOsc"); }
        }

        public SortableObservableCollection<M4_PoSign> PoOscViewed
        {
            get => PoOscViewed_;
            set { PoOscViewed_ = value; NotifyPropertyChangedNew("PoOscViewed"); }
        }

        public SortableObservableCollection<M4_PoSign> PoOscPrimary
        {
            get => PoOscPrimary_;
            set { PoOscPrimary_ = value; NotifyPropertyChangedNew("PoOscPrimary"); }
        }

        public SortableObservableCollection<M4_PoSign> PoOscPrimaryViewed
        {
            get => PoOscPrimaryViewed_;
            set { PoOscPrimaryViewed_ = value; NotifyPropertyChangedNew("PoOscPrimaryViewed"); }
        }

        /// <summary>
        /// Unlike the other setters, this one notifies through NotifyPropertyChanged rather than
        /// NotifyPropertyChangedNew.
        /// </summary>
        public ModelSetting PoFlagsOsc
        {
            get
            {
                return PoFlagsOsc_;
            }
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
                OscLength_ = value; NotifyPropertyChangedNew("OscLength");
            }
        }

        public ModelSetting OscD
        {
            get => oscD_;
            set    {   oscD_ = value; NotifyPropertyChangedNew("OscD");   }
        }

        public ModelSetting ListChannels
        {
            get =>   listChannels_;
            set    {   listChannels_ = value; NotifyPropertyChangedNew("ListChannels");   }
        }

        /// <summary>
        /// Set by Update on every poll from the device flag, before the value arrays are read, so
        /// it is refreshed even when a later read fails.
        /// </summary>
        public bool PuskOscill
        {
            get
            {
                return puskOscill_;
            }
            set
            {
                puskOscill_ = value; NotifyPropertyChangedNew("PuskOscill");
            }
        }

        /// <summary>
        /// Raises a change under the name "PoOscFilter" so that anything bound to that name
        /// re-reads after Update has written new values onto the signs.
        /// </summary>
        private void UpdatePoOsc()
        {
            NotifyPropertyChanged("PoOscFilter");
        }

        /// <summary>
        /// Update writes this only after a non-null count read that is not a double zero.
        /// </summary>
        public ushort CountOscil { get => countOscil_; set { countOscil_ = value; NotifyPropertyChangedNew("CountOscil"); } }
        /// <summary>
        /// Setting this replaces the whole list; Update does it under _collectionOfObjectsSync
        /// after registering the new list for synchronization, so a new list supplied from
        /// elsewhere needs the same registration.
        /// </summary>
        public ObservableCollection<M5_Oscill> OscillsInfo {
            get => oscillsInfo_;
            set
            {
                oscillsInfo_ = value;
                NotifyPropertyChangedNew("OscillsInfo");
            }
        }

        /// <summary>
        /// Builds one recording entry and appends it under the shared lock, so calls from a
        /// background thread do not race with the list swap in Update.
        /// </summary>
        public void addOscillInfo(uint idx, uint id, string name, float duration, DateTime creatTimeOsc, string reason, string reasonShort, string devName, string devSN)
        {
            M5_Oscill m5_Oscill = new M5_Oscill(idx, id, name, duration, creatTimeOsc, reason,reasonShort, devName, devSN);
            lock(_collectionOfObjectsSync)
            {
                OscillsInfo.Add(m5_Oscill);
            }
        }

        /// <summary>
        /// Clears the download percentage and flag on every entry; once no entry has
        /// IsStartDonwloadOsc set, Update stops returning early and may replace the list again. The
        /// loop takes no lock.
        /// </summary>
        public void ResetOscillInfoPercentDown()
        {
            foreach (M5_Oscill m5_Oscill in OscillsInfo)
            {
                m5_Oscill.PercentDownload = 0;
                m5_Oscill.IsStartDonwloadOsc = false;  
            }
        }

        /// <summary>
        /// On an empty list the loop body never runs; otherwise the first pass clears the list
        /// under the lock, Count becomes 0, and the loop ends.
        /// </summary>
        public  void Clear()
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
        /// Always reports success and touches no state.
        /// </summary>
        public bool UpdateSettings()
        {
            return true;
        }

        /// <summary>
        /// Polls the device once. It returns false as soon as any read (secondary values, primary
        /// values, trigger bits, count or recording list) comes back null; fields written before
        /// that point keep their new values. It returns true when there are no recordings on either
        /// side, when a download is in progress, or after swapping in the rebuilt recording list.
        /// </summary>
        public bool Update(string devName, string devSN)
        {
            {
                // Skipped when no parent has been set.
                parent?.NotifierRes();
            }

            // Every read in this method goes to the memory map that GetMemMap returns for the same
            // device id.
            bool puskOscill = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetProcessPuskOscill();
            Thread.Sleep(10);
            // Setting 13 decides between phase and line voltages and setting 14 decides whether
            // phase B and 3I0 take part; any value above 0 counts as set.
            bool isModify1 = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetUst(13) > 0;
            Thread.Sleep(10);
            bool isModify2 = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetUst(14) > 0;
            Thread.Sleep(10);

            PuskOscill = puskOscill;

            Thread.Sleep(10);
            // Secondary values, indexed by IdReadSign, feed the PoOsc signs.
            float[] valMP = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetAOSSecondary();
            if (valMP == null)
            {
                return false;
            }
            // Primary values, indexed the same way, feed the PoOscPrimary signs.
            float[] valAP = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetAOSPrimary();
            if (valAP == null)
            {
                return false;
            }

            // One trip state per trigger, indexed by the NumBitPo value of each sign.
            bool[] po = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetPOOsc();
            if (po == null)
            {
                return false;
            }

            // Chooses each sign's current value by its trigger id; ids without a case keep their
            // previous CurValueSign, but every sign still gets its Po state below.
            for (int i = 0; i < PoOsc.Count; i++)
            {
                switch ((MemoryMapDevice.IdPo)PoOsc[i].NumBitPo)
                {
                    case MemoryMapDevice.IdPo.ImaxOcs: 
                        // With setting 14 set, this is the largest of IA, IB and IC; for example
                        // 5.1, 4.8 and 5.3 give 5.3. Without it only IA and IC are compared, so
                        // 5.1 and 5.3 still give 5.3 and IB is ignored.
                        PoOsc[i].CurValueSign= isModify2? Math.Max(Math.Max(valMP[(int)MemoryMapDevice.IdReadSign.IA1Cur], valMP[(int)MemoryMapDevice.IdReadSign.IB1Cur]), 
                            valMP[(int)MemoryMapDevice.IdReadSign.IC1Cur]) : 
                            Math.Max(valMP[(int)MemoryMapDevice.IdReadSign.IA1Cur], valMP[(int)MemoryMapDevice.IdReadSign.IC1Cur]);
                        break;
                    case MemoryMapDevice.IdPo.IminOsc:
                        // Imin shows the same largest current as Imax, not the smallest one.
                        PoOsc[i].CurValueSign = isModify2 ? Math.Max(Math.Max(valMP[(int)MemoryMapDevice.IdReadSign.IA1Cur], valMP[(int)MemoryMapDevice.IdReadSign.IB1Cur]), 
                            valMP[(int)MemoryMapDevice.IdReadSign.IC1Cur]) : 
                            Math.Max(valMP[(int)MemoryMapDevice.IdReadSign.IA1Cur], valMP[(int)MemoryMapDevice.IdReadSign.IC1Cur]);
                        break;
                    case MemoryMapDevice.IdPo.I0Ocs:
                        PoOsc[i].CurValueSign = valMP[(int)MemoryMapDevice.IdReadSign.I01Cur];
                        // 3I0 is shown only when setting 14 is set; the value is written either
                        // way.
                        if (!isModify2)
                        {
                            PoOsc[i].IsVisible = false;
                        }
                        else //Открыть
                        {
                            PoOsc[i].IsVisible = true;
                        }
                        break; 
                    case MemoryMapDevice.IdPo.UmaxOcs:
                        // With setting 13 set, this is the largest phase voltage of UA, UB and UC;
                        // otherwise it is the larger of the line voltages UAB and UBC, so UCA is
                        // not used.
                        PoOsc[i].CurValueSign = isModify1? Math.Max(Math.Max(valMP[(int)MemoryMapDevice.IdReadSign.UA1Cur], valMP[(int)MemoryMapDevice.IdReadSign.UB1Cur]), 
                            valMP[(int)MemoryMapDevice.IdReadSign.UC1Cur]) : 
                            Math.Max(valMP[(int)MemoryMapDevice.IdReadSign.UAB1Cur], valMP[(int)MemoryMapDevice.IdReadSign.UBC1Cur]);
                        break;
                    case MemoryMapDevice.IdPo.UminOcs:
                        PoOsc[i].CurValueSign = isModify1? Math.Max(Math.Max(valMP[(int)MemoryMapDevice.IdReadSign.UA1Cur], valMP[(int)MemoryMapDevice.IdReadSign.UB1Cur]), 
                            valMP[(int)MemoryMapDevice.IdReadSign.UC1Cur]) : Math.Max(valMP[(int)MemoryMapDevice.IdReadSign.UAB1Cur], 
                            valMP[(int)MemoryMapDevice.IdReadSign.UBC1Cur]);
                        break;
                    case MemoryMapDevice.IdPo.U0Ocs:
                        PoOsc[i].CurValueSign = valMP[(int)MemoryMapDevice.IdReadSign.U01Cur];
                        break;
                    case MemoryMapDevice.IdPo.I2Ocs:
                        PoOsc[i].CurValueSign = valMP[(int)MemoryMapDevice.IdReadSign.I21Cur];
                        break;
                    case MemoryMapDevice.IdPo.U2Ocs:
                        PoOsc[i].CurValueSign = valMP[(int)MemoryMapDevice.IdReadSign.U21Cur];
                        break;
                    case MemoryMapDevice.IdPo.PMAXOsc:
                        // Max and min power signs show the same raw reading; the secondary list
                        // gets no power signs from ReinitSettings, so these cases are reached only
                        // if such signs are added to PoOsc.
                        PoOsc[i].CurValueSign = valMP[(int)MemoryMapDevice.IdReadSign.Pin];
                        break;
                    case MemoryMapDevice.IdPo.PMINOsc:
                        PoOsc[i].CurValueSign = valMP[(int)MemoryMapDevice.IdReadSign.Pin];
                        break;
                    case MemoryMapDevice.IdPo.QMAXOsc:
                        PoOsc[i].CurValueSign = valMP[(int)MemoryMapDevice.IdReadSign.Qin];
                        break;
                    case MemoryMapDevice.IdPo.QMINOsc:
                        PoOsc[i].CurValueSign = valMP[(int)MemoryMapDevice.IdReadSign.Qin];
                        break;
                    case MemoryMapDevice.IdPo.SMAXOsc:
                        PoOsc[i].CurValueSign = valMP[(int)MemoryMapDevice.IdReadSign.Sin];
                        break;
                    case MemoryMapDevice.IdPo.SMINOsc:
                        PoOsc[i].CurValueSign = valMP[(int)MemoryMapDevice.IdReadSign.Sin];
                        break;
                    case MemoryMapDevice.IdPo.COSosd:
                        // Takes the magnitude, matching the |COSmin| label; for example a reading
                        // of -0.87 is shown as 0.87.
                        PoOsc[i].CurValueSign = Math.Abs(valMP[(int)MemoryMapDevice.IdReadSign.COSFi]);
                        break;
                }
                // The NumBitPo value must be a valid index into the po array, or this line throws.
                PoOsc[i].Po = po[PoOsc[i].NumBitPo];
            }

            // Same mapping as the secondary loop, but it reads the primary array.
            for (int i = 0; i < PoOscPrimary.Count; i++)
            {
                switch ((MemoryMapDevice.IdPo)PoOscPrimary[i].NumBitPo)
                {
                    case MemoryMapDevice.IdPo.ImaxOcs:
                        PoOscPrimary[i].CurValueSign = isModify2 ? Math.Max(Math.Max(valAP[(int)MemoryMapDevice.IdReadSign.IA1Cur], valAP[(int)MemoryMapDevice.IdReadSign.IB1Cur]), 
                            valAP[(int)MemoryMapDevice.IdReadSign.IC1Cur]) : 
                            Math.Max(valAP[(int)MemoryMapDevice.IdReadSign.IA1Cur], valAP[(int)MemoryMapDevice.IdReadSign.IC1Cur]);
                        break;
                    case MemoryMapDevice.IdPo.IminOsc:
                        PoOscPrimary[i].CurValueSign = isModify2 ? Math.Max(Math.Max(valAP[(int)MemoryMapDevice.IdReadSign.IA1Cur], valAP[(int)MemoryMapDevice.IdReadSign.IB1Cur]), valAP[(int)MemoryMapDevice.IdReadSign.IC1Cur]) : 
                            Math.Max(valAP[(int)MemoryMapDevice.IdReadSign.IA1Cur], valAP[(int)MemoryMapDevice.IdReadSign.IC1Cur]);
                        break;
                    case MemoryMapDevice.IdPo.I0Ocs:
                        PoOscPrimary[i].CurValueSign = valAP[(int)MemoryMapDevice.IdReadSign.I01Cur];
                        if (!isModify2)
                        {
                            PoOscPrimary[i].IsVisible = false;
                        }
                        else //Открыть
                        {
                            PoOscPrimary[i].IsVisible = true;
                        }
                        break;
                    case MemoryMapDevice.IdPo.UmaxOcs:
                        PoOscPrimary[i].CurValueSign = isModify1 ? Math.Max(Math.Max(valAP[(int)MemoryMapDevice.IdReadSign.UA1Cur], valAP[(int)MemoryMapDevice.IdReadSign.UB1Cur]),
                            valAP[(int)MemoryMapDevice.IdReadSign.UC1Cur]) : 
                            Math.Max(valAP[(int)MemoryMapDevice.IdReadSign.UAB1Cur], valAP[(int)MemoryMapDevice.IdReadSign.UBC1Cur]);
                        break;
                    case MemoryMapDevice.IdPo.UminOcs:
                        PoOscPrimary[i].CurValueSign = isModify1 ? Math.Max(Math.Max(valAP[(int)MemoryMapDevice.IdReadSign.UA1Cur], valAP[(int)MemoryMapDevice.IdReadSign.UB1Cur]), valAP[(int)MemoryMapDevice.IdReadSign.UC1Cur]) : 
                            Math.Max(valAP[(int)MemoryMapDevice.IdReadSign.UAB1Cur], valAP[(int)MemoryMapDevice.IdReadSign.UBC1Cur]);
                        break;
                    case MemoryMapDevice.IdPo.U0Ocs:
                        PoOscPrimary[i].CurValueSign = valAP[(int)MemoryMapDevice.IdReadSign.U01Cur];
                        break;
                    case MemoryMapDevice.IdPo.I2Ocs:
                        PoOscPrimary[i].CurValueSign = valAP[(int)MemoryMapDevice.IdReadSign.I21Cur];
                        break;
                    case MemoryMapDevice.IdPo.U2Ocs:
                        PoOscPrimary[i].CurValueSign = valAP[(int)MemoryMapDevice.IdReadSign.U21Cur];
                        break;
                    case MemoryMapDevice.IdPo.PMAXOsc:
                        // Scales to the displayed kilo-units; for example 12500 from the device is
                        // shown as 12.5 кВт.
                        PoOscPrimary[i].CurValueSign = valAP[(int)MemoryMapDevice.IdReadSign.Pin] / 1000.0f;
                        break;
                    case MemoryMapDevice.IdPo.PMINOsc:
                        PoOscPrimary[i].CurValueSign = valAP[(int)MemoryMapDevice.IdReadSign.Pin] / 1000.0f;
                        break;
                    case MemoryMapDevice.IdPo.QMAXOsc:
                        PoOscPrimary[i].CurValueSign = valAP[(int)MemoryMapDevice.IdReadSign.Qin] / 1000.0f;
                        break;
                    case MemoryMapDevice.IdPo.QMINOsc:
                        PoOscPrimary[i].CurValueSign = valAP[(int)MemoryMapDevice.IdReadSign.Qin] / 1000.0f;
                        break;
                    case MemoryMapDevice.IdPo.SMAXOsc:
                        PoOscPrimary[i].CurValueSign = valAP[(int)MemoryMapDevice.IdReadSign.Sin] / 1000.0f;
                        break;
                    case MemoryMapDevice.IdPo.SMINOsc:
                        PoOscPrimary[i].CurValueSign = valAP[(int)MemoryMapDevice.IdReadSign.Sin] / 1000.0f;
                        break;
                    case MemoryMapDevice.IdPo.COSosd:
                        PoOsc[i].CurValueSign = Math.Abs(valMP[(int)MemoryMapDevice.IdReadSign.COSFi]);
                        break;
                }
                PoOscPrimary[i].Po = po[PoOscPrimary[i].NumBitPo]; 
            }

            // Sent after both loops so that views re-read once all signs hold values from this
            // poll.
            UpdatePoOsc();

            ushort? countOSci = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).ReadCountOscill();
            // A failed count read leaves CountOscil and the recording list as they were.
            if (countOSci == null) { return false; }

            // Nothing was stored before and nothing is stored now, so the list is left alone.
            if (countOSci == 0 && CountOscil == 0)
            {
                return true;
            }

            CountOscil = countOSci.Value;



            // Asks for CountOscil records starting at 0, in the record layout chosen by
            // Global.IsNewVer105.
            var oscillsArr = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetOscillsList(CountOscil, 0, Global.IsNewVer105, null);
            if (oscillsArr == null)
            {
                return false;
            }

            //Прерывание
            for (int k = 0; k < OscillsInfo.Count; k++)
            {
                // An entry that is being downloaded holds state on its object; replacing the list
                // here would drop that state, so the refresh waits until
                // ResetOscillInfoPercentDown or the download clears the flag.
                if (OscillsInfo[k].IsStartDonwloadOsc)
                {//Идет отображение осцилограммы, не обновляем таблицу осциллограмм
                    return true;
                }
            }

            ObservableCollection<M5_Oscill> m5NewOsc;
            m5NewOsc = new ObservableCollection<M5_Oscill>();
            uint counter = 0;
            // Walks the array backwards, so display numbers run opposite to array order; with 3
            // records, index 2 becomes entry 1 and index 0 becomes entry 3.
            for (int i = oscillsArr.Count - 1; i >= 0; i--)
            {
                counter++;
                // Each entry takes its title from the device record number, not from the display
                // counter.
                M5_Oscill oscill = new M5_Oscill
                    (
                        counter, oscillsArr[i].oscNum, "Осциллограмма " + oscillsArr[i].oscNum.ToString(), (float)oscillsArr[i].durationOsc, oscillsArr[i].dateTimeFile,
                        oscillsArr[i].reasonStr, oscillsArr[i].reasonStrShort, devName, devSN
                        );
                m5NewOsc.Add(oscill);
            }

            // The swap is done under the same lock used for additions. The new collection is
            // registered for collection synchronization on the UI thread before it is swapped in.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Invoke blocks until the UI thread has registered the new list, so the
                // registration is in place before the list is swapped in.
                BindingOperations.EnableCollectionSynchronization(m5NewOsc, _collectionOfObjectsSync);
            }));
            lock (_collectionOfObjectsSync)
            {
                OscillsInfo = m5NewOsc;
            }

                return true;
        }

        /// <summary>
        /// Reads the access level; a null or non-positive level asks the parent to start
        /// authorization. It returns false only when a parent exists and startAuthorization returns
        /// false. With no parent, the comparison null == false is false, so the method returns
        /// true.
        /// </summary>
        private bool checkedPass()
        {
            {
                byte? access = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetAccess();
                if (access == null || access <= 0)
                {
                    if (parent?.startAuthorization() == false) { return false; }
                }
            }

            return true;
        }

        /// <summary>
        /// Stores the owner reference; this must happen before ReinitSettings runs its
        /// version-gated block and before the authorization fallback in checkedPass can reach the
        /// parent.
        /// </summary>
        public void SetParent(BaseIrisModelView irisModel)
        {
            parent = irisModel;
        }
    }
}
