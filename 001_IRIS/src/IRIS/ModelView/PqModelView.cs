/*
 * Keeps the power-quality journal for one device and draws it as an OxyPlot chart of per-phase
 * voltage deviation percentages. It also holds the device's journal settings. Records reach
 * PqModel.Records through ParseRawData (from Pq_rawData), Load (a semicolon-separated file) or
 * GenerateTestData, and each path ends by calling UpdateUi. UpdateUi builds a brand-new PlotModel
 * on every call, optionally copying the previous model's visible axis ranges so the view does not
 * jump. Mouse handlers attached to each new model pan with the right button and draw a window
 * rectangle with the left button. The controller built in the constructor zooms with the wheel.
 * Update polls the device state over Modbus and tells the caller when the journal must be re-read.
 */
using IRIS.Model;
using Modbus;
using Modbus.MemoryMap;
using Modbus.ModbusClientNS;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Input;
using TickStyle = OxyPlot.Axes.TickStyle;

namespace IRIS.ModelView
{
    public class PqModelView : IRIS.Model.Notifier
    {
        /// <summary>
        /// Linear axis that, after normal rendering, draws small black filled triangles as
        /// arrowheads. The horizontal axis gets one at its right end and the vertical axis gets one
        /// at each end.
        /// </summary>
        private class ArrowAxis : LinearAxis
        {
            public override void Render(IRenderContext rc, int pass)
            {
                base.Render(rc, pass);
 
                var points = new List<ScreenPoint>();
 
                if (IsHorizontal())
                {
                    // The arrow is only drawn when the vertical range spans zero, because the
                    // horizontal axis sits at the zero crossing and would otherwise be off the
                    // zero line. Axes[1] is the vertical axis because UpdateUi adds that axis
                    // second.
                    if (PlotModel.Axes[1].ActualMaximum > 0 && PlotModel.Axes[1].ActualMinimum < 0)
                    {
                        double Top = PlotModel.PlotArea.Top; 
                        double x = Transform(ActualMaximum);
                        // Pixel distance from the plot top down to the value zero: height / (max -
                        // min) * max. For a range of -20..20 and a 400 px tall area, this is 400 /
                        // 40 * 20 = 200, which is halfway down.
                        double y = PlotModel.PlotArea.Height / (PlotModel.Axes[1].ActualMaximum - PlotModel.Axes[1].ActualMinimum) * PlotModel.Axes[1].ActualMaximum;

                        // Right-pointing triangle 8 px tall (±4 around the axis line) whose tip
                        // lies 8 px to the right of the axis end.
                        points.Add(new ScreenPoint(x, y + Top - 1 * 4));
                        points.Add(new ScreenPoint(x + 2 * 4, y + Top));
                        points.Add(new ScreenPoint(x, y + Top + 1 * 4));
                        rc.DrawPolygon(points, OxyColors.Black, OxyColors.Undefined);
                    }
                }
                else
                {
                    // One-pixel offset that pushes both arrowheads just past the axis ends.
                    double delta = 1;

                    // Screen y grows downward, so Max - 8 makes this triangle point up from the
                    // top end. The one below uses Min + 8 to point down from the bottom end.
                    double Max = Transform(ActualMaximum) + delta;
                    points.Add(new ScreenPoint(PlotModel.PlotArea.Left + delta - 1 * 4, Max));
                    points.Add(new ScreenPoint(PlotModel.PlotArea.Left + delta, Max - 2 * 4));
                    points.Add(new ScreenPoint(PlotModel.PlotArea.Left + delta + 1 * 4, Max));
                    rc.DrawPolygon(points, OxyColors.Black, OxyColors.Undefined);
                    points.Clear();

                    double Min = Transform(ActualMinimum) - delta;
                    points.Add(new ScreenPoint(PlotModel.PlotArea.Left + delta - 1 * 4, Min));
                    points.Add(new ScreenPoint(PlotModel.PlotArea.Left + delta, Min + 2 * 4));
                    points.Add(new ScreenPoint(PlotModel.PlotArea.Left + delta + 1 * 4, Min));
                    rc.DrawPolygon(points, OxyColors.Black, OxyColors.Undefined);
                }
            }
        }

        /// <summary>
        /// Bit masks for PqRecord.flags (bits 6, 7 and 8). Load sets them from file columns 7 to 9,
        /// Save writes them back as 0 or 1, and GetItems and UpdateUi read the first two.
        /// </summary>
        private const uint PqRecord_Flag_PqBadQual = 64;
        private const uint PqRecord_Flag_PqMissed = 128;
        private const uint PqRecord_Flag_PqClosedLoop = 256;

        /// <summary>
        /// Raw journal bytes that ParseRawData hands to PqModel.Parse. A caller must fill this
        /// before calling ParseRawData.
        /// </summary>
        public byte[] Pq_rawData;

        /// <summary>
        /// Owner of the record list that every plot, load and save reads. ClearData and
        /// GenerateTestData replace the list, and Load clears it in place.
        /// </summary>
        private PqModel PqModel;

        //Settings
        private Model.ModelSetting isPqEnabled_;
        /// <summary>
        /// Like the other ModelSetting fields, this one is created only in the constructor, from
        /// the device's setting table chosen by device id.
        /// </summary>
        private Model.ModelSetting uNom_;
        private Model.ModelSetting uUnder_;
        private Model.ModelSetting uOver_;

        private Model.ModelSetting windowHours_;
        private Model.ModelSetting thresholdPercent_;

        /// <summary>
        /// End of the selected day: midnight plus 1440 * 60 - 1 = 86399 seconds, that is 23:59:59.
        /// </summary>
        private DateTime stopDateTime = DateTime.Now.Date.AddSeconds(1440 * 60 - 1);
        private double percentDownload_;
        private string qualityString_ = "";

        private string UaName_ = "Ua";
        private string UbName_ = "Ub";
        private string UcName_ = "Uc";

        private string displayedDateTimeMin_;
        private string displayedDateTimeMax_;

        public Model.ModelSetting IsPqEnabled
        {
            get
            {
                return isPqEnabled_;
            }

            set
            {
                isPqEnabled_ = value;
                NotifyPropertyChangedNew(nameof(IsPqEnabled));
            }
        }

