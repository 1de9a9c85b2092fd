/*
 * Lets the player pick a sort type and an ascending or descending name order. OnClick hides the
 * panel, reads the sort index from the pressed button's name, and shows the matching sprite from
 * sortButtonNames on SortButton. It then passes the index to the callback stored by SetCallback.
 * onClickSortButton gives the grid stored by setSortTarget a name comparer and lays the grid out
 * again at once.
 */
using UnityEngine;
using System;

public class MitamaSortPanel : MonoBehaviour {
    /// <summary>
    /// Indexed by the number that OnClick parses from a button name, so every "SortTypeN" button
    /// needs N between 0 and 13 or the lookup throws.
    /// </summary>
    public static string[] sortButtonNames = {
        "",
        "button_attribute_kokoro",
        "button_attribute_waza",
        "button_attribute_tai",
        "button_attack",
        "button_def",
        "button_life",
        "button_speed",
        "button_nyuushu",
        "button_danni",
        "button_rank",
        "button_skillevel",
        "button_kaihou",
        "button_no"
    };

    public UIToggle AscButton;
    public UIToggle DescButton;
    public UIButton SortButton;
    public delegate void OnClose(int sortType);
    private OnClose callback;

    private UIGrid targetGrid;

    public void SetCallback(OnClose _callback) {
        callback = _callback;
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void setSortTarget(UIGrid grid) {
        targetGrid = grid;
    }

    public void OnClick() {
        gameObject.SetActive(false);


        string name = UIButton.current.name;
        // Strips "SortType" and parses what is left: "SortType4" gives 4, which selects
        // "button_attack". A name with no number after the prefix makes int.Parse throw before the
        // callback runs.
        int sortType = int.Parse(name.Replace("SortType", ""));

        SortButton.GetComponent<UIButton>().normalSprite = sortButtonNames[sortType];

        // SetCallback must have been called before any sort button is clicked.
        callback(sortType);
    }

    public void onClickSortButton() {
        // Without a grid from setSortTarget the click is ignored.
        if (targetGrid == null) {
            return;
        }

        UIToggle sortType = UIToggle.current;
        if (sortType == AscButton) {
            targetGrid.onCustomSort = SortByNameAsc;
        }
        else if (sortType == DescButton) {
            targetGrid.onCustomSort = SortByNameDesc;
        }
        else {
            // A toggle that is neither AscButton nor DescButton leaves the grid's comparer and
            // sorting unchanged.
            return;
        }

        // Custom sorting is what makes UIGrid use onCustomSort, and Reposition applies the new
        // order in this frame.
        targetGrid.sorting = UIGrid.Sorting.Custom;
        targetGrid.repositionNow = true;
        targetGrid.Reposition();
        Debug.Log(targetGrid.name);
    }

    // 名前でソート(昇順)
    public static int SortByNameAsc(Transform a, Transform b) {
        // Ordinary string comparison goes character by character, so "mitama_10" sorts before
        // "mitama_9".
        return String.Compare(a.name, b.name);
    }

    // 名前でソート(降順)
    public static int SortByNameDesc(Transform a, Transform b) {
        return String.Compare(b.name, a.name);
    }

}
