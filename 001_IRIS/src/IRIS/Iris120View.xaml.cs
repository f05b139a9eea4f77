/*
 * Runs one device page in WPF, either against a live connection or offline: it builds an
 * Iris120ModelView, makes it the DataContext, and turns button, tab and combo-box events into
 * Modbus memory-map calls through Global.modbusClient.GetMemMap(). SaveDataDev loads identity and
 * settings, rebuilds the selection tables and sets write permissions from the access level;
 * ResetDataDev clears the model again. Oscillogram download, log download and configuration
 * read/write each run on a BackgroundWorker that pauses the model's update thread and sets
 * isLockmutexOscil, which CanExitToMain checks before conflicting work. Tab switching is
 * serialized by a static AutoResetEvent, and many device commands first call checkedPass.
 */
using IRIS.ModelView;
using IRIS.ModelView.Iris120;
using IRIS.Controls;
using IRIS.Model;
using IRIS.Utilites;
using IRIS.View.Iris120;
using TortaNex;
using Microsoft.Win32;
using Modbus;
using Modbus.MemoryMap;
using static Modbus.MemoryMap.MemoryMapDevice;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO.Compression;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Media;
using IRIS.Helpers;
using System.CodeDom;

namespace IRIS
{
	public partial class Iris120View : Page
	{
		/// <summary>
		/// Created signaled, so the first WaitOne(0) succeeds. The tab handler takes it without
		/// blocking and must call Set on every exit path; if it does not, every later tab change in
		/// every instance is ignored.
		/// </summary>
		static System.Threading.AutoResetEvent menuTabSelectionChangedMutex = new System.Threading.AutoResetEvent(true); // need to static for block enter in menuTabControl_SelectionChanged from another instance (after export settings from other instance)
		/// <summary>
		/// Static, so only the first Loaded event of the backpack tab control in the whole process
		/// selects its second tab; later pages keep whatever the user chose.
		/// </summary>
		static bool isCalled_TabControlBackpackParams_Loaded = false;
		/// <summary>
		/// Shared click-burst state for TabUpd_MouseDown: the start time of the current two-second
		/// window and the number of clicks counted in it. Both are static, so all instances count
		/// together.
		/// </summary>
		static DateTime mouseLDownTime = new DateTime(0);
		static int mouseLDownCounter = 0;

		/// <summary>
		/// Does the same as CloseUpdateThread: it stops the model's polling thread.
		/// </summary>
		public void CloseApp()
		{
			irisModelView.CloseThreadUpdate();
		}
		/// <summary>
		/// One worker per kind of transfer. Each Start method puts a new BackgroundWorker in its
		/// field when it starts one, and the Stop methods cancel only the instance currently
		/// stored.
		/// </summary>
		private BackgroundWorker workerDownloadOscills;
		private BackgroundWorker workerDownloadPclog;
		private BackgroundWorker workerFileOp;
		/// <summary>
		/// Modal progress dialog of the running configuration file operation; StartFileOp creates
		/// it, worker_ProgressChanged_fileOp updates it and completeWork_fileOp closes it.
		/// </summary>
		private PopupWindow popupWindow;
		/// <summary>
		/// Set by each transfer worker when its DoWork starts and cleared by its completion
		/// callback. CanExitToMain and the download button refuse to start other work while it is
		/// true.
		/// </summary>
		private bool isLockmutexOscil;
		private Iris120ModelView irisModelView;
		/// <summary>
		/// Set by SaveDataDev; ComboBox_SelectionChanged_OscView recomputes the offline oscillogram
		/// duration only while it is true.
		/// </summary>
		private bool isOfflineView;
		private bool clickByUser = false;

		/// <summary>
		/// Parameters handed to the oscillogram worker. Being a struct, it is copied into
		/// arg.Result and into each ReportProgress call, so DoWork reassigns arg.Result after every
		/// counter change and sets currentOsc before reporting so that worker_ProgressChanged
		/// updates the right row.
		/// </summary>
		struct WorkParam {
			public uint countDownOscill;
			public uint offset;
			public int count;
			public string pathFolder;
			public string nameOscill;
			public IRIS.Model.M5_Oscill currentOsc;
		}

