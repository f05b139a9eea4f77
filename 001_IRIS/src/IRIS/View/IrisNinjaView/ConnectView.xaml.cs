/*
 * Code-behind for a settings view. It binds to the NinjaConnect_ModelView found in DataContext and
 * runs that model's UpdateCurrentModel on a background task while the control is visible. Button,
 * combo box and checkbox events go to the model or to the memory map of the shared
 * Global.modbusClient. Each handler that changes device state first calls modelView.checkedPass
 * and returns when it gives false. The apply handlers clear the model's IsNeedApplySettings flag,
 * and the IP save handler copies the DHCP-reported address into the static address settings.
 */
using IRIS.ModelView.IrisNinja;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using IRIS.Model;
using Modbus.ModbusClientNS;
using NLog;
using IRIS.View.IrisNinjaView;
using Modbus.MemoryMap;

namespace IRIS.View.IrisNinjaView
{
    /// <summary>
    /// Interaction logic for ConnectView.xaml
    /// </summary>
    public partial class ConnectView : UserControl
    {
        /// <summary>
        /// Read from DataContext in the constructor, so the XAML must supply a
        /// NinjaConnect_ModelView there; the model then holds a back-reference to this control.
        /// </summary>
        private NinjaConnect_ModelView modelView;

        private Task UpdateDataTask_;
        /// <summary>
        /// A new source is created on every show, and hiding cancels the latest one, which is how
        /// the polling task is told to stop.
        /// </summary>
        private CancellationTokenSource UpdateDataTask_CancelSource;

        public ConnectView()
        {
            this.InitializeComponent();
            this.modelView = (NinjaConnect_ModelView)this.DataContext;
            
            
            this.modelView.userControl = this;
            // Each show starts a new update task. Each hide only cancels it and does not wait, so
            // a show that comes soon after a hide starts a second task without waiting for the
            // first.
            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue==true)
                {
                    UpdateDataTask_CancelSource = new CancellationTokenSource();
                    UpdateDataTask_ = new Task(() => this.modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token));
                    UpdateDataTask_.Start();
                }
                else
                {
                    // Skips the cancel when no task has been started yet.
                    if (UpdateDataTask_ != null)
                    {
                        UpdateDataTask_CancelSource.Cancel();
                    }
                }
            };
        }
        private void applyIec101_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the password check or from ApplyUsts is caught and dropped, so a
            // failed apply reports nothing and leaves IsNeedApplySettings as it was.
            try { 
                if(modelView.checkedPass() == false)
                {
                    return;
                }
                // The pending-apply flag is cleared only when the device takes the apply.
                if ((Global.modbusClient.GetMemMap()).ApplyUsts())
                    modelView.IsNeedApplySettings = false;
            } catch { 
            }
        }
        /// <summary>
        /// Keeps the selected index consistent with SelectedValue. If the item at the current index
        /// does not end with the value's text, the first item whose text ends with it is selected
        /// instead. With value "B" and the index on an item reading "A", an item reading "x B"
        /// would be chosen. Setting SelectedIndex raises this handler again, and that call finds a
        /// match and stops.
        /// </summary>
        private void ComboBox_SelectionChanged_5(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int index = cb.SelectedIndex;
            string _value = (string)cb.SelectedValue;
            // With no selection or a null value, the box is left alone.
            if(index<0 || _value == null)
            {
                return;
            }
            if (!cb.Items[index].ToString().EndsWith(_value))
            {
                for (int i = 0; i < cb.Items.Count; i++)
                {
                    if (cb.Items[i].ToString().EndsWith(_value)) {
                        cb.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Enter moves keyboard focus to the next control in tab order, so a text entry can be
        /// confirmed without the mouse.
        /// </summary>
        private void TB_EnterKeyDown( object sender, KeyEventArgs e )
        {
            if (e.Key == Key.Return)
            {
                var element = e.OriginalSource as Control;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
        /// <summary>
        /// On a left press, and only after the password check, this clears output 0 in the memory
        /// map. It runs in the preview phase, before the button's own click handling.
        /// </summary>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (modelView.checkedPass() == false)
                {
                    return;
                }
                Global.modbusClient.GetMemMap().SetDo(0, false);
            }
        }
        /// <summary>
        /// Writes the checkbox's bit to pPoFlagsDo only while the mask has that bit clear. The
        /// value written is the single bit: NumBitPo 3 gives 1 &lt;&lt; 3 = 8.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            M4_PoSign po = (M4_PoSign)((CheckBox)sender).DataContext;
            if ((po.pPoFlagsDo.MaskValue & (1 << po.NumBitPo)) == 0)
            {
                po.pPoFlagsDo.MaskValue = (uint)(1 << po.NumBitPo);
            }
        }
        /// <summary>
        /// Writes the same single-bit value as CheckBox_Checked, but only while the bit is set, so
        /// each handler acts only on a change of state.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            M4_PoSign po = (M4_PoSign)((CheckBox)sender).DataContext;
            if ((po.pPoFlagsDo.MaskValue & (1 << po.NumBitPo)) > 0)
            {
                po.pPoFlagsDo.MaskValue = (uint)(1 << po.NumBitPo);
            }
        }

        /// <summary>
        /// When SelectedItem and the item at SelectedIndex differ by reference, SelectedItem is
        /// reassigned to the list's own item object.
        /// </summary>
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
        /// Unlike the IEC apply, this clears IsNeedApplySettings before sending and without
        /// checking a result. Exceptions from ApplyEthernetSettings are not caught here.
        /// </summary>
        private void applyEth_Click(object sender, RoutedEventArgs e)
        {
            // Apply send here
            if (modelView.checkedPass() == false)
            {
                return;
            }
            modelView.IsNeedApplySettings = false;
            Global.modbusClient.GetMemMap().ApplyEthernetSettings();
        }
        /// <summary>
        /// Writes an embedded ICD resource to a file the user picks, with IrisO.icd as the default
        /// name. Cancelling the dialog writes nothing, and an existing file is overwritten.
        /// </summary>
        private void Save61850icd_Click(object sender, RoutedEventArgs e)
        {
            var saveDlg = new Microsoft.Win32.SaveFileDialog();
            saveDlg.Filter = "ICD (*.icd)|*.icd|All files (*.*)|*.*";
            saveDlg.FileName = "IrisO.icd";
            if (saveDlg.ShowDialog() == true)
            {
                File.WriteAllBytes(saveDlg.FileName, IRISResourcesLibrary.Resources.Resource1.IrisO);
            }
        }
        /// <summary>
        /// Copies the current DHCP address, mask and gateway into the static eth0 settings and sets
        /// netd_ipset_flag_uint8 to false. This changes only the model's settings; no apply method
        /// is called here.
        /// </summary>
        private void SaveIpParams_Click(object sender, RoutedEventArgs e)
        {
            if (modelView.checkedPass() == false)
            {
                return;
            }
            modelView.Settings[MemoryMapDevice.IrisNinjaIdUst.eth0_ip_addr_static_uint32].StringActualValue = modelView.DHCP_ip.ToString();
            modelView.Settings[MemoryMapDevice.IrisNinjaIdUst.eth0_ip_addr_mask_uint32].StringActualValue = modelView.DHCP_mask.ToString();
            modelView.Settings[MemoryMapDevice.IrisNinjaIdUst.eth0_ip_addr_gateway_uint32].StringActualValue = modelView.DHCP_gw.ToString();
            modelView.Settings[MemoryMapDevice.IrisNinjaIdUst.netd_ipset_flag_uint8].ActualValue = false;
        }
    }
}
