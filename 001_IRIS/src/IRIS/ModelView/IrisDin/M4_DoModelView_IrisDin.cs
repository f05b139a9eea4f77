/*
 * Holds the editable settings and live state of one discrete output (DO 0 to 7) of an IRIS DIN
 * device for a WPF view. The constructor picks this output's setting ids from IrisDinUst and
 * builds its ModelSetting objects, and ReinitSettings rebuilds the PoDo and PoDoPrimary lists of
 * trigger entries, each tied to one or two setting ids. SetAllUstValues and GetAllUstValues copy
 * values between these objects and a flat array indexed by setting id. UpdateSettings can fill
 * that array from the Modbus memory map and syncs the Viewed lists with each entry's checkbox.
 * UpdateData takes measured values and trigger bits and refreshes current values, block flags and
 * the DI mask behind IsDoResetByDi. The RS485 command setting is static, so all instances share
 * one object.
 */
using static Modbus.MemoryMap.MemoryMapDevice;
using Modbus.ModbusClientNS;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Application = System.Windows.Application;

namespace IRIS.ModelView.IrisDin
{
    /// <summary>
    /// For IRIS DIN
    /// </summary>
    public class M4_DoModelView_IrisDin : BaseModelView
    {
        #region Поля для редактирования

        /// <summary>
        /// Per-output reset setting built in the constructor from id 98 + DO index. IsDoResetByDi
        /// ANDs its MaskValue with the DI mask. SetAllUstValues and GetAllUstValues copy its Value
        /// at that same id.
        /// </summary>
        private Model.Setting_Model DO_reset_;

        public Model.Setting_Model DO_Reset
        {
            get { return DO_reset_; }
            set
            {
                DO_reset_ = value;
                NotifyPropertyChanged("DO_reset");
                // IsDoResetByDi is computed from this setting's MaskValue, so replacing the
                // setting must also refresh that derived flag.
                NotifyPropertyChanged("IsDoResetByDi");
            }
        }

        /// <summary>
        /// Zero-based output number, set once by the constructor from DO_NUM. Every switch in the
        /// class maps it to setting ids, and only 0 to 7 have cases. UpdateData also uses it to
        /// pick this output's slice of the trigger array.
        /// </summary>
        private int doIndex;
        public int DoIndex
        {
            get { return doIndex; }
            set
            {
                // Assigning DoIndex after construction changes which ids SetAllUstValues,
                // GetAllUstValues and ReinitSettings use. It does not rebuild the setting objects
                // the constructor already created for the old index.
                doIndex = value;
                NotifyPropertyChanged("DoIndex");
            }
        }
        #endregion
        #region Переменные для отображения и обработки

        /// <summary>
        /// do_ holds the last dataDo passed to UpdateData. The following diStatesMask_ keeps one
        /// bit per DI, with bit i set when dataDi[i] was true, and only IsDoResetByDi reads it.
        /// </summary>
        private bool do_; // false - reset (отображается белой иконкой),
                          // true - DO замкнули (отображается оранжевой иконкой)
        private int diStatesMask_;


        /// <summary>
        /// DoLog_, DoTtype_, DoRType_, DoInv_, DoTTime_ and DoRTime_ take consecutive ids from a
        /// base of 30 + 7 × DO index, in that order from base to base + 5. For DO 2 the base is 44,
        /// so DoLog uses 44 and DoRTime uses 49.
        /// </summary>
        private Model.ModelSetting DoLog_;
        private Model.ModelSetting DoTtype_;
        private Model.ModelSetting DoRType_;
        private Model.ModelSetting DoInv_;
        private Model.ModelSetting DoInv2_;
        private Model.ModelSetting DoTTime_;
        private Model.ModelSetting DoRTime_;

        /// <summary>
        /// Видно ли данное ДО от устройства (для отображения только активных)
        /// </summary>
        private bool isVisible_;
        #endregion


        private Model.M4_PoSign Imax_;// Значения РО и их уставки создаются для каждой модели отдельно, т.к
        private Model.M4_PoSign Imin_;// 
        private Model.M4_PoSign _3I0_;
        private Model.M4_PoSign Umax_;
        private Model.M4_PoSign Umin_;
        private Model.M4_PoSign _3U0_;


        /// <summary>
        /// Each item pairs an entry (po) with an isChecked flag. UpdateSettings copies every
        /// entry's IsCheckedCheckbox into isChecked on the UI thread; the primary list below is
        /// handled the same way.
        /// </summary>
        public List<PoDoCheckedModel> poDoCheckedList = new List<PoDoCheckedModel>();
        public List<PoDoCheckedModel> poDoPrimaryCheckedList = new List<PoDoCheckedModel>();

        /// <summary>
        /// Setting at base + 6 (DO 0: 36, DO 7: 85). ReinitSettings hands this object as pPoFlagsDo
        /// to every threshold entry. The RS485 and PqU entries use RS485ControlPo_ and
        /// PqUControlPo_ instead.
        /// </summary>
        private Model.ModelSetting PoFlagsDo_;
        /// <summary>
        /// Power-quality flag setting at id 442 + DO index. The PqU entry added by InitPqUSetting
        /// holds it as its pPoFlagsDo.
        /// </summary>
        private Model.ModelSetting PqUControlPo_;
        /// <summary>
        /// RS485 flag setting at id 173 + DO index, referenced by the RS485 entry as pPoFlagsDo.
        /// </summary>
        private Model.ModelSetting RS485ControlPo_;
        /// <summary>
        /// Static, so one object with id 172 is shared by every instance. The first constructor to
        /// run creates it and later constructors reuse it. Each RS485 entry points at it through
        /// Rs485pPoFlagsDo.
        /// </summary>
        private static Model.ModelSetting RS485ControlCommandPo_;



        /// <summary>
        /// Secondary-side entries. The constructor already places the RS485 and PqU entries here,
        /// and ReinitSettings clears the list and rebuilds it in full.
        /// </summary>
        private Utilites.SortableObservableCollection<Model.M4_PoSign> PoDo_ = new Utilites.SortableObservableCollection<Model.M4_PoSign>();
        /// <summary>
        /// Subset of PoDo whose IsCheckedCheckbox is true, kept in step by UpdateSettings. Items
        /// are added once and removed when unchecked.
        /// </summary>
        private Utilites.SortableObservableCollection<Model.M4_PoSign> PoDoViewed_ = new Utilites.SortableObservableCollection<Model.M4_PoSign>();

        /// <summary>
        /// Primary-side entries (the P, Q and S thresholds) filled only by ReinitSettings.
        /// UpdateData gives their current values in kilo-units.
        /// </summary>
        private Utilites.SortableObservableCollection<Model.M4_PoSign> PoDoPrimary_ = new Utilites.SortableObservableCollection<Model.M4_PoSign>();
        /// <summary>
        /// Subset of PoDoPrimary with IsCheckedCheckbox true, synchronised by UpdateSettings the
        /// same way as PoDoViewed.
        /// </summary>
        private Utilites.SortableObservableCollection<Model.M4_PoSign> PoDoPrimaryViewed_ = new Utilites.SortableObservableCollection<Model.M4_PoSign>();

        /// <summary>
        /// State of the output itself, written by UpdateData from dataDo on every call that carries
        /// DI data.
        /// </summary>
        public bool DOMon
        {
            get { return do_; }
            set
            {
                do_ = value;
                // сигнализируем об этом
                NotifyPropertyChangedNew("DOMon");
            }
        }
        /// <summary>
        /// DIные выходы, включенные с помощью DI - сторожевой таймер фиксации выхода, выход включенный кнопкой или по програмному сообщению  
        /// </summary>
        public bool IsDoResetByDi
        {
            // True when any bit set in DO_Reset.MaskValue is also set in the DI mask. Example:
            // MaskValue 0b0110 with only DI 2 active gives mask 0b0100; the AND is 0b0100, so the
            // result is true. With only DI 0 active the AND is 0 and the result is false. It needs
            // a non-null DO_Reset, which exists only for a DO_NUM from 0 to 7.
            get { return (DO_Reset.MaskValue & diStatesMask_) == 0 ? false : true; }
            // The assigned value is ignored. Any assignment only raises the notification so
            // bindings re-read the getter.
            set { NotifyPropertyChangedNew("IsDoResetByDi"); }
        }

        #region Невидимые свойства
        /// <summary>
        /// Лог. сигнал фиксации выхода
        /// </summary>
        public Model.ModelSetting DoLog
        {
            get { return DoLog_; }
            set
            {
                DoLog_ = value;
                NotifyPropertyChanged("DoLog");
            }
        }
        /// <summary>
        /// Тип выхода
        /// </summary>
        public Model.ModelSetting DoTtype
        {
            get { return DoTtype_; }
            set
            {
                DoTtype_ = value;
                NotifyPropertyChanged("DoTtype");
            }
        }
        /// <summary>
        /// Форма импульса на выходе
        /// </summary>
        public Model.ModelSetting DoRType
        {
            get { return DoRType_; }
            set
            {
                DoRType_ = value;
                NotifyPropertyChanged("DoRType");
            }
        }
        /// <summary>
        /// Инверсия выхода 1 (импульс или фиксация)
        /// </summary>
        public Model.ModelSetting DoInv
        {
            get { return DoInv_; }
            set
            {
                DoInv_ = value;
                NotifyPropertyChanged("DoInv");
            }
        }
        /// <summary>
        /// Инверсия выхода 2 (для реле выход может быть так же NC)
        /// </summary>
        public Model.ModelSetting DoInv2
        {
            get { return DoInv2_; }
            set
            {
                DoInv2_ = value;
                NotifyPropertyChanged("DoInv2");
            }
        }
        /// <summary>
        /// Задержка выхода по фиксации
        /// </summary>
        public Model.ModelSetting DoTTime
        {
            get { return DoTTime_; }
            set
            {
                DoTTime_ = value;
                NotifyPropertyChanged("DoTTime");
            }
        }
        /// <summary>
        /// Длинноа импульса на выходе
        /// </summary>
        public Model.ModelSetting DoRTime
        {
            get { return DoRTime_; }
            set
            {
                DoRTime_ = value;
                NotifyPropertyChanged("DoRTime");
            }
        }
        #endregion

        #region PoDo test
        public bool IsVisible
        {
            get { return isVisible_; }
            set
            {
                isVisible_ = value;
                NotifyPropertyChangedNew("IsVisible");
            }
        }

        /// <summary>
        /// Secondary PO (Имамакс и так далее)
        /// </summary>
        public Utilites.SortableObservableCollection<Model.M4_PoSign> PoDo
        {
            get { return PoDo_; }
            // The threshold entries inside keep their own references to PoFlagsDo and the other
            // flag settings. Swapping the collection does not rewire them.
            set { PoDo_ = value; NotifyPropertyChangedNew("PoDo"); }
        }
        /// <summary>
        /// Secondary PO (Имамакс и так далее)
        /// </summary>
        public Utilites.SortableObservableCollection<Model.M4_PoSign> PoDoViewed
        {
            get { return PoDoViewed_; }
            set
            {
                PoDoViewed_ = value;
                NotifyPropertyChangedNew("PoDoViewed");
            }
        }

