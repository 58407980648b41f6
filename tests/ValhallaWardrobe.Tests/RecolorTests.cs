/*
 * Checks recolouring worn gear with presets. Picking a swatch recolours every set piece on the
 * player and the mannequin. The choice is written to a rules file as prefab and preset number, and
 * to the player's ZDO as a "prefab:number" string joined by ";". Other players are redrawn from
 * their own ZDO string. The tests also check which texels change hue, that lightness is kept, and
 * that a restart reapplies the file while skipping bad lines. Part and Zdo read the `look` report
 * and the VisEquipment objects by character name.
 */
using System.IO;
using System.Linq;
using Primerochnaya;
using UnityEngine;
using Xunit;

namespace ValhallaWardrobe.Tests
{
    public class RecolorTests
    {
        /// <summary>
        /// Red is preset 1. In the ZDO the four troll pieces appear in alphabetical order.
        /// </summary>
        const string Troll = "Troll leather tunic  ·  Troll", Set4 = "ArmorTrollLeatherChest:1;ArmorTrollLeatherLegs:1;CapeTrollHide:1;HelmetTrollLeather:1";

        /// <summary>Opens the window, picks the catalogue row, clicks the swatch above the preset's name.</summary>
        static void Pick(Game game, string row, string preset)
        {
            if (!game.Shows("VALHALLA WARDROBE")) game.Do("key F9");
            if (row != null) game.Click(row);
            // Uses the preset label's position in Texts as a control index. The swatch is the
            // control just before the label.
            if (preset != null) game.Do("click " + (game.Texts.ToList().IndexOf(preset) - 1));
        }

        /// <summary>The part of `look` about one character: "You", "Other player Bjorn", "Mannequin".</summary>
        static string Part(Game game, string who)
        {
            string look = game.Look();
            int i = look.IndexOf(who);
            // The part ends at the next character or cursor header after it. Min throws if none
            // follows.
            int end = new[] { "\nOther player", "\nMannequin", "\nYou", "\nCursor" }.Select(s => look.IndexOf(s, i + 1)).Where(n => n > 0).Min();
            return look.Substring(i, end - i);
        }

        static ZDO Zdo(string name) => VisEquipment.Instances.First(v => v.gameObject.name == name).m_nview.GetZDO();

        /// <summary>
        /// The list icon's label is the control just before the troll row.
        /// </summary>
        static string ListIcon(Game game) => game.Texts[game.IndexOf(Troll) - 1];

        static string RulesFile(Game game) => Path.Combine(game.ConfigDir, "tornelia.valhallawardrobe.recolors.txt");

        [Fact]
        public void RedTurnsTheWornSetRedOnPlayerAndMannequinAndOriginalBringsItBack()
        {
            using var game = new Game();
            Pick(game, Troll, "Red");
            foreach (string who in new[] { "You", "Mannequin" })
                foreach (string piece in new[] { "HelmetTrollLeather  red", "ArmorTrollLeatherChest  red #9a0e12  (body: red", "ArmorTrollLeatherLegs  red #9a0e12  (body: red", "SwordIron  blue" })
                    Assert.Contains(piece, Part(game, who));
            // Only the mannequin wears the cape, so only it shows the red cape.
            Assert.Contains("CapeTrollHide  red", Part(game, "Mannequin"));
            // Another player is drawn from his own string, so he stays blue.
            Assert.Contains("RK_ChestViking  blue", Part(game, "Other player Bjorn"));
            Assert.Equal(new[] { "HelmetTrollLeather\t1", "ArmorTrollLeatherChest\t1", "ArmorTrollLeatherLegs\t1", "CapeTrollHide\t1" }, File.ReadAllLines(RulesFile(game)));
            Assert.Equal(Set4, Zdo("Ragnar").GetString(Recolor.ZdoKey));
            Assert.Equal("ArmorTrollLeatherChest_icon_recolor", ListIcon(game));

            // Each preset replaces the last one on the same pieces.
            foreach (var (preset, colour) in new[] { ("Black", "black"), ("White", "white"), ("Grey", "grey") })
            {
                Pick(game, null, preset);
                Assert.Contains("ArmorTrollLeatherChest  " + colour + " #", Part(game, "You"));
            }

            // Original clears the rules file and the ZDO string, and restores the plain icon.
            Pick(game, null, "Original");
            Assert.Contains("HelmetTrollLeather  blue #264d9a", Part(game, "You"));
            Assert.Contains("ArmorTrollLeatherLegs  blue #264d9a  (body: blue #264d9a)", Part(game, "Mannequin"));
            Assert.Empty(File.ReadAllLines(RulesFile(game)));
            Assert.Equal("", Zdo("Ragnar").GetString(Recolor.ZdoKey));
            Assert.Equal("ArmorTrollLeatherChest_icon", ListIcon(game));
        }

        /// <summary>
        /// Pixels of the main texture on the first renderer's first material.
        /// </summary>
        static Color32[] HelmetPixels(GameObject go) =>
            ((Texture2D)go.GetComponentsInChildren<Renderer>(true)[0].sharedMaterials[0].GetTexture("_MainTex")).GetPixels32();

        static Vector3 Hsv(Color32 c) { Color.RGBToHSV(c, out float h, out float s, out float v); return new Vector3(h, s, v); }

