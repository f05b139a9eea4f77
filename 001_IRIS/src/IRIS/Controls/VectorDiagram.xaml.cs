/*
 * Code-behind for a vector-diagram control that binds to itself, holds an array of ten Vector
 * slots and a list of ten names, and keeps a panel of label grids in step with an items list.
 * Whenever the items control's current item changes, every TextBlock in the WrapPanel grids is
 * cleared and then refilled in order from the items, every third item opening a group that can get
 * extra top spacing. It also follows the main window's state to dock the label area left or
 * bottom, and keeps combo box selections consistent with their selected index.
 */
using OxyPlot;
using OxyPlot.Axes;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DataFormats = System.Windows.DataFormats;

namespace IRIS.Controls
{
    /// <summary>
    /// Логика взаимодействия для VectorDiagram.xaml
    /// </summary>
    public partial class VectorDiagram : UserControl
    {
        /// <summary>
        /// Fixes the length of the vectors array.
        /// </summary>
        private const int VECTOR_COUNT = 10;
        public double max;

        public Vector[] Vectors
        {
            get
            {
                return vectors;
            }
            set
            {
                vectors = value;
            }
        }

        /// <summary>
        /// The Vectors property reads and writes this same field, so both give the same array; its
        /// elements are null until assigned.
        /// </summary>
        public Vector[] vectors = new Vector[VECTOR_COUNT];
        public string[] nameVectors = new string[] { "Ia", "Ib", "Ic", "Ua", "Ub", "Uc", "Uab", "Ubc", "Uac", "3u0" };

        public VectorDiagram()
        {
            this.InitializeComponent();
            this.DataContext = this;
            // Label refresh is driven only by changes of the items view's current item.
            itemsControl.Items.CurrentChanged += Items_CurrentChanged;
            // Application.Current.MainWindow must already exist when this control is constructed,
            // or this line throws.
            Application.Current.MainWindow.StateChanged += MainWindow_StateChanged;
        }

        /// <summary>
        /// При полноэкранном окне слева, в обычном снизу
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Only a sender of type MainWindow is handled; a minimized window leaves the dock side
            // unchanged.
            var window = sender as MainWindow;
            if (window != null)
            {
                if (window.WindowState == WindowState.Maximized)
                {
                    DockPanel.SetDock(WrapContent, Dock.Left);
                }
                else if (window.WindowState == WindowState.Normal)
                {
                    DockPanel.SetDock(WrapContent, Dock.Bottom);

                }

            }

        }

        /// <summary>
        /// Заполнение подписей векторов из элементов списка
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Items_CurrentChanged(object sender, EventArgs e)
        {
            int iterator = 0;

            bool u012flag = false;
            bool uflag = false;

            //сброс подписей
            foreach (Grid gr in WrapPanel.Children)
            {
                // Clears margins so group spacing from an earlier fill does not carry over.
                gr.Margin = new Thickness(0);

                foreach (TextBlock text in gr.Children)
                {
                    text.Text = null;
                    text.TextDecorations = null;
                }
            }

            // With zero or one item the labels stay cleared.
            if (itemsControl.Items.Count <= 1)
            {
                return;
            }

            foreach (Grid grid in WrapPanel.Children)
            {
                foreach (TextBlock text in grid.Children)
                {
                    // The three branches fill text the same way; only the first of each three can
                    // add group spacing.
                    if (iterator % 3 == 0)
                    {
                        text.Text = itemsControl.Items[iterator].ToString();
                        text.Foreground = new SolidColorBrush(Color.FromRgb(230, 230, 230));

                        if (text.Text == "Ua" || text.Text == "Ub" || text.Text == "Uc")
                        {
                            // The flag gives the top margin only to the first grid of the group,
                            // while "3u0" always gets it.
                            if (!u012flag)
                            {
                                grid.Margin = new Thickness(0, 10, 0, 0);
                                u012flag = true;
                            }
                        }

                        if (text.Text == "Uab" || text.Text == "Ubc" || text.Text == "Uca")
                        {
                            if (!uflag)
                            {
                                grid.Margin = new Thickness(0, 10, 0, 0);
                                uflag = true;
                            }
                        }

                        if (text.Text == "3u0")
                        {
                            grid.Margin = new Thickness(0, 10, 0, 0);
                        }
                    }
                    else if (iterator % 3 == 1)
                    {
                        text.Text = itemsControl.Items[iterator].ToString();
                        text.Foreground = new SolidColorBrush(Color.FromRgb(230, 230, 230));

                    }
                    else if (iterator % 3 == 2)
                    {
                        text.Text = itemsControl.Items[iterator].ToString();
                        text.Foreground = new SolidColorBrush(Color.FromRgb(230, 230, 230));

                    }

                    // Stops after the last item is placed, e.g. with 5 items it returns once index
                    // 4 is written and later TextBlocks stay blank.
                    if (itemsControl.Items.Count - 1 <= iterator)
                    {
                        return;
                    }

                    iterator++;
                }
            }


        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = (ComboBox)sender;

            var index = combo.SelectedIndex;

            // A null Items makes the second comparison false, so only a negative index returns
            // here.
            if (index < 0 || index >= combo.Items?.Count)
            {
                return;
            }

            // Reassigns the selection whenever SelectedItem is not the same object as the item at
            // SelectedIndex.
            if (combo.SelectedItem != combo.Items[index])
            {
                combo.SelectedItem = combo.Items[index];
            }
        }
    }
}
