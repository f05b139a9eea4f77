/*
 * Code-behind for a user control that shows outputs and lets the user pick which signals are
 * linked to them. Init hands it the parent model view and the output's model view, which also
 * becomes the DataContext. CreatePoTables then builds two 4-column grids of clickable tiles, one
 * per signal of M4.PoDo and M4.PoDoPrimary, and fills the matching Viewed lists from signals
 * already marked. Clicking a tile writes the signal's bit to its flag mask and moves the signal
 * into or out of the Viewed list; the delete buttons in the list views replay that click. Commands
 * sent through the Modbus client first pass an access-level check that may open a password dialog.
 */
using IRIS.ModelView;
using IRIS.ModelView.IrisDin;
using IRIS.Controls;
using IRIS.Model;
using IRIS.Utilites;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using TextBox = System.Windows.Controls.TextBox;
using Modbus.ModbusClientNS;
using IRIS.Helpers;

namespace IRIS.View.IrisDin
{
    /// <summary>
    /// Interaction logic for DoIrisDin.xaml
    /// </summary>
    public partial class DoIrisDin : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Registered with defaults "" and 0; the wrapper properties below only call GetValue and
        /// SetValue.
        /// </summary>
        public static readonly DependencyProperty DiscreteNameProperty =
              DependencyProperty.Register("DiscreteName", typeof(string), typeof(DoIrisDin), new UIPropertyMetadata(""));
        public static readonly DependencyProperty IsDeviceDoProperty =
             DependencyProperty.Register("IsDeviceDo", typeof(int), typeof(DoIrisDin), new UIPropertyMetadata(0));

        IrisDinModelView irisModelView;
        M4_DoModelView_IrisDin M4;

