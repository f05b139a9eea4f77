/*
 * Holds a bit index; setting BitIndex raises no change notification.
 */
namespace IRIS.Model
{
	class ViewsEnabled : Notifier
	{
		public int bitIndex_;
		public int BitIndex
		{
			get
			{
				return bitIndex_;
			}
			set
			{
				bitIndex_ = value;
			}
		}
	}
}
