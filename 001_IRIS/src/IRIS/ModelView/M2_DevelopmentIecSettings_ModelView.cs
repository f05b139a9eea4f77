/*
 * Two view-models, both derived from Model.Notifier, expose device parameters as bindable
 * Model.ModelSetting objects. Each constructor builds one setting per numeric address: it looks up
 * the descriptor with Devices.IvaUst.GetSetting and copies its Min, Max, Step and Divider into a
 * new ModelSetting keyed by the same address. M8_ServicesData holds the service and identification
 * values. Its SerialNumView and DateProductionView setters push edits to the memory map from
 * Global.modbusClient, while the plain SerialNum and DateProduction setters only update local
 * state. M6_CommunModelView holds the Modbus link and IEC 101 parameters, plus a Bluetooth name
 * whose setter checks the access level before writing it to the device.
 */
using Modbus;
using Modbus.MemoryMap;
using System;
using System.Linq;
using System.Windows;
using Devices = Modbus.MemoryMap.MemoryMapDevice;


namespace IRIS.ModelView
{
    /// <summary>
    /// Every setting here is created with false as the sixth ModelSetting argument. In
    /// M6_CommunModelView, only the four Modbus settings SpeedMb, Parity, StopBits and TypeProtocol
    /// get false.
    /// </summary>
    public class M8_ServicesData : Model.Notifier
    {

        /// <summary>
        /// Backing fields for the settings read from addresses 17 and 20 in the constructor.
        /// </summary>
        Model.ModelSetting U2n_;
        Model.ModelSetting I2n_;

        /// <summary>
        /// The field keeps the spelling SYS_Sise_, but the public property and its change
        /// notification use the name SYS_Size.
        /// </summary>
        Model.ModelSetting SYS_Sise_;
        Model.ModelSetting SYS_Power_;
        Model.ModelSetting SYS_DinCount_;
        Model.ModelSetting SYS_DoutCount_;
        Model.ModelSetting SYS_RS485_;

        /// <summary>
        /// The constructor reuses ds and addr for every block. addr is both the lookup key and the
        /// first ModelSetting argument, so each model stays tied to the descriptor it was built
        /// from. The blocks do not depend on each other, so their order does not matter.
        /// </summary>
        public M8_ServicesData()
        {
            Devices.SettingsNew ds;
            int addr;


            addr = 17;
            ds = Devices.IvaUst.GetSetting(addr);
            U2n_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, false, "");
            addr = 20;
            ds = Devices.IvaUst.GetSetting(addr);
            I2n_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, false, "");

