/*
 * Firmware update screen for the O2 device. It uses the same pattern as the settings screen: a
 * background UpdateCurrentModel task starts on show and is cancelled on hide. The update button
 * either reports success in offline mode or runs UpdateFiles after a password check. Ctrl-clicks
 * act on the first file entry.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using IRIS.ModelView;
using IRIS.ModelView.IrisO2;


namespace IRIS.View.IrisO2View
{
  /// <summary>
  /// Логика взаимодействия для UpdateO2View.xaml
  /// </summary>
  public partial class UpdateO2View : UserControl
  {
    private O2UpdateModelView modelView;

    private Task UpdateDataTask_;
    private CancellationTokenSource UpdateDataTask_CancelSource;

    public UpdateO2View()
    {
      InitializeComponent();

      modelView = (O2UpdateModelView)this.DataContext;
      modelView.userControl = this;
      this.IsVisibleChanged += (s, e) =>
      {
        if ((bool)e.NewValue)
        {
          // Each show gets a fresh token source; the hide branch cancels the token of the most
          // recent show.
          UpdateDataTask_CancelSource = new CancellationTokenSource();
          UpdateDataTask_ = new Task(() => { modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token); });
          UpdateDataTask_.Start();
        }
        else
        {
          if (UpdateDataTask_ != null)
          {
            UpdateDataTask_CancelSource.Cancel();
          }
        }
      };
    }

    private void ButtonUpateHardware(object sender, RoutedEventArgs e)
    {
      // The offline check comes first, so in offline mode no password is asked for and UpdateFiles
      // is not called.
      if (BaseModelView.IsOffline)
      {
        modelView.offlineUpdateSucc();
        return;
      }
      if (!modelView.checkedPass())
      {
        return;
      }

      modelView.UpdateFiles();
    }

    private void TextBlock_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // A plain click does nothing; only Ctrl plus click opens file selection for entry 0.
      if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
      {
        modelView.SelectFileForUpdate(0);
      }
    }

    private void CheckBox_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
      {
        // Ctrl plus click flips the update flag of entry 0; clicks without Ctrl leave it as it is.
        modelView.Files[0].IsNeedUpdate = !modelView.Files[0].IsNeedUpdate;
      }
    }
  }
}
