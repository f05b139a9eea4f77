/*
 * Turns a device's power-counter log into a bar chart and into files. Hourly, daily and monthly
 * record lists live in a PcLogModel, and they are filled in one of four ways: from raw bytes
 * (ParseRawData), from an XML file holding those bytes, from a semicolon CSV, or from random test
 * data. Save writes either the CSV or the XML. Loading, clearing or generating data, and changing
 * the end day, energy type or time scale, each run Update. Update lays fixed time slots over the
 * chosen window, fills them from the matching list, computes min, max and sum, and publishes a
 * newly built PlotModel. HH, the number of slots per hour, comes from the device id and the parsed
 * log version, and it shapes both the test data and the hourly view.
 */
using IRIS.Model;
using IRIS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot;


using System.Windows.Forms;
using System.Globalization;
using System.Collections.ObjectModel;

namespace IRIS.ModelView
{
    public class PcLogModelView : Notifier
    {
        /// <summary>
        /// XML-serializable holder for the two raw byte blocks that PcLogModel parses. Load fills
        /// it from an XML file, Save writes it back, and ParseRawData hands the blocks to the
        /// model. It uses public fields and a parameterless constructor because XmlSerializer only
        /// works with such types.
        /// </summary>
        public class PcLogRawData
        {
            /// <summary>
            /// pcld_raw goes to ParsePcld and pclh_raw goes to ParsePclh; XmlSerializer writes each
            /// byte array as base64 text.
            /// </summary>
            public byte[] pcld_raw;
            public byte[] pclh_raw;

            public PcLogRawData()
            {
            }
        }

        /// <summary>
        /// Sets defaults and picks the register and settings table by device id for IsPcLogEnabled.
        /// It also installs a hover-only plot controller. It does not call Update, so PlotModel
        /// stays null until data is loaded or cleared or a view property changes.
        /// </summary>
        public PcLogModelView(int deviceId)
        {
            // One slot per hour, unless device 33 (below) or a version 3 log on device 29
            // (ParseRawData) raises it to two half-hour slots.
            HH = 1;
            pclog_rawData = new PcLogRawData();
            pcLogModel = new PcLogModel();
            // Ends the displayed window at 23:59:59 today, the same form the StopDateTime setter
            // enforces. It is assigned to the field directly, so no redraw runs yet.
            stopDateTime = DateTime.Now.Date.AddSeconds(86400 - 1);
            // The daily view is the default time scale; the energy type field stays 0, which is
            // Wp+.
            powerTimeRadioGroup_ = 1;
            // Bar colours: dark for normal records, yellow for records flagged isSkip, and the
            // paler yellow for slots whose HasRealData is false.
            MyBlackColor = OxyColor.Parse("#2b2b2b");
            MyYellowColor = OxyColor.Parse("#ffff70");
            MyYellowColor2 = OxyColor.Parse("#ffffD0");

            DeviceId = deviceId;
            int OverflowThresholdAddr;
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew OverflowThresholdSetting;
            // Each known device id selects its own register address and its own settings table
            // from the Modbus memory map, and the limits found there shape IsPcLogEnabled. Any
            // other id falls back to the same choice as 29.
            switch (deviceId)
            {
                case 29:
                    OverflowThresholdAddr = 0x012F;
                    OverflowThresholdSetting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(OverflowThresholdAddr);
                    break;
                case 31:
                    OverflowThresholdAddr = 0x0101;
                    OverflowThresholdSetting = Modbus.MemoryMap.MemoryMapDevice.IrisBaseUst.GetSetting(OverflowThresholdAddr);
                    break;
                case 33:
                    // This device always logs half-hour slots, so its hourly view holds 48 of
                    // them.
                    HH = 2;
                    OverflowThresholdAddr = 0x014D;
                    OverflowThresholdSetting = Modbus.MemoryMap.MemoryMapDevice.IrisDinUst.GetSetting(OverflowThresholdAddr);
                    break;
                default:
                    OverflowThresholdAddr = 0x012F;
                    OverflowThresholdSetting = Modbus.MemoryMap.MemoryMapDevice.Iris120Ust.GetSetting(OverflowThresholdAddr);
                    break;
            }
            // Min, max, step and divider come from the setting looked up for that address; the
            // remaining arguments are fixed constants.
            isPcLogEnabled_ = new ModelSetting(OverflowThresholdAddr, OverflowThresholdSetting.Min, OverflowThresholdSetting.Max, 
                OverflowThresholdSetting.Step, OverflowThresholdSetting.Divider, false, "", 0);

            // UnbindAll removes OxyPlot's default mouse and keyboard bindings, such as pan, zoom
            // and the click tracker. Only the hover binding is added back, so moving the mouse
            // over a bar shows its tracker text snapped to that bar, and the user cannot pan the
            // chart.
            OxyPlot.PlotController pc = new OxyPlot.PlotController();
            pc.UnbindAll();
            pc.BindMouseEnter(OxyPlot.PlotCommands.HoverSnapTrack);
            CustomPlotController = pc;
        }

        /// <summary>
        /// Empties the hourly and daily record lists in place and redraws the chart.
        /// </summary>
        public void ClearData()
        {
            pcLogModel.dic_pcld.Clear();
            pcLogModel.dic_pclh.Clear();
            Update();
        }

