/*
 * A WPF view lists oscillograms recorded on a device, lets the operator start or delete
 * recordings, and saves them to disk in COMTRADE format. While the control is visible, a task
 * keeps the model view updated. A per-row toggle downloads one recording and a header toggle
 * downloads all of them; both go through StartDownOscills, which runs a BackgroundWorker that
 * reads each file from the device in blocks over Modbus, parses it and writes .cfg/.dat files. The
 * isLockmutexOscil flag and modelView.IsPause stay set from the start of DoWork until
 * completeWork, so only one download runs at a time. The last chosen folder is kept in the current
 * user's registry.
 */
using Microsoft.Win32;
using Modbus.ModbusClientNS;
using ModbusLib;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TortaNex;
using System.Threading;
using System.ComponentModel;
using IRIS.Controls;
using IRIS.Model;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Windows.Markup;
using System.CodeDom.Compiler;
using IRIS.ModelView.IrisO2;
using System.Windows.Controls.Primitives;
using System.IO;

namespace IRIS.View.IrisO2View
{
    /// <summary>
    /// Interaction logic for OscillographO2View.xaml
    /// </summary>
    public partial class OscillographO2View : UserControl
    {
        /// <summary>
        /// Taken from the DataContext set by the XAML, so InitializeComponent must run before it is
        /// read.
        /// </summary>
        public O2Oscilograph_ModelView modelView;
        private Task UpdateDataTask_;
        private CancellationTokenSource UpdateDataTask_CancelSource;
        private uint curOsc = 0;
        /// <summary>
        /// Set at the start of DoWork on the worker thread and cleared in completeWork; while it is
        /// true, both download toggles either cancel the running worker or refuse to start another.
        /// </summary>
        private bool isLockmutexOscil = false; //используется для синхронизации между расчетами 
        /// <summary>
        /// Replaced by a new worker on each StartDownOscills call; the click handlers cancel
        /// whichever worker is current.
        /// </summary>
        private BackgroundWorker workerDownloadOscills = null;

