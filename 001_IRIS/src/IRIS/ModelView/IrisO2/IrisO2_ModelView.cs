/*
 * Holds display state for the O2 device screen so WPF can bind to it. A colour code read from
 * device setting 43 picks the status background image, and several setters raise change
 * notifications for the values that depend on them. UpdateSettings reads the code through the
 * global Modbus memory map and then continues with the base settings update. UpdateSettingColor
 * does the same read on demand, while the offline path reads nothing and reports success.
 */
using IRIS.Model;
using IRIS.Utilites;
using Modbus.MemoryMap;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace IRIS.ModelView.IrisO2
{
    public class IrisO2_ModelView : BaseModelView
    {
        /// <summary>
        /// Setting TypeRukzak also raises IsVisibleDiDo, so bindings re-read that flag whenever the
        /// type changes.
        /// </summary>
        public int TypeRukzak
        {
            get
            {
                return typeRukzak_;
            }
            set
            {
                typeRukzak_ = value;
                NotifyPropertyChangedNew("TypeRukzak");
                NotifyPropertyChangedNew("IsVisibleDiDo");
            }
        }
        public bool IsVisibleDiDo
        {
            get
            {
                // The getter returns false whatever TypeRukzak holds.
                return false;
            }
            set
            {
                NotifyPropertyChangedNew("IsVisibleDiDo");
            }
        }
        private int typeRukzak_;
        public Visual ShadowVisual
        {
            get
            {
                return shadowVisual_;
            }
            set
            {
                shadowVisual_ = value;
                NotifyPropertyChanged("ShadowVisual");
            }
        }
        private Visual shadowVisual_;

        public int TypeUstColor
        {
            get
            {
                return typeUstColor_;
            }
            set
            {
                typeUstColor_ = value;
                NotifyPropertyChangedNew("TypeUstColor");
                // SostBackgrountImages has no field of its own and is computed from typeUstColor_,
                // so this notification is what makes the image binding refresh.
                NotifyPropertyChanged("SostBackgrountImages");
            }
        }


        public string SostBackgrountImages
        {
            get
            {
                // Code 0 selects the yellow image, 1 green and 2 red; any other value, for example
                // 7 or a negative result of the cast, shows the disconnected image.
                switch (typeUstColor_)
                {
                    case 0: return "/Resources/Images/O2_Yellow.png";
                    case 1: return "/Resources/Images/O2_Green.png";
                    case 2: return "/Resources/Images/O2_Red.png";
                    default: return "/Resources/Images/bg_lvDatchikDisconect.svg";
                }
            }
        }

        /// <summary>
        /// Starts at 1, so the green image is shown until the first read.
        /// </summary>
        private int typeUstColor_ = 1;

        public int CurrentMenu 
        { 
            get
            {
                return currentMenu_;
            }
            set
            {
                currentMenu_ = value;
                NotifyPropertyChanged("NiceImageMargin");
            }
        }
        public Thickness NiceImageMargin
        {
            get
            {
                return new Thickness(0, 0, 0, 0);
            }
        }
        private int currentMenu_;
        #region UPDATE

        public bool IsNotLockTabItem
        {
            get
            {
                return isNotLockTabItem_;
            }
            set
            {
                isNotLockTabItem_ = value;
                NotifyPropertyChangedNew("IsNotLockTabItem");
            }
        }
        /// <summary>
        /// Starts true, so the tab item is unlocked until something sets it otherwise.
        /// </summary>
        private bool isNotLockTabItem_ = true;
        // Обновляем цвет состояния
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            Global.modbusClient.GetMemMap().GetUstObj(43);
            // The raw setting is cast to uint and then to int, so a stored 2 becomes TypeUstColor
            // 2 and shows the red image.
            uint type_ust = (uint) Global.modbusClient.GetMemMap().GetUstObj(43);
            TypeUstColor = (int)type_ust;
            return base.UpdateSettings(cancellationToken);
        }

        /// <summary>
        /// With no connection the colour is left as it is, and the update still counts as
        /// successful.
        /// </summary>
        protected override bool UpdateSettingsOffline(CancellationToken cancellationToken)
        {
            return true;
        }

        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            // Refreshing the current model only runs the base algorithm-settings update and does
            // not re-read the colour.
            base.UpdateSettingsAlg(cancellationToken);
        }

        /// <summary>
        /// Performs the same read as UpdateSettings without the base update, for callers that only
        /// need the status colour refreshed.
        /// </summary>
        public void UpdateSettingColor()
        {
            uint type_ust = (uint) Global.modbusClient.GetMemMap().GetUstObj(43);
            TypeUstColor = (int)type_ust;
        }

        #endregion
    }
}
