/*
 * Lets the player pick one of four practice categories. The chosen category is stored in the
 * static Instance.Type, and the game panel is then activated, which reads Type in its OnEnable.
 * The back button returns to the home object and sends RefreshInfo.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine.Networking;


public class PracticePanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so PracticeGamePanel can read Type through this reference.
    /// </summary>
    public static PracticePanel Instance;
    public string Type;

    private Button backBtn;
    private Button btn1;
    private Button btn2;
    private Button btn3;
    private Button btn4;

    private void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        backBtn = transform.Find("back").GetComponent<Button>();
        btn1 = transform.Find("btn1").GetComponent<Button>();
        btn2 = transform.Find("btn2").GetComponent<Button>();
        btn3 = transform.Find("btn3").GetComponent<Button>();
        btn4 = transform.Find("btn4").GetComponent<Button>();


        btn1.onClick.AddListener(() => { GetQuestion("1"); });
        btn2.onClick.AddListener(() => { GetQuestion("2"); });
        btn3.onClick.AddListener(() => { GetQuestion("3"); });
        btn4.onClick.AddListener(() => { GetQuestion("4"); });

        backBtn.onClick.AddListener(OnClickBackBtn);
    }

    private void OnClickBackBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        gameObject.SetActive(false);
        transform.parent.Find("home").gameObject.SetActive(true);

        if (HomePanel.Instance.isVoicePlay)
        {
            MonoSingleton<AudioManager>.Instance.SetBgVolume(1);
        }

        MonoSingleton<EventManager>.Instance.Send("RefreshInfo");
    }

    /// <summary>
    /// Type must be set before the game panel is activated, because activation runs that panel's
    /// OnEnable, which reads Type at once.
    /// </summary>
    private void GetQuestion(string type)
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");

        Type = type;
        transform.parent.Find("practiceGamePanel").gameObject.SetActive(true);
    }
}
