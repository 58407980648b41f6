// Host-side control of the Unity stand-in (not Unity's code, not part of Unity's API): what the engine and
// its player loop do for a game: assets, hierarchy, frames, keys, and the recorded, clickable IMGUI pass.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        public sealed class GuiControl
        {
            public int Index;
            public string Kind;
            public string Text;
            public Rect? Rect;
        }

        public static int ScreenWidth = 1920, ScreenHeight = 1080;

        // input waiting for the next frame
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static int s_click = -1;
        static Vector2? s_clickAt;
        static readonly Dictionary<int, string> s_types = new Dictionary<int, string>();
        static EventType? s_event;
        static Vector2 s_eventAt, s_eventDelta;

        public static List<GuiControl> Controls => GUI.s_rec;

        public static GameObject Asset(GameObject go)
        {
            foreach (var g in go.Tree()) g._asset = true;
            return go;
        }

        public static void Parent(GameObject child, GameObject parent) => child.SetParent(parent);
        public static List<GameObject> Children(GameObject go) => new List<GameObject>(go._children);
        public static Material NewMaterial(string name) => new Material(name);

        public static AssetBundle LoadBundle(string name, params string[] assetNames)
        {
            var b = new AssetBundle(name, assetNames);
            AssetBundle.s_loaded.Add(b);
            return b;
        }

        public static void Reset()
        {
            foreach (var g in GameObject.All.ToArray()) if (!g._asset) Object.Destroy(g);
            GameObject.All.Clear();
            AssetBundle.s_loaded.Clear();
            s_keys.Clear();
            Input.s_down.Clear();
            ClearGuiInput();
            GUI.s_rec.Clear();
            Time.frameCount = 0;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            RenderTexture.active = null;
            GUI.matrix = Matrix4x4.Identity;
            GUIUtility.keyboardControl = 0;
            Event.current = new Event();
            ScreenWidth = 1920;
            ScreenHeight = 1080;
        }

        public static void Frame()
        {
            Time.frameCount++;
            Input.s_down.Clear();
            Input.s_down.UnionWith(s_keys);
            s_keys.Clear();
            Run(Object.Update);
            Run(Object.LateUpdate);

            GUI.s_rec.Clear();
            GUI.s_nextY = 100000f;
            GUI.s_last = default(Rect);
            GUI.s_click = s_click;
            GUI.s_clickAt = s_clickAt;
            GUI.s_taken = false;
            foreach (var kv in s_types) GUI.s_types[kv.Key] = kv.Value;
            Event.current = new Event();
            if (s_event.HasValue)
            {
                Event.current.type = s_event.Value;
                Event.current.mousePosition = s_eventAt;
                Event.current.delta = s_eventDelta;
            }
            ClearGuiInput();
            // Unity calls OnGUI several times a frame, once for each event such as Layout and
            // Repaint; this stub calls it once a frame, after LateUpdate, with a single Event.
            Run(Object.OnGUI);

            GUI.s_click = -1;
            GUI.s_clickAt = null;
            GUI.s_types.Clear();
            Input.s_down.Clear();
        }

        // the message on every live behaviour of the scene, as they stand when the pass starts
        static void Run(int message)
        {
            var live = new List<Component>();
            foreach (var g in GameObject.All)
                if (!g._dead && !g._asset) live.AddRange(g._comps.FindAll(c => c is MonoBehaviour));
            foreach (var c in live) Object.Send(c, message);
        }

        static void ClearGuiInput()
        {
            s_click = -1;
            s_clickAt = null;
            s_types.Clear();
            s_event = null;
        }

        public static void Press(KeyCode key) => s_keys.Add(key);

        static Vector2? Centre(int index)
        {
            if (index < 0 || index >= Controls.Count || !Controls[index].Rect.HasValue) return null;
            var r = Controls[index].Rect.Value;
            return new Vector2(r.x + r.width / 2f, r.y + r.height / 2f);
        }

        public static void Click(int index)
        {
            s_click = index;
            s_clickAt = Centre(index);
        }

        public static bool Click(string caption)
        {
            var c = Controls.Find(x => x.Kind == "button" && x.Text == caption);
            if (c != null) Click(c.Index);
            return c != null;
        }

        public static void Type(int index, string text) => s_types[index] = text ?? string.Empty;
        public static void Drag(int index, float dx) => Mouse(index, EventType.MouseDrag, new Vector2(dx, 0f));
        public static void Scroll(int index, float dy) => Mouse(index, EventType.ScrollWheel, new Vector2(0f, dy));

        static void Mouse(int index, EventType type, Vector2 delta)
        {
            s_event = type;
            s_eventAt = Centre(index) ?? new Vector2(-100000f, -100000f);
            s_eventDelta = delta;
        }
    }
}
