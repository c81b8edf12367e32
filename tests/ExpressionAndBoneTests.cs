/*
 * Tests of the skinned Bandit's face and bones. Host spawns the body, EngineStandIn.RunFrame
 * advances simulated time, and EventSub.Raise fires game events. Frames samples one blend shape
 * after every 0.05 s frame, so a test can watch an expression build up and fade over time. Each
 * test sets state such as the combat flag, health or an animator layer weight, runs frames, and
 * then compares blend-shape weights or a bone's parent, local position and scale.
 */
using System.Collections.Generic;
using System.Linq;
using MwSkinAdditions;
using RoR2;
using UnityEngine;
using Xunit;

namespace KayokoBandit.Tests
{
    public class ExpressionAndBoneTests
    {
        /// <summary>The shape's weight on the face after each frame, frames of 0.05 s for that long.</summary>
        static float[] Frames(SkinnedMeshRenderer face, string shape, float seconds)
        {
            // The loop stops only when Time.time reaches end, so RunFrame must advance Time.time
            // or the loop never ends. With 0.05 s frames, 8 seconds gives about 160 samples.
            var weights = new List<float>();
            for (var end = Time.time + seconds; Time.time < end;)
            {
                EngineStandIn.RunFrame(0.05f);
                weights.Add(Weight(face, shape));
            }
            return weights.ToArray();
        }

        static float Weight(SkinnedMeshRenderer face, string shape) => face.GetBlendShapeWeight(face.sharedMesh.GetBlendShapeIndex(shape));

        static float[] Weights(SkinnedMeshRenderer face, params string[] shapes) => shapes.Select(s => Weight(face, s)).ToArray();

        static Transform SkinnedModel(out GameObject body, out SkinnedMeshRenderer face)
        {
            body = Host.SpawnSkinnedBandit(out _);
            var model = body.GetComponent<ModelLocator>().modelTransform;
            // Single throws unless exactly one renderer, inactive ones included, has this name, so
            // a missing or duplicated face mesh fails here rather than later.
            face = model.GetComponentsInChildren<SkinnedMeshRenderer>(true).Single(r => r.name == "Bandit2BodyMesh");
            return model;
        }

        /// <summary>
        /// The asserts compare this exact text, so they depend on the parent's name and on how the
        /// vectors are formatted as strings.
        /// </summary>
        static string Placement(Transform bone) => $"{bone.parent.name} {bone.localPosition} {bone.localScale}";

        [Fact]
        public void Face_BlinksHoldsCombatFaceAndReactsOverIt()
        {
            SkinnedModel(out var body, out var face);

            var blinks = Frames(face, "LowBlink", 8);
            // SkipWhile drops the zero weights before the first blink starts. A later zero must
            // then appear, which means the eye closed and opened again within 8 seconds.
            Assert.Contains(blinks.SkipWhile(w => w == 0), w => w == 0);

            // Leaving out-of-combat should make the face settle on the combat face within 0.5 s:
            // EyesAngry, BrowsLower and MouthFrown all at 100.
            body.GetComponent<CharacterBody>().outOfCombat = false;
            Frames(face, "EyesAngry", 0.5f);
            Assert.Equal(new float[] { 100, 100, 100 }, Weights(face, "EyesAngry", "BrowsLower", "MouthFrown"));

            // For 0.2 s the damage reaction shows over the combat face and EyesAngry drops to 0.
            // After a further 1.5 s the reaction is gone and the combat face has fully returned.
            EventSub.Raise("TakeDamage", body, new DamageReport());
            Frames(face, "MouthO", 0.2f);
            Assert.Equal(new float[] { 100, 100, 100, 0 }, Weights(face, "HighBlink", "BrowsAngry", "MouthO", "EyesAngry"));
            Frames(face, "MouthO", 1.5f);
            Assert.Equal(new float[] { 0, 0, 100, 100 }, Weights(face, "HighBlink", "MouthO", "EyesAngry", "MouthFrown"));
        }

