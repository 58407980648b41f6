/*
 * Checks saved outfits. Save types a name, or none to get a numbered default, and presses Save.
 * The outfits file holds one tab-separated line per outfit: the name, then six slot fields. The
 * tests step through outfits with the ► beside the name, wear and delete them, and reload the file
 * on a new start in the same folder. A separate panel sums crafting and stats for the whole
 * outfit. Mannequin reads the first six lines under "Mannequin" in `look` as "slot item".
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValhallaWardrobe.Tests
{
    public class OutfitTests
    {
        static string FileOf(Game game) => Path.Combine(game.ConfigDir, "tornelia.valhallawardrobe.outfits.txt");

        /// <summary>Types the name (if any) into the outfit's name field and presses Save.</summary>
        static void Save(Game game, string name)
        {
            // The outfit's name field is the last text field; the first one is the catalogue
            // search.
            if (name.Length > 0) game.Do("type " + Host.Controls.Last(c => c.Kind == "textfield").Index + " " + name);
            game.Do("click Save");
        }

        /// <summary>What the mannequin wears, by `look`: "slot item" for the six slots.</summary>
        static string Mannequin(Game game)
        {
            string look = game.Look();
            // Unlike a TakeWhile over indented lines, this takes exactly six lines and throws if
            // no mannequin section exists.
            var lines = look.Substring(look.IndexOf("Mannequin")).Split('\n').Skip(1).Take(6);
            return string.Join("|", lines.Select(l => string.Join(" ", l.Trim().Split(' ').Where(w => w.Length > 0).Take(2))));
        }

        [Fact]
        public void OutfitsAreSavedSteppedThroughWornAndDeletedAndOutliveARestart()
        {
            string root, file, saved;
            using (var game = new Game())
            {
                root = game.Root;
                file = FileOf(game);
                game.Do("key F9");
                game.Click("Bronze plate cuirass");
                Save(game, "Bronze look");
                game.Click("My gear");
                // An unnamed save is numbered, so the second outfit becomes "Outfit 2".
                Save(game, "");
                Assert.True(game.Shows("Outfit 2"));
                game.Click("No armor");
                game.Click("Bronze plate cuirass");
                game.Click("Weapons");
                game.Click("Iron sledge");
                // Saving under an existing name replaces that outfit, so the file keeps two lines.
                // "-" marks an emptied slot. An empty field means the player's own piece, which is
                // why "My gear" saves six empty fields.
                Save(game, "Bronze look");                                   // same name: replaced
                Assert.Equal(new[] { "Bronze look\t-\tArmorBronzeChest\tArmorBronzeLegs\t-\tSledgeIron\t-", "Outfit 2\t\t\t\t\t\t" },
                    File.ReadAllLines(file));
                saved = File.ReadAllText(file);
            }
            // Dispose removed the whole folder, so the saved file is put back by hand before the
            // second start.
            Directory.CreateDirectory(Path.GetDirectoryName(file));           // the first start's folder, as it was left
            File.WriteAllText(file, saved);
            using var again = new Game(root: root);
            again.Do("key F9");
            Assert.True(again.Shows("Bronze look"));
            again.Do("click " + (again.IndexOf("Bronze look") + 1));          // ►
            Assert.True(again.Shows("Outfit 2"));
            again.Do("click " + (again.IndexOf("Outfit 2") + 1));
            again.Do("click Wear");
            Assert.Equal("helmet -|chest ArmorBronzeChest|legs ArmorBronzeLegs|cape -|right SledgeIron|left -", Mannequin(again));
            // Delete removes the outfit shown and rewrites the file without its line.
            again.Do("click Delete");
            Assert.False(again.Shows("Bronze look"));
            Assert.True(again.Shows("Outfit 2"));
            Assert.Equal(new[] { "Outfit 2\t\t\t\t\t\t" }, File.ReadAllLines(file));
        }

        [Fact]
        public void TheFileSkipsShortOrNamelessLinesAndKeepsDashesAndUnknownItems()
        {
            using var game = new Game();
            string mage = "Mage\t-\tArmorMageChest_Blue\tArmorGone\t-\t-\tShieldWood";
            // The first line has only six fields and the second has no name, so both are skipped.
            // The mage line is loaded.
            File.WriteAllLines(FileOf(game), new[] { "Short\tHelmetBronze\t-\t-\t-\t-", "\tHelmetBronze\t\t\t\t\t", mage });
            game.Do("key F9");
            Assert.True(game.Shows("Mage"));
            Assert.False(game.Shows("Short"));
            game.Do("click Wear");                                              // an unknown item leaves the own piece
            // ArmorGone matches no item, so the legs keep the player's own piece.
            Assert.Equal("helmet -|chest ArmorMageChest_Blue|legs ArmorTrollLeatherLegs|cape -|right -|left ShieldWood", Mannequin(game));
            Assert.Equal(3, game.Texts.Count(t => t == "empty"));
            Save(game, "");
            // The loaded line is written back unchanged. The new save records the unknown legs as
            // an empty field.
            Assert.Equal(new[] { mage, "Outfit 2\t-\tArmorMageChest_Blue\t\t-\t-\tShieldWood" }, File.ReadAllLines(FileOf(game)));
        }

        [Fact]
        public void OutfitCraftingListsTheWholeOutfitAndTakeOffGivesTheOwnPieceBack()
        {
            using var game = new Game();
            game.Do("key F9");
            game.Click("Outfit crafting & stats");
            Assert.True(game.Shows("The outfit is empty"));
            game.Click("Bronze plate cuirass");
            game.Click("Weapons");
            game.Click("Wood shield");
            game.Click("Outfit crafting & stats");
            // The bronze chest, legs and wood shield give armour 16 and weight 24.
            foreach (string text in new[] { "OUTFIT ITEMS", "Wood shield", "Total armor: 16   ·   weight: 24", "Total for the whole outfit", "15 / 10", "6 / 4" })
                Assert.True(game.Shows(text), text);
            // Taking off the chest gives back the player's own, and the outfit's totals and needs
            // drop to match.
            game.Click("take off");
            Assert.StartsWith("helmet HelmetTrollLeather|chest ArmorTrollLeatherChest|legs ArmorBronzeLegs", Mannequin(game));
            Assert.True(game.Shows("15 / 5") && game.Shows("Total armor: 8"));
            game.Click("My gear");
            Assert.True(game.Shows("The outfit is empty"));
        }
    }
}
