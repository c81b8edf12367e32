/*
 * Binds the voice-volume config entry, mirrors its value into a Wwise RTPC on every change and
 * once after game load, and registers a slider with Risk Of Options when that plugin is loaded.
 */
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using MwSkinAdditions;
using R2API;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace KayokoBandit
{
    public class Options
    {
        // Referance to this skin's assetbundle to load riskofoptions assets
        public static AssetBundle assetBundle;



        // Used to check if RiskOfOptions is loaded
        private static bool? _rooEnabled;
        /// <summary>
        /// Looks up the BepInEx chainloader on first read and caches the answer in the nullable
        /// backing field, so later reads skip the dictionary check.
        /// </summary>
        public static bool rooEnabled
        {
            get
            {
                if (_rooEnabled == null)
                {
                    _rooEnabled = Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions");
                }
                return (bool)_rooEnabled;
            }
        }



        public static ConfigEntry<float> kayokoVoiceVolume { get; set; }
        /// <summary>
        /// Scales the config value by 50 for the RTPC, so the default 1 sends 50 and the slider
        /// range 0 to 2 maps to 0 to 100.
        /// </summary>
        static void KayokoVoiceVolumeSettingChanged() => AkSoundEngine.SetRTPCValue("KayokoBanditVoiceVolume", kayokoVoiceVolume.Value * 50);



        /// <summary>
        /// Order matters: assetBundle and kayokoVoiceVolume are set before RoOInit, which reads
        /// both, and KayokoBanditPlugin.Instance must already be non-null for Config.Bind.
        /// </summary>
        public static void Init(AssetBundle assetBundle)
        {
            Options.assetBundle = assetBundle;


            kayokoVoiceVolume = KayokoBanditPlugin.Instance.Config.Bind("Sound", "Kayoko Voice Volume", 1f, "How loud Kayoko's voice is relative to other sound effects.");
            kayokoVoiceVolume.SettingChanged += (sender, args) => KayokoVoiceVolumeSettingChanged(); 


            if (rooEnabled)
            {
                RoOInit();
            }


            RoR2Application.onLoadFinished += OnLoadFinished;
        }

        /// <summary>
        /// SettingChanged fires only when the value changes, so this pushes the stored value to the
        /// sound engine once after loading.
        /// </summary>
        public static void OnLoadFinished()
        {
            KayokoVoiceVolumeSettingChanged();
        }

        // RoO
        static void RoOInit()
        {
            ModSettingsManager.AddOption(new StepSliderOption(kayokoVoiceVolume, new StepSliderConfig() { min = 0, max = 2, increment = 0.01f}));

            ModSettingsManager.SetModDescription("Config options relating to the Kayoko Bandit skin mod.");
            ModSettingsManager.SetModIcon(assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\KayokoBandit\\Icons\\DefKayokoBanditIcon.png"));
        }
    }
}
