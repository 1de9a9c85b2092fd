/*
 * Builds the quest world map. Initialize hides the panel, loads the world map texture once,
 * creates an AreaViewCtrl for each area whose id has an entry in MAP_MATRIX, then fades the panel
 * in. MAP_MATRIX supplies each area's symbol image, tap rectangle and label offset, and
 * setupMapPointView turns these into position, collider size and depth. Area taps are a two-step
 * choice: the first tap on an area shows the shared speech bubble with its description, and a
 * second tap on that same area stores it as QuestData.CurrentArea and runs OnFinish, which the
 * back button also runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garberex.Utility;
using Garberex.Connection.Model.Common;
using static Garberex.Scene.QuestTopScene;
using Garberex.Utility.NotEditor;
using DG.Tweening;

namespace Garberex.Scene.QuestTop
{
    [RequireComponent(typeof(UIPanel))]
    public class QuestWorld : MonoBehaviour
    {
        //マップのマトリックス情報（全マップに対しての位置情報）
        private struct MapInfo
        {
            //UIの画像名(atlasはquest_atlasで固定なので注意)
            public string symbol_image;
            //タップ領域
            public Vector4 collisionArea;
            //地域名表示位置
            public Vector2 symbolPoint;
        };
        /// <summary>
        /// Keyed by area id; areas with other ids get no marker. collisionArea is read as left,
        /// top, width, height in a space whose y grows downward: z and w become the collider size,
        /// and (x + z/2, y + w/2) is the centre used for placement. symbolPoint is the symbol's
        /// offset inside the marker.
        /// </summary>
        private readonly Dictionary<int, MapInfo> MAP_MATRIX = new Dictionary<int, MapInfo>{{1,           //学校
                                                                                             new MapInfo{symbol_image   = "button_area_school",
                                                                                                         collisionArea  = new Vector4(326, 760, 384, 308),
                                                                                                          symbolPoint = new Vector2(35,-125)}},
                                                                                                { 2,           //木
                                                                                             new MapInfo{symbol_image   = "button_area_wood",
                                                                                                         collisionArea  = new Vector4(320, 342, 386, 410),
                                                                                                         symbolPoint = new Vector2(20,-72 )}},
                                                                                                { 3,           //土
                                                                                             new MapInfo{symbol_image   = "button_area_soil",
                                                                                                         collisionArea  = new Vector4(502, 1068, 486, 404),
                                                                                                         symbolPoint = new Vector2(76,-50 )}},
                                                                                                { 4,           //火
                                                                                             new MapInfo{symbol_image   = "button_area_fire",
                                                                                                         collisionArea  = new Vector4(710, 548, 370, 420),
                                                                                                         symbolPoint = new Vector2(-70,-100 )}},
                                                                                                { 5,           //水
                                                                                             new MapInfo{symbol_image   = "button_area_water",
                                                                                                         collisionArea  = new Vector4(0, 590, 318, 468),
                                                                                                         symbolPoint = new Vector2(15,-95 )}},
                                                                                                { 6,           //黄金
                                                                                             new MapInfo{symbol_image   = "button_area_gold",
                                                                                                         collisionArea  = new Vector4(52, 1068, 442, 400),
                                                                                                         symbolPoint = new Vector2(0,0)}},
                                                                                                };
        
        #region serialized members

        [SerializeField, Tooltip("戻るボタン")]
        private UIButton _BackButton = null;
        [SerializeField, Tooltip("タイトル表記ラベル")]
        private UILabel _TitleLabel = null;
        [SerializeField, Tooltip("ワールド地図画像")]
        private UITexture _WorldMapImage = null;
        [SerializeField, Tooltip("地域ボタン表示コンテナ")]
        private GameObject _AreaPointContainer = null;
        [SerializeField, Tooltip("地域ボタン表示プレハブ")]
        private GameObject _AreaViewPrefab = null;
        [SerializeField, Tooltip("吹き出し表示コンテナ")]
        private GameObject _HukidasiContainer = null;
        [SerializeField, Tooltip("吹き出し表示プレハブ")]
        private GameObject _HukidasiPrefab = null;

        //エリアボタンいちDepth
        [SerializeField, Tooltip("クエストエリア表示深度")]
        private int _AreaViewDepth = 2;

        #endregion serialized memebers

        #region public members

        /// <summary>
        /// 地域選択してクエスト選択へ移行する際のイベントデリゲートリスト
        /// </summary>
        public List<EventDelegate> OnFinish = new List<EventDelegate>();

        /// <summary>
        /// クエスト情報
        /// </summary>
        public QuestParam QuestData { get; private set; }

        /// <summary>
        /// 表示している地域情報
        /// </summary>
        public Garberex.Connection.Model.Common.QuestWorld CurrentWorldData { get; private set; }

        #endregion public members

        #region private members

        /// <summary>
        /// Markers built for CurrentWorldData; destroyed and cleared when a different world is
        /// initialized.
        /// </summary>
        private List<AreaViewCtrl> _area_view_list = new List<AreaViewCtrl>();

        #endregion private members
        #region cache members

        /// <summary>
        /// キャッシュしているパネルUI
        /// </summary>
        private UIPanel _cache_panel = null;
        private HukidasiCtrl _hukidasi_view = null;

        /// <summary>
        /// キャッシュしているパネルUIのgetter
        /// </summary>
        public UIPanel CachePanel
        {
            get { return _cache_panel ?? (_cache_panel = GetComponent<UIPanel>()); }
        }
        /// <summary>
        /// Creates the bubble under _HukidasiContainer on first use and keeps it for later reads;
        /// returns null when the prefab is unassigned.
        /// </summary>
        private HukidasiCtrl HukidasiView
        {
            get {
                if (null == _hukidasi_view && _HukidasiPrefab)
                {
                    GameObject target = NGUITools.AddChild(_HukidasiContainer, _HukidasiPrefab);
                    if (target)
                    {
                        _hukidasi_view = target.GetComponent<HukidasiCtrl>();
                    }
                }
                return _hukidasi_view;
            }
        }

        #endregion cache members

        /// <summary>
        /// 初期化処理
        /// </summary>
        public IEnumerator Initialize(QuestParam questData)
        {
            // Hidden first so the rebuild is not visible; the fade at the end of this method
            // brings it back.
            CachePanel.alpha = 0.0f;

            QuestData = questData;
            //初期化
            _select_area = null;
            // Markers are rebuilt only when the world object differs from the one already shown.
            if (null == CurrentWorldData || CurrentWorldData != QuestData.CurrentWorld)
            {
                CurrentWorldData = QuestData.CurrentWorld;
                
                // Loaded only while the texture is empty, so later rebuilds reuse the first loaded
                // map. If LoadAssetAsync returns null the map stays empty and the next rebuild
                // tries again.
                if(null == _WorldMapImage.mainTexture)
                {
                    //ワールド地図の画像を読み込んでおく
                    var operation = AssetBundleManager.LoadAssetAsync("assets/bundle/quest/world/world_map.unity3d", "world_map", typeof(Texture2D));
                    if (operation != null)
                    {
                        // Waits for the bundle operation to finish before reading the asset.
                        yield return StartCoroutine(operation);
                        Texture2D asset = operation.GetAsset<Texture2D>();
                        _WorldMapImage.mainTexture = asset;
                    }
                }
                if (_TitleLabel)
                {
                    _TitleLabel.text = CurrentWorldData.name;
                }

                if (null != _area_view_list && 0 < _area_view_list.Count)
                {
                    foreach (var target in _area_view_list)
                    {
                        Destroy(target.gameObject);
                    }
                    _area_view_list.Clear();
                }

                //逆順で構築（下が優先度の高い情報）
                for (var index = CurrentWorldData.areas.Length - 1; 0 <= index; --index)
                {
                    var target_data = CurrentWorldData.areas[index];
                    if (null == target_data)
                    {
                        continue;
                    }
                    yield return StartCoroutine(setupMapPointView(target_data));
                }
            }
            
            //最後に表示する
            DOTween.To( ()=>0f,a=>CachePanel.alpha=a, 1f, 0.4f).SetEase(Ease.OutCirc);
        }

        
        #region MonoBehaviour methods

        #endregion MonoBehaviuor methods
        /// <summary>
        /// ボタンを押した場合の制御
        /// </summary>
        /// <param name="target">押下されたボタンのGameObject</param>
        public void OnClickedButton(GameObject target)
        {
            if (null == target)
            {
                return;
            }

            //戻るボタンが押された場合
            if (_BackButton && target == _BackButton.gameObject)
            {
                EventDelegate.Execute(OnFinish);
            }
        }

        #region private methods

        /// <summary>
        /// 地域別ステージ一覧のセットアップ
        /// </summary>
        /// <param name="targetArea"></param>
        /// <returns></returns>
        private IEnumerator setupMapPointView(Garberex.Connection.Model.Common.QuestArea targetArea)
        {
            // Areas without a MAP_MATRIX entry end here before anything is instantiated.
            if (!MAP_MATRIX.ContainsKey(targetArea.id))
            {
                yield break;
            }
            MapInfo map_data = MAP_MATRIX[targetArea.id];

            GameObject target = NGUITools.AddChild(_AreaPointContainer, _AreaViewPrefab);
            if (null == target)
            {
                yield break;
            }

            AreaViewCtrl area_view = target.GetComponent<AreaViewCtrl>();
            if (null == area_view)
            {
                yield break;
            }

            //データ設定
            area_view.OnInitialize(targetArea, map_data.symbol_image);

            //コールバック設定
            area_view.OnSelectArea += onSelectArea;
            _area_view_list.Add(area_view);

            if (area_view.CacheTransform)
            {
                var point = area_view.CacheTransform.localPosition;
                // Converts the rectangle centre to local coordinates: x shifted by -540, y flipped
                // from 960. For area 1, (326, 760, 384, 308) has centre (518, 914), giving (-22,
                // 46).
                point.x = -540.0f + (map_data.collisionArea.x + (map_data.collisionArea.z * 0.5f));
                point.y = 960.0f - (map_data.collisionArea.y + (map_data.collisionArea.w * 0.5f));
                area_view.CacheTransform.localPosition = point;
            }

            if (area_view.SymbolImage)
            {
                var point = area_view.SymbolImage.cachedTransform.localPosition;
                point.x = map_data.symbolPoint.x;
                point.y = map_data.symbolPoint.y;
                area_view.SymbolImage.cachedTransform.localPosition = point;
            }

            if (area_view.SymbolButton)
            {
                // The tap area takes the rectangle's width and height; the collider's z size and
                // centre are left as they were.
                var collider = area_view.SymbolButton.GetComponent<BoxCollider>();
                if (collider)
                {
                    var size = collider.size;
                    size.x = map_data.collisionArea.z;
                    size.y = map_data.collisionArea.w;
                    collider.size = size;
                }
            }

            if (area_view.CacheWidget)
            {
                area_view.CacheWidget.depth = _AreaViewDepth;
            }
            //開ける領域は、最初からポップアップ吹き出し
            if (targetArea.id == QuestData.CurrentArea.id)
            {
                onSelectArea(area_view); //プレイヤーが開けられる地域
            }

            yield return null;
        }

        private Garberex.Connection.Model.Common.QuestArea _select_area = null;
        /// <summary>
        /// 地域選択時のイベント処理
        /// </summary>
        /// <param name="targetAreaView">対象地域</param>
        private void onSelectArea(AreaViewCtrl targetAreaView)
        {
            // Without a bubble no selection happens at all, so an area can then not be confirmed
            // either.
            if (null == HukidasiView)
            {
                return;
            }

            if (_select_area == null || _select_area != targetAreaView.AreaData)
            {
                _select_area = targetAreaView.AreaData;
                if (targetAreaView.SymbolImage)
                {
                    // The bubble points at the symbol: marker position plus the symbol's
                    // MAP_MATRIX offset, e.g. area 1 gives (-22 + 35, 46 - 125) = (13, -79).
                    HukidasiView.UpdateView(targetAreaView.CacheTransform.localPosition + targetAreaView.SymbolImage.cachedTransform.localPosition, _select_area.description);
                }
                else
                {
                    HukidasiView.UpdateView(targetAreaView.CacheTransform.localPosition, _select_area.description);
                }
            }
            else
            {
                // Second tap on the area whose bubble is already showing: stores it and hands
                // control to the OnFinish listeners.
                QuestData.CurrentArea = targetAreaView.AreaData;
                EventDelegate.Execute(OnFinish);
            }
        }
        #endregion private methods

    }
}
