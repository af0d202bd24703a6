// Starts the game and plays the Unity player's part: frames run only while a `wait` lasts.
//   dotnet run --project example [-- DATAFILE]
// Commands: click PATH | wait SECONDS | show | quit
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		GameHost.Start(args.Length > 0 ? args[0] : null);
		Console.WriteLine("Game started, server stand-in at " + GameHost.Server.BaseUrl);
		Console.WriteLine("Commands: click PATH | wait SECONDS | show | quit   (e.g. wait 3, show, click Canvas/login/Login)");
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] parts = line.Trim().Split(' ', 2);
			string arg = parts.Length > 1 ? parts[1].Trim() : "";
			switch (parts[0])
			{
				case "click":
					Console.WriteLine(GameHost.Click(arg) ?? "clicked " + arg);
					break;
				case "wait":
					double seconds;
					if (double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
						PlayerLoop.Run(seconds);
					else
						Console.WriteLine("wait SECONDS");
					break;
				case "show":
					foreach (string shown in GameHost.Show())
						Console.WriteLine(shown);
					break;
				case "quit":
					PlayerPrefs.Save();
					GameHost.Stop();
					return;
				case "":
					break;
				default:
					Console.WriteLine("Commands: click PATH | wait SECONDS | show | quit");
					break;
			}
		}
		PlayerPrefs.Save();
		GameHost.Stop();
	}
}
