/*
 * Shows and edits one discrete output of the device. Init supplies the view models and makes the
 * output model the DataContext, and CreatePoTables builds two tile grids from its primary and DI
 * sign collections. Clicking a tile may write a single-bit value into the sign's mask, then moves
 * the sign into or out of the matching Viewed collection; the tile's PoDoCheckedModel tracks that
 * membership. Delete buttons in the list views reuse this path by raising a mouse-down on the
 * tile. Checkbox handlers write single-bit mask values, and device commands first pass
 * checkedPass, which asks for a password when the device reports no access level.
 */
#nullable disable
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using IRIS.ModelView;
using IRIS.ModelView.IrisSopt;
using IRIS.Controls;
using IRIS.Utilites;

namespace IRIS.View.IrisSopt
{
    /// <summary>
    /// Логика взаимодействия для DoIrisSopt.xaml
    /// </summary>
    public partial class DoIrisSopt : System.Windows.Controls.UserControl
    {
        public DoIrisSopt()
        {
            InitializeComponent();
            // Subscribing with handledEventsToo set to true means OnVerticalScrollEventHandled
            // also sees wheel events the list view has already marked handled. It clears that
            // flag, so the wheel keeps reaching the enclosing containers instead of stopping at
            // the list.
            lv_doPrim.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
            lv_doDi.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
        }

        #region  --  Переменные  --

        /// <summary>
        /// Holds the permission flags that NewEvetsAuthorization sets after a login or in offline
        /// mode.
        /// </summary>
        private IrisSoptModelView irisModelView;
        /// <summary>
        /// Output view model that supplies the sign collections, their Viewed counterparts and
        /// DoIndex; it is also the control's DataContext.
        /// </summary>
        private M4_DoModelView_IrisSopt M4;

        #endregion

        public void Init(IrisSoptModelView irisMV_, M4_DoModelView_IrisSopt m4_)
        {
            this.irisModelView = irisMV_;
            M4 = m4_;
            DataContext = M4;
        }

        /// <summary>
        /// Rebuilds both tile grids from scratch, then adds the signs whose checkbox is already set
        /// to their Viewed collections. Init must have been called first, since every step reads
        /// M4.
        /// </summary>
        public void CreatePoTables()
        {
            PoDoPrimary_GridAdd.Children.Clear();
            PoDoDi_GridAdd.Children.Clear();
            CreatePoTable(4, PoDoPrimary_GridAdd, M4.poDoPrimaryCheckedList, M4.PoDoPrimary, PoDoPrimary_BorderAdd_MouseDown);
            CreatePoTable(4, PoDoDi_GridAdd, M4.poDoDiCheckedList, M4.PoDoDi, PoDoDi_BorderAdd_MouseDown);
            PoDoBorders_AddChecked();
        }

