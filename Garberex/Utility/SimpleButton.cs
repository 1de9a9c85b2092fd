/*
 * Latches a click: onClickHandler sets isClicked, which then stays true until reset is called. A
 * poller sees each click and must call reset after handling it.
 */
using UnityEngine;
using Garberex.Const;

namespace Garberex.Utility
{
    /// <summary>
    /// Trigger 相当の処理を持つボタンとして設計しています。
    /// 押しっぱなしの検出はこのクラスでは扱っていません。
    /// </summary>
    public class SimpleButton : MonoBehaviour {
        private bool _isClicked;
        public bool isClicked{
            get{ 
                return _isClicked;
            }
        }
        /// <summary>
        /// onClick のハンドラに設定してください。
        /// </summary>
        public void onClickHandler(){

            _isClicked = true;
        }

        /// <summary>
        /// 状態をリセットします。
        /// </summary>
        public void reset(){
            _isClicked = false;
        }
    }
}
