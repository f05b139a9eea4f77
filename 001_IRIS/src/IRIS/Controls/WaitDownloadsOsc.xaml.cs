/*
 * Downloads a run of oscillogram files from the device through the shared Modbus client on a
 * BackgroundWorker and saves each as a COMTRADE pair. initWindow packs offset, count and target
 * folder into a WorkParam and starts the worker; the parameterless constructor starts nothing.
 * DoWork opens each file, reads it in 241-byte blocks, parses it and writes .cfg and .dat files.
 * curOsc, shared with the UI thread, and the progress reports drive the two progress bars.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using Microsoft.Win32;
using TortaNex;
using Modbus.ModbusClientNS;
using Modbus.MemoryMap;
using Modbus.Utility;

namespace IRIS.Controls
{
    /// <summary>
    /// Логика взаимодействия для WaitDownloadsOsc.xaml
    /// </summary>
    public partial class WaitDownloadsOsc : Window
    {
        BackgroundWorker worker;
        /// <summary>
        /// Index of the file being downloaded; written by the worker thread and read by
        /// worker_ProgressChanged.
        /// </summary>
        uint curOsc;

        struct WorkParam
        {
            public uint offset;
            public int count;
            public String pathFolder;
            public string nameOscill;
        };
       
        public WaitDownloadsOsc()
        {
            InitializeComponent();
        }
       
       public WaitDownloadsOsc(uint offset, int count, string pathFolder)
        {
            InitializeComponent();
            initWindow(offset, count, pathFolder);
        }
        public void initWindow(uint offset, int count, string pathFolder)
        {
           WorkParam parm = new WorkParam();
            
            parm.offset = offset;
            parm.count = count;
            parm. pathFolder=pathFolder;
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(completeWork);
            worker.RunWorkerAsync(parm);
        }

        private void DoWork(object sender, DoWorkEventArgs arg)
        {
            if(arg.Argument==null)
            {
                return;
            }
            WorkParam par = (WorkParam)(arg.Argument);
            
            // A count of zero or less skips the loop, so the worker completes at once.
            for (curOsc = 0; curOsc < par.count; curOsc++)
            {
                // The offset is advanced before use, so offset 10 fetches /OSC/0011.cff first,
                // padded to four digits.
                par.offset++;
                string BasicName = "/OSC/" + par.offset.ToString("0000") + ".cff";
                MemoryMapDevice.FileInfomations fInfo = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).OpenFileInf(2, BasicName);
                // A missing or empty file is reported on the UI thread and skipped, and the loop
                // goes on with the next offset.
                if (fInfo == null || fInfo.sizeFile == 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageWindow.ShowDialogMessage("Не удалось сохранить файл осциллограммы: " + BasicName, "Предупреждение");
                    }));
                    continue;
                }
                par.nameOscill = BasicName;

                IvaOscill Data = new IvaOscill();
                int fileSize = (int)fInfo.sizeFile;
                byte[] fileContentsOutput = new byte[fileSize];
                int numPack = 0;
                while (numPack < fileSize)
                {
                    byte sizeRead;
                    // Whole 241-byte blocks are read while they fit, then the remainder: a
                    // 500-byte file reads 241, 241, then 18.
                    if ((fileSize - numPack) / 241 > 0)
                        sizeRead = 241;
                    else
                        sizeRead = (byte)((fileSize - numPack) % 241);

                    byte[] blockFileReaded = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetBlockFile((byte)fInfo.id, numPack, sizeRead);
                    // A null or header-only reply ends the read, leaving the unread tail of the
                    // buffer zero.
                    if (blockFileReaded == null || blockFileReaded.Length <= 5)
                        break;

                    // Each reply has a 5-byte header, the file id byte and a DWord offset, and the
                    // payload follows from index 5.
                    byte id = blockFileReaded[0];
                    uint offset = (uint)Modbus.Utility.Convert.GetDWord(blockFileReaded, 1);
                    // The percentage is taken before this block is copied, so it counts only bytes
                    // already received.
                    worker?.ReportProgress((int)((double)numPack / fileSize * 100), par);

                    int payloadSize = Math.Min(sizeRead, blockFileReaded.Length - 5);
                    Array.Copy(blockFileReaded, 5, fileContentsOutput, numPack, payloadSize);
                    numPack += payloadSize;
                }
                Data.Parse(fileContentsOutput, TortaNex.DevicesIris.IrisClassic, -1);

                // Output is named by the offset, e.g. folder\osc.11.cfg and folder\osc.11.dat.
                string localFileName = par.pathFolder + "\\osc." + par.offset;
                OscillogramToComtradeConverter.CreateComtradeFiles(Data, localFileName + ".cfg", localFileName + ".dat");
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).CloseFile(fInfo.id);
                System.Threading.Thread.Sleep(100);
            }
        }
     
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var par = (WorkParam)e.UserState;
            NameFile.Text = par.nameOscill;
            EndPathName.Text = par.pathFolder;
            PB_File.Value = e.ProgressPercentage;
            // Overall progress adds the current file's share to the finished files: count 4,
            // curOsc 1 and file 50% give 25 + 12.5 = 37.5.
            PB_All.Value = (double)curOsc / par.count * 100 + PB_File.Value / par.count;
            CurCountDown.Text = (par.offset).ToString();
            Count.Text = par.count.ToString();
        }

        private void completeWork(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                    MessageWindow.ShowDialogMessage("Ошибка записи осциллограмм: " + e.Error.Message, "Ошибка");
                else
                    MessageWindow.ShowDialogMessage("Запись осциллограмм завершена. \nКоличество записанных осциллограмм: " + Count.Text, "Предупреждение");
                // Any exception while showing the message or closing the window is swallowed.
                this.Close();
            }
            catch { }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            worker?.CancelAsync();
        }
        delegate void voidFn();
    }
}
