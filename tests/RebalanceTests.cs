/*
 * Checks that waking ObjectDB rewrites the Dyrnwyn sword's shared item data, including the fire
 * nova secondary attack, from the plugin's config values. It also checks that a Jotunn server
 * config sync applies those values again, that a missing sword, nova or effect prefab leaves the
 * data unchanged, and that turning the bloodstone bonus off clears the missing-health multipliers.
 * Each test that changes global config restores it in a finally block, so every test starts from
 * the same values.
 */
using InfernalDyrnwyn;
using Jotunn.Managers;
using Xunit;

public class RebalanceTests
{
    [Fact]
    public void ObjectDBAwakeRewritesTheSword()
    {
        var shared = Host.Shared(Host.Wake());
        var (damage, perLevel, nova) = (shared.m_damages, shared.m_damagesPerLevel, shared.m_secondaryAttack);
        Assert.Equal((125f, 40f, 12f, 5f, 5f, 5f), (damage.m_slash, damage.m_fire, damage.m_spirit, perLevel.m_slash, perLevel.m_fire, perLevel.m_spirit));
        Assert.Equal((0.002f, 0.002f), (shared.m_attack.m_damageMultiplierPerMissingHP, nova.m_damageMultiplierPerMissingHP));
        Assert.Equal(
            (Attack.AttackType.Projectile, "staff_trollsummon", 30f, 4f, 6f, 2f, 3f, 360f, "Hips"),
            (nova.m_attackType, nova.m_attackAnimation, nova.m_attackStamina, nova.m_forceMultiplier, nova.m_staggerMultiplier, nova.m_damageMultiplier, nova.m_attackRange, nova.m_attackAngle, nova.m_attackOriginJoint));
        Assert.Same(ZNetScene.instance!.GetPrefab("skeleton_firenova_aoe"), nova.m_attackProjectile);
        var effect = Assert.Single(nova.m_startEffect.m_effectPrefabs);
        Assert.Equal((ZNetScene.instance.GetPrefab("fx_fireskeleton_nova"), true, true), (effect.m_prefab, effect.m_enabled, effect.m_attach));
    }

    [Fact]
    public void ServerSyncRewritesTheSwordAgain()
    {
        var shared = Host.Shared(Host.Wake());
        try
        {
            // The config arrives as ini-style lines, and its Damage Radius value shows up as the
            // secondary attack's range.
            var log = Host.Capture(() => SynchronizationManager.ApplyServerConfig(new[] { "[Fire Nova]", "Damage Radius = 6", "[Damage]", "Slash Damage = 150" }));
            Assert.Contains("Applied Infernal Dyrnwyn settings after Jotunn config synchronization.", log);
            Assert.Equal((150f, 6f), (shared.m_damages.m_slash, shared.m_secondaryAttack.m_attackRange));
        }
        finally
        {
            // Puts back the defaults (radius 3, slash 125) so later tests see the same sword.
            SynchronizationManager.ApplyServerConfig(new[] { "[Fire Nova]", "Damage Radius = 3", "[Damage]", "Slash Damage = 125" });
        }
    }

    [Theory]
    [InlineData("SwordDyrnwyn")]
    [InlineData("skeleton_firenova_aoe")]
    [InlineData("fx_fireskeleton_nova")]
    public void AMissingPrefabLeavesTheSwordAsItWas(string missing)
    {
        var shared = Host.Shared(Host.Wake());
        // The prefab is removed from both ObjectDB and ZNetScene, so the lookup fails whichever
        // registry it uses.
        ObjectDB.instance!.m_items.RemoveAll(prefab => prefab.name == missing);
        ZNetScene.instance!.m_prefabs.RemoveAll(prefab => prefab.name == missing);
        // A slash of 1 would show if the rewrite still ran, so slash staying at 125 proves it was
        // skipped.
        Plugin.SlashDamage.Value = 1f;
        try
        {
            ObjectDB.instance.Awake();
        }
        finally
        {
            Plugin.SlashDamage.Value = 125f;
        }

        Assert.Equal(125f, shared.m_damages.m_slash);
    }

    [Fact]
    public void BloodstoneOffGivesNoMissingHealthBonusOnEitherAttack()
    {
        var shared = Host.Shared(Host.Wake());
        // Awake is run again with the bonus off so its effect on both attacks is visible.
        Plugin.BloodstoneBonusEnabled.Value = false;
        try
        {
            ObjectDB.instance!.Awake();
        }
        finally
        {
            Plugin.BloodstoneBonusEnabled.Value = true;
        }

        Assert.Equal((0f, 0f), (shared.m_attack.m_damageMultiplierPerMissingHP, shared.m_secondaryAttack.m_damageMultiplierPerMissingHP));
    }
}
