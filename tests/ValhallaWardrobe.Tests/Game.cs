using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using BepInEx;
using Primerochnaya;
using UnityEngine;
using Wardrobe.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValhallaWardrobe.Tests
{
    /// <summary>One start of the example (plugin + world) in a folder of its own, driven by typed commands.</summary>
    public sealed class Game : IDisposable
    {
        /// <summary>
        /// The example world is read from beside the test assembly, so every Game without a world
        /// edit shares this one file.
        /// </summary>
        public static readonly string ExampleWorld = Path.Combine(AppContext.BaseDirectory, "world.json");
        public readonly string Root;
        // the mannequin's try-on state as a new process starts it (taken before any test changes it)
        static readonly (FieldInfo f, object v)[] PreviewStart = typeof(Preview).GetFields(BindingFlags.Static | BindingFlags.NonPublic
            | BindingFlags.Public).Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToArray();

        /// <summary>
        /// Passing the root of an earlier Game starts again in the same folder, which is how tests
        /// simulate a restart.
        /// </summary>
        public Game(string config = null, Action<JsonNode> world = null, string root = null)
        {
            Root = root ?? Path.Combine(Path.GetTempPath(), "vw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigDir);
            if (config != null) File.WriteAllText(ConfigFile, config);
            string worldFile = ExampleWorld;
            if (world != null)
            {
                // The edit is applied to a parsed copy written into this Game's own folder, so the
                // shared example world stays unchanged for other tests.
                var node = JsonNode.Parse(File.ReadAllText(ExampleWorld));
                world(node);
                worldFile = Path.Combine(Root, "world.json");
                File.WriteAllText(worldFile, node.ToJsonString());
            }
            LoaderHost.SetRoot(Root);
            // a new process would start with the plugin's saved state unread
            foreach (var t in new[] { typeof(Recolor), typeof(Outfits) })
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Where(f => !f.IsLiteral))
                {
                    // Collections are cleared in place because readonly fields cannot be
                    // reassigned. Arrays are skipped because clearing an array through IList
                    // throws.
                    object v = f.GetValue(null);
                    if (v is IDictionary d) d.Clear();
                    else if (v is IList l && !(v is Array)) l.Clear();
                    else if (!f.IsInitOnly && (v is bool || v is float || v is string)) f.SetValue(null, v is string ? string.Empty : Activator.CreateInstance(f.FieldType));
                }
            // Restores the assignable Preview statics to the values captured when this class was
            // first used.
            foreach (var (f, v) in PreviewStart) f.SetValue(null, v);
            // Slots and Naked are readonly, so they are not in PreviewStart; their first four
            // entries are emptied here instead.
            Array.Clear(Preview.Slots, 0, 4);
            Array.Clear(Preview.Naked, 0, 4);
            // The start comes last so that it reads the config and world written above into
            // freshly reset state.
            Session.Start(worldFile);
        }

        public string ConfigDir => Path.Combine(Root, "BepInEx", "config");
        public string ConfigFile => Path.Combine(ConfigDir, "tornelia.valhallawardrobe.cfg");

        public string Do(string command) => Session.Execute(command);

        public string Look() => Session.Look();

        /// <summary>Texts of the last frame's controls, rich text stripped.</summary>
        public string[] Texts => Host.Controls.Select(c => Session.Strip(c.Text)).ToArray();

        public bool Shows(string text) => Texts.Any(t => t.Contains(text));

        /// <summary>
        /// Throws when no control contains the text, so a missing label fails the test here.
        /// </summary>
        public int IndexOf(string text) => Host.Controls.First(c => Session.Strip(c.Text).Contains(text)).Index;

        /// <summary>Clicks the first control whose text contains this (a list row's label clicks the row).</summary>
        public string Click(string text) => Do("click " + IndexOf(text));

        /// <summary>
        /// Matches the count label in either English or Russian.
        /// </summary>
        public string Found => Texts.First(t => t.StartsWith("Found: ") || t.StartsWith("Найдено: "));

        public void Dispose()
        {
            Host.Reset();
            // A folder that cannot be deleted is left behind rather than failing the test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
