using System;
using System.Reflection;
using ObtaNo.Devices;
using ObtaNo.Util.Logging;

namespace ObtaNo.IO
{
	/// <summary>
	/// Reliable RPC channel. An arriving BMInvoke runs the public method of that name on Client (or,
	/// when Client has none, on BMConnection), on the thread that pumps BMMessengerService, with
	/// CurrentDevice set to this channel's device.
	/// </summary>
	public class MessageChannel : NetChannel
	{
		private static ILogger log = LoggerFactory.GetLogger("MessageChannel");

		/// <summary>
		/// The device whose message is being run.
		/// </summary>
		public static BMDevice CurrentDevice;

		private object client;
		private int invokeId = 0;

		public MessageChannel(int channel) : base(channel)
		{
			reliability = ConnectionReliability.RELIABLE_ORDERED;
			threadSafe = true;
		}

		public object Client
		{
			get { return client; }
			set { client = value; }
		}

		public void Call(BMDevice toDevice, string method, params object[] args)
		{
			Call(toDevice, method, null, args);
		}

		/// <summary>
		/// Sends the call to toDevice. A responder is accepted, but replies come back as calls of
		/// their own, so it is not called.
		/// </summary>
		public void Call(BMDevice toDevice, string method, Responder responder, params object[] args)
		{
			SendPacket(Packet.CreatePacket(PacketType.DATA, new BMInvoke(++invokeId, method, args)), toDevice);
		}

		private static MethodInfo FindMethod(object target, BMInvoke invoke)
		{
			MethodInfo method = null;
			foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (m.Name == invoke.Method && m.GetParameters().Length == invoke.Arguments.Length)
				{
					method = m;
				}
			}
			return method;
		}

		public override void ReadPacket(Packet packet)
		{
			BMInvoke invoke = packet.Message as BMInvoke;
			if (invoke == null || client == null)
			{
				return;
			}
			object target = client;
			MethodInfo method = FindMethod(client, invoke);
			if (method == null && BMConnection.getInstance() != null)
			{
				// A call that the game's handler does not answer is BMConnection's own.
				target = BMConnection.getInstance();
				method = FindMethod(target, invoke);
			}
			if (method == null)
			{
				log.Warn("No method {0} with {1} arguments on {2}", invoke.Method, invoke.Arguments.Length, client.GetType().Name);
				return;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] args = new object[parameters.Length];
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					object value = invoke.Arguments[i];
					Type type = parameters[i].ParameterType;
					if (value != null && !type.IsInstanceOfType(value))
					{
						value = type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type);
					}
					args[i] = value;
				}
				CurrentDevice = Device;
				object result = method.Invoke(target, args);
				if (invoke.ReturnMethod != "")
				{
					Call(Device, invoke.ReturnMethod, result == null ? new object[0] : new object[] { result });
				}
			}
			catch (Exception e)
			{
				Exception cause = e is TargetInvocationException ? e.InnerException : e;
				log.Error("Error running {0}: {1}", invoke.Method, cause);
			}
		}
	}

	/// <summary>
	/// Reliable channel for named blocks of bytes, such as the control XML.
	/// </summary>
	public class ByteChannel : NetChannel
	{
		public ByteChannel() : base((int)BuiltinChannel.CONTROLS_CHANNEL)
		{
			reliability = ConnectionReliability.RELIABLE_ORDERED;
		}

		public void SendBytes(BMDevice toDevice, string name, ArraySegment<byte> bytes)
		{
			SendPacket(Packet.CreatePacket(PacketType.DATA, new BMByteChunk(name, bytes)), toDevice);
		}

		/// <summary>
		/// Bytes only go out from the host.
		/// </summary>
		public override void ReadPacket(Packet packet) {}
	}
}
