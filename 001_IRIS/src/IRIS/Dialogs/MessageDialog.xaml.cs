/*
 * Page that shows a message under a header, with an optional repeat button. GetResult blocks in a
 * nested dispatcher frame until a button ends it, returning true for SelectDevice_Click and false
 * for the repeat button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace IRIS.Dialogs
{
    public partial class MessageDialog : Page
    {
        public string Text { get; private set; }
        DispatcherFrame frame = new DispatcherFrame();
        /// <summary>
        /// Stays false unless SelectDevice_Click runs, which also makes false the repeat button's
        /// result.
        /// </summary>
        bool res = false;
        public MessageDialog(string message, bool isBtRepeat = false, string headerText = "Предупреждение")
        {
            InitializeComponent();
            // The repeat button is hidden, not collapsed, so it keeps its space in the layout.
            BT_Repeat.Visibility = isBtRepeat? Visibility.Visible : Visibility.Hidden;
            Text = message;
            TextMes.Text = Text;
            HeaderText.Text = headerText;
        }

        void SelectDevice_Click(object sender, RoutedEventArgs e)
        {
            res = true;
            frame.Continue = false;
        }

        public bool GetResult()
        {
            Dispatcher.PushFrame(frame);
            return res;
        }

        private void BT_Repeat_Click(object sender, RoutedEventArgs e)
        {
            res = false;
            frame.Continue = false;
        }
    }
}
