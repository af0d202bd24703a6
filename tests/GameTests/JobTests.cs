// One short test per job of JOBS.md, each through the game as the example starts it.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JobTests : GameTest
{
	[Fact]
	public void Job01_LoadingScreen_FillsBarOverTwoSecondsThenShowsLogin()
	{
		// The clock starts before GameHost.Start, so the range check below covers the whole
		// loading screen, and a login panel that appears before 1.9 seconds fails the test.
		Stopwatch clock = Stopwatch.StartNew();
		GameHost.Start();
		Text text = Obj("HomeScene/Slider/Text").GetComponent<Text>();
		List<string> bar = new List<string>();
		// The bar text is sampled once per frame until the login button exists, with a six-second
		// limit instead of the default five.
		RunUntil(() =>
		{
			bar.Add(text.text);
			return GameHost.Lookup("Canvas/login/Login") != null;
		}, 6);
		Assert.InRange(clock.Elapsed.TotalSeconds, 1.9, 6);
		// At least one sample must show a middle percentage from 1 to 99, since the pattern
		// rejects 0 and three digits, so a bar that jumps straight to 100% fails.
		Assert.Contains(bar, t => Regex.IsMatch(t, @"^加载中\.\.\.[1-9]\d?%$"));
		Assert.Equal("加载中...100%", bar.Last());
		Assert.Equal(0, Data.Check);
		// Lookup must find no HomeScene object at all, which is stricter than the scene only being
		// hidden.
		Assert.Null(GameHost.Lookup("HomeScene"));
		Assert.True(Shown("Canvas/login"));
		Assert.False(Shown("Canvas/home"));
	}

	[Fact]
	public void Job02_Login_PlayGoesHome()
	{
		ToLogin();
		Assert.True(Shown("Canvas/login/wxLogin"));
		Click("Canvas/login/Login");
		// No frames run between the click and these checks, so the switch from login to home has
		// to happen inside the click; playing without WeChat leaves isLogin at 0.
		Assert.False(Shown("Canvas/login"));
		Assert.True(Shown("Canvas/home"));
		Assert.Equal(0, Data.isLogin);
	}

	[Fact]
	public void Job03_Home_FillsCoinsTipsAndOpensDailyBagOnFirstStart()
	{
		ToHome();
		// The count shows coins, a line break and their yuan value; later in this test 5000 shows
		// as 0.5 yuan, and 1000 as 0.1 in Job04, so 10000 coins make one yuan.
		Assert.Equal("0\n≈<size=20>0元</size>", TextOf("Canvas/home/avatar/count"));
		Assert.Equal("100001", Data.UID);
		RunUntil(() => TextOf("Canvas/home/getBtn/time") == "点击领取");
		// A new user has answered none of the 5 questions needed before withdrawal, so both the
		// tip and the bag counter start from zero.
		Assert.Equal("答到第5题后可提现哟~还差5题", TextOf("Canvas/home/tips/tips"));
		Assert.Equal("0/5", TextOf("Canvas/home/tips/bag/1"));
		Assert.True(Shown("Canvas/home/tips"));
		foreach (string money in new[] { "avatar/tixian", "inviteBtn", "practiceBtn", "getBtn", "signBtn", "everyBtn", "manybagBtn" })
			Assert.True(Shown("Canvas/home/" + money), money);
		Assert.False(Shown("Canvas/home/activeBtn"));
		Assert.False(Shown("Canvas/home/tenBtn"));
		Assert.True(Shown("Canvas/everyDayRedBagPanel"));
		// Today's bag is opened by a direct request while the panel is still up; only after the
		// close is the home count expected to reach 5000.
		Fetch("red_packet/today");
		Click("Canvas/everyDayRedBagPanel/close");
		RunUntil(() => TextOf("Canvas/home/avatar/count") == "5000\n≈<size=20>0.5元</size>");
	}

	[Fact]
	public void Job04_TimedReward_VideoThenRewardToastAndRefresh()
	{
		ToHome();
		RunUntil(() => TextOf("Canvas/home/getBtn/time") == "点击领取");
		Click("Canvas/home/getBtn");
		RunUntil(() => Toast != null);
		Assert.Equal("领取成功，+0.1元", Toast);
		Assert.True(Logged("[Android] reward video shown"));
		Assert.Equal(1, Requested("video/in?uid=100001&type=12&"));
		RunUntil(() => TextOf("Canvas/home/avatar/count") == "1000\n≈<size=20>0.1元</size>");
		// The countdown restarts at one minute; the pattern accepts 00:01:00 and 00:00:50 to
		// 00:00:59, so a few elapsed seconds do not fail the check.
		Assert.Matches(@"^00:0(0:5\d|1:00)$", TextOf("Canvas/home/getBtn/time"));
		// GameHost.Click returns a message instead of null when the target cannot be clicked,
		// which is how a disabled button is asserted.
		Assert.Equal("Canvas/home/getBtn is not enabled", GameHost.Click("Canvas/home/getBtn"));
	}

	[Fact]
	public void Job05_Sound_VoiceButtonMutesAndRestoresAll()
	{
		ToHome();
		AudioSource bg = Audio("bgSource");
		Assert.Equal("bg", bg.clip.name);
		Assert.True(bg.isPlaying);
		Click("Canvas/home/voice");
		Assert.Equal("voiceClose", SpriteOf("Canvas/home/voice"));
		// Muting must reach all four sources, not only the background one that is playing.
		foreach (string source in new[] { "bgSource", "effectSource", "gameSource", "timeSource" })
			Assert.True(Audio(source).mute, source);
		Click("Canvas/home/voice");
		Assert.Equal("voiceOpen", SpriteOf("Canvas/home/voice"));
		foreach (string source in new[] { "bgSource", "effectSource", "gameSource", "timeSource" })
			Assert.False(Audio(source).mute, source);
	}

	[Fact]
	public void Job06_Quiz_ShowsQuestionAndReportsRightAnswer()
	{
		ToHome();
		Click("Canvas/home/answerBtn");
		RunUntil(() => Shown("Canvas/game") && TextOf("Canvas/game/broad/questionbg/question") == "一年有几个季节？");
		Assert.Equal("第1题", TextOf("Canvas/game/broad/number"));
		Assert.Equal("0题", TextOf("Canvas/game/broad/rightNum"));
		Assert.Equal(new[] { "两个", "四个", "六个" }, Enumerable.Range(0, 3).Select(i => TextOf("Canvas/game/broad/optionbg/" + i + "/0")));
		// The first question has three options, so the fourth option slot stays hidden.
		Assert.False(Shown("Canvas/game/broad/optionbg/3"));
		Assert.InRange(int.Parse(TextOf("Canvas/game/broad/time/time")), 25, 30);
		// Option 1 holds the right answer; its sprite changes at once, with no frame run, while
		// the result request is awaited afterwards.
		Click("Canvas/game/broad/optionbg/1");
		Assert.Equal("optionRight", SpriteOf("Canvas/game/broad/optionbg/1"));
		RunUntil(() => Requested("dati/result?uid=100001&is=ok") == 1);
	}

	[Fact]
	public void Job07_QuizRewards_RedPacketDoubledThenDrawnAndNextQuestion()
	{
		ToHome();
		Click("Canvas/home/answerBtn");
		Answer(1, true);
		RunUntil(() => TextOf("Canvas/game/passBag1/3") == "+<size=72>0.1</size>");
		Assert.Equal("点击翻10倍\n<size=24>今日剩余3次</size>", TextOf("Canvas/game/passBag1/5/0"));
		// Slot 5 plays a type 8 video, multiplies the packet tenfold from 0.1 to 1 and lowers the
		// day's remaining doublings from 3 to 2.
		Click("Canvas/game/passBag1/5");
		RunUntil(() => TextOf("Canvas/game/passBag1/3") == "+<size=72>1</size>");
		Assert.Equal("点击翻10倍\n<size=24>今日剩余2次</size>", TextOf("Canvas/game/passBag1/5/0"));
		Assert.Equal(1, Requested("video/in?uid=100001&type=8&"));
		Click("Canvas/game/passBag1/0");
		RunUntil(() => TextOf("Canvas/game/broad/number") == "第2题");
		Assert.False(Shown("Canvas/game/passBag1"));
		// The draw request carries r_money=0.1, the undoubled amount, although 1 was shown; the
		// cash balance is then read straight from core/info.
		Assert.Equal(1, Requested("dati/r_draw?uid=100001&r_money=0.1"));
		Assert.Equal("1.01", (string)JSON.Parse(Fetch("core/info"))["data"]["cash"]);
	}

	[Fact]
	public void Job08_FinishPanel_FromHomeWhenBankIsDone_VideosThenClaim()
	{
		// The bank is cut to its first question, so after one right answer it is done and the
		// answer button opens the finish panel instead of a question.
		ToHome(DataFile(d => d["questions"] = new JsonArray(d["questions"][0].DeepClone())));
		Click("Canvas/home/answerBtn");
		Answer(1, true);
		Click("Canvas/game/back");
		Click("Canvas/home/answerBtn");
		RunUntil(() => TextOf("Canvas/finish/1/2") is string t && t != "");
		Assert.Equal("0.1<size=48>元</size>", TextOf("Canvas/finish/1/2"));
		// Each of the first three clicks on slot 4 counts one more video, checked by the watched
		// count from 1 to 3; the fourth click claims, shows a toast and sends dati/end_draw once.
		for (int seen = 1; seen <= 3; seen++)
		{
			Click("Canvas/finish/1/4");
			RunUntil(() => TextOf("Canvas/finish/1/3") == "看3条视频领最高100现金 <color=#F03838FF>(已看" + seen + "条)</color>");
		}
		Click("Canvas/finish/1/4");
		RunUntil(() => Toast != null);
		Assert.Equal("奖励已领取!", Toast);
		Assert.Equal("finishDoneBtn", SpriteOf("Canvas/finish/1/4"));
		Assert.Equal(1, Requested("dati/end_draw"));
		Click("Canvas/finish/1/5");
		// The share link is built from the local server's port, the user id and fixed from and qd
		// values.
		RunUntil(() => Logged("[Android] WeChat share http://127.0.0.1:" + Server.Port + "/az_baiwandati/invite?uid=100001&from=0&qd=1 | 百万答题"));
		// The banner count is taken before closing, so exactly one more hide must come from the
		// close button.
		int hidden = Count("[Android] banner hidden");
		Click("Canvas/finish/0");
		Assert.False(Shown("Canvas/finish"));
		Assert.Equal(hidden + 1, Count("[Android] banner hidden"));
	}

	[Fact]
	public void Job09_Practice_PickCategoryAnswerAndContinue()
	{
		ToHome();
		Click("Canvas/home/practiceBtn");
		Assert.False(Shown("Canvas/home"));
		// Category buttons exist only after a wait, so btn2 is looked up frame by frame before the
		// click.
		RunUntil(() => GameHost.Lookup("Canvas/practicePanel/btn2") != null);
		Click("Canvas/practicePanel/btn2");
		RunUntil(() => TextOf("Canvas/practiceGamePanel/broad/questionbg/question") == "《静夜思》的作者是谁？");
		Assert.Equal("第1题", TextOf("Canvas/practiceGamePanel/broad/number"));
		Click("Canvas/practiceGamePanel/broad/optionbg/0");
		Assert.Equal("optionRight", SpriteOf("Canvas/practiceGamePanel/broad/optionbg/0"));
		// After one practice answer the continue panel shows the count; its jixu button loads
		// question 2 and hides the panel.
		Assert.Equal("恭喜你已答1题", TextOf("Canvas/practiceGamePanel/continue/tips"));
		Click("Canvas/practiceGamePanel/continue/jixu");
		RunUntil(() => TextOf("Canvas/practiceGamePanel/broad/number") == "第2题");
		Assert.Equal("“三人行”的下一句是？", TextOf("Canvas/practiceGamePanel/broad/questionbg/question"));
		Assert.False(Shown("Canvas/practiceGamePanel/continue"));
		// Exactly one practice request for category 2 with is_add_ti=1 is expected over the whole
		// test.
		Assert.Equal(1, Requested("dati/getTiLian?uid=100001&type=2&is_add_ti=1"));
	}

	[Fact]
	public void Job10_DailyRedBag_FirstBagAsksWeChatLoginThenOpensTodaysBag()
	{
		ToHome();
		RunUntil(() => Data.isOpen == 1);
		Assert.True(Shown("Canvas/everyDayRedBagPanel/firstBag"));
		// The first click only starts WeChat login, raising isLogin to 1, and must not request
		// today's bag; the second click opens it and shows +0.5.
		Click("Canvas/everyDayRedBagPanel/firstBag/1/2");
		RunUntil(() => Data.isLogin == 1);
		Assert.True(Logged("[Android] WeChat login"));
		Assert.Equal(0, Requested("red_packet/today"));
		Click("Canvas/everyDayRedBagPanel/firstBag/1/2");
		RunUntil(() => TextOf("Canvas/everyDayRedBagPanel/unopen/1/0") == "+0.5");
		Assert.False(Shown("Canvas/everyDayRedBagPanel/firstBag"));
	}

	[Fact]
	public void Job11_SignIn_SignsTodayOnOpening()
	{
		ToHome();
		Click("Canvas/home/signBtn");
		// Opening the panel is enough to sign: no day is clicked, yet sign/go and a type 17 video
		// request are each expected once.
		RunUntil(() => TextOf("Canvas/signPanel/days/today/1") == "+0.1");
		Assert.Equal("点击翻倍", TextOf("Canvas/signPanel/days/today/2"));
		Assert.Equal("签到成功！", Toast);
		Assert.Equal("dayToday", SpriteOf("Canvas/signPanel/days/today"));
		// Later slots are labelled by day number, slot 1 as 2天 up to slot 6 as 7天, and remain
		// unsigned.
		Assert.Equal("2天", TextOf("Canvas/signPanel/days/1/2"));
		Assert.Equal("7天", TextOf("Canvas/signPanel/days/6/2"));
		Assert.Equal("未签到", TextOf("Canvas/signPanel/days/6/1"));
		Assert.Equal(1, Requested("sign/go?uid=100001"));
		Assert.Equal(1, Requested("video/in?uid=100001&type=17&"));
	}

	[Fact]
	public void Job12_ManyBags_OpensAReachedBag()
	{
		ToHome();
		Click("Canvas/home/answerBtn");
		Answer(1, true);
		Click("Canvas/game/back");
		Click("Canvas/home/manybagBtn");
		// The wait ends when the ninth bag, index 8, shows its 30-question goal.
		RunUntil(() => TextOf("Canvas/manybagPanel/bagTrans/8/0") == "30题");
		Assert.Equal("累计答对1题", TextOf("Canvas/manybagPanel/bagTrans/0/2/0"));
		Click("Canvas/manybagPanel/bagTrans/0");
		RunUntil(() => Shown("Canvas/manybagPanel/bagTrans/0/2"));
		Assert.Equal("+0.1", TextOf("Canvas/manybagPanel/bagTrans/0/2/1"));
		Assert.Equal("点击翻10倍", TextOf("Canvas/manybagPanel/bagTrans/0/2/2"));
		// Bag 0 is reached by the single right answer; opening it sends ad_task/draw with
		// click_pos=0.
		Assert.Equal(1, Requested("ad_task/draw?uid=100001&click_pos=0"));
	}

	[Fact]
	public void Job13_Invite_ShowsTotalsAndWithdraws()
	{
		ToHome();
		Click("Canvas/home/inviteBtn");
		const string main = "Canvas/invitePanel/Scroll View/Viewport/Content/main/";
		RunUntil(() => TextOf(main + "count") is string c && c != "");
		// The total of 0.35 equals the two middle amounts, 0.27 and 0.08, added together.
		Assert.Equal("0.35<size=30>元</size>", TextOf(main + "count"));
		Assert.Equal("已邀请的人数：2人", TextOf(main + "invitecount"));
		Assert.Equal("0.15<size=12>元</size>", TextOf(main + "readactive/count"));
		Assert.Equal("0.27<size=24>元</size>", TextOf("Canvas/invitePanel/Scroll View/Viewport/Content/middle/tudi"));
		Assert.Equal("0.08<size=24>元</size>", TextOf("Canvas/invitePanel/Scroll View/Viewport/Content/middle/tusun"));
		Click(main + "tixian");
		// Withdrawing drops the total to 0 and sends share/fetch once.
		RunUntil(() => TextOf(main + "count") == "0<size=30>元</size>");
		Assert.Equal("提现申请已提交，等待审核", Toast);
		Assert.Equal(1, Requested("share/fetch"));
	}

	[Fact]
	public void Job14_OtherHomeButtons_WithdrawPanelInviteFigureDeviceInfo()
	{
		ToHome();
		Click("Canvas/home/avatar/tixian");
		Assert.True(Shown("Canvas/tixianPanel"));
		Assert.True(Logged("[Android] interstitial shown"));
		Click("Canvas/home/man");
		Assert.True(Shown("Canvas/invitePanel"));
		Click("Canvas/home/Button");
		Assert.True(Logged("[Android] device info page"));
		Assert.Equal("Canvas/home/tips/bag is not enabled", GameHost.Click("Canvas/home/tips/bag"));
	}

	[Fact]
	public void Job15_Toast_ShowsThenFadesOut()
	{
		ToLogin();
		DialogPanel.Instance.showDialog("你好");
		// After one frame the toast text and the dialog image are fully opaque; within four
		// seconds both fade to alpha 0, when Toast gives null.
		PlayerLoop.RunFrame();
		Assert.Equal("你好", Toast);
		Assert.Equal(1f, Obj("Canvas/dialog").GetComponent<Image>().color.a);
		RunUntil(() => Toast == null, 4);
		Assert.Equal(0f, Obj("Canvas/dialog").GetComponent<Image>().color.a);
	}

	[Fact]
	public void Job16_SavedValues_KeptInThePrefsFile()
	{
		ToHome();
		// The values are read back from the prefs file on disk, so they must have been saved, not
		// only held in memory.
		JsonNode saved = JsonNode.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "prefs.json")));
		Assert.Equal("100001", (string)saved["UID"]);
		Assert.Equal(0, (int)saved["Check"]);
		Assert.Equal(1, (int)saved["isOpen"]);
	}

	[Fact]
	public void Job17_Requests_EncryptedGetAndPostReachTheServer()
	{
		GameHost.Start();
		// No frames run before this request; login/uid with an empty uid gets a new uid from the
		// server.
		JSONNode login = JSON.Parse(Fetch("login/uid", "uid", ""));
		Assert.Equal(200, login["code"].AsInt);
		string uid = login["data"]["uid"];
		string avatar = Path.Combine(Home, "avatar.jpg");
		File.WriteAllBytes(avatar, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
		// A four-byte file goes up with a POST to sign/go, and the server must log the path with
		// the uid query.
		JSONNode sign = JSON.Parse(Fetch("sign/go", "uid", uid, BestHTTP.HTTPMethods.Post, avatar));
		Assert.Equal("签到成功！", (string)sign["message"]);
		Assert.Contains("sign/go?uid=" + uid, Requests);
	}
}
