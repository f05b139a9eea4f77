/*
 * Builds a settings view-model whose constructor reads the limits of each setting (Min, Max, Step,
 * Divider) from MemoryMapDevice.IrisBaseUst by index and wraps them in ModelSetting objects.
 * InitGrans then creates a second set of range objects from the Gran settings. UpdateVoltageGrans
 * copies values from the Modbus client's memory map into the ColorU and GranU settings and calls
 * NotifierRes. NotifierRes pushes the current coefficient and secondary flag into the range
 * objects before raising change notifications for the Res properties. The range objects are built
 * once, so they keep the limits that were read at construction.
 */
using IRIS.Model;
using Modbus;
using Modbus.MemoryMap;
using System;
using System.Linq;

namespace IRIS.ModelView.IrisBase
{
    public class M3_SettingsModelView_IrisBase : Base_M3_SettingsModelView
    {

         /// <summary>
         /// Starts as true and is touched only through TestBool in this class.
         /// </summary>
         private bool testBool_ = true;
        /// <summary>
        /// Raises a change notification on every set, including when the value does not change.
        /// </summary>
        public bool TestBool
        {
            get { return testBool_; }
            set
            {
                testBool_ = value;
                NotifyPropertyChanged("TestBool");
            }
        }

        
        /// <summary>
        /// Filled by the constructor from setting index 240, like the other settings here.
        /// </summary>
        protected IRIS.Model.ModelSetting MenuAutoRoll_;

        /// <summary>
        /// The setter replaces the whole ModelSetting and raises a notification. It does not call
        /// SetMv on the new object, unlike the instance the constructor creates.
        /// </summary>
        public IRIS.Model.ModelSetting MenuAutoRoll
        {
            get { return MenuAutoRoll_; }
            set
            {
                MenuAutoRoll_ = value;
                NotifyPropertyChanged("MenuAutoRoll");
            }
        }


        #region Базовые приложения
        /// <summary>
        /// Every setting below follows the same pattern: look up the limits by index, then build a
        /// ModelSetting from Min, Max, Step and Divider with the constant tail arguments false, ""
        /// and 0. The index passed to ModelSetting is the same one used for the lookup. So changing
        /// an index changes both where the limits come from and what the setting is tied to.
        /// </summary>
        public M3_SettingsModelView_IrisBase() : base()
        {
            //Базовое приложение
            int index = 16;
            // The local variable setting is reused for each lookup, so each ModelSetting must be
            // built before the next GetSetting call overwrites it.
            MemoryMapDevice.SettingsNew setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            U1n_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            // Links the setting back to this view-model. Settings built without this call, such as
            // U2nDop_ below, get no such link.
            U1n_.SetMv(this);

            index = 17;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            U2n_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            U2n_.SetMv(this);

            index = 18;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            // Not passed to SetMv, unlike U1n_ and U2n_ on either side of it.
            U2nDop_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 19;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            I1n_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            I1n_.SetMv(this);

            index = 20;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            I2n_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            I2n_.SetMv(this);

            // The indices are not in ascending order; each field takes its own fixed index, and
            // the order of the blocks does not matter to the lookups.
            index = 22;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            Modeview_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            Modeview_.SetMv(this);

            index = 43;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            Fix_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 44;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            ColorDiods_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 37;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            Dsp_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 42;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            PeriodAver_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 27;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            AvtoDel_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 25;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            MulM_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 26;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            MulK_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 23;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            PosSep_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 41;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            Bright_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 39;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            PerUpdate_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 40;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            Hyst_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 38;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            ZeroZone_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 43;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            ColorMode_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 45;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            ColorI1_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 46;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            ColorI2_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 47;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            ColorI3_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 48;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            ColorU1_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 49;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            ColorU2_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 50;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            ColorU3_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 51;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            ColorU4_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            index = 52;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            ColorU5_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);

            // GranI1 through GranU4 take the consecutive indices 53 to 58. InitGrans later reads
            // their Min, Max and Step, so they must exist before it runs.
            index = 53;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            GranI1_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            GranI1_.SetMv(this);

