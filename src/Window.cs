/*
 * Draws the Unity IMGUI wardrobe window, which has three columns: a filterable list of armor and
 * weapons from Catalog, a try-on model driven by Preview, and a detail pane with stats, set bonus,
 * recolor swatches and crafting totals. Show builds the catalog and the preview model. Draw then
 * runs on each GUI pass: header and filters first, then UpdateFilter rebuilds the list only when
 * the filter signature changes, then the three columns. Clicking a row routes the entry into
 * Preview. The detail pane describes either the selected entry or an Entry assembled from what the
 * model currently wears. Material counts from the backpack and nearby chests are cached in _have
 * and recounted at most every 1.5 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Primerochnaya
{
    /// <summary>
    /// Главное окно: список брони и оружия, манекен для примерки (<see cref="Preview"/>)
    /// и подробности о выбранной вещи вместе с крафтом.
    /// </summary>
    public class Window
    {
        /// <summary>
        /// Accent, main text and dimmed text colours, used only when InitStyles builds the GUI
        /// styles.
        /// </summary>
        private static readonly Color Gold = new Color(0.95f, 0.70f, 0.30f);
        private static readonly Color Cream = new Color(0.93f, 0.89f, 0.80f);
        private static readonly Color Muted = new Color(0.66f, 0.62f, 0.55f);

        /// <summary>
        /// Set to true only after both the catalog and the preview model were created in Show, and
        /// cleared again in Close.
        /// </summary>
        public bool Open;
        /// <summary>Кадр, на котором окно последний раз закрыли.</summary>
        public int ClosedFrame = -1;
        /// <summary>
        /// The array is rebuilt on every access, so the labels follow the current Loc language.
        /// Index i is paired with (Role)i in UpdateFilter and with RoleNames[(int)r] in
        /// DrawDetails, so the order must match the Role enum.
        /// </summary>
        private static string[] RoleNames => new[] { Loc.T("Маг", "Mage"), Loc.T("Танк", "Tank"), Loc.T("Дамагер", "Damage"), Loc.T("Стрелок", "Archer") };

        private int _tab;                 // 0 - броня, 1 - оружие
        private int _role = -1;           // -1 все
        private int _modIdx = -1;         // -1 все, иначе индекс в Catalog.Mods
        private int _catIdx = -1;         // категория оружия
        private int _biomeIdx = -1;       // -1 все, 0..n-1 — биом, n — «неизвестно»
        /// <summary>
        /// Read only when _biomeIdx names a real biome. The toggle button is drawn only in that
        /// case, and BiomeMatch checks the index before it looks at this flag.
        /// </summary>
        private bool _biomeAndEarlier;
        /// <summary>
        /// Text typed into the outfit name box. It is cleared after each save.
        /// </summary>
        private string _outfitName = string.Empty;
        /// <summary>
        /// Index into Outfits.List for the saved-outfit picker. DrawOutfitPanel pulls it back to 0
        /// whenever it falls outside the list.
        /// </summary>
        private int _outfitIdx = -1;
        private bool _showOutfit;         // панель «крафт образа» поверх описания
        private int _slot = -1;           // -1 все / 0 Сеты / 1 Голова / 2 Грудь / 3 Ноги / 4 Плащи (для вкладки «Броня»)
        /// <summary>
        /// Raw search text. UpdateFilter trims and lower-cases it before matching.
        /// </summary>
        private string _search = string.Empty;
        /// <summary>
        /// Quality level whose stats and crafting are shown, kept between 1 and the entry's
        /// MaxQuality by DrawQuality. It goes back to 1 on a tab switch, a new selection or when
        /// the outfit panel is toggled.
        /// </summary>
        private int _quality = 1;

        /// <summary>
        /// Scroll offset of the virtualised item list. DrawList also uses it to pick which rows to
        /// draw.
        /// </summary>
        private Vector2 _listScroll;
        private Vector2 _detailScroll;
        /// <summary>
        /// All filter inputs joined into one string. Setting it to null forces the next
        /// UpdateFilter to rebuild _filtered even when no input changed.
        /// </summary>
        private string _filterSig;
        /// <summary>
        /// Result of the last filter pass, in catalog order. DrawList indexes it directly by row.
        /// </summary>
        private List<Entry> _filtered = new List<Entry>();

        /// <summary>
        /// Armor and weapon selections are held apart, so picking a weapon keeps the chosen armor
        /// set on the model and highlighted on its tab.
        /// </summary>
        private Entry _selArmor;
        private Entry _selWeapon;

        /// <summary>
        /// Keys of expanded sections, "tip:" or "craft:" plus the prefab name. Two entries that
        /// share a piece therefore open and close together.
        /// </summary>
        private readonly HashSet<string> _expanded = new HashSet<string>();
        /// <summary>
        /// Item shared name mapped to the total stack count over the player's inventory and nearby
        /// chests. It uses the same key DrawCraft uses for needs.
        /// </summary>
        private readonly Dictionary<string, int> _have = new Dictionary<string, int>();

        // Сколько из нужного есть у игрока и рядом (рюкзак + сундуки в радиусе).
        private float _haveTime = -10f;
        /// <summary>
        /// Number of chests that passed the radius check in the last RefreshHave, shown in the
        /// crafting header.
        /// </summary>
        private int _chestCount;

        // Стили и текстуры окна.
        private bool _stylesReady;
        /// <summary>
        /// All styles below are built together in InitStyles on the first Draw and rebuilt if the
        /// background texture has been destroyed.
        /// </summary>
        private GUIStyle _panel;
        private GUIStyle _header;
        private GUIStyle _title;
        private GUIStyle _sub;
        private GUIStyle _label;
        private GUIStyle _small;
        private GUIStyle _rowBtn;
        private GUIStyle _rowSel;
        private GUIStyle _btn;
        private GUIStyle _btnOn;
        private GUIStyle _tag;
        private GUIStyle _section;
        private GUIStyle _field;
        private GUIStyle _richBox;
        private GUIStyle _red;
        private GUIStyle _green;
        /// <summary>
        /// One-pixel textures made by Tex, used as flat backgrounds for the styles.
        /// </summary>
        private Texture2D _texBg;
        private Texture2D _texRow;
        private Texture2D _texRowHover;
        private Texture2D _texSel;
        private Texture2D _texBtn;
        private Texture2D _texBtnOn;
        private Texture2D _texLine;
        private Texture2D _texTag;
        private Texture2D _texField;

        /// <summary>Сколько штук одного ресурса нужно на крафт.</summary>
        private class Need
        {
            /// <summary>
            /// Resource prefab; its icon and name are shown in the crafting list.
            /// </summary>
            public ItemDrop Item;
            /// <summary>
            /// Sum over every piece of the entry and every level from 1 up to the clamped quality.
            /// </summary>
            public int Amount;
        }

        // ---------------------------------------------------------------- OPEN/CLOSE

        public void Show()
        {
            // Language is detected before anything below builds localized labels.
            Loc.Detect();
            // If the catalog cannot be built, the window stays closed and Open remains false.
            if (!Catalog.EnsureBuilt())
            {
                return;
            }

            // Without the preview model the window also stays closed, so Draw never runs without a
            // model.
            if (!Preview.Create())
            {
                return;
            }

            Open = true;
            // Clearing the signature makes the first frame rebuild the list, because the catalog
            // may have changed while the window was closed.
            _filterSig = null;
            // -10 puts the last-refresh time well before now, so RefreshHave's 1.5 s gate lets the
            // first crafting draw recount at once.
            _haveTime = -10f;
            // Each opening starts with the model facing the camera.
            Preview.Yaw = 0f;

            // Saved outfits must be loaded before DrawOutfitPanel reads Outfits.List.
            Outfits.EnsureLoaded();

            // Окно открывается с тем, что игрок уже надел, чтобы была точка отсчёта.
            Preview.MarkDirty();
        }

        public void Close()
        {
            // Clears the flag that Show set and records the closing frame in ClosedFrame.
            Open = false;
            ClosedFrame = Time.frameCount;
            // The preview model exists only while the window is open; Show creates it again next
            // time.
            Preview.Destroy();
            // Releases keyboard focus, so a text field does not keep swallowing keys after the
            // window is gone.
            GUIUtility.keyboardControl = 0;
        }

        // ---------------------------------------------------------------- DRAW

        public void Draw()
        {
            // Cheap after the first call; it returns early while the styles and their textures
            // still exist.
            InitStyles();

            // Масштаб: считаем под высоту экрана, но в тех же единицах, что и раньше,
            // чтобы не переписывать ни одного размера.
            float scale = Mathf.Clamp(Screen.height / 1080f, 0.7f, 2.5f) * Mathf.Clamp(Plugin.UiScale.Value, 0.5f, 2f);
            // The factor follows screen height relative to 1080, clamped to 0.7–2.5, and is
            // multiplied by the user's UiScale clamped to 0.5–2. For example, 1440 px with UiScale
            // 1 gives 1.333, and 720 px gives 0.667, which clamps to 0.7. The previous matrix is
            // saved so that later GUI code is not scaled too.
            Matrix4x4 prev = GUI.matrix;
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));
            // Screen size in scaled units. Every layout number below is in these units, so the
            // window fills the screen at any scale.
            float sw = Screen.width / scale;
            float sh = Screen.height / scale;

            // Width is capped at 1600 with 20-unit margins. At 1920×1080 and scale 1, w is 1600
            // and the window starts at x = 160.
            float w = Mathf.Min(1600f, sw - 40f);
            Rect win = new Rect((sw - w) / 2f, 20f, w, sh - 40f);

            GUI.Box(win, GUIContent.none, _panel);

            GUILayout.BeginArea(new Rect(win.x + 14f, win.y + 10f, win.width - 28f, win.height - 20f));
            DrawHeader();
            GUILayout.Space(6);
            DrawFilters();
            GUILayout.Space(6);
            Line();
            GUILayout.Space(6);

            // Runs after DrawFilters, so clicks on this frame's filter buttons already shape the
            // list drawn below.
            UpdateFilter();

            // Subtracts the area's padding and about 124 units of header and filter rows. It takes
            // 30 more on the armor tab for the extra body-part row.
            float contentH = win.height - 20f - 124f - (_tab == 0 ? 30 : 0);
            GUILayout.BeginHorizontal();
            DrawList(320f, contentH);
            GUILayout.Space(12);
            DrawPreview(380f, contentH);
            GUILayout.Space(12);
            DrawDetails(contentH);
            GUILayout.EndHorizontal();

            GUILayout.EndArea();

            // Подсказка внизу окна.
            Rect hint = new Rect(win.x + 14f, win.yMax - 22f, win.width - 28f, 20f);
            // Drawn with absolute coordinates below the layout area, so it stays pinned to the
            // window's bottom edge.
            GUI.Label(hint, Loc.T("Тяни мышкой по персонажу — поворот, колёсико над ним — приближение  ·  ", "Drag the character to rotate, scroll over it to zoom  ·  ") + Plugin.Hotkey.Value + Loc.T(" или Esc — закрыть  ·  примерка видна только тебе", " or Esc to close  ·  only you can see the preview"), _small);

            // Restores the matrix saved above, so scaling does not leak into other mods' GUI.
            GUI.matrix = prev;
        }

        private void DrawHeader()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("VALHALLA WARDROBE", _title, GUILayout.ExpandWidth(false));
            GUILayout.Space(18);

            if (TabButton(Loc.T("Броня", "Armor"), _tab == 0)) SwitchTab(0);
            if (TabButton(Loc.T("Оружие", "Weapons"), _tab == 1)) SwitchTab(1);

            GUILayout.FlexibleSpace();

            // Drops both selections and the outfit panel, and returns the model to the player's
            // own gear.
            if (GUILayout.Button(Loc.T("Снять примерку", "Clear preview"), _btn, GUILayout.Height(30f)))
            {
                _selArmor = _selWeapon = null;
                _showOutfit = false;
                Preview.ClearAll();
            }
            GUILayout.Space(6);
            // Goes through Close, so the preview is destroyed and focus released just as on the
            // hotkey.
            if (GUILayout.Button("X", _btn, GUILayout.Width(36f), GUILayout.Height(30f)))
            {
                Close();
            }
            GUILayout.EndHorizontal();
        }

        private void SwitchTab(int t)
        {
            // Clicking the active tab does nothing, which keeps scroll positions and quality as
            // they are.
            if (_tab == t) return;
            _tab = t;
            // Category indices exist only for weapons, so the filter is cleared when the tab
            // changes.
            _catIdx = -1;
            _filterSig = null;
            _listScroll = _detailScroll = Vector2.zero;
            // Quality goes back to 1 because the newly shown entry may have a lower maximum.
            _quality = 1;
        }

        private bool TabButton(string text, bool on)
        {
            return GUILayout.Button(text, on ? _btnOn : _btn, GUILayout.Width(110f), GUILayout.Height(30f));
        }

        private void DrawFilters()
        {
            GUILayout.BeginHorizontal();

            GUILayout.Label(Loc.T("Роль:", "Role:"), _sub, GUILayout.Width(44f));
            // -1 means no role filter; the other buttons set the role index directly.
            if (GUILayout.Button(Loc.T("Все", "All"), _role == -1 ? _btnOn : _btn, GUILayout.Height(26f), GUILayout.Width(52f))) _role = -1;
            for (int i = 0; i < RoleNames.Length; i++)
            {
                if (GUILayout.Button(RoleNames[i], _role == i ? _btnOn : _btn, GUILayout.Height(26f), GUILayout.Width(86f))) _role = i;
            }

            GUILayout.FlexibleSpace();

            GUILayout.Label(Loc.T("Поиск:", "Search:"), _sub, GUILayout.Width(52f));
            // Caps input at 40 characters. The ?? guard keeps TextField from receiving null.
            _search = GUILayout.TextField(_search ?? string.Empty, 40, _field, GUILayout.Width(220f), GUILayout.Height(26f));
            GUILayout.Space(8);
            if (GUILayout.Button(Loc.T("Сбросить фильтры", "Reset filters"), _btn, GUILayout.Width(160f), GUILayout.Height(26f)))
            {
                ResetFilters();
            }

            GUILayout.EndHorizontal();

            if (_tab == 0)
            {
                GUILayout.Space(4);
                GUILayout.BeginHorizontal();
                GUILayout.Label(Loc.T("Часть:", "Piece:"), _sub, GUILayout.Width(60f));
                // Button i sets _slot to i - 1, so "All" gives -1, "Sets" 0, and Head, Chest, Legs
                // and Capes give 1 to 4. These are exactly the values UpdateFilter branches on.
                string[] part = { Loc.T("Всё", "All"), Loc.T("Сеты", "Sets"), Loc.T("Голова", "Head"), Loc.T("Грудь", "Chest"), Loc.T("Ноги", "Legs"), Loc.T("Плащи", "Capes") };
                for (int i = 0; i < part.Length; i++)
                {
                    if (GUILayout.Button(part[i], _slot == i - 1 ? _btnOn : _btn, GUILayout.Height(26f), GUILayout.Width(i == 0 ? 52f : 86f)))
                    {
                        _slot = i - 1;
                        // The list can shrink a lot, so the scroll is reset to avoid landing past
                        // its end.
                        _listScroll = Vector2.zero;
                    }
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }

            GUILayout.Space(4);
            GUILayout.BeginHorizontal();

            // Мод
            GUILayout.Label(Loc.T("Мод:", "Mod:"), _sub, GUILayout.Width(44f));
            var mods = Catalog.Mods;
            if (GUILayout.Button("◄", _btn, GUILayout.Width(30f), GUILayout.Height(26f)))
            {
                // Stepping backwards wraps through "all". With three mods the index goes -1 → 2 →
                // 1 → 0 → -1.
                _modIdx = _modIdx <= -1 ? mods.Count - 1 : _modIdx - 1;
            }
            // Any index outside the list, including -1, shows as "all mods" with the mod count.
            string modLabel = (_modIdx < 0 || _modIdx >= mods.Count) ? Loc.T("все моды (", "all mods (") + mods.Count + ")" : mods[_modIdx];
            GUILayout.Label(modLabel, _label, GUILayout.Width(210f));
            if (GUILayout.Button("►", _btn, GUILayout.Width(30f), GUILayout.Height(26f)))
            {
                // Stepping forwards past the last mod wraps back to -1 ("all").
                _modIdx = _modIdx >= mods.Count - 1 ? -1 : _modIdx + 1;
            }

            GUILayout.Space(16);

            // Биом — откуда берётся ресурс для создания
            int biomeStates = Biomes.Order.Length + 1;
            // The cycle has Order.Length + 1 states after "any". With five biomes, indices 0–4 are
            // biomes and 5 is "unknown", and both arrows wrap through -1.
            GUILayout.Label(Loc.T("Биом:", "Biome:"), _sub, GUILayout.Width(46f));
            if (GUILayout.Button("◄", _btn, GUILayout.Width(30f), GUILayout.Height(26f)))
                _biomeIdx = _biomeIdx <= -1 ? biomeStates - 1 : _biomeIdx - 1;
            GUILayout.Label(BiomeLabel(_biomeIdx), _label, GUILayout.Width(150f));
            if (GUILayout.Button("►", _btn, GUILayout.Width(30f), GUILayout.Height(26f)))
                _biomeIdx = _biomeIdx >= biomeStates - 1 ? -1 : _biomeIdx + 1;
            // "And earlier" has no meaning for "any" or "unknown", so the toggle appears only for
            // a real biome.
            if (_biomeIdx >= 0 && _biomeIdx < Biomes.Order.Length)
            {
                if (GUILayout.Button(_biomeAndEarlier ? Loc.T("и более ранние: да", "and earlier: on") : Loc.T("и более ранние", "and earlier"),
                                     _biomeAndEarlier ? _btnOn : _btn, GUILayout.Width(150f), GUILayout.Height(26f)))
                    _biomeAndEarlier = !_biomeAndEarlier;
            }

            if (_tab == 1)
            {
                GUILayout.Space(16);
                // Distinct categories in catalog order, recomputed each frame. UpdateFilter
                // rebuilds the same list, so _catIdx names the same category in both places.
                var cats = Catalog.Weapons.Select(x => x.Category).Distinct().ToList();
                GUILayout.Label(Loc.T("Тип:", "Type:"), _sub, GUILayout.Width(36f));
                if (GUILayout.Button("◄", _btn, GUILayout.Width(30f), GUILayout.Height(26f)))
                {
                    _catIdx = _catIdx <= -1 ? cats.Count - 1 : _catIdx - 1;
                }
                // An out-of-range index, for example after the category list shrinks, reads as
                // "any" and UpdateFilter also ignores it.
                string catLabel = (_catIdx < 0 || _catIdx >= cats.Count) ? Loc.T("любой", "any") : cats[_catIdx];
                GUILayout.Label(catLabel, _label, GUILayout.Width(150f));
                if (GUILayout.Button("►", _btn, GUILayout.Width(30f), GUILayout.Height(26f)))
                {
                    _catIdx = _catIdx >= cats.Count - 1 ? -1 : _catIdx + 1;
                }
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        /// <summary>Подпись биома на кнопке фильтра.</summary>
        private static string BiomeLabel(int idx)
        {
            // -1 is the "any" state.
            if (idx < 0) return Loc.T("любой", "any");
            // The index one past the last biome is the "unknown" state.
            if (idx >= Biomes.Order.Length) return Loc.T("<color=#a89f8c>неизвестно</color>", "<color=#a89f8c>unknown</color>");
            return Biomes.Tag(Biomes.Order[idx]);
        }

        /// <summary>Сброс всех фильтров разом: нужно, когда сузил поиск и ничего не находишь.</summary>
        private void ResetFilters()
        {
            // The tab, quality and selections are left alone; only list filters are cleared.
            _role = -1; _modIdx = -1; _catIdx = -1; _biomeIdx = -1; _biomeAndEarlier = false;
            _slot = -1; _search = string.Empty;
            GUIUtility.keyboardControl = 0; // иначе поле поиска осталось бы «в фокусе» с пустой строкой внутри
            _listScroll = Vector2.zero;
            // Forces a rebuild even in the case where the signature would come out unchanged.
            _filterSig = null;
        }

        /// <summary>
        /// Подходит ли вещь под выбранный биом.
        ///
        /// «И более ранние» показывает всё из биомов до выбранного включительно.
        /// Без галочки — только свой.
        /// </summary>
        private bool BiomeMatch(Entry e)
        {
            // With no biome chosen, every entry passes.
            if (_biomeIdx < 0) return true;

            // «Неизвестно» — вещи, у которых биом не определён.
            // Фильтр должен это показывать, иначе их будет невозможно найти вообще.
            if (_biomeIdx >= Biomes.Order.Length) return e.Biome == Heightmap.Biome.None;

            // Target biome for the real-biome states.
            var target = Biomes.Order[_biomeIdx];
            // Compares progression tiers, so choosing a biome with the toggle on shows that biome
            // and every lower-tier one. Entries with no biome are kept out and appear only under
            // "unknown".
            if (_biomeAndEarlier) return e.Biome != Heightmap.Biome.None && Biomes.Tier(e.Biome) <= Biomes.Tier(target);
            // Without the toggle, only exact matches pass.
            return e.Biome == target;
        }

        private void UpdateFilter()
        {
            // Every input that affects the result is part of the signature. For example,
            // "1|-1|2|-1|0|-1|False|bow" means weapons tab, role 2, first category, search "bow".
            // Any change to these produces a new string and a rebuild; changes to Catalog contents
            // do not.
            string sig = $"{_tab}|{_slot}|{_role}|{_modIdx}|{_catIdx}|{_biomeIdx}|{_biomeAndEarlier}|{_search}";
            if (sig == _filterSig) return;
            _filterSig = sig;

            IEnumerable<Entry> src;
            // On the weapons tab the body-part filter is ignored.
            if (_tab == 1)
            {
                src = Catalog.Weapons;
            }
            else if (_slot < 0)
            {
                src = Catalog.Armor;
            }
            else if (_slot == 0)
            {
                // "Sets" lists only grouped entries from the armor list.
                src = Catalog.Armor.Where(x => x.IsSet);
            }
            else
            {
                // Slot 1 to 3 map to helmet, chest and legs; anything else, which is slot 4, falls
                // through to Shoulder, the capes button.
                var need = _slot == 1 ? ItemDrop.ItemData.ItemType.Helmet
                         : _slot == 2 ? ItemDrop.ItemData.ItemType.Chest
                         : _slot == 3 ? ItemDrop.ItemData.ItemType.Legs
                         : ItemDrop.ItemData.ItemType.Shoulder;
                // Single-piece entries come from ArmorPieces and are matched on the type of their
                // first piece.
                src = Catalog.ArmorPieces.Where(x => x.Pieces[0].m_itemData.m_shared.m_itemType == need);
            }

            // A null mod or category means that filter is off.
            string mod = (_modIdx >= 0 && _modIdx < Catalog.Mods.Count) ? Catalog.Mods[_modIdx] : null;
            string cat = null;
            // The category is resolved against the same distinct list DrawFilters shows.
            if (_tab == 1 && _catIdx >= 0)
            {
                var cats = Catalog.Weapons.Select(x => x.Category).Distinct().ToList();
                if (_catIdx < cats.Count) cat = cats[_catIdx];
            }
            // The query is trimmed and lower-cased once, before the loop; an empty query matches
            // everything.
            string q = (_search ?? string.Empty).Trim().ToLowerInvariant();

            // All conditions must hold together. The result is copied to a list so that DrawList
            // can index rows by position.
            _filtered = src.Where(e =>
                (_role < 0 || e.Roles.Contains((Role)_role)) &&
                (mod == null || e.Mod == mod) &&
                (cat == null || e.Category == cat) &&
                BiomeMatch(e) &&
                (q.Length == 0 || e.SearchText.Contains(q))
            ).ToList();
        }

        private void DrawList(float width, float height)
        {
            GUILayout.BeginVertical(GUILayout.Width(width));

            // The count covers the whole filtered list, not only the rows drawn this frame.
            GUILayout.Label(Loc.T("Найдено: ", "Found: ") + _filtered.Count, _small);

            const float rowH = 46f;
            // 22 units go to the "Found" label above the list.
            float listH = height - 22f;
            // Horizontal bar off and vertical bar always on; the 22-unit width deduction for rows
            // below makes room for it.
            _listScroll = GUILayout.BeginScrollView(_listScroll, false, true, GUILayout.Width(width), GUILayout.Height(listH));

            // Высота всего списка задаётся одним прозрачным блоком, дальше рисуем
            // только то, что попало в видимую часть: иначе на длинном списке кадр не выдержал бы.
            GUILayout.Box(GUIContent.none, GUIStyle.none, GUILayout.Width(width - 22f), GUILayout.Height(Mathf.Max(1f, _filtered.Count * rowH)));

            // Only rows in view are drawn, with one extra row on each side. At scroll 460 and
            // listH 500 with 46-unit rows, first is 10 − 1 = 9.
            int first = Mathf.Max(0, (int)(_listScroll.y / rowH) - 1);
            // In the same example last is (960 / 46) + 1 = 21, clamped to the final index. An
            // empty list gives -1, so the loop below does not run.
            int last = Mathf.Min(_filtered.Count - 1, (int)((_listScroll.y + listH) / rowH) + 1);
            Entry selected = _tab == 0 ? _selArmor : _selWeapon;

            for (int i = first; i <= last; i++)
            {
                var e = _filtered[i];
                // Rows sit at i * rowH in scroll-content coordinates, inside the height reserved
                // by the spacer box.
                var r = new Rect(0f, i * rowH, width - 22f, rowH - 3f);
                // Selection is matched by reference, so only the exact Entry object stored by
                // Select highlights.
                bool on = ReferenceEquals(e, selected);
                // The button is drawn first and covers the whole row; the icon and labels are
                // drawn on top of it.
                if (GUI.Button(r, GUIContent.none, on ? _rowSel : _rowBtn))
                {
                    Select(e);
                }

                // иконка
                DrawSprite(new Rect(r.x + 5f, r.y + 4f, 36f, 36f), IconOf(e));

                // подписи: название крупно, под ним строчка с биомом и модом — чтобы было видно, откуда вещь
                GUI.Label(new Rect(r.x + 48f, r.y + 3f, r.width - 52f, 22f), e.Name, _label);
                // The second line shows biome, mod, and then the weapon category, the set size or
                // the lower-cased armor category.
                string extra = Biomes.Tag(e.Biome) + "  ·  " + e.Mod + "  ·  " + (e.IsWeapon ? e.Category
                             : e.IsSet ? Loc.T("сет из ", "set of ") + e.Pieces.Count
                             : e.Category.ToLowerInvariant());
                GUI.Label(new Rect(r.x + 48f, r.y + 23f, r.width - 52f, 18f), extra, _small);
            }

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        // ---------------------------------------------------------------- SELECTION

        private void Select(Entry e)
        {
            // A new selection restarts the detail scroll and quality, forces a recount and closes
            // the outfit panel.
            _detailScroll = Vector2.zero;
            _quality = 1;
            _haveTime = -10f;
            _showOutfit = false;

            // Weapons go to the hands only; the armor selection and the model's armor are left as
            // they are.
            if (e.IsWeapon)
            {
                _selWeapon = e;
                Preview.SetWeapon(e);
                return;
            }

            // Select itself clears no other slots. Pieces go onto the model on top of whatever it
            // already wears.
            _selArmor = e;
            // Если у сета несколько предметов в одной части тела — на манекен
            // ставим только первый из них.
            var bySlot = new HashSet<int>();
            // SlotOf below 0 means the piece has no place on the model. The HashSet keeps only the
            // first piece for each slot, so in a set with two helmets the second is skipped.
            foreach (var piece in e.Pieces)
            {
                int s = Preview.SlotOf(piece);
                if (s < 0 || !bySlot.Add(s)) continue;
                Preview.SetArmorPiece(piece);
            }
        }

        // ---------------------------------------------------------------- DETAILS

        private void DrawDetails(float height)
        {
            // Every path through this method closes this vertical group, including both early
            // returns.
            GUILayout.BeginVertical();

            // The outfit panel replaces the selected entry with one assembled from the model. That
            // entry is null when the model wears nothing overridden.
            Entry e = _showOutfit ? OutfitEntry() : (_tab == 0 ? _selArmor : _selWeapon);
            // This message is shown only in outfit mode; otherwise the prompt to pick an item
            // below is shown.
            if (_showOutfit && e == null)
            {
                GUILayout.Space(40);
                GUILayout.Label(Loc.T("Образ пока пустой — надень на манекен что-нибудь из списка.", "The outfit is empty: put something on the model from the list."), _label);
                GUILayout.EndVertical();
                return;
            }
            if (e == null)
            {
                GUILayout.Space(40);
                GUILayout.Label(_tab == 0
                    ? Loc.T("Выбери сет слева — он сразу появится на твоём персонаже.\n\nОружие можно примерить поверх брони: выбери сет, потом открой вкладку «Оружие».", "Pick a set on the left and it will appear on your character right away.\n\nWeapons can be tried on over armor: pick a set, then open the Weapons tab.")
                    : Loc.T("Выбери оружие слева — оно появится у персонажа в руках.\n\nСет брони, выбранный на вкладке «Броня», останется надетым.", "Pick a weapon on the left and your character will hold it.\n\nThe armor set chosen on the Armor tab stays on."), _label);
                GUILayout.EndVertical();
                return;
            }

            // 24 units are kept free below the scroll view.
            _detailScroll = GUILayout.BeginScrollView(_detailScroll, false, false, GUILayout.Height(height - 24f));

            GUILayout.BeginHorizontal();
            // A transparent box reserves 56×56 in the layout, and the icon is then drawn into that
            // rect.
            GUILayout.Box(GUIContent.none, GUIStyle.none, GUILayout.Width(56f), GUILayout.Height(56f));
            DrawSprite(GUILayoutUtility.GetLastRect(), IconOf(e));
            GUILayout.Space(8);
            GUILayout.BeginVertical();
            GUILayout.Label(e.Name, _header);
            GUILayout.Label(e.Mod + "  ·  " + (e.IsWeapon ? e.Category
                            : e.IsSet ? Loc.T("сет, частей: ", "set, pieces: ") + e.Pieces.Count : e.Category), _sub);
            // The biome is looked up for the current quality, because upgrade materials can come
            // from a different biome than the base craft.
            var src = Catalog.EntryBiome(e, _quality);
            // When quality is above 1 and that biome differs from the entry's own biome, the
            // crafting biome is added in grey.
            GUILayout.Label(Loc.T("Ресурсы из биома: ", "Materials from: ") + Biomes.Tag(src) +
                            (_quality > 1 && src != e.Biome ? Loc.T("  <color=#a89f8c>(для создания — ", "  <color=#a89f8c>(to craft: ") + Biomes.Name(e.Biome) + ")</color>" : string.Empty), _label);
            GUILayout.BeginHorizontal();
            // Role tags are shown one per role, named through RoleNames.
            foreach (var r in e.Roles) GUILayout.Label(RoleNames[(int)r], _tag, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            GUILayout.Space(8);
            DrawQuality(e);
            GUILayout.Space(6);

            // The section title changes with what is below: stats for weapons, outfit items in
            // outfit mode, set pieces otherwise.
            Section(e.IsWeapon ? Loc.T("Характеристики", "Stats") : _showOutfit ? Loc.T("Вещи образа", "Outfit items") : Loc.T("Части сета", "Set pieces"));
            if (e.IsWeapon) DrawWeaponStats(e);
            else DrawArmorPieces(e);

            // Only armor entries that carry a set effect get this section.
            if (!e.IsWeapon && e.SetEffect != null)
            {
                Section(Loc.T("Бонус сета", "Set bonus"));
                string nm = Catalog.L(e.SetEffect.m_name);
                string desc = string.Empty;
                // If the tooltip call throws, desc stays empty and only the bonus name is shown.
                try { desc = Catalog.L(e.SetEffect.GetTooltipString()); } catch { }
                // The largest set size among the pieces is shown as the number needed. A result of
                // 0 hides the hint.
                int needPieces = e.Pieces.Max(p => p.m_itemData.m_shared.m_setSize);
                GUILayout.Label($"<b>{nm}</b>" + (needPieces > 0 ? Loc.T("  (нужно частей: ", "  (pieces needed: ") + needPieces + ")" : string.Empty), _label);
                if (!string.IsNullOrEmpty(desc)) GUILayout.Label(desc.Trim(), _richBox);
            }

            DrawRecolor(e);

            Section(Loc.T("Крафт  —  всё, что нужно до уровня ", "Crafting  —  everything needed up to level ") + _quality);
            DrawCraft(e);

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        // ---------------------------------------------------------------- PREVIEW + OUTFIT

        private void DrawPreview(float width, float height)
        {
            GUILayout.BeginVertical(GUILayout.Width(width));

            // The model height is the smaller of the space left after about 410 units of controls
            // and a 1.5625 aspect. With width 380 and column height 900 that is min(490, 593.75) =
            // 490.
            float pvH = Mathf.Min(height - 110f - 300f, width * 1.5625f);
            Rect pv = GUILayoutUtility.GetRect(width, pvH, GUILayout.Width(width), GUILayout.Height(pvH));
            // The line texture drawn one unit larger behind the render gives the picture a thin
            // frame.
            GUI.DrawTexture(new Rect(pv.x - 1f, pv.y - 1f, pv.width + 2f, pv.height + 2f), _texLine);
            if (Preview.Texture != null)
            {
                // ScaleAndCrop fills the frame without distortion and trims the edges if the
                // aspect differs.
                GUI.DrawTexture(pv, Preview.Texture, ScaleMode.ScaleAndCrop, false);
            }
            else
            {
                GUI.Label(pv, Loc.T("Манекен не создан — см. LogOutput.log", "Preview model not created, see LogOutput.log"), _label);
            }

            // поворот/зум мышкой
            var ev = Event.current;
            // Mouse input is handled only over the render, so dragging elsewhere does not turn the
            // model.
            if (pv.Contains(ev.mousePosition))
            {
                if (ev.type == EventType.MouseDrag)
                {
                    // 0.6 degrees per pixel; a 100-pixel drag to the right turns the model 60
                    // degrees the other way.
                    Preview.Yaw -= ev.delta.x * 0.6f;
                    // The event is consumed, so no other control reacts to the same drag or wheel
                    // step.
                    ev.Use();
                }
                else if (ev.type == EventType.ScrollWheel)
                {
                    // Scrolling changes the camera distance by 0.12 per wheel unit, kept within
                    // 1.4–6, the same bounds as the Closer and Farther buttons.
                    Preview.Zoom = Mathf.Clamp(Preview.Zoom + ev.delta.y * 0.12f, 1.4f, 6f);
                    ev.Use();
                }
            }

            GUILayout.Space(8);
            GUILayout.BeginHorizontal();
            // Both arrows turn the model in 45-degree steps; Front and Back jump straight to 0 and
            // 180.
            if (GUILayout.Button("◄", _btn, GUILayout.Width(40f), GUILayout.Height(28f))) Preview.Yaw -= 45f;
            if (GUILayout.Button(Loc.T("Лицом", "Front"), _btn, GUILayout.Height(28f))) Preview.Yaw = 0f;
            if (GUILayout.Button(Loc.T("Спиной", "Back"), _btn, GUILayout.Height(28f))) Preview.Yaw = 180f;
            if (GUILayout.Button("►", _btn, GUILayout.Width(40f), GUILayout.Height(28f))) Preview.Yaw += 45f;
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            // A smaller Zoom value means closer, so Closer subtracts and Farther adds, each by
            // 0.5.
            if (GUILayout.Button(Loc.T("Ближе", "Closer"), _btn, GUILayout.Height(28f))) Preview.Zoom = Mathf.Max(1.4f, Preview.Zoom - 0.5f);
            if (GUILayout.Button(Loc.T("Дальше", "Farther"), _btn, GUILayout.Height(28f))) Preview.Zoom = Mathf.Min(6f, Preview.Zoom + 0.5f);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            // Drops both selections and returns every slot to the player's own gear.
            if (GUILayout.Button(Loc.T("Моя одежда", "My gear"), _btn, GUILayout.Height(28f)))
            {
                _selArmor = _selWeapon = null;
                Preview.ClearAll();
            }
            // Only the armor selection is cleared; the weapon stays in hand.
            if (GUILayout.Button(Loc.T("Без брони", "No armor"), _btn, GUILayout.Height(28f)))
            {
                _selArmor = null;
                Preview.Undress();
            }
            GUILayout.EndHorizontal();

            // -------- образ из того, что уже примерено
            DrawOutfitPanel(width);

            GUILayout.EndVertical();
        }

        /// <summary>Иконку берём с нагрудника, если он есть, иначе с первой вещи.</summary>
        private static Sprite IconOf(Entry e)
        {
            // A set is represented by its chest piece when it has one. Otherwise the first piece
            // is used, and an entry without pieces gets null here.
            var main = e.Pieces.FirstOrDefault(x => x.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Chest)
                       ?? e.Pieces.FirstOrDefault();
            var own = main != null ? main.m_itemData.m_shared.m_icons : null;
            // The piece's own first icon is preferred; e.Icon is the fallback when that icon is
            // absent.
            if (own != null && own.Length > 0 && own[0] != null) return own[0];
            return e.Icon;
        }

        /// <summary>
        /// Перекраска основного цвета вещей.
        /// </summary>
        private Texture2D[] _swatches;
        /// <summary>
        /// The swatch textures are made once, one flat 1×1 colour per preset, and kept for the
        /// window's lifetime.
        /// </summary>
        private void DrawRecolor(Entry e)
        {
            if (_swatches == null)
            {
                _swatches = new Texture2D[Recolor.Presets.Length];
                for (int i = 0; i < _swatches.Length; i++) _swatches[i] = Tex(Recolor.Presets[i].Swatch);
            }

            Section(Loc.T("Перекраска", "Recolor"));
            // The current preset is read from the first piece.
            int cur = Recolor.Get(e.Pieces[0].gameObject.name);
            // If any piece has a different preset, no swatch is highlighted, so a partly
            // recoloured set does not look uniform.
            bool mixed = e.Pieces.Any(x => Recolor.Get(x.gameObject.name) != cur);
            GUILayout.Label(Loc.T("Меняется основной цвет твоих вещей, остальное остаётся как было. Друзья с этим модом видят твои цвета, а ты — их.", "Replaces the main color of your items and keeps the rest. Friends with this mod see your colors, and you see theirs."), _small);
            GUILayout.Space(4);

            // Six swatches per row. With 14 presets the rows hold 6, 6 and 2.
            const int cols = 6;
            for (int row = 0; row * cols < Recolor.Presets.Length; row++)
            {
                GUILayout.BeginHorizontal();
                for (int i = row * cols; i < Mathf.Min(Recolor.Presets.Length, (row + 1) * cols); i++)
                {
                    var pr = Recolor.Presets[i];
                    bool on = !mixed && cur == i;
                    GUILayout.BeginVertical(GUILayout.Width(80f));
                    var r = GUILayoutUtility.GetRect(76f, 26f, GUILayout.Width(76f), GUILayout.Height(26f));
                    // The selected swatch gets a 2-unit highlight border drawn underneath it.
                    if (on) GUI.DrawTexture(new Rect(r.x - 2, r.y - 2, r.width + 4, r.height + 4), _texBtnOn);
                    GUI.DrawTexture(r, _swatches[i]);
                    // An invisible button over the swatch rect makes the colour itself clickable.
                    if (GUI.Button(r, GUIContent.none, GUIStyle.none))
                    {
                        // The preset is applied to every piece of the entry together.
                        Recolor.Set(e.Pieces, i);
                        _outfitCache = null; // образ на манекене пересобрался — кэш устарел
                    }
                    GUILayout.Label(pr.Name, on ? _sub : _small, GUILayout.Width(80f));
                    GUILayout.EndVertical();
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            GUILayout.Label("<color=#a89f8c>" + Loc.T("Первая перекраска вещи может занять секунду.", "The first recolor of an item may take a second.") + "</color>", _small);
        }

        /// <summary>
        /// Rows 0–3 line up with Preview.Slots, row 4 with the right hand and anything above with
        /// the left hand, the same order DrawOutfitPanel walks.
        /// </summary>
        private static string SlotTitle(int i)
        {
            switch (i)
            {
                case 0: return Loc.T("Голова", "Head");
                case 1: return Loc.T("Грудь", "Chest");
                case 2: return Loc.T("Ноги", "Legs");
                case 3: return Loc.T("Плащ", "Cape");
                case 4: return Loc.T("Пр. рука", "Right hand");
                default: return Loc.T("Лев. рука", "Left hand");
            }
        }

        private void DrawOutfitPanel(float width)
        {
            GUILayout.Space(8);
            GUILayout.Label(Loc.T("ОБРАЗ НА МАНЕКЕНЕ", "OUTFIT ON THE MODEL"), _sub);

            // Four armor slots followed by the right and left hands.
            for (int i = 0; i < 6; i++)
            {
                ItemDrop piece;
                bool naked;
                if (i < 4)
                {
                    piece = Preview.Slots[i];
                    naked = Preview.Naked[i];
                }
                else if (i == 4)
                {
                    piece = Preview.RightItem;
                    naked = Preview.RightEmpty;
                }
                else
                {
                    piece = Preview.LeftItem;
                    naked = Preview.LeftEmpty;
                }

                GUILayout.BeginHorizontal(GUILayout.Height(24f));
                GUILayout.Label(SlotTitle(i), _small, GUILayout.Width(78f));

                GUILayout.Box(GUIContent.none, GUIStyle.none, GUILayout.Width(22f), GUILayout.Height(22f));
                if (piece != null && piece.m_itemData.m_shared.m_icons != null && piece.m_itemData.m_shared.m_icons.Length > 0)
                {
                    DrawSprite(GUILayoutUtility.GetLastRect(), piece.m_itemData.m_shared.m_icons[0]);
                }

                // A piece shows its name. "Empty" means the slot was deliberately stripped. "Your
                // own" means nothing is overridden and the player's real gear shows.
                string name = piece != null ? Catalog.L(piece.m_itemData.m_shared.m_name)
                             : naked ? "<color=#a89f8c>" + Loc.T("пусто", "empty") + "</color>" : "<color=#a89f8c>" + Loc.T("своё", "your own") + "</color>";
                // The name takes what is left of the column after the 78-unit title, the 22-unit
                // icon and about 40 units for the clear button.
                GUILayout.Label(name, _small, GUILayout.Width(width - 78f - 22f - 40f));

                // The clear button appears only when the slot is overridden or stripped; otherwise
                // there is nothing to undo.
                if (piece != null || naked)
                {
                    if (GUILayout.Button("×", _btn, GUILayout.Width(28f), GUILayout.Height(22f)))
                    {
                        // ClearHand receives true for row 4, the right hand.
                        if (i < 4) Preview.ResetSlot(i);
                        else Preview.ClearHand(i == 4);
                    }
                }
                GUILayout.EndHorizontal();
            }

            GUILayout.Space(4);
            // Toggling the outfit panel behaves like a new selection: the scroll and quality reset
            // and a recount is forced.
            if (GUILayout.Button(_showOutfit ? Loc.T("Скрыть крафт образа", "Hide outfit crafting") : Loc.T("Крафт и статы образа", "Outfit crafting & stats"), _showOutfit ? _btnOn : _btn, GUILayout.Height(28f)))
            {
                _showOutfit = !_showOutfit;
                _detailScroll = Vector2.zero;
                _quality = 1;
                _haveTime = -10f;
            }

            GUILayout.BeginHorizontal();
            _outfitName = GUILayout.TextField(_outfitName ?? string.Empty, 30, _field, GUILayout.Height(26f));
            if (GUILayout.Button(Loc.T("Сохранить", "Save"), _btn, GUILayout.Width(100f), GUILayout.Height(26f)))
            {
                // A blank name becomes "Outfit N", with N one more than the number already saved.
                string name = string.IsNullOrWhiteSpace(_outfitName) ? Loc.T("Образ ", "Outfit ") + (Outfits.List.Count + 1) : _outfitName;
                Outfits.SaveCurrent(name);
                // The saved outfit is found by its trimmed name. If no match is found the index is
                // -1, and the check below moves it to 0.
                _outfitIdx = Outfits.List.FindIndex(x => x.Name == name.Trim());
                _outfitName = string.Empty;
                GUIUtility.keyboardControl = 0;
            }
            GUILayout.EndHorizontal();

            if (Outfits.List.Count > 0)
            {
                // Keeps the index valid after a delete or a failed lookup.
                if (_outfitIdx < 0 || _outfitIdx >= Outfits.List.Count) _outfitIdx = 0;
                GUILayout.BeginHorizontal();
                if (GUILayout.Button("◄", _btn, GUILayout.Width(30f), GUILayout.Height(26f)))
                    _outfitIdx = (_outfitIdx + Outfits.List.Count - 1) % Outfits.List.Count;
                GUILayout.Label(Outfits.List[_outfitIdx].Name, _label, GUILayout.Height(26f));
                if (GUILayout.Button("►", _btn, GUILayout.Width(30f), GUILayout.Height(26f)))
                    _outfitIdx = (_outfitIdx + 1) % Outfits.List.Count;
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();
                if (GUILayout.Button(Loc.T("Надеть", "Wear"), _btn, GUILayout.Height(26f)))
                {
                    // After the model is dressed, a recount is forced so the crafting panel is up
                    // to date.
                    Outfits.Apply(Outfits.List[_outfitIdx]);
                    _haveTime = -10f;
                }
                if (GUILayout.Button(Loc.T("Удалить", "Delete"), _btn, GUILayout.Width(100f), GUILayout.Height(26f)))
                {
                    // The index is left as it is; if it now points past the end, the clamp above
                    // fixes it next frame.
                    Outfits.Delete(_outfitIdx);
                }
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// Образ, собранный из того, что надето на манекене. Крафт и статы считаются
        /// от него: что набрал на кукле, то и описывает правая панель.
        /// </summary>
        private Entry _outfitCache;
        /// <summary>
        /// Prefab names plus the language flag that _outfitCache was built for.
        /// </summary>
        private string _outfitSig;
        /// <summary>
        /// Assembles a one-off entry from the model's overridden slots and hands, so the detail
        /// pane can show totals for the whole look.
        /// </summary>
        private Entry OutfitEntry()
        {
            var items = new List<ItemDrop>();
            for (int i = 0; i < 4; i++) if (Preview.Slots[i] != null) items.Add(Preview.Slots[i]);
            if (Preview.RightItem != null) items.Add(Preview.RightItem);
            // An item held in both hands is added only once, so its crafting cost is not counted
            // twice.
            if (Preview.LeftItem != null && Preview.LeftItem != Preview.RightItem) items.Add(Preview.LeftItem);
            // No overrides means no outfit entry, and DrawDetails shows the empty-outfit message.
            if (items.Count == 0) return null;

            // The language flag is part of the key, so switching language rebuilds the localized
            // Name and Category.
            string sig = string.Join("|", items.Select(x => x.gameObject.name).ToArray()) + Loc.Ru;
            // The cache is reused while the same items are worn and is still set; the recolor
            // click clears it to force a rebuild.
            if (sig == _outfitSig && _outfitCache != null) return _outfitCache;
            _outfitSig = sig;

            // Key "outfit" is what DrawCraft checks to word its header as the whole outfit.
            // MaxQuality is the highest maximum among the items, but never below 1.
            var e = new Entry
            {
                Key = "outfit",
                Name = Loc.T("Текущий образ", "Current outfit"),
                IsSet = true,
                Category = Loc.T("Образ", "Outfit"),
                Icon = items[0].m_itemData.m_shared.m_icons[0],
                MaxQuality = Mathf.Max(1, items.Max(x => x.m_itemData.m_shared.m_maxQuality)),
            };
            e.Pieces.AddRange(items);
            // Every distinct source mod among the items is listed, comma-separated.
            e.Mod = string.Join(", ", items.Select(x => ModResolver.Resolve(x.gameObject.name)).Distinct().ToArray());
            // Base-quality biome, like the catalog entries show in the list.
            e.Biome = Catalog.EntryBiome(e, 1);
            _outfitCache = e;
            return e;
        }

        // ---------------------------------------------------------------- QUALITY + STATS

        private void DrawQuality(Entry e)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(Loc.T("Уровень качества:", "Quality level:"), _sub, GUILayout.Width(140f));
            if (GUILayout.Button("–", _btn, GUILayout.Width(30f), GUILayout.Height(26f)))
            {
                // Lower bound 1. Changing the level also forces the next crafting draw to recount
                // instead of waiting out the 1.5 s interval.
                _quality = Mathf.Max(1, _quality - 1);
                _haveTime = -10f;
            }
            GUILayout.Label(" " + _quality + " / " + e.MaxQuality + " ", _header, GUILayout.ExpandWidth(false));
            if (GUILayout.Button("+", _btn, GUILayout.Width(30f), GUILayout.Height(26f)))
            {
                // The upper bound is the entry's MaxQuality. Pieces with a lower maximum are
                // clamped again on their own below.
                _quality = Mathf.Min(e.MaxQuality, _quality + 1);
                _haveTime = -10f;
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        private void DrawArmorPieces(Entry e)
        {
            float totalArmor = 0f;
            float totalWeight = 0f;
            float totalSpeed = 0f;
            float totalEitr = 0f;
            // Armor values are computed for the current world level.
            float worldLevel = Game.m_worldLevel;
            var player = Player.m_localPlayer;

            foreach (var piece in e.Pieces)
            {
                var shared = piece.m_itemData.m_shared;
                // Each piece is clamped to its own maximum. At quality 3, a cape with maximum 1
                // uses level 1 and its line shows "(max lvl 1)".
                int q = Mathf.Min(_quality, Mathf.Max(1, shared.m_maxQuality));
                // Armor goes through SafeArmor, so an exception from the game call does not break
                // the panel.
                float armor = SafeArmor(piece.m_itemData, q, worldLevel);
                totalArmor += armor;
                totalWeight += shared.m_weight;
                totalSpeed += shared.m_movementModifier;
                totalEitr += shared.m_eitrRegenModifier;

                GUILayout.BeginHorizontal(_section);
                GUILayout.Box(GUIContent.none, GUIStyle.none, GUILayout.Width(34f), GUILayout.Height(34f));
                DrawSprite(GUILayoutUtility.GetLastRect(), shared.m_icons[0]);
                GUILayout.BeginVertical();
                GUILayout.Label(Catalog.L(shared.m_name), _label);
                // Known is checked by the item's shared name; with no local player it reads as not
                // known.
                bool known = player != null && player.IsRecipeKnown(shared.m_name);
                // A piece with no recipe is marked as not craftable rather than known or unknown.
                bool craftable = Catalog.GetRecipe(piece) != null;
                GUILayout.Label(Catalog.SlotName(shared.m_itemType) + Loc.T("  ·  броня ", "  ·  armor ") + armor.ToString("0.#")
                                + (q < _quality ? Loc.T(" (макс. ур. ", " (max lvl ") + q + ")" : string.Empty) + "  ·  "
                                + (craftable
                                    ? (known ? Loc.T("<color=#8fd18f>рецепт открыт</color>", "<color=#8fd18f>recipe known</color>")
                                             : Loc.T("<color=#c9a26b>рецепт не открыт</color>", "<color=#c9a26b>recipe not known yet</color>"))
                                    : Loc.T("<color=#d88>не крафтится</color>", "<color=#d88>not craftable</color>")), _small);
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();

                // The put-on / take-off button is offered only for pieces that have a place on the
                // model. In outfit mode it removes the piece; otherwise it puts the piece on.
                if (Preview.SlotOf(piece) >= 0)
                {
                    if (GUILayout.Button(_showOutfit ? Loc.T("снять", "take off") : Loc.T("надеть", "put on"), _btn, GUILayout.Width(96f), GUILayout.Height(26f)))
                    {
                        if (_showOutfit) Preview.ResetSlot(Preview.SlotOf(piece));
                        else Preview.SetArmorPiece(piece);
                    }
                }

                // The key is the prefab name, the same form DrawWeaponStats uses.
                string key = "tip:" + piece.gameObject.name;
                if (GUILayout.Button(_expanded.Contains(key) ? Loc.T("скрыть", "hide") : Loc.T("подробно", "details"), _btn, GUILayout.Width(84f), GUILayout.Height(26f)))
                {
                    Toggle(key);
                }
                GUILayout.EndHorizontal();

                if (_expanded.Contains(key))
                {
                    // The game tooltip is shown at the clamped quality, matching the armor number
                    // on the line above.
                    GUILayout.Label(GameTooltip(piece, q), _richBox);
                }
            }

            GUILayout.Space(4);
            // Totals sum armor, weight, speed and eitr over all pieces. Speed and eitr appear only
            // when their sum is not about zero.
            var sb = new StringBuilder();
            sb.Append(Loc.T("Броня всего: <b>", "Total armor: <b>") + totalArmor.ToString("0.#") + "</b>");
            sb.Append(Loc.T("   ·   вес: ", "   ·   weight: ") + totalWeight.ToString("0.#"));
            if (Mathf.Abs(totalSpeed) > 0.001f) sb.Append(Loc.T("   ·   скорость: ", "   ·   speed: ") + Pct(totalSpeed));
            if (Mathf.Abs(totalEitr) > 0.001f) sb.Append(Loc.T("   ·   реген эйтра: ", "   ·   eitr regen: ") + Pct(totalEitr));
            GUILayout.Label(sb.ToString(), _label);
        }

        private void DrawWeaponStats(Entry e)
        {
            // Weapon entries are described by their first piece.
            var item = e.Pieces[0];
            var data = item.m_itemData;
            var shared = data.m_shared;
            int q = Mathf.Min(_quality, Mathf.Max(1, shared.m_maxQuality));

            var sb = new StringBuilder();
            // If GetDamage throws, the damage lines are left out and the rest of the stats still
            // show.
            try
            {
                HitData.DamageTypes dmg = data.GetDamage(q, Game.m_worldLevel);
                AddDmg(sb, Loc.T("Урон", "Damage"), dmg.m_damage);
                AddDmg(sb, Loc.T("Рубящий", "Slash"), dmg.m_slash);
                AddDmg(sb, Loc.T("Дробящий", "Blunt"), dmg.m_blunt);
                AddDmg(sb, Loc.T("Колющий", "Pierce"), dmg.m_pierce);
                AddDmg(sb, Loc.T("Огонь", "Fire"), dmg.m_fire);
                AddDmg(sb, Loc.T("Мороз", "Frost"), dmg.m_frost);
                AddDmg(sb, Loc.T("Молния", "Lightning"), dmg.m_lightning);
                AddDmg(sb, Loc.T("Яд", "Poison"), dmg.m_poison);
                AddDmg(sb, Loc.T("Дух", "Spirit"), dmg.m_spirit);
            }
            catch { }

            float block = 0f;
            // A failed block lookup leaves 0, and the block line is then hidden.
            try { block = data.GetBaseBlockPower(q); } catch { }
            if (block > 0f) sb.Append(Loc.T("Блок: <b>", "Block: <b>") + block.ToString("0.#") + "</b>\n");

            var attack = shared.m_attack;
            if (attack != null)
            {
                // Only costs above zero are listed. A percentage health cost is shown next to a
                // flat one with a % sign.
                var cost = new List<string>();
                if (attack.m_attackStamina > 0f) cost.Add(Loc.T("выносливость ", "stamina ") + attack.m_attackStamina.ToString("0.#"));
                if (attack.m_attackEitr > 0f) cost.Add(Loc.T("эйтр ", "eitr ") + attack.m_attackEitr.ToString("0.#"));
                if (attack.m_attackHealth > 0f) cost.Add(Loc.T("здоровье ", "health ") + attack.m_attackHealth.ToString("0.#"));
                if (attack.m_attackHealthPercentage > 0f) cost.Add(Loc.T("здоровье ", "health ") + attack.m_attackHealthPercentage.ToString("0.#") + "%");
                if (cost.Count > 0) sb.Append(Loc.T("Цена удара: ", "Attack cost: ") + string.Join(", ", cost.ToArray()) + "\n");
            }

            sb.Append(Loc.T("Вес: ", "Weight: ") + shared.m_weight.ToString("0.#"));
            if (Mathf.Abs(shared.m_movementModifier) > 0.001f) sb.Append(Loc.T("   ·   скорость: ", "   ·   speed: ") + Pct(shared.m_movementModifier));
            GUILayout.Label(sb.ToString(), _label);

            var player = Player.m_localPlayer;
            bool known = player != null && player.IsRecipeKnown(shared.m_name);
            bool craftable = Catalog.GetRecipe(item) != null;
            GUILayout.Label(craftable
                ? (known ? Loc.T("<color=#8fd18f>Рецепт открыт</color>", "<color=#8fd18f>Recipe known</color>")
                         : Loc.T("<color=#c9a26b>Рецепт ещё не открыт</color>", "<color=#c9a26b>Recipe not known yet</color>"))
                : Loc.T("<color=#d88>Не крафтится — только выпадает или покупается</color>", "<color=#d88>Not craftable: drop or vendor only</color>"), _small);

            string key = "tip:" + item.gameObject.name;
            if (GUILayout.Button(_expanded.Contains(key) ? Loc.T("скрыть описание игры", "hide game tooltip") : Loc.T("описание из игры", "game tooltip"), _btn, GUILayout.Width(190f), GUILayout.Height(26f)))
            {
                Toggle(key);
            }
            if (_expanded.Contains(key))
            {
                GUILayout.Label(GameTooltip(item, q), _richBox);
            }
        }

        private static void AddDmg(StringBuilder sb, string name, float v)
        {
            // Values of 0.01 or less are dropped, so only the damage types the weapon really has
            // are listed.
            if (v > 0.01f) sb.Append(name + ": <b>" + v.ToString("0.#") + "</b>\n");
        }

        private static string Pct(float v)
        {
            // 0.1 gives "+10%", -0.05 gives "-5%", and 0 gives "0%" with no sign.
            return (v > 0f ? "+" : string.Empty) + (v * 100f).ToString("0") + "%";
        }

        private static float SafeArmor(ItemDrop.ItemData d, int q, float wl)
        {
            // If the game call throws, armor is taken as linear in level: base 10 with 2 per level
            // at q 3 gives 14.
            try { return d.GetArmor(q, wl); }
            catch { return d.m_shared.m_armor + d.m_shared.m_armorPerLevel * (q - 1); }
        }

        private static string GameTooltip(ItemDrop p, int q)
        {
            try
            {
                // The game's own tooltip text is run through Catalog.L and trimmed. If it throws,
                // the exception message is shown inline.
                string tip = ItemDrop.ItemData.GetTooltip(p.m_itemData, q, true, Game.m_worldLevel, -1, false);
                return Catalog.L(tip).Trim();
            }
            catch (Exception ex)
            {
                return Loc.T("(описание недоступно: ", "(tooltip unavailable: ") + ex.Message + ")";
            }
        }

        private void Toggle(string k)
        {
            // Remove returns false when the key is absent, and the key is then added; each click
            // flips the state.
            if (!_expanded.Remove(k)) _expanded.Add(k);
        }

        // ---------------------------------------------------------------- CRAFT

        private void DrawCraft(Entry e)
        {
            // Counts are refreshed at most every 1.5 s unless _haveTime was reset to force it.
            RefreshHave();

            // Needs are merged by shared name. The order list remembers first appearance, so rows
            // keep the recipe order.
            var needs = new Dictionary<string, Need>();
            var order = new List<string>();
            var notCraftable = new List<string>();
            var recipes = new List<KeyValuePair<ItemDrop, Recipe>>();

            foreach (var piece in e.Pieces)
            {
                var recipe = Catalog.GetRecipe(piece);
                // Pieces without a recipe or resource list are collected by name and kept out of
                // the totals.
                if (recipe == null || recipe.m_resources == null)
                {
                    notCraftable.Add(Catalog.L(piece.m_itemData.m_shared.m_name));
                    continue;
                }
                recipes.Add(new KeyValuePair<ItemDrop, Recipe>(piece, recipe));
                // Each piece is clamped to its own maximum quality, just as in the stats above.
                int maxQ = Mathf.Min(_quality, Mathf.Max(1, piece.m_itemData.m_shared.m_maxQuality));
                foreach (var req in recipe.m_resources)
                {
                    if (req == null || req.m_resItem == null) continue;
                    int amount = 0;
                    // Adds the craft cost and every upgrade up to maxQ. With the SafeAmount
                    // fallback, a base of 5 and 3 per level gives 5 + 3 + 3 = 11 at quality 3.
                    for (int lvl = 1; lvl <= maxQ; lvl++) amount += SafeAmount(req, lvl);
                    if (amount <= 0) continue;
                    // Keyed by the same shared name RefreshHave uses, so the have and need counts
                    // line up.
                    string resName = req.m_resItem.m_itemData.m_shared.m_name;
                    Need need;
                    if (!needs.TryGetValue(resName, out need))
                    {
                        need = new Need { Item = req.m_resItem };
                        needs[resName] = need;
                        order.Add(resName);
                    }
                    // The same resource used by several pieces adds up into one total.
                    need.Amount += amount;
                }
            }

            // This message is shown only when no piece contributed any resource and at least one
            // piece has no recipe.
            if (needs.Count == 0 && notCraftable.Count > 0)
            {
                GUILayout.Label(Loc.T("<color=#d88>Не крафтится.</color> Скорее всего выпадает с врагов/боссов, лежит в сундуках или продаётся у торговца.", "<color=#d88>Not craftable.</color> Probably dropped by enemies or bosses, found in chests or sold by a trader."), _label);
                return;
            }

            // A radius of 0 or below means chests are not counted.
            string where = Plugin.ChestRadius.Value > 0f
                ? Loc.T("инвентарь + сундуки рядом: ", "inventory + nearby chests: ") + _chestCount
                : Loc.T("только инвентарь", "inventory only");
            GUILayout.Label(Loc.T("Итого на ", "Total for ")
                            + (e.Key == "outfit" ? Loc.T("весь образ", "the whole outfit") : e.IsSet ? Loc.T("весь сет", "the whole set") : Loc.T("предмет", "the item"))
                            + Loc.T("   <color=#a89f8c>(есть / нужно — ", "   <color=#a89f8c>(have / need: ") + where + ")</color>", _label);

            // Counts resource kinds that are short, not the number of units missing.
            int missing = 0;
            foreach (string resName in order)
            {
                var need = needs[resName];
                int have;
                // A resource that was not found keeps the default 0.
                _have.TryGetValue(resName, out have);
                bool enough = have >= need.Amount;
                if (!enough) missing++;

                GUILayout.BeginHorizontal();
                GUILayout.Box(GUIContent.none, GUIStyle.none, GUILayout.Width(26f), GUILayout.Height(26f));
                var shared = need.Item.m_itemData.m_shared;
                if (shared.m_icons != null && shared.m_icons.Length > 0)
                {
                    DrawSprite(GUILayoutUtility.GetLastRect(), shared.m_icons[0]);
                }
                GUILayout.Label(Catalog.L(shared.m_name), _label, GUILayout.Width(260f));
                // Shows which biome each resource comes from, looked up by prefab name.
                GUILayout.Label(Biomes.Tag(Biomes.Of(need.Item.gameObject.name)), _small, GUILayout.Width(130f));
                GUILayout.Label(have + " / " + need.Amount, enough ? _green : _red, GUILayout.Width(110f));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }

            GUILayout.Label(missing == 0
                ? Loc.T("<color=#8fd18f>Всего хватает!</color>", "<color=#8fd18f>You have everything!</color>")
                : Loc.T("<color=#e08a7a>Не хватает ресурсов: ", "<color=#e08a7a>Missing materials: ") + missing + Loc.T(" вид(а/ов)</color>", " kind(s)</color>"), _label);

            if (notCraftable.Count > 0)
            {
                GUILayout.Label(Loc.T("<color=#d88>Не крафтится:</color> ", "<color=#d88>Not craftable:</color> ") + string.Join(", ", notCraftable.ToArray()), _small);
            }

            GUILayout.Space(6);
            GUILayout.Label(Loc.T("По предметам:", "Per item:"), _sub);

            // Only pieces with recipes get a per-item breakdown, and each one expands on its own.
            foreach (var pair in recipes)
            {
                var piece = pair.Key;
                var recipe = pair.Value;
                var shared = piece.m_itemData.m_shared;
                int maxQ = Mathf.Min(_quality, Mathf.Max(1, shared.m_maxQuality));
                string key = "craft:" + piece.gameObject.name;
                bool open = _expanded.Contains(key);
                // The collapsed line shows the station and level needed for the highest clamped
                // level.
                string station = StationText(recipe, maxQ);
                if (GUILayout.Button((open ? "▼ " : "► ") + Catalog.L(shared.m_name) + "   <color=#a89f8c>" + station + "</color>", _rowBtn, GUILayout.Height(28f)))
                {
                    Toggle(key);
                }
                if (!open) continue;

                var sb = new StringBuilder();
                // One block per level: level 1 is the craft, later levels are upgrades, each with
                // its own materials and station.
                for (int lvl = 1; lvl <= maxQ; lvl++)
                {
                    var parts = new List<string>();
                    foreach (var req in recipe.m_resources)
                    {
                        if (req == null || req.m_resItem == null) continue;
                        int amount = SafeAmount(req, lvl);
                        if (amount > 0) parts.Add(Catalog.L(req.m_resItem.m_itemData.m_shared.m_name) + " ×" + amount);
                    }
                    var st = SafeStation(recipe, lvl);
                    string stText = st != null
                        ? Catalog.L(st.m_name) + Loc.T(" ур. ", " lvl ") + SafeStationLevel(recipe, lvl)
                        : Loc.T("без верстака", "no station");
                    sb.Append(lvl == 1 ? Loc.T("<b>Создание</b>", "<b>Craft</b>") : Loc.T("<b>Улучшение до ", "<b>Upgrade to ") + lvl + "</b>");
                    sb.Append("  <color=#a89f8c>(" + stText + ")</color>\n   ");
                    sb.Append(parts.Count > 0 ? string.Join(", ", parts.ToArray()) : "—");
                    sb.Append("\n");
                }
                // The recipe's one-ingredient flag is shown as a note under the list.
                if (recipe.m_requireOnlyOneIngredient)
                {
                    sb.Append(Loc.T("<color=#c9a26b>Нужен любой один из ингредиентов.</color>\n", "<color=#c9a26b>Any one of the ingredients is enough.</color>\n"));
                }
                GUILayout.Label(sb.ToString().TrimEnd(), _richBox);
            }
        }

        private static int SafeAmount(Piece.Requirement req, int q)
        {
            // If the game call throws, level 1 uses the base amount and higher levels use the
            // per-level amount.
            try { return req.GetAmount(q); }
            catch { return q <= 1 ? req.m_amount : req.m_amountPerLevel; }
        }

        private static CraftingStation SafeStation(Recipe r, int q)
        {
            // If the call throws, the recipe's base station is used.
            try { return r.GetRequiredStation(q); }
            catch { return r.m_craftingStation; }
        }

        private static int SafeStationLevel(Recipe r, int q)
        {
            // If the call throws, each level adds one to the minimum: minimum 2 at q 3 gives level
            // 4.
            try { return r.GetRequiredStationLevel(q); }
            catch { return r.m_minStationLevel + q - 1; }
        }

        private static string StationText(Recipe r, int maxQ)
        {
            // The recipe's own station is the fallback when the per-level lookup returns null.
            var st = SafeStation(r, maxQ);
            if (st == null) st = r.m_craftingStation;
            if (st == null) return Loc.T("без верстака", "no station");
            return Catalog.L(st.m_name) + Loc.T(", ур. ", ", lvl ") + SafeStationLevel(r, maxQ);
        }

        /// <summary>Пересчёт того, что есть у игрока и в сундуках рядом; не чаще раза в полторы секунды.</summary>
        private void RefreshHave()
        {
            // Throttled on unscaled time, so it keeps working while the game is paused or slowed.
            // Setting _haveTime to -10 always passes this check.
            if (Time.unscaledTime - _haveTime < 1.5f) return;
            _haveTime = Time.unscaledTime;
            _have.Clear();
            // The counts are cleared before the player check. Without a local player, every
            // resource then shows 0 available.
            _chestCount = 0;

            var player = Player.m_localPlayer;
            if (player == null) return;

            var inventories = new List<Inventory> { player.GetInventory() };
            float radius = Plugin.ChestRadius.Value;
            if (radius > 0f)
            {
                try
                {
                    // Scans every loaded Container and keeps those within the radius of the
                    // player.
                    foreach (var chest in UnityEngine.Object.FindObjectsOfType<Container>())
                    {
                        if (chest == null || Vector3.Distance(chest.transform.position, player.transform.position) > radius) continue;
                        var inv = chest.GetInventory();
                        if (inv == null) continue;
                        inventories.Add(inv);
                        _chestCount++;
                    }
                }
                catch { }
            }

            foreach (var inv in inventories)
            {
                if (inv == null) continue;
                foreach (var item in inv.GetAllItems())
                {
                    if (item == null || item.m_shared == null) continue;
                    int count;
                    _have.TryGetValue(item.m_shared.m_name, out count);
                    // Stacks are summed by shared name across all inventories.
                    _have[item.m_shared.m_name] = count + item.m_stack;
                }
            }
        }

        // ---------------------------------------------------------------- HELPERS

        private void Section(string title)
        {
            GUILayout.Space(10);
            GUILayout.Label(title.ToUpperInvariant(), _sub);
            Line();
            GUILayout.Space(4);
        }

        private void Line()
        {
            // A 1-unit-high box reserves the full width, and the line texture is then stretched
            // over its rect.
            GUILayout.Box(GUIContent.none, GUIStyle.none, GUILayout.Height(1f), GUILayout.ExpandWidth(true));
            Rect r = GUILayoutUtility.GetLastRect();
            GUI.DrawTexture(r, _texLine);
        }

        private static void DrawSprite(Rect r, Sprite s)
        {
            if (s == null || s.texture == null) return;
            var tex = s.texture;
            var tr = s.textureRect;
            // Converts the sprite's pixel rect to UVs. In a 1024-wide atlas, a rect at x 256 with
            // width 64 gives u 0.25 and width 0.0625.
            var uv = new Rect(tr.x / tex.width, tr.y / tex.height, tr.width / tex.width, tr.height / tex.height);
            GUI.DrawTextureWithTexCoords(r, tex, uv);
        }

        private static Texture2D Tex(Color c)
        {
            var t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            t.SetPixel(0, 0, c);
            t.Apply();
            // HideAndDontSave keeps the texture out of the scene and out of unloads of unused
            // assets; it lives until it is destroyed explicitly.
            t.hideFlags = HideFlags.HideAndDontSave;
            return t;
        }

        private void InitStyles()
        {
            // Unity's null check on _texBg also catches a destroyed texture, which triggers a full
            // rebuild.
            if (_stylesReady && _texBg != null) return;
            _stylesReady = true;

            _texBg = Tex(new Color(0.07f, 0.06f, 0.05f, 0.93f));
            _texRow = Tex(new Color(1f, 1f, 1f, 0.03f));
            _texRowHover = Tex(new Color(0.95f, 0.7f, 0.3f, 0.12f));
            _texSel = Tex(new Color(0.95f, 0.7f, 0.3f, 0.26f));
            _texBtn = Tex(new Color(0.2f, 0.17f, 0.14f, 0.95f));
            _texBtnOn = Tex(new Color(0.62f, 0.42f, 0.16f, 0.98f));
            _texLine = Tex(new Color(0.95f, 0.7f, 0.3f, 0.35f));
            _texTag = Tex(new Color(0.95f, 0.7f, 0.3f, 0.18f));
            _texField = Tex(new Color(0f, 0f, 0f, 0.45f));

            _panel = new GUIStyle(GUI.skin.box) { normal = { background = _texBg }, border = new RectOffset(0, 0, 0, 0) };
            _label = new GUIStyle(GUI.skin.label) { fontSize = 15, richText = true, wordWrap = true, normal = { textColor = Cream } };
            // Styles derived from _label start as copies of it and override only font size, colour
            // and wrapping.
            _small = new GUIStyle(_label) { fontSize = 12, wordWrap = false, clipping = TextClipping.Clip, normal = { textColor = Muted } };
            _sub = new GUIStyle(_label) { fontSize = 13, fontStyle = FontStyle.Bold, wordWrap = false, normal = { textColor = Muted } };
            _header = new GUIStyle(_label) { fontSize = 22, fontStyle = FontStyle.Bold, normal = { textColor = Gold } };
            _title = new GUIStyle(_label) { fontSize = 24, fontStyle = FontStyle.Bold, wordWrap = false, normal = { textColor = Gold } };
            _red = new GUIStyle(_label) { fontStyle = FontStyle.Bold, normal = { textColor = new Color(0.9f, 0.47f, 0.4f) } };
            _green = new GUIStyle(_label) { fontStyle = FontStyle.Bold, normal = { textColor = new Color(0.56f, 0.82f, 0.56f) } };
            _btn = new GUIStyle(GUI.skin.button)
            {
                fontSize = 14,
                richText = true,
                normal = { background = _texBtn, textColor = Cream },
                hover = { background = _texRowHover, textColor = Color.white },
                active = { background = _texBtnOn, textColor = Color.white },
                border = new RectOffset(0, 0, 0, 0)
            };
            // The "on" button shows its pressed colour in both normal and hover state, so active
            // tabs and filters stay lit.
            _btnOn = new GUIStyle(_btn)
            {
                fontStyle = FontStyle.Bold,
                normal = { background = _texBtnOn, textColor = Color.white },
                hover = { background = _texBtnOn, textColor = Color.white }
            };
            _rowBtn = new GUIStyle(_btn) { alignment = TextAnchor.MiddleLeft, padding = new RectOffset(8, 8, 4, 4), normal = { background = _texRow, textColor = Cream } };
            _rowSel = new GUIStyle(_rowBtn) { normal = { background = _texSel, textColor = Color.white } };
            _tag = new GUIStyle(_label)
            {
                fontSize = 12,
                fontStyle = FontStyle.Bold,
                wordWrap = false,
                padding = new RectOffset(8, 8, 2, 2),
                margin = new RectOffset(0, 6, 4, 0),
                normal = { background = _texTag, textColor = Gold }
            };
            // Created without a skin base, so it has only the row background and spacing.
            _section = new GUIStyle { padding = new RectOffset(4, 4, 3, 3), margin = new RectOffset(0, 0, 2, 2), normal = { background = _texRow } };
            _field = new GUIStyle(GUI.skin.textField)
            {
                fontSize = 15,
                normal = { background = _texField, textColor = Cream },
                focused = { background = _texField, textColor = Color.white }
            };
            _richBox = new GUIStyle(_label) { fontSize = 13, padding = new RectOffset(10, 10, 6, 6), normal = { background = _texField, textColor = Cream } };
        }
    }
}
