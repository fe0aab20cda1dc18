/*
 * Names received-message kinds numbered 0 to 4 and 6, plus a handler delegate taking
 * ReceivedReturnEventArgs.
 */
namespace com.solnobex.BI
{
    public enum ReceivedAcion
    {
        ReceivedConnected,
        ReceivedOrder,
        ReceivedReply,
        ReceivedErrorReply,
        ReceivedMatchReply,
        ReceivedDeleteReply = 6,
    }

    public delegate void ReceivedReturnEventHandler(ReceivedReturnEventArgs e);
}