		/// <summary>
		/// Twelve localized phrases read from application resources when the page is constructed;
		/// one is picked at random each time TabComm is selected.
		/// </summary>
		List<string> Frazi = new List<string>{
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

		int[] listStartIcoBluetooth = { 0, 730 , 845, 520, 970, 660, 660, 680};

		private string prevTabName = "";
		private string currTabName = "";

		public bool IsPcLogOutDate = true; 
		/// <summary>
		/// Device-side path of the configuration file that DoWork_fileOp reads and writes through
		/// func65ReadFile and func65WriteFile.
		/// </summary>
		private string IrisConfigFilePath = "/s/cfg.bin";

		/// <summary>
		/// Wires the model view before it becomes the DataContext. The collection and property
		/// handlers keep the Fmm register offsets current, and the model gets callbacks for lost
		/// connection, authorization and notifications. The four DI views are bound to the main
		/// output model and the three extra ones.
		/// </summary>
		public Iris120View(bool is120Model_ = false)
		{
			InitializeComponent();
			irisModelView = new Iris120ModelView(); 
			irisModelView.Fmm.AddrList.CollectionChanged += Fmm_CollectionChanged;
			irisModelView.Fmm.CoeffList.CollectionChanged += Fmm_CollectionChanged;
			irisModelView.Fmm.PropertyChanged += Fmm_PropertyChanged;
			// Registered with handledEventsToo set to true, so OnVerticalScrollEventHandled still
			// runs after the grid or list has handled the wheel. It clears Handled so the event
			// keeps bubbling to the scrolling container.
			dg_mon1.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
			dg_mon2.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
			dg_mon3.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
			lv_oscPrim.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
			lv_oscSec.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
			irisModelView.eventsSoptMb = NewEvets;
            irisModelView.pageControl = this;
			irisModelView.EventAuthorization = NewEvetsAuthorization; 
			irisModelView.ViewNotifyEvent = NotifyFromModelEventHandler;
			irisModelView.MUpdate.userControl = this;
			this.DataContext = irisModelView;

			DI0_View.Init(irisModelView, irisModelView.M4);
			DI1_View.Init(irisModelView, irisModelView.M4_DO_1);
			DI2_View.Init(irisModelView, irisModelView.M4_DO_2);
			DI3_View.Init(irisModelView, irisModelView.M4_DO_3);

			// The model's update thread is started whenever the page becomes visible and closed
			// whenever it is hidden.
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
			e.Handled = false;
		}

		/// <summary>
		/// Обработчик входных событий из управляющего кода: ошибки сигнализации, потеря связи
		/// <remarks>Диалоговые окна создаются в MainThread</remarks>
		/// </summary>
		private SostMessage NewEvets()
		{
			// Dispatcher.Invoke blocks the calling thread until the dialog on the UI thread is
			// answered, so s already holds the answer when it is returned. Confirming leaves for
			// the main page and returns SM_Ok; declining returns SM_Repeat.
			SostMessage s = SostMessage.SM_Ok;
			Dispatcher.Invoke((ThreadStart)delegate
			{
				if (MessageWindow.ShowDialogMessageDisconnect("Потеря связи с устройством", "Предупреждение"))
				{
					((MainWindow)Application.Current.MainWindow).GoToMainPage(true);
				}
				else
					s = SostMessage.SM_Repeat;
			});
			return s;
		}

		/// <summary>
		/// Обработчик входного события из управляющего кода: запрос на автоизацию
		/// <remarks>Диалоговое окно создаются в MainThread</remarks>
		/// </summary>
		public bool NewEvetsAuthorizationEvent()
		{
			// Public wrapper around the private login flow, with the same offline shortcut and the
			// same flag mapping.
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
		/// Обработчик входного события из управляющего кода: запрос на автоизацию
		/// <remarks>Диалоговое окно создаются в MainThread</remarks>
		/// </summary>
		private bool NewEvetsAuthorization()
		{
			// Offline there is no device to check a password against, so level-1 rights are
			// granted at once: settings writable, calibration and service mode off, Global.UD set
			// to 1. IsWriteSystemUst keeps its current value.
			bool res = true;
			if (irisModelView.IsOffline)
			{
				irisModelView.IsWriteUst = true;
				irisModelView.IsWriteCalibr = false;
				irisModelView.IsServiceMode = false;
				Global.UD = 1;
                return true;
			}
			Dispatcher.Invoke((ThreadStart)delegate
			{
				if (AuthorizationWindow.ShowDialogAuthorization() != "Cancel")
				{
					// After the dialog the level is read back from the memory map, with null
					// counted as 0. Level 0 means the password was rejected: a warning is shown
					// and false is returned, but Global.UD and the flags are still set for level
					// 0.
					var accessLevel = Global.modbusClient.GetMemMap().GetAccess() ?? 0;

					if (accessLevel == 0)
					{
						MessageWindow.ShowDialogMessage("Пароль не верен", "Предупреждение");
						res = false;
					}
					Global.UD = accessLevel;
                    // Each level widens the one before: 0 allows nothing, 1 settings, 2 adds
                    // system settings and calibration, 3 adds service mode. A level above 3 leaves
                    // the four flags as they were.
                    switch (accessLevel)
					{
						case 0:
							{
								irisModelView.IsWriteUst = false;
								irisModelView.IsWriteSystemUst = false;
								irisModelView.IsWriteCalibr = false;
								irisModelView.IsServiceMode = false;
							} break;
						case 1:
							{
								irisModelView.IsWriteUst = true;
								irisModelView.IsWriteSystemUst = false;
								irisModelView.IsWriteCalibr = false;
								irisModelView.IsServiceMode = false;
							} break;
						case 2:
							{
								irisModelView.IsWriteUst = true;
								irisModelView.IsWriteSystemUst = true;
								irisModelView.IsWriteCalibr = true;
								irisModelView.IsServiceMode = false;
							} break;
						case 3:
							{
								irisModelView.IsWriteUst = true;
								irisModelView.IsWriteSystemUst = true;
								irisModelView.IsWriteCalibr = true;
								irisModelView.IsServiceMode = true;
							} break;
					}
				}
				else
					res = false;
			});

			return res;
		}

		/// <summary>
		/// Returns true when the device already reports a level above zero; otherwise it asks for a
		/// password through NewEvetsAuthorization. With no client or memory map the level counts as
		/// 0, so the prompt is shown; offline, that prompt succeeds at once.
		/// </summary>
		private bool checkedPass()
		{
			var accessLevel = Global.modbusClient?.GetMemMap()?.GetAccess() ?? 0;
			if (accessLevel <= 0 && !NewEvetsAuthorization())
				return false;

			return true;
		}

		/// <summary>
		/// Gate used before leaving the page and before starting device commands: while a transfer
		/// worker runs, it warns the user and returns false.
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
		/// Вызывается при разрыве связи. сбрасывает показания устройства. Изменяется DataContext
		/// <remarks>Отсутсвуют получатели данных в ModelView , ModelView будет попытка получить данные</remarks>
		/// </summary>
		public void ResetDataDev() {
			irisModelView.ResetAllModelView();
			// Clearing both tab names makes the next SelectionChanged see a real change, even when
			// the same tab is selected again after reconnecting.
			TC_main.SelectedIndex = 1;
			currTabName = prevTabName = "";
		}

		private void SetUserViewBorderData(Border border, PoDoCheckedModel poModel)
		{
			TextBlock tBlock = (TextBlock)border.Child;
			Style borderContentStyle = Application.Current.FindResource("PoUserView") as Style;

			Application.Current?.Dispatcher.Invoke(new Action(() =>
			{
				border.DataContext = poModel;
				tBlock.Text = poModel.Name;
				border.Style = borderContentStyle;
			}));
		}

		private void InitCustomControlsViewFromModel(IAsyncResult asyncResult)
		{
			createUserViewSettings();
			CreatePo_SelectionTables();
		}

		private void InitCustomControlsViewFromModel()
		{
			createUserViewSettings();
			CreatePo_SelectionTables();
		}

		/// <summary>
		/// Marks the user-view entries that the device settings point at; each userViewUst value is
		/// an index into userViewPoList. The loop returns at the first value outside 0..Count-1, so
		/// no later entries are marked. For example, values 2, 7, 1 with five entries mark only
		/// entry 2.
		/// </summary>
		private void createUserViewSettings()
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
		/// Вызывается при установлении связи, копирует начальное состояние считанного конфигурационного файла. Изменяется DataContext
		/// </summary>
		public void SaveDataDev(object deviceData, bool isOfflineMode = false, string configFilePath = null)
		{
			// The argument is cast directly, so an object of another type throws here. A null
			// argument returns before any state changes, after isOfflineView has been set.
			DeviceDataModel dData = (DeviceDataModel)deviceData;
			isOfflineView = isOfflineMode;

			if (dData == null)
				return;

			// Pauses the model's update loop while identity and settings are reloaded; the flag is
			// cleared at the end of the method, after the permission flags are set.
			irisModelView.IsPauseThreadUpdate1 = true;

			if (!isOfflineMode)
			{
                // For non-BLE devices the serial number is read from the device and replaces the
                // one in the passed data before SetDeviceData stores it.
                if (!dData.IsNotBle) //not BLE bp
                    dData.SerialNum = Global.modbusClient.GetMemMap().GetSerialNum();

                irisModelView.SetDeviceData(dData);

                irisModelView.M1.SetDTProductionDevice(Global.modbusClient.GetMemMap().GetDateTimeProductionDevice());
				irisModelView.M1.SetDTProductionPO(Global.modbusClient.GetMemMap().GetDateTimeProductionPO());
				irisModelView.M1.VershionPo = Global.modbusClient.GetMemMap().GetVersionPO();
				irisModelView.M1.VershionBle = Global.modbusClient.GetMemMap().GetVersionBLE();
                irisModelView.IsShowSecondaryUstVersion = irisModelView.IsShowSecondaryUstVersion;

				String[] versionPo = irisModelView.M1.VershionPo.Split(new Char[] { '.' });

				int.TryParse(versionPo[versionPo.Length - 1], out int revisionNumberPo);
				String[] versionBle = irisModelView.M1.VershionBle.Split(new Char[] { '.' });

				int.TryParse(versionPo[versionPo.Length - 1], out int revisionNumberBle);
				Global.IsNewVer105 = true;
			}
			else
			{
				// Offline, the return value of GetMemMap with a fixed device id is discarded, and
				// fixed firmware and BLE version strings are used. The firmware string also
				// becomes Global.FwVersion, which the revision checks below read.
				Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.ir129);
				irisModelView.M1.VershionPo = "1.0.11.626";
				irisModelView.IsNewAosUstVersion = irisModelView.IsNewAosUstVersion;
				irisModelView.IsShowSecondaryUstVersion = irisModelView.IsShowSecondaryUstVersion;
				irisModelView.M1.VershionBle = "1";
				irisModelView.SetDeviceData(dData); // для автономного режима
				Global.IsNewVer105 = true;
				irisModelView.M6.ShowEthernet2Params = true;
                irisModelView.M6.ShowBackpackRs485Params = true;
			}

			Global.FwVersion = irisModelView.M1.VershionPo;

			// Every setting model is re-initialized here, before the queued UI block below loads
			// values into it.
			irisModelView.M4.ReinitSettings();
			irisModelView.M4_DO_1.ReinitSettings();
			irisModelView.M4_DO_2.ReinitSettings();
			irisModelView.M4_DO_3.ReinitSettings();
			irisModelView.M5.ReinitSettings();
			irisModelView.M2.ReinitSettings();
			irisModelView.ReinitUserViewList();

			// BeginInvoke only queues this block, so when SaveDataDev runs on the UI thread, the
			// permission switch and the un-pause below run first. The block loads settings
			// (offline only: from configFilePath, or defaults when it is null), fills the models,
			// rebuilds the selection tables and, on revisions above 584, starts a modal
			// configuration read.
			this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					int[] settingsFromFile = null;
					if (isOfflineMode)
					{
						if (configFilePath != null)
						{
							settingsFromFile = irisModelView.LoadSettingsFromFile(configFilePath);
						}
						else
						{
							settingsFromFile = irisModelView.LoadSettingsDefault();
						}
					}

					irisModelView.InitValueUst(isOfflineMode, settingsFromFile);

					if (isOfflineMode == true)
                        irisModelView.ResetDiDoAiAoNames();
					InitCustomControlsViewFromModel();
					if (Global.GetRevision(Global.FwVersion) > 584)
							StartFileOp(FileOpCmd.READ_CONFIG);
						// The change flags are cleared after the reload, so leaving TabComm right
						// after connecting asks nothing until the user edits those settings again.
						irisModelView.M6.IsRs485_1_SettingsChanged = false;
						irisModelView.M6.IsEthSettingsChanged = false;
				})
				);
			// With no level read (no device, as offline) UD is 0.
			byte? accessLevel2 = Global.modbusClient?.GetMemMap()?.GetAccess();
			// Global.UD is assigned before the offline substitution below. Offline with no level,
			// the permission flags follow level 1 while UD stays 0.
			Global.UD = accessLevel2 ?? 0;
			if (isOfflineMode && accessLevel2 == null)
				accessLevel2 = 1;
			if (accessLevel2 != null)
			{
				// Levels outside 0..3 leave the four permission flags as they were.
				switch (accessLevel2)
				{
					case 0:
						{
							irisModelView.IsWriteUst = false;
							irisModelView.IsWriteSystemUst = false;
							irisModelView.IsWriteCalibr = false;
							irisModelView.IsServiceMode = false;
						} break;
					case 1:
						{
							irisModelView.IsWriteUst = true;
							irisModelView.IsWriteSystemUst = false;
							irisModelView.IsWriteCalibr = false;
							irisModelView.IsServiceMode = false;
						} break;
					case 2:
						{
							irisModelView.IsWriteUst = true;
							irisModelView.IsWriteSystemUst = false;
							irisModelView.IsWriteCalibr = true;
							irisModelView.IsServiceMode = false;
						} break;
					case 3:
						{
							irisModelView.IsWriteUst = true;
							irisModelView.IsWriteSystemUst = true;
							irisModelView.IsWriteCalibr = true;
							irisModelView.IsServiceMode = true;
						} break;
				}
			}
			irisModelView.IsPauseThreadUpdate1 = false;
		}

		/// <summary>
		/// Защита уставок
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Colors a scale border by the selected index: 0 yellow, 1 yellow-green, 2 red. A null
		/// border or any other index, including -1 when nothing is selected, leaves the background
		/// unchanged.
		/// </summary>
		private void EditColorBord(ref Border bord, int idxColor)
		{
			if (bord == null) return;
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

		/// <summary>
		/// Pattern shared by all the scale combo boxes: color the linked border from the selected
		/// index, then, if SelectedItem is not the item at SelectedIndex, reselect that item so
		/// both properties name the same entry. The bodies below differ only in the border passed
		/// by ref.
		/// </summary>
		private void ComboBox_SelectionChanged_U1(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref u1, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		private void ComboBox_SelectionChanged_U3(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref u3, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		private void ComboBox_SelectionChanged_U2(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref u2, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		private void ComboBox_SelectionChanged_U4(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref u4, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		private void ComboBox_SelectionChanged_U5(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref u5, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}
		//Второй вариант вкладки выставок (3 версия)
		private void ComboBox_SelectionChanged_U1v3(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref u1_v3, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		private void ComboBox_SelectionChanged_U3v3(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref u3_v3, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		private void ComboBox_SelectionChanged_U2v3(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref u2_v3, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		private void ComboBox_SelectionChanged_U4v3(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref u4_v3, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		private void ComboBox_SelectionChanged_U5v3(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref u5_v3, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		/// <summary>
		/// Реакции на смену цветовой индикации шкал в ComboBox
		/// </summary>
		private void CBI1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref I1, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		private void CBI3_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref I3, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		private void CBI2_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int elem = (sender as ComboBox).SelectedIndex;
			EditColorBord(ref I2, elem);
			ComboBox comboBox = (ComboBox)sender;
			if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		/// <summary>
		/// The update thread is stopped while the settings are saved to a PC file and restarted
		/// afterwards. A non-empty returned path is stored in the registry as the next default
		/// folder.
		/// </summary>
		private void SaveSettingsToFile_Click(object sender, RoutedEventArgs e)
		{
			if (!CanExitToMain())
				return;

			irisModelView.CloseThreadUpdate();
			string resPath = irisModelView.SaveSettingsToPK(GetPathReg());
			if ((resPath != null) && (resPath.Length > 0))
				SetPathToReg(resPath);
			irisModelView.StartUpdateThread();
		}

		/// <summary>
		/// Order of steps: refuse while a transfer runs, require write rights, then read the file;
		/// a null result ends the handler with nothing changed. Polling is stopped, the values are
		/// written to the device when online, reloaded into the models and the touch slider, and a
		/// WRITE_CONFIG operation is started. completeWork_fileOp restarts the update thread when
		/// that operation ends.
		/// </summary>
		private void LoadSettingsFromFile_Click(object sender, RoutedEventArgs e)
		{
			if (!CanExitToMain())
				return;

			if (checkedPass() == false)
			{
				MessageWindow.ShowDialogMessage("Не удалось загрузить уставки, недостаточно прав доступа", "Предупреждение");
				return;
			}
			int[] ust = irisModelView.LoadSettings(GetPathReg());
			if (ust == null)
				return;
			irisModelView.CloseThreadUpdate(); //close for write setting
			if (BaseModelView.IsOffline == false)
			{
				if (Global.modbusClient.GetMemMap().SetSettings(ust, true, MMBaseDevice.ACCESS_LEVEL.USER) == true)
					MessageWindow.ShowDialogMessage("Уставки успешно записаны на устройство", "Предупреждение");
				else
					MessageWindow.ShowDialogMessage("Ошибка записи уставок на устройство", "Предупреждение");
			}
			irisModelView.InitValueUst(BaseModelView.IsOffline, ust);
			TouchSensitivitySlider.Value = irisModelView.M3.ButtonDeltaRevert;
			try
			{
				irisModelView.UpdateConfigFromUi();
				StartFileOp(FileOpCmd.WRITE_CONFIG);
			}
            catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
        }

		/// <summary>
		/// Выбор, открытой страницы [вспомагательный метод]
		/// </summary>
		/// <param name="tabName"></param>
		/// <returns></returns>
		private Grid GetGridTabItem(string tabName)
		{
			Grid gridForAnim = new Grid();
			switch (tabName)
			{
				case "TabInfo":
					gridForAnim = gridTabInfo;
					break;
				case "TabMeas":
					gridForAnim = gridTabMeas;
					break;
				case "TabSett":
					gridForAnim = gridTabSett;
					break;
				case "TabDiDo":
					gridForAnim = gridTabDiDo;
					break;
				case "TabOsc":
					gridForAnim = gridTabOsc;
					break;
				case "TabLogs":
					gridForAnim = gridTabLogs;
					break;
				case "TabComm":
					gridForAnim = gridTabComm;
					break;
				case "TabUpd":
					gridForAnim = gridTabUpd;
					break;
			}
			return gridForAnim;
		}

		/// <summary>
		/// Размер страницы [вспомагательный метод]
		/// </summary>
		/// <param name="tabName"></param>
		/// <returns></returns>
		private int GetGridTabItemSize(string tabName)
		{
			Grid gridForAnim = new Grid();
			switch (tabName)
			{
				case "TabInfo":
					gridForAnim = InfoIrisImage;
					break;
				case "TabMeas":
					gridForAnim = gridTabMeasData;
					break;
				case "TabSett":
					gridForAnim = gridTabSettData;
					break;
				case "TabDiDo":
					gridForAnim = gridTabDiDoData;
					break;
				case "TabOsc":
					gridForAnim = gridTabOscData;
					break;
				case "TabLogs":
					gridForAnim = gridTabLogsData;
					break;
				case "TabComm":
					gridForAnim = gridTabCommData;
					break;
				case "TabUpd":
					gridForAnim = gridTabUpdData;
					break;
			}
            if ((int)gridForAnim.ActualWidth == 0) 
               return GetGridTabItemSize1(tabName);
			    return (int)gridForAnim.ActualWidth;
		}

		/// <summary>
		/// Estimates a page width from its column definitions. TabSett returns its data grid width
		/// directly, and an unknown name returns 0.
		/// </summary>
		private int GetGridTabItemSize1(string tabName)
		{
			Grid gridForAnim = new Grid();
			switch (tabName)
			{
				case "TabInfo":
					gridForAnim = gridTabInfo;
					break;
				case "TabMeas":
					gridForAnim = gridTabMeas;
					break;
				case "TabSett":
					return (int)gridTabSettData.ActualWidth;
				case "TabDiDo":
					gridForAnim = gridTabDiDo;
					break;
				case "TabOsc":
					gridForAnim = gridTabOsc;
					break;
				case "TabLogs":
					gridForAnim = gridTabLogs;
					break;
				case "TabComm":
					gridForAnim = gridTabComm;
					break;
				case "TabUpd":
					gridForAnim = gridTabUpd;
					break;
				default:
					return 0;
			}

			// Считаем, что самая последняя колонка отделяет область, отведенную для страниц произовольного размера (см. код выше)
			int colNum = gridForAnim.ColumnDefinitions.Count();
			int w = 0;
			for (int i = 0; i < colNum - 1; i++)
			{
				w = w + (int)gridForAnim.ColumnDefinitions.ElementAt(i).Width.Value;
			}
			// All columns but the last are summed and taken as a share of the tab control width
			// minus 70. For column widths 3, 2 and 5 and TC_main.ActualWidth 1070: w = 3 + 2 = 5,
			// then 5 / (5 + 5) × 1000 = 500. A grid with one column gives 0.
			w = (int)(((double)w/(w+(int)gridForAnim.ColumnDefinitions.ElementAt(colNum - 1).Width.Value))*(TC_main.ActualWidth - 70));

			return w;
		}

		/// <summary>
		/// Реакция на загрузку [секции] страницы
		/// <remarks> Стоит отказаться от данного метода и наследовать от общего интерфейса IPageLoader</remarks>
		/// </summary>
		public void TabItem_Loaded()
		{
			// Slides the device image from an indented lower margin to its final place in 300 ms
			// while fading it in over 500 ms. If the selected tab is TabLogs or TabOsc, it then
			// requests the four log files; StartDownLoadPclog ignores the request while a download
			// runs.
			ThicknessAnimation thicknessAnim = new ThicknessAnimation(new Thickness(0, 300, 200, 200), new Thickness(0, 100, 0, 0),
																	  new Duration(new TimeSpan(0, 0, 0, 0, 300)));
			IrisImage.Animate(FrameworkElement.MarginProperty, thicknessAnim);
			IrisImage.Animate(UIElement.OpacityProperty, 0.1, 1, 500, 0);

			irisModelView.ShadowVisual = null; //eliminates a bug of showing shadowe view
			if (((TabItem)TC_main.SelectedItem).Name == "TabLogs" || ((TabItem)TC_main.SelectedItem).Name == "TabOsc")
				StartDownLoadPclog(new string[4] { "/s/pclh", "/s/pcld", "/s/pq", "/s/el" });
		}

		/// <summary>
		/// Реакция на загрузку [секции] страницы
		/// </summary>
		private void TabItem_Loaded(object sender, RoutedEventArgs e)
		{
			irisModelView.IsNewActiveModel = true;
		}

		/// <summary>
		/// Сброс зафиксированных отключений
		/// </summary>
		private void Btn_ResetDV_Click(object sender, RoutedEventArgs e)
		{
			if (!checkedPass())
				return;

            Global.modbusClient.GetMemMap()?.SetDo(0, true);
		}

		/// <summary>
		/// Тестирование дискретных индикаторов
		/// </summary>
		private void Btn_TestDiods_Click(object sender, RoutedEventArgs e)
		{
			if (!checkedPass())
				return;

			Global.modbusClient.GetMemMap()?.SetTestDiods(1);
		}

		/// <summary>
		/// Синхронизация времени
		/// </summary>
		private void Btn_SyncTime_Click(object sender, RoutedEventArgs e)
		{
			DateTime dtNow = System.DateTime.Now;
			TimeZoneInfo localZone = TimeZoneInfo.Local;
			Global.modbusClient.GetMemMap().SynchTime(dtNow, localZone);
			Global.modbusClient.GetMemMap().ReadTime();
		}

		/// <summary>
		/// Нажатие кнопки Enter
		/// <remarks> Необходимо для применения/установки уставок после каждого ввода, а не нажатия кнопки применить/установить</remarks>
		/// </summary>
		private void TB_EnterKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				var control = e.OriginalSource as Control;
				control.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
		}

		/// <summary>
		/// Нажатие кнопки Enter или Escape
		/// <remarks> Необходимо для обновления сорса текстбокса по нажатию кнопки Enter, и по таргету по нажатию кнопки Escape  </remarks>
		/// </summary>
		private void TB_HandleEnterEscape(object sender, KeyEventArgs e)
		{
			// Enter pushes the text into the bound source, and Escape reloads the text from the
			// source, discarding the edit. The key is marked handled only when the box has a Text
			// binding; otherwise other handlers still see it.
			if (e.Key == Key.Return || e.Key == Key.Escape)
			{
				var textbox = sender as TextBox;
				if (textbox != null)
				{
					var b1 = textbox.GetBindingExpression(TextBox.TextProperty);
					if (b1 != null)
					{
						if (e.Key == Key.Return)
						{
							b1.UpdateSource();
						}
						if (e.Key == Key.Escape)
						{
							b1.UpdateTarget();
						}
                        e.Handled = true;
                    }

				}

			}
		}

		/// <summary>
		/// Пуск осциллографа
		/// </summary>
		private void Button_Click_2(object sender, RoutedEventArgs e)
		{
			if (!checkedPass())
				return;
			if (!CanExitToMain())
				return;
			Global.modbusClient.GetMemMap().PuskOscill();
		}

		/// <summary>
		/// По кнопке удалить удаляем все осциллограммы и перезапускаем фоновый поток обновления только что созданных осциллограмм
		/// </summary>
		private void BT_DeleteOscill_Click(object sender, RoutedEventArgs e)
		{
			if (!checkedPass())
				return;
			if (!CanExitToMain())
				return;
			if (MessageWindow.ShowDialogMessageYesNo("Продолжить удаление всех осциллограмм?", "Информация"))
			{
				Global.modbusClient.GetMemMap().DeleteAllOscill();
				irisModelView.countTryUpdate = 12;
			}
		}

		/// <summary>
		/// Реакция на кнопку "закрыть окно программы"
		/// </summary>
		private void Button_Click_3(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Переключение страниц [событие]
		/// <remarks>Данное событие определяет поведение смены вкладоко TabItems</remarks>
		/// </summary>
		private void _menuTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//заглушка против исключения Неверная работа потока
			e.Handled = true;

            // WaitOne(0) does not block: while another call, in any instance, holds the event,
            // this selection change is dropped rather than queued.
            if (!menuTabSelectionChangedMutex.WaitOne(0)) { return; }

			currTabName = (sender as TabControl).SelectedItem == null ? "" : ((sender as TabControl).SelectedItem as TabItem).Name;
			Grid prevGridForAnim = this.GetGridTabItem(prevTabName);

			// Nothing is animated when the tab did not change, nothing is selected or the model is
			// missing; the event is released before returning.
			if (currTabName == prevTabName || currTabName == "" || prevGridForAnim == null || irisModelView == null)
			{
				menuTabSelectionChangedMutex.Set();
				return;
			}
			// Leaving the oscillogram or log tab cancels its background download. The worker stops
			// at its next block, and its completion callback clears the lock and pause flags.
			if (prevTabName == "TabOsc")
				StopBgDownloadingOsc();

			if (prevTabName == "TabLogs")
				StopBgDownloadingLog();

			// The grid of the page being left is handed to the model as ShadowVisual;
			// TabItem_Loaded sets it back to null.
			irisModelView.ShadowVisual = prevGridForAnim;

			Grid gridForAnim = GetGridTabItem(currTabName);

			// A plain Control stands in when the tab has no header image (TabInfo or an unknown
			// name); TabInfo never reaches the animation that uses it.
			Control image = new Control();
			switch (currTabName)
			{
				case "TabMeas":
					image = NiceImageMeas;
					break;
				case "TabSett":
					image = NiceImageSett;
					break;
				case "TabDiDo":
					image = NiceImageDiDo;
					break;
				case "TabOsc":
					image = NiceImageOsc;
					break;
				case "TabLogs":
					image = NiceImageLogs;
					break;
				case "TabComm":
					image = NiceImageComm;
					break;
				case "TabUpd":
					image = NiceImageUpd;
					break;
				case "TabInfo":
					break;
			}

			// The info page hides every other page grid; any other tab sets all of them visible
			// again.
			if (currTabName == "TabInfo")
			{
				InfoIrisImage.AnimateTransform(TranslateTransform.XProperty, 1000, 0, 500, 0);
				InfoIrisImage.Animate(UIElement.OpacityProperty, 0.1, 1, 500, 0);

				this.gridTabMeas.Visibility = System.Windows.Visibility.Hidden;
				this.gridTabSett.Visibility = System.Windows.Visibility.Hidden;
				this.gridTabDiDo.Visibility = System.Windows.Visibility.Hidden;
				this.gridTabOsc.Visibility = System.Windows.Visibility.Hidden;
				this.gridTabLogs.Visibility = System.Windows.Visibility.Hidden;
				this.gridTabComm.Visibility = System.Windows.Visibility.Hidden;
				this.gridTabUpd.Visibility = System.Windows.Visibility.Hidden;
			}
			else
			{
				this.gridTabMeas.Visibility = System.Windows.Visibility.Visible;
				this.gridTabSett.Visibility = System.Windows.Visibility.Visible;
				this.gridTabDiDo.Visibility = System.Windows.Visibility.Visible;
				this.gridTabOsc.Visibility = System.Windows.Visibility.Visible;
				this.gridTabLogs.Visibility = System.Windows.Visibility.Visible;
				this.gridTabComm.Visibility = System.Windows.Visibility.Visible;
				this.gridTabUpd.Visibility = System.Windows.Visibility.Visible;

				// The image starts shifted by the width difference between the old and new pages
				// and slides to 0 in 500 ms. Leaving a 600-pixel page for a 400-pixel one starts
				// it 200 pixels to the right. The new page fades from 0.4 to full opacity in 150
				// ms.
				image.AnimateTransform(TranslateTransform.XProperty, GetGridTabItemSize(prevTabName) - GetGridTabItemSize(currTabName), 0, 500, 0);
				gridForAnim.Animate(UIElement.OpacityProperty, 0.4, 1, 150, 0);
			}

			// Entering TabComm shows a random phrase and the apply button. The FMM editor is shown
			// only for firmware revisions above 584, the same bound that gates the configuration
			// read in SaveDataDev.
			if (currTabName == "TabComm")
			{
				Random numberGenerator = new Random();
                // Открытие случайного контента
                m_CoolThemePhrase.Text = Frazi[numberGenerator.Next(Frazi.Count)];

                irisModelView.ShowApplyConfigButton = true;

				if (Global.GetRevision(Global.FwVersion) > 584)
				{
					irisModelView.IsFmmVisible = true;
				}
				else
				{
					irisModelView.IsFmmVisible = false;
				}
            }
            else
			{
				irisModelView.ShowApplyConfigButton = false;
			}
			// Leaving TabComm online with unapplied RS-485 or Ethernet edits asks whether to apply
			// them now. Yes applies both interfaces with polling stopped, each call running its
			// own rights check. Either answer clears both change flags, so the question is asked
			// once per set of edits.
			if (!BaseModelView.IsOffline && (prevTabName == "TabComm"))
            {
				if (irisModelView.M6.IsRs485_1_SettingsChanged || irisModelView.M6.IsEthSettingsChanged)
                { 
					if (MessageWindow.ShowDialogMessageYesNo("Уставки были изменены и будут применены после перезагрузки устройства. Применить сейчас?", "Предупреждение") == true)
					{
						irisModelView.CloseThreadUpdate();										
						applyConnectionSettings(1);
                        applyConnectionSettings(2);
                    	irisModelView.StartUpdateThread();
                    }
                   irisModelView.M6.IsRs485_1_SettingsChanged = false;
                   irisModelView.M6.IsEthSettingsChanged = false;
                }


            }
            // The tab is recorded only after the comparisons above, which is what lets the next
            // change know which page it leaves; the event is released as the last step.
            prevTabName = currTabName;
			irisModelView.ActiveModelName = currTabName;
			irisModelView.IsNewActiveModel = true;
			menuTabSelectionChangedMutex.Set();
        }

		/// <summary>
		/// По кнопке повторить пытаися выполнить запрос к попкупу(ам) высветивщиемуся по кнопке "скачать/остановить скачивание" -- [сложная логика...)
		/// </summary>
		private void Button_Click_4(object sender, RoutedEventArgs e)
		{
			// The toggle both starts and stops. While a transfer runs, an unchecked toggle cancels
			// the oscillogram worker, a checked one is unchecked, and the click ends there.
			// Otherwise the user picks a folder, starting from the remembered path or c:\, and the
			// download of the selected oscillograms begins; cancelling the dialog unchecks the
			// toggle.
			if (isLockmutexOscil && (bool)TBut_DownloadAllOsc.IsChecked == false)
			{
				workerDownloadOscills?.CancelAsync();
			}
			if (isLockmutexOscil && (bool)TBut_DownloadAllOsc.IsChecked)
			{
                TBut_DownloadAllOsc.IsChecked = false;
			}
			if (isLockmutexOscil)
				return;
			System.Windows.Forms.FolderBrowserDialog builserFolder = new System.Windows.Forms.FolderBrowserDialog();
			string cachedPath = GetPathReg();
			builserFolder.SelectedPath = cachedPath == null ? "c:\\" : cachedPath; // "c:\";

			if (builserFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				SetPathToReg(builserFolder.SelectedPath);
				StartDownOscills(1, irisModelView.M5.CountOscil, builserFolder.SelectedPath);
			}
			else
			{
				TBut_DownloadAllOsc.IsChecked = false;
			}
		}

		/// <summary>
		/// Запуск потока скачивания осциллограмм
		/// </summary>
		public void StartDownOscills(uint offset, int count, string pathFolder, string nameOscill = "")
		{
			// countDownOscill starts at 0 and counts the saved oscillograms for the summary shown
			// by completeWork.
			WorkParam wp = new WorkParam(); //передача параметров в поток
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
			workerDownloadOscills.RunWorkerAsync((object)wp);
		}

		/// <summary>
		/// Поток скачивания осциллограмм
		/// </summary>
		private void DoWork(object sender, DoWorkEventArgs arg)
		{
			// Sets the transfer lock and pauses model polling before the device is touched;
			// completeWork clears both.
			isLockmutexOscil = true;
            irisModelView.IsPause = true;
			if (arg.Argument == null) return; //if produce a exception, not continue - crash control!
			WorkParam wp = (WorkParam)arg.Argument;
			arg.Result = wp;

			bool isGoodFile = false;
			// Only rows marked IsSelected are fetched, in list order. Each failure (file not
			// openable, short read, parse error or export error) shows a message and moves on to
			// the next selected row.
			foreach (M5_Oscill oscInfo in irisModelView.M5.OscillsInfo)
			{
				if (oscInfo.IsSelected == false) continue;
				oscInfo.IsStartDonwloadOsc = true;
				uint idOsc = oscInfo.IdOsc;
				string nameOscill;
				if (isGoodFile == true)
					nameOscill = "/OSC/" + idOsc.ToString("0000") + ".gzi";
				else
					nameOscill = "/OSC/" + idOsc.ToString("0000") + ".cff";

				FileInfomations f;
				f = Global.modbusClient.GetMemMap().OpenFileInf(2, nameOscill);
				// A null result or a zero size means the file cannot be read; the row's download
				// indicator is switched off and the next row is tried.
				if (f == null || f.sizeFile == 0)
				{
					Application.Current?.Dispatcher.Invoke(new Action(() =>
					{
						MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + nameOscill, "Предупреждение");
					}));
					oscInfo.IsStartDonwloadOsc = false;
					continue;
				}

				IvaOscill osc = new IvaOscill();
				int sizeFile = (int)f.sizeFile;
				byte[] dataFile = new byte[sizeFile];
				int indexfile = 0;
				int tryConnect = 0;
				while (indexfile < sizeFile)
				{
					// Cancellation closes the device file and marks the run cancelled, which
					// suppresses the summary message in completeWork.
					if (workerDownloadOscills.CancellationPending)
					{
						Global.modbusClient.GetMemMap().CloseFile(f.id, false);
						arg.Cancel = true;
						return;
					}
					// Blocks are at most 241 bytes. For a 500-byte file: at offsets 0 and 241 the
					// remainder divided by 241 is at least 1, so 241 bytes are requested; at
					// offset 482 the remainder of 18 bytes is requested.
					byte sizeBlock = (sizeFile - indexfile) / 241 > 0 ? (byte)241 : (byte)((sizeFile - indexfile) % 241);
					byte[] res = Global.modbusClient.GetMemMap().GetBlockFile(f.id, indexfile, sizeBlock);
					// A null reply, or one with nothing beyond the 5-byte header, is retried after
					// 100 ms. tryConnect is declared once per oscillogram, so one file gets at
					// most ten retries in total; then the loop stops and the size check below
					// reports the failure.
					if (res == null || res.Length <= 5)
					{
						if (tryConnect < 10)
						{
							tryConnect++;
							Thread.Sleep(100);
							continue;
						}
						break;
					}
					wp.currentOsc = oscInfo;
					// Progress is the share of bytes read before this block; 241 of 500 gives 48
					// percent. wp carries the current row so the UI thread can show the percentage
					// there.
					workerDownloadOscills?.ReportProgress((int)((indexfile * 100.0) / sizeFile), wp);
					// Each reply starts with a 5 byte header, so the data copy starts at offset 5
					// and takes the payload actually returned, capped at sizeBlock.
					int payloadSize = Math.Min(sizeBlock, res.Length - 5);
					Array.Copy(res, 5, dataFile, indexfile, payloadSize);
					indexfile += payloadSize;
				}
				// Fewer bytes than the advertised size means the read loop stopped early; the file
				// is reported and the next row is tried.
				if (indexfile != sizeFile)
				{
					Application.Current?.Dispatcher.Invoke(new Action(() =>
					{
						MessageWindow.ShowDialogMessage("Не удалось загрузить данные осциллограммы: " + nameOscill, "Предупреждение");
					}));
					continue;
				}
				else
				{
					try
					{
						if (isGoodFile == true)
						{
							using (MemoryStream outputStream = new MemoryStream())
							{
								using (var compressedStream = new MemoryStream(dataFile))
								using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
								{
									int bufferSize = 4096;
									var buffer = new byte[bufferSize];
									int nRead;
									do
									{
										nRead = zipStream.Read(buffer, 0, bufferSize);
										outputStream.Write(buffer, 0, nRead);
									} while (nRead == bufferSize);
								}
								osc.Parse(outputStream.ToArray(), DevicesIris.Iris120, irisModelView.M3.ViewsEnabledMV.Tn.IntActualValue);
							}
						}
						else
							osc.Parse(dataFile, DevicesIris.Iris120, irisModelView.M3.ViewsEnabledMV.Tn.IntActualValue);
					}
					catch (Exception)
					{
						Application.Current?.Dispatcher.Invoke(new Action(() =>
						{
							MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + nameOscill, "Предупреждение");
						}));
						continue;
					}
					string pathFolder = wp.pathFolder;
					string nameOscillDav = wp.nameOscill;
					// The output name is the explicit name passed to StartDownOscills when it is
					// non-empty, otherwise the row's NameOscForPk. The .cfg and .dat files are
					// written side by side in the chosen folder.
					string nname = (nameOscillDav.Length > 0 ? nameOscillDav : oscInfo.NameOscForPk);
					string path = pathFolder + "\\" + nname;
					try
					{
						// Discrete input and output names from the model are attached to the
						// oscillogram before CreateComtradeFiles writes the pair of files.
						osc.DiNames = irisModelView.GetDiNames();
						osc.DoNames = irisModelView.GetDoNames();
                        OscillogramToComtradeConverter.CreateComtradeFiles(osc, path + ".cfg", path + ".dat");

                    }
					catch (Exception)
					{
						System.Windows.MessageBox.Show("Ошибка создания cfg и dat файлов");
						Console.WriteLine("CatchedException OScillDownload");
						continue;
					}
					// The device file is closed and the row marked downloaded and deselected only
					// after a successful export. The wp counters then advance, and arg.Result is
					// refreshed because wp is a copy; the 100 ms pause spaces consecutive
					// downloads.
					Global.modbusClient.GetMemMap().CloseFile(f.id, false);
					oscInfo.IsDownloaded = true;
					oscInfo.IsSelected = false;
					oscInfo.IsStartDonwloadOsc = false;
					wp.offset++; //переход к следующей осциллограмме
					wp.countDownOscill++;
					arg.Result = wp;
					Thread.Sleep(100);
				}
			}
			// Runs only when the loop finishes; a cancelled run returns earlier without it.
			irisModelView.M5.UpdateOscIsDownloadedFlag();
		}

		/// <summary>
		/// Посылает сигнал о обновлении процентной информации в случае загрузки осциллограммы
		/// </summary>
		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Runs on the UI thread and writes the percentage to the row carried in UserState.
			WorkParam wp = (WorkParam)e.UserState;
			wp.currentOsc.PercentDownload = e.ProgressPercentage;
		}

		/// <summary>
		/// Меняем пароль
		/// </summary>
		private void Button_Click_5(object sender, RoutedEventArgs e)
		{
			// Passwords shorter than four characters are rejected first; longer ones are accepted
			// if they parse as Int32. Parsing, the rights check and the write of setting 21 are
			// chained with &&, so an entry like 12a4 never prompts for a password and ends in the
			// generic failure message.
			int num = 0;

			if (NewPass.Password.Length < 4)
			{
				MessageWindow.ShowDialogMessage("Не удалось изменить пароль.\nПароль должен содержать 4 цифры", "Предупреждение");
                return;
			}
			if (Int32.TryParse(NewPass.Password, out num) && checkedPass() &&
				Global.modbusClient.GetMemMap().SetUst(21, num))
			{
				irisModelView.IsErrMessage = false;
				MessageWindow.ShowDialogMessage("Пароль изменен", "Предупреждение");
                return;
			}
			MessageWindow.ShowDialogMessage("Не удалось применить пароль", "Предупреждение");
		}

		/// <summary>
		/// Выбор языка на дисплее
		/// </summary>
		private void ComboBox_SelectionChanged_3(object sender, SelectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Выбор языка USB
		/// </summary>
		private void ComboBox_SelectionChanged_4(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count != 0 && e.RemovedItems.Count != 0)
			{
				ComboBoxItem AddedItem    = (ComboBoxItem)e.AddedItems[0];
				ComboBoxItem RemovedItem  = (ComboBoxItem)e.RemovedItems[0];
                byte? Uc = Global.modbusClient?.GetMemMap()?.GetAccess() ?? 0;
            }
            irisModelView.M3.U2n.Value = irisModelView.M3.U2n.Value;
		}

		/// <summary>
		/// Событие изменения выбранного пункта в combobox и возвращения его в любом случае выбранным после закрытия
		/// <result>Необходимо для получения доступа к комбобокзу, если передать данные сразу отсюда, то можно, правда не просто, вернунть состояние комбобокса на предыдущее при отмене выбора, однако конечный автомат справляется с этим прекрасно</result>
		/// </summary>
		private void ComboBox_SourceUpdated(object sender, DataTransferEventArgs e)
		{
		}

		/// <summary>
		/// Калбэк по завершению потока скачивания осциллограмм
		/// </summary>
		private void completeWork(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs on the UI thread. It clears the percentages, the lock and both pause flags, and
			// unchecks the download toggle. Only an uncancelled run reports how many oscillograms
			// were saved and opens the remembered folder in the shell; any exception in this block
			// is swallowed.
			try
			{
                    irisModelView.M5.ResetOscillInfoPercentDown();
                isLockmutexOscil = false;
				irisModelView.IsPause = false;
				irisModelView.IsPauseThreadUpdate = false;
				TBut_DownloadAllOsc.IsChecked = false;

				if (e.Cancelled == false)
				{
					string fnm = "Запись осциллограмм завершена. \nКоличество записанных осциллограмм: ";
					WorkParam wp = (WorkParam)e.Result;
					MessageWindow.ShowDialogMessage(fnm + wp.countDownOscill.ToString(), "Информация");
					Process.Start(new ProcessStartInfo(GetPathReg()) { UseShellExecute = true, Verb = "open" });
				}
			}
			catch { }
		}

        /// <summary>
		/// Событие от контрола вкладки журналы
		/// </summary>
		private void PcLogSelectedEvent(object sender, RoutedEventArgs e)
		{
            // Requests all four log files again; ignored while a log download is running.
            StartDownLoadPclog(new string[4] { "/s/pclh", "/s/pcld", "/s/pq", "/s/el" });
		}

		/// <summary>
		/// Событие от IRIS120 О загрузке файла эл.журанала
		/// </summary>
		private void NotifyFromModelEventHandler(object args)
		{
			// Only the integer 2 is acted on, and the check is repeated inside the queued action.
			// When CountersTab has index 2 selected, just the /s/el file is downloaded again.
			if (args is Int32 && (int)args == 2)
			{
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if ((int)args == 2)
					{
						if (CountersTab.SelectedIndex == 2)
						{
							StartDownLoadPclog(new string[1] { "/s/el" });
						}
					}
				}));
			}
		}

		/// <summary>
		/// Останов фоновой загрузки осциллографа
		/// </summary>
		public void StopBgDownloadingOsc()
		{
			// Cancels only a worker that exists and is busy. CancelAsync sets CancellationPending,
			// which the read loop checks before each block.
			if (workerDownloadOscills != null &&
				workerDownloadOscills.IsBusy &&
				workerDownloadOscills.WorkerSupportsCancellation == true)
			{
				// Cancel the asynchronous operation.
				workerDownloadOscills.CancelAsync();
			}
		}
		/// <summary>
		/// Останов фоновой загрузки журналов
		/// </summary>
		public void StopBgDownloadingLog()
		{
			if (workerDownloadPclog != null &&
				workerDownloadPclog.IsBusy &&
				workerDownloadPclog.WorkerSupportsCancellation == true)
			{
				// Cancel the asynchronous operation.
				workerDownloadPclog.CancelAsync();
			}
		}

		/// <summary>
		/// Запуск фоновой загрузки журналов и PQ
		/// </summary>
		public void StartDownLoadPclog(string [] fileNames)
		{
			// While a download runs, further requests do nothing. Offline, test data are generated
			// for the three views instead of reading files (29 is passed to the ElModelView
			// generator), and the chart is shown at once. Online, the progress bars appear, the
			// chart is hidden and a new worker gets the file list.
			if(workerDownloadPclog != null && workerDownloadPclog.IsBusy)
				return;
			if (irisModelView.IsOffline)
			{
				irisModelView.PcLogModelView.GenerateTestData();
				irisModelView.PqModelView.GenerateTestData();
				irisModelView.ElModelView.GenerateTestData(29);
				PqPlotView.Visibility = System.Windows.Visibility.Visible;
				PqLoadingTB.Visibility = System.Windows.Visibility.Hidden;
			}
			else
            {
                if (workerDownloadPclog == null || (workerDownloadPclog != null && !workerDownloadPclog.IsBusy))
				{
					PclogProgressBar.Visibility       = System.Windows.Visibility.Visible;
					PqProgressBar.Visibility          = System.Windows.Visibility.Visible;
					ElProgressBar.Visibility          = System.Windows.Visibility.Visible;
					PqPlotView.Visibility             = System.Windows.Visibility.Hidden;
					PqLoadingTB.Visibility            = System.Windows.Visibility.Visible;
					workerDownloadPclog               = new BackgroundWorker();
					workerDownloadPclog.WorkerReportsProgress = true;
					workerDownloadPclog.WorkerSupportsCancellation = true;
					workerDownloadPclog.DoWork        += new DoWorkEventHandler(DoWork_pclog);
					workerDownloadPclog.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged_pclog);
					workerDownloadPclog.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork_pclog);
					workerDownloadPclog.RunWorkerAsync((object)fileNames);

				}
			}
		}

		/// <summary>
		/// Поток фоновой загрузки журналов
		/// </summary>
		private void DoWork_pclog(object sender, DoWorkEventArgs arg)
		{
			// Each file gets an equal share of 100 percent. With four files, step is 25, so
			// halfway through the third file (j = 2) progress is 50 + 12 = 62. A file that cannot
			// be opened or is empty is skipped without a message.
			isLockmutexOscil = true;
			irisModelView.IsPause = true;
			irisModelView.IsPauseThreadUpdate = true;
			string[] fileNames = (string[])arg.Argument;
			int step = 100 / fileNames.Length;
			for (int j = 0; j < fileNames.Length; j++)
			{
				FileInfomations f;
				f = Global.modbusClient.GetMemMap().OpenFileInf(2, fileNames[j]);
				if (f != null && f.sizeFile != 0)
				{
					int sizeFile = (int)f.sizeFile;
					byte[] dataFile = new byte[sizeFile];
					int indexfile = 0;
					while (indexfile < sizeFile)
					{
						if (((BackgroundWorker)sender).CancellationPending)
						{
							Global.modbusClient.GetMemMap().CloseFile(f.id, false);
							arg.Cancel = true;
							return;
						}
						byte sizeBlock = (sizeFile - indexfile) / 241 > 0 ? (byte)241 : (byte)((sizeFile - indexfile) % 241);
						byte[] res = Global.modbusClient.GetMemMap().GetBlockFile(f.id, indexfile, sizeBlock);
						// There is no retry here: the first short reply ends this file's loop, and
						// the unread tail of the buffer stays zero-filled.
						if (res == null || res.Length <= 5)
							break;
						workerDownloadPclog?.ReportProgress(step * j + (int)((indexfile * 1.0) / sizeFile * step));
						Array.Copy(res, 5, dataFile, indexfile, res.Length - 5);
						indexfile += res.Length - 5;
					}

					Global.modbusClient.GetMemMap().CloseFile(f.id, false);
					// The raw bytes go to the model named by the file, and completeWork_pclog
					// parses them; bytes of a name not listed here are dropped.
					if (fileNames[j] == "/s/pclh")
						irisModelView.PcLogModelView.pclog_rawData.pclh_raw = dataFile;
					else
					if (fileNames[j] == "/s/pcld")
						irisModelView.PcLogModelView.pclog_rawData.pcld_raw = dataFile;
					else
					if (fileNames[j] == "/s/pq")
						irisModelView.PqModelView.Pq_rawData = dataFile;
					else
					if (fileNames[j] == "/s/el")
						irisModelView.ElModelView.rawData = dataFile;
				}
			}
		}

		/// <summary>
		/// Посылает сигнал о обновлении процентной информации в случае загрузки осциллограммы
		/// </summary>
		private void worker_ProgressChanged_pclog(object sender, ProgressChangedEventArgs e)
		{
			irisModelView.PcLogModelView.PercentDownload = e.ProgressPercentage;
			irisModelView.PqModelView.PercentDownload = e.ProgressPercentage;
		}

		/// <summary>
		/// Калбэк по завершению потока скачивания осциллограмм
		/// </summary>
		private void completeWork_pclog(object sender, RunWorkerCompletedEventArgs e)
		{
			// Hides the progress bars, shows the chart, and clears the lock and pause flags, then
			// parses the raw data held by the three models. Any exception stops the remaining
			// parses and is swallowed.
			try
			{
				PclogProgressBar.Visibility = System.Windows.Visibility.Hidden;
				PqProgressBar.Visibility    = System.Windows.Visibility.Hidden;
				ElProgressBar.Visibility    = System.Windows.Visibility.Hidden;
				PqPlotView.Visibility       = System.Windows.Visibility.Visible;
				PqLoadingTB.Visibility      = System.Windows.Visibility.Hidden;
				isLockmutexOscil = false;
                irisModelView.IsPause = false;
                irisModelView.IsPauseThreadUpdate = false;
				TBut_DownloadAllOsc.IsChecked = false;
				irisModelView.PcLogModelView.ParseRawData();
				irisModelView.PqModelView.ParseRawData();
				irisModelView.ElModelView.ParseRawData(irisModelView.GetDiNames(), irisModelView.GetDoNames(), 29);
			}
			catch { }
		}

        /// <summary>
        /// Запись в реестр расположения папки для файлов забора журналов Iris-120
        /// </summary>
        private void SetPathToReg(string path)
		{
			// Precondition: both subkeys under HKEY_CURRENT_USER already exist, because OpenSubKey
			// opens them and does not create them; the inner one is opened writable for the Path
			// value.
			RegistryKey hKCU = Microsoft.Win32.Registry.CurrentUser;
			RegistryKey keySoft = hKCU.OpenSubKey("MT");
			RegistryKey makCNet = keySoft.OpenSubKey("KIWI", true);
			makCNet.SetValue("Path", path);
		}

		/// <summary>
		/// The two checkboxes exclude each other: checking one unchecks the other.
		/// </summary>
		private void CB_MulK_Checked(object sender, RoutedEventArgs e)
		{
			if ((bool)CB_MulM.IsChecked)
				CB_MulM.IsChecked = false;
		}

		private void CB_MulM_Checked(object sender, RoutedEventArgs e)
		{
			if ((bool)CB_MulK.IsChecked)
				CB_MulK.IsChecked = false;
		}

		/// <summary>
		/// Событие для касания пером устройства
		/// <result>Не появиться после нажатия пером, появляется после нажатия основной кнопки мышки</result>
		/// </summary>
		private void TextBox_StylusButtonDown(object sender, StylusButtonEventArgs e)
		{
		}

		/// <summary>
		/// ПЕРВОНАЧАЛЬНЫЙ ПЕРЕЗАПУСК (первый раз гружятся все формы) И РЕАКЦИЯ НА КАЖДЫЙ ПЕРЕЗАПУСК
		/// <remarks> ИСПОЛЬЗУЕТСЯ ТОЛЬКО ДЛЯ ИНИЦИАЛИЗАЦИИ КОНТРОЛОВ (Combobox, Table...). Открытие страниц [форм] описана в классе менеджера! </remarks>
		/// </summary>
		private void TabItem_Loaded_1(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Maps a combo-box index to a baud rate; index 2 gives 19200, and an index outside 0..6
		/// gives 0.
		/// </summary>
		private int GetSpeedRate(int index)
		{
			int[] speedRateVal = { 9600, 14400, 19200, 28800, 38400, 57600, 115200 };
			if (index >= 0 && index < speedRateVal.Length)
				return (speedRateVal[index]);
			return 0;
		}

		/// <summary>
		/// A connection counts as Bluetooth when the transport's Modbus address is 248;
		/// IsConnectionOverEth asks the transport for its type instead.
		/// </summary>
		private bool IsConnectionOverBT()
		{
			if (Global.modbusClient.GetMemMap().modbusTransport.AddrMb == 248)			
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
        /// Index 1 applies the RS-485 settings through the MMIris120 memory map; any other index
        /// applies the Ethernet settings. The matching change flag is cleared. Speed, parity, stop
        /// bits and, when HasEthBp is false, the address are then copied into DeviceData. On a
        /// non-serial transport the method waits 3 s and reconnects.
        /// </summary>
        private bool applyConnectionSettings(int reinitIfcIdx)
		{
			if (!checkedPass())
				return false;
            if (reinitIfcIdx == 1)
            {
                ((MMIris120)Global.modbusClient.GetMemMap()).ApplyConnectionSettings();
                irisModelView.M6.IsRs485_1_SettingsChanged = false;
            }
            else
            	{
				Global.modbusClient.GetMemMap().ApplyEthernetSettings();
				irisModelView.M6.IsEthSettingsChanged = false;
			}
			// SpeedMb holds an index, not a rate: an ActualValue of 6 becomes 115200 through
			// GetSpeedRate.
			int speed_mb  = GetSpeedRate(Convert.ToInt32(irisModelView.M6.SpeedMb.ActualValue));
            int parity_mb = Convert.ToInt32(irisModelView.M6.Parity.ActualValue);
            int stopBit   = Convert.ToInt32(irisModelView.M6.StopBits.ActualValue);
            int addr_mb   = Convert.ToInt32(irisModelView.M6.AddresMb.ActualValue);

            var sPortName = irisModelView.DeviceData.PortName;
            if (!irisModelView.HasEthBp)
                irisModelView.DeviceData.AddrMb   = addr_mb;

            irisModelView.DeviceData.StopBit      = stopBit;
            irisModelView.DeviceData.Parity       = parity_mb;
            irisModelView.DeviceData.Baudrate     = speed_mb;
			if (Global.modbusClient.GetMemMap().modbusTransport.GetTransportType() != IrisTransport.TransportType.Serial)
		    {
			    Thread.Sleep(3000);
				irisModelView.ReconectDevice();
            }
			return true;
        }

		/// <summary>
		/// Polling is paused around the apply only on connections that are neither Bluetooth nor
		/// Ethernet; otherwise the update thread keeps running.
		/// </summary>
		private void applyRs485_1_Click(object sender, RoutedEventArgs e)
		{
            if (!(IsConnectionOverBT() || IsConnectionOverEth()))
                irisModelView.CloseThreadUpdate();
			applyConnectionSettings(1);
			if (!(IsConnectionOverBT() || IsConnectionOverEth()))
                irisModelView.StartUpdateThread();
        }

		private void applyEth_Click(object sender, RoutedEventArgs e)
		{
            if(!(IsConnectionOverBT() || IsConnectionOverEth()))
                irisModelView.CloseThreadUpdate();
			applyConnectionSettings(2);
			if (!(IsConnectionOverBT() || IsConnectionOverEth()))
                irisModelView.StartUpdateThread();
        }
        /// <summary>
        /// Сброс ранее зафиксированных максимальных значений
        /// </summary>
        private void Btn_ResetMaxim_Click(object sender, RoutedEventArgs e)
		{
			// The confirmation comes before the rights check, so answering no never shows the
			// password dialog.
			if (!MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний максиметров?", "Информация"))
				return;
			if (!checkedPass())
				return;
            Global.modbusClient?.GetMemMap()?.ResetMaxim();
		}

		/// <summary>
		/// Обновить показания калибровочного окна
		/// </summary>
		private void Btn_ReadCakibrSetting(object sender, RoutedEventArgs e)
		{
			irisModelView.M7.UpdateSettings();
		}

		/// <summary>
		/// Восстановление заводких данных калибровочной таблицы
		/// </summary>
		private void Btn_ResetToFactory(object sender, RoutedEventArgs e)
		{
            Global.modbusClient.GetMemMap()?.RecoveryFactoryTableCalibr();
		}

		/// <summary>
		/// Сохранить и применить калибровочные коэфициенты
		/// </summary>
		private void Btn_SaveToFlash(object sender, RoutedEventArgs e)
		{
            Global.modbusClient.GetMemMap()?.SaveTableCalibr();
        }

		/// <summary>
		/// Both handlers skip the device write until Global.IsInitDevice is true, so a checked
		/// state applied before then sends nothing.
		/// </summary>
		private void SecVal_Checked(object sender, RoutedEventArgs e)
		{
            if (Global.IsInitDevice)
                Global.modbusClient.GetMemMap()?.SetTypeValueFCiC(false);
        }

		private void AdcVal_Checked(object sender, RoutedEventArgs e)
		{
            if (Global.IsInitDevice)
                Global.modbusClient.GetMemMap()?.SetTypeValueFCiC(true);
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
		/// Чтение из реестра расположения папок с осциллограммами
		/// </summary>
		private string GetPathReg()
		{
			// Returns null when a subkey or the value is missing, or on any registry error;
			// Button_Click_4 then falls back to c:\.
			try
			{
				RegistryKey hKCU = Microsoft.Win32.Registry.CurrentUser;
				RegistryKey keySoft = hKCU.OpenSubKey("MT");
				RegistryKey makCNet = keySoft.OpenSubKey("KIWI");
				String path = makCNet.GetValue("Path")?.ToString();
				if (path == null) return null;
				return path;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// When the item at SelectedIndex does not end with SelectedValue, the first item that does
		/// is selected instead. An index on "x 10" with value "x 20" moves to the first item ending
		/// in "x 20". With no selection or a null value, nothing happens.
		/// </summary>
		private void ComboBox_SelectionChanged_5(object sender, SelectionChangedEventArgs e)
		{
			// Fix nasty bug when end of one string matched end of another. It fluctuate value in ComboBox.
			ComboBox cb = (ComboBox)sender;
			int indx = cb.SelectedIndex;
			String val = (String)cb.SelectedValue;
			if(indx < 0 || val == null)
			{
				return;
			}
			if (!cb.Items[indx].ToString().EndsWith(val))
			{
				// select proper.
				for(int i=0; i<cb.Items.Count; ++i)
				{
					if (cb.Items[i].ToString().EndsWith(val))
					{
						cb.SelectedIndex = i;
						break;
					}
				} 
			}
		}

		/// <summary>
		/// On a left-button press, after the rights check, it calls SetDo(0, false);
		/// Btn_ResetDV_Click calls the same index with true.
		/// </summary>
		private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
            if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (!checkedPass())
					return;
				Global.modbusClient.GetMemMap().SetDo(0, false);
			}
		}

		/// <summary>
		/// Writes the single-bit value 1u &lt;&lt; NumBitPo to MaskValue only if that bit reads as
		/// clear (bit 3 writes 8); the unchecked handler writes the same value only if the bit
		/// reads as set.
		/// </summary>
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			M4_PoSign poSign = (M4_PoSign)((CheckBox)sender).DataContext;
			if ((poSign.pPoFlagsDo.MaskValue & 1 << (poSign.NumBitPo)) == 0)
				poSign.pPoFlagsDo.MaskValue = 1u << (poSign.NumBitPo);
		}

		private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			M4_PoSign poSign = (M4_PoSign)((CheckBox)sender).DataContext;
			if (poSign != null && (poSign.pPoFlagsDo.MaskValue & (1 << (poSign.NumBitPo))) > 0)
				poSign.pPoFlagsDo.MaskValue = 1u << (poSign.NumBitPo);
		}

		private void CheckBox_Checked_Rs485(object sender, RoutedEventArgs e)
		{

		}

		private void CheckBox_Unchecked_Rs485(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Checks run in this order: MUpdate must report changes, a memory map must exist, then a
		/// rights check unless the device address is 249. Offline, the offline update path is used
		/// instead of UpdateFiles.
		/// </summary>
		private void ButtonUpateHardware(object sender, RoutedEventArgs e)
		{
            if (!irisModelView.MUpdate.CheckUpdateChanges())
            {
                return;
            }

            if (Global.modbusClient.GetMemMap() == null)
				return;

			if (irisModelView.DeviceData.AddrMb != 249 && !checkedPass())
				return;

			if (irisModelView.IsOffline)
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

			if (irisModelView.DeviceData.AddrMb != 249 && !checkedPass())
				return;

			irisModelView.MUpdate.TestReload();
		}

		private void Button_Click_UpdatePO(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Ctrl+click on one of the four labels selects the update file for slots 0 to 3; the
		/// matching checkbox handlers below toggle IsNeedUpdate of Files[0] to Files[3] the same
		/// way.
		/// </summary>
		private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
				Keyboard.IsKeyDown(Key.RightCtrl))
			{
				irisModelView.MUpdate.SelectFileForUpdate(0);
			}
		}

		private void TextBlock_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
				Keyboard.IsKeyDown(Key.RightCtrl))
			{
				irisModelView.MUpdate.SelectFileForUpdate(1);
			}
		}

		private void TextBlock_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
				Keyboard.IsKeyDown(Key.RightCtrl))
			{
				irisModelView.MUpdate.SelectFileForUpdate(2);
			}
		}

		private void TextBlock_MouseLeftButtonUp3(object sender, MouseButtonEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
				Keyboard.IsKeyDown(Key.RightCtrl))
			{
				irisModelView.MUpdate.SelectFileForUpdate(3);
			}
		}

		private void CheckBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
				Keyboard.IsKeyDown(Key.RightCtrl))
			{
				irisModelView.MUpdate.Files[0].IsNeedUpdate = !irisModelView.MUpdate.Files[0].IsNeedUpdate;
			}
		}

		private void CheckBox_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
				Keyboard.IsKeyDown(Key.RightCtrl))
			{
				irisModelView.MUpdate.Files[1].IsNeedUpdate = !irisModelView.MUpdate.Files[1].IsNeedUpdate;
			}
		}

		private void CheckBox_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
				Keyboard.IsKeyDown(Key.RightCtrl))
			{
				irisModelView.MUpdate.Files[2].IsNeedUpdate = !irisModelView.MUpdate.Files[2].IsNeedUpdate;
			}
		}

		private void CheckBox_MouseLeftButtonUp3(object sender, MouseButtonEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
				Keyboard.IsKeyDown(Key.RightCtrl))
			{
				irisModelView.MUpdate.Files[3].IsNeedUpdate = !irisModelView.MUpdate.Files[3].IsNeedUpdate;
			}
		}

		/// <summary>
		/// Returns at once with no selection; otherwise it realigns SelectedItem with the item at
		/// SelectedIndex, like the scale handlers.
		/// </summary>
		private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox comboBox = (ComboBox)sender;
			int elem = comboBox.SelectedIndex;
			if (elem < 0 || comboBox.SelectedItem == null)
				return;
			if (comboBox.SelectedItem != comboBox.Items[elem])
			{
				comboBox.SelectedItem = comboBox.Items[elem];
			}
		}

		/// <summary>
		/// MUpdate receives this page as userControl in the constructor; this method and
		/// PbCollapsed and PbVisible drive pb_progress and always return true.
		/// </summary>
		public bool UpdatePercent(int percent)
		{
			pb_progress.Value = percent;
			return true;
		}

		public bool PbCollapsed()
		{
			pb_progress.Visibility = System.Windows.Visibility.Hidden;
			return true;
		}

		/// <summary>
		/// Сброс технического учета
		/// </summary>
		private void ResetTechUchet_Click(object sender, RoutedEventArgs e)
		{
			// The confirmation comes before the rights check; with no client or memory map, the
			// reset call is skipped.
			if (!MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний технического учета?", "Информация"))
				return;
			if (!checkedPass())
				return;

            Global.modbusClient?.GetMemMap()?.ResetTechRegistration();
		}

		//POoscillogramm
		private void PoOscBorders_AddChecked()
		{
			foreach (Border oscPrimBorder in PoOscPrimary_GridAdd.Children)
			{
				PoDoCheckedModel PoDoCheckedModel = (PoDoCheckedModel)oscPrimBorder.DataContext;
				int indx = PoDoCheckedModel.Index;
				M4_PoSign poSign = irisModelView.M5.PoOscPrimary[indx];
				if (poSign.IsCheckedCheckbox)
				{
					PoDoAdd(PoDoCheckedModel, poSign, oscPrimBorder, irisModelView.M5.PoOscPrimaryViewed);
				}
			}

			foreach (Border oscBorder in PoOsc_GridAdd.Children)
			{
				PoDoCheckedModel PoDoCheckedModel = (PoDoCheckedModel)oscBorder.DataContext;
				int indx = PoDoCheckedModel.Index;
				M4_PoSign poSign = irisModelView.M5.PoOsc[indx];
				if (poSign.IsCheckedCheckbox)
				{
					PoDoAdd(PoDoCheckedModel, poSign, oscBorder, irisModelView.M5.PoOscViewed);
				}
			}
		}

		/// <summary>
		/// Создание, инициализация таблиц выбора выходов
		/// </summary>
		private void CreatePo_SelectionTables()
		{
			// Runs synchronously on the UI thread. The viewed lists of every extra output model
			// and of M5 are cleared first, so the selections can be re-added without PoDoAdd
			// finding them present. Both oscillogram tables are then built with four columns, and
			// the four DI views rebuild their own tables.
			Application.Current?.Dispatcher.Invoke(new Action(() =>
			{
                //осц
                for (int i = 0; i < irisModelView.M4_DO_N.Length; i++)
                {
                    irisModelView.M4_DO_N[i].PoDoViewed.Clear();
                    irisModelView.M4_DO_N[i].PoDoPrimaryViewed.Clear();
                    irisModelView.M4_DO_N[i].PoDoDiViewed.Clear();
                }
                irisModelView.M5.PoOscViewed.Clear();
                irisModelView.M5.PoOscPrimaryViewed.Clear();

                CreatePoTable(4, PoOsc_GridAdd,        irisModelView.M5.poOscCheckedList,        irisModelView.M5.PoOsc,        PoOsc_BorderAdd_MouseDown);
				CreatePoTable(4, PoOscPrimary_GridAdd, irisModelView.M5.poOscPrimaryCheckedList, irisModelView.M5.PoOscPrimary, PoOscPrimary_BorderAdd_MouseDown);
				PoOscBorders_AddChecked();

                DI0_View.CreatePoTables();
                DI1_View.CreatePoTables();
                DI2_View.CreatePoTables();
                DI3_View.CreatePoTables();
            }));
		}

		/// <summary>
		/// Создание полей таблицы последних событий
		/// <remarks>Нужно для автоматического корректирования к котором определяется необходимое количество строк</remarks>
		/// <remarks>входные параметры int columnsCount - количество ячеек таблицы под одним выходом, Grid grid - таблица для выбора выхода, ObservableCollection<M4_PoSign> poDoList - массив всех возможных выходов, MouseButtonEventHandler func - функция, присоединямая к каждому созданному элементу таблицы из grid для обработки события </remarks>
		/// </summary>
		private void CreatePoTable(int columnsCount, Grid grid, List<PoDoCheckedModel> list, SortableObservableCollection<M4_PoSign> poDoList, MouseButtonEventHandler func)
		{
			int elemIndx = 0;
			list.Clear();
			grid.Children.Clear();
			grid.RowDefinitions.Clear();
			grid.ColumnDefinitions.Clear();

			int rowCount = poDoList.Count / columnsCount;
			if (poDoList.Count % columnsCount != 0) rowCount++;

			for (int i = 0; i < columnsCount; ++i)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition());
			}

			for (int i = 0; i < rowCount; ++i)
			{
				grid.RowDefinitions.Add(new RowDefinition());
			}

			Style styleBorder = Application.Current.FindResource("PoButtonBorderStyle") as Style;
			Style styleTextBlock = Application.Current.FindResource("PoButtonTextBlockStyle") as Style;

			for (int i = 0; i < rowCount; ++i)
			{
				if (poDoList.Count <= elemIndx) break;
				for (int j = 0; j < columnsCount; ++j)
				{
					if (poDoList.Count <= elemIndx) break;
					
					Border border = new Border();
					TextBlock textBlock = new TextBlock();
					textBlock.Style = styleTextBlock;
					border.Style = styleBorder;

					border.SetValue(Grid.RowProperty, i);
					border.SetValue(Grid.ColumnProperty, j);

					border.Child = textBlock;
					border.MouseDown += func;
					// Any " =" in the sign name is removed for display; the sign's Tip text
					// becomes the cell's tooltip.
					string str = poDoList[elemIndx].Name.Replace(" =", "");
					list.Add(new PoDoCheckedModel() { Name = str, Index = elemIndx, isChecked = false, po = poDoList[elemIndx]  });
					
					textBlock.Text = str;
					border.DataContext = list[elemIndx];
					textBlock.DataContext = list[elemIndx];
					var tip = new System.Windows.Controls.ToolTip();
					var cont = new System.Windows.Controls.TextBlock();
					cont.Text = poDoList[elemIndx].Tip;
					tip.Content = cont;
					border.ToolTip = tip;
					grid.Children.Add(border);
					++elemIndx;
                    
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
			// Toggles the add panel between Visible and Collapsed; ShowPoOscPrimaryBorder does the
			// same for the primary panel.
			PoOsc_BorderAdd.Visibility = PoOsc_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}

		private void ShowPoOscPrimaryBorder(object sender, RoutedEventArgs e)
		{
			PoOscPrimary_BorderAdd.Visibility = PoOscPrimary_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}


		/// <summary>
		/// Событие по нажатию мыши на неиспользуемый признак в таблице для последних событий
		/// </summary>
		private void PoDo_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Border border = (Border)sender;
			PoDoCheckedModel PoCheckedModel = (PoDoCheckedModel)border.DataContext;
			int indx = PoCheckedModel.Index;
			M4_PoSign poSign = irisModelView.M4.PoDo[indx];

			PoDoAdd(PoCheckedModel, poSign, border, irisModelView.M4.PoDoViewed);
		}

		/// <summary>
		/// Событие по нажатию мыши на неиспользуемый признак в таблице для последних событий
		/// </summary>
		private void PoDoPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Border border = (Border)sender;
			PoDoCheckedModel PoCheckedModel = (PoDoCheckedModel)border.DataContext;
			int indx = PoCheckedModel.Index;
			M4_PoSign poSign = irisModelView.M4.PoDoPrimary[indx];

			PoDoAdd(PoCheckedModel, poSign, border, irisModelView.M4.PoDoPrimaryViewed);
		}

		/// <summary>
		/// Событие по нажатию мыши на неиспользуемый признак в таблице для дискретных входов
		/// </summary>
		private void PoDoDi_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Border border = (Border)sender;
			PoDoCheckedModel poCheckedModel = (PoDoCheckedModel)border.DataContext;
			int indx = poCheckedModel.Index;
			M4_PoSign poSign = irisModelView.M4.PoDoDi[indx];

			PoDoAdd(poCheckedModel, poSign, border, irisModelView.M4.PoDoDiViewed);
		}

		/// <summary>
		/// Событие по нажатию мыши на неиспользуемый признак в таблице для последних осциллограмм
		/// </summary>
		private void PoOsc_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Border border = (Border)sender;
			PoDoCheckedModel poCheckedModel = (PoDoCheckedModel)border.DataContext;
			int indx = poCheckedModel.Index;
			M4_PoSign poSign = irisModelView.M5.PoOsc[indx];

			// An unchecked cell may be added only when its sign is not checked and its mask bit
			// reads clear; a checked cell may be removed only when the sign is checked and its bit
			// reads set. Either case writes 1u << NumBitPo. If a write happened but the mask reads
			// back unchanged, the list is left alone; otherwise, including when nothing was
			// written, PoDoAdd toggles the cell.
			uint m = poSign.pPoFlagsDo.MaskValue;
			bool isFound = false;

			if (poCheckedModel.isChecked == false)//Нужно выбрать элемент по на щелчку?
			{
				if (!poSign.IsCheckedCheckbox && ((poSign.pPoFlagsDo.MaskValue & (1 << (poSign.NumBitPo))) == 0)) //Если элемент не задан в таблице признаков
				{
					poSign.pPoFlagsDo.MaskValue = 1u << (poSign.NumBitPo);
					isFound = true;
				}
			}
			else
			{
				if (poSign.IsCheckedCheckbox && ((poSign.pPoFlagsDo.MaskValue & (1 << (poSign.NumBitPo))) > 0))
				{
					poSign.pPoFlagsDo.MaskValue = 1u << (poSign.NumBitPo);
					isFound = true;
				}
			}

			if (isFound && m == poSign.pPoFlagsDo.MaskValue)
				// Удалось выбрать элемент, но маска не изменилась, не рисуем элемент както прерываем.
				return;

			PoDoAdd(poCheckedModel, poSign, border, irisModelView.M5.PoOscViewed);
		}

		/// <summary>
		/// Событие по нажатию мыши на неиспользуемый признак в таблице добавленных осциллограмм
		/// </summary>
		private void PoOscPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Follows the same rules as PoOsc_BorderAdd_MouseDown, applied to the primary
			// oscillogram signs and their viewed list.
			Border border = (Border)sender;
			PoDoCheckedModel poCheckedModel = (PoDoCheckedModel)border.DataContext;
			int indx = poCheckedModel.Index;
			M4_PoSign poSign = irisModelView.M5.PoOscPrimary[indx];

			uint m = poSign.pPoFlagsDo.MaskValue;
			bool isFound = false;
			if (poCheckedModel.isChecked == false)//Нужно выбрать элемент по на щелчку?
			{
				if (!poSign.IsCheckedCheckbox && ((poSign.pPoFlagsDo.MaskValue & (1 << (poSign.NumBitPo))) == 0)) //Если элемент не задан в таблице признаков
				{
					poSign.pPoFlagsDo.MaskValue = 1u << (poSign.NumBitPo);
					isFound = true;
				}
			}
			else
			{
				if (poSign.IsCheckedCheckbox && ((poSign.pPoFlagsDo.MaskValue & (1 << (poSign.NumBitPo))) > 0))
				{
					poSign.pPoFlagsDo.MaskValue = 1u << (poSign.NumBitPo);
					isFound = true;
				}
			}

			if (isFound && m == poSign.pPoFlagsDo.MaskValue)
				// Удалось выбрать элемент, но маска не изменилась, не рисуем элемент какия то прерываем.
				return;
			PoDoAdd(poCheckedModel, poSign, border, irisModelView.M5.PoOscPrimaryViewed);
		}

	    #region Пользовательский интерфейс

		/// <summary>
		/// Starts a move drag carrying the cell's PoDoCheckedModel; UserViewItem_Drop reads it back
		/// by its type name.
		/// </summary>
		private void UserViewPo_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Border border = (Border)sender;
			PoDoCheckedModel poCheckedModel = (PoDoCheckedModel)border.DataContext;

			DragDrop.DoDragDrop(border, border.DataContext, DragDropEffects.Move);
		}

		/// <param name="dataContext"></param> Привязанная модель с выбранным цветом бордюра для индексируемого признака
		/// <param name="poSign"></param> Признак, который добавляется в таблицу отображаемых признако
		/// <param name="border"></param> Бордюр 
		/// <param name="poDoList"></param> Таблица отображаемых признаков
		private void PoDoAdd(PoDoCheckedModel dataContext, M4_PoSign poSign, Border border, SortableObservableCollection<M4_PoSign> poDoList)
		{
            bool isContains   = poDoList.Contains(poSign);
            TextBlock txt     = (TextBlock)border.Child;
            if (isContains != dataContext.isChecked)
                throw new ArgumentException("Добавляемый выход уже в списке добавленных");
            if (isContains)
                poDoList.Remove(poSign);
            else
				poDoList.Add(poSign);
            dataContext.isChecked = !dataContext.isChecked;
        }

        private void DelElement(M4_PoSign poSign, SortableObservableCollection<M4_PoSign> poDoList, SortableObservableCollection<M4_PoSign> poDoViewedList, Grid poDoAddGrid)
		{
			// Finds the cell by the sign's position in the full list, relying on CreatePoTable
			// adding one cell per sign in list order. It then raises MouseDown on that cell, so
			// the normal add/remove handler performs the removal with its mask checks.
			int indx = poDoList.IndexOf(poSign);
			Border bord = (Border)poDoAddGrid.Children[indx];

			MouseButtonEventArgs mouseButtonEvent = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
			mouseButtonEvent.RoutedEvent = Mouse.MouseDownEvent;
			bord.RaiseEvent(mouseButtonEvent);
		}

		/// <summary>
		/// Событие удаления элемента из списка слежения для последних событий или последних осциллограмм
		/// </summary>
		private void PoDelButton_Click(object sender, RoutedEventArgs e)
		{
			Button btn = (Button)sender;
			ListView parentListView = VisualTreeHelpers.FindParent<ListView>(btn);
			M4_PoSign poSign = (M4_PoSign)btn.DataContext;

			// The delete button's ListView picks the table: lv_oscSec removes from the secondary
			// oscillogram list, lv_oscPrim from the primary one, and any other list does nothing.
			if (parentListView != null && parentListView.Name == "lv_oscSec")
			{
				DelElement(poSign, irisModelView.M5.PoOsc, irisModelView.M5.PoOscViewed, PoOsc_GridAdd);
			}

			if (parentListView != null &&  parentListView.Name == "lv_oscPrim")
			{
				DelElement(poSign, irisModelView.M5.PoOscPrimary, irisModelView.M5.PoOscPrimaryViewed, PoOscPrimary_GridAdd);
			}	
		}

		/// <summary>
		/// Событие срабатывает когда по нажатию мыши происходит перемещение выбранного элемента в границу, с которой связывается событие по отпусканию []
		/// </summary>
		private void UserViewItem_Drop(object sender, DragEventArgs e)
		{
			// Drop target of a user-view slot; border.Tag holds the slot index in userViewUst. A
			// DataContext that is not a PoDoCheckedModel fails the cast inside the try, and the
			// slot is then treated as empty.
			Border border = (Border)sender;
			PoDoCheckedModel dataViewedPo = null; // Данные, связанные с бордюром
			TextBlock txtBlock = (TextBlock)border.Child;
			Style borderContentStyle = Application.Current.FindResource("PoUserView") as Style;

			try 
			{
				dataViewedPo = (PoDoCheckedModel)border.DataContext;
			}
			catch { }
			int index = Convert.ToInt32(border.Tag);

			// Data of another type ends the drop before the rights check. An empty slot takes the
			// dragged entry; an occupied one swaps it in and unchecks the old entry. Dropping an
			// entry on its own slot changes no marks, but the setting is still written.
			PoDoCheckedModel dragedViewedPo = (PoDoCheckedModel)e.Data.GetData("IRIS.ModelView.PoDoCheckedModel");
			if (dragedViewedPo == null) return; //попытка переместить в бордюр не из формы Пользовательского интерфейса

			if (!checkedPass()) 
				return;
			if (dataViewedPo == null) //пустой бордюр - новая запись
			{
				border.DataContext = dragedViewedPo;
				dragedViewedPo.isChecked = true;
				txtBlock.Text = dragedViewedPo.Name;
				border.Style = borderContentStyle;
			}
			else //перезапись (новая запись + удаленная старая)
			{
				if (dataViewedPo != dragedViewedPo)
				{
					dragedViewedPo.isChecked = true;
					dataViewedPo.isChecked = false;
					txtBlock.Text = dragedViewedPo.Name;
					border.DataContext = dragedViewedPo;
					border.Style = borderContentStyle;
				}
			}

			// The slot's setting stores the entry's Index and is written to the device at once.
			irisModelView.userModelView.userViewUst[index].Value = dragedViewedPo.Index;
			irisModelView.userModelView.userViewUst[index].SetUstValToModbus();
		}
		#endregion

		private void CB_SelectMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            // The null-conditional matters because InitializeComponent runs before the constructor
            // assigns irisModelView, and selection events can fire during it.
            irisModelView?.M3.UpdateVoltageGrans();
        }

		private void RadioButton_Checked(object sender, RoutedEventArgs e)
		{
            bool test = (bool)((RadioButton)sender).IsChecked;
		}

		private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
		{

		}

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ComboBox_SelectionChanged_OscView(object sender, SelectionChangedEventArgs e)
        {
                    // Realigns SelectedItem like the other combo handlers. Offline, the
                    // oscillogram duration is recomputed from the new choice, and any exception
                    // from that is swallowed.
                    ComboBox comboBox = (ComboBox)sender;
            int elem = comboBox.SelectedIndex;
            if (elem >= 0 && comboBox.SelectedItem != comboBox.Items[elem])
            {
                comboBox.SelectedItem = comboBox.Items[elem];
            }
			try // try-catch for sync changed in IsOffline view
            {
                if (isOfflineView)
					irisModelView.M5.DurationOscill = irisModelView.SetDurationOscillOffline();
            }
            catch { }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider s = (Slider)sender;
            var t = DateTime.Now;
            int    value = (int)s.Value;
            // Uc is a nullable byte. At level 0 the user is asked to log in, and the slider either
            // writes the brightness or snaps back. At a positive level the value is written
            // directly. With no memory map (null) both comparisons are false and nothing is
            // written, leaving the slider where it was moved.
            byte? Uc = Global.modbusClient.GetMemMap()?.GetAccess();

            if (Uc <= 0)
			{
				if (NewEvetsAuthorization())
				{
					irisModelView.M3.Bright.Value = value;
					Global.modbusClient.GetMemMap().SetUst(irisModelView.M3.Bright.Id, value);
				}
				else
					s.Value = irisModelView.M3.Bright.Value;
            }
            else if (Uc.HasValue)
			{
				irisModelView.M3.Bright.Value = value;
				Global.modbusClient.GetMemMap().SetUst(irisModelView.M3.Bright.Id, value);
			}
		}

		public void PbVisible()
		{
			pb_progress.Visibility = System.Windows.Visibility.Visible;
		}


		/// <summary>
		/// Выбор всех осциллограмм
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SelectAllOsc_Click(object sender, RoutedEventArgs e)
		{
			// Copies the header checkbox state to every oscillogram row.
			bool isSelected = (sender as CheckBox).IsChecked.Value;

			foreach (M5_Oscill oscInfo in irisModelView.M5.OscillsInfo)
			{
				oscInfo.IsSelected = isSelected;

			}
		}

		private void SendToParent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
            // An unhandled wheel event on a ListView is marked handled, and a fresh copy is raised
            // on the list's logical parent, so the surrounding area receives it instead of the
            // list.
            if (sender is ListView && e.Handled == false)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
		}
        //экспорт ICD

        private void Save61850icd_Click(object sender, RoutedEventArgs e)
        {
            // Writes the ICD file embedded in the resources library to the chosen path, with
            // Iris120.icd as the default name; cancelling the dialog writes nothing.
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "ICD (*.icd)|*.icd|All files (*.*)|*.*";
            saveFileDialog.FileName = "Iris120.icd";
            if (saveFileDialog.ShowDialog() == true)
            {
                File.WriteAllBytes(saveFileDialog.FileName, IRISResourcesLibrary.Resources.Resource1.Iris120);
            }
        }

        /// <summary>
        /// After the rights check, the button name picks interface 1 or 2. The address, mask and
        /// gateway currently obtained by DHCP are copied into that interface's fixed IP settings,
        /// and DHCP is turned off for it.
        /// </summary>
        private void SaveIpParams_Click(object sender, RoutedEventArgs e)
        {
            if(!checkedPass())
				return;
            if (sender is Button)
			{
				if((sender as Button).Name == "BtnSaveDhcpParams1")
				{
					irisModelView.M6.P104_ip.IntActualValue       = irisModelView.M6.DHCP_ip;
					irisModelView.M6.P104_ipMask.IntActualValue   = irisModelView.M6.DHCP_mask;
					irisModelView.M6.P104_ipGateway.IntActualValue= irisModelView.M6.DHCP_gw;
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
		/// The slider value is written to the model and then read back, so the slider shows what
		/// ButtonDeltaRevert holds.
		/// </summary>
		private void TouchSensitivitySlider_LostMouse(object sender, MouseEventArgs e)
		{
			Slider slider = sender as Slider;
			irisModelView.M3.ButtonDeltaRevert = (int)(slider.Value);
			slider.Value = irisModelView.M3.ButtonDeltaRevert;
		}

		/// <summary>
		/// Each phase button toggles whether that phase is selected in the PQ view and recolors
		/// itself: a phase color when selected, grey (206, 206, 206) when not.
		/// </summary>
		private void PQ_Ua_Click(object sender, RoutedEventArgs e) {
			irisModelView.PqModelView.IsSelectedUa = !irisModelView.PqModelView.IsSelectedUa;
			if (irisModelView.PqModelView.IsSelectedUa == true)
				ButtonPqUa.Background = new SolidColorBrush(Color.FromRgb(200, 150, 0));
			else
				ButtonPqUa.Background = new SolidColorBrush(Color.FromRgb(206, 206, 206));
		}
		private void PQ_Ub_Click(object sender, RoutedEventArgs e) {
			irisModelView.PqModelView.IsSelectedUb = !irisModelView.PqModelView.IsSelectedUb;
			if (irisModelView.PqModelView.IsSelectedUb == true)
				ButtonPqUb.Background = new SolidColorBrush(Color.FromRgb(107, 223, 30));
			else
				ButtonPqUb.Background = new SolidColorBrush(Color.FromRgb(206, 206, 206));
		}

		private void PQ_Uc_Click(object sender, RoutedEventArgs e) {
			irisModelView.PqModelView.IsSelectedUc = !irisModelView.PqModelView.IsSelectedUc;
			if (irisModelView.PqModelView.IsSelectedUc == true)
				ButtonPqUc.Background = new SolidColorBrush(Color.FromRgb(212, 18, 18));
			else
				ButtonPqUc.Background = new SolidColorBrush(Color.FromRgb(206, 206, 206));
		}

        private void Button_Click_SavePcLog(object sender, RoutedEventArgs e)
        {
			// CountersTab index picks the view: 0 PcLogModelView, 1 PqModelView, 2 ElModelView,
			// which is saved with the device serial number. Button_Click_LoadPcLog uses the same
			// mapping.
			if(CountersTab.SelectedIndex == 0)
				irisModelView.PcLogModelView.Save();
			if (CountersTab.SelectedIndex == 1)
				irisModelView.PqModelView.Save();
			if (CountersTab.SelectedIndex == 2)
				irisModelView.ElModelView.Save(irisModelView.DeviceData.SerialNum);
        }

		private void TabControlBackpackParams_Loaded(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			if (isCalled_TabControlBackpackParams_Loaded) return;
			isCalled_TabControlBackpackParams_Loaded = true;
			if (sender is TabControl)
			{
				(sender as TabControl).SelectedIndex = 1;
			}
		}

		/// <summary>
		/// Commands of the configuration file worker: write the model's configuration to the
		/// device, or read and parse it from the device.
		/// </summary>
		public enum FileOpCmd
		{
			WRITE_CONFIG,
			READ_CONFIG
		}

		/// <summary>
		/// Argument and result of the file worker: the command goes in, an error text comes out. A
		/// null ErrMessage means success.
		/// </summary>
		private class FileOpParams	{
			public FileOpCmd cmd;
			public string ErrMessage;
		}

		/// <summary>
		/// Starts the worker and then shows the progress popup modally, so this call returns only
		/// after the popup closes. Progress and completion reach the UI thread through the
		/// dispatcher that ShowDialog keeps pumping. Completion closes the popup, and closing it
		/// any other way cancels the worker through HandlePopupClosed. A call while a file
		/// operation runs is ignored.
		/// </summary>
		public void StartFileOp(FileOpCmd op)
		{
			if (workerFileOp != null && workerFileOp.IsBusy)
				return;
			if ((workerFileOp == null || (workerFileOp != null && !workerFileOp.IsBusy)))
			{
				workerFileOp = new BackgroundWorker();
				workerFileOp.WorkerReportsProgress = true;
				workerFileOp.WorkerSupportsCancellation = true;
				workerFileOp.DoWork += new DoWorkEventHandler(DoWork_fileOp);
				workerFileOp.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged_fileOp);
				workerFileOp.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork_fileOp);
				FileOpParams fileOpParams = new FileOpParams()
				{
					cmd = op
				};
				workerFileOp.RunWorkerAsync((object)fileOpParams);
				popupWindow = new PopupWindow("");
                popupWindow.Title = op == FileOpCmd.READ_CONFIG ? "Чтение ФК" : "Запись ФК";
				popupWindow.Owner = Application.Current.MainWindow;
				popupWindow.ProgressBar.Value = 0;
				popupWindow.ProgressBar.Maximum = 100;
				popupWindow.DescriptionLabel.Content = "Дождитесь завершения операции";
				popupWindow.Closed += HandlePopupClosed;
				popupWindow.ShowDialog();
			}
		}

		public void HandlePopupClosed(object sender, EventArgs e)
		{
			if (workerFileOp != null)
				workerFileOp.CancelAsync();


		}

		/// <summary>
		/// Запись файла в память устройства
		/// </summary>
		private bool func65WriteFile(string fileName, byte[] fileData, BackgroundWorker w = null)
		{
			// Opens the device file for writing, passing 10000 as the last argument, and uses f[0]
			// as the handle. Data go in blocks of 235 bytes, so 500 bytes are sent as 235, 235 and
			// 30. Progress rises toward 90 percent. Each block is tried up to ten times, and the
			// tenth failure returns false; cancellation closes the file and returns false.
			bool res = true;
			byte[] f = Global.modbusClient.GetMemMap().OpenFile(0, fileName, false, 10000);
			if (f == null || f.Length == 0)
			{
				res = false;
			}
			else
			{
				byte[] tmp = new byte[235];
				int nIrowFile = 0;
				UInt32 sizefile = (UInt32)fileData.Length;

				while (nIrowFile < fileData.Length)
				{
					if (w?.CancellationPending == true)
					{
						Global.modbusClient.GetMemMap().CloseFile(f[0], false);
						return false;
					}
					w?.ReportProgress((int)((nIrowFile * 90) / fileData.Length));
					int sizeBlock = Math.Min(235, fileData.Length - nIrowFile); 
					Array.Copy(fileData, nIrowFile, tmp, 0, sizeBlock);
					for (int attempt = 10, i = 1; i <= attempt; i++)
					{
						if (Global.modbusClient.GetMemMap().SetBlockFile(f[0], nIrowFile, tmp, sizeBlock, false) != null)
							break;
						if (i == attempt)
						{
							return false;
						}
					}
					nIrowFile += sizeBlock;
				}
				if (f != null)
				{
					Global.modbusClient.GetMemMap().CloseFile(f[0], false);
				}
			}
			return res;
		}
		/// <summary>
		/// Чтение файла из памяти устройства
		/// </summary>
		private bool func65ReadFile(string fileName, out byte[] fileData, BackgroundWorker w = null) {
			// Reads in blocks of at most 241 bytes, skipping the 5-byte header of each reply. A
			// file that cannot be opened or is empty gives false and null data. A short reply ends
			// the loop with false, but the partly filled buffer is still returned and the file
			// closed. Cancellation closes the file and leaves fileData null.
			bool res = true;
			fileData = null;

			FileInfomations f = Global.modbusClient.GetMemMap().OpenFileInf(2, fileName);
			if (f == null || f.sizeFile == 0)
			{
				res = false;
			}
			else
			{
				int sizeFile = (int)f.sizeFile;
				byte[] dataFile = new byte[sizeFile];
				int nIndexfile = 0;

				while (nIndexfile < sizeFile)
				{
					if (w?.CancellationPending == true)
					{
						Global.modbusClient.GetMemMap().CloseFile(f.id, false);
						return false;
					}
					w?.ReportProgress((int)((nIndexfile * 100.0) / sizeFile));
					byte sizeBlock = (byte)Math.Min(sizeFile - nIndexfile, 241);
					byte[] r = Global.modbusClient.GetMemMap().GetBlockFile(f.id, nIndexfile, sizeBlock);
					if (r == null || r.Length <= 5)
					{
						res = false;
						break;
					}
					Array.Copy(r, 5, dataFile, nIndexfile, r.Length - 5);
					nIndexfile += (r.Length - 5);
				}
				fileData = dataFile; // do not copy data
				Global.modbusClient.GetMemMap().CloseFile(f.id, false);
			}
			return res;
		}

        /// <summary>
        /// Sets the lock and both pause flags, which completeWork_fileOp clears. The argument is
        /// stored as the result before any work, so offline the operation ends at once without an
        /// error; for READ_CONFIG the completion then refreshes the UI from the model's existing
        /// configuration.
        /// </summary>
        private void DoWork_fileOp(object sender, DoWorkEventArgs arg)
        {
            isLockmutexOscil = true;
            irisModelView.IsPause = true;
            irisModelView.IsPauseThreadUpdate = true;
            FileOpParams fileOpParams = arg.Argument as FileOpParams;
            if (fileOpParams != null)
            {
				arg.Result = arg.Argument;
				if (IRIS.ModelView.BaseModelView.IsOffline)
				{
					return;
				}
                

                if (fileOpParams.cmd == FileOpCmd.WRITE_CONFIG)
                {
					// After a successful write, the Ethernet settings are applied and the device
					// is asked to reload. Progress then steps through 95, 96, 97, 98 and 99 with
					// one-second pauses (100 - 5 + i for i = 0..4). The serial transport is reset,
					// and if the reconnection succeeds and a password is cached, that password is
					// sent again.
					bool b = func65WriteFile(IrisConfigFilePath, irisModelView.Configuration.ToByteArray(), workerFileOp);
					if (b)
					{
                        applyConnectionSettings(2);
                        Global.modbusClient.GetMemMap().ReloadRequest();

                        for (int countDelay = 5, i = 0; i < countDelay; ++i) {
							workerFileOp.ReportProgress(100 - countDelay + i);
							Thread.Sleep(1000);
						}
                        Global.modbusClient.GetMemMap().modbusTransport.ResetSerial();
                        if (irisModelView.ReconectDevice())
                        {
							if(AuthorizationWindow.CachedPassword != 0)
							{
								Global.modbusClient.GetMemMap().SetAccess(AuthorizationWindow.CachedPassword);
							}
						}
					}
					else
					{
						fileOpParams.ErrMessage = "Не удалось записать файл конфигурации!";
						return;
    				}
				}
                else
                if (fileOpParams.cmd == FileOpCmd.READ_CONFIG)
                {
					byte[] configData;
					bool b = func65ReadFile(IrisConfigFilePath, out configData, workerFileOp);
					if (b)
					{
						// A new Config is parsed, with 29 passed to its constructor as in
						// FmmLoadFromConfig. The model's configuration is replaced only when
						// parsing returns OK, so a bad file leaves the previous configuration in
						// place.
						DeviceConfiguration.Config cfg = new DeviceConfiguration.Config(29);
						var res = cfg.ParseConfig(configData);
						if (res == DeviceConfiguration.CfgResultCode.OK)
							irisModelView.Configuration = cfg;
						else
							fileOpParams.ErrMessage = "Ошибка разбора файла";
                        return;
					}
					fileOpParams.ErrMessage = "Не удалось прочитать файл конфигурации!";
				}
                else
				{
					fileOpParams.ErrMessage = "Неизвестная команда!";
				}
            }
        }

        private void worker_ProgressChanged_fileOp(object sender, ProgressChangedEventArgs e)
        {
            // Both log views share the percentage with the popup; a string in UserState replaces
            // the popup's description text.
            irisModelView.PcLogModelView.PercentDownload = e.ProgressPercentage;
            irisModelView.PqModelView.PercentDownload = e.ProgressPercentage;
            popupWindow.ProgressBar.Value = e.ProgressPercentage;
			if (e.UserState is string)
	            popupWindow.DescriptionLabel.Content = (e.UserState as string);
        }
		/// <summary>
		/// Калбэк по завершению потока записи/чтения
		/// </summary>
		private void completeWork_fileOp(object sender, RunWorkerCompletedEventArgs e)
		{
			// Closes the popup if it is still enabled, clears the lock and pause flags, and shows
			// the error text if there is one. A successful read pushes the configuration into the
			// UI; a write clears the RS-485 change flag. Firmware revision 605 gets an update
			// prompt and tab index 8 is selected.
			try
			{
                if (popupWindow.IsEnabled) popupWindow.Close();
                isLockmutexOscil = false;
				irisModelView.IsPause = false;
                irisModelView.IsPauseThreadUpdate = false;
				if (e.Result is FileOpParams) {
					if (((FileOpParams)e.Result).ErrMessage != null) {
						MessageBox.Show(((FileOpParams)e.Result).ErrMessage, "Ошибка");
					} else if (((FileOpParams)e.Result).cmd == FileOpCmd.READ_CONFIG) {
                        irisModelView.UpdateUiFromConfig();
                    }
					if (((FileOpParams)e.Result).cmd == FileOpCmd.WRITE_CONFIG) {
						irisModelView.M6.IsRs485_1_SettingsChanged = false;
                    }
				}
				if (Global.GetRevision(Global.FwVersion) == 605)
				{
                    IRIS.Controls.MessageWindow.ShowDialogMessage("Необходимо обновить ПО", "Предупреждение");
                    TC_main.SelectedIndex = 8;
				}


			}
			catch(Exception ex)
			{
				MessageWindow.ShowDialogMessage(ex.Message, "Ошибка!");
			}
			// These lines sit outside the try, so they run even when it throws. IsConfigChanged is
			// cleared and the update thread restarted, which also resumes polling stopped by
			// LoadSettingsFromFile_Click.
			irisModelView.IsConfigChanged = false;
			irisModelView.IsPauseThreadUpdate = false;
			StartUpdateThread();
		}

		private void ComboBox_PreviewMouseWheel_Dummy(object sender, MouseWheelEventArgs e)
		{
			// With the drop-down closed, the wheel event is taken from the ComboBox and a fresh
			// copy is raised on its parent Panel; a parent that is not a Panel gets nothing. An
			// open drop-down keeps normal wheel handling.
			if (sender is ComboBox && !(sender as ComboBox).IsDropDownOpen)
			{
				e.Handled = true;
				if (((ComboBox)sender).Parent!=null && ((ComboBox)sender).Parent is Panel parentPanel)
				{
					var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
					e2.RoutedEvent = MouseWheelEvent;
					parentPanel.RaiseEvent(e2);
				}
			}
		}

		private void ApplyConfigButton_Click(object sender, RoutedEventArgs e)
		{
			// With write rights, the configuration is rebuilt from the UI and written through
			// StartFileOp, whose worker reloads the device and reconnects.
			if(checkedPass())
			{
				irisModelView.UpdateConfigFromUi();
				StartFileOp(FileOpCmd.WRITE_CONFIG);
			}
		}

        private void Button_Click_LoadPcLog(object sender, RoutedEventArgs e)
        {
            if (CountersTab.SelectedIndex == 0)
                irisModelView.PcLogModelView.Load();
            if (CountersTab.SelectedIndex == 1)
                irisModelView.PqModelView.Load();
            if (CountersTab.SelectedIndex == 2)
                irisModelView.ElModelView.Load();
        }

        private void TabUpd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Counts clicks within two seconds of the first click in a window. Clicks at 0, 0.5, 1
            // and 1.5 s reach 4 and, when online, reveal the format button. A click more than 2 s
            // after the window start begins a new count at 1.
            if ((DateTime.Now - mouseLDownTime).TotalSeconds <= 2)
                mouseLDownCounter++;
            else
            {
                mouseLDownCounter = 1;
                mouseLDownTime = DateTime.Now;
            }
            if((mouseLDownCounter >= 4) && (!IRIS.ModelView.BaseModelView.IsOffline))
                irisModelView.ShowFormattingButton = true;
        }

        private void ButtonFormatClick(object sender, RoutedEventArgs e)
        {
            // Online only, with write rights and confirmation. The current settings are first
            // saved to a file named Iris-120_<serial>_yyyyMMdd_HHmmss.iris120 in a fixed folder
            // under the user's Documents. A failed save stops before anything on the device
            // changes; polling, once stopped here, is not restarted by this handler.
            if (IRIS.ModelView.BaseModelView.IsOffline)
                return;
            if (!checkedPass())
            {
                IRIS.Controls.MessageWindow.ShowDialogMessage("Недостаточно прав доступа", "Предупреждение");
                return;
            }
            if (IRIS.Controls.MessageWindow.ShowDialogMessage("Все журналы будут удалены, уставки сброшены. Продолжить?", "Предупреждение") == "Cancel")
                return;
            string fileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "MT" + Path.DirectorySeparatorChar + "IRIS" + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(fileName);
            fileName +=   "Iris-120_" 
						+ irisModelView.DeviceData.SerialNum.ToString()
						+ "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss")
						+ ".iris120";
            irisModelView.CloseThreadUpdate();
            if (irisModelView.SaveSettingsToPK_File(fileName))
                IRIS.Controls.MessageWindow.ShowDialogMessage(fileName, "ФК сохранен");
            else
            {
                IRIS.Controls.MessageWindow.ShowDialogMessage("Не удалось сохранить файл " + fileName, "Ошибка!");
                return;
            }
            // Only if SetAccessAll(false) succeeds is register 1 written with the value 10. The
            // user is then told to reconnect and load the saved file, the page returns to the main
            // page, and the format button is hidden.
            if (!Global.modbusClient.GetMemMap().SetAccessAll(false)) 
                IRIS.Controls.MessageWindow.ShowDialogMessage("Не удалось выполнить форматирование", "Предупреждение");
            else
			{
				Global.modbusClient.GetMemMap().WriteRegisters(1, new ushort[] { 10 });
				IRIS.Controls.MessageWindow.ShowDialogMessage("Необходимо повторно подключиться и записать уставки из файла " + fileName, "Перезагрузка");
                Dispatcher.Invoke((ThreadStart)delegate
                {
                    ((MainWindow)Application.Current.MainWindow).GoToMainPage(true);
                });
                irisModelView.ShowFormattingButton = false;
            }
            
        }

		//Fmm
		private void FmmAddClick(object sender, RoutedEventArgs e) 
		{
			// New rows get data type id 7. When the last row's DataIdx is below the last index of
			// its DataIdList, the new row takes the next data index and the same type index: last
			// at 3 of 10 gives 4. At most 255 rows are allowed; adding one scrolls to the bottom,
			// and Fmm_CollectionChanged recomputes the offsets.
			FmmAddrViewModel fmmAddrModel = new FmmAddrViewModel() { DataTypeId = 7 };

			if (irisModelView.Fmm.AddrList.Count > 0)
            {
				if (irisModelView.Fmm.AddrList.Last().DataIdx < irisModelView.Fmm.AddrList.Last().DataIdList.Count - 1)
				{
				    fmmAddrModel.DataIdx = irisModelView.Fmm.AddrList.Last().DataIdx + 1;
				    fmmAddrModel.DataTypeIdx = irisModelView.Fmm.AddrList.Last().DataTypeIdx;
				}
            }

			if (irisModelView.Fmm.AddrList.Count < 255)
			{
				irisModelView.Fmm.AddrList.Add(fmmAddrModel);	
				FmmAddrListScroll.ScrollToBottom();
			}
				
		}

		private void FmmDelClick(object sender, RoutedEventArgs e) 
		{
			if (sender is Button && (sender as Button).DataContext is FmmAddrViewModel ) 
			{
				FmmAddrViewModel fmmAddrModel = (sender as Button).DataContext as FmmAddrViewModel;
				irisModelView.Fmm.AddrList.Remove(fmmAddrModel);
			}
		}

		/// <summary>
		/// Lays the rows out back to back from the base address: each row's offset is the sum of
		/// the register counts before it, so counts 2, 1 and 4 give offsets 0, 2 and 3. The ushort
		/// sum wraps past 65535.
		/// </summary>
		private void FmmUpdateAddrs() {
			ushort addrOffset = 0;
			foreach(var addr in irisModelView.Fmm.AddrList) {
				addr.BaseAddr = irisModelView.Fmm.BaseAddr;
				addr.AddrOffset = addrOffset;
				addrOffset += addr.RegisterCount;
			}
		}

		/// <summary>
		/// Swaps rows idx and idx + 1 by removing both and reinserting them. For [A, B, C] and idx
		/// 0: two removals give [C], inserting A at 0 gives [A, C], inserting B at 0 gives [B, A,
		/// C]. Indices outside 0..Count-2 are ignored, so moving the first row up or the last row
		/// down does nothing.
		/// </summary>
		private void FmmSwapWithNext(int idx) {
			if(idx < 0 || idx > irisModelView.Fmm.AddrList.Count - 2)
				return;
			var currIsBefore = irisModelView.Fmm.AddrList[idx];
			var currIsAfter  = irisModelView.Fmm.AddrList[idx + 1];
			irisModelView.Fmm.AddrList.RemoveAt(idx);
			irisModelView.Fmm.AddrList.RemoveAt(idx);
			irisModelView.Fmm.AddrList.Insert(idx, currIsBefore);
			irisModelView.Fmm.AddrList.Insert(idx, currIsAfter);
		}

		private void FmmDownClick(object sender, RoutedEventArgs e) {
			if (sender is Button && (sender as Button).DataContext is FmmAddrViewModel) {
				FmmAddrViewModel fmmAddrModel = (sender as Button).DataContext as FmmAddrViewModel;
				int idx = irisModelView.Fmm.AddrList.IndexOf(fmmAddrModel);
				FmmSwapWithNext(idx);
			}
		}

		private void FmmUpClick(object sender, RoutedEventArgs e) {
			if (sender is Button && (sender as Button).DataContext is FmmAddrViewModel) {
				FmmAddrViewModel fmmAddrModel = (sender as Button).DataContext as FmmAddrViewModel;
				int idx = irisModelView.Fmm.AddrList.IndexOf(fmmAddrModel);
				FmmSwapWithNext(idx - 1);
			}
		}

		/// <summary>
		/// Keeps per-row PropertyChanged subscriptions in step with the list: removed rows are
		/// unsubscribed and added rows subscribed. Every change then recomputes the offsets and
		/// marks the configuration changed.
		/// </summary>
		private void Fmm_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			if(e.OldItems != null) {
				foreach(INotifyPropertyChanged oi in e.OldItems) {
					oi.PropertyChanged -= Fmm_PropertyChanged;
				}
			}
			if(e.NewItems != null) {
				foreach (INotifyPropertyChanged oi in e.NewItems) {
					oi.PropertyChanged += Fmm_PropertyChanged;
				}
			}
			FmmUpdateAddrs();
			irisModelView.IsConfigChanged = true;
		}

		/// <summary>
		/// Selection toggles are ignored, so selecting rows neither recomputes offsets nor marks
		/// the configuration changed. The same handler is attached to the Fmm model itself, so a
		/// base-address change also lays out the rows again.
		/// </summary>
		private void Fmm_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if(e.PropertyName != "IsSelected") {
				FmmUpdateAddrs();
				irisModelView.IsConfigChanged = true;
			}
		}

		private void FmmSelectAll(object sender, RoutedEventArgs e) 
		{ 
			foreach(var addr in irisModelView.Fmm.AddrList) {
				addr.IsSelected = true;
			}
		}

		private void FmmDeselectAll(object sender, RoutedEventArgs e)
		{
			foreach (var addr in irisModelView.Fmm.AddrList)
			{
				addr.IsSelected = false;
			}
		}

		private void FmmSetBaseAddr(object sender, RoutedEventArgs e)
		{
			// Accepts only text that parses as UInt16; on failure, such as 70000, the base address
			// keeps its value. The box is always rewritten from the model, so it shows the value
			// in use.
			UInt16 valBA = irisModelView.Fmm.BaseAddr;
			if(UInt16.TryParse(FmmBaseAddrTB.Text, out valBA))
			{
				irisModelView.Fmm.BaseAddr = valBA;
			}
			FmmBaseAddrTB.Text = irisModelView.Fmm.BaseAddr.ToString();
		}

		private void FmmLoadFromConfig(object sender, RoutedEventArgs e)
		{
			// Loads only the FMM table from a saved .iris120 settings file. The XML is expected to
			// hold one Binary element with Base64 content, which is parsed as a Config and handed
			// to ConfigHelper.GetFmm to fill the model. A parse error shows a message and stops;
			// XML and Base64 errors are reported through the catch.
			System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(UInt32[]));
			Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
			openFileDialog.Filter = "All files (*.*)|*.*|Iris Settings (*.iris120)|*.iris120";
			openFileDialog.FilterIndex = 2;
			openFileDialog.RestoreDirectory = true;
			if (openFileDialog.ShowDialog() == true)
			{
				string fnm = openFileDialog.FileName;
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				if (File.Exists(fnm))
				{
					try
					{
						doc.Load(fnm);
						System.Xml.XmlNodeList nl = doc.GetElementsByTagName("Binary");
						DeviceConfiguration.Config configFile = new DeviceConfiguration.Config(29);
						if (nl != null && nl.Count == 1)
						{
							System.Xml.XmlNode n0 = nl.Item(0);
							if (n0.Name == "Binary")
							{
								string contentString = n0.InnerText;
								byte[] content = System.Convert.FromBase64String(contentString);
								if (configFile.ParseConfig(content) != DeviceConfiguration.CfgResultCode.OK)
								{
									MessageBox.Show("Ошибка разбора файла", "Ошибка");
									return;
								}
							}
						}
						global::Configuration.ConfigHelper.GetFmm(configFile, irisModelView.Fmm);
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, "Ошибка");
					}
				}
			}
		}

		private void FmmDelSelected(object sender, RoutedEventArgs e)
		{
			// The index advances only when the row stays, because RemoveAt shifts the next row
			// into the same position. With rows 1 and 2 selected in [0, 1, 2, 3], idx 1 removes
			// row 1, then row 2 (now at idx 1), then moves on past row 3.
			int idx = 0;
			while (idx < irisModelView.Fmm.AddrList.Count)
			{
				if (irisModelView.Fmm.AddrList[idx].IsSelected)
					irisModelView.Fmm.AddrList.RemoveAt(idx);
				else
					idx++;
			}
		}

	}
}
