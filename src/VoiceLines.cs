/*
 * Defines sets of voice clips and connects them to game events. Each static VoiceArray lists sound
 * event names. Init places every array in exactly one VoiceGroup inside
 * eventSub.options.voiceGroups, then subscribes one handler per event. Most handlers find a
 * VoiceController on the body and ask it for a random line from the matching set through
 * TryPlayRandomUniqueSoundServer, while death, leavePod and mithrixDefeat go through
 * TryPlayRandomSoundServer. The lobby skin handler alone keeps its own static timer,
 * nextLobbyLineTime, and plays through the static VoiceController.PlaySound.
 */
using MwSkinAdditions;
using RoR2;
using UnityEngine;

namespace KayokoBandit
{
    /// <summary>
    /// Every set is a public, mutable static field. Handlers read the field when they run, so
    /// replacing one after Init changes what they play but not the array already stored in
    /// voiceGroups.
    /// </summary>
    public static class VoiceLines
    {
        /// <summary>
        /// Played by both the BearDamageBlock and Heal handlers, so blocked hits and large heals
        /// draw from the same three clips and sit in one voice group.
        /// </summary>
        public static VoiceArray blockOrHeal = new(
            new VoiceInfo(
                "Play_KayokoBandit_BlockHeal_1",
                1.100f),
            new VoiceInfo(
                "Play_KayokoBandit_BlockHeal_2",
                1.500f),
            new VoiceInfo(
                "Play_KayokoBandit_BlockHeal_3",
                1.000f)
            );
        /// <summary>
        /// Grouped in Init with useSecondary, useUtility and useSpecial, so these four sets share a
        /// single VoiceGroup.
        /// </summary>
        public static VoiceArray damage = new(
            new VoiceInfo(
                "Play_KayokoBandit_Damage_1",
                1.200f),
            new VoiceInfo(
                "Play_KayokoBandit_Damage_2",
                0.900f),
            new VoiceInfo(
                "Play_KayokoBandit_Damage_3",
                0.600f)
            );
        /// <summary>
        /// Sits in the group built with both numbers 0, alongside leavePod, skinAppliedLobby,
        /// leaveSpawnTeleporterState and mithrixDefeat.
        /// </summary>
        public static VoiceArray death = new(
            new VoiceInfo(
                "Play_KayokoBandit_Death_1",
                2.800f),
            new VoiceInfo(
                "Play_KayokoBandit_Death_2",
                4.400f)
            );
        /// <summary>
        /// Shares a VoiceGroup with teleporterStart, teleporterEnd, holdoutZoneCharged and
        /// leaveStage.
        /// </summary>
        public static VoiceArray defeatBossGroup = new(
            new VoiceInfo(
                "Play_KayokoBandit_DefeatBossGroup_1",
                1.900f),
            new VoiceInfo(
                "Play_KayokoBandit_DefeatBossGroup_2",
                1.800f),
            new VoiceInfo(
                "Play_KayokoBandit_DefeatBossGroup_3",
                2.600f)
            );
        /// <summary>
        /// Its handler ignores the item argument, so every pickup draws from these three clips
        /// alike.
        /// </summary>
        public static VoiceArray getItem = new(
            new VoiceInfo(
                "Play_KayokoBandit_GetItem_1",
                1.600f),
            new VoiceInfo(
                "Play_KayokoBandit_GetItem_2",
                1.500f),
            new VoiceInfo(
                "Play_KayokoBandit_GetItem_3",
                4.600f)
            );
        /// <summary>
        /// Played when the HoldoutZoneCharged event fires, grouped with the teleporter and stage
        /// sets.
        /// </summary>
        public static VoiceArray holdoutZoneCharged = new(
            new VoiceInfo(
                "Play_KayokoBandit_HoldoutZoneCharged_1",
                2.300f),
            new VoiceInfo(
                "Play_KayokoBandit_HoldoutZoneCharged_2",
                4.200f),
            new VoiceInfo(
                "Play_KayokoBandit_HoldoutZoneCharged_3",
                2.000f)
            );
        /// <summary>
        /// The only set in the first VoiceGroup, played by the Idle handler.
        /// </summary>
        public static VoiceArray idle = new(
            new VoiceInfo(
                "Play_KayokoBandit_Idle_1",
                6.200f),
            new VoiceInfo(
                "Play_KayokoBandit_Idle_2",
                2.800f),
            new VoiceInfo(
                "Play_KayokoBandit_Idle_3",
                2.400f)
            );
        /// <summary>
        /// Played through TryPlayRandomSoundServer rather than the Unique variant, as are death and
        /// mithrixDefeat.
        /// </summary>
        public static VoiceArray leavePod = new(
            new VoiceInfo(
                "Play_KayokoBandit_LeavePod_1",
                1.700f),
            new VoiceInfo(
                "Play_KayokoBandit_LeavePod_2",
                1.800f),
            new VoiceInfo(
                "Play_KayokoBandit_LeavePod_3",
                1.000f)
            );
        /// <summary>
        /// Grouped with death and leavePod rather than with the teleporter sets, despite its name.
        /// </summary>
        public static VoiceArray leaveSpawnTeleporterState = new(
            new VoiceInfo(
                "Play_KayokoBandit_LeaveSpawnTeleporterState_1",
                3.500f),
            new VoiceInfo(
                "Play_KayokoBandit_LeaveSpawnTeleporterState_2",
                3.700f),
            new VoiceInfo(
                "Play_KayokoBandit_LeaveSpawnTeleporterState_3",
                4.300f)
            );
        /// <summary>
        /// The last set in the teleporter and stage group built in Init.
        /// </summary>
        public static VoiceArray leaveStage = new(
            new VoiceInfo(
                "Play_KayokoBandit_LeaveStage_1",
                5.200f),
            new VoiceInfo(
                "Play_KayokoBandit_LeaveStage_2",
                4.400f),
            new VoiceInfo(
                "Play_KayokoBandit_LeaveStage_3",
                5.500f)
            );
        /// <summary>
        /// Holds four clips, as does useUtility, while every other set here holds two or three.
        /// </summary>
        public static VoiceArray levelUp = new(
            new VoiceInfo(
                "Play_KayokoBandit_LevelUp_1",
                3.900f),
            new VoiceInfo(
                "Play_KayokoBandit_LevelUp_2",
                1.900f),
            new VoiceInfo(
                "Play_KayokoBandit_LevelUp_3",
                5.100f),
            new VoiceInfo(
                "Play_KayokoBandit_LevelUp_4",
                6.200f)
            );
        /// <summary>
        /// Never handed to a controller instance. The SkinAppliedLobby handler picks from its
        /// voiceLines directly and gates playback with nextLobbyLineTime.
        /// </summary>
        public static VoiceArray skinAppliedLobby = new(
            new VoiceInfo(
                "Play_KayokoBandit_SkinAppliedLobby_1",
                3.900f),
            new VoiceInfo(
                "Play_KayokoBandit_SkinAppliedLobby_2",
                2.800f),
            new VoiceInfo(
                "Play_KayokoBandit_SkinAppliedLobby_3",
                3.100f)
            );
        /// <summary>
        /// Played through TryPlayRandomSoundServer from the MithrixDefeat handler, and kept in the
        /// same group as death.
        /// </summary>
        public static VoiceArray mithrixDefeat = new(
            new VoiceInfo(
                "Play_KayokoBandit_MithrixDefeat_1",
                8.900f),
            new VoiceInfo(
                "Play_KayokoBandit_MithrixDefeat_2",
                1.700f),
            new VoiceInfo(
                "Play_KayokoBandit_MithrixDefeat_3",
                3.700f)
            );
        /// <summary>
        /// Grouped only with shrineSuccess, in the group built with 3 and 3.
        /// </summary>
        public static VoiceArray shrineFailure = new(
            new VoiceInfo(
                "Play_KayokoBandit_ShrineFailure_1",
                2.900f),
            new VoiceInfo(
                "Play_KayokoBandit_ShrineFailure_2",
                1.200f)
            );
        public static VoiceArray shrineSuccess = new(
            new VoiceInfo(
                "Play_KayokoBandit_ShrineSuccess_1",
                4.600f),
            new VoiceInfo(
                "Play_KayokoBandit_ShrineSuccess_2",
                5.200f)
            );
        /// <summary>
        /// Shares the teleporter group, so its playback is subject to that group's settings
        /// together with teleporterStart.
        /// </summary>
        public static VoiceArray teleporterEnd = new(
            new VoiceInfo(
                "Play_KayokoBandit_TeleporterEnd_1",
                1.700f),
            new VoiceInfo(
                "Play_KayokoBandit_TeleporterEnd_2",
                2.000f)
            );
        public static VoiceArray teleporterStart = new(
            new VoiceInfo(
                "Play_KayokoBandit_TeleporterStart_1",
                3.100f),
            new VoiceInfo(
                "Play_KayokoBandit_TeleporterStart_2",
                2.900f)
            );
        /// <summary>
        /// Alone in its VoiceGroup, the one built with 45 and 100.
        /// </summary>
        public static VoiceArray useEquipment = new(
            new VoiceInfo(
                "Play_KayokoBandit_UseEquipment_1",
                0.900f),
            new VoiceInfo(
                "Play_KayokoBandit_UseEquipment_2",
                1.800f)
            );
        /// <summary>
        /// Grouped with damage, useUtility and useSpecial, in the group built with 2 and 8.
        /// </summary>
        public static VoiceArray useSecondary = new(
            new VoiceInfo(
                "Play_KayokoBandit_UseSecondary_1",
                0.800f),
            new VoiceInfo(
                "Play_KayokoBandit_UseSecondary_2",
                0.500f),
            new VoiceInfo(
                "Play_KayokoBandit_UseSecondary_3",
                0.400f)
            );
        public static VoiceArray useSpecial = new(
            new VoiceInfo(
                "Play_KayokoBandit_UseSpecial_1",
                1.200f),
            new VoiceInfo(
                "Play_KayokoBandit_UseSpecial_2",
                1.100f)
            );
        /// <summary>
        /// The fourth entry makes this one of only two sets with four clips.
        /// </summary>
        public static VoiceArray useUtility = new(
            new VoiceInfo(
                "Play_KayokoBandit_UseUtility_1",
                1.800f),
            new VoiceInfo(
                "Play_KayokoBandit_UseUtility_2",
                1.500f),
            new VoiceInfo(
                "Play_KayokoBandit_UseUtility_3",
                1.000f),
            new VoiceInfo(
                "Play_KayokoBandit_UseUtility_4",
                5.000f)
            );

