using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IRIS.Helpers;
using IRIS.ModelView;
using IRIS.Utilites;

namespace IRIS.Model
{
    public class DiModelSopt : Notifier
    {
        private bool DiValue_;
        private bool hasBpDo_;

        List<ObservableCollection<BitModel>> diLogic_;
        List<Setting_Model> diUserNameUsts_;
        /// <summary>
        /// номер дискретки по порядку
        /// </summary>
        int diIdx = -1;
        /// <summary>
        /// Есть или нет экранная форма для этого входа, если нет, то делаем как кнопки
        /// </summary>
        public bool HasBpDo
        {
            get { return hasBpDo_; }
        }
        public bool DiValue
        {
            get { return DiValue_; }
            set
            {
                DiValue_ = value;
                NotifyPropertyChangedNew("DiValue");
            }
        }
        string Name_ = "";
        public string DiName
        {
            get
            {
                return Name_;
            }
            set
            {
                Name_ = value;
                NotifyPropertyChangedNew("DiName");
            }
        }

        public string DiUserName
        {
            get
            {
                if (diUserNameUsts_ == null)
                {
                    return "";
                }
                // Null slots decode as 0, so the decoded array always has one integer per slot.
                int[] arr = new int[diUserNameUsts_.Count];
                for (int i = 0; i < diUserNameUsts_.Count; i++)
                {
                    arr[i] = diUserNameUsts_[i] != null ? diUserNameUsts_[i].Value : 0;
                }

                return IrisConverter.Int32ArrToStr(arr, "CP866");
            }
            set
            {
                if (diUserNameUsts_ == null)
                {
                    return;
                }
                // Text longer than the slots is truncated and shorter text zero-fills the rest.
                // For example, two encoded values written into four slots give {v0, v1, 0, 0}.
                int[] vls = IrisConverter.StrToInt32Arr(value, "CP866");
                int[] vlsu = new int[diUserNameUsts_.Count];
                int[] vlsui = new int[diUserNameUsts_.Count];

                for (int i = 0; i < vlsu.Length; i++)
                {
                    if (diUserNameUsts_[i] != null)
                    {
                        vlsu[i] = i < vls.Length ? vls[i] : 0;
                        vlsui[i] = diUserNameUsts_[i].IdUst;
                    }
                }
                // Only the first slot's authorization gates the edit. Without a delegate the edit
                // proceeds unchecked.
                if (diUserNameUsts_[0] != null && (diUserNameUsts_[0].authorization == null || diUserNameUsts_[0].authorization()))
                {
                    // Offline edits change only local Values. Online edits go out as one write
                    // with null slots filtered out by index, and local Values are updated only
                    // when that write reports success.
                    if (BaseModelView.IsOffline || Global.modbusClient.GetMemMap().SetMultipleSettingsDWords(vlsui.Where((v, k) => diUserNameUsts_[k] != null).ToArray(), vlsu.Where((v, k) => diUserNameUsts_[k] != null).ToArray()))
                    {
                        for (int i = 0; i < diUserNameUsts_.Count; i++)
                        {
                            if (diUserNameUsts_[i] != null) diUserNameUsts_[i].Value = vlsu[i];
                        }
                    }
                }
                // Notified regardless of outcome, so a rejected edit makes the bound text fall
                // back to the stored label.
                NotifyPropertyChangedNew("DiUserName");
            }
        }

        /// <summary>
        /// Flag rows or input positions beyond the table's size read as false, and the setter drops
        /// writes to them.
        /// </summary>
        private bool getDiLogicBit(int idx)
        {
            return diLogic_ != null && diLogic_.Count > idx && diLogic_[idx].Count > diIdx ? diLogic_[idx][diIdx].BitValue : false;
        }
        private void setDiLogicBit(int idx, bool val)
        {
            if (diLogic_ != null && diLogic_.Count > idx && diLogic_[idx].Count > diIdx)
            {
                diLogic_[idx][diIdx].BitValue = val;
            }
        }

        /// <summary>
        /// Включить осциллограф
        /// </summary>
        public bool ToOsc
        {
            get { return getDiLogicBit(0); }
            set
            {
                setDiLogicBit(0,value);
                NotifyPropertyChangedNew("ToOsc");
            }
        }
        public bool ToDO
        {
            get { return getDiLogicBit(1); }
            set
            {
                setDiLogicBit(1, value);
                NotifyPropertyChangedNew("ToDO");
            }
        }
        public bool ToDO1
        {
            get { return getDiLogicBit(2); }
            set
            {
                setDiLogicBit(2, value);
                NotifyPropertyChangedNew("ToDO1");
            }
        }
        public bool ToDO2
        {
            get { return getDiLogicBit(3); }
            set
            {
                setDiLogicBit(3, value);
                NotifyPropertyChangedNew("ToDO2");
            }
        }
        public bool ToDO3
        {
            get { return getDiLogicBit(4); }
            set
            {
                setDiLogicBit(4, value);
                NotifyPropertyChangedNew("ToDO3");
            }
        }
        
        /// <summary>
        /// Keeps references to the caller's lists rather than copies, so other inputs built from
        /// the same dil share the flag table.
        /// </summary>
        public DiModelSopt(int idx, string name, List<ObservableCollection<BitModel>> dil, bool hasBpDo, List<Setting_Model> diUserNameUsts)
        {
            diIdx = idx;
            Name_ = name;
            diLogic_ = dil;
            hasBpDo_ = hasBpDo;
            diUserNameUsts_ = diUserNameUsts;
        }

        /// <summary>
        /// Refreshes the bindings of all five flags after the shared table changed outside these
        /// setters.
        /// </summary>
        public void UpdateBySettings()
        {
            NotifyPropertyChanged("ToOsc");
            NotifyPropertyChanged("ToDO");
            NotifyPropertyChanged("ToDO1");
            NotifyPropertyChanged("ToDO2");
            NotifyPropertyChanged("ToDO3");
        }
    }

}
