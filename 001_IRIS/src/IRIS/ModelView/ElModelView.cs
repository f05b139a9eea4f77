/*
 * Turns a device event log into display text and a PDF report. Raw bytes placed in rawData are
 * parsed by ElModel in ParseRawData, and each parsed record is wrapped in an ElRecordView that
 * renders its date and a Russian description. The resulting list is published through Records. The
 * constructor accepts only device ids 29 and 35 and builds the event-log-enable setting from that
 * device's settings table; each ElRecordView gets the same id to recognise that setting's changes
 * in the log. ClearData resets Records and LastTimestamp, and ParseRawData fills LastTimestamp
 * only while it is zero.
 */
using Modbus.MemoryMap;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Documents;
using System.Windows.Forms;
using Modbus;
using IRIS.Model;

using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;

namespace IRIS.ModelView
{
    public class ElModelView : IRIS.Model.Notifier
    {
        /// <summary>
        /// Input buffer for ParseRawData; callers fill it before parsing, and while it is null
        /// parsing does nothing.
        /// </summary>
        public byte[] rawData;
        private ElModel elModel = new ElModel();
        private int deviceId;
        private double percentDownload_;
        private ModelSetting isEventLogEnabled_;
        /// <summary>
        /// Seconds since 1970-01-01 of the first parsed record, kept across parses until ClearData
        /// sets it back to zero.
        /// </summary>
        public UInt32 LastTimestamp;
        /// <summary>
        /// Starts null, so Records is null until ClearData, GenerateTestData or ParseRawData
        /// assigns a list.
        /// </summary>
        public List<ElRecordView> records_;

        public ElModelView(int deviceId_)
        {
            deviceId = deviceId_;

            MemoryMapDevice.SettingsNew setting = null;
            
            // Only ids 29 and 35 are handled; each reads its own settings table at a fixed index,
            // and every other id throws, so no instance exists for other devices.
            if (deviceId == 29)
            {
                int idx = 304;
                setting = MemoryMapDevice.Iris120Ust.GetSetting(idx);
                // Range, step and divider come from the device table entry; the remaining
                // arguments are fixed at false, an empty string and 0.
                isEventLogEnabled_ = new ModelSetting(idx, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            }
            else if (deviceId == 35)
            {
                int idx = 218;
                setting = MemoryMapDevice.IrisSoptUst.GetSetting(idx);
                isEventLogEnabled_ = new ModelSetting(idx, setting.Min, setting.Max, setting.Step, setting.Divider, false, "", 0);
            }
            else
            {
                throw new Exception("Неизвестное устройство!");
            }
        }

        public double PercentDownload
        {
            get { return percentDownload_; }
            set
            {
                percentDownload_ = value;
                NotifyPropertyChangedNew("PercentDownload");
            }
        }

        public ModelSetting IsEventLogEnabled
        {
            get { return isEventLogEnabled_; }
            set
            {
                isEventLogEnabled_ = value;
                NotifyPropertyChangedNew("IsEventLogEnabled");
            }
        }

        public List<ElRecordView> Records
        {
            get { return records_; }
            set
            {
                // Assigning the whole list through this setter runs the change notification;
                // adding to the existing list in place would not.
                records_ = value;
                NotifyPropertyChangedNew("Records");
            }
        }

        public void ClearData()
        {
            // An empty list rather than null, so code that enumerates Records after clearing sees
            // zero items.
            Records = new List<ElRecordView>();
            // Zero lets the next ParseRawData capture a new timestamp.
            LastTimestamp = 0;
        }

        public void GenerateTestData(int devId = 29)
        {
            // Produces 5 passes of 7 records (j from 8 down to 2), 35 records in total; dt is
            // fixed, so every pass repeats the same times, e.g. j = 8 gives dt + 2.4 min and j = 2
            // gives dt + 0.6 min.
            List<ElRecordView> recView = new List<ElRecordView>();
            DateTime dt = DateTime.Now.AddHours(-1);
            for (int i = 0; i < 5; i++)
            {
                for (int j = 8; j >= 2; j--)
                {
                    ElRecord test = new ElRecord
                    {
                        datetime = dt.AddMinutes(j * 0.3),
                        recordNum = (uint)j,
                        eType = (ElRecord.EventType)j,
                        timeSource = ElRecord.EventTimeSource.EL_TIME_SOURCE_MODBUS_RS485
                    };
                    // Null name lists mean DI/DO records get no channel name appended.
                    recView.Add(new ElRecordView(test, null, null, devId));
                }
            }
            Records = recView;
        }

        public void Load()
        {
            // Loading from a file only shows this message and leaves the state unchanged.
            PopupWindow popup = new PopupWindow("Загрузка журнала событий из файла не возможна.");
            popup.ShowDialog();
        }

        public void ParseRawData(List<string> diNames, List<string> doNames, int devId = 29)
        {
            if (rawData == null)
                return;

            // The model is reused, so Records is rebuilt entirely from whatever elModel.Records
            // holds after this parse.
            elModel.Parse(rawData);
            List<ElRecordView> recView = new List<ElRecordView>();
            foreach (ElRecord rec in elModel.Records)
            {
                // The same name lists and device id go to every record, so DI/DO names and the
                // setting check in Description follow them.
                recView.Add(new ElRecordView(rec, diNames, doNames, devId));
            }

            // Копирует таймстамп последнего эелемента в LastTimestamp
            if (LastTimestamp == 0 && elModel.Records.Count > 0)
            {
                // Taken from the record at index 0 and only when none is stored yet; e.g. a
                // datetime of 1970-01-02 00:00:00 gives 86400.
                LastTimestamp = (UInt32)(elModel.Records[0].datetime - new DateTime(1970, 1, 1)).TotalSeconds;
            }
            // Published only after the whole list is built, so listeners see one complete
            // replacement.
            Records = recView;
        }

        public void Save(int sn)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "All files (*.*)|*.*|EventsLog (*.pdf)|*.pdf";
            // FilterIndex is 1-based, so 2 preselects the PDF filter.
            dialog.FilterIndex = 2;
            dialog.RestoreDirectory = true;
            DateTime dt = DateTime.Now;
            // Default name is the fixed prefix, the serial and the current time, e.g. serial 1234
            // gives "..._1234_yyyyMMdd_HHmmss" filled with the current values.
            dialog.FileName = "Журнал_событий_iris-120_" + sn.ToString() + "_" + dt.ToString("yyyyMMdd_HHmmss");

            // Cancel or close returns without building or writing anything.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            FlowDocument document = new FlowDocument();
            document.FontFamily = new FontFamily("Times New Roman");

            document.PagePadding = new Thickness(50);
            document.ColumnGap = 0;
            document.ColumnWidth = 956;

            // Three centred lines: the title, the device serial, and the date with the time.
            Paragraph header = new Paragraph(new Run("Журнал событий\n"
                                                    + "ИРИС-МИ-120 № " + sn.ToString() + "\n"
                                                    + dt.ToString("yyyy.MM.dd")
                                                    + " " + DateTime.Now.ToString("HH:mm.ss")))
            {
                TextAlignment = TextAlignment.Center,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
            };

            document.Blocks.Add(header);

            // One paragraph per record in list order, holding the same date text and description
            // as the on-screen view.
            foreach (ElRecordView rec in Records)
            {
                document.Blocks.Add(new Paragraph(new Run(rec.DateTimeStr + " " + rec.Description)));
            }

            ReportHelper.SaveFlowDocumentAsPdf(document, dialog.FileName);
        }

