// The host's part: loads a world file as the game would load its content (translations, items,
// recipes, biome sources, the Player prefab, the local player, chests, other players).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Wardrobe.Example
{
    /// <summary>
    /// Load deserializes this with case-insensitive property names and with JSON comments skipped.
    /// Every list and map starts empty, so a section the file leaves out loads nothing for that
    /// part instead of failing on null.
    /// </summary>
    public class WorldFile
    {
        public string Language { get; set; } = "English";
        /// <summary>
        /// Load hands this map to Localization.instance.m_translations as it stands, next to
        /// Language.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Translations { get; set; } = new();
        public List<EffectData> Effects { get; set; } = new();
        public List<StationData> Stations { get; set; } = new();
        public List<ItemData> Items { get; set; } = new();
        public List<RecipeData> Recipes { get; set; } = new();
        public List<SourceData> Vegetation { get; set; } = new();
        public List<SourceData> Spawns { get; set; } = new();
        public List<ConversionData> Smelters { get; set; } = new();
        public CharacterData Player { get; set; } = new();
        public List<ChestData> Chests { get; set; } = new();
        public List<CharacterData> Others { get; set; } = new();
    }

    /// <summary>
    /// Items refer to an effect by Id through their SetEffect. Two effects with the same Id make
    /// ToDictionary in Load throw.
    /// </summary>
    public class EffectData { public string Id { get; set; } public string Name { get; set; } public string Tooltip { get; set; } }
    public class StationData { public string Prefab { get; set; } public string Name { get; set; } }
    /// <summary>
    /// A stack that gives no count holds one item.
    /// </summary>
    public class StackData { public string Item { get; set; } public int Stack { get; set; } = 1; }
    /// <summary>
    /// From and To must name item prefabs from Items. One entry gives a smelter object with exactly
    /// one conversion.
    /// </summary>
    public class ConversionData { public string Prefab { get; set; } = "smelter"; public string From { get; set; } public string To { get; set; } }

    /// <summary>
    /// Type and Skill go through a case-sensitive Enum.Parse, so a name that is not a member of
    /// ItemType or SkillType throws.
    /// </summary>
    public class ItemData
    {
        public string Prefab { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; } = "Material";
        public string Skill { get; set; } = "Swords";
        public float Armor { get; set; }
        public float ArmorPerLevel { get; set; }
        public int MaxQuality { get; set; } = 1;
        public float Weight { get; set; } = 1f;
        public float Move { get; set; }
        public float Eitr { get; set; }
        public string SetName { get; set; }
        public int SetSize { get; set; }
        public string SetEffect { get; set; }
        /// <summary>
        /// Each key k sets the HitData.DamageTypes field named "m_" + k. Leaving the map out gives
        /// all-zero damages.
        /// </summary>
        public Dictionary<string, float> Damages { get; set; }
        public Dictionary<string, float> DamagesPerLevel { get; set; }
        public float Block { get; set; }
        public float BlockPerLevel { get; set; }
        /// <summary>
        /// Only the keys "stamina", "eitr", "health" and "healthPercent" are read. Other keys are
        /// ignored, and a missing key costs 0.
        /// </summary>
        public Dictionary<string, float> Attack { get; set; }
        /// <summary>
        /// A "#RRGGBB" hex colour that tints the item's icon and the textures of its visual.
        /// </summary>
        public string Color { get; set; } = "#808080";
        public bool NoIcon { get; set; }
        /// <summary>
        /// Items that share a Bundle are loaded by one Host.LoadBundle call. Setting a Bundle also
        /// makes the item count as modded.
        /// </summary>
        public string Bundle { get; set; }
        public bool Modded { get; set; }
    }

    public class RecipeData
    {
        public string Item { get; set; }
        public string Station { get; set; }
        public int Level { get; set; } = 1;
        public bool OneOf { get; set; }
        public bool Enabled { get; set; } = true;
        public List<ResourceData> Resources { get; set; } = new();
    }

    public class ResourceData { public string Item { get; set; } public int Amount { get; set; } public int PerLevel { get; set; } }

    /// <summary>
    /// Kind "rock" gives a MineRock and "creature" gives a CharacterDrop. Any other value gives a
    /// Pickable, which uses only the first entry in Drops.
    /// </summary>
    public class SourceData
    {
        public string Prefab { get; set; }
        public string Biome { get; set; }
        public string Kind { get; set; } = "pickable";
        public List<string> Drops { get; set; } = new();
    }

    public class CharacterData
    {
        public string Name { get; set; } = "Player";
        /// <summary>
        /// Vec reads indices 0 to 2, so this array needs at least three values. Values after the
        /// third are ignored.
        /// </summary>
        public float[] Position { get; set; } = { 0f, 0f, 0f };
        public int Model { get; set; }
        public float[] Skin { get; set; } = { 1f, 0.8f, 0.7f };
        public float[] HairColor { get; set; } = { 0.5f, 0.3f, 0.1f };
        /// <summary>
        /// Maps a slot name to an item prefab name. MakeCharacter reads only helmet, chest, legs,
        /// cape, right and left, and a slot left out shows nothing (hash 0).
        /// </summary>
        public Dictionary<string, string> Wear { get; set; } = new();
        public List<StackData> Inventory { get; set; } = new();
        public List<string> Known { get; set; } = new();
        /// <summary>
        /// Read only for Others, where it is stored in the character's ZDO under "vw_recolors". On
        /// the local player it is ignored.
        /// </summary>
        public string Recolors { get; set; }
    }

    /// <summary>
    /// Position has no default, so a chest without one makes Vec throw.
    /// </summary>
    public class ChestData { public float[] Position { get; set; } public List<StackData> Items { get; set; } = new(); }

    /// <summary>Builds the game's objects from a world file.</summary>
    public static class World
    {
        /// <summary>
        /// Load sets this before it creates any character, and MakeCharacter instantiates it.
        /// </summary>
        public static GameObject PlayerPrefab;
        /// <summary>
        /// Maps a prefab name to its object. Stations and then items fill it, and recipes,
        /// smelters, sources and inventories look names up in it. A later entry with the same name
        /// replaces an earlier one, and a name that is not there throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, GameObject> Prefabs = new();

        /// <summary>
        /// The order of steps matters. Items must be in Prefabs before recipes, smelters, sources
        /// and inventories look them up, and PlayerPrefab must exist before MakeCharacter.
        /// </summary>
        public static void Load(string path)
        {
            var w = JsonSerializer.Deserialize<WorldFile>(File.ReadAllText(path),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip });
            // Without this, a second Load would still find the previous world's prefabs.
            Prefabs.Clear();
            // The world starts with the menu, console, text input and store hidden, and with the
            // minimap closed.
            Menu.m_visible = global::Console.m_visible = TextInput.m_visible = StoreGui.m_visible = false;
            Minimap.m_inTextInput = Minimap.m_largeMap = false;
            Game.m_worldLevel = 0;

            Localization.instance.m_language = w.Language;
            Localization.instance.m_translations = w.Translations;

            var effects = w.Effects.ToDictionary(e => e.Id, e => new StatusEffect { m_name = e.Name, m_tooltip = e.Tooltip });
            var stations = new List<GameObject>();
            foreach (var s in w.Stations)
            {
                var go = Host.Asset(new GameObject(s.Prefab));
                go.AddComponent<CraftingStation>().m_name = s.Name;
                stations.Add(go);
                Prefabs[s.Prefab] = go;
            }
            // Items go into the same map after stations, so an item with a station's prefab name
            // replaces the station in Prefabs. The station still stays in the stations list.
            foreach (var d in w.Items) Prefabs[d.Prefab] = MakeItem(d, effects);
            // Builds one asset path per bundled item, with the prefab name lowercased. For
            // example, item "Cape" in bundle "b" gives "assets/b/cape.prefab".
            foreach (var b in w.Items.Where(d => d.Bundle != null).GroupBy(d => d.Bundle))
                Host.LoadBundle(b.Key, b.Select(d => "assets/" + b.Key + "/" + d.Prefab.ToLowerInvariant() + ".prefab").ToArray());

            // the game's own items first: ObjectDB wakes up with them, a mod adds its items after
            var dbPrefab = Host.Asset(new GameObject("ObjectDB"));
            var db = dbPrefab.AddComponent<ObjectDB>();
            db.m_items = w.Items.Where(d => !IsModded(d)).Select(d => Prefabs[d.Prefab]).ToList();
            db.m_recipes = w.Recipes.Where(r => !IsModded(w.Items.First(d => d.Prefab == r.Item))).Select(MakeRecipe).ToList();
            var live = UnityEngine.Object.Instantiate(db, Vector3.zero, Quaternion.identity);
            // Modded items and their recipes are added to the live instance only after Instantiate
            // has run.
            live.m_items.AddRange(w.Items.Where(IsModded).Select(d => Prefabs[d.Prefab]));
            live.m_recipes.AddRange(w.Recipes.Where(r => IsModded(w.Items.First(d => d.Prefab == r.Item))).Select(MakeRecipe));

            PlayerPrefab = MakePlayerPrefab();
            var scene = new GameObject("_GameMain");
            var zns = scene.AddComponent<ZNetScene>();
            // The player prefab comes first in the scene's prefab list, followed by the stations
            // and then the smelters.
            zns.m_prefabs = new List<GameObject> { PlayerPrefab };
            zns.m_prefabs.AddRange(stations);
            foreach (var c in w.Smelters)
            {
                var go = Host.Asset(new GameObject(c.Prefab));
                go.AddComponent<Smelter>().m_conversion = new List<Smelter.ItemConversion>
                {
                    new Smelter.ItemConversion { m_from = Prefabs[c.From].GetComponent<ItemDrop>(), m_to = Prefabs[c.To].GetComponent<ItemDrop>() }
                };
                zns.m_prefabs.Add(go);
            }
            // Each entry gets its own source object from MakeSource. An unknown biome name throws.
            scene.AddComponent<ZoneSystem>().m_vegetation = w.Vegetation.Select(v => new ZoneSystem.ZoneVegetation
            {
                m_enable = true, m_prefab = MakeSource(v), m_biome = Biome(v.Biome)
            }).ToList();
            scene.AddComponent<SpawnSystemList>().m_spawners = w.Spawns.Select(v => new SpawnSystem.SpawnData
            {
                m_enabled = true, m_prefab = MakeSource(v), m_biome = Biome(v.Biome)
            }).ToList();
            scene.AddComponent<Menu>();
            scene.AddComponent<InventoryGui>();
            scene.AddComponent<Minimap>();
            scene.AddComponent<GameCamera>();
            scene.AddComponent<Chat>();

            // The local player is set before its known recipes and inventory are filled in.
            var player = MakeCharacter(w.Player);
            Player.m_localPlayer = player;
            // Names are added as given and are not checked against Recipes.
            foreach (var k in w.Player.Known) player.m_knownRecipes.Add(k);
            Fill(player.GetInventory(), w.Player.Inventory);
            foreach (var c in w.Chests)
            {
                var go = new GameObject("Chest");
                go.transform.position = Vec(c.Position);
                Fill(go.AddComponent<Container>().GetInventory(), c.Items);
            }
            foreach (var o in w.Others)
            {
                var other = MakeCharacter(o);
                // Only the other characters get recolors. The ZNetView comes from the player
                // prefab.
                if (o.Recolors != null) other.gameObject.GetComponent<ZNetView>().GetZDO().Set("vw_recolors", o.Recolors);
            }
        }

        /// <summary>
        /// An item is modded either by its flag or by coming from a bundle.
        /// </summary>
        private static bool IsModded(ItemData d) { return d.Modded || d.Bundle != null; }

        /// <summary>
        /// The parse is case-sensitive. Enum.Parse also accepts a number or a comma-separated list
        /// of names.
        /// </summary>
        private static Heightmap.Biome Biome(string name) { return (Heightmap.Biome)Enum.Parse(typeof(Heightmap.Biome), name); }

        private static Vector3 Vec(float[] v) { return new Vector3(v[0], v[1], v[2]); }

        /// <summary>
        /// Each stack is appended straight to m_inventory with its count and the m_shared of its
        /// item prefab's ItemDrop. An unknown item name throws.
        /// </summary>
        private static void Fill(Inventory inv, List<StackData> items)
        {
            foreach (var s in items)
                inv.m_inventory.Add(new ItemDrop.ItemData { m_shared = Prefabs[s.Item].GetComponent<ItemDrop>().m_itemData.m_shared, m_stack = s.Stack });
        }

        /// <summary>An 8×8 texture in the item's colour: shading rows, and a grey (metal) border.</summary>
        public static Texture2D Art(string name, string hex)
        {
            var c = ParseColor(hex);
            var px = new Color32[64];
            for (int i = 0; i < 64; i++)
            {
                // x is the column and y is the row of the 8×8 grid.
                int x = i % 8, y = i / 8;
                // The shade rises from 0.6 on row 0 to 1.0 on row 7. For example, "#808080" (about
                // 0.502 per channel) gives about 0.301 on row 0.
                float shade = 0.6f + 0.4f * y / 7f;
                // Columns 0 and 7 are always grey 128, whatever the item's colour.
                px[i] = x == 0 || x == 7 ? new Color32(128, 128, 128, 255)
                    : (Color32)new Color(c.r * shade, c.g * shade, c.b * shade, 1f);
            }
            // The texture has no mipmaps, and its name identifies it, for example in GUI records.
            var t = new Texture2D(8, 8, TextureFormat.RGBA32, false) { name = name };
            t.SetPixels32(px);
            t.Apply();
            return t;
        }

        /// <summary>
        /// A leading '#' is optional. For "#e0b090", v is 0xE0B090, which gives r = 224/255 ≈
        /// 0.878, g = 176/255 ≈ 0.690 and b = 144/255 ≈ 0.565. With eight digits the top byte is
        /// dropped, and more than eight overflow and throw.
        /// </summary>
        private static Color ParseColor(string hex)
        {
            int v = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
            return new Color((v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
        }

        /// <summary>
        /// The texture is named name + prop, for example "Cape_MainTex", so each shader slot gets
        /// its own texture.
        /// </summary>
        private static Material ArtMaterial(string name, string prop, string hex)
        {
            var m = Host.NewMaterial(name);
            m.SetTexture(prop, Art(name + prop, hex));
            return m;
        }

        private static GameObject MakeItem(ItemData d, Dictionary<string, StatusEffect> effects)
        {
            var go = Host.Asset(new GameObject(d.Prefab));
            var sh = go.AddComponent<ItemDrop>().m_itemData.m_shared;
            sh.m_name = d.Name;
            sh.m_description = d.Description;
            sh.m_itemType = (ItemDrop.ItemData.ItemType)Enum.Parse(typeof(ItemDrop.ItemData.ItemType), d.Type);
            sh.m_skillType = (Skills.SkillType)Enum.Parse(typeof(Skills.SkillType), d.Skill);
            sh.m_armor = d.Armor;
            sh.m_armorPerLevel = d.ArmorPerLevel;
            sh.m_maxQuality = d.MaxQuality;
            sh.m_weight = d.Weight;
            sh.m_movementModifier = d.Move;
            sh.m_eitrRegenModifier = d.Eitr;
            // A missing set name becomes empty rather than null.
            sh.m_setName = d.SetName ?? string.Empty;
            sh.m_setSize = d.SetSize;
            // SetEffect must be an Id from Effects, or the lookup throws.
            sh.m_setStatusEffect = d.SetEffect != null ? effects[d.SetEffect] : null;
            sh.m_damages = Damage(d.Damages);
            sh.m_damagesPerLevel = Damage(d.DamagesPerLevel);
            sh.m_blockPower = d.Block;
            sh.m_blockPowerPerLevel = d.BlockPerLevel;
            if (d.Attack != null)
            {
                // A cost the file doesn't give is 0.
                float Cost(string k) => d.Attack.TryGetValue(k, out var v) ? v : 0f;
                sh.m_attack = new Attack { m_attackStamina = Cost("stamina"), m_attackEitr = Cost("eitr"), m_attackHealth = Cost("health"), m_attackHealthPercentage = Cost("healthPercent") };
            }
            if (!d.NoIcon)
            {
                var icon = Art(d.Prefab + "_icon", d.Color);
                // The sprite covers the whole 8×8 texture, has a centred pivot and uses 100 pixels
                // per unit.
                var sprite = Sprite.Create(icon, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f), 100f);
                sprite.name = d.Prefab + "_icon";
                sh.m_icons = new[] { sprite };
            }
            // Materials get no visual. Every other type gets a child that VisEquipment can show.
            // Chest and Legs items also get a body material whose texture sits in _ChestTex or
            // _LegsTex, the same slots the player's skin material fills.
            if (sh.m_itemType != ItemDrop.ItemData.ItemType.Material)
            {
                // the visual that VisEquipment puts on a character
                var visual = new GameObject(d.Prefab + "_visual");
                Host.Parent(visual, go);
                visual.AddComponent<Renderer>().sharedMaterials = new[] { ArtMaterial(d.Prefab, "_MainTex", d.Color) };
                if (sh.m_itemType == ItemDrop.ItemData.ItemType.Chest || sh.m_itemType == ItemDrop.ItemData.ItemType.Legs)
                    sh.m_armorMaterial = ArtMaterial(d.Prefab + "_body", sh.m_itemType == ItemDrop.ItemData.ItemType.Chest ? "_ChestTex" : "_LegsTex", d.Color);
            }
            return go;
        }

        /// <summary>
        /// A null map gives all-zero damages.
        /// </summary>
        private static HitData.DamageTypes Damage(Dictionary<string, float> d)
        {
            var t = new HitData.DamageTypes();
            if (d == null) return t;
            // The fields are set on a single boxed copy that is unboxed at the end, so the values
            // are kept even though DamageTypes is a value type.
            object boxed = t;
            // For example, key "fire" sets m_fire. A key with no matching field makes GetField
            // return null, and the SetValue call then throws.
            foreach (var kv in d) typeof(HitData.DamageTypes).GetField("m_" + kv.Key).SetValue(boxed, kv.Value);
            return (HitData.DamageTypes)boxed;
        }

        /// <summary>
        /// Each name is looked up in Prefabs and throws if it is not there. A recipe with no
        /// Station needs no crafting station.
        /// </summary>
        private static Recipe MakeRecipe(RecipeData r)
        {
            return new Recipe
            {
                m_item = Prefabs[r.Item].GetComponent<ItemDrop>(),
                m_enabled = r.Enabled,
                m_craftingStation = r.Station != null ? Prefabs[r.Station].GetComponent<CraftingStation>() : null,
                m_minStationLevel = r.Level,
                m_requireOnlyOneIngredient = r.OneOf,
                m_resources = r.Resources.Select(x => new Piece.Requirement
                {
                    m_resItem = Prefabs[x.Item].GetComponent<ItemDrop>(), m_amount = x.Amount, m_amountPerLevel = x.PerLevel
                }).ToArray()
            };
        }

        /// <summary>A world object that gives items: a pickable, a rock, or a creature that drops them.</summary>
        private static GameObject MakeSource(SourceData s)
        {
            // Each call makes a new object that is not put in Prefabs. Sources that share a prefab
            // name therefore stay separate objects.
            var go = Host.Asset(new GameObject(s.Prefab));
            var drops = s.Drops.Select(x => Prefabs[x]).ToList();
            var table = new DropTable { m_drops = drops.Select(x => new DropTable.DropData { m_item = x }).ToList() };
            switch (s.Kind)
            {
                case "rock": go.AddComponent<MineRock>().m_dropItems = table; break;
                case "creature": go.AddComponent<CharacterDrop>().m_drops = drops.Select(x => new CharacterDrop.Drop { m_prefab = x }).ToList(); break;
                // A pickable with an empty Drops list throws here.
                default: go.AddComponent<Pickable>().m_itemPrefab = drops[0]; break;
            }
            return go;
        }

        /// <summary>
        /// The body's single skin material carries the base, chest and legs textures that
        /// VisEquipment uses through m_bodyModel.
        /// </summary>
        private static GameObject MakePlayerPrefab()
        {
            var go = Host.Asset(new GameObject("Player"));
            go.AddComponent<ZNetView>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<Animator>();
            var body = new GameObject("body");
            Host.Parent(body, go);
            var skin = Host.NewMaterial("PlayerSkin");
            skin.SetTexture("_MainTex", Art("PlayerSkin", "#e0b090"));
            skin.SetTexture("_ChestTex", Art("PlayerChest", "#c8b8a0"));
            skin.SetTexture("_LegsTex", Art("PlayerLegs", "#c8b8a0"));
            var smr = body.AddComponent<SkinnedMeshRenderer>();
            smr.sharedMaterials = new[] { skin };
            var collider = new GameObject("collider");
            Host.Parent(collider, go);
            collider.AddComponent<Collider>();
            var vis = go.AddComponent<VisEquipment>();
            vis.m_isPlayer = true;
            vis.m_bodyModel = smr;
            go.AddComponent<Player>();
            go.AddComponent<PlayerController>();
            return go;
        }

        /// <summary>
        /// An item in a slot is identified by the stable hash of its prefab name. An empty slot
        /// gives 0.
        /// </summary>
        private static int Hash(Dictionary<string, string> wear, string slot)
        {
            return wear.TryGetValue(slot, out var prefab) ? prefab.GetStableHashCode() : 0;
        }

        /// <summary>
        /// Needs PlayerPrefab, so Load must have created it first. The look is set through
        /// VisEquipment, one hash per Wear slot.
        /// </summary>
        private static Player MakeCharacter(CharacterData c)
        {
            var player = UnityEngine.Object.Instantiate(PlayerPrefab, Vec(c.Position), Quaternion.identity).GetComponent<Player>();
            player.gameObject.name = c.Name;
            var vis = player.gameObject.GetComponent<VisEquipment>();
            vis.SetModel(c.Model);
            vis.SetSkinColor(Vec(c.Skin));
            vis.SetHairColor(Vec(c.HairColor));
            vis.SetHelmetItem(Hash(c.Wear, "helmet"));
            vis.SetChestItem(Hash(c.Wear, "chest"));
            vis.SetLegItem(Hash(c.Wear, "legs"));
            vis.SetShoulderItem(Hash(c.Wear, "cape"), 0, 1);
            vis.SetRightItem(Hash(c.Wear, "right"), 1);
            vis.SetLeftItem(Hash(c.Wear, "left"), 0, 1);
            return player;
        }
    }
}
