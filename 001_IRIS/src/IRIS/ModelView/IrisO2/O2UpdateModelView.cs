/*
 * Updates the firmware of one device from a local file. The constructor registers a single
 * firmware entry. UpdateSettings reads the installed version and slot, then picks the newest
 * matching file from the Software folder next to the executable. UpdateData keeps the version
 * current and enables the update button when any entry needs an update. UpdateFiles starts a
 * BackgroundWorker that streams each chosen file to the device in 235-byte blocks through open,
 * block-write and close calls, reads the update result, restarts the device and reports the
 * outcome in a message dialog. IsStartUpdate is true from the start of the upload until completion
 * and keeps the button disabled.
 */
using IRIS.Controls;
using IRIS.Helpers;
using IRIS.Model;
using Modbus.ModbusClientNS;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;

namespace IRIS.ModelView.IrisO2
{
    class O2UpdateModelView : BaseModelView
    {
        public bool isStartUpdate_ = false;
        /// <summary>
        /// Raises ButtonUpdateEnabled as well, because that getter depends on this flag.
        /// </summary>
        public bool IsStartUpdate
        {
            get { return isStartUpdate_; }
            set
            {
                isStartUpdate_ = value;
                NotifyPropertyChangedNew("IsStartUpdate");
                // Видимость кнопки "Обновить"
                NotifyPropertyChangedNew("ButtonUpdateEnabled");
            }
        }
        public ProgressModel ProgressData
        {
            get { return progressData_; }
            set
            {
                progressData_ = value;
                NotifyPropertyChangedNew("ProgressData");
            }
        }
        /// <summary>
        /// Worker created anew by each UpdateFiles call; DoWork reports progress through it.
        /// </summary>
        private BackgroundWorker TaskSaveJournal;

        private ProgressModel progressData_ = new ProgressModel();

        private bool ButtonUpdateEnabled_ = true;
        public bool ButtonUpdateEnabled
        {
            // The button stays disabled while an upload runs, whatever value was last stored.
            get { return ButtonUpdateEnabled_ && !IsStartUpdate; }
            set
            {
                ButtonUpdateEnabled_ = value;
                NotifyPropertyChangedNew("ButtonUpdateEnabled");
            }
        }

        public ObservableCollection<FirmwareInfo_Model> Files_ { get; set; } = new ObservableCollection<FirmwareInfo_Model>();
        public ObservableCollection<FirmwareInfo_Model> Files
        {
            get { return Files_; }
            set
            {
                Files_ = value;
                NotifyPropertyChangedNew("Files");
            }
        }

        public O2UpdateModelView()
        {
            // The entry's identification prefix selects local files, FileNameForDevice gives the
            // target name on the device, and FileFormat feeds the file-dialog filter.
            Files.Add(new FirmwareInfo_Model() { FileFormat = "*.enc", Name = "M7", StrIdenteficationFirmware = "irisc", FileNameForDevice = "irisc.enc" });
        }

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            int verPo = Global.modbusClient.GetMemMap(DeviceId.ir096).GetVersionPORev();
            Files[0].CurrentVershion = verPo;
            // Maps the device's active slot to the other slot: slot 0 gives 1, anything else gives
            // 0.
            Files[0].IdxSoftware = Global.modbusClient.GetMemMap(DeviceId.ir096).GetFirmWareSlot() == 0 ? 1 : 0;

            // Firmware files are looked up in a Software folder beside the running assembly.
            var path = Directory.GetParent((Assembly.GetExecutingAssembly().Location))?.ToString() + "\\Software";
            string[] files = System.IO.Directory.GetFiles(path);
            foreach (string item in files)
            {
                string FileName = System.IO.Path.GetFileNameWithoutExtension(item);
                for (int i = 0; i < Files.Count; i++)
                {
                    if (FileName.StartsWith(Files[i].StrIdenteficationFirmware))
                    {
                        // A file whose name without extension starts with the entry's prefix
                        // replaces the current path when CompareFwVersion ranks it equal or newer,
                        // so the entry ends up with the newest match.
                        if (VersionHelper.CompareFwVersion(item, Files[i].PathToNewFIle) >= 0)
                        {
                            Files[i].PathToNewFIle = item;
                        }
                    }
                }
            }

            NotifyPropertyChanged("Files");
            return true;
        }

        protected override bool UpdateSettingsOffline(CancellationToken cancellationToken)
        {
            // Offline mode fakes versions 1 and 2 and marks an update as needed so that the page
            // can be tried without a device.
            Files[0].CurrentVershion = 1;
            Files[0].NewVershion = 2;
            Files[0].IsNeedUpdate = true;
            NotifyPropertyChanged("Files");
            return true;
        }


        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            int verPo = Global.modbusClient.GetMemMap(DeviceId.ir096).GetVersionPORev();
            // A version of 0 ends the cycle with false, leaving the displayed values unchanged.
            if (verPo == 0) { return false; }
            Files[0].CurrentVershion = verPo;

            // While an upload runs, the button state is left as is; otherwise it is enabled if any
            // entry needs an update.
            if (!IsStartUpdate)
            {
                bool ButtonUpdateEnabled_2 = false;
                for (int i = 0; i < Files.Count; i++)
                {
                    ButtonUpdateEnabled_2 |= (Files[i].IsNeedUpdate);
                }
                ButtonUpdateEnabled = ButtonUpdateEnabled_2;
            }


