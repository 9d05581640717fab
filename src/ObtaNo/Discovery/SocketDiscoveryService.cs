/*
 * Registers the local device with a remote registry over a ReliableSocket and turns the registry's
 * connection requests into device-added notifications. StartDiscovery opens the socket. On
 * connect, SocketConnected marks the server proxy device connected and sends registry.register.
 * Every packet except an ACK is handed to serverDevice, whose message handler has this object as
 * client, and the ReturnMethod names set here match its on... methods. Disconnects and failed
 * connects schedule a reconnect 3 seconds later, update throttles registry.update to one send per
 * 1.5 seconds, and both timer callbacks are posted to BMMessengerService.
 */
using ObtaNo.Devices;
using ObtaNo.IO;
using ObtaNo.Util;
using System;
using System.Linq;
using System.Threading;

namespace ObtaNo.Discovery
{
    class SocketDiscoveryService : AbstractDiscoveryService, ISocketListener
    {
		/// <summary>
		/// Static, so every instance sends to the same registry; the server device's channels are
		/// created against it too.
		/// </summary>
		public static BMAddress RegistryServiceAddress = new BMAddress("203.0.113.10", 8088, 8088);
        /// <summary>
        /// Registry slot for this host; -1 means none. It is set in onHostConnected, reset to -1 on
        /// stop or disconnect, and sent with each registry.update.
        /// </summary>
        public static short slotId = -1;

        private ReliableSocket socket = null;
        public BMDevice localDevice;
        protected ServerDevice serverDevice;

        public SocketDiscoveryService(BMDevice device)
        {
            this.localDevice = device;
            Random r = new Random();
            // NextDouble times 20000000 gives a value in [0, 20000000), so each service gets its
            // own server device name.
            this.serverDevice = new ServerDevice("server" + (r.NextDouble() * 20000000));
            this.serverDevice.CreateChannels(RegistryServiceAddress);
            // Makes this object the target of messages arriving through the server device.
            this.serverDevice.MessageHandler.Client = this;
            ((AbstractDevice)device).VisibilityChanged += SetHostVisible;
        }

		public override void StartDiscovery()
		{
			base.StartDiscovery();
            // Drops any pending reconnect, since a fresh start connects directly; an existing
            // socket is kept as it is.
            this.CancelReconnectTimer();
			if (socket == null)
			{
                socket = new ReliableSocket();
                socket.socketVersion = SettingsManager.DISCOVERY_VERSION;
                socket.AddListener(this);
                socket.OnDisconnect += OnSocketDisconnected;
                socket.OnConnectFailed += OnSocketConnectFailed;
                socket.ConnectSocket(RegistryServiceAddress);
			}
		}

        /// <summary>
        /// Needs the socket opened by StartDiscovery. Sends registry.setVisible on channel 3, the
        /// channel every registry message in this class uses.
        /// </summary>
        public void SetHostVisible(bool visible)
        {
            BMInvoke message = new BMInvoke(0, "registry.setVisible", visible, true);
            Packet packet = new Packet();
            packet.Channel = 3;
			packet.DeviceId = localDevice.GetDeviceId();
			packet.DeviceName = localDevice.GetDeviceName();
			packet.DeviceType = localDevice.GetDeviceType();
            packet.Message = message;
            socket.SendOnSocket(packet, RegistryServiceAddress);
        }

		public override void StopDiscovery()
		{
            logger.Debug("Stopping Discovery");
			base.StopDiscovery();
            // Cleared so a later restart doesn't report a slot from the previous session.
            slotId = -1;
            CancelReconnectTimer();
            if (socket != null)
			{
                socket.Dispose();
                socket = null;
			}
		}

        private Timer reconnectTimer;
        private void CancelReconnectTimer()
        {
            if (this.reconnectTimer != null)
            {
                reconnectTimer.Dispose();
                this.reconnectTimer = null;
            }
        }

