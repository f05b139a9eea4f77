/*
 * Loads the additional timeout and the file-logging flag from GlobalSettings into the form and
 * writes both back when the button is clicked, accepting only whole-number timeouts from 0 to 3000
 * inclusive.
 */
using IRIS.Model;
using System;
using System.Windows;

namespace IRIS
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Контсруктор
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();
            AdditionalTimeoutTextBox.Text = GlobalSettings.GetAdditionalTimeoutReg().ToString();
            IsLoggingCheckBox.IsChecked = GlobalSettings.GetIsFileLogging();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            int intval = 0;
            // Nothing is saved unless the timeout is valid: "3000" is stored and closes the
            // window, while "3001" or "abc" shows an error and the window stays open.
            if (Int32.TryParse(AdditionalTimeoutTextBox.Text, out intval))
            {
                if (0 <= intval && intval <= 3000)
                {
                    GlobalSettings.SetAdditionalTimeoutReg(intval);
                    // The logging flag is stored first, then UpdateFileLoggingFlag is called.
                    GlobalSettings.SetIsFileLogging(IsLoggingCheckBox.IsChecked.Value);
                    GlobalSettings.UpdateFileLoggingFlag();
                    Close();
                }
                else
                    MessageBox.Show("Некорректное значение");
            }
            else
                MessageBox.Show("Некорректное значение");
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
                this.WindowState = System.Windows.WindowState.Normal;
        }
    }
}
