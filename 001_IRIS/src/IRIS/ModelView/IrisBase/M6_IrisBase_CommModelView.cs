/*
 * Holds the editable communication settings of the base device for a settings screen. These cover
 * the Modbus serial link, the protocol type, the IEC101/IEC104 link parameters, the Db_ group with
 * its _rel and _rel_flag variants, a few time settings, an indication table entry and a Bluetooth
 * name. The constructor builds every ModelSetting once by looking up its register number in
 * MemoryMapDevice.IrisBaseUst and copying that register's Min, Max, Step and Divider, so the
 * limits offered to the user come from the memory map, not from this class. Each public setter
 * replaces its value and raises a change notification through the Notifier base class so that
 * bound views refresh. BlName is the only setter that acts on the device: it checks the access
 * level, may ask the BaseIrisModelView given to SetMvCommon for authorization, and then writes the
 * name through the global Modbus client.
 */
using System.Linq;
using Modbus.MemoryMap;

namespace IRIS.ModelView.IrisBase
{
    /// <summary>
    /// Derives from Model.Notifier, which supplies both notification methods the setters call. The
    /// Modbus link, indication, Qwer and BlName properties use NotifyPropertyChanged, while
    /// IsNeedApplySettings101, the IEC settings and the Db_ settings use NotifyPropertyChangedNew;
    /// a new property should follow the group it joins.
    /// </summary>
    public class M6_IrisBase_CommModelView : Model.Notifier
    {
        /// <summary>
        /// The constructor never assigns this, so it starts as false; only the
        /// IsNeedApplySettings101 property writes it.
        /// </summary>
        bool IsNeedApplySettings101_;

        /// <summary>
        /// Backing fields for the IEC and Db_ settings. Each one is assigned once in the
        /// constructor from its own register and afterwards only through its property. The Modbus
        /// link and indication fields are declared further down but are filled by the same
        /// constructor.
        /// </summary>
        Model.ModelSetting BtOff_, BgPeriodSynch_, TimeSynch_, TimeBtMin_, ChAddr_, AsduAddr_, ChLen_, AsduLen_, AcceptTimeout_, RepeatTimeout_, CotLen_,
            IoaLen_, Aos101Type_, UseSingleCharACK_, ClearBufFlag_, LinkTimeout_, UseSpontaneous_,
            Db_i_, Db_i_rel_, Db_u_, Db_u_rel_, Db_f_, Db_f_rel_, Db_power_, Db_power_rel_, Db_cosFi_, Db_cosFi_rel_,
            Db_i_rel_flag_, Db_u_rel_flag_, Db_f_rel_flag_, Db_power_rel_flag_, Db_cosfi_rel_flag_;

        /// <summary>
        /// Builds every ModelSetting eagerly, so views can bind to non-null settings straight after
        /// construction. No block reads a value produced by another block, and the blocks do not
        /// follow register order, so blocks can be reordered or added without side effects.
        /// </summary>
        public M6_IrisBase_CommModelView() 
        {
            {// IEC101 IEC104
                // The same reg and ust locals are reused by every block. When you copy a block,
                // change the number and the target field together, because the number is both the
                // lookup key and the register stored in the new ModelSetting. For example, reg =
                // 114 fetches the descriptor of register 114 and creates AddresMb_ with register
                // 114 and that descriptor's Min, Max, Step and Divider.
                int reg = 114;
                MemoryMapDevice.SettingsNew ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                // AddresMb_, SpeedMb_, Parity_ and StopBits_ are built first even though their
                // fields are declared near the end of the class. Field declaration order in C#
                // does not matter to the constructor.
                AddresMb_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 115;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                SpeedMb_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 116;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Parity_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 117;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                StopBits_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 99;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                TypeProtocol_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 118;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                ChAddr_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 119;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                AsduAddr_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 120;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                ChLen_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 121;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                AsduLen_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 124;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                AcceptTimeout_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 125;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                RepeatTimeout_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 122;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                CotLen_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 123;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                IoaLen_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 134;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Aos101Type_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 135;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                BgPeriodSynch_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 136;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                TimeSynch_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 126;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                UseSingleCharACK_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                // Register 241 and the run from 243 to 252 below lie above the 114 to 136 range
                // used by most link settings. Register 242 is not read by this class.
                reg = 241;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                ClearBufFlag_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 127;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                LinkTimeout_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 128;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                UseSpontaneous_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 129;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_i_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 130;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_u_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 131;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_f_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 132;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_power_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 133;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_cosFi_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                // The five _rel settings take registers 243 to 247 and the five _rel_flag settings
                // take 248 to 252, both in the order i, u, f, power, cosFi. A _rel setting and its
                // flag are therefore five registers apart: for example, Db_f_rel_ uses 245 and
                // Db_f_rel_flag_ uses 250.
                reg = 243;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_i_rel_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 244;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_u_rel_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 245;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_f_rel_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 246;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_power_rel_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 247;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_cosFi_rel_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 248;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_i_rel_flag_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 249;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_u_rel_flag_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 250;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_f_rel_flag_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 251;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_power_rel_flag_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 252;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                Db_cosfi_rel_flag_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                // TimeBtMin_ uses register 3 and BtOff_ uses register 229, far from the other
                // registers here. Both are still built in the same way and exposed with
                // NotifyPropertyChangedNew.
                reg = 3;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                TimeBtMin_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                reg = 229;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                BtOff_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider);

                // таблица индикации
                reg = 100;
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(reg);
                // This is the only setting that passes a sixth argument, false, to the
                // ModelSetting constructor. What that argument does lies inside ModelSetting, so
                // keep it when editing this line.
                IndicationModule_ = new Model.ModelSetting(reg, ust.Min, ust.Max, ust.Step, ust.Divider, false);
                // Register 101 is written as a literal twice instead of going through reg, which
                // still holds 100 at this point. Moving this setting to another register means
                // editing both occurrences.
                ust = MemoryMapDevice.IrisBaseUst.GetSetting(101);
                IndicationClientModbusAddr_ = new Model.ModelSetting(101, ust.Min, ust.Max, ust.Step, ust.Divider);
            }
        }