        /// <summary>
        /// Lays out one tile per sign and fills list in step. As a result, list[i],
        /// grid.Children[i] and poDoList[i] all describe the same sign, and DelElement and
        /// PoDoBorders_AddChecked rely on that alignment. Each tile's MouseDown goes to func, its
        /// tooltip shows the sign's Tip, and its visibility follows IsVisibleInTable.
        /// </summary>
        private void CreatePoTable(int columnsCount, Grid grid, System.Collections.Generic.List<PoDoCheckedModel> list,
            SortableObservableCollection<Model.M4_PoSign> poDoList,
            MouseButtonEventHandler func)
        {
            int count = 0;
            list.Clear();
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();

            // Row count rounds up. For example, 10 signs in 4 columns give 10 / 4 = 2, plus 1 for
            // the remainder, so 3 rows. An empty collection gives no rows and no tiles.
            int strings = poDoList.Count / columnsCount;

            if (poDoList.Count % columnsCount != 0)
                strings++;

            for (int i = 0; i < columnsCount; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            for (int i = 0; i < strings; i++)
                grid.RowDefinitions.Add(new RowDefinition());

            // Application.FindResource throws when a key is missing, so both styles must exist in
            // the application resources.
            Style buttonBorderStyle = Application.Current.FindResource("PoButtonBorderStyle") as Style;
            Style buttonTextBlockStyle = Application.Current.FindResource("PoButtonTextBlockStyle") as Style;

            for (int i = 0; i < strings; i++)
            {
                if (poDoList.Count <= count) break;
                for (int j = 0; j < columnsCount; j++)
                {
                    if (poDoList.Count <= count) break;

                    Border unitBorder = new Border();
                    TextBlock textBlock = new TextBlock();
                    textBlock.Style = buttonTextBlockStyle;
                    unitBorder.Style = buttonBorderStyle;

                    // The cell comes from the sign's NumSIgnForView, not from its position in the
                    // collection. With 4 columns, NumSIgnForView 6 lands in row 6 / 4 = 1, column
                    // 6 % 4 = 2.
                    unitBorder.SetValue(Grid.RowProperty, (poDoList[count].NumSIgnForView) / columnsCount);
                    unitBorder.SetValue(Grid.ColumnProperty, (poDoList[count].NumSIgnForView) % columnsCount);

                    unitBorder.Child = textBlock;
                    unitBorder.MouseDown += func;

                    string name = poDoList[count].Name.Replace(" =", "");
                    // Index keeps the position in poDoList, which the click handlers use to find
                    // the sign again. Because list was just cleared, list[count] is the entry
                    // added here.
                    list.Add(new PoDoCheckedModel { Name = name, Index = count, isChecked = false, po = poDoList[count] });

                    textBlock.Text = name;
                    unitBorder.DataContext = list[count];
                    textBlock.DataContext = list[count];

                    System.Windows.Controls.ToolTip toolTip = new ToolTip();
                    TextBlock text = new TextBlock();
                    text.Text = poDoList[count].Tip;
                    toolTip.Content = text;
                    unitBorder.ToolTip = toolTip;

                    var binding = new System.Windows.Data.Binding("IsVisibleInTable");
                    binding.Converter = new BooleanToVisibilityConverter();
                    binding.Source = poDoList[count];
                    unitBorder.SetBinding(UIElement.VisibilityProperty, binding);
                    grid.Children.Add(unitBorder);

                    count++;
                }
            }
        }

        #region  --  Свойства  --

        public static readonly DependencyProperty DiscreteNameProperty =
        DependencyProperty.Register("DiscreteName", typeof(string), typeof(DoIrisSopt),
        new UIPropertyMetadata(""));

        public string DiscreteName
        {
            get { return (string)GetValue(DiscreteNameProperty); }
            set { SetValue(DiscreteNameProperty, value); }
        }

        public static readonly DependencyProperty IsDeviceDoProperty =
        DependencyProperty.Register("IsDeviceDo", typeof(int), typeof(DoIrisSopt), new UIPropertyMetadata(0));

        public int IsDeviceDo
        {
            get { return (int)GetValue(IsDeviceDoProperty); }
            set { SetValue(IsDeviceDoProperty, value); }
        }
        #endregion

        /// <summary>
        /// Runs right after the grids are rebuilt, when every tile still has isChecked false. Each
        /// sign whose IsCheckedCheckbox is set is therefore added to its Viewed collection, and its
        /// tile is marked checked.
        /// </summary>
        private void PoDoBorders_AddChecked()
        {
            foreach (Border border in PoDoPrimary_GridAdd.Children)
            {
                PoDoCheckedModel dataContext = (PoDoCheckedModel)border.DataContext;
                int index = dataContext.Index;
                Model.M4_PoSign poSign = M4.PoDoPrimary[index];
                if (poSign.IsCheckedCheckbox)
                    PoDoAdd(dataContext, poSign, border, M4.PoDoPrimaryViewed);
            }

            foreach (Border border in PoDoDi_GridAdd.Children)
            {
                PoDoCheckedModel dataContext = (PoDoCheckedModel)border.DataContext;
                int index = dataContext.Index;
                Model.M4_PoSign poSign = M4.PoDoDi[index];
                if (poSign.IsCheckedCheckbox)
                    PoDoAdd(dataContext, poSign, border, M4.PoDoDiViewed);
            }
        }

        /// <summary>
        /// Handles a tile click. A mask write happens in two cases: the tile is unchecked while the
        /// checkbox and mask bit are both clear, or the tile is checked while both are set. The
        /// write stores 1 &lt;&lt; NumBitPo into MaskValue, so bit 3 writes 8. If a write happened
        /// but MaskValue reads back unchanged, the tile stays as it is; otherwise, including when
        /// no write was needed, the sign is toggled in PoDoViewed.
        /// </summary>
        private void PoDo_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            var dataContext = (PoDoCheckedModel)border.DataContext;

            int index = dataContext.Index;
            var poDo = M4.PoDo[index];
            var oldValue = poDo.pPoFlagsDo.MaskValue;

            bool hasMaskValchanged = false;

            if (!dataContext.isChecked)
            {
                if (poDo.IsCheckedCheckbox == false && (poDo.pPoFlagsDo.MaskValue & (1 << poDo.NumBitPo)) == 0)
                {
                    poDo.pPoFlagsDo.MaskValue = (uint)(1 << poDo.NumBitPo);
                    hasMaskValchanged = true;
                }
            }
            else
            {
                if (poDo.IsCheckedCheckbox && (poDo.pPoFlagsDo.MaskValue & (1 << poDo.NumBitPo)) > 0)
                {
                    poDo.pPoFlagsDo.MaskValue = (uint)(1 << poDo.NumBitPo);
                    hasMaskValchanged = true;
                }
            }

            if (hasMaskValchanged && oldValue == poDo.pPoFlagsDo.MaskValue)
                return;
            PoDoAdd(dataContext, poDo, border, M4.PoDoViewed);
        }

