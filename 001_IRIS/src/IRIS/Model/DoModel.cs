/*
 * Builds and refreshes the settings screen model for one discrete output, DO1, DO2 or DO3. The
 * constructor picks that output's setting-id arrays, creates a Setting_Model per id in Settings
 * keyed by position, and reads the coil mode to choose milli units. ReinitSettings then fills PoDo
 * with threshold entries, a telecontrol entry and one entry per discrete input. UpdateSettings
 * later reloads values from the modbus memory map and sets PoDo visibility by entry position, so
 * ReinitSettings' build order must be kept.
 */
using IRIS.ModelView;
using IRIS.Utilites;
using System.Collections.Generic;
using System.Linq;
using static Modbus.MemoryMap.MemoryMapDevice;
using System.Threading;
using Param = ModbusLib.ModbusClient.MemoryMapDevice.Param;

namespace IRIS.Model
{
    /// <summary>
    /// Overrides BaseModelView.UpdateSettings; UpdateSettingsPublic lets other code run the same
    /// refresh directly.
    /// </summary>
    internal class DoModel : BaseModelView
    {
        private const int OFFSET_ADDR_OF_DO = 10;
        /// <summary>
        /// Zero-based output index: 0 is DO1 and 1 is DO2. NumDo reads it one-based.
        /// </summary>
        private int idxDo_;
        private bool IsHaveResetDi_;
        private bool diResetValue_;
        private bool doValue_;

        /// <summary>
        /// Setting ids for this output, in the order that ListSettingsDo keys follow:
        /// Settings[(ListSettingsDo)i] belongs to ListEnumSettings[i].
        /// </summary>
        public IrisNinjaIdUst[] ListEnumSettings;
        /// <summary>
        /// Threshold setting ids, one PoDo Common entry each. Entry i is paired with
        /// mapPo[(IdPoNinja)i] for its unit, tip and sign.
        /// </summary>
        public IrisNinjaIdUst[] ListEnumSettingsPo;
        /// <summary>
        /// True when the coil mode read in the constructor is 0 or 2, and also when offline.
        /// ReinitDimension uses it to select milli-prefixed units.
        /// </summary>
        public bool IsMili;

        public bool IsHaveResetDi
        {
            get { return IsHaveResetDi_; }
            set
            {
                IsHaveResetDi_ = value;
                NotifyPropertyChangedNew("IsHaveResetDi");
            }
        }
        public bool DiResetValue
        {
            get { return diResetValue_; }
            set
            {
                diResetValue_ = value;
                NotifyPropertyChangedNew("DiResetValue");
            }
        }
        public bool DoValue
        {
            get { return doValue_; }
            set
            {
                doValue_ = value;
                NotifyPropertyChangedNew("DoValue");
            }
        }

        public int IdxDo
        {
            get { return idxDo_; }
            set { idxDo_ = value; }
        }
        public int NumDo
        {
            get { return idxDo_ + 1; }
            set { idxDo_ = value; }
        }
        /// <summary>
        /// Флаги Дискрет - отображаемых
        /// </summary>
        public SortableObservableCollection<M4_PoSignNinja> PoDo
        {
            get { return PoDo_; }
            set
            {
                PoDo_ = value;
                NotifyPropertyChangedNew("PoDo");
                // Also raises PoDoFilter, so bindings that read it re-query after the collection
                // is replaced.
                NotifyPropertyChanged("PoDoFilter");
            }
        }
        /// <summary>
        /// Цифровое отображение настроек (текстбоксы)
        /// </summary>
        public Dictionary<ListSettingsDo, Setting_Model> Settings { get; private set; }
            = new Dictionary<ListSettingsDo, Setting_Model>();

        /// <summary>
        /// Created once. ReinitSettings clears and refills this same instance, so existing bindings
        /// keep their collection.
        /// </summary>
        private SortableObservableCollection<M4_PoSignNinja> PoDo_
            = new SortableObservableCollection<M4_PoSignNinja>();

        private bool isVisible_ = true;

        public bool IsVisible
        {
            get { return isVisible_; }
            set
            {
                if (isVisible_ != value)
                {
                    isVisible_ = value;
                    NotifyPropertyChangedNew("IsVisible");
                }
            }
        }