        /// <summary>
        /// Replaces the hourly and daily lists with random records, so the chart can be tried
        /// without a device. It makes 800 hours of HH slots each, ending near the current hour, and
        /// 400 whole days ending at midnight today. Example with HH = 2: 1600 records of 30 minutes
        /// each, with recordNum 0 to 1599.
        /// </summary>
        public void GenerateTestData()
        {
            pcLogModel.dic_pclh = new List<PcLogRecord>();
            pcLogModel.dic_pcld = new List<PcLogRecord>();
            DateTime dateTime = DateTime.Now.AddHours(-800);
            // Drops the minutes so slots start on the hour; seconds and milliseconds are kept, so
            // 14:37:12 becomes 14:00:12.
            dateTime = dateTime.AddMinutes(-dateTime.Minute);
            Random rnd = new Random();
            for (int i = 0; i < 800 * HH; i++)
            {
                PcLogRecord newRecord = new PcLogRecord();
                newRecord.recordNum = (uint)i;
                // About three records in ten are flagged as interrupted and drawn yellow.
                if (rnd.Next(10) < 3)
                {
                    newRecord.isSkip = true;
                }
                else
                {
                    newRecord.isSkip = false;
                }
                for (int k = 0; k < newRecord.powerCounterInt.Length; k++)
                {
                    // Counters run from 0 to 299999, shown as 0 to 299.999 after the division by
                    // 1000 used everywhere in this class.
                    newRecord.powerCounterInt[k] = (UInt32)(rnd.Next(0, 300000));
                }
                newRecord.datetimeStart = dateTime;
                newRecord.datetimeStop = dateTime.AddHours(1d / HH);
                pcLogModel.dic_pclh.Add(newRecord);
                dateTime = dateTime.AddHours(1d / HH);
            }
            // Daily records start 400 days before today's midnight, so the last one covers
            // yesterday up to today 00:00.
            dateTime = DateTime.Now;
            dateTime = dateTime.Date;
            dateTime = dateTime.AddDays(-400);
            for (int i = 0; i < 400; i++)
            {
                PcLogRecord newRecord = new PcLogRecord();
                newRecord.isSkip = false;
                newRecord.recordNum = (uint)i;
                for (int k = 0; k < newRecord.powerCounterInt.Length; k++)
                {
                    newRecord.powerCounterInt[k] = (UInt32)(rnd.Next(0, 300000));
                }
                newRecord.datetimeStart = dateTime;
                newRecord.datetimeStop = dateTime.AddDays(1);
                pcLogModel.dic_pcld.Add(newRecord);
                dateTime = dateTime.AddDays(1);
            }

            // No monthly records are generated here; update_pclm_by_pcld runs on the model before
            // the redraw.
            pcLogModel.update_pclm_by_pcld();
            Update();
        }

        public OxyPlot.PlotController CustomPlotController { get; set; }

        /// <summary>
        /// Asks for a file and loads it. A .csv goes through LoadCsv; anything else is read as XML
        /// into pclog_rawData and then parsed. The CSV filter is preselected.
        /// </summary>
        public void Load()
        {
            XmlSerializer formatter = new XmlSerializer(typeof(uint[]));
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files (*.*)|*.*|PowerCounters (*.csv)|*.csv|PowerCounters (*.iris_pclog)|*.iris_pclog";
            openFileDialog.FilterIndex = 2;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            // The format is chosen by extension with an exact, case-sensitive comparison, so a
            // name ending in .CSV is read as XML. Save, by contrast, chooses by the selected
            // filter.
            if (Path.GetExtension(openFileDialog.FileName) == ".csv")
            {
                LoadCsv(openFileDialog.FileName);
                return;
            }

            // Replaces pclog_rawData with the deserialized object before parsing, so a later XML
            // Save writes these same bytes.
            XmlSerializer Serializer = new XmlSerializer(typeof(PcLogRawData));
            using (System.Xml.XmlReader reader = XmlReader.Create(openFileDialog.FileName))
            {
                pclog_rawData = (PcLogRawData)Serializer.Deserialize(reader);
            }
            ParseRawData();
        }

        /// <summary>
        /// Parses both raw blocks into the model, adjusts HH for device 29, and moves the end day
        /// to the last hourly record before redrawing.
        /// </summary>
        public void ParseRawData()
        {
            pcLogModel.ParsePcld(pclog_rawData.pcld_raw);
            pcLogModel.ParsePclh(pclog_rawData.pclh_raw);
            // Only device 29 takes its slot length from the log: version 3 means half-hour slots,
            // and any other version means hourly slots. Other devices keep the HH chosen in the
            // constructor.
            if (DeviceId == 29)
            {
                if (pcLogModel.Version == 3)
                {
                    HH = 2;
                }
                else
                {
                    HH = 1;
                }
            }
            // Shows the day of the newest hourly record. The StopDateTime setter rounds it to
            // 23:59:59 of that day and redraws as well.
            if (pcLogModel.dic_pclh.Count > 0)
            {
                StopDateTime = pcLogModel.dic_pclh.Last().datetimeStop;
            }
            Update();
        }


        /// <summary>
        /// Asks for a target file. With the CSV filter selected (index 2) it writes CSV; with
        /// either other filter it serializes pclog_rawData as XML, whatever the file name. The XML
        /// holds only the raw blocks, so records loaded from CSV or generated as test data are not
        /// in it.
        /// </summary>
        public void Save()
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "All files (*.*)|*.*|PowerCounters (*.csv)|*.csv|PowerCounters (*.iris_pclog)|*.iris_pclog";
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            if (saveFileDialog.FilterIndex == 2)
            {
                SaveCsv(saveFileDialog.FileName);
                return;
            }
            // An existing file of that name is overwritten.
            XmlSerializer Serializer = new XmlSerializer(pclog_rawData.GetType());
            using (System.Xml.XmlWriter writer = XmlWriter.Create(saveFileDialog.FileName))
            {
                Serializer.Serialize(writer, pclog_rawData);
            }
        }