        public OscillographO2View()
        {
            InitializeComponent();
            modelView = (O2Oscilograph_ModelView)this.DataContext;
            // Gives the model view a back-reference to this control.
            modelView.userControl = this;

            this.IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    // Each time the control becomes visible, a fresh token source and task are
                    // created, so cancelling on hide stops only the task started by the last show.
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(() =>
                    {
                        modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token);
                    });
                    UpdateDataTask_.Start();
                }
                else
                {
                    if (UpdateDataTask_ != null)
                        UpdateDataTask_CancelSource.Cancel();
                }
            };
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            M4_PoSignNinja InPo = (M4_PoSignNinja)((CheckBox)sender).DataContext;
            // The mask with only this row's bit set is written only when that bit is currently
            // clear in MaskValue. For example, NumBitPo 3 tests and writes 8.
            if ((InPo.pPoFlagsDo.MaskValue & (1 << InPo.NumBitPo)) == 0)
                InPo.pPoFlagsDo.MaskValue = (1 << InPo.NumBitPo);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            M4_PoSignNinja InPo = (M4_PoSignNinja)((CheckBox)sender).DataContext;
            // Mirror of CheckBox_Checked: the single-bit mask is written only when that bit is
            // currently set.
            if ((InPo.pPoFlagsDo.MaskValue & (1 << InPo.NumBitPo)) > 0)
                InPo.pPoFlagsDo.MaskValue = (1 << InPo.NumBitPo);
        }

        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int iSelected = cb.SelectedIndex;

            if (iSelected < 0 || cb.SelectedItem == null)
                return;

            // If the selected item differs from the item at the selected index, it is reassigned
            // so the two agree.
            if (cb.SelectedItem != cb.Items[iSelected]) cb.SelectedItem = cb.Items[iSelected];
        }

        private void TBut_DownloadAllOsc_Click(object sender, RoutedEventArgs e)
        {
            // Clicking while a download runs leaves the toggle unchecked: an uncheck cancels the
            // worker, and a check is undone. The method then returns without opening a dialog.
            if (TBut_DownloadAllOsc.IsChecked == false && isLockmutexOscil)
            {
                workerDownloadOscills?.CancelAsync();
            }

            if (TBut_DownloadAllOsc.IsChecked == true && isLockmutexOscil) TBut_DownloadAllOsc.IsChecked = false;

            if (isLockmutexOscil)
                return;

            System.Windows.Forms.FolderBrowserDialog SaveOsc = new System.Windows.Forms.FolderBrowserDialog();
            string val = GetPathReg();
            // Starts in the folder saved in the registry, or c:\ when no value is stored.
            SaveOsc.SelectedPath = (val == null) ? @"c:\" : val;
            if (SaveOsc.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SetPathToReg(SaveOsc.SelectedPath);
                // A batch download starts at list position 1 and covers CountOscil entries. Each
                // file takes its list entry's name, because no name is passed.
                StartDownOscills(1, (int)modelView.CountOscil, SaveOsc.SelectedPath);
            }
            else TBut_DownloadAllOsc.IsChecked = false;
        }

        private void bt_puskOscill_Click(object sender, RoutedEventArgs e)
        {
            // The device command is sent only after modelView.checkedPass succeeds.
            if (!modelView.checkedPass())
                return;
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).PuskOscill();
        }

        private void BT_DeleteOscill_Click(object sender, RoutedEventArgs e)
        {
            if (!modelView.checkedPass())
                return;
            // Asks for confirmation after the password check and before DeleteAllOscill runs.
            if (MessageWindow.ShowDialogMessageYesNo("Продолжить удаление всех осциллограмм?", "Информация"))
                modelView.DeleteAllOscill();
        }

        private bool NewEvetsAuthorization()
        {
            return modelView.NewEvetsAuthorization();
        }

        private void DownloadsOsc_Click(object sender, RoutedEventArgs e)
        {
            // Same rule as the batch toggle: while a download runs, this toggle can only cancel it
            // and cannot start another.
            if (isLockmutexOscil && (sender as ToggleButton).IsChecked == false)
            {
                workerDownloadOscills?.CancelAsync();
                return;
            }

            if (isLockmutexOscil && (sender as ToggleButton).IsChecked == true) (sender as ToggleButton).IsChecked = false;

            if (isLockmutexOscil)
                return;

            System.Windows.Forms.SaveFileDialog SaveOsc = new System.Windows.Forms.SaveFileDialog();
            string val = GetPathReg();
            SaveOsc.InitialDirectory = (val == null) ? @"c:\" : val;
            SaveOsc.FileName = ((M5_Oscill)(sender as ToggleButton).DataContext).NameOscForPk;
            SaveOsc.Filter = "All files (*.*)|*.*|Osc file (*)|*";
            SaveOsc.FilterIndex = 2;
            SaveOsc.RestoreDirectory = true;

            if (SaveOsc.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only the .cfg name is checked, because DoWork appends .cfg and .dat to the
                // chosen name.
                if (File.Exists(SaveOsc.FileName + ".cfg"))
                {
                    if (!MessageWindow.ShowDialogMessageYesNo("Такой файл уже существует. Перезаписать файл?", "Предупреждение"))
                    {
                        (sender as ToggleButton).IsChecked = false;
                        return;
                    }
                }
                // The dialog's full path is split, so the folder goes to the registry and the
                // worker, and the bare name becomes the output base name.
                var name = System.IO.Path.GetFileName(SaveOsc.FileName);
                var path = System.IO.Path.GetDirectoryName(SaveOsc.FileName);

                SetPathToReg(path);
                // Downloads just this row, starting at its IdxOsc, which DoWork treats as a
                // 1-based list position.
                StartDownOscills(((M5_Oscill)(sender as ToggleButton).DataContext).IdxOsc, 1, path, name);
            }
            else (sender as ToggleButton).IsChecked = false;
        }

        /// <summary>
        /// Passed to the worker as a boxed copy of this struct. DoWork changes its local copy and
        /// must store it back into arg.Result for completeWork to see the new countDownOscill.
        /// </summary>
        private struct WorkParam
        {
            public uint countDownOscill;
            public uint offset;
            public int count;
            public string pathFolder;
            public string nameOscill;
        }

        /// <summary>
        /// Must be called on the UI thread, so that ProgressChanged and RunWorkerCompleted are
        /// raised there and may touch controls.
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
            //Назначаем обработчики событий
            workerDownloadOscills.DoWork += new DoWorkEventHandler(DoWork);
            workerDownloadOscills.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            workerDownloadOscills.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork);
            workerDownloadOscills.RunWorkerAsync(wp);
        }
        // DoWork
        void DoWork(object sender, DoWorkEventArgs arg)
        {
            isLockmutexOscil = true;
            modelView.IsPause = true;

            if (arg.Argument == null) return;
            WorkParam wp = (WorkParam)arg.Argument;
            // Stored at once so completeWork has a result even if no file is saved.
            arg.Result = wp;

            for (uint j = 0; j < wp.count; j++)
            {
                curOsc = j;
                // offset is 1-based, so the list element is offset - 1. It is advanced after each
                // file, saved or skipped.
                modelView.OscillsInfo.ElementAt((int)wp.offset - 1).IsStartDonwloadOsc = true;
                uint i = modelView.OscillsInfo.ElementAt((int)wp.offset - 1).IdOsc;
                // The device file name is the recording's IdOsc in four digits, for example IdOsc
                // 7 gives /OSC/0007.cff.
                string numOsc = "/OSC/" + i.ToString("0000");
                numOsc += ".cff";

                var fileInf = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFileInf(2, numOsc);
                // A missing or empty file is reported and skipped, and is not counted in
                // countDownOscill.
                if (fileInf == null || fileInf.sizeFile == 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + numOsc, "Предупреждение");
                    }));
                    modelView.OscillsInfo.ElementAt((int)wp.offset - 1).IsStartDonwloadOsc = false;
                    wp.offset++;
                    continue;
                }

                IvaOscill newOsc = new IvaOscill();
                int sizeFile = (int)fileInf.sizeFile;
                byte[] data = new byte[sizeFile];
                int readed = 0;
                while (readed < sizeFile)
                {
                    // Cancellation is checked only between blocks. The open file is closed and the
                    // worker returns, leaving arg.Result at the last saved copy.
                    if (workerDownloadOscills.CancellationPending)
                    {
                        Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(fileInf.id, false);
                        return;
                    }
                    // At most 241 bytes are requested per call. For a 500-byte file the requests
                    // are 241 and 241 (259/241 is 1) and then 18, which is 18 % 241.
                    byte sizeBlock = (sizeFile - readed) / 241 > 0 ? (byte)241 : (byte)((sizeFile - readed) % 241);
                    byte[] block = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetBlockFile(fileInf.id, readed, sizeBlock);
                    // A null or header-only reply ends the loop early, and the partly filled data
                    // buffer goes on to Parse.
                    if (block == null || block.Length <= 5)
                        break;
                    // The percentage is taken before this block is copied, for example 241 of 500
                    // bytes read gives 48. The wp copy lets the handler find the row by its
                    // offset.
                    workerDownloadOscills?.ReportProgress((int)((double)readed / (double)sizeFile * 100d), wp);
                    // Each returned block carries a 5-byte header before the file bytes, so
                    // copying starts at index 5 and takes the payload actually returned, capped
                    // at sizeBlock.
                    int payloadSize = Math.Min(sizeBlock, block.Length - 5);
                    Array.Copy(block, 5, data, readed, payloadSize);
                    readed += payloadSize;
                }

                try
                {
                    // A parse failure shows a message and skips this recording without writing
                    // COMTRADE files.
                    newOsc.Parse(data, TortaNex.DevicesIris.IrisNinja, -1);
                }
                catch (Exception)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + numOsc, "Предупреждение");
                    }));
                    Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(fileInf.id, false);
                    modelView.OscillsInfo.ElementAt((int)wp.offset - 1).IsStartDonwloadOsc = false;
                    wp.offset++;
                    continue;
                }

                // Output files take the name chosen in the save dialog, or the list entry's name
                // in a batch download, and get .cfg and .dat extensions.
                string tempRuy = wp.pathFolder + "\\" + (string.IsNullOrEmpty(wp.nameOscill) ? modelView.OscillsInfo.ElementAt((int)wp.offset - 1).NameOscForPk : wp.nameOscill);
                OscillogramToComtradeConverter.CreateComtradeFiles(newOsc, tempRuy + ".cfg", tempRuy + ".dat", 0);
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(fileInf.id, false);
                modelView.OscillsInfo.ElementAt((int)wp.offset - 1).IsStartDonwloadOsc = false;
                wp.offset++;
                wp.countDownOscill++;
                arg.Result = wp;
                // Waits 100 ms before moving to the next recording.
                Thread.Sleep(100);
            }
        }

        // Progress
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            WorkParam wp = (WorkParam)e.UserState;
            // Runs on the UI thread and writes the percentage to the list entry at the 1-based
            // offset carried by the reported copy.
            modelView.OscillsInfo.ElementAt((int)wp.offset - 1).PercentDownload = e.ProgressPercentage;
        }
        // Complete
        void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Row percentages, the lock flag, IsPause and the batch toggle are reset before
                // e.Result is read, so they are restored even if reading the result throws into
                // the empty catch.
                modelView.ResetOscillInfoPercentDown();
                isLockmutexOscil = false;
                modelView.IsPause = false;
                TBut_DownloadAllOsc.IsChecked = false;
                string str = "Запись осциллограмм завершена. \nКоличество записанных осциллограмм: ";
                WorkParam wp = (WorkParam)e.Result;
                MessageWindow.ShowDialogMessage(str + wp.countDownOscill.ToString(), "Информация");
            }
            catch { }
        }

        private string GetPathReg()
        {
            // Reads the Path value under HKCU\MT\KIWI. A missing value gives null, and the callers
            // then fall back to c:\.
            object res = Registry.CurrentUser.OpenSubKey("MT").OpenSubKey("KIWI").GetValue("Path");
            if (res == null)
                return null;
            return res.ToString();
        }

        private void SetPathToReg(string path)
        {
            // The subkey is opened writable so the chosen folder can be saved and offered by the
            // next dialog.
            Registry.CurrentUser.OpenSubKey("MT").OpenSubKey("KIWI", true).SetValue("Path", path);
        }
    }
}
