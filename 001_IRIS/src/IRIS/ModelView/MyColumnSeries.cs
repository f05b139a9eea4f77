/*
 * Column series with its own tracker hit test. A column is hit when the cursor's x lies between
 * the left and right edges of its screen rectangle; the cursor's height is ignored. Columns whose
 * CustomDataPoint label is negative give no hit, and null is returned when nothing matches.
 */
using OxyPlot;
using OxyPlot.Series;
using System;


namespace IRIS.ModelView
{
    public class MyColumnSeries: ColumnSeries
    {

        public override TrackerHitResult GetNearestPoint(ScreenPoint point, bool interpolate)
        {
            if (ActualBarRectangles == null || ValidItems == null)
                return null;
            // nI indexes ActualBarRectangles and ValidItems together, so the rectangles are taken
            // to be in the same order as the valid items.
            int nI = 0;
            foreach (var p in ActualBarRectangles)
            {
                if (point.X >= p.Left && point.X <= p.Right)
                {
                    var item = ValidItems[nI];
                    if ((ValidItems[nI] as CustomDataPoint).X < 0)
                        continue;
                    // The tracker's DataPoint always has x 0 and the column value as y.
                    int x = 0;
                    var dp = new DataPoint(x, ValidItems[nI].Value);
                    // ValidItemsIndexInversion maps a valid-item position back to the index in
                    // Items, so the tracker gets the bound source object.
                    object theItem = GetItem(ValidItemsIndexInversion[nI]);
                    return new TrackerHitResult
                    {
                        Series = this,
                        DataPoint = dp,
                        Position = point,
                        Item = theItem,
                        Index = nI,
                        Text = GetTrackerText(item, theItem, x)
                    };
                }
                nI++;
            }
            return null;
        }

    }
}
