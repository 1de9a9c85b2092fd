/*
 * Loads every battle effect prefab once and hands out effect instances by name, reusing returned
 * ones before it instantiates new ones. At Start it waits until AssetBundleManager is ready, fills
 * effectDic from the "battleeffect.unity3d" bundle and only then sets isReady. createWithFilename
 * takes the newest pooled controller for that name or instantiates the prefab and attaches a
 * controller; the controller later goes back into effectPool through releaseEffect under the same
 * filename. The show helpers on top build the effect name and a position, and some also play sound
 * effects through AudioManager. The file also drives a cut-in prefab, a full-screen white flash
 * tween and two timed encounter sequences built on that flash.
 */
using System.Collections;
using System.Collections.Generic;
using Garberex.Const;
using Garberex.Utility.NotEditor;
using UnityEngine;

namespace Garberex.Battle.Effect {
    /// <summary>
    /// バトルシーンのエフェクト管理機能
    /// </summary>
    public class BattleEffectManager : Garberex.Utility.SingletonMonoBehaviour<BattleEffectManager> {

        /// <summary>
        /// Attack effect names are built as prefix + attribute part + suffix. For example, a
        /// critical player attack with Gi becomes "ef_player" + "_gi" + "_02" = "ef_player_gi_02".
        /// </summary>
        private const string ENEMY_ATTACK_PREFIX = "ef_enemy";
        private const string PLAYER_ATTACK_PREFIX = "ef_player";
        private const string NORMAL_ATTACK_SUFFIX = "_01";
        private const string CRITICAL_ATTACK_SUFFIX = "_02";

        /// <summary>
        /// showAttackEffect uses these default sound effects only when the caller passes no seName,
        /// and picks one by side and by critical.
        /// </summary>
        private const string SE_ENEMY_NORMAL_ATTACK = "se26_enemy_attack";
        private const string SE_ENEMY_CRITICAL_ATTACK = "se27_enemy_critical";
        private const string SE_PLAYER_NORMAL_ATTACK = "se28_ally_attack";
        private const string SE_PLAYER_CRITICAL_ATTACK ="se29_ally_critical";

        /// <summary> 味方の演出時の表示 Pos </summary>
        private Vector3 ONBOARD_PRESENTATION_POS = new Vector3(0, -4, 0);

        /// <summary>
        /// showCutin instantiates this prefab, and it needs a BattleCutin component for the texture
        /// and text to be set.
        /// </summary>
        [SerializeField]
        private GameObject prefabTestCutin;

        /// <summary> ロード済み（所有中）の全バトルエフェクト </summary>
        private System.Collections.Generic.Dictionary<string, GameObject> effectDic = new Dictionary<string, GameObject>();
        /// <summary> 生成して不使用なエフェクト（戻されたもの）.  Key: エフェクトファイル名  Value: エフェクトインスタンスのキャッシュ </summary>
        private System.Collections.Generic.Dictionary<string, List<BattleEffectCtrlBase>> effectPool = new Dictionary<string, List<BattleEffectCtrlBase>>();

        /// <summary>
        /// Holds only Sin, Gi and Tai, so showAttackEffect replaces an out-of-range attribute with
        /// Sin before it looks a value up here.
        /// </summary>
        private readonly Dictionary<Const.ConstCommon.AttrType, string> AttackAttrType2NameDic = new Dictionary<Const.ConstCommon.AttrType, string>() {
            { ConstCommon.AttrType.Sin, "_sin" },
            { ConstCommon.AttrType.Gi, "_gi" },
            { ConstCommon.AttrType.Tai, "_tai" }
        };

        /// <summary>
        /// Becomes true only after load has filled effectDic. A createWithFilename call before that
        /// can miss its prefab and return the "EffectNotFound" placeholder.
        /// </summary>
        public bool isReady { get; private set; }

