/*
 * Tests of what the plugin does at load through Host.LoadPlugin. They check that the bundled skin
 * materials get the game's HGStandard shader, that the skin name token is set again after every
 * language load, and that the saved voice volume is sent to the sound engine scaled, shown as a
 * settings slider and written back to the config file.
 */
using System.IO;
using System.Linq;
using BepInEx;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using UnityEngine;
using Xunit;

namespace KayokoBandit.Tests
{
    public class PluginStartTests
    {
        [Fact]
        public void Start_LoadsBundleAndGivesSkinMaterialsTheGameShader()
        {
            Host.LoadPlugin();

            // This assumes the plugin's bundle is the last one loaded.
            var bundle = AssetBundle.GetAllLoadedAssetBundles().Last();
            foreach (var material in new[] { "matKayokoBandit", "matKayokoPistol", "matHarukaShotgun" })
            {
                Assert.Equal("RoR2/Base/Shaders/HGStandard.shader", bundle.LoadAsset<Material>("Assets/SkinAssets/KayokoBandit/" + material + ".mat").shader.name);
            }
        }

        [Fact]
        public void SkinName_ReadsOnikataKayokoAfterEveryLanguageLoad()
        {
            Host.LoadPlugin();
            var language = new Language();

            language.LoadStrings();
            // The token is overwritten and the strings are loaded again, which shows the name is
            // restored on every LoadStrings call and not just the first.
            language.SetStringByToken("JALLANOR_SKIN_DEFKAYOKOBANDIT_NAME", "stale");
            language.LoadStrings();

            Assert.Equal("Onikata Kayoko", language.GetString("JALLANOR_SKIN_DEFKAYOKOBANDIT_NAME"));
        }

        [Fact]
        public void VoiceVolume_ReadsSavedValuePushesItScaledAndRegistersSlider()
        {
            Host.LoadPlugin("[Sound]\nKayoko Voice Volume = 1.5\n");

            RoR2Application.onLoadFinished();
            Assert.Equal(75, AkSoundEngine.rtpcValues["KayokoBanditVoiceVolume"]);

            // This assumes the plugin's slider is the last option registered.
            var slider = (StepSliderOption)ModSettingsManager.options.Last();
            Assert.Same(Options.kayokoVoiceVolume, slider.configEntry);
            Assert.Equal((0f, 2f, 0.01f), (slider.config.min, slider.config.max, slider.config.increment));
            Assert.Equal("Config options relating to the Kayoko Bandit skin mod.", ModSettingsManager.modDescription);
            Assert.Equal("DefKayokoBanditIcon", ModSettingsManager.modIcon.name);

            // Changing the entry sends the new value to the sound engine at once and saves it to
            // the plugin's config file.
            slider.configEntry.Value = 0.4f;
            Assert.Equal(20, AkSoundEngine.rtpcValues["KayokoBanditVoiceVolume"]);
            Assert.Contains("Kayoko Voice Volume = 0.4", File.ReadAllText(Path.Combine(Paths.ConfigPath, "com.Jallanor.KayokoBandit.cfg")));
        }
    }
}
