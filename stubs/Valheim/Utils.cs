// Stand-in for Valheim's helpers (Utils, DUtils, StringExtensionMethods): prefab names, XZ distances, smoothing, stable string hashes.
using UnityEngine;

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        int end = name.IndexOfAny(new[] { '(', ' ' });
        return end < 0 ? name : name.Substring(0, end);
    }

    public static float DistanceXZ(Vector3 v0, Vector3 v1) => LengthXZ(v1 - v0);
    public static float LengthXZ(Vector3 v) => Mathf.Sqrt(v.x * v.x + v.z * v.z);
}

public static class DUtils
{
    public static float SmoothStep(float p0, float p1, float x)
    {
        x = Mathf.Clamp01((x - p0) / (p1 - p0));
        return x * x * (3f - 2f * x);
    }

    public static float Lerp(float p0, float p1, float t) => p0 + (p1 - p0) * t;
}

public static class StringExtensionMethods
{
    // FNV-1a over the characters: the same string gives the same number in every run.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}
