/*
 * Builds the view model for one relay output of the device, chosen by an index from 0 to 3. The
 * constructor fetches that output's own settings from the device settings table, and
 * ReinitSettings builds two lists of M4_PoSign signalling items that can drive the output:
 * secondary current, voltage and cos items in PoDo, and primary power items in PoDoPrimary.
 * SetAllUstValues and UpdateSettings load setting values into these items by setting id.
 * UpdateData pushes live measurements, digital input states and trip flags into them.
 * UpdateSettings also keeps the "viewed" collections and check lists in step with each item's
 * checkbox, on the UI thread. The telecontrol command setting lives in a static field, so every
 * instance shares one object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using IRIS.Model;
using IRIS.Utilites;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using MemoryMapDevice = Modbus.MemoryMap.MemoryMapDevice;
using IdPo = Modbus.MemoryMap.MemoryMapDevice.IdPo;
using MMIrisBase = Modbus.MemoryMap.MemoryMapDevice.MMIrisBase;

namespace IRIS.ModelView.IrisBase
{
    /// <summary>
    /// Holds one output's settings and signalling items. The output is fixed by doIndex, which
    /// selects the setting ids in the int constructor and in ReinitSettings, the literal indices in
    /// SetAllUstValues, and the slice of the trip-flag array that UpdateData reads.
    /// </summary>
    public class M4_DoModelView_IrisBase : BaseModelView
    {
        /// <summary>
        /// дискретный выход реле защиты
        /// </summary>
        private Setting_Model DO_reset_;
        /// <summary>
        /// Only the int constructor builds this, from setting 107, 104, 105 or 106 for outputs 0 to
        /// 3. The parameterless constructor leaves it null. IsDoResetByDi reads its MaskValue, so
        /// the setter raises that notification as well.
        /// </summary>
        public Setting_Model DO_Reset
        {
            get => DO_reset_;
            set
            {
                DO_reset_ = value;
                NotifyPropertyChanged("DO_reset");
                // Raised here because IsDoResetByDi is computed from this property's MaskValue.
                NotifyPropertyChanged("IsDoResetByDi");
            }
        }

        /// <summary>
        /// Output index, 0 to 3 for the ids that exist in the tables below. ReinitSettings,
        /// InitRs485Setting, SetAllUstValues and UpdateData all read it. Setting DoIndex later does
        /// not rebuild the constructor-made settings. Only ReinitSettings re-reads it to pick new
        /// ids.
        /// </summary>
        private int doIndex = 0;
        public int DoIndex
        {
            get => doIndex;
            set
            {
                doIndex = value;
                NotifyPropertyChanged("DoIndex");
            }
        }

        

        /// <summary>
        /// Чек-листы сигнализации
        /// </summary>
        public List<PoDoCheckedModel> poDoCheckedList = new List<PoDoCheckedModel>();
        /// <summary>
        /// This class never adds entries to these lists. UpdateSettings only copies each entry's
        /// po.IsCheckedCheckbox into its isChecked flag: the first list for PoDo items, the second
        /// for PoDoPrimary items.
        /// </summary>
        public List<PoDoCheckedModel> poDoPrimaryCheckedList = new List<PoDoCheckedModel>();

        /// <summary>
        /// Сигнализации вторичные 
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoDo_ = new SortableObservableCollection<M4_PoSign>();

        /// <summary>
        /// PoDoViewed and PoDoPrimaryViewed are meant to hold only the ticked items of PoDo and
        /// PoDoPrimary. UpdateSettings adds and removes entries to keep them that way.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoDoViewed_ = new SortableObservableCollection<M4_PoSign>();
        /// <summary>
        /// Сигнализации первичные
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoDoPrimary_ = new SortableObservableCollection<M4_PoSign>();

        private SortableObservableCollection<M4_PoSign> PoDoPrimaryViewed_ = new SortableObservableCollection<M4_PoSign>();
        /// <summary>
        /// Измерения для дискретных выходов
        /// </summary>
        static int REAL_PO_COUNT = 19;
        private bool do_ = false;

        /// <summary>
        /// Bit i holds digital input i from the latest UpdateData call that had input data. Bits
        /// for inputs not present in that call keep their previous state.
        /// </summary>
        private int diStatesMask_ = 0;

        private bool di_ = false;

        /// <summary>
        /// Mirrors the dataDo argument of the latest UpdateData call that had non-null input data.
        /// </summary>
        public bool DOMon
        {
            get => do_;
            set {
                do_ = value;
                NotifyPropertyChangedNew("DOMon");
            }
        }
        /// <summary>
        /// Mirrors dataDi[0], the first digital input, from the latest UpdateData call.
        /// </summary>
        public bool DIMon
        {
            get => di_;
            set
            {
                di_ = value;
                NotifyPropertyChangedNew("DIMon");
            }
        }

        /// <summary>
        /// True when any input selected by DO_Reset.MaskValue is currently on. Example: inputs
        /// {true, false, true} give a mask of 5. A MaskValue of 4 gives 4 &amp; 5 = 4, so true; a
        /// MaskValue of 2 gives 0, so false. The setter stores nothing and only raises the
        /// notification so bindings re-read the getter.
        /// </summary>
        public bool IsDoResetByDi
        {
            get
            {
                if ((DO_Reset.MaskValue & diStatesMask_) != 0)
                    return true;
                else
                    return false;
            }   
            set
            {
                NotifyPropertyChangedNew("IsDoResetByDi");
            }
        }

        /// <summary>
        /// события выхода реле защиты
        /// </summary>
        private ModelSetting DoLog_;
        public ModelSetting DoLog
        {
            get => DoLog_;
            set
            {
                DoLog_ = value;
                NotifyPropertyChanged("DoLog");
            }
        }
        /// <summary>
        /// Тип импульса срабатывания
        /// </summary>
        private ModelSetting DoTtype_;
        public ModelSetting DoTtype
        {
            get => DoTtype_;
            set
            {
                DoTtype_ = value;
                NotifyPropertyChanged("DoTtype");
            }
        }
        /// <summary>
        ///  Тип импульса возврата
        /// </summary>
        private ModelSetting DoRType_;
        public ModelSetting DoRType
        {
            get => DoRType_;
            set
            {
                DoRType_ = value;
                NotifyPropertyChanged("DoRType");
            }
        }
        /// <summary>
        /// Инверсия реле
        /// </summary>
        private ModelSetting DoInv_;
        public ModelSetting DoInv
        {
            get => DoInv_;
            set
            {
                DoInv_ = value;
                NotifyPropertyChanged("DoInv");
            }
        }
        /// <summary>
        /// Дополнительная инверсия реле
        /// </summary>
        private ModelSetting DoInv2_;
        /// <summary>
        /// No constructor assigns this setting, so it stays null unless something outside sets it.
        /// </summary>
        public ModelSetting DoInv2
        {
            get => DoInv2_;
            set
            {
                DoInv2_ = value;
                NotifyPropertyChanged("DoInv2");
            }
        }

        /// <summary>
        /// Время работы при импульсе срабатывания
        /// </summary>
        private ModelSetting DoTTime_;
        public ModelSetting DoTTime
        {
            get => DoTTime_;
            set
            {
                DoTTime_ = value;
                NotifyPropertyChanged("DoTTime");
            }
        }
        /// <summary>
        /// Время работы при импульсе возврата
        /// </summary>
        private ModelSetting DoRTime_;
        public ModelSetting DoRTime
        {
            get => DoRTime_;
            set
            {
                DoRTime_ = value;
                NotifyPropertyChanged("DoRTime");
            }
        }

        /// <summary>
        /// The int constructor sets this true only for output 0. It forces IsVisibleDo to true
        /// whatever backpack type is chosen. Its setter raises IsVisibleDo rather than its own
        /// name, because that is the property bound to it.
        /// </summary>
        private bool isDO_default_ = false;
        public bool isDO_default
        {
            get => isDO_default_;
            set
            {
                isDO_default_ = value;
                NotifyPropertyChangedNew("IsVisibleDo");
            }
        }

        
        /// <summary>
        /// Backpack type code. BackPackHelper uses it to count the relay outputs, analog outputs
        /// and digital inputs the backpack provides. It is set through TypeRukzak or UpdateRukzak.
        /// </summary>
        private int typeRukzak_;

        public int TypeRukzak
        {
            get => typeRukzak_;
            set
            {
                // All four visibility properties are computed from this field, so each of them is
                // notified after it changes.
                typeRukzak_ = value;
                NotifyPropertyChangedNew("TypeRukzak");
                NotifyPropertyChangedNew("IsVisibleDo");
                NotifyPropertyChangedNew("IsVisibleAos");
                NotifyPropertyChangedNew("IsVisibleBpDi");
                NotifyPropertyChangedNew("IsVisibleBpDo");
            }
        }

        /// <summary>
        /// Visible for the default output 0; otherwise only when the chosen backpack type has at
        /// least one relay output. The setter, like the other visibility setters below, stores
        /// nothing and only raises the notification.
        /// </summary>
        public bool IsVisibleDo
        {
            get
            {
                if(isDO_default)
                    return true;

                return BackPackHelper.GetCountDo(typeRukzak_) > 0;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleDo");
            }
        }

        /// <summary>
        /// Unlike IsVisibleDo this ignores isDO_default, so it reflects only whether the backpack
        /// has relay outputs.
        /// </summary>
        public bool IsVisibleBpDo
        {
            get
            {
                return BackPackHelper.GetCountDo(typeRukzak_) > 0;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleBpDo");
            }
        }


        /// <summary>
        /// True when the backpack type has at least one analog output.
        /// </summary>
        public bool IsVisibleAos
        {
            get
            {
                return BackPackHelper.GetCountAo(typeRukzak_) > 0;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleAos");
            }
        }

        /// <summary>
        /// True when the backpack type has at least one digital input.
        /// </summary>
        public bool IsVisibleBpDi
        {
            get
            {
                return BackPackHelper.GetCountDi(typeRukzak_) > 0;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleBpDi");
            }
        }

        /// <summary>
        /// Список сигнализации первичных/вторичных
        /// </summary>
        public SortableObservableCollection<M4_PoSign> PoDo
        {
            get => PoDo_;
            set
            {
                // Replacing the collection swaps the whole item list at once. ReinitSettings keeps
                // the existing instance and clears and refills it instead.
                PoDo_ = value;
                NotifyPropertyChangedNew("PoDo");
            }
        }

        public SortableObservableCollection<M4_PoSign> PoDoViewed
        {
            get => PoDoViewed_;
            set
            {
                PoDoViewed_ = value;
                NotifyPropertyChangedNew("PoDoViewed");
            }
        }

        public SortableObservableCollection<M4_PoSign> PoDoPrimary
        {
            get => PoDoPrimary_;
            set
            {
                PoDoPrimary_ = value;
                NotifyPropertyChangedNew("PoDoPrimary");
            }
        }

        public SortableObservableCollection<M4_PoSign> PoDoPrimaryViewed
        {
            get => PoDoPrimaryViewed_;
            set
            {
                PoDoPrimaryViewed_ = value;
                NotifyPropertyChangedNew("PoDoPrimaryViewed");
            }
        }

        /// <summary>
        /// Данные переменные используются при регулировании сигнализации, чтобы сущности были видны в разметке формы 
        /// </summary>
        private M4_PoSign Imax_;
        /// <summary>
        /// Imax, Imin, _3I0, Umax, Umin and _3U0 are not assigned anywhere in this class. They stay
        /// null unless set from outside.
        /// </summary>
        public M4_PoSign Imax
        {
            get => Imax_;
            set
            {
                Imax_ = value;
                NotifyPropertyChanged("Imax");
            }
        }

        private M4_PoSign Imin_;
        public M4_PoSign Imin
        {
            get => Imin_;
            set
            {
                Imin_ = value;
                NotifyPropertyChanged("Imin");
            }
        }

        private M4_PoSign _3I0_;
        public M4_PoSign _3I0
        {
            get => _3I0_;
            set
            {
                _3I0_ = value;
                NotifyPropertyChanged("_3I0");
            }
        }

        private M4_PoSign Umax_;
        public M4_PoSign Umax
        {
            get => Umax_;
            set
            {
                Umax_ = value;
                NotifyPropertyChanged("Umax");
            }
        }

        private M4_PoSign Umin_;
        public M4_PoSign Umin
        {
            get => Umin_;
            set
            {
                Umin_ = value;
                NotifyPropertyChanged("Umin");
            }
        }

        private M4_PoSign _3U0_;
        public M4_PoSign _3U0
        {
            get => _3U0_;
            set
            {
                _3U0_ = value;
                NotifyPropertyChanged("_3U0");
            }
        }

        /// <summary>
        /// Bit-flag setting that every signalling item receives as pPoFlagsDo, so all items of this
        /// output hold the same object. Its setter also raises PoDo so that item bindings refresh.
        /// </summary>
        private ModelSetting PoFlagsDo_;

        /// <summary>
        /// Признаки, по которым срабатывают выходные реле
        /// </summary>
        public ModelSetting PoFlagsDo
        {
            get => PoFlagsDo_;
            set
            {
                PoFlagsDo_ = value;
                NotifyPropertyChanged("PoFlagsDo");
                NotifyPropertyChanged("PoDo");
            }
        }

        /// <summary>
        /// Per-output telecontrol setting: 175 to 178 for outputs 0 to 3. InitRs485Setting hands
        /// the current instance to the telecontrol item as pPoFlagsDo. Replacing it afterwards does
        /// not change what an existing item holds.
        /// </summary>
        private ModelSetting RS485ControlPo_;
        public ModelSetting RS485ControlPo
        {
            get => RS485ControlPo_;
            set
            {
                RS485ControlPo_ = value;
                NotifyPropertyChanged("PoFlagsDo");
                NotifyPropertyChanged("PoDo");
            }
        }

        /// <summary>
        /// Static, so one telecontrol command setting (id 174) is shared by every instance. Each
        /// constructor creates it only if no earlier instance has already done so. Each telecontrol
        /// item receives it as Rs485pPoFlagsDo, with the item's own output index as Rs485NumBitPo.
        /// </summary>
        private static ModelSetting RS485ControlCommandPo_;
        public ModelSetting RS485ControlCommandPo
        {
            get => RS485ControlCommandPo_;
            set
            {
                RS485ControlCommandPo_ = value;
                NotifyPropertyChanged("PoFlagsDo");
                NotifyPropertyChanged("PoDo");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public M4_DoModelView_IrisBase()
        {
            // Builds output 0's settings with the same ids as case 0 of the int constructor.
            // Unlike that constructor, it leaves DO_reset_ null, does not touch isDO_default and
            // adds no telecontrol item to PoDo.
            doIndex = 0;
            int id = 59;
            // Each GetSetting entry supplies min, max, step and divider for the ModelSetting with
            // the same id. SetAllUstValues later reads DoLog from index 59 of the full settings
            // array, the same number as this id.
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            DoLog_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
            id = 60;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            DoTtype_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
            id = 61;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            DoRType_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
            id = 63;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            DoTTime_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
            id = 64;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            DoRTime_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
            id = 65;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoFlagsDo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
            id = 62;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            DoInv_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");

            id = 175;
            ddd = MemoryMapDevice.IrisBaseUst.GetSetting(id);
            RS485ControlPo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
            id = 174;
            ddd = MemoryMapDevice.IrisBaseUst.GetSetting(id);
            // The static field is filled only once per process. Later constructors fetch the table
            // entry but keep the existing object.
            if (RS485ControlCommandPo_ == null)
                RS485ControlCommandPo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
        }


        /// <summary>
        /// Picks the setting ids for output DO_NUM. Outputs 0 to 3 use the blocks 59–65, 69–75,
        /// 76–82 and 83–89, reset masks 107, 104, 105 and 106, and telecontrol settings 175 to 178.
        /// Any other DO_NUM matches no case and leaves these fields null. It still reaches
        /// InitRs485Setting, which then builds a telecontrol item from setting 0.
        /// </summary>
        public M4_DoModelView_IrisBase(int DO_NUM)
        {
            int id = 0;
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew ddd = null;
            doIndex = DO_NUM;

            switch (DO_NUM)
            {
                case 0:
                    // Within each block the ids go DoLog, DoTtype, DoRType, DoInv, DoTTime,
                    // DoRTime, PoFlagsDo at offsets 0 to 6. For output 0 that is 59 to 65. DoInv
                    // at offset 3 is built last but sits between the types and the times.
                    id = 59;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoLog_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 60;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoTtype_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 61;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoRType_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 63;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoTTime_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 64;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoRTime_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 65;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    PoFlagsDo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 62;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoInv_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");

                    id = 107;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    // DO_reset_ is a Setting_Model rather than a ModelSetting. It is built from
                    // the table entry's long name, divider, Modbus address and dimension. The
                    // address is cast to short and the type code to Setting_Model.EnumUstType.
                    DO_reset_ = new Setting_Model(id, 0, "1234",
                                                                ddd.LongName, 0, (int)ddd.Divider, (short)ddd.AddrMb, ddd.Dimension, (Setting_Model.EnumUstType)ddd.TypeUst);


                    id = 175;
                    ddd = MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    RS485ControlPo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");

                    // Goes through the isDO_default property, so IsVisibleDo is notified during
                    // construction. Outputs 1 to 3 set it to false.
                    isDO_default = true;
                    break;

                case 1:
                    // Output 1's block starts at 69, ten above output 0. Outputs 2 and 3 follow at
                    // steps of seven, 76 and 83.
                    id = 69;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoLog_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 70;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoTtype_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 71;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoRType_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 73;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoTTime_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 74;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoRTime_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 75;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    PoFlagsDo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 72;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoInv_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");

                    id = 104;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DO_reset_ = new Setting_Model(id, 0, "1234",
                                                                ddd.LongName, 0, (int)ddd.Divider, (short)ddd.AddrMb, ddd.Dimension, (Setting_Model.EnumUstType)ddd.TypeUst);

                    id = 176;
                    ddd = MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    RS485ControlPo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");

                    isDO_default = false;
                    break;
                case 2:
                    id = 76;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoLog_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 77;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoTtype_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 78;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoRType_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 80;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoTTime_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 81;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoRTime_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 82;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    PoFlagsDo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 79;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoInv_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    isDO_default = false;
                    id = 105;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DO_reset_ = new Setting_Model(id, 0, "1234",
                                                                ddd.LongName, 0, (int)ddd.Divider, (short)ddd.AddrMb, ddd.Dimension, (Setting_Model.EnumUstType)ddd.TypeUst);

                    id = 177;
                    ddd = MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    RS485ControlPo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    break;
                case 3:
                    id = 83;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoLog_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 84;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoTtype_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 85;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoRType_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 87;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoTTime_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 88;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoRTime_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 89;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    PoFlagsDo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 86;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DoInv_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");
                    id = 106;
                    ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    DO_reset_ = new Setting_Model(id, 0, "1234",
                                                                ddd.LongName, 0, (int)ddd.Divider, (short)ddd.AddrMb, ddd.Dimension, (Setting_Model.EnumUstType)ddd.TypeUst);

                    id = 178;
                    ddd = MemoryMapDevice.IrisBaseUst.GetSetting(id);
                    RS485ControlPo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");

                    isDO_default = false;
                    break;
            }

            // Done after the switch so the shared command setting exists before InitRs485Setting
            // reads RS485ControlCommandPo.
            id = 174;
            ddd = MemoryMapDevice.IrisBaseUst.GetSetting(id);
            if (RS485ControlCommandPo_ == null)
                RS485ControlCommandPo_ = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "");



            // Adds the telecontrol item to PoDo right away. ReinitSettings later clears PoDo and
            // adds it again among the other items.
            InitRs485Setting(doIndex);
        }

        /// <summary>
        /// Appends one telecontrol item to PoDo. Its limit setting is 175 + doIndex for outputs 0
        /// to 3, and 0 for any other index. It copies the current RS485ControlPo and
        /// RS485ControlCommandPo references into the item, so both should already be set when it
        /// runs. The item gets GranSignPo and no DopSettings. Its Rs485NumBitPo equals the output
        /// index.
        /// </summary>
        private void InitRs485Setting(int doIndex)
        {
            int idMinMax = 0;
            if (doIndex == 0)
                idMinMax = 175;
            if (doIndex == 1)
                idMinMax = 176;
            if (doIndex == 2)
                idMinMax = 177;
            if (doIndex == 3)
                idMinMax = 178;

            Modbus.MemoryMap.MemoryMapDevice.SettingsNew idMinMaxGranSettings = MemoryMapDevice.IrisBaseUst.GetSetting(idMinMax);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(idMinMax, idMinMaxGranSettings.Min, idMinMaxGranSettings.Max, idMinMaxGranSettings.Step, idMinMaxGranSettings.Divider, false, ""),
                Name = "Телеупр.",
                SignBigLittle = "",
                Dimenshion = "",
                NumBitPo = 0,
                Tip = "Телеуправление",
                pPoFlagsDo = RS485ControlPo,
                Rs485pPoFlagsDo = RS485ControlCommandPo,
                Rs485NumBitPo = doIndex,
                IsRs485 = true,
                IsVisibleSostPo = false,
                NumSIgnForView = 9
            });
        }

        /// <summary>
        /// Rebuilds both item lists for the current doIndex. PoDo gets 14 items: eight current and
        /// voltage limits, the telecontrol item, |COSmin| and four list-style fault-component
        /// items. PoDoPrimary gets six power limits. Every item is a new object, so values held by
        /// the old items are dropped until SetAllUstValues or UpdateSettings loads them again.
        /// </summary>
        public void ReinitSettings()
        {
            int id = 0; Modbus.MemoryMap.MemoryMapDevice.SettingsNew ddd = null;


            // The sort key and ascending order are set before the items are added. Several items
            // share NumSIgnForView 9.
            PoDo.SortingSelector = x => x.NumSIgnForView;
            PoDo.Ascending = true;

            // Both lists are emptied first so that repeated calls do not pile up duplicate items.
            if(PoDo != null && PoDo.Count > 0)
            {
                PoDo.Clear();
            }

            if (PoDoPrimary != null && PoDoPrimary.Count > 0)
            {
                PoDoPrimary.Clear();
            }

            // Per-output id tables. Each limit uses one id for output 0 and one id in each of the
            // ranges 179–194, 195–210 and 211–226 for outputs 1 to 3. Imax and Imin have no
            // preset, so an index outside 0 to 3 leaves id at 0 for both. The later items then
            // fall back to output 0's id.
            if (doIndex == 0)
                id = 90;
            else if(doIndex == 1)
                id = 179;
            else if (doIndex == 2)
                id = 195;
            else if (doIndex == 3)
                id = 211;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            // NumSIgnForView sets the display order when the collection sorts: Imax 1, Imin 2,
            // 3I0max 3, I2max 4, Umax 6, Umin 7, 3U0max 8. U2max, telecontrol and the list-style
            // items all use 9, and primary items use 10 to 15.
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "Imax = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 0,
                Tip = "Срабатывает при превышении действующим значением любого из подключенных фазных токов величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 1
            });
            if (doIndex == 0)
                id = 92;
            else if (doIndex == 1)
                id = 181;
            else if (doIndex == 2)
                id = 197;
            else if (doIndex == 3)
                id = 213;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "Imin = ",
                SignBigLittle = "≤",
                Dimenshion = "А",
                NumBitPo = 1,
                Tip = "Срабатывает при снижении действующего значения всех подключенных фазных токов ниже величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 2
            });
            // The preset equals output 0's id, so the chain below changes it only for outputs 1 to
            // 3.
            id = 91;
            if (doIndex == 0)
                id = 91;
            else if (doIndex == 1)
                id = 180;
            else if (doIndex == 2)
                id = 196;
            else if (doIndex == 3)
                id = 212;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "3I0max = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 2,
                Tip = "Срабатывает при превышении действующим значением тока нулевой последовательности величины уставки.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 3
            });
            id = 93;
            if (doIndex == 0)
                id = 93;
            else if (doIndex == 1)
                id = 182;
            else if (doIndex == 2)
                id = 198;
            else if (doIndex == 3)
                id = 214;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "Umax = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 3,
                Tip = "Срабатывает при превышении действующим значением любого подключенного линейного или фазного напряжения величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 6
            });
            id = 94;
            if (doIndex == 0)
                id = 94;
            else if (doIndex == 1)
                id = 183;
            else if (doIndex == 2)
                id = 199;
            else if (doIndex == 3)
                id = 215;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "Umin = ",
                SignBigLittle = "≤",
                Dimenshion = "В",
                NumBitPo = 4,
                Tip = "Срабатывает при снижении действующего значения всех подключенных линейных или фазных напряжений ниже величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 7
            });
            id = 95;
            if (doIndex == 0)
                id = 95;
            else if (doIndex == 1)
                id = 184;
            else if (doIndex == 2)
                id = 200;
            else if (doIndex == 3)
                id = 216;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "3U0max = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 5,
                Tip = "Срабатывает при превышении действующим значением напряжения нулевой последовательности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 8
            });
            id = 146;
            if (doIndex == 0)
                id = 146;
            else if (doIndex == 1)
                id = 185;
            else if (doIndex == 2)
                id = 201;
            else if (doIndex == 3)
                id = 217;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "I2max = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 6,
                Tip = "Срабатывает при превышении действующим значением тока обратной последовательности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 4
            });
            id = 147;
            if (doIndex == 0)
                id = 147;
            else if (doIndex == 1)
                id = 186;
            else if (doIndex == 2)
                id = 202;
            else if (doIndex == 3)
                id = 218;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "U2max = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 7,
                Tip = "Срабатывает при превышении действующим значением напряжения обратной последовательности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 9
            });

            // The telecontrol item is added after the eight plain limits and before the list-style
            // items. It uses the RS485 settings built by the constructor.
            InitRs485Setting(doIndex);


            // |COSmin| has a trip setting and a return setting, both per output: 172/173, 193/194,
            // 209/210 and 225/226 for outputs 0 to 3.
            id = 172;
            if (doIndex == 0)
                id = 172;
            else if (doIndex == 1)
                id = 193;
            else if (doIndex == 2)
                id = 209;
            else if (doIndex == 3)
                id = 225;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);

            int ffff = 173;
            if (doIndex == 0)
                ffff = 173;
            else if (doIndex == 1)
                ffff = 194;
            else if (doIndex == 2)
                ffff = 210;
            else if (doIndex == 3)
                ffff = 226;
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew idShowSettings = MemoryMapDevice.IrisBaseUst.GetSetting(ffff);
            // List-style item: the two DopSettings take the place of GranSignPo, and IsListUst
            // marks the item as such. IsCosValue and IsBlockedVisible are set only on this item.
            // UpdateData fills its value and block state through SetCosFiBlockReason.
            PoDo.Add(new M4_PoSign()
            {
                DopSettings = new ObservableCollection<ModelSetting>()
                { 
                  new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "Срабатывание"),
                  new ModelSetting(ffff, idShowSettings.Min, idShowSettings.Max, idShowSettings.Step, idShowSettings.Divider, false, "Возврат")},
                Name = "|COSmin| =",
                Dimenshion = "",
                NumBitPo = 15,

                Tip = "Срабатывает при снижении модуля коэффициента мощности ниже величины уставки.\r\nРаботает с регулируемой уставкой на возврат.\r\nВАЖНО! Уставка срабатывания должна быть меньше величины уставки возврата.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = true,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleUstBolsheRavno = false,
                IsCosValue = true,
                IsBlockedVisible = true
            });

            // The four fault-component items below use the same ids for every output: 155/166,
            // 164/168, 165/169 and 163/167. All instances therefore edit the same device settings.
            // Each item pairs a trip level with a dead-zone setting, and both carry a percent
            // dimension.
            id = 155;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);

            ffff = 166;
            idShowSettings = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(ffff);
            // Unlike |COSmin|, these items set IsVisibleCurValue, IsVisibleSostPo and
            // IsNotBlockForEdit to false and have no block-reason handling.
            PoDo.Add(new M4_PoSign()
            {
                DopSettings = new ObservableCollection<ModelSetting>()
                { 
                  new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "Срабатывание"){Dimenshion = "%"},
                  new ModelSetting(ffff, idShowSettings.Min, idShowSettings.Max, idShowSettings.Step, idShowSettings.Divider, false, "Зона\nнечувствительности"){Dimenshion = "%"}},
                Name = "dImax = ",
                SignBigLittle = "≥",
                Dimenshion = "%",
                NumBitPo = 8,

                Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) фазных токов величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false
            });
            id = 164;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);

            ffff = 168;
            idShowSettings = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(ffff);
            PoDo.Add(new M4_PoSign()
            {
                DopSettings = new ObservableCollection<ModelSetting>()
                { 
                  new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "Срабатывание"){Dimenshion = "%"},
                  new ModelSetting(ffff, idShowSettings.Min, idShowSettings.Max, idShowSettings.Step, idShowSettings.Divider, false, "Зона\nнечувствительности"){Dimenshion = "%"}},
                Name = "dI2max = ",
                Dimenshion = "%",
                NumBitPo = 16,

                Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока обратной последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false
            });
            id = 165;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);

            ffff = 169;
            idShowSettings = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(ffff);
            PoDo.Add(new M4_PoSign()
            {
                DopSettings = new ObservableCollection<ModelSetting>()
                { 
                  new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "Срабатывание"){Dimenshion = "%"},
                  new ModelSetting(ffff, idShowSettings.Min, idShowSettings.Max, idShowSettings.Step, idShowSettings.Divider, false, "Зона\nнечувствительности"){Dimenshion = "%"}},
                Name = "d3I0max =",
                Dimenshion = "%",
                NumBitPo = 17,

                Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока нулевой последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false
            });
            id = 163;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);

            ffff = 167;
            idShowSettings = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(ffff);
            PoDo.Add(new M4_PoSign()
            {
                DopSettings = new ObservableCollection<ModelSetting>()
                { 
                  new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, "Срабатывание"){Dimenshion = "%"},
                  new ModelSetting(ffff, idShowSettings.Min, idShowSettings.Max, idShowSettings.Step, idShowSettings.Divider, false, "Зона\nнечувствительности"){Dimenshion = "%"}},
                Name = "dUmax = ",
                Dimenshion = "%",
                NumBitPo = 18,

                Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) напряжений величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального напряжения прибора), пусковой орган не срабатывает.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false
            });





            // Primary-side power limits go to PoDoPrimary, with NumBitPo 9 to 14. Output 0 uses
            // ids 148 to 153; outputs 1 to 3 use the matching slots of the per-output ranges.
            // UpdateData feeds these items from dataPrim divided by 1000.
            id = 148;
            if (doIndex == 0)
                id = 148;
            else if (doIndex == 1)
                id = 187;
            else if (doIndex == 2)
                id = 203;
            else if (doIndex == 3)
                id = 219;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "Pmax = ",
                SignBigLittle = "≥",
                Dimenshion = "кВт",
                NumBitPo = 9,
                Tip = "Срабатывает при превышении значением трехфазной активной мощности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 10
            });
            id = 149;
            if (doIndex == 0)
                id = 149;
            else if (doIndex == 1)
                id = 188;
            else if (doIndex == 2)
                id = 204;
            else if (doIndex == 3)
                id = 220;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "Pmin = ",
                SignBigLittle = "≤",
                Dimenshion = "кВт",
                NumBitPo = 10,
                Tip = "Срабатывает при снижении значения трехфазной активной мощности ниже величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 11
            });
            id = 150;
            if (doIndex == 0)
                id = 150;
            else if (doIndex == 1)
                id = 189;
            else if (doIndex == 2)
                id = 205;
            else if (doIndex == 3)
                id = 221;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "Qmax = ",
                SignBigLittle = "≥",
                Dimenshion = "квар",
                NumBitPo = 11,
                Tip = "Срабатывает при превышении значением трехфазной реактивной мощности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 12
            });
            id = 151;
            if (doIndex == 0)
                id = 151;
            else if (doIndex == 1)
                id = 190;
            else if (doIndex == 2)
                id = 206;
            else if (doIndex == 3)
                id = 222;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "Qmin = ",
                SignBigLittle = "≤",
                Dimenshion = "квар",
                NumBitPo = 12,
                Tip = "Срабатывает при снижении значения трехфазной реактивной мощности ниже величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 13
            });
            id = 152;
            if (doIndex == 0)
                id = 152;
            else if (doIndex == 1)
                id = 191;
            else if (doIndex == 2)
                id = 207;
            else if (doIndex == 3)
                id = 223;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "Smax = ",
                SignBigLittle = "≥",
                Dimenshion = "кВА",
                NumBitPo = 13,
                Tip = "Срабатывает при превышении значением трехфазной полной мощности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 14
            });
            id = 153;
            if (doIndex == 0)
                id = 153;
            else if (doIndex == 1)
                id = 192;
            else if (doIndex == 2)
                id = 208;
            else if (doIndex == 3)
                id = 224;
            ddd = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, ddd.Min, ddd.Max, ddd.Step, ddd.Divider, false, ""),
                Name = "Smin = ",
                SignBigLittle = "≤",
                Dimenshion = "кВА",
                NumBitPo = 14,
                Tip = "Срабатывает при снижении значения трехфазной полной мощности ниже величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 15
            });
        }

        /// <summary>
        /// Метод обновляет настройки модели представления из карты памяти
        /// </summary>
        public bool UpdateSettings()
        {
            // mas has 260 slots and is indexed by setting id below, so every DopSettings id read
            // here must be below 260. The largest id built in this class is 226.
            int[] mas = new int[260];
            // The memory map is fetched for DeviceId.UNKNOWN and cast to MMIrisBase. The cast
            // throws if the client returns any other memory-map type.
            MMIrisBase mmDevice = (MMIrisBase)Global.modbusClient.GetMemMap(DeviceId.UNKNOWN);
            // Output 0 fetches only the s_pSETTINGS_PO_DWORDLEN block. The other outputs fetch
            // that block and then the s_pSETTINGS_PO_DOS_DWORDLEN block into the same array.
            if (doIndex == 0)
                mmDevice.GetSettingsArray(MemoryMapDevice.IrisBaseUst.s_pSETTINGS_PO_DWORDLEN, ref mas, 2);
            else
            {
                mmDevice.GetSettingsArray(MemoryMapDevice.IrisBaseUst.s_pSETTINGS_PO_DWORDLEN, ref mas, 2);

                mmDevice.GetSettingsArray(MemoryMapDevice.IrisBaseUst.s_pSETTINGS_PO_DOS_DWORDLEN, ref mas, 2);
            }
            //синхронизация по потоку интерфейса для визуального элемента
            Application.Current.Dispatcher.Invoke(delegate
            {
                //проверка наличия объектов в визуальной коллекции
                for (int j = 0; j < PoDo.Count; ++j)
                {
                    // A ticked item is appended only when absent, so repeated calls add no
                    // duplicates. Newly ticked items go to the end rather than to their PoDo
                    // position.
                    if (PoDo[j].IsCheckedCheckbox == true)
                    {
                        if (PoDoViewed.Contains(PoDo[j]) == false)
                        {
                            PoDoViewed.Add(PoDo[j]);
                        }
                    }
                    else
                    {
                        // Remove is called for every unticked item whether or not it is in the
                        // viewed list.
                        PoDoViewed.Remove(PoDo[j]);
                    }
                }
                //проверка наличия объектов в визуальной коллекции
                for (int j = 0; j < PoDoPrimary.Count; ++j)
                {
                    if (PoDoPrimary[j].IsCheckedCheckbox == true)
                    {
                        if (PoDoPrimaryViewed.Contains(PoDoPrimary[j]) == false)
                        {
                            PoDoPrimaryViewed.Add(PoDoPrimary[j]);
                        }
                    }
                    else
                    {
                        PoDoPrimaryViewed.Remove(PoDoPrimary[j]);
                    }
                }

                //обновление чек-листов
                for (int j = 0; j < poDoCheckedList.Count; ++j)
                {
                    // Check-list entries copy their item's checkbox state, so the lists reflect
                    // the same ticks as the viewed collections.
                    poDoCheckedList[j].isChecked = poDoCheckedList[j].po.IsCheckedCheckbox;
                }
                for (int j = 0; j < poDoPrimaryCheckedList.Count; ++j)
                {
                    poDoPrimaryCheckedList[j].isChecked = poDoPrimaryCheckedList[j].po.IsCheckedCheckbox;
                }
            });


            // Only items whose NumBitPo matches the five list-style cases are refreshed from mas,
            // each DopSettings value from its own id. Items that carry only GranSignPo are skipped
            // and keep their values until SetAllUstValues runs. The method returns true on every
            // path that does not throw.
            for (int k = 0; k < PoDo.Count(); ++k)//перебираем уставки сигнализации
            {
                switch ((IdPo)PoDo[k].NumBitPo)
                {
                    case IdPo.PO_PO_DI_IMAX:
                    case IdPo.PO_PO_COSm:
                    case IdPo.PO_PO_DI_I2MAX:
                    case IdPo.PO_PO_DI_3I0MAX:
                    case IdPo.PO_PO_Relay7://Relay7 DI_UMAX
                        {
                            //полное обновление настроек
                            for (int num = 0; num < PoDo[k].DopSettings.Count(); ++num)
                            {
                                PoDo[k].DopSettings[num].Value = mas[PoDo[k].DopSettings[num].Id];
                            }
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Сеттер максимального количества релейных выходов, который можно выбрать  
        /// </summary>
        /// <param name="manualTypeRukzak"></param>
        public void UpdateRukzak(int manualTypeRukzak)
        {
            // Goes through the TypeRukzak property so that every visibility binding is notified.
            TypeRukzak = manualTypeRukzak;
        }

        /// <summary>
        /// Метод обновляет настройки уставок
        /// </summary>
        /// <param name="allUstValue"></param>
        public void SetAllUstValues(ref Int32[] allUstValue)
        {
            // allUstValue is indexed by setting id, so these literal indices repeat the ids chosen
            // in the int constructor. For example, output 1 reads 69 to 74 and 104. Any doIndex
            // outside 0 to 3 skips these output settings but still loads the items and flags
            // below.
            switch (doIndex)
            {
                case 0:

                    DoLog.Value = allUstValue[59];
                    DoTtype.Value = allUstValue[60];
                    DoRType.Value = allUstValue[61];
                    DoInv.Value = allUstValue[62];
                    DoTTime.Value = allUstValue[63];
                    DoRTime.Value = allUstValue[64];

                    DO_Reset.Value = allUstValue[107];
                    break;
                case 1:
                    DoLog.Value = allUstValue[69];
                    DoTtype.Value = allUstValue[70];
                    DoRType.Value = allUstValue[71];
                    DoInv.Value = allUstValue[72];
                    DoTTime.Value = allUstValue[73];
                    DoRTime.Value = allUstValue[74];

                    DO_Reset.Value = allUstValue[104];

                    break;
                case 2:
                    DoLog.Value = allUstValue[76];
                    DoTtype.Value = allUstValue[77];
                    DoRType.Value = allUstValue[78];
                    DoInv.Value = allUstValue[79];
                    DoTTime.Value = allUstValue[80];
                    DoRTime.Value = allUstValue[81];

                    DO_Reset.Value = allUstValue[105];

                    break;
                case 3:
                    DoLog.Value = allUstValue[83];
                    DoTtype.Value = allUstValue[84];
                    DoRType.Value = allUstValue[85];
                    DoInv.Value = allUstValue[86];
                    DoTTime.Value = allUstValue[87];
                    DoRTime.Value = allUstValue[88];

                    DO_Reset.Value = allUstValue[106];
                    // Assigning the property to itself runs the DO_Reset setter again, so its
                    // notifications, including IsDoResetByDi, fire after the new mask is loaded.
                    // Only output 3 does this.
                    DO_Reset = DO_Reset;
                    break;
            }

            for (int k = 0; k < PoDo.Count(); ++k)//перебираем уставки сигнализации
            {
                switch ((IdPo)PoDo[k].NumBitPo)
                {
                    // In this case GranSignPo, when present, takes slot 155. Each DopSettings
                    // entry takes the slot of its own id.
                    case IdPo.PO_PO_DI_IMAX:
                        {
                            if (PoDo[k].GranSignPo != null)
                                PoDo[k].GranSignPo.Value = allUstValue[155];

                            for (int i = 0; i < PoDo[k].DopSettings.Count; i++)
                                PoDo[k].DopSettings[i].Value = allUstValue[PoDo[k].DopSettings[i].Id];
                        }
                        break;

                    case IdPo.PO_PO_IMAX:
                    case IdPo.PO_PO_IMIN:
                    case IdPo.PO_PO_3I0MAX:
                    case IdPo.PO_PO_UMAX:
                    case IdPo.PO_PO_UMIN:
                    case IdPo.PO_PO_3UOMAX:
                    case IdPo.PO_PO_I2MAX:
                    case IdPo.PO_PO_U2MAX:

                    case IdPo.PO_PO_PMAX:
                    case IdPo.PO_PO_PMIN:
                    case IdPo.PO_PO_QMAX:
                    case IdPo.PO_PO_QMIN:
                    case IdPo.PO_PO_SMAX:
                    case IdPo.PO_PO_SMIN:
                        {
                            // Plain limits read the slot equal to their GranSignPo id. A limit
                            // with id 179, for instance, reads allUstValue[179].
                            PoDo[k].GranSignPo.Value = allUstValue[PoDo[k].GranSignPo.Id];
                            break;
                        }
                    case IdPo.PO_PO_COSm:
                    case IdPo.PO_PO_DI_I2MAX:
                    case IdPo.PO_PO_DI_3I0MAX:
                    case IdPo.PO_PO_Relay7://Relay7 DI_UMAX
                        {
                            // List-style items load each DopSettings entry by its id. For output
                            // 0's |COSmin| that means slots 172 and 173.
                            for (int i = 0; i < PoDo[k].DopSettings.Count; i++)
                                PoDo[k].DopSettings[i].Value = allUstValue[PoDo[k].DopSettings[i].Id];

                            break;
                        }
                }
            }

            // PoDoPrimary goes through the same id-based dispatch, so each power limit reads the
            // slot of its own GranSignPo id.
            for (int k = 0; k < PoDoPrimary.Count(); ++k)
            {
                switch ((IdPo)PoDoPrimary[k].NumBitPo)
                {
                    case IdPo.PO_PO_DI_IMAX:
                        {
                            if (PoDoPrimary[k].GranSignPo != null)
                                PoDoPrimary[k].GranSignPo.Value = allUstValue[155];

                            for (int i = 0; i < PoDoPrimary[k].DopSettings.Count; i++)
                                PoDoPrimary[k].DopSettings[i].Value = allUstValue[PoDoPrimary[k].DopSettings[i].Id];
                        }                            
                        break;

                    case IdPo.PO_PO_IMAX:
                    case IdPo.PO_PO_IMIN:
                    case IdPo.PO_PO_3I0MAX:
                    case IdPo.PO_PO_UMAX:
                    case IdPo.PO_PO_UMIN:
                    case IdPo.PO_PO_3UOMAX:
                    case IdPo.PO_PO_I2MAX:
                    case IdPo.PO_PO_U2MAX:

                    case IdPo.PO_PO_PMAX:
                    case IdPo.PO_PO_PMIN:
                    case IdPo.PO_PO_QMAX:
                    case IdPo.PO_PO_QMIN:
                    case IdPo.PO_PO_SMAX:
                    case IdPo.PO_PO_SMIN:
                        {
                            PoDoPrimary[k].GranSignPo.Value = allUstValue[PoDoPrimary[k].GranSignPo.Id];

                            break;
                        }
                    case IdPo.PO_PO_COSm:
                    case IdPo.PO_PO_DI_I2MAX:
                    case IdPo.PO_PO_DI_3I0MAX:
                    case IdPo.PO_PO_Relay7://Relay7 DI_UMAX
                        {
                            for (int i = 0; i < PoDoPrimary[k].DopSettings.Count; i++)
                                PoDoPrimary[k].DopSettings[i].Value = allUstValue[PoDoPrimary[k].DopSettings[i].Id];

                            break;
                        }
                }
            }
            // The flag settings are loaded last, each from the slot of its own id.
            // RS485ControlCommandPo is static, so this write updates the object that every
            // instance shares.
            PoFlagsDo.Value = allUstValue[PoFlagsDo.Id];
            RS485ControlPo.Value = allUstValue[RS485ControlPo.Id];
            RS485ControlCommandPo.Value = allUstValue[RS485ControlCommandPo.Id];
        }

        /// <summary>
        /// Marks the |COSmin| item as blocked when any of these holds: data1[17] or data1[20] is
        /// below 1 % of the current base; data1[24] or data1[25] is below 5 % of the voltage base;
        /// or both |data1[35]| and |data1[37]| are under 0.0001. I2n of 0 gives a current base of 5
        /// (limit 0.05) and any other value a base of 1 (limit 0.01). U2n of 0 gives a voltage base
        /// of 100 (limit 5), otherwise 400 (limit 20).
        /// </summary>
        private void SetCosFiBlockReason(int cosFiBlock, M4_PoSign poSign, float[] data1, int I2n, int U2n)
        {
            bool IsBlocked = false;
            var IA = data1[17];
            var IB = data1[18];
            var IС = data1[20];
            var UAB = data1[24];
            var UBС = data1[25];
            var UСA = data1[26];
            // Absolute values, so negative readings count the same as positive ones in the
            // low-power check.
            var Ph_P = Math.Abs(data1[35]);
            var Ph_Q = Math.Abs(data1[37]);
            int InPhTT = I2n == 0 ? 5 : 1;
            int InPhTN = U2n == 0 ? 100 : 400;
            var MinIN = (float)InPhTT * 0.01f;
            var MinUN = (float)InPhTN * 0.05f;
            string Reason = "";

            // Every check that fails appends its own line to Reason, so the tooltip can list
            // several causes at once.
            if (IA < MinIN)
            { Reason += "Малый ток фазы А \r\n"; IsBlocked = true; }
            if (IС < MinIN)
            { Reason += "Малый ток фазы С \r\n"; IsBlocked = true; }
            if (UAB < MinUN)
            { Reason += "Малое напряжение AB \r\n"; IsBlocked = true; }
            if (UBС < MinUN)
            { Reason += "Малое напряжение BC \r\n"; IsBlocked = true; }
            // Power blocks the item only when both values are tiny; either one alone above 0.0001
            // is enough to pass.
            if (Ph_P < 0.0001f && Ph_Q < 0.0001f)
            { Reason += "Малая мощность"; IsBlocked = true; }

            // When nothing fails, only IsBlocked is cleared. BlockedTooltip keeps the text from
            // the last blocked state.
            if (IsBlocked)
            {
                poSign.IsBlocked = true;
                poSign.BlockedTooltip = Reason;
                return;
            }
            poSign.IsBlocked = false;
        }
        /// <summary>
        /// Обновление данных реле защиты
        /// </summary>
        /// <param name="po"></param>
        /// <param name="dataDi"></param>
        /// <param name="dataDo"></param>
        /// <param name="isTn"></param>
        /// <param name="isTt"></param>
        /// <param name="data1"></param>
        /// <param name="dataPrim"></param>
        /// <param name="cosFiBlock"></param>
        /// <returns></returns>
        public bool UpdateData(bool[] po, bool[] dataDi, bool dataDo, bool isTn, bool isTt, float[] data1, float[] dataPrim, int cosFiBlock, int I2n, int U2n)
        {
            // Input data is processed first. The mask, DIMon and DOMon update even when po is null
            // and the method then returns false.
            if (dataDi != null)
            {
                // Input i sets or clears bit i; for dataDi {true, false, true} the mask becomes 5.
                // C# masks an int shift count to its low five bits, so input 32 would land on bit
                // 0 again.
                for(int i = 0; i < dataDi.Length; i++)
                {
                    if (dataDi[i] == true)
                        diStatesMask_ |= (1<<i);
                    else
                        diStatesMask_ &= ~(1<<i);
                }
                // Raised after the whole mask is rebuilt, so bindings see the reset state for the
                // new input combination.
                NotifyPropertyChanged("IsDoResetByDi");

                DIMon = dataDi[0];
                DOMon = dataDo;
            }
            else
            {
                return false;
            }

            if (po == null)//общий массив признаков
            {
                return false;
            }
           

            // For each item the live value comes from data1 at a fixed index, then its trip flag
            // comes from po at doIndex * 19 + NumBitPo. po must therefore reach the highest bit
            // used. For output 3 with bit 18 that is index 75, so at least 76 entries.
            for (int k = 0; k < PoDo.Count(); ++k)
            {
               switch ((IdPo)PoDo[k].NumBitPo)//Отображение значения числа 
                {
                    case IdPo.PO_PO_IMAX://Imax
                        // With isTt true the largest of indices 17, 18 and 20 is shown; otherwise
                        // index 18 is left out. Values 4.1, 3.9 and 4.3 give 4.3 either way.
                        // Values 4.1, 5.0 and 4.3 give 5.0 only when isTt is true. The Imin case
                        // shows this same maximum.
                        PoDo[k].CurValueSign = isTt == true ? Math.Max(Math.Max(data1[17], data1[18]), data1[20]) : Math.Max(data1[17], data1[20]);
                        break;
                    case IdPo.PO_PO_IMIN://Imin
                        PoDo[k].CurValueSign = isTt == true ? Math.Max(Math.Max(data1[17], data1[18]), data1[20])        : Math.Max(data1[17], data1[20]);
                        break;
                    case IdPo.PO_PO_3I0MAX:
                        PoDo[k].CurValueSign = data1[28];
                        // The zero-sequence current item is hidden whenever isTt is false and
                        // shown again when it becomes true.
                        if (isTt == false)
                        {
                            PoDo[k].IsVisible = false;
                        }
                        else
                        {
                            PoDo[k].IsVisible = true;
                        }
                        break;
                    case IdPo.PO_PO_UMAX://U1
                        // isTn true takes the largest of indices 21 to 23, otherwise the larger of
                        // 24 and 25. The Umin case shows this same maximum.
                        PoDo[k].CurValueSign = isTn == true ? Math.Max(Math.Max(data1[21], data1[22]), data1[23]) : Math.Max(data1[24], data1[25]);
                        break;
                    case IdPo.PO_PO_UMIN://U2
                        PoDo[k].CurValueSign = isTn == true ? Math.Max(Math.Max(data1[21], data1[22]), data1[23]) : Math.Max(data1[24], data1[25]);
                        break;
                    case IdPo.PO_PO_3UOMAX://Uo
                        PoDo[k].CurValueSign = data1[27];
                        break;
                    case IdPo.PO_PO_U2MAX://U2
                        PoDo[k].CurValueSign = data1[56];
                        break;
                    case IdPo.PO_PO_I2MAX:
                        PoDo[k].CurValueSign = data1[57];//I2
                        break;
                    case IdPo.PO_PO_PMAX:
                        PoDo[k].CurValueSign = data1[39];
                        break;
                    case IdPo.PO_PO_PMIN:
                        PoDo[k].CurValueSign = data1[39];
                        break;
                    case IdPo.PO_PO_QMAX:
                        PoDo[k].CurValueSign = data1[40];
                        break;
                    case IdPo.PO_PO_QMIN:
                        PoDo[k].CurValueSign = data1[40];
                        break;
                    case IdPo.PO_PO_SMAX:
                        PoDo[k].CurValueSign = data1[41];
                        break;
                    case IdPo.PO_PO_SMIN:
                        PoDo[k].CurValueSign = data1[41];
                        break;
                    case IdPo.PO_PO_COSm:
                        // Shows the absolute value of data1[42] and recomputes the block state on
                        // every update.
                        PoDo[k].CurValueSign = Math.Abs(data1[42]);
                        SetCosFiBlockReason(cosFiBlock, PoDo[k], data1, I2n, U2n);
                        break;
                }
                // Items that match no case keep their last CurValueSign, but their trip flag is
                // still refreshed here.
                PoDo[k].Po = po[(doIndex * REAL_PO_COUNT) + PoDo[k].NumBitPo];
            }

            // Same dispatch for primary items, reading dataPrim instead of data1.
            for (int k = 0; k < PoDoPrimary.Count(); ++k)
            {
                switch ((IdPo)PoDoPrimary[k].NumBitPo)//Отображение значения числа 
                {
                    case IdPo.PO_PO_IMAX://Imax
                        PoDoPrimary[k].CurValueSign = isTt == true ? Math.Max(Math.Max(dataPrim[17], dataPrim[18]), dataPrim[20]) : Math.Max(dataPrim[17], dataPrim[20]);
                        break;
                    case IdPo.PO_PO_IMIN://Imin
                        PoDoPrimary[k].CurValueSign = isTt == true ? Math.Max(Math.Max(dataPrim[17], dataPrim[18]), dataPrim[20]) : Math.Max(dataPrim[17], dataPrim[20]);
                        break;
                    case IdPo.PO_PO_3I0MAX:
                        PoDoPrimary[k].CurValueSign = dataPrim[28];
                        if (isTt == false)
                        {
                            PoDoPrimary[k].IsVisible = false;
                        }
                        else
                        {
                            PoDoPrimary[k].IsVisible = true;
                        }
                        break;
                    case IdPo.PO_PO_UMAX://U1
                        PoDoPrimary[k].CurValueSign = isTn == true ? Math.Max(Math.Max(dataPrim[21], dataPrim[22]), dataPrim[23]) : Math.Max(dataPrim[24], dataPrim[25]);
                        break;
                    case IdPo.PO_PO_UMIN://U2
                        PoDoPrimary[k].CurValueSign = isTn == true ? Math.Max(Math.Max(dataPrim[21], dataPrim[22]), dataPrim[23]) : Math.Max(dataPrim[24], dataPrim[25]);
                        break;
                    case IdPo.PO_PO_3UOMAX://Uo
                        PoDoPrimary[k].CurValueSign = dataPrim[27];
                        break;
                    case IdPo.PO_PO_U2MAX://U2
                        PoDoPrimary[k].CurValueSign = dataPrim[56];
                        break;
                    case IdPo.PO_PO_I2MAX:
                        PoDoPrimary[k].CurValueSign = dataPrim[57];//I2
                        break;
                    case IdPo.PO_PO_PMAX:
                        // Power values are divided by 1000 before display, so 12500 becomes 12.5.
                        // This matches the kilo units in these items' dimensions. The current and
                        // voltage cases show dataPrim unscaled.
                        PoDoPrimary[k].CurValueSign = dataPrim[39] / 1000f;
                        break;
                    case IdPo.PO_PO_PMIN:
                        PoDoPrimary[k].CurValueSign = dataPrim[39] / 1000f;
                        break;
                    case IdPo.PO_PO_QMAX:
                        PoDoPrimary[k].CurValueSign = dataPrim[40] / 1000f;
                        break;
                    case IdPo.PO_PO_QMIN:
                        PoDoPrimary[k].CurValueSign = dataPrim[40] / 1000f;
                        break;
                    case IdPo.PO_PO_SMAX:
                        PoDoPrimary[k].CurValueSign = dataPrim[41] / 1000f;
                        break;
                    case IdPo.PO_PO_SMIN:
                        PoDoPrimary[k].CurValueSign = dataPrim[41] / 1000f;
                        break;
                    case IdPo.PO_PO_COSm:
                        PoDo[k].CurValueSign = Math.Abs(data1[42]);
                        SetCosFiBlockReason(cosFiBlock, PoDo[k], data1, I2n, U2n);
                        break;
                }
                // Primary items read the same per-output block of po, with their bits 9 to 14
                // interleaved among the secondary bits.
                PoDoPrimary[k].Po = po[(doIndex * REAL_PO_COUNT) + PoDoPrimary[k].NumBitPo];
            }


            // Returns true once both lists are updated. It returns false only when dataDi or po is
            // null.
            return true;
        }

        /// <summary>
        /// Проверка текущего пароля
        /// </summary>
        /// <returns></returns>
        private bool checkedPass()
        {
            // An access level that is null or at most 0 asks the parent to authorize. The method
            // returns false only when that call returns false. With no parent set, the
            // null-conditional call yields null, which is not equal to false, so the method
            // returns true.
            byte? AuthorizeLevel = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess();
            if (AuthorizeLevel == null || AuthorizeLevel <= 0)
                if (parent?.startAuthorization() == false)
                    return false;
            return true;
        }


        /// <summary>
        /// Ссылка на родительскую моделью представления
        /// </summary>
        private BaseIrisModelView parent;

        /// <summary>
        /// Stores the parent used by checkedPass. Until this is called, checkedPass never asks for
        /// authorization and returns true.
        /// </summary>
        public void SetParent(BaseIrisModelView irisModel)
        {
            this.parent = irisModel;
        }
    }
    
}
