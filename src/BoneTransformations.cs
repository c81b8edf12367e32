/*
 * Registers bone scale and offset changes for the skin on the shared EventSub, and gives one
 * side-weapon bone an update callback that follows the animator's side-weapon layer. In the
 * plugin, Init runs during Awake, before eventSub.Init is called.
 */
using UnityEngine;
using MwSkinAdditions;
using RoR2;

namespace KayokoBandit
{
    public static class BoneTransformations
    {
        /// <summary>
        /// Holds -1 until a layer index is found. It is static, so the first index found is reused
        /// for every animator the callback later sees.
        /// </summary>
        static int cachedSideWeaponLayerIndex = -1;
        public static void Init(EventSub eventSub)
        {
            // The combined scale is 0.8 × 0.68 = 0.544, smaller than the 0.68 applied to the arm
            // and weapon bones.
            var sideWeapon = new BoneTransformation("BanditArmature/SideWeapon", Vector3.one * 0.8f * 0.68f, new Vector3(-0.25f, -0.02f, -0.05f), "BanditArmature/ROOT/base/pelvis");
            sideWeapon.OnUpdate += (transformation) =>
            {
                var animator = transformation.animator;
                if(!animator) return;
                // The lookup is tried only while a Stage instance exists, so animators seen
                // outside a stage never fill the cache.
                if(cachedSideWeaponLayerIndex < 0 && Stage.instance)
                {
                    cachedSideWeaponLayerIndex = animator.GetLayerIndex("Body, SideWeapon");
                }
                if(cachedSideWeaponLayerIndex >= 0 && Stage.instance)
                {
                    var layerWeight = animator.GetLayerWeight(cachedSideWeaponLayerIndex);
                    // Only the exact weights 0 and 1 change anything. A blend in between keeps the
                    // current override, so the switch happens once at each end of the layer's
                    // transition.
                    if(layerWeight == 0)
                    {
                        if(transformation.relativeBoneOverride)
                        {
                            transformation.RemoveAllOverrides();
                        }
                    }
                    else if(layerWeight == 1)
                    {
                        if(!transformation.relativeBoneOverride)
                        {
                            // At full layer weight the bone follows the left hand with a small
                            // offset. The relativeBoneOverride check stops this from being applied
                            // again on every update.
                            transformation.SetRelativeBoneOverrideByPath("BanditArmature/ROOT/base/stomach/chest/clavicle.l/upper_arm.l/lower_arm.l/hand.l");
                            transformation.positionOverride = new Vector3(0.02f, 0.15f, -0.02f);
                        }
                    }
                }
            };

            // MainWeapon gets two entries split by context: every context except the lobby display
            // prefab, and the lobby display prefab alone, each with its own offset.
            eventSub.options.boneTransformations = new BoneTransformation[] {
                new BoneTransformation("BanditArmature/ROOT/base/stomach/chest/clavicle.l/upper_arm.l", Vector3.one * 0.68f),
                new BoneTransformation("BanditArmature/ROOT/base/stomach/chest/clavicle.r/upper_arm.r", Vector3.one * 0.68f),

                sideWeapon,
                new BoneTransformation("BanditArmature/ROOT/base/MainWeapon", Vector3.one * 0.68f, new Vector3(-0.05f, -0.08f, 0.05f), TransformContexts.All & ~TransformContexts.LobbyDisplayPrefab),
                new BoneTransformation("BanditArmature/ROOT/base/MainWeapon", Vector3.one * 0.68f, new Vector3(-0.05f, 0.12f, 0.03f), TransformContexts.LobbyDisplayPrefab),
                new BoneTransformation("BanditArmature/WeaponHandControl.l", Vector3.one),

                new BoneTransformation("BanditArmature/ROOT", Vector3.one * 0.9f),
            };
        }
    }
}
