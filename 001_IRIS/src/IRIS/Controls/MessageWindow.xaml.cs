/*
 * A modal message box with three modes: plain OK/close, OK with a reconnect button, or yes/no.
 * Each mode is opened by a static helper that makes the main window the owner and turns the dialog
 * result into a return value.
 */
using System.Windows;
using System.Windows.Input;

namespace IRIS.Controls;

public partial class MessageWindow : Window
{
    public MessageWindow(string message, string Header = "Предупреждение", bool IsDisconnect = false, bool IsYesNo = false)
    {
        InitializeComponent();
        TB_Message.Text = message;
        HeaderWindow.Text = Header;

        // Yes/no mode returns early, so the disconnect settings below are skipped even when
        // IsDisconnect is also true.
        if (IsYesNo)
        {
            GridRepeatOk.Visibility = Visibility.Collapsed;
            GridYesNo.Visibility = Visibility.Visible;
            return;
        }
        if (IsDisconnect)
        {
            RepeatConnect.Visibility = Visibility.Visible;
            BT_Ok.Content = "Прервать";
        }
        GridYesNo.Visibility = Visibility.Collapsed;
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    { Close_Click(); }
    /// <summary>
    /// Enter confirms with a true result and Escape cancels with false, matching the OK and close
    /// buttons.
    /// </summary>
    private void clickKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
            Ok_Click();

        if (e.Key == Key.Escape)
            Close_Click();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    { Ok_Click(); }

    private void Close_Click()
    {
        this.DialogResult = false;
        this.Close();
    }

    private void Ok_Click()
    {
        this.DialogResult = true;
        this.Close();
    }

    /// <summary>
    /// Returns "Cancel" when the dialog closed with false or with no result (null is treated as
    /// false), and an empty string after OK.
    /// </summary>
    public static string ShowDialogMessage(string message, string header = "Предупреждение")
    {
        bool? result = false;
        MessageWindow window = new MessageWindow(message, header);
        window.Owner = App.Current.MainWindow;
        result = window.ShowDialog();
        if (result == null) result = false;
        if (result == false)
            return "Cancel";
        return "";
    }

    public static bool ShowDialogMessageYesNo(string message, string header = "Предупреждение")
    {
        bool? result = false;
        MessageWindow window = new MessageWindow(message, header, IsYesNo: true);
        window.Owner = App.Current.MainWindow;
        result = window.ShowDialog();
        if (result == null) result = false;
        return (bool)result;
    }

    public static bool ShowDialogMessageDisconnect(string message, string header = "Предупреждение")
    {
        bool? result = false;
        MessageWindow window = new MessageWindow(message, header, IsDisconnect: true);
        window.Owner = App.Current.MainWindow;
        result = window.ShowDialog();
        if (result == null) result = false;
        if (result == false)
            return false;
        return true;
    }

    /// <summary>
    /// The reconnect button closes with a false result, so ShowDialogMessageDisconnect returns
    /// false for it just as for the close button. Only OK gives true.
    /// </summary>
    private void RepeeatConnect_Click(object sender, RoutedEventArgs e)
    {
        Close_Click();
    }
}
