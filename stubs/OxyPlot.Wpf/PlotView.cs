// Stand-in for OxyPlot.Wpf.PlotView: holds the plot model and controller that the IRIS view models
// bind, attaches itself to the model and updates it on InvalidatePlot, which any thread may call
// (it keeps the attached model, so it reads no dependency property there). It draws nothing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register(
            nameof(Controller), typeof(IPlotController), typeof(PlotView), new PropertyMetadata(null));

        private PlotModel attachedModel;
        private IPlotController defaultController;

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public IPlotController Controller
        {
            get { return (IPlotController)GetValue(ControllerProperty); }
            set { SetValue(ControllerProperty, value); }
        }

        public PlotModel ActualModel => attachedModel;

        Model IView.ActualModel => attachedModel;

        public IController ActualController => Controller ?? (defaultController ??= new PlotController());

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        public TrackerHitResult Tracker { get; private set; }

        public OxyRect? ZoomRectangle { get; private set; }

        public CursorType ActualCursorType { get; private set; }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView)d;
            if (view.attachedModel != null)
                ((IPlotModel)view.attachedModel).AttachPlotView(null);
            view.attachedModel = e.NewValue as PlotModel;
            if (view.attachedModel != null)
            {
                ((IPlotModel)view.attachedModel).AttachPlotView(view);
                view.InvalidatePlot(true);
            }
        }

        public void InvalidatePlot(bool updateData = true)
        {
            ((IPlotModel)ActualModel)?.Update(updateData);
        }

        /// <summary>
        /// This stub only keeps the hit result for reading back, while OxyPlot's PlotView shows a
        /// tracker control over the plot.
        /// </summary>
        public void ShowTracker(TrackerHitResult trackerHitResult) => Tracker = trackerHitResult;

        public void HideTracker() => Tracker = null;

        /// <summary>
        /// This stub only records the rectangle, while OxyPlot's PlotView draws a zoom rectangle
        /// over the plot.
        /// </summary>
        public void ShowZoomRectangle(OxyRect rectangle) => ZoomRectangle = rectangle;

        public void HideZoomRectangle() => ZoomRectangle = null;

        /// <summary>
        /// This stub only records the cursor kind, while OxyPlot's PlotView changes the control's
        /// mouse cursor.
        /// </summary>
        public void SetCursorType(CursorType cursorType) => ActualCursorType = cursorType;

        public void SetClipboardText(string text) => Clipboard.SetText(text);
    }
}
