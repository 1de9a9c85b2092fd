/*
 * Drives the mitama evolution screen: it fetches the evolution list from the server, shows it in a
 * select panel, and once the player picks a mitama fills a before/after comparison with coin cost
 * and material slots. Confirming sends an evolution request guarded by isConfirm. Success swaps in
 * the evolution animation, whose rank-up gauge runs four fill rounds, and failure shows a dialog.
 * Closing the animation opens a result popup, after which selection state is cleared and the list
 * is fetched again. selectMitamaIcon, selectMaterials and afterMitamaInfo carry state across these
 * steps, so the main panel must be built before confirming.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Garberex.Connection.Model;
using Garberex.Utility.NotEditor;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Service;
using Garberex.Utility;
using Garberex.Const;
using Garberex.Scene;
using Garberex.Scene.MitamaLab;
using Garberex.Textures;
using Garberex.Audio;
using Garberex.Panel;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene
{
	public class MitamaEvolutionScene : SceneRoot<MitamaEvolutionScene> {
		[SerializeField] private UIWidget baseWidget;
		[SerializeField] private GameObject topPanel;
		[SerializeField] private UIButton _baseSelectButton;
		[SerializeField] private UIButton _evolutionExecButton;

		[SerializeField] private GameObject rootObj;
		[SerializeField] private GameObject mitamaDetailPopPrefab;
		[SerializeField] private GameObject itemDetailPopPrefab;
		[SerializeField] private GameObject execDialogPrefab;

		[SerializeField] private GameObject evolutionPrefab;
		[SerializeField] private GameObject mitamaLabReslutPrefab;
		[SerializeField] private GameObject animationRoot;
		[SerializeField] private GameObject rankupBarObj;

		[SerializeField] private UIGrid evolMainGrid;
		[SerializeField] private GameObject evolutionItemMaterialPrefab;
		[SerializeField] private UIGrid evolMaterialGrid;
		[SerializeField] private UILabel needCoin;
		[SerializeField] private UIButton combinationButton;

		[SerializeField] private UITexture beforeIcon;
		[SerializeField] private UILabel beforeName;
		[SerializeField] private UILabel beforeHP;
		[SerializeField] private UILabel beforeDF;
		[SerializeField] private UILabel beforeAT;
		[SerializeField] private UILabel beforeAG;
		[SerializeField] private UILabel beforeLevel;

		[SerializeField] private UITexture afterIcon;
		[SerializeField] private UILabel afterName;
		[SerializeField] private UILabel afterHP;
		[SerializeField] private UILabel afterDF;
		[SerializeField] private UILabel afterAT;
		[SerializeField] private UILabel afterAG;
		[SerializeField] private UILabel afterLevel;

		private MitamaSelectPanel selectPanel;

		public UserMitama[] getUserMitamas;
		/// <summary>
		/// Mitama picked in the list; set by CallOnClickMitamaItem, read when building the main
		/// panel and executing, and cleared after the result popup.
		/// </summary>
		private MitamaItem selectMitamaIcon;
		private EvolutionList[] evolutionList;
		/// <summary>
		/// Materials of the chosen evolution, kept from SetEvolutionMainPanel so CoMitamaEvolution
		/// can pass their asset ids to the animation; null when the evolution lists none.
		/// </summary>
		private EvolutionList.EvolMaterial[] selectMaterials;

		/// <summary>
		/// Evolved mitama returned by the execute call, shown beside the original in the result
		/// popup.
		/// </summary>
		private UserMitama afterMitamaInfo;

		private GameObject evolutionObj;
		/// <summary>
		/// Looked up from rankupBarObj's children on the first rank-up and then reused; Start
		/// resets it to null.
		/// </summary>
		private UIProgressBar rankupProgress;
		/// <summary>
		/// False while the rank-up gauge rounds run, true once all four are done.
		/// </summary>
		[HideInInspector] public bool isRankupComplete;

		/// <summary>
		/// Blocks repeated confirm taps while a request or its failure dialog is pending; reset
		/// when the failure dialog closes or the result popup finishes.
		/// </summary>
		private bool isConfirm;


		private void Update() {
		}

		/// <summary>
		/// Both buttons start disabled and are enabled only by later selection. Textures must be
		/// ready before the list request, and audio must be initialised before the scene is marked
		/// ready.
		/// </summary>
		IEnumerator Start() {
			_baseSelectButton.isEnabled = false;
			_evolutionExecButton.isEnabled = false;

			while(!SingletonMonoBehaviour<TextureManager>.Instance.isReady) {
				yield return null;
			}

			selectPanel = topPanel.GetComponent<MitamaSelectPanel>();

			MitamaEvolutionListService service = new MitamaEvolutionListService();
			// On a zero result code the old items are removed before new ones are built, so the
			// grid never holds both lists.
			service.ServiceCallBack += delegate(object sender, ServiceCallBackEvent e) {
				MitamaEvolutionListService result = e.result as MitamaEvolutionListService;
				if(result.response.evolutionList.result == 0) {
					evolutionList = result.response.evolutionList.data.user_mitamas;
					Debug.Log(string.Format("進化リストのみたま所持数：{0}",evolutionList.Length));
					DeleteMitamaItemList();
					CreateMitamaItemList();
				}
				else {
					Debug.LogWarning("進化リストAPI 失敗");
				}
			};
			yield return SingletonMonoBehaviourAuto<Garberex.Connection.ServerConnectionManager>.Instance.Request<MitamaEvolutionList>(service);

			while(!SingletonMonoBehaviour<AudioManager>.Instance.isInitted) yield return 0;

			gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();

			isReady = true;
			// Cleared so EvolutionRankUp looks up the progress bar on first use.
			rankupProgress = null;
		}

		private void CreateMitamaItemList() {
			selectPanel.CreateEvolutionItems(evolutionList,this,"CallOnClickMitamaItem",ShowMitamaDetail);
		}

		private void DeleteMitamaItemList() {
			selectPanel.DeleteMitamaItems();
		}

		/// <summary>
		/// Same request as in Start, used to refresh the list after an evolution has completed.
		/// </summary>
		private IEnumerator UdateEvolutionList() {
			MitamaEvolutionListService service = new MitamaEvolutionListService();
			service.ServiceCallBack += delegate(object sender, ServiceCallBackEvent e) {
				MitamaEvolutionListService result = e.result as MitamaEvolutionListService;
				if(result.response.evolutionList.result == 0) {
					evolutionList = result.response.evolutionList.data.user_mitamas;
					Debug.Log(string.Format("進化リストのみたま所持数：{0}",evolutionList.Length));
					DeleteMitamaItemList();
					CreateMitamaItemList();
				}
				else {
					Debug.LogWarning("進化リストAPI 失敗");
				}
			};
			yield return SingletonMonoBehaviourAuto<Garberex.Connection.ServerConnectionManager>.Instance.Request<MitamaEvolutionList>(service);
		}

		/// <summary>
		/// Registered by name as the item click handler in CreateMitamaItemList; enables the select
		/// button so the main panel can be opened.
		/// </summary>
		public void CallOnClickMitamaItem(MitamaItem target) {
			_baseSelectButton.isEnabled = true;

			Debug.Log("進化元みたま取得");
			selectMitamaIcon = target;
			selectPanel.OnSelectMitamaItem(target);
		}

		public void ShowMitamaDetail(MitamaItem taget) {
			StartCoroutine(CoShowMitamaDetail(taget.mitamaInfo));
		}


		/// <summary>
		/// Parents the popup under rootObj and keeps the coroutine alive until the window reports
		/// closed.
		/// </summary>
		IEnumerator CoShowMitamaDetail(UserMitama taget) {
			GameObject go = (GameObject)Instantiate(mitamaDetailPopPrefab);
			go.transform.parent = rootObj.transform;
			MitamaDetailWindow detailPop = go.GetComponent<MitamaDetailWindow>();
			detailPop.SetMitamaDetailInfo(taget);
			detailPop.onShow();
			while(!detailPop.isClosed) {
				yield return null;
			}
		}


		/// <summary>
		/// From the top list panel the back button leaves to MitamaScene after clearing panel
		/// history; from any other panel it only steps back one panel.
		/// </summary>
		public void onClickBackButton(){
			if(topPanel.activeSelf) {
				clearHistory();
				if(SceneLoader.Instance){
					SceneLoader.Instance.loadScene("MitamaScene"	,SceneLoader.TransitType.BlackSlide);
				}

			} else {
				//Panel履歴を戻る
				historyBack();

			}
		}
		

		/// <summary>
		/// Does nothing until a mitama has been picked, because SetEvolutionMainPanel reads
		/// selectMitamaIcon.
		/// </summary>
		public void OnClickMitamaSelectButton() {
			if(selectMitamaIcon != null) {
				togglePanels("EvolutionMainPanel",false);
				SetEvolutionMainPanel();
			}
		}

		/// <summary>
		/// Fetches the list only when none is cached, without rebuilding the select panel items,
		/// then opens the main panel.
		/// </summary>
		private IEnumerator CoMitamaSelectButton() {
			if(evolutionList == null) {
				MitamaEvolutionListService service = new MitamaEvolutionListService();
				service.ServiceCallBack += delegate(object sender, ServiceCallBackEvent e) {
					MitamaEvolutionListService result = e.result as MitamaEvolutionListService;
					if(result.response.evolutionList.result == 0) {
						evolutionList = result.response.evolutionList.data.user_mitamas;
						Debug.Log(string.Format("進化リストのみたま所持数：{0}",evolutionList.Length));
					}
					else {
						Debug.LogWarning("進化リストAPI 失敗");
					}
				};
				yield return SingletonMonoBehaviourAuto<Garberex.Connection.ServerConnectionManager>.Instance.Request<MitamaEvolutionList>(service);
			}
			togglePanels("EvolutionMainPanel",false);
			SetEvolutionMainPanel();
		}

		private void SetEvolutionMainPanel() {
			EvolutionList.Evolution evolInfo = null;
			// There is no break, so if several entries share the id, the last one with an
			// evolution wins; if none match, evolInfo stays null and the after side is left
			// untouched.
			for(int i = 0; i < evolutionList.Length; i++) {
				if(selectMitamaIcon.mitamaInfo.id == evolutionList[i].user_mitama.id && evolutionList[i].evolution != null) {
					evolInfo = evolutionList[i].evolution;
				}
			}

			if(SingletonMonoBehaviour<TextureManager>.Instance) {
				beforeIcon.mainTexture = SingletonMonoBehaviour<TextureManager>.Instance.getItmeIconTexture(selectMitamaIcon.mitamaInfo.mitama.item_id.ToString());
			}
			beforeName.text = selectMitamaIcon.mitamaInfo.mitama.name;
			beforeHP.text = selectMitamaIcon.mitamaInfo.status.hp.ToString();
			beforeDF.text = selectMitamaIcon.mitamaInfo.status.defense.ToString();
			beforeAT.text = selectMitamaIcon.mitamaInfo.status.attack.ToString();
			beforeAG.text = selectMitamaIcon.mitamaInfo.status.speed.ToString();
			beforeLevel.text = selectMitamaIcon.mitamaInfo.level.ToString();

			if(evolInfo != null) {
				if(SingletonMonoBehaviour<TextureManager>.Instance) {
					afterIcon.mainTexture = SingletonMonoBehaviour<TextureManager>.Instance.getItmeIconTexture(evolInfo.mitama.mitama.asset_id);
				}
				afterName.text = evolInfo.mitama.mitama.name;
				if(evolInfo.mitama.status != null) {
					afterHP.text = evolInfo.mitama.status.hp.ToString();
					afterDF.text = evolInfo.mitama.status.defense.ToString();
					afterAT.text = evolInfo.mitama.status.attack.ToString();
					afterAG.text = evolInfo.mitama.status.speed.ToString();
					afterLevel.text = evolInfo.mitama.level.ToString();
				}

				// Formats with thousands separators, so a coin cost of 12500 shows as 12,500
				// followed by the coloured suffix.
				needCoin.text = string.Format("{0:#,0}　[EDDAADFF]です。[-]",evolInfo.coin);
				bool isEnough = true;
				// Previous material slots are destroyed first so switching mitamas does not stack
				// slots from earlier selections.
				if(evolMaterialGrid != null) {
					foreach(Transform grid in evolMaterialGrid.GetChildList()) {
						NGUITools.Destroy(grid.gameObject);
					}
				}
				if(evolInfo.materials != null) {
					selectMaterials = evolInfo.materials;
					// One slot is added per material, and any single material with enough false
					// makes isEnough false. For example, three materials with enough true, true,
					// false leave the exec button disabled.
					foreach(EvolutionList.EvolMaterial mat in evolInfo.materials) {
						GameObject obj = NGUITools.AddChild(evolMaterialGrid.gameObject,evolutionItemMaterialPrefab);
						EvolutionItemMaterial evolMat = obj.GetComponent<EvolutionItemMaterial>();
						evolMat.SetItemMaterial(mat.item,mat.enough,mat.have);
						if(!mat.enough) isEnough = false;
					}
				}
				else {
					selectMaterials = null;
					combinationButton.isEnabled = false;
					isEnough = false;
				}
				evolMaterialGrid.Reposition();

				// Disabled when there are no materials at all, or when a material has enough false.
				_evolutionExecButton.isEnabled = isEnough ? true : false;
			}
			else {
				needCoin.text = "0　[EDDAADFF]です。[-]";
				combinationButton.enabled = false;
			}
		}

		/// <summary>
		/// The first tap sets isConfirm, so further taps are ignored until it is reset.
		/// </summary>
		public void OnClickConfirmButton() {
			if(isConfirm) return;
			isConfirm = true;
			StartCoroutine(CoMitamaEvolution());
		}


		private IEnumerator CoMitamaEvolution() {
			MitamaEvolutionExecService service = new MitamaEvolutionExecService();
			// Only the base mitama id is placed in the request.
			service.request.user_mitama_id = selectMitamaIcon.mitamaInfo.id;
			service.ServiceCallBack += delegate(object sender, ServiceCallBackEvent e) {
				MitamaEvolutionExecService result = e.result as MitamaEvolutionExecService;
				if(result.response.evolutionExec.result == 0) {
					afterMitamaInfo = result.response.evolutionExec.data.user_mitama;

					// Updates the cached user from the response and refreshes the header so it
					// shows the returned user values.
					if(SingletonMonoBehaviourAuto<GameDataManager>.Instance != null) SingletonMonoBehaviourAuto<GameDataManager>.Instance.UpdateUser(result.response.evolutionExec.data.user);
					HeaderPanelControl headerPanelControl = gameObject.GetComponentInChildren<HeaderPanelControl>();
					headerPanelControl.SetUserParameters();

					SingletonMonoBehaviour<AudioManager>.Instance.playBGM("bgm_shinka_1");

					// The base widget is hidden with alpha 0 while the animation plays;
					// OnClickEvolutionEvent restores it to 1.
					baseWidget.alpha = 0;
					togglePanels("EvolutionEventPanel",false);

					isRankupComplete = false;
					evolutionObj = null;
					evolutionObj = (GameObject)Instantiate(evolutionPrefab);
					evolutionObj.transform.parent = animationRoot.transform;
					evolutionObj.SetActive(true);
					EvolutionAnimation ea = evolutionObj.GetComponent<EvolutionAnimation>();
					ea.CreateMaterialItem(selectMaterials.Length);
					// Passes the before and after icon ids plus the asset ids of materials 0 to 4,
					// so this path reads five entries from selectMaterials.
					StartCoroutine(ea.loadEvolutionImage(selectMitamaIcon.mitamaInfo.mitama.item_id.ToString(),afterMitamaInfo.mitama.item_id.ToString(),selectMaterials[0].item.asset_id.ToString(),selectMaterials[1].item.asset_id.ToString(),selectMaterials[2].item.asset_id.ToString(),selectMaterials[3].item.asset_id.ToString(),selectMaterials[4].item.asset_id.ToString()));
				}
				else {
					Debug.LogWarning("進化リストAPI 失敗");
					// Any non-zero result code opens the failure dialog with that code.
					StartCoroutine(CoExecFailure(result.response.evolutionExec.result));
				}
			};
			yield return SingletonMonoBehaviourAuto<Garberex.Connection.ServerConnectionManager>.Instance.Request<MitamaEvolutionExec>(service);
		}
	


		/// <summary>
		/// The dialog stays until closed; only then is isConfirm cleared so confirm can be tapped
		/// again.
		/// </summary>
		private IEnumerator CoExecFailure(int responseCode) {
			GameObject go = (GameObject)Instantiate(execDialogPrefab);
			go.transform.parent = rootObj.transform;
			MitamaUnionDialog dialogPop = go.GetComponent<MitamaUnionDialog>();
			switch(responseCode) { 
				case 99 : dialogPop.displayType = ConstMitamaLab.UnionDialogType.COIN_SHORTAGE; break;
				default : dialogPop.displayType = ConstMitamaLab.UnionDialogType.COIN_SHORTAGE; break;
			}
			dialogPop.SetUnionDialogInfo(null,null,false,false);
			EventDelegate.Add(dialogPop.buttonOK.onClick, delegate() {
				dialogPop.onClose();
				OnClickConfirmButton();
			});
			dialogPop.onShow();
			while(!dialogPop.isClosed) {
				yield return null;
			}
			isConfirm = false;
		}


		/// <summary>
		/// Called when the player ends the animation. It restores the lab music and the base
		/// widget, removes the animation object and opens the result popup.
		/// </summary>
		public void OnClickEvolutionEvent() {
			SingletonMonoBehaviour<AudioManager>.Instance.playBGM("bgm03_lab");
			baseWidget.alpha = 1;
			if(evolutionObj != null) Destroy(evolutionObj);

			StartCoroutine(ShowMitamaResult());
		}

		/// <summary>
		/// Shows the gauge and starts the four fill rounds; the progress bar is looked up once and
		/// reused.
		/// </summary>
		public void EvolutionRankUp(AnimationControl rankAnimation) {
			rankupBarObj.SetActive(true);
			if(rankupProgress == null) {
				rankupProgress = rankupBarObj.GetComponentInChildren<UIProgressBar>();
			}
			StartCoroutine(CoEvolutionRankUp(rankAnimation));
		}

		private IEnumerator CoEvolutionRankUp(AnimationControl rankAnimation) {
			// Each of the four rounds hides the rank animation and resets the bar before filling,
			// so the animation turns on at the end of every round.
			for(int i = 0; i < 4; i++) {
				rankAnimation.gameObject.SetActive(false);
				rankupProgress.value = 0;
				yield return StartCoroutine(CoGaugeUpdate(rankAnimation));
			}
			Debug.Log("ランクアップ処理終了");
			isRankupComplete = true;
			yield return new WaitForSeconds(0.5f);
			rankupBarObj.SetActive(false);
		}

		/// <summary>
		/// The value rises by twice the frame time per step until it exceeds 1; at about 0.0167 s
		/// per frame that takes about 31 steps, roughly half a second.
		/// </summary>
		private IEnumerator CoGaugeUpdate(AnimationControl rankAnimation) {
			float progressValue = 0;
			Debug.Log("ゲージアップ");
			do {
				progressValue += Time.deltaTime * 2;
				rankupProgress.value = progressValue;
				yield return new WaitForSeconds(0.01f);
			} while(1 >= progressValue);
			// Once the bar is full, the rank animation is shown and held for one second before the
			// next round.
			rankAnimation.gameObject.SetActive(true);
			yield return new WaitForSeconds(1);
		}



		/// <summary>
		/// After the result popup closes, selection state and both buttons are reset, the list is
		/// refetched and the top panel is shown again. The refetch is started rather than awaited,
		/// so the panel switches before the new list arrives.
		/// </summary>
		private IEnumerator ShowMitamaResult() {
			GameObject go = (GameObject)Instantiate(mitamaLabReslutPrefab);
			go.transform.parent = rootObj.transform;
			go.transform.localScale = new Vector3(1,1,1);
			MitamaLabResult resultPanel = go.GetComponent<MitamaLabResult>();
			resultPanel.SetMitamaDetail(selectMitamaIcon.mitamaInfo,afterMitamaInfo);
			resultPanel.onShow();
			while(!resultPanel.isClosed) {
				yield return null;
			}


			//表示依存
			selectMitamaIcon = null;
			afterMitamaInfo = null;
			selectMaterials = null;
			_baseSelectButton.isEnabled = false;
			_evolutionExecButton.isEnabled = false;

			StartCoroutine(UdateEvolutionList());
			isConfirm = false;
			togglePanels("EvolutionTopPanel",false);
		}
	}
}