        /// <summary>
        /// Настройки для DO1 c DI
        /// </summary>
        public static IrisNinjaIdUst[] s_pSETTINGS_DO1_withDi = {
            IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_LOGIC2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_HIGH1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_HIGH2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_LOW1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_LOW2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_NEG1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_NEG2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_HIGHCOMB1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_DI1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO1_INVERTDI1
        };
        /// <summary>
        /// Настройки для DO2 c DI
        /// </summary>
        public static IrisNinjaIdUst[] s_pSETTINGS_DO2_withDi = {
            IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_LOGIC2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_HIGH1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_HIGH2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_LOW1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_LOW2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_NEG1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_NEG2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_HIGHCOMB1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_DI1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO2_INVERTDI1
        };
        /// <summary>
        /// Настройки для DO3 c DI
        /// </summary>
        public static IrisNinjaIdUst[] s_pSETTINGS_DO3_withDi = {
            IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_LOGIC2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_HIGH1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_HIGH2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_LOW1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_LOW2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_NEG1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_NEG2
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_HIGHCOMB1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_DI1
            ,IrisNinjaIdUst.IRIS_USTD_MOD_BK_DO3_INVERTDI1
        };
        public DoModel()
        {

        }
        public DoModel(int idxDo)
        {
            {
                // Any index other than 0 or 1 selects the DO3 arrays; for example, idxDo 2 and
                // idxDo 5 both build DO3.
                ListEnumSettings = idxDo == 1 ? s_pSETTINGS_DO2_withDi : (idxDo == 0 ? s_pSETTINGS_DO1_withDi : s_pSETTINGS_DO3_withDi);
                ListEnumSettingsPo = idxDo == 1 ? IrisNinjaUst.s_pSETTINGS_PO_DO2 : (idxDo == 0 ? IrisNinjaUst.s_pSETTINGS_PO_DO1 : IrisNinjaUst.s_pSETTINGS_PO_DO3);
                IdxDo = idxDo;
                // Creates one Setting_Model per id, keyed by its position cast to ListSettingsDo,
                // with min and max taken from the setting description and the password check as
                // authorization. ReinitSettings relies on the keys LSD_PoMask, LSD_FlagAsu, LSD_DI
                // and LSD_DIinv existing after this loop.
                for (int i = 0; i < ListEnumSettings.Length; i++)
                {
                    var setting = IrisNinjaUst.GetSetting(ListEnumSettings[i]);
                    Settings.Add((ListSettingsDo)i, new Setting_Model(
                        (int)ListEnumSettings[i], 0, "1234", setting.LongName, 0, (int)setting.Divider,
                        (short)setting.AddrMb, setting.Dimension, (Setting_Model.EnumUstType)setting.TypeUst)
                    {
                        min_ = setting.Min,
                        max_ = setting.Max
                    });
                    Settings[(ListSettingsDo)i].authorization = checkedPass;
                }
                int val = 0;
                // Offline, the coil mode stays 0, which counts as milli mode.
                if (!IsOffline)
                {
                    // GetUstObj returns a boxed value that is unboxed as uint and then cast to
                    // int. Unboxing requires the exact boxed type.
                    val = (int)(uint)Global.modbusClient.GetMemMap().GetUstObj((int)(IrisNinjaIdUst.IRIS_USTD_MOD_COIL));
                }
                
                // For example, coil mode 1 gives false, while 0 or 2 give true.
                IsMili = val == 2 || val == 0;
                // ReinitSettings must run before ReinitDimension, which rewrites the units of the
                // entries ReinitSettings creates.
                ReinitSettings(idxDo);
                ReinitDimension(IsMili);
            }
        }

