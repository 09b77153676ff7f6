/*
 * Contract for a window that shows a busy state with a message.
 */
namespace TeltaDex.Interface
{
    public interface IBusyIndicatorWindow
    {
        string BusyMessage { get; set; }
        bool IsBusy { get; set; }
    }
}
