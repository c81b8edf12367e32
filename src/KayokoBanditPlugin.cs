/*
 * Builds one extra skin for the Bandit2Body survivor from an embedded asset bundle and adds it to
 * both the in-run model and the survivor's lobby display prefab. Awake creates the shared EventSub
 * and lets the voice, bone and expression modules register with it. Start loads the bundle, moves
 * the bundle materials onto the game's HGStandard shader, hooks language loading for the skin name
 * and waits for the body catalog. Once the catalog is available the skin is built, its SkinDefs go
 * into the skins array, and only then is the EventSub initialised with them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using BepInEx;
using HG;
using R2API;
using MwSkinAdditions;

using RoR2;
using RoR2.ContentManagement;

using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Generics.Dynamics;

using MonoMod.RuntimeDetour.HookGen;

using RiskOfOptions;
using RiskOfOptions.Options;
using RiskOfOptions.OptionConfigs;

namespace KayokoBandit
{
    [BepInPlugin("com.Jallanor.KayokoBandit", "KayokoBandit", "1.0.0")]
    public class KayokoBanditPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Loaded in Start from the embedded resource. All material, mesh, sprite and prefab
        /// lookups below read from it, so it must be loaded before the body catalog callback builds
        /// the skin.
        /// </summary>
        private static AssetBundle assetBundle;
        /// <summary>
        /// Keeps a reference to each bundle material whose shader was swapped.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();
        /// <summary>
        /// Slot 0 gets the in-run body skin and slot 1 the lobby display skin. A slot stays null if
        /// building that skin threw.
        /// </summary>
        private static SkinDef[] skins = new SkinDef[2];
        private static EventSub eventSub;

        /// <summary>
        /// Set at the start of Start. InstanceLogger is null until then, so logging through it
        /// depends on Start having begun.
        /// </summary>
        internal static KayokoBanditPlugin Instance { get; private set; }
        internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;

        /// <summary>
        /// Runs before Start, so the three modules have put their options and handlers on the
        /// EventSub before AfterBodyCatalogInit initialises it.
        /// </summary>
        private void Awake()
        {
            eventSub = new EventSub();
            VoiceLines.Init(eventSub);
            BoneTransformations.Init(eventSub);
            Expressions.Init(eventSub);
        }
        private void Start()
        {
            // Assigned first because every later step reports failures through InstanceLogger.
            Instance = this;

            using(var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("KayokoBandit.miyowikayokobandit"))
            {
                assetBundle = AssetBundle.LoadFromStream(stream);
            }

            // The skin needs the Bandit2Body prefab, so building it waits until the body catalog
            // reports that it is available.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // Hooks Language.LoadStrings through MonoMod so the skin's name token is set each time
            // a language's strings are loaded.
            HookEndpointManager.Add(typeof(Language).GetMethod(nameof(Language.LoadStrings)), (Action<Action<Language>, Language>)LanguageLoadStrings);

            ReplaceShaders();

            AfterStart();
        }
        private void AfterStart()
        {
            Options.Init(assetBundle);
        }

        /// <summary>
        /// Called from BodyCatalogInit after both skin additions have been attempted, so the array
        /// handed to the EventSub already holds whatever SkinDefs succeeded.
        /// </summary>
        private static void AfterBodyCatalogInit()
        {
            // Assigning skins array for event handler to work
            eventSub.skinDefs = skins;

            // When the skin is applied to a body in a run, this disables the model's
            // InverseKinematics component. Bodies without a ModelLocator, a model transform or
            // that component are left as they are.
            eventSub.SkinAppliedRun += (GameObject body) =>
            {
                if(body.TryGetComponent<ModelLocator>(out var modelLocator) && modelLocator.modelTransform && modelLocator.modelTransform.TryGetComponent<InverseKinematics>(out var ik))
                {
                    ik.enabled = false;
                }
            };

            // Initialised last, after the skin array and the handler are in place.
            eventSub.Init();
        }

        private static void ReplaceShaders()
        {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/SkinAssets/KayokoBandit/matKayokoBandit.mat", "Assets/SkinAssets/KayokoBandit/matKayokoPistol.mat", "Assets/SkinAssets/KayokoBandit/matHarukaShotgun.mat");
        }

        /// <summary>
        /// Loads the shader synchronously through Addressables, then assigns it to each named
        /// bundle material and records that material. A path missing from the bundle makes
        /// LoadAsset return null, and the shader assignment then throws.
        /// </summary>
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            foreach(var materialPath in materialPaths)
            {
                var mat = assetBundle.LoadAsset<Material>(materialPath);
                mat.shader = shader;
                materialsWithRoRShader.Add(mat);
            }
        }
        /// <summary>
        /// Runs the original loader first so the game's strings are already present, then sets the
        /// token used as the skin's nameToken. Every language gets the same display name.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            orig(self);
            self.SetStringByToken("JALLANOR_SKIN_DEFKAYOKOBANDIT_NAME", "Onikata Kayoko");
        }
        private static void BodyCatalogInit()
        {
            // The skin is added before AfterBodyCatalogInit so the skins array is filled before
            // the EventSub reads it.
            AddBandit2BodyDefKayokoBanditSkin();

            AfterBodyCatalogInit();
        }
        private static void Bandit2BodyDefKayokoBanditSkinAdded(SkinDef skinDef, GameObject bodyPrefab)
        {
            // Slot 0 is what eventSub.skinDefs sees for the in-run body, and the same SkinDef is
            // passed to CustomIDRS.
            skins[0] = skinDef;
            CustomIDRS.Init(skinDef);
        }

        /// <summary>
        /// Builds a new SkinDef and SkinDefParams rooted at the given model; it is called once for
        /// the body model and once for the lobby model, so each gets its own SkinDef. Each section
        /// runs in Helpers.TryCatchThrow under a label, and the caller reports a FieldException's
        /// message as the failing field.
        /// </summary>
        private static SkinDef CreateBandit2BodyDefKayokoBanditSkin(GameObject mdl, ModelSkinController skinController)
        {
            // Passing true includes inactive children, so disabled renderers can still be found by
            // name below.
            var renderers = mdl.GetComponentsInChildren<Renderer>(true);
            var lights = mdl.GetComponentsInChildren<Light>(true);
            var skinnedRendererPaths = new List<string>();

            // Records the path of each SkinnedMeshRenderer relative to the model root. These paths
            // are given to every InsertBones component configured below.
            foreach(var r in renderers)
            {
                if(r is SkinnedMeshRenderer)
                {
                    skinnedRendererPaths.Add(Util.BuildPrefabTransformPath(mdl.transform, r.transform, false, false));
                }
            }

            var skin = ScriptableObject.CreateInstance<SkinDef>();
            var skinParams = ScriptableObject.CreateInstance<SkinDefParams>();
            skin.skinDefParams = skinParams;
            skin.name = "DefKayokoBandit";
            skin.nameToken = "JALLANOR_SKIN_DEFKAYOKOBANDIT_NAME";
            skin.rootObject = mdl;
            Helpers.TryCatchThrow("Icon", () =>
            {
                skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\KayokoBandit\\Icons\\DefKayokoBanditIcon.png");
            });
            Helpers.TryCatchThrow("Unlockable Name", () =>
            {
                skin.unlockableDef = null;
            });
            Helpers.TryCatchThrow("Base Skins", () =>
            {
                // The base skin is the controller's first existing skin, read before this skin is
                // appended. An empty skins array fails here as element 0 of "Base Skins".
                skin.baseSkins = new SkinDef[]
                {
                    Helpers.ThrowIfOutOfBounds(0, "Index 0 is out of bounds of skins array", skinController.skins, 0)
                };
            });
            Helpers.TryCatchThrow("Game Object Activations", () =>
            {
                // Each activation spawns a bundle prefab on a model bone at the listed local
                // position, rotation and scale. Each prefab is cloned and given an InsertBones
                // component that the lambda configures.
                skinParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[]
                {
#region Bone skirtwing.r
                    new SkinDefParams.GameObjectActivation
                    {
                        gameObject = Helpers.ThrowIfNull(0, "There is no renderer at path \"BanditArmature/ROOT/base/pelvis\"", mdl.transform.Find("BanditArmature/ROOT/base/pelvis")).gameObject,
                        shouldActivate = false,
                        spawnPrefabOnModelObject = true,
                        localPosition = new Vector3(-0.2383288f, 0.09758133f, 0.09814335f),
                        localRotation = new Vector3(40.83168f, 269.053f, 351.2962f),
                        localScale = new Vector3(0.9999999f, 1f, 0.9999999f),
                        prefab = assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/KayokoBandit/Prefabs/skirtwing1.prefab").ClonePrefab().WithComponent<InsertBones>(c =>
                        {
                            // Rebuilding + reparenting bones
                            {
                                // afterPath is the right toe bone path. newBones takes the prefab
                                // root and the first child of each level, three bones in all.
                                c.rendererPaths.AddRange(skinnedRendererPaths);
                                c.afterPath = "BanditArmature/ROOT/base/pelvis/thigh.r/calf.r/foot.r/toe.r";

                                var bone = c.transform;
                                {
                                    c.newBones.Add(bone);
                                    c.newBones.Add(bone.GetChild(0, out var bone1));
                                    c.newBones.Add(bone1.GetChild(0, out var bone2));
                                }
                            }
                        }),
                    },
#endregion
#region Bone head
                    new SkinDefParams.GameObjectActivation
                    {
                        gameObject = Helpers.ThrowIfNull(1, "There is no renderer at path \"BanditArmature/ROOT/base/stomach/chest/head\"", mdl.transform.Find("BanditArmature/ROOT/base/stomach/chest/head")).gameObject,
                        shouldActivate = false,
                        spawnPrefabOnModelObject = true,
                        localPosition = new Vector3(0.001271706f, 0.09824228f, -0.0001838107f),
                        localRotation = new Vector3(33.63976f, 8.995358f, 5.545192f),
                        localScale = Vector3.one,
                        prefab = assetBundle.LoadAsset<GameObject>("Assets/SkinAssets/KayokoBandit/Prefabs/HeadModifications.prefab").ClonePrefab().WithComponent<InsertBones>(c =>
                        {
                            // Rebuilding + reparenting bones
                            {
                                // Same setup as the pelvis entry, but with the hat bone as
                                // afterPath and a larger bone set.
                                c.rendererPaths.AddRange(skinnedRendererPaths);
                                c.afterPath = "BanditArmature/ROOT/base/stomach/chest/head/hat";

                                var bone = c.transform;
                                {
                                    // Adds 21 bones in a fixed order. First comes the root, then
                                    // the chains under its children 0, 2, 1, 3 and 4, and finally
                                    // a second branch taken from bone15's child 1.
                                    c.newBones.Add(bone);
                                    c.newBones.Add(bone.GetChild(0, out var bone1));
                                    c.newBones.Add(bone1.GetChild(0, out var bone2));
                                    c.newBones.Add(bone2.GetChild(0, out var bone3));
                                    c.newBones.Add(bone3.GetChild(0, out var bone4));

                                    c.newBones.Add(bone.GetChild(2, out var bone5));
                                    c.newBones.Add(bone5.GetChild(0, out var bone6));
                                    c.newBones.Add(bone6.GetChild(0, out var bone7));

                                    c.newBones.Add(bone.GetChild(1, out var bone8));
                                    c.newBones.Add(bone8.GetChild(0, out var bone9));
                                    c.newBones.Add(bone9.GetChild(0, out var bone10));

                                    c.newBones.Add(bone.GetChild(3, out var bone11));
                                    c.newBones.Add(bone11.GetChild(0, out var bone12));
                                    c.newBones.Add(bone12.GetChild(0, out var bone13));

                                    c.newBones.Add(bone.GetChild(4, out var bone14));
                                    c.newBones.Add(bone14.GetChild(0, out var bone15));
                                    c.newBones.Add(bone15.GetChild(0, out var bone16));
                                    c.newBones.Add(bone16.GetChild(0, out var bone17));

                                    c.newBones.Add(bone15.GetChild(1, out var bone18));
                                    c.newBones.Add(bone18.GetChild(0, out var bone19));
                                    c.newBones.Add(bone19.GetChild(0, out var bone20));
                                }
                            }
                        }),
                    },
#endregion
                };
            });
            Helpers.TryCatchThrow("Renderer Infos", () =>
            {
                // Each renderer is looked up by name among all model renderers, and a missing name
                // throws with the entry's position number. The body and both weapons get bundle
                // materials and cast shadows. The accessory, coat, hat and arms entries have no
                // default material, cast no shadows and ignore overlays.
                skinParams.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/KayokoBandit/matKayokoBandit.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = Helpers.ThrowIfNull(0, "There is no renderer with the name \"Bandit2BodyMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2BodyMesh")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = Helpers.ThrowIfNull(1, "There is no renderer with the name \"Bandit2AccessoriesMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2AccessoriesMesh")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = Helpers.ThrowIfNull(2, "There is no renderer with the name \"Bandit2CoatMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2CoatMesh")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = Helpers.ThrowIfNull(3, "There is no renderer with the name \"Bandit2HatMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2HatMesh")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = Helpers.ThrowIfNull(4, "There is no renderer with the name \"Bandit2ArmsMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2ArmsMesh")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = null,
                        defaultShadowCastingMode = ShadowCastingMode.Off,
                        ignoreOverlays = true,
                        renderer = Helpers.ThrowIfNull(5, "There is no renderer with the name \"Bandit2ArmsMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2ArmsMesh")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/KayokoBandit/matKayokoPistol.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = Helpers.ThrowIfNull(6, "There is no renderer with the name \"BanditPistolMesh\"", renderers.FirstOrDefault(r => r.name == "BanditPistolMesh")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/SkinAssets/KayokoBandit/matHarukaShotgun.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = Helpers.ThrowIfNull(7, "There is no renderer with the name \"BanditShotgunMesh\"", renderers.FirstOrDefault(r => r.name == "BanditShotgunMesh")),
                        hideOnDeath = false,
                        ignoresMaterialOverrides = false,
                    },
                };
            });
            Helpers.TryCatchThrow("MeshReplacements", () =>
            {
                // The body, pistol and shotgun renderers get replacement meshes from the bundle.
                // They are found by the same names used in the renderer infos.
                skinParams.meshReplacements = new SkinDefParams.MeshReplacement[]
                {
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\KayokoBandit\\Meshes\\KayokoBody.mesh"),
                        renderer = Helpers.ThrowIfNull(0, "There is no renderer with the name \"Bandit2BodyMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2BodyMesh")),
                    },
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\KayokoBandit\\Meshes\\KayokoPistol.mesh"),
                        renderer = Helpers.ThrowIfNull(1, "There is no renderer with the name \"BanditPistolMesh\"", renderers.FirstOrDefault(r => r.name == "BanditPistolMesh")),
                    },
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\KayokoBandit\\Meshes\\HarukaShotgun.mesh"),
                        renderer = Helpers.ThrowIfNull(2, "There is no renderer with the name \"BanditShotgunMesh\"", renderers.FirstOrDefault(r => r.name == "BanditShotgunMesh")),
                    },
                };
            });
            Helpers.TryCatchThrow("Light Infos", () =>
            {
                // Lights, minion skins and projectile ghosts are set to empty arrays, so this skin
                // replaces none of them.
                skinParams.lightReplacements = Array.Empty<CharacterModel.LightInfo>();
            });
            Helpers.TryCatchThrow("Minion Skin Replacements", () =>
            {
                skinParams.minionSkinReplacements = Array.Empty<SkinDefParams.MinionSkinReplacement>();
            });
            Helpers.TryCatchThrow("Projectile Ghost Replacements", () =>
            {
                skinParams.projectileGhostReplacements = Array.Empty<SkinDefParams.ProjectileGhostReplacement>();
            });

            return skin;
        }

        private static void Bandit2BodyDefKayokoBanditLobbySkinAdded(SkinDef skinDef, GameObject displayPrefab)
        {
            // Slot 1 holds the lobby display SkinDef.
            skins[1] = skinDef;
        }
        /// <summary>
        /// Adds the skin in two separate try blocks: first to the body prefab's model, then to the
        /// survivor's lobby display prefab. An exception in the first block is logged, and the
        /// second block still runs.
        /// </summary>
        private static void AddBandit2BodyDefKayokoBanditSkin()
        {
            var bodyName = "Bandit2Body";
            var skinName = "DefKayokoBandit";
            var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);

            // With no body prefab the method returns before either attempt.
            if(!bodyPrefab)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin because \"" + bodyName + "\" doesn't exist");
                return;
            }

            try
            {
                var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                // These early returns leave the whole method. If the body lacks a ModelLocator or
                // ModelSkinController, the lobby skin is not attempted either.
                if(!modelLocator)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                var mdl = modelLocator.modelTransform.gameObject;
                var skinController = mdl ? mdl.GetComponent<ModelSkinController>() : null;
                if(!skinController)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                var skin = CreateBandit2BodyDefKayokoBanditSkin(mdl, skinController);
                // Appends the new skin after the existing ones, so earlier skins keep their
                // indices and skins[0] stays the base skin.
                ArrayUtils.ArrayAppend(ref skinController.skins, skin);
                Bandit2BodyDefKayokoBanditSkinAdded(skin, bodyPrefab);
            }
            catch (FieldException e)
            {
                // If one element failed, its index and message are logged with the field label.
                // Otherwise only the label and the inner exception are logged.
                if(e.InnerException is ElementException e2)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                    InstanceLogger.LogWarning(string.Format("Field causing issue: {0}, element: {1}", e.Message, e2.Index));
                    InstanceLogger.LogWarning(e2.Message);
                    InstanceLogger.LogError(e.InnerException);
                }
                else
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                    InstanceLogger.LogWarning("Field causing issue: " + e.Message);
                    InstanceLogger.LogError(e.InnerException);
                }
            }
            catch (Exception e)
            {
                // Any other exception is logged in full without a field label.
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                InstanceLogger.LogError(e);
            }

            try
            {
                // Finds the survivor whose body prefab is this one; its display prefab is the
                // model shown in the lobby.
                var survivorDef = ContentManager.survivorDefs.FirstOrDefault(d => d.bodyPrefab == bodyPrefab);
                if(!survivorDef)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" lobby skin to \"" + bodyName + "\" because SurvivorDef doesn't exist");
                    return;
                }
                var displayPrefab = survivorDef.displayPrefab;
                // The lobby model root is the GameObject that holds the ModelSkinController, so
                // that object is passed to the builder as the root.
                var skinController = displayPrefab.GetComponentInChildren<ModelSkinController>();
                if(!skinController)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" lobby skin to \"" + bodyName + "\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                var skin = CreateBandit2BodyDefKayokoBanditSkin(skinController.gameObject, skinController);
                ArrayUtils.ArrayAppend(ref skinController.skins, skin);
                // Slot 1 is filled only when this second block succeeds.
                Bandit2BodyDefKayokoBanditLobbySkinAdded(skin, displayPrefab);
            }
            catch (FieldException e)
            {
                // Same reporting as the body block, but with the message naming the lobby skin.
                if(e.InnerException is ElementException e2)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" lobby skin to \"" + bodyName + "\"");
                    InstanceLogger.LogWarning(string.Format("Field causing issue: {0}, element: {1}", e.Message, e2.Index));
                    InstanceLogger.LogWarning(e2.Message);
                    InstanceLogger.LogError(e.InnerException);
                }
                else
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" lobby skin to \"" + bodyName + "\"");
                    InstanceLogger.LogWarning("Field causing issue: " + e.Message);
                    InstanceLogger.LogError(e.InnerException);
                }
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" lobby skin to \"" + bodyName + "\"");
                InstanceLogger.LogError(e);
            }
        }
    }
}
