/*
 * Code-behind for an oscillogram control, using the same visibility-driven refresh loop as the
 * monitoring view. Signal checkboxes write single-bit masks. Download buttons start a
 * BackgroundWorker that reads each oscillogram file from the device in blocks, parses it into an
 * IvaOscill and writes a COMTRADE .cfg/.dat pair. isLockmutexOscil and modelView.IsPause are set
 * when the worker starts and cleared in completeWork, which blocks a second download and pauses
 * the refresh meanwhile. The last chosen folder is kept in the current user's registry.
 */
using IRIS.ModelView.IrisNinja;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO.Compression;
using IRIS.Controls;
using Microsoft.Win32;
using System.Threading.Tasks;
using IRIS.Model;
using TortaNex;
using Modbus.ModbusClientNS;
using Modbus.Utility;
using Microsoft.Win32.SafeHandles;
using Modbus.MemoryMap;

namespace IRIS.View.IrisNinjaView
{
    /// <summary>
    /// Логика взаимодействия для OscillographView.xaml
    /// </summary>
    public partial class OscillographView : UserControl
    {
        public NinjaOscilograph_ModelView modelView;

        /// <summary>
        /// Download parameters: offset is the 1-based position in OscillsInfo, and count is how
        /// many oscillograms to attempt. Because this is a struct, DoWork works on its own copy and
        /// publishes progress through arg.Result.
        /// </summary>
        private struct WorkParam
        {
            public uint countDownOscill;
            public uint offset;
            public int count;
            public string pathFolder;
            public string nameOscill;
        }

