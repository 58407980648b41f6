/*
 * Stores named outfits in a tab-separated text file in the BepInEx config folder and moves them to
 * and from Preview. Each outfit has four armor slot codes plus right and left hand codes. The list
 * loads lazily on first use, every change rewrites the whole file, and Apply clears Preview before
 * filling it from an outfit. A code is a prefab name, "-" for a slot deliberately left empty, or
 * an empty string for a slot with no choice.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Primerochnaya
{
    // Образ = четыре слота брони + правая/левая рука (щит кладётся в левую руку).
    // Хранится на компьютере, в текстовом файле — образы переживают перезапуск
    // и смену персонажа.
    public static class Outfits
    {
        public class Outfit
        {
            public string Name;
            // коды деталей: шлем/грудь/ноги/плащ (prefab-имя) или «-» — пусто
            public string[] Slots = new string[4];
            public string Right = string.Empty; // prefab оружия; «-» — пусто
            public string Left = string.Empty;  // prefab щита/оружия; «-» — пусто
        }

        public static readonly List<Outfit> List = new List<Outfit>();
        private static bool _loaded;

        private static string FilePath => System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "tornelia.valhallawardrobe.outfits.txt");

        public static void EnsureLoaded()
        {
            if (_loaded) return;
            // The flag is set before reading, so a missing or unreadable file is not read again.
            // The list then holds only what later saves add.
            _loaded = true;
            List.Clear();
            try
            {
                if (!System.IO.File.Exists(FilePath)) return;
                foreach (string line in System.IO.File.ReadAllLines(FilePath))
                {
                    string[] f = line.Split('\t');
                    // Each line needs at least seven tab-separated fields: name, four slots,
                    // right, left. Short lines and lines without a name are skipped, and extra
                    // fields are ignored.
                    if (f.Length < 7 || string.IsNullOrEmpty(f[0])) continue;
                    var o = new Outfit { Name = f[0], Right = f[5], Left = f[6] };
                    for (int i = 0; i < 4; i++) o.Slots[i] = f[1 + i];
                    List.Add(o);
                }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Outfits not loaded: " + e.Message); }
        }

        private static void Save()
        {
            try
            {
                var lines = new List<string>();
                // Tabs in names become spaces, so the seven-field layout still parses on the next
                // load.
                foreach (Outfit o in List)
                    lines.Add(string.Join("\t", new[] {
                        o.Name.Replace("\t", " "), o.Slots[0], o.Slots[1], o.Slots[2], o.Slots[3], o.Right, o.Left }));
                System.IO.File.WriteAllLines(FilePath, lines.ToArray());
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Outfits not saved: " + e.Message); }
        }

        private static string Code(ItemDrop d, bool empty)
        {
            // A selected item gives its prefab name. No item gives "-" when the slot is marked
            // empty, and "" otherwise.
            return d != null ? d.gameObject.name : (empty ? "-" : string.Empty);
        }

        public static void SaveCurrent(string name)
        {
            EnsureLoaded();
            // A blank name becomes Outfit N, where N is one more than the current count.
            var o = new Outfit { Name = string.IsNullOrWhiteSpace(name) ? "Outfit " + (List.Count + 1) : name.Trim() };
            for (int i = 0; i < 4; i++) o.Slots[i] = Code(Preview.Slots[i], Preview.Naked[i]);
            o.Right = Code(Preview.RightItem, Preview.RightEmpty);
            o.Left = Code(Preview.LeftItem, Preview.LeftEmpty);
            // An outfit with exactly the same name (case-sensitive) is replaced in place rather
            // than added.
            int same = List.FindIndex(x => x.Name == o.Name);
            if (same >= 0) List[same] = o; else List.Add(o);
            Save();
        }

        public static void Delete(int idx)
        {
            // An out-of-range index does nothing and leaves the file untouched.
            if (idx < 0 || idx >= List.Count) return;
            List.RemoveAt(idx);
            Save();
        }

        private static ItemDrop Find(string code)
        {
            // Empty and "-" codes give null, and so does a database that is not loaded yet.
            if (string.IsNullOrEmpty(code) || code == "-" || ObjectDB.instance == null) return null;
            GameObject prefab = ObjectDB.instance.GetItemPrefab(code);
            return prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        }

        // Применить образ целиком: голова/грудь/ноги/плащ, и две руки.
        public static void Apply(Outfit o)
        {
            Preview.ClearAll();
            for (int i = 0; i < 4; i++)
            {
                // "-" marks the slot as explicitly empty. A code whose prefab no longer exists is
                // skipped, leaving the slot as ClearAll left it.
                if (o.Slots[i] == "-") { Preview.EmptySlot(i); continue; }
                ItemDrop piece = Find(o.Slots[i]);
                if (piece != null) Preview.SetArmorPiece(piece);
            }
            // Each hand sets both the item and the empty flag: "-" gives null with the flag on,
            // and "" gives null with the flag off.
            Preview.RightItem = Find(o.Right); Preview.RightEmpty = o.Right == "-";
            Preview.LeftItem = Find(o.Left); Preview.LeftEmpty = o.Left == "-";
            // MarkDirty comes last, after every slot and hand is set.
            Preview.MarkDirty();
        }
    }
}
