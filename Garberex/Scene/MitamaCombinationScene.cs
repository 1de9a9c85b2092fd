/*
 * Runs the mitama combination screen. It loads the player's mitama and union items from the server
 * and lets the player pick a base mitama and fill five material slots. Each change to the slots
 * sends a check request to preview the result. After the player accepts, it runs the union and
 * plays the result sequence. The scene's fields hold the selection state: the base, a dictionary
 * of slots keyed 1 to 5, the last check request and the warning and skill-change values it
 * produced. The confirm dialogs and the exec request read these values later. Control passes from
 * the list click handlers through OnClickMaterialSet or MaterialRemoveSetting, which each rerun
 * the check, then to the confirm dialogs, the exec request, the animation and the result dialog,
 * which refetches the lists.
 */
namespace Garberex.Scene
{
		using System;
		using System.Collections;
		using System.Collections.Generic;
		using System.Linq;
		using UnityEngine;
		using Garberex.Audio;
		using Garberex.Connection;
		using Garberex.Connection.Model;
		using Garberex.Connection.Model.Common;
		using Garberex.Connection.Service;
		using Garberex.Const;
		using Garberex.Helper;
		using Garberex.Panel;
		using Garberex.Scene.MitamaLab;
		using Garberex.Textures;
		using Garberex.Utility;
		using Garberex.Utility.NotEditor;
		using MaterialType = Garberex.Const.ConstMitamaLab.MaterialType;
		using UnionSuccess = Garberex.Const.ConstMitamaLab.UnionSuccess;

		/// <summary>
		/// Scene root for the combination screen; togglePanels, historyCurrent, historyBack,
		/// clearHistory and isReady come from the SceneRoot base and drive panel switching and the
		/// back history.
		/// </summary>
		public class MitamaCombinationScene : SceneRoot<global::Garberex.Scene.MitamaCombinationScene>
		{

				/// <summary>
				/// ベースウィジェット.
				/// </summary>
				[SerializeField]
				private UIWidget baseWidget;

				/// <summary>
				/// 合体トップパネル.
				/// </summary>
				[SerializeField]
				private GameObject topPanel;

				/// <summary>
				/// 素材一覧パネル.
				/// </summary>
				[SerializeField]
				private MitamaChangePanel mitamaListPanel;

				/// <summary>
				/// みたま売却選択パネル.
				/// </summary>
				[SerializeField]
				private MitamaSelectPanel materialListPanel;

				/// <summary>
				/// ルートオブジェクト.
				/// </summary>
				[SerializeField]
				private GameObject rootObj;

				/// <summary>
				/// みたま詳細プレハブ.
				/// </summary>
				[SerializeField]
				private GameObject mitamaDetailPopPrefab;

				/// <summary>
				/// アイテム詳細プレハブ.
				/// </summary>
				[SerializeField]
				private GameObject itemDetailPopPrefab;

				/// <summary>
				/// 合体確認ダイアログプレハブ.
				/// </summary>
				[SerializeField]
				private GameObject unionDialogPrefab;

				/// <summary>
				/// 合体ムービープレハブ.
				/// </summary>
				[SerializeField]
				private GameObject combinationPrefab;

				/// <summary>
				/// 合体結果プレハブ.
				/// </summary>
				[SerializeField]
				private GameObject unionResultPrefab;

				/// <summary>
				/// アニメーションルート.
				/// </summary>
				[SerializeField]
				private GameObject animationRoot;

				/// <summary>
				/// ランクアップバー.
				/// </summary>
				[SerializeField]
				private GameObject rankupBarObj;

				/// <summary>
				/// 素材選択ボタン.
				/// </summary>
				public UIButton combinationButton;

				/// <summary>
				/// みたま一覧.
				/// </summary>
				public UserMitama[] getUserMitamas;

				/// <summary>
				/// 合体アイテム一覧.
				/// </summary>
				public UserItem[] getUnionItems;

				/// <summary>
				/// 選択対象みたま.
				/// </summary>
				private MitamaItem selectMitamaIcon;

				/// <summary>
				/// 素材リスト.
				/// </summary>
				private Dictionary<int, MitamaItem> selectMaterialsDic;

				/// <summary>
				/// 素材アイテムキャッシュ.
				/// </summary>
				private MitamaItem cacheMaterialItem;

				/// <summary>
				/// 素材番号.
				/// </summary>
				private int selectMaterialsNum;

				/// <summary>
				/// 合体結果情報.
				/// </summary>
				private UserMitama afterMitamaInfo;

				/// <summary>
				/// 合体実行判定パラメータ.
				/// </summary>
				private UnionCheckParam unionCheckParam;

				/// <summary>
				/// 合体演出対象.
				/// </summary>
				private GameObject combinationObj;

				/// <summary>
				/// ランクアップバー.
				/// </summary>
				private UIProgressBar rankupProgress;

				/// <summary>
				/// 素材再取得判定.
				/// </summary>
				private bool isMaterialReload = false;

				/// <summary>
				/// 現在選択している素材.
				/// </summary>
				private MitamaItem currentMaterialItme;

				/// <summary>
				/// フィニッシュアイテム選択済み.
				/// </summary>
				private bool isFinisherItemSelected = false;

				/// <summary>
				/// ランクアップ演出のコンプブール.
				/// </summary>
				[HideInInspector]
				public bool isRankupComplete = false;

				/// <summary>
				/// ランクアッパー数.
				/// </summary>
				private int countRank;

				/// <summary>
				/// 経験値ゲージ.
				/// </summary>
				private float beforeExpPercent, afterExpPercent;

				/// <summary>
				/// Success code from the last successful exec response; ShowMitamaResult maps 1, 2
				/// and 3 to the three success texts and any other value to the first.
				/// </summary>
				private int unionExecSuccess;

				/// <summary>
				/// 高ランクアイテム使用可.
				/// </summary>
				private bool isHighRank = false;

