// Phone stand-in: the console program that runs one phone and reads its typed commands (replaces the controller app on a phone).
using System;

namespace Phone
{
	/// <summary>
	/// dotnet run --project stubs/Phone -- [--name NAME] [--id ID] [--width W --height H] [--caps N]
	/// [--slot N] [--registry HOST[:PORT]] [--version V]; then commands on stdin (EOF quits).
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			string name = "Phone", id = null, registry = "127.0.0.1:8088";
			int width = 480, height = 320, caps = 0, slot = 1;
			Version version = null;
			try
			{
				for (int i = 0; i < args.Length; i += 2)
				{
					string value = args[i + 1];
					switch (args[i])
					{
					case "--name": name = value; break;
					case "--id": id = value; break;
					case "--width": width = int.Parse(value); break;
					case "--height": height = int.Parse(value); break;
					case "--caps": caps = int.Parse(value); break;
					case "--slot": slot = int.Parse(value); break;
					case "--registry": registry = value; break;
					case "--version": version = new Version(value); break;
					default: throw new FormatException("unknown option " + args[i]);
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine("usage: Phone [--name NAME] [--id ID] [--width W --height H] [--caps N] [--slot N] [--registry HOST[:PORT]] [--version V]");
				return 2;
			}
			using (PhoneStub phone = new PhoneStub(name, id, width, height, caps, slot, registry, version))
			{
				phone.Start();
				string line;
				while (!phone.Closed && (line = Console.ReadLine()) != null)
				{
					phone.Command(line);
				}
			}
			return 0;
		}
	}
}
