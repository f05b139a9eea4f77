/*
 * Updates the firmware of a device and its modules over the shared Modbus client. Five firmware
 * entries get their current versions from device registers, and their new files come from a
 * Software folder beside the executable or from a file dialog. UpdateFiles starts a
 * BackgroundWorker whose DoWork adds up the sizes of the flagged files and then runs the
 * per-module routines in a fixed order: GD, AIAO0, AIAO1, ESP, T113. Each routine streams its file
 * in 235-byte blocks, starts the flash and checks a result code, reporting progress through the
 * worker to the view. completeWork then shows per-module codes and resumes the parent's polling.
 * The routines share the worker, the stop flag and the Files entries indexed by UPD_FILE_IDX, and
 * SetParent, SetMv and userControl must be set before an update runs.
 */
#nullable enable
using System.Collections.ObjectModel;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using IRIS.Controls;
using IRIS.ModelView.IrisDin;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using IRIS.Helpers;
using Ionic.Zip;
using IRIS.Model;

namespace IRIS.ModelView
{
    public class M_IrisDin_UpdateModelView : Notifier
    {
        /// <summary>
        /// Password passed to OpenReader for zipped firmware; the constructor assigns it to the GD
        /// entry and both AIAO entries.
        /// </summary>
        const string IDIN_FW_PWD = "iDin_Zpwd";
        /// <summary>
        /// Start of a four-register block read in one call: word 0 is the AIAO0 version and word 2
        /// the AIAO1 version, while words 1 and 3 are the status codes that UpdateGigaDeviceAiAo
        /// polls for AIAO0 and AIAO1.
        /// </summary>
        const int AIAO_STATE_ADDR = 547;
        /// <summary>
        /// The T113 version is read from the register one above this address (2353), not from this
        /// address itself.
        /// </summary>
        const int ETH2_DIAG_ADDR = 2352;
        /// <summary>
        /// Set by completeWork after every update run; the next UpdateData then calls
        /// UpdateSettings(false), which rereads versions, rescans the Software folder and clears
        /// the flag again.
        /// </summary>
        public bool IsReconnectDevice = false;

        bool ButtonUpdateEnabled_ = true;

        /// <summary>
        /// Bound by the view; UpdateData keeps it in step with whether any entry is flagged, but
        /// only while no update is running.
        /// </summary>
        public bool ButtonUpdateEnabled
        {
            get { return ButtonUpdateEnabled_; }
            set { ButtonUpdateEnabled_ = value; NotifyPropertyChangedNew("ButtonUpdateEnabled"); }
        }

        /// <summary>
        /// Indices into Files; they must match the order in which the constructor adds the entries,
        /// because every routine indexes Files by casting these values.
        /// </summary>
        public enum UPD_FILE_IDX
        {
            UPD_FILE_ESP = 0,   //!< Индикация упаравление esp32
            UPD_FILE_T113 = 1,  //!< Дополнительное упавление t113 (ethernet)
            UPD_FILE_GD = 2,
            UPD_FILE_AIAO0 = 3,
            UPD_FILE_AIAO1 = 4

        }
        /// <summary>
        /// Must be an IrisDinView when an update runs: UpdateFiles, worker_ProgressChanged and
        /// completeWork cast it to drive the progress bar.
        /// </summary>
        public System.Windows.Controls.Page? userControl { get; set; } = null;

        /// <summary>
        /// Builds the five entries in UPD_FILE_IDX order. The ESP and T113 entries are read as
        /// plain files, the others as the first entry of a password-protected zip. Both AIAO
        /// entries share one identifier prefix, so a file that matches one matches both.
        /// </summary>
        public M_IrisDin_UpdateModelView()
        {
            Files.Add(new FirmwareInfo_Model() { FileFormat = "*.enc", Name = $"Модуль Bluetooth", StrIdenteficationFirmware = $"idinesp", });
            Files.Add(new FirmwareInfo_Model() { FileFormat = "*.enc", Name = $"Модуль Ethernet", StrIdenteficationFirmware = $"idineth" });
            Files.Add(new FirmwareInfo_Model() { FileFormat = "*.enc", Name = $"Основной модуль", StrIdenteficationFirmware = $"idingd", IsZip = true, ZipPwd = IDIN_FW_PWD });
            Files.Add(new FirmwareInfo_Model() { FileFormat = "*.enc", Name = $"Рюкзак AIAO1", StrIdenteficationFirmware = $"idinaiao", IsZip = true, ZipPwd = IDIN_FW_PWD });
            Files.Add(new FirmwareInfo_Model() { FileFormat = "*.enc", Name = $"Рюкзак AIAO2", StrIdenteficationFirmware = $"idinaiao", IsZip = true, ZipPwd = IDIN_FW_PWD });

        }
        /// <summary>
        /// Replacing the collection through Files raises a change notification; writing Files_
        /// directly does not.
        /// </summary>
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
        public ObservableCollection<FirmwareInfo_Model> Files_ { get; set; } = new ObservableCollection<FirmwareInfo_Model>();

        /// <summary>
        /// Set true at the start of DoWork and false in completeWork; while true, UpdateData leaves
        /// ButtonUpdateEnabled alone and UpdateFiles starts no new worker.
        /// </summary>
        bool isStartUpdate = false;
        /// <summary>
        /// Set by SetMv; UpdateEsp32 calls its checkedPass before the ESP flash command, so it must
        /// be set before an ESP update.
        /// </summary>
        IRIS.ModelView.IrisDin.IrisDinModelView? modelView;

        public void SetMv(IrisDinModelView modelView_)
        {
            modelView = modelView_;
        }

