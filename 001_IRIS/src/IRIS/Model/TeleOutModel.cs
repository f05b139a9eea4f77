/*
 * Describes one output entry of a TeleOutput group: its displayed address, a bindable list of
 * output bindings and the selected binding. BaseAddr is copied from the group at construction, and
 * the group itself is kept to pick the address step.
 */
using Configuration;
using IRIS.ModelView;
using System.Collections.ObjectModel;

namespace IRIS.Model
{
    public class TeleOutModel : Notifier
    {
        private bool addrWithHex = false;

        public uint BaseAddr { get; set; }
        public uint Idx { get; set; }

        TeleOutput.TeleOutputGroupInfo teleOutputGroup_;
        public TeleOutput.TeleOutputGroupInfo TeleOutputGroup
        {
            get
            {
                return teleOutputGroup_;
            }
        }

        public string Address
        {
            get
            {
                uint addr;
                // MB_ANALOG entries take two address units each, so BaseAddr 1000 with Idx 3 gives
                // 1006, while other groups give 1003. With addrWithHex, 1006 shows as "0x3EE
                // (1006)".
                if (teleOutputGroup_.Group == TeleOutput.OutGroups.MB_ANALOG)
                {
                    addr = BaseAddr + 2 * Idx;
                }
                else
                {
                    addr = BaseAddr + Idx;
                }
                if (addrWithHex)
                {
                    return string.Format("0x{0:X} ({1})", addr, addr);
                }
                else
                {
                    return string.Format("{0}", addr);
                }
            }
        }

        /// <summary>
        /// Starts empty; the property setter below replaces the whole collection and notifies.
        /// </summary>
        ObservableCollection<FlOutputBindingModel> flOutputsBindingList = new ObservableCollection<FlOutputBindingModel>();

        FlOutputBindingModel flSelectedOutput;

        public TeleOutModel(TeleOutput.TeleOutputGroupInfo g, uint idx, bool addrWithHex_ = false)
        {
            teleOutputGroup_ = g;
            // Later changes to BaseAddr affect only the address text, not the group.
            BaseAddr = g.BaseAddr;
            Idx = idx;
            addrWithHex = addrWithHex_;
        }

        public ObservableCollection<FlOutputBindingModel> FlOutputsBindingList
        {
            get
            {
                return flOutputsBindingList;
            }
            set
            {
                flOutputsBindingList = value;
                NotifyPropertyChangedNew("FlOutputsBindingList");
            }
        }
        public FlOutputBindingModel FlSelectedOutput
        {
            get
            {
                return flSelectedOutput;
            }
            set
            {
                flSelectedOutput = value;
                NotifyPropertyChangedNew("FlSelectedOutput");
            }
        }
    }
}
