/*
 * Code-behind for a control that shows a discrete output's settings and lets the user choose which
 * signals appear in two viewed lists. Init must run before CreatePoTables or any handler, since
 * all of them read the objects it stores. CreatePoTables builds two clickable grids of signal
 * tiles, and each tile's PoDoCheckedModel records its index into the full collection. Clicking a
 * tile, or deleting a row from a viewed list, goes through PoDoAdd, which moves the signal into or
 * out of the matching viewed collection. Commands that write to the device first call checkedPass,
 * which asks for a password when the access level is missing or zero.
 */
using IRIS.ModelView;
using IRIS.ModelView.IrisBase;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Modbus.ModbusClientNS;
using IRIS.Helpers;
using IRIS.Model;
using IRIS.Controls;
using IRIS.Utilites;

namespace IRIS.View.IrisBase
{
	/// <summary>
	/// Логика взаимодействия для DoIrisBase.xaml
	/// </summary>
			
	public partial class DoIrisBase : UserControl
	{
		/// <summary>
		/// Holds the access flags that NewEvetsAuthorization sets after a password check; it is
		/// assigned only in Init.
		/// </summary>
		private IrisBaseModelView irisModelView;
                /// <summary>
                /// Source of the signal collections used by the tile and delete handlers; it is
                /// also set as the DataContext, so handlers that cast DataContext get this same
                /// object.
                /// </summary>
                M4_DoModelView_IrisBase M4;

        public DoIrisBase()
        {
            this.InitializeComponent();
            // Registered with handledEventsToo set to true so OnVerticalScrollEventHandled still
            // receives wheel events that the ListView has already handled.
            this.lv_doPrim.AddHandler(ListView.MouseWheelEvent, new MouseWheelEventHandler(this.OnVerticalScrollEventHandled), true);
            this.lv_doSec.AddHandler(ListView.MouseWheelEvent, new MouseWheelEventHandler(this.OnVerticalScrollEventHandled), true);
        }
                /// <summary>
                /// Setting DataContext binds the XAML to m4_, and the command handlers later read
                /// DoIndex back from that DataContext.
                /// </summary>
                public void Init(IrisBaseModelView irisMV_, M4_DoModelView_IrisBase m4_)
                {
                    this.irisModelView = irisMV_;
                    this.M4 = m4_;
                    this.DataContext = M4;
                }

                public void CreatePoTables()
                {
                    this.PoDo_GridAdd.Children.Clear();
                    this.PoDoPrimary_GridAdd.Children.Clear();
                    this.CreatePoTable(4, this.PoDo_GridAdd, M4.poDoCheckedList, M4.PoDo, this.PoDo_BorderAdd_MouseDown);
                    this.CreatePoTable(4, this.PoDoPrimary_GridAdd, M4.poDoPrimaryCheckedList, M4.PoDoPrimary, this.PoDoPrimary_BorderAdd_MouseDown);
                    // Runs after both tables exist, because it walks the newly created tile
                    // borders to pre-mark signals whose checkbox is already set.
                    this.PoDoBorders_AddChecked();
                }
                /// <summary>
                /// Lays out one tile per signal, row by row in columnsCount columns, and rebuilds
                /// list in the same order, so list[k], grid child k and poDoList[k] all describe
                /// the same signal.
                /// </summary>
                private void CreatePoTable(int columnsCount, Grid grid, List<PoDoCheckedModel> list, SortableObservableCollection<M4_PoSign> poDoList, MouseButtonEventHandler func)
                {
                    int index = 0;
                    list.Clear();
                    grid.Children.Clear();
                    grid.RowDefinitions.Clear();
                    grid.ColumnDefinitions.Clear();
                    // Row count is the ceiling of items divided by columns: 10 signals in 4
                    // columns give 2 full rows and a remainder of 2, so 3 rows, with the last row
                    // holding two tiles.
                    int rowCount = poDoList.Count / columnsCount;
                    if (poDoList.Count % columnsCount != 0) { rowCount++; }
                    for (int i = 0; i < columnsCount; i++) { grid.ColumnDefinitions.Add(new ColumnDefinition()); }
                    for (int i = 0; i < rowCount; i++) { grid.RowDefinitions.Add(new RowDefinition()); }
                    Style borderStyle  = Application.Current.FindResource("PoButtonBorderStyle") as Style;
                    Style textBlockStyle = Application.Current.FindResource("PoButtonTextBlockStyle") as Style;

                    for (int i = 0; i < rowCount; i++)
                    {
                        // Stops once every signal has a tile, which leaves the unused cells of the
                        // last row empty.
                        if (poDoList.Count <= index) { break; }
                        for (int j = 0; j < columnsCount; j++)
                        {
                            if (poDoList.Count <= index) { break; }
                            Border border = new Border();
                            TextBlock textBlock = new TextBlock();
                            textBlock.Style = textBlockStyle;
                            border.Style = borderStyle;
                            border.SetValue(Grid.RowProperty, i);
                            border.SetValue(Grid.ColumnProperty, j);
                            border.Child = textBlock;
                            border.MouseDown += func;

                            // The displayed and stored name drops every " =" sequence from the
                            // signal name.
                            var name = poDoList[index].Name.Replace(" =", "");
                            list.Add(new PoDoCheckedModel() { Name = name, Index = index, isChecked = false, po = poDoList[index] });
                            textBlock.Text = name;
                            // list[index] is the model added just above, because list was cleared
                            // at the start and grows by one entry per tile.
                            border.DataContext = list[index];
                            textBlock.DataContext = list[index];
                            // Создаем всплывающую подсказку
                            var toolTip = new ToolTip();
                            // Each tile's tooltip shows the signal's Tip text.
                            var toolTipContent = new TextBlock();
                            toolTipContent.Text = poDoList[index].Tip;
                            toolTip.Content = toolTipContent;
                            border.ToolTip = toolTip;

                            grid.Children.Add(border);
                            index++;
                        }
                    }
                }
                
                
                /// <summary>
                /// Bindable string property with an empty default.
                /// </summary>
                public string DiscreteName
                {
                        get { return (string)GetValue(DiscreteNameProperty); }
                        set { SetValue(DiscreteNameProperty, value); }
                }
                
