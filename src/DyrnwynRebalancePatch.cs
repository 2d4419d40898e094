/*
 * Rewrites Dyrnwyn's item data from the current config: base and per-quality damage, the
 * missing-health bonus, and a secondary attack turned into a 360° projectile Fire Nova. The nova
 * uses the skeleton nova prefab and an attached nova visual. It runs after ObjectDB.Awake and
 * again from Plugin when Jotunn synchronises config. It does nothing until the object database,
 * the scene and all three prefabs are available.
 */
using HarmonyLib;

namespace InfernalDyrnwyn
{
    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
    internal static class DyrnwynRebalancePatch
    {
        private const string ItemPrefabName = "SwordDyrnwyn";
        private const string NovaAttackPrefabName = "skeleton_firenova_aoe";
        private const string NovaVisualPrefabName = "fx_fireskeleton_nova";

        /// <summary>
        /// 0.002 per missing health point is the 0.2% the config describes; 50 missing points gives
        /// 0.1.
        /// </summary>
        private const float MissingHealthDamageMultiplier = 0.002f;

        private static void Postfix()
        {
            ApplyCurrentSettings();
        }

        internal static void ApplyCurrentSettings()
        {
            if (ObjectDB.instance == null || ZNetScene.instance == null)
            {
                return;
            }

            var itemPrefab = ObjectDB.instance.GetItemPrefab(ItemPrefabName);
            var itemDrop = itemPrefab?.GetComponent<ItemDrop>();
            var novaAttackPrefab = ZNetScene.instance.GetPrefab(NovaAttackPrefabName);
            var novaVisualPrefab = ZNetScene.instance.GetPrefab(NovaVisualPrefabName);
            if (itemDrop == null || novaAttackPrefab == null || novaVisualPrefab == null)
            {
                return;
            }

            var shared = itemDrop.m_itemData.m_shared;

            shared.m_damages.m_slash = Plugin.SlashDamage.Value;
            shared.m_damages.m_fire = Plugin.FireDamage.Value;
            shared.m_damages.m_spirit = Plugin.SpiritDamage.Value;
            shared.m_damagesPerLevel.m_slash = Plugin.SlashDamagePerLevel.Value;
            shared.m_damagesPerLevel.m_fire = Plugin.FireDamagePerLevel.Value;
            shared.m_damagesPerLevel.m_spirit = Plugin.SpiritDamagePerLevel.Value;
            // The bonus is set on both the primary and the secondary attack, and a value of zero
            // turns it off.
            shared.m_attack.m_damageMultiplierPerMissingHP = Plugin.BloodstoneBonusEnabled.Value ? MissingHealthDamageMultiplier : 0f;

            var novaAttack = shared.m_secondaryAttack;
            novaAttack.m_attackType = Attack.AttackType.Projectile;
            novaAttack.m_attackAnimation = "staff_trollsummon";
            novaAttack.m_attackStamina = Plugin.NovaStaminaCost.Value;
            novaAttack.m_forceMultiplier = 4f;
            novaAttack.m_staggerMultiplier = 6f;
            novaAttack.m_damageMultiplier = Plugin.NovaDamageMultiplier.Value;
            novaAttack.m_damageMultiplierPerMissingHP = Plugin.BloodstoneBonusEnabled.Value ? MissingHealthDamageMultiplier : 0f;
            // DyrnwynNovaCenteringPatch zeroes this range and clears the origin joint when the
            // attack starts.
            novaAttack.m_attackRange = Plugin.NovaDamageRadius.Value;
            novaAttack.m_attackAngle = 360f;
            novaAttack.m_attackOriginJoint = "Hips";

            novaAttack.m_attackProjectile = novaAttackPrefab;
            // A new list is built on each call, so reapplying settings replaces the start effect
            // rather than appending to it. Its single attached visual, together with the
            // projectile name, is what DyrnwynNovaAttackUpdatePatch matches.
            novaAttack.m_startEffect = new EffectList
            {
                m_effectPrefabs = new[]
                {
                    new EffectList.EffectData
                    {
                        m_prefab = novaVisualPrefab,
                        m_enabled = true,
                        m_attach = true,
                    },
                },
            };
        }
    }
}
