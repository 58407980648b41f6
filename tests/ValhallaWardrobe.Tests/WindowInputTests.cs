/*
 * Drives a simulated game through Game.Do commands (key presses, frame steps) and reads its state
 * back through Look and Shows, checking how the wardrobe window handles input. The tests cover F9
 * toggling the window, keys captured while it is open, Escape consumed on close, opening blocked
 * by other interfaces, closing on player death or removal, and on-screen scaling. Each test builds
 * its own Game in a using block, so state is disposed between tests.
 */
using System;
using UnityEngine;
using Xunit;

namespace ValhallaWardrobe.Tests
{
    public class WindowInputTests
    {
        const string Title = "VALHALLA WARDROBE";

        [Fact]
        public void F9OpensOverTheInventoryAndHoldsTheGameInputUntilClosed()
        {
            using var game = new Game();
            game.Do("key Tab");
            Assert.Contains("Panels: menu closed, inventory open", game.Look());
            game.Do("key F9");
            Assert.True(game.Shows(Title));
            // Movement, inventory and map keys pressed while the window is open must not reach the
            // game: the position stays at the origin and the map stays closed.
            game.Do("key W");
            game.Do("key Tab");
            game.Do("key M");
            string look = game.Look();
            Assert.Contains("You (Ragnar) at (0, 0, 0)", look);
            Assert.Contains("Cursor: free", look);
            Assert.Contains("Panels: menu closed, inventory closed, map closed, wardrobe open", look);

            game.Do("key F9");
            Assert.False(game.Shows(Title));
            // Once closed, the same W key moves the player one unit along z, showing game input is
            // handed back.
            game.Do("key W");
            look = game.Look();
            Assert.Contains("You (Ragnar) at (0, 0, 1)", look);
            Assert.Contains("Cursor: locked", look);
            Assert.Contains("Panels: menu closed, inventory closed, map closed, wardrobe closed", look);
        }

        [Fact]
        public void EscapeThatClosesTheWindowDoesNotOpenTheMenuTheNextOneDoes()
        {
            using var game = new Game();
            game.Do("key F9");
            // This Escape is used up by closing the window, so only the next one opens the menu.
            game.Do("key Escape");
            Assert.Contains("menu closed, inventory closed, map closed, wardrobe closed", game.Look());
            game.Do("key Escape");
            Assert.Contains("menu open", game.Look());
        }

        [Fact]
        public void F9DoesNotOpenWhileAnotherGameUiHoldsTheKeyboard()
        {
            using var game = new Game();
            // Most setters write their flag directly; the menu entry ignores the flag and presses
            // Escape, so its true call opens the menu and its false call closes it again.
            var busy = new (string Name, Action<bool> Set)[]
            {
                ("menu", b => game.Do("key Escape")),
                ("console", b => global::Console.m_visible = b),
                ("text input", b => TextInput.m_visible = b),
                ("map text input", b => Minimap.m_inTextInput = b),
                ("store", b => StoreGui.m_visible = b),
                ("chat", b => Chat.instance.m_hasFocus = b),
            };
            foreach (var (name, set) in busy)
            {
                set(true);
                game.Do("key F9");
                // The name is the assertion message, so a failure shows which interface let F9
                // through.
                Assert.False(game.Shows(Title), name);
                set(false);
            }
            game.Do("key F9");
            Assert.True(game.Shows(Title));
        }

        [Fact]
        public void TheWindowClosesWhenThePlayerDiesOrIsRemoved()
        {
            using (var game = new Game())
            {
                game.Do("key F9");
                Player.m_localPlayer.m_health = 0f;
                // A single frame is enough for the window to notice zero health and close itself.
                Assert.Equal("(the window is closed)", game.Do("frames 1"));
                Assert.DoesNotContain("Mannequin", game.Look());
            }
            using (var game = new Game())
            {
                game.Do("key F9");
                UnityEngine.Object.Destroy(Player.m_localPlayer.gameObject);
                Assert.Equal("(the window is closed)", game.Do("frames 1"));
                Assert.DoesNotContain("Mannequin", game.Look());
                // With no local player, F9 does not reopen the window.
                Assert.Equal("(the window is closed)", game.Do("key F9"));
            }
        }

        [Fact]
        public void TheWindowScalesToTheScreenHeightAndTheUiScaleSetting()
        {
            using var game = new Game("[General]\nUI scale = 1.5\n");
            Host.ScreenWidth = 3840;
            Host.ScreenHeight = 2160;
            game.Do("key F9");
            // scale 2160/1080 × 1.5 = 3: the panel fills 3840/3 × 2160/3 less its margins
            Rect panel = Host.Controls[0].Rect.Value;
            // Panel size traced: 3840/3 = 1280 less 2×20 gives 1240, and 2160/3 = 720 less 2×20
            // gives 680.
            Assert.Equal((20f, 20f, 1240f, 680f), (panel.x, panel.y, panel.width, panel.height));
            Assert.Equal(1f, GUI.matrix.m00); // set back after the draw
        }
    }
}
