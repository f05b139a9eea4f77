/*
 * Provides bindable view-models for discrete inputs: state, name, a user-editable label and
 * per-input logic flags, with setters raising change notifications. DiModel2 and DiModelIrisDin
 * keep no flag values of their own. They read and write entry diIdx of each row in a shared List
 * of ObservableCollection<BitModel>, so one table serves many inputs. DiModel2 stores its label as
 * CP866-encoded integers across Setting_Model slots and writes edits to the device through the
 * modbus memory map before changing local values. DiModel and DiModuleModelIrisDin are plain
 * name/value and grouping holders. UpdateBySettings must be called after the shared bits change
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IRIS.Helpers;
using IRIS.ModelView;
using IRIS.Utilites;

namespace IRIS.Model
{
    /// <summary>
    /// One discrete input whose logic flags live in the shared bit table and whose user label is
    /// spread over several Setting_Model slots.
    /// </summary>
    public class DiModel2 : Notifier
    {
        private bool DiValue_;
        /// <summary>
        /// Set only by the constructor and exposed read-only through HasBpDo.
        /// </summary>
        private bool hasBpDo_;

        List<ObservableCollection<BitModel>> diLogic_;
        /// <summary>
        /// Ordered slots that together hold the user label, one encoded integer per slot Value.
        /// Null slots read as 0 and are skipped on write.
        /// </summary>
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
                // Without label slots the label reads as an empty string and no conversion is
                // attempted.
                if (diUserNameUsts_ == null)
                {
                    return "";
                }
                // Collects each slot's Value in order, with a null slot contributing 0, then
                // decodes the array as CP866 text through IrisConverter. For example, three slots
                // with the middle one null give {v0, 0, v2}.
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
                // Encodes the new text into integers with the CP866 code page and keeps only as
                // many as there are slots. Missing positions become 0, so shorter text clears the
                // remaining slots and longer text is cut off.
                int[] vls = IrisConverter.StrToInt32Arr(value, "CP866");
                int[] vlsu = new int[diUserNameUsts_.Count];
                int[] vlsui = new int[diUserNameUsts_.Count];

                // Builds parallel arrays of values and setting ids by slot position. A null slot
                // leaves 0 in both arrays, and that entry is removed before sending.
                for (int i = 0; i < vlsu.Length; i++)
                {
                    if (diUserNameUsts_[i] != null)
                    {
                        vlsu[i] = i < vls.Length ? vls[i] : 0;
                        vlsui[i] = diUserNameUsts_[i].IdUst;
                    }
                }
                // The password check of the first slot gates the whole label. A null authorization
                // delegate means no check is made.
                if (diUserNameUsts_[0] != null && (diUserNameUsts_[0].authorization == null || diUserNameUsts_[0].authorization()))
                {
                    // Offline, the values are only stored locally. Online, they are sent in one
                    // multi-setting write, and local Values change only if that call returns true.
                    // The Where filters drop null slots by index so ids and values stay paired:
                    // slots {a, null, c} send ids {a.IdUst, c.IdUst} with values {v0, v2}.
                    if (BaseModelView.IsOffline || Global.modbusClient.GetMemMap().SetMultipleSettingsDWords(vlsui.Where((v, k) => diUserNameUsts_[k] != null).ToArray(), vlsu.Where((v, k) => diUserNameUsts_[k] != null).ToArray()))
                    {
                        for (int i = 0; i < diUserNameUsts_.Count; i++)
                        {
                            if (diUserNameUsts_[i] != null)
                            {
                                diUserNameUsts_[i].Value = vlsu[i];
                            }
                        }
                    }
                }
                // Raised even when authorization or the device write fails, so bindings re-read
                // the getter and show the stored label rather than the rejected text.
                NotifyPropertyChangedNew("DiUserName");
            }
        }

        /// <summary>
        /// Returns false when the table is null, has no row idx, or that row has no entry at diIdx.
        /// For example, getDiLogicBit(3) reads diLogic_[3][diIdx].
        /// </summary>
        private bool getDiLogicBit(int idx )
        {
            return diLogic_ != null && diLogic_.Count > idx && diLogic_[idx].Count > diIdx ? diLogic_[idx][diIdx].BitValue : false;
        }
        /// <summary>
        /// Uses the same bounds checks as getDiLogicBit. An out-of-range write is dropped, yet the
        /// calling property setter still raises its notification.
        /// </summary>
        private void setDiLogicBit(int idx,bool val)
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
                setDiLogicBit(0, value);
                NotifyPropertyChangedNew("ToOsc");
            }
        }
        public bool ToMax
        {
            get { return getDiLogicBit(1); }
            set
            {
                setDiLogicBit(1, value);
                NotifyPropertyChangedNew("ToMax");
            }
        }
        public bool ToDO
        {
            get { return getDiLogicBit(2); }
            set
            {
                setDiLogicBit(2, value);
                NotifyPropertyChangedNew("ToDO");
            }
        }
        public bool ToDO1
        {
            get { return getDiLogicBit(3); }
            set
            {
                setDiLogicBit(3, value);
                NotifyPropertyChangedNew("ToDO1");
            }
        }
        public bool ToDO2
        {
            get { return getDiLogicBit(4); }
            set
            {
                setDiLogicBit(4, value);
                NotifyPropertyChangedNew("ToDO2");
            }
        }
        public bool ToDO3
        {
            get { return getDiLogicBit(5); }
            set
            {
                setDiLogicBit(5, value);
                NotifyPropertyChangedNew("ToDO3");
            }
        }

        /// <summary>
        /// Stores references only, so the caller's dil and diUserNameUsts lists stay shared and
        /// later changes to them are seen here.
        /// </summary>
        public DiModel2(int idx, string name, List<ObservableCollection<BitModel>> dil, bool hasBpDo, List<Setting_Model> diUserNameUsts)
        {
            diIdx = idx;
            Name_ = name;
            diLogic_ = dil;
            hasBpDo_ = hasBpDo;
            diUserNameUsts_ = diUserNameUsts;
        }

        /// <summary>
        /// Raises notifications for every flag property without touching the bits. Use it after the
        /// shared BitModel table is updated directly, because such updates bypass this object's
        /// setters and bindings would otherwise show stale flags.
        /// </summary>
        public void UpdateBySettings()
        {
            NotifyPropertyChanged("ToOsc");
            NotifyPropertyChanged("ToMax");
            NotifyPropertyChanged("ToDO");
            NotifyPropertyChanged("ToDO1");
            NotifyPropertyChanged("ToDO2");
            NotifyPropertyChanged("ToDO3");
        }
    }


    /// <summary>
    /// Plain notifying name and state of a discrete input, with no logic flags or label storage.
    /// </summary>
    public class DiModel:Notifier
    {
        private bool DiValue_;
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
        public DiModel()
        {

        }
    }
    /// <summary>
    /// Groups the input view-models of one module under a display name. Replacing DiModels
    /// notifies, but changes inside the collection rely on the collection's own events.
    /// </summary>
    public class DiModuleModelIrisDin:Notifier
    {
        string name;
        /// <summary>
        /// Имя модуля
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                NotifyPropertyChangedNew("Name");
            }
        }
        ObservableCollection<DiModelIrisDin> diModels;
        /// <summary>
        /// Контролы Входов модуля
        /// </summary>
        public ObservableCollection<DiModelIrisDin> DiModels
        {
            get
            {
                return diModels;
            }
            set
            {
                diModels = value;
                NotifyPropertyChangedNew("DiModels");
            }
        }
    }
    /// <summary>
    /// Variant of DiModel2 with ten logic flags and two screen-form flags. Its user label is a
    /// single Setting_Model exposed for binding rather than being encoded and written here.
    /// </summary>
    public class DiModelIrisDin : Notifier
    {
        private bool DiValue_;
        /// <summary>
        /// Per-form availability flags: element 0 backs HasBpDo and element 1 backs HasBpDo2. A
        /// null or too short array reads as false.
        /// </summary>
        private bool [] hasBpDo_;
        
        List<ObservableCollection<BitModel>> diLogic_;
        private Setting_Model diUserNameUst_;
        /// <summary>
        /// номер дискретки по порядку
        /// </summary>
        int diIdx = -1;
        /// <summary>
        /// Есть или нет экранная форма для этого входа, если нет, то делаем как кнопки
        /// </summary>
        public bool HasBpDo
        {
            get 
            {
                if (hasBpDo_ == null || hasBpDo_.Count() <= 0)
                {
                    return false;
                }
                return hasBpDo_[0];
            }
        }
        /// <summary>
        /// Есть или нет экранная форма для этого входа, если нет, то делаем как кнопки
        /// </summary>
        public bool HasBpDo2
        {
            get
            {
                if (hasBpDo_ == null || hasBpDo_.Count() <= 1)
                {
                    return false;
                }
                return hasBpDo_[1];
            }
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
        /// <summary>
        /// Имя входа
        /// </summary>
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


        public Setting_Model DiUserNameUst
        {
            get { return diUserNameUst_; }
            set {
                // Notifies only when a different Setting_Model instance is assigned. Changes to
                // the Value of the same instance are not reported through this property.
                if(diUserNameUst_ !=value)
                {
                    diUserNameUst_ = value;
                    NotifyPropertyChangedNew("DiUserNameUst");
                }
            }
        }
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
                setDiLogicBit(0, value);
                NotifyPropertyChangedNew("ToOsc");
            }
        }
        public bool ToMax
        {
            get { return getDiLogicBit(1); }
            set
            {
                setDiLogicBit(1, value);
                NotifyPropertyChangedNew("ToMax");
            }
        }
        public bool ToDO
        {
            get { return getDiLogicBit(2); }
            set
            {
                setDiLogicBit(2, value);
                NotifyPropertyChangedNew("ToDO");
            }
        }
        public bool ToDO1
        {
            get { return getDiLogicBit(3); }
            set
            {
                setDiLogicBit(3, value);
                NotifyPropertyChangedNew("ToDO1");
            }
        }
        public bool ToDO2
        {
            get { return getDiLogicBit(4); }
            set
            {
                setDiLogicBit(4, value);
                NotifyPropertyChangedNew("ToDO2");
            }
        }
        public bool ToDO3
        {
            get { return getDiLogicBit(5); }
            set
            {
                setDiLogicBit(5, value);
                NotifyPropertyChangedNew("ToDO3");
            }
        }
        public bool ToDO4
        {
            get { return getDiLogicBit(6); }
            set
            {
                setDiLogicBit(6, value);
                NotifyPropertyChangedNew("ToDO4");
            }
        }
        public bool ToDO5
        {
            get { return getDiLogicBit(7); }
            set
            {
                setDiLogicBit(7, value);
                NotifyPropertyChangedNew("ToDO5");
            }
        }
        public bool ToDO6
        {
            get { return getDiLogicBit(8); }
            set
            {
                setDiLogicBit(8, value);
                NotifyPropertyChangedNew("ToDO6");
            }
        }
        public bool ToDO7
        {
            get { return getDiLogicBit(9); }
            set
            {
                setDiLogicBit(9, value);
                NotifyPropertyChangedNew("ToDO7");
            }
        }

        /// <summary>
        /// Keeps the caller's hasBpDo array and dil list by reference, so changes the caller makes
        /// to them show through HasBpDo, HasBpDo2 and the flag getters.
        /// </summary>
        public DiModelIrisDin(int idx, string name, List<ObservableCollection<BitModel>> dil, bool[] hasBpDo, Setting_Model diUserNameUst)
        {
            diIdx = idx;
            Name_ = name;
            diLogic_ = dil;
            hasBpDo_ = hasBpDo;
            diUserNameUst_ = diUserNameUst;
        }
        /// <summary>
        /// Комманда обновить биты существующие
        /// </summary>
        public void UpdateBySettings()
        {
            // Covers all ten flag rows, 0 to 9, in the same order as the properties.
            NotifyPropertyChanged("ToOsc");
            NotifyPropertyChanged("ToMax");
            NotifyPropertyChanged("ToDO");
            NotifyPropertyChanged("ToDO1");
            NotifyPropertyChanged("ToDO2");
            NotifyPropertyChanged("ToDO3");
            NotifyPropertyChanged("ToDO4");
            NotifyPropertyChanged("ToDO5");
            NotifyPropertyChanged("ToDO6");
            NotifyPropertyChanged("ToDO7");
        }
    }
}
