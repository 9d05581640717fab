// Phone stand-in: replaces a phone running the controller app (asks the registry for a host, takes the host's connection, sends input).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ObtaNo;
using ObtaNo.Devices;
using ObtaNo.IO;
using StandIn;

namespace Phone
{
	/// <summary>
	/// Listens on 127.0.0.1 TCP and UDP, asks the registry for the host in a slot, and once the
	/// host has connected and sent its ACK, calls it over RPC and sends sensors and touches by UDP.
	/// </summary>
	public class PhoneStub : IDisposable
	{
		public const int ACCELERATION_CHANNEL = 1;
		public const int TOUCH_CHANNEL = 2;
		public const int REGISTRY_CHANNEL = 3;
		public const int GYRO_CHANNEL = 6;
		public const int ORIENTATION_CHANNEL = 7;

		private readonly string name;
		private readonly string id;
		private readonly int width;
		private readonly int height;
		private readonly int capabilities;
		private readonly int slot;
		private readonly string registryHost;
		private readonly int registryPort;
		private readonly Version version;

		private TcpListener listener;
		private UdpClient udp;
		private TcpClient registry;
		private TcpClient host;
		private IPEndPoint hostUdp;
		private readonly object sync = new object();
		private readonly object writeLock = new object();
		private int rpcSequence;
		private int invokeId;
		private readonly Dictionary<int, int> udpSequences = new Dictionary<int, int>();
		private readonly Dictionary<string, string> handlers = new Dictionary<string, string>();
		private readonly EventLog log = new EventLog();
		private volatile bool disposed;

		/// <summary>
		/// registry is HOST[:PORT]; id null gives "phone-" and a random number; version null gives
		/// SettingsManager.REQUIRED_VERSION.
		/// </summary>
		public PhoneStub(string name = "Phone", string id = null, int width = 480, int height = 320, int capabilities = 0, int slot = 1, string registry = "127.0.0.1:8088", Version version = null)
		{
			this.name = name;
			this.id = id ?? "phone-" + new Random().Next(100000, 1000000);
			this.width = width;
			this.height = height;
			this.capabilities = capabilities;
			this.slot = slot;
			int colon = registry.LastIndexOf(':');
			registryHost = colon < 0 ? registry : registry.Substring(0, colon);
			registryPort = colon < 0 ? 8088 : int.Parse(registry.Substring(colon + 1));
			this.version = version ?? SettingsManager.REQUIRED_VERSION;
		}

		public string Id { get { return id; } }
		public string Name { get { return name; } }
		public int TcpPort { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
		public int UdpPort { get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; } }

		/// <summary>
		/// True between the host's ACK and its disconnect.
		/// </summary>
		public bool Connected { get { lock (sync) { return hostUdp != null; } } }

		/// <summary>
		/// True once quit (or Dispose) has closed everything.
		/// </summary>
		public bool Closed { get { return disposed; } }

		public List<string> Lines { get { return log.Lines; } }
		public int Mark() { return log.Mark(); }
		public bool WaitFor(string text, int timeoutMs) { return log.WaitFor(text, timeoutMs, 0); }

		/// <summary>
		/// Opens the ports, then asks the registry for the host in the slot.
		/// </summary>
		public void Start()
		{
			// Binds only the loopback address, unlike a phone running the controller app, which is
			// a separate device reached over the network, so the host must run on the same machine
			// as this stub.
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			log.Print("phone " + name + " (" + id + ") tcp " + TcpPort + " udp " + UdpPort);
			Wire.StartThread(AcceptLoop);
			BMRegistryInfo info = new BMRegistryInfo();
			info.device = new iPhone(name, id);
			info.address = new BMAddress(IPAddress.Loopback, UdpPort, TcpPort);
			info.appID = "";
			info.slotID = 0;
			NetworkStream stream;
			try
			{
				registry = new TcpClient();
				registry.Connect(registryHost, registryPort);
				stream = registry.GetStream();
				Write(stream, new Handshake(SettingsManager.DISCOVERY_VERSION).WriteHandshake().Buffer);
				Write(stream, Frame(NewPacket(REGISTRY_CHANNEL, 0, new BMInvoke(0, "registry.connect", info, slot))));
			}
			catch (Exception e) when (e is SocketException || e is IOException)
			{
				log.Print("registry unreachable: " + e.Message);
				return;
			}
			log.Print("registry.connect slot " + slot);
			Wire.StartThread(() => RegistryLoop(stream));
		}

		private void RegistryLoop(NetworkStream stream)
		{
			try
			{
				byte[] body = Wire.ReadFrame(stream);
				Handshake handshake = new Handshake(SettingsManager.DISCOVERY_VERSION);
				handshake.ParseHandshake(new BMStream(body));
				if (!handshake.isValid())
				{
					log.Print("registry handshake refused");
					return;
				}
				while (true)
				{
					Packet packet = (Packet)new BMStream(Wire.ReadFrame(stream)).ReadObject();
					log.Print("registry " + packet.Message);
				}
			}
			catch (Exception e)
			{
				if (!disposed)
				{
					log.Print("registry disconnected" + (e is IOException ? "" : ": " + e.Message));
				}
			}
		}

