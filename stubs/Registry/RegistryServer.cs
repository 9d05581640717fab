// Registry stand-in: replaces the registry server that hosts register with and phones ask for a host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObtaNo;
using ObtaNo.Devices;
using ObtaNo.IO;

namespace Registry
{
	/// <summary>
	/// TCP on 127.0.0.1: handshake with DISCOVERY_VERSION, then length-prefixed Packets whose
	/// BMInvoke messages travel on channel 3. Hosts get slots 1, 2, …; phones ask for a slot and
	/// the host in it is told. It never connects anywhere: addresses in infos are data.
	/// </summary>
	public class RegistryServer : IDisposable
	{
		public const int CHANNEL = 3;

		private class Client
		{
			public TcpClient tcp;
			public NetworkStream stream;
			public readonly object writeLock = new object();
			public int sequence;
			public string hostId;
			public int slot;
			public bool visible = true;
		}

		private readonly int requestedPort;
		private TcpListener listener;
		private readonly List<Client> clients = new List<Client>();
		private readonly List<string> lines = new List<string>();
		private volatile bool disposed;

		public RegistryServer(int port = 8088)
		{
			requestedPort = port;
		}

		/// <summary>
		/// The port it listens on (the bound one when asked for port 0).
		/// </summary>
		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, requestedPort);
			listener.Start();
			Print("registry listening on 127.0.0.1:" + Port);
			StartThread(AcceptLoop);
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
		/// What the host last said through registry.setVisible (true until it says otherwise).
		/// </summary>
		public bool IsVisible(string hostId)
		{
			Client host = FindHost(c => c.hostId == hostId);
			return host == null || host.visible;
		}

