/*
 * Lets the user pick firmware for four device modules and uploads the chosen files to the device
 * over the Modbus client in Global.modbusClient. Files holds one entry per module in a fixed order
 * (main, display, ETH backpack, ETHx2 backpack), and UPD_FILE_IDX and the literal indexes 0..3
 * rely on that order. UpdateSettings and UpdateData read current versions and backpack presence
 * from the device memory map, while UpdateSettingsNewFiles and SelectFileForUpdate choose the
 * candidate files. UpdateFiles starts a BackgroundWorker whose DoWork uploads each flagged file in
 * 235-byte blocks and reports progress, and completeWork then shows the outcome. SetMv and
 * SetParent must be called before an update, because modelView and parent are dereferenced without
 * null checks.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using System.ComponentModel;
using System.Threading;
using IRIS.Controls;
using IRIS.Model;

namespace IRIS.ModelView
{
    public class M_Iris120_UpdateModelView : Notifier
    {
        public delegate bool    dEvent(int percent);
        public event            dEvent EventUpdateProgressBar;
        public Page userControl { get; set; }
        /// <summary>
        /// Set by completeWork after every run; the next UpdateData then calls
        /// UpdateSettings(false), which re-reads versions and slots, rescans the Software folder
        /// and clears this flag again.
        /// </summary>
        public bool IsReconnectDevice = false;

        /// <summary>
        /// Supplies the password check before a module switches to new firmware, and the M6 value
        /// checked in UpdateFiles and UpdateFilesOffline.
        /// </summary>
        private ModelView.Iris120.Iris120ModelView modelView;

        public void SetMv(ModelView.Iris120.Iris120ModelView modelView_)
        {
            this.modelView = modelView_;
        }

        private bool ButtonUpdateEnabled_ = true;
        /// <summary>
        /// UpdateData recomputes this from the IsNeedUpdate flags, but only while no update is
        /// running, so the button state stays frozen during an upload.
        /// </summary>
        public bool ButtonUpdateEnabled
        {
            get
            {
                return ButtonUpdateEnabled_;
            }
            set
            {
                ButtonUpdateEnabled_ = value;
                NotifyPropertyChangedNew("ButtonUpdateEnabled");
            }
        }

        /// <summary>
        /// True from the start of DoWork until completeWork; while set, UpdateFiles refuses to
        /// start a second worker and UpdateData leaves the button alone.
        /// </summary>
        private bool isStartUpdate = false;
        /// <summary>
        /// Polled before each block in all three upload loops; setting it to true makes the running
        /// upload return -4. UpdateFiles resets it before each start.
        /// </summary>
        public bool ShouldStopUpdateThreads = false;
        private bool hasEthBackPack = false;   
        private bool hasEth2BackPack = false;   

        /// <summary>
        /// Set by UpdateData from the backpack diagnostics. When auto mode is on, it and
        /// HasEth2BackPack are always opposite; DoWork uploads a backpack file only when the
        /// matching flag is true.
        /// </summary>
        public bool HasEthBackPack
        {
            get
            {
                return hasEthBackPack;
            }
            set
            {
                hasEthBackPack = value;
                NotifyPropertyChangedNew("HasEthBackPack");
            }
        }

        public bool HasEth2BackPack
        {
            get
            {
                return hasEth2BackPack;
            }
            set
            {
                hasEth2BackPack = value;
                NotifyPropertyChangedNew("HasEth2BackPack");
            }
        }


        /// <summary>
        /// The order of entries is significant: index 0 main, 1 display, 2 ETH backpack, 3 ETHx2
        /// backpack, matching UPD_FILE_IDX.
        /// </summary>
        public ObservableCollection<FirmwareInfo_Model> Files_ { get; set; } = new ObservableCollection<FirmwareInfo_Model>();
        public ObservableCollection<FirmwareInfo_Model> Files 
        { 
            get
            {
                return Files_;
            }
            set
            {
                Files_ = value;
                NotifyPropertyChangedNew("Files");
            }
        }

        /// <summary>
        /// StrIdenteficationFirmware is the file-name prefix used to match candidate files, and
        /// UpdDevicePath is the remote name passed to OpenFile. None of the four prefixes starts
        /// another, so a scanned file matches at most one entry.
        /// </summary>
        public M_Iris120_UpdateModelView()
        {
            Files.Add(new FirmwareInfo_Model()
            {
                FileFormat = "*.enc",
                Name = "Основной модуль",
                StrIdenteficationFirmware = "irisb",
                UpdDevicePath = "/u/irisb.enc"
            });

            Files.Add(new FirmwareInfo_Model()
            {
                FileFormat = "*.bin",
                Name = "Модуль индикации",
                StrIdenteficationFirmware = "gd",
                UpdDevicePath = "/s/gd.bin"
            });

            Files.Add(new FirmwareInfo_Model()
            {
                FileFormat = "*.enc",
                Name = "Рюкзак ETH",
                StrIdenteficationFirmware = "bpeth",
                UpdDevicePath = "/u/bpeth.enc"
            });

            Files.Add(new FirmwareInfo_Model()
            {
                FileFormat = "*.enc",
                Name = "Рюкзак ETHx2",
                StrIdenteficationFirmware = "ibpeth",
                UpdDevicePath = "ibpeth.enc"
            });
        }

        /// <summary>
        /// Online, it reads current versions from the device; IdxSoftware is 1 when the slot
        /// register reads 0 and 0 for any other value. Offline, it marks all four entries as
        /// version 1 and needing update. Both branches return true.
        /// </summary>
        public bool UpdateSettings(bool isOffline)
        {
            if (!isOffline)
            {
                var verEsp32 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionPORev();
                Files[0].CurrentVershion = verEsp32;
                Files[0].IdxSoftware = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetFirmWareSlot() == 0 ? 1 : 0;

                Files[1].CurrentVershion = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionBLERev();
                Files[2].CurrentVershion = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetEthBackpackSoftwareRevision();
                Files[2].IdxSoftware = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetEthBackpackSoftwareSlot() == 0 ? 1 : 0;
                // The ETHx2 entry reuses the ETH backpack revision, because both are read through
                // the same memory-map call.
                Files[3].CurrentVershion = Files[2].CurrentVershion;

                UpdateSettingsNewFiles();
                IsReconnectDevice = false;
                return true;
            }

            foreach (var f in Files)
            {
                f.CurrentVershion = 1; 
                f.IsNeedUpdate = true;
            }
            return true;
        }

        /// <summary>
        /// Clears every candidate path first, so files removed from the folder do not linger, then
        /// searches the Software folder next to the executing assembly for the newest file per
        /// module.
        /// </summary>
        public void UpdateSettingsNewFiles()
        {
            string path;
            for (int i = 0; i < Files.Count; i++)
            {
                Files[i].PathToNewFIle = "";
            }
            // If GetParent returns null, the ?. yields null and concatenation turns it into an
            // empty string, so the path becomes just \Software.
            path = Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location)?.ToString() + @"\Software";
            if (Directory.Exists(path))
            {
                string[] fileNames = Directory.GetFiles(path);
                foreach (var fileName in fileNames)
                {
                    var type = Path.GetFileNameWithoutExtension(fileName);
                    for (int i = 0; i < Files.Count; i++)
                    {
                        // The prefix is matched against the name without extension, so
                        // irisb_530.enc matches entry 0 only.
                        if (type.StartsWith(Files[i].StrIdenteficationFirmware))
                        {
                            // The first match is compared against the empty path left by the
                            // clearing loop. A candidate replaces the held path when the
                            // comparison gives 0 or more, so on a tie the file enumerated later
                            // wins.
                            if (Helpers.VersionHelper.CompareFwVersion(fileName, Files[i].PathToNewFIle) >= 0)
                                Files[i].PathToNewFIle = fileName;
                        }
                    }
                }
                // The Files notification is raised only when the folder exists; with no folder the
                // paths are still cleared.
                NotifyPropertyChanged(nameof(Files));
            }
        }

        /// <summary>
        /// Periodic poll of device state. Returns false when the main version reads 0; by then the
        /// backpack flags may already have changed.
        /// </summary>
        public bool UpdateData()
        {
            bool autoBP = false;

            // The call reports success through its return value and auto mode through autoBP. If
            // the read fails, both backpack flags keep their previous values.
            if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetEthBackpackAuto(ref autoBP))
            {
                if (autoBP)
                {
                    MMBaseDevice.EthBpInfo info = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetEthDiag();
                    if (info != null)
                    {
                        // A diagnostic version with major part 2 or higher means the ETHx2
                        // backpack. For example, Version[0] = 2 gives HasEthBackPack false and
                        // HasEth2BackPack true, and Version[0] = 1 gives the reverse.
                        if (info.Version[0] >= 2)
                        {
                            HasEthBackPack = false;
                            HasEth2BackPack = !HasEthBackPack;
                        }
                        else
                        {
                            HasEthBackPack = true;
                            HasEth2BackPack = !HasEthBackPack;
                        }
                    }
                }
                else
                {
                    // With auto mode off, neither backpack is updated, so their pending flags are
                    // dropped.
                    HasEthBackPack = HasEth2BackPack = false;
                    Files[2].IsNeedUpdate = Files[3].IsNeedUpdate = false;
                }
            }

            var verEsp32 = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionPORev();
            if (verEsp32 == 0)
                return false;
            Files[0].CurrentVershion = verEsp32;
            Files[1].CurrentVershion = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetVersionBLERev();
            Files[2].CurrentVershion = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetEthBackpackSoftwareRevision();
            Files[3].CurrentVershion = Files[2].CurrentVershion;

            // After a finished update, a full refresh runs; its failure makes this poll return
            // false.
            if (IsReconnectDevice)
                if (!UpdateSettings(false))
                    return false;

            if (!isStartUpdate)
            {
                bool en = false;
                foreach (var f in Files)
                {
                    if (f.IsNeedUpdate)
                        en = true;
                }
                // The button is enabled when at least one entry still needs an update.
                ButtonUpdateEnabled = en;
            }
            return true;
        }

        /// <summary>
        /// v indexes Files (0..3). Returns false on cancel or on a rejected name; on success it
        /// stores the path and marks the entry for update.
        /// </summary>
        public bool SelectFileForUpdate(int v)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "All files (*.*)|*.*|Software (" + Files[v].FileFormat + ")|" + Files[v].FileFormat;
            // FilterIndex is 1-based, so 2 preselects the module-specific pattern rather than all
            // files.
            openFileDialog.FilterIndex = 2;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = openFileDialog.FileName;
                string type = Files[v].StrIdenteficationFirmware;
                // IndexOf searches the whole selected path, so the identifier may appear anywhere
                // in it, not only at the start of the file name.
                if (fileName.IndexOf(type) < 0)
                {
                    System.Windows.MessageBox.Show("Некорректный файл прошивки, имя прошивки должно начинаться с " + type);
                    return false;
                }
                Files[v].PathToNewFIle = openFileDialog.FileName;

                Files[v].IsNeedUpdate = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uploads the display file, then triggers its switch-over and waits 30 s before reading
        /// the result code; DoWork counts only 1 as success. Returns -4 on stop, -1 after ten
        /// failed attempts for a block, and -2 on an exception. offsetPercent is only read here,
        /// not advanced.
        /// </summary>
        private int UpdateGigaDevice32(ulong commonLenFiles, ref int offsetPercent)
        {
            Stream stream = new FileStream(Files[1].PathToNewFIle, FileMode.Open, FileAccess.Read);
            int errCode = 0;

            try
            {
                byte[] hdl = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile(0, Files[1].UpdDevicePath, false, 5000);

                byte[] bytes = new byte[235];
                int offset = 0;
                ulong uploadedBytes = 0;
                // This file's share of the total bytes, in percent. For example, 400 bytes out of
                // 1000 gives 40.
                int filePercent = (int)((ulong)(stream.Length * 100) / commonLenFiles);
                int percent = 0;

                while (offset < stream.Length)
                {
                    if (ShouldStopUpdateThreads)
                    {
                        stream.Close();
                        return -4;
                    }

                    percent = (int)(100 * uploadedBytes / commonLenFiles);
                    // Progress for this module is halved. With 1000 total bytes, the block
                    // starting at 235 uploaded bytes reports offsetPercent + 23 / 2 =
                    // offsetPercent + 11.
                    TaskSaveJournal.ReportProgress(offsetPercent + percent / 2);
                    
                    int toRead = stream.Read(bytes, 0, 235);

                    // Each of the 10 attempts either reopens a missing handle or writes the block.
                    // A reopen uses up an attempt, and a block still not written after the tenth
                    // attempt ends the upload with -1.
                    for (int j = 1; j <= 10; j++)
                    {
                        if (hdl == null)
                        {
                            hdl = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile(0, Files[1].UpdDevicePath, false, 5000);
                            if (j == 10)
                            {
                                stream.Close();
                                return -1;
                            }
                        }
                        else
                        {
                            if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetBlockFile(hdl[0], offset, bytes, toRead) != null)
                            {
                                break;
                            }
                            else
                            {
                                if (j == 10)
                                {
                                    stream.Close();                                   
                                    return -1;
                                }
                            }

                        }
                    }

                    offset += toRead;
                    uploadedBytes += (ulong)toRead;

                }


                // hdl[0] is the handle byte that OpenFile returned and that every SetBlockFile
                // call used.
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(hdl[0]);
                stream.Close();
                
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).UpdatePOStm();
                               
                // 300 ticks of 100 ms give the display module 30 s, while progress creeps toward
                // (percent + filePercent) / 2. With percent 23 and filePercent 40, the last tick
                // gives (23 + 299 * 40 / 300) / 2 = (23 + 39) / 2 = 31.
                for (int i = 0; i < 300; i++)
                {
                    int waitPercent = (percent + i * filePercent / 300) / 2;
                    TaskSaveJournal.ReportProgress(offsetPercent + waitPercent);
                    Thread.Sleep(100);
                }
               
                // The result is read only after reconnecting, so GetResUpdateGD goes to the
                // restored link.
                parent.ReconectDevice();

                errCode = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetResUpdateGD();

            }
            catch (Exception e)
            {              
                stream.Close();
                return -2;
            }

            return errCode;
        }

        /// <summary>
        /// A "0x" or "0X" prefix selects hex parsing with the invariant culture; anything else is
        /// parsed as decimal with the current culture. For example, "0x1F" gives 31, while "0x"
        /// alone and "0x1FFFF" (too large for 16 bits) both fail. A one-character string has no
        /// prefix.
        /// </summary>
        private bool convertStrToUint16_DecOrHex(string strVal, out UInt16 val)
        {
            string prefix_str = strVal.Length > 1 ? strVal.Substring(0, 2) : "";
            bool isSucces = false;
            if (prefix_str == "0x" || prefix_str == "0X")
            {
                isSucces = UInt16.TryParse(strVal.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out val);
            }
            else
            {
                isSucces = UInt16.TryParse(strVal, out val);
            }
            return isSucces;
        }

        /// <summary>
        /// Same rules as the 16-bit version, over the 32-bit range; "0xFFFFFFFF" gives 4294967295.
        /// </summary>
        private bool convertStrToUint32_DecOrHex(string strVal, out UInt32 val)
        {
            string prefix_str = strVal.Length > 1 ? strVal.Substring(0, 2) : "";
            bool isSucces = false;
            if (prefix_str == "0x" || prefix_str == "0X")
            {
                isSucces = UInt32.TryParse(strVal.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out val);
            }
            else
            {
                isSucces = UInt32.TryParse(strVal, out val);
            }
            return isSucces;
        }

        /// <summary>
        /// Bundles the parameters of one file transfer: Modbus address, local and remote names,
        /// block size, open and read/write timeouts, and retry count.
        /// </summary>
        private class BgContext
        {
            public UInt16 mbAddr = 1;
            public string LocalFileName = "";
            public string RemoteFileName = "";
            public byte chunkSize = 240;
            public uint openTimeoutMs = 10000;
            public uint rwTimeoutMs = 200;
            public uint retryCount = 5;
        }

        /// <summary>
        /// Values 0..3 match the Files order, and DoWork casts them to indexes.
        /// </summary>
        private enum UPD_FILE_IDX { UPD_FILE_ESP, UPD_FILE_GD, UPD_FILE_ESP_BP, UPD_FILE_ETHx2_BP}
                

        private BgContext SetBgContext(string localFileName, string remoteFileName, UInt16 mbAddr, UInt32 openTimeoutMs, UInt32 rwTimeoutMs, UInt32 retryCount)
        {
            BgContext d = new BgContext();
            d.LocalFileName = localFileName;
            d.RemoteFileName = remoteFileName;
            // chunkSize is always set to 243 here, which lies within the 1..243 range that the
            // check below enforces.
            d.chunkSize = 243;
            d.openTimeoutMs = openTimeoutMs;
            d.rwTimeoutMs = rwTimeoutMs;
            d.retryCount = retryCount;
            d.mbAddr = mbAddr;

            if (d.chunkSize < 1 || d.chunkSize > 243)
            {
                d.chunkSize = 243;
            }
            return d;
        }

        /// <summary>
        /// Uploads the main module file like UpdateGigaDevice32, but with a 10 s open timeout and
        /// no halving of progress. Result codes 0..2 lead to the switch-over step after the
        /// password check; a declined password returns -4, as a stop does. DoWork treats 1 and 2
        /// as success.
        /// </summary>
        private int UpdateEsp32(ulong commonLenFiles, ref int offsetPercent)
        {
            int errCode = 0;
            Stream stream = new FileStream(Files[0].PathToNewFIle, FileMode.Open, FileAccess.Read);

            try
            {
                byte[] hdl = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile(0, Files[0].UpdDevicePath, false, 10000);

                byte[] bytes = new byte[235];
                int offset = 0;
                ulong uploadedBytes = 0;

                while (offset < stream.Length)
                {
                    if (ShouldStopUpdateThreads)
                    {
                        stream.Close();
                        return -4;
                    }

                    // Unlike the display upload, progress here is not halved.
                    TaskSaveJournal.ReportProgress(offsetPercent + (int)(100 * uploadedBytes / commonLenFiles));

                    int toRead = stream.Read(bytes, 0, 235);
                    for (int j = 1; j <= 10; j++)
                    {
                        if (hdl == null)
                        {
                            hdl = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile(0, Files[0].UpdDevicePath, false, 10000);
                            if (j == 10)
                            {
                                stream.Close();
                                return -1;
                            }
                        }
                        else
                        {
                            if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetBlockFile(hdl[0], offset, bytes, toRead) != null)
                            {
                                break;
                            }
                            else
                            {
                                if (j == 10)
                                {
                                    stream.Close();
                                    return -1;
                                }
                            }
                        }
                    }

                    offset += toRead;
                    uploadedBytes += (ulong)toRead;
                }
                // Advances the shared offset by this file's share. For example, 600 bytes out of
                // 1000 adds 60.
                offsetPercent += (int)(100 * uploadedBytes / commonLenFiles);
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(hdl[0]);

                stream.Close();

                // The device gets 7 s after the file is closed before its result code is read.
                System.Threading.Thread.Sleep(7000);

                errCode = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetResUpdateEsp32();

                if (errCode == 2 || errCode == 1 || errCode == 0)
                {
                    // If the password check fails, no switch-over is sent, and -4 makes
                    // completeWork skip the failure message.
                    if (modelView.checkedPass())
                    {
                        Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).UpdatePOEsp();

                        System.Threading.Thread.Sleep(7000);

                        parent.ReconectDevice();
                    }
                    else
                    {
                        errCode = -4;
                    }
                }
                
            }
            catch (Exception e)
            {

                stream.Close();
                return -2;
            }
            return errCode;
        }

        /// <summary>
        /// Uploads a backpack file (idxInFiles 2 for ETH, 3 for ETHx2) by temporarily addressing
        /// Modbus unit 247. The saved address and backpack access are restored after both the
        /// normal path and the catch.
        /// </summary>
        private int UpdateEthBp(ulong commonLenFiles, ref int offsetPercent, int idxInFiles = 2)
        {
            int errCode = 0;

            UInt32 saveAddrMb = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.AddrMb;
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetEthBackpackAccess(true);
            // From here on, every memory-map call goes to address 247 until the restore at the
            // end.
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.SetAddrMb(247);
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetId();
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetAccessAll(false);

            Stream stream = null;

            try
            {
                stream = new FileStream(Files[idxInFiles].PathToNewFIle, FileMode.Open, FileAccess.Read);
                byte[] hdl = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile(0, Files[idxInFiles].UpdDevicePath, false, 10000);

                byte[] bytes = new byte[235];
                int offset = 0;
                ulong uploadedBytes = 0;

                // Both the stop and the retry exhaustion only set errCode and break; this
                // condition then ends the outer loop.
                while (offset < stream.Length && errCode == 0)
                {
                    if (ShouldStopUpdateThreads)
                    {
                        stream.Close();
                        errCode = -4;
                        break;
                    }

                    TaskSaveJournal.ReportProgress(offsetPercent + (int)(100 * uploadedBytes / commonLenFiles));
                    int toRead = stream.Read(bytes, 0, 235);
                    for (int j = 1; j <= 10; j++)
                    {
                        if (hdl == null)
                        {
                            hdl = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFile(0, Files[idxInFiles].UpdDevicePath, false, 10000);
                            if (j == 10)
                            {
                                stream.Close();
                                errCode = -1;
                                break;
                            }
                        }
                        else
                        {
                            if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetBlockFile(hdl[0], offset, bytes, toRead) != null)
                            {
                                break;
                            }
                            else
                            {
                                if (j == 10)
                                {
                                    stream.Close();
                                    errCode = -1;
                                    break;
                                }
                            }
                        }
                    }

                    offset += toRead;
                    uploadedBytes += (ulong)toRead;
                }
                
                offsetPercent += (int)(100 * uploadedBytes / commonLenFiles);
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(hdl[0]);

                stream.Close();

                if (errCode == 0)
                {
                    // Only the ETH backpack waits 7 s before its result is read; ETHx2 reads it at
                    // once.
                    if(idxInFiles == 2)
                        System.Threading.Thread.Sleep(7000);

                    // The backpack's result is read with the same call used for the main module,
                    // now addressed at 247.
                    errCode = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetResUpdateEsp32();

                    if (errCode == 2 || errCode == 1 || errCode == 0)
                    {
                        if (modelView.checkedPass())
                        {
                            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).UpdatePOEsp();
                            System.Threading.Thread.Sleep(7000);

                            // ETHx2 waits 8 s more after the switch-over, and its result is forced
                            // to 1, which DoWork counts as success.
                            if (idxInFiles == 3)
                            {
                                System.Threading.Thread.Sleep(8000);
                                errCode = 1;
                            }
                        }
                        else
                        {
                            errCode = -4;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                stream?.Close();
                errCode = -2;
            }
            // These restore steps run after the try and catch, so the original address is back for
            // later polling.
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetEthBackpackAccess(false);
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.SetAddrMb(saveAddrMb);
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetId();
            return errCode;
        }

        /// <summary>
        /// Finishes an update with no device traffic: it shows the warnings, then copies
        /// NewVershion into CurrentVershion and clears every pending flag.
        /// </summary>
        public void UpdateFilesOffline()
        {
            // The warning appears when the M6 value lies between 1 and 4 and the address is not
            // 249.
            if (modelView.M6.TimeBtMin.Value > 0 && modelView.M6.TimeBtMin.Value < 5 && parent.DeviceData.AddrMb != 249)
                MessageWindow.ShowDialogMessageYesNo("Для коректного обновления убедитесь что уставка \"Вермя отлючения BLE\" больше 5 или равна 0. \nПродолжить обновление?", "Предупреждение");

            string textMB = "Обновление успешно завершено";
            if (Files[1].IsNeedUpdate)
                textMB += "\nДля завершения обновления, перезапустите устройство!";
           MessageWindow.ShowDialogMessage(textMB,"Предупреждение");

            for (int i = 0; i < Files.Count; i++)
            {
                Files[i].CurrentVershion = Files[i].NewVershion;
                Files[i].IsNeedUpdate = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread. It enables BLE unless the address is 248 or 249, asks for
        /// confirmation when the M6 value lies between 1 and 4, and returns if the user declines or
        /// an update is already running. Otherwise it starts a fresh BackgroundWorker.
        /// </summary>
        public void UpdateFiles()
        {

            if (parent.DeviceData.AddrMb != 248 && parent.DeviceData.AddrMb != 249)
            {
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OnBle();
            }

            bool result = true;

            if (modelView.M6.TimeBtMin.Value > 0 && modelView.M6.TimeBtMin.Value < 5 && parent.DeviceData.AddrMb != 249)
                result = MessageWindow.ShowDialogMessageYesNo("Для коректного обновления убедитесь что уставка \"Вермя отлючения BLE\" больше 5 или равна 0. \nПродолжить обновление?", "Предупреждение");
            // This 2 s sleep blocks the calling thread before the start checks.
            System.Threading.Thread.Sleep(2000);
            if (isStartUpdate || result == false)
                return;
                   
            ((Iris120View)userControl).PbVisible();
            ShouldStopUpdateThreads = false;
            
            // A new worker is created on each start, so handlers from an earlier run are not
            // attached twice.
            TaskSaveJournal = new BackgroundWorker();
            TaskSaveJournal.WorkerReportsProgress = true;
            TaskSaveJournal.WorkerSupportsCancellation = true;
            TaskSaveJournal.DoWork += DoWork;

            TaskSaveJournal.ProgressChanged += worker_ProgressChanged;
            TaskSaveJournal.RunWorkerCompleted += completeWork;
                        
            // Pauses the parent's polling for the whole upload; completeWork resumes it except at
            // address 249.
            parent.IsPauseThreadUpdate = true;

            System.Threading.Thread.Sleep(100);           
            TaskSaveJournal.RunWorkerAsync();           
        }
        /// <summary>
        /// Asks for confirmation only when the main module crosses version 528 from below. For
        /// example, current 527 and new 530 shows the journal warning and returns the user's
        /// answer; current 528 returns true with no dialog.
        /// </summary>
        public bool CheckUpdateChanges()
        {
            string text = "";
            if (Files[0].CurrentVershion < 528 && Files[0].NewVershion >= 528)
            {
                text += "Журнал тех.учета электроэнергии будет очищен!\n";
            }
            bool cont = false;
            if (text.Length > 0)
            {
                cont = MessageWindow.ShowDialogMessageYesNo(text + "\nПродолжить обновление?", "Предупреждение");
            }
            else
                cont = true;
            return cont;
        }
        /// <summary>
        /// Its ReportProgress is called from the upload methods, which run on the worker thread.
        /// </summary>
        private BackgroundWorker TaskSaveJournal;
        private BaseIrisModelView parent;

        /// <summary>
        /// Runs on the worker thread, in a fixed order: display, main, ETH backpack, ETHx2
        /// backpack. A module that succeeds has its flag cleared; one that fails stays flagged and
        /// sets IsErr.
        /// </summary>
        void DoWork(object sender, DoWorkEventArgs arg)            
        {  
            isStartUpdate = true;
            arg.Result = new ResUpdateSoftware();
            var resUpd = new ResUpdateSoftware();

            int offsetPercent = 0;

            // The total counts every flagged file that exists, including a backpack file that is
            // then skipped because the backpack is absent.
            ulong commonLenFiles = 0;
            foreach (var f in Files)
            {
                if (f.IsNeedUpdate && File.Exists(f.PathToNewFIle))
                    commonLenFiles += (ulong)new FileInfo(f.PathToNewFIle).Length;
            }

            if (Files[(int)UPD_FILE_IDX.UPD_FILE_GD].IsNeedUpdate)
            {
                System.Threading.Thread.Sleep(1000);
                var errCode = UpdateGigaDevice32(commonLenFiles, ref offsetPercent);
                if (errCode != 1)
                {
                    resUpd.IsErr = true;
                    resUpd.IsErrGd = true;
                }
                else
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_GD].IsNeedUpdate = false;
                }
                resUpd.CodeErrGD = errCode;
            }

            if (Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IsNeedUpdate)
            {
                System.Threading.Thread.Sleep(1000);
                var errCode = UpdateEsp32(commonLenFiles, ref offsetPercent);
                if (errCode != 2 && errCode != 1)
                {
                    resUpd.IsErr = true;
                    resUpd.IsErrEsp32 = true;
                }
                else
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IsNeedUpdate = false;
                }
                resUpd.CodeErrEsp32 = errCode;
            }

            if (Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].IsNeedUpdate && HasEthBackPack)
            {
                System.Threading.Thread.Sleep(1000);
                var errCode = UpdateEthBp(commonLenFiles, ref offsetPercent, idxInFiles: 2);
                if (errCode != 2 && errCode != 1)
                {
                    resUpd.IsErr = true;
                    resUpd.IsErrEthEsp32 = true;
                }
                else
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ESP_BP].IsNeedUpdate = false;
                }
                resUpd.CodeErrEthEsp32 = errCode;
            }

            // Both backpack branches write IsErrEthEsp32 and CodeErrEthEsp32; with auto mode on,
            // at most one of the two presence flags is set.
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_ETHx2_BP].IsNeedUpdate && HasEth2BackPack)
            {
                System.Threading.Thread.Sleep(1000);
                var errCode = UpdateEthBp(commonLenFiles, ref offsetPercent, idxInFiles: 3);
                if (errCode != 2 && errCode != 1)
                {
                    resUpd.IsErr = true;
                    resUpd.IsErrEthEsp32 = true;
                }
                else
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ETHx2_BP].IsNeedUpdate = false;
                }
                resUpd.CodeErrEthEsp32 = errCode;
            }
            arg.Result = resUpd;
        }

        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ((Iris120View)userControl).UpdatePercent(e.ProgressPercentage);
        }

        /// <summary>
        /// Runs on the UI thread. Polling is resumed except at address 249. A stop or a declined
        /// password (-4) is checked only for the main and display codes, so no message is shown in
        /// that case.
        /// </summary>
        void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {
            isStartUpdate = false;
            // Makes the next UpdateData do a full refresh of versions and candidate files.
            IsReconnectDevice = true;
            if (parent.DeviceData.AddrMb != 249)
            {
                parent.IsPauseThreadUpdate = false;
            }

            ((Iris120View)userControl).PbCollapsed();
            ((Iris120View)userControl).UpdatePercent(0);

            try
            {
                // Reading e.Result throws if DoWork itself threw, and that lands in the catch
                // below.
                var resUpd = (ResUpdateSoftware)e.Result;
                if (resUpd.IsErr)
                {
                    // Only the main and display codes are checked for -4.
                    if (resUpd.CodeErrEsp32 != -4 && resUpd.CodeErrGD != -4)
                    {
                        MessageWindow.ShowDialogMessage("Не удалось выполнить обновление "
                            + (resUpd.IsErrGd ? "\nКод ошибки GD = " + resUpd.CodeErrGD.ToString() : "")
                            + (resUpd.IsErrEsp32 ? "\nКод ошибки ESP32 = " + resUpd.CodeErrEsp32.ToString() : "")
                            + (HasEthBackPack && resUpd.IsErrEthEsp32 ? "\nКод ошибки Рюкзака = " + resUpd.CodeErrEthEsp32.ToString() : ""),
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
        /// Restarts the device if a memory map is available; the ?. skips the call when none is.
        /// </summary>
        public void TestReload()
        {
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)?.RestartDevice();
        }

        public void SetParent(BaseIrisModelView irisModel)
        {
            parent = irisModel;
        }
    }
}