        /// <summary>
        /// Notifies on every assignment, even when the new value equals the old one. The same holds
        /// for every setter in this class, because none of them compares values before raising the
        /// change.
        /// </summary>
        public bool IsNeedApplySettings101
        {
            get => IsNeedApplySettings101_;
            set
            {
                IsNeedApplySettings101_ = value;
                NotifyPropertyChangedNew("IsNeedApplySettings101");
            }
        }

        /// <summary>
        /// Like each ModelSetting property that follows, the setter swaps the whole object and
        /// notifies under the property's own name. The string must match the property name exactly,
        /// or bound views will not refresh.
        /// </summary>
        public Model.ModelSetting BtOff
        {
            get => BtOff_;
            set
            {
                BtOff_ = value;
                NotifyPropertyChangedNew("BtOff");
            }
        }
    
        public Model.ModelSetting BgPeriodSynch
        {
            get => BgPeriodSynch_;
            set
            {
                BgPeriodSynch_ = value;
                NotifyPropertyChangedNew("BgPeriodSynch");
            }
        }

        public Model.ModelSetting TimeSynch
        {
            get => TimeSynch_;
            set
            {
                TimeSynch_ = value;
                NotifyPropertyChangedNew("TimeSynch");
            }
        }

        public Model.ModelSetting TimeBtMin
        {
            get => TimeBtMin_;
            set
            {
                TimeBtMin_ = value;
                NotifyPropertyChangedNew("TimeBtMin");
            }
        }

        public Model.ModelSetting ChAddr
        {
            get => ChAddr_;
            set
            {
                ChAddr_ = value;
                NotifyPropertyChangedNew("ChAddr");
            }
        }

        public Model.ModelSetting AsduAddr
        {
            get => AsduAddr_;
            set
            {
                AsduAddr_ = value;
                NotifyPropertyChangedNew("AsduAddr");
            }
        }

        public Model.ModelSetting ChLen
        {
            get => ChLen_;
            set
            {
                ChLen_ = value;
                NotifyPropertyChangedNew("ChLen");
            }
        }

        public Model.ModelSetting AsduLen
        {
            get => AsduLen_;
            set
            {
                AsduLen_ = value;
                NotifyPropertyChangedNew("AsduLen");
            }
        }

        public Model.ModelSetting AcceptTimeout
        {
            get => AcceptTimeout_;
            set
            {
                AcceptTimeout_ = value;
                NotifyPropertyChangedNew("AcceptTimeout");
            }
        }

        public Model.ModelSetting RepeatTimeout
        {
            get => RepeatTimeout_;
            set
            {
                RepeatTimeout_ = value;
                NotifyPropertyChangedNew("RepeatTimeout");
            }
        }

        public Model.ModelSetting CotLen
        {
            get => CotLen_;
            set
            {
                CotLen_ = value;
                NotifyPropertyChangedNew("CotLen");
            }
        }

        public Model.ModelSetting IoaLen
        {
            get => IoaLen_;
            set
            {
                IoaLen_ = value;
                NotifyPropertyChangedNew("IoaLen");
            }
        }

