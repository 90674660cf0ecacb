/*
 * Base for the plug-in tests. It provides helpers that build items, fill the chest, open the GUI,
 * click buttons, press keys and capture console output. Grid turns an inventory into "prefab
 * xstack" strings in reading order, so tests compare orders as arrays. xUnit makes a new instance
 * for each test, so every field starts fresh.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static ItemDrop.ItemData;
using ItemData = ItemDrop.ItemData;
using Object = UnityEngine.Object;

namespace SortHeim.Tests;

// Each test loads the plug-in as BepInEx does, with a local player and an owned chest, and destroys the
// plug-in at its end so that its patch goes with it.
public abstract class PluginTest : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the plug-in is loaded before the
    /// player and chest exist.
    /// </summary>
    protected readonly SortHeimPlugin Plugin = new GameObject("BepInEx_Manager").AddComponent<SortHeimPlugin>();
    protected readonly Inventory Bag;
    protected readonly Container Chest;
    protected InventoryGui Gui;

    protected PluginTest()
    {
        // Clearing these statics keeps a world, smelter or chat made by one test out of the next;
        // tests that need them create them again.
        ObjectDB.instance = null;
        ZNetScene.instance = null;
        Chat.instance = null;
        Player.m_localPlayer = new GameObject("Player", typeof(Player)).GetComponent<Player>();
        Bag = Player.m_localPlayer.GetInventory();
        Chest = new GameObject("Chest", typeof(ZNetView), typeof(Container)).GetComponent<Container>();
        Chest.m_nview = Chest.GetComponent<ZNetView>();
        // Six columns, matching the wrap in Fill.
        Chest.m_inventory = new Inventory(6, 4);
    }

    public void Dispose() => Object.Destroy(Plugin);

    // As the user sets it in the config file.
    protected void Set<T>(string section, string key, T value) => Plugin.Config.Bind(section, key, value, "").Value = value;

    /// <summary>
    /// Without a name, m_name is the prefab name, so sorts order by it. Grid prints the drop
    /// prefab's name, not m_name. A max stack of 50 gives merging something to fill.
    /// </summary>
    protected static ItemData Item(string prefab, int stack = 1, ItemType type = ItemType.Material, float weight = 1f,
        int quality = 1, int x = 0, int y = 0, string name = null) => new()
    {
        m_shared = new SharedData { m_name = name ?? prefab, m_itemType = type, m_weight = weight, m_maxStackSize = 50 },
        m_dropPrefab = new GameObject(prefab),
        m_stack = stack,
        m_quality = quality,
        m_gridPos = new Vector2i(x, y),
    };

    // The items go into the chest in reading order.
    protected void Fill(params ItemData[] items)
    {
        // Row-major with six columns: the eighth item, i = 7, lands at (1,1).
        for (int i = 0; i < items.Length; i++) items[i].m_gridPos = new Vector2i(i % 6, i / 6);
        Chest.m_inventory.m_inventory.AddRange(items);
    }

    protected void Open(Container chest)
    {
        Gui = new GameObject("InventoryGui", typeof(RectTransform), typeof(InventoryGui)).GetComponent<InventoryGui>();
        // The GUI is built after the plug-in, so it gets the buttons.
        Gui.Show(chest);
    }

    /// <summary>
    /// Single throws if the button is missing or appears twice.
    /// </summary>
    protected Button Button(string name) => Gui.GetComponentsInChildren<Button>(true).Single(b => b.name == name);

    protected string[] Click(string button, Inventory inventory)
    {
        Button(button).onClick.Invoke();
        return Grid(inventory);
    }

    protected string[] SortChest(SortMode mode, params ItemData[] items)
    {
        Fill(items);
        Open(Chest);
        return Click($"SortHeim_chest_{mode}", Chest.m_inventory);
    }

    protected static string[] Grid(Inventory inventory) => inventory.m_inventory
        .OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x).Select(i => $"{i.m_dropPrefab.name} x{i.m_stack}").ToArray();

    protected void PressForOneFrame(KeyCode key)
    {
        Input.Press(key);
        Gui.Update();
        // Ending the frame after the one Update means GetKeyDown is true only inside that Update.
        Input.EndFrame();
        Input.Release(key);
    }

    internal static string Output(Action action)
    {
        TextWriter previous = System.Console.Out;
        var output = new StringWriter();
        System.Console.SetOut(output);
        // The finally restores the console even when an assertion in the action throws.
        try { action(); }
        finally { System.Console.SetOut(previous); }
        return output.ToString();
    }
}
