/*
 * Tags the Aoe created by Dyrnwyn's attack at setup so later patches can find it. It also attaches
 * the Aoe to the caster, swaps its initiate effect for the fireball staff explosion and applies
 * the configured radius. The setup prefix and postfix both filter on the item prefab name. The
 * marker component is what DyrnwynNovaInitiatePatch checks.
 */
using HarmonyLib;
using UnityEngine;

namespace InfernalDyrnwyn
{
    internal sealed class DyrnwynNovaAoeMarker : MonoBehaviour
    {
    }

    [HarmonyPatch(typeof(Aoe), nameof(Aoe.Setup))]
    internal static class DyrnwynNovaFollowingPatch
    {
        private const string ItemPrefabName = "SwordDyrnwyn";
        private const string FireballExplosionPrefabName = "fx_fireball_staff_explosion";

        private static void Prefix(Aoe __instance, ItemDrop.ItemData item)
        {
            if (__instance == null || item?.m_dropPrefab == null || item.m_dropPrefab.name != ItemPrefabName)
            {
                return;
            }

            __instance.m_attachToCaster = true;
            // Checking first keeps a single marker if Setup runs again on the same object.
            if (__instance.GetComponent<DyrnwynNovaAoeMarker>() == null)
            {
                __instance.gameObject.AddComponent<DyrnwynNovaAoeMarker>();
            }

            var fireExplosion = ZNetScene.instance?.GetPrefab(FireballExplosionPrefabName);
            if (fireExplosion != null)
            {
                // The initiate effect is replaced only when the scene holds the explosion prefab;
                // otherwise the existing one stays.
                __instance.m_initiateEffect = new EffectList
                {
                    m_effectPrefabs = new[]
                    {
                        new EffectList.EffectData
                        {
                            m_prefab = fireExplosion,
                            m_enabled = true,
                        },
                    },
                };
            }
        }

        private static void Postfix(Aoe __instance, ItemDrop.ItemData item)
        {
            if (__instance == null || item?.m_dropPrefab == null || item.m_dropPrefab.name != ItemPrefabName)
            {
                return;
            }

            // Assigned after Setup returns, so the configured radius is the value that stands.
            __instance.m_radius = Plugin.NovaDamageRadius.Value;
        }
    }
}
