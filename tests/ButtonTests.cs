/*
 * Tests for the sort buttons the plug-in adds to the inventory GUI. They check that each button
 * sorts the right grid, where the buttons sit, when a click does nothing, and how labels, icons
 * and tooltips follow the settings. Each test starts from PluginTest's fresh plug-in, bag and
 * chest. It finds buttons by their "SortHeim_<target>_<mode>" names, fires their onClick, and
 * reads the grid back in reading order.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SortHeim.Tests;

public class ButtonTests : PluginTest
{
    /// <summary>
    /// The modes come in Name, Type, Weight, Rarity order, so index i in the position assertions
    /// below is that mode's button.
    /// </summary>
    private RectTransform[] Rects(string target) =>
        new[] { "Name", "Type", "Weight", "Rarity" }.Select(mode => (RectTransform)Button($"SortHeim_{target}_{mode}").transform).ToArray();

    [Fact]
    public void ChestButtonsStandInARowUnderTheChestAndSortIt()
    {
        bool changed = false;
        // The inventory's change hook records whether the sort reported a change.
        Chest.m_inventory.m_onChanged = () => changed = true;

        // Fill puts Wood at (0,0) and Amber at (1,0), so a name sort must swap them.
        Assert.Equal(["Amber x1", "Wood x1"], SortChest(SortMode.Name, Item("Wood"), Item("Amber")));
        Assert.True(changed);

        RectTransform[] row = Rects("chest");
        Assert.All(row, rect => Assert.Contains(rect.GetComponent<Button>(), Gui.m_container.GetComponentsInChildren<Button>(true)));
        // Anchoring at the panel's bottom-left with a top-left pivot makes y -6 hang the row just
        // below the chest panel.
        Assert.All(row, rect => Assert.Equal((Vector2.zero, new Vector2(0f, 1f)), (rect.anchorMin, rect.pivot)));
        // The buttons step 60 to the right: 0, 60, 120, 180.
        Assert.Equal([new(0f, -6f), new(60f, -6f), new(120f, -6f), new(180f, -6f)], row.Select(r => r.anchoredPosition));
    }

    [Fact]
    public void InventoryButtonsStandInAColumnAndKeepTheHotbarAndEquippedItems()
    {
        // The axe sits in row 0, the hotbar. The equipped tunic takes (0,1). Stone and Amber are
        // scattered lower down.
        ItemDrop.ItemData axe = Item("Axe", x: 3), tunic = Item("Tunic", y: 1), stone = Item("Stone", x: 5, y: 3), amber = Item("Amber", x: 7, y: 2);
        tunic.m_equipped = true;
        Bag.m_inventory.AddRange([axe, tunic, stone, amber]);
        // No chest is open, so only the inventory buttons have a grid to act on.
        Open(null);

        Click("SortHeim_inventory_Name", Bag);
        // With KeepHotbar on by default, the axe stays at (3,0). The equipped tunic keeps (0,1),
        // and Amber then Stone fill the next free slots, (1,1) and (2,1).
        Assert.Equal([new(3, 0), new(0, 1), new(1, 1), new(2, 1)], new[] { axe, tunic, amber, stone }.Select(i => i.m_gridPos));

        // With the hotbar no longer kept, row 0 is sorted too. The reading order becomes Amber
        // (0,0), Axe (1,0), Stone (2,0), and the tunic still stays at (0,1).
        Set("Inventory", "KeepHotbar", false);
        Assert.Equal(["Amber x1", "Axe x1", "Stone x1", "Tunic x1"], Click("SortHeim_inventory_Name", Bag));
        Assert.Equal(new Vector2i(0, 1), tunic.m_gridPos);

        RectTransform[] column = Rects("inventory");
        Assert.All(column, rect => Assert.Contains(rect.GetComponent<Button>(), Gui.m_player.GetComponentsInChildren<Button>(true)));
        // An anchor of (1,1) pins the column to the player panel's top-right corner, and x 6 sets
        // it just outside.
        Assert.All(column, rect => Assert.Equal((Vector2.one, new Vector2(0f, 1f)), (rect.anchorMin, rect.pivot)));
        // Each button sits 42 below the last, the 36-high button of the icon test plus 6.
        Assert.Equal([new(6f, 0f), new(6f, -42f), new(6f, -84f), new(6f, -126f)], column.Select(r => r.anchoredPosition));
    }

    [Fact]
    public void NothingIsSortedForAnotherOwnerWhileAnItemIsDraggedOrWhileTheInventoryIsHidden()
    {
        // The chest's view reports another owner, so the click only logs a message and the fill
        // order stays.
        Chest.m_nview.m_owner = false;
        string log = Output(() => Assert.Equal(["Wood x1", "Amber x1"], SortChest(SortMode.Name, Item("Wood"), Item("Amber"))));
        Assert.Contains("Not the owner of this container", log);

        Chest.m_nview.m_owner = true;
        // An item held on the cursor also blocks sorting, even in an owned chest.
        Gui.m_dragItem = Item("Stone");
        Assert.Equal(["Wood x1", "Amber x1"], Click("SortHeim_chest_Name", Chest.m_inventory));

        Gui.m_dragItem = null;
        Bag.m_inventory.AddRange([Item("Wood", y: 1), Item("Amber", x: 1, y: 1)]);
        // Once the GUI is hidden, the inventory button leaves the bag as it is.
        Gui.Hide();
        Assert.Equal(["Wood x1", "Amber x1"], Click("SortHeim_inventory_Name", Bag));
    }

    [Fact]
    public void IconButtonsCarryTintedIconsAndTooltipsAndTakeTheEncumberedIconOnALaterUpdate()
    {
        // Icons is the default style, so the Name button shows the text "A-Z" and the Type button
        // shows a sprite tinted like that text.
        Open(Chest);
        TMP_Text label = Button("SortHeim_chest_Name").gameObject.GetComponentInChildren<TMP_Text>(true);
        Assert.Equal("A-Z", label.text);
        Image type = Button("SortHeim_chest_Type").gameObject.GetComponentInChildren<Image>(true);
        Assert.Equal(32, type.sprite.texture.width);
        Assert.Equal(label.color, type.color);
        Assert.Equal(new Vector2(54f, 36f), ((RectTransform)Button("SortHeim_chest_Type").transform).sizeDelta);
        Assert.Equal("Sort chest by name", Button("SortHeim_chest_Name").GetComponent<UITooltip>().m_text);
        Assert.Equal("Sort inventory by rarity (biome)", Button("SortHeim_inventory_Rarity").GetComponent<UITooltip>().m_text);
        // The sort buttons get no gamepad hint child, while the take-all button keeps its own
        // UIGamePad hint.
        Assert.DoesNotContain(Button("SortHeim_chest_Name").GetComponentsInChildren<Transform>(true), t => t.name == "gamepad_hint");
        Assert.NotNull(Gui.m_takeAllButton.GetComponentsInChildren<UIGamePad>(true).Single().m_hint);

        // The Weight button's sprite becomes the Encumbered icon only on a Gui.Update after an
        // ObjectDB holding it exists, and that icon is left untinted.
        Image scale = Button("SortHeim_chest_Weight").gameObject.GetComponentInChildren<Image>(true);
        var icon = new Sprite();
        new GameObject("ObjectDB", typeof(ObjectDB)).GetComponent<ObjectDB>().m_StatusEffects.Add(new StatusEffect { name = "Encumbered", m_icon = icon });
        Assert.NotSame(icon, scale.sprite);
        Gui.Update();
        Assert.Same(icon, scale.sprite);
        Assert.Equal(Color.white, scale.color);
    }

    [Fact]
    public void TextButtonsAreLabelledByModeAndSizedBySettings()
    {
        // Both settings are set before Open, so the buttons are built with them.
        Set("UI", "ButtonStyle", ButtonStyle.Text);
        Set("UI", "ButtonWidth", 100f);
        Open(Chest);

        Button weight = Button("SortHeim_chest_Weight");
        Assert.Equal("Sort: Weight", weight.gameObject.GetComponentInChildren<TMP_Text>(true).text);
        Assert.Empty(weight.GetComponentsInChildren<Image>(true));
        Assert.Equal(new Vector2(100f, 36f), ((RectTransform)weight.transform).sizeDelta);
    }
}