        /// <summary>
        /// Tweens the alpha of the full-screen white mask. showFlashEffect reconfigures it on every
        /// call.
        /// </summary>
        [SerializeField]
        private TweenAlpha whiteMaskTweener;
        
        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine, so isReady is set only after the whole
        /// load coroutine has finished.
        /// </summary>
        IEnumerator Start() {
            // 全攻撃エフェクトRead
            yield return StartCoroutine(load());
            isReady = true;
        }

        private IEnumerator load() {
            // This check only logs, and the load below still runs a second time.
            if (isReady) {
                Garberex.Utility.NotEditor.Debug.Log("既にエフェクトの準備は完了しています");
            }
            // AssetBundleManager の準備完了を待つ
            while(!Utility.SingletonMonoBehaviour<AssetBundleManager>.Instance.isReady) {
                // Polls once per frame until the bundle manager can serve loads.
                yield return null;
            }
            // Fills effectDic in place. createWithFilename looks prefabs up by these same keys,
            // and effectDic keeps them for the whole lifetime of the manager.
            yield return StartCoroutine( Utility.SingletonMonoBehaviour<AssetBundleManager>.Instance.loadAllAssetsCR<GameObject>(
                "battleeffect.unity3d", effectDic) );
            Garberex.Utility.NotEditor.Debug.Log("バトルのエフェクトの読み込み完了");
        }

        /// <summary>
        /// A pooled controller for the filename wins and is reused through show. Otherwise the
        /// prefab is instantiated, or an empty placeholder named "EffectNotFound &lt;name&gt;" is
        /// made, so that callers can still position the result and release it. The pool is keyed by
        /// filename only, so a reused instance keeps whichever controller type it was first created
        /// with, whatever category this call asks for.
        /// </summary>
        public GameObject createWithFilename(string filename,  EffectCategory category = EffectCategory.Normal) {
            var effectCtrl = retainEffect(filename);
            GameObject gObj;
            if ( effectCtrl == null ) {    // 未生成ならインスタンス生成する
                if ( effectDic.TryGetValue(filename, out gObj) ) {
                    Garberex.Utility.NotEditor.Debug.Log("エフェクト新規インスタンス化します: " + filename);
                    gObj = GameObject.Instantiate(gObj) as GameObject;
                    // Looks the component up by its type name. It is disabled so the instance is
                    // not destroyed on a timer and can go back to the pool.
                    var destroyer = gObj.GetComponent("SM_destroyThisTimed") as MonoBehaviour;
                    if ( destroyer != null ) {
                        destroyer.enabled = false;      // 自分で破棄するため、destroyer を無効化しておく
                    }
                } else {
                    Garberex.Utility.NotEditor.Debug.LogError("エフェクトがありません: " + filename);
                    gObj = new GameObject();
                    gObj.name = "EffectNotFound " + filename;
                }
                // Normal gets BattleEffectCtrl. Every other category gets BattleEffectDropCtrl.
                if ( category == EffectCategory.Normal ) {
                    effectCtrl = gObj.AddComponent<BattleEffectCtrl>();
                } else {
                    effectCtrl = gObj.AddComponent<BattleEffectDropCtrl>();
                }
                // New instances are placed under the battle scene root.
                gObj.transform.parent =  Scene.SceneRoot<Scene.BattleScene>.Instance.gameObject.transform;
                // The filename given here is the key that releaseEffect later uses to pool this
                // controller.
                effectCtrl.init(this, filename, category);
            } else {
                // プール済みを再利用
                Garberex.Utility.NotEditor.Debug.Log("プール済みエフェクトを使います: " + filename);
                gObj = effectCtrl.gameObject;
                // A pooled instance goes through show instead of init, because init already ran
                // when it was first created.
                effectCtrl.show();
            }
            return gObj;
        }