        public Model.ModelSetting UNom
        {
            get
            {
                return uNom_;
            }

            set
            {
                uNom_ = value;
                NotifyPropertyChangedNew(nameof(UNom));
            }
        }

        public Model.ModelSetting UUnder
        {
            get
            {
                return uUnder_;
            }

            set
            {
                uUnder_ = value;
                NotifyPropertyChangedNew(nameof(UUnder));
            }
        }

        public Model.ModelSetting UOver
        {
            get
            {
                return uOver_;
            }

            set
            {
                uOver_ = value;
                NotifyPropertyChangedNew(nameof(UOver));
            }
        }

        /// <summary>
        /// Exposes a list held by the converter class rather than by this instance.
        /// </summary>
        public List<PqWindowHoursValue> WindowValuesList
        {
            get
            {
                return PqHourWindow_CB_Converter.windowValuesList;
            }
        }

        public Model.ModelSetting WindowHours
        {
            get
            {
                return windowHours_;
            }

            set
            {
                windowHours_ = value;
                NotifyPropertyChangedNew(nameof(WindowHours));
            }
        }

        public Model.ModelSetting Threshold
        {
            get
            {
                return thresholdPercent_;
            }

            set
            {
                thresholdPercent_ = value;
                NotifyPropertyChangedNew(nameof(Threshold));
            }
        }

        public DateTime StopDateTime
        {
            get
            {
                return stopDateTime;
            }
            set
            {
                // Any time of day passed in is replaced by 23:59:59 of that date. The plot is then
                // rebuilt with the current scale kept.
                stopDateTime = value.Date.AddSeconds(1440 * 60 - 1);

                UpdateUi(true);

                NotifyPropertyChanged(nameof(StopDateTime));
            }
        }

        public double PercentDownload
        {
            get
            {
                return percentDownload_;
            }

            set
            {
                percentDownload_ = value;
                NotifyPropertyChangedNew(nameof(PercentDownload));
            }
        }

        public string QualityString
        {
            get
            {
                return qualityString_;
            }

            set
            {
                qualityString_ = value;
                NotifyPropertyChangedNew(nameof(QualityString));
            }
        }

        public string UaName
        {
            get
            {
                return UaName_;
            }

            set
            {
                UaName_ = value;
                NotifyPropertyChangedNew(nameof(UaName));
            }
        }

        public string UbName
        {
            get
            {
                return UbName_;
            }

            set
            {
                UbName_ = value;
                NotifyPropertyChangedNew(nameof(UbName));
            }
        }

        public string UcName
        {
            get
            {
                return UcName_;
            }

            set
            {
                UcName_ = value;
                NotifyPropertyChangedNew(nameof(UcName));
            }
        }

        public string DisplayedDateTimeMin
        {
            get
            {
                return displayedDateTimeMin_;
            }

            set
            {
                displayedDateTimeMin_ = value;
                NotifyPropertyChangedNew(nameof(DisplayedDateTimeMin));
            }
        }

        public string DisplayedDateTimeMax
        {
            get
            {
                return displayedDateTimeMax_;
            }

            set
            {
                displayedDateTimeMax_ = value;
                NotifyPropertyChangedNew(nameof(DisplayedDateTimeMax));
            }
        }

        //--------------------------------------------------------------
        private const int VerticalAxisIndex = 1;
        /// <summary>
        /// Positions in PlotModel.Axes. They match the order in which UpdateUi adds the axes
        /// (horizontal first, vertical second), so that order must not change.
        /// </summary>
        private const int HorizontalAxisIndex = 0;

        //Цвета
        public OxyColor ColorUa = OxyColor.FromRgb(200, 150, 0);
        /// <summary>
        /// The constructor assigns these same colours again.
        /// </summary>
        public OxyColor ColorUb = OxyColor.FromRgb(107, 223, 30);
        public OxyColor ColorUc = OxyColor.FromRgb(212, 18, 18);
        public OxyColor ColorBadQuality = OxyColor.FromRgb(255, 50, 50);

        /// <summary>
        /// Selection flags for the three phases. Their setters rebuild the plot with the scale kept
        /// but raise no property-change notification.
        /// </summary>
        private bool isSelectedUa;
        private bool isSelectedUb;
        private bool isSelectedUc;

        public bool IsSelectedUa
        {
            get
            {
                return isSelectedUa;
            }
            set
            {
                isSelectedUa = value;
                UpdateUi(keepScale: true);
            }
        }

        public bool IsSelectedUb
        {
            get
            {
                return isSelectedUb;
            }
            set
            {
                isSelectedUb = value;
                UpdateUi(keepScale: true);
            }
        }

        public bool IsSelectedUc
        {
            get
            {
                return isSelectedUc;
            }
            set
            {
                isSelectedUc = value;
                UpdateUi(keepScale: true);
            }
        }

        // ---------------   PLOT   1 ----------------

        OxyPlot.PlotModel PlotModel_;
        /// <summary>
        /// Shaded window drawn by a left click. PlotMouseUpHandler clears all annotations, so a new
        /// one is added on the next click.
        /// </summary>
        RectangleAnnotation CurrentWindowRectangle = new RectangleAnnotation();

        public PlotModel PlotModel
        {
            get
            {
                return PlotModel_;
            }

            set
            {
                PlotModel_ = value;
                NotifyPropertyChangedNew(nameof(PlotModel));
            }
        }

        /// <summary>
        /// Функция конвертации записей в выбранную фазу
        /// </summary>
        /// <param name="phaseIdx">Номер фазы</param>
        /// <returns></returns>
        private Collection<PqCustomDataPoint> GetItems(int phaseIdx, bool isOver)
        {
            // Builds one point per record for the given phase, passing isOver through. A record
            // with the missed flag first gets an extra point with no record at recordNum + 0.1,
            // placed before its own point. For example, records 5 (missed) and 6 yield points at
            // 5.1 (no record), 5 and 6.
            Collection<PqCustomDataPoint> ret = new Collection<PqCustomDataPoint>();
            foreach (var rec in PqModel.Records)
            {
                if ((rec.flags & PqRecord_Flag_PqMissed) != 0)
                {
                    ret.Add(new PqCustomDataPoint(rec.recordNum + 0.1, null, phaseIdx, isOver));
                }
                ret.Add(new PqCustomDataPoint(rec.recordNum, rec, phaseIdx, isOver));
            }
            return ret;
        }

