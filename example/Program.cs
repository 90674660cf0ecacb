// The start: plays SortHeim's host through the stand-ins in stubs/. BepInEx loads the plug-in, the game
// opens a chest beside the inventory, each sort button is clicked and a hotkey pressed; each grid is
// printed after it is sorted.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using SortHeim;
using UnityEngine;
using UnityEngine.UI;
using static ItemDrop.ItemData;

// The world as the game has it loaded: items, a recipe, a smelter and the Encumbered effect.
var prefabs = new Dictionary<string, ItemDrop>();
ItemDrop Prefab(string name, string word, ItemType type, float weight, int maxStack, float food = 0f)
{
    var drop = new GameObject(name, typeof(ItemDrop)).GetComponent<ItemDrop>();
    drop.m_itemData.m_shared = new SharedData
    {
        m_name = "$item_" + name.ToLowerInvariant(), m_weight = weight, m_maxStackSize = maxStack, m_itemType = type, m_food = food,
    };
    Localization.instance.AddWord("item_" + name.ToLowerInvariant(), word);
    return prefabs[name] = drop;
}

Prefab("AxeFlint", "Flint axe", ItemType.OneHandedWeapon, 4f, 1);
Prefab("Club", "Club", ItemType.OneHandedWeapon, 2f, 1);
Prefab("Torch", "Torch", ItemType.Torch, 1f, 1);
Prefab("ArmorLeatherChest", "Leather tunic", ItemType.Chest, 5f, 1);
Prefab("Raspberry", "Raspberries", ItemType.Consumable, 0.1f, 50, food: 7f);
Prefab("MeadHealthMinor", "Healing mead", ItemType.Consumable, 1f, 10);
Prefab("Wood", "Wood", ItemType.Material, 2f, 50);
Prefab("Stone", "Stone", ItemType.Material, 2f, 50);
Prefab("Resin", "Resin", ItemType.Material, 0.3f, 100);
Prefab("DeerHide", "Deer hide", ItemType.Material, 1f, 50);
Prefab("TrophyBoar", "Boar trophy", ItemType.Trophy, 2f, 20);
Prefab("CopperOre", "Copper ore", ItemType.Material, 10f, 30);
Prefab("TinOre", "Tin ore", ItemType.Material, 10f, 30);
Prefab("Copper", "Copper", ItemType.Material, 10f, 30);
Prefab("Tin", "Tin", ItemType.Material, 10f, 30);
Prefab("Bronze", "Bronze", ItemType.Material, 10f, 30);
Prefab("IronScrap", "Scrap iron", ItemType.Material, 10f, 30);
Prefab("SilverOre", "Silver ore", ItemType.Material, 10f, 30);
Prefab("Barley", "Barley", ItemType.Material, 0.5f, 50);
Prefab("BlackMarble", "Black marble", ItemType.Material, 2f, 50);
Prefab("Grausten", "Grausten", ItemType.Material, 2f, 50);

var objectDB = new GameObject("ObjectDB", typeof(ObjectDB)).GetComponent<ObjectDB>();
var encumberedIcon = Sprite.Create(new Texture2D(32, 32, TextureFormat.RGBA32, false), new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));
objectDB.m_StatusEffects.Add(new StatusEffect { name = "Encumbered", m_icon = encumberedIcon });
var forge = new GameObject("forge", typeof(CraftingStation)).GetComponent<CraftingStation>();
forge.m_name = "$piece_forge";
objectDB.m_recipes.Add(new Recipe
{
    m_item = prefabs["Bronze"],
    m_craftingStation = forge,
    m_resources = [new Piece.Requirement { m_resItem = prefabs["Copper"] }, new Piece.Requirement { m_resItem = prefabs["Tin"] }],
});

var smelter = new GameObject("smelter", typeof(Smelter));
smelter.GetComponent<Smelter>().m_conversion.AddRange([
    new Smelter.ItemConversion { m_from = prefabs["CopperOre"], m_to = prefabs["Copper"] },
    new Smelter.ItemConversion { m_from = prefabs["TinOre"], m_to = prefabs["Tin"] },
]);
new GameObject("_NetScene", typeof(ZNetScene)).GetComponent<ZNetScene>().m_prefabs.Add(smelter);