        /// <summary>
        /// When isMili is true, prefixes each PoDo entry's base unit from mapPo with "м". With
        /// false it changes nothing, so it does not undo an earlier prefix. Entry i takes the unit
        /// of mapPo[(IdPoNinja)i], matching the positional order used in ReinitSettings.
        /// </summary>
        public void ReinitDimension(bool isMili)
        {
            for (int i = 0; i < PoDo.Count; i++)
            {
                if (isMili)
                {
                    PoDo[i].Dimenshion = "м" + Param.ninja.InfoPo.mapPo[(Param.ninja.IdPoNinja)i][0];
                }
            }
        }
        /// <summary>
        /// Перезаполняем модель для дискрет, когда изменяется DO соответствующий
        /// </summary>
        /// <param name="idxDo">Выберем размер в зависимости от этого</param>
        public void ReinitSettings(int idxDo)
        {
            // Entries sort by NumSIgnForView ascending. Each add sets it to the count before
            // insertion, so view order equals insertion order: 0, 1, 2, and so on.
            PoDo.SortingSelector = x => x.NumSIgnForView;
            PoDo.Ascending = true;
            if (PoDo != null && PoDo.Count > 0)
            {
                PoDo.Clear();
            }
            // One Common entry per threshold id. Row i of mapPo supplies unit [0], tip [1] and
            // sign [2]. All these entries share the LSD_PoMask setting as their flag mask, using
            // bit number i.
            for (int i = 0; i < ListEnumSettingsPo.Length; i++)
            {
                int idSetting = (int)ListEnumSettingsPo[i];
                var setting = IrisNinjaUst.GetSetting(idSetting);
                PoDo.Add(new M4_PoSignNinja(M4_PoSignNinja.NinjaPoType.Common)
                {
                    GranSignPo = new Setting_Model()
                    {
                        IdUst = idSetting, min_ = setting.Min, max_ = setting.Max,
                        Divider = setting.Divider,
                        authorization = checkedPass
                    },
                    Name = setting.ShortName+" = ", 
                    SignBigLittle = Param.ninja.InfoPo.mapPo[(Param.ninja.IdPoNinja)i][2], 
                    Dimenshion = Param.ninja.InfoPo.mapPo[(Param.ninja.IdPoNinja)i][0], 
                    NumBitPo = i, NumDo = idxDo, Tip = Param.ninja.InfoPo.mapPo[(Param.ninja.IdPoNinja)i][1], 
                    pPoFlagsDo = Settings[ListSettingsDo.LSD_PoMask], 
                    NumSIgnForView=PoDo.Count


                });
            }
            //Телеуправление
            PoDo.Add(new M4_PoSignNinja(M4_PoSignNinja.NinjaPoType.Tele)
            {
                Name = "Телеупр.",
                SignBigLittle = Param.ninja.InfoPo.mapPo[Param.ninja.IdPoNinja.IDSIGNPO_COMMANDODO1][2],
                Dimenshion = Param.ninja.InfoPo.mapPo[Param.ninja.IdPoNinja.IDSIGNPO_COMMANDODO1][0],
                NumBitPo = 0, NumDo = idxDo, Tip = Param.ninja.InfoPo.mapPo[Param.ninja.IdPoNinja.IDSIGNPO_COMMANDODO1][1],
                pPoFlagsDo = Settings[ListSettingsDo.LSD_FlagAsu],
                NumSIgnForView=PoDo.Count
            });
            // Дискреты (DI[i])
            {

                // Adds one Di entry per discrete input reported by BackPackHelper.GetCountDi(2),
                // after the telecontrol entry. Flags come from LSD_DI and inversion from
                // LSD_DIinv. The tip comes from mapPo starting at row 5, so DI3 uses row 7.
                int l = BackPackHelper.GetCountDi(2);
                for (int i = 0; i < l; i++)
                {
                    PoDo.Add(new M4_PoSignNinja(M4_PoSignNinja.NinjaPoType.Di)
                    {
                        Name = "DI" + (i + 1).ToString(),
                        NumBitPo = i,
                        NumDo = idxDo,
                        Tip = Param.ninja.InfoPo.mapPo[(Param.ninja.IdPoNinja)(5 + i)][1],
                        pPoFlagsDo = Settings[ListSettingsDo.LSD_DI],
                        DiInvertUst = Settings[ListSettingsDo.LSD_DIinv],
                        NumSIgnForView = PoDo.Count
                    });
                }
            }
        }

