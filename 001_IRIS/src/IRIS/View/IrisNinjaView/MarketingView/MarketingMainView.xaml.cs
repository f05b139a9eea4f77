/*
 * Keeps a ring of four marketing user controls and exposes the current one for binding.
 * ModelViewMarketing holds the list and an index, and each index change also announces
 * SelectUserControl so that the bound view refreshes. MarketingMainView fills the list, wires the
 * Dec and Inc buttons to the wrapping steps, and picks a random start on Loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace IRIS.View.IrisNinjaView.MarketingView
{
    public class ModelViewMarketing : IRIS.Model.Notifier
    {
        public ObservableCollection<UserControl> listUserControls = new ObservableCollection<UserControl>();

        /// <summary>
        /// Starts at 1, so the second control is shown until Loaded picks a random index.
        /// </summary>
        private int CurIdx_ = 1;
        public int CurIdx
        {
            get
            {
                return CurIdx_;
            }
            set
            {
                CurIdx_ = value;
                NotifyPropertyChangedNew("CurIdx");
                NotifyPropertyChangedNew("SelectUserControl");
            }
        }
        public UserControl SelectUserControl
        {
            get
            {
                if (listUserControls.Count == 0)
                    return null;
                return listUserControls[CurIdx];
            }
            set
            {
                // The assigned value is ignored; setting only re-raises the notification, because
                // the shown control always follows CurIdx.
                NotifyPropertyChangedNew("SelectUserControl");
            }
        }

        public void IncIdx()
        {
            // Wraps forward: with four controls, 3 becomes (3+1)%4 = 0. The list must not be
            // empty, because its count is the divisor.
            CurIdx = (CurIdx + 1) % listUserControls.Count;
        }

        public void DecIdx()
        {
            // Adds the count before subtracting so the operand stays non-negative: with four
            // controls, 0 becomes (4+0-1)%4 = 3.
            CurIdx = ((listUserControls.Count + CurIdx) - 1) % listUserControls.Count;
        }
    }



    public partial class MarketingMainView : UserControl
    {
        ModelViewMarketing modelView;
        public MarketingMainView()
        {
            InitializeComponent();
            modelView = (ModelViewMarketing)DataContext;
            modelView.listUserControls.Add(new MarketingIrisView());
            modelView.listUserControls.Add(new MarketingKaktusView());
            modelView.listUserControls.Add(new MarketingRepeiView());
            modelView.listUserControls.Add(new MarketingLimePlusView());
        }

        private void Dec_Click(object sender, RoutedEventArgs e)
        {
            modelView.DecIdx();
        }

        private void Inc_Click(object sender, RoutedEventArgs e)
        {
            modelView.IncIdx();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Random random = new Random();
            // Next excludes its upper bound, so the result is a valid index from 0 to count-1.
            modelView.CurIdx = random.Next(0, modelView.listUserControls.Count);
        }
    }
}