        /// <summary>
        /// Same steps as PoDo_BorderAdd_MouseDown, applied to PoDoPrimary and PoDoPrimaryViewed.
        /// </summary>
        private void PoDoPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            var dataContext = (PoDoCheckedModel)border.DataContext;

            int index = dataContext.Index;
            var poDo = M4.PoDoPrimary[index];
            var oldValue = poDo.pPoFlagsDo.MaskValue;

            bool hasMaskValchanged = false;

            if (!dataContext.isChecked)
            {
                if (poDo.IsCheckedCheckbox == false && (poDo.pPoFlagsDo.MaskValue & (1 << poDo.NumBitPo)) == 0)
                {
                    poDo.pPoFlagsDo.MaskValue = (uint)(1 << poDo.NumBitPo);
                    hasMaskValchanged = true;
                }
            }
            else
            {
                if (poDo.IsCheckedCheckbox && (poDo.pPoFlagsDo.MaskValue & (1 << poDo.NumBitPo)) > 0)
                {
                    poDo.pPoFlagsDo.MaskValue = (uint)(1 << poDo.NumBitPo);
                    hasMaskValchanged = true;
                }
            }

            if (hasMaskValchanged && oldValue == poDo.pPoFlagsDo.MaskValue)
                return;
            PoDoAdd(dataContext, poDo, border, M4.PoDoPrimaryViewed);
        }
        /// <summary>
        /// Same steps as PoDo_BorderAdd_MouseDown, applied to PoDoDi and PoDoDiViewed.
        /// </summary>
        private void PoDoDi_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            var dataContext = (PoDoCheckedModel)border.DataContext;

            int index = dataContext.Index;
            var poDo = M4.PoDoDi[index];
            var oldValue = poDo.pPoFlagsDo.MaskValue;

            bool hasMaskValchanged = false;

            if (!dataContext.isChecked)
            {
                if (poDo.IsCheckedCheckbox == false && (poDo.pPoFlagsDo.MaskValue & (1 << poDo.NumBitPo)) == 0)
                {
                    poDo.pPoFlagsDo.MaskValue = (uint)(1 << poDo.NumBitPo);
                    hasMaskValchanged = true;
                }
            }
            else
            {
                if (poDo.IsCheckedCheckbox && (poDo.pPoFlagsDo.MaskValue & (1 << poDo.NumBitPo)) > 0)
                {
                    poDo.pPoFlagsDo.MaskValue = (uint)(1 << poDo.NumBitPo);
                    hasMaskValchanged = true;
                }
            }