        /// <summary>
        /// Adapts one parsed ElRecord for display, adding the DI/DO channel name looked up at
        /// construction time.
        /// </summary>
        public class ElRecordView
        {
            private ElRecord r;
            /// <summary>
            /// Stays empty unless a DI/DO record's index falls inside the supplied name list.
            /// </summary>
            private string didoName = "";
            private int deviceId;
            /// <summary>
            /// Private and not assigned anywhere in this class, so dates print to whole seconds.
            /// </summary>
            private static bool EL_PRINT_MS = false;
            
            public ElRecordView(ElRecord r_, List<string> diNames, List<string> doNames, int devId = 29)
            {
                deviceId = devId;
                r = r_;
                if (r.eType == ElRecord.EventType.EL_TYPE_SET_DI)
                {
                    // A null list or an index at or past Count leaves no name; e.g. idx 3 with
                    // four names gives diNames[3].
                    if (diNames != null && r.idx < diNames.Count)
                        didoName = diNames[(int)r.idx];
                }
                else if (r.eType == ElRecord.EventType.EL_TYPE_SET_DO)
                {
                    if (doNames != null && r.idx < doNames.Count)
                        didoName = doNames[(int)r.idx];
                }
            }

            public string DateTimeStr
            {
                get
                {
                    // Same format switch is used for the new time in set-time events so both dates
                    // match.
                    if(EL_PRINT_MS)
                        return r.datetime.ToString("dd.MM.yyyy HH:mm:ss.fff");
                    else
                        return r.datetime.ToString("dd.MM.yyyy HH:mm:ss");
                }
            }

