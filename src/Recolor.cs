/*
 * Keeps a per-item colour choice (prefab name to preset index) in a tab-separated config file, and
 * mirrors it as a sorted string on the local player's ZDO so other clients can read it. Harmony
 * postfixes on the VisEquipment equip methods call ApplyInstances and ApplyBody. These look up the
 * wearer's rules (the live dictionary for the local player and preview, or the parsed ZDO string
 * for anyone else), find the item's dominant hue, and swap in cached recoloured copies of
 * materials and textures. Set and ApplyAll change rules and icons, then publish and refresh. Tick,
 * at most once a second, publishes and resets equipment hashes on remote players whose string
 * changed, so the game's equip path runs again. Get, Set, ApplyAll and Tick call EnsureLoaded
 * before touching Rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Primerochnaya
{
    /// <summary>Recolours equipment in the plugin's wardrobe. The look travels
    /// on the player's ZDO (<see cref="ZdoKey"/>), where the game already syncs it,
    /// so it reaches every other player without extra code. Colour is computed per
    /// texel: pixels close to the item's own hue take the new colour, while
    /// shading and highlights keep their lightness — no overexposure.</summary>
    public static class Recolor
    {
        /// <summary>
        /// The value is the Serialize form; for example, rules {B→2, A→5} are stored as "A:5;B:2".
        /// </summary>
        public const string ZdoKey = "vw_recolors";

        /// <summary>
        /// A Hue of zero or more selects hue replacement driven by MinSat and Lift. The default of
        /// -1 selects the SatMul/ValMul/ValAdd path used by Black, White and Grey. Index 0
        /// (Original) is never applied, because every caller returns early on a preset of 0 or
        /// less.
        /// </summary>
        public class Preset
        {
            public string Ru, En;
            public Color Swatch;
            /// <summary>
            /// In hue mode, saturation becomes MinSat + s·(1−MinSat) and value is lifted toward 1
            /// by Lift. Otherwise saturation is scaled by SatMul and value becomes v·ValMul+ValAdd,
            /// clamped; for White, v=.5 gives .5·.45+.55=.775.
            /// </summary>
            public float Hue = -1f, SatMul = 1f, ValMul = 1f, ValAdd, MinSat = 0.55f, Lift;
            public string Name => Loc.T(Ru, En);
        }

        /// <summary>Colours the drops are tuned for. Black/White/Grey ignore the original hue.</summary>
        public static readonly Preset[] Presets =
        {
            new Preset{Ru="Оригинал",En="Original",Swatch=new Color(.25f,.22f,.19f)},
            new Preset{Ru="Красный",En="Red",Swatch=new Color(.78f,.13f,.13f),Hue=0f,MinSat=.65f},
            new Preset{Ru="Оранжевый",En="Orange",Swatch=new Color(.90f,.45f,.10f),Hue=.075f,MinSat=.78f,Lift=.30f},
            new Preset{Ru="Жёлтый",En="Yellow",Swatch=new Color(.90f,.78f,.15f),Hue=.14f,MinSat=.78f,Lift=.42f},
            new Preset{Ru="Зелёный",En="Green",Swatch=new Color(.20f,.62f,.22f),Hue=.33f},
            new Preset{Ru="Бирюзовый",En="Teal",Swatch=new Color(.10f,.62f,.62f),Hue=.49f,MinSat=.55f,Lift=.08f},
            new Preset{Ru="Синий",En="Blue",Swatch=new Color(.15f,.30f,.82f),Hue=.62f},
            new Preset{Ru="Фиолетовый",En="Purple",Swatch=new Color(.50f,.20f,.78f),Hue=.76f},
            new Preset{Ru="Розовый",En="Pink",Swatch=new Color(.90f,.35f,.62f),Hue=.91f,MinSat=.50f,Lift=.22f},
            new Preset{Ru="Чёрный",En="Black",Swatch=new Color(.08f,.08f,.09f),SatMul=.12f,ValMul=.32f},
            new Preset{Ru="Белый",En="White",Swatch=new Color(.92f,.92f,.90f),SatMul=.08f,ValMul=.45f,ValAdd=.55f},
            new Preset{Ru="Серый",En="Grey",Swatch=new Color(.50f,.50f,.52f),SatMul=.06f},
        };

        /// <summary>
        /// The local player's choices, keyed by prefab name. Loading and Parse only accept indices
        /// 1 to 11 (Presets has 12 entries), and an absent key means Original.
        /// </summary>
        static readonly Dictionary<string, int> Rules = new Dictionary<string, int>();
        /// <summary>
        /// Serialize(Rules), kept in step with Rules, so Publish can compare it with the ZDO value
        /// without rebuilding it.
        /// </summary>
        static string _rulesString = string.Empty;
        /// <summary>
        /// Set before the file is read, so a failed or missing file is not retried on every call.
        /// </summary>
        static bool _loaded;
        /// <summary>
        /// Unscaled time of Tick's last run, used for its one-second throttle.
        /// </summary>
        static float _tick;
        /// <summary>
        /// Resolved lazily by ForceRefresh; hash field names that VisEquipment lacks are dropped.
        /// </summary>
        static FieldInfo[] _hashFields;
        /// <summary>
        /// Keyed by prefab name; -1 is stored when no hue could be found, so the analysis runs once
        /// per prefab either way.
        /// </summary>
        static readonly Dictionary<string, float> HueCache = new Dictionary<string, float>();
        /// <summary>
        /// Keyed by "instanceID:preset:hue", the same key shape as MatCache.
        /// </summary>
        static readonly Dictionary<string, Texture2D> TexCache = new Dictionary<string, Texture2D>();
        static readonly Dictionary<string, Material> MatCache = new Dictionary<string, Material>();
        /// <summary>
        /// The icon array as first seen for each prefab, captured before any recolour, so choosing
        /// preset 0 can restore it.
        /// </summary>
        static readonly Dictionary<string, Sprite[]> OrigIcons = new Dictionary<string, Sprite[]>();
        /// <summary>
        /// Maps a remote ZDO string to its parsed rules, so RulesFor doesn't split the same string
        /// on every equip call.
        /// </summary>
        static readonly Dictionary<string, Dictionary<string, int>> ParsedCache = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// The last ZDO string Tick saw for each remote player's VisEquipment; a difference
        /// triggers ForceRefresh.
        /// </summary>
        static readonly Dictionary<VisEquipment, string> SeenRemote = new Dictionary<VisEquipment, string>();
        static readonly FieldInfo VisRef = AccessTools.Field(typeof(Humanoid), "m_visEquipment");
        static readonly FieldInfo NviewRef = AccessTools.Field(typeof(VisEquipment), "m_nview");
        static readonly FieldInfo BodyRef = AccessTools.Field(typeof(VisEquipment), "m_bodyModel");
        /// <summary>
        /// Checked with HasProperty everywhere, so shaders lacking a name are skipped.
        /// </summary>
        static readonly string[] ColorProps = { "_Color", "_TintColor", "_BaseColor" };
        static string FilePath => System.IO.Path.Combine(Paths.ConfigPath, "tornelia.valhallawardrobe.recolors.txt");

        /// <summary>
        /// Returns 0 (Original) for any prefab without a rule.
        /// </summary>
        public static int Get(string prefab) { EnsureLoaded(); int p; return Rules.TryGetValue(prefab, out p) ? p : 0; }

        static void EnsureLoaded()
        {
            if (_loaded) return; _loaded = true;
            try
            {
                if (System.IO.File.Exists(FilePath))
                    foreach (string line in System.IO.File.ReadAllLines(FilePath))
                    {
                        // The expected line is "prefab<TAB>index"; extra columns are ignored, and
                        // lines without a tab are skipped.
                        string[] parts = line.Split('\t');
                        int v;
                        // Zero, negative and out-of-range indices are dropped, so a file written
                        // with more presets can't index past the array.
                        if (parts.Length >= 2 && int.TryParse(parts[1], out v) && v > 0 && v < Presets.Length)
                            Rules[parts[0]] = v;
                    }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Recolors not loaded: " + e.Message); }
            // Runs even when the file is absent or unreadable; an empty Rules gives an empty
            // string, matching the ZDO's empty default.
            _rulesString = Serialize(Rules);
        }

        static void Save()
        {
            // Rewrites the whole file from Rules each time; line order follows dictionary
            // enumeration.
            try { System.IO.File.WriteAllLines(FilePath, Rules.Select(kv => kv.Key + "\t" + kv.Value).ToArray()); }
            catch (Exception e) { Plugin.Log.LogWarning("Recolors not saved: " + e.Message); }
        }

        /// <summary>prefab:preset;prefab:preset — deterministic, so equal rules give
        /// equal strings and the sync can compare without re-publishing.</summary>
        static string Serialize(Dictionary<string, int> r)
        { return string.Join(";", r.OrderBy(kv => kv.Key).Select(kv => kv.Key + ":" + kv.Value).ToArray()); }

        /// <summary>
        /// The returned dictionary is the cached instance and is shared by every caller with the
        /// same string, so it must only be read.
        /// </summary>
        static Dictionary<string, int> Parse(string s)
        {
            Dictionary<string, int> cached;
            if (ParsedCache.TryGetValue(s, out cached)) return cached;
            Dictionary<string, int> d = new Dictionary<string, int>();
            foreach (string pair in s.Split(';'))
            {
                // LastIndexOf lets a name that contains ':' still parse, and c>0 rejects an empty
                // name: "Cape:7" gives c=4, name "Cape", index 7.
                int c = pair.LastIndexOf(':'), v;
                if (c > 0 && int.TryParse(pair.Substring(c + 1), out v) && v > 0 && v < Presets.Length)
                    d[pair.Substring(0, c)] = v;
            }
            // Drops the whole cache at once rather than evicting single entries.
            if (ParsedCache.Count > 200) ParsedCache.Clear(); // never more than a few players are live
            ParsedCache[s] = d;
            return d;
        }

        /// <summary>
        /// A preset of 0 or less removes the rule. The order is: update rules and icons, serialize,
        /// save, publish to the ZDO, then reset hashes so the next visual update reruns the
        /// postfixes.
        /// </summary>
        public static void Set(IEnumerable<ItemDrop> items, int preset)
        {
            EnsureLoaded();
            foreach (ItemDrop d in items)
            {
                if (d == null) continue;
                string name = d.gameObject.name;
                if (preset <= 0) Rules.Remove(name);
                else Rules[name] = preset;
                ApplyIcon(d, preset); // catalogue icon follows recolour; 0 restores it
            }
            _rulesString = Serialize(Rules);
            Save();
            Publish();
            // everyone already wearing recoloured gear updates at once
            ForceRefresh(LocalVis());
            // The preview figure reads Rules directly (see RulesFor), so it also needs its hashes
            // reset.
            ForceRefresh(Preview.Vis);
        }

        /// <summary>Re-applies the saved rules to the catalogue icons once the
        /// item database exists, and publishes them.</summary>
        public static void ApplyAll()
        {
            EnsureLoaded();
            // Returns before publishing if the item database doesn't exist yet, so this must be
            // called again once it does.
            if (ObjectDB.instance == null) return;
            foreach (KeyValuePair<string, int> kv in Rules)
            {
                GameObject go = ObjectDB.instance.GetItemPrefab(kv.Key);
                ItemDrop d = go != null ? go.GetComponent<ItemDrop>() : null;
                // Prefabs named in the file but missing from the database are skipped without
                // error.
                if (d != null) ApplyIcon(d, kv.Value);
            }
            Publish();
            ForceRefresh(LocalVis());
        }

        static VisEquipment LocalVis()
        {
            Player p = Player.m_localPlayer;
            // m_visEquipment is private, hence the reflection.
            return p != null ? VisRef.GetValue(p) as VisEquipment : null;
        }

        static ZDO ZdoOf(VisEquipment v)
        {
            ZNetView nv = NviewRef.GetValue(v) as ZNetView;
            // Returns null for a view whose ZDO isn't valid; callers treat that as "no synced
            // data".
            return nv != null && nv.IsValid() ? nv.GetZDO() : null;
        }

        /// <summary>
        /// Writes only when the ZDO value differs from _rulesString, so calling this every Tick
        /// doesn't set an unchanged value.
        /// </summary>
        static void Publish()
        {
            VisEquipment v = LocalVis();
            if (v == null) return;
            ZDO zdo = ZdoOf(v);
            if (zdo == null) return;
            if (zdo.GetString(ZdoKey, string.Empty) != _rulesString)
                zdo.Set(ZdoKey, _rulesString);
        }

        /// <summary>Rules for whoever owns this VisEquipment: the local player's own
        /// wardrobe, or a remote player's rules read from their synced ZDO string.</summary>
        static Dictionary<string, int> RulesFor(VisEquipment v)
        {
            if (v == null) return null;
            // The local player and the preview always use the live dictionary, so a change shows
            // before the ZDO round-trip.
            if (v == LocalVis() || v == Preview.Vis) { EnsureLoaded(); return Rules; }
            ZDO zdo = ZdoOf(v);
            if (zdo == null) return null;
            string s = zdo.GetString(ZdoKey, string.Empty);
            // An empty or missing string means no rules; null then makes PresetFor return 0.
            return string.IsNullOrEmpty(s) ? null : Parse(s);
        }

        /// <summary>Catches rules changing on remote players. The game only asks for
        /// a refresh when *its* hashes change, so the colour alone wouldn't win.</summary>
        public static void Tick()
        {
            // Uses unscaled time so the check keeps running when game time is slowed or paused.
            if (Time.unscaledTime - _tick < 1f) return;
            _tick = Time.unscaledTime;
            try
            {
                EnsureLoaded();
                // Publishing here keeps the ZDO current if it wasn't valid when Set or ApplyAll
                // ran.
                Publish();
                VisEquipment local = LocalVis();
                System.Collections.IList alive = InstancesList();
                if (alive == null) return;
                HashSet<VisEquipment> still = new HashSet<VisEquipment>();
                foreach (object o in alive)
                {
                    VisEquipment v = o as VisEquipment;
                    // Skips the local player and preview (read from Rules directly) and any
                    // non-player VisEquipment.
                    if (v == null || v == local || v == Preview.Vis || !v.m_isPlayer) continue;
                    ZDO zdo = ZdoOf(v);
                    if (zdo == null) continue;
                    // Collects every remote player seen this pass, so stale SeenRemote entries can
                    // be pruned below.
                    still.Add(v);
                    string s = zdo.GetString(ZdoKey, string.Empty);
                    string prev;
                    // A known player refreshes only on a change. A new player refreshes only if
                    // they have rules: first seen with "" nothing happens, and a later "A:2"
                    // differs and forces a refresh.
                    if (SeenRemote.TryGetValue(v, out prev)) { if (prev != s) { SeenRemote[v] = s; ForceRefresh(v); } }
                    else { SeenRemote[v] = s; if (s.Length > 0) ForceRefresh(v); }
                }
                // The keys are copied with ToList before removal so the dictionary isn't changed
                // mid-enumeration; the null test catches VisEquipment objects Unity has destroyed.
                foreach (VisEquipment v in SeenRemote.Keys.Where(k => k == null || !still.Contains(k)).ToList())
                    SeenRemote.Remove(v);
            }
            catch (Exception e) { Plugin.Log.LogDebug("Recolor tick: " + e.Message); }
        }

        /// <summary>The game's private list of live VisEquipment; if it can't be
        /// found, only the live refresh of remote players is lost.</summary>
        static System.Collections.IList InstancesList()
        {
            // Looked up through AccessTools on each call, once per Tick.
            PropertyInfo pi = AccessTools.Property(typeof(VisEquipment), "Instances");
            return pi != null ? pi.GetValue(null, null) as System.Collections.IList : null;
        }

        // ------------------------------------------------------------- apply visuals

        static readonly string[] HashFields =
        {
            "m_currentLeftItemHash","m_currentRightItemHash","m_currentChestItemHash","m_currentLegItemHash",
            "m_currentHelmetItemHash","m_currentShoulderItemHash","m_currentUtilityItemHash",
            "m_currentLeftBackItemHash","m_currentRightBackItemHash",
        };

        /// <summary>
        /// Overwrites each current-item hash with -1, so the stored hash no longer matches the
        /// equipped item. The game's next comparison then calls the Set…Equipped methods again and
        /// the postfixes reapply colours.
        /// </summary>
        public static void ForceRefresh(VisEquipment v)
        {
            if (v == null) return;
            // Resolved once; field names not found are filtered out rather than failing every
            // refresh.
            if (_hashFields == null)
                _hashFields = HashFields.Select(n => AccessTools.Field(typeof(VisEquipment), n))
                    .Where(f => f != null).ToArray();
            foreach (FieldInfo f in _hashFields) f.SetValue(v, -1);
        }

        static ItemDrop ItemOf(int hash)
        {
            // Hash 0 is an empty slot and yields no item.
            if (hash == 0 || ObjectDB.instance == null) return null;
            GameObject go = ObjectDB.instance.GetItemPrefab(hash);
            return go != null ? go.GetComponent<ItemDrop>() : null;
        }

        /// <summary>Preset the owner of this VisEquipment chose for the drop; 0 when none.</summary>
        static int PresetFor(VisEquipment v, ItemDrop d)
        {
            if (d == null) return 0;
            Dictionary<string, int> rules = RulesFor(v);
            int r;
            return rules != null && rules.TryGetValue(d.gameObject.name, out r) ? r : 0;
        }

        /// <summary>Recolours the materials of an equipped instance in place.</summary>
        static void ApplyInstance(VisEquipment v, GameObject inst, int hash)
        {
            if (inst == null) return;
            ItemDrop d = ItemOf(hash);
            int preset = PresetFor(v, d);
            // With a preset above 0, d is known to be non-null, because PresetFor returns 0 for a
            // null drop.
            if (preset <= 0) return; // 0: original, nothing to do

            // May be -1, in which case RecolorPixels and RecolorTints treat every coloured texel
            // or tint as near the item's hue.
            float hue = HueOf(d);
            Preset p = Presets[preset];
            // Passing true includes inactive children, so parts hidden now are already recoloured
            // when they are shown.
            foreach (Renderer r in inst.GetComponentsInChildren<Renderer>(true))
            {
                // Particle renderers are skipped by type name.
                if (r == null || r.GetType().Name == "ParticleSystemRenderer") continue;
                // The sharedMaterials getter returns an array; it is edited and assigned back only
                // if a slot changed.
                Material[] mats = r.sharedMaterials;
                bool dirty = false;
                for (int i = 0; i < mats.Length; i++)
                {
                    Material m = RecolorMaterialCached(mats[i], hue, p, preset);
                    if (m != mats[i]) { mats[i] = m; dirty = true; }
                }
                if (dirty) r.sharedMaterials = mats; // sharedMaterials kept: never duplicates the renderer
            }
        }

        /// <summary>
        /// Instance fields hold either a List&lt;GameObject&gt; (chest, legs, shoulder, utility) or
        /// a single GameObject; a missing field yields null, which ApplyInstance ignores.
        /// </summary>
        static void ApplyInstances(VisEquipment v, string field, int hash)
        {
            FieldInfo fi = AccessTools.Field(typeof(VisEquipment), field);
            object o = fi != null ? fi.GetValue(v) : null;
            List<GameObject> list = o as List<GameObject>;
            if (list != null) foreach (GameObject g in list) ApplyInstance(v, g, hash);
            else ApplyInstance(v, o as GameObject, hash);
        }

        static void ApplyBody(VisEquipment v, int hash, string prop)
        {
            ItemDrop d = ItemOf(hash);
            int preset = PresetFor(v, d);
            if (preset <= 0) return;
            // d is non-null here for the same reason as in ApplyInstance.
            Material shared = d.m_itemData.m_shared.m_armorMaterial;
            if (shared == null || !shared.HasProperty(prop)) return;
            Texture src = shared.GetTexture(prop);
            SkinnedMeshRenderer body = BodyRef.GetValue(v) as SkinnedMeshRenderer;
            if (src == null || body == null) return;
            // chest and leg art is painted onto the body model's own material
            try { body.material.SetTexture(prop, RecolorTexture(src, HueOf(d), Presets[preset], preset)); }
            catch (Exception e) { Plugin.Log.LogDebug("Recolor body: " + e.Message); }
        }

        static Material RecolorMaterialCached(Material m, float hue, Preset p, int preset)
        {
            if (m == null) return null;
            // tint the colour uniforms, then the main texture if there is one
            string key = m.GetInstanceID() + ":" + preset + ":" + hue.ToString("0.000");
            Material cached;
            // A cached material Unity has destroyed compares equal to null and is rebuilt.
            if (MatCache.TryGetValue(key, out cached) && cached != null) return cached;
            // Works on a copy, so the shared original used by every unrecoloured item stays as it
            // was.
            Material nm = new Material(m);
            bool changed = RecolorTints(nm, hue, p);
            if (m.HasProperty("_MainTex") && m.GetTexture("_MainTex") != null)
            { nm.SetTexture("_MainTex", RecolorTexture(m.GetTexture("_MainTex"), hue, p, preset)); changed = true; }
            // If nothing changed, the copy is destroyed and the original is cached under the key,
            // so ApplyInstance sees the same material and leaves the renderer alone.
            if (!changed) { UnityEngine.Object.Destroy(nm); nm = m; }
            MatCache[key] = nm;
            return nm;
        }

        /// <summary>Dominant hue of the drop's art prefab, on a 36-bin wheel.
        /// Computed once per prefab and cached.</summary>
        static float HueOf(ItemDrop d)
        {
            string name = d.gameObject.name;
            float cached;
            if (HueCache.TryGetValue(name, out cached)) return cached;
            List<Texture> textures = new List<Texture>();
            List<Color> tints = new List<Color>();
            foreach (Renderer r in d.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || r.GetType().Name == "ParticleSystemRenderer") continue;
                foreach (Material m in r.sharedMaterials)
                {
                    if (m == null) continue;
                    // Each texture is counted once even when several materials share it.
                    if (m.HasProperty("_MainTex") && m.GetTexture("_MainTex") != null && !textures.Contains(m.GetTexture("_MainTex")))
                        textures.Add(m.GetTexture("_MainTex"));
                    foreach (string prop in ColorProps)
                        if (m.HasProperty(prop)) tints.Add(m.GetColor(prop));
                }
            }
            // Chest and leg art lives on the armour material rather than on a renderer, so those
            // textures join the sample.
            Material body = d.m_itemData.m_shared.m_armorMaterial;
            if (body != null)
                foreach (string prop in new[] { "_ChestTex", "_LegsTex" })
                    if (body.HasProperty(prop) && body.GetTexture(prop) != null && !textures.Contains(body.GetTexture(prop)))
                        textures.Add(body.GetTexture(prop));
            // Any failure during analysis falls back to -1, which recolours by saturation alone.
            try { cached = DominantHue(textures, tints); }
            catch { cached = -1f; } // -1: no dominant hue
            HueCache[name] = cached;
            return cached;
        }

        static void ApplyIcon(ItemDrop d, int preset)
        {
            ItemDrop.ItemData.SharedData sh = d.m_itemData.m_shared;
            string name = d.gameObject.name;
            Sprite[] orig;
            if (!OrigIcons.TryGetValue(name, out orig))
            {
                // Clone keeps the saved originals independent of whatever array later replaces
                // m_icons.
                orig = sh.m_icons != null ? (Sprite[])sh.m_icons.Clone() : null;
                OrigIcons[name] = orig;
            }
            if (orig == null) return;
            Sprite[] old = sh.m_icons;
            if (preset <= 0) { sh.m_icons = (Sprite[])orig.Clone(); ReleaseIcons(old, orig); return; }
            try
            {
                float hue = HueOf(d);
                // Every recolour starts from the originals, never from an earlier recolour, so
                // switching presets doesn't compound.
                Sprite[] icons = (Sprite[])orig.Clone();
                for (int i = 0; i < icons.Length; i++)
                    if (icons[i] != null) icons[i] = RecolorSprite(icons[i], hue, Presets[preset], preset);
                sh.m_icons = icons;
                // Releases only after the new array is in place, so the icons never point at
                // destroyed sprites.
                ReleaseIcons(old, orig);
            }
            catch (Exception e) { Plugin.Log.LogDebug("Recolor icon: " + e.Message); }
        }

        /// <summary>The recoloured icons an earlier call made (each has a texture
        /// of its own) are destroyed once replaced; the originals stay.</summary>
        static void ReleaseIcons(Sprite[] icons, Sprite[] orig)
        {
            if (icons == null) return;
            foreach (Sprite s in icons)
                if (s != null && Array.IndexOf(orig, s) < 0) { UnityEngine.Object.Destroy(s.texture); UnityEngine.Object.Destroy(s); }
        }

        static void Safe(Action a)
        {
            // Swallows the exception so a failed recolour never breaks the game's equip call; the
            // item just keeps its original look.
            try { a(); } catch (Exception e) { Plugin.Log.LogDebug("Recolor apply: " + e.Message); }
        }

        // ------------------------------------------------------------- textures

        /// <summary>Any texture can be the source, readable or not — Blit into a
        /// temporary render texture first.</summary>
        static Color32[] ReadPixels(Texture src, int x, int y, int w, int h, out int outW, out int outH)
        {
            // Blitting the whole source into a temporary RGBA render texture lets unreadable and
            // compressed textures be sampled.
            RenderTexture rt = RenderTexture.GetTemporary(src.width, src.height, 0,
                RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            // The active render texture is saved and restored so the surrounding rendering state
            // is unchanged.
            RenderTexture prev = RenderTexture.active;
            Graphics.Blit(src, rt);
            RenderTexture.active = rt;
            Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false, false);
            // Copies the requested rectangle from the active render texture into a CPU-readable
            // texture.
            t.ReadPixels(new Rect(x, y, w, h), 0, 0); t.Apply();
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            Color32[] px = t.GetPixels32();
            // The temporary texture is destroyed; only the pixel array leaves this method.
            UnityEngine.Object.Destroy(t);
            outW = w; outH = h;
            return px;
        }

        /// <summary>Hue histogram over base textures, weighted by saturation and
        /// brightness so muted pixels don't outvote the colour.</summary>
        static float DominantHue(List<Texture> textures, List<Color> tints)
        {
            // 36 bins, each covering 10 degrees of hue.
            float[] bins = new float[36];
            float baseWeight = 0f;
            foreach (Texture src in textures)
            {
                int w, h;
                Color32[] px;
                try { px = ReadPixels(src, 0, 0, src.width, src.height, out w, out h); }
                catch { continue; }
                // Samples about 60000 pixels: a 1024×1024 texture has 1,048,576 pixels, so the
                // stride is 17 and about 61,681 pixels are read.
                int stride = Mathf.Max(1, px.Length / 60000);
                for (int i = 0; i < px.Length; i += stride)
                {
                    Color32 c = px[i];
                    // Skips mostly transparent texels, then greyish or dark ones below.
                    if (c.a < 128) continue;
                    float hh, s, v;
                    Color.RGBToHSV(c, out hh, out s, out v);
                    if (s < .22f || v < .12f) continue;
                    // Min(35) keeps a hue of exactly 1 in range. Weight s·v means a fully vivid
                    // pixel counts 1, while s=v=.5 counts .25.
                    bins[Mathf.Min(35, (int)(hh * 36))] += s * v;
                    baseWeight += s * v;
                }
            }
            // tint properties cover drops that ship no colored art at all
            foreach (Color tint in tints)
            {
                float hh, s, v;
                Color.RGBToHSV(tint, out hh, out s, out v);
                if (s < .20f || v < .10f) continue;
                // Each tint weighs at least 1, or 35% of the texture total, times its saturation;
                // with baseWeight 1000, a tint of s=.8 adds 280.
                bins[Mathf.Min(35, (int)(hh * 36))] += Mathf.Max(baseWeight * .35f, 1f) * s;
            }
            int best = -1;
            float bestSmooth = 0f;
            for (int i = 0; i < 36; i++)
            {
                // Adds 0.6 of each neighbouring bin, wrapping around the wheel, so a hue split
                // across a bin edge still wins.
                float s = bins[i] + .6f * (bins[(i + 1) % 36] + bins[(i + 35) % 36]);
                if (s > bestSmooth) { bestSmooth = s; best = i; }
            }
            // Returns the bin centre (bin 22 gives 22.5/36 = .625), or -1 when every bin is empty.
            return best < 0 ? -1f : (best + .5f) / 36f;
        }

        /// <summary>
        /// Circular distance on the 0–1 wheel: .95 and .05 differ by .9, so the result is .1.
        /// </summary>
        static float HueDist(float a, float b) { float d = Mathf.Abs(a - b); return Mathf.Min(d, 1f - d); }

        static void Transform(float h, float s, float v, float hue, Preset p, out float nh, out float ns, out float nv)
        {
            nh = h; ns = s; nv = v;
            if (p.Hue >= 0f)
            {
                // keep the shading's offset from the item's own dominant hue,
                // so folds and highlights keep their relationship to the base
                float delta = hue >= 0f ? h - hue : 0f;
                // Wraps the offset into ±.5: an item hue of 0 and a texel at .98 give .98, then
                // -.02.
                if (delta > .5f) delta -= 1f; if (delta < -.5f) delta += 1f;
                // Only 40% of the offset is kept, so -.02 moves the result just -.008 from the
                // preset hue.
                nh = Mathf.Repeat(p.Hue + delta * .4f, 1f);
                // Raises saturation to at least MinSat: MinSat .55 and s=.2 give .55+.2·.45=.64.
                ns = Mathf.Clamp01(p.MinSat + s * (1f - p.MinSat));
                // With Lift .3, v=.4 becomes .4+.6·.3=.58, and darker texels gain more.
                nv = Mathf.Clamp01(v + (1f - v) * p.Lift);
            }
            else
            {
                // Black turns s=.6, v=.8 into .072 and .256.
                ns = s * p.SatMul; nv = Mathf.Clamp01(v * p.ValMul + p.ValAdd);
            }
        }

        /// <summary>Solid tint colours close to the item's own hue.</summary>
        /// <returns>true if at least one colour property was changed.</returns>
        static bool RecolorTints(Material m, float hue, Preset p)
        {
            bool changed = false;
            foreach (string prop in ColorProps)
            {
                if (!m.HasProperty(prop)) continue;
                Color col = m.GetColor(prop);
                float h, s, v;
                Color.RGBToHSV(col, out h, out s, out v);
                // Low-saturation tints (greys, whites) are left as they are.
                if (s < .2f) continue;
                // With a known hue, only tints within .12 of it are changed; with -1, every
                // saturated tint is.
                if (hue >= 0f && HueDist(h, hue) > .12f) continue;
                float nh, ns, nv;
                Transform(h, s, v, hue, p, out nh, out ns, out nv);
                // The tint's original alpha is kept.
                Color c = Color.HSVToRGB(nh, ns, nv); c.a = col.a;
                m.SetColor(prop, c);
                changed = true;
            }
            return changed;
        }

        /// <summary>Colour follows closeness to the item's own hue; brightness comes
        /// from the texel itself, so shadows stay dark and light stays light.
        /// Achromatic texels are never touched (that's metal/leather, not colour).</summary>
        static void RecolorPixels(Color32[] px, float hue, Preset p)
        {
            for (int i = 0; i < px.Length; i++)
            {
                Color32 c = px[i];
                float h, s, v;
                Color.RGBToHSV(c, out h, out s, out v);
                if (s < .08f) continue; // greys and other non-colour detail stay as they are
                float w;
                if (hue < 0f) w = 1f;
                else
                {
                    float d = HueDist(h, hue);
                    if (d >= .12f) continue;
                    // Full weight within .07 of the item's hue, fading linearly to 0 at .12:
                    // d=.095 gives 1−.025/.05=.5.
                    w = d <= .07f ? 1f : 1f - (d - .07f) / (.12f - .07f);
                }
                // A saturation ramp: s=.08 gives 0, .18 and above gives 1, and .13 gives .5, so
                // faint colour blends in softly.
                w *= Mathf.Clamp01((s - .08f) / .10f);
                if (w <= 0f) continue;
                float nh, ns, nv;
                Transform(h, s, v, hue, p, out nh, out ns, out nv);
                Color32 q = Color.HSVToRGB(nh, ns, nv);
                // Blends the original toward the target by w and keeps alpha; the byte cast
                // truncates.
                px[i] = new Color32(
                    (byte)Mathf.Lerp(c.r, q.r, w), (byte)Mathf.Lerp(c.g, q.g, w),
                    (byte)Mathf.Lerp(c.b, q.b, w), c.a);
            }
        }

        /// <summary>Keyed by instance ID: two textures can share a name
        /// and would then collide.</summary>
        static Texture RecolorTexture(Texture src, float hue, Preset p, int preset)
        {
            string key = src.GetInstanceID() + ":" + preset + ":" + hue.ToString("0.000");
            Texture2D cached;
            if (TexCache.TryGetValue(key, out cached) && cached != null) return cached;
            int w, h;
            Color32[] px = ReadPixels(src, 0, 0, src.width, src.height, out w, out h);
            RecolorPixels(px, hue, p);
            // Built with mipmaps, like the engine textures it replaces.
            Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, true, false);
            t.name = src.name + "_recolor";
            // Copies wrapping, filtering and anisotropy so the replacement samples like its
            // source.
            t.wrapMode = src.wrapMode; t.filterMode = src.filterMode; t.anisoLevel = src.anisoLevel;
            // Apply(true, true) builds the mip chain and frees the CPU copy.
            t.SetPixels32(px); t.Apply(true, true); // readable nowhere, mipmaps kept
            TexCache[key] = t;
            return t;
        }

        /// <summary>
        /// Not cached: each call creates a new texture and sprite, which ReleaseIcons destroys when
        /// they are replaced.
        /// </summary>
        static Sprite RecolorSprite(Sprite s, float hue, Preset p, int preset)
        {
            Rect r = s.textureRect;
            int w, h;
            // Reads only the sprite's textureRect, so sprites packed in an atlas recolour just
            // their own region.
            Color32[] px = ReadPixels(s.texture, (int)r.x, (int)r.y, (int)r.width, (int)r.height, out w, out h);
            RecolorPixels(px, hue, p);
            Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false, false);
            t.name = s.name + "_recolor";
            t.SetPixels32(px); t.Apply(false, true);
            // The new sprite is centred on its own texture and keeps the source's pixels-per-unit.
            return Sprite.Create(t, new Rect(0, 0, w, h), new Vector2(.5f, .5f), s.pixelsPerUnit);
        }

        // ------------------------------------------------------------- hooks
        // One postfix per visual SetXxxEquipped. They run after the instances
        // exist; __result==false means the hash was unchanged and there is
        // nothing new to recolour.

        [HarmonyPatch(typeof(VisEquipment), "SetHelmetEquipped")]
        static class PHelmet
        { static void Postfix(VisEquipment __instance, bool __result, int hash) { if (__result) Safe(() => ApplyInstances(__instance, "m_helmetItemInstance", hash)); } }

        /// <summary>
        /// Chest art may be both attached instances and a texture on the body model, so both are
        /// recoloured.
        /// </summary>
        [HarmonyPatch(typeof(VisEquipment), "SetChestEquipped")]
        static class PChest
        { static void Postfix(VisEquipment __instance, bool __result, int hash) { if (__result) Safe(() => { ApplyInstances(__instance, "m_chestItemInstances", hash); ApplyBody(__instance, hash, "_ChestTex"); }); } }

        /// <summary>
        /// Legs work like the chest, using _LegsTex on the body model.
        /// </summary>
        [HarmonyPatch(typeof(VisEquipment), "SetLegEquipped")]
        static class PLegs
        { static void Postfix(VisEquipment __instance, bool __result, int hash) { if (__result) Safe(() => { ApplyInstances(__instance, "m_legItemInstances", hash); ApplyBody(__instance, hash, "_LegsTex"); }); } }

        [HarmonyPatch(typeof(VisEquipment), "SetShoulderEquipped")]
        static class PShoulder
        { static void Postfix(VisEquipment __instance, bool __result, int hash) { if (__result) Safe(() => ApplyInstances(__instance, "m_shoulderItemInstances", hash)); } }

        [HarmonyPatch(typeof(VisEquipment), "SetUtilityEquipped")]
        static class PUtility
        { static void Postfix(VisEquipment __instance, bool __result, int hash) { if (__result) Safe(() => ApplyInstances(__instance, "m_utilityItemInstances", hash)); } }

        [HarmonyPatch(typeof(VisEquipment), "SetRightHandEquipped")]
        static class PRight
        { static void Postfix(VisEquipment __instance, bool __result, int hash) { if (__result) Safe(() => ApplyInstances(__instance, "m_rightItemInstance", hash)); } }

        [HarmonyPatch(typeof(VisEquipment), "SetLeftHandEquipped")]
        static class PLeft
        { static void Postfix(VisEquipment __instance, bool __result, int hash) { if (__result) Safe(() => ApplyInstances(__instance, "m_leftItemInstance", hash)); } }

        /// <summary>
        /// The back slot carries two hashes, each applied to its own instance field.
        /// </summary>
        [HarmonyPatch(typeof(VisEquipment), "SetBackEquipped")]
        static class PBack
        { static void Postfix(VisEquipment __instance, bool __result, int leftItem, int rightItem)
        { if (__result) Safe(() => { ApplyInstances(__instance, "m_leftBackItemInstance", leftItem); ApplyInstances(__instance, "m_rightBackItemInstance", rightItem); }); } }
    }
}
