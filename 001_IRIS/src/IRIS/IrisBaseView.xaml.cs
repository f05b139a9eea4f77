/*
 * Code-behind for a WPF page that ties the device screens to IrisBaseModelView and to the Modbus
 * memory map reached through Global.modbusClient.GetMemMap((DeviceId)255). SaveDataDev is the
 * entry point when a device is opened: it reads identity and versions, reinitialises the
 * sub-models, loads settings (on a delegate thread when online) and sets the write flags from the
 * access level. NewEvetsAuthorization and checkedPass re-check that level before commands that
 * write to the device. Two BackgroundWorkers pull files from the device in blocks of at most 241
 * bytes: one turns selected oscillograms into COMTRADE .cfg/.dat pairs, the other reads the
 * pclh/pcld log pair. Both workers set isLockmutexOscil and the model view's pause flags, which
 * CanExitToMain reads and the completion handlers clear. Tab switches animate the tab grids and
 * tell the model view which tab is active, and the tile grids built by CreatePoTable keep the
 * viewed output lists in step with each tile's checked state.
 */
using Modbus.ModbusClientNS;
using IrisTransport;
using TortaNex;
using IRIS.Controls;
using IRIS.Helpers;
using IRIS.Model;
using IRIS.ModelView;
using IRIS.ModelView.IrisBase;
using IRIS.Properties;
using IRIS.Resources;
using IRIS.Utilites;
using Microsoft.Win32;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using UIElement = System.Windows.UIElement;

namespace IRIS
{
    /// <summary>
    /// Логика взаимодействия для IrisBaseView.xaml
    /// </summary>
    public partial class IrisBaseView : Page
    {
        /// <summary>
        /// Worker for the oscillogram download. StartDownOscills replaces it with a new instance on
        /// every call, so CancelAsync and StopBgDownloadingOsc reach only the latest run.
        /// </summary>
        private BackgroundWorker workerDownloadOscills = null;
        /// <summary>
        /// Worker for the pclh/pcld log download. StartDownLoadPclog creates a new one only once
        /// the previous worker is no longer busy.
        /// </summary>
        private BackgroundWorker workerDownloadPclog = null;
        /// <summary>
        /// Set by both download workers on their background threads and cleared by their completion
        /// handlers. While it is true, CanExitToMain refuses, which stops saving or loading
        /// settings and starting or deleting oscillograms, and the download toggle cannot start a
        /// second run.
        /// </summary>
        private bool isLockmutexOscil = false;


        /// <summary>Главная модель представления</summary>
        private IrisBaseModelView irisModelView = null;

        /// <summary>
        /// Mirrors the isOfflineMode argument of the last SaveDataDev call.
        /// ComboBox_SelectionChanged_OscView reads it to choose between asking the device for the
        /// duration and using the offline value.
        /// </summary>
        private bool isOfflineView = false;

        /// <summary>
        /// Закрываем приложение
        /// </summary>
        public void CloseApp()
        {
            // Only the model view's polling thread is stopped here; running download workers are
            // stopped through StopBgDownloadingOsc and StopBgDownloadingLog.
            irisModelView.CloseThreadUpdate();
        }

        /// <summary>
        /// Static, so every instance of this page shares one click-count window in
        /// TabUpd_MouseDown. It holds the time of the first click in the current window and starts
        /// at tick 0, so the very first click always opens a new window.
        /// </summary>
        private static DateTime mouseLDownTime = new DateTime(0);
        /// <summary>
        /// Clicks counted since mouseLDownTime; it is reset to 1 when a click lands more than 2 s
        /// after that time.
        /// </summary>
        private static int mouseLDownCounter = 0;

        /// <summary>
        /// Фразы на вкладке обновления
        /// </summary>
        private List<string> Frazi = new List<string> {
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase1"].ToString(),
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase2"].ToString(),
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase3"].ToString(),
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase4"].ToString(),
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase5"].ToString(),
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase6"].ToString(),
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase7"].ToString(),
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase8"].ToString(),
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase9"].ToString(),
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase10"].ToString(),
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase11"].ToString(),
                                                       System.Windows.Application.Current.Resources["m_CoolThemePhrase12"].ToString(),
                                                    };

        private int[] listStartIcoBluetooth = new int[8]
        {
            0, 730, 845, 520, 970, 660, 660, 680
        };

        /// <summary>
        /// Index of the tab shown before the last switch. _menuTabControl_SelectionChanged uses it
        /// for the outgoing ShadowVisual, the animation offset and the leaving-tab-7 check; it
        /// starts at 1 and ResetDataDev puts it back to 1.
        /// </summary>
        private int prev = 1;
        /// <summary>
        /// Index of the currently selected tab. A selection event that yields the same index as
        /// prev is ignored.
        /// </summary>
        private int curr = 1;
        public bool IsPcLogOutDate = true;