        [Fact]
        public void TexelsNearTheItemsHueTakeThePresetKeepingLightnessWhileGreyAndOtherHuesStay()
        {
            // Changes the prefab's own art before any pick, so texel 9 is green among the blue.
            using var game = new Game();
            // one texel of the helmet's art in another hue (green) beside the blue
            var art = (Texture2D)ObjectDB.instance.GetItemPrefab("HelmetTrollLeather").GetComponentsInChildren<Renderer>(true)[0].sharedMaterials[0].GetTexture("_MainTex");
            Color32[] orig = art.GetPixels32();
            orig[9] = new Color32(40, 160, 40, 255);
            art.SetPixels32(orig);
            art.Apply();
            var you = Player.m_localPlayer.m_visEquipment;

            Pick(game, Troll, "Red");
            Color32[] red = HelmetPixels(you.m_helmetItemInstance);
            // Texels 0 and 63 are grey, so they keep their exact value.
            Assert.Equal(orig[0], red[0]);   // grey border
            Assert.Equal(orig[63], red[63]);
            Assert.Equal(orig[9], red[9]);   // far from the item's hue
            foreach (int i in new[] { 1, 30, 62 })
            {
                Vector3 a = Hsv(orig[i]), b = Hsv(red[i]);
                // Red hue wraps around 0, so it lies near 0 or near 1.
                Assert.True(b.x < .03f || b.x > .97f, "red hue at " + i + ": " + b.x);
                Assert.InRange(b.z, a.z - .01f, a.z + .01f);   // the shading keeps its lightness
            }

            // Black must darken, White lighten and Grey keep lightness, with all of them near zero
            // saturation. Texel 62 stays brighter than texel 1.
            foreach (var (preset, lighter) in new[] { ("Black", -1), ("White", 1), ("Grey", 0) })
            {
                Pick(game, null, preset);
                Color32[] px = HelmetPixels(you.m_helmetItemInstance);
                Assert.Equal(orig[0], px[0]);
                foreach (int i in new[] { 1, 62 })
                {
                    Vector3 a = Hsv(orig[i]), b = Hsv(px[i]);
                    Assert.True(b.y < .15f, preset + " keeps colour at " + i);
                    Assert.Equal(lighter, b.z > a.z + .02f ? 1 : b.z < a.z - .02f ? -1 : 0);
                }
                Assert.True(Hsv(px[62]).z > Hsv(px[1]).z, preset + " keeps the shading");
            }
        }

        [Fact]
        public void TheRulesStringRoundTripsToAnotherPlayerWhoIsRedrawnWithinASecondOfAChange()
        {
            using var game = new Game();
            Assert.Contains("RK_ChestViking  blue #0c3080  (body: blue #0c3080)", Part(game, "Other player Bjorn"));
            Pick(game, "Viking hauberk", "Green");
            string mine = Zdo("Ragnar").GetString(Recolor.ZdoKey);
            // Green is preset 4.
            Assert.Equal("RK_ChestViking:4", mine);
            Assert.Contains("RK_ChestViking  green", Part(game, "Mannequin"));
            Assert.Contains("RK_ChestViking  blue", Part(game, "Other player Bjorn")); // his own string, not mine

            // Junk, an out-of-range 12, a non-number and a nameless entry come around the valid
            // pair. Only the valid one takes effect.
            Zdo("Bjorn").Set(Recolor.ZdoKey, "junk;" + mine + ";RK_ChestViking:12;RK_ChestViking:x;:3");
            // Seventy frames cover the periodic recheck of other players' strings.
            game.Do("frames 70");
            Assert.Contains("RK_ChestViking  green", Part(game, "Other player Bjorn"));
            Assert.Contains("(body: green", Part(game, "Other player Bjorn"));

            Zdo("Bjorn").Set(Recolor.ZdoKey, "");
            game.Do("frames 70");
            Assert.Contains("RK_ChestViking  red", Part(game, "Other player Bjorn"));
        }

        [Fact]
        public void ARestartPutsTheSavedColoursBackAndSkipsBadLines()
        {
            string saved;
            using (var first = new Game())
            {
                Pick(first, Troll, "Red");
                saved = File.ReadAllText(RulesFile(first));
            }
            // A fresh folder holding only the rules file, as another start would find it.
            string root = Path.Combine(Path.GetTempPath(), "vw-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config"));
            // A line without a tab, a non-number, 12 and 0 are all skipped, so the sword stays
            // blue.
            File.WriteAllText(Path.Combine(root, "BepInEx", "config", "tornelia.valhallawardrobe.recolors.txt"),
                "SwordIron\n" + saved + "SwordIron\tred\nSwordIron\t12\nSwordIron\t0\n");

            using var game = new Game(root: root);
            string you = Part(game, "You");
            Assert.Contains("ArmorTrollLeatherChest  red #9a0e12  (body: red", you);
            Assert.Contains("HelmetTrollLeather  red", you);
            Assert.Contains("SwordIron  blue", you);
            // At start the saved rules are published to the ZDO before the window is opened.
            Assert.Equal(Set4, Zdo("Ragnar").GetString(Recolor.ZdoKey));
            game.Do("key F9");
            // The catalogue icon shows the recolour once the window opens.
            Assert.Equal("ArmorTrollLeatherChest_icon_recolor", ListIcon(game));
        }
    }
}
