/*
 * Hosts every page in one frame. It keeps a single finder page for the window's lifetime. Each
 * time a device is opened, it builds a new device page, hands it the chosen device and the offline
 * flag through SaveDataDev, and then navigates to it. Global.IsIrisWindow is cleared when the
 * finder is shown or the window closes, and most device openers set it.
 */
using System.ComponentModel;
using System.Windows;

namespace IRIS
{
    /// <summary>
    /// Главное окно: показывает страницу поиска устройств или страницу найденного устройства.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reused on every return, so the finder's device list survives a visit to a device page
        /// unless a reconnect empties it.
        /// </summary>
        private readonly MainPage mainPage;

        public MainWindow()
        {
            InitializeComponent();
            mainPage = new MainPage();
            MainFrame.Navigate(mainPage);
        }

        /// <summary>
        /// Back to the device finder. isReconnect is set by a device page that has lost or dropped
        /// its device; the search then starts again as it does when the program starts.
        /// </summary>
        public void GoToMainPage(bool isReconnect)
        {
            Global.IsIrisWindow = false;
            MainFrame.Navigate(mainPage);
            // Runs on every return, reconnect or not; the list is emptied only afterwards, and
            // only on reconnect.
            mainPage.StartMaintPage();
            if (isReconnect)
            {
                // Emptied before the automatic search starts, so the list holds nothing from
                // before the device was lost.
                mainPage.ClearListDevices();
                mainPage.StartFindDeviceCheckAuto();
            }
        }

        // Each device family opens its own page.
        public void GoToIrisPage(DeviceDataModel item, bool isOfflineMode = false)
        {
            var page = new IrisView();
            page.SaveDataDev(item, isOfflineMode);
            Global.IsIrisWindow = true;
            MainFrame.Navigate(page);
        }

        public void GoToIrisNinjaPage(DeviceDataModel item, bool isOfflineMode = false)
        {
            Global.IsIrisWindow = true;
            var page = new IrisNinjaView();
            page.SaveDataDev(item, isOfflineMode);
            MainFrame.Navigate(page);
        }

        public void GoToIrisDinPage(DeviceDataModel item, bool isOfflineMode = false)
        {
            var page = new IrisDinView();
            page.SaveDataDev(item, isOfflineMode);
            Global.IsIrisWindow = true;
            // Hooked before navigation, so the tab set-up runs once the page is loaded. Unlike the
            // 120, base and SOPT pages, this one also receives the offline flag.
            page.Loaded += (s, e) => page.TabItem_Loaded(isOfflineMode);
            MainFrame.Navigate(page);
        }

        public void GoToIris120Page(DeviceDataModel item, bool isOfflineMode = false)
        {
            var page = new Iris120View();
            page.SaveDataDev(item, isOfflineMode);
            Global.IsIrisWindow = true;
            page.Loaded += (s, e) => page.TabItem_Loaded();
            MainFrame.Navigate(page);
        }

        public void GoToIrisBasePage(DeviceDataModel item, bool isOfflineMode = false)
        {
            var page = new IrisBaseView();
            page.SaveDataDev(item, isOfflineMode);
            Global.IsIrisWindow = true;
            page.Loaded += (s, e) => page.TabItem_Loaded();
            MainFrame.Navigate(page);
        }

        public void GoToIrisO2Page(DeviceDataModel item, bool isOfflineMode = false)
        {
            var page = new IrisO2View();
            page.SaveDataDev(item, isOfflineMode);
            MainFrame.Navigate(page);
        }

        public void GoToIrisSoptPage(DeviceDataModel item, bool isOfflineMode = false)
        {
            var page = new IrisSoptView();
            Global.IsIrisWindow = true;
            page.SaveDataDev(item, isOfflineMode);
            page.Loaded += (s, e) => page.TabItem_Loaded();
            MainFrame.Navigate(page);
        }

        /// <summary>
        /// Clears the flag on close, the same as returning to the finder does.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Global.IsIrisWindow = false;
        }
    }
}