				/// <summary>
				/// 習熟素材使用可.
				/// </summary>
				private bool isProficiency = false;

				/// <summary>
				/// みたまスキル変化チェック値.
				/// </summary>
				private int isSkill_change = 0;

				/// <summary>
				/// 合体前の結果.
				/// </summary>
				private UserMitama checkBeforeMitama;

				/// <summary>
				/// 合体後の結果.
				/// </summary>
				private UserMitama checkAfterMitama;

		#region UI Texture・UILabel参照

				/// <summary>
				/// みたまアイコンUITexture参照.
				/// </summary>
				[SerializeField]
				private UITexture baseMitamaIcon;

				/// <summary>
				/// みたま名前(種族)uiText参照.
				/// </summary>
				[SerializeField]
				private UILabel baseMitamaName;

				/// <summary>
				/// みたまHPラベル参照.
				/// </summary>
				[SerializeField]
				private UILabel baseHP;

				/// <summary>
				/// みたま防御ラベル参照.
				/// </summary>
				[SerializeField]
				private UILabel baseDF;

				/// <summary>
				/// みたま攻撃ラベル参照.
				/// </summary>
				[SerializeField]
				private UILabel baseAT;

				/// <summary>
				/// みたま素早さラベル参照.
				/// </summary>
				[SerializeField]
				private UILabel baseAG;

				/// <summary>
				/// みたまレベルバーuiProgress参照.
				/// </summary>
				[SerializeField]
				private UIProgressBar baseExpBar;

				/// <summary>
				/// 変更前段位ラベル参照.
				/// </summary>
				[SerializeField]
				private UILabel beforeRank;

				/// <summary>
				/// 変更後段位ラベル参照.
				/// </summary>
				[SerializeField]
				private UILabel afterRank;

				/// <summary>
				/// 次の段位までの必要経験値ラベル参照.
				/// </summary>
				[SerializeField]
				private UILabel nextEXPText;

				/// <summary>
				/// 必要コインラべる.
				/// </summary>
				[SerializeField]
				private UILabel needCoin;

				/// <summary>
				/// 獲得経験値ラベル.
				/// </summary>
				[SerializeField]
				private UILabel unionGetEXP;

				/// <summary>
				/// 素材1.
				/// </summary>
				[SerializeField]
				private UnionMaterial material_1;

				/// <summary>
				/// 素材2.
				/// </summary>
				[SerializeField]
				private UnionMaterial material_2;

				/// <summary>
				/// 素材3.
				/// </summary>
				[SerializeField]
				private UnionMaterial material_3;

				/// <summary>
				/// 素材4.
				/// </summary>
				[SerializeField]
				private UnionMaterial material_4;

				/// <summary>
				/// 素材5.
				/// </summary>
				[SerializeField]
				private UnionMaterial material_5;

		#endregion

				/// <summary>
				/// Update this instance.
				/// </summary>
				private void Update()
				{
				}

				/// <summary>
				/// Start this instance.
				/// </summary>
				private IEnumerator Start()
				{
						// Polls once per frame until the texture manager reports ready; later
						// steps such as initDisplayMitama take icon textures from it.
						while (!SingletonMonoBehaviour<TextureManager>.Instance.isReady) {
								yield return null;
						}

						// On a zero result the callback replaces both cached arrays and rebuilds
						// the base-mitama list from scratch; a non-zero result only logs a warning
						// and keeps the arrays as they were.
						MitamaListService service = new MitamaListService();
						service.ServiceCallBack += (object sender, ServiceCallBackEvent e) => {
								MitamaListService result = e.result as MitamaListService;
								if (result.response.mitamaList.result == 0) {
										getUserMitamas = result.response.mitamaList.data.user_mitamas;
										getUnionItems = result.response.mitamaList.data.union_items;
										DeleteMitamaItemList();
										CreateMitamaItemList();

								} else {
										Garberex.Utility.NotEditor.Debug.LogWarning("所持一覧API 失敗");
								}
						};
			
						// Yielding the request coroutine keeps Start from continuing until the
						// request has finished.
						yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<MitamaList>(service);

						// Polls each frame until the audio manager is initialised, then fills the
						// header with the user's current parameters.
						while (!SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.isInitted) {
								yield return 0;
						}
						base.gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();


						// Slots are keyed 1 to 5, matching UnionMaterial.materialIndex and
						// material_1 to material_5; null means an empty slot, and the counting
						// loops elsewhere read key i + 1, so the keys must stay contiguous from 1.
						selectMaterialsDic = new Dictionary<int, MitamaItem>();
						for (int i = 0; i < 5; i++) {
								selectMaterialsDic.Add(i + 1, null);
						}

						this.isReady = true;
						this.rankupProgress = null;
					

						// The combination button stays disabled until OnClickMaterialSet enables
						// it after a material is committed.
						combinationButton.isEnabled = false;
				}

				/// <summary>
				/// Refetches the owned mitama and union items with the same callback as Start and
				/// rebuilds the base list; ShowMitamaResult starts it after a union so the list is
				/// built from fresh server data.
				/// </summary>
				private IEnumerator UdateMitamaList()
				{
						MitamaListService service = new MitamaListService();
						service.ServiceCallBack += (object sender, ServiceCallBackEvent e) => {
								MitamaListService result = e.result as MitamaListService;
								if (result.response.mitamaList.result == 0) {
										getUserMitamas = result.response.mitamaList.data.user_mitamas;
										getUnionItems = result.response.mitamaList.data.union_items;
										DeleteMitamaItemList();
										CreateMitamaItemList();

								} else {
										Garberex.Utility.NotEditor.Debug.LogWarning("所持一覧API 失敗");
								}
						};
			
						yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<MitamaList>(service);
				}



		#region みたま一覧処理

