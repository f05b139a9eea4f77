// Stands in for Windows.Foundation.TypedEventHandler (WinRT).
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
