/*
 * Receives pan and pinch updates as integer coordinates and lengths. GestureEnded closes the
 * gesture sequence.
 */
namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("C8BF95E7-7A64-44D5-8C2C-6C7ADAA05084")]
    public interface IGestureObserver
    {
        void PanTriggered(int fromX, int fromY, int toX, int toY);
        void PinchTriggered(int centerX, int centerY, int startLength, int currentLength);
        void GestureEnded();
    }
}
