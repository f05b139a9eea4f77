/*
 * Runs the device-discovery page of a WPF app. It scans wired serial ports, Bluetooth serial
 * ports, native Bluetooth LE devices, one chosen serial port or a range of IPv4 addresses for
 * Modbus devices, lists those that answer, and opens the matching device page when the user asks.
 * Each scan starts on the UI thread and runs on worker threads that probe in parallel. Workers
 * post every found device back through the Dispatcher into the shared model view, and a final step
 * on the UI thread restores the buttons. The IsStopFindDevice flag is the shared state: true means
 * idle, each start method runs only when it is true and then clears it, and workers poll it to
 * stop early. Search settings are read from the current user's registry at construction and
 * written back when a search begins.
 */
using IrisTransport;
using System.Linq;
using Microsoft.Win32;
using Modbus.ModbusClientNS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Management;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using IRIS.Helpers;
using IRIS.ModelView;
using IRIS.Utilites;

namespace IRIS
{
    /// <summary>
    /// Логика взаимодействия для MainPage.xaml
    /// </summary>
    public partial class MainPage
    {
        /// <summary>
        /// Signature shared by the four search entry points, so each one can be launched with
        /// BeginInvoke from a button handler.
        /// </summary>
        private delegate void DelegateFindDev();
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Single model view used as the page's DataContext. Worker threads never touch it
        /// directly: every add goes through Dispatcher.Invoke or BeginInvoke.
        /// </summary>
        readonly MainPageModelView mainPageModelView = new MainPageModelView();

        /// <summary>
        /// One delegate per search mode: wired serial, Bluetooth, manual serial and manual
        /// Ethernet. They are bound in the constructor to FindDevices, FindDevice_Ble,
        /// FindDevManual and FindDevManualEth.
        /// </summary>
        private DelegateFindDev delegateFindDev;
        private DelegateFindDev delegateFindDevBle;
        private DelegateFindDev delegateFindDevManual;
        private DelegateFindDev delegateFindDevManualEth;
        readonly System.Threading.AutoResetEvent mutex = new System.Threading.AutoResetEvent(true);
        /// <summary>
        /// True while no search runs. The Start methods return early unless it is true. Completion
        /// steps, stop buttons, tab changes and connect actions set it back to true, and worker
        /// loops check it between probes to stop early.
        /// </summary>
        private bool IsStopFindDevice = true;

        readonly XmlSerializableDictionary<string, Model.SettingsDevices_Model> mapNickNames = new XmlSerializableDictionary<string, Model.SettingsDevices_Model>();
        /// <summary>
        /// Static, so the slide-in banner animation in MainPage_Loaded plays only the first time
        /// any MainPage instance loads in this process.
        /// </summary>
        private static bool isMainPageFirstLoaded = true;

        public MainPage()
        {
            // InitializeComponent must run first, because UpdateListComPorts and GetDataReg write
            // straight into the XAML controls.
            InitializeComponent();
            UpdateListComPorts();
            // Restores the saved baud rate, address count, manual-port and IP settings into the
            // controls before any search can read them.
            GetDataReg();
            this.delegateFindDev = new DelegateFindDev(this.FindDevices);
            this.delegateFindDevBle = new DelegateFindDev(this.FindDevice_Ble);
            this.delegateFindDevManual = new DelegateFindDev(this.FindDevManual);
            this.delegateFindDevManualEth = new DelegateFindDev(this.FindDevManualEth);
            DataContext = mainPageModelView;
            // Found devices and fast settings call back into NewEvetsAuthorization when a write
            // needs access rights.
            mainPageModelView.EventAuthorization = NewEvetsAuthorization;

            // A WMI watcher on device-change events triggers a port rescan and an automatic search
            // when hardware is plugged in. If WMI cannot be set up, the page keeps working without
            // it and _watcher stays null.
            try
            {
                // Matches every Win32 device change, not only serial ports. CheckForNewPorts
                // therefore rescans on any plug or unplug.
                var insertQuery1 = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent");
                this._watcher = new ManagementEventWatcher(insertQuery1);
                // The handler runs on the watcher's own thread, and CheckForNewPorts marshals onto
                // the UI thread before touching controls.
                this._watcher.EventArrived += (sender, eventArgs) =>
                {
                    CheckForNewPorts(eventArgs);
                    return;
                };
                this._watcher.Start();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Не удалось инициализировать ManagementEventWatcher (Win32_DeviceChangeEvent)");
                this._watcher = null;
            }

            //получение данных по видимости лейбла "Иристест"
            if (SystemParameters.MaximizedPrimaryScreenHeight >= 770 && SystemParameters.MaximizedPrimaryScreenHeight * 2 >= SystemParameters.MaximizedPrimaryScreenWidth)
            {
                gridIrisLabel.Visibility = Visibility.Visible;
            }
            else
            {
                gridIrisLabel.Visibility = Visibility.Hidden;
            }

            // Default picture before any device is selected. SelectDeviced replaces it per device
            // id.
            ImageIris.Source = new BitmapImage(new Uri("Resources/Images/iris120.png", UriKind.Relative));
            ImageIris.Margin = new Thickness(0, 0, 0, 0);

            //Данные  погибшем напрасно устройстве
            this.mainPageModelView.DevicesDataOffline.Add(new DeviceModelView("ИРИС-МИ-120", 29, 0, "COM0", 0, 0, null));
            this.mainPageModelView.DevicesDataOffline.Add(new DeviceModelView("ИРИС-МИ-96", 31, 0, "COM0", 0, 0, null));
            this.mainPageModelView.DevicesDataOffline.Add(new DeviceModelView("ИРИС-O2", 30, 0, "COM0", 0, 0, null));
            this.mainPageModelView.DevicesDataOffline.Add(new DeviceModelView("ИРИС-О", 28, 0, "COM0", 0, 0, null));
            this.mainPageModelView.DevicesDataOffline.Add(new DeviceModelView("ИРИС-DIN", 33, 0, "COM0", 0, 0, null));
            this.mainPageModelView.DevicesDataOffline.Add(new DeviceModelView("ИРИС-СОПТ", 35, 0, "COM0", 0, 0, null));

            // Starts a search only if the auto-search tab is active and its checkbox is set.
            // Otherwise it does nothing.
            this.StartFindDeviceCheckAuto();
        }


        /// <summary>
        /// Null when WMI setup failed. ConnectIris stops it so device changes no longer trigger
        /// searches while a device page is open, and StartMaintPage starts it again.
        /// </summary>
        ManagementEventWatcher _watcher;
        /// <summary>
        /// Same test StartFindDeviceCheckAuto uses: auto-search tab (index 1) selected and the
        /// IsFindAuto option on.
        /// </summary>
        public bool IsFindAutoEnabled()
        {
            return this.tabControl.SelectedIndex == 1 && this.mainPageModelView.IsFindAuto;
        }

        public void StartFindDeviceCheckAuto()
        {
            //запускаем поиск при условии: на вкладке "Автопоиск" + уставлена  галочка "Автопоиск" + ошибка коннекта связанная с тем что нет видимого COM порта
            if (this.tabControl.SelectedIndex == 1 && this.mainPageModelView.IsFindAuto)
            {
                this.StartFindDevice();
            }
        }

        /// <summary>
        /// Called when the page is shown again after a device page, to resume hardware-change
        /// watching that ConnectIris stopped.
        /// </summary>
        public void StartMaintPage()
        {
            if (this._watcher != null)
            {
                this._watcher.Start();
            }
        }        


        /// <summary>
        /// Returns whether the shared client currently has access. If the access level reads null
        /// or not positive, it shows the authorization dialog once and reads the level again. The
        /// method returns false only if access is still missing after that.
        /// </summary>
        private bool NewEvetsAuthorization()
        {
            bool res = true;
            // Invoke is synchronous, so res is final when the method returns. This also lets the
            // dialog be shown from a worker thread's call.
            this.Dispatcher.Invoke(() =>
            {
                byte? trand = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess();
                if (trand == null || trand >> 0 <= 0)
                {
                    Controls.AuthorizationWindow.ShowDialogAuthorization();
                    trand = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess();
                }
                if (trand == null || trand >> 0 <= 0)
                {
                    res = false;
                }
            });
            return res;
        }



