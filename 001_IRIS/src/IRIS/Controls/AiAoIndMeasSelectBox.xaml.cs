/*
 * A selector control that shows one choice out of a grid of clickable bordered labels, each
 * carrying an integer Tag, and keeps that choice in the Value dependency property. A click on a
 * label first checks edit rights through the Modbus memory map and, if those are missing, through
 * the EventAuthor callback, then writes the label's Tag to Value. Any change of Value restyles the
 * labels so the one whose Tag matches looks pressed, copies its text into ValueTextBlock and
 * raises the routed ValueChanged event. The popup holding the grid is toggled from the header and
 * closes when the mouse leaves it.
 */
using Modbus.ModbusClientNS;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace IRIS.Controls;

public partial class AiAoIndMeasSelectBox : UserControl
{
    /// <summary>
    /// Signature for EventAuthor: a handler returns true when the user may edit.
    /// </summary>
    public delegate bool dEvent();

    /// <summary>
    /// Mirror of the AccessEdit dependency property, kept in step by OnAccessEditChanged.
    /// </summary>
    private bool accessEdit;
    private double value;
    private double oldValue;

    public AiAoIndMeasSelectBox()
    {
        this.InitializeComponent();

        this.value = 0;
        this.oldValue = 0;


        var grayTextBrush = Application.Current.FindResource("GrayPoDoAddText") as Brush;
        int i = 0;

        // The child at index 1 of ItemsGrid is a nested Grid holding two Borders, and every other
        // child is a single Border whose Child is a TextBlock. SetSelectedItem and
        // Border_MouseLeftButtonDown walk the same layout.
        foreach (var item in this.ItemsGrid.Children)
        {
            if (i != 1)
            {
                Border border = (Border)item;
                var tmp = (TextBlock)border.Child;
                tmp.Foreground = grayTextBrush;
                border.MouseLeftButtonDown += this.Border_MouseLeftButtonDown;
            }
            else
            {
                Grid hg = (Grid)item;
                Border border1 = (Border)hg.Children[0];
                Border border2 = (Border)hg.Children[1];
                border1.MouseLeftButtonDown += this.Border_MouseLeftButtonDown;
                border2.MouseLeftButtonDown += this.Border_MouseLeftButtonDown;

                TextBlock tmp1 = (TextBlock)border1.Child,
                          tmp2 = (TextBlock)border2.Child;
                tmp1.Foreground = grayTextBrush;
                tmp2.Foreground = grayTextBrush;
            }
            i++;
        }
        value = 5;
    }
    // событие запрашивает права пользователя
    public event dEvent EventAuthor;