            addr = 127;
            ds = Devices.IvaUst.GetSetting(addr);
            SYS_Sise_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, false, "");

            addr = 128;
            ds = Devices.IvaUst.GetSetting(addr);
            SYS_Power_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, false, "");

            addr = 129;
            ds = Devices.IvaUst.GetSetting(addr);
            SYS_DinCount_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, false, "");

            addr = 130;
            ds = Devices.IvaUst.GetSetting(addr);
            SYS_DoutCount_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, false, "");


            // SYS_RS485 is built from address 0, below the 127–130 range used by the other SYS_
            // settings.
            addr = 0;
            ds = Devices.IvaUst.GetSetting(addr);
            SYS_RS485_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, false, "");
        }


        /// <summary>
        /// The setters replace the whole ModelSetting object and raise a notification with a
        /// literal name. That literal must match the property name, or bound views will not
        /// refresh.
        /// </summary>
        public Model.ModelSetting U2n { get { return U2n_; } set { U2n_ = value; NotifyPropertyChangedNew("U2n"); } }
        public Model.ModelSetting I2n { get { return I2n_; } set { I2n_ = value; NotifyPropertyChangedNew("I2n"); } }

        public Model.ModelSetting SYS_Size { get { return SYS_Sise_; } set { SYS_Sise_ = value; NotifyPropertyChangedNew("SYS_Size"); } }
        public Model.ModelSetting SYS_Power { get { return SYS_Power_; } set { SYS_Power_ = value; NotifyPropertyChangedNew("SYS_Power"); } }
        public Model.ModelSetting SYS_DinCount { get { return SYS_DinCount_; } set { SYS_DinCount_ = value; NotifyPropertyChangedNew("SYS_DinCount"); } }
        public Model.ModelSetting SYS_DoutCount { get { return SYS_DoutCount_; } set { SYS_DoutCount_ = value; NotifyPropertyChangedNew("SYS_DoutCount"); } }
        public Model.ModelSetting SYS_RS485 { get { return SYS_RS485_; } set { SYS_RS485_ = value; NotifyPropertyChangedNew("SYS_RS485"); } }



        string SerialNum_;
        /// <summary>
        /// Setting SerialNum only stores the string and raises notifications for both SerialNum and
        /// SerialNumView. A view bound to SerialNumView therefore refreshes without triggering the
        /// memory-map write done in the SerialNumView setter.
        /// </summary>
        public string SerialNum { get { return SerialNum_; } set { SerialNum_ = value; NotifyPropertyChangedNew("SerialNum"); NotifyPropertyChanged("SerialNumView"); } }
        public string SerialNumView
        {
            get { return SerialNum_; }
            // There is no equality check, so assigning the same serial number again still calls
            // SetSerialNum. Only SerialNumView is notified here; listeners of SerialNum are not
            // told about the change.
            set
            {
                SerialNum_ = value;
                NotifyPropertyChangedNew("SerialNumView");
                // The memory map is requested for DeviceId.UNKNOWN on every assignment, not cached
                // in a field.
                var mm104 = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN);
                mm104.SetSerialNum(SerialNum_);
            }

        }
        DateTime DateProduction_;
        public DateTime DateProduction
        {
            get { return DateProduction_; }
            set
            {
                // DateTime equality compares ticks only and ignores Kind. Reassigning the same
                // instant therefore returns early, with no notifications at all.
                if (value == DateProduction_) return;
                DateProduction_ = value;
                NotifyPropertyChangedNew("DateProduction");
                // DateProductionView is notified too, so a control bound to the view property
                // shows the new date. Its setter is not run, so nothing is written to the device.
                NotifyPropertyChanged("DateProductionView");
            }
        }
        public DateTime DateProductionView
        {
            get { return DateProduction_; }
            set
            {
                // Because both properties share DateProduction_, a date first loaded through
                // DateProduction and then echoed back through this setter hits this guard. In that
                // case it is not written to the device a second time.
                if (value == DateProduction_) return;
                DateProduction_ = value;
                NotifyPropertyChangedNew("DateProductionView");
                var mm104 = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN);
                // The write happens after the field update and notification, so the UI shows the
                // new date even if this call throws.
                mm104.SetDateTimeProductionDevice(DateProduction_);
            }
        }



        IrisModelView irisModelView;
        public void SetMvCommon(IrisModelView irisModel)
        {
            this.irisModelView = irisModel;
        }
    }
    
    public class M6_CommunModelView : Model.Notifier
    {

        /// <summary>
        /// Backing field for IsNeedApplySettings101, raised through NotifyPropertyChangedNew like
        /// the IEC settings below.
        /// </summary>
        bool IsNeedApplySettings101_;
        /// <summary>
        /// надо ли применять параметры связи 101
        /// </summary>
        public bool IsNeedApplySettings101 { get { return IsNeedApplySettings101_; } set { IsNeedApplySettings101_ = value; NotifyPropertyChangedNew("IsNeedApplySettings101"); } }

        /// <summary>
        /// BtOff is built from address 154 at the end of the constructor, outside the iec101
        /// region.
        /// </summary>
        Model.ModelSetting BtOff_;       
        public Model.ModelSetting BtOff { get { return BtOff_; } set { BtOff_ = value; NotifyPropertyChangedNew("BtOff"); } }

        Model.ModelSetting BgPeriodSynch_;       
        public Model.ModelSetting BgPeriodSynch { get { return BgPeriodSynch_; } set { BgPeriodSynch_ = value; NotifyPropertyChangedNew("BgPeriodSynch"); } }
        
        Model.ModelSetting TimeSynch_;
        public Model.ModelSetting TimeSynch { get { return TimeSynch_; } set { TimeSynch_ = value; NotifyPropertyChangedNew("TimeSynch"); } }

        Model.ModelSetting TimeBtMin_;
        public Model.ModelSetting TimeBtMin { get { return TimeBtMin_; } set { TimeBtMin_ = value; NotifyPropertyChangedNew("TimeBtMin"); } }

        Model.ModelSetting ChAddr_;
        public Model.ModelSetting ChAddr { get { return ChAddr_; } set { ChAddr_ = value; NotifyPropertyChangedNew("ChAddr"); } }

        Model.ModelSetting AsduAddr_;
        public Model.ModelSetting AsduAddr { get { return AsduAddr_; } set { AsduAddr_ = value; NotifyPropertyChangedNew("AsduAddr"); } }

        Model.ModelSetting ChLen_;
        public Model.ModelSetting ChLen { get { return ChLen_; } set { ChLen_ = value; NotifyPropertyChangedNew("ChLen"); } }

        Model.ModelSetting AsduLen_;
        public Model.ModelSetting AsduLen { get { return AsduLen_; } set { AsduLen_ = value; NotifyPropertyChangedNew("AsduLen"); } }

        Model.ModelSetting AcceptTimeout_;
        public Model.ModelSetting AcceptTimeout { get { return AcceptTimeout_; } set { AcceptTimeout_ = value; NotifyPropertyChangedNew("AcceptTimeout"); } }

        Model.ModelSetting RepeatTimeout_;
        public Model.ModelSetting RepeatTimeout { get { return RepeatTimeout_; } set { RepeatTimeout_ = value; NotifyPropertyChangedNew("RepeatTimeout"); } }

        Model.ModelSetting CotLen_;
        public Model.ModelSetting CotLen { get { return CotLen_; } set { CotLen_ = value; NotifyPropertyChangedNew("CotLen"); } }

        Model.ModelSetting IoaLen_;

        public Model.ModelSetting IoaLen { get { return IoaLen_; } set { IoaLen_ = value; NotifyPropertyChangedNew("IoaLen"); } }

        Model.ModelSetting Aos101Type_;
        public Model.ModelSetting Aos101Type { get { return Aos101Type_; } set { Aos101Type_ = value; NotifyPropertyChangedNew("Aos101Type"); } }

        Model.ModelSetting UseSingleCharACK_;
        public Model.ModelSetting UseSingleCharACK { get { return UseSingleCharACK_; } set { UseSingleCharACK_ = value; NotifyPropertyChangedNew("UseSingleCharACK"); } }

        Model.ModelSetting LinkTimeout_;
        public Model.ModelSetting LinkTimeout { get { return LinkTimeout_; } set { LinkTimeout_ = value; NotifyPropertyChangedNew("LinkTimeout"); } }

        Model.ModelSetting UseSpontaneous_;
        public Model.ModelSetting UseSpontaneous { get { return UseSpontaneous_; } set { UseSpontaneous_ = value; NotifyPropertyChangedNew("UseSpontaneous"); } }

        Model.ModelSetting Db_i_;
        public Model.ModelSetting Db_i { get { return Db_i_; } set { Db_i_ = value; NotifyPropertyChangedNew("Db_i"); } }

        Model.ModelSetting Db_u_;
        public Model.ModelSetting Db_u { get { return Db_u_; } set { Db_u_ = value; NotifyPropertyChangedNew("Db_u"); } }

        Model.ModelSetting Db_f_;
        public Model.ModelSetting Db_f { get { return Db_f_; } set { Db_f_ = value; NotifyPropertyChangedNew("Db_f"); } }

        Model.ModelSetting Db_cosFi_;
        public Model.ModelSetting Db_cosFi { get { return Db_cosFi_; } set { Db_cosFi_ = value; NotifyPropertyChangedNew("Db_cosFi"); } }
        Model.ModelSetting Db_power_;
        public Model.ModelSetting Db_power { get { return Db_power_; } set { Db_power_ = value; NotifyPropertyChangedNew("Db_power"); } }


        int qwer_;
        public int Qwer { get { return qwer_; } set { qwer_ = value; NotifyPropertyChanged("Qwer"); } }



        /// <summary>
        /// These five Modbus link settings, built from addresses 102–106, notify through
        /// NotifyPropertyChanged rather than NotifyPropertyChangedNew, which the IEC 101 settings
        /// above use.
        /// </summary>
        Model.ModelSetting AddresMb_;
        public Model.ModelSetting AddresMb { get { return AddresMb_; } set { AddresMb_ = value; NotifyPropertyChanged("AddresMb"); } }

        Model.ModelSetting SpeedMb_;
        public Model.ModelSetting SpeedMb { get { return SpeedMb_; } set { SpeedMb_ = value; NotifyPropertyChanged("SpeedMb"); } }

        Model.ModelSetting Parity_;
        public Model.ModelSetting Parity { get { return Parity_; } set { Parity_ = value; NotifyPropertyChanged("Parity"); } }

        Model.ModelSetting StopBits_;
        public Model.ModelSetting StopBits { get { return StopBits_; } set { StopBits_ = value; NotifyPropertyChanged("StopBits"); } }

        Model.ModelSetting TypeProtocol_;
        public Model.ModelSetting TypeProtocol { get { return TypeProtocol_; } set { TypeProtocol_ = value; NotifyPropertyChanged("TypeProtocol"); } }


        /// <summary>
        /// Backing field shared by the BlName setter, which checks access and writes to the device,
        /// and by SetBlName, which does neither.
        /// </summary>
        string BlName_;
        public string BlName
        {
            get { return BlName_; }
            set
            {
                // The access level is read fresh from the memory map on each assignment, so it
                // reflects the state at the moment of the edit.
                byte? acces = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetAccess();

                // For a byte?, acces <= 0 can only mean 0, so the prompt runs when the level is
                // unknown (null) or zero. For example, a level of 0 starts authorization, while a
                // level of 2 goes straight to the write.
                if (acces == null || acces <= 0)
                {
                    var res = irisModelView?.startAuthorization();
                    // res is a bool?, and only an explicit false rejects the edit. On rejection
                    // BlName_ keeps its old value, and notifying BlName makes the bound control
                    // read that old name back, undoing the user's text on screen.
                    if (res == false)
                    {
                        NotifyPropertyChanged("BlName");
                        return;
                    }

                }
                // The cached name is updated before the memory-map write, and the notification
                // comes last, so the getter already returns the new name when listeners react.
                BlName_ = value;
                var mm104 = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN);
                mm104.SetBluetothName(BlName_);
                NotifyPropertyChanged("BlName");
            }
        }


        /// <summary>
        /// Loads a name into the view without the access check or SetBluetothName. Use it to
        /// reflect a value without echoing it back to the device.
        /// </summary>
        public void SetBlName(string name)
        {
            BlName_ = name;
            NotifyPropertyChanged("BlName");
        }


        BaseIrisModelView irisModelView;
        /// <summary>
        /// Supplies the view-model whose startAuthorization the BlName setter calls. It is typed
        /// BaseIrisModelView here, whereas M8_ServicesData.SetMvCommon takes IrisModelView.
        /// </summary>
        public void SetMvCommon(BaseIrisModelView irisModel)
        {
            this.irisModelView = irisModel;
        }

        /// <summary>
        /// The constructor fills every ModelSetting field in this class; only
        /// IsNeedApplySettings101, Qwer and BlName are left at their defaults. The blocks are
        /// grouped by region rather than by address order, and each lookup is independent.
        /// </summary>
        public M6_CommunModelView()
        {
            Devices.SettingsNew ds;
            int addr;
            #region md
            addr = 103;
            ds = Devices.IvaUst.GetSetting(addr);
            // AddresMb is the only Modbus link setting created with true as the sixth argument;
            // the other four in this region pass false.
            AddresMb_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 104;
            ds = Devices.IvaUst.GetSetting(addr);
            SpeedMb_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, false, "");

            addr = 105;
            ds = Devices.IvaUst.GetSetting(addr);
            Parity_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, false, "");

            addr = 106;
            ds = Devices.IvaUst.GetSetting(addr);
            StopBits_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, false, "");

            // TypeProtocol comes from address 102, just below the 103–106 block above it.
            addr = 102;
            ds = Devices.IvaUst.GetSetting(addr);
            TypeProtocol_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, false, "");
            #endregion md
            #region iec

            #region iec101


            addr = 107;
            ds = Devices.IvaUst.GetSetting(addr);
            ChAddr_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 108;
            ds = Devices.IvaUst.GetSetting(addr);
            AsduAddr_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 109;
            ds = Devices.IvaUst.GetSetting(addr);
            ChLen_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 110;
            ds = Devices.IvaUst.GetSetting(addr);
            AsduLen_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            // Addresses 113 and 114 are built before 111 and 112. The order does not matter
            // because each block only assigns its own field.
            addr = 113;
            ds = Devices.IvaUst.GetSetting(addr);
            AcceptTimeout_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 114;
            ds = Devices.IvaUst.GetSetting(addr);
            RepeatTimeout_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 111;
            ds = Devices.IvaUst.GetSetting(addr);
            CotLen_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 112;
            ds = Devices.IvaUst.GetSetting(addr);
            IoaLen_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 123;
            ds = Devices.IvaUst.GetSetting(addr);
            Aos101Type_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            // BgPeriodSynch and TimeSynch use addresses 124 and 125, right after Aos101Type at
            // 123, even though their properties are declared near the top of the class.
            addr = 124;
            ds = Devices.IvaUst.GetSetting(addr);
            BgPeriodSynch_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 125;
            ds = Devices.IvaUst.GetSetting(addr);
            TimeSynch_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            
            addr = 115;
            ds = Devices.IvaUst.GetSetting(addr);
            UseSingleCharACK_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 116;
            ds = Devices.IvaUst.GetSetting(addr);
            LinkTimeout_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 117;
            ds = Devices.IvaUst.GetSetting(addr);
            UseSpontaneous_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            // The Db_ settings take addresses 118–122 in the order i, u, f, power, cosFi, so
            // Db_power is 121 and Db_cosFi is 122.
            addr = 118;
            ds = Devices.IvaUst.GetSetting(addr);
            Db_i_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 119;
            ds = Devices.IvaUst.GetSetting(addr);
            Db_u_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 120;
            ds = Devices.IvaUst.GetSetting(addr);
            Db_f_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 121;
            ds = Devices.IvaUst.GetSetting(addr);
            Db_power_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");

            addr = 122;
            ds = Devices.IvaUst.GetSetting(addr);
            Db_cosFi_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");
            #endregion iec101

            // TimeBtMin uses address 3, far outside the 102–125 range of the link settings, and is
            // built after the iec101 region closes.
            addr = 3;
            ds = Devices.IvaUst.GetSetting(addr);
            TimeBtMin_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");






            addr = 154;
            ds = Devices.IvaUst.GetSetting(addr);
            BtOff_ = new Model.ModelSetting(addr, ds.Min, ds.Max, ds.Step, ds.Divider, true, "");
            #endregion iec
        }

    }
}
