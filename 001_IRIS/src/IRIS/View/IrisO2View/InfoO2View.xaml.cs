/*
 * Code-behind for the O2 information view. Each time the view becomes visible it plays entry
 * animations on its two images. It also starts a background task that runs the model view's
 * UpdateCurrentModel with a fresh cancellation token, and hiding the view cancels that token. The
 * button opens a web page through the operating system shell.
 */
using IRIS.ModelView.IrisO2;
using IRIS.Utilites;
using System;

using System.Diagnostics;

using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace IRIS.View.IrisO2View
{
    public partial class InfoO2View : UserControl
    {
        private O2Info_ModelView modelView;

        private Task UpdateDataTask_ = null;
        private CancellationTokenSource UpdateDataTask_CancelSource = null;

        public InfoO2View()
        {
            InitializeComponent();
            modelView = (O2Info_ModelView)this.DataContext;
            modelView.userControl = this;

            IsVisibleChanged += (s, e) => {
                if ((bool)e.NewValue) {
                    // The image margin goes from 200 on the top, right and bottom down to zero
                    // over 300 ms. At the same time its opacity rises from 0.1 to 1, and the info
                    // panel slides in from an X offset of 1000 while fading in the same way.
                    ThicknessAnimation ta = new ThicknessAnimation(new Thickness(0, 200, 200, 200), new Thickness(0), new Duration(new TimeSpan(0, 0, 0, 0, 300)));
                    IrisImage.Animate(Button.MarginProperty, ta);
                    IrisImage.Animate(Button.OpacityProperty, 0.1, 1, 500);
                    InfoIrisImage.AnimateTransform(TranslateTransform.XProperty, 1000, 0, 500);
                    InfoIrisImage.Animate(Grid.OpacityProperty, 0.1, 1, 500);

                    // set value
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(() => {
                        modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token);
                    });
                    UpdateDataTask_.Start();
                }
                else {
                    // Hiding the view cancels only the token of the most recent showing, and the
                    // model view's loop decides when to stop.
                    if(UpdateDataTask_ != null)
                        UpdateDataTask_CancelSource.Cancel();
                }
            };
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(@"https://play.google.com/store/apps/details?id=com.jaldetor.irismobile&hl=ru&gl=RU");
        }
    }
}
