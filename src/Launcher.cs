/*
 * Drives the startup sequence of a single Launcher component. Start starts the frame counter
 * coroutine, loads the local text table and hands control to the resource-type choice, whose
 * callback enters the RemoteCheck step. RemoteCheck shows the game tip and starts a coroutine that
 * compares the local and remote version.txt, leaving its verdict in _mPreRemoteSourceState.
 * Nothing in this file enters Permission. Once the Permission page is confirmed, its callback
 * enters Lua, which initialises LuaManager from the lua bundle.
 */
using System.Collections;
using UnityEngine;

using PSupport;
using PSupport.LoadSystem;

//启动器: 本地文本 -> 资源类型 -> 游戏提示与远端资源检查 -> 权限 -> Lua
public class Launcher : MonoBehaviour
{
    public enum ePreRemoteSourceState
    {
        NONE,
        NOUPDATE,
        NEEDUPDATE,
    }

    public enum eLauncherStep
    {
        RemoteCheck,
        Permission,
        Lua,
    }

    /// <summary>
    /// Stays NONE until CheckRemoteSource_cor has read the files, then holds its verdict.
    /// </summary>
    public ePreRemoteSourceState _mPreRemoteSourceState = ePreRemoteSourceState.NONE;

    /// <summary>
    /// 更新服务器地址, 其下的version.txt与本地的比较; 为空则不检查
    /// </summary>
    public string mUpdateURL = "";

    public FPSCounter mFPSCounter = new FPSCounter();

    void Start()
    {
        StartCoroutine(mFPSCounter.Update());

        //加载本地存储的文本
        TextAsset textAsset = ResourceLoadManager.getRes("local/textasset/Localtextasset", eLoadResPath.ASSETPATH) as TextAsset;
        LocalTextAsset.Instance.LoadData(textAsset.bytes);

        Page_ChooseResourceType.ResourceSwitch(() =>
        {
            ChangeToStep(eLauncherStep.RemoteCheck);
        }, 10);
    }

    public void ChangeToStep(eLauncherStep step)
    {
        switch (step)
        {
            case eLauncherStep.RemoteCheck:
                {
                    Page_GameTip.BeginGameTip(this);
                    StartCoroutine(CheckRemoteSource_cor());
                }
                break;
            case eLauncherStep.Permission:
                {
                    Page_Permission.Show(() =>
                    {
                        ChangeToStep(eLauncherStep.Lua);
                    });
                    //提示页等fade_state为1后淡出
                    PlayerPrefs.SetInt("fade_state", 1);
                }
                break;
            case eLauncherStep.Lua:
                {
                    LuaManager.Init("assetsbundles/lua", true);
                }
                break;
        }
    }

    /// <summary>
    /// 本地与远端的version.txt都读到且不同时需要更新
    /// </summary>
    IEnumerator CheckRemoteSource_cor()
    {
        WWW local = new WWW(PlatformPath.PathURLForWWW + "version.txt");
        yield return local;

        WWW remote = null;
        if (!string.IsNullOrEmpty(mUpdateURL))
        {
            remote = new WWW(mUpdateURL + "/version.txt");
            yield return remote;
        }

        // A missing URL or any failed read gives NOUPDATE. Both texts are trimmed, so a local
        // "1\n" and a remote "1" match, while "1" against "2" gives NEEDUPDATE.
        bool needUpdate = remote != null && local.error == null && remote.error == null && local.text.Trim() != remote.text.Trim();
        _mPreRemoteSourceState = needUpdate ? ePreRemoteSourceState.NEEDUPDATE : ePreRemoteSourceState.NOUPDATE;
    }
}
