/*
 * Tests of how the added skin enters the catalog. They cover the skin defs appended to the body
 * and display models, the item display overrides for the body skin, the warning logs when
 * Bandit2Body or a renderer is missing, and the small Helpers that validate elements and wrap
 * failures. Host.Slots records the skin made for each model: slot 0 for the body, slot 1 for the
 * display.
 */
using System;
using System.Linq;
using R2API;
using RoR2;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace KayokoBandit.Tests
{
    public class SkinTests
    {
        /// <summary>
        /// The body model is reached through ModelLocator, while the display model is the display
        /// prefab's first child.
        /// </summary>
        static GameObject BodyModel(SurvivorDef bandit) => bandit.bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
        static GameObject DisplayModel(SurvivorDef bandit) => bandit.displayPrefab.transform.GetChild(0).gameObject;

        [Fact]
        public void CatalogAvailable_AppendsSkinToBodyAndDisplayModels()
        {
            Host.SpawnBandit(out var bandit);

            // Both models have to get a skin built in the same way. Only the slot that records it
            // differs.
            foreach (var (model, slot) in new[] { (BodyModel(bandit), 0), (DisplayModel(bandit), 1) })
            {
                var skins = model.GetComponent<ModelSkinController>().skins;
                Assert.Equal(new[] { "skinBanditDefault", "DefKayokoBandit" }, skins.Select(s => s.name));
                var skin = skins[1];
                Assert.Same(skin, Host.Slots[slot]);
                Assert.Same(model, skin.rootObject);
                Assert.Same(skins[0], skin.baseSkins.Single());
                Assert.Equal("DefKayokoBanditIcon", skin.icon.name);
                // The Where keeps only entries that have a default material, and those must be
                // these three, in this order.
                Assert.Equal(new[] { "matKayokoBandit", "matKayokoPistol", "matHarukaShotgun" }, skin.skinDefParams.rendererInfos.Where(i => i.defaultMaterial).Select(i => i.defaultMaterial.name));
                // Every renderer a skin entry names must be a direct child of the model root.
                Assert.All(skin.skinDefParams.rendererInfos, i => Assert.Same(model.transform, i.renderer.transform.parent));
                Assert.Equal(new[] { "KayokoBody", "KayokoPistol", "HarukaShotgun" }, skin.skinDefParams.meshReplacements.Select(m => m.mesh.name));
                // Each activation names the object the prefab goes under, the prefab, and how many
                // bones its InsertBones adds. The counts 3 and 21 match those in WearingTests.
                Assert.Equal(new[] { ("pelvis", "skirtwing1", 3), ("head", "HeadModifications", 21) },
                    skin.skinDefParams.gameObjectActivations.Select(a => (a.gameObject.name, a.prefab.name, a.prefab.GetComponent<InsertBones>().newBones.Count)));
            }
        }

        [Fact]
        public void CatalogAvailable_RegistersItemDisplaysForBodySkin()
        {
            Host.SpawnBandit(out _);

            // The overrides are keyed by the body skin in slot 0, and the asserts below read them
            // by position, so key order matters.
            var overrides = SkinIDRS.groupOverrides[Host.Slots[0]];
            Assert.Equal(new[] { RoR2_Base_CritGlasses.CritGlasses_asset, RoR2_DLC1_CritGlassesVoid.CritGlassesVoid_asset, RoR2_Base_Hoof.Hoof_asset, RoR2_DLC1_LunarSun.LunarSun_asset },
                overrides.Keys.Select(k => k.name));
            Assert.Same(Addressables.LoadAssetAsync<GameObject>(RoR2_Base_CritGlasses.DisplayGlasses_prefab).WaitForCompletion(), overrides.Values.First().rules.Single().followerPrefab);
            var hoof = overrides.Values.ElementAt(2).rules;
            // In the Hoof override, the first rule attaches to CalfR and the second masks the
            // RightCalf limb.
            Assert.Equal(("CalfR", LimbFlags.RightCalf), (hoof[0].childName, hoof[1].limbMask));
            var lunarSun = overrides.Values.ElementAt(3).rules;
            Assert.Equal(new[] { RoR2_DLC1_LunarSun.DisplaySunHead_prefab, RoR2_DLC1_LunarSun.DisplaySunHeadNeck_prefab }, lunarSun.Take(2).Select(r => r.followerPrefab.name));
            // The third LunarSun rule hides the head with a limb mask rather than attaching a
            // prefab.
            Assert.Equal((ItemDisplayRuleType.LimbMask, LimbFlags.Head), (lunarSun[2].ruleType, lunarSun[2].limbMask));
        }

        [Fact]
        public void CatalogWithoutBandit_LogsWarningAndLeavesSlotsEmpty()
        {
            Host.LoadPlugin();

            // When the catalog is built without Bandit2Body, a warning is logged and neither slot
            // is filled. new SkinDef[2] holds two nulls, and the arrays are compared element by
            // element.
            var output = Host.CaptureOutput(() => BanditContent.HandToCatalog(BanditContent.Build(), includeBody: false));

            Assert.Contains("[Warning:KayokoBandit] Failed to add \"DefKayokoBandit\" skin because \"Bandit2Body\" doesn't exist", output);
            Assert.Equal(new SkinDef[2], Host.Slots);
        }

        [Fact]
        public void ModelMissingRenderer_LogsFieldAndElementAndAddsNoSkin()
        {
            Host.LoadPlugin();
            var bandit = BanditContent.Build();
            var hat = BodyModel(bandit).GetComponentsInChildren<Renderer>(true).Single(r => r.name == "Bandit2HatMesh");
            // Destroying the hat renderer makes the body skin's fourth renderer info, element 3,
            // fail to resolve.
            UnityEngine.Object.Destroy(hat);

            var output = Host.CaptureOutput(() => BanditContent.HandToCatalog(bandit));

            Assert.Contains("Field causing issue: Renderer Infos, element: 3", output);
            Assert.Contains("There is no renderer with the name \"Bandit2HatMesh\"", output);
            // The failure affects only the body: it keeps just its default skin and slot 0 stays
            // null. The display still gets its skin.
            Assert.Single(BodyModel(bandit).GetComponent<ModelSkinController>().skins);
            Assert.Null(Host.Slots[0]);
            Assert.Same(DisplayModel(bandit).GetComponent<ModelSkinController>().skins[1], Host.Slots[1]);
        }

        [Fact]
        public void Helpers_FollowTheirRules()
        {
            var original = new GameObject("abc");
            // The clone keeps the exact name, without "(Clone)", starts inactive and carries a
            // RemoveClone component.
            var clone = original.ClonePrefab();
            Assert.Equal("abc", clone.name);
            Assert.False(clone.activeInHierarchy);
            Assert.NotNull(clone.GetComponent<RemoveClone>());

            int calls = 0;
            Assert.Same(clone, clone.WithComponent<InsertBones>(c => calls++));
            // The clone already has an InsertBones, and WithTryComponent neither runs its callback
            // nor adds another, so the count stays at 1.
            Assert.Same(clone, clone.WithTryComponent<InsertBones>(c => calls++));
            Assert.Equal(1, calls);
            Assert.Single(clone.GetComponents<InsertBones>());
            Assert.Null(Helpers.WithTryComponent<InsertBones>(null));

            // ThrowIfEquals throws an ElementException carrying the given index when the value
            // equals the forbidden one, and otherwise returns the value.
            Assert.Equal(4, Assert.Throws<ElementException>(() => Helpers.ThrowIfEquals(4, "same", DayOfWeek.Monday, DayOfWeek.Monday)).Index);
            Assert.Equal(DayOfWeek.Friday, Helpers.ThrowIfEquals(4, "same", DayOfWeek.Friday, DayOfWeek.Monday));
            // ThrowIfOutOfBounds returns the element at the index. Index 1 of a one-element array
            // throws, and a null array throws with the given message.
            Assert.Equal("b", Helpers.ThrowIfOutOfBounds(0, "out", new[] { "a", "b" }, 1));
            Assert.Throws<ElementException>(() => Helpers.ThrowIfOutOfBounds(0, "out", new[] { "a" }, 1));
            Assert.Equal("out", Assert.Throws<ElementException>(() => Helpers.ThrowIfOutOfBounds<string>(2, "out", null, 0)).Message);
            Assert.Throws<ElementException>(() => Helpers.ThrowIfNull<string>(0, "null", null));

            var inner = new InvalidOperationException();
            // TryCatchThrow wraps a failure in a FieldException whose message is the field name
            // and whose inner exception is the original. A null action does nothing.
            var wrapped = Assert.Throws<FieldException>(() => Helpers.TryCatchThrow("Icon", () => throw inner));
            Assert.Equal(("Icon", inner), (wrapped.Message, wrapped.InnerException));
            Helpers.TryCatchThrow("Nothing", null);
        }
    }
}
