/*
 * Exposes a percentage for binding. The indicator counts as visible for any value except 0 and
 * 100, and setting Percent notifies both properties.
 */
namespace IRIS.Model
{
	class ProgressModel : Notifier
	{
		private int percent_;
		public int Percent
		{
			get
			{
				return percent_;
			}
			set
			{
				percent_ = value;
				NotifyPropertyChangedNew("Percent");
				NotifyPropertyChangedNew("IsVisibleProgress");
			}
		}
		public bool IsVisibleProgress
		{
			get
			{
				return !(percent_ == 0 || percent_ == 100);
			}
			set
			{
				NotifyPropertyChangedNew("IsVisibleProgress");
			}
		}
	}
}