        private void StartReconnectTimer()
        {
            this.CancelReconnectTimer();

            // CancelReconnectTimer has just nulled the field, so this always creates a one-shot
            // timer: 3000 ms delay, and period 0 means it fires once.
            if (this.reconnectTimer == null)
            {
                this.reconnectTimer = new Timer(PostReconnect, null, 3000, 0);
            }
        }

        private void PostReconnect(object obj)
        {
            // Hands the reconnect to BMMessengerService instead of running it on the timer's
            // thread-pool thread.
            BMMessengerService.Post(Reconnect);
        }

        private void Reconnect()
        {
            CancelReconnectTimer();
            // Skipped once StopDiscovery has set closing, or if the socket connected again in the
            // meantime.
            if (!closing && !socket.Connected)
            {
                socket.ConnectSocket(RegistryServiceAddress);
            }
        }

        private void OnSocketDisconnected(ReliableSocket disconnectedSocket)
        {
            logger.Error("socket disconnected");
            slotId = -1;
            StartReconnectTimer();
        }

        private void OnSocketConnectFailed(ReliableSocket disconnectedSocket)
        {
            logger.Error("socket connect failed");
            StartReconnectTimer();
        }

        public void ProcessPacket(Packet packet)
        {
            // ACK packets stop here; all others go to serverDevice for dispatch.
            if (packet.PacketType != PacketType.ACK)
                serverDevice.ProcessPacket(packet);
        }

        /// <summary>
        /// The connected flag isn't checked: any call marks the server device connected and
        /// registers again.
        /// </summary>
        public void SocketConnected(BMSocket socket, bool connected)
        {
            serverDevice.UpdateConnectionState(ConnectionState.CONNECTED);
            this.register();
        }

        public void showSlotId() { }

        private Timer updateTimer;
        private void CancelUpdateTimer()
        {
            if (this.updateTimer != null)
            {
                updateTimer.Dispose();
                this.updateTimer = null;
            }
        }

        private void StartUpdateTimer()
        {
            this.CancelUpdateTimer();
            if (this.updateTimer == null)
            {
                // One-shot 1500 ms delay, the same as the throttle in update, so the retried call
                // can pass it.
                this.updateTimer = new Timer(PostUpdate, null, 1500, 0);
            }
        }

        private void PostUpdate(object obj)
        {
            BMMessengerService.Post(update);
		}

        private DateTime lastUpdateTime;
        internal void update()
		{
            if (this.localDevice != null)
            {
                if (!closing)
                {
                    DateTime now = DateTime.Now;
                    TimeSpan timediff = (now - lastUpdateTime);
                    // Sends only if more than 1.5 s have passed since the last send; otherwise a
                    // 1.5 s timer retries. lastUpdateTime starts at DateTime.MinValue, so the
                    // first call always sends. Example: calls at t=0 and t=1.0 send at 0, and the
                    // second schedules a retry at 2.5 that sends.
                    if (timediff.TotalSeconds > 1.5)
                    {
                        BMRegistryInfo info = new BMRegistryInfo();
                        info.address = new BMAddress("192.168.0.1", 9049, 0);
                        info.appID = SettingsManager.UID;
                        info.device = this.localDevice;
                        info.slotID = slotId;
                        // The counts are cast to short, so values above 32767 wrap to negative.
                        info.currentPlayers = (short)BMConnection.ControllerDevices.Count;
                        info.maxPlayers = (short)BMConnection.getInstance().DevicesAllowed;
                        BMInvoke registryInfoMessage = new BMInvoke(0, "registry.update", info);
                        registryInfoMessage.ReturnMethod = "onUpdateSuccess";

                        Packet packet = new Packet();
                        packet.Channel = 3;
                        packet.DeviceId = this.localDevice.GetDeviceId();
                        packet.DeviceName = this.localDevice.GetDeviceName();
                        packet.DeviceType = this.localDevice.GetDeviceType();
                        packet.Message = registryInfoMessage;
                        this.socket.SendOnSocket(packet, SocketDiscoveryService.RegistryServiceAddress);
                        lastUpdateTime = now;
                    }
                    else
                    {
                        StartUpdateTimer();
                    }
                }
            }
        }

