/*
 * Code-behind for a device settings screen that passes user actions to a NinjaSettings_ModelView
 * taken from its DataContext and to the shared Modbus client. While the control is visible, a
 * background task runs the model's UpdateCurrentModel, and hiding the control cancels it through a
 * token source made anew on each show. Time sync, the password change and loading settings first
 * pass the model's checkedPass gate; saving to the PC does not. Combo box handlers send a selected
 * index to named borders, and grid clicks raise flags on the model.
 */
using IRIS.ModelView.IrisNinja;
using Modbus.ModbusClientNS;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using IRIS.Controls;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IRIS.View.IrisNinjaView
{
    public partial class SettingsView : UserControl
    {
        public NinjaSettings_ModelView modelView;

        Task UpdateDataTask_;
        CancellationTokenSource UpdateDataTask_CancelSource;

        public SettingsView()
        {
            InitializeComponent();
            modelView = (NinjaSettings_ModelView)DataContext;
            // Gives the model a back-reference to this control; it must follow the DataContext
            // cast above.
            modelView.userControl = this;
            IsVisibleChanged += delegate (object s, DependencyPropertyChangedEventArgs e)
            {
                if ((bool)e.NewValue) // Visible
                {
                    // A fresh source on each show, because a cancelled source stays cancelled and
                    // would hand the next task a token that is already cancelled.
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(delegate ()
                    { modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token); });
                    UpdateDataTask_.Start();
                }
                else
                {
                    // The task is null until the control has been shown once, so hiding before
                    // that has nothing to cancel.
                    if (UpdateDataTask_ != null)
                    {
                        UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }
        private void Btn_SyncTime_Click(object sender, RoutedEventArgs e)
        {
            if (!modelView.checkedPass())
            {
                return;
            }
            // Sends the PC's current local time together with the local time zone, then reads the
            // device time back.
            DateTime unixEpoch = DateTime.Now;
            TimeZoneInfo timeZone = TimeZoneInfo.Local;
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SynchTime(unixEpoch, timeZone);
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadTime();
        }
        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            int newpass = 0;
            // Input shorter than four characters is rejected here; longer input goes on to
            // parsing.
            if (NewPass.Password.Length < 4)
            {//если не четыре сивола в паролe
                MessageWindow.ShowDialogMessage("Не удалось изменить пароль.\nПароль должен содержать 4 цифры", "Предупреждение");
            }
            else
            { //четырех символов в паролe - можно выполнять
                // Short-circuit order matters: a non-numeric entry stops before the password
                // check, and the device write SetUst(20, ...) is tried only after both earlier
                // checks pass. Every failure shows the same message.
                if (Int32.TryParse(NewPass.Password, out newpass) && modelView.checkedPass() && (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetUst(20, newpass) == true))
                {
                    MessageWindow.ShowDialogMessage("Пароль изменен", "Предупреждение");
                }
                else
                {
                    MessageWindow.ShowDialogMessage("Не удалось применить пароль", "Предупреждение");
                }
            }
        }
        private void EditColorBord(ref Border bord, int idxColor)
        {
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
            EditColorBord(ref u1, idxColor);
        }
        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
            // Handler _1 feeds border u3 and handler _2 feeds u2, so the suffix does not follow
            // the border number.
            EditColorBord(ref u3, idxColor);
        }
        private void ComboBox_SelectionChanged_2(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
            EditColorBord(ref u2, idxColor);
        }
        private void ComboBox_SelectionChanged_U4(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
            EditColorBord(ref u4, idxColor);
        }
        private void ComboBox_SelectionChanged_U5(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
            EditColorBord(ref u5, idxColor);
        }
        private void CBI1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
            EditColorBord(ref I1, idxColor);
        }
        private void CBI3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
            EditColorBord(ref I3, idxColor);
        }
        private void CBI2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int idxColor = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
            EditColorBord(ref I2, idxColor);
        }
        private void CB_SelectMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still loading the XAML,
            // before the constructor has assigned modelView.
            if (modelView == null)
                return;
            int idxColor = (sender as System.Windows.Controls.ComboBox).SelectedIndex;
            // Index 0 turns IsVisibleTokSelected on; any other index, including -1 for no
            // selection, turns it off.
            modelView.IsVisibleTokSelected = idxColor == 0;
        }

        private void CanCancled_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                int idxColor = (sender as ComboBox).SelectedIndex;
                ComboBox cb = (ComboBox)sender;
                // Re-applies the item at the selected index when SelectedItem differs from it.
                // With no selection the index is -1, Items[-1] throws, and the catch below
                // swallows the exception.
                if (cb.SelectedItem != cb.Items[idxColor])
                    cb.SelectedItem = cb.Items[idxColor];
            }
            catch
            {
                // при инициализации все-равно падает
            }
        }


        private void LoadSettings_Click(object sender, RoutedEventArgs e)
        {
            if (modelView.checkedPass())
            {
                // Only users who pass checkedPass reach this call, which passes null as its
                // argument.
                modelView.LoadSettings(null);
            }
            else
            {
                IRIS.Controls.MessageWindow.ShowDialogMessage("Не удалось загрузить уставки, недостаточно прав доступа", "Предупреждение");
            }
        }

        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            // Unlike loading, saving to the PC is not gated by checkedPass.
            modelView.SaveSettingsToPK(null);
        }

        private void Grid_MouseLeftButtonDownU1(object sender, MouseButtonEventArgs e)
        {
            // Each grid click only sets its flag to true; none of these handlers clears it.
            modelView.IsU1 = true;
        }

        private void Grid_MouseLeftButtonDownU2(object sender, MouseButtonEventArgs e)
        {
            modelView.IsU2 = true;
        }

        private void Grid_MouseLeftButtonDownI1(object sender, MouseButtonEventArgs e)
        {
            modelView.IsI1 = true;
        }

        private void Grid_MouseLeftButtonDownI2(object sender, MouseButtonEventArgs e)
        {
            modelView.IsI2 = true;
        }
    }
}
