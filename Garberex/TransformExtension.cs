/*
 * Picks a UIRoot from the scene whose immediate parent holds no UIRoot.
 */
using System;
using UnityEngine;

/// <summary>
/// トランスフォームに対する拡張メソッドの定義
/// </summary>
public static class TransformExtension
{
    /// <summary>
    /// 階層の一番トップの UIRootを取得する
    /// </summary>
    public static UIRoot FindRootObject(this Transform transform)
    {
        var roots = UnityEngine.Object.FindObjectsOfType<UIRoot>();

        // Only the direct parent is checked; the last match wins, or null when none match.
        return Array.FindLast(roots, item => item.transform.parent == null || item.transform.parent.GetComponent<UIRoot>() == null);
    }
}
