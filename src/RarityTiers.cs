using System;
using System.Collections.Generic;

namespace SortHeim;

/// <summary>
/// Maps an item to its rarity tier: the earliest game progression tier its data first
/// appears in. Tier 0 is Meadows ... tier 6 is Ashlands; tier 7 (Deep North) is only
/// reachable through overrides.
/// Tiers are a hand-tuned table for base items; unknown prefabs fall back to deriving a
/// tier from their crafting recipe and conversion sources — each item's tier is the min,
/// over every recipe or conversion that can make it, of the highest tier among
/// that recipe's ingredients and crafting station.
/// </summary>
internal static class RarityTiers
{
    public const int Unknown = -1;

    // Base (non-crafted) item names, one string per tier; derived items take the tier of
    // their rarest crafting ingredient or station.
    private static readonly string[] BaseTable =
    {
        // 0 Meadows
        "Wood Stone Flint Resin LeatherScraps DeerHide DeerMeat RawMeat " +
            "NeckTail Feathers Raspberry Mushroom Dandelion Honey QueenBee " +
            "TrophyBoar TrophyDeer TrophyNeck TrophyEikthyr HardAntler " +
            "FishRaw BeechSeeds Coins",
        // 1 Black Forest
        "CopperOre TinOre RoundLog FineWood Blueberries Carrot CarrotSeeds " +
            "MushroomYellow GreydwarfEye SurtlingCore AncientSeed " +
            "TrophyGreydwarf TrophyGreydwarfBrute TrophyGreydwarfShaman " +
            "TrophySkeleton TrophySkeletonHildir TrophyTheElder " +
            "TrophyForestTroll TrollHide BoneFragments Thistle FirCone PineCone " +
            "CryptKey Amber AmberPearl Ruby " +
            "TrophyBjorn BjornHide BjornPaw BjornMeat",
        // 2 Swamp
        "IronScrap IronOre Ooze Bloodbag Guck Entrails " +
            "Chain WitheredBone ElderBark Turnip TurnipSeeds " +
            "TrophyDraugr TrophyDraugrElite TrophyDraugrFem TrophyBlob " +
            "TrophyLeech TrophySkeletonPoison TrophyWraith TrophyBonemass " +
            "TrophyAbomination TrophySurtling " +
            "Wishbone SerpentMeat SerpentScale TrophySerpent " +
            "Root SilverNecklace",
        // 3 Mountain
        "SilverOre WolfPelt WolfFang WolfMeat FreezeGland Obsidian Crystal " +
            "TrophyWolf TrophyFenring TrophyCultist TrophyCultist_Hildir " +
            "TrophyHatchling TrophySGolem TrophyUlv TrophyDragonQueen " +
            "DragonEgg DragonTear " +
            "Onion OnionSeeds WolfHairBundle",
        // 4 Plains
        "BlackMetalScrap Barley Flax Needle LoxMeat LoxPelt Tar Cloudberry " +
            "TrophyDeathsquito TrophyGoblin TrophyGoblinBrute " +
            "TrophyGoblinShaman TrophyGoblinBruteBrosBrute " +
            "TrophyGoblinBruteBrosShaman TrophyBjornUndead TrophyLox " +
            "TrophyGrowth TrophyGoblinKing YagluthDrop " +
            "GoblinTotem ChickenMeat ChickenEgg",
        // 5 Mistlands
        "YggdrasilWood BlackMarble BlackCore Sap " +
            "Softtissue Carapace Mandible BugMeat GiantBloodSack " +
            "HareMeat ScaleHide Bilebag " +
            "RoyalJelly " +
            "MushroomJotunPuffs MushroomMagecap " +
            "TrophyHare TrophySeeker TrophySeekerBrute TrophyTick " +
            "TrophyGjall TrophyDvergr TrophySeekerQueen " +
            "QueenDrop DvergrNeedle DvergrKeyFragment Wisp",
        // 6 Ashlands
        "Grausten Blackwood FlametalOreNew CharredBone CelestialFeather " +
            "MorgenSinew MorgenHeart AskHide AskBladder " +
            "AsksvinMeat VoltureMeat VoltureEgg BoneMawSerpentMeat " +
            "BonemawSerpentTooth " +
            "ProustitePowder SulfurStone MoltenCore " +
            "Fiddleheadfern MushroomSmokePuff Vineberry VineberrySeeds " +
            "TrophyAsksvin TrophyCharredArcher TrophyCharredMelee TrophyCharredMage " +
            "TrophyFallenValkyrie TrophyMorgen TrophyVolture TrophyBonemawSerpent " +
            "Trophy_BoneMawSerpent TrophyFader FaderDrop",
    };

    // Crafting station -> tiers, for derivation: builders need to reach the station first.
    // Keyed by the station's localization token (its m_name).
    private static readonly Dictionary<string, int> StationTiers = new()
    {
        { "$piece_workbench", 0 },
        { "$piece_forge", 1 },
        { "$piece_cauldron", 1 },
        { "$piece_stonecutter", 1 },
        { "$piece_artisanstation", 4 },
        { "$piece_blackforge", 5 },
        { "$piece_magetable", 5 },
    };