		public static readonly DependencyProperty DiscreteNameProperty =
			   DependencyProperty.Register("DiscreteName", typeof(string), 
			   typeof(DoIrisBase), new UIPropertyMetadata(""));
              public int IsDeviceDo 
              {
				get { return (int)GetValue(IsDeviceDoProperty); }
				set { SetValue(IsDeviceDoProperty, value); }
			  }
		/// <summary>
		/// Registered as an int with a default of 0.
		/// </summary>
		public static readonly DependencyProperty IsDeviceDoProperty =
			   DependencyProperty.Register("IsDeviceDo", typeof(int), 
			   typeof(DoIrisBase), new UIPropertyMetadata((int)0));
        #region Private Po methods
                #region Events Handlers
                /// <summary>
                /// Adds each tile whose signal already has IsCheckedCheckbox set to the matching
                /// viewed collection. The Index stored on each tile selects the signal from the
                /// full collection.
                /// </summary>
                private void PoDoBorders_AddChecked()
                {
                    foreach (Border item in this.PoDoPrimary_GridAdd.Children)
                    {
                        var ctx = (PoDoCheckedModel)item.DataContext;
                        int index = ctx.Index;
                        var model = M4.PoDoPrimary[index];
                        if (model.IsCheckedCheckbox) { PoDoAdd(ctx, model, item, M4.PoDoPrimaryViewed); }
                    }
                    foreach (Border item in this.PoDo_GridAdd.Children)
                    {
                        var ctx = (PoDoCheckedModel)item.DataContext;
                        int index = ctx.Index;
                        var model = M4.PoDo[index];
                        if (model.IsCheckedCheckbox) { PoDoAdd(ctx, model, item, M4.PoDoViewed); }
                    }
                }
                /// <summary>
                /// Secondary tile click. If the tile is unmarked and the signal's bit is clear, or
                /// the tile is marked and the bit is set, the handler first writes a single-bit
                /// value for NumBitPo to the mask; any other combination skips that write. If a
                /// write happened and the mask still equals the value read before it, the click
                /// ends there; otherwise the signal is toggled in the viewed collection.
                /// </summary>
                private void PoDo_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
                {
                    var border = (Border)sender;
                    var ctx = (PoDoCheckedModel)border.DataContext;
                    int index = ctx.Index;
                    var model = M4.PoDo[index];

                    uint oldValue = model.pPoFlagsDo.MaskValue;
                    bool isNeedAdd = false;
                    if (!ctx.isChecked)
                    {
                        if (!model.IsCheckedCheckbox && (model.pPoFlagsDo.MaskValue & (1 << model.NumBitPo)) == 0) // если контрол, что добавляем, еще не отмечен и в софте тоже еще не отмечен
                        {
                            model.pPoFlagsDo.MaskValue = (uint)(1 << model.NumBitPo);
                            isNeedAdd = true;
                        }
                    }
                    else if (model.IsCheckedCheckbox && (model.pPoFlagsDo.MaskValue & (1 << model.NumBitPo)) > 0) // если контрол уже отмечен и в софте уже отмечен
                    {
                        model.pPoFlagsDo.MaskValue = (uint)(1 << model.NumBitPo);
                        isNeedAdd = true;
                    }

                    // Example: with NumBitPo 3 the write assigns 8; if MaskValue afterwards still
                    // equals oldValue, the viewed list is left unchanged.
                    if (isNeedAdd && oldValue == model.pPoFlagsDo.MaskValue) { return; }

                    PoDoAdd(ctx, model, border, M4.PoDoViewed);
                }
                /// <summary>
                /// Same steps as PoDo_BorderAdd_MouseDown, applied to the primary collections.
                /// </summary>
                private void PoDoPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
                {
                    var border = (Border)sender;
                    var ctx = (PoDoCheckedModel)border.DataContext;
                    int index = ctx.Index;
                    var model = M4.PoDoPrimary[index];

                    uint oldValue = model.pPoFlagsDo.MaskValue;
                    bool isNeedAdd = false;
                    if (!ctx.isChecked)
                    {
                        if (!model.IsCheckedCheckbox && (model.pPoFlagsDo.MaskValue & (1 << model.NumBitPo)) == 0) // если контрол, что добавляем, еще не отмечен и в софте тоже еще не отмечен
                        {
                            model.pPoFlagsDo.MaskValue = (uint)(1 << model.NumBitPo);
                            isNeedAdd = true;
                        }
                    }
                    else if (model.IsCheckedCheckbox && (model.pPoFlagsDo.MaskValue & (1 << model.NumBitPo)) > 0) // если контрол уже отмечен и в софте уже отмечен
                    {
                        model.pPoFlagsDo.MaskValue = (uint)(1 << model.NumBitPo);
                        isNeedAdd = true;
                    }

                    if (isNeedAdd && oldValue == model.pPoFlagsDo.MaskValue) { return; }

                    PoDoAdd(ctx, model, border, M4.PoDoPrimaryViewed);
                }
                #endregion
                /// <summary>
                /// Toggles poSign in poDoList and flips the tile's isChecked, so the two stay in
                /// step.
                /// </summary>
                private void PoDoAdd(PoDoCheckedModel dataContext, M4_PoSign poSign, Border border, SortableObservableCollection<M4_PoSign> poDoList)
                {
                    var contains = poDoList.Contains(poSign);
                    var text = (TextBlock)border.Child;
                    // для совпадения наших действий с состоянием в отображении
                    if (contains != dataContext.isChecked)
                    {
                        throw new ArgumentException("Добавляемый выход уже в списке добавленных");
                    }
                    if (contains) { poDoList.Remove(poSign); }
                    else { poDoList.Add(poSign); }
                    dataContext.isChecked = !dataContext.isChecked;
                }

