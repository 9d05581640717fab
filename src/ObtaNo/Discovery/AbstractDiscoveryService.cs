/*
 * Base discovery service that keeps a closing flag and raises DeviceAdded and DeviceKilled to
 * subscribers. Derived services call HandleDeviceAdded when a device turns up. StartDiscovery and
 * StopDiscovery here only flip closing, and Dispose goes through the virtual StopDiscovery, so an
 * override there also runs on teardown. The device store is taken from the shared DeviceStore
 * instance at construction.
 */
using ObtaNo.Devices;
using ObtaNo.Util;
using ObtaNo.Util.Logging;
using System;
using System.Collections.Generic;

namespace ObtaNo.Discovery
{
    class AbstractDiscoveryService : IDiscoveryService
    {
        protected static ILogger logger = LoggerFactory.GetLogger("AbstractDiscovery");

        protected IDeviceStore deviceStore;

        private event DeviceKilledEvent DeviceKilledEvent;
        public event DeviceKilledEvent DeviceKilled
        {
            add
            {
                // Lock-free subscribe: the combined delegate is stored only if the field still
                // holds the one it was built from, and otherwise the loop retries with the newer
                // value.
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
        
        public AbstractDiscoveryService()
        {
            this.deviceStore = DeviceStore.GetInstance();
        }

        /// <summary>
        /// Set by StopDiscovery and cleared by StartDiscovery; SocketDiscoveryService reads it to
        /// decide whether to reconnect or send updates.
        /// </summary>
        protected bool closing = false;
		public virtual void StartDiscovery()
		{
			closing = false;
		}

		public virtual void StopDiscovery()
		{
			closing = true;
        }

		public virtual void Dispose()
		{
			StopDiscovery();
        }

		protected void HandleDeviceAdded(BMDevice device)
		{
			// Skipped when nobody is subscribed, since invoking a null delegate throws.
			if (DeviceAddedEvent != null)
				DeviceAddedEvent(device);
		}

		/// <summary>
		/// Virtual; this version only notifies subscribers and doesn't take the device out of the
		/// store.
		/// </summary>
		public virtual void KillDevice(BMDevice device)
		{
			if (DeviceKilledEvent != null)
				DeviceKilledEvent(device);
        }
    }
}
