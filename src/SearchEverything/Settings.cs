/*
 * Holds the mod's BepInEx settings as static entries and counts changes to them. Bind must run
 * once before any entry is read, since each field stays null until then. It registers every entry
 * under its numbered section and then hooks the config file's SettingChanged event, so each change
 * to any entry bumps Version.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace SearchEverything;

internal static class Settings
{
    public static ConfigEntry<bool> RecipeSearch = null!;
    public static ConfigEntry<bool> ChestSearch = null!;
    public static ConfigEntry<float> DimOpacity = null!;
    public static ConfigEntry<bool> Finder = null!;
    public static ConfigEntry<KeyboardShortcut> FinderKey = null!;
    public static ConfigEntry<bool> InventoryButton = null!;
    public static ConfigEntry<int> Range = null!;
    public static ConfigEntry<bool> CartsAndShips = null!;
    public static ConfigEntry<int> MarkerSeconds = null!;
    public static ConfigEntry<KeyboardShortcut> DismissKey = null!;
    public static ConfigEntry<bool> LogLayout = null!;

    /// <summary>
    /// Starts at zero and rises by one per change event, so after two edits it reads 2. A reader
    /// holding an older number knows that some setting changed, but not which one.
    /// </summary>
    public static int Version { get; private set; }

    public static void Bind(ConfigFile config)
    {
        RecipeSearch = config.Bind("1. Recipes", "Recipe search", true,
            "A search box next to the Craft and Upgrade tabs filters the recipe list. " +
            "Matches the item's name, its ingredients and its type (bow, helmet, food...).");

        ChestSearch = config.Bind("2. Chests", "Chest search", true,
            "A search box at the top of an open chest. Items that don't match fade out, in the chest and in your inventory.");
        // The AcceptableValueRange makes BepInEx keep this value between 0 and 1, whatever the
        // file holds.
        DimOpacity = config.Bind("2. Chests", "Faded opacity", 0.25f,
            new ConfigDescription(
                "How visible items that don't match the chest search stay (0 = hidden, 1 = not faded).",
                new AcceptableValueRange<float>(0f, 1f)));

        Finder = config.Bind("3. Nearby chests", "Nearby search", true,
            "A search window for everything in nearby chests. Picking a result marks the chests that hold it.");
        // Ctrl+K here and Ctrl+Shift+K for DismissKey share the main key K. Hotkeys.Pressed
        // demands exactly the listed modifiers, so pressing Ctrl+Shift+K triggers only the dismiss
        // key.
        FinderKey = config.Bind("3. Nearby chests", "Open key",
            new KeyboardShortcut(KeyCode.K, KeyCode.LeftControl),
            "Opens the nearby search, in the world or in the inventory. " +
            "Escape closes it. The game doesn't act on this key while it opens the search (e.g. debug mode's K, which kills nearby enemies).");
        InventoryButton = config.Bind("3. Nearby chests", "Inventory button", true,
            "Shows a button above your inventory that opens the nearby search.");
        // Its range keeps this value between 5 and 250 metres.
        Range = config.Bind("3. Nearby chests", "Range", 64,
            new ConfigDescription(
                "Chests within this many metres of the camera are searched. " +
                "Chests further than the game keeps loaded (128 m from you on the " +
                "default simulation distance) can't be seen; the window's status " +
                "line says when that applies.",
                new AcceptableValueRange<int>(5, 250)));
        CartsAndShips = config.Bind("3. Nearby chests", "Carts and ships", true,
            "Carts and ships count as chests.");

        // The 0 to 600 range allows 0, which the description defines as no time limit.
        MarkerSeconds = config.Bind("4. Markers", "Marker duration", 60,
            new ConfigDescription(
                "Seconds a chest stays marked. A marker also goes away when you open its chest. 0: until opened or dismissed.",
                new AcceptableValueRange<int>(0, 600)));
        DismissKey = config.Bind("4. Markers", "Dismiss key",
            new KeyboardShortcut(KeyCode.K, KeyCode.LeftControl, KeyCode.LeftShift),
            "Removes every marker.");

        LogLayout = config.Bind("5. Diagnostics", "Log UI layout", false,
            "Writes where the search boxes were placed, and the panels around them, to the BepInEx log. " +
            "Useful when a box overlaps something.");

        // The handler ignores which entry changed, so an edit to any setting in this file bumps
        // Version by one.
        config.SettingChanged += (_, _) => Version++;
    }
}
