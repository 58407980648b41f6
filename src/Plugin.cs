using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Primerochnaya
{
    /// <summary>
    /// "Примерочная" — outfit wardrobe for Valheim: try gear on a mannequin.
    /// </summary>
    [BepInPlugin(Guid, "Valhalla Wardrobe", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "tornelia.valhallawardrobe";
        public const string Version = "1.6.0";

        public static ManualLogSource Log;
        public static Plugin Instance;
        public static ConfigEntry<KeyCode> Hotkey;
        public static ConfigEntry<float> ChestRadius;
        public static ConfigEntry<float> UiScale;
        public static ConfigEntry<string> Language;

        public Window Ui = new Window();
        private Harmony _harmony;

        // last ObjectDB we recoloured for; a new instance means recipes were rebuilt
        private ObjectDB _recoloredFor;

        private void Awake()
        {
            Instance = this;
            Log      = Logger;

            Hotkey = Config.Bind("General", "Hotkey", KeyCode.F9,
                "Open/close Valhalla Wardrobe / Открыть или закрыть окно");
            ChestRadius = Config.Bind("Crafting", "Chest radius", 30f,
                "Chests within this radius count toward have/need (0 = inventory only) / Радиус сундуков для счётчика «есть / нужно»");
            UiScale = Config.Bind("General", "UI scale", 1.0f,
                "Window size multiplier / Масштаб окна");
            Language = Config.Bind("General", "Language", "Auto",
                new ConfigDescription("Interface language / Язык интерфейса: Auto follows the game language",
                                       new AcceptableValueList<string>("Auto", "English", "Russian")));

            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(Plugin).Assembly);

            Log.LogInfo("Valhalla Wardrobe загружен. Клавиша: " + Hotkey.Value);
        }

        private void OnDestroy()
        {
            Preview.Destroy();
            if (_harmony != null) _harmony.UnpatchSelf();
        }

        /// <summary>Is some other game UI grabbing the keyboard (chat, console, menus)?</summary>
        private static bool OtherUiBusy()
        {
            if (global::Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible() || Minimap.InTextInput() || StoreGui.IsVisible())
                return true;
            if (Chat.instance != null && Chat.instance.HasFocus()) return true;
            return false;
        }

        private void Update()
        {
            // a new ObjectDB instance means rebuilt recipes, so recolour again
            if (Player.m_localPlayer != null && ObjectDB.instance != null && ObjectDB.instance != _recoloredFor)
            {
                _recoloredFor = ObjectDB.instance;
                try { Recolor.ApplyAll(); }
                catch (Exception e) { Log.LogWarning("Recolor: " + e.Message); }
            }
            if (Player.m_localPlayer != null) Recolor.Tick();

            if (Player.m_localPlayer == null)
            {
                if (Ui.Open) Ui.Close();
                return;
            }

            bool pressed;
            try { pressed = ZInput.GetKeyDown(Hotkey.Value, false); }
            catch { pressed = Input.GetKeyDown(Hotkey.Value); }

            if (Ui.Open)
            {
                // close on the hotkey, Esc, or death
                if (pressed || ZInput.GetKeyDown(KeyCode.Escape, false))
                    Ui.Close();
                else if (Player.m_localPlayer.IsDead())
                    Ui.Close();
            }
            else if (pressed && !OtherUiBusy())
            {
                // one view at a time: hide the inventory before showing the window
                if (InventoryGui.IsVisible()) InventoryGui.instance.Hide();
                Ui.Show();
            }
        }

        /// <summary>Runs after the game's animator.</summary>
        private void LateUpdate()
        {
            if (Ui.Open) Preview.Update();
        }

        private void OnGUI()
        {
            if (Ui.Open) Ui.Draw();
        }

        // ------------------------------------------------------------------
        //  Patches
        // ------------------------------------------------------------------

        // vanilla item names (before the wardrobe adds its sets), for the foreign-item filter
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDBAwake
        {
            private static bool _recorded;

            [HarmonyPriority(Priority.VeryHigh)]
            private static void Prefix(ObjectDB __instance)
            {
                if (_recorded || __instance.m_items == null) return;
                _recorded = true;
                foreach (var go in __instance.m_items)
                    if (go != null) Catalog.VanillaNames.Add(go.name);
            }
        }

        // swallow player input while the window is open (the character doesn't walk behind it)
        [HarmonyPatch(typeof(PlayerController), "TakeInput")]
        private static class BlockControllerInput
        {
            private static bool Prefix(ref bool __result)
            {
                if (Plugin.Instance == null || !Plugin.Instance.Ui.Open) return true;
                __result = false;
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), "TakeInput")]
        private static class BlockPlayerInput
        {
            private static bool Prefix(ref bool __result)
            {
                if (Plugin.Instance == null || !Plugin.Instance.Ui.Open) return true;
                __result = false;
                return false;
            }
        }

        // keep the mouse cursor free while the window is open
        [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
        private static class FreeCursor
        {
            private static void Postfix()
            {
                if (Plugin.Instance == null || !Plugin.Instance.Ui.Open) return;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }

        // Esc must close only our window, not the game menu
        // (also on the frame the window was closed)
        [HarmonyPatch(typeof(Menu), "Update")]
        private static class NoEscMenu
        {
            private static bool Prefix()
            {
                return Plugin.Instance == null
                    || (!Plugin.Instance.Ui.Open && Plugin.Instance.Ui.ClosedFrame != Time.frameCount);
            }
        }

        // skip the inventory and map updates while our window is open
        [HarmonyPatch(typeof(InventoryGui), "Update")]
        private static class NoInventoryWhileOpen
        {
            private static bool Prefix() => Plugin.Instance == null || !Plugin.Instance.Ui.Open;
        }

        [HarmonyPatch(typeof(Minimap), "Update")]
        private static class NoMapWhileOpen
        {
            private static bool Prefix() => Plugin.Instance == null || !Plugin.Instance.Ui.Open;
        }
    }
}
