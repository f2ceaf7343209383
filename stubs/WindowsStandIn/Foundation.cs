// Stand-in for Windows.Foundation (WinRT): the event handler type the Bluetooth LE watchers use.
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
