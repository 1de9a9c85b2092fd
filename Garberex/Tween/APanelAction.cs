using UnityEngine;

namespace Garberex.Tween
{
    /// <summary>
    /// 画面(パネル)の開閉アニメーションの基底
    /// </summary>
    public abstract class APanelAction : MonoBehaviour
    {
        /// <summary>
        /// 画面を出す。OnComplate はアニメーション終了後に呼ばれる
        /// </summary>
        public abstract void ShowPanelAction(System.Action OnComplate = null);

        /// <summary>
        /// 画面を閉じる。OnComplate はアニメーション終了後に呼ばれる
        /// </summary>
        public abstract void ClosePanelAction(System.Action OnComplate = null);
    }
}