                /// <summary>
                /// In offline mode this grants the user-settings flags without asking. Otherwise it
                /// shows the password dialog on the UI thread and maps the access level the device
                /// then reports onto the write and service flags.
                /// </summary>
                private bool NewEvetsAuthorization()
                {
                    bool res = true;
                    // Если в оффлайн режиме, то пропускаем авторизацию
                    if (irisModelView.IsOffline)
                    {
                        irisModelView.IsWriteUst = true;
                        irisModelView.IsWriteCalibr = false;
                        irisModelView.IsServiceMode = false;
                        Global.UD = 1;
                        return true;
                    }
                    
				// Dispatcher.Invoke blocks until the dialog work finishes, so res holds the
				// outcome by the time it is returned.
				Dispatcher.Invoke(new Action(() =>
				{
					// Ввод пароля
					if (AuthorizationWindow.ShowDialogAuthorization() != "Cancel")
					{
						byte? UD = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess();
						// A missing level counts as 0, which shows a warning, makes the method
						// return false and clears all four flags.
						if (UD == null) UD = 0;
						if ((int?)UD == 0)
						{
							MessageWindow.ShowDialogMessage("Пароль не верен", "Предупреждение");
							res = false;
						}
						Global.UD = (byte)UD;
						// Levels 1 to 3 enable progressively more flags; any other value leaves
						// the flags as they were.
						switch (UD)
						{
							case 0:		// не верен
								irisModelView.IsWriteUst = false;
								irisModelView.IsWriteSystemUst = false;
								irisModelView.IsWriteCalibr = false;
								irisModelView.IsServiceMode = false;
								break;
							case 1:		// доступ настроек пользователя
								irisModelView.IsWriteUst = true;
								irisModelView.IsWriteSystemUst = false;
								irisModelView.IsWriteCalibr = false;
								irisModelView.IsServiceMode = false;
								break;
							case 2:		// доступ расширенных настроек
								irisModelView.IsWriteUst = true;
                                        irisModelView.IsWriteSystemUst = true;
                                        irisModelView.IsWriteCalibr = true;
								irisModelView.IsServiceMode = false;
								break;
							case 3:		// доступ сервисный
								irisModelView.IsWriteUst = true;
								irisModelView.IsWriteSystemUst = true;
								irisModelView.IsWriteCalibr = true;
								irisModelView.IsServiceMode = true;
								break;
						}
                    }
                    else { res = false; }
				}));
                        return res;
                }

