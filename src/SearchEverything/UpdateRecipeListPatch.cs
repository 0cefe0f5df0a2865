using System;
using System.Collections.Generic;
using HarmonyLib;
using ValheimMods.Shared;

namespace SearchEverything;

/// <summary>
/// Drops the recipes that don't match the words typed in the recipe search box
/// before the game fills its recipe list.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList")]
internal static class UpdateRecipeListPatch
{
    /// <summary>
    /// Harmony passes the list the game is about to show, so removing entries here hides them
    /// before any row is built.
    /// </summary>
    private static void Prefix(List<Recipe> recipes)
    {
        string[] words = RecipeSearch.Words;
        // An empty word list means the box is empty; a null list is left alone.
        if (words.Length != 0 && recipes != null)
        {
            recipes.RemoveAll(recipe => !Matcher.Matches(recipe, words));
        }
    }

    /// <summary>
    /// Without this, a failure in the prefix would stop the game's own recipe list update.
    /// </summary>
    private static Exception? Finalizer(Exception? __exception)
    {
        return PatchGuard.Contain(__exception, "the recipe search");
    }
}
