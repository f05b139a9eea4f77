using System.Windows;

namespace Compositor.Windows;

/// <summary>
/// App.xaml 的交互逻辑
/// </summary>
public partial class App;
