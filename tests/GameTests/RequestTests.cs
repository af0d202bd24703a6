// Rules of APIRequest: the parameter string and cipher, error 40001, no network, downloads and the
// content size, time-out and cancel, headers, raw POST and upload, and the test-server flag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BestHTTP;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class RequestTests : GameTest
{
	/// <summary>A loopback listener that records each request whole and answers "ok", or never answers.</summary>
	sealed class Capture : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system choose a free port, and Url reads that port from the started
		/// listener.
		/// </summary>
		readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		public readonly List<string> Seen = new List<string>();
		public string Url => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/x";

		/// <summary>
		/// With answer false, a connection is read but never answered or closed, so the client
		/// waits until it times out or is cancelled.
		/// </summary>
		public Capture(bool answer)
		{
			listener.Start();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						TcpClient client = listener.AcceptTcpClient();
						NetworkStream stream = client.GetStream();
						MemoryStream got = new MemoryStream();
						byte[] buffer = new byte[8192];
						while (true)
						{
							// Reading stops when the peer closes, or once the bytes hold the
							// headers plus the Content-Length body. Example: with the blank line
							// at index 100 and Content-Length 9, reading stops at 113 bytes.
							int read = stream.Read(buffer, 0, buffer.Length);
							if (read == 0)
								break;
							got.Write(buffer, 0, read);
							string text = Encoding.UTF8.GetString(got.ToArray());
							int head = text.IndexOf("\r\n\r\n");
							Match length = Regex.Match(text, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
							if (head >= 0 && got.Length >= head + 4 + (length.Success ? int.Parse(length.Groups[1].Value) : 0))
								break;
						}
						// Seen is locked because the test thread reads it through Count and the
						// Sent helper while this thread writes to it.
						lock (Seen)
							Seen.Add(Encoding.UTF8.GetString(got.ToArray()));
						if (answer)
						{
							stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok"));
							client.Close();
						}
					}
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true }.Start();
		}

		public int Count
		{
			get { lock (Seen) return Seen.Count; }
		}

		/// <summary>
		/// Stopping the listener makes the blocked AcceptTcpClient throw, and the empty catch then
		/// ends the thread.
		/// </summary>
		public void Dispose() => listener.Stop();
	}

	static readonly Dictionary<string, string> Args = new Dictionary<string, string> { { "uid", "1" } };

	[Fact]
	public void ParamsUrlAndCipher_EmptyDictGivesEmpty_NonCipherTextUnchanged()
	{
		// A null value is written with nothing after "=", and an empty dictionary gives "" with no
		// "?".
		Assert.Equal("?a=1&b=", APIRequest.ParamsUrlFromDict(new Dictionary<string, string> { { "a", "1" }, { "b", null } }));
		Assert.Equal("", APIRequest.ParamsUrlFromDict(new Dictionary<string, string>()));
		// Decipher returns text that is not cipher text unchanged, while Encrypt followed by
		// Decipher returns non-ASCII input as it was.
		Assert.Equal("Time Out!", EncryptDecipherTool.Decipher("Time Out!"));
		Assert.Equal("{\"a\":1}", EncryptDecipherTool.Decipher("{\"a\":1}"));
		Assert.NotEqual("?uid=中", EncryptDecipherTool.Encrypt("?uid=中"));
		Assert.Equal("?uid=中", EncryptDecipherTool.Decipher(EncryptDecipherTool.Encrypt("?uid=中")));
	}

	[Fact]
	public void Error40001_BroadcastAsRefreshLoginStatusBeforeTheCallback()
	{
		GameHost.Start();
		object[] broadcast = null;
		EventManager.Instance.Register("RefreshLoginStatus", args => broadcast = args);
		bool? broadcastFirst = null;
		string text = null;
		// uid 999999 makes the test server reply with error 40001. The callback still gets ok as
		// true, and the broadcast must already be set when it runs.
		APIRequest.Create().Send(HTTPMethods.Get, "core/info", new Dictionary<string, string> { { "uid", "999999" } }, (r, ok, t) =>
		{
			broadcastFirst = ok && broadcast != null;
			text = t;
		});
		RunUntil(() => text != null);
		Assert.True(broadcastFirst);
		Assert.Equal(40001, JSON.Parse(text)["error"].AsInt);
		// The broadcast carries the message as a JSONNode, and the message is also logged.
		Assert.Equal("登录已失效，请重新登录", (string)(JSONNode)broadcast[0]);
		Assert.True(Logged("登录已失效"));
		broadcast = null;
		// A request that does not return 40001 broadcasts nothing.
		Fetch("login/uid", "uid", "");
		Assert.Null(broadcast);
	}

	[Fact]
	public void NoNetwork_CallbackAtOnceWithFailure_NothingSent()
	{
		GameHost.Start();
		NetworkReachability was = Application.internetReachability;
		try
		{
			// Reachability is restored in finally so that later tests see the real value.
			Application.internetReachability = NetworkReachability.NotReachable;
			bool? success = null;
			string text = null;
			APIRequest.Create().Send(HTTPMethods.Get, "login/uid", Args, (r, ok, t) =>
			{
				success = ok;
				text = t;
			});
			// With no network, the callback runs inside Send itself, so the result is checked
			// straight away. After 0.2 of play no request has reached the server.
			Assert.False(success);
			Assert.Equal("NetworkReachability NotReachable", text);
			PlayerLoop.Run(0.2);
			Assert.Empty(Requests);
		}
		finally
		{
			Application.internetReachability = was;
		}
	}

	[Fact]
	public void Download_ProgressReachesOne_TmpForceAndErrorRules_ContentSize_EmptyReply()
	{
		GameHost.Start();
		string url = "http://127.0.0.1:" + Server.Port + "/avatar/3.png";
		// Each run downloads into a fresh directory under Home.
		string dir = Directory.CreateDirectory(Path.Combine(Home, Guid.NewGuid().ToString())).FullName;
		List<float> progress = new List<float>();
		(bool, int, string)? done = null;
		void Download(string file, bool force = false, string from = null)
		{
			// done is reset before each download so that every wait sees only that download's
			// result.
			done = null;
			APIRequest.Create().DownloadFile(from ?? url, Path.Combine(dir, file), (r, p) => progress.Add(p), (r, ok, code, path) => done = (ok, code, path), force);
		}

		// A target ending in .tmp is downloaded, and the callback reports that .tmp path. The last
		// progress value is 1, and the file starts with the PNG signature.
		Download("a.png.tmp");
		RunUntil(() => done != null);
		Assert.Equal((true, 200, Path.Combine(dir, "a.png.tmp")), done);
		Assert.Equal(1f, progress.Last());
		byte[] png = File.ReadAllBytes(Path.Combine(dir, "a.png.tmp"));
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));

		File.WriteAllText(Path.Combine(dir, "b.png"), "old");
		// When b.png already exists and force is off, the callback comes back at once with 200 and
		// the old content is left as it is. Asking for b.png.tmp also reports b.png, and only one
		// avatar/3.png request has been made so far.
		Download("b.png");
		Assert.Equal((true, 200, Path.Combine(dir, "b.png")), done);
		Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "b.png")));
		Download("b.png.tmp");
		Assert.Equal((true, 200, Path.Combine(dir, "b.png")), done);
		Assert.Equal(1, Requested("avatar/3.png"));

		File.WriteAllText(Path.Combine(dir, "c.png.tmp"), "junk");
		// An existing .tmp file does not count as done. The callback is still pending straight
		// after the call, and the junk content is replaced by the download.
		Download("c.png.tmp");
		Assert.Null(done);
		RunUntil(() => done != null);
		Assert.Equal(png, File.ReadAllBytes(Path.Combine(dir, "c.png.tmp")));
		// force downloads over an existing b.png.
		Download("b.png", true);
		RunUntil(() => done != null);
		Assert.Equal(png, File.ReadAllBytes(Path.Combine(dir, "b.png")));
		// A missing resource fails with code 404.
		Download("d.png.tmp", false, url.Replace("avatar", "none"));
		RunUntil(() => done != null);
		Assert.Equal((false, 404), (done.Value.Item1, done.Value.Item2));

		string size = null;
		bool sizeOk = false;
		// The content size arrives as text equal to the PNG's byte length. A HEAD request made
		// with Send succeeds with an empty body.
		APIRequest.Create().RequestContentSize(url, null, (r, ok, t) =>
		{
			sizeOk = ok;
			size = t;
		});
		RunUntil(() => size != null);
		Assert.True(sizeOk);
		Assert.Equal(png.Length.ToString(), size);
		string empty = null;
		APIRequest.Create().Send(HTTPMethods.Head, url, null, (r, ok, t) => empty = ok ? t : "failed");
		RunUntil(() => empty != null);
		Assert.Equal("", empty);
	}

	[Fact]
	public void TimeOutAndCancel_CallbackFailsWithTheirText()
	{
		GameHost.Start();
		using Capture silent = new Capture(false);
		bool success = true;
		string text = null;
		// Against a server that never answers, a 0.3 timeout fails the callback with "Time Out!"
		// within the limit of 3.
		APIRequest.Create().SetTimeOut(0.3).Send(HTTPMethods.Get, silent.Url, Args, (r, ok, t) =>
		{
			success = ok;
			text = t;
		});
		RunUntil(() => text != null, 3);
		Assert.False(success);
		Assert.Equal("Time Out!", text);

		text = null;
		success = true;
		APIRequest request = APIRequest.Create().Send(HTTPMethods.Get, silent.Url, Args, (r, ok, t) =>
		{
			success = ok;
			text = t;
		});
		// The count of 2 includes the timed-out request, so the test cancels only after this
		// second request has reached the server, and the callback then reports "Aborted".
		RunUntil(() => silent.Count == 2);
		request.Cancel();
		RunUntil(() => text != null);
		Assert.False(success);
		Assert.Equal("Aborted", text);
	}

	[Fact]
	public void HeadersFromNativeCode_RawPost_AndAvatarUpload_AsSent()
	{
		GameHost.Start();
		using Capture capture = new Capture(true);
		// Sends with a callback that counts only a successful "ok" reply, waits for it, and
		// returns the last raw request seen.
		string Sent(Action<APIRequest.APIResponseCallback> send)
		{
			bool done = false;
			send((r, ok, t) => done = ok && t == "ok");
			RunUntil(() => done);
			lock (capture.Seen)
				return capture.Seen.Last();
		}

		string plain = Sent(cb => APIRequest.Create().Send(HTTPMethods.Get, capture.Url, Args, cb));
		// Parameters go out as a code query value. Before the native headers arrive, os is
		// "andriod" and version is "301".
		Assert.StartsWith("GET /x?code=", plain);
		Assert.Contains("\r\nos: andriod\r\n", plain);
		Assert.Contains("\r\nversion: 301\r\n", plain);
		ToHome();
		// After ToHome the native headers dictionary is filled in. Requests then carry os android,
		// version 3.0.1 and a channel, but not the device name.
		RunUntil(() => APIRequest.nativeHeadersDict != null);
		string native = Sent(cb => APIRequest.Create().Send(HTTPMethods.Get, capture.Url, Args, cb));
		Assert.Contains("\r\nos: android\r\n", native);
		Assert.Contains("\r\nversion: 3.0.1\r\n", native);
		Assert.Contains("\r\nchannel: standin\r\n", native);
		Assert.DoesNotContain("StandinDevice", native);

		// SendRawData posts the given body as it is, after the blank line.
		string raw = Sent(cb => APIRequest.Create().SendRawData(capture.Url, "{\"k\":\"中\"}", cb));
		Assert.StartsWith("POST /x ", raw);
		Assert.EndsWith("\r\n\r\n{\"k\":\"中\"}", raw);

		string jpg = Path.Combine(Home, "upload.jpg");
		File.WriteAllText(jpg, "JPEGDATA");
		// With an existing file, the POST is multipart: the image goes in the avatar_file field as
		// avatar.jpg, beside a data field. With a missing file, it falls back to a urlencoded body
		// that starts with data=.
		string upload = Sent(cb => APIRequest.Create().Send(HTTPMethods.Post, capture.Url, Args, cb, jpg));
		Assert.Contains("multipart/form-data", upload);
		Assert.Contains("name=\"avatar_file\"; filename=\"avatar.jpg\"", upload);
		Assert.Contains("image/jpeg\r\n\r\nJPEGDATA", upload);
		Assert.Contains("name=\"data\"", upload);
		string missing = Sent(cb => APIRequest.Create().Send(HTTPMethods.Post, capture.Url, Args, cb, jpg + ".none"));
		Assert.Contains("application/x-www-form-urlencoded", missing);
		Assert.Contains("\r\n\r\ndata=", missing);
	}

	[Fact]
	public void TestServerFlag_KeptInPlayerPrefs_ReadBackOnlyWithAStoredUrl()
	{
		bool was = APIRequest.bUseTestServer;
		try
		{
			// Setting a test URL stores both the URL and the flag. Clearing it with "" and false
			// keeps the stored URL and writes the flag as 0.
			APIRequest.setTestUrlPersistent("http://test.example/", true);
			Assert.True(APIRequest.bUseTestServer);
			Assert.Equal("http://test.example/", PlayerPrefs.GetString("Persistent_Test_Url"));
			Assert.Equal(1, PlayerPrefs.GetInt("use_test_url"));
			APIRequest.setTestUrlPersistent("", false);
			Assert.False(APIRequest.bUseTestServer);
			Assert.Equal("http://test.example/", PlayerPrefs.GetString("Persistent_Test_Url"));
			Assert.Equal(0, PlayerPrefs.GetInt("use_test_url"));
			// initTestUrlConfig sets the flag from use_test_url while a URL is stored, but after
			// DeleteAll the flag stays false even with use_test_url at 1.
			PlayerPrefs.SetInt("use_test_url", 1);
			APIRequest.initTestUrlConfig();
			Assert.True(APIRequest.bUseTestServer);
			APIRequest.bUseTestServer = false;
			PlayerPrefs.DeleteAll();
			PlayerPrefs.SetInt("use_test_url", 1);
			APIRequest.initTestUrlConfig();
			Assert.False(APIRequest.bUseTestServer);
		}
		finally
		{
			// The flag is restored so that later tests use their earlier server choice.
			APIRequest.bUseTestServer = was;
		}
	}
}
