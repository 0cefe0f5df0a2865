/*
 * Checks that keys, the wheel and the cursor go to the plug-in's windows and boxes and not to the
 * game. While a window is open, and for one frame after it closes, the player doesn't walk, the
 * camera doesn't zoom, the cursor stays free and Escape doesn't open the menu. Position, camera
 * distance and cursor state are taken before the driven frames and compared after them.
 */
using Example;
using UnityEngine;
using Xunit;

namespace SearchEverything.Tests;

public class InputGuardTests
{
    [Fact]
    public void WhileTheWindowIsOpenAndAFrameAfterTheGameTakesNoInput()
    {
        var world = Game.Start();
        Vector3 start = world.Player.transform.position;
        float distance = GameCamera.instance.m_distance;
        Game.OpenFinder();

        // While the window is open, W and a wheel notch leave the player and the zoom unchanged,
        // and the cursor stays unlocked and visible.
        Input.mouseScrollDelta = new Vector2(0f, 1f);
        Host.Frame(KeyCode.W);
        Assert.Equal((start, distance, CursorLockMode.None, true), (world.Player.transform.position, GameCamera.instance.m_distance, ZCursor.LockState, ZCursor.Visible));
        Assert.False(world.Player.TakeInput());
        Host.Frame(KeyCode.Escape);
        Assert.False(Game.Finder.gameObject.activeSelf);
        Assert.False(Menu.IsVisible());

        // In the frame after closing, W and Escape still do nothing: the player stays put and the
        // menu stays shut.
        Host.Frame(KeyCode.W, KeyCode.Escape);
        Assert.Equal(start, world.Player.transform.position);
        Assert.False(Menu.IsVisible());
        Assert.False(world.Player.TakeInput());

        // One frame later input is back. W walks, the notch zooms from 4 to 3 because the distance
        // minus the wheel delta is 4 - 1, the cursor locks, and Escape opens the menu.
        Host.Frame();
        Input.mouseScrollDelta = new Vector2(0f, 1f);
        Host.Frame(KeyCode.W);
        Assert.NotEqual(start, world.Player.transform.position);
        Assert.Equal((distance - 1f, CursorLockMode.Locked, false), (GameCamera.instance.m_distance, ZCursor.LockState, ZCursor.Visible));
        Host.Frame(KeyCode.Escape);
        Assert.True(Menu.IsVisible());
    }

    [Fact]
    public void WithABoxFocusedTheInventorysKeysDontCloseItAndEscapeOnlyLeavesTheBox()
    {
        Game.Start();
        InventoryGui.instance.Show(null);
        Host.Frame();
        var box = GameObject.Find("SearchEverything_RecipeSearch");
        Host.Click(box);

        // Tab and E, the inventory and use buttons, don't close the inventory while the box has
        // focus.
        Host.Frame(KeyCode.Tab);
        Host.Frame(KeyCode.E);
        Assert.True(InventoryGui.IsVisible());
        // The first Escape only takes the focus away. After two frames, a second Escape closes the
        // inventory.
        Host.Frame(KeyCode.Escape);
        Assert.True(InventoryGui.IsVisible());
        Assert.False(box.GetComponent<TMPro.TMP_InputField>().isFocused);
        Assert.False(Menu.IsVisible());

        Game.Frames(2);
        Host.Frame(KeyCode.Escape);
        Assert.False(InventoryGui.IsVisible());
    }

    [Fact]
    public void TheFrameTheOpenKeyIsPressedBlocksThePlayer()
    {
        var world = Game.Start();
        // With the minimap open, the open key doesn't open the window. Still, W in the same frame
        // as the key is held back, and the next frame W moves the player.
        Minimap.instance.m_open = true;
        Vector3 start = world.Player.transform.position;

        Host.Frame(KeyCode.W, KeyCode.LeftControl, KeyCode.K);
        Assert.Equal(start, world.Player.transform.position);
        Assert.False(Game.Finder);
        Host.Frame(KeyCode.W);
        Assert.NotEqual(start, world.Player.transform.position);
    }
}