				/// <summary>
				/// みたま一覧生成.
				/// </summary>
				private void CreateMitamaItemList()
				{
						// The panel receives this scene and the handler name as a string, so the
						// string must stay equal to the public CallOnClickMitamaItem method; the
						// lambda sends the panel's detail request to ShowMitamaDetail.
						mitamaListPanel.CreateInventoryItems(getUserMitamas, this, "CallOnClickMitamaItem",
								(MitamaItem taget) => { this.ShowMitamaDetail(taget); });
				}

				/// <summary>
				/// みたま一覧削除.
				/// </summary>
				private void DeleteMitamaItemList()
				{
						mitamaListPanel.DeleteMitamaItems();
				}


		#region みたま一覧クリックイベント

				/// <summary>
				/// Remembers the tapped mitama as the union base; OnClickMitamaSelectButton does
				/// nothing until this has run.
				/// </summary>
				public void CallOnClickMitamaItem(MitamaItem target)
				{
						Garberex.Utility.NotEditor.Debug.Log("合体元みたま取得");
						this.selectMitamaIcon = target;
						mitamaListPanel.OnClickCharacterIcon();
				}

		#endregion

				#endregion


				#region みたまソート一覧処理

				/// <param name="target">Target.</param>
				public void CallOnClickMaterialItem(MitamaItem target)
				{
						// Holds the tapped item until OnClickMaterialSet commits it to the slot
						// being edited or the back button releases its frame.
						cacheMaterialItem = target;
						switch (target.matType) {
								case MaterialType.MITAMA:
										materialListPanel.OnSelectMitamaItem(target);
										break;
								case MaterialType.UNION:
										// スキル持ちフィニッシュならば数量変更不可
										if (target.itemInfo.item.union.mitama_skill != null) {
												// 別なアイテムを選択していたら閉じておく
												if (currentMaterialItme != null) {
														currentMaterialItme.CloseNumberSelection();
														currentMaterialItme = null;
												}
												Garberex.Utility.NotEditor.Debug.Log("習得スキル名 => " + target.itemInfo.item.union.mitama_skill.name);
												// Unlike the plain-item branch, currentMaterialItme
												// is cleared here, so no item stays marked as having
												// an open number selector.
												materialListPanel.OnSelectMitamaItem(target);
										} else {
												// 別なアイテムを選択していたら閉じておく
												if (currentMaterialItme != null) {
														currentMaterialItme.CloseNumberSelection();
												}
												// Only one number selector is open at a time: the
												// previous one was closed above, and this item
												// becomes currentMaterialItme so the next tap or
												// OnClickSelectMaterialButton can close or release
												// it.
												target.OpenNumberSelection();
												currentMaterialItme = target;
												materialListPanel.OnSelectMitamaItem(target);
										}
										break;
								default:
										break;
						}
				}

				/// <summary>
				/// Picks the detail popup for an item in the material list: mitama get the status
				/// popup, union and evolution items the item popup, and any other material type
				/// gets nothing.
				/// </summary>
				public void ShowDetailWindow(MitamaItem target)
				{
						switch (target.matType) {
								case MaterialType.MITAMA:
										StartCoroutine(CoShowMitamaDetail(target.mitamaInfo));
										break;
								case MaterialType.UNION:
								case MaterialType.EVOL:
										StartCoroutine(CoShowItemDetail(target.itemInfo));
										break;
						}
				}

				/// <summary>
				/// 素材選択にて、素材のみたまタップ時のみたま詳細.
				/// </summary>
				/// <param name="taget">Taget.</param>
				public void ShowMitamaDetail(MitamaItem taget)
				{
						Garberex.Utility.NotEditor.Debug.Log("みたま詳細");
						StartCoroutine(CoShowMitamaDetail(taget.mitamaInfo));
				}

				/// <summary>
				/// みたま詳細ポップアップコーチン.
				/// </summary>
				/// <returns>The show mitama detail.</returns>
				/// <param name="taget">Taget.</param>
				private IEnumerator CoShowMitamaDetail(UserMitama taget)
				{
						// The popup is parented under rootObj, and the coroutine polls until the
						// window reports it is closed, so the coroutine ends when the popup does.
						GameObject go = Instantiate(mitamaDetailPopPrefab) as GameObject;
						go.transform.parent = rootObj.transform;

						MitamaDetailWindow detailPop = go.GetComponent<MitamaDetailWindow>();
						detailPop.SetMitamaDetailInfo(taget);
						detailPop.onShow();
						while (!detailPop.isClosed) {
								yield return null;
						}
				}

				/// <summary>
				/// Same flow as CoShowMitamaDetail but for items, with the window set to its number
				/// display mode before the data is applied.
				/// </summary>
				private IEnumerator CoShowItemDetail(UserItem target)
				{
						GameObject go = Instantiate(itemDetailPopPrefab) as GameObject;
						go.transform.parent = rootObj.transform;

						ItemDetailWindow detailPop = go.GetComponent<ItemDetailWindow>();
						detailPop.displayType = global::Garberex.Const.ConstMitamaLab.ItmeDetailWindowType.DISPLAY_NUMBER;
						detailPop.SetUserItemDetailInfo(target);
						detailPop.onShow();
						while (!detailPop.isClosed) {
								yield return null;
						}
				}