        [Fact]
        public void Proportions_ScaleAndPlaceBonesOnBodyAndDisplay()
        {
            var model = Host.SpawnBandit(out var bandit);
            var display = Object.Instantiate(bandit.displayPrefab).GetComponentInChildren<ModelSkinController>();
            var sideWeapon = model.Find("BanditArmature/SideWeapon");

            // Skin index 1 is the added skin. Both models need one frame after ApplySkin before
            // the placements can be read.
            model.GetComponent<ModelSkinController>().ApplySkin(1);
            display.ApplySkin(1);
            EngineStandIn.RunFrame();

            Assert.Equal("BanditArmature (0, 0.1, 0) (0.9, 0.9, 0.9)", Placement(model.Find("BanditArmature/ROOT")));
            Assert.Equal("clavicle.l (0, 0.1, 0) (0.68, 0.68, 0.68)", Placement(model.Find("BanditArmature/ROOT/base/stomach/chest/clavicle.l/upper_arm.l")));
            Assert.Equal("clavicle.r (0, 0.1, 0) (0.68, 0.68, 0.68)", Placement(model.Find("BanditArmature/ROOT/base/stomach/chest/clavicle.r/upper_arm.r")));
            Assert.Equal("base (-0.05, 0.02, 0.05) (0.68, 0.68, 0.68)", Placement(model.Find("BanditArmature/ROOT/base/MainWeapon")));
            // The display's MainWeapon sits 0.2 higher than the body's, so body and display
            // placements are set apart.
            Assert.Equal("base (-0.05, 0.22, 0.03) (0.68, 0.68, 0.68)", Placement(display.transform.Find("BanditArmature/ROOT/base/MainWeapon")));
            Assert.Equal("pelvis (-0.25, -0.02, -0.05) (0.544, 0.544, 0.544)", Placement(sideWeapon));
        }

        [Fact]
        public void Rules_LowHealthBoundLayerPriorityAndSideWeaponLayerWeights()
        {
            var model = SkinnedModel(out var body, out var face);
            var health = body.GetComponent<HealthComponent>();

            // At 26% of full health no frame shows the wink. At exactly 25% it appears, so the
            // low-health bound includes 25%.
            health.health = health.fullHealth * 0.26f;
            Assert.All(Frames(face, "LeftHighWink", 0.5f), w => Assert.Equal(0, w));
            health.health = health.fullHealth * 0.25f;
            Frames(face, "LeftHighWink", 0.5f);
            Assert.Equal(new float[] { 100, 100 }, Weights(face, "LeftHighWink", "BrowsSad"));
            // The wink blocks blinking.
            Assert.All(Frames(face, "LowBlink", 8), w => Assert.Equal(0, w));

            // Death's face (priority 2) keeps layer 0 from TakeDamage's (priority 0); layer 1 holds
            // only the idle BrowsSad (priority -1), which BrowsAngry replaces.
            EventSub.Raise("Death", body);
            Frames(face, "EyesBewildered", 0.5f);
            EventSub.Raise("TakeDamage", body, new DamageReport());
            Frames(face, "HighBlink", 0.2f);
            Assert.Equal(new float[] { 100, 0, 100, 0 }, Weights(face, "EyesBewildered", "HighBlink", "BrowsAngry", "BrowsSad"));

            var animator = model.GetComponent<Animator>();
            var sideWeapon = model.Find("BanditArmature/ROOT/base/pelvis/SideWeapon");
            // With the layer at full weight but no Stage component in the scene, SideWeapon stays
            // under pelvis.
            animator.SetLayerWeight(animator.GetLayerIndex("Body, SideWeapon"), 1);
            EngineStandIn.RunFrame();
            Assert.Equal("pelvis", sideWeapon.parent.name);
            var stage = new GameObject("Stage").AddComponent<Stage>();
            try
            {
                // Once a Stage exists, weights 1 and 0.5 both move SideWeapon into hand.l. Weight
                // 0 puts it back under pelvis at its earlier position, and its scale never
                // changes.
                foreach (var (weight, placement) in new[] { (1f, "hand.l (0.02, 0.15, -0.02)"), (0.5f, "hand.l (0.02, 0.15, -0.02)"), (0f, "pelvis (-0.25, -0.02, -0.05)") })
                {
                    animator.SetLayerWeight(animator.GetLayerIndex("Body, SideWeapon"), weight);
                    EngineStandIn.RunFrame();
                    Assert.Equal(placement + " (0.544, 0.544, 0.544)", Placement(sideWeapon));
                }
            }
            finally
            {
                // The Stage is destroyed even when an assert fails, so later frames run without
                // one.
                Object.Destroy(stage.gameObject);
            }
        }
    }
}
