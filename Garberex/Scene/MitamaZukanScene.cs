/*
 * Controls the mitama book scene. Start waits for textures and then requests the full book list.
 * On success it rebuilds the select panel from the mitama, union item and evolution item entries.
 * It then waits for audio to initialise, fills in the header and sets isReady. Clicking an entry
 * opens a mitama or item detail window only when the entry's status is above zero. isClicked keeps
 * one window open at a time and is cleared when the window closes or the entry has no detail to
 * show.
 */
using UnityEngine;
using System.Xml.Serialization;
using Garberex.Audio;
using Garberex.Textures;
using Garberex.Utility;
using System.Collections;
using System.Collections.Generic;
using Garberex.Const;
using Garberex.Scene;
using Garberex.Connection.Service;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Connection;
using Garberex.Panel;
using Garberex.Scene.MitamaLab;
using Garberex.Utility.NotEditor;
using NotEditorDebug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene
{
	public class MitamaZukanScene : SceneRoot<MitamaZukanScene>
	{
		[SerializeField]
		private GameObject topPanel;

		[SerializeField]
		private	GameObject rootObj;

		[SerializeField]
		private GameObject mitamaDetailPopPrefab;

		[SerializeField]
		private GameObject itemDetailPopPrefab;

		private MitamaSelectPanel selectPanel;
		public BookMitama[] getBookMitamas;
		public BookItem[] getBookUnions;
		public BookItem[] getBookEvols;

		private bool isClicked;

		void Update() {
		}

		IEnumerator Start(){
			while(!TextureManager.Instance.isReady){
				yield return null;
			}

			// Must be set before the API callback, which builds the list through selectPanel.
			selectPanel = topPanel.GetComponent<MitamaSelectPanel>();

			// 図鑑一覧API実行
			BookAllService service = new BookAllService();
			service.ServiceCallBack += (sender, e) => {
				BookAllService echo = e.result as BookAllService;
				// A failed response only logs a warning and leaves the current list as it is.
				if (echo.response.book_all.result == 0) {
					this.getBookMitamas = echo.response.book_all.data.mitamas;
					this.getBookUnions = echo.response.book_all.data.union_items;
					this.getBookEvols = echo.response.book_all.data.evolution_items;
					// Old items are deleted before new ones are created, so a repeated response
					// does not stack cells.
					DeleteMitamaItemList();
					CreateMitamaItemList();
				}
				else {
					NotEditorDebug.LogWarning("図鑑一覧API 失敗");
				}
			};
			yield return ServerConnectionManager.Instance.Request<BookAll>(service);


			//BGM読み込み待ち
			while (!AudioManager.Instance.isInitted) {
				yield return 0;
			}

			//ヘッダーパネルのユーザーパラメータセット
			this.gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();

			isReady = true;

		}

		private void CreateMitamaItemList()
		{
			// Clicks reach CallOnClickMitamaItem by name. ShowDetailWindow is also passed in
			// directly, and that path does not check isClicked.
			selectPanel.CreateBookItems(this.getBookMitamas, this.getBookUnions, this.getBookEvols, this, "CallOnClickMitamaItem", ShowDetailWindow);
		}

		private void DeleteMitamaItemList()
		{
			selectPanel.DeleteMitamaItems();
		}

		public void CallOnClickMitamaItem(MitamaItem target) {
			if (isClicked) return;

			isClicked = true;
			ShowDetailWindow(target);
		}

		public void ShowDetailWindow(MitamaItem target) {

			//みたま個体の場合
			if (target.matType == ConstMitamaLab.MaterialType.MITAMA) {
				//保有
				if (target.bookMitamaInfo.status > 0) {
					NotEditorDebug.Log("選択みたま：" + target.bookMitamaInfo.mitama.name);
					StartCoroutine(CoShowMitamaDetail(target.bookMitamaInfo));
				}
				//未保有
				else {
					isClicked = false;
				}
			}
			//合体アイテム・進化アイテム
			else if (target.matType == ConstMitamaLab.MaterialType.UNION || target.matType == ConstMitamaLab.MaterialType.EVOL) {
				if (target.bookItemInfo.status > 0) {
					StartCoroutine(CoShowItemDetail(target.bookItemInfo));
				}
				else {
					isClicked = false;
				}
			}
		}

		//みたまがおる
		IEnumerator CoShowMitamaDetail(BookMitama target) {
			
			GameObject go = GameObject.Instantiate(mitamaDetailPopPrefab) as GameObject;
			go.transform.parent = rootObj.transform;
			MitamaDetailWindow detailPop = go.GetComponent<MitamaDetailWindow>();
			
			detailPop.SetBookMitamaDetailInfo(target);
			
			detailPop.onShow();
			while (!detailPop.isClosed) {
				yield return null;
			}
			
			// Clearing the flag only after the window closes stops a second window from opening
			// over the first.
			isClicked = false;
		}

		//同上
		IEnumerator CoShowItemDetail(BookItem target) {
			
			GameObject go = GameObject.Instantiate(itemDetailPopPrefab) as GameObject;
			go.transform.parent = rootObj.transform;
			ItemDetailWindow detailPop = go.GetComponent<ItemDetailWindow>();
			
			// Sets the item window to its information-only display.
			detailPop.displayType = ConstMitamaLab.ItmeDetailWindowType.INFO_ONLY;
			detailPop.SetBookItemDetailInfo(target);
			
			detailPop.onShow();
			while (!detailPop.isClosed) {
				yield return null;
			}
			
			isClicked = false;
		}

		public void onClickBackButton ()
		{

			// While the top panel is active, Back loads MitamaScene with the history cleared.
			// Otherwise it steps back one panel in the history.
			if (topPanel.activeSelf) {
				clearHistory ();
				if (SingletonMonoBehaviour<SceneLoader>.Instance) {
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene ("MitamaScene", SceneLoader.TransitType.BlackSlide);
				}
			} else {
				historyBack ();
			}
		}
	}
}