            return base.UpdateData(cancellationToken);
        }

        public void SelectFileForUpdate(int v)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            // Filter index 2 preselects the entry's own format, for example "Software
            // (*.enc)|*.enc".
            ofd.Filter = "All files (*.*)|*.*|Software (" + Files[v].FileFormat + ")|" + Files[v].FileFormat;
            ofd.FilterIndex = 2;
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Files[v].PathToNewFIle = ofd.FileName;
            }
        }

        public bool LoadFilesToRepeyBasa()
        {
            foreach (var item in Files)
            {
            }

            return true;
        }



        public void UpdateFiles()
        {
            TaskSaveJournal = new BackgroundWorker();
            TaskSaveJournal.WorkerReportsProgress = true;
            TaskSaveJournal.WorkerSupportsCancellation = true;
            TaskSaveJournal.DoWork += DoWork;
            TaskSaveJournal.ProgressChanged += worker_ProgressChanged;
            TaskSaveJournal.RunWorkerCompleted += completeWork;
            TaskSaveJournal.RunWorkerAsync();
        }
 
        /// <summary>
        /// Runs on the worker thread. An early return leaves Result null, which completeWork
        /// reports as a failed update.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            IsPause = true;
            IsStartUpdate = true;
            arg.Result = null;


           
            // allSize counts only entries that need an update and whose file exists; progress is
            // stepSize/allSize, so 470 of 940 bytes reports 50.
            ulong allSize = 0;
            ulong stepSize = 0;
           
            foreach (var item in Files)
            {
                if (item.IsNeedUpdate)
                {
                    if (File.Exists(item.PathToNewFIle))
                    {
                        allSize += (ulong)new FileInfo(item.PathToNewFIle).Length;
                    }
                }
            }
            foreach (var item in Files)
            {
                if (item.IsNeedUpdate)
                {
                    var fs = new FileStream(item.PathToNewFIle, FileMode.Open, FileAccess.Read);
                    // The device file is opened under "/u/" plus the device file name, and the
                    // first byte of the returned handle identifies it in later block and close
                    // calls.
                    byte[] handle = Global.modbusClient.GetMemMap(DeviceId.ir096).OpenFile(0, "/u/" + Path.GetFileName(item.FileNameForDevice), false);
                    if (handle == null) { return; }
                    byte[] block = new byte[235];
                    for (int i = 0; i < fs.Length;)
                    {
                        TaskSaveJournal.ReportProgress((int)(100 * stepSize / allSize));
                        int readByte = fs.Read(block, 0, 235);
                        // Each block is tried up to three times; a third failure aborts the whole
                        // upload.
                        for (int j = 0, tr = 1/*до 3 переотправок*/; tr <= 3; tr++)
                        {
                            if (Global.modbusClient.GetMemMap(DeviceId.ir096).SetBlockFile(handle[0], i, block, readByte) != null) { break; }
                            if (tr == 3) { return; }
                        }
                        // The file offset advances by the bytes actually read, so a short last
                        // block is written at the right offset.
                        i += readByte;
                        stepSize += (ulong)readByte;
                    }
                    Global.modbusClient.GetMemMap(DeviceId.ir096).CloseFile(handle[0]);
                }
            }

            // A result other than 2 is read once more after a two-second wait; the device is
            // restarted whatever the result.
            int ResUpdate = Global.modbusClient.GetMemMap(DeviceId.ir096).GetResUpdateEsp32();
            Thread.Sleep(2000);
            if (ResUpdate != 2)
            {
                ResUpdate = Global.modbusClient.GetMemMap(DeviceId.ir096).GetResUpdateEsp32();
            }
            Global.modbusClient.GetMemMap(DeviceId.ir096).RestartDevice();

            arg.Result = ResUpdate;
        }


        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ProgressData.Percent = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs when the worker finishes; it clears the busy flags and progress, and an exception
        /// in DoWork is shown as the generic failure message.
        /// </summary>
        private void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {
            IsStartUpdate = false;
            IsPause = false;
            ProgressData.Percent = 0;
            MessageBoxResult(e.Error == null ? e.Result : null);
        }


        /// <summary>
        /// Null gives the generic failure message, 2 gives success, and any other integer is shown
        /// as an error code; a value that does not cast to int falls into the catch.
        /// </summary>
        public void MessageBoxResult(object resUpdate)
        {
            try
            {
                if (resUpdate == null)
                {
                    MessageWindow.ShowDialogMessage("Не удалось выполнить обновление, произошло исключение", "Предупреждение");
                    return;
                }
                int res = (int)resUpdate;
                if (res == 2)
                {
                    MessageWindow.ShowDialogMessage("Обновление успешно завершено!", "Предупреждение");
                }
                else
                {
                    MessageWindow.ShowDialogMessage(string.Format("Не удалось выполнить обновление, произошло исключение.\nКод ошибки {0}.", res), "Предупреждение");
                }
            }
            catch 
            {
                MessageWindow.ShowDialogMessage("Не удалось выполнить обновление, произошло исключение", "Предупреждение");
            }
        }


        public void offlineUpdateSucc()
        {
            Files[0].CurrentVershion = Files[0].NewVershion;
            Files[0].IsNeedUpdate = false;
            MessageBoxResult(2);
        }
    }
}
