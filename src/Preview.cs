/*
 * Builds and drives an off-screen copy of the local player that shows chosen armor and weapons,
 * rendered by its own camera into a texture. Callers change the static slot and hand fields
 * through the setters, each of which only raises a dirty flag; the next Update writes the whole
 * outfit onto the clone's VisEquipment in one pass. Create must run before Update does anything:
 * it records the player's current look, spawns the clone far above the player, and sets up the
 * camera and two lights on a layer found free. Any slot or hand left without an override falls
 * back to that recorded look, and Destroy tears everything down again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Primerochnaya
{
    /// <summary>
    /// The mannequin: a clone of the player, Instantiate'ed with ZNetView init switched off
    /// and kept out of the game's static lists. Its equipment is shown through its
    /// VisEquipment. Rendered by a private camera into a RenderTexture.
    /// </summary>
    public static class Preview
    {
        /// <summary>
        /// Reflection handle for the Humanoid field that holds the VisEquipment; SnapshotPlayer
        /// reads the real player's visual state through it.
        /// </summary>
        private static readonly FieldInfo VisRef = AccessTools.Field(typeof(Humanoid), "m_visEquipment");

        /// <summary>
        /// Indexed the way SlotOf returns: 0 head, 1 chest, 2 legs, 3 shoulder. A null entry with
        /// Naked false means the slot shows the player's own piece.
        /// </summary>
        public static readonly ItemDrop[] Slots = new ItemDrop[4];  // equipped armor, by category
        public static readonly bool[] Naked = new bool[4];          // slot deliberately left empty
        public const int Keep = -1;
        public static ItemDrop RightItem;                           // item in the right hand
        public static ItemDrop LeftItem;                            // item in the left hand
        public static bool RightEmpty;                              // hand explicitly left free
        public static bool LeftEmpty;
        /// <summary>
        /// Added to 180 in Update, so Yaw 0 turns the clone toward the camera, which stands on the
        /// negative z side of the origin.
        /// </summary>
        public static float Yaw = 0f;                               // degrees, displayed rotation
        /// <summary>
        /// Distance of the camera from the origin along negative z, in world units.
        /// </summary>
        public static float Zoom = 3.4f;
        public static RenderTexture Texture;

        private static GameObject _clone;
        private static GameObject _camGo;
        private static GameObject _lightGo;
        private static GameObject _fillGo;
        private static VisEquipment _vis;
        private static Camera _cam;
        private static int _layer = -1;
        /// <summary>
        /// Fixed at Create as 3000 units straight above the player; Update puts the clone back here
        /// every frame.
        /// </summary>
        private static Vector3 _origin;
        /// <summary>
        /// Set by every setter; Update consumes it, so several changes in one frame cost a single
        /// ApplyEquipment.
        /// </summary>
        private static bool _dirty;
        private static int _lastLayerFix;

        // snapshot of the local player's own look (the mannequin copies it)
        private static int sHelmet, sChest, sLegs, sShoulder, sShoulderVar, sShoulderQ, sUtility;
        /// <summary>
        /// Hashes and indices copied from the player's VisEquipment by SnapshotPlayer; they are the
        /// fallback whenever a slot or hand has no override.
        /// </summary>
        private static int sRight, sRightQ, sLeft, sLeftVar, sLeftQ;
        private static int sModel, sHair, sBeard;
        private static Vector3 sSkin, sHairColor;

        public static bool WeaponActive
        {
            // True as soon as either hand carries an override or has been explicitly emptied.
            get { return RightItem != null || LeftItem != null || RightEmpty || LeftEmpty; }
        }

        /// <summary>Armor slot index for an item type: 0 head, 1 chest, 2 legs, 3 shoulder.</summary>
        public static int SlotOf(ItemDrop p)
        {
            // Any other item type gives -1, and SetArmor and SetArmorPiece skip such pieces.
            switch (p.m_itemData.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Helmet: return 0;
                case ItemDrop.ItemData.ItemType.Chest:  return 1;
                case ItemDrop.ItemData.ItemType.Legs:   return 2;
                case ItemDrop.ItemData.ItemType.Shoulder: return 3;
            }
            return -1;
        }
        public static VisEquipment Vis { get { return _vis; } }

        private static FieldInfo VisField(string n) { return AccessTools.Field(typeof(VisEquipment), n); }
        /// <summary>
        /// A field that can't be found reads as 0, which the equipment setters then receive like an
        /// empty slot.
        /// </summary>
        private static int GetInt(VisEquipment v, string n)
        {
            var f = VisField(n);
            return f != null ? (int)f.GetValue(v) : 0;
        }

        public static bool Active { get { return _clone != null; } }

        /// <summary>An armor entry fills the slots with its pieces.</summary>
        public static void SetArmor(Entry e)
        {
            // Clearing first means slots the entry has no piece for go back to the player's gear.
            // If an entry has two helmets, the first one wins because a filled slot is not
            // overwritten.
            for (int i = 0; i < 4; i++) { Slots[i] = null; Naked[i] = false; }
            if (e != null)
                foreach (var p in e.Pieces)
                {
                    int s = SlotOf(p);
                    if (s >= 0 && Slots[s] == null) Slots[s] = p;
                }
            _dirty = true;
        }

        /// <summary>Puts one armor piece into its slot.</summary>
        public static void SetArmorPiece(ItemDrop p)
        {
            int s = SlotOf(p);
            if (s < 0) return;
            Slots[s] = p; Naked[s] = false;
            _dirty = true;
        }

        /// <summary>Back to the player's own gear for that slot.</summary>
        public static void ResetSlot(int s)
        {
            // No range check: s must be 0..3 or the array access throws.
            Slots[s] = null; Naked[s] = false;
            _dirty = true;
        }

        /// <summary>Nothing in that slot.</summary>
        public static void EmptySlot(int s)
        {
            Slots[s] = null; Naked[s] = true;
            _dirty = true;
        }

        /// <summary>Weapon/shield entry (null = back to the player's own); two-handers free the other hand.</summary>
        public static void SetWeapon(Entry e)
        {
            // A null entry drops both hand overrides and both empty flags, so both hands show what
            // the player holds.
            if (e == null) { LeftItem = null; RightItem = null; RightEmpty = LeftEmpty = false; _dirty = true; return; }
            // Only the entry's first piece is used, so Pieces needs at least one element.
            var d = e.Pieces[0];
            switch (d.m_itemData.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Shield:
                    LeftItem = d; LeftEmpty = false;
                    // A shield can't go with a two-hander, so the right hand is marked empty
                    // rather than falling back to the player's own item.
                    if (RightItem != null && IsTwoHanded(RightItem)) { RightItem = null; RightEmpty = true; }
                    break;
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    // Bows and left two-handers sit in the left hand and force the right hand
                    // empty.
                    LeftItem = d; LeftEmpty = false; RightItem = null; RightEmpty = true; break;
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                    RightItem = d; RightEmpty = false; LeftItem = null; LeftEmpty = true; break;
                default:
                    RightItem = d; RightEmpty = false;
                    // A one-hander keeps a shield but drops any other left item. With a bow in the
                    // left, picking a sword leaves the left hand empty. If LeftEmpty was already
                    // set by an earlier two-hander, it stays set.
                    if (LeftItem != null && LeftItem.m_itemData.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield)
                    { LeftItem = null; LeftEmpty = true; }
                    break;
            }
            _dirty = true;
        }

        private static bool IsTwoHanded(ItemDrop d)
        {
            var t = d.m_itemData.m_shared.m_itemType;
            return t == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                || t == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft
                || t == ItemDrop.ItemData.ItemType.Bow;
        }

        public static void MarkDirty() { _dirty = true; }

        /// <summary>Back to the player's own item in one hand; the other keeps its item.</summary>
        public static void ClearHand(bool right)
        {
            if (right) { RightItem = null; RightEmpty = false; }
            else { LeftItem = null; LeftEmpty = false; }
            _dirty = true;
        }

        public static void ClearAll()
        {
            for (int i = 0; i < 4; i++) { Slots[i] = null; Naked[i] = false; }
            // Unlike Undress, this also clears Naked, so every slot and both hands revert to the
            // snapshot.
            LeftItem = null; RightItem = null; RightEmpty = LeftEmpty = false;
            _dirty = true;
        }

        /// <summary>Deliberately naked: no armor in any slot.</summary>
        public static void Undress()
        {
            // The hands are left untouched; only the four armor slots are forced empty.
            for (int i = 0; i < 4; i++) { Slots[i] = null; Naked[i] = true; }
            _dirty = true;
        }

        private static int Hash(ItemDrop d)
        {
            // Stable hash of the prefab object's name; the VisEquipment setters receive it in the
            // same place as the snapshot values.
            return d.gameObject.name.GetStableHashCode();
        }

        /// <summary>Hash of this armor slot's piece; 0 if deliberately empty, otherwise the player's own.</summary>
        static int SlotHash(int i, int fall) { return Slots[i] != null ? Hash(Slots[i]) : (Naked[i] ? 0 : fall); }

        // ------------------------------------------------------------------
        //  Lifecycle
        // ------------------------------------------------------------------

        /// <summary>Builds the mannequin. Returns false if it couldn't be built.</summary>
        public static bool Create()
        {
            // Tearing down any previous mannequin first keeps repeated Create calls from leaking
            // clones, cameras or textures.
            Destroy();
            var player = Player.m_localPlayer;
            if (player == null || ZNetScene.instance == null) return false;

            try
            {
                // The snapshot is taken before the clone exists, from the real player.
                SnapshotPlayer(player);

                var prefab = ZNetScene.instance.GetPrefab("Player");
                if (prefab == null) { Plugin.Log.LogError("Не найден префаб Player"); return false; }

                _origin = player.transform.position + new Vector3(0f, 3000f, 0f);

                // spawn with netview init disabled, so the clone registers nothing on the network
                ZNetView.m_forceDisableInit = true;
                // The finally block resets the flag even if Instantiate throws, so later spawns
                // elsewhere in the game get normal network init.
                try { _clone = UnityEngine.Object.Instantiate(prefab, _origin, Quaternion.identity); }
                finally
                {
                    ZNetView.m_forceDisableInit = false;
                }
                _clone.name = "ValhallaWardrobe_Mannequin";

                // With no rigidbody and every collider off, the clone stays where Update places it
                // and nothing collides with it.
                var rb = _clone.GetComponent<Rigidbody>();
                if (rb != null) UnityEngine.Object.Destroy(rb);
                foreach (var col in _clone.GetComponentsInChildren<Collider>(true)) col.enabled = false;
                // keep animating while the game is paused
                foreach (var a in _clone.GetComponentsInChildren<Animator>(true)) a.updateMode = AnimatorUpdateMode.UnscaledTime;

                // keep the clone out of the static lists the game iterates
                RemoveFromStaticList(typeof(Player), "s_players", _clone.GetComponent<Player>());
                // Both lists are scrubbed as well as Instances, so code that walks characters or
                // players does not reach the mannequin.
                RemoveFromStaticList(typeof(Character), "s_characters", _clone.GetComponent<Character>());
                RemoveFromInstances(_clone.GetComponent<Character>());

                _vis = _clone.GetComponent<VisEquipment>();

                // Putting the clone alone on this layer lets the private camera and lights see
                // only it, and keeps it out of cameras whose masks exclude the layer.
                _layer = FindFreeLayer();
                SetLayer(_clone, _layer);

                // 640 by 1000 portrait target with a 24-bit depth buffer and 4x MSAA.
                var tex = new RenderTexture(640, 1000, 24, RenderTextureFormat.ARGB32);
                tex.antiAliasing = 4;
                tex.Create();
                Texture = tex;

                _camGo = new GameObject("ValhallaWardrobe_Camera");
                _cam = _camGo.AddComponent<Camera>();
                _cam.clearFlags = CameraClearFlags.SolidColor;
                _cam.backgroundColor = new Color(0.10f, 0.085f, 0.07f, 1f);
                _cam.cullingMask = 1 << _layer;
                _cam.fieldOfView = 30f;
                _cam.nearClipPlane = 0.05f;
                _cam.farClipPlane = 50f;
                _cam.targetTexture = tex;
                _cam.allowHDR = false;
                // A lower depth than the usual cameras makes it render before them each frame.
                _cam.depth = -50f;

                _lightGo = new GameObject("ValhallaWardrobe_Key");
                var key = _lightGo.AddComponent<Light>();
                key.type = LightType.Directional;
                key.intensity = 1.25f;
                key.color = new Color(1f, 0.93f, 0.82f);
                key.cullingMask = 1 << _layer;
                key.shadows = LightShadows.None;

                _fillGo = new GameObject("ValhallaWardrobe_Fill");
                var fill = _fillGo.AddComponent<Light>();
                fill.type = LightType.Directional;
                fill.intensity = 0.55f;
                fill.color = new Color(0.7f, 0.78f, 1f);
                fill.cullingMask = 1 << _layer;
                fill.shadows = LightShadows.None;

                // Appearance is applied once here; equipment goes through the dirty flag and the
                // immediate Update, so the texture is ready for the first drawn frame.
                ApplyAppearance();
                _dirty = true;
                Update();
                return true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Не удалось создать манекен: " + e);
                // Cleans up whatever was created before the failure.
                Destroy();
                return false;
            }
        }

        public static void Destroy()
        {
            if (_clone != null) UnityEngine.Object.Destroy(_clone);
            if (_camGo != null) UnityEngine.Object.Destroy(_camGo);
            if (_lightGo != null) UnityEngine.Object.Destroy(_lightGo);
            if (_fillGo != null) UnityEngine.Object.Destroy(_fillGo);
            // Release frees the texture's GPU memory before the object itself is destroyed.
            if (Texture != null) { Texture.Release(); UnityEngine.Object.Destroy(Texture); }
            _fillGo = null; _lightGo = null;
            _camGo = null; _clone = null; _vis = null; _cam = null; Texture = null;
        }

        // ------------------------------------------------------------------
        //  Per-frame
        // ------------------------------------------------------------------

        public static void Update()
        {
            // Does nothing before Create or after Destroy.
            if (_clone == null || _vis == null) return;
            _clone.transform.position = _origin;
            _clone.transform.rotation = Quaternion.Euler(0f, 180f + Yaw, 0f);

            if (_dirty) { _dirty = false; ApplyEquipment(); }

            // Every few frames the whole hierarchy is set to the layer again, so child objects
            // that appear after Create still render in the preview. For example, after a change at
            // frame 100, the next pass happens at frame 106.
            if (Time.frameCount - _lastLayerFix > 5) { _lastLayerFix = Time.frameCount; SetLayer(_clone, _layer); }

            // camera frames the whole figure regardless of which gear is worn
            float pelvis = 1f;
            // Fixed framing: looking at 1 unit above the origin from 1.15 up and Zoom back, so
            // with Zoom 3.4 the camera sits at (0, 1.15, -3.4) from the origin.
            var target = _origin + Vector3.up * pelvis;
            var camPos = _origin + new Vector3(0f, pelvis + 0.15f, -Zoom);
            _camGo.transform.position = camPos;
            _camGo.transform.rotation = Quaternion.LookRotation(target - camPos, Vector3.up);
            _lightGo.transform.rotation = Quaternion.Euler(35f, 25f, 0f);
            _fillGo.transform.rotation = Quaternion.Euler(15f, 160f, 0f);
        }

        // ------------------------------------------------------------------
        //  Private helpers
        // ------------------------------------------------------------------

        private static void SnapshotPlayer(Player p)
        {
            var v = VisRef.GetValue(p) as VisEquipment;
            // Without a VisEquipment the snapshot keeps whatever values it had before.
            if (v == null) return;
            sHelmet = GetInt(v, "m_helmetItem");
            sChest = GetInt(v, "m_chestItem");
            sLegs = GetInt(v, "m_legItem");
            sShoulder = GetInt(v, "m_shoulderItem");
            sShoulderVar = GetInt(v, "m_shoulderItemVariant");
            sShoulderQ = GetInt(v, "m_shoulderItemQuality");
            sUtility = GetInt(v, "m_utilityItem");
            sRight = GetInt(v, "m_rightItem");
            sRightQ = GetInt(v, "m_rightItemQuality");
            sLeft = GetInt(v, "m_leftItem");
            sLeftVar = GetInt(v, "m_leftItemVariant");
            sLeftQ = GetInt(v, "m_leftItemQuality");
            sModel = GetInt(v, "m_modelIndex");
            sHair = GetInt(v, "m_hairItem");
            sBeard = GetInt(v, "m_beardItem");
            var s = VisField("m_skinColor"); var c = VisField("m_hairColor");
            if (s != null) sSkin = (Vector3)s.GetValue(v);
            if (c != null) sHairColor = (Vector3)c.GetValue(v);
        }

        private static void ApplyAppearance()
        {
            try
            {
                _vis.SetModel(sModel);
                _vis.SetSkinColor(sSkin);
                _vis.SetHairColor(sHairColor);
                _vis.SetHairItem(sHair);
                _vis.SetBeardItem(sBeard);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Внешность не скопирована: " + e.Message); }
        }

        private static void ApplyEquipment()
        {
            try
            {
                _vis.SetHelmetItem(SlotHash(0, sHelmet));
                _vis.SetChestItem(SlotHash(1, sChest));
                _vis.SetLegItem(SlotHash(2, sLegs));
                // An override shoulder piece uses variant 0 and quality 1. The fallback clamps
                // quality to at least 1, so a snapshot value of 0 becomes 1.
                if (Slots[3] != null) _vis.SetShoulderItem(Hash(Slots[3]), 0, 1);
                else _vis.SetShoulderItem(Naked[3] ? 0 : sShoulder, sShoulderVar, Math.Max(1, sShoulderQ));
                // The utility slot always shows the player's own item; it has no override.
                _vis.SetUtilityItem(sUtility);

                if (RightItem != null) _vis.SetRightItem(Hash(RightItem), 1);
                else _vis.SetRightItem(RightEmpty ? 0 : sRight, Math.Max(1, sRightQ));
                if (LeftItem != null) _vis.SetLeftItem(Hash(LeftItem), 0, 1);
                else _vis.SetLeftItem(LeftEmpty ? 0 : sLeft, sLeftVar, Math.Max(1, sLeftQ));
                // Back items are cleared so sheathed weapons never show on the mannequin.
                _vis.SetRightBackItem(0, 1);
                _vis.SetLeftBackItem(0, 0, 1);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Не удалось надеть вещи на манекен: " + e.Message); }
        }

        /// <summary>A render layer nothing else in the scene uses.</summary>
        private static int FindFreeLayer()
        {
            // Scans from 31 down to 8 for a layer with no name. If all are named it still returns
            // 31, sharing that layer with whatever uses it.
            for (int i = 31; i >= 8; i--)
                if (string.IsNullOrEmpty(LayerMask.LayerToName(i))) return i;
            return 31;
        }

        private static void SetLayer(GameObject go, int layer)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
        }

        /// <summary>Removes an object from a static list field.</summary>
        private static void RemoveFromStaticList(Type t, string field, object item)
        {
            if (item == null) return;
            try
            {
                var f = AccessTools.Field(t, field);
                var list = f != null ? f.GetValue(null) as IList : null;
                // The loop removes repeated entries until none is left.
                if (list != null) while (list.Contains(item)) list.Remove(item);
            }
            catch { }
        }

        // removes the character from Character.Instances
        private static void RemoveFromInstances(Character c)
        {
            if (c == null) return;
            try
            {
                // Instances is a static property, read with a null target.
                var p = AccessTools.Property(typeof(Character), "Instances");
                var list = p != null ? p.GetValue(null, null) as IList : null;
                if (list != null) while (list.Contains(c)) list.Remove(c);
            }
            catch { }
        }
    }
}