            index = 54;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            GranI2_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            GranI2_.SetMv(this);

            index = 55;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            GranU1_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            GranU1_.SetMv(this);

            index = 56;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            GranU2_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            GranU2_.SetMv(this);

            index = 57;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            GranU3_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            GranU3_.SetMv(this);

            index = 58;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            GranU4_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            GranU4_.SetMv(this);

            // Index 24 sits between PosSep (23) and MulM (25) in the table, even though it is
            // built after them here.
            index = 24;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            FreqSetting_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            FreqSetting_.SetMv(this);

            index = 13;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            Tn_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            Tn_.SetMv(this);

            index = 14;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            Tt_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            Tt_.SetMv(this);

            //Maska Invalidi Current
            index = 137;
            // MaskIInv_ takes index 137, well outside the 4 to 58 span used by the other settings
            // apart from MenuAutoRoll.
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            MaskIInv_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            MaskIInv_.SetMv(this);

            index = 4;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            Time2_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            Time2_.SetMv(this);


            // Index 240 is the highest index looked up in this constructor.
            index = 240;
            setting = MemoryMapDevice.IrisBaseUst.GetSetting(index);
            MenuAutoRoll_ = new ModelSetting(index, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            MenuAutoRoll_.SetMv(this);

            // Must stay last: InitGrans dereferences GranI1_ through GranU4_. Calling it before
            // they are assigned would throw a NullReferenceException.
            InitGrans();
        }

        //Инициализация гранин
        public void InitGrans()
        {
            // Each range object copies Max, Min and Step from its Gran setting at the moment of
            // the call. Later changes to the Gran setting's limits do not reach it unless
            // InitGrans runs again.
            GranI1ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranI1ResSetting.Max = GranI1_.Max;
            GranI1ResSetting.Min = GranI1_.Min;
            GranI1ResSetting.Step = GranI1_.Step;

            GranI2ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranI2ResSetting.Max = GranI2_.Max;
            GranI2ResSetting.Min = GranI2_.Min;
            GranI2ResSetting.Step = GranI2_.Step;

            GranU1ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU1ResSetting.Max = GranU1_.Max;
            GranU1ResSetting.Min = GranU1_.Min;
            GranU1ResSetting.Step = GranU1_.Step;

            GranU2ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU2ResSetting.Max = GranU2_.Max;
            GranU2ResSetting.Min = GranU2_.Min;
            GranU2ResSetting.Step = GranU2_.Step;

            GranU3ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU3ResSetting.Max = GranU3_.Max;
            GranU3ResSetting.Min = GranU3_.Min;
            GranU3ResSetting.Step = GranU3_.Step;

            GranU4ResSetting_ = new M3_SettingsSecToPrimaryVal();
            GranU4ResSetting.Max = GranU4_.Max;
            GranU4ResSetting.Min = GranU4_.Min;
            GranU4ResSetting.Step = GranU4_.Step;

            // The v3 variants divide Min and Max by √3 but keep Step unchanged. For example, a
            // GranU1 Max of 100 gives 100 / 1.732… ≈ 57.735, while a Step of 1 stays 1.
            GranU1v3ResSetting_ = new M3_SettingsSecToPrimaryVal_v3();
            GranU1v3ResSetting.Max = GranU1_.Max / Math.Sqrt(3);
            GranU1v3ResSetting.Min = GranU1_.Min / Math.Sqrt(3);
            GranU1v3ResSetting.Step = GranU1_.Step;

            GranU2v3ResSetting_ = new M3_SettingsSecToPrimaryVal_v3();
            GranU2v3ResSetting.Max = GranU2_.Max / Math.Sqrt(3);
            GranU2v3ResSetting.Min = GranU2_.Min / Math.Sqrt(3);
            GranU2v3ResSetting.Step = GranU2_.Step;

            GranU3v3ResSetting_ = new M3_SettingsSecToPrimaryVal_v3();
            GranU3v3ResSetting.Max = GranU3_.Max / Math.Sqrt(3);
            GranU3v3ResSetting.Min = GranU3_.Min / Math.Sqrt(3);
            GranU3v3ResSetting.Step = GranU3_.Step;

            GranU4v3ResSetting_ = new M3_SettingsSecToPrimaryVal_v3();
            GranU4v3ResSetting.Max = GranU4_.Max / Math.Sqrt(3);
            GranU4v3ResSetting.Min = GranU4_.Min / Math.Sqrt(3);
            GranU4v3ResSetting.Step = GranU4_.Step;
        }

