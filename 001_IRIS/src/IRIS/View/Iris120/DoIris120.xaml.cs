/*
 * Drives a WPF panel for setting up and operating one device's discrete output signals through an
 * M4_DoModelView_Iris120 view model. Init must run before CreatePoTables or any handler, because
 * they all read M4 and irisModelView. CreatePoTables lays out three click grids for PoDo,
 * PoDoPrimary and PoDoDi. Each border in those grids is backed by a PoDoCheckedModel whose Index
 * matches the signal's position in both the source collection and the grid's Children. Clicking a
 * border writes the signal's mask bit and moves the signal into or out of the matching Viewed
 * collection. Device commands first pass checkedPass, which may show an authorization dialog and
 * set the write-permission flags on irisModelView.
 */
using IRIS.Controls;
using IRIS.Helpers;
using IRIS.Model;
using IRIS.ModelView;
using IRIS.ModelView.Iris120;
using IRIS.Utilites;
using Modbus.ModbusClientNS;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace IRIS.View.Iris120
{
	/// <summary>
	/// Логика взаимодействия для DoIris120.xaml
	/// </summary>
	public partial class DoIris120 : UserControl
	{
		/// <summary>
		/// Holds the offline state and the write-permission flags that authorization sets.
		/// </summary>
		private Iris120ModelView irisModelView;

		/// <summary>
		/// Source of the three signal collections and their Viewed counterparts. Init also makes it
		/// the DataContext, so handlers that cast DataContext get this same object.
		/// </summary>
		private M4_DoModelView_Iris120 M4;

		/// <summary>
		/// Registered with an empty-string default.
		/// </summary>
		public static readonly DependencyProperty DiscreteNameProperty = DependencyProperty.Register("DiscreteName", typeof(string), typeof(DoIris120), new UIPropertyMetadata(""));

		public string DiscreteName
		{
			get
			{
				return (string)GetValue(DiscreteNameProperty);
			}
			set
			{
				SetValue(DiscreteNameProperty, value);
			}
		}

		/// <summary>
		/// Registered with a default of 0.
		/// </summary>
		public static readonly DependencyProperty IsDeviceDoProperty = DependencyProperty.Register("IsDeviceDo", typeof(int), typeof(DoIris120), new UIPropertyMetadata(0));

		public int IsDeviceDo
		{
			get
			{
				return (int)GetValue(IsDeviceDoProperty);
			}
			set
			{
				SetValue(IsDeviceDoProperty, value);
			}
		}

		public DoIris120()
		{
			InitializeComponent();
			// Registered with handledEventsToo set to true, so OnVerticalScrollEventHandled still
			// runs after the list view has marked the wheel event handled.
			lv_doPrim.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
			lv_doSec.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
			lv_doDi.AddHandler(MouseWheelEvent, new MouseWheelEventHandler(OnVerticalScrollEventHandled), true);
		}

		/// <summary>
		/// Must be called before CreatePoTables or any click, since those dereference M4 and
		/// irisModelView.
		/// </summary>
		public void Init(Iris120ModelView irisMV_, M4_DoModelView_Iris120 m4_)
		{
			irisModelView = irisMV_;
			M4 = m4_;
			base.DataContext = M4;
		}

		/// <summary>
		/// Rebuilds all three tables with four columns, then reapplies the signals already marked
		/// IsCheckedCheckbox. The rebuilt PoDoCheckedModel entries all start unchecked, so the last
		/// step puts them back in step with the Viewed collections.
		/// </summary>
		public void CreatePoTables()
		{
			PoDo_GridAdd.Children.Clear();
			PoDoPrimary_GridAdd.Children.Clear();
			PoDoDi_GridAdd.Children.Clear();
			CreatePoTable(4, PoDo_GridAdd, M4.poDoCheckedList, M4.PoDo, PoDo_BorderAdd_MouseDown);
			CreatePoTable(4, PoDoPrimary_GridAdd, M4.poDoPrimaryCheckedList, M4.PoDoPrimary, PoDoPrimary_BorderAdd_MouseDown);
			CreatePoTable(4, PoDoDi_GridAdd, M4.poDoDiCheckedList, M4.PoDoDi, PoDoDi_BorderAdd_MouseDown);
			PoDoBorders_AddChecked();
		}

		/// <summary>
		/// Builds one Border per signal, row by row. num indexes poDoList and list alike, and
		/// borders go into grid.Children in the same order, so DelElement can locate a border by
		/// the signal's index.
		/// </summary>
		private void CreatePoTable(int columnsCount, Grid grid, List<PoDoCheckedModel> list, SortableObservableCollection<M4_PoSign> poDoList, MouseButtonEventHandler func)
		{
			int num = 0;
			list.Clear();
			grid.Children.Clear();
			grid.RowDefinitions.Clear();
			grid.ColumnDefinitions.Clear();
			// Row count is the ceiling of Count / columnsCount. For example, 10 signals in 4
			// columns give 2 with remainder 2, so 3 rows, and the last row holds two borders. An
			// empty poDoList gives zero rows and no borders.
			int num2 = poDoList.Count / columnsCount;
			if (poDoList.Count % columnsCount != 0)
			{
				num2++;
			}
			for (int i = 0; i < columnsCount; i++)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition());
			}
			for (int j = 0; j < num2; j++)
			{
				grid.RowDefinitions.Add(new RowDefinition());
			}
			Style style = Application.Current.FindResource("PoButtonBorderStyle") as Style;
			Style style2 = Application.Current.FindResource("PoButtonTextBlockStyle") as Style;
			for (int k = 0; k < num2; k++)
			{
				// These breaks end the loops once every signal has a border, which leaves the
				// trailing cells of the last row empty.
				if (poDoList.Count <= num)
				{
					break;
				}
				for (int l = 0; l < columnsCount; l++)
				{
					if (poDoList.Count <= num)
					{
						break;
					}
					Border border = new Border();
					TextBlock textBlock = new TextBlock();
					textBlock.Style = style2;
					border.Style = style;
					border.SetValue(Grid.RowProperty, k);
					border.SetValue(Grid.ColumnProperty, l);
					border.Child = textBlock;
					border.MouseDown += func;
					// Every " =" is removed from the displayed name, and the checked model stores
					// the same trimmed text.
					string name = poDoList[num].Name.Replace(" =", "");
					// list was cleared above and grows in step with num, so list[num] below is the
					// entry just added.
					list.Add(new PoDoCheckedModel
					{
						Name = name,
						Index = num,
						isChecked = false,
						po = poDoList[num]
					});
					textBlock.Text = name;
					border.DataContext = list[num];
					textBlock.DataContext = list[num];
					ToolTip content = new ToolTip
					{
						Content = new TextBlock
						{
							Text = poDoList[num].Tip
						}
					};
					border.ToolTip = content;
					// Visibility follows the signal's IsVisibleInTable, so a hidden signal keeps
					// its grid slot and index.
					Binding binding = new Binding("IsVisibleInTable");
					binding.Converter = new BooleanToVisibilityConverter();
					binding.Source = poDoList[num];
					border.SetBinding(VisibilityProperty, binding);
					grid.Children.Add(border);
					num++;
				}
			}
		}

		/// <summary>
		/// For each border whose signal has IsCheckedCheckbox set, PoDoAdd appends the signal to
		/// its Viewed collection and marks the model checked. PoDoAdd throws if a Viewed collection
		/// already holds such a signal, because the rebuilt models start unchecked.
		/// </summary>
		private void PoDoBorders_AddChecked()
		{
			foreach (Border child in PoDoPrimary_GridAdd.Children)
			{
				PoDoCheckedModel poDoCheckedModel = (PoDoCheckedModel)child.DataContext;
				int index = poDoCheckedModel.Index;
				M4_PoSign m4_PoSign = M4.PoDoPrimary[index];
				if (m4_PoSign.IsCheckedCheckbox)
				{
					PoDoAdd(poDoCheckedModel, m4_PoSign, child, M4.PoDoPrimaryViewed);
				}
			}
			foreach (Border child2 in PoDo_GridAdd.Children)
			{
				PoDoCheckedModel poDoCheckedModel2 = (PoDoCheckedModel)child2.DataContext;
				int index2 = poDoCheckedModel2.Index;
				M4_PoSign m4_PoSign2 = M4.PoDo[index2];
				if (m4_PoSign2.IsCheckedCheckbox)
				{
					PoDoAdd(poDoCheckedModel2, m4_PoSign2, child2, M4.PoDoViewed);
				}
			}
			foreach (Border child3 in PoDoDi_GridAdd.Children)
			{
				PoDoCheckedModel poDoCheckedModel3 = (PoDoCheckedModel)child3.DataContext;
				int index3 = poDoCheckedModel3.Index;
				M4_PoSign m4_PoSign3 = M4.PoDoDi[index3];
				if (m4_PoSign3.IsCheckedCheckbox)
				{
					PoDoAdd(poDoCheckedModel3, m4_PoSign3, child3, M4.PoDoDiViewed);
				}
			}
		}

		/// <summary>
		/// An unchecked border whose checkbox and mask bit are both clear gets the single-bit value
		/// written to pPoFlagsDo.MaskValue. So does a checked border whose checkbox and bit are
		/// both set. If that write leaves the mask unchanged, the handler stops before the Viewed
		/// list. In every other case, including when nothing was written, PoDoAdd flips the
		/// signal's membership.
		/// </summary>
		private void PoDo_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Border border = (Border)sender;
			PoDoCheckedModel poDoCheckedModel = (PoDoCheckedModel)border.DataContext;
			int index = poDoCheckedModel.Index;
			M4_PoSign m4_PoSign = M4.PoDo[index];
			// Mask snapshot taken before any write, compared against the mask after it.
			uint maskValue = m4_PoSign.pPoFlagsDo.MaskValue;
			bool flag = false;
			if (!poDoCheckedModel.isChecked)
			{
				// For example, NumBitPo 3 tests and writes the value 8.
				if (!m4_PoSign.IsCheckedCheckbox && ((m4_PoSign.pPoFlagsDo.MaskValue & (1 << m4_PoSign.NumBitPo)) == 0L))
				{
					m4_PoSign.pPoFlagsDo.MaskValue = 1u << m4_PoSign.NumBitPo;
					flag = true;
				}
			}
			else if (m4_PoSign.IsCheckedCheckbox && ((long)m4_PoSign.pPoFlagsDo.MaskValue & (1 << m4_PoSign.NumBitPo)) > 0)
			{
				m4_PoSign.pPoFlagsDo.MaskValue = 1u << m4_PoSign.NumBitPo;
				flag = true;
			}
			if (flag && maskValue == m4_PoSign.pPoFlagsDo.MaskValue)
			{
				return;
			}
			PoDoAdd(poDoCheckedModel, m4_PoSign, border, M4.PoDoViewed);
		}

		/// <summary>
		/// Same logic as PoDo_BorderAdd_MouseDown, applied to PoDoPrimary and PoDoPrimaryViewed.
		/// </summary>
		private void PoDoPrimary_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Border border = (Border)sender;
			PoDoCheckedModel poDoCheckedModel = (PoDoCheckedModel)border.DataContext;
			int index = poDoCheckedModel.Index;
			M4_PoSign m4_PoSign = M4.PoDoPrimary[index];
			uint maskValue = m4_PoSign.pPoFlagsDo.MaskValue;
			bool flag = false;
			if (!poDoCheckedModel.isChecked)
			{
				if (!m4_PoSign.IsCheckedCheckbox && ((m4_PoSign.pPoFlagsDo.MaskValue & (1 << m4_PoSign.NumBitPo)) == 0L))
				{
					m4_PoSign.pPoFlagsDo.MaskValue = 1u << m4_PoSign.NumBitPo;
					flag = true;
				}
			}
			else if (m4_PoSign.IsCheckedCheckbox && ((long)m4_PoSign.pPoFlagsDo.MaskValue & (1 << m4_PoSign.NumBitPo)) > 0)
			{
				m4_PoSign.pPoFlagsDo.MaskValue = 1u << m4_PoSign.NumBitPo;
				flag = true;
			}
			if (flag && maskValue == m4_PoSign.pPoFlagsDo.MaskValue)
			{
				return;
			}
			PoDoAdd(poDoCheckedModel, m4_PoSign, border, M4.PoDoPrimaryViewed);
		}

		/// <summary>
		/// Same logic as PoDo_BorderAdd_MouseDown, applied to PoDoDi and PoDoDiViewed.
		/// </summary>
		private void PoDoDi_BorderAdd_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Border border = (Border)sender;
			PoDoCheckedModel poDoCheckedModel = (PoDoCheckedModel)border.DataContext;
			int index = poDoCheckedModel.Index;
			M4_PoSign m4_PoSign = M4.PoDoDi[index];
			uint maskValue = m4_PoSign.pPoFlagsDo.MaskValue;
			bool flag = false;
			if (!poDoCheckedModel.isChecked)
			{
				if (!m4_PoSign.IsCheckedCheckbox && ((m4_PoSign.pPoFlagsDo.MaskValue & (1 << m4_PoSign.NumBitPo)) == 0L))
				{
					m4_PoSign.pPoFlagsDo.MaskValue = 1u << m4_PoSign.NumBitPo;
					flag = true;
				}
			}
			else if (m4_PoSign.IsCheckedCheckbox && ((long)m4_PoSign.pPoFlagsDo.MaskValue & (1 << m4_PoSign.NumBitPo)) > 0)
			{
				m4_PoSign.pPoFlagsDo.MaskValue = 1u << m4_PoSign.NumBitPo;
				flag = true;
			}
			if (flag && maskValue == m4_PoSign.pPoFlagsDo.MaskValue)
			{
				return;
			}
			PoDoAdd(poDoCheckedModel, m4_PoSign, border, M4.PoDoDiViewed);
		}

		/// <summary>
		/// Whether poSign is in the collection must equal dataContext.isChecked, otherwise an
		/// ArgumentException is thrown. When they agree, the signal is removed if present or
		/// appended if absent, and isChecked is inverted.
		/// </summary>
		private void PoDoAdd(PoDoCheckedModel dataContext, M4_PoSign poSign, Border border, SortableObservableCollection<M4_PoSign> poDoList)
		{
			bool flag = poDoList.Contains(poSign);
			_ = (TextBlock)border.Child;
			if (flag != dataContext.isChecked)
			{
				throw new ArgumentException("Добавляемый выход уже в списке добавленных");
			}
			if (flag)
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
		/// Returns whether write access was obtained. Offline, no dialog is shown: settings writing
		/// is enabled, calibration and service mode are disabled, and Global.UD becomes 1. Online,
		/// Dispatcher.Invoke runs the dialog and waits for it, so res is final by the return.
		/// </summary>
		private bool NewEvetsAuthorization()
		{
			bool res = true;
			if (irisModelView.IsOffline)
			{
				irisModelView.IsWriteUst = true;
				irisModelView.IsWriteCalibr = false;
				irisModelView.IsServiceMode = false;
				Global.UD = 1;
				return true;
			}
			base.Dispatcher.Invoke(delegate
			{
				if (AuthorizationWindow.ShowDialogAuthorization() == "Cancel")
				{
					res = false;
				}
				else
				{
					// The access level is read back after the dialog, and a missing value counts
					// as 0.
					byte? access = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAccess();
					if (!access.HasValue)
					{
						access = 0;
					}
					// Level 0 reports a wrong password and fails. It still goes on to set
					// Global.UD and clear all four flags below.
					if (access == 0)
					{
						MessageWindow.ShowDialogMessage("Пароль не верен", "Предупреждение");
						res = false;
					}
					Global.UD = access.Value;
					// Level 1 grants IsWriteUst only. Level 2 adds system settings and
					// calibration, and level 3 adds service mode. Any other level leaves the flags
					// as they were, though Global.UD still takes that value.
					switch (access.GetValueOrDefault())
					{
						default:
							return;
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
				}
			});
			return res;
		}

		/// <summary>
		/// Passes without a dialog when the memory map already reports a positive level. Otherwise
		/// NewEvetsAuthorization decides. A null client or memory map counts as no access.
		/// </summary>
		private bool checkedPass()
		{
			byte? access = Global.modbusClient?.GetMemMap(DeviceId.UNKNOWN)?.GetAccess();
			if ((!access.HasValue || access <= 0) && !NewEvetsAuthorization())
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// After authorization, sets the discrete output at the view model's DoIndex to true.
		/// </summary>
		private void Btn_ResetDV_Click(object sender, RoutedEventArgs e)
		{
			if (!checkedPass())
			{
				return;
			}
			M4_DoModelView_Iris120 m4_DoModelView_Iris = (M4_DoModelView_Iris120)base.DataContext;
			Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)?.SetDo(m4_DoModelView_Iris.DoIndex, true);
		}

		/// <summary>
		/// Only the left button sends the same DoIndex command as Btn_ResetDV_Click. Other buttons
		/// skip both authorization and the command.
		/// </summary>
		private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (!checkedPass())
				{
					return;
				}
				M4_DoModelView_Iris120 m4_ = (M4_DoModelView_Iris120)base.DataContext;
				Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).SetDo(m4_.DoIndex, true);
			}
		}

		/// <summary>
		/// Writes only while the signal's bit is clear, so a Checked event for a bit that is
		/// already set changes nothing.
		/// </summary>
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			M4_PoSign m4_PoSign = (M4_PoSign)((CheckBox)sender).DataContext;
			if (((m4_PoSign.pPoFlagsDo.MaskValue & (1 << (int)m4_PoSign.NumBitPo)) == 0L))
			{
				m4_PoSign.pPoFlagsDo.MaskValue = (uint)(1 << (int)m4_PoSign.NumBitPo);
			}
		}

		/// <summary>
		/// Writes only while the bit is set. A null DataContext is ignored.
		/// </summary>
		private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			M4_PoSign m4_PoSign = (M4_PoSign)((CheckBox)sender).DataContext;
			if (m4_PoSign != null && !(((long)m4_PoSign.pPoFlagsDo.MaskValue & (1 << (int)m4_PoSign.NumBitPo)) == 0))
			{
				m4_PoSign.pPoFlagsDo.MaskValue = (uint)(1 << (int)m4_PoSign.NumBitPo);
			}
		}

		/// <summary>
		/// Same rule as CheckBox_Checked, on pPoFlagsDo and NumBitPo.
		/// </summary>
		private void CheckBox_CheckedRs485(object sender, RoutedEventArgs e)
		{
			M4_PoSign m4_PoSign = (M4_PoSign)((CheckBox)sender).DataContext;
			if (((m4_PoSign.pPoFlagsDo.MaskValue & (1 << (int)m4_PoSign.NumBitPo)) == 0L))
			{
				m4_PoSign.pPoFlagsDo.MaskValue = (uint)(1 << (int)m4_PoSign.NumBitPo);
			}
		}

		/// <summary>
		/// Same rule as CheckBox_Unchecked, on pPoFlagsDo and NumBitPo.
		/// </summary>
		private void CheckBox_UncheckedRs485(object sender, RoutedEventArgs e)
		{
			M4_PoSign m4_PoSign = (M4_PoSign)((CheckBox)sender).DataContext;
			if (m4_PoSign != null && !(((long)m4_PoSign.pPoFlagsDo.MaskValue & (1 << (int)m4_PoSign.NumBitPo)) == 0))
			{
				m4_PoSign.pPoFlagsDo.MaskValue = (uint)(1 << (int)m4_PoSign.NumBitPo);
			}
		}

		/// <summary>
		/// Acts on the separate Rs485pPoFlagsDo mask and Rs485NumBitPo bit.
		/// </summary>
		private void CheckBox_CheckedRs485Command(object sender, RoutedEventArgs e)
		{
			M4_PoSign m4_PoSign = (M4_PoSign)((CheckBox)sender).DataContext;
			if (((m4_PoSign.Rs485pPoFlagsDo.MaskValue & (1 << (int)m4_PoSign.Rs485NumBitPo)) == 0L))
			{
				m4_PoSign.Rs485pPoFlagsDo.MaskValue = (uint)(1 << (int)m4_PoSign.Rs485NumBitPo);
			}
		}

		/// <summary>
		/// Writes the Rs485 bit only while it is set. A null DataContext is ignored.
		/// </summary>
		private void CheckBox_UncheckedRs485Command(object sender, RoutedEventArgs e)
		{
			M4_PoSign m4_PoSign = (M4_PoSign)((CheckBox)sender).DataContext;
			if (m4_PoSign != null && !(((long)m4_PoSign.Rs485pPoFlagsDo.MaskValue & (1 << (int)m4_PoSign.Rs485NumBitPo)) == 0))
			{
				m4_PoSign.Rs485pPoFlagsDo.MaskValue = (uint)(1 << (int)m4_PoSign.Rs485NumBitPo);
			}
		}

		/// <summary>
		/// The name of the enclosing ListView selects which collection and grid pair the delete
		/// affects. A button outside those three list views does nothing.
		/// </summary>
		private void PoDelButton_Click(object sender, RoutedEventArgs e)
		{
			Button button = (Button)sender;
			ListView listView = VisualTreeHelpers.FindParent<ListView>(button);
			M4_PoSign m4_PoSign = (M4_PoSign)button.DataContext;
			if (listView != null && listView.Name == "lv_doSec")
			{
				DelElement(m4_PoSign, M4.PoDo, M4.PoDoViewed, PoDo_GridAdd);
			}
			if (listView != null && listView.Name == "lv_doPrim")
			{
				DelElement(m4_PoSign, M4.PoDoPrimary, M4.PoDoPrimaryViewed, PoDoPrimary_GridAdd);
			}
			if (listView != null && listView.Name == "lv_doDi")
			{
				DelElement(m4_PoSign, M4.PoDoDi, M4.PoDoDiViewed, PoDoDi_GridAdd);
			}
		}

		/// <summary>
		/// Deletes by simulating a left click on the signal's add-grid border, so the mask and
		/// Viewed updates follow the user-click path. The signal is matched first by reference,
		/// then by Name. If neither matches, nothing happens.
		/// </summary>
		private void DelElement(M4_PoSign poSign, SortableObservableCollection<M4_PoSign> poDoList, SortableObservableCollection<M4_PoSign> poDoViewedList, Grid poDoAddGrid)
		{
			int num = poDoList.IndexOf(poSign);
			for (int i = 0; i < poDoList.Count && num == -1; i++)
			{
				if (poSign.Name == poDoList[i].Name)
				{
					num = i;
				}
			}
			if (num != -1)
			{
				// Relies on the grid's Children being in poDoList order, as CreatePoTable built
				// them.
				Border border = (Border)poDoAddGrid.Children[num];
				MouseButtonEventArgs mouseButtonEventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
				mouseButtonEventArgs.RoutedEvent = UIElement.MouseDownEvent;
				border.RaiseEvent(mouseButtonEventArgs);
			}
		}

		/// <summary>
		/// Shows or collapses the PoDo add panel.
		/// </summary>
		private void ShowPoDoDiscreteBorder(object sender, RoutedEventArgs e)
		{
			if (PoDo_BorderAdd.Visibility == Visibility.Visible)
			{
				PoDo_BorderAdd.Visibility = Visibility.Collapsed;
			}
			else
			{
				PoDo_BorderAdd.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Shows or collapses the PoDoPrimary add panel.
		/// </summary>
		private void ShowPoDoPrimaryDiscreteBorder(object sender, RoutedEventArgs e)
		{
			if (PoDoPrimary_BorderAdd.Visibility == Visibility.Visible)
			{
				PoDoPrimary_BorderAdd.Visibility = Visibility.Collapsed;
			}
			else
			{
				PoDoPrimary_BorderAdd.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Shows or collapses the PoDoDi add panel.
		/// </summary>
		private void ShowPoDoDiDiscreteBorder(object sender, RoutedEventArgs e)
		{
			if (PoDoDi_BorderAdd.Visibility == Visibility.Visible)
			{
				PoDoDi_BorderAdd.Visibility = Visibility.Collapsed;
			}
			else
			{
				PoDoDi_BorderAdd.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Clearing Handled lets the wheel event keep bubbling past the list view to enclosing
		/// elements.
		/// </summary>
		private void OnVerticalScrollEventHandled(object sender, MouseWheelEventArgs e)
		{
			e.Handled = false;
		}

		/// <summary>
		/// After authorization, sends SetDoExt with value true for the signal's Rs485NumBitPo.
		/// </summary>
		private void Btn_TeleOn_Click(object sender, RoutedEventArgs e)
		{
			if (!checkedPass())
			{
				return;
			}
			M4_PoSign m4_PoSign = (M4_PoSign)((Button)sender).DataContext;
			Global.modbusClient.GetMemMap(DeviceId.UNKNOWN)?.SetDoExt(m4_PoSign.Rs485NumBitPo, true);
		}

		/// <summary>
		/// Enter commits the typed text to the binding source, and Escape restores the text from
		/// the source.
		/// </summary>
		private void TB_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				((TextBox)sender).GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
			}
			else if (e.Key == Key.Escape)
			{
				((TextBox)sender).GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
			}
		}

		/// <summary>
		/// After authorization, writes the signal's bit value to pPoFlagsDiInvert, then sets
		/// IsInverted from whether that bit is set afterwards.
		/// </summary>
		private void Btn_InvertDi_Click(object sender, RoutedEventArgs e)
		{
			if (!checkedPass())
			{
				return;
			}
			M4_PoSign m4_PoSign = (M4_PoSign)((Button)sender).DataContext;
			m4_PoSign.pPoFlagsDiInvert.MaskValue = 1u << m4_PoSign.NumBitPo;
			m4_PoSign.IsInverted = (m4_PoSign.pPoFlagsDiInvert.MaskValue & (1 << m4_PoSign.NumBitPo)) != 0;
		}
	}
}
