/*
 * Code-behind for an output settings view bound to a DiDoModelView. Like the connect view, it runs
 * the model's UpdateCurrentModel on a background task while visible and cancels it when hidden.
 * Button handlers first pass the model's checkedPass check, then change outputs through the memory
 * map of Global.modbusClient or flip a row's IsInverted flag. Checkbox handlers toggle IsEnabled
 * on the bound M4_PoSignNinja. Mouse handlers keep five bit lists highlighted in step and pass
 * wheel scrolling from the lists to their parent.
 */
using IRIS.View.IrisNinjaView;
using IRIS.ModelView.IrisNinja;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using IRIS.Model;
using NLog;

namespace IRIS.View.IrisNinjaView
{
    /// <summary>
    /// Interaction logic for DOView.xaml
    /// </summary>
    public partial class DOView : UserControl
    {
        /// <summary>
        /// Read from DataContext in the constructor, so the XAML must supply a DiDoModelView; the
        /// model then holds a back-reference to this control.
        /// </summary>
        private DiDoModelView modelView;

        private Task UpdateDataTask_;
        private CancellationTokenSource UpdateDataTask_CancelSource;
        public DOView()
        {
            this.InitializeComponent();
            this.modelView = (DiDoModelView)this.DataContext;
            this.modelView.userControl = this;

            // A show starts a new update task with a new cancellation source. A hide cancels that
            // source without waiting for the task to end.
            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue == true)
                {
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(() => this.modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token));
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
        
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Checking a row enables its output model. A null DataContext is ignored, but a
        /// DataContext of another type makes the cast throw.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var element = ((CheckBox)sender).DataContext;
            var do_element = (M4_PoSignNinja)element;
            if (do_element == null)
            {
                return;
            }
            do_element.IsEnabled = true;
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var element = ((CheckBox)sender).DataContext;
            var do_element = (M4_PoSignNinja)element;
            if (do_element == null)
            {
                return;
            }
            do_element.IsEnabled = false;
        }
        /// <summary>
        /// Clears output IdxDo of the row's DoModel. The null-conditional call skips the write when
        /// GetMemMap returns null.
        /// </summary>
        private void Btn_ResetDV_Click(object sender, RoutedEventArgs e)
        {
            if (modelView.checkedPass() == false)
            {
                return;
            }
            DoModel doModel;
            var element = ((Button)sender).DataContext;
            doModel = (DoModel)element;
            if (doModel != null)
            {
                Global.modbusClient.GetMemMap()?.SetDo(doModel.IdxDo, false);
            }
        }
        /// <summary>
        /// Does the same reassignment as CBEditor_SelectionChanged, but without the null check on
        /// SelectedItem.
        /// </summary>
        private void CanCancled_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = (sender as ComboBox).SelectedIndex;
            if (index < 0)
            {
                return;
            }
            var cb = (ComboBox)sender;
            if (cb.SelectedItem != cb.Items[index])
            {
                cb.SelectedItem = cb.Items[index];
            }
        }
        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = (ComboBox)sender;
            int index = cb.SelectedIndex;
            if (index < 0 || cb.SelectedItem == null)
            {
                return;
            }
            if (cb.SelectedItem != cb.Items[index])
            {
                cb.SelectedItem = cb.Items[index];
            }
        }

        /// <summary>
        /// Hovering a checkbox highlights its bit column. For each row index i, every list sets
        /// item i to 1 when i equals the hovered BitIdx. A list under the mouse sets all its items
        /// to 1, and every other item gets 0. The hovered item is then set to 2. For example,
        /// BitIdx 2 inside LV_StartOsc gives item 2 the value 1 in every list, all LV_StartOsc
        /// items 1, and the hovered model 2.
        /// </summary>
        private void CheckBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender is CheckBox)
            {
                CheckBox chb = sender as CheckBox;
                int bitIdx = (chb.DataContext as BitModel).BitIdx;
                // The loop stops at LV_ResetMax's count, and the other four lists use the same i,
                // so each must hold at least as many items.
                for (int i = 0; i < LV_ResetMax.Items.Count; i++)
                {
                    if (i == bitIdx || LV_ResetMax.IsMouseOver)
                    {
                        ((BitModel)(LV_ResetMax.Items[i])).Highlighted = 1;
                    }
                    else
                    {
                        ((BitModel)(LV_ResetMax.Items[i])).Highlighted = 0;
                    }
                    if (i == bitIdx || LV_StartOsc.IsMouseOver)
                    {
                        ((BitModel)(LV_StartOsc.Items[i])).Highlighted = 1;
                    }
                    else
                    {
                        ((BitModel)(LV_StartOsc.Items[i])).Highlighted = 0;
                    }
                    if (i == bitIdx || LV_ResetDo1.IsMouseOver)
                    {
                        ((BitModel)(LV_ResetDo1.Items[i])).Highlighted = 1;
                    }
                    else
                    {
                        ((BitModel)(LV_ResetDo1.Items[i])).Highlighted = 0;
                    }
                    if (i == bitIdx || LV_ResetDo2.IsMouseOver)
                    {
                        ((BitModel)(LV_ResetDo2.Items[i])).Highlighted = 1;
                    }
                    else
                    {
                        ((BitModel)(LV_ResetDo2.Items[i])).Highlighted = 0;
                    }
                    if (i == bitIdx || LV_ResetDo3.IsMouseOver)
                    {
                        ((BitModel)(LV_ResetDo3.Items[i])).Highlighted = 1;
                    }
                    else
                    {
                        ((BitModel)(LV_ResetDo3.Items[i])).Highlighted = 0;
                    }
                }
                ((BitModel)(chb.DataContext)).Highlighted = 2;
            }
        }
        /// <summary>
        /// Sets every item in all five lists back to 0, with the same item-count requirement as
        /// CheckBox_MouseMove.
        /// </summary>
        private void CheckBox_MouseLeave(object sender, MouseEventArgs e)
        {
            for (int i = 0; i < LV_ResetMax.Items.Count; i++)
            {
                ((BitModel)(LV_ResetMax.Items[i])).Highlighted = 0;
                ((BitModel)(LV_StartOsc.Items[i])).Highlighted = 0;
                ((BitModel)(LV_ResetDo1.Items[i])).Highlighted = 0;
                ((BitModel)(LV_ResetDo2.Items[i])).Highlighted = 0;
                ((BitModel)(LV_ResetDo3.Items[i])).Highlighted = 0;
            }
        }

        /// <summary>
        /// A ListView's scroll viewer takes wheel input for itself. The event is therefore marked
        /// handled, and a new MouseWheel event with the same delta is raised on the parent, so the
        /// enclosing container scrolls.
        /// </summary>
        private void SendToParent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is ListView)
            {
                // Skips events that an earlier preview handler has already marked handled.
                if (!e.Handled)
                {
                    e.Handled = true;
                    var eventArg =
                          new MouseWheelEventArgs(e.MouseDevice, e.Timestamp,
                                                  e.Delta);
                    eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                    eventArg.Source = sender;
                    var parent = ((Control)sender).Parent as UIElement;
                    parent.RaiseEvent(eventArg);
                }
            }
        }
        /// <summary>
        /// Calls SetDoExt with the row's NumDo and true. Unlike Btn_ResetDV, a null DataContext is
        /// not checked here.
        /// </summary>
        private void Btn_TeleOn_Click(object sender, RoutedEventArgs e)
        {
            if (modelView.checkedPass() == false)
            {
                return;
            }
            M4_PoSignNinja doModel;
            var element = ((Button)sender).DataContext;
            doModel = (M4_PoSignNinja)element;
            Global.modbusClient.GetMemMap()?.SetDoExt(doModel.NumDo, true);
        }
        /// <summary>
        /// Flips IsInverted on the row's M4_PoSignNinja after the password check.
        /// </summary>
        private void Btn_InvertDi_Click(object sender, RoutedEventArgs e)
        {
            if (modelView.checkedPass() == false)
            {
                return;
            }
            M4_PoSignNinja doModel;
            var element = ((Button)sender).DataContext;
            doModel = (M4_PoSignNinja)element;
            doModel.IsInverted = !doModel.IsInverted;
        }
    }
}