        public DoIrisDin()
        {

            InitializeComponent();

            // Registered with handledEventsToo = true, so the handler runs even after the list
            // view has consumed the wheel event. It clears Handled, letting the wheel keep
            // bubbling to outer containers.
            lv_doPrim.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(
                    OnVerticalScrollEventHandled), true);
            lv_doSec.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(
                    OnVerticalScrollEventHandled), true);
        }

        /// <summary>
        /// Must run before CreatePoTables and the click handlers, which all read M4 and
        /// irisModelView.
        /// </summary>
        public void Init(IrisDinModelView irisMV_, M4_DoModelView_IrisDin m4_)
        {
            irisModelView = irisMV_;
            M4 = m4_;
            DataContext = M4;

        }

        /// <summary>
        /// The secondary table is built from M4.PoDo into PoDo_GridAdd, and the primary one from
        /// M4.PoDoPrimary into PoDoPrimary_GridAdd. Marking checked signals must come after table
        /// creation because it walks the new borders.
        /// </summary>
        public void CreatePoTables()
        {
            PoDo_GridAdd.Children.Clear();
            PoDoPrimary_GridAdd.Children.Clear();
            CreatePoTable(4, PoDo_GridAdd, M4.poDoCheckedList, M4.PoDo, PoDo_BorderAdd_MouseDown);
            CreatePoTable(4, PoDoPrimary_GridAdd, M4.poDoPrimaryCheckedList, M4.PoDoPrimary, PoDoPrimary_BorderAdd_MouseDown);
            PoDoBorders_AddChecked();
        }

        /// <summary>
        /// Lays out one tile per signal, row by row. The row count is rounded up: 10 signals over 4
        /// columns give 2 full rows plus a third with 2 tiles. Tiles are added in list order, so
        /// grid.Children[i], list[i] and poDoList[i] refer to the same signal, which DelElement
        /// relies on. The styles come from application resources, so FindResource throws if either
        /// key is missing.
        /// </summary>
        private void CreatePoTable(int columnsCount, Grid grid, List<PoDoCheckedModel> list, SortableObservableCollection<M4_PoSign> poDoList, MouseButtonEventHandler func)
        {
            int index = 0;
            // The checked-model list is rebuilt from empty so that list[index] matches the index
            // assigned below.
            list.Clear();
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();
            int rowsCount = poDoList.Count / columnsCount;
            if (poDoList.Count % columnsCount != 0)
            {
                rowsCount++;
            }

            for (int i = 0; i < columnsCount; ++i)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            for (int i = 0; i < rowsCount; ++i)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }

            Style poButtonBorderStyle = Application.Current.FindResource("PoButtonBorderStyle") as Style;
            Style poButtonTextBlockStyle = Application.Current.FindResource("PoButtonTextBlockStyle") as Style;


            for (int i = 0; i < rowsCount; ++i)
            {
                if (poDoList.Count <= index)
                {
                    break;
                }
                for (int j = 0; j < columnsCount; ++j)
                {
                    if (poDoList.Count <= index)
                    {
                        break;
                    }
                        Border border = new Border();
                        TextBlock TBlock = new TextBlock();

                        TBlock.Style = poButtonTextBlockStyle;
                        border.Style = poButtonBorderStyle;

                        border.SetValue(Grid.RowProperty, i);
                        border.SetValue(Grid.ColumnProperty, j);
                        border.Child = TBlock;
                        border.MouseDown += func;
                        // The text " =" is stripped only from the displayed name; the signal's
                        // Name is unchanged.
                        string name = poDoList[index].Name.Replace(" =", "");
                        // Every model starts unchecked; PoDoBorders_AddChecked marks the already
                        // selected ones afterwards.
                        list.Add(new PoDoCheckedModel
                        {
                            Name = name,
                            Index = index,
                            isChecked = false,
                            po = poDoList[index]
                        });

                        TBlock.Text = name;
                        // Border and text share the checked model, so the click handlers read
                        // Index back from DataContext.
                        border.DataContext = list[index];
                        TBlock.DataContext = list[index];

                        ToolTip tp = new ToolTip();
                        TextBlock tb = new TextBlock();
                        tb.Text = poDoList[index].Tip;
                        tp.Content = tb;

                        border.ToolTip = tp;

                        

                        grid.Children.Add(border);
                        index++;
                }
            }
        }


        /// <summary>
        /// DiscreteName DependencyProperty
        /// </summary>
        public string DiscreteName
        {
            get => (string)GetValue(DiscreteNameProperty);
            set => SetValue(DiscreteNameProperty, value);
        }
        public int IsDeviceDo
        {
            get => (int)GetValue(IsDeviceDoProperty);
            set => SetValue(IsDeviceDoProperty, value);
        }

        /// <summary>
        /// Runs on freshly built tables, where every model is unchecked, so PoDoAdd adds each
        /// signal whose IsCheckedCheckbox is set. If a Viewed list already holds such a signal,
        /// PoDoAdd throws because membership and checked state disagree.
        /// </summary>
        private void PoDoBorders_AddChecked()
        {
            foreach (Border border in PoDoPrimary_GridAdd.Children)
            {
                PoDoCheckedModel dataContext = (PoDoCheckedModel)border.DataContext;
                int index = dataContext.Index;
                M4_PoSign poSign = M4.PoDoPrimary[index];
                if (poSign.IsCheckedCheckbox)
                {
                    PoDoAdd(dataContext, poSign, border, M4.PoDoPrimaryViewed);
                }

            }
            foreach (Border border in PoDo_GridAdd.Children)
            {

                PoDoCheckedModel dataContext = (PoDoCheckedModel)border.DataContext;
                int index = dataContext.Index;
                M4_PoSign poSign = M4.PoDo[index];
                if (poSign.IsCheckedCheckbox)
                {
                    PoDoAdd(dataContext, poSign, border, M4.PoDoViewed);
                }


            }
        }  

        /// <summary>
        /// Tile click for the secondary table. The signal's bit is written only when tile and
        /// signal agree: an unchecked tile whose signal has neither IsCheckedCheckbox nor its bit
        /// set, or a checked tile whose signal has both. The same single-bit value 1u &lt;&lt;
        /// NumBitPo is written in either case; for example, NumBitPo 3 writes 8. If a write
        /// happened but the mask read back still equals the value from before, the view list is
        /// left untouched. Otherwise PoDoAdd toggles the signal's membership.
        /// </summary>
        private void PoDo_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
                Border border = (Border)sender;

                PoDoCheckedModel dataContext = (PoDoCheckedModel)border.DataContext;
                int index = dataContext.Index;

                M4_PoSign poSign = M4.PoDo[index];
                uint flagsBefore = poSign.pPoFlagsDo.MaskValue;
                bool changeFlags = false;
                if (dataContext.isChecked == false)
                {
                    if ((poSign.IsCheckedCheckbox != true && (poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) == 0))
                    {
                        poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                        changeFlags = true;
                    }
                }
                else
                {
                    if (poSign.IsCheckedCheckbox == true && (poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) > 0)
                    {
                        poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                        changeFlags = true;
                    }
                }

                if (changeFlags && flagsBefore == poSign.pPoFlagsDo.MaskValue)
                {
                return;
                }
                PoDoAdd(dataContext, poSign, border, M4.PoDoViewed);
            
        }

        /// <summary>
        /// Same rules as PoDo_BorderAdd_MouseDown, applied to M4.PoDoPrimary and
        /// M4.PoDoPrimaryViewed.
        /// </summary>
        private void PoDoPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;

            PoDoCheckedModel dataContext = (PoDoCheckedModel)border.DataContext;
            int index = dataContext.Index;

            M4_PoSign poSign = M4.PoDoPrimary[index];
            uint flagsBefore = poSign.pPoFlagsDo.MaskValue;
            bool changeFlags = false;
            if (dataContext.isChecked == false)
            {
                if ((poSign.IsCheckedCheckbox != true && (poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) == 0))
                {
                    poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                    changeFlags = true;
                }
            }
            else
            {
                if (poSign.IsCheckedCheckbox == true && (poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) > 0)
                {
                    poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
                    changeFlags = true;
                }
            }

            if (changeFlags && flagsBefore == poSign.pPoFlagsDo.MaskValue)
            {
                return;
            }
            PoDoAdd(dataContext, poSign, border, M4.PoDoPrimaryViewed);
        }

        /// <summary>
        /// Keeps the rule that a signal is in the Viewed list exactly when its tile model is
        /// checked. A mismatch raises ArgumentException before anything changes. Otherwise it
        /// removes or adds the signal and flips isChecked, so two calls restore the starting state.
        /// </summary>
        private void PoDoAdd(PoDoCheckedModel dataContext, M4_PoSign poSign, Border border, SortableObservableCollection<M4_PoSign> poDoList)
        {
            bool inList = poDoList.Contains(poSign);
            TextBlock TBlock = (TextBlock)border.Child;
            if (inList != dataContext.isChecked)
            {
                throw new ArgumentException("Добавляемый выход уже в списке добавленных");
            }
            if (inList)
            {
                poDoList.Remove(poSign);
            }
            else
            {
                poDoList.Add(poSign);
            }
            dataContext.isChecked = !dataContext.isChecked;
        }


        /// <summary>
        /// Offline, no dialog is shown and setting writes are enabled at level 1. Online, the
        /// password dialog runs on the UI thread through Dispatcher.Invoke, and the level the
        /// device then reports (null read as 0) decides the rights. Level 0 clears all rights, 1
        /// allows settings, 2 adds system settings and calibration, and 3 also enables service
        /// mode. Any other level leaves the flags as they were. Cancel returns false without
        /// touching them.
        /// </summary>
        private bool NewEvetsAuthorization()
        {
            bool res = true;

            //Разработчик - если офлайн не спрашиваем
            if (BaseModelView.IsOffline)
            {
                irisModelView.IsWriteUst = true;
                irisModelView.IsWriteCalibr = false;
                irisModelView.IsServiceMode = false;
                Global.UD = 1;
                return true;
            }

            Dispatcher.Invoke(() =>
            {
                
                if (AuthorizationWindow.ShowDialogAuthorization() != "Cancel")
                {
                    byte pass = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess() ?? 0;

                    // Level 0 still falls through to the assignments below, so a wrong password
                    // resets every right to false and sets Global.UD to 0.
                    if (pass == 0)
                    {
                        MessageWindow.ShowDialogMessage("Пароль не верен", "Предупреждение");
                        res = false;
                    }
                
                    Global.UD = pass;

                    switch (pass)
                    {
                
                        case 0:
                            irisModelView.IsWriteUst = false;
                            irisModelView.IsWriteSystemUst = false;
                            irisModelView.IsWriteCalibr = false;
                            irisModelView.IsServiceMode = false;
                            break;
                        case 1:
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = false;
                            irisModelView.IsWriteCalibr = false;
                            irisModelView.IsServiceMode = false;
                            break;
                        case 2:
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = true;
                            irisModelView.IsWriteCalibr = true;
                            irisModelView.IsServiceMode = false;
                            break;
                        case 3:
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = true;
                            irisModelView.IsWriteCalibr = true;
                            irisModelView.IsServiceMode = true;
                            break;
                    }
                    // Returns only from the lambda; res stays true unless the level was 0.
                    return;
                }
                res = false;
            });
            return res;
        }


        /// <summary>
        /// The dialog is skipped while the device already reports a level above 0. A missing client
        /// or memory map makes the comparison false, so the user is asked.
        /// </summary>
        private bool checkedPass()
        {
            if (!(Global.modbusClient?.GetMemMap(DeviceId.UNKNOWN)?.GetAccess() > 0))
                if (!NewEvetsAuthorization())
                    return false;
            return true;
        }

        /// <summary>
        /// The local M4 is taken from DataContext, which Init sets to M4; DoIndex selects the
        /// output to command.
        /// </summary>
        private void Btn_ResetDV_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) 
                return;
            M4_DoModelView_IrisDin M4 = (M4_DoModelView_IrisDin)DataContext;

            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)?.SetDo(M4.DoIndex, true);

        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

            // Only a left-button press sends the command; other buttons are ignored before any
            // password prompt.
            if (e.LeftButton != MouseButtonState.Pressed) return;

            if (!checkedPass())
                return;

            M4_DoModelView_IrisDin M4 = (M4_DoModelView_IrisDin)DataContext;

            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetDo(M4.DoIndex, true);

        }

        /// <summary>
        /// The Checked and Unchecked handlers write the bit only when the mask disagrees with the
        /// new box state: checking with the bit clear, or unchecking with it set. Both write 1u
        /// &lt;&lt; NumBitPo. The unchecked variants skip a null DataContext.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox item = (CheckBox)sender;
            M4_PoSign poSign = (M4_PoSign)item.DataContext;
            if ((poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) == 0)
            {
                poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox item = (CheckBox)sender;
            M4_PoSign poSign = (M4_PoSign)item.DataContext;

            if (poSign != null && (poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) > 0)
            {
                poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
            }
        }

        private void CheckBox_CheckedRs485(object sender, RoutedEventArgs e)
        {
            CheckBox item = (CheckBox)sender;
            M4_PoSign poSign = (M4_PoSign)item.DataContext;
            if ((poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) == 0)
            {
                poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
            }
        }

        private void CheckBox_UncheckedRs485(object sender, RoutedEventArgs e)
        {
            CheckBox item = (CheckBox)sender;
            M4_PoSign poSign = (M4_PoSign)item.DataContext;

            if (poSign != null && (poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) > 0)
            {
                poSign.pPoFlagsDo.MaskValue = 1u << poSign.NumBitPo;
            }
        }

        /// <summary>
        /// The Rs485 command variants apply the same rule to Rs485pPoFlagsDo and Rs485NumBitPo.
        /// </summary>
        private void CheckBox_CheckedRs485Command(object sender, RoutedEventArgs e)
        {
            CheckBox item = (CheckBox)sender;
            M4_PoSign poSign = (M4_PoSign)item.DataContext;
            if ((poSign.Rs485pPoFlagsDo.MaskValue & (1 << poSign.Rs485NumBitPo)) == 0)
            {
                poSign.Rs485pPoFlagsDo.MaskValue = 1u << poSign.Rs485NumBitPo;
            }
        }

        private void CheckBox_UncheckedRs485Command(object sender, RoutedEventArgs e)
        {
            CheckBox item = (CheckBox)sender;
            M4_PoSign poSign = (M4_PoSign)item.DataContext;

            if (poSign != null && (poSign.Rs485pPoFlagsDo.MaskValue & (1 << poSign.Rs485NumBitPo)) > 0)
            {
                poSign.Rs485pPoFlagsDo.MaskValue = 1u << poSign.Rs485NumBitPo;
            }
        }

        /// <summary>
        /// The owning list view's name picks the table: lv_doSec maps to the secondary signals and
        /// lv_doPrim to the primary ones.
        /// </summary>
        private void PoDelButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            ListView listView = VisualTreeHelpers.FindParent<ListView>(btn);
            M4_PoSign poSign = (M4_PoSign)btn.DataContext;
            if (listView != null && listView.Name == "lv_doSec")
            {
                DelElement(poSign, M4.PoDo, M4.PoDoViewed, PoDo_GridAdd);
            }
            if (listView != null && listView.Name == "lv_doPrim")
            {
                DelElement(poSign, M4.PoDoPrimary, M4.PoDoPrimaryViewed, PoDoPrimary_GridAdd);
            }
        }

        /// <summary>
        /// Finds the signal by reference and, failing that, by the first entry with the same Name;
        /// nothing happens if neither matches. Removal then replays a left MouseDown on the tile at
        /// that index, so it passes through the same flag and list logic as a user click.
        /// </summary>
        private void DelElement(M4_PoSign poSign, SortableObservableCollection<M4_PoSign> poDoList, SortableObservableCollection<M4_PoSign> poDoViewedList, Grid poDoAddGrid) 
        {
            int poSignIndexInProtect = poDoList.IndexOf(poSign);
            for (int i = 0; i < poDoList.Count && poSignIndexInProtect == -1; ++i)
            {
                if (poSign.Name == poDoList[i].Name)
                {
                    poSignIndexInProtect = i;
                }
            }
            if (poSignIndexInProtect == -1) return;
            Border border = (Border)poDoAddGrid.Children[poSignIndexInProtect];
            MouseButtonEventArgs eventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
            eventArgs.RoutedEvent = Border.MouseDownEvent;
            border.RaiseEvent(eventArgs);
        }

        private void ShowPoDoDiscreteBorder(object sender, RoutedEventArgs e)
        {
            // Each click toggles the tile panel between Visible and Collapsed.
            PoDo_BorderAdd.Visibility = PoDo_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible; 
        }

        private void ShowPoDoPrimaryDiscreteBorder(object sender, RoutedEventArgs e)
        {
            PoDoPrimary_BorderAdd.Visibility = PoDoPrimary_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible; 
        }

        private void OnVerticalScrollEventHandled(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        private void Btn_TeleOn_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) 
                return;
            M4_PoSign poSign = (M4_PoSign)((Button)sender).DataContext;

            // Unlike Btn_ResetDV_Click, the output number here comes from the clicked signal's
            // Rs485NumBitPo.
            Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)?.SetDoExt(poSign.Rs485NumBitPo, true);

        }


        /// <summary>
        /// Enter pushes the typed text to the bound source, and Escape reloads the text from the
        /// source, dropping the edit. Other keys pass through.
        /// </summary>
        private void TB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tBox = (TextBox)sender;
                DependencyProperty prop = TextBox.TextProperty;

                BindingExpression binding = BindingOperations.GetBindingExpression(tBox, prop);
                if (binding != null) { binding.UpdateSource(); }
            }
            else if (e.Key == Key.Escape)
            {
                TextBox tBox = (TextBox)sender;
                DependencyProperty prop = TextBox.TextProperty;

                BindingExpression binding = BindingOperations.GetBindingExpression(tBox, prop);
                if (binding != null) { binding.UpdateTarget(); }
            }
        }

        /// <summary>
        /// While the drop-down is closed, the wheel is swallowed so it cannot change the selection.
        /// A new wheel event with the same delta is then raised on a parent Panel so the
        /// surrounding area can still scroll. A parent that is not a Panel gets no event.
        /// </summary>
        private void ComboBox_PreviewMouseWheel_Dummy(object sender, MouseWheelEventArgs e)
        {
            if (sender is ComboBox && !(sender as ComboBox).IsDropDownOpen)
            {
                e.Handled = true;
                if (((ComboBox)sender).Parent != null && ((ComboBox)sender).Parent is Panel)
                {
                    var parent = ((ComboBox)sender).Parent as Panel;

                    var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = MouseWheelEvent;
                    parent.RaiseEvent(eventArg);
                }
            }
        }
    }
}
