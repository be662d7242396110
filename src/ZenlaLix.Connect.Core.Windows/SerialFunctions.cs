/*
 * Extension methods that set a SerialPort to 8 data bits, one stop bit and no handshaking, and
 * close it only when it is open.
 */
using System.IO.Ports;

namespace ZenlaLix.Connect.Core.Windows
{
    public static class SerialFunctions
    {
        public static void CloseSerialPort(this SerialPort serialPort)
        {
            // Null or already closed ports are skipped, so this can be called repeatedly.
            if (serialPort != null && serialPort.IsOpen)
            {
                serialPort.Close();
            }
        }

        public static void SetUp(this SerialPort serialPort, string comPort, int baudRate, Parity parity)
        {
            serialPort.PortName = comPort;
            serialPort.BaudRate = baudRate;
            serialPort.Parity = parity;
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;
            serialPort.Handshake = Handshake.None;
            // COMReader replaces these defaults with the device's own timeouts when a read starts.
            serialPort.ReadTimeout = 5000;       // 5 seconds
            serialPort.WriteTimeout = 5000;      // 5 seconds
        }
    }
}
