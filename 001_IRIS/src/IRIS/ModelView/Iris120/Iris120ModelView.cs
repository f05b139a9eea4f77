/*
 * Keeps the settings screens of the device in step with the device over Modbus and with settings
 * files. The constructor builds setting objects whose id is also their index in a flat int
 * settings array, then groups them into analog-output, name and output view models and links child
 * view models back to this object. InitValueUst fills that array from the device (pausing polling)
 * or from offline defaults, caches a copy in cachedUstValues and spreads it into the UI through
 * UstToUi. UiToUst goes the other way and starts from the cached copy, so InitValueUst must have
 * succeeded first. StartUpdateThread runs UpdateCurrentModel, which polls only what the tab named
 * by ActiveModelName needs and counts failed passes toward a reconnect prompt. Settings are saved
 * to and loaded from XML holding one Setting element per table entry plus a base64 Binary
 * configuration block.
 */
using Configuration;
using DeviceConfiguration;
using IRIS.Helpers;
using IRIS.Model;
using TortaNex;
using Modbus;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using NLog;
using NLog.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using OxyPlot;
using System.Windows.Media.Media3D;
using System.Runtime.Remoting.Messaging;
using OxyPlot.Series;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace IRIS.ModelView.Iris120
{
    /// <summary>
    /// Most properties follow one pattern: a backing field plus a setter that raises a change
    /// notification, some only when the value differs. Computed flags such as IsNewAosUstVersion,
    /// IsShowSecondaryUstVersion and HasBackpack have setters that ignore the value and only
    /// re-raise the notification, so assigning such a property to itself refreshes its bindings.
    /// Work reaches the object both from the UI thread and from the polling thread started by
    /// StartUpdateThread. Rebuilding DiModels and the bit masks is sent to the Dispatcher or to
    /// uiContext.
    /// </summary>
    public class Iris120ModelView : BaseIrisModelView
    {
        private String ActiveModelName_ = "";

        /// <summary>
        /// UpdateCurrentModel switches on this string on each pass. TabInfo, TabMeas, TabDiDo,
        /// TabOsc, TabComm, TabLogs and TabUpd each have their own work, and any other value,
        /// including the initial empty string, runs only the checkIsFirmware check. Notifications
        /// for ActiveModelName and for IsCpuLoadVisible are raised only when the value actually
        /// changes.
        /// </summary>
        public String ActiveModelName
        {
            get { return (ActiveModelName_); }

            set
            {
                if (ActiveModelName_ != value)
                {
                    ActiveModelName_ = value;
                    NotifyPropertyChangedNew("ActiveModelName");
                    NotifyPropertyChanged("IsCpuLoadVisible");
                }
            }
        }

        /// <summary>
        /// Public field, so writing it raises no change notification.
        /// </summary>
        public bool Is120Model;

        /// <summary>
        /// UstToUi sets this from setting index 474, where any nonzero value makes it true. The
        /// notification fires only on an actual change.
        /// </summary>
        public bool IsDevFuncCodeTelemetry
        {
            get { return isDevFuncCodeTelemetry; }
            set
            {
                if (isDevFuncCodeTelemetry != value)
                {
                    isDevFuncCodeTelemetry = value;
                    NotifyPropertyChangedNew("IsDevFuncCodeTelemetry");
                }
            }
        }
        private bool isDevFuncCodeTelemetry = false;
        private bool showFormattingButton;

        public bool ShowFormattingButton
        {
            get { return showFormattingButton; }
            set
            {
                if (showFormattingButton != value)
                {
                    showFormattingButton = value;
                    NotifyPropertyChangedNew("ShowFormattingButton");
                }
            }
        }

        /// <summary>
        /// The constructor adds three AosModel entries, one per analog output index 0..2, and
        /// UpdateAosData addresses them by position. The setter notifies even when the same
        /// collection is assigned again.
        /// </summary>
        public ObservableCollection<AosModel> AosModels
        {
            get { return aosModels_; }
            set
            {
                aosModels_ = value;
                NotifyPropertyChangedNew("AosModels");
            }
        }

        /// <summary>
        /// Holds the three AosModel2 entries the constructor builds from the same AoMeas settings
        /// as AosModels, so both collections stay index-aligned. ReinitRukzakModels shows only the
        /// first currentCountAos of them, and UpdateAosData writes their percent values.
        /// </summary>
        public ObservableCollection<AosModel2> AosModels2
        {
            get { return aosModels2_; }
            set
            {
                aosModels2_ = value;
                NotifyPropertyChangedNew("AosModels2");
            }
        }

        /// <summary>
        /// ReinitRukzakModels clears and refills this collection, and both of its callers run it
        /// through Dispatcher.Invoke. Entry 0 is the one named DI and entries 1..currentCountDi
        /// follow it, so UpdateDiData can copy dataDi straight across by index.
        /// </summary>
        public ObservableCollection<DiModel2> DiModels
        {
            get { return diModels_; }
            set
            {
                diModels_ = value;
                NotifyPropertyChangedNew("DiModels");
            }
        }

        private Grid poDoGrid;

        private Grid poDoSecondaryGrid;

        /// <summary>
        /// Computed on every read from M1.VershionPo through GetRevision, and true when the last
        /// dot-separated number exceeds 494. For example "1.0.495" gives true, while "1.0.494" or a
        /// version whose last piece is not a number gives false. The setter discards its value and
        /// only re-raises the notification; UpdateAosData assigns the property to itself after each
        /// read to refresh bindings.
        /// </summary>
        public bool IsNewAosUstVersion
        {
            get
            {
                return (GetRevision(M1.VershionPo) > 494);
            }
            set
            {
                NotifyPropertyChangedNew("IsNewAosUstVersion");
            }
        }

        /// <summary>
        /// Offline this is always true. Online the revision comes from M1.VershionPo; when that
        /// yields 0 (not read yet, or no trailing number), it falls back to Global.FwVersion
        /// through Global.GetRevision. A revision of 626 or more gives true: "2.1.626" is true and
        /// "2.1.625" is false. As with IsNewAosUstVersion, the setter only re-raises the
        /// notification, which UstToUi triggers by self-assignment.
        /// </summary>
        public bool IsShowSecondaryUstVersion
        {
            get
            {
                if (IsOffline)
                {
                    return true;
                }
                int revision = GetRevision(M1.VershionPo);
                if (revision == 0)
                {
                    revision = Global.GetRevision(Global.FwVersion);
                }
                return revision >= 626;
            }
            set
            {
                NotifyPropertyChangedNew("IsShowSecondaryUstVersion");
            }
        }

        /// <summary>
        /// The three visibility flags are derived from typeRukzak_ through the BackPackHelper
        /// counts and are true when the count is above zero. The TypeRukzak setter re-raises all
        /// three, so they refresh only when the type is assigned through that property rather than
        /// through the field.
        /// </summary>
        public bool IsVisibleAos
        {
            get { return (BackPackHelper.GetCountAo(typeRukzak_) > 0); }
            set
            {
                NotifyPropertyChangedNew("IsVisibleAos");
            }
        }
        public bool IsVisibleBpDi
        {
            get { return (BackPackHelper.GetCountDi(typeRukzak_) > 0); }
            set
            {
                NotifyPropertyChangedNew("IsVisibleBpDi");
            }
        }
        public bool IsVisibleBpDo
        {
            get { return (BackPackHelper.GetCountDo(typeRukzak_) > 0); }
            set
            {
                NotifyPropertyChangedNew("IsVisibleBpDo");
            }
        }

        /// <summary>
        /// Holds the last type for which the DI and output models were rebuilt. Starting at -1
        /// makes the first poll after construction count as a change, unless typeRukzak_ itself
        /// reads as -1.
        /// </summary>
        private int oldTypeRukzak = -1;
        /// <summary>
        /// The setter has no equality check. Every assignment raises four notifications and pushes
        /// the value into each entry of M4_DO_N, so M4_DO_N must already be filled, which the
        /// constructor does at its end. Code that writes typeRukzak_ directly, such as the
        /// GetTypeRukzakAuto calls, skips all of this until it also assigns TypeRukzak.
        /// </summary>
        public int TypeRukzak
        {
            get { return typeRukzak_; }
            set
            {
                this.typeRukzak_ = value;
                this.NotifyPropertyChanged("TypeRukzak");
                this.NotifyPropertyChanged("IsVisibleAos");
                this.NotifyPropertyChanged("IsVisibleBpDi");
                this.NotifyPropertyChanged("IsVisibleBpDo");
                for (int i = 0; i < M4_DO_N.Length; i++)
                {
                    M4_DO_N[i].TypeRukzak = this.typeRukzak_;
                }
            }
        }

        /// <summary>
        /// The TabComm branch of the polling loop fills this field by reference and then passes it
        /// back through HasEthBp so that the notification fires. UstToUi forces it to true offline.
        /// </summary>
        private bool hasEthBp;

        public bool HasEthBp
        {
            get { return hasEthBp; }
            set
            {
                hasEthBp = value;
                NotifyPropertyChangedNew("HasEthBp");
            }
        }

        protected M6_Iris120_CommModelView m6_ = new M6_Iris120_CommModelView();
        public M6_Iris120_CommModelView M6
        {
            get { return m6_; }
            set
            {
                m6_ = value;
                NotifyPropertyChanged("M6");
            }
        }

        /// <summary>
        /// UpdateUiFromConfig fills this from Configuration, and UpdateConfigFromUi writes it back
        /// into Configuration just before a settings file is saved.
        /// </summary>
        FmmViewModel fmm = new FmmViewModel();

        public FmmViewModel Fmm
        {
            get { return fmm; }
            set
            {
                // The comparison is by reference, so assigning the same instance raises nothing
                // even if its contents changed.
                if (!ReferenceEquals(fmm, value))
                {
                    fmm = value;
                    NotifyPropertyChangedNew("Fmm");
                }
            }
        }

        bool isFmmVisible = false;

        public bool IsFmmVisible
        {
            get { return isFmmVisible; }
            set
            {
                if (isFmmVisible != value)
                {
                    isFmmVisible = value;
                    NotifyPropertyChangedNew("IsFmmVisible");
                }
            }
        }

        /// <summary>
        /// Holds the binary configuration carried in the Binary element of settings files.
        /// LoadSettings replaces the whole object with a new Config(29) instead of editing it, so
        /// any holder of the old reference keeps the old data. The same number 29 is given to
        /// Global.UpdateDiagInfo and to the log and power-quality view models.
        /// </summary>
        public DeviceConfiguration.Config Configuration = new DeviceConfiguration.Config(29);

        ObservableCollection<AosModel> aosModels_ = new ObservableCollection<AosModel>();
        ObservableCollection<AosModel2> aosModels2_ = new ObservableCollection<AosModel2>();
        ObservableCollection<DiModel2> diModels_ = null;

        /// <summary>
        /// Six bit-mask collections, one for each setting whose bits select inputs. Index 0 follows
        /// OSCmatDi_, 1 follows MAX_reset_, 2 follows M4.DO_Reset, and 3..5 follow the DO_Reset of
        /// M4_DO_1..M4_DO_3. updateM4BitMaskUi_ gives each collection 1 + currentCountDi BitModel
        /// entries, and every DiModel2 receives the whole list.
        /// </summary>
        List<ObservableCollection<BitModel>> diLogicBitMask_ = new List<ObservableCollection<BitModel>>()
        {
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>(),
            new ObservableCollection<BitModel>()

        };

        public UserView_ModelView userModelView = new UserView_ModelView();

        /// <summary>
        /// Construction order matters here. The analog-output settings exist before the AosModel
        /// objects that wrap them, and the name settings exist before the output view models that
        /// take rows of them. M4_DO_N is filled last, so later TypeRukzak and UstToUi calls can
        /// iterate over it.
        /// </summary>
        public Iris120ModelView()
        {
            diModels_ = new ObservableCollection<DiModel2>();
            // EnableCollectionSynchronization registers _collectionOfObjectsSync as the lock that
            // WPF binding uses for diModels_. It is queued with BeginInvoke, so it runs on the
            // Dispatcher after the constructor returns. The lock field is declared further down,
            // but field initializers run before this body, so it is already set.
            Application.Current.Dispatcher.BeginInvoke((Action)(() => System.Windows.Data.BindingOperations.EnableCollectionSynchronization(diModels_, _collectionOfObjectsSync)));

            {
                // Setting ids here double as indices into the flat settings array: UstToUi reads
                // allUstValue[276] into BlinkIndicator, and UiToUst writes it back to the same
                // slot. Min, Max, Step and Divider come from the device setting table entry for
                // that id.
                int ustId = 276;
                var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                BlinkIndicator_ = new ModelSetting(
                    ustId,
                    us.Min,
                    us.Max,
                    us.Step,
                    us.Divider,
                    false,
                    "");
            }
            {
                int ustId = 98;
                var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                // OSCmatDi_ and MAX_reset_ hold ids 98 and 99. Their bits are shown through
                // diLogicBitMask_ entries 0 and 1, and UpdateDiDoModel also reloads them from the
                // maximeters read.
                OSCmatDi_ = new Setting_Model(ustId, 0, "", 
                    us.LongName,0, (int)us.Divider, (Int16)us.AddrMb, us.Dimension, (Setting_Model.EnumUstType)us.TypeUst);
            }
            {
                int ustId = 99;
                var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                MAX_reset_ = new Setting_Model(ustId, 0, "", 
                    us.LongName, 0, (int)us.Divider, (Int16)us.AddrMb, us.Dimension, (Setting_Model.EnumUstType)us.TypeUst);
            }

            // Each of the three analog outputs, i = 0..2, takes six settings at fixed bases plus
            // i: 305 for the id, 308 for the range, 264 and 267 for the P limits, and 270 and 273
            // for the S limits. For i = 1 these are 306, 309, 265, 268, 271 and 274. UstToUi and
            // UiToUst use the same formulas.
            for (int i = 0; i < 3; i++)
            {
                {
                    int ustId = 305 + i;
                    var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                    AoMeasId_[i] = new Setting_Model(ustId, 0, "", 
                        us.LongName, 0, (int)us.Divider, (Int16)us.AddrMb, us.Dimension, (Setting_Model.EnumUstType)us.TypeUst);
                }
                {
                    int ustId = 308 + i;
                    var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                    AoMeasRange_[i] = new Setting_Model(ustId, 0, "", 
                        us.LongName, 0, (int)us.Divider, (Int16)us.AddrMb, us.Dimension, (Setting_Model.EnumUstType)us.TypeUst);
                }

                {
                    int ustId = 264 + i;
                    var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                    // min_ and max_ are the table limits divided by the divider. A setting stored
                    // with Min 0, Max 2000 and Divider 100 therefore presents a range of 0 to 20.
                    AoMeasMinP_[i] = new Setting_Model(ustId, 0, "", 
                        us.LongName, 0, (int)us.Divider, (Int16)us.AddrMb, us.Dimension, (Setting_Model.EnumUstType)us.TypeUst)
                        {
                            min_ = us.Min / us.Divider,
                            max_ = us.Max / us.Divider
                        };
                }
                {
                    int ustId = 267 + i;
                    var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                    AoMeasMaxP_[i] = new Setting_Model(ustId, 0, "", 
                        us.LongName, 0, (int)us.Divider, (Int16)us.AddrMb, us.Dimension, (Setting_Model.EnumUstType)us.TypeUst)
                        {
                            min_ = us.Min / us.Divider,
                            max_ = us.Max / us.Divider
                        };
                }
                {
                    int ustId = 270 + i;
                    var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                    AoMeasMinS_[i] = new Setting_Model(ustId, 0, "", 
                        us.LongName, 0, (int)us.Divider, (Int16)us.AddrMb, us.Dimension, (Setting_Model.EnumUstType)us.TypeUst)
                        {
                            min_ = us.Min / us.Divider,
                            max_ = us.Max / us.Divider
                        };
                }
                {
                    int ustId = 273 + i;
                    var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                    AoMeasMaxS_[i] = new Setting_Model(ustId, 0, "", 
                        us.LongName, 0, (int)us.Divider, (Int16)us.AddrMb, us.Dimension, (Setting_Model.EnumUstType)us.TypeUst)
                        {
                            min_ = us.Min / us.Divider,
                            max_ = us.Max / us.Divider
                        };
                }

                // Each output gets two models: an AosModel over its id and range settings, and an
                // AosModel2 over the id plus the four limit settings. Both are given checkedPass
                // as their authorization, and both collections stay index-aligned with the AoMeas
                // arrays.
                var model = new AosModel(i, "", AoMeasId_[i], AoMeasRange_[i])
                {
                    authorization = this.checkedPass
                };
                model.IsNotDc = true;
                AosModels.Add(model);

                // The AosModel2 label is fixed text followed by the 1-based output number, so i =
                // 0 gives a label ending in 1.
                string diName = "Аналоговый выход " + (i + 1);

                AosModel2 aos2model = new AosModel2(i, diName, AoMeasId_[i], AoMeasMinS_[i], AoMeasMaxS_[i], AoMeasMinP_[i], AoMeasMaxP_[i], null)
                {
                    authorization = this.checkedPass
                };
                AosModels2.Add(aos2model);
            }
            // M5 and MUpdate receive this object as their parent here, before the first UstToUi
            // call or poll reaches them.
            M5.SetParent(this);
            this.MUpdate.SetParent(this);
            // The user Modbus map starts as that of the empty configuration, so saving works before
            // any configuration file is read (firmware up to 584 has none).
            UpdateUiFromConfig();

            // uiContext is captured from the constructing thread, and updateM4BitMaskUi posts to
            // it without a null check. The object therefore has to be created on a thread that has
            // a synchronization context, such as the WPF UI thread.
            uiContext = SynchronizationContext.Current;

            // This call is posted, not run: updateM4BitMaskUi_ executes later on uiContext. By
            // then M4 and M4_DO_1..3 below have been assigned; their DO_Reset settings, which it
            // reads, are still null at this point in the constructor.
            updateM4BitMaskUi();

            // Fifteen name rows of four ints each take ids 405 + 4i + j, which is 405..464; row 2,
            // column 3 is id 416. GetDiNames decodes each row to one string. ReinitRukzakModels
            // hands row 0 to the DI entry and row k to DIk.
            for (int i = 0; i < 15; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    int ustId = 405 + i * 4 + j;
                    var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                    DiUserNames_[i, j] = new Setting_Model(ustId, 0, "", 
                        us.LongName, 0, (int)us.Divider, (Int16)us.AddrMb, us.Dimension, (Setting_Model.EnumUstType)us.TypeUst);
                    DiUserNames_[i, j].authorization = this.checkedPass;
                }
            }

            // The four output name rows take ids 389 + 4i + j, which is 389..404; row 1, column 0
            // is id 393. Row k goes to the output view model built with index k below.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    int ustId = 389 + i * 4 + j;
                    var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                    DoUserNames_[i, j] = new Setting_Model(ustId, 0, "", 
                        us.LongName, 0, (int)us.Divider, (Int16)us.AddrMb, us.Dimension, (Setting_Model.EnumUstType)us.TypeUst);
                    DoUserNames_[i, j].authorization = this.checkedPass;
                }
            }
            m4_ = new M4_DoModelView_Iris120(0, new List<Setting_Model>
            {   
                DoUserNames_[0, 0], DoUserNames_[0, 1], DoUserNames_[0, 2], DoUserNames_[0, 3]
            });
            M4_DO_1_ = new M4_DoModelView_Iris120(1, new List<Setting_Model>
            {   
                DoUserNames_[1, 0], DoUserNames_[1, 1], DoUserNames_[1, 2], DoUserNames_[1, 3]
            });
            M4_DO_2_ = new M4_DoModelView_Iris120(2, new List<Setting_Model>
            {   
                DoUserNames_[2, 0], DoUserNames_[2, 1], DoUserNames_[2, 2], DoUserNames_[2, 3]
            });
            M4_DO_3_ = new M4_DoModelView_Iris120(3, new List<Setting_Model>
            {   
                DoUserNames_[3, 0], DoUserNames_[3, 1], DoUserNames_[3, 2], DoUserNames_[3, 3]
            });

            // M4_DO_N holds the same four instances as M4 and M4_DO_1..M4_DO_3, and the loops work
            // through the array. The property setters do not touch the array, so replacing one of
            // those properties leaves the array pointing at the old instance.
            M4_DO_N[0] = m4_;
            M4_DO_N[1] = M4_DO_1_;
            M4_DO_N[2] = M4_DO_2_;
            M4_DO_N[3] = M4_DO_3_;

            // SetParent runs only after all four instances exist.
            for (int i = 0; i < M4_DO_N.Length; i++)
            {
                M4_DO_N[i].SetParent(this);
            }
        }

        /// <summary>
        /// Builds the 15 names from DiUserNames_ by decoding four ints per name with IrisConverter
        /// in CP866. Index 0 is the name of the entry labelled DI and index k belongs to DIk, which
        /// is how UpdateM2DiDoModel and M5.Update use the list.
        /// </summary>
        public List<string> GetDiNames()
        {
            List<string> diNames = new List<string>(15);
            for (int i = 0; i < 15; i++)
            {
                int[] codesInts = new int[4];
                for (int j = 0; j < 4; j++)
                {
                    codesInts[j] = DiUserNames_[i, j].Value;
                }
                diNames.Add(IrisConverter.Int32ArrToStr(codesInts, "CP866"));
            }
            return diNames;
        }

        /// <summary>
        /// Applies the same decoding to the four output rows. Index 0 feeds DOMonName, and 1..3
        /// feed the extra output entries in UpdateM2DiDoModel.
        /// </summary>
        public List<string> GetDoNames()
        {
            List<string> diNames = new List<string>(4);
            for (int i = 0; i < 4; i++)
            {
                int[] codesInts = new int[4];
                for (int j = 0; j < 4; j++)
                {
                    codesInts[j] = DoUserNames_[i, j].Value;
                }
                diNames.Add(IrisConverter.Int32ArrToStr(codesInts, "CP866"));
            }
            return diNames;
        }

        /// <summary>
        /// Zeroes every int of both name grids. Only the view models change here; the zeros reach a
        /// file or the device once UiToUst copies the grids into indices 405..464 and 389..404.
        /// </summary>
        public void ResetDiDoAiAoNames()
        {
            for (int i = 0; i < DiUserNames_.GetLength(0); i++)
            {
                for (int j = 0; j < DiUserNames_.GetLength(1); j++)
                {
                    DiUserNames_[i, j].Value = 0;
                }
            }
            for (int i = 0; i < DoUserNames_.GetLength(0); i++)
            {
                for (int j = 0; j < DoUserNames_.GetLength(1); j++)
                {
                    DoUserNames_[i, j].Value = 0;
                }
            }
        }

        private PolarPlotModelView PolarModelView_ = new PolarPlotModelView();

        public PolarPlotModelView PolarModelView
        {
            get { return PolarModelView_; }
            set
            {
                PolarModelView_ = value;
                NotifyPropertyChangedNew("PolarModelView");
            }
        }

        /// <summary>
        /// Splits on dots and parses the last piece, leaving 0 when it is not an integer. For
        /// example "2.4.630" gives 630, "17" gives 17, and "2.4.beta" gives 0. ver must not be
        /// null.
        /// </summary>
        public int GetRevision(string ver)
        {
            int rev = 0;
            string[] ss = ver.Split('.');
            if (ss.Length > 0)
            {
                int.TryParse(ss[ss.Length - 1], out rev);
            }
            return rev;
        }

        /// <summary>
        /// Runs in the TabMeas pass once the measurement and DI/DO updates have succeeded. The
        /// memory map is cast to MMIris120, so a different map type throws. A null read returns
        /// false, which counts as a failed pass.
        /// </summary>
        public bool UpdatePhases()
        {
            float[] floatArr = ((MemoryMapDevice.MMIris120)Global.modbusClient.GetMemMap()).ReadPhases();
            if (floatArr == null)
            {
                return false;
            }
            // The Tn setting is copied to the polar view only when it differs.
            if (PolarModelView.Tn != M3.ViewsEnabledMV.Tn.Value)
            {
                PolarModelView.Tn = M3.ViewsEnabledMV.Tn.Value;
            }

            // Scales the even-indexed entries by the resolutions: 0, 2 and 4 by M3.InResDouble,
            // and 6 through 16 by M3.UnResDouble. Odd entries pass through unchanged, so the read
            // must return at least 17 values. With InResDouble equal to 2, a raw 1.5 at index 0
            // becomes 3.
            floatArr[0] = floatArr[0] * (float)M3.InResDouble;
            floatArr[2] = floatArr[2] * (float)M3.InResDouble;
            floatArr[4] = floatArr[4] * (float)M3.InResDouble;
            floatArr[6] = floatArr[6] * (float)M3.UnResDouble;
            floatArr[8] = floatArr[8] * (float)M3.UnResDouble;
            floatArr[10] = floatArr[10] * (float)M3.UnResDouble;
            floatArr[12] = floatArr[12] * (float)M3.UnResDouble;
            floatArr[14] = floatArr[14] * (float)M3.UnResDouble;
            floatArr[16] = floatArr[16] * (float)M3.UnResDouble;
            PolarModelView.polarModel.SetVectors(floatArr);

            // IsRevActual is true for revisions up to 451: "1.0.451" gives true and "1.0.452"
            // gives false. An unread version gives revision 0 and therefore also true.
            var rev = GetRevision(M1.VershionPo);
            PolarModelView.IsRevActual = rev <= 451;
            PolarModelView.BuildVector();
            return true;
        }

        /// <summary>
        /// GetTypeRukzakAuto writes typeRukzak_ by reference, and updateDiCountByRukzType derives
        /// the three counts from it. Offline, InitValueUst first sets the counts to 4, 15 and 3;
        /// ReinitRukzakModels then recomputes them from typeRukzak_ and forces only the analog
        /// count back to 3.
        /// </summary>
        private int typeRukzak_;
        private int currentCountDo = 0;
        private int currentCountDi = 0;
        private int currentCountAos = 0;

        /// <summary>
        /// Call this after every change to typeRukzak_. The counts size the lists in
        /// UpdateM2DiDoModel, the bit masks and the DiModels rebuild.
        /// </summary>
        private void updateDiCountByRukzType()
        {
            this.currentCountDo = BackPackHelper.GetCountDo(typeRukzak_);
            this.currentCountDi = BackPackHelper.GetCountDi(typeRukzak_);
            this.currentCountAos = BackPackHelper.GetCountAo(typeRukzak_);
        }

        /// <summary>
        /// TabDiDo pass. It reads all live data first and feeds M4 from output word 0. It then
        /// checks whether the type changed or the tab was just opened; only in that case are the DI
        /// models rebuilt and the reset settings reread. Finally UpdateRukzakModels feeds the
        /// remaining output, analog and DI models. Nothing is returned, so read failures here never
        /// add to CountErrors.
        /// </summary>
        private void UpdateDiDoModel()
        {
            // On the first pass after a tab change, each output view model reloads its settings.
            // null is passed here, whereas UstToUi passes the full array.
            if (IsNewActiveModel)
            {
                for (int i = 0; i < M4_DO_N.Length; i++)
                {
                    M4_DO_N[i].UpdateSettings(null);
                }
            }
            int po = 0;
            var poMask = ((MemoryMapDevice.MMIris120)Global.modbusClient.GetMemMap()).GetPO(out po);
            var dataDi = Global.modbusClient.GetMemMap().GetDI();
            var dataDo = Global.modbusClient.GetMemMap().GetDO();
            // Settings 13 and 14 are read as flags, where nonzero means true; these are the same
            // indices UstToUi loads into M3.ViewsEnabledMV.Tn and M3.Tt. The 10 ms sleep spaces
            // out the two reads.
            bool isTn = Global.modbusClient.GetMemMap().GetUst(13) > 0;
            Thread.Sleep(10);
            bool isTt = Global.modbusClient.GetMemMap().GetUst(14) > 0;
            var dataPrim = Global.modbusClient.GetMemMap().GetAOSSecondary();
            var data1 = Global.modbusClient.GetMemMap().GetAOSPrimary();
            var dataPqState = Global.modbusClient.GetMemMap().GetPowerQualityState();
            // isPq stays null when the quality state cannot be read, and that null is passed on to
            // every output view model unchanged.
            bool? isPq = null;
            if (dataPqState != null)
                isPq = dataPqState[0] != 0;
            // M4 updates only when at least one output word came back. The other output models are
            // handled in UpdateRukzakModels, each with its own length check.
            if (dataDo != null && dataDo.Length > 0)
            {
                M4.UpdateData(poMask, dataDi, dataDo[0], isTn, isTt, dataPrim, data1, po, M3.I2n.Value, M3.U2n.Value, isPq);
            }
            bool isLocal = Global.modbusClient.GetMemMap().GetTypeRukzakAuto(ref typeRukzak_);
            updateDiCountByRukzType();
            if (typeRukzak_ != oldTypeRukzak || IsNewActiveModel)
            {
                oldTypeRukzak = typeRukzak_;
                // Invoke blocks the polling thread until ReinitRukzakModels has rebuilt DiModels
                // on the Dispatcher, so the DI updates further down work on the new entries.
                Application.Current?.Dispatcher.Invoke(new System.Action(() =>
                {
                    this.ReinitRukzakModels(this.IsOffline);
                }));

                // The six values map as follows: 0 to OSCmatDi, 1 to MAX_reset, 2..4 to the
                // DO_Reset of M4_DO_1..M4_DO_3, and 5 to the DO_Reset of M4. Any other length, or
                // a failed read, leaves those settings unchanged.
                var ustDiogr = Global.modbusClient.GetMemMap().GetMaximetersSetting();
                if (ustDiogr != null && ustDiogr.Length == 6)
                {
                    OSCmatDi.Value = ustDiogr[0];
                    MAX_reset.Value = ustDiogr[1];
                    M4_DO_1.DO_Reset.Value = ustDiogr[2];
                    M4_DO_2.DO_Reset.Value = ustDiogr[3];
                    M4_DO_3.DO_Reset.Value = ustDiogr[4];
                    M4.DO_Reset.Value = ustDiogr[5];
                    updateM4BitMaskUi();
                }
                // TypeRukzak is assigned last, so its notifications and the push into M4_DO_N
                // follow the rebuilt models.
                TypeRukzak = typeRukzak_;
            }
            UpdateRukzakModels(poMask, dataDi, dataDo, isTn, isTt, dataPrim, data1, po, isPq);
        }

        /// <summary>
        /// TabMeas pass for DI/DO. When the type changed or the tab was just opened, it rebuilds
        /// M2's two lists. On every pass it renames their entries from the stored user names and
        /// then copies the states. It returns false only when the DI or DO read failed, and the
        /// names are refreshed even in that case.
        /// </summary>
        private bool UpdateM2DiDoModel()
        {
            var dataDi = Global.modbusClient.GetMemMap().GetDI();
            var dataDo = Global.modbusClient.GetMemMap().GetDO();
            Global.modbusClient.GetMemMap().GetTypeRukzakAuto(ref typeRukzak_);
            updateDiCountByRukzType();

            if (typeRukzak_ != oldTypeRukzak || IsNewActiveModel)
            {
                oldTypeRukzak = typeRukzak_;
                TypeRukzak = typeRukzak_;
                // With more than 8 DI, both lists hold inputs: list 1 has DI1..DI7 and list 2 has
                // DI8 up to DI<currentCountDi>. For currentCountDi 14 that is 7 and 7 entries; for
                // 9 it is 7 and 2.
                if (BackPackHelper.GetCountDi(typeRukzak_) > 8)
                {
                    var list = new BindingList<M2_SimpleDiDoModel>();
                    for (int i = 0; i < 7; i++)
                    {
                        list.Add(new M2_SimpleDiDoModel(BackPackHelper.GetDiBaseName(DevicesIris.Iris120, (uint)(i + 1))));
                    }
                    M2.BpDioList1 = list;

                    list = new BindingList<M2_SimpleDiDoModel>();
                    for (int i = 7; i < currentCountDi; i++)
                    {
                        list.Add(new M2_SimpleDiDoModel(BackPackHelper.GetDiBaseName(DevicesIris.Iris120, (uint)(i + 1))));
                    }
                    M2.BpDioList2 = list;
                }
                else
                {
                    // Otherwise list 1 holds the DI and list 2 the outputs. Each list is rebuilt
                    // only when its size no longer matches the current count, so reopening the tab
                    // with the same type keeps the existing entries.
                    if (M2.BpDioList1.Count != currentCountDi)
                    {
                        var diList = new BindingList<M2_SimpleDiDoModel>();
                        for (int i = 0; i < currentCountDi; i++)
                        {
                            diList.Add(new M2_SimpleDiDoModel(BackPackHelper.GetDiBaseName(DevicesIris.Iris120, (uint)(i + 1))));
                        }
                        M2.BpDioList1 = diList;
                    }
                    if (M2.BpDioList2.Count != currentCountDo)
                    {
                        var doList = new BindingList<M2_SimpleDiDoModel>();
                        for (int i = 0; i < currentCountDo; i++)
                        {
                            doList.Add(new M2_SimpleDiDoModel(BackPackHelper.GetDoBaseName(DevicesIris.Iris120, (uint)(i + 1))));
                        }
                        M2.BpDioList2 = doList;
                    }
                }
                // This self-assignment only re-raises the HasBackpack notification, since its
                // value is derived from typeRukzak_.
                HasBackpack = HasBackpack;
            }

            List<string> diNames = GetDiNames();
            List<string> doNames = GetDoNames();

            // Entry i of list 1 shows user name i + 1 when that name is non-empty, and otherwise
            // the base name for number i + 1.
            for (int i = 0; i < M2.BpDioList1.Count; i++)
            {
                int nameIndex = i + 1;
                if (nameIndex < diNames.Count && diNames[nameIndex].Length > 0)
                {
                    M2.BpDioList1[i].Name = diNames[nameIndex];
                }
                else
                {
                    M2.BpDioList1[i].Name = BackPackHelper.GetDiBaseName(DevicesIris.Iris120, (uint)nameIndex);
                }
            }

            // List 2 is named as outputs when there is more than one output. Otherwise it is
            // treated as a continuation of the DI and uses name index list1.Count + i + 1; with 7
            // entries in list 1, list 2 entry 0 takes DI name 8.
            for (int i = 0; i < M2.BpDioList2.Count; i++)
            {
                if (currentCountDo > 1)
                {
                    int nameIndex = i + 1;
                    if (nameIndex < doNames.Count && doNames[nameIndex].Length > 0)
                    {
                        M2.BpDioList2[i].Name = doNames[nameIndex];
                    }
                    else
                    {
                        M2.BpDioList2[i].Name = BackPackHelper.GetDoBaseName(DevicesIris.Iris120, (uint)nameIndex);
                    }
                }
                else
                {
                    int nameIndex = M2.BpDioList1.Count + i + 1;
                    if (nameIndex < diNames.Count && diNames[nameIndex].Length > 0)
                    {
                        M2.BpDioList2[i].Name = diNames[nameIndex];
                    }
                    else
                    {
                        M2.BpDioList2[i].Name = BackPackHelper.GetDiBaseName(DevicesIris.Iris120, (uint)nameIndex);
                    }
                }
            }

            // Name 0 of each grid labels the single monitored DI and output on M2Power, falling
            // back to the plain labels DI and DO.
            if (doNames.Count > 0 && doNames[0].Length > 0)
            {
                M2.M2Power.DOMonName = doNames[0];
            }
            else
            {
                M2.M2Power.DOMonName = "DO";
            }
            if (diNames.Count > 0 && diNames[0].Length > 0)
            {
                M2.M2Power.DIMonName = diNames[0];
            }
            else
            {
                M2.M2Power.DIMonName = "DI";
            }

            // A failed read returns false only after the names have been updated.
            if (dataDi == null || dataDo == null)
            {
                return false;
            }

            // Data index 0 belongs to M2Power, and the list entries start at index 1.
            M2.M2Power.DIMon = dataDi[0];
            M2.M2Power.DOMon = dataDo[0];
            // Above 8 DI, list 2 reads from dataDi after list 1, so with 7 entries in list 1, list
            // 2 entry 0 takes dataDi[8]. Otherwise list 2 takes output states from dataDo,
            // starting at index 1.
            if (BackPackHelper.GetCountDi(typeRukzak_) > 8)
            {
                for (int i = 0; i < M2.BpDioList1.Count; i++)
                {
                    M2.BpDioList1[i].State = dataDi[i + 1];
                }
                for (int i = 0; i < M2.BpDioList2.Count; i++)
                {
                    M2.BpDioList2[i].State = dataDi[i + 1 + M2.BpDioList1.Count];
                }
            }
            else
            {
                for (int i = 0; i < M2.BpDioList1.Count; i++)
                {
                    M2.BpDioList1[i].State = dataDi[i + 1];
                }
                for (int i = 0; i < M2.BpDioList2.Count; i++)
                {
                    M2.BpDioList2[i].State = dataDo[i + 1];
                }
            }
            return true;
        }

        private System.Windows.Media.Visual shadowVisual_;
        public System.Windows.Media.Visual ShadowVisual
        {
            get { return shadowVisual_; }
            set
            {
                shadowVisual_ = value;
                NotifyPropertyChanged("ShadowVisual");
            }
        }

        /// <summary>
        /// M1 holds the version and production data that TabInfo polling reads. Its VershionPo
        /// feeds GetRevision in IsNewAosUstVersion, IsShowSecondaryUstVersion and UpdatePhases.
        /// </summary>
        private M1_Data m1_ = new M1_Data();
        public M1_Data M1
        {
            get { return m1_; }
            set
            {
                m1_ = value;
                NotifyPropertyChanged("M1");
            }
        }

        /// <summary>
        /// Read from the current user's registry on every get, with no notification. A missing key
        /// or value gives false, and only an int value other than zero gives true; a value of
        /// another type, such as a string, also reads as false.
        /// </summary>
        public bool IsVisibleSecondaryPower
        {
            get
            {
                object result = Registry.CurrentUser.OpenSubKey("MT")?.OpenSubKey("KIWI")?.GetValue("IsVisibleSecondaryPower");
                if (result is int && (int)result != 0)
                    return true;
                return false;
            }
        }

        private M2ModelView_Iris120 m2_ = new M2ModelView_Iris120();
        public M2ModelView_Iris120 M2
        {
            get { return m2_; }
            set
            {
                m2_ = value;
                NotifyPropertyChanged("M2");
            }
        }
        M3_SettingsModelView_Iris120 m3_ = new M3_SettingsModelView_Iris120();
        public M3_SettingsModelView_Iris120 M3
        {
            get { return m3_; }
            set
            {
                m3_ = value;
                NotifyPropertyChanged("M3");
            }
        }

        private M4_DoModelView_Iris120 m4_;
        public M4_DoModelView_Iris120 M4
        {
            get { return m4_; }
            set
            {
                m4_ = value;
                NotifyPropertyChanged("M4");
            }
        }

        private M4_DoModelView_Iris120 M4_DO_1_;
        public M4_DoModelView_Iris120 M4_DO_1
        {
            get { return M4_DO_1_; }
            set
            {
                M4_DO_1_ = value;
                NotifyPropertyChanged("M4_DO_1");
            }
        }

        public M4_DoModelView_Iris120[] M4_DO_N = new M4_DoModelView_Iris120[4];

        private M4_DoModelView_Iris120 M4_DO_2_;
        public M4_DoModelView_Iris120 M4_DO_2
        {
            get { return M4_DO_2_; }
            set
            {
                M4_DO_2_ = value;
                NotifyPropertyChanged("M4_DO_2");
            }
        }

        private M4_DoModelView_Iris120 M4_DO_3_;
        public M4_DoModelView_Iris120 M4_DO_3
        {
            get
            {
                return M4_DO_3_;
            }
            set
            {
                M4_DO_3_ = value;
                NotifyPropertyChanged("M4_DO_3");
            }
        }


        private M5_OscillModelView_Iris120 m5_ = new M5_OscillModelView_Iris120();
        public M5_OscillModelView_Iris120 M5
        {
            get { return m5_; }
            set
            {
                m5_ = value;
                NotifyPropertyChanged("M5");
            }
        }

        private M7_CalibrModelView m7_ = new M7_CalibrModelView();
        public M7_CalibrModelView M7
        {
            get { return m7_; }
            set
            {
                m7_ = value;
                NotifyPropertyChanged("M7");
            }
        }

        public M8_ServicesData M8
        {
            get { return m8_; }
            set
            {
                m8_ = value;
                NotifyPropertyChanged("M8");
            }
        }

        private M8_ServicesData m8_ = new M8_ServicesData();

        M_Iris120_UpdateModelView mUpdate_ = new M_Iris120_UpdateModelView();
        public M_Iris120_UpdateModelView MUpdate
        {
            get { return mUpdate_; }
            set
            {
                mUpdate_ = value;
                NotifyPropertyChangedNew("MUpdate");
            }
        }

        private ModelSetting BlinkIndicator_;
        public ModelSetting BlinkIndicator
        {
            get { return BlinkIndicator_; }
            set
            { BlinkIndicator_ = value; NotifyPropertyChanged("BlinkIndicator"); }
        }

        private Setting_Model OSCmatDi_;
        public Setting_Model OSCmatDi
        {
            get { return OSCmatDi_; }
            set
            {
                OSCmatDi_ = value;
                NotifyPropertyChangedNew("OSCmatDi");
            }
        }

        private Setting_Model MAX_reset_;
        public Setting_Model MAX_reset
        {
            get { return MAX_reset_; }
            set
            {
                MAX_reset_ = value;
                NotifyPropertyChangedNew("MAX_reset");
            }
        }


        /// <summary>
        /// Offline mode idles the polling loop and makes IsShowSecondaryUstVersion true. It also
        /// skips the work in UpdateRukzakModels and makes SaveSettingsToPK_File build its array
        /// from the UI instead of reading the device. InitValueUst and UstToUi set this flag.
        /// </summary>
        private bool IsOffline_;
        public bool IsOffline
        {
            get { return IsOffline_; }
            set
            {
                IsOffline_ = value;
                NotifyPropertyChangedNew("IsOffline");
            }
        }
        bool isErrMessage_;
        public bool IsErrMessage
        {
            get { return isErrMessage_; }
            set
            {
                isErrMessage_ = value;
                NotifyPropertyChangedNew("IsErrMessage");
            }
        }

        private bool showApplyConfigButton = true;
        public bool ShowApplyConfigButton
        {
            get { return showApplyConfigButton; }
            set
            {
                if (showApplyConfigButton != value)
                {
                    showApplyConfigButton = value;
                    NotifyPropertyChangedNew("ShowApplyConfigButton");
                }
            }
        }

        /// <summary>
        /// Only real transitions act. Moving to true clears IsConfigChangedNotified so a new change
        /// can be reported again, and assigning the current value raises nothing. OnConfigChanged
        /// sets the flag, and an offline save clears it.
        /// </summary>
        private bool isConfigChanged = false;
        public bool IsConfigChanged
        {
            get { return this.isConfigChanged; }
            set
            {
                if (this.isConfigChanged != value)
                {
                    if (value == true)
                    {
                        this.IsConfigChangedNotified = false;
                    }
                    this.isConfigChanged = value;
                    NotifyPropertyChangedNew("IsConfigChanged");
                }
            }
        }

        /// <summary>
        /// Plain field, reset to false whenever IsConfigChanged becomes true.
        /// </summary>
        public bool IsConfigChangedNotified = false;

        /// <summary>
        /// Number of ints per stored name; the name grids and their loops use the literal 4, which
        /// has the same value.
        /// </summary>
        const int UST_PER_DNAME = 4;

        private bool isNotLockTabItem_ = true;
        public bool IsNotLockTabItem
        {
            get { return isNotLockTabItem_; }
            set
            {
                this.isNotLockTabItem_ = value;
                NotifyPropertyChangedNew("IsNotLockTabItem");
            }
        }

        /// <summary>
        /// The polling loop clears IsWriteUst when the device reports access level 0, and clears
        /// IsWriteCalibr when it reports level 1 or lower. The loop only ever clears these flags.
        /// </summary>
        bool isWriteUst_;
        public bool IsWriteUst
        {
            get { return isWriteUst_; }
            set
            {
                this.isWriteUst_ = value;
                NotifyPropertyChangedNew("IsWriteUst");
            }
        }

        bool isWriteSystemUst_;
        public bool IsWriteSystemUst
        {
            get { return isWriteSystemUst_; }
            set
            {
                this.isWriteSystemUst_ = value;
                NotifyPropertyChangedNew("IsWriteSystemUst");
            }
        }

        /// <summary>
        /// UstToUi, and the offline path of InitValueUst, set IsViewRs485, IsViewOscill and
        /// IsViewDiDo to true.
        /// </summary>
        bool isViewRs485_;
        public bool IsViewRs485
        {
            get { return isViewRs485_; }
            set
            {
                isViewRs485_ = value;
                NotifyPropertyChangedNew("IsViewRs485");
            }
        }

        bool isViewOscill_;
        public bool IsViewOscill
        {
            get { return isViewOscill_; }
            set
            {
                isViewOscill_ = value;
                NotifyPropertyChangedNew("IsViewOscill");
            }
        }

        bool isWriteCalibr_;
        public bool IsWriteCalibr
        {
            get { return isWriteCalibr_; }
            set
            {
                isWriteCalibr_ = value;
                NotifyPropertyChangedNew("IsWriteCalibr");
            }
        }

        bool isServiceMode_;
        public bool IsServiceMode
        {
            get { return isServiceMode_; }
            set
            {
                isServiceMode_ = value;
                NotifyPropertyChangedNew("IsServiceMode");
            }
        }

        bool isViewDiDo_ = true;

        public bool IsViewDiDo
        {
            get { return isViewDiDo_; }
            set
            {
                isViewDiDo_ = value;
                NotifyPropertyChangedNew("IsViewDiDo");
            }
        }



        /// <summary>
        /// Number of consecutive failed passes tolerated before the loop reacts. A successful pass
        /// lowers any value above 3 back to 3, so a larger value set from outside lasts only until
        /// the link recovers; smaller values are kept.
        /// </summary>
        public int countTryUpdate = 3;
        /// <summary>
        /// StartUpdateThread creates both threads and CloseThreadUpdate ends them.
        /// IsStopUpdateDateTime is the exit flag of the date-time loop, while the data loop watches
        /// IsStopThreadUpdate.
        /// </summary>
        Thread UpdateDataThread_;
        Thread UpdateDateTimeThread_;
        bool IsStopUpdateDateTime = false;

        SynchronizationContext uiContext;

        /// <summary>
        /// State for the one-second clock stepping in SaveOldTime and AddOneSecondToDateTime.
        /// StartUpdateThread resets all three before starting the threads.
        /// </summary>
        DateTime oldDateTime = DateTime.Now;
        int secondsToSync = 10;
        bool isSavedOldDateTime = false;

        /// <summary>
        /// startAuthorization asks this handler; with no handler attached, authorization reports
        /// false.
        /// </summary>
        public dEvent EventAuthorization;

        /// <summary>
        /// Called from the polling thread when failures reach countTryUpdate, without a null check,
        /// so a handler must be attached before polling runs. Answering SM_Repeat makes the loop
        /// reset the port and reconnect.
        /// </summary>
        public dEventMessage eventsSoptMb;

        /// <summary>
        /// The TabLogs pass invokes this asynchronously with BeginInvoke and the argument 2
        /// whenever the power-quality update reports a new unique number.
        /// </summary>
        public dViewNotifyEvent ViewNotifyEvent;

        private readonly object _collectionOfObjectsSync = new object();

        /// <summary>
        /// Can be called from any thread, because the work is posted to uiContext and runs
        /// asynchronously; the caller does not wait for the masks to be rebuilt.
        /// </summary>
        private void updateM4BitMaskUi()
        {
            uiContext.Post(new SendOrPostCallback(updateM4BitMaskUi_), null);
        }

        /// <summary>
        /// The six mask collections are rebuilt only when entry 0 does not hold 1 + currentCountDi
        /// items; with 8 DI, each gets 9 BitModels for bits 0..8. Every BitModel and every DiModel2
        /// is then refreshed from its setting, so a changed setting value shows even when no
        /// rebuild was needed.
        /// </summary>
        void updateM4BitMaskUi_(object o)
        {
            if (diLogicBitMask_[0].Count != (1 + currentCountDi))
            {
                for (int i = 0; i < diLogicBitMask_.Count; i++)
                {
                    diLogicBitMask_[i].Clear();
                }

                for (int i = 0; i < 1 + currentCountDi; i++)
                {
                    diLogicBitMask_[0].Add(new BitModel(i, OSCmatDi_));
                    diLogicBitMask_[1].Add(new BitModel(i, MAX_reset_));
                    diLogicBitMask_[2].Add(new BitModel(i, M4.DO_Reset));
                    diLogicBitMask_[3].Add(new BitModel(i, M4_DO_1.DO_Reset));
                    diLogicBitMask_[4].Add(new BitModel(i, M4_DO_2.DO_Reset));
                    diLogicBitMask_[5].Add(new BitModel(i, M4_DO_3.DO_Reset));
                }
            }

            for (int j = 0; j < diLogicBitMask_.Count; j++)
            {
                ObservableCollection<BitModel> mdl = diLogicBitMask_[j];
                for (int i = 0; i < mdl.Count; i++)
                {
                    mdl[i].UpdateBySetting();
                }
            }

            for (int i = 0; i < DiModels.Count; i++)
            {
                DiModels[i].UpdateBySettings();
            }
        }

        /// <summary>
        /// Returns at once unless the stop flag is set, so calling it again while polling runs does
        /// not start a second pair of threads. Both threads are background STA threads, so they do
        /// not keep the process alive.
        /// </summary>
        public void StartUpdateThread()
        {
            if (IsStopThreadUpdate == false)
            {
                return;
            }
            IsStopThreadUpdate = false;
            // Обновление модели из устройства 
            UpdateDataThread_ = new Thread(UpdateCurrentModel);
            UpdateDataThread_.SetApartmentState(ApartmentState.STA);
            UpdateDataThread_.IsBackground = true;
            UpdateDataThread_.Start();


            // Обновление даты и времени компонента


            oldDateTime = DateTime.Now;
            // The clock-stepping state is reset before the date-time thread starts, so that thread
            // begins from the values of this run.
            secondsToSync = 10;
            IsStopUpdateDateTime = false;
            isSavedOldDateTime = false;
            UpdateDateTimeThread_ = new Thread(UpdateDateTime);
            UpdateDateTimeThread_.SetApartmentState(ApartmentState.STA);
            UpdateDateTimeThread_.IsBackground = true;
            UpdateDateTimeThread_.Start();

        }
        /// <summary>
        /// The finalizer runs CloseThreadUpdate when the object is collected.
        /// </summary>
        ~Iris120ModelView()
        {
            CloseThreadUpdate();
        }
        /// <summary>
        /// Each flag is set before the matching Abort, so a loop that reaches its check first exits
        /// normally. MUpdate's own threads are told to stop through ShouldStopUpdateThreads rather
        /// than being aborted here.
        /// </summary>
        public void CloseThreadUpdate()
        {
            IsStopThreadUpdate = true;
            if (UpdateDataThread_ != null) UpdateDataThread_.Abort();
            IsStopUpdateDateTime = true;
            if (UpdateDateTimeThread_ != null) UpdateDateTimeThread_.Abort();

            this.MUpdate.ShouldStopUpdateThreads = true;
        }
        /// <summary>
        /// Clears only M5; the other child view models keep their data.
        /// </summary>
        public void ResetAllModelView()
        {
            M5.Clear();
        }


        /// <summary>
        /// SaveOldTime arms AddOneSecondToDateTime, which does nothing until a time has been saved.
        /// </summary>
        void SaveOldTime(DateTime dateTime)
        {
            oldDateTime = dateTime;
            isSavedOldDateTime = true;
        }
        /// <summary>
        /// Each step adds one second, pushes the result to Global.SetTimeIris and counts it in
        /// secondsToSync. With 12:00:00 saved, three steps give 12:00:03.
        /// </summary>
        void AddOneSecondToDateTime()
        {
            if (isSavedOldDateTime == true)
            {
                oldDateTime = oldDateTime.AddSeconds(1);
                Global.SetTimeIris(oldDateTime);
                secondsToSync++;
            }
        }
        /// <summary>
        /// A DateTime with 100 ticks or fewer, such as DateTime.MinValue with 0 ticks, is ignored,
        /// so a failed read does not overwrite the shared device time.
        /// </summary>
        void SetTimeIrisFromModbus()
        {
            // Запись даты и времени в программу
            DateTime currentTimeIris = Global.modbusClient.GetMemMap().GetDateTime();
            if (currentTimeIris.Ticks > 100)
            {
                Global.SetTimeIris(currentTimeIris);
            }
        }
        /// <summary>
        /// обновление даты
        /// </summary>
        void UpdateDateTime()
        {
            // Refreshes the shared device time from the local clock every 100 ms until
            // IsStopUpdateDateTime is set. This loop does not talk to the device;
            // SetTimeIrisFromModbus does that from the polling thread.
            while (IsStopUpdateDateTime == false)
            {
                Global.UpdateTimeIrisByLocal();

                Thread.Sleep(100);

            }
        }
        /// <summary>
        /// Per-output settings indexed by output 0..2; their ids are the constructor bases plus the
        /// index.
        /// </summary>
        Setting_Model[] AoMeasId_ = new Setting_Model[3];

        Setting_Model[] AoMeasRange_ = new Setting_Model[3];

        Setting_Model[] AoMeasMinP_ = new Setting_Model[3];
        Setting_Model[] AoMeasMaxP_ = new Setting_Model[3];
        Setting_Model[] AoMeasMinS_ = new Setting_Model[3];
        Setting_Model[] AoMeasMaxS_ = new Setting_Model[3];

        /// <summary>
        /// Name grids where the row is the channel and the column is one of the four ints of its
        /// name.
        /// </summary>
        Setting_Model[,] DiUserNames_ = new Setting_Model[15, 4];
        Setting_Model[,] DoUserNames_ = new Setting_Model[4, 4];

        /// <summary>
        /// Polling loop on its own thread. Each pass reads the device state, does only the work of
        /// the active tab and sleeps, usually for 1 s. A pass with a failed read counts as an
        /// error, and enough consecutive errors ask the user whether to reconnect. The loop exits
        /// when IsStopThreadUpdate is set or the thread is aborted.
        /// </summary>
        private void UpdateCurrentModel()
        {
            int CountErrors = 0;
            bool isErr = false;

            while (true)
            {

                if (IsStopThreadUpdate)
                {
                    return;
                }
                try
                {
                    bool isCriteriaUpdate = true;
                    // While offline, outside the device window or paused, the loop idles in 1 s
                    // steps and counts nothing. InitValueUst sets the pause while it reads the
                    // full settings block.
                    if (IsOffline || Global.IsIrisWindow == false || IsPauseThreadUpdate || IsPauseThreadUpdate1)
                    {
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }

                    // A null device state marks the pass as failed, but the switch still runs, and
                    // each branch skips its device reads when isCriteriaUpdate is false.
                    var currentDevState = Global.modbusClient.GetMemMap().GetDevState();
                    Thread.Sleep(10);
                    if (currentDevState != null)
                    {
                        // Write modes follow a lowered access level: level 0 drops settings write
                        // mode, and level 0 or 1 drops calibration write mode.
                        if (currentDevState.AccessLevel == 0 && IsWriteUst == true)
                        {
                            IsWriteUst = false;
                        }
                        if (currentDevState.AccessLevel <= 1 && IsWriteCalibr == true)
                        {
                            IsWriteCalibr = false;
                        }
                        // Each pass with a state refreshes Global.UD and the self-diagnostic word,
                        // and takes the shared time from the device.
                        Global.UD = currentDevState.AccessLevel;
                        Global.UpdateDiagInfo(29, currentDevState.SelfDiagWord);
                        SetTimeIrisFromModbus();
                    }
                    else
                    {
                        isCriteriaUpdate = false;
                    }

                    // The flag is snapshotted before the tab work and cleared after the switch
                    // only when the snapshot was true. A tab change flagged during a pass that
                    // began with it false is therefore handled on the next pass.
                    var IsNew = IsNewActiveModel;
                    switch (ActiveModelName)
                    {
                        case "TabInfo":
                            {
                                // Reads the production dates and the firmware and BLE versions,
                                // and stores M3's nominal U2 and I2 in the device info.
                                if (isCriteriaUpdate)
                                {
                                    M1.SetDTProductionDevice(Global.modbusClient.GetMemMap().GetDateTimeProductionDevice());
                                    M1.SetDTProductionPO(Global.modbusClient.GetMemMap().GetDateTimeProductionPO());
                                    M1.VershionPo = Global.modbusClient.GetMemMap().GetVersionPO();
                                    M1.VershionBle = Global.modbusClient.GetMemMap().GetVersionBLE();
                                    var infodevice = M1.GetInfodeviceMask();
                                    infodevice.U2nom = M3.U2n.Value;
                                    infodevice.I2nom = M3.I2n.Value;
                                    M1.SetInfoDevice(infodevice);
                                }
                                break;
                            }
                        case "TabMeas":
                            {
                                if (isCriteriaUpdate)
                                {
                                    // M2.UpdateData receives m3_ by reference. The && chain stops
                                    // at the first failure: when the measurements fail, the DI/DO
                                    // and phase updates are skipped for that pass.
                                    isCriteriaUpdate = M2.UpdateData(ref m3_);
                                }
                                isCriteriaUpdate = isCriteriaUpdate && UpdateM2DiDoModel();
                                isCriteriaUpdate = isCriteriaUpdate && UpdatePhases();
                                System.Threading.Thread.Sleep(1000);
                                break;
                            }
                        case "TabDiDo":
                            {
                                // UpdateDiDoModel returns nothing, so only the device-state read
                                // decides whether this pass succeeds.
                                if (isCriteriaUpdate)
                                {
                                    UpdateDiDoModel();
                                }
                                System.Threading.Thread.Sleep(1000);
                                break;
                            }
                        case "TabOsc":
                            {
                                if (isCriteriaUpdate)
                                {
                                    // M5 receives the nominal values, the DI names, the block name
                                    // and the serial number; this tab waits 1.5 s between passes.
                                    isCriteriaUpdate = M5.Update(M3.I2n.Value, M3.U2n.Value, GetDiNames(), this.M6.BlName, DeviceData.SerialNum.ToString());
                                }
                                System.Threading.Thread.Sleep(1500);
                                break;
                            }
                        case "TabComm":
                            {
                                // The pass fails when the state read or GetEthBackpackAuto fails.
                                // Ethernet diagnostics are read only when HasEthBp comes back
                                // true.
                                if (isCriteriaUpdate && Global.modbusClient.GetMemMap().GetEthBackpackAuto(ref hasEthBp))
                                {
                                    HasEthBp = hasEthBp;
                                    if (HasEthBp)
                                    {
                                        M6.UpdateEthDiag();
                                    }
                                }
                                else
                                {
                                    isCriteriaUpdate = false;
                                }
                                System.Threading.Thread.Sleep(1000);
                                break;
                            }
                        case "TabLogs":
                            {
                                // This branch has no sleep, so apart from the 10 ms after the
                                // state read the log tab polls back to back. UniqNumber stays 0
                                // when the state read failed. Any value that differs from
                                // ElModelView_.LastTimestamp, including that 0, fires
                                // ViewNotifyEvent once and is then remembered.
                                bool IsWindowIsLarge = false;
                                uint UniqNumber = 0;
                                if (isCriteriaUpdate)
                                {
                                    this.PqModelView.Update(out IsWindowIsLarge, out UniqNumber);
                                }
                                if (this.ViewNotifyEvent != null && this.ElModelView_.LastTimestamp != UniqNumber)
                                {
                                    this.ViewNotifyEvent.BeginInvoke(2, null, null);
                                    this.ElModelView_.LastTimestamp = UniqNumber;
                                }
                                break;
                            }
                        case "TabUpd":
                            {
                                // MUpdate reloads its settings only on the first pass after the
                                // tab opens; its data is read on every pass.
                                if (IsNew)
                                {
                                    isCriteriaUpdate = isCriteriaUpdate && MUpdate.UpdateSettings(IsOffline);
                                }
                                isCriteriaUpdate = isCriteriaUpdate && MUpdate.UpdateData();
                                System.Threading.Thread.Sleep(1000);
                                break;
                            }
                        default:
                            {
                                // Other tabs run only checkIsFirmware, so a lost link is still
                                // counted on tabs that have no reads of their own.
                                isCriteriaUpdate = isCriteriaUpdate && Global.modbusClient.GetMemMap().checkIsFirmware();
                                System.Threading.Thread.Sleep(1000);
                                break;
                            }
                    }

                    if (IsNew)
                    {
                        IsNewActiveModel = false;
                    }

                    // A good pass clears the error count and caps countTryUpdate at 3; a bad pass
                    // adds one.
                    if (isCriteriaUpdate == false)
                    {
                        CountErrors++;
                    }
                    else
                    {
                        CountErrors = 0;
                        isErr = false;

                        if (countTryUpdate > 3)
                        {
                            countTryUpdate = 3;
                        }
                    }
                    // With countTryUpdate at 3, the third consecutive failure asks eventsSoptMb.
                    // SM_Repeat resets the serial transport, reconnects and restarts the count.
                    // Any other answer only resets the serial transport and leaves the count, so
                    // the next failed pass asks again.
                    if (CountErrors >= countTryUpdate)
                    {
                        isErr = true;

                        if (eventsSoptMb() == SostMessage.SM_Repeat)
                        {
                            if (isErr == true)
                            {
                                Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();
                            }
                            this.ReconectDevice();
                            CountErrors = 0;
                            continue; // Перезапуск обношвения данных после перезагрузки прибора
                        }
                        else
                        {
                            // новая сброс чрез crc  поэтомы надо сбросить порт чтобы моэно было заново
                            // считать так как не пришел отевт от перрифирии
                            Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();
                        }
                    }

                }
                catch (System.Exception ex)
                {
                    // Any exception frees the transport mutex so the next pass is not locked out.
                    // The exception is not logged; it counts as a failed pass, and the loop goes
                    // on after 1 s.
                    Global.modbusClient.GetMemMap().modbusTransport.ReleaseMutex();
                    CountErrors++;
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Defers to EventAuthorization and returns false when nothing is attached.
        /// </summary>
        public override bool startAuthorization()
        {
            if (EventAuthorization == null)
            {
                return false;
            }
            return EventAuthorization();
        }



        /// <summary>
        /// Only re-raises DurationOscill so that bindings recompute it.
        /// </summary>
        public override void NotifierRes()
        {
            this.NotifyPropertyChangedNew("DurationOscill");
        }

        /// <summary>
        /// Computes the duration value from M5 and M3 settings without the device. N is 3 for
        /// channel lists 7 or 56 and 6 otherwise. OscD 0..3 picks a multiplier of 1, 2, 0.5 or
        /// 0.25, and any other value keeps 1. FreqSetting 0 selects 1000 and any other value 1200.
        /// For example, N 3, OscD 0 and FreqSetting 0 give 6502 / 1000 = 6.502, while N 6, OscD 1
        /// and FreqSetting 1 give 4064 / 2400 ≈ 1.693.
        /// </summary>
        public float SetDurationOscillOffline()
        {
            int N = 0;

            int count = M5.ListChannels.Value;
            if (count == 7 || count == 56)
            {
                N = 3;
            }
            else
            {
                N = 6;
            }

            double size_point = 1;
            switch (M5.OscD.Value)
            {
                case 0: size_point = 1; break;
                case 1: size_point = 2; break;
                case 2: size_point = 0.5; break;
                case 3: size_point = 0.25; break;
            }

            int points_in_period = (int)(size_point * (M3.FreqSetting.Value == 0 ? (1000) : (1200)));
            // The integer division happens first: 65024 / 10 is 6502 with the remainder dropped,
            // and only then comes the float division by the points per period.
            return (65024 / ((N + 1 + 1) * 2)) / (float)points_in_period;
        }

        /// <summary>
        /// Set when the active tab changes and cleared by the polling loop after one pass.
        /// UpdateDiDoModel, UpdateM2DiDoModel and the TabUpd branch use it to force a one-time
        /// reload.
        /// </summary>
        public bool IsNewActiveModel { get; internal set; }

        /// <summary>
        /// Spreads the flat settings array into the view models. Each setting's Value is loaded
        /// from its fixed index and SetMvCommon(this) is called on it, then the child view models
        /// refresh, and the name grids are filled last. The array needs at least 476 entries, since
        /// index 475 is read. The method ends by clearing IsPauseThreadUpdate, so polling resumes
        /// whenever it runs.
        /// </summary>
        public bool UstToUi(int[] allUstValue, bool isOffline = false)
        {
            this.IsOffline = isOffline;
            // The device info is built from the array: DI and output counts from 167 and 168, size
            // from 166's neighbour 165, power from 166, nominal U2 and I2 from 17 and 20, and the
            // function type from 474. The device id is fixed and Rs485Count is 1.
            ParamInfo paramInfo = new ParamInfo();
            paramInfo.dInCount = allUstValue[167];
            paramInfo.dOutCount = allUstValue[168];
            paramInfo.size = allUstValue[165];
            paramInfo.power = allUstValue[166];
            paramInfo.U2nom = allUstValue[17];
            paramInfo.I2nom = allUstValue[20];
            paramInfo.Rs485Count = 1;
            paramInfo.deviceId = DeviceId.ir129;
            paramInfo.devFuncType = allUstValue[474];
            M1.SetInfoDevice(paramInfo, isOffline);

            {
                // The three view flags are set to true unconditionally.
                IsViewRs485 = true;
            }

            {
                IsViewOscill = true;
            }

            {
                IsViewDiDo = true;
            }

            IsDevFuncCodeTelemetry = allUstValue[474] != 0;

            M3.U1n.Value = allUstValue[16];
            M3.U2n.Value = allUstValue[17];
            M3.U2nDop.Value = allUstValue[18];
            M3.I1n.Value = allUstValue[19];
            M3.I2n.Value = allUstValue[20];

            // These self-assignments re-run the UnRes and InRes setters now that the nominal
            // values are in place. ButtonDeltaRevert, MMS_enabled and IsShowSecondaryUstVersion
            // below use the same self-assignment.
            M3.UnRes = M3.UnRes;
            M3.InRes = M3.InRes;


            M3.ViewsEnabledMV.ModeView120.Value = allUstValue[22];
            M3.ColorDiods.Value = allUstValue[44];
            M3.Dsp.Value = allUstValue[37];
            M3.PeriodAver.Value = allUstValue[42];
            M3.AvtoDel.Value = allUstValue[27];
            M3.MulM.Value = allUstValue[25];
            M3.MulK.Value = allUstValue[26];
            M3.PosSep.Value = allUstValue[23];
            M3.Bright.Value = allUstValue[41];
            M3.PerUpdate.Value = allUstValue[39];
            M3.Hyst.Value = allUstValue[40];
            M3.ZeroZone.Value = allUstValue[38];
            M3.ColorMode.Value = allUstValue[43];

            M3.ColorI1.Value = allUstValue[45];
            M3.ColorI2.Value = allUstValue[46];
            M3.ColorI3.Value = allUstValue[47];
            M3.ButtonDelta.Value = allUstValue[388];
            // ButtonDelta gets SetMvCommon right after its value, ahead of the other M3 settings,
            // which get theirs further down; ButtonDeltaRevert is then re-run.
            M3.ButtonDelta.SetMvCommon(this);
            M3.ButtonDeltaRevert = M3.ButtonDeltaRevert;
            M3.GranI1.Value = allUstValue[53];
            M3.GranI2.Value = allUstValue[54];

            M3.ColorU1.Value = allUstValue[48];
            M3.ColorU2.Value = allUstValue[49];
            M3.ColorU3.Value = allUstValue[50];
            M3.ColorU4.Value = allUstValue[51];
            M3.ColorU5.Value = allUstValue[52];
            M3.GranU1.Value = allUstValue[55];
            M3.GranU2.Value = allUstValue[56];
            M3.GranU3.Value = allUstValue[57];
            M3.GranU4.Value = allUstValue[58];
            M3.FreqSetting.Value = allUstValue[24];
            M3.Tt.Value = allUstValue[14];
            M3.ViewsEnabledMV.Tn.Value = allUstValue[13];
            M3.MaskIInv.Value = allUstValue[164];
            M3.Time2.Value = allUstValue[4];
            // NotifierRes is called here and again after the SetMvCommon calls.
            M3.NotifierRes();

            OSCmatDi.Value = allUstValue[98];
            MAX_reset.Value = allUstValue[99];

            // Each output view model copies its own indices out of the same array, which is passed
            // by ref.
            for (int i = 0; i < M4_DO_N.Length; i++)
            {
                M4_DO_N[i].SetAllUstValues(ref allUstValue);
            }
            // The masks are refreshed only after OSCmatDi, MAX_reset and the output settings are
            // in place, because they read those settings' values.
            updateM4BitMaskUi();



            // Entries of M5.PoOsc are matched by NumBitPo to fixed indices, and ids not listed are
            // left unchanged. PQ_U_Penalty_on may have no GranSignPo, so it is null-checked.
            // PQ_U_Penalty_on and the four energy entries carry DopSettings whose Id is their own
            // array index.
            for (int i = 0; i < M5.PoOsc.Count(); i++)
            {
                MemoryMapDevice.IdPoIris120 baseId = (MemoryMapDevice.IdPoIris120)M5.PoOsc[i].NumBitPo;
                switch (baseId)
                {
                    case MemoryMapDevice.IdPoIris120.a1_IStMax_: M5.PoOsc[i].GranSignPo.Value = allUstValue[104]; break;
                    case MemoryMapDevice.IdPoIris120.a1_IS2_A1_: M5.PoOsc[i].GranSignPo.Value = allUstValue[106]; break;
                    case MemoryMapDevice.IdPoIris120.a1_3U0_: M5.PoOsc[i].GranSignPo.Value = allUstValue[105]; break;
                    case MemoryMapDevice.IdPoIris120.a1_Fmin_: M5.PoOsc[i].GranSignPo.Value = allUstValue[107]; break;
                    case MemoryMapDevice.IdPoIris120.a1_Fmax_: M5.PoOsc[i].GranSignPo.Value = allUstValue[108]; break;
                    case MemoryMapDevice.IdPoIris120.a1_ROCOF_: M5.PoOsc[i].GranSignPo.Value = allUstValue[109]; break;
                    case MemoryMapDevice.IdPoIris120.a1_DeltaI_: M5.PoOsc[i].GranSignPo.Value = allUstValue[181]; break;
                    case MemoryMapDevice.IdPoIris120.a1_DeltaU_: M5.PoOsc[i].GranSignPo.Value = allUstValue[183]; break;


                    case MemoryMapDevice.IdPoIris120.a1_Umin_: M5.PoOsc[i].GranSignPo.Value = allUstValue[184]; break;
                    case MemoryMapDevice.IdPoIris120.a1_Umax_: M5.PoOsc[i].GranSignPo.Value = allUstValue[185]; break;
                    case MemoryMapDevice.IdPoIris120.a1_dU_: M5.PoOsc[i].GranSignPo.Value = allUstValue[186]; break;
                    case MemoryMapDevice.IdPoIris120.a1_dF_: M5.PoOsc[i].GranSignPo.Value = allUstValue[187]; break;
                    case MemoryMapDevice.IdPoIris120.a1_dFdt_: M5.PoOsc[i].GranSignPo.Value = allUstValue[188]; break;
                    case MemoryMapDevice.IdPoIris120.a1_I2_A1_perc_: M5.PoOsc[i].GranSignPo.Value = allUstValue[189]; break;
                    case MemoryMapDevice.IdPoIris120.PQ_U_Penalty_on:
                        {
                            if (M5.PoOsc[i].GranSignPo != null)
                                M5.PoOsc[i].GranSignPo.Value = allUstValue[182];
                            for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); j++)
                                M5.PoOsc[i].DopSettings[j].Value = allUstValue[M5.PoOsc[i].DopSettings[j].Id];
                            break;
                        }
                    case MemoryMapDevice.IdPoIris120.Reverse_active_energy_Wr: case MemoryMapDevice.IdPoIris120.Direct_active_energy_Wd:
                    case MemoryMapDevice.IdPoIris120.Clear_Wr: case MemoryMapDevice.IdPoIris120.Clear_Wd:
                        {
                            for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); j++)
                                M5.PoOsc[i].DopSettings[j].Value = allUstValue[M5.PoOsc[i].DopSettings[j].Id];
                            break;
                        }
                    case MemoryMapDevice.IdPoIris120.Balance_on_input: M5.PoOsc[i].GranSignPo.Value = allUstValue[254]; break;
                    case MemoryMapDevice.IdPoIris120.Balance_on_output: M5.PoOsc[i].GranSignPo.Value = allUstValue[259]; break;
                }
            }

            // M5.PoOscPrimary uses the same index map, without the balance entries. Here
            // PQ_U_Penalty_on loads only its DopSettings, and GranSignPo is used without a null
            // check in the threshold cases.
            for (int i = 0; i < M5.PoOscPrimary.Count(); i++)
            {
                MemoryMapDevice.IdPoIris120 baseId = (MemoryMapDevice.IdPoIris120)M5.PoOscPrimary[i].NumBitPo;
                switch (baseId)
                {
                    case MemoryMapDevice.IdPoIris120.a1_IStMax_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[104]; break;
                    case MemoryMapDevice.IdPoIris120.a1_IS2_A1_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[106]; break;
                    case MemoryMapDevice.IdPoIris120.a1_3U0_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[105]; break;
                    case MemoryMapDevice.IdPoIris120.a1_Fmin_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[107]; break;
                    case MemoryMapDevice.IdPoIris120.a1_Fmax_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[108]; break;
                    case MemoryMapDevice.IdPoIris120.a1_ROCOF_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[109]; break;
                    case MemoryMapDevice.IdPoIris120.a1_DeltaI_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[181]; break;
                    case MemoryMapDevice.IdPoIris120.a1_DeltaU_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[183]; break;
                    case MemoryMapDevice.IdPoIris120.PQ_U_Penalty_on:
                    case MemoryMapDevice.IdPoIris120.Reverse_active_energy_Wr: case MemoryMapDevice.IdPoIris120.Direct_active_energy_Wd:
                    case MemoryMapDevice.IdPoIris120.Clear_Wr: case MemoryMapDevice.IdPoIris120.Clear_Wd:
                        {
                            for (int j = 0; j < M5.PoOscPrimary[i].DopSettings.Count(); j++)
                                M5.PoOscPrimary[i].DopSettings[j].Value = allUstValue[M5.PoOscPrimary[i].DopSettings[j].Id];
                            break;
                        }
                    case MemoryMapDevice.IdPoIris120.a1_Umin_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[184]; break;
                    case MemoryMapDevice.IdPoIris120.a1_Umax_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[185]; break;
                    case MemoryMapDevice.IdPoIris120.a1_dU_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[186]; break;
                    case MemoryMapDevice.IdPoIris120.a1_dF_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[187]; break;
                    case MemoryMapDevice.IdPoIris120.a1_dFdt_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[188]; break;
                    case MemoryMapDevice.IdPoIris120.a1_I2_A1_perc_: M5.PoOscPrimary[i].GranSignPo.Value = allUstValue[189]; break;
                }
            }

            // M5.UpdateSettings runs only after its four values are set.
            M5.PoFlagsOsc.Value = allUstValue[32];
            M5.OscD.Value = allUstValue[33];
            M5.OscLength.Value = allUstValue[277];
            M5.ListChannels.Value = allUstValue[36];
            M5.UpdateSettings();
            // Offline, five oscillogram entries numbered 1..5 and stamped with the current time
            // are added.
            if (isOffline)
            {
                for (UInt32 i = 1; i < 6; i++)
                {
                    M5.addOscillInfo(i, i, "Осциллограмма " + i, 1f, DateTime.Now, "причина", "прчн", "", "");
                }
            }

            // The communication settings map one-to-one between fixed indices and M6 settings.
            // UiToUst writes each back to the same index, so a new M6 setting needs matching lines
            // in both methods.
            M6.AddresMb.Value = allUstValue[110];
            M6.SpeedMb.Value = allUstValue[111];
            M6.Parity.Value = allUstValue[112];
            M6.StopBits.Value = allUstValue[113];

            M6.TypeProtocol.Value = allUstValue[95];
            M6.ChAddr.Value = allUstValue[114];
            M6.AsduAddr.Value = allUstValue[115];
            M6.ChLen.Value = allUstValue[116];
            M6.AsduLen.Value = allUstValue[117];
            M6.CotLen.Value = allUstValue[118];
            M6.IoaLen.Value = allUstValue[119];
            M6.AcceptTimeout.Value = allUstValue[120];
            M6.RepeatTimeout.Value = allUstValue[121];
            M6.UseSingleCharACK.Value = allUstValue[122];
            M6.LinkTimeout.Value = allUstValue[123];
            M6.UseSpontaneous.Value = allUstValue[124];
            M6.Db_i.Value = allUstValue[125];
            M6.Db_u.Value = allUstValue[126];
            M6.Db_f.Value = allUstValue[127];
            M6.Db_power.Value = allUstValue[128];
            M6.Db_cosFi.Value = allUstValue[129];

            M6.Db_i_rel.Value = allUstValue[289];
            M6.Db_u_rel.Value = allUstValue[290];
            M6.Db_f_rel.Value = allUstValue[291];
            M6.Db_power_rel.Value = allUstValue[292];
            M6.Db_cosFi_rel.Value = allUstValue[293];

            M6.Db_i_rel_flag.Value = allUstValue[294];
            M6.Db_u_rel_flag.Value = allUstValue[295];
            M6.Db_f_rel_flag.Value = allUstValue[296];
            M6.Db_power_rel_flag.Value = allUstValue[297];
            M6.Db_cosfi_rel_flag.Value = allUstValue[298];

            M6.ClearBufFlag.Value = allUstValue[287];
            M6.Aos101Type.Value = allUstValue[130];
            M6.BgPeriodSynch.Value = allUstValue[131];
            M6.BtOff.Value = allUstValue[278];
            M6.TimeSynch.Value = allUstValue[132];
            M6.TimeBtMin.Value = allUstValue[3];

            M6.SNTP_enabled.Value = allUstValue[324];
            M6.SNTP_ip.Value = allUstValue[325];
            M6.SNTP_ipPort.Value = allUstValue[326];

            M6.MMS_enabled.Value = allUstValue[328];
            M6.MMS_Port.Value = allUstValue[374];

            M6.P104_enabled.Value = allUstValue[327];
            M6.P104_ip.Value = allUstValue[329];
            M6.P104_ipMask.Value = allUstValue[330];
            M6.P104_ipGateway.Value = allUstValue[331];
            M6.P104_ipPort.Value = allUstValue[332];
            M6.P104_AsduAddr.Value = allUstValue[333];
            M6.P104_AcceptTimeout.Value = allUstValue[334];
            M6.P104_RepeatTimeout.Value = allUstValue[335];
            M6.P104_LinkTimeout.Value = allUstValue[336];
            M6.P104_UseSpontaneous.Value = allUstValue[337];
            M6.P104_Db_i.Value = allUstValue[338];
            M6.P104_Db_u.Value = allUstValue[339];
            M6.P104_Db_f.Value = allUstValue[340];
            M6.P104_Db_power.Value = allUstValue[341];
            M6.P104_Db_cosFi.Value = allUstValue[342];

            M6.P104_Db_i_rel.Value = allUstValue[343];
            M6.P104_Db_u_rel.Value = allUstValue[344];
            M6.P104_Db_f_rel.Value = allUstValue[345];
            M6.P104_Db_power_rel.Value = allUstValue[346];
            M6.P104_Db_cosFi_rel.Value = allUstValue[347];

            M6.P104_Db_i_rel_flag.Value = allUstValue[348];
            M6.P104_Db_u_rel_flag.Value = allUstValue[349];
            M6.P104_Db_f_rel_flag.Value = allUstValue[350];
            M6.P104_Db_power_rel_flag.Value = allUstValue[351];
            M6.P104_Db_cosfi_rel_flag.Value = allUstValue[352];

            M6.P104_BgPeriodSynch.Value = allUstValue[353];
            M6.P104_ClearBufFlag.Value = allUstValue[355];
            M6.P104_UseTimezone.Value = allUstValue[356];
            M6.P104_t0.Value = allUstValue[357];
            M6.P104_t1.Value = allUstValue[358];
            M6.P104_t2.Value = allUstValue[359];
            M6.P104_t3.Value = allUstValue[360];
            M6.P104_k.Value = allUstValue[361];
            M6.P104_w.Value = allUstValue[362];
            M6.P104_Aos101Type.Value = allUstValue[363];

            M6.BpAddresMb.Value = allUstValue[366];
            M6.BpSpeedMb.Value = allUstValue[367];
            M6.BpParity.Value = allUstValue[368];
            M6.BpStopBits.Value = allUstValue[369];

            M6.Bp_TimezoneMin.Value = allUstValue[323];
            M6.SNTP_periodSec.Value = allUstValue[371];
            M6.DHCP_enabled.Value = allUstValue[378];

            M6.BpTypeProtocol.Value = allUstValue[133];
            M6.BpChAddr.Value = allUstValue[134];
            M6.BpAsduAddr.Value = allUstValue[135];
            M6.BpChLen.Value = allUstValue[136];
            M6.BpAsduLen.Value = allUstValue[137];
            M6.BpCotLen.Value = allUstValue[138];
            M6.BpIoaLen.Value = allUstValue[139];

            M6.BpAcceptTimeout.Value = allUstValue[140];
            M6.BpRepeatTimeout.Value = allUstValue[141];
            M6.BpUseSingleCharACK.Value = allUstValue[142];
            M6.BpLinkTimeout.Value = allUstValue[143];
            M6.BpUseSpontaneous.Value = allUstValue[144];
            M6.BpDb_i.Value = allUstValue[145];
            M6.BpDb_u.Value = allUstValue[146];
            M6.BpDb_f.Value = allUstValue[147];
            M6.BpDb_power.Value = allUstValue[148];
            M6.BpDb_cosFi.Value = allUstValue[149];

            M6.BpDb_i_rel.Value = allUstValue[150];
            M6.BpDb_u_rel.Value = allUstValue[151];
            M6.BpDb_f_rel.Value = allUstValue[152];
            M6.BpDb_power_rel.Value = allUstValue[153];
            M6.BpDb_cosFi_rel.Value = allUstValue[154];

            M6.BpDb_i_rel_flag.Value = allUstValue[155];
            M6.BpDb_u_rel_flag.Value = allUstValue[156];
            M6.BpDb_f_rel_flag.Value = allUstValue[157];
            M6.BpDb_power_rel_flag.Value = allUstValue[158];
            M6.BpDb_cosfi_rel_flag.Value = allUstValue[159];

            M6.BpBgPeriodSynch.Value = allUstValue[160];
            M6.BpTimeSynch.Value = allUstValue[161];
            M6.BpClearBufFlag.Value = allUstValue[162];
            M6.BpAos101Type.Value = allUstValue[163];

            // The second-port settings 379..387 get SetMvCommon immediately below; the rest of M6
            // gets it later.
            M6.DHCP_enabled2.Value = allUstValue[379];
            M6.SNTP_enabled2.Value = allUstValue[380];
            M6.SNTP_ip2.Value = allUstValue[381];
            M6.SNTP_ipPort2.Value = allUstValue[382];
            M6.P104_ip2.Value = allUstValue[383];
            M6.P104_ipMask2.Value = allUstValue[384];
            M6.P104_ipGateway2.Value = allUstValue[385];
            M6.Redundancy.Value = allUstValue[386];
            M6.EthWriteDisabled.Value = allUstValue[387];

            M6.DHCP_enabled2.SetMvCommon(this);
            M6.SNTP_enabled2.SetMvCommon(this);
            M6.SNTP_ip2.SetMvCommon(this);
            M6.SNTP_ipPort2.SetMvCommon(this);
            M6.P104_ip2.SetMvCommon(this);
            M6.P104_ipMask2.SetMvCommon(this);
            M6.P104_ipGateway2.SetMvCommon(this);
            M6.Redundancy.SetMvCommon(this);
            M6.EthWriteDisabled.SetMvCommon(this);

            M6.DHCP_enabled.SetMvCommon(this);
            M6.SNTP_enabled.SetMvCommon(this);
            M6.SNTP_ip.SetMvCommon(this);
            M6.SNTP_ipPort.SetMvCommon(this);

            M6.MMS_enabled.SetMvCommon(this);
            M6.MMS_Port.SetMvCommon(this);

            M6.P104_enabled.SetMvCommon(this);
            M6.P104_ip.SetMvCommon(this);
            M6.P104_ipMask.SetMvCommon(this);
            M6.P104_ipGateway.SetMvCommon(this);
            M6.P104_ipPort.SetMvCommon(this);
            M6.P104_AsduAddr.SetMvCommon(this);
            M6.P104_AcceptTimeout.SetMvCommon(this);
            M6.P104_RepeatTimeout.SetMvCommon(this);
            M6.P104_LinkTimeout.SetMvCommon(this);
            M6.P104_UseSpontaneous.SetMvCommon(this);
            M6.P104_Db_i.SetMvCommon(this);
            M6.P104_Db_u.SetMvCommon(this);
            M6.P104_Db_f.SetMvCommon(this);
            M6.P104_Db_power.SetMvCommon(this);
            M6.P104_Db_cosFi.SetMvCommon(this);

            M6.P104_Db_i_rel.SetMvCommon(this);
            M6.P104_Db_u_rel.SetMvCommon(this);
            M6.P104_Db_f_rel.SetMvCommon(this);
            M6.P104_Db_power_rel.SetMvCommon(this);
            M6.P104_Db_cosFi_rel.SetMvCommon(this);

            M6.P104_Db_i_rel_flag.SetMvCommon(this);
            M6.P104_Db_u_rel_flag.SetMvCommon(this);
            M6.P104_Db_f_rel_flag.SetMvCommon(this);
            M6.P104_Db_power_rel_flag.SetMvCommon(this);
            M6.P104_Db_cosfi_rel_flag.SetMvCommon(this);

            M6.P104_BgPeriodSynch.SetMvCommon(this);
            M6.P104_ClearBufFlag.SetMvCommon(this);
            M6.P104_UseTimezone.SetMvCommon(this);
            M6.P104_t0.SetMvCommon(this);
            M6.P104_t1.SetMvCommon(this);
            M6.P104_t2.SetMvCommon(this);
            M6.P104_t3.SetMvCommon(this);
            M6.P104_k.SetMvCommon(this);
            M6.P104_w.SetMvCommon(this);
            M6.P104_Aos101Type.SetMvCommon(this);

            M6.BpAddresMb.SetMvCommon(this);
            M6.BpSpeedMb.SetMvCommon(this);
            M6.BpParity.SetMvCommon(this);
            M6.BpStopBits.SetMvCommon(this);

            M6.Bp_TimezoneMin.SetMvCommon(this);
            M6.SNTP_periodSec.SetMvCommon(this);
            M6.BpTypeProtocol.SetMvCommon(this);
            M6.BpChAddr.SetMvCommon(this);
            M6.BpAsduAddr.SetMvCommon(this);
            M6.BpChLen.SetMvCommon(this);
            M6.BpAsduLen.SetMvCommon(this);
            M6.BpCotLen.SetMvCommon(this);
            M6.BpIoaLen.SetMvCommon(this);
            M6.BpAcceptTimeout.SetMvCommon(this);
            M6.BpRepeatTimeout.SetMvCommon(this);
            M6.BpUseSingleCharACK.SetMvCommon(this);
            M6.BpLinkTimeout.SetMvCommon(this);
            M6.BpUseSpontaneous.SetMvCommon(this);
            M6.BpDb_i.SetMvCommon(this);
            M6.BpDb_u.SetMvCommon(this);
            M6.BpDb_f.SetMvCommon(this);
            M6.BpDb_power.SetMvCommon(this);
            M6.BpDb_cosFi.SetMvCommon(this);
            M6.BpDb_i_rel.SetMvCommon(this);
            M6.BpDb_u_rel.SetMvCommon(this);
            M6.BpDb_f_rel.SetMvCommon(this);
            M6.BpDb_power_rel.SetMvCommon(this);
            M6.BpDb_cosFi_rel.SetMvCommon(this);
            M6.BpDb_i_rel_flag.SetMvCommon(this);
            M6.BpDb_u_rel_flag.SetMvCommon(this);
            M6.BpDb_f_rel_flag.SetMvCommon(this);
            M6.BpDb_power_rel_flag.SetMvCommon(this);
            M6.BpDb_cosfi_rel_flag.SetMvCommon(this);
            M6.BpBgPeriodSynch.SetMvCommon(this);
            M6.BpTimeSynch.SetMvCommon(this);
            M6.BpClearBufFlag.SetMvCommon(this);
            M6.BpAos101Type.SetMvCommon(this);

            // Offline, the Ethernet flag is forced on.
            if (isOffline)
            {
                HasEthBp = true;
            }
            // Re-runs the MMS_enabled setter once all the Ethernet values are loaded.
            M6.MMS_enabled = M6.MMS_enabled;

            {
                // Rebuilds the name from the three ints at 299..301: 3 × 4 bytes in BitConverter
                // order, zero bytes dropped, then decoded with CP866, the same encoding UiToUst
                // uses.
                byte[] encoded1 = BitConverter.GetBytes(allUstValue[299]);
                byte[] encoded2 = BitConverter.GetBytes(allUstValue[300]);
                byte[] encoded3 = BitConverter.GetBytes(allUstValue[301]);
                byte[] array = new byte[encoded1.Length + encoded2.Length + encoded3.Length];
                System.Array.Copy(encoded1, 0, array, 0, encoded1.Length);
                System.Array.Copy(encoded2, 0, array, encoded1.Length, encoded2.Length);
                System.Array.Copy(encoded3, 0, array, encoded1.Length + encoded2.Length, encoded3.Length);
                string toString = System.Text.Encoding.GetEncoding("CP866").GetString(array.Where(x => x != 0).ToArray());
                M6.SetBlName(toString);
            }

            M6.IndicationModule.Value = allUstValue[96];
            M6.IndicationClientModbusAddr.Value = allUstValue[97];

            // The calibration values at 28..30 are always loaded. The ADC calibration state is
            // read from the device, and M7 refreshed, only while calibration write mode is on.
            M7.Tcomp.Value = allUstValue[28];
            M7.ADCcomp.Value = allUstValue[30];
            M7.Sec_sign.Value = allUstValue[29];

            if (IsWriteCalibr)
            {
                M7.SetIsAdcCalibr(Global.modbusClient.GetMemMap().IsAdcValFCiC());
                M7.UpdateSettings();
            }

            // M8 receives the same nominal values as M3 (17 and 20) plus the system values at 0
            // and 165..168. In UiToUst, M8 writes 17 and 20 after M3 does, so M8's copies are what
            // get saved.
            M8.U2n.Value = allUstValue[17];
            M8.I2n.Value = allUstValue[20];
            M8.SYS_Size.Value = allUstValue[165];
            M8.SYS_Power.Value = allUstValue[166];
            M8.SYS_DinCount.Value = allUstValue[167];
            M8.SYS_DoutCount.Value = allUstValue[168];
            M8.SYS_RS485.Value = allUstValue[0];
            M8.SerialNum = DeviceData.SerialNum.ToString();
            // The production date comes from M1, which TabInfo polling fills.
            M8.DateProduction = M1.DTProductionDevice_DT;

            // MUpdate reloads its settings here, in addition to the reload at the start of
            // InitValueUst.
            MUpdate.UpdateSettings(isOffline);

            M3.U1n.SetMvCommon(this);
            M3.U2n.SetMvCommon(this);
            M3.U2nDop.SetMvCommon(this);
            M3.I1n.SetMvCommon(this);
            M3.I2n.SetMvCommon(this);
            M3.ViewsEnabledMV.ModeView120.SetMvCommon(this);
            M3.Fix.SetMvCommon(this);
            M3.ColorDiods.SetMvCommon(this);
            M3.Dsp.SetMvCommon(this);
            M3.PeriodAver.SetMvCommon(this);
            M3.AvtoDel.SetMvCommon(this);
            M3.MulM.SetMvCommon(this);
            M3.MulK.SetMvCommon(this);
            M3.PosSep.SetMvCommon(this);
            M3.Bright.SetMvCommon(this);
            M3.PerUpdate.SetMvCommon(this);
            M3.Hyst.SetMvCommon(this);
            M3.ZeroZone.SetMvCommon(this);
            M3.ColorMode.SetMvCommon(this);
            M3.ColorI1.SetMvCommon(this);
            M3.ColorI2.SetMvCommon(this);
            M3.ColorI3.SetMvCommon(this);
            M3.GranI1.SetMvCommon(this);
            M3.GranI2.SetMvCommon(this);
            M3.ColorU1.SetMvCommon(this);
            M3.ColorU2.SetMvCommon(this);
            M3.ColorU3.SetMvCommon(this);
            M3.ColorU4.SetMvCommon(this);
            M3.ColorU5.SetMvCommon(this);
            M3.GranU1.SetMvCommon(this);
            M3.GranU2.SetMvCommon(this);
            M3.GranU3.SetMvCommon(this);
            M3.GranU4.SetMvCommon(this);
            M3.FreqSetting.SetMvCommon(this);
            M3.Tt.SetMvCommon(this);
            M3.ViewsEnabledMV.Tn.SetMvCommon(this);
            M3.MaskIInv.SetMvCommon(this);
            M3.Time2.SetMvCommon(this);
            M3.NotifierRes();

            for (int i = 0; i < M4_DO_N.Length; i++)
            {
                M4_DO_N[i].DoLog.SetMvCommon(this);
                M4_DO_N[i].DoTtype.SetMvCommon(this);
                M4_DO_N[i].DoRType.SetMvCommon(this);
                M4_DO_N[i].DoInv.SetMvCommon(this);

                M4_DO_N[i].DoTTime.SetMvCommon(this);
                M4_DO_N[i].DoRTime.SetMvCommon(this);
                // PoDo may contain null entries and entries without a GranSignPo; both are
                // skipped.
                for (int j = 0; j < M4_DO_N[i].PoDo.Count(); j++)
                {
                    if (M4_DO_N[i].PoDo[j] != null)
                    {
                        if (M4_DO_N[i].PoDo[j].GranSignPo != null)
                            M4_DO_N[i].PoDo[j].GranSignPo.SetMvCommon(this);
                    }
                }

                M4_DO_N[i].PoFlagsDo.SetMvCommon(this);
                M4_DO_N[i].RS485ControlPo.SetMvCommon(this);
                M4_DO_N[i].RS485ControlCommandPo.SetMvCommon(this);
                M4_DO_N[i].PqUControlPo.SetMvCommon(this);
                M4_DO_N[i].PoFlagsDi.SetMvCommon(this);
                M4_DO_N[i].PoFlagsDiInversion.SetMvCommon(this);
            }
            // The analog output values use the same six bases as the constructor: output 2 reads
            // 310, 307, 266, 269, 272 and 275.
            for (int i = 0; i < 3; i++)
            {
                AoMeasRange_[i].Value = allUstValue[308 + i];
                AoMeasId_[i].Value = allUstValue[305 + i];

                AoMeasMinP_[i].Value = allUstValue[264 + i];
                AoMeasMaxP_[i].Value = allUstValue[267 + i];
                AoMeasMinS_[i].Value = allUstValue[270 + i];
                AoMeasMaxS_[i].Value = allUstValue[273 + i];
            }

            for (int i = 0; i < M5.PoOsc.Count(); i++)
            {
                if (M5.PoOsc[i] != null)
                {
                    if (M5.PoOsc[i].GranSignPo != null)
                        M5.PoOsc[i].GranSignPo.SetMvCommon(this);
                }
            }

            for (int i = 0; i < M5.PoOscPrimary.Count(); i++)
            {
                if (M5.PoOscPrimary[i] != null)
                {
                    M5.PoOscPrimary[i].GranSignPo.SetMvCommon(this);
                }
            }

            M5.PoFlagsOsc.SetMvCommon(this);
            M5.OscD.SetMvCommon(this);
            M5.OscLength.SetMvCommon(this);
            M5.ListChannels.SetMvCommon(this);

            M6.AddresMb.SetMvCommon(this);
            M6.SpeedMb.SetMvCommon(this);
            M6.Parity.SetMvCommon(this);
            M6.StopBits.SetMvCommon(this);

            M6.TypeProtocol.SetMvCommon(this);
            M6.ChAddr.SetMvCommon(this);
            M6.AsduAddr.SetMvCommon(this);
            M6.ChLen.SetMvCommon(this);
            M6.AsduLen.SetMvCommon(this);
            M6.CotLen.SetMvCommon(this);
            M6.IoaLen.SetMvCommon(this);
            M6.AcceptTimeout.SetMvCommon(this);
            M6.RepeatTimeout.SetMvCommon(this);
            M6.UseSingleCharACK.SetMvCommon(this);
            M6.LinkTimeout.SetMvCommon(this);
            M6.UseSpontaneous.SetMvCommon(this);
            M6.Db_i.SetMvCommon(this);
            M6.Db_u.SetMvCommon(this);
            M6.Db_f.SetMvCommon(this);
            M6.Db_power.SetMvCommon(this);
            M6.Db_cosFi.SetMvCommon(this);
            M6.Db_i_rel.SetMvCommon(this);
            M6.Db_u_rel.SetMvCommon(this);
            M6.Db_f_rel.SetMvCommon(this);
            M6.Db_power_rel.SetMvCommon(this);
            M6.Db_cosFi_rel.SetMvCommon(this);
            M6.Db_i_rel_flag.SetMvCommon(this);
            M6.Db_u_rel_flag.SetMvCommon(this);
            M6.Db_f_rel_flag.SetMvCommon(this);
            M6.Db_power_rel_flag.SetMvCommon(this);
            M6.Db_cosfi_rel_flag.SetMvCommon(this);
            M6.ClearBufFlag.SetMvCommon(this);
            M6.Aos101Type.SetMvCommon(this);
            M6.BgPeriodSynch.SetMvCommon(this);
            M6.IndicationModule.SetMvCommon(this);
            M6.IndicationClientModbusAddr.SetMvCommon(this);
            M6.TimeSynch.SetMvCommon(this);
            M6.TimeBtMin.SetMvCommon(this);
            M6.BtOff.SetMvCommon(this);
            M6.SetMvCommon(this);

            // Loads the user view layout, the views mask, the blink setting, menu auto-roll and
            // the secondary display from 276..286 and 475, and re-raises
            // IsShowSecondaryUstVersion.
            M3.UserView_0_0.Value = allUstValue[280];
            M3.UserView_0_1.Value = allUstValue[281];
            M3.UserView_0_2.Value = allUstValue[282];
            M3.UserView_1_0.Value = allUstValue[283];
            M3.UserView_1_1.Value = allUstValue[284];
            M3.UserView_1_2.Value = allUstValue[285];
            M3.ViewsEnabledMV.ViewsEnabled.Value = allUstValue[279];
            BlinkIndicator.Value = allUstValue[276];
            M3.MenuAutoRoll.Value = allUstValue[286];
            M3.ShowSecondaryValues.Value = allUstValue[475];
            IsShowSecondaryUstVersion = IsShowSecondaryUstVersion;

            M3.UserView_0_0.SetMvCommon(this);
            M3.UserView_0_1.SetMvCommon(this);
            M3.UserView_0_2.SetMvCommon(this);
            M3.UserView_1_0.SetMvCommon(this);
            M3.UserView_1_1.SetMvCommon(this);
            M3.UserView_1_2.SetMvCommon(this);
            M3.ViewsEnabledMV.ViewsEnabled.SetMvCommon(this);
            BlinkIndicator.SetMvCommon(this);
            M3.MenuAutoRoll.SetMvCommon(this);
            M3.ShowSecondaryValues.SetMvCommon(this);

            // A views mask of 0 is replaced by 1 after loading, so UiToUst later writes 1 for a
            // device that reported 0.
            if (M3.ViewsEnabledMV.ViewsEnabled.Value == 0)
            {
                M3.ViewsEnabledMV.ViewsEnabled.Value = 1;
            }

            // The reset settings get checkedPass as their authorization again on every load, then
            // each output view model reloads from the full array.
            OSCmatDi.authorization = this.checkedPass;
            MAX_reset.authorization = this.checkedPass;

            for (int i = 0; i < M4_DO_N.Length; i++)
            {
                M4_DO_N[i].DO_Reset.authorization = this.checkedPass;
                M4_DO_N[i].UpdateSettings(allUstValue);

            }

            // MUpdate receives this object through SetMv once its settings are loaded.
            this.MUpdate.SetMv(this);

            // Loads the log and power-quality settings from 303, 304 and 311..316. Their collected
            // data is cleared afterwards, so reloading the settings empties those views.
            this.PcLogModelView.IsPcLogEnabled.Value = allUstValue[303];
            this.PcLogModelView.IsPcLogEnabled.SetMvCommon(this);

            this.ElModelView.IsEventLogEnabled.Value = allUstValue[304];
            this.ElModelView.IsEventLogEnabled.SetMvCommon(this);

            this.PqModelView.IsPqEnabled.Value = allUstValue[311];
            this.PqModelView.IsPqEnabled.SetMvCommon(this);
            this.PqModelView.UNom.Value = allUstValue[312];
            this.PqModelView.UNom.SetMvCommon(this);
            this.PqModelView.UUnder.Value = allUstValue[313];
            this.PqModelView.UUnder.SetMvCommon(this);
            this.PqModelView.UOver.Value = allUstValue[314];
            this.PqModelView.UOver.SetMvCommon(this);
            this.PqModelView.WindowHours.Value = allUstValue[315];
            this.PqModelView.WindowHours.SetMvCommon(this);
            this.PqModelView.Threshold.Value = allUstValue[316];
            this.PqModelView.Threshold.SetMvCommon(this);

            this.PcLogModelView.ClearData();
            this.PqModelView.ClearData();
            this.ElModelView.ClearData();


            // The name grids are filled from the same ids as in the constructor, 405..464 and
            // 389..404.
            for (int i = 0; i < 15; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    int ustId = 405 + i * 4 + j;
                    var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                    DiUserNames_[i, j].Value = allUstValue[ustId];
                }
            }

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    int ustId = 389 + i * 4 + j;
                    DoUserNames_[i, j].Value = allUstValue[ustId];
                }
            }

            // Because the pause is cleared here, a direct UstToUi call also resumes polling, not
            // only a call through InitValueUst.
            IsPauseThreadUpdate = false;
            return true;
        }

        /// <summary>
        /// Copy of the last array that InitValueUst loaded. UiToUst starts from it, so indices that
        /// no view model owns keep their loaded values. It stays null until InitValueUst has
        /// succeeded once, and UiToUst requires it.
        /// </summary>
        int[] cachedUstValues;

        /// <summary>
        /// Inverse of UstToUi: fills allUstValue in place from the view models, using the same
        /// index map. The caller supplies the array; SaveSettingsToPK_File passes one with 476
        /// entries.
        /// </summary>
        public bool UiToUst(int[] allUstValue, bool isOffline)
        {
            // Copies as many entries as the shorter of the two arrays holds. With both at 476 the
            // whole cache is copied; a shorter target receives only its own length.
            Array.Copy(cachedUstValues, allUstValue, Math.Min(cachedUstValues.Length, allUstValue.Length));
            allUstValue[16] = M3.U1n.Value;
            allUstValue[17] = M3.U2n.Value;
            allUstValue[18] = M3.U2nDop.Value;
            allUstValue[19] = M3.I1n.Value;
            allUstValue[20] = M3.I2n.Value;

            allUstValue[22] = M3.ViewsEnabledMV.ModeView120.Value;
            allUstValue[44] = M3.ColorDiods.Value;
            allUstValue[37] = M3.Dsp.Value;
            allUstValue[42] = M3.PeriodAver.Value;
            allUstValue[27] = M3.AvtoDel.Value;
            allUstValue[25] = M3.MulM.Value;
            allUstValue[26] = M3.MulK.Value;
            allUstValue[23] = M3.PosSep.Value;
            allUstValue[41] = M3.Bright.Value;
            allUstValue[39] = M3.PerUpdate.Value;
            allUstValue[40] = M3.Hyst.Value;
            allUstValue[38] = M3.ZeroZone.Value;
            allUstValue[43] = M3.ColorMode.Value;

            allUstValue[45] = M3.ColorI1.Value;
            allUstValue[46] = M3.ColorI2.Value;
            allUstValue[47] = M3.ColorI3.Value;
            allUstValue[388] = M3.ButtonDelta.Value;
            allUstValue[53] = M3.GranI1.Value;
            allUstValue[54] = M3.GranI2.Value;

            allUstValue[48] = M3.ColorU1.Value;
            allUstValue[49] = M3.ColorU2.Value;
            allUstValue[50] = M3.ColorU3.Value;
            allUstValue[51] = M3.ColorU4.Value;
            allUstValue[52] = M3.ColorU5.Value;
            allUstValue[55] = M3.GranU1.Value;
            allUstValue[56] = M3.GranU2.Value;
            allUstValue[57] = M3.GranU3.Value;
            allUstValue[58] = M3.GranU4.Value;
            allUstValue[24] = M3.FreqSetting.Value;
            allUstValue[14] = M3.Tt.Value;
            allUstValue[13] = M3.ViewsEnabledMV.Tn.Value;
            allUstValue[164] = M3.MaskIInv.Value;
            allUstValue[4] = M3.Time2.Value;


            allUstValue[98] = OSCmatDi.Value;
            allUstValue[99] = MAX_reset.Value;

            // Each output view model writes its own indices into the array.
            for (int i = 0; i < M4_DO_N.Length; i++)
            {
                M4_DO_N[i].GetAllUstValues(ref allUstValue);
            }
            // When an id appears in both M5.PoOsc and M5.PoOscPrimary, the primary loop runs
            // second, so its value is the one kept.
            for (int i = 0; i < M5.PoOsc.Count(); i++)
            {
                MemoryMapDevice.IdPoIris120 baseId = (MemoryMapDevice.IdPoIris120)M5.PoOsc[i].NumBitPo;
                switch (baseId)
                {
                    case MemoryMapDevice.IdPoIris120.a1_IStMax_: allUstValue[104] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_IS2_A1_: allUstValue[106] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_3U0_: allUstValue[105] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_Fmin_: allUstValue[107] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_Fmax_: allUstValue[108] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_ROCOF_: allUstValue[109] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_DeltaI_: allUstValue[181] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_DeltaU_: allUstValue[183] = M5.PoOsc[i].GranSignPo.Value; break;

                    case MemoryMapDevice.IdPoIris120.a1_Umin_: allUstValue[184] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_Umax_: allUstValue[185] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_dU_: allUstValue[186] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_dF_: allUstValue[187] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_dFdt_: allUstValue[188] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_I2_A1_perc_: allUstValue[189] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.PQ_U_Penalty_on:
                        {
                            if (M5.PoOsc[i].GranSignPo != null)
                                allUstValue[182] = M5.PoOsc[i].GranSignPo.Value;
                            for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); j++)
                                allUstValue[M5.PoOsc[i].DopSettings[j].Id] = M5.PoOsc[i].DopSettings[j].Value;
                            break;
                        }
                    case MemoryMapDevice.IdPoIris120.Reverse_active_energy_Wr: case MemoryMapDevice.IdPoIris120.Direct_active_energy_Wd:
                    case MemoryMapDevice.IdPoIris120.Clear_Wr: case MemoryMapDevice.IdPoIris120.Clear_Wd:
                        {
                            for (int j = 0; j < M5.PoOsc[i].DopSettings.Count(); j++)
                                allUstValue[M5.PoOsc[i].DopSettings[j].Id] = M5.PoOsc[i].DopSettings[j].Value;
                            break;
                        }
                    case MemoryMapDevice.IdPoIris120.Balance_on_input: allUstValue[254] = M5.PoOsc[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.Balance_on_output: allUstValue[259] = M5.PoOsc[i].GranSignPo.Value; break;
                }
            }

            for (int i = 0; i < M5.PoOscPrimary.Count(); i++)
            {
                MemoryMapDevice.IdPoIris120 baseId = (MemoryMapDevice.IdPoIris120)M5.PoOscPrimary[i].NumBitPo;
                switch (baseId)
                {
                    case MemoryMapDevice.IdPoIris120.a1_IStMax_: allUstValue[104] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_IS2_A1_: allUstValue[106] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_3U0_: allUstValue[105] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_Fmin_: allUstValue[107] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_Fmax_: allUstValue[108] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_ROCOF_: allUstValue[109] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_DeltaI_: allUstValue[181] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_DeltaU_: allUstValue[183] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.PQ_U_Penalty_on:
                    case MemoryMapDevice.IdPoIris120.Reverse_active_energy_Wr: case MemoryMapDevice.IdPoIris120.Direct_active_energy_Wd:
                    case MemoryMapDevice.IdPoIris120.Clear_Wr: case MemoryMapDevice.IdPoIris120.Clear_Wd:
                        {
                            for (int j = 0; j < M5.PoOscPrimary[i].DopSettings.Count(); j++)
                                allUstValue[M5.PoOscPrimary[i].DopSettings[j].Id] = M5.PoOscPrimary[i].DopSettings[j].Value;
                            break;
                        }
                    case MemoryMapDevice.IdPoIris120.a1_Umin_: allUstValue[184] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_Umax_: allUstValue[185] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_dU_: allUstValue[186] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_dF_: allUstValue[187] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_dFdt_: allUstValue[188] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                    case MemoryMapDevice.IdPoIris120.a1_I2_A1_perc_: allUstValue[189] = M5.PoOscPrimary[i].GranSignPo.Value; break;
                }
            }
            allUstValue[32] = M5.PoFlagsOsc.Value;
            allUstValue[33] = M5.OscD.Value;
            allUstValue[277] = M5.OscLength.Value;
            allUstValue[36] = M5.ListChannels.Value;

            allUstValue[110] = M6.AddresMb.Value;
            allUstValue[111] = M6.SpeedMb.Value;
            allUstValue[112] = M6.Parity.Value;
            allUstValue[113] = M6.StopBits.Value;

            allUstValue[95] = M6.TypeProtocol.Value;
            allUstValue[114] = M6.ChAddr.Value;
            allUstValue[115] = M6.AsduAddr.Value;
            allUstValue[116] = M6.ChLen.Value;
            allUstValue[117] = M6.AsduLen.Value;
            allUstValue[118] = M6.CotLen.Value;
            allUstValue[119] = M6.IoaLen.Value;
            allUstValue[120] = M6.AcceptTimeout.Value;
            allUstValue[121] = M6.RepeatTimeout.Value;
            allUstValue[122] = M6.UseSingleCharACK.Value;
            allUstValue[123] = M6.LinkTimeout.Value;
            allUstValue[124] = M6.UseSpontaneous.Value;
            allUstValue[125] = M6.Db_i.Value;
            allUstValue[126] = M6.Db_u.Value;
            allUstValue[127] = M6.Db_f.Value;
            allUstValue[128] = M6.Db_power.Value;
            allUstValue[129] = M6.Db_cosFi.Value;

            allUstValue[289] = M6.Db_i_rel.Value;
            allUstValue[290] = M6.Db_u_rel.Value;
            allUstValue[291] = M6.Db_f_rel.Value;
            allUstValue[292] = M6.Db_power_rel.Value;
            allUstValue[293] = M6.Db_cosFi_rel.Value;

            allUstValue[294] = M6.Db_i_rel_flag.Value;
            allUstValue[295] = M6.Db_u_rel_flag.Value;
            allUstValue[296] = M6.Db_f_rel_flag.Value;
            allUstValue[297] = M6.Db_power_rel_flag.Value;
            allUstValue[298] = M6.Db_cosfi_rel_flag.Value;

            allUstValue[287] = M6.ClearBufFlag.Value;
            allUstValue[130] = M6.Aos101Type.Value;
            allUstValue[131] = M6.BgPeriodSynch.Value;
            allUstValue[278] = M6.BtOff.Value;
            allUstValue[132] = M6.TimeSynch.Value;
            allUstValue[3] = M6.TimeBtMin.Value;


            allUstValue[324] = M6.SNTP_enabled.Value;
            allUstValue[325] = M6.SNTP_ip.Value;
            allUstValue[326] = M6.SNTP_ipPort.Value;

            allUstValue[328] = M6.MMS_enabled.Value;
            allUstValue[374] = M6.MMS_Port.Value;

            allUstValue[327] = M6.P104_enabled.Value;
            allUstValue[329] = M6.P104_ip.Value;
            allUstValue[330] = M6.P104_ipMask.Value;
            allUstValue[331] = M6.P104_ipGateway.Value;
            allUstValue[332] = M6.P104_ipPort.Value;
            allUstValue[333] = M6.P104_AsduAddr.Value;
            allUstValue[334] = M6.P104_AcceptTimeout.Value;
            allUstValue[335] = M6.P104_RepeatTimeout.Value;
            allUstValue[336] = M6.P104_LinkTimeout.Value;
            allUstValue[337] = M6.P104_UseSpontaneous.Value;
            allUstValue[338] = M6.P104_Db_i.Value;
            allUstValue[339] = M6.P104_Db_u.Value;
            allUstValue[340] = M6.P104_Db_f.Value;
            allUstValue[341] = M6.P104_Db_power.Value;
            allUstValue[342] = M6.P104_Db_cosFi.Value;

            allUstValue[343] = M6.P104_Db_i_rel.Value;
            allUstValue[344] = M6.P104_Db_u_rel.Value;
            allUstValue[345] = M6.P104_Db_f_rel.Value;
            allUstValue[346] = M6.P104_Db_power_rel.Value;
            allUstValue[347] = M6.P104_Db_cosFi_rel.Value;

            allUstValue[348] = M6.P104_Db_i_rel_flag.Value;
            allUstValue[349] = M6.P104_Db_u_rel_flag.Value;
            allUstValue[350] = M6.P104_Db_f_rel_flag.Value;
            allUstValue[351] = M6.P104_Db_power_rel_flag.Value;
            allUstValue[352] = M6.P104_Db_cosfi_rel_flag.Value;

            allUstValue[353] = M6.P104_BgPeriodSynch.Value;
            allUstValue[355] = M6.P104_ClearBufFlag.Value;
            allUstValue[356] = M6.P104_UseTimezone.Value;
            allUstValue[357] = M6.P104_t0.Value;
            allUstValue[358] = M6.P104_t1.Value;
            allUstValue[359] = M6.P104_t2.Value;
            allUstValue[360] = M6.P104_t3.Value;
            allUstValue[361] = M6.P104_k.Value;
            allUstValue[362] = M6.P104_w.Value;
            allUstValue[363] = M6.P104_Aos101Type.Value;

            allUstValue[366] = M6.BpAddresMb.Value;
            allUstValue[367] = M6.BpSpeedMb.Value;
            allUstValue[368] = M6.BpParity.Value;
            allUstValue[369] = M6.BpStopBits.Value;

            allUstValue[323] = M6.Bp_TimezoneMin.Value;
            allUstValue[371] = M6.SNTP_periodSec.Value;
            allUstValue[378] = M6.DHCP_enabled.Value;
            allUstValue[379] = M6.DHCP_enabled2.Value;
            allUstValue[380] = M6.SNTP_enabled2.Value;
            allUstValue[381] = M6.SNTP_ip2.Value;
            allUstValue[382] = M6.SNTP_ipPort2.Value;
            allUstValue[383] = M6.P104_ip2.Value;
            allUstValue[384] = M6.P104_ipMask2.Value;
            allUstValue[385] = M6.P104_ipGateway2.Value;
            allUstValue[386] = M6.Redundancy.Value;
            allUstValue[387] = M6.EthWriteDisabled.Value;

            allUstValue[133] = M6.BpTypeProtocol.Value;
            allUstValue[134] = M6.BpChAddr.Value;
            allUstValue[135] = M6.BpAsduAddr.Value;
            allUstValue[136] = M6.BpChLen.Value;
            allUstValue[137] = M6.BpAsduLen.Value;
            allUstValue[138] = M6.BpCotLen.Value;
            allUstValue[139] = M6.BpIoaLen.Value;

            allUstValue[140] = M6.BpAcceptTimeout.Value;
            allUstValue[141] = M6.BpRepeatTimeout.Value;
            allUstValue[142] = M6.BpUseSingleCharACK.Value;
            allUstValue[143] = M6.BpLinkTimeout.Value;
            allUstValue[144] = M6.BpUseSpontaneous.Value;
            allUstValue[145] = M6.BpDb_i.Value;
            allUstValue[146] = M6.BpDb_u.Value;
            allUstValue[147] = M6.BpDb_f.Value;
            allUstValue[148] = M6.BpDb_power.Value;
            allUstValue[149] = M6.BpDb_cosFi.Value;

            allUstValue[150] = M6.BpDb_i_rel.Value;
            allUstValue[151] = M6.BpDb_u_rel.Value;
            allUstValue[152] = M6.BpDb_f_rel.Value;
            allUstValue[153] = M6.BpDb_power_rel.Value;
            allUstValue[154] = M6.BpDb_cosFi_rel.Value;

            allUstValue[155] = M6.BpDb_i_rel_flag.Value;
            allUstValue[156] = M6.BpDb_u_rel_flag.Value;
            allUstValue[157] = M6.BpDb_f_rel_flag.Value;
            allUstValue[158] = M6.BpDb_power_rel_flag.Value;
            allUstValue[159] = M6.BpDb_cosfi_rel_flag.Value;

            allUstValue[160] = M6.BpBgPeriodSynch.Value;
            allUstValue[161] = M6.BpTimeSynch.Value;
            allUstValue[162] = M6.BpClearBufFlag.Value;
            allUstValue[163] = M6.BpAos101Type.Value;

            // The block name is encoded in CP866 into at most three ints at 299..301. Missing ints
            // become 0, and anything beyond the third int is not stored. UstToUi decodes the same
            // three slots.
            int[] intArr = IrisConverter.StrToInt32Arr(M6.BlName, "CP866");
            allUstValue[299] = (intArr.Length > 0) ? intArr[0] : 0;
            allUstValue[300] = (intArr.Length > 1) ? intArr[1] : 0;
            allUstValue[301] = (intArr.Length > 2) ? intArr[2] : 0;

            allUstValue[96] = M6.IndicationModule.Value;
            allUstValue[97] = M6.IndicationClientModbusAddr.Value;

            allUstValue[28] = M7.Tcomp.Value;
            allUstValue[30] = M7.ADCcomp.Value;
            allUstValue[29] = M7.Sec_sign.Value;

            // Overwrites the values at 17 and 20 that were set from M3 above.
            allUstValue[17] = M8.U2n.Value;
            allUstValue[20] = M8.I2n.Value;

            allUstValue[165] = M8.SYS_Size.Value;
            allUstValue[166] = M8.SYS_Power.Value;
            allUstValue[167] = M8.SYS_DinCount.Value;
            allUstValue[168] = M8.SYS_DoutCount.Value;
            allUstValue[0] = M8.SYS_RS485.Value;

            for (int i = 0; i < 3; i++)
            {
                allUstValue[308 + i] = AoMeasRange_[i].Value;
                allUstValue[305 + i] = AoMeasId_[i].Value;

                allUstValue[264 + i] = AoMeasMinP_[i].Value;
                allUstValue[267 + i] = AoMeasMaxP_[i].Value;
                allUstValue[270 + i] = AoMeasMinS_[i].Value;
                allUstValue[273 + i] = AoMeasMaxS_[i].Value;
            }

            allUstValue[280] = M3.UserView_0_0.Value;
            allUstValue[281] = M3.UserView_0_1.Value;
            allUstValue[282] = M3.UserView_0_2.Value;
            allUstValue[283] = M3.UserView_1_0.Value;
            allUstValue[284] = M3.UserView_1_1.Value;
            allUstValue[285] = M3.UserView_1_2.Value;
            allUstValue[279] = M3.ViewsEnabledMV.ViewsEnabled.Value;
            allUstValue[276] = BlinkIndicator.Value;
            allUstValue[286] = M3.MenuAutoRoll.Value;
            allUstValue[475] = M3.ShowSecondaryValues.Value;

            allUstValue[303] = this.PcLogModelView.IsPcLogEnabled.Value;

            allUstValue[304] = this.ElModelView.IsEventLogEnabled.Value;
            this.ElModelView.IsEventLogEnabled.Value = allUstValue[304];

            allUstValue[311] = this.PqModelView.IsPqEnabled.Value;
            allUstValue[312] = this.PqModelView.UNom.Value;
            allUstValue[313] = this.PqModelView.UUnder.Value;
            allUstValue[314] = this.PqModelView.UOver.Value;
            allUstValue[315] = this.PqModelView.WindowHours.Value;
            allUstValue[316] = this.PqModelView.Threshold.Value;

            // The name grids go back to 405..464 and 389..404.
            for (int i = 0; i < 15; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    int ustId = 405 + i * 4 + j;
                    var us = MemoryMapDevice.Iris120Ust.GetSetting(ustId);

                    allUstValue[ustId] = DiUserNames_[i, j].Value;
                }
            }

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    int ustId = 389 + i * 4 + j;
                    allUstValue[ustId] = DoUserNames_[i, j].Value;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads settings into the UI, either from the device or, offline, from a given array or an
        /// all-zero array. Global.IsInitDevice is false while this runs and becomes true only on
        /// success. The array is cached for UiToUst and applied with UstToUi, then the DI models
        /// are rebuilt on the Dispatcher, and the call blocks until that is done.
        /// </summary>
        public bool InitValueUst(bool isOffline = false, int[] allUstValue_ = null)
        {
            Global.IsInitDevice = false;
            IsOffline = isOffline;
            MUpdate.UpdateSettings(isOffline);
            int[] vs = null;

            if (isOffline == false)
            {
                // Pauses the polling thread while the full settings block is read, so both do not
                // use the Modbus link at the same time. The flag is cleared on success, and also
                // when the read fails.
                IsPauseThreadUpdate = true;
                vs = Global.modbusClient.GetMemMap().GetSettings();

                // The type is refreshed together with the settings, so UstToUi and
                // ReinitRukzakModels see counts from the same read.
                bool isLocal = Global.modbusClient.GetMemMap().GetTypeRukzakAuto(ref typeRukzak_);
                updateDiCountByRukzType();
            }
            else
            {
                // Offline, the type is fixed at 5 through the property, so its notifications and
                // the push into M4_DO_N run.
                TypeRukzak = 5;
                IsViewDiDo = true;
                if (allUstValue_ != null)
                {
                    vs = allUstValue_;
                }
                else
                {
                    IsViewOscill = true;
                    IsViewRs485 = true;

                    // Without an array, the device info uses fixed values (Rs485Count 2, EthCount
                    // 1, size 96, power 220), and every setting starts at 0.
                    ParamInfo paramInfo = new ParamInfo();
                    paramInfo.dInCount = 0;
                    paramInfo.dOutCount = 0;
                    paramInfo.size = 96;
                    paramInfo.power = 220;
                    paramInfo.U2nom = 1;
                    paramInfo.I2nom = 1;
                    paramInfo.Rs485Count = 2;
                    paramInfo.EthCount = 1;
                    paramInfo.deviceId = DeviceId.ir129;
                    M1.SetInfoDevice(paramInfo, true);

                    vs = new int[476];
                    for (int i = 0; i < vs.Length; i++)
                        vs[i] = 0;
                    vs[24] = 0;
                    vs[277] = 0;
                }
                // These counts apply until ReinitRukzakModels recomputes the DI and output counts
                // from typeRukzak_ and sets the analog count to 3.
                this.typeRukzak_ = 5;
                this.currentCountDo = 4;
                this.currentCountDi = 15;
                this.currentCountAos = 3;
            }

            // Only the online path can arrive here with null. The pause is lifted, a message box
            // reports the failure, and IsInitDevice stays false.
            if (vs == null)
            {
                IsPauseThreadUpdate = false;
                System.Windows.MessageBox.Show("Не удалось выгрузить уставки!");
                return false;
            }
            // The cache is a separate copy, so later changes to vs do not affect it.
            cachedUstValues = new int[vs.Length];
            Array.Copy(vs, cachedUstValues, vs.Length);
            UstToUi(vs, isOffline);

            Application.Current?.Dispatcher.Invoke(new System.Action(() =>
            {
                this.ReinitRukzakModels(this.IsOffline);
            }));
            IsPauseThreadUpdate = false;
            Global.IsInitDevice = true;
            return true;
        }

        /// <summary>
        /// Asks for a target path with a Windows Forms dialog, starting at c:\ unless a folder is
        /// given. FilterIndex is 1-based, so 2 preselects the .iris120 filter. Returns the chosen
        /// folder, for use as initialDirectory next time, or an empty string on cancel.
        /// </summary>
        public String SaveSettingsToPK(String initialDirectory = null)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog1.InitialDirectory = (initialDirectory == null) ? "c:\\" : initialDirectory;
            saveFileDialog1.Filter = "All files (*.*)|*.*|Iris Settings (*.iris120)|*.iris120";
            saveFileDialog1.FilterIndex = 2;
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SaveSettingsToPK_File(saveFileDialog1.FileName);
                return System.IO.Path.GetDirectoryName(saveFileDialog1.FileName);
            }

            return "";
        }

        /// <summary>
        /// Writes an XML settings file. Offline, the array is built from the UI through UiToUst.
        /// Online, it is read fresh from the device, so edits not yet written to the device are not
        /// in the file. Returns false only when that device read fails.
        /// </summary>
        public bool SaveSettingsToPK_File( string path)
        {
            int[] allUstValue;

            if (IsOffline == true)
            {
                allUstValue = new int[476];
                UiToUst(allUstValue, IsOffline);
            }
            else
            {
                allUstValue = Global.modbusClient.GetMemMap().GetSettings();
            }
            // The table entries and the array are walked with one index, so the array must have at
            // least as many entries as the table.
            var settingsInfo = MemoryMapDevice.Iris120Ust.GetSettings();

            if (allUstValue == null)
            {
                return false;
            }

            XmlDocument doc = new XmlDocument();
            XmlElement rootElem = doc.CreateElement("SettingsIris");
            doc.AppendChild(rootElem);
            // FileMode.Create truncates an existing file as soon as it is opened.
            using (System.IO.FileStream sw = new System.IO.FileStream(path, System.IO.FileMode.Create))
            {

                for (int i = 0; i < settingsInfo.Length; i++)
                {
                    XmlElement settingNode = doc.CreateElement("Setting");
                    MemoryMapDevice.SettingsNew settingInfo = settingsInfo[i];
                    if (settingInfo != null)
                    {
                        // AddrHex is the Modbus address as four upper-case hex digits, so 300
                        // becomes 0x012C. A null table entry is written with all attributes set to
                        // 0 but still takes its place, so the Setting elements stay in array
                        // order.
                        settingNode.SetAttribute("Addr", settingInfo.AddrMb + "");
                        settingNode.SetAttribute("AddrHex", "0x" + settingInfo.AddrMb.ToString("X4"));
                        settingNode.SetAttribute("Divider", settingInfo.Divider + "");
                        settingNode.SetAttribute("Min", settingInfo.Min + "");
                        settingNode.SetAttribute("Max", settingInfo.Max + "");
                        settingNode.SetAttribute("Step", settingInfo.Step + "");
                    }
                    else
                    {
                        settingNode.SetAttribute("Addr", "0");
                        settingNode.SetAttribute("AddrHex", "0");
                        settingNode.SetAttribute("Divider", "0");
                        settingNode.SetAttribute("Min", "0");
                        settingNode.SetAttribute("Max", "0");
                        settingNode.SetAttribute("Step", "0");
                    }
                    // Value is the raw stored integer, not divided by Divider.
                    settingNode.SetAttribute("Value", allUstValue[i] + "");
                    rootElem.AppendChild(settingNode);
                }

                XmlElement settingNode1 = doc.CreateElement("Binary");
                rootElem.AppendChild(settingNode1);

                // Fmm is folded into Configuration before it is serialized.
                // Base64FormattingOptions.InsertLineBreaks breaks the text every 76 characters.
                UpdateConfigFromUi();
                byte[] buffer = Configuration.ToByteArray();
                settingNode1.InnerText = Convert.ToBase64String(buffer, Base64FormattingOptions.InsertLineBreaks);
                // Only an offline save marks the configuration as unchanged.
                if (IsOffline)
                    IsConfigChanged = false;


                doc.Save(sw);
            }
            return true;
        }

        public void UpdateUiFromConfig()
        {
            ConfigHelper.GetFmm(Configuration, Fmm);
        }

        /// <summary>
        /// Counterpart of UpdateUiFromConfig, used before saving; the Fmm view model is the part
        /// copied in both directions.
        /// </summary>
        public void UpdateConfigFromUi()
        {
            ConfigHelper.SetFmm(Configuration, Fmm);
        }

        /// <summary>
        /// Uses the same dialog settings as SaveSettingsToPK. Returns null on cancel or when the
        /// file is missing, and otherwise the loaded array; the array is returned, not applied.
        /// </summary>
        public int[] LoadSettings(String initialDirectory = null)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.InitialDirectory = (initialDirectory == null) ? "c:\\" : initialDirectory;
            openFileDialog1.Filter = "All files (*.*)|*.*|Iris Settings (*.iris120)|*.iris120";
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return LoadSettingsFromFile(openFileDialog1.FileName);
            }
            return null;
        }

        public int[] LoadSettingsFromFile(string configFilePath)
        {
            XmlDocument doc = new XmlDocument();
            // With XmlResolver set to null, Load does not fetch external resources such as a
            // referenced DTD.
            doc.XmlResolver = null;
            if (File.Exists(configFilePath))
            {
                doc.Load(configFilePath);
                return LoadSettings(doc);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Loads the default settings XML embedded as a resource. The stream is rewound to position
        /// 0 after writing, because Load reads from the current position.
        /// </summary>
        public int[] LoadSettingsDefault()
        {
            byte[] buffer = IRISResourcesLibrary.Resources.Resource1.default_cfg_iris120;
            MemoryStream ms = new MemoryStream();
            ms.Write(buffer, 0, buffer.Length);
            ms.Seek(0, SeekOrigin.Begin);
            XmlDocument doc = new XmlDocument();
            doc.Load(ms);
            return LoadSettings(doc);
        }
        
        /// <summary>
        /// Builds a 476-entry array in which each entry starts from a default and is overridden by
        /// any Setting element whose Addr matches its table entry. Out-of-range values are replaced
        /// by Min × Divider and reported together in one message box. Finally Configuration is
        /// replaced from the Binary element and Fmm is refreshed.
        /// </summary>
        public int[] LoadSettings(XmlDocument doc)
        {
            XmlNodeList rootNodeList = doc.GetElementsByTagName("SettingsIris");
            XmlNodeList nodeList = doc.GetElementsByTagName("Setting");
            int[] vs = new int[476];

            var defaultUst = MemoryMapDevice.Iris120Ust.GetSettings();
            for (int i = 0; i < vs.Length; i++)
            {
                // The default is the midpoint of the range times the divider: Min 0, Max 100 and
                // Divider 10 give (0 + 50) × 10 = 500. Entries missing from the table get 0. The
                // table must have at least 476 entries.
                vs[i] = (defaultUst[i] == null) ? 0 : (int)((defaultUst[i].Min + (defaultUst[i].Max - defaultUst[i].Min) / 2) * defaultUst[i].Divider);
            }

            String errStr = "Уставки были скорректированы.\nНедопустимые значения по адресу:";
            int errCount = 0;

            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode curNode = nodeList.Item(i);
                if (curNode.Name == "Setting")
                {
                    int settingId = -1;
                    for (int j = 0; j < defaultUst.Length; j++)
                    {
                        // Addr is parsed again for every table entry tried. TryParse writes 0 when
                        // parsing fails, replacing the 65535, so an unparsable Addr behaves like
                        // address 0. A node whose address matches no entry is skipped, and an
                        // entry that no node matches keeps its default.
                        UInt16 addr = 65535;
                        UInt16.TryParse(curNode.Attributes.GetNamedItem("Addr").Value, out addr);
                        if (defaultUst[j] != null && defaultUst[j].AddrMb == addr)
                        {
                            settingId = j;
                            break;
                        }
                    }
                    if (settingId != -1)
                    {
                        // Value is parsed with Int32.Parse, so a non-numeric Value throws out of
                        // LoadSettings. The range check uses the matched table entry.
                        Int32 val = (Int32.Parse(curNode.Attributes.GetNamedItem("Value").Value));
                        if (!defaultUst[settingId].InRange(val))
                        {
                            val = (int)(defaultUst[settingId].Min * defaultUst[settingId].Divider);

                            // A new line starts before the 1st, 9th, 17th and later addresses, so
                            // the message lists eight per line.
                            if (errCount % 8 == 0)
                                errStr += "\n";
                            errStr += "0x" + defaultUst[settingId].AddrMb.ToString("X4") + ",";
                            errCount++;
                        }
                        vs[settingId] = val;
                    }
                }
            }
            if (errCount > 0)
            {
                // The box is shown on the Dispatcher, and Invoke waits until it is closed.
                Application.Current?.Dispatcher.Invoke(new System.Action(() =>
                {
                    System.Windows.MessageBox.Show(errStr);
                }));
            }

            nodeList = doc.GetElementsByTagName("Binary");
            var cfg = new DeviceConfiguration.Config(29);

            // The Binary block is used only when exactly one exists; otherwise the new
            // configuration stays as constructed. Either way Configuration is replaced and Fmm is
            // refreshed from it.
            if (nodeList != null && nodeList.Count == 1)
            {
                XmlNode curNode = nodeList.Item(0);
                if (curNode.Name == "Binary")
                {
                    byte[] buffer = Convert.FromBase64String(curNode.InnerText);
                    cfg.ParseConfig(buffer);
                }
            }
            Configuration = cfg;
            UpdateUiFromConfig();

            return vs;
        }

        /// <summary>
        /// True for types 2, 3 and 4; the setter only re-raises the notification.
        /// </summary>
        public bool HasBackpack
        {
            get
            {
                return (typeRukzak_ == 2) || typeRukzak_ == 3 || typeRukzak_ == 4;
            }
            set
            {
                NotifyPropertyChangedNew("HasBackpack");
            }
        }

        /// <summary>
        /// Runs on the Dispatcher thread, since both callers use Dispatcher.Invoke. It recomputes
        /// the counts, shows the first currentCountAos analog outputs (all 3 offline) and rebuilds
        /// DiModels. Entry 0 is named DI and uses name row 0; DI1 up to DI&lt;currentCountDi&gt;
        /// follow with rows 1 onward. With currentCountDi 4 there are 5 entries, using rows 0..4.
        /// </summary>
        private void ReinitRukzakModels(bool isOffline)
        {
            updateDiCountByRukzType();
            DiModels.Clear();

            if (isOffline)
            {
                currentCountAos = 3;
            }

            // AosModels.Count bounds the loop over AosModels2; both collections hold three entries
            // from the constructor.
            for (int i = 0; i < this.AosModels.Count; i++)
            {
                AosModels2[i].IsVisible = (i < currentCountAos);
            }

            List<Setting_Model> setList = new List<Setting_Model>
            {
                DiUserNames_[0, 0],
                DiUserNames_[0, 1],
                DiUserNames_[0, 2],
                DiUserNames_[0, 3]
            };
            // Every entry receives all six bit-mask collections and the flag currentCountDo > 0.
            this.DiModels.Add(new DiModel2(0, "DI", diLogicBitMask_, currentCountDo > 0, setList));
            for (int i = 0; i < currentCountDi; i++)
            {
                List<Setting_Model> setList1 = new List<Setting_Model>
                {
                    DiUserNames_[i + 1, 0],
                    DiUserNames_[i + 1, 1],
                    DiUserNames_[i + 1, 2],
                    DiUserNames_[i + 1, 3]
                };

                this.DiModels.Add(new DiModel2(i + 1, "DI" + (i + 1), diLogicBitMask_, currentCountDo > 0, setList1));
            }
        }

        /// <summary>
        /// Acts only online. Type 2 updates M4_DO_1..M4_DO_3 from output words 1..3 when they are
        /// present, type 3 reads the analog outputs, and type 4 and other types update no outputs.
        /// The DI models are updated for every type.
        /// </summary>
        private void UpdateRukzakModels(bool[] po, bool[] dataDi, bool[] dataDo, 
            bool isTn, bool isTt,  float[] data1,  float[] dataPrim, 
            int cosFiBlock, bool? PqState_IsOutside)
        {
            if (IsOffline == false)
            {
                switch (typeRukzak_)
                {
                    case 2:
                        {
                            // Each word is checked separately, so a read with only 2 words updates
                            // only M4_DO_1.
                            if (dataDo != null && dataDo.Length > 1)
                            {
                                M4_DO_1.UpdateData(po, dataDi, dataDo[1], isTn, isTt, data1, dataPrim, cosFiBlock, M3.I2n.Value, M3.U2n.Value,PqState_IsOutside);
                            }
                            if (dataDo != null && dataDo.Length > 2)
                            {
                                M4_DO_2.UpdateData(po, dataDi, dataDo[2], isTn, isTt, data1, dataPrim, cosFiBlock, M3.I2n.Value, M3.U2n.Value, PqState_IsOutside);
                            }
                            if (dataDo != null && dataDo.Length > 3)
                            {
                                M4_DO_3.UpdateData(po, dataDi, dataDo[3], isTn, isTt, data1, dataPrim, cosFiBlock, M3.I2n.Value, M3.U2n.Value, PqState_IsOutside);
                            }
                            break;
                        }
                    case 3:
                        {
                            UpdateAosData();
                            break;
                        }
                    case 4:
                        {
                            break;
                        }
                }

                UpdateDiData(dataDi);
            }
        }

        /// <summary>
        /// bpSettings holds a pair per output: [2i] is the measured id and [2i + 1] the type. Each
        /// value is divided by 100 into Value_percent, so 4250 becomes 42.5. Nothing changes when
        /// either read fails, and currentCountAos must not exceed 3, the size of both collections.
        /// IsNewAosUstVersion is re-raised in both cases.
        /// </summary>
        private void UpdateAosData()
        {
            int[] bpSettings = Global.modbusClient.GetMemMap().GetAosBpSettings();
            int[] tmpValue = Global.modbusClient.GetMemMap().GetAosValues();
            if (bpSettings != null && tmpValue != null)
            {
                for (int i = 0; i < this.currentCountAos; i++)
                {
                    AosModels[i].MeasId = bpSettings[2 * i];
                    AosModels[i].Type = bpSettings[1 + 2 * i];
                    AosModels[i].Value_percent = tmpValue[i] / 100.0;

                    AosModels2[i].Value_percent = (tmpValue[i] / 100.0);
                }
            }

            IsNewAosUstVersion = IsNewAosUstVersion;

        }

        /// <summary>
        /// Copies as many states as both lengths allow; dataDi[0] goes to the entry named DI.
        /// </summary>
        private void UpdateDiData(bool[] dataDi)
        {
            if (dataDi != null)
            {
                for (int i = 0; i < DiModels.Count && i < dataDi.Length; i++)
                {
                    DiModels[i].DiValue = dataDi[i];
                }
            }
        }

        /// <summary>
        /// Rebuilds userViewPoList with 24 unchecked entries whose Index equals their position,
        /// from 0 for Ia through 23 for Sg.
        /// </summary>
        public void ReinitUserViewList()
        {
            int count = 0;
            this.userViewPoList.Clear();
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Ia" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Ib" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Ic" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Ua" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Ub" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Uc" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Uab" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Ubc" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Uca" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "3U0" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "f" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "CosFi" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "P" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Q" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "S" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "I2" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "U2" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "3I0" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Pp" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Pg" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Qp" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Qg" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Sp" });
            this.userViewPoList.Add(new PoDoCheckedModel() { Index = count++, isChecked = false, Name = "Sg" });

        }
        /// <summary>
        /// The log and power-quality view models are created with the same 29 as Configuration.
        /// </summary>
        private PcLogModelView PcLogModelView_ = new PcLogModelView(29);
        public PcLogModelView PcLogModelView
        {
            get
            {
                return PcLogModelView_;
            }
            set
            {
                PcLogModelView_ = value;
                NotifyPropertyChanged("PcLogModelView");
            }
        }

        PqModelView PqModelView_ = new PqModelView(29);
        public PqModelView PqModelView
        {
            get { return (this.PqModelView_); }
            set
            {
                this.PqModelView_ = value;
                NotifyPropertyChanged("PqModelView");
            }
        }

        ElModelView ElModelView_ = new ElModelView(29);

        public ElModelView ElModelView
        {
            get
            {
                return ElModelView_;
            }
            set
            {
                this.ElModelView_ = value;
                NotifyPropertyChangedNew("ElModelView");
            }
        }

        /// <summary>
        /// Matches the PropertyChangedEventHandler shape, so any change event it is attached to
        /// marks the configuration as changed.
        /// </summary>
        private void OnConfigChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsConfigChanged = true;
        }

        /// <summary>
        /// Delegate shapes for EventAuthorization, eventsSoptMb and ViewNotifyEvent.
        /// </summary>
        public delegate bool dEvent();
        public delegate SostMessage dEventMessage();
        public delegate void dViewNotifyEvent(object param);
    }


}