        /// <summary>
        /// Returns false without changing anything when the bulk read returns null.
        /// </summary>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            IrisNinjaIdUst[] arr = ListEnumSettings;
            // Reads all ids of ListEnumSettings in one request; result i belongs to
            // Settings[(ListSettingsDo)i].
            int[] arrRet = Global.modbusClient.GetMemMap().GetUstsAnyAddr(arr);
            if (arrRet == null)
            {
                return false;
            }
            for (int i = 0; i < arr.Length; i++)
            {
                if (Settings.ContainsKey((ListSettingsDo)i))
                {
                    Settings[(ListSettingsDo)i].Value = arrRet[i];
                }
            }
            //Обновим настройки для флажков
            for (int i = 0; i < PoDo.Count; i++)
            {
                //инвертирование сигнала
                PoDo[i].IsEnabled = PoDo[i].IsEnabled;
                // Like IsEnabled before it, IsInverted is reassigned to itself so its setter runs
                // again against the just-reloaded mask settings in Settings.
                PoDo[i].IsInverted = PoDo[i].IsInverted;
                // Only Common entries carry GranSignPo, and their thresholds are read one id at a
                // time.
                if (PoDo[i].GranSignPo != null)
                {
                    int idMap = PoDo[i].GranSignPo.IdUst;
                    object obj = Global.modbusClient.GetMemMap().GetUstObj(idMap);
                    // The memory map may box either a signed or an unsigned value, and both are
                    // stored as int.
                    if (obj is int)
                        PoDo[i].GranSignPo.Value = (int)obj;
                    else
                        PoDo[i].GranSignPo.Value = (int)(uint)obj;
                }
            }
            // Entry 4 is shown whatever the coil mode; entries 0 to 3 are set by the switch below.
            PoDo[4].IsVisible = true;
            var m = (IRIS.ModelView.BaseModelView.ListUstLn)(int)(uint)Global.modbusClient.GetMemMap().GetUstObj((int)(IrisNinjaIdUst.IRIS_USTD_MOD_COIL));

            switch (m)
            {
                case IRIS.ModelView.BaseModelView.ListUstLn.LUL_U1:
                case IRIS.ModelView.BaseModelView.ListUstLn.LUL_U2:
                    {
                        PoDo[2].IsVisible = true;//должен быть true
                        PoDo[0].IsVisible = true;//должен быть true

                        PoDo[3].IsVisible = false;//должен быть false
                        PoDo[1].IsVisible = false;//должен быть false
                    }
                    break;
                case IRIS.ModelView.BaseModelView.ListUstLn.LUL_I1:
                case IRIS.ModelView.BaseModelView.ListUstLn.LUL_I2:
                    {
                        PoDo[0].IsVisible = false;//должен быть false
                        PoDo[2].IsVisible = false;//должен быть false

                        PoDo[3].IsVisible = true;//должен быть true
                        PoDo[1].IsVisible = true;//должен быть true
                    }
                    break;
                case IRIS.ModelView.BaseModelView.ListUstLn.LUL_COMB_U2:
                case IRIS.ModelView.BaseModelView.ListUstLn.LUL_COMB_I2:
                    {
                        PoDo[0].IsVisible = true;
                        PoDo[2].IsVisible = true;

                        PoDo[1].IsVisible = true;
                        PoDo[3].IsVisible = true;
                    }
                    break;

                default:
                    break;
            }
            //Устройство мультиплексор
            int type = 0;

            // Entries 5 to 12 are shown only for backpack type 2 and hidden for any other type. If
            // the type cannot be read, their visibility is left unchanged. This step needs PoDo to
            // hold at least 13 entries.
            if (Global.modbusClient.GetMemMap().GetTypeRukzakAuto(ref type))
            {
                if (type == 2)//MTR
                {
                    for (int i = 5; i < 13; i++)
                    {
                        PoDo[i].IsVisible = true;
                    }
                }
                else
                {
                    for (int i = 5; i < 13; i++)
                    {
                        PoDo[i].IsVisible = false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Public wrapper that runs the protected refresh and returns its result.
        /// </summary>
        public bool UpdateSettingsPublic(CancellationToken cancellationToken)
        {
            return UpdateSettings(cancellationToken);
        }
    }

}
