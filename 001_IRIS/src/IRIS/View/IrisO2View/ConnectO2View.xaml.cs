/*
 * Code-behind for the O2 connection settings view. When the view becomes visible it starts a
 * background task that runs the model view's UpdateCurrentModel, and hiding the view cancels that
 * task's token. Every write to the device goes through Global.modbusClient's memory map and runs
 * only after modelView.checkedPass() returns true. The other handlers keep combo box selections in
 * line with their values, move focus on Enter, and map output checkboxes onto bits of a flags
 * mask.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using IRIS.Controls;
using IRIS.ModelView.IrisO2;

namespace IRIS.View.IrisO2View
{
    public partial class ConnectO2View : UserControl
    {
        private O2Connect_ModelView modelView;

        private Task UpdateDataTask_ = null;
        private CancellationTokenSource UpdateDataTask_CancelSource = null;

        public ConnectO2View()
        {
            InitializeComponent();
            // DataContext is read right after InitializeComponent, so the XAML markup must supply
            // an O2Connect_ModelView there or this cast fails. The view then registers itself on
            // that model view.
            modelView = (O2Connect_ModelView)this.DataContext;
            modelView.userControl = this;

            IsVisibleChanged += (s, e) => {
                if ((bool)e.NewValue) {
                    // set value
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    // Each showing gets its own token source, so a later hide cancels the loop
                    // started by that showing.
                    UpdateDataTask_ = new Task(() => {
                        modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token);
                    });
                    UpdateDataTask_.Start();
                }
                else {
                    // If the view is hidden before it was ever shown, the task is still null and
                    // there is nothing to cancel.
                    if(UpdateDataTask_ != null)
                        UpdateDataTask_CancelSource.Cancel();
                }
            };
        }

        private void applyIec101_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Writing settings is allowed only after the password check passes; the
                // apply-needed flag is cleared only when the device takes the apply, and an
                // exception from the write is shown in a message.
                if (modelView.checkedPass())
                {
                    if (Global.modbusClient.GetMemMap().ApplyUsts())
                        modelView.IsNeedApplySettings = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ComboBox_SelectionChanged_5(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int index = cb.SelectedIndex;
            string value = (string)cb.SelectedValue;
            // SelectedValue is matched as a suffix of the item text. For example, the value "9600"
            // matches an item whose text is "Speed 9600".
            if (index >= 0 && value != null)
            {
                string itemValue = cb.Items[index].ToString();

                // If the item at the current index does not end with the value, the first item
                // whose text does end with it becomes selected. Changing the index raises this
                // handler again with a matching pair.
                if(!itemValue.EndsWith(value))
                {
                    for (int i = 0; i < cb.Items.Count; i++)
                    {
                        if (cb.Items[i].ToString().EndsWith(value))
                        {
                            cb.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
        }

        private void TB_EnterKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // OriginalSource is the control that had keyboard focus when Enter was pressed.
                Control c = e.OriginalSource as Control;

                c.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (modelView.checkedPass())
                {

                    // This runs on mouse down, before any Click, and sets discrete output 0 on the
                    // device to false.
                    Global.modbusClient.GetMemMap().SetDo(0, false);
                 
                }
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Model.M4_PoSign context = (Model.M4_PoSign)((CheckBox)sender).DataContext;
            // A write happens only when bit NumBitPo is currently clear. For NumBitPo 3 the value
            // written is 8.
            if((context.pPoFlagsDo.MaskValue & (1 << context.NumBitPo)) == 0)
                context.pPoFlagsDo.MaskValue = 1u << context.NumBitPo;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Model.M4_PoSign context = (Model.M4_PoSign)((CheckBox)sender).DataContext;
            // This mirrors the checked case. It writes the same single-bit value, but only when
            // that bit is currently set.
            if((context.pPoFlagsDo.MaskValue & (1 << context.NumBitPo)) > 0)
                context.pPoFlagsDo.MaskValue = 1u << context.NumBitPo;
        }

        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int index = cb.SelectedIndex;
            if (index >= 0 && cb.SelectedItem != null)
            {
                // The two items are compared by reference. When they differ, SelectedItem is set
                // to the object held in Items at that index.
                if(cb.SelectedItem != cb.Items[index])
                    cb.SelectedItem = cb.Items[index];
            }
        }
    }
}
