/*
 * Decides at startup whether to show a prompt that lets the player choose between high and low
 * resource quality, and otherwise starts the launcher callback at once. When the prompt is shown,
 * localized text is loaded first, then the page prefab is created and this component is attached
 * with the callback. The page fills its texts, wires its buttons and counts down thirty seconds,
 * after which it picks the low setting. Every choice stores a value under the same preference key,
 * destroys the page and then calls the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

using PSupport;
using PSupport.LoadSystem;

public class Page_ChooseResourceType: MonoBehaviour  
{

    private static bool mTempory = false;
    public delegate void NoArgeFunc();
    private NoArgeFunc _mStartLaucher;
	//当前应用下是否存住runtime设定设置
	//内存限制非低内存设备，且具有获取剩余空间权限
	public static void ResourceSwitch(NoArgeFunc lauchercallback, int defaultRes)
	{
        // True when no choice has been stored yet; the default is then saved so
        // later starts skip the prompt.
        bool noKey = !PlayerPrefs.HasKey("resourceTypeKeyRunTime");
		// systemMemorySize is in megabytes, so a device with 2048 passes this check and one with
		// 1536 does not.
		bool hasMemory = SystemInfo.systemMemorySize > 1700;
		bool getPermission = true;
        if (noKey)
		{
			PlayerPrefs.SetInt("resourceTypeKeyRunTime", defaultRes);
		}
		// The prompt needs all four conditions, and in every other case the callback runs
		// synchronously before ResourceSwitch returns.
		if (noKey && hasMemory && getPermission && mTempory)
		{
			//弹窗询问是否进入省流量模式
			//打开弹窗
			//加载本地存储的文本
			string localTextpath = "local/textasset/Localtextasset";
			// The load is asynchronous, so this callback runs later. On failure only an error is
			// logged and the launcher callback is never called.
			ResourceLoadManager.requestRes(localTextpath, eLoadResPath.ASSETPATH, (object ob, eLoadedNotify state) =>
			{
				if (state == eLoadedNotify.SUCCESS)
				{
					var resObj = ResourceLoadManager.getRes(localTextpath, eLoadResPath.ASSETPATH);
					var textAsset = resObj as TextAsset;
					LocalTextAsset.Instance.LoadData(textAsset.bytes);

                    GameObject resGO = Resources.Load("local/ui/Page_ChooseResourceType") as GameObject;
                    GameObject clone = Instantiate(resGO);
                    Page_ChooseResourceType script = clone.AddComponent<Page_ChooseResourceType>();
                    script.AddDelegate(lauchercallback);
                }
				else if (state == eLoadedNotify.FAILURE)
				{
					Debug.LogError("加载本地文本出错！将无法进行游戏！");
				}
			});
		}
		else
		{
                lauchercallback();
		}
	}
    private void AddDelegate(NoArgeFunc lauchercallback)
    {
        _mStartLaucher = lauchercallback;
    }

    //自动选择在线配置
    int _mRemainTime = 30;
    void Start()
    {
        Init();
        StartCoroutine(AutoClickLowRes_cor());
    }

    IEnumerator AutoClickLowRes_cor()
    {
        // Thirty one-second ticks match the starting value of _mRemainTime, so the label counts
        // from (30) down to (00) before the low choice is made.
        for (int i = 0 ; i < 30 ; ++ i)
        {
            yield return new WaitForSeconds(1);
            _mRemainTime = Mathf.Max(0, _mRemainTime - 1);
            FreshRemainTime();
        }
        ClickLowRes();
    }


    #region widgetIO
    Dictionary<string, GameObject> _mWidgetOb = new Dictionary<string, GameObject>();
    void Init()
    {
        FindAllChild();
        FreshUI();
        RegistFunc();
    }
    void FindAllChild()
    {
        _mWidgetOb.Clear();

        string[] widgetNames = new string[]
        {
            "BtnHD",
            "BtnLow",
            "BtnClose",
            "text_hd",
            "text_ld",
            "text_contentbase",
            "text_contentwifi",
            "text_title"
        };
        // By default only active children and the root are returned. A listed name that appears
        // twice makes Dictionary.Add throw.
        Transform[] childs = GetComponentsInChildren<Transform>();
        for (int i = 0; i < childs.Length; i++)
        {
            string name = childs[i].name;
            for (int j = 0; j < widgetNames.Length; j++)
            {
                if (name.Equals(widgetNames[j]))
                {
                    _mWidgetOb.Add(widgetNames[j], childs[i].gameObject);
                }
            }
        }         
    }

    void FreshUI()
    {
        bool isUseWifi = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
        string text_contentbase = LocalTextAsset.Instance.GetValue("Page_ResSwitch_basecontent");
        string text_contentwifi = LocalTextAsset.Instance.GetValue("Page_ResSwitch_usewifi");
        string text_contentnouse = LocalTextAsset.Instance.GetValue("Page_ResSwitch_nousewifi");
        string text_title = LocalTextAsset.Instance.GetValue("Page_ResSwitch_title");
        string text_hd = LocalTextAsset.Instance.GetValue("Page_ResSwitch_hd");

        // The indexer throws if FindAllChild did not find the widget, so the prefab must contain
        // every listed name.
        _mWidgetOb["text_title"].GetComponent<Text>().text = text_title;
        _mWidgetOb["text_contentbase"].GetComponent<Text>().text = text_contentbase;
        _mWidgetOb["text_contentwifi"].GetComponent<Text>().text = isUseWifi ? text_contentwifi : text_contentnouse;
        _mWidgetOb["text_hd"].GetComponent<Text>().text = text_hd;

        FreshRemainTime();
    }

    void FreshRemainTime()
    {
        string text_ld = LocalTextAsset.Instance.GetValue("Page_ResSwitch_ld");
        // D2 pads to two digits, so with 5 seconds left the label ends in (05).
        _mWidgetOb["text_ld"].GetComponent<Text>().text = text_ld + string.Format("({0:D2})", _mRemainTime);
    }

    void RegistFunc()
    {
        _mWidgetOb["BtnHD"].GetComponent<Button>().onClick.AddListener(() =>
        {
            PlayerPrefs.SetInt("resourceTypeKeyRunTime", 10); //10 low off
            CallLauncher();
        });

        _mWidgetOb["BtnLow"].GetComponent<Button>().onClick.AddListener(ClickLowRes);

        _mWidgetOb["BtnClose"].GetComponent<Button>().onClick.AddListener(() =>
        {
            PlayerPrefs.SetInt("resourceTypeKeyRunTime", 0); //0 low on
            CallLauncher();
        });
    }

    void ClickLowRes()
    {
        PlayerPrefs.SetInt("resourceTypeKeyRunTime", 0); //0 low on
        CallLauncher();
    }
    #endregion


    private void CallLauncher()
    {
                // Destroy takes effect at the end of the frame, so the callback still runs on a
                // live object. Destroying the page also stops the countdown coroutine.
                Destroy(gameObject);
                if (_mStartLaucher != null)
                {
                    _mStartLaucher();
                }
    }
}
