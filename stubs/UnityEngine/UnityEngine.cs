// A plain stand-in for the Unity engine (UnityEngine), not the engine itself: only the members that
// the scripts, the Launcher and the host call. Engine.RunFrame is the stand-in's own call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        internal bool _mDestroyed;
        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) =>
            (a is null || a._mDestroyed) ? (b is null || b._mDestroyed) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Only a GameObject can be copied in this stub, and anything else throws a
        /// NullReferenceException. Unity's Instantiate also clones components and assets.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)(original as GameObject).Copy(null);

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) => Engine.sDestroy.Add((GameObject)obj);

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.sScene.SelectMany(go => go.GetComponentsInChildren<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal List<Component> _mComps = new List<Component>();
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = Add(new Transform());
            Engine.sScene.Add(this);
        }

        internal T Add<T>(T c) where T : Component
        {
            c.gameObject = this;
            _mComps.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = Add(new T());
            (c as MonoBehaviour)?.Send("Awake");
            return c;
        }

        public T GetComponent<T>() => _mComps.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => !activeSelf ? new T[0] :
            _mComps.OfType<T>().Concat(transform._mChildren.SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();

        /// <summary>
        /// Only sets the flag. Unity also calls OnDisable or OnEnable and stops the object's
        /// coroutines when it is deactivated, which this stub does not.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        internal GameObject Copy(Transform parent)
        {
            GameObject go = new GameObject(name) { activeSelf = activeSelf };
            foreach (Component c in _mComps.Skip(1)) go.Add(c.Copy());
            if (parent != null) go.transform.SetParent(parent);
            foreach (Transform t in transform._mChildren) t.gameObject.Copy(go.transform);
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal List<Transform> _mChildren = new List<Transform>();
        public Transform parent;
        public Vector3 localPosition, localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        // Finds hidden children too; "a/b" goes down one child a name.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string n in path.Split('/'))
            {
                t = t._mChildren.FirstOrDefault(c => c.name == n);
                if (t == null) return null;
            }
            return t;
        }

        public void SetParent(Transform p)
        {
            parent?._mChildren.Remove(this);
            Engine.sScene.Remove(gameObject);
            parent = p;
            p._mChildren.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool _mStarted;

        // Runs at once up to the first yield.
        public void StartCoroutine(IEnumerator routine) => Engine.Step(new Engine.Routine { owner = this, e = routine });

        internal void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// The stand-in's own frame loop: the scene's roots, coroutines waiting and objects to destroy.
    /// </summary>
    public static class Engine
    {
        internal class Routine { public MonoBehaviour owner; public IEnumerator e; public float wait; }

        internal static List<GameObject> sScene = new List<GameObject>();
        internal static List<GameObject> sDestroy = new List<GameObject>();
        static List<Routine> sRoutines = new List<Routine>();

        internal static void Step(Routine r)
        {
            sRoutines.Remove(r);
            if (r.owner._mDestroyed || !r.e.MoveNext()) return;
            // WaitForSeconds waits that much frame time; anything else one frame.
            r.wait = (r.e.Current as WaitForSeconds)?.seconds ?? 0f;
            sRoutines.Add(r);
        }

        /// <summary>
        /// For a host or a test: runs one frame of deltaTime seconds. Start before an object's first
        /// Update, Update on active objects, then coroutines, then what was destroyed goes.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            // Time.timeScale is ignored here, so deltaTime and WaitForSeconds run on unscaled
            // frame time. Unity scales both.
            Time.deltaTime = deltaTime;
            List<Routine> routines = sRoutines.ToList();
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (b._mDestroyed) continue;
                if (!b._mStarted)
                {
                    b._mStarted = true;
                    b.Send("Start");
                }
                b.Send("Update");
            }
            foreach (Routine r in routines)
            {
                if ((r.wait -= deltaTime) <= 0f) Step(r);
            }
            foreach (GameObject go in sDestroy.ToList())
            {
                Kill(go);
                sScene.Remove(go);
                go.transform.parent?._mChildren.Remove(go.transform);
            }
            sDestroy.Clear();
        }

        static void Kill(GameObject go)
        {
            if (go._mDestroyed) return;
            go._mDestroyed = true;
            foreach (Component c in go._mComps)
            {
                c._mDestroyed = true;
                (c as MonoBehaviour)?.Send("OnDestroy");
            }
            foreach (Transform t in go.transform._mChildren) Kill(t.gameObject);
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1f;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> sInts = new Dictionary<string, int>();
        public static bool HasKey(string key) => sInts.ContainsKey(key);
        public static void SetInt(string key, int value) => sInts[key] = value;
        /// <summary>
        /// Values live in memory only, unlike Unity, which saves them between runs.
        /// </summary>
        public static int GetInt(string key) => sInts.GetValueOrDefault(key);
        public static void DeleteAll() => sInts.Clear();
    }

    public class TextAsset : Object
    {
        public byte[] bytes;
        public string text => Encoding.UTF8.GetString(bytes);
    }

    public class Sprite : Object { }

    public static class Resources
    {
        // Under Application.dataPath + "/Resources"; a missing path gives null.
        public static Object Load(string path)
        {
            string file = Application.dataPath + "/Resources/" + path;
            string name = Path.GetFileName(path);
            if (File.Exists(file + ".prefab")) return Prefab(file + ".prefab", name);
            foreach (string ext in new[] { ".txt", ".bytes" })
            {
                if (File.Exists(file + ext)) return new TextAsset { name = name, bytes = File.ReadAllBytes(file + ext) };
            }
            return File.Exists(file + ".png") ? new Sprite { name = name } : null;
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        // Individual assets only, as in the engine: a GameObject, a Component or a bundle is refused.
        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload is GameObject || assetToUnload is Component || assetToUnload is AssetBundle)
                throw new ArgumentException("UnloadAsset takes individual assets, not a " + assetToUnload.GetType().Name);
        }

        /// <summary>
        /// An empty body here. Unity frees assets that nothing references.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        // The stand-in's own prefab form: a line a child, its path then its components
        // (UnityEngine.UI's), with '-' before the path of one that starts hidden. Not in the scene.
        static GameObject Prefab(string file, string name)
        {
            GameObject root = new GameObject(name);
            Engine.sScene.Remove(root);
            foreach (string line in File.ReadAllLines(file))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                string path = words[0].TrimStart('-');
                int cut = path.LastIndexOf('/');
                GameObject go = new GameObject(path.Substring(cut + 1)) { activeSelf = words[0][0] != '-' };
                go.transform.SetParent(cut < 0 ? root.transform : root.transform.Find(path.Substring(0, cut)));
                foreach (string c in words.Skip(1)) go.Add((Component)Activator.CreateInstance(Type.GetType("UnityEngine.UI." + c)));
            }
            return root;
        }
    }

    /// <summary>
    /// A bundle is a zip file; each entry is a text asset named as its file without extension.
    /// </summary>
    public class AssetBundle : Object
    {
        ZipArchive _mZip;

        public static AssetBundle LoadFromFile(string path) =>
            File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path), _mZip = ZipFile.OpenRead(path) } : null;

        public T[] LoadAllAssets<T>() where T : Object => _mZip.Entries.Where(e => e.Name != "")
            .Select(e => new TextAsset { name = Path.GetFileNameWithoutExtension(e.Name), bytes = new BinaryReader(e.Open()).ReadBytes((int)e.Length) })
            .OfType<T>().ToArray();

        /// <summary>
        /// Only closes the zip and ignores the argument. Unity, given true, also destroys the
        /// objects loaded from the bundle, while TextAssets loaded here stay readable.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) => _mZip.Dispose();
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        // Set by the host.
        public static string dataPath;
        static string sStreamingAssetsPath;
        public static string streamingAssetsPath
        {
            get => sStreamingAssetsPath ?? dataPath + "/StreamingAssets";
            set => sStreamingAssetsPath = value;
        }
        /// <summary>
        /// Never reports the carrier network, unlike Unity on a mobile connection.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkInterface.GetIsNetworkAvailable()
            ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Reports the memory available to the .NET collector, in MB, not the device's RAM as Unity
        /// does.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public struct Vector3
    {
        public float x, y, z;
        public static Vector3 zero => new Vector3();
        public static Vector3 one => new Vector3 { x = 1, y = 1, z = 1 };
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
    }

    public struct Color
    {
        public float r, g, b, a;
    }

    /// <summary>
    /// Reads a path or a file:// URL from disk, http(s) through HttpClient, at once.
    /// </summary>
    public class WWW
    {
        public string text, error;

        /// <summary>
        /// Reads at once in the constructor, unlike Unity's WWW, which loads in the background. A
        /// yield on it here waits only one frame.
        /// </summary>
        public WWW(string url)
        {
            try
            {
                using HttpClient client = new HttpClient();
                text = url.StartsWith("http") ? client.GetStringAsync(url).Result
                    : File.ReadAllText(url.StartsWith("file://") ? url.Substring(7) : url);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }
}