		private void AcceptLoop()
		{
			try
			{
				while (!disposed)
				{
					TcpClient client = listener.AcceptTcpClient();
					Wire.StartThread(() => ServeHost(client));
				}
			}
			catch (Exception) {}
		}

		/// <summary>
		/// The host sends its handshake on connect; the phone answers with its own, then reads
		/// packets. A newer connection replaces an older one.
		/// </summary>
		private void ServeHost(TcpClient client)
		{
			lock (sync)
			{
				if (host != null)
				{
					host.Close();
				}
				host = client;
				hostUdp = null;
			}
			NetworkStream stream = client.GetStream();
			try
			{
				byte[] body = Wire.ReadFrame(stream);
				Handshake handshake = new Handshake(version);
				handshake.ParseHandshake(new BMStream(body));
				string hostVersion = new BMStream(body).ReadUTF();
				log.Print("host connected, handshake " + hostVersion);
				Write(stream, new Handshake(version).WriteHandshake().Buffer);
				if (!handshake.isValid())
				{
					// The host refuses this phone's version too; what it sends until it closes is ignored.
					log.Print("handshake refused: host " + hostVersion + ", phone " + version);
				}
				while (true)
				{
					Packet packet = (Packet)new BMStream(Wire.ReadFrame(stream)).ReadObject();
					if (handshake.isValid())
					{
						HandleHostPacket(packet);
					}
				}
			}
			catch (Exception e)
			{
				if (!(e is IOException) && !(e is ObjectDisposedException) && !disposed)
				{
					log.Print("host error: " + e.Message);
				}
			}
			finally
			{
				bool current;
				lock (sync)
				{
					current = host == client;
					if (current)
					{
						host = null;
						hostUdp = null;
					}
				}
				client.Close();
				if (current && !disposed)
				{
					log.Print("host disconnected");
				}
			}
		}

		private void HandleHostPacket(Packet packet)
		{
			AckPacket ack = packet.Message as AckPacket;
			BMInvoke invoke = packet.Message as BMInvoke;
			BMByteChunk chunk = packet.Message as BMByteChunk;
			if (packet.PacketType == PacketType.ACK && ack != null)
			{
				lock (sync)
				{
					hostUdp = ack.address.UnreliableEndPoint;
				}
				string hostName = ack.device != null ? ack.device.GetDeviceName() : packet.DeviceName;
				log.Print("ACK from " + hostName + " udp " + ack.address.UnreliableEndPoint);
				Call("setCapabilities", capabilities);
				Call("RequestXML", width, height, id);
			}
			else if (invoke != null)
			{
				log.Print("invoke " + invoke);
			}
			else if (chunk != null && packet.Channel == (int)BuiltinChannel.CONTROLS_CHANNEL)
			{
				// The objects are kept before the line is printed, so press works once it shows.
				string xml = Encoding.UTF8.GetString(chunk.bytes);
				string error = "";
				try
				{
					foreach (XElement o in XElement.Parse(xml).Elements("object"))
					{
						lock (sync)
						{
							handlers[(string)o.Attribute("name") ?? ""] = (string)o.Attribute("handler") ?? "";
						}
					}
				}
				catch (Exception e)
				{
					error = e.Message;
				}
				log.Print("xml " + chunk.name + ": " + xml);
				if (error != "")
				{
					log.Print("xml error: " + error);
				}
			}
			else
			{
				log.Print("packet " + packet.PacketType + " on channel " + packet.Channel + ": " + packet.Message);
			}
		}

