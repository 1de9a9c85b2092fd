using UnityEngine;
using Garberex.Data.Battle;
using Garberex.Const;
using Garberex.Utility;

namespace Garberex.Battle {
    /// <summary>
    /// 敵のみたまのアイコン画面を制御します。
    /// 
    /// このコンポーネントを使用するオブジェクトにはインスペクタでアイコンを登録しておく必要があります。
    /// </summary>
    public class EnemyBuffIconsCtrl : BaseBuffIconsCtrl {

    }
}
