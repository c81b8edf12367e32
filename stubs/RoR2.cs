// Stand-in for the game Risk of Rain 2 (RoR2, RoR2.ContentManagement, HG, HG.Reflection,
// Generics.Dynamics and DynamicBone). It is not the game: it holds the members the mod calls, with
// the game's side of them done plainly, so the mod's code can run. Nothing is simulated.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour.HookGen;
using Generics.Dynamics;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class UnlockableDef : ScriptableObject { }

    public class SkinDef : ScriptableObject
    {
        public SkinDefParams skinDefParams;
        public string nameToken;
        public GameObject rootObject;
        public Sprite icon;
        public UnlockableDef unlockableDef;
        public SkinDef[] baseSkins = Array.Empty<SkinDef>();

        /// <summary>
        /// Applies baseSkins, then this skin's params, to model, finding each renderer and object
        /// again by its path below rootObject. Spawned prefabs are added to spawned.
        /// </summary>
        internal void Apply(GameObject model, List<GameObject> spawned)
        {
            foreach (var baseSkin in baseSkins)
            {
                baseSkin.Apply(model, spawned);
            }
            foreach (var info in skinDefParams.rendererInfos)
            {
                Find(model, info.renderer.transform).GetComponent<Renderer>().sharedMaterial = info.defaultMaterial;
            }
            foreach (var replacement in skinDefParams.meshReplacements)
            {
                Find(model, replacement.renderer.transform).GetComponent<SkinnedMeshRenderer>().sharedMesh = replacement.mesh;
            }
            foreach (var activation in skinDefParams.gameObjectActivations)
            {
                var target = Find(model, activation.gameObject.transform);
                if (!activation.spawnPrefabOnModelObject)
                {
                    target.gameObject.SetActive(activation.shouldActivate);
                    continue;
                }
                var instance = Instantiate(activation.prefab, target);
                instance.transform.localPosition = activation.localPosition;
                instance.transform.localEulerAngles = activation.localRotation;
                instance.transform.localScale = activation.localScale;
                spawned.Add(instance);
            }
        }

        Transform Find(GameObject model, Transform original) =>
            model.transform.Find(Util.BuildPrefabTransformPath(rootObject.transform, original, false, false));
    }

    public class SkinDefParams : ScriptableObject
    {
        public GameObjectActivation[] gameObjectActivations = Array.Empty<GameObjectActivation>();
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public MeshReplacement[] meshReplacements = Array.Empty<MeshReplacement>();
        public CharacterModel.LightInfo[] lightReplacements = Array.Empty<CharacterModel.LightInfo>();
        public MinionSkinReplacement[] minionSkinReplacements = Array.Empty<MinionSkinReplacement>();
        public ProjectileGhostReplacement[] projectileGhostReplacements = Array.Empty<ProjectileGhostReplacement>();

        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
            public bool spawnPrefabOnModelObject;
            public GameObject prefab;
            public Vector3 localPosition;
            public Vector3 localRotation;
            public Vector3 localScale;
        }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        /// <summary>
        /// This struct has no fields here, unlike the game's, where it names a minion body and the
        /// skin to give it.
        /// </summary>
        public struct MinionSkinReplacement { }

        /// <summary>
        /// This struct has no fields here, unlike the game's, where it names a projectile and the
        /// ghost that replaces its own.
        /// </summary>
        public struct ProjectileGhostReplacement { }
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public bool hideOnDeath;
            public bool ignoresMaterialOverrides;
        }

        /// <summary>
        /// This struct has no fields here, unlike the game's, which names a light and its colour.
        /// </summary>
        public struct LightInfo { }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
        public int currentSkinIndex = -1;
        readonly List<GameObject> spawned = new List<GameObject>();

        /// <summary>Hookable. Destroys what the previous skin spawned, then applies skins[skinIndex].</summary>
        public void ApplySkin(int skinIndex) =>
            HookEndpointManager.Chain<Action<ModelSkinController, int>>(typeof(ModelSkinController).GetMethod(nameof(ApplySkin)), (self, index) => self.ApplySkinOrig(index))(this, skinIndex);

        void ApplySkinOrig(int skinIndex)
        {
            spawned.ForEach(Destroy);
            spawned.Clear();
            currentSkinIndex = skinIndex;
            skins[skinIndex].Apply(gameObject, spawned);
        }
    }

    public class Language
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        /// <summary>Hookable. There are no language files here, so loading clears the table.</summary>
        public void LoadStrings() =>
            HookEndpointManager.Chain<Action<Language>>(typeof(Language).GetMethod(nameof(LoadStrings)), self => self.strings.Clear())(this);

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        public string GetString(string token) => strings.TryGetValue(token, out var value) ? value : token;
    }

    public class ResourceAvailability
    {
        Action onAvailable;
        bool available;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
            }
            else
            {
                onAvailable += callback;
            }
        }

        /// <summary>Called by the host once the resource is loaded.</summary>
        public void MakeAvailable()
        {
            available = true;
            var callbacks = onAvailable;
            onAvailable = null;
            callbacks?.Invoke();
        }
    }

    public static class BodyCatalog
    {
        static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        public static ResourceAvailability availability = new ResourceAvailability();

        /// <summary>The host hands the catalog its body prefabs.</summary>
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs) => bodyPrefabs = newBodyPrefabs;

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(p => p.name == bodyName);
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
    }

    public static class Util
    {
        /// <summary>transform's path below root. src passes false for both flags, and the stand-in reads neither.</summary>
        public static string BuildPrefabTransformPath(Transform root, Transform transform, bool appendCloneSuffix, bool includeRoot)
        {
            var names = new List<string>();
            for (var t = transform; t is not null && t != root; t = t.parent)
            {
                names.Insert(0, t.name);
            }
            return string.Join("/", names);
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class CharacterBody : MonoBehaviour
    {
        public bool outOfCombat = true;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
    }

    public class HealthComponent : MonoBehaviour
    {
        public float fullHealth = 110;
        public float health = 110;

        /// <summary>
        /// This stub divides health by fullHealth alone. The game's value also counts shield, so a
        /// body with shield reads lower here than in the game.
        /// </summary>
        public float combinedHealthFraction => health / fullHealth;
    }

    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }

        void Awake() => instance = this;

        void OnDestroy() => instance = null;
    }

    public static class RoR2Application
    {
        /// <summary>The host calls it when loading ends.</summary>
        public static Action onLoadFinished;
    }

    public class DamageReport { }

    public enum ItemIndex
    {
        None = -1,
    }

    public class ItemDef : ScriptableObject { }

    public enum ItemDisplayRuleType
    {
        ParentedPrefab,
        LimbMask,
    }

    [Flags]
    public enum LimbFlags
    {
        None = 0,
        Head = 1,
        Chest = 2,
        LeftArm = 4,
        RightArm = 8,
        LeftCalf = 16,
        RightCalf = 32,
    }

    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos;
        public Vector3 localAngles;
        public Vector3 localScale;
        public LimbFlags limbMask;
    }

    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
    }

    /// <summary>The stand-in's own: Bandit's content as the skin expects it, built as prefab assets.</summary>
    public static class BanditContent
    {
        static readonly string[] armature =
        {
            "BanditArmature/ROOT/base/pelvis/thigh.r/calf.r/foot.r/toe.r",
            "BanditArmature/ROOT/base/stomach/chest/head/hat",
            "BanditArmature/ROOT/base/stomach/chest/clavicle.l/upper_arm.l/lower_arm.l/hand.l",
            "BanditArmature/ROOT/base/stomach/chest/clavicle.r/upper_arm.r",
            "BanditArmature/ROOT/base/MainWeapon",
            "BanditArmature/SideWeapon",
            "BanditArmature/WeaponHandControl.l",
        };
        static readonly string[] rendererNames = { "Bandit2BodyMesh", "Bandit2AccessoriesMesh", "Bandit2CoatMesh", "Bandit2HatMesh", "Bandit2ArmsMesh", "BanditPistolMesh", "BanditShotgunMesh" };

        /// <summary>Bandit's survivor: Bandit2Body with its model, and a display prefab holding the same model one level down.</summary>
        public static SurvivorDef Build()
        {
            var survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.bodyPrefab = EngineStandIn.MakeAsset(new GameObject("Bandit2Body"));
            survivor.bodyPrefab.AddComponent<CharacterBody>();
            survivor.bodyPrefab.AddComponent<HealthComponent>();
            survivor.bodyPrefab.AddComponent<ModelLocator>().modelTransform = Model(survivor.bodyPrefab.transform).transform;
            survivor.displayPrefab = EngineStandIn.MakeAsset(new GameObject("Bandit2Display"));
            Model(survivor.displayPrefab.transform);
            return survivor;
        }

        /// <summary>Hands the catalog the survivor's body (unless left out) and the survivor, then makes it available.</summary>
        public static void HandToCatalog(SurvivorDef survivor, bool includeBody = true)
        {
            BodyCatalog.SetBodyPrefabs(includeBody ? new[] { survivor.bodyPrefab } : Array.Empty<GameObject>());
            ContentManager.survivorDefs = new[] { survivor };
            BodyCatalog.availability.MakeAvailable();
        }

        static GameObject Model(Transform parent)
        {
            var model = Child(parent, "mdlBandit2");
            var bones = new List<Transform>();
            foreach (var path in armature)
            {
                var bone = model.transform;
                foreach (var name in path.Split('/'))
                {
                    bone = bone.Find(name) ?? Child(bone, name).transform;
                    if (!bones.Contains(bone))
                    {
                        bones.Add(bone);
                    }
                }
            }
            model.transform.Find("BanditArmature/ROOT/base/pelvis/thigh.r").gameObject.AddComponent<DynamicBoneCollider>();

            var defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
            defaultSkin.name = "skinBanditDefault";
            defaultSkin.rootObject = model;
            defaultSkin.skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
            var renderers = rendererNames.Select(name => Child(model.transform, name).AddComponent<SkinnedMeshRenderer>()).ToArray();
            foreach (var renderer in renderers)
            {
                renderer.bones = renderer.name == "BanditPistolMesh" ? new[] { bones.Find(b => b.name == "SideWeapon") }
                    : renderer.name == "BanditShotgunMesh" ? new[] { bones.Find(b => b.name == "MainWeapon") }
                    : bones.ToArray();
                renderer.sharedMaterial = new Material { name = "mat" + renderer.name };
                renderer.sharedMesh = new Mesh { name = renderer.name };
            }
            defaultSkin.skinDefParams.rendererInfos = renderers.Select(r => new CharacterModel.RendererInfo { renderer = r, defaultMaterial = r.sharedMaterial, defaultShadowCastingMode = ShadowCastingMode.On }).ToArray();
            defaultSkin.skinDefParams.meshReplacements = renderers.Select(r => new SkinDefParams.MeshReplacement { renderer = r, mesh = r.sharedMesh }).ToArray();

            model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
            var animator = model.AddComponent<Animator>();
            animator.layerNames = new[] { "Base Layer", "Body, SideWeapon" };
            animator.layerWeights = new float[] { 1, 0 };
            model.AddComponent<InverseKinematics>();
            return model;
        }

        static GameObject Child(Transform parent, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = parent;
            child.transform.localPosition = new Vector3(0, 0.1f, 0);
            return child;
        }
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public static SurvivorDef[] survivorDefs { get; set; } = Array.Empty<SurvivorDef>();
    }
}

namespace HG
{
    public static class ArrayUtils
    {
        public static void ArrayAppend<T>(ref T[] array, T value)
        {
            Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = value;
        }
    }
}

namespace HG.Reflection
{
    /// <summary>src imports this namespace but calls nothing in it.</summary>
    internal static class Placeholder { }
}

namespace Generics.Dynamics
{
    public class InverseKinematics : MonoBehaviour { }
}

public class DynamicBone : MonoBehaviour
{
    public List<DynamicBoneCollider> m_Colliders = new List<DynamicBoneCollider>();
}

public class DynamicBoneCollider : MonoBehaviour { }
