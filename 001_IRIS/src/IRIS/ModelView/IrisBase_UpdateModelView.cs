/*
 * Updates the firmware of two device modules over Modbus and tracks their versions. The Files list
 * holds two entries. Entry 0 is the .enc image that UpdateEsp32 writes to "/u/iris.enc", and entry
 * 1 is the .bin image that UpdateGigaDevice32 writes to "/s/gd.bin". Versions come from the device
 * memory map, and new images come from a "Software" folder or a file dialog. UpdateFiles starts a
 * BackgroundWorker whose DoWork uploads the flagged entries, reports progress to the IrisBaseView
 * page and passes a ResUpdateSoftware to completeWork. SetMv and SetParent must be called before
 * updating, because both stored objects are dereferenced without checks.
 */
using IRIS.Controls;
using IRIS.Helpers;
using IRIS.ModelView.IrisBase;
using IRIS.Model;
using Modbus.ModbusClientNS;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.IO;



namespace IRIS.ModelView
{
    public class M_IrisBase_UpdateModelView : Model.Notifier
    {
        /// <summary>
        /// completeWork sets this after every update run; the next successful UpdateData then calls
        /// UpdateSettings(false), which re-reads versions, rescans the Software folder and clears
        /// it.
        /// </summary>
        public bool IsReconnectDevice = false;
        /// <summary>
        /// The update code casts this with "as" to IrisBaseView and calls PbVisible, UpdatePercent
        /// and PbCollapsed on the result.
        /// </summary>
        public System.Windows.Controls.Page userControl { get; set; }



        /// <summary>
        /// Both upload loops check this once per block and return STOP_THREAD_CODE when it is set;
        /// UpdateFiles clears it before each run.
        /// </summary>
        public bool ShouldStopUpdateThreads = false;
        /// <summary>
        /// Set at the start of DoWork and cleared in completeWork; while true, UpdateFiles refuses
        /// to start and UpdateData leaves ButtonUpdateEnabled untouched.
        /// </summary>
        bool isStartUpdate = false;
        /// <summary>
        /// Returned by the upload methods on a stop request, and by UpdateEsp32 when checkedPass
        /// declines; completeWork shows no error box when either module code equals it.
        /// </summary>
        public static int STOP_THREAD_CODE = -4;


        bool ButtonUpdateEnabled_ = true;


        /// <summary>
        /// Supplies M6.TimeBtMin for the BLE warning and checkedPass for the ESP32 start step.
        /// </summary>
        IrisBaseModelView modelView;
        public void SetMv(IrisBaseModelView modelView_)
        {
            modelView = modelView_;
        }


        /// <summary>
        /// The setter raises a change notification on every assignment, including one that repeats
        /// the current value.
        /// </summary>
        public bool ButtonUpdateEnabled
        {
            get => ButtonUpdateEnabled_;

            set
            {
                ButtonUpdateEnabled_ = value;
                this.NotifyPropertyChangedNew("ButtonUpdateEnabled");
            }
        }

        /// <summary>
        /// Assigning Files raises a notification; assigning Files_ directly does not.
        /// </summary>
        public ObservableCollection<FirmwareInfo_Model> Files_ { get; set; } = new ObservableCollection<FirmwareInfo_Model>();

        public ObservableCollection<FirmwareInfo_Model> Files
        {
            get => Files_;
            set
            {
                Files_ = value;
                NotifyPropertyChangedNew("Files");
            }
        }

        /// <summary>
        /// The entry order is fixed: UpdateSettings, UpdateData and DoWork address the entries by
        /// index 0 and 1. Each StrIdenteficationFirmware prefix is matched against file names
        /// during scanning and selection.
        /// </summary>
        public M_IrisBase_UpdateModelView()
        {
            Files.Add(new FirmwareInfo_Model {FileFormat="*.enc", Name = "Основной модуль", StrIdenteficationFirmware = "irisd" });
            Files.Add(new FirmwareInfo_Model {FileFormat="*.bin", Name = "Модуль индикации", StrIdenteficationFirmware = "gdd" });
        }