        /// <summary>
        /// Заглушка обработчика нажатия ЛКМ на линиях границ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SkipMouseDownHandler(object sender, OxyMouseDownEventArgs e)
        {
            // Consumes left clicks on the dashed boundary series so they are treated as handled;
            // other buttons pass through untouched.
            if (e.ChangedButton == OxyMouseButton.Left)
            {
                e.Handled = true;
                return;
            }
            return;
        }
        /// <summary>
        /// Заглушка обработчика для недопущения смены курсора при наведении на линии
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SkipMouseMoveHandler(object sender, OxyMouseEventArgs e)
        {
            e.Handled = true;
            return;
        }

        /// <summary>
        /// Обработчик нажатия мыши
        /// </summary>
        bool RightMouseKey_IsHold = false;
        ScreenPoint RightMouseKey_Position;

        private void PlotMouseDownHandler(object sender, OxyMouseDownEventArgs e)
        {
            // The right button starts a pan. Only the press position is stored here; the actual
            // movement happens in PlotMouseMoveHandler.
            if (e.ChangedButton == OxyMouseButton.Right)
            {
                RightMouseKey_IsHold = true;
                RightMouseKey_Position = e.Position;
                e.Handled = true;
                return;
            }
            else if (e.ChangedButton == OxyMouseButton.Left)
            {
                // A double-click restores the full view: the horizontal axis is pinned to the data
                // range and the vertical axis to -20..20, the same default UpdateUi uses, then the
                // tick step is recomputed.
                if (e.ClickCount >= 2)
                {
                    PlotModel.ResetAllAxes();
                    PlotModel.Axes[HorizontalAxisIndex].Minimum = PlotModel.Axes[HorizontalAxisIndex].DataMinimum;
                    PlotModel.Axes[HorizontalAxisIndex].Maximum = PlotModel.Axes[HorizontalAxisIndex].DataMaximum;

                    PlotModel.Axes[VerticalAxisIndex].Minimum = -20;
                    PlotModel.Axes[VerticalAxisIndex].Maximum = 20;
                    RecalcVerticalMajorStep(PlotModel);
                }

                // Mouse-up empties Annotations, so a fresh rectangle is created and added whenever
                // none is present.
                if (PlotModel.Annotations.Count == 0)
                {
                    CurrentWindowRectangle = new RectangleAnnotation();
                    PlotModel.Annotations.Add(CurrentWindowRectangle);
                }

                // Converts the click to data coordinates and rounds X to the nearest record
                // number. The window always ends at the clicked record.
                OxyPlot.DataPoint dp = PlotModel.Axes[HorizontalAxisIndex].InverseTransform(e.Position.X, e.Position.Y, PlotModel.Axes[VerticalAxisIndex]);
                dp = new DataPoint(Math.Round(dp.X), 0);
                CurrentWindowRectangle.MaximumX = dp.X;
                // The window reaches back windowHours_ * 6 records. For a value of 24 it starts
                // 144 records earlier, which covers 24 hours at the 10-minute record spacing
                // GenerateTestData uses.
                CurrentWindowRectangle.MinimumX = dp.X - windowHours_.Value * 6;
                // ±100 equals the vertical axis's absolute limits, so the rectangle always fills
                // the full height.
                CurrentWindowRectangle.MinimumY = -100;
                CurrentWindowRectangle.MaximumY = 100;
                CurrentWindowRectangle.Fill = OxyColor.FromArgb(0x78, (byte)135, (byte)206, (byte)235);
            }

            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Обработчик отпускания кнопки мыши
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlotMouseUpHandler(object sender, OxyMouseEventArgs e)
        {
            // This reads the live WPF mouse state rather than the event arguments. Releasing the
            // right button ends panning, and releasing the left button removes every annotation,
            // including the window rectangle.
            if (Mouse.RightButton == MouseButtonState.Released)
            {
                if (RightMouseKey_IsHold)
                {
                    RightMouseKey_IsHold = false;
                }
            }

            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                PlotModel.Annotations.Clear();
                PlotModel.InvalidatePlot(true);
            }
            return;
        }

        private void PlotMouseLeaveHandler(object sender, OxyMouseEventArgs e)
        {

        }

        /// <summary>
        /// Обработчик перемещения мыши
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PlotMouseMoveHandler(object sender, OxyMouseEventArgs e)
        {
            // Pans only while a right-button press is in progress. Both screen points go through
            // the same axes, so the delta is in data units.
            if (RightMouseKey_IsHold && Mouse.RightButton != MouseButtonState.Released)
            {
                OxyPlot.DataPoint dp1 = PlotModel.Axes[HorizontalAxisIndex].InverseTransform(RightMouseKey_Position.X, RightMouseKey_Position.Y, PlotModel.Axes[VerticalAxisIndex]);
                OxyPlot.DataPoint dp2 = PlotModel.Axes[HorizontalAxisIndex].InverseTransform(e.Position.X, e.Position.Y, PlotModel.Axes[VerticalAxisIndex]);
                // With Ctrl held the vertical range moves, otherwise the horizontal one does.
                // Subtracting the delta makes the content follow the cursor: dragging right by 5
                // records lowers both limits by 5.
                if ((Keyboard.Modifiers & (ModifierKeys.Control)) == (ModifierKeys.Control))
                {
                    var deltaY = dp2.Y - dp1.Y;
                    PlotModel.Axes[VerticalAxisIndex].Minimum -= deltaY;
                    PlotModel.Axes[VerticalAxisIndex].Maximum -= deltaY;
                }
                else
                {
                    var deltaX = dp2.X - dp1.X;
                    PlotModel.Axes[HorizontalAxisIndex].Minimum -= deltaX;
                    PlotModel.Axes[HorizontalAxisIndex].Maximum -= deltaX;
                }
                RightMouseKey_Position = e.Position;
                PlotModel.InvalidatePlot(true);
            }
            else
            {
                // Ordinary mouse moves are marked handled when no pan is active.
                e.Handled = true;
            }
            return;
        }
        