            if (hasMaskValchanged && oldValue == poDo.pPoFlagsDo.MaskValue)
                return;
            PoDoAdd(dataContext, poDo, border, M4.PoDoDiViewed);
        }

        /// <summary>
        /// Toggles the sign's membership in poDoList and flips the tile's isChecked to match. The
        /// flag and the list must agree before the call; if they differ, ArgumentException is
        /// thrown and nothing changes.
        /// </summary>
        private void PoDoAdd(PoDoCheckedModel dataContext, Model.M4_PoSign poSign, Border border, SortableObservableCollection<Model.M4_PoSign> poDoList)
        {
            bool isInList = poDoList.Contains(poSign);
            // The discarded cast only throws InvalidCastException when the tile's child is not a
            // TextBlock.
            _ = (TextBlock)border.Child;
            if (isInList != dataContext.isChecked)
            {
                throw new ArgumentException("Добавляемый выход уже в списке добавленных");
            }

            if (isInList)
                poDoList.Remove(poSign);
            else
                poDoList.Add(poSign);

            dataContext.isChecked = !dataContext.isChecked;
        }

        /// <summary>
        /// Decides access rights. Offline, it grants user-level rights without a prompt and returns
        /// true. Online, it shows the login dialog through Dispatcher.Invoke, which blocks until
        /// the dialog closes, so res holds the final outcome when returned.
        /// </summary>
        private bool NewEvetsAuthorization()
        {
            bool res = true;
            if (irisModelView.IsOffline) //Офлайн режим
            {
                irisModelView.IsWriteUst = true;
                irisModelView.IsWriteCalibr = false;
                irisModelView.IsServiceMode = false;
                IRIS.Global.UD = (byte)IRIS.Global.UserLevel.User;
                return true;
            }

            Dispatcher.Invoke(new ThreadStart(() =>
            {
                if (AuthorizationWindow.ShowDialogAuthorization() != "Cancel")
                {
                    // A null access level from the device is treated as 0, which counts as a wrong
                    // password.
                    byte? irisAccessLevel = Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).GetAccess() ?? 0;
                    if (irisAccessLevel == 0)// неверный пароль
                    {
                        MessageWindow.ShowDialogMessage("Пароль не верен", "Предупреждение");
                        res = false;
                    }

                    // This line also runs after a wrong password, so in that case UD takes the
                    // level read from the device as well.
                    IRIS.Global.UD = (byte)irisAccessLevel.Value;

                    // Each known level sets all four flags. View allows nothing, and User allows
                    // only settings. Engeneer adds system settings and calibration, and System
                    // also adds service mode. Any other level leaves the flags as they were.
                    switch (irisAccessLevel)
                    {
                        case (byte)Global.UserLevel.View:
                            irisModelView.IsWriteUst = false;
                            irisModelView.IsWriteSystemUst = false;
                            irisModelView.IsWriteCalibr = false;
                            irisModelView.IsServiceMode = false;
                            break;
                        case (byte)Global.UserLevel.User:
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = false;
                            irisModelView.IsWriteCalibr = false;
                            irisModelView.IsServiceMode = false;
                            break;
                        case (byte)Global.UserLevel.Engeneer:
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = true;
                            irisModelView.IsWriteCalibr = true;
                            irisModelView.IsServiceMode = false;
                            break;
                        case (byte)Global.UserLevel.System:
                            irisModelView.IsWriteUst = true;
                            irisModelView.IsWriteSystemUst = true;
                            irisModelView.IsWriteCalibr = true;
                            irisModelView.IsServiceMode = true;
                            break;
                    }
                }
                else
                    res = false;
            }));
            return res;
        }
        /// <summary>
        /// Prompts for authorization only when the device reports a null or zero access level. A
        /// missing client or memory map also yields null through the null-conditional calls, so it
        /// leads to the prompt too. Returns false when the prompt is cancelled or the password is
        /// wrong.
        /// </summary>
        private bool checkedPass()
        {
            byte? irisAccessLevel = Global.modbusClient?.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN)?.GetAccess();
            if (irisAccessLevel == null || irisAccessLevel <= 0)// неверный пароль
                if (!NewEvetsAuthorization()) return false;
            return true;
        }

        /// <summary>
        /// After the access check, sends true for the output at M4's DoIndex to the device.
        /// </summary>
        private void Btn_ResetDV_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) return;
            M4_DoModelView_IrisSopt m4 = (M4_DoModelView_IrisSopt)DataContext;
            Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN)?.SetDo(m4.DoIndex, true);
        }

        /// <summary>
        /// Sends the same command as the reset button, triggered by a left-button press in the
        /// preview phase.
        /// </summary>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!checkedPass()) return;
                M4_DoModelView_IrisSopt m4 = (M4_DoModelView_IrisSopt)DataContext;
                Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN).SetDo(m4.DoIndex, true);
            }
        }

        /// <summary>
        /// Writes the single-bit value 1 &lt;&lt; NumBitPo into MaskValue only when that bit
        /// currently reads clear; NumBitPo 5 writes 32. A repeated Checked event therefore does not
        /// write again.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            Model.M4_PoSign d = ((Model.M4_PoSign)((CheckBox)sender).DataContext);

            if ((d.pPoFlagsDo.MaskValue & (1 << d.NumBitPo)) == 0)
                d.pPoFlagsDo.MaskValue = (uint)(1 << d.NumBitPo);
        }

        /// <summary>
        /// Writes the same single-bit value only when the bit reads set. The null check covers a
        /// checkbox with no DataContext.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Model.M4_PoSign d = ((Model.M4_PoSign)((CheckBox)sender).DataContext);

            if (d != null && (d.pPoFlagsDo.MaskValue & (1 << d.NumBitPo)) > 0)
                d.pPoFlagsDo.MaskValue = (uint)(1 << d.NumBitPo);
        }

        /// <summary>
        /// Uses the same mask and bit as CheckBox_Checked.
        /// </summary>
        private void CheckBox_CheckedRs485(object sender, RoutedEventArgs e)
        {
            Model.M4_PoSign d = ((Model.M4_PoSign)((CheckBox)sender).DataContext);

            if ((d.pPoFlagsDo.MaskValue & (1 << d.NumBitPo)) == 0)
                d.pPoFlagsDo.MaskValue = (uint)(1 << d.NumBitPo);
        }

        /// <summary>
        /// Uses the same mask and bit as CheckBox_Unchecked.
        /// </summary>
        private void CheckBox_UncheckedRs485(object sender, RoutedEventArgs e)
        {
            Model.M4_PoSign d = ((Model.M4_PoSign)((CheckBox)sender).DataContext);

            if (d != null && (d.pPoFlagsDo.MaskValue & (1 << d.NumBitPo)) > 0)
                d.pPoFlagsDo.MaskValue = (uint)(1 << d.NumBitPo);
        }

        /// <summary>
        /// Works on Rs485pPoFlagsDo with Rs485NumBitPo instead of the primary mask; Rs485NumBitPo 2
        /// writes 4 when that bit reads clear.
        /// </summary>
        private void CheckBox_CheckedRs485Command(object sender, RoutedEventArgs e)
        {
            Model.M4_PoSign d = ((Model.M4_PoSign)((CheckBox)sender).DataContext);

            if ((d.Rs485pPoFlagsDo.MaskValue & (1 << d.Rs485NumBitPo)) == 0)
                d.Rs485pPoFlagsDo.MaskValue = (uint)(1 << d.Rs485NumBitPo);
        }

        /// <summary>
        /// Writes to the Rs485 mask only when its Rs485NumBitPo bit reads set.
        /// </summary>
        private void CheckBox_UncheckedRs485Command(object sender, RoutedEventArgs e)
        {
            Model.M4_PoSign d = ((Model.M4_PoSign)((CheckBox)sender).DataContext);

            if (d != null && (d.Rs485pPoFlagsDo.MaskValue & (1 << d.Rs485NumBitPo)) > 0)
                d.Rs485pPoFlagsDo.MaskValue = (uint)(1 << d.Rs485NumBitPo);
        }

        /// <summary>
        /// Finds the enclosing ListView by name to choose which pair of collections and which grid
        /// the sign belongs to. A button outside both named lists does nothing.
        /// </summary>
        private void PoDelButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            ListView listView = Helpers.VisualTreeHelpers.FindParent<ListView>(button);
            Model.M4_PoSign d = ((Model.M4_PoSign)((Button)sender).DataContext);

            if (listView != null && listView.Name == "lv_doPrim")
                DelElement(d, M4.PoDoPrimary, M4.PoDoPrimaryViewed, PoDoPrimary_GridAdd);

            if (listView != null && listView.Name == "lv_doDi")
                DelElement(d, M4.PoDoDi, M4.PoDoDiViewed, PoDoDi_GridAdd);
        }

        /// <summary>
        /// Removes a sign by simulating a left mouse-down on its tile, so removal goes through the
        /// same click handler and mask logic as a user click. The tile is found at the sign's
        /// position in poDoList, which matches the child order CreatePoTable created.
        /// </summary>
        private void DelElement(Model.M4_PoSign poSign, SortableObservableCollection<Model.M4_PoSign> poDoList, SortableObservableCollection<Model.M4_PoSign> poDoViewedList, Grid poDoAddGrid)
        {
            int index = poDoList.IndexOf(poSign);

            // Falls back to matching by Name when IndexOf finds no equal item; a sign with no
            // match at all is ignored.
            for (int i = 0; i < poDoList.Count && index == -1; i++)
                if (poSign.Name == poDoList[i].Name) index = i;

            if (index == -1) return;

            Border border = (Border)poDoAddGrid.Children[index];
            var args = new MouseButtonEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0, MouseButton.Left);
            args.RoutedEvent = MouseDownEvent;
            border.RaiseEvent(args);
        }

        private void ShowPoDoDiscreteBorder(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Shows or hides the panel of tiles for adding primary signs.
        /// </summary>
        private void ShowPoDoPrimaryDiscreteBorder(object sender, RoutedEventArgs e)
        {
            PoDoPrimary_BorderAdd.Visibility = PoDoPrimary_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>
        /// Shows or hides the panel of tiles for adding DI signs.
        /// </summary>
        private void ShowPoDoDiDiscreteBorder(object sender, RoutedEventArgs e)
        {
            PoDoDi_BorderAdd.Visibility = PoDoDi_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnVerticalScrollEventHandled(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// After the access check, sends true for the extended output at the sign's Rs485NumBitPo.
        /// </summary>
        private void Btn_TeleOn_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) return;
            Model.M4_PoSign d = (Model.M4_PoSign)((Button)sender).DataContext;
            Global.modbusClient.GetMemMap(Modbus.ModbusClientNS.DeviceId.UNKNOWN)?.SetDoExt(d.Rs485NumBitPo, true);
        }

        /// <summary>
        /// Enter pushes the typed text to the bound source. Escape discards the edit by reloading
        /// the text from the source. Other keys are left to the TextBox.
        /// </summary>
        private void TB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tBox = (TextBox)sender;
                DependencyProperty prop = TextBox.TextProperty;

                BindingExpression binding = BindingOperations.GetBindingExpression(tBox, prop);
                if (binding != null) binding.UpdateSource();
            }
            else if (e.Key == Key.Escape)
            {
                TextBox tBox = (TextBox)sender;
                DependencyProperty prop = TextBox.TextProperty;

                BindingExpression binding = BindingOperations.GetBindingExpression(tBox, prop);
                if (binding != null) binding.UpdateTarget();
            }
        }

        /// <summary>
        /// Writes the sign's single-bit value into the invert mask, then sets IsInverted from what
        /// the mask reads back. The flag therefore follows the value MaskValue reports after the
        /// write.
        /// </summary>
        private void Btn_InvertDi_Click(object sender, RoutedEventArgs e)
        {
            if (!checkedPass()) return;
            Model.M4_PoSign d = (Model.M4_PoSign)((Button)sender).DataContext;
            d.pPoFlagsDiInvert.MaskValue = (uint)(1 << d.NumBitPo);
            d.IsInverted = (d.pPoFlagsDiInvert.MaskValue & (1 << d.NumBitPo)) != 0 ? true : false;
        }
    }
}
