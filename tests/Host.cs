using System;
using System.IO;
using System.Linq;
using InfernalDyrnwyn;
using UnityEngine;
using Xunit;

// The plug-in and its patches are static, as in the game: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plug-in once for the run, as BepInEx does, and makes the game's calls.</summary>
internal static class Host
{
    internal static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", "infernaldyrnwyn.mod.cfg");
    internal static readonly string LoadLog;
    internal static GameObject BepInEx = null!;

    static Host()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        File.WriteAllLines(ConfigPath, new[] { "[Damage]", "Spirit Damage = 12" });
        LoadLog = Capture(Load);
    }

    internal static void Load() => (BepInEx = new GameObject("BepInEx_Manager")).AddComponent<Plugin>();

    internal static string Capture(Action action)
    {
        var (console, log) = (Console.Out, new StringWriter());
        Console.SetOut(log);
        try
        {
            action();
            return log.ToString();
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    /// <summary>Wakes a new scene and item database, in the game's order; returns the sword.</summary>
    internal static GameObject Wake()
    {
        new GameObject("_NetScene", typeof(ZNetScene));
        new GameObject("_GameMain", typeof(ObjectDB));
        return ObjectDB.instance!.GetItemPrefab("SwordDyrnwyn")!;
    }

    internal static ItemDrop.ItemData.SharedData Shared(GameObject sword) => sword.GetComponent<ItemDrop>()!.m_itemData.m_shared;

    /// <summary>A new local player holding the sword's shared data, dropped as dropPrefab.</summary>
    internal static Player Wielder(GameObject sword, GameObject? dropPrefab = null)
    {
        var player = Player.m_localPlayer = new GameObject("Player", typeof(Player)).GetComponent<Player>()!;
        player.m_rightItem = new ItemDrop.ItemData { m_shared = Shared(sword), m_dropPrefab = dropPrefab ?? sword };
        return player;
    }
}

public class LoadTests
{
    [Fact]
    public void LoadBindsEverySettingInTheFileReadsWrittenValuesAndLogs()
    {
        Assert.Contains("[Info   :Infernal Dyrnwyn] Infernal Dyrnwyn 1.0.1 loaded.", Host.LoadLog);
        Assert.Equal(12f, Plugin.SpiritDamage.Value);
        Assert.Equal(
            new[]
            {
                "[Damage]", "Slash Damage = 125", "Fire Damage = 40", "Spirit Damage = 12", "Slash Damage per Quality Level = 5", "Fire Damage per Quality Level = 5", "Spirit Damage per Quality Level = 5",
                "[Bloodstone]", "Enable Effect = True", "[Warmth]", "Enable While Wielded = True", "[Fire Nova]", "Stamina Cost = 30", "Damage Radius = 3", "Damage Multiplier = 2",
            },
            File.ReadAllLines(Host.ConfigPath).Where(line => line.Length > 0 && !line.StartsWith('#')));
    }
}
