/*
 * Loads the player's parties and owned mitama from the server, shows each party as a page in a
 * scroll pager, and lets the user change member mitama and party characters before sending
 * everything back. Start waits for textures, requests the party list and builds the pages,
 * requests the mitama list, waits for audio, attaches the pager's center callback, then refreshes
 * the display for the centered page. Every edit path records the touched party in _updateParty,
 * taking the entry from _getPartys at index num - 1. updatePartyList later merges those edited
 * parties with the unedited fetched ones into a single update request. mChangeOrganizationFlg
 * marks unsaved edits so that the back button asks for confirmation before leaving.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Garberex.Utility;
using Garberex.Utility.NotEditor;
using Debug = Garberex.Utility.NotEditor.Debug;
using Connection = Garberex.Connection;
using Model = Garberex.Connection.Model;
using Garberex.Audio;
using Service = Garberex.Connection.Service;
using Common = Garberex.Connection.Model.Common;
using Garberex.Textures;
using Garberex.Scene;
using Entity = Garberex.Scene.MitamaLab;
using Garberex.Panel;

namespace Garberex.Scene
{

	/// <summary>
	/// Scene root for party organization. It holds the fetched server data, the current selection
	/// and the pending edits that every handler below shares.
	/// </summary>
	public class MitamaOrganizationScene : SceneRoot<MitamaOrganizationScene>
	{
		//--------------------------------------
		// public変数
		//--------------------------------------

		//--------------------------------------
		// private変数
		//--------------------------------------
		
		/// <summary>トップパネル</summary>
		[SerializeField]
		private GameObject topPanel = null;
		
		/// <summary>
		/// Used only by CreatePartyInfo, together with partyGrid and partyInfoPrefab. The Start
		/// path uses the new* fields instead.
		/// </summary>
		public ScrollPager scrollPager = null;

		[SerializeField]
		private UIGrid partyGrid = null;

		[SerializeField]
		private GameObject partyInfoPrefab = null;

		/// <summary>
		/// Whether this panel is active decides if the back button leaves the scene or steps back
		/// through the menu history.
		/// </summary>
		[SerializeField]
		private GameObject newTopPanel = null;

		/// <summary>
		/// Its CenterGameObject is read in several places as the party currently on screen.
		/// UpdateOrganizeDisplay, registOrganization and updatePartyList expect it to have a
		/// centered page.
		/// </summary>
		[SerializeField]
		private ScrollPager newScrollPager = null;

		[SerializeField]
		private UIGrid newPartyGrid = null;

		[SerializeField]
		private GameObject newPartyInfoPrefab = null;

		/// <summary>
		/// Owned-mitama list. Its myMitamaList entries are masked while their mitama sits in the
		/// displayed party.
		/// </summary>
		[SerializeField]
		private NewMitamaChangePanel _usermitamaList = null;

		[SerializeField]
		private UILabel _inventoryCount = null;

		[SerializeField]
		private UILabel _partyNumber = null;

		/// <summary>
		/// Selection panel for the PartyMemberInfo flow (CoOnMitamaChange and ChangeCommitMitama).
		/// </summary>
		[SerializeField]
		private MitamaChangePanel mitamaList = null;

		[SerializeField]
		private MitamaCharacterChangePanel characterPanel = null;

		/// <summary>
		/// Parent for the detail and dialog popups created below.
		/// </summary>
		[SerializeField]
		private GameObject rootObj = null;
		
		/// <summary>プレハブ(みたま詳細ポップアップ)</summary>
		[SerializeField]
		GameObject mitamaDetailPopPrefab = null;

		[SerializeField]
		GameObject partyDialogPrefab = null;
		

		/// <summary>編集したみたまパーティの情報</summary>
		private List<Model.Common.Party> _updateParty = new List<Model.Common.Party>();
		
		/// <summary>取得してきたみたまパーティの情報</summary>
		private Model.Common.Party[] _getPartys = null;

		/// <summary>
		/// Set only by CoOnCharacterChange, the PartyInfo-based character flow.
		/// </summary>
		private Entity.PartyInfo selectPartyInfo = null;
		
		/// <summary>
		/// The page treated as the displayed party. It is set by Start's callback, CallGridCenter,
		/// UpdateOrganizeDisplay, OnPartyMitamaChange and CoOnCharacterChange2.
		/// </summary>
		private Entity.NewPartyInfo selectPartyInfo2 = null;

		/// <summary>
		/// Set by CoOnMitamaChange and rewritten by ChangeCommitMitama once a mitama is chosen.
		/// </summary>
		[HideInInspector]
		public Entity.PartyMemberInfo selectMemberInfo = null;

		/// <summary>
		/// Set by OnPartyMitamaChange to the owned-list entry that was just placed in a slot.
		/// </summary>
		[HideInInspector]
		public Entity.NewMemberInfo selectMemberInfo2 = null;

		/// <summary>編集したみたまパーティのNo.</summary>
		private int editPartyNum = 0;

		/// <summary>編集したみたまパーティのMenberのpos</summary>
		private int editMenberPos = 0;

		/// <summary>メインのパーティNo.</summary>
		private int defaltMainPtNum = 0;
		
		/// <summary>みたま詳細表示中フラグ</summary>
		private bool isShowMitamaDetail = false;

		/// <summary>みたまインベントリ</summary>
		public Model.Common.UserMitama[] listUserMitamas = null;
		
		//=-----------------------------------------------------
		// キャラクター変更用
		//=-----------------------------------------------------
		public Model.Common.UserCharacter[] listCharacters = null;

		/// <summary>編集中フラグ</summary>
		private bool mChangeOrganizationFlg;

		private int mChangePartyIdx;

		private int mChangeMitamaIdx;
		
		//=-----------------------------------------------------
		// Unity
		//=-----------------------------------------------------	

		/// <summary>
		/// シーン開始の初期化処理
		/// </summary>
		IEnumerator Start()
		{
			// Polls once per frame. No request is sent until the texture manager reports ready.
			while(!TextureManager.Instance.isReady){ yield return null; }
			
			// パーティ一覧を取得
			Service.PartyListService svc = new Service.PartyListService();
			// Pages are built only when the result is 0 and parties is non-null. Otherwise
			// _getPartys stays null and no party page exists.
			svc.ServiceCallBack += delegate(object sender, Service.ServiceCallBackEvent e)
			{
				Service.PartyListService s = e.result as Service.PartyListService;
				
				if( s.response.partyList.result == 0 )
				{

					Debug.Log(s.response.partyList.data.parties.Length);
					_getPartys = s.response.partyList.data.parties;
					if ( _getPartys != null)
					{
						CreatePartyInfo2(_getPartys);

						// CreatePartyInfo2 has just centered the main party, or party 1, so this
						// picks up that page as the initial selection.
						GameObject go = newScrollPager.CenterGameObject;
						if(go != null)
						{
							// ヒエラルキーからスクリプトを取得
							Entity.NewPartyInfo partyInfo = go.GetComponent<Entity.NewPartyInfo>();
							if(partyInfo != null)
							{
								this.selectPartyInfo2 = partyInfo;
								Debug.Log(string.Format("selectPartyInfo2 no:{0}",this.selectPartyInfo2.partyInfo.num));
							}
						}
					     
      
					}
				}
			};
			// The steps after this request read _getPartys and the pages built by the callback
			// above.
			yield return SingletonMonoBehaviourAuto<Connection.ServerConnectionManager>.Instance.Request<Model.PartyList>(svc);


			//みたま一覧
			yield return StartCoroutine (CoGetMitamaList());
			
			
			//--------------------------------------------
			// AudioManagerの初期化が終わるまで待つ
			//--------------------------------------------
			while (!AudioManager.Instance.isInitted) { yield return 0; }


			//--------------------------------------------
			// ScrollPagerにセンター変更のコールバックを設定
			//--------------------------------------------
			newScrollPager.SetScrollPagerGridCenterCallbackEvent(CallGridCenter);


			// 画面上部のプレイヤー情報更新
			gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();
			
			
			//------------
			// フラグ初期化
			//------------
			mChangeOrganizationFlg = false;
			// Set only after both lists have been requested and the pager callback is attached.
			isReady = true;
			isShowMitamaDetail = false;
		
			// Must run after both requests, because it reads the centered page and the
			// owned-mitama entries.
			UpdateOrganizeDisplay();
		}

		void Update()
		{
		}

		/// <summary>
		///  パーティ表示中央にドラッグした時にコール
		/// </summary>
		public void CallGridCenter(GameObject go)
		{
			//直下のパーティを取得
			Entity.NewPartyInfo checkSelectPartyInfo = go.GetComponent<Entity.NewPartyInfo>();
			
			// インスペクターにアタッチされてないかチェック
			if(checkSelectPartyInfo != null)
			{
				// Ignores pages without party data. It also ignores every center change until
				// Start has set selectPartyInfo2.
				if(checkSelectPartyInfo.partyInfo == null || selectPartyInfo2 == null){ return; }
				// 同じパーティなら呼び出さない
				if(checkSelectPartyInfo.partyInfo.id != selectPartyInfo2.partyInfo.id)
				{
					// The ids are compared so that re-centering the same party does not redo the
					// masking.
					Debug.LogWarning("一覧表示更新");
					this.selectPartyInfo2 = checkSelectPartyInfo;
					_partyNumber.text = string.Format("パーティー：{0}", this.selectPartyInfo2.partyInfo.num);

					Entity.NewMemberInfo selectMember = null;

					//ミタママスクを所持一覧全員分リセット
					foreach(Entity.NewMemberInfo mItem in _usermitamaList.myMitamaList)
					{
						// Each owned entry is masked when any member of the shown party holds the
						// same mitama id, and unmasked otherwise. For example, if the party holds
						// ids 10 and 42, the entries for 10 and 42 get SetSelectedMitama and all
						// others get ReleaseMaskNewMemberInfo.
						selectMember = null;
						//表示パーティに編成されている場合マスクを行う
						foreach(Entity.NewMemberInfo m in this.selectPartyInfo2.myMembers)
						{
							if( m.memberInfo.mitama != null && mItem.mitamaInfo.id == m.memberInfo.mitama.id )
							{
								selectMember = m;
							}
						}

						if( selectMember != null )
						{
							mItem.SetSelectedMitama();
						}
						else
						{
							mItem.ReleaseMaskNewMemberInfo();
						}
					}

				}
			}
		}


		/// <summary>
		/// Same masking as CallGridCenter but without the same-party check, plus the inventory
		/// count. Start uses it to draw the first state.
		/// </summary>
		void UpdateOrganizeDisplay()
		{
			// There is no null check here, unlike Start's callback, so a centered page with a
			// NewPartyInfo is required.
			GameObject go = newScrollPager.CenterGameObject;

			Entity.NewPartyInfo partyInfo = go.GetComponent<Entity.NewPartyInfo>();

			Debug.LogWarning("一覧表示更新");
			this.selectPartyInfo2 = partyInfo;
			_partyNumber.text = string.Format("パーティー：{0}", this.selectPartyInfo2.partyInfo.num);
			
			Entity.NewMemberInfo selectMember = null;
			
			//ミタママスクを所持一覧全員分リセット
			foreach(Entity.NewMemberInfo mItem in _usermitamaList.myMitamaList)
			{
				selectMember = null;
				//表示パーティに編成されている場合マスクを行う
				foreach(Entity.NewMemberInfo m in this.selectPartyInfo2.myMembers)
				{
					if( m.memberInfo.mitama != null && mItem.mitamaInfo.id == m.memberInfo.mitama.id )
					{
						selectMember = m;
					}
				}
				
				if( selectMember != null )
				{
					mItem.SetSelectedMitama();
				}
				else
				{
					mItem.ReleaseMaskNewMemberInfo();
				}
			}

			// Shows the number of built owned-list entries over the box limit. For example, 37
			// entries with max_mitama_box 100 shows "37/100".
			this._inventoryCount.text = string.Format("{0}/{1}",_usermitamaList.myMitamaList.Count,GameDataManager.Instance.User.max_mitama_box);

		}

		//--------------------------------------
		// private関数
		//--------------------------------------
		
		private void CreatePartyInfo(Model.Common.Party[] partyData)
		{
			// Builds the pages for the older grid. It records the main party's page and number so
			// the pager can start centered on it.
			Transform mainPartyTransform = null;
			
			// パーティー情報作成
			foreach(Model.Common.Party pt in partyData)
			{
				GameObject ptObj = NGUITools.AddChild(partyGrid.gameObject, partyInfoPrefab);
				// The id is zero-padded to five digits, so id 12 gives partyInfo_00012.
				ptObj.name = string.Format("partyInfo_{0:D5}", pt.id);
				var partyInfo = ptObj.GetComponent<Entity.PartyInfo>();
				partyInfo.SetPartyInfo(pt);

				if (pt.is_main == true)
				{
					mainPartyTransform = ptObj.transform;
					defaltMainPtNum = pt.num;
				}
			}

			int emptyNum = 0;
			// Pads the grid to eight pages. For example, 5 parties add 3 empty pages named
			// partyInfo_D_00000 to partyInfo_D_00002, and 8 or more parties add none.
			if( partyData.Length < 8 )
			{
				emptyNum = 8 - partyData.Length;

				for(int i = 0; i < emptyNum; i++)
				{
					GameObject ptObj = NGUITools.AddChild(partyGrid.gameObject, partyInfoPrefab);
					ptObj.name = string.Format("partyInfo_D_{0:D5}", (i));
					var partyInfo = ptObj.GetComponent<Entity.PartyInfo>();
					partyInfo.isPartyEmpty = true;

					// nullでセットしてパーティ表示を空パーティにする
					partyInfo.SetPartyInfo(null);
				}
			}
			
			// The grid is laid out before the pager is reset and a page is centered.
			partyGrid.Reposition();
			scrollPager.Reset();
			
			if (mainPartyTransform != null)
			{
				scrollPager.SetCenterObject(mainPartyTransform);
			}
		}

		/// <summary>
		/// Same page building as CreatePartyInfo for the new grid. It also remembers party number 1
		/// as a fallback focus.
		/// </summary>
		private void CreatePartyInfo2(Model.Common.Party[] partyData)
		{
			Transform mainPartyTransform = null;
			Transform Party1Transform = null;
			
			// パーティー情報作成
			foreach(Model.Common.Party pt in partyData)
			{
				GameObject ptObj = NGUITools.AddChild(newPartyGrid.gameObject, newPartyInfoPrefab);
				ptObj.name = string.Format("partyInfo_{0:D5}", pt.id);
				var partyInfo = ptObj.GetComponent<Entity.NewPartyInfo>();
				partyInfo.SetPartyInfo(pt);

				if (pt.is_main == true)
				{
					mainPartyTransform = ptObj.transform;
					defaltMainPtNum = pt.num;
				}
				// Party1Transform stays null when no fetched party has num 1.
				if( pt.num == 1 )
				{
					Party1Transform = ptObj.transform;
				}

			}
			
			// Pads to eight pages exactly as CreatePartyInfo does. Empty pages carry isPartyEmpty
			// and a null party.
			int emptyNum = 0;
			if( partyData.Length < 8 )
			{
				emptyNum = 8 - partyData.Length;
				
				for(int i = 0; i < emptyNum; i++)
				{
					GameObject ptObj = NGUITools.AddChild(newPartyGrid.gameObject, newPartyInfoPrefab);
					ptObj.name = string.Format("partyInfo_D_{0:D5}", (i));
					var partyInfo = ptObj.GetComponent<Entity.NewPartyInfo>();
					partyInfo.isPartyEmpty = true;
					
					// nullでセットしてパーティ表示を空パーティにする
					partyInfo.SetPartyInfo(null);
				}
			}
			
			newPartyGrid.Reposition();
			newScrollPager.Reset();
			
			// パーティ構成に設定がある場合はそのパーティに最初にフォーカスを当てる
			// 存在しない場合は１パーティ目にフォーカスを当てる
			if (mainPartyTransform != null)
			{
				newScrollPager.SetCenterObject(mainPartyTransform);
			}
			else
			{
				// With no main party, party 1 is centered and counted as the main.
				// registOrganization therefore treats centering any other page as a change that
				// must be saved.
				newScrollPager.SetCenterObject(Party1Transform);
				defaltMainPtNum = 1;
			}
		}

		/// <summary>
		/// 戻るボタン押下
		/// ※下タブにある戻るボタンも含む
		/// </summary>
		public void onClickBackButton()
		{
			// On the top panel the button leaves the scene. On any other panel it goes back one
			// history step.
			if(newTopPanel.activeSelf)
			{
				//--------------------
				// トップ画面での戻るボタン
				//--------------------
				if(mChangeOrganizationFlg)
				{
					//--------------------------------
					// 編集後の場合は確認ダイアログを表示する。
					//--------------------------------
					StartCoroutine(CoShowPartyDialog(1));
				}
				else
				{
					//みたま一覧
					gotoMitamaTop();
				}
			}
			else
			{
				//-------------------------
				// 各メニュー画面での戻るボタン
				//-------------------------
				historyBack();
			}
		}
		
		/// <summary>
		///  みたまトップに戻る
		/// </summary>
		private void gotoMitamaTop()
		{
			// History is cleared even when no SceneLoader instance exists and no scene is loaded.
			clearHistory();
			if(SingletonMonoBehaviour<SceneLoader>.Instance)
			{
				SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("MitamaScene", SceneLoader.TransitType.BlackSlide);
			}
		}
		
		/// <summary>
		///  みたま表示切替え
		/// </summary>
		public void OnClickRegistButton()
		{
			// Saves, or leaves directly when there is nothing to save.
			registOrganization();
		}
		
		/// <summary>
		///  みたま登録
		/// </summary>
		private void registOrganization()
		{
			// Cleared before the update is attempted. This method does not set it again if the
			// server refuses the update.
			mChangeOrganizationFlg = false;
			Debug.Log("Regist Organization");

			//アクティブになっているパーティ情報を取得
			var centerObj = newScrollPager.CenterGameObject;
			// Saving happens when any party was edited or the centered page differs from the
			// starting main. For example, with main 2 and page 3 centered and no edits, the update
			// is still sent so that 3 becomes main.
			Entity.NewPartyInfo targetPartyInfo = centerObj.GetComponent<Entity.NewPartyInfo>();

			//アクティブになっているパーティ編成変更フラグ or メインパーティが選択されているか
			if(_updateParty.Count > 0 || targetPartyInfo.partyInfo.num != defaltMainPtNum)
			{
				//編成変更が行われた場合はAPIを呼ぶ
				StartCoroutine (updatePartyList ());
			}
			else
			{
				//変更が行われなかった場合は遷移のみ実施
				gotoMitamaTop(); 
			}
		}

		/// <summary>
		///  パーティー全体の情報をアップデートする
		/// </summary>
		private IEnumerator updatePartyList ()
		{
			// Builds one request that holds the main party number and the member layout of the
			// fetched parties, with edited versions replacing fetched ones.
			Service.PartyUpdateService svc = new Service.PartyUpdateService ();
			
			//みたまの編成情報作成
			var centerObj = newScrollPager.CenterGameObject;
			Entity.NewPartyInfo targetPartyInfo = centerObj.GetComponent<Entity.NewPartyInfo>();
			// The centered page becomes the main party.
			svc.request.main = targetPartyInfo.partyInfo.num;
			
			List<Service.PartyUpdateService.PartyMember> updatePartys = new List<Service.PartyUpdateService.PartyMember>();
			int cnt = 0;
			// Walks the fetched parties in their original order, so the request keeps that order.
			foreach (Model.Common.Party pt in _getPartys)
			{
				Service.PartyUpdateService.PartyMember member_pt = new Service.PartyUpdateService.PartyMember ();
				// Matched by id here, whereas the edit paths look parties up by num.
				var item = _updateParty.Find (a => a.id == pt.id);
				if (item == null)
				{
					// 更新情報がなかった場合、取ってきた内容をそのまま格納
					member_pt = new Service.PartyUpdateService.PartyMember ();
					member_pt.num  = pt.num;

					// An unedited party is sent only when it has a character with id above 0 and a
					// members array. Any other unedited party is left out of the request.
					if (pt.character != null && pt.character.id > 0) 
					{
						member_pt.user_character_id = pt.character.id;
						if (pt.members != null)
						{
							// Always three slots, reading members[0] to members[2]. Empty slots
							// stay null, so mitama at pos 1 and 3 give [entry, null, entry].
							Service.PartyUpdateService.Members[] mem = new Service.PartyUpdateService.Members [3];
							for(int i = 0; i < 3; i++)
							{
								if(pt.members[i].mitama != null)
								{
									mem[i] = new Service.PartyUpdateService.Members();
									mem[i].pos = pt.members[i].pos;
									mem[i].user_mitama_id = pt.members[i].mitama.id;
								}
							}

							member_pt.members = mem;
							Debug.LogWarning(string.Format("デフォルトPT : {0}", pt.num));
							updatePartys.Add(member_pt);
						}
					} 

				} else {
					Debug.Log (item.num);
					member_pt = new Service.PartyUpdateService.PartyMember ();
					member_pt.num  = item.num;
					
					// An edited party without a character shows dialog 2 and abandons the whole
					// request, so nothing is sent.
					if (item.character == null)
					{
						yield return StartCoroutine(CoShowPartyDialog(2));
						yield break;
					}
					member_pt.user_character_id = item.character.id;
					// Edited parties are always included. The same three-slot layout applies, with
					// null for empty slots.
					Service.PartyUpdateService.Members[] mem = new Service.PartyUpdateService.Members [3];
					for(int i = 0; i < 3; i++)
					{
						if(item.members[i].mitama != null)
						{
							mem[i] = new Service.PartyUpdateService.Members();
							mem[i].pos = item.members[i].pos;
							mem[i].user_mitama_id = item.members[i].mitama.id; 
						}
					}
					member_pt.members = mem;
					updatePartys.Add(member_pt);
				}
				cnt++;
			}
			svc.request.parties = updatePartys.ToArray ();
			
			// On result 0 the returned parties are stored, the header is refreshed and the scene
			// is left. Results 2 and 7 show dialog 2, result 5 shows dialog 3, and any other
			// result only logs while staying on this screen.
			svc.ServiceCallBack += delegate(object sender, Service.ServiceCallBackEvent e) {
				Service.PartyUpdateService s = e.result as Service.PartyUpdateService;
				
				if (s.response.partyList.result == 0) {
					GameDataManager.Instance.UpdateParties(s.response.partyList.data.parties);
					UIRoot root = transform.FindRootObject();
					
					// 画面上部のプレイヤー情報更新
					root.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();
					gotoMitamaTop();
				} else if (s.response.partyList.result == 2 || s.response.partyList.result == 7) {
					StartCoroutine(CoShowPartyDialog(2));
				} else if (s.response.partyList.result == 5) {
					StartCoroutine(CoShowPartyDialog(3));
				} else {
					// パーティ更新API 失敗
					Debug.LogWarning ("パーティ更新API 失敗");
				}
			};
			yield return SingletonMonoBehaviourAuto<Connection.ServerConnectionManager>.Instance.Request<Model.PartyList> (svc);
			
			Debug.Log ("パーティ更新API　終了");
		}
		
		//=-----------------------------------------------------
		// キャラクター変更用
		//=-----------------------------------------------------
		public void OnCharacterChange(Entity.PartyInfo targetPartyInfo)
		{
			// Entry point for the PartyInfo pages. It runs as a coroutine because it waits for a
			// request and for textures.
			StartCoroutine(CoOnCharacterChange(targetPartyInfo));
		}
		
		/// <summary>
		/// Tracks the party, fetches the selectable characters, marks the state as edited, loads
		/// the standing images, then opens and fills the character panel.
		/// </summary>
		private IEnumerator CoOnCharacterChange(Entity.PartyInfo targetPartyInfo)
		{
			var editParty = targetPartyInfo;
			selectPartyInfo = editParty;
			
			// 編集パーティ番号取得
			editPartyNum = editParty.partyInfo.num;
			
			// リストに編集したパーティのインスタンスがあるか
			var workPt = _updateParty.Find(a => a.num == editPartyNum);
			
			// パーティインスタンスが存在しない場合新規で追加
			// 空パーティの場合は更新のみ対象とする
			if (!editParty.isPartyEmpty) {
				// A non-empty page adds the fetched entry at index num - 1, assuming party num n
				// sits at that index. An already tracked party is not added twice.
				if (workPt == null) {
					_updateParty.Add (_getPartys [editPartyNum - 1]);
				}
			} else {
				// 編集中のパーティ情報を取得
				Model.Common.Party dummyPt = _getPartys [editPartyNum - 1];
				Debug.Log ("編集中 : " + dummyPt.num);
				
				// An empty page gets a new character with character_id 1 before it is tracked.
				// This happens only the first time, so a character chosen later is kept.
				if (workPt == null) {
					// 編集中のキャラクターを切り替え
					dummyPt.character = new Model.Common.UserCharacter ();
					dummyPt.character.character_id = 1;
					
					foreach (Model.Common.Party.Member mem in dummyPt.members)
					{
						Debug.Log("みたま初期化");
					}
					_updateParty.Add (dummyPt);
				}
			}
			
			//キャラクター変更時にAPIを使いキャラクター一覧を取得する
			Service.PartyCharactersService svc = new Service.PartyCharactersService();
			svc.ServiceCallBack += delegate(object sender, Service.ServiceCallBackEvent e) {
				Service.PartyCharactersService s = e.result as Service.PartyCharactersService;
				// On a non-zero result listCharacters keeps its previous contents.
				if( s.response.partyCharacters.result == 0 )
				{
					Debug.Log(s.response.partyCharacters.data.characters.Length);
					listCharacters = s.response.partyCharacters.data.characters;
				}
			};
			yield return SingletonMonoBehaviourAuto<Connection.ServerConnectionManager>.Instance.Request<Model.PartyCharacters>(svc);
			
			
			// Set whether or not the character request succeeded.
			mChangeOrganizationFlg = true;
			
			yield return StartCoroutine(TextureManager.Instance.LoadALLCharactarStand());
			
			togglePanels("CharacterChangePanel",false);
			
			// キャラクター一覧出力
			characterPanel.currentUserCharacter = selectPartyInfo.partyInfo.character;
			// The old list is deleted before the new one is built, so entries are not duplicated.
			DeleteCharacterList();
			CreateCharacterList();
		}
		
		public void OnCharacterChange(Entity.NewPartyInfo targetPartyInfo)
		{
			// Entry point for NewPartyInfo pages. It follows the same steps as CoOnCharacterChange
			// but sets selectPartyInfo2.
			StartCoroutine(CoOnCharacterChange2(targetPartyInfo));
		}
		
		private IEnumerator CoOnCharacterChange2(Entity.NewPartyInfo targetPartyInfo)
		{
			var editParty = targetPartyInfo;
			selectPartyInfo2 = editParty;
			
			// 編集パーティ番号取得
			editPartyNum = editParty.partyInfo.num;
			
			// リストに編集したパーティのインスタンスがあるか
			var workPt = _updateParty.Find(a => a.num == editPartyNum);
			
			// パーティインスタンスが存在しない場合新規で追加
			// 空パーティの場合は更新のみ対象とする
			if (!editParty.isPartyEmpty) {
				// Same tracking rule as above: add the entry at num - 1 once for a non-empty page.
				if (workPt == null) {
					_updateParty.Add (_getPartys [editPartyNum - 1]);
				}
			} else {
				// 編集中のパーティ情報を取得
				Model.Common.Party dummyPt = _getPartys [editPartyNum - 1];
				Debug.Log ("編集中 : " + dummyPt.num);
				
				// An empty page is tracked with a fresh character whose character_id is 1.
				if (workPt == null) {
					// 編集中のキャラクターを切り替え
					dummyPt.character = new Model.Common.UserCharacter ();
					dummyPt.character.character_id = 1;
					
					foreach (Model.Common.Party.Member mem in dummyPt.members)
					{
						Debug.Log("みたま初期化");
					}
					_updateParty.Add (dummyPt);
				}
			}
			
			//キャラクター変更時にAPIを使いキャラクター一覧を取得する
			Service.PartyCharactersService svc = new Service.PartyCharactersService();
			svc.ServiceCallBack += delegate(object sender, Service.ServiceCallBackEvent e) {
				Service.PartyCharactersService s = e.result as Service.PartyCharactersService;
				if( s.response.partyCharacters.result == 0 )
				{
					Debug.Log(s.response.partyCharacters.data.characters.Length);
					listCharacters = s.response.partyCharacters.data.characters;
				}
			};
			yield return SingletonMonoBehaviourAuto<Connection.ServerConnectionManager>.Instance.Request<Model.PartyCharacters>(svc);
			
			
			mChangeOrganizationFlg = true;
			
			yield return StartCoroutine(TextureManager.Instance.LoadALLCharactarStand());
			
			togglePanels("CharacterChangePanel",false);
			
			// キャラクター一覧出力
			characterPanel.currentUserCharacter = selectPartyInfo2.partyInfo.character;
			DeleteCharacterList();
			CreateCharacterList();
		}

		/// <summary>
		/// キャラクター変更一覧作成
		/// </summary>
		public void CreateCharacterList()
		{
			// Called after DeleteCharacterList whenever the character panel opens.
			characterPanel.CreateCharacterItme();
		}
		
		/// <summary>
		/// キャラクター情報破棄
		/// </summary>
		public void DeleteCharacterList()
		{
			characterPanel.DeleteCharacterItem();
		}
		
		/// <summary>
		/// 獲得したキャラクター情報から元画面に現在編成されているキャラクター情報を反映する
		/// </summary>
		/// <param name="changeCharacter">Change character.</param>
		public void ChangeCommitCharacter(Model.Common.UserCharacter changeCharacter)
		{
			// Relies on editPartyNum from a character-change coroutine, which also ensured the
			// party was tracked. Without that, Find returns null.
			Model.Common.Party editPt = _updateParty.Find( a => a.num == editPartyNum );
			Debug.Log(editPartyNum);
			
			editPt.character = changeCharacter;
			togglePanels("PartyTopPanel",false);
			if(selectPartyInfo2 != null)
			{
				// Redraws the page from the edited party so the new character appears before
				// saving.
				selectPartyInfo2.UpdatePartyInfo(editPt);
			}
		}
		
		/*=================*/
		/* みたま編成変更  */
		/*=================*/
		private IEnumerator CoGetMitamaList()
		{
			// On success it replaces listUserMitamas and rebuilds the owned list. On failure it
			// keeps the old list and only logs.
			Service.MitamaListService service = new Service.MitamaListService();
			service.ServiceCallBack += delegate(object sender, Service.ServiceCallBackEvent e) {
				Service.MitamaListService s = e.result as Service.MitamaListService;
				if( s.response.mitamaList.result == 0 )
				{
					// ツメミタマ一覧作成
					listUserMitamas = s.response.mitamaList.data.user_mitamas;
					DeleteMitamaList();
					CreateMitamaList();
				}
				else
				{
					Debug.LogWarning("所持一覧API 失敗");
				}
			};
			yield return SingletonMonoBehaviourAuto<Connection.ServerConnectionManager>.Instance.Request<Model.MitamaList>(service);
		}

		/// <summary>
		///  みたま選択一覧作成
		/// </summary>
		private void CreateMitamaList()
		{
			// Names ShowMitamaDetail2 by string with this as target, so renaming that method needs
			// this string changed too.
			_usermitamaList.CreateMemberInfos(listUserMitamas, this, "ShowMitamaDetail2", null);
		}
		
		/// <summary>
		///  みたま選択一覧破棄
		/// </summary>
		private void DeleteMitamaList()
		{
			_usermitamaList.DeleteMemberInfos();
		}
		
		/// <summary>
		///  メンバーみたま変更 No.1-No.3
		/// </summary>
		public void OnPartyMitamaChange(Entity.NewMemberInfo targetMember, int targetMenberPos)
		{
			// 編集フラグセット
			mChangeOrganizationFlg = true;
			
			//アクティブになっているパーティ情報を取得
			var centerObj = newScrollPager.CenterGameObject;
			// The edit targets the page shown now. If it lacks the component, the previous
			// selectPartyInfo2 is kept.
			Entity.NewPartyInfo partyInfo = centerObj.GetComponent<Entity.NewPartyInfo>();
			if(partyInfo != null)
			{
				selectPartyInfo2 = partyInfo;
			}

			//編成解除前のミタマID(表示用)
			int beforeMenberId = 0;

			// 編成解除のみの場合は「0」で作成する
			if( selectPartyInfo2.myMembers[targetMenberPos - 1].memberInfo.mitama != null )
			{
				// Remembers the replaced mitama's id so its mask can be lifted. A value of 0 means
				// the slot was empty. For example, pos 2 reads index 1.
				beforeMenberId = selectPartyInfo2.myMembers[targetMenberPos - 1].memberInfo.mitama.id;
			}

			//編集用にPartyNo.とPos(1-3)を格納
			selectMemberInfo2 = targetMember;
			editPartyNum = selectPartyInfo2.partyInfo.num;
			Debug.Log(editPartyNum);

			// リストに編集中のパーティのインスタンスがあるか
			Model.Common.Party editPt = _updateParty.Find( a => a.num == editPartyNum );

			// パーティインスタンスが存在しない場合新規で追加
			if(editPt == null)
			{
				// Starts tracking the fetched entry at index num - 1 so that updatePartyList sends
				// the edited form.
				_updateParty.Add (_getPartys [editPartyNum - 1]);
				editPt = _getPartys [editPartyNum - 1];
			}
			
			// 編集中のパーティにみたまを一匹のせる
			editPt.members[targetMenberPos - 1].mitama = targetMember.mitamaInfo;

			//みたま選択画面にマスク
			selectMemberInfo2.SetSelectedMitama();
			
			//前のみたまのマスク解除
			if( beforeMenberId > 0 )
			{
				//みたま一覧から編成解除する対象を取得
				Entity.NewMemberInfo beforeMitama = _usermitamaList.myMitamaList.Find(a => a.mitamaInfo.id == beforeMenberId);
				
				// Find returns null when the replaced mitama has no entry in the owned list.
				beforeMitama.ReleaseMaskNewMemberInfo();
			}


			//作戦人数の更新
			selectPartyInfo2.myMembers[targetMenberPos - 1].memberInfo.mitama = targetMember.mitamaInfo;
			// Redraws the member slot, then the party totals.
			selectPartyInfo2.myMembers[targetMenberPos - 1].SetMemberInfo();
			this.selectPartyInfo2.UpdatePartyStatus();
		}
		
		/// <summary>
		///  みたま切替え
		/// </summary>
		public void OnMitamaChange(Entity.PartyMemberInfo targetMemberInfo)
		{
			// Entry point for the PartyMemberInfo flow. It runs as a coroutine because it waits
			// for the mitama request.
			StartCoroutine(CoOnMitamaChange(targetMemberInfo));
		}
		
		/// <summary>
		/// Records which party and slot are being edited, tracks the party, refreshes
		/// listUserMitamas, then opens MitamaChangePanel with items built from that list.
		/// </summary>
		private IEnumerator CoOnMitamaChange(Entity.PartyMemberInfo targetMemberInfo)
		{
			// 編集用に現在選択しているみたまのNo.を保存
			selectMemberInfo = targetMemberInfo;
			// みたま選択用のパーティインフォをみたま詳細からとったパーティ番号でセット
			mitamaList.selectParty = targetMemberInfo.AffiliationParty;
			
			editPartyNum = targetMemberInfo.partyNum;
			// Position counts from 1. ChangeCommitMitama later writes members[editMenberPos - 1].
			editMenberPos = targetMemberInfo.memberInfo.pos;
			// リストに編集中のパーティのインスタンスがあるか
			Model.Common.Party editPt = _updateParty.Find(a => a.num == editPartyNum);
			
			// パーティインスタンスが存在しない場合新規で追加
			// デフォルトのみたまを挿入したい場合は別途Elementを実装する必要あり
			if (!targetMemberInfo.isMemberEmpty) {
				// Same tracking rule as the character flow: add the fetched entry at num - 1 once.
				if (editPt == null) {
					_updateParty.Add (_getPartys [editPartyNum - 1]);
				}
			} else {
				Model.Common.Party dummyPt = _getPartys [editPartyNum - 1];
				Debug.Log ("編集中 : " + dummyPt.num);
				
				// リストに編集中のパーティのインスタンスがあるか
				if (editPt == null) {
					// 編集中のキャラクターを切り替え
					dummyPt.character = new Model.Common.UserCharacter ();
					dummyPt.character.character_id = 1;
					
					foreach (Model.Common.Party.Member mem in dummyPt.members)
					{
						Debug.Log("みたま初期化");
					}
					_updateParty.Add (dummyPt);
				}
			}
				
			//みたま切替えのタイミングでみたま一覧取得APIを使用する
			Service.MitamaListService service = new Service.MitamaListService();
			service.ServiceCallBack += delegate(object sender, Service.ServiceCallBackEvent e) {
			Service.MitamaListService s = e.result as Service.MitamaListService;
			// Unlike CoGetMitamaList, success only stores the list and does not rebuild
			// _usermitamaList. On failure the previous list is still shown.
			if( s.response.mitamaList.result == 0 )
			{
				// ツメミタマ一覧作成
				listUserMitamas = s.response.mitamaList.data.user_mitamas;
			}
			else
			{
				Debug.LogWarning("所持一覧API 失敗");
				}
			};
			yield return SingletonMonoBehaviourAuto<Connection.ServerConnectionManager>.Instance.Request<Model.MitamaList>(service);
			

			togglePanels("MitamaChangePanel",false);
			
			// みたま一覧出力
			DeleteMitamaItemList();
			CreateMitamaItemList();
		}

		
		
		/// <summary>
		///  みたまメンバー解除
		/// </summary>
		public void CallReleaseMember(Entity.NewMemberInfo target)
		{
			// Clears one slot of a party page. It needs target.memberInfo.mitama to be set,
			// because that id is used to unmask the owned entry.
			Debug.Log("パーティメンバー解除");
			// 編集用にPartyNo.とMember(pos3)を格納
			editPartyNum = target.partyNum;
			// Stored with the same meaning as in CoOnMitamaChange: party number plus a slot
			// position counted from 1.
			editMenberPos = target.memberInfo.pos;

			// ミタマイベントリマスク解除
			Entity.NewMemberInfo beforeMitama = _usermitamaList.myMitamaList.Find(a => a.mitamaInfo.id == target.memberInfo.mitama.id);

			beforeMitama.ReleaseMaskNewMemberInfo();

			// リストに編集中のパーティのインスタンスがあるか
			Model.Common.Party editPt = _updateParty.Find( a => a.num == editPartyNum );

			// パーティインスタンスが存在しない場合新規で追加
			if(editPt == null)
			{
				// Tracked so updatePartyList sends this party's edited form instead of the fetched
				// one.
				_updateParty.Add (_getPartys [editPartyNum - 1]);
				editPt = _updateParty.Find( a => a.num == editPartyNum );
			}

			editPt = null;

			// The page entry itself releases its member data. Party status is recomputed
			// afterwards.
			target.ReleaseMemberData();

			//パーティ人数更新
			this.selectPartyInfo2.UpdatePartyStatus();
		}

		/// <summary>
		///  みたま一覧作成
		/// </summary>
		private void CreateMitamaItemList()
		{
			// Names CallOnClickMitamaItem by string and passes ShowMitamaDetail as a delegate for
			// the detail action.
			mitamaList.CreateInventoryItems(listUserMitamas, this, "CallOnClickMitamaItem",ShowMitamaDetail);
		}
		
		/// <summary>
		///  みたま一覧破棄
		/// </summary>
		private void DeleteMitamaItemList()
		{
			mitamaList.DeleteMitamaItems();
		}
		
		/// <summary>
		/// みたま一覧からみたまアイテムをクリック
		/// </summary>
		public void CallOnClickMitamaItem(Entity.MitamaItem target)
		{
			// Forwards the click to the panel.
			mitamaList.OnClickCharacterIcon();
		}		
		
		/// <summary>
		/// 獲得したみたま情報から元画面に現在編成されているみたま情報を反映する
		/// </summary>
		/// <param name="changeMitama">Change mitama.</param>
		public void ChangeCommitMitama(Entity.MitamaItem changeMitama)
		{
			// Uses editPartyNum and editMenberPos set by CoOnMitamaChange. The party must already
			// be tracked or editPt is null.
			Model.Common.Party editPt = _updateParty.Find( a => a.num == editPartyNum );
			Debug.Log(editPartyNum);
			Debug.Log(editPt.id);
			Debug.Log(editPt.members.Length);
			editPt.members[editMenberPos - 1].mitama = changeMitama.mitamaInfo;
			
			// Returns to the party panel, then redraws the slot from the edited party.
			togglePanels("MitamaPartyTopPanel",false);
			if(selectMemberInfo != null)
			{
				// 編集中のみたま情報情報から元の情報に書き換える
				selectMemberInfo.SetMemberInfo(editPt.members[editMenberPos - 1]);
			}
		}
		
		// みたま詳細ポップアップ表示
		public void ShowMitamaDetail(Entity.MitamaItem target)
		{
			// Unwraps the item so both lists share the popup path.
			ShowMitamaDetail2(target.mitamaInfo);
		}
		
		/// <summary>
		/// みたま詳細ポップアップ表示
		/// </summary>
		/// <param name="target">みたま情報</param>
		public void ShowMitamaDetail2(Model.Common.UserMitama target)
		{
			StartCoroutine(CoShowMitamaDetail(target));
		}

		/// <summary>
		/// みたま詳細ポップアップ表示（コルーチン処理）
		/// </summary>
		/// <param name="target">みたま情報</param>
		private IEnumerator CoShowMitamaDetail(Model.Common.UserMitama target)
		{
			// At most one detail popup exists at a time. A request made while one is open is
			// ignored, not queued.
			if(isShowMitamaDetail == false)
			{
				isShowMitamaDetail = true;
				
				// みたま詳細表示
				GameObject go = Instantiate(mitamaDetailPopPrefab) as GameObject;
				
				// Parented to rootObj so the popup shares the scene's UI root.
				go.transform.parent = rootObj.transform;
				
				Entity.MitamaDetailWindow detailPop = go.GetComponent<Entity.MitamaDetailWindow>();
				// みたま情報取得
				// みたま詳細ポップアップにみたま情報を送る
				detailPop.SetMitamaDetailInfo(target);
				
				detailPop.onShow();
				
				// Waits until the popup closes before another can be opened.
				while(detailPop.isClosed == false)
				{
					yield return null;
				}
				
				isShowMitamaDetail = false;
			}
		}
		
		/// <summary>
		/// パーティダイアログ表示
		/// </summary>
		/// <param name="dialogType">1-戻るダイアログ、2-編曲エラーダイアログ、3-PT構成エラーダイアログ</param>
		/// <returns></returns>
		private IEnumerator CoShowPartyDialog(int dialogType)
		{
			GameObject go = null;
			Entity.PartyDialog dialog = null;
			
			// Type 1 is the unsaved-changes prompt. Yes saves through registOrganization, which
			// may open dialog 2 or 3, and No leaves without saving. Types 2 and 3 only show a
			// message.
			if(dialogType == 1)
			{
				go = Instantiate(partyDialogPrefab) as GameObject;
				
				go.transform.parent = rootObj.transform;
				
				dialog = go.GetComponent<Entity.PartyDialog>();
				dialog.SetPartyDialog(dialogType);
				
				EventDelegate.Add(dialog._yesButton.onClick, ()=>{
					dialog.onClose();
					
					registOrganization();
				});	
				
				EventDelegate.Add(dialog._noButton.onClick, ()=>{
					dialog.onClose();
					
					gotoMitamaTop();
				});
			}
			else
			{
				go = Instantiate(partyDialogPrefab) as GameObject;
				
				go.transform.parent = rootObj.transform;
				
				dialog = go.GetComponent<Entity.PartyDialog>();
				dialog.SetPartyDialog(dialogType);	
			}
			
			
			// Both branches show the dialog and then wait for it to close, so callers that yield
			// on this coroutine resume only afterwards.
			dialog.onShow();
			
			
			while(dialog.isClosed == false)
			{
				yield return null;
			}
		}
	}
}
