/*
 * Holds the editable settings and live state of one discrete output (index 0 to 3) of an IRIS SOPT
 * device, together with the rows of thresholds, signals, telecontrol and discrete inputs that can
 * drive that output. The constructor picks the output's setting ids from
 * MemoryMapDevice.IrisSoptUst, builds its ModelSetting objects, and adds the telecontrol row and
 * 15 DI rows; ReinitSettings then rebuilds every row list, including the threshold rows from
 * SoptProtectDef.SoptProtectsList. SetAllUstValues and GetAllUstValues copy values between these
 * objects and a flat settings array indexed by setting id, UpdateSettings syncs the "viewed" lists
 * on the UI dispatcher, and UpdateData pushes live measurements, pickup bits and DI states into
 * the rows. Rows keep references to the shared flag settings, so loading one flag word's Value
 * affects every row bound to it, and the RS-485 command word is a static object shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IRIS.Utilites;
using IRIS.Model;
using Modbus.MemoryMap;
using System.Windows;
using IRIS.Helpers;
using Modbus;
using Modbus.ModbusClientNS;

namespace IRIS.ModelView.IrisSopt
{
    /// <summary>
    /// Property changes are raised through the base class helpers NotifyPropertyChanged and
    /// NotifyPropertyChangedNew, which is how every binding here learns of updates.
    /// </summary>
    public class M4_DoModelView_IrisSopt : BaseModelView
    {
        #region private
        #region "Peremennie carghey"
        /// <summary>
        /// Per-output setting built as a Setting_Model rather than a ModelSetting, so the array
        /// copies address it by IdUst; IsDoResetByDi ANDs its MaskValue with the live DI mask.
        /// </summary>
        private Setting_Model DO_reset_;
        /// <summary>
        /// Output index 0 to 3; it chooses every per-output setting id in the constructor and is
        /// also the bit this output uses in the shared RS-485 command word.
        /// </summary>
        private int doIndex;
        private bool do_;
        /// <summary>
        /// Bit i holds the latest state of DI i; UpdateData rebuilds it on each call, and
        /// IsDoResetByDi reads it.
        /// </summary>
        private int diStatesMask_;
        private bool di_;
        private ModelSetting DoLog_;
        private ModelSetting DoTtype_;
        private ModelSetting DoRType_;
        private ModelSetting DoInv_;
        private ModelSetting DoInv2_;
        private ModelSetting DoTTime_;
        private ModelSetting DoRTime_;
        /// <summary>
        /// Backpack type code, passed to BackPackHelper to count the extra DI, DO and AO channels
        /// that drive the visibility properties.
        /// </summary>
        private int typeRukzak_;
        /// <summary>
        /// Set true only in the DO_NUM 0 case, which makes IsVisibleDo true whatever the backpack
        /// type is.
        /// </summary>
        private bool isDO_default_;
        // Пороги Ио
        private M4_PoSign Imax_;
        private M4_PoSign Imin_;
        private M4_PoSign _3I0_;
        private M4_PoSign Umax_;
        private M4_PoSign Umin_;
        private M4_PoSign _3U0_;
        // Переключатели Ио
        private ModelSetting PoFlagsDo_;
        /// <summary>
        /// Signal mapping word for this output; the protection and extra-signal rows in PoDoPrimary
        /// read their bits from it.
        /// </summary>
        private ModelSetting PoSignalFlagsDo_;
        /// <summary>
        /// This output's own PO_TO_RS485_MAPPING word, bound as pPoFlagsDo of the telecontrol row.
        /// </summary>
        private ModelSetting RS485ControlPo_;
        /// <summary>
        /// Static, so the first instance creates it and every later instance's telecontrol row
        /// points at the same object, each reading its own bit through Rs485NumBitPo = doIndex;
        /// assigning it through the property replaces it for all instances.
        /// </summary>
        private static ModelSetting RS485ControlCommandPo_;

        //переключатели ДИ
        private ModelSetting PoFlagsDi_;
        /// <summary>
        /// DI inversion word, read per row in SetAllUstValues to set IsInverted.
        /// </summary>
        private ModelSetting PoFlagsDiInversion_;

        /// <summary>
        /// Used only by checkedPass to ask for authorization; it stays null until SetParent is
        /// called.
        /// </summary>
        private BaseIrisModelView parent;
        // имена выходов из настроек
        private List<Setting_Model> doUserNameUsts_;

        #endregion
        #endregion

        #region public
        #region "конструкторы и вспомагательные функции"

        #region contructor

        /// <summary>
        /// The setter also raises IsDoResetByDi because that getter reads this setting's mask.
        /// </summary>
        public Setting_Model DO_Reset
        {
            get { return this.DO_reset_; }
            set { this.DO_reset_ = value; NotifyPropertyChanged("DO_reset"); NotifyPropertyChanged("IsDoResetByDi"); }
        }

        /// <summary>
        /// Changing this after construction does not rebuild the settings, which were chosen from
        /// the index the constructor received.
        /// </summary>
        public int DoIndex
        {
            get { return doIndex; }
            set { doIndex = value; NotifyPropertyChanged("DoIndex"); }
        }

        /// <summary>
        /// Relays a Value change of any user-name slot as a DoUserName change, so bindings re-read
        /// the composed string; other property names are ignored.
        /// </summary>
        private void Child_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Setting_Model.Value):
                    NotifyPropertyChanged(nameof(DoUserName));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// UpdateSettings copies each entry's po.IsCheckedCheckbox into its isChecked flag, for the
        /// DO, signal and DI row lists respectively.
        /// </summary>
        public List<PoDoCheckedModel> poDoCheckedList = new List<PoDoCheckedModel>();
        public List<PoDoCheckedModel> poDoPrimaryCheckedList = new List<PoDoCheckedModel>();
        public List<PoDoCheckedModel> poDoDiCheckedList = new List<PoDoCheckedModel>();
        /// <summary>
        /// DO_NUM outside 0 to 3 matches no case and leaves the per-output fields null. PoDo stays
        /// empty here, so ReinitSettings must run before the threshold rows exist.
        /// </summary>
        public M4_DoModelView_IrisSopt(int DO_NUM, List<Setting_Model> doUserNameUsts)
        {
            int num = 0;
            MemoryMapDevice.SettingsNew s;
            doIndex = DO_NUM;

            doUserNameUsts_ = doUserNameUsts;
            // Only non-null slots are subscribed; null slots are read as 0 by DoUserName and
            // skipped by its setter.
            for (int i = 0; i < doUserNameUsts_.Count; i++)
                if (doUserNameUsts_[i] != null) doUserNameUsts_[i].PropertyChanged += Child_PropertyChanged;

            // Each case follows the same pattern with its own DOn ids: the descriptor from
            // GetSetting supplies the min, max, step and divider for the new ModelSetting.
            switch (DO_NUM)
            {
                case 0:
                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO1_LOG;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoLog_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO1_TTYPE;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoTtype_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO1_RTYPE;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoRType_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO1_TTIME;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoTTime_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO1_RTIME;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoRTime_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_DO_MAPPING_1;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    PoFlagsDo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_DO_MAPPING_SIGNALS_1;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    PoSignalFlagsDo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.INV_DO1;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoInv_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO1_RESET_BY_DI;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    // The name, Modbus address, dimension and setting type are copied from the
                    // descriptor into the Setting_Model.
                    DO_reset_ = new Setting_Model(num, 0, "1234", s.LongName, 0, (int)s.Divider, (short)s.AddrMb, s.Dimension, (Setting_Model.EnumUstType)s.TypeUst);
                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_RS485_MAPPING_1;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    RS485ControlPo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    // Only output 0 is marked as the default output; the other cases set false.
                    isDO_default = true;
                    break;

                case 1:
                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO2_LOG;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoLog_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO2_TTYPE;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoTtype_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO2_RTYPE;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoRType_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO2_TTIME;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoTTime_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO2_RTIME;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoRTime_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_DO_MAPPING_2;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    PoFlagsDo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_DO_MAPPING_SIGNALS_2;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    PoSignalFlagsDo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.INV_DO2;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoInv_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO2_RESET_BY_DI;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DO_reset_ = new Setting_Model(num, 0, "1234", s.LongName, 0, (int)s.Divider, (short)s.AddrMb, s.Dimension, (Setting_Model.EnumUstType)s.TypeUst);
                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_RS485_MAPPING_2;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    RS485ControlPo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);
                    isDO_default = false;
                    break;

                case 2:
                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO3_LOG;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoLog_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO3_TTYPE;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoTtype_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO3_RTYPE;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoRType_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO3_TTIME;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoTTime_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO3_RTIME;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoRTime_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_DO_MAPPING_3;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    PoFlagsDo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_DO_MAPPING_SIGNALS_3;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    PoSignalFlagsDo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.INV_DO3;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoInv_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    isDO_default = false;
                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO3_RESET_BY_DI;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DO_reset_ = new Setting_Model(num, 0, "1234", s.LongName, 0, (int)s.Divider, (short)s.AddrMb, s.Dimension, (Setting_Model.EnumUstType)s.TypeUst);
                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_RS485_MAPPING_3;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    RS485ControlPo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);
                    break;

                case 3:
                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO4_LOG;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoLog_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO4_TTYPE;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoTtype_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO4_RTYPE;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoRType_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO4_TTIME;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoTTime_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO4_RTIME;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoRTime_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_DO_MAPPING_4;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    PoFlagsDo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_DO_MAPPING_SIGNALS_4;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    PoSignalFlagsDo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.INV_DO4;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DoInv_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    num = (short)MemoryMapDevice.IrisSoptUst.Items.DO4_RESET_BY_DI;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    DO_reset_ = new Setting_Model(num, 0, "1234", s.LongName, 0, (int)s.Divider, (short)s.AddrMb, s.Dimension, (Setting_Model.EnumUstType)s.TypeUst);
                    num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_RS485_MAPPING_4;
                    s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                    RS485ControlPo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                    isDO_default = false;
                    break;
            }

            // The command word is created only once per process because it is static; later
            // instances reuse it.
            if (RS485ControlCommandPo_ == null)
            {
                num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_RS485_MAPPING_5; //Включение или выключение выхода по Modbus                
                s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                RS485ControlCommandPo_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);
            }

            // These run last because the rows they build capture references to RS485ControlPo,
            // RS485ControlCommandPo and the DI words, which must already be assigned.
            InitRs485Setting(doIndex);
            InitPoDiSetting(doIndex);
        }
        /// <summary>
        /// Adds one telecontrol row at view position 11 to PoDoPrimary, bound to this output's
        /// RS-485 mapping word and the shared command word; an index outside 0 to 3 leaves num at
        /// 0.
        /// </summary>
        private void InitRs485Setting(int doIndex)
        {
            int num = 0;
            if (doIndex == 0)
            {
                num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_RS485_MAPPING_1;
            }
            if (doIndex == 1)
            {
                num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_RS485_MAPPING_2;
            }
            if (doIndex == 2)
            {
                num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_RS485_MAPPING_3;
            }
            if (doIndex == 3)
            {
                num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_RS485_MAPPING_4;
            }
            // GranSignPo gets a separate ModelSetting built on the same id as RS485ControlPo, not
            // the same object.
            MemoryMapDevice.SettingsNew s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
            PoDoPrimary.Add(new M4_PoSign
            {
                GranSignPo = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider),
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
                NumSIgnForView = 11
            });
        }
        /// <summary>
        /// Relies on the per-output DI mapping and inversion ids being consecutive; for example,
        /// doIndex 2 uses PO_TO_DI_MAPPING_1 + 2 and PO_TO_DI_MAPPING_1_INV + 2.
        /// </summary>
        private void InitPoDiSetting(int doIndex)
        {
            int num;
            if (doIndex < 4)
            {
                num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_DI_MAPPING_1 + doIndex;
                MemoryMapDevice.SettingsNew s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                PoFlagsDi_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);

                num = (short)MemoryMapDevice.IrisSoptUst.Items.PO_TO_DI_MAPPING_1_INV + doIndex;
                s = MemoryMapDevice.IrisSoptUst.GetSetting(num);
                PoFlagsDiInversion_ = new ModelSetting(num, s.Min, s.Max, s.Step, s.Divider);
            }
            // Row 0 is the base unit's input named "DI", and rows 1 to 14 are "DI1" to "DI14"; j
            // is both the bit in the mapping and inversion words and the view position.
            for (int j = 0; j < 15; j++)
            {
                PoDoDi.Add(new M4_PoSign
                {
                    Name = "DI" + (j == 0 ? "" : j.ToString()),
                    NumBitPo = j,
                    Tip = j == 0 ? "Дискретный вход базы" : "Дискретный вход " + j.ToString(),
                    pPoFlagsDo = PoFlagsDi_,
                    pPoFlagsDiInvert = PoFlagsDiInversion_,
                    IsRs485 = false,
                    IsVisibleSostPo = true,
                    IsVisibleCurValue = false,
                    IsVisibleUstBolsheRavno = false,
                    NumSIgnForView = j,
                    IsInvertable = true
                });
            }
        }
        /// <summary>
        /// Rebuilds all three row lists with fresh ModelSetting objects for the thresholds, so
        /// their values are empty until a later SetAllUstValues or UpdateSettings loads them.
        /// </summary>
        public void ReinitSettings()
        {
            // Rows are ordered by NumSIgnForView, lowest first. This is set before Clear so that
            // the rows re-added below are sorted on insert.
            PoDo.SortingSelector = x => x.NumSIgnForView;
            PoDo.Ascending = true;

            // Clearing before re-adding keeps repeated calls from duplicating rows, including the
            // telecontrol and DI rows that the constructor already added.
            if (PoDo != null && PoDo.Count > 0)
                PoDo.Clear();
            if (PoDoPrimary != null && PoDoPrimary.Count > 0)
                PoDoPrimary.Clear();
            if (PoDoDi != null && PoDoDi.Count > 0)
                PoDoDi.Clear();

            // Пороги Ио
            int i;
            // PoDo rows take their bit and view position from the list entries (IdxBit, IdxView)
            // and all share the PoFlagsDo word.
            for (i = 0; i < 6; ++i)
            {
                MemoryMapDevice.SettingsNew s = MemoryMapDevice.IrisSoptUst.GetSetting(SoptProtectDef.SoptProtectsList[i].UstId);
                PoDo.Add(new M4_PoSign
                {
                    GranSignPo = new ModelSetting(SoptProtectDef.SoptProtectsList[i].UstId, s.Min, s.Max, s.Step, s.Divider),
                    Name = (SoptProtectDef.SoptProtectsList[i].Name + " = "),
                    SignBigLittle = SoptProtectDef.SoptProtectsList[i].Sign,
                    Dimenshion = SoptProtectDef.SoptProtectsList[i].Dimension,
                    NumBitPo = SoptProtectDef.SoptProtectsList[i].IdxBit,
                    Tip = SoptProtectDef.SoptProtectsList[i].TipPo,
                    pPoFlagsDo = PoFlagsDo,
                    NumSIgnForView = SoptProtectDef.SoptProtectsList[i].IdxView,
                    IsListUst = true
                });
            }

            // PoDoPrimary rows use the loop index as both bit and view position and share the
            // signal word; i is 6 after this loop, so the four extra rows below take bits 6, 7, 8
            // and 9 through i++.
            for (i = 0; i < 6; ++i)
            {
                MemoryMapDevice.SettingsNew s = MemoryMapDevice.IrisSoptUst.GetSetting(SoptProtectDef.SoptProtectsList[i].UstId);
                PoDoPrimary.Add(new M4_PoSign
                {
                    GranSignPo = new ModelSetting(SoptProtectDef.SoptProtectsList[i].UstId, s.Min, s.Max, s.Step, s.Divider),
                    Name = (SoptProtectDef.SoptProtectsList[i].Name + " = "),
                    SignBigLittle = SoptProtectDef.SoptProtectsList[i].Sign,
                    Dimenshion = SoptProtectDef.SoptProtectsList[i].Dimension,
                    NumBitPo = i,
                    // Для отображения в профиле 
                    Tip = SoptProtectDef.SoptProtectsList[i].TipProtect,
                    pPoFlagsDo = PoSignalFlagsDo,
                    NumSIgnForView = i,
                    IsListUst = true
                });
            }

            // Дополнительные сигналы

            PoDoPrimary.Add(new M4_PoSign
            {
                Name = "U+ > U-",
                SignBigLittle = ">",
                Dimenshion = "В",
                NumBitPo = i++,
                pPoFlagsDo = PoSignalFlagsDo,
                NumSIgnForView = 5,
                HasTwoValue = true
            });
            PoDoPrimary.Add(new M4_PoSign
            {
                Name = "U- > U+",
                SignBigLittle = ">",
                Dimenshion = "В",
                NumBitPo = i++,
                pPoFlagsDo = PoSignalFlagsDo,
                NumSIgnForView = 6,
                HasTwoValue = true
            });
            // Moves the sixth protection row (bit 5) to view position 8, after the two U rows at 5
            // and 6; the final positions are 0–4, 5, 6, 8, 9, 10 and 11 for the telecontrol row.
            PoDoPrimary[5].NumSIgnForView = 8;
            PoDoPrimary.Add(new M4_PoSign
            {
                //Это Разрядка
                Name = "Ug+ > Ug-",
                SignBigLittle = ">",
                Dimenshion = "В",
                NumBitPo = i++,
                pPoFlagsDo = PoSignalFlagsDo,
                NumSIgnForView = 9,
                HasTwoValue = true
            });
            PoDoPrimary.Add(new M4_PoSign
            {
                Name = "Ug- > Ug+",
                SignBigLittle = ">",
                Dimenshion = "В",
                NumBitPo = i++,
                pPoFlagsDo = PoSignalFlagsDo,
                NumSIgnForView = 10,
                HasTwoValue = true
            });

            // The telecontrol and DI rows were cleared above, so they are re-added here; the DI
            // words are also rebuilt from doIndex.
            InitRs485Setting(doIndex);
            InitPoDiSetting(doIndex);
        }
        #endregion

        #endregion

        #region property

        /// <summary>
        /// Set by UpdateData from its dataDo argument.
        /// </summary>
        public bool DOMon
        {
            get { return this.do_; }
            set
            {
                this.do_ = value;
                NotifyPropertyChangedNew("DOMon");
            }
        }

        /// <summary>
        /// Set by UpdateData from the base input dataDi[0] only.
        /// </summary>
        public bool DIMon
        {
            get { return this.di_; }
            set
            {
                this.di_ = value;
                NotifyPropertyChangedNew("DIMon");
            }
        }

        /// <summary>
        /// True when any DI selected in DO_Reset's mask is currently active; for example, a mask of
        /// 0b0100 with diStatesMask_ 0b0101 gives 4, which is not 0, so the result is true. The
        /// setter ignores its value and only raises the change.
        /// </summary>
        public bool IsDoResetByDi
        {
            get
            {
                if ((this.DO_Reset.MaskValue & diStatesMask_) != 0)
                    return true;
                return false;
            }

            set
            {
                NotifyPropertyChangedNew("IsDoResetByDi");
            }
        }


        public ModelSetting DoLog
        {
            get { return DoLog_; }
            set { DoLog_ = value; NotifyPropertyChanged("DoLog"); }
        }

        public ModelSetting DoTtype
        {
            get { return DoTtype_; }
            set { DoTtype_ = value; NotifyPropertyChanged("DoTtype"); }
        }

        public ModelSetting DoRType
        {
            get { return DoRType_; }
            set { DoRType_ = value; NotifyPropertyChanged("DoRType"); }
        }

        public ModelSetting DoInv
        {
            get { return DoInv_; }
            set { DoInv_ = value; NotifyPropertyChanged("DoInv"); }
        }

        public ModelSetting DoInv2
        {
            get { return DoInv2_; }
            set { DoInv2_ = value; NotifyPropertyChanged("DoInv2"); }
        }

        public ModelSetting DoTTime
        {
            get { return this.DoTTime_; }
            set { this.DoTTime_ = value; NotifyPropertyChanged("DoTTime"); }
        }

        public ModelSetting DoRTime
        {
            get { return this.DoRTime_; }
            set { this.DoRTime_ = value; NotifyPropertyChanged("DoRTime"); }
        }

        /// <summary>
        /// The setter raises IsVisibleDo because that getter depends on this flag.
        /// </summary>
        public bool isDO_default
        {
            get { return isDO_default_; }
            set { isDO_default_ = value; NotifyPropertyChangedNew("IsVisibleDo"); }
        }

        /// <summary>
        /// Every visibility property derives from the backpack type, so all four are raised, and
        /// the DI rows are shown or hidden to match.
        /// </summary>
        public int TypeRukzak
        {
            get { return this.typeRukzak_; }
            set
            {
                this.typeRukzak_ = value; NotifyPropertyChangedNew("TypeRukzak");
                NotifyPropertyChangedNew("IsVisibleDo");
                NotifyPropertyChangedNew("IsVisibleAos");
                NotifyPropertyChangedNew("IsVisibleBpDi");
                NotifyPropertyChangedNew("IsVisibleBpDo");
                for (int i = 0; i < PoDoDi.Count; ++i)
                {
                    // Row 0, the base input, is always shown, plus one row per backpack DI; for
                    // example, GetCountDi returning 4 shows rows 0–4 and hides rows 5–14.
                    PoDoDi[i].IsVisibleInTable = (i < (1 + BackPackHelper.GetCountDi(typeRukzak_)));
                }

            }
        }

        /// <summary>
        /// True for the default output; any other output is shown only when the backpack has at
        /// least one DO.
        /// </summary>
        public bool IsVisibleDo
        {
            get
            {
                if (isDO_default)
                    return true;
                return BackPackHelper.GetCountDo(this.typeRukzak_) > 0;
            }
            // Like the other IsVisible setters, this ignores the assigned value and exists only to
            // force a re-read.
            set
            {
                NotifyPropertyChangedNew("IsVisibleDo");
            }
        }

        public bool IsVisibleBpDo
        {
            get
            {
                return BackPackHelper.GetCountDo(this.typeRukzak_) > 0;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleBpDo");
            }
        }

        public bool IsVisibleAos
        {
            get
            {
                return BackPackHelper.GetCountAo(this.typeRukzak_) > 0;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleAos");
            }
        }

        public bool IsVisibleBpDi
        {
            get
            {
                return BackPackHelper.GetCountDi(this.typeRukzak_) > 0;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleBpDi");
            }
        }
        #region Пороговые значения
        /// <summary>
        /// PoDoViewed_ holds the subset of PoDo rows whose checkbox is ticked, maintained by
        /// UpdateSettings.
        /// </summary>
        SortableObservableCollection<M4_PoSign> PoDo_ = new SortableObservableCollection<M4_PoSign>();
        SortableObservableCollection<M4_PoSign> PoDoViewed_ = new SortableObservableCollection<M4_PoSign>();

        public SortableObservableCollection<M4_PoSign> PoDo
        {

            get { return PoDo_; }
            set { PoDo_ = value; NotifyPropertyChangedNew("PoDo"); }

        }

        public SortableObservableCollection<M4_PoSign> PoDoViewed
        {
            get { return PoDoViewed_; }
            set { PoDoViewed_ = value; NotifyPropertyChangedNew("PoDoViewed"); }
        }
        #endregion

        #region Пороги других сигналов
        /// <summary>
        /// PoDoPrimaryViewed_ is the checked subset of PoDoPrimary, maintained by UpdateSettings
        /// like the DO list.
        /// </summary>
        SortableObservableCollection<M4_PoSign> PoDoPrimary_ = new SortableObservableCollection<M4_PoSign>();

        SortableObservableCollection<M4_PoSign> PoDoPrimaryViewed_ = new SortableObservableCollection<M4_PoSign>();
        //Список порогов других сигналов для профиля

        public SortableObservableCollection<M4_PoSign> PoDoPrimary
        {
            get { return this.PoDoPrimary_; }
            set { this.PoDoPrimary_ = value; NotifyPropertyChangedNew("PoDoPrimary"); }
        }

        public SortableObservableCollection<M4_PoSign> PoDoPrimaryViewed
        {
            get { return this.PoDoPrimaryViewed_; }
            set { this.PoDoPrimaryViewed_ = value; NotifyPropertyChangedNew("PoDoPrimaryViewed"); }
        }
        #endregion

        #region Пороги Входов ДИ

        /// <summary>
        /// PoDoDiViewed_ is the checked subset of PoDoDi, maintained by UpdateSettings.
        /// </summary>
        SortableObservableCollection<M4_PoSign> PoDoDi_ = new SortableObservableCollection<M4_PoSign>();
        SortableObservableCollection<M4_PoSign> PoDoDiViewed_ = new SortableObservableCollection<M4_PoSign>();
        public SortableObservableCollection<M4_PoSign> PoDoDi
        {
            get { return this.PoDoDi_; }
            set { this.PoDoDi_ = value; NotifyPropertyChangedNew("PoDoDi"); }
        }

        public SortableObservableCollection<M4_PoSign> PoDoDiViewed
        {
            get { return this.PoDoDiViewed_; }
            set { this.PoDoDiViewed_ = value; NotifyPropertyChangedNew("PoDoDiViewed"); }
        }
        #endregion

        public M4_PoSign Imax
        {
            get { return Imax_; }
            set { Imax_ = value; NotifyPropertyChanged("Imax"); }
        }


        public M4_PoSign Imin
        {
            get { return Imin_; }
            set { Imin_ = value; NotifyPropertyChanged("Imin"); }
        }

        public M4_PoSign _3I0
        {
            get { return _3I0_; }
            set { _3I0_ = value; NotifyPropertyChanged("_3I0"); }
        }
        public M4_PoSign Umax
        {
            get { return Umax_; }
            set { Umax_ = value; NotifyPropertyChanged("Umax"); }
        }

        public M4_PoSign Umin
        {
            get { return Umin_; }
            set { Umin_ = value; NotifyPropertyChanged("Umin"); }
        }

        public M4_PoSign _3U0
        {
            get { return _3U0_; }
            set { _3U0_ = value; NotifyPropertyChanged("_3U0"); }
        }

        /// <summary>
        /// The setter also raises PoDo so that views bound to the row list refresh when the word is
        /// replaced.
        /// </summary>
        public ModelSetting PoFlagsDo
        {
            get { return PoFlagsDo_; }
            set { PoFlagsDo_ = value; NotifyPropertyChanged("PoFlagsDo"); NotifyPropertyChanged("PoDo"); }
        }

        public ModelSetting PoSignalFlagsDo
        {
            get { return PoSignalFlagsDo_; }
            set { PoSignalFlagsDo_ = value; NotifyPropertyChanged("PoSignalFlagsDo"); NotifyPropertyChanged("PoDo"); }
        }


        public ModelSetting RS485ControlPo
        {
            get { return RS485ControlPo_; }
            set { RS485ControlPo_ = value; NotifyPropertyChanged("PoFlagsDo"); NotifyPropertyChanged("PoDo"); }
        }

        public ModelSetting RS485ControlCommandPo
        {
            get { return RS485ControlCommandPo_; }
            set { RS485ControlCommandPo_ = value; NotifyPropertyChanged("PoFlagsDo"); NotifyPropertyChanged("PoDo"); }
        }

        public ModelSetting PoFlagsDi
        {
            get { return PoFlagsDi_; }
            set { PoFlagsDi_ = value; NotifyPropertyChangedNew("PoFlagsDi"); }
        }

        public ModelSetting PoFlagsDiInversion
        {
            get { return PoFlagsDiInversion_; }
            set { PoFlagsDiInversion_ = value; NotifyPropertyChangedNew("PoFlagsDiInversion"); }
        }

        /// <summary>
        /// The base output name comes from BackPackHelper for the Iris120 device type and this
        /// output's index.
        /// </summary>
        public string Name
        {
            get
            {
                return BackPackHelper.GetDoBaseName(TortaNex.DevicesIris.Iris120, (uint)doIndex);
            }
        }

        /// <summary>
        /// The name is stored as integer setting words; the getter packs each slot's Value (0 for a
        /// null slot) into a string using the CP866 code page.
        /// </summary>
        public string DoUserName
        {
            get
            {
                int[] opUst = new int[doUserNameUsts_.Count];
                for (int i = 0; i < doUserNameUsts_.Count; i++)
                {
                    opUst[i] = doUserNameUsts_[i] != null ? doUserNameUsts_[i].Value : 0;
                }
                return IrisConverter.Int32ArrToStr(opUst, "CP866");
            }
            set
            {
                // The text is converted to integer words with CP866, then each non-null slot is
                // given the word at its position.
                int[] strIntarr = IrisConverter.StrToInt32Arr(value, "CP866"); //Взято из редактора ИО
                int[] strarr = new int[doUserNameUsts_.Count];
                int[] idUst = new int[doUserNameUsts_.Count];
                for (int i = 0; i < strarr.Length; i++)
                {
                    if (doUserNameUsts_[i] != null)
                    {
                        // A longer string is truncated to the slot count and a shorter one is
                        // padded with 0; for example, 2 words for 4 slots leave slots 2 and 3 at
                        // 0.
                        strarr[i] = i < strIntarr.Length ? strIntarr[i] : 0;
                        idUst[i] = doUserNameUsts_[i].IdUst;
                    }
                }
                // Indexes slot 0 directly, so the list must not be empty; a null first slot skips
                // the write entirely.
                if (doUserNameUsts_[0] != null)
                {
                    // A missing authorization delegate means no check; otherwise the delegate must
                    // return true.
                    if (doUserNameUsts_[0].authorization == null || doUserNameUsts_[0].authorization() == true)
                    {
                        // Offline, no device write is made; online, the ids and values are
                        // filtered with the same index predicate, so the two arrays stay aligned
                        // after null slots are dropped.
                        if (IsOffline || Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetMultipleSettingsDWords(idUst.Where((v, k) => doUserNameUsts_[k] != null).ToArray(), strarr.Where((v, k) => doUserNameUsts_[k] != null).ToArray()))
                        {
                            // Local values change only after a successful write or in offline
                            // mode; on failure they stay as they were, and the notification below
                            // makes the UI re-read the stored name.
                            for (int i = 0; i < doUserNameUsts_.Count; i++)
                            {
                                if (doUserNameUsts_[i] != null) doUserNameUsts_[i].Value = strarr[i];
                            }
                        }
                    }
                }
                NotifyPropertyChangedNew("DoUserName");
            }
        }
        #endregion

        #region functions

        /// <summary>
        /// With no array passed, the whole settings block is read from the device first. The call
        /// returns true on every path that completes.
        /// </summary>
        public bool UpdateSettings(int[] allUstVal = null)
        {
            if (allUstVal == null)
            {
                // The array is sized to TOTAL_USTS so that any setting id used as an index below
                // falls within it.
                allUstVal = new int[(int)MemoryMapDevice.IrisSoptUst.TOTAL_USTS];
                ((MemoryMapDevice.MMIrisSopt)Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)).GetSettingsArray(
                    MemoryMapDevice.IrisSoptUst.s_pSETTINGS_0x0400_, ref allUstVal);
            }
            // Invoke runs synchronously on the UI thread, since the viewed collections are bound
            // to the UI; checked rows are appended once, guarded by Contains, and unchecked rows
            // are removed.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                for (int i = 0; i < PoDo.Count(); ++i)
                {
                    if (PoDo[i].IsCheckedCheckbox)
                    {
                        if (!PoDoViewed.Contains(PoDo[i]))
                            PoDoViewed.Add(PoDo[i]);
                    }
                    else
                        PoDoViewed.Remove(PoDo[i]);
                }
                for (int i = 0; i < PoDoPrimary.Count; ++i)
                {
                    if (PoDoPrimary[i].IsCheckedCheckbox)
                    {
                        if (!PoDoPrimaryViewed.Contains(PoDoPrimary[i]))
                            PoDoPrimaryViewed.Add(PoDoPrimary[i]);
                    }
                    else
                        PoDoPrimaryViewed.Remove(PoDoPrimary[i]);
                }
                for (int i = 0; i < PoDoDi.Count; ++i)
                {
                    if (PoDoDi[i].IsCheckedCheckbox)
                    {
                        if (!PoDoDiViewed.Contains(PoDoDi[i]))
                            PoDoDiViewed.Add(PoDoDi[i]);
                    }
                    else
                        PoDoDiViewed.Remove(PoDoDi[i]);
                }

                for (int i = 0; i < poDoCheckedList.Count; ++i)
                {
                    poDoCheckedList[i].isChecked = poDoCheckedList[i].po.IsCheckedCheckbox;
                }
                for (int i = 0; i < poDoPrimaryCheckedList.Count; ++i)
                {
                    poDoPrimaryCheckedList[i].isChecked = poDoPrimaryCheckedList[i].po.IsCheckedCheckbox;
                }
                for (int i = 0; i < poDoDiCheckedList.Count; ++i)
                {
                    poDoDiCheckedList[i].isChecked = poDoDiCheckedList[i].po.IsCheckedCheckbox;
                }
            }));
            // This runs after Invoke returns and refreshes only the PoDo threshold values from the
            // array.
            for (int i = 0; i < PoDo.Count(); ++i)
            {
                if (PoDo[i].GranSignPo != null)
                {
                    PoDo[i].GranSignPo.Value = allUstVal[PoDo[i].GranSignPo.Id];
                }
            }
            return true;
        }
        /// <summary>
        /// Goes through the TypeRukzak setter so that the visibility notifications and DI row
        /// visibility update too.
        /// </summary>
        public void UpdateRukzak(int manualTypeRukzak)
        {
            TypeRukzak = manualTypeRukzak;
        }

        /// <summary>
        /// The array is indexed by setting id, so it must cover every id used here; DO_Reset is
        /// addressed by IdUst and the ModelSettings by Id.
        /// </summary>
        public void SetAllUstValues(ref int[] allUstValue)
        {
            DoLog.Value = allUstValue[DoLog.Id];
            DoTtype.Value = allUstValue[DoTtype.Id];
            DoRType.Value = allUstValue[DoRType.Id];
            DoInv.Value = allUstValue[DoInv.Id];
            DoTTime.Value = allUstValue[DoTTime.Id];
            DoRTime.Value = allUstValue[DoRTime.Id];
            //Порог ио
            DO_Reset.Value = allUstValue[DO_Reset.IdUst];
            for (int i = 0; i < PoDo.Count(); ++i)
            {
                if (PoDo[i].GranSignPo != null)
                {
                    PoDo[i].GranSignPo.Value = allUstValue[PoDo[i].GranSignPo.Id];
                }
            }
            for (int i = 0; i < PoDoPrimary.Count(); ++i)
            {
                if (PoDoPrimary[i].GranSignPo != null)
                {
                    PoDoPrimary[i].GranSignPo.Value = allUstValue[PoDoPrimary[i].GranSignPo.Id];
                }
            }

            // The DI mapping and inversion words are loaded before the loop so each row reads the
            // new inversion word.
            PoFlagsDi.Value = allUstValue[this.PoFlagsDi_.Id];
            PoFlagsDiInversion.Value = allUstValue[this.PoFlagsDiInversion_.Id];
            // For example, NumBitPo 3 with an inversion mask of 0b1000 gives 8 & 8, which is not
            // 0, so that row is marked inverted.
            foreach (M4_PoSign mPo in PoDoDi)
            {
                mPo.IsInverted = ((mPo.pPoFlagsDiInvert.MaskValue & (1 << mPo.NumBitPo)) != 0);
            }
            PoFlagsDo.Value = allUstValue[PoFlagsDo.Id];
            PoSignalFlagsDo.Value = allUstValue[PoSignalFlagsDo.Id];
            RS485ControlPo.Value = allUstValue[RS485ControlPo.Id];
            RS485ControlCommandPo.Value = allUstValue[RS485ControlCommandPo.Id];
        }

        /// <summary>
        /// Writes back the output settings and flag words; the threshold rows' GranSignPo values
        /// are not written here.
        /// </summary>
        public void GetAllUstValues(ref int[] allUstValue)
        {
            allUstValue[DoLog.Id] = DoLog.Value;
            allUstValue[DoTtype.Id] = DoTtype.Value;
            allUstValue[DoRType.Id] = DoRType.Value;
            allUstValue[DoInv.Id] = DoInv.Value;
            allUstValue[DoTTime.Id] = DoTTime.Value;
            allUstValue[DoRTime.Id] = DoRTime.Value;
            allUstValue[DO_Reset.IdUst] = DO_Reset.Value;

            allUstValue[this.PoFlagsDi_.Id] = PoFlagsDi.Value;
            allUstValue[this.PoFlagsDiInversion_.Id] = PoFlagsDiInversion.Value;
            allUstValue[PoFlagsDo.Id] = PoFlagsDo.Value;
            allUstValue[PoSignalFlagsDo.Id] = PoSignalFlagsDo.Value;
            allUstValue[RS485ControlPo.Id] = RS485ControlPo.Value;
            allUstValue[RS485ControlCommandPo.Id] = RS485ControlCommandPo.Value;
        }


        /// <summary>
        /// Returns false and changes nothing when dataDi is null; otherwise it updates the DI mask,
        /// the monitors and every row, then returns true.
        /// </summary>
        public bool UpdateData(ushort? po, ushort? signals, Boolean[] dataDi, Boolean dataDo, float[] measures)
        {
            if (dataDi != null)
            {
                // Sets or clears bit i for each input; for example, {true, false, true} gives
                // 0b101.
                for (int i = 0; i < dataDi.Length; ++i)
                {
                    if (dataDi[i])
                    {
                        diStatesMask_ |= (1 << i);
                    }
                    else
                    {
                        diStatesMask_ &= ~(1 << i);
                    }
                }
                // The DI mask has just changed, so the derived reset flag is raised.
                NotifyPropertyChanged("IsDoResetByDi");
                DIMon = dataDi[0];
                DOMon = dataDo;
            }
            else
            {
                return false;
            }

            // The row's NumBitPo is cast to IdPoIrisSopt to pick which measures entry to show; ids
            // not listed leave CurValueSign unchanged.
            for (int i = 0; i < PoDo.Count(); ++i)
            {
                switch ((MemoryMapDevice.IdPoIrisSopt)PoDo[i].NumBitPo)
                {
                    case MemoryMapDevice.IdPoIrisSopt.HIGHT:
                    case MemoryMapDevice.IdPoIrisSopt.LOW:
                    case MemoryMapDevice.IdPoIrisSopt.DISCHARGE:
                        PoDo[i].CurValueSign = measures[6];
                        break;
                    case MemoryMapDevice.IdPoIrisSopt.PULSES:
                        PoDo[i].CurValueSign = measures[11];
                        break;
                    case MemoryMapDevice.IdPoIrisSopt.ASYMMETRY:
                        PoDo[i].CurValueSign = measures[9];
                        break;
                    case MemoryMapDevice.IdPoIrisSopt.SKEW:
                        PoDo[i].CurValueSign = measures[10];
                        break;
                }
                // Po is true when the row's bit is set in po; if po is null, the lifted & gives
                // null, null == 0 is false, and Po becomes true.
                PoDo[i].Po = !((po & (1 << PoDo[i].NumBitPo)) == 0);
            }

            // For the comparison cases, CurValueSign gets the left side of the named comparison
            // and CurValueSign2 the right, so each pair of cases swaps measures 3/4 and 7/8.
            for (int i = 0; i < PoDoPrimary.Count(); ++i)
            {
                switch ((SoptProtect.SIGNAL_OUT)PoDoPrimary[i].NumBitPo)
                {
                    case SoptProtect.SIGNAL_OUT.HIGHT:
                    case SoptProtect.SIGNAL_OUT.LOW:
                    case SoptProtect.SIGNAL_OUT.DISCHARGE:
                        PoDoPrimary[i].CurValueSign = measures[6];
                        break;
                    case SoptProtect.SIGNAL_OUT.PULSES:
                        PoDoPrimary[i].CurValueSign = measures[11];
                        break;
                    case SoptProtect.SIGNAL_OUT.ASYMMETRY:
                        PoDoPrimary[i].CurValueSign = measures[9];
                        break;
                    case SoptProtect.SIGNAL_OUT.SKEW:
                        PoDoPrimary[i].CurValueSign = measures[10];
                        break;
                    case SoptProtect.SIGNAL_OUT.U1_GT_U2:
                        PoDoPrimary[i].CurValueSign = measures[3];
                        PoDoPrimary[i].CurValueSign2 = measures[4];
                        break;
                    case SoptProtect.SIGNAL_OUT.U2_GT_U1:
                        PoDoPrimary[i].CurValueSign = measures[4];
                        PoDoPrimary[i].CurValueSign2 = measures[3];
                        break;
                    case SoptProtect.SIGNAL_OUT.U1g_GT_U2g: //Икс - Игрек
                        PoDoPrimary[i].CurValueSign = measures[7];
                        PoDoPrimary[i].CurValueSign2 = measures[8];
                        break;
                    case SoptProtect.SIGNAL_OUT.U2g_GT_U1g: //Игрек - Икс
                        PoDoPrimary[i].CurValueSign = measures[8];
                        PoDoPrimary[i].CurValueSign2 = measures[7];
                        break;
                }
                // Same bit test as for PoDo, but against signals, with the same result of true
                // when signals is null.
                PoDoPrimary[i].Po = !((signals & (1 << PoDoPrimary[i].NumBitPo)) == 0);
            }

            // Indexes dataDi by row position, so dataDi needs at least as many entries as PoDoDi
            // has rows (15 after InitPoDiSetting).
            for (int i = 0; i < PoDoDi.Count(); ++i)
            {
                PoDoDi[i].Po = dataDi[i];
            }
            return true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns false only when the access level is missing or at most USER, a parent is set,
        /// and the parent's startAuthorization fails.
        /// </summary>
        private bool checkedPass()
        {
            byte? level = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess();
            // With a low access level but no parent, the nested ifs fall through and the method
            // returns true.
            if (level == null || level <= (byte)MMBaseDevice.ACCESS_LEVEL.USER)
                if (parent != null)
                    if (!parent.startAuthorization())
                        return false;
            return true;
        }

        /// <summary>
        /// Supplies the object whose startAuthorization checkedPass calls.
        /// </summary>
        public void SetParent(BaseIrisModelView irisModel)
        {
            parent = irisModel;
        }
        private static int REAL_PO_COUNT = 6;
    }
}
