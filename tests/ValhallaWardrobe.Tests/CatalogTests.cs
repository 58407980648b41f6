/*
 * Drives the wardrobe window through typed commands on a Game and checks the catalogue list. It
 * covers which armour and weapon rows appear, how search, mod, biome, type, slot and role filters
 * change the "Found:" count, which language the labels take, and how a piece's biome is worked
 * out. Each test builds its own Game and presses F9 to open the window before reading any control.
 * Search and Arrow find controls by kind or text in Host.Controls, so they rely on the current
 * window layout.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace ValhallaWardrobe.Tests
{
    public class CatalogTests
    {
        /// <summary>
        /// Types into the first text field among the last frame's controls. The window must be
        /// open, or First throws.
        /// </summary>
        private static void Search(Game game, string text)
        {
            game.Do("type " + Host.Controls.First(c => c.Kind == "textfield").Index + " " + text);
        }

        /// <summary>
        /// Clicks the first control after the label's control, by Index, that carries the arrow.
        /// That is the arrow on the label's own row. "►" steps forward and "◄" steps back.
        /// </summary>
        private static void Arrow(Game game, string label, string arrow)
        {
            int at = game.IndexOf(label);
            game.Do("click " + Host.Controls.First(c => c.Index > at && c.Text == arrow).Index);
        }

        [Fact]
        public void TheCatalogueShowsSetsPiecesAndWeaponsWithTheirModsAndDropsJunk()
        {
            using var game = new Game();
            game.Do("key F9");
            // The rows come in pairs: a name, then its "biome  ·  mod  ·  slot or set size" line.
            foreach (string row in new[]
            {
                "Troll leather tunic  ·  Troll", "Black Forest  ·  Valheim  ·  set of 4",
                "Bronze plate cuirass", "Black Forest  ·  Valheim  ·  set of 2",
                "Bronze helmet", "Black Forest  ·  Valheim  ·  helmet",
                "Blue mage robe", "Mistlands  ·  Valheim  ·  set of 2",
                "Dragon helm", "Mountains  ·  Southsil Armor  ·  helmet",
                "Viking hauberk", "Swamp  ·  Runekeeper  ·  chest",
                "Mysterious cape", "unknown  ·  Unknown mod  ·  cape",
                "Padded cuirass", "Found: 8",
            })
                Assert.Contains(row, game.Texts);
            // Rows without an icon, test items and untranslated "$item" names must not reach the
            // list.
            Assert.DoesNotContain(game.Texts, t => t.Contains("without icon") || t.Contains("Test helmet") || t.Contains("$item"));

            // The Weapons tab swaps the list: six weapons, each with its biome, mod and weapon
            // type.
            game.Do("click Weapons");
            foreach (string row in new[]
            {
                "Swamp  ·  Valheim  ·  Swords", "Meadows  ·  Valheim  ·  Knives", "Meadows  ·  Valheim  ·  Shields",
                "Meadows  ·  Valheim  ·  Bows", "Swamp  ·  Valheim  ·  Clubs & maces", "Mistlands  ·  Valheim  ·  Staffs: elemental", "Found: 6",
            })
                Assert.Contains(row, game.Texts);
            Assert.False(game.Shows("Antler pickaxe"));
        }

        [Fact]
        public void EachFilterNarrowsTheListAndResetBringsItBack()
        {
            using var game = new Game();
            game.Do("key F9");
            // The lowercase "troll" still finds the one troll set.
            Search(game, "troll");
            Assert.Equal("Found: 1", game.Found);
            Search(game, "nothing like it");
            Assert.Equal("Found: 0", game.Found);
            game.Do("click Reset filters");
            Assert.Equal("Found: 8", game.Found);

            // One step forward from the reset state selects Valheim, which has 5 of the 8 entries.
            Arrow(game, "Mod:", "►");
            Assert.True(game.Shows("Valheim") && game.Found == "Found: 5");
            Arrow(game, "Biome:", "►");
            Arrow(game, "Biome:", "►");
            Assert.Equal("Found: 3", game.Found); // Black Forest
            for (int i = 0; i < 3; i++) Arrow(game, "Biome:", "►");
            Assert.Equal("Found: 0", game.Found); // Mountains, this biome only
            // "and earlier" widens Mountains to every biome up to it. For Valheim pieces that
            // gives the three Black Forest entries again.
            game.Do("click and earlier");
            Assert.Equal("Found: 3", game.Found);
            game.Do("click Sets");
            Assert.Equal("Found: 2", game.Found);
            game.Do("click Head");
            Assert.Equal("Found: 2", game.Found);
            game.Do("click Capes");
            Assert.Equal("Found: 1", game.Found);
            game.Do("click Reset filters");
            // One step back from the reset state lands on Unknown mod, which has a single entry.
            Arrow(game, "Mod:", "◄");
            Assert.True(game.Shows("Unknown mod") && game.Found == "Found: 1");
            game.Do("click Reset filters");
            Arrow(game, "Biome:", "◄");
            Assert.True(game.Shows("Mysterious cape") && game.Found == "Found: 1"); // "unknown"

            game.Do("click Reset filters");
            game.Do("click Weapons");
            // The first weapon type leaves only the bow. Reset clears the type but keeps the
            // Weapons tab, so the count returns to 6.
            Arrow(game, "Type:", "►");
            Assert.True(game.Shows("Crude bow") && game.Found == "Found: 1");
            game.Do("click Reset filters");
            Assert.Equal("Found: 6", game.Found);
        }

        [Fact]
        public void TheLanguageSettingChoosesTheLabelsAndAutoFollowsTheGame()
        {
            // The config language sets the window's labels only. Item names stay as the world
            // gives them, so "Bronze helmet" remains English.
            using (var game = new Game("[General]\nLanguage = Russian\n"))
            {
                game.Do("key F9");
                Assert.True(game.Shows("Броня") && game.Shows("Найдено: 8") && game.Shows("Bronze helmet"));
            }
            // With the setting on Auto, labels, item names and biome names all follow the game's
            // Russian.
            using (var game = new Game(world: w => w["language"] = "Russian"))
            {
                game.Do("key F9");
                Assert.True(game.Shows("Броня") && game.Shows("Бронзовый шлем") && game.Shows("Чёрный лес  ·  Valheim  ·  шлем"));
            }
            // An explicit English setting overrides the labels, but item names still come from the
            // game in Russian.
            using (var game = new Game("[General]\nLanguage = English\n", w => w["language"] = "Russian"))
            {
                game.Do("key F9");
                Assert.True(game.Shows("Armor") && game.Shows("Бронзовый шлем") && game.Shows("Found: 8"));
            }
        }

        [Fact]
        public void PiecesOfOneSlotSharingAStemStayApart()
        {
            // Two modded helmets with different prefabs but the same name token are added. They
            // must stay two rows, raising 8 to 10.
            using var game = new Game(world: w =>
            {
                foreach (string prefab in new[] { "HelmetFur", "HoodFur" })
                    w["items"].AsArray().Add(JsonNode.Parse("{\"prefab\":\"" + prefab + "\",\"name\":\"$item_helmet_bronze\",\"type\":\"Helmet\",\"color\":\"#806040\",\"modded\":true}"));
            });
            game.Do("key F9");
            Assert.Equal("Found: 10", game.Found);
            Assert.Equal(2, game.Texts.Count(t => t == "unknown  ·  Unknown mod  ·  helmet"));
        }

        [Fact]
        public void RolesFollowEitrWeightSpeedAndTheSetEffect()
        {
            using var game = new Game();
            game.Do("key F9");
            // Role buttons narrow the list by stats. Mage leaves the robe. Archer leaves the troll
            // set, whose set effect names Sneak.
            game.Do("click Mage");
            Assert.True(game.Shows("Blue mage robe") && game.Found == "Found: 1");
            game.Do("click Archer");
            Assert.True(game.Shows("Troll leather tunic") && game.Found == "Found: 1"); // "Sneak" in the set effect
            game.Do("click Tank");
            Assert.True(game.Shows("Padded cuirass") && game.Shows("Dragon helm") && !game.Shows("Troll leather"));
            game.Do("click Damage");
            Assert.True(game.Shows("Troll leather tunic") && game.Shows("Mysterious cape") && game.Found == "Found: 2");
            // Role buttons also apply to the Weapons tab.
            game.Do("click Weapons");
            game.Do("click Mage");
            Assert.True(game.Shows("Staff of embers") && game.Found == "Found: 1");
            game.Do("click Tank");
            Assert.True(game.Shows("Wood shield") && game.Found == "Found: 1");
        }

        [Fact]
        public void ASmelterCarriesTheOreBiomeToTheBar()
        {
            // Moving the first vegetation entry to Plains moves the Southsil helmet from Mountains
            // to Plains. Its biome comes through the ore's smelted bar.
            using var game = new Game(world: w => w["vegetation"][0]["biome"] = "Plains");
            game.Do("key F9");
            Assert.Contains("Plains  ·  Southsil Armor  ·  helmet", game.Texts);
        }
    }
}