        /// <summary>
        /// The earliest Time.time at which another lobby skin line may start. Because it is static,
        /// one value is shared by every body, and starting at 0 lets the first line through once
        /// Time.time exceeds 0.
        /// </summary>
        static float nextLobbyLineTime = 0;
        /// <summary>
        /// Replaces voiceGroups outright and adds every handler with +=. Nothing here removes them,
        /// so each call adds another full set of subscriptions.
        /// </summary>
        public static void Init(EventSub eventSub)
        {
            // Each inner array lists the sets passed to one VoiceGroup, followed by two numbers
            // passed through unchanged. Every VoiceArray field above appears in exactly one group.
            eventSub.options.voiceGroups = new VoiceGroup[]
            {
                new VoiceGroup(new[] {idle}, 10, 20),
                new VoiceGroup(new[] {death, leavePod, skinAppliedLobby, leaveSpawnTeleporterState, mithrixDefeat}, 0, 0),
                new VoiceGroup(new[] {shrineFailure, shrineSuccess}, 3, 3),
                new VoiceGroup(new[] {blockOrHeal}, 10, 20),
                new VoiceGroup(new[] {getItem}, 15, 60),
                new VoiceGroup(new[] {levelUp}, 15, 30),
                new VoiceGroup(new[] {useEquipment}, 45, 100),
                new VoiceGroup(new[] {useSecondary, useUtility, useSpecial, damage}, 2, 8),
                new VoiceGroup(new[] {teleporterStart, defeatBossGroup, teleporterEnd, holdoutZoneCharged, leaveStage}, 5, 10),
            };

            // Each handler first tests body with its bool conversion and then fetches a
            // VoiceController, so bodies lacking one stay silent.
            eventSub.BearDamageBlock += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(blockOrHeal, body, 0.8f);
                }
            };

