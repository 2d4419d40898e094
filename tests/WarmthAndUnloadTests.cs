/*
 * Checks that warmth goes only to the local wielder of the Dyrnwyn prefab, and only while the
 * warmth setting is on. It also checks that destroying the BepInEx object removes the patches and
 * the sync hook, and that loading again restores them.
 */
using InfernalDyrnwyn;
using Jotunn.Managers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class WarmthAndUnloadTests
{
    [Fact]
    public void OnlyTheLocalDyrnwynWielderIsWarmed()
    {
        var sword = Host.Wake();
        // After a second wielder is created, this first one is expected to get no warmth.
        var notLocal = Host.Wielder(sword);
        Assert.True(Warm(Host.Wielder(sword)));
        Assert.False(Warm(notLocal));
        // A wielder of another prefab, here SwordIron, must not be warmed.
        Assert.False(Warm(Host.Wielder(sword, new GameObject("SwordIron"))));
        Plugin.WarmthWhileWielded.Value = false;
        try
        {
            Assert.False(Warm(Host.Wielder(sword)));
        }
        finally
        {
            Plugin.WarmthWhileWielded.Value = true;
        }
    }

    [Fact]
    public void UnloadStopsThePatchesAndTheSyncAndALoadPatchesAgain()
    {
        try
        {
            Object.Destroy(Host.BepInEx);
            var sword = Host.Wake();
            var attack = Host.Shared(sword).m_secondaryAttack;
            attack.m_attackType = Attack.AttackType.Projectile;
            attack.Start(Host.Wielder(sword), new ItemDrop.ItemData { m_dropPrefab = sword });
            // Slash 0 and the unchanged range show that neither the rewrite nor the attack patch
            // ran.
            Assert.Equal((0f, 1.5f), (Host.Shared(sword).m_damages.m_slash, attack.m_attackRange));
            Assert.Empty(Host.Capture(() => SynchronizationManager.ApplyServerConfig(new string[0])));
        }
        finally
        {
            // Reloading in finally keeps the plugin active for the tests that follow.
            Host.Load();
        }

        Assert.Equal(125f, Host.Shared(Host.Wake()).m_damages.m_slash);
    }

    private static bool Warm(Player player)
    {
        player.UpdateEnvStatusEffects();
        return player.m_warm;
    }
}
