using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

namespace IRIS.Controls
{
    /// <summary>
    /// Text box for an IPv4 address. Value is the address packed with its first byte lowest (the
    /// form MyIpAddr reads); it keeps its last address while the text is not one.
    /// </summary>
    public class IpTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int), typeof(IpTextBox),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public IpTextBox()
        {
            Text = new MyIpAddr(0, 0).IpStr;
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (IpTextBox)d;
            string text = new MyIpAddr((int)e.NewValue, 0).IpStr;
            if (box.Text != text)
                box.Text = text;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (Text.Split('.').Length == 4 && IPAddress.TryParse(Text, out IPAddress addr)
                && addr.AddressFamily == AddressFamily.InterNetwork)
            {
                byte[] b = addr.GetAddressBytes();
                Value = b[0] | b[1] << 8 | b[2] << 16 | b[3] << 24;
            }
        }
    }
}
