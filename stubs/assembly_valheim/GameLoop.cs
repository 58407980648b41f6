// Stand-in for the game Valheim (not the game's code): a small game loop: key input, the player's
// controller, the game menu, inventory, map, console, chat, text input and store panels, and the
// camera's mouse capture.
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZInput
{
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
}

public class PlayerController : MonoBehaviour
{
    private Player m_character;

    private void Awake()
    {
        m_character = gameObject.GetComponent<Player>();
    }

    // one metre per key press: W +z, S -z, D +x, A -x
    private void Update()
    {
        if (m_character == null || m_character != Player.m_localPlayer || !TakeInput()) return;
        float x = (ZInput.GetKeyDown(KeyCode.D) ? 1f : 0f) - (ZInput.GetKeyDown(KeyCode.A) ? 1f : 0f);
        float z = (ZInput.GetKeyDown(KeyCode.W) ? 1f : 0f) - (ZInput.GetKeyDown(KeyCode.S) ? 1f : 0f);
        if (x != 0f || z != 0f) m_character.Walk(new Vector3(x, 0f, z));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput() => !Console.IsVisible() && !TextInput.IsVisible() && !Minimap.InTextInput() && !StoreGui.IsVisible()
        && !(Chat.instance != null && Chat.instance.HasFocus());
}

public class Menu : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.Escape)) m_visible = !m_visible;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance { get; private set; }
    public bool m_visible;

    private void Awake()
    {
        instance = this;
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Hide() => m_visible = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.Tab) && !Menu.IsVisible()) m_visible = !m_visible;
    }
}

public class Minimap : MonoBehaviour
{
    public static bool m_inTextInput, m_largeMap;

    public static bool InTextInput() => m_inTextInput;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!m_inTextInput && ZInput.GetKeyDown(KeyCode.M)) m_largeMap = !m_largeMap;
    }
}

public class GameCamera : MonoBehaviour
{
    private void LateUpdate()
    {
        UpdateMouseCapture();
    }

    // the cursor is locked and hidden while the game has it, free while a menu or the inventory is shown
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        bool free = Menu.IsVisible() || InventoryGui.IsVisible();
        Cursor.lockState = free ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = free;
    }
}

public class Console : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class Chat : MonoBehaviour
{
    public static Chat instance { get; private set; }
    public bool m_hasFocus;

    private void Awake()
    {
        instance = this;
    }

    public bool HasFocus() => m_hasFocus;
}

public class TextInput : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public class StoreGui : MonoBehaviour
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}
