using System;
using System.Net.Sockets;

namespace ObtaNo.IO
{
	/// <summary>
	/// Not derived from Exception. It carries a type code, a message and an optional
	/// SocketException, and is passed to ISocketListener.SocketFailed rather than thrown.
	/// </summary>
	public class BMSocketException
	{
		// Constants to represent equvilant exception types
		public const int SOCKET_FAILED = 1001;
		public const int SOCKET_GENERAL_ERROR = 1002;
		public const int SOCKET_FAILED_SAFE = 1003;
		public const int SOCKET_PARSE_ERROR = 1004;

		// Message portion of exception
		public string Message;
		
		// Type of exception
		public int type;
		
		// Exception filed
		public SocketException exception;

		/// <summary>
		/// Default constructor for BMSocketException
		/// </summary>
		/// <param name="type">The type of exception</param>
		/// <param name="message">Message from the exception</param>
		/// <param name="exception">Exception which caused this exception, if any</param>
		public BMSocketException(int type, string message, SocketException exception)
		{
			this.type = type;
			Message = message;
			this.exception = exception;
		}
	}
}
