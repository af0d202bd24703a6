// Rules of the panels opened from home: practice, daily red bag, sign-in, many bags, invite,
// the finish panel, the toast and the saved values.
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test drives the game by UI path, waits with RunUntil for the asynchronous replies, and then
/// checks request counts, log lines, sprites, texts and audio state. The constants below are path
/// prefixes that the tests join with child names.
/// </summary>
public class PanelTests : GameTest
{
	const string Practice = "Canvas/practiceGamePanel/";
	const string Bag = "Canvas/everyDayRedBagPanel/";
	const string Many = "Canvas/manybagPanel/";
	/// <summary>
	/// Invite reaches the content of the invite panel's main scroll view. Team ends in "Image
	/// (1)/", so lookups built from it go one level deeper, to the team list and its tier buttons.
	/// </summary>
	const string Invite = "Canvas/invitePanel/Scroll View/Viewport/Content/";
	const string Team = "Canvas/invitePanel/team/Scroll View/Viewport/Content/Image (1)/";

	/// <summary>
	/// Answers practice question n with the option at index option, then presses the continue child
	/// named by then, such as "jixu" or "close". It waits for the number label first so the click
	/// never lands on the previous question. It waits for the tip counting n answers so the
	/// continue button is pressed only after the answer is taken. Example: PracticeAnswer(3, 1,
	/// "close") waits for "第3题", clicks option 1, waits for "恭喜你已答3题", then clicks continue/close.
	/// </summary>
	void PracticeAnswer(int n, int option, string then)
	{
		RunUntil(() => TextOf(Practice + "broad/number") == "第" + n + "题");
		Click(Practice + "broad/optionbg/" + option);
		RunUntil(() => TextOf(Practice + "continue/tips") == "恭喜你已答" + n + "题");
		Click(Practice + "continue/" + then);
	}

	[Fact]
	public void Practice_WrongMarksBoth_VideosOnEvenQuestions_BackTwiceToHome()
	{
		ToHome();
		// The daily red bag panel is closed before any home button is pressed.
		Click("Canvas/everyDayRedBagPanel/close");
		Click("Canvas/home/practiceBtn");
		// btn1 exists only once the practice list has been built, so the test waits for the lookup
		// to find it before clicking.
		RunUntil(() => GameHost.Lookup("Canvas/practicePanel/btn1") != null);
		Click("Canvas/practicePanel/btn1");
		RunUntil(() => TextOf(Practice + "broad/questionbg/question") == "地球绕什么转？");
		Click(Practice + "broad/optionbg/0");
		// A wrong choice of option 0 marks option 0 wrong and option 1 right and leaves option 2
		// normal, so option 1 is the right answer to this question.
		Assert.Equal(new[] { "optionWrong", "optionRight", "optionNormal" }, Enumerable.Range(0, 3).Select(i => SpriteOf(Practice + "broad/optionbg/" + i)));
		Click(Practice + "continue/jixu");
		PracticeAnswer(2, 1, "jixu");
		RunUntil(() => TextOf(Practice + "broad/number") == "第3题");
		// When question 3 appears, exactly one type=21 video request has been made, after
		// continuing past question 2.
		Assert.Equal(1, Requested("video/in?uid=100001&type=21&"));
		PracticeAnswer(3, 1, "close");
		PracticeAnswer(4, 1, "close");
		RunUntil(() => TextOf(Practice + "broad/number") == "第5题");
		// After four answers, exactly one reward video and one full-screen video have been logged.
		Assert.Equal(1, Count("[Android] reward video shown"));
		Assert.Equal(1, Count("[Android] full-screen video shown"));
		Assert.True(Audio("gameSource").isPlaying);
		Click(Practice + "back");
		Assert.False(Shown("Canvas/practiceGamePanel"));
		Assert.False(Audio("gameSource").isPlaying);
		// Leaving the practice game leads to another home refresh; the test waits for the third
		// core/info request before closing the practice list.
		RunUntil(() => Requested("core/info") == 3);
		Click("Canvas/practicePanel/back");
		Assert.True(Shown("Canvas/home"));
		// Back on home, the background source plays at full volume again.
		Assert.Equal(1f, Audio("bgSource").volume);
	}

