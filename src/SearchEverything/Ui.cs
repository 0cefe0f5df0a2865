using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SearchEverything;

/// <summary>
/// Builds the pieces of the nearby search window and the chest markers, in the look of the
/// game's own screens.
/// </summary>
internal static class Ui
{
    public static readonly Color TextColor = new Color(1f, 1f, 1f, 0.95f);
    public static readonly Color DimTextColor = new Color(0.78f, 0.74f, 0.68f, 0.85f);

    private static Sprite? s_slotSprite;

    /// <summary>
    /// Leaves raycastTarget off, so the image doesn't catch clicks unless the caller turns it on.
    /// </summary>
    public static Image AddImage(Transform parent, string name, Sprite? sprite, Color color)
    {
        var image = AddChild(parent, name).AddComponent<Image>();
        image.sprite = sprite;
        image.color = color;
        image.raycastTarget = false;
        return image;
    }

    /// <summary>
    /// A text in the game's font, taken from the inventory's chest title; clicks pass through it.
    /// </summary>
    public static TMP_Text AddText(Transform parent, string name, float size, Color color, TextAlignmentOptions alignment)
    {
        var text = AddChild(parent, name).AddComponent<TextMeshProUGUI>();
        var inventory = InventoryGui.instance;
        if (inventory && inventory.m_containerName) text.font = inventory.m_containerName.font;
        text.fontSize = size;
        text.color = color;
        text.alignment = alignment;
        text.raycastTarget = false;
        return text;
    }

    /// <summary>
    /// Fills the parent, <paramref name="inset"/> in from each edge.
    /// </summary>
    public static void Stretch(RectTransform rect, float inset = 0f)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.offsetMin = new Vector2(inset, inset);
        rect.offsetMax = new Vector2(-inset, -inset);
    }

    /// <summary>
    /// The background of the player's inventory panel; a dark plate when it isn't there.
    /// </summary>
    public static void CopyPanelLook(Image image)
    {
        var inventory = InventoryGui.instance;
        var source = inventory && inventory.m_player ? inventory.m_player.GetComponent<Image>() : null;
        if (source)
        {
            image.sprite = source.sprite;
            image.color = source.color;
        }
        else
        {
            image.color = new Color(0.1f, 0.08f, 0.06f, 0.92f);
        }
    }

    /// <summary>
    /// The sprite of an inventory slot, or null before the inventory screen exists.
    /// </summary>
    public static Sprite? SlotSprite()
    {
        if (s_slotSprite) return s_slotSprite;
        var inventory = InventoryGui.instance;
        var prefab = inventory && inventory.m_playerGrid ? inventory.m_playerGrid.m_elementPrefab : null;
        var image = prefab ? prefab.GetComponent<Image>() : null;
        s_slotSprite = image ? image.sprite : null;
        return s_slotSprite;
    }

    private static GameObject AddChild(Transform parent, string name)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent, false);
        return child;
    }
}
