// Shared start for every test: a private HOME, fresh saved values, the game started as the example
// starts it, frames run until a condition holds, and a failure when game code logged an exception.
extern alias server;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using BestHTTP;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected static readonly string Home = Path.Combine(Path.GetTempPath(), "GameTests-" + Environment.ProcessId);
	protected readonly List<string> Logs = new List<string>();
	readonly List<string> exceptions = new List<string>();

	static GameTest()
	{
		Directory.CreateDirectory(Home);
		Environment.SetEnvironmentVariable("HOME", Home);
		AppDomain.CurrentDomain.ProcessExit += (s, e) =>
		{
			try
			{
				Directory.Delete(Home, true);
			}
			catch (IOException)
			{
			}
		};
	}

	protected GameTest()
	{
		Application.logMessageReceived += OnLog;
		PlayerPrefs.DeleteAll();
	}

	void OnLog(string message, string stack, LogType type)
	{
		lock (Logs)
		{
			Logs.Add(message);
			if (type == LogType.Exception)
				exceptions.Add(message + "\n" + stack);
		}
	}

	public void Dispose()
	{
		GameHost.Stop();
		Application.logMessageReceived -= OnLog;
		Assert.Empty(exceptions);
	}

	protected static server::GameServer.Server Server => GameHost.Server;
	protected static List<string> Requests => GameHost.Server.Log;
	protected static ApplicationData Data => ApplicationData.Instance;

	protected bool Logged(string text)
	{
		lock (Logs)
			return Logs.Any(l => l.Contains(text));
	}

	protected int Count(string text)
	{
		lock (Logs)
			return Logs.Count(l => l.Contains(text));
	}

	protected static int Requested(string prefix) => Requests.Count(l => l.StartsWith(prefix));

	/// <summary>Runs frames until the condition holds; fails after the time limit.</summary>
	protected static void RunUntil(Func<bool> done, double seconds = 5)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done())
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting");
			PlayerLoop.RunFrame();
			Thread.Sleep(5);
		}
	}

	protected static GameObject Obj(string path)
	{
		GameObject go = GameHost.Lookup(path);
		Assert.True(go != null, "no object " + path);
		return go;
	}

	protected static bool Shown(string path) => GameHost.Lookup(path)?.activeInHierarchy == true;
	/// <summary>The Text at PATH, or null while there is none; nothing is created.</summary>
	protected static string TextOf(string path) => GameHost.Lookup(path) is GameObject go && go.TryGetComponent(out Text t) ? t.text : null;
	protected static string SpriteOf(string path) => GameHost.Lookup(path) is GameObject go && go.TryGetComponent(out Image i) ? i.sprite?.name : null;
	protected static void Click(string path) => Assert.Null(GameHost.Click(path));

	/// <summary>The toast's text while it can be seen, else null.</summary>
	protected static string Toast
	{
		get
		{
			Text text = GameHost.Lookup("Canvas/dialog/Text")?.GetComponent<Text>();
			return text != null && text.color.a > 0 ? text.text : null;
		}
	}

	/// <summary>The default data file, edited, in a temp file.</summary>
	protected static string DataFile(Action<JsonNode> edit)
	{
		JsonNode data = Default.DeepClone();
		edit(data);
		string path = Path.Combine(Home, Guid.NewGuid() + ".json");
		File.WriteAllText(path, data.ToJsonString());
		return path;
	}

	protected static readonly JsonNode Default = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));

	/// <summary>One of AudioManager's four sources: bgSource, effectSource, gameSource, timeSource.</summary>
	protected static AudioSource Audio(string field) =>
		(AudioSource)typeof(AudioManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AudioManager.Instance);

	/// <summary>Waits for quiz question n (of the default bank) and clicks its right or a wrong option.</summary>
	protected static void Answer(int n, bool right)
	{
		JsonNode q = Default["questions"][n - 1];
		RunUntil(() => Shown("Canvas/game") && TextOf("Canvas/game/broad/number") == "第" + n + "题" && TextOf("Canvas/game/broad/questionbg/question") == (string)q["issue"]);
		int result = (int)q["result"];
		int before = Requested("dati/result");
		Click("Canvas/game/broad/optionbg/" + (right ? result - 1 : result == 1 ? 1 : 0));
		RunUntil(() => Requested("dati/result") > before);
	}

	/// <summary>How many replies from PATH have been logged by APIRequest.</summary>
	protected int Replies(string path)
	{
		lock (Logs)
			return Logs.Count(l => l.Contains("Response:") && l.Contains("/" + path + "?"));
	}

	/// <summary>Sets a field of the signed-in user's state in the server stand-in, to reach a state quickly.</summary>
	protected static void SetServerUser(string field, object value)
	{
		var users = (System.Collections.IDictionary)typeof(server::GameServer.Server).GetField("users", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server);
		object user = users[Data.UID];
		user.GetType().GetField(field).SetValue(user, value);
	}

	/// <summary>One request through APIRequest (uid by default), frames run until its reply; gives the reply's text.</summary>
	protected static string Fetch(string path, string key = "uid", string value = null, HTTPMethods method = HTTPMethods.Get, string upload = null)
	{
		string text = null;
		bool success = false;
		APIRequest.Create().Send(method, path, new Dictionary<string, string> { { key, value ?? Data.UID } }, (r, ok, t) =>
		{
			success = ok;
			text = t;
		}, upload);
		RunUntil(() => text != null);
		Assert.True(success, text);
		return text;
	}

	/// <summary>Through the loading screen to the login panel.</summary>
	protected static void ToLogin(string dataFile = null, bool review = false)
	{
		GameHost.Start(dataFile);
		GameHost.Server.Review = review;
		RunUntil(() => GameHost.Lookup("Canvas/login/Login") != null, 6);
	}

	/// <summary>Play, then until core/info has filled the home panel.</summary>
	protected static void ToHome(string dataFile = null, bool review = false)
	{
		ToLogin(dataFile, review);
		Click("Canvas/login/Login");
		RunUntil(() => TextOf("Canvas/home/avatar/count") is string count && count != "");
	}
}
