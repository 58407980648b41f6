/*
 * Checks the try-on mannequin through the `look` report. F9 builds a copy of the player wearing
 * the player's gear, without registering it as a character or giving it a network object. Clicks
 * then change only the mannequin: sets, single pieces, hand rules for weapons, and turning and
 * zoom within bounds. Closing the window destroys the mannequin, its camera, its light and its
 * texture. Mannequin returns null once no mannequin section remains.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValhallaWardrobe.Tests
{
    public class MannequinTests
    {
        /// <summary>The mannequin's part of `look`, one "slot item" line a slot, colours left out.</summary>
        static string Mannequin(Game game)
        {
            // Takes the indented lines under "Mannequin" and keeps the first two words of each,
            // the slot and its item. Colours after them are dropped.
            string look = game.Look();
            int at = look.IndexOf("Mannequin");
            if (at < 0) return null;
            var lines = look.Substring(at).Split('\n').Skip(1).TakeWhile(l => l.StartsWith("  "));
            return string.Join("|", lines.Select(l => string.Join(" ", l.Trim().Split(' ').Where(w => w.Length > 0).Take(2))));
        }

        /// <summary>
        /// The part of `look` before the other player, used to prove the player's own gear is
        /// untouched.
        /// </summary>
        static string Own(Game game) => game.Look().Split("Other player")[0];

        [Fact]
        public void F9BuildsAMannequinOfThePlayerThatTriesGearOnAndClosingDestroysIt()
        {
            using var game = new Game();
            game.Do("key F9");
            // The mannequin starts in the player's own gear, facing front, with the camera 3.4 m
            // away.
            Assert.Equal("helmet HelmetTrollLeather|chest ArmorTrollLeatherChest|legs ArmorTrollLeatherLegs|cape -|right SwordIron|left -|turned 0°|camera 3.4", Mannequin(game));
            var me = Player.m_localPlayer.m_visEquipment;
            // The mannequin shares the player's model, skin and hair. It is absent from the player
            // and character lists and has no ZDO, so other code and the network do not see it.
            var vis = Object.FindObjectsOfType<VisEquipment>().Single(v => v.gameObject.name == "ValhallaWardrobe_Mannequin");
            Assert.Equal((me.m_modelIndex, me.m_skinColor, me.m_hairColor), (vis.m_modelIndex, vis.m_skinColor, vis.m_hairColor));
            var mannequin = vis.gameObject.GetComponent<Player>();
            Assert.DoesNotContain(mannequin, Player.s_players);
            Assert.DoesNotContain(mannequin, Character.Instances);
            Assert.Null(vis.gameObject.GetComponent<ZNetView>().GetZDO());

            string own = Own(game);
            // A two-piece set fills chest and legs. The helmet the set lacks stays the player's
            // own.
            game.Click("Bronze plate cuirass");
            Assert.True(game.Shows("Bronze plate leggings"));
            Assert.StartsWith("helmet HelmetTrollLeather|chest ArmorBronzeChest|legs ArmorBronzeLegs|cape -|right SwordIron", Mannequin(game));
            Assert.Equal(own, Own(game));

            game.Do("click " + (game.IndexOf("Front") + 2));                      // ►
            game.Do("click Closer");
            // One turn step is 45°, and Closer takes 0.5 m off 3.4.
            Assert.EndsWith("turned 45°|camera 2.9", Mannequin(game));

            // The texture is read before closing. Afterwards, Unity's == null reports both
            // destroyed objects as null.
            var texture = Primerochnaya.Preview.Texture;
            game.Do("key F9");
            Assert.Null(Mannequin(game));
            Assert.Empty(Object.FindObjectsOfType<Camera>());
            Assert.Empty(Object.FindObjectsOfType<Light>());
            Assert.True(mannequin == null && texture == null);
        }

        [Fact]
        public void HandsFollowTheWeaponRules()
        {
            using var game = new Game();
            game.Do("key F9");
            game.Click("Weapons");
            // Clicks a weapon row and returns the fifth and sixth slots, the right and left hands.
            string Hands(string row) { game.Click(row); return string.Join("|", Mannequin(game).Split('|').Skip(4).Take(2)); }
            Assert.Equal("right -|left Bow", Hands("Crude bow"));                  // a bow frees the right hand
            Assert.Equal("right SwordIron|left -", Hands("Iron sword"));           // a one-hander drops the bow
            Assert.Equal("right SwordIron|left ShieldWood", Hands("Wood shield"));
            Assert.Equal("right KnifeFlint|left ShieldWood", Hands("Flint knife")); // the shield stays
            Assert.Equal("right SledgeIron|left -", Hands("Iron sledge"));         // a two-hander frees the left
            Assert.Equal("right -|left ShieldWood", Hands("Wood shield"));         // a shield after it frees the right
            Assert.Equal("right StaffFireball|left -", Hands("Staff of embers"));
            game.Click("×");                                                       // the right hand's own piece back
            Assert.Equal("right SwordIron|left -", string.Join("|", Mannequin(game).Split('|').Skip(4).Take(2)));
        }

        [Fact]
        public void ArmourSlotsCanBeReplacedEmptiedAndGivenBack()
        {
            using var game = new Game();
            game.Do("key F9");
            game.Click("Bronze plate cuirass");
            game.Click("Padded cuirass");                                           // one piece: only its slot
            Assert.StartsWith("helmet HelmetTrollLeather|chest ArmorPaddedCuirass|legs ArmorBronzeLegs", Mannequin(game));
            // × gives back the player's own chest piece only. The bronze legs stay.
            game.Click("×");
            Assert.StartsWith("helmet HelmetTrollLeather|chest ArmorTrollLeatherChest|legs ArmorBronzeLegs", Mannequin(game));
            // No armor empties all four armour slots, each shown as "empty".
            game.Click("No armor");
            Assert.StartsWith("helmet -|chest -|legs -|cape -|right SwordIron", Mannequin(game));
            Assert.Equal(4, game.Texts.Count(t => t == "empty"));
            game.Click("My gear");
            Assert.StartsWith("helmet HelmetTrollLeather|chest ArmorTrollLeatherChest|legs ArmorTrollLeatherLegs|cape -|right SwordIron|left -", Mannequin(game));
            game.Click("Weapons");
            game.Click("Crude bow");
            game.Click("No armor");
            // Clear preview drops every try-on, including the bow. All six slots read "your own".
            game.Click("Clear preview");
            Assert.StartsWith("helmet HelmetTrollLeather|chest ArmorTrollLeatherChest|legs ArmorTrollLeatherLegs|cape -|right SwordIron|left -", Mannequin(game));
            Assert.Equal(6, game.Texts.Count(t => t == "your own"));
        }

        [Fact]
        public void TurningAndZoomStayWithinBounds()
        {
            using var game = new Game();
            game.Do("key F9");
            // The preview area sits two controls before Front, and the ◄ button one before it.
            int front = game.IndexOf("Front"), preview = front - 2;
            game.Do("click " + (front - 1));                                       // ◄
            game.Do("click " + (front - 1));
            Assert.Contains("turned -90°", Mannequin(game));
            game.Click("Back");
            Assert.Contains("turned 180°", Mannequin(game));
            game.Do("drag " + preview + " 50");                                     // 0.6° a pixel
            Assert.Contains("turned 150°", Mannequin(game));
            // Six steps would reach 3.4 - 3.0 = 0.4 m, but the camera stops at 1.4.
            for (int i = 0; i < 6; i++) game.Click("Closer");
            Assert.EndsWith("camera 1.4", Mannequin(game));
            // Five notches add 5 × 0.12 = 0.6 m, giving 2.0.
            game.Do("scroll " + preview + " 5");                                    // 0.12 m a notch
            Assert.EndsWith("camera 2.0", Mannequin(game));
            // A hundred notches plus Farther would pass 6.0 m, so that is the upper bound.
            game.Do("scroll " + preview + " 100");
            game.Click("Farther");
            Assert.EndsWith("camera 6.0", Mannequin(game));
        }
    }
}
