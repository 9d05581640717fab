// Registry stand-in: the console program that runs the registry server (replaces the real registry service).
using System;

namespace Registry
{
	/// <summary>
	/// dotnet run --project stubs/Registry -- [--port 8088]. Commands on stdin: quit (EOF quits).
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			int port = 8088;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port))
				{
					i++;
				}
				else
				{
					Console.Error.WriteLine("usage: Registry [--port 8088]");
					return 2;
				}
			}
			using (RegistryServer server = new RegistryServer(port))
			{
				server.Start();
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					line = line.Trim();
					if (line == "quit")
					{
						break;
					}
					if (line != "")
					{
						Console.WriteLine("commands: quit");
					}
				}
			}
			return 0;
		}
	}
}
