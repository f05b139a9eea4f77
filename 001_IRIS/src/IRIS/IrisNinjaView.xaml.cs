/*
 * Code-behind for a tabbed device page. The view model comes from the DataContext set in XAML and
 * gets a reference back to the page. A cancellable background update runs while the page is
 * visible, and each tab switch records the tab being left in ShadowVisual, slides the new tab's
 * image in and fades its grid up. SaveDataDev selects the ir125 memory map on the shared Modbus
 * client and hands the device to every view model.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IRIS.View.IrisNinjaView;
using IRIS.Utilites;
using IRIS.ModelView;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Threading;
using Modbus.ModbusClientNS;
using System.Windows.Shell;

namespace IRIS
{
    /// <summary>
    /// Логика взаимодействия для IrisNinjaView.xaml
    /// </summary>
    public partial class IrisNinjaView : Page
    {

        public ModelView.IrisNinja.IrisNinja_ModelView modelView;

        Task UpdateDataTask_;
        System.Threading.CancellationTokenSource UpdateDataTask_CancelSource;

        public IrisNinjaView()
        {
            InitializeComponent();
            modelView = (ModelView.IrisNinja.IrisNinja_ModelView)DataContext;
            modelView.pageControl = this;
            // Each showing creates a new token source and task, so every visible period gets its
            // own UpdateCurrentModel run; hiding only signals the token and does not wait for the
            // task to end.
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
        /// Maps tab indices 1 to 7 to their grids; any other index returns a new empty Grid that is
        /// not on the page, whose ActualWidth is 0.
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
        /// Same mapping, but tabs 2 to 7 give their Main grids, while tab 1 still gives gridTab1.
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
        /// Index of the last handled tab and of the one being selected; both start at 1.
        /// </summary>
        int prev = 1;
        int curr = 1;

        private void _menuTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            curr = (sender as TabControl).SelectedIndex;
            // Reselecting the same tab, or -1 when nothing is selected, leaves all state
            // untouched.
            if (curr == prev || curr < 0) return;

            // Set before prev is updated, so ShadowVisual holds the tab being left.
            modelView.ShadowVisual = GetGridTabItemMain(prev);

            Grid currGrid = GetGridTabItem(curr);
            Control nImage = new Control();
            // Tab indices without a NiceImage keep the new Control, which is not on the page, so
            // its animation shows nothing.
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

            // The image starts offset by the width difference between the old and new tab grids
            // and slides to 0. For example, going from 800 to 600 starts it at 200; the first
            // switch starts at minus the new width, because CurrWidthForAnimation is still 0.
            nImage.AnimateTransform(TranslateTransform.XProperty, CurrWidthForAnimation - currGrid.ActualWidth, 0, 500);
            currGrid.Animate(OpacityProperty, 0.4, 1, 150);

            CurrWidthForAnimation = currGrid.ActualWidth;
            prev = curr;
        }
        double CurrWidthForAnimation = 0;


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            modelView.ShadowVisual = null;
        }


        /// <summary>
        /// Accepts only a DeviceDataModel: null returns early, and any other type throws on the
        /// cast.
        /// </summary>
        public void SaveDataDev(object deviceData, bool isOfflineMode = false)
        {
            DeviceDataModel deviceData1 = (DeviceDataModel)deviceData;

            if (deviceData1 == null)
                return;

            // The memory map is selected before any view model receives the device.
            Global.modbusClient.SelectMemMap(DeviceId.ir125);

            modelView.SetDeviceData(deviceData1);

            ((BaseModelView)M1.DataContext).SetDeviceData(deviceData1);
            ((BaseModelView)M2.DataContext).SetDeviceData(deviceData1);

            ((BaseModelView)M3.DataContext).SetDeviceData(deviceData1);
            ((BaseModelView)M4.DataContext).SetDeviceData(deviceData1);
            ((BaseModelView)M5.DataContext).SetDeviceData(deviceData1);
            ((BaseModelView)M6.DataContext).SetDeviceData(deviceData1);
            ((BaseModelView)M7.DataContext).SetDeviceData(deviceData1);

            // Applied after every section has its device data; the as-cast throws a
            // NullReferenceException if M4's DataContext is not a DiDoModelView.
            if (isOfflineMode)
            {
                (M4.DataContext as ModelView.IrisNinja.DiDoModelView).TypeRukzak = 2;
            }
        }

    }
}
