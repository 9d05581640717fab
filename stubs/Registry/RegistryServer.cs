// Registry stand-in: replaces the registry server that hosts register with and phones ask for a host.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ObtaNo;
using ObtaNo.Devices;
using ObtaNo.IO;
using StandIn;

namespace Registry
{
	/// <summary>
	/// TCP on 127.0.0.1: handshake with DISCOVERY_VERSION, then length-prefixed Packets whose
	/// BMInvokes travel on channel 3. Hosts get slots 1, 2, …; a phone asks for a slot and the host
	/// in it is told. It never connects anywhere: addresses in infos are data.
	/// </summary>
	public class RegistryServer : IDisposable
	{
		public const int CHANNEL = 3;

		private class Client
		{
			public TcpClient tcp;
			public NetworkStream stream;
			public int sequence;
			public string hostId;
			public int slot;
			public bool visible = true;
		}

		private readonly int requestedPort;
		private TcpListener listener;
		private readonly List<Client> clients = new List<Client>();
		private readonly EventLog log = new EventLog();
		private volatile bool disposed;

		/// <summary>
		/// Port 0 takes a free port (see Port).
		/// </summary>
		public RegistryServer(int port = 8088)
		{
			requestedPort = port;
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, requestedPort);
			listener.Start();
			log.Print("registry listening on 127.0.0.1:" + Port);
			Wire.StartThread(AcceptLoop);
		}

		/// <summary>
		/// The id of the host in the slot, or null.
		/// </summary>
		public string HostInSlot(int slot)
		{
			Client host = FindHost(c => c.slot == slot);
			return host == null ? null : host.hostId;
		}

		/// <summary>
		/// What the host last sent by registry.setVisible (true until it sends one).
		/// </summary>
		public bool IsVisible(string hostId)
		{
			Client host = FindHost(c => c.hostId == hostId);
			return host == null || host.visible;
		}

		public int Mark() { return log.Mark(); }
		public bool WaitFor(string text, int timeoutMs, int fromIndex) { return log.WaitFor(text, timeoutMs, fromIndex); }

		private void AcceptLoop()
		{
			try
			{
				while (!disposed)
				{
					TcpClient tcp = listener.AcceptTcpClient();
					Client client = new Client { tcp = tcp, stream = tcp.GetStream() };
					lock (clients)
					{
						clients.Add(client);
					}
					Wire.StartThread(() => Serve(client));
				}
			}
			catch (Exception) {}
		}

		/// <summary>
		/// The client's handshake first (a wrong version closes), then its own, then messages.
		/// </summary>
		private void Serve(Client client)
		{
			bool setup = false;
			try
			{
				byte[] body = Wire.ReadFrame(client.stream);
				Handshake handshake = new Handshake(SettingsManager.DISCOVERY_VERSION);
				handshake.ParseHandshake(new BMStream(body));
				if (!handshake.isValid())
				{
					log.Print("handshake refused: version " + new BMStream(body).ReadUTF());
					return;
				}
				setup = true;
				Write(client, new Handshake(SettingsManager.DISCOVERY_VERSION).WriteHandshake().Buffer);
				while (!disposed)
				{
					body = Wire.ReadFrame(client.stream);
					try
					{
						Handle(client, (Packet)new BMStream(body).ReadObject());
					}
					catch (Exception e)
					{
						log.Print("registry: bad message: " + e.Message);
					}
				}
			}
			catch (Exception e)
			{
				if (!setup && !disposed && !(e is System.IO.IOException))
				{
					log.Print("handshake refused: " + e.Message);
				}
			}
			finally
			{
				int slot;
				lock (clients)
				{
					clients.Remove(client);
					slot = client.slot;
					client.slot = 0;
				}
				client.tcp.Close();
				if (slot > 0 && !disposed)
				{
					log.Print("host " + client.hostId + " dropped");
				}
			}
		}

		private void Handle(Client client, Packet packet)
		{
			BMInvoke invoke = packet.Message as BMInvoke;
			if (invoke == null || packet.Channel != CHANNEL)
			{
				log.Print("registry: ignored packet on channel " + packet.Channel + " from " + packet.DeviceId);
				return;
			}
			object[] args = invoke.Arguments;
			BMRegistryInfo info = args.Length > 0 ? args[0] as BMRegistryInfo : null;
			switch (invoke.Method)
			{
			case "registry.register":
				lock (clients)
				{
					client.hostId = info.device.GetDeviceId();
					for (int slot = 1; client.slot == 0; slot++)
					{
						if (!clients.Exists(c => c.slot == slot))
						{
							client.slot = slot;
						}
					}
				}
				log.Print("registry.register from " + info.device.GetDeviceName() + " (" + client.hostId + ") -> slot " + client.slot);
				Reply(client, "onRegisterSuccess", true);
				info.slotID = (short)client.slot;
				Reply(client, "onHostConnected", info);
				break;
			case "registry.update":
				log.Print("registry.update " + info.device.GetDeviceId() + " slot " + client.slot + " players " + info.currentPlayers + "/" + info.maxPlayers);
				Reply(client, "onUpdateSuccess", true);
				break;
			case "registry.setVisible":
				client.visible = Convert.ToBoolean(args[0]);
				log.Print("registry.setVisible " + (client.hostId ?? packet.DeviceId) + " " + client.visible);
				break;
			case "registry.remove":
				string id = Convert.ToString(args[0]);
				lock (clients)
				{
					Client removed = FindHost(c => c.hostId == id);
					if (removed != null)
					{
						removed.slot = 0;
					}
				}
				log.Print("registry.remove " + id);
				Reply(client, "onRemoveSuccess", true);
				break;
			case "registry.connect":
				int wanted = Convert.ToInt32(args[1]);
				Client host = FindHost(c => c.slot == wanted);
				log.Print("registry.connect " + info.device.GetDeviceName() + " slot " + wanted + " -> " + (host == null ? "no host" : host.hostId));
				if (host == null)
				{
					Reply(client, "onConnectFailed", "No host in slot " + wanted);
				}
				else
				{
					Reply(host, "deviceConnectRequested", info);
				}
				break;
			default:
				log.Print("registry: unknown call " + invoke);
				break;
			}
		}

		private Client FindHost(Predicate<Client> match)
		{
			lock (clients)
			{
				return clients.Find(c => c.slot > 0 && match(c));
			}
		}

		private void Reply(Client client, string method, params object[] args)
		{
			Packet packet = new Packet();
			packet.Channel = CHANNEL;
			packet.DeviceId = "registry";
			packet.DeviceName = "registry";
			packet.DeviceType = DeviceType.Server;
			packet.Message = new BMInvoke(0, method, args);
			lock (client)
			{
				packet.Sequence = ++client.sequence;
				BMStream output = new BMStream();
				output.WriteLengthPrefixedObject(packet);
				Write(client, output.Buffer);
			}
		}

		private static void Write(Client client, byte[] bytes)
		{
			try
			{
				lock (client)
				{
					client.stream.Write(bytes, 0, bytes.Length);
				}
			}
			catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException) {}
		}

		public void Dispose()
		{
			disposed = true;
			if (listener != null)
			{
				listener.Stop();
			}
			lock (clients)
			{
				clients.ForEach(c => c.tcp.Close());
				clients.Clear();
			}
		}
	}
}
