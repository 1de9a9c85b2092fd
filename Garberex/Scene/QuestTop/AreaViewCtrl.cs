/*
 * Shows one selectable area marker on the quest world map. OnInitialize takes the area record and
 * a symbol image name, loads that image from an asset bundle, tints it by whether the area is
 * open, and enables the button by the area's select flag. A click on the button hands this
 * component to OnSelectArea, which QuestWorld subscribes to and then reads AreaData from.
 * CacheTransform and CacheWidget look up their component on first use and keep it.
 */
using UnityEngine;
using System;
using Garberex.Connection.Model.Common;
using Garberex.Utility;

namespace Garberex.Scene.QuestTop
{
    [RequireComponent(typeof(UIWidget))]
    public class AreaViewCtrl : MonoBehaviour
    {
        #region cache memebers

        private Transform _cache_transform = null;
        private UIWidget _cache_widget = null;

        #endregion cache memebers

        #region public cache members

        /// <summary>
        /// キャッシュしているトランスフォームのgetter
        /// </summary>
        public Transform CacheTransform
        {
            // Looked up on first read and reused afterward; the ?? only queries again while the
            // cached field is still null.
            get { return _cache_transform ?? (_cache_transform = transform); }
        }
        /// <summary>
        /// キャッシュしているウィジェットのgetter
        /// </summary>
        public UIWidget CacheWidget
        {
            get { return _cache_widget ?? (_cache_widget = GetComponent<UIWidget>()); }
        }

        /// <summary>
        /// アイコン画像
        /// </summary>
        public UITexture SymbolImage
        {
            get { return _SymbolImage; }
        }
        
        public UIButton SymbolButton
        {
            get { return _SymbolButton; }
        }

        #endregion public cache members

        #region serialized members

        [SerializeField, Tooltip("地域表示画像")]
        private UITexture _SymbolImage = null;
        [SerializeField, Tooltip("クエスト地域ボタン")]
        private UIButton _SymbolButton = null;

        #endregion serialized members

        #region public members

        /// <summary>
        /// 地域選択時のイベントデリゲート
        /// </summary>
        public Action<AreaViewCtrl> OnSelectArea = (AreaViewCtrl a) => {};

        /// <summary>
        /// クエスト情報を取得する
        /// </summary>
        public Garberex.Connection.Model.Common.QuestArea AreaData
        {
            get { return _area_data; }
        }

        #endregion public members

        #region private members

        private Garberex.Connection.Model.Common.QuestArea _area_data = null;

        #endregion private members

        #region MonoBehaviour methods

        #endregion MonoBehaviuor methods

        /// <summary>
        /// クエストの状態更新（新たに更新データを作成して渡す）
        /// </summary>
        /// <param name="questData"></param>
        /// <returns></returns>
        public bool OnInitialize(Garberex.Connection.Model.Common.QuestArea areaData, string symbolImage)
        {
            // Stored first because the tint, the button state and the click handler below all read
            // it through AreaData.
            _area_data = areaData;
            //アイコン表示
            if (_SymbolImage)
            {
                // The image load is skipped when the bundle manager instance is missing or no name
                // is given; the tint below is still applied either way.
                if (SingletonMonoBehaviour<AssetBundleManager>.Instance && !string.IsNullOrEmpty(symbolImage))
                {
                    // Bundle path and asset name both come from the name, e.g. button_area_wood
                    // loads asset button_area_wood from
                    // assets/bundle/quest/area/button_area_wood.unity3d. The callback runs later,
                    // so the texture appears after OnInitialize has returned.
                    SingletonMonoBehaviour<AssetBundleManager>.Instance.loadOneAsset(string.Format("assets/bundle/quest/area/{0}.unity3d",symbolImage), symbolImage, typeof(Texture2D), (string assetName, AssetBundleLoadAssetOperation operation) => {
                        _SymbolImage.mainTexture = operation.GetAsset<Texture2D>();
                        // Resizes the widget to the loaded texture's pixel size.
                        _SymbolImage.MakePixelPerfect();
                    });
                }
                //解放されている場所とか三遺跡とか
                _SymbolImage.color = (AreaData.is_open)? Color.white : Color.gray;
            }
            if (_SymbolButton)
            {
                // A disabled button ignores clicks, so OnSelectArea only fires for areas whose
                // isEnableSelect is true.
                _SymbolButton.isEnabled = AreaData.isEnableSelect;
                //解放されている場所とか三遺跡とか
                EventDelegate.Add(_SymbolButton.onClick, () => {
                    OnSelectArea(this);
                });
            }

            // Always returns true; no failure case is reported.
            return true;
        }
     }
}
