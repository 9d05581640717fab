/*
 * Process-wide registry of devices keyed by device id, reached through a single static instance
 * created when the class loads. Each read and write locks on the dictionary, so every operation
 * runs alone.
 */
using System.Collections.Generic;

namespace ObtaNo.Discovery
{
    public delegate void DeviceAddedEvent(BMDevice device);
    public delegate void DeviceKilledEvent(BMDevice device);

    public interface IDiscoveryService
    {
        event DeviceAddedEvent DeviceAdded;
        event DeviceKilledEvent DeviceKilled;
        void StartDiscovery();
        void StopDiscovery();
        void KillDevice(BMDevice device);
        void Dispose();
    }

    public interface IDeviceStore
    {
        BMDevice GetDevice(string deviceId);
        void AddDevice(BMDevice device);
        void RemoveDevice(BMDevice device);
        int Size();
    }

    /// <summary>
    /// The process's known devices, by device id.
    /// </summary>
    public class DeviceStore : IDeviceStore
    {
        private static DeviceStore instance = new DeviceStore();
        private Dictionary<string, BMDevice> devices = new Dictionary<string, BMDevice>();

        public static DeviceStore GetInstance()
        {
            return instance;
        }

        public BMDevice GetDevice(string deviceId)
        {
            BMDevice device;
            lock (devices)
            {
                // A null id is looked up as the empty string instead of throwing; an unknown id
                // returns null.
                devices.TryGetValue(deviceId ?? "", out device);
            }
            return device;
        }

        public void AddDevice(BMDevice device)
        {
            lock (devices)
            {
                // A device whose id is already present replaces the old entry.
                devices[device.GetDeviceId()] = device;
            }
        }

        public void RemoveDevice(BMDevice device)
        {
            lock (devices)
            {
                // Removes whatever entry holds this id, even when it is a different device object
                // with the same id.
                devices.Remove(device.GetDeviceId());
            }
        }

        public int Size()
        {
            lock (devices)
            {
                // The count is a snapshot that can change as soon as the lock is released.
                return devices.Count;
            }
        }
    }
}