        /// <summary>
        /// A comma is turned into a dot and the number is read with the invariant culture first,
        /// so a comma is never taken as a thousands separator; the current culture is only a
        /// fallback. This way files written with either separator load on either culture.
        /// </summary>
        private bool double_TryParse(string str, out double val)
        {
            if (double.TryParse(str.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                return true;
            if (double.TryParse(str.Replace(',', '.'), out val))
                return true;
            return false;
        }

        /// <summary>
        /// Selects which of the three record lists a CSV data line goes to; '#' marker lines switch
        /// it.
        /// </summary>
        enum PcLogCsvFileSection
        {
            HOURS,
            DAYS, 
            MONTHS
        }

        /// <summary>
        /// Reads a semicolon-separated CSV in the layout SaveCsv writes and replaces all three
        /// record lists. A '#' line may switch the target list, and any other line with at least
        /// nine fields becomes one record. Bad fields are noted but do not stop the read; one
        /// message box at the end names a bad line.
        /// </summary>
        private void LoadCsv(string fileName)
        {
            // New lists, so records from the previous data are gone even if the file holds none.
            pcLogModel.dic_pclh = new List<PcLogRecord>();
            pcLogModel.dic_pcld = new List<PcLogRecord>();
            pcLogModel.dic_pclm = new List<PcLogRecord>();
            // Lines before any marker count as hourly records. SaveCsv's own hourly marker
            // contains neither the day nor the month heading, so it leaves this unchanged.
            PcLogCsvFileSection curFileSection = PcLogCsvFileSection.HOURS;

            bool haveErrors = false;
            int lineNumWithErrors = -1;

            int curLineNum = 0;

            using (FileStream fs = File.OpenRead(fileName))
            {
                // Read as Windows-1251 to match SaveCsv, whose headers and markers are Cyrillic.
                using (StreamReader streamReader = new StreamReader(fs, Encoding.GetEncoding("windows-1251")))
                {
                    string str;
                    while ((str = streamReader.ReadLine()) != null)
                    {
                        curLineNum++;
                        string[] vals = str.Split(';');
                        // Marker lines start with '#'. One containing the day heading switches to
                        // DAYS, and one with the month heading switches to MONTHS. Any other
                        // marker, such as the column header, is skipped without a change. Sections
                        // only move forward and never return to HOURS.
                        if (vals[0].Length > 0 && vals[0][0] == '#')
                        {
                            if (vals[0].Contains("Дни"))
                            {
                                curFileSection = PcLogCsvFileSection.DAYS;
                            }
                            else if (vals[0].Contains("Месяцы"))
                            {
                                curFileSection = PcLogCsvFileSection.MONTHS;
                            }
                            continue;
                        }
                        // Empty and short lines are skipped silently; an empty line splits into a
                        // single empty field.
                        if (vals.Length < 9)
                            continue;
                        PcLogRecord newRecord = new PcLogRecord();
                        // recordNum is the physical line number in the file, counting markers and
                        // skipped lines, not an index within its section.
                        newRecord.recordNum = (uint)curLineNum;
                        // Timestamps must match this exact pattern and are taken as local time. On
                        // failure TryParseExact leaves DateTime.MinValue in the field, and the
                        // record is still kept.
                        if (!DateTime.TryParseExact(vals[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out newRecord.datetimeStart))
                        {
                            haveErrors = true;
                            lineNumWithErrors = curLineNum;
                        }
                        if (!DateTime.TryParseExact(vals[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out newRecord.datetimeStop))
                        {
                            haveErrors = true;
                            lineNumWithErrors = curLineNum;
                        }
                        double val = 0;
                        // A failed parse leaves val at 0, so that counter becomes 0.
                        if (!double_TryParse(vals[2], out val))
                        {
                            haveErrors = true;
                            lineNumWithErrors = curLineNum;
                        }
                        // Values are scaled by 1000 and rounded to whole units: "12,3456" gives
                        // 12345.6, which is stored as 12346. The file columns Wp+, Wq+, Ws+, Wp-,
                        // Wq-, Ws- go to array slots 0, 2, 4, 1, 3, 5, the same order that
                        // PowerTypeUiIdx2ArrayIdx and SaveCsv use.
                        newRecord.powerCounterInt[0] = (uint)Math.Round(val * 1000);

                        if (!double_TryParse(vals[3], out val))
                        {
                            haveErrors = true;
                            lineNumWithErrors = curLineNum;
                        }
                        newRecord.powerCounterInt[2] = (uint)Math.Round(val * 1000);

                        if (!double_TryParse(vals[4], out val))
                        {
                            haveErrors = true;
                            lineNumWithErrors = curLineNum;
                        }
                        newRecord.powerCounterInt[4] = (uint)Math.Round(val * 1000);

                        if (!double_TryParse(vals[5], out val))
                        {
                            haveErrors = true;
                            lineNumWithErrors = curLineNum;
                        }
                        newRecord.powerCounterInt[1] = (uint)Math.Round(val * 1000);

                        if (!double_TryParse(vals[6], out val))
                        {
                            haveErrors = true;
                            lineNumWithErrors = curLineNum;
                        }
                        newRecord.powerCounterInt[3] = (uint)Math.Round(val * 1000);

                        if (!double_TryParse(vals[7], out val))
                        {
                            haveErrors = true;
                            lineNumWithErrors = curLineNum;
                        }
                        newRecord.powerCounterInt[5] = (uint)Math.Round(val * 1000);

                        int val2 = 0;
                        if (!int.TryParse(vals[8], out val2))
                        {
                            haveErrors = true;
                            lineNumWithErrors = curLineNum;
                        }

                        // Only the exact value 1 flags the record as interrupted; 0, other numbers
                        // or an unparsable field give false.
                        newRecord.isSkip = val2 == 1;
                        if (curFileSection == PcLogCsvFileSection.HOURS)
                        {
                            pcLogModel.dic_pclh.Add(newRecord);
                        }
                        else if (curFileSection == PcLogCsvFileSection.DAYS)
                        {
                            pcLogModel.dic_pcld.Add(newRecord);
                        }
                        else if (curFileSection == PcLogCsvFileSection.MONTHS)
                        {
                            pcLogModel.dic_pclm.Add(newRecord);
                        }
                    }

                }
            }
            // Each bad field overwrites lineNumWithErrors, so only the last bad line is named,
            // even though all records were loaded.
            if (haveErrors)
            {
                System.Windows.Forms.MessageBox.Show("Некорректная строка " + lineNumWithErrors.ToString() + "!", "Ошибка");
            }
            // Moves the view to the day of the last hourly record, as ParseRawData does; with no
            // hourly records the previous end day stays.
            if (pcLogModel.dic_pclh.Count > 0)
            {
                StopDateTime = pcLogModel.dic_pclh.Last().datetimeStop;
            }
            Update();
        }

        /// <summary>
        /// Writes a '#' column header line, then all three lists in the order hours, days, months,
        /// each under a '#' marker line that LoadCsv recognises. An existing file is overwritten.
        /// </summary>
        private void SaveCsv(string fileName)
        {
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding("windows-1251")))
            {
                sw.WriteLine("#Метка времени начало; Метка времени конец; Wp+; Wq+; Ws+; Wp-; Wq-; Ws-; Прерывание");
                sw.WriteLine("#Часы");
                foreach (var record in pcLogModel.dic_pclh)
                {
                    // Each line holds start;stop as yyyy-MM-dd HH:mm:ss, then the six counters
                    // divided by 1000 in column order Wp+, Wq+, Ws+, Wp-, Wq-, Ws- (array slots 0,
                    // 2, 4, 1, 3, 5), with three decimals and a decimal comma, then 1 or 0 for
                    // isSkip. A counter of 12346 is written as 12,346, and LoadCsv reads it back
                    // as 12346.
                    sw.WriteLine(record.datetimeStart.ToString("yyyy-MM-dd HH:mm:ss") + ";" +
                        record.datetimeStop.ToString("yyyy-MM-dd HH:mm:ss") + ";" +
                        (((double)(record.powerCounterInt[0])) / 1000).ToString("#0.000").Replace('.',',')   + ";" +
                        (((double)(record.powerCounterInt[2])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[4])) / 1000).ToString("#0.000").Replace('.', ',')+ ";" +
                        (((double)(record.powerCounterInt[1])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[3])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[5])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (record.isSkip ? "1" : "0")
                        );
                }
                sw.WriteLine("#Дни");
                foreach (var record in pcLogModel.dic_pcld)
                {
                    sw.WriteLine(record.datetimeStart.ToString("yyyy-MM-dd HH:mm:ss") + ";" +
                        record.datetimeStop.ToString("yyyy-MM-dd HH:mm:ss") + ";" +
                        (((double)(record.powerCounterInt[0])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[2])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[4])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[1])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[3])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[5])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (record.isSkip ? "1" : "0")
                        );
                }
                sw.WriteLine("#Месяцы");
                foreach (var record in pcLogModel.dic_pclm)
                {
                    sw.WriteLine(record.datetimeStart.ToString("yyyy-MM-dd HH:mm:ss") + ";" +
                        record.datetimeStop.ToString("yyyy-MM-dd HH:mm:ss") + ";" +
                        (((double)(record.powerCounterInt[0])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[2])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[4])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[1])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[3])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (((double)(record.powerCounterInt[5])) / 1000).ToString("#0.000").Replace('.', ',') + ";" +
                        (record.isSkip ? "1" : "0")
                        );
                }
            }
        }


        /// <summary>
        /// Raw blocks behind the current data. Load replaces them for XML files, and Save's XML
        /// path writes them. ParseRawData reads whatever is here, and the field is public, so
        /// callers can set it before calling ParseRawData.
        /// </summary>
        public PcLogRawData pclog_rawData;

        /// <summary>
        /// Holds the hourly (dic_pclh), daily (dic_pcld) and monthly (dic_pclm) record lists that
        /// the chart and the CSV format work on.
        /// </summary>
        private PcLogModel pcLogModel;
        private ModelSetting isPcLogEnabled_;
        /// <summary>
        /// Setting built in the constructor from the device's memory map entry; replacing it only
        /// raises the change notification and does not redraw.
        /// </summary>
        public ModelSetting IsPcLogEnabled
        {
            get
            {
                return isPcLogEnabled_;
            }
            set
            {
                isPcLogEnabled_ = value;
                NotifyPropertyChanged("IsPcLogEnabled");
            }
        }
        public int DeviceId { get; set; }
        /// <summary>
        /// Slots per hour, 1 or 2; each hourly slot lasts 60 / HH minutes.
        /// </summary>
        private int HH;
        /// <summary>
        /// End of the displayed window, kept at 23:59:59 of some day. The hourly view shows that
        /// day, the daily view the 31 days ending on it, and the monthly view the 12 months ending
        /// with its month.
        /// </summary>
        private DateTime stopDateTime;
        public DateTime StopDateTime
        {
            get
            {
                return stopDateTime;
            }
            set
            {
                // Any time of day maps to the last second of that day, so 08:15 and 00:00 both
                // become 23:59:59 of the same date. The chart is rebuilt on every set, even when
                // the day is unchanged.
                stopDateTime = value.Date.AddSeconds(86400 - 1);
                Update();
                NotifyPropertyChanged("StopDateTime");
            }
        }
        private int powerTypeRadioGroup_;
        /// <summary>
        /// Energy type shown, 0 to 5 in the order Wp+, Wq+, Ws+, Wp-, Wq-, Ws-; only a real change
        /// redraws.
        /// </summary>
        public int PowerTypeRadioGroup
        {
            get
            {
                return powerTypeRadioGroup_;
            }
            set
            {
                if (powerTypeRadioGroup_ != value)
                {
                    powerTypeRadioGroup_ = value;
                    Update();
                    NotifyPropertyChanged("PowerTypeRadioGroup");
                }
            }
        }

        private int powerTimeRadioGroup_;
        /// <summary>
        /// Time scale: 0 hourly, 1 daily, 2 monthly; only a real change redraws.
        /// </summary>
        public int PowerTimeRadioGroup
        {
            get
            {
                return powerTimeRadioGroup_;
            }
            set
            {
                if (powerTimeRadioGroup_ != value)
                {
                    powerTimeRadioGroup_ = value;
                    Update();
                    NotifyPropertyChanged("PowerTimeRadioGroup");
                }
            }
        }


        /// <summary>
        /// Unit text for the statistics; Update sets it from the energy type.
        /// </summary>
        private string minMaxUnit_;
        public string MinMax_Unit
        {
            get
            {
                return minMaxUnit_;
            }
            set
            {
                if (minMaxUnit_ != value)
                {
                    minMaxUnit_ = value; NotifyPropertyChanged("MinMax_Unit");
                }
            }
        }
        /// <summary>
        /// Smallest, largest and total value over the slots of the current view. Update writes them
        /// before small bars are raised to their minimum height, so that raise does not change
        /// them.
        /// </summary>
        private double minMax_min_;
        public double MinMax_Min
        {
            get
            {
                return minMax_min_;
            }
            set
            {
                if (minMax_min_ != value)
                {
                    minMax_min_ = value; NotifyPropertyChanged("MinMax_Min");
                }
            }
        }
        private double minMax_max_;
        public double MinMax_Max
        {
            get
            {
                return minMax_max_;
            }
            set
            {
                if (minMax_max_ != value)
                {
                    minMax_max_ = value; NotifyPropertyChanged("MinMax_Max");
                }
            }
        }
        private double minMax_sum_;
        public double MinMax_Sum
        {
            get
            {
                return minMax_sum_;
            }
            set
            {
                if (minMax_sum_ != value)
                {
                    minMax_sum_ = value; NotifyPropertyChanged("MinMax_Sum");
                }
            }
        }



        /// <summary>
        /// Maps the energy type chosen in the UI (Wp+, Wq+, Ws+, Wp-, Wq-, Ws-) to its slot in
        /// powerCounterInt, where plus and minus values alternate. For example, UI choice 3 (Wp-)
        /// gives slot 1.
        /// </summary>
        private int PowerTypeUiIdx2ArrayIdx()
        {
            int[] convMatr = new int[] { 0, 2, 4, 1, 3, 5 };
            // Values of 6 or more fall back to slot 0.
            if (PowerTypeRadioGroup >= convMatr.Length)
                return 0;
            return convMatr[PowerTypeRadioGroup];
        }

        private double percentDownload_;
        /// <summary>
        /// Raises its change notification on every set, even when the value is equal.
        /// </summary>
        public double PercentDownload
        {
            get
            {
                return percentDownload_;
            }
            set
            {
                percentDownload_ = value;
                NotifyPropertyChangedNew("PercentDownload");
            }
        }


        OxyPlot.OxyColor MyBlackColor;
        OxyPlot.OxyColor MyYellowColor;
        OxyPlot.OxyColor MyYellowColor2;

        /// <summary>
        /// Lists the records of the chosen scale that start inside the window ending at
        /// stopDateTime, one bar per record. X is the hour, the day of the month or the month
        /// number. Shorter lists are padded with placeholder bars at X = -1 and value 0 that carry
        /// an empty record; a longer list is kept in full.
        /// </summary>
        private Collection<CustomDataPoint> GetItems_RealRecords()
        {
            Collection<CustomDataPoint> ItemsSourceTmp = new Collection<CustomDataPoint>();
            OxyColor myColor = MyBlackColor;
            int powerArrayIdx = PowerTypeUiIdx2ArrayIdx();
            int i = 0;
            switch (PowerTimeRadioGroup)
            {
                case 0: //бывшая группа 6 час
                    foreach (var record in pcLogModel.dic_pclh)
                    {
                        // The window is the 24 hours before the end. With the end at 23:59:59, a
                        // record starting at 00:00 of that day is in, and one starting at 23:59:59
                        // the day before is out.
                        if (!(stopDateTime.AddHours(-24) < record.datetimeStart && record.datetimeStart <= stopDateTime))
                            continue;

                        myColor = MyBlackColor;
                        if (record.isSkip)
                        {
                            myColor = MyYellowColor;
                        }
                        int x = record.datetimeStart.Hour;
                        UInt32 wr = record.powerCounterInt[powerArrayIdx];
                        double val0 = ((double)wr) / 1000;
                        ItemsSourceTmp.Add(new CustomDataPoint(myColor, ++i, x, val0, record));
                    }

                    // Pads to 24 * HH points. The padding takes the colour of the last record
                    // added, or dark if none matched.
                    while (ItemsSourceTmp.Count < 24 * HH)
                    {
                        ItemsSourceTmp.Add(new CustomDataPoint(myColor, ++i, -1, 0d, new PcLogRecord()));
                    }
                    break;
                case 1: //бывшая группа 6 дней
                    foreach (var record in pcLogModel.dic_pcld)
                    {
                        // Window of 31 days of 24 hours before the end day's last second.
                        if (!(stopDateTime.AddHours(-24 * 31) < record.datetimeStart && record.datetimeStart <= stopDateTime)) 
                            continue;

                        myColor = MyBlackColor;
                        if (record.isSkip)
                        {
                            myColor = MyYellowColor;
                        }
                        int x = record.datetimeStart.Day;
                        UInt32 wr = record.powerCounterInt[powerArrayIdx];
                        double val0 = ((double)wr) / 1000;
                        ItemsSourceTmp.Add(new CustomDataPoint(myColor, ++i, x, val0, record));
                    }

                    while (ItemsSourceTmp.Count < 31)
                    {
                        ItemsSourceTmp.Add(new CustomDataPoint(myColor, ++i, -1, 0d, new PcLogRecord()));
                    }
                    break;
                case 2: //бывшая группа 5 мес
                    foreach (var record in pcLogModel.dic_pclm)
                    {
                        // Window of 365 days back from the end.
                        if (!(stopDateTime.AddHours(-24 * 365) < record.datetimeStart && record.datetimeStart <= stopDateTime))
                            continue;

                        myColor = MyBlackColor;
                        if (record.isSkip)
                        {
                            myColor = MyYellowColor;
                        }
                        int x = (int)record.datetimeStart.Month;
                        UInt32 wr = record.powerCounterInt[powerArrayIdx];
                        double val0 = ((double)wr) / 1000;
                        ItemsSourceTmp.Add(new CustomDataPoint(myColor, ++i, x, val0, record));
                    }

                    while (ItemsSourceTmp.Count < 12)
                    {
                        ItemsSourceTmp.Add(new CustomDataPoint(myColor, ++i, -1, 0d, new PcLogRecord()));
                    }
                    break;
            }

            return ItemsSourceTmp;
        }

        /// <summary>
        /// Builds the fixed slots of the chosen scale: 24 * HH hours, 31 days or 12 months, each
        /// with a label number X and start and stop times. Every matching record adds its data to
        /// its slot, and then each slot gets its colour and plotted value.
        /// </summary>
        private Collection<CustomDataPoint> GetItems_ByTime()
        {
            Collection<CustomDataPoint> ItemsSourceTmp = new Collection<CustomDataPoint>();
            DateTime dateTime = new DateTime();

            switch (PowerTimeRadioGroup)
            {
                case 0: //бывшая группа 6 час
                    // Slots cover the end day from midnight, each 60 / HH minutes long and
                    // stopping one second before the next; with HH = 2, slot 3 runs from 01:00:00
                    // to 01:29:59. X is the hour, so the two halves of an hour share a number.
                    dateTime = stopDateTime.Date;
                    for (int i = 0; i < 24 * HH; i++)
                    {
                        ItemsSourceTmp.Add(
                            new CustomDataPoint(MyYellowColor, i + 1, dateTime.Hour, 0,
                            new PcLogRecord(dateTime, dateTime.AddHours(1d / HH).AddSeconds(-1))));
                        dateTime = dateTime.AddHours(1d / HH);
                    }
                    // Every record is checked against every slot. A record joins a slot when it
                    // starts at least 0 and less than 60 / HH minutes after the slot start. With
                    // HH = 2, a record at 10:30 fails the 10:00 slot (30 is not below 30) and
                    // joins the 10:30 one; records from other days match no slot.
                    foreach (var record in pcLogModel.dic_pclh)
                    {
                        foreach (var item in ItemsSourceTmp)
                        {
                            if ((record.datetimeStart - item.Start).TotalMinutes < 0)
                                continue;
                            if ((record.datetimeStart - item.Start).TotalMinutes >= 60d / HH)
                                continue;
                            item.AddRecordData(record);
                        }
                    }
                    break;
                case 1: //бывшая группа 6 дней
                    // 31 slots, from 30 days before the end day up to the end day itself; a record
                    // joins the slot whose start falls on the same calendar date.
                    dateTime = stopDateTime.Date;
                    dateTime = dateTime.AddDays(-30);
                    for (int i = 0; i < 31; i++)
                    {
                        ItemsSourceTmp.Add(
                            new CustomDataPoint(MyYellowColor, i + 1, dateTime.Day, 0, 
                            new PcLogRecord(dateTime, dateTime.AddDays(1).AddSeconds(-1))));
                        dateTime = dateTime.AddDays(1);
                    }

                    foreach (var record in pcLogModel.dic_pcld)
                    {
                        foreach (var item in ItemsSourceTmp)
                        {
                            if (item.Start.Date != record.datetimeStart.Date)
                                continue;
                            item.AddRecordData(record);
                        }
                    }
                    break;
                case 2: //бывшая группа 5 мес
                    // 12 slots, from the first day of the month 11 months before the end up to the
                    // end's own month. For an end in March they run from April of the year before
                    // through March. A record joins a slot by matching year and month.
                    dateTime = stopDateTime.AddMonths(-11);
                    dateTime = new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0);
                    for (int i = 0; i < 12; i++)
                    {
                        ItemsSourceTmp.Add(new CustomDataPoint(MyYellowColor, i + 1, dateTime.Month, 0, 
                            new PcLogRecord(dateTime, dateTime.AddMonths(1).AddSeconds(-1))));
                        dateTime = dateTime.AddMonths(1);
                    }

                    foreach (var record in pcLogModel.dic_pclm)
                    {
                        foreach (var item in ItemsSourceTmp)
                        {
                            if (item.Start.Year != record.datetimeStart.Year)
                                continue;
                            if (item.Start.Month != record.datetimeStart.Month)
                                continue;
                            item.AddRecordData(record);
                        }
                    }
                    break;
            }
            // Colour rules: interrupted data is yellow and other data dark, while any slot whose
            // HasRealData is false is pale yellow regardless.
            foreach (var item in ItemsSourceTmp)
            {
                if (item.IsSkip)
                    item.Color = MyYellowColor;
                else
                    item.Color = MyBlackColor;

                if (!item.HasRealData)
                    item.Color = MyYellowColor2;

                // Picks the plotted value for the chosen energy type; a type outside 0 to 5 leaves
                // the value the slot was created with, which is 0.
                switch (PowerTypeRadioGroup)
                {
                    case 0:
                        item.Value = item.Wpp;
                        break;
                    case 1:
                        item.Value = item.Wqp;
                        break;
                    case 2:
                        item.Value = item.Wsp;
                        break;
                    case 3:
                        item.Value = item.Wpg;
                        break;
                    case 4:
                        item.Value = item.Wqg;
                        break;
                    case 5:
                        item.Value = item.Wsg;
                        break;
                }
            }
            return ItemsSourceTmp;
        }

        /// <summary>
        /// Rebuilds the whole chart from the current data and view settings and publishes it
        /// through PlotModel. Statistics come from the slot values first; only afterwards are small
        /// values raised so every bar stays visible.
        /// </summary>
        public void Update()
        {
            // The unit follows the energy kind: types 0 and 3 are active, 1 and 4 reactive, and
            // the rest apparent energy.
            switch (PowerTypeRadioGroup)
            {
                case 0: //акт+
                    MinMax_Unit = " кВт*ч";
                    break;
                case 3: //акт-
                    MinMax_Unit = " кВт*ч";
                    break;
                case 1://реакт+
                    MinMax_Unit = " квар*ч";
                    break;
                case 4://реакт-
                    MinMax_Unit = " квар*ч";
                    break;
                case 2://полн+
                    MinMax_Unit = " кВА*ч";
                    break;
                default://полн-
                    MinMax_Unit = " кВА*ч";
                    break;
            }

            string XaxisName = "";
            switch (PowerTimeRadioGroup)
            {
                case 0:
                    XaxisName = "Часы";
                    break;
                case 1:
                    XaxisName = "Дни";
                    break;
                case 2:
                    XaxisName = "Месяцы";
                    break;
            }

            int AXISFONTSIZE = 15;
            // Uses the fixed-slot items, so the bar count depends only on the time scale and HH.
            var ItemsSource = GetItems_ByTime();

            double minValue = 0;
            double maxValue = 0;
            double sumValue = 0;
            // Starting min and max from the first slot instead of 0 keeps both correct when all
            // values are positive; with no slots all three stay 0.
            if (ItemsSource.Count > 0)
            {
                minValue = maxValue = ItemsSource[0].Value;
            }
            foreach (var item in ItemsSource)
            {
                if (item.Value < minValue)
                {
                    minValue = item.Value;
                }
                if (item.Value > maxValue)
                {
                    maxValue = item.Value;
                }
                sumValue += item.Value;
            }
            MinMax_Min = minValue;
            MinMax_Max = maxValue;
            MinMax_Sum = sumValue;

            // A new model is built on each call instead of editing the previous one.
            var plotModel = new OxyPlot.PlotModel
            {
                PlotAreaBorderThickness = new OxyThickness(0),
            };

            var first = new MyColumnSeries
            {
                FillColor = MyBlackColor,
                StrokeThickness = 0
            };

            // Tracker text shown on hover. Each {Name} is filled from the hovered item's property
            // of that name, so renaming Start, Stop, Wpp and the rest on the item type breaks this
            // text.
            first.TrackerFormatString =
                "{InterruptedWarningString}" +
                "Начало\t{Start}\n" +
                "Конец\t{Stop}\n" +
                "Wp+\t{Wpp} \tкВт*ч\n" +
                "Wq+\t{Wqp} \tквар*ч\n" +
                "Ws+\t{Wsp} \tкВА*ч\n" +
                "Wp-\t{Wpg} \tкВт*ч\n" +
                "Wq-\t{Wqg} \tквар*ч\n" +
                "Ws-\t{Wsg} \tкВА*ч";

            // Bottom axis with one category per slot, titled with the time scale, with no grid or
            // ticks and zoom off.
            var categoryAxis = new OxyPlot.Axes.CategoryAxis
            {
                Position = OxyPlot.Axes.AxisPosition.Bottom,
                AxislineStyle = OxyPlot.LineStyle.Solid,
                AxislineThickness = 1,
                AxislineColor = MyBlackColor,

                MajorGridlineStyle = OxyPlot.LineStyle.None, //отключаем линии сетки
                MinorGridlineStyle = OxyPlot.LineStyle.None, //отключаем линии сетки
                TickStyle = OxyPlot.Axes.TickStyle.None,
                PositionAtZeroCrossing = false,
                IsZoomEnabled = false,
                Title = XaxisName,
                Key = "ValAxis",


                FontSize = AXISFONTSIZE, //шрифт подписей делений
                TextColor = MyBlackColor, //цвет подписей делений
                TitleColor = MyBlackColor //цвет заголовка оси (подписи координатной оси)
            };
            // A leading empty label takes category 0. Each slot below adds exactly one more label,
            // so slot i's label sits at position i + 1.
            categoryAxis.Labels.Add(string.Empty);
            // A floor of 0.5 keeps a usable axis when all values are tiny or zero. This raise
            // comes after MinMax_Max was published, so the reported maximum is unaffected.
            if (maxValue < 0.5)
            {
                maxValue = 0.5;
            }
            for (int i = 0; i < ItemsSource.Count; i++)
            {
                // Bars below one fiftieth of the maximum are drawn at that height, so empty and
                // small slots stay visible and can be hovered. With a maximum of 10, every value
                // under 0.2 is shown as 0.2; with all zeros, each bar shows 0.01.
                if (ItemsSource[i].Value < maxValue / 50)
                {
                    ItemsSource[i].Value = maxValue / 50;
                }
                // Labels are the hour, day or month number, and negative X gets no label. With HH
                // = 2 in the hourly view, only even slot indexes are labelled.
                if (ItemsSource[i].X >= 0)
                {
                    // для часов подписываем только начало каждого часа
                    if (PowerTimeRadioGroup != 0 || i % HH == 0)
                    {
                        categoryAxis.Labels.Add(ItemsSource[i].X.ToString());
                        continue;
                    }
                }
                categoryAxis.Labels.Add(string.Empty);
            }

            // Value axis on the left. Maximum leaves 5 percent headroom over the possibly raised
            // largest value, for example 10.5 for a maximum of 10, and the formatter hides the
            // labels at 0 and below.
            var valAxis = new OxyPlot.Axes.LinearAxis
            {
                Position = OxyPlot.Axes.AxisPosition.Left,
                MinimumPadding = 0,
                AxislineThickness = 1,
                AxislineStyle = OxyPlot.LineStyle.Solid,
                AxislineColor = MyBlackColor,

                MajorGridlineStyle = OxyPlot.LineStyle.None, //отключаем линии сетки
                MinorGridlineStyle = OxyPlot.LineStyle.None, //отключаем линии сетки
                PositionAtZeroCrossing = true,
                TickStyle = OxyPlot.Axes.TickStyle.None,
                IsZoomEnabled = false,

                FontSize = AXISFONTSIZE,
                TextColor = MyBlackColor,

                Maximum = maxValue * 1.05,
                LabelFormatter = delegate (double index) {
                    if (index <= 0)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return index.ToString();
                    }
                }
            };

            // The top axis carries no bars; it prints the unit text as its title near the left
            // edge, pulled toward the plot by the negative title distance.
            var label = new OxyPlot.Axes.CategoryAxis
            {
                Position = OxyPlot.Axes.AxisPosition.Top,
                AxislineStyle = OxyPlot.LineStyle.None,
                AxislineThickness = 0,
                AxislineColor = MyBlackColor,

                MajorGridlineStyle = OxyPlot.LineStyle.None, //отключаем линии сетки
                MinorGridlineStyle = OxyPlot.LineStyle.None, //отключаем линии сетки
                TickStyle = OxyPlot.Axes.TickStyle.None,
                PositionAtZeroCrossing = false,
                IsZoomEnabled = false,
                FontSize = AXISFONTSIZE, //шрифт подписей делений
                TextColor = MyBlackColor, //цвет подписей делений
                TitleColor = MyBlackColor, //цвет заголовка оси (подписи координатной оси)
                Title = MinMax_Unit,
                TitlePosition = 0.05d,
                AxisTitleDistance = -15
            };
            if (PowerTimeRadioGroup == 2)
            {
                label.TitlePosition = 0.08;  //сдвигаем подпись на графике растянутом месяцев
            }

            first.ItemsSource = ItemsSource;

            plotModel.Series.Add(first);
            plotModel.Axes.Add(categoryAxis);
            plotModel.Axes.Add(label);
            plotModel.Axes.Add(valAxis);
            plotModel.InvalidatePlot(true);

            // Assigning the property raises the change notification, so a bound view switches to
            // the new model.
            PlotModel = plotModel;
        }

        private OxyPlot.PlotModel PlotModel_;
        public OxyPlot.PlotModel PlotModel
        {
            get
            {
                return PlotModel_;
            }
            set
            {
                PlotModel_ = value;
                NotifyPropertyChangedNew("PlotModel");
            }
        }
    }
}