        /// <summary>
        /// Primary PO (Pmax и так далее)
        /// </summary>
        public Utilites.SortableObservableCollection<Model.M4_PoSign> PoDoPrimary
        {
            get { return PoDoPrimary_; }
            set
            {
                PoDoPrimary_ = value;
                NotifyPropertyChangedNew("PoDoPrimary");
            }
        }
        /// <summary>
        /// Primary PO (Pmax и так далее)
        /// </summary>
        public Utilites.SortableObservableCollection<Model.M4_PoSign> PoDoPrimaryViewed
        {
            get { return PoDoPrimaryViewed_; }
            set { PoDoPrimaryViewed_ = value; NotifyPropertyChangedNew("PoDoPrimaryViewed"); }
        }
        #endregion
        public Model.M4_PoSign Imax
        {
            get { return Imax_; }
            set
            {
                Imax_ = value;
                NotifyPropertyChanged("Imax");
            }
        }
        public Model.M4_PoSign Imin
        {
            get { return Imin_; }
            set
            {
                Imin_ = value;
                NotifyPropertyChanged("Imin");
            }
        }
        public Model.M4_PoSign _3I0
        {
            get { return _3I0_; }
            set
            {
                _3I0_ = value;
                NotifyPropertyChanged("_3I0");
            }
        }


        public Model.M4_PoSign Umax
        {
            get { return Umax_; }
            set
            {
                Umax_ = value;
                NotifyPropertyChanged("Umax");
            }
        }
        public Model.M4_PoSign Umin
        {
            get { return Umin_; }
            set
            {
                Umin_ = value;
                NotifyPropertyChanged("Umin");
            }
        }
        public Model.M4_PoSign _3U0
        {
            get { return _3U0_; }
            set
            {
                _3U0_ = value;
                NotifyPropertyChanged("_3U0");
            }
        }

        /// <summary>
        /// Every threshold entry built in ReinitSettings holds this object as pPoFlagsDo, so the
        /// setter also raises PoDo. Entries keep the object they were given, so assigning a new
        /// PoFlagsDo after ReinitSettings leaves them on the old one.
        /// </summary>
        public Model.ModelSetting PoFlagsDo
        {
            get { return PoFlagsDo_; }
            set
            {
                PoFlagsDo_ = value;
                NotifyPropertyChanged("PoFlagsDo");
                NotifyPropertyChanged("PoDo");
            }
        }

        /// <summary>
        /// The PqU entry holds the object stored at construction. Replacing it here raises the
        /// PoFlagsDo and PoDo notifications but does not change that entry.
        /// </summary>
        public Model.ModelSetting PqUControlPo
        {
            get { return PqUControlPo_; }
            set
            {
                PqUControlPo_ = value;
                NotifyPropertyChanged("PoFlagsDo");
                NotifyPropertyChanged("PoDo");
            }
        }

        /// <summary>
        /// The RS485 entry keeps the object it got when it was built. The setter only swaps the
        /// field and raises PoFlagsDo and PoDo.
        /// </summary>
        public Model.ModelSetting RS485ControlPo
        {
            get { return RS485ControlPo_; }
            set
            {
                RS485ControlPo_ = value;
                NotifyPropertyChanged("PoFlagsDo");
                NotifyPropertyChanged("PoDo");
            }
        }
        /// <summary>
        /// Writing through any instance replaces the shared static object for all instances. RS485
        /// entries built earlier keep the previous reference.
        /// </summary>
        public Model.ModelSetting RS485ControlCommandPo
        {
            get { return RS485ControlCommandPo_; }
            set
            {
                RS485ControlCommandPo_ = value;
                NotifyPropertyChanged("PoFlagsDo");
                NotifyPropertyChanged("PoDo");
            }
        }


        /// <summary>
        /// Используется для передачи данных о сбросе ДО на вкладку "Общие" для изменения уставки от доступа
        /// </summary>
        public Model.Setting_Model DoUserNameUst { get; set; }


        /// <summary>
        /// Конструктор без редактора. Деволтные выходы.
        /// </summary>
        public M4_DoModelView_IrisDin(int DO_NUM)
        {
            #region Работа с данными об уставках, диапазонах и шаге изменения уставок, устанавливаемое по умолчанию значения
            int pSetting = 0; // Триггер для функции пересчета адреса уставок по номеру ДО
            SettingsNew curSett = null; // дополнительное свойство только для ДО
            // doIndex is stored before the switch. The Init calls at the end receive it, and later
            // methods switch on it.
            doIndex = DO_NUM;
            switch (DO_NUM) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                // Each case uses one layout. Base = 30 + 7 × DO_NUM (30, 37, …, 79): DoLog at
                // base, DoTtype +1, DoRType +2, DoInv +3, DoTTime +4, DoRTime +5 and PoFlagsDo +6.
                // Then come DO_reset at 98 + DO_NUM, RS485ControlPo at 173 + DO_NUM and
                // PqUControlPo at 442 + DO_NUM. Min, Max, Step and Divider come from the
                // IrisDinUst entry with the same id.
                case 0:
                    pSetting = 30;// +2 (по 2 регистра на данную уставку, температура=1 регистр, но ДО уставки всегда идут парами, для регулировки параметра доступа
                    curSett = IrisDinUst.GetSetting(pSetting);
                    // The id given to ModelSetting is kept in the object. SetAllUstValues and
                    // GetAllUstValues later use it, or the matching literal, to index the flat
                    // array.
                    DoLog_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 31;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTtype_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 32;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRType_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 34; // Тип = 34 (структуре данных) + 7 (размер структуры данных по Id уставок 
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 35;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 36;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PoFlagsDo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 33;
                    curSett = IrisDinUst.GetSetting(pSetting);

                    DoInv_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 98;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    // Built as Setting_Model rather than ModelSetting, passing the long name,
                    // divider, Modbus address (narrowed to short), dimension and setting type from
                    // the IrisDinUst entry. This object supplies the MaskValue that IsDoResetByDi
                    // tests against the DI mask.
                    DO_reset_ = new Model.Setting_Model(pSetting, 0, "1234", curSett.LongName, 0, (int)curSett.Divider, (short)curSett.AddrMb, curSett.Dimension, (Model.Setting_Model.EnumUstType)curSett.TypeUst);
                    pSetting = 173;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    RS485ControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 442;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PqUControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    break;
                // Same layout with base 37 (30 + 7): ids 37 to 43, reset 99, RS485 174, PqU 443.
                case 1:
                    pSetting = 37;// +2 (по 2 регистра на данную уставку, температура=1 регистр, но ДО уставки всегда идут парами, для регулировки параметра доступа
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoLog_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 38;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTtype_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 39;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRType_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 41; // Тип = 34 (структуре данных) + 7 (размер структуры данных по Id уставок 
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 42;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 43;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PoFlagsDo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 40;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoInv_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 99;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DO_reset_ = new Model.Setting_Model(pSetting, 0, "1234", curSett.LongName, 0, (int)curSett.Divider, (short)curSett.AddrMb, curSett.Dimension, (Model.Setting_Model.EnumUstType)curSett.TypeUst);
                    pSetting = 174;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    RS485ControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 443;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PqUControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    break;
                // Base 44 (30 + 14): ids 44 to 50, reset 100, RS485 175, PqU 444.
                case 2:
                    pSetting = 44;// +2 (по 2 регистра на данную уставку, температура=1 регистр, но ДО уставки всегда идут парами, для регулировки параметра доступа
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoLog_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 45;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTtype_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 46;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRType_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 48; // Тип = 34 (структуре данных) + 7 (размер структуры данных по Id уставок 
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 49;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 50;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PoFlagsDo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 47;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoInv_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 100;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DO_reset_ = new Model.Setting_Model(pSetting, 0, "1234", curSett.LongName, 0, (int)curSett.Divider, (short)curSett.AddrMb, curSett.Dimension, (Model.Setting_Model.EnumUstType)curSett.TypeUst);
                    pSetting = 175;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    RS485ControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 444;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PqUControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    break;

                // Base 51 (30 + 21): ids 51 to 57, reset 101, RS485 176, PqU 445.
                case 3:
                    pSetting = 51;// +2 (по 2 регистра на данную уставку, температура=1 регистр, но ДО уставки всегда идут парами, для регулировки параметра доступа
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoLog_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 52;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTtype_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 53;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRType_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 55; // Тип = 34 (структуре данных) + 7 (размер структуры данных по Id уставок 
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 56;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 57;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PoFlagsDo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 54;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoInv_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 101;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DO_reset_ = new Model.Setting_Model(pSetting, 0, "1234", curSett.LongName, 0, (int)curSett.Divider, (short)curSett.AddrMb, curSett.Dimension, (Model.Setting_Model.EnumUstType)curSett.TypeUst);
                    pSetting = 176;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    RS485ControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 445;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PqUControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    break;
                // Base 58: ids 58 to 64, reset 102, RS485 177, PqU 446.
                case 4:
                    pSetting = 58;// +2 (по 2 регистра на данную уставку, температура=1 регистр, но ДО уставки всегда идут парами, для регулировки параметра доступа
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoLog_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 59;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTtype_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 60;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRType_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 62; // Тип = 34 (структуре данных) + 7 (размер структуры данных по Id уставок 
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 63;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 64;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PoFlagsDo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 61;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoInv_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 102;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DO_reset_ = new Model.Setting_Model(pSetting, 0, "1234", curSett.LongName, 0, (int)curSett.Divider, (short)curSett.AddrMb, curSett.Dimension, (Model.Setting_Model.EnumUstType)curSett.TypeUst);
                    pSetting = 177;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    RS485ControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 446;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PqUControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    break;

                // Base 65: ids 65 to 71, reset 103, RS485 178, PqU 447.
                case 5:
                    pSetting = 65;// +2 (по 2 регистра на данную уставку, температура=1 регистр, но ДО уставки всегда идут парами, для регулировки параметра доступа
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoLog_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 66;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTtype_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 67;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRType_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 69; // Тип = 34 (структуре данных) + 7 (размер структуры данных по Id уставок 
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 70;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 71;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PoFlagsDo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 68;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoInv_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 103;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DO_reset_ = new Model.Setting_Model(pSetting, 0, "1234", curSett.LongName, 0, (int)curSett.Divider, (short)curSett.AddrMb, curSett.Dimension, (Model.Setting_Model.EnumUstType)curSett.TypeUst);
                    pSetting = 178;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    RS485ControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 447;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PqUControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    break;
                // Base 72: ids 72 to 78, reset 104, RS485 179, PqU 448.
                case 6:
                    pSetting = 72;// +2 (по 2 регистра на данную уставку, температура=1 регистр, но ДО уставки всегда идут парами, для регулировки параметра доступа
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoLog_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 73;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTtype_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 74;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRType_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 76; // Тип = 34 (структуре данных) + 7 (размер структуры данных по Id уставок 
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 77;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 78;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PoFlagsDo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 75;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoInv_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 104;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DO_reset_ = new Model.Setting_Model(pSetting, 0, "1234", curSett.LongName, 0, (int)curSett.Divider, (short)curSett.AddrMb, curSett.Dimension, (Model.Setting_Model.EnumUstType)curSett.TypeUst);
                    pSetting = 179;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    RS485ControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 448;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PqUControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    break;
                // Base 79, the last output: ids 79 to 85, reset 105, RS485 180, PqU 449. 449 is
                // the largest id this class looks up.
                case 7:
                    pSetting = 79;// +2 (по 2 регистра на данную уставку, температура=1 регистр, но ДО уставки всегда идут парами, для регулировки параметра доступа
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoLog_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 80;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTtype_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 81;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRType_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 83; // Тип = 34 (структуре данных) + 7 (размер структуры данных по Id уставок 
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoTTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 84;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoRTime_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 85;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PoFlagsDo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 82;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DoInv_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 105;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    DO_reset_ = new Model.Setting_Model(pSetting, 0, "1234", curSett.LongName, 0, (int)curSett.Divider, (short)curSett.AddrMb, curSett.Dimension, (Model.Setting_Model.EnumUstType)curSett.TypeUst);
                    pSetting = 180;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    RS485ControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    pSetting = 449;
                    curSett = IrisDinUst.GetSetting(pSetting);
                    PqUControlPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
                    break;


                // Any DO_NUM outside 0 to 7 leaves all these setting fields null. Members that
                // read them, such as IsDoResetByDi, SetAllUstValues and GetAllUstValues, therefore
                // need a DO_NUM from 0 to 7.
                default:
                    {
                        break;
                    }
            }
            #endregion
            #region Инициализация
            // Id 172 is the same for every output, unlike the per-output ids above.
            pSetting = 172;
            curSett = IrisDinUst.GetSetting(pSetting);

