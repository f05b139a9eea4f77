/*
 * Code-behind for a WPF page that shows one connected device across several tabs, with an
 * IrisModelView as its DataContext that every handler shares. The constructor gives the model view
 * two callbacks, one for a lost connection and one for authorization, and runs its update thread
 * only while the page is visible. An access level read from the memory map sets the write and
 * service flags, both after the login dialog and when SaveDataDev loads a device. Commands that
 * write to the device first call checkedPass, and several also call CanExitToMain. Oscillogram
 * downloads run on a BackgroundWorker that pauses the update thread, reads device files in blocks,
 * decompresses and parses them, and writes COMTRADE .cfg/.dat pairs. The last folder used is kept
 * in the current user's registry.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Controls;
using System.Windows.Data;
using Modbus.MemoryMap;
using TortaNex;
using Modbus.ModbusClientNS;
using IRIS.Model;
using IRIS.ModelView;
using IRIS.Controls;
using System.ComponentModel;
using System.Windows.Media.Animation;
using IRIS.Utilites;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Media;
using System.Linq;

namespace IRIS
{
    public partial class IrisView : Page
    {
        /// <summary>
        /// The worker for the current download. StartDownOscills replaces it on each run, the
        /// toggle handlers call CancelAsync on it, and DoWork polls its CancellationPending between
        /// blocks.
        /// </summary>
        private BackgroundWorker workerDownloadOscills;
        /// <summary>
        /// Set to true by DoWork on the worker thread and cleared by completeWork on the UI thread.
        /// CanExitToMain and both download toggles read it to refuse a second download or other
        /// device commands.
        /// </summary>
        private bool isLockmutexOscil;
        /// <summary>
        /// Loop counter of DoWork, compared with WorkParam.count; the list entry itself is located
        /// through WorkParam.offset.
        /// </summary>
        private uint curOsc;

        /// <summary>
        /// Stops the model view's update thread. The visibility handler in the constructor does the
        /// same when the page is hidden.
        /// </summary>
        public void CloseApp()
        {
            irisModelView.CloseThreadUpdate();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the twelve resource lookups
        /// happen when the page is created. Each key must exist in the application resources,
        /// because ToString is called on the result. Tab 6 shows one entry, picked at random.
        /// </summary>
        private List<string> Frazi = new List<string>
        {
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
            Application.Current.Resources["m_CoolThemePhrase12"].ToString()
        };

        private int[] listStartIcoBluetooth = new int[] { 0, 730, 845, 520, 970, 660, 660, 680 };

        /// <summary>
        /// One model view per page. It is constructed with the argument false, bound as DataContext
        /// in the constructor, and used by every handler below.
        /// </summary>
        private IrisModelView irisModelView { get; set; } = new IrisModelView(false);
        public IrisView()
        {
            InitializeComponent();

            // Passing true as handledEventsToo makes the handler run even after the inner DataGrid
            // or ListView scroll viewer has marked the wheel event handled. The handler resets
            // Handled so the event keeps bubbling to the outer scroll viewer.
            dg_mon1.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            dg_mon2.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            dg_mon3.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            lv_doPrim.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            lv_doSec.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            lv_oscPrim.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            lv_oscSec.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);


            // Connects the model view's callbacks. eventsSoptMb gets the lost-connection dialog,
            // EventAuthorization gets the login flow, and MUpdate is given this page.
            irisModelView.eventsSoptMb = NewEvets;
            irisModelView.EventAuthorization = NewEvetsAuthorization;
            irisModelView.MUpdate.userControl = this;
            this.DataContext = irisModelView;
            // The update thread runs only while the page is visible. Hiding the page, for example
            // when navigating away, closes it, and showing the page again starts it.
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
        }

        private void OnVerticalScrollEventHandled(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false; // allow both inner and containing ScrollViewers to handle MouseWheel
        }
        /// <summary>
        /// May be called off the UI thread, so the dialog is shown through Dispatcher.Invoke.
        /// Invoke is synchronous, so sost already holds the lambda's assignment at the return. If
        /// the dialog returns true, the app goes to the main page and SM_Ok is returned. Otherwise
        /// SM_Repeat is returned.
        /// </summary>
        private SostMessage NewEvets()
        {
            SostMessage sost = SostMessage.SM_Ok;
            this.Dispatcher.Invoke(() =>
            {
                bool isRpt = MessageWindow.ShowDialogMessageDisconnect("Потеря связи с устройством", "Предупреждение");
                if (isRpt)
                {
                    (Application.Current.MainWindow as MainWindow).GoToMainPage(true);
                }
                else
                {
                    sost = SostMessage.SM_Repeat;
                }
            });
            return sost;
        }

        /// <summary>
        /// Public entry point for the private login flow. It returns false if the user cancelled or
        /// the device still reports level 0.
        /// </summary>
        public bool NewEvetsAuthorizationEvent()
        {
            return NewEvetsAuthorization();
        }

        public void StartUpdateThread()
        {
            irisModelView.StartUpdateThread();
        }

        public void CloseUpdateThread()
        {
            irisModelView.CloseThreadUpdate();
        }
        

        /// <summary>
        /// Offline, no dialog is shown: the flags for level 1 are set, except that IsWriteSystemUst
        /// is left as it was, and Global.UD becomes 1. Online, the access level is read before and
        /// after the dialog. A level of 0 after the dialog returns false. The "wrong password"
        /// message appears only when the level was already 0 before the dialog. Example: before 0,
        /// a wrong password, after 0 gives the message and false. Cancel returns false and changes
        /// neither the flags nor Global.UD.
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
            this.Dispatcher.Invoke(() =>
            {
                // The level before the dialog is kept only to decide whether the wrong-password
                // message is shown.
                var access = Global.modbusClient.GetMemMap().GetAccess() ?? 0;
                var log = AuthorizationWindow.ShowDialogAuthorization();
                if (log != "Cancel")
                {
                    var access1 = Global.modbusClient.GetMemMap().GetAccess() ?? 0;
                    // A level of 0 after a dialog that was not cancelled still falls through to
                    // the switch below, so the flags are set to the level-0 values as well as res
                    // being false.
                    if (access1 == 0)
                    {
                        if (access == access1)
                        {
                            MessageWindow.ShowDialogMessage("Пароль не верен", "Предупреждение");
                        }

                        res = false;
                    }

                    Global.UD = access1;
                    // Levels 0 to 3 set growing rights, and 3 enables service mode. Level 1 clears
                    // IsWriteSystemUst. Other values change no flags but are still
                    // stored in Global.UD.
                    switch (access1)
                    {
                        case 0:
                        {
                            irisModelView.IsWriteUst = false;
                            irisModelView.IsWriteSystemUst = false;
                            irisModelView.IsWriteCalibr = false;
                            irisModelView.IsServiceMode = false;
                            break;
                        }
                        case 1:
                        {
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = false;
                            irisModelView.IsWriteCalibr = false;
                            irisModelView.IsServiceMode = false;
                            break;
                        }
                        case 2:
                        {
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = true;
                            irisModelView.IsWriteCalibr = true;
                            irisModelView.IsServiceMode = false;
                            break;
                        }
                        case 3:
                        {
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = true;
                            irisModelView.IsWriteCalibr = true;
                            irisModelView.IsServiceMode = true;
                            break;
                        }
                    }
                }
                else
                {
                    //информируем ассинхронный делегат, что не авторизовались, надо уходить с программы
                    res = false;
                }
            });
            return res;
        }

        /// <summary>
        /// Prompts only when the current level reads 0. A missing client or memory map also counts
        /// as 0 through the null-coalescing operator. With any non-zero level it returns true
        /// without a dialog. Every device command on this page that needs rights calls it first.
        /// </summary>
        private bool checkedPass()
        {
            if ((Global.modbusClient?.GetMemMap()?.GetAccess() ?? 0) == 0)
            {
                if (!NewEvetsAuthorization())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// While a download holds the lock, this shows a warning and returns false. Callers abort
        /// on false.
        /// </summary>
        public bool CanExitToMain()
        {
            if (isLockmutexOscil)
            {
                MessageWindow.ShowDialogMessage("Я не могу в настоящее время выполнить данную операцию, я пишу осциллограммы!", "Предупреждение");
            }

            return !isLockmutexOscil;
        }

        /// <summary>
        /// Resets the model view, returns the tab control to index 1 and sets prev and curr to 1.
        /// The next tab change then animates as a move away from tab 1.
        /// </summary>
        public void ResetDataDev() //This method is called when exiting the current device.
        {
            irisModelView.ResetAllModelView();
            TC_main.SelectedIndex = 1;
            curr = 1;
            prev = 1;
        }

        //Метод вызывается когда записана конфигурция, считана и мы хотим перейти в другой режим.
        public void SaveDataDev(object deviceData, bool isOfflineMode = false)
        {
            // The explicit cast throws for an object of another type. Only null reaches the return
            // below.
            DeviceDataModel ddd = (DeviceDataModel) deviceData; //object to DeviceDataModel
            if (ddd == null)
            {
                return;
            }
            // Treated as offline: device data and update settings are loaded, and the method
            // returns before the version checks, the ReinitSettings calls and the access-flag
            // switch.
            if (ddd.AddrMb == 249) //OFFLINE MODE
            {
                irisModelView.SetDeviceData(ddd);

                irisModelView.MUpdate.UpdateSettings();
                irisModelView.IsHaveUpdate = true;
                return;
            }

            // Pauses the model view's first update loop while the identity, version and setpoint
            // data are read. The flag is cleared again at the end of the method.
            irisModelView.IsPauseThreadUpdate1 = true;
            if (!isOfflineMode)
            {
                // The serial number is read from the device only when IsNotBle is false. Otherwise
                // the value already in ddd is kept.
                if (!ddd.IsNotBle)
                {
                    ddd.SerialNum = Global.modbusClient.GetMemMap().GetSerialNum();
                }
                irisModelView.SetDeviceData(ddd);

                irisModelView.M1.SetDTProductionDevice(Global.modbusClient.GetMemMap().GetDateTimeProductionDevice());
                irisModelView.M1.SetDTProductionPO(Global.modbusClient.GetMemMap().GetDateTimeProductionPO());
                irisModelView.M1.VershionPo = Global.modbusClient.GetMemMap().GetVersionPO();
                irisModelView.M1.VershionBle = Global.modbusClient.GetMemMap().GetVersionBLE();
                //если в версии прошивки есть точка, то идет разбор
                string[] Temp_Store = irisModelView.M1.VershionPo.Split(new char[] {'.'});
                // The last dot-separated part of the PO version is taken as a build number.
                // Example: "1.0.5.1064" gives 1064. A string with no dot is parsed whole, and a
                // part that doesn't parse leaves 0.
                int ver_store_po = 0;
                int.TryParse(Temp_Store[Temp_Store.Length-1], out ver_store_po);

                string[] Temp_Store_ble = irisModelView.M1.VershionBle.Split(new char[] { '.' });
                int ver_store_ble = 0;
                int.TryParse(Temp_Store_ble[Temp_Store_ble.Length - 1], out ver_store_ble);

                Global.IsNewVer105 = irisModelView.M1.VershionPo.CompareTo("1.0.6.0") >= 0 || ver_store_po >= 991;
                
                // Updating needs both builds: PO at least 1064 and BLE at least 1046. Example: PO
                // 1064 with BLE 1045 gives false. The technical-accounting reset needs PO build
                // 1106, and IsHaveVer937 needs a build strictly above 937.
                irisModelView.IsHaveUpdate = ver_store_po >= 1064 && ver_store_ble >= 1046;
                irisModelView.IsHaveResetTech = ver_store_po >= 1106;
                irisModelView.IsHaveVer937 = ver_store_po > 937;
            }

            else
            {
                // In offline mode the update feature is always offered, and an open serial port is
                // reset.
                irisModelView.IsHaveUpdate = true;
                if (Global.modbusClient?.GetMemMap()?.modbusTransport.SerialIsOpen() ?? false)
                {
                    Global.modbusClient?.GetMemMap().modbusTransport.ResetSerial();
                }
            }

            // Offline mode always uses the new layout so that the memory map is initialised for
            // it.
            if (isOfflineMode)
            {
                Global.IsNewVer105 = true; //for init memory map 
            }
            // The output control (word 155) is read only on the new layout.
            DoUprPanel.Visibility = Global.IsNewVer105 ? Visibility.Visible : Visibility.Collapsed;
            // These run after IsNewVer105 and the panel visibility have been settled for this
            // device.
            irisModelView.M4.ReinitSettings();
            irisModelView.M5.ReinitSettings();
            irisModelView.M2.ReinitSettings();

            if (isOfflineMode)
            {

                // Offline, the setpoints are initialised synchronously with true. Online,
                // InitValueUst(false) is queued through the delegate's BeginInvoke and runs on
                // another thread while this method continues.
                irisModelView.InitValueUst(true);
            }
            else
            {

                new IrisModelView.dEvent1(irisModelView.InitValueUst).BeginInvoke(false,null,null);
            }

            // With no access level reported, offline mode gets level 1 and online mode gets 0.
            // Like the login dialog, level 1 clears IsWriteSystemUst; unlike it, level 2 keeps it
            // false.
            byte? access = Global.modbusClient?.GetMemMap()?.GetAccess() ?? (byte?) (isOfflineMode ? 1 : 0);
            // Because of the fallback on the previous line, access always has a value here.
            // Global.UD is therefore set in both modes.
            Global.UD = access.Value;
            if (access != null)
            {
                switch (access)
                {
                    case 0:
                    {
                        irisModelView.IsWriteUst = false;
                        irisModelView.IsWriteSystemUst = false;
                        irisModelView.IsWriteCalibr = false;
                        irisModelView.IsServiceMode = false;
                        break;
                    }
                    case 1:
                    {
                        irisModelView.IsWriteUst = true;
                        irisModelView.IsWriteSystemUst = false;
                        irisModelView.IsWriteCalibr = false;
                        irisModelView.IsServiceMode = false;
                        break;
                    }
                    case 2:
                    {
                        irisModelView.IsWriteUst = true;
                        irisModelView.IsWriteSystemUst = false;
                        irisModelView.IsWriteCalibr = true;
                        irisModelView.IsServiceMode = false;
                        break;
                    }
                    case 3:
                    {
                        irisModelView.IsWriteUst = true;
                        irisModelView.IsWriteSystemUst = true;
                        irisModelView.IsWriteCalibr = true;
                        irisModelView.IsServiceMode = true;
                        break;
                    }
                }
            }

            // Resumes the first update loop paused at the start of the online and offline-flag
            // paths.
            irisModelView.IsPauseThreadUpdate1 = false;
        }

        /// <summary>
        /// Fades gridTab1 from opacity 1 to 0, with 1000 passed as the duration argument of the
        /// Animate extension.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            gridTab1.Animate(OpacityProperty, 1d, 0d, 1000);
        }

        /// <summary>
        /// Index 0, 1 or 2 sets yellow, yellow-green or red. Any other index, including -1 for a
        /// cleared selection, leaves the background unchanged. A null border is ignored.
        /// </summary>
        private void EditColorBord(ref Border bord, int idxColor)
        {
            if (bord == null)
            {
                return;
            }

            if (idxColor == 0)
            {
                bord.Background = Brushes.Yellow;
            }

            if (idxColor == 1)
            {
                bord.Background = Brushes.YellowGreen;
            }

            if (idxColor == 2)
            {
                bord.Background = Brushes.Red;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u1, idxColor);

            var combo = (ComboBox)sender;

            // Reassigns the item at SelectedIndex if SelectedItem points elsewhere. Index 0, 1 or
            // 2 sets yellow, yellow-green or red on the linked border.
            // A cleared selection (-1) skips the reselect.
            if (idxColor >= 0 && combo.SelectedItem != combo.Items[idxColor])
            {
                combo.SelectedItem = combo.Items[idxColor];
            }
        }

        /// <summary>
        /// The same reselect and coloring as ComboBox_SelectionChanged, applied to border u3.
        /// </summary>
        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u3, idxColor);

            var combo = (ComboBox)sender;

            if (idxColor >= 0 && combo.SelectedItem != combo.Items[idxColor])
            {
                combo.SelectedItem = combo.Items[idxColor];
            }
        }

        /// <summary>
        /// The same reselect and coloring, applied to border u2.
        /// </summary>
        private void ComboBox_SelectionChanged_2(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u2, idxColor);

            var combo = (ComboBox)sender;

            if (idxColor >= 0 && combo.SelectedItem != combo.Items[idxColor])
            {
                combo.SelectedItem = combo.Items[idxColor];
            }
        }
        /// <summary>
        /// The same reselect and coloring, applied to border u4.
        /// </summary>
        private void ComboBox_SelectionChanged_U4(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u4, idxColor);

            var combo = (ComboBox)sender;

            if (idxColor >= 0 && combo.SelectedItem != combo.Items[idxColor])
            {
                combo.SelectedItem = combo.Items[idxColor];
            }
        }
        /// <summary>
        /// The same reselect and coloring, applied to border u5.
        /// </summary>
        private void ComboBox_SelectionChanged_U5(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u5, idxColor);

            var combo = (ComboBox)sender;

            if (idxColor >= 0 && combo.SelectedItem != combo.Items[idxColor])
            {
                combo.SelectedItem = combo.Items[idxColor];
            }
        }

        /// <summary>
        /// The same reselect and coloring, applied to border I1.
        /// </summary>
        private void CBI1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref I1, idxColor);

            var combo = (ComboBox)sender;

            if (idxColor >= 0 && combo.SelectedItem != combo.Items[idxColor])
            {
                combo.SelectedItem = combo.Items[idxColor];
            }
        }
        /// <summary>
        /// The same reselect and coloring, applied to border I3.
        /// </summary>
        private void CBI3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref I3, idxColor);

            var combo = (ComboBox)sender;

            if (idxColor >= 0 && combo.SelectedItem != combo.Items[idxColor])
            {
                combo.SelectedItem = combo.Items[idxColor];
            }
        }
        /// <summary>
        /// The same reselect and coloring, applied to border I2.
        /// </summary>
        private void CBI2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref I2, idxColor);

            var combo = (ComboBox)sender;

            if (idxColor >= 0 && combo.SelectedItem != combo.Items[idxColor])
            {
                combo.SelectedItem = combo.Items[idxColor];
            }
        }

        /// <summary>
        /// Saves the device settings to the PC, starting from the last folder stored in the
        /// registry, which may be null. It does nothing offline or while a download is running.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (irisModelView.IsOffline)
            {
                return;
            }

            if (!CanExitToMain())
            {
                return;
            }

            irisModelView.SaveSettingsToPK(GetPathReg());
        }

        /// <summary>
        /// The checks run in this order: offline, download lock, then rights. A null from
        /// LoadSettings ends the method with nothing sent to the device.
        /// </summary>
        private void LoadSettings_Click(object sender, RoutedEventArgs e)
        {
            if (irisModelView.IsOffline)
            {
                return;
            }

            if (!CanExitToMain())
            {
                return;
            }

            if (!checkedPass())
            {
                MessageWindow.ShowDialogMessage("Не удалось загрузить уставки, недостаточно прав доступа", "Предупреждение");
                return;
            }

            int[] set = irisModelView.LoadSettings(GetPathReg());
            if (set == null)
            {
                return;
            }
            // The setter is chosen by firmware layout: the old layout, the new layout without
            // update support, or the new layout of build 1064 and later.
            if (!Global.IsNewVer105)
            {
                Global.modbusClient.GetMemMap().SetSettings(set, true);
            }
            else if (!irisModelView.IsHaveUpdate)
            {
                Global.modbusClient.GetMemMap().SetSettingsNew(set, true);
            }
            else
            {
                Global.modbusClient.GetMemMap().SetSettingsNew1064(set, true);
            }

            //Нужно для применения настроек связи для нового МК!!!!
            if (!Global.modbusClient.GetMemMap().checkIsFirmware())
            {
                if (Global.modbusClient.GetMemMap().modbusTransport.SerialIsOpen())
                {
                    Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();
                }

                if(Global.modbusClient.CheckDevice(irisModelView.DeviceData.PortName, irisModelView.DeviceData.AddrMb, set[104], set[106], set[105]))
                    Global.modbusClient.SetHandlePort(irisModelView.DeviceData.PortName, irisModelView.DeviceData.AddrMb,
                        Utils.CodeToBaudrate(set[104]), irisModelView.DeviceData.Mac, set[106],
                        set[105]);
            }

            var tmp = irisModelView;
            // Re-reads the setpoints on the UI thread so the view shows what was just written.
            tmp.InitValueUst(false);
        }

        /// <summary>
        /// Maps the tab index to its root grid, with 7 being the update tab. Any other index, for
        /// example 0, returns a new empty Grid.
        /// </summary>
        private Grid GetGridTabItem(int idx)
        {
            Grid grid = new Grid();
            switch (idx)
            {
                case 1: grid = gridTab1; break;
                case 2: grid = gridTab2; break;
                case 3: grid = gridTab3; break;
                case 4: grid = gridTab4; break;
                case 5: grid = gridTab5; break;
                case 6: grid = gridTab6; break;
                case 7: grid = gridTabUpdate; break;
            }
            return grid;
        }

        /// <summary>
        /// Uses the laid-out width of the tab's inner content. A width of 0, for example before the
        /// tab has been rendered, falls back to an estimate from the column definitions.
        /// </summary>
        private int GetGridTabItemSize(int idx)
        {
            Grid grid = new Grid();
            switch (idx)
            {
                case 1: grid = InfoIrisImage; break;
                case 2: grid = gridTab2Data; break;
                case 3: grid = gridTab3Data; break;
                case 4: grid = gridTab4Data; break;
                case 5: grid = gridTab5Data; break;
                case 6: grid = gridTab6Data; break;
                case 7: grid = gridTabUpdateData; break;
            }
            if ((int)grid.ActualWidth == 0)
                return GetGridTabItemSize1(idx);
            return (int)grid.ActualWidth;
        }

        /// <summary>
        /// For tab 3 the content width is returned as it is. For the other tabs the width is
        /// estimated from all columns except the last, as a share of all column widths, scaled to
        /// the tab control's width minus 70. Example: columns 300 and 100 in a 870-wide control
        /// give 300 / 400 × 800 = 600. An unknown index gives 0.
        /// </summary>
        private int GetGridTabItemSize1(int idx)
        {
            Grid grid = new Grid();
            switch (idx)
            {
                case 1: grid = gridTab1; break;
                case 2: grid = gridTab2; break;
                case 3: return (int)gridTab3Data.ActualWidth;
                case 4: grid = gridTab4; break;
                case 5: grid = gridTab5; break;
                case 6: grid = gridTab6; break;
                case 7: grid = gridTabUpdate; break;
                default: return 0;
            }
            //рассчет ширины таба
            int cntCol = grid.ColumnDefinitions.Count();
            int sizeElements = 0;
            for (int i = 0; i < cntCol - 1; i++)
            {
                sizeElements += (int)grid.ColumnDefinitions.ElementAt(i).Width.Value;
            }
            sizeElements = (int)(sizeElements / (double)(sizeElements + (int)grid.ColumnDefinitions.ElementAt(cntCol - 1).Width.Value) * (TC_main.ActualWidth - 70));
            return sizeElements;
        }


        /// <summary>
        /// Slides IrisImage in from a margin of (0, 200, 200, 200) to zero over 300 ms, fades it
        /// from 0.1 to 1, and clears the shadow copy left by a tab change.
        /// </summary>
        public void TabItem_Loaded()
        {
            var animation = new ThicknessAnimation(
                new Thickness(0, 200, 200, 200),
                new Thickness(),
                new Duration(new TimeSpan(0, 0, 0, 0,   300)));
            IrisImage.Animate(FrameworkElement.MarginProperty, animation);

            IrisImage.Animate(UIElement.OpacityProperty, 0.1, 1d, 500);
            irisModelView.ShadowVisual = null;
        }

        private void TabItem_Loaded(object sender, RoutedEventArgs e)
        {
            TabItem_Loaded();
        }

        /// <summary>
        /// After the rights check, calls SetDo(0, false) on the memory map. Button_PreviewMouseDown
        /// does the same on a left press.
        /// </summary>
        private void Btn_ResetDV_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
            {
                return;
            }

            Global.modbusClient.GetMemMap()?.SetDo(0, false);
        }

        private void Btn_TestDiods_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
            {
                return;
            }

            Global.modbusClient.GetMemMap()?.SetTestDiods();
        }

        /// <summary>
        /// Sends the PC's current local time and time zone, then reads the device time back so the
        /// view shows the result.
        /// </summary>
        private void Btn_SyncTime_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
            {
                return;
            }

            var time = DateTime.Now;
            var zone = TimeZoneInfo.Local;
            Global.modbusClient.GetMemMap().SynchTime(time, zone);
            Global.modbusClient.GetMemMap().ReadTime();
        }

        /// <summary>
        /// Enter moves focus to the next control in tab order instead of being typed into the box.
        /// </summary>
        private void TB_EnterKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var focusedElement = e.OriginalSource as Control;
                focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Calls PuskOscill on the memory map after the rights check and the download-lock check.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
            {
                return;
            }

            if (!CanExitToMain())
            {
                return;
            }

            Global.modbusClient.GetMemMap().PuskOscill();
        }

        /// <summary>
        /// Deletes every recording on the device after confirmation. countTryUpdate is set to 12 on
        /// the model view afterward.
        /// </summary>
        private void BT_DeleteOscill_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
            {
                return;
            }

            if (!CanExitToMain())
            {
                return;
            }

            if (MessageWindow.ShowDialogMessageYesNo("Продолжить удаление всех осциллограмм?", "Информация"))
            {
                Global.modbusClient.GetMemMap().DeleteAllOscill();
                irisModelView.countTryUpdate = 12;
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// prev is the tab shown before the current change, and curr is the newly selected tab.
        /// Both start at 1, matching ResetDataDev.
        /// </summary>
        private int prev = 1;
        private int curr = 1;

        /// <summary>
        /// A selection that leaves the tab index unchanged, or clears it to -1, returns early. This
        /// covers any SelectionChanged that reaches this handler without moving the tab. Otherwise
        /// the leaving tab's grid becomes the shadow visual, and the new tab's image slides in by
        /// the width difference. Example: widths of 800 for prev and 600 for curr start the image
        /// at X = 200 and animate it to 0.
        /// </summary>
        private void _menuTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabContr = sender as TabControl;
            curr = tabContr.SelectedIndex;

            if (curr == prev || curr<0)
            {
                return;
            }
            irisModelView.ShadowVisual = GetGridTabItem(prev);

            var tab = GetGridTabItem(curr);
            Control bl = new System.Windows.Controls.Control(); ;
            switch (curr)
            {
                case 2: bl = NiceImage2; break;
                case 3: bl = NiceImage3; break;
                case 4: bl = NiceImage4; break;
                case 5: bl = NiceImage5; break;
                case 6: bl = NiceImage6; break;
                case 7: bl = NiceImageUpdate; break;
            }
            // Tab 1 always slides its image from X = 1000 and fades it in. The other tabs use the
            // width-based slide and a short fade from 0.4.
            if (curr == 1)
            {
                InfoIrisImage.AnimateTransform(TranslateTransform.XProperty, 1000, 0, 500);
                InfoIrisImage.Animate(UIElement.OpacityProperty, 0.1, 1d, 500);
            }

            else
            {
                bl.AnimateTransform(TranslateTransform.XProperty, GetGridTabItemSize(prev) - GetGridTabItemSize(curr), 0, 500);
                tab.Animate(UIElement.OpacityProperty, 0.4, 1d, 150);
            }

            if (prev == 3 && curr == 4)
            {
                var animation = new ThicknessAnimation(
                    new Thickness(0, 400, 600, -600),
                    new Thickness(),
                    new Duration(new TimeSpan(0, 0, 0, 0,   300)));

                animElement_m4.Animate(FrameworkElement.MarginProperty, animation);
            }

            if (curr == 6)
            {
                Random random = new Random();
                m_CoolThemePhrase.Text = Frazi[random.Next(Frazi.Count)];
            }

            // Leaving tab 6 with pending setpoint changes offers a device restart. The pending
            // flag is cleared whatever the answer.
            if (prev == 6 && irisModelView.IsNeedApplySettings)
            {
                if (MessageWindow.ShowDialogMessageYesNo(
                        "Уставки были изменены и будут применены после перезагрузки устройства. Перезагрузить сейчас?", "Предупреждение"))
                {
                    Global.modbusClient.GetMemMap().RestartDevice();
                }

                irisModelView.IsNeedApplySettings = false;
            }

            prev = curr;
           
            // The model view is told which tab is active. IsNewActiveModel marks the change for
            // it. Marking the event handled stops it from bubbling further.
            irisModelView.ActiveModel = curr;
            irisModelView.IsNewActiveModel = true;
            e.Handled = true;
        }

        /// <summary>
        /// Download toggle for one recording. Unchecking it during a download cancels that
        /// download. Checking it while another download runs unchecks it again and does nothing.
        /// The existence check uses .cfg because the output is written as the chosen name plus .cfg
        /// and .dat.
        /// </summary>
        private void DownloadsOsc_Click(object sender, RoutedEventArgs e)
        {
            if (isLockmutexOscil && (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == false)
            {
                workerDownloadOscills?.CancelAsync();
                return;
            }

            if (isLockmutexOscil && (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == true)
            {
                (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
            }

            if (isLockmutexOscil)
            {
                return;
            }

            var window = new System.Windows.Forms.SaveFileDialog();
            string path = GetPathReg();
            window.InitialDirectory = path == null ? "c:\\" : path;
            window.FileName = ((M5_Oscill)(sender as System.Windows.Controls.Primitives.ToggleButton).DataContext).NameOscForPk;

            window.Filter = "All files (*.*)|*.*|Osc file (*)|*";
            window.FilterIndex = 2;
            window.RestoreDirectory = true;
            if (window.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (File.Exists(window.FileName + ".cfg"))
                {
                    if (!MessageWindow.ShowDialogMessageYesNo("Такой файл уже существует. Перезаписать файл?", "Предупреждение"))
                    {
                        (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
                        return;
                    }
                }
                string idosc = Path.GetFileName(window.FileName);
                string pathFolder = Path.GetDirectoryName(window.FileName);
                SetPathToReg(pathFolder);
                // IdxOsc is passed as the 1-based list position and count is 1. The name chosen in
                // the dialog replaces NameOscForPk for the output file.
                StartDownOscills(
                    ((M5_Oscill)(sender as System.Windows.Controls.Primitives.ToggleButton).DataContext).IdxOsc, 1, pathFolder,
                    idosc);
            }
            else
            {
                (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
            }
        }

        /// <summary>
        /// Download-all toggle, with the same cancel and refuse rules as DownloadsOsc_Click. It
        /// downloads CountOscil recordings starting at list position 1 into the chosen folder,
        /// which is stored in the registry.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            if (isLockmutexOscil && TBut_DownloadAllOsc.IsChecked == false)
            {
                workerDownloadOscills?.CancelAsync();
                return;
            }

            if (isLockmutexOscil && TBut_DownloadAllOsc.IsChecked == true)
            {
                TBut_DownloadAllOsc.IsChecked = false;
            }

            if (isLockmutexOscil)
            {
                return;
            }

            var browserDialog = new System.Windows.Forms.FolderBrowserDialog();
            string path = GetPathReg();
            browserDialog.SelectedPath = path == null ? "c:\\" : path;
            if (browserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SetPathToReg(browserDialog.SelectedPath);

                StartDownOscills(1, irisModelView.M5.CountOscil, browserDialog.SelectedPath);
            }
            else
            {
                TBut_DownloadAllOsc.IsChecked = false;
            }
        }

        /// <summary>
        /// Passed to the worker by value. DoWork changes its own copy, so it stores the copy in
        /// arg.Result and passes it to ReportProgress after each change so that the UI handlers see
        /// the current offset and count.
        /// </summary>
        private struct WorkParam
        {
            public uint countDownOscill;
            public uint offset;
            public int count;
            public string pathFolder;
            public string nameOscill;
        };

        /// <summary>
        /// offset is the 1-based list position of the first recording, and count is how many
        /// follow. For a single recording, nameOscill carries the chosen file name, which DoWork
        /// uses for the output instead of NameOscForPk.
        /// </summary>
        public void StartDownOscills(uint offset, int count, string pathFolder, string nameOscill = "")
        {

            // Every field is assigned before the struct is used, as C# requires for a local
            // struct.
            WorkParam curWorkParam;
            curWorkParam.count = count;
            curWorkParam.offset = offset;
            curWorkParam.pathFolder = pathFolder;
            curWorkParam.nameOscill = nameOscill;
            curWorkParam.countDownOscill = 0;

            // A new worker is made for every run. ProgressChanged and RunWorkerCompleted run on
            // the UI thread because RunWorkerAsync is called from a UI handler. DoWork runs on a
            // pool thread.
            workerDownloadOscills = new BackgroundWorker();
            workerDownloadOscills.WorkerReportsProgress = true;
            workerDownloadOscills.WorkerSupportsCancellation = true;
            workerDownloadOscills.DoWork += DoWork;
            workerDownloadOscills.ProgressChanged += worker_ProgressChanged;
            workerDownloadOscills.RunWorkerCompleted += completeWork;
            workerDownloadOscills.RunWorkerAsync(curWorkParam);
        }
        /// <summary>
        /// Takes the download lock, pauses the model view's update loop and locks the tab items.
        /// completeWork reverses all three.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            isLockmutexOscil = true;
            irisModelView.IsPauseThreadUpdate = true;

            if (arg.Argument != null)
            {
                irisModelView.IsNotLockTabItem = false;

                WorkParam curWorkParam = (WorkParam)arg.Argument;
                // Result is set before the loop, so completeWork gets a WorkParam even if the
                // first recording fails or the download is cancelled.
                arg.Result = curWorkParam;

                // Fixed to true here, so files are requested as /OSC/ plus the four-digit id plus
                // .gzi. Example: id 37 gives "/OSC/0037.gzi".
                bool isCompress = true;
                for (curOsc = 0; curOsc < curWorkParam.count; curOsc++)
                {
                    irisModelView.M5.OscillsInfo.ElementAt((int)curWorkParam.offset - 1).IsStartDonwloadOsc = true;
                    var nOsc = irisModelView.M5.OscillsInfo.ElementAt((int) curWorkParam.offset - 1).IdOsc;
                    string fileName;
                    if (isCompress)
                    {
                        fileName = "/OSC/" + nOsc.ToString("0000") + ".gzi";
                    }
                    else
                    {
                        fileName = "/OSC/" + nOsc.ToString("0000") + ".cff";
                    }

                    MemoryMapDevice.FileInfomations fi = Global.modbusClient.GetMemMap().OpenFileInf((byte) 2, fileName);

                    // A missing or empty file shows a message through the Dispatcher, clears the
                    // entry's download mark and moves to the next entry without adding to
                    // countDownOscill.
                    if (fi == null || fi.sizeFile == 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + fileName, "Предупреждение");
                        }));

                        irisModelView.M5.OscillsInfo.ElementAt((int)curWorkParam.offset - 1).IsStartDonwloadOsc = false;
                        // A skipped recording advances curWorkParam.offset, so the next
                        // iteration moves to the next entry.
                        curWorkParam.offset += 1;
                        continue;
                    }


                    IvaOscill ivaOscillogram = new IvaOscill();

                    // The whole file is collected in memory at the size the device reported before
                    // it is decompressed.
                    var sizeFile = (int) fi.sizeFile;
                    byte[] bytes = new byte[sizeFile];

                    int offset = 0;
                    byte cnt = 0;
                    while (offset < sizeFile)
                    {
                        // On cancel the open file is closed and DoWork returns. completeWork still
                        // runs, and countDownOscill holds the recordings finished so far.
                        if (workerDownloadOscills.CancellationPending)
                        {
                            Global.modbusClient.GetMemMap().CloseFile(fi.id, false);
                            return;
                        }

                        // Blocks are 241 bytes, and the last block takes the remainder. Example:
                        // for 500 bytes, reads start at offsets 0, 241 and 482 with lengths 241,
                        // 241 and 18.
                        cnt = ((sizeFile - offset) / 241) > 0 ? (byte) 241 : (byte) ((sizeFile - offset) % 241);
                        byte[] buff = Global.modbusClient.GetMemMap().GetBlockFile(fi.id, offset, cnt);
                        // A reply of 5 bytes or fewer ends the read loop. The rest of the buffer
                        // stays zero, and the partial data is still passed to decompression and
                        // parsing.
                        if (buff == null || buff.Length <= 5)
                        {
                            break;
                        }

                        ((BackgroundWorker) sender).ReportProgress((int) (((double) offset / (double) sizeFile) * 100),
                            curWorkParam);
                        // The payload of each reply starts at index 5 of the returned buffer. The
                        // payload actually returned is copied, capped at cnt bytes.
                        int payloadSize = Math.Min(cnt, buff.Length - 5);
                        // Progress is reported before each block is copied. Example: offset 241 of
                        // 500 gives 48 percent.
                        Array.Copy(buff, 5, bytes, offset, payloadSize);
                        offset += payloadSize;
                    }
                    try
                    {
                        if (isCompress)
                        {
                            // memOut wraps the downloaded compressed bytes and memInput collects
                            // the decompressed output. The data is read in chunks of 4096 bytes
                            // until Read returns 0, and then the whole output is parsed.
                            using (var memInput = new MemoryStream())
                            {
                                using (var memOut = new MemoryStream(bytes))
                                {
                                    using (GZipStream decompressionStream =
                                        new GZipStream(memOut, CompressionMode.Decompress))
                                    {
                                        const int size = 4096;
                                        byte[] buffer = new byte[size];
                                        int count;
                                        do
                                        {
                                            count = decompressionStream.Read(buffer, 0, size);
                                            memInput.Write(buffer, 0, count);
                                        } while (count > 0);


                                        ivaOscillogram.Parse(memInput.ToArray(), DevicesIris.IrisClassic, -1);
                                    }
                                }
                            }
                        }
                        else
                        {
                            ivaOscillogram.Parse(bytes, DevicesIris.IrisClassic, -1);
                        }




                    }
                    catch (Exception e)
                    {
                        // The message is shown through the Dispatcher, and this recording is
                        // skipped without writing COMTRADE files.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + fileName,
                                "Предупреждение");
                        }));
                        // Closes the device file for a recording that failed to parse. It then
                        // clears its mark and advances, the same as for a missing file.
                        Global.modbusClient.GetMemMap().CloseFile(fi.id, false);
                        irisModelView.M5.OscillsInfo.ElementAt((int)curWorkParam.offset - 1).IsStartDonwloadOsc = false;
                        curWorkParam.offset += 1;
                        continue;
                    }
                    // The output path is the folder plus either the name chosen for a single
                    // download or the entry's NameOscForPk.
                    string nameFile = curWorkParam.pathFolder + "\\" + (string.IsNullOrEmpty(curWorkParam.nameOscill) ?
                                      irisModelView.M5.OscillsInfo.ElementAt((int) curWorkParam.offset - 1).NameOscForPk : curWorkParam.nameOscill);

                    // Output is two files with the same base name, <folder>\<name>.cfg and
                    // .dat, where name is nameOscill if given, else NameOscForPk.
                    OscillogramToComtradeConverter.CreateComtradeFiles(ivaOscillogram, nameFile + ".cfg", nameFile + ".dat",0);

                    // The device file is closed only after the COMTRADE files have been written.
                    // Then the offset advances and the success count rises.
                    Global.modbusClient.GetMemMap().CloseFile(fi.id, false);

                    irisModelView.M5.OscillsInfo.ElementAt((int)curWorkParam.offset - 1).IsStartDonwloadOsc = false;
                    curWorkParam.offset += 1;
                    curWorkParam.countDownOscill++;

                    arg.Result = curWorkParam;
                    // Waits 100 ms before the next recording.
                    Thread.Sleep(100);
                }
            }
        }

        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread. The offset carried in UserState picks the list entry whose
            // percentage is updated.
            WorkParam curWorkParam = (WorkParam)e.UserState;

            irisModelView.M5.OscillsInfo.ElementAt((int)curWorkParam.offset - 1).PercentDownload = e.ProgressPercentage;
        }

        /// <summary>
        /// The password must be at least four characters long and parse as an int. TryParse runs
        /// first, so non-numeric input such as "12a4" fails without a login prompt. A passing value
        /// is written as setpoint 21, and success also clears IsErrMessage.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            int pass = 0;

            if (NewPass.Password.Length < 4)
            {
                MessageWindow.ShowDialogMessage("Не удалось изменить пароль.\nПароль должен содержать 4 цифры", "Предупреждение");
                return;
            }

            if (int.TryParse(NewPass.Password, out pass) && checkedPass() &&
                Global.modbusClient.GetMemMap().SetUst(21, pass))
            {
                irisModelView.IsErrMessage = false;

                MessageWindow.ShowDialogMessage("Пароль изменен", "Предупреждение");
            }
            else
            {
                MessageWindow.ShowDialogMessage("Не удалось применить пароль", "Предупреждение");
            }
        }

        private void ComboBox_SelectionChanged_3(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ComboBox_SelectionChanged_4(object sender, SelectionChangedEventArgs e)
        {
            var item_a = e.AddedItems;
            var item_r = e.RemovedItems;
            if (item_a.Count != 0 && item_r.Count != 0)
            {
                var add = (ComboBoxItem)e.AddedItems[0];
                var rem = (ComboBoxItem)e.RemovedItems[0];

                var access = Global.modbusClient?.GetMemMap()?.GetAccess() ?? (byte?)0;
            }
            // Assigns U2n.Value to itself on every selection change, so its setter runs again with
            // the same value.
            irisModelView.M3.U2n.Value = irisModelView.M3.U2n.Value;
        }

        private void ComboBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends, whether it completed, was cancelled or threw.
        /// Reading e.Result throws if DoWork threw. In that case the state reset above it has
        /// already run, and the catch skips the summary message.
        /// </summary>
        private void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                irisModelView.M5.ResetOscillInfoPercentDown();
                irisModelView.IsNotLockTabItem = true;
                isLockmutexOscil = false;
                irisModelView.IsPauseThreadUpdate = false;
                TBut_DownloadAllOsc.IsChecked = false;
                string str = "Запись осциллограмм завершена. \nКоличество записанных осциллограмм: ";
                WorkParam curWorkParam = (WorkParam)e.Result;
                MessageWindow.ShowDialogMessage(str + curWorkParam.countDownOscill.ToString(), "Информация");
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The key HKCU\MT\KIWI must already exist, because OpenSubKey does not create keys. Path
        /// is written to it as a string value.
        /// </summary>
        private void SetPathToReg(string path)
        {
            RegistryKey key = Registry.CurrentUser;
            key = key.OpenSubKey("MT");
            RegistryKey keyMyApp = key.OpenSubKey("KIWI", true);
            keyMyApp.SetValue("Path", path);
        }

        /// <summary>
        /// CB_MulK and CB_MulM work as a mutually exclusive pair. Checking one unchecks the other.
        /// </summary>
        private void CB_MulK_Checked(object sender, RoutedEventArgs e)
        {
            if (CB_MulM.IsChecked == true)
            {
                CB_MulM.IsChecked = false;
            }
        }

        private void CB_MulM_Checked(object sender, RoutedEventArgs e)
        {
            if (CB_MulK.IsChecked == true)
            {
                CB_MulK.IsChecked = false;
            }
        }

        private void TextBox_StylusButtonDown(object sender, StylusButtonEventArgs e)
        {
        }

        private void TabItem_Loaded_1(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// After the rights check, clears the pending-apply flag and restarts the device so the
        /// stored settings take effect.
        /// </summary>
        private void applyIec101_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
            {
                return;
            }

            irisModelView.IsNeedApplySettings = false;
            Global.modbusClient.GetMemMap().RestartDevice();
        }

        /// <summary>
        /// The confirmation comes before the rights check, so declining asks for no password.
        /// ResetTechUchet_Click uses the same order.
        /// </summary>
        private void Btn_ResetMaxim_Click(object sender, RoutedEventArgs e)
        {
            if (!MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний максиметров?", "Информация"))
            {
                return;
            }

            if (!checkedPass())
            {
                return;
            }

            Global.modbusClient?.GetMemMap()?.ResetMaxim();
        }

        /// <summary>
        /// Re-reads the calibration settings through the M7 model. UpdateSettings_Click does the
        /// same.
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

        private void ResetTechUchet_Click(object sender, RoutedEventArgs e)
        {
            if (!MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний технического учета?", "Информация"))
            {
                return;
            }

            if (!checkedPass())
            {
                return;
            }

            Global.modbusClient?.GetMemMap()?.ResetTechRegistration();
        }

        /// <summary>
        /// Only acts once Global.IsInitDevice is true. SecVal passes false to SetTypeValueFCiC and
        /// AdcVal passes true.
        /// </summary>
        private void SecVal_Checked(object sender, RoutedEventArgs e)
        {
            if (Global.IsInitDevice)
            {
                Global.modbusClient.GetMemMap()?.SetTypeValueFCiC(false);
            }
        } //вторичные

        private void AdcVal_Checked(object sender, RoutedEventArgs e)
        {
            if (Global.IsInitDevice)
            {
                Global.modbusClient.GetMemMap()?.SetTypeValueFCiC(true);
            }
        } //выборочные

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
        /// Reads HKCU\MT\KIWI\Path. A missing key or value, or any exception, gives null, and the
        /// dialogs then start at c:\.
        /// </summary>
        private string GetPathReg()
        {
            try
            {
                object obj = Registry.CurrentUser
                                  .OpenSubKey("MT")
                                  .OpenSubKey("KIWI")
                                  .GetValue("Path");
                if (obj == null)
                    return null;
                return obj.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// If the text of the item at the selected index does not end with the selected value
        /// string, the first item whose text ends with it is selected. Example: value "19200"
        /// selects an item whose text is "x: 19200". Setting SelectedIndex raises this handler
        /// again, and that call finds a match and stops.
        /// </summary>
        private void ComboBox_SelectionChanged_5(object sender, SelectionChangedEventArgs e)
        {
            var combo = (ComboBox)sender;
            var curIdx = combo.SelectedIndex;
            var obj = (string)combo.SelectedValue;
            if (curIdx < 0 || obj == null)
            {
                return;
            }

            if (!(combo.Items[curIdx].ToString()?.EndsWith(obj) ?? false))
            {
                for (int i = 0; i < combo.Items.Count; i++)
                {
                    if (combo.Items[i].ToString().EndsWith(obj))
                    {
                        combo.SelectedIndex = i;
                        return;
                    }
                        
                }
            }
        }

        /// <summary>
        /// Acts on a left press before the click completes. After the rights check it calls
        /// SetDo(0, false), like Btn_ResetDV_Click.
        /// </summary>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!checkedPass())
                {
                    return;
                }

                Global.modbusClient.GetMemMap().SetDo(0, false);
            }
        }

        /// <summary>
        /// Example: NumBitPo 3 gives the value 8. Both check handlers assign this single-bit value,
        /// Checked when the bit is clear and Unchecked when it is set, so the resulting mask is
        /// decided by MaskValue's setter.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var combo = (M4_PoSign)((CheckBox)sender).DataContext;
            if ((combo.pPoFlagsDo.MaskValue & (1 << combo.NumBitPo)) == 0)
            {
                combo.pPoFlagsDo.MaskValue = ((uint)1 << combo.NumBitPo);
            }
        }
        
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var combo = (M4_PoSign)((CheckBox)sender).DataContext;
            if (combo!=null && (combo.pPoFlagsDo.MaskValue & (1 << combo.NumBitPo)) > 0)
            {
                combo.pPoFlagsDo.MaskValue = ((uint)1 << combo.NumBitPo);
            }
        }

        /// <summary>
        /// Returns if there is no memory map. The rights check is skipped for address 249. Offline
        /// devices use the offline file update.
        /// </summary>
        private void ButtonUpateHardware(object sender, RoutedEventArgs e)
        {
            if (Global.modbusClient.GetMemMap() == null)
            {
                return;
            }
            if (irisModelView.DeviceData.AddrMb != 249 && !checkedPass())
            {
                return;
            }

            if (irisModelView.IsOffline)
            {
                irisModelView.MUpdate.UpdateFilesOffline();
            }
            else
            {
                irisModelView.MUpdate.UpdateFiles();
            }
        }

        private void Button_Click_UpdatePO(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Ctrl+click selects update file 0, and the next handler selects file 1. Plain clicks do
        /// nothing.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                irisModelView.MUpdate.SelectFileForUpdate(0);
            }


        }

        private void TextBlock_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                irisModelView.MUpdate.SelectFileForUpdate(1);
            }
        }

        /// <summary>
        /// Ctrl+click toggles IsNeedUpdate on file 0, and the next handler toggles file 1. Files
        /// must therefore hold at least two entries.
        /// </summary>
        private void CheckBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                irisModelView.MUpdate.Files[0].IsNeedUpdate = !irisModelView.MUpdate.Files[0].IsNeedUpdate;
            }
        }

        private void CheckBox_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                irisModelView.MUpdate.Files[1].IsNeedUpdate = !irisModelView.MUpdate.Files[1].IsNeedUpdate;
            }
        }

        


        /// <summary>
        /// The same reselect as the color combos, without a border. A cleared selection or a null
        /// item is ignored.
        /// </summary>
        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = (ComboBox)sender;
            var curIdx = combo.SelectedIndex;
            if (curIdx < 0 || combo.SelectedItem == null)
            {
                return;
            }

            
            if (combo.SelectedItem != combo.Items[curIdx])
            {
                combo.SelectedItem = combo.Items[curIdx];
            }
        }
        /// <summary>
        /// Sets the page's progress bar. Like the two methods after it, it touches WPF controls, so
        /// it must run on the UI thread.
        /// </summary>
        public bool UpdatePercent(int percent)
        {
            pb_progress.Value = percent;
            return true;
        }
        public bool PbCollapsed()
        {
            gr_progress.Visibility = Visibility.Collapsed;
            return true;
        }
        public void PbVisible()
        {
            gr_progress.Visibility = Visibility.Visible;
        }
    }
}
