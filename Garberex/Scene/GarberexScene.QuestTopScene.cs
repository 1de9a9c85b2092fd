/*
 * Runs the quest selection screen. Start waits for audio, fetches quest top, helper and party data
 * from the server in sequence, and wraps them in a QuestParam. It then loads the current
 * district's map and hands control to updateViewState. That state machine takes the player from
 * stage symbols on the map, through district and area pickers, to the quest list or gacha quest
 * list, then helper and party views. Each step's view is built from a prefab under the panel
 * container and hidden or destroyed when the state is left. QuestParam carries the chosen world,
 * area, district, stage, quest, helper and party, and nextScene reads it to start a scenario or
 * battle. Unlock and alert dialogs are queued once the scene has appeared.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Garberex;
using Garberex.Utility;
using Garberex.Audio;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Service;
using Garberex.Assets;
using Garberex.Battle;
using Garberex.Scene.QuestTop;
using Garberex.Panel;
using Garberex.Const;


namespace Garberex.Scene
{
    /// <summary>
    /// The required caches are what the lazy CacheItemIcon and CacheMitamaIcon getters fetch with
    /// GetComponent, so both components must be present on the same object.
    /// </summary>
    [RequireComponent(typeof(MitamaIconCache))]
    [RequireComponent(typeof(ItemIconCache))]
    public class QuestTopScene : SceneRoot<QuestTopScene>
    {
        [SerializeField] UILabel _TitleLabel = null;
        /// <summary>
        /// Parent of every stage symbol created in mapLoad; its name is also passed to togglePanels
        /// when the stage-selection state is entered.
        /// </summary>
        [SerializeField] UIPanel _QuestRootPanel = null;
        [SerializeField] GameObject questInfoPrefab = null;
        /// <summary>
        /// Its UICamera component is disabled in nextScene so no further taps are handled while the
        /// battle or scenario scene loads.
        /// </summary>
        [SerializeField] Camera _UiCamera = null;
        /// <summary>
        /// The loaded map is parented here and takes this object's layer.
        /// </summary>
        [SerializeField] GameObject _AreaMapRoot = null;
        /// <summary>
        /// Projects stage positions to screen in calcSymbolScreenPosition, is moved over the
        /// current stage after a map load, and is handed to the background controller in Start.
        /// </summary>
        [SerializeField] Camera _AreaCamera = null;
        /// <summary>
        /// One instance is created per stage of the current district; instances without a
        /// StageSymbol component are skipped.
        /// </summary>
        [SerializeField] GameObject _AreaLabelPrefab = null;
        [SerializeField] QuestTopBgController _BgController = null;
        /// <summary>
        /// Instantiated only for non-forced map loads; it must carry an ALoadingMask to fade in and
        /// out.
        /// </summary>
        [SerializeField] GameObject _AreaTransiteMaskPrefab = null;
        [SerializeField] UIButton _BackButton = null;
        /// <summary>
        /// Parent for every selection view created by createQuestView and for the unlock and
        /// increase-max dialogs.
        /// </summary>
        [SerializeField] GameObject _PanelViewContainer = null;
        [SerializeField] GameObject _QuestWorldViewPrefab = null;
        [SerializeField] GameObject _QuestAreaViewPrefab = null;
        [SerializeField] GameObject _QuestStageViewPrefab = null;
        [SerializeField] GameObject _QuestHelperViewPrefab = null;
        [SerializeField] GameObject _QuestPartyViewPrefab = null;
        [SerializeField] GameObject _QuestBoostViewPrefab = null;
        [SerializeField] GameObject IncreaseMaxDialogPrefab = null;
        /// <summary>
        /// Must carry a SimpleYesNoDialog and a child UILabel named "LabelNewArraival", or
        /// CoShowNewArrivalDialog ends without showing text or waiting.
        /// </summary>
        [SerializeField] GameObject prefabQuestNewArrivalDialog = null;
        [SerializeField] GameObject prefabFeatureNewArrivalDialog = null;
        /// <summary>
        /// Shown only when the quest top data lists at least one gacha event, and clicking it
        /// enters SelectGachaQuest.
        /// </summary>
        [SerializeField] UIButton _eventButton = null;
        [SerializeField] GameObject _GachaQuestStageViewPrefab = null;

        /// <summary>
        /// Filled on first access by the getter below, so GetComponent runs once and later reads
        /// return the stored reference.
        /// </summary>
        private ItemIconCache _cache_item_icon = null;
        public ItemIconCache CacheItemIcon {
            get { return _cache_item_icon ?? (_cache_item_icon = GetComponent<ItemIconCache>()); }
        }

        private MitamaIconCache _cache_mitama_icon = null;
        public MitamaIconCache CacheMitamaIcon {
            get { return _cache_mitama_icon ?? (_cache_mitama_icon = GetComponent<MitamaIconCache>()); }
        }

        /// <summary>
        /// View states driven by updateViewState. MapLoad is transitional: entering it runs
        /// mapLoad, which ends by switching to SelectQuestStage. SelectBoost has no entry or exit
        /// handling here; only the back button names it.
        /// </summary>
        public enum State
        {
            MapLoad,
            SelectQuestStage,
            SelectQuestDistrict,
            SelectQuestArea,
            SelectQuest,
            SelectHelper,
            SelectParty,
            SelectBoost,
            SelectGachaQuest,
        }

        /// <summary>
        /// Holds the three server responses and the player's current selection. Setting a level
        /// clears every level below it, but only when the new value differs from the old one. For
        /// example, picking another world nulls the area, which nulls the district, the stage and
        /// finally the quest, while assigning the same world keeps them all.
        /// </summary>
        public class QuestParam
        {
            public Connection.Model.QuestTop QuestTopData { get; private set; }
            public Connection.Model.QuestHelpers QuestHelperData { get; private set; }
            public Connection.Model.QuestParty QuestPartyData { get; private set; }

            private Connection.Model.Common.QuestWorld _current_world = null;
            private Connection.Model.Common.QuestArea _current_area = null;
            private Connection.Model.Common.QuestDistrict _current_district = null;
            private Connection.Model.Common.QuestStage _current_stage = null;

            public Connection.Model.Common.QuestWorld CurrentWorld {
                get { return this._current_world; }
                set {
                    if (this._current_world != value) {
                        this._current_world = value;
                        // Going through the property rather than the field makes the clearing
                        // cascade all the way down to CurrentQuest.
                        this.CurrentArea = null;
                    }
                }
            }
            public Connection.Model.Common.QuestArea CurrentArea {
                get { return this._current_area; }
                set {
                    if (this._current_area != value) {
                        this._current_area = value;
                        this.CurrentDistrict = null;
                    }
                }
            }
            public Connection.Model.Common.QuestDistrict CurrentDistrict {
                get { return this._current_district; }
                set {
                    if (this._current_district != value) {
                        this._current_district = value;
                        this.CurrentStage = null;
                    }
                }
            }
            public Connection.Model.Common.QuestStage CurrentStage {
                get { return this._current_stage; }
                set {
                    if (this._current_stage != value) {
                        this._current_stage = value;
                        this.CurrentQuest = null;
                    }
                }
            }
            /// <summary>
            /// Has no cascade of its own; it is reset to null whenever CurrentStage changes.
            /// </summary>
            public Connection.Model.Common.Quest CurrentQuest { get; set; }

            /// <summary>
            /// A null route sends nextScene down the plain battle path with route 0, while a
            /// non-null route supplies its route_id. Both quest-selecting states reset it on entry.
            /// </summary>
            public Connection.Model.Common.QuestGachaRoute CurrentGachaRoute { get; set; }

            public Connection.Model.Common.Friend SelectHelper { get; set; }
            public Connection.Model.Common.Party SelectParty { get; set; }
            public Connection.Model.Common.QuestBoost[] ActiveBoosts { get; set; }
            /// <summary>
            /// Maps ActiveBoosts to their ids, e.g. boosts with ids 3 and 7 give { 3, 7 }.
            /// Array.ConvertAll throws on a null array, so ActiveBoosts must be set before this is
            /// read.
            /// </summary>
            public int[] ActiveBoostIds
            {
                get { return Array.ConvertAll(this.ActiveBoosts, a => a.id); }
            }


            /// <summary>
            /// Protected so instances come from Create, which returns null when any input is
            /// missing.
            /// </summary>
            protected QuestParam() { }

            public static QuestParam Create(Connection.Model.QuestTop questTopData, Connection.Model.QuestHelpers questHelperData, Connection.Model.QuestParty questPartyData)
            {
                QuestParam me = new QuestParam();
                // A null result means at least one of the three responses was absent, and Start
                // stops the scene setup on that.
                return (me != null) && me.init(questTopData, questHelperData, questPartyData) ? me : null;
            }

            /// <summary>
            /// Each response is checked in turn and the first null aborts. The default selection is
            /// computed only when all three are present.
            /// </summary>
            protected bool init(Connection.Model.QuestTop questTopData, Connection.Model.QuestHelpers questHelperData, Connection.Model.QuestParty QuestPartyData)
            {
                this.QuestTopData = questTopData;
                if (this.QuestTopData == null) {
                    return false;
                }
                this.QuestHelperData = questHelperData;
                if (this.QuestHelperData == null) {
                    return false;
                }
                this.QuestPartyData = QuestPartyData;
                if (this.QuestPartyData == null) {
                    return false;
                }
                this.ResetWorld();
                return true;
            }

            /// <summary>
            /// Picks the world in three tiers: the world whose id equals current.world_id, else the
            /// world containing a stage whose symbol_id equals current.symbol_id, else the first
            /// world. With deepReset it goes on to pick the area and district the same way. For
            /// example, with world_id 0 and symbol_id 12, the search returns the first world
            /// holding stage symbol 12.
            /// </summary>
            public void ResetWorld(bool deepReset = true)
            {
                if (this.QuestTopData == null) {
                    return;
                }
                // Ids of zero or below count as absent, so the next tier is tried.
                if (this.QuestTopData.current != null && 0 < this.QuestTopData.current.world_id) {
                    this.CurrentWorld = this.QuestTopData.worlds.FirstOrDefault(a => a.id == this.QuestTopData.current.world_id);
                }
                // Walks every area, district and stage of each world; FirstOrDefault stops at the
                // first world that matches.
                if (this.CurrentWorld == null && this.QuestTopData.current != null && 0 < this.QuestTopData.current.symbol_id) {
                    this.CurrentWorld = this.QuestTopData.worlds.FirstOrDefault(world => {
                        foreach (var area in world.areas) {
                            foreach (var district in area.districts) {
                                foreach (var stage in district.stages) {
                                    if (stage.symbol_id == this.QuestTopData.current.symbol_id) {
                                        return true;
                                    }
                                }
                            }
                        }
                        return false;
                    });
                }
                // When there are no worlds, CurrentWorld stays null and no deeper reset runs.
                if (this.CurrentWorld == null && 0 < this.QuestTopData.worlds.Length) {
                    this.CurrentWorld = this.QuestTopData.worlds[0];
                }
                if (deepReset && this.CurrentWorld != null) {
                    this.ResetArea(deepReset);
                }
            }
            /// <summary>
            /// Same three tiers as ResetWorld, searched within CurrentWorld: area_id match, then
            /// the area holding the current symbol, then the first area.
            /// </summary>
            public void ResetArea(bool deepReset = true)
            {
                if (this.QuestTopData == null) {
                    return;
                }
                if (this.QuestTopData.current != null && 0 < this.QuestTopData.current.area_id && this.CurrentWorld != null) {
                    this.CurrentArea = this.CurrentWorld.areas.FirstOrDefault(a => a.id == this.QuestTopData.current.area_id);
                }
                if (this.CurrentArea == null && this.QuestTopData.current != null && 0 < this.QuestTopData.current.symbol_id) {
                    this.CurrentArea = this.CurrentWorld.areas.FirstOrDefault(area => {
                        foreach (var district in area.districts) {
                            foreach (var stage in district.stages) {
                                if (stage.symbol_id == this.QuestTopData.current.symbol_id) {
                                    return true;
                                }
                            }
                        }
                        return false;
                    });
                }
                // Falls back to the first area when neither id nor symbol matched; an empty area
                // list leaves it null.
                if (this.CurrentArea == null && this.CurrentWorld != null && 0 < this.CurrentWorld.areas.Length) {
                    this.CurrentArea = this.CurrentWorld.areas[0];
                }
                if (deepReset && this.CurrentArea != null) {
                    this.ResetDistrict();
                }
            }
            /// <summary>
            /// Chooses the district by district_id, then by the district holding the current
            /// symbol, then the first district. Without the current block or a chosen area it
            /// leaves the district untouched. The stage itself is picked later, on the map.
            /// </summary>
            public void ResetDistrict()
            {
                if (this.QuestTopData == null || this.QuestTopData.current == null || this.CurrentArea == null) {
                    return;
                }
                if (this.QuestTopData.current != null && 0 < this.QuestTopData.current.district_id && this.CurrentArea != null) {
                    this.CurrentDistrict = this.CurrentArea.districts.FirstOrDefault(a => a.id == this.QuestTopData.current.district_id);
                }
                // The district_id lookup came first, so this symbol search only runs when that id
                // was absent or matched nothing.
                if (this.CurrentDistrict == null && 0 < this.QuestTopData.current.symbol_id) {
                    this.CurrentDistrict = this.CurrentArea.districts.FirstOrDefault(district => {
                        foreach (var stage in district.stages) {
                            if (stage.symbol_id == this.QuestTopData.current.symbol_id) {
                                return true;
                            }
                        }
                        return false;
                    });
                }
                if (this.CurrentDistrict == null && this.CurrentArea != null && 0 < this.CurrentArea.districts.Length) {
                    this.CurrentDistrict = this.CurrentArea.districts[0];
                }
            }
        }

        /// <summary>
        /// Name and description for one unlock dialog, filled from server notifications or from the
        /// built-in system-alert texts.
        /// </summary>
        private class OpenInfo
        {
            public string name;
            public string description;
        }

        public QuestParam QuestData { get { return this._quest_data; } }
        /// <summary>
        /// Stays null until Start has all three responses, and also stays null if any of them is
        /// missing.
        /// </summary>
        private QuestParam _quest_data = null;

        private GameObject _quest_map = null;
        /// <summary>
        /// Starts at 0 so the first non-forced load of any other map id runs. mapLoad compares
        /// against it to skip reloading the map already shown.
        /// </summary>
        private int _loaded_map_id = 0;
        /// <summary>
        /// Start forces a switch to SelectQuestStage, so this initial value only affects which exit
        /// case runs first.
        /// </summary>
        private QuestTopScene.State _current_view_state = QuestTopScene.State.SelectQuestStage;

        /// <summary>
        /// Rebuilt on every map reload, and repositioned each frame by Update while the stage view
        /// is active.
        /// </summary>
        private List<Garberex.Scene.QuestTop.StageSymbol> _quest_map_symbols = new List<Garberex.Scene.QuestTop.StageSymbol>();

        /// <summary>
        /// The world and area views are only hidden when left and reused on return. The stage,
        /// gacha, helper and party views are destroyed when left and rebuilt on entry.
        /// </summary>
        private QuestTop.QuestWorld _quest_world_view = null;
        private QuestTop.QuestArea _quest_area_view = null;
        private QuestTop.QuestStage _quest_stage_view = null;
        private QuestTop.QuestHelper _quest_helper_view = null;
        private QuestTop.QuestParty _quest_party_view = null;
        private GachaQuestStage _gacha_quest_stage_view = null;

        /// <summary>
        /// Read by the back button in SelectHelper to return to the gacha list instead of the
        /// normal quest list.
        /// </summary>
        private bool isSelectEvent = false;//ガチャイベントのクエストを表示しているかどうか

        /// <summary>
        /// Set when the district picker is first opened. From then on, back from stage selection
        /// opens the picker again instead of returning to HomeScene.
        /// </summary>
        private bool isQuestDistrictSetected = false;

        /// <summary>
        /// Recomputes every symbol's UI position each frame while stage selection is shown, so
        /// labels follow the area camera as it moves.
        /// </summary>
        private void Update()
        {
            if (this._current_view_state == QuestTopScene.State.SelectQuestStage) {
                // 座標位置の補正
                // NOTE: なんかシーン描画直後に座標位置が決まらないので、
                //       Dirty Flag 実装しようと思ったんだけど、
                //       2016.3.11 現在 dirty flag の検出方法が見つからないので、Update で。
                foreach (var symbol in this._quest_map_symbols) {
                    // Symbols whose stage data is not set yet, or which are null, are skipped
                    // instead of being projected.
                    if (null == symbol || symbol.QuestStageData == null) {
                        continue;
                    }
                    Vector3 screenPosition = this.calcSymbolScreenPosition(symbol.QuestStageData.Position);
                    symbol.CacheTransform.localPosition = screenPosition;
                }
            }
        }


        bool _is_running_load_map = false;
        /// <summary>
        /// Rebuilds the map and stage symbols for mapId, then returns the view to stage selection.
        /// A second call while one is running ends at once. A non-forced call for the map already
        /// loaded skips the rebuild and only switches the state. Forced calls skip the loading
        /// mask.
        /// </summary>
        IEnumerator mapLoad(int mapId, bool force = false)
        {
            if (this._is_running_load_map) {
                // Stage symbol taps are also ignored while this flag is set, so no view change can
                // cut into a reload.
                yield break;
            }
            this._is_running_load_map = true;
            // The id is stored before loading, so an identical request made during the fade is
            // already treated as loaded.
            if (force || this._loaded_map_id != mapId) {
                this._loaded_map_id = mapId;

                ALoadingMask loadingMask = null;
                // The forced load from Start runs with no mask, so the first map appears without a
                // fade.
                if (!force) {
                    GameObject loadingMaskObj = GameObject.Instantiate(this._AreaTransiteMaskPrefab) as GameObject;
                    if (loadingMaskObj) {
                        loadingMask = loadingMaskObj.GetComponent<ALoadingMask>();
                    }
                }
                if (null != loadingMask) {
                    yield return loadingMask.FadeIn();
                }
                // The old map and all old symbols are destroyed before the new ones are created,
                // so symbols never refer to a previous district.
                if (this._quest_map) {
                    Destroy(this._quest_map);
                    this._quest_map = null;
                }
                foreach (var symbol in this._quest_map_symbols) {
                    Destroy(symbol.gameObject);
                }
                this._quest_map_symbols.Clear();
                // Path and asset name both come from mapId; for mapId 3 that gives
                // "assets/bundle/quest/bg/area3/prefab/area3bg.unity3d" and asset "AREA3BG".
                AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(
                        string.Format("assets/bundle/quest/bg/area{0}/prefab/area{0}bg.unity3d", mapId),
                        string.Format("AREA{0}BG", mapId),
                        typeof(GameObject));
                // When no request is returned, no map is shown, but stage symbols are still
                // created for the district.
                if (request != null) {
                    yield return request;
                    GameObject obj = request.GetAsset<GameObject>();
                    if (obj) {
                        this._quest_map = Instantiate(obj) as GameObject;
                        this._quest_map.transform.parent = this._AreaMapRoot.transform;
                    }
                }
                if (null != this._quest_map) {
                    // キャラなどをつくってるので、カメラがあったら削除(destroy)しちゃう。
                    foreach (var camera in this._quest_map.GetComponentsInChildren<Camera>()) {
                        Destroy(camera.gameObject);
                    }
                    
                    // Moves the whole map hierarchy onto the map root's layer.
                    NGUITools.SetLayer(this._quest_map, this._AreaMapRoot.layer);
                }
                if (this._TitleLabel) {
                    this._TitleLabel.text = this.QuestData.CurrentDistrict.name;
                }

                // Creates one symbol per stage of the current district, so CurrentDistrict must be
                // set before this coroutine runs.
                foreach (var stageData in this.QuestData.CurrentDistrict.stages) {

					GameObject prefab = NGUITools.AddChild(this._QuestRootPanel.gameObject, this._AreaLabelPrefab);
                    if (null == prefab) {
                        continue;
                    }

                    Garberex.Scene.QuestTop.StageSymbol symbol = prefab.GetComponent<Garberex.Scene.QuestTop.StageSymbol>();
                    if (null == symbol) {
                        continue;
                    }

                    // Stages with an id of 10000 or more still get a symbol that is positioned and
                    // registered, but it starts hidden.
                    if (stageData.id >= 10000)
                    {
                        prefab.SetActive(false);
                    }
                    symbol.CacheTransform.localScale = Vector3.one;
                    symbol.CacheTransform.localPosition = this.calcSymbolScreenPosition(stageData.Position);
                    symbol.OnInitialize(stageData);
                    // A tap on a disabled stage, or any tap during a map load, is ignored.
                    // Otherwise the tap sets CurrentStage, which also clears CurrentQuest, and
                    // opens the quest list.
                    symbol.OnSelect += delegate(Garberex.Scene.QuestTop.StageSymbol target) {
                        if (null == target || target.QuestStageData == null || !target.QuestStageData.isEnableSelect) {
                            return;
                        }
                        if (this._is_running_load_map) {
                            return;
                        }

                        this.QuestData.CurrentStage = target.QuestStageData;
                        this.updateViewState(QuestTopScene.State.SelectQuest);
                    };
					this._quest_map_symbols.Add(symbol);

                    Debug.Log(string.Format("ガチャクエスト:{0}", this.QuestData.QuestTopData.events.gacha.Length));
                    // Runs once per stage symbol; the button ends up visible exactly when the
                    // gacha event list is non-empty.
                    if (this.QuestData.QuestTopData.events.gacha.Length > 0) {
                        NGUITools.SetActive(this._eventButton.gameObject, true);
                        EventDelegate.Add(this._eventButton.onClick, () =>
                        {
                            this.updateViewState(QuestTopScene.State.SelectGachaQuest);
                        });
                    } else {
                        NGUITools.SetActive(this._eventButton.gameObject, false);
                    }
                }
                // Finds the symbol for the server's current stage. The camera is placed 4.2 units
                // above it and 5 units toward negative z, so the map opens on that stage.
                StageSymbol currentSymbol = this._quest_map_symbols.FirstOrDefault(a => a.QuestStageData.symbol_id == this.QuestData.QuestTopData.current.symbol_id);
                if (null != currentSymbol) {
                    this._AreaCamera.transform.position = new Vector3(currentSymbol.QuestStageData.x, currentSymbol.QuestStageData.y + 4.2f, currentSymbol.QuestStageData.z -5f);
                }
                

                // The mask is faded out only after symbols and camera are set, so the rebuilt map
                // is revealed in its final state.
                if (null != loadingMask) {
                    yield return loadingMask.FadeOut();
                    GameObject.Destroy(loadingMask.gameObject);
                }
            }
            // Reached after every run that passed the guard, including a skipped reload, so the
            // flag is cleared only after the state switch.
            this.updateViewState(QuestTopScene.State.SelectQuestStage);
            this._is_running_load_map = false;
            yield return null;
        }

        /// <summary>
        /// Turns a world position into local UI coordinates centred on the screen. The point is
        /// lifted 1 unit, projected to viewport space, scaled to 1080 by 1920, and then shifted by
        /// half of each size. For example, viewport (0.5, 0.25) scales to (540, 480) and becomes
        /// (0, -480). X therefore spans -540 to 540, not the range written in the comments below.
        /// </summary>
        private Vector3 calcSymbolScreenPosition(Vector3 worldPosition)
        {
            // ちょっと上に上げる(かわいい～)
            worldPosition.y += 1;
            // 表示位置確定
            Vector3 screenPosition = this._AreaCamera.WorldToViewportPoint(worldPosition);
            // { 0.0 - 1.0 } => { 0.0 - 1920.0 }
            screenPosition = new Vector3(1080 * screenPosition.x, 1920 * screenPosition.y, 0);
            // { 0.0 - 1920.0 } => { -960 - 960 }
            screenPosition.x -= 540;
            screenPosition.y -= 960;

            return screenPosition;
        }

        // 現時点で確実に取得できている必要のあるマスタデータをサーバから取得
        IEnumerator Start()
        {
            // NOTE: サウンドの初期化が終わるまで待つ
            while (SingletonMonoBehaviour<AudioManager>.Instance.isInitted == false) {
                // Polls once per frame until the AudioManager reports it is initialised.
                yield return null;
            }

            // The track is prepared first and played only once isReady is true, so playBGM is
            // never called on an unprepared clip.
            SingletonMonoBehaviour<AudioManager>.Instance.getReadyForBGM("bgm01_main_theme");
            while (SingletonMonoBehaviour<AudioManager>.Instance.isReady == false) {
                yield return null;
            }
            SingletonMonoBehaviour<AudioManager>.Instance.playBGM("bgm01_main_theme");

            // Hands the area camera's transform to the background controller, which uses it when
            // the map is dragged.
            if (this._AreaCamera && this._BgController) {
                this._BgController.cameraTransform = this._AreaCamera.transform;
            }

            // ヘッダパネル 表示
            this.gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();

            // The three requests run one after another. Each callback writes its response into a
            // local variable that Create reads below. Without a user token every request is
            // skipped, the data stays null, and the scene stops after Create.
            Connection.Model.QuestTop quest_top_data = null;
            if (ServerConnectionManager.Instance) {
                if (string.IsNullOrEmpty(ServerConnectionManager.Instance.user_token)) {
                    // ユーザ情報取得前はスキップ
                } else {
                    // ワールドマップ
                    QuestTopService service = new QuestTopService();
                    service.ServiceCallBack += delegate(object _sender, ServiceCallBackEvent e) {
                        var result = (_sender as QuestTopService);
                        // The callback reads the payload from the sender, so the value is set only
                        // if the request reached this handler.
                        quest_top_data = result.response.questTop.data;
                    };

                    if (ServerConnectionManager.Instance) {
                        yield return ServerConnectionManager.Instance.Request<Connection.Model.QuestTop>(service);
                    }
                }
            }

            Connection.Model.QuestHelpers quest_helper_data = null;
            if (ServerConnectionManager.Instance) {
                if (string.IsNullOrEmpty(ServerConnectionManager.Instance.user_token)) {
                    // ユーザ情報取得前はスキップ
                } else {
                    // 助っ人リスト
                    QuestHelperService service = new QuestHelperService();
                    service.ServiceCallBack += delegate(object _sender, ServiceCallBackEvent e) {
                        var result = (_sender as QuestHelperService);
                        quest_helper_data = result.response.questHelpers.data;
                    };
                    if (ServerConnectionManager.Instance) {
                        yield return ServerConnectionManager.Instance.Request<Connection.Model.QuestHelpers>(service);
                    }
                }
            }

            Connection.Model.QuestParty quest_party_data = null;
            if (ServerConnectionManager.Instance) {
                if (string.IsNullOrEmpty(ServerConnectionManager.Instance.user_token)) {
                    // ユーザ情報取得前はスキップ
                } else {
                    // パーティ一覧
                    QuestPartyService service = new QuestPartyService();
                    service.ServiceCallBack += delegate(object _sender, ServiceCallBackEvent e) {
                        var result = (_sender as QuestPartyService);
                        quest_party_data = result.response.questParty.data;
                    };
                    if (ServerConnectionManager.Instance) {
                        yield return ServerConnectionManager.Instance.Request<Connection.Model.QuestParty>(service);
                    }
                }
            }

            // Create returns null if any of the three responses is missing. A failed request has
            // already shown its dialog, which takes the player back to the title.
            this._quest_data = QuestParam.Create(quest_top_data, quest_helper_data, quest_party_data);
            // Setup stops here, leaving isReady unset and no view state entered.
            if (this.QuestData == null) {
                yield break;
            }

            // マップ読み込みと初期開始
            if (this.QuestData.CurrentDistrict == null) {
                // With no district there is no map; MapLoad sends the player back to HomeScene.
                this.updateViewState(QuestTopScene.State.MapLoad, true);
                yield break;
            }
            // Started without waiting. It is forced so there is no mask and the map is built even
            // if the id matches. It also switches to SelectQuestStage when it ends.
            this.StartCoroutine(this.mapLoad(this.QuestData.CurrentDistrict.map_id,true));

            // Waits for the Mitama increase-max info, so the stage-selection checks against it
            // have data before the scene is marked ready.
            yield return StartCoroutine(CoIncreaseMaxInfo());

            // シーン 開始
            this.isReady = true;
            // Forcing re-enters SelectQuestStage even though it is already the current state,
            // which unlocks the background and shows the root panel.
            this.updateViewState(QuestTopScene.State.SelectQuestStage, true);
        }

        public override void didAppear()
        {
            // Unlock dialogs are started only after the scene has appeared, one coroutine per
            // call.
            this.StartCoroutine(CoShowNewArraival());
        }

        /// <summary>
        /// 新規解放系ダイアログ表示
        /// </summary>
        IEnumerator CoShowNewArraival()
        {
            // Nothing is shown without quest data or a notification block, even if alerts exist.
            if (_quest_data == null || _quest_data.QuestTopData == null || _quest_data.QuestTopData.open_notifications == null)
            {
                Debug.Log("open_notifications 無し");
                yield break;
            }
            // Holds one entry per unlock, keyed by its kind, in the order they were added.
            List<KeyValuePair<string, OpenInfo>> openDic = new List<KeyValuePair<string, OpenInfo>>();
            string key_world = "world";
            string key_area = "area";
            string key_district = "district";
            string key_stage = "stage";
            string key_feature = "feature";
            string key_character = "character";
            Connection.Model.QuestTop.OpenNotificationInfo open_notifications = _quest_data.QuestTopData.open_notifications;

            // Alerts whose text starts with "system." are parsed as "system.<kind>.<level>". For
            // example, "system.up_released_feature.2" splits into three parts, level 2 selects the
            // second feature entry, and a feature dialog is queued. Every other alert is shown at
            // once as a yellow dialog, waiting for each to close. int.Parse throws if the third
            // part is missing or not a number.
            var quest_alerts = _quest_data.QuestTopData.alerts;
            bool isAlertOnly = true;
            if(quest_alerts != null && quest_alerts.Length > 0)
            {
                 foreach(var alert in quest_alerts)
                {
                    // Any system alert clears isAlertOnly, even one whose kind is not recognised
                    // below.
                    if (alert.message.StartsWith("system."))
                    {
                        isAlertOnly = false;
                        string[] systemAlert = alert.message.Split('.');
                        int systemAlertLevel = int.Parse(systemAlert[2]);

                        if (systemAlert[1] == "up_released_feature")
                        {
                            switch (systemAlertLevel)
                            {
                                case 1: openDic.Add(new KeyValuePair<string, OpenInfo>(key_feature, new OpenInfo() { name = "ショップ", description = "アイテムや勾玉を購入してクエストの\n攻略やみたまの育成に役立てよう！" })); break;
                                case 2: openDic.Add(new KeyValuePair<string, OpenInfo>(key_feature, new OpenInfo() { name = "みたまラボ", description = "みたまを合体させたり進化させて\nいろんなみたまに出会おう！" })); break;
                                case 3: openDic.Add(new KeyValuePair<string, OpenInfo>(key_feature, new OpenInfo() { name = "パトロール", description = "パトロールのアイコンをタップして\nみたまをパトロールに行かせてみよう！" })); break;
                                default: break;
                            }
                        }
                        else if (systemAlert[1] == "up_released_character")
                        {
                            switch (systemAlertLevel)
                            {
                                case 1: openDic.Add(new KeyValuePair<string, OpenInfo>(key_character, new OpenInfo() { name = "「トウマ」「アスミ」「ツバサ」", description = "みたまラボの「編成」より\nキャラクターを変更してみよう！" })); break;
                                case 2: openDic.Add(new KeyValuePair<string, OpenInfo>(key_character, new OpenInfo() { name = "「カノン」", description = "みたまラボの「編成」より\nキャラクターを変更してみよう！" })); break;
                                case 3: openDic.Add(new KeyValuePair<string, OpenInfo>(key_character, new OpenInfo() { name = "「ギンガ」", description = "みたまラボの「編成」より\nキャラクターを変更してみよう！" })); break;
                                case 4: openDic.Add(new KeyValuePair<string, OpenInfo>(key_character, new OpenInfo() { name = "「カナメ」", description = "みたまラボの「編成」より\nキャラクターを変更してみよう！" })); break;
                                default: break;
                            }
                        }
                        else
                        {
                            // An unknown system kind adds nothing; isAlertOnly has already been
                            // cleared, so the unlock notifications are still processed.
                            continue;
                        }
                    }
                    else
                    {
                        // daily contents migration
                        string dialogText = string.Format("[ffff00]{0}[-]", alert.message);
                        yield return CoShowNewArrivalDialog(dialogText);
                    }
                }
                // When every alert was an ordinary message, the coroutine ends after showing them
                // and no unlock dialogs follow. With no alerts at all, processing goes on.
                if(isAlertOnly == true)
                {
                    yield break;
                }
            }

            // Server notifications are appended after the system entries in a fixed order: worlds,
            // areas, districts, stages.
            if (open_notifications.worlds != null)
            {
                foreach (var info in open_notifications.worlds)
                {
                    openDic.Add(new KeyValuePair<string, OpenInfo>(key_world, new OpenInfo() { name = info.name, description = info.description }));
                }
            }
            if (open_notifications.areas != null)
            {
                foreach (var info in open_notifications.areas)
                {
                    openDic.Add(new KeyValuePair<string, OpenInfo>(key_area, new OpenInfo() { name = info.name, description = info.description }));
                }
            }
            if (open_notifications.districts != null)
            {
                foreach (var info in open_notifications.districts)
                {
                    openDic.Add(new KeyValuePair<string, OpenInfo>(key_district, new OpenInfo() { name = info.name, description = info.description }));
                }
            }
            if (open_notifications.stages != null)
            {
                foreach (var info in open_notifications.stages)
                {
                    openDic.Add(new KeyValuePair<string, OpenInfo>(key_stage, new OpenInfo() { name = info.name, description = info.description }));
                }
            }

            if (openDic.Count == 0)
            {
                Debug.Log("新規解放クエスト無し");
                yield break;
            }

            // Each entry is formatted by its key and shown modally before the next one. A world
            // entry has no branch of its own, so it falls to the final else. That branch logs
            // every queued entry and breaks, so no dialog after it is shown.
            foreach (var pair in openDic) {

                string dialogText = string.Empty;
                if (pair.Key == key_area)   // エリア
                {
                    // Area dialogs use the name only. The district and stage formats below use the
                    // description as the enclosing place and the name as the unlocked item.
                    dialogText = string.Format("[ffff00]< {0}開放！ >[-]\n\n[ffff00]{1}[-]が開放されました。", "新エリア", pair.Value.name);
                }
                else if (pair.Key == key_district)  // ちいき
                {
                    dialogText = string.Format("[ffff00]< {0}開放！ >[-]\n\n[ffff00]{1}[-] の\n[ffff00]{2}[-] が開放されました。", "新ちいき", pair.Value.description, pair.Value.name);
                }
                else if (pair.Key == key_stage) // ステージ
                {
                    dialogText = string.Format("[ffff00]< {0}開放！ >[-]\n\n[ffff00]{1}[-] の\n[ffff00]{2}[-] が開放されました。", "新ステージ", pair.Value.description, pair.Value.name);
                }
                else if (pair.Key == key_feature) // 機能 ※何故か機能はdescriptionが長いので改行する
                {
                    // Feature and character dialogs add the description as a white paragraph under
                    // the headline.
                    dialogText = string.Format("[ffff00]< {0}解放！ >[-]\n\n[ffff00]{1}[-] が解放されました。\n\n[ffffff]{2}[-]", "新機能", pair.Value.name, pair.Value.description);
                }
                else if (pair.Key == key_character) // キャラクター
                {
                    dialogText = string.Format("[ffff00]< {0}解放！ >[-]\n\n[ffff00]{1}[-]\nが仲間になりました！\n\n[ffffff]{2}[-]", "新キャラクター", pair.Value.name, pair.Value.description);
                }
                else
                {
                    // ユーザーズトーク等で影響を受ける為、新規解放はあったが下記にない場合ログを表示してブレイクする
                    Debug.Log("新規解放はあったが表示対象では無い模様");
                    foreach (var kvp in openDic)
                    {
                        Debug.Log(string.Format("name: {0}, description: {1}", kvp.Value.name, kvp.Value.description));
                    }
                    break;
                }

                yield return CoShowNewArrivalDialog(dialogText);
            }
        }

        /// <summary>
        /// 新規解放ダイアログ表示処理
        /// </summary>
        IEnumerator CoShowNewArrivalDialog(string dialogText)
        {
            // Builds one dialog under the panel container and waits until it is answered. If the
            // prefab fails to instantiate or lacks SimpleYesNoDialog, it ends without waiting, so
            // the caller moves on at once.
            GameObject prefab = NGUITools.AddChild(_PanelViewContainer, prefabQuestNewArrivalDialog);
            if (null == prefab)
            {
                yield break;
            }
            var dialog = prefab.GetComponent<SimpleYesNoDialog>();
            if (null == dialog)
            {
                yield break;
            }
            var childlen = prefab.GetComponentsInChildren<UILabel>();
            // Only labels named "LabelNewArraival" receive the text; other labels keep their
            // prefab content.
            foreach(UILabel child in childlen)
            {
                if(child.name == "LabelNewArraival")
                {
                    child.text = dialogText;
                }
            }
            var isResponded = false;
            // Either answer closes the dialog and releases the WaitUntil below, since the choice
            // itself is not used.
            dialog.OnSelect += (bool submit) =>
            {
                dialog.Close();
                isResponded = true;
            };
            dialog.Open();
            yield return new WaitUntil(() => isResponded);
        }

        /// <summary>
        /// Requests the Mitama increase-max info and waits for it. A result of 0 stores the data in
        /// GameDataManager, where CheckNeedIncreaseMax later reads it. Any other result only logs a
        /// warning, leaving the stored data as it was.
        /// </summary>
        IEnumerator CoIncreaseMaxInfo()
        {
            MitamaIncreaseMaxInfoService service = new MitamaIncreaseMaxInfoService();
            service.ServiceCallBack += delegate (object sender, ServiceCallBackEvent e) 
            {
                // Unlike the Start callbacks, this one takes the service from the event's result
                // rather than from the sender.
                var result = e.result as MitamaIncreaseMaxInfoService;
                if(result.response.increaseMaxInfo.result == 0)
                {
                    SingletonMonoBehaviourAuto<GameDataManager>.Instance.UpdateMitamaIncreaseMaxInfo(result.response.increaseMaxInfo.data);
                }
                else
                {
                    Debug.LogWarning("みたま所持上限増加情報API 失敗");
                }
            };

            yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<MitamaIncreaseMaxInfo>(service);
        }

        /// <summary>
        /// 戻るボタン処理.
        /// </summary>
        public void onClickBackButton()
        {
            // Each state goes one step back: district picker to map reload, area picker to
            // district picker, quest and gacha lists to the map, helper to whichever quest list
            // was used, party to helper, boost to party. MapLoad has no case, so back is ignored
            // while a map loads.
            switch (this._current_view_state) {
                case QuestTopScene.State.SelectQuestStage:
                    // Before the district picker has ever been opened, back from stage selection
                    // leaves for HomeScene.
                    if (isQuestDistrictSetected == false)
                    {
                        // Homeシーンへ戻る
                        SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("HomeScene", SceneLoader.TransitType.BlackSlide);
                    }
                    else
                    {
                        updateViewState(QuestTopScene.State.SelectQuestDistrict, false);
                    }
                    break;

                // Reloads the map for the district now selected. Because the load is not forced,
                // an unchanged map id skips the rebuild and only returns to stage selection.
                case QuestTopScene.State.SelectQuestDistrict:
                    updateViewState(QuestTopScene.State.MapLoad);
                    break;

                case QuestTopScene.State.SelectQuestArea:
                    updateViewState(QuestTopScene.State.SelectQuestDistrict);
                    break;

                case QuestTopScene.State.SelectQuest:
                    updateViewState(QuestTopScene.State.SelectQuestStage);
                    break;
                case QuestTopScene.State.SelectGachaQuest:
                    updateViewState(QuestTopScene.State.SelectQuestStage);
                    break;
                    
                case QuestTopScene.State.SelectHelper:
                    {
                        if (isSelectEvent) {
                            updateViewState(QuestTopScene.State.SelectGachaQuest);
                        }
                        else {
                            updateViewState(QuestTopScene.State.SelectQuest);
                        }
                    }

                    break;
                case QuestTopScene.State.SelectParty:
                    updateViewState(QuestTopScene.State.SelectHelper);
                    break;
                case QuestTopScene.State.SelectBoost: updateViewState(QuestTopScene.State.SelectParty); break;
            }
        }

        /// <summary>
        /// 閉じるボタン(仮)処理..
        /// </summary>
		public void onClickCloseButton()
		{
		}

        /// <summary>
        /// 地域を選択する
        /// </summary>
        public void onClickRegionButton()
        {
            this.updateViewState(QuestTopScene.State.SelectQuestDistrict);
        }

        /// <summary>
        /// Runs in two phases: first the old state's view is hidden or destroyed, then the new
        /// state's view is built and wired. A call naming the current state is ignored unless
        /// forced, and a forced call runs both phases for that same state.
        /// </summary>
        private void updateViewState(QuestTopScene.State newState, bool force = false)
        {
            if (force || this._current_view_state != newState) {
                // Exit phase. It is keyed on the state being left, so each view is torn down
                // before the next one is created.
                switch (this._current_view_state) {
                    case QuestTopScene.State.MapLoad:
                        break;

                    case QuestTopScene.State.SelectQuestStage:
                        break;

                    case QuestTopScene.State.SelectQuestDistrict:
                        // The event lists are cleared before the reused view is hidden, so
                        // entering again does not add a second copy of each handler.
                        if (null != this._quest_area_view) {
                            this._quest_area_view.OnFinish.Clear();
                            //00898196 マップ画面で泉をタップする前に戻るボタンを表示
                            this._quest_area_view.OnSelectWorld.Clear();
                            NGUITools.SetActive(this._quest_area_view.gameObject, false);
                        }
                        break;
                    case QuestTopScene.State.SelectQuestArea:
                        // Same as the district picker: the area view is kept for reuse, so its
                        // finish handlers are dropped before it is hidden.
                        if (null != this._quest_world_view) {
                            this._quest_world_view.OnFinish.Clear();
                            NGUITools.SetActive(this._quest_world_view.gameObject, false);
                        }
                        break;
                    case QuestTopScene.State.SelectQuest:
                        if (null != this._quest_stage_view) {
                            Destroy(this._quest_stage_view.gameObject);
                            this._quest_stage_view = null;
                        }
                        break;
                    case QuestTopScene.State.SelectGachaQuest:
                        if (null != this._gacha_quest_stage_view) {
                            Destroy(this._gacha_quest_stage_view.gameObject);
                            this._gacha_quest_stage_view = null;
                        }
                        break;

                    case QuestTopScene.State.SelectHelper:
                        if (null != this._quest_helper_view) {
                            Destroy(this._quest_helper_view.gameObject);
                            this._quest_helper_view = null;
                        }
                        break;
                    case QuestTopScene.State.SelectParty:
                        if (null != this._quest_party_view) {
                            Destroy(this._quest_party_view.gameObject);
                            this._quest_party_view = null;
                        }
                        break;
                }
                // The new state is stored before the entry phase, so a handler that fires during
                // setup already sees the new state.
                this._current_view_state = newState;

                switch (this._current_view_state) {
                    // With no district there is no map to load, so the player is sent to
                    // HomeScene. Otherwise the force flag is passed on, which controls the mask
                    // and the rebuild in mapLoad.
                    case QuestTopScene.State.MapLoad:
                        if (this.QuestData.CurrentDistrict == null) {
                            Debug.LogWarning("this.QuestData.CurrentDistrict が null なので Home に移動します");
                            SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("HomeScene", SceneLoader.TransitType.BlackSlide);
                        } else {
                            this.StartCoroutine(this.mapLoad(this.QuestData.CurrentDistrict.map_id,force));
                        }
                        break;

                    case QuestTopScene.State.SelectQuestStage:
                        //00898196 操作不能状態になっているのを解除
                        this._BgController.isFixing = false;
                        this.togglePanels(this._QuestRootPanel.name, false);
					break;

                    case QuestTopScene.State.SelectQuestDistrict:
                        //地域をタップした場合，操作不能状態になる
                        //00898196 戻るボタンの動作不正
                        isQuestDistrictSetected = true;
                        // Locks the background while the picker is open; the view is created once
                        // and reused on later entries.
                        this._BgController.isFixing = true;
                        if (null == this._quest_area_view) {
                            this._quest_area_view = this.createQuestView<QuestTop.QuestArea>(_QuestAreaViewPrefab, true);
                        }
                        this.togglePanels(this._quest_area_view.name, false);
                        // Finishing the district picker reloads the map for the chosen district.
                        // Picking a world there moves on to the area picker.
                        EventDelegate.Add(this._quest_area_view.OnFinish, () =>
                        {
                            this.updateViewState(QuestTopScene.State.MapLoad);
                        });
                        EventDelegate.Add(this._quest_area_view.OnSelectWorld, () =>
                        {
                            this.updateViewState(QuestTopScene.State.SelectQuestArea);
                        });
                        this.StartCoroutine(this._quest_area_view.Initialize(this.QuestData));
                        break;
                    case QuestTopScene.State.SelectQuestArea:
                        //エリアをタップした場合，操作不能状態になる
                        //00898196 戻るボタンの動作不正
                        this._BgController.isFixing = true;
                        // The area view is created once and reused. Its OnFinish handler returns
                        // to the district picker, where the district choice is made.
                        if (null == this._quest_world_view) {
                            this._quest_world_view = this.createQuestView<QuestTop.QuestWorld>(_QuestWorldViewPrefab, true);
                        }
                        this.togglePanels(this._quest_world_view.name, false);
                        EventDelegate.Add(this._quest_world_view.OnFinish, () =>
                        {
                            this.updateViewState(QuestTopScene.State.SelectQuestDistrict);
                        });
                        this.StartCoroutine(this._quest_world_view.Initialize(this.QuestData));
                        break;

                    case QuestTopScene.State.SelectQuest:
                        // Clearing the gacha route makes nextScene start a plain battle with route
                        // 0 for whatever quest is chosen here.
                        this.isSelectEvent = false;
                        //レイヤーリセット
                        QuestData.CurrentGachaRoute = null;

                        //地域をタップした場合，操作不能状態になる
                        //00898196 戻るボタンの動作不正
                        this._BgController.isFixing = true;
                        // The world and area views are destroyed here, even though leaving their
                        // own states only hides them, so they are rebuilt the next time a picker
                        // opens.
                        if(null != this._quest_world_view)
                        {
                            Destroy(this._quest_world_view.gameObject);
                            _quest_world_view = null;
                        }
                        if(null != this._quest_area_view)
                        {
                            Destroy(this._quest_area_view.gameObject);
                            _quest_area_view = null;
                        }
                        if (null == this._quest_stage_view) {
                            this._quest_stage_view = this.createQuestView<QuestTop.QuestStage>(this._QuestStageViewPrefab, true);
                            this._quest_stage_view.PanelViewContainer = this._PanelViewContainer;
                        }
                        this.togglePanels(this._quest_stage_view.name, false);
                        // Choosing a quest first checks whether the Mitama limit needs raising. If
                        // so, the increase-max dialog is shown and the state stays here; otherwise
                        // the helper list opens.
                        EventDelegate.Add(this._quest_stage_view.OnSelect, () =>
                        {
                            if (SingletonMonoBehaviourAuto<GameDataManager>.Instance.CheckNeedIncreaseMax()){
                                StartCoroutine(CoIncreaseMaxLimit());
                            }
                            else{
                                updateViewState(QuestTopScene.State.SelectHelper);
                            }
                        });
                        // Cancelling returns to the map with stage symbols.
                        EventDelegate.Add(this._quest_stage_view.OnCancel, () =>
                        {
                            this.updateViewState(QuestTopScene.State.SelectQuestStage);
                        });
                        this.StartCoroutine(this._quest_stage_view.Initialize(this.QuestData));
                        break;

                    case QuestTopScene.State.SelectGachaQuest:
                        // Marks the gacha path so back from the helper list returns here instead
                        // of the normal quest list.
                        this.isSelectEvent = true;
                        //レイヤーリセット
                        QuestData.CurrentGachaRoute = null;

                        //地域をタップした場合，操作不能状態になる
                        //00898196 戻るボタンの動作不正
                        this._BgController.isFixing = true;
                        if (null != this._quest_world_view) {
                            Destroy(this._quest_world_view.gameObject);
                            _quest_world_view = null;
                        }
                        if (null != this._quest_area_view) {
                            Destroy(this._quest_area_view.gameObject);
                            _quest_area_view = null;
                        }
                        //current更新
                        this.QuestData.CurrentStage = this.QuestData.QuestTopData.events.gacha[0].stage;
                        if (null == this._gacha_quest_stage_view) {
                            this._gacha_quest_stage_view = this.createQuestView<GachaQuestStage>(this._GachaQuestStageViewPrefab, true);
                        }
                        this.togglePanels(this._gacha_quest_stage_view.name, false);
                        // Same increase-max check as the normal quest list before going on to the
                        // helper list.
                        EventDelegate.Add(this._gacha_quest_stage_view.OnSelect, () =>
                        {
                            if (SingletonMonoBehaviourAuto<GameDataManager>.Instance.CheckNeedIncreaseMax())
                            {
                                StartCoroutine(CoIncreaseMaxLimit());
                            }
                            else
                            {
                                updateViewState(QuestTopScene.State.SelectHelper);
                            }
                        });
                        this.StartCoroutine(this._gacha_quest_stage_view.Initialize(this.QuestData));
                        break;

                    case QuestTopScene.State.SelectHelper:
                        this._BgController.isFixing = true;
                        if (null == this._quest_helper_view) {
                            this._quest_helper_view = this.createQuestView<QuestTop.QuestHelper>(this._QuestHelperViewPrefab, true);
                        }
                        this.togglePanels(this._quest_helper_view.name, false);

                        // OnFinish is an event here rather than an EventDelegate list. The chosen
                        // friend is stored as SelectHelper before the party list opens.
                        this._quest_helper_view.OnFinish += delegate(Connection.Model.Common.Friend target) {
                            this.QuestData.SelectHelper = target;
                            this.updateViewState(QuestTopScene.State.SelectParty);
                        };
                        // The helper view also receives the scene itself along with the quest
                        // data.
                        this.StartCoroutine(this._quest_helper_view.Initialize(this, this.QuestData));
                        break;
                    case QuestTopScene.State.SelectParty:
                        //次へステージタップで発動
                        this._BgController.isFixing = true;
                        if (null == this._quest_party_view) {
                            this._quest_party_view = this.createQuestView<QuestTop.QuestParty>(this._QuestPartyViewPrefab, true);
                        }
                        this.togglePanels(this._quest_party_view.name, false);
                        // Finishing the party view asks for confirmation, and only a confirmed
                        // choice starts nextScene.
                        EventDelegate.Add(this._quest_party_view.OnFinish, () => {
                            DialogManager.Show("バトルを開始します。\n本当によろしいですか？", () =>
                            {
                                this.StartCoroutine(this.nextScene());
                            });
                        });
                        // The party view receives the Mitama icon cache together with the quest
                        // data.
                        this.StartCoroutine(this._quest_party_view.Initialize(this.QuestData, CacheMitamaIcon));
                        break;
                }
            }
        }

        /// <summary>
        /// カード系のviewを生成する
        /// </summary>
        /// <typeparam name="Type">View Type</typeparam>
        private Type createQuestView<Type>(GameObject viewPrefab, bool autoActive = true) where Type : MonoBehaviour
        {
            // Instantiates the prefab under the panel container and returns its component of the
            // requested type. If instantiation fails or the component is missing, it returns null.
            // Callers read .name from the result right away, so every view prefab must carry its
            // component.
            Type viewObject = null;
            GameObject prefab = NGUITools.AddChild(this._PanelViewContainer, viewPrefab);
            if (prefab) {
                viewObject = prefab.GetComponent<Type>();
                if (autoActive && null != viewObject) {
                    NGUITools.SetActive(viewObject.gameObject, true);
                }
            }
            return viewObject;
        }

        /// <summary>
        /// Shows the increase-max dialog in its not-enough mode and waits, polling once per frame
        /// until it reports closed. Its lab button closes it and loads MitamaScene. The view state
        /// is not changed, so closing it otherwise leaves the player on the same list.
        /// </summary>
        private IEnumerator CoIncreaseMaxLimit(){
            var obj = Instantiate(IncreaseMaxDialogPrefab) as GameObject;
            obj.transform.parent = this._PanelViewContainer.transform;
            var dialog = obj.GetComponent<Garberex.Scene.MitamaLab.IncreaseMaxDialog>();
            dialog.displayType = ConstMitamaLab.IncreaseMaxDialogType.NOT_ENOUGH;
            dialog.SetIncreaseMaxDialog();
            EventDelegate.Add(dialog._moveMitamaLab.onClick, () =>
            {
                dialog.OnCloseButton();
                SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("MitamaScene", SceneLoader.TransitType.BlackSlide);
            });
            dialog.onShow();
            while(dialog.isClosed != true)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Set on the first run and never cleared here, so repeated confirmations cannot start a
        /// second scene load.
        /// </summary>
        bool is_running_next_scene = false;
        private IEnumerator nextScene()
        {
            // NOTE: 1回だけ実行する
            if (this.is_running_next_scene) {
                yield break;
            }
            this.is_running_next_scene = true;

            // Music stops and UI input is switched off before the one-second wait, so nothing can
            // be tapped during the transition.
            SingletonMonoBehaviour<AudioManager>.Instance.stopBGM();

            this._UiCamera.gameObject.GetComponent<UICamera>().enabled = false;

            yield return new WaitForSeconds(1.0f);

            // 通信パラメータを作る
            if (SingletonMonoBehaviour<SceneLoader>.Instance
                && null != this.QuestData && null != this.QuestData.CurrentQuest
                && null != this.QuestData.SelectParty
                && null != this.QuestData.SelectHelper
                ) {
                // バトル
                if (0 < this.QuestData.CurrentQuest.adventure_id) {
                    // ダンジョン用仕様と共通仕様の2パターン
                    ScenarioScene.SceneParam param = new ScenarioScene.SceneParam() {
                        world_id = this.QuestData.CurrentWorld.id,
                        area_id = this.QuestData.CurrentArea.id,
                        district_id = this.QuestData.CurrentDistrict.id,
                        symbol_id = this.QuestData.CurrentStage.symbol_id,
                        quest_id = this.QuestData.CurrentQuest.id,
                        party_num = this.QuestData.SelectParty.num,
                        helper_id = this.QuestData.SelectHelper.id,
                        adventure_id = this.QuestData.CurrentQuest.adventure_id,
                    };
                    SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("ScenarioScene", param, SceneLoader.TransitType.BlackSlide);
                }
                else if (this.QuestData.CurrentGachaRoute == null) {
                    BattleScene.SceneParam param = new BattleScene.SceneParam() {
                        world_id = this.QuestData.CurrentWorld.id,
                        area_id = this.QuestData.CurrentArea.id,
                        district_id = this.QuestData.CurrentDistrict.id,
                        symbol_id = this.QuestData.CurrentStage.symbol_id,
                        quest_id = this.QuestData.CurrentQuest.id,
                        party_num = this.QuestData.SelectParty.num,
                        helper_id = this.QuestData.SelectHelper.id,
                        route_id = 0,
                    };
                    SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("BattleScene", param, SceneLoader.TransitType.BlackSlide); 
                }
                else { // ガチャステージであるならば、
                    // The gacha path differs from the plain battle only in route_id, which comes
                    // from the route that was selected.
                    BattleScene.SceneParam param = new BattleScene.SceneParam() {
                        world_id = this.QuestData.CurrentWorld.id,
                        area_id = this.QuestData.CurrentArea.id,
                        district_id = this.QuestData.CurrentDistrict.id,
                        symbol_id = this.QuestData.CurrentStage.symbol_id,
                        quest_id = this.QuestData.CurrentQuest.id,
                        party_num = this.QuestData.SelectParty.num,
                        helper_id = this.QuestData.SelectHelper.id,
                        route_id = this.QuestData.CurrentGachaRoute.route_id,
                    };
                    SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("BattleScene", param, SceneLoader.TransitType.BlackSlide);
                }
            }
        }
    }
}
