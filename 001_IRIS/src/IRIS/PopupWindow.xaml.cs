using System;
using System.Windows;

namespace IRIS
{
    /// <summary>
    /// Interaction logic for PopupWindow.xaml
    /// </summary>
    public partial class PopupWindow : Window
    {
        /// <summary>
        /// Контсруктор
        /// </summary>
        /// <param name="text"></param>
        public PopupWindow(String text = "")
        {
            InitializeComponent();
            DescriptionLabel.Content = text;

            // Owned by the main window so CenterOwner places it over that window.
            Owner = System.Windows.Application.Current.MainWindow;
        }
    }
}
