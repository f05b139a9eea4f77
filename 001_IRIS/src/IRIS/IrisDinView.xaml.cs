/*
 * Runs the device page of a WPF client for one Modbus-connected device. A single IrisDinModelView
 * serves as DataContext, and a FlexLogic project editor is hosted in FLFrame. SaveDataDev loads a
 * device online or offline, fills the model view and sets write rights from the access level; a
 * queued dispatcher callback then initialises settings, the editor, the selection tables and a
 * READ_CONFIG file operation. Three BackgroundWorkers move files over Modbus in blocks:
 * oscillograms saved as COMTRADE files, counter logs, and the configuration file; while one runs,
 * isLockmutexOscil and the model view's pause flags are set and its completion handler clears
 * them. UpdateFlexLogicOutputBindings rebuilds the output lists offered to the DO, AO and
 * tele-output models and attaches OnFlChanged, which writes each chosen binding into the
 * configuration.
 */
using IRIS.Helpers;
using IRIS.Model;
using Microsoft.Win32;
using Modbus;
using Modbus.MemoryMap;
using static Modbus.MemoryMap.MemoryMapDevice;
using Modbus.ModbusClientNS;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Tumbleweed.Controls;
using Tumbleweed.Models;
using IRIS.ModelView;
using IRIS.Resources;
using System.Printing;
using System.Windows.Xps.Packaging;
using IRIS.ModelView.IrisDin;
using IRIS.View.IrisDin;
using Tumbleweed;
using DeviceConfiguration;
using IRIS.Controls;
using IRIS.Utilites;
using System.Windows.Markup;
using System.Xml.Linq;
using Configuration;
namespace IRIS
{
    /// <summary>
    /// IrisDinView.xaml
    /// </summary>
    public partial class IrisDinView : Page
    {
        /// <summary>
        /// Recreated by every StartDownOscills call. Button_Click_4 and StopBgDownloadingOsc cancel
        /// it, and DoWork checks its CancellationPending before each block.
        /// </summary>
        private BackgroundWorker workerDownloadOscills;
        /// <summary>
        /// Recreated by StartDownLoadPclog only when no earlier worker is busy, so overlapping log
        /// requests are dropped instead of queued.
        /// </summary>
        private BackgroundWorker workerDownloadPclog;
        /// <summary>
        /// Runs configuration reads and writes. StartFileOp creates a new one only when none is
        /// busy, and HandlePopupClosed cancels it.
        /// </summary>
        private BackgroundWorker workerFileOp;
        /// <summary>
        /// Modal progress window for the current file operation. StartFileOp shows it and
        /// completeWork_fileOp closes it; closing it also requests cancellation through
        /// HandlePopupClosed.
        /// </summary>
        private PopupWindow popupWindow;

        /// <summary>
        /// Busy flag shared by all three workers. Each DoWork sets it on its worker thread, and
        /// each completion handler clears it on the UI thread. CanExitToMain and Button_Click_4
        /// refuse new work while it is true.
        /// </summary>
        private bool isLockmutexOscil = false;
        private IrisDinModelView irisModelView;

        /// <summary>
        /// Keeps the offline flag passed to SaveDataDev. The oscillogram duration and the
        /// module-count warning read this flag instead of BaseModelView.IsOffline.
        /// </summary>
        private bool isOfflineView;

        /// <summary>
        /// Stops the model view's polling thread. The page's visibility handler does the same when
        /// the page is hidden.
        /// </summary>
        public void CloseApp()
        {
            irisModelView.CloseThreadUpdate();
        }

        /// <summary>
        /// Shared PropertyChanged handler for the editor and for every output model that offers a
        /// FlexLogic binding. An editor change only sets IsConfigChanged. A binding change is
        /// written into irisModelView.Configuration through ConfigHelper, and IsConfigChanged is
        /// raised only when that helper reports a change. A cleared selection (null) writes
        /// nothing.
        /// </summary>
        private void OnFlChanged(object sender, PropertyChangedEventArgs e)
        {
            var configChanged = false;

            // HasUnsavedChanges turning false is ignored, so saving in the editor never clears
            // IsConfigChanged through this handler.
            if (e.PropertyName == nameof(ProjectEditor.Editor.HasUnsavedChanges))
            {
                if (ProjectEditor.Editor.HasUnsavedChanges)
                {
                    irisModelView.IsConfigChanged = true;
                }
            }
            else if (e.PropertyName == nameof(M4_DoModelView_IrisDin.FlSelectedBinaryOutput) ||
                     e.PropertyName == nameof(AosModel2.FlSelectedAnalogOutput))
            {
                // Both property names share this branch, so the sender's type chooses the index
                // and signal kind. M4_DO_X entries use DoIndex and discrete module entries use
                // IdxGlobal, both as BinaryOut; AosModel2 uses IdxAos as AnalogOut. Any other
                // sender throws.
                if (sender is M4_DoModelView_IrisDin)
                {
                    var m = sender as M4_DoModelView_IrisDin;
                    if (m.FlSelectedBinaryOutput != null)
                        configChanged = ConfigHelper.SetFlOutputBinding(irisModelView.Configuration,
                            FlHelper.GetFlSignalUID(FlHelper.FlSignalType.BinaryOut, (uint)m.DoIndex),
                            m.FlSelectedBinaryOutput.FlId);
                }
                else if (sender is SimpleDiscreteModelView)
                {
                    var m = sender as SimpleDiscreteModelView;
                    if (m.FlSelectedBinaryOutput != null)
                        configChanged = ConfigHelper.SetFlOutputBinding(irisModelView.Configuration,
                            FlHelper.GetFlSignalUID(FlHelper.FlSignalType.BinaryOut, (uint)m.IdxGlobal),
                            m.FlSelectedBinaryOutput.FlId);
                }
                else if (sender is AosModel2)
                {
                    var m = sender as AosModel2;
                    if (m.FlSelectedAnalogOutput != null)
                        configChanged = ConfigHelper.SetFlOutputBinding(irisModelView.Configuration,
                            FlHelper.GetFlSignalUID(FlHelper.FlSignalType.AnalogOut, (uint)m.IdxAos),
                            m.FlSelectedAnalogOutput.FlId);
                }
                else
                    throw new Exception("Неизвестный источник!");
            }
            else if (e.PropertyName == nameof(TeleOutModel.FlSelectedOutput))
            {
                // Any sender raising FlSelectedOutput is cast to TeleOutModel. Its binding is
                // stored under the group index and the item index.
                var m = sender as TeleOutModel;
                if (m.FlSelectedOutput != null)
                {
                    configChanged = ConfigHelper.SetFlTeleOutputBinding(irisModelView.Configuration, (uint)m.TeleOutputGroup.GroupIdx, m.Idx, m.FlSelectedOutput.FlId);
                }
            }

            // configChanged stays false when no branch matched or the helper reported no change,
            // so this handler never clears IsConfigChanged.
            if (configChanged)
            {
                irisModelView.IsConfigChanged = true;
            }
        }