            // The null check means only the first instance creates the shared static setting. It
            // is created before InitRs485Setting, so the RS485 entry receives a non-null command
            // setting.
            if (RS485ControlCommandPo_ == null)
            {
                RS485ControlCommandPo_ = new Model.ModelSetting(pSetting, curSett.Min, curSett.Max, curSett.Step, curSett.Divider);
            }
            // These calls run after the switch because the entries they add copy the
            // RS485ControlPo and PqUControlPo objects built there. Called earlier, they would
            // store null references.
            InitRs485Setting(doIndex);
            InitPqUSetting(doIndex);
            #endregion
        }
        /// <summary>
        /// Appends one entry for RS485 remote control of this output. Its threshold id is 173 +
        /// doIndex, its own flag setting is RS485ControlPo and its command setting is the shared
        /// static one, with doIndex passed as Rs485NumBitPo. The constructor calls it, and
        /// ReinitSettings calls it again after clearing PoDo, so the list holds one such entry
        /// either way.
        /// </summary>
        private void InitRs485Setting(int doIndex)
        {
            int pSetting = 0;
            // Any other doIndex matches no case and leaves pSetting at 0.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 173;
                    break;
                case 1:
                    pSetting = 174;
                    break;
                case 2:
                    pSetting = 175;
                    break;
                case 3:
                    pSetting = 176;
                    break;
                case 4:
                    pSetting = 177;
                    break;
                case 5:
                    pSetting = 178;
                    break;
                case 6:
                    pSetting = 179;
                    break;
                case 7:
                    pSetting = 180;
                    break;
            }
            var po = IrisDinUst.GetSetting(pSetting);
            // NumSIgnForView 17 places this entry after the frequency entries (15 and 16) in the
            // sorted list. IsRs485 true and IsVisibleSostPo false set it apart from the threshold
            // entries in the view.
            PoDo.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Телеупр.", SignBigLittle = "", Dimenshion = "", NumBitPo = 0, Tip = "Телеуправление", pPoFlagsDo = RS485ControlPo, Rs485pPoFlagsDo = RS485ControlCommandPo, Rs485NumBitPo = doIndex, IsRs485 = true, IsVisibleSostPo = false, NumSIgnForView = 17 });

        }

        /// <summary>
        /// Appends the power-quality entry for slow voltage change, with threshold id 442 + doIndex
        /// and flag setting PqUControlPo. Its Type PowerQuality makes UpdateData take its triggered
        /// state from PqState_IsOutside, when that has a value, instead of the trigger array.
        /// </summary>
        private void InitPqUSetting(int doIndex)
        {
            int pSetting = 0;
            // Independent ifs rather than a switch; a doIndex outside 0 to 7 leaves pSetting at 0.
            if (doIndex == 0) pSetting = 442;
            if (doIndex == 1) pSetting = 443;
            if (doIndex == 2) pSetting = 444;
            if (doIndex == 3) pSetting = 445;
            if (doIndex == 4) pSetting = 446;
            if (doIndex == 5) pSetting = 447;
            if (doIndex == 6) pSetting = 448;
            if (doIndex == 7) pSetting = 449;
            var po = IrisDinUst.GetSetting(pSetting);
            // NumSIgnForView 18 sorts this entry last. IsListUst, IsVisibleCurValue and
            // IsVisibleUstBolsheRavno are false, so the view shows no current value and no
            // comparison sign for it.
            PoDo.Add(new Model.M4_PoSign()
            {
                GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider),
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
                Type = Model.M4_PoSign.PoType.PowerQuality
            });
        }

        /// <summary>
        /// Требуется для пересоздания данных под конкретное устройство
        /// </summary>
        public void ReinitSettings()
        {
            // Rebuilds both entry lists for the current doIndex. It clears PoDo and PoDoPrimary,
            // then appends 17 secondary entries and 6 primary entries with ids from per-output
            // tables, re-adding the RS485 and PqU entries the Clear removed. PoDoViewed and
            // PoDoPrimaryViewed are not touched here.
            int pSetting = 0; // Триггер для функции пересчета адреса уставок по номеру ДО
            // Sorting is by NumSIgnForView in ascending order; several of the difference triggers
            // share the value 9.
            PoDo.SortingSelector = (x) => x.NumSIgnForView;
            PoDo.Ascending = true;
            if (PoDo != null && PoDo.Count > 0)
            {
                // Clearing first keeps repeated calls from duplicating entries, including the two
                // the constructor added.
                PoDo.Clear();
            }
            if (PoDoPrimary != null && PoDoPrimary.Count > 0)
            {
                PoDoPrimary.Clear();
            }

            // Imax ids by output are 86 for DO 0, then 181, 197, 213, 247, 263, 279 and 295. For
            // DO 1 to 7, each output's threshold ids form a 16-id block starting here (DO 1: 181
            // to 196): Imax +0, 3I0 +1, Imin +2, Umax +3, Umin +4, 3U0 +5, I2max +6, U2max +7,
            // Pmax to Smin +8 to +13, and the COS pair +14 and +15. DO 0 uses 86 to 91, 144 to 151
            // and 170 to 171 instead.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 86;
                    break;
                case 1:
                    pSetting = 181;
                    break;
                case 2:
                    pSetting = 197;
                    break;
                case 3:
                    pSetting = 213;
                    break;
                case 4:
                    pSetting = 247;
                    break;
                case 5:
                    pSetting = 263;
                    break;
                case 6:
                    pSetting = 279;
                    break;
                case 7:
                    pSetting = 295;
                    break;
            }
            // For a doIndex outside 0 to 7 none of these switches match, so pSetting keeps
            // whatever it last held; here that is 0.
            var po = IrisDinUst.GetSetting(pSetting);
            // NumBitPo is both the key every switch in this class dispatches on and the entry's
            // offset within this output's slice of the trigger array in UpdateData. NumSIgnForView
            // 1 sorts Imax first.
            PoDo.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Imax = ", SignBigLittle = "≥", Dimenshion = "А", NumBitPo = (int)IdPoIrisDin.Imax, Tip = "Срабатывает при превышении действующим значением любого из подключенных фазных токов величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 1 });
            // Imin ids sit at block +2: DO 0 uses 88 and DO 1 uses 183.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 88;
                    break;
                case 1:
                    pSetting = 183;
                    break;
                case 2:
                    pSetting = 199;
                    break;
                case 3:
                    pSetting = 215;
                    break;
                case 4:
                    pSetting = 249;
                    break;
                case 5:
                    pSetting = 265;
                    break;
                case 6:
                    pSetting = 281;
                    break;
                case 7:
                    pSetting = 297;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            // NumSIgnForView 2 keeps Imin directly after Imax in the sorted view.
            PoDo.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Imin = ", SignBigLittle = "≤", Dimenshion = "А", NumBitPo = (int)IdPoIrisDin.Imin, Tip = "Срабатывает при снижении действующего значения всех подключенных фазных токов ниже величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 2 });
            // 3I0 ids sit at block +1: DO 0 uses 87 and DO 1 uses 182.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 87;
                    break;
                case 1:
                    pSetting = 182;
                    break;
                case 2:
                    pSetting = 198;
                    break;
                case 3:
                    pSetting = 214;
                    break;
                case 4:
                    pSetting = 248;
                    break;
                case 5:
                    pSetting = 264;
                    break;
                case 6:
                    pSetting = 280;
                    break;
                case 7:
                    pSetting = 296;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            // Its tooltip limits it to the Ia/Ib/Ic connection, and UpdateData hides this entry
            // whenever isTt is false.
            PoDo.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "3I0max = ", SignBigLittle = "≥", Dimenshion = "А", NumBitPo = (int)IdPoIrisDin._3i0Max, Tip = "Срабатывает при превышении действующим значением тока нулевой последовательности величины уставки.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 3 });
            // Umax ids are block +3: DO 0 uses 89.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 89;
                    break;
                case 1:
                    pSetting = 184;
                    break;
                case 2:
                    pSetting = 200;
                    break;
                case 3:
                    pSetting = 216;
                    break;
                case 4:
                    pSetting = 250;
                    break;
                case 5:
                    pSetting = 266;
                    break;
                case 6:
                    pSetting = 282;
                    break;
                case 7:
                    pSetting = 298;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            PoDo.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Umax = ", SignBigLittle = "≥", Dimenshion = "В", NumBitPo = (int)IdPoIrisDin.Umax, Tip = "Срабатывает при превышении действующим значением любого подключенного линейного или фазного напряжения величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 6 });
            // Umin ids are block +4: DO 0 uses 90.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 90;
                    break;
                case 1:
                    pSetting = 185;
                    break;
                case 2:
                    pSetting = 201;
                    break;
                case 3:
                    pSetting = 217;
                    break;
                case 4:
                    pSetting = 251;
                    break;
                case 5:
                    pSetting = 267;
                    break;
                case 6:
                    pSetting = 283;
                    break;
                case 7:
                    pSetting = 299;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            PoDo.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Umin = ", SignBigLittle = "≤", Dimenshion = "В", NumBitPo = (int)IdPoIrisDin.Umin, Tip = "Срабатывает при снижении действующего значения всех подключенных линейных или фазных напряжений ниже величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 7 });
            // 3U0 ids are block +5: DO 0 uses 91.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 91;
                    break;
                case 1:
                    pSetting = 186;
                    break;
                case 2:
                    pSetting = 202;
                    break;
                case 3:
                    pSetting = 218;
                    break;
                case 4:
                    pSetting = 252;
                    break;
                case 5:
                    pSetting = 268;
                    break;
                case 6:
                    pSetting = 284;
                    break;
                case 7:
                    pSetting = 300;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            PoDo.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "3U0max = ", SignBigLittle = "≥", Dimenshion = "В", NumBitPo = (int)IdPoIrisDin._3u0Max, Tip = "Срабатывает при превышении действующим значением напряжения нулевой последовательности величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 8 });
            // I2max ids are block +6; DO 0 uses 144, outside its 86 to 91 range.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 144;
                    break;
                case 1:
                    pSetting = 187;
                    break;
                case 2:
                    pSetting = 203;
                    break;
                case 3:
                    pSetting = 219;
                    break;
                case 4:
                    pSetting = 253;
                    break;
                case 5:
                    pSetting = 269;
                    break;
                case 6:
                    pSetting = 285;
                    break;
                case 7:
                    pSetting = 301;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            // Added after 3U0, but NumSIgnForView 4 sorts it between 3I0 (3) and Umax (6).
            PoDo.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "I2max = ", SignBigLittle = "≥", Dimenshion = "А", NumBitPo = (int)IdPoIrisDin.I2Max, Tip = "Срабатывает при превышении действующим значением тока обратной последовательности величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 4 });
            // U2max ids are block +7: DO 0 uses 145.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 145;
                    break;
                case 1:
                    pSetting = 188;
                    break;
                case 2:
                    pSetting = 204;
                    break;
                case 3:
                    pSetting = 220;
                    break;
                case 4:
                    pSetting = 254;
                    break;
                case 5:
                    pSetting = 270;
                    break;
                case 6:
                    pSetting = 286;
                    break;
                case 7:
                    pSetting = 302;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            // NumSIgnForView 9 is shared with the COS and difference entries added below, so their
            // relative order depends on how the collection sorts equal keys.
            PoDo.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "U2max = ", SignBigLittle = "≥", Dimenshion = "В", NumBitPo = (int)IdPoIrisDin.U2Max, Tip = "Срабатывает при превышении действующим значением напряжения обратной последовательности величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 9 });


            /// Четырех байтные устаки:
            InitRs485Setting(doIndex);
            // The RS485 and PqU entries are re-added here because the Clear above removed the ones
            // the constructor added.
            InitPqUSetting(doIndex);
            // The COS pickup id is block +14: 170 for DO 0, 195 for DO 1.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 170;
                    break;
                case 1:
                    pSetting = 195;
                    break;
                case 2:
                    pSetting = 211;
                    break;
                case 3:
                    pSetting = 227;
                    break;
                case 4:
                    pSetting = 261;
                    break;
                case 5:
                    pSetting = 277;
                    break;
                case 6:
                    pSetting = 293;
                    break;
                case 7:
                    pSetting = 309;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            // Starts at DO 0's return id 171; the switch below overrides it for every other output
            // (block +15).
            int pSettingH = 171; // Тип = 34 (структуре данных) + 7 (размер структуры данных по Id уставок 
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSettingH = 171;
                    break;
                case 1:
                    pSettingH = 196;
                    break;
                case 2:
                    pSettingH = 212;
                    break;
                case 3:
                    pSettingH = 228;
                    break;
                case 4:
                    pSettingH = 262;
                    break;
                case 5:
                    pSettingH = 278;
                    break;
                case 6:
                    pSettingH = 294;
                    break;
                case 7:
                    pSettingH = 310;
                    break;
            }
            var poH = IrisDinUst.GetSetting(pSettingH);
            // The COS entry has no GranSignPo. Its pickup and return settings live in DopSettings,
            // which the value loops in UpdateSettings, SetAllUstValues and GetAllUstValues walk
            // item by item. IsCosValue and IsListUst select the two-value display, and its tooltip
            // requires the pickup to stay below the return value.
            PoDo.Add(new Model.M4_PoSign()
            {
                DopSettings = new ObservableCollection<Model.ModelSetting>() { new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider, false, "Срабатывание"), new Model.ModelSetting(pSettingH, poH.Min, poH.Max, poH.Step, poH.Divider, false, "Возврат") },
                Name = "|COSmin| =",
                Dimenshion = "",
                NumBitPo = (int)IdPoIrisDin.COS_FI,
                Tip = "Срабатывает при снижении модуля коэффициента мощности ниже величины уставки.\r\nРаботает с регулируемой уставкой на возврат.\r\nВАЖНО! Уставка срабатывания должна быть меньше величины уставки возврата.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = true,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleUstBolsheRavno = false,
                IsCosValue = true,
                IsBlockedVisible = true,
            });

            // The four difference entries use fixed id pairs (153/164, 162/166, 163/167, 161/165)
            // that do not depend on doIndex, so every output's instance edits the same slots. When
            // GetAllUstValues runs for several outputs, the last call's values end up in these
            // slots.
            pSetting = 153;
            po = IrisDinUst.GetSetting(pSetting); // Уставка БНФ (49153)
            pSettingH = 164; // Возврат БНФ
            poH = IrisDinUst.GetSetting(pSettingH);
            // No GranSignPo is set. The dIMax branches in SetAllUstValues and GetAllUstValues
            // therefore skip their explicit slot-153 write and handle that value through the first
            // DopSettings item, which has the same id.
            PoDo.Add(new Model.M4_PoSign()
            {
                DopSettings = new ObservableCollection<Model.ModelSetting>() { new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider, false, "Срабатывание") { Dimenshion="%",ToolTip="Уставка изменяется из меню осциллографа"}, new Model.ModelSetting(pSettingH, poH.Min, poH.Max, poH.Step, poH.Divider, false, "Зона\nнечувствительности") { Dimenshion="%", ToolTip = "Уставка изменяется из меню осциллографа" } },
                Name = "dImax = ",
                SignBigLittle = "≥",
                Dimenshion = "%",
                NumBitPo = (int)IdPoIrisDin.dIMax,
                Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) фазных токов величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false,
            });


            pSetting = 162;
            po = IrisDinUst.GetSetting(pSetting); // Уставка БНФ (49153)
            pSettingH = 166; // Возврат БНФ
            poH = IrisDinUst.GetSetting(pSettingH);
            // Same shape as dImax, with pickup 162 and dead zone 166, but it has no comparison
            // sign.
            PoDo.Add(new Model.M4_PoSign()
            {
                DopSettings = new ObservableCollection<Model.ModelSetting>() { new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider, false, "Срабатывание") { Dimenshion = "%", ToolTip = "Уставка изменяется из меню осциллографа" }, new Model.ModelSetting(pSettingH, poH.Min, poH.Max, poH.Step, poH.Divider, false, "Зона\nнечувствительности") { Dimenshion = "%", ToolTip = "Уставка изменяется из меню осциллографа" } },
                Name = "dI2max = ",
                Dimenshion = "%",
                NumBitPo = (int)IdPoIrisDin.dI2Max,
                Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока обратной последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false,
            });

            pSetting = 163;
            po = IrisDinUst.GetSetting(pSetting); // Уставка БНФ (49153)
            pSettingH = 167; // Возврат БНФ
            poH = IrisDinUst.GetSetting(pSettingH);
            // Pickup 163, dead zone 167. Like 3I0, its tooltip limits it to the Ia/Ib/Ic
            // connection, but UpdateData does not change its visibility.
            PoDo.Add(new Model.M4_PoSign()
            {
                DopSettings = new ObservableCollection<Model.ModelSetting>() { new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider, false, "Срабатывание") { Dimenshion = "%", ToolTip = "Уставка изменяется из меню осциллографа" }, new Model.ModelSetting(pSettingH, poH.Min, poH.Max, poH.Step, poH.Divider, false, "Зона\nнечувствительности") { Dimenshion = "%", ToolTip = "Уставка изменяется из меню осциллографа" } },
                Name = "d3I0max =",
                Dimenshion = "%",
                NumBitPo = (int)IdPoIrisDin.d3I0Max,
                Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока нулевой последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false,
            });

            pSetting = 161;
            po = IrisDinUst.GetSetting(pSetting); // Уставка БНФ (49153)
            pSettingH = 165; // Возврат БНФ
            poH = IrisDinUst.GetSetting(pSettingH);
            // Pickup 161, dead zone 165. Its tooltip measures the dead zone against the nominal
            // voltage rather than the current.
            PoDo.Add(new Model.M4_PoSign()
            {
                DopSettings = new ObservableCollection<Model.ModelSetting>() { new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider, false, "Срабатывание") { Dimenshion = "%", ToolTip = "Уставка изменяется из меню осциллографа" }, new Model.ModelSetting(pSettingH, poH.Min, poH.Max, poH.Step, poH.Divider, false, "Зона\nнечувствительности") { Dimenshion = "%", ToolTip = "Уставка изменяется из меню осциллографа" } },
                Name = "dUmax = ",
                Dimenshion = "%",
                NumBitPo = (int)IdPoIrisDin.dUMax,
                Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) напряжений величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального напряжения прибора), пусковой орган не срабатывает.",
                pPoFlagsDo = PoFlagsDo,
                IsVisibleCurValue = false,
                NumSIgnForView = 9,
                IsListUst = true,
                IsVisibleSostPo = false,
                IsNotBlockForEdit = false,
            });

            // The Fmax id is 230 + doIndex. This chain throws for any other doIndex, so for such
            // an index ReinitSettings stops here after the earlier entries were already added.
            if (doIndex == 0)
                pSetting = 230;
            else if (doIndex == 1)
                pSetting = 231;
            else if (doIndex == 2)
                pSetting = 232;
            else if (doIndex == 3)
                pSetting = 233;
            else if (doIndex == 4)
                pSetting = 234;
            else if (doIndex == 5)
                pSetting = 235;
            else if (doIndex == 6)
                pSetting = 236;
            else if (doIndex == 7)
                pSetting = 237;
            else
                throw new Exception("TODO ust if DO.Count > 4!");
            po = IrisDinUst.GetSetting(pSetting);
            // NumSIgnForView 15 sorts Fmax after the threshold and difference entries.
            PoDo.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Fmax = ", SignBigLittle = "≥", Dimenshion = "Гц", NumBitPo = (int)IdPoIrisDin.FMax, Tip = "Срабатывает при превышении частоты сети величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 15 });

            // The Fmin id is 239 + doIndex. This chain has no else, and it is reached only when
            // the Fmax chain above did not throw.
            if (doIndex == 0)
                pSetting = 239;
            else if (doIndex == 1)
                pSetting = 240;
            else if (doIndex == 2)
                pSetting = 241;
            else if (doIndex == 3)
                pSetting = 242;
            else if (doIndex == 4)
                pSetting = 243;
            else if (doIndex == 5)
                pSetting = 244;
            else if (doIndex == 6)
                pSetting = 245;
            else if (doIndex == 7)
                pSetting = 246;
            po = IrisDinUst.GetSetting(pSetting);
            // UpdateData sets IsBlocked on both frequency entries when the reading is exactly 0;
            // only this entry and the COS entry set IsBlockedVisible.
            PoDo.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Fmin = ", SignBigLittle = "≤", Dimenshion = "Гц", NumBitPo = (int)IdPoIrisDin.FMin, Tip = "Срабатывает при снижении частоты сети ниже величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 16, IsBlockedVisible = true });


            // The power entries go to PoDoPrimary, not PoDo. Their ids are block +8 to +13 (DO 0:
            // 146 to 151, DO 1: 189 to 194).
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 146;
                    break;
                case 1:
                    pSetting = 189;
                    break;
                case 2:
                    pSetting = 205;
                    break;
                case 3:
                    pSetting = 221;
                    break;
                case 4:
                    pSetting = 255;
                    break;
                case 5:
                    pSetting = 271;
                    break;
                case 6:
                    pSetting = 287;
                    break;
                case 7:
                    pSetting = 303;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            // The kW unit matches UpdateData, which divides the primary active power reading by
            // 1000 for this entry.
            PoDoPrimary.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Pmax = ", SignBigLittle = "≥", Dimenshion = "кВт", NumBitPo = (int)IdPoIrisDin.Pmax, Tip = "Срабатывает при превышении значением трехфазной активной мощности величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 10 });
            // Pmin ids are block +9: DO 0 uses 147.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 147;
                    break;
                case 1:
                    pSetting = 190;
                    break;
                case 2:
                    pSetting = 206;
                    break;
                case 3:
                    pSetting = 222;
                    break;
                case 4:
                    pSetting = 256;
                    break;
                case 5:
                    pSetting = 272;
                    break;
                case 6:
                    pSetting = 288;
                    break;
                case 7:
                    pSetting = 304;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            PoDoPrimary.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Pmin = ", SignBigLittle = "≤", Dimenshion = "кВт", NumBitPo = (int)IdPoIrisDin.Pmin, Tip = "Срабатывает при снижении значения трехфазной активной мощности ниже величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 11 });
            // Qmax ids are block +10: DO 0 uses 148.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 148;
                    break;
                case 1:
                    pSetting = 191;
                    break;
                case 2:
                    pSetting = 207;
                    break;
                case 3:
                    pSetting = 223;
                    break;
                case 4:
                    pSetting = 257;
                    break;
                case 5:
                    pSetting = 273;
                    break;
                case 6:
                    pSetting = 289;
                    break;
                case 7:
                    pSetting = 305;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            PoDoPrimary.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Qmax = ", SignBigLittle = "≥", Dimenshion = "квар", NumBitPo = (int)IdPoIrisDin.Qmax, Tip = "Срабатывает при превышении значением трехфазной реактивной мощности величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 12 });
            // Qmin ids are block +11: DO 0 uses 149.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 149;
                    break;
                case 1:
                    pSetting = 192;
                    break;
                case 2:
                    pSetting = 208;
                    break;
                case 3:
                    pSetting = 224;
                    break;
                case 4:
                    pSetting = 258;
                    break;
                case 5:
                    pSetting = 274;
                    break;
                case 6:
                    pSetting = 290;
                    break;
                case 7:
                    pSetting = 306;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            PoDoPrimary.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Qmin = ", SignBigLittle = "≤", Dimenshion = "квар", NumBitPo = (int)IdPoIrisDin.Qmin, Tip = "Срабатывает при снижении значения трехфазной реактивной мощности ниже величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 13 });
            // Smax ids are block +12: DO 0 uses 150.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 150;
                    break;
                case 1:
                    pSetting = 193;
                    break;
                case 2:
                    pSetting = 209;
                    break;
                case 3:
                    pSetting = 225;
                    break;
                case 4:
                    pSetting = 259;
                    break;
                case 5:
                    pSetting = 275;
                    break;
                case 6:
                    pSetting = 291;
                    break;
                case 7:
                    pSetting = 307;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            PoDoPrimary.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Smax = ", SignBigLittle = "≥", Dimenshion = "кВА", NumBitPo = (int)IdPoIrisDin.Smax, Tip = "Срабатывает при превышении значением трехфазной полной мощности величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 14 });
            // Smin ids are block +13: DO 0 uses 151.
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                case 0:
                    pSetting = 151;
                    break;
                case 1:
                    pSetting = 194;
                    break;
                case 2:
                    pSetting = 210;
                    break;
                case 3:
                    pSetting = 226;
                    break;
                case 4:
                    pSetting = 260;
                    break;
                case 5:
                    pSetting = 276;
                    break;
                case 6:
                    pSetting = 292;
                    break;
                case 7:
                    pSetting = 308;
                    break;
            }
            po = IrisDinUst.GetSetting(pSetting);
            // NumSIgnForView 15 here matches Fmax's value in PoDo, but the two entries sit in
            // different collections.
            PoDoPrimary.Add(new Model.M4_PoSign() { GranSignPo = new Model.ModelSetting(pSetting, po.Min, po.Max, po.Step, po.Divider), Name = "Smin = ", SignBigLittle = "≤", Dimenshion = "кВА", NumBitPo = (int)IdPoIrisDin.Smin, Tip = "Срабатывает при снижении значения трехфазной полной мощности ниже величины уставки.", pPoFlagsDo = PoFlagsDo, NumSIgnForView = 15 });
        }
        /// <summary>
        /// Обновление значений уставок, для включения в массив общих уставок. Метод простой - в таблице выбранных уставок для таргета в соответсвующие Id проставляются значения уставок для вкладки "ДО".
        /// </summary>
        /// <param name="allUstVal"></param>
        /// <returns></returns>
        public bool UpdateSettings(int[] allUstVal = null)
        {
            // With no array supplied, one is built from the memory map. A supplied array is used
            // as it is.
            if (allUstVal == null)
            {
                // The array has 561 slots, and the largest id this class indexes is 449 (PqU of DO
                // 7), so every lookup below fits.
                allUstVal = new int[561];
                // Для Di Ust читать не нужно
                MMIrisDin mm = (MMIrisDin)Global.modbusClient.GetMemMap();
                // The same array goes by ref to three GetSettingsArray calls, one per IrisDinUst
                // range, so later reads see all three ranges in one array.
                mm.GetSettingsArray(IrisDinUst.s_pSETTINGS_PO_DWORDLEN, ref allUstVal);
                mm.GetSettingsArray(IrisDinUst.s_pSETTINGS_0x3200_, ref allUstVal);
                mm.GetSettingsArray(IrisDinUst.s_pSETTINGS_PO_DOS_DWORDLEN, ref allUstVal);
            }

            // Dispatcher.Invoke runs the block on the WPF UI thread and waits for it to finish.
            // The Viewed collections therefore change on the UI thread, and the value copy below
            // starts only afterwards.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < PoDo.Count; i++)
                {
                    // Checked entries are added to PoDoViewed once, since Contains guards against
                    // duplicates. Unchecked entries are removed, which does nothing when they are
                    // absent.
                    if (PoDo[i].IsCheckedCheckbox == true)
                    {
                        if (!PoDoViewed.Contains(PoDo[i]))
                        {
                            PoDoViewed.Add(PoDo[i]);
                        }
                    }
                    else
                    {
                        PoDoViewed.Remove(PoDo[i]);

                    }
                }



                // Same synchronisation for the primary entries and PoDoPrimaryViewed.
                for (int i = 0; i < PoDoPrimary.Count; i++)
                {
                    if (PoDoPrimary[i].IsCheckedCheckbox == true)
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
                // Mirrors each tracked entry's checkbox into its isChecked flag, in the same
                // UI-thread pass.
                for (int i = 0; i < poDoCheckedList.Count; i++)
                {
                    poDoCheckedList[i].isChecked = poDoCheckedList[i].po.IsCheckedCheckbox;
                }
                for (int i = 0; i < poDoPrimaryCheckedList.Count; i++)
                {
                    poDoPrimaryCheckedList[i].isChecked = poDoPrimaryCheckedList[i].po.IsCheckedCheckbox;
                }
            });
            // Only the COS and difference entries have values refreshed here. Each DopSettings
            // item's Id indexes the array directly; for example, the dImax pickup reads slot 153.
            // Single-threshold entries are left to SetAllUstValues.
            for (int i = 0; i < PoDo.Count(); i++)// +Id каждого
            {
                switch ((IdPoIrisDin)PoDo[i].NumBitPo)
                {
                    case IdPoIrisDin.dIMax:
                    case IdPoIrisDin.COS_FI:
                    case IdPoIrisDin.dI2Max:
                    case IdPoIrisDin.d3I0Max:
                    case IdPoIrisDin.dUMax:
                        {
                            for (int k = 0; k < PoDo[i].DopSettings.Count(); k++)
                            {
                                int value = allUstVal[PoDo[i].DopSettings[k].Id];
                                PoDo[i].DopSettings[k].Value = value;

                            }
                            break;
                        }
                    default:
                        break;
                }
            }
            // Always returns true, whether the array came from the caller or from the memory map.
            return true;
        }
        /// <summary>
        /// Loads this output's values from a flat array indexed by setting id. It reads the seven
        /// per-output settings at the constructor's literal ids, then each entry's threshold or
        /// DopSettings values, then the four flag settings through their own Id. GetAllUstValues is
        /// its mirror, so an array written by one and read by the other round-trips.
        /// </summary>
        public void SetAllUstValues(ref int[] allUstValue)
        {
            // Общие уставки:
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                // DO 0 reads 30 to 35 and 98. Each later case adds 7 to the first six ids and 1 to
                // the reset id (DO 1: 37 to 42 and 99). PoFlagsDo at base + 6 is not read here but
                // at the end through PoFlagsDo.Id.
                case 0:
                    DoLog.Value = allUstValue[30];
                    DoTtype.Value = allUstValue[31];
                    DoRType.Value = allUstValue[32];
                    DoInv.Value = allUstValue[33];
                    DoTTime.Value = allUstValue[34];
                    DoRTime.Value = allUstValue[35];
                    DO_Reset.Value = allUstValue[98];
                    break;
                case 1:
                    DoLog.Value = allUstValue[37];
                    DoTtype.Value = allUstValue[38];
                    DoRType.Value = allUstValue[39];
                    DoInv.Value = allUstValue[40];
                    DoTTime.Value = allUstValue[41];
                    DoRTime.Value = allUstValue[42];
                    DO_Reset.Value = allUstValue[99];
                    break;
                case 2:
                    DoLog.Value = allUstValue[44];
                    DoTtype.Value = allUstValue[45];
                    DoRType.Value = allUstValue[46];
                    DoInv.Value = allUstValue[47];
                    DoTTime.Value = allUstValue[48];
                    DoRTime.Value = allUstValue[49];
                    DO_Reset.Value = allUstValue[100];
                    break;
                case 3:
                    DoLog.Value = allUstValue[51];
                    DoTtype.Value = allUstValue[52];
                    DoRType.Value = allUstValue[53];
                    DoInv.Value = allUstValue[54];
                    DoTTime.Value = allUstValue[55];
                    DoRTime.Value = allUstValue[56];
                    DO_Reset.Value = allUstValue[101];
                    break;
                case 4:
                    DoLog.Value = allUstValue[58];
                    DoTtype.Value = allUstValue[59];
                    DoRType.Value = allUstValue[60];
                    DoInv.Value = allUstValue[61];
                    DoTTime.Value = allUstValue[62];
                    DoRTime.Value = allUstValue[63];
                    DO_Reset.Value = allUstValue[102];
                    break;
                case 5:
                    DoLog.Value = allUstValue[65];
                    DoTtype.Value = allUstValue[66];
                    DoRType.Value = allUstValue[67];
                    DoInv.Value = allUstValue[68];
                    DoTTime.Value = allUstValue[69];
                    DoRTime.Value = allUstValue[70];
                    DO_Reset.Value = allUstValue[103];
                    break;
                case 6:
                    DoLog.Value = allUstValue[72];
                    DoTtype.Value = allUstValue[73];
                    DoRType.Value = allUstValue[74];
                    DoInv.Value = allUstValue[75];
                    DoTTime.Value = allUstValue[76];
                    DoRTime.Value = allUstValue[77];
                    DO_Reset.Value = allUstValue[104];
                    break;
                case 7:
                    DoLog.Value = allUstValue[79];
                    DoTtype.Value = allUstValue[80];
                    DoRType.Value = allUstValue[81];
                    DoInv.Value = allUstValue[82];
                    DoTTime.Value = allUstValue[83];
                    DoRTime.Value = allUstValue[84];
                    DO_Reset.Value = allUstValue[105];
                    break;


                // An out-of-range doIndex leaves the per-output settings untouched.
                default:
                    {
                        break;
                    }
            }
            DO_Reset = DO_Reset; // Вызов нотифая для свойства доступа

            // Защиты:

            for (int i = 0; i < PoDo.Count(); i++)// +Id каждого
            {
                // Single-threshold entries read the slot named by their GranSignPo.Id, so each
                // entry finds its own value without a per-output table.
                switch ((IdPoIrisDin)PoDo[i].NumBitPo)
                {
                    case IdPoIrisDin.Imax:
                    case IdPoIrisDin.Imin:
                    case IdPoIrisDin._3i0Max:
                    case IdPoIrisDin.Umax:
                    case IdPoIrisDin.Umin:
                    case IdPoIrisDin._3u0Max:
                    case IdPoIrisDin.I2Max:
                    case IdPoIrisDin.U2Max:
                    case IdPoIrisDin.Pmax:
                    case IdPoIrisDin.Pmin:
                    case IdPoIrisDin.Qmax:
                    case IdPoIrisDin.Qmin:
                    case IdPoIrisDin.Smax:
                    case IdPoIrisDin.Smin:
                    case IdPoIrisDin.FMax:
                    case IdPoIrisDin.FMin:
                        {
                            PoDo[i].GranSignPo.Value = allUstValue[PoDo[i].GranSignPo.Id];
                            break;
                        }

                    case IdPoIrisDin.dIMax:
                        {
                            // ReinitSettings builds the dIMax entry without a GranSignPo, so only
                            // the DopSettings loop runs for it; its first item already has id 153.
                            if (PoDo[i].GranSignPo != null)
                                PoDo[i].GranSignPo.Value = allUstValue[153]; // Уставка БНФ
                            for (int k = 0; k < PoDo[i].DopSettings.Count(); k++)
                            {
                                int value = allUstValue[PoDo[i].DopSettings[k].Id];
                                PoDo[i].DopSettings[k].Value = value;
                            }
                            break;
                        }
                    case IdPoIrisDin.COS_FI:
                    case IdPoIrisDin.dI2Max:
                    case IdPoIrisDin.d3I0Max:
                    case IdPoIrisDin.dUMax:
                        {
                            // Both items of each pair (pickup and return, or pickup and dead zone)
                            // are read by their own ids.
                            for (int k = 0; k < PoDo[i].DopSettings.Count(); k++)
                            {
                                // Это вариант для градиентных уставок (Уставка и зона нечувствительности)
                                int value = allUstValue[PoDo[i].DopSettings[k].Id];
                                PoDo[i].DopSettings[k].Value = value;

                            }
                            break;
                        }
                    default:
                        break;
                }
            }

            // As ReinitSettings builds PoDoPrimary, it holds only the P, Q and S entries, so only
            // the first case group applies. The other groups mirror the PoDo loop.
            for (int i = 0; i < PoDoPrimary.Count(); i++)
            {
                switch ((IdPoIrisDin)PoDoPrimary[i].NumBitPo)
                {
                    case IdPoIrisDin.Imax:
                    case IdPoIrisDin.Imin:
                    case IdPoIrisDin._3i0Max:
                    case IdPoIrisDin.Umax:
                    case IdPoIrisDin.Umin:
                    case IdPoIrisDin._3u0Max:
                    case IdPoIrisDin.I2Max:
                    case IdPoIrisDin.U2Max:
                    case IdPoIrisDin.Pmax:
                    case IdPoIrisDin.Pmin:
                    case IdPoIrisDin.Qmax:
                    case IdPoIrisDin.Qmin:
                    case IdPoIrisDin.Smax:
                    case IdPoIrisDin.Smin:
                        {

                            PoDoPrimary[i].GranSignPo.Value = allUstValue[PoDoPrimary[i].GranSignPo.Id];
                            break;
                        }

                    case IdPoIrisDin.dIMax:
                        {
                            if (PoDoPrimary[i].GranSignPo != null)
                                PoDoPrimary[i].GranSignPo.Value = allUstValue[153]; // Уставка БНФ
                            for (int k = 0; k < PoDoPrimary[i].DopSettings.Count(); k++)
                            {
                                // Это вариант для градиентных уставок (Уставка и зона нечувствительности)
                                int value = allUstValue[PoDoPrimary[i].DopSettings[k].Id];
                                PoDoPrimary[i].DopSettings[k].Value = value;
                            }
                            break;
                        }


                    case IdPoIrisDin.COS_FI:
                    case IdPoIrisDin.dI2Max:
                    case IdPoIrisDin.d3I0Max:
                    case IdPoIrisDin.dUMax:
                        {
                            for (int k = 0; k < PoDoPrimary[i].DopSettings.Count(); k++)
                            {

                                // Это вариант для градиентных уставок (Уставка и зона нечувствительности)
                                int value = allUstValue[PoDoPrimary[i].DopSettings[k].Id];
                                PoDoPrimary[i].DopSettings[k].Value = value;
                            }
                            break;
                        }
                    default:
                        break;
                }
            }




            // The flag settings are read by Id, not by literal index. RS485ControlCommandPo is the
            // shared static object, so every instance reads slot 172 into the same object.
            PoFlagsDo.Value = allUstValue[PoFlagsDo.Id];
            RS485ControlPo.Value = allUstValue[RS485ControlPo.Id];
            RS485ControlCommandPo.Value = allUstValue[RS485ControlCommandPo.Id];
            PqUControlPo.Value = allUstValue[PqUControlPo.Id];
        }

        /// <summary>
        /// Кол-во ПО, используемых при отображении на мнемосхеме (IrisSnap)
        /// </summary>
        static int REAL_PO_COUNT = 21;
        /// <summary>
        /// Writes this output's values into the flat array at the same ids SetAllUstValues reads
        /// and leaves all other slots as they were. Calling it for each output fills the per-output
        /// parts. The shared difference slots and slot 172 end up with the values of the last
        /// output written.
        /// </summary>
        public void GetAllUstValues(ref int[] allUstValue)
        {
            // Общие уставки:
            switch (doIndex) // расчет стартового смещения SETTYPE_DO_StructBegin
            {
                // DO 0 writes 30 to 35 and 98. Each later case shifts the first six by 7 and the
                // reset id by 1, matching the constructor's ids.
                case 0:
                    allUstValue[30] = DoLog.Value;
                    allUstValue[31] = DoTtype.Value;
                    allUstValue[32] = DoRType.Value;
                    allUstValue[33] = DoInv.Value;
                    allUstValue[34] = DoTTime.Value;
                    allUstValue[35] = DoRTime.Value;
                    allUstValue[98] = DO_Reset.Value;
                    break;
                case 1:
                    allUstValue[37] = DoLog.Value;
                    allUstValue[38] = DoTtype.Value;
                    allUstValue[39] = DoRType.Value;
                    allUstValue[40] = DoInv.Value;
                    allUstValue[41] = DoTTime.Value;
                    allUstValue[42] = DoRTime.Value;
                    allUstValue[99] = DO_Reset.Value;
                    break;
                case 2:
                    allUstValue[44] = DoLog.Value;
                    allUstValue[45] = DoTtype.Value;
                    allUstValue[46] = DoRType.Value;
                    allUstValue[47] = DoInv.Value;
                    allUstValue[48] = DoTTime.Value;
                    allUstValue[49] = DoRTime.Value;
                    allUstValue[100] = DO_Reset.Value;
                    break;
                case 3:
                    allUstValue[51] = DoLog.Value;
                    allUstValue[52] = DoTtype.Value;
                    allUstValue[53] = DoRType.Value;
                    allUstValue[54] = DoInv.Value;
                    allUstValue[55] = DoTTime.Value;
                    allUstValue[56] = DoRTime.Value;
                    allUstValue[101] = DO_Reset.Value;
                    break;
                case 4:
                    allUstValue[58] = DoLog.Value;
                    allUstValue[59] = DoTtype.Value;
                    allUstValue[60] = DoRType.Value;
                    allUstValue[61] = DoInv.Value;
                    allUstValue[62] = DoTTime.Value;
                    allUstValue[63] = DoRTime.Value;
                    allUstValue[102] = DO_Reset.Value;
                    break;
                case 5:
                    allUstValue[65] = DoLog.Value;
                    allUstValue[66] = DoTtype.Value;
                    allUstValue[67] = DoRType.Value;
                    allUstValue[68] = DoInv.Value;
                    allUstValue[69] = DoTTime.Value;
                    allUstValue[70] = DoRTime.Value;
                    allUstValue[103] = DO_Reset.Value;
                    break;
                case 6:
                    allUstValue[72] = DoLog.Value;
                    allUstValue[73] = DoTtype.Value;
                    allUstValue[74] = DoRType.Value;
                    allUstValue[75] = DoInv.Value;
                    allUstValue[76] = DoTTime.Value;
                    allUstValue[77] = DoRTime.Value;
                    allUstValue[104] = DO_Reset.Value;
                    break;
                case 7:
                    allUstValue[79] = DoLog.Value;
                    allUstValue[80] = DoTtype.Value;
                    allUstValue[81] = DoRType.Value;
                    allUstValue[82] = DoInv.Value;
                    allUstValue[83] = DoTTime.Value;
                    allUstValue[84] = DoRTime.Value;
                    allUstValue[105] = DO_Reset.Value;
                    break;

                // An out-of-range doIndex writes none of the per-output slots.
                default:
                    {
                        break;
                    }
            }

            // Защиты:

            for (int i = 0; i < PoDo.Count(); i++)// +Id каждого
            {
                switch ((IdPoIrisDin)PoDo[i].NumBitPo)
                {
                    case IdPoIrisDin.Imax:
                    case IdPoIrisDin.Imin:
                    case IdPoIrisDin._3i0Max:
                    case IdPoIrisDin.Umax:
                    case IdPoIrisDin.Umin:
                    case IdPoIrisDin._3u0Max:
                    case IdPoIrisDin.I2Max:
                    case IdPoIrisDin.U2Max:
                    case IdPoIrisDin.Pmax:
                    case IdPoIrisDin.Pmin:
                    case IdPoIrisDin.Qmax:
                    case IdPoIrisDin.Qmin:
                    case IdPoIrisDin.Smax:
                    case IdPoIrisDin.Smin:
                    case IdPoIrisDin.FMax:
                    case IdPoIrisDin.FMin:
                        {
                            // Each single-threshold entry built by ReinitSettings has a
                            // GranSignPo, whose Id names the slot to write.
                            allUstValue[PoDo[i].GranSignPo.Id] = PoDo[i].GranSignPo.Value;
                            break;
                        }

                    case IdPoIrisDin.dIMax:
                        {
                            // For the dIMax entry built by ReinitSettings this test is false, and
                            // slot 153 is written by the first DopSettings item instead.
                            if (PoDo[i].GranSignPo != null)
                                allUstValue[153] = PoDo[i].GranSignPo.Value; // Уставка БНФ
                            for (int k = 0; k < PoDo[i].DopSettings.Count(); k++)
                            {
                                allUstValue[PoDo[i].DopSettings[k].Id] = PoDo[i].DopSettings[k].Value;
                            }
                            break;
                        }

                    case IdPoIrisDin.COS_FI:
                    case IdPoIrisDin.dI2Max:
                    case IdPoIrisDin.d3I0Max:
                    case IdPoIrisDin.dUMax:
                        {
                            // Writes both values of each pair at their own ids. For the shared
                            // difference ids, the instance written last determines the result.
                            for (int k = 0; k < PoDo[i].DopSettings.Count(); k++)
                            {
                                allUstValue[PoDo[i].DopSettings[k].Id] = PoDo[i].DopSettings[k].Value; // Это вариант для градиентных уставок (Уставка и зона нечувствительности)
                            }
                            break;
                        }
                    default:
                        break;
                }
            }

            // Mirrors the PoDo loop for the primary power entries.
            for (int i = 0; i < PoDoPrimary.Count(); i++)
            {
                switch ((IdPoIrisDin)PoDoPrimary[i].NumBitPo)
                {
                    case IdPoIrisDin.Imax:
                    case IdPoIrisDin.Imin:
                    case IdPoIrisDin._3i0Max:
                    case IdPoIrisDin.Umax:
                    case IdPoIrisDin.Umin:
                    case IdPoIrisDin._3u0Max:
                    case IdPoIrisDin.I2Max:
                    case IdPoIrisDin.U2Max:
                    case IdPoIrisDin.Pmax:
                    case IdPoIrisDin.Pmin:
                    case IdPoIrisDin.Qmax:
                    case IdPoIrisDin.Qmin:
                    case IdPoIrisDin.Smax:
                    case IdPoIrisDin.Smin:
                        {
                            allUstValue[PoDoPrimary[i].GranSignPo.Id] = PoDoPrimary[i].GranSignPo.Value;
                            break;
                        }

                    case IdPoIrisDin.dIMax:
                        {
                            if (PoDoPrimary[i].GranSignPo != null)
                                allUstValue[153] = PoDoPrimary[i].GranSignPo.Value; // Уставка БНФ
                            for (int k = 0; k < PoDoPrimary[i].DopSettings.Count(); k++)
                            {
                                // Это вариант для градиентных уставок (Уставка и зона нечувствительности)
                                allUstValue[PoDoPrimary[i].DopSettings[k].Id] = PoDoPrimary[i].DopSettings[k].Value;
                            }
                            break;
                        }


                    case IdPoIrisDin.COS_FI:
                    case IdPoIrisDin.dI2Max:
                    case IdPoIrisDin.d3I0Max:
                    case IdPoIrisDin.dUMax:
                        {
                            for (int k = 0; k < PoDoPrimary[i].DopSettings.Count(); k++)
                            {
                                // Это вариант для градиентных уставок (Уставка и зона нечувствительности)
                                allUstValue[PoDoPrimary[i].DopSettings[k].Id] = PoDoPrimary[i].DopSettings[k].Value;
                            }
                            break;
                        }
                    default:
                        break;
                }
            }

            // The four flag settings are written through their Id. PoFlagsDo lands at base + 6 (DO
            // 0: 36).
            allUstValue[PoFlagsDo.Id] = PoFlagsDo.Value;
            allUstValue[RS485ControlPo.Id] = RS485ControlPo.Value;
            allUstValue[RS485ControlCommandPo.Id] = RS485ControlCommandPo.Value;
            allUstValue[PqUControlPo.Id] = PqUControlPo.Value;
        }

        /// <summary>
        /// Decides whether the COS entry is blocked, using the secondary readings, and builds a
        /// tooltip listing every reason found. Each failed check appends its own line, so several
        /// reasons can show at once.
        /// </summary>
        private void SetCosFiBlockReason(int cosFiBlock, Model.M4_PoSign poSign, float[] data1, int I2n, int U2n)
        {
            bool needBlock = false;

            // Per the local names, data1 indices 17, 20, 24, 25, 35 and 37 are read as phase A and
            // C current, AB and BC voltage, and active and reactive power. p and q are taken as
            // absolute values, so only their size matters.
            float ia = data1[17];
            float ic = data1[20];
            float uab = data1[24];
            float ubc = data1[25];
            float p = Math.Abs(data1[35]);
            float q = Math.Abs(data1[37]);


            // I2n 0 selects a current base of 5 and any other value 1. U2n 0 selects a voltage
            // base of 100 and any other value 400.
            int currentMin = (I2n == 0) ? 5 : 1;
            int voltageMin = (U2n == 0) ? 100 : 400;

            // Current must reach 1% of its base and voltage 5% of its base. With I2n and U2n both
            // 0 the thresholds are 0.05 and 5; with both non-zero they are 0.01 and 20.
            float currentBlockThreshold = currentMin * 0.01f;
            float voltageBlockThreshold = voltageMin * 0.05f;

            string reason = "";

            // Example with thresholds 0.05 and 5: ia 0.03 and uab 4 add the phase A current and AB
            // voltage lines and block the entry.
            if (ia < currentBlockThreshold)
            {
                reason += "Малый ток фазы А \r\n";
                needBlock = true;
            }

            if (ic < currentBlockThreshold)
            {
                reason += "Малый ток фазы С \r\n";
                needBlock = true;
            }

            if (uab < voltageBlockThreshold)
            {
                reason += "Малое напряжение AB \r\n";
                needBlock = true;
            }

            if (ubc < voltageBlockThreshold)
            {
                reason += "Малое напряжение BC \r\n";
                needBlock = true;
            }

            // Power blocks only when both P and Q are below 0.0001, so a purely reactive or purely
            // active load still passes this check.
            if (p < 0.0001f && q < 0.0001f)
            {
                reason += "Малая мощность";
                needBlock = true;
            }

            if (needBlock)
            {
                poSign.IsBlocked = true;
                poSign.BlockedTooltip = reason;
                return;
            }

            // When no check fails, only IsBlocked is cleared; BlockedTooltip keeps its last text.
            poSign.IsBlocked = false;
        }

        /// <summary>
        /// Returns false only when the device reports no access level (null, zero or below) and the
        /// parent's authorization prompt returns false. With no parent set,
        /// parent?.startAuthorization() is null, null == false is false, and the method returns
        /// true.
        /// </summary>
        bool checkedPass()
        {
            byte? access = Global.modbusClient.GetMemMap().GetAccess();
            if (!access.HasValue || access <= 0)
            {
                if (parent?.startAuthorization() == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Set through SetParent and used only by checkedPass. It can stay null, and checkedPass
        /// allows for that.
        /// </summary>
        BaseIrisModelView parent;

        /// <summary>
        /// Присваиваем родительскую модель для обращения к парольным функциям
        /// </summary>
        /// <param name="irisModel"></param>
        public void SetParent(BaseIrisModelView irisModel)
        {
            // The parent is stored by reference, and the next checkedPass call uses it.
            parent = irisModel;
        }
        /// <summary>
        /// Обновить данные виджета
        /// </summary>
        /// <param name="po">Срабатывание защиты</param>
        /// <param name="data1">Данные для виджета</param>
        /// <returns></returns>
        public bool UpdateData(bool[] po, bool[] dataDi, bool dataDo, bool isTn, bool isTt, float[] data1, float[] dataPrim, int cosFiBlock, int I2n, int U2n, bool? PqState_IsOutside)
        {
            // Refreshes live state: first the DI mask and DOMon, then each entry's current value,
            // block flag and triggered flag. Returns false without touching anything when dataDi
            // is null, returns false after the DI update when po is null, and otherwise returns
            // true.
            if (dataDi != null)
            {
                for (int i = 0; i < dataDi.Length; i++)
                {
                    if (dataDi[i])
                    {
                        // Bit i of the mask follows dataDi[i]. For example, dataDi {true, false,
                        // true} makes the low three bits 0b101. Bits beyond the array length keep
                        // their previous state, and the int holds inputs 0 to 31.
                        diStatesMask_ |= (int)1 << i;
                    }
                    else
                    {
                        diStatesMask_ &= (~((int)1 << i));
                    }
                }

                // IsDoResetByDi is derived from the mask, so it is raised after every DI update.
                NotifyPropertyChanged("IsDoResetByDi");
                // dataDo is applied only on calls that also carry DI data.
                DOMon = dataDo;
            }
            else
            {
                return false;
            }
            if (po == null)
                return false;
            // The switch computes the shown value for each entry. The triggered flag is set after
            // it for every entry, including ones the switch skips.
            for (int i = 0; i < PoDo.Count(); i++)
            {
                switch ((IdPoIrisDin)PoDo[i].NumBitPo)
                {
                    case IdPoIrisDin.Imax:
                        {
                            // With isTt, the largest of indices 17, 18 and 20 is shown; otherwise
                            // the largest of 17 and 20. SetCosFiBlockReason reads 17 and 20 as
                            // phase A and C current.
                            PoDo[i].CurValueSign = isTt ? Math.Max(Math.Max(data1[17], data1[18]), data1[20]) : Math.Max(data1[17], data1[20]);
                            break;
                        }
                    case IdPoIrisDin.Imin:
                        {
                            // Imin also shows the largest current, so the value falls below the
                            // setpoint only when every current does, matching its tooltip.
                            PoDo[i].CurValueSign = isTt ? Math.Max(Math.Max(data1[17], data1[18]), data1[20]) : Math.Max(data1[17], data1[20]);
                            break;
                        }
                    case IdPoIrisDin._3i0Max:
                        {
                            // Visibility follows isTt on every call, matching the tooltip's
                            // Ia/Ib/Ic limit for 3I0.
                            PoDo[i].CurValueSign = data1[28];
                            // Проверка на срабатывание 3i0
                            if (!isTt)
                            {
                                PoDo[i].IsVisible = false;
                            }
                            else
                            {
                                PoDo[i].IsVisible = true;
                            }
                            break;
                        }
                    case IdPoIrisDin.Umax:
                        {
                            // isTn selects the largest of indices 21 to 23; otherwise the largest
                            // of 24 and 25, which SetCosFiBlockReason reads as AB and BC voltage.
                            PoDo[i].CurValueSign = isTn ? Math.Max(Math.Max(data1[21], data1[22]), data1[23]) : Math.Max(data1[24], data1[25]);
                            break;
                        }
                    case IdPoIrisDin.Umin:
                        {
                            PoDo[i].CurValueSign = isTn ? Math.Max(Math.Max(data1[21], data1[22]), data1[23]) : Math.Max(data1[24], data1[25]);
                            break;
                        }
                    case IdPoIrisDin._3u0Max:
                        {
                            PoDo[i].CurValueSign = data1[27];
                            break;
                        }

                    case IdPoIrisDin.I2Max:
                        {
                            PoDo[i].CurValueSign = data1[56];
                            break;
                        }
                    case IdPoIrisDin.U2Max:
                        {
                            PoDo[i].CurValueSign = data1[57];
                            break;
                        }

                    // The power cases handle PoDo entries with power ids. As ReinitSettings builds
                    // PoDo they do not occur there, and the primary loop below handles the power
                    // entries, dividing by 1000.
                    case IdPoIrisDin.Pmax:
                        {
                            PoDo[i].CurValueSign = data1[39]; // 35 Не работает через 2 раза на 3... Во вкладке первич!
                            break;
                        }
                    case IdPoIrisDin.Pmin:
                        {
                            PoDo[i].CurValueSign = data1[39];
                            break;
                        }
                    case IdPoIrisDin.Qmax:
                        {
                            PoDo[i].CurValueSign = data1[40];
                            break;
                        }
                    case IdPoIrisDin.Qmin:
                        {
                            PoDo[i].CurValueSign = data1[40];
                            break;
                        }
                    case IdPoIrisDin.COS_FI:
                        {
                            // The absolute value is shown because the entry compares the modulus
                            // of the power factor (|COSmin|).
                            PoDo[i].CurValueSign = Math.Abs(data1[42]);

                            SetCosFiBlockReason(cosFiBlock, PoDo[i], data1, I2n, U2n);

                            break;
                        }

                    case IdPoIrisDin.Smax:
                        {
                            PoDo[i].CurValueSign = data1[41];
                            break;
                        }
                    case IdPoIrisDin.Smin:
                        {
                            PoDo[i].CurValueSign = data1[41];
                            break;
                        }
                    case IdPoIrisDin.FMax:
                        {
                            // A frequency of exactly 0 blocks the entry; any non-zero reading
                            // clears the block.
                            PoDo[i].CurValueSign = data1[34];
                            PoDo[i].IsBlocked = (PoDo[i].CurValueSign == 0);
                            break;
                        }
                    case IdPoIrisDin.FMin:
                        {
                            PoDo[i].CurValueSign = data1[34];
                            PoDo[i].IsBlocked = (PoDo[i].CurValueSign == 0);
                            break;
                        }
                    default:
                        {
                            break;
                        }

                }

                // The power-quality entry takes its triggered state from PqState_IsOutside when
                // that has a value; otherwise it falls back to the trigger array like the rest.
                // That flag is po[doIndex × REAL_PO_COUNT + NumBitPo] with REAL_PO_COUNT 21, so
                // doIndex 2 and NumBitPo 5 read po[47]. po must be long enough for that index.
                if (PoDo[i].Type == Model.M4_PoSign.PoType.PowerQuality && PqState_IsOutside.HasValue)
                {
                    PoDo[i].Po = PqState_IsOutside.Value;
                }
                else
                {
                    // Сигнализируем об срабатывании защиты
                    PoDo[i].Po = po[doIndex * REAL_PO_COUNT + PoDo[i].NumBitPo];
                }
            }

            for (int i = 0; i < PoDoPrimary.Count(); i++) // Не увидим сработку из-за значений первички?
            {
                // Mirrors the secondary loop on dataPrim. P, Q and S are divided by 1000 to match
                // the kW, kvar and kVA units ReinitSettings gives the primary entries; for
                // example, 12500 becomes 12.5.
                switch ((IdPoIrisDin)PoDoPrimary[i].NumBitPo)
                {
                    case IdPoIrisDin.Imax:
                        {
                            PoDoPrimary[i].CurValueSign = isTt ? Math.Max(Math.Max(dataPrim[17], dataPrim[18]), dataPrim[20]) : Math.Max(dataPrim[17], dataPrim[20]);
                            break;
                        }
                    case IdPoIrisDin.Imin:
                        {
                            PoDoPrimary[i].CurValueSign = isTt ? Math.Max(Math.Max(dataPrim[17], dataPrim[18]), dataPrim[20]) : Math.Max(dataPrim[17], dataPrim[20]);
                            break;
                        }
                    case IdPoIrisDin._3i0Max:
                        {
                            PoDoPrimary[i].CurValueSign = dataPrim[28];
                            if (!isTt)
                            {
                                PoDoPrimary[i].IsVisible = false;
                            }
                            else
                            {
                                PoDoPrimary[i].IsVisible = true;
                            }
                            break;
                        }
                    case IdPoIrisDin.Umax:
                        {
                            PoDoPrimary[i].CurValueSign = isTn ? Math.Max(Math.Max(dataPrim[21], dataPrim[22]), dataPrim[23]) : Math.Max(dataPrim[24], dataPrim[25]);
                            break;
                        }

                    case IdPoIrisDin.Umin:
                        {
                            PoDoPrimary[i].CurValueSign = isTn ? Math.Max(Math.Max(dataPrim[21], dataPrim[22]), dataPrim[23]) : Math.Max(dataPrim[24], dataPrim[25]);
                            break;
                        }
                    case IdPoIrisDin._3u0Max:
                        {
                            PoDoPrimary[i].CurValueSign = dataPrim[27];
                            break;
                        }

                    case IdPoIrisDin.I2Max:
                        {
                            PoDoPrimary[i].CurValueSign = dataPrim[56];
                            break;
                        }
                    case IdPoIrisDin.U2Max:
                        {
                            PoDoPrimary[i].CurValueSign = dataPrim[57];
                            break;
                        }
                    case IdPoIrisDin.Pmax:
                        {
                            PoDoPrimary[i].CurValueSign = dataPrim[39] / 1000; // 35 Не работает через 2 раза на 3...
                            break;
                        }
                    case IdPoIrisDin.Pmin:
                        {
                            PoDoPrimary[i].CurValueSign = dataPrim[39] / 1000;
                            break;
                        }
                    case IdPoIrisDin.Qmax:
                        {
                            PoDoPrimary[i].CurValueSign = dataPrim[40] / 1000;
                            break;
                        }
                    case IdPoIrisDin.Qmin:
                        {
                            PoDoPrimary[i].CurValueSign = dataPrim[40] / 1000;
                            break;
                        }
                    case IdPoIrisDin.Smax:
                        {
                            PoDoPrimary[i].CurValueSign = dataPrim[41] / 1000;
                            break;
                        }
                    case IdPoIrisDin.Smin:
                        {
                            PoDoPrimary[i].CurValueSign = dataPrim[41] / 1000;
                            break;
                        }
                    case IdPoIrisDin.COS_FI:
                        {
                            // Здесь COS приходит из secondary
                            PoDo[i].CurValueSign = Math.Abs(data1[42]);

                            SetCosFiBlockReason(cosFiBlock, PoDo[i], data1, I2n, U2n);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                // Сигнализируем об срабатывании защиты
                PoDoPrimary[i].Po = po[doIndex * REAL_PO_COUNT + PoDoPrimary[i].NumBitPo];
            }
            return true;
        }
        /// <summary>
        /// Список выходных дискретных сигналов для настройки
        /// </summary>
        private ObservableCollection<FlOutputBindingModel> flBinaryOutputsBindingList = new ObservableCollection<FlOutputBindingModel>();

        /// <summary>
        /// Список выходных дискретных сигналов для настройки
        /// </summary>
        public ObservableCollection<FlOutputBindingModel> FlBinaryOutputsBindingList
        {
            get => flBinaryOutputsBindingList;

            set
            {
                // Replacing the list raises its notification. Adds and removes on the existing
                // ObservableCollection raise their own collection events.
                flBinaryOutputsBindingList = value;
                NotifyPropertyChangedNew("FlBinaryOutputsBindingList");
            }
        }

        /// <summary>
        /// Выбранный экземпляр дискретного выхода
        /// </summary>
        public FlOutputBindingModel FlSelectedBinaryOutput
        {
            get => flSelectedBinaryOutput;
            set
            {
                // Holds the output currently selected in the view and raises a notification
                // whenever it changes.
                flSelectedBinaryOutput = value;
                NotifyPropertyChangedNew("FlSelectedBinaryOutput");
            }
        }
        private FlOutputBindingModel flSelectedBinaryOutput;
    }
}
