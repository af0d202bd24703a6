/*
 * Runs a practice quiz: it loads one question at a time from dati/getTiLian for the category
 * stored in PracticePanel.Type, shows up to four options, and marks the answer. The first load on
 * enable sends is_add_ti "0", and later loads use the default "1". After each answer,
 * OnShowContinue either opens a continue dialog or loads the next question directly. Closing or
 * confirming that dialog can first play a video when the server's is_video flag was set. Answering
 * is blocked by hasFinished until the next question arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine.Networking;


public class PracticeGamePanel : MonoBehaviour
{
    public Sprite normalSpr;
    public Sprite rightSpr;
    public Sprite wrongSpr;

    private Button backBtn;
    private Button continueCloseBtn;
    private Button continueBtn;

    private Text numberText;
    private Text rightCountText;
    private Text questionText;
    private Text desText;
    private Transform optionTrans;
    private Transform continueTrans;


    private int rightNum;
    private int currentNum;
    private bool isSeeVideo;
    private bool isShowInsertVideo;

    /// <summary>
    /// Option text colour before the question is answered; answered options switch to white.
    /// </summary>
    private Color normalcolor = new Color(205 / 255f, 87 / 255f, 0 / 255f, 1);
    private Color answercolor = Color.white;

    // Start is called before the first frame update
    void Start()
    {
        backBtn = transform.Find("back").GetComponent<Button>();
        continueBtn = transform.Find("continue/jixu").GetComponent<Button>();
        continueCloseBtn = transform.Find("continue/close").GetComponent<Button>();

        numberText = transform.Find("broad/number").GetComponent<Text>();
        rightCountText = transform.Find("broad/rightNum").GetComponent<Text>();

        questionText = transform.Find("broad/questionbg/question").GetComponent<Text>();
        desText = transform.Find("continue/tips").GetComponent<Text>();
        optionTrans = transform.Find("broad/optionbg");
        continueTrans = transform.Find("continue");

        backBtn.onClick.AddListener(OnClickBackBtn);
        continueCloseBtn.onClick.AddListener(OnClickContinueCloseBtn);
        continueBtn.onClick.AddListener(OnClickContinue);
    }

    private void OnEnable()
    {
        // Reads the category that PracticePanel sets just before it activates this panel.
        GetQuestion(PracticePanel.Instance.Type, "0");
        MonoSingleton<AudioManager>.Instance.PlayGameAudio("game");
        NativeHelper.OnShowBanner(true);
    }

    /// <summary>
    /// Fetches and shows one question. The str argument is sent as is_add_ti and defaults to "1"
    /// for every load after the first.
    /// </summary>
    private void GetQuestion(string type, string str = "1")
    {
        // Hides and then re-shows the banner on every question request.
        NativeHelper.OnShowBanner(false);
        NativeHelper.OnShowBanner(true);

        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("uid", Singleton<ApplicationData>.Instance.UID);
        data.Add("type", type);
        data.Add("is_add_ti", str);
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/getTiLian", data, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (isSuccess)
            {
                JSONNode json = JSON.Parse(responseText)["data"];
                currentNum = json["ti_num"];
                numberText.text = "第" + currentNum + "题";
                rightCountText.text = json["ok_ti"] + "题";

                // Re-opens answering as soon as the new question arrives.
                hasFinished = false;
                questionText.text = json["ti"]["issue"];
                // The result field is the 1-based number of the correct option, so option
                // rightNum-1 gets the correct-answer listener.
                rightNum = json["ti"]["result"];
                isSeeVideo = json["is_video"].AsInt == 1;

                isShowInsertVideo = json["is_video_cha"].AsInt == 1;
                if (isShowInsertVideo)
                {
                    NativeHelper.OnShowInsertVideo();
                }


                // Hides all four option slots first, so slots left over from a longer question
                // stay hidden when count is smaller.
                for (int i = 0; i < 4; i++)
                {
                    optionTrans.GetChild(i).gameObject.SetActive(false);
                }

                // The count field should not exceed 4, since only four option slots are reset
                // above.
                for (int i = 0; i < (int)json["ti"]["count"]; i++)
                {
                    optionTrans.GetChild(i).gameObject.SetActive(true);
                    optionTrans.GetChild(i).GetComponent<Image>().sprite = normalSpr;
                    optionTrans.GetChild(i).GetChild(0).GetComponent<Text>().color = normalcolor;
                    optionTrans.GetChild(i).GetChild(0).GetComponent<Text>().text = json["ti"]["check"][i];


                    // Clears the previous question's listener so a slot does not end up with both
                    // a right and a wrong handler.
                    optionTrans.GetChild(i).GetComponent<Button>().onClick.RemoveAllListeners();

                    if (i == rightNum - 1)
                    {
                        // A per-pass copy of i, so each listener keeps its own option position.
                        int index = i;
                        optionTrans.GetChild(i).GetComponent<Button>().onClick.AddListener(() =>
                        {
                            MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
                            OnAnswerRight(index);
                        });
                    }
                    else
                    {
                        int index = i;
                        optionTrans.GetChild(i).GetComponent<Button>().onClick.AddListener(() =>
                        {
                            MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
                            OnAnswerWrong(index);
                        });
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
    /// Leaves the quiz: hides the banner and the panel, calls PlayGameAudio with an empty name, and
    /// sends RefreshInfo.
    /// </summary>
    private void OnClickBackBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowBanner(false);
        gameObject.SetActive(false);
        MonoSingleton<AudioManager>.Instance.PlayGameAudio("");
        MonoSingleton<EventManager>.Instance.Send("RefreshInfo");
    }

    private void OnAnswerRight(int index)
    {
        // Ignores further clicks once this question has been answered.
        if (hasFinished) return;
        optionTrans.GetChild(index).GetComponent<Image>().sprite = rightSpr;
        optionTrans.GetChild(index).GetChild(0).GetComponent<Text>().color = answercolor;
        hasFinished = true;
        OnShowContinue();
    }

    private void OnAnswerWrong(int index, bool istimeout = false)
    {
        if (hasFinished) return;
        // Always highlights the correct option so the player sees the right answer after a miss.
        optionTrans.GetChild(rightNum - 1).GetComponent<Image>().sprite = rightSpr;
        optionTrans.GetChild(rightNum - 1).GetChild(0).GetComponent<Text>().color = answercolor;

        if (!istimeout)
        {
            optionTrans.GetChild(index).GetComponent<Image>().sprite = wrongSpr;
            optionTrans.GetChild(index).GetChild(0).GetComponent<Text>().color = answercolor;
        }

        hasFinished = true;
        OnShowContinue();
    }

    /// <summary>
    /// Starts true, so no answer is accepted until a question has loaded.
    /// </summary>
    private bool hasFinished = true;
    private void OnShowContinue()
    {
        // An ApplicationData Check of 0 shows the continue dialog with the count so far; any other
        // value goes straight to the next question.
        if (Singleton<ApplicationData>.Instance.Check == 0)
        {
            continueTrans.gameObject.SetActive(true);
            desText.text = "恭喜你已答" + currentNum + "题";
        }
        else
        {
            GetQuestion(PracticePanel.Instance.Type);
        }
    }

    private void OnClickContinueCloseBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");

        // When is_video was set, the next question loads only from the full-screen video's close
        // callback.
        if (isSeeVideo)
        {
            NativeHelper.OnShowFullScreenVideo();

            MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = ()=>
            {
                continueTrans.gameObject.SetActive(false);
                GetQuestion(PracticePanel.Instance.Type);
            };
        }
        else
        {
            continueTrans.gameObject.SetActive(false);
            GetQuestion(PracticePanel.Instance.Type);
        }
    }

    private void OnClickContinue()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");

        if (isSeeVideo)
        {
            NativeHelper.OnShowRewardVideo();

            MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
            {
                Dictionary<string, string> data1 = new Dictionary<string, string>();
                data1.Add("uid", Singleton<ApplicationData>.Instance.UID);
                // Type 21 identifies a practice video in the video/in report; the next question
                // loads right away without waiting for that report.
                data1.Add("type", "21");
                data1.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
                data1.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());

                int random1 = Random.Range(10, 100);
                data1.Add("code", (Random.Range(100000, 1000000)) + UtilTools.EncryptString("YOUR_SECRET_KEY" + "21" + random1 + Singleton<ApplicationData>.Instance.UID) + random1);

                APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "video/in", data1, delegate (APIRequest apiRequest, bool isSuccess, string responseText)
                {
                    if (!isSuccess) Debug.LogError("APIRquest Error");
                });


                continueTrans.gameObject.SetActive(false);
                GetQuestion(PracticePanel.Instance.Type);
            };
        }
        else
        {
            continueTrans.gameObject.SetActive(false);
            GetQuestion(PracticePanel.Instance.Type);
        }
    }
}
