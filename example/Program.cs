// The host's part: loads the plug-in as BepInEx does, makes the game's calls in the game's order
// and prints what each left. An optional argument names a file of a server's settings, in the
// settings file's form, pushed as a sync after the first round.
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using InfernalDyrnwyn;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

// AddComponent calls any Awake that Plugin has right away. The plug-in is therefore set up before
// _NetScene and then _GameMain wake on the next two lines.
var bepInEx = new GameObject("BepInEx_Manager");
bepInEx.AddComponent<Plugin>();
new GameObject("_NetScene", typeof(ZNetScene));
new GameObject("_GameMain", typeof(ObjectDB));
Round();
if (args.Length > 0)
{
    // The server file is parsed like a settings file, with [Section] and Key = Value lines. Only
    // entries bound as synced take its values, and then OnConfigurationSynchronized is raised.
    SynchronizationManager.ApplyServerConfig(File.ReadAllLines(args[0]));
    Round();
}

// Destroy calls OnDestroy on the Plugin component, so the next line shows whether any patch under
// the plug-in's GUID is still applied.
Object.Destroy(bepInEx);
Console.WriteLine($"Unloaded; patches left: {Harmony.HasAnyPatches(Plugin.PluginGuid)}");

static void Round()
{
    var sword = ObjectDB.instance!.GetItemPrefab("SwordDyrnwyn")!;
    var shared = sword.GetComponent<ItemDrop>()!.m_itemData.m_shared;
    // DamageTypes is a struct, so damage and perLevel are copies taken at this moment. nova is the
    // single Attack object that every copy of the item shares.
    var (damage, perLevel, nova) = (shared.m_damages, shared.m_damagesPerLevel, shared.m_secondaryAttack);
    Console.WriteLine($"SwordDyrnwyn slash/fire/spirit {damage.m_slash}/{damage.m_fire}/{damage.m_spirit}, per level {perLevel.m_slash}/{perLevel.m_fire}/{perLevel.m_spirit}, per missing HP {shared.m_attack.m_damageMultiplierPerMissingHP}/{nova.m_damageMultiplierPerMissingHP}");
    var effect = nova.m_startEffect.m_effectPrefabs.Single();
    Console.WriteLine($"  secondary: {nova.m_attackType} {nova.m_attackAnimation}, stamina {nova.m_attackStamina}, force {nova.m_forceMultiplier}, stagger {nova.m_staggerMultiplier}, damage x{nova.m_damageMultiplier}, range {nova.m_attackRange}, angle {nova.m_attackAngle}, origin {nova.m_attackOriginJoint}, projectile {nova.m_attackProjectile?.name}, start effect {effect.m_prefab?.name} enabled {effect.m_enabled} attached {effect.m_attach}");

    // A fresh player is made each round. warm prints True only if OnNearFire ran on it before
    // UpdateEnvStatusEffects, and nothing here calls OnNearFire.
    var player = new GameObject("Player", typeof(Player)).GetComponent<Player>()!;
    Player.m_localPlayer = player;
    player.m_rightItem = new ItemDrop.ItemData { m_shared = shared, m_dropPrefab = sword };
    player.UpdateEnvStatusEffects();
    Console.WriteLine($"Local player wielding SwordDyrnwyn: warm {player.m_warm}");

    // Start and Update work on a memberwise copy, so the range and origin set on it can be printed
    // beside the sword's own values. Reference fields such as m_startEffect are still shared with
    // the sword's attack.
    var attack = nova.Clone();
    attack.Start(player, player.m_rightItem);
    Console.WriteLine($"Fire Nova started: range {attack.m_attackRange}, origin '{attack.m_attackOriginJoint}'; the sword's stay {nova.m_attackRange}, {nova.m_attackOriginJoint}");
    attack.Update();
    var visual = attack.m_startEffectInstances.Single();
    Console.WriteLine($"  {visual.name} scale {visual.transform.localScale}");
    var aoe = attack.m_projectileInstance!.GetComponent<Aoe>()!;
    // Moving the player after the spawn shows whether the Aoe is attached. A parented Aoe moves by
    // the same (10, 0, 0), while a free one stays where it was spawned.
    player.transform.position = new Vector3(10f, 0f, 0f);
    Console.WriteLine($"  {aoe.gameObject.name}: attached {aoe.m_attachToCaster}, components {string.Join(" ", aoe.gameObject.GetComponentsInChildren<Component>(true).Select(c => c.GetType().Name))}, radius {aoe.m_radius}, at {aoe.transform.position} with the player at {player.transform.position}");
    var explosion = aoe.m_initiateEffectInstances.Single();
    var prefab = ZNetScene.instance!.GetPrefab("fx_fireball_staff_explosion")!;
    var initiate = aoe.m_initiateEffect.m_effectPrefabs.Single();
    Console.WriteLine($"  initiate effect: {initiate.m_prefab?.name} enabled {initiate.m_enabled}");
    // Instantiate copies the children in order, so Zip pairs the copy's fire, smoke and sparks
    // with the prefab's in the same order.
    foreach (var (made, original) in explosion.GetComponentsInChildren<ParticleSystem>(true).Zip(prefab.GetComponentsInChildren<ParticleSystem>(true)))
    {
        Console.WriteLine($"  {explosion.name}/{made.gameObject.name} alpha: start and live {Alphas(made)}; prefab {Alphas(original)}");
    }
}

static string Alphas(ParticleSystem system)
{
    var particles = new ParticleSystem.Particle[system.main.maxParticles];
    int count = system.GetParticles(particles);
    // The start colour's alpha comes first, then one alpha per live particle. For example, three
    // particles emitted at alpha 1 give "1 1 1 1".
    return string.Join(" ", particles.Take(count).Select(p => p.startColor.a).Prepend(system.main.startColor.color.a));
}
