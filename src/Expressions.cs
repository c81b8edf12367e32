/*
 * Drives facial blend-shape expressions on the Bandit2BodyMesh renderer. Init fills an EventSub
 * with one blink animation and two conditional idle expressions, turns animations on, and
 * subscribes handlers to damage, death, shrine failure, level-up, Mithrix defeat, holdout-zone
 * charge and item pickup. Each handler plays a small set of blend-shape animations through the
 * body's ExpressionController, and the idle entries use InCombat and LowHealth as predicates
 * evaluated against that controller. Outside the blink, the first integer argument groups shapes
 * consistently: 0 for eye, blink and wink shapes, 1 for brow shapes, 2 for mouth shapes.
 */
using MwSkinAdditions;
using RoR2;
using UnityEngine;

namespace KayokoBandit
{
    public static class Expressions
    {
        public static void Init(EventSub eventSub)
        {
            // The blink is the only animation here whose first integer is -1; every idle and event
            // animation uses 0, 1 or 2.
            eventSub.options.blinkAnimations = new BlendShapeAnimation[]
            {
                new BlinkBlendShapeAnimation("Bandit2BodyMesh", "LowBlink", -1, 0, 0.1f, 0f, 0.1f, false),
            };
            // Both idle entries pass a predicate over the ExpressionController plus true, and
            // their sixth argument is Mathf.Infinity, whereas most event animations use 0.3f, 0.8f
            // or 1.2f there.
            eventSub.options.conditionalIdleAnimations = new IdleAnimation[]
            {
                new IdleAnimation
                (
                    new BlendShapeAnimation[]
                    {
                        new BlendShapeAnimation("Bandit2BodyMesh", "EyesAngry", 0, -1, 0.3f, Mathf.Infinity, 0.3f, false),
                        new BlendShapeAnimation("Bandit2BodyMesh", "BrowsLower", 1, -2, 0.3f, Mathf.Infinity, 0.3f, false),
                        new BlendShapeAnimation("Bandit2BodyMesh", "MouthFrown", 2, -2, 0.3f, Mathf.Infinity, 0.3f, false),
                    },
                    InCombat,
                    true
                ),
                new IdleAnimation
                (
                    new BlendShapeAnimation[]
                    {
                        new BlendShapeAnimation("Bandit2BodyMesh", "LeftHighWink", 0, -1, 0.3f, Mathf.Infinity, 0.3f, true),
                        new BlendShapeAnimation("Bandit2BodyMesh", "BrowsSad", 1, -1, 0.3f, Mathf.Infinity, 0.3f, false),
                    },
                    LowHealth,
                    true
                ),
            };
            eventSub.options.useAnimations = true;



            // Expressions
            eventSub.TakeDamage += ExpressionOnHit;
            eventSub.Death += ExpressionOnDeath;
            eventSub.ShrineFailure += ExpressionOnShrineFailure;
            // LevelUp, MithrixDefeat and HoldoutZoneCharged share one handler because all three
            // deliver only the body GameObject and get the same smiling expression.
            eventSub.LevelUp          += ExpressionOnHoldoutOnLevelOnMithrix;
            eventSub.MithrixDefeat    += ExpressionOnHoldoutOnLevelOnMithrix;
            eventSub.HoldoutZoneCharged += ExpressionOnHoldoutOnLevelOnMithrix;
            eventSub.GetItem += ExpressionOnItem;
        }

        /// <summary>
        /// Each handler does nothing when the body has no ExpressionController, so events from
        /// bodies lacking that component are ignored without error.
        /// </summary>
        private static void ExpressionOnHit(GameObject body, DamageReport damageReport)
        {
            if (body.TryGetComponent<ExpressionController>(out var component))
            {
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "HighBlink", 0, 0, 0.05f, 0.3f, 0.2f, true));
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "BrowsAngry", 1, 0, 0.05f, 0.3f, 0.2f, false));
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "MouthO", 2, 0, 0.05f, 0.3f, 0.2f, false));
            }
        }

        private static void ExpressionOnShrineFailure(GameObject body)
        {
            if (body.TryGetComponent<ExpressionController>(out var component))
            {
                // EyesTeardrops uses 0f for its fifth and seventh arguments and 1.2f for its
                // sixth, while the brow and mouth shapes in this handler use 0.2f, 0.8f and 0.2f.
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "EyesTeardrops", 0, 0, 0f, 1.2f, 0f, false));
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "BrowsLower", 1, 0, 0.2f, 0.8f, 0.2f, false));
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "MouthBleh", 2, 0, 0.2f, 0.8f, 0.2f, false));
            }
        }

        private static void ExpressionOnHoldoutOnLevelOnMithrix(GameObject body)
        {
            if (body.TryGetComponent<ExpressionController>(out var component))
            {
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "EyesHighBlink", 0, 0, 0.2f, 0.8f, 0.2f, true));
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "MouthSmile", 2, 0, 0.2f, 0.8f, 0.2f, false));
            }
        }
        
        private static void ExpressionOnItem(GameObject body, ItemIndex itemIndex)
        {
            if (body.TryGetComponent<ExpressionController>(out var component))
            {
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "BrowsSlightRaise", 1, 0, 0.2f, 0.8f, 0.2f, false));
                // The shape name "Mouth:P" is passed verbatim, colon included.
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "Mouth:P", 2, 0, 0.2f, 0.8f, 0.2f, false));
            }
        }
        
        private static void ExpressionOnDeath(GameObject body)
        {
            if (body.TryGetComponent<ExpressionController>(out var component))
            {
                // Only the death animations use 2 as the second integer and, among event handlers,
                // Mathf.Infinity as the sixth argument; the other handlers use 0 and finite
                // values.
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "EyesBewildered", 0, 2, 0f, Mathf.Infinity, 0.2f, true));
                component.TryPlayAnimation(new BlendShapeAnimation("Bandit2BodyMesh", "MouthBleh", 2, 2, 0.2f, Mathf.Infinity, 0.2f, false));
            }
        }

        private static bool InCombat(ExpressionController expressionController)
        {
            CharacterBody body = expressionController.characterBody;
            // Unity's implicit bool on the body is false for both null and destroyed objects, so a
            // missing body counts as not in combat.
            return body && !body.outOfCombat;
        }

        private static bool LowHealth(ExpressionController expressionController)
        {
            CharacterBody body = expressionController.characterBody;
            // The threshold is inclusive: a combinedHealthFraction of 0.25 enables the low-health
            // idle while 0.26 does not, and a missing body or health component yields false.
            return body && body.healthComponent && body.healthComponent.combinedHealthFraction <= 0.25f;
        }
    }
}
