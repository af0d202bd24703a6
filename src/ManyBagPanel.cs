/*
 * Shows a row of nine reward bags whose unlock thresholds and states come from the server, and
 * lets the player open or multiply a bag's reward after watching a video. Each time the panel is
 * enabled, Init fetches ad_task/init, fills TiList, and passes the player's correct-answer count
 * to LevelToIndex. That call sets the slider and decides which bag animations play. A playing
 * animation is the unlock flag that OnClickOpen later checks. Opening and doubling both wait for
 * the video-close callback, then report the view to video/in and call ad_task/draw or
 * ad_task/double to update that bag.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using SimpleJSON;
public class ManyBagPanel : MonoBehaviour
{
    private Button backBtn;
    private Slider progressSlider;
    /// <summary>
    /// Parent of the ten progress points; child 0 has no threshold label, and children 1 to 9 line
    /// up with bags 0 to 8.
    /// </summary>
    private Transform pointTrans;
    /// <summary>
    /// Holds the nine bags. In each bag, child 0 is the threshold label, child 1 carries the unlock
    /// Animation, and child 2 is the reward area (amount, status text, extra icon, double button).
    /// </summary>
    private Transform bagTrans;
    private Transform fingerTrans;

    /// <summary>
    /// Status text colours: index 0 for the first multiply prompt, 1 for a repeat multiply, 2 for
    /// claimed, so at least three entries must be assigned.
    /// </summary>
    public Color[] colors;
    /// <summary>
    /// Correct-answer thresholds for the nine bags, filled from the server in Init before
    /// LevelToIndex reads them.
    /// </summary>
    private int[] TiList = new int[9];

    /// <summary>
    /// Number of thresholds reached, from 0 to 9.
    /// </summary>
    private int index;

    // Start is called before the first frame update
    void Start()
    {
        backBtn = transform.Find("back").GetComponent<Button>();
        progressSlider = transform.Find("Slider").GetComponent<Slider>();
        pointTrans = transform.Find("Slider/pointTrans");
        bagTrans = transform.Find("bagTrans");
        fingerTrans = transform.Find("Slider/pointTrans/Image/finger");

        backBtn.onClick.AddListener(OnClickBackBtn);
        // Endless back-and-forth nudge of the finger hint, 5 units along local X every half
        // second.
        fingerTrans.DOLocalMoveX(5, 0.5f).SetLoops(-1, LoopType.Yoyo);
    }

    private void OnEnable()
    {
        // Runs on every enable, so the bags are rebuilt from server data each time the panel is
        // shown.
        Init();
        NativeHelper.OnShowBanner(true);
    }

    private void Init()
    {
         Dictionary<string, string> data = new Dictionary<string, string>();
         data.Add("uid", Singleton<ApplicationData>.Instance.UID);

        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "ad_task/init", data, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (isSuccess)
            {
                JSONNode json = JSON.Parse(responseText)["data"];

                for (int i = 0; i < 9; i++)
                {
                    // TiList has to be filled before LevelToIndex runs below, because it compares
                    // against these values.
                    TiList[i] = json["ti"][i];
                    bagTrans.GetChild(i).GetChild(0).GetComponent<Text>().text = json["ti"][i] + "题";
                    pointTrans.GetChild(i + 1).GetChild(1).GetComponent<Text>().text = json["ti"][i] + "题";
                    bagTrans.GetChild(i).GetChild(2).GetChild(0).GetComponent<Text>().text = "累计答对" + json["ti"][i] + "题";
                }

                // LevelToIndex also starts the slider tween as a side effect.
                index = LevelToIndex(json["ok_num"]);

                // With index 0 no threshold is met, so every unlock animation is stopped and
                // OnClickOpen will refuse every bag.
                if (index == 0)
                {
                    for (int i = 0; i < 9; i++)
                    {
                        bagTrans.GetChild(i).GetChild(1).GetComponent<Animation>().Stop();
                    }
                }
                else
                {
                    for (int i = 0; i < 9; i++)
                    {
                        // Bags 0 to index-1 have their thresholds met. For example, index 3 plays
                        // the animations on bags 0, 1 and 2 and stops the rest.
                        if (i <= index - 1)
                        {
                            bagTrans.GetChild(i).GetChild(1).GetComponent<Animation>().Play();
                        }
                        else
                        {
                            bagTrans.GetChild(i).GetChild(1).GetComponent<Animation>().Stop();
                        }
                    }
                }

                for (int i = 0; i < 9; i++)
                {
                    // A money value of -1 marks a bag that has not been opened yet: its reward
                    // area is hidden and a click goes to OnClickOpen.
                    if (json["task"][i]["money"].AsInt == -1)
                    {
                        bagTrans.GetChild(i).GetChild(2).gameObject.SetActive(false);

                        bagTrans.GetChild(i).GetComponent<Button>().onClick.RemoveAllListeners();
                        // A fresh copy for each loop pass, so each listener captures its own bag
                        // number instead of the loop variable. It also hides the index field
                        // inside this lambda.
                        int index = i;
                        bagTrans.GetChild(i).GetComponent<Button>().onClick.AddListener(() => { OnClickOpen(index); });
                    }
                    else
                    {
                        // An opened bag no longer animates, which also makes OnClickOpen refuse it
                        // if the bag's own button is still clickable.
                        bagTrans.GetChild(i).GetChild(1).GetComponent<Animation>().Stop();
                        bagTrans.GetChild(i).GetChild(2).gameObject.SetActive(true);
                        bagTrans.GetChild(i).GetChild(2).GetChild(1).GetComponent<Text>().text = "+" + json["task"][i]["money"];

                        // An is_double of 1 means the reward is final: it shows as claimed, and
                        // both the bag button and the reward button are disabled.
                        if (json["task"][i]["is_double"].AsInt == 1)
                        {
                            bagTrans.GetChild(i).GetChild(2).GetChild(2).GetComponent<Text>().color = colors[2];
                            bagTrans.GetChild(i).GetChild(2).GetChild(2).GetComponent<Text>().text = "已领取";
                            bagTrans.GetChild(i).GetChild(2).GetChild(3).gameObject.SetActive(false);
                            bagTrans.GetChild(i).GetChild(2).GetComponent<Button>().enabled = false;
                            bagTrans.GetChild(i).GetComponent<Button>().enabled = false;
                        }
                        else
                        {
                            bagTrans.GetChild(i).GetChild(2).GetChild(3).gameObject.SetActive(true);

                            bagTrans.GetChild(i).GetChild(2).GetComponent<Button>().enabled = true;
                            int index = i;
                            bagTrans.GetChild(i).GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                            bagTrans.GetChild(i).GetChild(2).GetComponent<Button>().onClick.AddListener(() => { OnClickDouble(index); });

                            // A double_num of 0 shows the first multiply prompt; any other value
                            // shows the repeat prompt.
                            if (json["task"][i]["double_num"].AsInt == 0)
                            {
                                bagTrans.GetChild(i).GetChild(2).GetChild(2).GetComponent<Text>().color = colors[0];
                                bagTrans.GetChild(i).GetChild(2).GetChild(2).GetComponent<Text>().text = "点击翻10倍";
                            }
                            else
                            {
                                bagTrans.GetChild(i).GetChild(2).GetChild(2).GetComponent<Text>().color = colors[1];
                                bagTrans.GetChild(i).GetChild(2).GetChild(2).GetComponent<Text>().text = "再翻倍";
                            }
                        }
                    }
                }

            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
    }

    /// <summary>
    /// Hides the banner and the panel, restores background volume if home-screen sound is on, and
    /// asks listeners to refresh through the RefreshInfo event.
    /// </summary>
    private void OnClickBackBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowBanner(false);
        gameObject.SetActive(false);
        if (HomePanel.Instance.isVoicePlay)
        {
            MonoSingleton<AudioManager>.Instance.SetBgVolume(1);
        }
        MonoSingleton<EventManager>.Instance.Send("RefreshInfo");
    }

    /// <summary>
    /// Counts how many thresholds the level reaches, checking from the highest down; this relies on
    /// TiList being in ascending order. For example, TiList {5,10,20,...} and level 12 fails
    /// TiList[8] to TiList[2], passes TiList[1], and returns 2.
    /// </summary>
    private int LevelToIndex(int level)
    {
        int index;
        if (level >= TiList[8])
        {
            index = 9;
        }
        else if (level >= TiList[7])
        {
            index = 8;
        }
        else if (level >= TiList[6])
        {
            index = 7;
        }
        else if (level >= TiList[5])
        {
            index = 6;
        }
        else if (level >= TiList[4])
        {
            index = 5;
        }
        else if (level >= TiList[3])
        {
            index = 4;
        }
        else if (level >= TiList[2])
        {
            index = 3;
        }
        else if (level >= TiList[1])
        {
            index = 2;
        }
        else if (level >= TiList[0])
        {
            index = 1;
        }
        else
        {
            index = 0;
        }

        // Maps the count to a slider value at 0.111 per step, so 9 gives 0.999. Once the
        // one-second tween ends, points 0 to index are lit. For example, index 2 lights points 0,
        // 1 and 2.
        progressSlider.DOValue(index * 0.111f, 1).OnComplete(() => {
            for (int i = 0; i < 10; i++)
            {
                if (i <= index)
                {
                    pointTrans.GetChild(i).GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    pointTrans.GetChild(i).GetChild(0).gameObject.SetActive(false);
                }
            }
        });

        return index;
    }

    /// <summary>
    /// Opens an unopened bag after a reward video. Whether the bag is unlocked is read from its
    /// animation state, which Init sets.
    /// </summary>
    private void OnClickOpen(int index)
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        // A bag whose animation is not playing is either locked or already opened; the player gets
        // a dialog and no video is shown.
        if (!bagTrans.GetChild(index).GetChild(1).GetComponent<Animation>().isPlaying)
        {
            MonoSingleton<DialogPanel>.Instance.showDialog("正确题数不够，去答题！");
            return;
        }

        NativeHelper.OnShowRewardVideo();
        // Assigning the callback with = replaces any earlier handler, so only the most recent open
        // or double action runs when a video closes.
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = delegate ()
        {
            Dictionary<string, string> data1 = new Dictionary<string, string>();
            data1.Add("uid", Singleton<ApplicationData>.Instance.UID);
            // Type 15 identifies this video view as a bag opening in the video/in report, which is
            // separate from the draw request and only logs if it fails.
            data1.Add("type", "15");
            data1.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
            data1.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());

            int random1 = Random.Range(10, 100);
            // The code value joins a six-digit random number, the UtilTools.EncryptString result
            // and the two-digit random1 that was also fed into that string.
            data1.Add("code", (Random.Range(100000, 1000000)) + UtilTools.EncryptString("YOUR_SECRET_KEY" + "15" + random1 + Singleton<ApplicationData>.Instance.UID) + random1);

            APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "video/in", data1, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
            {
                if (!isSuccess) Debug.LogError("APIRquest Error");
            });

             Dictionary<string, string> data = new Dictionary<string, string>();
             data.Add("uid", Singleton<ApplicationData>.Instance.UID);
             data.Add("click_pos", index.ToString());

            APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "ad_task/draw", data, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
            {
                if (isSuccess)
                {
                    JSONNode json = JSON.Parse(responseText)["data"];

                    bagTrans.GetChild(index).GetChild(1).GetComponent<Animation>().Stop();
                    bagTrans.GetChild(index).GetChild(2).gameObject.SetActive(true);
                    bagTrans.GetChild(index).GetChild(2).GetChild(1).GetComponent<Text>().text = "+" + json["money"];

                    // Unless the server sets stop_double, the reward area gets the first multiply
                    // prompt and a fresh OnClickDouble listener; otherwise it shows as claimed
                    // with its listeners removed.
                    if (!json["stop_double"].AsBool)
                    {
                        bagTrans.GetChild(index).GetChild(2).GetChild(2).GetComponent<Text>().color = colors[0];
                        bagTrans.GetChild(index).GetChild(2).GetChild(2).GetComponent<Text>().text = "点击翻10倍";
                        
                        bagTrans.GetChild(index).GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                        bagTrans.GetChild(index).GetChild(2).GetComponent<Button>().onClick.AddListener(() => { OnClickDouble(index); });
                    }
                    else
                    {
                        bagTrans.GetChild(index).GetChild(2).GetChild(2).GetComponent<Text>().color = colors[2];
                        bagTrans.GetChild(index).GetChild(2).GetChild(2).GetComponent<Text>().text = "已领取";
                        bagTrans.GetChild(index).GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                    }
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
        };
    }

    /// <summary>
    /// Multiplies an opened bag's reward after a reward video, reporting the view as type 16 and
    /// then calling ad_task/double for that bag position.
    /// </summary>
    private void OnClickDouble(int index)
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowRewardVideo();

        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = delegate ()
        {
            Dictionary<string, string> data1 = new Dictionary<string, string>();
            data1.Add("uid", Singleton<ApplicationData>.Instance.UID);
            data1.Add("type", "16");
            data1.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
            data1.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());

            int random1 = Random.Range(10, 100);
            data1.Add("code", (Random.Range(100000, 1000000)) + UtilTools.EncryptString("YOUR_SECRET_KEY" + "16" + random1 + Singleton<ApplicationData>.Instance.UID) + random1);

            APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "video/in", data1, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
            {
                if (!isSuccess) Debug.LogError("APIRquest Error");
            });

             Dictionary<string, string> data = new Dictionary<string, string>();
             data.Add("uid", Singleton<ApplicationData>.Instance.UID);
             data.Add("click_pos", index.ToString());

            APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "ad_task/double", data, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
            {
                if (isSuccess)
                {
                    JSONNode json = JSON.Parse(responseText)["data"];
                    // Shows the updated amount from the server's num field.
                    bagTrans.GetChild(index).GetChild(2).GetChild(1).GetComponent<Text>().text = "+" + json["num"];

                    // An is_double of 0 leaves multiplying available with the repeat prompt; any
                    // other value ends it and disables both of the bag's buttons.
                    if (json["is_double"].AsInt == 0)
                    {
                        bagTrans.GetChild(index).GetChild(2).GetChild(2).GetComponent<Text>().color = colors[1];
                        bagTrans.GetChild(index).GetChild(2).GetChild(2).GetComponent<Text>().text = "再翻倍";
                    }
                    else
                    {
                        bagTrans.GetChild(index).GetChild(2).GetChild(2).GetComponent<Text>().color = colors[2];
                        bagTrans.GetChild(index).GetChild(2).GetChild(2).GetComponent<Text>().text = "已领取";
                        bagTrans.GetChild(index).GetChild(2).GetComponent<Button>().enabled = false;
                        bagTrans.GetChild(index).GetComponent<Button>().enabled = false;
                    }
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
        };

    }
}
