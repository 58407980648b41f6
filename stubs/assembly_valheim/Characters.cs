// Stand-in for the game Valheim (not the game's code): characters, humanoids and players with their
// static lists, and the network view whose ZDO carries synced string values.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public static List<Character> s_characters = new List<Character>();
    public float m_health = 100f;

    public static List<Character> Instances => s_characters;

    protected virtual void Awake()
    {
        s_characters.Add(this);
    }

    protected virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public bool IsDead() => m_health <= 0f;
}

public class Humanoid : Character
{
    public VisEquipment m_visEquipment;
    public Inventory m_inventory = new Inventory();

    protected override void Awake()
    {
        base.Awake();
        m_visEquipment = gameObject.GetComponent<VisEquipment>();
    }

    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static List<Player> s_players = new List<Player>();
    public HashSet<string> m_knownRecipes = new HashSet<string>();

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    public bool IsRecipeKnown(string name) => m_knownRecipes.Contains(name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput() => !IsDead() && !Menu.IsVisible() && !InventoryGui.IsVisible();

    // PlayerController's step: taken only while this player takes input
    internal void Walk(Vector3 step)
    {
        if (TakeInput())
        {
            transform.position = transform.position + step;
        }
    }
}

public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;
    public ZDO m_zdo;

    private void Awake()
    {
        m_zdo = m_forceDisableInit ? null : new ZDO();
    }

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;
}

public class ZDO
{
    public Dictionary<string, string> m_strings = new Dictionary<string, string>();

    public string GetString(string name, string defaultValue = "") => m_strings.TryGetValue(name, out string v) ? v : defaultValue;

    public void Set(string name, string value)
    {
        m_strings[name] = value;
    }
}
