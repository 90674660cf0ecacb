// Stand-in for Valheim's own types (the game's assembly), public as in the publicized assembly that
// modders build against: only the members SortHeim reads, and those its host sets to open the inventory,
// a chest and the world's data. No game runs behind them.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public Button m_takeAllButton;
    public RectTransform m_player;
    public RectTransform m_container;
    public Container m_currentContainer;
    public ItemDrop.ItemData m_dragItem;
    private bool m_visible;

    // Builds what the game's prefab holds: the player and chest panels, one tooltip of the GUI's own,
    // and the Take All button with its label and gamepad hint.
    public void Awake()
    {
        instance = this;
        m_player = Child(transform, "Player", 570f, 300f, typeof(UITooltip));
        m_player.GetComponent<UITooltip>().m_tooltipPrefab = new GameObject("InventoryTooltip");
        m_container = Child(transform, "Container", 570f, 300f);
        RectTransform takeAll = Child(m_container, "TakeAll", 140f, 36f, typeof(Button), typeof(UIGamePad));
        TMP_Text label = Child(takeAll, "Text", 140f, 36f, typeof(TMP_Text)).GetComponent<TMP_Text>();
        label.text = "$inventory_takeall";
        label.color = new Color(1f, 0.7f, 0.35f, 1f);
        takeAll.GetComponent<UIGamePad>().m_hint = Child(takeAll, "gamepad_hint", 36f, 36f).gameObject;
        m_takeAllButton = takeAll.GetComponent<Button>();
    }

    private static RectTransform Child(Transform parent, string name, float width, float height, params Type[] components)
    {
        var rect = (RectTransform)new GameObject(name, [typeof(RectTransform), .. components]).transform;
        rect.SetParent(parent, false);
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    // Not inlined, so that a Harmony patch on it holds when the host calls it directly.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }

    // The host's part: the inventory opens, beside a chest or none, and closes.
    public void Show(Container container)
    {
        // Only the open container and the visibility flag are set, whereas the game's Show also
        // fills and animates the panels.
        m_currentContainer = container;
        m_visible = true;
    }

    public void Hide()
    {
        m_currentContainer = null;
        m_visible = false;
    }

    public static bool IsVisible() => instance != null && instance.m_visible;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    public Inventory m_inventory = new(8, 4);

    public Inventory GetInventory() => m_inventory;
}

public class Container : MonoBehaviour
{
    public ZNetView m_nview;
    public Inventory m_inventory;

    public Inventory GetInventory() => m_inventory;
}

public class ZNetView : MonoBehaviour
{
    /// <summary>
    /// Every view counts as valid and owned unless the host clears these, whereas in the game both
    /// follow the network object's state.
    /// </summary>
    public bool m_valid = true;
    public bool m_owner = true;

    public bool IsValid() => m_valid;

    public bool IsOwner() => m_owner;
}

public class Inventory(int width, int height)
{
    public List<ItemDrop.ItemData> m_inventory = new();
    public Action m_onChanged;

    public int GetWidth() => width;

    public int GetHeight() => height;

    // The two flags are not read here; every change is reported.
    public void Changed(bool first, bool second) => m_onChanged?.Invoke();
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;

        // The stack's weight, or that of the given count unless it is -1.
        public float GetWeight(int stack) => m_shared.m_weight * (stack == -1 ? m_stack : stack);

        public class SharedData
        {
            public string m_name = "";
            public float m_weight;
            public int m_maxStackSize = 1;
            public ItemType m_itemType = ItemType.Misc;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
        }

        public enum ItemType
        {
            OneHandedWeapon, Bow, TwoHandedWeapon, Attach_Atgeir, TwoHandedWeaponLeft, Ammo, AmmoNonEquipable,
            Shield, Helmet, Chest, Legs, Hands, Shoulder, Utility, Trinket, Torch, Tool, Consumable, Material,
            Trophy, Fish, Customization, Misc,
        }
    }
}

public record struct Vector2i(int x, int y);

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<Recipe> m_recipes = new();
    public List<StatusEffect> m_StatusEffects = new();

    public void Awake() => instance = this;

    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(effect => effect.name.GetHashCode() == nameHash);
}

public class StatusEffect : UnityEngine.Object
{
    public Sprite m_icon;
}

public class SEMan
{
    /// <summary>
    /// Uses string.GetHashCode, which .NET randomizes per process, where the game uses its own
    /// stable hash; ObjectDB.GetStatusEffect here hashes the same way, so the two still match.
    /// </summary>
    public static readonly int s_statusEffectEncumbered = "Encumbered".GetHashCode();
}

public class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = [];
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new();

    public void Awake() => instance = this;
}

public class Smelter : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new();

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }
}

public class CookingStation : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new();

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }
}

public class Fermenter : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new();

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }
}

public class Localization
{
    public static Localization instance { get; } = new();

    private readonly Dictionary<string, string> m_words = new();

    public void AddWord(string key, string word) => m_words[key] = word;

    // Replaces each $token it has a word for.
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", token => m_words.TryGetValue(token.Groups[1].Value, out string word) ? word : token.Value);
}

public class Chat : MonoBehaviour
{
    public static Chat instance;

    public bool m_focused;

    public void Awake() => instance = this;

    public bool HasFocus() => m_focused;
}

public class Console : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class TextInput : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class UITooltip : MonoBehaviour
{
    public GameObject m_tooltipPrefab;
    public string m_topic = "";
    public string m_text = "";
}

public class UIGamePad : MonoBehaviour
{
    public GameObject m_hint;
}
