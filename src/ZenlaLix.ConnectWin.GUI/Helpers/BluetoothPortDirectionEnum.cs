/*
 * Bluetooth port direction as an int: Incoming is 0 and Outgoing is 1.
 */
namespace ZenlaLix.ConnectWin.GUI.Helpers
{
    public enum BluetoothPortDirectionEnum : int
    {
        Incoming = 0,
        Outgoing = 1,
    }
}
