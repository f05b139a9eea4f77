/*
 * Code-behind for a combo box whose items carry check boxes, bound to the ViewsEnabled bitmask of
 * an IrisSopt ViewEnabledModelView or a FastSettingsModelView. Combo index n corresponds to bit
 * n-1, and each check box finds its own bit in the Tag of its ComboBoxItem. Selection changes and
 * check box events write a single bit into MaskValue. Unchecking the displayed view shifts the
 * selection to another view whose bit is set in Value. Enter and left clicks pick the device from
 * the parent StackPanel's DeviceModelView and set the shared Modbus client's port.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TeeChartLibrary;
using IRIS.ModelView;
using IRIS.Control;
using IRIS.ModelDataFiles;
using TortaNex;
using Microsoft.Win32;
using IRIS.Helpers;
using IRIS.ModelView.IrisSopt;
using IRIS.Control.Controller.StmSopt;
using UIElement = TeeChartLibrary.UIElement;
using IRIS.ModelView.StmSopt;

namespace IRIS.Controls
{
	/// <summary>
	/// Логика взаимодействия для ViewEnabledControlSopt.xaml
	/// </summary>
	public partial class ViewEnabledControlSopt : UserControl
	{
		/// <summary>
		/// Backs CustomFontSize, but is registered under the name "CustomBackground".
		/// </summary>
		public static readonly DependencyProperty CustomFontSizeProperty =
		DependencyProperty.Register("CustomBackground", typeof(int), typeof(ViewEnabledControlSopt));

		public ViewEnabledControlSopt()
		{
			InitializeComponent();
		}
		public int CustomFontSize
		{
			get { return (int)GetValue(CustomFontSizeProperty); }
			// The combo's font size is updated only through this setter; values set by WPF
			// bindings or styles go straight to the dependency property and skip it.
			set
			{
				SetValue(CustomFontSizeProperty, value);
				comboTest.FontSize = value;
			}
		}

		private void CBEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox comboBox = (ComboBox)sender;
			int selectindex = comboBox.SelectedIndex;
			// A negative index or null item means no selection, so nothing is written.
			if (selectindex < 0 || comboBox.SelectedItem == null) return;

			// If SelectedItem is out of step with SelectedIndex it is resynchronised, and the
			// handler exits before any mask write.
			if (comboBox.SelectedItem != comboBox.Items[selectindex])
			{
				comboBox.SelectedItem = comboBox.Items[selectindex];
				return;
			}

			if (comboBox.DataContext is IRIS.ModelView.IrisSopt.ViewEnabledModelView)
			{
				IRIS.ModelView.IrisSopt.ViewEnabledModelView viewEnabled = comboBox.DataContext as IRIS.ModelView.IrisSopt.ViewEnabledModelView;
				int maskview = 0;
				ComboBoxItem comboBoxItem1 = (ComboBoxItem)comboBox.Items[1];

				if (viewEnabled.ViewsEnabled == null) return;
				int selIndex = comboBox.SelectedIndex;
				if (selIndex > 0)
				{
					// Index 0 carries no bit; index 4 selects bit 3, mask 8.
					maskview = (int)(1 << (selIndex - 1));
					// The mask is written only when CheckAccess passes and the bit is not already
					// set in Value.
					if (viewEnabled.ViewsEnabled.CheckAccess() && (viewEnabled.ViewsEnabled.Value & maskview) == 0)
					{
						viewEnabled.ViewsEnabled.MaskValue = (uint)maskview;
					}
				}
			}
			else if (comboBox.DataContext is FastSettingsModelView)
			{
				FastSettingsModelView viewEnabled = comboBox.DataContext as FastSettingsModelView;
				int maskview = 0;
				ComboBoxItem comboBoxItem1 = (ComboBoxItem)comboBox.Items[1];

				if (viewEnabled.ViewsEnabled == null) return;
				int selIndex = comboBox.SelectedIndex;
				if (selIndex > 0)
				{
					maskview = (int)(1 << (selIndex - 1));
					if (viewEnabled.ViewsEnabled.CheckAccess() && (viewEnabled.ViewsEnabled.Value & maskview) == 0)
					{
						viewEnabled.ViewsEnabled.MaskValue = (uint)maskview;
					}
				}
			}
		}

		private void ComboBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Expects the ComboBox's logical parent to be this control inside a StackPanel
				// with a DeviceModelView DataContext; any other layout throws on the cast or on
				// DeviceData.
				StackPanel st = ((ViewEnabledControlSopt)(sender as ComboBox).Parent).Parent as StackPanel;
				if (st != null)
				{
					DeviceDataModel devdata = (st.DataContext as DeviceModelView).DeviceData;
					// SetHandlePort runs only when CheckDevice accepts the port, address, baud
					// rate, stop bits and parity.
					if (Global.modbusClient.CheckDevice(devdata.PortName, devdata.AddrMb, devdata.Baudrate, devdata.StopBit, devdata.Parity))
					{
						Global.modbusClient.SetHandlePort(devdata.PortName, devdata.AddrMb, devdata.Baudrate, devdata.StopBit, devdata.Parity);
					}
				}
			}
		}

		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			// The Tag of the enclosing ComboBoxItem gives this check box's bit number.
			int numItem = Convert.ToInt32(IRIS.Helpers.VisualTreeHelpers.FindParent<ComboBoxItem>((CheckBox)sender).Tag);
			ComboBoxItem comboBoxItem1 = (ComboBoxItem)comboTest.Items[1];
			if (((CheckBox)sender).DataContext is IRIS.ModelView.IrisSopt.ViewEnabledModelView)
			{
				IRIS.ModelView.IrisSopt.ViewEnabledModelView viewEnabled = (IRIS.ModelView.IrisSopt.ViewEnabledModelView)((CheckBox)sender).DataContext;
				if (viewEnabled.ViewsEnabled == null) return;
				// A bit missing from MaskValue replaces the whole mask with that one bit, so Tag 3
				// writes 8 and drops the other bits.
				if ((viewEnabled.ViewsEnabled.MaskValue & (1 << numItem)) == 0)
					viewEnabled.ViewsEnabled.MaskValue = (uint)(1 << numItem);

				// When the mask is 0 or 1, Value is reset to 1 and item 1 is made non-manipulable;
				// otherwise it is re-enabled.
				if ((viewEnabled.ViewsEnabled.MaskValue == 1) || (viewEnabled.ViewsEnabled.MaskValue == 0))
				{
					viewEnabled.ViewsEnabled.Value = 1;

					comboBoxItem1.IsManipulationEnabled = false;
				}
				else
				{
					comboBoxItem1.IsManipulationEnabled = true;
				}
			}
			else if (((CheckBox)sender).DataContext is FastSettingsModelView)
			{
				FastSettingsModelView viewEnabled = (FastSettingsModelView)((CheckBox)sender).DataContext;
				if (viewEnabled.ViewsEnabled == null) return;
				if ((viewEnabled.ViewsEnabled.MaskValue & (1 << numItem)) == 0)
					viewEnabled.ViewsEnabled.MaskValue = (uint)(1 << numItem);

				if ((viewEnabled.ViewsEnabled.MaskValue == 1) || (viewEnabled.ViewsEnabled.MaskValue == 0))
				{
					viewEnabled.ViewsEnabled.Value = 1;

					comboBoxItem1.IsManipulationEnabled = false;
				}
				else
				{
					comboBoxItem1.IsManipulationEnabled = true;
				}
			}
		}

		private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
		{

			int numItem = Convert.ToInt32(IRIS.Helpers.VisualTreeHelpers.FindParent<ComboBoxItem>((CheckBox)sender).Tag);
			ComboBoxItem comboBoxItem1 = (ComboBoxItem)comboTest.Items[1];
			if (((CheckBox)sender).DataContext is IRIS.ModelView.IrisSopt.ViewEnabledModelView)
			{
				IRIS.ModelView.IrisSopt.ViewEnabledModelView viewEnabled = (IRIS.ModelView.IrisSopt.ViewEnabledModelView)((CheckBox)sender).DataContext;
				if (viewEnabled.ViewsEnabled == null) return;
				// Assigns the single bit again, this time only when MaskValue already contains it.
				if ((viewEnabled.ViewsEnabled.MaskValue & (1 << numItem)) > 0)
					viewEnabled.ViewsEnabled.MaskValue = (uint)(1 << numItem);

				if ((viewEnabled.ViewsEnabled.MaskValue == 1) || (viewEnabled.ViewsEnabled.MaskValue == 0))
				{
					viewEnabled.ViewsEnabled.Value = 1;

					comboBoxItem1.IsManipulationEnabled = false;
				}
				else
					comboBoxItem1.IsManipulationEnabled = true;

				// Selection is moved only when the unchecked view is the one displayed (index =
				// bit + 1).
				if ((numItem + 1) == comboTest.SelectedIndex)
				{
					bool r = false;
					// The search looks upward from the bit after the removed one, then wraps to
					// bits 1 to numItem; a set bit i selects index i + 1. For Tag 1 shown at index
					// 2 with 5 items, bits 2 and 3 are tried, then bit 1.
					for (int i = (int)(numItem + 1); i < comboTest.Items.Count - 1; i++)
					{
						if ((1 << i & viewEnabled.ViewsEnabled.Value) > 0)
						{
							comboTest.SelectedIndex = i + 1;
							r = true;
							break;
						}
					}
					if (!r)
					{
						for (int i = 1; i < (numItem + 1); i++)
						{
							if ((1 << i & viewEnabled.ViewsEnabled.Value) > 0)
							{
								comboTest.SelectedIndex = i + 1;
								r = true;
								break;
							}
						}
					}
					// If Value has no other set bit, index 1 is selected.
					if (!r)
						comboTest.SelectedIndex = 1;
				}
			}
			else if (((CheckBox)sender).DataContext is FastSettingsModelView)
			{
				FastSettingsModelView viewEnabled = (FastSettingsModelView)((CheckBox)sender).DataContext;
				if (viewEnabled.ViewsEnabled == null) return;
				if ((viewEnabled.ViewsEnabled.MaskValue & (1 << numItem)) > 0)
					viewEnabled.ViewsEnabled.MaskValue = (uint)(1 << numItem);

				if ((viewEnabled.ViewsEnabled.MaskValue == 1) || (viewEnabled.ViewsEnabled.MaskValue == 0))
				{
					viewEnabled.ViewsEnabled.Value = 1;

					comboBoxItem1.IsManipulationEnabled = false;
				}
				else
					comboBoxItem1.IsManipulationEnabled = true;

				if ((numItem + 1) == comboTest.SelectedIndex)
				{
					bool r = false;
					for (int i = (int)(numItem + 1); i < comboTest.Items.Count - 1; i++)
					{
						if ((1 << i & viewEnabled.ViewsEnabled.Value) > 0)
						{
							comboTest.SelectedIndex = i + 1;
							r = true;
							break;
						}
					}
					if (!r)
					{
						for (int i = 1; i < (numItem + 1); i++)
						{
							if ((1 << i & viewEnabled.ViewsEnabled.Value) > 0)
							{
								comboTest.SelectedIndex = i + 1;
								r = true;
								break;
							}
						}
					}
					if (!r)
						comboTest.SelectedIndex = 1;
				}
			}
		}

		private void ComboBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Repeats the Enter key device lookup on a left click.
			StackPanel st = ((ViewEnabledControlSopt)(sender as ComboBox).Parent).Parent as StackPanel;
			if (st != null)
			{
				DeviceDataModel devdata = (st.DataContext as DeviceModelView).DeviceData;
				if (Global.modbusClient.CheckDevice(devdata.PortName, devdata.AddrMb, devdata.Baudrate, devdata.StopBit, devdata.Parity))
				{
					Global.modbusClient.SetHandlePort(devdata.PortName, devdata.AddrMb, devdata.Baudrate, devdata.StopBit, devdata.Parity);
				}
			}
		}
	}
}
