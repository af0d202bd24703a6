// The start of the game: does what the Unity player and the game's scenes (not in the repo) would
// do. It starts the stand-in of the game's server, gives the game the Android stand-in's activity,
// builds the scenes with the game's own scripts and their inspector fields, and clicks buttons and
// reads the screen for the user. The tests use the same start.
extern alias server;

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameHost
{
	public static server::GameServer.Server Server { get; private set; }

	private static bool hooked;

	/// <summary>A fresh start: server stand-in on a free loopback port (dataFile, else its own data), then scene "HomeScene".</summary>
	public static void Start(string dataFile = null)
	{
		Stop();
		PlayerLoop.Reset();
		Server = new server::GameServer.Server(dataFile);
		Server.Start(0);
		APIRequest.kAPIBaseUrl = Server.BaseUrl;
		APIRequest.resetNativeHeaders();
		com.unity3d.player.UnityPlayer.currentActivity = new com.unity3d.player.GameActivity();
		if (!hooked)
		{
			hooked = true;
			SceneManager.sceneLoaded += (scene, mode) =>
			{
				if (scene.name == "main")
					BuildMainScene();
			};
		}
		BuildHomeScene();
	}

	public static void Stop()
	{
		Server?.Stop();
		Server = null;
	}

	private static GameObject Child(GameObject parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.SetActive(active);
		go.transform.SetParent(parent == null ? null : parent.transform);
		return go;
	}

	private static Sprite[] Sprites(params string[] names)
	{
		return Array.ConvertAll(names, n => Resources.Load<Sprite>("Sprites/" + n));
	}

	private static void BuildHomeScene()
	{
		GameObject root = Child(null, "HomeScene", false);
		Slider slider = Child(root, "Slider").AddComponent<Slider>();
		Child(slider.gameObject, "Text").AddComponent<Text>();
		HomeScene homeScene = root.AddComponent<HomeScene>();
		slider.onValueChanged.AddListener(value => homeScene.ShowProcess());
		root.SetActive(true);
	}

	/// <summary>Scene "main": the Canvas with every panel, its script and its inspector fields; "login" and "dialog" start active.</summary>
	public static void BuildMainScene()
	{
		GameObject canvas = Child(null, "Canvas", false);

		LoginPanel login = Child(canvas, "login").AddComponent<LoginPanel>();
		login.btn1 = Child(login.gameObject, "btn1").AddComponent<Button>();
		login.btn2 = Child(login.gameObject, "btn2").AddComponent<Button>();

		HomePanel home = Child(canvas, "home", false).AddComponent<HomePanel>();
		Sprite[] voice = Sprites("voiceOpen", "voiceClose");
		home.voiceOpenSpr = voice[0];
		home.voiceCloseSpr = voice[1];
		home.firstbagBtnSpr = Sprites("firstbagDouble", "firstbagAgain", "firstbagDone");

		GamePanel game = Child(canvas, "game", false).AddComponent<GamePanel>();
		Sprite[] options = Sprites("optionNormal", "optionRight", "optionWrong");
		game.normalSpr = options[0];
		game.rightSpr = options[1];
		game.wrongSpr = options[2];
		game.passbagBtnSpr = Sprites("doubleBtn", "doubleAgainBtn", "doubleDoneBtn");
		game.leijiBtnSpr = Sprites("leijiDoubleBtn", "leijiAgainBtn", "leijiDoneBtn");
		game.finishBtnSpr = Sprites("finishGetBtn", "finishDoneBtn");

		FinishPanel finish = Child(canvas, "finish", false).AddComponent<FinishPanel>();
		finish.finishBtnSpr = Sprites("finishGetBtn", "finishDoneBtn");

		Child(canvas, "continue", false);
		Child(canvas, "practicePanel", false).AddComponent<PracticePanel>();

		PracticeGamePanel practiceGame = Child(canvas, "practiceGamePanel", false).AddComponent<PracticeGamePanel>();
		practiceGame.normalSpr = options[0];
		practiceGame.rightSpr = options[1];
		practiceGame.wrongSpr = options[2];

		Child(canvas, "tixianPanel", false);
		Child(canvas, "everyDayRedBagPanel", false).AddComponent<EveryDayRedBagPanel>();

		GameObject signObj = Child(canvas, "signPanel", false);
		SignPanel sign = signObj.AddComponent<SignPanel>();
		GameObject days = Child(signObj, "days");
		sign.daysObj = new GameObject[7];
		for (int i = 0; i < 7; i++)
		{
			sign.daysObj[i] = Child(days, i.ToString());
			sign.daysObj[i].AddComponent<Button>();
		}
		sign.closeBtn = Child(signObj, "close").AddComponent<Button>();
		sign.doubleBtn = Child(signObj, "doubleBtn").AddComponent<Button>();
		sign.btn = Child(signObj, "Button").AddComponent<Button>();
		sign.statusSprite = Sprites("day", "dayToday", "day7", "day7Today");
		sign.btnSprite = Sprites("doubleBtn", "doubleDoneBtn");
		sign.rewardSprite = Sprites("rewardClosed", "rewardOpen");

		Child(canvas, "tenRedBagPanel", false);

		invitePanel invite = Child(canvas, "invitePanel", false).AddComponent<invitePanel>();
		Transform tabs = invite.transform.Find("team/Scroll View/Viewport/Content/Image (1)/Image (1)");
		invite.btnList = new Button[3];
		for (int i = 0; i < 3; i++)
		{
			invite.btnList[i] = Child(tabs.gameObject, "tier" + (i + 1)).AddComponent<Button>();
			invite.btnList[i].transform.localPosition = new Vector3(-200 + 200 * i, 0, 0);
		}

		ManyBagPanel manyBag = Child(canvas, "manybagPanel", false).AddComponent<ManyBagPanel>();
		manyBag.colors = new[] { Color.white, new Color(1f, 0.9f, 0.27f), new Color(1f, 0.96f, 0.7f, 0.5f) };

		GameObject dialog = Child(canvas, "dialog");
		Text dialogText = Child(dialog, "Text").AddComponent<Text>();
		dialogText.color = new Color(1, 1, 1, 0);
		dialog.AddComponent<Image>().color = new Color(0, 0, 0, 0);
		dialog.AddComponent<DialogPanel>();

		// Parts of the panels that the scripts show when needed start hidden, as in the scene.
		foreach (string path in new[] { "game/passBag", "game/passBag1", "game/lose", "game/leiji", "game/continue", "game/finish",
			"practiceGamePanel/continue", "invitePanel/rule", "invitePanel/team", "invitePanel/record",
			"everyDayRedBagPanel/firstBag", "everyDayRedBagPanel/four", "home/firstBag" })
			canvas.transform.Find(path).gameObject.SetActive(false);
		// The four bags are children 2-5 of "four" (EveryDayRedBagPanel renames them "1".."4"): two others come first.
		GameObject four = canvas.transform.Find("everyDayRedBagPanel/four").gameObject;
		Child(four, "bg");
		Child(four, "title");
		canvas.SetActive(true);
	}

	/// <summary>The object at PATH (names from a root, joined by '/'), or null; nothing is created.</summary>
	public static GameObject Lookup(string path)
	{
		Transform current = null;
		foreach (string part in path.Split('/'))
		{
			Transform next = null;
			if (current == null)
			{
				foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
				{
					if (root.name == part)
					{
						next = root.transform;
						break;
					}
				}
			}
			else
			{
				for (int i = 0; i < current.childCount && next == null; i++)
				{
					if (current.GetChild(i).name == part)
						next = current.GetChild(i);
				}
			}
			if (next == null)
				return null;
			current = next;
		}
		return current.gameObject;
	}

	/// <summary>Clicks the Button at PATH when it is active and enabled; gives what went wrong, or null.</summary>
	public static string Click(string path)
	{
		GameObject go = Lookup(path);
		if (go == null)
			return "no object " + path;
		if (!go.TryGetComponent(out Button button))
			return "no button at " + path;
		if (!go.activeInHierarchy)
			return path + " is not active";
		if (!button.enabled)
			return path + " is not enabled";
		try
		{
			button.onClick.Invoke();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		return null;
	}

	/// <summary>"PATH: text" for each active Text with text that can be seen, "PATH: [sprite]" for each active Image with a sprite.</summary>
	public static List<string> Show()
	{
		List<string> lines = new List<string>();
		foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
			Show(root.transform, root.name, lines);
		return lines;
	}

	private static void Show(Transform t, string path, List<string> lines)
	{
		if (!t.gameObject.activeSelf)
			return;
		if (t.gameObject.TryGetComponent(out Text text) && !string.IsNullOrEmpty(text.text) && text.color.a != 0)
			lines.Add(path + ": " + text.text);
		if (t.gameObject.TryGetComponent(out Image image) && image.sprite != null)
			lines.Add(path + ": [" + image.sprite.name + "]");
		for (int i = 0; i < t.childCount; i++)
			Show(t.GetChild(i), path + "/" + t.GetChild(i).name, lines);
	}
}