        public Model.ModelSetting Aos101Type
        {
            get => Aos101Type_;
            set
            {
                Aos101Type_ = value;
                NotifyPropertyChangedNew("Aos101Type");
            }
        }

        public Model.ModelSetting UseSingleCharACK
        {
            get => UseSingleCharACK_;
            set
            {
                UseSingleCharACK_ = value;
                NotifyPropertyChangedNew("UseSingleCharACK");
            }
        }

        public Model.ModelSetting ClearBufFlag
        {
            get => ClearBufFlag_;
            set
            {
                ClearBufFlag_ = value;
                NotifyPropertyChangedNew("ClearBufFlag");
            }
        }

        public Model.ModelSetting LinkTimeout
        {
            get => LinkTimeout_;
            set
            {
                LinkTimeout_ = value;
                NotifyPropertyChangedNew("LinkTimeout");
            }
        }

        public Model.ModelSetting UseSpontaneous
        {
            get => UseSpontaneous_;
            set
            {
                UseSpontaneous_ = value;
                NotifyPropertyChangedNew("UseSpontaneous");
            }
        }

        
    public Model.ModelSetting Db_i
    {
        get => Db_i_;
        set
        {
            Db_i_ = value;
                NotifyPropertyChangedNew("Db_i");
        }
    }
    
        /// <summary>
        /// Each _rel setting has a matching _rel_flag setting further down. The class keeps them as
        /// independent properties and never copies or checks one against the other.
        /// </summary>
        public Model.ModelSetting Db_i_rel
        {
            get => Db_i_rel_;
            set
            {
                Db_i_rel_ = value;
                NotifyPropertyChangedNew("Db_i_rel");
            }
        }
    
        public Model.ModelSetting Db_u
        {
            get => Db_u_;
            set
            {
                Db_u_ = value;
                NotifyPropertyChangedNew("Db_u");
            }
        }
    
        public Model.ModelSetting Db_u_rel
        {
            get => Db_u_rel_;
            set
            {
                Db_u_rel_ = value;
                NotifyPropertyChangedNew("Db_u_rel");
            }
        }
    
        public Model.ModelSetting Db_f
        {
            get => Db_f_;
            set
            {
                Db_f_ = value;
                NotifyPropertyChangedNew("Db_f");
            }
        }
    
        public Model.ModelSetting Db_f_rel
        {
            get => Db_f_rel_;
            set
            {
                Db_f_rel_ = value;
                NotifyPropertyChangedNew("Db_f_rel");
            }
        }
    
        public Model.ModelSetting Db_power
        {
            get => Db_power_;
            set
            {
                Db_power_ = value;
                NotifyPropertyChangedNew("Db_power");
            }
        }
    
        public Model.ModelSetting Db_power_rel
        {
            get => Db_power_rel_;
            set
            {
                Db_power_rel_ = value;
                NotifyPropertyChangedNew("Db_power_rel");
            }
        }
    
        public Model.ModelSetting Db_cosFi
        {
            get => Db_cosFi_;
            set
            {
                Db_cosFi_ = value;
                NotifyPropertyChangedNew("Db_cosFi");
            }
        }
    
        public Model.ModelSetting Db_cosFi_rel
        {
            get => Db_cosFi_rel_;
            set
            {
                Db_cosFi_rel_ = value;
                NotifyPropertyChangedNew("Db_cosFi_rel");
            }
        }
    
        /// <summary>
        /// The flag properties hold full ModelSetting objects with their own register and limits,
        /// not bool values. A view therefore reads a flag through its ModelSetting, just as it
        /// reads any other setting here.
        /// </summary>
        public Model.ModelSetting Db_i_rel_flag
        {
            get => Db_i_rel_flag_;
            set
            {
                Db_i_rel_flag_ = value;
                NotifyPropertyChangedNew("Db_i_rel_flag");
            }
        }
    
        public Model.ModelSetting Db_u_rel_flag
        {
            get => Db_u_rel_flag_;
            set
            {
                Db_u_rel_flag_ = value;
                NotifyPropertyChangedNew("Db_u_rel_flag");
            }
        }
    
        public Model.ModelSetting Db_f_rel_flag
        {
            get => Db_f_rel_flag_;
            set
            {
                Db_f_rel_flag_ = value;
                NotifyPropertyChangedNew("Db_f_rel_flag");
            }
        }
    
        public Model.ModelSetting Db_power_rel_flag
        {
            get => Db_power_rel_flag_;
            set
            {
                Db_power_rel_flag_ = value;
                NotifyPropertyChangedNew("Db_power_rel_flag");
            }
        }
    
