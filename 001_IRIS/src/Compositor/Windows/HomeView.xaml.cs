/*
 * The home screen lists recent paths and open editor sessions, and hands every user choice to its
 * host through events instead of acting on it. The host calls Refresh to fill both lists and
 * switch the empty-state panels, and ShowStatus to show or hide a message line. Button handlers
 * read each button's Tag to learn which session, path or action string was picked. Dropped files
 * raise the same FilesRequested event as recent entries do, and SizeChanged rearranges the cards
 * at two width thresholds.
 */
using System.IO;
using System.Windows;
using Compositor.Imaging.Layers;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace Compositor.Windows;

public partial class HomeView : UserControl
{
    /// <summary>
    /// Each event is raised with ?.Invoke, so nothing happens when no host has subscribed.
    /// </summary>
    public event Action? NewRequested;
    public event Action? OpenRequested;
    public event Action? ProjectRequested;
    public event Action? ResumeRequested;
    public event Action<string[]>? FilesRequested;
    public event Action<EditorSession>? DocumentRequested;
    public event Action<string>? ActionRequested;
    public HomeView()
    {
        InitializeComponent();
    }

    public void Refresh(IEnumerable<string> recent, IEnumerable<EditorSession> documents)
    {
        // The input is copied to an array so its Length can be read for the empty check below
        // without enumerating the source twice.
        var paths = recent.ToArray();
        RecentFiles.ItemsSource = paths.Select(path => new RecentEntry(
            Path.GetFileNameWithoutExtension(path),
            path,
            Path.GetDirectoryName(path) ?? "",
            !File.Exists(path) && !Directory.Exists(path) ? "文件已移动或删除" : path.EndsWith(".comp", StringComparison.OrdinalIgnoreCase) ? "图层工程" : Path.GetExtension(path).TrimStart('.').ToUpperInvariant() + " 图片"));
        EmptyRecent.Visibility = paths.Length == 0 ? Visibility.Visible : Visibility.Collapsed;

        var open = documents.ToArray();
        // A 1920 by 1080 document with unsaved edits reads "1920 × 1080" followed by the unsaved
        // marker.
        OpenDocuments.ItemsSource = open.Select(session => new DocumentEntry(session.Title, $"{session.Document.Manifest.Width} × {session.Document.Manifest.Height}" + (session.Document.IsDirty ? " · 未保存" : " · 已保存"), session));
        OpenSection.Visibility = open.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        ResumeButton.Visibility = open.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        EmptyOpen.Visibility = open.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        ResumeRailButton.IsEnabled = open.Length != 0;
    }

    public void ShowStatus(string message)
    {
        StatusText.Text = message;
        StatusText.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
    }

    private void New_Click(object sender, RoutedEventArgs e) => NewRequested?.Invoke();
    private void Open_Click(object sender, RoutedEventArgs e) => OpenRequested?.Invoke();
    private void Project_Click(object sender, RoutedEventArgs e) => ProjectRequested?.Invoke();
    private void Resume_Click(object sender, RoutedEventArgs e) => ResumeRequested?.Invoke();
    private void Document_Click(object sender, RoutedEventArgs e)
    {
        // The pattern only matches a Button whose Tag holds the expected type, so any other sender
        // raises no event.
        if (sender is Button { Tag: EditorSession session }) DocumentRequested?.Invoke(session);
    }
    private void Recent_Click(object sender, RoutedEventArgs e)
    {
        // The single path is wrapped in an array so recent entries and dropped files share one
        // handler on the host.
        if (sender is Button { Tag: string path }) FilesRequested?.Invoke(new[] { path });
    }
    private void Action_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string action }) ActionRequested?.Invoke(action);
    }
    private void Top_Click(object sender, RoutedEventArgs e) => HomeScroll.ScrollToTop();
    private void Recent_ClickScroll(object sender, RoutedEventArgs e) => RecentCard.BringIntoView();
    private void Help_Click(object sender, RoutedEventArgs e) => ShowStatus("拖入照片或点击“打开图片”开始编辑。工具卡片可直接打开调整窗口；参数变化会实时预览。编辑器中的主页按钮可返回这里，保留当前作品与撤销记录。Ctrl+O 打开图片，Ctrl+Shift+O 打开工程。");
    private void Home_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // At 1200 pixels wide, both flags are false. The rail stays hidden, but the star-sized
        // columns and three tool columns stay in place.
        bool wide = ActualWidth >= 1250, narrow = ActualWidth < 1130;
        NavigationPanel.Visibility = wide ? Visibility.Visible : Visibility.Collapsed;
        NavigationColumn.Width = new GridLength(wide ? 188 : 0);
        CardsGrid.ColumnDefinitions[0].Width = narrow ? new GridLength(210) : new GridLength(1, GridUnitType.Star);
        CardsGrid.ColumnDefinitions[1].Width = new GridLength(3, GridUnitType.Star);
        ToolCards.Columns = narrow ? 2 : 3;
        // In narrow mode the quick card takes one row, and the library moves to column 0 across
        // both columns, so it stacks below.
        Grid.SetRowSpan(QuickCard, narrow ? 1 : 2);
        Grid.SetColumn(LibraryGrid, narrow ? 0 : 1);
        Grid.SetColumnSpan(LibraryGrid, narrow ? 2 : 1);
        QuickCard.Margin = new Thickness(0, 0, 14, narrow ? 14 : 0);
    }
    private void Highlight(bool active) => DropHighlight.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
    private void Files_DragOver(object sender, DragEventArgs e)
    {
        bool files = e.Data.GetDataPresent(DataFormats.FileDrop);
        // Copy is offered only for a file list. Marking the event handled stops it from going on
        // to other elements.
        e.Effects = files ? DragDropEffects.Copy : DragDropEffects.None; Highlight(files); e.Handled = true;
    }
    private void Files_DragLeave(object sender, DragEventArgs e) => Highlight(false);
    private void Files_Drop(object sender, DragEventArgs e)
    {
        // The highlight is cleared before the data check, so it goes away even when the payload is
        // not a string array.
        Highlight(false); e.Handled = true;
        if (e.Data.GetData(DataFormats.FileDrop) is string[] files) FilesRequested?.Invoke(files);
    }

    public sealed record RecentEntry(string Title, string Path, string Location, string Description);
    public sealed record DocumentEntry(string Title, string Description, EditorSession Session);
}
