using UnityEngine;
using Garberex.Const;
using Garberex.Data.Battle;
using Garberex.Utility;

namespace Garberex.Battle {
    /// <summary>
    /// ぷれまのみたまのアイコン画面を制御します。
    /// 
    /// このコンポーネントを使用するオブジェクトにはインスペクタでアイコンを登録しておく必要があります。
    /// </summary>
    public class PlayerBuffIconsCtrl : BaseBuffIconsCtrl {

    }
}