            public string Description
            {
                get
                {
                    // Built by appending per event type; each branch adds the main text and then
                    // any source or interface suffix.
                    String description = "";
                    switch (r.eType)
                    {
                        case ElRecord.EventType.EL_TYPE_SKIP_EVENTS:
                            description += "Пропуск событий по причине переполнения буфера в ОЗУ";
                            break;
                        case ElRecord.EventType.EL_TYPE_POWER_OFF:
                            description += "Выключение";
                            break;
                        case ElRecord.EventType.EL_TYPE_POWER_ON:
                            description += "Включение";
                            break;
                        case ElRecord.EventType.EL_TYPE_SET_TIME:
                            description += "Установка времени: ";
                            if (EL_PRINT_MS)
                                description += r.newDatetime.ToString("dd.MM.yyyy HH:mm:ss.fff");
                            else
                                description += r.newDatetime.ToString("dd.MM.yyyy HH:mm:ss");

                            description += " (источник: ";
                            // Source suffix closes the parenthesis opened above; an unlisted
                            // source prints its enum name, e.g. "(источник: 42)" for a value with
                            // no name.
                            switch (r.timeSource)
                            {
                                case ElRecord.EventTimeSource.EL_TIME_SOURCE_MODBUS_RS485:
                                    description += "RS-485 Modbus)";
                                    break;
                                case ElRecord.EventTimeSource.EL_TIME_SOURCE_MODBUS_BT:
                                    description += "Bluetooth)";
                                    break;
                                case ElRecord.EventTimeSource.EL_TIME_SOURCE_MODBUS_BACKPACK:
                                    description += "RS-485-2 Modbus)";
                                    break;
                                case ElRecord.EventTimeSource.EL_TIME_SOURCE_101:
                                    description += "RS-485 60870-101)";
                                    break;
                                case ElRecord.EventTimeSource.EL_TIME_SOURCE_104:
                                    description += "ETH 60870-104)";
                                    break;
                                case ElRecord.EventTimeSource.EL_TIME_SOURCE_SNTP:
                                    description += "ETH SNTP)";
                                    break;
                                case ElRecord.EventTimeSource.EL_TIME_SOURCE_ETH1_SNTP:
                                    description += "ETH1 SNTP)";
                                    break;
                                case ElRecord.EventTimeSource.EL_TIME_SOURCE_ETH2_SNTP:
                                    description += "ETH2 SNTP)";
                                    break;
                                default:
                                    description += r.timeSource.ToString() + ")";
                                    break;
                            }
                            break;
                        case ElRecord.EventType.EL_TYPE_SET_ACL:
                            // Access level followed by the interface it was set through; RS485_2
                            // is labelled as Ethernet, and unlisted interfaces print their enum
                            // value.
                            description += "Уровень доступа: " + r.acl.ToString();
                            switch (r.eIfc)
                            {
                                case ElRecord.EventInterface.EL_IFC_BT:
                                    description += " (Bluetooth)";
                                    break;
                                case ElRecord.EventInterface.EL_IFC_RS485:
                                    description += " (RS-485)";
                                    break;
                                case ElRecord.EventInterface.EL_IFC_RS485_2:
                                    description += " (Рюкзак Ethernet)";
                                    break;
                                default:
                                    description += " (Интерфейс " + r.eIfc.ToString() + ")";
                                    break;
                            }
                            break;
                        case ElRecord.EventType.EL_TYPE_SET_DI:
                            // Index 0 omits the channel number; e.g. idx 3, val 1 gives
                            // "Дискретный вход №3: 1" and then the name in parentheses if one was
                            // found.
                            if (r.idx == 0)
                                description += "Дискретный вход: " + r.val.ToString();
                            else
                                description += "Дискретный вход №" + r.idx.ToString() + ": " + r.val.ToString();
                            if (didoName != null && didoName.Length > 0)
                                description += " (" + didoName + ")";
                            break;
                        case ElRecord.EventType.EL_TYPE_SET_DO:
                            if (r.idx == 0)
                                description += "Дискретный выход: " + r.val.ToString();
                            else
                                description += "Дискретный выход №" + r.idx.ToString() + ": " + r.val.ToString();
                            if (didoName != null && didoName.Length > 0)
                                description += " (" + didoName + ")";
                            break;
                        case ElRecord.EventType.EL_TYPE_CHANGE_UST:
                            // vals32[0] holds the setting index and vals32[1] its new value; index
                            // 392 on device 29 or 228 on device 35 is shown as the event log
                            // switched on (non-zero) or off (zero), any other index as raw
                            // numbers.
                            if (deviceId == 29 && r.vals32[0] == 392 ||
                                deviceId == 35 && r.vals32[0] == 228)
                            {
                                description += "Журнал событий: " + (r.vals32[1] == 0 ? "Выкл." : "Вкл.");
                            }
                            else
                            {
                                description += "Уставка: " + r.vals32[0].ToString();
                                description += " Значение: " + r.vals32[1].ToString();
                            }
                            // Same interface suffix as the access-level case.
                            switch (r.eIfc)
                            {
                                case ElRecord.EventInterface.EL_IFC_BT:
                                    description += " (Bluetooth)";
                                    break;
                                case ElRecord.EventInterface.EL_IFC_RS485:
                                    description += " (RS-485)";
                                    break;
                                case ElRecord.EventInterface.EL_IFC_RS485_2:
                                    description += " (Рюкзак Ethernet)";
                                    break;
                                default:
                                    description += " (Интерфейс " + r.eIfc.ToString() + ")";
                                    break;
                            }
                            break;
                        default:
                            // Unknown types show their numeric code followed by the record's data
                            // bytes read as UTF-8 text.
                            description += "Неизвестный тип: " + ((uint)r.eType).ToString() + " ";
                            description += Encoding.UTF8.GetString(r.data, 0, r.data.Length); 
                            break;
                    }
                    return description;
                }
            }

        }
    }

}
