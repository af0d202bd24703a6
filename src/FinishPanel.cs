/*
 * Shows an end-of-quiz summary fetched from dati/end: the money earned, a watched-video counter
 * and a single action button. The button's handler depends on how many videos remain. While video
 * is above 0, the button plays a rewarded video that logs a type 5 event and refreshes the counts
 * through dati/video. At 0, the button either claims the final reward through OnClickFinishGet or
 * shows finishBtnSpr[1] disabled when is_end_get is true. OnClickFinishGet plays another video,
 * logs type 6, calls dati/end_draw and reports success through DialogPanel. A share button
 * requests tuixy/url and hands the fields to NativeHelper.OnWechatShare.
 */
using BestHTTP;
using DG.Tweening;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FinishPanel : MonoBehaviour
{
    private Transform finishTrans;
    /// <summary>
    /// Index 0 is the active claim sprite and index 1 the claimed, disabled sprite, so the array
    /// needs at least two entries.
    /// </summary>
    public Sprite[] finishBtnSpr;
    void Start()
    {
        finishTrans = transform;
        // The summary is fetched only from Start. Re-enabling the panel shows the banner again but
        // does not reload dati/end or re-add the button listeners.
        OnShowFinish();
    }
    private void OnEnable()
    {
        NativeHelper.OnShowBanner(true);
    }
    private void OnShowFinish()
    {
        finishTrans.gameObject.SetActive(true);
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", ApplicationData.Instance.UID);
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "dati/end", dic, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var data = JSON.Parse(responseText)["data"];
                finishTrans.GetChild(1).GetChild(2).GetComponent<Text>().text = (string)data["money"] + "<size=48>元</size>";
                // The watched figure is count_video minus video, the remaining count. For example,
                // count_video 10 and video 3 display 7.
                finishTrans.GetChild(1).GetChild(3).GetComponent<Text>().text = "看" + (string)data["count_video"] + "条视频领最高100现金 <color=#F03838FF>(已看" + ((int)data["count_video"] - (int)data["video"]) + "条)</color>";
                // The action button's handler is cleared before exactly one is assigned, so
                // successive refreshes never stack handlers.
                finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.RemoveAllListeners();
                if ((int)data["video"] > 0)
                {
                    finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.AddListener(OnClickFinishSeeVideo);
                }
                else//已看完双倍视频
                {
                    // With no videos left, the claim stays available until the server reports
                    // is_end_get.
                    if (!data["is_end_get"].AsBool)
                    {
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Image>().sprite = finishBtnSpr[0];
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().enabled = true;
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.AddListener(OnClickFinishGet);
                    }
                    else
                    {
                        // Disabling the Button component blocks clicks while the claimed sprite
                        // stays visible.
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Image>().sprite = finishBtnSpr[1];
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().enabled = false;
                    }
                }
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
        // The close button only hides the panel and banner; nothing is reloaded.
        finishTrans.GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click"); finishTrans.gameObject.SetActive(false); NativeHelper.OnShowBanner(false); });
        finishTrans.GetChild(1).GetChild(5).GetComponent<Button>().onClick.AddListener(OnClickShare);
    }




    private void OnClickShare()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");

        //分享
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", ApplicationData.Instance.UID);
        dic.Add("from", "0");
        dic.Add("qd", "1");
        APIRequest.Create().Send(BestHTTP.HTTPMethods.Get, "tuixy/url", dic, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var data = JSON.Parse(responseText)["data"];
                NativeHelper.OnWechatShare(data["url"], data["share_title"], data["share_desc"], data["share_img"]);
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });

    }






    /// <summary>
    /// While videos remain, this handler registers itself again after each refresh, so one tap
    /// corresponds to one video.
    /// </summary>
    private void OnClickFinishSeeVideo()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");

        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () => {
            var dic = new Dictionary<string, string>();
            dic.Add("uid", ApplicationData.Instance.UID);
            dic.Add("type", "5");
            dic.Add("online_time", ApplicationData.Instance.Time.ToString());
            dic.Add("kill_pass", ApplicationData.Instance.CURRENT_LEVEL.ToString());
            int temp = UnityEngine.Random.Range(10, 100);
            // The code is built the same way as in the red-packet panel, using type 5 both in the
            // type field and in the string passed to EncryptString.
            dic.Add("code", UnityEngine.Random.Range(100000, 1000000).ToString() + UtilTools.EncryptString("sb5" + temp + ApplicationData.Instance.UID) + temp);
            APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "video/in", dic, (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess)
                {
                    Debug.LogError("APIRquest Error");
                }
            });

            Dictionary<string, string> dic1 = new Dictionary<string, string>();
            dic1.Add("uid", ApplicationData.Instance.UID);
            APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "dati/video", dic1, (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    var data = JSON.Parse(responseText)["data"];
                    // Same watched-count formula as the initial summary, recomputed from the
                    // dati/video response.
                    finishTrans.GetChild(1).GetChild(3).GetComponent<Text>().text = "看" + (string)data["count_video"] + "条视频领最高100现金 <color=#F03838FF>(已看" + ((int)data["count_video"] - (int)data["video"]) + "条)</color>";
                    finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.RemoveAllListeners();
                    if ((int)data["video"] > 0)
                    {
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.AddListener(OnClickFinishSeeVideo);
                    }
                    else//已看完双倍视频
                    {
                        // When the count reaches 0, the button goes straight to OnClickFinishGet
                        // without reading is_end_get or changing the sprite.
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.AddListener(OnClickFinishGet);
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
    /// The final claim also requires a rewarded video, logged with type 6, before dati/end_draw is
    /// called.
    /// </summary>
    private void OnClickFinishGet()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");

        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () => {
            var dic = new Dictionary<string, string>();
            dic.Add("uid", ApplicationData.Instance.UID);
            dic.Add("type", "6");
            dic.Add("online_time", ApplicationData.Instance.Time.ToString());
            dic.Add("kill_pass", ApplicationData.Instance.CURRENT_LEVEL.ToString());
            int temp = UnityEngine.Random.Range(10, 100);
            dic.Add("code", UnityEngine.Random.Range(100000, 1000000).ToString() + UtilTools.EncryptString("sb6" + temp + ApplicationData.Instance.UID) + temp);
            APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "video/in", dic, (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess)
                {
                    Debug.LogError("APIRquest Error");
                }
            });

            Dictionary<string, string> dic1 = new Dictionary<string, string>();
            dic1.Add("uid", ApplicationData.Instance.UID);
            APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "dati/end_draw", dic1, (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    // After a successful draw, the button switches to the claimed sprite and is
                    // disabled, matching the is_end_get state that dati/end reports.
                    finishTrans.GetChild(1).GetChild(4).GetComponent<Image>().sprite = finishBtnSpr[1];
                    finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().enabled = false;
                    // DialogPanel drops this message if an earlier toast is still fading.
                    MonoSingleton<DialogPanel>.Instance.showDialog("奖励已领取!");
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
        };
    }
}
