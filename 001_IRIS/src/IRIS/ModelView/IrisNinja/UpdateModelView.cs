/*
 * Backs a firmware update screen for a device reached over Modbus through Global.modbusClient. It
 * keeps two firmware entries in Files: the main module at index 0 and the Ethernet backpack at
 * index 1, matching UPD_FILE_IDX. UpdateSettings and UpdateData read installed versions, slots and
 * backpack presence from the device memory map, pick candidate files from a Software folder, and
 * decide whether the update button is enabled. UpdateFiles starts a BackgroundWorker whose DoWork
 * uploads each selected image in blocks through UpdateEsp32 and UpdateEthEsp32. Those methods
 * report progress on the same worker and poll ShouldStopUpdateThreads, so TaskSaveJournal must
 * exist before they run. completeWork shows the combined result.
 */
using IRIS.Controls;
using IRIS.Helpers;
using IRIS.Model;
using Modbus.ModbusClientNS;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace IRIS.ModelView.IrisNinja
{
    class UpdateModelView : BaseModelView
    {
        /// <summary>
        /// Backs ProgressData; worker_ProgressChanged writes its Percent and completeWork resets it
        /// to 0.
        /// </summary>
        ProgressModel progressData_ = new ProgressModel();
        /// <summary>
        /// Stored enable flag; the public getter also hides the button while an update is running.
        /// </summary>
        bool ButtonUpdateEnabled_ = true;
        public bool isStartUpdate_ = false;
        private BackgroundWorker TaskSaveJournal;

        /// <summary>
        /// Returned by both upload methods when a stop is requested or the flash password is
        /// declined; completeWork shows no error dialog for this code.
        /// </summary>
        static public int STOP_THREAD_CODE = -4;
        /// <summary>
        /// Checked before each block is sent; UpdateFiles resets it to false at every start.
        /// </summary>
        public bool ShouldStopUpdateThreads = false;

        public bool IsStartUpdate
        {
            get => isStartUpdate_;
            // Also raises ButtonUpdateEnabled, because that getter depends on this value.
            set
            {
                isStartUpdate_ = value;
                NotifyPropertyChangedNew("IsStartUpdate");
                NotifyPropertyChangedNew(nameof(ButtonUpdateEnabled));
            }
        }
        public ProgressModel ProgressData
        {
            get => progressData_;
            set
            {
                progressData_ = value;
                NotifyPropertyChangedNew("ProgressData");
            }
        }
        public bool ButtonUpdateEnabled
        {
            get
            {
                // Example: a stored value of true while IsStartUpdate is true gives false.
                return ButtonUpdateEnabled_ && !IsStartUpdate;
            }
            set
            {
                ButtonUpdateEnabled_ = value;
                NotifyPropertyChangedNew(nameof(ButtonUpdateEnabled));
            }
        }
        /// <summary>
        /// Entry order matters: the index of each entry is used through UPD_FILE_IDX, so index 0
        /// must be the main module and index 1 the backpack.
        /// </summary>
        public ObservableCollection<IRIS.Model.FirmwareInfo_Model> Files_ { get; set; } = new ObservableCollection<Model.FirmwareInfo_Model>();
        bool hasEthBackPack = false;

        public bool HasEthBackPack
        {
            get => hasEthBackPack;
            set
            {
                hasEthBackPack = value;
                NotifyPropertyChangedNew("HasEthBackPack");
            }
        }
        public ObservableCollection<IRIS.Model.FirmwareInfo_Model> Files
        {
            get => Files_;
            set
            {
                Files_ = value;
                NotifyPropertyChangedNew(nameof(Files));
            }
        }
        public UpdateModelView()
        {
            // Added in UPD_FILE_IDX order. Only this entry sets FileNameForDevice; the identifiers
            // "iris" and "bpeth" are matched as file-name prefixes in UpdateSettings.
            Files.Add(new Model.FirmwareInfo_Model() { FileFormat = "*.enc", Name = "Основной модуль", StrIdenteficationFirmware = "iris", FileNameForDevice = "iris2.enc" });
            Files.Add(new Model.FirmwareInfo_Model() { FileFormat = "*.enc", Name = "Рюкзак", StrIdenteficationFirmware = "bpeth" });

        }

        /// <summary>
        /// Reads the installed version and slot of both modules, then picks the file to offer for
        /// each entry from the Software folder beside the executable.
        /// </summary>
        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {

            int res = 0;
            res = Global.modbusClient.GetMemMap().GetVersionPORev();
            Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].CurrentVershion = res;
            // The slot is inverted: a device slot of 0 gives IdxSoftware 1, and any other slot
            // gives 0.
            Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IdxSoftware = Global.modbusClient.GetMemMap().GetFirmWareSlot() == 0 ? 1 : 0;
            Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].CurrentVershion = Global.modbusClient.GetMemMap().GetEthBackpackSoftwareRevision();
            Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].IdxSoftware = Global.modbusClient.GetMemMap().GetEthBackpackSoftwareSlot() == 0 ? 1 : 0;



            string[] files = Directory.GetFiles(Directory.GetParent(Assembly.GetExecutingAssembly().Location)?.ToString() + "\\Software");
            foreach (string file in files)
            {
                string file_name = Path.GetFileNameWithoutExtension(file);
                for (int i = 0; i < Files.Count; i++)
                {
                    // A file matches when its name without extension starts with the identifier,
                    // so "iris_x.enc" matches entry 0. A match replaces the current pick when
                    // CompareFwVersion returns zero or more, so among equally ranked files the one
                    // listed later wins.
                    if (file_name.StartsWith(Files[i].StrIdenteficationFirmware))
                    {
                        if (VersionHelper.CompareFwVersion(file, Files[i].PathToNewFIle) >= 0)
                        {                        
                            Files[i].PathToNewFIle = file;
                        }
                    }
                }
            }
            // Raised once after all entries change, so bindings refresh the whole list.
            NotifyPropertyChanged("Files");

            return true;
        }
        /// <summary>
        /// Used without a device: every entry gets current version 1, new version 2 and
        /// IsNeedUpdate, so every entry shows as updatable.
        /// </summary>
        protected override bool UpdateSettingsOffline(CancellationToken cancellationToken)
        {
            foreach (var item in Files)
            {
                item.CurrentVershion = 1;
                item.NewVershion = 2;
                item.IsNeedUpdate = true;
            }
            NotifyPropertyChanged("Files");
            return true;
        }
        /// <summary>
        /// Polling step. It refreshes backpack presence and versions, then recomputes the button
        /// state.
        /// </summary>
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            bool isBPPresent = false;
            if (Global.modbusClient.GetMemMap().GetEthBackpackAuto(ref isBPPresent))
            {
                HasEthBackPack = isBPPresent;
                // With no backpack present, its entry is cleared, so DoWork skips it and it cannot
                // keep the button enabled.
                if (!HasEthBackPack)
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].IsNeedUpdate = false;
                }
            }

            int new_versionPO = Global.modbusClient.GetMemMap().GetVersionPORev();
            // A version of 0 ends this poll with false before base.UpdateData is called and before
            // the button is recomputed.
            if (new_versionPO == 0)
            {
                return false;
            }
            Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].CurrentVershion = new_versionPO;
            Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].CurrentVershion = Global.modbusClient.GetMemMap().GetEthBackpackSoftwareRevision();
            
            // Skipped while an update runs, so polling cannot re-enable the button. Otherwise it
            // is the OR of all IsNeedUpdate flags: false and true give enabled.
            if (!IsStartUpdate)
            {
                bool isFileUpdate = false;
                for (int i = 0; i < Files.Count; i++)
                {
                    isFileUpdate |= Files[i].IsNeedUpdate;
                }
                ButtonUpdateEnabled = isFileUpdate;
            }

            return base.UpdateData(cancellationToken);
        }

        private enum UPD_FILE_IDX { UPD_FILE_ESP = 0, UPD_FILE_ESP_BP = 1 }

        /// <summary>
        /// v indexes Files. FilterIndex 2 preselects the entry's own pattern, such as "*.enc". If
        /// the dialog is cancelled, the current path is kept.
        /// </summary>
        public void SelectFileForUpdate(int v)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files (*.*)|*.*|Software (" + Files[v].FileFormat + ")|" + Files[v].FileFormat;
            openFileDialog.FilterIndex = 2;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Files[v].PathToNewFIle = openFileDialog.FileName;
            }
        }
        public bool LoadFilesToRepeyBasa()
        {
            foreach (var file in Files)
            {
            }
            return true;
        }


        /// <summary>
        /// Returns STOP_THREAD_CODE when stopped or when the password for the flash is declined,
        /// -1 when a block cannot be sent, -2 on an exception, and otherwise the device's result
        /// code.
        /// </summary>
        private int UpdateEsp32(ulong commonLenFiles, ref int offsetPercent)
        {
            int resEspFlash = 0;

            using (FileStream fs = new FileStream(Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].PathToNewFIle, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    /*
                    Open file
                    */

                    var res_of = Global.modbusClient.GetMemMap().OpenFile(0, "/u/iris2.enc", false);
                    // Blocks are up to 235 bytes, and FileAddr is the matching offset in the
                    // device file. A 1000-byte image is sent as four 235-byte blocks and one
                    // 60-byte block.
                    byte[] fileData = new byte[235];
                    int FileAddr = 0;
                    ulong lenFilesNow = 0;
                    while (FileAddr < fs.Length)
                    {
                        if (ShouldStopUpdateThreads)
                        {
                            fs.Close();
                            return STOP_THREAD_CODE;

                        }
                        // The percentage covers all files being updated. With 2000 bytes in total,
                        // offsetPercent 0 and 470 bytes sent, it reports 23.
                        TaskSaveJournal.ReportProgress(offsetPercent + (int)(100 * lenFilesNow / commonLenFiles));
                        int numBytesNow = fs.Read(fileData, 0, fileData.Length);
                        int amountTrySet = 10;
                        // Up to ten tries per block. If the file handle is still null, it is
                        // reopened first, and the block is sent in the same try once it is open.
                        for (int i = 1; i <= amountTrySet; i++)
                        {

                            if (res_of == null)
                            {
                                res_of = Global.modbusClient.GetMemMap().OpenFile(0, "/u/iris2.enc", false);
                            }
                            if (res_of == null || Global.modbusClient.GetMemMap().SetBlockFile(res_of[0], FileAddr, fileData, numBytesNow, false) == null)
                            {
                                if (i == amountTrySet)
                                {
                                    fs.Close();
                                    return -1;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        // Reached only after a block is accepted, because the final failed try
                        // returns from the method.
                        FileAddr += numBytesNow;
                        lenFilesNow += (ulong)numBytesNow;
                    }
                    // Passed by ref, so the backpack upload continues the bar. A 1500-byte main
                    // image out of 2000 bytes leaves offsetPercent at 75.
                    offsetPercent += (int)(100 * lenFilesNow / commonLenFiles);

                    // The device file is closed before the result is read, after a fixed 7-second
                    // wait.
                    Global.modbusClient.GetMemMap().CloseFile(res_of[0], false);
                    fs.Close();

                    System.Threading.Thread.Sleep(7000);
                    resEspFlash = Global.modbusClient.GetMemMap().GetResUpdateEsp32();
                    // Codes 0, 1 and 2 all go on to the password check and to UpdatePOEsp. DoWork
                    // still counts only 1 or 2 as success, so a 0 is reported as an error.
                    if (resEspFlash == 2 || resEspFlash == 1 || resEspFlash == 0)
                    {
                        if (checkedPass())
                        {
                            Global.modbusClient.GetMemMap().UpdatePOEsp();
                            Thread.Sleep(7000);
                            // Runs after a further 7-second wait so the link is re-established
                            // once the main module applies its firmware.
                            ReconectDevice();
                        }
                        else
                        {
                            resEspFlash = STOP_THREAD_CODE;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception during the upload or the result check gives -2; the using
                    // block also disposes the stream.
                    fs.Close();
                    return -2;
                }
            }


            return resEspFlash;
        }

        /// <summary>
        /// Same protocol as UpdateEsp32, but run against the backpack. It saves the current Modbus
        /// address, enables backpack access, switches to address 247, queries the id and calls
        /// SetAccessAll(false). Failures are stored in resEspFlash instead of returning early, so
        /// the access and the address are always restored at the end.
        /// </summary>
        private int UpdateEthEsp32(ulong commonLenFiles, ref int offsetPercent)
        {
            int resEspFlash = 0;
            uint oldAddr = Global.modbusClient.GetMemMap().modbusTransport.AddrMb;
            
            Global.modbusClient.GetMemMap().SetEthBackpackAccess(true);
            Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(247u);
            
            Global.modbusClient.GetMemMap().GetId();
            Global.modbusClient.GetMemMap().SetAccessAll(false);
            
            try
            {
            using (FileStream fs = new FileStream(Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].PathToNewFIle, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    /*
                    Open file
                    */

                    var res_of = Global.modbusClient.GetMemMap().OpenFile(0, "/u/bpeth.enc", false);
                    byte[] fileData = new byte[235];
                    int FileAddr = 0;
                    ulong lenFilesNow = 0;
                    // resEspFlash stays 0 only while blocks succeed. A stop request or a block
                    // that fails ten times sets it, and the while condition then ends the upload.
                    // The inner break leaves only the retry loop.
                    while (FileAddr < fs.Length && resEspFlash == 0)
                    {
                        if (ShouldStopUpdateThreads)
                        {
                            fs.Close();
                            resEspFlash = STOP_THREAD_CODE;
                            break;

                        }
                        TaskSaveJournal.ReportProgress(offsetPercent + (int)(100 * lenFilesNow / commonLenFiles));
                        int numBytesNow = fs.Read(fileData, 0, fileData.Length);
                        int amountTrySet = 10;
                        for (int i = 1; i <= amountTrySet; i++)
                        {

                            if (res_of == null)
                            {
                                res_of = Global.modbusClient.GetMemMap().OpenFile(0, "/u/bpeth.enc", false);
                            }
                            if (res_of == null || Global.modbusClient.GetMemMap().SetBlockFile(res_of[0], FileAddr, fileData, numBytesNow, false) == null)
                            {
                                if (i == amountTrySet)
                                {
                                    fs.Close();
                                    resEspFlash = -1;
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        FileAddr += numBytesNow;
                        lenFilesNow += (ulong)numBytesNow;
                    }
                    offsetPercent += (int)(100 * lenFilesNow / commonLenFiles);

                    Global.modbusClient.GetMemMap().CloseFile(res_of[0], false);
                    fs.Close();

                    // The result is read and the password is checked only when every block was
                    // sent. Unlike the main module path, no reconnect follows, because the address
                    // is restored below.
                    if(resEspFlash == 0) { 
                        System.Threading.Thread.Sleep(7000);
                        resEspFlash = Global.modbusClient.GetMemMap().GetResUpdateEsp32();
                        if (resEspFlash == 2 || resEspFlash == 1 || resEspFlash == 0)
                        {
                            if (checkedPass())
                            {
                                Global.modbusClient.GetMemMap().UpdatePOEsp();
                                System.Threading.Thread.Sleep(7000);
                            }
                            else
                            {
                                resEspFlash = STOP_THREAD_CODE;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    fs.Close();
                    resEspFlash = -2;
                }
            }
            }
            catch (Exception)
            {
                resEspFlash = -2;
            }
            // Undoes the setup in reverse order and queries the id again at the original address.
            Global.modbusClient.GetMemMap().SetEthBackpackAccess(false);

            Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(oldAddr);

            Global.modbusClient.GetMemMap().GetId();

            return resEspFlash;
        }

      
       
        /// <summary>
        /// A new worker is created on every call, with progress and cancellation support. DoWork
        /// runs on a pool thread; when UpdateFiles is called from the UI thread, progress and
        /// completion events come back on that thread.
        /// </summary>
        public void UpdateFiles()
        {
            ShouldStopUpdateThreads = false;
            TaskSaveJournal = new BackgroundWorker();
            TaskSaveJournal.WorkerReportsProgress = true;
            TaskSaveJournal.WorkerSupportsCancellation = true;
            TaskSaveJournal.DoWork += new DoWorkEventHandler(DoWork);
            TaskSaveJournal.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            TaskSaveJournal.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork);
            TaskSaveJournal.RunWorkerAsync();
        }

        private void DoWork(Object sender, DoWorkEventArgs arg)
        {
            // Set before any device traffic; completeWork clears both when the worker finishes.
            IsPause = true;
            IsStartUpdate = true;

            arg.Result = null;



            ResUpdateSoftware res = new ResUpdateSoftware();
            int offsetPercent = 0;
            ulong commonLenFiles = 0;
            // Only entries that need updating and whose file exists count. For example, images of
            // 1200 and 800 bytes give 2000, which is the denominator for all progress reports.
            foreach (var file in Files)
            {
                if(file.IsNeedUpdate && File.Exists(file.PathToNewFIle))
                    commonLenFiles += (ulong)new FileInfo(file.PathToNewFIle).Length;
            }

            // The main module is updated first and the backpack second, and the backpack only
            // while HasEthBackPack is true. Only codes 1 and 2 count as success; a success clears
            // IsNeedUpdate so polling can disable the button.
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IsNeedUpdate)
            {
                System.Threading.Thread.Sleep(1000);
                int resEsp = UpdateEsp32(commonLenFiles, ref offsetPercent);
                if (resEsp != 2 && resEsp != 1)
                {
                    res.IsErr = true;
                    res.IsErrEsp32 = true;
                }
                else
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IsNeedUpdate = false;
                }
                res.CodeErrEsp32 = resEsp;
            }
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].IsNeedUpdate && HasEthBackPack)
            {
                System.Threading.Thread.Sleep(1000);
                int resEsp = UpdateEthEsp32(commonLenFiles, ref offsetPercent);
                if (resEsp != 2 && resEsp != 1)
                {
                    res.IsErr = true;
                    res.IsErrEthEsp32 = true;
                }
                else
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].IsNeedUpdate = false;
                }
                res.CodeErrEthEsp32 = resEsp;
            }

            arg.Result = res;

        }
        private void worker_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            // Runs on the thread that started the worker, so the bound ProgressModel can be
            // updated directly.
            ProgressData.Percent = e.ProgressPercentage;


        }
        /// <summary>
        /// Clears the running flags first, so the button state updates before any dialog blocks. If
        /// DoWork threw, reading e.Result throws, and the catch shows the generic failure message.
        /// </summary>
        private void completeWork(Object sender, RunWorkerCompletedEventArgs e)
        {
            IsStartUpdate = false;
            IsPause = false;
            ProgressData.Percent = 0;

            try
            {

                ResUpdateSoftware res = (ResUpdateSoftware)e.Result;
                if (res.IsErr)
                {
                    // The dialog is skipped when CodeErrEsp32 equals STOP_THREAD_CODE. The
                    // backpack code is listed only while HasEthBackPack is true.
                    if (res.CodeErrEsp32 != STOP_THREAD_CODE &&
                        res.CodeErrGD != STOP_THREAD_CODE
                        )
                    {
                        MessageWindow.ShowDialogMessage("Не удалось выполнить обновление " +
                            (res.IsErrEsp32 ? "\nКод ошибки Ириса = " + res.CodeErrEsp32 + "" : "")
                            + (HasEthBackPack && res.IsErrEthEsp32 ? "\nКод ошибки Рюкзака = " + res.CodeErrEthEsp32 + "" : ""), "Предупреждение");

                    }
                }
                else
                {
                    MessageWindow.ShowDialogMessage("Обновление успешно завершено", "Предупреждение");
                }

            }
            catch
            {
                MessageWindow.ShowDialogMessage("Не удалось выполнить обновление, произошло исключение", "Предупреждение");
            }

        }
        /// <summary>
        /// Expects a boxed int code. 2 shows success, and any other value shows that code. null or
        /// a non-int value shows the generic failure message, the latter through the catch.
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
                int resEspFlash = (int)resUpdate;
                if (resEspFlash == 2)
                {
                    MessageWindow.ShowDialogMessage("Обновление успешно завершено!", "Предупреждение");
                }
                else
                {
                    MessageWindow.ShowDialogMessage(string.Format("Не удалось выполнить обновление, произошло исключение.\nКод ошибки {0}.", resEspFlash), "Предупреждение");
                }
            }
            catch
            {
                MessageWindow.ShowDialogMessage("Не удалось выполнить обновление, произошло исключение", "Предупреждение");
            }
        }

        /// <summary>
        /// Marks only the main module as updated by copying NewVershion into CurrentVershion. It
        /// then reports success through MessageBoxResult with code 2.
        /// </summary>
        public void offlineUpdateSucc()
        {
            Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].CurrentVershion = Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].NewVershion;
            Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IsNeedUpdate = false;

            MessageBoxResult(2);
        }
    }
}
