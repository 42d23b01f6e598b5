// Stand-in for Plugin.BLE (Bluetooth LE), written for this project: the connection options, the
// connection error, and the extensions namespace that the app imports.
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

namespace Plugin.BLE.Abstractions.Extensions
{
    // Nothing of this namespace is used; the app only imports it.
    internal static class Extensions
    {
    }
}
