// The host's part (what BepInEx and the game do): loads the plugin as BepInEx's loader does, loads a
// world, then takes typed commands, runs frames and prints what the window drew in the last frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Primerochnaya;
using UnityEngine;

namespace Wardrobe.Example
{
    public static class Program
    {
        /// <summary>
        /// Echoes each non-blank input line with "&gt; " before its reply so a transcript pairs
        /// commands and answers; stops at end of input or when Execute returns null, and returns 0
        /// either way.
        /// </summary>
        public static int Main(string[] args)
        {
            // The world file is the first argument if given, else example/world.json under the
            // working directory when it exists, else world.json beside the built program.
            string world = args.Length > 0 ? args[0]
                : File.Exists("example/world.json") ? "example/world.json" : Path.Combine(AppContext.BaseDirectory, "world.json");
            Session.Start(world);
            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                System.Console.WriteLine("> " + line);
                string output = Session.Execute(line);
                if (output == null) break;
                System.Console.WriteLine(output);
            }
            return 0;
        }
    }

    /// <summary>One run of the game with the plugin loaded; tests drive it the same way.</summary>
    public static class Session
    {
        /// <summary>
        /// Order matters: Reset first empties the scene and queued input, the plugin's object then
        /// exists before any world object, and the closing frame makes the window record its
        /// controls so the first command can address them.
        /// </summary>
        public static void Start(string worldFile)
        {
            Host.Reset();
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            World.Load(worldFile);
            Host.Frame();
        }

        const string Usage = "commands: key K | click N | click TEXT | type N TEXT | drag N DX | scroll N DY | frames N | look | quit";

        /// <summary>Runs one command; returns what it prints, or null for quit.</summary>
        public static string Execute(string line)
        {
            // At most three words, the last keeping the rest of the line: "type 3 hello world"
            // splits into type, 3 and "hello world".
            string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string arg = w.Length > 1 ? line.Trim().Substring(w[0].Length).Trim() : string.Empty;
            // Input commands run two frames; "frames N" runs N instead, and zero or a negative N
            // runs none and only reprints the last record.
            int frames = 2;
            try
            {
                switch (w[0])
                {
                    case "quit": return null;
                    case "look": return Look();
                    // Key names match case-insensitively, so "key escape" works; an unknown name
                    // throws ArgumentException, answered below.
                    case "key": Host.Press((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
                    case "click":
                        // A number clicks the control with that index; other text is matched
                        // against button captions, and a miss returns at once without running
                        // frames.
                        if (int.TryParse(arg, out int n)) Host.Click(n);
                        else if (!Host.Click(arg)) return "no button \"" + arg + "\"";
                        break;
                    case "type": Host.Type(int.Parse(w[1]), w.Length > 2 ? w[2] : string.Empty); break;
                    case "drag": Host.Drag(int.Parse(w[1]), float.Parse(w[2])); break;
                    case "scroll": Host.Scroll(int.Parse(w[1]), float.Parse(w[2])); break;
                    case "frames": frames = int.Parse(arg); break;
                    default: return Usage;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
            {
                return "bad command \"" + line.Trim() + "\"; " + Usage; // a misspelt key, a missing or bad number
            }
            for (int i = 0; i < frames; i++) Host.Frame();
            return Record();
        }

        public static string Strip(string s)
        {
            // Drops opening and closing color, b, i and size tags and joins lines with " | " so
            // each control prints on one line: "<b>Hi</b>" then a newline and "there" becomes "Hi
            // | there"; null gives an empty string.
            return Regex.Replace(s ?? string.Empty, "</?(color|b|i|size)[^>]*>", string.Empty).Replace("\n", " | ");
        }

        /// <summary>The window's last frame, one numbered line a control (empty boxes and labels left out).</summary>
        public static string Record()
        {
            var sb = new StringBuilder();
            foreach (var c in Host.Controls)
            {
                string text = Strip(c.Text);
                // Empty text hides labels and boxes, but buttons and text fields stay listed even
                // when empty so their indexes can still be clicked or typed into.
                if (text.Length == 0 && c.Kind != "button" && c.Kind != "textfield") continue;
                sb.AppendLine(c.Index.ToString().PadLeft(4) + " " + c.Kind.PadRight(9) + " " + text);
            }
            return sb.Length > 0 ? sb.ToString().TrimEnd() : "(the window is closed)";
        }

        /// <summary>
        /// One row a slot: its printed name, the VisEquipment field with the item hash, the field
        /// with the shown instance (one object or a list), and the body texture property read for
        /// that slot, or null.
        /// </summary>
        private static readonly string[][] Slots =
        {
            new[] { "helmet", "m_currentHelmetItemHash", "m_helmetItemInstance", null },
            new[] { "chest", "m_currentChestItemHash", "m_chestItemInstances", "_ChestTex" },
            new[] { "legs", "m_currentLegItemHash", "m_legItemInstances", "_LegsTex" },
            new[] { "cape", "m_currentShoulderItemHash", "m_shoulderItemInstances", null },
            new[] { "right", "m_currentRightItemHash", "m_rightItemInstance", null },
            new[] { "left", "m_currentLeftItemHash", "m_leftItemInstance", null },
        };

        private static object Field(VisEquipment v, string name)
        {
            return typeof(VisEquipment).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(v);
        }

        /// <summary>What the screen shows beside the window.</summary>
        public static string Look()
        {
            var sb = new StringBuilder();
            var local = Player.m_localPlayer;
            foreach (var v in UnityEngine.Object.FindObjectsOfType<VisEquipment>())
            {
                var p = v.transform.position;
                bool mannequin = v.gameObject.name == "ValhallaWardrobe_Mannequin";
                string who = local != null && v.gameObject == local.gameObject ? "You (" + v.gameObject.name + ")"
                    : mannequin ? "Mannequin" : "Other player " + v.gameObject.name;
                sb.AppendLine(who + (mannequin ? string.Empty : $" at ({p.x:0.#}, {p.y:0.#}, {p.z:0.#})"));
                foreach (var s in Slots) sb.AppendLine("  " + s[0].PadRight(7) + Worn(v, s));
                if (mannequin)
                {
                    var q = v.transform.rotation;
                    // Treats the rotation as a pure turn about y: 2·atan2(y, w) in degrees, less
                    // 180, then wrapped into (-180, 180]. A half turn (0, 1, 0, 0) gives 180 - 180
                    // = 0°; identity gives -180, wrapped to 180°.
                    float yaw = (float)(2 * Math.Atan2(q.y, q.w) * 180 / Math.PI) - 180f;
                    while (yaw <= -180f) yaw += 360f;
                    while (yaw > 180f) yaw -= 360f;
                    sb.AppendLine($"  turned {yaw:0}°");
                    foreach (var cam in UnityEngine.Object.FindObjectsOfType<Camera>())
                        sb.AppendLine($"  camera {Math.Abs(cam.transform.position.z - p.z):0.0#} m in front");
                }
            }
            sb.AppendLine("Cursor: " + (Cursor.lockState == CursorLockMode.None && Cursor.visible ? "free" : "locked"));
            sb.AppendLine("Panels: menu " + OpenText(Menu.IsVisible()) + ", inventory " + OpenText(InventoryGui.IsVisible())
                + ", map " + OpenText(Minimap.m_largeMap) + ", wardrobe " + OpenText(Host.Controls.Count > 0));
            return sb.ToString().TrimEnd();
        }

        private static string OpenText(bool open) { return open ? "open" : "closed"; }

        private static string Worn(VisEquipment v, string[] slot)
        {
            int hash = (int)Field(v, slot[1]);
            if (hash == 0) return "-";
            var prefab = ObjectDB.instance.GetItemPrefab(hash);
            object inst = Field(v, slot[2]);
            // Instance fields hold either a list or one object; one object is wrapped, and a null
            // one yields a null entry that the filter below drops.
            var objects = inst as List<GameObject> ?? new List<GameObject> { inst as GameObject };
            var colours = objects.Where(o => o != null).SelectMany(o => o.GetComponentsInChildren<Renderer>(true))
                .Select(r => ColourOf(r.sharedMaterials[0].GetTexture("_MainTex"))).Distinct();
            string text = (prefab != null ? prefab.name : hash.ToString()) + "  " + string.Join(", ", colours);
            if (slot[3] != null && v.m_bodyModel != null)
                text += "  (body: " + ColourOf(v.m_bodyModel.sharedMaterials[0].GetTexture(slot[3])) + ")";
            return text;
        }

        /// <summary>Main colour of a texture: the average of its coloured texels, named.</summary>
        public static string ColourOf(Texture t)
        {
            var tex = t as Texture2D;
            if (tex == null) return "?";
            // Grey texels (r = g = b) are left out so shading does not pull the average toward
            // grey; a texture with only grey texels is just "grey".
            var px = tex.GetPixels32().Where(c => !(c.r == c.g && c.g == c.b)).ToList();
            if (px.Count == 0) return "grey";
            var avg = new Color((float)px.Average(c => c.r) / 255f, (float)px.Average(c => c.g) / 255f, (float)px.Average(c => c.b) / 255f);
            Color.RGBToHSV(avg, out float h, out float s, out float val);
            // Low saturation is named by brightness, otherwise hue picks a band. Example: average
            // (0.8, 0.2, 0.2) has v 0.8, s 0.75 and h 0, so it is red, printed as "red #cc3333".
            string name = s < 0.15f ? (val < 0.3f ? "black" : val > 0.75f ? "white" : "grey")
                : h < 0.04f || h >= 0.95f ? "red" : h < 0.11f ? "orange" : h < 0.19f ? "yellow" : h < 0.45f ? "green"
                : h < 0.55f ? "teal" : h < 0.7f ? "blue" : h < 0.83f ? "purple" : "pink";
            Color32 c32 = avg;
            return $"{name} #{c32.r:x2}{c32.g:x2}{c32.b:x2}";
        }
    }
}