        /// <summary>
        /// Обновление интервала для выбранного отображения по горизонтали
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleHorizontalTransformChanged(object sender, EventArgs e)
        {
            // Runs whenever the horizontal axis changes. It fills DisplayedDateTimeMin and
            // DisplayedDateTimeMax with the stop times of the first and last real records inside
            // the visible X range.
            string DateTimeMin = "";
            string DateTimeMax = "";
            Collection<PqCustomDataPoint> items = null;
            foreach (var series in PlotModel.Series)
            {
                // Only phase series set ItemsSource to a PqCustomDataPoint collection; the
                // boundary series use Points. The first match is enough because each GetItems call
                // walks the same records.
                if (series is LineSeries)
                {
                    LineSeries lineSeries = series as LineSeries;

                    if ((lineSeries.ItemsSource != null) && (lineSeries.ItemsSource is Collection<PqCustomDataPoint>))
                    {
                        items = lineSeries.ItemsSource as Collection<PqCustomDataPoint>;                        
                        break;
                    }
                }
            }

            // If no phase is selected, or no record falls in range, both texts become empty
            // strings.
            if (items != null)
            {
                // Only axisX subscribes to this handler, so sender is that axis.
                double minX = (sender as LinearAxis).ActualMinimum;
                double maxX = (sender as LinearAxis).ActualMaximum;
                // Points without a record (the missed markers) are skipped. Records are matched by
                // recordNum, not by the point's X.
                var pqMin = items.FirstOrDefault(r => r.Record != null && minX <= r.Record.recordNum && r.Record.recordNum <= maxX);
                var pqMax = items.LastOrDefault(r => r.Record != null && minX <= r.Record.recordNum && r.Record.recordNum <= maxX);
                if (pqMin != null && pqMin.Record != null)
                {
                    DateTimeMin = pqMin.Record.datetimeStop.ToString("yyyy-MM-dd HH:mm:ss");
                }
                if (pqMax != null && pqMax.Record != null)
                {
                    DateTimeMax = pqMax.Record.datetimeStop.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }

            DisplayedDateTimeMin = DateTimeMin;
            DisplayedDateTimeMax = DateTimeMax;
        }

        /// <summary>
        /// Пересчет делений по вертикали
        /// </summary>
        void RecalcVerticalMajorStep(PlotModel pm)
        {
            // Aims for about ten major ticks over the visible range, with a minimum step of 1. For
            // -20..20 the step is 40 / 10 = 4; for a range of 7 it is 0, which is raised to 1.
            double verticalLength = pm.Axes[VerticalAxisIndex].ActualMaximum - pm.Axes[VerticalAxisIndex].ActualMinimum;
            // A model that has not been rendered yet can report an actual range of 0, so the
            // configured Minimum/Maximum are used instead. This is the case when UpdateUi calls
            // this on its new model.
            if (verticalLength == 0)
            {
                verticalLength = pm.Axes[VerticalAxisIndex].Maximum - pm.Axes[VerticalAxisIndex].Minimum;
            }
            int majStep = (int)(verticalLength / 10.0);
            if (majStep < 1)
            {
                majStep = 1;
            }
            pm.Axes[VerticalAxisIndex].MajorStep = majStep;
        }

        /// <summary>
        /// Формирование модели графика
        /// </summary>
        public void UpdateUi(bool keepScale = true)
        {
            // Font size shared by the vertical axis labels and the two title axes.
            const int Fs = 15;

            //Generate Plot 
            var plotModel1 = new PlotModel
            {
                PlotAreaBorderThickness = new OxyThickness(0)
            };

            // Horizontal axis through the vertical zero, with its labels suppressed by a formatter
            // that returns an empty string. Record numbers are never shown; only the date range
            // text reports the position.
            ArrowAxis axisX = new ArrowAxis()
            {
                PositionAtZeroCrossing = true,
                AxislineStyle = LineStyle.Solid,
                IsZoomEnabled = true,

                Position = AxisPosition.Bottom,
                AxislineThickness = 2,
                MajorGridlineStyle = LineStyle.None,
                MinorGridlineStyle = LineStyle.None,
                TickStyle = TickStyle.None,
                LabelFormatter = (double val) => { return ""; }
            };
            // Keeps DisplayedDateTimeMin/Max in step with every zoom and pan of this axis.
            axisX.TransformChanged += new EventHandler(HandleHorizontalTransformChanged);
            plotModel1.Axes.Add(axisX);

            // Vertical percent axis that starts at -20..20 and can never be zoomed or panned
            // beyond ±100.
            LinearAxis axisY = new ArrowAxis()
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0.01,
                MaximumPadding = 0.01,

                AxislineThickness = 2,
                AxislineStyle = LineStyle.Solid,
                MajorGridlineThickness = 0.9,
                TickStyle = TickStyle.Crossing,
                MinorTickSize = 0,
                AbsoluteMaximum = 100,
                AbsoluteMinimum = -100,
                FontSize = Fs,
                TextColor = OxyColor.FromRgb(175, 175, 175),
                Minimum = -20,
                Maximum = 20,
            };
            plotModel1.Axes.Add(axisY);

            // This category axis and the next one carry no data. They only place the titles for
            // positive and negative deviation above and below the chart.
            CategoryAxis axisY2 = new CategoryAxis();
            {
                axisY2.Position = AxisPosition.Top;
                axisY2.AxislineStyle = LineStyle.None;
                axisY2.AxislineThickness = 0;
                axisY2.MajorGridlineStyle = LineStyle.None;
                axisY2.MinorGridlineStyle = LineStyle.None;
                axisY2.TickStyle = TickStyle.None;
                axisY2.PositionAtZeroCrossing = false;
                axisY2.IsZoomEnabled = false;
                axisY2.FontSize = Fs;
                axisY2.Title = "δU(+), %";
                axisY2.TitlePosition = 0.04;
                axisY2.AxisTitleDistance = 2;
            }
            plotModel1.Axes.Add(axisY2);

            CategoryAxis axisY3 = new CategoryAxis();
            {
                axisY3.AxislineStyle = LineStyle.None;
                axisY3.AxislineThickness = 0;
                axisY3.MajorGridlineStyle = LineStyle.None;
                axisY3.MinorGridlineStyle = LineStyle.None;
                axisY3.TickStyle = TickStyle.None;
                axisY3.PositionAtZeroCrossing = false;
                axisY3.IsZoomEnabled = false;
                axisY3.FontSize = Fs;
                axisY3.Title = "δU(-), %";
                axisY3.TitlePosition = 0.04;
                axisY3.AxisTitleDistance = 2;
                axisY3.PositionTier = -5;
            }
            plotModel1.Axes.Add(axisY3);

            // This series draws the line at +UOver and the next one draws the line at -UUnder,
            // both as dashed grey lines. Both swallow left clicks through SkipMouseDownHandler.
            LineSeries doUnderSeries = new MyLineSeries
            {
                StrokeThickness = 1,
                Color = OxyColor.FromRgb(175, 175, 175),
                Dashes = new double[2] { 15, 5 },
                CanTrackerInterpolatePoints = false,
                TrackerFormatString = "",                
            };
            doUnderSeries.MouseDown += SkipMouseDownHandler;

            LineSeries doOverSeries = new LineSeries
            {
                StrokeThickness = 1,
                Color = OxyColor.FromRgb(175, 175, 175),
                Dashes = new double[2] { 15, 5 },
                CanTrackerInterpolatePoints = false,
                TrackerFormatString = "",
            };
            doOverSeries.MouseDown += SkipMouseDownHandler;

            // Red histogram that marks records flagged as bad quality.
            CustomHistogramSeries badQualitySeries = new CustomHistogramSeries
            {
                StrokeThickness = 1,
                StrokeColor = ColorBadQuality,
            };

            double maxVal = 1, minVal = -1;
            // minX starts at double.MaxValue, so the first record always lowers it.
            double maxX = 0, minX = double.MaxValue;
            for (int i = 0; i < PqModel.Records.Count; i++)
            {
                var rec = PqModel.Records[i];

                // The boundary lines are flat, so only the first record, the last record and every
                // fifth record get a point. With 1440 records that is i = 0, 5, …, 1435 plus 1439,
                // which makes 289 points.
                if (i == 0 || i == PqModel.Records.Count - 1 || (i % 5) == 0)
                {
                    doUnderSeries.Points.Add(new DataPoint(rec.recordNum, UOver.DoubleActualValue));
                    doOverSeries.Points.Add(new DataPoint(rec.recordNum, -UUnder.DoubleActualValue));
                }

                double qualityAmpl = 1;
                int qualityPow = 2;
                // A bad-quality record gets two histogram items one record wide, with areas +1 and
                // -1, forming a red band just above and below zero.
                if ((rec.flags & PqRecord_Flag_PqBadQual) != 0)
                {
                    badQualitySeries.Items.Add(new HistogramItem(rec.recordNum, rec.recordNum + 1, qualityAmpl, qualityPow, ColorBadQuality));
                    badQualitySeries.Items.Add(new HistogramItem(rec.recordNum, rec.recordNum + 1, -qualityAmpl, qualityPow, ColorBadQuality));
                }

                for (int j = 0; j < 3; j++)
                {
                    if (maxVal < rec.u_over_percent[j])
                    {
                        maxVal = rec.u_over_percent[j];
                    }
                    if (minVal > rec.u_under_percent[j])
                    {
                        minVal = rec.u_under_percent[j];
                    }
                }

                if (maxX < rec.recordNum)
                {
                    maxX = rec.recordNum;
                }
                if (minX > rec.recordNum)
                {
                    minX = rec.recordNum;
                }
            }
            // The vertical range is reset to the default -20..20 regardless of the data. The block
            // below may then overwrite it with the previous view.
            plotModel1.Axes[VerticalAxisIndex].Minimum = -20;
            plotModel1.Axes[VerticalAxisIndex].Maximum = 20;

            // With no records the horizontal axis keeps its automatic range.
            if (PqModel.Records.Count > 0)
            {
                plotModel1.Axes[HorizontalAxisIndex].Minimum = minX;
                plotModel1.Axes[HorizontalAxisIndex].Maximum = maxX;
            }

            // Series are drawn in the order they are added: the quality band first and underneath,
            // then the phase lines, then the boundaries on top.
            plotModel1.Series.Add(badQualitySeries);

            // Each selected phase adds two series with the same colour and marker, one built with
            // isOver true and one with false.
            if (isSelectedUa)
            {
                plotModel1.Series.Add(new LineSeries
                {
                    ItemsSource = GetItems(0, true),
                    Color = ColorUa,
                    CanTrackerInterpolatePoints = false,
                    TrackerFormatString = "{Tooltip}",
                    MarkerType = MarkerType.Square
                });
                plotModel1.Series.Add(new LineSeries
                {
                    ItemsSource = GetItems(0, false),
                    Color = ColorUa,
                    CanTrackerInterpolatePoints = false,
                    TrackerFormatString = "{Tooltip}",
                    MarkerType = MarkerType.Square
                });
            }

            if (isSelectedUb)
            {
                plotModel1.Series.Add(new LineSeries
                {
                    ItemsSource = GetItems(1, true),
                    Color = ColorUb,
                    CanTrackerInterpolatePoints = false,
                    TrackerFormatString = "{Tooltip}",
                    MarkerType = MarkerType.Triangle
                });
                plotModel1.Series.Add(new LineSeries
                {
                    ItemsSource = GetItems(1, false),
                    Color = ColorUb,
                    CanTrackerInterpolatePoints = false,
                    TrackerFormatString = "{Tooltip}",
                    MarkerType = MarkerType.Triangle
                });
            }

            if (isSelectedUc)
            {
                plotModel1.Series.Add(new LineSeries
                {
                    ItemsSource = GetItems(2, true),
                    Color = ColorUc,
                    CanTrackerInterpolatePoints = false,
                    TrackerFormatString = "{Tooltip}",
                    MarkerType = MarkerType.Diamond,
                });
                plotModel1.Series.Add(new LineSeries
                {
                    ItemsSource = GetItems(2, false),
                    Color = ColorUc,
                    CanTrackerInterpolatePoints = false,
                    TrackerFormatString = "{Tooltip}",
                    MarkerType = MarkerType.Diamond
                });
            }

            //Границы
            plotModel1.Series.Add(doUnderSeries);
            plotModel1.Series.Add(doOverSeries);

            // With keepScale, the visible range of the previous model is copied onto both data
            // axes. The view survives the rebuild and overrides the defaults and data range set
            // above.
            if (PlotModel_ != null && keepScale)
            {
                for (int i = 0; i < 2; i++)
                {
                    plotModel1.Axes[i].Maximum = PlotModel_.Axes[i].ActualMaximum;
                    plotModel1.Axes[i].Minimum = PlotModel_.Axes[i].ActualMinimum;
                }
            }

            // This must run after the final ranges are set, since the new model has not been
            // rendered and the step comes from Minimum/Maximum.
            RecalcVerticalMajorStep(plotModel1);

            // The handlers go on the new model. Assigning PlotModel then raises the change
            // notification so the view switches to it.
            plotModel1.MouseDown += PlotMouseDownHandler;
            plotModel1.MouseUp += PlotMouseUpHandler;
            plotModel1.MouseMove += PlotMouseMoveHandler;

            PlotModel = plotModel1;
        }
        //------------------------------------------------------------