        /// <summary>
        /// Checked before every block in the upload loops; true makes the running routine close its
        /// stream and return a stop code. UpdateFiles resets it to false.
        /// </summary>
        public bool ShouldStopUpdateThreads = false;
        /// <summary>
        /// Created anew by each UpdateFiles call; the update routines report progress through it,
        /// so they can run only under that worker.
        /// </summary>
        private BackgroundWorker TaskSaveJournal;
        /// <summary>
        /// Set by SetParent; UpdateFiles, completeWork and UpdateFilesOffline dereference it.
        /// </summary>
        private IrisDinModelView parent = null;

        /// <summary>
        /// Online, reads every current version from the device and rescans the Software folder;
        /// offline, marks every entry as version 1 and flagged for update. Both paths return true.
        /// </summary>
        public bool UpdateSettings(bool isOffline)
        {
            if (isOffline == false)
            {
                int versionPO = Global.modbusClient.GetMemMap().GetVersionPORev();
                Files[(int)UPD_FILE_IDX.UPD_FILE_GD].CurrentVershion = (versionPO);
                ushort[] rvData = Global.modbusClient.GetMemMap().ReadRegisters(AIAO_STATE_ADDR, 4);

                // The AIAO versions change only when all four words come back; after a failed read
                // they keep their previous values.
                if (rvData != null && rvData.Length == 4)
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_AIAO0].CurrentVershion = rvData[0];
                    Files[(int)UPD_FILE_IDX.UPD_FILE_AIAO1].CurrentVershion = rvData[2];

                }
                int versionEsp = Global.modbusClient.GetMemMap().GetVersionBLERev();
                Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].CurrentVershion = (versionEsp);
                // IdxSoftware is 1 when the device reports firmware slot 0, and 0 for any other
                // slot.
                Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IdxSoftware = Global.modbusClient.GetMemMap().GetFirmWareSlot() == 0 ? 1 : 0;
                // A null read leaves the T113 version as it was.
                rvData = Global.modbusClient.GetMemMap().ReadRegisters(ETH2_DIAG_ADDR + 1, 1);
                if (rvData != null)
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_T113].CurrentVershion = (rvData[0]);
                }
                // Runs after the versions are read, so each entry holds both the device version
                // and the chosen local file.
                UpdateSettingsNewFiles();
                IsReconnectDevice = false;
                return true;
            }
            foreach (IRIS.Model.FirmwareInfo_Model item in Files)
            {
                item.CurrentVershion = 1;
                item.IsNeedUpdate = true;
            }
            return true;
        }

        /// <summary>
        /// Looks in a folder named Software beside the executing assembly. An entry takes a file
        /// when the file's name without extension starts with the entry's identifier and
        /// VersionHelper.CompareFwVersion(file, current path) returns zero or more. Among files
        /// that compare as equal, the one enumerated last wins. A missing folder leaves every path
        /// unchanged.
        /// </summary>
        public void UpdateSettingsNewFiles()
        {
            string? laspwd = System.IO.Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location)?.ToString() + "\\" + "Software";

            if (System.IO.Directory.Exists(laspwd))
            {
                string[] files = System.IO.Directory.GetFiles(laspwd);

                foreach (string file in files)
                {
                    string fisename = Path.GetFileNameWithoutExtension(file);
                    for (int i = 0; i < Files.Count; i++)
                    {
                        // Prefix test on the bare file name: a file named idinaiao_x.enc passes
                        // for both AIAO entries, so both end up with the same path.
                        if (!fisename.StartsWith(Files[i].StrIdenteficationFirmware))
                            continue;

                        if ((VersionHelper.CompareFwVersion(file, Files[i].PathToNewFIle)) >= 0 )
                        {
                            Files[i].PathToNewFIle = file;
                        }
                    }
                }
                // Raised once after the whole scan, not once per file.
                NotifyPropertyChanged("Files");
            }
        }
        /// <summary>
        /// Called repeatedly to refresh the view. Unlike UpdateSettings, it treats a GD or ESP
        /// version of 0 as no reading and keeps the previous value.
        /// </summary>
        public bool UpdateData()
        {
            int versionPO = Global.modbusClient.GetMemMap().GetVersionPORev();
            if (versionPO != 0)
                Files[(int)UPD_FILE_IDX.UPD_FILE_GD].CurrentVershion = (versionPO);

            int versionEsp = Global.modbusClient.GetMemMap().GetVersionBLERev();
            if (versionEsp != 0)
                Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].CurrentVershion = (versionEsp);

            ushort[] rvData = Global.modbusClient.GetMemMap().ReadRegisters(ETH2_DIAG_ADDR + 1, 1);
            if (rvData != null)
            {
                Files[(int)UPD_FILE_IDX.UPD_FILE_T113].CurrentVershion = (rvData[0]);
            }
            var hwInfo = Global.modbusClient.GetMemMap().GetHwInfo();
            if (hwInfo!=null)
            {
                // The analog count from the hardware info decides which backpack entries stay
                // flagged. A countAi of 0 unflags both AIAO entries, 1 to 4 unflags only AIAO1,
                // and a count above 4 leaves both as they were.
                if (hwInfo.countAi   == 0)
                    Files[(int)UPD_FILE_IDX.UPD_FILE_AIAO0].IsNeedUpdate = false;
                if (hwInfo.countAi <= 4)
                    Files[(int)UPD_FILE_IDX.UPD_FILE_AIAO1].IsNeedUpdate = false;
            }
                
            rvData = Global.modbusClient.GetMemMap().ReadRegisters(AIAO_STATE_ADDR, 4);
            if (rvData != null && rvData.Length == 4)
            {
                Files[(int)UPD_FILE_IDX.UPD_FILE_AIAO0].CurrentVershion = rvData[0];
                Files[(int)UPD_FILE_IDX.UPD_FILE_AIAO1].CurrentVershion = rvData[2];

            }
            // After an update run, completeWork has set this flag, so the full reread happens once
            // here; UpdateSettings(false) returns true, so the method carries on.
            if (IsReconnectDevice)
            {
                if (UpdateSettings(false) == false)
                    return false;
            }
            // While DoWork runs, the button state is left to the update flow; otherwise the button
            // is enabled exactly when at least one entry is flagged.
            if (isStartUpdate == false)
            {
                bool isHaveUpd = false;
                foreach (IRIS.Model.FirmwareInfo_Model item in Files)
                {
                    if (item.IsNeedUpdate)
                        isHaveUpd = true;
                }
                ButtonUpdateEnabled = isHaveUpd;
            }
            return true;
        }

        /// <summary>
        /// Lets the user pick a file for entry v. The file is accepted only when the entry's
        /// identifier occurs somewhere in the full chosen path; the method then stores the path,
        /// flags the entry and returns true. Cancel or a rejected name returns false.
        /// </summary>
        public bool SelectFileForUpdate(int v)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.Filter = $"All files (*.*)|*.*|Software ({Files[v].FileFormat})|{Files[v].FileFormat}";
            // FilterIndex is 1-based, so 2 preselects the Software filter built from the entry's
            // FileFormat rather than All files.
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string pathToFtp = openFileDialog1.FileName;
                string fileName = Files[v].StrIdenteficationFirmware;
                if (pathToFtp.IndexOf(fileName) < 0)
                {
                    System.Windows.MessageBox.Show($"Некорректный файл прошивки, имя прошивки должно начинаться с {fileName}");
                    return false;
                }
                Files[v].PathToNewFIle = openFileDialog1.FileName;
                Files[v].IsNeedUpdate = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uploads the GD image and waits for the device to flash it. Returns -5 if the remote file
        /// cannot be opened, -6 after ten failed writes of one block, -4 on stop, and otherwise the
        /// last GetResUpdateGD value. offsetPercent is advanced by the progress used here, so the
        /// next routine continues from there.
        /// </summary>
        int UpdateGigaDevice32(ulong commonLenFiles, ref int offsetPercent)
        {
            string remoteDevPath;
            bool oldBl = true;
            // A first version byte of 2 or more selects the newer remote path and address;
            // anything lower keeps the old ones.
            if (Global.modbusClient.GetMemMap().GetEthDiag2().Version[0] >= 2)
            {
                oldBl = false;
            }

            Stream _oStream = null;
            string _reader = Files[(int)UPD_FILE_IDX.UPD_FILE_GD].PathToNewFIle;
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_GD].IsZip)
            {
                ZipFile _zip = ZipFile.Read(_reader);

                // Only the first zip entry is used, opened with the entry's password; its stream
                // supplies the length for the progress figures.
                _oStream = _zip.Entries.FirstOrDefault().OpenReader(Files[(int)UPD_FILE_IDX.UPD_FILE_GD].ZipPwd);
            }
            else
            {
                _oStream = new System.IO.FileStream(_reader, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            }

            // Saved so that the normal path and the exception path can both switch the transport
            // back after addressing the backpack.
            uint oldMb = Global.modbusClient.GetMemMap().modbusTransport.AddrMb;
            Global.modbusClient.GetMemMap().SetEthBackpackAccess(true);
            
            if (oldBl)
            {
                Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(0xF7);
                remoteDevPath = "/r/idingd.bin"; // old version
            }
            else
            {
                Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(0xFA);
                Global.modbusClient.GetMemMap().SetEthBackpackAccess(true);
                remoteDevPath = "/data/idingd.bin"; // new version
            }
            Global.modbusClient.GetMemMap().SetAccessAll(false);

            int st = 0;
            try
            {
                byte[] OpenFile_ = Global.modbusClient.GetMemMap().OpenFile(0, remoteDevPath, false);
                if (OpenFile_ == null)
                {
                    _oStream.Close();
                    st = -5;
                }
                else
                {
                    // Blocks are 235 bytes; cur is the offset in the remote file and curr the same
                    // count kept for the progress arithmetic.
                    byte[] data = new byte[235];
                    int cur = 0;
                    UInt64 curr = 0;
                    UInt64 len = (UInt64)_oStream.Length;
                    // This file's share of the total, in percent: a 70000-byte image out of 140000
                    // bytes in all gives a filePercent of 50.
                    int filePercent = (int)(len * 100 / commonLenFiles);

                    int curPercentGoal = 0;
                    int curPercent = 0;
                    bool aborted = false;

                    while (cur < _oStream.Length)
                    {
                        if (ShouldStopUpdateThreads)
                        {
                            _oStream.Close();
                            st = -4;
                            aborted = true;
                            break;
                        }
                        curPercent = (int)(100 * curr / commonLenFiles);
                        // Upload progress is halved: at curr 35000 of 140000, curPercent is 25 and
                        // the worker reports offsetPercent + 12.
                        TaskSaveJournal.ReportProgress(offsetPercent + curPercent / 2);

                        int rc = _oStream.Read(data, 0, 235);
                        // Each block is offered up to ten times at the same offset; a null reply
                        // from SetBlockFile counts as a failed write.
                        for (int tr = 0; tr < 10; tr++)
                        {
                            if (Global.modbusClient.GetMemMap().SetBlockFile(OpenFile_[0], cur, data, rc) != null)
                                break;
                            if (tr == 9)
                            {
                                _oStream.Close();
                                st = -6;
                                aborted = true;
                            }
                        }
                        if (aborted)
                            break;
                        // The offset advances by the bytes actually read, so a short last block
                        // lands at the right position.
                        cur += rc;
                        curr += (UInt64)rc;

                    }
                    if (!aborted)
                    {
                        if (OpenFile_ != null)
                            Global.modbusClient.GetMemMap().CloseFile(OpenFile_[0]);

                        _oStream.Close();
                        // The remote file is closed and the flash command sent before the address
                        // is switched back, so both go to the backpack address.
                        Global.modbusClient.GetMemMap().UpdatePOStm();

                        Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(oldMb);

                        curPercentGoal = curPercent;
                        // Wait budget, in one-second polls, grows with the image: for a len of
                        // 70000 it is 70000/7000 + 70000/34000 + 10 = 10 + 2 + 10 = 22.
                        int waitRequest = (int)(len) / (1000 * 8 - 1000) + (int)(len) / (1000 * 35 - 1000) + 10;
                        for (int i = 0; i < waitRequest; i++)
                        {
                            // Progress rises during the wait toward half of this file's share;
                            // with curPercent 48, filePercent 50 and i at 11 of 22, it gives (48 +
                            // 25) / 2 = 36.
                            curPercentGoal = (curPercent + i * filePercent / waitRequest) / 2;
                            TaskSaveJournal.ReportProgress(offsetPercent + curPercentGoal);

                            Thread.Sleep(1000);
                            // A result of 1 ends the wait early; any other value keeps polling
                            // until the budget runs out.
                            st = Global.modbusClient.GetMemMap().GetResUpdateGD();
                            if (st == 1)
                            {                            
                                break;
                            }
                        }
                        // Adds the last reported wait figure, already halved, so later routines
                        // start where this bar stopped.
                        offsetPercent += curPercentGoal;

                        Thread.Sleep(1000);
                        // The returned code is this final reading, taken one second after the
                        // loop, not the value that ended the loop.
                        st = Global.modbusClient.GetMemMap().GetResUpdateGD();
                    }
                }

                Global.modbusClient.GetMemMap().SetEthBackpackAccess(false);
                Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(oldMb);
                Global.modbusClient.GetMemMap().GetId();
            }
            catch (Exception ex)
            {
                // Every exception maps to -8. The stream is closed here, and backpack access and
                // the address are restored on this path too.
                _oStream.Close();
                st = -8;
                Global.modbusClient.GetMemMap().SetEthBackpackAccess(false);
                Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(oldMb);
            }
            return st;
        }

        /// <summary>
        /// Uploads and flashes the AIAO backpack chosen by aiaoIdx (0 or 1). When needWriteFile is
        /// false, the upload is skipped and only the flash command and polling run. Returns -5 if
        /// the remote file will not open, -6 after ten failed block writes, -4 on stop, -8 on an
        /// exception, -7 if the last status read failed, and otherwise the status word; DoWork
        /// treats only 2 as success.
        /// </summary>
        int UpdateGigaDeviceAiAo(ulong commonLenFiles, ref int offsetPercent, int aiaoIdx, bool needWriteFile)
        {
            Global.modbusClient.GetMemMap().GetId();

            Stream _oStream = null;
            // The path depends on aiaoIdx, but the zip flag and password always come from the
            // AIAO0 entry; the constructor gives both entries the same settings.
            string _reader = Files[(int)UPD_FILE_IDX.UPD_FILE_AIAO0].PathToNewFIle;
            if (aiaoIdx > 0)
            {
                _reader = Files[(int)UPD_FILE_IDX.UPD_FILE_AIAO1].PathToNewFIle;
            }
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_AIAO0].IsZip)
            {
                ZipFile _zip = ZipFile.Read(_reader);

                _oStream = _zip.Entries.FirstOrDefault().OpenReader(Files[(int)UPD_FILE_IDX.UPD_FILE_AIAO0].ZipPwd);
            }
            else
            {
                _oStream = new System.IO.FileStream(_reader, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            }
            int st = 0;
            // Opening the source and reading its length happen outside the try, so an exception
            // there propagates to DoWork rather than becoming -8.
            UInt64 len = (UInt64)_oStream.Length;
            int filePercent = (int)(len * 100 / commonLenFiles);
            int curPercentGoal = 0;
            int curPercent = 0;
            
            try
            {
                if (needWriteFile)
                {
                    // This open passes a 5000 timeout argument, which the other routines do not
                    // pass.
                    byte[] OpenFile_ = Global.modbusClient.GetMemMap().OpenFile(0, "/s/aiao.bin", false, 5000);
                    if (OpenFile_ == null)
                    {
                        _oStream.Close();
                        st = -5;
                        return st;
                    }
                    else
                    {
                        byte[] data = new byte[235];
                        int cur = 0;
                        UInt64 curr = 0;

                        while (cur < _oStream.Length)
                        {
                            if (ShouldStopUpdateThreads)
                            {
                                _oStream.Close();
                                st = -4;
                                return st;
                            }
                            curPercent = (int)(100 * curr / commonLenFiles);
                            TaskSaveJournal.ReportProgress(offsetPercent + curPercent / 2);

                            int rc = _oStream.Read(data, 0, 235);
                            for (int tr = 0; tr < 10; tr++)
                            {
                                if (Global.modbusClient.GetMemMap().SetBlockFile(OpenFile_[0], cur, data, rc) != null)
                                    break;
                                if (tr == 9)
                                {
                                    _oStream.Close();
                                    return -6;
                                }
                            }
                            cur += rc;
                            curr += (UInt64)rc;

                        }
                        if (OpenFile_ != null)
                            Global.modbusClient.GetMemMap().CloseFile(OpenFile_[0]);

                        _oStream.Close();
                    }
                }
                // Flash command written to register 1: the value is 27 for the first backpack and
                // 28 for the second.
                Global.modbusClient.GetMemMap().WriteRegisters(0x01, new ushort[] { (ushort)(27 + aiaoIdx) });

                curPercentGoal = curPercent;
                // Poll budget in seconds: for a len of 70000 it is 2 * 70000 / 7000 + 10 = 30.
                int waitRequest = 2 * (int)(len) / (1000 * 8 - 1000) + 10;
                for (int i = 0; i < waitRequest; i++)
                {
                    curPercentGoal = (curPercent + i * filePercent / waitRequest)/2;
                    TaskSaveJournal.ReportProgress(offsetPercent + curPercentGoal);

                    Thread.Sleep(1000);
                    ushort[] rvData = Global.modbusClient.GetMemMap().ReadRegisters(AIAO_STATE_ADDR, 4);

                    // A status of 1 keeps the poll going; any other value ends it and is returned.
                    // A failed read sets -7 and keeps polling, so -7 is returned only if the final
                    // poll also fails.
                    if (rvData != null && rvData.Length == 4)
                    {
                        if (aiaoIdx == 0)
                        {
                            st = rvData[1];
                        }
                        else
                        {
                            st = rvData[3];
                        }
                        if (st == 1)
                        {
                            continue;
                        }
                        break;
                    }
                    else
                        st = -7;
                }
                offsetPercent += curPercentGoal;
            }
            catch (Exception)
            {
                _oStream.Close();
                st = -8;
            }
            return st;
        }

        /// <summary>
        /// Uploads the image of Files[idxInFiles] (the T113 entry by default) to the backpack at
        /// address 0xFA and then sends UpdatePOEsp. Returns -1 after ten failed attempts on one
        /// block, -8 on stop and -2 on an exception. The transport address and backpack access are
        /// restored, and GetId is issued, whatever the outcome.
        /// </summary>
        int UpdateEth(ulong commonLenFiles, ref int offsetPercent, int idxInFiles = 1)
        {
            int st = 0;

            uint oldMb = Global.modbusClient.GetMemMap().modbusTransport.AddrMb;
            // Read as a plain file; this routine does not consult the entry's IsZip flag.
            Stream _oStream = new System.IO.FileStream(Files[idxInFiles].PathToNewFIle, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            Global.modbusClient.GetMemMap().SetEthBackpackAccess(true);
            Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(0xFA);
            Global.modbusClient.GetMemMap().GetId();
            Global.modbusClient.GetMemMap().SetAccessAll(false);

            try
            {
                // The first open uses a fixed name; if it returns null, each retry inside the
                // block loop opens the entry's UpdDevicePath instead, and each such attempt uses
                // up one of the ten tries.
                byte[] OpenFile_ = Global.modbusClient.GetMemMap().OpenFile(0, $"idineth.enc", false);
                byte[] data = new byte[235];
                int cur = 0;
                UInt64 curr = 0;
                UInt64 len = (UInt64)_oStream.Length;

                // The loop also stops as soon as a block fails, because st then becomes nonzero.
                while (cur < _oStream.Length && st == 0)
                {
                    if (ShouldStopUpdateThreads)
                    {
                        _oStream.Close();
                        st = -8;
                        break;
                    }
                    // Unlike the GD and AIAO routines, progress here is not halved and there is no
                    // polling phase, so this upload fills its whole share of the bar.
                    TaskSaveJournal.ReportProgress(offsetPercent + (int)(100 * curr / commonLenFiles));

                    int rc = _oStream.Read(data, 0, 235);
                    for (int tr = 0; tr < 10; tr++)
                    {
                        if (OpenFile_ == null)
                        {
                            OpenFile_ = Global.modbusClient.GetMemMap().OpenFile(0, Files[idxInFiles].UpdDevicePath, false);
                            continue;
                        }
                        if (Global.modbusClient.GetMemMap().SetBlockFile(OpenFile_[0], cur, data, rc) != null)
                            break;
                        if (tr == 9)
                        {
                            _oStream.Close();
                            st = -1;
                            break;
                        }
                    }
                    cur += rc;
                    curr += (UInt64)rc;
                }
                // Adds this file's full share, for example 20 for 28000 bytes out of 140000.
                offsetPercent += (int)(100 * curr / commonLenFiles);
                Global.modbusClient.GetMemMap().CloseFile(OpenFile_[0]);
                _oStream.Close();
                // st keeps its value here, so the flash command and the 15 s wait follow only a
                // loop that finished without error, and only then does the method return 1.

                if (st == 0)
                {
                    Global.modbusClient.GetMemMap().UpdatePOEsp();
                    Thread.Sleep(15000);
                    st = 1;
                }
            }
            catch (Exception)
            {
                _oStream.Close();
                st = -2;
            }
            Global.modbusClient.GetMemMap().SetEthBackpackAccess(false);
            Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(oldMb);
            Global.modbusClient.GetMemMap().GetId();


            return st;
        }

        /// <summary>
        /// Accepts decimal or a 0x/0X-prefixed hex string: "0x1A" parses the remaining "1A" as hex
        /// to 26, while "26" parses as decimal with the current culture. A bare "0x" leaves an
        /// empty string and fails, and a single character skips the prefix test. Returns TryParse's
        /// result, with val 0 on failure.
        /// </summary>
        private bool convertStrToUint16_DecOrHex(string strVal, out UInt16 val)
        {
            string prefix = (strVal.Length > 1) ? strVal.Substring(0, 2) : "";

            bool ret = false;
            if ((prefix == "0x") || (prefix == "0X"))
            {
                ret = UInt16.TryParse(strVal.Substring(2, strVal.Length - 2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out val);
            }
            else
                ret = UInt16.TryParse(strVal, out val);
            return ret;
        }

        /// <summary>
        /// Same rules at 32-bit width: "0xFFFFFFFF" gives 4294967295, while "0x100000000" overflows
        /// and returns false.
        /// </summary>
        private bool convertStrToUint32_DecOrHex(string strVal, out UInt32 val)
        {
            string prefix = (strVal.Length > 1) ? strVal.Substring(0, 2) : "";

            bool ret = false;
            if ((prefix == "0x") || (prefix == "0X"))
            {
                ret = UInt32.TryParse(strVal.Substring(2, strVal.Length - 2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out val);
            }
            else
                ret = UInt32.TryParse(strVal, out val);
            return ret;
        }

        /// <summary>
        /// Settings for one file transfer to a Modbus address: local and remote names, block size,
        /// open and read/write timeouts, and retry count, with the defaults shown.
        /// </summary>
        private class BgContext
        {
            public ushort mbAddr = 1;
            public string LocalFileName = "";
            public string RemoteFileName = "";
            public byte chunkSize = 240;
            public UInt32 openTimeoutMs = 10000;
            public UInt32 rwTimeoutMs = 200;
            public UInt32 retryCount = 5;
        }

        /// <summary>
        /// Copies the arguments into a new BgContext. The chunk size is always set to 243 rather
        /// than taken from an argument, and the range check keeps any chunk size within 1 to 243.
        /// </summary>
        private BgContext SetBgContext(string localFileName, string remoteFileName, ushort mbAddr, UInt32 openTimeoutMs, UInt32 rwTimeoutMs, UInt32 retryCount)
        {

            BgContext bgContext = new BgContext();
            bgContext.LocalFileName = localFileName;
            bgContext.RemoteFileName = remoteFileName;
            bgContext.chunkSize = 243;
            bgContext.openTimeoutMs = openTimeoutMs;
            bgContext.rwTimeoutMs = rwTimeoutMs;
            bgContext.retryCount = retryCount;
            bgContext.mbAddr = mbAddr;

            if ((bgContext.chunkSize < 1) || (bgContext.chunkSize > 243)) bgContext.chunkSize = 243; //incorrect chunk

            return bgContext;
        }

        /// <summary>
        /// Uploads the ESP image to the backpack at address 0xF7 as /u/idinesp.enc, reads the
        /// device's result and, if the password check passes, sends the flash command. Returns -6
        /// after five failed tries on one block, -4 on stop, -2 on an exception, and otherwise the
        /// GetResUpdateEsp32 value.
        /// </summary>
        int UpdateEsp32(ulong commonLenFiles, ref int offsetPercent)
        {
            int st = 0;
            uint oldMb = Global.modbusClient.GetMemMap().modbusTransport.AddrMb;
            Stream _oStream = new System.IO.FileStream(Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].PathToNewFIle, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            Global.modbusClient.GetMemMap().SetEthBackpackAccess(true);
            Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(0xF7);
            Global.modbusClient.GetMemMap().GetId();
            Global.modbusClient.GetMemMap().SetAccessAll(false);

            try
            {
                byte[] OpenFile_ = Global.modbusClient.GetMemMap().OpenFile(0, $"/u/idinesp.enc", false);
                byte[] data = new byte[235];
                int cur = 0;
                UInt64 curr = 0;
                UInt64 len = (UInt64)_oStream.Length;

                while (cur < _oStream.Length && st == 0)
                {
                    if (ShouldStopUpdateThreads)
                    {
                        _oStream.Close();
                        st = -4;
                        break;
                    }
                    TaskSaveJournal.ReportProgress(offsetPercent + (int)(100 * curr / commonLenFiles));

                    int rc = _oStream.Read(data, 0, 235);
                    // Five tries per block; a null handle is reopened at the same path, and if it
                    // is still missing on the fifth try the upload ends with -6.
                    for (int tr = 0; tr < 5; tr++)
                    {
                        if (OpenFile_ == null)
                        {
                            OpenFile_ = Global.modbusClient.GetMemMap().OpenFile(0, $"/u/idinesp.enc", false);
                            if (tr == 4)
                            {
                                _oStream.Close();
                                st = -6;
                                break;
                            }
                            continue;
                        }
                        if (Global.modbusClient.GetMemMap().SetBlockFile(OpenFile_[0], cur, data, rc) != null)
                            break;
                        if (tr == 4)
                        {
                            _oStream.Close();
                            st = -6;
                            break;
                        }
                    }
                    cur += rc;
                    curr += (UInt64)rc;
                }
                offsetPercent += (int)(100 * curr / commonLenFiles);
                if (OpenFile_ != null)
                    Global.modbusClient.GetMemMap().CloseFile(OpenFile_[0]);
                _oStream.Close();
                if (st == 0)
                {
                    // Gives the device seven seconds after the upload before its result is read.
                    Thread.Sleep(7000);
                    st = Global.modbusClient.GetMemMap().GetResUpdateEsp32();

                    // DoWork counts only 1 and 2 as success, so a result of 0 still flashes but is
                    // reported as an error. A declined password returns -4, as a stop does.
                    if (st == 2 || st == 1 || st == 0)
                    {
                        // checkedPass belongs to the view model passed to SetMv and is called here
                        // on the worker thread.
                        if (modelView.checkedPass())
                        {
                            Global.modbusClient.GetMemMap().UpdatePOEsp();
                            Thread.Sleep(7000);
                        }
                        else
                        {
                            st = -4;
                        }
                    }
                }
            }
            catch (Exception)
            {
                _oStream.Close();
                st = -2;
            }
            Global.modbusClient.GetMemMap().SetEthBackpackAccess(false);
            Global.modbusClient.GetMemMap().modbusTransport.SetAddrMb(oldMb);
            Global.modbusClient.GetMemMap().GetId();
            return st;
        }




        /// <summary>
        /// Offline path that sends nothing to the device. After a conditional warning about
        /// TimeBtMin, it reports success, adding a restart note when the T113 entry is flagged,
        /// then copies NewVershion into CurrentVershion and unflags every entry.
        /// </summary>
        public void UpdateFilesOffline()
        {
            // The warning appears only when TimeBtMin is strictly between 0 and 5 and the device
            // address is not 249.
            if (parent.M6.TimeBtMin.Value > 0 && parent.M6.TimeBtMin.Value < 5 && parent.DeviceData.AddrMb != 249)
            {
                MessageWindow.ShowDialogMessageYesNo("Для коректного обновления убедитесь что уставка \"Вермя отлючения BLE\" больше 5 или равна 0. \nПродолжить обновление?", "Предупреждение");

            }


            string message = $"Обновление успешно завершено";
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_T113].IsNeedUpdate)
                message += "\nДля завершения обновления, перезапустите устройство!";
            MessageWindow.ShowDialogMessage(message, "Предупреждение");
            for (int i = 0; i < Files.Count; i++)
            {
                Files[i].CurrentVershion = Files[i].NewVershion;
                Files[i].IsNeedUpdate = false;
            }

        }
        /// <summary>
        /// Starts an update run unless one is already in progress. It shows the progress bar,
        /// clears the stop flag, builds a new worker with progress and cancellation enabled, wires
        /// DoWork, worker_ProgressChanged and completeWork, pauses the parent's polling and starts
        /// the worker. userControl and parent must be set first.
        /// </summary>
        public void UpdateFiles()
        {
            bool isError = true;
            Thread.Sleep(2000);

            if (!isStartUpdate && isError)
            {
                ((IrisDinView)userControl).PbVisible();
                ShouldStopUpdateThreads = false;
                TaskSaveJournal = new BackgroundWorker();
                TaskSaveJournal.WorkerReportsProgress = true;
                TaskSaveJournal.WorkerSupportsCancellation = true;
                TaskSaveJournal.DoWork += new DoWorkEventHandler(DoWork);
                TaskSaveJournal.ProgressChanged +=
                  new ProgressChangedEventHandler(
                      worker_ProgressChanged);
                TaskSaveJournal.RunWorkerCompleted +=
                  new RunWorkerCompletedEventHandler(
                      completeWork);
                // Paused before the worker starts and resumed only at the end of completeWork.
                parent.IsPauseThreadUpdate = true;
                Thread.Sleep(100);
                TaskSaveJournal.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Returns true with no prompt when the T113 version is 172 or more; below that, it shows a
        /// warning and returns the user's yes/no answer. For example, version 171 prompts and 172
        /// does not.
        /// </summary>
        public bool CheckUpdateChanges()
        {
            bool ret = true;
            string strWrn = "";
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_T113].CurrentVershion < 172)
            {
                strWrn += "Для работы RSTP, HSR необходимо обновить рюкзак ETH_x2 через ВЕБ-интерфейс!\n";
                ret = false;
            }
            if (strWrn.Length > 0)
            {
                ret = MessageWindow.ShowDialogMessageYesNo($"{strWrn}\nПродолжить обновление?", "Предупреждение");
            }
            return ret;
        }
        /// <summary>
        /// Runs on the worker thread. It first adds up the sizes of every flagged entry whose file
        /// exists, which becomes the denominator for all progress figures. It then updates GD,
        /// AIAO0, AIAO1, ESP and T113 in that order. Each module that succeeds is unflagged, each
        /// failure sets IsError, and every attempted module stores its return code.
        /// </summary>
        private void DoWork(object? sender, DoWorkEventArgs arg)
        {
            isStartUpdate = true;
            arg.Result = new ResUpdateSoftware();
            ResUpdateSoftware rez = new ResUpdateSoftware();

            int ret = 0;
            int offsetPercent = 0;
            ulong commonLenFiles = 0;

            foreach (IRIS.Model.FirmwareInfo_Model item in Files)
            {
                if (item.IsNeedUpdate == false)
                    continue;
                if (File.Exists(item.PathToNewFIle) == false)
                    continue;
                // A zipped entry contributes the uncompressed size of its first entry, matching
                // the stream the routines actually send; a plain file contributes its length on
                // disk.
                if (item.IsZip)
                {
                    ZipFile _zip = ZipFile.Read(item.PathToNewFIle);
                    ZipEntry entr = _zip.Entries.FirstOrDefault();

                    commonLenFiles += (UInt64)entr.UncompressedSize;
                }
                else
                {
                    commonLenFiles += (UInt64)new FileInfo(item.PathToNewFIle).Length;
                }

            }

            // GD counts as done for return codes 0 and 1.
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_GD].IsNeedUpdate)
            {
                Thread.Sleep(1000);
                ret = UpdateGigaDevice32(commonLenFiles, ref offsetPercent);
                if (ret != 0 && ret != 1)
                {
                    rez.IsError[(int)UPD_FILE_IDX.UPD_FILE_GD] = true;
                }
                else
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_GD].IsNeedUpdate = false;
                }
                rez.ResultCode[(int)UPD_FILE_IDX.UPD_FILE_GD] = ret;
            }

            // True when AIAO0 is not flagged at the start. AIAO0 always uploads, and AIAO1 uploads
            // only when this is true, so when both are flagged AIAO1 gets only the flash command
            // after AIAO0's upload.
            bool isFirstAiaoWasUpd = true;
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_AIAO0].IsNeedUpdate)
            {
                isFirstAiaoWasUpd = false;
            }
            for (int i = (int)UPD_FILE_IDX.UPD_FILE_AIAO0; i <= (int)UPD_FILE_IDX.UPD_FILE_AIAO1; i++)
            {
                // Hidden entries are skipped even when flagged; an AIAO entry needs a return of 2
                // to count as done.
                if (Files[(int)i].IsNeedUpdate && Files[(int)i].IsVisible)
                {
                    Thread.Sleep(1000);
                    ret = UpdateGigaDeviceAiAo(commonLenFiles, ref offsetPercent, i - (int)UPD_FILE_IDX.UPD_FILE_AIAO0, (i == (int)UPD_FILE_IDX.UPD_FILE_AIAO0) | isFirstAiaoWasUpd);
                    if (ret != 2)
                    {
                        rez.IsError[(int)i] = true;
                    }
                    else
                    {
                        Files[(int)i].IsNeedUpdate = false;
                    }
                    rez.ResultCode[(int)i] = ret;
                }
            }

            // ESP counts as done for a return of 1 or 2.
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IsNeedUpdate)
            {
                Thread.Sleep(1000);
                ret = UpdateEsp32(commonLenFiles, ref offsetPercent);
                if (ret != 2 && ret != 1)
                {
                    rez.IsError[(int)UPD_FILE_IDX.UPD_FILE_ESP] = true;
                }
                else
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_ESP].IsNeedUpdate = false;
                }
                rez.ResultCode[(int)UPD_FILE_IDX.UPD_FILE_ESP] = ret;
            }
            // T113 needs IsVisible as well as the flag; UpdateEth runs with its default entry
            // index and counts as done for 1 or 2.
            if (Files[(int)UPD_FILE_IDX.UPD_FILE_T113].IsNeedUpdate && Files[(int)UPD_FILE_IDX.UPD_FILE_T113].IsVisible)
            {
                Thread.Sleep(1000);
                ret = UpdateEth(commonLenFiles, ref offsetPercent);
                if (ret != 2 && ret != 1)
                {
                    rez.IsError[(int)UPD_FILE_IDX.UPD_FILE_T113] = true;
                }
                else
                {
                    Files[(int)UPD_FILE_IDX.UPD_FILE_T113].IsNeedUpdate = false;
                }
                rez.ResultCode[(int)UPD_FILE_IDX.UPD_FILE_T113] = ret;
            }
            arg.Result = rez;
        }

        /// <summary>
        /// BackgroundWorker raises ProgressChanged on the synchronization context of the thread
        /// that started it, so the view can be updated here.
        /// </summary>
        private void worker_ProgressChanged(object? sender, ProgressChangedEventArgs e)
        {
            ((IrisDinView)userControl).UpdatePercent(e.ProgressPercentage);
        }

        /// <summary>
        /// Runs after DoWork ends. It clears the running flag, sets IsReconnectDevice so the next
        /// UpdateData rereads versions, and resets the bar. It then reports the outcome and finally
        /// resumes the parent's polling.
        /// </summary>
        private void completeWork(object? sender, RunWorkerCompletedEventArgs e)
        {

            isStartUpdate = false;
            IsReconnectDevice = true;
            ((IrisDinView)userControl).PbCollapsed();
            ((IrisDinView)userControl).UpdatePercent(0);

            try
            {

                // If DoWork threw, reading e.Result rethrows, so that case lands in the catch
                // below with the generic failure message.
                ResUpdateSoftware ret = (ResUpdateSoftware)e.Result;
                // IsErr becomes true if any module failed.
                foreach (bool item in ret.IsError)
                {
                    if (item == true)
                        ret.IsErr = true;
                }


                if (ret.IsErr)
                {
                    // No dialog is shown when CodeErrEsp32 or CodeErrGD equals -4; otherwise each
                    // failed module's code is listed on its own line.
                    if (ret.CodeErrEsp32 != -4 && ret.CodeErrGD != -4)
                    {
                        MessageWindow.ShowDialogMessage($"Не удалось выполнить обновление " +
                        $"{(ret.IsError[(int)UPD_FILE_IDX.UPD_FILE_ESP] ? $"\nКод ошибки индикации = {ret.ResultCode[(int)UPD_FILE_IDX.UPD_FILE_ESP]}" : "")}" +
                        $"{(ret.IsError[(int)UPD_FILE_IDX.UPD_FILE_T113] ? $"\nКод ошибки ethernet = {ret.ResultCode[(int)UPD_FILE_IDX.UPD_FILE_T113]}" : "")}" +
                        $"{(ret.IsError[(int)UPD_FILE_IDX.UPD_FILE_GD] ? $"\nКод ошибки базы = {ret.ResultCode[(int)UPD_FILE_IDX.UPD_FILE_GD]}" : "")}" +
                        $"{(ret.IsError[(int)UPD_FILE_IDX.UPD_FILE_AIAO0] ? $"\nКод ошибки AIAO1 = {ret.ResultCode[(int)UPD_FILE_IDX.UPD_FILE_AIAO0]}" : "")}" +
                        $"{(ret.IsError[(int)UPD_FILE_IDX.UPD_FILE_AIAO1] ? $"\nКод ошибки AIAO2 = {ret.ResultCode[(int)UPD_FILE_IDX.UPD_FILE_AIAO1]}" : "")}", "Предупреждение");
                    }
                }
                else
                {
                    MessageWindow.ShowDialogMessage($"Обновление успешно завершено", "Предупреждение");
                }
            }
            catch
            {
                MessageWindow.ShowDialogMessage($"Не удалось выполнить обновление, произошло исключение", "Предупреждение");
            }
            parent.IsPauseThreadUpdate = false;
        }

        /// <summary>
        /// Asks the device to restart through the shared client.
        /// </summary>
        public void TestReload()
        {
            Global.modbusClient.GetMemMap().RestartDevice();
        }

        /// <summary>
        /// Must be called before UpdateFiles, UpdateFilesOffline or the end of an update run,
        /// because all of them use parent.
        /// </summary>
        public void SetParent(IrisDinModelView irisModel)
        {
            parent = irisModel;
        }
    }
}
