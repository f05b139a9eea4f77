/*
 * Keeps an int Value and the text in step both ways: text that parses sets Value, and a Value set
 * from a binding rewrites the text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IRIS.Controls
{
    /// <summary>
    /// Text box for a whole number; Value follows the text and keeps its last number while the
    /// text is not one.
    /// </summary>
    public class NumericBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int), typeof(NumericBox),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public NumericBox()
        {
            Text = "0";
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumericBox)d;
            // Writes only when the text differs, so a Value just taken from the text does not
            // reset what was typed.
            if (box.Text != e.NewValue.ToString())
                box.Text = e.NewValue.ToString();
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            foreach (char c in e.Text)
            {
                // One non-digit refuses the whole typed input, so a minus sign cannot be typed.
                if (!char.IsDigit(c))
                {
                    e.Handled = true;
                    return;
                }
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Empty text, or "99999999999" (above int.MaxValue), fails to parse, and Value keeps
            // its last number.
            if (int.TryParse(Text, out int val))
                Value = val;
        }
    }
}