            eventSub.Heal += (body, amount) =>
            {
                // Only heals larger than a quarter of fullHealth speak, with the HealthComponent
                // read from the VoiceController's object. With fullHealth 200 a heal must exceed
                // 50, so a heal of exactly 50 stays silent.
                if (body && body.TryGetComponent(out VoiceController voiceController) && voiceController.TryGetComponent(out HealthComponent healthComponent) && amount > healthComponent.fullHealth * 0.25f)
                {
                    voiceController.TryPlayRandomUniqueSoundServer(blockOrHeal, body);
                }
            };

            eventSub.TakeDamage += (body, damage) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    // The lambda's own damage parameter hides the static field, so the field must
                    // be named here as VoiceLines.damage.
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.damage, body, 0.3f);
                }
            };

            eventSub.Death += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomSoundServer(VoiceLines.death, body);
                }
            };

            eventSub.DefeatBossGroup += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.defeatBossGroup, body);
                }
            };

            eventSub.GetItem += (body, _) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    // The discarded second argument means the chosen line depends only on the
                    // body.
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.getItem, body, 0.7f);
                }
            };

            eventSub.HoldoutZoneCharged += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.holdoutZoneCharged, body);
                }
            };

            eventSub.Idle += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.idle, body, 0.9f);
                }
            };

            eventSub.LeavePod += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomSoundServer(VoiceLines.leavePod, body);
                }
            };

            eventSub.LeaveSpawnTeleporterState += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(leaveSpawnTeleporterState, body, 0.8f);
                }
            };

            eventSub.LeaveStage += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(leaveStage, body);
                }
            };

            eventSub.LevelUp += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(levelUp, body, 0.65f);
                }
            };

            eventSub.SkinAppliedLobby += (body) =>
            {
                // A line starts only after the previous lobby line's window has passed and only
                // when body carries a VoiceController.
                if (Time.time > nextLobbyLineTime && body?.GetComponent<VoiceController>() is not null)
                {
                    // The result of RandomChoice is cast back to VoiceInfo so that its
                    // approxDuration can set the next window.
                    VoiceInfo randomLine = (VoiceInfo)MwUtils.RandomChoice(VoiceLines.skinAppliedLobby.voiceLines);
                    // Example: at Time.time 12.0, a pick with approxDuration 3.9 blocks lobby
                    // lines until just after 16.4, which covers the clip plus half a second.
                    nextLobbyLineTime = Time.time + randomLine.approxDuration + 0.5f;
                    // Playback goes through the static PlaySound with the line and the body, not
                    // through the controller found above.
                    VoiceController.PlaySound(randomLine, body);
                }
            };

            eventSub.MithrixDefeat += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomSoundServer(VoiceLines.mithrixDefeat, body);
                }
            };

            eventSub.ShrineFailure += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.shrineFailure, body, 0.7f);
                }
            };

            eventSub.ShrineSuccess += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.shrineSuccess, body, 0.7f);
                }
            };

            eventSub.TeleporterEnd += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.teleporterEnd, body);
                }
            };

            eventSub.TeleporterStart += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.teleporterStart, body);
                }
            };

            eventSub.UseEquipment += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.useEquipment, body, 0.85f);
                }
            };

            eventSub.UseSecondary += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    // Passes the same 0.3 third argument as the TakeDamage and UseUtility
                    // handlers, which draw from sets in the same group.
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.useSecondary, body, 0.3f);
                }
            };

            eventSub.UseSpecial += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.useSpecial, body, 0.4f);
                }
            };

            // Mirrors UseSecondary: a set from the shared group, called with 0.3 as the third
            // argument.
            eventSub.UseUtility += (body) =>
            {
                if (body && body.TryGetComponent(out VoiceController voiceController))
                {
                    voiceController.TryPlayRandomUniqueSoundServer(VoiceLines.useUtility, body, 0.3f);
                }
            };
        }
    }
}
