/*
 * Code-behind for an information view bound to NinjaInfo_ModelView. Each time the view becomes
 * visible, it plays entrance animations on two images and starts the model's UpdateCurrentModel on
 * a background task; it cancels that task when hidden. A button opens a fixed web page through the
 * shell.
 */
using IRIS.ModelView.IrisNinja;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using IRIS.Utilites;
using System.Windows.Media;

namespace IRIS.View.IrisNinjaView
{
    /// <summary>
    /// Interaction logic for InfoView.xaml
    /// </summary>
    public partial class InfoView : UserControl
    {
        /// <summary>
        /// Read from DataContext in the constructor; the model then holds a back-reference to this
        /// control.
        /// </summary>
        private NinjaInfo_ModelView modelView;
        
        private Task UpdateDataTask_;
        private CancellationTokenSource UpdateDataTask_CancelSource;
        
        public InfoView()
        {
            InitializeComponent();
            this.modelView = (NinjaInfo_ModelView)this.DataContext;
            this.modelView.userControl = this;

            this.IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue == true)
                {
                    // The main image moves from margins (0,200,200,200) to zero over 300 ms while
                    // fading in. The info image slides from an X offset of 1000 to 0. These
                    // animations run again on every show.
                    ThicknessAnimation animation = new ThicknessAnimation(new Thickness(0, 200, 200, 200), new Thickness(0), new Duration(new TimeSpan(0, 0, 0, 0, 300)));
                    IrisImage.Animate(MarginProperty, animation);
                    IrisImage.Animate(OpacityProperty, 0.1, 1.0, 500);

                    InfoIrisImage.AnimateTransform(TranslateTransform.XProperty, 1000, 0, 500);
                    InfoIrisImage.Animate(OpacityProperty, 0.1, 1.0, 500);

                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(() => this.modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token));
                    UpdateDataTask_.Start();
                }
                else
                {
                    if (UpdateDataTask_ != null)
                    {
                        UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }

        /// <summary>
        /// Process.Start with a web address hands it to the default browser; unlike the other
        /// views' actions, there is no password check.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://play.google.com/store/apps/details?id=com.example.irismobile&hl=ru&gl=RU");
        }
    }
}
