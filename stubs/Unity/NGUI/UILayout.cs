// Stand-in for NGUI's layout parts (UIGrid, UIScrollView, UICenterOnChild, SpringPanel; NGUI 3.x, global namespace):
// the grid orders and places its children; scrolling draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

    public Sorting sorting = Sorting.None;
    public bool animateSmoothly;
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
        for (int i = 0; i < myTrans.childCount; ++i) list.Add(myTrans.GetChild(i));
        if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.Compare(a.name, b.name));
        else if (sorting == Sorting.Horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        else if (sorting == Sorting.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
        else if (sorting == Sorting.Custom && onCustomSort != null) list.Sort(onCustomSort);
        return list;
    }

    // Lays the children out at once in one row of cells of NGUI's default size (200): no scene here sets another.
    public void Reposition()
    {
        int x = 0;
        foreach (Transform t in GetChildList()) t.localPosition = new Vector3(200f * x++, 0f, t.localPosition.z);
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
