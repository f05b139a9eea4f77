using Microsoft.Win32;
using System.Windows;

namespace IRIS
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // GlobalSettings writes the program settings under HKCU\MT\KIWI without creating it.
            Registry.CurrentUser.CreateSubKey(@"MT\KIWI")?.Close();
            GlobalSettings.UpdateFileLoggingFlag();
            base.OnStartup(e);
        }
    }
}
