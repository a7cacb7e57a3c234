// Stand-in for the serial event thread that .NET Framework runs on Windows and Mono does not:
// Mono never raises SerialPort.DataReceived. A background thread raises it on UpgradeForm's open
// port whenever bytes wait, through SerialPort's own internal OnDataReceived.
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace BeaconConfig
{
    public static class SerialEvents
    {
        public static void Start()
        {
            Thread watcher = new Thread(Watch);
            watcher.IsBackground = true;
            watcher.Start();
        }

        private static void Watch()
        {
            FieldInfo portField = typeof(UpgradeForm).GetField("Port", BindingFlags.NonPublic | BindingFlags.Static);
            MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance,
                                                            null, new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
            object chars = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
                                                    null, new object[] { SerialData.Chars }, null);

            while (true)
            {
                try
                {
                    SerialPort port = (SerialPort)portField.GetValue(null);
                    if (port != null && port.IsOpen && port.BytesToRead > 0)
                        raise.Invoke(port, new object[] { chars });
                }
                catch (Exception)
                {
                    // The port or its form was closed between the check and the call.
                }
                Thread.Sleep(10);
            }
        }
    }
}
