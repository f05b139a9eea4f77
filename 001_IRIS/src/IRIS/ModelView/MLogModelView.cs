/*
 * Shows a device log as an interactive OxyPlot chart: up to nine value curves plotted against
 * record number, with custom mouse panning and zooming and a CSV export. Records come from the
 * model after ParseRawData hands it the MLog_rawData bytes, or from ClearData and
 * GenerateTestData. Every change of data, curve selection or stop date calls UpdateUi, which
 * builds a new PlotModel and wires the mouse handlers to it. The axis constants rely on UpdateUi
 * adding the horizontal axis first and the vertical axis second. Axis handlers, wheel bindings and
 * ArrowAxis rendering all read axes by those indices, and the visible record range is shown as two
 * timestamp strings.
 */
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace IRIS.ModelView
{
    /// <summary>
    /// Представление журналов КЭ-П.
    /// </summary>
    public class MLogModelView : Model.Notifier
    {
        /// <summary>
        ///  Сырые данные для загрузки журналов.
        /// </summary>
        public byte[] MLog_rawData;

        /// <summary>
        /// Модель для представления журнала.
        /// </summary>
        private Model.MLogModel MLogModel;

        #region Model Settings
        /// <summary>
        /// Расширение структуры Setting для возможности ручной привязки.
        /// Установка чек-бокса "Выполнить измерения".
        /// </summary>
        private Model.ModelSetting isMLogEnabled_;

        /// <summary>
        /// Расширение структуры Setting для возможности ручной привязки.
        /// Выбор интервала усреднения.
        /// </summary>
        private Model.ModelSetting windowMinutes_;

        /// <summary>
        /// Возвращает чек-бокс, устанавливает его значение.
        /// </summary>
        public Model.ModelSetting IsMLogEnabled
        {
            get => isMLogEnabled_;
            set
            {
                isMLogEnabled_ = value;
                NotifyPropertyChangedNew("IsMLogEnabled");
            }
        }

        /// <summary>
        /// Интервалы усреднения.
        /// </summary>
        public List<MLogWindowMinuteValue> WindowValuesList { get => MLogMinuteWindow_CB_Converter.windowValuesList; }

        /// <summary>
        /// Возвращает выбранный интервал усреднения, устанавливает его значение.
        /// </summary>
        public Model.ModelSetting WindowMinutes
        {
            get => windowMinutes_;
            set
            {
                windowMinutes_ = value;
                NotifyPropertyChangedNew("WindowMinutes");
            }
        }
        #endregion
        /// <summary>
        /// Момент окончания записи журнала.
        /// </summary>
        private DateTime stopDateTime;
        /// <summary>
        /// Момент окончания записи журнала с корректировкой.
        /// Устанавливает дату и время на последнюю единицу.
        /// </summary>
        public DateTime StopDateTime
        {
            get => stopDateTime;
            set
            {
                // Snaps any time to the last second of its day: 86399 is 24 * 3600 - 1, so a value
                // of 14:30:00 becomes 23:59:59 on the same date.
                stopDateTime = value.Date.AddSeconds(86399);
                // Rebuilds the chart but keeps the axis ranges the user is currently viewing.
                UpdateUi(true);
                NotifyPropertyChanged("StopDateTime");
            }
        }

        /// <summary>
        /// Переменная для хранения процентов считывания измерений за журнал.
        /// </summary>
        private double percentDownload_;

        /// <summary>
        /// Возвращает проценты сигнализирующие о ходе записи журналов.
        /// Устанавливает прогресс записи журнала.
        /// </summary>
        public double PercentDownload
        {
            get => percentDownload_;
            set
            {
                percentDownload_ = value;
                NotifyPropertyChangedNew("PercentDownload");
            }
        }

        /// <summary>
        /// Переменная хранящая текстовое представление начального момента выбранного интервала на графике.
        /// </summary>
        private string displayedDateTimeMin_;
        /// <summary>
        /// Переменная хранящая текстовое представление последнего момента выбранного интервала на графике.
        /// </summary>
        private string displayedDateTimeMax_;

        /// <summary>
        /// Возвращает текстовое представление начального момента выбранного интервала на графике.
        /// Устанавливает текстовое представление начального момента выбранного интервала на графике.
        /// </summary>
        public string DisplayedDateTimeMin
        {
            get => displayedDateTimeMin_;
            set
            {
                displayedDateTimeMin_ = value;
                NotifyPropertyChangedNew("DisplayedDateTimeMin");
            }
        }
        /// <summary>
        /// Возвращает текстовое представление последнего момента выбранного интервала на графике.
        /// Устанавливает текстовое представление последнего момента выбранного интервала на графике.
        /// </summary>
        public string DisplayedDateTimeMax
        {
            get => displayedDateTimeMax_;
            set
            {
                displayedDateTimeMax_ = value;
                NotifyPropertyChangedNew("DisplayedDateTimeMax");
            }
        }

        /// <summary>
        /// Константа для вертикальной оси OxyPlot.
        /// </summary>
        private const int VerticalAxisIndex = 1;
        /// <summary>
        /// Константа для горизонтальной оси OxyPlot.
        /// </summary>
        private const int HorizontalAxisIndex = 0;
        /// <summary>
        /// Массив цветов кривых.
        /// </summary>
        public OxyColor[] MeasColors;
        /// <summary>
        /// Массив флагов кривых.
        /// Переменная для хранения состояния выбранных кривых.
        /// </summary>
        private bool[] isMeasSelected = { true, true, false, false, false, false, false, false, false };

        /// <summary>
        /// Устанавливает состояние чек-бокса Ugmax.
        /// Вызывает метод обновления UI.
        /// </summary>
        public bool IsSelectedUplus { get => isMeasSelected[0]; set { isMeasSelected[0] = value; NotifyPropertyChangedNew("IsSelectedUplus"); UpdateUi(true); } }
        /// <summary>
        /// Устанавливает состояние чек-бокса Ugmin.
        /// Вызывает метод обновления UI.
        /// </summary>
        public bool IsSelectedUminus { get => isMeasSelected[1]; set { isMeasSelected[1] = value; NotifyPropertyChangedNew("IsSelectedUminus"); UpdateUi(true); } }
        /// <summary>
        /// Устанавливает состояние чек-бокса Kug0.
        /// Вызывает метод обновления UI.
        /// </summary>
        public bool IsSelectedUg0 { get => isMeasSelected[2]; set { isMeasSelected[2] = value; NotifyPropertyChangedNew("IsSelectedUg0"); UpdateUi(true); } }
        /// <summary>
        /// Устанавливает состояние чек-бокса Uab.
        /// Вызывает метод обновления UI.
        /// </summary>
        public bool IsSelectedUab { get => isMeasSelected[3]; set { isMeasSelected[3] = value; NotifyPropertyChangedNew("IsSelectedUab"); UpdateUi(true); } }
        /// <summary>
        /// Устанавливает состояние чек-бокса Ug+.
        /// Вызывает метод обновления UI.
        /// </summary>
        public bool IsSelectedU1g { get => isMeasSelected[4]; set { isMeasSelected[4] = value; NotifyPropertyChangedNew("IsSelectedU1g"); UpdateUi(true); } }
        /// <summary>
        /// Устанавливает состояние чек-бокса Ug-.
        /// Вызывает метод обновления UI.
        /// </summary>
        public bool IsSelectedU2g { get => isMeasSelected[5]; set { isMeasSelected[5] = value; NotifyPropertyChangedNew("IsSelectedU2g"); UpdateUi(true); } }
        /// <summary>
        /// Устанавливает состояние чек-бокса Kuab.
        /// Вызывает метод обновления UI.
        /// </summary>
        public bool IsSelectedUasym { get => isMeasSelected[6]; set { isMeasSelected[6] = value; NotifyPropertyChangedNew("IsSelectedUasym"); UpdateUi(true); } }
        /// <summary>
        /// Устанавливает состояние чек-бокса Kkp.
        /// Вызывает метод обновления UI.
        /// </summary>
        public bool IsSelectedUskew { get => isMeasSelected[7]; set { isMeasSelected[7] = value; NotifyPropertyChangedNew("IsSelectedUskew"); UpdateUi(true); } }
        /// <summary>
        /// Устанавливает состояние чек-бокса Kpunab.
        /// Вызывает метод обновления UI.
        /// </summary>
        public bool IsSelectedUkp { get => isMeasSelected[8]; set { isMeasSelected[8] = value; NotifyPropertyChangedNew("IsSelectedUkp"); UpdateUi(true); } }

        /// <summary>
        /// Переменная для хранения содержимого графика.
        /// </summary>
        private PlotModel PlotModel_;

        /// <summary>
        /// Возвращает содержимое графика.
        /// Устанавливает содержимое графика.
        /// </summary>
        public PlotModel PlotModel
        {
            get { return PlotModel_; }
            set
            {
                PlotModel_ = value;
                NotifyPropertyChangedNew("PlotModel");
            }
        }

        /// <summary>
        /// Возвращает список элементов для представления на графике.
        /// </summary>
        /// <param name="measIdx">Индекс отображаемого журнала.</param>
        /// <returns>Список элементов.</returns>
        private Collection<MLogCustomDataPoint> GetItems(int measIdx)
        {
            // Builds one point sequence for curve measIdx from every record in model order.
            var retval = new Collection<MLogCustomDataPoint>();
            foreach (var rec in MLogModel.Records)
            {
                if (rec.isSkiped)
                {
                    // A skipped record first gets an extra point at recordNum + 0.1 that carries
                    // no record, then its own point. For example, skipped record 51 yields a point
                    // at 51.1 with a null record followed by the point at 51. Code that reads
                    // Record, such as HandleHorizontalTransformChanged, has to allow for these
                    // null entries.
                    retval.Add(new MLogCustomDataPoint(rec.recordNum + 0.1, null, measIdx));
                }
                retval.Add(new MLogCustomDataPoint(rec.recordNum, rec, measIdx));
            }
            return retval;
        }

        #region Apply custom mouse event behaviors to third party graph
        private void SkipMouseDownHandler(object sender, OxyMouseDownEventArgs e)
        {
            // Only a left-button press is marked handled, so right and middle presses still reach
            // the controller.
            if (e.ChangedButton != OxyMouseButton.Left)
            {
                return;
            }
            e.Handled = true;
        }

        private void SkipMouseMoveHandler(object sender, OxyMouseEventArgs e)
        {
            // Marks every move as handled, whatever the buttons.
            e.Handled = true;
        }

        /// <summary>
        /// Состояние нажатия правой кнопки мыши. True - нажата. False - не нажата.
        /// </summary>
        bool RightMouseKey_IsHold;
        /// <summary>
        /// Координаты расположения ПКМ во время нажатия.
        /// </summary>
        ScreenPoint RightMouseKey_Position;

        private void PlotMouseDownHandler(object sender, OxyMouseDownEventArgs e)
        {
            // A right press starts a pan: the press position is stored for PlotMouseMoveHandler,
            // and the event is consumed so the controller does not start its own right-button
            // action.
            if (e.ChangedButton == OxyMouseButton.Right)
            {
                RightMouseKey_IsHold = true;
                RightMouseKey_Position = e.Position;
                e.Handled = true;
                return;
            }

            // A double left click restores the default view: the full data extent horizontally and
            // -320..+320 vertically.
            if (e.ChangedButton == OxyMouseButton.Left && e.ClickCount >= 2)
            {
                PlotModel.ResetAllAxes();

                // Setting Minimum/Maximum explicitly after ResetAllAxes fixes the horizontal range
                // to exactly the first and last plotted X values, with no padding.
                PlotModel.Axes[HorizontalAxisIndex].Minimum = PlotModel.Axes[HorizontalAxisIndex].DataMinimum;
                PlotModel.Axes[HorizontalAxisIndex].Maximum = PlotModel.Axes[HorizontalAxisIndex].DataMaximum;

                // The vertical axis's AbsoluteMinimum of -1 set in UpdateUi still limits how far
                // below zero this range can reach.
                PlotModel.Axes[VerticalAxisIndex].Minimum = -320.0;
                PlotModel.Axes[VerticalAxisIndex].Maximum = +320.0;

                RecalcVerticalMajorStep(PlotModel);
            }
            // Runs for every non-right press, including single clicks, so the plot is redrawn
            // after any left or middle press.
            PlotModel.InvalidatePlot(true);
        }

        private void PlotMouseUpHandler(object sender, OxyMouseEventArgs e)
        {
            // Button state is read from the WPF Mouse class, not from the event arguments, because
            // OxyMouseEventArgs carries no button information.
            if (Mouse.RightButton == MouseButtonState.Released)
            {
                RightMouseKey_IsHold = false;
            }

            // Releasing the left button removes every annotation from the current model.
            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                PlotModel.Annotations.Clear();
                PlotModel.InvalidatePlot(true);
            }
        }

        private void PlotMouseLeaveHandler(object sender, OxyMouseEventArgs e)
        {
        }

        private void PlotMouseMoveHandler(object sender, OxyMouseEventArgs e)
        {
            // Pans only while the right button that PlotMouseDownHandler recorded is still
            // physically down. If the button was released outside the plot, the flag may still be
            // set, and this check stops a pan from continuing.
            if (RightMouseKey_IsHold && Mouse.RightButton == MouseButtonState.Pressed)
            {
                // Both screen points are converted to data coordinates on the same axis pair, so
                // the difference is in data units.
                DataPoint p0 = PlotModel.Axes[HorizontalAxisIndex].InverseTransform(RightMouseKey_Position.X, RightMouseKey_Position.Y, PlotModel.Axes[VerticalAxisIndex]);
                DataPoint p1 = PlotModel.Axes[HorizontalAxisIndex].InverseTransform(e.Position.X, e.Position.Y, PlotModel.Axes[VerticalAxisIndex]);

                // With Ctrl held the drag moves the vertical range, otherwise the horizontal
                // range.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    double dy = p1.Y - p0.Y;
                    // The delta is subtracted so the data follows the cursor. Dragging upward by
                    // 10 units on the Y scale lowers both limits by 10, which shifts the curves
                    // up.
                    PlotModel.Axes[VerticalAxisIndex].Minimum -= dy;
                    PlotModel.Axes[VerticalAxisIndex].Maximum -= dy;
                }
                else
                {
                    double dx = p1.X - p0.X;
                    PlotModel.Axes[HorizontalAxisIndex].Minimum -= dx;
                    PlotModel.Axes[HorizontalAxisIndex].Maximum -= dx;
                }
                // Storing the current position makes each move apply only the delta since the
                // previous move, not since the press.
                RightMouseKey_Position = e.Position;
                PlotModel.InvalidatePlot(true);

            }
            else
            {
                // Moves without a right-button drag are consumed here, so the controller receives
                // none of them.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Вычисляет первый и последний момент выбранного интервала.
        /// </summary>
        private void HandleHorizontalTransformChanged(object sender, EventArgs e)
        {
            // Переменные для минимального и максимального времени
            string minTime = "";
            string maxTime = "";

            //Выборка журнала КЭ для отображения на графике.
            Collection<MLogCustomDataPoint> items = null;
            // Uses the first LineSeries fed by MLogCustomDataPoint items. All curves come from
            // GetItems over the same records, so any one of them gives the same record numbers.
            foreach (var ser in PlotModel.Series)
            {
                if (ser is LineSeries)
                {
                    var ls = ser as LineSeries;
                    if (ls.ItemsSource != null && ls.ItemsSource is Collection<MLogCustomDataPoint>)
                    {
                        items = (ls.ItemsSource as Collection<MLogCustomDataPoint>);
                        break;
                    }
                }
            }

            // Поиск первого и последнего момента в видимом интервале.
            if (items != null)
            {
                // The sender is the horizontal axis that UpdateUi subscribed. Its actual limits
                // are the range currently on screen, including pans and zooms.
                double minX = (sender as LinearAxis).ActualMinimum;
                double maxX = (sender as LinearAxis).ActualMaximum;

                // Points without a record (the +0.1 gap points from GetItems) are skipped. The
                // first and last records whose number lies inside the visible range give the
                // displayed start and end times.
                var itemFirst = items.FirstOrDefault(r => r.Record != null && minX <= r.Record.recordNum && r.Record.recordNum <= maxX);
                var itemLast = items.LastOrDefault(r => r.Record != null && minX <= r.Record.recordNum && r.Record.recordNum <= maxX);

                if (itemFirst != null && itemFirst.Record != null)
                {
                    minTime = itemFirst.Record.datetimeStop.ToString("yyyy-MM-dd HH:mm:ss");
                }
                if (itemLast != null && itemLast.Record != null)
                {
                    maxTime = itemLast.Record.datetimeStop.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            // When no curve is selected, or no record lies in range, both texts become empty
            // strings.
            DisplayedDateTimeMin = minTime;
            DisplayedDateTimeMax = maxTime;
        }

        /// <summary>
        /// Устанавливает шаг основных делений вертикальной оси.
        /// </summary>
        /// <param name="pm">Содержимое графика.</param>
        private void RecalcVerticalMajorStep(PlotModel pm)
        {
            // Uses the rendered range when there is one. Before the first render the actual range
            // is still zero, so the configured Minimum/Maximum is used instead.
            double dy = pm.Axes[VerticalAxisIndex].ActualMaximum - pm.Axes[VerticalAxisIndex].ActualMinimum;
            if (dy == 0)
            {
                dy = pm.Axes[VerticalAxisIndex].Maximum - pm.Axes[VerticalAxisIndex].Minimum;
            }

            // Aims at about ten major ticks, truncated to a whole number and never below 1. For
            // example, -1..320 gives dy = 321 and a step of 32, while a zoomed range of 5 gives 0,
            // which is raised to 1.
            int step = (int)(dy / 10);
            if (step < 1)
            {
                step = 1;
            }

            pm.Axes[VerticalAxisIndex].MajorStep = step;

        }

        /// <summary>
        /// Builds a complete PlotModel from scratch. When keepScale is true and a model already
        /// exists, the new model takes over the old horizontal and vertical ranges. When false, it
        /// uses the record range and the default vertical span.
        /// </summary>
        public void UpdateUi(bool keepScale = true)
        {
            int fontSize = 15;

            // A new model per call means handlers and series from the previous model are dropped
            // together with it when PlotModel is replaced.
            PlotModel model 
                = new PlotModel { PlotAreaBorderThickness = new OxyThickness(0) };

            // Horizontal axis at index 0. Its tick labels are blanked with an empty formatter,
            // because record numbers are not shown. The visible time span is published through
            // DisplayedDateTimeMin/Max instead.
            ArrowAxis horAxis = new ArrowAxis
            {
                PositionAtZeroCrossing = true,
                AxislineStyle = LineStyle.Solid,
                IsZoomEnabled = true,
                Position = AxisPosition.Bottom,
                AxislineThickness = 2,
                MajorGridlineStyle = LineStyle.None,
                MinorGridlineStyle = LineStyle.None,
                TickStyle = TickStyle.None,
                LabelFormatter = (val) => { return ""; }
            };

            // Each pan or zoom of this axis triggers HandleHorizontalTransformChanged, which keeps
            // the displayed time range current.
            horAxis.TransformChanged += HandleHorizontalTransformChanged;
            model.Axes.Add(horAxis);

            // Vertical axis at index 1. AbsoluteMinimum/AbsoluteMaximum (-1..330) bound every zoom
            // and pan, and the initial view is -1..320.
            ArrowAxis verAxis = new ArrowAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0.01,
                MaximumPadding = 0.01,
                AxislineThickness = 2,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineThickness = 0.9,
                TickStyle = TickStyle.Crossing,
                MinorTickSize = 0,
                AbsoluteMaximum = 330.0,
                AbsoluteMinimum = -1.0,
                FontSize = fontSize,
                TextColor = OxyPlot.OxyColor.FromRgb(175, 175, 175),
                Minimum = -1.0,
                Maximum = 320,
            };
            model.Axes.Add(verAxis);

            // Third axis, only there to show the "U, В" title at the top. It has no line, ticks or
            // zoom, and the index-based code never touches it.
            CategoryAxis customValueAxis = new CategoryAxis
            {
                Position = AxisPosition.Top,
                AxislineStyle = LineStyle.None,
                AxislineThickness = 0,
                MajorGridlineStyle = LineStyle.None,
                MinorGridlineStyle = LineStyle.None,
                TickStyle = TickStyle.None,
                PositionAtZeroCrossing = false,
                IsZoomEnabled = false,
                FontSize = fontSize,
                Title = "U, В",
                TitlePosition = 0.04,
                AxisTitleDistance = 2
            };
            model.Axes.Add(customValueAxis);

            double minValue = 1.0;
            double minValueNeg = -1.0;
            double maxRecord = 0.0;
            double minRecord = Double.MaxValue;
            // Scans all records for the lowest and highest record number. minRecord starts at
            // Double.MaxValue and maxRecord at 0, so with no records the pair is not usable, which
            // the check below covers.
            for (int i = 0; i < MLogModel.Records.Count; i++)
            {
                var rec = MLogModel.Records[i];
                for (int j = 0; j < 9; j++)
                {
                    if (minValue < rec.vals[j])
                    {
                        minValue = rec.vals[j];
                    }

                    if (minValueNeg > rec.vals[j])
                    {
                        minValueNeg = rec.vals[j];
                    }
                }

                if (maxRecord < rec.recordNum)
                {
                    maxRecord = rec.recordNum;
                }
                if (minRecord > rec.recordNum)
                {
                    minRecord = rec.recordNum;
                }
            }

            // Literal indices 0 and 1 match the order in which the axes were added above.
            model.Axes[1].Minimum = -1.0;
            model.Axes[1].Maximum = 320.0;

            // With an empty record list the horizontal axis keeps its automatic range.
            if (MLogModel.Records.Count > 0)
            {
                model.Axes[0].Minimum = minRecord;
                model.Axes[0].Maximum = maxRecord;
            }

            // Index i selects the flag, the colour in MeasColors and the value slot passed to
            // GetItems, so all three arrays must stay aligned at nine entries.
            for (var i = 0; i < isMeasSelected.Length; i++)
            {
                if (isMeasSelected[i])
                {
                    // Tracker text comes from each point's Tooltip property, and interpolation is
                    // off so the tracker only reports real points.
                    var ls = new LineSeries
                    {
                        ItemsSource = GetItems(i),
                        Color = MeasColors[i],
                        CanTrackerInterpolatePoints = false,
                        TrackerFormatString = "{Tooltip}",
                        MarkerType = MarkerType.Square
                    };
                    model.Series.Add(ls);
                }
            }

            // Copies the previous model's actual ranges over the data-derived ones, but only for
            // axes 0 and 1.
            if (PlotModel_ != null && keepScale)
            {
                for (var axis = 0; axis <= 1; axis++)
                {
                    model.Axes[axis].Maximum = PlotModel_.Axes[axis].ActualMaximum;
                    model.Axes[axis].Minimum = PlotModel_.Axes[axis].ActualMinimum;
                }
            }

            // Must run after the ranges are final, because the step is derived from them.
            RecalcVerticalMajorStep(model);

            // The handlers are attached to each new model, because the previous model and its
            // subscriptions are discarded.
            model.MouseDown += PlotMouseDownHandler;
            model.MouseUp += PlotMouseUpHandler;
            model.MouseMove += PlotMouseMoveHandler;
            // Assigning through the property raises the change notification that makes the view
            // pick up the new model.
            PlotModel = model;
        }
        #endregion
        /// <summary>
        /// Конструктор класса MLogModelView.
        /// Устанавливает состояние записи журнала клавишу запуска записи журнала.
        /// Устанавливает период журнала.
        /// Задает цвета для выбора графиков на графике.
        /// </summary>
        /// <param name="deviceId">Идентификатор устройства.</param>
        public MLogModelView(int deviceId)
        {
            // The model exists before any property setter can call UpdateUi, since UpdateUi reads
            // MLogModel.Records.
            MLogModel = new Model.MLogModel();

            DateTime stopTime = DateTime.Now;
            stopTime = stopTime.Date;
            // Assigns the field, not the StopDateTime property. The property would call UpdateUi,
            // which here would run before MeasColors is assigned while curves 0 and 1 are already
            // selected.
            stopDateTime = stopTime.AddSeconds(86399);

            // Nine colours, one per curve, in the same order as isMeasSelected.
            MeasColors = new OxyColor[] { OxyColor.FromRgb(255, 0, 0),
                                         OxyColor.FromRgb(0, 0, 255),
                                         OxyColor.FromRgb(255, 255, 0),
                                         OxyColor.FromRgb(128, 0, 0),
                                         OxyColor.FromRgb(0, 128, 0),
                                         OxyColor.FromRgb(0, 0, 128),
                                         OxyColor.FromRgb(128, 0, 128),
                                         OxyColor.FromRgb(128, 128, 0),
                                         OxyColor.FromRgb(0, 0, 0)
                                       };

            int idx = 0;
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew s = null;
            // Only device identifier 35 is accepted. Its settings 115 and 116 are read from the
            // device memory map to build the two bindable settings, and any other identifier
            // throws.
            if (deviceId == 35)
            {
                idx = 115;
                s = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
                isMLogEnabled_ = new Model.ModelSetting(idx, s.Min, s.Max, s.Step, s.Divider, false, "",0);

                idx = 116;
                s = Modbus.MemoryMap.MemoryMapDevice.IrisSoptUst.GetSetting(idx);
                windowMinutes_ = new Model.ModelSetting(idx, s.Min, s.Max, s.Step, s.Divider, false, "",0);
            }
            else
            {
                throw new Exception("Неизвестное устройство");
            }

            // Replaces the default wheel behaviour: Ctrl+wheel zooms the vertical axis, a plain
            // wheel zooms the horizontal axis, both centred on the cursor.
            CustomPlotController = new PlotController();
            CustomPlotController.BindMouseWheel(OxyModifierKeys.Control,
                new DelegatePlotCommand<OxyMouseWheelEventArgs>((view, controller, args) =>
                {
                    // Only the Y of the converted point is used, so passing the vertical axis as
                    // both arguments is enough to obtain the cursor value.
                    DataPoint p1 = view.ActualModel.Axes[VerticalAxisIndex].InverseTransform(args.Position.X, args.Position.Y, view.ActualModel.Axes[VerticalAxisIndex]);
                    if (args.Delta > 0)
                    {
                        // Zooms by about 11 percent per notch, in (1/0.9) or out (0.9), keeping
                        // the value under the cursor in place.
                        view.ActualModel.Axes[VerticalAxisIndex].ZoomAt(1 / 0.9, p1.Y);
                    }
                    else
                    {
                        view.ActualModel.Axes[VerticalAxisIndex].ZoomAt(0.9, p1.Y);
                    }
                    // Copying the zoomed actual range into Minimum/Maximum before Reset keeps the
                    // zoom after Reset clears the axis view range, so later rebuilds with
                    // keepScale inherit it.
                    view.ActualModel.Axes[VerticalAxisIndex].Minimum = view.ActualModel.Axes[VerticalAxisIndex].ActualMinimum;
                    view.ActualModel.Axes[VerticalAxisIndex].Maximum = view.ActualModel.Axes[VerticalAxisIndex].ActualMaximum;
                    view.ActualModel.Axes[VerticalAxisIndex].Reset();
                    RecalcVerticalMajorStep(view.ActualModel);

                    view.ActualModel.InvalidatePlot(true);
                    args.Handled = true;
                }));

            // A plain wheel changes the horizontal range by a factor of two per notch.
            CustomPlotController.BindMouseWheel(OxyModifierKeys.None,
                new DelegatePlotCommand<OxyMouseWheelEventArgs>((view, controller, args) =>
                {
                    var p0 = view.ActualModel.Axes[HorizontalAxisIndex].InverseTransform(args.Position.X, args.Position.Y, (OxyPlot.Axes.Axis)null);
                    if (args.Delta > 0)
                    {
                        // ZoomAt(2, x) halves the visible width around x. For example, 0..1440
                        // with the cursor at 720 becomes 360..1080, and 0.5 doubles the width
                        // back.
                        view.ActualModel.Axes[HorizontalAxisIndex].ZoomAt(2, p0.X);
                    }
                    else
                    {
                        view.ActualModel.Axes[HorizontalAxisIndex].ZoomAt(0.5, p0.X);
                    }
                    // The horizontal range is made persistent in the same way as the vertical one.
                    // The vertical major step is not recalculated here, because the vertical range
                    // does not change.
                    view.ActualModel.Axes[HorizontalAxisIndex].Minimum = view.ActualModel.Axes[HorizontalAxisIndex].ActualMinimum;
                    view.ActualModel.Axes[HorizontalAxisIndex].Maximum = view.ActualModel.Axes[HorizontalAxisIndex].ActualMaximum;
                    view.ActualModel.Axes[HorizontalAxisIndex].Reset();

                    view.ActualModel.InvalidatePlot(true);
                    args.Handled = true;
                }));
        }

        #region Test data
        public void ClearData()
        {
            // Replaces the list instead of clearing it, then rebuilds with the default scale so no
            // old range is carried over.
            MLogModel.Records = new List<Model.MLogRecord>();
            UpdateUi(keepScale: false); // UI element
        }

        public void GenerateTestData()
        {
            // Fills the model with synthetic records and shows them at the default scale.
            MLogModel.Records = new List<Model.MLogRecord>();

            // Timestamps start 168 hours before now and advance 10 minutes per record.
            DateTime dt = DateTime.Now.AddHours(-168);
            Random rnd = new Random();
            // 60 * 24 * 1 = 1440 records, numbered 1..1440. At 10 minutes each they cover 10 days.
            int count = 60 * 24 * 1;
            for (int i = 0; i < count; i++)
            {
                Model.MLogRecord rc = new Model.MLogRecord();
                rc.recordNum = i + 1;
                for (int j = 0; j < rc.vals.Length; j++)
                {
                    // Random integer 0..59999 divided by 100 minus 300 gives values from -300.00
                    // to 299.99 in steps of 0.01.
                    rc.vals[j] = rnd.Next(0, 60000) / 100.0 - 300;
                    // Every 50th record (indices 0, 50, 100, i.e. record numbers 1, 51, 101) is
                    // marked skipped, which makes GetItems add its extra point.
                    if (i % 50 == 0)
                    {
                        rc.isSkiped = true;
                    }
                }
                rc.datetimeStop = dt;

                MLogModel.Records.Add(rc);

                dt = dt.AddMinutes(10);
            }
            UpdateUi(keepScale: false);
        }
        #endregion

        /// <summary>
        /// Контроллер графика с пользовательскими привязками колеса мыши.
        /// </summary>
        public PlotController CustomPlotController { get; set; }

        /// <summary>
        /// Разбирает строку в число с плавающей точкой двойной точности.
        /// </summary>
        private bool double_TryParse(string str, out double val)
        {
            // Tries the text with dots turned into commas first, then with commas turned into
            // dots, and returns the first form that parses under the current culture.
            if (double.TryParse(str.Replace('.', ','), out val))
            {
                return true;
            }
            if (double.TryParse(str.Replace(',', '.'), out val))
            {
                return true;
            }
            return false;
        }

        public void Load()
        {
        }

        public void ParseRawData()
        {
            // MLog_rawData has to be assigned before this call, because the model parses those
            // bytes.
            MLogModel.Parse(MLog_rawData);
            if (MLogModel.Records.Count > 0)
            {
                // The setter rounds the last record's stop time to the end of its day and also
                // rebuilds the chart with the old scale.
                StopDateTime = MLogModel.Records.Last().datetimeStop;
            }

            // A second rebuild without keepScale then fits the axes to the newly parsed records,
            // replacing the range kept by the setter's rebuild.
            UpdateUi(false);
        }

        public void Save()
        {
            // Open the Save As File dialog
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "All files (*.*)|*.*|PowerQuality (*.csv)|*.csv";
            // FilterIndex is 1-based, so 2 preselects the CSV filter.
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.RestoreDirectory = true;

            // Cancelling the dialog writes nothing.
            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // Overwrites any existing file (append is false) and writes it in the windows-1251
            // code page, so the Cyrillic header text is encoded correctly.
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(saveFileDialog.FileName, false, System.Text.Encoding.GetEncoding("windows-1251")))
            {
                // Header line starts with "#" and names the nine columns in vals order after the
                // timestamp.
                sw.WriteLine("# Метка времени; U+; U-; Ug; Uab; Ug+; Ug-; Uabasym; Uabskew; kpUab");
                foreach (var rec in MLogModel.Records)
                {
                    // One line per record: stop time, then nine values with two decimals and a
                    // comma as the decimal mark, each followed by a semicolon, including a
                    // trailing one after the last value.
                    sw.WriteLine(rec.datetimeStop.ToString("yyyy-MM-dd HH:mm:ss") + ";" +
                                    rec.vals[0].ToString("#0.00").Replace('.', ',') + ";" +
                                    rec.vals[1].ToString("#0.00").Replace('.', ',') + ";" +
                                    rec.vals[2].ToString("#0.00").Replace('.', ',') + ";" +
                                    rec.vals[3].ToString("#0.00").Replace('.', ',') + ";" +
                                    rec.vals[4].ToString("#0.00").Replace('.', ',') + ";" +
                                    rec.vals[5].ToString("#0.00").Replace('.', ',') + ";" +
                                    rec.vals[6].ToString("#0.00").Replace('.', ',') + ";" +
                                    rec.vals[7].ToString("#0.00").Replace('.', ',') + ";" +
                                    rec.vals[8].ToString("#0.00").Replace('.', ',') + ";");
                }
            }
        }

        #region Data Update
        /// <summary>
        ///  Определяет при помощи таймера, что нужно перечитать данные с КЭ.
        /// </summary>
        public void Update(out bool isNeedRereadMLog, out uint elTimestamp)
        {
            isNeedRereadMLog = false;
            elTimestamp = 0;
        }

        /// <summary>
        /// Переменная для хранения времени в секундах от начала записи журнала.
        /// </summary>
        uint prevMLogTime;

        #endregion

        private class ArrowAxis : LinearAxis
        {
            /// <summary>
            /// Draws the normal axis first, then a filled black triangle at the axis's far end as
            /// an arrowhead.
            /// </summary>
            public override void Render(IRenderContext rc, int pass)
            {
                base.Render(rc, pass);

                var pts = new List<ScreenPoint>();

                if (this.IsHorizontal() == true)
                {
                    // The horizontal arrow is drawn only when zero lies inside the vertical range,
                    // because it sits on the zero line at the right edge of the plot.
                    if (this.PlotModel.Axes[1].ActualMaximum > 0 && this.PlotModel.Axes[1].ActualMinimum <= 0)
                    {
                        // первая точка
                        double y = this.PlotModel.PlotArea.Top;
                        double x = this.Transform(this.ActualMaximum);
                        // Pixel distance from the top of the plot area down to value zero. For
                        // example, with a vertical range of -1..320 and a height of 321 pixels,
                        // delY = 321 / 321 * 320 = 320.
                        double delY = this.PlotModel.PlotArea.Height / (this.PlotModel.Axes[1].ActualMaximum - this.PlotModel.Axes[1].ActualMinimum) * this.PlotModel.Axes[1].ActualMaximum;

                        // Triangle 8 pixels tall, with its tip 8 pixels to the right of the axis
                        // end.
                        pts.Add(new ScreenPoint(x, delY + y - 4));
                        pts.Add(new ScreenPoint(x + 8, delY + y));
                        pts.Add(new ScreenPoint(x, delY + y + 4));

                        rc.DrawPolygon(pts, OxyColors.Black, OxyColors.Undefined);
                    }
                }
                else
                {
                    // первая точка
                    double x = 1;
                    // The vertical arrow points up from the axis top, 1 pixel right of the plot's
                    // left edge and 1 pixel below the maximum, with its tip 8 pixels higher.
                    double y = this.Transform(this.ActualMaximum) + 1;

                    pts.Add(new ScreenPoint(this.PlotModel.PlotArea.Left + x - 4, y));
                    pts.Add(new ScreenPoint(this.PlotModel.PlotArea.Left + x, y - 8));
                    pts.Add(new ScreenPoint(this.PlotModel.PlotArea.Left + x + 4, y));

                    rc.DrawPolygon(pts, OxyColors.Black, OxyColors.Undefined);
                }
            }
        }
    }

    /// <summary>
    /// Манипулятор трекера, который не скрывает трекер по завершении.
    /// </summary>
    public class MLogStaysOpenTrackerManipulator : TrackerManipulator
    {
        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="plotView">Представление графика.</param>
        public MLogStaysOpenTrackerManipulator(IPlotView plotView) : base(plotView)
        {
            // Snap and PointsOnly make the tracker jump to the nearest actual data point instead
            // of an interpolated position along the line. Completed is overridden with an empty
            // body and does not call the base, so the tracker stays visible after the mouse is
            // released.
            this.Snap = true;

            this.PointsOnly = true;
        }

        /// <summary>
        ///  Завершение заполнения треккера.
        /// </summary>
        /// <param name="e">Параметры события мыши.</param>
        public override void Completed(OxyMouseEventArgs e)
        {
        }
    }
}
