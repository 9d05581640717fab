/*
 * Base for the devices the SDK talks to: it keeps identity, the connection, the connection state
 * and a table of channels keyed by channel number. State and connection are stored on the device
 * and copied to every channel, both when they change and when a channel is added, so channels and
 * device agree whatever the order of those calls. ProcessPacket routes incoming packets to the
 * matching channel, and outgoing ones go through the shared connection. The subclasses here only
 * set the device type, and ServerDevice also moves the RPC channel number.
 */
using System;
using System.Collections.Generic;
using ObtaNo.IO;

namespace ObtaNo.Devices
{
    /// <summary>
    /// A device with numbered channels. Its connection state is passed on to its channels, and
    /// packets it receives go to the channel they name. On the wire it is its name and id.
    /// </summary>
    public class AbstractDevice : BMDevice, BMExternalisable
    {
        protected string deviceName = "";
        protected string deviceId = "";
        protected DeviceType deviceType;
        protected BMAddress address;
        protected ConnectionState connectionState = ConnectionState.NOT_CONNECTED;
        protected MessageChannel messageChannel;
        /// <summary>
        /// Read by CreateChannels, so a subclass must change it in its constructor, before
        /// CreateChannels runs, as ServerDevice does.
        /// </summary>
        protected int messageChannelNumber = (int)BuiltinChannel.MESSAGE_CHANNEL;
        /// <summary>
        /// Every access in this class locks on this dictionary, so each add, lookup or update runs
        /// alone.
        /// </summary>
        protected Dictionary<int, NetChannel> channels = new Dictionary<int, NetChannel>();
        private INetConnection connection;
        private TrialMode trialMode = TrialMode.None;

        /// <summary>
        /// Raised by SetVisible with the new visibility.
        /// </summary>
        public event Action<bool> VisibilityChanged;

        public AbstractDevice() {}

        public AbstractDevice(string deviceName, string deviceId)
        {
            this.deviceName = deviceName;
            this.deviceId = deviceId;
        }

        public string GetDeviceId() { return deviceId; }

        public string GetDeviceName() { return deviceName; }

        public DeviceType GetDeviceType() { return deviceType; }

        public ConnectionState GetConnectionState() { return connectionState; }

        public void UpdateConnectionState(ConnectionState state)
        {
            // Stored here for channels added later, then pushed into every channel already
            // registered.
            connectionState = state;
            lock (channels)
            {
                foreach (NetChannel channel in channels.Values)
                {
                    channel.connectionState = state;
                }
            }
        }

        public BMAddress GetAddress() { return address; }

        public void SetAddress(BMAddress address) { this.address = address; }

        /// <summary>
        /// Creates the RPC channel, also for a null address.
        /// </summary>
        public virtual void CreateChannels(BMAddress remoteAddress)
        {
            address = remoteAddress;
            // A second call replaces the message channel with a fresh one under the same number,
            // since AddChannel overwrites by number.
            messageChannel = new MessageChannel(messageChannelNumber);
            AddChannel(messageChannel);
        }

        public void AddChannel(NetChannel channel)
        {
            // The channel takes the device's connection and state as they are now; later changes
            // reach it through UpdateConnectionState and the Connection setter.
            channel.Device = this;
            channel.Connection = connection;
            channel.connectionState = connectionState;
            lock (channels)
            {
                // A channel with the same number replaces the earlier one.
                channels[channel.Channel] = channel;
            }
        }

        public NetChannel GetChannel(int channel)
        {
            NetChannel found;
            lock (channels)
            {
                // An unknown number leaves found null.
                channels.TryGetValue(channel, out found);
            }
            return found;
        }

        public MessageChannel MessageHandler
        {
            get { return messageChannel; }
        }

        /// <summary>
        /// What this device's packets go out through.
        /// </summary>
        public INetConnection Connection
        {
            get { return connection; }
            set
            {
                // Stored on the device so that channels added later copy it in AddChannel.
                connection = value;
                lock (channels)
                {
                    foreach (NetChannel channel in channels.Values)
                    {
                        channel.Connection = value;
                    }
                }
            }
        }

        public void Send(Packet packet)
        {
            Send(packet, this);
        }

        public void Send(Packet packet, BMDevice toDevice)
        {
            // With no connection set, the packet is dropped without error.
            if (connection != null)
            {
                connection.Send(packet, toDevice);
            }
        }

        public void ProcessPacket(Packet packet)
        {
            // A packet naming a channel number with no registered channel is ignored.
            NetChannel channel = GetChannel(packet.Channel);
            if (channel != null)
            {
                channel.ReadRawPacket(packet, this);
            }
        }

        public void SetVisible(bool visible)
        {
            if (VisibilityChanged != null)
            {
                VisibilityChanged(visible);
            }
        }

        public TrialMode TrialMode
        {
            get { return trialMode; }
            set { trialMode = value; }
        }

        public void WriteExternal(BMStream output)
        {
            // Only name and id go on the wire, in this order, and ReadExternal reads them back in
            // the same order; type, address and state are not sent.
            output.WriteUTF(deviceName);
            output.WriteUTF(deviceId);
        }

        public void ReadExternal(BMStream input)
        {
            deviceName = input.ReadUTF();
            deviceId = input.ReadUTF();
        }

        public override string ToString()
        {
            // Example: an iPhone named Pad with id 42 prints iPhone[Pad, 42].
            return deviceType + "[" + deviceName + ", " + deviceId + "]";
        }
    }

    /// <summary>
    /// Travels as its int value.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Unknown is 0, the value a plain AbstractDevice keeps; Server is 5.
        /// </summary>
        Unknown,
        Unity,
        iPhone,
        Android,
        Palm,
        Server
    }

    public class iPhone : TouchDevice
    {
        public iPhone()
        {
            deviceType = DeviceType.iPhone;
        }

        public iPhone(string deviceName, string deviceId) : base(deviceName, deviceId)
        {
            deviceType = DeviceType.iPhone;
        }
    }

    public class Android : TouchDevice
    {
        /// <summary>
        /// With only a parameterless constructor, name and id stay empty unless ReadExternal fills
        /// them.
        /// </summary>
        public Android()
        {
            deviceType = DeviceType.Android;
        }
    }

    public class PalmDevice : TouchDevice
    {
        public PalmDevice()
        {
            deviceType = DeviceType.Palm;
        }
    }

    /// <summary>
    /// The registry as a peer. Its RPC arrives on channel 3.
    /// </summary>
    public class ServerDevice : AbstractDevice
    {
        /// <summary>
        /// The device name doubles as its id, so DeviceStore keys this device by its name.
        /// </summary>
        public ServerDevice(string deviceName) : base(deviceName, deviceName)
        {
            deviceType = DeviceType.Server;
            // Set before CreateChannels runs, so the message channel is built on this number.
            messageChannelNumber = 3;
        }
    }

    /// <summary>
    /// Receives the return value of a call.
    /// </summary>
    public class Responder
    {
    }
}
