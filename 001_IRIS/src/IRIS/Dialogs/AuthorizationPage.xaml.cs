/*
 * Blocking password prompt hosted as a Page. GetResult pushes a nested dispatcher frame, and the
 * button and key handlers end that frame by clearing frame.Continue, with isOk recording whether
 * the user confirmed. Each confirmed entry is parsed as a ushort and checked with SetAccess on the
 * DeviceId.UNKNOWN memory map. If the check fails, the error marker is shown, the box is cleared
 * and the prompt waits again. It returns the accepted password, or "Cancel" once the user backs
 * out.
 */
using IRIS;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace IRIS.Dialogs
{
    public partial class AuthorizationPage : Page
    {
        /// <summary>
        /// A single frame is reused for every wait, and GetResult sets Continue back to true after
        /// each exit so that the next PushFrame blocks again.
        /// </summary>
        DispatcherFrame frame = new DispatcherFrame();
        bool isOk = false;
        public AuthorizationPage()
        {
            InitializeComponent();
        }

        void Close_Click(object sender, RoutedEventArgs e)
        {
            isOk = false;
            frame.Continue = false;
        }

        void Password_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            IsErr.Visibility = Visibility.Hidden;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                isOk = true;
                frame.Continue = false;
            }
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                isOk = false;
                frame.Continue = false;
            }
        }

        void Ok_Click(object sender, RoutedEventArgs e)
        {
            isOk = true;
            frame.Continue = false;
        }
        public string GetResult()
        {
            IsErr.Visibility = Visibility.Hidden;
            bool isCorrect = false;
            string pass = "";

            while (!isCorrect)
            {
                Password.Focus();

                Dispatcher.PushFrame(frame);
                frame.Continue = true;
                pass = Password.Password;

                // Escape or Close ends the loop at once, even after earlier failed attempts.
                if (!isOk) return "Cancel";

                ushort DevicePassword = 0;
                if (ushort.TryParse(pass, out DevicePassword))
                {
                    if (Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).SetAccess(DevicePassword))
                    {
                        isCorrect = true;
                    }
                    else
                    {
                        IsErr.Visibility = Visibility.Visible;
                    }
                }
                // The box is cleared on success too, because pass already holds the entered text.
                Password.Password = "";
            }

            if (isOk)
                return pass;
            return "Cancel";
        }


        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {

        }
    }
}