        private uint prevPqTime;
        /// <summary>
        /// The device id selects which setting table and setting numbers back the six journal
        /// settings. Only ids 29 and 33 are accepted, and any other id throws.
        /// </summary>
        public PqModelView(int deviceId)
        {
            PqModel = new PqModel();

            stopDateTime = DateTime.Now.Date.AddSeconds(1440*60 - 1);

            ColorUa = OxyColor.FromRgb(200, 150, 0);
            ColorUb = OxyColor.FromRgb(107, 223, 30);
            ColorUc = OxyColor.FromRgb(212, 18, 18);

            ColorBadQuality = OxyColor.FromRgb(255, 50, 50);

            // The fields are set directly rather than through the properties. The property setters
            // call UpdateUi, which reads UOver and UUnder, and those are still null at this point.
            isSelectedUa = true;
            isSelectedUb = true;
            isSelectedUc = true;

            CurrentWindowRectangle = new RectangleAnnotation();

            int settingNum = 0;
            Modbus.MemoryMap.MemoryMapDevice.SettingsNew s = null;
            // Settings 311–316 of Iris120Ust, in the order: enabled, nominal voltage, under limit,
            // over limit, window hours, threshold.
            if (deviceId == 29)
            {
                settingNum = 311;
                s = MemoryMapDevice.Iris120Ust.GetSetting(settingNum);
                isPqEnabled_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);

                settingNum = 312;
                s = MemoryMapDevice.Iris120Ust.GetSetting(settingNum);
                uNom_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);