				/// <summary>
				/// ディスプレイ上のバックボタン.
				/// </summary>
				public void onClickBackButton()
				{
						// Releases the highlight frame of a tapped but uncommitted material before
						// leaving the current panel.
						if (cacheMaterialItem != null) {
								cacheMaterialItem.ReleaseFrame();
						}
						cacheMaterialItem = null;
				
						// Counts the filled slots over keys 1 to 5; with none filled the
						// combination button is disabled.
						int set = 0;
						for (int i = 0; i < selectMaterialsDic.Count; i++) {
								if (selectMaterialsDic[i + 1] != null) {
										set++;
								}
						}
						if (set == 0) {
								combinationButton.isEnabled = false;
						}


						// From the top panel, back clears the history and leaves for the mitama
						// scene; from any inner panel it steps back through the panel history.
						if (topPanel.activeSelf) {
								clearHistory();
								if (SingletonMonoBehaviour<SceneLoader>.Instance) {
										SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("MitamaScene",
												SceneLoader.TransitType.BlackSlide);
								}
								return;
						} else {
								Garberex.Utility.NotEditor.Debug.Log(historyCurrent());
								// Backing out of the main union panel empties every slot and marks
								// the material list to be rebuilt on its next opening, so a new
								// base starts with empty slots.
								if (historyCurrent() == "UnionMainPanel") {
										isMaterialReload = true;
										MaterialAllReset();
								}
								historyBack();
								return;
						}
				}

		#endregion

		#region 素材選択パネル

				/// <summary>
				/// みたま選択ボタン.
				/// </summary>
				public void OnClickMitamaSelectButton()
				{
						// Does nothing until a base mitama has been chosen in the list.
						if (selectMitamaIcon != null) {
								togglePanels("UnionMainPanel", false);
								initDisplayMitama();
						}
				}

				/// <summary>
				/// 素材選択画面初期化.
				/// </summary>
				private void initDisplayMitama()
				{
						// 画像
						if (SingletonMonoBehaviour<TextureManager>.Instance) {
								// The icon texture is looked up by the mitama's item id; the
								// assignment is skipped when no texture manager instance exists.
								baseMitamaIcon.mainTexture = SingletonMonoBehaviour<TextureManager>.Instance.getItmeIconTexture(selectMitamaIcon.mitamaInfo.mitama.item_id.ToString());
						}

						// 名前
						baseMitamaName.text = selectMitamaIcon.mitamaInfo.mitama.name;
						// HP
						baseHP.text = selectMitamaIcon.mitamaInfo.status.hp.ToString();
						// 防御力
						baseDF.text = selectMitamaIcon.mitamaInfo.status.defense.ToString();
						// 攻撃力
						baseAT.text = selectMitamaIcon.mitamaInfo.status.attack.ToString();
						// 素早さ
						baseAG.text = selectMitamaIcon.mitamaInfo.status.speed.ToString();
						// 次の段位の必要経験値
						baseExpBar.value = (float)(selectMitamaIcon.mitamaInfo.next_level_exp_percent / 100f);

						// 段位
						beforeRank.text = TextHelper.createMitamaLevelString(selectMitamaIcon.mitamaInfo.level);
						// Before and after rank start equal; UpdateDisplayMitama replaces the
						// after rank once a check response carries an after state.
						afterRank.text = TextHelper.createMitamaLevelString(selectMitamaIcon.mitamaInfo.level);
						nextEXPText.text = string.Format("[EFC712FF]次の段位までの必要経験値：{0}[-]", selectMitamaIcon.mitamaInfo.next_level_exp);

						// 売却額
						needCoin.text = "0\u3000[EDDAADFF]です。[-]";
						// 獲得経験値
						unionGetEXP.text = "[EFC712FF]獲得経験値：0[-]";
				}

				/// <summary>
				/// 合体後みたま情報更新.
				/// </summary>
				/// <param name="mitamaCheck">Mitama check.</param>
				private void UpdateDisplayMitama(MitamaUnionCheck mitamaCheck)
				{
						// A null check result leaves every label unchanged; price and gained
						// experience are shown for any non-null result, stats and rank only when
						// it has an after state.
						if (mitamaCheck != null) {
								// 売却額
								needCoin.text = string.Format("{0}\u3000[EDDAADFF]です。[-]", mitamaCheck.price);	
								// 獲得経験値
								unionGetEXP.text = string.Format("[EFC712FF]獲得経験値：{0}[-]", mitamaCheck.exp);

								// The bar takes next_level_exp_percent divided by 100, so a value
								// of 40 becomes 0.4.
								if (mitamaCheck.after != null) {
										// HP
										baseHP.text = mitamaCheck.after.status.hp.ToString();
										// 攻撃力
										baseAT.text = mitamaCheck.after.status.attack.ToString();
										// 防御力
										baseDF.text = mitamaCheck.after.status.defense.ToString();
										// 素早さ
										baseAG.text = mitamaCheck.after.status.speed.ToString();
										// 次の段位の必要経験値
										baseExpBar.value = (float)(mitamaCheck.after.next_level_exp_percent / 100f);
										nextEXPText.text = string.Format("[EFC712FF]次の段位までの必要経験値：{0}[-]", mitamaCheck.after.next_level_exp);
										afterRank.text = TextHelper.createMitamaLevelString(mitamaCheck.after.level);
								}

								// These three values are kept for CoUnionConfirmDialog, which
								// shows the skill-change dialog with before and after when
								// skill_change is above zero.
								isSkill_change = mitamaCheck.skill_change;
								checkBeforeMitama = mitamaCheck.before;
								checkAfterMitama = mitamaCheck.after;
						}
				}

		#region 素材選択処理

				/// <summary>
				/// Opens the confirm dialog; the union request is sent only after the player
				/// accepts it.
				/// </summary>
				public void OnClickRegistButton()
				{
						StartCoroutine(CoUnionConfirmDialog());
				}

