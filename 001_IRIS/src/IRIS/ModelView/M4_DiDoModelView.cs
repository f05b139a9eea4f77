/*
 * Gives a view for configuring and monitoring one discrete input, one discrete output and a set of
 * pickup signs (M4_PoSign) on a Modbus device. The constructor builds the fixed output and input
 * settings from the IvaUst table of ranges. ReinitSettings rebuilds the two sign lists: PoDo for
 * signs compared against secondary values, and PoDoPrimary for power signs compared against
 * primary values divided by 1000. Every sign shares one PoFlagsDo setting object. After SetParent
 * and ReinitSettings, UpdateSettings copies stored thresholds into the signs' extra settings, and
 * UpdateData polls DI/DO, pickup bits and analog arrays.
 */
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace IRIS.ModelView
{
    /// <summary>
    /// Derives from Model.Notifier so bound views get change events. The two monitor flags, DoUpr
    /// and the two list properties raise NotifyPropertyChangedNew; the remaining properties raise
    /// NotifyPropertyChanged. No setter compares old and new values, so assigning the same value
    /// still raises an event.
    /// </summary>
    public class M4_DiDoModelView : Model.Notifier
    {
        /// <summary>
        /// Backing fields for DOMon and DIMon. UpdateData overwrites them on each successful poll,
        /// using element 0 of the DO and DI arrays.
        /// </summary>
        private bool do_;
        private bool di_;
        /// <summary>
        /// Backing field for DoUpr. The constructor fills it from setting id 155, separately from
        /// the block of ids 60 to 66.
        /// </summary>
        private Model.ModelSetting DoUpr_;
        private Model.ModelSetting DiLogic_;
        private Model.ModelSetting DoLog_;
        private Model.ModelSetting DoTtype_;
        private Model.ModelSetting DoRType_;
        private Model.ModelSetting DoInv_;
        private Model.ModelSetting DoInv2_;
        private Model.ModelSetting DoTTime_;
        private Model.ModelSetting DoRTime_;
        private Model.M4_PoSign Imax_;
        private Model.M4_PoSign Imin_;
        private Model.M4_PoSign _3I0_;
        private Model.M4_PoSign Umax_;
        private Model.M4_PoSign Umin_;
        private Model.M4_PoSign _3U0_;
        /// <summary>
        /// One ModelSetting object handed to every sign built in ReinitSettings through pPoFlagsDo.
        /// Signs keep a reference to the object they received, so replacing it through the
        /// PoFlagsDo setter does not reach signs that already exist.
        /// </summary>
        private Model.ModelSetting PoFlagsDo_;
        /// <summary>
        /// Set only through SetParent. ReinitSettings reads parent.IsHaveUpdate when
        /// Global.IsNewVer105 is true. checkedPass calls parent.startAuthorization().
        /// </summary>
        private BaseIrisModelView parent;

        /// <summary>
        /// Signs whose current values UpdateData fills from the secondary array. ReinitSettings
        /// clears and refills the list, but the collection object itself is replaced only through
        /// the PoDo setter.
        /// </summary>
        private Utilites.SortableObservableCollection<Model.M4_PoSign> PoDo_ = new Utilites.SortableObservableCollection<Model.M4_PoSign>();
        /// <summary>
        /// Power signs whose current values UpdateData takes from the primary array divided by
        /// 1000. ReinitSettings fills this list only when Global.IsNewVer105 is true, so otherwise
        /// it stays empty.
        /// </summary>
        private Utilites.SortableObservableCollection<Model.M4_PoSign> PoDoPrimary_ = new Utilites.SortableObservableCollection<Model.M4_PoSign>();

        /// <summary>
        /// Builds nine settings: DiLogic from id 70, DoLog through PoFlagsDo from ids 60 to 66, and
        /// DoUpr from id 155. Each gets its min, max, step and divider from IvaUst.GetSetting. The
        /// last three constructor arguments are always false, an empty label and 0.
        /// </summary>
        public M4_DiDoModelView()
        {

            // One id variable and one settings variable are reused for every lookup. Each
            // GetSetting call must come after the id is set, or the previous id's ranges would be
            // copied.
            int id_val = 70;

            MemoryMapDevice.SettingsNew temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            DiLogic_ = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0);
            id_val = 60;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            DoLog_ = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0);
            id_val = 61;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            DoTtype_ = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0);
            id_val = 62;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            DoRType_ = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0);
            id_val = 63;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            DoInv_ = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0);
            id_val = 64;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            DoTTime_ = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0);
            id_val = 65;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            DoRTime_ = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0);
            id_val = 66;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            PoFlagsDo_ = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0);

            // Id 155 lies outside the 60 to 70 block read above. DoUpr is the only constructor
            // setting exposed through NotifyPropertyChangedNew.
            id_val = 155;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            DoUpr_ = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0);
        }

        /// <summary>
        /// Rebuilds both sign lists from scratch. Each call drops the previous sign objects, so any
        /// values written into them by UpdateSettings or UpdateData are lost until those methods
        /// run again. When Global.IsNewVer105 is true, SetParent must have been called first,
        /// because several signs read parent.IsHaveUpdate and a null parent throws here.
        /// </summary>
        public void ReinitSettings()
        {
        
            // PoDo sorts on NumSIgnForView in ascending order. Several elements share the value
            // 9, so their relative order comes from the sorter alone, not from the order in which
            // they are added.
            PoDo.SortingSelector = dr => dr.NumSIgnForView;
            PoDo.Ascending = true;
            // The lists are cleared only when they hold items, so a first call on empty lists
            // skips Clear.
            if (PoDo != null && PoDo.Count > 0)
            {
                PoDo.Clear();
            }
            if (PoDoPrimary != null && PoDoPrimary.Count > 0)
            {
                PoDoPrimary.Clear();
            }

            // The first six signs are added whatever the version flag is. NumBitPo runs 0 to 5
            // here. UpdateData uses NumBitPo both as the index into the pickup bit array and as
            // the IdPo value that picks its current-value source.
            int id_val = 71;
            MemoryMapDevice.SettingsNew temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            // Each sign's GranSignPo is a fresh ModelSetting built from its id's ranges.
            // SignBigLittle and Dimenshion are display text only; no code here compares against
            // them.
            PoDo.Add(new Model.M4_PoSign()
            {
                GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                Name = "Imax = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 0,
                Tip = "Срабатывает при превышении действующим значением любого из подключенных фазных токов величины уставки.",
                pPoFlagsDo = this.PoFlagsDo,
                NumSIgnForView = 1
            });

            // Setting ids and bit numbers do not run in step: this sign reads setting id 73 but
            // takes bit 1, while the next one reads id 72 for bit 2.
            id_val = 73;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            PoDo.Add(new Model.M4_PoSign()
            {
                GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                Name = "Imin = ",
                SignBigLittle = "≤",
                Dimenshion = "А",
                NumBitPo = 1,
                Tip = "Срабатывает при снижении действующего значения всех подключенных фазных токов ниже величины уставки.",
                pPoFlagsDo = this.PoFlagsDo,
                NumSIgnForView = 2
            });

            id_val = 72;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            PoDo.Add(new Model.M4_PoSign()
            {
                GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                Name = "3I0max = ",
                SignBigLittle = "≥",
                Dimenshion = "А",
                NumBitPo = 2,
                Tip = "Срабатывает при превышении действующим значением тока нулевой последовательности величины уставки.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                pPoFlagsDo = this.PoFlagsDo,
                NumSIgnForView = 3
            });

            // Display order 6 follows 3 with no item numbered 5 in this list, so order numbers
            // need not be contiguous. Only their relative order matters for sorting.
            id_val = 76;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            PoDo.Add(new Model.M4_PoSign()
            {
                GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                Name = "Umax = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 3,
                Tip = "Срабатывает при превышении действующим значением любого подключенного линейного или фазного напряжения величины уставки.",
                pPoFlagsDo = this.PoFlagsDo,
                NumSIgnForView = 6
            });

            id_val = 77;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            PoDo.Add(new Model.M4_PoSign()
            {
                GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                Name = "Umin = ",
                SignBigLittle = "≤",
                Dimenshion = "В",
                NumBitPo = 4,
                Tip = "Срабатывает при снижении действующего значения всех подключенных линейных или фазных напряжений ниже величины уставки.",
                pPoFlagsDo = this.PoFlagsDo,
                NumSIgnForView = 7
            });

            id_val = 81;
            temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
            PoDo.Add(new Model.M4_PoSign()
            {
                GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                Name = "3U0max = ",
                SignBigLittle = "≥",
                Dimenshion = "В",
                NumBitPo = 5,
                Tip = "Срабатывает при превышении действующим значением напряжения нулевой последовательности величины уставки.",
                pPoFlagsDo = this.PoFlagsDo,
                NumSIgnForView = 8
            });

            // Only under this flag do I2max and U2max join PoDo and the six power signs fill
            // PoDoPrimary. Without the flag PoDo holds six signs and PoDoPrimary stays empty.
            if (Global.IsNewVer105)
            {
                id_val = 135;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                // NumSIgnForView 4 places I2max between 3I0max at 3 and Umax at 6, even though it
                // is added after them.
                PoDo.Add(new Model.M4_PoSign()
                {
                    GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                    Name = "I2max = ",
                    SignBigLittle = "≥",
                    Dimenshion = "А",
                    NumBitPo = 6,
                    Tip = "Срабатывает при превышении действующим значением тока обратной последовательности величины уставки.",
                    pPoFlagsDo = this.PoFlagsDo,
                    NumSIgnForView = 4
                });

                id_val = 137;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                // U2max takes display order 9, which it shares with the signs added in the second
                // flagged block below.
                PoDo.Add(new Model.M4_PoSign()
                {
                    GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                    Name = "U2max = ",
                    SignBigLittle = "≥",
                    Dimenshion = "В",
                    NumBitPo = 7,
                    Tip = "Срабатывает при превышении действующим значением напряжения обратной последовательности величины уставки.",
                    pPoFlagsDo = this.PoFlagsDo,
                    NumSIgnForView = 9
                });

                // From here signs go to PoDoPrimary. Bits 9 to 14 map onto the Pmax to Smin IdPo
                // cases, whose primary values UpdateData divides by 1000.
                id_val = 138;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                PoDoPrimary.Add(new Model.M4_PoSign()
                {
                    GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                    Name = "Pmax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "кВт",
                    NumBitPo = 9,
                    Tip = "Срабатывает при превышении значением трехфазной активной мощности величины уставки.",
                    pPoFlagsDo = this.PoFlagsDo,
                    NumSIgnForView = 10
                });

                id_val = 139;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                PoDoPrimary.Add(new Model.M4_PoSign()
                {
                    GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                    Name = "Pmin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "кВт",
                    NumBitPo = 10,
                    Tip = "Срабатывает при снижении значения трехфазной активной мощности ниже величины уставки.",
                    pPoFlagsDo = this.PoFlagsDo,
                    NumSIgnForView = 11
                });

                id_val = 140;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                PoDoPrimary.Add(new Model.M4_PoSign()
                {
                    GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                    Name = "Qmax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "квар",
                    NumBitPo = 11,
                    Tip = "Срабатывает при превышении значением трехфазной реактивной мощности величины уставки.",
                    pPoFlagsDo = this.PoFlagsDo,
                    NumSIgnForView = 12
                });

                id_val = 141;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                PoDoPrimary.Add(new Model.M4_PoSign()
                {
                    GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                    Name = "Qmin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "квар",
                    NumBitPo = 12,
                    Tip = "Срабатывает при снижении значения трехфазной реактивной мощности ниже величины уставки.",
                    pPoFlagsDo = this.PoFlagsDo,
                    NumSIgnForView = 13
                });

                id_val = 142;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                PoDoPrimary.Add(new Model.M4_PoSign()
                {
                    GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                    Name = "Smax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "кВА",
                    NumBitPo = 13,
                    Tip = "Срабатывает при превышении значением трехфазной полной мощности величины уставки.",
                    pPoFlagsDo = this.PoFlagsDo,
                    NumSIgnForView = 14
                });

                id_val = 143;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                PoDoPrimary.Add(new Model.M4_PoSign()
                {
                    GranSignPo = new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "", 0),
                    Name = "Smin = ",
                    SignBigLittle = "≤",
                    Dimenshion = "кВА",
                    NumBitPo = 14,
                    Tip = "Срабатывает при снижении значения трехфазной полной мощности ниже величины уставки.",
                    pPoFlagsDo = this.PoFlagsDo,
                    NumSIgnForView = 15
                });
            }
            // A second block under the same flag. It adds signs that carry two settings each in
            // DopSettings instead of a single GranSignPo, and are marked IsListUst. UpdateSettings
            // refreshes exactly these DopSettings values by Id.
            if (Global.IsNewVer105)
            {
                // The COSmin sign pairs a pickup setting, id 163, with a return setting, id 164,
                // labelled "Срабатывание" and "Возврат". The second settings variable is declared
                // here and its id variable is reused by the later signs.
                id_val = 163;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                int id_val1 = 164;
                MemoryMapDevice.SettingsNew temp_settings1 = MemoryMapDevice.IvaUst.GetSetting(id_val1);
                // UpdateData shows the absolute value of secondary element 42 for this sign
                // through the Pocos_for_cosmin case; the other flags here only change how it is
                // displayed. IsVisiblePo reads parent, so this line is where a missing SetParent
                // call fails.
                PoDo.Add(new Model.M4_PoSign()
                {
                    DopSettings = new ObservableCollection<Model.ModelSetting>() {
                    new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "Срабатывание", 0),
                    new Model.ModelSetting(id_val1, temp_settings1.Min, temp_settings1.Max, temp_settings1.Step, temp_settings1.Divider, false, "Возврат", 0),},
                    Name = "|COSmin| =",
                    Dimenshion = "",
                    NumBitPo = 15,
                    Tip = "Срабатывает при снижении модуля коэффициента мощности ниже величины уставки.\r\nРаботает с регулируемой уставкой на возврат.\r\nВАЖНО! Уставка срабатывания должна быть меньше величины уставки возврата.",
                    pPoFlagsDo = this.PoFlagsDo,
                    IsVisibleCurValue = true,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleUstBolsheRavno = false,
                    IsCosValue = true,
                    IsBlockedVisible = true,
                    IsVisiblePo = parent.IsHaveUpdate
                });

                // dImax takes bit 8, although it is added after bit 15. Its two settings, ids 145
                // and 159, each get Dimenshion "%" through an object initializer after their
                // constructor runs.
                id_val = 145;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                id_val1 = 159;
                // temp_settings2 is declared here and reused for the second setting of each of the
                // next three signs.
                MemoryMapDevice.SettingsNew temp_settings2 = MemoryMapDevice.IvaUst.GetSetting(id_val1);
                // IsVisibleSostPo and IsNotBlockForEdit are false, unlike COSmin.
                // IsVisibleCurValue is false, and no UpdateData case sets a current value for bit
                // 8, so only its Po flag changes on polling.
                PoDo.Add(new Model.M4_PoSign()
                {
                    DopSettings = new ObservableCollection<Model.ModelSetting>() {
                    new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "Срабатывание", 0)
                    {
                        Dimenshion = "%"
                    },
                    new Model.ModelSetting(id_val1, temp_settings2.Min, temp_settings2.Max, temp_settings2.Step, temp_settings2.Divider, false, "Зона\nнечувствительности", 0)
                    {
                        Dimenshion = "%"
                    },},
                    Name = "dImax = ",
                    SignBigLittle = "≥",
                    Dimenshion = "%",
                    NumBitPo = 8,
                    Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) фазных токов величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                    pPoFlagsDo = this.PoFlagsDo,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false,
                    IsNotBlockForEdit = false,
                    IsVisiblePo = parent.IsHaveUpdate
                });

                // dI2max pairs ids 157 and 161 on bit 16. It has no SignBigLittle, unlike dImax,
                // so it keeps the M4_PoSign default.
                id_val = 157;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                id_val1 = 161;
                temp_settings2 = MemoryMapDevice.IvaUst.GetSetting(id_val1);
                PoDo.Add(new Model.M4_PoSign()
                {
                    DopSettings = new ObservableCollection<Model.ModelSetting>() {
                    new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "Срабатывание", 0)
                    {
                        Dimenshion = "%"
                    },
                    new Model.ModelSetting(id_val1, temp_settings2.Min, temp_settings2.Max, temp_settings2.Step, temp_settings2.Divider, false, "Зона\nнечувствительности", 0)
                    {
                        Dimenshion = "%"
                    },},
                    Name = "dI2max = ",
                    Dimenshion = "%",
                    NumBitPo = 16,
                    Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока обратной последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.",
                    pPoFlagsDo = this.PoFlagsDo,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false,
                    IsNotBlockForEdit = false,
                    IsVisiblePo = parent.IsHaveUpdate
                });

                // d3I0max pairs ids 158 and 162 on bit 17, again with no SignBigLittle assigned.
                id_val = 158;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                id_val1 = 162;
                temp_settings2 = MemoryMapDevice.IvaUst.GetSetting(id_val1);
                PoDo.Add(new Model.M4_PoSign()
                {
                    DopSettings = new ObservableCollection<Model.ModelSetting>() {
                    new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "Срабатывание", 0)
                    {
                        Dimenshion = "%"
                    },
                    new Model.ModelSetting(id_val1, temp_settings2.Min, temp_settings2.Max, temp_settings2.Step, temp_settings2.Divider, false, "Зона\nнечувствительности", 0)
                    {
                        Dimenshion = "%"
                    },},
                    Name = "d3I0max =",
                    Dimenshion = "%",
                    NumBitPo = 17,
                    Tip = "Срабатывает при превышении действующим значением аварийной составляющей (за два периода) тока нулевой последовательности величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального тока прибора), пусковой орган не срабатывает.\r\nВАЖНО! Работает только при схеме подключения токовых цепей \"Ia/Ib/Ic\".",
                    pPoFlagsDo = this.PoFlagsDo,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false,
                    IsNotBlockForEdit = false,
                    IsVisiblePo = parent.IsHaveUpdate
                });

                // dUmax pairs ids 156 and 160 on bit 18. Bits 15 to 18 fall between and beyond the
                // power bits used by PoDoPrimary, so PoDo and PoDoPrimary together use bits 0 to
                // 18 once each.
                id_val = 156;
                temp_settings = MemoryMapDevice.IvaUst.GetSetting(id_val);
                id_val1 = 160;
                temp_settings2 = MemoryMapDevice.IvaUst.GetSetting(id_val1);
                PoDo.Add(new Model.M4_PoSign()
                {
                    DopSettings = new ObservableCollection<Model.ModelSetting>() {
                    new Model.ModelSetting(id_val, temp_settings.Min, temp_settings.Max, temp_settings.Step, temp_settings.Divider, false, "Срабатывание", 0)
                    {
                        Dimenshion = "%"
                    },
                    new Model.ModelSetting(id_val1, temp_settings2.Min, temp_settings2.Max, temp_settings2.Step, temp_settings2.Divider, false, "Зона\nнечувствительности", 0)
                    {
                        Dimenshion = "%"
                    },},
                    Name = "dUmax = ",
                    Dimenshion = "%",
                    NumBitPo = 18,
                    Tip = "Срабатывает при превышении действующим значением максимальной аварийной составляющей (за два периода) напряжений величины уставки.\r\nПри превышении величины уставки срабатывания в зоне нечувствительности (процент от номинального напряжения прибора), пусковой орган не срабатывает.",
                    pPoFlagsDo = this.PoFlagsDo,
                    IsVisibleCurValue = false,
                    NumSIgnForView = 9,
                    IsListUst = true,
                    IsVisibleSostPo = false,
                    IsNotBlockForEdit = false,
                    IsVisiblePo = parent.IsHaveUpdate
                });


            }
        }

        /// <summary>
        /// Output monitor state taken from DO element 0 on each successful UpdateData. The setter
        /// always notifies, even for an unchanged value.
        /// </summary>
        public bool DOMon
        {
            get
            {
                return this.do_;
            }
            set
            {
                this.do_ = value;
                base.NotifyPropertyChangedNew("DOMon");
            }
        }

        /// <summary>
        /// Input monitor state taken from DI element 0 on each successful UpdateData.
        /// </summary>
        public bool DIMon
        {
            get
            {
                return this.di_;
            }
            set
            {
                this.di_ = value;
                base.NotifyPropertyChangedNew("DIMon");
            }
        }

        public Model.ModelSetting DoUpr
        {
            get
            {
                return this.DoUpr_;
            }
            set
            {
                this.DoUpr_ = value;
                base.NotifyPropertyChangedNew("DoUpr");
            }
        }

        public Model.ModelSetting DiLogic
        {
            get
            {
                return this.DiLogic_;
            }
            set
            {
                this.DiLogic_ = value;
                base.NotifyPropertyChanged("DiLogic");
            }
        }

        public Model.ModelSetting DoLog
        {
            get
            {
                return this.DoLog_;
            }
            set
            {
                this.DoLog_ = value;
                base.NotifyPropertyChanged("DoLog");
            }
        }

        public Model.ModelSetting DoTtype
        {
            get
            {
                return this.DoTtype_;
            }
            set
            {
                this.DoTtype_ = value;
                base.NotifyPropertyChanged("DoTtype");
            }
        }

        public Model.ModelSetting DoRType
        {
            get
            {
                return this.DoRType_;
            }
            set
            {
                this.DoRType_ = value;
                base.NotifyPropertyChanged("DoRType");
            }
        }

        public Model.ModelSetting DoInv
        {
            get
            {
                return this.DoInv_;
            }
            set
            {
                this.DoInv_ = value;
                base.NotifyPropertyChanged("DoInv");
            }
        }

        public Model.ModelSetting DoInv2
        {
            get
            {
                return this.DoInv2_;
            }
            set
            {
                this.DoInv2_ = value;
                base.NotifyPropertyChanged("DoInv2");
            }
        }

        public Model.ModelSetting DoTTime
        {
            get
            {
                return this.DoTTime_;
            }
            set
            {
                this.DoTTime_ = value;
                base.NotifyPropertyChanged("DoTTime");
            }
        }

        public Model.ModelSetting DoRTime
        {
            get
            {
                return this.DoRTime_;
            }
            set
            {
                this.DoRTime_ = value;
                base.NotifyPropertyChanged("DoRTime");
            }
        }

        private void UpdatePoDo()
        {
        }
        /// <summary>
        /// Replacing the collection raises a PoDo change, but the new collection does not inherit
        /// the sorting selector that ReinitSettings sets on the old one.
        /// </summary>
        public Utilites.SortableObservableCollection<Model.M4_PoSign> PoDo
        {
            get
            {
                return this.PoDo_;
            }
            set
            {
                this.PoDo_ = value;
                base.NotifyPropertyChangedNew("PoDo");
            }
        }

        public Utilites.SortableObservableCollection<Model.M4_PoSign> PoDoPrimary
        {
            get
            {
                return this.PoDoPrimary_;
            }
            set
            {
                this.PoDoPrimary_ = value;
                base.NotifyPropertyChangedNew("PoDoPrimary");
            }
        }

        public Model.M4_PoSign Imax
        {
            get
            {
                return this.Imax_;
            }
            set
            {
                this.Imax_ = value;
                base.NotifyPropertyChanged("Imax");
            }
        }

        public Model.M4_PoSign Imin
        {
            get
            {
                return this.Imin_;
            }
            set
            {
                this.Imin_ = value;
                base.NotifyPropertyChanged("Imin");
            }
        }

        public Model.M4_PoSign _3I0
        {
            get
            {
                return this._3I0_;
            }
            set
            {
                this._3I0_ = value;
                base.NotifyPropertyChanged("_3I0");
            }
        }

        public Model.M4_PoSign Umax
        {
            get
            {
                return this.Umax_;
            }
            set
            {
                this.Umax_ = value;
                base.NotifyPropertyChanged("Umax");
            }
        }

        public Model.M4_PoSign Umin
        {
            get
            {
                return this.Umin_;
            }
            set
            {
                this.Umin_ = value;
                base.NotifyPropertyChanged("Umin");
            }
        }

        public Model.M4_PoSign _3U0
        {
            get
            {
                return this._3U0_;
            }
            set
            {
                this._3U0_ = value;
                base.NotifyPropertyChanged("_3U0");
            }
        }

        /// <summary>
        /// The setter also raises a change for PoDo, so views bound to the sign list refresh when
        /// the shared flags setting is swapped. The signs themselves still hold the previous
        /// object.
        /// </summary>
        public Model.ModelSetting PoFlagsDo
        {
            get
            {
                return this.PoFlagsDo_;
            }
            set
            {
                this.PoFlagsDo_ = value;
                base.NotifyPropertyChanged("PoFlagsDo");
                base.NotifyPropertyChanged("PoDo");
            }
        }

        /// <summary>
        /// Reads the stored values for every id in s_pSETTINGS_NewPoRev1064_1 in one request and
        /// pairs them by position into a dictionary. It then copies them into the DopSettings of
        /// matching PoDo signs. It assumes the returned array is no longer than the id list,
        /// because element i is paired with id i. Duplicate ids make Dictionary.Add throw.
        /// </summary>
        public bool UpdateSettings()
        {
            int[] tempArray = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsCons(MemoryMapDevice.IvaUst.s_pSETTINGS_NewPoRev1064_1);
            Dictionary<MemoryMapDevice.IvaIdUst, int> dictSettings = new Dictionary<MemoryMapDevice.IvaIdUst, int>();
                
            for (int i = 0; i < tempArray.Length; i++)
            {
                dictSettings.Add(MemoryMapDevice.IvaUst.s_pSETTINGS_NewPoRev1064_1[i], tempArray[i]);
            }

            // Only signs whose NumBitPo, read as IdPo, equals Poddv_blokir_po_du or falls between
            // I1max_povt_znach_tok_obr_posl and I0max_avar inclusive are touched. Other signs keep
            // their DopSettings untouched.
            for (int i = 0; i < PoDo.Count(); i++)
            {
                MemoryMapDevice.IdPo temp_id_po = (MemoryMapDevice.IdPo)PoDo[i].NumBitPo;
                if (temp_id_po == MemoryMapDevice.IdPo.Poddv_blokir_po_du || (temp_id_po >= MemoryMapDevice.IdPo.I1max_povt_znach_tok_obr_posl && temp_id_po <= MemoryMapDevice.IdPo.I0max_avar))
                {
                    for (int j = 0; j < PoDo[i].DopSettings.Count(); j++)
                    {
                        // Each extra setting's Id is cast to IvaIdUst and looked up. An Id missing
                        // from the requested id list throws KeyNotFoundException and stops the
                        // update part-way.
                        int curValue = dictSettings[(MemoryMapDevice.IvaIdUst)PoDo[i].DopSettings[j].Id];
                        PoDo[i].DopSettings[j].Value = curValue;
                    }
                }
            }


            // Always returns true when it finishes; a failure surfaces as an exception rather than
            // as false.
            return true;
        }

        /// <summary>
        /// Polls the device once and writes live state into the sign lists. It returns false as
        /// soon as any array read comes back null. DI and DO are assigned before the PO, secondary
        /// and primary reads, so a false return can still leave DIMon and DOMon updated.
        /// </summary>
        public bool UpdateData()
        {
            bool[] tempDI = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDI();
            bool[] tempDO = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDO();
            // Both arrays must be non-null before either monitor is updated; if only one arrived,
            // neither flag changes.
            if (tempDI != null && tempDO != null)
            {
                DIMon = tempDI[0];
                DOMon = tempDO[0];
            }
            else
            {
                return false;
            }
            bool[] tempPo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetPO();
            if (tempPo == null)
            {
                return false;
            }
            // A 10 ms pause separates each of these device reads from the previous one.
            System.Threading.Thread.Sleep(10);
            // Setting 13 greater than zero picks the three-element voltage formula below; zero or
            // less picks the two-element one.
            bool _can3U0 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUst(13) > 0;
            System.Threading.Thread.Sleep(10);
            // Setting 14 greater than zero picks the three-element current formula and makes the
            // zero-sequence current sign visible.
            bool _can3I0 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUst(14) > 0;
            System.Threading.Thread.Sleep(10);
            float[] sec = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSSecondary();
            if (sec == null)
            {
                return false;
            }
            float[] pri = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSPrimary();
            if (pri == null)
            {
                return false;
            }
            // Signs whose IdPo matches no case keep their previous CurValueSign and only refresh
            // Po. With the lists built by ReinitSettings, this applies to the dImax, dI2max,
            // d3I0max and dUmax signs.
            for (int i = 0; i < PoDo.Count(); i++)
            {
                switch ((MemoryMapDevice.IdPo)PoDo[i].NumBitPo)
                {
                    case MemoryMapDevice.IdPo.ІА_1:
                        // Imax and Imin share one value. For example, with elements 17, 18 and 20
                        // equal to 1.2, 1.5 and 0.9, the result is 1.5 when setting 14 is
                        // positive, and the maximum of 17 and 20, which is 1.2, otherwise.
                        PoDo[i].CurValueSign = _can3I0 ? Math.Max(Math.Max(sec[17], sec[18]), sec[20]) : Math.Max(sec[17], sec[20]);
                        break;
                    case MemoryMapDevice.IdPo.ІB_2:
                        PoDo[i].CurValueSign = _can3I0 ? Math.Max(Math.Max(sec[17], sec[18]), sec[20]) : Math.Max(sec[17], sec[20]);
                        break;
                    // The sign's value is always written from element 28. Its visibility follows
                    // setting 14, so it is hidden whenever that setting is zero or less.
                    case MemoryMapDevice.IdPo.І0_3I0:
                        PoDo[i].CurValueSign = sec[28];
                        if(!_can3I0)
                        {
                           PoDo[i].IsVisible = false;
                        }
                        else
                        {
                            PoDo[i].IsVisible = true;
                        }
                        break;
                    case MemoryMapDevice.IdPo.U1_3:
                        // Umax and Umin take the largest of elements 21 to 23 when setting 13 is
                        // positive, otherwise the larger of elements 24 and 25. For example, 24 =
                        // 100 and 25 = 102 gives 102.
                        PoDo[i].CurValueSign = _can3U0 ? Math.Max(Math.Max(sec[21], sec[22]), sec[23]) : Math.Max(sec[24], sec[25]);
                        break;
                    case MemoryMapDevice.IdPo.Ul2_4:
                        PoDo[i].CurValueSign = _can3U0 ? Math.Max(Math.Max(sec[21], sec[22]), sec[23]) : Math.Max(sec[24], sec[25]);
                        break;
                    case MemoryMapDevice.IdPo.U0_3U0:
                        PoDo[i].CurValueSign = sec[27];
                        break;
                    case MemoryMapDevice.IdPo.I2_4I2:
                        PoDo[i].CurValueSign = sec[56];
                        break;
                    case MemoryMapDevice.IdPo.U2_5U2:
                        PoDo[i].CurValueSign = sec[57];
                        break;

                    // Power cases read the secondary array undivided here. Each minimum and
                    // maximum pair shares one source element: 39, 40 or 41.
                    case MemoryMapDevice.IdPo.Pmax:
                        PoDo[i].CurValueSign = sec[39];
                        break;
                    case MemoryMapDevice.IdPo.Pmin:
                        PoDo[i].CurValueSign = sec[39];
                        break;
                    case MemoryMapDevice.IdPo.Qmax:
                        PoDo[i].CurValueSign = sec[40];
                        break;
                    case MemoryMapDevice.IdPo.Qmin:
                        PoDo[i].CurValueSign = sec[40];
                        break;
                    case MemoryMapDevice.IdPo.Smax:
                        PoDo[i].CurValueSign = sec[41];
                        break;
                    case MemoryMapDevice.IdPo.Smin:
                        PoDo[i].CurValueSign = sec[41];
                        break;
                    case MemoryMapDevice.IdPo.Pocos_for_cosmin:
                        // The absolute value is used, so a reading of -0.85 is shown as 0.85.
                        PoDo[i].CurValueSign = Math.Abs(sec[42]);
                        break;
                }

                // NumBitPo indexes the pickup bit array directly, so every sign's bit number must
                // be below the array's length or this throws IndexOutOfRangeException.
                PoDo[i].Po = tempPo[PoDo[i].NumBitPo];
            }

            // This loop uses the same mapping over PoDoPrimary but reads the primary array. It
            // runs zero times when the version flag left that list empty.
            for (int i = 0; i < PoDoPrimary.Count(); i++)
            {
                switch ((MemoryMapDevice.IdPo)PoDoPrimary[i].NumBitPo)
                {
                    case MemoryMapDevice.IdPo.ІА_1:
                        PoDoPrimary[i].CurValueSign = _can3I0 ? Math.Max(Math.Max(pri[17], pri[18]), pri[20]) : Math.Max(pri[17], pri[20]);
                        break;
                    case MemoryMapDevice.IdPo.ІB_2:
                        PoDoPrimary[i].CurValueSign = _can3I0 ? Math.Max(Math.Max(pri[17], pri[18]), pri[20]) : Math.Max(pri[17], pri[20]);
                        break;
                    case MemoryMapDevice.IdPo.І0_3I0:
                        PoDoPrimary[i].CurValueSign = pri[28];
                        if (!_can3I0)
                        {
                            PoDoPrimary[i].IsVisible = false;
                        }
                        else
                        {
                            PoDoPrimary[i].IsVisible = true;
                        }
                        break;
                    case MemoryMapDevice.IdPo.U1_3:
                        PoDoPrimary[i].CurValueSign = _can3U0 ? Math.Max(Math.Max(pri[21], pri[22]), pri[23]) : Math.Max(pri[24], pri[25]);
                        break;
                    case MemoryMapDevice.IdPo.Ul2_4:
                        PoDoPrimary[i].CurValueSign = _can3U0 ? Math.Max(Math.Max(pri[21], pri[22]), pri[23]) : Math.Max(pri[24], pri[25]);
                        break;
                    case MemoryMapDevice.IdPo.U0_3U0:
                        PoDoPrimary[i].CurValueSign = pri[27];
                        break;
                    case MemoryMapDevice.IdPo.I2_4I2:
                        PoDoPrimary[i].CurValueSign = pri[56];
                        break;
                    case MemoryMapDevice.IdPo.U2_5U2:
                        PoDoPrimary[i].CurValueSign = pri[57];
                        break;

                    case MemoryMapDevice.IdPo.Pmax:
                        // Primary power is divided by 1000 before display. For example, a primary
                        // element 39 of 12500 shows as 12.5 for both Pmax and Pmin.
                        PoDoPrimary[i].CurValueSign = pri[39] / 1000;
                        break;
                    case MemoryMapDevice.IdPo.Pmin:
                        PoDoPrimary[i].CurValueSign = pri[39] / 1000;
                        break;
                    case MemoryMapDevice.IdPo.Qmax:
                        PoDoPrimary[i].CurValueSign = pri[40] / 1000;
                        break;
                    case MemoryMapDevice.IdPo.Qmin:
                        PoDoPrimary[i].CurValueSign = pri[40] / 1000;
                        break;
                    case MemoryMapDevice.IdPo.Smax:
                        PoDoPrimary[i].CurValueSign = pri[41] / 1000;
                        break;
                    case MemoryMapDevice.IdPo.Smin:
                        PoDoPrimary[i].CurValueSign = pri[41] / 1000;
                        break;
                    case MemoryMapDevice.IdPo.Pocos_for_cosmin:
                        PoDo[i].CurValueSign = Math.Abs(sec[42]);
                        break;
                }

                // Power signs read their pickup bits, 9 to 14, from the same bit array as PoDo.
                PoDoPrimary[i].Po = tempPo[PoDoPrimary[i].NumBitPo];
            }

            return true;
        }

        /// <summary>
        /// Reads the access level from the memory map. A null or non-positive level triggers
        /// authorization through the parent. It returns false only when startAuthorization returns
        /// false. With no parent set, the null-conditional call yields null, which is not equal to
        /// false, so the method returns true.
        /// </summary>
        bool checkedPass()
        {
            byte? pass = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess();
            if (pass == null || pass <= 0)
            {
                if (parent?.startAuthorization() == false)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Stores the owning view model. It must run before ReinitSettings whenever
        /// Global.IsNewVer105 is true, and before checkedPass if authorization is to be requested.
        /// </summary>
        public void SetParent(BaseIrisModelView irisModel)
        {
            parent = irisModel;
        }
    }
}
