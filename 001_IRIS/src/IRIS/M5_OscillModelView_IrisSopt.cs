/*
 * Keeps protection signs and the list of oscillograms stored on the device in step with Modbus
 * reads. The constructor wraps five device settings and calls ReinitSettings, which builds the two
 * sign lists. Update then reads registers to fill each sign's live values and trip state and the
 * recording duration, and rebuilds OscillsInfo from the device's list. After that,
 * UpdateOscIsDownloadedFlag marks the rows already saved on disk. UpdateSettings copies checkbox
 * choices into the Viewed lists on the UI thread. Adding to, replacing or scanning OscillsInfo
 * under lock uses _collectionOfObjectsSync, the same object WPF binding is told to use for that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using IRIS.Model;
using System.Windows.Data;
using IRIS.Utilites;
using System.Collections.ObjectModel;
using System.Linq;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using SoptProtectDef = IRIS.ModelView.IrisSopt.SoptProtectDef;

namespace IRIS
{
    namespace ModelView
    {
        public class M5_OscillModelView_IrisSopt : Notifier
        {
            /// <summary>
            /// Each entry pairs a sign with a saved check state; UpdateSettings copies every
            /// entry's po.IsCheckedCheckbox into its isChecked.
            /// </summary>
            public List<PoDoCheckedModel> poOscCheckedList = new List<PoDoCheckedModel>();
            public List<PoDoCheckedModel> poOscPrimaryCheckedList = new List<PoDoCheckedModel>();
            /// <summary>
            /// Lock shared by WPF binding, through EnableCollectionSynchronization, and by this
            /// class when it adds to, replaces or scans OscillsInfo, so a polling thread and the UI
            /// do not touch the collection at once.
            /// </summary>
            private readonly object _collectionOfObjectsSync = new object();

            /// <summary>
            /// Setting wrappers built once in the constructor; PoFlagsOsc is stored in every PoOsc
            /// sign and PoSignalFlagsOsc in every PoOscPrimary sign as pPoFlagsDo.
            /// </summary>
            private ModelSetting PoFlagsOsc_;
            private ModelSetting PoSignalFlagsOsc_;
            private ModelSetting OscLength_;
            private ModelSetting oscD_;
            private ModelSetting listChannels_;
            private bool puskOscill_;
            private ushort countOscil_;
            private ObservableCollection<M5_Oscill> oscillsInfo_;

            /// <summary>
            /// Each full list is paired with a Viewed list; UpdateSettings keeps each Viewed list
            /// equal to the checked members of its source list.
            /// </summary>
            private SortableObservableCollection<M4_PoSign> PoOsc_ = new SortableObservableCollection<M4_PoSign>();
            private SortableObservableCollection<M4_PoSign> PoOscViewed_ = new SortableObservableCollection<M4_PoSign>();

            private SortableObservableCollection<M4_PoSign> PoOscPrimary_ = new SortableObservableCollection<M4_PoSign>();
            private SortableObservableCollection<M4_PoSign> PoOscPrimaryViewed_ = new SortableObservableCollection<M4_PoSign>();

            private double durationOscills_;

            private BaseIrisModelView parent;

            public M5_OscillModelView_IrisSopt()
            {
                // BeginInvoke only queues the registration below, so it runs later on the UI
                // thread. Application.Current must exist when this constructor runs.
                oscillsInfo_ = new ObservableCollection<M5_Oscill>();

                //lock sync thread for set / get value in ItemsControl
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // This registers the collection created here. When Update assigns a new
                    // collection to OscillsInfo, it registers the new one itself.
                    BindingOperations.EnableCollectionSynchronization(oscillsInfo_, _collectionOfObjectsSync);
                }));

                // Each wrapper copies Min, Max, Step and Divider of the setting with the given id
                // from the IrisSopt settings table and keeps that id.
                int item = 31;
                MemoryMapDevice.SettingsNew set = MemoryMapDevice.IrisSoptUst.GetSetting(item);
                oscD_ = new ModelSetting(item, set.Min, set.Max, set.Step, set.Divider);

                item = 34;
                set = MemoryMapDevice.IrisSoptUst.GetSetting(item);
                listChannels_ = new ModelSetting(item, set.Min, set.Max, set.Step, set.Divider);

                item = 29;
                set = MemoryMapDevice.IrisSoptUst.GetSetting(item);
                PoFlagsOsc_ = new ModelSetting(item, set.Min, set.Max, set.Step, set.Divider);

                item = 30;
                set = MemoryMapDevice.IrisSoptUst.GetSetting(item);
                PoSignalFlagsOsc_ = new ModelSetting(item, set.Min, set.Max, set.Step, set.Divider);

                item = 105;
                set = MemoryMapDevice.IrisSoptUst.GetSetting(item);
		        OscLength_ = new ModelSetting(item, set.Min, set.Max, set.Step, set.Divider);

                // Runs after PoFlagsOsc and PoSignalFlagsOsc are created, because every sign built
                // there stores one of them.
                ReinitSettings();
	        }

            /// <summary>
            /// Rebuilds both sign lists from scratch, so a second call drops the old signs together
            /// with their checkbox states. It reads the first six entries of
            /// SoptProtectDef.SoptProtectsList, which must hold at least six. PoOsc ends with six
            /// signs; PoOscPrimary ends with ten, the same six protections plus four two-value
            /// comparison signs on bits 6 to 9.
            /// </summary>
            public void ReinitSettings()
            {

                // PoOsc sorts ascending by NumSIgnForView. PoOscPrimary is given no sorting
                // selector here.
                PoOsc.SortingSelector = (x) => x.NumSIgnForView;
                PoOsc.Ascending = true;
                if (PoOsc != null && PoOsc.Count > 0)
                {
                    PoOsc.Clear();
                }

                if (PoOscPrimary != null && PoOscPrimary.Count > 0)
                {
                    PoOscPrimary.Clear();
                }

                // PoOsc signs take their bit from IdxBit and their view position from IdxView, and
                // each gets its own threshold ModelSetting built from the protection's UstId.
                for (int i = 0; i < 6; i++)
                {
                    var set = MemoryMapDevice.IrisSoptUst.GetSetting(SoptProtectDef.SoptProtectsList[i].UstId);
                    PoOsc.Add(new M4_PoSign()
                    {
                        GranSignPo = new ModelSetting(SoptProtectDef.SoptProtectsList[i].UstId, set.Min, set.Max, set.Step, set.Divider),
                        Name = SoptProtectDef.SoptProtectsList[i].NamePo + " = ",
                        SignBigLittle = SoptProtectDef.SoptProtectsList[i].Sign,
                        Dimenshion = SoptProtectDef.SoptProtectsList[i].Dimension,
                        NumBitPo = SoptProtectDef.SoptProtectsList[i].IdxBit,
                        Tip = SoptProtectDef.SoptProtectsList[i].TipPo,
                        pPoFlagsDo = PoFlagsOsc,
                        NumSIgnForView = SoptProtectDef.SoptProtectsList[i].IdxView,
                        IsListUst = true
                    });
                }
                
                // Here the loop index is both bit and view position, so protection i reads bit i
                // of PO_SIGNAL_UPN in Update; names and tips come from Name and TipProtect rather
                // than NamePo and TipPo.
                for (int i = 0; i < 6; i++)
                {
                    var set = MemoryMapDevice.IrisSoptUst.GetSetting(SoptProtectDef.SoptProtectsList[i].UstId);
                    PoOscPrimary.Add(new M4_PoSign()
                    {
                        GranSignPo = new ModelSetting(SoptProtectDef.SoptProtectsList[i].UstId, set.Min, set.Max, set.Step, set.Divider),
                        Name = SoptProtectDef.SoptProtectsList[i].Name + " = ",
                        SignBigLittle = SoptProtectDef.SoptProtectsList[i].Sign,
                        Dimenshion = SoptProtectDef.SoptProtectsList[i].Dimension,
                        NumBitPo = i,
                        Tip = SoptProtectDef.SoptProtectsList[i].TipProtect,
                        pPoFlagsDo = PoSignalFlagsOsc,
                        NumSIgnForView = i,
                        IsListUst = true
                    });
                }

                // Comparison signs carry no GranSignPo and set HasTwoValue, since Update fills
                // both CurValueSign and CurValueSign2 for bits 6 to 9.
                PoOscPrimary.Add(new M4_PoSign()
                {
                    Name = "U+ > U-",
                    SignBigLittle = ">",
                    Dimenshion = "В",
                    NumBitPo = 6,
                    pPoFlagsDo = PoSignalFlagsOsc,
                    NumSIgnForView = 5,
                    HasTwoValue = true
                });

                PoOscPrimary.Add(new M4_PoSign()
                {
                    Name = "U- > U+",
                    SignBigLittle = ">",
                    Dimenshion = "В",
                    NumBitPo = 7,
                    pPoFlagsDo = PoSignalFlagsOsc,
                    NumSIgnForView = 6,
                    HasTwoValue = true
                });

                // Moves the sixth protection after the first comparison pair in view order.
                // Resulting NumSIgnForView by list position: 0 to 4 for the first five, 8 for the
                // sixth, 5 and 6 for bits 6 and 7, then 9 and 10 for bits 8 and 9.
                PoOscPrimary[5].NumSIgnForView = 8;
                PoOscPrimary.Add(new M4_PoSign()
                {
                    Name = "Ug+ > Ug-",
                    SignBigLittle = ">",
                    Dimenshion = "В",
                    NumBitPo = 8,
                    pPoFlagsDo = PoSignalFlagsOsc,
                    NumSIgnForView = 9,
                    HasTwoValue = true
                });

                PoOscPrimary.Add(new M4_PoSign()
                {
                    Name = "Ug- > Ug+",
                    SignBigLittle = ">",
                    Dimenshion = "В",
                    NumBitPo = 9,
                    pPoFlagsDo = PoSignalFlagsOsc,
                    NumSIgnForView = 10,
                    HasTwoValue = true
                });
            }

            /// <summary>
            /// Replacing a list raises a change notification, but the new instance gets no
            /// SortingSelector; ReinitSettings sets it only on the list current when it runs.
            /// </summary>
            public SortableObservableCollection<M4_PoSign> PoOsc
            {
                get => PoOsc_;
                set
                {
                    PoOsc_ = value;
                    NotifyPropertyChangedNew();
                }
            }

            public SortableObservableCollection<M4_PoSign> PoOscViewed
            {
                get => PoOscViewed_;
                set
                {
                    PoOscViewed_ = value;
                    NotifyPropertyChangedNew();
                }
            }

            public SortableObservableCollection<M4_PoSign> PoOscPrimary
            {
                get => PoOscPrimary_;
                set
                {
                    PoOscPrimary_ = value;
                    NotifyPropertyChangedNew();
                }
            }

            public SortableObservableCollection<M4_PoSign> PoOscPrimaryViewed
            {
                get => PoOscPrimaryViewed_;
                set
                {
                    PoOscPrimaryViewed_ = value;
                    NotifyPropertyChangedNew();
                }
            }

            /// <summary>
            /// Replacing this setting does not reach signs already built, since each keeps the
            /// instance it was given in ReinitSettings.
            /// </summary>
            public ModelSetting PoFlagsOsc
            {
                get
                {

                    return PoFlagsOsc_;
                }
                set
                {
                    PoFlagsOsc_ = value;
                    NotifyPropertyChanged();
                }
            }

            public ModelSetting PoSignalFlagsOsc
            {
                get
                {

                    return PoSignalFlagsOsc_;
                }
                set
                {
                    PoSignalFlagsOsc_ = value;
                    NotifyPropertyChanged();
                }
            }


            public ModelSetting OscLength
	        {
	            get
	            {

	                return OscLength_;
	            }
	            set
	            {
		            OscLength_ = value;
                    NotifyPropertyChangedNew();
	            }
	        }

            public ModelSetting OscD
	        {
	            get
	            {

	                return oscD_;
	            }
	            set
	            {
		            oscD_ = value;
                    NotifyPropertyChangedNew();
	            }
	        }

            public ModelSetting ListChannels
	        {
	            get
	            {

	                return listChannels_;
	            }
	            set
	            {
		            listChannels_ = value;
                    NotifyPropertyChangedNew();
	            }
	        }

            /// <summary>
            /// Set in Update from the device's GetProcessPuskOscill flag on each successful poll.
            /// </summary>
            public bool PuskOscill
            {
                get
                {

                    return puskOscill_;
                }
                set
                {
                    puskOscill_ = value;
                    NotifyPropertyChangedNew();
                }
            }

            /// <summary>
            /// Raises a change notification for the name PoOscFilter so bindings to that name
            /// re-read it after Update has refreshed sign values.
            /// </summary>
            private void UpdatePoOsc()
            {
                NotifyPropertyChanged("PoOscFilter");
            }

            public ushort CountOscil
            {
                get
                {

                    return countOscil_;
                }
                set
                {
                    countOscil_ = value;
                    NotifyPropertyChangedNew();
                }
            }

            /// <summary>
            /// Update replaces the whole collection rather than editing it, so bindings follow the
            /// new instance through this setter's notification.
            /// </summary>
            public ObservableCollection<M5_Oscill> OscillsInfo
            {
                get
                {

                    return oscillsInfo_;
                }
                set
                {
                    oscillsInfo_ = value;
                    NotifyPropertyChangedNew();
                }
            }

            /// <summary>
            /// The add is made under the shared lock so it can come from a non-UI thread while
            /// bindings read the collection.
            /// </summary>
            public void addOscillInfo(uint idx, uint id, string name, float duration, DateTime creatTimeOsc, string reason, string reasonShort, string devName, string devSN)
            {
                var osc = new M5_Oscill(idx, id, name, duration, creatTimeOsc, reason, reasonShort, devName, devSN);
                lock (_collectionOfObjectsSync)
                {
                    OscillsInfo.Add(osc);
                }
                
            }

            /// <summary>
            /// Clears download progress and the started flag on each row; with no row started,
            /// Update no longer keeps the old rows instead of rebuilding them. It iterates without
            /// taking the lock.
            /// </summary>
            public void ResetOscillInfoPercentDown()
            {
                foreach (var oscill in OscillsInfo)
                {
                    oscill.PercentDownload = 0;
                    oscill.IsStartDonwloadOsc = false;
                }
            }

            /// <summary>
            /// The first pass empties the collection, so the body runs once when there are rows and
            /// not at all when there are none.
            /// </summary>
            public void Clear()
            {
                for (var i = 0; i < OscillsInfo.Count; i++)
                {
		            lock (_collectionOfObjectsSync)
		            {
			            OscillsInfo.Clear();
                    }
                }
            }

            /// <summary>
            /// Runs synchronously on the UI thread, so the caller waits until the Viewed lists
            /// match the checkboxes. Example: PoOsc holds A, B and C with only A and C checked, so
            /// A and C are added if missing and B is removed. The result is always true.
            /// </summary>
            public bool UpdateSettings()
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    for (var i = 0; i < PoOsc.Count; i++)
                    {
                        if (PoOsc[i].IsCheckedCheckbox)
                        {
                            // Contains keeps a sign from being added twice when the method runs
                            // again; removing a sign that is not there changes nothing.
                            if (!PoOscViewed.Contains(PoOsc[i]))
                                PoOscViewed.Add(PoOsc[i]);
                        }
                        else
                            PoOscViewed.Remove(PoOsc[i]);
                    }

                    for (var i = 0; i < PoOscPrimary.Count; i++)
                    {
                        if (PoOscPrimary[i].IsCheckedCheckbox)
                        {
                            if (!PoOscPrimaryViewed.Contains(PoOscPrimary[i]))
                                PoOscPrimaryViewed.Add(PoOscPrimary[i]);
                        }
                        else
                            PoOscPrimaryViewed.Remove(PoOscPrimary[i]);
                    }

                    // Copies each sign's checkbox state into its record so the saved state follows
                    // the UI.
                    for (var i = 0; i < poOscCheckedList.Count; i++)
                    {
                        poOscCheckedList[i].isChecked = poOscCheckedList[i].po.IsCheckedCheckbox;
                    }
                    for (var i = 0; i < poOscPrimaryCheckedList.Count; i++)
                    {
                        poOscPrimaryCheckedList[i].isChecked = poOscPrimaryCheckedList[i].po.IsCheckedCheckbox;
                    }
                }));

                return true;
            }

            public double DurationOscill
            {
                get
                {
                    return durationOscills_;
                }
                set
                {
                    durationOscills_ = value;
                    NotifyPropertyChangedNew();
                }
            }

            /// <summary>
            /// Returns false as soon as a needed read comes back null, leaving later steps undone.
            /// True means values were refreshed, though the oscillogram rows may be kept as they
            /// were: when the device and the list both count zero, or while a download is running.
            /// </summary>
            public bool Update(List<string> DiNameList, string devName, string devSN)
            {
                parent?.NotifierRes();
                if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetProcessPuskOscill())
                {
                    PuskOscill = true;
                }
                else
                {
                    PuskOscill = false;
                }

                // All three reads must succeed before any sign is touched, so a failed poll leaves
                // every value from the previous one.
                var poSignal = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadRegister((ushort)MemoryMapDevice.Registers.PO_SIGNAL);
                var VoltRMS_Data = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSPrimary();
                var poSignalUPN = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadRegister((ushort)MemoryMapDevice.Registers.PO_SIGNAL_UPN);

                if ((poSignal == null) || (VoltRMS_Data == null) || (poSignalUPN == null))
                    return false;

                // A sign whose bit matches none of these cases keeps its last CurValueSign; only
                // its trip flag below is refreshed.
                for (var i = 0; i < PoOsc.Count(); i++)
                {
                    switch ((MemoryMapDevice.IdPoIrisSopt)PoOsc[i].NumBitPo)
                    {
                        case MemoryMapDevice.IdPoIrisSopt.ABC_LOW:
                        case MemoryMapDevice.IdPoIrisSopt.ABC_HIGHT:
                        case MemoryMapDevice.IdPoIrisSopt.ABC_DISCHARGE:
                            {
                                PoOsc[i].CurValueSign = VoltRMS_Data[6];
                                break;
                            }
                        case MemoryMapDevice.IdPoIrisSopt.PULSES:
                            {
                                PoOsc[i].CurValueSign = VoltRMS_Data[11];
                                break;
                            }
                        case MemoryMapDevice.IdPoIrisSopt.ASYMMETRY:
                            {
                                PoOsc[i].CurValueSign = VoltRMS_Data[9];
                                break;
                            }
                        case MemoryMapDevice.IdPoIrisSopt.SKEW:
                            {
                                PoOsc[i].CurValueSign = VoltRMS_Data[10];
                                break;
                            }
                    }

                    // Trip state is bit NumBitPo of PO_SIGNAL. Example: poSignal = 5 has bits 0
                    // and 2 set, so the sign on bit 2 gets Po true and the sign on bit 1 gets
                    // false.
                    PoOsc[i].Po = (((poSignal & (1 << PoOsc[i].NumBitPo)) == 0) ? false : true);
                }
                
                for (var i = 0; i < PoOscPrimary.Count(); i++)
                {
                    // NumBitPo here is the list position 0 to 9 set in ReinitSettings, read as a
                    // SoptProtect.SIGNAL_OUT value.
                    switch ((SoptProtect.SIGNAL_OUT)PoOscPrimary[i].NumBitPo)
                    {
                        case SoptProtect.SIGNAL_OUT.HIGHT:
                        case SoptProtect.SIGNAL_OUT.LOW:
                        case SoptProtect.SIGNAL_OUT.DISCHARGE:
                            {
                                PoOscPrimary[i].CurValueSign = VoltRMS_Data[6];
                                break;
                            }
                        case SoptProtect.SIGNAL_OUT.PULSES:
                            {
                                PoOscPrimary[i].CurValueSign = VoltRMS_Data[11];
                                break;
                            }
                        //Асимметрия
                        case SoptProtect.SIGNAL_OUT.ASYMMETRY:
                            {
                                PoOscPrimary[i].CurValueSign = VoltRMS_Data[9];
                                break;
                            }
                        //Скос
                        case SoptProtect.SIGNAL_OUT.SKEW:
                            {
                                PoOscPrimary[i].CurValueSign = VoltRMS_Data[10];
                                break;
                            }
                        //U1 > U2
                        case SoptProtect.SIGNAL_OUT.U1_GT_U2:
                        //U2 > U1
                        case SoptProtect.SIGNAL_OUT.U2_GT_U1:
                            {
                                // Both comparison directions show the same two measured values;
                                // only the trip bit tells them apart.
                                PoOscPrimary[i].CurValueSign = VoltRMS_Data[3];
                                PoOscPrimary[i].CurValueSign2 = VoltRMS_Data[4];
                                break;
                            }
                        //Ug1 > Ug2
                        case SoptProtect.SIGNAL_OUT.U1g_GT_U2g:
                        //Ug2 > Ug1
                        case SoptProtect.SIGNAL_OUT.U2g_GT_U1g:
                            {
                                PoOscPrimary[i].CurValueSign = VoltRMS_Data[7];
                                PoOscPrimary[i].CurValueSign2 = VoltRMS_Data[8];
                                break;
                            }
                    }
                    
                    // Same bit test as above, but against PO_SIGNAL_UPN.
                    PoOscPrimary[i].Po = (((poSignalUPN & (1 << PoOscPrimary[i].NumBitPo)) == 0) ? false : true);
                }

                // The duration is a 32-bit value over two registers from 592, regs[0] as the low
                // word. Example: regs = {500, 1} gives 500 + 65536 = 66036, stored as 66.036. A
                // failed read leaves inc at 0, so DurationOscill becomes 0. With regs[1] at 0x8000
                // or more the int sum wraps to a negative value.
                int inc = 0;
                ushort[] regs = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadRegisters(592, 2);
                if (regs != null && regs.Length == 2)
                {
                        inc = (regs[0] + (regs[1] <<16));
                }
                DurationOscill = inc / 1000.0d;

                UpdatePoOsc();

                // A failed count read stops here, after the sign values and duration have already
                // been refreshed.
                var cntOsc = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadCountOscill();
                if (cntOsc == null)
                    return false;

                // With no oscillograms on the device and none counted before, the rows are left
                // alone. If the count falls to zero from a non-zero value, the code goes on and
                // rebuilds the list from what the device returns.
                if ((cntOsc == 0) & (CountOscil == 0))
                {
                    return true;
                }

                CountOscil = (ushort)cntOsc;

                // Asks for CountOscil entries starting at index 0; Global.IsNewVer105 and
                // DiNameList are passed through unchanged.
                var ret = (List<MemoryMapDevice.OscillInfomations>)Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)
                    .GetOscillsList(CountOscil, (UInt16)0, Global.IsNewVer105, DiNameList);

                if (ret == null)
                    return false;

                // While any row is downloading, the rows are kept so the download's progress stays
                // on the objects the UI is showing.
                for (int i = 0; i < OscillsInfo.Count; i++)
                {
                    if (OscillsInfo[i].IsStartDonwloadOsc)
                        return true;
                }

                // Selection carries over by creation time: a new row is selected when a previously
                // selected row has the same dateTimeFile.
                var strSelectedOscs = new List<M5_Oscill>();
                foreach (var osc in OscillsInfo)
                {
                    if (osc.IsSelected)
                    {
                        strSelectedOscs.Add(osc);
                    }
                }

                var strDgv = new ObservableCollection<M5_Oscill>();
                uint cnt = 0;
                // Builds rows in reverse order of the device list and numbers them from 1.
                // Example: with three entries, ret[2] becomes row 1 and ret[0] row 3.
                for (int i = (ret.Count - 1); i >= 0; i--)
                {
                    cnt++;
                    var item = new M5_Oscill(cnt, ret[i].oscNum, "Осциллограмма " + ret[i].oscNum, (float)ret[i].durationOsc, ret[i].dateTimeFile, ret[i].reasonStr, ret[i].reasonStrShort, devName, devSN);
                    var itemSelected = false;
                    foreach (var selectedItem in strSelectedOscs)
                    {
                        if (ret[i].dateTimeFile == selectedItem.GetCreateTimeOsc())
                        {
                            itemSelected = true;
                            break;
                        }
                    }
                    item.IsSelected = itemSelected;
                    strDgv.Add(item);
                }
                // The new collection is registered for binding synchronization on the UI thread
                // before it is published, so bindings use the shared lock from its first
                // notification.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BindingOperations.EnableCollectionSynchronization(strDgv, _collectionOfObjectsSync);
                }));
                // The swap happens under the same lock the binding uses; the downloaded flags are
                // then set on the new rows.
                lock (_collectionOfObjectsSync)
                {
                    OscillsInfo = strDgv;
                }
                UpdateOscIsDownloadedFlag();


                return true;
            }

            /// <summary>
            /// Marks each row downloaded when a file named NameOscForPk plus ".cfg" exists in the
            /// parent's directory. parent is used without a null check, so SetParent must run
            /// before Update gets here.
            /// </summary>
            public void UpdateOscIsDownloadedFlag()
            {
                string dir = parent.GetPathReg();
                lock (_collectionOfObjectsSync)
                {
                    foreach (var Oscill in OscillsInfo)
                    {
                        if (File.Exists(dir + Path.DirectorySeparatorChar + Oscill.NameOscForPk + ".cfg"))
                        {
                            Oscill.IsDownloaded = true;
                        }
                        else
                        {
                            Oscill.IsDownloaded = false;
                        }
                    }
                }
            }

            /// <summary>
            /// Asks the parent to authorize when the device access level is missing or not above
            /// zero. It returns false only when startAuthorization returns false; with no parent,
            /// null compared with false is not equal, so the result is true.
            /// </summary>
            private bool checkedPass()
            {
                var mode = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess();
                if (mode == null || mode <= 0)
                {
                    if (parent?.startAuthorization() == false)
                        return false;
                }

                return true;
            }

            /// <summary>
            /// Supplies the view model used for result notifications, the storage directory and
            /// authorization.
            /// </summary>
            public void SetParent(BaseIrisModelView irisModel)
            {
                parent = irisModel;
            }
        }
    }
}
