using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using KayokoBandit;
using RoR2;
using UnityEngine;
using Xunit;

// The plugin keeps static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KayokoBandit.Tests
{
    /// <summary>The host's part that every test shares: loading the plugin as the example does.</summary>
    static class Host
    {
        /// <summary>
        /// Loads the plugin with RiskOfOptions installed and its config in a fresh folder. The game
        /// loads the plugin once; a test loads it again, so the skins array it hands on starts empty.
        /// </summary>
        public static KayokoBanditPlugin LoadPlugin(string savedConfig = "")
        {
            Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "com.Jallanor.KayokoBandit.cfg"), savedConfig);
            Chainloader.PluginInfos["com.rune580.riskofoptions"] = new PluginInfo();
            RoR2Application.onLoadFinished = null;
            BodyCatalog.availability = new ResourceAvailability();
            skinsField.SetValue(null, new SkinDef[2]);
            return Chainloader.LoadPlugin<KayokoBanditPlugin>();
        }

        /// <summary>Loads the plugin, makes Bandit's content available and spawns a Bandit2Body; returns its model.</summary>
        public static Transform SpawnBandit(out SurvivorDef bandit)
        {
            LoadPlugin();
            bandit = BanditContent.Build();
            BanditContent.HandToCatalog(bandit);
            return UnityEngine.Object.Instantiate(bandit.bodyPrefab).GetComponent<ModelLocator>().modelTransform;
        }

        /// <summary>Spawns a Bandit2Body as SpawnBandit does and applies the new skin to its model; returns the body.</summary>
        public static GameObject SpawnSkinnedBandit(out SurvivorDef bandit)
        {
            var model = SpawnBandit(out bandit);
            model.GetComponent<ModelSkinController>().ApplySkin(1);
            return model.parent.gameObject;
        }

        static readonly FieldInfo skinsField = typeof(KayokoBanditPlugin).GetField("skins", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The plugin's skins slots: 0 the body skin, 1 the display skin.</summary>
        public static SkinDef[] Slots => (SkinDef[])skinsField.GetValue(null);

        /// <summary>What action prints, the plugin's log among it.</summary>
        public static string CaptureOutput(Action action)
        {
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return output.ToString();
        }
    }
}
