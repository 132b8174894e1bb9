// Stand-in for Valheim's Minimap: a fog-of-war grid of 12 m pixels on a 2048 texture, and map pins.
using System.Collections.Generic;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Death, Bed, Icon4, None }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
    }

    public static Minimap instance;
    public int m_textureSize = 2048;
    public float m_pixelSize = 12f;
    public bool[] m_explored;
    public Texture2D m_fogTexture;
    public List<PinData> m_pins = new List<PinData>();

    private void Awake()
    {
        instance = this;
        m_explored = new bool[m_textureSize * m_textureSize];
        m_fogTexture = new Texture2D(m_textureSize, m_textureSize);
    }

    public void WorldToPixel(Vector3 p, out int mx, out int my)
    {
        int half = m_textureSize / 2;
        mx = Mathf.RoundToInt(p.x / m_pixelSize + half);
        my = Mathf.RoundToInt(p.z / m_pixelSize + half);
    }

    private bool Inside(int x, int y) => x >= 0 && y >= 0 && x < m_textureSize && y < m_textureSize;

    // True only when the pixel was still fogged.
    public bool Explore(int x, int y)
    {
        if (!Inside(x, y) || m_explored[y * m_textureSize + x]) return false;
        m_explored[y * m_textureSize + x] = true;
        return true;
    }

    public void Explore(Vector3 p, float radius)
    {
        int r = Mathf.CeilToInt(radius / m_pixelSize);
        WorldToPixel(p, out int cx, out int cy);
        bool changed = false;
        for (int dy = -r; dy <= r; dy++)
            for (int dx = -r; dx <= r; dx++)
                if (dx * dx + dy * dy <= r * r && Explore(cx + dx, cy + dy)) changed = true;
        // No fog pixel is changed before Apply, unlike Valheim, which clears the texture pixel for
        // each newly explored cell.
        if (changed) m_fogTexture.Apply();
    }

    public bool IsExplored(Vector3 worldPos)
    {
        WorldToPixel(worldPos, out int x, out int y);
        return Inside(x, y) && m_explored[y * m_textureSize + x];
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked)
    {
        PinData pin = new PinData { m_name = name, m_type = type, m_pos = pos, m_save = save, m_checked = isChecked };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) => m_pins.Remove(pin);
}
