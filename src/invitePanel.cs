/*
 * Drives an invite and earnings panel that shows balances from the server, lists withdrawal
 * records, lists invited users by tier, shares an invite link and requests withdrawals. Start
 * finds each child widget by its path and wires up the buttons. OnEnable calls Init, so balances
 * are fetched each time the panel is shown, and again after a successful withdrawal. Init's reply
 * also stores the balance in count, which OnClickTixian checks before it sends a request. The team
 * list remembers its last loaded tier in lasttype so that tapping the same tier again skips the
 * request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using BestHTTP;
using SimpleJSON;
using UnityEngine.SceneManagement;
public class invitePanel : MonoBehaviour
{
    private Button closeBtn;
    private Button recordBtn;
    private Button inviteBtn;
    private Button tixianBtn;
    private Button ruleBtn;
    private Button teamCloseBtn;
    private Button ruleCloseBtn;
    private Button recordCloseBtn;
    private Button teamBtn;
    private Button readyactiveBtn;
    private Text noActiveCount;
    private Text realCount;
    private Text tdCount;
    private Text tsCount;
    private Text personCount;
    private GameObject ruleObj;
    private GameObject teamObj;
    private GameObject recordObj;
    private GameObject teamItem;
    private GameObject recordItem;
    private GameObject textTipObj;
    private Transform contentTrans;
    private Transform teamContentTrans;
    private Transform lineObj;
    private Transform textContent;
    /// <summary>
    /// Three tier tab buttons set in the Inspector; index i loads tier i+1 and also supplies the x
    /// position that the underline slides to.
    /// </summary>
    public Button[] btnList;
    public Sprite[] tipsSprite;
    /// <summary>
    /// Balance from the last Init reply; OnClickTixian compares it against 0.3.
    /// </summary>
    private float count;
    /// <summary>
    /// Tier string of the last successful team-list load; it is null until the first load, so the
    /// first OnClickTeam always fetches.
    /// </summary>
    private string lasttype;
    
    // Start is called before the first frame update
    void Start()
    {
        closeBtn = transform.Find("Scroll View/Viewport/Content/top/close").GetComponent<Button>();
        recordBtn = transform.Find("Scroll View/Viewport/Content/main/record").GetComponent<Button>();
        inviteBtn = transform.Find("Scroll View/Viewport/Content/main/invite").GetComponent<Button>();
        tixianBtn = transform.Find("Scroll View/Viewport/Content/main/tixian").GetComponent<Button>();
        ruleBtn = transform.Find("Scroll View/Viewport/Content/middle/rule").GetComponent<Button>();
        teamCloseBtn = transform.Find("team/Scroll View/Viewport/Content/Image/back").GetComponent<Button>();
        recordCloseBtn = transform.Find("record/Image/back").GetComponent<Button>();
        ruleCloseBtn = transform.Find("rule/Image/Scroll View/Viewport/Content/GameObject/back").GetComponent<Button>();
        teamBtn = transform.Find("Scroll View/Viewport/Content/main/invitecount").GetComponent<Button>();
        readyactiveBtn = transform.Find("Scroll View/Viewport/Content/main/readactive").GetComponent<Button>();
        realCount = transform.Find("Scroll View/Viewport/Content/main/count").GetComponent<Text>();
        noActiveCount = transform.Find("Scroll View/Viewport/Content/main/readactive/count").GetComponent<Text>();
        tdCount = transform.Find("Scroll View/Viewport/Content/middle/tudi").GetComponent<Text>();
        tsCount =transform.Find("Scroll View/Viewport/Content/middle/tusun").GetComponent<Text>();
        personCount = transform.Find("Scroll View/Viewport/Content/main/invitecount").GetComponent<Text>();
        ruleObj = transform.Find("rule").gameObject;
        teamObj = transform.Find("team").gameObject;
        recordObj = transform.Find("record").gameObject;

        contentTrans = transform.Find("record/Scroll View/Viewport/Content");
        teamContentTrans = transform.Find("team/Scroll View/Viewport/Content/Image (1)/Scroll View/Viewport/Content");
        lineObj = transform.Find("team/Scroll View/Viewport/Content/Image (1)/Image (1)/line");
        textContent = transform.Find("Scroll View/Viewport/Content/Scroll View/Viewport/Content");
        // The row prefabs are loaded from Resources once here; each list fill clones them with
        // Instantiate under the list content.
        teamItem = Resources.Load<GameObject>("Prefabs/Items/teamItem");
        recordItem = Resources.Load<GameObject>("Prefabs/Items/recordItem");
        textTipObj = Resources.Load<GameObject>("Prefabs/Items/textObj");
        closeBtn.onClick.AddListener(()=>{OnClickClose();});
        recordBtn.onClick.AddListener(()=>{OnClickRecord();});
        inviteBtn.onClick.AddListener(()=>{OnClickInvite();});
        tixianBtn.onClick.AddListener(()=>{OnClickTixian();});
        ruleBtn.onClick.AddListener(()=>{OnClickRule();});
        teamCloseBtn.onClick.AddListener(()=>{OnClickTeamClose();});
        // The "0" passed here is compared with lasttype before OnClickTeam maps it to tier "1",
        // and lasttype never holds "0", so this button always reloads tier 1 even when tier 1 is
        // already shown.
        teamBtn.onClick.AddListener(()=>{OnClickTeam("0");});
        ruleCloseBtn.onClick.AddListener(()=>{OnClickCloseRule();});
        recordCloseBtn.onClick.AddListener(()=>{OnClickCloseRecord();});
        btnList[0].onClick.AddListener(()=>{OnClickTeam("1");});
        btnList[1].onClick.AddListener(()=>{OnClickTeam("2");});
        btnList[2].onClick.AddListener(()=>{OnClickTeam("3");});
        
        // Scrolls the tip text to local x -4450 over 60 seconds at constant speed; SetLoops(-1)
        // repeats it forever, and DOTween's default Restart loop jumps back to the start position
        // at the end of each cycle.
        textContent.DOLocalMoveX(-4450f,60).SetLoops(-1).SetEase(Ease.Linear);
    }

    void OnEnable()
    {
        Init();
    }
    private void Init()
    {
        var map = new Dictionary<string, string>{};
        map.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "share/info", map, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var jsonNode = JSON.Parse(responseText);
                var dataJsonNode = jsonNode["data"];
                // Balance fields are shown as the strings the server sends, with Unity rich-text
                // size tags around the currency unit.
                personCount.text = "已邀请的人数：" +  (string)dataJsonNode["count"] + "人";
                noActiveCount.text = (string)dataJsonNode["ready_activate_money"] + "<size=12>元</size>";
                realCount.text = (string)dataJsonNode["money"] + "<size=30>元</size>";
                tdCount.text = (string)dataJsonNode["td_money"] + "<size=24>元</size>";
                tsCount.text = (string)dataJsonNode["ts_money"] + "<size=24>元</size>";
                // The float conversion reads the JSON value as a number. A missing field gives
                // 0, which blocks withdrawal.
                count = dataJsonNode["money"];
                // The button shows only when some balance is awaiting activation; for example, 0.5
                // shows it and 0 hides it. RemoveAllListeners keeps handlers from piling up,
                // because Init runs on every enable and after every withdrawal.
                if(dataJsonNode["ready_activate_money"].AsFloat > 0)
                {
                    readyactiveBtn.gameObject.SetActive(true);
                    readyactiveBtn.onClick.RemoveAllListeners();
                    readyactiveBtn.onClick.AddListener(()=>{OnClickTeam("3");});
                }
                else
                {
                    readyactiveBtn.gameObject.SetActive(false);
                }
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
    }
    void OnClickClose()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        gameObject.SetActive(false);
        // Background volume goes back to 1 only when HomePanel's isVoicePlay flag is set;
        // "RefreshInfo" is then broadcast through EventManager.
        if(HomePanel.Instance.isVoicePlay)
            MonoSingleton<AudioManager>.Instance.SetBgVolume(1);
        MonoSingleton<EventManager>.Instance.Send("RefreshInfo");
    }
    void OnClickRecord()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        // Old rows are destroyed before the request, and again when a reply lands, so a second
        // tap's reply leaves only its own rows. Destroy takes effect at frame end, so counting up
        // over childCount stays valid.
        for(int i = 0;i < contentTrans.childCount;i++)
        {
            Destroy(contentTrans.GetChild(i).gameObject);
        }
        var map = new Dictionary<string, string>{};
        map.Add("uid", Singleton<ApplicationData>.Instance.UID);
        // The record request always sends type "2"; each row of the reply fills a recordItem clone
        // whose children 1, 2 and 3 are the time, price and status texts.
        map.Add("type", "2");
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "tuixy/order", map, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var jsonNode = JSON.Parse(responseText);
                var dataJsonNode = jsonNode["data"];
                for(int i = 0;i < contentTrans.childCount;i++)
                {
                    Destroy(contentTrans.GetChild(i).gameObject);
                }
                // The record sub-panel opens only after a successful reply, so a failed request
                // leaves it closed.
                recordObj.SetActive(true);
                for(int i = 0;i < dataJsonNode.Count;i++)
                {
                    GameObject obj = Instantiate(recordItem, contentTrans);
                    Text timeText = obj.transform.GetChild(1).GetComponent<Text>();
                    Text priceText = obj.transform.GetChild(2).GetComponent<Text>();
                    Text statusText = obj.transform.GetChild(3).GetComponent<Text>();
                    timeText.text = dataJsonNode[i]["created_at"];
                    priceText.text = dataJsonNode[i]["tx_price"];
                    // State 1 shows orange under-review text, 2 shows green paid text, and 3 and 4
                    // show red rejected text; any other value leaves the prefab's own status text.
                    switch(dataJsonNode[i]["state"].AsInt)
                    {
                        case 1:
                            statusText.text = "<color=#FF8A00FF>审核中</color>";
                            break;
                        case 2:
                            statusText.text = "<color=#009B3DFF>已打款</color>";
                            break;
                        case 3:
                        case 4:
                            statusText.text = "<color=#D43336FF>审核未通过</color>";
                            break;
                    }
                }
                
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
    }
    void OnClickCloseRecord()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        recordObj.SetActive(false);
    }
    void OnClickRule()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        ruleObj.SetActive(true);
    }
    void OnClickCloseRule()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        ruleObj.SetActive(false);
    }
    void OnClickInvite()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        var map = new Dictionary<string, string>{};
        map.Add("uid", Singleton<ApplicationData>.Instance.UID);
        // The share-link request sends the fixed values from "0" and qd "1"; the reply's url,
        // title, description and image are passed directly to the native WeChat share.
        map.Add("from", "0");
        map.Add("qd", "1");
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "tuixy/url", map, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var jsonNode = JSON.Parse(responseText);
                var dataJsonNode = jsonNode["data"];
                NativeHelper.OnWechatShare(dataJsonNode["url"],dataJsonNode["share_title"],dataJsonNode["share_desc"],dataJsonNode["share_img"]);
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
    }
    void OnClickTixian()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        // The check includes 0.3 itself: a balance of 0.3 shows the minimum-amount dialog, while
        // 0.31 sends the request.
        if(count <= 0.3f)
        {
            MonoSingleton<DialogPanel>.Instance.showDialog("满0.3元可提现，秒到账");
            return;
        }
        var map = new Dictionary<string, string>{};
        map.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "share/fetch", map, (apiRequest, isSuccess, responseText) =>
        {
            var jsonNode = JSON.Parse(responseText);
            var dataJsonNode = jsonNode["data"];
            // On success the server's message is shown and Init reloads the balances so that count
            // matches the new amount; on failure the dialog shows the reply's code field.
            if (isSuccess)
            {
                MonoSingleton<DialogPanel>.Instance.showDialog(jsonNode["message"]);
                Init();
            }
            else
            {
                MonoSingleton<DialogPanel>.Instance.showDialog(jsonNode["code"]);
                Debug.LogError("APIRquest Error");
            }
        });

    }
    private void OnClickTeam(string type = "1")
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        teamObj.SetActive(true);
        // teamObj is activated before this check, so a repeated tap still shows the rows already
        // there. lasttype is set only on success, so a failed load can be retried by tapping the
        // same tab again.
        if(type == lasttype)
        {
            return;
        }
        if(type == "0")
        {
            type = "1";
        }
        // Rows are cleared as soon as the tier changes, so the old tier's rows are not shown while
        // the request is pending.
        for(int i = 0;i < teamContentTrans.childCount;i++)
        {
            Destroy(teamContentTrans.GetChild(i).gameObject);
        }
        // Tiers "1" to "3" select btnList[0] to btnList[2]; for example, "3" slides the underline
        // to the third tab's x position in 0.2 seconds.
        lineObj.DOLocalMoveX(btnList[int.Parse(type) - 1].transform.localPosition.x, 0.2f);
        var map = new Dictionary<string, string>{};
        map.Add("uid", Singleton<ApplicationData>.Instance.UID);
        map.Add("type", type);
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "share/share_list", map, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var jsonNode = JSON.Parse(responseText);
                var dataJsonNode = jsonNode["data"];
                // Rows of an earlier reply are destroyed, so quick taps leave only this tier's rows.
                for(int i = 0;i < teamContentTrans.childCount;i++)
                {
                    Destroy(teamContentTrans.GetChild(i).gameObject);
                }
                // An empty list gets a single "no more data" tip row instead of item rows.
                if(dataJsonNode.Count == 0)
                {
                    GameObject textobj = Instantiate(textTipObj, teamContentTrans);
                    Text text = textobj.GetComponent<Text>();
                    text.text = "没有更多数据";
                }
                else
                {
                    for(int i = 0;i < dataJsonNode.Count;i++)
                    {
                        GameObject itemObj = Instantiate(teamItem, teamContentTrans);
                        // In the teamItem layout, child 0 holds the avatar image, name and time,
                        // child 1 is the state text, and child 2 is a button that runs the invite
                        // share again.
                        Image headImage = itemObj.transform.GetChild(0).GetChild(0).GetComponent<Image>();
                        Text nameText = itemObj.transform.GetChild(0).GetChild(1).GetComponent<Text>();
                        Text timeText = itemObj.transform.GetChild(0).GetChild(2).GetComponent<Text>();
                        Text stateText = itemObj.transform.GetChild(1).GetComponent<Text>();
                        // Loading the avatar is handed to ImageLoader together with the target
                        // Image.
                        Singleton<ImageLoader>.Instance.LoadImage(dataJsonNode[i]["user_info"]["avatar"],headImage);
                        nameText.text = dataJsonNode[i]["user_info"]["nickname"];
                        timeText.text = dataJsonNode[i]["created_at"];
                        // Tier 3 rows show how many videos are needed for activation and how many
                        // have been watched; the other tiers show videos watched, ads that
                        // contributed, and money contributed.
                        if(type == "3")
                        {
                            stateText.text = "看" + dataJsonNode[i]["kill_video"] + "个视频为你激活金额,<color=#FF530FFF>已看" + dataJsonNode[i]["already_video"] + "个</color>";
                        }
                        else
                        {
                            stateText.text = "共看" + dataJsonNode[i]["already_video"] + "个视频,有贡献的广告数" + dataJsonNode[i]["one_video"] + "个," + "<color=#FF530FFF>已贡献" + dataJsonNode[i]["one_money"] + "元</color>";
                        }
                        itemObj.transform.GetChild(2).gameObject.SetActive(true);
                        itemObj.transform.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                        itemObj.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(()=>{OnClickInvite();});
                    }
                    // After the item rows, one tip line is added at the end of the list.
                    GameObject textobj = Instantiate(textTipObj, teamContentTrans);
                    Text text = textobj.GetComponent<Text>();
                    text.text = "已激活的余额可提现（如未激活请先激活）";
                }
                lasttype = type;
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
    }
    void OnClickTeamClose()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        teamObj.SetActive(false);
    }
}
