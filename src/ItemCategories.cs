/*
 * Assigns each item a Category key for the Type sort, first by its shared item type and, for
 * materials, by the name of its drop prefab. Get handles every non-material type in one switch,
 * while Material items go to MaterialCategory. MaterialCategory checks the exact-name table that
 * Build fills once at type load, and only then tries the suffix rules in a fixed order. All name
 * matching is ordinal and case-sensitive.
 */
using System;
using System.Collections.Generic;

namespace SortHeim
{
	// Maps items onto a sort key for the Type sort; materials are split further by prefab name.
	internal static class ItemCategories
	{
		// Declaration order is the sort order.
		public enum Category
		{
			Weapon,
			Ammo,
			Shield,
			Armor,
			Utility,
			Tool,
			Food,
			Potion,
			Wood,
			Stone,
			Ore,
			Metal,
			Hide,
			Seed,
			Material,
			Trophy,
			Fish,
			Misc,
		}

		public static Category Get(ItemDrop.ItemData item)
		{
			ItemDrop.ItemData.SharedData shared = item.m_shared;
			switch (shared.m_itemType)
			{
				case ItemDrop.ItemData.ItemType.OneHandedWeapon:
				case ItemDrop.ItemData.ItemType.Bow:
				case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
				case ItemDrop.ItemData.ItemType.Attach_Atgeir:
				case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
					return Category.Weapon;

				case ItemDrop.ItemData.ItemType.Ammo:
				case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
					return Category.Ammo;

				case ItemDrop.ItemData.ItemType.Shield:
					return Category.Shield;

				case ItemDrop.ItemData.ItemType.Helmet:
				case ItemDrop.ItemData.ItemType.Chest:
				case ItemDrop.ItemData.ItemType.Legs:
				case ItemDrop.ItemData.ItemType.Hands:
				case ItemDrop.ItemData.ItemType.Shoulder:
					return Category.Armor;

				case ItemDrop.ItemData.ItemType.Utility:
				case ItemDrop.ItemData.ItemType.Trinket:
					return Category.Utility;

				case ItemDrop.ItemData.ItemType.Torch:
				case ItemDrop.ItemData.ItemType.Tool:
					return Category.Tool;

				case ItemDrop.ItemData.ItemType.Consumable:
					// Consumables with no food value are potions and the like.
					if (shared.m_food <= 0f && shared.m_foodStamina <= 0f && shared.m_foodEitr <= 0f)
						return Category.Potion;
					// Any single positive value lands here; for example, food 0, stamina 0 and
					// eitr 10 still gives Food.
					return Category.Food;

				case ItemDrop.ItemData.ItemType.Material:
					// An item with no drop prefab passes an empty string, which matches no table
					// entry and no suffix, so it ends up as Material.
					return MaterialCategory(item.m_dropPrefab != null ? item.m_dropPrefab.name : "");

				case ItemDrop.ItemData.ItemType.Trophy:
					return Category.Trophy;

				case ItemDrop.ItemData.ItemType.Fish:
					return Category.Fish;

				default:
					// Customization, Misc and any item type added by an update.
					return Category.Misc;
			}
		}

		// Material prefabs known by name; anything else falls through to the suffix rules.
		private static readonly Dictionary<string, Category> Materials = Build(
			(Category.Wood, "Wood FineWood RoundLog ElderBark YggdrasilWood Blackwood"),
			(Category.Stone, "Stone Flint Obsidian Crystal BlackMarble Grausten"),
			(Category.Metal, "Copper Tin Bronze Iron Silver BlackMetal Flametal FlametalNew"),
			(Category.Seed, "Acorn FirCone PineCone")
		);

		/// <summary>
		/// A name listed in two groups keeps the category of the later group, because the indexer
		/// overwrites. RemoveEmptyEntries makes doubled spaces harmless.
		/// </summary>
		private static Dictionary<string, Category> Build(
			params (Category category, string names)[] groups)
		{
			var map = new Dictionary<string, Category>();
			foreach ((Category category, string names) in groups)
			{
				foreach (string name in names.Split(new[] { ' ' },
					StringSplitOptions.RemoveEmptyEntries))
				{
					map[name] = category;
				}
			}
			return map;
		}

		private static Category MaterialCategory(string prefab)
		{
			// An exact table hit wins over every suffix rule, so "Iron" is Metal even though
			// "IronScrap" would be Ore.
			if (Materials.TryGetValue(prefab, out Category category)) return category;

			if (EndsWith(prefab, "Hide") || EndsWith(prefab, "Pelt") || prefab == "LeatherScraps")
				return Category.Hide;

			if (EndsWith(prefab, "Seeds")) return Category.Seed;

			// The suffix checks run in order (hide, seeds, ore), so the first matching rule
			// decides a name.
			if (EndsWith(prefab, "Ore") || EndsWith(prefab, "OreNew") || EndsWith(prefab, "Scrap"))
				return Category.Ore;

			// Everything else is a generic material.
			return Category.Material;
		}

		private static bool EndsWith(string value, string suffix)
		{
			// Ordinal comparison is case-sensitive and ignores culture, so "wolfpelt" does not
			// match "Pelt".
			return value.EndsWith(suffix, StringComparison.Ordinal);
		}
	}
}