        /// <summary>
        /// Runs the port-list refresh and the optional auto search on the UI thread, because both
        /// touch controls.
        /// </summary>
        private void CheckForNewPorts(EventArrivedEventArgs args)
        {
            this.Dispatcher.Invoke(() =>
            { 
                //это типа - подключилось новое устройство, и надо начать искать
                UpdateListComPorts();
                // A short pause on the UI thread gives the new port time to appear before the auto
                // search lists ports again.
                Thread.Sleep(100);
                this.StartFindDeviceCheckAuto();
            });

        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Leaving for tab 3 sets the stop flag, so any running scan ends at its next check.
            if (tabControl.SelectedIndex == 3)//вкладка сопт
                IsStopFindDevice = true;
            // Marks the event handled so the selection change of this tab control does not bubble
            // up to enclosing selectors.
            e.Handled = true;
        }

        /// <summary>
        /// Toggle handler for the wired search. Unchecking only sets the stop flag. The running
        /// scan ends on its own, and CompleteFindDevicesUi resets the buttons.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as ToggleButton).IsChecked == false)
            {
                IsStopFindDevice = true;
            }
            else
            {
                StartFindDevice();
            }
        }

        private void Button_ClickEth(object sender, RoutedEventArgs e)
        {
            if ((sender as ToggleButton).IsChecked == false)
            {
                IsStopFindDevice = true;
            }
            else
            {
                StartFindDeviceManualEth();
            }
        }


        /// <summary>
        /// Public so the auto-search path can call it. It refuses if a search is already running.
        /// The Bluetooth button is disabled until CompleteFindDevicesUi re-enables it.
        /// </summary>
        public void StartFindDevice()
        {
            if (!IsStopFindDevice) return;
            IsStopFindDevice = false;
            FindDevice.IsChecked = true;
            FindDeviceBle.IsEnabled = false;
            waitPoisk.Visibility = Visibility.Visible;
            // BeginInvoke is called with no callback or state, so this handler returns immediately
            // and the search reports back only through the Dispatcher.
            this.delegateFindDev.BeginInvoke(null, null);
        }

        /// <summary>
        /// Mirror of StartFindDevice for the Bluetooth scan: it disables the wired button instead,
        /// and CompleteFindDevicesUi(true) re-enables it.
        /// </summary>
        private void StartFindDeviceBle()
        {
            if (!IsStopFindDevice) return;
            IsStopFindDevice = false;
            FindDeviceBle.IsChecked = true;
            FindDevice.IsEnabled = false;
            waitPoisk.Visibility = Visibility.Visible;
            this.delegateFindDevBle.BeginInvoke(null, null);
        }

        /// <summary>
        /// The manual list stays disabled until FindDevManual's closing Dispatcher block re-enables
        /// it.
        /// </summary>
        private void StartFindDeviceManual()
        {
            if (!IsStopFindDevice) return;
            IsStopFindDevice = false;
            FindDeviceManual.IsChecked = true;
            LBDevicesListManual.IsEnabled = false;
            this.delegateFindDevManual.BeginInvoke(null, null);
        }

        /// <summary>
        /// The Ethernet list and spinner are restored by the closing Dispatcher block of
        /// FindDevManualEth.
        /// </summary>
        public void StartFindDeviceManualEth()
        {
            if (!IsStopFindDevice) return;
            IsStopFindDevice = false;
            FindDeviceManualEth.IsChecked = true;
            waitPoiskEth.Visibility = Visibility.Visible;
            LBDevicesListManualEth.IsEnabled = false;
            this.delegateFindDevManualEth.BeginInvoke(null, null);
        }
        public void ClearListDevices()
        {
            mainPageModelView.Clear();
        }

        /// <summary>
        /// Builds the fast-settings view model from the raw FastSettings array, whose layout
        /// depends on the device id. Ids 26, 29, 31 and 33 take indices 0 to 3 as U1n, U2n, I1n and
        /// I2n, and then differ in what follows. For every layout, the three name values are
        /// decoded as CP866 text into btName_. At the end, authorization and UpdateFuncSettings are
        /// applied whatever the id.
        /// </summary>
        private FastSettingsModelView GetFastSettings(DevData dev)
        {
            FastSettingsModelView fs = new FastSettingsModelView(dev.Id);

            if (dev.Id == 26 || dev.Id == 31 || dev.Id == 29 || dev.Id == 33)
            {
                fs.U1n.Value = dev.FastSettings[0];
                fs.U1n.SetMvCommon(this.mainPageModelView);
                fs.U2n.Value = dev.FastSettings[1];
                fs.U2n.SetMvCommon(this.mainPageModelView);
                fs.I1n.Value = dev.FastSettings[2];
                fs.I1n.SetMvCommon(this.mainPageModelView);
                fs.I2n.Value = dev.FastSettings[3];
                fs.I2n.SetMvCommon(this.mainPageModelView);
            }

            if (dev.Id == 29)
            {
                // For id 29, index 4 is the view mode, 5 the enabled views and 6 Tn, and indices 7
                // to 9 hold the name.
                fs.ViewsEnabled.Value = dev.FastSettings[5];
                // A raw 0 for the enabled views is stored as 1, so this setting never starts at
                // zero.
                if (fs.ViewsEnabled.Value == 0) fs.ViewsEnabled.Value = 1;
                fs.ViewsEnabled.SetMvCommon(this.mainPageModelView);
                fs.Tn.Value = dev.FastSettings[6];
                fs.Tn.SetMvCommon(this.mainPageModelView);
                fs.ModeView120.Value = dev.FastSettings[4];  
                fs.ModeView120.SetMvCommon(this.mainPageModelView);
                int[] byteArray = { dev.FastSettings[7], dev.FastSettings[8], dev.FastSettings[9] };
                fs.btName_ = IrisConverter.Int32ArrToStr(byteArray, "CP866");
            }
            else if (dev.Id == 26 || dev.Id == 31)
            {
                // Ids 26 and 31 use index 4 for the view mode and indices 5 to 7 for the name.
                fs.ModeView.Value = dev.FastSettings[4];
                fs.ModeView.SetMvCommon(this.mainPageModelView);
                int[] byteArray = { dev.FastSettings[5], dev.FastSettings[6], dev.FastSettings[7] };
                fs.btName_ = IrisConverter.Int32ArrToStr(byteArray, "CP866");
            }
            else if (dev.Id == 33)
            {
                // Id 33 uses index 4 for Tn and indices 5 to 7 for the name.
                fs.Tn.Value = dev.FastSettings[4];
                fs.Tn.SetMvCommon(this.mainPageModelView);
                int[] byteArray = { dev.FastSettings[5], dev.FastSettings[6], dev.FastSettings[7] };
                fs.btName_ = IrisConverter.Int32ArrToStr(byteArray, "CP866");
            }
            else if (dev.Id == 35)
            {

                // Id 35 has no electrical settings in this method, and its name sits at indices 2
                // to 4.
                int[] byteArray = { dev.FastSettings[2], dev.FastSettings[3], dev.FastSettings[4] };
                fs.btName_ = IrisConverter.Int32ArrToStr(byteArray, "CP866");

            }
            else
            {
                // копируем первые 12 байт из FastSettings, в которых содержатся данные о быстрых уставках 
                //(для бариста и кадки, фастсеттингс - это первые 12 байт латов) потому что первые уставки в латах это авария. и всего уставок 15
                for (int i = 0; i < Modbus.MemoryMap.MemoryMapDevice.IrisNinjaUst.FastSettings.Length; i++)
                {
                    // Copies as many entries as the IrisNinjaUst fast-settings table defines. Only
                    // setting id 21 is remapped: a raw value of 5 is stored as 4, and every other
                    // value passes through unchanged.
                    if (fs.Settings[i].IdUst == 21 && dev.FastSettings[i] == 5)//Стоит уставка "аварийный" t меняем ее на "Работа без реле ПС"
                        fs.Settings[i].Value = 4;
                    else
                        fs.Settings[i].Value = dev.FastSettings[i];
                }
                // записываем имя устройства, и субимя устройства через отдельные переменные
                int[] byteArray = { dev.FastSettings[12], dev.FastSettings[13], dev.FastSettings[14] };
                fs.btName_ = IrisConverter.Int32ArrToStr(byteArray, "CP866");
            }
            // Lets the settings model ask for authorization through the same dialog flow before it
            // acts.
            fs.authorization = NewEvetsAuthorization;
            fs.UpdateFuncSettings();

            return fs;
        }