	[Fact]
	public void FourBags_OpenAfterVideoAndDoubleTwice_CloseRefreshesHome()
	{
		ToHome();
		// Data.isOpen is awaited as 1 before the bag panel is closed.
		RunUntil(() => Data.isOpen == 1);
		Click(Bag + "close");
		Assert.False(Shown("Canvas/everyDayRedBagPanel"));
		// Closing the bag panel is followed by a refresh that brings the core/info count to 2.
		RunUntil(() => Requested("core/info") == 2);
		Click("Canvas/home/everyBtn");
		// Reopening from home gives the second check_today reply; the unopen and four states are
		// checked only after it arrives.
		RunUntil(() => Replies("red_packet/check_today") == 2);
		Assert.True(Shown(Bag + "unopen"));
		Assert.False(Shown(Bag + "four"));
		Click(Bag + "unopen/Image/Text (2)");
		Assert.False(Shown(Bag + "unopen"));
		RunUntil(() => GameHost.Lookup(Bag + "four/4") != null);
		// Choosing bag 2 sends red_packet/get with r_id=2 and shows +0.1 with the label offering a
		// tenfold double.
		Click(Bag + "four/2");
		RunUntil(() => TextOf(Bag + "four/2/1/0") == "+0.1");
		Assert.Equal("点击翻10倍", TextOf(Bag + "four/2/1/2"));
		Assert.Equal(1, Requested("red_packet/get?uid=100001&r_id=2"));
		// Each double multiplies the amount by 10: 0.1 becomes 1 and then 10. After the second
		// double the label reads 已领取, and two type=2 video requests are counted in all.
		Click(Bag + "four/2/1");
		RunUntil(() => TextOf(Bag + "four/2/1/0") == "+1");
		Assert.Equal("再次翻倍", TextOf(Bag + "four/2/1/2"));
		Click(Bag + "four/2/1");
		RunUntil(() => TextOf(Bag + "four/2/1/0") == "+10");
		Assert.Equal("已领取", TextOf(Bag + "four/2/1/2"));
		Assert.Equal(2, Requested("video/in?uid=100001&type=2&"));
	}

	[Fact]
	public void TodaysBag_VideoFirstOnceTheUidAnsweredRight_ReopenShowsFourBags()
	{
		ToHome();
		// The user is marked logged in, and one right answer is given before the bag is opened
		// from home.
		Data.isLogin = 1;
		Click("Canvas/home/answerBtn");
		Answer(1, true);
		Click("Canvas/game/back");
		Click(Bag + "close");
		Click("Canvas/home/everyBtn");
		RunUntil(() => Replies("red_packet/check_today") == 2);
		Click(Bag + "unopen");
		// Opening today's bag after the right answer shows +0.5, and exactly one type=4 video
		// request is made.
		RunUntil(() => TextOf(Bag + "unopen/1/0") == "+0.5");
		Assert.Equal(1, Requested("video/in?uid=100001&type=4&"));
		Click(Bag + "close");
		Click("Canvas/home/everyBtn");
		// On the next opening the panel requests red_packet/info and shows the four bags in place
		// of the unopened one.
		RunUntil(() => Requested("red_packet/info") == 1);
		Assert.True(Shown(Bag + "four"));
		Assert.False(Shown(Bag + "unopen"));
	}

	[Fact]
	public void SignIn_VideoFirstWhenAuto_DoubleToday_DeviceInfoOnEleventhQuickClick_Close()
	{
		// The first sign_auto entry in the server data is set to 1. Opening the sign panel then
		// shows a reward video before today's amount of +0.1 appears.
		ToHome(DataFile(d => d["sign_auto"][0] = 1));
		Click("Canvas/everyDayRedBagPanel/close");
		Click("Canvas/home/signBtn");
		RunUntil(() => TextOf("Canvas/signPanel/days/today/1") == "+0.1");
		Assert.Equal(1, Count("[Android] reward video shown"));
		Click("Canvas/signPanel/doubleBtn");
		// The sign-in double is twofold, 0.1 to 0.2, unlike the tenfold bag doubles.
		RunUntil(() => TextOf("Canvas/signPanel/days/today/1") == "+0.2");
		Assert.Equal("已签到", TextOf("Canvas/signPanel/days/today/2"));
		Assert.Equal("doubleDoneBtn", SpriteOf("Canvas/signPanel/doubleBtn"));
		// GameHost.Click returns a message when the target is disabled, so this check and the done
		// sprite together show that the double cannot be pressed again.
		Assert.Equal("Canvas/signPanel/doubleBtn is not enabled", GameHost.Click("Canvas/signPanel/doubleBtn"));
		Assert.Equal(1, Requested("sign/double?uid=100001&day=today"));
		Assert.Equal(1, Requested("video/in?uid=100001&type=18&"));
		// Ten clicks with one frame between them do not open the device info page; the eleventh
		// click logs it.
		for (int i = 0; i < 10; i++)
		{
			Click("Canvas/signPanel/Button");
			PlayerLoop.RunFrame();
		}
		Assert.False(Logged("device info page"));
		Click("Canvas/signPanel/Button");
		Assert.True(Logged("[Android] device info page"));
		Click("Canvas/signPanel/close");
		Assert.False(Shown("Canvas/signPanel"));
		Assert.Equal(1f, Audio("bgSource").volume);
		RunUntil(() => Requested("core/info") == 3);
	}