				/// <summary>
				/// 合体実行可否チェック.
				/// </summary>
				private IEnumerator CoRegistUnionCheck()
				{
						// Becomes true as soon as any slot is filled; with no base chosen the
						// whole check is skipped.
						bool isNotMaterials = false;
						if (selectMitamaIcon != null) {
								int matCount = 0;
								for (int i = 0; i < selectMaterialsDic.Count; i++) {
										if (selectMaterialsDic[i + 1] != null) {
												matCount++;
												isNotMaterials = true;
										}
								}
								// With every slot empty the button is disabled and the else branch
								// below resets the preview to the base's own values.
								if (matCount == 0) {
										combinationButton.isEnabled = false;
								}

								if (isNotMaterials) {
										// The warning flags are rebuilt from scratch for the
										// current materials, so removing a high-rank mitama also
										// drops its warning.
										this.isHighRank = false;
										this.isProficiency = false;
										unionCheckParam = new UnionCheckParam();
										unionCheckParam.base_id = selectMitamaIcon.mitamaInfo.id;

										// The array holds only the filled slots, packed in slot
										// order: with slots 1 and 3 filled it has length 2, slot 1
										// at index 0 and slot 3 at index 1.
										UnionMaterials[] unionMat = new UnionMaterials[matCount];
										int matIndex = 0;
										for (int i = 1; i < selectMaterialsDic.Count + 1; i++) {
												if (selectMaterialsDic[i] != null) {
														if (selectMaterialsDic[i].matType == MaterialType.MITAMA) {
																Garberex.Utility.NotEditor.Debug.Log(selectMaterialsDic[i].mitamaInfo.id);
																unionMat[matIndex] = new UnionMaterials();
																unionMat[matIndex].object_id = selectMaterialsDic[i].mitamaInfo.id;
																// Mitama materials are sent with type 1 and their
																// mitama id; a rank of 3 or more raises the
																// high-rank warning passed to the confirm dialog.
																unionMat[matIndex].type = 1;
																unionMat[matIndex].num = selectMaterialsDic[i].materialNum;
																if (selectMaterialsDic[i].mitamaInfo.mitama.RankToInt() >= 3) {
																		this.isHighRank = true; 
																}
																matIndex++;
														} else if (selectMaterialsDic[i].matType == MaterialType.UNION) {
																unionMat[matIndex] = new UnionMaterials();
																unionMat[matIndex].object_id = selectMaterialsDic[i].itemInfo.item.id;
																// Union items are sent with type 2 and the item's
																// id; any proficiency above zero raises the
																// proficiency warning.
																unionMat[matIndex].type = 2;
																unionMat[matIndex].num = selectMaterialsDic[i].materialNum;
																if (selectMaterialsDic[i].itemInfo.item.union != null && selectMaterialsDic[i].itemInfo.item.union.proficiency > 0) { 
																		this.isProficiency = true; 
																}
																matIndex++;
														}
												}
										}
										// Kept in unionCheckParam so CoStartMitamaUnion sends the
										// same base and materials that were previewed.
										unionCheckParam.materials = unionMat;

										MitamaUnionCheckService service = new MitamaUnionCheckService();				
										service.request.base_id = unionCheckParam.base_id;
										service.request.materials = unionCheckParam.materials;

										// On success the preview labels and skill-change state are
										// updated; a failed check only logs, leaving the previous
										// preview on screen.
										service.ServiceCallBack += (object sender, ServiceCallBackEvent e) => {
												MitamaUnionCheckService result = e.result as MitamaUnionCheckService;
												if (result.response.mitamaUnionCheck.result == 0) {
														UpdateDisplayMitama(result.response.mitamaUnionCheck.data);
												} else {
														Garberex.Utility.NotEditor.Debug.LogWarning("合体実行確認API 失敗");
												}
										};

										yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<MitamaUnionCheck>(service);

								} else {
										Garberex.Utility.NotEditor.Debug.LogWarning("素材が選択されていません");
										initDisplayMitama();
								}
						}
				}

				/// <summary>
				/// 合体確認ダイアログコール.
				/// </summary>
				/// <returns>The union confirm dialog.</returns>
				private IEnumerator CoUnionConfirmDialog()
				{
						// With a skill change, a skill-change dialog comes first and its OK opens
						// CoUnionFinalConfirmDialog; otherwise the plain confirm dialog appears
						// directly. Both paths end in OnClickConfirm4Button.
						GameObject go = Instantiate(unionDialogPrefab) as GameObject;
						go.transform.parent = rootObj.transform;
						MitamaUnionDialog dialogPop = go.GetComponent<MitamaUnionDialog>();
						if (isSkill_change > 0) {
								dialogPop.displayType = global::Garberex.Const.ConstMitamaLab.UnionDialogType.CHANGE_SKILL;
								dialogPop.SetUnionDialogInfo(checkBeforeMitama, checkAfterMitama, false, false);
								EventDelegate.Add(dialogPop.type1_okButton.onClick, () => {
										dialogPop.onClose();
										StartCoroutine(CoUnionFinalConfirmDialog());
								});
						} else {
								dialogPop.displayType = global::Garberex.Const.ConstMitamaLab.UnionDialogType.CONFIRM;
								// The plain confirm gets no mitama data, only the high-rank and
								// proficiency flags from the last check.
								dialogPop.SetUnionDialogInfo(null, null, isHighRank, isProficiency);
								EventDelegate.Add(dialogPop.buttonOK.onClick, () => {
										dialogPop.onClose();
										OnClickConfirm4Button();
								});
						}
						dialogPop.onShow();
						while (!dialogPop.isClosed) {
								yield return null;
						}
				}

				/// <summary>
				/// Second step after the skill-change dialog; it matches the plain confirm branch
				/// of CoUnionConfirmDialog, so the warning flags still reach the player.
				/// </summary>
				private IEnumerator CoUnionFinalConfirmDialog()
				{
						GameObject go = Instantiate(unionDialogPrefab) as GameObject;
						go.transform.parent = rootObj.transform;
			
						MitamaUnionDialog dialogPop = go.GetComponent<MitamaUnionDialog>();
						dialogPop.displayType = global::Garberex.Const.ConstMitamaLab.UnionDialogType.CONFIRM;
						dialogPop.SetUnionDialogInfo(null, null, isHighRank, isProficiency);
						EventDelegate.Add(dialogPop.buttonOK.onClick, () => {
								dialogPop.onClose();
								OnClickConfirm4Button();
						});

						dialogPop.onShow();
						while (!dialogPop.isClosed) {
								yield return null;
						}
				}

