/*
 * Code-behind for four bit-grid user controls that share one set of event handlers. Each control
 * keeps a combo box's SelectedItem on the exact object at its SelectedIndex, and passes
 * mouse-wheel scrolling from its list views up to their parent element. The last three controls
 * also commit or revert a bound text box on Enter or Escape. Only DiscreteInRukzControl acts on
 * checkbox hover: it marks the hovered bit index across its six list views through
 * BitModel.Highlighted and clears those marks when the pointer leaves; the other three classes
 * keep those handlers empty.
 */
using IRIS.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace IRIS.Controls
{
    /// <summary>
    /// Interaction logic for DiscreteInRukzControl.xaml
    /// </summary>
    public partial class DiscreteInRukzControl : System.Windows.Controls.UserControl
    {
        public DiscreteInRukzControl()
        {
            // Must run before any handler fires: it loads the XAML and assigns the named list
            // views that the hover handlers index.
            InitializeComponent();
        }

        /// <summary>
        /// Forces SelectedItem to be the exact object stored at SelectedIndex. The != compares
        /// references, so an equal-looking but distinct object is replaced. Nothing happens with no
        /// selection (index -1) or a null item. Setting SelectedItem raises this event again, but
        /// on that pass both already match, so it stops there.
        /// </summary>
        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = (ComboBox)sender;
            var index = cb.SelectedIndex;
            if (index < 0 || cb.SelectedItem == null)
                return;

            if (cb.SelectedItem != cb.Items[index])
                cb.SelectedItem = cb.Items[index];
        }

        /// <summary>
        /// Highlight values: 1 marks the hovered bit index in all six lists, and every item of a
        /// list the pointer is over; 0 clears; 2 marks the hovered checkbox's own bit. The value 2
        /// is set after the loop because the loop would otherwise overwrite it with 1. Example:
        /// with the pointer on bit 3 inside LV_StartOsc, every LV_StartOsc item gets 1, item 3 of
        /// each other list gets 1, the rest get 0, and the hovered item ends at 2.
        /// </summary>
        private void CheckBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.CheckBox)
            {
                var checkBox = sender as System.Windows.Controls.CheckBox;
                var currentBit = (checkBox.DataContext as BitModel).BitIdx;

                // The loop bound comes from LV_ResetMax and the same index i is used on every
                // list, so each list is expected to hold at least as many items as LV_ResetMax.
                for (int i = 0; i < LV_ResetMax.Items.Count; i++)
                {
                    if (i == currentBit || LV_ResetMax.IsMouseOver)
                        (LV_ResetMax.Items[i] as BitModel).Highlighted = 1;
                    else
                        (LV_ResetMax.Items[i] as BitModel).Highlighted = 0;

                    if (i == currentBit || LV_StartOsc.IsMouseOver)
                        (LV_StartOsc.Items[i] as BitModel).Highlighted = 1;
                    else
                        (LV_StartOsc.Items[i] as BitModel).Highlighted = 0;

                    if (i == currentBit || LV_ResetDo.IsMouseOver)
                        (LV_ResetDo.Items[i] as BitModel).Highlighted = 1;
                    else
                        (LV_ResetDo.Items[i] as BitModel).Highlighted = 0;

                    if (i == currentBit || LV_ResetDo1.IsMouseOver)
                        (LV_ResetDo1.Items[i] as BitModel).Highlighted = 1;
                    else
                        (LV_ResetDo1.Items[i] as BitModel).Highlighted = 0;

                    if (i == currentBit || LV_ResetDo2.IsMouseOver)
                        (LV_ResetDo2.Items[i] as BitModel).Highlighted = 1;
                    else
                        (LV_ResetDo2.Items[i] as BitModel).Highlighted = 0;

                    if (i == currentBit || LV_ResetDo3.IsMouseOver)
                        (LV_ResetDo3.Items[i] as BitModel).Highlighted = 1;
                    else
                        (LV_ResetDo3.Items[i] as BitModel).Highlighted = 0;
                }

                (checkBox.DataContext as BitModel).Highlighted = 2;
            }
        }

        /// <summary>
        /// Sets every item in all six lists back to 0 when the pointer leaves a checkbox, undoing
        /// what MouseMove set; it uses the same LV_ResetMax-based index range.
        /// </summary>
        private void CheckBox_MouseLeave(object sender, MouseEventArgs e)
        {
            for (int i = 0; i < LV_ResetMax.Items.Count; i++)
            {
                (LV_ResetMax.Items[i] as BitModel).Highlighted = 0;
                (LV_StartOsc.Items[i] as BitModel).Highlighted = 0;
                (LV_ResetDo.Items[i] as BitModel).Highlighted = 0;
                (LV_ResetDo1.Items[i] as BitModel).Highlighted = 0;
                (LV_ResetDo2.Items[i] as BitModel).Highlighted = 0;
                (LV_ResetDo3.Items[i] as BitModel).Highlighted = 0;
            }
        }

        /// <summary>
        /// Stops a list view from using the wheel itself. Marking the preview event handled
        /// suppresses the list's own bubbling MouseWheel. A new bubbling MouseWheel with the same
        /// device, timestamp and delta is then raised on the list's logical parent, so an enclosing
        /// element can scroll instead.
        /// </summary>
        private void SendToParent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The Handled check skips events that an earlier handler already took, so the event is
            // forwarded at most once.
            if (sender is System.Windows.Controls.ListView && !e.Handled)
            {
                e.Handled = true;

                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                // Source is set to the list view so handlers above can see where the wheel came
                // from.
                eventArg.Source = sender;

                var myParent = ((System.Windows.Controls.ListView)sender).Parent as UIElement;

                myParent.RaiseEvent(eventArg);
            }
        }
    }

    /// <summary>
    /// Interaction logic for DiscreteInRukzControlSopt.xaml
    /// </summary>
    public partial class DiscreteInRukzControlSopt : System.Windows.Controls.UserControl
    {
        public DiscreteInRukzControlSopt()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Same SelectedItem alignment as in DiscreteInRukzControl, including the single re-entry
        /// when SelectedItem is reassigned.
        /// </summary>
        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = (ComboBox)sender;
            var index = cb.SelectedIndex;
            if (index < 0 || cb.SelectedItem == null)
                return;

            if (cb.SelectedItem != cb.Items[index])
                cb.SelectedItem = cb.Items[index];
        }

        /// <summary>
        /// Left empty: this control sets no hover highlighting on its items.
        /// </summary>
        private void CheckBox_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void CheckBox_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Same wheel forwarding as in DiscreteInRukzControl: the preview event is marked handled
        /// and a new MouseWheel is raised on the list view's logical parent.
        /// </summary>
        private void SendToParent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is System.Windows.Controls.ListView && !e.Handled)
            {
                e.Handled = true;

                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = sender;

                var myParent = ((System.Windows.Controls.ListView)sender).Parent as UIElement;

                myParent.RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Enter writes the text box value to its bound source, committing the edit. Escape reloads
        /// the text box from the source and discards the unsaved edit. If Text has no binding,
        /// GetBindingExpression returns null and the key does nothing.
        /// </summary>
        private void TB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var text = (TextBox)sender;
                BindingExpression be = BindingOperations.GetBindingExpression(text, TextBox.TextProperty);
                if (be != null)
                {
                    be.UpdateSource();
                }
            }
            else if (e.Key == Key.Escape)
            {
                var text = (TextBox)sender;
                BindingExpression be = BindingOperations.GetBindingExpression(text, TextBox.TextProperty);
                if (be != null)
                {
                    be.UpdateTarget();
                }
            }
        }
    }

    /// <summary>
    /// Interaction logic for DiscreteInRukzControl3.xaml
    /// </summary>
    public partial class DiscreteInRukzControl3 : System.Windows.Controls.UserControl
    {
        public DiscreteInRukzControl3()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Same SelectedItem alignment as in the other controls of this file.
        /// </summary>
        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = (ComboBox)sender;
            var index = cb.SelectedIndex;
            if (index < 0 || cb.SelectedItem == null)
                return;

            if (cb.SelectedItem != cb.Items[index])
                cb.SelectedItem = cb.Items[index];
        }

        /// <summary>
        /// Left empty, as in DiscreteInRukzControlSopt: no hover highlighting here.
        /// </summary>
        private void CheckBox_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void CheckBox_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Forwards the wheel to the list view's logical parent as in DiscreteInRukzControl.
        /// </summary>
        private void SendToParent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is System.Windows.Controls.ListView && !e.Handled)
            {
                e.Handled = true;

                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = sender;

                var myParent = ((System.Windows.Controls.ListView)sender).Parent as UIElement;

                myParent.RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Enter pushes the edited text to the bound source and Escape restores it from the source;
        /// a text box without a Text binding is left alone.
        /// </summary>
        private void TB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var text = (TextBox)sender;
                BindingExpression be = BindingOperations.GetBindingExpression(text, TextBox.TextProperty);
                if (be != null)
                {
                    be.UpdateSource();
                }
            }
            else if (e.Key == Key.Escape)
            {
                var text = (TextBox)sender;
                BindingExpression be = BindingOperations.GetBindingExpression(text, TextBox.TextProperty);
                if (be != null)
                {
                    be.UpdateTarget();
                }
            }
        }
    }

    /// <summary>
    /// Interaction logic for DiscreteInRukzControlIrisDin.xaml
    /// </summary>
    public partial class DiscreteInRukzControlIrisDin : System.Windows.Controls.UserControl
    {
        public DiscreteInRukzControlIrisDin()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Same SelectedItem alignment as in the other controls of this file.
        /// </summary>
        private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = (ComboBox)sender;
            var index = cb.SelectedIndex;
            if (index < 0 || cb.SelectedItem == null)
                return;

            if (cb.SelectedItem != cb.Items[index])
                cb.SelectedItem = cb.Items[index];
        }

        /// <summary>
        /// Left empty: this control does no hover highlighting.
        /// </summary>
        private void CheckBox_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void CheckBox_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Forwards the wheel to the list view's logical parent as in DiscreteInRukzControl.
        /// </summary>
        private void SendToParent_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is System.Windows.Controls.ListView && !e.Handled)
            {
                e.Handled = true;

                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = sender;

                var myParent = ((System.Windows.Controls.ListView)sender).Parent as UIElement;

                myParent.RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Enter commits the bound Text to its source and Escape reverts the box to the source
        /// value; nothing happens without a binding.
        /// </summary>
        private void TB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var text = (TextBox)sender;
                BindingExpression be = BindingOperations.GetBindingExpression(text, TextBox.TextProperty);
                if (be != null)
                {
                    be.UpdateSource();
                }
            }
            else if (e.Key == Key.Escape)
            {
                var text = (TextBox)sender;
                BindingExpression be = BindingOperations.GetBindingExpression(text, TextBox.TextProperty);
                if (be != null)
                {
                    be.UpdateTarget();
                }
            }
        }
    }
}