		/// <summary>
		/// One typed command, as Program reads them from stdin.
		/// </summary>
		public void Command(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return;
			}
			string rest = line.TrimStart().Substring(words[0].Length);
			rest = rest.StartsWith(" ") ? rest.Substring(1) : rest;
			try
			{
				switch (words[0])
				{
				case "press": Press(rest.Trim()); break;
				case "call": Call(words[1], ParseArgs(words)); break;
				case "nav": Call("onNavigationString", rest.Trim()); break;
				case "key": Call("onKeyString", rest.Replace("\\n", "\n")); break;
				case "accel": SendUdp(ACCELERATION_CHANNEL, new AccelerationState(F(words[1]), F(words[2]), F(words[3]))); break;
				case "gyro": SendUdp(GYRO_CHANNEL, new GyroState(F(words[1]), F(words[2]), F(words[3]))); break;
				case "orient": SendUdp(ORIENTATION_CHANNEL, new OrientationState(F(words[1]), F(words[2]), F(words[3]), F(words[4]))); break;
				case "touch": SendUdp(TOUCH_CHANNEL, ParseTouches(words)); break;
				case "trial": Call(words[1] == "start" ? "startTrial" : words[1] == "end" ? "endTrial" : throw new FormatException("trial start|end")); break;
				case "pause": Call("bmPause"); break;
				case "parsed": Call("onControlSchemeParsed", id); break;
				case "quit": Dispose(); break;
				default: log.Print("unknown command " + words[0] + " (press, call, nav, key, accel, gyro, orient, touch, trial, pause, parsed, quit)"); break;
				}
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
			{
				log.Print("bad command '" + line + "': " + e.Message);
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
			{
				log.Print("send failed: " + e.Message);
			}
		}

		/// <summary>
		/// Runs the handler of the object with that name from the control XML: "down", then "up".
		/// </summary>
		public void Press(string objectName)
		{
			string handler;
			lock (sync)
			{
				handlers.TryGetValue(objectName, out handler);
			}
			if (string.IsNullOrEmpty(handler))
			{
				log.Print(handler == null ? "press: no object " + objectName : "press: " + objectName + " has no handler");
				return;
			}
			Call(handler, "down");
			Call(handler, "up");
		}

		/// <summary>
		/// A reliable RPC call to the host on channel 0. Before the ACK it prints "not connected".
		/// </summary>
		public void Call(string method, params object[] args)
		{
			BMInvoke invoke;
			lock (sync)
			{
				if (host == null || hostUdp == null)
				{
					log.Print("not connected");
					return;
				}
				invoke = new BMInvoke(++invokeId, method, args);
				try
				{
					Write(host.GetStream(), Frame(NewPacket((int)BuiltinChannel.MESSAGE_CHANNEL, ++rpcSequence, invoke)));
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					log.Print("send failed: " + e.Message);
					return;
				}
			}
			log.Print("sent " + invoke);
		}

		/// <summary>
		/// One Packet in one datagram to the host's ACKed UDP address, with the channel's next
		/// sequence number.
		/// </summary>
		public void SendUdp(int channel, BMExternalisable message)
		{
			IPEndPoint to;
			int sequence;
			lock (sync)
			{
				to = hostUdp;
				if (to == null)
				{
					log.Print("not connected");
					return;
				}
				int last;
				udpSequences.TryGetValue(channel, out last);
				sequence = last + 1;
				udpSequences[channel] = sequence;
			}
			BMStream output = new BMStream();
			output.WriteObject(NewPacket(channel, sequence, message));
			udp.Send(output.Buffer, output.WrittenSegment.Count, to);
			log.Print("sent " + message.GetType().Name + " on channel " + channel + " seq " + sequence);
		}

		private Packet NewPacket(int channel, int sequence, BMExternalisable message)
		{
			Packet packet = new Packet();
			packet.Channel = channel;
			packet.Sequence = sequence;
			packet.DeviceId = id;
			packet.DeviceName = name;
			packet.DeviceType = DeviceType.iPhone;
			packet.Message = message;
			return packet;
		}

		private TouchSet ParseTouches(string[] words)
		{
			if (words.Length < 5 || (words.Length - 1) % 4 != 0)
			{
				throw new FormatException("touch ID X Y PHASE [ID X Y PHASE ...]");
			}
			TouchState[] touches = new TouchState[(words.Length - 1) / 4];
			for (int i = 0; i < touches.Length; i++)
			{
				int w = 1 + 4 * i;
				TouchPhase phase;
				if (!Enum.TryParse(words[w + 3], true, out phase))
				{
					throw new FormatException("unknown phase " + words[w + 3]);
				}
				TouchState touch = new TouchState();
				touch.ScreenWidth = (short)width;
				touch.ScreenHeight = (short)height;
				touch.touchID = int.Parse(words[w], CultureInfo.InvariantCulture);
				touch.position = new Point(F(words[w + 1]), F(words[w + 2]));
				touch.phase = phase;
				touches[i] = touch;
			}
			return new TouchSet(touches);
		}

		/// <summary>
		/// call's arguments: int, float (with a '.'), true/false, else string.
		/// </summary>
		private static object[] ParseArgs(string[] words)
		{
			object[] args = new object[words.Length - 2];
			for (int i = 0; i < args.Length; i++)
			{
				string word = words[i + 2];
				int n;
				float f;
				bool isFloat = word.Contains(".") && float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
				args[i] = int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n
					: isFloat ? F(word)
					: word == "true" || word == "false" ? word == "true"
					: (object)word;
			}
			return args;
		}

		private static float F(string word)
		{
			return float.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static byte[] Frame(Packet packet)
		{
			BMStream output = new BMStream();
			output.WriteLengthPrefixedObject(packet);
			return output.Buffer;
		}

		private void Write(NetworkStream stream, byte[] bytes)
		{
			lock (writeLock)
			{
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		public void Dispose()
		{
			disposed = true;
			lock (sync)
			{
				host?.Close();
				host = null;
				hostUdp = null;
			}
			registry?.Close();
			listener?.Stop();
			udp?.Close();
		}
	}
}
