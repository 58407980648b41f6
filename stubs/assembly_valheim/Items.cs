// Stand-in for the game Valheim (not the game's code): items and their stats, the stable name hash,
// recipes and requirements, crafting stations, inventories and chests.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class StringExtensionMethods
{
    // FNV-1a over the UTF-16 code units: the same name gives the same hash in every run
    public static int GetStableHashCode(this string str)
    {
        uint h = 2166136261;
        foreach (char c in str)
        {
            h = (h ^ c) * 16777619;
        }
        return (int)h;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;

        public enum ItemType { None, Material, OneHandedWeapon, Bow, Shield, Helmet, Chest, Legs, TwoHandedWeapon, Shoulder, TwoHandedWeaponLeft, Utility, Misc }

        public class SharedData
        {
            public string m_name = "", m_description = "", m_setName = "";
            public ItemType m_itemType;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxQuality = 1, m_setSize;
            public float m_weight, m_armor, m_armorPerLevel, m_movementModifier, m_eitrRegenModifier;
            public float m_blockPower, m_blockPowerPerLevel;
            public HitData.DamageTypes m_damages, m_damagesPerLevel;
            public Material m_armorMaterial;
            public StatusEffect m_setStatusEffect;
            public Skills.SkillType m_skillType;
            public Attack m_attack;
        }

        public float GetArmor(int quality, float worldLevel) => m_shared.m_armor + m_shared.m_armorPerLevel * (quality - 1);

        public float GetBaseBlockPower(int quality) => m_shared.m_blockPower + m_shared.m_blockPowerPerLevel * (quality - 1);

        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            HitData.DamageTypes b = m_shared.m_damages, p = m_shared.m_damagesPerLevel;
            int n = quality - 1;
            return new HitData.DamageTypes
            {
                m_damage = b.m_damage + p.m_damage * n, m_blunt = b.m_blunt + p.m_blunt * n,
                m_slash = b.m_slash + p.m_slash * n, m_pierce = b.m_pierce + p.m_pierce * n,
                m_fire = b.m_fire + p.m_fire * n, m_frost = b.m_frost + p.m_frost * n,
                m_lightning = b.m_lightning + p.m_lightning * n, m_poison = b.m_poison + p.m_poison * n,
                m_spirit = b.m_spirit + p.m_spirit * n,
            };
        }

        // plain text from the item's data; $tokens are left for the caller to localize
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool compact = false)
        {
            SharedData s = item.m_shared;
            CultureInfo inv = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            if (!compact && !string.IsNullOrEmpty(s.m_description))
            {
                sb.Append(s.m_description).Append("\n\n");
            }
            sb.Append("Quality: ").Append(qualityLevel).Append(" / ").Append(s.m_maxQuality).Append('\n');
            float weight = s.m_weight * (stackOverride >= 0 ? stackOverride : item.m_stack);
            sb.Append("Weight: ").Append(weight.ToString("0.#", inv)).Append('\n');
            HitData.DamageTypes d = item.GetDamage(qualityLevel, worldLevel);
            string[] names = { "Armor", "Block", "Damage", "Blunt", "Slash", "Pierce", "Fire", "Frost", "Lightning", "Poison", "Spirit" };
            float[] values =
            {
                item.GetArmor(qualityLevel, worldLevel), item.GetBaseBlockPower(qualityLevel), d.m_damage, d.m_blunt,
                d.m_slash, d.m_pierce, d.m_fire, d.m_frost, d.m_lightning, d.m_poison, d.m_spirit,
            };
            for (int i = 0; i < names.Length; i++)
            {
                if (values[i] > 0f)
                {
                    sb.Append(names[i]).Append(": ").Append(values[i].ToString("0.#", inv)).Append('\n');
                }
            }
            if (!string.IsNullOrEmpty(s.m_setName))
            {
                sb.Append("Set: ").Append(s.m_setName).Append(" (").Append(s.m_setSize).Append(" pieces)\n");
            }
            return sb.ToString();
        }
    }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_fire, m_frost, m_lightning, m_poison, m_spirit;
    }
}

public class Attack
{
    public float m_attackStamina, m_attackHealth, m_attackHealthPercentage, m_attackEitr;
}

public class StatusEffect
{
    public string m_name = "", m_tooltip = "";

    public string GetTooltipString() => m_tooltip;
}

public class Skills : MonoBehaviour
{
    public enum SkillType { None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic, Unarmed, Pickaxes, WoodCutting, Crossbows, Fishing }
}

public class Recipe
{
    public ItemDrop m_item;
    public bool m_enabled = true, m_requireOnlyOneIngredient;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];

    public CraftingStation GetRequiredStation(int quality) => m_craftingStation;

    public int GetRequiredStationLevel(int quality) => m_minStationLevel + quality - 1;
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1, m_amountPerLevel = 1;

        /// <summary>
        /// Above quality 1 the game multiplies m_amountPerLevel by quality minus 1, so quality 3
        /// with 4 per level costs 8 there but 4 here.
        /// </summary>
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : m_amountPerLevel;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
}

public class Container : MonoBehaviour
{
    public Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}
