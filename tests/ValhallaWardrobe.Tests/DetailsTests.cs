/*
 * Opens one catalogue entry's detail panel and checks its text. It covers set pieces and totals,
 * the game tooltip, crafting needs against inventory and nearby chests, quality stepping, weapon
 * stats and items that cannot be crafted. Open builds a Game, presses F9, optionally switches to
 * Weapons and clicks the row. Has checks that each fragment appears inside some control's text.
 * Row reads the crafting table as a flat run of labels. Each test disposes the Game it opened.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace ValhallaWardrobe.Tests
{
    public class DetailsTests
    {
        /// <summary>
        /// The caller owns the returned Game and must dispose it. Click picks the first control
        /// containing the entry text, so an earlier control with the same text would be clicked
        /// instead.
        /// </summary>
        private static Game Open(string entry, string config = null, System.Action<JsonNode> world = null, bool weapons = false)
        {
            var game = new Game(config, world);
            game.Do("key F9");
            if (weapons) game.Click("Weapons");
            game.Click(entry);
            return game;
        }

        private static void Has(Game game, params string[] texts)
        {
            // Passing the fragment as the message makes a failure name the missing text.
            foreach (string t in texts) Assert.True(game.Shows(t), t);
        }

        [Fact]
        public void ASetShowsItsPiecesTotalsBonusAndTheGameTooltip()
        {
            using (var game = Open("Troll leather tunic  ·  Troll"))
            {
                // " 1 / 4 " is the quality stepper. "Quality: 1 / 4" belongs only to the game's
                // tooltip, so it must not show until "details" is clicked.
                Has(game, "Valheim  ·  set, pieces: 4", "Materials from: Black Forest", " 1 / 4 ",
                    "Helmet  ·  armor 6  ·  recipe known", "Cape  ·  armor 1  ·  recipe not known yet",
                    "Total armor: 19   ·   weight: 8", "Troll  (pieces needed: 4)", "Sneak +15");
                Assert.False(game.Shows("Quality: 1 / 4"));

                game.Click("details");
                Has(game, "Light and quiet troll leather. |  | Quality: 1 / 4 | Weight: 2 | Armor: 6 | Set: troll (4 pieces)");
            }
            using var mage = Open("Blue mage robe");
            // A mage piece adds eitr regeneration to the set totals.
            Has(mage, "Total armor: 8   ·   weight: 6   ·   eitr regen: +50%");
        }

        [Fact]
        public void CraftingCountsTheInventoryAndTheNearChestAndBreaksEachPieceDown()
        {
            using var game = Open("Troll leather tunic  ·  Troll");
            Has(game, "CRAFTING  —  EVERYTHING NEEDED UP TO LEVEL 1",
                "Total for the whole set   (have / need: inventory + nearby chests: 1)");
            // Each resource row reads name, source biome, then have / need. Troll hide is 22 held
            // against 25 needed, while scraps are in surplus at 20 against 3.
            Assert.Equal(new[] { "Troll hide", "Black Forest", "22 / 25" }, Row(game, "Troll hide"));
            Assert.Equal(new[] { "Leather scraps", "Meadows", "20 / 3" }, Row(game, "Leather scraps"));
            Has(game, "Missing materials: 1 kind(s)", "► Troll hide cape   Workbench, lvl 2");

            // Clicking a collapsed "►" piece row expands it to "▼" and lists its recipe steps.
            game.Click("► Troll hide cape");
            Has(game, "▼ Troll hide cape   Workbench, lvl 2", "Craft  (Workbench lvl 2) |    Troll hide ×10");
        }

        // the three labels of a resource row, found after the crafting header
        private static string[] Row(Game game, string name)
        {
            // Drops every label before the "Total for" header, then empty labels, and returns the
            // name and the two labels after it. If the name is missing, IndexOf gives -1, Skip
            // treats it as zero, and the first three labels come back.
            var t = game.Texts.SkipWhile(x => !x.StartsWith("Total for")).Where(x => x.Length > 0).ToList();
            int i = t.IndexOf(name);
            return t.Skip(i).Take(3).ToArray();
        }

        [Fact]
        public void NeedsAreSummedOverEveryLevelAndUpgradeOnlyMaterialsMoveTheBiome()
        {
            using var game = Open("Padded cuirass");
            Has(game, "Materials from: Plains", "30 / 10", "3 / 20");
            Assert.False(game.Shows("Refined eitr"));

            // Two steps take quality to 3 / 4, and needs are summed over every level. Iron is
            // 10+4+4=18, linen thread 20+5+5=30 and refined eitr 2+2=4. Eitr comes only from
            // upgrades, yet it moves the biome to Mistlands, with the craft biome kept in
            // parentheses.
            game.Do("click +");
            game.Do("click +");
            Has(game, " 3 / 4 ", "Total armor: 32", "Materials from: Mistlands  (to craft: Plains)",
                "30 / 18", "3 / 30", "► Padded cuirass   Forge, lvl 5");
            Assert.Equal(new[] { "Refined eitr", "Mistlands", "2 / 4" }, Row(game, "Refined eitr"));

            game.Click("► Padded cuirass");
            Has(game, "Craft  (Forge lvl 3) |    Iron ×10, Linen thread ×20 | Upgrade to 2  (Forge lvl 4) |    Iron ×4, Linen thread ×5, Refined eitr ×2 | Upgrade to 3  (Forge lvl 5) |    Iron ×4, Linen thread ×5, Refined eitr ×2");
        }

        [Fact]
        public void QualityStopsAtTheEntrysMaximumAndAtOneAndEachPieceAtItsOwn()
        {
            // Limits the troll cape to quality 2 while the set entry goes to 4.
            using var game = Open("Troll leather tunic  ·  Troll", world: w =>
                w["items"].AsArray().First(i => (string)i["prefab"] == "CapeTrollHide")["maxQuality"] = 2);
            // Five clicks stop at the entry's maximum of 4. The armour total is 12×3 + 3 = 39.
            for (int i = 0; i < 5; i++) game.Do("click +");
            // helmet, tunic, pants at 4 (12 each), the cape held at 2 (3)
            Has(game, " 4 / 4 ", "Helmet  ·  armor 12  ·", "Cape  ·  armor 3 (max lvl 2)  ·", "Total armor: 39",
                "22 / 57", "► Troll hide cape   Workbench, lvl 3");
            game.Click("► Troll hide cape");
            Assert.True(game.Shows("Upgrade to 2  (Workbench lvl 3)"));
            Assert.False(game.Shows("Upgrade to 3"));

            // Five clicks down stop at 1, bringing back the level-1 totals.
            for (int i = 0; i < 5; i++) game.Do("click –");
            Has(game, " 1 / 4 ", "Total armor: 19", "22 / 25");
        }

        /// <summary>
        /// The default radius of 30 reaches one chest, giving 22 hides. A radius of 0 counts the
        /// inventory only, giving 12. A radius of 60 reaches a second chest, giving 122, so nothing
        /// is missing.
        /// </summary>
        [Theory]
        [InlineData(null, "inventory + nearby chests: 1", "22 / 25", "Missing materials: 1 kind(s)")]
        [InlineData("[Crafting]\nChest radius = 0\n", "inventory only", "12 / 25", "Missing materials: 1 kind(s)")]
        [InlineData("[Crafting]\nChest radius = 60\n", "inventory + nearby chests: 2", "122 / 25", "You have everything!")]
        public void OnlyChestsWithinTheRadiusCount(string config, string where, string hide, string verdict)
        {
            using var game = Open("Troll leather tunic  ·  Troll", config);
            Has(game, "(have / need: " + where + ")", verdict);
            // Index 2 of the row is the have / need label.
            Assert.Equal(hide, Row(game, "Troll hide")[2]);
        }

        [Fact]
        public void WeaponsShowDamageBlockAndCostAtTheQuality()
        {
            using (var staff = Open("Staff of embers", weapons: true))
            {
                // At quality 2 the staff deals 68 fire, and the game tooltip shows the same
                // quality.
                staff.Do("click +");
                Has(staff, "Fire: 68 | Attack cost: eitr 25 | Weight: 3", "Recipe not known yet");
                staff.Click("game tooltip");
                Has(staff, "A weapon. |  | Quality: 2 / 4 | Weight: 3 | Fire: 68");
            }
            using (var shield = Open("Wood shield", weapons: true))
            {
                // The shield's maximum is 3, so three clicks reach 3 / 3. A shield has no
                // attack-cost line.
                for (int i = 0; i < 3; i++) shield.Do("click +");
                Has(shield, " 3 / 3 ", "Block: 20 | Weight: 4");
                Assert.False(shield.Shows("Attack cost"));
            }

            using var sword = Open("Iron sword", weapons: true);
            Has(sword, "Slash: 55 | Block: 20 | Attack cost: stamina 12 | Weight: 1.5", "Recipe known");
        }

        [Fact]
        public void ADropOnlyItemIsNotCraftableAndAOneOfRecipeSaysSo()
        {
            using (var cape = Open("Mysterious cape"))
            {
                // A drop-only piece says so and shows no per-item crafting block.
                Has(cape, "Cape  ·  armor 2  ·  not craftable", "Not craftable. Probably dropped by enemies or bosses");
                Assert.False(cape.Shows("Per item:"));
            }

            using var knife = Open("Flint knife", weapons: true);
            // The knife's recipe lists two ingredients, but either one alone is enough.
            knife.Click("► Flint knife");
            Has(knife, "Craft  (Workbench lvl 1) |    Flint ×4, Wood ×2 | Any one of the ingredients is enough.");
        }
    }
}
