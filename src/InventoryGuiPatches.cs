using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SortHeim
{
	// Builds the four sort buttons as clones of the game's own Take All button and wires the
	// keyboard hotkeys.
	[HarmonyPatch(typeof(InventoryGui))]
	internal static class InventoryGuiPatches
	{
		private const float Spacing = 6f;

		// In a fixed order: Name, Type, Weight, Rarity.
		private static readonly SortMode[] Modes =
		{
			SortMode.Name,
			SortMode.Type,
			SortMode.Weight,
			SortMode.Rarity,
		};

		// Encumbered may not be loaded yet, so its icon gets swapped in on a later Update once it
		// exists rather than waiting for the GUI to be rebuilt.
		private static readonly List<Image> PendingWeightIcons = new List<Image>();

		[HarmonyPostfix]
		[HarmonyPatch(nameof(InventoryGui.Awake))]
		private static void Awake_Postfix(InventoryGui __instance)
		{
			// Awake runs again whenever the GUI is rebuilt, and images queued from the previous
			// build must not carry over.
			PendingWeightIcons.Clear();
			Button template = __instance.m_takeAllButton;
			if (template == null)
			{
				SortHeimPlugin.Log.LogWarning("Could not find a button to copy; sort buttons disabled (hotkeys still work).");
				return;
			}

			var templateRect = (RectTransform)template.transform;
			float templateHeight = templateRect.rect.height;
			// The rect can still read as zero before the first layout pass, so a fixed fallback
			// height is used.
			if (templateHeight <= 1f) templateHeight = 36f;

			// Text mode clones Take All's own width, which fits a word comfortably; icon mode uses
			// buttons one and a half times the template's height wide.
			float autoWidth = SortHeimPlugin.Style.Value == ButtonStyle.Text
				? templateRect.rect.width
				: Mathf.Round(templateHeight * 1.5f);
			// The same zero-rect fallback applies to the width, in either style.
			if (autoWidth <= 1f) autoWidth = 140f;

			// A positive configured width overrides the automatic one. For example, icon mode with
			// a 36-high template gives 54 wide unless ButtonWidth is set.
			float width = SortHeimPlugin.ButtonWidth.Value > 0f ? SortHeimPlugin.ButtonWidth.Value : autoWidth;
			var size = new Vector2(width, templateHeight);

			// Clones without a tooltip of their own borrow the prefab of the first one found in the GUI.
			UITooltip tooltipSource = __instance.GetComponentsInChildren<UITooltip>(true)
				.FirstOrDefault(t => t.m_tooltipPrefab != null);

			if (SortHeimPlugin.ShowChestButtons.Value && __instance.m_container != null)
			{
				// A row stepping right so the buttons never overlap.
				for (int i = 0; i < Modes.Length; i++)
				{
					// Copied into a per-iteration local so each click lambda keeps its own mode.
					// Capturing i would leave every lambda reading the final value, 4, which is
					// past the end of Modes.
					SortMode mode = Modes[i];
					RectTransform rect = CreateButton(template, __instance.m_container, mode, "chest",
						() => InventorySorter.SortOpenContainer(mode), tooltipSource);
					// Anchored at the container's bottom-left with a top-left pivot, so the row
					// hangs below the chest panel. With width 54 the buttons sit at x 0, 60, 120
					// and 180 plus the offset.
					Place(rect, size, new Vector2(0f, 0f), new Vector2(0f, 1f),
						SortHeimPlugin.ChestButtonOffset.Value + new Vector2(i * (width + Spacing), 0f));
				}
			}

			if (SortHeimPlugin.ShowInventoryButtons.Value && __instance.m_player != null)
			{
				// A column on the player's own right edge, stepping down so none overlap.
				for (int i = 0; i < Modes.Length; i++)
				{
					SortMode mode = Modes[i];
					RectTransform rect = CreateButton(template, __instance.m_player, mode, "inventory",
						() => InventorySorter.SortPlayerInventory(mode), tooltipSource);
					// Anchored at the panel's top-right with a top-left pivot, so the column
					// starts just outside it. With height 36 the buttons sit at y 0, -42, -84 and
					// -126.
					Place(rect, size, new Vector2(1f, 1f), new Vector2(0f, 1f),
						SortHeimPlugin.InventoryButtonOffset.Value + new Vector2(0f, -i * (templateHeight + Spacing)));
				}
			}
		}

		private static void Place(RectTransform rect, Vector2 size, Vector2 anchor, Vector2 pivot, Vector2 position)
		{
			rect.anchorMin = rect.anchorMax = anchor;
			rect.pivot = pivot;
			rect.sizeDelta = size;
			rect.anchoredPosition = position;
		}

		private static RectTransform CreateButton(Button template, RectTransform parent, SortMode mode,
			string target, Action onClick, UITooltip tooltipSource)
		{
			GameObject go = Object.Instantiate(template.gameObject, parent, false);
			go.name = $"SortHeim_{target}_{mode}";

			var button = go.GetComponent<Button>();
			// A fresh event drops the listeners cloned from Take All, so a click only sorts.
			button.onClick = new Button.ButtonClickedEvent();
			button.onClick.AddListener(() => onClick());
			// The clone copies whatever interactable state Take All had when it was cloned.
			button.interactable = true;

			// The clone carries Take All's gamepad hint, and a Localize component that would
			// overwrite the caption we set ourselves.
			foreach (UIGamePad hint in go.GetComponentsInChildren<UIGamePad>(true))
			{
				if (hint.m_hint != null) Object.Destroy(hint.m_hint);
				Object.Destroy(hint);
			}
			foreach (Component localize in go.GetComponentsInChildren<Component>(true))
			{
				// Matched by type name, so any component whose class is called Localize is
				// removed, whatever its namespace.
				if (localize != null && localize.GetType().Name == "Localize") Object.Destroy(localize);
			}

			var label = go.GetComponentInChildren<TMP_Text>(true);
			// The tint is read before any caption is cleared, and falls back to white when the
			// clone has no text.
			Color tint = label != null ? label.color : Color.white;

			if (SortHeimPlugin.Style.Value == ButtonStyle.Text)
			{
				if (label != null) label.text = "Sort: " + mode;
			}
			else
			{
				switch (mode)
				{
					case SortMode.Name:
						if (label != null) label.text = "A-Z";
						break;

					case SortMode.Type:
						// The caption is emptied rather than removed, so the icon added next is
						// the only thing shown.
						if (label != null) label.text = "";
						AddIcon(go, Icons.Type, tint);
						break;

					case SortMode.Weight:
						if (label != null) label.text = "";
						Image scale = AddIcon(go, Icons.Scale, tint);
						// Queued when Encumbered is not loaded yet; Update_Postfix retries it.
						if (!TryUseEncumberedIcon(scale)) PendingWeightIcons.Add(scale);
						break;

					case SortMode.Rarity:
						if (label != null) label.text = "";
						AddIcon(go, Icons.Gem, tint);
						break;
				}
			}

			// This yields tooltips such as "Sort chest by weight" or "Sort inventory by rarity
			// (biome)".
			string what = mode == SortMode.Rarity ? "rarity (biome)" : mode.ToString().ToLowerInvariant();
			AddTooltip(go, $"Sort {target} by {what}", tooltipSource);

			// The clone inherits the template's active state, which may be off.
			go.SetActive(true);
			return (RectTransform)go.transform;
		}

		// An icon stretched to fill the button, tinted to the label's own colour.
		private static Image AddIcon(GameObject button, Sprite sprite, Color tint)
		{
			var holder = new GameObject("Icon", typeof(RectTransform), typeof(Image));
			var rect = (RectTransform)holder.transform;
			rect.SetParent(button.transform, false);
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.offsetMin = new Vector2(4f, 4f);
			rect.offsetMax = new Vector2(-4f, -4f);

			var image = holder.GetComponent<Image>();

			// Aspect preserved so the icons are not stretched out of shape.
			image.preserveAspect = true;
			image.raycastTarget = false;
			image.sprite = sprite;
			image.color = tint;
			return image;
		}

		// Returns whether the vanilla icon was available; otherwise the embedded scales stand in.
		private static bool TryUseEncumberedIcon(Image image)
		{
			Sprite encumbered = Icons.Encumbered;
			if (encumbered == null || image == null) return false;

			image.sprite = encumbered;

			// The vanilla icon carries its own artwork; let it show its own colours.
			image.color = Color.white;
			return true;
		}

		// Reuse the game's own tooltip component, borrowing the source's prefab when the clone has none.
		private static void AddTooltip(GameObject button, string text, UITooltip source)
		{
			UITooltip tooltip = button.GetComponent<UITooltip>();
			if (tooltip == null)
			{
				// When the clone has no tooltip and none was found in the GUI, the button gets no
				// tooltip at all.
				if (source == null) return;
				tooltip = button.AddComponent<UITooltip>();
				tooltip.m_tooltipPrefab = source.m_tooltipPrefab;
			}

			// Clear any topic copied from the template.
			tooltip.m_topic = "";
			tooltip.m_text = text;
		}

		// Only acts while the inventory is open.
		[HarmonyPostfix]
		[HarmonyPatch(nameof(InventoryGui.Update))]
		private static void Update_Postfix()
		{
			// Pending icons are therefore only retried while the inventory is open.
			if (!InventoryGui.IsVisible()) return;

			// Encumbered may become available after the GUI was built.
			if (PendingWeightIcons.Count > 0)
			{
				// Destroyed images compare equal to null and are dropped; images that got the
				// sprite are dropped too; the rest wait for a later frame.
				PendingWeightIcons.RemoveAll(i => i == null || TryUseEncumberedIcon(i));
			}

			// Hotkeys would otherwise fire while the player is typing in chat, at the console or
			// into a text field.
			if (IsTyping()) return;

			// The else-if chain runs at most one sort per frame, with Name winning if several keys
			// are down.
			if (SortHeimPlugin.NameKey.Value.IsDown()) InventorySorter.SortActive(SortMode.Name);
			else if (SortHeimPlugin.TypeKey.Value.IsDown()) InventorySorter.SortActive(SortMode.Type);
			else if (SortHeimPlugin.WeightKey.Value.IsDown()) InventorySorter.SortActive(SortMode.Weight);
			else if (SortHeimPlugin.RarityKey.Value.IsDown()) InventorySorter.SortActive(SortMode.Rarity);
		}

		private static bool IsTyping()
		{
			return (Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() || TextInput.IsVisible();
		}
	}
}