                /// <summary>
                /// Returns true when the access level read is above 0. When the level is 0 or
                /// cannot be read, it asks for a password and returns that result.
                /// </summary>
                private bool checkedPass()
                {
                    var i = Global.modbusClient?.GetMemMap(DeviceId.UNKNOWN)?.GetAccess();

                    if (i == null || i <= 0)
                    {
                        if(!NewEvetsAuthorization())
                        {
                            return false;
                        }
                    }
                    return true;
                }
                private void Btn_ResetDV_Click(object sender, RoutedEventArgs e)
                {
                    if (!checkedPass())
                    return;
                    // Writes true to the output at the bound DoIndex; nothing is written when no
                    // memory map is returned.
                    var model = (M4_DoModelView_IrisBase)DataContext;
                    var memMap = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN);
                    memMap?.SetDo(model.DoIndex, true);
                }
    
                private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
                {
                    // Acts only on a left-button press, then writes true to the output at DoIndex
                    // after the access check.
                    if (e.LeftButton == MouseButtonState.Pressed)
					{
                        if (!checkedPass())
                            return;
						var model = (M4_DoModelView_IrisBase)DataContext;
						Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetDo(model.DoIndex, true);
					}
                    
                }
                #endregion
                #region PO in M4
                /// <summary>
                /// These checkbox handlers write a single-bit value for the signal's bit only when
                /// the bit's current state differs from the new checkbox state; for example,
                /// checking with bit 2 clear writes 4.
                /// </summary>
                private void CheckBox_Checked(object sender, RoutedEventArgs e)
                {
                    var poSign = (M4_PoSign)((CheckBox)sender).DataContext;
                    if ((poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) == 0)
                    {
                        poSign.pPoFlagsDo.MaskValue = (uint)(1 << poSign.NumBitPo);
                    }
                }
				/// <summary>
				/// Ignores a null DataContext and writes only when the bit is currently set.
				/// </summary>
				private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
                {
                    var poSign = (M4_PoSign)((CheckBox)sender).DataContext;
                    if (poSign != null && (poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) > 0)
                    {
                        poSign.pPoFlagsDo.MaskValue = (uint)(1 << poSign.NumBitPo);
                    }
                }
                private void CheckBox_CheckedRs485(object sender, RoutedEventArgs e)
                {
                    var poSign = (M4_PoSign)((CheckBox)sender).DataContext;
                    if ((poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) == 0)
                    {
                        poSign.pPoFlagsDo.MaskValue = (uint)(1 << poSign.NumBitPo);
                    }
                }
                private void CheckBox_UncheckedRs485(object sender, RoutedEventArgs e)
                {
                    var poSign = (M4_PoSign)((CheckBox)sender).DataContext;
                    if (poSign != null && (poSign.pPoFlagsDo.MaskValue & (1 << poSign.NumBitPo)) > 0)
                    {
                        poSign.pPoFlagsDo.MaskValue = (uint)(1 << poSign.NumBitPo);
                    }
                }

