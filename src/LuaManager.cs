/*
 * Creates one shared XLua environment, registers the native protobuf openers as built-in Lua
 * modules, then runs every Lua script in name order, either from a folder on disk or from an asset
 * bundle. Init must run before anything uses luaEnv, and only the first call does any work. The
 * nested class declares the native entry points, and the static wrappers below forward to them so
 * they can be handed to XLua as callbacks. Errors while loading are logged, not thrown to the
 * caller.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using LuaStateptr = System.IntPtr;

using UnityEngine;
using XLua;
using PSupport;
using PSupport.LoadSystem;

public class LuaManager
{
    /// <summary>
    /// Bundle path that is unloaded together with the Lua bundle once the scripts have run in
    /// bundle mode.
    /// </summary>
    public static string pbluaPath = "assetsbundles/pblua";
    public static LuaEnv luaEnv;
    static bool hasInit = false;
    public class LuaAPIExtention
    {
        const string LUADLL = "xlua";

        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int luaopen_pb(LuaStateptr L);

        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int luaopen_pb_conv(LuaStateptr L);

        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int luaopen_pb_io(LuaStateptr L);

        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int luaopen_pb_buffer(LuaStateptr L);

        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int luaopen_pb_slice(LuaStateptr L);

        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int luaopen_protobuf_c(LuaStateptr L);
    }
	
	public static void Init(string luaPath,bool isAbMode)
	{
		if (hasInit == true) {
			return;
		}
		// Set before loading starts, so a call after a failed load still returns early and does
		// not retry.
		hasInit = true;

		try {
			luaEnv = new LuaEnv();
			// Each registration lets Lua code require the module by this name, which calls the
			// matching wrapper to open it in the Lua state.
			luaEnv.AddBuildin("pb", luaopen_pb);
			luaEnv.AddBuildin("pb_conv", luaopen_pb_conv);
			luaEnv.AddBuildin("pb_io", luaopen_pb_io);
			luaEnv.AddBuildin("pb_buffer", luaopen_pb_buffer);
			luaEnv.AddBuildin("pb_slice", luaopen_pb_slice);

			luaEnv.AddBuildin("protobuf.c", luaopen_protobuf_c);

			//非ab模式 pb环境 
			//必须按文件名排序  0_开头的优先加载
			if(isAbMode == false )
			{
				if(Directory.Exists(luaPath))
				{
					// These are full paths that include subfolders, so the sort below compares
					// folder names before file names.
					string[] strFiles  = Directory.GetFiles(luaPath, "*.lua",SearchOption.AllDirectories);
					System.Array.Sort(strFiles,(string a,string b)=>{
						return a.CompareTo(b);
					});
					for(int i = 0,imax = strFiles.Length;i < imax;++i)
					{
						string fileText = File.ReadAllText(strFiles[i],System.Text.Encoding.UTF8);
						// Files run one by one, and an error in one throws to the outer catch so
						// the remaining files are not run. The chunk name is the file name without
						// its extension.
						luaEnv.DoString(fileText, Path.GetFileNameWithoutExtension(strFiles[i]), null);
						
					}
				}
				else
				{
					DLoger.LogError("don't exists directory:"+luaPath);
				}
			}
			else
			{
                try
                {
                    // In bundle mode luaPath names an asset bundle rather than a folder.
                    AssetBundle bundle = ResourceLoadManager.getRes(luaPath, typeof(AssetBundle), eLoadResPath.STREAMINGASSETPATH) as AssetBundle;

                    if (bundle != null)
                    {
                        TextAsset[] textFiles = bundle.LoadAllAssets<TextAsset>();

                        //排序 0_开头优先加载

                        System.Array.Sort(textFiles, (TextAsset a, TextAsset b) =>
                        {

                            return a.name.CompareTo(b.name);
                        }

                            );

                        for (int i = 0, imax = textFiles.Length; i < imax; ++i)
                        {

                            TextAsset ta = textFiles[i];


                            luaEnv.DoString(ta.text, ta.name, null);

                        }
                    }
                    else
                    {
                        DLoger.LogError("Lua脚本加载失败!");
                    }
                }
                finally
                {
                    // Both bundles are released after loading, whether or not the Lua bundle was found or a
                    // script failed; the scripts that ran are already held by luaEnv.
                    ResourceLoadManager.unloadNoAutoRelease(luaPath, typeof(AssetBundle), eLoadResPath.STREAMINGASSETPATH);
                    ResourceLoadManager.unloadNoAutoRelease(pbluaPath, typeof(AssetBundle), eLoadResPath.STREAMINGASSETPATH);
                }
            }

		} catch (Exception e) {
			DLoger.LogError (e.ToString());
		}
	}
	
    #region xlua_pb
	/// <summary>
	/// Marks the static method so it can be passed to native code as a Lua C function, as
	/// ahead-of-time compiled builds need.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
	static int luaopen_pb(LuaStateptr L) {
		return LuaAPIExtention.luaopen_pb (L);
	}

	
	[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
	static int luaopen_pb_conv(LuaStateptr L) {
		return LuaAPIExtention.luaopen_pb_conv (L);
	}
	
	
	[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
	static int luaopen_pb_io(LuaStateptr L) {
		return LuaAPIExtention.luaopen_pb_io (L);
	}
	
	[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
	static int luaopen_pb_buffer(LuaStateptr L) {
		return LuaAPIExtention.luaopen_pb_buffer (L);
	}
	
	
	[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
	static int luaopen_pb_slice(LuaStateptr L) {
		return LuaAPIExtention.luaopen_pb_slice (L);
	}
	
	[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
	static int luaopen_protobuf_c(LuaStateptr L) {
		return LuaAPIExtention.luaopen_protobuf_c (L);
	}
    #endregion
    
	
}
