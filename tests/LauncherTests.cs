using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using PSupport;
using PSupport.LoadSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The engine stand-in's state is static: the tests run one at a time, each on an empty scene.
public class LauncherTests
{
    const string Key = "resourceTypeKeyRunTime";
    /// <summary>
    /// Static, so one folder serves every test in the run, and the lua bundle written by one test
    /// stays there for later ones.
    /// </summary>
    static readonly string sStreaming = Directory.CreateTempSubdirectory().FullName;
    readonly StringWriter _mErrors = new StringWriter();

    public LauncherTests()
    {
        Application.dataPath = Path.GetFullPath(AppContext.BaseDirectory + "../../../../src");
        Application.streamingAssetsPath = sStreaming;
        File.WriteAllText(sStreaming + "/version.txt", "1");
        // Destroy only queues. The zero-length frame below removes the queued objects, so the next
        // test starts with no roots.
        foreach (Transform t in Find<Transform>()) UnityEngine.Object.Destroy(t.gameObject);
        Engine.RunFrame(0);
        PlayerPrefs.DeleteAll();
        typeof(LuaManager).GetField("hasInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // Debug.LogError writes to Console.Error, so Lua failures land in _mErrors for the
        // assertions.
        Console.SetError(_mErrors);
    }

    static T[] Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

    static void Run(float seconds)
    {
        // Runs seconds × 60 frames of 1/60 s each: Run(2) is 120 frames and Run(29.5f) is 1770.
        for (int i = 0; i < seconds * 60; ++i) Engine.RunFrame(1f / 60);
    }

    [Fact]
    public void Start_WithoutUpdateUrl_ShowsPermissionAtOnce_ConfirmRunsLuaBundle()
    {
        Directory.CreateDirectory(sStreaming + "/assetsbundles");
        using (ZipArchive zip = ZipFile.Open(sStreaming + "/assetsbundles/lua", ZipArchiveMode.Create))
        {
            // The entries are written b first, so the later check for 'ab' expects them to run
            // ordered by name, not in archive order.
            foreach ((string name, string lua) in new[] { ("b.lua", "order = order .. 'b'"), ("0_a.lua", "order = 'a'") })
            {
                using StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open());
                w.Write(lua);
            }
        }
        new GameObject("Launcher").AddComponent<Launcher>();
        Run(0.1f);
        Page_Permission page = Find<Page_Permission>().Single();
        Assert.Equal(2, page.Tran_List.GetComponentsInChildren<Image>().Length);
        Run(2);
        Assert.Empty(Find<Page_GameTip>());

        // Taken before the confirm. getRes caches by path type and path, so the last assertion
        // expects this same bundle to have been unloaded once Lua has run.
        AssetBundle bundle = (AssetBundle)ResourceLoadManager.getRes("assetsbundles/lua", typeof(AssetBundle), eLoadResPath.STREAMINGASSETPATH);
        page.Btn_Confirm.onClick.Invoke();
        Engine.RunFrame(1f / 60);
        Assert.Empty(Find<Page_Permission>());
        LuaManager.luaEnv.DoString("assert(order == 'ab')", "check", null);
        Assert.Throws<ObjectDisposedException>(() => bundle.LoadAllAssets<TextAsset>());
    }

    [Fact]
    public void Start_WithDifferentRemoteVersion_TipStaysThenFadesBeforePermission()
    {
        string remote = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(remote + "/version.txt", "2");
        // Remote version 2 differs from the 1 that the constructor writes into streaming assets.
        new GameObject("Launcher").AddComponent<Launcher>().mUpdateURL = remote;
        Run(3);
        Assert.Single(Find<Page_GameTip>());
        Assert.Empty(Find<Page_Permission>());
        Run(1);
        Assert.Empty(Find<Page_GameTip>());
        Assert.Single(Find<Page_Permission>());
    }

    [Fact]
    public void FPSCounter_SteadyFramesOf60th_ReadsSixty()
    {
        Launcher launcher = new GameObject("Launcher").AddComponent<Launcher>();
        Run(1.5f);
        // 90 frames of 1/60 s each, compared to one decimal place.
        Assert.Equal(60f, launcher.mFPSCounter.current, 1);
    }

