/*
 * Each time one of Dyrnwyn's projectile-type attacks starts, clears the attack range and origin
 * joint that the rebalance patch assigned, so those values no longer apply once the attack is
 * running.
 */
using HarmonyLib;

namespace InfernalDyrnwyn
{
    [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
    internal static class DyrnwynNovaCenteringPatch
    {
        private static void Postfix(Attack __instance, ItemDrop.ItemData weapon)
        {
            if (weapon?.m_dropPrefab == null || weapon.m_dropPrefab.name != "SwordDyrnwyn" || __instance.m_attackType != Attack.AttackType.Projectile)
            {
                return;
            }

            __instance.m_attackRange = 0f;
            __instance.m_attackOriginJoint = string.Empty;
        }
    }
}