	[Fact]
	public void ManyBags_NotEnoughRightAnswers_ToastAndNoDraw_Back()
	{
		ToHome();
		Click("Canvas/home/manybagBtn");
		// The label of bag 8 reading "30题" shows that the panel has loaded.
		RunUntil(() => TextOf(Many + "bagTrans/8/0") == "30题");
		// With no right answers, bag 0 gives only a toast after one frame: no reward video is
		// logged and no ad_task/draw request is made.
		Click(Many + "bagTrans/0");
		PlayerLoop.RunFrame();
		Assert.Equal("正确题数不够，去答题！", Toast);
		Assert.False(Logged("reward video"));
		Click(Many + "back");
		Assert.False(Shown("Canvas/manybagPanel"));
		RunUntil(() => Requested("core/info") == 2);
		Assert.Equal(0, Requested("ad_task/draw"));
	}

	[Fact]
	public void ManyBags_ProgressToTheReachedBag_ReopenedThenDoubleTwiceThenDone_KeptOnReopen()
	{
		ToHome();
		Click("Canvas/home/answerBtn");
		Answer(1, true);
		Click("Canvas/game/back");
		Click("Canvas/home/manybagBtn");
		// The test waits until marker 0 of point 2 is inactive, which it takes as the progress
		// display being laid out. With one right answer, the slider sits at 0.111 and point 1's
		// marker is shown.
		RunUntil(() => GameHost.Lookup(Many + "Slider/pointTrans/2/0") is GameObject p && !p.activeSelf);
		Assert.Equal(0.111f, Obj(Many + "Slider").GetComponent<Slider>().value);
		Assert.True(Shown(Many + "Slider/pointTrans/1/0"));
		Click(Many + "bagTrans/0");
		RunUntil(() => TextOf(Many + "bagTrans/0/2/1") == "+0.1");
		Click(Many + "back");
		Click("Canvas/home/manybagBtn");
		// The second ad_task/init reply marks the panel as reloaded, so the test reads bag 0 in
		// its opened state.
		RunUntil(() => Replies("ad_task/init") == 2);
		// The reward video count is taken before the double click, so the next check proves that
		// the click shows a video at once.
		int videos = Count("reward video shown");
		Click(Many + "bagTrans/0/2");
		Assert.Equal(videos + 1, Count("reward video shown"));
		// Doubles go 0.1 to 1 to 10. The label moves through 再翻倍 to 已领取, and the button is then
		// disabled. Two type=16 video requests are counted.
		RunUntil(() => TextOf(Many + "bagTrans/0/2/1") == "+1");
		Assert.Equal("再翻倍", TextOf(Many + "bagTrans/0/2/2"));
		Click(Many + "bagTrans/0/2");
		RunUntil(() => TextOf(Many + "bagTrans/0/2/1") == "+10");
		Assert.Equal("已领取", TextOf(Many + "bagTrans/0/2/2"));
		Assert.Equal(Many + "bagTrans/0/2 is not enabled", GameHost.Click(Many + "bagTrans/0/2"));
		Assert.Equal(2, Requested("video/in?uid=100001&type=16&"));
		Click(Many + "back");
		Click("Canvas/home/manybagBtn");
		// After a third load, the claimed state is kept: the label still reads 已领取 and bag 0
		// itself cannot be clicked.
		RunUntil(() => Replies("ad_task/init") == 3);
		Assert.Equal("已领取", TextOf(Many + "bagTrans/0/2/2"));
		Assert.Equal(Many + "bagTrans/0 is not enabled", GameHost.Click(Many + "bagTrans/0"));
	}

