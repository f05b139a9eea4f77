/*
 * Drives firmware updates for two chips on a device reached over Modbus. It keeps two fixed slots,
 * index 0 STM32 and index 1 ESP32, fills their current versions from the device memory map, and
 * takes candidate files from a Software folder next to the executable or from a file dialog.
 * UpdateFiles asks about the BLE timeout and then starts a BackgroundWorker whose DoWork uploads
 * the needed files in 235-byte blocks, ESP32 before STM32; both uploads share one offsetPercent so
 * the progress bar keeps moving from one to the next. SetParent must be called before any update
 * method, because they all read parent.
 */
using IRIS.Controls;
using IRIS.Helpers;
using IRIS.Model;
using IRIS.Utilites;
using Microsoft.Win32;
using Modbus.ModbusClientNS;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace IRIS.ModelView
{
	public class M_UpdateModelView : IRIS.Model.Notifier
	{
		/// <summary>
		/// When true, the next UpdateData rereads the settings through UpdateSettings, which clears
		/// it again.
		/// </summary>
		public bool IsReconnectDevice;
		/// <summary>
		/// Set in DoWork and cleared in completeWork. While it is true, UpdateFiles returns early
		/// and UpdateData leaves ButtonUpdateEnabled as it is.
		/// </summary>
		private bool isStartUpdate = false;
		/// <summary>
		/// UpdateFiles creates a new worker each time. UpdateStm32 and UpdateEsp32 report progress
		/// through it, so they can only run inside DoWork.
		/// </summary>
		private BackgroundWorker TaskSaveJournal;

		private IrisModelView parent;		

		public delegate bool dEvent(int percent);
        
		public event dEvent EventUpdateProgressBar;

		/// <summary>
		/// Every use casts this to IrisView, so the page must be an IrisView.
		/// </summary>
		public Page userControl { get; set; }

		public bool ButtonUpdateEnabled {
			get {
				return ButtonUpdateEnabled_;
			}

			set {
				ButtonUpdateEnabled_ = value;
				NotifyPropertyChangedNew("ButtonUpdateEnabled");
			}
		}

		private bool ButtonUpdateEnabled_ = true;

		public ObservableCollection<FirmwareInfo_Model> Files_ { get; set; } = new ObservableCollection<FirmwareInfo_Model>();

		public ObservableCollection<FirmwareInfo_Model> Files {
			get {
				return Files_;
			}

			set {
				Files_ = value;
				NotifyPropertyChangedNew("Files");
			}
		}

		public M_UpdateModelView()
		{

			// The slot order is fixed because the code uses Files[0] and Files[1] directly.
			// StrIdenteficationFirmware is the file-name prefix that UpdateSettingsNewFiles
			// matches against.
			Files.Add(new FirmwareInfo_Model { FileFormat = "*.bin", Name = "STM32", StrIdenteficationFirmware = "iva_v" });
			Files.Add(new FirmwareInfo_Model { FileFormat = "*.bin", Name = "ESP32", StrIdenteficationFirmware = "iris_esp32_v" });
		}

		public bool UpdateSettings()
		{
			int verFw = IRIS.Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionPORev();
			Files[0].CurrentVershion = verFw;
			Files[1].CurrentVershion = IRIS.Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionBLERev();
			UpdateSettingsNewFiles();
			IsReconnectDevice = false;
			return true;
		}
		public void UpdateSettingsNewFiles()
		{
			// The path is the executable's folder plus "\Software". If GetParent returns null, the
			// path is just "\Software".
			string? rezultPath = System.IO.Directory.GetParent(Assembly.GetExecutingAssembly().Location)?.ToString() + @"\Software";
			if (System.IO.Directory.Exists(rezultPath))
			{
				foreach (var item in System.IO.Directory.GetFiles(rezultPath))
				{
					var fileName = System.IO.Path.GetFileNameWithoutExtension(item);
					for (int i = 0; i < Files.Count; i++)
					{
						// A file belongs to a slot when its name without extension starts with
						// that slot's prefix. For example, "iris_esp32_v…" matches only ESP32,
						// because it does not start with "iva_v".
						if (fileName.StartsWith(Files[i].StrIdenteficationFirmware))
						{
							// The current choice is replaced only when CompareFwVersion(candidate,
							// current) is non-negative. A matching file that compares lower leaves
							// the earlier choice in place.
							if(VersionHelper.CompareFwVersion(item, Files[i].PathToNewFIle)>=0)
							Files[i].PathToNewFIle = item;
						}
					}
				}
				NotifyPropertyChanged("Files");
			}
		}
		public bool UpdateData()
		{
			int verFw = IRIS.Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionPORev();
			// A version of 0 means no usable data has been read, so Files is left untouched and
			// false is returned.
			if (verFw == 0)
			{
				return false;
			}
			Files[0].CurrentVershion = verFw;
			Files[1].CurrentVershion = IRIS.Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionBLERev();
			if (IsReconnectDevice)
				if (!UpdateSettings())
					return false;
			// While an upload runs, the button state is not changed. Otherwise the button is
			// enabled when either slot needs an update.
			if (!isStartUpdate)
			{
				if (!Files[0].IsNeedUpdate && !Files[1].IsNeedUpdate)
				{
					ButtonUpdateEnabled = false;
				}
				else
					ButtonUpdateEnabled = true;
			}
			return true;
		}
		public void SelectFileForUpdate(int v)
		{
			System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog();
			openDialog.Filter = "All files (*.*)|*.*|Software (" + Files[v].FileFormat + ")|" + Files[v].FileFormat;
			// FilterIndex is 1-based, so 2 preselects the slot's own format filter. If the dialog
			// is cancelled, the path stays as it was.
			openDialog.FilterIndex = 2;
			openDialog.RestoreDirectory = true;

			if (openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				Files[v].PathToNewFIle = openDialog.FileName;
			}
		}

		public bool LoadFilesToRepeyBasa()
		{

			foreach (var item in Files)
			{
			}

			return true;
		}

		/// <summary>
		/// Update stm32
		/// </summary>
		/// <param name="offsetPercent">out progress bar offset</param>
		private int UpdateStm32(ulong commonLenFiles, ref int offsetPercent)
		{
			Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetAccessAll(true);
			Stream streamFileStm32 = EncryptDecrypt.DecryptFile(Files[0].PathToNewFIle, EncryptDecrypt.GenerateKey());
			int res = 0;
			// Byte 0 of the returned array is the device file handle used for every block write
			// and for the close.
			byte[] arrHandlSTM = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile((byte)0, "/r/stm32.bin", true, 5000);
			byte[] arrByte = new byte[235];
			int offsetFile = 0;
			ulong offsetByte = 0;
			ulong commonLen = commonLenFiles;
			// This file's share of the total, in percent. For example, 300000 of 400000 bytes
			// gives 75.
			var partInMb = (int)(((ulong)(streamFileStm32.Length * 100)) / commonLen);
			int progress = 0;
			while (offsetFile < streamFileStm32.Length)
			{
				// The upload is shown as half of the file's share; the wait loop below fills in
				// the rest. For example, with 150000 of 400000 bytes sent, progress is 37 and the
				// report is offsetPercent + 18.
				progress = (int)(100 * offsetByte / (commonLen));
				TaskSaveJournal.ReportProgress((offsetPercent) + (progress) / 2);
				int lenSend = streamFileStm32.Read(arrByte, 0, 235);
				int tryWriteSend = 3;
				// Each block is tried up to three times, and a null reply counts as a failed try.
				// After the third failure the stream is closed and -1 is returned.
				for (int i = 1; i <= tryWriteSend; i++)
				{
					var arrTempStm = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetBlockFile(arrHandlSTM[0], offsetFile, arrByte, lenSend);
					if (arrTempStm != null)
					{
						break;
					}
					else
					{
						if (i == tryWriteSend)
						{
							streamFileStm32.Close();
							return -1;
						}
					}
				}
				offsetFile += lenSend;
				offsetByte += (ulong)lenSend;
			}
			Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile((byte)arrHandlSTM[0], true);
			streamFileStm32.Close();
			// After the device is told to apply the update, the loop waits 600 × 100 ms (60 s)
			// while progress climbs. With uploadProgress 74 and partInMb 75, the last step gives
			// (74 + 599·75/600) / 2 = 74.
			Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).UpdatePOStm();
			var uploadProgress = progress;
			for (int i = 0; i < 600; i++)
			{
				progress = (uploadProgress + (i * (partInMb)) / 600) / 2;
				TaskSaveJournal.ReportProgress((offsetPercent) + (progress));

				Thread.Sleep(100);
			}
			// This assigns offsetPercent rather than adding to it.
			offsetPercent = progress;
			// At address 249 the device is reconnected and success (1) is assumed. At any other
			// address the result is read from the device after 5 s, with a reconnect first only at
			// 248. DoWork accepts 0 or 1 as success.
			if (parent.DeviceData.AddrMb != 249)
			{
				Thread.Sleep(5000);
				if (parent.DeviceData.AddrMb == 248)
				{
					parent.ReconectDevice();
				}
				res = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetResUpdateGD();
			}
			else
			{
				Thread.Sleep(5000);
				parent.ReconectDevice();
				res = 1;
			}

			return res;
		}
		/// <summary>
		/// Update esp32
		/// </summary>
		/// <param name="offsetPercent">out progress bar offset</param>
		private int UpdateEsp32(ulong commonLenFiles, ref int offsetPercent)
		{
			int res = 0;
			Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetAccessAll(true);
			// The stream is opened outside the try, so a DecryptFile failure reaches DoWork
			// instead of returning -2.
			Stream streamFileEsp32 = EncryptDecrypt.DecryptFile(Files[1].PathToNewFIle, EncryptDecrypt.GenerateKey());

			try
			{
				byte[] arrHandlESP = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile((byte)0, "/u/iris_esp32.bin", true, 5000);
				byte[] arrByte = new byte[235];
				int offsetFile = 0;
				ulong offsetByte = 0;
				while (offsetFile < streamFileEsp32.Length)
				{
					// ESP32 progress is not halved. It runs first, so it starts from offsetPercent
					// 0.
					var perc = (int)(((ulong)100 * offsetByte / (commonLenFiles)));
					TaskSaveJournal.ReportProgress((offsetPercent) + (perc));
					int lenSend = streamFileEsp32.Read(arrByte, 0, 235);
					int tryWriteSend = 3;
					for (int i = 1; i <= tryWriteSend; i++)
					{
						var arrTempStm = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetBlockFile(arrHandlESP[0], offsetFile, arrByte, lenSend);
						if (arrTempStm != null)
						{
							break;
						}
						else
						{
							if (i == tryWriteSend)
							{
								streamFileEsp32.Close();
								return -1;
							}
						}
					}
					offsetFile += lenSend;
					offsetByte += (ulong)lenSend;
				}
				// offsetPercent is advanced by the ESP32 share, so the STM32 progress continues
				// from there.
				offsetPercent = (offsetPercent) + (int)(((ulong)100 * offsetByte / (commonLenFiles)));
				Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile((byte)arrHandlESP[0], true);
				streamFileEsp32.Close();
				// The result is read a second time when the first read is not 2. DoWork treats
				// only 2 as success.
				res = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetResUpdateEsp32();
				if (res != 2)
				{
					res = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetResUpdateEsp32();

				}

				if (parent.DeviceData.AddrMb != 249)
				{
					Thread.Sleep(7000);
				}
				else
				{
					Thread.Sleep(7000);
				}
				// Both address branches wait 7 s and then reconnect.
				parent.ReconectDevice();
			}
			catch (Exception)
			{
				streamFileEsp32.Close();
				return -2;
			}
			return res;
		}

		/// <summary>
		/// Nothing is sent to the device here. After the BLE-timeout prompt it shows the success
		/// message and copies each slot's new version into the current version, clearing its update
		/// flag.
		/// </summary>
		public void UpdateFilesOffline()
		{
			if (parent.M6.TimeBtMin.Value > 0 && parent.M6.TimeBtMin.Value < 5 && parent.DeviceData.AddrMb != 249)
				if (!MessageWindow.ShowDialogMessageYesNo("Для коректного обновления убедитесь что уставка \"Вермя отлючения BLE\" больше 5 или равна 0. \nПродолжить обновление?", "Предупреждение"))
					return;
			string? message = "Обновление успешно завершено";
			if (Files[1].IsNeedUpdate)
			{
				message += "\nДля завершения обновления, перезаупустите устройство!";
			}
			MessageWindow.ShowDialogMessage(message, "Предупреждение");
			for (int i = 0; i < Files.Count; i++)
			{
				Files[i].CurrentVershion = Files[i].NewVershion;
				Files[i].IsNeedUpdate = false;
			}
		}
		public void UpdateFiles()
		{
			// OnBle runs, and the 2 s UI-thread sleep happens, before the re-entry and dialog
			// checks.
			if (parent.DeviceData.AddrMb != 248 && parent.DeviceData.AddrMb != 249)
				Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OnBle();
			bool dlgRes = true;
			if (parent.M6.TimeBtMin.Value > 0 && parent.M6.TimeBtMin.Value < 5 && parent.DeviceData.AddrMb != 249)
				dlgRes = MessageWindow.ShowDialogMessageYesNo("Для коректного обновления убедитесь что уставка \"Вермя отлючения BLE\" больше 5 или равна 0. \nПродолжить обновление?", "Предупреждение");

			Thread.Sleep(2000);
			if (isStartUpdate || !dlgRes)
			{
				return;
			}
			((IrisView)(object)userControl).PbVisible();
			{
				TaskSaveJournal = new BackgroundWorker();
				TaskSaveJournal.WorkerReportsProgress = true;
				TaskSaveJournal.WorkerSupportsCancellation = true;
				TaskSaveJournal.DoWork += DoWork;
				TaskSaveJournal.ProgressChanged += worker_ProgressChanged;
				TaskSaveJournal.RunWorkerCompleted += completeWork;
				// This pauses the parent's polling during the upload. completeWork resumes it
				// except at address 249.
				parent.IsPauseThreadUpdate = true;
				TaskSaveJournal.RunWorkerAsync();
			}
		}
		private void DoWork(object sender, DoWorkEventArgs arg)
		{
			this.isStartUpdate = true;
			// If an exception escapes, reading e.Result in completeWork throws, and its catch
			// shows the exception message.
			arg.Result = new ResUpdateSoftware();
			ResUpdateSoftware result = new ResUpdateSoftware();

			int offsetPercent = 0;
			ulong commonLenFiles = 0;
			foreach (var item in Files)
			{
				// Only files that need an update and exist count toward the total that all
				// progress percentages divide by.
				if (item.IsNeedUpdate && File.Exists(item.PathToNewFIle))
				{
					commonLenFiles += (ulong)new FileInfo(item.PathToNewFIle).Length;
				}
			}
			if (Files.Count() - 1 >= 0)
			{
				// Counting down makes the ESP32 slot (1) upload before the STM32 slot (0).
				for (int i = Files.Count() - 1; i >= 0; i--)
				{
					if (Files[i].IsNeedUpdate)
					{
						if (i == 0)
						{
							var res = UpdateStm32(commonLenFiles, ref offsetPercent);
							// STM32 accepts 0 and 1 as success; every other code sets the error
							// flags.
							if (res != 1 && res != 0)
							{
								result.IsErr = true;
								result.IsErrStm = true;
							}
							result.CodeErrStm = res;
						}
						if (i == 1)
						{
							var res = UpdateEsp32(commonLenFiles, ref offsetPercent);
							// ESP32 accepts only code 2 as success.
							if (res != 2)
							{
								result.IsErr = true;
								result.IsErrEsp = true;
							}
							result.CodeErrEsp = res;
						}
					}
				}
			}
			arg.Result = result;
		}

		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			((IrisView)(object)userControl).UpdatePercent((int)(e.ProgressPercentage));
		}
		/// <summary>
		/// Runs on the UI thread. It resets the progress bar before showing the result.
		/// </summary>
		private void completeWork(object sender, RunWorkerCompletedEventArgs e)
		{
			this.isStartUpdate = false;
			if (parent.DeviceData.AddrMb != 249)
				parent.IsPauseThreadUpdate = false;
			((IrisView)(object)userControl).PbCollapsed();

			((IrisView)(object)userControl).UpdatePercent(0);
			try
			{
				ResUpdateSoftware result = (ResUpdateSoftware)e.Result;
				if (result.IsErr)
				{
					MessageWindow.ShowDialogMessage("Не удалось выполнить обновление " + ((result.IsErrStm) ? "\nКод ошибки STM = " + result.CodeErrStm : "") + ((result.IsErrEsp) ? "\nКод ошибки ESP = " + result.CodeErrEsp : ""), "Предупреждение");
				}
				else
				{
					string? message = "Обновление успешно завершено";
					// The restart hint depends on the ESP32 slot's update flag, which this handler
					// does not clear.
					if (Files[1].IsNeedUpdate)
					{
						message += "\nДля завершения обновления, перезаупустите устройство!";
					}
					MessageWindow.ShowDialogMessage(message, "Предупреждение");
				}
			}
			catch
			{
				MessageWindow.ShowDialogMessage("Не удалось выполнить обновление, произошло исключение", "Предупреждение");
			}
		}
		/// <summary>
		/// Must be called before UpdateSettings, UpdateFiles or UpdateFilesOffline, because they
		/// read parent.
		/// </summary>
		public void SetParent(IrisModelView irisModel)
		{
			parent = irisModel;
		}
	}
}