    /// <summary>
    /// With the default -1, no label is highlighted at start. The callback runs only on an actual
    /// change, so the gray colouring from the constructor stays until the first assignment.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(AiAoIndMeasSelectBox),
   new FrameworkPropertyMetadata((double)-1, OnValueChanged));

    private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        AiAoIndMeasSelectBox control = (AiAoIndMeasSelectBox)sender;
        control.value = (double)args.NewValue;
        // Convert.ToInt32 rounds to the nearest integer with halves going to even: 2.5 selects Tag
        // 2 and 3.5 selects Tag 4.
        int i = Convert.ToInt32(control.value);
        control.SetSelectedItem(i);
        // Restyling comes first, so ValueChanged handlers already see the new ValueTextBlock text.
        control.OnValueChanged((double)args.OldValue, (double)args.NewValue);
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => this.SetValue(ValueProperty, value);
    }

    public event RoutedPropertyChangedEventHandler<double> ValueChanged
    {
        add { AddHandler(ValueChangedEvent, value); }
        remove { RemoveHandler(ValueChangedEvent, value); }
    }

    void OnValueChanged(double oldValue, double newValue)
    {
        RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);
        args.RoutedEvent = AiAoIndMeasSelectBox.ValueChangedEvent;
        RaiseEvent(args);
    }

    /// <summary>
    /// Direct routing: only handlers on this control receive the event, and it does not bubble to
    /// parents.
    /// </summary>
    public static readonly RoutedEvent ValueChangedEvent =
        EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Direct,
            typeof(RoutedPropertyChangedEventHandler<double>), typeof(AiAoIndMeasSelectBox));

    private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        GridPopup.IsOpen = !GridPopup.IsOpen;
    }

    /// <summary>
    /// Gives the pressed style and white text to the Border whose Tag equals value, and the
    /// unpressed style and gray text to all others. If no Tag matches, every label is unpressed and
    /// ValueTextBlock keeps its previous text.
    /// </summary>
    private void SetSelectedItem(int value)
    {
        var selectedBorderStyle = Application.Current.FindResource("PoDoBorderPressed") as Style;
        var unSelectedBorderStyle = Application.Current.FindResource("PoDoBorderUnpressed") as Style;

        var grayTextBrush = Application.Current.FindResource("GrayPoDoAddText") as Brush;
        var whiteTextBrush = Application.Current.FindResource("WhiteBrush") as Brush;

        int i = 0;
        foreach (var item in this.ItemsGrid.Children)
        {
            if (i != 1)
            {
                Border border = (Border)item;
                var textBlock = (TextBlock)border.Child;

                int tmp = Convert.ToInt32(border.Tag);

                if (tmp == value)
                {
                    border.Style = selectedBorderStyle;
                    textBlock.Foreground = whiteTextBrush;
                    ValueTextBlock.Text = textBlock.Text;
                }
                else
                {
                    border.Style = unSelectedBorderStyle;
                    textBlock.Foreground = grayTextBrush;
                }
            }
            else
            {
                Grid hg = (Grid)item;

                Border border1 = (Border)hg.Children[0];
                Border border2 = (Border)hg.Children[1];

                var tb1 = (TextBlock)border1.Child;
                var tb2 = (TextBlock)border2.Child;

                int par1 = Convert.ToInt32(border1.Tag);
                int par2 = Convert.ToInt32(border2.Tag);

                // Both Borders of the nested pair are restyled together, so the sibling is reset
                // when either one is chosen.
                if (par1 == value || par2 == value)
                {
                    if (par1 == value)
                    {
                        border1.Style = selectedBorderStyle;
                        tb1.Foreground = whiteTextBrush;
                        ValueTextBlock.Text = tb1.Text;

                        border2.Style = unSelectedBorderStyle;
                        tb2.Foreground = grayTextBrush;
                    }
                    else
                    {
                        border2.Style = selectedBorderStyle;
                        tb2.Foreground = whiteTextBrush;
                        ValueTextBlock.Text = tb2.Text;

                        border1.Style = unSelectedBorderStyle;
                        tb1.Foreground = grayTextBrush;
                    }
                }
                else
                {
                    border1.Style = unSelectedBorderStyle;
                    tb1.Foreground = grayTextBrush;
                    border2.Style = unSelectedBorderStyle;
                    tb2.Foreground = grayTextBrush;
                }
            }
            i++;
        }
    }

    private static void OnAccessEditChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        AiAoIndMeasSelectBox control = (AiAoIndMeasSelectBox)sender;
        control.accessEdit = (bool)args.NewValue;
    }

    public bool AccessEdit
    {
        get => (bool)GetValue(AccessEditProperty);
        set => this.SetValue(AccessEditProperty, value);
    }

    public static readonly DependencyProperty AccessEditProperty = DependencyProperty.Register("AccessEdit", typeof(bool), typeof(AiAoIndMeasSelectBox),
          new PropertyMetadata(((bool)false), OnAccessEditChanged));

    /// <summary>
    /// Access is read again on each click, so rights granted or lost since the last click take
    /// effect at once.
    /// </summary>
    private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A missing memory map gives null, and null > 0 is false, so no map means no edit rights
        // from this source.
        byte? access = Global.modbusClient.GetMemMap()?.GetAccess();
        AccessEdit = access > 0;
        // The EventAuthor callback is asked only when the device denies access, and its answer
        // overwrites AccessEdit.
        if (this.EventAuthor != null && AccessEdit == false)
            this.AccessEdit = this.EventAuthor();
        // With no EventAuthor subscriber, the click always goes through, even without device
        // access.
        if (this.AccessEdit || this.EventAuthor == null)
        {
            Border bor = (Border)sender;
            TextBlock tb = (TextBlock)bor.Child;
            int i = 0;
            int val = 0;

            // The clicked Border is found in the same layout to read its Tag. If it is not found,
            // val stays 0.
            foreach (var item in this.ItemsGrid.Children)
            {
                if (i != 1)
                {
                    Border border = (Border)item;
                    if (border == bor)
                    {
                        val = Convert.ToInt32(border.Tag);
                        break;
                    }
                }
                else
                {
                    Grid grid = (Grid)item;
                    Border border1 = (Border)grid.Children[0];
                    Border border2 = (Border)grid.Children[1];
                    if (border1 == bor)
                    {
                        val = Convert.ToInt32(border1.Tag);
                        break;
                    }
                    else if (border2 == bor)
                    {
                        val = Convert.ToInt32(border2.Tag);
                        break;
                    }
                }
                i++;
            }
            // Assigning the current value again triggers no callback, so clicking the already
            // selected label changes nothing.
            Value = val;
        }
    }

    private void ToggleButton_Click(object sender, RoutedEventArgs e)
    {
        GridPopup.IsOpen = !GridPopup.IsOpen;
    }

    private void Grid_LostFocus(object sender, RoutedEventArgs e)
    {
    }

    private void GridPopup_MouseLeave(object sender, MouseEventArgs e)
    {
        GridPopup.IsOpen = false;
    }
}
