// Stand-in for the game Valheim (not the game's code): the item and prefab databases, localization,
// the world level, biomes and the world's item sources (vegetation, spawns, drops, conversions).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(go => go != null && go.name == name);

    public GameObject GetItemPrefab(int hash) => m_items.Find(go => go != null && go.name.GetStableHashCode() == hash);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance { get; private set; }
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(string name) => m_prefabs.Find(go => go != null && go.name == name);
}

public class Localization
{
    private static Localization s_instance;
    private static readonly Regex Token = new Regex(@"\$[A-Za-z0-9_]+");
    public string m_language = "English";
    public Dictionary<string, Dictionary<string, string>> m_translations = new Dictionary<string, Dictionary<string, string>>();

    public static Localization instance => s_instance ?? (s_instance = new Localization());

    public string GetSelectedLanguage() => m_language;

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || !m_translations.TryGetValue(m_language, out var words)) return text;
        // An unknown $token is left as written here; Valheim's Localization instead shows the word
        // in square brackets.
        return Token.Replace(text, m => words.TryGetValue(m.Value.Substring(1), out string w) ? w : m.Value);
    }
}

public class Game : MonoBehaviour
{
    public static int m_worldLevel;
}

public class Heightmap : MonoBehaviour
{
    [System.Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance { get; private set; }
    public List<ZoneVegetation> m_vegetation = new List<ZoneVegetation>();

    public class ZoneVegetation
    {
        public bool m_enable = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }

    private void Awake()
    {
        instance = this;
    }
}

public class SpawnSystem : MonoBehaviour
{
    public class SpawnData
    {
        public bool m_enabled = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class DropTable
{
    public List<DropData> m_drops = new List<DropData>();

    public struct DropData
    {
        public GameObject m_item;
    }
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();

    public class Drop
    {
        public GameObject m_prefab;
    }
}

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public DropTable m_extraDrops;
}

public class MineRock : MonoBehaviour
{
    public DropTable m_dropItems;
}

public class MineRock5 : MonoBehaviour
{
    public DropTable m_dropItems;
}

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed;
}

public class Destructible : MonoBehaviour
{
    public GameObject m_spawnWhenDestroyed;
}

public class TreeBase : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed;
    public GameObject m_logPrefab;
}

public class TreeLog : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed;
    public GameObject m_subLogPrefab;
}

public class Smelter : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion
    {
        public ItemDrop m_from, m_to;
    }
}

public class CookingStation : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion
    {
        public ItemDrop m_from, m_to;
    }
}

public class Fermenter : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion
    {
        public ItemDrop m_from, m_to;
    }
}