    private class Source
    {
        public int StationTier;
        public readonly List<string> Ingredients = new();
    }

    private static Dictionary<string, int> _base;
    private static Dictionary<string, List<Source>> _sources;
    private static readonly Dictionary<string, int> Cache = new();

    // The ObjectDB instance the derived table was built from; rebuilt when the active
    // instance changes (i.e. after logging out and back in), and ignored while no world
    // is loaded (so menu-time probing can't freeze a world-less table).
    private static ObjectDB _builtFor;

    /// <summary>Forget the derived table; the next lookup rebuilds it.</summary>
    public static void Invalidate()
    {
        _builtFor = null;
        Cache.Clear();
    }

    public static int Get(ItemDrop.ItemData item)
    {
        var prefab = item.m_dropPrefab;
        if (prefab == null)
            return Unknown;
        EnsureBuilt();
        return Resolve(prefab.name, new HashSet<string>());
    }

    private static void EnsureBuilt()
    {
        var db = ObjectDB.instance;
        if (db != null && db == _builtFor)
            return;
        Cache.Clear();

        _base = new Dictionary<string, int>();
        for (int tier = 0; tier < BaseTable.Length; tier++)
            foreach (var name in BaseTable[tier].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                _base[name] = tier;
        ApplyOverrides(_base);

        _sources = new Dictionary<string, List<Source>>();
        if (db != null)
            AddRecipes(db);
        if (ZNetScene.instance != null)
            AddConversions(ZNetScene.instance);
        _builtFor = db != null && ZNetScene.instance != null ? db : null;
    }

    // Lets anyone retune the table from the config without a rebuild.
    private static void ApplyOverrides(Dictionary<string, int> table)
    {
        var overrides = SortHeimPlugin.TierOverrides.Value;
        foreach (var entry in overrides.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = entry.Split('=');
            if (parts.Length == 2 && int.TryParse(parts[1].Trim(), out int tier))
                table[parts[0].Trim()] = tier;
            else
                SortHeimPlugin.Log.LogWarning($"Ignoring malformed TierOverrides entry '{entry.Trim()}'");
        }
    }

    private static void AddRecipes(ObjectDB db)
    {
        foreach (var recipe in db.m_recipes)
        {
            if (recipe == null || recipe.m_item == null || recipe.m_resources == null)
                continue;
            var source = new Source();
            if (recipe.m_craftingStation != null)
                StationTiers.TryGetValue(recipe.m_craftingStation.m_name, out source.StationTier);
            foreach (var req in recipe.m_resources)
                if (req != null && req.m_resItem != null)
                    source.Ingredients.Add(req.m_resItem.name);
            AddSource(recipe.m_item.name, source);
        }
    }

    // Smelter, cooking station and fermenter conversions also count as a way to make
    // their product, with the input item as the only ingredient.
    private static void AddConversions(ZNetScene scene)
    {
        foreach (var prefab in scene.m_prefabs)
        {
            if (prefab == null)
                continue;
            if (prefab.GetComponent<Smelter>() is { } smelter)
                foreach (var conv in smelter.m_conversion)
                    AddConversion(conv?.m_from, conv?.m_to);
            if (prefab.GetComponent<CookingStation>() is { } cooker)
                foreach (var conv in cooker.m_conversion)
                    AddConversion(conv?.m_from, conv?.m_to);
            if (prefab.GetComponent<Fermenter>() is { } fermenter)
                foreach (var conv in fermenter.m_conversion)
                    AddConversion(conv?.m_from, conv?.m_to);
        }
    }

    private static void AddConversion(ItemDrop from, ItemDrop to)
    {
        if (from == null || to == null)
            return;
        var source = new Source();
        source.Ingredients.Add(from.name);
        AddSource(to.name, source);
    }

    private static void AddSource(string product, Source source)
    {
        if (!_sources.TryGetValue(product, out var list))
            _sources[product] = list = new List<Source>();
        list.Add(source);
    }

    private static int Resolve(string name, HashSet<string> visiting)
    {
        if (_base.TryGetValue(name, out int tier))
            return tier;
        if (Cache.TryGetValue(name, out tier))
            return tier;
        if (!_sources.TryGetValue(name, out var recipes))
            return Unknown;
        if (!visiting.Add(name))
            return Unknown; // a recipe cycle; drop just this branch

        int best = int.MaxValue;
        foreach (var recipe in recipes)
        {
            int need = recipe.StationTier;
            foreach (var ingredient in recipe.Ingredients)
                need = Math.Max(need, Resolve(ingredient, visiting));
            best = Math.Min(best, need);
        }
        visiting.Remove(name);

        tier = best == int.MaxValue ? Unknown : best;
        Cache[name] = tier;
        return tier;
    }
}
