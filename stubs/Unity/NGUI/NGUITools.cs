// Stand-in for NGUI's NGUITools and NGUIText (NGUI 3.x, global namespace): hierarchy helpers; a rough text measure.
using UnityEngine;

public static class NGUITools
{
    // Clones the prefab under the parent, resetting its local transform and taking the parent's layer.
    public static GameObject AddChild(this GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static void SetActive(GameObject go, bool state) { SetActive(go, state, true); }

    private static void SetActive(GameObject go, bool state, bool compatibilityMode)
    {
        if (!go) return;
        if (state) Activate(go.transform, compatibilityMode);
        else go.SetActive(false);
    }

    // Activates the object and, if none of its children is active, all of them (recursively), as NGUI does.
    static void Activate(Transform t, bool compatibilityMode)
    {
        t.gameObject.SetActive(true);
        if (!compatibilityMode) return;
        for (int i = 0; i < t.childCount; ++i) if (t.GetChild(i).gameObject.activeSelf) return;
        for (int i = 0; i < t.childCount; ++i) Activate(t.GetChild(i), true);
    }

    public static bool GetActive(GameObject go) { return go && go.activeInHierarchy; }

    public static bool GetActive(Behaviour mb) { return mb && mb.enabled && mb.gameObject.activeInHierarchy; }

    // Detaches a GameObject (or a Transform's GameObject) from its parent, then destroys it.
    public static void Destroy(Object obj)
    {
        if (!obj) return;
        GameObject go = obj is Transform ? ((Transform)obj).gameObject : obj as GameObject;
        if (go != null) { go.transform.parent = null; Object.Destroy(go); }
        else Object.Destroy(obj);
    }

    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i) SetLayer(t.GetChild(i).gameObject, layer);
    }

    public static T FindInParents<T>(GameObject go) where T : Component { return go == null ? null : go.GetComponentInParent<T>(); }
}

public static class NGUIText
{
    internal static int fontSize = 16;

    // No font here: every character is taken as fontSize wide, every line as fontSize high.
    public static Vector2 CalculatePrintedSize(string text)
    {
        if (string.IsNullOrEmpty(text)) return Vector2.zero;
        string[] lines = text.Split('\n');
        int longest = 0;
        foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
        return new Vector2(longest * fontSize, lines.Length * fontSize);
    }
}
