/*
 * Backs the oscillograph page of an O2 device. It keeps four page settings and a sortable table of
 * signal rows, and each row carries its own limit setting. Settings come either from the Modbus
 * memory map of device (DeviceId)(-1) or, offline, from the M3 view model of the enclosing
 * IrisO2View. Both paths then redo the unit prefix, the row limits and which of the first four
 * rows are shown. UpdateData polls live readings, output states, the start flag and the stored
 * oscillogram list, and it rebuilds OscillsInfo. OscillsInfo is shared with the UI through a lock
 * object registered with BindingOperations.
 */
using IRIS;
using IRIS.Model;
using IRIS.Utilites;
using static Modbus.MemoryMap.MemoryMapDevice;
using Modbus.ModbusClientNS;
using ModbusLib.ModbusClient.MemoryMapDevice.Param.O2;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IRIS.ModelView.IrisO2
{
    /// <summary>
    /// Модель-представление страницы "Осциллограф"
    /// </summary>
    public class O2Oscilograph_ModelView : BaseModelView
    {
        /// <summary>
        /// id для ПО по порядку - остальное соответствует порядку дискрет
        /// </summary>
        public static IrisO2IdUst[] ListEnumSettingsPo;

        /// <summary>
        /// UpdateSettings reads these in one request and matches the returned values to this array
        /// by index, so the order here fixes which value lands in which setting.
        /// </summary>
        public static IrisO2IdUst[] ListEnumSettings = {
            IrisO2IdUst.s_SAMPL_FREQ,
            IrisO2IdUst.s_PoFlagsDo,
            IrisO2IdUst.s_SignalType,
            IrisO2IdUst.s_N_LN
        };

        private int typeRukzak_ = 0;
        private int durationOscill_ = 0;
        private bool puskOscill_ = false;
        private ushort countOscil_ = 0;
        private ObservableCollection<M5_Oscill> oscillsInfo_ = null;
        /// <summary>
        /// Lock shared with WPF binding for OscillsInfo. Every add, clear or swap of that
        /// collection from a non-UI thread takes it.
        /// </summary>
        private readonly object _collectionOfObjectsSync = new object();
        /// <summary>
        /// True when the N_LN setting is 0 or 2. It adds the "м" prefix to row units and multiplies
        /// live readings by 1000 in UpdateData.
        /// </summary>
        private bool IsMili = false;

        public Dictionary<IrisO2IdUst, Setting_Model> Settings_ { get; private set; } = new Dictionary<IrisO2IdUst, Setting_Model>();
        private SortableObservableCollection<M4_PoSignNinja> PoOsc_ = new SortableObservableCollection<M4_PoSignNinja>();

        #region Properties Setting

        /// <summary>
        /// Текущие задействованные задающие параеметры ________ Значения уставок
        /// </summary>
        public Dictionary<IrisO2IdUst, Setting_Model> Settings
        {
            get { return Settings_; }
            set { Settings_ = value; NotifyPropertyChangedNew("Settings"); }
        }
        /// <summary>
        /// Сигналы осциллографа (табличка с сигналами)
        /// </summary>
        public SortableObservableCollection<M4_PoSignNinja> PoOsc
        {
            get { return PoOsc_; }
            set { PoOsc_ = value; NotifyPropertyChangedNew("PoOsc"); }
        }
        
        #endregion
        /// <summary>
        /// Конструктор
        /// </summary>
        public O2Oscilograph_ModelView()
        {
            // Must run before ReinitSettings, which loops over this array.
            ListEnumSettingsPo = IrisO2Ust.s_pSETTINGS_PO_OSC;
            oscillsInfo_ = new ObservableCollection<M5_Oscill>();
            /// Необходимо для возможности добавления элементов в список из других потоков (выполняется в основном потоке)
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // BeginInvoke queues the registration on the UI thread, so it runs after the
                // constructor returns rather than inside it.
                BindingOperations.EnableCollectionSynchronization(oscillsInfo_, _collectionOfObjectsSync);
            }));

            // Each descriptor's long name, divider, Modbus address, dimension, type and min/max
            // are copied into a Setting_Model keyed by the enum id.
            for (int i = 0; i < ListEnumSettings.Length; i++)
            {
                var tempSetting = IrisO2Ust.GetSetting(ListEnumSettings[i]);

                Settings.Add(ListEnumSettings[i], new Setting_Model(
                                (int)ListEnumSettings[i],
                                0, "1234", tempSetting.LongName, 0,
                                (int)tempSetting.Divider,
                                (short)tempSetting.AddrMb, tempSetting.Dimension,
                                (Setting_Model.EnumUstType)tempSetting.TypeUst,
                                0, null)
                {
                    min_ = tempSetting.Min,
                    max_ = tempSetting.Max
                });

                // Every setting shares the base class's checkedPass as its authorization handler.
                Settings[ListEnumSettings[i]].authorization = checkedPass;
            }
            TimeSleep = 10000;
            /// Инициализация осциллографа (табличка с сигналами)
            ReinitSettings();
        }

        /// <summary>
        /// Row i is paired with mapPo entry (IdPoO2)i, so this relies on the rows staying in the
        /// order ReinitSettings built them. Element [0] of an entry is the unit text, which becomes
        /// "мX" for a unit "X" when isMili is true.
        /// </summary>
        public void ReinitDimension(bool isMili)
        {
            for(int i = 0; i < PoOsc.Count; i ++)
            {
                if (isMili)
                {
                    PoOsc[i].Dimenshion = "м" + InfoPoO2.mapPo[(IdPoO2)i][0];
                } else
                {
                    PoOsc[i].Dimenshion = InfoPoO2.mapPo[(IdPoO2)i][0];
                }
            }
        }

        /// <summary>
        /// With isMinNull set, every row's lower limit becomes 0. Otherwise the descriptor's Min is
        /// restored, which undoes any scaling ReinitMinMaxPoTok made to Min.
        /// </summary>
        public void ReinitSettingsMinIsNull(bool isMinNull = false)
        {
            foreach (var item in PoOsc)
            {
                var setting = IrisO2Ust.GetSetting(item.GranSignPo.IdUst);
                item.GranSignPo.Min = isMinNull ? 0 : setting.Min;
            }
        }

        /// <summary>
        /// Only the rows whose limit setting id is 73 or 74 are touched. In milli mode they take
        /// the descriptor limits as they are, and otherwise the limits are divided by 100; for
        /// example, a Max of 5000 becomes 50.0.
        /// </summary>
        public void ReinitMinMaxPoTok(bool isMili = false)
        {
            foreach (var item in PoOsc)
            {
                var id = item.GranSignPo.IdUst;
                if (id == 74 || id == 73)
                {
                    var setting = IrisO2Ust.GetSetting(id);
                    item.GranSignPo.Min = isMili ? setting.Min : setting.Min /100.0;
                    item.GranSignPo.Max = isMili ? setting.Max : setting.Max /100.0;
                }
            }
        }

        /// <summary>
        /// Инициализация осциллографа (табличка с сигналами)
        /// </summary>
        public void ReinitSettings()
        {
            // Rows are kept sorted by NumSIgnForView ascending, and that value is i + 1 below, so
            // display order matches build order.
            PoOsc.SortingSelector = (x) => x.NumSIgnForView;
            PoOsc.Ascending = true;
            if (PoOsc != null && PoOsc.Count > 0)
            {
                PoOsc.Clear();
            }

            // Row i takes its NumBitPo and its mapPo key from i. mapPo elements [0], [1] and [2]
            // give the unit, the tip and the SignBigLittle value. Every row points at the same
            // s_PoFlagsDo Setting_Model, so a change to the flags is seen by all rows.
            for (int i = 0; i < ListEnumSettingsPo.Length; i++)
            {
                var id = (int)ListEnumSettingsPo[i];
                var tempSetting = IrisO2Ust.GetSetting(id);
                PoOsc.Add(new M4_PoSignNinja(M4_PoSignNinja.NinjaPoType.Common)
                {
                    GranSignPo = new Setting_Model()
                    {
                        IdUst = id,
                        min_ = tempSetting.Min,
                        max_ = tempSetting.Max,
                        Divider = tempSetting.Divider,
                        authorization = checkedPass
                    },
                    Name = tempSetting.ShortName + " = ",
                    SignBigLittle = InfoPoO2.mapPo[(IdPoO2)i][2],
                    Dimenshion = InfoPoO2.mapPo[(IdPoO2)i][0],
                    NumBitPo = i,
                    Tip = InfoPoO2.mapPo[(IdPoO2)i][1],
                    pPoFlagsDo = Settings[IrisO2IdUst.s_PoFlagsDo],
                    NumSIgnForView = i + 1

                });


            }





        }



        /// <summary>
        /// Wraps the arguments in an M5_Oscill with two empty trailing strings and appends it under
        /// the shared lock.
        /// </summary>
        public void addOscillInfo(uint idx, uint id, string name, float duration, DateTime creatTimeOsc, string reason, string reasonShort)
        {
            var oscillTemp = new M5_Oscill(idx, id, name, duration, creatTimeOsc,reason,reasonShort,"","");
            lock (_collectionOfObjectsSync)
            {
                OscillsInfo.Add(oscillTemp);
            }
        }

        /// <summary>
        /// Resets download progress and the download-in-progress flag on every listed oscillogram.
        /// UpdateData only replaces the list when no item has that flag set.
        /// </summary>
        public void ResetOscillInfoPercentDown()
        {
            foreach(var oscill in OscillsInfo)
            {
                oscill.PercentDownload = 0;
                oscill.IsStartDonwloadOsc = false;
            }
        }

        /// <summary>
        /// The first pass empties the collection, so the loop body runs at most once. On an empty
        /// list nothing happens.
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
        /// Тип ранцевого блока
        /// </summary>
        public int TypeRukzak
        {
            get { return typeRukzak_; }
            // Also raises a change for IsVisibleDiDo, so bindings on that name are re-evaluated
            // when the block type changes.
            set { typeRukzak_ = value; NotifyPropertyChangedNew("TypeRukzak"); NotifyPropertyChangedNew("IsVisibleDiDo"); }
        }
        /// <summary>
        /// Длительность осциллограммы
        /// </summary>
        public int DurationOscill
        {
            get {

                // Offline, the length is derived from the settings and the stored field is
                // ignored. The channel count is 4 when N_LN is at least 4, otherwise 2, plus 1
                // unless the signal type is 2. The rate factor comes from the sampling-frequency
                // setting and stays 1 for an unlisted value.
                if (IsOffline)
                {
                    int divSignAll = 0;

                    divSignAll = Settings[IrisO2IdUst.s_N_LN].Value >= 4 ? 4 : 2;
                    divSignAll += Settings[IrisO2IdUst.s_SignalType].Value == 2 ? 0 : 1;

                    double kRate = 1;
                    switch ((ListFDVin)Settings[IrisO2IdUst.s_SAMPL_FREQ].Value)
                    {
                        case ListFDVin.LFDV_1X:
                            {
                                kRate = 1;
                                break;
                            }
                        case ListFDVin.LFDV_2X:
                            {
                                kRate = 2;
                                break;
                            }
                        case ListFDVin.LFDV_05X:
                            {
                                kRate = 0.5;
                                break;
                            }
                        case ListFDVin.LFDV_025X:
                            {
                                kRate = 0.25;
                                break;
                            }
                    }
                    // The base rate is 1200 for signal type 1 and 1000 otherwise, scaled by kRate
                    // and truncated to int.
                    int F0 = (int)(kRate * (Settings[IrisO2IdUst.s_SignalType].Value == 1 ? 1200 : 1000));
                    int t_Size = 32512;
                    int nj = divSignAll + 1;
                    // Integer math evaluated left to right. For example, with N_LN 0, signal type
                    // 1 and LFDV_1X, divSignAll = 3, nj = 4 and F0 = 1200. Then 32512 / 4 = 8128,
                    // 8128 * 2 * 1000 = 16256000, 16256000 / 1200 = 13546 and 13546 / 2 = 6773.
                    int t_olength = t_Size / nj * 2 * 1000 / F0 / 2;
                    return t_olength;

                } else
                {

                    return durationOscill_;

                }

            }
            // Only the online getter returns what is stored here. updateDuration writes it from
            // the device.
            set { durationOscill_ = value; NotifyPropertyChangedNew("DurationOscill"); }
        }
        /// <summary>
        /// Состояние пуска осциллограммы/пуск по осцилограмма в данный момент идет
        /// </summary>
        public bool PuskOscill
        {
            get { return puskOscill_; }
            set { puskOscill_ = value; NotifyPropertyChangedNew("PuskOscill"); }
        }
        /// <summary>
        /// Количество осциллограмм в которых хранится информация
        /// </summary>
        public ushort CountOscil
        {
            get { return countOscil_; }
            set { countOscil_ = value; NotifyPropertyChangedNew("CountOscil"); }
        }
        /// <summary>
        /// Информация об осциллограмме в которой хранится информация
        /// </summary>
        public ObservableCollection<M5_Oscill> OscillsInfo
        {
            get { return oscillsInfo_; }
            set { oscillsInfo_ = value; NotifyPropertyChangedNew("OscillsInfo"); }
        }

        /// <summary>
        /// Обновление уставок в оффлайне
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override bool UpdateSettingsOffline(CancellationToken cancellationToken)
        {
            // Runs on the control's UI thread because it walks the visual tree. It copies
            // ActualValue from the parent IrisO2View's M3 settings for each key they share, and
            // keys M3 lacks keep their current values.
            userControl.Dispatcher.Invoke(() =>
            {
                var o2 = ExVisualTreeHelper.FindVisualParent<IrisO2View>(userControl);
                if (o2 != null)
                {
                    for (int i = 0; i < Settings.Count; i++)
                    {
                        IrisO2IdUst key = Settings.ElementAt(i).Key;
                        if (o2.M3.modelView.Settings.ContainsKey(key))
                        {
                            Settings[key].ActualValue = o2.M3.modelView.Settings[key].ActualValue;
                        }

                    }
                }
            });
            ListUstLn listUstLn = (ListUstLn)Settings[IrisO2IdUst.s_N_LN].Value;
            int s_N_Usign = Settings[IrisO2IdUst.s_N_LN].Value;

            // N_LN values 0 and 2 select milli mode.
            IsMili = s_N_Usign == 2 || s_N_Usign == 0;
            ReinitDimension(IsMili);

            // A signal type of 0 forces every row's lower limit to zero.
            bool isMinNull = Settings[IrisO2IdUst.s_SignalType].Value == 0;
            // ReinitSettingsMinIsNull overwrites Min for every row, so the limits of settings
            // 73/74 are applied again afterwards unless Min is set to zero.
            ReinitMinMaxPoTok(IsMili);
            ReinitSettingsMinIsNull(isMinNull);
            if (!isMinNull)
                ReinitMinMaxPoTok(IsMili);

            // Hooks the sampling-frequency setting so that editing it refreshes the shown
            // duration.
            Settings[IrisO2IdUst.s_SAMPL_FREQ].updateOtherData = updateDuration;


            // Voltage modes show rows 0 and 2, current modes show rows 1 and 3, and combined modes
            // show all four. For any other N_LN value the rows keep their previous visibility.
            switch (listUstLn)
            {
                case ListUstLn.LUL_U1:
                case ListUstLn.LUL_U2:

                    PoOsc[2].IsVisible = true;
                    PoOsc[0].IsVisible = true;
                    PoOsc[3].IsVisible = false;
                    PoOsc[1].IsVisible = false;
                    break;
                case ListUstLn.LUL_I1:
                case ListUstLn.LUL_I2:

                    PoOsc[0].IsVisible = false;
                    PoOsc[2].IsVisible = false;
                    PoOsc[3].IsVisible = true;
                    PoOsc[1].IsVisible = true;
                    break;
                case ListUstLn.LUL_COMB_U2:
                case ListUstLn.LUL_COMB_I2:
                    PoOsc[0].IsVisible = true;
                    PoOsc[2].IsVisible = true;
                    PoOsc[1].IsVisible = true;
                    PoOsc[3].IsVisible = true;
                    break;
            }
            // Offline, this only raises the DurationOscill notice, so the getter recomputes from
            // the copied settings.
            updateDuration();
            return true;
        }       

        /// <summary>
        /// Обновление уставок 
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            #region УПРАВЛЕНИЕ ВИДОМ ПО (Напряжение - Ток)
            // N_LN is read on its own here, ahead of the bulk read below, so the unit prefix and
            // limits follow the device even if the bulk read then fails.
            var IsMiliTemp = (uint)Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetUstObj((int)IrisO2IdUst.s_N_LN);
            IsMili = IsMiliTemp == 2 || IsMiliTemp == 0;
            ReinitDimension(IsMili);

            var t4Test = (uint)Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetUstObj((int)IrisO2IdUst.s_SignalType);
            bool isMinNull = t4Test == 0;

            // Same order as the offline path: scale the rows for settings 73/74, set or restore
            // Min for all rows, then rescale 73/74 unless Min is forced to zero.
            ReinitMinMaxPoTok(IsMili);
            ReinitSettingsMinIsNull(isMinNull);
            if (!isMinNull)
                ReinitMinMaxPoTok(IsMili);
            #endregion

            var tempSettingsEnum = ListEnumSettings;

            // Returns the values in ListEnumSettings order. When the result is null the method
            // stops, and Settings keep their old values.
            var values = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetUstsConsReadEachAddr(tempSettingsEnum);
            if (values is null)
                return false;
            for (int i = 0; i < tempSettingsEnum.Length; i++)
            {
                if (Settings.ContainsKey(tempSettingsEnum[i]))
                    Settings[tempSettingsEnum[i]].Value = values[i];
            }

            Settings[IrisO2IdUst.s_SAMPL_FREQ].updateOtherData = updateDuration;

            // Every row is hidden before its limit value is read. For an N_LN value the switch
            // below does not list, all rows stay hidden here, unlike the offline path.
            for (int i = 0; i < PoOsc.Count(); i++)
            {
                PoOsc[i].IsVisible = false;
                var id = PoOsc[i].GranSignPo.IdUst;
                PoOsc[i].GranSignPo.Value = (int)Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetUstObj(id);
            }


            switch ((ListUstLn)Settings[IrisO2IdUst.s_N_LN].Value)
            {
                case ListUstLn.LUL_U1:
                case ListUstLn.LUL_U2:

                    PoOsc[2].IsVisible = true;
                    PoOsc[0].IsVisible = true;
                    PoOsc[3].IsVisible = false;
                    PoOsc[1].IsVisible = false;



                    break;
                case ListUstLn.LUL_I1:
                case ListUstLn.LUL_I2:

                    PoOsc[0].IsVisible = false;
                    PoOsc[2].IsVisible = false;
                    PoOsc[3].IsVisible = true;
                    PoOsc[1].IsVisible = true;



                    break;
                case ListUstLn.LUL_COMB_U2:
                case ListUstLn.LUL_COMB_I2:
                    PoOsc[0].IsVisible = true;
                    PoOsc[2].IsVisible = true;
                    PoOsc[1].IsVisible = true;
                    PoOsc[3].IsVisible = true;



                    break;
            }


            return true;
        }
        /// <summary>
        /// Удаление осциллограмм
        /// </summary>
        public async void DeleteAllOscill()
        {
            // The delete runs on a pool thread while IsPause and the global wait state are set.
            // Any exception is discarded, and finally clears both flags whether or not the delete
            // succeeded.
            await Task.Run(() =>
            {
                IsPause = true;
                Global.IsWaitSost = true;
                Global.TextSost = "Удаление осциллограмм...";
                try
                {
                    Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).DeleteAllOscill();
                }
                catch (Exception)
                {
                }
                finally
                {
                    Global.IsWaitSost = false;
                    IsPause = false;
                }
            });


        }

        /// <summary>
        /// Online, it reads the duration from the device and assigns it, and the setter raises the
        /// notice. Offline, it only raises the notice so the computed getter runs again.
        /// </summary>
        public void updateDuration()
        {
            if(!IsOffline)
                DurationOscill = (int)Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetDurationOsc();
            else
                NotifyPropertyChangedNew("DurationOscill");
        }

        /// <summary>
        /// Обновление некоторых параметров таких как:
        /// <para>Длительность осциллограммы,пуск осциллограммы, количество осциллограмм и информация об этих осциллограммах</para> 
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            // Nothing below runs unless the base update succeeds.
            if (!base.UpdateData(cancellationToken))
                return false;
            NotifyPropertyChangedNew("DurationOscill");
            updateDuration();
            bool puskOscillTemp = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetProcessPuskOscill();
            PuskOscill = puskOscillTemp;

            System.Threading.Thread.Sleep(10);

            // Indices 5 to 8 of this array feed the live values below. A null result ends the
            // cycle with false before the rows or the list are touched.
            var TempData = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetAOSSecondary();
            if (TempData == null)
                return false;

            ListUstLn listUstLn = (ListUstLn)Settings[IrisO2IdUst.s_N_LN].Value;

            // Мгновенные значения и точки... заполнение переменных из массивов

            for (int i = 0; i < PoOsc.Count(); i ++)
            {
                // U_A and P_A read element 7 when N_LN is 0 and element 8 otherwise. I_A and Q_A
                // read element 5 in LUL_I1 mode and element 6 otherwise. In milli mode the value
                // is scaled by 1000, so 0.25 becomes 250.
                switch ((IdPoO2)PoOsc[i].NumBitPo)
                {
                    case IdPoO2.U_A:
                        if ((int)listUstLn == 0)
                            PoOsc[i].CurValueSign = TempData[7] * (IsMili ? 1000 : 1);
                        else
                            PoOsc[i].CurValueSign = (float)(TempData[8] * (IsMili ? 1000 : 1));
                        break;
                    case IdPoO2.I_A:
                        if (listUstLn == ListUstLn.LUL_I1)
                            PoOsc[i].CurValueSign = (float)(TempData[5] * (IsMili ? 1000 : 1));
                        else
                            PoOsc[i].CurValueSign = (float)(TempData[6] * (IsMili ? 1000 : 1));
                        break;
                    case IdPoO2.P_A:
                        if ((int)listUstLn == 0)
                            PoOsc[i].CurValueSign = (float)(TempData[7] * (IsMili ? 1000 : 1));
                        else
                            PoOsc[i].CurValueSign = (float)(TempData[8] * (IsMili ? 1000 : 1));
                        break;
                    case IdPoO2.Q_A:
                        if (listUstLn == ListUstLn.LUL_I1)
                            PoOsc[i].CurValueSign = (float)(TempData[5] * (IsMili ? 1000 : 1));
                        else
                            PoOsc[i].CurValueSign = (float)(TempData[6] * (IsMili ? 1000 : 1));
                        break;
                }
            }
            // Output states are matched to rows by position, so the returned array needs at least
            // one entry per row.
            var POOsc = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetPOOsc();
            if (POOsc == null)
                return false;

            for (int i = 0; i < PoOsc.Count; i++)
            {
                PoOsc[i].Po = POOsc[i];
            }
            var countOscilTemp = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).ReadCountOscill();
            if (!countOscilTemp.HasValue)
                return false;
            // When the device reports none and none were shown before, the list request is
            // skipped.
            if (countOscilTemp == 0 && CountOscil == 0)
                return true;
            CountOscil = countOscilTemp.Value;

            List<Modbus.MemoryMap.MemoryMapDevice.OscillInfomations> oscillInfoTemp = Global.modbusClient.GetMemMap(unchecked((DeviceId)(-1))).GetOscillsList(CountOscil, (ushort)0, Global.IsNewVer105);

            if (oscillInfoTemp is null)
                return false;


            // While any item is downloading, the existing objects are kept, because the swap below
            // would replace them with new ones that lack the download state.
            for (int i = 0; i < OscillsInfo.Count; i++)
            {
                if (OscillsInfo[i].IsStartDonwloadOsc)
                    return true;
            }

            ObservableCollection<M5_Oscill> tempOscill = new ObservableCollection<M5_Oscill>();
            uint indexOscill = 0;
            // The device list is walked from its end, so its last entry gets index 1. With three
            // entries, entry 2 gets 1 and entry 0 gets 3. Each item is named after its oscNum.
            for (int i = oscillInfoTemp.Count - 1; i >= 0; i--)
            {
                indexOscill++;
                var oscillTemp = new M5_Oscill(indexOscill, oscillInfoTemp[i].oscNum, "Осциллограмма " + (oscillInfoTemp[i].oscNum).ToString(), (float)oscillInfoTemp[i].durationOsc, oscillInfoTemp[i].dateTimeFile,
                    oscillInfoTemp[i].reasonStr,oscillInfoTemp[i].reasonStrShort,"","");
                tempOscill.Add(oscillTemp);
            }
            // Invoke blocks until the UI thread has registered the new collection, so the swap
            // below never exposes an unregistered collection.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                BindingOperations.EnableCollectionSynchronization(tempOscill, _collectionOfObjectsSync);
            }));
            lock (_collectionOfObjectsSync)
            {
                // The whole collection is swapped out instead of changed in place; the new
                // instance is registered for cross-thread synchronization before the swap.
                OscillsInfo = tempOscill;
            }
            return true;
        }       

        /// <summary>
        /// Settings are refreshed first, offline or online, with a token that is never cancelled.
        /// Then only the rows that the current N_LN mode shows are checked. The method returns true
        /// on the first row that needs its limit edited, and false otherwise, including for an
        /// unlisted mode.
        /// </summary>
        public bool CheckNeedEditUstPo()
        {
            bool needConfUst = false;
            CancellationToken cancellationToken = new CancellationToken();
            if (IsOffline)
            {
                UpdateSettingsOffline(cancellationToken);
            } else
            {
                UpdateSettings(cancellationToken);
            }
            switch ((ListUstLn)Settings[IrisO2IdUst.s_N_LN].Value)
            {
                case ListUstLn.LUL_U1:
                case ListUstLn.LUL_U2:

                    if (checkPoNeedEditUst((int)IdPoO2.P_A))
                    {
                        return true;
                    }
                    if (checkPoNeedEditUst((int)IdPoO2.U_A))
                    {
                        return true;
                    }
                    break;
                case ListUstLn.LUL_I1:
                case ListUstLn.LUL_I2:
                    if (checkPoNeedEditUst((int)IdPoO2.Q_A)) 
                    {
                        return true;
                    }
                    if (checkPoNeedEditUst((int)IdPoO2.I_A))
                    {
                        return true;
                    }
                    break;
                case ListUstLn.LUL_COMB_U2:
                case ListUstLn.LUL_COMB_I2:

                    if (checkPoNeedEditUst((int)IdPoO2.P_A))
                    {
                        return true;
                    }
                    if (checkPoNeedEditUst((int)IdPoO2.U_A))
                    {
                        return true;
                    }
                    if (checkPoNeedEditUst((int)IdPoO2.Q_A))
                    {
                        return true;
                    }
                    if (checkPoNeedEditUst((int)IdPoO2.I_A))
                    {
                        return true;
                    }
      
                    break;
            }
            return needConfUst;
        }



        #region  checkNeedEditUstPo
        /// <summary>
        /// idPo is used as a row index, which matches the IdPoO2 value only while rows keep their
        /// build order. It is true when bit NumBitPo of the shared flags setting is set and the
        /// row's limit Value is negative; for example, flags 0b0101, bit 2 and Value -5 give true.
        /// </summary>
        private bool checkPoNeedEditUst(int idPo)
        {
            return (((PoOsc[idPo].pPoFlagsDo.Value >> PoOsc[idPo].NumBitPo) & 0x01) != 0) && (PoOsc[idPo].GranSignPo.Value) < 0;
        }


        #endregion

    }
}
