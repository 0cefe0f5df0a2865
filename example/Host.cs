/*
 * Runs the plug-in through a game session for tests. Start points BepInEx at a fresh folder,
 * copies the plug-in DLL into its plugins folder and loads it, and only then builds the game's
 * screens. Frame presses keys for one engine frame, and Click sends a pointer click. Texts and
 * Grid read the UI back as plain strings for checks. SmallWorld, created after Start, fills the
 * session with words, items, recipes, the player's inventory and four containers at set distances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;

namespace Example;

/// <summary>
/// The host's part, as Valheim with BepInEx plays it: a game folder with the plug-in in
/// BepInEx/plugins, the loader, then the game's screens, and frames with the keys a player presses.
/// </summary>
public static class Host
{
    public static string GameFolder { get; private set; } = "";

    /// <summary>
    /// This must match the path BaseUnityPlugin builds, ConfigPath plus GUID plus ".cfg", so a file
    /// written here is read as the plug-in's Config only while its GUID is exactly this string.
    /// </summary>
    public static string ConfigFile(string gameFolder) => Path.Combine(gameFolder, "BepInEx", "config", "ralletro.SearchEverything.cfg");

    /// <summary>Loads the plug-in before the game builds its screens, as the game does.</summary>
    public static void Start(string gameFolder, string pluginDll)
    {
        Engine.Reset();
        GameFolder = gameFolder;
        string plugins = Path.Combine(gameFolder, "BepInEx", "plugins");
        Directory.CreateDirectory(plugins);
        // Overwrite is on, so a second Start into the same folder replaces the earlier copy
        // instead of throwing.
        File.Copy(pluginDll, Path.Combine(plugins, Path.GetFileName(pluginDll)), true);
        // This sets Paths.GameRootPath, so from here on the config and LogOutput.log paths point
        // into this folder.
        Chainloader.Start(gameFolder);
        StandInGame.BuildScreens();
    }

    public static void Frame(params KeyCode[] keys)
    {
        // Keys are set before the frame runs, so every Update in that frame sees them as pressed.
        Input.Press(keys);
        Engine.Frame();
    }

    /// <summary>A click in the middle of a UI object.</summary>
    public static void Click(GameObject target)
    {
        var rect = (RectTransform)target.transform;
        // The position is the pivot, and rect.center is the center's offset from the pivot, so the
        // sum is the middle when nothing is scaled. For example, a pivot at (100, 50) with pivot
        // (0, 0) and size 40×20 gives a click at (120, 60).
        Input.Click((Vector2)rect.position + rect.rect.center);
    }

    /// <summary>What the screen shows under an object: the active texts, one line per parent.</summary>
    public static List<string> Texts(Transform root)
    {
        var lines = new List<string>();
        void Walk(Transform t)
        {
            // An inactive object hides its whole subtree, so none of its descendants add lines.
            if (!t.gameObject.activeInHierarchy) return;
            // Only the direct children's texts form a line. Empty or disabled texts drop out, and
            // a parent with no text left adds no line. Lines come out depth-first, parent before
            // children, for example "Wood  |  x20".
            var texts = t.Cast<Transform>().Select(c => c.GetComponent<TMP_Text>())
                .Where(x => x && x.isActiveAndEnabled && x.text.Length > 0).Select(x => x.text).ToList();
            if (texts.Count > 0) lines.Add(string.Join("  |  ", texts));
            foreach (Transform child in t) Walk(child);
        }
        Walk(root);
        return lines;
    }

    /// <summary>A grid slot by slot: the item, "-" when faded, "." for an empty slot.</summary>
    public static string Grid(InventoryGrid grid) => string.Join("  ", grid.m_elements.Select(e =>
    {
        var group = e.GetComponent<CanvasGroup>();
        string item = e.m_item == null ? "." : Localization.instance.Localize(e.m_item.m_shared.m_name);
        // A slot without a CanvasGroup counts as not faded. A faded Wood slot reads "-Wood-".
        return group && group.alpha < 1f ? $"-{item}-" : item;
    }));
}

/// <summary>A small world: a workbench's recipes, the player's items, a few chests and a cart.</summary>
public sealed class SmallWorld
{
    public readonly Player Player;
    public readonly ItemDrop Wood, Stone, Copper, Tin, Bronze, StoneAxe, BronzeAxe, Pickaxe, Bow, Mead, Meat;
    public readonly Container WoodChest, Reinforced, Cart, FarChest;

    public SmallWorld()
    {
        Player = StandInGame.SpawnPlayer(Vector3.zero);
        StandInGame.Word("skill_axes", "Axes");
        StandInGame.Word("skill_pickaxes", "Pickaxes");
        StandInGame.Word("skill_bows", "Bows");
        const ItemDrop.ItemData.ItemType material = ItemDrop.ItemData.ItemType.Material;
        Wood = StandInGame.Item("$item_wood", "Wood", material);
        Stone = StandInGame.Item("$item_stone", "Stone", material);
        Copper = StandInGame.Item("$item_copper", "Copper", material);
        Tin = StandInGame.Item("$item_tin", "Tin", material);
        Bronze = StandInGame.Item("$item_bronze", "Bronze", material);
        StoneAxe = StandInGame.Item("$item_axe_stone", "Stone axe", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Axes);
        BronzeAxe = StandInGame.Item("$item_axe_bronze", "Bronze axe", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Axes);
        Pickaxe = StandInGame.Item("$item_pickaxe_bronze", "Bronze pickaxe", ItemDrop.ItemData.ItemType.TwoHandedWeapon, Skills.SkillType.Pickaxes);
        Bow = StandInGame.Item("$item_bow", "Crude bow", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Bows);
        Mead = StandInGame.Item("$item_mead_hp", "Minor healing mead", ItemDrop.ItemData.ItemType.Consumable);
        Meat = StandInGame.Item("$item_cooked_meat", "Cooked boar meat", ItemDrop.ItemData.ItemType.Consumable, food: 30f);

        // The first item is the result and the rest are its ingredients. Bronze is both made from
        // Copper and Tin and used in two other recipes.
        StandInGame.Recipe(StoneAxe, Wood, Stone);
        StandInGame.Recipe(BronzeAxe, Wood, Bronze);
        StandInGame.Recipe(Pickaxe, Wood, Bronze);
        StandInGame.Recipe(Bow, Wood);
        StandInGame.Recipe(Bronze, Copper, Tin);

        // The three items sit in slots (0,0), (1,0) and (2,0) of the top row.
        Player.GetInventory().AddItem(StoneAxe, 1, 0, 0);
        Player.GetInventory().AddItem(Wood, 10, 1, 0);
        Player.GetInventory().AddItem(Bronze, 2, 2, 0);

        // From the player at the origin, the chests lie about 6, 13.4, 22.4 and 200 units away, in
        // the order they are made below.
        WoodChest = StandInGame.Chest("$piece_chestwood", "Wood chest", new Vector3(0f, 0f, 6f), null, null,
            (Bronze, 5), (Wood, 20), (BronzeAxe, 1), (Meat, 3));
        Reinforced = StandInGame.Chest("$piece_chest", "Reinforced chest", new Vector3(-8f, 4f, 10f), null, null,
            (Bronze, 3), (Copper, 10), (Tin, 4), (Mead, 2));
        // The cart object carries a Wagon and is passed to Chest as the container's parent, 0.5
        // units below it.
        var cart = new GameObject("Cart", typeof(Wagon));
        cart.transform.position = new Vector3(10f, 0f, 20f);
        Cart = StandInGame.Chest("$piece_cart", "Cart", new Vector3(10f, 0.5f, 20f), cart.transform, null, (Wood, 50));
        FarChest = StandInGame.Chest("$piece_chestwood", "Wood chest", new Vector3(0f, 0f, 200f), null, null, (Bronze, 99));
    }
}