        /// <summary>
        /// Forwards the device's FlexLogic image to the editor as a new AlgorithmState stamped with
        /// the local time. The update is skipped while IsConfigChanged is true, which leaves the
        /// editor's state alone while changes are unapplied. Any exception from the editor is
        /// swallowed.
        /// </summary>
        private void OnFlStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(irisModelView.FlImage))
            {
                if (irisModelView.FlImage != null)
                {
                    var newState = new AlgorithmState
                    {
                        BytecodeData = irisModelView.FlImage,
                        Timestamp = DateTime.Now
                    };
                    try
                    {
                        if (!irisModelView.IsConfigChanged)
                            ProjectEditor.Editor.UpdateAlgorithmState(newState);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Order matters. The model view builds FlProject first, then FLFrame shows the editor page
        /// and opens that project. The change handlers are attached last, so on the first call,
        /// opening the project does not pass through OnFlChanged.
        /// </summary>
        private void InitFlexLogic()
        {
            irisModelView.InitFlexLogicProject();

            FLFrame.Navigate(ProjectEditor);

            ProjectEditor.Editor.OpenProject(irisModelView.FlProject);

            ProjectEditor.Editor.PropertyChanged += OnFlChanged;

            irisModelView.PropertyChanged += OnFlStateChanged;
        }

        /// <summary>
        /// Compiles the editor's project with PrepareProjectForSaving and rebuilds every output
        /// list from its signals. Binary signals feed the M4_DO_X entries, the DiDoModules2
        /// discrete entries and the DISCRETE tele-output groups; analog signals feed AosModels and
        /// the ANALOG groups. Each model's selection becomes the entry whose FlId matches the
        /// configuration. The compiled project then replaces FlProject. Returns false, after
        /// showing the error, only when compiling throws.
        /// </summary>
        public bool UpdateFlexLogicOutputBindings(bool ignoreFlexLogicErrors = true)
        {
            // The compiler reads these lists, so empty ones are created when they are absent.
            if (irisModelView.FlProject.AlgorithmBinaryOutputSignals == null)
                irisModelView.FlProject.AlgorithmBinaryOutputSignals = new List<Tumbleweed.Models.Project.AlgorithmBinaryOutputSignal>();
            if (irisModelView.FlProject.AlgorithmAnalogOutputSignals == null)
                irisModelView.FlProject.AlgorithmAnalogOutputSignals = new List<Tumbleweed.Models.Project.AlgorithmAnalogOutputSignal>();


            Tumbleweed.Models.Project result;
            try
            {
                result = ProjectEditor.Editor.PrepareProjectForSaving(ignoreFlexLogicErrors);
            }
            catch (Exception e)
            {
                new IRIS.Controls.MessageWindow(e.Message, "Ошибка гибкой логики", false, false)
                {
                    Owner = Application.Current.MainWindow
                }.ShowDialog();
                return false;
            }

            // Tele-output bindings are read once here, before any selection is reassigned. The
            // change flag is saved so it can be restored afterwards, because the reassignments
            // below can go through OnFlChanged handlers attached by an earlier call and raise
            // IsConfigChanged.
            List<List<uint>> existingBindings;
            bool existingConfigChanged;
            existingBindings = ConfigHelper.GetToIds(irisModelView.Configuration);
            existingConfigChanged = irisModelView.IsConfigChanged;
            {
                // Entry 0 is always "Нет" with FlId uint.MaxValue, and it is the fallback
                // selection. The same collection instance is given to every binary output, so they
                // all offer identical entries.
                var foundBinaryOutputsBinding = new ObservableCollection<FlOutputBindingModel>();
                foundBinaryOutputsBinding.Add(new FlOutputBindingModel
                {
                    FlId = uint.MaxValue,
                    FlName = "Нет"
                });
                for (int i = 0; i < result.AlgorithmBinaryOutputSignals.Count; i++)
                {
                    var signal = result.AlgorithmBinaryOutputSignals[i];
                    foundBinaryOutputsBinding.Add(new FlOutputBindingModel
                    {
                        FlId = signal.ID,
                        FlName = signal.Name
                    });
                }
                for (int i = 0; i < irisModelView.M4_DO_X.Count(); i++)
                {
                    irisModelView.M4_DO_X[i].FlBinaryOutputsBindingList = foundBinaryOutputsBinding;
                }
                for (int i = 0; i < irisModelView.DiDoModules2.Count(); i++)
                {
                    for (int j = 0; j < irisModelView.DiDoModules2[i].DiscreteList2.Count(); j++)
                    {
                        irisModelView.DiDoModules2[i].DiscreteList2[j].FlBinaryOutputsBindingList = foundBinaryOutputsBinding;
                    }
                }
                // Looks up the configured source for DO index i. A stored id of 5 selects the
                // entry whose FlId is 5. An id that matches no signal, such as one removed from
                // the project, leaves "Нет" selected.
                for (int i = 0; i < irisModelView.M4_DO_X.Count(); i++)
                {
                    uint foundId = ConfigHelper.GetDoSourceByDoIdx(irisModelView.Configuration, (uint)i);
                    FlOutputBindingModel foundSignal = irisModelView.M4_DO_X[i].FlBinaryOutputsBindingList[0];
                    for (int j = 0; j < irisModelView.M4_DO_X[i].FlBinaryOutputsBindingList.Count; j++)
                    {
                        if (foundId == irisModelView.M4_DO_X[i].FlBinaryOutputsBindingList[j].FlId)
                        {
                            foundSignal = irisModelView.M4_DO_X[i].FlBinaryOutputsBindingList[j];
                            break;
                        }
                    }
                    irisModelView.M4_DO_X[i].FlSelectedBinaryOutput = foundSignal;
                }
                for (int i = 0; i < irisModelView.DiDoModules2.Count(); i++)
                {
                    for (int j = 0; j < irisModelView.DiDoModules2[i].DiscreteList2.Count(); j++)
                    {
                        // The global DO index of entry j in module i is 8 + i*4 + j. For example,
                        // module 1, entry 2 gives 8 + 4 + 2 = 14.
                        int diIdxGlobal = 8 + i * 4 + j;
                        uint foundId = ConfigHelper.GetDoSourceByDoIdx(irisModelView.Configuration, (uint)diIdxGlobal);
                        FlOutputBindingModel foundSignal = irisModelView.DiDoModules2[i].DiscreteList2[j].FlBinaryOutputsBindingList[0];
                        for (int k = 0; k < irisModelView.DiDoModules2[i].DiscreteList2[j].FlBinaryOutputsBindingList.Count; k++)
                        {
                            if (foundId == irisModelView.DiDoModules2[i].DiscreteList2[j].FlBinaryOutputsBindingList[k].FlId)
                            {
                                foundSignal = irisModelView.DiDoModules2[i].DiscreteList2[j].FlBinaryOutputsBindingList[k];
                                break;
                            }
                        }
                        irisModelView.DiDoModules2[i].DiscreteList2[j].FlSelectedBinaryOutput = foundSignal;
                    }
                }
                // Only DISCRETE groups are handled in this pass. Their ids come from
                // existingBindings, indexed by the group and then by the model's Idx.
                foreach (var item in Configuration.TeleOutput.GroupInfo)
                {
                    if (item.Type == Configuration.TeleOutput.OutTypes.DISCRETE)
                    {
                        foreach (var model in this.irisModelView.TeleOutputModels_[item.GroupIdx])
                        {
                            // An id found in no entry leaves "Нет" selected, the same as for the
                            // DO outputs.
                            var foundId = existingBindings[item.GroupIdx][(int)model.Idx];
                            var foundSignal = foundBinaryOutputsBinding[0];
                            foreach (var val in foundBinaryOutputsBinding)
                            {
                                if (foundId == val.FlId)
                                {
                                    foundSignal = val;
                                    break;
                                }
                            }
                            model.FlOutputsBindingList = foundBinaryOutputsBinding;
                            model.FlSelectedOutput = foundSignal;
                        }
                    }
                }
            }

            {
                // A separate list for analog signals, built the same way with its own "Нет" entry
                // at index 0.
                var foundAnalogOutputsBinding = new ObservableCollection<FlOutputBindingModel>();
                foundAnalogOutputsBinding.Add(new FlOutputBindingModel
                {
                    FlId = uint.MaxValue,
                    FlName = "Нет"
                });
                for (int i = 0; i < result.AlgorithmAnalogOutputSignals.Count; i++)
                {
                    var signal = result.AlgorithmAnalogOutputSignals[i];
                    foundAnalogOutputsBinding.Add(new FlOutputBindingModel
                    {
                        FlId = signal.ID,
                        FlName = signal.Name
                    });
                }

                for (int i = 0; i < irisModelView.AosModels.Count; i++)
                {
                    irisModelView.AosModels[i].FlAnalogOutputsBindingList = foundAnalogOutputsBinding;
                }
                for (int i = 0; i < irisModelView.AosModels.Count; i++)
                {
                    uint foundId = ConfigHelper.GetAoSourceByAoIdx(irisModelView.Configuration, (uint)i);
                    var foundSignal = irisModelView.AosModels[i].FlAnalogOutputsBindingList[0];
                    for (int j = 0; j < irisModelView.AosModels[i].FlAnalogOutputsBindingList.Count; j++)
                    {
                        if (foundId == irisModelView.AosModels[i].FlAnalogOutputsBindingList[j].FlId)
                        {
                            foundSignal = irisModelView.AosModels[i].FlAnalogOutputsBindingList[j];
                            break;
                        }
                    }
                    irisModelView.AosModels[i].FlSelectedAnalogOutput = foundSignal;
                }
                // ANALOG tele-output groups receive the analog list, so each group type only
                // offers signals of the matching kind.
                foreach (var item in Configuration.TeleOutput.GroupInfo)
                {
                    if (item.Type == Configuration.TeleOutput.OutTypes.ANALOG)
                    {
                        foreach (var model in this.irisModelView.TeleOutputModels_[item.GroupIdx])
                        {
                            var foundId = existingBindings[item.GroupIdx][(int)model.Idx];
                            var foundSignal = foundAnalogOutputsBinding[0];
                            foreach (var val in foundAnalogOutputsBinding)
                            {
                                if (foundId == val.FlId)
                                {
                                    foundSignal = val;
                                    break;
                                }
                            }
                            model.FlOutputsBindingList = foundAnalogOutputsBinding;
                            model.FlSelectedOutput = foundSignal;
                        }
                    }
                }
            }

            // Restores the flag saved before the reselection, so the reselection itself does not
            // change it.
            irisModelView.IsConfigChanged = existingConfigChanged;
            // The compiled project becomes FlProject and is written into the configuration that a
            // later WRITE_CONFIG sends to the device.
            irisModelView.FlProject = result;
            ConfigHelper.SetProject(irisModelView.Configuration, result);
            // Detaching before attaching keeps exactly one OnFlChanged subscription per model,
            // however often this method runs. The handlers are attached only after the selections
            // above are set.
            for (uint i = 0; i < irisModelView.M4_DO_X.Count(); i++)
            {
                irisModelView.M4_DO_X[(int)i].PropertyChanged -= OnFlChanged;
                irisModelView.M4_DO_X[(int)i].PropertyChanged += OnFlChanged;
            }
            for (int i = 0; i < irisModelView.DiDoModules2.Count(); i++)
            {
                for (int j = 0; j < irisModelView.DiDoModules2[i].DiscreteList2.Count(); j++)
                {
                    irisModelView.DiDoModules2[i].DiscreteList2[j].PropertyChanged -= OnFlChanged;
                    irisModelView.DiDoModules2[i].DiscreteList2[j].PropertyChanged += OnFlChanged;
                }
            }
            for (int i = 0; i < irisModelView.AosModels.Count; i++)
            {
                irisModelView.AosModels[i].PropertyChanged -= OnFlChanged;
                irisModelView.AosModels[i].PropertyChanged += OnFlChanged;
            }
            foreach (var modelGrp in irisModelView.TeleOutputModels_)
            {
                foreach (TeleOutModel model in modelGrp)
                {
                    model.PropertyChanged -= OnFlChanged;
                    model.PropertyChanged += OnFlChanged;
                }
            }
            return true;
        }

        /// <summary>
        /// Twelve phrases read from application resources when the page is constructed; a missing
        /// key makes ToString throw during construction. One phrase is picked at random each time
        /// the communication tab opens.
        /// </summary>
        List<String> Frazi = new List<string>{
            Application.Current.Resources["m_CoolThemePhrase1"].ToString(),
            Application.Current.Resources["m_CoolThemePhrase2"].ToString(),
            Application.Current.Resources["m_CoolThemePhrase3"].ToString(),
            Application.Current.Resources["m_CoolThemePhrase4"].ToString(),
            Application.Current.Resources["m_CoolThemePhrase5"].ToString(),
            Application.Current.Resources["m_CoolThemePhrase6"].ToString(),
            Application.Current.Resources["m_CoolThemePhrase7"].ToString(),
            Application.Current.Resources["m_CoolThemePhrase8"].ToString(),
            Application.Current.Resources["m_CoolThemePhrase9"].ToString(),
            Application.Current.Resources["m_CoolThemePhrase10"].ToString(),
            Application.Current.Resources["m_CoolThemePhrase11"].ToString(),
            Application.Current.Resources["m_CoolThemePhrase12"].ToString(),
        };

        private int[] listStartIcoBluetooth = new int[] { 0, 730, 845, 520, 970, 660, 660, 680 };

        /// <summary>
        /// FlexLogic editor page created together with the view. InitFlexLogic shows it in FLFrame,
        /// and every editor call in this class goes through its Editor.
        /// </summary>
        internal ProjectEditorPage ProjectEditor = new ProjectEditorPage();
        /// <summary>
        /// Static and created signalled. WaitOne(0) acts as a non-blocking try-lock shared by both
        /// tab-selection handlers and by every instance of the page, so a selection change raised
        /// while another is being handled returns at once.
        /// </summary>
        private static AutoResetEvent menuTabSelectionChangedMutex = new AutoResetEvent(true);
        /// <summary>
        /// Static, so the last selected FlexLogic sub-tab index is shared across page instances.
        /// </summary>
        private static int prevFlTabSelectedIndex = 0;

        /// <summary>
        /// An empty prevTabName (the start value and the value after ResetDataDev) yields an empty
        /// Grid and a width of 0 in the tab helpers below.
        /// </summary>
        private String prevTabName = "";
        private String currTabName = "";

        public bool IsPcLogOutDate = true;
        /// <summary>
        /// Device path of the configuration file that DoWork_fileOp reads and writes.
        /// </summary>
        string IrisDinConfigFilePath = "/s/cfg.bin";

        /// <summary>
        /// Creates the model view, makes it the DataContext and wires its callbacks back into the
        /// page: the connection-loss and authorization prompts, the page itself, and the progress
        /// owner for MUpdate. Each of the eight DI views receives the model view and its own DO
        /// model. FlexLogic is set up last, once the model view exists.
        /// </summary>
        public IrisDinView()
        {
            InitializeComponent();

            irisModelView = new IrisDinModelView();

            // Registered with handledEventsToo, so the handler runs even after a grid has marked
            // the wheel event handled. The handler clears Handled, so the event keeps bubbling to
            // handlers further up the tree.
            dg_mon1.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            dg_mon2.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            dg_mon3.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            lv_oscPrim.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            lv_oscSec.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            irisModelView.eventsSoptMb = NewEvets;
            irisModelView.pageControl = this;
            irisModelView.EventAuthorization = NewEvetsAuthorization;
            irisModelView.MUpdate.userControl = this;

            this.DataContext = irisModelView;

            DI0_View.Init(irisModelView, irisModelView.M4);
            DI1_View.Init(irisModelView, irisModelView.M4_DO_1);
            DI2_View.Init(irisModelView, irisModelView.M4_DO_2);
            DI3_View.Init(irisModelView, irisModelView.M4_DO_3);
            DI4_View.Init(irisModelView, irisModelView.M4_DO_4);
            DI5_View.Init(irisModelView, irisModelView.M4_DO_5);
            DI6_View.Init(irisModelView, irisModelView.M4_DO_6);
            DI7_View.Init(irisModelView, irisModelView.M4_DO_7);


            // Polling runs only while the page is visible: showing the page starts the update
            // thread and hiding it stops that thread.
            this.IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    irisModelView.StartUpdateThread();
                }
                else
                {
                    irisModelView.CloseThreadUpdate();
                }
            };

            InitFlexLogic();
        }

        private void OnVerticalScrollEventHandled(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// Connection-loss callback called by the model view. Dispatcher.Invoke runs the dialog
        /// synchronously on the UI thread, so the answer is known before returning. A false result
        /// returns SM_Repeat; a true result sends the main window back to its main page and returns
        /// SM_Ok.
        /// </summary>
        private SostMessage NewEvets()
        {
            SostMessage sost = SostMessage.SM_Ok;
            this.Dispatcher.Invoke(() =>
            {
                if (!IRIS.Controls.MessageWindow.ShowDialogMessageDisconnect("Потеря связи с устройством", "Предупреждение"))
                {
                    sost = SostMessage.SM_Repeat;
                }
                else
                {
                    ((MainWindow)Application.Current.MainWindow).GoToMainPage(true);
                }
            });
            return sost;
        }

        /// <summary>
        /// Public entry to the same authorization prompt for code outside this class.
        /// </summary>
        public bool NewEvetsAuthorizationEvent()
        {
            return NewEvetsAuthorization();
        }

        public void CloseUpdateThread()
        {
            irisModelView.CloseThreadUpdate();
        }

        public void StartUpdateThread()
        {
            irisModelView.StartUpdateThread();
        }

        /// <summary>
        /// Offline, rights are granted without a prompt: settings writable, calibration and service
        /// mode off, Global.UD set to 1. Online, the prompt runs on the UI thread. Unless it
        /// returns "Cancel", the device's access level is read (null counts as 0) and mapped to
        /// rights: 0 none, 1 settings, 2 adds system settings and calibration, 3 adds service mode.
        /// Level 0 also shows a message and returns false. A level above 3 leaves the rights
        /// unchanged.
        /// </summary>
        private bool NewEvetsAuthorization()
        {
            bool res = true;
            if (BaseModelView.IsOffline)
            {
                irisModelView.IsWriteUst = true;
                irisModelView.IsWriteCalibr = false;
                irisModelView.IsServiceMode = false;
                Global.UD = 1;
                return true;
            }
            this.Dispatcher.Invoke(() =>
            {
                if (AuthorizationWindow.ShowDialogAuthorization() != "Cancel")
                {
                    byte? result = Global.modbusClient.GetMemMap().GetAccess();
                    if (!result.HasValue)
                        result = 0;
                    int? val = result;

                    if (val == 0 && val.HasValue)
                    {
                        IRIS.Controls.MessageWindow.ShowDialogMessage("Пароль не верен", "Предупреждение");
                        res = false;
                    }
                    Global.UD = result.Value;
                    switch (result)
                    {
                        case 0:
                            irisModelView.IsWriteUst = false;
                            irisModelView.IsWriteSystemUst = false;
                            irisModelView.IsWriteCalibr = false;
                            irisModelView.IsServiceMode = false;
                            break;
                        case 1:
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = false;
                            irisModelView.IsWriteCalibr = false;
                            irisModelView.IsServiceMode = false;
                            break;
                        case 2:
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = true;
                            irisModelView.IsWriteCalibr = true;
                            irisModelView.IsServiceMode = false;
                            break;
                        case 3:
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = true;
                            irisModelView.IsWriteCalibr = true;
                            irisModelView.IsServiceMode = true;
                            break;
                    }
                }
                else
                    res = false;
            });
            return res;
        }

        /// <summary>
        /// Prompts whenever the device doesn't report a positive level. With no client or memory
        /// map, the lifted comparison null &gt; 0 is false, so the prompt is shown then too.
        /// Returns false only when that prompt fails.
        /// </summary>
        private bool checkedPass()
        {
            if (!(Global.modbusClient?.GetMemMap()?.GetAccess() > 0))
            {
                if (!NewEvetsAuthorization())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Refuses while any worker holds isLockmutexOscil. It also refuses when
        /// ShowApplayConfigNotifier has just applied a pending configuration.
        /// </summary>
        public bool CanExitToMain()
        {
            if (isLockmutexOscil)
            {
                IRIS.Controls.MessageWindow.ShowDialogMessage("Я не могу в настоящее время выполнить данную операцию, я пишу осциллограммы!", "Предупреждение");
                return false;
            }
            if (ShowApplayConfigNotifier()) { return false; }
            return true;
        }

        /// <summary>
        /// Resets all model views and selects the tab at index 1. Clearing both tab names makes the
        /// next selection start with no previous tab.
        /// </summary>
        public void ResetDataDev()
        {
            irisModelView.ResetAllModelView();
            TC_main.SelectedIndex = 1;
            currTabName = prevTabName = "";
        }

        /// <summary>
        /// Binds a user-view border to a PoDoCheckedModel and gives it the PoUserView style. The
        /// border's child must be a TextBlock, and the assignments run through the application
        /// dispatcher.
        /// </summary>
        private void SetUserViewBorderData(Border border, PoDoCheckedModel poModel)
        {
            TextBlock textBlock = (TextBlock)border.Child;
            Style borderContentStyle = Application.Current.FindResource("PoUserView") as Style;
            Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                border.DataContext = poModel;
                textBlock.Text = poModel.Name;
                border.Style = borderContentStyle;
            }));
        }

        /// <summary>
        /// Does the same work as the parameterless overload; the IAsyncResult argument is ignored.
        /// </summary>
        void InitCustomControlsViewFromModel(IAsyncResult asyncResult)
        {
            createUserViewSettings();
            CreatePo_SelectionTables();
        }

        void InitCustomControlsViewFromModel()
        {
            createUserViewSettings();
            CreatePo_SelectionTables();
        }

        /// <summary>
        /// Marks each entry of userViewPoList that a user-view setting points at. The first value
        /// outside the list stops the loop: with 10 entries and the values 3, 99 and 2, only entry
        /// 3 is marked.
        /// </summary>
        void createUserViewSettings()
        {
            for (int i = 0; i < irisModelView.userModelView.userViewUst.Count; i++)
            {
                int val = irisModelView.userModelView.userViewUst[i].Value;
                if (val < 0 || val >= irisModelView.userViewPoList.Count)
                    return;
                irisModelView.userViewPoList[val].isChecked = true;
            }
        }

        /// <summary>
        /// Loads a device into the page. A null deviceData only records isOfflineView, and a value
        /// that isn't a DeviceDataModel throws on the cast. AddrMb 249 only updates the device data
        /// and MUpdate settings. Otherwise polling is paused, identity and versions are read online
        /// (offline, a memory map is selected), settings are reinitialised and the heavier setup is
        /// queued on the dispatcher. The access level is then applied without waiting for that
        /// queued work.
        /// </summary>
        public void SaveDataDev(object deviceData, bool isOfflineMode = false, string configFilePath = null)
        {
            DeviceDataModel dm = (DeviceDataModel)deviceData;

            isOfflineView = isOfflineMode;

            if (dm == null) return;

            if (dm.AddrMb == 249)
            {
                irisModelView.SetDeviceData(dm);
                irisModelView.MUpdate.UpdateSettings(isOfflineMode);
                irisModelView.IsHaveUpdate = true;
                return;
            }

            // Pauses the update thread during setup. The flag is cleared at the end of this
            // method, which does not wait for the queued work.
            irisModelView.IsPauseThreadUpdate1 = true;

            if (!isOfflineMode)
            {
                // The serial number is read from the device only when IsNotBle is false; otherwise
                // the value already in dm is kept.
                if (!dm.IsNotBle)
                    dm.SerialNum = Global.modbusClient.GetMemMap().GetSerialNum();

                irisModelView.SetDeviceData(dm);


                irisModelView.M1.SetDTProductionDevice(Global.modbusClient.GetMemMap().GetDateTimeProductionDevice());
                irisModelView.M1.SetDTProductionPO(Global.modbusClient.GetMemMap().GetDateTimeProductionPO());
                irisModelView.M1.VershionPo = Global.modbusClient.GetMemMap().GetVersionPO();
                irisModelView.M1.VershionBle = Global.modbusClient.GetMemMap().GetVersionBLE();
                // Takes the last dot-separated part as the version number: "1.2.15" gives 15, and
                // a non-numeric part leaves 0.
                string[] _arr = irisModelView.M1.VershionPo.Split('.');
                int vershPo = 0;
                int.TryParse(_arr[_arr.Length - 1], out vershPo);

                string[] _arrBle = irisModelView.M1.VershionBle.Split('.');
                int verBle = 0;
                int.TryParse(_arr[_arr.Length - 1], out verBle);
                Global.IsNewVer105 = true;

                Global.FwVersion = irisModelView.M1.VershionPo;
            }
            else
            {
                // Offline, a memory map is selected with (DeviceId)33, both versions are set to
                // "1", and an open serial port is reset.
                Global.modbusClient.GetMemMap((DeviceId)33);

                irisModelView.M1.VershionPo = "1";
                irisModelView.M1.VershionBle = "1";
                irisModelView.SetDeviceData(dm);
                if (Global.modbusClient?.GetMemMap()?.modbusTransport.SerialIsOpen() == true)
                    Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();
            }

            if (isOfflineMode)
            {
                Global.IsNewVer105 = true;
            }

            // The DO models, M5, M2 and the user-view list are reinitialised before the queued
            // setup reads them.
            for (int i = 0; i < irisModelView.M4_DO_X.Count; i++)
            {
                irisModelView.M4_DO_X[i].ReinitSettings();
            }
            irisModelView.M5.ReinitSettings();
            irisModelView.M2.ReinitSettings();
            irisModelView.ReinitUserViewList();

            // Queued on the UI dispatcher, so it runs after this method returns. Offline, a new
            // Config(33) is created, names are reset, and settings come from configFilePath or
            // from defaults; online, settings stays null. Values, FlexLogic, the user view and the
            // selection tables are then built. A READ_CONFIG operation finishes by refreshing the
            // UI from the configuration.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                int[] settings = null;
                if (isOfflineMode)
                {
                    irisModelView.Configuration = new DeviceConfiguration.Config(33);
                    irisModelView.ResetDiDoAiAoNames();
                    if (configFilePath != null)
                        settings = irisModelView.LoadSettingsFromFile(configFilePath);
                    else
                        settings = irisModelView.LoadSettingsDefault();
                }
                irisModelView.InitValueUst(isOfflineMode, settings);
                InitFlexLogic();
                InitCustomControlsViewFromModel();

                StartFileOp(IrisDinView.FileOpCmd.READ_CONFIG);
            }));


            // With no access level reported, offline mode gets level 1 and online mode gets 0.
            byte? access = Global.modbusClient?.GetMemMap()?.GetAccess();
            if (access == null) access = isOfflineMode ? (byte)1 : (byte)0;
            Global.UD = access.Value;
            if (isOfflineMode)
            {
                if (access == null) access = 1;
            }

            // Same mapping as in NewEvetsAuthorization, except that at level 2 IsWriteSystemUst
            // stays false here. Levels above 3 leave the rights unchanged.
            if (access != null)
            {
                switch (access)
                {
                    case 0:
                        irisModelView.IsWriteUst = false;
                        irisModelView.IsWriteSystemUst = false;
                        irisModelView.IsWriteCalibr = false;
                        irisModelView.IsServiceMode = false;
                        break;
                    case 1:
                        irisModelView.IsWriteUst = true;
                        irisModelView.IsWriteSystemUst = false;
                        irisModelView.IsWriteCalibr = false;
                        irisModelView.IsServiceMode = false;
                        break;
                    case 2:
                        irisModelView.IsWriteUst = true;
                        irisModelView.IsWriteSystemUst = false;
                        irisModelView.IsWriteCalibr = true;
                        irisModelView.IsServiceMode = false;
                        break;
                    case 3:
                        irisModelView.IsWriteUst = true;
                        irisModelView.IsWriteSystemUst = true;
                        irisModelView.IsWriteCalibr = true;
                        irisModelView.IsServiceMode = true;
                        break;
                }
            }

            irisModelView.IsPauseThreadUpdate1 = false;
        }

        /// <summary>
        /// The bindings are refreshed first, so FlProject and the configuration hold the editor's
        /// compiled project. Polling is stopped during the save, which receives the path from
        /// GetPathReg; that path can be null.
        /// </summary>
        private void SaveSettingsToFile_Click(object sender, RoutedEventArgs e)
        {
            if (!CanExitToMain()) return;

            UpdateFlexLogicOutputBindings();

            irisModelView.CloseThreadUpdate();
            irisModelView.SaveSettingsToPK(GetPathReg());

            irisModelView.StartUpdateThread();
        }

        /// <summary>
        /// Loads settings from a file after access is granted. Online, it also writes them to the
        /// device. The model view is reinitialised from them, and then the FlexLogic project is
        /// rebound and the configuration written.
        /// </summary>
        private void LoadSettingsFromFile_Click(object sender, RoutedEventArgs e)
        {
            if (!CanExitToMain()) return;

            if (!checkedPass())
            {
                IRIS.Controls.MessageWindow.ShowDialogMessage("Не удалось загрузить уставки, недостаточно прав доступа", "Предупреждение");
                return;
            }

            // A null result ends the handler before polling is stopped.
            int[] settings = irisModelView.LoadSettings(GetPathReg());
            if (settings == null) return;

            irisModelView.CloseThreadUpdate();

            if (!BaseModelView.IsOffline)
            {
                // Online, the settings are sent with the CALIBR_AND_SETTINGS access level. Either
                // way they are loaded into the model view next.
                if (Global.modbusClient.GetMemMap().SetSettings(settings, true, MMBaseDevice.ACCESS_LEVEL.CALIBR_AND_SETTINGS))
                    IRIS.Controls.MessageWindow.ShowDialogMessage("Уставки успешно записаны на устройство", "Предупреждение");
                else
                    IRIS.Controls.MessageWindow.ShowDialogMessage("Ошибка записи уставок на устройство", "Предупреждение");
            }
            irisModelView.InitValueUst(BaseModelView.IsOffline, settings);
            // Clearing the interface change flags keeps the communication tab from offering to
            // apply settings that came from the file.
            irisModelView.M6.IsRs485_1_SettingsChanged = false;
            irisModelView.M6.IsRs485_2_SettingsChanged = false;
            irisModelView.M6.IsEthSettingsChanged = false;

            try
            {
                // The project is reopened and rebound with errors not ignored. A successful rebind
                // pushes the UI into the configuration and writes it, and the write's completion
                // handler restarts polling. After a failed rebind or an exception, polling is
                // restarted here.
                ProjectEditor.Editor.OpenProject(irisModelView.FlProject);
                if (UpdateFlexLogicOutputBindings(false))
                {
                    irisModelView.UpdateConfigFromUi();
                    StartFileOp(FileOpCmd.WRITE_CONFIG);
                }
                else
                    irisModelView.StartUpdateThread();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                irisModelView.StartUpdateThread();
            }
        }

        /// <summary>
        /// Maps a main tab name to its content grid. Any other name, including "", yields a new
        /// empty Grid, never null.
        /// </summary>
        private Grid GetGridTabItem(string tabName)
        {
            Grid gridTab = new Grid();

            switch (tabName)
            {
                case "TabInfo":
                    gridTab = gridTabInfo;
                    break;
                case "TabMeas":
                    gridTab = gridTabMeas;
                    break;
                case "TabSett":
                    gridTab = gridTabSett;
                    break;
                case "TabDiDo":
                    gridTab = gridTabDiDo;
                    break;
                case "TabAiAo":
                    gridTab = gridTabAiAo;
                    break;
                case "TabFL":
                    gridTab = gridTabFl;
                    break;
                case "TabOsc":
                    gridTab = gridTabOsc;
                    break;
                case "TabLogs":
                    gridTab = gridTabLogs;
                    break;
                case "TabComm":
                    gridTab = gridTabComm;
                    break;
                case "TabUpd":
                    gridTab = gridTabUpd;
                    break;
            }

            return gridTab;
        }

        /// <summary>
        /// Returns the laid-out width of the tab's data area. When that width is 0, for example
        /// before the first layout or for a tab not listed here, GetGridTabItemSize1 estimates it.
        /// </summary>
        private int GetGridTabItemSize(string tabName)
        {
            Grid gridTab = new Grid();

            switch (tabName)
            {
                case "TabInfo":
                    gridTab = InfoIrisImage;
                    break;
                case "TabMeas":
                    gridTab = gridTabMeasData;
                    break;
                case "TabSett":
                    gridTab = gridTabSettData;
                    break;
                case "TabDiDo":
                    gridTab = gridTabDiDoData;
                    break;
                case "TabAiAo":
                    gridTab = gridTabAiAoData;
                    break;
                case "TabOsc":
                    gridTab = gridTabOscData;
                    break;
                case "TabLogs":
                    gridTab = gridTabLogsData;
                    break;
                case "TabComm":
                    gridTab = gridTabCommData;
                    break;
                case "TabUpd":
                    gridTab = gridTabUpdData;
                    break;
            }

            return (int)gridTab.ActualWidth == 0 ? GetGridTabItemSize1(tabName) : (int)gridTab.ActualWidth;
        }

        /// <summary>
        /// Estimates the width of every column except the last, from the columns' Width values as a
        /// share of TC_main's width minus 70. With widths 2, 3 and 5 and a tab control 1070 wide:
        /// (2 + 3) / (5 + 5) × 1000 = 500. TabSett returns its data grid's width directly; an
        /// unknown name returns 0.
        /// </summary>
        private int GetGridTabItemSize1(string tabName)
        {
            Grid gridTab = new Grid();

            switch (tabName)
            {
                case "TabInfo":
                    gridTab = gridTabInfo;
                    break;
                case "TabMeas":
                    gridTab = gridTabMeas;
                    break;
                case "TabSett":
                    return (int)gridTabSettData.ActualWidth;
                case "TabDiDo":
                    gridTab = gridTabDiDo;
                    break;
                case "TabAiAo":
                    gridTab = gridTabAiAo;
                    break;
                case "TabOsc":
                    gridTab = gridTabOsc;
                    break;
                case "TabLogs":
                    gridTab = gridTabLogs;
                    break;
                case "TabComm":
                    gridTab = gridTabComm;
                    break;
                case "TabUpd":
                    gridTab = gridTabUpd;
                    break;
                default:
                    return 0;
            }
            int columnCount = gridTab.ColumnDefinitions.Count();
            int colDefWidth = 0;
            for (int i = 0; i < columnCount - 1; i++)
            {
                colDefWidth += (int)gridTab.ColumnDefinitions.ElementAt(i).Width.Value;
            }
            colDefWidth = (int)((double)colDefWidth / (colDefWidth + (int)gridTab.ColumnDefinitions.ElementAt(columnCount - 1).Width.Value) * (TC_main.ActualWidth - 70));
            return colDefWidth;
        }


        /// <summary>
        /// Plays the entry animation of the device image and clears ShadowVisual. When the logs tab
        /// is already selected, all three log files are downloaded. TC_main's selected item must be
        /// a TabItem.
        /// </summary>
        public void TabItem_Loaded(bool isOfflineMode = false)
        {
            var anim = new ThicknessAnimation(new Thickness(0, 300, 200, 200), new Thickness(0, 100, 0, 0), new Duration(new TimeSpan(0, 0, 0, 0, 300)));
            IrisImage.Animate(Image.MarginProperty, anim);
            IrisImage.Animate(Image.OpacityProperty, 0.1, 1, 500, 0);

            irisModelView.ShadowVisual = null;

            if ((TC_main.SelectedItem as TabItem).Name == "TabLogs")
            {
                StartDownLoadPclog(
                    new[]
                    {
                        "/s/pclh",
                        "/s/pcld",
                        "/s/pq",
                    });
            }
        }

        /// <summary>
        /// Sets IsNewActiveModel, which the tab-selection handler also sets after every tab change.
        /// </summary>
        private void TabItem_Loaded(object sender, RoutedEventArgs e)
        {
            irisModelView.IsNewActiveModel = true;
        }

        /// <summary>
        /// Requires access, then sets DO 0 to off through the memory map. A missing memory map
        /// skips the write.
        /// </summary>
        private void Btn_ResetDV_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) return;
            Global.modbusClient.GetMemMap()?.SetDo(0, false);
        }

        private void Btn_TestDiods_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) return;
            Global.modbusClient.GetMemMap()?.SetTestDiods(1);
        }


        /// <summary>
        /// Sends the PC's local time and time zone without an access check, then reads the time
        /// back.
        /// </summary>
        private void Btn_SyncTime_Click(object sender, RoutedEventArgs e)
        {
            DateTime dt = DateTime.Now;
            System.TimeZoneInfo tz = System.TimeZoneInfo.Local;
            Global.modbusClient.GetMemMap().SynchTime(dt, tz);
            Global.modbusClient.GetMemMap().ReadTime();
        }

        /// <summary>
        /// Enter moves focus to the next control, which also commits TextBox bindings that update
        /// when focus is lost.
        /// </summary>
        private void TB_EnterKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Control control = e.OriginalSource as Control;
                control.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Requires access, and no running transfer or pending apply, before calling PuskOscill.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) return;
            if (!CanExitToMain()) return;

            Global.modbusClient.GetMemMap()?.PuskOscill();
        }

        /// <summary>
        /// After confirmation, all oscillograms are deleted and countTryUpdate is set to 12 on the
        /// model view.
        /// </summary>
        private void BT_DeleteOscill_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) return;
            if (!CanExitToMain()) return;

            if (IRIS.Controls.MessageWindow.ShowDialogMessageYesNo("Продолжить удаление всех осциллограмм?", "Информация"))
            {
                Global.modbusClient.GetMemMap()?.DeleteAllOscill();
                irisModelView.countTryUpdate = 12;
            }         
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
        }



        /// <summary>
        /// Handles main tab changes under the static try-lock. It stops transfers tied to the tab
        /// being left and animates the new tab in. It rebuilds FlexLogic bindings for the DI/DO and
        /// AI/AO tabs. Online, it offers to apply changed interface settings after the
        /// communication tab. It shows the apply prompt after the FlexLogic, DI/DO and AI/AO tabs.
        /// Every normal exit after the lock is taken sets the event again.
        /// </summary>
        private void _menuTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the event handled first, so it does not bubble to outer SelectionChanged
            // handlers.
            e.Handled = true;

            if (!menuTabSelectionChangedMutex.WaitOne(0)) { return; }

            currTabName = ((sender as TabControl).SelectedItem as TabItem).Name;

            Grid gridPrevTab = (Grid)GetGridTabItem(prevTabName);
            // Reselecting the same tab, an unnamed tab, or having no model view releases the lock
            // and changes nothing.
            if (currTabName == prevTabName || currTabName == "" || gridPrevTab == null || irisModelView == null)
            {
                menuTabSelectionChangedMutex.Set();
                return;
            }
            // Leaving the oscillogram or log tab requests cancellation of its running transfer.
            if (prevTabName == "TabOsc")
            {
                StopBgDownloadingOsc();
            }
            if (prevTabName == "TabLogs")
            {
                StopBgDownloadingLog();
            }
            irisModelView.ShadowVisual = gridPrevTab;
            // For tabs without an image in the switch below (TabInfo, TabFL), NiceImage stays a
            // new detached Control, so its animation has no visible target.
            Control NiceImage = new Control();
            Grid gridCurTab = (Grid)GetGridTabItem(currTabName);
            switch (currTabName)
            {
                case "TabMeas":
                    NiceImage = NiceImageMeas;
                    break;
                case "TabSett":
                    NiceImage = NiceImageSett;
                    break;
                case "TabDiDo":
                    NiceImage = NiceImageDiDo;
                    break;
                case "TabAiAo":
                    NiceImage = NiceImageAiAo;
                    break;
                case "TabOsc":
                    NiceImage = NiceImageOsc;
                    break;
                case "TabLogs":
                    NiceImage = NiceImageLogs;
                    break;
                case "TabComm":
                    NiceImage = NiceImageComm;
                    break;
                case "TabUpd":
                    NiceImage = NiceImageUpd;
                    break;
            }
            // The info tab hides all other content grids. Every other tab shows them again and
            // animates its image's X translation using the previous tab's width minus the new
            // tab's, for example 500 − 800 = −300.
            if (currTabName == "TabInfo")
            {
                InfoIrisImage.AnimateTransform(TranslateTransform.XProperty, 1000, 0, 500, 0);
                InfoIrisImage.Animate(Grid.OpacityProperty, 0.1, 1, 500, 0);

                gridTabMeas.Visibility = Visibility.Hidden;
                gridTabSett.Visibility = Visibility.Hidden;
                gridTabDiDo.Visibility = Visibility.Hidden;
                gridTabAiAo.Visibility = Visibility.Hidden;
                gridTabOsc.Visibility = Visibility.Hidden;
                gridTabLogs.Visibility = Visibility.Hidden;
                gridTabComm.Visibility = Visibility.Hidden;
                gridTabUpd.Visibility = Visibility.Hidden;
            }
            else
            {
                gridTabMeas.Visibility = Visibility.Visible;
                gridTabSett.Visibility = Visibility.Visible;
                gridTabDiDo.Visibility = Visibility.Visible;
                gridTabAiAo.Visibility = Visibility.Visible;
                gridTabOsc.Visibility = Visibility.Visible;
                gridTabLogs.Visibility = Visibility.Visible;
                gridTabComm.Visibility = Visibility.Visible;
                gridTabUpd.Visibility = Visibility.Visible;
                NiceImage.AnimateTransform(TranslateTransform.XProperty, GetGridTabItemSize(prevTabName) - GetGridTabItemSize(currTabName), 0, 500, 0);
                gridCurTab.Animate(Grid.OpacityProperty, 0.4, 1, 150, 0);
            }

            // Picks one of the Frazi phrases at random each time the communication tab opens.
            if (currTabName == "TabComm")
            {
                Random rand = new Random();
                m_CoolThemePhrase.Text = Frazi[rand.Next(Frazi.Count)];
            }

            // Entering either output tab rebuilds the binding lists so they match the current
            // editor project.
            if (currTabName == "TabDiDo") { UpdateFlexLogicOutputBindings(); }
            if (currTabName == "TabAiAo") { UpdateFlexLogicOutputBindings(); }

            if (!BaseModelView.IsOffline)
            {
                // Online, leaving the communication tab with changed RS-485 or Ethernet settings
                // asks whether to apply them now. Polling stops while interfaces 0, 1 and 3 are
                // applied. The change flags are cleared whatever the answer.
                if (prevTabName == "TabComm")
                {
                    if (irisModelView.M6.IsRs485_1_SettingsChanged || irisModelView.M6.IsRs485_2_SettingsChanged || irisModelView.M6.IsEthSettingsChanged)
                    {
                        if (IRIS.Controls.MessageWindow.ShowDialogMessageYesNo(
                            "Уставки были изменены и будут применены после перезагрузки устройства. Применить сейчас?",
                            "Предупреждение"))
                        {
                            irisModelView.CloseThreadUpdate();
                            applyConnectionSettings(0);
                            applyConnectionSettings(1);
                            applyConnectionSettings(3);
                            irisModelView.StartUpdateThread();
                        }
                        irisModelView.M6.IsRs485_1_SettingsChanged = irisModelView.M6.IsRs485_2_SettingsChanged = irisModelView.M6.IsEthSettingsChanged = false;
                    }
                }
            }

            // Leaving a tab that can change the configuration shows the apply prompt, subject to
            // IsConfigChangedNotified.
            if (prevTabName == "TabFL" || prevTabName == "TabDiDo" || prevTabName == "TabAiAo")
            {
                ShowApplayConfigNotifier();
            }

            // The new tab becomes the previous tab and is passed to the model view before the lock
            // is released.
            prevTabName = currTabName;
            irisModelView.ActiveModelName = currTabName;
            irisModelView.IsNewActiveModel = true;
            menuTabSelectionChangedMutex.Set();
        }

        /// <summary>
        /// Returns true only when, online, the configuration has changed, no prompt has been shown
        /// for it yet, and the user agrees; the configuration is then applied. Every other outcome
        /// sets IsConfigChangedNotified, so this method does not prompt again while that flag stays
        /// true.
        /// </summary>
        public bool ShowApplayConfigNotifier()
        {
            if (!BaseModelView.IsOffline && irisModelView.IsConfigChanged && !irisModelView.IsConfigChangedNotified &&
                IRIS.Controls.MessageWindow.ShowDialogMessageYesNo(
                    "Конфигурация устройства была изменена. Применить сейчас?",
                    "Предупреждение"))
            {
                ApplyConfigButton_Click(null, new RoutedEventArgs());
                return true;
            }
            irisModelView.IsConfigChangedNotified = true;
            return false;
        }

        /// <summary>
        /// Toggle handler for downloading the selected oscillograms. While a transfer runs,
        /// unchecking cancels it, checking is undone, and nothing new starts. Otherwise a folder
        /// dialog opens at the registry path or c:\; the chosen path is saved to the registry and
        /// used as the target. Cancelling the dialog unchecks the toggle.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            if (isLockmutexOscil && TBut_DownloadAllOsc.IsChecked == false)
            {
                if (workerDownloadOscills != null)
                {
                    workerDownloadOscills.CancelAsync();
                }
            }
            if (isLockmutexOscil && TBut_DownloadAllOsc.IsChecked == true)
            {
                TBut_DownloadAllOsc.IsChecked = false;
            }
            if (isLockmutexOscil)
                return;

            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            folderDlg.SelectedPath = GetPathReg() == null ? "c:\\" : GetPathReg();
            if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SetPathToReg(folderDlg.SelectedPath);
                StartDownOscills(1, irisModelView.M5.CountOscil, folderDlg.SelectedPath);
            }
            else
            {
                TBut_DownloadAllOsc.IsChecked = false;
            }
        }



        /// <summary>
        /// Packs the arguments into a WorkParam and starts a new worker with progress reporting and
        /// cancellation enabled. DoWork chooses oscillograms by their IsSelected flag; offset and
        /// count only travel inside the WorkParam.
        /// </summary>
        public void StartDownOscills(uint offset, int count, string pathFolder, string nameOscill = "")
        {
            WorkParam p;
            p.offset = offset;
            p.count = count;
            p.pathFolder = pathFolder;
            p.nameOscill = nameOscill;
            p.countDownOscill = 0;
            p.currentOsc = null;
            workerDownloadOscills = new BackgroundWorker();
            workerDownloadOscills.WorkerReportsProgress = true;
            workerDownloadOscills.WorkerSupportsCancellation = true;
            workerDownloadOscills.DoWork += new DoWorkEventHandler(DoWork);
            workerDownloadOscills.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            workerDownloadOscills.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork);
            workerDownloadOscills.RunWorkerAsync(p);
        }

        /// <summary>
        /// Worker-thread loop over M5.OscillsInfo. Each selected oscillogram is opened by name,
        /// read in blocks of at most 241 bytes, parsed and written as a COMTRADE .cfg/.dat pair.
        /// The busy and pause flags are set first and only completeWork clears them. A failure
        /// shows a message through the dispatcher and moves to the next oscillogram. Cancellation
        /// closes the open file and returns with arg.Cancel set.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            isLockmutexOscil = true;
            irisModelView.IsPauseThreadUpdate = true;
            // A null argument returns with the flags still set; completeWork clears them.
            if (arg.Argument == null) { return; }


            WorkParam p = (WorkParam)arg.Argument;
            // WorkParam is a struct, so arg.Result holds a copy. It is reassigned after each saved
            // file so that completeWork sees the final count.
            arg.Result = p;
            bool IsOscComtrad = false;
            foreach (var osc in this.irisModelView.M5.OscillsInfo)
            {
                if (osc.IsSelected)
                {
                    osc.IsStartDonwloadOsc = true;

                    // The number is zero-padded to four digits: IdOsc 7 gives "/OSC/0007.cff".
                    uint curOscillNumber = osc.IdOsc;
                    string nameOscill;
                    if (IsOscComtrad)
                    {
                        nameOscill = "/OSC/" + curOscillNumber.ToString("0000") + ".gzi";
                    }
                    else
                    {
                        nameOscill = "/OSC/" + curOscillNumber.ToString("0000") + ".cff";
                    }

                    Modbus.MemoryMap.MemoryMapDevice.FileInfomations fileInf;
                    // OpenFileInf supplies the file id used for every block read and the size that
                    // bounds the loop.
                    fileInf = Global.modbusClient.GetMemMap().OpenFileInf(2, nameOscill);

                    // Like the other branches, this one shows its dialog through the dispatcher.
                    if (fileInf == null || fileInf.sizeFile == 0)
                    {
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            IRIS.Controls.MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + nameOscill, "Предупреждение");
                        }));
                        osc.IsStartDonwloadOsc = false;
                        continue;
                        
                    }

                    TortaNex.IvaOscill ivaOscillogram = new TortaNex.IvaOscill();
                    int oscillSize = (int)fileInf.sizeFile;
                    byte[] oscillData = new byte[oscillSize];
                    int offsetBlocksFile = 0;
                    int errReadCnt = 0;
                    while (offsetBlocksFile < oscillSize)
                    {
                        if (workerDownloadOscills.CancellationPending == true)
                        {
                            Global.modbusClient.GetMemMap().CloseFile(fileInf.id);
                            arg.Cancel = true;
                            return;
                        }
                        // Requests full 241-byte blocks while at least that much remains, then the
                        // remainder. A 500-byte file is read as 241, 241 and 18 when each reply
                        // returns the full block.
                        byte sizeBlock = (oscillSize - offsetBlocksFile) / 241 > 0 ? (byte)241 : (byte)((oscillSize - offsetBlocksFile) % 241);
                        byte[] blockFile = Global.modbusClient.GetMemMap().GetBlockFile(fileInf.id, offsetBlocksFile, sizeBlock);

                        // A missing or short reply is retried after 100 ms. The error counter is
                        // not reset after a good read, so the eleventh failed read in one file
                        // ends the loop and the size check below reports it.
                        if (blockFile == null || blockFile.Length <= 5)
                        {
                            if (errReadCnt >= 10) { break; }
                            errReadCnt++;
                            Thread.Sleep(100);
                            continue;
                        }

                        byte resC = blockFile[0];
                        int sA = Modbus.Utility.Convert.GetDWord(blockFile, 1);
                        p.currentOsc = osc;
                        // Progress is the share already read: with 241 of 500 bytes read, 48 is
                        // reported. The boxed copy of p carries this oscillogram to
                        // worker_ProgressChanged.
                        workerDownloadOscills?.ReportProgress((int)(100.0 * offsetBlocksFile / oscillSize), p);

                        // Each reply starts with a 5-byte header (a status byte, then a DWord read
                        // as sA), so the payload is copied from index 5. The copy length is the
                        // payload actually returned, capped at the requested sizeBlock.
                        int payloadSize = Math.Min(sizeBlock, blockFile.Length - 5);
                        Array.Copy(blockFile, 5, oscillData, offsetBlocksFile, payloadSize);

                        offsetBlocksFile = offsetBlocksFile + payloadSize;
                    }

                    // A file that stopped short of its full size is reported and skipped.
                    if (offsetBlocksFile != oscillSize)
                    {

                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            IRIS.Controls.MessageWindow.ShowDialogMessage("Не удалось загрузить данные осциллограммы: " + nameOscill, "Предупреждение");
                        }));
                        continue;
                    }

                    
                    {
                        try
                        {
                            if (IsOscComtrad)
                            {
                                using (MemoryStream decompressed = new MemoryStream())
                                using (MemoryStream compressed = new MemoryStream(oscillData))
                                using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Decompress))
                                {
                                    int bufferSize = 4096;
                                    byte[] buffer = new byte[bufferSize];
                                    int readCount;
                                    do
                                    {
                                        readCount = gzip.Read(buffer, 0, bufferSize);
                                        decompressed.Write(buffer, 0, readCount);
                                    } while (readCount == bufferSize);
                                    ivaOscillogram.Parse(decompressed.ToArray(), TortaNex.DevicesIris.IrisDin, irisModelView.M3.Tn.IntActualValue);
                                }
                            }
                            else
                            {
                                ivaOscillogram.Parse(oscillData, TortaNex.DevicesIris.IrisDin, irisModelView.M3.Tn.IntActualValue);
                            }
                        }
                        catch (Exception)
                        {
                            Application.Current?.Dispatcher.Invoke(new Action(() =>
                            {
                                IRIS.Controls.MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + nameOscill, "Предупреждение");
                            }));
                            continue;
                        }

                        // A non-empty nameOscill becomes the file name; an empty one falls back to
                        // the oscillogram's NameOscForPk. Both files go into pathFolder.
                        string fileName = p.nameOscill;
                        string fName = p.pathFolder + "\\" + (fileName.Length > 0 ? fileName : osc.NameOscForPk);

                        try
                        {
                            // DI and DO names from the model view go into the COMTRADE files. A
                            // failure here is shown and the oscillogram is skipped.
                            ivaOscillogram.DiNames = irisModelView.GetDiNames();
                            ivaOscillogram.DoNames = irisModelView.GetDoNames();
                            TortaNex.OscillogramToComtradeConverter.CreateComtradeFiles(ivaOscillogram, fName + ".cfg", fName + ".dat", 0);
                        }
                        catch (Exception exp)
                        {
                            MessageBox.Show("Ошибка создания cfg и dat файлов " + exp.Message);
                            Console.WriteLine("CatchedException OScillDownload");
                            continue;
                        }

                        // Only a fully saved oscillogram closes its file, is marked downloaded and
                        // deselected, and increments countDownOscill.
                        Global.modbusClient.GetMemMap().CloseFile(fileInf.id);
                        osc.IsDownloaded = true;
                        osc.IsSelected = false;
                        osc.IsStartDonwloadOsc = false;
                        p.offset++;
                        p.countDownOscill++;
                        arg.Result = p;
                        Thread.Sleep(100);
                    }


                }
            }

            // Refreshes the downloaded flags after the loop. A cancelled run returns before
            // reaching this line.
            irisModelView.M5.UpdateOscIsDownloadedFlag();
        }

        /// <summary>
        /// Runs on the UI thread and writes the percentage onto the oscillogram carried in
        /// UserState.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ((WorkParam)e.UserState).currentOsc.PercentDownload = e.ProgressPercentage;
        }


        /// <summary>
        /// Changes the device password. Fewer than four characters is rejected at once. Otherwise
        /// the text must parse as an int, access must be granted, and setting 15 must accept the
        /// value, tested in that order with short-circuiting. For example, "12a4" fails to parse
        /// and gets the failure message without an access prompt.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            int newPass = 0;
            if (NewPass.Password.Length < 4)
            {
                IRIS.Controls.MessageWindow.ShowDialogMessage("Не удалось изменить пароль.\nПароль должен содержать 4 цифры", "Предупреждение");
                return;
            }
            if ((int.TryParse(NewPass.Password, out newPass) == true) &&
                (checkedPass() == true) &&
                (Global.modbusClient.GetMemMap().SetUst(15, newPass) == true))
            {
                irisModelView.IsErrMessage = false;
                IRIS.Controls.MessageWindow.ShowDialogMessage("Пароль изменен", "Предупреждение");
            }
            else
            {
                IRIS.Controls.MessageWindow.ShowDialogMessage("Не удалось применить пароль", "Предупреждение");
            }
        }

        private void ComboBox_SelectionChanged_3(object sender, SelectionChangedEventArgs e) { }

        private void ComboBox_SelectionChanged_4(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count != 0 && e.RemovedItems.Count != 0)
            {
                ComboBoxItem newIndex = (ComboBoxItem)e.AddedItems[0];
                ComboBoxItem oldIndex = (ComboBoxItem)e.RemovedItems[0];
                byte? access = Global.modbusClient?.GetMemMap()?.GetAccess();
            }

            irisModelView.M3.U2n.Value = irisModelView.M3.U2n.Value;
        }

        private void ComboBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        /// <summary>
        /// Runs on the UI thread after DoWork. The busy, pause and toggle states are reset first,
        /// so they are cleared even when reading the result fails. Reading e.Result rethrows an
        /// exception raised in DoWork, and the empty catch swallows it. Only a run that wasn't
        /// cancelled shows the count and opens the registry folder in the shell.
        /// </summary>
        private void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                irisModelView.M5.ResetOscillInfoPercentDown();
                isLockmutexOscil = false;
                irisModelView.IsPauseThreadUpdate = false;
                TBut_DownloadAllOsc.IsChecked = false;
                if (e.Cancelled == false)
                {
                    string msgCompleteDown = "Запись осциллограмм завершена. \nКоличество записанных осциллограмм: ";
                    WorkParam p = (WorkParam)e.Result;
                    IRIS.Controls.MessageWindow.ShowDialogMessage(msgCompleteDown + p.countDownOscill.ToString(), "Информация");
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = GetPathReg(),
                        UseShellExecute = true,
                        Verb = "open"
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selecting the log view downloads all three log files.
        /// </summary>
        private void PcLogSelectedEvent(object sender, RoutedEventArgs e)
        {
            StartDownLoadPclog(
                   new[]
                   {
                        "/s/pclh",
                        "/s/pcld",
                        "/s/pq",
                   });
        }
        /// <summary>
        /// The model's notification downloads only /s/pq.
        /// </summary>
        private void NotifyFromModelEventHandler(Object args)
        {
            StartDownLoadPclog(
                   new[]
                   {
                        "/s/pq",
                   });
        }
        #region Работа с фоновыми процессами
        /// <summary>
        /// Cancellation is cooperative: the worker stops at its next block check and closes the
        /// open file.
        /// </summary>
        public void StopBgDownloadingOsc()
        {
            if (workerDownloadOscills != null && workerDownloadOscills.IsBusy && workerDownloadOscills.WorkerSupportsCancellation)
            {
                workerDownloadOscills.CancelAsync();
            }
        }
        public void StopBgDownloadingLog()
        {
            if (workerDownloadPclog != null && workerDownloadPclog.IsBusy && workerDownloadPclog.WorkerSupportsCancellation)
            {
                workerDownloadPclog.CancelAsync();
            }
        }

        /// <summary>
        /// Offline, test data is generated and the plot is shown at once, without a worker. Online,
        /// a request made while a download runs is dropped; otherwise the progress bars are shown
        /// and the plot stays hidden until completeWork_pclog.
        /// </summary>
        public void StartDownLoadPclog(string[] fileNames)
        {
            if (BaseModelView.IsOffline)
            {
                irisModelView.PcLogModelView.GenerateTestData();
                irisModelView.PqModelView.GenerateTestData();
                PqPlotView.Visibility = Visibility.Visible;
                PqLoadingTB.Visibility = Visibility.Collapsed;
                return;
            }

            if (workerDownloadPclog != null && workerDownloadPclog.IsBusy)
            {
                return;
            }
            PclogProgressBar.Visibility = Visibility.Visible;
            PqProgressBar.Visibility = Visibility.Visible;
            PqPlotView.Visibility = Visibility.Collapsed;
            PqLoadingTB.Visibility = Visibility.Visible;
            workerDownloadPclog = new BackgroundWorker();
            workerDownloadPclog.WorkerReportsProgress = true;
            workerDownloadPclog.WorkerSupportsCancellation = true;
            workerDownloadPclog.DoWork += new DoWorkEventHandler(DoWork_pclog);
            workerDownloadPclog.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged_pclog);
            workerDownloadPclog.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork_pclog);
            workerDownloadPclog.RunWorkerAsync(fileNames);
        }

        /// <summary>
        /// Downloads each named file in blocks and stores the raw bytes in the matching model:
        /// /s/pclh and /s/pcld go to PcLogModelView, /s/pq to PqModelView. A missing or empty file
        /// is skipped and its model keeps its earlier data. A failed block read ends that file with
        /// the bytes read so far, followed by zeros.
        /// </summary>
        private void DoWork_pclog(object sender, DoWorkEventArgs arg)
        {
            isLockmutexOscil = true;
            irisModelView.IsPause = true;
            irisModelView.IsPauseThreadUpdate = true;

            string[] fileNames = (string[])arg.Argument;

            // Each file gets an equal share of the progress bar. With three files percentTemp is
            // 33, and halfway through the second file 33 × 1 + 16 = 49 is reported.
            int percentTemp = 100 / fileNames.Length;
            for (int k = 0; k < fileNames.Length; k++)
            {
                var fInf = Global.modbusClient.GetMemMap().OpenFileInf(2, fileNames[k]);

                if (fInf == null || fInf.sizeFile == 0)
                {
                    continue;
                }

                int sizePclog = (int)fInf.sizeFile;
                byte[] bufferPclog = new byte[sizePclog];
                int offsetBlockPclog = 0;
                while (offsetBlockPclog < sizePclog)
                {
                    if (((BackgroundWorker)sender).CancellationPending == true)
                    {
                        Global.modbusClient.GetMemMap().CloseFile(fInf.id);
                        arg.Cancel = true;
                        return;
                    }
                    // Same block rule as for oscillograms: 241 bytes while that much remains, then
                    // the rest.
                    byte sizeBlock = (sizePclog - offsetBlockPclog) / 241 > 0 ? (byte)241 : (byte)((sizePclog - offsetBlockPclog) % 241);
                    byte[] blockFile = Global.modbusClient.GetMemMap().GetBlockFile(fInf.id, offsetBlockPclog, sizeBlock);
                    if (blockFile == null || blockFile.Length <= 5)
                    {
                        break;
                    }

                    byte resC = blockFile[0];
                    int sA = Modbus.Utility.Convert.GetDWord(blockFile, 1);
                    workerDownloadPclog.ReportProgress(percentTemp * k + (int)((double)offsetBlockPclog / sizePclog * percentTemp));
                    // The first 5 bytes of each reply are a header; the rest is copied to the
                    // current offset.
                    Array.Copy(blockFile, 5, bufferPclog, offsetBlockPclog, blockFile.Length - 5);
                    offsetBlockPclog = offsetBlockPclog + blockFile.Length - 5;
                }
                // The file is closed after a full or a broken read. Only cancellation closes it
                // inside the loop.
                Global.modbusClient.GetMemMap().CloseFile(fInf.id);
                if (fileNames[k] == "/s/pclh")
                {
                    irisModelView.PcLogModelView.pclog_rawData.pclh_raw = bufferPclog;
                }
                else if (fileNames[k] == "/s/pcld")
                {
                    irisModelView.PcLogModelView.pclog_rawData.pcld_raw = bufferPclog;
                }
                else if (fileNames[k] == "/s/pq")
                {
                    irisModelView.PqModelView.Pq_rawData = bufferPclog;
                }
            }
        }

        private void worker_ProgressChanged_pclog(object sender, ProgressChangedEventArgs e)
        {
            irisModelView.PcLogModelView.PercentDownload = e.ProgressPercentage;
            irisModelView.PqModelView.PercentDownload = e.ProgressPercentage;
        }

        /// <summary>
        /// Hides the progress bars, clears the busy and pause flags, and parses whatever raw data
        /// the models hold, including after a cancellation. Any exception is swallowed.
        /// </summary>
        private void completeWork_pclog(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                PclogProgressBar.Visibility = Visibility.Hidden;
                PqProgressBar.Visibility = Visibility.Hidden;
                PqPlotView.Visibility = Visibility.Visible;
                PqLoadingTB.Visibility = Visibility.Collapsed;
                isLockmutexOscil = false;
                irisModelView.IsPause = false;
                irisModelView.IsPauseThreadUpdate = false;
                TBut_DownloadAllOsc.IsChecked = false;
                irisModelView.PcLogModelView.ParseRawData();
                irisModelView.PqModelView.ParseRawData();
            }
            catch
            {
            }

        }
        #endregion



        /// <summary>
        /// The MT\KIWI key under HKCU must already exist. OpenSubKey returns null for a missing
        /// key, the next call then throws, and this method does not catch it.
        /// </summary>
        private void SetPathToReg(string path)
        {
            RegistryKey myKey = Registry.CurrentUser;
            myKey = myKey.OpenSubKey("MT");
            myKey = myKey.OpenSubKey("KIWI", true);
            myKey.SetValue("Path", path);
        }

        private void TextBox_StylusButtonDown(object sender, StylusButtonEventArgs e)
        {

        }

        private void TabItem_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Maps a speed index to a baud rate: 0 gives 9600, 6 gives 115200, and anything outside
        /// 0–6 gives 0.
        /// </summary>
        private int GetSpeedRate(int index)
        {
            int[] arr = new[] { 9600, 14400, 19200, 28800, 38400, 57600, 115200 };
            if (index >= 0 && index < arr.Length)
                return arr[index];
            else
                return 0;
        }

        /// <summary>
        /// True when the transport's Modbus address equals 0xF8.
        /// </summary>
        private bool IsConnectionOverBT()
        {
            if (Global.modbusClient.GetMemMap().modbusTransport.AddrMb == 0xF8)
                return true;
            return false;
        }
        private bool IsConnectionOverEth()
        {
            if (Global.modbusClient.GetMemMap().modbusTransport.IsTransportType_Eth())
                return true;
            return false;
        }

        /// <summary>
        /// Needs access first. Index 0 applies the first RS-485 set, 1 the second, and any other
        /// index the Ethernet settings; the matching change flag is then cleared. When the applied
        /// interface is the one in use, the new RS-485 parameters are copied into DeviceData (only
        /// for 0 and 1). The device is then reconnected after a 2-second wait on the calling
        /// thread. Returns false only when access is refused.
        /// </summary>
        private bool applyConnectionSettings(int reinitIfcIdx)
        {
            if (!checkedPass()) { return false; }
            // Переприменяем параметры работы интерфейса связи
            int curIfcIdx = ((MMIrisDin)Global.modbusClient.GetMemMap()).GetCurrentInterfaceIdx();
            if (reinitIfcIdx == 0)
            {
                ((MMIrisDin)Global.modbusClient.GetMemMap()).ApplyConnectionSettings();
                irisModelView.M6.IsRs485_1_SettingsChanged = false;
            }
            else if(reinitIfcIdx == 1)
            {
                ((MMIrisDin)Global.modbusClient.GetMemMap()).ApplyConnectionSettings2();
                irisModelView.M6.IsRs485_2_SettingsChanged = false;
            }
            else
            {
                ((MMIrisDin)Global.modbusClient.GetMemMap()).ApplyEthernetSettings();
                irisModelView.M6.IsEthSettingsChanged = false;
            }

            // Если переприменяем параметры для интерфейса, через
            // который производится текущее соединение, то необходимо
            // переконфигурировать и тут параметры соединения
            if (reinitIfcIdx == curIfcIdx)
            {
                if (curIfcIdx == 0)
                {
                    // SpeedMb holds an index that GetSpeedRate turns into a baud rate. Parity,
                    // stop bits and address are copied as integers.
                    irisModelView.DeviceData.Baudrate = GetSpeedRate(Convert.ToInt32(irisModelView.M6.SpeedMb.ActualValue));
                    irisModelView.DeviceData.Parity = Convert.ToInt32(irisModelView.M6.Parity.ActualValue);
                    irisModelView.DeviceData.StopBit = Convert.ToInt32(irisModelView.M6.StopBits.ActualValue);
                    irisModelView.DeviceData.AddrMb = Convert.ToInt32(irisModelView.M6.AddresMb.ActualValue);
                }
                else if (curIfcIdx == 1)
                {
                    irisModelView.DeviceData.Baudrate = GetSpeedRate(Convert.ToInt32(irisModelView.M6.BpSpeedMb.ActualValue));
                    irisModelView.DeviceData.Parity = Convert.ToInt32(irisModelView.M6.BpParity.ActualValue);
                    irisModelView.DeviceData.StopBit = Convert.ToInt32(irisModelView.M6.BpStopBits.ActualValue);
                    irisModelView.DeviceData.AddrMb = Convert.ToInt32(irisModelView.M6.BpAddresMb.ActualValue);
                }
                Thread.Sleep(2000);// Даем время пройти переконфигурированию устройства
                irisModelView.ReconectDevice();
            }
            return true;
        }

        /// <summary>
        /// Polling is paused around the apply only when the link is neither the 0xF8 address nor
        /// Ethernet. On those links the update thread keeps running.
        /// </summary>
        private void applyRs485_1_Click(object sender, RoutedEventArgs e)
        {
            if (!IsConnectionOverBT() && !IsConnectionOverEth())
            {
                irisModelView.CloseThreadUpdate();
            }
            applyConnectionSettings(0);
            if (!IsConnectionOverBT() && !IsConnectionOverEth())
            {
                irisModelView.StartUpdateThread();
            }
        }

        private void applyRs485_2_Click(object sender, RoutedEventArgs e)
        {
            if (!IsConnectionOverBT() && !IsConnectionOverEth())
            {
                irisModelView.CloseThreadUpdate();
            }
            applyConnectionSettings(1);
            if (!IsConnectionOverBT() && !IsConnectionOverEth())
            {
                irisModelView.StartUpdateThread();
            }
        }

        private void applyEth_Click(object sender, RoutedEventArgs e)
        {
            if (!IsConnectionOverBT() && !IsConnectionOverEth())
            {
                irisModelView.CloseThreadUpdate();
            }
            applyConnectionSettings(3);
            if (!IsConnectionOverBT() && !IsConnectionOverEth())
            {
                irisModelView.StartUpdateThread();
            }
        }



        /// <summary>
        /// The confirmation comes before the access check, so declining never prompts for a
        /// password.
        /// </summary>
        private void Btn_ResetMaxim_Click(object sender, RoutedEventArgs e)
        {

            if (!IRIS.Controls.MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний максиметров?", "Информация"))
                return;
            if (!checkedPass())
                return;
            Global.modbusClient?.GetMemMap()?.ResetMaxim();
        }

        /// <summary>
        /// Re-reads calibration settings. Like the two factory and flash handlers below, it has no
        /// access check.
        /// </summary>
        private void Btn_ReadCakibrSetting(object sender, RoutedEventArgs e)
        {
            irisModelView.M7.UpdateSettings();
        }

        private void Btn_ResetToFactory(object sender, RoutedEventArgs e)
        {
            Global.modbusClient.GetMemMap()?.RecoveryFactoryTableCalibr();
        }

        private void Btn_SaveToFlash(object sender, RoutedEventArgs e)
        {
            Global.modbusClient.GetMemMap()?.SaveTableCalibr();
        }


        /// <summary>
        /// Writes only while Global.IsInitDevice is true; otherwise the choice changes without a
        /// device call. AdcVal_Checked does the same with true.
        /// </summary>
        private void SecVal_Checked(object sender, RoutedEventArgs e)
        {
            if (Global.IsInitDevice)
            {
                Global.modbusClient.GetMemMap()?.SetTypeValueFCiC(false);
            }
        }

        private void AdcVal_Checked(object sender, RoutedEventArgs e)
        {
            if (Global.IsInitDevice)
            {
                Global.modbusClient.GetMemMap()?.SetTypeValueFCiC(true);
            }
        }

        private void SecVal_Click(object sender, RoutedEventArgs e)
        {

        }

        private void UpdateSettings_Click(object sender, RoutedEventArgs e)
        {
            irisModelView.M7.UpdateSettings();
        }

        private void CBI3_Selected(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Reads HKCU\MT\KIWI\Path. Any failure, including a missing key, and a missing value both
        /// return null; Button_Click_4 then starts at c:\.
        /// </summary>
        private string GetPathReg()
        {
            try
            {
                RegistryKey myKey = Registry.CurrentUser;
                myKey = myKey.OpenSubKey("MT").OpenSubKey("KIWI");
                object val = myKey.GetValue("Path");
                if (val == null)
                    return null;
                return val.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps the selection consistent with SelectedValue. If the selected item's text doesn't
        /// end with that value, the first item whose text does is selected. A ComboBoxItem's text
        /// is its type name followed by its content, so SelectedValue "19200" matches an item whose
        /// content is 19200.
        /// </summary>
        private void ComboBox_SelectionChanged_5(object sender, SelectionChangedEventArgs e)
        {
            var combobox = (ComboBox)sender;
            var selectedIndex = combobox.SelectedIndex;
            var oldIndex = (string)combobox.SelectedValue;
            if (selectedIndex < 0 || oldIndex == null)
                return;

            if (!combobox.Items[selectedIndex].ToString().EndsWith(oldIndex))
            {
                for (int i = 0; i < combobox.Items.Count; i++)
                {
                    if (combobox.Items[i].ToString().EndsWith(oldIndex))
                    {
                        combobox.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the left button during the preview phase, before the button's own click, and
        /// after an access check.
        /// </summary>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!checkedPass()) return;
                Global.modbusClient.GetMemMap().SetDo(0, false);
            }
        }

        /// <summary>
        /// Assigns the single-bit mask only while that bit is clear. NumBitPo 3 gives 8; MaskValue
        /// 5 has that bit clear, so 8 is assigned.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chb = (CheckBox)sender;
            M4_PoSign poSign = (M4_PoSign)chb.DataContext;
            if ((poSign.pPoFlagsDo.MaskValue & (uint)(1 << poSign.NumBitPo)) == 0)
            {
                poSign.pPoFlagsDo.MaskValue = (uint)(1 << poSign.NumBitPo);
            }
        }

        /// <summary>
        /// Mirror of CheckBox_Checked: the same single-bit value is assigned only while the bit is
        /// set. A null DataContext is tolerated.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox chb = (CheckBox)sender;
            M4_PoSign poSign = (M4_PoSign)chb.DataContext;
            if (poSign != null && (poSign.pPoFlagsDo.MaskValue & (uint)(1 << poSign.NumBitPo)) > 0)
            {
                poSign.pPoFlagsDo.MaskValue = (uint)(1 << poSign.NumBitPo);
            }
        }

        private void CheckBox_Checked_Rs485(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Unchecked_Rs485(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The update runs in this order: CheckUpdateChanges must approve, a memory map must exist,
        /// access is requested unless the device address is 249, and then the offline or the online
        /// update runs.
        /// </summary>
        private void ButtonUpateHardware(object sender, RoutedEventArgs e)
        {
            if (!irisModelView.MUpdate.CheckUpdateChanges())
                return;
            if (Global.modbusClient.GetMemMap() == null)
                return;
            if (irisModelView.DeviceData.AddrMb != 249)
            {
                if(!checkedPass())
                {
                    return;
                }
            }
            if (BaseModelView.IsOffline)
            {
                irisModelView.MUpdate.UpdateFilesOffline();
                return;
            }
            irisModelView.MUpdate.UpdateFiles();
        }

        private void ButtonReloadTest(object sender, RoutedEventArgs e)
        {
            if (Global.modbusClient.GetMemMap() == null)
                return;
            if (irisModelView.DeviceData.AddrMb != 249)
            {
                if (!checkedPass())
                {
                    return;
                }
            }
            irisModelView.MUpdate.TestReload();
        }

        private void Button_Click_UpdatePO(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Ctrl+click picks the update file for slot 0; the next three handlers do the same for
        /// slots 1 to 3.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                irisModelView.MUpdate.SelectFileForUpdate(0);
            }
        }
        private void TextBlock_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                irisModelView.MUpdate.SelectFileForUpdate(1);
            }
        }
        private void TextBlock_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                irisModelView.MUpdate.SelectFileForUpdate(2);
            }
        }
        private void TextBlock_MouseLeftButtonUp3(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                irisModelView.MUpdate.SelectFileForUpdate(3);
            }
        }

        /// <summary>
        /// Ctrl+click toggles IsNeedUpdate for the file whose index is in the Grid's Tag. numFile
        /// starts at Files.Count, which the range test rejects, so a sender that isn't a Grid
        /// toggles nothing.
        /// </summary>
        private void CheckBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                int numFile = irisModelView.MUpdate.Files.Count;
                if (sender is Grid)
                    int.TryParse((string)(sender as Grid).Tag, out numFile);
                if (0 <= numFile && numFile < irisModelView.MUpdate.Files.Count)
                    irisModelView.MUpdate.Files[numFile].IsNeedUpdate = !irisModelView.MUpdate.Files[numFile].IsNeedUpdate;
            }
        }

        /// <summary>
        /// Reapplies the item at SelectedIndex when SelectedItem refers to a different object. A
        /// cleared selection is left alone.
        /// </summary>
        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combobox = (ComboBox)sender;
            var selectedIndex = combobox.SelectedIndex;
            if (selectedIndex < 0 || combobox.SelectedItem == null) return;
            if (combobox.SelectedItem != combobox.Items[selectedIndex])
            {
                combobox.SelectedItem = combobox.Items[selectedIndex];
            }
        }

        /// <summary>
        /// Progress callbacks used with pb_progress; both always return true.
        /// </summary>
        public bool UpdatePercent(int percent)
        {
            pb_progress.Value = percent;
            return true;
        }

        public bool PbCollapsed()
        {
            pb_progress.Visibility = Visibility.Collapsed;
            return true;
        }

        private void ResetTechUchet_Click(object sender, RoutedEventArgs e)
        {
            if (!IRIS.Controls.MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний технического учета?", "Информация"))
                return;
            if (!checkedPass())
                return;
            Global.modbusClient?.GetMemMap()?.ResetTechRegistration();
        }

        #region AddDelFun
        /// <summary>
        /// Adds back to the oscillogram viewed lists every sign whose checkbox is already checked.
        /// PoDoAdd throws unless the border's model is unchecked and the sign is absent. Both hold
        /// right after CreatePo_SelectionTables has cleared the lists and CreatePoTable has made
        /// fresh, unchecked models.
        /// </summary>
        private void PoOscBorders_AddChecked()
        {
            foreach (Border border in PoOscPrimary_GridAdd.Children)
            {
                PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;
                int poSignIndex = poModel.Index;
                M4_PoSign poSign = irisModelView.M5.PoOscPrimary[poSignIndex];
                if (poSign.IsCheckedCheckbox)
                {
                    PoDoAdd(poModel, poSign, border, irisModelView.M5.PoOscPrimaryViewed);
                }
            }
            foreach (Border border in PoOsc_GridAdd.Children)
            {
                PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;
                int poSignIndex = poModel.Index;
                M4_PoSign poSign = irisModelView.M5.PoOsc[poSignIndex];
                if (poSign.IsCheckedCheckbox)
                {
                    PoDoAdd(poModel, poSign, border, irisModelView.M5.PoOscViewed);
                }

            }
        }

        /// <summary>
        /// Rebuilds every selection table on the UI thread. The viewed lists are cleared first, so
        /// re-adding signs cannot trip PoDoAdd. The two oscillogram tables are built next, then the
        /// checked signs are re-added, and finally each DI view builds its own tables.
        /// </summary>
        private void CreatePo_SelectionTables()
        {
             
            Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                for (int i = 0; i < irisModelView.M4_DO_X.Count(); i++)
                {
                    irisModelView.M4_DO_X[i].PoDoViewed.Clear();
                    irisModelView.M4_DO_X[i].PoDoPrimaryViewed.Clear();
                }
                irisModelView.M5.PoOscViewed.Clear();
                irisModelView.M5.PoOscPrimaryViewed.Clear();

                CreatePoTable(4, PoOsc_GridAdd, irisModelView.M5.poOscCheckedList, irisModelView.M5.PoOsc, PoOsc_BorderAdd_MouseDown);
                CreatePoTable(4, PoOscPrimary_GridAdd, irisModelView.M5.poOscPrimaryCheckedList, irisModelView.M5.PoOscPrimary, PoOscPrimary_BorderAdd_MouseDown);
                PoOscBorders_AddChecked();

                DI0_View.CreatePoTables();
                DI1_View.CreatePoTables();
                DI2_View.CreatePoTables();
                DI3_View.CreatePoTables();
                DI4_View.CreatePoTables();
                DI5_View.CreatePoTables();
                DI6_View.CreatePoTables();
                DI7_View.CreatePoTables();
            }));

        }
        /// <summary>
        /// Fills grid with one styled, clickable border per sign, left to right and top to bottom,
        /// and refills list with one PoDoCheckedModel per sign. Rows are rounded up: 10 signs in 4
        /// columns give 3 rows, the last holding 2. list and the grid's children are cleared first,
        /// so list[idx] is the model created for border idx.
        /// </summary>
        private void CreatePoTable(int columnsCount, Grid grid, List<PoDoCheckedModel> list, SortableObservableCollection<M4_PoSign> poDoList, MouseButtonEventHandler func)
        {
            int idx = 0;
            list.Clear();
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();
            int rowsCount = poDoList.Count / columnsCount;
            if (poDoList.Count % columnsCount != 0)
                rowsCount += 1;
            for (int i = 0; i < columnsCount; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { });

            }
            for (int i = 0; i < rowsCount; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition() { });
            }
            Style borderStyle = Application.Current.FindResource("PoButtonBorderStyle") as Style;
            Style textStyle = Application.Current.FindResource("PoButtonTextBlockStyle") as Style;
            for (int i = 0; i < rowsCount; i++)
            {
                if (poDoList.Count <= idx) break;
                for (int j = 0; j < columnsCount; j++)
                {
                    if (poDoList.Count <= idx) break;
                    Border border = new Border();
                    TextBlock textChild = new TextBlock();
                    textChild.Style = textStyle;
                    border.Style = borderStyle;
                    border.SetValue(Grid.RowProperty, i);
                    border.SetValue(Grid.ColumnProperty, j);
                    border.Child = textChild;
                    border.MouseDown += func;
                    // Display names drop every " =" sequence.
                    string nameTemp = poDoList[idx].Name.Replace(" =", "");
                    list.Add(new PoDoCheckedModel { Name = nameTemp, Index = (int)idx, isChecked = false, po = poDoList[idx] });
                    textChild.Text = nameTemp;
                    border.DataContext = list[idx];
                    textChild.DataContext = list[idx];
                    ToolTip toolTip = new ToolTip();
                    TextBlock toolTipText = new TextBlock();
                    toolTipText.Text = poDoList[idx].Tip;
                    toolTip.Content = toolTipText;
                    border.ToolTip = toolTip;
                    grid.Children.Add(border);
                    idx++;
                }
            }
        }

        private void ShowPoDoDiscreteBorder(object sender, RoutedEventArgs e)
        {
        }

        private void ShowPoDoPrimaryDiscreteBorder(object sender, RoutedEventArgs e)
        {
        }

        private void ShowPoOscBorder(object sender, RoutedEventArgs e)
        {

            PoOsc_BorderAdd.Visibility = PoOsc_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
        private void ShowPoOscPrimaryBorder(object sender, RoutedEventArgs e)
        {
            PoOscPrimary_BorderAdd.Visibility = PoOscPrimary_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }


        /// <summary>
        /// Toggles the clicked sign in M4.PoDoViewed without touching its mask.
        /// </summary>
        private void PoDo_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;
            int poSignIndex = poModel.Index;
            M4_PoSign poSign = irisModelView.M4.PoDo[poSignIndex];
            PoDoAdd(poModel, poSign, border, irisModelView.M4.PoDoViewed);
        }

        private void PoDoPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;
            int poSignIndex = poModel.Index;
            M4_PoSign poSign = irisModelView.M4.PoDoPrimary[poSignIndex];
            PoDoAdd(poModel, poSign, border, irisModelView.M4.PoDoPrimaryViewed);
        }

        /// <summary>
        /// Handles a click on an oscillogram sign border. For an unchecked model, the mask is
        /// written when both the sign's checkbox and its bit are clear; for a checked model, when
        /// both are set. If a write was made and the mask still reads as before, the click ends
        /// there; otherwise the sign is toggled in PoOscViewed. Example: NumBitPo 2 with mask 0
        /// assigns 4, and a mask now reading 4 lets the toggle run.
        /// </summary>
        private void PoOsc_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;
            int poSignIndex = poModel.Index;
            M4_PoSign poSign = irisModelView.M5.PoOsc[poSignIndex];
            uint poUstValue = poSign.pPoFlagsDo.MaskValue;
            bool isValChanged = false;
            if (!poModel.isChecked)
            {
                if (!poSign.IsCheckedCheckbox && ((poSign.pPoFlagsDo.MaskValue & (uint)(1 << poSign.NumBitPo)) == 0))
                {
                    poSign.pPoFlagsDo.MaskValue = (uint)(1 << poSign.NumBitPo);
                    isValChanged = true;
                }
            }
            else
            {
                if (poSign.IsCheckedCheckbox && ((poSign.pPoFlagsDo.MaskValue & (uint)(1 << poSign.NumBitPo)) > 0))
                {
                    poSign.pPoFlagsDo.MaskValue = (uint)(1 << poSign.NumBitPo);
                    isValChanged = true;
                }
            }
            if (isValChanged && poUstValue == poSign.pPoFlagsDo.MaskValue)
                return;

            PoDoAdd(poModel, poSign, border, irisModelView.M5.PoOscViewed);
        }

        /// <summary>
        /// Same rule for the primary list, toggling the sign in PoOscPrimaryViewed.
        /// </summary>
        private void PoOscPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;
            int poSignIndex = poModel.Index;
            M4_PoSign poSign = irisModelView.M5.PoOscPrimary[poSignIndex];
            uint poUstValue = poSign.pPoFlagsDo.MaskValue;
            bool isValChanged = false;
            if (!poModel.isChecked)
            {
                if (!poSign.IsCheckedCheckbox && ((poSign.pPoFlagsDo.MaskValue & (uint)(1 << poSign.NumBitPo)) == 0))
                {
                    poSign.pPoFlagsDo.MaskValue = (uint)(1 << poSign.NumBitPo);
                    isValChanged = true;
                }
            }
            else
            {
                if (poSign.IsCheckedCheckbox && ((poSign.pPoFlagsDo.MaskValue & (uint)(1 << poSign.NumBitPo)) > 0))
                {
                    poSign.pPoFlagsDo.MaskValue = (uint)(1 << poSign.NumBitPo);
                    isValChanged = true;
                }
            }

            if (isValChanged && poUstValue == poSign.pPoFlagsDo.MaskValue)
                return;
            PoDoAdd(poModel, poSign, border, irisModelView.M5.PoOscPrimaryViewed);
        }

        /// <summary>
        /// Starts a move drag that carries the border's PoDoCheckedModel. DoDragDrop returns after
        /// the drop, and UserViewItem_Drop reads the data by that type.
        /// </summary>
        private void UserViewPo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;
            DragDrop.DoDragDrop(border, border.DataContext, DragDropEffects.Move);
        }

        /// <summary>
        /// Toggles poSign's membership in poDoList and flips isChecked. The two must agree on
        /// entry: a checked model whose sign is absent, or an unchecked model whose sign is
        /// present, throws ArgumentException and nothing changes.
        /// </summary>
        private void PoDoAdd(PoDoCheckedModel dataContext, M4_PoSign poSign, Border border, SortableObservableCollection<M4_PoSign> poDoList)
        {
            bool isExist = poDoList.Contains(poSign);
            TextBlock textChild = (TextBlock)border.Child;
            if (isExist != dataContext.isChecked)
                throw new ArgumentException("Добавляемый выход уже в списке добавленных");
            if (isExist)
            {
                poDoList.Remove(poSign);
            }
            else
            {
                poDoList.Add(poSign);
            }
            dataContext.isChecked = !dataContext.isChecked;
        }

        /// <summary>
        /// Removes a sign by raising a synthetic left MouseDown on its border, so the same mask and
        /// list logic as a click runs. The border is found at the sign's index in the full list,
        /// which relies on CreatePoTable adding borders in list order. A sign not in poDoList gives
        /// index −1, and the indexer throws.
        /// </summary>
        private void DelElement(M4_PoSign poSign, SortableObservableCollection<M4_PoSign> poDoList, SortableObservableCollection<M4_PoSign> poDoViewedList, Grid poDoAddGrid)
        {
            int indexAddBorder = poDoList.IndexOf(poSign);
            Border border = (Border)poDoAddGrid.Children[indexAddBorder];
            MouseButtonEventArgs eradd = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
            eradd.RoutedEvent = UIElement.MouseDownEvent;
            border.RaiseEvent(eradd);
        }

        /// <summary>
        /// The name of the enclosing ListView decides which lists and which add grid the sign is
        /// removed from; any other parent does nothing.
        /// </summary>
        private void PoDelButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            ListView ug = VisualTreeHelpers.FindParent<ListView>(btn);
            M4_PoSign poSign = (M4_PoSign)btn.DataContext;
            if (ug != null && ug.Name == "lv_oscSec")
            {
                DelElement(poSign, irisModelView.M5.PoOsc, irisModelView.M5.PoOscViewed, PoOsc_GridAdd);
            }
            if (ug != null && ug.Name == "lv_oscPrim")
            {
                DelElement(poSign, irisModelView.M5.PoOscPrimary, irisModelView.M5.PoOscPrimaryViewed, PoOscPrimary_GridAdd);
            }
        }

        /// <summary>
        /// Drop target for a user-view slot whose index is in Tag. A DataContext that isn't a
        /// PoDoCheckedModel counts as an empty slot. With no dragged model, or when access is
        /// refused, nothing changes. An empty slot takes the dropped model; a slot holding another
        /// model swaps the checked marks. Dropping the same model changes nothing, but the setting
        /// is still rewritten. The setting for the slot then receives the model's Index.
        /// </summary>
        private void UserViewItem_Drop(object sender, DragEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = null;
            TextBlock textModel = (TextBlock)border.Child;
            Style borderContentStyle = Application.Current.FindResource("PoUserView") as Style;
            try
            {
                poModel = (PoDoCheckedModel)border.DataContext;
            }
            catch
            {

            }
            int userViewIndex = System.Convert.ToInt32(border.Tag);
            PoDoCheckedModel dropPoModel = (PoDoCheckedModel)e.Data.GetData(typeof(PoDoCheckedModel));
            if (dropPoModel == null)
                return;


            if (!checkedPass()) return;

            if (poModel == null)
            {
                border.DataContext = dropPoModel;
                dropPoModel.isChecked = true;
                textModel.Text = dropPoModel.Name;
                border.Style = borderContentStyle;
            }
            else if (poModel != dropPoModel)
            {
                dropPoModel.isChecked = true;
                poModel.isChecked = false;
                textModel.Text = dropPoModel.Name;
                border.DataContext = dropPoModel;
                border.Style = borderContentStyle;
            }

            irisModelView.userModelView.userViewUst[userViewIndex].Value = dropPoModel.Index;
            // Переприменяем значения
            irisModelView.userModelView.userViewUst[userViewIndex].SetUstValToModbus();
        }
        #endregion
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            bool isChecked = (bool)radioButton.IsChecked;
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The selection is reapplied as in CBEditor_SelectionChanged, then the oscillogram
        /// duration is refreshed. Online, setting 313 is read as milliseconds, so 1500 gives 1.5;
        /// offline, the model view computes it. Failures are swallowed.
        /// </summary>
        private void ComboBox_SelectionChanged_OscView(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = (sender as ComboBox).SelectedIndex;
            ComboBox combobox = (ComboBox)sender;
            // A cleared selection (-1) skips the reselect.
            if (selectedIndex >= 0 && combobox.SelectedItem != combobox.Items[selectedIndex])
            {
                combobox.SelectedItem = combobox.Items[selectedIndex];
            }

            try
            {
                if (!isOfflineView)
                {
                    if (Global.modbusClient.GetMemMap() != null)
                    {
                        int Time = Global.modbusClient.GetMemMap().GetUst(313);
                        irisModelView.M5.DurationOscill = Time / 1000.0;
                    }
                }
                else
                {
                    irisModelView.M5.DurationOscill = irisModelView.SetDurationOscillOffline();
                }
            }
            catch { }
        }

        /// <summary>
        /// Brightness slider. With no memory map the access level is null, and nothing is stored or
        /// sent. At level 0, authorization is requested: on success the value is stored and sent,
        /// otherwise the slider is set back to the stored value. Higher levels store and send
        /// directly.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = (Slider)sender;
            DateTime startTime = DateTime.Now;
            int ust = (int)slider.Value;
            byte? access = Global.modbusClient.GetMemMap()?.GetAccess();
            if (access.HasValue)
            {
                if (access <= 0)
                {
                    if (NewEvetsAuthorization())
                    {
                        irisModelView.M3.Bright.Value = ust;
                        Global.modbusClient.GetMemMap().SetUst(irisModelView.M3.Bright.Id, ust);
                    }
                    else
                    {
                        slider.Value = (double)irisModelView.M3.Bright.Value;
                    }
                }
                else
                {
                    irisModelView.M3.Bright.Value = ust;
                    Global.modbusClient.GetMemMap().SetUst(irisModelView.M3.Bright.Id, ust);
                }
            }
        }

        public void PbVisible()
        {
            pb_progress.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applies the header checkbox's state to the IsSelected flag of every oscillogram.
        /// </summary>
        private void SelectAllOsc_Click(object sender, RoutedEventArgs e)
        {
            var val = (sender as CheckBox).IsChecked.Value;
            foreach (var t in irisModelView.M5.OscillsInfo)
            {
                t.IsSelected = val;
            }
        }

        /// <summary>
        /// Marks a ListView's wheel event handled and raises a copy on its parent, so the outer
        /// container scrolls instead.
        /// </summary>
        private void SendToParent_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (sender is ListView)
            {
                if (!e.Handled)
                {
                    e.Handled = true;
                    MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                    eventArg.Source = sender;
                    (((Control)sender).Parent as UIElement).RaiseEvent(eventArg);
                }
            }
        }

        /// <summary>
        /// IrisDin_2ETH is written when the sender's model view has ShowEthernet2Params set;
        /// IrisDin is written otherwise.
        /// </summary>
        private void Save61850icd_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "ICD (*.icd)|*.icd|All files (*.*)|*.*";
            sfd.FileName = "IrisDin.icd";

            if (sfd.ShowDialog() == true)
            {
                string saveFilePath = sfd.FileName;
                if (((sender as Button).DataContext as IRIS.ModelView.IrisDin.IrisDinModelView).M6.ShowEthernet2Params)
                    File.WriteAllBytes(saveFilePath, IRISResourcesLibrary.Resources.Resource1.IrisDin_2ETH);
                else
                    File.WriteAllBytes(saveFilePath, IRISResourcesLibrary.Resources.Resource1.IrisDin);
            }
        }

        /// <summary>
        /// After access is granted, copies DHCP_ip, DHCP_mask and DHCP_gw into the P104 address,
        /// mask and gateway values and clears DHCP_enabled.
        /// </summary>
        private void SaveIpParams_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) { return; }
            irisModelView.M6.P104_ip.IntActualValue = irisModelView.M6.DHCP_ip;
            irisModelView.M6.P104_ipMask.IntActualValue = irisModelView.M6.DHCP_mask;
            irisModelView.M6.P104_ipGateway.IntActualValue = irisModelView.M6.DHCP_gw;
            irisModelView.M6.DHCP_enabled.BoolActualValue = false;
        }
        /// <summary>
        /// Toggles the phase selection and sets the button to the phase's colour or back to grey
        /// (206, 206, 206). The next two handlers do the same for the other phases.
        /// </summary>
        private void PQ_Ua_Click(object sender, RoutedEventArgs e)
        {
            irisModelView.PqModelView.IsSelectedUa = !irisModelView.PqModelView.IsSelectedUa;
            if(irisModelView.PqModelView.IsSelectedUa)
            {
                ButtonPqUa.Background = new SolidColorBrush(Color.FromRgb(200, 150, 0));
            }
            else
            {
                ButtonPqUa.Background = new SolidColorBrush(Color.FromRgb(206, 206, 206));
            }
        }

        private void PQ_Ub_Click(object sender, RoutedEventArgs e)
        {
            irisModelView.PqModelView.IsSelectedUb = !irisModelView.PqModelView.IsSelectedUb;
            if (irisModelView.PqModelView.IsSelectedUb)
            {
                ButtonPqUb.Background = new SolidColorBrush(Color.FromRgb(107, 223, 30));
            }
            else
            {
                ButtonPqUb.Background = new SolidColorBrush(Color.FromRgb(206, 206, 206));
            }
        }

        private void PQ_Uc_Click(object sender, RoutedEventArgs e)
        {
            irisModelView.PqModelView.IsSelectedUc = !irisModelView.PqModelView.IsSelectedUc;
            if (irisModelView.PqModelView.IsSelectedUc)
            {
                ButtonPqUc.Background = new SolidColorBrush(Color.FromRgb(212, 18, 18));
            }
            else
            {
                ButtonPqUc.Background = new SolidColorBrush(Color.FromRgb(206, 206, 206));
            }
        }

        /// <summary>
        /// CountersTab index 0 saves the counter logs and any other index saves the PQ data;
        /// Button_Click_LoadPcLog chooses the same way when loading.
        /// </summary>
        private void Button_Click_SavePcLog(object sender, RoutedEventArgs e)
        {
            if(CountersTab.SelectedIndex == 0)
            {
                irisModelView.PcLogModelView.Save();
            }
            else
            {
                irisModelView.PqModelView.Save();
            }
        }

        /// <summary>
        /// Applies the configuration in this order: strict rebind, access check, configuration from
        /// UI, write. StartFileOp returns only after its modal popup closes, which
        /// completeWork_fileOp does, so the UI refresh and the reopening of the project follow the
        /// finished write. If a file operation is already running, StartFileOp does nothing and the
        /// refresh runs at once.
        /// </summary>
        private void ApplyConfigButton_Click(object sender, RoutedEventArgs e)
        {
            if (!UpdateFlexLogicOutputBindings(false))
                return;

            if (!checkedPass())
                return;

            irisModelView.UpdateConfigFromUi();
            StartFileOp(IrisDinView.FileOpCmd.WRITE_CONFIG);
            irisModelView.UpdateUiFromConfig();
            ProjectEditor.Editor.OpenProject(irisModelView.FlProject);
        }
        private void Button_Click_LoadPcLog(object sender, RoutedEventArgs e)
        {
            if (CountersTab.SelectedIndex == 0)
            {
                irisModelView.PcLogModelView.Load();
            }
            else
            {
                irisModelView.PqModelView.Load();
            }
        }




        /// <summary>
        /// Carries the command to the worker and the error back; a null ErrMessage means success.
        /// </summary>
        private class FileOpParams
        {
            public FileOpCmd cmd;
            public String ErrMessage;
        }

        public enum FileOpCmd
        {
            WRITE_CONFIG,
            READ_CONFIG
        }

        /// <summary>
        /// Value type, so each handler receives a copy; results reach completeWork only by
        /// reassigning arg.Result.
        /// </summary>
        private struct WorkParam
        {
            public uint countDownOscill;
            public uint offset;
            public int count;
            public string pathFolder;
            public string nameOscill;
            public M5_Oscill currentOsc;
        }

        /// <summary>
        /// Starts the worker before showing the popup. Progress and completion events are posted to
        /// the UI thread, so they cannot run before ShowDialog starts pumping messages, and
        /// popupWindow is already set by then. While a file operation runs, the call is ignored.
        /// </summary>
        public void StartFileOp(FileOpCmd op)
        {
            if (workerFileOp == null || !workerFileOp.IsBusy)
            {
                workerFileOp = new BackgroundWorker();
                workerFileOp.WorkerReportsProgress = true;
                workerFileOp.WorkerSupportsCancellation = true;
                workerFileOp.DoWork += new DoWorkEventHandler(DoWork_fileOp);
                workerFileOp.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged_fileOp);
                workerFileOp.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork_fileOp);
                FileOpParams p = new FileOpParams();
                p.cmd = op;
                workerFileOp.RunWorkerAsync(p);
                popupWindow = new PopupWindow("");
                popupWindow.Title = (op == FileOpCmd.READ_CONFIG) ? "Чтение ФК" : "Запись ФК";
                popupWindow.Owner = Application.Current.MainWindow;
                popupWindow.ProgressBar.Value = 0;
                popupWindow.ProgressBar.Maximum = 100;
                popupWindow.DescriptionLabel.Content = "Дождитесь завершения операции";
                popupWindow.Closed += new EventHandler(HandlePopupClosed);
                popupWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Closing the popup, either by the user or by completeWork_fileOp, requests cancellation;
        /// the read and write loops check it before each block.
        /// </summary>
        public void HandlePopupClosed(object sender, EventArgs e)
        {
            if (workerFileOp != null) workerFileOp.CancelAsync();
        }

        /// <summary>
        /// Writes fileData to a device file in 235-byte blocks, trying each block up to 10 times. A
        /// failed open, a block that fails all 10 tries, or cancellation returns false. A 600-byte
        /// file goes out as 235, 235 and 130. Progress covers 0 to 89, leaving the top of the bar
        /// for the reload phase in DoWork_fileOp. An opened file is closed on every path.
        /// </summary>
        bool func65WriteFile(string fileName, byte[] fileData, BackgroundWorker w = null)
        {
            bool result = true;
            byte[] openFileResult = Global.modbusClient.GetMemMap().OpenFile(0, fileName, false, 10000);
            if (openFileResult == null)
                result = false;
            else
            {
                byte[] block = new byte[235];

                for (int offset = 0; offset < fileData.Length;)
                {
                    if (w?.CancellationPending == true)
                    {
                        result = false;
                        break;
                    }
                    
                    // With 470 of 1000 bytes written, 90 × 470 / 1000 reports 42.
                    w?.ReportProgress(90 * offset / fileData.Length);
                    int blockSize = Math.Min(235, fileData.Length - offset);
                    Array.Copy(fileData, offset, block, 0, blockSize);
                    int attempts = 10;
                    for (int i = 1; i <= attempts; i++ )
                    {
                        var res = Global.modbusClient.GetMemMap().SetBlockFile(openFileResult[0], offset, block, blockSize, false);
                        if (res != null)
                            break;
                        else if (i == attempts)
                            result = false;
                    }
                    if (!result)
                        break;
                    offset += blockSize;
                }

                Global.modbusClient.GetMemMap().CloseFile(openFileResult[0], false);
            }

            return result;
        }

        /// <summary>
        /// Reads a whole device file in blocks of up to 241 bytes, copying each reply from index 5.
        /// Returns false for a missing or empty file, a short reply, or cancellation. fileData is
        /// then null for a missing file and a partly filled buffer otherwise, so callers must check
        /// the result.
        /// </summary>
        bool func65ReadFile(string fileName, out byte[] fileData, BackgroundWorker w = null)
        {
            bool result = true;
            fileData = null;
            var fInf = Global.modbusClient.GetMemMap().OpenFileInf(2, fileName);

            if (fInf == null || fInf.sizeFile == 0)
                result = false;
            else
            {
                int fileSize = (int)fInf.sizeFile;
                byte[] buffer = new byte[fileSize];
                int offset = 0;
                while (offset < fileSize)
                {
                    if (w?.CancellationPending == true)
                    {
                        result = false;
                        break;
                    }
                    w?.ReportProgress(100 * offset / fileSize);
                    // A 600-byte file is read as 241, 241 and 118 when each reply returns the full
                    // block.
                    byte blockSize = (byte)Math.Min(fileSize - offset, 241);
                    byte[] block = Global.modbusClient.GetMemMap().GetBlockFile(fInf.id, offset, blockSize);
                    if (block == null || block.Length <= 5)
                    {
                        result = false;
                        break;
                    }
                    Array.Copy(block, 5, buffer, offset, block.Length - 5);
                    offset += block.Length - 5;
                }
                fileData = buffer;
                Global.modbusClient.GetMemMap().CloseFile(fInf.id, false);
            }
            return result;
        }

        /// <summary>
        /// Worker body for both commands. It sets the busy and pause flags and passes the
        /// FileOpParams back as the result, so completion can read ErrMessage. WRITE_CONFIG writes
        /// the serialised configuration, applies the Ethernet settings, requests a reload, waits
        /// five seconds, resets the transport and reconnects. READ_CONFIG parses the file into a
        /// temporary Config(33).
        /// </summary>
        private void DoWork_fileOp(object sender, DoWorkEventArgs arg)
        {
            isLockmutexOscil = true;
            irisModelView.IsPause = true;
            irisModelView.IsPauseThreadUpdate = true;
            if (!(arg.Argument is FileOpParams)) { return; }

            arg.Result = arg.Argument;

            // Offline, nothing is transferred and ErrMessage stays null. Completion therefore
            // treats a read as successful and refreshes the UI from the configuration that
            // SaveDataDev created.
            if (BaseModelView.IsOffline)
                return;

            if (((FileOpParams)arg.Argument).cmd == FileOpCmd.WRITE_CONFIG)
            {
                if (!func65WriteFile(IrisDinConfigFilePath, irisModelView.Configuration.ToByteArray(), workerFileOp))
                {
                    ((FileOpParams)arg.Argument).ErrMessage = "Не удалось записать файл конфигурации!";
                    return;
                }

                // Runs on this worker thread; checkedPass may show its prompt through the
                // dispatcher.
                applyConnectionSettings(3);

                // RELOAD DEVICE
                Global.modbusClient.GetMemMap().ReloadRequest();
                {
                    int totalCount = 5;
                    // Reports 95 to 99, one step per second, while the device reloads.
                    for (int count = 0; count < totalCount; count++)
                    {
                        workerFileOp.ReportProgress(100 - totalCount + count);
                        Thread.Sleep(1000);
                    }
                }
                Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();
                // Once reconnected, a cached non-zero password is sent again with SetAccess.
                if (irisModelView.ReconectDevice() == true && AuthorizationWindow.CachedPassword != 0)
                {
                    Global.modbusClient.GetMemMap().SetAccess(AuthorizationWindow.CachedPassword);
                }
                return;
            }

            if (((FileOpParams)arg.Argument).cmd == FileOpCmd.READ_CONFIG)
            {
                byte[] fileData;
                if (!func65ReadFile(IrisDinConfigFilePath, out fileData, workerFileOp))
                {
                    ((FileOpParams)arg.Argument).ErrMessage = "Не удалось прочитать файл конфигурации!";
                    return;
                }
                DeviceConfiguration.Config tempCfg = new DeviceConfiguration.Config(33);
                // Only a parse returning OK replaces the configuration; any other result keeps the
                // current one and sets ErrMessage.
                if (tempCfg.ParseConfig(fileData) == CfgResultCode.OK)
                {
                    irisModelView.Configuration = tempCfg;
                    return;
                }
                else
                {
                    ((FileOpParams)arg.Argument).ErrMessage = "Ошибка разбора файла";
                    return;
                }
            }

            ((FileOpParams)arg.Argument).ErrMessage = "Неизвестная команда!";
        }

        /// <summary>
        /// Runs on the UI thread; moves the popup's bar and also the log models' percentages.
        /// </summary>
        private void worker_ProgressChanged_fileOp(object sender, ProgressChangedEventArgs e)
        {
            irisModelView.PcLogModelView.PercentDownload = e.ProgressPercentage;
            irisModelView.PqModelView.PercentDownload = e.ProgressPercentage;
            popupWindow.ProgressBar.Value = e.ProgressPercentage;
            if (e.UserState is String)
                popupWindow.DescriptionLabel.Content = e.UserState as String;
        }

        /// <summary>
        /// Closes the popup and clears the busy and pause flags. It then shows ErrMessage if set;
        /// after a successful read, it refreshes the UI, reopens the project and rebinds the
        /// outputs. Exceptions are shown in a dialog. The steps after the try run on every
        /// completion, with or without an error: the online module-count warning, clearing the
        /// configuration and interface change flags, and restarting polling.
        /// </summary>
        private void completeWork_fileOp(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (popupWindow.IsEnabled)
                    popupWindow.Close();

                isLockmutexOscil = false;
                irisModelView.IsPause = false;
                irisModelView.IsPauseThreadUpdate = false;
                if (e.Result is FileOpParams)
                {
                    if ((e.Result as FileOpParams).ErrMessage != null)
                    {
                        MessageBox.Show((e.Result as FileOpParams).ErrMessage, "Ошибка");
                    }
                    else if ((e.Result as FileOpParams).cmd == FileOpCmd.READ_CONFIG)
                    {
                        irisModelView.UpdateUiFromConfig();
                        ProjectEditor.Editor.OpenProject(irisModelView.FlProject);
                        UpdateFlexLogicOutputBindings();
                    }
                }
            }
            catch (Exception exp)
            {
                IRIS.Controls.MessageWindow.ShowDialogMessage(exp.Message, "Ошибка!");
            }

            // amount adds 2 to the DiDoModules2 count and is shown as the DIDO figure. With 2
            // AisModules and 5 modules, 7 > 6 triggers the warning. With 1 and 6, 8 is not > 8, so
            // no warning. With no AisModules neither condition holds.
            int amount = 2 + irisModelView.DiDoModules2.Count;
            int amount2 = irisModelView.AisModules.Count;
            if (!isOfflineView)
            {
                if (amount2 >= 2 && amount > 6 ||
                    amount2 >= 1 && amount > 8)
                {
                    new IRIS.Controls.MessageWindow(
                        "Необходимо уменьшить количество модулей!"
                        + "\n" + amount2.ToString() + " AIAO"
                        + " + " + amount.ToString() + " DIDO"
                        + "\nМаксимально допустимые конфигурации модулей:"
                        + "\n0 AIAO + 10 DIDO"
                        + "\n1 AIAO + 8 DIDO"
                        + "\n2 AIAO + 6 DIDO",
                        "Предупреждение", false, false)
                    {
                        Width = 600,
                        Height = 400,
                        Owner = Application.Current.MainWindow
                    }.ShowDialog();
                }
            }

            irisModelView.IsConfigChanged = false;
            irisModelView.M6.IsRs485_1_SettingsChanged = irisModelView.M6.IsRs485_2_SettingsChanged = irisModelView.M6.IsEthSettingsChanged = false;
            irisModelView.IsPauseThreadUpdate = false;
            StartUpdateThread();
        }

        /// <summary>
        /// With the drop-down closed, the ComboBox doesn't get the wheel event; a copy is raised on
        /// its parent Panel instead, so the wheel scrolls the page.
        /// </summary>
        private void ComboBox_PreviewMouseWheel_Dummy(object sender, MouseWheelEventArgs e)
        {
            if (sender is ComboBox && (sender as ComboBox).IsDropDownOpen == false)
            {
                e.Handled = true;
                if (((ComboBox)sender).Parent != null && ((ComboBox)sender).Parent is Panel)
                {
                    Panel panent = ((ComboBox)sender).Parent as Panel;

                    MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                    panent.RaiseEvent(eventArg);
                }

            }
        }

        private void ComboBox_MouseWheel_Dummy(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// A null model returns false, so nothing is written; an empty name is shown as "DO".
        /// </summary>
        private bool ConfirmDoStateChange(SimpleDiscreteModelView m)
        {
            if (m == null)
                return false;
            string name = string.IsNullOrEmpty(m.Name) ? "DO" : m.Name;
            return IRIS.Controls.MessageWindow.ShowDialogMessageYesNo("Вы уверены, что хотите изменить состояние " + name + "?",
                "Предупреждение");
        }

        /// <summary>
        /// Access is checked before the confirmation; the output is addressed by IdxGlobal.
        /// </summary>
        private void Btn_Tele2On_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) { return; }

            var model = (sender as Button).DataContext as SimpleDiscreteModelView;
            if (!ConfirmDoStateChange(model))
                return;

            Global.modbusClient.GetMemMap()?.SetDoExt(model.IdxGlobal, true);

        }

        private void Btn_Tele2Off_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) { return; }

            var model = (sender as Button).DataContext as SimpleDiscreteModelView;
            if (!ConfirmDoStateChange(model))
                return;

            Global.modbusClient.GetMemMap()?.SetDoExt(model.IdxGlobal, false);
        }

        /// <summary>
        /// Shares the main tab try-lock, so a sub-tab change raised during main tab handling is
        /// skipped. Moving to a different sub-tab named FlMemoryMap rebuilds the bindings. Marking
        /// the event handled keeps it from bubbling to the main tab handler.
        /// </summary>
        private void FlTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!menuTabSelectionChangedMutex.WaitOne(0)) { return; }

            int selectedIndex = (sender as TabControl).SelectedIndex;

            if (selectedIndex != prevFlTabSelectedIndex)
            {
                if (((sender as TabControl).SelectedItem as TabItem).Name == "FlMemoryMap")
                {
                    UpdateFlexLogicOutputBindings();
                }
                prevFlTabSelectedIndex = selectedIndex;
            }

            menuTabSelectionChangedMutex.Set();
            e.Handled = true;
        }

        /// <summary>
        /// Enter pushes the text into its bound source at once; Escape reloads the text from the
        /// source and discards the edit.
        /// </summary>
        private void TB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox textBox = (TextBox)sender;
                DependencyProperty prop = TextBox.TextProperty;
                BindingExpression binding = BindingOperations.GetBindingExpression(textBox, prop);
                if (binding != null) { binding.UpdateSource(); }
            }
            else if (e.Key == Key.Escape)
            {
                TextBox textBox = (TextBox)sender;
                DependencyProperty prop = TextBox.TextProperty;
                BindingExpression binding = BindingOperations.GetBindingExpression(textBox, prop);
                if (binding != null) { binding.UpdateTarget(); }
            }
        }
    }
}
