/*
 * Static view whose only behavior is a button that opens a web page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace IRIS.View.IrisNinjaView.MarketingView
{
	/// <summary>
	/// Логика взаимодействия для MarketingRepeiView.xaml
	/// </summary>
	public partial class MarketingRepeiView : UserControl
	{
		#region Constructors
		public MarketingRepeiView(){	this.InitializeComponent();}
		#endregion
		/// <summary>
		/// Process.Start receives a URL, so the system's registered handler opens it.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e) { System.Diagnostics.Process.Start("http://www.vendor.example/repey"); }
	}
}
