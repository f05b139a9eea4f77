/*
 * A drop-down selector shows a popup grid of clickable bordered labels, each holding an integer in
 * its Tag. The double Value dependency property decides which label is drawn pressed and whose
 * text appears in ValueTextBlock. A click on a label first checks edit rights through the access
 * byte of the Modbus memory map, then through the EventAuthor callback; if editing is allowed, the
 * clicked label's tag is written to Value. Writing Value runs OnValueChanged, which rounds the
 * value to an int, restyles every label through SetSelectedItem and raises the direct routed
 * ValueChanged event. The popup opens and closes through the toggle handlers and closes when the
 * mouse leaves it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IRIS.Controls
{
    public partial class AoMeasSelectBox : UserControl
    {
        /// <summary>
        /// Holds the last Value seen by the property callback; the constructor also writes it
        /// directly.
        /// </summary>
        double value;
        double oldValue;

        // using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc... 
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
                "Value",
                typeof(double),
                typeof(AoMeasSelectBox),
                new FrameworkPropertyMetadata(-1.0, OnValueChanged));

        // Create a custom routed event by first registering a RoutedEventID 
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Direct, typeof(RoutedPropertyChangedEventHandler<double>),
            typeof(AoMeasSelectBox));


        public AoMeasSelectBox()
        {
            InitializeComponent();

            value = 0;
            oldValue = 0;

            Brush BrushConnect = Application.Current.FindResource("GrayPoDoAddText") as Brush;
            // ItemsGrid must hold Borders with a TextBlock child, except child index 1. That child
            // is a Grid whose first two children are such Borders. Any other layout makes these
            // casts throw InvalidCastException.
            for (int i = 0; i < ItemsGrid.Children.Count; i++)
            {
                if (i != 1) // не Grid
                {
                    Border b = (Border)ItemsGrid.Children[i];

                    TextBlock t = (TextBlock)b.Child;
                    t.Foreground = BrushConnect;
                    b.MouseLeftButtonDown += Border_MouseLeftButtonDown;
                }
                else
                {
                    Grid g = (Grid)ItemsGrid.Children[i];

                    Border b = (Border)g.Children[0];
                    Border bNE = (Border)g.Children[1];
                    b.MouseLeftButtonDown += Border_MouseLeftButtonDown;
                    bNE.MouseLeftButtonDown += Border_MouseLeftButtonDown;
                    

                    TextBlock t = (TextBlock)b.Child;
                    TextBlock tNE = (TextBlock)bNE.Child;
                    t.Foreground = BrushConnect;
                    tNE.Foreground = BrushConnect;
                }
            }
            // Only the field is assigned here, so SetSelectedItem does not run and ValueChanged is
            // not raised. Value keeps its registered default of -1 until it is set to a tag.
            value = 5;
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the stored Value actually changes, so writing the current value
        /// again neither restyles nor raises ValueChanged.
        /// </summary>
        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            AoMeasSelectBox m = (AoMeasSelectBox)sender;
            // Update the value 
            m.value = (double)args.NewValue;

            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 selects tag
            // 2 and 3.5 selects tag 4. A value outside the int range throws OverflowException.
            int val = Convert.ToInt32(m.value);
            m.SetSelectedItem(val);

            // Call OnValueChanged to raise the ValueChanged event.
            m.OnValueChanged((double)args.OldValue, (double)args.NewValue);
        }
  
        // Provide CLR accessors for the event 
        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        // This method raises the ValueChanged event 
        void OnValueChanged(double oldValue, double newValue)
        {
            RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);
            // The event is registered with the Direct strategy, so only handlers attached to this
            // control receive it.
            args.RoutedEvent = AoMeasSelectBox.ValueChangedEvent;
            RaiseEvent(args);
        }



        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GridPopup.IsOpen = !GridPopup.IsOpen;
        }

        /// <summary>
        /// Restyles every label: those whose Tag converts to value get the pressed style and white
        /// text, and the rest get the unpressed style and gray text. ValueTextBlock takes the
        /// matching label's text. If none matches, it keeps its previous text; if several match,
        /// the last one visited wins.
        /// </summary>
        private void SetSelectedItem(int value) 
        {
            Style SelectedStyle = Application.Current.FindResource("PoDoBorderPressed") as Style;
            Style UnSelectedStyle = Application.Current.FindResource("PoDoBorderUnpressed") as Style;

            var BrushConnect = Application.Current.FindResource("GrayPoDoAddText") as Brush;
            var BrushSelect = Application.Current.FindResource("WhiteBrush") as Brush;

            for (int i = 0; i < ItemsGrid.Children.Count; i++)
            {
                if (i != 1) // не Grid
                {
                    Border b = (Border)ItemsGrid.Children[i];
                    TextBlock t = (TextBlock)b.Child;

                    // Convert.ToInt32 on a null Tag yields 0, so an untagged label counts as tag
                    // 0.
                    if (Convert.ToInt32(b.Tag) == value)
                    {
                        b.Style = SelectedStyle;
                        t.Foreground = BrushSelect;
                        ValueTextBlock.Text = t.Text;
                    }
                    else
                    {
                        b.Style = UnSelectedStyle;
                        t.Foreground = BrushConnect;
                    }
                }
                else
                {
                    Grid g = (Grid)ItemsGrid.Children[i];

                    Border b = (Border)g.Children[0];
                    Border bNE = (Border)g.Children[1];
                    TextBlock t = (TextBlock)b.Child;
                    TextBlock tNE = (TextBlock)bNE.Child;
                    int val_1 = Convert.ToInt32(b.Tag);
                    int val_2 = Convert.ToInt32(bNE.Tag);

                    // At most one label of the nested pair is pressed; when both tags equal value,
                    // the first Border wins.
                    if (val_1 == value || val_2 == value)
                    {
                        if (val_1 == value)
                        {
                            b.Style = SelectedStyle;
                            t.Foreground = BrushSelect;
                            ValueTextBlock.Text = t.Text;
                            bNE.Style = UnSelectedStyle;
                            tNE.Foreground = BrushConnect;
                        }
                        else
                        {
                            bNE.Style = SelectedStyle;
                            tNE.Foreground = BrushSelect;
                            ValueTextBlock.Text = tNE.Text;
                            b.Style = UnSelectedStyle;
                            t.Foreground = BrushConnect;
                        }
                    }
                    else
                    {
                        b.Style = UnSelectedStyle;
                        t.Foreground = BrushConnect;
                        bNE.Style = UnSelectedStyle;
                        tNE.Foreground = BrushConnect;
                    }
                }
            }
        }






        /// <summary>
        /// The click handler consults this optional callback when the access byte does not grant
        /// editing, and its result becomes AccessEdit. With several subscribers, only the last
        /// handler's return value counts.
        /// </summary>
        public delegate bool dEvent();
        public event dEvent EventAuthor;

        bool accessEdit;
        private static void OnAccessEditChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            AoMeasSelectBox m = (AoMeasSelectBox)sender;
            m.accessEdit = (bool)args.NewValue;
        }
        // using a DependencyProperty as the backing store
        public static readonly DependencyProperty AccessEditProperty = DependencyProperty.Register(
            "AccessEdit", typeof(bool), typeof(AoMeasSelectBox), new PropertyMetadata(false, OnAccessEditChanged));

        public bool AccessEdit
        {
            get { return (bool)GetValue(AccessEditProperty); }
            set { SetValue(AccessEditProperty, value); }
        }

        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A missing memory map gives null, and (int?)null > 0 is false, so the decision then
            // passes to EventAuthor.
            byte? access = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN)?.GetAccess();
            // Every click overwrites AccessEdit, so a value set from outside lasts only until the
            // next click.
            AccessEdit = (int?)access > 0;
            if (EventAuthor != null && !AccessEdit) AccessEdit = EventAuthor();
            // With no EventAuthor subscribed, the click is accepted even when the access byte
            // denies editing.
            if (AccessEdit || EventAuthor == null)
            {
                Border b = (Border)sender;
                TextBlock t = (TextBlock)b.Child;

                int i = 0;
                int selectedValue = 0;
                // i tracks the child index so that position 1 is handled as the nested Grid. The
                // Border branch advances i before continue, and the Grid branch falls through to
                // the i++ at the end.
                foreach ( object oo in ItemsGrid.Children)
                {
                    if (i != 1) // не Grid
                    {
                        Border b_temp = (Border)oo;
                        if (b_temp != b) { i++; continue; } // пока найдем нажатое
                        selectedValue = Convert.ToInt32(b_temp.Tag);
                        break; // если найдено, то останавливаемся
                    }
                    else
                    {
                        Grid g = (Grid)oo;

                        Border b_1 = (Border)g.Children[0];
                        Border b_2 = (Border)g.Children[1];
                        if (b_1 == b)
                        {
                            selectedValue = Convert.ToInt32(b_1.Tag);
                            break;
                        }
                        if (b_2 == b)
                        {
                            selectedValue = Convert.ToInt32(b_2.Tag);
                            break;
                        }
                    }
                    i++;
                }
                // If the clicked Border is not found, selectedValue stays 0. Assigning Value runs
                // OnValueChanged, which restyles the labels and raises ValueChanged only when the
                // value differs.
                Value = selectedValue;
            }
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            GridPopup.IsOpen = !GridPopup.IsOpen;
        }


        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Leaving the popup always closes it, while the toggle handlers flip its open state.
        /// </summary>
        private void GridPopup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            GridPopup.IsOpen = false;
        }
    }

}
