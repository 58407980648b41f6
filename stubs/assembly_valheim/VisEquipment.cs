// Stand-in for the game Valheim (not the game's code): VisEquipment, which shows what a character wears.
// Set*Item store the wanted item hashes; LateUpdate equips every slot whose hash changed, by copying the
// item prefab's visual children under this object and painting chest/leg art on the body's material.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    public static List<VisEquipment> s_instances = new List<VisEquipment>();
    public bool m_isPlayer;
    public ZNetView m_nview;
    public SkinnedMeshRenderer m_bodyModel;
    private Material m_bodyMaterial; // the body's own material before any armour art was put on it

    public int m_modelIndex, m_hairItem, m_beardItem;
    public Vector3 m_skinColor, m_hairColor;
    public int m_helmetItem, m_chestItem, m_legItem, m_utilityItem;
    public int m_shoulderItem, m_shoulderItemVariant, m_shoulderItemQuality;
    public int m_rightItem, m_rightItemQuality;
    public int m_leftItem, m_leftItemVariant, m_leftItemQuality;
    public int m_leftBackItem, m_rightBackItem;

    public int m_currentHelmetItemHash, m_currentChestItemHash, m_currentLegItemHash, m_currentShoulderItemHash;
    public int m_currentUtilityItemHash, m_currentRightItemHash, m_currentLeftItemHash;
    public int m_currentLeftBackItemHash, m_currentRightBackItemHash;

    public GameObject m_helmetItemInstance, m_rightItemInstance, m_leftItemInstance, m_leftBackItemInstance, m_rightBackItemInstance;
    public List<GameObject> m_chestItemInstances = new List<GameObject>(), m_legItemInstances = new List<GameObject>();
    public List<GameObject> m_shoulderItemInstances = new List<GameObject>(), m_utilityItemInstances = new List<GameObject>();

    public static List<VisEquipment> Instances => s_instances;

    private void Awake()
    {
        m_nview = gameObject.GetComponent<ZNetView>();
        m_isPlayer |= gameObject.GetComponent<Player>() != null;
        s_instances.Add(this);
    }

    private void OnDestroy()
    {
        s_instances.Remove(this);
    }

    public void SetModel(int index) => m_modelIndex = index;
    public void SetSkinColor(Vector3 color) => m_skinColor = color;
    public void SetHairColor(Vector3 color) => m_hairColor = color;
    public void SetHairItem(int hash) => m_hairItem = hash;
    public void SetBeardItem(int hash) => m_beardItem = hash;
    public void SetHelmetItem(int hash) => m_helmetItem = hash;
    public void SetChestItem(int hash) => m_chestItem = hash;
    public void SetLegItem(int hash) => m_legItem = hash;
    public void SetUtilityItem(int hash) => m_utilityItem = hash;
    public void SetRightBackItem(int hash, int quality) => m_rightBackItem = hash;
    public void SetLeftBackItem(int hash, int variant, int quality) => m_leftBackItem = hash;

    public void SetShoulderItem(int hash, int variant, int quality)
    {
        m_shoulderItem = hash;
        m_shoulderItemVariant = variant;
        m_shoulderItemQuality = quality;
    }

    public void SetRightItem(int hash, int quality)
    {
        m_rightItem = hash;
        m_rightItemQuality = quality;
    }

    public void SetLeftItem(int hash, int variant, int quality)
    {
        m_leftItem = hash;
        m_leftItemVariant = variant;
        m_leftItemQuality = quality;
    }

    /// <summary>
    /// The hashes that drive these swaps live only in this object's own fields. Valheim's
    /// VisEquipment also keeps the chosen items in the ZDO of its ZNetView, so that other clients
    /// see them. This stub fetches m_nview but never reads or writes that ZDO.
    /// </summary>
    private void LateUpdate()
    {
        if (m_helmetItem != m_currentHelmetItemHash) SetHelmetEquipped(m_helmetItem);
        if (m_chestItem != m_currentChestItemHash) SetChestEquipped(m_chestItem);
        if (m_legItem != m_currentLegItemHash) SetLegEquipped(m_legItem);
        if (m_shoulderItem != m_currentShoulderItemHash) SetShoulderEquipped(m_shoulderItem);
        if (m_utilityItem != m_currentUtilityItemHash) SetUtilityEquipped(m_utilityItem);
        if (m_rightItem != m_currentRightItemHash) SetRightHandEquipped(m_rightItem);
        if (m_leftItem != m_currentLeftItemHash) SetLeftHandEquipped(m_leftItem);
        if (m_leftBackItem != m_currentLeftBackItemHash || m_rightBackItem != m_currentRightBackItemHash)
        {
            SetBackEquipped(m_leftBackItem, m_rightBackItem);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetHelmetEquipped(int hash)
    {
        if (m_currentHelmetItemHash == hash) return false;
        m_currentHelmetItemHash = hash;
        m_helmetItemInstance = Swap(m_helmetItemInstance, hash);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetChestEquipped(int hash)
    {
        if (m_currentChestItemHash == hash) return false;
        m_currentChestItemHash = hash;
        Swap(m_chestItemInstances, hash);
        PaintBody("_ChestTex", hash);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetLegEquipped(int hash)
    {
        if (m_currentLegItemHash == hash) return false;
        m_currentLegItemHash = hash;
        Swap(m_legItemInstances, hash);
        PaintBody("_LegsTex", hash);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetShoulderEquipped(int hash)
    {
        if (m_currentShoulderItemHash == hash) return false;
        m_currentShoulderItemHash = hash;
        Swap(m_shoulderItemInstances, hash);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetUtilityEquipped(int hash)
    {
        if (m_currentUtilityItemHash == hash) return false;
        m_currentUtilityItemHash = hash;
        Swap(m_utilityItemInstances, hash);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetRightHandEquipped(int hash)
    {
        if (m_currentRightItemHash == hash) return false;
        m_currentRightItemHash = hash;
        m_rightItemInstance = Swap(m_rightItemInstance, hash);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetLeftHandEquipped(int hash)
    {
        if (m_currentLeftItemHash == hash) return false;
        m_currentLeftItemHash = hash;
        m_leftItemInstance = Swap(m_leftItemInstance, hash);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SetBackEquipped(int leftItem, int rightItem)
    {
        if (m_currentLeftBackItemHash == leftItem && m_currentRightBackItemHash == rightItem) return false;
        if (m_currentLeftBackItemHash != leftItem)
        {
            m_currentLeftBackItemHash = leftItem;
            m_leftBackItemInstance = Swap(m_leftBackItemInstance, leftItem);
        }
        if (m_currentRightBackItemHash != rightItem)
        {
            m_currentRightBackItemHash = rightItem;
            m_rightBackItemInstance = Swap(m_rightBackItemInstance, rightItem);
        }
        return true;
    }

    private static GameObject ItemPrefab(int hash) => hash == 0 || ObjectDB.instance == null ? null : ObjectDB.instance.GetItemPrefab(hash);

    // copies of the item prefab's children that hold a renderer, placed under this object
    private List<GameObject> Visuals(int hash, bool all)
    {
        var made = new List<GameObject>();
        GameObject prefab = ItemPrefab(hash);
        if (prefab == null) return made;
        foreach (GameObject child in Host.Children(prefab))
        {
            if (child.GetComponentsInChildren<Renderer>(true).Length == 0) continue;
            GameObject copy = Instantiate(child, transform.position, Quaternion.identity);
            Host.Parent(copy, gameObject);
            made.Add(copy);
            if (!all) break;
        }
        return made;
    }

    private GameObject Swap(GameObject old, int hash)
    {
        if (old != null) Destroy(old);
        List<GameObject> made = Visuals(hash, false);
        return made.Count > 0 ? made[0] : null;
    }

    private void Swap(List<GameObject> instances, int hash)
    {
        foreach (GameObject old in instances)
        {
            if (old != null) Destroy(old);
        }
        instances.Clear();
        instances.AddRange(Visuals(hash, true));
    }

    // the item's armour art for this body part, or the body's own texture when it has none
    private void PaintBody(string prop, int hash)
    {
        if (m_bodyModel == null) return;
        if (m_bodyMaterial == null && m_bodyModel.sharedMaterials.Length > 0) m_bodyMaterial = m_bodyModel.sharedMaterials[0];
        GameObject prefab = ItemPrefab(hash);
        ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        Material art = item != null ? item.m_itemData.m_shared.m_armorMaterial : null;
        Material source = art != null && art.HasProperty(prop) ? art : m_bodyMaterial;
        if (source != null && source.HasProperty(prop)) m_bodyModel.material.SetTexture(prop, source.GetTexture(prop));
        else if (m_bodyModel.material.HasProperty(prop)) m_bodyModel.material.SetTexture(prop, null);
    }
}
