/*
 * Before the game updates environmental status effects, treats the local player as standing next
 * to a fire at their own position. This happens only while Dyrnwyn is the current weapon and the
 * warmth setting is on.
 */
using HarmonyLib;

namespace InfernalDyrnwyn
{
    [HarmonyPatch(typeof(Player), nameof(Player.UpdateEnvStatusEffects))]
    internal static class DyrnwynWarmthPatch
    {
        private const string ItemPrefabName = "SwordDyrnwyn";

        private static void Prefix(Player __instance)
        {
            if (__instance != Player.m_localPlayer || !Plugin.WarmthWhileWielded.Value)
            {
                return;
            }

            var weapon = __instance.GetCurrentWeapon();
            if (weapon?.m_dropPrefab != null && weapon.m_dropPrefab.name == ItemPrefabName)
            {
                __instance.OnNearFire(__instance.transform.position);
            }
        }
    }
}
