/*
 * Loads the plug-in outside PluginTest to check its startup log, its default button style, and the
 * eight buttons each new InventoryGui gets. It also checks that destroying the plug-in stops those
 * buttons from being added. Parallel test runs are turned off, since the tests share static state
 * such as Player.m_localPlayer and Console.Out.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SortHeim.Tests;

public class LoadTests
{
    private static readonly string[] ButtonNames =
    {
        "SortHeim_inventory_Name", "SortHeim_inventory_Type", "SortHeim_inventory_Weight", "SortHeim_inventory_Rarity",
        "SortHeim_chest_Name", "SortHeim_chest_Type", "SortHeim_chest_Weight", "SortHeim_chest_Rarity",
    };

    private static string[] SortButtons() =>
        new GameObject("InventoryGui", typeof(RectTransform), typeof(InventoryGui))
            .GetComponentsInChildren<Button>(true).Select(b => b.name).Where(n => n.StartsWith("SortHeim_")).ToArray();

    [Fact]
    public void LoadedPluginBindsItsSettingsAndAddsTheButtonsUntilItIsDestroyed()
    {
        SortHeimPlugin plugin = null;
        string log = PluginTest.Output(() => plugin = new GameObject("BepInEx_Manager").AddComponent<SortHeimPlugin>());
        Assert.Contains("SortHeim 1.1.1 loaded", log);
        // ConfigFile returns the entry already bound under that key, so the Text default here is
        // ignored. What comes back is the plug-in's own default, Icons.
        Assert.Equal(ButtonStyle.Icons, plugin.Config.Bind("UI", "ButtonStyle", ButtonStyle.Text, "").Value);
        Assert.Equal(ButtonNames, SortButtons());

        Object.Destroy(plugin);
        // A GUI built after the plug-in is destroyed gets no sort buttons.
        Assert.Empty(SortButtons());
    }
}