	[Fact]
	public void Invite_RecordsRulesShareAndTeamTiersWithAvatars()
	{
		ToHome();
		Click("Canvas/home/inviteBtn");
		// The count label is filled in first. Withdrawing then sets it to zero, shown as
		// "0<size=30>元</size>".
		RunUntil(() => TextOf(Invite + "main/count") is string c && c != "");
		Click(Invite + "main/tixian");
		RunUntil(() => TextOf(Invite + "main/count") == "0<size=30>元</size>");
		Click(Invite + "main/record");
		// The record row counts as built once its child 3 has text. Its amount is 0.35 and its
		// status is colored rich text.
		RunUntil(() => TextOf("Canvas/invitePanel/record/Scroll View/Viewport/Content/recordItem(Clone)/3") != null);
		Assert.Equal("0.35", TextOf("Canvas/invitePanel/record/Scroll View/Viewport/Content/recordItem(Clone)/2"));
		Assert.Equal("<color=#FF8A00FF>审核中</color>", TextOf("Canvas/invitePanel/record/Scroll View/Viewport/Content/recordItem(Clone)/3"));
		Click("Canvas/invitePanel/record/Image/back");
		Assert.False(Shown("Canvas/invitePanel/record"));
		Click(Invite + "middle/rule");
		Assert.True(Shown("Canvas/invitePanel/rule"));
		Click("Canvas/invitePanel/rule/Image/Scroll View/Viewport/Content/GameObject/back");
		Assert.False(Shown("Canvas/invitePanel/rule"));
		Click(Invite + "main/invite");
		// Inviting logs a WeChat share of the invite URL on the test server's port, with uid,
		// from=0 and qd=1.
		RunUntil(() => Logged("[Android] WeChat share http://127.0.0.1:" + Server.Port + "/az_baiwandati/invite?uid=100001&from=0&qd=1"));

		// rows is taken before the team list opens. Content then holds three children, and the
		// third child's Text carries the activation note.
		Transform rows = Obj(Team + "Scroll View/Viewport/Content").transform;
		Click(Invite + "main/invitecount");
		RunUntil(() => rows.childCount == 3 && SpriteOf(Team + "Scroll View/Viewport/Content/teamItem(Clone)/0/0") == "1");
		Assert.Equal("小明", TextOf(Team + "Scroll View/Viewport/Content/teamItem(Clone)/0/1"));
		Assert.Equal("共看12个视频,有贡献的广告数6个,<color=#FF530FFF>已贡献0.15元</color>", TextOf(Team + "Scroll View/Viewport/Content/teamItem(Clone)/1"));
		Assert.Equal("已激活的余额可提现（如未激活请先激活）", rows.GetChild(2).GetComponent<Text>().text);
		// The readactive tab requests share_list with type=3 and shows 老王 with a count of videos
		// watched.
		Click(Invite + "main/readactive");
		RunUntil(() => Requested("share/share_list?uid=100001&type=3") == 1 && rows.childCount == 3 && TextOf(Team + "Scroll View/Viewport/Content/teamItem(Clone)/0/1") == "老王");
		Assert.Equal("看10个视频为你激活金额,<color=#FF530FFF>已看2个</color>", TextOf(Team + "Scroll View/Viewport/Content/teamItem(Clone)/1"));
		// The underline must reach x=200 before tier1 is clicked.
		RunUntil(() => Obj(Team + "Image (1)/line").transform.localPosition.x == 200);
		Click(Team + "Image (1)/tier1");
		RunUntil(() => TextOf(Team + "Scroll View/Viewport/Content/teamItem(Clone)/0/1") == "小明" && SpriteOf(Team + "Scroll View/Viewport/Content/teamItem(Clone)/0/0") == "1");
		// After two loads that both show sprite "1", only one avatar/1.png request has been made.
		Assert.Equal(1, Requested("avatar/1.png"));
		Click("Canvas/invitePanel/team/Scroll View/Viewport/Content/Image/back");
		Assert.False(Shown("Canvas/invitePanel/team"));
		Click(Invite + "top/close");
		Assert.False(Shown("Canvas/invitePanel"));
		RunUntil(() => Requested("core/info") == 2);
	}