    [Fact]
    public void Permission_ItemsNumberedFromOne_ConfirmClosesOnce_BadCountThrows()
    {
        LocalTextAsset text = LocalTextAsset.Instance;
        text.LoadData(Resources.Load<TextAsset>("local/textasset/Localtextasset").bytes);
        int closed = 0;
        Page_Permission.Show(() => ++closed);
        Page_Permission page = Find<Page_Permission>().Single();
        Assert.Equal(new[] { text.GetValue("permission_title_1"), text.GetValue("permission_title_2") },
            page.Tran_List.GetComponentsInChildren<Text>().Where(t => t.name == "title").Select(t => t.text));
        Assert.Equal(new[] { "permission_icon_1#M#H", "permission_icon_2#M#H" },
            page.Tran_List.GetComponentsInChildren<Image>().Select(i => i.sprite.name));
        // Pressed twice, yet the callback must run only once.
        page.Btn_Confirm.onClick.Invoke();
        page.Btn_Confirm.onClick.Invoke();
        Engine.RunFrame(0);
        Assert.Equal(1, closed);
        Assert.Empty(Find<Page_Permission>());

        text.LoadData(Encoding.UTF8.GetBytes("permission_count=two"));
        // A permission_count that is not a number throws, and the page stays in the scene with no
        // list items.
        Assert.Throws<FormatException>(() => Page_Permission.Show(null));
        Assert.Empty(Find<Page_Permission>().Single().Tran_List.GetComponentsInChildren<Image>());
    }

    [Fact]
    public void ResourceSwitch_StoresDefaultOnFirstStart_KeepsStoredChoice()
    {
        int called = 0;
        // With no stored key, the default 10 is stored. Once 0 is stored, a second call keeps it,
        // and both calls reach the callback.
        Page_ChooseResourceType.ResourceSwitch(() => ++called, 10);
        Assert.Equal(10, PlayerPrefs.GetInt(Key));
        PlayerPrefs.SetInt(Key, 0);
        Page_ChooseResourceType.ResourceSwitch(() => ++called, 10);
        Assert.Equal(0, PlayerPrefs.GetInt(Key));
        Assert.Equal(2, called);
    }

    [Fact]
    public void ResourceSwitchPage_HdStoresTen_NoPressPicksLowAfter30Seconds()
    {
        FieldInfo tempory = typeof(Page_ChooseResourceType).GetField("mTempory", BindingFlags.NonPublic | BindingFlags.Static);
        // The static flag is forced on so the choice page is shown. It is cleared in finally so
        // other tests see it off.
        tempory.SetValue(null, true);
        try
        {
            int called = 0;
            Page_ChooseResourceType.ResourceSwitch(() => ++called, 0);
            Engine.RunFrame(1f / 60);
            Find<Button>().Single(b => b.name == "BtnHD").onClick.Invoke();
            Assert.Equal(10, PlayerPrefs.GetInt(Key));
            Assert.Equal(1, called);

            PlayerPrefs.DeleteAll();
            Page_ChooseResourceType.ResourceSwitch(() => ++called, 10);
            // The expectation brackets the timeout: no callback after 29.5 s, then the low choice
            // 0 stored and the page gone after 31.5 s.
            Run(29.5f);
            Assert.Equal(1, called);
            Run(2);
            Assert.Equal(0, PlayerPrefs.GetInt(Key));
            Assert.Equal(2, called);
            Assert.Empty(Find<Page_ChooseResourceType>());
        }
        finally
        {
            tempory.SetValue(null, false);
        }
    }

    [Fact]
    public void Lua_FolderRunsInNameOrderUntilAFailure_LogsMissingFolderAndPb()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(dir + "/sub");
        File.WriteAllText(dir + "/sub/d.lua", "error('d ran')");
        // c fails after appending, so 'order abc' shows that 0_a and b in the root ran before
        // sub/c, and d after it never ran.
        File.WriteAllText(dir + "/sub/c.lua", "order = order .. 'c' error('order ' .. order)");
        File.WriteAllText(dir + "/b.lua", "order = order .. 'b'");
        File.WriteAllText(dir + "/0_a.lua", "order = 'a'");
        LuaManager.Init(dir, false);
        Assert.Contains("order abc", _mErrors.ToString());
        Assert.DoesNotContain("d ran", _mErrors.ToString());

        Directory.CreateDirectory(dir + "/pb");
        File.WriteAllText(dir + "/pb/0_pb.lua", "require 'pb'");
        foreach (string path in new[] { dir + "/none", dir + "/pb" })
        {
            // Cleared each round so Init runs again, once for the missing folder and once for the
            // pb folder.
            typeof(LuaManager).GetField("hasInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            LuaManager.Init(path, false);
        }
        Assert.Contains("don't exists directory:" + dir + "/none", _mErrors.ToString());
        Assert.Contains("'xlua'", _mErrors.ToString());
    }
}
