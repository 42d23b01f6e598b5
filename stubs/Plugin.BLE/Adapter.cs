// Stand-in for Plugin.BLE (Bluetooth LE), written for this project: the phone's Bluetooth
// adapter, which scans for and connects to the peripherals of the devices file (see
// Peripherals.cs). Events are raised on a background thread, as the plugin does on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    internal class BluetoothLE : IBluetoothLE
    {
        /// <summary>
        /// State is fixed at On in this stub, whereas the plugin reports the phone's actual
        /// Bluetooth state.
        /// </summary>
        public BluetoothState State => BluetoothState.On;

        public IAdapter Adapter { get; } = new BluetoothAdapter();
    }

    internal class BluetoothAdapter : IAdapter
    {
        readonly object sync = new object();
        readonly List<IDevice> connected = new List<IDevice>();
        CancellationTokenSource scan;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        public event EventHandler<DeviceEventArgs> DeviceConnected;

        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning
        {
            get
            {
                lock (sync)
                {
                    return scan != null;
                }
            }
        }

        /// <summary>
        /// ScanMode is stored but has no effect on the stub's scan, unlike the plugin, which passes
        /// it to the platform scanner.
        /// </summary>
        public ScanMode ScanMode { get; set; } = ScanMode.LowPower;

        /// <summary>
        /// The plugin's default scan timeout is 10 seconds; this stub starts at 3000 ms.
        /// </summary>
        public int ScanTimeout { get; set; } = 3000;

        public IReadOnlyList<IDevice> ConnectedDevices
        {
            get
            {
                lock (sync)
                {
                    return connected.ToList();
                }
            }
        }

        // Discovers every peripheral, then ends at the scan timeout (raising ScanTimeoutElapsed)
        // or when stopped. The task completes when the scan ends. A call during a scan does nothing.
        public async Task StartScanningForDevicesAsync()
        {
            var peripherals = DevicesFile.Load();
            CancellationTokenSource thisScan;
            lock (sync)
            {
                if (scan != null)
                {
                    return;
                }
                thisScan = scan = new CancellationTokenSource();
            }
            var timeout = ScanTimeout;
            await Task.Run(async () =>
            {
                foreach (var peripheral in peripherals)
                {
                    if (thisScan.IsCancellationRequested)
                    {
                        return;
                    }
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs(peripheral));
                }
                try
                {
                    await Task.Delay(timeout, thisScan.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                lock (sync)
                {
                    if (scan != thisScan)
                    {
                        return;
                    }
                    scan = null;
                }
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            });
        }

        public Task StopScanningForDevicesAsync()
        {
            lock (sync)
            {
                scan?.Cancel();
                scan = null;
            }
            return Task.CompletedTask;
        }

        // Connecting a device that is already connected does nothing.
        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            // The stub ignores connectParameters and checks the token only here, and unlike the
            // plugin it has no ArgumentNullException for a null device.
            cancellationToken.ThrowIfCancellationRequested();
            lock (sync)
            {
                if (connected.Any(d => d.Id == device.Id))
                {
                    return;
                }
                connected.Add(device);
            }
            await Task.Run(() => DeviceConnected?.Invoke(this, new DeviceEventArgs(device)));
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var device = DevicesFile.Load().FirstOrDefault(p => p.Id == deviceGuid);
            if (device == null)
            {
                throw new DeviceConnectionException("Device " + deviceGuid + " is not in reach.");
            }
            await ConnectToDeviceAsync(device, connectParameters, cancellationToken);
            return ConnectedDevices.First(d => d.Id == deviceGuid);
        }

        // Disconnecting a device that is not connected does nothing.
        public async Task DisconnectDeviceAsync(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            IDevice disconnected;
            lock (sync)
            {
                disconnected = connected.FirstOrDefault(d => d.Id == device.Id);
                if (disconnected == null)
                {
                    return;
                }
                connected.Remove(disconnected);
            }
            ((Peripheral)disconnected).StopUpdates();
            await Task.Run(() => DeviceDisconnected?.Invoke(this, new DeviceEventArgs(disconnected)));
        }
    }
}
