// Stand-in for Unity's engine (not Unity's code): time, keyboard input, key codes, cursor, screen size,
// layer names and loaded asset bundles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// This is the frame count at a fixed 60 frames per second, so 120 frames read as 2
        /// seconds, while Unity measures real elapsed time.
        /// </summary>
        public static float unscaledTime => frameCount / 60f;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown, Delete,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Mouse0, Mouse1, Mouse2,
    }

    public class Input
    {
        internal static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public class Screen
    {
        public static int width => Host.ScreenWidth;
        public static int height => Host.ScreenHeight;
    }

    public struct LayerMask
    {
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only layers 0 to 5 have names here, while Unity also returns the names that project
        /// settings give layers 6 to 31.
        /// </summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < s_names.Length ? s_names[layer] : string.Empty;
    }

    public sealed class AssetBundle : Object
    {
        internal static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        readonly string[] _assets;

        internal AssetBundle(string name, string[] assets)
        {
            this.name = name;
            _assets = assets ?? new string[0];
        }

        // a bundle of scenes only
        public bool isStreamedSceneAssetBundle
            => _assets.Length > 0 && Array.TrueForAll(_assets, a => a.EndsWith(".unity", StringComparison.OrdinalIgnoreCase));
        public string[] GetAllAssetNames() => (string[])_assets.Clone();
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_loaded.FindAll(b => b != null);
    }
}
