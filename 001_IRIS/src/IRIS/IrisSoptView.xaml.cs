/*
 * Code-behind for a WPF page that shows and edits the settings of one connected device, or of an
 * offline configuration, through an IrisSoptModelView set as its DataContext. The constructor
 * wires model-view callbacks for a lost connection, for authorization and for notifications. Page
 * visibility starts and stops the model view's update thread. SaveDataDev loads each device or
 * offline configuration: it reads device identity, reinitializes the sub-models, queues settings
 * loading and table building on the dispatcher, and maps the device access level onto the
 * write-permission flags, which checkedPass and NewEvetsAuthorization also maintain. Oscillogram
 * and log files are read block by block on BackgroundWorker threads, and isLockmutexOscil and the
 * model view's pause flags stay set until the completion handlers clear them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using IRIS.ModelView;
using IRIS.ModelView.IrisSopt;
using IRIS.Utilites;
using IRIS.View;
using TortaNex;
using Microsoft.Win32;
using static Modbus.MemoryMap.MemoryMapDevice;
using Modbus.MemoryMap;


namespace IRIS
{
    public partial class IrisSoptView : Page
    {
        /// <summary>
        /// Worker for the current oscillogram download. StartDownOscills replaces it with a new
        /// instance on each call, and DoWork reads it to poll CancellationPending and to report
        /// progress.
        /// </summary>
        BackgroundWorker workerDownloadOscills = null;
        /// <summary>
        /// Worker for the log file download. StartDownLoadPclog checks its IsBusy so that only one
        /// log download runs at a time.
        /// </summary>
        BackgroundWorker workerDownloadPclog = null;
        /// <summary>
        /// Set by either download worker while it runs and cleared by its completion handler.
        /// CanExitToMain and the settings and oscillogram handlers refuse to act while it is true.
        /// Button_Click_4 uses it to choose between cancelling and starting.
        /// </summary>
        bool isLockmutexOscil = false;
        /// <summary>
        /// Offline flag kept from the last SaveDataDev call. ComboBox_SelectionChanged_OscView
        /// recomputes the offline oscillogram duration only when it is set.
        /// </summary>
        bool isOfflineView = false;

        /// <summary>
        /// The single model view for this page. The constructor makes it the DataContext, so the
        /// XAML bindings and every handler here share its state.
        /// </summary>
        private IrisSoptModelView irisModelView;

        /// <summary>
        /// Stops the model view's update thread; nothing in this method restarts it.
        /// </summary>
        public void CloseApp()
        {
            irisModelView.CloseThreadUpdate();
        }

        /// <summary>
        /// Phrases read from application resources when the page is created. The tab handler shows
        /// one of them at random each time tab 7 is entered.
        /// </summary>
        private List<string> Frazi =
        [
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
        ];

        public bool IsPcLogOutDate = true;

        /// <summary>
        /// The callbacks and MUpdate.userControl are set and the DataContext is assigned before the
        /// DI views are initialized. After that, visibility changes start the update thread when
        /// the page is shown and close it when the page is hidden, so polling runs only while the
        /// page is visible.
        /// </summary>
        public IrisSoptView()
        {

            InitializeComponent();

            irisModelView = new IrisSoptModelView();
            // The handler is registered with handledEventsToo set to true, so
            // OnVerticalScrollEventHandled still runs after a list's own scrolling has marked the
            // wheel event handled.
            lv_oscPrim.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(this.OnVerticalScrollEventHandled), true);
            lv_oscSec.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(this.OnVerticalScrollEventHandled), true);

            // The model view calls back into the page on a lost connection, when it needs the user
            // to authorize, and to send numeric notifications, which NotifyFromModelEventHandler
            // handles.
            irisModelView.eventsSoptMb = NewEvets;
            irisModelView.pageControl = this;
            irisModelView.EventAuthorization = NewEvetsAuthorization;
            irisModelView.ViewNotifyEvent = NotifyFromModelEventHandler;

            irisModelView.MUpdate.userControl = this;

            DataContext = irisModelView;

            // Each DI view gets the shared model view plus its own M4 sub-model: base M4 for DI0
            // and M4_DO_1 to M4_DO_3 for the others. CreatePo_SelectionTables later rebuilds their
            // tables.
            DI0_View.Init(irisModelView, irisModelView.M4);
            DI1_View.Init(irisModelView, irisModelView.M4_DO_1);
            DI2_View.Init(irisModelView, irisModelView.M4_DO_2);
            DI3_View.Init(irisModelView, irisModelView.M4_DO_3);

            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                    irisModelView.StartUpdateThread();
                else
                    irisModelView.CloseThreadUpdate();
            };
        }

        /// <summary>
        /// Clearing Handled after the list has taken the wheel event lets the event keep bubbling,
        /// so enclosing scroll viewers also receive it.
        /// </summary>
        private void OnVerticalScrollEventHandled(object sender, MouseWheelEventArgs e)
        {
            // Disable the mouse wheel event handling
            e.Handled = false;
        }

        /// <summary>
        /// Callback for a lost connection. It blocks on the UI thread through Dispatcher.Invoke, so
        /// sost is set before it is returned. If the user does not confirm the dialog, SM_Repeat is
        /// returned. If the user confirms, the main window goes back to its main page and SM_Ok is
        /// returned.
        /// </summary>
        private SostMessage NewEvets()
        {
            SostMessage sost = SostMessage.SM_Ok;

            Dispatcher.Invoke(() =>
            {
                if (!Controls.MessageWindow.ShowDialogMessageDisconnect("Потеря связи с устройством", "Предупреждение"))
                    sost = SostMessage.SM_Repeat;
                else
                    (Application.Current.MainWindow as MainWindow).GoToMainPage(true);
            });

            return sost;
        }

        /// <summary>
        /// Public wrapper that lets other classes run the same authorization as the model view
        /// callback.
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
        /// Applies write-permission flags after an authorization. Offline, it grants level 1
        /// without asking. Online, it shows the password dialog on the UI thread, and a result of
        /// "Cancel" returns false with nothing changed. Otherwise the level is read from the
        /// device, with null counted as 0. Level 0 shows a wrong-password message, clears all four
        /// flags and returns false. Level 1 allows settings only, level 2 adds system settings and
        /// calibration, and level 3 adds service mode.
        /// </summary>
        private bool NewEvetsAuthorization()
        {
            bool res = true;

            if (irisModelView.IsOffline)
            {
                irisModelView.IsWriteUst = true;
                irisModelView.IsWriteCalibr = false;
                irisModelView.IsServiceMode = false;
                Global.UD = 1;
                return true;
            }
            Dispatcher.Invoke(() =>
            {
                string pass = Controls.AuthorizationWindow.ShowDialogAuthorization();

                if (pass != "Cancel")
                {
                    // pass is only compared with "Cancel"; the level itself comes from the access
                    // value the device reports after the dialog closes.
                    byte? Access = Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).GetAccess();

                    if (Access == null)
                        Access = 0;

                    if (Access == 0)
                    {
                        Controls.MessageWindow.ShowDialogMessage("Пароль не верен", "Предупреждение");
                        res = false;
                    }
                    Global.UD = (byte)Access;
                    switch (Access)
                    {
                        case 0:
                            irisModelView.IsWriteUst = false;
                            irisModelView.IsWriteSystemUst = false;
                            irisModelView.IsWriteCalibr = false;
                            irisModelView.IsServiceMode = false;
                            break;
                        // Level 1 clears IsWriteSystemUst, as SaveDataDev does.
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
                        // A level above 3 still sets Global.UD and returns true, but leaves the
                        // four flags as they were.
                        default:
                            break;
                    }
                }
                else
                    res = false;
            });

            return res;
        }

        /// <summary>
        /// Gate used before device writes. It prompts for a password only when no access level is
        /// known (no client, no memory map or a null level) or the level is 0 or less. It returns
        /// false only if that prompt fails. A known positive level passes without asking.
        /// </summary>
        bool checkedPass()
        {
            byte? memMap = Global.modbusClient?.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.GetAccess();
            if (memMap == null || memMap <= 0)
                if (!NewEvetsAuthorization())
                    return false;

            return true;
        }

        /// <summary>
        /// Tells the user and returns false while a download worker holds isLockmutexOscil. Callers
        /// use it as a general busy check, not only when leaving the page.
        /// </summary>
        public bool CanExitToMain()
        {
            if (isLockmutexOscil)
                Controls.MessageWindow.ShowDialogMessage("Я не могу в настоящее время выполнить данную операцию, я пишу осциллограммы!", "Предупреждение");
            return (!isLockmutexOscil);
        }

        /// <summary>
        /// Resets every sub-model and switches to tab 1. curr and prev are then forced to 1, so the
        /// next tab change is compared against tab 1 whatever the selection handler recorded during
        /// the switch.
        /// </summary>
        public void ResetDataDev()
        {
            irisModelView.ResetAllModelView();

            TC_main.SelectedIndex = 1;
            curr = 1;
            prev = 1;
        }
      

        /// <summary>
        /// Fills a user-view border: it binds the given signal model, shows the model's name and
        /// applies the PoUserView style. The UI writes go through the application dispatcher.
        /// </summary>
        private void SetUserViewBorderData(Border border, PoDoCheckedModel poModel)
        {
            TextBlock textBlock = (TextBlock)border.Child;

            Style borderContentStyle = Application.Current.FindResource("PoUserView") as Style;
            
            Application.Current?.Dispatcher.Invoke(() =>
            {
                border.DataContext = poModel;
                textBlock.Text = poModel.Name;
                border.Style = borderContentStyle;
            });
        }

        /// <summary>
        /// Overload with an IAsyncResult parameter so that it can serve as an asynchronous
        /// completion callback. It ignores the argument and does the same work as the parameterless
        /// version.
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
        /// Marks as checked the signals named by the stored user-view settings; each setting's
        /// Value is an index into userViewPoList. An out-of-range index ends the whole loop. For
        /// example, with 10 entries in userViewPoList, a stored value of 12 at position 2 leaves
        /// positions 3 and later unmarked.
        /// </summary>
        void createUserViewSettings()
        {
            for (int i = 0; i < irisModelView.userModelView.userViewUst.Count; i++)
            {
                var index = irisModelView.userModelView.userViewUst[i].Value;

                if (index < 0 || index >= irisModelView.userViewPoList.Count)
                    return;

                irisModelView.userViewPoList[index].isChecked = true;
            }
        }

        /// <summary>
        /// Loads a newly connected device, or an offline configuration, into the page. A null
        /// device returns before the update thread is paused. Settings loading and control building
        /// are queued with BeginInvoke. When this method runs on the UI thread, that queued work
        /// runs after it returns, by which time IsPauseThreadUpdate1 has already been cleared
        /// again.
        /// </summary>
        public void SaveDataDev(object deviceData, bool isOfflineMode = false, string configFilePath = null)
        {
            DeviceDataModel dev = (DeviceDataModel)deviceData;
            isOfflineView = isOfflineMode;

            if (dev == null)
                return;

            irisModelView.IsPauseThreadUpdate1 = true;

            // Online, identity comes from the device's memory map: the serial number (unless
            // IsNotBle is set), the production dates of the device and of its firmware, and the
            // firmware and module versions.
            if (!isOfflineMode)
            {
                if (!dev.IsNotBle)
                    dev.SerialNum = Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).GetSerialNum();

                irisModelView.SetDeviceData(dev);

                irisModelView.M1.SetDTProductionDevice(Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).GetDateTimeProductionDevice());
                irisModelView.M1.SetDTProductionPO(Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).GetDateTimeProductionPO());
                irisModelView.M1.VershionPo = Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).GetVersionPO();
                irisModelView.M1.VershionBle = Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).GetVersionBLE();

                string[] stringPo = irisModelView.M1.VershionPo.Split('.');
                int bigVerionPo = 0;
                int.TryParse(stringPo[stringPo.Length - 1], out bigVerionPo);

                string[] stringBle = irisModelView.M1.VershionBle.Split('.');
                int bigVerionBluetooth = 0;
                int.TryParse(stringPo[stringPo.Length - 1], out bigVerionBluetooth);

                Global.IsNewVer105 = true;
            }
            else
            {
                Global.modbusClient.GetMemMap((Modbus.ModbusClientNS.DeviceId)35);

                // Offline there is no device to ask, so fixed version strings are used. The
                // Ethernet 2 parameters are hidden and the backpack RS-485 parameters are shown.
                irisModelView.M1.VershionPo = "1.0.11.506";
                irisModelView.IsNewAosUstVersion = irisModelView.IsNewAosUstVersion;
                irisModelView.M1.VershionBle = "1";

                irisModelView.SetDeviceData(dev);

                Global.IsNewVer105 = true;
                irisModelView.M6.ShowEthernet2Params = false; ;
                irisModelView.M6.ShowBackpackRs485Params = true;
            }

            // Taken after either branch, so in offline mode it holds the fixed version string.
            Global.FwVersion = irisModelView.M1.VershionPo;

            // Runs in both branches after SetDeviceData has been called and the version fields
            // have been set.
            irisModelView.M4.ReinitSettings();
            irisModelView.M4_DO_1.ReinitSettings();
            irisModelView.M4_DO_2.ReinitSettings();
            irisModelView.M4_DO_3.ReinitSettings();

            irisModelView.M5.ReinitSettings();
            irisModelView.M2.ReinitSettings();

            irisModelView.ReinitUserViewList();

            // Queued on the dispatcher. Offline, settings come from configFilePath when one is
            // given and from the defaults otherwise. Online, loadedSettings stays null when passed
            // to InitValueUst. Offline mode also resets the DI, DO, AI and AO names. The RS-485 1
            // and Ethernet changed flags are cleared after the values are loaded, so the tab
            // handler's apply prompt starts from a clean state.
            Dispatcher.BeginInvoke(() =>
            {
                int[] loadedSettings = null;

                if (isOfflineMode)
                {
                    if (configFilePath != null)
                        loadedSettings = irisModelView.LoadSettingsFromFile(configFilePath);
                    else
                        loadedSettings = irisModelView.LoadSettingsDefault();
                }

                irisModelView.InitValueUst(isOfflineMode, loadedSettings);

                if (isOfflineMode)
                    irisModelView.ResetDiDoAiAoNames();

                InitCustomControlsViewFromModel();

                irisModelView.M6.IsRs485_1_SettingsChanged = false;
                irisModelView.M6.IsEthSettingsChanged = false;
            });


            byte? memMap = Global.modbusClient?.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.GetAccess();
            // With no access level reported, offline mode gets level 1 and online mode gets 0.
            if (isOfflineMode && memMap == null)
                memMap = 1;

            if (memMap == null)
                memMap = 0;

            Global.UD = (byte)memMap;

            if (memMap != null)
            {
                // Online with a reported level of 2, IsWriteUst and IsWriteCalibr become true and
                // the other two become false. Level 3 enables all four flags. A value above 3
                // leaves the flags unchanged.
                switch (memMap)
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
                    default:
                        break;
                }
            }
            // Released only at the very end, after the permissions are set.
            irisModelView.IsPauseThreadUpdate1 = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            gridTab1.Animate(OpacityProperty, 1, 0, 1000);
        }

        /// <summary>
        /// Refused while a download runs. The update thread is stopped around SaveSettingsToPK. The
        /// stored registry folder is passed in, which is null when none is stored.
        /// </summary>
        private void SaveSettingsToFile_Click(object sender, RoutedEventArgs e)
        {
            if (!CanExitToMain())
                return;

            irisModelView.CloseThreadUpdate();
            irisModelView.SaveSettingsToPK(GetPathReg());
            irisModelView.StartUpdateThread();
        }

        /// <summary>
        /// Loads settings from a file and applies them. It needs no running download and a known
        /// access level. LoadSettings returns the register values or null, and null ends the method
        /// before the update thread is touched. Online, the values are first written to the device
        /// at USER level and the result is reported. The model views and the touch slider are then
        /// refreshed from the same array. Finally both connection interfaces are re-applied, each
        /// of which may wait and reconnect, before polling restarts.
        /// </summary>
        private void LoadSettingsFromFile_Click(object sender, RoutedEventArgs e)
        {
            if (!CanExitToMain())
                return;

            if (!checkedPass())
            {
                Controls.MessageWindow.ShowDialogMessage("Не удалось загрузить уставки, недостаточно прав доступа", "Предупреждение");
                return;
            }

            int[] ModbusAds = irisModelView.LoadSettings(GetPathReg());
            if (ModbusAds == null)
                return;

            irisModelView.CloseThreadUpdate();

            if (!BaseModelView.IsOffline)
            {
                if (Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).SetSettings(ModbusAds, true, Modbus.MemoryMap.MMBaseDevice.ACCESS_LEVEL.USER))
                    Controls.MessageWindow.ShowDialogMessage("Уставки успешно записаны на устройство", "Предупреждение");
                else
                    Controls.MessageWindow.ShowDialogMessage("Ошибка записи уставок на устройство", "Предупреждение");
            }

            // InitValueUst receives the loaded array in both modes, so in offline mode the page
            // shows the file's values without any device write.
            irisModelView.InitValueUst(BaseModelView.IsOffline, ModbusAds);

            TouchSensitivitySlider.Value = irisModelView.M3.ButtonDeltaRevert;

            if (!BaseModelView.IsOffline)
            {
                bool res = applyConnectionSettings(1);
                res = applyConnectionSettings(2);
            }

            irisModelView.StartUpdateThread();
        }

        /// <summary>
        /// Maps tab numbers 1 to 7 to their root grids, with 7 being the update tab. Any other
        /// number returns a new empty Grid rather than null.
        /// </summary>
        private Grid GetGridTabItem(int idx)
        {
            Grid res = new Grid();
            switch (idx)
            {
                case 1:
                    res = gridTab1;
                    break;
                case 2:
                    res = gridTab2;
                    break;
                case 3:
                    res = gridTab3;
                    break;
                case 4:
                    res = gridTab4;
                    break;
                case 5:
                    res = gridTab5;
                    break;
                case 6:
                    res = gridTab6;
                    break;
                case 7:
                    res = gridTabUpdate;
                    break;
            }

            return res;
        }

        /// <summary>
        /// Returns the width of the content area of tab idx. Before a grid has been laid out its
        /// ActualWidth is 0, and the width is then estimated from column definitions. An unknown
        /// idx gives an empty Grid of width 0, and the fallback then returns 0.
        /// </summary>
        private int GetGridTabItemSize(int idx)
        {
            Grid res = new Grid();
            switch (idx)
            {
                case 1:
                    res = InfoIrisImage;
                    break;
                case 2:
                    res = gridTab2Data;
                    break;
                case 3:
                    res = gridTab3Data;
                    break;
                case 4:
                    res = gridTab4Data;
                    break;
                case 5:
                    res = gridTab5Data;
                    break;
                case 6:
                    res = gridTab6Data;
                    break;
                case 7:
                    res = gridTabUpdateData;
                    break;
            }

            if ((int)res.ActualWidth == 0)
                return GetGridTabItemSize1(idx);
            else return (int)res.ActualWidth;
        }

        /// <summary>
        /// Estimates a content width from column proportions. The widths of all columns but the
        /// last are summed and scaled to TC_main's width minus 70. For example, columns 3, 1 and 1
        /// on a tab control 570 wide give 4 / 5 * 500 = 400. Tabs 2 and 3 return their data grid's
        /// current width directly, and unknown numbers return 0.
        /// </summary>
        private int GetGridTabItemSize1(int idx)
        {
            Grid res = new Grid();
            switch (idx)
            {
                case 1:
                    res = gridTab1;
                    break;
                case 2:
                    return (int)gridTab2Data.ActualWidth;
                case 3:
                    return (int)gridTab3Data.ActualWidth;
                case 4:
                    res = gridTab4;
                    break;
                case 5:
                    res = gridTab5;
                    break;
                case 6:
                    res = gridTab6;
                    break;
                case 7:
                    res = gridTabUpdate;
                    break;
                default:
                    return 0;
            }
            int count = res.ColumnDefinitions.Count();
            int size = 0;
            for (int i = 0; i < count - 1; i++)
            {
                size += (int)res.ColumnDefinitions.ElementAt(i).Width.Value;
            }
            // The cast to int truncates, so a share of 2 / 3 of 1000 gives 666.
            size = (int)(size / (double)(size + (int)res.ColumnDefinitions.ElementAt(count - 1).Width.Value) * (TC_main.ActualWidth - 70));
            return size;
        }


        /// <summary>
        /// Public entry that animates the device image into place: the margin moves from
        /// (0,300,200,200) to (0,100,0,0) over 300 ms while the image fades in, and ShadowVisual is
        /// cleared. If tab 5 or 6 is showing, both log files are fetched again.
        /// </summary>
        public void TabItem_Loaded()
        {

            ThicknessAnimation animation = new ThicknessAnimation(
                                                                   new Thickness(0, 300, 200, 200),
                                                                   new Thickness(0, 100, 0, 0),
                                                                   new Duration(new TimeSpan(0, 0, 0, 0, 300)));

            IrisImage.Animate(MarginProperty, animation);

            IrisImage.Animate(OpacityProperty, 0.1, 1, 500);
            irisModelView.ShadowVisual = null;

            if (TC_main.SelectedIndex == 5 || TC_main.SelectedIndex == 6)
                StartDownLoadPclog(["/s/ml", "/s/el"]);
        }

        /// <summary>
        /// Sets IsNewActiveModel, the same flag the tab selection handler sets after a tab change.
        /// </summary>
        private void TabItem_Loaded(object sender, RoutedEventArgs e)
        {
            irisModelView.IsNewActiveModel = true;
        }

        /// <summary>
        /// Sends SetDo(0, false) after the access check. Nothing is sent when no memory map is
        /// returned.
        /// </summary>
        private void Btn_ResetDV_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
                return;

            Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.SetDo(0, false);
        }
        private void Btn_TestDiods_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
                return;

            Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.SetTestDiods(1);
        }

        /// <summary>
        /// Sends the PC's local time together with its time zone, then reads the time back. Unlike
        /// most device commands on this page, this one makes no access check.
        /// </summary>
        private void Btn_SyncTime_Click(object sender, RoutedEventArgs e)
        {
            DateTime dateTime = DateTime.Now;
            TimeZoneInfo timeZone = TimeZoneInfo.Local;

            Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).SynchTime(dateTime, timeZone);
            Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).ReadTime();
        }

        /// <summary>
        /// Enter moves focus on to the next control in tab order.
        /// </summary>
        private void TB_EnterKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var element = e.OriginalSource as Control;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
        /// <summary>
        /// Starts an oscillogram recording on the device, after the access check and only while no
        /// download is running.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
                return;

            if (!CanExitToMain())
                return;
            Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).PuskOscill();
        }

        /// <summary>
        /// Deletes every oscillogram on the device after the access check, the busy check and a
        /// yes/no confirmation.
        /// </summary>
        private void BT_DeleteOscill_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
                return;

            if (!CanExitToMain())
                return;

            if (Controls.MessageWindow.ShowDialogMessageYesNo("Продолжить удаление всех осциллограмм?", "Информация"))
            {
                Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).DeleteAllOscill();
                irisModelView.countTryUpdate = 12;
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Last handled and current tab indexes, both starting at tab 1. The selection handler uses
        /// them to ignore repeated events and to know which tab was left.
        /// </summary>
        int prev = 1, curr = 1;
        /// <summary>
        /// Runs on each tab change. A bubbled event from a nested selector leaves the sender's
        /// SelectedIndex unchanged, so the first check drops it, as it drops a cleared selection
        /// (-1). The new tab number becomes ActiveModel, and Handled stops the event from reaching
        /// outer handlers.
        /// </summary>
        private void _menuTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            curr = (sender as TabControl).SelectedIndex;

            if (curr == prev || curr < 0)
                return;


            if (curr == 7)
            {
                var rnd = new Random();
                // Random.Next(Count) gives an index from 0 to Count - 1, so any of the 12 phrases
                // can appear.
                m_CoolThemePhrase.Text = Frazi[rnd.Next(Frazi.Count)];
            }

            if (!BaseModelView.IsOffline)
            {
                // Leaving tab 7 online with changed RS-485 1 or Ethernet settings asks whether to
                // apply them now. The changed flags are cleared whatever the answer, so the
                // question is asked once per change.
                if (prev == 7)
                {
                    if (irisModelView.M6.IsRs485_1_SettingsChanged || irisModelView.M6.IsEthSettingsChanged)
                    {
                        if (Controls.MessageWindow.ShowDialogMessageYesNo("Уставки были изменены и будут применены после перезагрузки устройства. Применить сейчас?", "Предупреждение"))
                        {
                            // The update thread is closed while both interfaces are applied,
                            // because each may wait and reconnect.
                            irisModelView.CloseThreadUpdate(); applyConnectionSettings(1);
                            applyConnectionSettings(2);
                            irisModelView.StartUpdateThread();
                        }

                        irisModelView.M6.IsRs485_1_SettingsChanged = false;
                        irisModelView.M6.IsEthSettingsChanged = false;
                    }
                }
            }

            prev = curr;
            irisModelView.ActiveModel = curr;
            irisModelView.IsNewActiveModel = true;
            e.Handled = true;
        }

        /// <summary>
        /// Handler of the download-all toggle. While a download runs, unchecking the toggle cancels
        /// the worker and checking it is undone. Otherwise the user picks a folder, starting from
        /// the stored path or c:\. The folder is saved to the registry and every selected
        /// oscillogram is downloaded into it. Cancelling the dialog unchecks the toggle.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            if (isLockmutexOscil && TBut_DownloadAllOsc.IsChecked == false)
            {
                if (workerDownloadOscills != null)
                    workerDownloadOscills.CancelAsync();

                return;
            }

            if (isLockmutexOscil && TBut_DownloadAllOsc.IsChecked == true)
                TBut_DownloadAllOsc.IsChecked = false;
            if (isLockmutexOscil)
                return;

            System.Windows.Forms.FolderBrowserDialog fd = new System.Windows.Forms.FolderBrowserDialog();

            fd.SelectedPath = GetPathReg() == null ? "c:\\" : GetPathReg();

            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SetPathToReg(fd.SelectedPath);
                StartDownOscills(1, irisModelView.M5.CountOscil, fd.SelectedPath);
            }
            else
                TBut_DownloadAllOsc.IsChecked = false;
        }

        /// <summary>
        /// Packs the arguments into a WorkParam and starts a new worker with progress reporting and
        /// cancellation enabled. DoWork, worker_ProgressChanged and completeWork are attached to
        /// it. A new worker is created on each call, so workerDownloadOscills always refers to the
        /// latest one.
        /// </summary>
        public void StartDownOscills(uint offset, int count, string pathFolder, string nameOscill = "")
        {
            WorkParam wp = new WorkParam();
            wp.offset = offset;
            wp.count = count;
            wp.pathFolder = pathFolder;
            wp.nameOscill = nameOscill;
            wp.countDownOscill = 0;
            workerDownloadOscills = new BackgroundWorker();
            workerDownloadOscills.WorkerReportsProgress = true;
            workerDownloadOscills.WorkerSupportsCancellation = true;
            workerDownloadOscills.DoWork += DoWork;
            workerDownloadOscills.ProgressChanged += worker_ProgressChanged;
            workerDownloadOscills.RunWorkerCompleted += completeWork;

            workerDownloadOscills.RunWorkerAsync(wp);
        }
        /// <summary>
        /// Worker state passed by value. Because this is a struct, each boxing into arg.Result or
        /// ReportProgress copies it, so DoWork must store it again after each change for
        /// completeWork to see the count.
        /// </summary>
        struct WorkParam
        {
            /// <summary>
            /// Number of oscillograms fully saved; completeWork shows it to the user.
            /// </summary>
            public uint countDownOscill;
            public uint offset;
            public int count;
            public string pathFolder;
            public string nameOscill;
            /// <summary>
            /// The oscillogram being read. It is carried through ReportProgress so that the
            /// progress handler can update its PercentDownload.
            /// </summary>
            public Model.M5_Oscill currentOsc;
        }

        /// <summary>
        /// Runs on the worker thread. For each selected oscillogram in M5.OscillsInfo it opens the
        /// device file, reads it block by block, parses it and writes COMTRADE .cfg and .dat files.
        /// When one file fails, a message is shown and the loop moves on to the next. Cancellation
        /// closes the open device file and returns at once, which also skips
        /// UpdateOscIsDownloadedFlag.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            // Set on the worker thread; completeWork clears it together with IsPause.
            isLockmutexOscil = true;
            irisModelView.IsPause = true;

            if (arg.Argument == null)
                return;
            WorkParam wp = (WorkParam)arg.Argument;
            // Stored at the start so that completeWork has a result even when nothing is
            // downloaded.
            arg.Result = wp;

            bool isGZEnabled = false;

            foreach (var osc in irisModelView.M5.OscillsInfo)
            {
                string nameOscill;
                if (!osc.IsSelected)
                    continue;

                osc.IsStartDonwloadOsc = true;

                uint id = osc.IdOsc;

                // File names are the id padded to four digits, so id 7 is requested as
                // /OSC/0007.cff. With isGZEnabled left false, the .cff name and the plain parse
                // are used.
                if (!isGZEnabled)
                    nameOscill = "/OSC/" + string.Format("{0:0000}", id) + ".cff";
                else
                    nameOscill = "/OSC/" + string.Format("{0:0000}", id) + ".gzi";

                FileInfomations info = Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).OpenFileInf(2, nameOscill);
                if (info == null || info.sizeFile == 0)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        Controls.MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + nameOscill, "Предупреждение");
                    }));
                    osc.IsStartDonwloadOsc = false;
                    continue;
                }

                IvaOscill osc_ = new IvaOscill();
                int allSize = (int)info.sizeFile;
                byte[] mnData = new byte[allSize];
                int pos_ = 0;
                int countRepeatErr = 0;
                // Reads until the whole file is buffered. Each request asks for 241 bytes while at
                // least that many remain, then for the remainder, so a 500-byte file is read as
                // 241, 241 and 18. A null or header-only reply is retried after 100 ms. The
                // failure count is per file and never reset, so the eleventh failure ends the loop
                // early and the size check below reports the file.
                while (pos_ < allSize)
                {
                    if (workerDownloadOscills.CancellationPending)
                    {
                        Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).CloseFile(info.id, false);
                        return;
                    }
                    byte size_ = (allSize - pos_) / 241 > 0 ? (byte)241 : (byte)((allSize - pos_) % 241);
                    byte[] data = Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).GetBlockFile(info.id, pos_, size_);
                    if (data == null || data.Length <= 5)
                    {
                        if (countRepeatErr >= 10)
                            break;
                        else
                        { countRepeatErr++; Thread.Sleep(100); continue; }
                    }
                    // Each reply starts with a 5-byte header, a version byte and a 4-byte
                    // position, followed by the file data.
                    byte VersionHead = data[0];
                    uint posOfData = (uint)Modbus.Utility.Convert.GetDWord(data, 1);

                    // Выполнение команды на основном потоке
                    wp.currentOsc = osc;
                    // Progress is the share read before this block: 482 of 1000 bytes reports 48.
                    // The progress handler runs on the UI thread when the worker was started from
                    // it.
                    workerDownloadOscills?.ReportProgress((int)((double)pos_ / allSize * 100), wp);

                    // This copies the payload actually returned, capped at size_.
                    int payloadSize = Math.Min(size_, data.Length - 5);
                    Array.Copy(data, 5, mnData, pos_, payloadSize);
                    pos_ += payloadSize;
                }

                // A short buffer means the retry limit was reached; the file is reported to the
                // user and skipped.
                if (pos_ != allSize)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        Controls.MessageWindow.ShowDialogMessage("Не удалось загрузить данные осциллограммы: " + nameOscill, "Предупреждение");
                    }));
                    continue;
                }

                try
                {
                    if (isGZEnabled)
                    {
                        using (MemoryStream outFile = new MemoryStream())
                        {
                            using (MemoryStream inFile = new MemoryStream(mnData))
                            {
                                using (System.IO.Compression.GZipStream Decompress = new System.IO.Compression.GZipStream(inFile, System.IO.Compression.CompressionMode.Decompress))
                                {
                                    // Decompresses in 4096-byte reads into memory before parsing.
                                    int rasmerBuffer = 4096;
                                    byte[] buffer = new byte[rasmerBuffer];
                                    int bytesread = 0;
                                    do
                                    {
                                        bytesread = Decompress.Read(buffer, 0, rasmerBuffer);
                                        outFile.Write(buffer, 0, bytesread);
                                    } while (bytesread == rasmerBuffer);

                                    osc_.Parse(outFile.ToArray(), TortaNex.DevicesIris.IrisSopt);
                                }
                            }
                        }
                    }
                    else
                        osc_.Parse(mnData, TortaNex.DevicesIris.IrisSopt);
                }
                catch (Exception)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
                    {
                        Controls.MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + nameOscill, "Предупреждение");
                    }));
                    continue;
                }
                // A non-empty nameOscill from StartDownOscills names the output; otherwise each
                // oscillogram's NameOscForPk is used. The file goes into the chosen folder.
                string nameOsc = wp.nameOscill;
                string nameFile = wp.pathFolder + "\\" + (nameOsc.Length > 0 ? nameOsc : osc.NameOscForPk);

                try
                {
                    // The page's current DI and DO names are put into the oscillogram before
                    // conversion, so the COMTRADE files carry them.
                    osc_.DiNames = irisModelView.GetDiNames();
                    osc_.DoNames = irisModelView.GetDoNames();
                    TortaNex.OscillogramToComtradeConverter.CreateComtradeFiles(osc_, nameFile + ".cfg", nameFile + ".dat");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Ошибка создания cfg и dat файлов");
                    Console.WriteLine("CatchedException OScillDownload");
                    continue;
                }

                // Only after a successful save is the device file closed and the oscillogram
                // marked downloaded and unselected, so an oscillogram whose download failed stays
                // selected.
                Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).CloseFile(info.id, false);
                osc.IsDownloaded = true;
                osc.IsSelected = false;
                osc.IsStartDonwloadOsc = false;

                // The counters change on the local copy, so it is stored in arg.Result again.
                wp.offset++;
                wp.countDownOscill++;
                arg.Result = wp;

                Thread.Sleep(100);
            }

            irisModelView.M5.UpdateOscIsDownloadedFlag();
        }

        /// <summary>
        /// Unboxes the WorkParam sent by ReportProgress and sets the percentage on the oscillogram
        /// it names.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ((WorkParam)e.UserState).currentOsc.PercentDownload = e.ProgressPercentage;
        }

        /// <summary>
        /// Changes the device password. Fewer than four characters is rejected at once. The text
        /// must then parse as an int, the access check must pass and SetUst(14, value) must
        /// succeed. These checks run left to right and stop at the first failure. "0123" is sent as
        /// 123, and text such as "12ab" fails the parse.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            int value = 0;
            if (NewPass.Password.Length < 4)
            {
                Controls.MessageWindow.ShowDialogMessage("Не удалось изменить пароль.\nПароль должен содержать 4 цифры", "Предупреждение");
                return;
            }
            if (int.TryParse(NewPass.Password, out value) && checkedPass() && Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).SetUst(14, value))
            {
                irisModelView.IsErrMessage = false;
                Controls.MessageWindow.ShowDialogMessage("Пароль изменен", "Предупреждение");
            }
            else
                Controls.MessageWindow.ShowDialogMessage("Не удалось применить пароль", "Предупреждение");
        }

        private void ComboBox_SelectionChanged_3(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ComboBox_SelectionChanged_4(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count != 0 && e.RemovedItems.Count != 0)
            {
                ComboBoxItem added = (ComboBoxItem)e.AddedItems[0];
                ComboBoxItem remvd = (ComboBoxItem)e.RemovedItems[0];

                byte? memMap = Global.modbusClient?.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.GetAccess();
            }

            irisModelView.M3.U2n.Value = irisModelView.M3.U2n.Value;

        }

        private void ComboBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        /// <summary>
        /// Runs after the oscillogram worker ends. It clears the progress, releases the lock and
        /// the pauses taken by DoWork, unchecks the toggle, reports how many files were saved and
        /// opens the folder stored in the registry through the shell. Any exception is swallowed,
        /// and the steps after it are skipped.
        /// </summary>
        void completeWork(System.Object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                irisModelView.M5.ResetOscillInfoPercentDown();
                irisModelView.IsNotLockTabItem = true;
                isLockmutexOscil = false;
                irisModelView.IsPause = false;
                irisModelView.IsPauseThreadUpdate = false;
                TBut_DownloadAllOsc.IsChecked = false;
                string res = "Запись осциллограмм завершена. \nКоличество записанных осциллограмм: ";
                var items = (WorkParam)e.Result;
                Controls.MessageWindow.ShowDialogMessage(res + items.countDownOscill, "Информация");
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = GetPathReg(),
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
            catch
            { }
        }


        /// <summary>
        /// Selecting the log view fetches both the /s/ml and /s/el files.
        /// </summary>
        private void PcLogSelectedEvent(object sender, RoutedEventArgs e)
        {
            StartDownLoadPclog(["/s/ml", "/s/el"]);
        }

        /// <summary>
        /// Numeric notifications from the model view. 3 fetches /s/ml at once. 2 fetches /s/el, but
        /// only if the counters tab shows index 2 when the dispatcher runs the queued check. Other
        /// values and non-int arguments are ignored.
        /// </summary>
        private void NotifyFromModelEventHandler(object args)
        {
            if (args is int)
            {
                if ((int)args == 3)
                    StartDownLoadPclog(["/s/ml"]);

                if ((int)args == 2)
                {
                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if ((int)args == 2 && CountersTab.SelectedIndex == 2)
                        {
                            StartDownLoadPclog(["/s/el"]);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Starts a log download unless one is already running. Offline there is no device, so test
        /// data is generated for both log views and the plot is shown directly. Online, the
        /// progress bars and loading text are shown and a new worker reads the given files;
        /// completeWork_pclog later hides them and parses the result.
        /// </summary>
        public void StartDownLoadPclog(string[] fileNames)
        {
            if (workerDownloadPclog != null && workerDownloadPclog.IsBusy)
                return;

            if (irisModelView.IsOffline)
            {
                irisModelView.MLogModelView.GenerateTestData();
                irisModelView.ElModelView.GenerateTestData(35);

                MLogPlotView.Visibility = Visibility.Visible;
                MLogLoadingTB.Visibility = Visibility.Hidden;

                return;
            }

            if (workerDownloadPclog == null || !workerDownloadPclog.IsBusy)
            {
                MLogProgressBar.Visibility = Visibility.Visible;
                ElProgressBar.Visibility = Visibility.Visible;

                MLogPlotView.Visibility = Visibility.Hidden;
                MLogLoadingTB.Visibility = Visibility.Visible;

                workerDownloadPclog = new BackgroundWorker();
                workerDownloadPclog.WorkerReportsProgress = true;
                workerDownloadPclog.DoWork += this.DoWork_pclog;
                workerDownloadPclog.ProgressChanged += this.worker_ProgressChanged_pclog;
                workerDownloadPclog.RunWorkerCompleted += this.completeWork_pclog;

                workerDownloadPclog.RunWorkerAsync(fileNames);
            }

        }
        /// <summary>
        /// Runs on the worker thread. It takes the same lock and pauses as the oscillogram worker
        /// and also locks the tabs. Each file gets an equal share of the progress: with two files
        /// the share is 100 / 2 = 50, so the second file halfway through reports 50 + 25 = 75.
        /// Files that do not open or are empty are skipped.
        /// </summary>
        private void DoWork_pclog(object sender, DoWorkEventArgs arg)
        {
            isLockmutexOscil = true;
            irisModelView.IsPause = true;
            irisModelView.IsNotLockTabItem = false;

            irisModelView.IsPauseThreadUpdate = true;

            string[] fileNames = (string[])arg.Argument;

            int segmentProgress = 100 / fileNames.Length;

            for (int i = 0; i < fileNames.Length; i++)
            {
                FileInfomations info = Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).OpenFileInf(2, fileNames[i]);
                if (info == null || info.sizeFile == 0)
                    continue;

                int allSize = (int)info.sizeFile;
                byte[] logFullData = new byte[allSize];
                int pos_ = 0;
                // Blocks are sized as in DoWork, but the first empty or header-only reply ends
                // this file without a retry, and what was read so far is stored.
                while (pos_ < allSize)
                {
                    byte size_ = (allSize - pos_) / 241 > 0 ? (byte)241 : (byte)((allSize - pos_) % 241);
                    byte[] data = Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).GetBlockFile(info.id, pos_, size_);
                    if (data == null || data.Length <= 5)
                        break;
                    byte VersionHead = data[0];
                    uint posOfData = (uint)Modbus.Utility.Convert.GetDWord(data, 1);

                    workerDownloadPclog?.ReportProgress(segmentProgress * i + (int)((double)pos_ / allSize * segmentProgress));
                    Array.Copy(data, 5, logFullData, pos_, data.Length - 5);
                    pos_ += data.Length - 5;
                }

                Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).CloseFile(info.id, false);

                // The file name decides the target: /s/ml goes to MLogModelView and /s/el to
                // ElModelView.
                if (fileNames[i] == "/s/ml")
                    irisModelView.MLogModelView.MLog_rawData = logFullData;
                else if (fileNames[i] == "/s/el")
                    irisModelView.ElModelView.rawData = logFullData;
            }
        }
        /// <summary>
        /// Both views get the same overall percentage, because one worker reads their files in
        /// sequence.
        /// </summary>
        private void worker_ProgressChanged_pclog(object sender, ProgressChangedEventArgs e)
        {
            irisModelView.MLogModelView.PercentDownload = e.ProgressPercentage;
            irisModelView.ElModelView.PercentDownload = e.ProgressPercentage;
        }
        /// <summary>
        /// Runs after the log worker. It swaps the progress bars for the plot and parses the raw
        /// data of both views, passing the DI and DO names and 35 to the ElModelView parser. A
        /// parse exception is swallowed, but the lock and pauses are still released below.
        /// </summary>
        private void completeWork_pclog(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                MLogProgressBar.Visibility = Visibility.Hidden;
                ElProgressBar.Visibility = Visibility.Hidden;

                MLogPlotView.Visibility = Visibility.Visible;
                MLogLoadingTB.Visibility = Visibility.Hidden;

                irisModelView.MLogModelView.ParseRawData();
                irisModelView.ElModelView.ParseRawData(irisModelView.GetDiNames(), irisModelView.GetDoNames(), 35);
            }
            catch { }

            irisModelView.IsNotLockTabItem = true;
            isLockmutexOscil = false;
            irisModelView.IsPause = false;
            irisModelView.IsPauseThreadUpdate = false;
            TBut_DownloadAllOsc.IsChecked = false;

        }



        /// <summary>
        /// Writes the folder as Path under HKCU\MT\KIWI, opening the key as writable; GetPathReg
        /// reads it back.
        /// </summary>
        private void SetPathToReg(string path)
        {
            RegistryKey reg = Registry.CurrentUser.OpenSubKey("MT").OpenSubKey("KIWI", true);
            reg.SetValue("Path", path);
        }
        private void TextBox_StylusButtonDown(object sender, StylusButtonEventArgs e)
        {

        }

        private void TabItem_Loaded_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Maps a list index to a baud rate: 0 gives 9600, 2 gives 19200 and 6 gives 115200.
        /// Anything outside 0 to 6 gives 0.
        /// </summary>
        private int GetSpeedRate(int index)
        {
            int[] speedRateLst = { 9600, 14400, 19200, 28800, 38400, 57600, 115200 };

            if (0 <= index && index < speedRateLst.Length)
                return speedRateLst[index];
            return 0;
        }

        /// <summary>
        /// Returns true when the transport's Modbus address is 248. The apply handlers then leave
        /// the update thread running.
        /// </summary>
        private bool IsConnectionOverBT()
        {
            bool isOverBT = false;

            if (Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).modbusTransport.AddrMb == 248)
                isOverBT = true;

            return isOverBT;
        }

        /// <summary>
        /// True for an Ethernet transport. Like the address check above, it keeps the apply
        /// handlers from stopping the update thread.
        /// </summary>
        private bool IsConnectionOverEth()
        {
            bool isOverEth = false;

            if (Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).modbusTransport.IsTransportType_Eth())
                isOverEth = true;

            return isOverEth;
        }

        /// <summary>
        /// Applies one interface's settings on the device. Index 1 calls ApplyConnectionSettings
        /// and any other index calls ApplyEthernetSettings, each clearing its own changed flag.
        /// Speed, parity, stop bits and address are then copied from M6 into DeviceData before
        /// reconnecting. With a null transport, as in offline mode, it returns at once. It returns
        /// false only when the access check fails.
        /// </summary>
        private bool applyConnectionSettings(int reinitIfcIdx)
        {
            if (!checkedPass())
                return false;

            if (reinitIfcIdx == 1)
            {
                MMIrisSopt irisSoptModbusDevice = (MMIrisSopt)Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)));
                irisSoptModbusDevice.ApplyConnectionSettings();

                irisModelView.M6.IsRs485_1_SettingsChanged = false;
            }
            else
            {
                MMIrisSopt modbusDevice = (MMIrisSopt)Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)));
                ((MMBaseDevice)modbusDevice).ApplyEthernetSettings();

                irisModelView.M6.IsEthSettingsChanged = false;
            }

            // SpeedMb holds a list index, which is converted to a baud rate; for example, 4 gives
            // 38400.
            int speed = GetSpeedRate(Convert.ToInt32(irisModelView.M6.SpeedMb.ActualValue));
            int paritet = Convert.ToInt32(irisModelView.M6.Parity.ActualValue);
            int stopBit = Convert.ToInt32(irisModelView.M6.StopBits.ActualValue);
            int addrMb = Convert.ToInt32(irisModelView.M6.AddresMb.ActualValue);

            string devPort = irisModelView.DeviceData.PortName;

            // With an Ethernet backpack present, DeviceData.AddrMb keeps its previous value.
            if (!irisModelView.HasEthBp)
                irisModelView.DeviceData.AddrMb = addrMb;
            irisModelView.DeviceData.StopBit = stopBit;
            irisModelView.DeviceData.Parity = paritet;
            irisModelView.DeviceData.Baudrate = speed;

            if (Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).modbusTransport.GetTransportType() == IrisTransport.TransportType.Null) // это относится к офлайн режиму null интерфейс
                return true;

            // Blocks the calling thread, which is the UI thread for the button handlers, for 3
            // seconds before reconnecting.
            Thread.Sleep(3000);

            irisModelView.ReconectDevice(); // for restart communication

            return true;
        }

        /// <summary>
        /// Over the 248-address link or Ethernet, the update thread is left running. Otherwise it
        /// is stopped while the settings are applied and started again afterwards.
        /// </summary>
        private void applyRs485_1_Click(object sender, RoutedEventArgs e)
        {
            if ( !IsConnectionOverBT()
                 && !IsConnectionOverEth()
               )
                irisModelView.CloseThreadUpdate();


            applyConnectionSettings(1);

            if ( !IsConnectionOverBT()
                 && !IsConnectionOverEth()
               )
                irisModelView.StartUpdateThread();
        }

        /// <summary>
        /// Same as applyRs485_1_Click, but for the Ethernet interface, index 2.
        /// </summary>
        private void applyEth_Click(object sender, RoutedEventArgs e)
        {
            if ( !IsConnectionOverBT()
                 && !IsConnectionOverEth()
               )
                irisModelView.CloseThreadUpdate();

            applyConnectionSettings(2);

            if ( !IsConnectionOverBT()
                 && !IsConnectionOverEth()
               )
                irisModelView.StartUpdateThread();
        }

        /// <summary>
        /// Asks the user first and checks access only after a yes. Nothing is sent when there is no
        /// client or memory map.
        /// </summary>
        private void Btn_ResetMaxim_Click(object sender, RoutedEventArgs e)
        {
            if (Controls.MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний максиметров?", "Информация"))
            {
                if (!checkedPass())
                    return;

                Global.modbusClient?.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.ResetMaxim();
            }
        }

        private void Btn_ReadCakibrSetting(object sender, RoutedEventArgs e)
        {
            irisModelView.M7.UpdateSettings();
        }

        /// <summary>
        /// Restores the factory calibration table on the device; nothing is sent when no memory map
        /// is returned.
        /// </summary>
        private void Btn_ResetToFactory(object sender, RoutedEventArgs e)
        {
            Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.RecoveryFactoryTableCalibr();
        }

        private void Btn_SaveToFlash(object sender, RoutedEventArgs e)
        {
            Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.SaveTableCalibr();
        }

        /// <summary>
        /// Checks raised before Global.IsInitDevice is set send nothing to the device.
        /// </summary>
        private void SecVal_Checked(object sender, RoutedEventArgs e)
        {
            if (Global.IsInitDevice)
                Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.SetTypeValueFCiC(false);
        }

        private void AdcVal_Checked(object sender, RoutedEventArgs e)
        {
            if (Global.IsInitDevice)
                Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.SetTypeValueFCiC(true);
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
        /// Returns the folder stored under HKCU\MT\KIWI. It returns null when the key or value is
        /// missing or when reading fails for any reason.
        /// </summary>
        private string GetPathReg()
        {
            try
            {
                var subKey = Registry.CurrentUser.OpenSubKey("MT", false).OpenSubKey("KIWI", false);

                var val = subKey.GetValue("Path");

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
        /// Keeps a combo's selected item in line with its SelectedValue. When the item text at
        /// SelectedIndex does not end with that value, the first item whose text ends with it is
        /// selected instead. For example, with SelectedValue "19200" and the index on an item
        /// ending in "9600", the item ending in "19200" is picked. Nothing happens when there is no
        /// selection or the value is null.
        /// </summary>
        private void ComboBox_SelectionChanged_5(object sender, SelectionChangedEventArgs e)
        {
            var myCombo = (ComboBox)sender;

            int myComboSelectedIndex = myCombo.SelectedIndex;
            string myComboSelectedValue_ = (string)myCombo.SelectedValue;

            if (myComboSelectedIndex < 0 || myComboSelectedValue_ == null)
                return;

            if (!myCombo.Items[myComboSelectedIndex].ToString().EndsWith(myComboSelectedValue_))
            {
                for (int i = 0; i < myCombo.Items.Count; i++)
                {
                    if (myCombo.Items[i].ToString().EndsWith(myComboSelectedValue_))
                    {
                        myCombo.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only a left press sends the reset, after the access check; other buttons are ignored.
        /// </summary>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!checkedPass())
                    return;

                Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).SetDo(0, false);
            }
        }

        /// <summary>
        /// The checkbox's DataContext is a signal. When the signal's bit in the shared mask is
        /// clear, that single bit is written to MaskValue; for NumBitPo 3 the value written is 8.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Model.M4_PoSign poDataContext = (Model.M4_PoSign)((CheckBox)sender).DataContext;
            if ((poDataContext.pPoFlagsDo.MaskValue & (1u << poDataContext.NumBitPo)) == 0)
                poDataContext.pPoFlagsDo.MaskValue = 1u << poDataContext.NumBitPo;
        }
        /// <summary>
        /// Counterpart of CheckBox_Checked for unchecking. The single-bit value is written only
        /// while the bit is set, and a null DataContext is skipped.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Model.M4_PoSign poDataContext = (Model.M4_PoSign)((CheckBox)sender).DataContext;
            if (poDataContext != null && (poDataContext.pPoFlagsDo.MaskValue & (1u << poDataContext.NumBitPo)) > 0)
                poDataContext.pPoFlagsDo.MaskValue = 1u << poDataContext.NumBitPo;
        }

        private void CheckBox_Checked_Rs485(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Unchecked_Rs485(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs the file update only when MUpdate reports changes and a memory map exists. The
        /// access check is skipped when DeviceData.AddrMb is 249. Offline, UpdateFilesOffline is
        /// used instead of UpdateFiles.
        /// </summary>
        private void ButtonUpateHardware(object sender, RoutedEventArgs e)
        {
            if (!irisModelView.MUpdate.CheckUpdateChanges())
                return;
            if (Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))) == null)
                return;

            if (irisModelView.DeviceData.AddrMb != 249)
                if (!checkedPass())
                    return;

            if (irisModelView.IsOffline)
            {
                irisModelView.MUpdate.UpdateFilesOffline();
                return;
            }

            irisModelView.MUpdate.UpdateFiles();
        }

        /// <summary>
        /// Same preconditions as the update button, without the change check, before TestReload
        /// runs.
        /// </summary>
        private void ButtonReloadTest(object sender, RoutedEventArgs e)
        {
            if (Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))) == null)
                return;

            if (irisModelView.DeviceData.AddrMb != 249)
                if (!checkedPass())
                    return;

            irisModelView.MUpdate.TestReload();
        }

        private void Button_Click_UpdatePO(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Ctrl+click on the text selects the file for update slot 0; the three handlers below do
        /// the same for slots 1 to 3.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                irisModelView.MUpdate.SelectFileForUpdate(0);
        }

        private void TextBlock_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                irisModelView.MUpdate.SelectFileForUpdate(1);
        }

        private void TextBlock_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                irisModelView.MUpdate.SelectFileForUpdate(2);
        }

        private void TextBlock_MouseLeftButtonUp3(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                irisModelView.MUpdate.SelectFileForUpdate(3);
        }

        /// <summary>
        /// Ctrl+click flips IsNeedUpdate of file 0; the next three handlers do the same for files 1
        /// to 3. A plain click does nothing here.
        /// </summary>
        private void CheckBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                irisModelView.MUpdate.Files[0].IsNeedUpdate = !irisModelView.MUpdate.Files[0].IsNeedUpdate;
        }

        private void CheckBox_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                irisModelView.MUpdate.Files[1].IsNeedUpdate = !irisModelView.MUpdate.Files[1].IsNeedUpdate;
        }

        private void CheckBox_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                irisModelView.MUpdate.Files[2].IsNeedUpdate = !irisModelView.MUpdate.Files[2].IsNeedUpdate;
        }

        private void CheckBox_MouseLeftButtonUp3(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                irisModelView.MUpdate.Files[3].IsNeedUpdate = !irisModelView.MUpdate.Files[3].IsNeedUpdate; ;
        }


        /// <summary>
        /// Reassigns SelectedItem from Items at SelectedIndex when the two differ. No selection, or
        /// a null selected item, is left alone.
        /// </summary>
        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var myCombo = (ComboBox)sender;

            int myComboSelectedIndex = myCombo.SelectedIndex;

            if (myComboSelectedIndex < 0 || myCombo.SelectedItem == null)
                return;

            if (myCombo.SelectedItem != myCombo.Items[myComboSelectedIndex])
            {
                myCombo.SelectedItem = myCombo.Items[myComboSelectedIndex];
            }

            return;
        }

        /// <summary>
        /// Sets the page's progress bar. PbCollapsed hides the bar and PbVisible shows it again.
        /// UpdatePercent and PbCollapsed always return true.
        /// </summary>
        public bool UpdatePercent(int percent)
        {
            pb_progress.Value = percent;
            return true;
        }

        public bool PbCollapsed()
        {
            pb_progress.Visibility = Visibility.Hidden;
            return true;
        }

        /// <summary>
        /// Asks the user first, then checks access. Nothing is sent when there is no client or
        /// memory map.
        /// </summary>
        private void ResetTechUchet_Click(object sender, RoutedEventArgs e)
        {
            if (Controls.MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний технического учета?", "Информация"))
            {
                if (!checkedPass())
                    return;

                Global.modbusClient?.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.ResetTechRegistration();
            }
        }

        /// <summary>
        /// Re-adds the signals whose IsCheckedCheckbox is set to the viewed lists of the plain and
        /// primary oscillogram grids. It relies on CreatePo_SelectionTables having just cleared
        /// those lists and created every border's model unchecked, so PoDoAdd's consistency check
        /// holds.
        /// </summary>
        void PoOscBorders_AddChecked()
        {
            foreach (Border border in PoOscPrimary_GridAdd.Children)
            {
                PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;

                int index = poModel.Index;
                Model.M4_PoSign poSign = irisModelView.M5.PoOscPrimary[index];
                if (poSign.IsCheckedCheckbox)
                    PoDoAdd(poModel, poSign, border, irisModelView.M5.PoOscPrimaryViewed);
            }
            foreach (Border border in PoOsc_GridAdd.Children)
            {
                PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;

                int index = poModel.Index;
                Model.M4_PoSign poSign = irisModelView.M5.PoOsc[index];
                if (poSign.IsCheckedCheckbox)
                    PoDoAdd(poModel, poSign, border, irisModelView.M5.PoOscViewed);
            }
        }

        /// <summary>
        /// Rebuilds all signal selection grids on the UI thread. The viewed lists of every M4_DO_N
        /// model and of M5 are cleared first. Then the two oscillogram grids are built and their
        /// checked signals re-added, and finally each DI view builds its own tables.
        /// </summary>
        void CreatePo_SelectionTables()
        {
            System.Windows.Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                for (int i = 0; i < irisModelView.M4_DO_N.Length; i++)
                {
                    irisModelView.M4_DO_N[i].PoDoViewed.Clear();
                    irisModelView.M4_DO_N[i].PoDoPrimaryViewed.Clear();
                    irisModelView.M4_DO_N[i].PoDoDiViewed.Clear();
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
            }));
        }


        /// <summary>
        /// Fills grid with one styled Border per signal in poDoList, and fills list with a matching
        /// PoDoCheckedModel whose Index is the signal's position. As a result list[i], Children[i]
        /// and poDoList[i] line up, which DelElement relies on. The row count is the signal count
        /// divided by columnsCount, rounded up: 10 signals in 4 columns give 3 rows.
        /// </summary>
        void CreatePoTable(int columnsCount, Grid grid, List<PoDoCheckedModel> list, SortableObservableCollection<Model.M4_PoSign> poDoList, MouseButtonEventHandler func)
        {
            int countPo = 0;

            list.Clear();
            grid.Children.Clear();

            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();

            //Create Grid Row/Column difinitions
            int countRow = (poDoList.Count / columnsCount);
            if (poDoList.Count % columnsCount != 0)
                countRow++;

            for (int i = 0; i < columnsCount; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            for (int i = 0; i < countRow; i++)
                grid.RowDefinitions.Add(new RowDefinition());


            Style borderStyle = Application.Current.FindResource("PoButtonBorderStyle") as Style;
            Style textblockStyle = Application.Current.FindResource("PoButtonTextBlockStyle") as Style;

            for (int j = 0; j < countRow; j++)
            {
                if (poDoList.Count <= countPo)
                    break;

                for (int i = 0; i < columnsCount; i++)
                {
                    if (poDoList.Count <= countPo)
                        break;

                    Border border = new Border();
                    TextBlock textBlock = new TextBlock();

                    textBlock.Style = textblockStyle;
                    border.Style = borderStyle;

                    // Placement comes from NumSIgnForView rather than from the loop position. With
                    // 4 columns, a value of 6 goes to row 1, column 2.
                    border.SetValue(Grid.RowProperty, poDoList[countPo].NumSIgnForView / columnsCount);
                    border.SetValue(Grid.ColumnProperty, poDoList[countPo].NumSIgnForView % columnsCount);

                    border.Child = textBlock;

                    border.MouseDown += func;

                    // The " =" part is dropped from the names shown in the grid and stored in the
                    // model.
                    string name = poDoList[countPo].Name.Replace(" =", "");

                    list.Add
                    (
                        new PoDoCheckedModel()
                        {
                            Name = name,
                            Index = countPo,
                            isChecked = false,
                            po = poDoList[countPo]
                        }
                    );

                    textBlock.Text = name;
                    border.DataContext = list[countPo];
                    textBlock.DataContext = list[countPo];
                    ToolTip tip = new ToolTip();

                    TextBlock tipText = new TextBlock();
                    tipText.Text = poDoList[countPo].Tip;
                    tip.Content = tipText;
                    border.ToolTip = tip;

                    grid.Children.Add(border);

                    countPo++;
                }
            }
        }

        private void ShowPoDoDiscreteBorder(object sender, RoutedEventArgs e)
        {
        }

        private void ShowPoDoPrimaryDiscreteBorder(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Toggles between Visible and Collapsed; Hidden counts as not visible, so it becomes
        /// Visible.
        /// </summary>
        private void ShowPoOscBorder(object sender, RoutedEventArgs e)
        {
            PoOsc_BorderAdd.Visibility = (PoOsc_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible);
        }

        private void ShowPoOscPrimaryBorder(object sender, RoutedEventArgs e)
        {
            PoOscPrimary_BorderAdd.Visibility = (PoOscPrimary_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible);
        }

        private void PoDo_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;

            int index = poModel.Index;
            Model.M4_PoSign poSign = irisModelView.M4.PoDo[index];

            PoDoAdd(poModel, poSign, border, irisModelView.M4.PoDoViewed);

        }

        private void PoDoPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;

            int index = poModel.Index;
            Model.M4_PoSign poSign = irisModelView.M4.PoDoPrimary[index];

            PoDoAdd(poModel, poSign, border, irisModelView.M4.PoDoPrimaryViewed);

        }

        private void PoDoDi_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;

            int index = poModel.Index;
            Model.M4_PoSign poSign = irisModelView.M4.PoDoDi[index];

            PoDoAdd(poModel, poSign, border, irisModelView.M4.PoDoDiViewed);

        }

        /// <summary>
        /// Handles a click on a signal border in the oscillogram grid. Before the signal is toggled
        /// into or out of the viewed list, the block below writes its single bit to MaskValue: on
        /// add, when the checkbox is off and the bit is clear; on remove, when the checkbox is on
        /// and the bit is set. If such a write was made but MaskValue reads back the same as
        /// before, the list is left unchanged. When no write is made, the toggle always happens.
        /// </summary>
        private void PoOsc_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;

            int index = poModel.Index;
            Model.M4_PoSign poSign = irisModelView.M5.PoOsc[index];

#region only one param
            uint maskTmp = poSign.pPoFlagsDo.MaskValue;
            bool isNew = false;
            if (!poModel.isChecked)
            {
                if (!poSign.IsCheckedCheckbox && (poSign.pPoFlagsDo.MaskValue & (1u << poSign.NumBitPo)) == 0)
                {
                    poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                    isNew = true;
                }
            }
            else
            {
                if (poSign.IsCheckedCheckbox && (poSign.pPoFlagsDo.MaskValue & (1u << poSign.NumBitPo)) > 0)
                {
                    poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                    isNew = true;
                }
            }

            if (isNew && maskTmp == poSign.pPoFlagsDo.MaskValue)
                return;
#endregion

            PoDoAdd(poModel, poSign, border, irisModelView.M5.PoOscViewed);
        }

        /// <summary>
        /// Same logic as PoOsc_BorderAdd_MouseDown, for the primary oscillogram grid and
        /// PoOscPrimaryViewed.
        /// </summary>
        private void PoOscPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;

            int index = poModel.Index;
            Model.M4_PoSign poSign = irisModelView.M5.PoOscPrimary[index];

#region only one param
            uint maskTmp = poSign.pPoFlagsDo.MaskValue;
            bool isNew = false;
            if (!poModel.isChecked)
            {
                if (!poSign.IsCheckedCheckbox && (poSign.pPoFlagsDo.MaskValue & (1u << poSign.NumBitPo)) == 0)
                {
                    poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                    isNew = true;
                }
            }
            else
            {
                if (poSign.IsCheckedCheckbox && (poSign.pPoFlagsDo.MaskValue & (1u << poSign.NumBitPo)) > 0)
                {
                    poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                    isNew = true;
                }
            }

            if (isNew && maskTmp == poSign.pPoFlagsDo.MaskValue)
                return;
#endregion

            PoDoAdd(poModel, poSign, border, irisModelView.M5.PoOscPrimaryViewed);
        }

        /// <summary>
        /// Starts a drag with the border's PoDoCheckedModel as the data; UserViewItem_Drop reads it
        /// back by type.
        /// </summary>
        private void UserViewPo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel poModel = (PoDoCheckedModel)border.DataContext;

            DragDrop.DoDragDrop(border, border.DataContext, DragDropEffects.Move);

        }

        /// <summary>
        /// Toggles one signal in a viewed list and flips its model's isChecked. List membership and
        /// isChecked must agree beforehand; if they do not, an ArgumentException is thrown and
        /// nothing changes. For example, a model with isChecked false whose signal is absent gets
        /// the signal added and isChecked set to true.
        /// </summary>
        private void PoDoAdd(PoDoCheckedModel dataContext, Model.M4_PoSign poSign, Border border, SortableObservableCollection<Model.M4_PoSign> poDoList)
        {
            bool IsContain = poDoList.Contains(poSign);
            TextBlock textBlock = (TextBlock)border.Child;

            //contradiction should not happen
            if (IsContain != dataContext.isChecked)
                throw new ArgumentException("Добавляемый выход уже в списке добавленных");

            if (IsContain)
                poDoList.Remove(poSign);
            else
                poDoList.Add(poSign);

            dataContext.isChecked = !dataContext.isChecked;
        }

        /// <summary>
        /// Removes a signal by replaying a click on its border. The border is found at the signal's
        /// index in the source list, which matches its position among the grid's children. A
        /// synthetic left MouseDown is then raised, so the grid's own handler updates the viewed
        /// list and the checked state.
        /// </summary>
        private void DelElement(Model.M4_PoSign poSign, SortableObservableCollection<Model.M4_PoSign> poDoList, SortableObservableCollection<Model.M4_PoSign> poDoViewedList, Grid poDoAddGrid)
        {
            int idx = poDoList.IndexOf(poSign);

            Border border = (Border)poDoAddGrid.Children[idx];

            MouseButtonEventArgs e_mut = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
            e_mut.RoutedEvent = UIElement.MouseDownEvent;

            border.RaiseEvent(e_mut);
        }

        /// <summary>
        /// Delete button inside a viewed list. The parent ListView's name selects either the
        /// secondary or the primary oscillogram grid; other lists do nothing.
        /// </summary>
        private void PoDelButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;

            ListView listView = Helpers.VisualTreeHelpers.FindParent<ListView>(button);

            Model.M4_PoSign poSign = (Model.M4_PoSign)button.DataContext;

            if (listView != null && listView.Name == "lv_oscSec")
                DelElement(poSign, irisModelView.M5.PoOsc, irisModelView.M5.PoOscViewed, PoOsc_GridAdd);

            if (listView != null && listView.Name == "lv_oscPrim")
                DelElement(poSign, irisModelView.M5.PoOscPrimary, irisModelView.M5.PoOscPrimaryViewed, PoOscPrimary_GridAdd);
        }

        /// <summary>
        /// Drop target of a user-view slot, whose Tag holds the slot number. The current
        /// DataContext may be the model view inherited from the page; the cast then fails and the
        /// slot counts as empty. Missing drag data or a failed access check stops the drop. An
        /// empty slot takes the new model, and a different model replaces the old one, which is
        /// unchecked. The signal's Index is then stored in that slot and sent to the device, even
        /// when the same model was dropped again.
        /// </summary>
        private void UserViewItem_Drop(object sender, DragEventArgs e)
        {
            Border border = (Border)sender;

            PoDoCheckedModel poModel = null;
            TextBlock textBlock = (TextBlock)border.Child;
            Style borderContentStyle = Application.Current.FindResource("PoUserView") as Style;

            try { poModel = (PoDoCheckedModel)border.DataContext; } catch { }
            int tagIdx = Convert.ToInt32(border.Tag);
            PoDoCheckedModel newModel = (PoDoCheckedModel)e.Data.GetData(typeof(PoDoCheckedModel));

            if (newModel == null)
                return;

            if (!checkedPass())
                return;

            if (poModel == null)
            {
                border.DataContext = newModel;
                newModel.isChecked = true;
                textBlock.Text = newModel.Name;
                border.Style = borderContentStyle;
            }
            else if (poModel != newModel)
            {
                newModel.isChecked = true;
                poModel.isChecked = false;
                textBlock.Text = newModel.Name;
                border.DataContext = newModel;
                border.Style = borderContentStyle;
            }

            irisModelView.userModelView.userViewUst[tagIdx].Value = newModel.Index;
            irisModelView.userModelView.userViewUst[tagIdx].SetUstValToModbus();
        }

        private void CB_SelectMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            bool keyChecked = ((RadioButton)sender).IsChecked.GetValueOrDefault();
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Also recalculates the oscillogram duration when the page was loaded offline; any error
        /// there is ignored.
        /// </summary>
        private void ComboBox_SelectionChanged_OscView(object sender, SelectionChangedEventArgs e)
        {
            var myCombo = (ComboBox)sender;

            int myComboSelectedIndex = myCombo.SelectedIndex;
            // A cleared selection (-1) skips the reselect.
            if (myComboSelectedIndex >= 0 && myCombo.SelectedItem != myCombo.Items[myComboSelectedIndex])
                myCombo.SelectedItem = myCombo.Items[myComboSelectedIndex];

            try
            {
                if (isOfflineView)
                    irisModelView.M5.DurationOscill = irisModelView.SetDurationOscillOffline();
            }
            catch { }

        }

        /// <summary>
        /// Brightness slider. With no known access level (null), nothing is written and the slider
        /// stays where it was moved. At level 0 or below the user must authorize, and on failure
        /// the slider is set back to the model's brightness. Otherwise the value goes to the model
        /// and to the device setting identified by Bright.Id.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider_ = (Slider)sender;
            DateTime tmp_time = DateTime.Now;

            int newValue = (int)slider_.Value;

            byte? memMap = Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1)))?.GetAccess();
            if (memMap == null)
                return;

            if (memMap <= 0)
            {
                if (!NewEvetsAuthorization())
                {
                    slider_.Value = irisModelView.M3.Bright.Value; return;
                }

                irisModelView.M3.Bright.Value = newValue;
                Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).SetUst(irisModelView.M3.Bright.Id, newValue);
                return;
            }
            irisModelView.M3.Bright.Value = newValue;
            Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).SetUst(irisModelView.M3.Bright.Id, newValue);
        }

        public void PbVisible()
        {
            pb_progress.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Select-all checkbox. It sets IsSelected of every oscillogram to the checkbox state, and
        /// DoWork uses IsSelected to decide what to download.
        /// </summary>
        private void SelectAllOsc_Click(object sender, RoutedEventArgs e)
        {
            var isChecked = (sender as CheckBox).IsChecked.Value;

            foreach (var osc in irisModelView.M5.OscillsInfo)
            {
                osc.IsSelected = isChecked;
            }
        }

        ////События перенаправляем в ParentScrollView
        private void SendToParent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Handled is set on the original event so the list does not scroll. A new wheel event
            // with the same delta is raised on the list's parent so that the outer scroll area
            // scrolls instead.
            if (sender is ListView && !e.Handled)
            {
                e.Handled = true;
                var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                e2.RoutedEvent = MouseWheelEvent;
                e2.Source = sender; ;
                ((sender as Control).Parent as UIElement).RaiseEvent(e2);
            }
        }

        /// <summary>
        /// Writes the embedded resource bytes as an .icd file under the chosen name, with
        /// IrisSopt.icd as the default.
        /// </summary>
        private void Save61850icd_Click(object sender, RoutedEventArgs e)
        {
            var saveDlg = new Microsoft.Win32.SaveFileDialog();
            saveDlg.Filter = "ICD (*.icd)|*.icd|All files (*.*)|*.*";
            saveDlg.FileName = "IrisSopt.icd";
            if (saveDlg.ShowDialog() == true)
            {
                File.WriteAllBytes(saveDlg.FileName, IRISResourcesLibrary.Resources.Resource1.IrisSopt);
            }
        }

        /// <summary>
        /// Takes the addresses last obtained by DHCP on interface 1 or 2, chosen by the button's
        /// name, as the fixed IP, mask and gateway, and turns DHCP off for that interface. Needs
        /// access; any other sender does nothing.
        /// </summary>
        private void SaveIpParams_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
                return;

            if (sender is Button)
            {
                if ((sender as Button).Name == "BtnSaveDhcpParams1")
                {
                    irisModelView.M6.P104_ip.IntActualValue = irisModelView.M6.DHCP_ip;
                    irisModelView.M6.P104_ipMask.IntActualValue = irisModelView.M6.DHCP_mask;
                    irisModelView.M6.P104_ipGateway.IntActualValue = irisModelView.M6.DHCP_gw;
                    irisModelView.M6.DHCP_enabled.BoolActualValue = false;
                }
                else if ((sender as Button).Name == "BtnSaveDhcpParams2")
                {
                    irisModelView.M6.P104_ip2.IntActualValue = irisModelView.M6.DHCP_ip2;
                    irisModelView.M6.P104_ipMask2.IntActualValue = irisModelView.M6.DHCP_mask2;
                    irisModelView.M6.P104_ipGateway2.IntActualValue = irisModelView.M6.DHCP_gw2;
                    irisModelView.M6.DHCP_enabled2.BoolActualValue = false;
                }
            }
        }


        /// <summary>
        /// When the slider loses the mouse, its value is set on the model and then read back, so
        /// the slider shows the value the model holds.
        /// </summary>
        private void TouchSensitivitySlider_LostMouse(object sender, MouseEventArgs e)
        {
            var slider_ = sender as Slider;

            irisModelView.M3.ButtonDeltaRevert = (int)slider_.Value;
            slider_.Value = irisModelView.M3.ButtonDeltaRevert;
        }

        private void PQ_Ua_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Saves the log shown in the counters tab: index 0 saves MLogModelView, and index 1 saves
        /// ElModelView with the device's serial number. Other indexes do nothing.
        /// </summary>
        private void Button_Click_SavePcLog(object sender, RoutedEventArgs e)
        {
            if (CountersTab.SelectedIndex == 0)
                irisModelView.MLogModelView.Save();
            else if (CountersTab.SelectedIndex == 1)
                irisModelView.ElModelView.Save(irisModelView.DeviceData.SerialNum);
        }

        /// <summary>
        /// Static, so it is shared by every page instance. Only the first load in the process
        /// selects tab 1 of the backpack tab control; later loads keep their current selection.
        /// </summary>
        private static bool isCalled_TabControlBackpackParams_Loaded = false;
        private void TabControlBackpackParams_Loaded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            if (isCalled_TabControlBackpackParams_Loaded)
                return;

            isCalled_TabControlBackpackParams_Loaded = true;

            if (sender is TabControl)
                (sender as TabControl).SelectedIndex = 1;
        }

        /// <summary>
        /// When a protection group is expanded, only protections with the same ProtType stay
        /// visible; collapsing a group changes nothing.
        /// </summary>
        private void ProtectExpander_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Expander)
            {
                Model.SoptProtect protAll = (Model.SoptProtect)((Expander)sender).DataContext;
                if (protAll != null && ((Expander)sender).IsExpanded)
                    foreach (var prot in irisModelView.M3.ProtectList)
                        prot.IsVisible = protAll.ProtType == prot.ProtType;
            }
        }
        private void Compen_Click(object sender, RoutedEventArgs e)
        {
            // если у нас выбран режим компенсации
            if (irisModelView.M3.Compen.Value != 0)
            {
                // With a non-zero Compen and a connected device, the measurements
                // ISOPT_ID_MEASURE_Uabasym_av and ISOPT_ID_MEASURE_Uabskew_av are copied into dU0
                // and dUg0.
                if (!irisModelView.IsOffline)
                {
                    irisModelView.M3.dU0.DoubleActualValue = irisModelView.M2.getM2U(IRIS.Utilites.MeasIrisSopt.ISOPT_ID_MEASURE_Uabasym_av);
                    irisModelView.M3.dUg0.DoubleActualValue = irisModelView.M2.getM2U(IRIS.Utilites.MeasIrisSopt.ISOPT_ID_MEASURE_Uabskew_av);
                }
            }
        }

        /// <summary>
        /// Loads into the view that the counters tab shows: index 0 loads MLogModelView and index 1
        /// loads ElModelView.
        /// </summary>
        private void Button_Click_LoadPcLog(object sender, RoutedEventArgs e)
        {
            if (CountersTab.SelectedIndex == 0)
                irisModelView.MLogModelView.Load();
            else if (CountersTab.SelectedIndex == 1)
                irisModelView.ElModelView.Load();
        }

        /// <summary>
        /// Click counter for the hidden format button, static and so shared by all pages. A click
        /// more than 2 seconds after the window started begins a new window with a count of 1.
        /// Clicks at 0, 0.5, 1.2 and 1.9 s reach a count of 4 and show the button when online,
        /// while a click at 2.5 s starts over.
        /// </summary>
        static DateTime mouseLDownTime = new DateTime();
        static int mouseLDownCounter = 0;
        private void TabUpd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((DateTime.Now - mouseLDownTime).TotalSeconds <= 2.0)
                mouseLDownCounter++;
            else
            {
                mouseLDownCounter = 1;
                mouseLDownTime = DateTime.Now;
            }

            if (mouseLDownCounter >= 4 && (!BaseModelView.IsOffline))
                irisModelView.ShowFormattingButton = true;
        }

        /// <summary>
        /// Formats the device after saving its settings. It needs a connection, access and
        /// confirmation. It then saves all settings to
        /// Documents\MT\IRIS\Iris-SOPT_&lt;serial&gt;_&lt;yyyyMMdd_HHmmss&gt;.isopt with the update
        /// thread stopped. Only if that save succeeds are access reset with SetAccessAll(false) and
        /// 0x000A written to register 1. The user is then told that the device will restart and
        /// that the settings must be loaded from that file, and the page returns to the main page.
        /// </summary>
        private void ButtonFormatClick(object sender, RoutedEventArgs e)
        {
            if (BaseModelView.IsOffline)
                return;

            if (!checkedPass())
            {
                Controls.MessageWindow.ShowDialogMessage("Недостаточно прав доступа", "Предупреждение");
                return;
            }

            // A dialog result of "Cancel" stops the format here.
            if(Controls.MessageWindow.ShowDialogMessage("Все журналы будут удалены, уставки сброшены. Продолжить?", "Предупреждение") == "Cancel")
                return;

            string path_fk = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                + System.IO.Path.DirectorySeparatorChar + "MT" + System.IO.Path.DirectorySeparatorChar + "IRIS" + System.IO.Path.DirectorySeparatorChar;

            System.IO.Directory.CreateDirectory(path_fk);

            path_fk += "Iris-SOPT_"+ irisModelView.DeviceData.SerialNum.ToString() + "_"+ DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".isopt";

            irisModelView.CloseThreadUpdate();

            if(irisModelView.SaveSettingsToPK_File(path_fk))
                Controls.MessageWindow.ShowDialogMessage(path_fk, "ФК сохранен");
            else
            { 
                Controls.MessageWindow.ShowDialogMessage("Не удалось сохранить файл " + path_fk, "Ошибка!"); 
                return; 
            }

            if (!Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).SetAccessAll(false))
            {
                Controls.MessageWindow.ShowDialogMessage("Не удалось выполнить форматирование", "Предупреждение");
                return;
            }

            Global.modbusClient.GetMemMap(unchecked((Modbus.ModbusClientNS.DeviceId)(-1))).WriteRegisters((ushort)1, new ushort[] { 0x000A });

            Controls.MessageWindow.ShowDialogMessage("Ирис будет перезагружен. Необходимо повторно подключиться и записать уставки из файла " + path_fk, "Предупреждение");

            this.Dispatcher.Invoke(() =>
            {
                (Application.Current.MainWindow as MainWindow).GoToMainPage(true);
            });

            // The hidden button is hidden again once the format command has been sent.
            irisModelView.ShowFormattingButton = false;
        }
    }
}