        /// <summary>
        /// In online mode this reads the versions, the firmware slot and the newest folder images
        /// from the device memory map. In offline mode it sets both current versions to 1 and flags
        /// both entries. Both paths return true, so the false branch in UpdateData is never taken
        /// through this method.
        /// </summary>
        public bool UpdateSettings(bool isOffline)
        {
            if (!isOffline)
            {
                var r1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionPORev();
                Files[0].CurrentVershion = r1;

                var r4 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetFirmWareSlot();
                // Maps slot 0 to IdxSoftware 1 and any other slot to 0. For example, slot 0 gives
                // 1, slot 1 gives 0 and slot 2 gives 0.
                Files[0].IdxSoftware = r4 == 0 ? 1 : 0;

                Files[1].CurrentVershion = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionBLERev();
                // The folder scan runs first, and then only entry 1 has its update flag cleared;
                // entry 0 keeps whatever flag it had.
                UpdateSettingsNewFiles();
                Files[1].IsNeedUpdate = false;
                IsReconnectDevice = false;
                return true;
            }

            Files[0].CurrentVershion = 1;
            Files[1].CurrentVershion = 1;


            Files[0].IsNeedUpdate = true;
            Files[1].IsNeedUpdate = true;

            return true;
        }

        /// <summary>
        /// Scans the "Software" folder next to the executing assembly. A file whose name without
        /// extension starts with an entry's prefix replaces that entry's PathToNewFIle when
        /// VersionHelper.CompareFwVersion against the current path returns 0 or more. Among equal
        /// versions, the file that comes later in enumeration order wins. When the folder is
        /// absent, nothing changes and no notification is raised.
        /// </summary>
        public void UpdateSettingsNewFiles()
        {
            string MyPath = Directory.GetParent(Assembly.GetExecutingAssembly().Location) + "\\Software";

            if (Directory.Exists(MyPath))
            {
                var files = Directory.GetFiles(MyPath);
                foreach (var file in files)
                {
                    var fileName = Path.GetFileNameWithoutExtension(file);

                    for (var idxFile = 0; idxFile < Files.Count; idxFile++)
                    {
                        if (fileName.StartsWith(Files[idxFile].StrIdenteficationFirmware))
                        {
                            if (VersionHelper.CompareFwVersion(file, Files[idxFile].PathToNewFIle) >= 0)
                            {
                                Files[idxFile].PathToNewFIle = file;
                            }
                        }
                    }
                }
                NotifyPropertyChanged("Files");
            }
        }

        /// <summary>
        /// Returns false without touching any state when the main revision reads 0. Otherwise it
        /// refreshes both current versions and re-runs UpdateSettings after an update. When no run
        /// is active, it enables the button only if at least one entry is flagged.
        /// </summary>
        public bool UpdateData()
        {
            var r1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionPORev();
            if (0 == r1) return false;



            Files[0].CurrentVershion = r1;

            Files[1].CurrentVershion = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionBLERev();



            if (IsReconnectDevice)
            {
                if (!UpdateSettings(false))
                    return false;
            }


            if (!isStartUpdate)
            {
                if (!Files[0].IsNeedUpdate && !Files[1].IsNeedUpdate)
                    ButtonUpdateEnabled = false;
                else
                    ButtonUpdateEnabled = true;
            }


            return true;
        }

        /// <summary>
        /// v indexes Files. FilterIndex 2 preselects the entry's own format, so entry 1 opens on
        /// "*.bin". The selected path is accepted when the prefix occurs anywhere in it, using a
        /// case-sensitive IndexOf. For example, "D:\fw\gdd_2.bin" is accepted for entry 1. A cancel
        /// or a rejected file returns false and leaves the entry unchanged.
        /// </summary>
        public bool SelectFileForUpdate(int v)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            // Sets the current file name filter string, which determines
            // the choices that appear in the "Save as file type" or
            // "Files of type" box in the dialog box.
            openFileDialog.Filter ="All files (*.*)|*.*|Software (" + Files[v].FileFormat + ")|" + Files[v].FileFormat;
            // Filter indexes are 1-based, so 2 selects the second pair, the entry's software
            // format.
            openFileDialog.FilterIndex = 2;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                var filePath = openFileDialog.FileName;
                var currentId = Files[v].StrIdenteficationFirmware;

