// Stand-in for the RiskOfOptions mod (RiskOfOptions, .Options, .OptionConfigs): the options, the
// mod description and icon are kept where the host (the game's settings screen) can read them.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static readonly List<BaseOption> options = new List<BaseOption>();
        public static string modDescription;
        public static Sprite modIcon;

        public static void AddOption(BaseOption option) => options.Add(option);
        public static void SetModDescription(string description) => modDescription = description;
        public static void SetModIcon(Sprite iconSprite) => modIcon = iconSprite;
    }
}

namespace RiskOfOptions.Options
{
    public abstract class BaseOption { }

    public class StepSliderOption : BaseOption
    {
        public readonly ConfigEntry<float> configEntry;
        public readonly StepSliderConfig config;

        public StepSliderOption(ConfigEntry<float> configEntry, StepSliderConfig config)
        {
            this.configEntry = configEntry;
            this.config = config;
        }
    }
}

namespace RiskOfOptions.OptionConfigs
{
    public class StepSliderConfig
    {
        public float min;
        public float max;
        public float increment;
    }
}