                settingNum = 313;
                s = MemoryMapDevice.Iris120Ust.GetSetting(settingNum);
                uUnder_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);

                // The under and over limits are the only settings that redraw the chart when
                // changed, because the dashed boundary lines are built from them.
                uUnder_.PropertyChanged += (obj, arg) =>
                {
                    UpdateUi(keepScale: true);
                };

                settingNum = 314;
                s = MemoryMapDevice.Iris120Ust.GetSetting(settingNum);
                uOver_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);

                uOver_.PropertyChanged += (obj, arg) =>
                {
                    UpdateUi(keepScale: true);
                };

                settingNum = 315;
                s = MemoryMapDevice.Iris120Ust.GetSetting(settingNum);
                windowHours_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);

                settingNum = 316;
                s = MemoryMapDevice.Iris120Ust.GetSetting(settingNum);
                thresholdPercent_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);
            }
            else if (deviceId == 33)
            {
                settingNum = 436;
                s = MemoryMapDevice.IrisDinUst.GetSetting(settingNum);
                isPqEnabled_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);

                settingNum = 437;
                s = MemoryMapDevice.IrisDinUst.GetSetting(settingNum);
                uNom_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);

                settingNum = 438;
                s = MemoryMapDevice.IrisDinUst.GetSetting(settingNum);
                uUnder_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);

                uUnder_.PropertyChanged += (obj, arg) =>
                {
                    UpdateUi(keepScale: true);
                };

                settingNum = 439;
                s = MemoryMapDevice.IrisDinUst.GetSetting(settingNum);
                uOver_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);

                uOver_.PropertyChanged += (obj, arg) =>
                {
                    UpdateUi(keepScale: true);
                };

                settingNum = 440;
                s = MemoryMapDevice.IrisDinUst.GetSetting(settingNum);
                windowHours_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);

                settingNum = 441;
                s = MemoryMapDevice.IrisDinUst.GetSetting(settingNum);
                thresholdPercent_ = new Model.ModelSetting(settingNum, s.Min, s.Max, s.Step, s.Divider, false);
            }
            else
            {
                throw new Exception("Неизвестное устройство");
            }

            // Replaces the default wheel behaviour. Ctrl+wheel zooms the vertical axis by 10/9 per
            // notch around the cursor, and a plain wheel zooms the horizontal axis by a factor of
            // 2.
            PlotController CustomPlotController_ = new PlotController();
            CustomPlotController_.BindMouseWheel(OxyModifierKeys.Control, new DelegatePlotCommand<OxyMouseWheelEventArgs>((view, controller, args) =>
            {
                // zoom your y-axis
                var dp = view.ActualModel.Axes[VerticalAxisIndex].InverseTransform(args.Position.X, args.Position.Y, view.ActualModel.Axes[VerticalAxisIndex]);
                if (args.Delta > 0)
                    view.ActualModel.Axes[VerticalAxisIndex].ZoomAt(10.0 / 9.0, dp.Y);
                else
                    view.ActualModel.Axes[VerticalAxisIndex].ZoomAt(1.0 / ((10.0 / 9.0)), dp.Y);

                // The zoomed range is copied into Minimum/Maximum before Reset. Reset drops the
                // zoom state, and the axis then shows the same range as its fixed limits.
                view.ActualModel.Axes[VerticalAxisIndex].Minimum = view.ActualModel.Axes[VerticalAxisIndex].ActualMinimum;
                view.ActualModel.Axes[VerticalAxisIndex].Maximum = view.ActualModel.Axes[VerticalAxisIndex].ActualMaximum;
                view.ActualModel.Axes[VerticalAxisIndex].Reset();

                // Only vertical zooming changes the tick step, because that step follows the
                // vertical range.
                RecalcVerticalMajorStep(view.ActualModel);

                view.ActualModel.InvalidatePlot(true);
                args.Handled = true;
            }));
            CustomPlotController_.BindMouseWheel(OxyModifierKeys.None, new DelegatePlotCommand<OxyMouseWheelEventArgs>((view, controller, args) =>
            {
                // zoom your x-axis
                var dp = view.ActualModel.Axes[HorizontalAxisIndex].InverseTransform(args.Position.X, args.Position.Y, null);
                if (args.Delta > 0)
                    view.ActualModel.Axes[HorizontalAxisIndex].ZoomAt(2, dp.X);
                else
                    view.ActualModel.Axes[HorizontalAxisIndex].ZoomAt(1.0 / 2, dp.X);

                view.ActualModel.Axes[HorizontalAxisIndex].Minimum = view.ActualModel.Axes[HorizontalAxisIndex].ActualMinimum;
                view.ActualModel.Axes[HorizontalAxisIndex].Maximum = view.ActualModel.Axes[HorizontalAxisIndex].ActualMaximum;
                view.ActualModel.Axes[HorizontalAxisIndex].Reset();

                view.ActualModel.InvalidatePlot(true);
                args.Handled = true;
            }));

            CustomPlotController = CustomPlotController_;
        }        

        /// <summary>
        /// Starts a new empty record list and rebuilds without keeping the old scale.
        /// </summary>
        public void ClearData()
        {
            PqModel.Records = new List<PqRecord>();
            UpdateUi(false);
        }

        /// <summary>
        /// Fills the journal with 1440 synthetic records numbered 1..1440, with stop times 10
        /// minutes apart starting 168 hours before now.
        /// </summary>
        public void GenerateTestData()
        {
            PqModel.Records = new List<PqRecord>();

            const int PqRecordsInDay = 1440;
            DateTime currentDt = DateTime.Now.AddHours(-168);

            Random rng = new Random();
            for (int i = 0; i < PqRecordsInDay; i++)
            {
                PqRecord rec = new PqRecord();
                rec.recordNum = i + 1;

                for (int j = 0; j < rec.u_over_percent.Length; j++)
                {
                    // Over values fall in 0.0..19.9 and under values in -20.0..-0.1, in steps of
                    // 0.1.
                    rec.u_over_percent[j] = rng.Next(0, 200) / 10.0;
                    rec.u_under_percent[j] = rng.Next(-200, 0) / 10.0;

                    // The first 100 records are always marked bad quality, as is any record where
                    // a phase goes above 19 or below -19.
                    if (rec.u_over_percent[j] > 19 || i < 100)
                    {
                        rec.flags |= PqRecord_Flag_PqBadQual;
                    }

                    if (rec.u_under_percent[j] < -19)
                    {
                        rec.flags |= PqRecord_Flag_PqBadQual;
                    }

                    // Every fiftieth index (i = 0, 50, 100, …, which are records 1, 51, 101, …) is
                    // marked as missed. GetItems then adds its extra point.
                    if ((i % 50) == 0)
                    {
                        rec.flags |= PqRecord_Flag_PqMissed;
                    }
                }

                rec.datetimeStop = currentDt;
                currentDt = currentDt.AddMinutes(10);

                PqModel.Records.Add(rec);
            }

            UpdateUi(false);
        }

        public PlotController CustomPlotController { get; set; }

        private bool double_TryParse(string str, out double val)
        {
            // This first reads the value in the invariant culture with a comma taken as the
            // decimal point, then falls back to the current culture, so files written with either
            // separator can be read.
            if (double.TryParse(str.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
            {
                // When both attempts fail, TryParse leaves val at 0.
                return true;
            }
            if (double.TryParse(str.Replace(',', '.'), out val))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a semicolon-separated file in windows-1251 encoding in the layout Save writes.
        /// Filter index 2 preselects the *.csv entry, since the index is 1-based.
        /// </summary>
        public void Load()
        {
            OpenFileDialog saveFileDialog = new OpenFileDialog();
            saveFileDialog.Filter = "All files (*.*)|*.*|PowerQuality (*.csv)|*.csv";
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            bool isError = false;
            int idxError = -1;
            int idxLine = 0;

            // The old records are dropped only after a file has been chosen, so cancelling keeps
            // the current data.
            PqModel.Records.Clear();
            using (FileStream fs = File.OpenRead(saveFileDialog.FileName))
            {
                using (StreamReader stream = new StreamReader(fs, Encoding.GetEncoding("windows-1251")))
                {
                    string line;
                    while ((line = stream.ReadLine()) != null)
                    {
                        idxLine++;

                        string[] line_items = line.Split(';');
                        // Lines with fewer than ten fields are skipped, as are lines whose first
                        // field starts with '#', such as the header line Save writes.
                        if (line_items.Length >= 10)
                        {
                            if ((line_items[0].Length > 0) && (line_items[0][0] == '#'))
                            {
                                continue;
                            }

                            PqRecord rec = new PqRecord();
                            // The record number is the physical line number, so skipped lines
                            // leave gaps. After Save's header line, the first record is number 2.
                            rec.recordNum = idxLine;
                            if (!DateTime.TryParseExact(line_items[0], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out rec.datetimeStop))
                            {
                                isError = true;
                                idxError = idxLine;
                            }
                            // Columns 1–3 are the under values and 4–6 the over values for the
                            // three phases.
                            for (int i = 0; i < 3; i++)
                            {
                                if (!double_TryParse(line_items[1 + i], out rec.u_under_percent[i]))
                                {
                                    isError = true;
                                    idxError = idxLine;
                                }
                            }
                            for (int i = 0; i < 3; i++)
                            {
                                if (!double_TryParse(line_items[4 + i], out rec.u_over_percent[i]))
                                {
                                    isError = true;
                                    idxError = idxLine;
                                }
                            }

                            int value;
                            // Columns 7, 8 and 9 map to the bad-quality, missed and closed-loop
                            // flags; any nonzero integer sets the flag.
                            if (int.TryParse(line_items[7], out value))
                            {
                                if (value != 0)
                                {
                                    rec.flags |= PqRecord_Flag_PqBadQual;
                                }
                            }
                            else
                            {
                                isError = true;
                                idxError = idxLine;
                            }
                            if (int.TryParse(line_items[8], out value))
                            {
                                if (value != 0)
                                {
                                    rec.flags |= PqRecord_Flag_PqMissed;
                                }
                            }
                            else
                            {
                                isError = true;
                                idxError = idxLine;
                            }
                            if (int.TryParse(line_items[9], out value))
                            {
                                if (value != 0)
                                {
                                    rec.flags |= PqRecord_Flag_PqClosedLoop;
                                }
                            }
                            else
                            {
                                isError = true;
                                idxError = idxLine;
                            }

                            // A line with errors is still added. Only the last bad line number is
                            // kept for the message.
                            PqModel.Records.Add(rec);
                        }
                    }
                }
            }
            // On any error the message names that line and the chart is not rebuilt, although
            // Records already holds what was read.
            if (isError)
            {
                System.Windows.Forms.MessageBox.Show("Некорректная строка " + idxError.ToString() + "!", "Ошибка");
            }
            else
            {
                UpdateUi(keepScale: false);
            }
            return;
        }

        public void ParseRawData()
        {
            // The StopDateTime setter below already rebuilds the chart with the old scale. The
            // final UpdateUi(false) is what fits the view to the new data.
            PqModel.Parse(Pq_rawData);
            if (PqModel.Records.Count > 0)
            {
                StopDateTime = PqModel.Records.Last().datetimeStop;
            }

            UpdateUi(keepScale: false);
        }

        /// <summary>
        /// Writes the journal in the format Load reads. The header starts with '#' so Load skips
        /// it.
        /// </summary>
        public void Save()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "All files (*.*)|*.*|PowerQuality (*.csv)|*.csv";
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            using (StreamWriter file = new StreamWriter(saveFileDialog.FileName, false, Encoding.GetEncoding("windows-1251")))
            {
                file.WriteLine("# Метка времени; Снижение A/AB; Снижение B/BC; Снижение C/CA; Превышение A/AB; Превышение B/BC; Превышение C/CA; Плохое качество; Прерывание работы журнала; Схема ТН");
                
                foreach (var item in PqModel.Records)
                {
                    // Numbers use two decimals with any '.' turned into ',', and flags are written
                    // as 0 or 1. For example, -3.5 is written as "-3,50". double_TryParse turns
                    // the comma back into a point on load.
                    file.WriteLine(item.datetimeStop.ToString("yyyy-MM-dd HH:mm:ss")
                        + ";" + item.u_under_percent[0].ToString("#0.00").Replace('.', ',')
                        + ";" + item.u_under_percent[1].ToString("#0.00").Replace('.', ',')
                        + ";" + item.u_under_percent[2].ToString("#0.00").Replace('.', ',')
                        + ";" + item.u_over_percent[0].ToString("#0.00").Replace('.', ',')
                        + ";" + item.u_over_percent[1].ToString("#0.00").Replace('.', ',')
                        + ";" + item.u_over_percent[2].ToString("#0.00").Replace('.', ',')
                        + ";" + ((item.flags & PqRecord_Flag_PqBadQual) == 0 ? "0" : "1")
                        + ";" + ((item.flags & PqRecord_Flag_PqMissed) == 0 ? "0" : "1")
                        + ";" + ((item.flags & PqRecord_Flag_PqClosedLoop) == 0 ? "0" : "1")
                        );
                }
            }

            return;
        }

        /// <summary>
        /// Polls the device's power-quality state. The output parameters tell the caller whether
        /// the journal changed and give the second timestamp.
        /// </summary>
        public void Update(out bool isNeedRereadPq, out UInt32 elTimestamp)
        {
            isNeedRereadPq = false;
            var _data = Global.modbusClient.GetMemMap((DeviceId)ModbusClient.UL_UST_ID).GetPowerQualityState();
            if (_data != null)
            {
                if (_data.Length >= 2)
                {
                    // _data[0] is treated as a bad/good flag and _data[1] as a percent in
                    // hundredths, so 9950 is shown as "99.50 %" followed by the label.
                    double precent = _data[1] / 100.0;
                    string label = _data[0] != 0 ? "Плохое" : "Хорошее";
                    QualityString = precent.ToString("#0.00") + " % " + label;
                }
            }
            if (_data != null)
            {
                if (_data.Length >= 4)
                {
                    // Two 16-bit words, low word first. Low 0x5678 and high 0x1234 give
                    // 0x12345678. Any change from the previous value requests a re-read.
                    UInt32 pqTimestamp = (uint)(_data[2] | _data[3] << 16);
                    if (prevPqTime != pqTimestamp)
                    {
                        prevPqTime = pqTimestamp;
                        isNeedRereadPq = true;
                    }
                }
            }
            // Device 29 with setting 13 nonzero, or device 33 with setting 7 nonzero, selects
            // phase names. Any other combination selects line-to-line names Uab/Ubc/Uca.
            if (((Global.modbusClient.GetMemMap((DeviceId)ModbusClient.UL_UST_ID).IdDevice == 29)
                && (Global.modbusClient.GetMemMap((DeviceId)ModbusClient.UL_UST_ID).GetUst(13) != 0))
                || ((Global.modbusClient.GetMemMap((DeviceId)ModbusClient.UL_UST_ID).IdDevice == 33)
                && (Global.modbusClient.GetMemMap((DeviceId)ModbusClient.UL_UST_ID).GetUst(7) != 0))
                )
            {
                UaName = "Ua";
                UbName = "Ub";
                UcName = "Uc";
            }
            else
            {
                UaName = "Uab";
                UbName = "Ubc";
                UcName = "Uca";
            }
            // Stays 0 unless at least six words came back. Words 4 and 5 are combined the same way
            // as the journal timestamp.
            elTimestamp = 0;
            if (_data != null)
            {
                if (_data.Length >= 6)
                {
                    elTimestamp = (uint)(_data[4] | _data[5] << 16);
                }
            }
            return;
        }
    }
}
