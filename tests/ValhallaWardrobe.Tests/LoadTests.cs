/*
 * Checks a first start and the settings file. Constructing a Game writes the config and prints a
 * load message. F9 opens the window. Malformed typed commands come back as errors without ending
 * the session. Edited settings, including a bad value, are read at the next start.
 */
using System.IO;
using Xunit;

namespace ValhallaWardrobe.Tests
{
    public class LoadTests
    {
        [Fact]
        public void FirstStartWritesTheSettingsAndF9OpensTheWindow()
        {
            // Console output is redirected only while the Game is built, to catch the load
            // message. The finally block restores it even if construction throws.
            var log = new StringWriter();
            var stdout = System.Console.Out;
            System.Console.SetOut(log);
            Game game;
            try { game = new Game(); }
            finally { System.Console.SetOut(stdout); }
            using (game)
            {
                Assert.Contains("Valhalla Wardrobe загружен. Клавиша: F9", log.ToString());
                string cfg = File.ReadAllText(game.ConfigFile);
                Assert.Contains("## Open/close Valhalla Wardrobe", cfg);
                foreach (string line in new[] { "Hotkey = F9", "UI scale = 1", "Language = Auto", "Chest radius = 30", "# Acceptable values: Auto, English, Russian" })
                    Assert.Contains(line, cfg);

                game.Do("key F9");
                foreach (string text in new[] { "VALHALLA WARDROBE", "Armor", "Weapons", "Role:", "Mod:", "Biome:", "Found: 8", "Troll leather tunic  ·  Troll" })
                    Assert.True(game.Shows(text), text);
            }
        }

        [Fact]
        public void ABadTypedCommandIsReportedAndTheSessionGoesOn()
        {
            using var game = new Game();
            // Each malformed command returns an error that starts by quoting it and then lists the
            // commands. The session still accepts F9 afterwards.
            foreach (string bad in new[] { "key F99", "type", "drag 5", "frames x" })
                Assert.StartsWith("bad command \"" + bad + "\"; commands:", game.Do(bad));
            game.Do("key F9");
            Assert.True(game.Shows("VALHALLA WARDROBE"));
        }

        [Fact]
        public void EditedSettingsAreReadAtTheNextStartAndABadValueFallsBack()
        {
            // "Klingon" is not an accepted language. The file still has the default chest radius
            // after this start, and F8 replaces F9 as the hotkey.
            using var game = new Game("[General]\nHotkey = F8\nLanguage = Klingon\n");
            game.Do("key F9");
            Assert.False(game.Shows("VALHALLA WARDROBE"));
            game.Do("key F8");
            Assert.True(game.Shows("Armor"));
            string cfg = File.ReadAllText(game.ConfigFile);
            Assert.Contains("Hotkey = F8", cfg);
            Assert.Contains("Chest radius = 30", cfg);
        }
    }
}
