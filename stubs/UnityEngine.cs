// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering, UnityEngine.AddressableAssets,
// UnityEngine.ResourceManagement.AsyncOperations). It is not Unity: a plain host that keeps objects,
// components and their life cycle, transforms, asset bundles read from a plain-text placeholder format
// and the game's Addressables catalog, so the mod's code can run. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Marks a non-public field that Instantiate copies.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        internal virtual bool IsDestroyed => destroyed;

        /// <summary>False for null and for destroyed objects.</summary>
        public static implicit operator bool(Object obj) => obj is not null && !obj.IsDestroyed;

        public override string ToString() => name;

        /// <summary>
        /// Copies original's hierarchy under parent. Each component is made anew with its public and
        /// serialized fields copied; lists and arrays are copied, and references into the copied
        /// hierarchy point at their copies. Awake then runs on the copy if it is active.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component component)
                {
                    CopyFields(component, pair.Value, map);
                }
            }
            copy.name = original.name + "(Clone)";
            copy.transform.parent = parent;
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components.Skip(1))
            {
                map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType()));
            }
            foreach (var child in original.transform.children)
            {
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && !field.IsNotSerialized)
                    {
                        field.SetValue(to, Remap(field.GetValue(from), map));
                    }
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object obj:
                    return map.TryGetValue(obj, out var copy) ? copy : obj;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(Remap(array.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(Remap(item, map));
                    }
                    return newList;
                default:
                    // Any other value is copied as it stands, so a plain class instance or a
                    // delegate is shared with the original. Unity instead serializes a
                    // [Serializable] class field into a new instance, and leaves fields of types
                    // it cannot serialize, such as delegates, at their default.
                    return value;
            }
        }

        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Runs OnDestroy on the object's components and its children's; then they read as null.</summary>
        public static void Destroy(Object obj)
        {
            // This stub destroys at once: OnDestroy runs and the object reads as null before the
            // call returns. Unity waits until after the current Update loop, so code later in the
            // same frame still sees the object alive there.
            if (!obj)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject.GetComponentsInChildren<Component>(true))
                {
                    if (component.awoken)
                    {
                        EngineStandIn.Send(component, "OnDestroy");
                    }
                }
                foreach (var transform in gameObject.GetComponentsInChildren<Transform>(true))
                {
                    transform.gameObject.destroyed = true;
                    GameObject.all.Remove(transform.gameObject);
                }
                gameObject.transform.SetParent(null);
            }
            else if (obj is Component component)
            {
                if (component.awoken)
                {
                    EngineStandIn.Send(component, "OnDestroy");
                }
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }
    }

    /// <summary>The stand-in's own calls, which Unity has no equivalent of.</summary>
    public static class EngineStandIn
    {
        /// <summary>Runs one frame: Time.time moves on by deltaTime, then Start (once), Update and LateUpdate.</summary>
        public static void RunFrame(float deltaTime = 0.02f)
        {
            Time.time += deltaTime;
            var live = GameObject.all.Where(g => g.activeInHierarchy && !g.IsAsset).SelectMany(g => g.components).OfType<Behaviour>().ToList();
            foreach (var behaviour in live.Where(b => b && b.enabled && !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in live.Where(b => b && b.enabled))
            {
                Send(behaviour, "Update");
            }
            foreach (var behaviour in live.Where(b => b && b.enabled))
            {
                Send(behaviour, "LateUpdate");
            }
        }

        /// <summary>Marks a root object as an asset, as a prefab is: nothing in it wakes or updates.</summary>
        public static GameObject MakeAsset(GameObject gameObject)
        {
            gameObject.asset = true;
            return gameObject;
        }

        internal static void Wake(GameObject gameObject)
        {
            if (!gameObject || !gameObject.activeInHierarchy || gameObject.IsAsset)
            {
                return;
            }
            foreach (var component in gameObject.components.ToArray())
            {
                if (component && !component.awoken)
                {
                    component.awoken = true;
                    Send(component, "Awake");
                }
            }
            foreach (var child in gameObject.transform.children.ToArray())
            {
                Wake(child.gameObject);
            }
        }

        internal static void Send(Component component, string message)
        {
            var method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
            {
                ((Action)Delegate.CreateDelegate(typeof(Action), component, method))();
            }
        }

        internal static Type FindType(string fullName) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null)
            ?? throw new TypeLoadException("No type " + fullName);
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool asset;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            all.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject.asset;

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is sent here, neither by SetActive nor by
            // Behaviour.enabled. Unity sends them when an object or behaviour becomes active or
            // inactive.
            activeSelf = value;
            EngineStandIn.Wake(this);
        }

        public Component AddComponent(Type type)
        {
            var component = Attach((Component)Activator.CreateInstance(type));
            EngineStandIn.Wake(this);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => c).OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return Array.Empty<T>();
            }
            return GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            // This stub also returns components on inactive objects. Unity's
            // GetComponentInParent<T>() with no argument skips inactive GameObjects.
            for (var t = transform; t is not null; t = t.parent)
            {
                if (t.gameObject.TryGetComponent<T>(out var component))
                {
                    return component;
                }
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool IsDestroyed => destroyed || gameObject.destroyed;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition, m_LocalEulerAngles, m_LocalScale = Vector3.one;

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 localEulerAngles { get => m_LocalEulerAngles; set => m_LocalEulerAngles = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Transform root => m_Parent is null ? this : m_Parent.root;
        public int childCount => children.Count;

        /// <summary>Setting it keeps the local position, rotation and scale, and wakes what became active.</summary>
        public Transform parent
        {
            get => m_Parent;
            set
            {
                // This stub keeps the local values and has no world space at all. Unity's parent
                // setter keeps the world position, rotation and scale, and changes the local
                // values to match.
                SetParent(value);
                EngineStandIn.Wake(gameObject);
            }
        }

        internal void SetParent(Transform value)
        {
            m_Parent?.children.Remove(this);
            m_Parent = value;
            value?.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>Finds a descendant by a '/'-separated path of names.</summary>
        public Transform Find(string path)
        {
            var found = this;
            foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                found = found.children.FirstOrDefault(c => c.name == part);
                if (found is null)
                {
                    return null;
                }
            }
            return found;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 zero => default;

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        /// <summary>
        /// This prints up to three decimals and drops trailing zeros, so (1, 0.5, 0) prints as (1,
        /// 0.5, 0). Unity's default ToString prints a fixed number of decimals.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", x, y, z);
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
    }

    public static class Time
    {
        /// <summary>Seconds since start; EngineStandIn.RunFrame moves it on.</summary>
        public static float time { get; internal set; }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed) => generator = new System.Random(seed);
        /// <summary>
        /// NextDouble gives a value in [0, 1), so 1 never comes up here, and in Range(float) max
        /// never comes up either. Unity's Random.value can also return 1.0.
        /// </summary>
        public static float value => (float)generator.NextDouble();
        public static float Range(float min, float max) => min + value * (max - min);
        public static int Range(int min, int max) => min < max ? generator.Next(min, max) : min;
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This only constructs the object. Unity's CreateInstance also calls the new object's
        /// Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Sprite : Object { }

    public class Mesh : Object
    {
        internal string[] blendShapeNames = Array.Empty<string>();

        public int blendShapeCount => blendShapeNames.Length;
        public int GetBlendShapeIndex(string blendShapeName) => Array.IndexOf(blendShapeNames, blendShapeName);
        public string GetBlendShapeName(int shapeIndex) => blendShapeNames[shapeIndex];
    }

    public class Light : Behaviour { }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;

        public Material sharedMaterial { get => m_Material; set => m_Material = value; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Transform[] m_Bones = Array.Empty<Transform>();
        [SerializeField] Mesh m_Mesh;
        [SerializeField] float[] m_BlendShapeWeights = Array.Empty<float>();

        /// <summary>Get gives a copy; set replaces the array.</summary>
        public Transform[] bones { get => (Transform[])m_Bones.Clone(); set => m_Bones = (Transform[])value.Clone(); }
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        public float GetBlendShapeWeight(int index) => index < m_BlendShapeWeights.Length ? m_BlendShapeWeights[index] : 0;

        public void SetBlendShapeWeight(int index, float value)
        {
            if (index >= m_BlendShapeWeights.Length)
            {
                Array.Resize(ref m_BlendShapeWeights, index + 1);
            }
            m_BlendShapeWeights[index] = value;
        }
    }

    public class Animator : Behaviour
    {
        [SerializeField] internal string[] layerNames = Array.Empty<string>();
        [SerializeField] internal float[] layerWeights = Array.Empty<float>();

        public int GetLayerIndex(string layerName) => Array.IndexOf(layerNames, layerName);
        public float GetLayerWeight(int layerIndex) => layerWeights[layerIndex];
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
    }

    /// <summary>
    /// Reads the stand-in's plain-text bundle: one asset a line ("Type name", a Mesh followed by its
    /// blend shape names); a GameObject's objects below it, two spaces a level, each "name" followed
    /// by its components ("Type" or "Type:field=value,value").
    /// </summary>
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        /// <summary>
        /// Keys are the names exactly as the bundle text writes them, so a lookup must match that
        /// text. Unity's LoadAsset also finds an asset by its short file name when the bundle
        /// stores full paths.
        /// </summary>
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded;

        /// <summary>The same object for the same name every time; null when no asset of type T has that name.</summary>
        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var asset) ? asset as T : null;

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var objects = new List<GameObject>();
            string assetName = null;
            foreach (var line in new StreamReader(stream).ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')))
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                {
                    continue;
                }
                var depth = (line.Length - line.TrimStart(' ').Length) / 2;
                if (depth == 0)
                {
                    assetName = words[1];
                    if (words[0] != "GameObject")
                    {
                        var asset = (Object)Activator.CreateInstance(EngineStandIn.FindType("UnityEngine." + words[0]));
                        asset.name = Path.GetFileNameWithoutExtension(assetName.Replace('\\', '/'));
                        if (asset is Mesh mesh)
                        {
                            mesh.blendShapeNames = words.Skip(2).ToArray();
                        }
                        bundle.assets[assetName] = asset;
                    }
                    continue;
                }
                var gameObject = new GameObject(words[0]);
                if (depth == 1)
                {
                    bundle.assets[assetName] = EngineStandIn.MakeAsset(gameObject);
                }
                else
                {
                    gameObject.transform.SetParent(objects[depth - 2].transform);
                }
                objects.RemoveRange(depth - 1, objects.Count - depth + 1);
                objects.Add(gameObject);
                foreach (var spec in words.Skip(1).Select(w => w.Split(':')))
                {
                    var component = gameObject.AddComponent(EngineStandIn.FindType(spec[0]));
                    foreach (var assignment in spec.Skip(1).Select(a => a.Split('=')))
                    {
                        var field = component.GetType().GetField(assignment[0]);
                        if (field.GetValue(component) is IList list)
                        {
                            foreach (var value in assignment[1].Split(','))
                            {
                                list.Add(value);
                            }
                        }
                        else
                        {
                            field.SetValue(component, assignment[1]);
                        }
                    }
                }
            }
            // Each call adds a new bundle, even when its content repeats one already loaded. Unity
            // refuses to load a second bundle with the same files and returns null.
            loaded.Add(bundle);
            return bundle;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        /// <summary>
        /// Only WaitForCompletion reads this value here. Unity's handle also exposes it as Result,
        /// along with Status and a Completed event, which this stub lacks.
        /// </summary>
        readonly TObject result;

        internal AsyncOperationHandle(TObject result) => this.result = result;

        /// <summary>Loads are immediate here, so this only hands over the result.</summary>
        public TObject WaitForCompletion() => result;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    /// <summary>The game's catalog: every address answers one object of type T named after it.</summary>
    public static class Addressables
    {
        static readonly Dictionary<(object, Type), Object> catalog = new Dictionary<(object, Type), Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            // An unknown key is never an error here: a new asset is made and kept for later calls.
            // Addressables fails the load with an invalid-key error for an address its catalog
            // does not hold.
            if (!catalog.TryGetValue((key, typeof(T)), out var asset))
            {
                asset = typeof(T) == typeof(GameObject) ? EngineStandIn.MakeAsset(new GameObject("")) : (Object)Activator.CreateInstance(typeof(T));
                asset.name = key.ToString();
                catalog[(key, typeof(T))] = asset;
            }
            return new AsyncOperationHandle<T>((T)(object)asset);
        }
    }
}
