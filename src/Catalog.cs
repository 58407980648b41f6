/*
 * Builds, from the game's item database, the lists of armor sets, single armor pieces and weapons
 * that the rest of the mod shows, together with a list of mod names and a recipe index.
 * EnsureBuilt is the entry point and calls Build only when the database, its item count or the
 * language flag has changed, or when no cards exist yet. Build indexes recipes, prepares
 * ModResolver, sorts items into weapons and armor pieces, and groups the armor through
 * BuildArmorSets and AddArmorEntry. It then gives every card a biome and sorts each list. All
 * lists are static, and each rebuild clears and refills them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using BepInEx;

namespace Primerochnaya
{
    // «Библиотека» — все доступные вещи:
    //  • Броня: вещи с общим именем сета или общей основой имени префаба объединяются в один сет.
    //  • Оружие: по типу предмета/навыку — меч, топор, нож, лук, копьё, посох и т.п.
    //  • Всё, у чего нет иконки или есть служебное имя (cheat/dummy/debug/_dev/test) — мимо.
    public static class Catalog
    {
        /// <summary>
        /// Armor cards hold multi-piece sets and the pieces that stayed alone. Only AddArmorEntry
        /// fills this list, and it is sorted with sets first, then by name.
        /// </summary>
        public static readonly List<Entry> Armor = new List<Entry>();
        /// <summary>
        /// One card per weapon prefab, sorted by the localized category text (ordinal) and then by
        /// name.
        /// </summary>
        public static readonly List<Entry> Weapons = new List<Entry>();
        /// <summary>
        /// Language flag the lists were built with. Category and slot texts come from Loc.T, so
        /// switching language forces a rebuild.
        /// </summary>
        private static bool _builtRu;
        /// <summary>
        /// Distinct mod names of armor and weapon cards, with the vanilla name first and the rest
        /// ordered case-insensitively.
        /// </summary>
        public static readonly List<string> Mods = new List<string>();
        /// <summary>
        /// Recipes grouped by the prefab name of the item they produce, in database order.
        /// GetRecipe reads this map, so it must be filled before biomes are assigned.
        /// </summary>
        public static readonly Dictionary<string, List<Recipe>> RecipesByItem =
            new Dictionary<string, List<Recipe>>();

        // Отдельные предметы брони (один шлем/один нагрудник/…) — когда человеку нужен
        // не готовый сет, а конкретная вещь.
        public static readonly List<Entry> ArmorPieces = new List<Entry>();

        // Слоты брони: голова, грудь, ноги, плащ.
        private static readonly ItemDrop.ItemData.ItemType[] ArmorSlots =
        {
            ItemDrop.ItemData.ItemType.Helmet, ItemDrop.ItemData.ItemType.Chest,
            ItemDrop.ItemData.ItemType.Legs, ItemDrop.ItemData.ItemType.Shoulder
        };
        /// <summary>
        /// Strips slot words, with an optional plural s, from prefab names so that pieces of one
        /// line share a stem. Case is ignored, and every match anywhere in the name is removed.
        /// </summary>
        private static readonly Regex SlotWords = new Regex(
            @"(helmet|chest|legs?|cape|cloak|shoulder|capilet|ахат|hood)s?",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Префабы ванильной игры — их мод всегда «Valheim».
        public static readonly HashSet<string> VanillaNames = new HashSet<string>
        {
            "HelmetBronze","HelmetIron","HelmetPadded","HelmetRoot","HelmetTrollLeather",
            "HelmetOdin","HelmetMidsummerCrown","HelmetMidsummerCrownGreen","HelmetMidsummerCrownPurple",
            "ArmorBronzeChest","ArmorBronzeLegs","CapeLinen","CapeOdin","CapeMidsummerRed",
            "ArmorRagsChest","ArmorRagsLegs","HelmetDrake","ArmorDrakeChest","ArmorDrakeLegs","CapeDrakeSkin",
            "ArmorLeatherChest","ArmorLeatherLegs","CapeWolf","HelmetLeather","HelmetDverger","CapeDeerHide",
            "ArmorCarapaceChest","ArmorCarapaceLegs","ArmorWolfChest","ArmorWolfLegs",
            "ArmorTunicChest","ArmorTunicLegs","ArmorTrollLeatherChest","ArmorTrollLeatherLegs",
            "HelmetYule","ArmorWolfFur","CapeWolfFur","HelmetTrollpelt","HelmetWolfFur",
            "HelmetIron_Hat_Hood","HelmetBronze_Hat_Hood","HelmetWolfFur_Hat_Hood",
            "HelmetHuginAntlers","HelmetHuginFeathers","HelmetMuninAntlers","HelmetMuninFeathers",
            "HelmetYuleHat","HelmetRootHat",
            "ArmorIronFP_Chest","ArmorIronFP_Legs","ArmorIronPlated_Chest","ArmorIronPlated_Legs","CapeFeather",
            "HelmetMidsummerCrownYellow",
            "ArmorMageChest_Blue","ArmorMageChest_Light","ArmorMageChest_Ranger","ArmorMageChest_Shadow",
            "ArmorMageChest_Brown","ArmorMageChest_Nature","ArmorMageChest_Purple",
            "ArmorMageLegs_Blue","ArmorMageLegs_Brown","ArmorMageLegs_Nature","ArmorMageLegs_Purple",
            "ArmorMageLegs_Ranger","ArmorMageLegs_Light","ArmorMageLegs_Shadow",
            "CapeGogglesOdin","CapeNeckOdin",
            "ArmorWolfChest_Spirit","ArmorWolfLegs_Spirit","ArmorGoatFur","ArmorGoatFurChest",
            "ArmorGoatFurLegs","CapeFeatherCape_Blue","CapeFeatherCape_Red","CapeFeatherCape_Orange"
        };

        // Порядок слота: голова → грудь → ноги → плащ → прочее.
        public static int SlotOrder(ItemDrop d)
        {
            // AddArmorEntry sorts a group with this, so the helmet comes first and any non-armor
            // type comes last.
            switch (d.m_itemData.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Helmet: return 0;
                case ItemDrop.ItemData.ItemType.Chest: return 1;
                case ItemDrop.ItemData.ItemType.Legs: return 2;
                case ItemDrop.ItemData.ItemType.Shoulder: return 3;
                default: return 4;
            }
        }

        /// <summary>
        /// Localizes a token through the game's Localization. Null or empty input gives an empty
        /// string, and a missing instance or any exception returns the input unchanged.
        /// </summary>
        public static string L(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            try { return Localization.instance != null ? Localization.instance.Localize(s) : s; }
            catch { return s; }
        }

        public static bool EnsureBuilt()
        {
            ObjectDB db = ObjectDB.instance;
            // Returns false while the item database is not loaded yet, so callers can try again
            // later.
            if (db == null || db.m_items == null || db.m_items.Count == 0) return false;
            // The last build is reused only for the same database object, the same item count and
            // the same language, and only when at least one card exists. A build that left both
            // lists empty is therefore retried.
            if (db == _builtForDb && db.m_items.Count == _builtForCount && _builtRu == Loc.Ru && Armor.Count + Weapons.Count > 0)
                return true;
            // Exceptions are logged rather than thrown, and the method still returns true.
            try { Build(db); }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Не удалось собрать каталог: " + e);
            }
            _builtForDb = db; _builtRu = Loc.Ru;
            _builtForCount = db.m_items.Count;
            return true;
        }

        /// <summary>
        /// Database object and item count of the last build. EnsureBuilt compares them to notice a
        /// new or grown database.
        /// </summary>
        private static int _builtForCount;
        private static ObjectDB _builtForDb;

        // Служебное/пустое: без иконки, с системным именем.
        private static bool IsJunk(GameObject go, ItemDrop.ItemData.SharedData sh, string locName)
        {
            // An item with no first icon has nothing to draw, so it is dropped.
            if (sh.m_icons == null || sh.m_icons.Length == 0 || sh.m_icons[0] == null) return true;
            // Names that are empty, or still begin with $ or [ after localization, are treated as
            // unresolved and skipped.
            if (string.IsNullOrEmpty(locName) || locName.StartsWith("$") || locName.StartsWith("[")) return true;
            string n = go.name.ToLowerInvariant();
            // This is a substring test on the lower-cased prefab name, so a name containing any of
            // these parts anywhere is skipped.
            if (n.Contains("cheat") || n.Contains("dummy") || n.Contains("debug") ||
                n.Contains("_dev") || n.Contains("test")) return true;
            // Player prefabs whose names contain unarmed are excluded by name as well.
            if (n.StartsWith("player") && (n.Contains("unarmed"))) return true;
            return false;
        }

        private static void Build(ObjectDB db)
        {
            // Every shared list is cleared first, so a rebuild never keeps cards from a previous
            // database or language.
            Armor.Clear(); Weapons.Clear(); ArmorPieces.Clear(); Mods.Clear(); RecipesByItem.Clear();
            // Must run before any Resolve call below, because it fills the maps from prefab to
            // mod.
            ModResolver.Prepare();
            foreach (Recipe r in db.m_recipes)
            {
                // Recipes without an output item are skipped. When one item has several recipes,
                // all of them are kept in database order.
                if (r == null || r.m_item == null) continue;
                string key = r.m_item.gameObject.name;
                List<Recipe> l;
                if (!RecipesByItem.TryGetValue(key, out l)) { l = new List<Recipe>(); RecipesByItem[key] = l; }
                l.Add(r);
            }

            var armorPieces = new List<ItemDrop>();
            var seenPrefab = new HashSet<string>();

            foreach (GameObject go in db.m_items)
            {
                if (go == null) continue;
                if (!seenPrefab.Add(go.name)) continue; // тот же предмет зарегистрирован дважды — берём первый

                ItemDrop d = go.GetComponent<ItemDrop>();
                // Prefabs without an item component or shared data are left out of the catalog.
                if (d == null || d.m_itemData == null || d.m_itemData.m_shared == null) continue;
                var sh = d.m_itemData.m_shared;
                var t = sh.m_itemType;

                // Armor means one of the four slot types. Shields count among the weapon types.
                bool isArmor = System.Array.IndexOf(ArmorSlots, t) >= 0;
                bool isWeapon = t == ItemDrop.ItemData.ItemType.OneHandedWeapon
                              || t == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                              || t == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
                              || t == ItemDrop.ItemData.ItemType.Bow
                              || t == ItemDrop.ItemData.ItemType.Shield;
                if (!isArmor && !isWeapon) continue;

                // The localized name is computed once and serves both the junk test and the card
                // name.
                string name = L(sh.m_name);
                if (IsJunk(go, sh, name)) continue;

                // Armor pieces are only collected here and are grouped after the loop, because
                // grouping and the armor threshold need every piece at once.
                if (isArmor) { armorPieces.Add(d); continue; }

                // Оружие: не кирки, не топоры лесоруба, не удочки.
                var skill = sh.m_skillType;
                // Only items that already passed the weapon type test reach this line, so tools
                // are told apart by their skill.
                if (skill == Skills.SkillType.Pickaxes || skill == Skills.SkillType.Fishing
                    || skill == Skills.SkillType.WoodCutting) continue;

                // Weapon keys get a w: prefix so they cannot clash with the armor keys set:,
                // stem:, one: and piece:. MaxQuality is at least 1 even when the shared value is
                // 0.
                var e = new Entry {
                    Key = "w:" + go.name, Name = name, Mod = ModResolver.Resolve(go.name), IsWeapon = true,
                    Category = WeaponCategory(sh), Icon = sh.m_icons[0],
                    MaxQuality = Mathf.Max(1, sh.m_maxQuality)
                };
                e.Pieces.Add(d);
                // Exactly one base role is chosen, in this priority: magic skill gives Mage,
                // shield gives Tank, bow skill, crossbow skill or bow type gives Archer, and
                // anything else gives Damage. An attack that spends eitr can add Mage on top. For
                // example, a sword whose attack costs 5 eitr ends up with Damage and Mage.
                if (skill == Skills.SkillType.ElementalMagic || skill == Skills.SkillType.BloodMagic) e.Roles.Add(Role.Mage);
                else if (t == ItemDrop.ItemData.ItemType.Shield) e.Roles.Add(Role.Tank);
                else if (skill == Skills.SkillType.Bows || skill == Skills.SkillType.Crossbows || t == ItemDrop.ItemData.ItemType.Bow) e.Roles.Add(Role.Archer);
                else e.Roles.Add(Role.Damage);
                // Оружие, тратящее эйтр, — тоже для мага.
                if (sh.m_attack != null && sh.m_attack.m_attackEitr > 0f && !e.Roles.Contains(Role.Mage)) e.Roles.Add(Role.Mage);
                // Lower-cased search text: name, mod, category and prefab name joined by spaces.
                e.SearchText = (e.Name + " " + e.Mod + " " + e.Category + " " + go.name).ToLowerInvariant();
                Weapons.Add(e);
            }

            // Runs after the loop, once the whole piece list is known.
            BuildArmorSets(armorPieces);

            // К каждой карточке — биом получения (по чертежам первого уровня).
            try { Biomes.Build(db); } catch (System.Exception e) { Plugin.Log.LogWarning("Биомы не определены: " + e); }
            // Biomes.Build runs first. If it throws, a warning is logged and this loop still runs.
            // Quality 1 means the biome comes from first-level recipes. Piece cards get a biome
            // here too, before they are sorted.
            foreach (Entry e in Armor.Concat(Weapons).Concat(ArmorPieces)) e.Biome = EntryBiome(e, 1);
            // Отдельные вещи — по алфавиту.
            ArmorPieces.Sort((a, b) => string.Compare(a.Name, b.Name, System.StringComparison.CurrentCultureIgnoreCase));

            // Mods are collected from sets and weapons only. Piece cards copy their set's mod, so
            // they add no new names.
            foreach (Entry e in Armor.Concat(Weapons))
                if (!Mods.Contains(e.Mod)) Mods.Add(e.Mod);
            // Ванильные вещи — первыми, остальные моды по имени.
            Mods.Sort((a, b) => a == ModResolver.Vanilla ? -1 : b == ModResolver.Vanilla ? 1
                : string.Compare(a, b, System.StringComparison.OrdinalIgnoreCase));

            // Sets come before single pieces, then names follow in culture-aware, case-insensitive
            // order.
            Armor.Sort(CompareEntries);
            // The category text depends on the language, so weapon order can differ between
            // Russian and English builds.
            Weapons.Sort((a, b) => {
                int c = string.Compare(a.Category, b.Category, System.StringComparison.Ordinal);
                return c != 0 ? c : CompareEntries(a, b);
            });

            Plugin.Log.LogInfo(string.Format("Каталог собран: {0} сетов/вещей брони, {1} оружия, модов: {2}",
                Armor.Count, Weapons.Count, Mods.Count));
        }

        /// <summary>
        /// Sets sort first (IsSet true comes earlier), then names in the current culture, ignoring
        /// case.
        /// </summary>
        private static int CompareEntries(Entry a, Entry b)
        {
            if (a.IsSet != b.IsSet) return a.IsSet ? -1 : 1;
            return string.Compare(a.Name, b.Name, System.StringComparison.CurrentCultureIgnoreCase);
        }

        // Основа имени префаба без слов слота — по ней вещи без имени сета сцепляются в сет.
        private static string Stem(string prefabName)
        {
            // Example: ArmorBronzeChest and ArmorBronzeLegs both give armorbronze. Trim removes
            // only whitespace, so ArmorIronFP_Chest keeps its underscore and gives armorironfp_.
            return SlotWords.Replace(prefabName, string.Empty).ToLowerInvariant().Trim();
        }

        // Готовые сеты — одной карточкой; предметы сета есть и в «Вещах».
        private static void BuildArmorSets(List<ItemDrop> pieces)
        {
            // Groups are keyed by set name, by mod plus stem, or by the prefab alone. The order
            // list remembers first appearance, so the output follows database order.
            var byKey = new Dictionary<string, List<ItemDrop>>();
            var order = new List<string>();
            foreach (ItemDrop d in pieces)
            {
                var sh = d.m_itemData.m_shared;
                string key;
                // An explicit set name wins, and it groups pieces no matter which mod they come
                // from.
                if (!string.IsNullOrEmpty(sh.m_setName)) key = "set:" + sh.m_setName;
                else
                {
                    // The stem key includes the resolved mod, so equal stems from two different
                    // mods stay apart.
                    string stem = Stem(d.gameObject.name);
                    // Пустая основа — вещь идёт одиночкой.
                    key = string.IsNullOrEmpty(stem) ? "one:" + d.gameObject.name : "stem:" + ModResolver.Resolve(d.gameObject.name) + ":" + stem;
                }
                List<ItemDrop> l;
                if (!byKey.TryGetValue(key, out l)) { l = new List<ItemDrop>(); byKey[key] = l; order.Add(key); }
                l.Add(d);
            }

            // Порог «тяжёлой брони» — 70-й процентиль брони вещей каталога.
            var all = new List<float>(); foreach (ItemDrop d in pieces) all.Add(d.m_itemData.m_shared.m_armor);
            // Example: with 10 pieces the threshold is the value at index 7 of the sorted armor
            // values. With no pieces it is 999, but then there are no groups to test.
            all.Sort();
            float heavyArmor = all.Count > 0 ? all[(int)(all.Count * 0.7f)] : 999f;

            foreach (string key in order)
            {
                var g = byKey[key];
                // Группа по основе имени, где слоты почти не различаются, — не сет:
                // такие вещи распадаются на одиночки.
                if (key.StartsWith("stem:"))
                {
                    var slotTypes = new HashSet<ItemDrop.ItemData.ItemType>(g.Select(x => x.m_itemData.m_shared.m_itemType));
                    // Examples: four chests sharing a stem have one slot type and are split. A
                    // chest plus legs (2 types, 2 pieces) stays a set. Five pieces over three
                    // types are split because 3 < 4.
                    if (slotTypes.Count < 2 || slotTypes.Count < g.Count - 1)
                    {
                        // Split pieces get one: keys, the same form as pieces whose stem was
                        // empty.
                        foreach (ItemDrop d in g) AddArmorEntry(new List<ItemDrop> { d }, "one:" + d.gameObject.name, heavyArmor);
                        continue;
                    }
                }
                // Groups formed by set name and single-piece groups are never split.
                AddArmorEntry(g, key, heavyArmor);
            }
        }

        private static void AddArmorEntry(List<ItemDrop> g, string key, float heavyArmor)
        {
            // Sorts the group in place, so Pieces ends up in helmet, chest, legs, cape order.
            g.Sort((a, b) => SlotOrder(a).CompareTo(SlotOrder(b)));
            ItemDrop first = g[0];
            // The chest supplies the icon and the set's base name. Without a chest, the first
            // piece after sorting is used.
            ItemDrop chest = g.FirstOrDefault(x => x.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Chest) ?? first;
            var sh = chest.m_itemData.m_shared;
            // The set effect is taken from the first piece that has one.
            StatusEffect setFx = g.Select(x => x.m_itemData.m_shared.m_setStatusEffect).FirstOrDefault(x => x != null);

            // A card counts as a set only when it has more than one piece, and a single piece gets
            // its slot name as category. MaxQuality is the highest among the pieces, and at least
            // 1.
            var e = new Entry {
                Key = key, Mod = ModResolver.Resolve(first.gameObject.name), IsSet = g.Count > 1,
                Category = g.Count > 1 ? Loc.T("Сет", "Set") : SlotName(first.m_itemData.m_shared.m_itemType),
                Icon = sh.m_icons[0], SetEffect = setFx,
                MaxQuality = Mathf.Max(1, g.Max(x => x.m_itemData.m_shared.m_maxQuality))
            };
            e.Pieces.AddRange(g);

            // Название сета: имя нагрудника, дополненное эффектом; одиночка — голым названием.
            string fx = setFx != null ? L(setFx.m_name) : string.Empty;
            if (g.Count > 1)
            {
                string baseName = L(sh.m_name);
                e.Name = baseName;
                // The effect name is appended after a spaced dot only when it localized to
                // something that does not start with $.
                if (!string.IsNullOrEmpty(fx) && !fx.StartsWith("$")) e.Name = baseName + "  ·  " + fx;
            }
            else
            {
                e.Name = L(first.m_itemData.m_shared.m_name);
            }

            // Суммарные параметры вещей сета: эйтр, скорость, броня.
            float eitr = 0f, move = 0f, armor = 0f;
            // Example: two pieces with movement modifiers of -0.05 each sum to -0.1, which is
            // enough for Tank. A summed eitr regen above 0.001 gives Mage. An average armor value
            // at or above the 70th-percentile threshold also gives Tank.
            foreach (ItemDrop d in g)
            {
                var p = d.m_itemData.m_shared;
                eitr += p.m_eitrRegenModifier;
                move += p.m_movementModifier;
                armor += p.m_armor;
            }
            string setNote = string.Empty;
            if (setFx != null)
            {
                // The tooltip is read inside a catch, so an effect whose tooltip throws still
                // yields a card, just without that note.
                try { setNote = (L(setFx.m_name) + " " + L(setFx.GetTooltipString())).ToLowerInvariant(); } catch { }
            }
            string pieceNotes = string.Join(" ", g.Select(p => L(p.m_itemData.m_shared.m_description) + " " + p.gameObject.name).ToArray()).ToLowerInvariant();
            string anyNote = setNote + " " + pieceNotes;
            // Role keywords are matched in the lower-cased set effect text, piece descriptions and
            // prefab names, in English and Russian.
            if (eitr > 0.001f || anyNote.Contains("eitr") || anyNote.Contains("эйтр") || anyNote.Contains("magic") || anyNote.Contains("маги")) e.Roles.Add(Role.Mage);
            if (move <= -0.099f || (g.Count > 0 && armor / g.Count >= heavyArmor && heavyArmor > 0)) e.Roles.Add(Role.Tank);
            if (anyNote.Contains("bow") || anyNote.Contains("лук") || anyNote.Contains("стрел") || anyNote.Contains("arrow") || anyNote.Contains("sneak") || anyNote.Contains("скрыт") || anyNote.Contains("ranger") || anyNote.Contains("hunter") || anyNote.Contains("охотн"))
                e.Roles.Add(Role.Archer);
            // Damage is the fallback whenever neither Mage nor Tank was given, so a card that is
            // only Archer also gets Damage.
            if (!e.Roles.Contains(Role.Mage) && !e.Roles.Contains(Role.Tank)) e.Roles.Add(Role.Damage);

            // The search text holds the set name, the mod, and every piece's name and prefab, so a
            // set can be found through any of its pieces.
            e.SearchText = (e.Name + " " + e.Mod + " " + string.Join(" ", g.Select(p => L(p.m_itemData.m_shared.m_name) + " " + p.gameObject.name).ToArray())).ToLowerInvariant();
            Armor.Add(e);

            // Each piece is also listed alone, taking the set's mod, effect and roles rather than
            // its own.
            foreach (ItemDrop d in g)
            {
                var p = d.m_itemData.m_shared;
                // Каждая вещь — ещё и отдельной карточкой в «Вещах».
                var pe = new Entry {
                    Key = "piece:" + d.gameObject.name, Name = L(p.m_name), Mod = e.Mod, IsSet = false,
                    Category = SlotName(p.m_itemType), Icon = p.m_icons[0], SetEffect = e.SetEffect,
                    MaxQuality = Mathf.Max(1, p.m_maxQuality)
                };
                pe.Pieces.Add(d);
                foreach (var role in e.Roles) pe.Roles.Add(role);
                // The set's display name is part of the piece's search text, so searching for a
                // set name also finds its pieces.
                pe.SearchText = (pe.Name + " " + pe.Mod + " " + e.Name + " " + d.gameObject.name).ToLowerInvariant();
                ArmorPieces.Add(pe);
            }
        }

        /// <summary>
        /// Localized slot label. Any type outside the four armor slots is called an item.
        /// </summary>
        public static string SlotName(ItemDrop.ItemData.ItemType t)
        {
            switch (t)
            {
                case ItemDrop.ItemData.ItemType.Helmet: return Loc.T("Шлем", "Helmet");
                case ItemDrop.ItemData.ItemType.Chest: return Loc.T("Грудь", "Chest");
                case ItemDrop.ItemData.ItemType.Legs: return Loc.T("Ноги", "Legs");
                case ItemDrop.ItemData.ItemType.Shoulder: return Loc.T("Плащ", "Cape");
                default: return Loc.T("Вещь", "Item");
            }
        }

        /// <summary>
        /// Shields are recognized by item type before the skill switch, and also by the Blocking
        /// skill. An unlisted skill still counts as Bows when the type is Bow, and otherwise as
        /// Other.
        /// </summary>
        private static string WeaponCategory(ItemDrop.ItemData.SharedData sh)
        {
            if (sh.m_itemType == ItemDrop.ItemData.ItemType.Shield) return Loc.T("Щиты", "Shields");
            switch (sh.m_skillType)
            {
                case Skills.SkillType.Swords: return Loc.T("Мечи", "Swords");
                case Skills.SkillType.Axes: return Loc.T("Топоры", "Axes");
                case Skills.SkillType.Clubs: return Loc.T("Дубины и молоты", "Clubs & maces");
                case Skills.SkillType.Knives: return Loc.T("Ножи", "Knives");
                case Skills.SkillType.Polearms: return Loc.T("Древковое", "Polearms");
                case Skills.SkillType.Spears: return Loc.T("Копья", "Spears");
                case Skills.SkillType.Bows: return Loc.T("Луки", "Bows");
                case Skills.SkillType.Crossbows: return Loc.T("Арбалеты", "Crossbows");
                case Skills.SkillType.ElementalMagic: return Loc.T("Посохи: стихии", "Staffs: elemental");
                case Skills.SkillType.BloodMagic: return Loc.T("Посохи: кровь", "Staffs: blood");
                case Skills.SkillType.Unarmed: return Loc.T("Кастеты", "Fists");
                case Skills.SkillType.Blocking: return Loc.T("Щиты", "Shields");
                default:
                    if (sh.m_itemType == ItemDrop.ItemData.ItemType.Bow) return Loc.T("Луки", "Bows");
                    return Loc.T("Прочее", "Other");
            }
        }

        // Биом получения карточки — самый поздний среди её предметов.
        public static Heightmap.Biome EntryBiome(Entry e, int quality)
        {
            // Starts at None and replaces the current best only for a strictly higher tier, so
            // ties keep the earlier piece.
            var best = Heightmap.Biome.None;
            foreach (ItemDrop d in e.Pieces)
            {
                Recipe r = GetRecipe(d);
                // The requested quality is capped at the piece's maximum, which is at least 1. For
                // example, asking for 4 on an item with a maximum of 3 uses 3.
                int q = Mathf.Min(quality, Mathf.Max(1, d.m_itemData.m_shared.m_maxQuality));
                // Without a recipe, the biome is looked up by prefab name instead.
                Heightmap.Biome b = r != null ? Biomes.MaxOf(r, q) : Biomes.Of(d.gameObject.name);
                if (Biomes.Tier(b) > Biomes.Tier(best)) best = b;
            }
            return best;
        }

        public static Recipe GetRecipe(ItemDrop d)
        {
            List<Recipe> l;
            if (!RecipesByItem.TryGetValue(d.gameObject.name, out l)) return null;
            // Prefers the first enabled recipe that needs resources, and otherwise falls back to
            // the first recipe of any kind. Returns null when the item has no recipe at all.
            return l.FirstOrDefault(r => r.m_enabled && r.m_resources != null && r.m_resources.Length > 0) ?? l.FirstOrDefault();
        }
    }
}
