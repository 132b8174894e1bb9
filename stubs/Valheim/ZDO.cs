// Stand-in for Valheim's networked objects (ZDO, ZDOMan, ZNetView, ZNetScene): a ZDO per placed object, owned by this peer.
using System.Collections.Generic;
using UnityEngine;

public class ZDO
{
    private Vector3 m_position;
    private readonly int m_prefab;
    private long m_owner;
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    internal ZDO(Vector3 position, int prefab, long owner)
    {
        m_position = position;
        m_prefab = prefab;
        m_owner = owner;
    }

    public Vector3 GetPosition() => m_position;
    public int GetPrefab() => m_prefab;
    public void SetOwner(long uid) => m_owner = uid;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();

    private T Get<T>(string name, T defaultValue) => m_values.TryGetValue(name, out object value) && value is T t ? t : defaultValue;
    public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);
    public int GetInt(string name, int defaultValue = 0) => Get(name, defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => Get(name, defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => Get(name, defaultValue);
    public byte[] GetByteArray(string name, byte[] defaultValue = null) => Get(name, defaultValue);

    public void Set(string name, float value) => m_values[name] = value;
    public void Set(string name, int value) => m_values[name] = value;
    public void Set(string name, long value) => m_values[name] = value;
    public void Set(string name, bool value) => m_values[name] = value;
    public void Set(string name, byte[] bytes) => m_values[name] = bytes;
}

public class ZDOMan
{
    public static ZDOMan instance;
    private const long SessionID = 1L;
    private readonly List<ZDO> m_objects = new List<ZDO>();

    /// <summary>
    /// The width is ignored here, while Valheim's ZDOMan uses it to size the grid of sectors that
    /// objects are sorted into.
    /// </summary>
    public ZDOMan(int width) => instance = this;

    /// <summary>
    /// The session id is always 1 in this stub, while Valheim generates one for each session.
    /// </summary>
    public static long GetSessionID() => SessionID;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        ZDO zdo = new ZDO(position, prefabHash, SessionID);
        m_objects.Add(zdo);
        return zdo;
    }

    public void DestroyZDO(ZDO zdo) => m_objects.Remove(zdo);

    // Looks through up to 100 objects per call; index carries the place between calls.
    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        int hash = prefab.GetStableHashCode();
        for (int end = Mathf.Min(index + 100, m_objects.Count); index < end; index++)
        {
            if (m_objects[index].GetPrefab() == hash) zdos.Add(m_objects[index]);
        }
        return index >= m_objects.Count;
    }
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        if (ZDOMan.instance != null)
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
    }

    private void OnDestroy()
    {
        if (m_zdo != null) ZDOMan.instance?.DestroyZDO(m_zdo);
        m_zdo = null;
    }

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();
    public void ClaimOwnership() => m_zdo?.SetOwner(ZDOMan.GetSessionID());
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p && p.name == name);

    public void AddPrefab(GameObject prefab)
    {
        if (!m_prefabs.Contains(prefab)) m_prefabs.Add(prefab);
    }

    public void Destroy(GameObject go) => Object.Destroy(go);
}