        /// <summary>
        /// Thread body for one serial port. It opens the port once and probes each Modbus address
        /// from firstMbAddr to lastMbAddr in order. For example, firstMbAddr 1 and lastMbAddr 5
        /// means five probes, each waiting up to timeoutMs. Found devices are posted to the UI
        /// asynchronously, and the port is always closed in finally.
        /// </summary>
        void TryConnect(object obj)
        {
            if (this.IsStopFindDevice)//нет смысла смотреть дальше, поиск остановлен
            {
                return;
            }

            var inData = (SerialSearchParams)obj;
            ModbusClient mbClient = new ModbusClient();
            try
            {
                // The last argument 0 is passed where TryConnectNativeBle passes a Bluetooth
                // address, so a plain serial open is used here.
                if (mbClient.OpenComPort(inData.portName, inData.baudrate, inData.stopBit, inData.parity, 0))
                {
                    // Each address gets its own try, so one failed probe does not end the loop for
                    // the remaining addresses.
                    for (int indxAddr = inData.firstMbAddr; indxAddr <= inData.lastMbAddr; indxAddr++)
                    {
                        try // перехватчик исключений на тот случай если класс был закрыт
                        {
                            if (this.IsStopFindDevice)
                            {
                                break; //пользоователь остановил поиск. прерываем цикл
                            }
                            var dev = mbClient.IsDefinitionDevice(indxAddr, inData.portName, inData.baudrate, inData.stopBit, inData.parity, inData.timeoutMs);
                            // Checked again after the probe, because a probe can block for up to
                            // timeoutMs and the user may have stopped in the meantime. A device
                            // found after a stop is then not added.
                            if (this.IsStopFindDevice)
                            {
                                break; //пользоователь остановил поиск. прерываем цикл
                            }

                            if (dev is not null)
                            {
                                // Fast settings are built on this worker thread. Only the list
                                // insertion is marshalled to the UI.
                                var fs = GetFastSettings(dev) as FastSettingsModelView;
                                this.Dispatcher.BeginInvoke(() =>
                                {
                                    var devView = mainPageModelView.addDevicesData(DeviceFoundDisplayName.ForModbusFoundDevice(dev.Id, dev.Name), dev.AddrMb, dev.PortName, dev.Baudrate, dev.SerialNum, fs, dev.StopBit, dev.Parity, dev.Id);
                                    // preload exists only after addDevicesData creates the row
                                    // view, so it is linked inside the same UI callback.
                                    fs.preload = devView.preload;
                                });
                            }
                        }
                        catch (Exception)
                        {
                            // закрываем класс modbusTransport -> prtm.portWritePacket -> OnDataReceived -> portModbus.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even after a break or exception, so each port opened here is released
                // before the thread ends.
                mbClient.CloseComPort();
            }
        }



        private void FindDevices()
        {
            // Wired scan: Bluetooth serial ports are excluded, and the UI is reset at the end.
            FindDevices_(false, true);
        }
        private void FindDevice_Ble()
        {
            // Bluetooth scan: Bluetooth serial ports plus the native LE search. The UI reset is
            // done here explicitly with isBle true.
            FindDevices_(true, false);
            CompleteFindDevicesUi(true);
        }

        /// <summary>
        /// Kept so JoinNativeBleSearch can wait for the LE search after the serial threads finish.
        /// </summary>
        private Thread nativeBleSearchThread;

        private void StartNativeBleSearch()
        {
            // The LE search runs on its own background thread, in parallel with the Bluetooth
            // serial-port threads started by FindDevices_. Any exception is logged rather than
            // rethrown.
            nativeBleSearchThread = new Thread(() =>
            {
                try
                {
                    if (IsStopFindDevice)
                    {
                        BleLog("BLE поток не стартовал: поиск уже остановлен");
                        return;
                    }
                    FindNativeBleDevices();
                }
                catch (Exception ex)
                {
                    BleLog("BLE поток: " + ex.Message);
                }
            });
            nativeBleSearchThread.IsBackground = true;
            nativeBleSearchThread.Start();
        }

        /// <summary>
        /// Bluetooth LE search without a serial port: every LE device the system knows whose address
        /// belongs to an IRIS model is asked, each in its own thread, as the serial ports are.
        /// </summary>
        private void FindNativeBleDevices()
        {
            if (!IsNativeBleOs())
            {
                BleLog("BLE: система без Bluetooth LE");
                return;
            }
            // Blocks this background thread on the WinRT enumeration, using the query string and
            // properties from PairingWindow and association endpoints as the kind.
            var devices = Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(PairingWindow.AqsBle,
                PairingWindow.WatcherProperties, Windows.Devices.Enumeration.DeviceInformationKind.AssociationEndpoint)
                .GetAwaiter().GetResult();
            var threads = new List<Thread>();
            foreach (var info in devices)
            {
                if (IsStopFindDevice)
                    break;
                // Every enumerated device is logged. Only those whose address maps to a known
                // model name through GetIrisNameByMac get a probe thread.
                ulong mac = PairingWindow.GetMac(info);
                BleLog(string.Format("BLE найдено {0:X12} \"{1}\" подключено={2}", mac, info.Name,
                    BleProp(info, "System.Devices.Aep.IsConnected")));
                if (PairingWindow.PairingDeviceInfo.GetIrisNameByMac(mac) == null)
                    continue;
                var found = new NativeBleFound { Mac = mac, Name = info.Name };
                // Each match gets its own background thread, so slow connections do not delay the
                // others.
                var t = new Thread(() => TryConnectNativeBle(found)) { IsBackground = true };
                threads.Add(t);
                t.Start();
            }
            // Waits for all probe threads, so the caller's join on this thread means every LE
            // probe has ended.
            foreach (var t in threads)
                t.Join();
        }

        /// <summary>
        /// Clears the field before joining, so a later search starts with no stale thread
        /// reference. A thread that already ended is skipped.
        /// </summary>
        private void JoinNativeBleSearch()
        {
            var t = nativeBleSearchThread;
            nativeBleSearchThread = null;
            if (t != null && t.IsAlive)
                t.Join();
        }

        /// <summary>
        /// Shared scan for the wired and Bluetooth serial modes. It reads settings from the UI,
        /// starts one TryConnect thread per matching port, waits for all of them, and optionally
        /// resets the UI. Distinct removes repeated port names, so no port gets two threads.
        /// </summary>
        private void FindDevices_(bool IsBle, bool completeUi = true)
        {
            var allPorts = new List<string>(SerialPort.GetPortNames()).Distinct().ToList();
            short CurAddrMBFor = 0;
            int baudrate = 0;
            int parity = 0;
            int stopBit = 1;
            // Invoke is synchronous, so the locals hold the UI values before any thread starts.
            // The defaults are baudrate 0, parity 0 and one stop bit when a combo box has no
            // selection.
            this.Dispatcher.Invoke(() =>
            {
                CurAddrMBFor = Convert.ToInt16(this.TB_AddrModbus.Value);
                mainPageModelView.Clear();
                ComboBoxItem cbi = (ComboBoxItem)CB_BaudrateMB.SelectedValue;
                if (cbi != null)
                {
                    string cbiStr = cbi.Content.ToString();
                    baudrate = Convert.ToInt32(cbiStr);
                    // The baud index and address count are saved only when a baud rate is
                    // selected.
                    this.SetDataToReg(CB_BaudrateMB.SelectedIndex, CurAddrMBFor);
                }

                parity = CB_Parity.SelectedIndex;

                ComboBoxItem cbiStopBit = (ComboBoxItem)CB_StopBit.SelectedValue;
                if (cbiStopBit != null)
                {
                    string cbiStopBitPar = cbiStopBit.Content.ToString();
                    stopBit = Convert.ToInt32(cbiStopBitPar);
                }
            });

            // Started before the serial threads, so native LE and Bluetooth serial probes run at
            // the same time.
            if (IsBle)
                StartNativeBleSearch();

            serialFindThreads = new List<Thread>();
            try
            {
                // Refreshes which ports count as Bluetooth serial before IsBtSerialPort is asked
                // about each one.
                SerialTransport.UpdateBtSerialPortList();
                foreach (var port in allPorts)
                {
                    // Keeps a port only when its Bluetooth status matches the mode: Bluetooth
                    // serial ports for the Bluetooth scan, the rest for the wired scan.
                    if (IsBle == SerialTransport.IsBtSerialPort(port))
                    {
                        // The Bluetooth scan probes only address MB_ADDRESS_BLE, with a 1000 ms
                        // timeout. The wired scan probes addresses 1 up to the user's count, 250
                        // ms each. With a count of 10, a silent wired port costs about ten
                        // timeouts.
                        var searchParams = new SerialSearchParams
                        {
                            portName = port,
                            firstMbAddr = (IsBle) ? MB_ADDRESS_BLE : 1,
                            lastMbAddr = (IsBle) ? MB_ADDRESS_BLE : CurAddrMBFor,
                            baudrate = baudrate,
                            parity = parity,
                            stopBit = stopBit,
                            timeoutMs = (IsBle) ? 1000 : 250,
                        };

                        Thread findTread = new Thread(new ParameterizedThreadStart(TryConnect));
                        serialFindThreads.Add(findTread);
                        findTread.Start(searchParams);
                        // Starts are staggered by 30 ms per port.
                        Thread.Sleep(30);
                    }
                }

            }
            catch (Exception) { }
            // The thread list is built inside the try, so threads started before an exception are
            // still joined here.
            foreach (var thread in serialFindThreads)
                thread.Join();
            if (IsBle)
                JoinNativeBleSearch();
            if (completeUi)
                CompleteFindDevicesUi(IsBle);
        }

        /// <summary>
        /// Runs on the UI thread after a serial or Bluetooth scan. It marks the search idle,
        /// unchecks the toggle that ran and re-enables the other one, and hides the spinner.
        /// </summary>
        private void CompleteFindDevicesUi(bool isBle)
        {
            this.Dispatcher.Invoke(() =>
            {
                IsStopFindDevice = true;
                if (isBle)
                {
                    FindDeviceBle.IsChecked = false;
                    FindDevice.IsEnabled = true;
                }
                else
                {
                    FindDeviceBle.IsEnabled = true;
                    FindDevice.IsChecked = false;
                }
                waitPoisk.Visibility = Visibility.Hidden;
                LBDevicesList.IsEnabled = true;
            });
        }

        /// <summary>
        /// True on Windows major version 10 and above, or on major version 6. Any failure reading
        /// the version gives false.
        /// </summary>
        private static bool IsNativeBleOs()
        {
            try
            {
                return Environment.OSVersion.Version.Major >= 10
                    || Environment.OSVersion.Version.Major == 6;
            }
            catch { return false; }
        }

        /// <summary>
        /// Thread body for one LE device. It connects by Bluetooth address through the "BLE"
        /// pseudo-port with fixed link settings, queries address MB_ADDRESS_BLE with a 1000 ms
        /// timeout, and adds the device through the address-based addDevicesData overload. Every
        /// exit is logged, and the client is closed in finally.
        /// </summary>
        private void TryConnectNativeBle(NativeBleFound found)
        {
            var mbClient = new ModbusClient();
            try
            {
                BleLog(string.Format("BLE подключение {0:X12} \"{1}\"", found.Mac, found.Name));
                // The Bluetooth address travels in the last argument. The 115200 baud, one stop
                // bit and no parity are the values passed for every LE connection.
                if (!mbClient.OpenComPort("BLE", 115200, 1, 0, (long)found.Mac))
                {
                    BleLog(string.Format("BLE не подключился {0:X12}: {1}",
                        found.Mac, mbClient.LastBleConnectError ?? "причина не записана"));
                    return;
                }
                BleLog(string.Format("BLE канал {0:X12} {1}", found.Mac, mbClient.LastBleProfile ?? "?"));
                var dev = mbClient.IsDefinitionDevice(MB_ADDRESS_BLE, "BLE", 115200, 1, 0, 1000);
                // A stop during the query discards the result without logging.
                if (IsStopFindDevice)
                {
                    return;
                }
                if (dev == null)
                {
                    BleLog(string.Format("BLE нет ответа Modbus {0:X12} адрес {1}", found.Mac, MB_ADDRESS_BLE));
                    return;
                }
                var fs = GetFastSettings(dev);
                string bleName = found.Name;
                // The advertised name is preferred. The name decoded from the fast settings is
                // used only when the advertised name is empty.
                if (string.IsNullOrEmpty(bleName) && !string.IsNullOrEmpty(fs.btName_))
                    bleName = fs.btName_;
                var displayName = IRIS.Helpers.DeviceFoundDisplayName.ForModbusFoundDevice(dev.Id, dev.Name);
                BleLog(string.Format("BLE опознан {0:X12} id=0x{1:X} {2}", found.Mac, dev.Id, displayName));
                this.Dispatcher.BeginInvoke(() =>
                {
                    var devView = mainPageModelView.addDevicesData(
                        displayName,
                        dev.Id, dev.AddrMb, dev.SerialNum, (long)found.Mac, bleName, fs);
                    fs.preload = devView.preload;
                });
            }
            catch (Exception ex)
            {
                BleLog(string.Format("BLE опрос {0:X12}: {1}", found.Mac, ex.Message));
            }
            finally
            {
                mbClient.CloseComPort();
            }
        }
        /// <summary>
        /// Saves the wired-scan baud index and address count under a two-level key in the current
        /// user hive, creating each level if missing. Any registry error is ignored, and GetDataReg
        /// reads these values back.
        /// </summary>
        private void SetDataToReg(int idxSpeed, int countMb)
        {
            try
            {
                RegistryKey dkey = Registry.CurrentUser;
                RegistryKey pkey = dkey.OpenSubKey("PRIRONOR", true) ?? dkey.CreateSubKey("PRIRONOR", true);
                var hkey = pkey.OpenSubKey("KIWI", true) ?? pkey.CreateSubKey("KIWI", true);
                hkey.SetValue("IdxSpeed", idxSpeed);
                hkey.SetValue("CountMb", countMb);
            }
            catch { }

        }

        /// <summary>
        /// Same key as SetDataToReg, but with separate value names for the manual search. Stop bits
        /// are saved as the combo box index, not the bit count.
        /// </summary>
        private void SetDataToRegManul(int idxSpeed, int countMb, string comPort, int parity, int stopBit)
        {
            try
            {
                RegistryKey dkey = Registry.CurrentUser;
                RegistryKey pkey = dkey.OpenSubKey("PRIRONOR", true) ?? dkey.CreateSubKey("PRIRONOR", true);
                var hkey = pkey.OpenSubKey("KIWI", true) ?? pkey.CreateSubKey("KIWI", true);
                hkey.SetValue("IdxSpeedManual", idxSpeed);
                hkey.SetValue("CountMbManual", countMb);
                hkey.SetValue("ComPortManual", comPort);
                hkey.SetValue("ParityManual", parity);
                hkey.SetValue("StopBitManual", stopBit);
            }
            catch { }

        }

        /// <summary>
        /// Saves the packed IPv4 start address and the address count for the Ethernet search.
        /// </summary>
        private void SetDataToRegManulEth(int ip, int count)
        {
            try
            {
                RegistryKey dkey = Registry.CurrentUser;
                RegistryKey pkey = dkey.OpenSubKey("PRIRONOR", true) ?? dkey.CreateSubKey("PRIRONOR", true);
                var hkey = pkey.OpenSubKey("KIWI", true) ?? pkey.CreateSubKey("KIWI", true);
                hkey.SetValue("IpAddr", ip);
                hkey.SetValue("IpAddrCount", count);
            }
            catch { }

        }
        /// <summary>
        /// Each missing value keeps a default: baud index 6 and address 1 for both scans, and
        /// IsFindAuto off. The manual port, parity, stop bits and IP values stay unchanged when
        /// absent. A value that fails the int cast throws, the catch swallows it, and every control
        /// after it is left unchanged.
        /// </summary>
        private void GetDataReg()
        {
            //считываем записи их реестра
            //уставки найти устройства
            try
            {
                var hkey = Registry.CurrentUser.OpenSubKey("PRIRONOR")?.OpenSubKey("KIWI");
                var keyValue = hkey?.GetValue("IdxSpeed");
                if (keyValue != null)
                {
                    CB_BaudrateMB.SelectedIndex = (int)keyValue;
                }
                else
                {
                    CB_BaudrateMB.SelectedIndex = 6;
                }
                var keyValue2 = hkey?.GetValue("CountMb");
                if (keyValue2 != null)
                {
                    TB_AddrModbus.Value = (int)keyValue2;
                }
                else
                {
                    TB_AddrModbus.Value = 1;

                }

                var keyValue3 = hkey?.GetValue("IsFindAuto");
                if (keyValue3 != null)
                {
                    mainPageModelView.IsFindAuto = ((int)keyValue3) == 1;
                }
                else
                {
                    mainPageModelView.IsFindAuto = false;
                }

                //ручное подключение 

                var keyValue7 = hkey?.GetValue("IdxSpeedManual");
                if (keyValue7 != null)
                {
                    CB_ManualSpeed.SelectedIndex = (int)keyValue7;
                }
                else
                {
                    CB_ManualSpeed.SelectedIndex = 6;
                }
                var keyValue8 = hkey?.GetValue("CountMbManual");
                if (keyValue8 != null)
                {
                    NB_ManualAddr.Value = (int)keyValue8;
                }
                else
                {
                    NB_ManualAddr.Value = 1;

                }

                var keyValue9 = hkey?.GetValue("ComPortManual");
                if (keyValue9 != null)
                {
                    CB_ComPort.SelectedValue = keyValue9.ToString();
                }

                var keyValue10 = hkey?.GetValue("ParityManual");
                if (keyValue10 != null)
                {
                    CB_ManualParity.SelectedIndex = (int)keyValue10;
                }

                var keyValue11 = hkey?.GetValue("StopBitManual");
                if (keyValue11 != null)
                {
                    CB_ManualStopBit.SelectedIndex = (int)keyValue11;
                }

                var keyValue12 = hkey?.GetValue("IpAddr");
                if (keyValue12 != null)
                {
                    TB_IpAddr.Value = (int)keyValue12;
                }

                var keyValue13 = hkey?.GetValue("IpAddrCount");
                if (keyValue13 != null)
                {
                    TB_IpAddrCount.Value = (int)keyValue13;
                }

            }
            catch { }
        }

        /// <summary>
        /// Only the first added item is used, and its device id chooses the picture.
        /// </summary>
        private void LBDevicesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is DeviceModelView)
            {
                var id = ((DeviceModelView)e.AddedItems[0]).DeviceData.Id;
                SelectDeviced(id);
            }
        }

        /// <summary>
        /// Double-click on a found device. It stops searches, then tries ConnectIris up to three
        /// times with 500 ms pauses on the UI thread, and keeps the row disabled meanwhile.
        /// </summary>
        private void LBDevicesList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                (sender as Grid).IsEnabled = false;
                StopSearchThreads();
                for (int i = 0; i < 3; i++)
                {
                    if (ConnectIris(sender))
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
                (sender as Grid).IsEnabled = true;
            }
        }

