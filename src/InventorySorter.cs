using System;
using System.Collections.Generic;
using System.Linq;

namespace SortHeim
{
	// What each section does is mode dependent, but the mechanism is not: Valheim renders the grid
	// from each item's m_gridPos, never from list order, so a sort is a reassignment of grid positions.
	internal static class InventorySorter
	{
		// Whichever area has focus: the open chest, otherwise the player's own inventory.
		public static bool SortActive(SortMode mode)
		{
			InventoryGui gui = InventoryGui.instance;
			// While a chest is open, the hotkeys sort the chest and never the player's inventory.
			return gui != null && gui.m_currentContainer != null ? SortOpenContainer(mode) : SortPlayerInventory(mode);
		}

		public static bool SortOpenContainer(SortMode mode)
		{
			if (!CanSortNow(out InventoryGui gui)) return false;

			Container container = gui.m_currentContainer;
			if (container == null) return false;

			// Only the owner writes to a container's ZDO; anyone else's changes never stick.
			ZNetView view = container.m_nview;
			if (view == null || !view.IsValid() || !view.IsOwner())
			{
				SortHeimPlugin.Log.LogWarning("Not the owner of this container; skipping sort.");
				return false;
			}

			Inventory inventory = container.GetInventory();
			if (inventory == null) return false;

			// Nothing in a chest is pinned, so filling starts at row 0.
			Sort(inventory, mode, _ => false, 0);
			return true;
		}

		public static bool SortPlayerInventory(SortMode mode)
		{
			if (!CanSortNow(out InventoryGui _)) return false;

			Player player = Player.m_localPlayer;
			Inventory inventory = player != null ? player.GetInventory() : null;
			if (inventory == null) return false;

			bool keepHotbar = SortHeimPlugin.KeepHotbar.Value;
			bool keepEquipped = SortHeimPlugin.KeepEquipped.Value;

			// With KeepHotbar, every item in row 0 stays put; with KeepEquipped, equipped items
			// keep their cell wherever it is.
			Sort(inventory, mode,
				item => (keepHotbar && item.m_gridPos.y == 0) || (keepEquipped && item.m_equipped),
				keepHotbar ? 1 : 0);
			return true;
		}

		private static bool CanSortNow(out InventoryGui gui)
		{
			gui = InventoryGui.instance;

			// A drag carries its source position in the item itself, so moving rows under it would
			// strand the item there. Wait until the drop has landed.
			return gui != null && InventoryGui.IsVisible() && gui.m_dragItem == null;
		}

		// firstRow skips the hotbar row when it stays put.
		public static void Sort(Inventory inventory, SortMode mode, Func<ItemDrop.ItemData, bool> isPinned, int firstRow)
		{
			List<ItemDrop.ItemData> items = inventory.m_inventory;
			// An empty inventory returns before Changed is called.
			if (items.Count == 0) return;

			List<ItemDrop.ItemData> pinned = items.Where(isPinned).ToList();
			// Reading order makes Merge top up the earliest stacks first. Because LINQ ordering is
			// stable, ties left by Order keep their current relative placement.
			List<ItemDrop.ItemData> movable = items.Where(i => !isPinned(i))
				.OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x)
				.ToList();

			if (movable.Count == 0) return;

			// Merging runs before slots are assigned, so stacks emptied by it never take a cell.
			if (SortHeimPlugin.MergeStacks.Value) Merge(movable);

			List<ItemDrop.ItemData> ordered = Order(movable, mode).ToList();

			var occupied = new HashSet<Vector2i>(pinned.Select(i => i.m_gridPos));
			int width = inventory.GetWidth();
			int height = inventory.GetHeight();

			// Pinned items keep their cell; the rest fill whatever is left in reading order.
			int next = 0;
			// For example, with width 8, firstRow 1 and a pinned item at (2,1), the first three
			// items land at (0,1), (1,1) and (3,1).
			for (int y = firstRow; y < height && next < ordered.Count; y++)
			for (int x = 0; x < width && next < ordered.Count; x++)
			{
				var pos = new Vector2i(x, y);
				if (!occupied.Contains(pos)) ordered[next++].m_gridPos = pos;
			}

