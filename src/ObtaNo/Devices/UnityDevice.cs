using ObtaNo.Util;
using ObtaNo.IO;

namespace ObtaNo.Devices
{
    /// <summary>
    /// The host-side device. Both constructors set its type to Unity and build its channels
    /// immediately.
    /// </summary>
    public class UnityDevice : AbstractDevice
    {
        /// <summary>
        /// Creates a new {@link Device} object.
        /// </summary>
        public UnityDevice() : base("defUnityD", "id0")
        {
            this.Init();
        }

        /// <summary>
        /// Creates a new {@link Device} object.
        /// </summary>
        /// <param name="deviceName">The user-specified deveice name.</param>
        /// <param name="deviceId">The unique numerical identifier in the form of a string.</param>
        public UnityDevice(string deviceName, string deviceId) : base(deviceName, deviceId)
        {
            this.Init();
        }

        /// <summary>
        /// Initializes the device.
        /// </summary>
        protected virtual void Init()
        {
            // The type is set before CreateChannels, in case the channel setup depends on it.
            base.deviceType = Devices.DeviceType.Unity;

            // If the address is still null at this point, a CreateChannels override that skips
            // null addresses will create no channels.
            this.CreateChannels(base.address);
        }
    }
}
