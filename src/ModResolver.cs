/*
 * Finds the display name of the mod a prefab belongs to. Prepare fills two maps, one from prefab
 * to asset bundle name and one from prefab to mod name taken from Jotunn's item registry. Catalog
 * calls Prepare at the start of each build, before any Resolve. Resolve checks the vanilla name
 * list, then the Jotunn map, then the bundle map, and falls back to an unknown-mod label.
 */
using System.Collections.Generic;
using UnityEngine;
using BepInEx;

namespace Primerochnaya
{
    // Имя мода, которому принадлежит префаб. Источники, по порядку:
    //  1) список ванильных префабов;
    //  2) реестр предметов Jotunn — с именем мода из его манифеста;
    //  3) ассет-бандл, откуда префаб загружен;
    //  4) иначе — «неизвестный мод».
    public static class ModResolver
    {
        /// <summary>
        /// A property rather than a field, so the label follows the current language.
        /// </summary>
        private static string Unknown { get { return Loc.T("Мод (неизвестный)", "Unknown mod"); } }

        /// <summary>
        /// Prefab name taken from an asset path, mapped to the first bundle that contains it. Later
        /// bundles never overwrite an entry.
        /// </summary>
        private static readonly Dictionary<string, string> PrefabToBundle = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> PrefabToJotunnMod = new Dictionary<string, string>();

        // Часть имени бандла → как показывать мод, если Jotunn о нём не знает.
        private static readonly string[][] KnownBundles =
        {
            new[] {"southsil", "Southsil Armor"},
            new[] {"warfare", "Warfare"},
            new[] {"wizardry", "Wizardry"},
            new[] {"hugo", "Hugo's Armory"},
            new[] {"ascend", "Ascendant Armory"},
            new[] {"magicsupremacy", "Magic Supremacy"},
            new[] {"supremacy", "Magic Supremacy"},
            new[] {"valheimarmory", "Valheim Armory"},
            new[] {"epicloot", "Epic Loot"},
            new[] {"magicrevamp", "Magic Revamp"},
            new[] {"magicplugin", "Magic Plugin"},
            new[] {"bowplugin", "Bow Plugin"},
            new[] {"wildweapons", "Wild Weapons"},
            new[] {"odin", "OdinPlus"},
            new[] {"corsair", "Corsairs"},
            new[] {"backpack", "Backpacks"},
            new[] {"fortress", "Valheim Fortress"},
        };

        public static void Prepare()
        {
            PrefabToBundle.Clear();
            PrefabToJotunnMod.Clear();

            // префаб → бандл: префабы в бандлах лежат под .../<имя>.prefab
            try
            {
                foreach (AssetBundle b in AssetBundle.GetAllLoadedAssetBundles())
                {
                    // Streamed scene bundles are skipped, and so is any bundle whose asset names
                    // cannot be listed.
                    if (b == null || b.isStreamedSceneAssetBundle) continue;
                    string[] names;
                    try { names = b.GetAllAssetNames(); } catch { continue; }
                    foreach (string n in names)
                    {
                        if (!n.EndsWith(".prefab")) continue;
                        int slash = n.LastIndexOf('/');
                        // Takes the file name between the last slash and the extension:
                        // assets/items/mysword.prefab gives mysword. With no slash, slash is -1
                        // and the name starts at index 0.
                        string prefab = n.Substring(slash + 1, n.Length - slash - 1 - ".prefab".Length);
                        if (!PrefabToBundle.ContainsKey(prefab)) PrefabToBundle[prefab] = b.name;
                    }
                }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Ассет-бандлы не прочитались: " + e.Message); }

            // префаб → мод, через реестр Jotunn
            try
            {
                // Jotunn is reached through reflection. When the type is not found, this part adds
                // nothing.
                System.Type itemManager = HarmonyLib.AccessTools.TypeByName("Jotunn.Managers.ItemManager");
                if (itemManager != null)
                {
                    object inst = HarmonyLib.Traverse.Create(itemManager).Property("Instance").GetValue();
                    System.Collections.IEnumerable items =
                        HarmonyLib.Traverse.Create(inst).Field("Items").GetValue() as System.Collections.IEnumerable;
                    if (items != null)
                    {
                        foreach (object custom in items)
                        {
                            // An element may be a key/value pair, in which case its Value is used.
                            // When Value yields null, the element itself is used.
                            object inner = HarmonyLib.Traverse.Create(custom).Property("Value").GetValue() ?? custom;
                            GameObject prefab =
                                HarmonyLib.Traverse.Create(inner).Property("ItemPrefab").GetValue() as GameObject;
                            object source = HarmonyLib.Traverse.Create(inner).Property("SourceMod").GetValue();
                            string modName = source != null
                                ? HarmonyLib.Traverse.Create(source).Property("Name").GetValue() as string
                                : null;
                            // A later registration for the same prefab name overwrites an earlier
                            // one.
                            if (prefab != null && !string.IsNullOrEmpty(modName))
                                PrefabToJotunnMod[prefab.name] = modName;
                        }
                    }
                }
            }
            catch (System.Exception e) { Plugin.Log.LogDebug("Jotunn не опрошен: " + e.Message); }
        }

        public const string Vanilla = "Valheim";

        public static string Resolve(string prefab)
        {
            // Ванильные префабы узнаются по списку имён, даже если бандлы ещё не опрошены.
            if (Catalog.VanillaNames.Contains(prefab)) return Vanilla;
            string m;
            // Registry names take precedence over bundle names.
            if (PrefabToJotunnMod.TryGetValue(prefab, out m)) return m;
            string bundle;
            // The prefab name is lower-cased before the lookup, to match keys taken from asset
            // paths.
            if (PrefabToBundle.TryGetValue(prefab.ToLowerInvariant(), out bundle)) return Pretty(bundle);
            return Unknown;
        }

        private static string Pretty(string bundle)
        {
            // Known substrings are checked in table order and the first hit wins, so an entry must
            // come before any shorter entry it contains.
            string low = bundle.ToLowerInvariant();
            foreach (string[] kv in KnownBundles)
                if (low.Contains(kv[0])) return kv[1];
            // Otherwise the part after the last slash is shown with its first letter upper-cased,
            // so mybundle becomes Mybundle.
            int slash = low.LastIndexOf('/');
            if (slash >= 0) bundle = bundle.Substring(slash + 1);
            if (bundle.Length > 0) bundle = char.ToUpperInvariant(bundle[0]) + bundle.Substring(1);
            return bundle;
        }
    }
}