			// Should never happen; bail out rather than drop items.
			if (next < ordered.Count)
			{
				SortHeimPlugin.Log.LogError("Ran out of slots while sorting; aborting.");
				return;
			}

			// Emptied stacks are gone from ordered, so rebuilding from pinned plus ordered also
			// removes them from the inventory.
			items.Clear();
			items.AddRange(pinned);
			items.AddRange(ordered);

			inventory.Changed(false, false);
		}

		// Localized name, falling back to the raw token before Localization exists.
		private static string DisplayName(ItemDrop.ItemData item)
		{
			string key = item.m_shared.m_name;
			return Localization.instance != null ? Localization.instance.Localize(key) : key;
		}

		private static float WeightOf(ItemDrop.ItemData item, bool totals)
		{
			return totals ? item.GetWeight(-1) : item.m_shared.m_weight;
		}

		private static void Merge(List<ItemDrop.ItemData> items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				ItemDrop.ItemData target = items[i];
				int max = target.m_shared.m_maxStackSize;
				// Unstackable items are never merge targets.
				if (max <= 1) continue;

				// Example: max 50, target 30 and source 45 gives take 20, leaving target 50 and
				// source 25. The leftover source can still top up later targets or become one
				// itself.
				for (int j = i + 1; j < items.Count && target.m_stack < max; j++)
				{
					ItemDrop.ItemData source = items[j];
					if (source.m_stack <= 0) continue;
					if (!CanStack(target, source)) continue;

					// Top the target up rather than filling empty rows with split halves.
					int take = Math.Min(max - target.m_stack, source.m_stack);
					target.m_stack += take;
					source.m_stack -= take;
				}
			}

			// Only movable items merge; pinned stacks are never touched.
			items.RemoveAll(i => i.m_stack <= 0);
		}

		// Same name token, quality, variant and world level.
		private static bool CanStack(ItemDrop.ItemData a, ItemDrop.ItemData b)
		{
			// This compares the raw name token, not the localized display name.
			return a.m_shared.m_name == b.m_shared.m_name
				&& a.m_quality == b.m_quality
				&& a.m_variant == b.m_variant
				&& a.m_worldLevel == b.m_worldLevel;
		}

		private static IEnumerable<ItemDrop.ItemData> Order(List<ItemDrop.ItemData> items, SortMode mode)
		{
			bool descending = SortHeimPlugin.DirectionFor(mode) == SortDirection.Descending;
			var byName = StringComparer.CurrentCultureIgnoreCase;

			// Rarity tiers are resolved once rather than per comparison.
			IOrderedEnumerable<ItemDrop.ItemData> primary;
			switch (mode)
			{
				case SortMode.Weight:
					bool totals = SortHeimPlugin.UseStackTotals.Value;
					primary = descending
						? items.OrderByDescending(i => WeightOf(i, totals))
						: items.OrderBy(i => WeightOf(i, totals));
					primary = primary.ThenBy(ItemCategories.Get).ThenBy(DisplayName, byName);
					break;

				case SortMode.Type:
					primary = descending ? items.OrderByDescending(ItemCategories.Get) : items.OrderBy(ItemCategories.Get);
					primary = primary.ThenBy(DisplayName, byName);
					break;

				case SortMode.Rarity:
					var tiers = items.ToDictionary(i => i, RarityTiers.Get);

					// Unknown tiers go last in either direction.
					primary = items.OrderBy(i => tiers[i] == RarityTiers.Unknown ? 1 : 0);
					primary = descending ? primary.ThenByDescending(i => tiers[i]) : primary.ThenBy(i => tiers[i]);
					primary = primary.ThenBy(ItemCategories.Get).ThenBy(DisplayName, byName);
					break;

				default:
					primary = descending ? items.OrderByDescending(DisplayName, byName) : items.OrderBy(DisplayName, byName);
					break;
			}

			// Higher quality and fuller piles first, so the best of a name comes first in either direction.
			return primary.ThenByDescending(i => i.m_quality).ThenByDescending(i => i.m_stack);
		}
	}
}
