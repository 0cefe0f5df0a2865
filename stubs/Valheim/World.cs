// Stand-in for the game's world (assembly_valheim): the player, chests and their inventories, items
// and recipes, carts, ships, wards, the camera, the network view and the game's input wrapper. Plain
// behaviour only, what the plug-in and the host use.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct Vector2i(int x, int y)
{
    public int x = x, y = y;
}

public class Skills
{
    public enum SkillType { None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, Crossbows, ElementalMagic, BloodMagic, Unarmed, Pickaxes }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, TwoHandedWeapon, TwoHandedWeaponLeft, Bow, Attach_Atgeir, Shield,
            Helmet, Chest, Legs, Hands, Shoulder, Utility, Trinket, Ammo, AmmoNonEquipable, Torch, Tool, Trophy, Fish,
            Customization, Misc,
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public Sprite m_icon;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public Vector2i m_gridPos;

        public Sprite GetIcon() => m_shared.m_icon;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Inventory(string name, int width, int height)
{
    private readonly List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    public string GetName() => name;
    public int GetWidth() => width;
    public int GetHeight() => height;
    public List<ItemDrop.ItemData> GetAllItems() => m_items;

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_items.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public void AddItem(ItemDrop prefab, int stack, int x, int y) =>
        m_items.Add(new ItemDrop.ItemData { m_shared = prefab.m_itemData.m_shared, m_stack = stack, m_gridPos = new Vector2i(x, y) });
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
    }

    /// <summary>The id of the player who built it; 0 for a piece the world made.</summary>
    public long m_creator;

    public long GetCreator() => m_creator;
    public bool IsPlacedByPlayer() => m_creator != 0;
}

public class Container : MonoBehaviour
{
    public enum PrivacySetting { Private, Public }

    public string m_name = "$piece_chest";
    public int m_width = 5;
    public int m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public bool m_checkGuardStone = true;
    public ZNetView m_nview;
    public Wagon m_wagon;
    private Inventory m_inventory;

    private void Awake()
    {
        m_nview = GetComponentInParent<ZNetView>();
        m_wagon = GetComponentInParent<Wagon>();
        m_inventory = new Inventory(m_name, m_width, m_height);
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>A private chest opens for its builder only.</summary>
    public bool CheckAccess(long playerID)
    {
        var piece = GetComponentInParent<Piece>();
        return m_privacy == PrivacySetting.Public || (piece && piece.GetCreator() == playerID);
    }
}

public class Wagon : MonoBehaviour { }

public class Ship : MonoBehaviour { }

public class TombStone : MonoBehaviour { }

/// <summary>A ward: inside its radius only its owner and the players it permits may open chests.</summary>
public class PrivateArea : MonoBehaviour
{
    public float m_radius = 32f;
    public long m_owner;
    public List<long> m_permitted = new List<long>();

    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
    {
        long id = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0;
        return FindObjectsOfType<PrivateArea>().All(area =>
            Vector3.Distance(area.transform.position, point) > area.m_radius + radius ||
            area.m_owner == id || area.m_permitted.Contains(id));
    }
}

public class ZNetView : MonoBehaviour
{
    public bool m_valid = true;

    public bool IsValid() => m_valid;
}

public struct SimulationDistance
{
    public int NearSimulationDistance;
    public bool IsClassic;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public SimulationDistance m_simulationDistance = new SimulationDistance { NearSimulationDistance = 2, IsClassic = true };

    private void Awake() => instance = this;

    public SimulationDistance GetSyncedSimulationDistance() => m_simulationDistance;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public long m_playerID = 1;
    public bool m_dead;
    public float m_speed = 4f;
    public readonly Inventory m_inventory = new Inventory("$inventory", 8, 4);
    public readonly List<Recipe> m_knownRecipes = new List<Recipe>();

    private void Awake() => m_localPlayer = this;

    public long GetPlayerID() => m_playerID;
    public bool IsDead() => m_dead;
    public Inventory GetInventory() => m_inventory;