				private void gotoMitamaTop()
				{
						
				}

				/// <summary>
				/// 素材選択パネル呼び出し.
				/// </summary>
				/// <param name="target">Target.</param>
				public void OnClickSelectMaterialButton(GameObject target)
				{
						// Releases the frame of any pending tap and of the item with an open
						// selector, so no highlight from a previous slot carries over into the
						// list.
						if (cacheMaterialItem != null) {
								cacheMaterialItem.ReleaseFrame();
						}
						if (currentMaterialItme != null) {
								currentMaterialItme.ReleaseFrame();
								currentMaterialItme = null;
						}
						UnionMaterial um = target.GetComponent<UnionMaterial>();
						// Records which slot, 1 to 5, the next OnClickMaterialSet writes into.
						selectMaterialsNum = um.materialIndex;
						togglePanels("MitamaSelectPanel", false);
						// The list is built when its grid is empty, and rebuilt only when
						// isMaterialReload was set by a back from the union panel or by a finished
						// union.
						if (materialListPanel.CheckExistGridMitamas() == false) {
								materialListPanel.CreateUserItems(getUserMitamas, getUnionItems, null, this, "CallOnClickMaterialItem",
										(MitamaItem taget) => { this.ShowDetailWindow(taget); });
						}
						if (isMaterialReload) {
								isMaterialReload = false;
								// 所持素材の再生成
								materialListPanel.DeleteMitamaItems();
								materialListPanel.CreateUserItems(getUserMitamas, getUnionItems, null, this, "CallOnClickMaterialItem",
										(MitamaItem taget) => { this.ShowDetailWindow(taget); });
						}
						// Passes the base mitama, the items of all five slots (nulls included) and
						// the finisher flag to the panel.
						materialListPanel.SettingUserMitamaState(false, selectMitamaIcon, selectMaterialsDic.Values.ToArray(), isFinisherItemSelected);
				}

				/// <summary>
				/// Clears one slot and reruns the check; the finisher flag is cleared only when the
				/// removed item is a finisher union item.
				/// </summary>
				public void MaterialRemoveSetting(UnionMaterial target)
				{
						// フィニッシュアイテムが選択されていたら取り除く
						if (target.mitamaItem.matType == MaterialType.UNION && target.mitamaItem.isFinisherItem) {
								isFinisherItemSelected = false;
						}
						materialListPanel.RemoveSettingUserMitamaState(target.mitamaItem);

						selectMaterialsDic[target.materialIndex] = null;
						StartCoroutine(CoRegistUnionCheck());
				}

				/// <summary>
				/// 合体素材リストの全リセット処理.
				/// </summary>
				public void MaterialAllReset()
				{
						// Empties all five slot widgets and dictionary entries and clears the
						// finisher flag; unionCheckParam and the preview labels are left as they
						// are.
						material_1.matType = MaterialType.NONE;
						material_1.SetMaterialImage(null);
						selectMaterialsDic[1] = null;
						material_2.matType = MaterialType.NONE;
						material_2.SetMaterialImage(null);
						selectMaterialsDic[2] = null;
						material_3.matType = MaterialType.NONE;
						material_3.SetMaterialImage(null);
						selectMaterialsDic[3] = null;
						material_4.matType = MaterialType.NONE;
						material_4.SetMaterialImage(null);
						selectMaterialsDic[4] = null;
						material_5.matType = MaterialType.NONE;
						material_5.SetMaterialImage(null);
						selectMaterialsDic[5] = null;

						isFinisherItemSelected = false;
				}



		#endregion

		#endregion

		#region 素材選択パネルでのイベント

				/// <summary>
				/// 素材選択画面でのタブイベント.
				/// </summary>
				public void OnClickTabButton()
				{
						// Maps the tapped tab button to its panel by name, for example
						// "MitamaTabButton" becomes "MitamaSelectPanel".
						string tab = UIButton.current.name;
						tab = tab.Replace("TabButton", "SelectPanel");
						togglePanels(tab, false);
				}

