using System.Windows;
using System.Windows.Controls;

namespace IRIS.Controls
{
    /// <summary>
    /// Логика взаимодействия для BallPulseDouble.xaml
    /// </summary>
    public partial class BallPulseDouble : UserControl
    {
        /// <summary>
        /// Visual-only busy indicator; it has no logic beyond its markup.
        /// </summary>
        public BallPulseDouble()
        {
            InitializeComponent();
        }
    }
}
