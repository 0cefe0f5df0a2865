/*
 * Turns a query into lower-case words and tests items and recipes against a cached lower-case
 * text. An item's text is its localized name plus fixed English keywords for its type and, for
 * equipment, for its skill. A match needs every word to appear somewhere in that text as an
 * ordinal substring. Texts are cached per SharedData and per Recipe, and CheckLanguage empties
 * both caches before a lookup once the selected language changes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SearchEverything
{
    internal static class Matcher
    {
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, string> s_itemText = new();
        private static readonly Dictionary<Recipe, string> s_recipeText = new();
        private static string? s_language;

        // Splits the query into lower-case words at any whitespace.
        public static string[] Parse(string query) => string.IsNullOrWhiteSpace(query)
            ? Array.Empty<string>()
            : query.ToLowerInvariant().Split((char[]?)null,
                StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// No words, a null item or one without shared data all count as a match, so nothing is
        /// hidden.
        /// </summary>
        public static bool Matches(ItemDrop.ItemData item, string[] words) =>
            words.Length == 0 || item?.m_shared == null || ContainsAll(ItemText(item.m_shared), words);

        public static bool Matches(Recipe recipe, string[] words) =>
            words.Length == 0 || !recipe || ContainsAll(RecipeText(recipe), words);

        /// <summary>
        /// Looks only at the first word: 0 when the name starts with it, 1 when it appears later, 2
        /// otherwise. With "iron" first, "Iron mace" ranks 0 and "Sword of iron" ranks 1.
        /// </summary>
        public static int NameRank(string localizedName, string[] words)
        {
            if (words.Length == 0) return 0;
            var name = localizedName.ToLowerInvariant();
            if (name.StartsWith(words[0], StringComparison.Ordinal)) return 0;
            return name.Contains(words[0]) ? 1 : 2;
        }

        /// <summary>
        /// Without a localizer the raw token is used as is.
        /// </summary>
        public static string Localize(string token) =>
            Localization.instance == null ? token : Localization.instance.Localize(token);

        /// <summary>
        /// The test is case-sensitive, so it relies on both the words and the text being
        /// lower-cased already. Words may hit different lines: "iron armor" matches a helmet whose
        /// name contains "iron" through its "armor" keyword line.
        /// </summary>
        internal static bool ContainsAll(string text, string[] words)
        {
            foreach (var word in words)
                if (text.IndexOf(word, StringComparison.Ordinal) < 0) return false;
            return true;
        }

        private static void CheckLanguage()
        {
            // The empty string stands in for a missing localizer, and s_language starts as null,
            // so the first call always records the language.
            var language = Localization.instance != null
                ? Localization.instance.GetSelectedLanguage() : "";
            if (language == s_language) return;
            s_language = language;
            s_itemText.Clear();
            s_recipeText.Clear();
        }

        private static string ItemText(ItemDrop.ItemData.SharedData shared)
        {
            CheckLanguage();
            // Keyed by the SharedData instance, so every item of one kind shares one entry.
            if (s_itemText.TryGetValue(shared, out var text)) return text;
            text = BuildItemText(shared, Localize);
            s_itemText[shared] = text;
            return text;
        }

        // Localization is passed in so the build stays testable without the game's localizer.
        internal static string BuildItemText(ItemDrop.ItemData.SharedData shared, Func<string, string> localize)
        {
            // Each part goes on its own line, and the whole text is lower-cased once at the end.
            var builder = new StringBuilder();
            builder.Append(localize(shared.m_name)).Append('\n');
            AppendTypeWords(builder, shared, localize);
            return builder.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// A recipe's text is its output item's text plus each ingredient's localized name, so an
        /// ingredient word such as "wood" finds the recipes that use it.
        /// </summary>
        private static string RecipeText(Recipe recipe)
        {
            CheckLanguage();
            if (s_recipeText.TryGetValue(recipe, out var text)) return text;
            var builder = new StringBuilder();
            if (recipe.m_item) builder.Append(ItemText(recipe.m_item!.m_itemData.m_shared));
            foreach (var requirement in recipe.m_resources)
            {
                if (requirement.m_resItem)
                    builder.Append(Localize(requirement.m_resItem!.m_itemData.m_shared.m_name)
                        .ToLowerInvariant()).Append('\n');
            }
            text = builder.ToString();
            s_recipeText[recipe] = text;
            return text;
        }

        /// <summary>
        /// A consumable is food when it restores health, stamina or eitr, and potion words
        /// otherwise. Types not listed add nothing.
        /// </summary>
        private static void AppendTypeWords(StringBuilder builder,
            ItemDrop.ItemData.SharedData shared, Func<string, string> localize)
        {
            void Add(string words) => builder.Append(words).Append('\n');
            switch (shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Material: Add("material"); break;
                case ItemDrop.ItemData.ItemType.Consumable:
                    Add(shared.m_food > 0 || shared.m_foodStamina > 0 || shared.m_foodEitr > 0
                        ? "food" : "potion mead consumable"); break;
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Attach_Atgeir: Add("weapon"); break;
                case ItemDrop.ItemData.ItemType.Shield: Add("shield"); break;
                case ItemDrop.ItemData.ItemType.Helmet: Add("helmet head armor armour"); break;
                case ItemDrop.ItemData.ItemType.Chest: Add("chest body armor armour"); break;
                case ItemDrop.ItemData.ItemType.Legs: Add("legs armor armour"); break;
                case ItemDrop.ItemData.ItemType.Hands: Add("hands gloves armor armour"); break;
                case ItemDrop.ItemData.ItemType.Shoulder: Add("cape shoulder armor armour"); break;
                case ItemDrop.ItemData.ItemType.Utility: Add("utility belt"); break;
                case ItemDrop.ItemData.ItemType.Trinket: Add("trinket"); break;
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable: Add("ammo ammunition arrow bolt"); break;
                case ItemDrop.ItemData.ItemType.Torch: Add("torch"); break;
                case ItemDrop.ItemData.ItemType.Tool: Add("tool"); break;
                case ItemDrop.ItemData.ItemType.Trophy: Add("trophy"); break;
                case ItemDrop.ItemData.ItemType.Fish: Add("fish"); break;
                case ItemDrop.ItemData.ItemType.Customization: Add("customization"); break;
                case ItemDrop.ItemData.ItemType.Misc: Add("misc"); break;
            }
            // Materials, consumables and items without a skill stop here. Swords, for instance,
            // look up "$skill_swords".
            if (shared.m_itemType == ItemDrop.ItemData.ItemType.Material ||
                shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable ||
                shared.m_skillType == Skills.SkillType.None) return;
            // Includes the skill's own name, localized, which is how "swords" and "bows" are found.
            Add(localize("$skill_" + shared.m_skillType.ToString().ToLowerInvariant()));
            // Adds the singular and other common names that the skill's own name may not contain.
            switch (shared.m_skillType)
            {
                case Skills.SkillType.Swords: Add("sword"); break;
                case Skills.SkillType.Knives: Add("knife dagger"); break;
                case Skills.SkillType.Clubs: Add("club mace"); break;
                case Skills.SkillType.Polearms: Add("polearm atgeir"); break;
                case Skills.SkillType.Spears: Add("spear"); break;
                case Skills.SkillType.Axes: Add("axe"); break;
                case Skills.SkillType.Bows: Add("bow"); break;
                case Skills.SkillType.Crossbows: Add("crossbow"); break;
                // Both magic skills share one set of words.
                case Skills.SkillType.BloodMagic:
                case Skills.SkillType.ElementalMagic: Add("staff magic"); break;
                case Skills.SkillType.Pickaxes: Add("pickaxe"); break;
                case Skills.SkillType.Unarmed: Add("fists unarmed"); break;
            }
        }
    }
}
