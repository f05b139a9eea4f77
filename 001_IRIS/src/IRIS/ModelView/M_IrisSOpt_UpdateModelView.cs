/*
 * Drives firmware updates of a device over Modbus for a settings page. Files holds four
 * FirmwareInfo_Model entries addressed by UPD_FILE_IDX. UpdateSettings and UpdateData fill in
 * current versions from the device memory map, and UpdateSettingsNewFiles and SelectFileForUpdate
 * choose new image files. UpdateFiles starts a BackgroundWorker whose DoWork uploads each flagged
 * image in a fixed order through UpdateGigaDevice32, UpdateEsp32 and UpdateEthBp, reporting
 * progress to the page through worker_ProgressChanged. completeWork then clears isStartUpdate,
 * sets IsReconnectDevice and shows the outcome; SetMv, SetParent and userControl must be set
 * first, since the update path calls modelView, parent and the page view.
 */
using IRIS.Controls;
using IRIS.Helpers;
using IRIS.Model;
using Modbus;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace IRIS.ModelView
{
    public class M_IrisSopt_UpdateModelView : IRIS.Model.Notifier
    {
        /// <summary>
        /// Set to true by completeWork after each update run; the next UpdateData then calls
        /// UpdateSettings(false), which rereads versions and slots and sets this back to false.
        /// </summary>
        public bool IsReconnectDevice = false;
        /// <summary>
        /// True from the start of DoWork until completeWork runs; while it is true, UpdateFiles
        /// will not start a second worker and UpdateData leaves ButtonUpdateEnabled unchanged.
        /// </summary>
        private bool  isStartUpdate = false;
        /// <summary>
        /// Set by SetMv; UpdateEsp32 and UpdateEthBp call its checkedPass, and UpdateFiles and
        /// UpdateFilesOffline read its BLE off-time setting M6.TimeBtMin.
        /// </summary>
        private ModelView.IrisSopt.IrisSoptModelView modelView;
        /// <summary>
        /// Polled before every block by the three upload methods; when true, the running upload
        /// ends with STOP_THREAD_CODE. UpdateFiles resets it to false before starting a worker, so
        /// a stop set during one run does not carry into the next.
        /// </summary>
        public bool ShouldStopUpdateThreads;
        /// <summary>
        /// A new worker is created by every UpdateFiles call; the upload methods report progress
        /// through it, so they can only run inside its DoWork.
        /// </summary>
        private System.ComponentModel.BackgroundWorker TaskSaveJournal;

        public delegate bool dEvent(int percent);

        public event dEvent EventUpdateProgressBar;

        /// <summary>
        /// Must be an IrisSoptView, because UpdateFiles, worker_ProgressChanged and completeWork
        /// cast it to that type to show, update and hide the progress bar.
        /// </summary>
        public Page userControl { get; set; }
        public void SetMv(ModelView.IrisSopt.IrisSoptModelView modelView_)
        {
            this.modelView = modelView_;
        }
        /// <summary>
        /// UpdateData sets this from whether any entry in Files has IsNeedUpdate set.
        /// </summary>
        public bool ButtonUpdateEnabled
        {
            get
            {
                return this.ButtonUpdateEnabled_;
            }
            set
            {
                this.ButtonUpdateEnabled_ = value;
                NotifyPropertyChangedNew("ButtonUpdateEnabled");
            }
        }

        private bool ButtonUpdateEnabled_ = true;

        /// <summary>
        /// Backing list behind Files; it is public as well, so assigning Files_ directly raises no
        /// change notification.
        /// </summary>
        public ObservableCollection<FirmwareInfo_Model> Files_ { get; set; } = new ObservableCollection<FirmwareInfo_Model>();

        private bool hasEthBackPack = false;
        /// <summary>
        /// Set by UpdateData from the device; DoWork runs the ETH backpack stage only when this is
        /// true, and completeWork adds the backpack error line only when this is true.
        /// </summary>
        public bool HasEthBackPack
        {
            get
            {
                return hasEthBackPack;
            }
            set
            {
                this.hasEthBackPack = value;
                NotifyPropertyChangedNew("HasEthBackPack");
            }
        }
        private bool hasEth2BackPack = false;
        /// <summary>
        /// Counterpart for the ETHx2 backpack; UpdateData never sets both flags to true.
        /// </summary>
        public bool HasEth2BackPack
        {
            get
            {
                return hasEth2BackPack;
            }
            set
            {
                this.hasEth2BackPack = value;
                NotifyPropertyChangedNew("HasEth2BackPack");
            }
        }
        /// <summary>
        /// Entries are addressed by position through UPD_FILE_IDX, so the add order in the
        /// constructor must match the enum values.
        /// </summary>
        public ObservableCollection<FirmwareInfo_Model> Files
        {
            get
            {
                return this.Files_;
            }
            set
            {
                this.Files_ = value;
                NotifyPropertyChangedNew("Files");
            }
        }

        /// <summary>
        /// Values run from 0 to 3 with no gaps, one for each of the four entries the constructor
        /// adds.
        /// </summary>
        enum UPD_FILE_IDX
        {
            UPD_FILE_ESP = 0,
            UPD_FILE_GD = 1,
            UPD_FILE_ESP_BP = 2,
            UPD_FILE_ETHx2_BP = 3,
        } //нумератор для обращения к определённым файлам для обновления, должен быть в 1-м на 1-й позиции, они зпихиду в список Files

        /// <summary>
        /// In each entry, StrIdenteficationFirmware is the name prefix checked by
        /// UpdateSettingsNewFiles and SelectFileForUpdate, FileFormat feeds the open-dialog filter,
        /// and UpdDevicePath is the remote file name passed to OpenFile.
        /// </summary>
        public M_IrisSopt_UpdateModelView()
        {
            Files.Add(new IRIS.Model.FirmwareInfo_Model { FileFormat = "*.enc", Name = "Основной модуль", StrIdenteficationFirmware = "isopt", UpdDevicePath = "/u/isopt.enc"});
            Files.Add(new IRIS.Model.FirmwareInfo_Model { FileFormat = "*.bin", Name = "Модуль индикации", StrIdenteficationFirmware = "gd", UpdDevicePath = "/s/gd.bin" });
            Files.Add(new IRIS.Model.FirmwareInfo_Model { FileFormat = "*.enc", Name = "Рюкзак ETH", StrIdenteficationFirmware = "bpeth", UpdDevicePath = "/u/bpeth.enc" });
            Files.Add(new IRIS.Model.FirmwareInfo_Model { FileFormat = "*.enc", Name = "Рюкзак ETHx2", StrIdenteficationFirmware = "ibpeth", UpdDevicePath = "ibpeth.enc" });
        }

        /// <summary>
        /// Online, reads the current versions into the entries and sets IdxSoftware to the slot
        /// opposite the reported one (slot 0 gives 1, any other value gives 0). It then rescans the
        /// Software folder and clears IsReconnectDevice. Offline, it marks every entry as version 1
        /// and as needing an update. Both branches return true.
        /// </summary>
        public bool UpdateSettings(bool isOffline)
        {
            if (!isOffline)
            {


                int currSwEsp = Global.modbusClient.GetMemMap().GetVersionPORev();
                Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].CurrentVershion = currSwEsp;
                Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IdxSoftware = (Global.modbusClient.GetMemMap().GetFirmWareSlot() == 0) ? 1 : 0;
                

                int currSwGd = Global.modbusClient.GetMemMap().GetVersionBLERev();
                Files[(int)UPD_FILE_IDX.UPD_FILE_GD].CurrentVershion = currSwGd;

                int verBp = Global.modbusClient.GetMemMap().GetEthBackpackSoftwareRevision();
                Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].CurrentVershion = verBp;
                Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].IdxSoftware = (Global.modbusClient.GetMemMap().GetEthBackpackSoftwareSlot() == 0) ? 1 : 0;

                // The ETHx2 entry has no revision read of its own, so it takes the ETH backpack
                // revision.
                Files[(int)UPD_FILE_IDX.UPD_FILE_ETHx2_BP].CurrentVershion = Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].CurrentVershion;

                UpdateSettingsNewFiles();
                IsReconnectDevice = false;
            }
            else
            {
                foreach (var f in Files)
                {
                    f.CurrentVershion = 1;
                    f.IsNeedUpdate = true;
                }
            }
            return true;
        }
        /// <summary>
        /// For each entry, picks from the Software folder beside the running assembly the file
        /// whose name, without extension, starts with the entry's prefix. When several files match,
        /// it keeps the one that VersionHelper.CompareFwVersion ranks highest; because the test is
        /// &gt;= 0, an equal version read later in the listing replaces the earlier one.
        /// </summary>
        public void UpdateSettingsNewFiles()
        {
            //обнуляю PathToNewFIle у файлов, что бы под "Прошивка" при переходе между устройствами новые файлы устанавливались
            for (int i = 0; i < Files.Count; i++)
            {
                Files[i].PathToNewFIle = "";
            }
            // The folder is a subfolder named Software in the directory of the executing assembly.
            string path_soft = Directory.GetParent(Assembly.GetExecutingAssembly().Location)?.ToString() + "\\Software";
            if (Directory.Exists(path_soft))
            {
                // Every file in the folder is considered, whatever its extension.
                string[] dirs = Directory.GetFiles(path_soft);
                foreach (var dir in dirs)
                {
                    string fileName = Path.GetFileNameWithoutExtension(dir);
                    for (int i = 0; i < Files.Count; i++)
                    {
                        // Each file is tested against every entry, so it is taken by every entry
                        // whose prefix its name starts with.
                        if (fileName.StartsWith(Files[i].StrIdenteficationFirmware))
                        {
                            if (VersionHelper.CompareFwVersion(dir, Files[i].PathToNewFIle) >= 0)
                            {
                                Files[i].PathToNewFIle = dir;
                            }
                        }
                    }
                }
                // Raised once after the scan, and only when the folder exists.
                NotifyPropertyChanged("Files");
            }
        }

        
        /// <summary>
        /// Periodic refresh that detects the backpack type, rereads the current versions, reruns
        /// UpdateSettings after an update run and sets ButtonUpdateEnabled. It returns false when
        /// the main module revision reads 0; in that case the backpack flags may already have
        /// changed, but no version is stored.
        /// </summary>
        public bool UpdateData()
        {
            //определяю есть ли в плате рюкзак ETH
            bool isEnab = false;
            // If GetEthBackpackAuto returns false, or ethInfo is null, both backpack flags keep
            // their previous values.
            if (Global.modbusClient.GetMemMap().GetEthBackpackAuto(ref isEnab))
            {
                if (isEnab)
                {
                    MMBaseDevice.EthBpInfo ethInfo = Global.modbusClient.GetMemMap().GetEthDiag();
                    if (ethInfo != null)
                    {
                        // For example, Version[0] = 2 gives HasEthBackPack false and
                        // HasEth2BackPack true, while Version[0] = 1 gives the reverse.
                        if (ethInfo.Version[0] >= 2)//х2 рюкзак
                        {
                            HasEthBackPack = false;
                            HasEth2BackPack = HasEthBackPack ? false : true;
                        }
                        else//обычный
                        {
                            HasEthBackPack = true;
                            HasEth2BackPack = HasEthBackPack? false : true;
                        }
                    }
                }
                else
                {
                    HasEthBackPack = false;
                    HasEth2BackPack = false;

                    //при отсутсвии ЕТХ пакета не обновлять их прошивки
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].IsNeedUpdate = false;
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ETHx2_BP].IsNeedUpdate = false;
                }
            }

            int currSwEsp = Global.modbusClient.GetMemMap().GetVersionPORev();
            // A zero revision is treated as a failed read, so the display and backpack versions
            // below are left untouched.
            if (currSwEsp == 0) return false;
            Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].CurrentVershion = currSwEsp;

            int currSwGd = Global.modbusClient.GetMemMap().GetVersionBLERev();
            Files[(int)UPD_FILE_IDX.UPD_FILE_GD].CurrentVershion = currSwGd;

            int verBp = Global.modbusClient.GetMemMap().GetEthBackpackSoftwareRevision();
            Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].CurrentVershion = verBp;
            Files[(int)UPD_FILE_IDX.UPD_FILE_ETHx2_BP].CurrentVershion = Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].CurrentVershion;

            // completeWork sets this flag, so the first poll after an update run rereads the slots
            // and rescans the firmware folder.
            if (IsReconnectDevice)
            {
                if (!UpdateSettings(false)) return false;
            }


            // Skipped while a worker runs, so the button state does not change in the middle of an
            // update.
            if (!isStartUpdate)
            {
                bool isNeedUpdSw = false;
                foreach (FirmwareInfo_Model fm in Files)
                {
                    if (fm.IsNeedUpdate) isNeedUpdSw = true;
                }
                ButtonUpdateEnabled = isNeedUpdSw; //актиная кнопка "Обновить" только когда есть что будет обновляться
            }
            

            return true;
        }

        /// <summary>
        /// v is a UPD_FILE_IDX position in Files. FilterIndex is 1-based, so 2 preselects the
        /// Software filter. The method returns false when the dialog is cancelled or the name check
        /// fails; on success it stores the path and flags the entry for update.
        /// </summary>
        public bool SelectFileForUpdate(int v)
        {


            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            // For the display entry this yields "All files (*.*)|*.*|Software (*.bin)|*.bin".
            openFileDialog1.Filter = "All files (*.*)|*.*|Software (" + Files[v].FileFormat + ")|" + Files[v].FileFormat;
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string temp = openFileDialog1.FileName;
                string s = Files[v].StrIdenteficationFirmware;
                // The check runs on the full path, so the identification string may sit in a
                // folder name rather than in the file name itself.
                if (temp.IndexOf(s) < 0)
                {
                    System.Windows.MessageBox.Show("Некорректный файл прошивки, имя прошивки должно начинаться с " + s);
                    return false;
                }

                Files[v].PathToNewFIle = openFileDialog1.FileName;
                Files[v].IsNeedUpdate = true;
                return true;
                

            }
            return false;
        }

        /// <summary>
        /// The shared code for a user stop or a declined password. completeWork suppresses the error
        /// dialog when the main or display module result equals this code.
        /// </summary>
        public static int STOP_THREAD_CODE = -4;

        

        /// <summary>
        /// return 
        /// 1) код результата обновления, прочитанный из устройства
        /// 2) "-1" если при передаче блока из файл произошла ошибка, 
        /// 3) "-2" если произошло исключение при открытии файла или при передаче порцией, 
        /// 4) "-4" если при передачи файла была нажата клавиша закрытия вкладки
        /// </summary>
        private int UpdateGigaDevice32(UInt64 commonLenFiles, ref int offsetPercent)
        {
            // Uploads the display module image; the value read back from the result register is
            // returned unchanged, and DoWork counts only 1 as success.
            int result = 0;
            Stream fileWithNewSofwareGd;
            // The stream is opened before the try block, so a missing or locked file throws out of
            // this method into DoWork instead of returning -2.
            fileWithNewSofwareGd = new FileStream(Files[(int)UPD_FILE_IDX.UPD_FILE_GD].PathToNewFIle, FileMode.Open, FileAccess.Read); //file of a new software for IrisSopt                                                                                                                      
            try
            {
                // A null reply is treated as a failed open; a non-null reply supplies, in element
                // 0, the device file handle used by SetBlockFile and CloseFile.
                var response = Global.modbusClient.GetMemMap().OpenFile(0, Files[(int)UPD_FILE_IDX.UPD_FILE_GD].UpdDevicePath,false, 5000);
                byte[] blockFileData;
                int cntL;                                            //offset pointer of reading from file
                int res; //result of reading                         //offset pointer of transfering into device
                UInt64 fullReadCnt = 0;                              //amount of all reading data
                // Data is sent in 235-byte blocks, and the last block sends only the bytes
                // actually read; for example, a 1000-byte file goes as four blocks of 235 at
                // offsets 0, 235, 470 and 705, then one block of 60 at offset 940.
                blockFileData = new Byte[235];
                cntL = 0;
                // old is this file's share of all flagged bytes as a percentage; for example, a
                // 600000-byte image out of a 1000000-byte total gives 60.
                int old = (int)((UInt64)(fileWithNewSofwareGd.Length * 100) / commonLenFiles); //Коэфициэнт, дла прибавления к процентам
                int tempPr = 0;
                while (cntL < fileWithNewSofwareGd.Length)
                {
                    if (ShouldStopUpdateThreads)
                    {
                        fileWithNewSofwareGd.Close();
                        return STOP_THREAD_CODE;
                    }
                    // The upload is shown at half of tempPr, so the transfer fills the first half
                    // of this file's share of the bar and the wait after flashing fills the rest.
                    tempPr = (int)(fullReadCnt * 100 / commonLenFiles);
                    TaskSaveJournal.ReportProgress(offsetPercent + tempPr/2);  //Обновляю прогресс бар
                    res = fileWithNewSofwareGd.Read(blockFileData, 0, 235);
                    int numberOfAttempsFOr_SetBlockFile;
                    numberOfAttempsFOr_SetBlockFile = 10;
                    // Up to ten attempts per block. After a failed open, each attempt reopens
                    // instead of writing, and a successful reopen lets the next attempt write; if
                    // the tenth attempt still has no confirmed write, the method returns -1.
                    for (int i = 1; i <= numberOfAttempsFOr_SetBlockFile; i++)
                    {
                        if (response != null)
                        {
                            // A null reply means the block was not accepted, so it is resent at
                            // the same offset from the same buffer.
                            var resp = Global.modbusClient.GetMemMap().SetBlockFile(response[0], cntL, blockFileData, res, false);
                            if (resp != null)
                            {
                                break;

                            }
                            if (i == numberOfAttempsFOr_SetBlockFile)
                            {
                                //произошла ошибка при попытки передать порцию файла (все попытки передать были не успешны)
                                fileWithNewSofwareGd.Close();
                                return -1;
                            }

                        }
                        else
                        {
                            response = Global.modbusClient.GetMemMap().OpenFile(0, Files[(int)UPD_FILE_IDX.UPD_FILE_GD].UpdDevicePath, false, 5000);
                            if (i == numberOfAttempsFOr_SetBlockFile)
                            {
                                fileWithNewSofwareGd.Close();
                                return -1;
                            }
                        }
                    }

                    // Offsets advance by the bytes actually read, so the device offset always
                    // equals the local file position.
                    cntL += res;
                    fullReadCnt += (UInt64)res;
                }
                // The device file is closed only after the whole image is sent, and before
                // UpdatePOStm is issued.
                Global.modbusClient.GetMemMap().CloseFile(response[0], false);
                fileWithNewSofwareGd.Close();

                Global.modbusClient.GetMemMap().UpdatePOStm();
                int prLast = tempPr;
                // Fixed wait of 300 steps of 100 ms, about 30 seconds; for example, with tempPr =
                // 40 and old = 60, step 150 shows (40 + 9000 / 300) / 2 = 35 above offsetPercent.
                for (int j = 0; j < 300; j++)
                {
                    prLast = (tempPr + j * old / 300) / 2;
                    TaskSaveJournal.ReportProgress(offsetPercent + prLast);
                    Thread.Sleep(100);
                }


                parent.ReconectDevice(); // Надо дожидаться когда устройство перегрузиться, !!!! 

                result = Global.modbusClient.GetMemMap().GetResUpdateGD(); // читаем регистр с ошибками обновления. Можно прочитать любой регистр только не GetId()

            }
            catch (Exception ex)
            {
                // Any exception from the device calls, the wait, the reconnect or the result read
                // ends here: the stream is closed and -2 is returned.
                fileWithNewSofwareGd.Close();
                return -2; //- произошло исклчение при закрытии файла, или во время передачи порции
            }

            return result; //уходим с кодом возврата
        }
        

        /// <summary>
        /// Parses decimal text, or hex text after a 0x or 0X prefix, into val, and returns false
        /// with val set to 0 on failure. For example, "0x1F" and "31" both give 31, while "0x"
        /// fails because nothing follows the prefix. Decimal parsing uses the current culture.
        /// </summary>
        private bool convertStrToUint16_DecOrHex(string strVal, out UInt16 val)
        {
            UInt16 tempUInt16;
            string beg = (strVal.Length > 1) ? strVal.Substring(0, 2) : "";
            bool isOk = false;
            if ((beg == "0x") || (beg == "0X"))
            {
                string a = strVal.Substring(2);
                isOk = UInt16.TryParse(a, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out tempUInt16);
            }
            else
            {
                isOk = UInt16.TryParse(strVal, out tempUInt16);
            }

            val = tempUInt16;
            return isOk;
        }

        /// <summary>
        /// Same rule with the 32-bit range: "0xFFFFFFFF" gives 4294967295, and "0x100000000" fails
        /// on overflow.
        /// </summary>
        private bool convertStrToUint32_DecOrHex(string strVal, out UInt32 val)
        {
            UInt32 tempUInt32;
            string beg = (strVal.Length > 1) ? strVal.Substring(0, 2) : "";
            bool isOk = false;
            if ((beg == "0x") || (beg == "0X"))
            {
                string a = strVal.Substring(2);
                isOk = UInt32.TryParse(a, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out tempUInt32);
            }
            else
            {
                isOk = UInt32.TryParse(strVal, out tempUInt32);
            }

            val = tempUInt32;
            return isOk;
        }

        


        /// <summary>
        /// Settings for one block transfer: Modbus address, local and remote file names, chunk size
        /// in bytes, open and read/write timeouts in milliseconds, and retry count. SetBgContext
        /// overwrites every default.
        /// </summary>
        private class BgContext
        {
            public UInt16 mbAddr = 1;

            public String LocalFileName = "";
            public String RemoteFileName = "";

            /// <summary>
            /// As a Byte this field can hold 0 to 255; SetBgContext keeps it within 1 to 243.
            /// </summary>
            public Byte chunkSize = 240;
            public UInt32 openTimeoutMs = 10000;
            public UInt32 rwTimeoutMs = 200;
            public UInt32 retryCount = 5;
        }

        /// <summary>
        /// Copies the arguments into a new context. chunkSize is set to 243 instead of coming from
        /// an argument, and any value outside 1 to 243 is reset to 243.
        /// </summary>
        private BgContext SetBgContext(String localFileName, String remoteFileName, UInt16 mbAddr, UInt32 openTimeoutMs, UInt32 rwTimeoutMs, UInt32 retryCount)
        {
            BgContext ctx = new BgContext();
            ctx.LocalFileName = localFileName;
            ctx.RemoteFileName = remoteFileName;
            ctx.chunkSize = 243;
            ctx.openTimeoutMs = openTimeoutMs;
            ctx.rwTimeoutMs = rwTimeoutMs;
            ctx.retryCount = retryCount;
            ctx.mbAddr = mbAddr;
            if ((ctx.chunkSize < 1) || (ctx.chunkSize > 243))
            {
                ctx.chunkSize = 243;
            }

            return ctx;
        }
        

        /// <summary>
        /// возвращаемые коды при обновлении ESP32
        /// "0" если процесс не закончен, 
        /// "1" если успешно 
        /// "-1" если не удалось записать порцию в файл на устройстве,
        /// "-2" если произошло исключение,
        /// "-4" нажата клавиша Stop или не подтверждён пароль
        /// </summary>
        private int UpdateEsp32(UInt64 commonLenFiles, ref int offsetPercent)
        {
            // Uploads the main module file. If the device reports result 0, 1 or 2 and checkedPass
            // succeeds, it starts the reflash and reconnects; if checkedPass declines, it returns
            // STOP_THREAD_CODE, as for a stop.
            int result = 0;
            // As in the display upload, the stream is opened outside the try block, so a failure
            // to open it reaches DoWork as an exception.
            Stream fileWitNewSofwareEsp = new FileStream(Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].PathToNewFIle, FileMode.Open, FileAccess.Read); //file of a new software for IrisSopt
            try
            {
                // The open uses a timeout argument of 10000, double the display module's 5000.
                var response = Global.modbusClient.GetMemMap().OpenFile(0, Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].UpdDevicePath, false, 10000);
                byte[] blockFileData;
                int cntL;                                            //offset pointer of reading from file
                int res; //result of reading                         //offset pointer of transfering into device
                UInt64 fullReadCnt = 0;                              //amount of all reading data
                blockFileData = new Byte[235];
                cntL = 0;
                double tempDoubleEsp = Convert.ToDouble(fileWitNewSofwareEsp.Length);
                while (cntL < fileWitNewSofwareEsp.Length)
                {
                    if (ShouldStopUpdateThreads)
                    {
                        fileWitNewSofwareEsp.Close();
                        return STOP_THREAD_CODE;
                    }
                    // Progress is offsetPercent plus this file's bytes sent so far as a percentage
                    // of all flagged bytes, without the halving used for the display module; for
                    // example, 300000 of 1000000 bytes adds 30.
                    TaskSaveJournal.ReportProgress(offsetPercent + (int)(fullReadCnt * 100 / commonLenFiles));  //Обновляю прогресс бар
                    res = fileWitNewSofwareEsp.Read(blockFileData, 0, 235);
                    int numberOfAttempsFOr_SetBlockFile;
                    numberOfAttempsFOr_SetBlockFile = 10;
                    // Same ten-attempt scheme as the display upload: a null open reply is retried
                    // by reopening, a null write reply by resending, and the tenth failure returns
                    // -1.
                    for (int i = 1; i <= numberOfAttempsFOr_SetBlockFile; i++)
                    {
                        if (response != null)
                        {
                            var resp = Global.modbusClient.GetMemMap().SetBlockFile(response[0], cntL, blockFileData, res, false);
                            if (resp != null)
                            {
                                break;
                            }
                            if (i == numberOfAttempsFOr_SetBlockFile)
                            {
                                //произошла ошибка при попытки передать порцию файла (все попытки передать были не успешны)
                                fileWitNewSofwareEsp.Close();
                                return -1;
                            }
                        }
                        else
                        {
                            response = Global.modbusClient.GetMemMap().OpenFile(0, Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].UpdDevicePath, false, 10000);
                            if (i == numberOfAttempsFOr_SetBlockFile)
                            {
                                fileWitNewSofwareEsp.Close();
                                return -1;
                            }
                        }
                    }
                    cntL += res;
                    fullReadCnt += (UInt64)res;
                }
                
                // offsetPercent advances by this file's whole share, so a later backpack upload
                // starts its bar after it; for 400000 of 1000000 bytes it grows by 40.
                offsetPercent += (int)(fullReadCnt * 100 / commonLenFiles);
           
                Global.modbusClient.GetMemMap().CloseFile(response[0], false);
                fileWitNewSofwareEsp.Close();


                Thread.Sleep(7000);                                                                             // Надо дожидаться когда устройство перегрузиться, !!!! 
                result = Global.modbusClient.GetMemMap().GetResUpdateEsp32(); // читаем регистр с ошибками обновления. Можно прочитать любой регистр только не GetId()

                if ((result == 2) || (result == 1) || (result == (int)0))
                {
                    // checkedPass runs on the worker thread; if it is declined, UpdatePOEsp and
                    // the reconnect are skipped.
                    if (modelView.checkedPass())
                    {
                        // After UpdatePOEsp, the method waits 7000 ms and reconnects through
                        // parent, then returns the result read earlier.
                        Global.modbusClient.GetMemMap().UpdatePOEsp();
                        Thread.Sleep(7000);                                                                             // Надо дожидаться когда устройство перегрузиться, !!!! 
                        parent.ReconectDevice();
                    }
                    else
                    {
                        result = STOP_THREAD_CODE;
                    }
                }






            }
            catch(Exception ex)
            {
                // Exceptions from checkedPass or the reconnect also end here as -2.
                fileWitNewSofwareEsp.Close();
                return -2; //- произошло исключение
            }

            return result;
        }

        /// <summary>
        /// возвращаемые коды при обновлении рюкзака   
        /// "0" если процесс не закончен, 
        /// "1" если успешно 
        /// "-1" если не удалось записать порцию в файл на устройстве,
        /// "-2" если произошло исключение,
        /// -4 остановка процесса обновления или не подтверждён пароль
        /// </summary>
        private int UpdateEthBp(UInt64 commonLenFiles, ref int offsetPercent, int idxInFiles = (int)UPD_FILE_IDX.UPD_FILE_ESP_BP)
        {
            // Unlike the other uploads, failures here set result and fall through instead of
            // returning, so once the try block is entered, backpack access and the board's Modbus
            // address are restored on every outcome. result also acts as the loop's continue
            // condition while it stays 0.
            int result = 0;
            

            // The board's current Modbus address is saved so it can be restored at the end.
            var addr_ = Global.modbusClient.GetMemMap().modbusTransport.AddrMb;

            // Opened before the access switch and the address change, so a file error leaves the
            // connection as it was.
            Stream fileWithNewSofwareEspBp = new FileStream(Files[idxInFiles].PathToNewFIle, FileMode.Open, FileAccess.Read);    //file of a new software for backpack
            Global.modbusClient.GetMemMap().SetEthBackpackAccess(true);//отключаю рюкзак от платы
            Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(247u); //Прямо коснуться рюкзака и установить ему правильный адрес

            var rp = Global.modbusClient.GetMemMap().GetId();//создаю запрос к рюкзаку, что бы он ответил и стали акторрные команды по обновлению разрешены
            
            Global.modbusClient.GetMemMap().SetAccessAll(false);//запрещаю все актрные запросы, что бы плата разрешала только обновлять рюкзак


            try
            { 
                // idxInFiles selects the ETH entry (the default) or the ETHx2 entry; only the file
                // paths and the waits after the upload depend on it.
                var response = Global.modbusClient.GetMemMap().OpenFile(0, Files[idxInFiles].UpdDevicePath, false, 10000);
                byte[] blockFileData;
                int cntL;                                            //offset pointer of reading from file
                int res; //result of reading                         //offset pointer of transfering into device
                UInt64 fullReadCnt = 0;                              //amount of all reading data
                blockFileData = new Byte[235];
                cntL = 0;
                double tempDoubleEthBp = Convert.ToDouble(fileWithNewSofwareEspBp.Length);
                while (cntL < fileWithNewSofwareEspBp.Length && (result == 0))
                {
                    if (ShouldStopUpdateThreads)
                    {
                        fileWithNewSofwareEspBp.Close();
                        result = STOP_THREAD_CODE;
                        // After this break, the method still closes the remote handle and restores
                        // the board connection, and the result == 0 test below skips the result
                        // read.
                        break;
                    }
                    TaskSaveJournal.ReportProgress(offsetPercent + (int)(fullReadCnt * 100 / commonLenFiles));  //Обновляю прогресс бар
                    res = fileWithNewSofwareEspBp.Read(blockFileData, 0, 235);
                    int numberOfAttempsFOr_SetBlockFile;
                    numberOfAttempsFOr_SetBlockFile = 10;
                    // A failure breaks only this retry loop; cntL still advances once more before
                    // the while test sees the nonzero result.
                    for (int i = 1; i <= numberOfAttempsFOr_SetBlockFile; i++)
                    {
                        if (response != null)
                        {
                            var resp = Global.modbusClient.GetMemMap().SetBlockFile(response[0], cntL, blockFileData, res, false);
                            if (resp != null)
                            {
                                break;
                            }
                            if (i == numberOfAttempsFOr_SetBlockFile)
                            {
                                //произошла ошибка при попытки передать порцию файла (все попытки передать были не успешны)
                                fileWithNewSofwareEspBp.Close();
                                result = -1;
                                break;
                            }
                        }
                        else
                        {
                            response = Global.modbusClient.GetMemMap().OpenFile(0, Files[idxInFiles].UpdDevicePath, false, 10000);
                            if (i == numberOfAttempsFOr_SetBlockFile)
                            {
                                fileWithNewSofwareEspBp.Close();
                                result = -1;
                                break;
                            }
                        }
                    }
                    cntL += res;
                    fullReadCnt += (UInt64)res;
                }
                // offsetPercent grows by the bytes actually read even after a stop or failure.
                offsetPercent += (int)(fullReadCnt * 100 / commonLenFiles);
                
                Global.modbusClient.GetMemMap().CloseFile(response[0], false);
                fileWithNewSofwareEspBp.Close();

                // The result register is read only when every block went through.
                if (result == 0)
                {
                    // Only the ETH backpack waits 7000 ms before the read; for ETHx2 the read
                    // follows immediately.
                    if(idxInFiles == (int)UPD_FILE_IDX.UPD_FILE_ESP_BP)
                        Thread.Sleep(7000);                                                                             // Надо дожидаться когда устройство перегрузиться, !!!! 
                    result = Global.modbusClient.GetMemMap().GetResUpdateEsp32(); // читаем регистр с ошибками обновления. Можно прочитать любой регистр только не GetId()

                    if ((result == 2) || (result == 1) || (result == (int)0))
                    {
                        if (modelView.checkedPass())
                        {
                            Global.modbusClient.GetMemMap().UpdatePOEsp();
                            Thread.Sleep(7000);
                            // For ETHx2 there is an extra 8000 ms wait and result is forced to 1,
                            // so DoWork counts it as success whatever the register returned.
                            if (idxInFiles == (int)UPD_FILE_IDX.UPD_FILE_ETHx2_BP)
                            {
                                Thread.Sleep(8000);
                                result = 1;
                            }
                        }
                        else
                        {
                            result = STOP_THREAD_CODE;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                fileWithNewSofwareEspBp.Close();
                result = -2;
            }




            Global.modbusClient.GetMemMap().SetEthBackpackAccess(false);//включаю рюкзак в плату
            Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(addr_);//прошу плату вновь ответить на все запросы
            var rps = Global.modbusClient.GetMemMap().GetId();//и когда плата ответит ей, то бы отвечала на все запросы.

            return result;
        }

        /// <summary>
        /// Offline path that makes no Modbus call. It shows the BLE off-time warning when the
        /// setting is above 0 and below 5 and the parent address is not 249. It then shows a
        /// success message, copies NewVershion into CurrentVershion for every entry and clears
        /// every IsNeedUpdate flag.
        /// </summary>
        public void UpdateFilesOffline()
        {

            if (modelView.M6.TimeBtMin.Value > 0 && modelView.M6.TimeBtMin.Value < 5 && parent.DeviceData.AddrMb != 249)
            {
                MessageWindow.ShowDialogMessageYesNo("Для коректного обновления убедитесь что уставка \"Вермя отлючения BLE\" больше 5 или равна 0. \nПродолжить обновление?", "Предупреждение");
            }

            string strRes = "Обновление успешно завершено";
            // Read before the loop below clears IsNeedUpdate, since the restart note depends on
            // it.
            if(Files[(int)UPD_FILE_IDX.UPD_FILE_GD].IsNeedUpdate)
            {
                strRes += "\nДля завершения обновления, перезапустите устройство!";
            }

            MessageWindow.ShowDialogMessage(strRes, "Предупреждение");
            for (int i = 0; i < this.Files.Count; i++)
            {
                Files[i].CurrentVershion = Files[i].NewVershion;
                Files[i].IsNeedUpdate = false;
            }
        }
        /// <summary>
        /// Runs on the calling thread. It switches BLE on unless the parent address is 248 or 249,
        /// asks about the BLE off-time setting and waits 2 s. If a worker is already running or the
        /// user declined, it stops there; otherwise it shows the progress bar, clears the stop
        /// flag, wires a new BackgroundWorker to DoWork, worker_ProgressChanged and completeWork,
        /// sets parent.IsPauseThreadUpdate and starts the worker.
        /// </summary>
        public void UpdateFiles()
        {

            //закрыть плату в BL, так как файл надо прочитать, что бы его открыть после полного обновления.
            if(parent.DeviceData.AddrMb != 248 && parent.DeviceData.AddrMb != 249)
            {
                Global.modbusClient.GetMemMap().OnBle();
            }

            bool isContinue = true;
            if (modelView.M6.TimeBtMin.Value > 0 && modelView.M6.TimeBtMin.Value < 5 && parent.DeviceData.AddrMb != 249)
            {
                isContinue = MessageWindow.ShowDialogMessageYesNo("Для коректного обновления убедитесь что уставка \"Вермя отлючения BLE\" больше 5 или равна 0. \nПродолжить обновление?", "Предупреждение");
            }

            System.Threading.Thread.Sleep(2000); //Надлать сколько отправляешь и вход Ждёшь последний байт,. и дождать завершение отправки и проверки последнего байта

            

            // OnBle and the 2 s wait have already run even when this returns early.
            if (isStartUpdate || !isContinue) return;//если поток еще не остановлен, то не делаем новый

            

            ((IrisSoptView)userControl).PbVisible();
            ShouldStopUpdateThreads = false;
            //запуск фонового потока, который будет записывать всё в устройство
            TaskSaveJournal = new System.ComponentModel.BackgroundWorker();
            // Must be true, otherwise ReportProgress inside the upload methods throws
            // InvalidOperationException.
            TaskSaveJournal.WorkerReportsProgress = true;
            TaskSaveJournal.WorkerSupportsCancellation = true;
            TaskSaveJournal.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWork);
            TaskSaveJournal.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
            // When RunWorkerAsync is called from the WPF UI thread, ProgressChanged and
            // RunWorkerCompleted are raised back on that thread, which lets their handlers touch
            // the view.
            TaskSaveJournal.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(completeWork);
            // Set before the worker starts; completeWork clears it again unless the address is
            // 249.
            parent.IsPauseThreadUpdate = true;

            Thread.Sleep(100); //нверняка фоновый не отработал, ок он мог попасть в то время когда перепрошивается ESP и поллучить таймаут и сгененрировать ошибку, делать нех, когда пройдёт обновление этот поток сам заработаетё

            TaskSaveJournal.RunWorkerAsync();
        }

        /// <summary>
        /// Collects warnings about side effects of the selected images and asks for confirmation;
        /// with no warning it returns true without showing a dialog. The only rule here: moving the
        /// main module from below 528 to 528 or above, for example from 527 to 530, warns that the
        /// technical energy journal will be cleared.
        /// </summary>
        public bool CheckUpdateChanges()
        {
            string strMsg = "";
            bool res = true;

            //v5.28 clear journal ammeter technical account
            if ((Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].CurrentVershion < 528) && (Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].NewVershion >= 528))
            {
                strMsg += "Журнал тех.учета электроэнергии будет очищен!\n";
            }
            if (strMsg.Length > 0)
            {
                res = MessageWindow.ShowDialogMessageYesNo(strMsg + "\nПродолжить обновление?", "Предупреждение");
            }
            return res;
        }

        /// <summary>
        /// Старт обновления прошивки, асинхронно, в другом потоке
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            // Set on the worker thread; UpdateData and UpdateFiles read it on the UI side.
            isStartUpdate = true;

            // Replaced by res at the end of a normal run.
            arg.Result = new ResUpdateSoftware();

            ResUpdateSoftware res = new ResUpdateSoftware();

            int cnt = 0;
            UInt64 commonLenFiles = 0;
            // Totals the bytes of every flagged entry whose file exists, including backpack
            // entries that are skipped later for lack of the matching backpack; every progress
            // percentage is a share of this sum. For example, 200000 + 800000 bytes gives 1000000,
            // so the display share is 20.
            foreach (FirmwareInfo_Model fm in Files)
            {
                if (fm.IsNeedUpdate)
                {
                    if(File.Exists(fm.PathToNewFIle))//может случиться что при обновлении с ETH по Ethernet, то файл можно удалить после скачивания. Тогда считаем что передали файл 0 байт
                    {
                        commonLenFiles += (UInt64)new FileInfo(fm.PathToNewFIle).Length;
                    }
                }
            }
            // The stage order is fixed: display module, main module, ETH backpack, ETHx2 backpack.
            // Every flagged stage runs even after an earlier one fails, but once the stop flag is
            // set, each later upload stops before its first block.
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_GD].IsNeedUpdate)
            {

                Thread.Sleep(1000);
                int result = UpdateGigaDevice32(commonLenFiles, ref cnt);
                // Only 1 counts as success for the display module, while the other stages also
                // accept 2.
                if(result != 1)
                {
                    res.IsErr = true;
                    res.IsErrGd = true;
                }
                else {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_GD].IsNeedUpdate = false;
                }
                // The code is stored even on success, so completeWork can compare it with
                // STOP_THREAD_CODE.
                res.CodeErrGD = result;
            }
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IsNeedUpdate)
            {

                Thread.Sleep(1000);
                int result = UpdateEsp32(commonLenFiles, ref cnt);
                if (result != 2 && result != 1)
                {
                    res.IsErr = true;
                    res.IsErrEsp32 = true;
                }
                else {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IsNeedUpdate = false;
                }
                res.CodeErrEsp32 = result;
            }
            // Needs HasEthBackPack in addition to IsNeedUpdate.
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].IsNeedUpdate && HasEthBackPack)
            {

                Thread.Sleep(1000);
                int result = UpdateEthBp(commonLenFiles, ref cnt);
                if (result != 2 && result!=1)
                {
                    res.IsErr = true;
                    res.IsErrEthEsp32 = true;
                }
                else
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].IsNeedUpdate = false;
                }
                res.CodeErrEthEsp32 = result;
            }
            if(Files[(int)UPD_FILE_IDX.UPD_FILE_ETHx2_BP].IsNeedUpdate && HasEth2BackPack)
            {
                Thread.Sleep(1000);
                // ETHx2 reuses the ETH error fields, so if both backpack stages ran,
                // CodeErrEthEsp32 holds the ETHx2 code.
                int result = UpdateEthBp(commonLenFiles, ref cnt, (int)UPD_FILE_IDX.UPD_FILE_ETHx2_BP);
                if (result != 2 && result != 1)
                {
                    res.IsErr = true;
                    res.IsErrEthEsp32 = true;
                }
                else
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ETHx2_BP].IsNeedUpdate = false;
                }
                res.CodeErrEthEsp32 = result;
            }



            arg.Result = res;
        }
        
        /// <summary>
        /// Raised on the thread that started the worker; forwards the summed percentage to the page
        /// view.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ((IrisSoptView)userControl).UpdatePercent(e.ProgressPercentage);
        }

        /// <summary>
        /// Runs when the worker ends, whether DoWork returned or threw. It clears isStartUpdate,
        /// sets IsReconnectDevice for the next UpdateData, clears the parent's pause flag unless
        /// the address is 249, hides and resets the progress bar, and then reports the outcome.
        /// </summary>
        private void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {
            isStartUpdate = false;//эта процедура вызывается при заверщении фонового потока
            IsReconnectDevice = true;
            if (parent.DeviceData.AddrMb != 249)
            {
                parent.IsPauseThreadUpdate = false;
            }
            
            ((IrisSoptView)userControl).PbCollapsed();
            ((IrisSoptView)userControl).UpdatePercent(0);

            //отображаю оповещение об окончании обновления

            try
            {
                // If DoWork threw, reading e.Result rethrows, and the catch below shows the
                // generic exception message.
                ResUpdateSoftware res = (ResUpdateSoftware)e.Result;

                if (res.IsErr)
                {
                    // No dialog is shown after a user stop or a declined password of the display
                    // or main module. A backpack stop is still reported.
                    if((res.CodeErrEsp32 != STOP_THREAD_CODE) && (res.CodeErrGD != STOP_THREAD_CODE))
                    {
                        // Each error line appears only for a stage whose error flag is set. The
                        // backpack line also needs HasEthBackPack, so a failure of the ETHx2 stage
                        // alone shows the heading without a backpack code.
                        MessageWindow.ShowDialogMessage("Не удалось выполнить обновление " +
                            (((res.IsErrGd) ? "\nКод ошибки GD = " + res.CodeErrGD.ToString() : "")) +
                            (((res.IsErrEsp32) ? "\nКод ошибки ESP32 = " + res.CodeErrEsp32.ToString() : "")) +
                            (((HasEthBackPack && res.IsErrEthEsp32) ? "\nКод ошибки Рюкзака = " + res.CodeErrEthEsp32.ToString() : "")),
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
        /// Calls RestartDevice directly, outside the update worker.
        /// </summary>
        public void TestReload()
        {
            Global.modbusClient.GetMemMap().RestartDevice();
        }
        /// <summary>
        /// Set through SetParent; supplies the device address, the update pause flag and
        /// ReconectDevice, and must be set before any update.
        /// </summary>
        BaseIrisModelView parent;
        public void SetParent(BaseIrisModelView irisModel)
        {
            parent = irisModel;
        }
    }
}
