/*
 * Passes this widget to the nearest DropDownList found by NGUITools.FindInParents when it is
 * selected; if there is no such parent, the selection is silently ignored.
 */
using UnityEngine;

namespace Garberex.Utility
{
    /// <summary>
    /// ドロップダウンリストのウィジェットのクラス。
    /// </summary>
    public class DropDownListWidget : MonoBehaviour
    {
        /// <summary>
        /// ウィジェットを選択した時の処理
        /// </summary>
        public void OnSelectWidget()
        {
            //親を探す
            DropDownList ddl = NGUITools.FindInParents<DropDownList>(gameObject);
            if(ddl != null)
            {
                ddl.CallSelectWidget(this);
            }
        }
    }
}