        /// <summary>  プール済みのエフェクトを出し取る. （未プールならなし）</summary>
        private BattleEffectCtrlBase retainEffect(string filename){
            List<BattleEffectCtrlBase> effectCtrlList;
            if ( effectPool.TryGetValue(filename, out effectCtrlList) ) {
                if ( effectCtrlList.Count > 0 ){
                    var effectCtrl = effectCtrlList[effectCtrlList.Count - 1];
                    effectCtrlList.RemoveAt(effectCtrlList.Count - 1);
                    return effectCtrl;
                }
            }
            return null;
        }
        #region - BattleEffectCtrl -
        /// <summary>
        /// アクティブでなくなったエフェクトを返却します。
        /// </summary>
        /// <param name="effectCtrl"></param>
        public void releaseEffect(BattleEffectCtrlBase effectCtrl)
        {
            Garberex.Utility.NotEditor.Debug.Log("エフェクトをプールに戻します: " + effectCtrl.filename);
            List<BattleEffectCtrlBase> effectCtrlList;
            // The list for a filename is created on its first release, with an initial capacity of
            // 16. Duplicates are not checked, so a controller released twice is stored twice and
            // can later be handed out to two callers.
            if ( !effectPool.TryGetValue(effectCtrl.filename, out effectCtrlList) ) {
                effectCtrlList = new List<BattleEffectCtrlBase>() { Capacity = 16 };
                effectPool.Add(effectCtrl.filename, effectCtrlList);
            }
            effectCtrlList.Add(effectCtrl);
        }
        #endregion

        /// <summary>
        /// Works like createWithFilename and then moves the instance. A pooled instance keeps its
        /// previous position until this assignment.
        /// </summary>
        public GameObject createWithFilenameAt(string filename, Vector3 worldPos, EffectCategory category = EffectCategory.Normal) {
            var gObj = createWithFilename(filename, category);
            gObj.transform.position = worldPos;
            return gObj;
        }

        /// <summary> ランダムに味方フェニックスの攻撃エフェクトを生成する </summary>
        public GameObject createRandomMitamaAttack() {
            // Random.Range with int bounds excludes the maximum, so this picks one of 3 attributes
            // and one of 2 suffixes, giving 6 possible names such as "ef_player_tai_01".
            var attrNames = new string[] { "_sin", "_gi", "_tai" };
            var hintNames = new string[] { "_01", "_02" };
            var effectName = PLAYER_ATTACK_PREFIX + attrNames[UnityEngine.Random.Range(0, 3)] + hintNames[UnityEngine.Random.Range(0, 2)];
            return createWithFilename(effectName);
        }

        /// <summary> ランダムに敵フェニックスの攻撃エフェクトを生成する </summary>
        public GameObject createRandomEnemyAttack() {
            // Uses the same 6-way choice as createRandomMitamaAttack, but with the enemy prefix.
            var attrNames = new string[] { "_sin", "_gi", "_tai" };
            var hintNames = new string[] { "_01", "_02" };
            var effectName = ENEMY_ATTACK_PREFIX + attrNames[UnityEngine.Random.Range(0, 3)] + hintNames[UnityEngine.Random.Range(0, 2)];
            return createWithFilename(effectName);
        }

