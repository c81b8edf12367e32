// Stand-in for the game Risk of Rain 2 (RoR2, RoR2.ContentManagement, HG, HG.Reflection,
// Generics.Dynamics and DynamicBone). It is not the game: it holds the members the mod calls, with
// the game's side of them done plainly, so the mod's code can run. Nothing is simulated.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour.HookGen;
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

        public struct MinionSkinReplacement { }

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

        public struct LightInfo { }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
        public int currentSkinIndex = -1;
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