        /// <summary>
        /// Gives all four v3 range objects the same voltage coefficient from GetKoefU and the same
        /// IsSecondaryValue flag. The fields are assigned only in InitGrans, so this must not run
        /// before the constructor has finished.
        /// </summary>
        public void UpdateSettingsGran_v3()
        {
            // GetKoefU is called once per object rather than cached, so each object gets whatever
            // value it returns at that moment.
            GranU1v3ResSetting_.SetKoef(GetKoefU());
            GranU1v3ResSetting_.SetIsSecondary(IsSecondaryValue);

            GranU2v3ResSetting_.SetKoef(GetKoefU());
            GranU2v3ResSetting_.SetIsSecondary(IsSecondaryValue);

            GranU3v3ResSetting_.SetKoef(GetKoefU());
            GranU3v3ResSetting_.SetIsSecondary(IsSecondaryValue);

            GranU4v3ResSetting_.SetKoef(GetKoefU());
            GranU4v3ResSetting_.SetIsSecondary(IsSecondaryValue);
        }

        //Апдейт напряжений на кнопки
        public void UpdateVoltageGrans()
        {
            // Expects at least nine entries: indices 0 to 3 go to GranU1–GranU4 and indices 4 to 8
            // go to ColorU1–ColorU5. A shorter array throws IndexOutOfRangeException after some
            // settings have already been written.
            int[] result = Global.modbusClient.GetMemMap().GetVoltageColors();

            // Writes through the public ColorU/GranU properties rather than the backing fields, so
            // these are the ModelSetting objects currently exposed.
            ColorU1.Value = result[4];
            ColorU2.Value = result[5];
            ColorU3.Value = result[6];
            ColorU4.Value = result[7];
            ColorU5.Value = result[8];
            GranU1.Value= result[0];
            GranU2.Value= result[1];
            GranU3.Value= result[2];
            GranU4.Value= result[3];
            // Called after all nine values are written, so the notifications it raises reflect the
            // complete update.
            NotifierRes();
        }



        /// <summary>
        /// Order matters: the range objects are refreshed first, so bindings that re-read the Res
        /// properties after the notifications see the new coefficient and secondary flag.
        /// </summary>
        public override void NotifierRes()
        {
            // UpdateSettingsGran is inherited and refreshes the non-v3 range objects; the v3 ones
            // are handled by the line after it.
            UpdateSettingsGran();
            UpdateSettingsGran_v3();

            // Only property names are raised here. Listeners must re-read the values themselves,
            // and a misspelled name would pass without any error.
            NotifyPropertyChanged("UnRes");
            NotifyPropertyChanged("InRes");
            NotifyPropertyChanged("GranI1Res");
            NotifyPropertyChanged("GranI2Res");
            NotifyPropertyChanged("GranU1Res");
            NotifyPropertyChanged("GranU2Res");
            NotifyPropertyChanged("GranU3Res");
            NotifyPropertyChanged("GranU4Res");


            // The four v3 notifications match the four objects refreshed by UpdateSettingsGran_v3,
            // one for each GranU setting.
            NotifyPropertyChanged("GranU1v3Res");
            NotifyPropertyChanged("GranU2v3Res");
            NotifyPropertyChanged("GranU3v3Res");
            NotifyPropertyChanged("GranU4v3Res");
        }

        #endregion
    }
}