// BepInEx loads the plug-in; the user has set a hotkey per sort in its config file: N, T, W and R.
var plugin = new GameObject("BepInEx_Manager").AddComponent<SortHeimPlugin>();
foreach (SortMode mode in Enum.GetValues<SortMode>())
    plugin.Config.Bind("Hotkeys", "SortBy" + mode, KeyboardShortcut.Empty, "").Value = new KeyboardShortcut(Enum.Parse<KeyCode>(mode.ToString()[..1]));

ItemDrop.ItemData Item(string name, int stack, int x, int y, bool equipped = false) => new()
{
    m_shared = prefabs[name].m_itemData.m_shared, m_dropPrefab = prefabs[name].gameObject,
    m_stack = stack, m_gridPos = new Vector2i(x, y), m_equipped = equipped,
};

// The local player: tools in the hotbar row, a tunic worn below it, and a jumble with split stacks.
var player = new GameObject("Player", typeof(Player)).GetComponent<Player>();
Player.m_localPlayer = player;
player.GetInventory().m_inventory.AddRange([
    Item("AxeFlint", 1, 0, 0), Item("Club", 1, 1, 0), Item("Torch", 1, 2, 0), Item("Raspberry", 20, 3, 0),
    Item("ArmorLeatherChest", 1, 4, 1, equipped: true), Item("Resin", 40, 1, 1), Item("Wood", 30, 6, 1),
    Item("Stone", 15, 0, 2), Item("TrophyBoar", 1, 3, 2), Item("Raspberry", 12, 5, 2),
    Item("CopperOre", 9, 0, 3), Item("Wood", 35, 2, 3), Item("DeerHide", 4, 7, 3),
]);

// A chest this client owns, with items of several biomes and a mead of no known tier.
var chest = new GameObject("piece_chest", typeof(ZNetView), typeof(Container)).GetComponent<Container>();
chest.m_nview = chest.GetComponent<ZNetView>();
chest.m_inventory = new Inventory(6, 4);
chest.GetInventory().m_inventory.AddRange([
    Item("Copper", 12, 0, 0), Item("Stone", 30, 1, 0), Item("MeadHealthMinor", 3, 2, 0), Item("Bronze", 5, 5, 0),
    Item("Grausten", 8, 3, 1), Item("IronScrap", 20, 1, 2), Item("Barley", 25, 2, 2), Item("SilverOre", 6, 5, 2),
    Item("Copper", 20, 0, 3), Item("TinOre", 7, 3, 3), Item("BlackMarble", 10, 4, 3),
]);

void Print(string title, Inventory inventory)
{
    System.Console.WriteLine($"{Environment.NewLine}{title}:");
    for (int y = 0; y < inventory.GetHeight(); y++)
        System.Console.WriteLine(string.Concat(Enumerable.Range(0, inventory.GetWidth()).Select(x =>
            (inventory.m_inventory.Find(i => i.m_gridPos == new Vector2i(x, y)) is { } item
                ? $"{Localization.instance.Localize(item.m_shared.m_name)} x{item.m_stack}" : "-").PadRight(18))));
}

// The game builds its inventory GUI and opens the chest; each sort button is clicked in turn.
var gui = new GameObject("InventoryGui", typeof(RectTransform), typeof(InventoryGui)).GetComponent<InventoryGui>();
gui.Show(chest);
Print("Chest", chest.GetInventory());
Print("Inventory", player.GetInventory());
foreach ((RectTransform panel, Inventory inventory) in new[] { (gui.m_container, chest.GetInventory()), (gui.m_player, player.GetInventory()) })
    foreach (Button button in panel.GetComponentsInChildren<Button>(true).Where(b => b.name.StartsWith("SortHeim_")))
    {
        button.onClick.Invoke();
        Print(button.name, inventory);
    }

// The chest closes, the inventory stays open, and the name hotkey is pressed for one frame.
gui.Show(null);
Input.Press(KeyCode.N);
gui.Update();
Input.EndFrame();
Input.Release(KeyCode.N);
Print("Inventory after the SortByName hotkey (N)", player.GetInventory());
