/*
 * Code-behind for a XAML user control that only loads its markup through InitializeComponent and
 * adds no behaviour of its own.
 */
using System.Runtime.Remoting.Channels;
using System.Windows;
using System.Windows.Controls;

namespace IRIS.Controls
{
    /// <summary>
    /// Логика взаимодействия для ShakalUserControl.xaml
    /// </summary>
    public partial class ShakalUserControl : UserControl
    {
        public ShakalUserControl()
        {
            InitializeComponent();
        }
    }
}
