/*
 * Drives the puzzle menu scene. Start plays BGM, fetches the top data from the server, fills
 * today's puzzle widgets through SetPoserTop and then shows TopPanel. The buttons switch between
 * named panels through ChangePanels, fetch the full puzzle list on demand and rebuild the grid of
 * ProblemDetail entries. To start play they pack the chosen Poser into a
 * DifficultPlayScene.SceneParam and load that scene. poserTopData, poserList and selectPoser are
 * the state these handlers share, so each panel relies on the earlier fetch or selection having
 * run.
 */
using System;
using System.Collections;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Service;
using Garberex.Utility;
using UnityEngine;
using Garberex.Difficult.UI;
using Garberex.Audio;
using Garberex.Panel;
using Garberex.Scene;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene
{
    public class DifficultScene : SceneRoot<DifficultScene>
    {
        [SerializeField]
        private UIPanel _topPanel;

        [SerializeField]
        private GameObject _ProblemDetailPrefab;

        [SerializeField]
        private DropDownList _dropDownList;
        
        [SerializeField]
        private UISprite _isNew;

        [SerializeField]
        private UISprite _isCleared;

        [SerializeField]
        private UILabel _poserTitle;

        [SerializeField]
        private UILabel _movesLabel;

        [SerializeField]
        private UITexture _rewardImage;

        [SerializeField]
        private UISprite _isGet;

        [SerializeField]
        private UILabel _archivesStatus;

        [SerializeField]
        private UILabel _answerCount;

        [SerializeField]
        private UILabel _dialogNumber;

        [SerializeField]
        private UILabel _dialogTitle;

        [SerializeField]
        private UILabel _dialogPublishedAt;

        [SerializeField]
        private UILabel _dialogMoves;

        [SerializeField]
        private UILabel _dialogDescription;

        [SerializeField]
        private UITexture _dialogIcon;

        [SerializeField]
        private UILabel _dailyMoves;
        
        [SerializeField]
        private UILabel _dailyDescription;
        
        [SerializeField]
        private UITexture _dailyIcon_1;

        [SerializeField]
        private UILabel _dailyConfTitle;

        private Camera uiCamera;
        private Camera areaCamera;

        struct AreaObjList 
        {
            public GameObject mapObj;
            public GameObject uiObj;
        }

        /// <summary>
        /// Filled only by the PoserTopService callback in Start; the daily handlers read posers[0]
        /// from it.
        /// </summary>
        private PoserTop poserTopData;
        private PoserList poserList;

		private UIGrid _problemGrid;

		private Poser selectPoser;

		/// <summary>
		///  ゲームスタート時に一回だけ呼ばれます
		/// </summary>
		private IEnumerator Start()
		{
			//BGM
			
	    	AudioManager.Instance.getReadyForBGM(
	    		"bgm01_main_theme");

	    	while(!AudioManager.Instance.isReady){
	    		yield return 0;	
	    	}

	    	AudioManager.Instance.playBGM(
	    		"bgm01_main_theme");

			PoserTopService poserTop = new PoserTopService();
			// The callback stores the response data and fills the top widgets straight away.
			poserTop.ServiceCallBack += (sender, e) => {
				var getPoserTop = sender as PoserTopService;
				if (getPoserTop != null) {
					Debug.Log(getPoserTop.response.poserTop.data.today.status.challenged);
					poserTopData = getPoserTop.response.poserTop.data;
					SetPoserTop ();

				}
			};

			// Without a ServerConnectionManager instance no request is sent, poserTopData stays
			// null and SetPoserTop is not called.
			if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
				yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<PoserTop>(poserTop);
			}

		gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();

		_dropDownList.SetCallbackEvent(OnProblemSort);
		isReady = true;

		ChangePanels("TopPanel");
		}

		// Update is called once per frame
		void Update()
		{


		}

		/// <summary>
		/// Uses only the first entry of today.posers. A cleared puzzle hides the isGet sprite and
		/// shows the reward image in white; an uncleared one shows isGet and tints the image gray.
		/// The archive line takes cleared, challenged and opened in that order, e.g. 3, 5 and 10.
		/// </summary>
		private void SetPoserTop(){

			if (poserTopData.today != null) {
				Debug.Log(poserTopData.today.posers.Length);
				// The sprites are shown when the puzzle is new or cleared.
				NGUITools.SetActive(_isNew.gameObject, poserTopData.today.posers[0].is_new);

				NGUITools.SetActive(_isCleared.gameObject, poserTopData.today.posers[0].is_cleared);

				if (poserTopData.today.posers[0].is_cleared)
				{
					NGUITools.SetActive(_isGet.gameObject, false);
					_rewardImage.color = Color.white;
				}
				else
				{
					NGUITools.SetActive(_isGet.gameObject, true);
					_rewardImage.color = Color.gray;
				}
				_movesLabel.text = String.Format("{0}手詰め", poserTopData.today.posers[0].moves);
				_poserTitle.text = poserTopData.today.posers[0].title;

				_archivesStatus.text = String.Format(
					"{0} 問正解　/　{1} 問解答　/　{2} 問開放", 
					poserTopData.today.status.cleared, 
					poserTopData.today.status.challenged,
					poserTopData.today.status.opened
					);
			}

		}


		/// <summary>
		/// DropDownListのコールバック先
		/// </summary>
		public void OnProblemSort(GameObject targetGo)
		{
			Debug.Log("DropDownListからのコールバック");
		}

		/// <summary>
		/// 今日の問題パネルを表示する
		/// </summary>
		public void OnDailyPanelButton()
		{
			// Guarded so the panel still opens when the top data never arrived, with its labels
			// left as they were.
			if(poserTopData != null)
			{
				_dailyMoves.text = String.Format("{0}手詰め問題", poserTopData.today.posers[0].moves);
				_dailyDescription.text = poserTopData.today.posers[0].description;

			}
			ChangePanels("DailyPanel");
		}

		public void onDailyConfirmPanelButton()
		{
				_dailyConfTitle.text = String.Format ("「{0}」", poserTopData.today.posers [0].title);
				ChangePanels ("DailyConfirmPanel");
		}

		/// <summary>
		/// 今日の問題を開始する
		/// </summary>
		public void OnDailyProblemStartButton()
		{
			// Copies the listed fields of the first daily Poser into a new Poser rather than
			// passing that entry itself.
			Poser poser = new Poser();
			poser.id = poserTopData.today.posers[0].id;
			poser.is_cleared = poserTopData.today.posers[0].is_cleared;
			poser.is_new = poserTopData.today.posers[0].is_new;
			poser.moves = poserTopData.today.posers[0].moves;
			poser.published_at = poserTopData.today.posers[0].published_at;
			poser.title = poserTopData.today.posers[0].title;
			poser.question_id = poserTopData.today.posers[0].question_id;


			var param = new DifficultPlayScene.SceneParam();
			param.questionsCount = 1;
			param.poser = poser;
			// History is cleared before the scene change, here and in the other start and home
			// paths.
			clearHistory();

			if (SingletonMonoBehaviour<SceneLoader>.Instance) {
				SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("DifficultPlayScene", param, SceneLoader.TransitType.BlackSlide);
			}
            
		}


		/// <summary>
		/// 難問
		/// </summary>
		public void OnDifficultProblemPanelButton()
		{
			StartCoroutine(CoPoserRequest());
		}

		/// <summary>
		/// Asks for up to 100 Posers from offset 0 with sort 1. After the request the header shows
		/// cleared over opened from the top data (e.g. "3/10"), the panel is switched and the grid
		/// is rebuilt from poserList.
		/// </summary>
		private IEnumerator CoPoserRequest(){
			PoserListService posersList = new PoserListService ();

			posersList.request.count = 100;
			posersList.request.offset = 0;
			posersList.request.sort = 1;
			posersList.ServiceCallBack += (sender, e) => {
				var getPosersList = sender as PoserListService;
				if (getPosersList != null) {
					Debug.Log (getPosersList.response.poserList.data.posers [0].id);

					poserList = getPosersList.response.poserList.data;


				}
			};

			if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
				yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<PoserList>(posersList);
			}

				_answerCount.text = String.Format ("{0}/{1}", 
				poserTopData.today.status.cleared,
				poserTopData.today.status.opened);

			ChangePanels("DifficultProblemPanel");

				CreateProblemDetail ();

		}

		/// <summary>
		/// Looks up the UIGrid named ProblemGrid under the UI root on every call, including
		/// inactive objects, and takes the first match. Old entries are destroyed before one
		/// ProblemDetail per Poser is added as a grid child, and Reposition lays them out again.
		/// </summary>
		private void CreateProblemDetail ()
		{
			
			UIRoot UIroot = TransformExtension.FindRootObject(transform);
			UIGrid[] grids = UIroot.gameObject.GetComponentsInChildren<UIGrid>(true);


			foreach (var uiGrid in grids) {
				if (uiGrid.name == "ProblemGrid") {
					_problemGrid = uiGrid;
					break;
				}
			}


			DistroyProblemDetail ();

			foreach (Poser item in poserList.posers) {

				GameObject go = NGUITools.AddChild (_problemGrid.gameObject,
					_ProblemDetailPrefab);
				
				var PD = go.GetComponent<ProblemDetail> ();
				PD.poser = item;
				PD.SetProblemInfo ();
			}
			_problemGrid.Reposition ();
		}

		/// <summary>
		/// 問題詳細リストを破棄する
		/// </summary>
		private void DistroyProblemDetail ()
		{
			foreach (Transform child  in _problemGrid.GetChildList()) {
				Debug.Log("List削除 => " + child.name);
				NGUITools.Destroy (child.gameObject);
			}
		}

		/// <summary>
		/// 詳細解説ダイアログの初期化
		/// ProblemDetail.onClick()からのコールバック
		/// </summary>
		public void onDifficultProblemConfirmPanelButton(Garberex.Connection.Model.Common.Poser targetPoser) {
			// Kept so OnDifficultProblemStartButton starts the same puzzle. The number is padded
			// to three digits, e.g. id 7 shows as 007, and the date is formatted as yyyy/MM/dd.
			selectPoser = targetPoser;

			_dialogNumber.text = String.Format ("問題No.{0:D3}", selectPoser.id);
			_dialogTitle.text = selectPoser.title;
			_dialogPublishedAt.text = String.Format ("配信日：{0}", selectPoser.PublishedAt().ToString("yyyy/MM/dd"));
			_dialogMoves.text = String.Format ("{0}手詰め問題", selectPoser.moves);
			_dialogDescription.text = selectPoser.description;

			ChangePanels("DifficultProblemConfirmPanel");
		}

		/// <summary>
		/// 「挑戦する」ボタンを押したタイミングでプレイシーンへ遷移する
		/// </summary>
		public void OnDifficultProblemStartButton()
		{
			// Starts one question with the Poser picked in the confirm dialog.
			DifficultPlayScene.SceneParam param = new DifficultPlayScene.SceneParam();
			param.questionsCount = 1;

			param.poser = selectPoser;

    	  	clearHistory();

            if (SingletonMonoBehaviour<SceneLoader>.Instance) {
                SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("DifficultPlayScene", param, SceneLoader.TransitType.BlackSlide);
            }
            
		}

		/// <summary>
		/// UI上のバック/閉じるボタンを押して戻るボタン
		/// </summary>
		public void onClickCloseButton()
		{
            historyBack();
		}

		/// <summary>
		/// 端末のバックボタンを押して戻る
		/// </summary>
		public void onClickBackButton()
		{
            // On the top panel the back key clears history and leaves for HomeScene; on any other
            // panel it steps back one panel, as the close button does.
            if(_topPanel.isActiveAndEnabled) {
    		clearHistory();
				SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("HomeScene", SceneLoader.TransitType.BlackSlide);
            }else {
                historyBack();
            }
		}

		/// <summary>
		/// 他のパネルを非表示する
		/// </summary>
		private void ChangePanels(string panelName)
		{
			togglePanels(panelName);
		}
}
}
