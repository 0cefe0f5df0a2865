/*
 * Drives the chest search box on the inventory screen through host frames, checking how it fades
 * slots whose items don't match, when it empties itself, and how it gives way to the chest's
 * title. Each test starts a new game, shows a chest with InventoryGui.Show and lets a frame pass
 * before it types into the box. The box is found by its object name. Fading is read as the alpha
 * of each grid element's CanvasGroup.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace SearchEverything.Tests;

public class ChestSearchTests
{
    private const string Box = "SearchEverything_ChestSearch";

    /// <summary>
    /// Gives one alpha per grid element, in element order. An element without a CanvasGroup counts
    /// as 1, so an unfaded slot reads the same whether or not it has a group.
    /// </summary>
    private static float[] Alphas(InventoryGrid grid) => grid.m_elements.Select(e =>
    {
        var group = e.GetComponent<CanvasGroup>();
        return group ? group.alpha : 1f;
    }).ToArray();

    /// <summary>
    /// Throws when the box isn't in the scene. The test that turns the setting off therefore checks
    /// for absence with GameObject.Find directly.
    /// </summary>
    private static TMPro.TMP_InputField Field => GameObject.Find(Box).GetComponent<TMPro.TMP_InputField>();

    [Fact]
    public void TypingFadesTheSlotsWhoseItemsDontMatchInTheChestAndTheInventory()
    {
        // The config text sets the faded opacity to 0.4, which is the value the asserts expect for
        // non-matching slots.
        var world = Game.Start("[2. Chests]\nFaded opacity = 0.4\n");
        var gui = InventoryGui.instance;
        gui.Show(world.WoodChest);
        Host.Frame();

        Game.Type(Box, "bronze");

        // The chest holds bronze, wood, a bronze axe and meat; the player a stone axe, wood and bronze.
        Assert.Equal([1f, 0.4f, 1f, 0.4f, 0.4f, 0.4f, 0.4f, 0.4f, 0.4f, 0.4f], Alphas(gui.m_containerGrid));
        // The player grid is 8 by 4, which is 32 slots. Only the third slot, holding bronze, stays
        // at 1, and the 29 empty slots after it are faded as well.
        Assert.Equal(new[] { 0.4f, 0.4f, 1f }.Concat(Enumerable.Repeat(0.4f, 29)), Alphas(gui.m_playerGrid));
        // Six backspaces delete all of "bronze". With an empty query, every slot in both grids is
        // back at 1.
        Input.Type("\b\b\b\b\b\b");
        Host.Frame();
        Assert.All(Alphas(gui.m_containerGrid).Concat(Alphas(gui.m_playerGrid)), alpha => Assert.Equal(1f, alpha));
    }

    [Fact]
    public void AnotherChestOrClosingEmptiesTheBox()
    {
        var world = Game.Start();
        var gui = InventoryGui.instance;
        gui.Show(world.WoodChest);
        Host.Frame();
        Game.Type(Box, "wood");

        // Showing another chest while the screen is open must clear the query, restore every slot
        // and rename the placeholder after the new chest.
        gui.Show(world.Reinforced);
        Game.Frames(2);
        Assert.Equal("", Field.text);
        Assert.Equal("Search Reinforced chest", ((TMPro.TMP_Text)Field.placeholder).text);
        Assert.All(Alphas(gui.m_containerGrid).Concat(Alphas(gui.m_playerGrid)), alpha => Assert.Equal(1f, alpha));

        Game.Type(Box, "tin");
        // A click in the screen's corner, away from the box, takes its focus. This lets the later
        // Tab close the inventory instead of being held back by a focused box.
        Input.Click(new Vector2(5f, 5f));
        Game.Frames(2);
        Host.Frame(KeyCode.Tab);
        Assert.False(InventoryGui.IsVisible());
        // Reopening the same chest after closing still finds the box empty, so closing clears it
        // too.
        gui.Show(world.Reinforced);
        Host.Frame();
        Assert.Equal("", Field.text);
    }

    [Fact]
    public void TurningTheSettingOffHidesTheBoxAndShowsTheChestsTitle()
    {
        var world = Game.Start();
        var gui = InventoryGui.instance;
        gui.Show(world.WoodChest);
        Host.Frame();
        Assert.False(gui.m_containerName.gameObject.activeSelf);

        // The change takes effect on the next frame, without reopening the chest: the box is gone
        // and the title is active again with the chest's name.
        Settings.ChestSearch.Value = false;
        Host.Frame();

        Assert.Null(GameObject.Find(Box));
        Assert.True(gui.m_containerName.gameObject.activeInHierarchy);
        Assert.Equal("Wood chest", gui.m_containerName.text);
    }
}
