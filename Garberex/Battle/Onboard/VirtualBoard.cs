/*
 * Runs a puzzle-style shogi board of pooled piece objects on a 9x9 grid, indexed [x,y], where the
 * first side's promotion zone is y 6 to 8 and the second side's is y 0 to 2. init copies or adopts
 * a Kifu, centres the board on its focus square, spawns one Koma per KomaInfo and rebuilds
 * _boardMatrix, which legality checks, captures and history replay all read and write. A drop goes
 * through dropKoma, which validates the square, records capture, move or drop entries in
 * historyManager, and may promote or ask through a dialog. didDropKoma then judges the move
 * against kifu.answers and the Automation check search and fires onDidDropKomaCallback. Guide
 * overlays, a zoomed-out view with a tweened zoom-in, and per-entry undo and redo sit on the same
 * state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Garberex.Const;
using Garberex.Audio;
using Garberex.Utility;
using Garberex.Battle.UI;
using Garberex.Battle.Onboard;
using Garberex.Scene;
using Garberex.Data.Battle;
using Garberex.Data.User;
using Garberex.Data;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle.Onboard
{
    /// <summary>
    /// 将棋盤コマオブジェクト
    /// </summary>
    public class VirtualBoard : SingletonMonoBehaviour<VirtualBoard>
	{
        /// <summary>
        /// Fired at the end of didDropKoma; the list argument is the escape list from
        /// automation.calcAllEscapeFromOute, passed whether or not the move gave check.
        /// </summary>
        public delegate void OnDidDropKomaDelegate(bool isCorrect, bool isOute, List<List<HistoryManager.History>> listForHistoryList);
        /// <summary>
        /// Fired by nariKoma after the piece's type has been switched to its promoted type and the
        /// promotion has been recorded in history.
        /// </summary>
        public delegate void OnNariKomaDelegate(Koma koma);

        [SerializeField]
		GameObject boardPanelObject;
        [SerializeField]
        UIPanel clippingPanel;
        /// <summary>
        /// Clipping size read in Awake before any zoom, so updateClippingSize can divide it by the
        /// current scale.
        /// </summary>
        Vector2 defaultClippingSize;

        [SerializeField]
		GuidePanel guidePanel;

		[SerializeField]
		public Automation automation;

        [SerializeField]
        NariConfirmDialog nariConfirmDialog;

        [SerializeField]
		Koma komaTemplate;

        [SerializeField]
        KomaDai komaDai;

        public OnNariKomaDelegate onNariKomaCallback;
        public OnDidDropKomaDelegate onDidDropKomaCallback;

		/// <summary>
		/// Piece objects are borrowed from this pool in placeKomas and returned in clearKomas
		/// instead of being destroyed.
		/// </summary>
		GameObjectPool<Koma> komaPool;

		/// <summary>
		/// Window of the board the player may act in, recomputed from kifu.focus by
		/// moveAtFocusPosition and shared with guidePanel; movement and drop guides are cut to it
		/// unless the caller turns the limit off.
		/// </summary>
		public GridRect viewRect;
		public HistoryManager historyManager = new HistoryManager();
		public GridRect virtualRect = new GridRect(0, 0, 9, 9);

		public Dictionary<KomaType, KomaMovement> komaMovementDic;
		/// <summary>
		/// Indexed by the integer value of KomaType in calcMovableGridPosList, so its order must
		/// match the enum.
		/// </summary>
		public KomaMovement[] komaMovementArray;

		/// <summary>
		/// Keyed by koma_id; holds every spawned piece, on the board or in hand, including pieces
		/// hidden after capture.
		/// </summary>
		Dictionary<int, Koma> _komaList = new Dictionary<int, Koma>();
		/// <summary>
		/// Holds only pieces standing on the board; pieces in hand are never entered, so a null
		/// cell means an empty square.
		/// </summary>
		Koma[,] _boardMatrix = new Koma[9, 9];
		public Kifu kifu { get; private set; }
		public int senteDropCounter { get; private set; }

		/// <summary>
		/// 回避失敗情報。
		/// １手詰め専用
		/// </summary>
		Dictionary<int, List<GridPosition>> failInfo = new Dictionary<int, List<GridPosition>>();

		/// <summary>
		/// Squares last shown by showChoiceGuide; set to null when a non-answer piece is touched,
		/// so hideChoiceGuide then does nothing.
		/// </summary>
		List<GridPosition> choicePositionList;

		public Dictionary<int, Koma> komaList
		{
			get  { return _komaList; }
		}
		public Koma[,] boardMatrix
		{
			get { return _boardMatrix; }
		}
        public Koma ou { get; private set; }
		public Koma lastUserDropKoma { get; private set; }
        /// <summary>
        /// Set by nariKoma and cleared at the start of every dropKoma, so isCorrectAnswer can tell
        /// whether the piece just dropped was promoted during that same drop.
        /// </summary>
        Koma lastNariKoma;
        /// <summary>
        /// When true, didDropKoma returns at once and dropKoma leaves user interaction on, so moves
        /// are made without being judged.
        /// </summary>
        bool isFreeMove;
        /// <summary>
        /// Applies the piece atlas to the template before the pool clones it, so every pooled piece
        /// inherits it; the template itself is then hidden and stays as the parent reference for
        /// placed pieces.
        /// </summary>
        public override void Awake()
		{
			base.Awake();

			komaTemplate.changeKomaAtlas();
			komaPool = new GameObjectPool<Koma>(komaTemplate.gameObject, 16);
			komaTemplate.gameObject.SetActive(false);

            defaultClippingSize = clippingPanel.GetViewSize();

            // Replaces the serialized komaDai reference with the scene singleton.
            komaDai = SingletonMonoBehaviour<KomaDai>.Instance;
        }
        /// <summary>
        /// Order matters here: the board is moved to the focus before viewRect is handed to the
        /// guide panel, pieces are spawned before the matrix is built from them, and history is
        /// cleared last so the new layout starts with an empty stack.
        /// </summary>
        public void init(Kifu kifu, bool isRetry = false, bool dontModify = false, bool isFreeMove = false, bool isZoomOutEnabled = false)
        {
            // placeKomas writes adjusted hand positions back into the KomaInfo objects of the
            // kifu, so a JSON round trip gives this board its own copy when the caller's data must
            // stay unchanged.
            if (dontModify)
            {
                // 返却してはいけないデータがあるので、深いコピーをとる
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(kifu);
                kifu = Newtonsoft.Json.JsonConvert.DeserializeObject<Kifu>(json);
            }
            this.kifu = kifu;
            this.isFreeMove = isFreeMove;
            this.senteDropCounter = 0;

			// changeZoom(1f) restores full scale but moves to whatever targetPosInZoom holds, so
			// moveAtFocusPosition must follow to set the real focus position.
			changeZoom(1f);
            moveAtFocusPosition();

            guidePanel.viewRect = this.viewRect;

            placeKomas();
            initBoardMatrix();
            historyManager.clear();

            lastNariKoma = null;

            // リトライでない場合のみ失敗情報をクリアする。リトライの場合は失敗をひきずる
            if (isRetry == false)
            {
                // Keeping failInfo across a retry means squares that already failed stay hidden
                // from the movable guide.
                clearFailInfo();
            }

            ///-------------------------
            /// ズームアウト
            ///-------------------------
            if(isZoomOutEnabled)
            {
                // 静的タイルを無効にする
                SingletonMonoBehaviour<BoardTilesManager>.Instance.enableStatic(false);

                // ズーム時は持ち駒も移動
                moveMochigomaToKomaDai();
                // The hand pieces are reparented under the piece stand first, so they ride along
                // with its reset position while the board is shown shrunk.
                komaDai.resetToIncomingPos();

                // Leaves the board at scale 0.58 and centred at the origin; startZoomInFocus is
                // the path back to the focused view.
                resetToZoomOut();

                // 位置ラベルを消す
                SingletonMonoBehaviour<BoardTilesManager>.Instance.clearPosLabels();
            }

            ///-------------------------
            /// フツーの表示
            ///-------------------------
            else
            {
                // 着目座標の描画
                SingletonMonoBehaviour<BoardTilesManager>.Instance.updateFocus(this.kifu.focus);

                // Static tiles are switched off in the zoom-out branch and back on here and at the
                // end of startZoomInFocus.
                SingletonMonoBehaviour<BoardTilesManager>.Instance.enableStatic(true);
            }
        }

        /// <summary>
        /// 将棋盤を縮小表示にする
        /// </summary>
        public void resetToZoomOut()
        {
            // Centring at the origin matches changeZoom at progress 0, where the position is
            // targetPosInZoom times zero.
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localScale = new Vector3(ZOOM_OUT_SCALE, ZOOM_OUT_SCALE, 1f);

            komaDai.gameObject.SetActive(false);
            SingletonMonoBehaviour<BoardTilesManager>.Instance.clearPosLabels();

            // Widens the clip area by 1 / 0.58, about 1.72 times, so the shrunk board is not cut
            // off.
            updateClippingSize(ZOOM_OUT_SCALE);
            this.isZoomOut = true;
        }

        /// <summary>
        /// 持ち駒を台にうつす
        /// </summary>
        void moveMochigomaToKomaDai()
        {
            // Only the first side's hand pieces are reparented; the second side's hand pieces keep
            // their parent.
            foreach (Koma koma in komaList.Values)
            {
                if (koma.info.sente && koma.info.mochigoma)
                {
                    koma.transform.parent = komaDai.transform;
                }
            }
        }

        /// <summary>
        /// 持ち駒を元に戻す
        /// </summary>
        void returnMochigomaToOriginal()
        {
            foreach (Koma koma in komaList.Values)
            {
                if (koma.info.sente && koma.info.mochigoma)
                {
                    // Reverses moveMochigomaToKomaDai by putting pieces back under the template's
                    // parent, the same parent placeKomas uses; the drag object is reset after the
                    // reparent.
                    koma.transform.parent = komaTemplate.transform.parent;
                    koma.resetUiDragObject();
                }
            }
        }

        /// <summary>
        /// Scale of the zoomed-out board; changeZoom interpolates from here up to 1.
        /// </summary>
        const float ZOOM_OUT_SCALE = 0.58f;
        /// <summary>
        /// Extra upward shift added to every focus position computed by calcFocusPosition.
        /// </summary>
        const float DESIGN_OFFSET_Y = 11f;
        /// <summary>
        /// Focus position that changeZoom scales by progress; set by startZoomInFocus before the
        /// tween starts.
        /// </summary>
        Vector2 targetPosInZoom;
        bool isZoomOut;
        void updateClippingSize(float zoomScale)
        {
            // Dividing by the scale keeps the clipped area the same on screen; at scale 0.79 a
            // size of 790 becomes 1000.
            Vector2 size = defaultClippingSize / zoomScale;
            clippingPanel.SetRect(0f, 0f, size.x, size.y);
        }

        /// <summary>
        /// Coroutine; the caller must run it to completion, since the focus tiles, static tiles and
        /// hand-piece parents are only restored after the tween ends.
        /// </summary>
        public IEnumerator startZoomInFocus(float duration = 0.5f)
        {
            bool isZooming = true;
            komaDai.incoming(duration);

            // Must be set before the tween starts, because every changeZoom step reads it.
            targetPosInZoom = calcFocusPosition();

            // Tweens progress from 0 to 1 through changeZoom, so scale rises from 0.58 to 1 and
            // position moves from the origin to the focus.
            DOTween.To(changeZoom, 0f, 1f, duration).SetEase(Ease.OutQuad).OnComplete(()=>
            {
                isZooming = false;
            });

            while(isZooming)
            {
                yield return null;
            }

            // Snaps to the exact end state in case the last tween step stopped short of progress
            // 1.
            changeZoom(1f);
            moveAtFocusPosition();
            yield return null;

            // The board panel is kept inactive while hand pieces are reparented and tiles are
            // redrawn, then shown again at the end.
            boardPanelObject.SetActive(false);
            returnMochigomaToOriginal();

            // 着目座標の描画
            SingletonMonoBehaviour<BoardTilesManager>.Instance.updateFocus(this.kifu.focus);

            SingletonMonoBehaviour<BoardTilesManager>.Instance.enableStatic(true);
            this.isZoomOut = false;

            boardPanelObject.SetActive(true);
        }

        void changeZoom(float progress)
		{
            // Linear blend from 0.58 to 1: progress 0.5 gives 0.42 * 0.5 + 0.58 = 0.79.
            float scale = (1f - ZOOM_OUT_SCALE) * progress + ZOOM_OUT_SCALE;
			gameObject.transform.localScale = new Vector3(scale, scale, 1f);
            updateClippingSize(scale);

            // Position goes from the origin at progress 0 to the focus position at progress 1, in
            // step with the scale.
            Vector2 pos = targetPosInZoom * progress;
            gameObject.transform.localPosition = pos;
        }


        /// <summary>
        /// Unlike init, reuses the existing pieces and leaves fail info untouched; only positions,
        /// drop counter, matrix and history are reset.
        /// </summary>
        public void refresh()
		{
			senteDropCounter = 0;
			refreshKomaPlaces();
			initBoardMatrix();
			historyManager.clear();
		}

		/// <summary>
		/// 今回の候補となる駒に候補ラベルを貼って目立たせる
		/// </summary>
		public void setCandidate()
		{
			// Marks the piece of the first answer; the dictionary indexer throws if that koma_id
			// was never spawned.
			int komaId = this.kifu.answers[0].koma_id;
			this._komaList[komaId].info.candidate = true;
		}

		/// <summary>
		/// フォーカスポジションの中央座標計算
		/// </summary>
		/// <returns></returns>
		Vector2 calcFocusPosition()
		{
			int visibleHeight = 5;

			// Shifts one column of 185.5 units per step from column 4; focus x 4 gives 371, focus
			// x 6 gives 0.
			float baseX = -(this.kifu.focus.x + 1 - 5) * 185.5f + 371f;
			// Rows are 184 units; focus y 4 gives 0 + 4 * 184 / 2 = 368, and focus y 3 gives 184 +
			// 368 = 552, before the design offset of 11 is added.
			float baseY = -(this.kifu.focus.y + 1 - visibleHeight) * 184f + (visibleHeight-1) * 184f / 2f;
            baseY = baseY + DESIGN_OFFSET_Y; // デザイン上 Y を少し浮かせている

            return new Vector2(baseX, baseY);
        }

        /// <summary>
        /// 指定の focus をもとに盤面を移動する
        /// </summary>
        void moveAtFocusPosition()
		{
            // Unlike changeZoom, this sets the position directly without using targetPosInZoom.
            Vector2 pos = calcFocusPosition();
            this.gameObject.transform.localPosition = new Vector3(pos.x, pos.y, 0f);

            // viewRect
            viewRect.x = this.kifu.focus.x + 1 - 5;
			viewRect.y = this.kifu.focus.y + 1 - 4;
			viewRect.width = 5;
			viewRect.height = 4;
		}

		/// <summary>
		/// コマをクリアする
		/// </summary>
		/// <param name="isClearFailEnabled">失敗情報もクリアするか</param>
		public void clearKomas(bool isClearFailEnabled = false)
		{
			// Tweens are killed before release so a pooled piece cannot keep moving once it is
			// reused.
			foreach(var koma in _komaList.Values)
			{
				koma.transform.DOKill();
				komaPool.release(koma);
			}
			// The pieces go back to the pool, but fail info is only dropped when the caller asks.
			_komaList.Clear();

			if(isClearFailEnabled)
			{
				clearFailInfo();
			}
		}

        /// <summary>
        /// コマを配置する
        /// </summary>
        void placeKomas()
        {
            // Returns any previous pieces to the pool first, so a second init does not leak
            // objects.
            clearKomas();
            int senteMochigomaCount = 0;
            _komaList = new Dictionary<int, Koma>();
            foreach (KomaInfo komaInfo in this.kifu.komas)
            {
                // 持ち駒の座標補正
                if(komaInfo.mochigoma)
                {
                    if(komaInfo.sente)
                    {
                        // The first side's hand pieces line up in a row from column focus.x - 4 at
                        // row focus.y - 4; with focus (6,6) they go to (2,2), (3,2) and so on.
                        komaInfo.position = new GridPosition(this.kifu.focus.x + 1 - 5 + senteMochigomaCount, this.kifu.focus.y - 4);
                        senteMochigomaCount++;
                    }
                    else
                    {
                        // All of the second side's hand pieces share one off-board square to the
                        // left of the window.
                        komaInfo.position = new GridPosition(this.kifu.focus.x - 5, this.kifu.focus.y + 1);
                    }
                }

                // Each piece is parented like the template and given scale 1 before init, so it
                // does not inherit a leftover scale from pooling.
                Koma koma = this.komaPool.createObject(true);
                koma.transform.parent = this.komaTemplate.transform.parent;
                koma.transform.localScale = Vector3.one;
                koma.init(komaInfo);

                _komaList.Add(koma.info.koma_id, koma);
            }
        }

		/// <summary>
		/// コマの位置の更新のみ
		/// </summary>
		void refreshKomaPlaces()
		{
            // Same hand layout rule as placeKomas, applied to the existing pieces, followed by a
            // place call for every piece.
            int senteMochigomaCount = 0;
            foreach (Koma k in this._komaList.Values)
            {
                // 持ち駒の座標補正
                if(k.info.mochigoma)
                {
                    if(k.info.sente)
                    {
                        k.info.position = new GridPosition(this.kifu.focus.x + 1 - 5 + senteMochigomaCount, this.kifu.focus.y - 4);
                        senteMochigomaCount++;
                    }
                    else
                    {
                        k.info.position = new GridPosition(this.kifu.focus.x - 5, this.kifu.focus.y + 1);
                    }
                }
                k.place();
            }
		}

		/// <summary>
		/// 駒台に移動
		/// </summary>
		void placeCapturedKoma(Koma capturedKoma)
		{
            // A captured piece always reverts to its unpromoted type first.
            cancelNariKoma(capturedKoma);

            // dropKoma has already given the captured piece to the capturing side, so this branch
            // runs when the first side captured it.
            if (capturedKoma.info.sente) // 味方の駒を取られた場合は手持ち
            {
                // 手持ちに居座標が存在しているか
                bool[] sentePiece = new bool[9];
                // Marks which columns of the hand row already hold one of the first side's hand
                // pieces, skipping the captured piece itself.
                foreach (Koma koma in collectPlayerKomas())
                {
                    if (koma == capturedKoma)
                        continue;

                    if (koma.info.mochigoma)
                        sentePiece[koma.info.position.x] = true;
                }

                //  Ｘ座標が重なっているか
                int baseX = this.kifu.focus.x + 1 - 5;
                int max = baseX + 5;
                int x = baseX;
                for (; x < max; x++)
                {
                    if (sentePiece[x]) continue;

                    capturedKoma.info.position = new GridPosition(x, this.kifu.focus.y - 4);
                    capturedKoma.place();
                    break;
                }

                // The loop only reaches max when all five hand columns were taken, and then the
                // piece is left where it was.
                if (x >= max)
                {
                    Debug.LogError("空きが無かった。バグ？");
                }
            }
            else
            {
                // 非表示にする事で駒台に送還
                capturedKoma.gameObject.SetActive(false);
            }
        }

		/// <summary>
		/// 自駒の配列を収集
		/// </summary>
		/// <returns></returns>
		public Koma[] collectPlayerKomas()
		{
            // Includes the first side's hand pieces as well as those on the board.
            List<Koma> list = new List<Koma>() {Capacity = 8 };
			foreach (Koma k in this._komaList.Values)
			{
				if (k.info.sente)
					list.Add(k);
			}
			return list.ToArray();
		}

		/// <summary>
		/// コマがまだ移動中かどうか
		/// </summary>
		/// <returns></returns>
		public bool checkIfKomaMoving()
		{
			// True as soon as any single piece reports it is still moving.
			foreach(var koma in _komaList.Values)
			{
				if(koma.isMoving)
					return true;
			}
			return false;
		}

		/// <summary>
		/// コマを滑り込みアニメーションで飛来させる
		/// </summary>
		public void startKomaIncoming()
		{
			foreach(var koma in _komaList.Values)
			{
				koma.animateIncoming(0.25f);
			}
		}

		public void startCandidateAnimation()
		{
            // Guide-disabled battles never start the effect, while stopCandidateAnimation has no
            // such check.
            if (SingletonMonoBehaviour<BattleConfig>.Instance.isGuideDisabled) return;

            foreach (var koma in _komaList.Values)
			{
				if(koma.info.candidate)
				{
					koma.startZoomEffect();
				}
			}
		}
		public void stopCandidateAnimation()
		{
			foreach(var koma in _komaList.Values)
			{
				if(koma.info.candidate)
				{
					koma.stopZoomEffect();
				}
			}
		}

		/// <summary>
		/// すべての駒のユーザ操作の有効・無効を切り替える
		/// </summary>
		/// <param name="isEnabled"></param>
		public void setKomaUserInteractionEnabled(bool isEnabled)
		{
			foreach (var koma in _komaList.Values)
            {
                koma.setUserInteractionEnabled(isEnabled);
            }
		}

		////////////////////////////////////////////////////
		/// 二次元配列による Automation のための初期化処理
		////////////////////////////////////////////////////
		/// <summary>
		/// 盤上のコマの配置状態を保持した配列を初期化する
		/// </summary>
		void clearBoardMatrix()
		{
            // Cleared before every rebuild so squares left by removed or moved pieces do not keep
            // stale references.
            for (int j = 0, ylen = _boardMatrix.GetLength(1); j < ylen; j++)
            {
                for (int i = 0, xlen = _boardMatrix.GetLength(0); i < xlen; i++)
                {
                    _boardMatrix[i, j] = null;
                }
            }
        }
		/// <summary>
		/// Builds the matrix from piece positions, so it is only as correct as koma.info.position
		/// on each piece.
		/// </summary>
		void initBoardMatrix()
		{
			clearBoardMatrix();
			foreach(Koma koma in _komaList.Values)
			{
				if(koma.info.mochigoma)
					continue;
				// Hand pieces were skipped above because their positions are display slots, not
				// board squares.
				_boardMatrix[koma.info.position.x, koma.info.position.y] = koma;

				// Remembers the second side's king, the one the puzzles aim to mate.
				if(koma.info.sente == false && koma.info.koma_type == KomaType.OU)
				{
					this.ou = koma;
				}
			}
		}

		/// <summary>
		/// コマのガイド（マス）を表示
		/// </summary>
		/// <param name="koma"></param>
		public void showChoiceGuide(Koma koma)
		{
            // Only the first answer is used for the choice guide.
            if (this.kifu.answers == null || this.kifu.answers.Length == 0)
            {
                Debug.Log("答えが設定されていません");
                return;
            }

            Answer answer = this.kifu.answers[0];
			if(koma.info.koma_id != answer.koma_id)
			{
				// Touching any other piece clears the stored list, so hideChoiceGuide then has
				// nothing to hide.
				choicePositionList = null;
				return;
			}

			if(answer.choicePositions == null)
			{
                Debug.Log("選択肢候補が設定されていません");
				return;
			}

			// Copied so later guide hiding uses this snapshot even if the answer's array is
			// changed.
			choicePositionList = new List<GridPosition>(answer.choicePositions);

			this.guidePanel.showGuide(choicePositionList, GuideCell.GuideType.CHOICE);
		}
		public void hideChoiceGuide()
		{
			if(choicePositionList != null)
			{
				this.guidePanel.hideGuide(choicePositionList, GuideCell.GuideType.CHOICE);
			}
		}
		/// <summary>
		/// Returns the filtered list so the caller can hand the same squares back to
		/// hideMovableGuide.
		/// </summary>
		public List<GridPosition> showMovableGuide(Koma koma, GuideCell.OnClickGuideCellDelegate callback = null)
		{
			////////////////////
			/// 移動可能ガイド
			////////////////////
			List<GridPosition> gridPosList = calcMovableGridPosList(koma);

			////////////////////
			/// 回避失敗ガイド
			////////////////////
			List<GridPosition> failedGridPosList;
			// Fail info holds destinations where a move by this piece gave no check; those squares
			// are left out of the guide.
			if(failInfo.TryGetValue(koma.info.koma_id, out failedGridPosList))
			{
				Debug.Log("過去に失敗の駒です");

				// 過去に失敗している場合、移動可能ガイドから除去する
				for(int i = 0; i < gridPosList.Count; )
				{
					if(failedGridPosList.Contains(gridPosList[i]))
					{
						Debug.Log("過去に失敗した場所なので移動先候補から除去します");
						gridPosList.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}
			}

			guidePanel.showGuide(gridPosList, GuideCell.GuideType.MOVABLE, koma.komaSprite, callback);
            return gridPosList;
		}

        /// <summary>
        /// 移動ガイドを畳む
        /// </summary>
        /// <param name="gridPosList"></param>
        /// <param name="isSente"></param>
        public List<GridPosition> hideMovableGuide(List<GridPosition> gridPosList, bool isSente)
		{
			// Returns the list unchanged so it can be chained.
			this.guidePanel.hideGuide(gridPosList, GuideCell.GuideType.MOVABLE);
            return gridPosList;
		}

        /// <summary>
        /// One shared list, so hidePlaceHolder always hides the square from the latest
        /// showPlaceHolder call.
        /// </summary>
        List<GridPosition> placeHolderGridPosList = new List<GridPosition>();
        public void showPlaceHolder(Koma koma, GridPosition gridPos)
        {
            placeHolderGridPosList.Clear();
            placeHolderGridPosList.Add(gridPos);
			this.guidePanel.showGuide(placeHolderGridPosList, GuideCell.GuideType.PLACEHOLDER, koma.komaSprite);
        }

        public void hidePlaceHolder()
        {
			this.guidePanel.hideGuide(placeHolderGridPosList, GuideCell.GuideType.PLACEHOLDER);
        }

		/// <summary>
		/// コマの移動ガイド情報の計算
		/// </summary>
		/// <param name="koma"></param>
		/// <param name="recycleObject">（任意）うまく使えばGCへの負担を軽減できる再利用オブジェクト</param>
		/// <returns></returns>
		public List<GridPosition> calcMovableGridPosList(Koma koma, List<GridPosition> recycleObject = null, bool isLimitViewRectEnabled = true)
		{
			if(koma.info.mochigoma)
			{
				// Pieces in hand follow drop rules rather than movement patterns.
				return calcMochigomaPlacableGridPosList(koma, recycleObject, isLimitViewRectEnabled);
			}

			// A recycled list is cleared and refilled, so callers must not rely on its old
			// contents after the call.
			var gridPosList = recycleObject;
			if(gridPosList == null)
			{
				// A fresh list starts with room for 128 squares.
				gridPosList = new List<GridPosition>() { Capacity = 128 };
			}
			else
			{
				gridPosList.Clear();
			}

			// Step directions move exactly one offset; straight directions repeat an offset until
			// something blocks.
			KomaMovement movement = this.komaMovementArray[(int)koma.info.koma_type];
			GridPosition baseGridPos = koma.info.position;
			GridPosition tmpGridPos;

			// ステップ
			foreach(GridPosition gridPos in movement.step_directions)
			{
				// 座標は先手の座標が基準で格納されているので、後手の場合xを反転して格納する
				if(koma.info.sente == false)
					gridPos.flip();

				// 移動ガイドの適用位置
				tmpGridPos = baseGridPos + gridPos;

				// 王駒だけviewRectの範囲制限を効かせない
				if(koma.info.koma_type != KomaType.OU && isLimitViewRectEnabled)
				{
					// The king may step outside the play window, but any other piece may not while
					// the limit is on.
					if(!viewRect.contains(tmpGridPos))
						continue;
				}

				// 画面範囲制限を効かせる
				if(tmpGridPos.y < 0 || tmpGridPos.y >= 9 || tmpGridPos.x < 0 || tmpGridPos.x >= 9)
					continue;

				// 指定場所に自分の駒ある場合は自分のコマの場合スルー
				Koma destKoma = this._boardMatrix[tmpGridPos.x, tmpGridPos.y];
				// Empty squares and enemy-occupied squares are both valid targets; squares holding
				// the same side's piece are left out.
				if(destKoma == null)
				{
					gridPosList.Add(tmpGridPos);
				}
				else if(destKoma.info.sente != koma.info.sente)
				{
					gridPosList.Add(tmpGridPos);
				}
			}

			// 飛車タイプ
			foreach(GridPosition gridPos in movement.straight_directions)
			{
				// 現在位置取得
				tmpGridPos = baseGridPos;

				// 座標は先手の座標が基準で格納されているので、後手の場合xを反転して格納する
				if(koma.info.sente == false)
					gridPos.flip();

				// Slides outward one offset at a time until the window edge, the board edge, or
				// the first piece.
				while(true)
				{
					// 移動ガイドの適用位置
					tmpGridPos = tmpGridPos + gridPos;

					// Unlike steps, slides get no king exception from the window limit.
					if(isLimitViewRectEnabled)
					{
						if(!viewRect.contains(tmpGridPos))
							break;
					}

					// 画面範囲制限を効かせる
					if(tmpGridPos.y < 0 || tmpGridPos.y >= 9 || tmpGridPos.x < 0 || tmpGridPos.x >= 9)
						break;

					Koma destKoma = this._boardMatrix[tmpGridPos.x, tmpGridPos.y];
					if(destKoma == null)
					{
						gridPosList.Add(tmpGridPos);
						// An empty square is added and the slide goes on to the next square.
						continue;
					}

					// 自駒
					if(destKoma.info.sente == koma.info.sente)
						break;

					// 敵駒
					gridPosList.Add(tmpGridPos);
					// A capture ends the slide, since the piece cannot pass the enemy it takes.
					break;
				}
			}
			return gridPosList;
		}


        /// <summary>
        /// Gathers the squares where this hand piece may be dropped: empty, inside the play window
        /// when the limit is on, not on a banned row, and not in a column that already has one of
        /// this side's pawns.
        /// </summary>
        List<GridPosition> calcMochigomaPlacableGridPosList(Koma koma, List<GridPosition> recycleObject = null, bool isLimitViewRectEnabled = true)
        {
            /////////////////////////
            /// 二歩条件の記録
            /////////////////////////
            bool[] nifuLine = new bool[9];
            // Only pawns need the two-pawn column check; for other types every entry stays false.
            if (koma.info.koma_type == KomaType.FU)
            {
                Koma tmpKoma;
                Koma[,] komaMatrix = _boardMatrix;
                var firstLen = komaMatrix.GetLength(0);
                var lastLen = komaMatrix.GetLength(1);
                for(int i = 0; i < firstLen; i++)
                {
                    for(int j = 0; j < lastLen; j++)
                    {
                        tmpKoma = komaMatrix[i, j];
                        if (tmpKoma == null)
                        {
                            continue;
                        }
                        // Promoted pawns have a different type, so only unpromoted pawns of the
                        // same side mark their column.
                        if (tmpKoma.info.sente == koma.info.sente && tmpKoma.info.koma_type == KomaType.FU)
                        {
                            nifuLine[tmpKoma.info.position.x] = true;
                        }
                    }
                }
            }

            /////////////////////////
            /// ここには打てない条件の記録
            /////////////////////////
            bool[] cannotPlaceLine = new bool[9];
            // These rows leave the piece with no legal move, so drops there are banned: the first
            // side's pawn and lance lose row 8 and its knight loses rows 7 and 8, and the second
            // side's lose row 0, or rows 0 and 1 for the knight.
            if (koma.info.sente) // 先手の場合
            {
                switch (koma.info.koma_type)
                {
                    case KomaType.KYOUSYA:
                    case KomaType.FU:
                        cannotPlaceLine[8] = true;
                        break;
                    case KomaType.KEIMA:
                        cannotPlaceLine[8] = true;
                        cannotPlaceLine[7] = true;
                        break;
                }
            }
            else // 後手の場合
            {
                switch (koma.info.koma_type)
                {
                    case KomaType.KYOUSYA:
                    case KomaType.FU:
                        cannotPlaceLine[0] = true;
                        break;
                    case KomaType.KEIMA:
                        cannotPlaceLine[0] = true;
                        cannotPlaceLine[1] = true;
                        break;
                }
            }
            
            /////////////////////////
            /// コマを打てる場所を計算
            /////////////////////////
            var gridPosList = recycleObject;
            // As in calcMovableGridPosList, a given list is cleared and refilled.
            if (gridPosList == null)
            {
                gridPosList = new List<GridPosition>() { Capacity = 128 };
            }
            else
            {
                gridPosList.Clear();
            }
            // 「ここには打てない条件」によって取得範囲を変える
            for (int y = 0, ylen = _boardMatrix.GetLength(1); y < ylen; y++)
            {
                // このラインは打てない条件
                if (cannotPlaceLine[y])
                {
                    continue;
                }

                // x走査
                for (int x = 0, xlen = _boardMatrix.GetLength(0); x < xlen; x++)
                {
                    // 二歩判定
                    if (nifuLine[x])
                        continue;

                    // 空きマス判定
                    if (_boardMatrix[x, y] != null)
                        continue;

                    if(isLimitViewRectEnabled)
                    {
                        // 表示範囲内判定
                        if (viewRect.contains(x, y) == false)
                            continue;
                    }

                    var pos = new GridPosition(x, y);

                    // 先手で歩兵といふ条件
                    if (koma.info.sente && koma.info.koma_type == KomaType.FU)
                    {
                        // 打った先に玉があってはならない。つまり、打つ先の上に玉があってはならない。
                        var upperPos = pos;
                        // The first side advances toward higher y, so y + 1 is the square in front
                        // of the dropped pawn; a king there means the drop would give check.
                        upperPos.y += 1;
                        if (viewRect.contains(upperPos) && _boardMatrix[upperPos.x, upperPos.y] != null && _boardMatrix[upperPos.x, upperPos.y].info.koma_type == KomaType.OU)
                        {
                            continue;
                        }
                    }

                    // 持ち駒が打ち込み可能な条件を満たしたので追加
                    gridPosList.Add(pos);
                }
            }
            // Squares are added row by row from y 0, and within each row from x 0.
            return gridPosList;
        }


        /////////////////////////
        /// ★★★★★★★★★
        /// 回避失敗情報
        /// ★★★★★★★★★
        /////////////////////////
        void addFailInfo(Koma failKoma, GridPosition failGridPos)
		{
            // Recording needs exactly one answer, so multi-move puzzles never fill failInfo.
            if (this.kifu.answers == null)
            {
                Debug.Log("答えの設定はありません");
                return;
            }

            if (this.kifu.answers.Length != 1)
            {
                Debug.LogWarning("王手失敗情報の記録は1手詰めにしか対応していません");
                return;
            }

            // 動かした駒が、回避成功情報だったら記録しない
            if (this.kifu.answers[0].koma_id == failKoma.info.koma_id && this.kifu.answers[0].position == failGridPos)
            {
                Debug.Log("王手失敗した駒の場所は正しいため失敗情報として記録しません。（成るか成らないかの違い）");
                return;
            }

            List<GridPosition> failGridPosList;
			if (failInfo.TryGetValue(failKoma.info.koma_id, out failGridPosList))
			{
				failGridPosList.Add(failGridPos);
			}
			else
			{
				// Each piece keeps its own list of failed destinations, created on its first
				// failure.
				failGridPosList = new List<GridPosition>() { Capacity = 2 };
                failGridPosList.Add(failGridPos);
                failInfo.Add(failKoma.info.koma_id, failGridPosList);
			}
		}
		void clearFailInfo()
		{
			failInfo.Clear();
		}

        ////////////////////////////////
        /// 成り判定
        ////////////////////////////////
        /// <summary>
        /// 歩・角・飛車の成り判定
        /// </summary>
        /// <param name="koma"></param>
        /// <param name="gridPos"></param>
        /// <returns></returns>
        public bool canNari(Koma koma, GridPosition gridPos)
        {
            // Types with no entry in the promotion table can never promote.
            if(Garberex.Const.ConstKoma.KomaNariDic.ContainsKey(koma.info.koma_type) == false)
            {
                return false;
            }

			// 成る駒タイプ

			// 先手
			if(koma.info.sente)
			{
				// A move may promote if either its start or its end lies in the far three rows; a
				// first-side move from row 5 to row 6 qualifies, as does one from row 7 back to
				// row 4.
				if((gridPos.y >= 6 && gridPos.y < 9) || (koma.info.position.y >= 6 && koma.info.position.y < 9))
				{
					return true;
				}
			}
			// 後手
			else
			{
				// Mirror of the first-side rule using rows 0 to 2.
				if((gridPos.y < 3 && gridPos.y >= 0) || (koma.info.position.y < 3 && koma.info.position.y >= 0))
				{
					return true;
				}
			}
			return false;
        }

        /// <summary>
        /// 成ります
        /// </summary>
        /// <param name="koma"></param>
        public bool nariKoma(Koma koma)
        {
            KomaType naredType;
            // Swaps to the promoted type from the table; types without an entry are left unchanged
            // and return false.
            if(Garberex.Const.ConstKoma.KomaNariDic.TryGetValue(koma.info.koma_type, out naredType) == false)
            {
                Debug.Log(GetType().FullName + " 成れません: " + koma.info.koma_type);
                return false;
            }

            koma.info.koma_type = naredType;
            koma.updateKomaType();
            
            // Called after the type change, so the entry stores the promoted type, which
            // undoHistory reverses through cancelNariKoma.
            historyManager.pushNari(koma, koma.info.sente, koma.info.koma_type);
            this.lastNariKoma = koma;

            if(this.onNariKomaCallback != null)
            {
                this.onNariKomaCallback(koma);
            }

            return true;
        }

        public bool cancelNariKoma(Koma koma)
        {
            KomaType denariedType;
            // Reverts through the reverse table; unpromoted pieces are left unchanged and return
            // false.
            if(Garberex.Const.ConstKoma.KomaNariReverseDic.TryGetValue(koma.info.koma_type, out denariedType) == false)
            {
                return false;
            }

            // キャンセル時には、歴史は記録しない
            koma.info.koma_type = denariedType;
            koma.updateKomaType();

            return true;
        }

        /// <summary>
        /// 成駒かどうか
        /// </summary>
        /// <param name="koma"></param>
        /// <returns></returns>
        public bool isNari(Koma koma)
        {
            // A type counts as promoted exactly when it has an entry in the reverse table.
            if (Garberex.Const.ConstKoma.KomaNariReverseDic.ContainsKey(koma.info.koma_type))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the piece with the answer at index senteDropCounter, so the counter must count
        /// the first side's moves made so far; running out of answers returns false.
        /// </summary>
        bool isCorrectAnswer(Koma koma, bool isNariCheckEnabled = true)
		{
            if (this.kifu.answers == null || this.kifu.answers.Length <= senteDropCounter)
            {
                Debug.LogWarning("答えが設定されていません");
                return false;
            }

            Answer answer = this.kifu.answers[senteDropCounter];
            // Both the piece id and its current square must match; position is already the drop
            // square, because dropKoma updates it before didDropKoma runs.
            if(koma.info.koma_id == answer.koma_id && koma.info.position == answer.position)
			{
				// When the answer needs a promotion, the piece must be in a promoted type after
				// the drop.
				if(answer.nari == true)
				{
					// 成っている必要がある

					// OKのパターン：
					// ・成駒の移動で正解
					// なら実際に成駒かどうか。
					if(isNari(koma))
						return true;
					return false;
				}
                else
                {
                    // 成る必要はない

                    // OKのパターン：
                    // 解答以外の場合は、たまたま答えの位置の未成駒を触って成った場合は失敗
                    if (this.lastNariKoma == koma)
                    {
                        Debug.Log("成らないことが正解だが成ってます");
                        return false;
                    }

                    return true;
                }
			}
			return false;
		}
		
		/// <summary>
		/// コマをドロップ
		/// </summary>
		/// <param name="koma"></param>
		/// <param name="dropPosition"></param>
		public void dropKoma(Koma koma, GridPosition dropPosition, bool nariAndDidDropEnabled = false, bool isUserOperation = false)
		{
            // Cleared first so a promotion from an earlier drop cannot affect this drop's answer
            // check.
            lastNariKoma = null;
			if(isUserOperation)
			{
				this.lastUserDropKoma = koma;

				// A user drop back on its own slot is always cancelled, even for a hand piece.
				if(koma.info.position == dropPosition)
				{
					Debug.Log("同じマスです");
					koma.returnToOriginalPos(true);
					return;
				}
			}
			else
			{
				// For scripted drops only board pieces are checked, since a hand piece's stored
				// position is a display slot.
				if(koma.info.mochigoma == false && koma.info.position == dropPosition)
				{
					Debug.Log("同じマスです");
					koma.returnToOriginalPos(true);
					return;
				}
			}

			// 移動できないマス
			if(koma.isMovablePos(dropPosition) == false)
			{
				Debug.Log("移動可能な場所ではありません");
                // The piece goes back to its start and nothing is recorded.
                AudioManager.Instance.playSE("se11_koma_notput", 0f);
				koma.returnToOriginalPos(true);
				return;
			}

			// boardMatrix と koma.info.position が食い違ってはいけない
			if(koma.info.mochigoma == false)
			{
				// A board piece must be the one the matrix holds at its square; otherwise the drop
				// is refused before any state changes.
				if(this._boardMatrix[koma.info.position.x, koma.info.position.y] != koma)
				{
					Debug.LogError("boardInfo[,] と koma.info.position が一致しません");
					koma.returnToOriginalPos(true);
					return;
				}
			}

			/// ドロップ時の動き
			/// ・持ち駒の場合、持ち駒でなくする
			/// ・成るかどうかの判定

			// その座標に駒があった場合（＝相手の駒を取る場合）
			if(this._boardMatrix[dropPosition.x, dropPosition.y] != null)
			{
				Koma captureKoma = this._boardMatrix[dropPosition.x, dropPosition.y];
				// A piece of the same side at the target means the movable check passed a square
				// it should not have, so the drop is refused.
				if(captureKoma.info.sente == koma.info.sente)
				{
					Debug.LogError("味方のコマの場所にドロップしました。移動可能チェックにエラーの可能性があります");
					koma.returnToOriginalPos(true);
					return;
				}

				// キャプチャー
                // 取られた駒は先手の駒扱いになり、手持ち表示する
                captureKoma.info.sente = koma.info.sente;  
                captureKoma.info.mochigoma = true;

                // キャプチャー情報を記録する
                historyManager.pushCapture(captureKoma, koma.info.sente, captureKoma.info.position); 

                // 駒台にとった駒を移動する
                placeCapturedKoma(captureKoma);
			}

			// Kept because the next block clears the hand flag, and the voice call still needs to
			// know where the piece came from.
			bool isFromMochigoma = koma.info.mochigoma;

            // 持ち駒の場合
            if (koma.info.mochigoma)
			{
				koma.info.mochigoma = false;
				// A piece dropped from hand cannot promote on that move.
				koma.info.canNari = false;

				// 履歴情報
				historyManager.pushMochigomaDrop(koma, koma.info.sente, koma.info.position, dropPosition);
			}
			else
			{
				// 前居た座標を空にする
				this._boardMatrix[koma.info.position.x, koma.info.position.y] = null;

                // 成判定
                koma.info.canNari = canNari(koma, dropPosition);

				// 履歴情報
				historyManager.pushMove(koma, koma.info.sente, koma.info.position, dropPosition);
			}
			// Matrix and piece position are updated together so the two stay in agreement, as the
			// check above requires.
			this._boardMatrix[dropPosition.x, dropPosition.y] = koma;
			koma.info.position = dropPosition;
			koma.snapGridPosition();

            // Without this flag the piece is only placed; no promotion, judging or callback
            // happens.
            if (nariAndDidDropEnabled)
            {
                if(isFreeMove == false)
                {
                    // この先すぐにダイアログ等が出る可能性があるので、いったん無効にしておく
                    setKomaUserInteractionEnabled(false);
                }

                if (koma.info.canNari)
                {
                    // 歩や香車は最後の段に到達した場合は強制的に成駒になる
                    if (confirmKomaHaveToBeNari(koma))
                    {
                        Debug.Log("歩、香車、桂馬で最奥なので強制的に成ります");
                        nariKoma(koma);
                        didDropKoma(koma, isUserOperation);

                        // 「とんじましたね」音声
                        if(BattleVoiceManager.Instance != null)
                        {
                            BattleVoiceManager.Instance.playDropTokinmaru(koma.info, isFromMochigoma);
                        }
                    }
                    else
                    {
                        bool showCancelButton = true;
                        // The tutorial scene hides the cancel button of the promotion dialog.
                        if(SceneRoot<BattleScene>.Instance != null && SceneRoot<BattleScene>.Instance.isTutorial)
                        {
                            showCancelButton = false;
                        }

                        nariConfirmDialog.init(koma, response => {
                            // If the dialog reports it was cancelled, the callback does nothing,
                            // and the dialog is not popped by this code.
                            if (nariConfirmDialog.isCanceled)
                            {
                                return;
                            }
                            if (response == NariConfirmDialog.NariOption.Cancel)
                            {
                                // Cancel pops the whole last history group, undoing the move and
                                // any capture it made, and then gives the player control again.
                                undo();
                                setKomaUserInteractionEnabled(true);
                            }
                            else
                            {
                                if (response == NariConfirmDialog.NariOption.Yes)
                                {
                                    nariKoma(koma);
                                }
                                didDropKoma(koma, isUserOperation);

                                // 「とんじましたね」音声
                                if(BattleVoiceManager.Instance != null)
                                {
                                    BattleVoiceManager.Instance.playDropTokinmaru(koma.info, isFromMochigoma);
                                }
                            }
                            // Pops the dialog after Cancel, Yes and No alike.
                            BattleUIManager.Instance.popDialog(false);
                        }, showCancelButton);

                        BattleUIManager.Instance.pushDialog(nariConfirmDialog, false);
                    }
                }
                else
                {
                    didDropKoma(koma, isUserOperation);

                    // 「とんじましたね」音声
                    if(BattleVoiceManager.Instance != null)
                    {
                        BattleVoiceManager.Instance.playDropTokinmaru(koma.info, isFromMochigoma);
                    }
                }
            }

            // 「コマを置く音」再生
            AudioManager.Instance.playSE("se10_koma_put", 0f);
        }

		/// <summary>
		/// 成り駒判定
		/// </summary>
		/// <param name="koma"></param>
		/// <returns></returns>
		public bool confirmKomaHaveToBeNari(Koma koma)
		{
			/*
			歩兵は、
			１ 相手の陣地の奥から２番目以内に進み込んだときは成る
			２ 相手の陣地で行き場所がなくなる場合（相手の陣地の奥の段に進んだ場合）は成は必要
			３ 相手の陣地の奥の段から２番目の段に移動で成）
			
			香車は、
			１ 相手の陣地の奥の段に進んだ場合は成は必要
			２ 相手の陣地の奥の段から２番目の段に移動でも成
			
			桂馬は、
			１ 相手の陣地の奥から３番目以内に進み込んだときは成る
			２ 相手の陣地で行き場所がなくなる場合（相手の陣地の奥の段および奥から２番目の段に進んだ場合）は成は必要
			３ 相手の陣地の奥の段から３，２番目の段に移動で成
			*/

			// 成っておかないと行き場が無ければ問答無用でこちらで成ります
			if( koma.info.koma_type == KomaType.FU ||
				koma.info.koma_type == KomaType.KYOUSYA)
			{
				// 先手
				if(koma.info.sente)
				{
					// Reads the piece's current position, so it must be called after dropKoma has
					// moved the piece; a first-side pawn or lance must promote on row 8, a
					// second-side one on row 0.
					if(koma.info.position.y == 8)
						return true;
					return false;
				}
				// 後手
				else
				{
					if(koma.info.position.y == 0)
						return true;
					return false;
				}
			}
			else if(koma.info.koma_type == KomaType.KEIMA)
			{
				// 先手
				if(koma.info.sente)
				{
					// A knight also runs out of moves one row earlier: rows 7 and 8 for the first
					// side, rows 0 and 1 for the second.
					if(koma.info.position.y >= 7)
						return true;
					return false;
				}
				// 後手
				else
				{
					if(koma.info.position.y <= 1)
						return true;
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// 配置後 (or Undo していた場合は違う)の処理
		/// </summary>
		public void didDropKoma(Koma koma, bool isUserInteraction)
		{
            if (isFreeMove) return;

            // isOute is true when the move gave check; a correct answer counts as check without
            // asking the search.
            bool isCorrect = false;
			bool isOute = false;

            ///////////////////
            /// 正解判定
            ///////////////////
            isCorrect = isCorrectAnswer(koma);

            ///////////////////
            /// 王手判定
            ///////////////////
            /// 正解であろうと、王手になるなら1手詰めでない可能性がある
            var escapeList = this.automation.calcAllEscapeFromOute();
            if(isCorrect == true)
            {
                isOute = true;
            }
            else
            {
                if (automation.calcIfOute())
                {
                    Debug.Log("王手です");
                    isOute = true;

                    // A check with no escape counts as mate and is judged correct even though it
                    // does not match the answer.
                    if (escapeList.Count > 0)
                    {
                        Debug.Log("王手から逃れることができます");
                    }
                    else
                    {
                        Debug.LogWarning("答え情報と一致しませんが、詰め成功です");
                        isCorrect = true;
                    }
                }
            }

            /////////////////////////
            /// ★★★★★★★★★
            /// 回避失敗情報
            /// ★★★★★★★★★
            /////////////////////////
            if(isUserInteraction && isOute == false)
			{
				// 王手に失敗しているので、失敗した駒移動ガイドはもう出さない
				addFailInfo(koma, koma.info.position);
			}

			/////////////////////////
			/// コールバック
			/////////////////////////
            if (this.onDidDropKomaCallback != null)
            {
                this.onDidDropKomaCallback(isCorrect, isOute, escapeList);
            }

            ///////////////////
            /// 駒ドロップ数情報
            ///////////////////
            if (koma.info.sente || (koma.info.mochigoma == true && koma.info.sente == false))
            {
                this.senteDropCounter++;
            }
		}

        /// <summary>
        /// Reverts one entry on the matrix and piece state; the caller is responsible for removing
        /// it from historyManager.
        /// </summary>
        public void undoHistory(HistoryManager.History history)
        {
            if (history == null)
            {
                Debug.LogWarning("history が null です");
                return;
            }

            switch (history.actionType)
            {
                case HistoryManager.ActionType.MOVE:
                    // The target is only cleared if it still holds this piece; if the capture
                    // entry on that square was undone first and put the captured piece back, that
                    // piece is left there.
                    if (this._boardMatrix[history.destPosition.x, history.destPosition.y] == history.koma)
                    {
                        this._boardMatrix[history.destPosition.x, history.destPosition.y] = null;
                    }
                    this._boardMatrix[history.srcPosition.x, history.srcPosition.y] = history.koma;
                    history.koma.info.position = history.srcPosition;

                    history.koma.place();
                    break;
                case HistoryManager.ActionType.DROP:
                    this._boardMatrix[history.destPosition.x, history.destPosition.y] = null;
                    // A dropped piece goes back to the hand slot stored in the entry.
                    history.koma.info.position = history.srcPosition;
                    history.koma.info.mochigoma = true;

                    history.koma.place();
                    break;
                case HistoryManager.ActionType.CAPTURE:
                    this._boardMatrix[history.srcPosition.x, history.srcPosition.y] = history.koma;
                    history.koma.info.position = history.srcPosition;
                    // The entry stores the capturer's side, so the captured piece goes back to the
                    // other side, back on the board at the square where it was taken.
                    history.koma.info.sente = !history.isSente;
                    history.koma.info.mochigoma = false;
                    history.koma.info.koma_type = history.komaType;

                    history.koma.place();
                    break;
                case HistoryManager.ActionType.NARI:
                    // The entry holds the promoted type, and cancelNariKoma turns it back into the
                    // unpromoted one.
                    history.koma.info.koma_type = history.komaType;
                    cancelNariKoma(history.koma);
                    break;
                default:
                    Debug.LogError("不明な　ActionType: " + history.actionType);
                    break;
            }
        }
        /// <summary>
        /// Reapplies one entry and pushes it back onto historyManager; entries from one move should
        /// be redone in recorded order, since redoing a capture clears the square a redone move has
        /// already filled.
        /// </summary>
        public void redoHistory(HistoryManager.History history, bool isAnimatnionEnabled = false)
        {
            if (history == null)
            {
                Debug.LogWarning("history が null です");
                return;
            }

            switch (history.actionType)
            {
                case HistoryManager.ActionType.MOVE:
                    this._boardMatrix[history.destPosition.x, history.destPosition.y] = history.koma;
                    this._boardMatrix[history.srcPosition.x, history.srcPosition.y] = null;
                    history.koma.info.position = history.destPosition;
                    // Uses move rather than place, and the animation flag is not used for this
                    // case.
                    history.koma.move();
                    break;
                case HistoryManager.ActionType.DROP:
                    this._boardMatrix[history.destPosition.x, history.destPosition.y] = history.koma;
                    history.koma.info.position = history.destPosition;
                    history.koma.info.mochigoma = false;

                    history.koma.place(isAnimatnionEnabled);
                    break;
                case HistoryManager.ActionType.CAPTURE:
                    this._boardMatrix[history.srcPosition.x, history.srcPosition.y] = null;
                    history.koma.info.position = history.srcPosition;
                    history.koma.info.sente = history.isSente;
                    history.koma.info.mochigoma = true;

                    // As with a live capture, the piece loses its promotion and is hidden.
                    this.cancelNariKoma(history.koma);

                    history.koma.gameObject.SetActive(false);
                    break;
                case HistoryManager.ActionType.NARI:
                    history.koma.info.koma_type = history.komaType;
                    history.koma.updateKomaType();
                    break;
                default:
                    Debug.LogError("不明な　ActionType: " + history.actionType);
                    break;
            }

            historyManager.pushHistory(history);
        }

        public List<HistoryManager.History> undo()
		{
			// Pops the whole group of entries for the last move, such as capture, move and
			// promotion, and reverts each one.
			List<HistoryManager.History> groupActions = historyManager.popGroup();
			foreach(HistoryManager.History history in groupActions)
			{
				undoHistory(history);
			}

			// 多分、表示間隔的なもののために Reverse しておいた方が見た目がきれい
			groupActions.Reverse();
			return groupActions;
		}

		/// <summary>
		/// Reverts only the latest single entry rather than its whole group.
		/// </summary>
		public HistoryManager.History undoAction()
		{
			HistoryManager.History history = historyManager.pop();
			undoHistory(history);
			return history;
		}
	}
}
