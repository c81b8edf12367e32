// Replacement for the MwSkinAdditions library (MwSkinAdditions): skin events, voice lines, facial
// expressions and bone transformations, written from the mod's calls and comments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MwSkinAdditions
{
    public class EventSubOptions
    {
        public BoneTransformation[] boneTransformations = Array.Empty<BoneTransformation>();
        public BlendShapeAnimation[] blinkAnimations = Array.Empty<BlendShapeAnimation>();
        public IdleAnimation[] conditionalIdleAnimations = Array.Empty<IdleAnimation>();
        public bool useAnimations;
        public VoiceGroup[] voiceGroups = Array.Empty<VoiceGroup>();
    }

    public class EventSub
    {
        public EventSubOptions options = new EventSubOptions();
        /// <summary>Slot 0 the run skin, slot 1 the lobby skin.</summary>
        public SkinDef[] skinDefs;

        public event Action<GameObject> SkinAppliedRun;
        public event Action<GameObject> SkinAppliedLobby;
        // The game's side raises these through Raise, by name.
#pragma warning disable CS0067
        public event Action<GameObject> BearDamageBlock;
        public event Action<GameObject, float> Heal;
        public event Action<GameObject, DamageReport> TakeDamage;
        public event Action<GameObject> Death;
        public event Action<GameObject> DefeatBossGroup;
        public event Action<GameObject, ItemIndex> GetItem;
        public event Action<GameObject> HoldoutZoneCharged;
        public event Action<GameObject> Idle;
        public event Action<GameObject> LeavePod;
        public event Action<GameObject> LeaveSpawnTeleporterState;
        public event Action<GameObject> LeaveStage;
        public event Action<GameObject> LevelUp;
        public event Action<GameObject> MithrixDefeat;
        public event Action<GameObject> ShrineFailure;
        public event Action<GameObject> ShrineSuccess;
        public event Action<GameObject> TeleporterEnd;
        public event Action<GameObject> TeleporterStart;
        public event Action<GameObject> UseEquipment;
        public event Action<GameObject> UseSecondary;
        public event Action<GameObject> UseSpecial;
        public event Action<GameObject> UseUtility;
#pragma warning restore CS0067

        static readonly List<EventSub> initialised = new List<EventSub>();

        /// <summary>Hooks ModelSkinController.ApplySkin: applying skinDefs[0] or skinDefs[1] sets the model up.</summary>
        public void Init()
        {
            initialised.Add(this);
            HookEndpointManager.Add(typeof(ModelSkinController).GetMethod(nameof(ModelSkinController.ApplySkin)), (Action<Action<ModelSkinController, int>, ModelSkinController, int>)OnApplySkin);
        }

        void OnApplySkin(Action<ModelSkinController, int> orig, ModelSkinController self, int skinIndex)
        {
            orig(self, skinIndex);
            var skin = self.skins[skinIndex];
            var body = self.GetComponentInParent<CharacterBody>();
            if (skin == skinDefs[0] && body)
            {
                AddOnce<VoiceController>(body.gameObject).voiceGroups = options.voiceGroups;
                if (options.useAnimations)
                {
                    AddOnce<ExpressionController>(body.gameObject).options = options;
                }
                GiveBoneTransformations(self.transform, TransformContexts.Body);
                SkinAppliedRun?.Invoke(body.gameObject);
            }
            else if (skin == skinDefs[1])
            {
                AddOnce<VoiceController>(self.gameObject).voiceGroups = options.voiceGroups;
                GiveBoneTransformations(self.transform, TransformContexts.LobbyDisplayPrefab);
                SkinAppliedLobby?.Invoke(self.gameObject);
            }
        }

        /// <summary>
        /// The game's side: raises the event eventName with body and args on each initialised EventSub
        /// whose run skin the body's model wears.
        /// </summary>
        public static void Raise(string eventName, GameObject body, params object[] args)
        {
            var controller = body.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>();
            foreach (var eventSub in initialised.Where(e => controller.currentSkinIndex >= 0 && controller.skins[controller.currentSkinIndex] == e.skinDefs[0]))
            {
                var handlers = (Delegate)typeof(EventSub).GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(eventSub);
                handlers?.DynamicInvoke(new object[] { body }.Concat(args).ToArray());
            }
        }

        /// <summary>Once per model: its own copies of the bone transformations of that context.</summary>
        void GiveBoneTransformations(Transform model, TransformContexts context)
        {
            if (!model.GetComponent<BoneTransformationController>())
            {
                model.gameObject.AddComponent<BoneTransformationController>().transformations =
                    options.boneTransformations.Where(b => (b.contexts & context) != 0).Select(b => b.CopyFor(model)).Where(b => b != null).ToArray();
            }
        }

        static T AddOnce<T>(GameObject gameObject) where T : Component => gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
    }

    public class VoiceInfo
    {
        public readonly string eventName;
        public readonly float approxDuration;

        public VoiceInfo(string eventName, float approxDuration)
        {
            this.eventName = eventName;
            this.approxDuration = approxDuration;
        }
    }

    public class VoiceArray
    {
        public readonly VoiceInfo[] voiceLines;

        public VoiceArray(params VoiceInfo[] voiceLines) => this.voiceLines = voiceLines;
    }

    /// <summary>Voice sets that share one cooldown of minCooldown to maxCooldown seconds after a line.</summary>
    public class VoiceGroup
    {
        public readonly VoiceArray[] voiceArrays;
        public readonly float minCooldown, maxCooldown;

        public VoiceGroup(VoiceArray[] voiceArrays, float minCooldown, float maxCooldown)
        {
            this.voiceArrays = voiceArrays;
            this.minCooldown = minCooldown;
            this.maxCooldown = maxCooldown;
        }
    }

    public static class MwUtils
    {
        public static object RandomChoice(Array array) => array.GetValue(Random.Range(0, array.Length));
    }

    /// <summary>Plays voice lines on its object; "Server" lines play locally here.</summary>
    public class VoiceController : MonoBehaviour
    {
        internal VoiceGroup[] voiceGroups = Array.Empty<VoiceGroup>();
        readonly Dictionary<VoiceGroup, float> cooldownEnds = new Dictionary<VoiceGroup, float>();
        readonly Dictionary<VoiceArray, VoiceInfo> lastLines = new Dictionary<VoiceArray, VoiceInfo>();

        /// <summary>
        /// Unless voiceArray's group cools down or the roll fails chance, plays a random line other
        /// than the last one played from voiceArray.
        /// </summary>
        public void TryPlayRandomUniqueSoundServer(VoiceArray voiceArray, GameObject body, float chance = 1)
        {
            if (!CoolingDown(voiceArray) && Random.value < chance)
            {
                lastLines.TryGetValue(voiceArray, out var lastLine);
                Play(voiceArray, body, voiceArray.voiceLines.Where(l => l != lastLine).ToArray());
            }
        }

        /// <summary>Unless voiceArray's group cools down, plays a random line from it.</summary>
        public void TryPlayRandomSoundServer(VoiceArray voiceArray, GameObject body)
        {
            if (!CoolingDown(voiceArray))
            {
                Play(voiceArray, body, voiceArray.voiceLines);
            }
        }

        public static void PlaySound(VoiceInfo voiceInfo, GameObject gameObject) => AkSoundEngine.PostEvent(voiceInfo.eventName, gameObject);

        /// <summary>The line's group then cools down for its approxDuration plus a random cooldown.</summary>
        void Play(VoiceArray voiceArray, GameObject body, VoiceInfo[] lines)
        {
            var line = (VoiceInfo)MwUtils.RandomChoice(lines);
            lastLines[voiceArray] = line;
            var group = GroupOf(voiceArray);
            if (group != null)
            {
                cooldownEnds[group] = Time.time + line.approxDuration + Random.Range(group.minCooldown, group.maxCooldown);
            }
            PlaySound(line, body);
        }

        bool CoolingDown(VoiceArray voiceArray) => GroupOf(voiceArray) is VoiceGroup group && cooldownEnds.TryGetValue(group, out var end) && Time.time < end;

        VoiceGroup GroupOf(VoiceArray voiceArray) => voiceGroups.FirstOrDefault(g => g.voiceArrays.Contains(voiceArray));
    }

    public class BlendShapeAnimation
    {
        public readonly string rendererName, blendShapeName;
        public readonly int layer, priority;
        public readonly float fadeIn, duration, fadeOut;
        public readonly bool blocksBlink;

        public BlendShapeAnimation(string rendererName, string blendShapeName, int layer, int priority, float fadeIn, float duration, float fadeOut, bool blocksBlink)
        {
            this.rendererName = rendererName;
            this.blendShapeName = blendShapeName;
            this.layer = layer;
            this.priority = priority;
            this.fadeIn = fadeIn;
            this.duration = duration;
            this.fadeOut = fadeOut;
            this.blocksBlink = blocksBlink;
        }
    }

    public class BlinkBlendShapeAnimation : BlendShapeAnimation
    {
        public BlinkBlendShapeAnimation(string rendererName, string blendShapeName, int layer, int priority, float fadeIn, float duration, float fadeOut, bool blocksBlink)
            : base(rendererName, blendShapeName, layer, priority, fadeIn, duration, fadeOut, blocksBlink) { }
    }

    public class IdleAnimation
    {
        public readonly BlendShapeAnimation[] animations;
        public readonly Func<ExpressionController, bool> condition;
        /// <summary>Passed by the skin; this replacement does not read it.</summary>
        public readonly bool flag;

        public IdleAnimation(BlendShapeAnimation[] animations, Func<ExpressionController, bool> condition, bool flag)
        {
            this.animations = animations;
            this.condition = condition;
            this.flag = flag;
        }
    }

    /// <summary>
    /// Plays blend shape animations on the body's model, one a layer: blinks every few seconds,
    /// the first conditional idle whose condition holds, and the reactions it is asked for.
    /// </summary>
    public class ExpressionController : MonoBehaviour
    {
        public CharacterBody characterBody;
        internal EventSubOptions options = new EventSubOptions();
        readonly Dictionary<int, Playing> layers = new Dictionary<int, Playing>();
        readonly HashSet<(SkinnedMeshRenderer renderer, int index)> touched = new HashSet<(SkinnedMeshRenderer, int)>();
        float nextBlinkTime;

        class Playing
        {
            public BlendShapeAnimation animation;
            public SkinnedMeshRenderer renderer;
            public IdleAnimation idle;
            /// <summary>The fade-in starts at start; the fade-out at end.</summary>
            public float start, end;

            public bool Done(float time) => time >= end + animation.fadeOut;

            public float Weight(float time) => 100 * Math.Max(0, Math.Min(Math.Min(1,
                animation.fadeIn > 0 ? (time - start) / animation.fadeIn : 1),
                animation.fadeOut > 0 ? (end + animation.fadeOut - time) / animation.fadeOut : time < end ? 1 : 0));
        }

        void Awake()
        {
            characterBody = GetComponent<CharacterBody>();
            nextBlinkTime = Time.time + Random.Range(2f, 6f);
        }

        /// <summary>Starts animation on its layer unless that layer plays one of higher priority.</summary>
        public void TryPlayAnimation(BlendShapeAnimation animation) => TryPlay(animation, null);

        void TryPlay(BlendShapeAnimation animation, IdleAnimation idle)
        {
            if (!layers.TryGetValue(animation.layer, out var playing) || playing.Done(Time.time) || playing.animation.priority <= animation.priority)
            {
                var renderer = GetComponent<ModelLocator>().modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true).FirstOrDefault(r => r.name == animation.rendererName);
                layers[animation.layer] = new Playing { animation = animation, renderer = renderer, idle = idle, start = Time.time, end = Time.time + animation.fadeIn + animation.duration };
            }
        }

        void Update()
        {
            var time = Time.time;
            foreach (var layer in layers.Where(l => l.Value.Done(time)).Select(l => l.Key).ToList())
            {
                layers.Remove(layer);
            }

            // An idle face holds until its condition ends; another idle's face takes a layer that is
            // free or fading out.
            var idle = options.conditionalIdleAnimations.FirstOrDefault(i => i.condition(this));
            foreach (var playing in layers.Values.Where(p => p.idle != null && p.idle != idle))
            {
                playing.end = Math.Min(playing.end, time);
            }
            foreach (var animation in idle?.animations ?? Array.Empty<BlendShapeAnimation>())
            {
                if (!layers.TryGetValue(animation.layer, out var playing) || playing.end <= time)
                {
                    TryPlay(animation, idle);
                }
            }

            if (time >= nextBlinkTime)
            {
                nextBlinkTime = time + Random.Range(2f, 6f);
                if (!layers.Values.Any(p => p.animation.blocksBlink))
                {
                    foreach (var blink in options.blinkAnimations)
                    {
                        TryPlay(blink, null);
                    }
                }
            }

            var weights = touched.ToDictionary(k => k, k => 0f);
            foreach (var playing in layers.Values)
            {
                var renderer = playing.renderer;
                var index = renderer && renderer.sharedMesh ? renderer.sharedMesh.GetBlendShapeIndex(playing.animation.blendShapeName) : -1;
                if (index >= 0)
                {
                    touched.Add((renderer, index));
                    weights[(renderer, index)] = Math.Max(weights.TryGetValue((renderer, index), out var weight) ? weight : 0, playing.Weight(time));
                }
            }
            foreach (var pair in weights)
            {
                pair.Key.renderer.SetBlendShapeWeight(pair.Key.index, pair.Value);
            }
        }
    }

    [Flags]
    public enum TransformContexts
    {
        None = 0,
        Body = 1,
        LobbyDisplayPrefab = 2,
        All = Body | LobbyDisplayPrefab,
    }

    public class BoneTransformation
    {
        public readonly string path, newParentPath;
        public readonly Vector3 scale, position;
        public readonly TransformContexts contexts;
        public Animator animator;
        public Transform relativeBoneOverride;
        public Vector3 positionOverride;

        public event Action<BoneTransformation> OnUpdate;

        public BoneTransformation(string path, Vector3 scale) : this(path, scale, Vector3.zero, TransformContexts.All) { }

        public BoneTransformation(string path, Vector3 scale, Vector3 position, string newParentPath) : this(path, scale, position, TransformContexts.All) =>
            this.newParentPath = newParentPath;

        public BoneTransformation(string path, Vector3 scale, Vector3 position, TransformContexts contexts)
        {
            this.path = path;
            this.scale = scale;
            this.position = position;
            this.contexts = contexts;
        }

        Transform model, bone, newParent, originalParent;
        Vector3 firstPosition;

        /// <summary>This transformation's own copy for model, or null when model has no such bone.</summary>
        internal BoneTransformation CopyFor(Transform model)
        {
            var copy = (BoneTransformation)MemberwiseClone();
            copy.model = model;
            copy.bone = model.Find(path);
            if (!copy.bone)
            {
                return null;
            }
            copy.originalParent = copy.bone.parent;
            copy.firstPosition = copy.bone.localPosition;
            copy.newParent = newParentPath == null ? null : model.Find(newParentPath);
            return copy;
        }

        /// <summary>
        /// Raises OnUpdate, then scales the bone and places it: under relativeBoneOverride at
        /// positionOverride, else under newParent at position, else at its first position plus position.
        /// </summary>
        internal void Apply(Animator modelAnimator)
        {
            animator = modelAnimator;
            OnUpdate?.Invoke(this);
            var parent = relativeBoneOverride ? relativeBoneOverride : newParent ? newParent : originalParent;
            if (bone.parent != parent)
            {
                bone.parent = parent;
            }
            bone.localScale = scale;
            bone.localPosition = relativeBoneOverride ? positionOverride : newParent ? position : firstPosition + position;
        }

        public void SetRelativeBoneOverrideByPath(string bonePath) => relativeBoneOverride = model.Find(bonePath);

        public void RemoveAllOverrides()
        {
            relativeBoneOverride = null;
            positionOverride = Vector3.zero;
        }
    }

    /// <summary>Applies its model's own copies of the bone transformations every LateUpdate.</summary>
    public class BoneTransformationController : MonoBehaviour
    {
        internal BoneTransformation[] transformations = Array.Empty<BoneTransformation>();

        void LateUpdate()
        {
            var animator = GetComponent<Animator>();
            foreach (var transformation in transformations)
            {
                transformation.Apply(animator);
            }
        }
    }
}