        /// <summary> 攻撃エフェクトを発動する </summary>
        /// <param name="isPlayer"> 味方の攻撃か否か </param>
        /// <param name="attrType"> 属性 </param>
        /// <param name="isCritical"> 痛恨判定か否か </param>
        /// <param name="globalPos"> ワールド座標 </param>
        /// <param name="specificEffectPrefabName"> 属性・痛恨判定による変化に関わらず、固有エフェクトを再生したければ、ここにエフェクトのPrefab名を渡す </param>
        public void showAttackEffect(bool isPlayer, Const.ConstCommon.AttrType attrType, bool isCritical, Vector3 globalPos, string specificEffectPrefabName=null, string seName=null) {
            // A value outside 1..3 is logged and replaced with Sin, a key the name dictionary
            // holds, so the lookup below uses a known entry.
            if ( (int)attrType < 1 || (int)attrType > 3 ) {
                Garberex.Utility.NotEditor.Debug.LogError("攻撃エフェクトの属性が不正な値です: " + attrType + " （チュートリアルなら問題ありません）" );
                attrType = Const.ConstCommon.AttrType.Sin;
            }

            // A non-empty specificEffectPrefabName overrides the built name. For example, a
            // non-critical player Tai attack without an override gives "ef_player_tai_01".
            var effectName =  string.IsNullOrEmpty(specificEffectPrefabName) ? 
                ((isPlayer ? PLAYER_ATTACK_PREFIX : ENEMY_ATTACK_PREFIX) + AttackAttrType2NameDic[attrType] +
                 (isCritical ? CRITICAL_ATTACK_SUFFIX : NORMAL_ATTACK_SUFFIX)) :
                  specificEffectPrefabName;

            var gObj = createWithFilename(effectName);
            gObj.transform.position = globalPos;

            // An explicit seName wins. Otherwise, for example, an enemy critical hit plays
            // "se27_enemy_critical".
            string targetSeName = seName;
            if ( string.IsNullOrEmpty(targetSeName) ) {
                if (isPlayer) {
                    if ( isCritical ) {
                        targetSeName = SE_PLAYER_CRITICAL_ATTACK;
                    } else {
                        targetSeName = SE_PLAYER_NORMAL_ATTACK;
                    }
                } else {
                    if ( isCritical ) {
                        targetSeName = SE_ENEMY_CRITICAL_ATTACK;
                    } else {
                        targetSeName = SE_ENEMY_NORMAL_ATTACK;
                    }
                }
            }
            Garberex.Audio.AudioManager.Instance.playSE(targetSeName);
        }

        /// <summary> 攻撃空振りエフェクトを発動する </summary>
        /// <param name="globalPos"> ワールド座標 </param>
        public void showMiss(Vector3 globalPos) {
            // The avoidance sound plays first, and then the "txt_miss" effect is placed at
            // globalPos.
            Garberex.Audio.AudioManager.Instance.playSE("se30_avoidance");
            var gObj = createWithFilename("txt_miss");
            gObj.transform.position = globalPos;
        }

        /// <summary> 駒置きエフェクトを発動する </summary>
        public void showKomaPut(Vector3 globalPos) {
            var gObj = createWithFilename("ef_put");
            gObj.transform.position = globalPos;
        }
        #region - 演出時のエフェクト -
        /// <summary>
        /// These presentation texts appear at the fixed onboard position (0, -4, 0). Win and lose
        /// use the world origin instead.
        /// </summary>
        public void showStart() {
            var gObj = createWithFilename("txt_start");
            gObj.transform.position = ONBOARD_PRESENTATION_POS;
        }
        /// <summary>
        /// Vector3 is a struct, so pos is a copy and the shared position stays unchanged. For
        /// example, offsetY 1.5 places the text at (0, -2.5, 0).
        /// </summary>
        public void showCorrect(float offsetY = 0) {
            var gObj = createWithFilename("txt_correct");
            var pos = ONBOARD_PRESENTATION_POS;
            pos.y += offsetY;
            gObj.transform.position = pos;
        }
        public void showFail() {
            var gObj = createWithFilename("ef_check_fail");
            gObj.transform.position = ONBOARD_PRESENTATION_POS;
        }
        public void showTimeUp() {
            var gObj = createWithFilename("txt_time_up");
            gObj.transform.position = ONBOARD_PRESENTATION_POS;
        }
        public void showOute() {
            var gObj = createWithFilename("txt_oute");
            gObj.transform.position = ONBOARD_PRESENTATION_POS;
        }
        public void showOshii() {
            var gObj = createWithFilename("txt_oshii");
            gObj.transform.position = ONBOARD_PRESENTATION_POS;
        }
        public void showWin() {
            var gObj = createWithFilename("txt_clear");
            gObj.transform.position = Vector3.zero;
        }
        public void showLose() {
            var gObj = createWithFilename("txt_game_over");
            gObj.transform.position = Vector3.zero;
        }
        
