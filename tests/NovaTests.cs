/*
 * Each test wakes a new scene and item database through Host and runs a copy of the sword's
 * secondary attack for a wielder. It then checks what the attack spawned: range and origin, the
 * start effect's scale, and the Aoe's attachment, radius, marker and explosion particle alphas.
 * The first call into Host loads the plug-in once for the whole run. Every Wake builds fresh
 * prefabs, so a prefab that one test changes is gone by the next test.
 */
using System.Linq;
using InfernalDyrnwyn;
using UnityEngine;
using Xunit;

public class NovaTests
{
    [Fact]
    public void FireNovaIsCentredFollowsTheWielderAndIsScaledAndDimmed()
    {
        var sword = Host.Wake();
        var nova = Host.Shared(sword).m_secondaryAttack;
        var wielder = Host.Wielder(sword);
        var attack = Run(wielder, nova);
        // The copy is expected to have range 0 and no origin joint. The shared attack keeps 3 and
        // "Hips", so the next swing starts from the same values.
        Assert.Equal((0f, "", 3f, "Hips"), (attack.m_attackRange, attack.m_attackOriginJoint, nova.m_attackRange, nova.m_attackOriginJoint));
        Assert.Equal(new Vector3(1.2f, 1.2f, 1.2f), Assert.Single(attack.m_startEffectInstances).transform.localScale);

        var aoe = attack.m_projectileInstance!.GetComponent<Aoe>()!;
        // The values are expected to be attached, marked and of radius 3. Contrast the null marker
        // and range 3 expected for another weapon below.
        Assert.Equal((true, true, 3f), (aoe.m_attachToCaster, aoe.GetComponent<DyrnwynNovaAoeMarker>() != null, aoe.m_radius));
        // The Aoe follows only if it is parented to the wielder, because Transform.position adds
        // the parent's position.
        wielder.transform.position = new Vector3(5f, 0f, 0f);
        Assert.Equal(wielder.transform.position, aoe.transform.position);
        var explosion = ZNetScene.instance!.GetPrefab("fx_fireball_staff_explosion")!;
        var effect = Assert.Single(aoe.m_initiateEffect.m_effectPrefabs);
        Assert.Equal((explosion, true), (effect.m_prefab, effect.m_enabled));
        // The order is fire, smoke, sparks, each as the start alpha then three particle alphas.
        // Fire and smoke are halved to 0.5, while sparks keeps 1 throughout.
        Assert.Equal(new[] { "0.5 0.5 0.5 0.5", "0.5 0.5 0.5 0.5", "1 1 1 1" }, Alphas(Assert.Single(aoe.m_initiateEffectInstances)));
        // The prefab itself must stay undimmed, so the dimming has to land only on the copy.
        Assert.Equal(new[] { "1 1 1 1", "1 1 1 1", "1 1 1 1" }, Alphas(explosion));
    }

    [Fact]
    public void OtherAttacksAreNeitherCentredNorAttachedNorScaledNorDimmed()
    {
        var sword = Host.Wake();
        var nova = Host.Shared(sword).m_secondaryAttack;
        var explosion = ZNetScene.instance!.GetPrefab("fx_fireball_staff_explosion")!;
        // Giving the firenova prefab the explosion as its own initiate effect lets this case make
        // an instance whose alphas can be compared with the prefab's.
        ZNetScene.instance.GetPrefab("skeleton_firenova_aoe")!.GetComponent<Aoe>()!.m_initiateEffect.m_effectPrefabs =
            new[] { new EffectList.EffectData { m_prefab = explosion, m_enabled = true } };
        // The shared data is the same, but the drop prefab is a new object named SwordIron. This
        // is the only difference from the first test's wielder.
        var otherWeapons = Run(Host.Wielder(sword, new GameObject("SwordIron")), nova);
        var aoe = otherWeapons.m_projectileInstance!.GetComponent<Aoe>()!;
        Assert.Equal((3f, false, null, null), (otherWeapons.m_attackRange, aoe.m_attachToCaster, aoe.transform.parent, aoe.GetComponent<DyrnwynNovaAoeMarker>()));
        Assert.Equal(Alphas(explosion), Alphas(Assert.Single(aoe.m_initiateEffectInstances)));

        // As a horizontal attack with no projectile, Update stops after the start effects, so only
        // their scale (still 1) and the range are checked.
        var swing = nova.Clone();
        swing.m_attackType = Attack.AttackType.Horizontal;
        swing.m_attackProjectile = null;
        swing = Run(Host.Wielder(sword), swing);
        Assert.Equal((3f, new Vector3(1f, 1f, 1f)), (swing.m_attackRange, Assert.Single(swing.m_startEffectInstances).transform.localScale));
    }

    [Fact]
    public void AGradientStartColourIsKeptWhileLiveParticlesAreDimmed()
    {
        var sword = Host.Wake();
        var fire = ZNetScene.instance!.GetPrefab("fx_fireball_staff_explosion")!.GetComponentsInChildren<ParticleSystem>(true)[0].main;
        // In gradient mode, the expected "1 0.5 0.5 0.5" keeps the start alpha at 1 while the live
        // particles are halved.
        fire.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 1f, 1f, 1f)) { mode = ParticleSystemGradientMode.Gradient };
        var aoe = Run(Host.Wielder(sword), Host.Shared(sword).m_secondaryAttack).m_projectileInstance!.GetComponent<Aoe>()!;
        Assert.Equal("1 0.5 0.5 0.5", Alphas(Assert.Single(aoe.m_initiateEffectInstances))[0]);
    }

    [Fact]
    public void WithoutTheExplosionPrefabTheAoeKeepsItsOwnInitiateEffect()
    {
        var sword = Host.Wake();
        // The explosion is removed from this scene only. Assert.Same then expects the spawned Aoe
        // to hold the prefab's own EffectList object, which the shallow copy passes on.
        ZNetScene.instance!.m_prefabs.RemoveAll(prefab => prefab.name == "fx_fireball_staff_explosion");
        var own = ZNetScene.instance.GetPrefab("skeleton_firenova_aoe")!.GetComponent<Aoe>()!.m_initiateEffect;
        var aoe = Run(Host.Wielder(sword), Host.Shared(sword).m_secondaryAttack).m_projectileInstance!.GetComponent<Aoe>()!;
        Assert.Same(own, aoe.m_initiateEffect);
    }

    /// <summary>Runs a copy of the attack, as the game does, with the wielder's weapon.</summary>
    private static Attack Run(Player wielder, Attack shared)
    {
        // Each run works on a copy so that fields changed during the attack leave the shared one
        // as it was.
        var attack = shared.Clone();
        attack.Start(wielder, wielder.m_rightItem!);
        attack.Update();
        return attack;
    }

    /// <summary>For fire, smoke and sparks: the start colour's alpha, then live particles'.</summary>
    private static string[] Alphas(GameObject effect) => effect.GetComponentsInChildren<ParticleSystem>(true).Select(system =>
    {
        // The buffer is sized to maxParticles so that GetParticles can return every live particle.
        var particles = new ParticleSystem.Particle[system.main.maxParticles];
        int count = system.GetParticles(particles);
        return string.Join(" ", particles.Take(count).Select(particle => particle.startColor.a).Prepend(system.main.startColor.color.a));
    }).ToArray();
}
