/*
 * Registers per-skin item display overrides for four items on this skin's model: CritGlasses,
 * CritGlassesVoid, Hoof and LunarSun. For each item, Init builds a DisplayRuleGroup, loads the
 * follower prefab and the ItemDef through Addressables, and passes the skin, ItemDef and group to
 * SkinIDRS.AddGroupOverride. Each item has its own brace-delimited block that fills the shared
 * rules local with a fresh group, so no rule array is shared between items. Every load blocks on
 * WaitForCompletion, so Init returns only after all assets are resolved.
 */
using BepInEx.Configuration;
using HG;
using R2API;
using RoR2;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Runtime.CompilerServices;

using HG.Reflection;
using Random = UnityEngine.Random;
using RoR2BepInExPack.GameAssetPathsBetter;

namespace KayokoBandit
{
    public static class CustomIDRS
    {
        /// <summary>
        /// Every asset is fetched with LoadAssetAsync(...).WaitForCompletion(), which blocks the
        /// calling thread until the load finishes, so each prefab and ItemDef is already a concrete
        /// object when its rule group is built and handed on.
        /// </summary>
        public static void Init(SkinDef skinDef)
        {
            // Reused by all four blocks; each block assigns a brand new DisplayRuleGroup rather
            // than editing the previous one, so a later block never changes the group an earlier
            // override was given.
            DisplayRuleGroup rules;

            {
                rules = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // ParentedPrefab attaches the follower prefab to the child transform
                            // named by childName, with localPos, localAngles and localScale
                            // relative to that transform; angles are Euler degrees, so 358.5649 on
                            // Z is a tilt of about -1.44 degrees.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_Base_CritGlasses.DisplayGlasses_prefab).WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(0.00023f, 0.02465f, 0.07836f),
                            localAngles = new Vector3(1.83297f, 3.1377f, 358.5649f),
                            localScale = new Vector3(0.19176f, 0.21398f, 0.21879f)
                        }
                    }
                };
                // The ItemDef passed here decides which item the group applies to, while the
                // follower prefab comes from a separate asset key, so both keys in a block need to
                // name the same item.
                SkinIDRS.AddGroupOverride
                    ( skinDef
                    , Addressables.LoadAssetAsync<ItemDef>(RoR2_Base_CritGlasses.CritGlasses_asset).WaitForCompletion()
                    , rules
                    );
            }
            {
                rules = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // Rotated only about X (about 10.6 degrees) and placed slightly
                            // further forward on the head than the plain glasses, Z 0.09597
                            // against 0.07836.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_DLC1_CritGlassesVoid.DisplayGlassesVoid_prefab).WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(-0.00001f, 0.02788f, 0.09597f),
                            localAngles = new Vector3(10.62503f, 0f, 0f),
                            localScale = new Vector3(0.19879f, 0.19657f, 0.19657f)
                        }
                    }
                };
                SkinIDRS.AddGroupOverride
                    ( skinDef
                    , Addressables.LoadAssetAsync<ItemDef>(RoR2_DLC1_CritGlassesVoid.CritGlassesVoid_asset).WaitForCompletion()
                    , rules
                    );
            }
            {
                rules = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // Two rules for this item: the prefab parented to CalfR, and a
                            // prefab-less LimbMask entry with LimbFlags.RightCalf that masks the
                            // right calf of the body, so the hoof shows in place of it.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_Base_Hoof.DisplayHoof_prefab).WaitForCompletion(),
                            childName = "CalfR",
                            localPos = new Vector3(-0.02411f, 0.31884f, -0.11307f),
                            localAngles = new Vector3(75.75327f, 0.00000f, 0.00000f),
                            localScale = new Vector3(0.0850f, 0.0850f, 0.0850f)
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.LimbMask,
                            limbMask = LimbFlags.RightCalf
                        },
                    }
                };
                SkinIDRS.AddGroupOverride
                    ( skinDef
                    , Addressables.LoadAssetAsync<ItemDef>(RoR2_Base_Hoof.Hoof_asset).WaitForCompletion()
                    , rules
                    );
            }
            {
                rules = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // LunarSun uses three rules: one prefab on Head, a second prefab on
                            // Chest, and a LimbMask on LimbFlags.Head that masks the head itself.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_DLC1_LunarSun.DisplaySunHead_prefab).WaitForCompletion(),
                            childName = "Head",
                            localPos = new Vector3(0f, 0.04f, 0.046f),
                            localAngles = new Vector3(0f, 0f, 0f),
                            localScale =  new Vector3(0.71441f, 0.71441f, 0.71441f)
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = Addressables.LoadAssetAsync<GameObject>(RoR2_DLC1_LunarSun.DisplaySunHeadNeck_prefab).WaitForCompletion(),
                            childName = "Chest",
                            localPos = new Vector3(-0.01718f, 0.39261f, 0.02185f),
                            localAngles = new Vector3(9.30912f, 48.11956f, 16.11147f),
                            localScale = new Vector3(0.8135f, 0.8135f, 0.8135f)
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.LimbMask,
                            limbMask = LimbFlags.Head,
                        }
                    }
                };
                SkinIDRS.AddGroupOverride
                    ( skinDef
                    , Addressables.LoadAssetAsync<ItemDef>(RoR2_DLC1_LunarSun.LunarSun_asset).WaitForCompletion()
                    , rules
                    );
            }
        }
    }
}