				/// <summary>
				/// 素材選択確定ボタン.
				/// </summary>
				public void OnClickMaterialSet()
				{
						// Commits the pending tap into the slot chosen in
						// OnClickSelectMaterialButton; without a pending tap the slot keeps its
						// old content.
						if (cacheMaterialItem != null) {
								
								cacheMaterialItem.ReleaseFrame();
								switch (cacheMaterialItem.matType) {
										case MaterialType.MITAMA:
												// Mitama go into the slot directly; no number
												// selector is involved.
												selectMaterialsDic[selectMaterialsNum] = cacheMaterialItem;
												cacheMaterialItem = null;
												break;
										case MaterialType.UNION:
												// スキル持ちフィニッシュならば数量変更不可
												if (cacheMaterialItem.itemInfo.item.union.mitama_skill != null) {
														// 別なアイテムを選択していたら閉じておく
														if (currentMaterialItme != null) {
																currentMaterialItme.CloseNumberSelection();
																currentMaterialItme = null;
														}
														Garberex.Utility.NotEditor.Debug.Log("習得スキル名 => " + cacheMaterialItem.itemInfo.item.union.mitama_skill.name);
														selectMaterialsDic[selectMaterialsNum] = cacheMaterialItem;
														// Committing a skill-carrying union item sets the
														// finisher flag; MaterialRemoveSetting and
														// MaterialAllReset are where it is cleared.
														isFinisherItemSelected = true;
														cacheMaterialItem = null;
												} else {
														// 別なアイテムを選択していたら閉じておく
														if (currentMaterialItme != null) {
																currentMaterialItme.CloseNumberSelection();
														}
														// Closes this item's number selector and any other
														// open one, then stores the item;
														// currentMaterialItme ends null either way.
														cacheMaterialItem.CloseNumberSelection();
														currentMaterialItme = cacheMaterialItem;
														selectMaterialsDic[selectMaterialsNum] = cacheMaterialItem;
														currentMaterialItme = null;
														cacheMaterialItem = null;
												}
												break;
								}
								
						}
						// Enabled here; CoRegistUnionCheck disables it again when all slots turn
						// out empty.
						combinationButton.isEnabled = true;
						togglePanels("UnionMainPanel", false);

						// Only the widget of the edited slot is redrawn; a null entry resets it to
						// the NONE state with no image.
						switch (selectMaterialsNum) {
								case 1:
										if (selectMaterialsDic[1] != null) {
												material_1.matType = selectMaterialsDic[1].matType;
												material_1.SetMaterialImage(selectMaterialsDic[1]);
										} else {
												material_1.matType = MaterialType.NONE;
												material_1.SetMaterialImage(null);
										}
										break;
								case 2:
										if (selectMaterialsDic[2] != null) {
												material_2.matType = selectMaterialsDic[2].matType;
												material_2.SetMaterialImage(selectMaterialsDic[2]);
										} else {
												material_2.matType = MaterialType.NONE;
												material_2.SetMaterialImage(null);
										}
										break;
								case 3:
										if (selectMaterialsDic[3] != null) {
												material_3.matType = selectMaterialsDic[3].matType;
												material_3.SetMaterialImage(selectMaterialsDic[3]);
										} else {
												material_3.matType = MaterialType.NONE;
												material_3.SetMaterialImage(null);
										}
										break;
								case 4:
										if (selectMaterialsDic[4] != null) {
												material_4.matType = selectMaterialsDic[4].matType;
												material_4.SetMaterialImage(selectMaterialsDic[4]);
										} else {
												material_4.matType = MaterialType.NONE;
												material_4.SetMaterialImage(null);
										}
										break;
								case 5:
										if (selectMaterialsDic[5] != null) {
												material_5.matType = selectMaterialsDic[5].matType;
												material_5.SetMaterialImage(selectMaterialsDic[5]);
										} else {
												material_5.matType = MaterialType.NONE;
												material_5.SetMaterialImage(null);
										}
										break;
						}
						// Each commit reruns the server check so the preview and unionCheckParam
						// match the new set of slots.
						StartCoroutine(CoRegistUnionCheck());
				}

		#endregion

		#region 合体実行

				/// <summary>
				/// 合体実行確認ボタン連携.
				/// </summary>
				public void OnClickConfirm4Button()
				{
			
						StartCoroutine(CoStartMitamaUnion());
				}

				/// <summary>
				/// Sends the union with the parameters of the last check, with skill_material as
				/// null; nothing is sent if no check was ever built.
				/// </summary>
				private IEnumerator CoStartMitamaUnion()
				{
						if (unionCheckParam != null) {
								MitamaUnionExecService service = new MitamaUnionExecService();
								service.request.base_id = unionCheckParam.base_id;
								service.request.skill_material = null;
								service.request.materials = unionCheckParam.materials;

								service.ServiceCallBack += (object sender, ServiceCallBackEvent e) => {
										MitamaUnionExecService result = e.result as MitamaUnionExecService;
										if (result.response.unionExec.result == 0) {
												// On success the success code and after state are
												// stored, the cached user and header are refreshed,
												// and the result animation starts.
												unionExecSuccess = result.response.unionExec.data.success;
												afterMitamaInfo = result.response.unionExec.data.after;
												// ユーザー情報を更新
												if (SingletonMonoBehaviourAuto<GameDataManager>.Instance != null) {
														SingletonMonoBehaviourAuto<GameDataManager>.Instance.UpdateUser(result.response.unionExec.data.user);
												}
												HeaderPanelControl headerPanel = base.gameObject.GetComponentInChildren<HeaderPanelControl>();
												headerPanel.SetUserParameters();

												// The level difference gives the number of rank-up
												// steps: level 3 before and 5 after gives countRank
												// 2; the percentages are divided by 100 to become
												// bar values.
												countRank = afterMitamaInfo.level - result.response.unionExec.data.before.level;
												beforeExpPercent = (float)result.response.unionExec.data.before.next_level_exp_percent / 100;
												afterExpPercent = (float)afterMitamaInfo.next_level_exp_percent / 100;
												StartCoroutine(CoExecSuccess());
										} else if (result.response.unionExec.result == 99) {
												// A result of 99 keeps the base's current data as
												// the after state and shows the coin shortage
												// dialog; any other non-zero result has no branch
												// here.
												afterMitamaInfo = selectMitamaIcon.mitamaInfo;

												Garberex.Utility.NotEditor.Debug.LogWarning("合体実行API 失敗");
												StartCoroutine(CoExecFailure());
										}
								};
				
								yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<MitamaUnionExec>(service);
						}
				}

				/// <summary>
				/// 合体成功.
				/// </summary>
				/// <returns>The exec success.</returns>
				private IEnumerator CoExecSuccess()
				{
						// Clears everything tied to the finished union so the next one starts from
						// a fresh check, and marks the material list for rebuilding.
						isHighRank = false;
						isProficiency = false;
						isSkill_change = 0;
						checkBeforeMitama = null;
						checkAfterMitama = null;
						isMaterialReload = true;
						MaterialAllReset();

						// Waits one frame between the reset and the animation setup.
						yield return 0;

						// 演出
						SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.playBGM("bgm_shinka_1");
						// Hides the base UI and plays the animation prefab under animationRoot
						// with the base mitama's image; CombinationRankUp and
						// OnClickCombinationEvent are the public entry points for the following
						// steps.
						baseWidget.alpha = 0;
						togglePanels("CombinationEventPanel", false);
						isRankupComplete = false;
						combinationObj = null;
						combinationObj = Instantiate(combinationPrefab) as GameObject;
						combinationObj.transform.parent = animationRoot.transform;
						combinationObj.SetActive(true);
						CompositionAnimation comp = combinationObj.GetComponent<CompositionAnimation>();
						StartCoroutine(comp.loadMitamaImage(selectMitamaIcon.mitamaInfo.mitama.item_id.ToString()));
				}