        public Model.ModelSetting Db_cosfi_rel_flag
        {
            get => Db_cosfi_rel_flag_;
            set
            {
                Db_cosfi_rel_flag_ = value;
                NotifyPropertyChangedNew("Db_cosfi_rel_flag");
            }
        }

        /// <summary>
        /// Qwer is a plain int rather than a register-backed ModelSetting. The constructor leaves
        /// it at 0, and nothing in this class ties it to a register.
        /// </summary>
        int qwer_;
        public int Qwer
        {
            get => qwer_;
            set
            {
                qwer_ = value;
                NotifyPropertyChanged("Qwer");
            }
        }

        /// <summary>
        /// These fields are declared here but filled at the top of the constructor from registers
        /// 114 to 117 and 99.
        /// </summary>
        Model.ModelSetting AddresMb_, SpeedMb_, Parity_, StopBits_, TypeProtocol_;
        public Model.ModelSetting AddresMb
        {
            get => AddresMb_;
            set
            {
                AddresMb_ = value;
                NotifyPropertyChanged("AddresMb");
            }
        }
        public Model.ModelSetting SpeedMb
        {
            get => SpeedMb_;
            set
            {
                SpeedMb_ = value;
                NotifyPropertyChanged("SpeedMb");
            }
        }
        public Model.ModelSetting Parity
        {
            get => Parity_;
            set
            {
                Parity_ = value;
                NotifyPropertyChanged("Parity");
            }
        }
        public Model.ModelSetting StopBits
        {
            get => StopBits_;
            set
            {
                StopBits_ = value;
                NotifyPropertyChanged("StopBits");
            }
        }
        public Model.ModelSetting TypeProtocol
        {
            get => TypeProtocol_;
            set
            {
                TypeProtocol_ = value;
                NotifyPropertyChanged("TypeProtocol");
            }
        }

        /// <summary>
        /// The constructor does not set BlName_, so it stays null until SetBlName or the BlName
        /// setter assigns it.
        /// </summary>
        string BlName_;
        public string BlName
        {
            get => BlName_;
            set
            {
                // A GetAccess result above 0 lets the write go ahead directly. A result of 0 or
                // below sends the edit through the authorization step before anything is stored.
                if (!(Global.modbusClient.GetMemMap().GetAccess() > 0))
                {//М6 - нет доступа  только чтение
                    // A false result from startAuthorization stops the write, and a true result
                    // lets it continue. If SetMvCommon has not been called, irisModelView is null
                    // and the ?. yields null. Because null == false is false, the name is then
                    // written without asking.
                    if (irisModelView?.startAuthorization() == false)
                    {//сработал водопад (нет пин кода)
                        // Raising the notification while BlName_ still holds the old name makes a
                        // two-way bound view read that old name back, which undoes the rejected
                        // edit on screen.
                        NotifyPropertyChanged("BlName");
                        return;
                    }
                }
                
                //М6- есть доступ , или водопад сработал и нашли пин,есличел не ошибся
                BlName_ = value;
                // The name is stored locally before it is sent through the memory map. If
                // SetBluetothName throws, BlName_ already holds the new name, but the notification
                // on the next line is skipped.
                Global.modbusClient.GetMemMap().SetBluetothName(BlName_);
                NotifyPropertyChanged("BlName");
            }
        }

        Model.ModelSetting IndicationModule_;
        public Model.ModelSetting IndicationModule
        {
            get => IndicationModule_;
            set
            {
                IndicationModule_ = value;
                NotifyPropertyChanged("IndicationModule");
            }
        }

        Model.ModelSetting IndicationClientModbusAddr_;
        public Model.ModelSetting IndicationClientModbusAddr
        {
            get => IndicationClientModbusAddr_;
            set
            {
                IndicationClientModbusAddr_ = value;
                NotifyPropertyChanged("IndicationClientModbusAddr");
            }
        }

        /// <summary>
        /// Sets the name and notifies without the access check and without SetBluetothName, unlike
        /// the BlName setter. Calling it therefore changes only what this object shows; nothing is
        /// sent to the device.
        /// </summary>
        public void SetBlName(string name)
        {
            BlName_ = name;
            NotifyPropertyChanged("BlName");
        }

        /// <summary>
        /// Assigned only through SetMvCommon and read only by the BlName setter, which calls
        /// startAuthorization on it when access is missing.
        /// </summary>
        BaseIrisModelView irisModelView;
        /// <summary>
        /// Replaces any earlier reference. Passing null puts the BlName setter into the null case
        /// described there, where names are written without authorization.
        /// </summary>
        public void SetMvCommon(BaseIrisModelView irisModel)
        {
            irisModelView = irisModel;
        }

    }
}
