// Start of the game's API server stand-in: dotnet run --project stubs/GameServer -- PORT [DATAFILE]
using System;
using System.Threading;

namespace GameServer
{
	static class Program
	{
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 0;
			Server server = new Server(args.Length > 1 ? args[1] : null);
			server.Start(port);
			Console.WriteLine(server.BaseUrl);
			Console.WriteLine("Enter or Ctrl+C stops it.");
			ManualResetEventSlim done = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				done.Set();
			};
			// With no standard input (end of file at once) only Ctrl+C stops it.
			new Thread(() =>
			{
				if (Console.ReadLine() != null)
				{
					done.Set();
				}
			}) { IsBackground = true }.Start();
			done.Wait();
			server.Stop();
		}
	}
}
