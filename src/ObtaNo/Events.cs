using System;
using System.Net.Sockets;
using ObtaNo.Devices;
using ObtaNo.IO;

namespace ObtaNo
{
	/// <summary>
	/// Travels as its int value.
	/// </summary>
	public enum ControlMode
	{
		GAMEPAD,
		NAVIGATION,
		TEXT_INPUT,
		ACCELEROMETER
	}

	/// <summary>
	/// PROPERTY_CHANGED and BMStatusConnectSuccess are the names other versions give the moment a
	/// device is routed to its game, which in this version is INITIALIZED.
	/// </summary>
	public enum BMStatusEvent
	{
		INITIALIZED,
		PAUSE,
		CONTROLSCHEMEPARSED,
		PAUSE_GAME,
		RESUME_GAME,
		BMStatusNewWaitingDevice,
		BMStatusDeviceForceDisconnected,
		PROPERTY_CHANGED = INITIALIZED,
		BMStatusConnectSuccess = INITIALIZED
	}

	public delegate void BMStatusEventDelegate(BMStatusEvent status, TouchDevice device);

	public delegate void DeviceConnectionStateEvent(INetConnection connection, BMDevice device, ConnectionState fromState, ConnectionState toState);

	public delegate void ServerErrorEvent(ObtaNoException exception);

	public class ObtaNoException : Exception
	{
		public const int SOCKET_ERROR = 1;
		public const int FATAL_ERROR = 2;

		public int type;
		public string message;

		public ObtaNoException(int type, string message) : base(message)
		{
			this.type = type;
			this.message = message;
		}
	}

	public class ObtaNoSocketException : ObtaNoException
	{
		public SocketException exception;

		public ObtaNoSocketException(string message, SocketException exception) : base(SOCKET_ERROR, message)
		{
			this.exception = exception;
		}
	}

	/// <summary>
	/// Bit indexes of the flags a phone reports through setCapabilities.
	/// </summary>
	public enum BMCapability
	{
		GYROSCOPE,
		ORIENTATION
	}

	public enum TrialMode
	{
		None,
		Normal,
		InTrial
	}

	public enum BMNotificationType
	{
		INFO,
		ERROR,
		CONNECT,
		DISCONNECT
	}

	public static class SettingsManager
	{
		/// <summary>
		/// The version a phone's reliable socket must hand shake with.
		/// </summary>
		public static Version REQUIRED_VERSION = new Version(1, 0, 0);

		/// <summary>
		/// The version the registry's socket must hand shake with.
		/// </summary>
		public static Version DISCOVERY_VERSION = new Version(2, 0, 0);

		public static string UID = "";
		public static bool isSeriouslyFunControlled = false;
		public static int WRITE_BUFFER_SIZE = 1024;

		public static void SetRequiredVersion(Version version)
		{
			REQUIRED_VERSION = version;
		}
	}
}