				/// <summary>
				/// Shows the coin shortage dialog with no mitama data; its OK only closes it, and
				/// the slots and base stay as they were.
				/// </summary>
				private IEnumerator CoExecFailure()
				{
						GameObject go = Instantiate(unionDialogPrefab) as GameObject;
						go.transform.parent = rootObj.transform;
			
						MitamaUnionDialog dialogPop = go.GetComponent<MitamaUnionDialog>();
						dialogPop.displayType = global::Garberex.Const.ConstMitamaLab.UnionDialogType.COIN_SHORTAGE;
						dialogPop.SetUnionDialogInfo(null, null, false, false);
						EventDelegate.Add(dialogPop.buttonOK.onClick, () => {
								dialogPop.onClose();
						});

						dialogPop.onShow();
						while (!dialogPop.isClosed) {
								yield return null;
						}
				}

				/// <summary>
				/// 合体イベント終了時、呼び出しから進める.
				/// </summary>
				public void OnClickCombinationEvent()
				{
						// Restores the lab music and the base UI, removes the animation object and
						// moves on to the result dialog.
						SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.playBGM("bgm03_lab");
						baseWidget.alpha = 1;
						if (combinationObj != null) {
								Destroy(combinationObj);
						}
						StartCoroutine(ShowMitamaResult());
				}

				/// <summary>
				/// Shows the rank-up bar, caches its progress bar on first use, then animates
				/// countRank steps.
				/// </summary>
				public void CombinationRankUp(AnimationControl rankAnimation)
				{
						rankupBarObj.SetActive(true);
						if (rankupProgress == null) {
								rankupProgress = rankupBarObj.GetComponentInChildren<UIProgressBar>();
						}
						StartCoroutine(CoCombinationRankUp(rankAnimation));
				}

				/// <summary>
				/// 合体のランクアップ演出.
				/// </summary>
				/// <param name="rankAnimation">Rank animation.</param>
				private IEnumerator CoCombinationRankUp(AnimationControl rankAnimation)
				{
						// The bar starts at the old percentage; with countRank 0 the loop is
						// skipped and isRankupComplete is set with no gauge movement.
						rankupProgress.value = beforeExpPercent;
						bool isFinish = false;
						for (int i = 0; i < countRank; i++) {
								// isFinish is true for every step except the last: with countRank
								// 2, step 0 fills the bar to full and resets it, and step 1 fills
								// only to afterExpPercent. rankAnimation is hidden before each
								// step and shown after it.
								isFinish = i + 1 < countRank;
								rankAnimation.gameObject.SetActive(false);

								yield return StartCoroutine(CoGaugeUpdate(rankAnimation, isFinish));

						}

						Garberex.Utility.NotEditor.Debug.Log("ランクアップ処理終了");
						isRankupComplete = true;
			
						// The bar is hidden half a second after isRankupComplete is set.
						yield return new WaitForSeconds(0.5f);
						rankupBarObj.SetActive(false);
				}

				private IEnumerator CoGaugeUpdate(AnimationControl rankAnimation, bool isFinish)
				{
						float progressValue = 0;
						float baseValue = 0;
						Garberex.Utility.NotEditor.Debug.Log("ゲージアップ");
						float plus = 0;
						// Each pass adds five times the frame delta and waits at least 0.01 s, so
						// a full bar takes about 0.2 s of summed frame time.
						if (isFinish) {
								do {
										baseValue += Time.deltaTime;
										progressValue += Time.deltaTime * 5;
										rankupProgress.value = progressValue;
										yield return new WaitForSeconds(0.01f);
								} while (progressValue <= 1);

								// Reset to empty so the next step fills from the start.
								rankupProgress.value = 0;
						} else {
								do {
										progressValue += Time.deltaTime * 5;
										rankupProgress.value = progressValue;
										yield return new WaitForSeconds(0.01f);
								} while (progressValue <= afterExpPercent);
						}
						// The 0.2 s pause keeps the rank animation visible before the next step
						// hides it again.
						rankAnimation.gameObject.SetActive(true);

						yield return new WaitForSeconds(0.2f);
				}

				private IEnumerator ShowMitamaResult()
				{
						// History is cleared because the flow returns to the top panel at the end.
						clearHistory();

						GameObject go = Instantiate(unionResultPrefab) as GameObject;
						go.transform.parent = rootObj.transform;
						go.transform.localScale = new Vector3(1f, 1f, 1f);

						MitamaLab.UnionResultDialog resultDialog = go.GetComponent<MitamaLab.UnionResultDialog>();

						UnionSuccess success = UnionSuccess.none;
						switch (unionExecSuccess) {
								case 1:
										success = UnionSuccess.txt_success_00;
										break;
								case 2:
										success = UnionSuccess.txt_success_01;
										break;
								case 3:
										success = UnionSuccess.txt_success_02;
										break;
								default:
										success = UnionSuccess.txt_success_00;
										break;
						}
						resultDialog.successType = success;
						// The dialog gets the base's pre-union data from selectMitamaIcon and the
						// after state from the exec response.
						resultDialog.SetUnionResult(selectMitamaIcon.mitamaInfo, afterMitamaInfo);

						resultDialog.onShow();
						while (!resultDialog.isClosed) {
								yield return null;
						}

						// After the dialog closes, the selection is dropped, the button is
						// disabled, the lists are refetched and the screen returns to the top
						// panel; the refetch is started, not awaited, so the panel switch happens
						// before it completes.
						selectMitamaIcon = null;
						afterMitamaInfo = null;
						combinationButton.isEnabled = false;
						StartCoroutine(UdateMitamaList());
						togglePanels("CombinationTopPanel", false);
				}

		#endregion

		}
}
