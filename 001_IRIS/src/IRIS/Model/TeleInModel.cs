/*
 * Describes one input entry in a list, with a fixed Name and a Setting_Model in NameByUser. Its
 * address is BaseAddr + Idx, shown in decimal or, with addrWithHex, as hex followed by decimal.
 * For example, base 0x100 with Idx 5 gives "0x105 (261)".
 */
namespace IRIS.Model
{
    public class TeleInModel : Notifier
    {
        private bool addrWithHex = false;

        public uint BaseAddr { get; set; }
        public uint Idx { get; set; }

        public string Address
        {
            get
            {
                if (addrWithHex)
                {
                    return string.Format("0x{0:X} ({1})", BaseAddr + Idx, BaseAddr + Idx);
                }
                else
                {
                    return string.Format("{0}", BaseAddr + Idx);
                }
            }
        }

        public string Name { get; set; }
        public Setting_Model NameByUser { get; set; }

        public TeleInModel(uint baseAddr, uint idx, string name, Setting_Model nameByUser, bool addrWithHex_ = false)
        {
            BaseAddr = baseAddr;
            Idx = idx;
            Name = name;
            NameByUser = nameByUser;
            addrWithHex = addrWithHex_;
        }
    }
}