                if (filePath.IndexOf(currentId) < 0)
                {
                    System.Windows.MessageBox.Show("Некорректный файл прошивки, имя прошивки должно начинаться с " + currentId);
                    return false;
                }

                Files[v].PathToNewFIle = openFileDialog.FileName;
                Files[v].IsNeedUpdate = true;

                return true;  

            }
            return false;
        }



        // --------------- Working with GigaDevice microcontroller ---------------
        private int UpdateGigaDevice32(UInt64 commonLenFiles, ref int offsetPercent)
        {
            // Memory object for reading from the file
            Stream stream = new FileStream(Files[1].PathToNewFIle, FileMode.Open, FileAccess.Read);

            // The method returns -1 when retries run out, -2 on any exception, STOP_THREAD_CODE on
            // a stop request, and otherwise the value of GetResUpdateGD read after the reconnect.
            // It never changes offsetPercent.
            int res = 0;

            try
            {
                // We send a write command to the device and get a handle to write the file to.
                var hdrw1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile(0, "/s/gd.bin",false, 5000);

                // Each pass reads up to 235 bytes, so only the last block can be shorter. For
                // example, a 1000-byte file is sent at offsets 0, 235, 470, 705 and 940, and the
                // last block holds 60 bytes.
                byte[] data = new byte[235];



                int adr = 0;
                UInt64 currLen = 0;


                var len = stream.Length;

                // This file's share of all flagged bytes, in percent, is used by the final wait
                // loop. For example, a 500-byte file out of 2000 bytes in total gives 25.
                var differencePercent = (int)((UInt64)(stream.Length * 100) / commonLenFiles);

                int percent = 0;


                // Reading the contents of a file to the end, block by block
                while (adr < stream.Length)
                {

                    if (ShouldStopUpdateThreads)
                    {
                        stream.Close();
                        return STOP_THREAD_CODE;
                    }
   



                    // Progress is measured against the total of all flagged files and then halved.
                    // For example, 250 of 1000 bytes gives percent 25 and a report of
                    // offsetPercent + 12. The other half is filled during the wait after upload.
                    percent = (int)((100 * currLen) / commonLenFiles);
                    TaskSaveJournal.ReportProgress((offsetPercent + (percent / 2)));

                    // Read the next data fragment and get the number of bytes read
                    int numb = stream.Read(data, 0, 235);


                    int MAX_NUMB_TEST = 10;
                    // A null handle means the open failed. One attempt is spent reopening, so a
                    // failed open leaves fewer than 10 write tries for this block. If the block is
                    // still not written after the tenth try, -1 is returned without closing the
                    // remote file.
                    for (var iTest = 1; iTest <= MAX_NUMB_TEST; iTest++)
                    {
                        // Write the file to the device.
                        if (hdrw1 == null)
                        {
                            hdrw1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile(0, "/s/gd.bin", false, 5000);
                            if (iTest == MAX_NUMB_TEST)
                            {
                                stream.Close();
                                return -1;
                            }
                            continue;
                        }
                        else
                        {
                            // adr is the byte offset within the remote file, and numb is the
                            // number of bytes actually read into data.
                            var res1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetBlockFile(hdrw1[0], adr, data, numb);
                            if (res1 != null)
                            {
                                break;
                            }
                            else if (iTest == MAX_NUMB_TEST)
                            {
                                stream.Close();
                                return -1;
                            }
                        }

                    }


                    // The file pointer is shifted by the number of bytes read
                    adr += numb;

                    // The amount of bytes read is added, by definition, the current number of bytes is obtained.
                    currLen += (uint)numb;
                }

                // Close file record on device
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(hdrw1[0]);

                // Closing a file from memory
                stream.Close();


                // Let's launch the firmware on the device
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).UpdatePOStm();

                // percent still holds the value computed at the start of the last loop pass,
                // before the final block was counted.
                int LastPercent = percent;

                // wait 30 seconds remains
                for (int p = 0; p < 300; p++)
                {
                    // The 300 passes of 100 ms take about 30 seconds and add up to
                    // differencePercent before halving. For example, with percent 25,
                    // differencePercent 25 and p 150, the report is offset + (25 + 12) / 2 =
                    // offset + 18.
                    LastPercent =  (percent + ((p * differencePercent) / 300)) / 2;
                    TaskSaveJournal.ReportProgress((offsetPercent + LastPercent));

                    System.Threading.Thread.Sleep(100);
                }

                // The device is reconnected before the result is read; DoWork treats only
                // UR_UPD_GD_SUCESS as success.
                parent.ReconectDevice();
                
                res = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetResUpdateGD();
            }
            catch (Exception)
            {
                // Closing a file from memory
                stream.Close();
                // Let us return the fact of the error
                return -2;
            }
            return res;
        }


        /// <summary>
        /// Parses a decimal string, or a hexadecimal one after a "0x" or "0X" prefix. For example,
        /// "0x1F" and "31" both give 31. A bare "0x" fails because an empty string is parsed, and a
        /// one-character string is parsed as decimal. The decimal branch uses the current culture,
        /// and a null strVal throws.
        /// </summary>
        private bool convertStrToUint16_DecOrHex(string strVal, out UInt16 val)
        {
            var strPrefix = strVal.Length > 1 ? strVal.Substring(0, 2) : "";

            bool ret = false;

            if (strPrefix == "0x" || strPrefix == "0X")
            {
                ret = UInt16.TryParse(strVal.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out val);
            }
            else
            {
                ret = UInt16.TryParse(strVal, out val);
            }

            return ret;
        }
        /// <summary>
        /// Uses the same rule as the UInt16 version but accepts the UInt32 range. For example,
        /// "0x10000" gives 65536 here, while the UInt16 parser returns false for it.
        /// </summary>
        private bool convertStrToUint32_DecOrHex(string strVal, out UInt32 val)
        {
            var strPrefix = strVal.Length > 1 ? strVal.Substring(0, 2) : "";

            bool ret = false;

            if (strPrefix == "0x" || strPrefix == "0X")
            {
                ret = UInt32.TryParse(strVal.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out val);
            }
            else
            {
                ret = UInt32.TryParse(strVal, out val);
            }

            return ret;
        }





        /// <summary>
        /// A progress callback that receives a percentage and returns a bool.
        /// </summary>
        public delegate bool dEvent(int percent);

        public event dEvent EventUpdateProgressBar;





        /// <summary>
        /// Groups the settings of a file transfer: the Modbus address, the local and remote names,
        /// the block size, the open and read/write timeouts and the retry count, each with a
        /// default value.
        /// </summary>
        private class BgContext
        {
            public UInt16 mbAddr = 1;
            public string LocalFileName = "";
            public string RemoteFileName = "";
            public byte chunkSize = 240;
            public UInt32 openTimeoutMs = 10000;
            public UInt32 rwTimeoutMs = 200;
            public UInt32 retryCount = 5;
        }

        /// <summary>
        /// Copies the arguments but sets chunkSize to 243 whatever is passed. The range check keeps
        /// chunkSize within 1 to 243.
        /// </summary>
        private BgContext SetBgContext(string localFileName, string remoteFileName, UInt16 mbAddr, UInt32 openTimeoutMs, UInt32 rwTimeoutMs, UInt32 retryCount)
        {
            BgContext bgContext = new BgContext();

            bgContext.LocalFileName = localFileName;
            bgContext.RemoteFileName = remoteFileName;
            bgContext.chunkSize = 243;
            bgContext.openTimeoutMs = openTimeoutMs;
            bgContext.rwTimeoutMs = rwTimeoutMs;
            bgContext.retryCount = retryCount;
            bgContext.mbAddr = mbAddr;

            if ((bgContext.chunkSize < 1) || (bgContext.chunkSize > 243))
            {
                bgContext.chunkSize = 243;
            }

            return bgContext;
        }




        // --------------------- Working with Esp32 microcontroller ---------------------
        private int UpdateEsp32(UInt64 commonLenFiles, ref int offsetPercent)
        {
            // Uploads entry 0 to "/u/iris.enc" with a 10-second open timeout and reports progress
            // at full scale rather than halved. After the upload it closes both files, pauses, and
            // reads GetResUpdateEsp32. It returns that result, or -1, -2 or STOP_THREAD_CODE as in
            // the GigaDevice path.
            var Res = 0;

            // Memory object for reading from the file
            Stream stream = new FileStream(Files[0].PathToNewFIle, FileMode.Open, FileAccess.Read);

            try
            {
                // We send the remote device OTA update command and get the handle to write the file to.
                var hdrw1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile(0, "/u/iris.enc", false, 10000);
  
                // The block size and the retry handling match the GigaDevice upload.
                byte[] data = new byte[235];

                int adr = 0;
                UInt64 currLen = 0;


                var len = stream.Length;

                // Reading the contents of a file to the end, block by block
                while (adr < stream.Length)
                {

                    if (ShouldStopUpdateThreads)
                    {
                        stream.Close();
                        return STOP_THREAD_CODE;
                    }

                    // For example, with offset 0, 470 bytes sent and 2000 bytes in total, the
                    // report is 23.
                    TaskSaveJournal.ReportProgress(offsetPercent + (int)((100 * currLen) / commonLenFiles) );

                    // Read the next data fragment and get the number of bytes read
                    int numb = stream.Read(data, 0, 235);


                    // Write the file to the device.
                    // Something can go wrong here, you may need to repeat the command several times
                    int MAX_NUMB_TEST = 10;
                    // This uses the same retry rule as the display module. A reopen uses up one of
                    // the 10 attempts, and -1 is returned when the block is still not written
                    // after the tenth attempt.
                    for (var iTest = 1; iTest <= MAX_NUMB_TEST; iTest++)
                    {
                        // Write the file to the device.
                        if (hdrw1 == null)
                        {
                            hdrw1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile(0, "/u/iris.enc", false, 10000);
                            if (iTest == MAX_NUMB_TEST)
                            {
                                stream.Close();
                                return -1;
                            }
                            continue;
                        }
                        else
                        {
                            var res1 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetBlockFile(hdrw1[0], adr, data, numb);
                            if (res1 != null)
                            {
                                break;
                            }
                            else if (iTest == MAX_NUMB_TEST)
                            {
                                stream.Close();
                                return -1;
                            }
                        }

                    }


                    // The file pointer is shifted by the number of bytes read
                    adr += numb;

                    // The amount of bytes read is added, by definition, the current number of bytes is obtained.
                    currLen += (uint)numb;
                }
                // Advances the caller's offset by this file's share. For example, 1500 bytes out
                // of 2000 adds 75.
                offsetPercent = offsetPercent + (int)((100 * currLen) / commonLenFiles);

                // Close file record on device
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(hdrw1[0]);


                // Closing a file from memory
                stream.Close();


                // A fixed 7-second pause separates closing the remote file from reading the result
                // register.
                System.Threading.Thread.Sleep(7000);

                Res = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetResUpdateEsp32();



                // Results 0, 1 and 2 are treated as a received image. The start command is sent
                // only when checkedPass agrees; when the password is declined the image is not
                // started and STOP_THREAD_CODE is returned, as for a cancel. DoWork accepts only 1
                // or 2 as success.
                if (Res == 2 || Res == 1 || Res == 0)
                {
                    if (modelView.checkedPass())
                    {
                        // This sends the start command, waits 7 seconds and then reconnects
                        // through the parent; the Res value read earlier is what gets returned.
                        Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).UpdatePOEsp();
                        
                        System.Threading.Thread.Sleep(7000);

                        parent.ReconectDevice();
                    }
                    else
                    {
                        Res = STOP_THREAD_CODE;
                    }

                }
            }
            catch (Exception)
            {
                // Closing a file from memory
                stream.Close();


                // Let us return the fact of the error
                return -2;
            }

            return Res;
        }

        /// <summary>
        /// Performs no device I/O. The BLE-time warning appears when TimeBtMin lies strictly
        /// between 0 and 5 and the address is not 249, but the answer is not used. It then reports
        /// success, adding a restart notice when entry 1 was flagged, copies NewVershion into
        /// CurrentVershion and clears every entry's flag.
        /// </summary>
        public void UpdateFilesOffline()
        {
            if ((modelView.M6.TimeBtMin.Value > 0) && (modelView.M6.TimeBtMin.Value < 5) && (parent.DeviceData.AddrMb != 249))
            {
                MessageWindow.ShowDialogMessageYesNo("Для коректного обновления убедитесь что уставка \"Вермя отлючения BLE\" больше 5 или равна 0. \nПродолжить обновление?", "Предупреждение");
            }
         
            string Messag = "Обновление успешно завершено";
            if (Files[1].IsNeedUpdate)
            {
                Messag += "\nДля завершения обновления, перезапустите устройство!";
            }

            MessageWindow.ShowDialogMessage(Messag, "Предупреждение");

            for (int i = 0; i < Files.Count; i++)
            {
                Files[i].CurrentVershion = Files[i].NewVershion;
                Files[i].IsNeedUpdate = false;
            }
        }


        /// <summary>
        /// For addresses other than 248 and 249, this first sends OnBle. Unlike the offline path, a
        /// "No" to the BLE warning cancels the update. The 2-second pause happens even when the
        /// method then returns early because a run is already active or the user declined.
        /// </summary>
        public void UpdateFiles()
        {
            if ((parent.DeviceData.AddrMb != 248) && (parent.DeviceData.AddrMb != 249))
            {
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OnBle();
            }

            bool IsYes = true;

            if ((modelView.M6.TimeBtMin.Value > 0) && (modelView.M6.TimeBtMin.Value < 5) && (parent.DeviceData.AddrMb != 249))
            {
                IsYes = MessageWindow.ShowDialogMessageYesNo("Для коректного обновления убедитесь что уставка \"Вермя отлючения BLE\" больше 5 или равна 0. \nПродолжить обновление?", "Предупреждение");

            }
            Thread.Sleep(2000);
            if (isStartUpdate || !IsYes)
            {
                return;
            }

            // We show the loading bar
            (userControl as IrisBaseView).PbVisible();
            // Clears any stop request left from the previous run so that the new upload loops do
            // not exit at once.
            ShouldStopUpdateThreads = false;

            // Each call creates a fresh worker with its own handlers, and the field then points at
            // it for ReportProgress in the upload methods.
            TaskSaveJournal = new BackgroundWorker();

            TaskSaveJournal.WorkerReportsProgress = true;
            TaskSaveJournal.WorkerSupportsCancellation = true;


            TaskSaveJournal.DoWork += new DoWorkEventHandler(DoWork);
            TaskSaveJournal.ProgressChanged +=
                new ProgressChangedEventHandler(worker_ProgressChanged);
            TaskSaveJournal.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(completeWork);

            // Pauses the parent's polling during the transfer; completeWork resumes it unless the
            // address is 249.
            parent.IsPauseThreadUpdate = true;
            Thread.Sleep(100);
            TaskSaveJournal.RunWorkerAsync();
        }

        BackgroundWorker TaskSaveJournal;
        /// <summary>
        /// Runs on the worker thread. The total length counts only flagged entries whose files
        /// exist. Entries are processed from the last index down, so the GigaDevice image goes
        /// first and the ESP32 image second. A success clears the entry's flag, and a failure sets
        /// IsErr plus the module flag; the module's code is stored in both cases.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            isStartUpdate = true;
            // This placeholder is replaced by resUpdateSoftware at the end, so completeWork
            // receives the filled object on normal completion.
            arg.Result = new ResUpdateSoftware();



            ResUpdateSoftware resUpdateSoftware = new ResUpdateSoftware();
            int offsetPercentDiagram = 0;


            UInt64 commonLenFiles = 0;
            foreach (var file in Files)
            {
                if (file.IsNeedUpdate && File.Exists(file.PathToNewFIle))
                    commonLenFiles += (UInt64)((new FileInfo(file.PathToNewFIle)).Length);
            }



            for (int i = Files.Count() - 1; i >= 0; i--)
            {
                if (Files[i].IsNeedUpdate)
                {
                    if (i == 0)
                    {

                        System.Threading.Thread.Sleep(1000);
                        var updateResEsp32 = UpdateEsp32(commonLenFiles, ref offsetPercentDiagram);

                        // The ESP32 step counts as successful only for UR_UPD_AIAO_OK and
                        // UR_UPD_AIAO_STARTED; every other code, including STOP_THREAD_CODE, -1
                        // and -2, marks it as failed.
                        if ((updateResEsp32 != (int) ResUpdateSoftware.UpdateResult.UR_UPD_AIAO_OK) && (updateResEsp32 != (int) ResUpdateSoftware.UpdateResult.UR_UPD_AIAO_STARTED))
                        {
                            resUpdateSoftware.IsErr = true;
                            resUpdateSoftware.IsErrEsp32 = true;
                        }
                        else
                        {
                            Files[i].IsNeedUpdate = false;
                        }
                        resUpdateSoftware.CodeErrEsp32 = updateResEsp32;
                    }


                    


                    if (i == 1)
                    {

                        System.Threading.Thread.Sleep(1000);
                        var updateResGigaDevice32 = UpdateGigaDevice32(commonLenFiles, ref offsetPercentDiagram);

                        // The GigaDevice step succeeds only on UR_UPD_GD_SUCESS.
                        if (updateResGigaDevice32 != (int)ResUpdateSoftware.UpdateResult.UR_UPD_GD_SUCESS)
                        {
                            resUpdateSoftware.IsErr = true;
                            resUpdateSoftware.IsErrGd = true;
                        }
                        else
                        {
                            Files[i].IsNeedUpdate = false;
                        }
                        resUpdateSoftware.CodeErrGD = updateResGigaDevice32;
                    }

       

                }

            }
           
            arg.Result = resUpdateSoftware;
        }

        /// <summary>
        /// Forwards each reported percentage to the view's progress display.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            (userControl as IrisBaseView).UpdatePercent(e.ProgressPercentage);
           }

        /// <summary>
        /// Marks the run as finished and sets IsReconnectDevice so that the next UpdateData reloads
        /// settings. It hides and resets the progress bar, then shows the outcome.
        /// </summary>
        private void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {
            isStartUpdate = false;
            IsReconnectDevice = true;

            if (parent.DeviceData.AddrMb != 249)
            {
                parent.IsPauseThreadUpdate = false;
            }
            (userControl as IrisBaseView).PbCollapsed();
            (userControl as IrisBaseView).UpdatePercent(0);

            try
            {
                // When DoWork throws, BackgroundWorker stores the exception in e.Error and reading
                // e.Result throws, so the catch below shows the exception message.
                var resUpd = (ResUpdateSoftware)e.Result;
                if (resUpd.IsErr == true)
                {
                    // If either code is STOP_THREAD_CODE, the cancel came from the user (a stop
                    // or a declined password) and no error box is shown. This also hides the other module's error code.
                    if ((resUpd.CodeErrEsp32 != STOP_THREAD_CODE) && (resUpd.CodeErrGD != STOP_THREAD_CODE))
                    {
                        MessageWindow.ShowDialogMessage("Не удалось выполнить обновление "
                        + (resUpd.IsErrGd ? "\nКод ошибки GD = " + resUpd.CodeErrGD : "")
                        + (resUpd.IsErrEsp32 ? "\nКод ошибки ESP32 = " + resUpd.CodeErrEsp32 : ""),
                        "Предупреждение");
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
        /// Sends the device restart command through the memory map.
        /// </summary>
        public void TestReload()
        {
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).RestartDevice();
        }
        /// <summary>
        /// Supplies DeviceData.AddrMb, IsPauseThreadUpdate and ReconectDevice for the update flow.
        /// </summary>
        BaseIrisModelView parent;
        public void SetParent(BaseIrisModelView irisModel)
        { 
            parent = irisModel;
        }
    }
}
