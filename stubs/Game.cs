// Stand-in for the game: item and prefab databases, item data, attacks, effects, the Aoe and the
// player, only the members that are called; the prefabs the plug-in names are blank GameObjects.
// The hooked methods are kept from inlining so that their patches always run.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB? instance;

    public List<GameObject> m_items = new() { SwordDyrnwyn() };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;

    public GameObject? GetItemPrefab(string name) => m_items.Find(item => item.name == name);

    private static GameObject SwordDyrnwyn()
    {
        var sword = new GameObject("SwordDyrnwyn", typeof(ItemDrop));
        sword.GetComponent<ItemDrop>()!.m_itemData.m_dropPrefab = sword;
        return sword;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene? instance;

    public List<GameObject> m_prefabs = new()
    {
        new GameObject("skeleton_firenova_aoe", typeof(Aoe)),
        new GameObject("fx_fireskeleton_nova"),
        FireballExplosion(),
    };

    private void Awake() => instance = this;

    public GameObject? GetPrefab(string name) => m_prefabs.Find(prefab => prefab.name == name);

    /// <summary>Its particle systems hold live particles, which Instantiate copies.</summary>
    private static GameObject FireballExplosion()
    {
        var explosion = new GameObject("fx_fireball_staff_explosion");
        foreach (var name in new[] { "fire", "smoke", "sparks" })
        {
            var child = new GameObject(name, typeof(ParticleSystem));
            child.GetComponent<ParticleSystem>()!.Emit(3);
            child.transform.SetParent(explosion.transform);
        }

        return explosion;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        /// <summary>One object common to every copy of the item.</summary>
        public SharedData m_shared = new();
        public GameObject? m_dropPrefab;

        public class SharedData
        {
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public Attack m_attack = new();
            public Attack m_secondaryAttack = new();
        }
    }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_slash;
        public float m_fire;
        public float m_spirit;
    }
}

public class Attack
{
    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public float m_attackStamina;
    public float m_forceMultiplier;
    public float m_staggerMultiplier;
    public float m_damageMultiplier;
    public float m_damageMultiplierPerMissingHP;
    public float m_attackRange = 1.5f;
    public float m_attackAngle;
    public string m_attackOriginJoint = "";
    public GameObject? m_attackProjectile;
    public EffectList m_startEffect = new();

    /// <summary>What the last Update made.</summary>
    public GameObject[] m_startEffectInstances = new GameObject[0];
    public GameObject? m_projectileInstance;

    private Player m_character = null!;
    private ItemDrop.ItemData m_weapon = null!;

    public enum AttackType
    {
        Horizontal,
        Projectile,
    }

    /// <summary>Each attack runs on a copy of the item's shared attack.</summary>
    public Attack Clone() => (Attack)MemberwiseClone();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start(Player character, ItemDrop.ItemData weapon)
    {
        m_character = character;
        m_weapon = weapon;
    }

    /// <summary>A projectile is spawned m_attackRange ahead of the attacker.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        m_startEffectInstances = m_startEffect.Create(m_character.transform);
        if (m_attackType != AttackType.Projectile || m_attackProjectile == null)
        {
            return;
        }

        m_projectileInstance = Object.Instantiate(m_attackProjectile);
        // This spawn point ignores the character's facing and m_attackOriginJoint, both of which
        // the game's projectile spawn point takes into account.
        m_projectileInstance.transform.position = m_character.transform.position + new Vector3(0f, 0f, m_attackRange);
        var aoe = m_projectileInstance.GetComponent<Aoe>()!;
        aoe.Setup(m_character, m_weapon);
        aoe.Initiate();
    }
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>Instantiates each enabled prefab at the parent, attached to it where asked.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject[] Create(Transform baseParent) => m_effectPrefabs
        .Where(effect => effect.m_enabled && effect.m_prefab != null)
        .Select(effect =>
        {
            var instance = Object.Instantiate(effect.m_prefab!);
            instance.transform.position = baseParent.position;
            if (effect.m_attach)
            {
                instance.transform.SetParent(baseParent);
            }

            return instance;
        })
        .ToArray();

    public class EffectData
    {
        public GameObject? m_prefab;
        public bool m_enabled;
        public bool m_attach;
    }
}

public class Aoe : MonoBehaviour
{
    public bool m_attachToCaster;
    public float m_radius;
    public EffectList m_initiateEffect = new();

    /// <summary>What Initiate made.</summary>
    public GameObject[] m_initiateEffectInstances = new GameObject[0];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Player owner, ItemDrop.ItemData item)
    {
        if (m_attachToCaster)
        {
            transform.SetParent(owner.transform);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initiate() => m_initiateEffectInstances = m_initiateEffect.Create(transform);
}

public class Player : MonoBehaviour
{
    public static Player? m_localPlayer;

    /// <summary>The item in the player's hand.</summary>
    public ItemDrop.ItemData? m_rightItem;

    /// <summary>Whether the last UpdateEnvStatusEffects found a fire near the player.</summary>
    public bool m_warm;

    private bool m_nearFire;

    public ItemDrop.ItemData? GetCurrentWeapon() => m_rightItem;

    public void OnNearFire(Vector3 point) => m_nearFire = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEnvStatusEffects()
    {
        // Here the method only turns the near-fire flag into m_warm and then clears it. The game's
        // version adds and removes the environment status effects instead.
        m_warm = m_nearFire;
        m_nearFire = false;
    }
}
