// Stand-in for the game's screens (assembly_valheim): the inventory screen with its crafting panel
// and grids, the HUD with the build menu's search box, messages, the menu, the console, the chat and
// the other screens the plug-in asks about. Plain behaviour only, what the plug-in and the host use.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GUIFramework
{
    public class OnInputSubmitEvent : UnityEngine.Events.UnityEvent<string> { }

    public class GuiInputField : TMP_InputField
    {
        public OnInputSubmitEvent OnInputSubmit = new OnInputSubmitEvent();
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public GameObject m_root;
    public RectTransform m_player;
    public RectTransform m_container;
    public RectTransform m_crafting;
    public TMP_Text m_containerName;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    public Button m_takeAllButton;
    public Container m_currentContainer;

    /// <summary>The recipe rows the crafting panel shows.</summary>
    public readonly List<Recipe> m_recipeRows = new List<Recipe>();

    private void Awake() => instance = this;

    public static bool IsVisible() => instance && instance.m_root.activeSelf;

    public bool IsContainerOpen() => m_currentContainer;

    public void Show(Container container)
    {
        m_root.SetActive(true);
        m_currentContainer = container;
        m_container.gameObject.SetActive(container);
        if (container)
        {
            m_containerName.text = Localization.instance.Localize(container.GetInventory().GetName());
            m_containerGrid.m_inventory = container.GetInventory();
        }
        m_playerGrid.m_inventory = Player.m_localPlayer.GetInventory();
        UpdateCraftingPanel(false);
    }

    public void Hide()
    {
        m_root.SetActive(false);
        m_currentContainer = null;
        m_container.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!IsVisible())
        {
            if (ZInput.GetButtonDown("Inventory") && Player.m_localPlayer) Show(null);
            return;
        }
        if (ZInput.GetButtonDown("Inventory") || ZInput.GetButtonDown("Use") || ZInput.GetKeyDown(KeyCode.Escape, true))
        {
            Hide();
            if (!IsVisible()) return;
        }
        m_playerGrid.UpdateGui();
        if (m_currentContainer) m_containerGrid.UpdateGui();
    }

    /// <summary>Hands the recipes the player can craft to the recipe list.</summary>
    public void UpdateCraftingPanel(bool focusView)
    {
        // focusView is ignored in this stub. In the game, it moves the recipe list so the selected
        // recipe is in view.
        UpdateRecipeList(new List<Recipe>(Player.m_localPlayer.m_knownRecipes));
    }

    public void UpdateRecipeList(List<Recipe> recipes)
    {
        m_recipeRows.Clear();
        m_recipeRows.AddRange(recipes);
    }
}

public class InventoryGrid : MonoBehaviour
{
    public Inventory m_inventory;
    public GameObject m_elementPrefab;
    public readonly List<InventoryElement> m_elements = new List<InventoryElement>();

    public InventoryElement GetElement(int x, int y, int width)
    {
        int index = y * width + x;
        return index >= 0 && index < m_elements.Count ? m_elements[index] : null;
    }

    /// <summary>One element per slot, row by row, showing the item in it.</summary>
    public void UpdateGui()
    {
        int width = m_inventory.GetWidth(), slots = width * m_inventory.GetHeight();
        if (m_elements.Count != slots)
        {
            foreach (InventoryElement old in m_elements) Destroy(old.gameObject);
            m_elements.Clear();
            for (int i = 0; i < slots; i++)
            {
                var element = Instantiate(m_elementPrefab, transform, false).GetComponent<InventoryElement>();
                element.m_pos = new Vector2i(i % width, i / width);
                ((RectTransform)element.transform).anchoredPosition = new Vector2(70f * element.m_pos.x, -70f * element.m_pos.y);
                element.gameObject.SetActive(true);
                m_elements.Add(element);
            }
        }
        foreach (InventoryElement element in m_elements)
        {
            element.m_item = m_inventory.GetItemAt(element.m_pos.x, element.m_pos.y);
            element.m_icon.sprite = element.m_item?.GetIcon();
            element.m_icon.enabled = element.m_item != null;
            element.m_amount.text = element.m_item != null && element.m_item.m_stack > 1 ? element.m_item.m_stack.ToString() : "";
        }
    }
}

public class InventoryElement : MonoBehaviour
{
    public Vector2i m_pos;
    public ItemDrop.ItemData m_item;
    public Image m_icon;
    public TMP_Text m_amount;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;
    public BuildHud m_buildUi;
    public bool m_radialOpen;
    public bool m_pieceSelectionOpen;

    private void Awake() => instance = this;

    public static bool InRadial() => instance && instance.m_radialOpen;
    public static bool IsPieceSelectionVisible() => instance && instance.m_pieceSelectionOpen;
}

/// <summary>The build menu, with its search box.</summary>
public class BuildHud : MonoBehaviour
{
    public GUIFramework.GuiInputField m_searchField;

    public bool SearchFieldFocused => m_searchField && m_searchField.isFocused;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public readonly List<string> m_messages = new List<string>();

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text)
    {
        // The message is only kept in m_messages and written to standard output. The game shows it
        // on screen.
        m_messages.Add(text);
        System.Console.WriteLine($"[screen, {type}] {text}");
    }
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public bool m_visible;

    private void Awake() => instance = this;

    public static bool IsVisible() => instance && instance.m_visible;

    // Escape opens the menu, unless the inventory screen takes it, and closes it again.
    private void Update()
    {
        if (!ZInput.GetKeyDown(KeyCode.Escape, true)) return;
        if (m_visible || !InventoryGui.IsVisible()) m_visible = !m_visible;
    }
}

public class Console : MonoBehaviour
{
    public static Console instance;
    public bool m_visible;
    public readonly List<string> m_lines = new List<string>();

    private void Awake() => instance = this;

    public static bool IsVisible() => instance && instance.m_visible;

    public void Print(string text)
    {
        m_lines.Add(text);
        System.Console.WriteLine("[console] " + text);
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;

    private void Awake() => instance = this;

    public bool HasFocus() => m_focused;
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public bool m_open;
    public bool m_pinTextInput;

    private void Awake() => instance = this;

    public static bool IsOpen() => instance && instance.m_open;
    public static bool InTextInput() => instance && instance.m_pinTextInput;
}

public class StoreGui : MonoBehaviour
{
    public static StoreGui instance;
    public bool m_visible;

    private void Awake() => instance = this;

    public static bool IsVisible() => instance && instance.m_visible;
}

/// <summary>The game's text prompt (a sign's text and the like).</summary>
public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public bool m_visible;

    private void Awake() => instance = this;

    public static bool IsVisible() => instance && instance.m_visible;
}

/// <summary>Sets its text from a $ token when it is shown.</summary>
public class Localize : MonoBehaviour
{
    public string m_token = "";

    private void OnEnable() => GetComponent<TMP_Text>().text = Localization.instance.Localize(m_token);
}

/// <summary>A gamepad button that clicks its Button; the stand-in has no gamepad, so it never fires.</summary>
public class UIGamePad : MonoBehaviour
{
    public string m_zinputKey = "";

    private void Update()
    {
        if (ZInput.GetButtonDown(m_zinputKey)) GetComponent<Button>().onClick.Invoke();
    }
}

public class Localization
{
    public static Localization instance;
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();
    public string m_language = "English";

    public string GetSelectedLanguage() => m_language;

    /// <summary>Replaces each $token by its word; an unknown one shows as [token].</summary>
    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)",
        m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : "[" + m.Groups[1].Value + "]");
}