    public void Message(MessageHud.MessageType type, string msg)
    {
        if (MessageHud.instance) MessageHud.instance.ShowMessage(type, msg);
    }

    /// <summary>Whether the player moves and acts on keys this frame.</summary>
    public bool TakeInput() => !m_dead && !InventoryGui.IsVisible() && GetComponent<PlayerController>().TakeInput();

    // W and S walk along the camera's facing.
    private void Update()
    {
        if (!TakeInput()) return;
        Vector3 ahead = Utils.GetMainCamera() ? Utils.GetMainCamera().transform.forward : Vector3.forward;
        ahead.y = 0f;
        float step = (ZInput.GetKey(KeyCode.W, true) ? 1f : 0f) - (ZInput.GetKey(KeyCode.S, true) ? 1f : 0f);
        transform.position += ahead.normalized * (step * m_speed * Time.deltaTime);
    }
}

public class PlayerController : MonoBehaviour
{
    /// <summary>Not while a text input, the menu, the console or the chat is up.</summary>
    public bool TakeInput() =>
        !TextInput.IsVisible() && !Menu.IsVisible() && !Console.IsVisible() && !(Chat.instance && Chat.instance.HasFocus());
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public float m_distance = 4f;
    public float m_minDistance = 1f;
    public float m_maxDistance = 10f;
    public bool m_freeFly;

    private void Awake() => instance = this;

    public static bool InFreeFly() => instance && instance.m_freeFly;

    private void LateUpdate()
    {
        UpdateCamera();
        UpdateMouseCapture();
    }

    /// <summary>The wheel zooms; the camera stands behind the player.</summary>
    public void UpdateCamera()
    {
        if (ZInput.GetMouseScrollWheel() != 0f)
            m_distance = Mathf.Clamp(m_distance - ZInput.GetMouseScrollWheel(), m_minDistance, m_maxDistance);
        if (Player.m_localPlayer)
            transform.position = Player.m_localPlayer.transform.position + Vector3.up * 2f - transform.forward.normalized * m_distance;
    }

    /// <summary>During play the cursor is locked and hidden; a screen or a text input frees it.</summary>
    public void UpdateMouseCapture()
    {
        bool free = InventoryGui.IsVisible() || Menu.IsVisible() || Console.IsVisible() || TextInput.IsVisible() || Minimap.IsOpen();
        ZCursor.LockState = free ? CursorLockMode.None : CursorLockMode.Locked;
        ZCursor.Visible = free;
    }
}

public static class ZCursor
{
    public static CursorLockMode LockState { get; set; }
    public static bool Visible { get; set; }

    public static void Show() => Visible = true;
}

/// <summary>The game's input wrapper over the engine's Input; named buttons map to keys.</summary>
public static class ZInput
{
    private static readonly Dictionary<string, KeyCode> s_buttons = new Dictionary<string, KeyCode> { ["Inventory"] = KeyCode.Tab, ["Use"] = KeyCode.E };
    private static readonly HashSet<string> s_reset = new HashSet<string>();
    private static int s_resetFrame;

    public static Vector2 pointerPosition => Input.mousePosition;

    // The second argument says whether the game's input blocking applies; the stand-in blocks no keys.
    public static bool GetKeyDown(KeyCode key, bool useBlocking = true) => Input.GetKeyDown(key);
    public static bool GetKey(KeyCode key, bool useBlocking = true) => Input.GetKey(key);
    public static float GetMouseScrollWheel() => Input.mouseScrollDelta.y;

    public static bool GetButtonDown(string name) =>
        !Reset().Contains(name) && s_buttons.TryGetValue(name, out KeyCode key) && Input.GetKeyDown(key);

    /// <summary>The button reads as not pressed for the rest of this frame.</summary>
    public static void ResetButtonStatus(string name) => Reset().Add(name);

    private static HashSet<string> Reset()
    {
        if (s_resetFrame != Time.frameCount) s_reset.Clear();
        s_resetFrame = Time.frameCount;
        return s_reset;
    }
}

public static class Utils
{
    public static Camera GetMainCamera() => Camera.main;
}
