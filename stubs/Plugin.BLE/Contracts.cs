// Stand-in for Plugin.BLE (Bluetooth LE), written for this project: the interfaces the app uses,
// in the plugin's 2.x shapes.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    /// <summary>
    /// The plugin's BluetoothState also has Unavailable, Unauthorized, TurningOn and TurningOff,
    /// which this stub's enum lacks.
    /// </summary>
    public enum BluetoothState
    {
        Unknown,
        On,
        Off
    }

    /// <summary>
    /// The plugin's ScanMode also has Passive, absent here.
    /// </summary>
    public enum ScanMode
    {
        LowPower,
        Balanced,
        LowLatency
    }

    public interface IBluetoothLE
    {
        BluetoothState State { get; }

        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;

        event EventHandler<DeviceEventArgs> DeviceConnected;

        event EventHandler<DeviceEventArgs> DeviceDisconnected;

        event EventHandler ScanTimeoutElapsed;

        bool IsScanning { get; }

        ScanMode ScanMode { get; set; }

        // Milliseconds a scan runs before ScanTimeoutElapsed.
        int ScanTimeout { get; set; }

        IReadOnlyList<IDevice> ConnectedDevices { get; }

        Task StartScanningForDevicesAsync();

        Task StopScanningForDevicesAsync();

        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);

        Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);

        Task DisconnectDeviceAsync(IDevice device);
    }

    /// <summary>
    /// The plugin's IDevice also exposes members such as State and Rssi that this stub leaves out.
    /// </summary>
    public interface IDevice
    {
        Guid Id { get; }

        string Name { get; }

        // Null when the device has no such service.
        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);
    }

    public interface IService
    {
        // Null when the service has no such characteristic.
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);

        Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
    }

    public interface ICharacteristic
    {
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        byte[] Value { get; }

        bool CanUpdate { get; }

        Task<byte[]> ReadAsync(CancellationToken cancellationToken = default);

        Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default);

        Task StartUpdatesAsync(CancellationToken cancellationToken = default);

        Task StopUpdatesAsync(CancellationToken cancellationToken = default);
    }
}
