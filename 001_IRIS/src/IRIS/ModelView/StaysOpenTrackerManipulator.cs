/*
 * Tracker manipulator that shows the tracker only on actual data points and leaves it open after
 * the mouse is released.
 */
using OxyPlot;

namespace IRIS.ModelView
{
    public class StaysOpenTrackerManipulator : TrackerManipulator
    {
        public StaysOpenTrackerManipulator(IPlotView plotView) : base(plotView)
        {
            Snap  = true;
            PointsOnly = true;
        }

        /// <summary>
        /// The empty body replaces the base end-of-gesture handling, which would hide the tracker.
        /// </summary>
        public override void Completed(OxyMouseEventArgs e)
        {
        }
    }
}
