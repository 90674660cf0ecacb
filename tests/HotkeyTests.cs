/*
 * Checks that a bound hotkey sorts the open chest if there is one, else the player's inventory,
 * and does nothing while chat has focus. PressForOneFrame holds the key down through exactly one
 * Gui.Update.
 */
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace SortHeim.Tests;

public class HotkeyTests : PluginTest
{
    [Fact]
    public void HotkeysSortTheOpenChestElseTheInventoryButNotWhileChatHasFocus()
    {
        Set("Hotkeys", "SortByName", new KeyboardShortcut(KeyCode.N));
        Fill(Item("Wood"), Item("Amber"));
        Bag.m_inventory.AddRange([Item("Wood", y: 1), Item("Amber", x: 1, y: 1)]);
        Open(Chest);
        var chat = new GameObject("Chat", typeof(Chat)).GetComponent<Chat>();

        // A focused chat takes the key press, so the chest keeps its fill order.
        chat.m_focused = true;
        PressForOneFrame(KeyCode.N);
        Assert.Equal(["Wood x1", "Amber x1"], Grid(Chest.m_inventory));

        chat.m_focused = false;
        PressForOneFrame(KeyCode.N);
        Assert.Equal(["Amber x1", "Wood x1"], Grid(Chest.m_inventory));
        Assert.Equal(["Wood x1", "Amber x1"], Grid(Bag));

        // With the chest closed, the same key now sorts the bag instead.
        Gui.Show(null);
        PressForOneFrame(KeyCode.N);
        Assert.Equal(["Amber x1", "Wood x1"], Grid(Bag));
    }
}
