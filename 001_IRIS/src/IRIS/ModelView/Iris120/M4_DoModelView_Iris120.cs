/*
 * Drives the settings and live status of one discrete output of an Iris120 device, chosen by an
 * index from 0 to 3. The constructor builds the output's own settings from the range, step and
 * divider metadata returned by Iris120Ust.GetSetting, then seeds the telecontrol, power-quality
 * and discrete-input rows. ReinitSettings rebuilds the full row tables in PoDo, PoDoPrimary and
 * PoDoDi. SetAllUstValues and GetAllUstValues copy values between those models and one flat int
 * array indexed by setting id. UpdateSettings syncs ticked rows into the Viewed collections,
 * UpdateData pushes polled measurements and trip bits into the rows, and the static
 * RS485ControlCommandPo_ is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IRIS.Helpers;
using IRIS.Model;
using IRIS.Utilites;

namespace IRIS.ModelView.Iris120
{
    /// <summary>
    /// One instance exists per output. Call ReinitSettings before SetAllUstValues, GetAllUstValues,
    /// UpdateSettings or UpdateData if the measurement and power rows are needed: until then PoDo
    /// holds only the telecontrol and power-quality rows and PoDoPrimary is empty. Call SetParent
    /// before relying on checkedPass to request authorization. Until then a missing parent makes
    /// checkedPass pass.
    /// </summary>
    public class M4_DoModelView_Iris120 : BaseModelView
    {
        /// <summary>
        /// Reset-mask setting for this output, built in the constructor from the DORESETMASK id
        /// that matches the index. IsDoResetByDi ANDs its MaskValue with the live discrete-input
        /// mask, so the field must be non-null before that getter is read. For an index outside 0
        /// to 3 the constructor leaves it null.
        /// </summary>
        private Setting_Model DO_reset_;
        public Setting_Model DO_Reset
        {
            get { return DO_reset_; }
            // Besides its own notification, the setter raises IsDoResetByDi, because that value is
            // derived from this setting's MaskValue and a view bound to it would otherwise keep
            // the old result after the mask object is replaced.
            set
            {
                DO_reset_ = value;
                NotifyPropertyChanged("DO_reset");
                NotifyPropertyChanged("IsDoResetByDi");
            }
        }

        /// <summary>
        /// Output index, 0 to 3, fixed by the constructor argument. It selects every per-output
        /// setting id in the constructor, ReinitSettings, SetAllUstValues and GetAllUstValues, and
        /// it multiplies the stride into the trip-bit array in UpdateData. Changing it later
        /// through DoIndex affects ReinitSettings and those methods. It does not affect settings
        /// the constructor already created, such as DoLog or PoFlagsDo, which keep the ids of the
        /// original index.
        /// </summary>
        private int doIndex = 0;
        /// <summary>
        /// Setting the index only stores and announces it. No settings or rows are rebuilt until
        /// ReinitSettings runs again.
        /// </summary>
        public int DoIndex
        {
            get { return doIndex; }
            set
            {
                doIndex = value;
                NotifyPropertyChanged("DoIndex");
            }
        }

        /// <summary>
        /// Backing value for DOMon, which UpdateData sets from its dataDo argument on each poll
        /// that supplies input states.
        /// </summary>
        private bool do_;
        /// <summary>
        /// Bit i holds the last state of discrete input i as passed to UpdateData. It starts at 0,
        /// so IsDoResetByDi reads false until the first update that sets at least one bit selected
        /// by the reset mask.
        /// </summary>
        private int diStatesMask_;

        /// <summary>
        /// Backing value for DIMon, which UpdateData sets from the first element of dataDi.
        /// </summary>
        private bool di_;

        /// <summary>
        /// Set only by SetParent. checkedPass uses it to start authorization and treats a null
        /// parent as no objection.
        /// </summary>
        private BaseIrisModelView parent;

        /// <summary>
        /// Number of trip bits reserved per output in the flat po array passed to UpdateData. The
        /// NumBitPo values assigned in ReinitSettings run from 0 to 20, which is 21 slots. Output
        /// n's bits start at n * 21, so output 2's bit 5 is read from index 47.
        /// </summary>
        static int REAL_PO_COUNT = 21;

        /// <summary>
        /// Forwards a change of any user-name character setting as a change of DoUserName. A
        /// binding then re-reads the whole name after the device or another view updates a single
        /// slot. Other property changes on those settings are ignored.
        /// </summary>
        private void Child_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Value changes matter. nameof keeps the compared string tied to
            // Setting_Model.Value if that property is renamed.
            if (e.PropertyName == nameof(IRIS.Model.Setting_Model.Value))
            {
                NotifyPropertyChanged(nameof(DoUserName));
            }
        }

        /// <summary>
        /// Each entry pairs a row with a checked flag. UpdateSettings copies each row's current
        /// IsCheckedCheckbox into isChecked. This class never adds entries, so it only refreshes
        /// the flags of pairs that are already present.
        /// </summary>
        public List<PoDoCheckedModel> poDoCheckedList = new List<PoDoCheckedModel>();
        public List<PoDoCheckedModel> poDoPrimaryCheckedList = new List<PoDoCheckedModel>();
        public List<PoDoCheckedModel> poDoDiCheckedList = new List<PoDoCheckedModel>();

        /// <summary>
        /// Main table of start conditions for this output. It is sorted by NumSIgnForView once
        /// ReinitSettings sets the selector. UpdateData fills these rows from data1, and it fills
        /// the telecontrol and power-quality rows here as well.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoDo_ = new SortableObservableCollection<M4_PoSign>();
        public SortableObservableCollection<M4_PoSign> PoDo
        {
            get { return PoDo_; }
            set
            {
                PoDo_ = value;
                NotifyPropertyChangedNew("PoDo");
            }
        }

        /// <summary>
        /// Subset of PoDo whose checkbox is ticked, kept in step by UpdateSettings. The collection
        /// holds the same row objects, not copies, so a value written into a row shows in both
        /// tables.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoDoViewed_ = new SortableObservableCollection<M4_PoSign>();
        public SortableObservableCollection<M4_PoSign> PoDoViewed
        {
            get { return PoDoViewed_; }
            set
            {
                PoDoViewed_ = value;
                NotifyPropertyChangedNew("PoDoViewed");
            }
        }

        /// <summary>
        /// Power rows (P, Q and S limits) built by ReinitSettings. UpdateData fills their current
        /// values from dataPrim and divides them by 1000.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoDoPrimary_ = new SortableObservableCollection<M4_PoSign>();
        public SortableObservableCollection<M4_PoSign> PoDoPrimary
        {
            get { return PoDoPrimary_; }
            set
            {
                PoDoPrimary_ = value;
                NotifyPropertyChangedNew("PoDoPrimary");
            }
        }

        /// <summary>
        /// Ticked subset of PoDoPrimary, maintained by UpdateSettings in the same way as
        /// PoDoViewed.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoDoPrimaryViewed_ = new SortableObservableCollection<M4_PoSign>();
        public SortableObservableCollection<M4_PoSign> PoDoPrimaryViewed
        {
            get { return PoDoPrimaryViewed_; }
            set
            {
                PoDoPrimaryViewed_ = value;
                NotifyPropertyChangedNew("PoDoPrimaryViewed");
            }
        }

        /// <summary>
        /// Fifteen discrete-input rows, one per bit of PoFlagsDi, rebuilt by InitPoDiSetting.
        /// UpdateData sets row i's Po from dataDi[i]. TypeRukzak hides the rows beyond the inputs
        /// the backpack provides.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoDoDi_ = new SortableObservableCollection<M4_PoSign>();
        public SortableObservableCollection<M4_PoSign> PoDoDi
        {
            get
            {
                return PoDoDi_;
            }
            set
            {
                PoDoDi_ = value;
                NotifyPropertyChangedNew("PoDoDi");
            }
        }

        /// <summary>
        /// Ticked subset of PoDoDi, maintained by UpdateSettings.
        /// </summary>
        private SortableObservableCollection<M4_PoSign> PoDoDiViewed_ = new SortableObservableCollection<M4_PoSign>();
        public SortableObservableCollection<M4_PoSign> PoDoDiViewed
        {
            get
            {
                return PoDoDiViewed_;
            }
            set
            {
                PoDoDiViewed_ = value;
                NotifyPropertyChangedNew("PoDoDiViewed");
            }
        }

        M4_PoSign Imax_;
        public M4_PoSign Imax
        {
            get { return Imax_; }
            set
            {
                Imax_ = value;
                NotifyPropertyChanged("Imax");
            }
        }

        M4_PoSign Imin_;
        public M4_PoSign Imin
        {
            get { return Imin_; }
            set
            {
                Imin_ = value;
                NotifyPropertyChanged("Imin");
            }
        }
        M4_PoSign _3I0_;
        public M4_PoSign _3I0
        {
            get { return _3I0_; }
            set
            {
                _3I0_ = value;
                NotifyPropertyChanged("_3I0");
            }
        }

        M4_PoSign Umax_;
        public M4_PoSign Umax
        {
            get { return Umax_; }
            set
            {
                Umax_ = value;
                NotifyPropertyChanged("Umax");
            }
        }
        M4_PoSign Umin_;
        public M4_PoSign Umin
        {
            get { return Umin_; }
            set
            {
                Umin_ = value;
                NotifyPropertyChanged("Umin");
            }
        }
        M4_PoSign _3U0_;
        public M4_PoSign _3U0
        {
            get { return _3U0_; }
            set
            {
                _3U0_ = value;
                NotifyPropertyChanged("_3U0");
            }
        }

        /// <summary>
        /// Per-output word of enabled start conditions. Every measurement and power row built in
        /// ReinitSettings holds this same instance as pPoFlagsDo, each with its own NumBitPo.
        /// SetAllUstValues and GetAllUstValues move its Value as a single array entry.
        /// </summary>
        ModelSetting PoFlagsDo_;
        public ModelSetting PoFlagsDo
        {
            get { return PoFlagsDo_; }
            set
            {
                PoFlagsDo_ = value;
                NotifyPropertyChanged("PoFlagsDo");
                // Also raises PoDo, so bindings on the row table refresh together with the flag
                // word.
                NotifyPropertyChanged("PoDo");
            }
        }

        /// <summary>
        /// Flag word for the power-quality condition, referenced by the row that InitPqUSetting
        /// adds. Its setter raises the PoFlagsDo and PoDo notifications and none under its own
        /// name.
        /// </summary>
        ModelSetting PqUControlPo_;
        public ModelSetting PqUControlPo
        {
            get => PqUControlPo_;
            set
            {
                PqUControlPo_ = value;
                NotifyPropertyChanged("PoFlagsDo");
                NotifyPropertyChanged("PoDo");
            }
        }

        /// <summary>
        /// Per-output telecontrol flag word. The telecontrol row holds it as pPoFlagsDo, next to
        /// the shared command word.
        /// </summary>
        ModelSetting RS485ControlPo_;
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
        /// Static field: the first constructor that finds it null creates it, and all later
        /// instances share it. Every output's telecontrol row therefore points at the same command
        /// word and tells itself apart only by Rs485NumBitPo, which equals the output index.
        /// Assigning the property on any one instance replaces the value for all instances.
        /// </summary>
        static ModelSetting RS485ControlCommandPo_;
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
        /// Discrete-input flag word for this output, with id SETTINGS_POFLAGS_DI1 plus the index.
        /// Every row in PoDoDi shares it as pPoFlagsDo.
        /// </summary>
        ModelSetting PoFlagsDi_;
        public ModelSetting PoFlagsDi
        {
            get => PoFlagsDi_;
            set
            {
                PoFlagsDi_ = value;
                NotifyPropertyChangedNew("PoFlagsDi");
            }
        }

        /// <summary>
        /// Inversion word that goes with PoFlagsDi. Bit i marks input i as inverted.
        /// SetAllUstValues reads it back into each row's IsInverted.
        /// </summary>
        ModelSetting PoFlagsDiInversion_;
        public ModelSetting PoFlagsDiInversion
        {
            get => PoFlagsDiInversion_;
            set
            {
                PoFlagsDiInversion_ = value;
                NotifyPropertyChangedNew("PoFlagsDiInversion");
            }
        }

        /// <summary>
        /// Settings that hold the user-given output name, one character code per entry, in order.
        /// Entries may be null: both DoUserName accessors count a null slot as 0 and skip it when
        /// writing. Slot 0 gates authorization in the setter, so the list must have at least one
        /// entry.
        /// </summary>
        private List<Setting_Model> doUserNameUsts_;

        /// <summary>
        /// Builds the per-output settings for DO_NUM 0 to 3 from the memory-map metadata (min, max,
        /// step, divider), then seeds the row tables. For any other DO_NUM the switch matches
        /// nothing and those settings stay null. The Init methods still run and then read setting
        /// id 0 for the telecontrol and power-quality rows.
        /// </summary>
        public M4_DoModelView_Iris120(int DO_NUM, List<Setting_Model> doUserNameUsts)
        {
            int id = 0;
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew setting;
            doIndex = DO_NUM;
            doUserNameUsts_ = doUserNameUsts;
            // Subscribes to each non-null name slot so that Child_PropertyChanged can report
            // DoUserName changes. Null slots are skipped here and in every later use of the list.
            for (int i = 0; i < doUserNameUsts_.Count; i++)
            {
                if (doUserNameUsts_[i] != null)
                {
                    doUserNameUsts_[i].PropertyChanged += Child_PropertyChanged;
                }
            }

            // Each case reads the same ten settings, whose names end in the output number. Only
            // the first output marks itself through isDO_default, and that flag makes IsVisibleDo
            // true whatever the backpack type.
            switch (DO_NUM)
            {
                case 0: // do1
                    {
                        // Each ModelSetting takes its id plus the range, step and divider the
                        // memory map reports for that id, so the limits come from the map rather
                        // than from this class.
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOLOG1;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoLog_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOTTYPE1;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoTtype_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DORTYPE1;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoRType_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOT_TIME1;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoTTime_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOR_TIME1;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoRTime_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGS_DO1;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        PoFlagsDo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOINV1;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoInv_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);
                                                
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DORESETMASK1;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        // Unlike the other settings, the reset mask is a Setting_Model. It is
                        // built from the map's long name, divider, Modbus address, dimension and
                        // setting type for the mask id.
                        DO_reset_ = new Setting_Model(id, 0 /*2025 01 14 = 0 since f 1.3.62 mt-1193*/, "1234", setting.LongName, 0, (int)setting.Divider, (short)setting.AddrMb, setting.Dimension, (Setting_Model.EnumUstType)setting.TypeUst);

                        // телеуправление
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGSKO1;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        RS485ControlPo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        // контроль параметров качества ээ
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_PQU_CONTROL_DO1;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        PqUControlPo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        // Assigned through the property so that IsVisibleDo is announced as well.
                        // Cases 1 to 3 assign false.
                        isDO_default = true;
                    }
                    break;
                case 1: // do2
                    {
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOLOG2;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoLog_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOTTYPE2;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoTtype_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DORTYPE2;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoRType_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOT_TIME2;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoTTime_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOR_TIME2;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoRTime_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGS_DO2;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        PoFlagsDo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOINV2;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoInv_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        // телеуправление
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGSKO2;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        RS485ControlPo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        isDO_default = false;

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DORESETMASK2;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DO_reset_ = new Setting_Model(id, 0 /*2025 01 14 = 0 since f 1.3.62 mt-1193*/, "1234", setting.LongName, 0, (int)setting.Divider, (short)setting.AddrMb, setting.Dimension, (Setting_Model.EnumUstType)setting.TypeUst);

                        // контроль параметров качества ээ
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_PQU_CONTROL_DO2;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        PqUControlPo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);
                    }
                    break;
                case 2: // do3
                    {
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOLOG3;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoLog_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOTTYPE3;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoTtype_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DORTYPE3;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoRType_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOT_TIME3;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoTTime_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOR_TIME3;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoRTime_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGS_DO3;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        PoFlagsDo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOINV3;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoInv_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        // телеуправление
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGSKO3;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        RS485ControlPo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        isDO_default = false;

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DORESETMASK3;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DO_reset_ = new Setting_Model(id, 0 /*2025 01 14 = 0 since f 1.3.62 mt-1193*/, "1234", setting.LongName, 0, (int)setting.Divider, (short)setting.AddrMb, setting.Dimension, (Setting_Model.EnumUstType)setting.TypeUst);

                        // контроль параметров качества ээ
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_PQU_CONTROL_DO3;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        PqUControlPo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);
                    }
                    break;
                case 3: // do4
                    {
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOLOG4;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoLog_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOTTYPE4;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoTtype_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DORTYPE4;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoRType_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOT_TIME4;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoTTime_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOR_TIME4;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoRTime_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGS_DO4;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        PoFlagsDo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DOINV4;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DoInv_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        // телеуправление
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGSKO4;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        RS485ControlPo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                        isDO_default = false;

                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_DORESETMASK4;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        DO_reset_ = new Setting_Model(id, 0 /*2025 01 14 = 0 since f 1.3.62 mt-1193*/, "1234", setting.LongName, 0, (int)setting.Divider, (short)setting.AddrMb, setting.Dimension, (Setting_Model.EnumUstType)setting.TypeUst);

                        // контроль параметров качества ээ
                        id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_PQU_CONTROL_DO4;
                        setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                        PqUControlPo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);
                    }
                    break;
            }

            // The shared telecontrol command word is created only once, by whichever instance is
            // constructed first. Later instances reuse it, so its id does not depend on any output
            // index.
            if (RS485ControlCommandPo_ == null)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_TUCONTROLSPOFLAGS;
                setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                RS485ControlCommandPo_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);
            }

            // Seeds PoDo with the telecontrol and power-quality rows and PoDoDi with fifteen input
            // rows. InitPoDiSetting also creates PoFlagsDi_ and PoFlagsDiInversion_, which
            // SetAllUstValues and GetAllUstValues dereference.
            InitRs485Setting(doIndex);
            InitPqUSetting(doIndex);
            InitPoDiSetting(doIndex);
        }

        /// <summary>
        /// Adds the telecontrol row for the output. Its GranSignPo is a fresh ModelSetting on the
        /// output's telecontrol id, separate from RS485ControlPo. The row holds RS485ControlPo as
        /// its per-output flags, next to the shared command word. NumSIgnForView 17 sorts the row
        /// after the frequency rows, which use 15 and 16.
        /// </summary>
        void InitRs485Setting(int doIndex)
        {
            int id = 0;
            // These are independent ifs, and at most one of them matches. An index outside 0 to 3
            // leaves id at 0, so GetSetting is asked for setting 0.
            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGSKO1;
            }

            if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGSKO2;
            }

            if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGSKO3;
            }

            if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGSKO4;
            }

            Modbus.MemoryMap.MemoryMapDevice.SettingsNew setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            // IsRs485 true and IsVisibleSostPo false set this row apart from the measurement rows.
            // Rs485NumBitPo takes the output index, so output 3's row carries 3 against the shared
            // command word, and output 0's row carries 0.
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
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
                NumSIgnForView = 17
            });
        }

        /// <summary>
        /// Adds the power-quality row and marks it PoType.PowerQuality. UpdateData can then drive
        /// its Po from the PqState_IsOutside argument instead of the trip-bit array. NumSIgnForView
        /// 18 puts it last in the sorted table.
        /// </summary>
        void InitPqUSetting(int doIndex) {
            int id = 0;
            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_PQU_CONTROL_DO1;
            }

            if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_PQU_CONTROL_DO2;
            }

            if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_PQU_CONTROL_DO3;
            }

            if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_PQU_CONTROL_DO4;
            }

            Modbus.MemoryMap.MemoryMapDevice.SettingsNew setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            // NumBitPo 0 sends this row through whatever case value 0 selects in the NumBitPo
            // switches of SetAllUstValues, GetAllUstValues and UpdateData. When PqState_IsOutside
            // is null, UpdateData reads its Po from bit doIndex * 21 + 0.
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "ПКЭ: dU",
                SignBigLittle = "",
                Dimenshion = "",
                NumBitPo = 0,
                Tip = "Контроль медленных изменений напряжения",
                pPoFlagsDo = PqUControlPo,
                IsVisibleSostPo = true,
                IsRs485 = false,
                NumSIgnForView = 18,
                IsListUst = false,
                IsVisibleCurValue = false,
                IsVisibleUstBolsheRavno = false,
                Type = M4_PoSign.PoType.PowerQuality
            });
        }

        /// <summary>
        /// Creates this output's discrete-input flag and inversion settings and adds the fifteen
        /// input rows that share them. For an index of 4 or more the settings are not created, and
        /// the rows get whatever PoFlagsDi_ and PoFlagsDiInversion_ already held.
        /// </summary>
        void InitPoDiSetting(int doIndex)
        {
            int id = 0;
            // The id arithmetic relies on the DI1 to DI4 flag ids, and likewise the inversion ids,
            // being consecutive in Iris120Ust. Output 2, for example, uses SETTINGS_POFLAGS_DI1 +
            // 2.
            if (doIndex < 4)
            {
                // для выхода Do[doIndex] Di  имеет свою уставку на инверсию
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGS_DI1 + doIndex;
                Modbus.MemoryMap.MemoryMapDevice.SettingsNew setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                PoFlagsDi_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);

                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_POFLAGS_DI1_INVERSION + doIndex;
                setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
                PoFlagsDiInversion_ = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider);
            }

            // Row 0 is the base unit's input and is named DI; rows 1 to 14 are DI1 to DI14.
            // NumBitPo and NumSIgnForView both equal i. Row i therefore maps to bit i of the flag
            // and inversion words and to dataDi[i] in UpdateData.
            for (int i = 0; i < 15; i++)
            {
                PoDoDi.Add(new M4_PoSign()
                {
                    Name = "DI" + (i == 0 ? "" : i.ToString()),
                    NumBitPo = i,
                    Tip = (i == 0 ? "Дискретный вход базы" : "Дискретный вход " + i.ToString()),
                    pPoFlagsDo = PoFlagsDi_,
                    pPoFlagsDiInvert = PoFlagsDiInversion_,
                    IsRs485 = false,
                    IsVisibleSostPo = true,
                    IsVisibleCurValue = false,
                    IsVisibleUstBolsheRavno = false,
                    NumSIgnForView = i,
                    IsInvertable = true
                });
            }
        }

        /// <summary>
        /// Rebuilds all three row tables for the current doIndex. PoDo ends with 17 rows (eight
        /// single limits, five two-setting rows, two frequency rows, telecontrol and power
        /// quality), PoDoPrimary with six power rows and PoDoDi with fifteen input rows. The Viewed
        /// collections are not touched here; UpdateSettings reconciles them later.
        /// </summary>
        public void ReinitSettings()
        {
            int id = 0;
            // Rows are sorted by NumSIgnForView, lowest first. Several rows share 9 or 15, so
            // their relative order depends on the sorting collection.
            PoDo.SortingSelector = (x => x.NumSIgnForView);
            PoDo.Ascending = true;
            // Clearing first stops a second call from duplicating rows, including the rows the
            // constructor already added through the Init methods.
            if (PoDo != null && PoDo.Count > 0)
            {
                PoDo.Clear();
            }

            if (PoDoPrimary != null && PoDoPrimary.Count > 0)
            {
                PoDoPrimary.Clear();
            }

            if (PoDoDi != null && PoDoDi.Count > 0)
            {
                PoDoDi.Clear();
            }


            // Each limit row picks its id with an else-if chain on doIndex. For an index outside 0
            // to 3 the id keeps its previous value, which is 0 for this first row. Only the Fmax
            // step throws for such an index.
            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_IMAX_PO1;
            }
            else if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_IMAX_PO2;
            }
            else if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_IMAX_PO3;
            }
            else if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_IMAX_PO4;
            }
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            // Measurement rows share PoFlagsDo and differ by NumBitPo. NumBitPo is their position
            // among the output's trip bits and, cast to IdPoIris120, the case that
            // SetAllUstValues, GetAllUstValues and UpdateData use for them. NumSIgnForView sets
            // display order only, here 1.
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "Imax = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 0,
                Tip = "Срабатывает при превышении действующим значением любого из подключенных фазных токов величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 1
            });

            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_IMIN_PO1;
            }
            else if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_IMIN_PO2;
            }
            else if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_IMIN_PO3;
            }
            else if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_IMIN_PO4;
            }

            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "Imin = ",
                SignBigLittle = "≤",
                Dimenshion = "А",
                NumBitPo = 1,
                Tip = "Срабатывает при снижении действующего значения всех подключенных фазных токов ниже величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 2
            });

            // Starting from the first output's id and then overriding by index means an
            // out-of-range index reads the first output's 3I0 setting rather than id 0.
            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_3I0MAX_PO1;
            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_3I0MAX_PO1;
            }
            else if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_3I0MAX_PO2;
            }
            else if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_3I0MAX_PO3;
            }
            else if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_3I0MAX_PO4;
            }
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "3I0max = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 2,
                Tip = "Срабатывает при превышении действующим значением тока нулевой последовательности величины уставки.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 3
            });

            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_UMAX_PO1;
            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_UMAX_PO1;
            }
            else if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_UMAX_PO2;
            }
            else if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_UMAX_PO3;
            }
            else if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_UMAX_PO4;
            }
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "Umax = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 3,
                Tip = "Срабатывает при превышении действующим значением любого подключенного линейного или фазного напряжения величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 6
            });

            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_UMIN_PO1;
            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_UMIN_PO1;
            }
            else if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_UMIN_PO2;
            }
            else if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_UMIN_PO3;
            }
            else if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_UMIN_PO4;
            }
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "Umin = ",
                SignBigLittle = "≤",
                Dimenshion = "В",
                NumBitPo = 4,
                Tip = "Срабатывает при снижении действующего значения всех подключенных линейных или фазных напряжений ниже величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 7
            });

            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_3U0MAX_PO1;
            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_3U0MAX_PO1;
            }
            else if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_3U0MAX_PO2;
            }
            else if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_3U0MAX_PO3;
            }
            else if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_3U0MAX_PO4;
            }
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "3U0max = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 5,
                Tip = "Срабатывает при превышении действующим значением напряжения нулевой последовательности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 8
            });

            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_I2MAX_PO1;
            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_I2MAX_PO1;
            }
            else if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_I2MAX_PO2;
            }
            else if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_I2MAX_PO3;
            }
            else if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_I2MAX_PO4;
            }
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            // I2max gets NumSIgnForView 4 although it is added after the voltage rows, so after
            // sorting it appears directly after 3I0max and before Umax.
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "I2max = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 6,
                Tip = "Срабатывает при превышении действующим значением тока обратной последовательности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 4
            });

            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_U2MAX_PO1;
            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_U2MAX_PO1;
            }
            else if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_U2MAX_PO2;
            }
            else if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_U2MAX_PO3;
            }
            else if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_U2MAX_PO4;
            }
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "U2max = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 7,
                Tip =
                    "Срабатывает при превышении действующим значением напряжения обратной последовательности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 9
            });

            // The telecontrol, power-quality and input rows are re-added here after the Clear
            // above. InitPoDiSetting also creates new flag and inversion settings. References to
            // the earlier PoFlagsDi or PoFlagsDiInversion objects obtained before this call
            // therefore no longer match the rows.
            InitRs485Setting(doIndex);

            InitPqUSetting(doIndex);

            InitPoDiSetting(doIndex);

            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_COSMIN_PO1c;
            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_COSMIN_PO1c;
            }
            else if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_COSMIN_PO2c;
            }
            else if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_COSMIN_PO3c;
            }
            else if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_COSMIN_PO4c;
            }

            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            int id2 = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_COSMIN_PO1v;
            if (doIndex == 0)
            {
                id2 = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_COSMIN_PO1v;
            }
            else if (doIndex == 1)
            {
                id2 = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_COSMIN_PO2v;
            }
            else if (doIndex == 2)
            {
                id2 = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_COSMIN_PO3v;
            }
            else if (doIndex == 3)
            {
                id2 = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_COSMIN_PO4v;
            }
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew setting2 = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id2);
            // The |cos φ| row has no GranSignPo. Its two limits live in DopSettings, trip first
            // and return second, and UpdateSettings, SetAllUstValues and GetAllUstValues move them
            // by each setting's Id. IsCosValue and IsBlockedVisible go with the blocking state
            // that SetCosFiBlockReason sets during UpdateData.
            PoDo.Add(new M4_PoSign()
            {
                DopSettings = new System.Collections.ObjectModel.ObservableCollection<ModelSetting>()
                {
                    new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider)
                    {
                        Tip = "Срабатывание"
                    },
                    new ModelSetting(id2, setting2.Min, setting2.Max, setting2.Step, setting2.Divider)
                    {
                        Tip = "Возврат"
                    }
                },
                Name = "|COSmin| =",
                Dimenshion = "",
                NumBitPo = 15,
                Tip =
                    "Срабатывает при снижении модуля коэффициента мощности ниже величины уставки.\r\nРаботает с регулируемой уставкой на возврат.\r\nВАЖНО! Уставка срабатывания должна быть меньше величины уставки возврата.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = true,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleUstBolsheRavno = false,
                IsCosValue = true,
                IsBlockedVisible = true
            });

            // The four incremental rows (dI, dI2, d3I0, dU) each hold a trip setting and a
            // dead-zone setting in DopSettings. They use the same *_PO1 ids for every output
            // index, so all outputs' rows of these kinds point at the same array entries.
            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_IAB_PO1;
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            int id3 = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_LAB_PO1;
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew setting3 = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id3);
            PoDo.Add(new M4_PoSign()
            {
                DopSettings = new System.Collections.ObjectModel.ObservableCollection<ModelSetting>()
                {
                    new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider)
                    {
                        Tip = "Срабатывание",
                        Dimenshion = "%"
                    },
                    new ModelSetting(id3, setting3.Min, setting3.Max, setting3.Step, setting3.Divider)
                    {
                        Tip = "Зона\nнечувствительности",
                        Dimenshion = "%"
                    }
                },
                Name = "dImax = ",
                SignBigLittle = "≥",
                Dimenshion = "%",
                NumBitPo = 8,
                Tip =
                    "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) фазных токов величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false
            });


            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_I2AB_PO1;
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            id3 = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_L2AB_PO1;
            setting3 = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id3);
            PoDo.Add(new M4_PoSign()
            {
                DopSettings = new System.Collections.ObjectModel.ObservableCollection<ModelSetting>()
                {
                    new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider)
                    {
                        Tip = "Срабатывание",
                        Dimenshion = "%"
                    },
                    new ModelSetting(id3, setting3.Min, setting3.Max, setting3.Step, setting3.Divider)
                    {
                        Tip = "Зона\nнечувствительности",
                        Dimenshion = "%"
                    }
                },
                Name = "dI2max = ",
                Dimenshion = "%",
                NumBitPo = 16,
                Tip =
                    "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока обратной последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false
            });


            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_3IAB_PO1;
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            id3 = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_L3IAB_PO1;
            setting3 = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id3);
            PoDo.Add(new M4_PoSign()
            {
                DopSettings = new System.Collections.ObjectModel.ObservableCollection<ModelSetting>()
                {
                    new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider)
                    {
                        Tip = "Срабатывание",
                        Dimenshion = "%"
                    },
                    new ModelSetting(id3, setting3.Min, setting3.Max, setting3.Step, setting3.Divider)
                    {
                        Tip = "Зона\nнечувствительности",
                        Dimenshion = "%"
                    }
                },
                Name = "d3I0max =",
                Dimenshion = "%",
                NumBitPo = 17,
                Tip =
                    "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока нулевой последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false
            });


            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_UAB_PO1;
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            id3 = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_LUAB_PO1;
            setting3 = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id3);
            PoDo.Add(new M4_PoSign()
            {
                DopSettings = new System.Collections.ObjectModel.ObservableCollection<ModelSetting>()
                {
                    new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider)
                    {
                        Tip = "Срабатывание",
                        Dimenshion = "%"
                    },
                    new ModelSetting(id3, setting3.Min, setting3.Max, setting3.Step, setting3.Divider)
                    {
                        Tip = "Зона\nнечувствительности",
                        Dimenshion = "%"
                    }
                },
                Name = "dUmax = ",
                Dimenshion = "%",
                NumBitPo = 18,
                Tip =
                    "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) напряжений величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального напряжения прибора), пусковой орган не срабатывает.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false
            });


            // Here an index outside 0 to 3 throws. The earlier rows have already been added to
            // PoDo by then, so the table is left holding only those rows.
            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_FMAX_PO1;
            }
            else if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_FMAX_PO2;
            }
            else if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_FMAX_PO3;
            }
            else if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_FMAX_PO4;
            }
            else
            {
                throw new Exception("TODO ust if DO.Count > 4!");
            }
            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "Fmax = ",
                SignBigLittle = "≥",
                Dimenshion = "Гц",
                NumBitPo = 19,
                Tip = "Срабатывает при превышении частоты сети величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 15
            });

            if (doIndex == 0)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_FMIN_PO1;
            }
            else if (doIndex == 1)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_FMIN_PO2;
            }
            else if (doIndex == 2)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_FMIN_PO3;
            }
            else if (doIndex == 3)
            {
                id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_FMIN_PO4;
            }

            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDo.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "Fmin = ",
                SignBigLittle = "≤",
                Dimenshion = "Гц",
                NumBitPo = 20,
                Tip = "Срабатывает при снижении частоты сети ниже величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 16,
                IsBlockedVisible = true
            });

            //мощности мгновенные
            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_P_MAX_PO1;
            // The six power rows go to PoDoPrimary, not PoDo. UpdateData fills them from dataPrim
            // and divides by 1000. Their NumSIgnForView values run from 10 to 15, an order
            // separate from PoDo's.
            if (doIndex == 0) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_P_MAX_PO1; }
            else if (doIndex == 1) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_P_MAX_PO2; }
            else if (doIndex == 2) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_P_MAX_PO3; }
            else if (doIndex == 3) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_P_MAX_PO4; }

            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "Pmax = ",
                SignBigLittle = "≥",
                Dimenshion = "кВт",
                NumBitPo = 9,
                Tip = "Срабатывает при превышении значением трехфазной активной мощности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 10
            });

            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_P_MIN_PO1;
            if (doIndex == 0) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_P_MIN_PO1; }
            else if (doIndex == 1) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_P_MIN_PO2; }
            else if (doIndex == 2) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_P_MIN_PO3; }
            else if (doIndex == 3) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_P_MIN_PO4; }

            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "Pmin = ",
                SignBigLittle = "≤",
                Dimenshion = "кВт",
                NumBitPo = 10,
                Tip = "Срабатывает при снижении значения трехфазной активной мощности ниже величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 11
            });

            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_Q_MAX_PO1;
            if (doIndex == 0) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_Q_MAX_PO1; }
            else if (doIndex == 1) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_Q_MAX_PO2; }
            else if (doIndex == 2) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_Q_MAX_PO3; }
            else if (doIndex == 3) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_Q_MAX_PO4; }

            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "Qmax = ",
                SignBigLittle = "≥",
                Dimenshion = "квар",
                NumBitPo = 11,
                Tip = "Срабатывает при превышении значением трехфазной реактивной мощности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 12
            });

            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_Q_MIN_PO1;
            if (doIndex == 0) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_Q_MIN_PO1; }
            else if (doIndex == 1) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_Q_MIN_PO2; }
            else if (doIndex == 2) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_Q_MIN_PO3; }
            else if (doIndex == 3) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_Q_MIN_PO4; }

            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "Qmin = ",
                SignBigLittle = "≤",
                Dimenshion = "квар",
                NumBitPo = 12,
                Tip = "Срабатывает при снижении значения трехфазной реактивной мощности ниже величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 13
            });

            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_S_MAX_PO1;
            if (doIndex == 0) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_S_MAX_PO1; }
            else if (doIndex == 1) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_S_MAX_PO2; }
            else if (doIndex == 2) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_S_MAX_PO3; }
            else if (doIndex == 3) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_S_MAX_PO4; }

            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
                Name = "Smax = ",
                SignBigLittle = "≥",
                Dimenshion = "кВА",
                NumBitPo = 13,
                Tip = "Срабатывает при превышении значением трехфазной полной мощности величины уставки.",
                pPoFlagsDo = PoFlagsDo,
                NumSIgnForView = 14
            });

            id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_S_MIN_PO1;
            if (doIndex == 0) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_S_MIN_PO1; }
            else if (doIndex == 1) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_S_MIN_PO2; }
            else if (doIndex == 2) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_S_MIN_PO3; }
            else if (doIndex == 3) { id = (int)Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.SETTINGS_S_MIN_PO4; }

            setting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(id);
            PoDoPrimary.Add(new M4_PoSign()
            {
                GranSignPo = new ModelSetting(id, setting.Min, setting.Max, setting.Step, setting.Divider),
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
        /// Output state from the latest UpdateData that supplied input states.
        /// </summary>
        public bool DOMon
        {
            get => do_;
            set
            {
                do_ = value;
                NotifyPropertyChangedNew("DOMon");
            }
        }

        /// <summary>
        /// State of the first discrete input from the latest UpdateData.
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
        /// True when any input selected in the reset mask is currently on. With inputs 1 and 3 on
        /// the live mask is 0b1010, so a reset MaskValue of 0b0010 gives true and 0b0101 gives
        /// false. The getter throws if DO_Reset is null.
        /// </summary>
        public bool IsDoResetByDi
        {
            get => (DO_Reset.MaskValue & diStatesMask_) != 0;

            // The setter ignores the value. Assigning anything only makes bindings re-read the
            // getter.
            set
            {
                NotifyPropertyChangedNew("IsDoResetByDi");
            }
        }

        /// <summary>
        /// Per-output settings created in the constructor and loaded or stored by SetAllUstValues
        /// and GetAllUstValues. They stay null for an index outside 0 to 3.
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

        private ModelSetting DoInv2_;
        public ModelSetting DoInv2
        {
            get => DoInv2_;
            set
            {
                DoInv2_ = value;
                NotifyPropertyChanged("DoInv2");
            }
        }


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
        /// Marks the first output. The setter announces IsVisibleDo, which reads this flag, and not
        /// its own name.
        /// </summary>
        private bool isDO_default_;
        public bool isDO_default
        {
            get { return isDO_default_; }
            set
            {
                isDO_default_ = value;
                NotifyPropertyChangedNew("IsVisibleDo");
            }
        }

        private int typeRukzak_;
        /// <summary>
        /// Backpack type. Changing it re-announces every visibility flag derived from it. It also
        /// shows only as many input rows as BackPackHelper reports for that type, plus the base
        /// input.
        /// </summary>
        public int TypeRukzak
        {
            get { return typeRukzak_; }
            set
            {
                typeRukzak_ = value;
                NotifyPropertyChangedNew("TypeRukzak");
                NotifyPropertyChangedNew("IsVisibleDo");
                NotifyPropertyChangedNew("IsVisibleAos");
                NotifyPropertyChangedNew("IsVisibleBpDi");
                NotifyPropertyChangedNew("IsVisibleBpDo");

                for (int i = 0; i < PoDoDi.Count; i++)
                {
                    // Row 0, the base input, stays visible for any count of zero or more. With 4
                    // backpack inputs rows 0 to 4 show and rows 5 to 14 hide.
                    PoDoDi[i].IsVisibleInTable = i < (1 + BackPackHelper.GetCountDi(typeRukzak_));
                }
            }
        }

        /// <summary>
        /// The first output is shown whatever the backpack. The others show only when the backpack
        /// type has at least one discrete output.
        /// </summary>
        public bool IsVisibleDo
        {
            get
            {
                if (isDO_default)
                {
                    return true;
                }

                return BackPackHelper.GetCountDo(typeRukzak_) > 0;
            }
            // As with the other visibility flags, the setter ignores the value and only forces
            // bindings to re-read the getter.
            set
            {                
                NotifyPropertyChangedNew("IsVisibleDo");
            }
        }

        /// <summary>
        /// Unlike IsVisibleDo, this ignores isDO_default and depends only on the backpack type.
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
        /// True when the backpack type has at least one analog output, as counted by
        /// BackPackHelper.GetCountAo.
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
        /// True when the backpack type has at least one discrete input. TypeRukzak uses the same
        /// count to decide how many input rows are visible.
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
        /// Output name stored as one character code per name setting and converted with code page
        /// CP866 in both directions.
        /// </summary>
        public string DoUserName
        {
            get
            {
                // The array has one element per slot. Null slots contribute 0, so a gap in the
                // slot list reads as a zero code at that position.
                int[] doUserNameCharCodes = new int[doUserNameUsts_.Count];

                for (int i = 0; i < doUserNameUsts_.Count; i++)
                {
                    doUserNameCharCodes[i] = doUserNameUsts_[i] != null ? doUserNameUsts_[i].Value : 0;
                }

                return IrisConverter.Int32ArrToStr(doUserNameCharCodes, "CP866");
            }

            set
            {
                // Codes past the last slot are dropped, and slots beyond the last code get 0, so a
                // short name clears the tail. With four slots and two codes the values become
                // code0, code1, 0, 0.
                int[] doUserNameCharCodes = IrisConverter.StrToInt32Arr(value, "CP866");
                int[] newSettingsValues = new int[doUserNameUsts_.Count];
                int[] newSettingsId = new int[doUserNameUsts_.Count];
                for (int i = 0; i < newSettingsValues.Length; i++)
                {
                    if (doUserNameUsts_[i] != null)
                    {
                        // Values and ids are filled only for non-null slots. The filters below use
                        // the same index test, so the zeros left at null positions are never sent.
                        newSettingsValues[i] = i < doUserNameCharCodes.Length ? doUserNameCharCodes[i] : 0;
                        newSettingsId[i] = doUserNameUsts_[i].IdUst;
                    }
                }


                // Authorization and the write are gated on slot 0. If slot 0 is null nothing is
                // written, yet the change is still announced below.
                if (doUserNameUsts_[0] != null)
                {
                    // If slot 0's authorization delegate returns false, the write is blocked. If
                    // slot 0 has no delegate, the write goes ahead.
                    if (doUserNameUsts_[0].authorization == null || doUserNameUsts_[0].authorization.Invoke())
                    {
                        // Offline, the models are updated without contacting the device. Online,
                        // only non-null slots are sent, and filtering ids and values with the same
                        // index predicate keeps them paired. If SetMultipleSettingsDWords returns
                        // false, the models keep their old values.
                        if (IsOffline || Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN)
                            .SetMultipleSettingsDWords(newSettingsId.Where((v, k) => doUserNameUsts_[k] != null).ToArray(), newSettingsValues.Where((v, k) => doUserNameUsts_[k] != null).ToArray()))
                        {
                            for (int i = 0; i < doUserNameUsts_.Count; i++)
                            {
                                // Null entries are skipped, as in the loop above.
                                if (doUserNameUsts_[i] != null)
                                {
                                    doUserNameUsts_[i].Value = newSettingsValues[i];
                                }
                            }
                        }
                    }
                }

                // Raised in every case, so a binding re-reads the stored name and shows the old
                // one when the write was refused or skipped.
                NotifyPropertyChangedNew("DoUserName");
            }

        }


        /// <summary>
        /// Refreshes the Viewed tables and the values of rows that keep their limits in
        /// DopSettings. Without an array it reads the settings from the connected device. With one,
        /// it uses the array as given, indexed by setting id.
        /// </summary>
        public bool UpdateSettings(int[] allUstVal = null)
        {

            if(allUstVal == null){
                // The array has 476 entries, so every DopSettings Id read below must be less than
                // 476.
                allUstVal = new int[476];
                // The cast throws InvalidCastException if the current memory map is not an
                // MMIris120.
                var memMapDevice = (Modbus.MemoryMap.MemoryMapDevice.MMIris120) Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN);
                // The first output reads only the s_pSETTINGS_PO_DWORDLEN block. The other outputs
                // also read the s_pSETTINGS_PO_DOS_DWORDLEN block into the same array.
                if (this.doIndex == 0)
                {
                    memMapDevice.GetSettingsArray(Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.s_pSETTINGS_PO_DWORDLEN, ref allUstVal, 2);
                }
                else
                {
                    memMapDevice.GetSettingsArray(
                        Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.s_pSETTINGS_PO_DWORDLEN, ref allUstVal, 2);

                    memMapDevice.GetSettingsArray(
                        Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.s_pSETTINGS_PO_DOS_DWORDLEN, ref allUstVal, 2);
                }
            }

            // Runs on the UI thread because the Viewed collections are bound to views.
            // Dispatcher.Invoke waits until the delegate has finished, so the value loop that
            // follows runs after the tables are reconciled.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                for (int i = 0; i < PoDo.Count; i++)
                {
                    if (PoDo[i].IsCheckedCheckbox)
                    {
                        // The Contains check keeps a row from being added twice when it stays
                        // ticked across calls.
                        if (!PoDoViewed.Contains(PoDo[i]))
                        {
                            PoDoViewed.Add(PoDo[i]);
                        }
                    }
                    else
                    {
                        // Unticked rows are removed, so the view follows the checkboxes in both
                        // directions.
                        PoDoViewed.Remove(PoDo[i]);
                    }
                }

                for (int i = 0; i < PoDoPrimary.Count; i++)
                {
                    if (PoDoPrimary[i].IsCheckedCheckbox)
                    {
                        if (!PoDoPrimaryViewed.Contains(PoDoPrimary[i]))
                        {
                            PoDoPrimaryViewed.Add(PoDoPrimary[i]);
                        }
                    }
                    else
                    {
                        PoDoPrimaryViewed.Remove(PoDoPrimary[i]);
                    }
                }

                for (int i = 0; i < PoDoDi.Count; i++)
                {
                    if (PoDoDi[i].IsCheckedCheckbox)
                    {
                        if (!PoDoDiViewed.Contains(PoDoDi[i]))
                        {
                            PoDoDiViewed.Add(PoDoDi[i]);
                        }
                    }
                    else
                    {
                        PoDoDiViewed.Remove(PoDoDi[i]);
                    }
                }
                

                // Copies each pair's current checkbox state into its isChecked flag, for all three
                // pair lists.
                for (int i = 0; i < poDoCheckedList.Count; i++)
                {
                    poDoCheckedList[i].isChecked = poDoCheckedList[i].po.IsCheckedCheckbox;
                }

                for (int i = 0; i < poDoPrimaryCheckedList.Count; i++)
                {
                    poDoPrimaryCheckedList[i].isChecked = poDoPrimaryCheckedList[i].po.IsCheckedCheckbox;
                }

                for (int i = 0; i < poDoDiCheckedList.Count; i++)
                {
                    poDoDiCheckedList[i].isChecked = poDoDiCheckedList[i].po.IsCheckedCheckbox;
                }
            }));

            // Only the five kinds that keep their limits in DopSettings are updated here.
            // Single-limit rows keep their values until SetAllUstValues runs.
            int count = PoDo.Count();
            for (int i = 0; i < count; i++)
            {
                Modbus.MemoryMap.MemoryMapDevice.IdPoIris120 a = (Modbus.MemoryMap.MemoryMapDevice.IdPoIris120)PoDo[i].NumBitPo;
                switch (a)
                {
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dI_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.COS_MIN:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dI2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.d3I0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dU_MAX_PO:
                        {
                            // DopSettings is enumerated only for these cases, so any row whose
                            // NumBitPo maps to one of them must have DopSettings set.
                            int count2 = PoDo[i].DopSettings.Count();
                            for (int j = 0; j < count2; j++)
                            {
                                int id = PoDo[i].DopSettings[j].Id;
                                int value = allUstVal[id];
                                PoDo[i].DopSettings[j].Value = value;
                            }
                        }
                        break;
                }
            }

            // Every path that reaches the end returns true.
            return true;
        }

        /// <summary>
        /// Loads this output's models from a flat array indexed by setting id; GetAllUstValues does
        /// the reverse. The array must be long enough for every id used here, including the fixed
        /// ids of the incremental rows and the shared command word.
        /// </summary>
        public void SetAllUstValues(ref int[] allUstValue)
        {
            // An index outside 0 to 3 skips the output settings but still loads the rows and flag
            // words below.
            switch (doIndex)
            {
                case 0:
                    DoLog.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOLOG1];
                    DoTtype.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOTTYPE1];
                    DoRType.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORTYPE1];
                    DoInv.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOINV1];
                    DoTTime.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOT_TIME1];
                    DoRTime.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOR_TIME1];
                    DO_Reset.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORESETMASK1];
                    break;
                case 1:
                    DoLog.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOLOG2];
                    DoTtype.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOTTYPE2];
                    DoRType.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORTYPE2];
                    DoInv.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOINV2];
                    DoTTime.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOT_TIME2];
                    DoRTime.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOR_TIME2];
                    DO_Reset.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORESETMASK2];
                    break;
                case 2:
                    DoLog.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOLOG3];
                    DoTtype.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOTTYPE3];
                    DoRType.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORTYPE3];
                    DoInv.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOINV3];
                    DoTTime.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOT_TIME3];
                    DoRTime.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOR_TIME3];
                    DO_Reset.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORESETMASK3];
                    break;
                case 3:
                    DoLog.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOLOG4];
                    DoTtype.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOTTYPE4];
                    DoRType.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORTYPE4];
                    DoInv.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOINV4];
                    DoTTime.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOT_TIME4];
                    DoRTime.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOR_TIME4];
                    DO_Reset.Value = allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORESETMASK4];
                    // The self-assignment only raises the DO_Reset notifications, including
                    // IsDoResetByDi. Of the four cases, only the fourth output does this.
                    DO_Reset = DO_Reset;
                    break;
            }

            // Rows are dispatched by NumBitPo cast to IdPoIris120. A row's NumBitPo must therefore
            // match the enum member of its kind for the right fields to be loaded.
            int count = PoDo.Count();
            for (int i = 0; i < count; i++)
            {
                Modbus.MemoryMap.MemoryMapDevice.IdPoIris120 a = (Modbus.MemoryMap.MemoryMapDevice.IdPoIris120)PoDo[i].NumBitPo;
                switch (a)
                {
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.F_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.F_MIN_PO:
                        // For single-limit rows, GranSignPo's Id is both the setting id and the
                        // index into the array.
                        PoDo[i].GranSignPo.Value = allUstValue[PoDo[i].GranSignPo.Id];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dI_MAX_PO:
                        {
                            // The dI row built by ReinitSettings has no GranSignPo, so this guard
                            // skips and only its DopSettings are loaded.
                            if (PoDo[i].GranSignPo != null)
                            {
                                PoDo[i].GranSignPo.Value =
                                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_TN_ORDER1];
                            }
                            int count2 = PoDo[i].DopSettings.Count();
                            for (int j = 0; j < count2; j++)
                            {
                                PoDo[i].DopSettings[j].Value = allUstValue[PoDo[i].DopSettings[j].Id];
                            }
                        }
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.COS_MIN:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dI2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.d3I0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dU_MAX_PO:
                        {
                            int count2 = PoDo[i].DopSettings.Count();
                            for (int j = 0; j < count2; j++)
                            {
                                PoDo[i].DopSettings[j].Value = allUstValue[PoDo[i].DopSettings[j].Id];
                            }
                        }
                        break;
                }
            }

            // Same dispatch, applied to the power table.
            count = PoDoPrimary.Count();
            for (int i = 0; i < count; i++)
            {
                Modbus.MemoryMap.MemoryMapDevice.IdPoIris120 a = (Modbus.MemoryMap.MemoryMapDevice.IdPoIris120)PoDoPrimary[i].NumBitPo;
                switch (a)
                {
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MIN_PO:
                        PoDoPrimary[i].GranSignPo.Value = allUstValue[PoDoPrimary[i].GranSignPo.Id];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dI_MAX_PO:
                        {
                            if (PoDoPrimary[i].GranSignPo != null)
                            {
                                PoDoPrimary[i].GranSignPo.Value =
                                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_TN_ORDER1];
                            }
                            int count2 = PoDoPrimary[i].DopSettings.Count();
                            for (int j = 0; j < count2; j++)
                            {
                                PoDoPrimary[i].DopSettings[j].Value = allUstValue[PoDoPrimary[i].DopSettings[j].Id];
                            }
                        }
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.COS_MIN:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dI2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.d3I0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dU_MAX_PO:
                        {
                            int count2 = PoDoPrimary[i].DopSettings.Count();
                            for (int j = 0; j < count2; j++)
                            {
                                PoDoPrimary[i].DopSettings[j].Value = allUstValue[PoDoPrimary[i].DopSettings[j].Id];
                            }
                        }
                        break;
                }
            }

            // The inversion word is loaded before the loop below reads it back into each input
            // row. Swapping the order would leave IsInverted one load behind.
            PoFlagsDi.Value = allUstValue[PoFlagsDi_.Id];
            PoFlagsDiInversion.Value = allUstValue[PoFlagsDiInversion_.Id];

            foreach (var doDi in PoDoDi)
            {
                // Row i is inverted when bit i of the inversion mask is set. A mask of 0b101 marks
                // DI and DI2 as inverted and DI1 as not inverted. The shift is done on a ulong, so
                // the bits of all fifteen rows fit.
                doDi.IsInverted = (doDi.pPoFlagsDiInvert.MaskValue & ((ulong)1 << doDi.NumBitPo)) != 0;
            }

            // RS485ControlCommandPo is shared, so each instance's call loads the same array entry
            // into the one shared model.
            PoFlagsDo.Value = allUstValue[PoFlagsDo.Id];
            RS485ControlPo.Value = allUstValue[RS485ControlPo.Id];
            RS485ControlCommandPo.Value = allUstValue[RS485ControlCommandPo.Id];
            PqUControlPo.Value = allUstValue[PqUControlPo.Id];
        }

        /// <summary>
        /// Stores this output's models into the flat array at their setting ids, field for field
        /// the reverse of SetAllUstValues. Entries for other ids are left as they were, so several
        /// outputs can write into one array in turn.
        /// </summary>
        public void GetAllUstValues(ref int[] allUstValue)
        {
            switch (doIndex)
            {
                case 0:
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOLOG1] = DoLog.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOTTYPE1] = DoTtype.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORTYPE1] = DoRType.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOINV1] = DoInv.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOT_TIME1] = DoTTime.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOR_TIME1] = DoRTime.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORESETMASK1] = DO_Reset.Value;
                    break;
                case 1:
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOLOG2] = DoLog.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOTTYPE2] = DoTtype.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORTYPE2] = DoRType.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOINV2] = DoInv.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOT_TIME2] = DoTTime.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOR_TIME2] = DoRTime.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORESETMASK2] = DO_Reset.Value;
                    break;
                case 2:
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOLOG3] = DoLog.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOTTYPE3] = DoTtype.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORTYPE3] = DoRType.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOINV3] = DoInv.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOT_TIME3] = DoTTime.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOR_TIME3] = DoRTime.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORESETMASK3] = DO_Reset.Value;
                    break;
                case 3:
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOLOG4] = DoLog.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOTTYPE4] = DoTtype.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORTYPE4] = DoRType.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOINV4] = DoInv.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOT_TIME4] = DoTTime.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DOR_TIME4] = DoRTime.Value;
                    allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_DORESETMASK4] = DO_Reset.Value;
                    break;
            }

            // Same NumBitPo dispatch as in SetAllUstValues, here writing model values into the
            // array.
            int count = PoDo.Count();
            for (int i = 0; i < count; i++)
            {
                Modbus.MemoryMap.MemoryMapDevice.IdPoIris120 a = (Modbus.MemoryMap.MemoryMapDevice.IdPoIris120)PoDo[i].NumBitPo;
                switch (a)
                {
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.F_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.F_MIN_PO:
                        allUstValue[PoDo[i].GranSignPo.Id] = PoDo[i].GranSignPo.Value;
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dI_MAX_PO:
                        {
                            if (PoDo[i].GranSignPo != null)
                            {
                                allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_TN_ORDER1] =
                                    PoDo[i].GranSignPo.Value;
                            }
                            int count2 = PoDo[i].DopSettings.Count();
                            for (int j = 0; j < count2; j++)
                            {
                                allUstValue[PoDo[i].DopSettings[j].Id] = PoDo[i].DopSettings[j].Value;
                            }
                        }
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.COS_MIN:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dI2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.d3I0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dU_MAX_PO:
                        {
                            int count2 = PoDo[i].DopSettings.Count();
                            for (int j = 0; j < count2; j++)
                            {
                                allUstValue[PoDo[i].DopSettings[j].Id] = PoDo[i].DopSettings[j].Value;
                            }
                        }
                        break;
                }
            }

            count = PoDoPrimary.Count();
            for (int i = 0; i < count; i++)
            {
                Modbus.MemoryMap.MemoryMapDevice.IdPoIris120 a = (Modbus.MemoryMap.MemoryMapDevice.IdPoIris120)PoDoPrimary[i].NumBitPo;
                switch (a)
                {
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MIN_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MIN_PO:
                        allUstValue[PoDoPrimary[i].GranSignPo.Id] = PoDoPrimary[i].GranSignPo.Value;
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dI_MAX_PO:
                        {
                            if (PoDoPrimary[i].GranSignPo != null)
                            {
                                allUstValue[(int)Modbus.MemoryMap.MemoryMapDevice.IdUstIris120.ID_TN_ORDER1] =
                                    PoDoPrimary[i].GranSignPo.Value;
                            }
                            int count2 = PoDoPrimary[i].DopSettings.Count();
                            for (int j = 0; j < count2; j++)
                            {
                                allUstValue[PoDoPrimary[i].DopSettings[j].Id] = PoDoPrimary[i].DopSettings[j].Value;
                            }
                        }
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.COS_MIN:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dI2_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.d3I0_MAX_PO:
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.dU_MAX_PO:
                        {
                            int count2 = PoDoPrimary[i].DopSettings.Count();
                            for (int j = 0; j < count2; j++)
                            {
                                allUstValue[PoDoPrimary[i].DopSettings[j].Id] = PoDoPrimary[i].DopSettings[j].Value;
                            }
                        }
                        break;
                }
            }

            allUstValue[PoFlagsDi_.Id] = PoFlagsDi.Value;
            allUstValue[PoFlagsDiInversion_.Id] = PoFlagsDiInversion.Value;

            // Every instance writes the shared command word, so the entry ends up holding the one
            // shared model's value whichever output writes last.
            allUstValue[PoFlagsDo.Id] = PoFlagsDo.Value;
            allUstValue[RS485ControlPo.Id] = RS485ControlPo.Value;
            allUstValue[RS485ControlCommandPo.Id] = RS485ControlCommandPo.Value;
            allUstValue[PqUControlPo.Id] = PqUControlPo.Value;
        }

        /// <summary>
        /// Decides whether the |cos φ| condition is blocked and why, using the readings in data1.
        /// Each failed check appends a line to the reason text. Any failure sets IsBlocked and
        /// replaces the tooltip. If no check fails, IsBlocked is cleared and the previous tooltip
        /// text is left in place.
        /// </summary>
        void SetCosFiBlockReason(int cosFiBlock, M4_PoSign poSign, float[] data1, int I2n, int U2n)
        {
            bool need = false;
            float iA_redAll = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_A];
            float iB_redAll = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_B];
            float iC_redAll = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_C];
            float uAB_all = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_AB];
            float uBC_all = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_BC];
            float uCA_all = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_CA];
            //соs
            float cosA_all = Math.Abs(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Cos_A]);
            float cosB_all = Math.Abs(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Cos_C]);

            // Nominal current is 5 when I2n is 0 and 1 otherwise. Nominal voltage is 100 when U2n
            // is 0 and 400 otherwise.
            int iN = I2n == 0 ? 5 : 1;
            int uN = U2n == 0 ? 100 : 400;
            // Thresholds are 1% of nominal current and 5% of nominal voltage. With I2n and U2n
            // both 0 they are 0.05 and 5; with non-zero codes they are 0.01 and 20.
            float iBlockLevel = iN * 0.01f;
            float uBlockLevel = uN * 0.05f;
            String blockReason = "";

            // Only phases A and C and the line voltages AB and BC are checked. With the 0.05
            // threshold, a phase-A current of 0.03 adds the phase-A small-current line.
            if (iA_redAll < iBlockLevel)
            {
                blockReason += "Малый ток фазы А \r\n";
                need = need || true;
            }

            if (iC_redAll < iBlockLevel)
            {
                blockReason += "Малый ток фазы С \r\n";
                need = need || true;
            }

            if (uAB_all < uBlockLevel)
            {
                blockReason += "Малое напряжение AB \r\n";
                need = need || true;
            }

            if (uBC_all < uBlockLevel)
            {
                blockReason += "Малое напряжение BC \r\n";
                need = need || true;
            }

            // Power counts as too small only when both cosine magnitudes read here are below
            // 0.0001.
            if ((cosA_all < 0.0001f) && (cosB_all < 0.0001f))
            {
                blockReason += "Малая мощность";
                need = need || true;
            }

            // The block flag is written on every call, so a row unblocks as soon as one cycle
            // passes all checks.
            if (need)
            {
                poSign.IsBlocked = true;
                poSign.BlockedTooltip = blockReason;
            }
            else
            {
                poSign.IsBlocked = false;
            }
        }

        /// <summary>
        /// Pushes one poll cycle into the rows. It returns false when dataDi or po is null; dataDi
        /// is applied before po is checked. Otherwise it fills each row's current value from data1
        /// or dataPrim, picks the measured phases from isTt and isTn, and sets Po from the trip
        /// bits, the power-quality state or the input states, then returns true.
        /// </summary>
        public bool UpdateData(bool[] po, bool[] dataDi, bool dataDo, bool isTn, bool isTt, float[] data1, float[] dataPrim, int cosFiBlock, int I2n, int U2n, bool? PqState_IsOutside)
        {
            // dataDi needs at least one element for DIMon, and at least as many as PoDoDi has rows
            // (fifteen after Init) for the final loop.
            if (dataDi != null)
            {
                for (int i = 0; i < dataDi.Length; ++i)
                {
                    if (dataDi[i]) 
                    {
                        // With dataDi = {true, false, true}, bits 0 and 2 are set and the mask
                        // becomes 5. Bits above the array's length keep their earlier state.
                        diStatesMask_ = diStatesMask_ | (1 << i);
                    }
                    else 
                    {
                        diStatesMask_ = diStatesMask_ & ~(1 << i);
                    }
                }

                // Announced here because the mask that feeds IsDoResetByDi has just changed.
                NotifyPropertyChanged(nameof(IsDoResetByDi));

                DIMon = dataDi[0];
                DOMon = dataDo;
            }
            else
            {
                return false;
            }

            // A null po leaves the input states and DIMon/DOMon updated but the row values
            // untouched.
            if (po == null)
            {
                return false;
            }

            // Count() is re-evaluated on each pass. Rows are neither added nor removed inside the
            // loop.
            for (int i = 0; i < PoDo.Count(); i++)
            {
                switch ((Modbus.MemoryMap.MemoryMapDevice.IdPoIris120)PoDo[i].NumBitPo)
                {
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MAX_PO: // п1 Imax
                        // With isTt true the largest of the three phase currents is used;
                        // otherwise only phases A and C count. For A 4.1, B 4.5 and C 3.9 the
                        // result is 4.5 with isTt and 4.1 without it.
                        PoDo[i].CurValueSign = (isTt == true) ?
                            Math.Max(Math.Max(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_A],
                            data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_B]),
                            data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_C])
                            : Math.Max(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_A], data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_C]);
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MIN_PO:// п2 Imin
                        PoDo[i].CurValueSign = (isTt == true)
                            ? Math.Max(Math.Max(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_A],
                            data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_B]),
                            data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_C])
                            : Math.Max(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_A], data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_C]);
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I0_MAX_PO://п3 3I0max
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_3I_0];
                        // The 3I0 row is shown only when isTt is true.
                        if (isTt == false) PoDo[i].IsVisible = false;
                        else PoDo[i].IsVisible = true;
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MAX_PO: // п4 Umax
                        // With isTn true the largest phase voltage is used; otherwise the larger
                        // of the line voltages AB and BC.
                        PoDo[i].CurValueSign = (isTn == true) ?
                            Math.Max(Math.Max(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_A],
                            data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_B]),
                            data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_C])
                            : Math.Max(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_AB], data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_BC]);
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MIN_PO:// п5 Umin
                        PoDo[i].CurValueSign = (isTn == true) ?
                            Math.Max(Math.Max(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_A],
                            data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_B]),
                            data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_C])
                            : Math.Max(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_AB], data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_BC]);
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U0_MAX_PO:
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_3U_0];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I2_MAX_PO:
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_2];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U2_MAX_PO:
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_2];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MAX_PO:
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Bevel_F];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MIN_PO:
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Bevel_F];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MAX_PO:
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Var_F];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MIN_PO:
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Var_F];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MAX_PO:
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Vol_F];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MIN_PO:
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Vol_F];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.COS_MIN:
                        // |cos φ| is shown as a magnitude. The blocking state and tooltip are then
                        // recomputed from the same readings.
                        PoDo[i].CurValueSign = Math.Abs(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Cos_F]);

                        SetCosFiBlockReason(cosFiBlock, PoDo[i], data1, I2n, U2n);

                        break;

                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.F_MIN_PO:
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_F];
                        // A frequency of exactly 0 marks the frequency rows as blocked, and any
                        // non-zero reading unblocks them.
                        PoDo[i].IsBlocked = (PoDo[i].CurValueSign == 0);
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.F_MAX_PO:
                        PoDo[i].CurValueSign = data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_F];
                        PoDo[i].IsBlocked = (PoDo[i].CurValueSign == 0);
                        break;
                }

                // A power-quality row follows PqState_IsOutside when that value is known.
                // Otherwise, and for every other row, Po is the trip bit at doIndex * 21 +
                // NumBitPo; output 1's bit 19, for example, is at index 40.
                if ((PoDo[i].Type == M4_PoSign.PoType.PowerQuality) && (PqState_IsOutside != null))
                {                    
                    PoDo[i].Po = (bool)PqState_IsOutside;
                }
                else
                {
                    PoDo[i].Po = po[doIndex * REAL_PO_COUNT + PoDo[i].NumBitPo];
                }
                
            }

            // Power-table counterpart of the loop above; these values come from dataPrim.
            for (int i = 0; i < PoDoPrimary.Count(); i++)
            {
                switch ((Modbus.MemoryMap.MemoryMapDevice.IdPoIris120)PoDoPrimary[i].NumBitPo)
                {
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MAX_PO: // п1 Imax
                        PoDoPrimary[i].CurValueSign = (isTt == true) ?
                            Math.Max(Math.Max(dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_A],
                            dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_B]),
                            dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_C])
                            : Math.Max(dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_A], dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_C]);
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I_MIN_PO:// п2 Imin
                        PoDoPrimary[i].CurValueSign = (isTt == true) ?
                            Math.Max(Math.Max(dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_A],
                            dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_B]),
                            dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_C])
                            : Math.Max(dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_A], dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_C]);
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I0_MAX_PO://п3 3I0max
                        PoDoPrimary[i].CurValueSign = dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_3I_0];
                        if (isTt == false) PoDoPrimary[i].IsVisible = false;
                        else PoDoPrimary[i].IsVisible = true;
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MAX_PO: // п4 Umax
                        PoDoPrimary[i].CurValueSign = (isTn == true) ?
                            Math.Max(Math.Max(dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_A],
                            dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_B]),
                            dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_C])
                            : Math.Max(dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_AB], dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_BC]);
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U_MIN_PO:// п5 Umin
                        PoDoPrimary[i].CurValueSign = (isTn == true) ?
                            Math.Max(Math.Max(dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_A],
                            dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_B]),
                            dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_C])
                            : Math.Max(dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_AB], dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_BC]);
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U0_MAX_PO:
                        PoDoPrimary[i].CurValueSign = dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_3U_0];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.I2_MAX_PO:
                        PoDoPrimary[i].CurValueSign = dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_I_2];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.U2_MAX_PO:
                        PoDoPrimary[i].CurValueSign = dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_U_2];
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MAX_PO:
                        // P, Q and S from dataPrim are divided by 1000 to match the units the
                        // power rows display, so 12500 becomes 12.5.
                        PoDoPrimary[i].CurValueSign = dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Bevel_F] / 1000.0f;
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.P_MIN_PO:
                        PoDoPrimary[i].CurValueSign = dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Bevel_F] / 1000.0f;
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MAX_PO:
                        PoDoPrimary[i].CurValueSign = dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Var_F] / 1000.0f;
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.Q_MIN_PO:
                        PoDoPrimary[i].CurValueSign = dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Var_F] / 1000.0f;
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MAX_PO:
                        PoDoPrimary[i].CurValueSign = dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Vol_F] / 1000.0f;
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.S_MIN_PO:
                        PoDoPrimary[i].CurValueSign = dataPrim[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Vol_F] / 1000.0f;
                        break;
                    case Modbus.MemoryMap.MemoryMapDevice.IdPoIris120.COS_MIN:
                        PoDo[i].CurValueSign = Math.Abs(data1[(int)Modbus.MemoryMap.MemoryMapDevice.IdCashIris120.ID_Cos_F]);

                        SetCosFiBlockReason(cosFiBlock, PoDo[i], data1, I2n, U2n);
                        break;
                }
                // Power rows always take Po from the trip-bit array. No power-quality override
                // applies to them.
                PoDoPrimary[i].Po = po[doIndex * REAL_PO_COUNT + PoDoPrimary[i].NumBitPo];
            }

            for (int i = 0; i < PoDoDi.Count(); i++)
            {
                // Row i mirrors dataDi[i], so PoDoDi must not have more rows than dataDi has
                // elements.
                PoDoDi[i].Po = dataDi[i];
            }
            return true;
        }

        /// <summary>
        /// Returns false only when the device reports no access level (null, or 0 or less) and the
        /// parent's authorization attempt returns false. With no parent, the null-conditional call
        /// yields null, which is not equal to false, so the method returns true.
        /// </summary>
        private bool checkedPass()
        {
            var access = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetAccess();

            if (access == null || access <= 0)
            {
                if (parent?.startAuthorization() == false)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Supplies the parent that checkedPass uses. Until this is called, checkedPass never
        /// returns false.
        /// </summary>
        public void SetParent(BaseIrisModelView irisModel)
        {
            parent = irisModel;
        }
    }
}
