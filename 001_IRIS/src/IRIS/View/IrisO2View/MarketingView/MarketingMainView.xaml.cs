/*
 * Shows one of four marketing panels at a time and lets the user step between them. The
 * constructor fills the view model's panel list, and the arrow buttons move its index forward or
 * back. On each load a random panel is picked.
 */
using IRIS.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IRIS.View.IrisO2View.MarketingView
{
  /// <summary>
  /// Логика взаимодействия для MarketingMainView.xaml
  /// </summary>
  public partial class MarketingMainView : UserControl
  {

    private ModelViewMarketing modelView;

    public MarketingMainView()
    {
      InitializeComponent();


      // After InitializeComponent the DataContext must already be a ModelViewMarketing. Any other
      // type makes the cast throw, and a null makes the next line throw.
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
      Random rnd = new Random();
      // The upper bound of Next is exclusive, so with the four panels added above the result is 0
      // to 3.
      modelView.CurIdx = rnd.Next(0, modelView.listUserControls.Count);
    }
  }
}
