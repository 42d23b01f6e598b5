// Stand-in for Plugin.BLE (Bluetooth LE), written for this project: the Bluetooth peripherals
// around the phone. They are read from the JSON file that the environment variable
// TOUCHPOINT_BLE_DEVICES names, each time a scan starts or a known device is connected; when the
// variable is not set there are none. The file is a list of devices:
//
// [
//   {
//     "name": "A&D_UA-651BLE",                          the advertised name
//     "id": "5f0c1a52-3e0b-4d7e-9a43-0d1f2b3c4d5e",     the device's Guid
//     "services": [
//       {
//         "uuid": "00001810-0000-1000-8000-00805f9b34fb",
//         "characteristics": [
//           {
//             "uuid": "00002a08-0000-1000-8000-00805f9b34fb",
//             "value": "{now}"                           optional: the hex bytes ReadAsync gives
//           },
//           {
//             "uuid": "00002a35-0000-1000-8000-00805f9b34fb",
//             "notify": true,                            optional: it notifies (also true when
//                                                        it has frames)
//             "frames": [ "0678005000 5f00 {now} 4800" ] optional: hex notifications that
//                                                        StartUpdatesAsync plays in order,
//                                                        200 ms apart
//             "repeat": 1                                optional: how many times the frames
//                                                        are played (default 1)
//           }
//         ]
//       }
//     ]
//   }
// ]
//
// In a value or a frame, spaces are ignored and {now} stands for the current local time as 7
// bytes: year (low byte, high byte), month, day, hour, minute, second. Writes succeed and are
// shown on standard output. Events come on a background thread, as on the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    internal static class DevicesFile
    {
        public static List<Peripheral> Load()
        {
            var path = Environment.GetEnvironmentVariable("TOUCHPOINT_BLE_DEVICES");
            if (string.IsNullOrEmpty(path))
            {
                return new List<Peripheral>();
            }
            var peripherals = JsonConvert.DeserializeObject<List<Peripheral>>(File.ReadAllText(path));
            foreach (var peripheral in peripherals)
            {
                foreach (var characteristic in peripheral.Services.SelectMany(s => s.Characteristics))
                {
                    characteristic.Device = peripheral;
                }
            }
            return peripherals;
        }

        public static byte[] ToBytes(string hex)
        {
            var now = DateTime.Now;
            var time = new[] { (byte)now.Year, (byte)(now.Year >> 8), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
            return Convert.FromHexString(hex.Replace("{now}", Convert.ToHexString(time)).Replace(" ", ""));
        }
    }

    internal class Peripheral : IDevice
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("services")]
        public List<PeripheralService> Services { get; set; } = new List<PeripheralService>();

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            return Task.FromResult<IService>(Services.FirstOrDefault(s => s.Uuid == id));
        }

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult<IReadOnlyList<IService>>(Services);
        }

        // A device that disconnects stops notifying.
        public void StopUpdates()
        {
            foreach (var characteristic in Services.SelectMany(s => s.Characteristics))
            {
                characteristic.StopUpdatesAsync();
            }
        }
    }

    internal class PeripheralService : IService
    {
        [JsonProperty("uuid")]
        public Guid Uuid { get; set; }

        [JsonProperty("characteristics")]
        public List<PeripheralCharacteristic> Characteristics { get; set; } = new List<PeripheralCharacteristic>();

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            return Task.FromResult<ICharacteristic>(Characteristics.FirstOrDefault(c => c.Uuid == id));
        }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            return Task.FromResult<IReadOnlyList<ICharacteristic>>(Characteristics);
        }
    }

    internal class PeripheralCharacteristic : ICharacteristic
    {
        readonly object sync = new object();
        CancellationTokenSource updates;

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        [JsonProperty("uuid")]
        public Guid Uuid { get; set; }

        [JsonProperty("value")]
        public string ValueHex { get; set; }

        [JsonProperty("notify")]
        public bool Notify { get; set; }

        [JsonProperty("frames")]
        public List<string> Frames { get; set; } = new List<string>();

        [JsonProperty("repeat")]
        public int Repeat { get; set; } = 1;

        [JsonIgnore]
        public Peripheral Device { get; set; }

        [JsonIgnore]
        public byte[] Value { get; private set; } = new byte[0];

        public bool CanUpdate => Notify || Frames.Count > 0;

        public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
        {
            Value = DevicesFile.ToBytes(ValueHex ?? "");
            return Task.FromResult(Value);
        }

        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            Console.WriteLine("Bluetooth write to " + Device.Name + ": " + Convert.ToHexString(data));
            return Task.FromResult(true);
        }

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            if (!CanUpdate)
            {
                throw new InvalidOperationException("The characteristic does not notify.");
            }
            lock (sync)
            {
                if (updates == null)
                {
                    updates = new CancellationTokenSource();
                    var token = updates.Token;
                    Task.Run(() => PlayFrames(token));
                }
            }
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync(CancellationToken cancellationToken = default)
        {
            lock (sync)
            {
                updates?.Cancel();
                updates = null;
            }
            return Task.CompletedTask;
        }

        async Task PlayFrames(CancellationToken token)
        {
            foreach (var frame in Enumerable.Repeat(Frames, Repeat).SelectMany(f => f))
            {
                try
                {
                    await Task.Delay(200, token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                Value = DevicesFile.ToBytes(frame);
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
            }
        }
    }
}