	[Fact]
	public void Withdraw_Of0_3OrLess_RefusedWithAToast()
	{
		// Setting invitee 2's one_money to 0.03 makes the balance exactly 0.3. A withdrawal of 0.3
		// is still refused with the toast, and no share/fetch request is sent.
		ToHome(DataFile(d => d["invitees"][2]["one_money"] = 0.03));
		Click("Canvas/home/inviteBtn");
		RunUntil(() => TextOf(Invite + "main/count") == "0.3<size=30>元</size>");
		Click(Invite + "main/tixian");
		PlayerLoop.Run(0.1);
		Assert.Equal("满0.3元可提现，秒到账", Toast);
		Assert.Equal(0, Requested("share/fetch"));
	}

	[Fact]
	public void Toast_ASecondOneWhileShowingIsDropped_OneAfterTheFadeShows()
	{
		ToLogin();
		DialogPanel.Instance.showDialog("一");
		PlayerLoop.RunFrame();
		// A second toast raised while the first is showing is dropped, so the toast still reads
		// "一".
		DialogPanel.Instance.showDialog("二");
		PlayerLoop.RunFrame();
		Assert.Equal("一", Toast);
		// The limit of 4 lets the first toast fade fully. A toast raised after that is shown.
		RunUntil(() => Toast == null, 4);
		DialogPanel.Instance.showDialog("三");
		PlayerLoop.RunFrame();
		Assert.Equal("三", Toast);
	}

	[Fact]
	public void SavedValues_DefaultOnFirstRead_EveryWriteSavedToTheFile()
	{
		// Each entry gives the ApplicationData property, its PlayerPrefs key, the value of the
		// first read and a value to write. Keys are used as they stand, so Version is stored under
		// "Vision", and ShowInteractiveAD6 and ShowInteractiveAD7 under "ShowInteractiveA6" and
		// "ShowInteractiveA7".
		var values = new (string property, string key, object first, object next)[]
		{
			("Check", "Check", 1, 0), ("Check1", "Check1", 1, 0), ("Check2", "Check2", 1, 0), ("Version", "Vision", "301", "302"),
			("isLogin", "isLogin", 0, 1), ("UserCount", "UserCount", 1, 2), ("Time", "Time", 0f, 2.5f), ("UID", "UID", null, "7"),
			("NAME", "NAME", null, "n"), ("AVATAR_URL", "AVATAR_URL", null, "u"), ("SCORE", "SCORE", 0, 3), ("COIN", "COIN", 0, 4),
			("FRUITCOUNT", "FRUITCOUNT", 0, 5), ("CURRENT_LEVEL", "CURRENT_LEVEL", 1, 2), ("isFirstLogin", "isFirstLogin", 0, 1),
			("isOpen", "isOpen", 0, 1), ("RedBagTime", "RedBagTime", 10f, 1.5f), ("homePanelShowTime", "homePanelShowTime", 0, 6),
			("tenBagStates", "tenBagStates", 1, 0), ("tenBagTime", "tenBagTime", 100f, 50f), ("ShowInteractiveAD", "ShowInteractiveAD", 0, 1),
			("ShowInteractiveAD1", "ShowInteractiveAD1", 0, 1), ("ShowInteractiveAD2", "ShowInteractiveAD2", 0, 1),
			("ShowInteractiveAD3", "ShowInteractiveAD3", 0, 1), ("ShowInteractiveAD4", "ShowInteractiveAD4", 0, 1),
			("ShowInteractiveAD5", "ShowInteractiveAD5", 0, 1), ("ShowInteractiveAD6", "ShowInteractiveA6", 0, 1),
			("ShowInteractiveAD7", "ShowInteractiveA7", 0, 1), ("ShowManyRedBag", "ShowManyRedBag", 0, 1),
		};
		string file = Path.Combine(Application.persistentDataPath, "prefs.json");
		foreach (var v in values)
		{
			PropertyInfo p = typeof(ApplicationData).GetProperty(v.property);
			// The key is absent before the first read. The read returns the default, and
			// prefs.json then holds the key, so the default is stored on that first read.
			Assert.False(PlayerPrefs.HasKey(v.key), v.key);
			Assert.Equal(v.first, p.GetValue(Data));
			Assert.True(JsonNode.Parse(File.ReadAllText(file)).AsObject().ContainsKey(v.key), v.key);
			p.SetValue(Data, v.next);
			// The stored JSON is compared as text. For example, Time set to 2.5f must read back as
			// "2.5", and UID set to "7" as "7".
			Assert.Equal(v.next.ToString(), JsonNode.Parse(File.ReadAllText(file))[v.key].ToString());
		}
	}
}