        private void LBDevicesListOffline_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                ConnectIrisOffline(sender);
            }
        }

        /// <summary>
        /// Sets the picture and its margin for the known ids. The margin is reset first, so an
        /// unknown id keeps the previous image with a zero margin.
        /// </summary>
        private void SelectDeviced(uint id)
        {
            ImageIris.Margin = new Thickness(0, 0, 0, 0);
            switch (id)
            {
                case 26:
                    ImageIris.Source = new BitmapImage(new Uri("Resources/Images/ИРИС_ПР.png", UriKind.Relative));
                    ImageIris.Margin = new Thickness(0, 0, 0, 0);
                    break;
                case 28:
                    ImageIris.Source = new BitmapImage(new Uri("Resources/Images/NINDJA_3.png", UriKind.Relative));
                    ImageIris.Margin = new Thickness(0, 0, 0, 50);
                    break;
                case 29:
                    ImageIris.Source = new BitmapImage(new Uri("Resources/Images/iris120.png", UriKind.Relative));
                    ImageIris.Margin = new Thickness(0, 0, 0, 0);
                    break;
                case 33:
                    ImageIris.Source = new BitmapImage(new Uri("Resources/Images/irisDin.png", UriKind.Relative));
                    ImageIris.Margin = new Thickness(0, 0, 0, 0);
                    break;
                case 31:
                    ImageIris.Source = new BitmapImage(new Uri("Resources/Images/ИРИС_ПР.png", UriKind.Relative));
                    ImageIris.Margin = new Thickness(0, 0, 0, 0);
                    break;
                case 30:
                    ImageIris.Source = new BitmapImage(new Uri("Resources/Images/O2_Green.png", UriKind.Relative));
                    ImageIris.Margin = new Thickness(-100, 0, 0, 0);
                    break;
                case 35:
                    ImageIris.Source = new BitmapImage(new Uri("Resources/Images/irisSopt.png", UriKind.Relative));
                    ImageIris.Margin = new Thickness(0, 0, 0, 0);
                    break;
            }
        }

        private void Grid_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// The button is disabled only for the span of the synchronous ConnectIrisOffline call.
        /// </summary>
        private void ConnectIrisOffline_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            ConnectIrisOffline(sender);
            (sender as Button).IsEnabled = true;
        }

        /// <summary>
        /// Sets the stop flag and resets the serial link of the shared client, so that client is
        /// not left in a scan's state before a connect or write.
        /// </summary>
        private void StopSearchThreads()
        {
            IsStopFindDevice = true;
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)?.modbusTransport?.ResetSerial();
        }

        /// <summary>
        /// Makes sure the shared client has an open port for the given device before a fast-setting
        /// write. If the port is not already open after the reset, it makes up to six CheckDevice
        /// tries, 500 ms apart after the first, binding the port each time a check passes. The
        /// worst case adds 5 × 500 = 2500 ms of sleep plus the check times.
        /// </summary>
        private bool EnsureFastSettingPortOpen(DeviceDataModel item)
        {
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)?.modbusTransport?.ResetSerial();
            if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.SerialIsOpen())
                return true;
            for (int attempt = 0; attempt < 6; attempt++)
            {
                if (attempt > 0)
                    System.Threading.Thread.Sleep(500);
                // The check passes 0 where ConnectIris passes item.Mac, while SetHandlePort still
                // receives item.Mac.
                if (Global.modbusClient.CheckDevice(item.PortName, item.AddrMb, item.Baudrate,
                    item.StopBit, item.Parity, 0))
                {
                    Global.modbusClient.SetHandlePort(item.PortName, item.AddrMb, item.Baudrate, item.Mac, item.StopBit, item.Parity);
                    if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.SerialIsOpen())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Connect button: the same three tries with 500 ms pauses as the double-click path, with
        /// the button disabled meanwhile.
        /// </summary>
        private void ConnectIris_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            StopSearchThreads();
            for (int i = 0; i < 3; i++)
            {
                if (ConnectIris(sender))
                {
                    break;
                }
                Thread.Sleep(500);
            }
            (sender as Button).IsEnabled = true;
        }

        /// <summary>
        /// Opens a device page in offline mode with no port check. The row is found through the
        /// button's parent Grid or the clicked Grid's parent, which differs from ConnectIris's
        /// lookup, and the id chooses the page. An id outside the listed cases does nothing.
        /// </summary>
        private void ConnectIrisOffline(object sender)
        {
            // Set before navigation, so the page and its model views start in offline mode.
            BaseModelView.IsOffline = true;
            IsStopFindDevice = true;
            DeviceDataModel item = sender is Button ? ((DeviceModelView)((Grid)(sender as Button).Parent).DataContext).DeviceData
                : ((DeviceModelView)((Grid)(sender as Grid).Parent).DataContext).DeviceData;
            switch ((Modbus.ModbusClientNS.DeviceId)item.Id)
            {
                case Modbus.ModbusClientNS.DeviceId.ir120:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisPage(item, true);
                    break;
                case Modbus.ModbusClientNS.DeviceId.ir125:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisNinjaPage(item, true);
                    break;
                case Modbus.ModbusClientNS.DeviceId.irdin:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisDinPage(item, true);
                    break;
                case Modbus.ModbusClientNS.DeviceId.ir129:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIris120Page(item, true);
                    break;
                case Modbus.ModbusClientNS.DeviceId.ir306:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisBasePage(item, true);
                    break;
                case Modbus.ModbusClientNS.DeviceId.ir096:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisO2Page(item, true);
                    break;
                case Modbus.ModbusClientNS.DeviceId.irsopt:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisSoptPage(item, true);
                    break;

            }
        }



        /// <summary>
        /// Returns false only when CheckDevice fails, so the callers retry. On success it binds the
        /// shared client to the device's port and navigates by id. It also returns true for an id
        /// with no matching page.
        /// </summary>
        private bool ConnectIris(object sender)
        {

            BaseModelView.IsOffline = false;
            IsStopFindDevice = true;
            // Stops hardware-change watching, so plugging devices in while the device page is open
            // does not start searches. StartMaintPage restarts it.
            if (this._watcher != null)
            {
                this._watcher.Stop();
            }

            // A button's row is its parent StackPanel's DataContext. A double-clicked Grid carries
            // the DeviceModelView itself.
            DeviceDataModel item = sender is Button ? ((DeviceModelView)((StackPanel)(sender as Button).Parent).DataContext).DeviceData
                : ((DeviceModelView)(sender as Grid).DataContext).DeviceData;
            //Обнуляем опрос УСО. Если конечное устройство использует УСО - только так можно так переключиться)
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)?.modbusTransport?.ResetSerial();
            if (Global.modbusClient.CheckDevice(item.PortName, item.AddrMb, item.Baudrate, item.StopBit, item.Parity, item.Mac))
            {
                Global.modbusClient.SetHandlePort(item.PortName, item.AddrMb, item.Baudrate, item.Mac, item.StopBit, item.Parity);
                // Serial links get a 1000 ms pause after binding. The "BLE" pseudo-port goes
                // straight on.
                if (item.PortName != "BLE")
                {
                    Thread.Sleep(1000);
                }
            }
            else
            { return false; }

            switch ((Modbus.ModbusClientNS.DeviceId)item.Id)
            {
                case Modbus.ModbusClientNS.DeviceId.ir120:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisPage(item);
                    break;
                case Modbus.ModbusClientNS.DeviceId.ir125:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisNinjaPage(item);
                    break;
                case Modbus.ModbusClientNS.DeviceId.irdin:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisDinPage(item);
                    break;
                case Modbus.ModbusClientNS.DeviceId.ir129:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIris120Page(item);
                    break;
                case Modbus.ModbusClientNS.DeviceId.ir306:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisBasePage(item);
                    break;
                case Modbus.ModbusClientNS.DeviceId.ir096:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisO2Page(item);
                    break;
                case Modbus.ModbusClientNS.DeviceId.irsopt:
                    ((Application.Current.MainWindow as MainWindow))?.GoToIrisSoptPage(item);
                    break;
            }

            return true;
        }




        /// <summary>
        /// Only Enter commits a fast-setting text edit. Other keys are left to the TextBox.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            TextBox_UpdateFastSetting(sender);
            e.Handled = true;
        }


        /// <summary>
        /// Pushes the edited value to the model only when the device's port can be opened.
        /// Otherwise UpdateTarget puts the bound value back into the box, so the edit is dropped.
        /// </summary>
        private void TextBox_UpdateFastSetting(object sender)
        {
            StopSearchThreads();

            DeviceDataModel item = ((DeviceModelView)((StackPanel)(sender as TextBox).Parent).DataContext).DeviceData;
            var fsBind = (sender as Control).GetBindingExpression(TextBox.TextProperty);
            if (!EnsureFastSettingPortOpen(item))
            {
                fsBind.UpdateTarget();
                return;
            }
            fsBind.UpdateSource();
        }


        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This is a workaround for a ComboBox bug
            var combobox = (ComboBox)sender;
            var selectedIndex = combobox.SelectedIndex;
            // Runs only when an index is selected and the current SelectedItem is a different
            // object from Items at that index. It then reassigns SelectedItem to that entry.
            if (selectedIndex >= 0 && combobox.SelectedItem != null && combobox.SelectedItem != combobox.Items[selectedIndex])
                combobox.SelectedItem = combobox.Items[selectedIndex];
        }

        /// <summary>
        /// Enter in a fast-setting combo box binds the shared client to the row's device and moves
        /// focus to the next control. If the device check fails, focus stays.
        /// </summary>
        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            DeviceDataModel item = ((DeviceModelView)((StackPanel)(sender as ComboBox).Parent).DataContext).DeviceData;
            if (Global.modbusClient.CheckDevice(item.PortName, item.AddrMb, item.Baudrate, item.StopBit, item.Parity))
            {
                Global.modbusClient.SetHandlePort(item.PortName, item.AddrMb, item.Baudrate, item.Mac, item.StopBit, item.Parity);
                (e.OriginalSource as Control).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }


        private void FindDeviceManual_Checked(object sender, RoutedEventArgs e)
        {
            StartFindDeviceManual();
        }

        /// <summary>
        /// Manual serial search: a single probe of one address on one chosen port, through the
        /// shared Global.modbusClient rather than a private client. The settings are read and saved
        /// first. The probe is skipped if the search was stopped meanwhile, and the UI is reset in
        /// every case.
        /// </summary>
        private void FindDevManual()
        {
            short CurAddrMBFor = 0;
            int baudrate = 0;
            int parity = 0;
            int stopBit = 1;
            string comPort = "";
            this.Dispatcher.Invoke(() =>
            {
                CurAddrMBFor = Convert.ToInt16(this.NB_ManualAddr.Value);
                mainPageModelView.Clear();
                ComboBoxItem cbi = (ComboBoxItem)CB_ManualSpeed.SelectedValue;

                int cbiIndex = CB_ManualSpeed.SelectedIndex;

                if (cbi != null)
                {
                    string cbiStr = cbi.Content.ToString();
                    baudrate = Convert.ToInt32(cbiStr);
                }

                parity = CB_ManualParity.SelectedIndex;

                int stopBitIndex = 0;
                ComboBoxItem cbiStopBit = (ComboBoxItem)CB_ManualStopBit.SelectedValue;
                if (cbiStopBit != null)
                {
                    string cbiStopBitPar = cbiStopBit.Content.ToString();
                    stopBit = Convert.ToInt32(cbiStopBitPar);
                    stopBitIndex = CB_ManualStopBit.SelectedIndex;
                }

                // Takes only the "COMn" part of the combo box text, so extra text after the port
                // name is dropped.
                comPort = parseComPort(CB_ComPort.Text);
                // Stores the stop-bit index, not the bit count, so GetDataReg can restore the
                // selection.
                this.SetDataToRegManul(CB_ManualSpeed.SelectedIndex, CurAddrMBFor, comPort, parity, stopBitIndex);
            });
            if (!IsStopFindDevice)
            {
                try
                {
                    var dev = Global.modbusClient.CheckDeviceAndGetData(comPort, CurAddrMBFor, baudrate, stopBit, parity);
                    if (dev is not null)
                    {
                        var fs = GetFastSettings(dev) as FastSettingsModelView;
                        this.Dispatcher.Invoke(() =>
                        {
                            var devView = mainPageModelView.addDevicesData(DeviceFoundDisplayName.ForModbusFoundDevice(dev.Id, dev.Name), dev.AddrMb, dev.PortName, dev.Baudrate, dev.SerialNum, fs, stopBit, parity, dev.Id);
                            fs.preload = devView.preload;
                        });
                    }
                }
                catch (Exception)
                {
                }
            }
            this.Dispatcher.Invoke(() =>
            {
                IsStopFindDevice = true;
                FindDeviceManual.IsChecked = false;
                waitPoisk.Visibility = Visibility.Hidden;
                LBDevicesListManual.IsEnabled = true;
            });
        }


        /// <summary>
        /// Thread body for one IP address. It queries the device through a private client and adds
        /// it with fixed serial values: one stop bit and no parity.
        /// </summary>
        void TryConnectByIp(object obj)
        {
            if (this.IsStopFindDevice)//нет смысла смотреть дальше, поиск остановлен
            {
                return;
            }

            var inData = (MyIpAddr)obj;
            ModbusClient mbClient = new ModbusClient();
            try
            {
                var dev = mbClient.CheckDeviceAndGetDataEth(inData.IpStr, inData.Port);

                if (dev is not null)
                {
                    var fs = GetFastSettings(dev) as FastSettingsModelView;
                    this.Dispatcher.Invoke(() =>
                    {
                        var devView = mainPageModelView.addDevicesData(DeviceFoundDisplayName.ForModbusFoundDevice(dev.Id, dev.Name), dev.AddrMb, dev.PortName, dev.Baudrate, dev.SerialNum, fs, 1, 0, dev.Id);
                        fs.preload = devView.preload;
                    });
                }
            }
            catch (Exception)
            {
                // закрываем класс modbusTransport -> prtm.portWritePacket -> OnDataReceived -> portModbus.Dispose();
            }
        }

        /// <summary>
        /// Ethernet search: one thread per IPv4 address from the start address, on TCP port 502.
        /// Each address is a packed int whose last octet sits in the top byte.
        /// </summary>
        private void FindDevManualEth()
        {
            int ipValue = 0;
            int port = 502;
            int ipAddrCount = 1;
            this.Dispatcher.Invoke(() =>
            {
                ipValue = this.TB_IpAddr.Value;
                mainPageModelView.Clear();
                ipAddrCount = (int)this.TB_IpAddrCount.Value;
                this.SetDataToRegManulEth(ipValue, ipAddrCount);

            });

            // Limits the scan to the last octet's subnet. With a last octet of 250 and a count of
            // 10, only 256 − 250 = 6 addresses, 250 to 255, are probed.
            if (ipAddrCount > 256 - (ipValue >> 24 & 0xff)) // ограничиваем диапазон поиска текущей подсетью
            {
                ipAddrCount = 256 - (ipValue >> 24 & 0xff);
            }
            Thread[] findTread = new Thread[ipAddrCount];
            // Adding i << 24 steps the last octet by one for each thread. The loop stops creating
            // threads once the stop flag is set.
            for (int i = 0; i < ipAddrCount && !IsStopFindDevice; i++)
            {
                var searchParams = new MyIpAddr(ipValue + (i << 24), port);
                findTread[i] = new Thread(new ParameterizedThreadStart(TryConnectByIp));
                findTread[i].Start(searchParams);
                Thread.Sleep(10);
            }
            for (int i = 0; i < ipAddrCount; i++)
            {
                // Slots not started because of a stop are null and are skipped.
                if (findTread[i] != null)
                {
                    findTread[i].Join();
                }
            }

            this.Dispatcher.Invoke(() =>
            {
                IsStopFindDevice = true;
                FindDeviceManualEth.IsChecked = false;
                waitPoiskEth.Visibility = Visibility.Hidden;
                LBDevicesListManualEth.IsEnabled = true;
            });
        }

        /// <summary>
        /// Replaces the port list only when at least one port exists, so with no ports the old
        /// entries stay. The previous selected index is restored only if it is still in range. For
        /// example, index 2 with a new two-item list is not restored.
        /// </summary>
        public void UpdateListComPorts()
        {
            int selIndex = CB_ComPort.SelectedIndex;
            string[] serialports = SerialPort.GetPortNames();
            if (serialports.Length > 0)
            {
                CB_ComPort.Items.Clear();
                foreach (string portName in serialports)
                {
                    CB_ComPort.Items.Add(portName);
                }
                CB_ComPort.IsEnabled = true;
            }
            if (CB_ComPort.Items.Count > selIndex && selIndex >= 0)
                CB_ComPort.SelectedIndex = selIndex;
        }

        /// <summary>
        /// Bluetooth search toggle. Unchecking stops the search. Checking tries to switch the radio
        /// on, checks for known paired devices, falls back to a WMI query if the Windows Bluetooth
        /// API throws, and then starts the scan.
        /// </summary>
        [SuppressMessage("Usage", "VSTHRD200:Используйте для этого метода суффикс \"Async\"", Justification = "Existing event handler")]
        private async void FindDeviceBle_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as ToggleButton).IsChecked == false)
            {
                IsStopFindDevice = true;
                return;
            }

            bool hasIris = false;
            bool nativeBleAvailable = false;
            try
            {
                var enable = await EnableBle();
                // Reaching this line means the WinRT Bluetooth API is usable, even if the radio
                // could not be switched on.
                nativeBleAvailable = true;
                // True only when EnableBle returned false: for a null result, !null is null and ??
                // turns it into false.
                if (!enable ?? false)
                {
                    MessageBox.Show("Не удалось включить Bluetooth!");
                }
                hasIris = (await IsBleEnabledAndHasIrisAsync()) ?? false;
            }
            catch (Exception)
            {
                try
                {
                    //Проверяем есть ли доступное устройство. Для этого (опрашиваем все BTH/BTHLEDevice устройства).
                    var selector = new ManagementObjectSearcher("SELECT DeviceId FROM Win32_PnPEntity WHERE service='BthLEEnum'");
                    hasIris = selector.Get().Count > 0;

                }
                catch (Exception) { }
            }

            // The pairing prompt appears only when the native API was unavailable and the WMI
            // query also found nothing.
            if (!hasIris && !nativeBleAvailable)
            {
                MessageBox.Show("Перед первым подключением необходимо выполнить сопряжение Bluetooth устройства.");
                new PairingWindow().ShowDialog();
            }

            StartFindDeviceBle();
        }

        /// <summary>
        /// The one Modbus address probed over Bluetooth, both by the serial-port threads and by
        /// TryConnectNativeBle.
        /// </summary>
        private const int MB_ADDRESS_BLE = 248;
        static void BleLog(string message)
        {
            Logger.Info(message);
        }

        /// <summary>
        /// Reads one property from a device's property bag as text, or "?" when the info, the bag,
        /// the key or the value is missing.
        /// </summary>
        static string BleProp(Windows.Devices.Enumeration.DeviceInformation info, string key)
        {
            object value;
            if (info != null && info.Properties != null && info.Properties.TryGetValue(key, out value) && value != null)
                return value.ToString();
            return "?";
        }

        [SuppressMessage("Usage", "VSTHRD200:Используйте для этого метода суффикс \"Async\"", Justification = "Existing event handler")]
        public static async Task<bool?> EnableBle()
        {
            var adapter = await Windows.Devices.Bluetooth.BluetoothAdapter.GetDefaultAsync();
            if (adapter == null || !adapter.IsCentralRoleSupported) return false;

            var radios = await Windows.Devices.Radios.Radio.GetRadiosAsync();
            var bluetoothRadio = radios.FirstOrDefault(r => r.Kind == Windows.Devices.Radios.RadioKind.Bluetooth);
            if (bluetoothRadio == null) return false;

            await bluetoothRadio.SetStateAsync(Windows.Devices.Radios.RadioState.On);
            return bluetoothRadio.State == Windows.Devices.Radios.RadioState.On;
        }

        /// <summary>
        /// Проверяет что Bluetooth включен и среди сопряжённых устройств есть "IRIS"
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Usage", "VSTHRD200:Используйте для этого метода суффикс \"Async\"", Justification = "Existing event handler")]
        public static async Task<bool?> IsBleEnabledAndHasIrisAsync()
        {
            // The result of enabling is ignored here. Paired devices are listed either way.
            await EnableBle();
            var allDevices = await Windows.Devices.Enumeration.DeviceInformation
                .FindAllAsync(Windows.Devices.Bluetooth.BluetoothDevice.GetDeviceSelectorFromPairingState(true));

            int irisCount = 0;
            foreach (var di in allDevices)
            {
                // Takes the last 17 characters of the device id as the colon-separated address,
                // strips the colons and parses the twelve hex digits. Shorter ids are skipped, and
                // a failed parse leaves 0, which then goes to GetIrisNameByMac like any other
                // value.
                if (di.Id.Length < 17) continue;
                var macPart = di.Id.Substring(di.Id.Length - 17).Replace(":", "");
                ulong macValue = 0;
                ulong.TryParse(macPart, System.Globalization.NumberStyles.HexNumber,
                               System.Globalization.CultureInfo.InvariantCulture, out macValue);
                if (PairingWindow.PairingDeviceInfo.GetIrisNameByMac(macValue) != null)
                    irisCount++;
            }
            return irisCount > 0;
        }

        /// <summary>
        /// Per-thread input for TryConnect. The addresses are inclusive at both ends.
        /// </summary>
        private class SerialSearchParams
        {
            public string portName = "";
            public int firstMbAddr = 1; //По этому линку будем сканировать с этого адреса МБ 
            public int lastMbAddr = 1; //по этот адрес МБ 
            public int baudrate = 0;
            public int stopBit = 1;
            public int parity = 0;//четность: 0-без четности; 1-Odd четность; 2-Even четность; 3-отметка; 4-пробел
            /// <summary>
            /// Per-address reply wait in milliseconds. FindDevices_ sets 250 for wired ports and
            /// 1000 for Bluetooth ports.
            /// </summary>
            public int timeoutMs = 250;
        }
        /// <summary>
        /// Carries one LE device's address and advertised name into its probe thread.
        /// </summary>
        private class NativeBleFound
        {
            public ulong Mac;
            public string Name;
        }

        /// <summary>
        /// Replaced by FindDevices_ at the start of each serial scan and joined there before the UI
        /// is reset.
        /// </summary>
        private List<Thread> serialFindThreads = new List<Thread>();

        private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Binds the shared client only when focus arrives with the drop-down already open.
            if (!(sender as ComboBox).IsDropDownOpen) return;
            DeviceDataModel item = ((DeviceModelView)((StackPanel)(sender as ComboBox).Parent).DataContext).DeviceData;
            if (Global.modbusClient.CheckDevice(item.PortName, item.AddrMb, item.Baudrate, item.StopBit, item.Parity, item.Mac))
            {
                Global.modbusClient.SetHandlePort(item.PortName, item.AddrMb, item.Baudrate, item.Mac, item.StopBit, item.Parity);
            }
        }

        private string parseComPort(string text)
        {
            string pattern = @"(COM[0-9]+)"; // Регулярное выражение для сопоставления с COM портом
            // Returns the first "COM" plus digits match, or an empty string when there is none.
            // For example, "COM3 something" gives "COM3".
            return Regex.Match(text, pattern).Value;
        }

        private void FastSettingsComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Compares the runtime type name, so only rows whose DataContext is exactly
            // DeviceModelView rebind the port.
            if ((sender as ComboBox).DataContext.GetType().Name == "DeviceModelView") // Если контекст Дата устройства "Айрис", то происходит активация выпадающего списка и его обращения обрабатываем как быстрые уставки
            {
                DeviceDataModel item = ((DeviceModelView)(sender as ComboBox).DataContext).DeviceData;
                var port = Global.modbusClient.GetMemMap((DeviceId)item.Id)?.GetSerialPort();
                // Rebinds only when the memory map for this id has no port, its port is closed, or
                // its port is a different one. An open matching port is left as is.
                if (port is null || !port.IsOpen || port.PortName != item.PortName)
                {
                    Global.modbusClient.SetHandlePort(item.PortName, item.AddrMb, item.Baudrate, item.Mac, item.StopBit, item.Parity);
                }
            }
        }

        [SuppressMessage("Usage", "VSTHRD200:Используйте для этого метода суффикс \"Async\"", Justification = "Existing event handler")]
        private async void FindDeviceBlePairing_Click(object sender, RoutedEventArgs e)
        {
            bool? enable;
            try
            {
                enable = await EnableBle();
            }
            catch (Exception)
            {
                enable = false;
            }
            if (enable.Value)
            {
                new PairingWindow().ShowDialog();
            }
            else
            {
                MessageBox.Show("Не удалось включить Bluetooth!");
            }
        }

        /// <summary>
        /// Opens a fixed web page in the default browser. UseShellExecute is needed to open a URL
        /// this way.
        /// </summary>
        private void Click_Melissa(object sender, RoutedEventArgs e)
        {

            _ = Process.Start(new ProcessStartInfo("https://products.example/melissa/?utm_source=yandex&utm_medium=cpc&utm_campaign=konfigurator&utm_content=melissa&utm_term=mel") { UseShellExecute = true });
        }

        /// <summary>
        /// Opens another fixed web page the same way.
        /// </summary>
        private void Click_Kaktus(object sender, RoutedEventArgs e)
        {
            _ = Process.Start(new ProcessStartInfo("https://products.example/teplovisionnoe-rele-kaktus/?utm_source=yandex&utm_medium=cpc&utm_campaign=konfigurator&utm_content=kaktus&utm_term=kak") { UseShellExecute = true });
        }

        /// <summary>
        /// Opens a third fixed web page the same way.
        /// </summary>
        private void Click_Repey(object sender, RoutedEventArgs e)
        {
            _ = Process.Start(new ProcessStartInfo("https://products.example/repey/?utm_source=yandex&utm_medium=cpc&utm_campaign=konfigurator&utm_content=repey&utm_term=rep") { UseShellExecute = true });
        }

        /// <summary>
        /// Slides the banner in from the left over 800 ms, but only on the first load in this
        /// process and only if the user has not opted out. Otherwise it collapses it. With a width
        /// of 300, the start margin is −330 left and 330 right, so the banner starts fully
        /// off-screen.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Properties.Settings.Default.AdBannerNeverShow && isMainPageFirstLoaded)
            {
                // Выезжаем при первом открытие приложения
                double marginRightViewButtonWhideWindow = 30;
                ThicknessAnimation myThicknessAnimation = new ThicknessAnimation(new Thickness(
                    -this.AdvertisingBanner.ActualWidth - marginRightViewButtonWhideWindow, 0, this.AdvertisingBanner.ActualWidth + marginRightViewButtonWhideWindow, 0),
                    new Thickness(0, 0, 0, 0),
                    TimeSpan.FromMilliseconds(800));

                this.AdvertisingBanner.Animate(FrameworkElement.MarginProperty, myThicknessAnimation);
            }
            else
            {
                // Скрываем для вторых и последующих загрузок
                AdvertisingBanner.Visibility = Visibility.Collapsed;
            }
            // Cleared after the first load, so returning to this page later always hides the
            // banner.
            isMainPageFirstLoaded = false;
        }

        /// <summary>
        /// Slides the banner out over 500 ms using the same off-screen margin as the entrance,
        /// unless the never-show option was already saved.
        /// </summary>
        private void CloseBanner_Click(object sender, RoutedEventArgs e)
        {
            // Анимация закрытия только если баннер будет показан в следующий раз
            if (!Properties.Settings.Default.AdBannerNeverShow)
            {
                double marginRightViewButtonWhideWindow = 30;
                ThicknessAnimation myThicknessAnimation = new ThicknessAnimation(new Thickness(
                    0, 0, 0, 0),
                    new Thickness(-this.AdvertisingBanner.ActualWidth - marginRightViewButtonWhideWindow, 0, this.AdvertisingBanner.ActualWidth + marginRightViewButtonWhideWindow, 0),
                    TimeSpan.FromMilliseconds(500));

                this.AdvertisingBanner.Animate(FrameworkElement.MarginProperty, myThicknessAnimation);
            }

            // The checkbox state is saved at every close, so unticking it brings the banner back
            // on the next start.
            Properties.Settings.Default.AdBannerNeverShow = (bool)HideBannerCB.IsChecked;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Leaving a fast-setting box without pressing Enter reloads the bound value, so unsaved
        /// edits are discarded.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            (sender as Control).GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

    }
}