        /// <summary>
        /// Builds the model view and wires its callbacks before DataContext is set, so bindings
        /// resolve against a model that already knows this page. The update thread is not started
        /// here; IsVisibleChanged starts and stops it.
        /// </summary>
        public IrisBaseView(bool is120Model_ = false)
        {
            InitializeComponent();
            irisModelView = new IrisBaseModelView();
            // Registered with handledEventsToo set to true, so the handler runs even after the
            // grid's inner ScrollViewer has handled the wheel. OnVerticalScrollEventHandled then
            // clears Handled so the event goes on bubbling to the outer scrolling container.
            dg_mon1.AddHandler(ScrollViewer.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            dg_mon2.AddHandler(ScrollViewer.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            dg_mon3.AddHandler(ScrollViewer.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            lv_oscPrim.AddHandler(ScrollViewer.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            lv_oscSec.AddHandler(ScrollViewer.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            // The model view calls these back on connection loss and when it needs a password.
            // Both callbacks marshal their dialogs to the UI thread themselves, so the model view
            // may call them from its polling thread.
            irisModelView.eventsSoptMb = NewEvets;
            irisModelView.pageControl = this;
            irisModelView.EventAuthorization = NewEvetsAuthorization;
            irisModelView.MUpdate.userControl = this;

            irisModelView.SetDiGrid(DI_Grid);

            DataContext = irisModelView;

            // DI0_View shares this model view and its M4 sub-model; CreatePo_SelectionTables later
            // asks it to build its own tile tables.
            DI0_View.Init(irisModelView, irisModelView.M4);

            // Polling runs only while the page is visible: becoming visible starts the update
            // thread and becoming hidden stops it.
            IsVisibleChanged += (s, e) =>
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
            // Reopens a wheel event already handled by an inner ScrollViewer so handlers further
            // up the route still receive it.
            e.Handled = false;
        }

        /// <summary>
        /// Потеря связи с устройством
        /// </summary>
        SostMessage NewEvets()
        {
            // SM_Ok is also the result when the user chooses to leave for the main page; only a
            // declined dialog yields SM_Repeat.
            SostMessage sost = SostMessage.SM_Ok;
            // Dispatcher.Invoke blocks the calling thread until the dialog closes, so the caller
            // receives the user's choice synchronously.
            Dispatcher.Invoke(() =>
            {
                if (!MessageWindow.ShowDialogMessageDisconnect("Потеря связи с устройством", "Предупреждение"))
                {
                    sost = SostMessage.SM_Repeat;
                }
                else
                {
                    //выходим на глав.экран
                    (Application.Current.MainWindow as MainWindow).GoToMainPage(true);
                }
            });
            return sost;
        }

        /// <summary>
        /// Public entry that lets other code run the same password prompt and rights update as the
        /// model view callback.
        /// </summary>
        public bool NewEvetsAuthorizationEvent() => NewEvetsAuthorization();

        public void CloseUpdateThread() => irisModelView.CloseThreadUpdate();

        public void StartUpdateThread() => irisModelView.StartUpdateThread();

        /// <summary>
        /// Авторизация
        /// </summary>
        bool NewEvetsAuthorization()
        {
            bool res = true;
            // Offline there is no device to ask: the user gets level 1 rights (setting writes
            // only), Global.UD becomes 1 and no dialog is shown.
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
                // Any dialog result other than "Cancel" counts as an attempt; the resulting level
                // is then read back from the device rather than taken from the dialog.
                if (AuthorizationWindow.ShowDialogAuthorization() != "Cancel")
                {
                    byte? res_ = Global.modbusClient.GetMemMap((DeviceId)255).GetAccess();
                    // A missing reply is treated as level 0, so an unreachable device ends with
                    // every write flag cleared and the wrong-password warning shown.
                    if (res_ == null)
                        res_ = 0;
                    if (res_ == 0)
                    {
                        MessageWindow.ShowDialogMessage("Пароль не верен", "Предупреждение");
                        res = false;
                    }
                    // Global.UD keeps the level for the rest of the program; after a wrong
                    // password it is 0.
                    Global.UD = res_.Value;

                    //блокировка уставок
                    switch (res_)
                    {
                        // Rights grow with the level: 0 clears all four flags, 1 allows setting
                        // writes, 2 adds system settings and calibration, 3 adds service mode. Any
                        // other value leaves the flags as they were.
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
                        default:
                            break;
                    }
                }
                else
                {
                    // Cancelling leaves every flag and Global.UD untouched and reports failure.
                    res = false;
                }
            });
            return res;
        }

        /// <summary>
        /// Prompts only when the device reports level 0 or gives no reply. Any positive level
        /// passes without a dialog. A null client or memory map also yields null and so leads to
        /// the prompt.
        /// </summary>
        private bool checkedPass()
        {
            byte? re = Global.modbusClient?.GetMemMap((DeviceId)255)?.GetAccess();
            if (re == null || re <= 0)
            {
                if (!NewEvetsAuthorization())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Можно ли выходить из контроллера
        /// </summary>
        public bool CanExitToMain()
        {
            // The warning appears only while an oscillogram or log download holds the lock flag.
            // The return value is the negation of that flag.
            if (isLockmutexOscil)
                MessageWindow.ShowDialogMessage("Я не могу в настоящее время выполнить данную операцию, я пишу осциллограммы!", "Предупреждение");
            return !isLockmutexOscil;
        }

        /// <summary>
        /// Сбросить данные устройства
        /// </summary>
        public void ResetDataDev()
        {
            // After the model reset, the tab control goes back to tab 1. The assignments after it
            // keep prev and curr at 1, whatever the selection handler set while the index changed.
            irisModelView.ResetAllModelView();
            TC_main.SelectedIndex = 1;
            curr = 1;
            prev = 1;
        }

        /// <summary>
        /// Настроим отображение выхода
        /// </summary>
        private void SetUserViewBorderData(Border border, PoDoCheckedModel poModel)
        {
            // The style is looked up on the calling thread; the assignments to the border and its
            // text block are marshalled to the application dispatcher.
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
        /// AsyncCallback form passed to BeginInvoke in SaveDataDev. It runs on the thread that
        /// executed InitValueUst once that call has finished, which is why CreatePo_SelectionTables
        /// marshals its work to the dispatcher.
        /// </summary>
        private void InitCustomControlsViewFromModel(IAsyncResult asyncResult)
        {
            createUserViewSettings();
            CreatePo_SelectionTables();
        }

        /// <summary>
        /// Synchronous form used by the offline path of SaveDataDev, which is already on the
        /// calling thread.
        /// </summary>
        private void InitCustomControlsViewFromModel()
        {
            createUserViewSettings();
            CreatePo_SelectionTables();
        }

        /// <summary>
        /// Marks the user-view tile at each stored index as checked. The loop returns at the first
        /// index outside userViewPoList, so entries after it are not marked.
        /// </summary>
        private void createUserViewSettings()
        {
            foreach (var ust in irisModelView.userModelView.userViewUst)
            {
                int idx = ust.Value;
                if (idx < 0 || idx >= irisModelView.userViewPoList.Count)
                    return;

                irisModelView.userViewPoList[idx].isChecked = true;
            }
        }

        /// <summary>
        /// Сохраним данные устройства
        /// </summary>
        public void SaveDataDev(object deviceData, bool isOfflineMode = false)
        {
            // The argument is cast directly, so only a DeviceDataModel or null is accepted. On
            // null the method returns after isOfflineView has already been updated.
            DeviceDataModel dataModel = (DeviceDataModel)deviceData;
            isOfflineView = isOfflineMode;
            if (dataModel == null)
                return;

            // Address 249 takes a short path: only the device data, the update-tab settings and
            // IsHaveUpdate are set. None of the version reads, setting loads or access-level
            // handling below run for it.
            if (dataModel.AddrMb == 249)
            {
                irisModelView.SetDeviceData(dataModel);
                irisModelView.MUpdate.UpdateSettings(isOfflineMode);
                irisModelView.IsHaveUpdate = true;
                return;
            }

            // Cleared again at the end of the method. Online, that point comes before the
            // asynchronous setting load has finished.
            irisModelView.IsPauseThreadUpdate1 = true;	//остановка потока обновления
            if (!isOfflineMode)
            {

                // The serial number is read from the device unless IsNotBle is set, in which case
                // the value already in dataModel is kept.
                if (!dataModel.IsNotBle)
                    dataModel.SerialNum = Global.modbusClient.GetMemMap((DeviceId)255).GetSerialNum();
                irisModelView.SetDeviceData(dataModel);
                irisModelView.M1.SetDTProductionDevice(Global.modbusClient.GetMemMap((DeviceId)255).GetDateTimeProductionDevice());
                irisModelView.M1.SetDTProductionPO(Global.modbusClient.GetMemMap((DeviceId)255).GetDateTimeProductionPO());
                irisModelView.M1.VershionPo = Global.modbusClient.GetMemMap((DeviceId)255).GetVersionPO();
                irisModelView.M1.VershionBle = Global.modbusClient.GetMemMap((DeviceId)255).GetVersionBLE();

                //целое число из строки версии
                var words = irisModelView.M1.VershionPo.Split('.');
                // Only the last dot-separated part of each version string is compared: "1.2.230"
                // yields 230, and a last part that does not parse leaves 0.
                int ver = 0;
                int.TryParse(words[words.Length - 1], out ver);


                var wordsBle = irisModelView.M1.VershionBle.Split('.');
                int verBle = 0;
                int.TryParse(wordsBle[wordsBle.Length - 1], out verBle);

                Global.IsNewVer105 = true;
                // Updates are offered only when the VershionPo part is at least 222 and the
                // VershionBle part is above 3. For example, 230 and 4 pass, while 230 and 3 do
                // not.
                irisModelView.IsHaveUpdate = ver >= 222 && verBle > 3;
            }
            else
            {
                Global.modbusClient.GetMemMap((DeviceId)31);
                // Offline, both version strings are fixed to "1" before SetDeviceData runs.
                irisModelView.M1.VershionPo = "1";
                irisModelView.M1.VershionBle = "1";
                irisModelView.SetDeviceData(dataModel);
                // Offline, a serial port left open on the memory map's transport is reset.
                if (Global.modbusClient?.GetMemMap((DeviceId)255)?.modbusTransport.SerialIsOpen() == true)
                {
                    Global.modbusClient.GetMemMap((DeviceId)255).modbusTransport.ResetSerial();
                }
            }
            if (isOfflineMode)
            {
                Global.IsNewVer105 = true;
            }

            // Sub-models are reinitialised before settings are loaded. The user view list is
            // rebuilt before InitCustomControlsViewFromModel marks entries in it.
            irisModelView.M4.ReinitSettings();
            irisModelView.M5.ReinitSettings();
            irisModelView.M2.ReinitSettings();
            irisModelView.ReinitUserViewList();

            // Offline, InitValueUst and the tile tables run synchronously on this thread. Online,
            // InitValueUst runs through the delegate's BeginInvoke and the tables are built in its
            // completion callback, so the code below runs before the device settings have been
            // read.
            if (isOfflineMode)
            {
                irisModelView.InitValueUst(true);
                InitCustomControlsViewFromModel();
            }
            else
            {
                new IrisBaseModelView.dEvent1(irisModelView.InitValueUst).BeginInvoke(false, InitCustomControlsViewFromModel, null);   //чтение уставок в параллельном потоке!!!
            }

            // Access level: offline with no reply gives 1, and any other missing reply gives 0, so
            // an unreachable online device gets no write rights.
            byte? UD = Global.modbusClient?.GetMemMap((DeviceId)255)?.GetAccess();
            if (isOfflineMode && UD == null)
                UD = 1;

            if (UD == null)
                UD = 0;
            Global.UD = UD.Value;

            if (UD != null)
            {
                //блокировка уставок
                switch (UD)
                {
                    // Mapping here: 0 grants nothing, 1 settings only, 2 settings and calibration,
                    // 3 adds system settings and service mode.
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
            // Polling resumes here even when the background setting load is still running.
            irisModelView.IsPauseThreadUpdate1 = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (gridTab1).Animate(UIElement.OpacityProperty, 1.0, 0.0, 1000);
        }

        /// <summary>
        /// ИЗмениение цвета границы
        /// </summary>
        /// <param name="bord"></param>
        /// <param name="idxColor"></param>
        private void EditColorBord(ref Border bord, int idxColor)
        {
            // Index 0 gives yellow, 1 yellow-green and 2 red. Any other index, including -1,
            // leaves the background as it was.
            if (bord == null)
                return;
            if (idxColor == 0)
                bord.Background = Brushes.Yellow;
            if (idxColor == 1)
                bord.Background = Brushes.YellowGreen;
            if (idxColor == 2)
                bord.Background = Brushes.Red;
        }

        /// <summary>
        /// The border selectors from here on follow one pattern: colour their Border from the
        /// chosen index through EditColorBord, then set SelectedItem to the item at SelectedIndex
        /// when the two refer to different objects.
        /// </summary>
        private void ComboBox_SelectionChanged_U1(object sender, SelectionChangedEventArgs e)
        {
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u1, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        private void ComboBox_SelectionChanged_U3(object sender, SelectionChangedEventArgs e)
        {
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u3, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        private void ComboBox_SelectionChanged_U2(object sender, SelectionChangedEventArgs e)
        {
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u2, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        private void ComboBox_SelectionChanged_U4(object sender, SelectionChangedEventArgs e)
        {
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u4, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        private void ComboBox_SelectionChanged_U5(object sender, SelectionChangedEventArgs e)
        {
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u5, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        /// <summary>
        /// v3
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged_U1v3(object sender, SelectionChangedEventArgs e)
        {
            // The same pattern applies to the v3 borders u1_v3 to u5_v3.
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u1_v3, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        private void ComboBox_SelectionChanged_U3v3(object sender, SelectionChangedEventArgs e)
        {
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u3_v3, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        private void ComboBox_SelectionChanged_U2v3(object sender, SelectionChangedEventArgs e)
        {
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u2_v3, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        private void ComboBox_SelectionChanged_U4v3(object sender, SelectionChangedEventArgs e)
        {
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u4_v3, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        private void ComboBox_SelectionChanged_U5v3(object sender, SelectionChangedEventArgs e)
        {
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref u5_v3, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        /// <summary>
        /// v3 Конец
        /// </summary>

        private void CBI1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The same pattern applies to the I1 to I3 borders.
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref I1, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        private void CBI3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref I3, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        private void CBI2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int val = (sender as ComboBox).SelectedIndex;
            EditColorBord(ref I2, val);

            ComboBox cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        /// <summary>
        /// Сохраним уставки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Saving to the PC is skipped offline and while a download holds the lock. The folder
            // stored in the registry, or null, is passed to SaveSettingsToPK.
            if (irisModelView.IsOffline)
                return;

            if (!CanExitToMain())
                return;

            irisModelView.SaveSettingsToPK(GetPathReg());
        }

        /// <summary>
        /// Загрузим уставки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoadSettings_Click(object sender, RoutedEventArgs e)
        {
            if (irisModelView.IsOffline)
                return;

            if (!CanExitToMain())
                return;
            // Loading needs a positive access level; checkedPass prompts for the password when the
            // device reports 0.
            if (!checkedPass())
            {
                MessageWindow.ShowDialogMessage("Не удалось загрузить уставки, недостаточно прав доступа", "Предупреждение");
                return;
            }

            // A null result ends the action before anything is written to the device.
            int[] setModbus = irisModelView.LoadSettings(GetPathReg());

            if (setModbus == null)
                return;

            // Polling is stopped for the write, the read-back and the connection apply, then
            // restarted. applyConnectionSettings may reconnect over a serial link in between.
            irisModelView.CloseThreadUpdate();
            if (Global.modbusClient.GetMemMap((DeviceId)255).SetSettings(setModbus, true, Modbus.MemoryMap.MMBaseDevice.ACCESS_LEVEL.USER))
                MessageWindow.ShowDialogMessage("Уставки успешно записаны на устройство", "Предупреждение");
            else
                MessageWindow.ShowDialogMessage("Ошибка записи уставок на устройство", "Предупреждение");
            // Settings are re-read from the device whether or not the write succeeded, so the
            // screen shows what the device actually holds.
            irisModelView.InitValueUst(false);
            applyConnectionSettings();
            irisModelView.StartUpdateThread();
        }


        /// <summary>
        /// Получим вкладку
        /// </summary>
        /// <param name="idx">индекс вкладки</param>
        private Grid GetGridTabItem(int idx)
        {
            // Maps a tab index to its root grid. Any index outside 1 to 7, including 0, returns a
            // new empty Grid rather than null.
            Grid grid = new Grid();
            switch (idx)
            {
                case 1:
                    grid = gridTab1;
                    break;
                case 2:
                    grid = gridTab2;
                    break;
                case 3:
                    grid = gridTab3;
                    break;
                case 4:
                    grid = gridTab4;
                    break;
                case 5:
                    grid = gridTab5;
                    break;
                case 6:
                    grid = gridTab6;
                    break;
                case 7:
                    grid = gridTabUpdate;
                    break;
            }

            return grid;
        }


        private int GetGridTabItemSize(int idx)
        {
            // Measures the data area of a tab. When that grid has no width yet, for example
            // because it has never been laid out, the width is estimated from column proportions
            // instead.
            Grid grid = new Grid();
            switch (idx)
            {
                case 1:
                    grid = InfoIrisImage;
                    break;
                case 2:
                    grid = gridTab2Data;
                    break;
                case 3:
                    grid = gridTab3Data;
                    break;
                case 4:
                    grid = gridTab4Data;
                    break;
                case 5:
                    grid = gridTab5Data;
                    break;
                case 6:
                    grid = gridTab6Data;
                    break;
                case 7:
                    grid = gridTabUpdateData;
                    break;
            }

            // A WPF element that has not been laid out reports ActualWidth 0, which selects the
            // estimate.
            if ((int)grid.ActualWidth == 0)
                return GetGridTabItemSize1(idx);

            return (int)(grid.ActualWidth);
        }


        /// <summary>
        /// Estimates the width of every column except the last as a share of the tab control width
        /// less 70 pixels. With columns 2* and 1* and TC_main 1000 wide, the result is 2 / (2 + 1)
        /// × 930 = 620. Tab 3 instead returns gridTab3Data's actual width, and unknown indices
        /// return 0.
        /// </summary>
        private int GetGridTabItemSize1(int idx)
        {
            Grid grid = new Grid();
            switch (idx)
            {
                case 1:
                    grid = gridTab1;
                    break;
                case 2:
                    grid = gridTab2;
                    break;
                case 3:
                    return (int)(gridTab3Data.ActualWidth);
                case 4:
                    grid = gridTab4;
                    break;
                case 5:
                    grid = gridTab5;
                    break;
                case 6:
                    grid = gridTab6;
                    break;
                case 7:
                    grid = gridTabUpdate;
                    break;
                default:
                    return 0;
            }

            int cols = grid.ColumnDefinitions.Count();
            int pixels = 0;
            for (int i = 0; i < cols - 1; i++)
                pixels += (int)(grid.ColumnDefinitions.ElementAt(i)).Width.Value;

            // Width.Value is the declared number without its unit, so the ratio is meaningful only
            // when the columns share one unit type.
            pixels = (int)((double)pixels / (double)(pixels + (int)(grid.ColumnDefinitions.ElementAt(cols - 1).Width.Value)) * (TC_main.ActualWidth - 70));
            return pixels;
        }


        /// <summary>
        /// Called from outside the page. It slides IrisImage from margin (0,300,200,200) to
        /// (0,100,0,0) in 300 ms while fading it in, clears the ShadowVisual left by the last tab
        /// switch, and starts the log download when tab 5 is already selected.
        /// </summary>
        public void TabItem_Loaded()
        {
            ThicknessAnimation animation = new ThicknessAnimation(new Thickness(0, 300, 200, 200), new Thickness(0, 100, 0, 0),
                TimeSpan.FromMilliseconds(300));

            this.IrisImage.Animate(FrameworkElement.MarginProperty, animation);
            this.IrisImage.Animate(UIElement.OpacityProperty, 0.1, 1.0, 500);

            irisModelView.ShadowVisual = null;

            if (TC_main.SelectedIndex == 5)
            {
                StartDownLoadPclog();
            }
        }

        private void TabItem_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Выход дискретов
        /// </summary>
        private void Btn_ResetDV_Click(object sender, RoutedEventArgs e)
        {
            // Requires a positive access level. Button_PreviewMouseDown writes the same output 0
            // with false.
            if (!checkedPass())
                return;
            Global.modbusClient.GetMemMap((DeviceId)255)?.SetDo(0, true);
        }

        private void Btn_TestDiods_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
                return;
            Global.modbusClient.GetMemMap((DeviceId)255)?.SetTestDiods(1);

        }


        /// <summary>
        /// Синхронизировать время
        /// </summary>
        private void Btn_SyncTime_Click(object sender, RoutedEventArgs e)
        {
            // Sends the PC's local time together with the local time zone, then reads the device
            // time back. No access check is made.
            DateTime dt_now = DateTime.Now;
            TimeZoneInfo timeZ = TimeZoneInfo.Local;
            Global.modbusClient.GetMemMap((DeviceId)255).SynchTime(dt_now, timeZ);
            Global.modbusClient.GetMemMap((DeviceId)255).ReadTime();
        }


        /// <summary>
        /// Обработка enter
        /// </summary>
        private void TB_EnterKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves keyboard focus to the next control. This also commits a TextBox binding
            // that uses the default LostFocus update trigger.
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as Control).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Starting an oscillogram needs a positive access level and no download in progress.
            if (!checkedPass())
                return;
            if (!CanExitToMain())
                return;
            Global.modbusClient.GetMemMap((DeviceId)255).PuskOscill();
        }

        private void BT_DeleteOscill_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass())
                return;
            if (!CanExitToMain())
                return;
            // Nothing is deleted unless the user confirms. Afterwards countTryUpdate on the model
            // view is set to 12.
            if (MessageWindow.ShowDialogMessageYesNo("Продолжить удаление всех осциллограмм?", "Информация"))
            {
                Global.modbusClient.GetMemMap((DeviceId)255).DeleteAllOscill();
                irisModelView.countTryUpdate = 12;
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
        }

        private void _menuTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from ComboBoxes and ListViews inside the tabs. For
            // those events the TabControl index is unchanged, so the check below drops them.
            curr = (sender as TabControl).SelectedIndex;

            // An index of -1 means the tab control has no selection.
            if (curr == prev || curr < 0)
                return;

            // The grid of the tab being left goes to the model view as ShadowVisual before the new
            // tab is animated in.
            irisModelView.ShadowVisual = GetGridTabItem(prev);   //cтарый
            Grid nextItem = GetGridTabItem(curr);


            // Tabs without a case here (1, and any index above 7) keep a new, detached Control, so
            // the slide animation below has nothing visible to move.
            Control pCurr = new Control();
            switch (curr)
            {
                case 2:
                    pCurr = NiceImage2;
                    break;
                case 3:
                    pCurr = NiceImage3;
                    break;
                case 4:
                    pCurr = NiceImage4;
                    break;
                case 5:
                    pCurr = NiceImage5;
                    break;
                case 6:
                    pCurr = NiceImage6;
                    break;
                case 7:
                    pCurr = NiceImageUpdate;
                    break;
            }

            // Tab 1 slides InfoIrisImage in from 1000 px and hides the other tab grids. Any other
            // tab makes them all visible again, slides in its image and fades its grid from 0.4 to
            // full opacity.
            if (curr == 1)
            {
                this.InfoIrisImage.AnimateTransform(TranslateTransform.XProperty, 1000.0, 0.0, 500);
                this.InfoIrisImage.Animate(UIElement.OpacityProperty, 0.1, 1.0, 500);
                gridTab2.Visibility = Visibility.Hidden;
                gridTab3.Visibility = Visibility.Hidden;
                gridTab4.Visibility = Visibility.Hidden;
                gridTab5.Visibility = Visibility.Hidden;
                gridTab6.Visibility = Visibility.Hidden;
                gridTabUpdate.Visibility = Visibility.Hidden;
            }
            else
            {
                gridTab2.Visibility = Visibility.Visible;
                gridTab3.Visibility = Visibility.Visible;
                gridTab4.Visibility = Visibility.Visible;
                gridTab5.Visibility = Visibility.Visible;
                gridTab6.Visibility = Visibility.Visible;
                gridTabUpdate.Visibility = Visibility.Visible;
                // The new image starts offset by the width difference between the two tabs and
                // moves to 0 in 500 ms. Leaving a 600-pixel tab for a 400-pixel one starts it 200
                // px to the right.
                pCurr.AnimateTransform(TranslateTransform.XProperty, GetGridTabItemSize(prev) - GetGridTabItemSize(curr), 0, 500);
                nextItem.Animate(UIElement.OpacityProperty, 0.4, 1.0, 150);
            }

            // Entering tab 7 shows a random phrase from Frazi. Leaving tab 7 asks whether pending
            // connection settings should be applied now.
            if (curr == 7)
            {
                System.Random rnd = new Random();
                m_CoolThemePhrase.Text = Frazi[rnd.Next(Frazi.Count)];
            }
            else if (prev == 7)
            {
                if (irisModelView.IsNeedApplySettings)
                {
                    if (MessageWindow.ShowDialogMessageYesNo("Уставки были изменены и будут применены после перезагрузки устройства. Применить сейчас?", "Предупреждение"))
                    {
                        irisModelView.CloseThreadUpdate();
                        applyConnectionSettings();
                        irisModelView.StartUpdateThread();
                    }
                    // The pending flag is cleared whether or not the user agreed, so the question
                    // is asked once per change.
                    irisModelView.IsNeedApplySettings = false;
                }
            }
            // prev is updated only after the checks above, because they compare against the tab
            // being left.
            prev = curr;

            // The model view learns the new active tab index, and IsNewActiveModel is raised.
            irisModelView.ActiveModel = curr;
            irisModelView.IsNewActiveModel = true;
            // Marks the event handled so it does not bubble further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// Кнопка скачать осциллограммы
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            // While a download runs, a click that left the toggle unchecked cancels the worker,
            // and a click that checked it is undone. In both cases the method then returns, so a
            // second download never starts during a running one.
            if (isLockmutexOscil)
            {
                if (TBut_DownloadAllOsc.IsChecked == false)
                {
                    workerDownloadOscills?.CancelAsync();
                }
            }

            if (isLockmutexOscil)
            {
                if (TBut_DownloadAllOsc.IsChecked == true)
                    TBut_DownloadAllOsc.IsChecked = false;
            }

            if (isLockmutexOscil)
                return;
            // The folder dialog opens at the folder stored in the registry, or c:\ when none is
            // stored. The chosen folder is written back before the download starts.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            var path = GetPathReg();
            folderBrowserDialog.SelectedPath = path == null ? "c:\\" : path;
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SetPathToReg(folderBrowserDialog.SelectedPath);
                // Offset 1 and M5.CountOscil go into WorkParam, but DoWork picks oscillograms by
                // IsSelected, not by these two values.
                StartDownOscills(1, irisModelView.M5.CountOscil, folderBrowserDialog.SelectedPath);
            }
            else
            {
                // Closing the dialog without a folder unchecks the toggle again.
                TBut_DownloadAllOsc.IsChecked = false;
            }
        }

        /// <summary>
        /// A value type passed into the worker and back through ReportProgress and Result. Each
        /// hand-off copies it, so DoWork reassigns arg.Result after every change to keep the final
        /// count.
        /// </summary>
        struct WorkParam
        {
            /// <summary>
            /// Number of oscillograms written to disk during the run; completeWork shows it.
            /// </summary>
            public uint countDownOscill;
            public uint offset;
            public int count;
            /// <summary>
            /// Target folder; each file is written as folder\name.cfg and folder\name.dat.
            /// </summary>
            public string pathFolder;
            /// <summary>
            /// When non-empty, replaces every item's NameOscForPk as the file base name.
            /// </summary>
            public string nameOscill;
            /// <summary>
            /// Set before each progress report so the UI thread knows which entry's percentage to
            /// update.
            /// </summary>
            public M5_Oscill currentOsc;
        }

        /// <summary>
        /// Creates a fresh worker with progress reporting and cancellation enabled for every call.
        /// DoWork runs on a pool thread; worker_ProgressChanged and completeWork are raised on the
        /// context that called RunWorkerAsync, the UI thread here.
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
            workerDownloadOscills.DoWork += new DoWorkEventHandler(DoWork);
            workerDownloadOscills.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            workerDownloadOscills.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork);

            workerDownloadOscills.RunWorkerAsync(wp);
        }

        /// <summary>
        /// For each selected entry in M5.OscillsInfo, the worker opens the device file, reads it
        /// block by block into one buffer, parses it as an IvaOscill, writes the COMTRADE pair,
        /// closes the device file and marks the item downloaded. A failure on one item shows a
        /// message and moves on to the next.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            // The lock and pause flags are set on the worker thread. completeWork clears them,
            // including when this method leaves early.
            isLockmutexOscil = true;
            irisModelView.IsPause = true;
            if (arg.Argument == null)
                return;
            var wp = (WorkParam)arg.Argument;
            // Result is set at once, so completeWork can read a count even when no item succeeds.
            arg.Result = wp;

            bool g = false;

            foreach (var item in irisModelView.M5.OscillsInfo)
            {
                string fileName;
                if (item.IsSelected)
                {
                    item.IsStartDonwloadOsc = true;
                    var lid = item.IdOsc;

                    // File names are the id padded to four digits under /OSC/, so id 7 gives
                    // /OSC/0007.cff.
                    if (g) //gzi
                        fileName = "/OSC/" + lid.ToString("0000") + ".gzi";
                    else
                        fileName = "/OSC/" + lid.ToString("0000") + ".cff";
                    // The returned handle supplies id and sizeFile. A missing or empty file clears
                    // the item's in-progress flag and skips it.
                    var file = Global.modbusClient.GetMemMap((DeviceId)255).OpenFileInf(2, fileName);
                    if (file == null || file.sizeFile == 0)
                    {
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + fileName, "Предупреждение");
                        }));
                        item.IsStartDonwloadOsc = false;
                        continue;
                    }

                    IvaOscill lsj = new IvaOscill();

                    // The whole file is held in memory, in a buffer sized from the reported file
                    // size.
                    int boo = (int)file.sizeFile;
                    var osc = new byte[boo];
                    int i = 0;
                    int cntErr = 0;
                    while (i < boo)
                    {
                        // Cancellation is checked before every block. The device file is closed,
                        // the remaining items are abandoned, and completeWork sees a cancelled
                        // run.
                        if (workerDownloadOscills.CancellationPending == true)
                        {
                            Global.modbusClient.GetMemMap((DeviceId)255).CloseFile(file.id, false);
                            arg.Cancel = true;
                            return;
                        }
                        // Blocks are at most 241 bytes, and the last one takes the remainder: a
                        // 500-byte file is read as 241, 241 and 18 bytes.
                        byte lte = (byte)(((boo - i) / 241 > 0) ? 241 : ((boo - i) % 241));
                        var dd = Global.modbusClient.GetMemMap((DeviceId)255).GetBlockFile(file.id, i, lte);

                        // A reply of five bytes or fewer carries no payload. Up to 10 such replies
                        // are retried with 100 ms pauses, counted across the whole file; after
                        // that the loop stops and the size check below skips the item.
                        if (dd == null || dd.Length <= 5)
                        {
                            if (cntErr >= 10)
                            {
                                break;
                            }
                            cntErr++;
                            Thread.Sleep(100);
                            continue;
                        }

                        // Each reply holds one status byte, then a four-byte offset read with
                        // GetDWord, then the payload from index 5. The copy position comes from
                        // the local counter i.
                        byte status = dd[0];
                        var offset = Modbus.Utility.Convert.GetDWord(dd, 1);

                        //Обновляем ИД
                        wp.currentOsc = item;
                        // Progress is the share of bytes already copied before this block: 241 of
                        // 500 gives 48.
                        workerDownloadOscills?.ReportProgress((int)(((double)i / boo) * 100.0), wp);

                        // The copy takes no more than was requested, so a longer reply cannot run
                        // past the end of osc.
                        int payloadSize = Math.Min(lte, dd.Length - 5);
                        Array.Copy(dd, 5, osc, i, payloadSize);
                        i += payloadSize;
                    }

                    // A file still short after the retries ends only this item, with a warning.
                    if (i != boo)
                    {
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageWindow.ShowDialogMessage("Не удалось загрузить данные осциллограммы: " + fileName, "Предупреждение");
                        }));
                        continue;
                    }

                    try
                    {
                        if (g) //gzi
                        {
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                using (MemoryStream stream = new MemoryStream(osc))
                                {
                                    using (var zip = new GZipStream(stream, CompressionMode.Decompress))
                                    {
                                        byte[] buffer = new byte[4096];
                                        int c;
                                        do
                                        {
                                            c = zip.Read(buffer, 0, 4096);
                                            memoryStream.Write(buffer, 0, c);
                                        } while (c == 4096);
                                        lsj.Parse(memoryStream.ToArray(), DevicesIris.Iris120);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The raw bytes are parsed with the Iris120 layout.
                            lsj.Parse(osc, DevicesIris.Iris120);
                        }
                    }
                    catch (Exception)
                    {
                        // A parse or decompression error skips the item without writing any files.
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + fileName, "Предупреждение");
                        }));
                        continue;
                    }

					var sf = wp.nameOscill;
					// Without a fixed name, each oscillogram keeps its own NameOscForPk. With one,
					// every item in the run gets the same base name.
					var fn = wp.pathFolder + "\\" + (sf.Length > 0 ? sf : item.NameOscForPk);
                    try
                    {
                        // Writes the .cfg and .dat pair. On failure a message box is shown and the
                        // item stays selected.
                        OscillogramToComtradeConverter.CreateComtradeFiles(lsj, fn + ".cfg", fn + ".dat", 0);
                    }
                    catch (Exception e)
                    {
                        System.Windows.MessageBox.Show("Ошибка создания cfg и dat файлов");
                        Console.WriteLine("CatchedException OScillDownload");
                        continue;
                    }

                    // The device file is closed only after the files were written; the item is
                    // then unselected and counted.
                    Global.modbusClient.GetMemMap((DeviceId)255).CloseFile(file.id, false);

                    item.IsDownloaded = true;
                    item.IsSelected = false;
                    item.IsStartDonwloadOsc = false;

                    wp.offset++;
                    wp.countDownOscill++;
                    arg.Result = wp;

                    // A 100 ms pause separates successive items.
                    Thread.Sleep(100);
                }
            }
            // Recomputes the downloaded flags after the loop. This line is not reached on
            // cancellation.
            irisModelView.M5.UpdateOscIsDownloadedFlag();
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread and writes the percentage into the oscillogram entry carried
            // in the progress payload.
            var wp = (WorkParam)e.UserState;
            wp.currentOsc.PercentDownload = e.ProgressPercentage;
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            int val = 0;
            // Passwords shorter than four characters are refused here; longer ones pass this
            // check.
            if (NewPass.Password.Length < 4)
            {
                MessageWindow.ShowDialogMessage("Не удалось изменить пароль.\nПароль должен содержать 4 цифры", "Предупреждение");
                return;
            }
            // The text must parse as an int, so "0123" is written as 123. It goes to setting 21
            // only after checkedPass; a parse failure, a failed access check and a rejected write
            // all end in the same generic message.
            if (int.TryParse(NewPass.Password, out val))
            {
                if (checkedPass())
                {
                    if (Global.modbusClient.GetMemMap((DeviceId)255).SetUst(21, val))
                    {
                        irisModelView.IsErrMessage = false;
                        MessageWindow.ShowDialogMessage("Пароль изменен", "Предупреждение");
                        return;
                    }
                }
            }
            MessageWindow.ShowDialogMessage("Не удалось применить пароль", "Предупреждение");
        }

