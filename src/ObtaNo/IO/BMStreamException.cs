/*
 * Thrown by BMStream on overruns and unknown or unregistered types.
 */
using System;

namespace ObtaNo.IO
{
	public class BMStreamException : Exception
	{
		public BMStreamException(string message) : base(message) {}
	}
}
