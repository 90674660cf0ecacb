/*
 * Checks the order each sort mode gives the chest, along with stack merging and the TierOverrides
 * setting. Each test sorts once through SortChest, then changes a setting and clicks again on the
 * already sorted chest. This shows that a setting takes effect without reopening the GUI.
 */
using UnityEngine;
using Xunit;
using static ItemDrop.ItemData;

namespace SortHeim.Tests;

public class SortTests : PluginTest
{
    [Fact]
    public void NameSortUsesLocalizedNamesThenHigherQualityAndFullerStacksInEitherDirection()
    {
        Localization.instance.AddWord("a_zebra", "Zebra");
        // With merging off, the three Birch stacks stay apart and the tie-breaks show: quality 2
        // first, then the stack of 5 before the stack of 1.
        Set("Sorting", "MergeStacks", false);

        Assert.Equal(["Birch x2", "Birch x5", "Birch x1", "Zebra x1"],
            SortChest(SortMode.Name, Item("Birch"), Item("Zebra", name: "$a_zebra"), Item("Birch", 5), Item("Birch", 2, quality: 2)));

        Set("Sorting", "NameDirection", SortDirection.Descending);
        // Descending order flips the names, but ties among the Birch stacks keep the same order.
        Assert.Equal(["Zebra x1", "Birch x2", "Birch x5", "Birch x1"], Click("SortHeim_chest_Name", Chest.m_inventory));
    }

    [Fact]
    public void TypeSortFollowsTheCategoryOrderWithMaterialsSplitByPrefabThenName()
    {
        // Expected: weapon, consumable, then the materials as Wood, CopperOre, Copper, Tin, Resin,
        // and the trophy last.
        Assert.Equal(["Sword x1", "Mead x1", "Wood x1", "CopperOre x1", "Copper x1", "Tin x1", "Resin x1", "TrophyBoar x1"],
            SortChest(SortMode.Type, Item("TrophyBoar", type: ItemType.Trophy), Item("Tin"), Item("Resin"), Item("CopperOre"),
                Item("Mead", type: ItemType.Consumable), Item("Copper"), Item("Wood"), Item("Sword", type: ItemType.OneHandedWeapon)));
    }

    [Fact]
    public void WeightSortWeighsStacksOrSingleItemsThenTypeAndName()
    {
        // By default the totals go heaviest first: Stone 10×2=20, Flint 6×2=12, Iron 1×12=12,
        // Feathers 50×0.1=5. Flint and Iron tie at 12, and both are materials, so the name puts
        // Flint first.
        Assert.Equal(["Stone x10", "Flint x6", "Iron x1", "Feathers x50"],
            SortChest(SortMode.Weight, Item("Feathers", 50, weight: 0.1f), Item("Iron", weight: 12f), Item("Stone", 10, weight: 2f), Item("Flint", 6, weight: 2f)));

        Set("Sorting", "UseStackTotals", false);
        Set("Sorting", "WeightDirection", SortDirection.Ascending);
        // By single weight, ascending: Feathers 0.1, then Flint and Stone at 2 (ordered by name),
        // then Iron 12.
        Assert.Equal(["Feathers x50", "Flint x6", "Stone x10", "Iron x1"], Click("SortHeim_chest_Weight", Chest.m_inventory));
    }

    [Fact]
    public void MergeTopsUpStacksOfTheSameQualityAndDropsEmptiedOnes()
    {
        // The quality-1 stacks add up to 30+40+10=80 and become 50 and 30, and the emptied stack
        // is removed. The quality-2 stack of 10 stays separate and sorts first, so four stacks
        // become three.
        Assert.Equal(["Wood x10", "Wood x50", "Wood x30"],
            SortChest(SortMode.Name, Item("Wood", 30), Item("Wood", 40), Item("Wood", 10, quality: 2), Item("Wood", 10)));
        Assert.Equal(3, Chest.m_inventory.m_inventory.Count);
    }

    // Lantern: an artisan table recipe from Resin; Sausages: a cauldron recipe from Entrails; Silver: smelted
    // from SilverOre; Mystery: no tier at all.
    private static void LoadWorld()
    {
        ItemDrop Drop(string name) => new GameObject(name, typeof(ItemDrop)).GetComponent<ItemDrop>();
        Recipe Recipe(string item, string station, string ingredient)
        {
            var table = new GameObject(station, typeof(CraftingStation)).GetComponent<CraftingStation>();
            table.m_name = station;
            return new() { m_item = Drop(item), m_craftingStation = table, m_resources = [new Piece.Requirement { m_resItem = Drop(ingredient) }] };
        }

        ObjectDB db = new GameObject("ObjectDB", typeof(ObjectDB)).GetComponent<ObjectDB>();
        db.m_recipes.AddRange([Recipe("Lantern", "$piece_artisanstation", "Resin"), Recipe("Sausages", "$piece_cauldron", "Entrails")]);
        var smelter = new GameObject("smelter", typeof(Smelter));
        smelter.GetComponent<Smelter>().m_conversion.Add(new Smelter.ItemConversion { m_from = Drop("SilverOre"), m_to = Drop("Silver") });
        new GameObject("_NetScene", typeof(ZNetScene)).GetComponent<ZNetScene>().m_prefabs.Add(smelter);
    }

    [Fact]
    public void RaritySortUsesBaseAndDerivedTiersWithUnknownLastInEitherDirection()
    {
        LoadWorld();
        // Descending tiers put Grausten first, and Mystery, with no tier, goes last.
        Assert.Equal(["Grausten x1", "Lantern x1", "Silver x1", "Sausages x1", "Wood x1", "Mystery x1"],
            SortChest(SortMode.Rarity, Item("Mystery"), Item("Wood"), Item("Sausages"), Item("Grausten"), Item("Silver"), Item("Lantern")));

        Set("Sorting", "RarityDirection", SortDirection.Ascending);
        // In ascending order Mystery is still last.
        Assert.Equal(["Wood x1", "Sausages x1", "Silver x1", "Lantern x1", "Grausten x1", "Mystery x1"], Click("SortHeim_chest_Rarity", Chest.m_inventory));
    }

    [Fact]
    public void TierOverridesApplyAtOnceAndMalformedEntriesAreSkippedWithAWarning()
    {
        LoadWorld();
        Assert.Equal(["Grausten x1", "Wood x1", "Mystery x1"], SortChest(SortMode.Rarity, Item("Mystery"), Item("Wood"), Item("Grausten")));

        string log = Output(() =>
        {
            // The valid pair gives Mystery tier 7 on the next click, lifting it above Grausten.
            // "Wood" has no "=", so it is skipped.
            Set("Sorting", "TierOverrides", "Mystery=7, Wood");
            Assert.Equal(["Mystery x1", "Grausten x1", "Wood x1"], Click("SortHeim_chest_Rarity", Chest.m_inventory));
        });
        Assert.Contains("Ignoring malformed TierOverrides entry 'Wood'", log);
    }
}
