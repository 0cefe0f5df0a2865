/*
 * Tests Matcher: query parsing, matching items, building an item's search text and ranking names.
 * BuildItemText takes a translator. German turns two tokens into German words and strips the '$'
 * from any other token, so the expected text shows which words were translated.
 */
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;
using SkillType = Skills.SkillType;

namespace SearchEverything.Tests;

public class MatcherTests
{
    private static ItemDrop.ItemData.SharedData Shared(string name, ItemType type, SkillType skill = SkillType.None,
        float food = 0f, float stamina = 0f) =>
        new() { m_name = name, m_itemType = type, m_skillType = skill, m_food = food, m_foodStamina = stamina };

    private static string German(string token) => token switch
    {
        "$item_sword" => "Eisenschwert",
        "$skill_swords" => "Schwerter",
        _ => token.TrimStart('$'),
    };

    [Fact]
    public void EveryWordMustAppearInTheItemsText()
    {
        // A fresh Localization makes "$item_sword_iron" resolve to "Iron sword" for Matches.
        Localization.instance = new Localization();
        Localization.instance.m_words["item_sword_iron"] = "Iron sword";
        var sword = new ItemDrop.ItemData { m_shared = Shared("$item_sword_iron", ItemType.OneHandedWeapon, SkillType.Swords) };

        // Case, extra spaces and word order don't matter. A type word like "weapon" matches. Every
        // word must be found, so "axe" fails "iron axe". An empty query matches any item.
        Assert.True(Matcher.Matches(sword, Matcher.Parse("  SWORD iron ")));
        Assert.True(Matcher.Matches(sword, Matcher.Parse("weapon")));
        Assert.False(Matcher.Matches(sword, Matcher.Parse("iron axe")));
        Assert.True(Matcher.Matches(sword, Matcher.Parse("")));
    }

    [Fact]
    public void AConsumableWithFoodValuesIsFoodAndOneWithoutIsAPotion()
    {
        // A consumable counts as food if either its food or its stamina value is nonzero. With
        // both at zero, as for mead, it is a potion instead.
        string meat = Matcher.BuildItemText(Shared("$meat", ItemType.Consumable, food: 30f), German);
        string bread = Matcher.BuildItemText(Shared("$bread", ItemType.Consumable, stamina: 20f), German);
        string mead = Matcher.BuildItemText(Shared("$mead", ItemType.Consumable), German);

        Assert.Contains("food", meat);
        Assert.DoesNotContain("potion", meat);
        Assert.Contains("food", bread);
        Assert.Contains("potion mead consumable", mead);
        Assert.DoesNotContain("food", mead);
    }

    [Fact]
    public void TypeWordsAndTheSkillsLocalizedNameAreSearched()
    {
        string sword = Matcher.BuildItemText(Shared("$item_sword", ItemType.OneHandedWeapon, SkillType.Swords), German);
        // The skill is left out for a Material item even though Swords is set.
        string material = Matcher.BuildItemText(Shared("$wood", ItemType.Material, SkillType.Swords), German);

        // Each part is lowercased and ends with a newline: translated name, type word, translated
        // skill, then the skill's own word.
        Assert.Equal("eisenschwert\nweapon\nschwerter\nsword\n", sword);
        Assert.Equal("wood\nmaterial\n", material);
    }

    [Fact]
    public void NameRankPutsAPrefixBeforeAnInnerMatchByTheFirstWord()
    {
        // Rank 0 when the first query word starts the name, 1 when it occurs inside it, and 2 when
        // it is absent, whatever later words do. An empty query ranks 0.
        Assert.Equal(0, Matcher.NameRank("Bronze axe", Matcher.Parse("bronze")));
        Assert.Equal(1, Matcher.NameRank("Bronze axe", Matcher.Parse("axe bronze")));
        Assert.Equal(2, Matcher.NameRank("Bronze axe", Matcher.Parse("tin bronze")));
        Assert.Equal(0, Matcher.NameRank("Bronze axe", Matcher.Parse("")));
    }
}
