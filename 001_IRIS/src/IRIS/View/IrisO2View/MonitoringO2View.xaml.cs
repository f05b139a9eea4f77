/*
 * Code-behind for the O2 monitoring view. As in the other O2 views, it polls the model view in a
 * background task while it is visible. Its buttons send commands through Global.modbusClient's
 * memory map, and each command runs only after modelView.checkedPass() returns true.
 */
using IRIS.ModelView.IrisO2;
using System.Windows;
using System.Windows.Controls;


using IRIS.Controls;
using Modbus.ModbusClientNS;
using System.Threading;
using System.Threading.Tasks;
using IRIS.Model;

namespace IRIS.View.IrisO2View
{
    public partial class MonitoringO2View : UserControl
    {
        private O2Monitoring_ModelView modelView;

        private Task UpdateDataTask_ = null;
        private CancellationTokenSource UpdateDataTask_CancelSource = null;

        public MonitoringO2View()
        {
            InitializeComponent();
            modelView = (O2Monitoring_ModelView)this.DataContext;
            modelView.userControl = this;

            IsVisibleChanged += (s, e) => {
                if ((bool)e.NewValue) {
                    // set value
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(() => {
                        modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token);
                    });
                    UpdateDataTask_.Start();
                }
                else {
                    // Hiding before any showing leaves the task null, so nothing is cancelled.
                    if(UpdateDataTask_ != null)
                        UpdateDataTask_CancelSource.Cancel();
                }
            };
        }

        private void Btn_ResetMaxim_Click(object sender, RoutedEventArgs e)
        {
            if (modelView.checkedPass())
            {
                // Resetting the maximum readings also needs the user to answer yes in a
                // confirmation dialog.
                if (MessageWindow.ShowDialogMessageYesNo("Выполнить сброс показаний максиметров?", "Информация")){
                    Global.modbusClient.GetMemMap().ResetMaxim();
                }
            }
        }

        private void Btn_TestDiods_Click(object sender, RoutedEventArgs e)
        {
            if (modelView.checkedPass())
            {
                Global.modbusClient.GetMemMap().SetTestDiods(1);
            }
        }

        private void Button_ImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {

        }
    }
}
