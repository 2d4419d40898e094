/*
 * Marks which attack is Dyrnwyn's Fire Nova while Attack.Update runs, and scales the nova visual
 * made by that attack's start effect to match the configured damage radius. The Update prefix
 * saves the previous marker and sets a thread-static marker when the attack matches. The postfix
 * then restores the saved value. The EffectList.Create postfix reads that marker and acts only
 * when the list being created is the marked attack's start effect.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace InfernalDyrnwyn
{
    [HarmonyPatch(typeof(Attack), nameof(Attack.Update))]
    internal static class DyrnwynNovaAttackUpdatePatch
    {
        private const string NovaAttackPrefabName = "skeleton_firenova_aoe";
        private const string NovaVisualPrefabName = "fx_fireskeleton_nova";

        [ThreadStatic]
        internal static Attack? ActiveNovaAttack;

        private static void Prefix(Attack __instance, out Attack? __state)
        {
            // Restoring this saved value in Postfix lets a nested Update leave an outer call's
            // marker intact.
            __state = ActiveNovaAttack;

            if (IsDyrnwynNova(__instance))
            {
                ActiveNovaAttack = __instance;
            }
        }

        private static void Postfix(Attack __instance, Attack? __state)
        {
            ActiveNovaAttack = __state;
        }

        private static bool IsDyrnwynNova(Attack? attack)
        {
            // A match needs both the projectile prefab name and a start effect holding the nova
            // visual, which is the pair the rebalance patch assigns.
            if (attack?.m_attackProjectile == null || attack.m_attackProjectile.name != NovaAttackPrefabName || attack.m_startEffect?.m_effectPrefabs == null)
            {
                return false;
            }

            foreach (var effect in attack.m_startEffect.m_effectPrefabs)
            {
                if (effect?.m_prefab != null && effect.m_prefab.name == NovaVisualPrefabName)
                {
                    return true;
                }
            }

            return false;
        }
    }

    [HarmonyPatch(typeof(EffectList), nameof(EffectList.Create))]
    internal static class DyrnwynNovaVisualScalePatch
    {
        private const float BaseNovaRadius = 3f;
        private const float BaseNovaVisualScale = 1.2f;
        private const string NovaVisualPrefabName = "fx_fireskeleton_nova";

        private static void Postfix(EffectList __instance, GameObject[]? __result)
        {
            var attack = DyrnwynNovaAttackUpdatePatch.ActiveNovaAttack;
            if (attack == null || __instance != attack.m_startEffect || __result == null)
            {
                return;
            }

            foreach (var effect in __result)
            {
                // StartsWith lets names that carry a suffix, such as Unity's "(Clone)", still
                // match.
                if (effect != null && effect.name.StartsWith(NovaVisualPrefabName))
                {
                    // With a 6 m radius the ratio is 6 / 3 = 2, so the scale is multiplied by 1.2
                    // × 2 = 2.4. At the default 3 m it is 1.2.
                    float novaRadiusScale = Plugin.NovaDamageRadius.Value / BaseNovaRadius;
                    effect.transform.localScale *= BaseNovaVisualScale * novaRadiusScale;
                }
            }
        }
    }
}
