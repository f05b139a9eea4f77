/*
 * Shows one device's screen colour, backpack type and update lock to bound views, reading each of
 * them from the shared Modbus memory map. UpdateSettings runs on each refresh and reads settings
 * slot 43, the backpack type and register 547. It passes each value through its property so that
 * change notifications fire, then defers to the base class. The offline path only forces backpack
 * type 2. The colour picks a background image, and the backpack type decides whether DI/DO
 * controls are shown.
 */
using IRIS.Model;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System.Threading;
using System.Windows.Media;

namespace IRIS.ModelView.IrisNinja
{
    public class IrisNinja_ModelView : BaseModelView
    {
		/// <summary>
		/// Backpack type as the device reports it; GetTypeRukzakAuto writes into this field
		/// directly by reference.
		/// </summary>
		private int typeRukzak_ = 0;
        private bool isUpdatable = true;
        private int typeUstColor_ = 1;
        private bool isNotLockTabItem_ = true;
        private Visual shadowVisual_;
        public int TypeRukzak
        {
            get => typeRukzak_;
            set
            {
                typeRukzak_ = value;
                NotifyPropertyChangedNew(nameof(TypeRukzak));
                // IsVisibleDiDo is computed from this field, so its binding must re-read as well.
                NotifyPropertyChangedNew(nameof(IsVisibleDiDo));
            }
        }
        public bool IsVisibleDiDo 
        {
			get
			{ 
				// Types 0 and 1 hide the DI/DO controls; any other value, such as the 2 set
				// offline, shows them.
				if (typeRukzak_ == 0 || typeRukzak_ == 1) 
					return false;
				else 
					return true;
            }
            // Assigned values are ignored; setting only re-raises the notification so that the
            // view re-reads the getter.
            set => NotifyPropertyChangedNew(nameof(IsVisibleDiDo));
        }
		public bool IsUpdatable
		{
            get => isUpdatable;
            set
            {
                // Notifies only on a real change, so repeated refreshes with the same register
                // value raise no events.
                if (isUpdatable != value)
                {
                    isUpdatable = value;
                    NotifyPropertyChangedNew(nameof(IsUpdatable));
                }
            }
        }
        public Visual ShadowVisual {
            get => shadowVisual_;
            set
            {
                shadowVisual_ = value;
                NotifyPropertyChanged(nameof(ShadowVisual));
            }
        }
        public int TypeUstColor
        {
            get => typeUstColor_;
            set
            {
                typeUstColor_ = value;
                NotifyPropertyChangedNew(nameof(TypeUstColor));
                // The background image is derived from this value, so its binding is refreshed
                // too.
                NotifyPropertyChanged(nameof(SostBackgrountImages));
            }
        }
        public string SostBackgrountImages
        {
            get
            {
                // The mapping does not follow the file-name order: 0 gives I-1, 1 gives I-3 and 2
                // gives I-2. Any other value, such as -1 or 3, falls back to the disconnected SVG.
                if (typeUstColor_ == 0)
                {
                    return @"/Resources/Images/I-1.png";
                }
                else if (typeUstColor_ == 1)
                {
                    return @"/Resources/Images/I-3.png";
                }
                else if (typeUstColor_ == 2)
                {
                    return @"/Resources/Images/I-2.png";
                }
                else
                {
                    return @"/Resources/Images/bg_lvDatchikDisconect.svg";
                }
            }
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstObj(43); // Цвет экрана
            // The stored object is unboxed as uint and then converted to int before it reaches the
            // colour property.
            TypeUstColor = (int)(uint)Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstObj(43);
            // The helper fills the backing field through ref, which skips the setter; reassigning
            // it through TypeRukzak raises the type and DI/DO visibility notifications.
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetTypeRukzakAuto(ref typeRukzak_);
            TypeRukzak = typeRukzak_;
            ushort[] data = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadRegisters(547, 1); // 1 - контроллер в ПО, 0 - любое другое состояние 
            // A null or empty read leaves IsUpdatable at its previous value.
            if(data != null && data.Length > 0)
            {
                // Only a register value of exactly 1 locks updating; 0 or any other value unlocks
                // it.
                if (data[0] == 1)
                    IsUpdatable = false;
                else
                    IsUpdatable = true;
			}
			return base.UpdateSettings(cancellationToken);
		}
		protected override bool UpdateSettingsOffline(CancellationToken cancellationToken)
		{
			// With no device, type 2 is assumed, which makes the DI/DO controls visible.
			TypeRukzak = 2;
			return true;
		}

		public override void UpdateCurrentModel(CancellationToken cancellationToken)
		{
			// Delegates entirely to the base class's UpdateSettingsAlg.
			base.UpdateSettingsAlg(cancellationToken);
		}
		public void UpdateSettingColor()
        {
            // Rereads only the colour from slot 43 and leaves the backpack type and update lock
            // untouched.
            TypeUstColor = (int)(uint)Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstObj(43);
        }

        public bool IsNotLockTabItem
        {
            get => isNotLockTabItem_;
            set
            {
                isNotLockTabItem_ = value;
                NotifyPropertyChangedNew(nameof(IsNotLockTabItem));
            }
        }
    }
}
