// Registry and phone stand-ins: the pieces both programs share (message frames, threads, printed event lines); the phone compiles this file too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ObtaNo.IO;

namespace StandIn
{
	internal static class Wire
	{
		/// <summary>
		/// One TCP message: an int byte count, then the body.
		/// </summary>
		public static byte[] ReadFrame(Stream stream)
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

		public static void StartThread(ThreadStart run)
		{
			Thread thread = new Thread(run);
			thread.IsBackground = true;
			thread.Start();
		}
	}

	/// <summary>
	/// Every line printed, kept so a test can wait for one.
	/// </summary>
	internal class EventLog
	{
		private readonly List<string> lines = new List<string>();

		public void Print(string line)
		{
			line = line.Replace("\r", "\\r").Replace("\n", "\\n");
			lock (lines)
			{
				lines.Add(line);
				Monitor.PulseAll(lines);
			}
			Console.WriteLine(line);
		}

		public List<string> Lines
		{
			get { lock (lines) { return new List<string>(lines); } }
		}

		public int Mark()
		{
			lock (lines) { return lines.Count; }
		}

		/// <summary>
		/// True once a line from fromIndex on contains text; false after timeoutMs.
		/// </summary>
		public bool WaitFor(string text, int timeoutMs, int fromIndex)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			int i = Math.Max(fromIndex, 0);
			lock (lines)
			{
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
	}
}
