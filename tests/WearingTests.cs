/*
 * Tests of what wearing the skin changes on a live Bandit. Applying it spawns the skirt and head
 * objects and splices their new bones into the skinned renderers' bone arrays. Switching back to
 * the default skin removes those objects and restores the original arrays. Applying it also turns
 * off inverse kinematics on that body only.
 */
using System;
using System.Linq;
using Generics.Dynamics;
using RoR2;
using UnityEngine;
using Xunit;

namespace KayokoBandit.Tests
{
    public class WearingTests
    {
        [Fact]
        public void ApplyingSkin_SplicesSpawnedBonesAndSwitchingBackRestoresThem()
        {
            var model = Host.SpawnBandit(out _);
            var controller = model.GetComponent<ModelSkinController>();
            var renderers = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            // The bone arrays are snapshotted before the skin is applied so they can be compared
            // after switching back.
            var before = renderers.Select(r => r.bones).ToArray();

            controller.ApplySkin(1);

            // Found by their names without "(Clone)", under the objects the activations name.
            var skirt = model.Find("BanditArmature/ROOT/base/pelvis/skirtwing1");
            var head = model.Find("BanditArmature/ROOT/base/stomach/chest/head/HeadModifications");
            Assert.Equal(("KayokoBody", "matKayokoBandit"), (renderers[0].sharedMesh.name, renderers[0].sharedMaterial.name));
            // The second renderer ends up with no material.
            Assert.Null(renderers[1].sharedMaterial);
            // In each of the first five renderers, the skirt's 3 bones must follow toe.r directly,
            // and the head's 21 bones must follow hat directly, in InsertBones order.
            foreach (var bones in renderers.Take(5).Select(r => r.bones))
            {
                foreach (var (spawned, after, count) in new[] { (skirt, "toe.r", 3), (head, "hat", 21) })
                {
                    var newBones = spawned.GetComponent<InsertBones>().newBones;
                    Assert.Equal(count, newBones.Count);
                    // Every new bone must be inside the model's own hierarchy.
                    Assert.All(newBones, b => Assert.Same(model.root, b.root));
                    Assert.Equal(newBones, bones.Skip(Array.FindIndex(bones, b => b.name == after) + 1).Take(count));
                }
            }
            // The pistol's and the shotgun's bones hold neither toe.r nor hat, so they are left alone.
            Assert.Equal(before[5..], renderers[5..].Select(r => r.bones));
            // The skirt's DynamicBone has exactly one collider, the one on thigh.r.
            Assert.Same(model.Find("BanditArmature/ROOT/base/pelvis/thigh.r").GetComponent<DynamicBoneCollider>(), skirt.GetComponent<DynamicBone>().m_Colliders.Single());

            controller.ApplySkin(0);

            // Unity reports destroyed objects as false, so switching back removes both spawned
            // objects. The bone arrays then return exactly to the snapshot.
            Assert.False(skirt);
            Assert.False(head);
            Assert.Equal(before, renderers.Select(r => r.bones));
        }

        [Fact]
        public void ApplyingSkinInRun_TurnsInverseKinematicsOffOnThatBodyOnly()
        {
            var model = Host.SpawnBandit(out var bandit);
            var other = UnityEngine.Object.Instantiate(bandit.bodyPrefab).GetComponent<ModelLocator>().modelTransform;

            model.GetComponent<ModelSkinController>().ApplySkin(1);
            other.GetComponent<ModelSkinController>().ApplySkin(0);

            // Only the body wearing the added skin has its InverseKinematics disabled. The body
            // with the default skin keeps it on.
            Assert.False(model.GetComponent<InverseKinematics>().enabled);
            Assert.True(other.GetComponent<InverseKinematics>().enabled);
        }
    }
}
