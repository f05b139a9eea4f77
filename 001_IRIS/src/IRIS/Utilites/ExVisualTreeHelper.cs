/*
 * Helpers over the WPF visual tree: one walks up to the nearest ancestor of a given type, one
 * renders an element into a bitmap at three times its size, and one searches depth-first for the
 * first ScrollViewer.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IRIS.Utilites
{
    public static class ExVisualTreeHelper
    {
        /// <summary>
        /// Recurses through GetParent until an ancestor of type T appears. The sender itself is
        /// never tested, and once a parent comes back null the next call returns default(T).
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject sender) where T : DependencyObject
        {
            if (sender == null)
                return default(T);
            if (VisualTreeHelper.GetParent(sender) is T)
                return VisualTreeHelper.GetParent(sender) as T;
            return FindVisualParent<T>(VisualTreeHelper.GetParent(sender));
        }

        public static RenderTargetBitmap GetImage(FrameworkElement view)
        {
            Size size = new Size(view.ActualWidth, view.ActualHeight);

            if (size.IsEmpty)
                return null;

            // A zoom of 3 with 288 dpi keeps the size consistent: a 200×100 view gives a
            // 600×300-pixel bitmap that still measures 200×100 device-independent units.
            double zoom = 3;
            double dpi = 96 * 3;
            RenderTargetBitmap result = null;
            // A zero-width or zero-height view makes the RenderTargetBitmap constructor throw, and
            // the catch then returns the still-null result.
            try
            {
                result = new RenderTargetBitmap(
                        (int)(size.Width * zoom),
                        (int)(size.Height * zoom),
                        dpi, // DpiX
                        dpi, // DpiY     
                        PixelFormats.Pbgra32
                        );

                DrawingVisual drawingvisual = new DrawingVisual();
                using (DrawingContext context = drawingvisual.RenderOpen())
                {
                    // Drawing through a VisualBrush into a rectangle at the origin captures the
                    // view wherever it sits inside its parent.
                    context.DrawRectangle(new VisualBrush(view), null, new Rect(new Point(), size));
                    context.Close();
                }

                result.Render(drawingvisual);
            }
            catch
            {
                return result;
            }
            return result;
        }

        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            // Depth-first in child order: returns o itself if it is a ScrollViewer, otherwise the
            // first one found below it, or null if there is none.
            if (o is System.Windows.Controls.ScrollViewer)
            { return o; }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result == null)
                    continue;
                else
                    return result;
            }

            return null;
        }
    }
}