                /// <summary>
                /// Same pattern as the handlers above, but applied to the Rs485 mask and bit
                /// number.
                /// </summary>
                private void CheckBox_CheckedRs485Command(object sender, RoutedEventArgs e)
                {
                    var poSign = (M4_PoSign)((CheckBox)sender).DataContext;
                    if ((poSign.Rs485pPoFlagsDo.MaskValue & (1 << poSign.Rs485NumBitPo)) == 0)
                    {
                        poSign.Rs485pPoFlagsDo.MaskValue = (uint)(1 << poSign.Rs485NumBitPo);
                    }
                }

                private void CheckBox_UncheckedRs485Command(object sender, RoutedEventArgs e)
                {
                    var poSign = (M4_PoSign)((CheckBox)sender).DataContext;
                    if (poSign != null && (poSign.Rs485pPoFlagsDo.MaskValue & (1 << poSign.Rs485NumBitPo)) > 0)
                    {
                        poSign.Rs485pPoFlagsDo.MaskValue = (uint)(1 << poSign.Rs485NumBitPo);
                    }
                }

                /// <summary>
                /// Identifies which viewed list holds the delete button from the ListView's name,
                /// then removes the signal through the matching tile. A button in neither list does
                /// nothing.
                /// </summary>
                private void PoDelButton_Click(object sender, RoutedEventArgs e)
				{
					Button thisButton = (Button)sender;
                    ListView parent = VisualTreeHelpers.FindParent<ListView>(thisButton);
                    M4_PoSign poSign = (M4_PoSign)thisButton.DataContext;

                    if (parent != null && parent.Name == "lv_doSec")
                    {
                        DelElement(poSign, M4.PoDo, M4.PoDoViewed, this.PoDo_GridAdd);
                    }
                    if (parent != null && parent.Name == "lv_doPrim")
                    {
                        DelElement(poSign, M4.PoDoPrimary, M4.PoDoPrimaryViewed, this.PoDoPrimary_GridAdd);
                    }
                }
                /// <summary>
                /// Looks up the signal by reference, falls back to the first entry with the same
                /// Name, and returns if neither matches.
                /// </summary>
                private void DelElement(M4_PoSign poSign, SortableObservableCollection<M4_PoSign> poDoList, SortableObservableCollection<M4_PoSign> poDoViewedList, Grid poDoAddGrid)
				{
                    var index = poDoList.IndexOf(poSign);
                    for (int i = 0; i < poDoList.Count && index == -1; i++)
					{
                        if (poSign.Name == poDoList[i].Name){ index = i; }
					}
                    if (index == -1) { return; } // значит, что такого элемента хз где его взяли
                    // Relies on grid child order matching poDoList order, as CreatePoTable builds
                    // them.
                    Border border = (Border)poDoAddGrid.Children[index];

                    // триггерим MouseDown событие на добавлении данного контрола на просмотр
                    var eventArg = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = MouseDownEvent };
                    // Raising MouseDown reuses the tile click handler, so removal follows the same
                    // mask and list rules as a user click.
                    border.RaiseEvent(eventArg);
                }
                private void ShowPoDoDiscreteBorder(object sender, RoutedEventArgs e)
                {
                    // Each of these buttons toggles its tile panel between visible and collapsed.
                    PoDo_BorderAdd.Visibility = PoDo_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed: Visibility.Visible;
                }
                private void ShowPoDoPrimaryDiscreteBorder(object sender, RoutedEventArgs e)
                {
                    PoDoPrimary_BorderAdd.Visibility = PoDoPrimary_BorderAdd.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                }
                private void OnVerticalScrollEventHandled(object sender, MouseWheelEventArgs e)
                {
                    // Turn off handling, so that the event will bubble up to a parent to handle.
                    e.Handled = false;
                }

				// Кнопка ТУ
				private void Btn_TeleOn_Click(object sender, RoutedEventArgs e)
				{
					if (!checkedPass())
						return;

                    var poSign = (M4_PoSign)((Button)sender).DataContext;
                    var memMap = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN);
                    // Writes true to the extended output addressed by the signal's Rs485 bit
                    // number, after the same access check as the other commands.
                    memMap?.SetDoExt(poSign.Rs485NumBitPo, true);
                }

        #endregion
    }
}
