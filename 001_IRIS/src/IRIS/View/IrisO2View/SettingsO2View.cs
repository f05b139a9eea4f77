/*
 * Settings screen for the O2 device. While the control is visible, a background task runs the view
 * model's UpdateCurrentModel with its own cancellation token, and hiding the control cancels that
 * token. Buttons sync the device clock, change the device password and load settings; each is
 * gated by the view model's checkedPass. Saving settings runs without that check. Combo boxes
 * forward their selected index, and clicks on grid areas set the IsU1, IsU2, IsI1 and IsI2 flags
 * on the view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Modbus.ModbusClientNS;
using IRIS.ModelView.IrisO2;
using IRIS.Controls;
using IRIS.View;
using System.Threading.Tasks;
using System.Threading;

namespace IRIS.View.IrisO2View
{
  /// <summary>
  /// Логика взаимодействия для SettingsO2View.xaml
  /// </summary>
  public partial class SettingsO2View : UserControl
  {
    public O2Settings_ModelView modelView;

    private Task UpdateDataTask_;
    private CancellationTokenSource UpdateDataTask_CancelSource;

    public SettingsO2View()
    {
      InitializeComponent();

      modelView = (O2Settings_ModelView)this.DataContext;
      // Gives the view model a reference back to this control.
      modelView.userControl = this;

      IsVisibleChanged += (s, e) =>
      {
        // Each show creates a new token source and task, and each hide cancels the current one.
        // The task only stops if UpdateCurrentModel watches the token.
        if ((bool)e.NewValue)
        {
          UpdateDataTask_CancelSource = new CancellationTokenSource();
          UpdateDataTask_ = new Task(() => { modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token); });
          UpdateDataTask_.Start();
        }
        else
        {
          // Guards against a hide that comes before any show.
          if (UpdateDataTask_ != null)
          {
            UpdateDataTask_CancelSource.Cancel();
          }
        }
      };
    }

    ///синхр прибора с ПК
    private void Btn_SyncTime_Click(object sender, RoutedEventArgs e)
    {
      // Returns with no message when the password check fails, unlike LoadSettings_Click.
      if (!modelView.checkedPass())
      {
        return;
      }

      // Local time and the local time zone are sent together to the current device's map (DeviceId.UNKNOWN).
      var time = DateTime.Now;
      var curTimeZone = TimeZoneInfo.Local;

      Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SynchTime(time, curTimeZone);

      // Reads the device time back right after the sync.
      Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ReadTime();
    }

    private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    private void Button_Click_5(object sender, RoutedEventArgs e)
    {
      int val = 0;
      // The length check comes before parsing, so "12" is turned away with the four-digit message.
      // Longer input such as "12345" passes this check.
      if(NewPass.Password.Length < 4)
      {
        MessageWindow.ShowDialogMessage("Не удалось изменить пароль.\nПароль должен содержать 4 цифры", "Предупреждение");
        return;
      }
      // The && chain short-circuits. "12ab" fails the parse, so checkedPass is never called and
      // the failure message is shown. The SetUst write happens only after both the parse and the
      // password check succeed.
      if (int.TryParse(NewPass.Password, out val) && modelView.checkedPass() && Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetUst(20, val))
      {
        MessageWindow.ShowDialogMessage("Пароль изменен", "Предупреждение");
      }
      else
      {
        MessageWindow.ShowDialogMessage("Не удалось применить пароль", "Предупреждение");
      }

    }

    private void EditColorBord(ref Border bord, int idxColor)
    {
    }


    /// <summary>
    /// This handler and the ones below pass the combo's selected index to EditColorBord with a
    /// fixed border. This one uses u1, _1 uses u3, _2 uses u2, then U4/u4, U5/u5, CBI1/I1, CBI3/I3
    /// and CBI2/I2.
    /// </summary>
    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var but = sender as ComboBox;
      int i = but.SelectedIndex;
      EditColorBord(ref u1, i);
    }

    private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
    {
      var but = sender as ComboBox;
      int i = but.SelectedIndex;
      EditColorBord(ref u3, i);
    }

    private void ComboBox_SelectionChanged_2(object sender, SelectionChangedEventArgs e)
    {
      var but = sender as ComboBox;
      int i = but.SelectedIndex;
      EditColorBord(ref u2, i);
    }

    private void ComboBox_SelectionChanged_U4(object sender, SelectionChangedEventArgs e)
    {
      var but = sender as ComboBox;
      int i = but.SelectedIndex;
      EditColorBord(ref u4, i);
    }

    private void ComboBox_SelectionChanged_U5(object sender, SelectionChangedEventArgs e)
    {
      var but = sender as ComboBox;
      int i = but.SelectedIndex;
      EditColorBord(ref u5, i);
    }

    private void CBI1_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var but = sender as ComboBox;
      int i = but.SelectedIndex;
      EditColorBord(ref I1, i);
    }
    private void CBI3_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var but = sender as ComboBox;
      int i = but.SelectedIndex;
      EditColorBord(ref I3, i);
    }

    private void CBI2_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var but = sender as ComboBox;
      int i = but.SelectedIndex;
      EditColorBord(ref I2, i);
    }

    private void CB_SelectMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // In WPF, selection events can fire during InitializeComponent, before modelView is assigned
      // in the constructor.
      if(modelView == null)
      {
        return;
      }
      var but = sender as ComboBox;
      int i = but.SelectedIndex;
      // Index 0 sets the flag true; any other index, including -1, sets it false.
      modelView.IsVisibleTokSelected = (i == 0);
    }

    private void CanCancled_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        var but = sender as ComboBox;
        int index = but.SelectedIndex;
        ComboBox New = (ComboBox)sender;

        // Обновляем SelectedItem, если элемент не совпадает с выбранным индексом
        if (New.SelectedItem != New.Items[index])
        {
          New.SelectedItem = New.Items[index];
        }
      }
      catch { }
    }

    private void LoadSettings_Click(object sender, RoutedEventArgs e)
    {
      // A failed password check shows a warning here instead of returning silently.
      if(!modelView.checkedPass())
      {
        MessageWindow.ShowDialogMessage("Не удалось загрузить уставки, недостаточно прав доступа", "Предупреждение");
        return;
      }
      modelView.LoadSettings();
    }

    private void SaveSettings_Click(object sender, RoutedEventArgs e)
    {
      modelView.SaveSettingsToPK();
    }

    private void Grid_MouseLeftButtonDownU1(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // These handlers only set their flags to true; nothing in this control clears them.
      modelView.IsU1 = true;
    }
    private void Grid_MouseLeftButtonDownU2(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      modelView.IsU2 = true;
    }

    private void Grid_MouseLeftButtonDownI1(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      modelView.IsI1 = true;
    }

    private void Grid_MouseLeftButtonDownI2(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      modelView.IsI2 = true;
    }
  }
}
