/*
 * Works out in which biome each item prefab first becomes obtainable, and formats biomes as
 * colored labels. Build fills one case-insensitive map from names to biomes in a fixed order:
 * first a hand-written seed list, then drops of world vegetation and spawners, then values carried
 * through station conversions and recipes. Seeded names are also kept in a second set so that
 * world data cannot replace them, while world drops keep the earliest biome by tier. Of, MaxOf,
 * Tier, Name, Color and Tag only read that map and the biome switch tables, and Of gives None
 * until Build has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Primerochnaya
{
    /// Биомы предметов: предмет получает биом там, где его достают.
    /// Источники: заданный вручную список, растительность и спавны мира,
    /// станции переработки и рецепты.
    public static class Biomes
    {
        /// Порядок биомов по прохождению.
        public static int Tier(Heightmap.Biome b)
        {
            // Swamp and Ocean share tier 3, so neither can replace the other in Offer or MaxOf,
            // and whichever arrives first stays. None and any unlisted value give 0, which is
            // below every real biome, so an unmapped resource never wins in MaxOf.
            switch (b)
            {
                case Heightmap.Biome.Meadows: return 1;
                case Heightmap.Biome.BlackForest: return 2;
                case Heightmap.Biome.Swamp: return 3;
                case Heightmap.Biome.Ocean: return 3;
                case Heightmap.Biome.Mountain: return 4;
                case Heightmap.Biome.Plains: return 5;
                case Heightmap.Biome.Mistlands: return 6;
                case Heightmap.Biome.AshLands: return 7;
                case Heightmap.Biome.DeepNorth: return 8;
                default: return 0;
            }
        }

        public static string Name(Heightmap.Biome b)
        {
            switch (b)
            {
                case Heightmap.Biome.Meadows: return Loc.T("Луга", "Meadows");
                case Heightmap.Biome.BlackForest: return Loc.T("Чёрный лес", "Black Forest");
                case Heightmap.Biome.Swamp: return Loc.T("Болото", "Swamp");
                case Heightmap.Biome.Ocean: return Loc.T("Океан", "Ocean");
                case Heightmap.Biome.Mountain: return Loc.T("Горы", "Mountains");
                case Heightmap.Biome.Plains: return Loc.T("Равнины", "Plains");
                case Heightmap.Biome.Mistlands: return Loc.T("Туманные земли", "Mistlands");
                case Heightmap.Biome.AshLands: return Loc.T("Пепельные земли", "Ashlands");
                case Heightmap.Biome.DeepNorth: return Loc.T("Крайний север", "Deep North");
                // Unlisted values, None included, fall through to the unknown text.
                default: return Loc.T("неизвестно", "unknown");
            }
        }

        /// Цвет ярлыка биома.
        public static string Color(Heightmap.Biome b)
        {
            // Gives one hex color string per biome, in the form a rich-text color tag accepts.
            // Anything unlisted, None included, gets the default.
            switch (b)
            {
                case Heightmap.Biome.Meadows: return "#a7d47a";
                case Heightmap.Biome.BlackForest: return "#6fae7f";
                case Heightmap.Biome.Swamp: return "#a2a36a";
                case Heightmap.Biome.Ocean: return "#6fb3d6";
                case Heightmap.Biome.Mountain: return "#d3dde6";
                case Heightmap.Biome.Plains: return "#e3cc6e";
                case Heightmap.Biome.Mistlands: return "#b79ad8";
                case Heightmap.Biome.AshLands: return "#e0805a";
                case Heightmap.Biome.DeepNorth: return "#9fd3e8";
                default: return "#a89f8c"; // "неизвестно"
            }
        }

        public static string Tag(Heightmap.Biome b)
        {
            // Wraps Name(b) in a Unity rich-text color tag. For example, Swamp gives
            // <color=#a2a36a>, then its name, then </color>.
            return "<color=" + Color(b) + ">" + Name(b) + "</color>";
        }

        public static Heightmap.Biome Of(string prefab)
        {
            Heightmap.Biome b;
            // Null and names absent from the map both give None. Lookup ignores letter case
            // because Map was built with OrdinalIgnoreCase.
            return prefab != null && Map.TryGetValue(prefab, out b) ? b : Heightmap.Biome.None;
        }

        /// <summary>
        /// Maps a prefab name to the earliest biome found for it. Only Build writes it, through
        /// Seed, Offer and the propagation loop, and it is cleared at the start of each Build.
        /// </summary>
        static readonly Dictionary<string, Heightmap.Biome> Map =
            new Dictionary<string, Heightmap.Biome>(StringComparer.OrdinalIgnoreCase);

        // Заданное вручную: данные мира его не перекрывают.
        static readonly HashSet<string> Fixed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Ascends by Tier, with Swamp ahead of Ocean. Lowest scans it front to back, so a flag set
        /// holding both Swamp and Ocean resolves to Swamp.
        /// </summary>
        public static readonly Heightmap.Biome[] Order = new Heightmap.Biome[]
        {
            Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp,
            Heightmap.Biome.Ocean, Heightmap.Biome.Mountain, Heightmap.Biome.Plains,
            Heightmap.Biome.Mistlands, Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth
        };

        /// <summary>
        /// Assignment overwrites, so a name listed under two biomes ends with the biome of the
        /// later call. Adding the name to Fixed makes Offer ignore it afterwards. The recipe and
        /// conversion steps skip it as well, because it is already in Map.
        /// </summary>
        static void Seed(Heightmap.Biome b, params string[] names)
        {
            foreach (string n in names)
            {
                Map[n] = b;
                Fixed.Add(n);
            }
        }

        /// <summary>
        /// Keeps the earliest biome across all sources. A vegetation entry flagged Mountain|Plains
        /// offers Mountain (tier 4); a later spawner offering Meadows (tier 1) for the same drop
        /// replaces it. An offer of equal tier leaves the first value.
        /// </summary>
        static void Offer(string prefab, Heightmap.Biome flags)
        {
            // World data never changes manually seeded names.
            if (string.IsNullOrEmpty(prefab) || Fixed.Contains(prefab)) return;
            var low = Lowest(flags);
            // Flag sets with no biome from Order, None included, contribute nothing.
            if (low == Heightmap.Biome.None) return;
            Heightmap.Biome cur;
            if (!Map.TryGetValue(prefab, out cur) || Tier(low) < Tier(cur)) Map[prefab] = low;
        }

        static Heightmap.Biome Lowest(Heightmap.Biome flags)
        {
            // Returns the first biome in Order whose bit is set in flags, which is the lowest tier
            // present.
            foreach (var b in Order)
                if ((flags & b) != 0) return b;
            return Heightmap.Biome.None;
        }

        /// <summary>
        /// Results depend on what is loaded when Build runs. A null ZoneSystem or ZNetScene
        /// instance makes that source add nothing, without an error.
        /// </summary>
        public static void Build(ObjectDB db)
        {
            // Clearing both collections means a repeated Build starts from scratch and keeps no
            // entries from the previous run.
            Map.Clear();
            Fixed.Clear();
            SeedVanilla();
            // Each world source sits in its own try, so an exception in one logs a warning and the
            // rest still run. Names offered before the exception stay in Map.
            try { FromVegetation(); }
            catch (Exception e) { Plugin.Log.LogWarning("Биомы: растительность не прочитана: " + e.Message); }
            try { FromSpawns(); }
            catch (Exception e) { Plugin.Log.LogWarning("Биомы: спавны не прочитаны: " + e.Message); }

            // Переработка переносит биом сырья на готовый продукт.
            var convs = new List<KeyValuePair<string, string>>();
            try { CollectConversions(convs); }
            catch (Exception e) { Plugin.Log.LogWarning("Биомы: станции переработки не прочитаны: " + e.Message); }

            // Runs two passes of up to 12 rounds each. Values set earlier in a round are already
            // visible to later conversions and recipes in that same round. A pass stops at the
            // first round that changes nothing.
            for (int pass = 0; pass < 2; pass++)
            {
                // In pass 0 a recipe is assigned only when every counted resource has a biome. In
                // pass 1 the first round also accepts recipes whose resources are partly unknown,
                // taking the latest known biome among them. Once that round changes anything, the
                // following rounds require all resources to be known again.
                bool needAllKnown = pass == 0;
                for (int round = 0; round < 12; round++)
                {
                    bool changed = false;
                    foreach (var c in convs)
                    {
                        // A product takes its input's biome only if it has none yet. When several
                        // inputs make one product, the first pair in convs wins, not the earliest
                        // tier. For example, an unseeded output of a pair whose input is IronScrap
                        // gets Swamp.
                        var fb = Of(c.Key);
                        if (fb != Heightmap.Biome.None && !Map.ContainsKey(c.Value))
                        { Map[c.Value] = fb; changed = true; }
                    }
                    foreach (var r in db.m_recipes)
                    {
                        if (r == null || r.m_item == null || r.m_resources == null) continue;
                        string prefab = r.m_item.gameObject.name;
                        // Items already mapped, seeded or not, are never reassigned by recipes.
                        if (Map.ContainsKey(prefab)) continue;
                        // В первом проходе рецепт получает биом, только когда известны
                        // биомы всех его ресурсов.
                        var b = MaxOf(r, 1, out bool allKnown);
                        // Quality 1 counts only the resources needed for the base craft. For
                        // example, resources Bronze (Black Forest, tier 2) and Iron (Swamp, tier
                        // 3) give Swamp.
                        if (b != Heightmap.Biome.None && (allKnown || !needAllKnown)) { Map[prefab] = b; changed = true; }
                    }
                    if (!changed) break;
                    if (!needAllKnown) needAllKnown = true;
                }
            }
            // The count includes every seeded name, whether or not that prefab exists in the
            // loaded game.
            Plugin.Log.LogInfo("Биомы определены для " + Map.Count + " предметов");
        }

        /// Биом рецепта: самый поздний биом среди ресурсов, нужных до указанного уровня.
        public static Heightmap.Biome MaxOf(Recipe r, int quality) => MaxOf(r, quality, out _);

        /// То же, плюс известны ли биомы всех учтённых ресурсов.
        public static Heightmap.Biome MaxOf(Recipe r, int quality, out bool allKnown)
        {
            // allKnown starts true and stays true when no resource is counted, and then the result
            // is None. A counted resource with an unmapped name sets it false but cannot raise
            // best, since Tier(None) is 0.
            allKnown = true;
            Heightmap.Biome best = Heightmap.Biome.None;
            if (r == null || r.m_resources == null) return best;
            foreach (var req in r.m_resources)
            {
                if (req == null || req.m_resItem == null) continue;
                // Ресурс учитывается, если он нужен хотя бы на одном уровне до указанного.
                bool counted = false;
                // A resource counts if its amount is positive at any level from 1 to quality. For
                // example, with quality 3, a resource with amount 0 at level 1 but a positive
                // amount at level 2 is counted.
                for (int q = 1; q <= quality && !counted; q++)
                {
                    int amt;
                    try { amt = req.GetAmount(q); }
                    catch { amt = q <= 1 ? req.m_amount : req.m_amountPerLevel; }
                    if (amt > 0) counted = true;
                }
                if (!counted) continue;
                var bf = Of(req.m_resItem.gameObject.name);
                if (bf == Heightmap.Biome.None) allKnown = false;
                // Strictly greater keeps the first of equal tiers, so between Swamp and Ocean
                // resources, whichever comes first in m_resources stays.
                if (Tier(bf) > Tier(best)) best = bf;
            }
            return best;
        }

        static void FromVegetation()
        {
            var zs = ZoneSystem.instance;
            if (zs == null || zs.m_vegetation == null) return;
            // Each enabled vegetation entry offers every drop of its prefab, nested ones included,
            // with its biome flags. Offer then reduces those flags to the lowest tier.
            foreach (var v in zs.m_vegetation)
            {
                if (v == null || !v.m_enable || v.m_prefab == null) continue;
                foreach (var drop in DropsOf(v.m_prefab, 0))
                    Offer(drop, v.m_biome);
            }
        }

        static void FromSpawns()
        {
            // FindObjectsOfTypeAll also returns loaded assets that are not placed in a scene, so
            // spawn lists need not be active. Each enabled spawner offers its prefab's drops with
            // the spawner's biome flags.
            foreach (var lst in Resources.FindObjectsOfTypeAll<SpawnSystemList>())
            {
                if (lst == null || lst.m_spawners == null) continue;
                foreach (var sp in lst.m_spawners)
                {
                    if (sp == null || !sp.m_enabled || sp.m_prefab == null) continue;
                    foreach (var drop in DropsOf(sp.m_prefab, 0))
                        Offer(drop, sp.m_biome);
                }
            }
        }

        /// Пары «сырьё → продукт» плавилен, костров и ферментёров.
        static void CollectConversions(List<KeyValuePair<string, string>> outList)
        {
            var zns = ZNetScene.instance;
            if (zns == null) return;
            // Scans every registered prefab for the three station components. A prefab carrying
            // more than one adds pairs from each. Duplicate pairs change nothing, because
            // propagation only fills products that are still missing.
            foreach (var go in zns.m_prefabs)
            {
                if (go == null) continue;
                var smelter = go.GetComponent<Smelter>();
                if (smelter != null && smelter.m_conversion != null)
                    foreach (var c in smelter.m_conversion)
                        if (c != null && c.m_from != null && c.m_to != null)
                            outList.Add(new KeyValuePair<string, string>(c.m_from.gameObject.name, c.m_to.gameObject.name));
                var cook = go.GetComponent<CookingStation>();
                if (cook != null && cook.m_conversion != null)
                    foreach (var c in cook.m_conversion)
                        if (c != null && c.m_from != null && c.m_to != null)
                            outList.Add(new KeyValuePair<string, string>(c.m_from.gameObject.name, c.m_to.gameObject.name));
                var fer = go.GetComponent<Fermenter>();
                if (fer != null && fer.m_conversion != null)
                    foreach (var c in fer.m_conversion)
                        if (c != null && c.m_from != null && c.m_to != null)
                            outList.Add(new KeyValuePair<string, string>(c.m_from.gameObject.name, c.m_to.gameObject.name));
            }
        }

        /// Всё, что выпадает из этого префаба или раскрывается им;
        /// вложенные префабы читаются до трёх уровней.
        static IEnumerable<string> DropsOf(GameObject go, int depth)
        {
            // Returns a fresh list that may hold duplicates, which Offer treats as no-ops. Callers
            // start at depth 0, nested prefabs are read at depth+1, and reading stops past depth
            // 3.
            var list = new List<string>();
            if (go == null || depth > 3) return list;
            var cd = go.GetComponent<CharacterDrop>();
            if (cd != null && cd.m_drops != null)
                foreach (var d in cd.m_drops)
                    if (d != null && d.m_prefab != null) list.Add(d.m_prefab.name);
            var pk = go.GetComponent<Pickable>();
            if (pk != null)
            {
                if (pk.m_itemPrefab != null) list.Add(pk.m_itemPrefab.name);
                AddTable(list, pk.m_extraDrops);
            }
            var rock = go.GetComponent<MineRock>();
            if (rock != null) AddTable(list, rock.m_dropItems);
            var rock5 = go.GetComponent<MineRock5>();
            if (rock5 != null) AddTable(list, rock5.m_dropItems);
            var dod = go.GetComponent<DropOnDestroyed>();
            if (dod != null) AddTable(list, dod.m_dropWhenDestroyed);
            var tb = go.GetComponent<TreeBase>();
            // A tree adds its own destroy drops and, through its log prefab, whatever the log
            // yields. TreeLog recurses the same way into sub-logs, so tree, log and sub-log are
            // all read within the depth limit.
            if (tb != null)
            {
                AddTable(list, tb.m_dropWhenDestroyed);
                list.AddRange(DropsOf(tb.m_logPrefab, depth + 1));
            }
            var tl = go.GetComponent<TreeLog>();
            if (tl != null)
            {
                AddTable(list, tl.m_dropWhenDestroyed);
                list.AddRange(DropsOf(tl.m_subLogPrefab, depth + 1));
            }
            var dest = go.GetComponent<Destructible>();
            // A destructible that spawns another prefab when destroyed contributes that prefab's
            // drops.
            if (dest != null && dest.m_spawnWhenDestroyed != null)
                list.AddRange(DropsOf(dest.m_spawnWhenDestroyed, depth + 1));
            return list;
        }

        static void AddTable(List<string> list, DropTable t)
        {
            // A null table or drop list adds nothing, and entries with no item are skipped.
            if (t == null || t.m_drops == null) return;
            foreach (var d in t.m_drops)
                if (d.m_item != null) list.Add(d.m_item.name);
        }

        /// <summary>
        /// Fixes biomes for known prefab names, grouped by biome. Every name here is exempt from
        /// world-derived changes. A name the game lacks simply stays as an unused Map entry.
        /// </summary>
        static void SeedVanilla()
        {
            // Луга.
            Seed(Heightmap.Biome.Meadows,
                "Wood", "Stone", "Resin", "Flint", "LeatherScraps", "DeerHide", "Feathers",
                "RawMeat", "DeerMeat", "NeckTail", "Raspberry", "Mushroom", "Dandelion",
                "HardAntler", "TrophyDeer", "TrophyBoar", "TrophyNeck", "Honey", "QueenBee",
                "TrophyEikthyr", "BeechSeeds", "Acorn", "BirchSeeds");
            // Чёрный лес.
            Seed(Heightmap.Biome.BlackForest,
                "FineWood", "RoundLog", "CopperOre", "Copper", "TinOre", "Tin", "Bronze", "TrollHide",
                "GreydwarfEye", "AncientSeed", "SurtlingCore", "Thistle", "Carrot", "CarrotSeeds",
                "BoneFragments", "Blueberries", "Coal", "CryptKey", "PineCone", "TrophyGreydwarf",
                "TrophyGreydwarfBrute", "TrophyGreydwarfShaman", "TrophyTroll", "TrophySkeleton",
                "TrophySkeletonPoison", "TrophyTheElder", "BjornHide", "BjornPaw", "TrophyBjorn",
                "TrophyGhost", "TrophyRazorback");
            // Болото.
            Seed(Heightmap.Biome.Swamp,
                "IronScrap", "IronOre", "Iron", "Guck", "Ooze", "Bloodbag", "Entrails",
                "WitheredBone", "ElderBark", "Root", "Turnip", "TurnipSeeds", "Wishbone",
                "TrophyDraugr", "TrophyDraugrElite", "TrophyDraugrFem", "TrophyBlob", "TrophyLeech",
                "TrophyWraith", "TrophyAbomination", "TrophyBonemass", "TrophySurtling", "Thunderstone");
            // Океан.
            Seed(Heightmap.Biome.Ocean,
                "SerpentScale", "SerpentMeat", "TrophySerpent", "Chitin");
            // Горы.
            Seed(Heightmap.Biome.Mountain,
                "SilverOre", "Silver", "WolfPelt", "WolfFang", "WolfClaw", "WolfMeat", "FreezeGland",
                "Obsidian", "Crystal", "DragonEgg", "DragonTear", "JuteRed", "Onion", "OnionSeeds",
                "FenrisHair", "FenrisClaw", "TrophyWolf", "TrophyHatchling", "TrophyFenring",
                "TrophyCultist", "TrophySGolem", "TrophyDragonQueen", "TrophyUlv", "TrophyFrostTroll",
                "TrophyCultist_Hildir", "TrophyBjornUndead");
            // Равнины.
            Seed(Heightmap.Biome.Plains,
                "BlackMetalScrap", "BlackMetal", "Flax", "Barley", "LinenThread", "Needle", "LoxPelt",
                "LoxMeat", "Tar", "Cloudberry", "GoblinTotem", "YagluthDrop", "TrophyGoblin",
                "TrophyGoblinBrute", "TrophyGoblinShaman", "TrophyLox", "TrophyDeathsquito",
                "TrophyGrowth", "TrophyGoblinKing", "BarleyFlour", "TrophyGoblinBruteBrosShaman");
            // Туманные земли.
            Seed(Heightmap.Biome.Mistlands,
                "Sap", "Eitr", "BlackCore", "Softtissue", "YggdrasilWood", "Carapace", "ScaleHide",
                "Mandible", "RoyalJelly", "BlackMarble", "Wisp", "DvergrNeedle", "DvergrKeyFragment",
                "JuteBlue", "Bilebag", "MushroomJotunPuffs", "MushroomMagecap", "QueenDrop", "TrophySeeker",
                "TrophySeekerBrute", "TrophyGjall", "TrophyTick", "TrophyDvergr", "TrophyHare",
                "TrophySeekerQueen", "GiantBloodSack", "CopperScrap", "HareMeat", "ChickenEgg");
            // Пепельные земли.
            Seed(Heightmap.Biome.AshLands,
                "FlametalOre", "FlametalOreNew", "FlametalNew", "Flametal", "CharredBone", "MoltenCore",
                "Blackwood", "AskHide", "AskBladder", "BonemawSerpentScale", "BonemawSerpentTooth",
                "CelestialFeather", "CharcoalResin", "GemstoneBlue", "GemstoneGreen", "GemstoneRed",
                "MorgenHeart", "MorgenSinew", "ProustitePowder", "SulfurStone", "Grausten", "FaderDrop",
                "Fiddleheadfern", "Vineberry", "VineberrySeeds", "TrophyFader", "TrophyAsksvin",
                "TrophyBonemawSerpent", "TrophyCharredArcher", "TrophyCharredMage", "TrophyCharredMelee",
                "TrophyFallenValkyrie", "TrophyKvastur", "TrophyMorgen", "TrophyVolture", "AsksvinMeat",
                "VoltureMeat", "BellFragment");
        }
    }

    /// <summary>
    /// Plain data record with no behavior. Pieces and Roles start as empty collections so callers
    /// can add to them directly, and MaxQuality starts at 1.
    /// </summary>
    public class Entry
    {
        public string Key;
        public string Name;
        public string Mod;
        public bool IsSet;
        public bool IsWeapon;
        public string Category;
        public StatusEffect SetEffect;
        public Sprite Icon;
        public string SearchText;
        public Heightmap.Biome Biome;
        public List<ItemDrop> Pieces = new List<ItemDrop>();
        public HashSet<Role> Roles = new HashSet<Role>();
        public int MaxQuality = 1;
    }

}
