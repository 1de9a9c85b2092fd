// Stand-in for NGUI's layout parts (UIGrid, UIScrollView, UICenterOnChild, SpringPanel; NGUI 3.x, global namespace):
// the grid orders and places its children; scrolling draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    internal enum Arrangement { Horizontal }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

    [SerializeField] private Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    [SerializeField] private int maxPerLine;
    [SerializeField] private float cellWidth = 200f;
    [SerializeField] private float cellHeight = 200f;
    public bool animateSmoothly;
    [SerializeField] private bool hideInactive;
    public Comparison<Transform> onCustomSort;

    // Repositions on the next frame.
    public bool repositionNow { set { if (value) enabled = true; } }

    void Start() { Reposition(); enabled = false; }
    void Update() { Reposition(); enabled = false; }

    // The children in the grid's order: sibling order, or sorted by name, by onCustomSort or by position.
    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        Transform myTrans = transform;
        for (int i = 0; i < myTrans.childCount; ++i)
        {
            Transform t = myTrans.GetChild(i);
            if (!hideInactive || (t && t.gameObject.activeSelf)) list.Add(t);
        }
        if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.Compare(a.name, b.name));
        else if (sorting == Sorting.Horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        else if (sorting == Sorting.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
        else if (sorting == Sorting.Custom && onCustomSort != null) list.Sort(onCustomSort);
        return list;
    }

    // Lays the children out in rows (Horizontal) or columns (Vertical) of maxPerLine cells (0: one line), at once.
    public void Reposition()
    {
        int x = 0, y = 0;
        foreach (Transform t in GetChildList())
        {
            float depth = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, depth) : new Vector3(cellWidth * y, -cellHeight * x, depth);
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    public void ResetPosition() { }
    public void Scroll(float delta) { }
}

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();
}

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public OnCenterCallback onCenter;
    public SpringPanel.OnFinished onFinished;
    GameObject mCenteredObject;

    public GameObject centeredObject { get { return mCenteredObject; } }

    // Nothing moves here, so the centring ends at once: onCenter, then onFinished.
    public void CenterOn(Transform target)
    {
        if (target == null) return;
        mCenteredObject = target.gameObject;
        if (onCenter != null) onCenter(mCenteredObject);
        if (onFinished != null) onFinished();
    }
}
