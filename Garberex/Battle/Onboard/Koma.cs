/*
 * A piece on the battle board: it draws itself from its KomaInfo and moves to the draw position
 * that BattleUtil computes from info.position and info.mochigoma. Pressing asks the VirtualBoard
 * to show choice and movable guides and keeps the positions it returns. Dragging shows a
 * placeholder each time the computed grid cell changes. Releasing, or tapping a guide cell in tap
 * mode, ends in endPress, which hides the guides and asks the VirtualBoard to drop the piece. The
 * static CurrentDraggingKoma and IsTapMode are shared by all pieces, and movement tweens raise the
 * sprite depth until onMovingCompleteHandler restores it.
 */
using DG.Tweening;
using Garberex.Audio;
using Garberex.Battle.Effect;
using Garberex.Const;
using Garberex.Difficult.Effect;
using Garberex.Utility;
using UnityEngine;
using System.Collections.Generic;
using Garberex.Data.Battle;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle.Onboard
{
/// <summary>
/// 盤上の駒のクラス.
/// 
/// プレイヤー操作：駒を押して置いた時、メッセージを発行する
/// 相手操作時はこのクラスが直接指定位置に表示する
/// </summary>
public class Koma : MonoBehaviour
{
	/// <summary>
	/// Sprite depth used while a piece is moving or pressed so that it draws above the others;
	/// onMovingCompleteHandler and snapGridPosition put back the depth captured in Awake.
	/// </summary>
	private const int MOVING_DEPTH = 6;
	private const float DROP_OFFSET_Y = 0.0f;

	/// <summary>
	/// Static callback shared by every piece; OnDestroy of a piece clears CurrentDraggingKoma
	/// only when that piece is the selected one.
	/// </summary>
	public delegate void OnDropKomaDelegate( Koma koma);
	/// <summary>
	/// endPress invokes this for a draggable piece once its drag ends, whether the piece was
	/// dropped or returned after a cancel.
	/// </summary>
	public static OnDropKomaDelegate OnDropKomaCallback = null;

	[SerializeField]
	private UIWidget		uiWidget = null;
	[SerializeField]
	private UILabel			komaNameLabel = null;
	[SerializeField]
	public UISprite			komaSprite = null;
	[SerializeField]
	private UISprite		komaGlowFrameSprite = null;	// 光る枠の画像
	[SerializeField]
	private UISprite		komaGlowIconSprite = null;	// 光る駒種アイコン画像
	[SerializeField]
	private UIDragObject	dragObject = null;
	[SerializeField]
	private VirtualBoard	virtualBoard = null;
	[SerializeField]
	private GameObject		glowEffect = null;
	[SerializeField]
	private GameObject		container = null;	// UIDragObjectスクリプトとアニメーションされるGameObject。駒本体。
	[SerializeField]
	private GameObject		zoomContainer = null;	// 拡大縮小アニメーション用のGameObject。駒の子のオブジェクト。
	[SerializeField]
	private TweenScale		zoomContainerTween = null;
	[SerializeField]
	private Collider		komaCollider = null;
	[SerializeField]
	private TweenAlpha		alphaTweener = null;

	/// <summary>
	/// 駒の情報（サーバーから受け取る情報）
	/// </summary>
	public KomaInfo info = null;

	////////////////////////////////////////////////////////////////////////
	/// 盤面操作状態管理変数.
	/// setGameStatusメソッドで変更されるデータ

	/// <summary>
	/// 現在選択中の駒であるか？ （発行者：PlayerControlとBoardController）
	/// </summary>
	public static Koma CurrentDraggingKoma
	{
		// Set to the pressed piece in OnPress, and set back to null by endPress, by OnDrag after a
		// cancelled drag, and by OnDestroy.
		get; private set;
	}

	/// <summary>
	/// ドラッグモードか、ボード上をタップして駒を選択したらガイドを置くなど別の処理をするか.
	/// 
	/// trueであればタッチ中の駒はドラッグできる.
	/// </summary>
	public static bool IsTapMode
	{
		// In tap mode a release does nothing: pressing the selected piece again deselects it, and
		// the player's pieces move by tapping a guide cell.
		get; private set;
	}

	/// <summary>
	/// 動きの途中か？ （発行者：DiTweenの終了コールバック）
	/// </summary>
	public bool isMoving
	{
		// Set true by an animated place, move, an animated returnToOriginalPos, animateIncoming
		// and moveToAttackGlobalPos; cleared only in onMovingCompleteHandler.
		get; private set;
	}
	////////////////////////////////////////////////////////////////////////

	private int originalDepth = 0;
	/// <summary>
	/// onIncomingComplete restores this value, so the entry animation does not change whether the
	/// piece accepts input.
	/// </summary>
	private bool colliderStateBeforeIncoming = false;	// 駒の登場アニメーションの直前に駒の入力有効無効の状態を記録しておく変数
	/// <summary>
	/// OnPress seeds this with the piece's own cell, so the first placeholder and sound come only
	/// once the drag leaves that cell.
	/// </summary>
	private GridPosition prevGridPos;		// ドラッグ中の前回位置の図柄を消すため、ドラッグ中の盤面アンカー位置を保存しておく
	/// <summary>
	/// Replaced by the list that VirtualBoard.showMovableGuide or calcMovableGridPosList returns;
	/// isMovablePos and endPress read it.
	/// </summary>
	private List<GridPosition> movableGridPosList = new List<GridPosition>(128);	// タッチ中の駒の移動可能場所リスト

	public static void SetTapMode( bool enable)
	{
		// タップモードにする
		IsTapMode = enable;
	}

	/// <summary>
	/// Shared tween completion target that undoes what a move set up: the depth from Awake and the
	/// isMoving flag.
	/// </summary>
	private void onMovingCompleteHandler()
	{
		komaSprite.depth = originalDepth;
		isMoving = false;
	}

	void Awake()
	{
		// Captures the editor-set depth before any move raises it to MOVING_DEPTH.
		originalDepth = komaSprite.depth;
	}
	void OnDestroy()
	{
		// Static state outlives this instance, so the selection is cleared here when it refers
		// to this piece, to avoid keeping a reference to a destroyed piece.
		if ( CurrentDraggingKoma == this) {
			CurrentDraggingKoma = null;
		}
	}

	/// <summary>
	/// Either BattleConfig.KomaStyle or the user's koma_style can select a style, and round pieces
	/// win when both match; any other style leaves both atlases unchanged.
	/// </summary>
	public void changeKomaAtlas()
	{
		Debug.Log ("BattleConfig.KomaStyle: " + BattleConfig.KomaStyle);
		// Without GameDataManager or its UserSetting nothing changes, even if
		// BattleConfig.KomaStyle alone would select a style.
		if( GameDataManager.Instance != null && GameDataManager.Instance.UserSetting != null) {
			Debug.Log ("GameDataManager.Instance.UserSetting.koma_style: " + GameDataManager.Instance.UserSetting.koma_style);

			// 丸駒の場合
			if ( BattleConfig.KomaStyle == (int)BattleConfig.style.MARUGOMA || GameDataManager.Instance.UserSetting.koma_style == (int)BattleConfig.style.MARUGOMA) {
				Debug.Log ("駒のアトラスを丸駒にします");
				komaSprite.atlas = BattleConfig.Instance.komaTypeA;
				komaGlowIconSprite.atlas = BattleConfig.Instance.komaTypeA;
			}
			// どうぶつしょうぎの場合
			else if ( BattleConfig.KomaStyle == (int)BattleConfig.style.ANIMAL || GameDataManager.Instance.UserSetting.koma_style == (int)BattleConfig.style.ANIMAL) {
				Debug.Log ("駒のアトラスをどうぶつしょうぎにします");
				komaSprite.atlas = BattleConfig.Instance.komaTypeC;
				komaGlowIconSprite.atlas = BattleConfig.Instance.komaTypeC;
			}
		}
	}

	/// <summary>
	/// 盤上の駒を初期化する
	/// </summary>
	/// <param name="info">駒の情報</param>
	public void init( KomaInfo info)
	{
		// Must be set first, since place reads info for the image, the position and visibility.
		this.info = info;

		// Clears any scale left over from an earlier zoom effect.
		stopZoomEffect();

		// 駒を置く 引数に駒の移動をアニメーションさせるかを指定する
		place( false);

		// 駒がプレイヤー端を向いているならドラッグできます
		if ( info.sente) {
			dragObject.enabled = true;
		} else {
			dragObject.enabled = false;
		}

		// 入力を有効にする
		setUserInteractionEnabled( true);

		// 駒のオブジェクト名をつける
		this.name = string.Format( "Koma_{0}_{1}", info.sente ? "sente" : "gote", info.koma_name);
	}

	/// <summary>
	/// UIDragObjectのtargetを再設定する
	/// 
	/// 駒が成っていないならcontainerGOになるが、
	/// 成ったら別GOとして作り直されるので、成りの最初の瞬間にこれを呼び出して
	/// targetを新駒GOにセットする
	/// </summary>
	public void resetUiDragObject()
	{
		dragObject.target = transform;
	}

	/// <summary>
	/// 駒を置く
	/// </summary>
	public void place( bool isAnimationEnabled = false)
	{
		// 駒のイメージを変更する
		changeKomaImage();

		// 描画先位置を駒の情報から得る
		Vector3 posEnd = (Vector3)BattleUtil.CalcKomaDrawPosition ( info.position, info.mochigoma);

		// The object is activated before tweening so that even a piece that ends up hidden is seen
		// while it moves; visibility is decided only when the tween completes.
		if ( isAnimationEnabled) {
			isMoving = true;
			gameObject.SetActive( true);
			// いちばん前に描画する
			komaSprite.depth = MOVING_DEPTH;
			// After 0.75 seconds the completion handler sets visibility and drag, then restores
			// depth and clears isMoving.
			transform.DOLocalMove( posEnd, 0.75f).SetEase( Ease.InOutCubic).OnComplete( onPlaceMovingCompleteHandler);
		} else {
			// The immediate path calls the same handler synchronously, so visibility and drag
			// state match the animated case.
			transform.localPosition = posEnd;

			// 動き終わりイベント処理メソッドを呼び出す
			onPlaceMovingCompleteHandler();
		}

	}

	/// <summary>
	/// Rule: sente pieces are shown and draggable; gote pieces are never draggable, and are hidden
	/// in hand and shown on the board.
	/// </summary>
	private void onPlaceMovingCompleteHandler()
	{
		if ( info.sente) {
			// プレイヤー端を向いている駒は表示する
			gameObject.SetActive( true);

			// プレイヤー端を向いている駒はドラッグできます
			dragObject.enabled = true;
		} else {
			// ドラッグできません
			dragObject.enabled = false;

			if ( info.mochigoma) {
				// 持ち駒のときは非表示にする.
				gameObject.SetActive( false);
			} else {
				// 盤面の駒のときは表示する
				gameObject.SetActive( true);
			}
		}

		// 動き終わりイベント処理メソッドを呼び出す
		onMovingCompleteHandler();
	}

	/// <summary>
	/// コライダーを有効にしたりしなかったりする
	/// </summary>
	/// <param name="isEnabled">If set to <c>true</c> is enabled.</param>
	public void setUserInteractionEnabled( bool isEnabled)
	{
		// With the collider off the piece gets no press or drag events.
		komaCollider.enabled = isEnabled;
	}

	/// <summary>
	/// 登場アニメーションをさせる
	/// </summary>
	/// <param name="duration">A duration.</param>
	public void animateIncoming( float duration = 0.25f)
	{
		// An inactive piece is skipped, leaving isMoving and the collider unchanged.
		if ( ! gameObject.activeSelf) {
			return;
		}

		isMoving = true;

		// 現在のタッチ有効無効の状態を記録する
		colliderStateBeforeIncoming = komaCollider.enabled;

		// 入力を無効にする
		komaCollider.enabled = false;

		// アニメーション開始位置を設定する
		Vector3 posStart = new Vector3( 0.0f, info.sente ? -100 : 100);
		// Only the container moves, starting 100 units below (sente) or above (gote) and sliding
		// to zero, so the piece's own position stays at its cell.
		container.transform.localPosition = posStart;

		// アニメーションを開始する
		container.transform.DOLocalMove( Vector3.zero, duration, true).SetEase( Ease.OutCubic).OnComplete( onIncomingComplete);

		// 駒は見えないようにしておく
		getReadyForFadingIn();

		// ふわっと表示させる
		startFadeIn( duration);
	}

	private void onIncomingComplete()
	{
		// 入力の有効無効の状態を元に戻す
		komaCollider.enabled = colliderStateBeforeIncoming;

		// 動き終わりイベント処理メソッドを呼び出す
		onMovingCompleteHandler();
	}

	/// <summary>
	/// ズームアニメーションを開始する
	/// </summary>
	public void startZoomEffect()
	{
		// Restarts the scale tween from its start on every call.
		zoomContainerTween.ResetToBeginning();
		zoomContainerTween.enabled = true;
	}

	/// <summary>
	/// ズームアニメーションを停止する
	/// </summary>
	public void stopZoomEffect()
	{
		// ズームアニメーションを止める
		zoomContainerTween.enabled = false;

		// Resetting the scale keeps a tween stopped partway from leaving the piece enlarged.
		zoomContainer.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// フェードインアニメーション開始状態に準備する.
	/// alpha=0にするだけ.
	/// </summary>
	public void getReadyForFadingIn()
	{
		// animateIncoming calls this before startFadeIn so that the piece starts hidden while it
		// begins to slide in.
		uiWidget.alpha = 0f;
	}

	/// <summary>
	/// ふわっと表示させるアニメーションタスクを走らせる.
	/// 事前にgetReadyForFadingInしておくこと.
	/// </summary>
	/// <param name="duration">sec</param>
	public void startFadeIn( float duration = 0.25f)
	{
		// onFadeInComplete clears the listeners again, so repeated calls do not pile up handlers.
		alphaTweener.SetOnFinished( onFadeInComplete);
		alphaTweener.from = 0f;
		alphaTweener.to = 1f;
		alphaTweener.duration = duration;
		alphaTweener.ResetToBeginning();
		alphaTweener.PlayForward();
		alphaTweener.enabled = true;
	}

	private void onFadeInComplete()
	{
		alphaTweener.enabled = false;

		alphaTweener.onFinished.Clear();
	}

	/// <summary>
	/// 駒を移動させる
	/// </summary>
	public void move()
	{
		// 駒の位置が変わらないので、くだまらない移動アニメーションをしないようにする
		Vector3 posEnd = (Vector3)BattleUtil.CalcKomaDrawPosition ( info.position, info.mochigoma);
		// Unity's Vector3 == compares within a small tolerance; a piece already at its cell
		// returns here without touching isMoving or depth.
		if ( posEnd == transform.localPosition) {
			Debug.Log( "移動の必要がありません");
			return;
		}

		// During kifu generation the piece jumps there, and isMoving and the depth stay as they
		// were.
		if ( BattleConfig.isGeneratingKifu) {
			// 棋譜再現のときにはアニメーションの必要がないのでアニメーション無しで動かす.
			transform.localPosition = posEnd;
		} else {
			// 棋譜再生でないときは駒の移動アニメーションをする
			isMoving = true;

			// いちばん前に描画する
			komaSprite.depth = MOVING_DEPTH;

			transform.DOLocalMove( posEnd, 0.75f).SetEase( Ease.InOutCubic).OnComplete( onMovingCompleteHandler);
		}
	}

	private void changeKomaImage()
	{
		// 駒の名前が表示されている場合
		if ( komaNameLabel.gameObject.activeSelf) {
			// 駒の見出し文字を更新する
			komaNameLabel.text = info.koma_name;

			// 角度を設定して表裏を反転させる
			float angle = info.sente ? 0f : 180f;
			// Gote labels are turned 180 degrees so that they face the other side.
			komaNameLabel.transform.localEulerAngles = new Vector3(0f, 0f, angle);
		}

		updateKomaSprite();
	}

	/// <summary>
	/// 駒を設定してある位置へ動かす
	/// にゅるっと出現させる時や棋譜再現生成の際などに使用.
	/// 動きのアニメーションはしないので、動きのときはmove()メソッドを使用する
	/// </summary>
	public void snapGridPosition()
	{
		transform.localPosition = (Vector3)BattleUtil.CalcKomaDrawPosition ( info.position, info.mochigoma);

		// Also restores the depth, since a pressed or moving piece may still be at MOVING_DEPTH.
		komaSprite.depth = originalDepth;

		// ズームアニメを止める.
		stopZoomEffect();
	}

	/// <summary>
	/// 駒を移動前の位置に戻す
	/// </summary>
	/// <param name="isAnimationEnabled">Is animation enabled.</param>
	public void returnToOriginalPos( bool isAnimationEnabled = true)
	{
		// 駒を移動前の位置に戻す
		if ( isAnimationEnabled) {
			// Returns over ConstBattle.KOMA_RETURN_TIME; the immediate branch below sets only the
			// position and leaves isMoving untouched.
			isMoving = true;
			transform.DOLocalMove( (Vector3)BattleUtil.CalcKomaDrawPosition ( info.position, info.mochigoma), ConstBattle.KOMA_RETURN_TIME).SetEase( Ease.InOutCubic).OnComplete( onMovingCompleteHandler);
		} else {
			transform.localPosition = (Vector3)BattleUtil.CalcKomaDrawPosition ( info.position, info.mochigoma);
		}
	}


	/// <summary>
	/// Refreshes label and sprite after info has changed, without moving the piece.
	/// </summary>
	public void updateKomaType()
	{
		changeKomaImage();
	}

	/// <summary>
	/// 指定した移動先の場所へ移動が可能かどうか
	/// </summary>
	/// <returns><c>true</c> 移動可能, <c>false</c> otherwise.</returns>
	/// <param name="gridPos">Grid position.</param>
	public bool isMovablePos( GridPosition gridPos)
	{
		if( movableGridPosList == null) {
			Debug.LogError( "移動可能場所が記録されていません");
			return false;
		}

		// Linear scan with GridPosition equality over whatever the last press or
		// storeMovableGridPosList produced; before either, the list is empty and the result is
		// false.
		foreach ( GridPosition gridPosTag in movableGridPosList ) {
			if ( gridPosTag == gridPos) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// 移動可能な場所を記録しておく
	/// </summary>
	/// <param name="isLimitViewRectEnabled">グリッドの表示範囲をはみ出して移動するガイド表示をしてはいけないなら、trueにする</param>
	public List<GridPosition> storeMovableGridPosList( bool isLimitViewRectEnabled = true)
	{
		// Hands the current list to the VirtualBoard and keeps whichever list comes back.
		movableGridPosList = virtualBoard.calcMovableGridPosList( this, movableGridPosList, isLimitViewRectEnabled);
		return movableGridPosList;
	}

	/// <summary>
	/// 駒の画像名を自分の情報から作る
	/// </summary>
	private void updateKomaSprite()
	{
		// 駒の画像を変える（引数は駒種類/先後）
		string spriteName = BattleUtil.MakeKomaImageName( info.koma_type, info.sente);

		// 駒の見た目を更新する
		if ( spriteName != komaSprite.spriteName) {
			komaSprite.spriteName = spriteName;
		}

		// 後手の王なら、オーラを出す.
		if ( !info.sente && info.koma_type == KomaType.OU) {
			// Only the gote OU gets the aura; every other piece switches it off, so a piece whose
			// type or side changes does not keep it.
			glowEffect.SetActive( true);
		} else {
			glowEffect.SetActive( false);
		}
	}

	/// <summary>
	/// 攻撃位置へ移動するアニメーションをする.
	/// </summary>
	/// <param name="attackPos">Attack position.</param>
	public void moveToAttackGlobalPos( Vector3 attackPos, float duration)
	{
		// くだまらないのでドラッグをさせなくする
		dragObject.enabled = false;

		isMoving = true;

		// いちばん前に描画する
		komaSprite.depth = MOVING_DEPTH;

		// Unlike the other moves this tweens the world position, and drag stays disabled after
		// arrival because nothing here turns it back on.
		transform.DOMove( attackPos, duration).SetEase( Ease.OutCubic).OnComplete( onMovingCompleteHandler);
	}

	/// <summary>
	/// ドラッグが取り消されたか
	/// </summary>
	public bool isDragCanceled
	{
		// Set by cancelDrag; cleared when a draggable piece is pressed and when OnDrag consumes
		// the cancel.
		get; private set;
	}

	/// <summary>
	/// タッチ中の駒のドラッグ操作に割り込んで、ドラッグをキャンセルする.
	/// </summary>
	public static void CancelIfDragging()
	{
		// ドラッグを中止する
		if ( CurrentDraggingKoma != null) {
			Debug.Log( "ドラッグをキャンセルします");
			CurrentDraggingKoma.cancelDrag();
		}
	}

	/// <summary>
	/// 移動可能な場所をタッチしたら駒を指定位置に移動させるイベント処理メソッド
	/// </summary>
	private void onClickGuideCell( GuideCell guideCell)
	{
		// タップした場所の盤面そのものの位置やグリッド座標が知りたいなら
		Debug.Log( guideCell.transform.localPosition );

		// A guide tap with no selected piece is ignored.
		if( CurrentDraggingKoma == null) {
			Debug.Log( "移動モードドラッグ中の駒がありません");
			return;
		}

		// 駒を指定したガイドの位置に置く
		CurrentDraggingKoma.transform.localPosition = guideCell.transform.localPosition;

		// ドラッグ終了
		CurrentDraggingKoma.endPress();
	}

	/// <summary>
	/// 駒のボタンを押したら、移動可能な場所を表示する
	/// </summary>
	/// <param name="isPressed">If set to <c>true</c> is pressed.</param>
	public void OnPress( bool isPressed)
	{
		if ( isPressed) {	// 押し始める向き

			// Pressing the selected piece again only deselects it; pressing another piece first
			// ends the previous selection, then continues to select this one.
			if ( IsTapMode) {
				// タップモードかつタップターゲットがタップ対象と同一なら
				// もう一回押したら対象外とする
				if ( CurrentDraggingKoma == this) {
					// タッチをやめたことにする
					endPress();
					return;
				}

				// 違う駒を再度タップしたらタッチをやめる
				if ( CurrentDraggingKoma != null) {
					CurrentDraggingKoma.endPress();
				}
			}

			// 移動できる場所をすべてガイドで表示する
			virtualBoard.showChoiceGuide( this);

			// 移動先ガイドを作成して表示する
			if( info.sente) {
				// プレイヤー端を向いている駒の時臨時で移動可能位置に移動するボタンを作る
				movableGridPosList = virtualBoard.showMovableGuide( this, onClickGuideCell);
			} else {
				// 相手の駒はいまのところ何もしない
				movableGridPosList = virtualBoard.showMovableGuide( this, null);
			}

			// Drag setup runs only for draggable pieces; undraggable ones are still selected
			// below.
			if( dragObject.enabled) {
				if( IsTapMode) {
					// 選ぶだけならドラッグは不可能
					dragObject.dragMovement = Vector3.zero;
				} else {
					// ドラッグを開始できる駒だったらドラッグ方向を元に戻してOK
					dragObject.dragMovement = new Vector3( 1f, 1f, 0f);
				}

				// 特別に一番前に表示する
				komaSprite.depth = MOVING_DEPTH;

				// 移動しようとしている駒の位置を記録しておく
				prevGridPos = info.position;

				// ドラッグなので大きくする
				transform.localScale = new Vector3( 1.2f, 1.2f, 1.2f);

				// ドラッグ復元フラグを戻す
				isDragCanceled = false;
			}   

			// 選択状態の駒切り替え
			CurrentDraggingKoma = this;
		} else {	// 指を離した向き
			// In tap mode the selection ends through a second tap, a guide tap or a cancel
			// instead.
			if ( IsTapMode) {
				// タップモードなのでタッチアップに何もしない
				Debug.Log( "タップモードなのでタッチアップでは何もしません");
			} else { 
				// 通常のドラッグモード
				endPress();
			}
		}
	}

	/// <summary>
	/// 駒ドラッグを終了
	/// </summary>
	private void endPress()
	{
		// 移動箇所ガイドをすべて削除する
		virtualBoard.hideMovableGuide( movableGridPosList, info.sente);

		// 予測をすべて削除
		virtualBoard.hidePlaceHolder();

		// Undraggable pieces only lose their guides and the selection.
		if( dragObject.enabled) 
		{    // もしドラッグ可能な駒なら実際にドラッグ後のイベント処理メソッドを呼び出す
			if( isDragCanceled) 
			{
				// ドラッグを復元するとき
				returnToOriginalPos( false);
			} else 
			{
				// 持ち駒を場所に置こうとする
				Vector3 pos = transform.localPosition;
				pos.y = pos.y;

				// The drop cell comes from where the drag or a guide tap left the piece's local
				// position.
				GridPosition gridPos = BattleUtil.CalcGridPosition( pos);

				// The put effect plays only when the cell differs from info.position;
				// DifficultEffectManager is used only when BattleEffectManager is absent.
				if ( BattleEffectManager.Instance != null && info.position != gridPos) {
					BattleEffectManager.Instance.showKomaPut( transform.position);
				} else if ( DifficultEffectManager.Instance != null && info.position != gridPos) {
					DifficultEffectManager.Instance.showKomaPut( transform.position);
				}

				// 位置を指定して、駒置きを実行する
				virtualBoard.dropKoma( this, gridPos, true, true);
			}

			// 選択可能場所を表示するガイドをすべて削除する
			virtualBoard.hideChoiceGuide();

			// 通常の大きさにしておく
			transform.localScale = Vector3.one;

			// プレイヤーの駒ドラッグ操作コールバックを呼び出す
			if( OnDropKomaCallback != null) {
				OnDropKomaCallback( this);
			}
		}

		// 選択状態の駒データの解除
		CurrentDraggingKoma = null;
	}

	/// <summary>
	/// ドラッグを取り消して、駒を置き場に戻す
	/// ドラッグして駒を置く前に駒の種類を選んでもらう時に使う
	/// </summary>
	public void cancelDrag()
	{
		// A second cancel only logs a warning, so endPress is not run twice for one drag.
		if( isDragCanceled) {
			Debug.LogWarning( "すでにドラッグはキャンセル済みです");
			return;
		}

		// ドラッグ復元の判定
		isDragCanceled = true;

		// ドラッグ処理終わりのメソッドを呼び出す（ドラッグ取り消しフラグがONになっていると位置が復元される）
		endPress();
	}

	/// <summary>
	/// 駒ドラッグ中の処理.
	/// </summary>
	/// <param name="dragDelta">Drag delta.</param>
	public void OnDrag( Vector2 dragDelta)
	{
		if( !dragObject.enabled) {
			// ドラッグを受け付けない駒のときは何もしない
			return;
		}

		// The first drag event after cancelDrag clears the touch's dragged and pressed targets,
		// resets the flag and the selection, then returns without a placeholder.
		if ( isDragCanceled) {
			// ドラッグ処理中にドラッグイベントを取り除く処理を行っているので、スルーする
			UICamera.currentTouch.dragged = null;

			// ドラッグ処理中にボタンを押した処理を取り除く処理を行っているので、スルーする
			// ガイドセルを削除するときにガイドセルが押されている状態だと駒を止める台から動かなくなるのを防ぐ
			UICamera.currentTouch.pressed = null;

			isDragCanceled = false;
			Koma.CurrentDraggingKoma = null;
			return;
		}

		// ドラッグ中の位置とグリッド位置計算
		Vector3 pos = transform.localPosition;
		pos.y = pos.y;
		GridPosition gridPos = BattleUtil.CalcGridPosition( pos);

		// Example: moving within one cell does nothing; crossing into a new cell swaps the
		// placeholder and plays se09_koma_move once.
		if ( gridPos != prevGridPos) {
			// 移動先グリッド位置が変わったので移動先図柄を変更する

			// 指定したグリッド位置の駒移動予測をヌルッと表示する
			virtualBoard.hidePlaceHolder();
			virtualBoard.showPlaceHolder( this, gridPos);

			// 前回の移動先グリッド位置を覚えておく
			prevGridPos = gridPos;

			// 音を鳴らす
			AudioManager.Instance.playSE( "se09_koma_move", 0f);
		}
	}

	void OnDrop( GameObject dropObject)
	{
		// Only logs the object the piece was dropped on.
		Debug.Log( "OnDrop: " + dropObject);
	}
}
}
