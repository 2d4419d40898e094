/*
 * BepInEx plugin entry that binds Dyrnwyn's settings through Jotunn, applies every Harmony patch
 * in the assembly, and reapplies item stats when Jotunn synchronises configuration. Binding
 * happens before patching, so no patch reads an entry that is still null. Damage, stamina,
 * multiplier and bonus settings reach the item only when DyrnwynRebalancePatch runs, at
 * ObjectDB.Awake or on synchronisation. The radius and warmth settings are also read live by the
 * Aoe, visual-scale and warmth patches.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;

namespace InfernalDyrnwyn
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "infernaldyrnwyn.mod";
        public const string PluginName = "Infernal Dyrnwyn";
        public const string PluginVersion = "1.0.1";

        /// <summary>
        /// Static so the patch classes can read them; each stays null until Awake binds it.
        /// </summary>
        public static ConfigEntry<float> SlashDamage = null!;
        public static ConfigEntry<float> FireDamage = null!;
        public static ConfigEntry<float> SpiritDamage = null!;
        public static ConfigEntry<float> SlashDamagePerLevel = null!;
        public static ConfigEntry<float> FireDamagePerLevel = null!;
        public static ConfigEntry<float> SpiritDamagePerLevel = null!;
        public static ConfigEntry<bool> BloodstoneBonusEnabled = null!;
        public static ConfigEntry<bool> WarmthWhileWielded = null!;
        public static ConfigEntry<float> NovaStaminaCost = null!;
        public static ConfigEntry<float> NovaDamageRadius = null!;
        public static ConfigEntry<float> NovaDamageMultiplier = null!;

        /// <summary>
        /// Kept so OnDestroy can remove the patches made under this instance's id.
        /// </summary>
        private Harmony? _harmony;

        private void Awake()
        {
            SlashDamage = Config.BindConfig("Damage", "Slash Damage", 125f, @"Quality 1 slash damage for Dyrnwyn. The secondary attack uses this value too; added quality damage is configured separately.");
            FireDamage = Config.BindConfig("Damage", "Fire Damage", 40f, @"Quality 1 fire damage for Dyrnwyn. The secondary attack uses this value too; added quality damage is configured separately.");
            SpiritDamage = Config.BindConfig("Damage", "Spirit Damage", 10f, @"Quality 1 spirit damage for Dyrnwyn. The secondary attack uses this value too; added quality damage is configured separately.");
            SlashDamagePerLevel = Config.BindConfig("Damage", "Slash Damage per Quality Level", 5f, @"Additional Slash damage added for each quality level above quality 1.");
            FireDamagePerLevel = Config.BindConfig("Damage", "Fire Damage per Quality Level", 5f, @"Additional Fire damage added for each quality level above quality 1.");
            SpiritDamagePerLevel = Config.BindConfig("Damage", "Spirit Damage per Quality Level", 5f, @"Additional Spirit damage added for each quality level above quality 1.");
            BloodstoneBonusEnabled = Config.BindConfig("Bloodstone", "Enable Effect", true, @"Enable 0.2% bonus damage per point of missing Health on both Dyrnwyn attacks.");
            WarmthWhileWielded = Config.BindConfig("Warmth", "Enable While Wielded", true, @"While Dyrnwyn is your current weapon, count it as a nearby fire for warmth and cold protection.");
            NovaStaminaCost = Config.BindConfig("Fire Nova", "Stamina Cost", 30f, @"Stamina required to use Dyrnwyn's secondary Fire Nova attack.");
            // The default equals BaseNovaRadius in the visual-scale patch, so the nova visual
            // keeps its 1.2 scale unless the radius is changed.
            NovaDamageRadius = Config.BindConfig("Fire Nova", "Damage Radius", 3f, @"Damage radius in meters for Dyrnwyn's secondary Fire Nova attack.");
            NovaDamageMultiplier = Config.BindConfig("Fire Nova", "Damage Multiplier", 2f, @"Base damage multiplier for Dyrnwyn's secondary Fire Nova attack.");
            // Server-synchronised values arrive through this event; without it the item would keep
            // the stats set at ObjectDB.Awake.
            SynchronizationManager.OnConfigurationSynchronized += OnConfigurationSynchronized;

            _harmony = new Harmony(PluginGuid);
            // The Harmony id is the plugin GUID, and PatchAll applies the HarmonyPatch classes
            // found in this assembly.
            _harmony.PatchAll(typeof(Plugin).Assembly);

            Logger.LogInfo($"{PluginName} {PluginVersion} loaded.");
        }

        private void OnConfigurationSynchronized(object? sender, ConfigurationSynchronizationEventArgs args)
        {
            // The rebalance writes item data directly, so changed entries reach the item only when
            // this call runs.
            DyrnwynRebalancePatch.ApplyCurrentSettings();
            Logger.LogInfo($"Applied {PluginName} settings after Jotunn config synchronization.");
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the static event from holding a handler on a destroyed plugin.
            SynchronizationManager.OnConfigurationSynchronized -= OnConfigurationSynchronized;
            _harmony?.UnpatchSelf();
        }
    }
}
