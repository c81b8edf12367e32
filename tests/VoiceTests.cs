/*
 * Tests of the skin's voice lines. Posted records which sound events an action posts and checks
 * that each one is posted on the expected object. Game events raised through EventSub must play
 * lines only on the skinned body, and the tests check the heal threshold, the cooldown shared by a
 * group of events, that the same line never plays twice in a row, and how far apart lobby lines
 * are spaced.
 */
using System;
using System.Linq;
using MwSkinAdditions;
using RoR2;
using UnityEngine;
using Xunit;

namespace KayokoBandit.Tests
{
    public class VoiceTests
    {
        /// <summary>The sound events that action posts, each checked to be posted on gameObject.</summary>
        static string[] Posted(GameObject gameObject, Action action)
        {
            // Events posted earlier are counted so that only the ones this action posts are
            // returned.
            var start = AkSoundEngine.postedEvents.Count;
            action();
            var posted = AkSoundEngine.postedEvents.Skip(start).ToArray();
            Assert.All(posted, p => Assert.Same(gameObject, p.gameObject));
            return posted.Select(p => p.eventName).ToArray();
        }

        [Fact]
        public void GameEvent_PostsALineOfItsSetOnTheSkinnedBodyOnly()
        {
            var body = Host.SpawnSkinnedBandit(out var bandit);
            var other = UnityEngine.Object.Instantiate(bandit.bodyPrefab);
            // A body with the default skin applied must post nothing, even for an event that
            // voices the skinned body.
            other.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().ApplySkin(0);

            Assert.Empty(Posted(other, () => EventSub.Raise("TakeDamage", other, new DamageReport())));
            var line = Assert.Single(Posted(body, () => EventSub.Raise("DefeatBossGroup", body)));
            Assert.Contains(line, VoiceLines.defeatBossGroup.voiceLines.Select(l => l.eventName));
        }

        [Fact]
        public void VoiceRules_HealThresholdGroupCooldownUniqueLinesAndLobbySpacing()
        {
            var body = Host.SpawnSkinnedBandit(out var bandit);
            var quarter = body.GetComponent<HealthComponent>().fullHealth * 0.25f;

            // A heal of exactly a quarter of full health posts nothing. One point more posts a
            // BlockHeal line, so the threshold is strictly above 25%.
            Assert.Empty(Posted(body, () => EventSub.Raise("Heal", body, quarter)));
            Assert.StartsWith("Play_KayokoBandit_BlockHeal_", Assert.Single(Posted(body, () => EventSub.Raise("Heal", body, quarter + 1))));

            // TeleporterStart and DefeatBossGroup share a group; Death is in another.
            Assert.Single(Posted(body, () => EventSub.Raise("TeleporterStart", body)));
            Assert.Empty(Posted(body, () => EventSub.Raise("DefeatBossGroup", body)));
            Assert.Single(Posted(body, () => EventSub.Raise("Death", body)));
            string lastLine = null;
            for (var i = 0; i < 10; i++)
            {
                // Each 20 s frame outlasts the group cooldown. Every line must differ from the one
                // before it.
                EngineStandIn.RunFrame(20);
                var line = Assert.Single(Posted(body, () => EventSub.Raise("DefeatBossGroup", body)));
                Assert.NotEqual(lastLine, line);
                lastLine = line;
            }

            // Lobby lines are spaced by the line's approxDuration (2.8 s to 3.9 s) plus 0.5 s.
            var display = UnityEngine.Object.Instantiate(bandit.displayPrefab).GetComponentInChildren<ModelSkinController>();
            EngineStandIn.RunFrame(5);
            Assert.Single(Posted(display.gameObject, () => display.ApplySkin(1)));
            // 3.2 s after a line is shorter than the smallest spacing, 2.8 + 0.5 = 3.3 s, so
            // nothing plays. The extra 1.3 s makes 4.5 s, longer than the largest spacing of 3.9 +
            // 0.5 = 4.4 s, so a line plays again.
            EngineStandIn.RunFrame(3.2f);
            Assert.Empty(Posted(display.gameObject, () => display.ApplySkin(1)));
            EngineStandIn.RunFrame(1.3f);
            Assert.Single(Posted(display.gameObject, () => display.ApplySkin(1)));
        }
    }
}