        public void register()
        {
            logger.Debug("Registering...");
            if (this.localDevice != null)
            {
                BMRegistryInfo info = new BMRegistryInfo();
                info.address = new BMAddress("192.168.0.1", 9049, 0);
                info.appID = SettingsManager.UID;
				info.device = this.localDevice;
                // register always claims slot 1, while update sends the slotId the registry
                // assigned.
                info.slotID = 1;
                info.currentPlayers = (short)BMConnection.ControllerDevices.Count;
                info.maxPlayers = (short)BMConnection.getInstance().DevicesAllowed;
                BMInvoke registryInfoMessage = new BMInvoke(0, "registry.register", info); 
                registryInfoMessage.ReturnMethod = "onRegisterSuccess";

                Packet packet = new Packet();
                packet.Channel = 3;
				packet.DeviceId = this.localDevice.GetDeviceId();
				packet.DeviceName = this.localDevice.GetDeviceName();
				packet.DeviceType = this.localDevice.GetDeviceType();
				packet.Message = registryInfoMessage;
				this.socket.SendOnSocket(packet, SocketDiscoveryService.RegistryServiceAddress);
            }
        }

        public void deviceConnectRequested(BMRegistryInfo clientInfo)
        {
            logger.Debug("Got connection request");
            BMDevice device = clientInfo.device;
            BMDevice existing = DeviceStore.GetInstance().GetDevice(device.GetDeviceId());
            // A device that is already connected is ignored, so a repeat request doesn't reset it
            // to AVAILABLE.
            if (existing != null && existing.GetConnectionState() == ConnectionState.CONNECTED)
            {
                logger.Debug("Not connecting currently connected device: {0}", existing.GetDeviceName());
                return;
            }

            if (existing != null)
            {
                // Reuses the stored instance so there is one object per device ID; channels are
                // built only for devices not yet in the store.
                device = existing;
            }
            else
            {
                device.SetAddress(clientInfo.address);
                //Build our playing channels 
                device.CreateChannels(clientInfo.address);
            }
			//Set our connection state to avaialble
			device.UpdateConnectionState(ConnectionState.AVAILABLE);
            if (existing == null)
            {
                DeviceStore.GetInstance().AddDevice(device);
            }
            //Let anyone who knows fire!
            HandleDeviceAdded(device);
        }

        public void onHostConnected(BMRegistryInfo hostInfo)
        {
            logger.Debug("Host connected");
            // Only a host record for this device updates slotId; records for other devices are
            // ignored.
            if (hostInfo.device.GetDeviceId() == this.localDevice.GetDeviceId())
            {
                slotId = hostInfo.slotID;
            }
        }

        public void onHostUpdate(BMRegistryInfo hostInfo)
        { }

        public void onUpdateSuccess(bool registrationSuccess)
		{
            logger.Debug("update with registry server, {0}", registrationSuccess);
        }

        public void onRegisterSuccess(bool registrationSuccess)
        {
            logger.Debug("registered with registry server, {0}", registrationSuccess);
        }

        public void onRemoveSuccess(bool registrationSuccess)
        {
            logger.Debug("Removed from registry server");
        }

        /// <summary>
        /// Sends registry.remove with only the device ID; the reply names onRemoveSuccess.
        /// </summary>
        public void remove()
        {
            if (this.localDevice != null)
            {
                BMInvoke registryInfoMessage = new BMInvoke(0, "registry.remove", this.localDevice.GetDeviceId());
                registryInfoMessage.ReturnMethod = "onRemoveSuccess";

                Packet packet = new Packet();
                packet.Channel = 3;
                packet.DeviceId = this.localDevice.GetDeviceId();
                packet.DeviceName = this.localDevice.GetDeviceName();
                packet.DeviceType = this.localDevice.GetDeviceType();
                packet.Message = registryInfoMessage;
                this.socket.SendOnSocket(packet, SocketDiscoveryService.RegistryServiceAddress);
            }
        }

        public void SocketFailed(BMSocketException e)
        {
            logger.Error("Failed to connect to registry server");
        }
    }
}