        private Task UpdateDataTask_;
        private CancellationTokenSource UpdateDataTask_CancelSource;
        public OscillographView()
        {
            InitializeComponent();
            modelView = (NinjaOscilograph_ModelView)DataContext;
            modelView.userControl = this;

            // A new token source is made on every show, so hiding cancels only the latest refresh
            // task.
            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(() => modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token));
                    UpdateDataTask_.Start();
                }
                else
                    if (UpdateDataTask_ != null)
                    UpdateDataTask_CancelSource.Cancel();
            };
        }




        /// <summary>
        /// Writes the single-bit value 1 &lt;&lt; NumBitPo (NumBitPo 3 gives 8) only when that bit
        /// is currently clear, so an already set bit triggers no write.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            M4_PoSignNinja mpo = (M4_PoSignNinja)((CheckBox)sender).DataContext;
            if ((mpo.pPoFlagsDo.MaskValue & (1 << mpo.NumBitPo)) == 0)
            {
                mpo.pPoFlagsDo.MaskValue = 1 << mpo.NumBitPo;
            }
        }
        /// <summary>
        /// Writes the same single-bit value as the Checked handler, but only when that bit is
        /// currently set.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            M4_PoSignNinja mpo = (M4_PoSignNinja)((CheckBox)sender).DataContext;
            if ((mpo.pPoFlagsDo.MaskValue & (1 << mpo.NumBitPo)) > 0)
            {
                mpo.pPoFlagsDo.MaskValue = 1 << mpo.NumBitPo;
            }
        }


        /// <summary>
        /// Does nothing when there is no selection. Otherwise it reassigns SelectedItem to the item
        /// at SelectedIndex whenever the two differ.
        /// </summary>
        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox aa = (ComboBox)sender;
            int idx = aa.SelectedIndex;
            if (idx < 0 || aa.SelectedItem == null) return;
            if (aa.SelectedItem != aa.Items[idx])
            {
                aa.SelectedItem = aa.Items[idx];
            }
        }


        /// <summary>
        /// isLockmutexOscil is true from the start of DoWork until completeWork, and
        /// workerDownloadOscills always refers to the most recently started worker.
        /// </summary>
        uint curOsc;
        bool isLockmutexOscil;
        BackgroundWorker workerDownloadOscills;


        /// <summary>
        /// While a download runs, unchecking this button requests cancellation and checking it is
        /// reverted; either way the handler returns. Otherwise it asks for a folder and downloads
        /// every oscillogram, starting from offset 1.
        /// </summary>
        private void TBut_DownloadAllOsc_Click(object sender, RoutedEventArgs e)
        {
            if (isLockmutexOscil && TBut_DownloadAllOsc.IsChecked == false)
            {
                if (workerDownloadOscills != null) workerDownloadOscills.CancelAsync();
            }
            else if (isLockmutexOscil && TBut_DownloadAllOsc.IsChecked == true)
                TBut_DownloadAllOsc.IsChecked = false;
            if (isLockmutexOscil) return;

            System.Windows.Forms.FolderBrowserDialog saveFileDialog = new System.Windows.Forms.FolderBrowserDialog();
            string path = GetPathReg();
            // Falls back to c:\ when the registry holds no saved path.
            saveFileDialog.SelectedPath = path == null ? "c:\\" : path;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SetPathToReg(saveFileDialog.SelectedPath);
                StartDownOscills(1, modelView.CountOscil, saveFileDialog.SelectedPath);
            }
            else
                TBut_DownloadAllOsc.IsChecked = false;
        }

        private void bt_puskOscill_Click(object sender, RoutedEventArgs e)
        {
            if (!modelView.checkedPass()) return;
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).PuskOscill();
        }

        private void BT_DeleteOscill_Click(object sender, RoutedEventArgs e)
        {
            if (!modelView.checkedPass()) return;
            if (MessageWindow.ShowDialogMessageYesNo("Продолжить удаление всех осциллограмм?", "Информация"))
                modelView.DeleteAllOscill();
        }
        bool NewEvetsAuthorization()
        {
            return modelView.NewEvetsAuthorization();
        }

        /// <summary>
        /// Per-row toggle whose DataContext is an M5_Oscill. While a download runs, unchecking
        /// cancels and checking is undone, exactly like the download-all button.
        /// </summary>
        private void DownloadsOsc_Click(object sender, RoutedEventArgs e)
        {
            if (isLockmutexOscil && (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == false)
            {
                if (workerDownloadOscills != null) workerDownloadOscills.CancelAsync();
                return;
            }
            else if (isLockmutexOscil && (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == true)
                (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
            if (isLockmutexOscil) return;


            System.Windows.Forms.SaveFileDialog saveFileDialog =new System.Windows.Forms.SaveFileDialog();
            string path = GetPathReg();
            saveFileDialog.InitialDirectory = path == null ? "c:\\" : path;
            saveFileDialog.FileName = ((IRIS.Model.M5_Oscill)((sender as System.Windows.Controls.Primitives.ToggleButton).DataContext)).NameOscForPk;
            saveFileDialog.Filter = "All files (*.*)|*.*|Osc file (*)|*";
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only the .cfg name is checked for an existing file. Declining the overwrite
                // unchecks the toggle and aborts.
                if (File.Exists(saveFileDialog.FileName + ".cfg") && !MessageWindow.ShowDialogMessageYesNo("Такой файл уже существует. Перезаписать файл?", "Предупреждение"))
                {
                    (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
                    return;
                }
                string fileName = Path.GetFileName(saveFileDialog.FileName);
                string folder = Path.GetDirectoryName(saveFileDialog.FileName);
                SetPathToReg(folder);
                // Downloads just this row: offset is its IdxOsc, count is 1, and the chosen file
                // name replaces NameOscForPk.
                StartDownOscills(((M5_Oscill)((sender as System.Windows.Controls.Primitives.ToggleButton).DataContext)).IdxOsc, 1, folder, fileName);
            }
            else
                (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
        }

        /// <summary>
        /// Creates a new worker on every call and stores it in the field, so the cancel handlers
        /// reach the running one.
        /// </summary>
        public void StartDownOscills(uint offset, int count, string pathFolder, string nameOscill = "")
        {
            WorkParam workParam = new WorkParam()
            {
                offset = offset,
                count = count,
                pathFolder = pathFolder,
                nameOscill = nameOscill,
                countDownOscill = 0,
            };
            workerDownloadOscills = new BackgroundWorker();
            workerDownloadOscills.WorkerReportsProgress = true;
            workerDownloadOscills.WorkerSupportsCancellation = true;
            workerDownloadOscills.DoWork += DoWork;
            workerDownloadOscills.ProgressChanged += worker_ProgressChanged;
            workerDownloadOscills.RunWorkerCompleted += completeWork;
            workerDownloadOscills.RunWorkerAsync(workParam);
        }
        /// <summary>
        /// Runs on the worker thread. The lock and pause flags are set before the argument check,
        /// and only completeWork clears them.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            isLockmutexOscil = true;
            modelView.IsPause = true;
            if (arg.Argument == null) return;
            WorkParam workParam = (WorkParam)arg.Argument;
            arg.Result = workParam;
            bool useCompression = false;

            // offset advances on every pass, failed ones included. For example, offset 1 with
            // count 3 visits OscillsInfo elements 0, 1 and 2.
            for (uint i = 0; i < workParam.count; i++)
            {
                curOsc = i;
                modelView.OscillsInfo.ElementAt((int)workParam.offset - 1).IsStartDonwloadOsc = true;
                uint numberOsc = modelView.OscillsInfo.ElementAt((int)workParam.offset - 1).IdOsc;
                string name;
                // With useCompression false, the device path becomes /OSC/ plus the four-digit id
                // plus .cff; for example, id 12 gives /OSC/0012.cff.
                if (useCompression)
                    name = "/OSC/" + numberOsc.ToString("0000") + ".gzi";
                else
                    name = "/OSC/" + numberOsc.ToString("0000") + ".cff";

                // A null result or a zero file size counts as failure. A message is shown on the
                // UI thread (Invoke waits for it), the row flag is cleared, and the loop moves to
                // the next oscillogram.
                Modbus.MemoryMap.MemoryMapDevice.FileInfomations f_inf = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFileInf((Byte)2, name);
                if (f_inf == null || f_inf.sizeFile == 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + name, "Предупреждение");
                    }));
                    modelView.OscillsInfo.ElementAt((int)workParam.offset - 1).IsStartDonwloadOsc = false;
                    workParam.offset++;
                    continue;
                }
                IvaOscill iva = new IvaOscill();
                int l = (int)f_inf.sizeFile;
                byte[] result = new byte[l];
                int cnt = 0;
                while (cnt < l)
                {
                    // On cancel, the device file is closed and the method returns. arg.Result
                    // still holds the copy from the last finished oscillogram, so the completion
                    // count covers only the saved ones.
                    if (workerDownloadOscills.CancellationPending)
                    {
                        Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(f_inf.id);
                        return;
                    }
                    // Requests 241 bytes while at least that many remain, then the remainder; for
                    // example, a 500-byte file is read as 241, 241 and 18.
                    byte rret = (l - cnt) / 241 > 0 ? (byte)241 : (byte)((l - cnt) % 241);
                    byte[] a = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetBlockFile(f_inf.id, cnt, rret);
                    // Each reply has a 5-byte header (byte 0, then a DWord at bytes 1–4) and the
                    // data after it. A null or header-only reply ends the block loop, and the
                    // partly filled buffer is still parsed.
                    if (a == null || a.Length <= 5) break;
                    byte dd = a[0];
                    UInt32 addr = (UInt32)Modbus.Utility.Convert.GetDWord(a, 1);
                    // The percentage is taken before this block is copied; for example, cnt 241 of
                    // 500 reports 48.
                    if(workerDownloadOscills!=null)
                        workerDownloadOscills.ReportProgress((int)((double)cnt / (double)l * 100), workParam);
                    // Capping the copy at the requested size keeps an oversized reply from writing
                    // past this block's place in result.
                    int payloadSize = Math.Min(rret, a.Length - 5);
                    Array.Copy(a, 5, result, cnt, payloadSize);
                    cnt += payloadSize;
                }
                // A parse exception shows a message, closes the device file and skips to the next
                // oscillogram.
                try
                {
                    if (useCompression)
                    {
                         using (MemoryStream decompressedStream = new MemoryStream())
                        {
                            using (MemoryStream compressedStream = new MemoryStream(result))
                            using (GZipStream decompressor = new GZipStream(compressedStream, CompressionMode.Decompress))
                            {
                                int size = 4096;
                                byte[] buffer = new byte[size];
                                int numRead;
                                do
                                {
                                    numRead = decompressor.Read(buffer, 0, size);
                                    decompressedStream.Write(buffer, 0, numRead);
                                } while (numRead == size);
                                iva.Parse(decompressedStream.ToArray(), DevicesIris.IrisNinja, -1);
                            }
                        }
                    }
                    else
                    {
                        iva.Parse(result, DevicesIris.IrisNinja, -1);
                    }
                }
                catch (Exception)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + name, "Предупреждение");
                    }));
                    Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(f_inf.id);
                    modelView.OscillsInfo.ElementAt((int)workParam.offset - 1).IsStartDonwloadOsc = false;
                    workParam.offset++;
                    continue;
                }

                // The name given by a single-row download wins; otherwise the row's NameOscForPk
                // is used. The .cfg and .dat files share this base path.
                string fileNameOsc = string.IsNullOrEmpty(workParam.nameOscill) ? modelView.OscillsInfo.ElementAt((int)workParam.offset - 1).NameOscForPk : workParam.nameOscill;
                string pathtosave = workParam.pathFolder + "\\" + fileNameOsc;
                OscillogramToComtradeConverter.CreateComtradeFiles(iva, pathtosave + ".cfg", pathtosave + ".dat");
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(f_inf.id);
                modelView.OscillsInfo.ElementAt((int)workParam.offset - 1).IsStartDonwloadOsc = false;
                workParam.offset++;
                workParam.countDownOscill++;
                arg.Result = workParam;
                // Waits 100 ms between oscillograms.
                Thread.Sleep(100);
            }

            
        }
        /// <summary>
        /// Uses the offset in UserState to find the row whose download percentage is updated.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            WorkParam workParam = (WorkParam)e.UserState;
            modelView.OscillsInfo.ElementAt((int)workParam.offset - 1).PercentDownload = e.ProgressPercentage;
        }
        /// <summary>
        /// Resets percentages, releases the lock, resumes refresh and unchecks the download-all
        /// button before the count message. Any exception is swallowed, for example when Result is
        /// null after an empty argument, or when DoWork threw and reading Result rethrows.
        /// </summary>
        private void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                modelView.ResetOscillInfoPercentDown();
                isLockmutexOscil = false;
                modelView.IsPause = false;
                TBut_DownloadAllOsc.IsChecked = false;
                string msg = "Запись осциллограмм завершена. \nКоличество записанных осциллограмм: ";
                var a = (WorkParam)e.Result;
                MessageWindow.ShowDialogMessage(msg + a.countDownOscill.ToString(), "Информация");
            }
            catch { }
        }
        /// <summary>
        /// Reads the Path value under HKCU\MT\KIWI and returns null when that value is absent.
        /// </summary>
        private string GetPathReg()
        {
            object path = Registry.CurrentUser.OpenSubKey("MT").OpenSubKey("KIWI").GetValue("Path");
            return path != null ? path.ToString() : null;
        }
        /// <summary>
        /// Opens KIWI writable and stores the folder, so the next dialog opens there.
        /// </summary>
        private void SetPathToReg(string path)
        {
            Registry.CurrentUser.OpenSubKey("MT").OpenSubKey("KIWI", true).SetValue("Path", path);
        }
    }
}
