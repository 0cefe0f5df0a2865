// Stand-in for the game's scenes (assembly_valheim): builds the screens as the game does at its start,
// then the player and a world of items, recipes, chests and wards, for the host to play in.
using System;
using System.Linq;
using GUIFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class StandInGame
{
    public static readonly Sprite SlotSprite = new Sprite("item_slot");
    public static readonly Sprite PanelSprite = new Sprite("woodpanel");
    public static readonly TMP_FontAsset Font = new TMP_FontAsset("Norse");

    /// <summary>The GUI's root canvas with the HUD, the build menu's search box, the screens and the inventory, the camera and the network.</summary>
    public static void BuildScreens()
    {
        Localization.instance = new Localization();
        Word("hud_search", "Search");
        Word("hud_searchhint", "Type to find a piece");
        Word("inventory_takeall", "Take all");

        var gui = Node("GUI", null, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, typeof(Canvas), typeof(GraphicRaycaster));
        foreach (Type screen in new[] { typeof(Menu), typeof(Console), typeof(Chat), typeof(Minimap), typeof(StoreGui), typeof(TextInput), typeof(MessageHud) })
            Node(screen.Name, gui.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, screen);

        var hud = Node("Hud", gui.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, typeof(Hud)).GetComponent<Hud>();
        hud.m_rootObject = Node("hudroot", hud.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        var buildHud = Node("BuildHud", hud.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, typeof(BuildHud));
        buildHud.SetActive(false);
        hud.m_buildUi = buildHud.GetComponent<BuildHud>();
        var field = Node("SearchField", buildHud.transform, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -40f), new Vector2(300f, 32f), typeof(Image), typeof(GuiInputField)).GetComponent<GuiInputField>();
        field.textViewport = (RectTransform)Node("Text Area", field.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero).transform;
        field.placeholder = Text("Placeholder", field.textViewport, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, "$hud_search");
        field.textComponent = Text("Text", field.textViewport, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, null);
        Text("SearchBarHint", field.transform, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, -20f), new Vector2(300f, 20f), "$hud_searchhint");
        hud.m_buildUi.m_searchField = field;

        var inventory = Node("Inventory_screen", gui.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, typeof(InventoryGui)).GetComponent<InventoryGui>();
        var prefab = Node("InventoryElement", inventory.transform, new Vector2(0f, 1f), new Vector2(0f, 1f), Vector2.zero, new Vector2(64f, 64f), typeof(Image), typeof(InventoryElement));
        prefab.SetActive(false);
        prefab.GetComponent<Image>().sprite = SlotSprite;
        var element = prefab.GetComponent<InventoryElement>();
        element.m_icon = Node("icon", prefab.transform, Vector2.zero, Vector2.one, Vector2.zero, new Vector2(-8f, -8f), typeof(Image)).GetComponent<Image>();
        element.m_amount = Text("amount", prefab.transform, new Vector2(1f, 0f), new Vector2(1f, 0f), Vector2.zero, new Vector2(40f, 20f), null);

        inventory.m_root = Node("root", inventory.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        inventory.m_root.SetActive(false);
        inventory.m_player = Panel("Player", inventory.m_root.transform, new Vector2(0f, -220f), new Vector2(600f, 330f));
        inventory.m_playerGrid = Grid("PlayerGrid", inventory.m_player, prefab);
        inventory.m_container = Panel("Container", inventory.m_root.transform, new Vector2(0f, 200f), new Vector2(600f, 330f));
        inventory.m_containerName = Text("Name", inventory.m_container, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -20f), new Vector2(400f, 30f), null);
        inventory.m_containerName.color = new Color(1f, 0.8f, 0.45f);
        inventory.m_containerGrid = Grid("ContainerGrid", inventory.m_container, prefab);
        var takeAll = Node("TakeAll", inventory.m_container, new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(-90f, 30f), new Vector2(160f, 36f), typeof(Image), typeof(Button), typeof(UIGamePad));
        takeAll.GetComponent<UIGamePad>().m_zinputKey = "JoyButtonX";
        inventory.m_takeAllButton = takeAll.GetComponent<Button>();
        inventory.m_takeAllButton.onClick.AddListener(TakeAll);
        Text("Text", takeAll.transform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, "$inventory_takeall");
        Text("gamepad_hint (0)", takeAll.transform, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(-20f, 0f), new Vector2(30f, 30f), null).text = "X";
        inventory.m_container.gameObject.SetActive(false);
        inventory.m_crafting = Panel("Crafting", inventory.m_root.transform, new Vector2(-650f, 0f), new Vector2(560f, 740f));

        var camera = new GameObject("Main Camera", typeof(Camera), typeof(GameCamera));
        camera.transform.position = new Vector3(0f, 2f, -4f);
        new GameObject("ZNet", typeof(ZNet));
    }

    public static Player SpawnPlayer(Vector3 position)
    {
        var player = new GameObject("Player", typeof(PlayerController), typeof(Player));
        player.transform.position = position;
        return player.GetComponent<Player>();
    }

    public static void Word(string token, string word) => Localization.instance.m_words[token] = word;

    public static ItemDrop Item(string token, string word, ItemDrop.ItemData.ItemType type, Skills.SkillType skill = Skills.SkillType.None, float food = 0f)
    {
        Word(token.TrimStart('$'), word);
        var item = new GameObject(token.TrimStart('$'), typeof(ItemDrop));
        item.SetActive(false);
        item.GetComponent<ItemDrop>().m_itemData.m_shared = new ItemDrop.ItemData.SharedData
        {
            m_name = token, m_itemType = type, m_skillType = skill, m_food = food, m_icon = new Sprite("icon " + word),
        };
        return item.GetComponent<ItemDrop>();
    }

    /// <summary>A recipe the local player knows.</summary>
    public static Recipe Recipe(ItemDrop result, params ItemDrop[] resources)
    {
        var recipe = new Recipe { name = "Recipe_" + result.name, m_item = result, m_resources = Array.ConvertAll(resources, r => new Piece.Requirement { m_resItem = r }) };
        Player.m_localPlayer.m_knownRecipes.Add(recipe);
        return recipe;
    }

    /// <summary>
    /// A chest built by the local player, with the given items in its first slots; setup changes
    /// it before it wakes.
    /// </summary>
    public static Container Chest(string name, string word, Vector3 position, Transform parent = null, Action<GameObject> setup = null, params (ItemDrop item, int stack)[] items)
    {
        Word(name.TrimStart('$'), word);
        var chest = new GameObject(name.TrimStart('$'));
        chest.SetActive(false);
        chest.transform.SetParent(parent, false);
        chest.transform.position = position;
        chest.AddComponent<ZNetView>();
        chest.AddComponent<Piece>().m_creator = Player.m_localPlayer.GetPlayerID();
        var container = chest.AddComponent<Container>();
        container.m_name = name;
        setup?.Invoke(chest);
        chest.SetActive(true);
        for (int i = 0; i < items.Length; i++)
            container.GetInventory().AddItem(items[i].item, items[i].stack, i % container.m_width, i / container.m_width);
        return container;
    }

    public static PrivateArea Ward(Vector3 position, long owner)
    {
        var ward = new GameObject("guard_stone", typeof(PrivateArea));
        ward.transform.position = position;
        ward.GetComponent<PrivateArea>().m_owner = owner;
        return ward.GetComponent<PrivateArea>();
    }

    // Moves every item of the open chest into the player's inventory, in the first free slots.
    private static void TakeAll()
    {
        Inventory from = InventoryGui.instance.m_currentContainer.GetInventory(), to = Player.m_localPlayer.GetInventory();
        // Each item moves whole into an empty slot and is never added to a matching stack, unlike
        // the game's Take all, which fills stacks. An item that finds no empty slot stays in the
        // chest.
        foreach (ItemDrop.ItemData item in from.GetAllItems().ToArray())
            for (int slot = 0; slot < to.GetWidth() * to.GetHeight(); slot++)
                if (to.GetItemAt(slot % to.GetWidth(), slot / to.GetWidth()) == null)
                {
                    from.GetAllItems().Remove(item);
                    item.m_gridPos = new Vector2i(slot % to.GetWidth(), slot / to.GetWidth());
                    to.GetAllItems().Add(item);
                    break;
                }
    }

    private static GameObject Node(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Vector2 size, params Type[] components)
    {
        var node = new GameObject(name, typeof(RectTransform));
        node.transform.SetParent(parent, false);
        var rect = (RectTransform)node.transform;
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        foreach (Type type in components) node.AddComponent(type);
        return node;
    }

    private static TMP_Text Text(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Vector2 size, string token)
    {
        var text = Node(name, parent, anchorMin, anchorMax, position, size, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        text.font = Font;
        if (token != null) text.gameObject.AddComponent<Localize>().m_token = token;
        return text;
    }

    private static RectTransform Panel(string name, Transform parent, Vector2 position, Vector2 size)
    {
        var panel = Node(name, parent, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), position, size, typeof(Image));
        panel.GetComponent<Image>().sprite = PanelSprite;
        return (RectTransform)panel.transform;
    }

    private static InventoryGrid Grid(string name, RectTransform panel, GameObject prefab)
    {
        var grid = Node(name, panel, Vector2.zero, Vector2.one, new Vector2(0f, -10f), new Vector2(-40f, -80f), typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        grid.m_elementPrefab = prefab;
        return grid;
    }
}