        private void ComboBox_SelectionChanged_3(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ComboBox_SelectionChanged_4(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count != 0 && e.RemovedItems.Count != 0)
            {
                var prevVal = (ComboBoxItem)e.RemovedItems[0];
                var newVal = (ComboBoxItem)e.AddedItems[0];

                Global.modbusClient?.GetMemMap((DeviceId)255)?.GetAccess();
            }
            // Assigns U2n.Value to itself, which runs its setter again with the current value.
            irisModelView.M3.U2n.Value = irisModelView.M3.U2n.Value;
        }

        private void ComboBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        private void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {

            // Runs after DoWork ends, whether it finished, was cancelled or threw. It resets the
            // download percentages, clears the lock and both pause flags, and unchecks the toggle.
            try
            {
                irisModelView.M5.ResetOscillInfoPercentDown();
                isLockmutexOscil = false; irisModelView.IsPauseThreadUpdate = false; irisModelView.IsPause = false;
                TBut_DownloadAllOsc.IsChecked = false;
                // Result is read only for a run that was not cancelled, because
                // RunWorkerCompletedEventArgs.Result throws for a cancelled run. The count is
                // shown and the registry folder is opened through the shell; an exception from
                // Result after a failed DoWork is swallowed by the catch.
                if (e.Cancelled == false)
                {
                    MessageWindow.ShowDialogMessage("Запись осциллограмм завершена. \nКоличество записанных осциллограмм: " + ((WorkParam)e.Result).countDownOscill.ToString(), "Информация");
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = GetPathReg(),
                        UseShellExecute = true,
                        Verb = "open"
                    });
                }
            }
            catch { }
        }

        void PcLogSelectedEvent(object sender, RoutedEventArgs e)
        {
            StartDownLoadPclog();
        }

        public void StopBgDownloadingOsc()
        {
            // Only requests cancellation. The worker stops at its next block check, and
            // completeWork still runs.
            if (this.workerDownloadOscills != null && this.workerDownloadOscills.IsBusy && this.workerDownloadOscills.WorkerSupportsCancellation)
                this.workerDownloadOscills.CancelAsync();
        }

        public void StopBgDownloadingLog()
        {
            // Only requests cancellation. DoWork_pclog stops at its next block check, and
            // completeWork_pclog still runs.
            if (this.workerDownloadPclog != null && this.workerDownloadPclog.IsBusy && this.workerDownloadPclog.WorkerSupportsCancellation)
                this.workerDownloadPclog.CancelAsync();
        }

        public void StartDownLoadPclog()
        {
            // Offline, test data is generated instead of reading from the device.
            if (irisModelView.IsOffline)
            {
                irisModelView.PcLogModelView.GenerateTestData();
                return;
            }
            // A new worker starts only when no previous one is running, so repeated calls during a
            // download are ignored.
            if (workerDownloadPclog == null || (!workerDownloadPclog.IsBusy))
            {
                PclogProgressBar.Visibility = Visibility.Visible;
                workerDownloadPclog = new BackgroundWorker();
                workerDownloadPclog.WorkerReportsProgress = true;
                workerDownloadPclog.WorkerSupportsCancellation = true;
                workerDownloadPclog.DoWork += new DoWorkEventHandler(DoWork_pclog);
                workerDownloadPclog.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged_pclog);
                workerDownloadPclog.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork_pclog);

                workerDownloadPclog.RunWorkerAsync();
            }
        }


        private void DoWork_pclog(object sender, DoWorkEventArgs arg)
        {
            // Reads /s/pclh and then /s/pcld into separate buffers for the log model. It sets the
            // same lock and pause flags as the oscillogram worker, and completeWork_pclog clears
            // them.
            isLockmutexOscil = true;
            irisModelView.IsPause = true;
            irisModelView.IsPauseThreadUpdate = true;

            var worker = (sender as BackgroundWorker);
            string[] fileNames = { "/s/pclh", "/s/pcld" };
            for (int w = 0; w < 2; ++w)
            {
                var file = Global.modbusClient.GetMemMap((DeviceId)255).OpenFileInf(2, fileNames[w]);
                // A missing or empty file leaves that file's previous raw data in place.
                if (file == null || file.sizeFile == 0)
                    continue;

                int boo = (int)file.sizeFile;
                var osc = new byte[boo];
                int i = 0;
                while (i < boo)
                {
                    // Cancellation ends the whole run, and nothing from the current file is
                    // stored.
                    if (worker.CancellationPending == true)
                    {
                        arg.Cancel = true;
                        return;
                    }
                    // Same block rule as the oscillogram download: at most 241 bytes, with the
                    // remainder last.
                    byte lte = (byte)(((boo - i) / 241 > 0) ? 241 : ((boo - i) % 241));
                    var dd = Global.modbusClient.GetMemMap((DeviceId)255).GetBlockFile(file.id, i, lte);
                    // Unlike the oscillogram loop there are no retries. The first empty reply ends
                    // this file, and the partly filled buffer is still stored below.
                    if (dd == null || dd.Length <= 5)
                    {
                        break;
                    }

                    //Обновляем ИД
                    worker.ReportProgress(50 * w + (int)(((double)i / boo) * 50.0));

                    // Progress splits 0 to 100 into halves, one per file: the second file at half
                    // its size reports 50 + 25 = 75. The payload is taken from index 5 of each
                    // reply.
                    Array.Copy(dd, 5, osc, i, dd.Length - 5);
                    i += (dd.Length - 5);
                }

                // The device file is closed, then the buffer goes to pclh_raw for the first name
                // and pcld_raw for the second.
                Global.modbusClient.GetMemMap((DeviceId)255).CloseFile(file.id, false);
                if (w == 0)
                {
                    irisModelView.PcLogModelView.pclog_rawData.pclh_raw = osc;
                }
                else
                {
                    irisModelView.PcLogModelView.pclog_rawData.pcld_raw = osc;
                }
            }
        }

        private void worker_ProgressChanged_pclog(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread and hands the percentage to the log model.
            irisModelView.PcLogModelView.PercentDownload = e.ProgressPercentage;
        }

        /// <summary>
        /// Parses whatever raw data arrived, then clears every pause and lock flag. Any exception
        /// is swallowed and the flags are still cleared.
        /// </summary>
        private void completeWork_pclog(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                PclogProgressBar.Visibility = Visibility.Hidden;

                irisModelView.PcLogModelView.ParseRawData();
            }
            catch { }
            finally
            {
                isLockmutexOscil = false;
                irisModelView.IsPause = false;
                irisModelView.IsPauseThreadUpdate = false;
                TBut_DownloadAllOsc.IsChecked = false;
            }
        }

        private void SetPathToReg(string path)
        {
            // Writes the folder as value Path under HKCU\MT\KIWI. Both keys must already exist,
            // since OpenSubKey returns null for a missing key.
            RegistryKey OSubKey = Registry.CurrentUser.OpenSubKey("MT");
            RegistryKey KLev = OSubKey.OpenSubKey("KIWI", true);
            KLev.SetValue("Path", path);
        }

        private void CB_MulK_Checked(object sender, RoutedEventArgs e)
        {
            // CB_MulK and CB_MulM exclude each other: checking one unchecks the other.
            if (CB_MulM.IsChecked.GetValueOrDefault())
                CB_MulM.IsChecked = false;

        }

        private void CB_MulM_Checked(object sender, RoutedEventArgs e)
        {
            if (CB_MulK.IsChecked.GetValueOrDefault())
                CB_MulK.IsChecked = false;
        }

        private void TextBox_StylusButtonDown(object sender, StylusButtonEventArgs e)
        {

        }

        private void TabItem_Loaded_1(object sender, RoutedEventArgs e)
        {

        }

        int GetSpeedRate(int index)
        {
            // Turns a list index into a baud rate: 0 gives 9600, 4 gives 38400 and 6 gives 115200.
            // Any other index gives 0.
            int[] speed = { 9600, 14400, 19200, 28800, 38400, 57600, 115200 };
            if (index >= 0 && index < speed.Length)
                return speed[index];
            return 0;
        }

        bool IsConnectionOverBT()
        {
            // Decided only by the transport's Modbus address.
            var dev = Global.modbusClient.GetMemMap((DeviceId)255).modbusTransport;
            if (dev.AddrMb == 0xF8)	//BT
                return true;
            return false;
        }

        bool applyConnectionSettings()
        {
            // Needs a positive access level; without one, nothing is sent and the pending flag
            // stays set.
            if (!checkedPass())
                return false;

			// The pending flag is cleared before the device is told to apply its connection
			// settings. Over Bluetooth the method returns right after that call.
			irisModelView.IsNeedApplySettings = false;
			((Modbus.MemoryMap.MemoryMapDevice.MMIrisBase)(Global.modbusClient.GetMemMap((DeviceId)255))).ApplyConnectionSettings();
            if (IsConnectionOverBT())
                return true;

            // SpeedMb holds a list index that GetSpeedRate converts to a baud rate; an unknown
            // index gives 0.
            int speedRate = GetSpeedRate(Convert.ToInt32(irisModelView.M6.SpeedMb.ActualValue));
            int parity = Convert.ToInt32(irisModelView.M6.Parity.ActualValue);
            int stopbits = Convert.ToInt32(irisModelView.M6.StopBits.ActualValue);
            int addr = Convert.ToInt32(irisModelView.M6.AddresMb.ActualValue);
            string port = irisModelView.DeviceData.PortName;
            // The M6 values are copied into DeviceData before the reconnect, so ReconectDevice
            // opens the link with the new address, stop bits, parity and speed.
            irisModelView.DeviceData.AddrMb = addr;
            irisModelView.DeviceData.StopBit = stopbits;
            irisModelView.DeviceData.Parity = parity;
            irisModelView.DeviceData.Baudrate = speedRate;
            // Blocks the calling thread, the UI thread for the button handlers, for 3 s before
            // reconnecting.
            Thread.Sleep(3000);
            irisModelView.ReconectDevice();
            return true;
        }

        private void applyIec101_Click(object sender, RoutedEventArgs e)
        {
            // Polling is paused around the apply only for serial links; over Bluetooth the thread
            // keeps running.
            if (!IsConnectionOverBT())
                irisModelView.CloseThreadUpdate();
            applyConnectionSettings();
            if (!IsConnectionOverBT())
                irisModelView.StartUpdateThread();
        }

        private void Btn_ResetMaxim_Click(object sender, RoutedEventArgs e)
        {
            // The user confirms first, and the access check follows. A failed check sends nothing.
            if (MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний максиметров?", "Информация"))
            {
                if (!checkedPass())
                    return;
                Global.modbusClient?.GetMemMap((DeviceId)255)?.ResetMaxim();
            }
        }

        private void Btn_ReadCakibrSetting(object sender, RoutedEventArgs e)
        {
            irisModelView.M7.UpdateSettings();
        }

        private void Btn_ResetToFactory(object sender, RoutedEventArgs e)
        {
            Global.modbusClient.GetMemMap((DeviceId)255)?.RecoveryFactoryTableCalibr();
        }

        private void Btn_SaveToFlash(object sender, RoutedEventArgs e)
        {
            Global.modbusClient.GetMemMap((DeviceId)255)?.SaveTableCalibr();
        }

        private void SecVal_Checked(object sender, RoutedEventArgs e)
        {
            // Calls made while InitValueUst initialises the device are ignored.
            if (Global.IsInitDevice)  //фикс ошибка, которая обрабатывается во время выполнияя метода InitDevice(), т.к. она вызывает перезагрузку дочерней вкладки!!!!
                Global.modbusClient.GetMemMap((DeviceId)255)?.SetTypeValueFCiC(false);
        }

        /// <summary>
        /// Checking the ADC option sends true to SetTypeValueFCiC and SecVal_Checked sends false,
        /// in both cases only while Global.IsInitDevice is set.
        /// </summary>
        private void AdcVal_Checked(object sender, RoutedEventArgs e)
        {
            if (Global.IsInitDevice)  //фикс ошибка, которая обрабатывается во время выполнияя метода InitDevice(), т.к. она вызывает перезагрузку дочерней вкладки!!!!
                Global.modbusClient.GetMemMap((DeviceId)255)?.SetTypeValueFCiC(true);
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

        string GetPathReg()
        {
            // Reads Path from HKCU\MT\KIWI. A missing key or value, or any exception, gives null.
            try
            {
                RegistryKey OSubKey = Registry.CurrentUser.OpenSubKey("MT");
                RegistryKey KLev = OSubKey.OpenSubKey("KIWI");
                var path = KLev.GetValue("Path");
                return path == null ? null : path.ToString();
            }
            catch
            {
                return null;
            }
        }

        private void ComboBox_SelectionChanged_5(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the selection on an item whose text ends with SelectedValue. If the current
            // item's text does not, the first item that matches is selected instead. Nothing
            // changes when no item matches or when either value is missing.
            var cb = (ComboBox)sender;
            int index = cb.SelectedIndex;
            string str = (string)cb.SelectedValue;
            if (index < 0 || str == null)
                return;
            if (!(cb.Items[index].ToString().EndsWith(str)))
            {
                for (int i = 0; i < cb.Items.Count; ++i)
                {
                    if (cb.Items[i].ToString().EndsWith(str))
                    {
                        cb.SelectedIndex = i;
                        break;
                    }
                }

            }
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left press, after the access check, writes SetDo(0, false). Btn_ResetDV_Click
            // writes the same output with true.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!checkedPass())
                    return;
                Global.modbusClient.GetMemMap((DeviceId)255).SetDo(0, false);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
			// Writes the value of bit NumBitPo to MaskValue only while that bit is clear in the
			// current mask; for NumBitPo 3 the value written is 8. CheckBox_Unchecked writes the
			// same value only while the bit is set, so each handler writes only when the box and
			// the mask disagree.
			var poSign = (M4_PoSign)((CheckBox)sender).DataContext;
			if (((ulong)poSign.pPoFlagsDo.MaskValue & (1ul << poSign.NumBitPo)) == 0)
			{
				poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
			}
		}

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var poSign = (M4_PoSign)((CheckBox)sender).DataContext;
			// A null DataContext is skipped here, and nothing is written.
			if (poSign != null && ((ulong)poSign.pPoFlagsDo.MaskValue & (1ul << poSign.NumBitPo)) > 0)
            {
                poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
            }
        }

        private void CheckBox_Checked_Rs485(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Unchecked_Rs485(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonUpateHardware(object sender, RoutedEventArgs e)
        {
            // Without a memory map nothing happens. Address 249 skips the password check. Offline,
            // files are updated through UpdateFilesOffline.
            if (Global.modbusClient.GetMemMap((DeviceId)255) == null)
                return;

            if (irisModelView.DeviceData.AddrMb != 249)
            {
                if (!checkedPass())
                    return;
            }

            if (irisModelView.IsOffline)
            {
                irisModelView.MUpdate.UpdateFilesOffline();
                return;
            }

            irisModelView.MUpdate.UpdateFiles();
        }

        private void ButtonReloadTest(object sender, RoutedEventArgs e)
        {
            // Same guards as ButtonUpateHardware, without the offline branch.
            if (Global.modbusClient.GetMemMap((DeviceId)255) == null)
                return;
            if (irisModelView.DeviceData.AddrMb != 249)
            {
                if (!checkedPass())
                    return;
            }
            irisModelView.MUpdate.TestReload();
        }

        private void Button_Click_UpdatePO(object sender, RoutedEventArgs e)
        {

        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a Ctrl+click selects a file for slot 0; a plain click does nothing.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                irisModelView.MUpdate.SelectFileForUpdate(0);  // 0 - A20
            }
        }

        private void TextBlock_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            // Only a Ctrl+click selects a file for slot 1.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                irisModelView.MUpdate.SelectFileForUpdate(1);    // 1 - BLE
            }
        }

        private void CheckBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a Ctrl+click flips IsNeedUpdate of file 0.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                irisModelView.MUpdate.Files[0].IsNeedUpdate = !irisModelView.MUpdate.Files[0].IsNeedUpdate; // 0 - A20
            }
            e.Handled = true; // no toggle of its own: the box shows IsNeedUpdate
            ((CheckBox)sender).ReleaseMouseCapture(); // taken by its press
        }

        private void CheckBox_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                irisModelView.MUpdate.Files[1].IsNeedUpdate = !irisModelView.MUpdate.Files[1].IsNeedUpdate;    // 1 - BLE
            }
            e.Handled = true; // no toggle of its own: the box shows IsNeedUpdate
            ((CheckBox)sender).ReleaseMouseCapture(); // taken by its press
        }

        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int val = cb.SelectedIndex;
            // Skips when nothing is selected; otherwise it forces SelectedItem to match
            // SelectedIndex.
            if (val < 0 || cb.SelectedItem == null)
                return;
            if (cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];
        }

        /// <summary>
        /// Both helpers touch pb_progress, a UI element, so they must be called on the UI thread.
        /// </summary>
        public bool UpdatePercent(int percent) { pb_progress.Value = percent; return true; }
        public bool PbCollapsed() { pb_progress.Visibility = Visibility.Collapsed; return true; }

        private void ResetTechUchet_Click(object sender, RoutedEventArgs e)
        {
            // The user confirms first, and the access check follows. A failed check sends nothing.
            if (MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний технического учета?", "Информация"))
            {
                if (!checkedPass())
                    return;
                Global.modbusClient?.GetMemMap((DeviceId)255)?.ResetTechRegistration();
            }
        }

        private void PoOscBorders_AddChecked()
        {
            // Called after the tile tables are rebuilt. Every tile whose output has
            // IsCheckedCheckbox set is added to the matching viewed list. The tiles were just
            // created with isChecked false and the lists cleared, so PoDoAdd finds them consistent
            // and adds each one.
            foreach (Border poButtonBorder in PoOscPrimary_GridAdd.Children)
            {
                var posModel = (PoDoCheckedModel)poButtonBorder.DataContext;
                int poSignIndex = posModel.Index;
                M4_PoSign poSign = irisModelView.M5.PoOscPrimary[poSignIndex];
                if (!poSign.IsCheckedCheckbox) continue;
                PoDoAdd(posModel, poSign, poButtonBorder, irisModelView.M5.PoOscPrimaryViewed);
            }
            foreach (Border poButtonBorder in PoOsc_GridAdd.Children)
            {
                var posModel = (PoDoCheckedModel)poButtonBorder.DataContext;
                int poSignIndex = posModel.Index;
                M4_PoSign poSign = irisModelView.M5.PoOsc[poSignIndex];
                if (!poSign.IsCheckedCheckbox) continue;
                PoDoAdd(posModel, poSign, poButtonBorder, irisModelView.M5.PoOscViewed);
            }
        }

        private void CreatePo_SelectionTables()
        {
            // Runs on the dispatcher because the online path reaches it from the BeginInvoke
            // callback thread. The four viewed lists are cleared first, the two M4 lists included.
            // Both oscillogram tables are then built with 4 columns and their checked outputs
            // restored, and DI0_View builds its own tables.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                irisModelView.M4.PoDoViewed.Clear();
                irisModelView.M4.PoDoPrimaryViewed.Clear();
                irisModelView.M5.PoOscViewed.Clear();
                irisModelView.M5.PoOscPrimaryViewed.Clear();
                CreatePoTable(4, PoOsc_GridAdd, irisModelView.M5.poOscCheckedList, irisModelView.M5.PoOsc, PoOsc_BorderAdd_MouseDown);
                CreatePoTable(4, PoOscPrimary_GridAdd, irisModelView.M5.poOscPrimaryCheckedList, irisModelView.M5.PoOscPrimary,
                    PoOscPrimary_BorderAdd_MouseDown);
                PoOscBorders_AddChecked();
                DI0_View.CreatePoTables();
            });
        }


        private void CreatePoTable(int columnsCount, Grid grid, List<PoDoCheckedModel> list,
            SortableObservableCollection<M4_PoSign> poDoList, MouseButtonEventHandler func)
        {
            // Rebuilds grid and list from scratch with one tile per output in list order, so tile
            // i, list[i] and poDoList[i] describe the same output; DelElement relies on that
            // order. Rows are rounded up: 10 outputs in 4 columns need 3 rows, and the last row
            // holds 2 tiles.
            int index = 0;
            list.Clear();
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();
            int rowsCount = poDoList.Count / columnsCount;
            int remainings = poDoList.Count % columnsCount;
            if (remainings != 0)
            {
                rowsCount++;
            }
            for (int j = 0; j < columnsCount; j++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            for (int j = 0; j < rowsCount; j++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }

            Style bordStyle = Application.Current.FindResource("PoButtonBorderStyle") as Style;
            Style textBlockStyle = Application.Current.FindResource("PoButtonTextBlockStyle") as Style;

            for (int rowIndex = 0; rowIndex < rowsCount; rowIndex++)
            {
                if (poDoList.Count <= index) break;
                for (int columnIndex = 0; columnIndex < columnsCount; columnIndex++)
                {
                    if (poDoList.Count <= index) break;
                    Border bord = new Border();
                    TextBlock textBlock = new TextBlock();
                    textBlock.Style = textBlockStyle;
                    bord.Style = bordStyle;
                    bord.SetValue(Grid.RowProperty, rowIndex);
                    bord.SetValue(Grid.ColumnProperty, columnIndex);
                    bord.Child = textBlock;
                    bord.MouseDown += new MouseButtonEventHandler(func);
                    // Labels drop every " =" from the output name; the tooltip shows the output's
                    // Tip.
                    string val = poDoList[index].Name.Replace(" =", "");
                    list.Add(new PoDoCheckedModel { Name = val, Index = index, isChecked = false, po = poDoList[index] });
                    textBlock.Text = val;

                    // list[index] is the entry just added, because list was cleared above and
                    // filled in the same order.
                    bord.DataContext = list[index];
                    textBlock.DataContext = list[index];
                    ToolTip toolTip = new ToolTip();
                    TextBlock tooltipText = new TextBlock();
                    tooltipText.Text = poDoList[index].Tip;
                    toolTip.Content = tooltipText;
                    bord.ToolTip = toolTip;
                    grid.Children.Add(bord);
                    index++;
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
            // Each click toggles the panel between Visible and Collapsed.
            PoOsc_BorderAdd.Visibility = PoOsc_BorderAdd.Visibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private void ShowPoOscPrimaryBorder(object sender, RoutedEventArgs e)
        {
            PoOscPrimary_BorderAdd.Visibility = PoOscPrimary_BorderAdd.Visibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private void PoDo_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the clicked output in or out of the M4 viewed list through PoDoAdd.
            Border border = (Border)sender;
            PoDoCheckedModel dataUctx = (PoDoCheckedModel)border.DataContext;
            int index = dataUctx.Index;
            M4_PoSign poSign = irisModelView.M4.PoDo[index];
            PoDoAdd(dataUctx, poSign, border, irisModelView.M4.PoDoViewed);
        }

        private void PoDoPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel dataUctx = (PoDoCheckedModel)border.DataContext;
            int index = dataUctx.Index;
            M4_PoSign poSign = irisModelView.M4.PoDoPrimary[index];
            PoDoAdd(dataUctx, poSign, border, irisModelView.M4.PoDoPrimaryViewed);
        }
        private void PoOsc_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A tile click first keeps the device mask in step with the tile. When the tile is
            // unchecked and the output's checkbox is off with its bit clear, or the tile is
            // checked and the checkbox is on with its bit set, the bit value is written to
            // MaskValue.
            Border border = (Border)sender;
            PoDoCheckedModel dataUctx = (PoDoCheckedModel)border.DataContext;
            int index = dataUctx.Index;
            M4_PoSign poSign = irisModelView.M5.PoOsc[index];
            bool flagsWasChanged = false;
            // Snapshot of the mask, used below to see whether that write took effect.
            uint flags = poSign.pPoFlagsDo.MaskValue;
            if (!dataUctx.isChecked)
            {
                if (!poSign.IsCheckedCheckbox && ((ulong)poSign.pPoFlagsDo.MaskValue & (1ul << poSign.NumBitPo)) == 0)
                {
                    poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                    flagsWasChanged = true;
                }           
            } else
            {
                if (poSign.IsCheckedCheckbox && ((ulong)poSign.pPoFlagsDo.MaskValue & (1ul << poSign.NumBitPo)) > 0)
                {
                    poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                    flagsWasChanged = true;
                }
            }
            // If a write was made but MaskValue reads back unchanged, the tile is left as it is.
            // Otherwise PoDoAdd toggles the output in PoOscViewed.
            if (flagsWasChanged && flags == poSign.pPoFlagsDo.MaskValue) return;
            PoDoAdd(dataUctx, poSign, border, irisModelView.M5.PoOscViewed);
        }

        private void PoOscPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same logic as PoOsc_BorderAdd_MouseDown, applied to the primary oscillogram list.
            Border border = (Border)sender;
            PoDoCheckedModel dataUctx = (PoDoCheckedModel)border.DataContext;
            int index = dataUctx.Index;
            M4_PoSign poSign = irisModelView.M5.PoOscPrimary[index];
            bool flagsWasChanged = false;
            uint flags = poSign.pPoFlagsDo.MaskValue;
            if (!dataUctx.isChecked)
            {
                if (!poSign.IsCheckedCheckbox && ((ulong)poSign.pPoFlagsDo.MaskValue & (1ul << poSign.NumBitPo)) == 0)
                {
                    poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                    flagsWasChanged = true;
                }
            }
            else
            {
                if (poSign.IsCheckedCheckbox && ((ulong)poSign.pPoFlagsDo.MaskValue & (1ul << poSign.NumBitPo)) > 0)
                {
                    poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                    flagsWasChanged = true;
                }
            }
            if (flagsWasChanged && flags == poSign.pPoFlagsDo.MaskValue) return;
            PoDoAdd(dataUctx, poSign, border, irisModelView.M5.PoOscPrimaryViewed);
        }

        private void UserViewPo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            PoDoCheckedModel dataUctx = (PoDoCheckedModel)border.DataContext;
            // Starts a move drag carrying the tile's PoDoCheckedModel. WPF stores the object under
            // its full type name, which UserViewItem_Drop asks for.
            DragDrop.DoDragDrop(border, border.DataContext, DragDropEffects.Move);
        }

        /// <summary>
		/// Добавляет значение в выбранную таблицу 
		/// </summary>
		/// <param name="dataContext">модель  зарезервированного UI</param>
		/// <param name="poSign">ПО/ДО</param>
		/// <param name="border">кнопка</param>
		/// <param name="poDoList">тбалица в которую выход будет добавлен </param>
		private void PoDoAdd(PoDoCheckedModel dataContext, M4_PoSign poSign, Border border, SortableObservableCollection<M4_PoSign> poDoList)
        {
            // List membership must match isChecked before the toggle, and a mismatch throws. When
            // they match, the output is removed if present or added if not, then isChecked flips.
            bool isAlreadyAdded = poDoList.Contains(poSign);
            TextBlock textBlock = (TextBlock)border.Child;
            if (isAlreadyAdded != dataContext.isChecked)
            {
                throw new ArgumentException("Добавляемый выход уже в списке добавленных");
            }
            if (isAlreadyAdded)
            {
                poDoList.Remove(poSign);
            }
            else
            {
                poDoList.Add(poSign);
            }
            dataContext.isChecked = !dataContext.isChecked;
        }

        private void DelElement(M4_PoSign poSign, SortableObservableCollection<M4_PoSign> poDoList, SortableObservableCollection<M4_PoSign> poDoViewedList,
            Grid poDoAddGrid)
        {
            // Removes an output by simulating a left press on its tile, so the same MouseDown
            // handler and mask logic run as for a real click. The tile is found at the output's
            // index in the full list, which matches its position in the grid.
            int dataIndex = poDoList.IndexOf(poSign);
            Border border = (Border)poDoAddGrid.Children[dataIndex];
            MouseButtonEventArgs eventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
            eventArgs.RoutedEvent = Mouse.MouseDownEvent;
            border.RaiseEvent(eventArgs);
        }

        private void PoDelButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            ListView parentList = VisualTreeHelpers.FindParent<ListView>(button);
            M4_PoSign poSign = (M4_PoSign)button.DataContext;
            // The name of the owning ListView decides which oscillogram list the output belongs
            // to. A button outside both lists does nothing.
            if (parentList !=null && parentList.Name == "lv_oscSec")
            {
                DelElement(poSign, irisModelView.M5.PoOsc, irisModelView.M5.PoOscViewed, PoOsc_GridAdd);
            }
            if (parentList != null && parentList.Name == "lv_oscPrim")
            {
                DelElement(poSign, irisModelView.M5.PoOscPrimary, irisModelView.M5.PoOscPrimaryViewed, PoOscPrimary_GridAdd);
            }
        }

        private void UserViewItem_Drop(object sender, DragEventArgs e)
        {
            // Handles a tile dropped on a user-view slot whose number comes from border.Tag. An
            // empty slot takes the dragged item. A slot holding a different item passes the
            // checked flag from the old item to the new one.
            Border border = (Border)sender;
            PoDoCheckedModel dataPrevContext = null;
            TextBlock textBlock = (TextBlock)border.Child;
            Style userViewContentStyle = Application.Current.FindResource("PoUserView") as Style;
            try
            {
                // A DataContext that is not a PoDoCheckedModel is treated as an empty slot.
                dataPrevContext = (PoDoCheckedModel)border.DataContext;
            }
            catch
            {; }
            var index = Convert.ToInt32(border.Tag);
            var dataDragContext = (PoDoCheckedModel)e.Data.GetData("IRIS.ModelView.PoDoCheckedModel");
            if (dataDragContext == null)
                return;
            if (!checkedPass())
                return;
            if (dataPrevContext == null)
            {
                border.DataContext = dataDragContext;
                dataDragContext.isChecked = true;
                textBlock.Text = dataDragContext.Name;
                border.Style = userViewContentStyle;
            }
            else if (dataPrevContext != dataDragContext)
            {
                dataDragContext.isChecked = true;
                dataPrevContext.isChecked = false;
                textBlock.Text = dataDragContext.Name;
                border.DataContext = dataDragContext;
                border.Style = userViewContentStyle;
            }
            // After the access check, the slot setting is set to the dragged item's index and
            // written to the device, even when the same item was dropped again.
            irisModelView.userModelView.userViewUst[index].Value = dataDragContext.Index;
            irisModelView.userModelView.userViewUst[index].SetUstValToModbus();
        }

        private void CB_SelectMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Recomputes the voltage limits in M3 whenever the mode selection changes.
            irisModelView?.M3.UpdateVoltageGrans();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ComboBox_SelectionChanged_OscView(object sender, SelectionChangedEventArgs e)
        {
            // After re-syncing the selection, refreshes the oscillogram duration. Online it is
            // setting 231 divided by 1000, so 1500 gives 1.5; offline the model view supplies it.
            // Any exception is swallowed.
            int val = (sender as ComboBox).SelectedIndex;
            ComboBox cb = (ComboBox)sender;
            if (val >= 0 && cb.SelectedItem != cb.Items[val])
                cb.SelectedItem = cb.Items[val];

            try
            {
                if (!isOfflineView)
                {
                    if (Global.modbusClient.GetMemMap((DeviceId)255) != null)
                    {
                        var duration = Global.modbusClient.GetMemMap((DeviceId)255).GetUst(231);
                        irisModelView.M5.DurationOscill = duration / 1000.0;
                    }
                }
                else
                {
                    irisModelView.M5.DurationOscill = irisModelView.SetDurationOscillOffline();
                }
            }
            catch
            {

            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = (Slider)sender;
            int pred = (int)slider.Value;
            // With no access reply nothing is written and the slider keeps its new position.
            byte? UD = Global.modbusClient?.GetMemMap((DeviceId)255)?.GetAccess();
            if (UD == null)
                return;
            // At level 0 the password is asked first. On success the value is stored and sent; on
            // failure the slider returns to the model value. A positive level writes directly.
            if (UD <= 0)
            {
                if (NewEvetsAuthorization())
                {
                    irisModelView.M3.Bright.Value = pred;
                    Global.modbusClient.GetMemMap((DeviceId)255).SetUst(irisModelView.M3.Bright.Id, pred);
                }
                else
                {
                    slider.Value = (double)irisModelView.M3.Bright.Value;
                }
                return;
            }
            irisModelView.M3.Bright.Value = pred;
            Global.modbusClient.GetMemMap((DeviceId)255).SetUst(irisModelView.M3.Bright.Id, pred);
        }

        public void PbVisible()
        {
            pb_progress.Visibility = Visibility.Visible;
        }

        private void Button_Click_SavePcLog(object sender, RoutedEventArgs e)
        {
            irisModelView.PcLogModelView.Save();
        }

        private void SelectAllOsc_Click(object sender, RoutedEventArgs e)
        {
            // The select-all checkbox sets IsSelected on every oscillogram entry to its own
            // checked state.
            var isChecked = (sender as CheckBox).IsChecked.Value;
            foreach (var osc in irisModelView.M5.OscillsInfo)
            {
                osc.IsSelected = isChecked;
            }
        }

        private void LBListOscills_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Stops the list from scrolling itself and re-raises the wheel event on its logical
            // parent, so the enclosing container scrolls instead.
            if (sender is ListView && !e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = ListView.MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }

        private void Button_Click_LoadPcLog(object sender, RoutedEventArgs e)
        {
            irisModelView.PcLogModelView.Load();
        }

        private void ButtonFormatClick(object sender, RoutedEventArgs e)
        {
            // Offline there is nothing to format.
            if (BaseModelView.IsOffline)
                return;

            if (!checkedPass())
            {
                MessageWindow.ShowDialogMessage("Недостаточно прав доступа", "Предупреждение");
                return;
            }

            // Any result other than "Cancel" counts as confirmation.
            if (MessageWindow.ShowDialogMessage("Все журналы будут удалены, уставки сброшены. Продолжить?", "Предупреждение") == "Cancel")
            {
                return;
            }

			// Settings are first saved under the user's Documents folder as
			// MT\IRIS\Iris-96_<serial>_<yyyyMMdd_HHmmss>.iris96, with the folder created if
			// needed.
			string pathFk = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar
				 + "MT" + Path.DirectorySeparatorChar + "IRIS" + Path.DirectorySeparatorChar;

            Directory.CreateDirectory(pathFk);
            pathFk += "Iris-96_" + irisModelView.DeviceData.SerialNum.ToString() + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".iris96";

            // Polling is stopped before the save. It is not restarted here, because the method
            // ends by returning to the main page or by one of the early returns below.
            irisModelView.CloseThreadUpdate();
            if (irisModelView.SaveSettingsToPK_File(pathFk))
            {
                MessageWindow.ShowDialogMessage(pathFk, "ФК сохранен");
            }
            else
            {
                MessageWindow.ShowDialogMessage("Не удалось сохранить файл " + pathFk, "Ошибка!");
                return;
            }

            // Formatting goes on only if the settings file was written and SetAccessAll(false)
            // succeeds.
            if (!Global.modbusClient.GetMemMap((DeviceId)255).SetAccessAll(false))
            {
                MessageWindow.ShowDialogMessage("Не удалось выполнить форматирование", "Предупреждение");
                return;
            }

            // Writes 10 to register 1, then tells the user to reconnect and restore from the saved
            // file, returns to the main page and hides the format button again.
            Global.modbusClient.GetMemMap((DeviceId)255).WriteRegisters(1, new ushort[] {10});
            MessageWindow.ShowDialogMessage("Необходимо повторно подключиться и записать уставки из файла " + pathFk, "Перезагрузка");
            Dispatcher.Invoke(() =>
            {
                (Application.Current.MainWindow as MainWindow).GoToMainPage(true);
            });
            irisModelView.ShowFormattingButton = false;
        }

        private void TabUpd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Counts clicks in a 2-second window opened by the first click. Clicks at 0, 0.5, 1
            // and 1.5 s reach 4 and show the format button when online; a click more than 2 s
            // after the window opened starts a new window at 1.
            if ((DateTime.Now - mouseLDownTime).TotalSeconds <= 2)
            {
                mouseLDownCounter++;
            }
            else
            {
                mouseLDownCounter = 1;
                mouseLDownTime = DateTime.Now;
            }

            if (mouseLDownCounter >= 4 && !BaseModelView.IsOffline)
            {
                irisModelView.ShowFormattingButton = true;
            }
        }
    }
}
