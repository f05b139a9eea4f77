/*
 * Code-behind for a monitoring control. The constructor takes the view model from the DataContext
 * and links it back to this control. It then starts a cancellable background refresh of the view
 * model each time the control becomes visible, and cancels that refresh when the control is
 * hidden. Two buttons first pass the view model's password check, then send reset and diode-test
 * commands to the device memory map through the shared Modbus client.
 */
using IRIS.Controls;
using IRIS.ModelView.IrisNinja;
using Modbus.ModbusClientNS;
using System.Windows.Controls;
using System.Windows;
using System.Threading.Tasks;
using System.Threading;

namespace IRIS.View.IrisNinjaView
{
    /// <summary>
    /// Логика взаимодействия для MonitoringView.xaml
    /// </summary>
    public partial class MonitoringView : UserControl
    {
        NinjaMonitoring_ModelView modelView;
        private Task UpdateDataTask_;
        private CancellationTokenSource UpdateDataTask_CancelSource;

        public MonitoringView()
        {
            InitializeComponent();
            // The DataContext must already hold a NinjaMonitoring_ModelView after
            // InitializeComponent, because the cast throws for any other type.
            modelView = (NinjaMonitoring_ModelView)DataContext;
            modelView.userControl = this;

            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    // Each show creates a fresh token source and task, so hiding cancels only the
                    // refresh started by the most recent show.
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(() => modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token));
                    UpdateDataTask_.Start();
                }
                else
                    if (UpdateDataTask_ != null)
                    UpdateDataTask_CancelSource.Cancel();
            };
        }

        private void Btn_ResetMaxim_Click(object sender, RoutedEventArgs e)
        {
            if (!modelView.checkedPass()) return;
            // The maxima reset is sent only when the user answers yes in the confirmation dialog.
            if (MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний максиметров?", "Информация"))
            {
                Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).ResetMaxim();
            }
        }

        private void Btn_TestDiods_Click(object sender, RoutedEventArgs e)
        {
            if (!modelView.checkedPass()) return;
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetTestDiods(1);
        }

        private void Button_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }
    }
}