        /// <summary> カットイン画面を表示する(UI Root レイヤー) </summary>
        /// <param name="cutinTexture"></param>
        /// <param name="text"></param>
        public void showCutin(Texture cutinTexture, string text) {
            // Cut-ins are not pooled. Every call instantiates a new one and schedules its
            // destruction 1.5 s later, and that destruction happens even when the BattleCutin
            // lookup below fails.
            GameObject cutinObject = GameObject.Instantiate(prefabTestCutin) as GameObject;
            cutinObject.transform.localScale = Vector3.one;
            GameObject.Destroy(cutinObject, 1.5f);
            BattleCutin battleCut = cutinObject.GetComponent<BattleCutin>();
            if ( battleCut == null) {
                Garberex.Utility.NotEditor.Debug.LogError("BattleCutin を取得できませんでした");
              return;
            }
            battleCut.setTextureAndText(cutinTexture, text);
        }
        
        /// <summary> 画面全体を白くフラッシュする
        /// </summary>
        public void showFlashEffect(float duration) {
            // The tween is reset on every call because the encounter sequences use different
            // durations. It goes from alpha 1 to 0, so each flash starts fully white and fades
            // out.
            whiteMaskTweener.method = UITweener.Method.EaseOut;
            whiteMaskTweener.duration = duration;
            whiteMaskTweener.style = UITweener.Style.Once;
            whiteMaskTweener.from = 1f;
            whiteMaskTweener.to = 0f;
            whiteMaskTweener.SetOnFinished(onFlashEffectComplete);
            // ResetToBeginning restarts a flash that is still running from full white instead of
            // continuing from its current alpha.
            whiteMaskTweener.ResetToBeginning();
            whiteMaskTweener.enabled = true;
            whiteMaskTweener.gameObject.SetActive(true);
        }
        /// <summary>
        /// This is the onFinished callback set by showFlashEffect. It deactivates the mask once its
        /// alpha has reached 0.
        /// </summary>
        public void onFlashEffectComplete() {
            whiteMaskTweener.gameObject.SetActive(false);
        }

        /// <summary>
        /// Timeline: at 0 s a 0.2 s flash and a small quake sound; at 0.25 s a 1.2 s flash, two
        /// sounds and the encounter object shown; the coroutine ends at 1.75 s.
        /// </summary>
        public IEnumerator doEncountPresentationNormalCR(GameObject encountObject) {
            showFlashEffect(0.2f);
            Garberex.Audio.AudioManager.Instance.playSE("se52_quake_s");
            yield return new WaitForSeconds(0.25f);

            showFlashEffect(1.2f);
            Garberex.Audio.AudioManager.Instance.playSE("se51_darkness_l");
            Garberex.Audio.AudioManager.Instance.playSE("se53_quake_l");
            encountObject.SetActive(true);
            yield return new WaitForSeconds(1.5f);
        }

        /// <summary>
        /// Timeline: short flashes with a quake sound at 0 s, 0.25 s and 1.0 s; at 2.0 s the
        /// encounter object appears with a 1.8 s flash; the coroutine ends at 4.0 s.
        /// </summary>
        public IEnumerator doEntountPresentationBossCR(GameObject encountObject) {
            showFlashEffect(0.2f);
            Garberex.Audio.AudioManager.Instance.playSE("se52_quake_s");
            yield return new WaitForSeconds(0.25f);
            
            showFlashEffect(0.2f);
            Garberex.Audio.AudioManager.Instance.playSE("se52_quake_s");
            yield return new WaitForSeconds(0.75f);

            showFlashEffect(0.2f);
            Garberex.Audio.AudioManager.Instance.playSE("se52_quake_s");
            yield return new WaitForSeconds(1f);
            
            // The object is activated before the long flash starts, so it is already in place
            // while the screen is still white.
            encountObject.SetActive(true);
            showFlashEffect(1.8f);
            Garberex.Audio.AudioManager.Instance.playSE("se51_darkness_l");
            Garberex.Audio.AudioManager.Instance.playSE("se53_quake_l");
            yield return new WaitForSeconds(2f);
        }

        #endregion        
        
    }
}
