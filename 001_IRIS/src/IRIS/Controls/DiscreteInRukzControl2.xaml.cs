/*
 * Code-behind for a bit-grid control with ten list views: LV_ResetMax, LV_StartOsc and eight reset
 * lists gathered in LV_ResetDoX. Hovering a checkbox sets BitModel.Highlighted on the matching bit
 * index in every list and on all items of a list under the pointer. Leaving the checkbox clears
 * those marks. Combo box alignment and wheel forwarding work as in DiscreteInRukzControl.
 */
using IRIS.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IRIS.Controls
{
    /// <summary>
    /// Interaction logic for DiscreteInRukzControl2.xaml
    /// </summary>
    public partial class DiscreteInRukzControl2 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the eight LV_ResetDo lists so the hover handlers loop over them instead of using
        /// one branch per list; it stays null until the constructor fills it.
        /// </summary>
        List<System.Windows.Controls.ListView> LV_ResetDoX = null;
        public DiscreteInRukzControl2()
        {
            InitializeComponent();
            // Built after InitializeComponent, because the named list fields are only assigned
            // once the XAML is loaded.
            LV_ResetDoX = new List<System.Windows.Controls.ListView> { LV_ResetDo, LV_ResetDo1, LV_ResetDo2, LV_ResetDo3, LV_ResetDo4, LV_ResetDo5, LV_ResetDo6, LV_ResetDo7 };
        }

        /// <summary>
        /// Reassigns SelectedItem to the exact object at SelectedIndex when the reference differs;
        /// the re-raised event then finds them equal and stops.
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
        /// Same scheme as DiscreteInRukzControl: 1 for the hovered bit index in every list or all
        /// items of a list under the pointer, 0 otherwise, then 2 on the hovered item. Example:
        /// with the pointer on bit 0 of LV_ResetDo2, all LV_ResetDo2 items get 1 and item 0 of the
        /// other nine lists gets 1.
        /// </summary>
        private void CheckBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender is System.Windows.Controls.CheckBox)
            {
                var checkBox = sender as System.Windows.Controls.CheckBox;
                var currentBit = (checkBox.DataContext as BitModel).BitIdx;

                // Every list is indexed up to LV_ResetMax's item count, so each list must hold at
                // least that many items.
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

                    for (int j = 0; j < LV_ResetDoX.Count(); j++)
                    {
                        if (i == currentBit || LV_ResetDoX[j].IsMouseOver)
                            (LV_ResetDoX[j].Items[i] as BitModel).Highlighted = 1;
                        else
                            (LV_ResetDoX[j].Items[i] as BitModel).Highlighted = 0;
                    }
                }

                (checkBox.DataContext as BitModel).Highlighted = 2;
            }
        }

        /// <summary>
        /// Resets all ten lists to 0 over the same index range.
        /// </summary>
        private void CheckBox_MouseLeave(object sender, MouseEventArgs e)
        {
            for (int i = 0; i < LV_ResetMax.Items.Count; i++)
            {
                (LV_ResetMax.Items[i] as BitModel).Highlighted = 0;
                (LV_StartOsc.Items[i] as BitModel).Highlighted = 0;

                for (int j = 0; j < LV_ResetDoX.Count; j++)
                {
                    (LV_ResetDoX[j].Items[i] as BitModel).Highlighted = 0;
                }
            }
        }

        /// <summary>
        /// Marks the preview event handled and raises a new bubbling MouseWheel on the list view's
        /// logical parent, so an enclosing element scrolls instead of the list.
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
    }
}
