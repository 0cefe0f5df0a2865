/*
 * Tests the recipe search box in the crafting panel: filtering rows, clearing on close, the on/off
 * setting and layout logging. Box is the box's object name. s_all is every recipe in display
 * order.
 */
using Example;
using UnityEngine;
using Xunit;

namespace SearchEverything.Tests;

public class RecipeSearchTests
{
    private const string Box = "SearchEverything_RecipeSearch";

    private static readonly string[] s_all = ["item_axe_stone", "item_axe_bronze", "item_pickaxe_bronze", "item_bow", "item_bronze"];

    [Fact]
    public void TypingFiltersTheRecipeRowsAndClosingTheInventoryEmptiesTheBox()
    {
        Game.Start();
        InventoryGui.instance.Show(null);
        Host.Frame();
        Assert.Equal(s_all, Game.Recipes);

        Game.Type(Box, "bronze");
        Assert.Equal(["item_axe_bronze", "item_pickaxe_bronze", "item_bronze"], Game.Recipes);
        // Six backspaces erase "bronze". No listed id contains "copper", yet item_bronze stays, so
        // the filter looks beyond the ids.
        Input.Type("\b\b\b\b\b\bcopper");
        Assert.Equal(["item_bronze"], Game.Recipes);

        // A click away from the box comes before Tab, and Tab then closes the inventory. The field
        // is then empty, and reopening shows every recipe.
        Input.Click(new Vector2(5f, 5f));
        Game.Frames(2);
        Host.Frame(KeyCode.Tab);
        Assert.False(InventoryGui.IsVisible());
        Assert.Equal("", GameObject.Find("Inventory_screen").transform.Find("root/Crafting/" + Box).GetComponent<TMPro.TMP_InputField>().text);
        InventoryGui.instance.Show(null);
        Assert.Equal(s_all, Game.Recipes);
    }

    [Fact]
    public void TurningTheSettingOffHidesTheBoxAndBringsEveryRecipeBack()
    {
        Game.Start();
        InventoryGui.instance.Show(null);
        Host.Frame();
        Game.Type(Box, "axe");
        Assert.Equal(3, Game.Recipes.Count);

        // Turning the setting off takes effect on the next frame: the box is removed and every row
        // returns.
        Settings.RecipeSearch.Value = false;
        Host.Frame();

        Assert.Null(GameObject.Find(Box));
        Assert.Equal(s_all, Game.Recipes);
    }

    [Fact]
    public void WithTheLayoutLogOnCreatingTheBoxLogsItsPlaceAndItsParents()
    {
        Game.Start("[5. Diagnostics]\nLog UI layout = true\n");

        // The box sits 296x31 at the top-right of Crafting, offset by (-10, -69). The next line
        // logs its 560x740 parent.
        Assert.Contains("[Info:SearchEverything] Recipe search box: rect -296,-31 296x31 anchored (-10.00, -69.00) anchors (1.00, 1.00)-(1.00, 1.00) pivot (1.00, 1.00)", Game.Log);
        Assert.Contains("[Info:SearchEverything]   in Crafting: rect -280,-370 560x740", Game.Log);
    }
}
