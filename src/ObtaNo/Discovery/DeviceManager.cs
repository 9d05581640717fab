/*
 * Lazily created single manager that wraps one discovery service and re-raises its DeviceAdded and
 * DeviceKilled events to its own subscribers. Initialize must run before Start, Stop or KillDevice
 * have any effect, since each skips a null server. Dispose stops discovery, unhooks the relays,
 * disposes the service and clears the shared instance, so the next GetInstance builds a fresh
 * manager.
 */
using ObtaNo.Devices;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ObtaNo.Discovery
{
    class DeviceManager
    {
        protected IDiscoveryService server;
        protected IDeviceStore deviceStore;

        protected static DeviceManager instance = null;
        /// <summary>
        /// Returns the same manager on every call until Dispose clears instance.
        /// </summary>
        public static DeviceManager GetInstance()
        {
            if (instance == null)
            {
                instance = new DeviceManager();
            }

            return instance;
        }

        private event DeviceKilledEvent DeviceKilledEvent;
        public event DeviceKilledEvent DeviceKilled
        {
            add
            {
                // CompareExchange stores the combined delegate only if the field is unchanged
                // since it was read; otherwise the loop retries.
                DeviceKilledEvent handler = DeviceKilledEvent;
                DeviceKilledEvent check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<DeviceKilledEvent>(ref DeviceKilledEvent, (DeviceKilledEvent)Delegate.Combine(check, value), check);
                } while ((object)handler != (object)check);
            }
            remove
            {
                DeviceKilledEvent handler = DeviceKilledEvent;
                DeviceKilledEvent check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<DeviceKilledEvent>(ref DeviceKilledEvent, (DeviceKilledEvent)Delegate.Remove(check, value), check);
                } while ((object)handler != (object)check);

            }
        }

        private event DeviceAddedEvent DeviceAddedEvent;
        public event DeviceAddedEvent DeviceAdded
        {
            add
            {
                DeviceAddedEvent handler = DeviceAddedEvent;
                DeviceAddedEvent check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<DeviceAddedEvent>(ref DeviceAddedEvent, (DeviceAddedEvent)Delegate.Combine(check, value), check);
                } while ((object)handler != (object)check);
            }
            remove
            {
                DeviceAddedEvent handler = DeviceAddedEvent;
                DeviceAddedEvent check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<DeviceAddedEvent>(ref DeviceAddedEvent, (DeviceAddedEvent)Delegate.Remove(check, value), check);
                } while ((object)handler != (object)check);

            }
        }

        public DeviceManager()
        {
            this.deviceStore = DeviceStore.GetInstance();
        }

        /// <summary>
        /// Returns this so creation and setup chain, as in GetInstance().Initialize(service).
        /// Calling it twice subscribes the relays again, and each event would then be re-raised
        /// twice.
        /// </summary>
        public DeviceManager Initialize(IDiscoveryService server)
        {
            this.server = server;
            this.deviceStore = DeviceStore.GetInstance();
            this.server.DeviceKilled += new DeviceKilledEvent(server_DeviceKilled);
            this.server.DeviceAdded += new DeviceAddedEvent(server_DeviceAdded);
            return this;
        }

        /// <summary>
        /// With AbstractDiscoveryService's KillDevice this raises the service's DeviceKilled, which
        /// server_DeviceKilled relays to this manager's subscribers.
        /// </summary>
        public void KillDevice(BMDevice device)
        {
            if (this.server != null)
            {
                this.server.KillDevice(device);
            }
        }

        void server_DeviceAdded(BMDevice device)
        {
            PostDeviceAdded(device);
        }

        void server_DeviceKilled(BMDevice device)
        {
            if (this.DeviceKilledEvent != null)
                DeviceKilledEvent(device);
        }

        /// <summary>
        /// The delegate is copied to a local first, so a subscriber removed between the check and
        /// the call can't leave a null to invoke.
        /// </summary>
        private void PostDeviceAdded(BMDevice device)
        {
            DeviceAddedEvent handler = this.DeviceAddedEvent;
            if (handler != null)
                handler(device);
        }

        public void Start()
        {
            if (this.server != null)
            {
                this.server.StartDiscovery();
            }
        }

        public void Stop()
        {
            if (this.server != null)
            {
                this.server.StopDiscovery();
            }
        }

        /// <summary>
        /// Unsubscribes before disposing the service so no relay fires into a manager being torn
        /// down. Clearing instance makes the next GetInstance return a new manager with no server.
        /// </summary>
        public void Dispose()
        {
            Stop();
            if (this.server != null)
            {
                server.DeviceKilled -= server_DeviceKilled;
                server.DeviceAdded -= server_DeviceAdded;
                server.Dispose();
            }
            server = null;
            instance = null;
        }
    }
}
