/*
 * Tests the chest markers that a finder pick creates: their distance labels, their removal, their
 * hiding behind the camera and the dismiss key. Each test starts a world with Game.Start, and
 * MarkBronze picks "bronze" in the finder, which marks the wood chest and the reinforced chest.
 * Markers are checked two ways: by Markers.Count and by the children of the
 * "SearchEverything_Markers" object, which hold the visible labels.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace SearchEverything.Tests;

public class MarkerTests
{
    /// <summary>
    /// The root is looked up by name on every read, so each assertion sees the children present at
    /// that moment.
    /// </summary>
    private static Transform[] MarkerObjects => GameObject.Find("SearchEverything_Markers").transform.Cast<Transform>().ToArray();

    private static void MarkBronze()
    {
        Game.OpenFinder("bronze");
        // Return picks the typed search, and one keyless frame follows before any marker is
        // inspected.
        Host.Frame(KeyCode.Return);
        Host.Frame();
    }

    [Fact]
    public void APickPutsAMarkerOverEachChestWithItsDistanceFromTheCamera()
    {
        var world = Game.Start();

        MarkBronze();

        var camera = Camera.main.transform.position;
        // The expected labels come from the camera-to-chest distance rounded to whole metres with
        // the "0" format. The markers are in the same order, wood chest first.
        Assert.Equal(new[] { world.WoodChest, world.Reinforced }.Select(c => $"{Vector3.Distance(camera, c.transform.position):0} m"),
            MarkerObjects.Select(m => Host.Texts(m).Single()));
        // This pins the rounded values, so a change to the world layout shows up here.
        Assert.Equal(["10 m", "16 m"], MarkerObjects.Select(m => Host.Texts(m).Single()));
        Assert.All(MarkerObjects, m => Assert.True(m.gameObject.activeSelf));
    }

    [Fact]
    public void AMarkerGoesWhenItsChestIsOpenedOrDestroyedOrItsTimeIsUp()
    {
        // The config text sets the marker duration to 5 seconds.
        var world = Game.Start("[4. Markers]\nMarker duration = 5\n");
        MarkBronze();

        // Opening the wood chest drops its marker, leaving 1. Destroying the reinforced chest
        // drops the other after two frames, along with its label object.
        InventoryGui.instance.Show(world.WoodChest);
        Host.Frame();
        Assert.Equal(1, Markers.Count);
        Object.Destroy(world.Reinforced.gameObject);
        Game.Frames(2);
        Assert.Equal(0, Markers.Count);
        Assert.Empty(MarkerObjects);

        InventoryGui.instance.Hide();
        Game.Frames(2);
        // Only one marker appears because the reinforced chest no longer exists.
        MarkBronze();
        Assert.Equal(1, Markers.Count);
        // Advancing 5 seconds, the full duration, expires the marker.
        Engine.Frame(5f);
        Assert.Equal(0, Markers.Count);

        // A duration of 0 means the marker never expires: after 1000 seconds it is still there.
        Settings.MarkerSeconds.Value = 0;
        Game.Frames(2);
        MarkBronze();
        Engine.Frame(1000f);
        Assert.Equal(1, Markers.Count);
    }

    [Fact]
    public void AChestBehindTheCameraHidesItsMarker()
    {
        var world = Game.Start();
        MarkBronze();

        // With the player at z = 12, the wood chest's marker is inactive and the reinforced
        // chest's stays active. Returning to the origin shows both again.
        world.Player.transform.position = new Vector3(0f, 0f, 12f);
        Game.Frames(2);
        Assert.Equal([false, true], MarkerObjects.Select(m => m.gameObject.activeSelf));
        world.Player.transform.position = Vector3.zero;
        Game.Frames(2);
        Assert.Equal([true, true], MarkerObjects.Select(m => m.gameObject.activeSelf));
    }

    [Fact]
    public void TheDismissKeyClearsAllButNotWhileTypingAndIsLeftToTheGameWithoutMarkers()
    {
        var world = Game.Start();
        Vector3 start = world.Player.transform.position;
        // With no markers, Ctrl+Shift+K is left to the game, so the held W still moves the player.
        Host.Frame(KeyCode.W, KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.K);
        Assert.NotEqual(start, world.Player.transform.position);
        MarkBronze();

        // While chat has focus, the key is ignored and both markers stay.
        Chat.instance.m_focused = true;
        Host.Frame(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.K);
        Assert.Equal(2, Markers.Count);
        Chat.instance.m_focused = false;
        Host.Frame(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.K);
        Host.Frame();

        Assert.Equal(0, Markers.Count);
        Assert.Empty(MarkerObjects);
        Assert.Equal("Chest markers cleared", Game.Messages.Last());
    }
}
