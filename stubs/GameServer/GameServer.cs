// Stand-in of the game's API server (the real one is not in the repo): plain, in-memory, loopback only.
// Rules:
// - Listens on http://127.0.0.1:PORT/ only; API under /az_baiwandati/. GET and HEAD /avatar/N.png give
//   a generated 8x8 PNG. Any other path: 404. Requests are handled off the caller's thread, one at a time.
// - Wire: GET params in the query "code" = UrlEncode(Encrypt("?k1=v1&k2=v2")); POST in the form field
//   "data", URL-encoded once more. Reply: 200 (400 for a refusal) with body UrlEncode(Encrypt(json)),
//   json = {"code":200|400,"message":...,"data":...}. Money: yuan, 2 decimals; coins (tcash) = cash x 10000.
// - login/uid: an empty or unknown uid gets a new one (100001, 100002, ...); a known one is kept.
//   Every other path except core/a with a uid login/uid never gave: {"error":40001,"msg":...}.
// - core/a: a=1 b=2; a=0 while Review is on (off unless the data file has "review": true).
// - Day counters (reset on a new calendar day): 3 doubles (shared by r_double, double, five_double),
//   3 timed rewards, today's red bag, the four bags.
// - core/info: nickname "玩家"+uid; five_count 5, five_curr = right answers up to 5, task_tx once it is 5;
//   ten_open 1 after the first right answer; is_five once core/is_five; num = timed rewards left today;
//   time = seconds until 60 s after the last core/ling (0 before any). core/ling: +0.1 and num-1, time 60;
//   refused while time > 0 or num is 0. core/is_five marks is_five.
// - Quiz over the data file's questions: getTi shows question curr_ti; is_add_ti "1" moves to the next
//   (so does "0" once the current one is answered); the last one stays. is_video 1 on even, is_video_cha
//   1 on every 3rd question number; kill_time from the data file (30). default_num = chances (3).
// - dati/result: marks the question answered; is_end 1 once every question is answered. ok: +0.01, right
//   answers+1, red 1/2/3 in turn (1: red packet r_money 0.1 kept for r_draw, 2: chest money 0.2 kept for
//   draw, 3: none); is_red 1 at every 5th right answer. no: one chance less (down to 0). add_num: 3 again.
// - r_draw adds the kept red packet (with its doubles); draw adds the chest; five_draw adds 0.5 once per
//   5 right answers. r_double/double/five_double (id = the last id given): x10 and one double less;
//   ids are "" once no doubles are left; stop_double = none left, stop_num = doubles left.
// - dati/end: money = 0.1 x right answers, count_video 3, video = left to watch, is_end_get = claimed;
//   dati/video: one less; end_draw: once, after the bank is done and the 3 videos are watched.
// - getTiLian: per category 1-4 a counter ti_num (is_add_ti "1" moves on, cycling the category's
//   questions), ok_ti = ti_num-1, is_video/is_video_cha as in the quiz.
// - video/in counts views per type. tuixy/url: invite link with the uid. tuixy/order: the uid's
//   withdrawals (state 1). share/info from the data file's invitees: count = tier 1, td_money = tier 1
//   money, ts_money = tier 2 money, ready_activate_money = tier 3 pending money, money = td+ts less what
//   was withdrawn. share/fetch moves money into an order; refused (400, code 400) when none is left.
//   share/share_list: the invitees of that tier, avatar http://127.0.0.1:PORT/avatar/N.png.
// - red_packet: check_today status = today's bag opened, is_video 1 once the uid has a right answer;
//   today: opens it, +0.5 (once a day). Four bags "1".."4" (0.05 x n): status 1 closed, get opens (2),
//   double_four x10 (double_num+1), status 3 and double 1 after the second double.
// - ad_task: thresholds 1 2 3 5 8 10 15 20 30 against right answers; draw opens a reached bag (+0.1),
//   double x10, is_double 1 after the second double; money -1 while closed.
// - sign: seven-day cycle counted in calendar days from the uid's first day (day 0 today for a new uid);
//   is_auto from the data file's sign_auto; sign/go signs today (+0.1 x day number, once); sign/double
//   (day "today" or 0-6) doubles a signed day once.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace GameServer
{
	public class Server
	{
		static readonly JsonSerializerOptions kJson = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly int[] kThresholds = { 1, 2, 3, 5, 8, 10, 15, 20, 30 };
		static readonly HashSet<string> kPaths = new HashSet<string>
		{
			"core/info", "core/ling", "core/is_five", "dati/getTi", "dati/result", "dati/add_num", "dati/r_draw",
			"dati/r_double", "dati/draw", "dati/double", "dati/five_draw", "dati/five_double", "dati/end",
			"dati/video", "dati/end_draw", "dati/getTiLian", "tuixy/url", "tuixy/order", "share/info",
			"share/fetch", "share/share_list", "video/in", "red_packet/check_today", "red_packet/today",
			"red_packet/info", "red_packet/get", "red_packet/double_four", "ad_task/init", "ad_task/draw",
			"ad_task/double", "sign/info", "sign/go", "sign/double",
		};

		/// <summary>A reward kept for drawing or doubling; Drawn = paid out (for a sign-in: doubled).</summary>
		class Reward
		{
			public double Amount;
			public bool Drawn;
			public string Id = "";
		}

		class User
		{
			public string Uid;
			public DateTime First = DateTime.Today, Day = DateTime.MinValue;
			public double Cash, Withdrawn;
			public int Cur = 1, Done, Right, Chances = 3, Doubles, Lings, FiveDrawn, EndVideos = 3, Ids;
			public bool Answered, IsFive, EndGot;
			public DateTime? LastLing;
			public double TodayAward;
			public int[] Bags = new int[4], BagDoubles = new int[4];
			public double[] BagAward = new double[4];
			public double[] Task = Enumerable.Repeat(-1.0, 9).ToArray();
			public int[] TaskDoubles = new int[9];
			public Dictionary<string, Reward> Rewards = new Dictionary<string, Reward>();
			public Dictionary<string, int> Practice = new Dictionary<string, int>(), Videos = new Dictionary<string, int>();
			public Dictionary<DateTime, Reward> Signs = new Dictionary<DateTime, Reward>();
			public JsonArray Orders = new JsonArray();
		}

		readonly object gate = new object();
		readonly Dictionary<string, User> users = new Dictionary<string, User>();
		readonly List<string> log = new List<string>();
		readonly JsonNode data;
		HttpListener listener;

		public int Port { get; private set; }
		public string BaseUrl => "http://127.0.0.1:" + Port + "/az_baiwandati/";
		public bool Review { get; set; }
		public List<string> Log { get { lock (gate) { return new List<string>(log); } } }

		public Server(string dataFile = null)
		{
			data = JsonNode.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json")));
			Review = data["review"]?.GetValue<bool>() == true;
		}

		/// <summary>Port 0 takes a free loopback port.</summary>
		public void Start(int port = 0)
		{
			for (int attempt = 0; ; attempt++)
			{
				int p = port;
				if (p == 0)
				{
					TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
					probe.Start();
					p = ((IPEndPoint)probe.LocalEndpoint).Port;
					probe.Stop();
				}
				listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
				try
				{
					listener.Start();
					Port = p;
					break;
				}
				catch (HttpListenerException) when (port == 0 && attempt < 5)
				{
					listener.Close();
				}
			}
			HttpListener l = listener;
			new Thread(() =>
			{
				while (l.IsListening)
				{
					try
					{
						HttpListenerContext ctx = l.GetContext();
						ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
					}
					catch (Exception)
					{
						break;
					}
				}
			}) { IsBackground = true, Name = "GameServer" }.Start();
		}

		public void Stop()
		{
			if (listener != null)
			{
				listener.Close();
				listener = null;
			}
		}

		void Serve(HttpListenerContext ctx)
		{
			try
			{
				HttpListenerRequest req = ctx.Request;
				string raw = req.RawUrl ?? "/";
				int qi = raw.IndexOf('?');
				string path = qi < 0 ? raw : raw.Substring(0, qi);
				string cipher = qi < 0 ? null : HttpUtility.ParseQueryString(raw.Substring(qi))["code"];
				if (req.HasEntityBody)
				{
					using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8))
					{
						// An urlencoded form, or multipart when the client attaches a file.
						string text = reader.ReadToEnd();
						Match part = Regex.Match(text, "name=\"?data\"?\r\n(?:.+\r\n)*\r\n(.*?)\r\n--");
						string form = part.Success ? part.Groups[1].Value : HttpUtility.ParseQueryString(text)["data"];
						if (form != null)
						{
							cipher = HttpUtility.UrlDecode(form);
						}
					}
				}
				int status;
				byte[] body;
				string type = "text/plain; charset=utf-8";
				lock (gate)
				{
					if (path.StartsWith("/avatar/") && path.EndsWith(".png") && int.TryParse(path.Substring(8, path.Length - 12), out int n))
					{
						log.Add(path.Substring(1));
						status = 200;
						body = Png(n);
						type = "image/png";
					}
					else if (path.StartsWith("/az_baiwandati/"))
					{
						string api = path.Substring("/az_baiwandati/".Length);
						string plain = cipher == null ? "" : EncryptDecipherTool.Decipher(cipher);
						log.Add(api + plain);
						JsonObject json = Handle(api, Params(plain), out status);
						body = json == null ? Encoding.UTF8.GetBytes("Not Found")
							: Encoding.UTF8.GetBytes(HttpUtility.UrlEncode(EncryptDecipherTool.Encrypt(json.ToJsonString(kJson))));
					}
					else
					{
						log.Add(path.TrimStart('/'));
						status = 404;
						body = Encoding.UTF8.GetBytes("Not Found");
					}
				}
				ctx.Response.StatusCode = status;
				ctx.Response.ContentType = type;
				ctx.Response.ContentLength64 = body.Length;
				if (req.HttpMethod != "HEAD")
				{
					ctx.Response.OutputStream.Write(body, 0, body.Length);
				}
				ctx.Response.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("GameServer: " + e.Message);
				try { ctx.Response.Abort(); } catch (Exception) { }
			}
		}

		/// <summary>"?k1=v1&amp;k2=v2" as the client builds it (no escaping).</summary>
		static Dictionary<string, string> Params(string plain)
		{
			Dictionary<string, string> p = new Dictionary<string, string>();
			foreach (string pair in plain.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				p[eq < 0 ? pair : pair.Substring(0, eq)] = eq < 0 ? "" : pair.Substring(eq + 1);
			}
			return p;
		}

		static double R(double x) => Math.Round(x, 2, MidpointRounding.AwayFromZero);

		static JsonObject Reply(int code, string message, JsonNode d) =>
			new JsonObject { ["code"] = code, ["message"] = message, ["data"] = d ?? new JsonObject() };

		static JsonObject Ok(out int status, JsonNode d, string message = "ok")
		{
			status = 200;
			return Reply(200, message, d);
		}

		static JsonObject No(out int status, string message)
		{
			status = 400;
			return Reply(400, message, null);
		}

		JsonArray Questions => data["questions"].AsArray();
		string Avatar(int n) => "http://127.0.0.1:" + Port + "/avatar/" + n + ".png";
		static JsonObject Ti(JsonNode q) => new JsonObject
		{
			["issue"] = q["issue"].GetValue<string>(), ["result"] = q["result"].GetValue<int>(),
			["count"] = q["check"].AsArray().Count, ["check"] = q["check"].DeepClone(),
		};

		static int LingWait(User u) => u.LastLing == null ? 0
			: Math.Max(0, (int)Math.Ceiling(60 - (DateTime.Now - u.LastLing.Value).TotalSeconds));

		string NewId(User u) => u.Doubles > 0 ? u.Uid + "-" + (++u.Ids) : "";

		double Tier(int tier) => R(data["invitees"].AsArray().Where(i => (int)i["tier"] == tier).Sum(i => (double)i["one_money"]));

		JsonObject Handle(string path, Dictionary<string, string> p, out int status)
		{
			string Q(string k) => p.TryGetValue(k, out string v) ? v : "";
			if (path == "core/a")
			{
				return Ok(out status, new JsonObject { ["a"] = Review ? 0 : 1, ["b"] = 2 });
			}
			if (path == "login/uid")
			{
				if (!users.TryGetValue(Q("uid"), out User nu))
				{
					nu = new User { Uid = (100001 + users.Count).ToString() };
					users[nu.Uid] = nu;
				}
				return Ok(out status, new JsonObject { ["uid"] = nu.Uid });
			}
			status = 404;
			if (!kPaths.Contains(path))
			{
				return null;
			}
			status = 200;
			if (!users.TryGetValue(Q("uid"), out User u))
			{
				return new JsonObject { ["error"] = 40001, ["msg"] = "登录已失效，请重新登录" };
			}
			DateTime today = DateTime.Today;
			if (u.Day != today)
			{
				u.Day = today;
				u.Doubles = 3;
				u.Lings = 3;
				u.LastLing = null;
				u.TodayAward = 0;
				for (int i = 0; i < 4; i++)
				{
					u.Bags[i] = 1;
					u.BagDoubles[i] = 0;
					u.BagAward[i] = R(0.05 * (i + 1));
				}
			}
			int n = Questions.Count;
			int five = Math.Min(u.Right, 5);
			int signDay = (today - u.First).Days % 7;
			int.TryParse(Q("click_pos"), out int pos);
			int.TryParse(Q("r_id"), out int bag);
			bag--;
			u.Rewards.TryGetValue(path == "dati/five_double" ? "f" : path == "dati/r_double" ? "r" : "c", out Reward rw);
			switch (path)
			{
				case "core/info":
					return Ok(out status, new JsonObject
					{
						["tcash"] = (long)Math.Round(u.Cash * 10000), ["cash"] = R(u.Cash), ["nickname"] = "玩家" + u.Uid,
						["task_tx"] = five == 5, ["ten_open"] = u.Right > 0 ? 1 : 0, ["time"] = LingWait(u), ["num"] = u.Lings,
						["five_count"] = 5, ["five_curr"] = five, ["is_five"] = u.IsFive ? 1 : 0,
					});
				case "core/ling":
					if (u.Lings == 0 || LingWait(u) > 0)
					{
						return No(out status, u.Lings == 0 ? "明日再来！" : "还需等待" + LingWait(u) + "秒");
					}
					u.Cash = R(u.Cash + 0.1);
					u.Lings--;
					u.LastLing = DateTime.Now;
					return Ok(out status, new JsonObject { ["time"] = 60, ["num"] = u.Lings }, "领取成功，+0.1元");
				case "core/is_five":
					u.IsFive = true;
					return Ok(out status, null);
				case "dati/getTi":
					if ((Q("is_add_ti") == "1" || (Q("is_add_ti") == "0" && u.Answered)) && u.Cur < n)
					{
						u.Cur++;
						u.Answered = false;
					}
					return Ok(out status, new JsonObject
					{
						["is_end"] = u.Done >= n ? 1 : 0, ["default_num"] = u.Chances, ["curr_ti"] = u.Cur,
						["tcash"] = (long)Math.Round(u.Cash * 10000), ["cash"] = R(u.Cash), ["ok_ti"] = u.Right,
						["kill_time"] = (int?)data["kill_time"] ?? 30, ["is_video"] = u.Cur % 2 == 0 ? 1 : 0,
						["is_video_cha"] = u.Cur % 3 == 0 ? 1 : 0, ["ti"] = Ti(Questions[u.Cur - 1]),
					});
				case "dati/result":
				{
					bool ok = Q("is") == "ok";
					u.Done = Math.Max(u.Done, u.Cur);
					u.Answered = true;
					int red = 0;
					if (ok)
					{
						u.Right++;
						u.Cash = R(u.Cash + 0.01);
						red = (u.Right - 1) % 3 + 1;
						if (red == 1)
						{
							u.Rewards["r"] = new Reward { Amount = 0.1, Id = NewId(u) };
						}
						else if (red == 2)
						{
							u.Rewards["c"] = new Reward { Amount = 0.2 };
						}
					}
					else
					{
						u.Chances = Math.Max(0, u.Chances - 1);
					}
					return Ok(out status, new JsonObject
					{
						["money"] = ok ? 0.2 : 0, ["defalut_num"] = u.Chances, ["red"] = red,
						["is_red"] = ok && u.Right % 5 == 0 ? 1 : 0, ["is_end"] = u.Done >= n ? 1 : 0,
						["stop_double"] = u.Doubles == 0, ["stop_num"] = u.Doubles,
						["r_money"] = red == 1 ? 0.1 : 0, ["r_double_id"] = red == 1 ? u.Rewards["r"].Id : "",
					});
				}
				case "dati/add_num":
					u.Chances = 3;
					return Ok(out status, new JsonObject { ["default_num"] = u.Chances });
				case "dati/r_draw":
				case "dati/draw":
				case "dati/five_draw":
				{
					string k = path == "dati/r_draw" ? "r" : path == "dati/draw" ? "c" : "f";
					if (k == "f" && u.FiveDrawn < u.Right / 5)
					{
						u.FiveDrawn++;
						u.Rewards["f"] = new Reward { Amount = 0.5 };
					}
					if (!u.Rewards.TryGetValue(k, out Reward d) || d.Drawn)
					{
						return No(out status, "没有可领取的奖励");
					}
					d.Drawn = true;
					u.Cash = R(u.Cash + d.Amount);
					if (k != "r")
					{
						d.Id = NewId(u);
					}
					return Ok(out status, new JsonObject
					{
						["money"] = R(d.Amount), ["r_money"] = R(d.Amount), ["double_id"] = d.Id,
						["stop_double"] = u.Doubles == 0, ["stop_num"] = u.Doubles,
					});
				}
				case "dati/r_double":
				case "dati/double":
				case "dati/five_double":
					if (rw == null || rw.Id == "" || rw.Id != Q("id") || u.Doubles == 0)
					{
						return No(out status, "今日翻倍次数已用完");
					}
					if (rw.Drawn)
					{
						u.Cash = R(u.Cash + rw.Amount * 9);
					}
					rw.Amount = R(rw.Amount * 10);
					u.Doubles--;
					rw.Id = NewId(u);
					return Ok(out status, new JsonObject
					{
						["r_double_id"] = rw.Id, ["double_id"] = rw.Id, ["r_money"] = rw.Amount, ["money"] = rw.Amount,
						["stop_num"] = u.Doubles,
					});
				case "dati/end":
				case "dati/video":
					if (path == "dati/video")
					{
						u.EndVideos = Math.Max(0, u.EndVideos - 1);
					}
					return Ok(out status, new JsonObject
					{
						["money"] = R(0.1 * u.Right), ["count_video"] = 3, ["video"] = u.EndVideos, ["is_end_get"] = u.EndGot,
					});
				case "dati/end_draw":
					if (u.EndGot || u.Done < n || u.EndVideos > 0)
					{
						return No(out status, u.EndGot ? "奖励已领取" : u.Done < n ? "关卡未完成" : "还需看" + u.EndVideos + "条视频");
					}
					u.EndGot = true;
					u.Cash = R(u.Cash + 0.1 * u.Right);
					return Ok(out status, new JsonObject { ["money"] = R(0.1 * u.Right) }, "奖励已领取!");
				case "dati/getTiLian":
				{
					JsonArray list = data["practice"]?[Q("type")]?.AsArray();
					if (list == null || list.Count == 0)
					{
						return No(out status, "没有这个分类");
					}
					u.Practice.TryGetValue(Q("type"), out int num);
					if (num == 0 || Q("is_add_ti") == "1")
					{
						num++;
					}
					u.Practice[Q("type")] = num;
					return Ok(out status, new JsonObject
					{
						["ti_num"] = num, ["ok_ti"] = num - 1, ["is_video"] = num % 2 == 0 ? 1 : 0,
						["is_video_cha"] = num % 3 == 0 ? 1 : 0, ["ti"] = Ti(list[(num - 1) % list.Count]),
					});
				}
				case "tuixy/url":
					return Ok(out status, new JsonObject
					{
						["url"] = BaseUrl + "invite?uid=" + u.Uid + "&from=" + Q("from") + "&qd=" + Q("qd"),
						["share_title"] = "百万答题", ["share_desc"] = "答题赢现金，快来和我一起玩！", ["share_img"] = Avatar(0),
					});
				case "tuixy/order":
					return Ok(out status, u.Orders.DeepClone());
				case "share/info":
				{
					double td = Tier(1), ts = Tier(2);
					return Ok(out status, new JsonObject
					{
						["count"] = data["invitees"].AsArray().Count(i => (int)i["tier"] == 1), ["ready_activate_money"] = Tier(3),
						["money"] = R(Math.Max(0, td + ts - u.Withdrawn)), ["td_money"] = td, ["ts_money"] = ts,
					});
				}
				case "share/fetch":
				{
					double money = R(Tier(1) + Tier(2) - u.Withdrawn);
					if (money <= 0)
					{
						return No(out status, "没有可提现的金额");
					}
					u.Withdrawn = R(u.Withdrawn + money);
					u.Orders.Add(new JsonObject
					{
						["created_at"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["tx_price"] = money, ["state"] = 1,
					});
					return Ok(out status, null, "提现申请已提交，等待审核");
				}
				case "share/share_list":
				{
					JsonArray list = new JsonArray();
					JsonArray all = data["invitees"].AsArray();
					for (int i = 0; i < all.Count; i++)
					{
						if (((int)all[i]["tier"]).ToString() == Q("type"))
						{
							JsonObject row = all[i].DeepClone().AsObject();
							row.Remove("tier");
							row["user_info"] = new JsonObject { ["avatar"] = Avatar(i + 1), ["nickname"] = (string)row["nickname"] };
							list.Add(row);
						}
					}
					return Ok(out status, list);
				}
				case "video/in":
					u.Videos.TryGetValue(Q("type"), out int views);
					u.Videos[Q("type")] = ++views;
					return Ok(out status, new JsonObject { ["type"] = Q("type"), ["count"] = views });
				case "red_packet/check_today":
					return Ok(out status, new JsonObject { ["status"] = u.TodayAward > 0, ["is_video"] = u.Right > 0 ? 1 : 0 });
				case "red_packet/today":
					if (u.TodayAward > 0)
					{
						return No(out status, "今日红包已领取");
					}
					u.TodayAward = 0.5;
					u.Cash = R(u.Cash + 0.5);
					return Ok(out status, new JsonObject { ["award"] = 0.5 });
				case "red_packet/info":
					return Ok(out status, new JsonArray(Enumerable.Range(0, 4).Select(i => (JsonNode)new JsonObject
					{
						["list"] = (i + 1).ToString(), ["status"] = u.Bags[i], ["award"] = u.BagAward[i], ["double_num"] = u.BagDoubles[i],
					}).ToArray()));
				case "red_packet/get":
					if (bag < 0 || bag > 3 || u.Bags[bag] != 1)
					{
						return No(out status, "红包已打开");
					}
					u.Bags[bag] = 2;
					u.Cash = R(u.Cash + u.BagAward[bag]);
					return Ok(out status, new JsonObject { ["award"] = u.BagAward[bag], ["stop_double"] = false });
				case "red_packet/double_four":
					if (bag < 0 || bag > 3 || u.Bags[bag] != 2)
					{
						return No(out status, "不能翻倍");
					}
					u.Cash = R(u.Cash + u.BagAward[bag] * 9);
					u.BagAward[bag] = R(u.BagAward[bag] * 10);
					if (++u.BagDoubles[bag] == 2)
					{
						u.Bags[bag] = 3;
					}
					return Ok(out status, new JsonObject { ["award"] = u.BagAward[bag], ["double"] = u.Bags[bag] == 3 ? 1 : 0 });
				case "ad_task/init":
					return Ok(out status, new JsonObject
					{
						["ti"] = new JsonArray(kThresholds.Select(t => (JsonNode)t).ToArray()), ["ok_num"] = u.Right,
						["task"] = new JsonArray(Enumerable.Range(0, 9).Select(i => (JsonNode)new JsonObject
						{
							["money"] = u.Task[i], ["is_double"] = u.TaskDoubles[i] >= 2 ? 1 : 0, ["double_num"] = u.TaskDoubles[i],
						}).ToArray()),
					});
				case "ad_task/draw":
					if (pos < 0 || pos > 8 || u.Right < kThresholds[pos] || u.Task[pos] >= 0)
					{
						return No(out status, "正确题数不够，去答题！");
					}
					u.Task[pos] = 0.1;
					u.Cash = R(u.Cash + 0.1);
					return Ok(out status, new JsonObject { ["money"] = 0.1, ["stop_double"] = false });
				case "ad_task/double":
					if (pos < 0 || pos > 8 || u.Task[pos] < 0 || u.TaskDoubles[pos] >= 2)
					{
						return No(out status, "不能翻倍");
					}
					u.Cash = R(u.Cash + u.Task[pos] * 9);
					u.Task[pos] = R(u.Task[pos] * 10);
					u.TaskDoubles[pos]++;
					return Ok(out status, new JsonObject { ["num"] = u.Task[pos], ["is_double"] = u.TaskDoubles[pos] >= 2 ? 1 : 0 });
				case "sign/info":
					return Ok(out status, new JsonArray(Enumerable.Range(0, 7).Select(i =>
					{
						u.Signs.TryGetValue(today.AddDays(i - signDay), out Reward s);
						return (JsonNode)new JsonObject
						{
							["is_auto"] = (int)data["sign_auto"][i], ["is_today"] = i == signDay, ["sign"] = s != null ? 1 : 0,
							["award"] = s != null ? s.Amount : R(0.1 * (i + 1)), ["double"] = s != null && s.Drawn ? 1 : 0,
						};
					}).ToArray()));
				case "sign/go":
					if (u.Signs.ContainsKey(today))
					{
						return No(out status, "今日已签到");
					}
					u.Signs[today] = new Reward { Amount = R(0.1 * (signDay + 1)) };
					u.Cash = R(u.Cash + u.Signs[today].Amount);
					return Ok(out status, new JsonObject { ["award"] = u.Signs[today].Amount, ["stop_double"] = false }, "签到成功！");
				case "sign/double":
				{
					DateTime day = today;
					if (Q("day") != "today")
					{
						day = int.TryParse(Q("day"), out int d) && d >= 0 && d < 7 ? today.AddDays(d - signDay) : DateTime.MinValue;
					}
					if (!u.Signs.TryGetValue(day, out Reward s) || s.Drawn)
					{
						return No(out status, s == null ? "当天未签到" : "已翻倍");
					}
					s.Drawn = true;
					u.Cash = R(u.Cash + s.Amount);
					s.Amount = R(s.Amount * 2);
					return Ok(out status, new JsonObject { ["award"] = s.Amount }, "翻倍成功！");
				}
			}
			return null;
		}

		/// <summary>An 8x8 RGB PNG whose colour follows n.</summary>
		static byte[] Png(int n)
		{
			MemoryStream raw = new MemoryStream();
			for (int y = 0; y < 8; y++)
			{
				raw.WriteByte(0);
				for (int x = 0; x < 8; x++)
				{
					raw.Write(new[] { (byte)(n * 97), (byte)(n * 57 + x * 16), (byte)(180 + y * 8) });
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
			{
				zs.Write(raw.ToArray());
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(png, "IHDR", new byte[] { 0, 0, 0, 8, 0, 0, 0, 8, 8, 2, 0, 0, 0 });
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream s, string type, byte[] d)
		{
			byte[] td = Encoding.ASCII.GetBytes(type).Concat(d).ToArray();
			uint crc = 0xFFFFFFFF;
			foreach (byte b in td)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			s.Write(Be((uint)d.Length));
			s.Write(td);
			s.Write(Be(~crc));
		}

		static byte[] Be(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
	}
}
