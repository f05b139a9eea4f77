/*
 * Modal WPF window that asks for a four-digit device password and checks it with SetAccess on the
 * memory map that Global.modbusClient returns for DeviceId.UNKNOWN. It closes with DialogResult
 * true only when SetAccess succeeds. Both buttons and the Return and Escape keys go through the
 * parameterless Ok_Click and Close_Click. An accepted password is kept in a static field shared by
 * all instances, and ShowDialogAuthorization turns the whole dialog into a string result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace IRIS.Controls
{
    public partial class AuthorizationWindow : Window
    {
        /// <summary>
        /// Static, so the last password accepted by any instance is still there after the window
        /// closes; it stays 0 until a check succeeds.
        /// </summary>
        static ushort cachedPassword_ = 0;
        public static ushort CachedPassword { get { return cachedPassword_; } }
        public AuthorizationWindow()
        {
            InitializeComponent();
            this.Password.Focus();
        }

        void Close_Click(object sender, RoutedEventArgs e)
        {
            Close_Click();
        }

        void Password_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Every keystroke hides both error markers, so an error shows only until the user
            // types again.
            IsErr.Visibility = Visibility.Hidden;
            this.IsErrLen.Visibility = Visibility.Hidden;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                Ok_Click();
            }
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close_Click();
            }
        }

        void Ok_Click(object sender, RoutedEventArgs e)
        {
            Ok_Click();
        }

        void Close_Click()
        {
            DialogResult = false;
            Close();
        }

        void Ok_Click()
        {
            ushort DevicePassword = 0;

            string pass = Password.Password;
            // Length is checked before parsing, so "12" parses as a number but is still rejected
            // here and also shows the length error.
            if (pass.Length != 4)
            {
                IsErr.Visibility = Visibility.Visible;
                IsErrLen.Visibility = Visibility.Visible;
                return;
            }
            else
            {
                IsErrLen.Visibility = Visibility.Hidden;
                if (ushort.TryParse(pass, out DevicePassword))
                {
                    if (!Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).SetAccess(DevicePassword))
                    {
                        IsErr.Visibility = Visibility.Visible;
                        return;
                    }
                    cachedPassword_ = DevicePassword;
                    DialogResult = true;
                    Close();
                    return;
                }
            }
            // Reached only when four characters don't parse as a ushort, for example "12a4".
            IsErr.Visibility = Visibility.Visible;

        }

        public static string ShowDialogAuthorization()
        {
            bool? result = false;
            AuthorizationWindow dlg = new AuthorizationWindow();
            // Setting the main window as owner keeps the dialog in front of it.
            dlg.Owner = Application.Current.MainWindow;
            result = dlg.ShowDialog();
            // A null dialog result is treated as false, so it also returns "Cancel".
            if (result == null)
                result = false;
            if (result == false)
                return "Cancel"; // юзер нажал отмену
            if (result == true)
                return dlg.Password.Password;
            return "";
        }


        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {

        }
    }
}
