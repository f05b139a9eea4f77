/*
 * Code-behind for a tabbed device page. The view model comes from the XAML DataContext and holds a
 * reference back to the page, and a cancellable update task runs while the page is visible. Tab
 * switches tell the view model the current menu index, slide an image through AnimateNiceImage and
 * fade the new grid up. SaveDataDev passes the device to the page view model and to M1, M2, M3,
 * M5, M6 and M7, without selecting a Modbus memory map.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IRIS.View.IrisO2View;
using IRIS.Utilites;
using IRIS.ModelView;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Media;

namespace IRIS
{
    /// <summary>
    /// Логика взаимодействия для IrisO2View.xaml
    /// </summary>
    public partial class IrisO2View : Page
    {
        public ModelView.IrisO2.IrisO2_ModelView modelView;


        Task UpdateDataTask_;
        System.Threading.CancellationTokenSource UpdateDataTask_CancelSource;

        public IrisO2View()
        {
            InitializeComponent();
            modelView = (ModelView.IrisO2.IrisO2_ModelView)DataContext;
            modelView.pageControl = this;
            // Becoming visible starts a fresh CancellationTokenSource and a task for
            // UpdateCurrentModel; becoming hidden cancels the latest source without awaiting the
            // task. Before the first showing, UpdateDataTask_ is null, so hiding does nothing.
            IsVisibleChanged += (s, e) =>
            {

                if ((bool)e.NewValue)
                {
                    UpdateDataTask_CancelSource = new CancellationTokenSource();

                    UpdateDataTask_ = new Task(() => { modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token); });
                    UpdateDataTask_.Start();
                }
                else
                {
                    if (UpdateDataTask_ != null)
                        UpdateDataTask_CancelSource.Cancel();
                }
            };
        }

        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            return;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            return;
        }

        private void TB_EnterKeyDown(object sender, KeyEventArgs e)
        {
            return;
        }

        private void LoadSettings_Click(object sender, RoutedEventArgs e)
        {
            return;
        }

        private void TabItem_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Every index from 1 to 7 runs the same slide, from CurrWidthForAnimation minus the grid
        /// width to 0, and other indices do nothing. CurrWidthForAnimation must therefore still
        /// hold the previous tab's width when this is called.
        /// </summary>
        void AnimateNiceImage(int menuItemIndex, Grid grid, Control niceImage)
        {
            switch (menuItemIndex)
            {

                case 1:
                    niceImage.AnimateTransform(TranslateTransform.XProperty, CurrWidthForAnimation - grid.ActualWidth, 0, 500);
                    break;
                case 2:
                    niceImage.AnimateTransform(TranslateTransform.XProperty, CurrWidthForAnimation - grid.ActualWidth, 0, 500);
                    break;
                case 3:
                    niceImage.AnimateTransform(TranslateTransform.XProperty, CurrWidthForAnimation - grid.ActualWidth, 0, 500);
                    break;
                case 4:
                    niceImage.AnimateTransform(TranslateTransform.XProperty, CurrWidthForAnimation - grid.ActualWidth, 0, 500);
                    break;
                case 5:
                    niceImage.AnimateTransform(TranslateTransform.XProperty, CurrWidthForAnimation - grid.ActualWidth, 0, 500);
                    break;
                case 6:
                    niceImage.AnimateTransform(TranslateTransform.XProperty, CurrWidthForAnimation - grid.ActualWidth, 0, 500);
                    break;
                case 7:
                    niceImage.AnimateTransform(TranslateTransform.XProperty, CurrWidthForAnimation - grid.ActualWidth, 0, 500);
                    break;
            }
        }

        /// <summary>
        /// Returns gridTab1 to gridTab7 for indices 1 to 7, and a detached empty Grid with
        /// ActualWidth 0 otherwise.
        /// </summary>
        private Grid GetGridTabItem(int idx)
        {
            Grid grid = new Grid();
            switch (idx)
            {
                case 1:
                    grid = gridTab1;
                    break;
                case 2:
                    grid = gridTab2;
                    break;
                case 3:
                    grid = gridTab3;
                    break;
                case 4:
                    grid = gridTab4;
                    break;
                case 5:
                    grid = gridTab5;
                    break;
                case 6:
                    grid = gridTab6;
                    break;
                case 7:
                    grid = gridTab7;
                    break;
            }
            return grid;
        }
        /// <summary>
        /// Like GetGridTabItem, but picks the Main grid for tabs 2 to 7, while tab 1 maps to
        /// gridTab1.
        /// </summary>
        private Grid GetGridTabItemMain(int idx)
        {
            Grid grid = new Grid();
            switch (idx)
            {
                case 1:
                    grid = gridTab1;
                    break;
                case 2:
                    grid = gridTab2Main;
                    break;
                case 3:
                    grid = gridTab3Main;
                    break;
                case 4:
                    grid = gridTab4Main;
                    break;
                case 5:
                    grid = gridTab5Main;
                    break;
                case 6:
                    grid = gridTab6Main;
                    break;
                case 7:
                    grid = gridTab7Main;
                    break;
            }
            return grid;
        }
        /// <summary>
        /// Last handled and newly selected tab indices; both start at 1, so selecting index 1 first
        /// is ignored.
        /// </summary>
        int prev = 1;
        int curr = 1;

        private void _menuTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            curr = (sender as TabControl).SelectedIndex;
            // -1 means no selection, and the same index means nothing changed.
            if (curr == prev || curr < 0) return;

            // prev still names the tab being left here.
            modelView.ShadowVisual = GetGridTabItemMain(prev);

            Grid currGrid = GetGridTabItem(curr);
            Control nImage = new Control();
            // Index 1 has no NiceImage, so it gets a Control outside the page and its slide is not
            // seen.
            switch (curr)
            {
                case 2:
                    nImage = NiceImage2;
                    break;
                case 3:
                    nImage = NiceImage3;
                    break;
                case 4:
                    nImage = NiceImage4;
                    break;
                case 5:
                    nImage = NiceImage5;
                    break;
                case 6:
                    nImage = NiceImage6;
                    break;
                case 7:
                    nImage = NiceImage7;
                    break;
            }

            // The view model learns the new menu index before the animations start.
            modelView.CurrentMenu = curr;
            AnimateNiceImage(curr, currGrid, nImage);

            currGrid.Animate(OpacityProperty, 0.4, 1, 150);
            // Updated after AnimateNiceImage so the slide used the previous width. For example,
            // leaving a 900-wide grid for a 700-wide one starts the image at 200.
            CurrWidthForAnimation = currGrid.ActualWidth;
            prev = curr;
        }
        double CurrWidthForAnimation = 0;


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            modelView.ShadowVisual = null;
        }

        /// <summary>
        /// A null argument returns without changes; a non-null object of another type throws
        /// InvalidCastException.
        /// </summary>
        public void SaveDataDev(object deviceData, bool isOfflineMode = false)
        {
            DeviceDataModel deviceData1 = (DeviceDataModel)deviceData;

            if (deviceData1 == null)
                return;

            modelView.SetDeviceData(deviceData1);

            ((BaseModelView)M1.DataContext).SetDeviceData(deviceData1);
            ((BaseModelView)M2.DataContext).SetDeviceData(deviceData1);

            ((BaseModelView)M3.DataContext).SetDeviceData(deviceData1);
            ((BaseModelView)M5.DataContext).SetDeviceData(deviceData1);
            ((BaseModelView)M6.DataContext).SetDeviceData(deviceData1);
            ((BaseModelView)M7.DataContext).SetDeviceData(deviceData1);
        }
    }
}
