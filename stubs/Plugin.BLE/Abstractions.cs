// Stand-in for Plugin.BLE (Bluetooth LE), written for this project: the connection options and the
// connection error.
using System;

namespace Plugin.BLE.Abstractions
{
    // The app passes default options only.
    public struct ConnectParameters
    {
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message)
            : base(message)
        {
        }
    }
}
