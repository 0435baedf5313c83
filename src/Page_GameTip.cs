/*
 * Shows a single tip page during launch and, depending on the launcher's remote resource state,
 * moves the launcher to its permission step and fades the page's background out. The fade runs
 * once, writes its progress to a stored preference, destroys the page and releases the background
 * sprite.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using PSupport;

//关键更新
public class Page_GameTip : MonoBehaviour
{
	//销毁资源引用
	public GameObject mResourceOb = null;

    float _mNowTime;

    bool _mRemoteCheck;

	Image _mBg;
	Color _mBgCol;

	static Page_GameTip _mPage = null;
	Launcher _mLauncher;


    bool _mJudgeFade;
    private const string _mFadeState = "fade_state";
    private bool _mIsFadeOut;

    public static void BeginGameTip(Launcher launcher)
	{
        // A destroyed page compares equal to null in Unity, so a call made after the fade creates
        // a new page.
        if (_mPage == null)
        {
            GameObject resGO = Resources.Load("local/ui/Page_GameTip") as GameObject;
            GameObject clone = Instantiate(resGO);
            _mPage = clone.AddComponent<Page_GameTip>();
            _mPage.mResourceOb = resGO;
        }
		
		_mPage._mLauncher = launcher;
	}

    void Awake()
    {
		PlayerPrefs.SetInt(_mFadeState, 0);

		_mBg = transform.Find("BG").GetComponent<Image>();
		_mBgCol = _mBg.color;
    }


    void Update()
    {
        _mNowTime += Time.deltaTime;


        // Awake runs inside AddComponent, but _mLauncher is set before the first Update, so this
        // read has a launcher.
        switch (_mLauncher._mPreRemoteSourceState)
        {
            case Launcher.ePreRemoteSourceState.NONE:
                {
					
                }
                break;
            case Launcher.ePreRemoteSourceState.NOUPDATE:
                {
                    // In the no-update case the launcher moves on during the first frame. After
                    // that the page waits for the stored fade state to read 1 before it fades.
                    if (!_mJudgeFade)
                    {
                        GoToNextStep();
                        _mJudgeFade = true;
                    }
                    else
                    {
                        int readyToFade = 1;
                        if(PlayerPrefs.GetInt(_mFadeState) == readyToFade)
                        {
                            FadeOut();
                        }
                    }
                }
                break;
            case Launcher.ePreRemoteSourceState.NEEDUPDATE:
				{
					if( _mNowTime > 2.0f)
					{
						FadeOut();
					}
				}
                break;
        }

    }

	void FadeOut()
    {
        if (_mIsFadeOut == true)
        {
            return;
        }
        {
           Debug.Log("Game_Tip FadeOut Finished!");
            _mIsFadeOut = true;
            StartCoroutine(FadeOut_cor());
        }
    }

    IEnumerator FadeOut_cor()
    {
		float total_fade = 1.5f;
        float now_t = total_fade;





		//不加这行会在一帧卡顿
		yield return null;

        //这里帧率受限可以
        while(true)
		{
			now_t -= Time.deltaTime;
			if(now_t < 0)
			{
				break;
			}

			// Alpha falls linearly from 1 to 0 over 1.5 seconds, so 0.75 seconds in it is 0.5.
			_mBgCol.a = now_t / total_fade;
			_mBg.color = _mBgCol;
			
			yield return null;
		}



        int fade_down = 2;
        PlayerPrefs.SetInt(_mFadeState, fade_down);

        Destroy(gameObject);

        if(null != mResourceOb)
        {
            Resources.UnloadAsset(mResourceOb.transform.Find("BG").GetComponent<Image>().sprite);
        }

		// Only the update case moves on here, after the fade, because the no-update case already
		// moved on in Update.
		if (_mLauncher._mPreRemoteSourceState == Launcher.ePreRemoteSourceState.NEEDUPDATE)
		{
			GoToNextStep();
		}
    }

    void GoToNextStep()
    {
        if (null != _mLauncher)
		{
			_mLauncher.ChangeToStep(Launcher.eLauncherStep.Permission);
		}
    }
}
