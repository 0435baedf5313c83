// A small replacement for the maker's support library (PSupport, PSupport.LoadSystem,
// PSupport.Audio), written from its callers in src/: only the members that they call.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PSupport
{
    public static class DLoger
    {
        public static void LogError(object message) => Debug.LogError(message);
    }

    /// <summary>
    /// The local texts: UTF-8 key=value lines.
    /// </summary>
    public class LocalTextAsset
    {
        public static readonly LocalTextAsset Instance = new LocalTextAsset();
        Dictionary<string, string> _mValues = new Dictionary<string, string>();

        public void LoadData(byte[] bytes)
        {
            foreach (string line in Encoding.UTF8.GetString(bytes).Split('\n'))
            {
                int cut = line.IndexOf('=');
                if (cut > 0) _mValues[line.Substring(0, cut).Trim()] = line.Substring(cut + 1).Trim();
            }
        }

        public string GetValue(string key) => _mValues.GetValueOrDefault(key);
    }
}

namespace PSupport.Audio { }

namespace PSupport.LoadSystem
{
    public enum eLoadResPath { ASSETPATH, STREAMINGASSETPATH }

    public enum eLoadedNotify { SUCCESS, FAILURE }

    /// <summary>
    /// ASSETPATH loads through Resources, STREAMINGASSETPATH a bundle file under streaming assets;
    /// each is loaded once and then served from the cache.
    /// </summary>
    public static class ResourceLoadManager
    {
        static Dictionary<string, object> sLoaded = new Dictionary<string, object>();

        public static void requestRes(string path, eLoadResPath pathType, Action<object, eLoadedNotify> callback)
        {
            object res = getRes(path, pathType);
            callback(res, res != null ? eLoadedNotify.SUCCESS : eLoadedNotify.FAILURE);
        }

        public static object getRes(string path, eLoadResPath pathType) => getRes(path, null, pathType);

        public static object getRes(string path, Type type, eLoadResPath pathType)
        {
            string key = pathType + ":" + path;
            if (!sLoaded.TryGetValue(key, out object res))
            {
                res = pathType == eLoadResPath.ASSETPATH ? Resources.Load(path)
                    : AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/" + path);
                if (res != null) sLoaded[key] = res;
            }
            return res;
        }

        public static void unloadNoAutoRelease(string path, Type type, eLoadResPath pathType)
        {
            if (sLoaded.Remove(pathType + ":" + path, out object res)) (res as AssetBundle)?.Unload(true);
        }
    }
}
