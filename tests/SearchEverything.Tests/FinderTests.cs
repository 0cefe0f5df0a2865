/*
 * Exercises the nearby-chests window: which chests the scan keeps, how rows are built and ordered,
 * keyboard and wheel navigation, the empty-list texts, closing and marking, and the button on the
 * inventory screen. Each test starts a new game with the small world and drives it frame by frame
 * with held keys. Game.OpenFinder presses Ctrl+K, waits a frame so the box has focus, then types
 * the query. Rows are read from the ten objects Panel/Row0 to Panel/Row9, and only active ones
 * count.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SearchEverything.Tests;

public class FinderTests
{
    /// <summary>
    /// The selected row is the active row whose Image alpha is above 0.2. Single throws if no row
    /// or more than one row is highlighted, so each use also checks that exactly one row is
    /// selected.
    /// </summary>
    private static string Selected => Enumerable.Range(0, 10).Select(i => Game.Finder.Find("Panel/Row" + i))
        .Where(row => row.gameObject.activeSelf && row.GetComponent<Image>().color.a > 0.2f)
        .Select(row => row.Find("Name").GetComponent<TMPro.TMP_Text>().text).Single();

    [Fact]
    public void CtrlKTypingAndEnterMarkTheChestsThatHoldTheItem()
    {
        Game.Start();

        // Each detail gives the count summed over chests, how many chests hold the item, and a
        // distance in metres.
        Game.OpenFinder("bronze");
        Assert.Equal(["Bronze ×8  ·  2 chests  ·  10 m", "Bronze axe ×1  ·  1 chest  ·  10 m"], Game.Rows);
        // Enter marks the chests of the selected first row (2 chests), closes the window and posts
        // a message that names the dismiss key.
        Host.Frame(KeyCode.Return);

        Assert.False(Game.Finder.gameObject.activeSelf);
        Assert.Equal(2, Markers.Count);
        Assert.Equal("Bronze: marked 2 chests (LeftControl + LeftShift + K clears)", Game.Messages.Last());
    }

    [Fact]
    public void TheScanKeepsTheChestsThePlayerMayOpenWithinRangeOfTheCamera()
    {
        var world = Game.Start();
        // Makes a chest whose inventory name is "$" plus the words with spaces turned into
        // underscores. Each chest holds one stone, so every chest here matches "stone", and setup
        // gets the chest's object to change its components.
        void Chest(string word, Vector3 at, Transform? parent = null, Action<GameObject>? setup = null) =>
            StandInGame.Chest("$" + word.Replace(' ', '_'), word, at, parent, setup, (world.Stone, 1));
        var ship = new GameObject("Ship", typeof(Ship));
        // A ward of radius 5 at x 30 covers the two chests placed at (30, 0, 2), which are 2 m
        // from it.
        StandInGame.Ward(new Vector3(30f, 0f, 0f), 2).m_radius = 5f;
        // These two lie at z 58 and z 62. At a range of 64 only the first is kept; at 200 both are
        // kept.
        Chest("Near the camera", new Vector3(0f, 0f, 58f));
        Chest("Near the player only", new Vector3(0f, 0f, 62f));
        Chest("On a ship", new Vector3(5f, 0f, 5f), ship.transform);
        // A creator of 0 marks a piece made by the world, and the scan drops it.
        Chest("Made by the world", new Vector3(1f, 0f, 1f), null, go => go.GetComponent<Piece>().m_creator = 0);
        Chest("Tombstone", new Vector3(1f, 0f, 1f), null, go => go.AddComponent<TombStone>());
        Chest("Private of another", new Vector3(1f, 0f, 1f), null, go =>
        {
            go.GetComponent<Piece>().m_creator = 2;
            go.GetComponent<Container>().m_privacy = Container.PrivacySetting.Private;
        });
        Chest("Private of mine", new Vector3(1f, 0f, 1f), null, go => go.GetComponent<Container>().m_privacy = Container.PrivacySetting.Private);
        Chest("Under a ward", new Vector3(30f, 0f, 2f));
        Chest("Unguarded under a ward", new Vector3(30f, 0f, 2f), null, go => go.GetComponent<Container>().m_checkGuardStone = false);
        // An invalid network view makes the chest count as unloaded, and it is dropped.
        Chest("Unloaded", new Vector3(1f, 0f, 1f), null, go => go.GetComponent<ZNetView>().m_valid = false);
        // Localized, sorted names, so the comparison doesn't depend on the order of the scan.
        string[] Found() => NearbyChests.Found.Select(f => Matcher.Localize(f.chest.GetInventory().GetName())).OrderBy(n => n).ToArray();

        Game.OpenFinder("stone");
        // Kept are the three world chests, the cart, the ship's chest, the player's own private
        // chest and the warded chest whose guard check is off. Dropped are the far chest, the
        // world-made chest, the tombstone, another player's private chest, the warded chest and
        // the unloaded chest.
        Assert.Equal(["Cart", "Near the camera", "On a ship", "Private of mine", "Reinforced chest", "Unguarded under a ward", "Wood chest"], Found());
        Assert.Equal("7 chests within 64 m", Game.Text("Panel/Status"));

        // Turning carts and ships off drops the cart and the ship's chest, and range 200 brings in
        // the chest at z 62. As in the other rescan checks, 61 frames pass before the result
        // changes.
        Settings.CartsAndShips.Value = false;
        Settings.Range.Value = 200;
        Game.Frames(61);
        Assert.Equal(["Near the camera", "Near the player only", "Private of mine", "Reinforced chest", "Unguarded under a ward", "Wood chest"], Found());
        // At range 200 the status adds a note that chests far from the player may not be loaded.
        // At 64 it has none.
        Assert.Equal("6 chests within 200 m  ·  chests more than ~128 m from you may not be loaded", Game.Text("Panel/Status"));
    }

    [Fact]
    public void RowsAreOnePerItemWithAChestRowEachWhenShownBestMatchFirst()
    {
        Game.Start();

        // The names that begin with "co" rank above the mead row.
        Game.OpenFinder("co");
        Assert.Equal(["Cooked boar meat ×3  ·  1 chest  ·  10 m", "Copper ×10  ·  1 chest  ·  16 m", "Minor healing mead ×2  ·  1 chest  ·  16 m"], Game.Rows);
        Input.Type("\b\bwood");
        // RightArrow adds one row per chest under the selected item: the Wood row totals 70 over 2
        // chests, and the chest rows hold 20 and 50. LeftArrow folds them away again.
        Host.Frame(KeyCode.RightArrow);
        Assert.Equal(["Wood ×70  ·  2 chests  ·  10 m", "Wood chest ×20  ·  10 m", "Cart ×50  ·  26 m"], Game.Rows);
        Host.Frame(KeyCode.LeftArrow);
        Assert.Equal(["Wood ×70  ·  2 chests  ·  10 m"], Game.Rows);
    }

    [Fact]
    public void TheSelectionFollowsItsRowAcrossARescanAndScrollingStaysInBounds()
    {
        var world = Game.Start();
        // With no query every item is listed. Three DownArrow frames move the selection from the
        // first row to the fourth, which is Copper.
        Game.OpenFinder();
        Game.Frames(3, KeyCode.DownArrow);
        Assert.Equal("Copper", Selected);

        // After the rescan, the new pickaxe row is inserted above Copper, and the selection stays
        // on Copper rather than on its old index.
        world.WoodChest.GetInventory().AddItem(world.Pickaxe, 1, 4, 0);
        Game.Frames(61);
        Assert.Equal("Bronze pickaxe", Game.Rows[2].Split(" ×")[0]);
        Assert.Equal("Copper", Selected);

        Host.Frame(KeyCode.PageUp);
        Host.Frame(KeyCode.RightArrow);
        Host.Frame(KeyCode.PageDown);
        Host.Frame(KeyCode.RightArrow);
        // Wood is now selected and expanded, giving 12 rows for a 10-row window. The footer shows
        // the first and last shown row and the total.
        Assert.Equal("Wood", Selected);
        string Footer() => Game.Text("Panel/Footer").Split("  ")[0];
        Assert.Equal("1-10 of 12", Footer());
        Game.Frames(2, KeyCode.PageDown);
        // PageDown stops at the end: the window shows rows 3 to 12, and the last row, Cart, is
        // selected.
        Assert.Equal(("3-12 of 12", "Cart"), (Footer(), Selected));
        // One notch up scrolls back to rows 1 to 10. The selection is pulled into view and lands
        // on Wood, the tenth row.
        Input.mousePosition = new Vector3(960f, 570f, 0f);
        Input.mouseScrollDelta = new Vector2(0f, 1f);
        Host.Frame();
        Assert.Equal(("1-10 of 12", "Wood"), (Footer(), Selected));
        // Two notches down return to rows 3 to 12, the last full window.
        Input.mouseScrollDelta = new Vector2(0f, -1f);
        Host.Frame();
        Input.mouseScrollDelta = new Vector2(0f, -1f);
        Host.Frame();
        Assert.Equal("3-12 of 12", Footer());
        // Two PageUps reach the top and select the first row, Bronze.
        Game.Frames(2, KeyCode.PageUp);
        Assert.Equal(("1-10 of 12", "Bronze"), (Footer(), Selected));
    }

    [Fact]
    public void AnEmptyListSaysWhy()
    {
        var world = Game.Start();
        Game.OpenFinder("zzz");
        Assert.Equal("Nothing in nearby chests matches", Game.Text("Panel/Empty"));

        Input.Type("\b\b\b");
        // After the query is cleared and the three world chests are emptied, the text changes once
        // the rescan has run.
        foreach (var chest in new[] { world.WoodChest, world.Reinforced, world.Cart }) chest.GetInventory().GetAllItems().Clear();
        Game.Frames(61);
        Assert.Equal("Nearby chests are empty", Game.Text("Panel/Empty"));

        // With the player 500 m away, no chests are in range. That case gets its own text and no
        // rows.
        world.Player.transform.position = new Vector3(500f, 0f, 0f);
        Game.Frames(61);
        Assert.Equal("No chests you can open nearby", Game.Text("Panel/Empty"));
        Assert.Empty(Game.Rows);
    }

    [Fact]
    public void EscapeOrAClickOutsideClosesAndAClickOnARowMarks()
    {
        Game.Start();
        Game.OpenFinder();
        Host.Frame(KeyCode.Escape);
        Assert.False(Game.Finder.gameObject.activeSelf);

        Game.Frames(2);
        Game.OpenFinder();
        // A click outside the panel closes the window.
        Input.Click(new Vector2(5f, 5f));
        Assert.False(Game.Finder.gameObject.activeSelf);

        Game.Frames(2);
        Game.OpenFinder();
        // Clicking a row marks its chests the way Enter does: 2 chests for Bronze, the first row
        // with an empty query.
        Host.Click(Game.Finder.Find("Panel/Row0").gameObject);
        Assert.False(Game.Finder.gameObject.activeSelf);
        Assert.Equal(2, Markers.Count);
    }

    [Fact]
    public void TheInventoryButtonOpensTheWindowHidesWithEitherSettingAndFollowsTheKey()
    {
        Game.Start();
        // The inventory screen without a chest is enough to show the button, and its label names
        // the open key.
        InventoryGui.instance.Show(null);
        Host.Frame();
        var button = GameObject.Find("SearchEverything_FinderButton");
        var label = button.GetComponentInChildren<TMPro.TMP_Text>();
        Assert.Equal("Search chests (LeftControl + K)", label.text);

        Host.Click(button);
        Assert.True(Game.Finder.gameObject.activeSelf);
        Host.Frame(KeyCode.Escape);

        // The label follows a key change at once, with no frame in between.
        Settings.FinderKey.Value = new KeyboardShortcut(KeyCode.J, KeyCode.LeftAlt);
        Assert.Equal("Search chests (LeftAlt + J)", label.text);
        // The button hides when either the button setting or the whole window setting is off, and
        // it comes back when both are on.
        Settings.InventoryButton.Value = false;
        Host.Frame();
        Assert.False(button.activeSelf);
        Settings.InventoryButton.Value = true;
        Settings.Finder.Value = false;
        Host.Frame();
        Assert.False(button.activeSelf);
        Settings.Finder.Value = true;
        Host.Frame();
        Assert.True(button.activeSelf);
    }
}