		public void PrintSlots()
		{
			lock (clients)
			{
				foreach (Client c in clients)
				{
					if (c.slot > 0)
					{
						Print("slot " + c.slot + ": " + c.hostId + " visible " + c.visible);
					}
				}
			}
		}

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
					StartThread(() => Serve(client));
				}
			}
			catch (Exception) {}
		}

		private void Serve(Client client)
		{
			bool setup = false;
			try
			{
				Handshake handshake = new Handshake(SettingsManager.DISCOVERY_VERSION);
				byte[] body = ReadFrame(client.stream);
				handshake.ParseHandshake(new BMStream(body));
				if (!handshake.isValid())
				{
					Print("handshake refused: version " + new BMStream(body).ReadUTF());
					return;
				}
				setup = true;
				Write(client, new Handshake(SettingsManager.DISCOVERY_VERSION).WriteHandshake().Buffer);
				while (!disposed)
				{
					body = ReadFrame(client.stream);
					try
					{
						Handle(client, (Packet)new BMStream(body).ReadObject());
					}
					catch (Exception e)
					{
						Print("registry: bad message: " + e.Message);
					}
				}
			}
			catch (Exception e)
			{
				if (!setup && !disposed && !(e is IOException))
				{
					Print("handshake refused: " + e.Message);
				}
			}
			finally
			{
				lock (clients)
				{
					clients.Remove(client);
				}
				client.tcp.Close();
				if (client.slot > 0 && !disposed)
				{
					Print("host " + client.hostId + " dropped");
				}
				client.slot = 0;
			}
		}

		private void Handle(Client client, Packet packet)
		{
			BMInvoke invoke = packet.Message as BMInvoke;
			if (invoke == null || packet.Channel != CHANNEL)
			{
				Print("registry: ignored packet on channel " + packet.Channel + " from " + packet.DeviceId);
				return;
			}
			object[] args = invoke.Arguments;
			switch (invoke.Method)
			{
			case "registry.register":
			{
				BMRegistryInfo info = (BMRegistryInfo)args[0];
				lock (clients)
				{
					client.hostId = info.device.GetDeviceId();
					if (client.slot == 0)
					{
						int slot = 1;
						while (clients.Exists(c => c.slot == slot))
						{
							slot++;
						}
						client.slot = slot;
					}
				}
				Print("registry.register from " + info.device.GetDeviceName() + " (" + client.hostId + ") -> slot " + client.slot);
				Reply(client, "onRegisterSuccess", true);
				info.slotID = (short)client.slot;
				Reply(client, "onHostConnected", info);
				break;
			}
			case "registry.update":
			{
				BMRegistryInfo info = (BMRegistryInfo)args[0];
				Print("registry.update " + info.device.GetDeviceId() + " slot " + client.slot + " players " + info.currentPlayers + "/" + info.maxPlayers);
				Reply(client, "onUpdateSuccess", true);
				break;
			}
			case "registry.setVisible":
				client.visible = Convert.ToBoolean(args[0]);
				Print("registry.setVisible " + (client.hostId ?? packet.DeviceId) + " " + client.visible);
				break;
			case "registry.remove":
			{
				string id = Convert.ToString(args[0]);
				lock (clients)
				{
					Client host = FindHost(c => c.hostId == id);
					if (host != null)
					{
						host.slot = 0;
					}
				}
				Print("registry.remove " + id);
				Reply(client, "onRemoveSuccess", true);
				break;
			}
			case "registry.connect":
			{
				BMRegistryInfo info = (BMRegistryInfo)args[0];
				int slot = Convert.ToInt32(args[1]);
				Client host = FindHost(c => c.slot == slot);
				if (host == null)
				{
					Print("registry.connect " + info.device.GetDeviceName() + " slot " + slot + " -> no host");
					Reply(client, "onConnectFailed", "No host in slot " + slot);
				}
				else
				{
					Print("registry.connect " + info.device.GetDeviceName() + " slot " + slot + " -> " + host.hostId);
					Reply(host, "deviceConnectRequested", info);
				}
				break;
			}
			default:
				Print("registry: unknown call " + invoke);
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
			BMStream output = new BMStream();
			lock (client.writeLock)
			{
				packet.Sequence = ++client.sequence;
				output.WriteLengthPrefixedObject(packet);
			}
			Write(client, output.Buffer);
		}

		private static void Write(Client client, byte[] bytes)
		{
			try
			{
				lock (client.writeLock)
				{
					client.stream.Write(bytes, 0, bytes.Length);
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException) {}
		}

		/// <summary>
		/// One message: an int byte count, then the body.
		/// </summary>
		private static byte[] ReadFrame(NetworkStream stream)
		{
			byte[] head = new byte[4];
			stream.ReadExactly(head, 0, 4);
			int length = new BMStream(head).ReadInt();
			if (length < 0)
			{
				throw new IOException("Invalid message length " + length);
			}
			byte[] body = new byte[length];
			stream.ReadExactly(body, 0, length);
			return body;
		}

		private static void StartThread(ThreadStart run)
		{
			Thread thread = new Thread(run);
			thread.IsBackground = true;
			thread.Start();
		}

		private void Print(string line)
		{
			lock (lines)
			{
				lines.Add(line);
				Monitor.PulseAll(lines);
			}
			Console.WriteLine(line);
		}

		/// <summary>
		/// Every line printed so far.
		/// </summary>
		public List<string> Lines
		{
			get { lock (lines) { return new List<string>(lines); } }
		}

		/// <summary>
		/// The index the next printed line gets, for WaitFor(text, timeoutMs, fromIndex).
		/// </summary>
		public int Mark()
		{
			lock (lines) { return lines.Count; }
		}

		public bool WaitFor(string text, int timeoutMs)
		{
			return WaitFor(text, timeoutMs, 0);
		}

		/// <summary>
		/// True once a line from fromIndex on contains text; false after timeoutMs.
		/// </summary>
		public bool WaitFor(string text, int timeoutMs, int fromIndex)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			lock (lines)
			{
				int i = fromIndex;
				while (true)
				{
					for (; i < lines.Count; i++)
					{
						if (lines[i].Contains(text))
						{
							return true;
						}
					}
					int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
					if (left <= 0)
					{
						return false;
					}
					Monitor.Wait(lines, left);
				}
			}
		}

		public void Dispose()
		{
			if (disposed)
			{
				return;
			}
			disposed = true;
			if (listener != null)
			{
				listener.Stop();
			}
			lock (clients)
			{
				foreach (Client c in clients)
				{
					c.tcp.Close();
				}
				clients.Clear();
			}
		}
	}
}
