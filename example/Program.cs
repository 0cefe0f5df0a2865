// The host's part: loads SearchEverything from its DLL as BepInEx does, has the stand-in game build
// its screens and a small world, then plays a player's session, printing what the screen shows.
using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;

string game = Path.Combine(AppContext.BaseDirectory, "game");
void Say(string text) => System.Console.WriteLine("\n>>> " + text);
void Show(string what, Transform root) => System.Console.WriteLine(what + ":\n    " + string.Join("\n    ", Host.Texts(root)));

// The example's settings file turns the layout log on, the first time.
string config = Host.ConfigFile(game);
if (!File.Exists(config))
{
    Directory.CreateDirectory(Path.GetDirectoryName(config)!);
    // The section and key must match the plug-in's Bind call exactly, because the stub ConfigFile
    // looks values up by the exact (section, key) pair. A line that matches nothing is dropped at
    // the next save, since Save writes only bound entries.
    File.WriteAllText(config, "[5. Diagnostics]\nLog UI layout = true\n");
}

Say($"The host loads the plug-in from {game}/BepInEx/plugins");
Host.Start(game, Path.Combine(AppContext.BaseDirectory, "plugin", "SearchEverything.dll"));
var world = new SmallWorld();
Host.Frame();
var gui = InventoryGui.instance;
// Reads gui.m_recipeRows in their current order and localizes each row's item name, so the printed
// list is whatever the recipe panel holds after the last frame.
void Rows(string what) => System.Console.WriteLine($"{what}: " + string.Join(", ", gui.m_recipeRows.Select(r => Localization.instance.Localize(r.m_item.m_itemData.m_shared.m_name))));

Say("At the workbench the player opens the inventory");
gui.Show(null);
Host.Frame();
Rows("Recipes");
Host.Click(GameObject.Find("SearchEverything_RecipeSearch"));
foreach (string query in new[] { "bronze", "axe", "tin", "" })
{
    // Ten backspace characters come before each query. That is more than the longest query,
    // "bronze" with six letters, so each query starts from an empty box. The last, empty query
    // only clears the box.
    Input.Type(new string('\b', 10) + query);
    Host.Frame();
    Rows($"Typed \"{query}\"");
}
// The box is left holding "axe" and then clicked away from before Tab, so the reopened list shows
// whether the query survives closing the screen.
Input.Type("axe");
Input.Click(new Vector2(5f, 5f));
Host.Frame();
Host.Frame(KeyCode.Tab);
Say($"Tab closes the inventory (shown: {InventoryGui.IsVisible()}); it opens again with the box empty");
gui.Show(null);
Host.Frame();
Rows("Recipes");
Host.Frame(KeyCode.Tab);

Say("The player opens the wood chest and types \"bronze\" in its box");
gui.Show(world.WoodChest);
Host.Frame();
// Looked up while the chest panel is shown, because GameObject.Find skips inactive objects. The
// reference is kept so its focus can be checked after Escape.
var chestBox = GameObject.Find("SearchEverything_ChestSearch");
Show("Chest panel", gui.m_container);
Host.Click(chestBox);
Input.Type("bronze");
Host.Frame();
System.Console.WriteLine("Chest:  " + Host.Grid(gui.m_containerGrid));
System.Console.WriteLine("Player: " + Host.Grid(gui.m_playerGrid));
Host.Frame(KeyCode.Escape);
System.Console.WriteLine($"Escape: the box has focus {chestBox.GetComponent<TMPro.TMP_InputField>().isFocused}, the inventory is shown {InventoryGui.IsVisible()}");
Host.Frame();
Host.Frame(KeyCode.Escape);
System.Console.WriteLine($"A second Escape: the inventory is shown {InventoryGui.IsVisible()}, the menu {Menu.IsVisible()}");
gui.Show(world.Reinforced);
Host.Frame();
Show("Another chest", gui.m_container);
Host.Frame(KeyCode.Escape);

Say("In the world the player presses Ctrl+K and types \"bronze\"");
Host.Frame(KeyCode.LeftControl, KeyCode.K);
Host.Frame();
Input.Type("bronze");
Host.Frame();
var finder = GameObject.Find("SearchEverything_Finder").transform;
Show("Nearby search", finder);
Vector3 before = world.Player.transform.position;
for (int i = 0; i < 10; i++) Host.Frame(KeyCode.W);
Input.mouseScrollDelta = new Vector2(0f, 1f);
Host.Frame(KeyCode.Tab);
System.Console.WriteLine($"W, the wheel and Tab: the player moved {Vector3.Distance(before, world.Player.transform.position):0.0} m, " +
                  $"the camera stands {GameCamera.instance.m_distance} m back, the inventory is shown {InventoryGui.IsVisible()}, " +
                  $"the cursor is {ZCursor.LockState} and shown {ZCursor.Visible}");
Host.Frame(KeyCode.RightArrow);
Show("Right on the first row", finder);
Host.Frame(KeyCode.DownArrow);
Host.Frame(KeyCode.Return);
Host.Frame();
Host.Frame();
System.Console.WriteLine($"After Enter the window is shown {finder.gameObject.activeSelf}; the cursor is {ZCursor.LockState}");

Say("The player opens the inventory and clicks the button above it");
Host.Frame(KeyCode.Tab);
var button = GameObject.Find("SearchEverything_FinderButton");
Show("Button", button.transform);
Host.Click(button);
Host.Frame();
Show("Nearby search", finder);
Host.Frame(KeyCode.Return);
Host.Frame(KeyCode.Escape);
Host.Frame();
Host.Frame(KeyCode.Escape);

// The chest whose point on the screen the marker stands at.
string Under(RectTransform marker) => new[] { world.WoodChest, world.Reinforced, world.Cart }.OrderBy(chest =>
    ((Vector2)Camera.main!.WorldToScreenPoint(chest.transform.position + Vector3.up * 1.4f)
     - new Vector2(Screen.width / 2f, Screen.height / 2f) - marker.anchoredPosition).magnitude)
    .Select(chest => Localization.instance.Localize(chest.GetInventory().GetName())).First();

// Each marker is matched to a chest by Under. Under projects a point 1.4 m above each chest's
// origin, subtracts the screen centre to match anchoredPosition, and takes the nearest chest. On
// the 1920×1080 screen, a chest projected to (1060, 600) lies at (100, 60) from the centre, so a
// marker at anchoredPosition (100, 60) is reported over it. Every child of the layer must be a
// RectTransform, and the layer must be active for Find to see it.
void Markers(string when)
{
    var layer = GameObject.Find("SearchEverything_Markers").transform;
    System.Console.WriteLine(when + ":");
    foreach (Transform marker in layer)
        System.Console.WriteLine($"    over the {Under((RectTransform)marker)}: shown {marker.gameObject.activeSelf}, {Host.Texts(marker).FirstOrDefault()}");
}

Say("Markers over the marked chests");
Markers("Markers");
for (int i = 0; i < 60; i++) Host.Frame(KeyCode.W);
Markers("After walking 4 m ahead");
gui.Show(world.WoodChest);
Host.Frame();
Host.Frame();
Markers("The wood chest opened");
Host.Frame(KeyCode.Escape);
Host.Frame();
Host.Frame(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.K);
Host.Frame();
Markers("Ctrl+Shift+K");
Say($"The settings file {config} holds:\n" + File.ReadAllText(config));
