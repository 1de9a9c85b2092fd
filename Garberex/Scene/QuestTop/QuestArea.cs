/*
 * Quest area map screen. Initialize loads the area's map image from an asset bundle, then places a
 * DistrictViewCtrl marker for each district that MAP_MATRIX covers, using that table for the
 * marker's position, symbol offset and tap area. The panel fades in after every Initialize, but
 * the markers and image are rebuilt only when the area has changed. Tapping a selectable district
 * writes it into QuestData and runs OnFinish. Through OnClickedButton, the back button also runs
 * OnFinish and the area button runs OnSelectWorld.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using Garberex.Connection.Model.Common;

namespace Garberex.Scene.QuestTop
{
    [RequireComponent(typeof(UIPanel))]
    public class QuestArea : MonoBehaviour
    {
        [SerializeField]
        private UIButton _BackButton;
        [SerializeField]
        private UILabel _TitleLabel;
        [SerializeField]
        private UIButton _AreaButton;
        [SerializeField]
        private UITexture _WorldMapImage;
        [SerializeField]
        private GameObject _DistrictPointContainer;
        [SerializeField]
        private GameObject _DistrictViewPrefab;

        /// <summary>
        /// Widget depth given to each district marker when it is built.
        /// </summary>
        [SerializeField]
        private int _DistrictViewDepth = 2;

        /// <summary>
        /// Run both when the back button is pressed and after a district is chosen; only the
        /// district path sets QuestData.CurrentDistrict first.
        /// </summary>
        public List<EventDelegate> OnFinish = new List<EventDelegate>();
        public List<EventDelegate> OnSelectWorld = new List<EventDelegate>();
        private UIPanel _cache_panel;
        /// <summary>
        /// Markers made by the last rebuild, kept so the next rebuild for a different area can
        /// destroy them.
        /// </summary>
        private List<DistrictViewCtrl> _district_view_list = new List<DistrictViewCtrl>();
        
        /// <summary>
        /// Layout for one district marker in map pixels. collisionArea holds the left and top edges
        /// in x and y and the width and height in z and w; symbolPoint is the local position given
        /// to the button's tween target.
        /// </summary>
        private struct MapInfo
        {
            public Vector4 collisionArea;
            public Vector2 symbolPoint;
        }
        
        /// <summary>
        /// Keyed first by area id and then by district id. A district whose pair is missing here
        /// gets no marker at all, so a new area or district needs an entry to appear on the map.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, MapInfo>> MAP_MATRIX = new Dictionary<int, Dictionary<int, MapInfo>>()
        {
            {
                1,
                new Dictionary<int, MapInfo>()
                    {
                        {
                            1, new MapInfo()
                            {
                                collisionArea = new Vector4(326f, 760f, 384f, 308f),
                                symbolPoint = new Vector2(25f, -165f)
                            }
                        },
                        {
                            2, new MapInfo()
                            {
                                collisionArea = new Vector4(0f, 678f, 350f, 236f),
                                symbolPoint = new Vector2(60f, 35f)
                            }
                        },
                        {
                            3, new MapInfo()
                            {
                                collisionArea = new Vector4(140f, 1120f, 832f, 248f),
                                symbolPoint = new Vector2(0, -95f)
                            }
                        },
                        {
                            4, new MapInfo()
                            {
                                collisionArea = new Vector4(788, 340f, 282f, 262f),
                                symbolPoint = new Vector2(-40f, -80f)
                            }
                        },
                    }
            },
            { 
                2,
                new Dictionary<int, MapInfo>()
                    {
                        {
                            5, new MapInfo()
                            {
                                collisionArea = new Vector4(610, 1190f, 266f, 280f),
                                symbolPoint = new Vector2(30f, -95f)
                            }
                        },
                        {
                            6, new MapInfo()
                            {
                                collisionArea = new Vector4(164, 1112f, 246f, 208f),
                                symbolPoint = new Vector2(75f, -75f)
                            }
                        },
                        {
                            7, new MapInfo()
                            {
                                collisionArea = new Vector4(418, 950, 394f, 222f),
                                symbolPoint = new Vector2(95f, -95f)
                            }
                        },
                        {
                            8, new MapInfo()
                            {
                                collisionArea = new Vector4(310, 600f, 400f, 238f),
                                symbolPoint = new Vector2(35f, -55f)
                            }
                        },
                        {
                            9, new MapInfo()
                            {
                                collisionArea = new Vector4(470, 336f, 410f, 250f),
                                symbolPoint = new Vector2(35f, -25f)
                            }
                        },
                    }
            },
            { 
                3,
                new Dictionary<int, MapInfo>()
                    {
                        {
                            10, new MapInfo()
                            {
                                collisionArea = new Vector4(300, 482f, 410f, 400f),
                                symbolPoint = new Vector2(0f, 160f)
                            }
                        },
                        {
                            11, new MapInfo()
                            {
                                collisionArea = new Vector4(150f, 832f, 610f, 220f),
                                symbolPoint = new Vector2(25f, -75f)
                            }
                        },
                        {
                            12, new MapInfo()
                            {
                                collisionArea = new Vector4(790, 1118f, 410f, 282f),
                                symbolPoint = new Vector2(-105f, 70f)
                            }
                        },
                        {
                            13, new MapInfo()
                            {
                                collisionArea = new Vector4(506, 1236f, 276f, 262),
                                symbolPoint = new Vector2(-10, -85f)
                            }
                        },
                        {
                            14, new MapInfo()
                            {
                                collisionArea = new Vector4(10, 1112f, 490f, 210f),
                                symbolPoint = new Vector2(0f, 0f)
                            }
                        },
                    }
            },
            { 
                4,
                new Dictionary<int, MapInfo>()
                    {
                        {
                            15, new MapInfo()
                            {
                                collisionArea = new Vector4(16f, 1122f, 570f, 366f),
                                symbolPoint = new Vector2(60f, -145f)
                            }
                        },
                        {
                            16, new MapInfo()
                            {
                                collisionArea = new Vector4(68f, 636f, 534f, 636f),
                                symbolPoint = new Vector2(35f, 20f)
                            }
                        },
                        {
                            17, new MapInfo()
                            {
                                collisionArea = new Vector4(642, 620f, 420f, 242f),
                                symbolPoint = new Vector2(25f, -85f)
                            }
                        },
                        {
                            18, new MapInfo()
                            {
                                collisionArea = new Vector4(730, 340f, 326f, 258f),
                                symbolPoint = new Vector2(0f, -90f)
                            }
                        },
                    }
            },
            { 
                5,
                new Dictionary<int, MapInfo>()
                    {
                        {
                            19, new MapInfo()
                            {
                                collisionArea = new Vector4(438, 1316f, 350f, 192f),
                                symbolPoint = new Vector2(0f, -60f)
                            }
                        },
                        {
                            20, new MapInfo()
                            {
                                collisionArea = new Vector4(438, 1152f, 444f, 158),
                                symbolPoint = new Vector2(20f, 0f)
                            }
                        },
                        {
                            21, new MapInfo()
                            {
                                collisionArea = new Vector4(142, 758f, 510f, 320f),
                                symbolPoint = new Vector2(55f, -20f)
                            }
                        },
                        {
                            22, new MapInfo()
                            {
                                collisionArea = new Vector4(138, 564f, 440f, 182f),
                                symbolPoint = new Vector2(15f, 10f)
                            }
                        },
                        {
                            23, new MapInfo()
                            {
                                collisionArea = new Vector4(480, 344f, 432f, 208f),
                                symbolPoint = new Vector2(35f, -30f)
                            }
                        },
                    }
            }
        };


        
        public UIPanel CachePanel
        {
            get
            {
                // Fetched once and cached; the RequireComponent attribute asks Unity to keep a
                // UIPanel on this object.
                return this._cache_panel ?? ( this._cache_panel = GetComponent<UIPanel>() );
            }
        }

        public QuestTopScene.QuestParam QuestData
        {
            get;  private set;
        }
        public Garberex.Connection.Model.Common.QuestArea CurrentAreaData
        {
            get;  private set;
        }

        /// <summary>
        /// Sets the panel alpha to 0 at once and fades it to 1 over 0.4 seconds at the end, even
        /// when nothing is rebuilt. On the first call, or when questData.CurrentArea differs from
        /// the stored area, it stores the new data, loads the map, sets the title and replaces all
        /// markers.
        /// </summary>
        public IEnumerator Initialize(QuestTopScene.QuestParam questData)
        {
            this.CachePanel.alpha = 0f;
            // Calling again with the same area skips the rebuild, keeping the existing markers and
            // map and the previously stored QuestData.
            if( null == this.CurrentAreaData || this.CurrentAreaData != questData.CurrentArea )
            {
                this.QuestData = questData;
                this.CurrentAreaData = questData.CurrentArea;
                
                if (false == string.IsNullOrEmpty(this.CurrentAreaData.map_image))
                {
                    // The bundle path and the asset name both come from the file name without
                    // extension. For map_image "maps/area1.png", the bundle is
                    // assets/bundle/quest/district/area1.unity3d and the asset is area1.
                    string image = Path.GetFileNameWithoutExtension(this.CurrentAreaData.map_image);
                    var operation = AssetBundleManager.LoadAssetAsync(string.Format("assets/bundle/quest/district/{0}.unity3d", image), image, typeof(Texture2D));
                    // A null operation leaves the previous map texture in place; otherwise the
                    // coroutine waits for the load before assigning the texture.
                    if (null != operation)
                    {
                        yield return StartCoroutine(operation);
                        Texture2D asset = operation.GetAsset<Texture2D>();
                        this._WorldMapImage.mainTexture = asset;
                    }
                }
                if (this._TitleLabel)
                {
                    this._TitleLabel.text = this.CurrentAreaData.name;
                }

                // Old markers are destroyed before new ones are made, so only one area's markers
                // are kept in the list at a time.
                if (null != this._district_view_list && 0 < this._district_view_list.Count)
                {
                    foreach (DistrictViewCtrl view in this._district_view_list)
                    {
                        Destroy(view.gameObject);
                    }
                    this._district_view_list.Clear();
                }
                // Walks the districts from last to first, so the marker for the last district is
                // added first. The array index i still goes to the marker, so district i shows
                // number i+1. Null entries are skipped, and each marker is built in turn by
                // waiting on its coroutine.
                for (int i = this.CurrentAreaData.districts.Length - 1; i >= 0; --i)
                {
                    QuestDistrict target_data = this.CurrentAreaData.districts[i];
                    if (null == target_data)
                    {
                        continue;
                    }
                    
                    yield return StartCoroutine(setupMapPointView(i,target_data));
                }
            }

            // The getter always returns 0, so the tween starts from fully transparent. The OutCirc
            // curve makes most of the fade happen early.
            DOTween.To( ()=> 0, a => CachePanel.alpha = a , 1f, 0.4f ).SetEase( Ease.OutCirc );
        }
        
        /// <summary>
        /// Takes the clicked GameObject. A null or unknown object does nothing, and a button field
        /// that is not set is never matched.
        /// </summary>
        public void OnClickedButton( GameObject target )
        {
            if (null == target)
            {
                return;
            }
            if (this._BackButton && target == this._BackButton.gameObject)
            {
                EventDelegate.Execute(this.OnFinish);
            }
             else if (this._AreaButton && target == this._AreaButton.gameObject)
            {
                EventDelegate.Execute(this.OnSelectWorld);
            }
        }

        /// <summary>
        /// Builds one marker for the district. It stops without a marker when MAP_MATRIX has no
        /// entry for the area and district ids, when the prefab cannot be added, or when the
        /// instance has no DistrictViewCtrl. Only a marker that reaches the end is added to the
        /// list.
        /// </summary>
        private IEnumerator setupMapPointView( int index, QuestDistrict targetDistrict)
        {
            if (false == this.MAP_MATRIX.ContainsKey(this.CurrentAreaData.id) ||
                false == this.MAP_MATRIX[this.CurrentAreaData.id].ContainsKey(targetDistrict.id) )
            {
                yield break;
            }
            MapInfo map_data = this.MAP_MATRIX[this.CurrentAreaData.id][targetDistrict.id];
            
            GameObject target = NGUITools.AddChild(this._DistrictPointContainer, this._DistrictViewPrefab);
            if (null == target)
            {
                yield break;
            }
            DistrictViewCtrl district_view = target.GetComponent<DistrictViewCtrl>();
            if (null == district_view)
            {
                yield break;
            }
            district_view.OnInitialize(index, targetDistrict);
            district_view.OnSelectDistrict += onSelectDistrict;
            if( district_view.CacheTransform )
            {
                Vector3 point = district_view.CacheTransform.localPosition;
                // Converts the collision box centre from map pixels to local coordinates measured
                // from (540, 960). For area 1 district 1, x is 326 + 384/2 - 540 = -22.
                point.x = 0f + (map_data.collisionArea.x +  (map_data.collisionArea.z * 0.5f) - 540f );
                // Negated so that a larger table y places the marker lower. For area 1 district 1,
                // y is -(760 + 308/2 - 960) = 46.
                point.y = 0f - (map_data.collisionArea.y +  (map_data.collisionArea.w * 0.5f) - 960f ) ;
                district_view.CacheTransform.localPosition = point;
            }
            // Places the button's tween target at symbolPoint in its parent's local space, keeping
            // its z.
            if (district_view.SymbolButton && district_view.SymbolButton.tweenTarget)
            {
                Vector3 point = district_view.SymbolButton.tweenTarget.transform.localPosition;
                point.x = map_data.symbolPoint.x;
                point.y = map_data.symbolPoint.y;
                district_view.SymbolButton.tweenTarget.transform.localPosition = point;
            }
            if (district_view.SymbolButton)
            {
                // The tap area is resized to the table's width and height, keeping its depth and
                // leaving the collider centre as set in the prefab.
                BoxCollider collider = district_view.SymbolButton.GetComponent<BoxCollider>();
                if (collider)
                {
                    Vector3 size = collider.size;
                    size.x = map_data.collisionArea.z;
                    size.y = map_data.collisionArea.w;
                    collider.size = size;
                }
            }
            if( district_view.CacheWidget )
            {
                district_view.CacheWidget.depth = this._DistrictViewDepth;
            }
            this._district_view_list.Add(district_view);
            // Waits one frame before finishing, so a rebuild takes at least one frame for each
            // marker that is built.
            yield return null;
        }

        /// <summary>
        /// Taps are ignored when the view is null, has no data or its district is not selectable.
        /// Otherwise the district is written to QuestData before OnFinish runs, so listeners see
        /// it.
        /// </summary>
        private void onSelectDistrict(DistrictViewCtrl targetDisctictView)
        {
            if( (null == targetDisctictView) || 
                targetDisctictView.DistrictData == null || 
                false == targetDisctictView.DistrictData.isEnableSelect )
            {
                return;
            }
            this.QuestData.CurrentDistrict=  targetDisctictView.DistrictData;
            EventDelegate.Execute(OnFinish);
        }
    }
}
