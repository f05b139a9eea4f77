/*
 * Wraps WPF property animations in methods that can be awaited or just fired off. Each method
 * sends its setup to the target's Dispatcher with BeginInvoke. The setup ties the animation's
 * Completed event to a TaskCompletionSource and starts the animation, and the method then awaits
 * that source. The Task-returning overloads let a caller wait until the animation ends. The async
 * void overloads run the same steps, but their caller gets control back at the first await and
 * cannot see when the animation finishes. The two transform variants animate a newly created
 * TranslateTransform or ScaleTransform, which then replaces the element's RenderTransform.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace IRIS.Utilites
{
    public static class AnimationExtensions
    {
        public static async Task AnimateAsync(this UIElement element, DependencyProperty dp, double from, double to, int duration, int beginTime = 0)
        {
            // Only the animation's Completed handler finishes this source, so awaiting its Task is
            // what holds the caller until the animation ends.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            try
            {
                // Setup runs on the element's dispatcher thread because a DependencyObject may
                // only be touched from the thread that owns it. Awaiting the operation waits for
                // this setup to run, not for the animation to finish.
                await element.Dispatcher.BeginInvoke(new System.Action(() => 
                {
                    // BeginTime delays the start, so for from 0, to 1, duration 300 and beginTime
                    // 100 the value holds for 100 ms and then moves over 300 ms, and Completed
                    // fires about 400 ms after the start.
                    DoubleAnimation da = new DoubleAnimation(from, to, System.TimeSpan.FromMilliseconds(duration)) { BeginTime = System.TimeSpan.FromMilliseconds(beginTime) };
                    da.Completed += (object sender, System.EventArgs e) => { tcs.SetResult(true); };
                    element.BeginAnimation(dp, da);
                }));
            }
            catch
            {
                // The exception is swallowed and the wait is skipped, so a failed dispatch
                // finishes this Task as completed rather than faulted.
                return;
            }
            await tcs.Task;
        }
        /// <summary>
        /// The caller's animation is used as built, keeping its own From, To, Duration, BeginTime
        /// and easing. Only a Completed handler is added to it.
        /// </summary>
        public static async Task AnimateAsync(this UIElement element, DependencyProperty dp, DoubleAnimation animation)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            try
            {
                await element.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    animation.Completed += (object sender, System.EventArgs e) => { tcs.SetResult(true); };
                    element.BeginAnimation(dp, animation);
                }));
            }
            catch
            {
                return;
            }
            //await once (has to be the same task)
            await tcs.Task;
        }
        /// <summary>
        /// Runs the same steps for Animatable targets, such as brushes and transforms, which have
        /// their own Dispatcher and BeginAnimation.
        /// </summary>
        public static async Task AnimateAsync(this Animatable element, DependencyProperty dp, double from, double to, int duration, int beginTime = 0)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            try
            {
                await element.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    DoubleAnimation da = new DoubleAnimation(from, to, System.TimeSpan.FromMilliseconds(duration)) { BeginTime = System.TimeSpan.FromMilliseconds(beginTime) };
                    da.Completed += (object sender, System.EventArgs e) => { tcs.SetResult(true); };
                    element.BeginAnimation(dp, da);
                }));
            }
            catch
            {
                return;
            }
            //await once (has to be the same task)
            await tcs.Task;
        }
        /// <summary>
        /// Because this is async void, the caller continues at the first await and cannot wait for
        /// completion. The final await only keeps this method's continuation pending until the
        /// animation ends.
        /// </summary>
        public static async void Animate(this UIElement element, DependencyProperty dp, double from, double to, int duration, int beginTime = 0)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            try
            {
                await element.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    DoubleAnimation da = new DoubleAnimation(from, to, System.TimeSpan.FromMilliseconds(duration)) { BeginTime = System.TimeSpan.FromMilliseconds(beginTime) };
                    da.Completed += (object sender, System.EventArgs e) => { tcs.SetResult(true); };
                    element.BeginAnimation(dp, da);
                }));
            }
            catch
            {
                return;
            }
            //await once (has to be the same task)
            await tcs.Task;
        }
        /// <summary>
        /// dp is started on a new TranslateTransform, not on the element, so it has to be a
        /// TranslateTransform property such as XProperty or YProperty. Any transform the element
        /// already had is replaced.
        /// </summary>
        public static async void AnimateTransform(this UIElement element, DependencyProperty dp, double from, double to, int duration, int beginTime = 0)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            try
            {
                await element.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    DoubleAnimation da = new DoubleAnimation(from, to, System.TimeSpan.FromMilliseconds(duration)) { BeginTime = System.TimeSpan.FromMilliseconds(beginTime) };
                    // CubicEase defaults to EaseOut, so the motion slows as it nears the end
                    // value.
                    CubicEase animationEasingFunction = new CubicEase();
                    da.EasingFunction = animationEasingFunction;
                    da.Completed += (object sender, System.EventArgs e) => { tcs.SetResult(true); };
                    TranslateTransform tt = new TranslateTransform();
                    // A new transform is made on every call, so an earlier offset is dropped and
                    // each run starts again from the given from value.
                    tt.BeginAnimation(dp, da);
                    element.RenderTransform = tt;
                }));
            }
            catch
            {
                return;
            }
            //await once (has to be the same task)
            await tcs.Task;
        }
        /// <summary>
        /// Works like AnimateTransform but with a ScaleTransform and no easing. dp should be
        /// ScaleXProperty or ScaleYProperty, and the new transform's CenterX and CenterY stay at 0.
        /// </summary>
        public static async void AnimateTransformScale(this UIElement element, DependencyProperty dp, double from, double to, int duration, int beginTime = 0)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            try
            {
                await element.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    DoubleAnimation da = new DoubleAnimation(from, to, System.TimeSpan.FromMilliseconds(duration)) { BeginTime = System.TimeSpan.FromMilliseconds(beginTime) };
                    da.Completed += (object sender, System.EventArgs e) => { tcs.SetResult(true); };
                    ScaleTransform tt = new ScaleTransform();
                    tt.BeginAnimation(dp, da);
                    element.RenderTransform = tt;
                }));
            }
            catch
            {
                return;
            }
            //await once (has to be the same task)
            await tcs.Task;
        }
        /// <summary>
        /// Any easing already set on the supplied animation is overwritten with a CubicEase before
        /// it starts.
        /// </summary>
        public static async void Animate(this UIElement element, DependencyProperty dp, DoubleAnimation animation)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            try
            {
                await element.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    CubicEase animationEasingFunction = new CubicEase();
                    animation.EasingFunction = animationEasingFunction;
                    animation.Completed += (object sender, System.EventArgs e) => { tcs.SetResult(true); };
                    element.BeginAnimation(dp, animation);
                }));
            }
            catch
            {
                return;
            }
            //await once (has to be the same task)
            await tcs.Task;
        }
        /// <summary>
        /// Thickness variant for properties such as Margin. The supplied animation runs unchanged.
        /// </summary>
        public static async void Animate(this UIElement element, DependencyProperty dp, ThicknessAnimation animation)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            try
            {
                await element.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    animation.Completed += (object sender, System.EventArgs e) => { tcs.SetResult(true); };
                    element.BeginAnimation(dp, animation);
                }));
            }
            catch
            {
                return;
            }
            //await once (has to be the same task)
            await tcs.Task;
        }
    }
}
