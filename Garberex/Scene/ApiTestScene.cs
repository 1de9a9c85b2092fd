/*
 * Provides a test scene whose buttons drive server API calls and show or log their results. Each
 * public handler starts a coroutine that builds a service object, attaches ServiceCallBack
 * handlers and yields on ServerConnectionManager.Instance.Request, so the calls in one coroutine
 * run one after another. The singleton ServerConnectionManager.Instance is the shared state: login
 * callbacks store user_id, user_token, access_token and expired_at there, and later requests and
 * hash keys read them. The isLogin flag and the getUserMitamas array carry results from one
 * callback to later code, so a login or list call has to finish before the code that reads its
 * data.
 */
using UnityEngine;
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.Connection.Model;
using Garberex.Utility;
using System.Collections;
using Garberex.Data.User;
using Garberex.Connection.Model.Common;
using Garberex.Utility.NotEditor;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Scene
{
	/// <summary>
	/// APIテストシーン。
	/// </summary>
	public class ApiTestScene : SceneRoot<ApiTestScene>
	{
		/// <summary>
		/// ユーザートークン
		/// </summary>
		[SerializeField] UISprite _userToken;

		/// <summary>
		/// レスポンスのText
		/// </summary>
		[SerializeField] UILabel _responseText;

		/// <summary>
		/// パーティー一覧ボタン
		/// </summary>
		[SerializeField] UISprite _partybutton;

		/// <summary>
		/// クエストボタン
		/// </summary>
		[SerializeField] UISprite _questButton;

		/// <summary>
		/// フレンドボタン
		/// </summary>
		[SerializeField] UISprite _friendButton;

		/// <summary>
		/// 図鑑ボタン
		/// </summary>
		[SerializeField] UISprite _bookButton;

		/// <summary>
		/// みたま一覧ボタン
		/// </summary>
		[SerializeField] UISprite _mitamaButton;

		/// <summary>
		/// 郵便物ボタン
		/// </summary>
		[SerializeField] UISprite _mailButton;

		/// <summary>
		/// デバッグボタン
		/// </summary>
		[SerializeField] UISprite _debugButton;

		/// <summary>
		/// ログインテキスト。
		/// </summary>
		[SerializeField] UILabel _loginText;

		/// <summary>
		/// みたま追加テキスト。
		/// </summary>
		[SerializeField] UILabel _mitamaText;

		/// <summary>
		/// 合体素材追加テキスト。
		/// </summary>
		[SerializeField] UILabel _unionText;

		/// <summary>
		/// 進化素材追加テキスト。
		/// </summary>
		[SerializeField] UILabel _evolutionText;

		/// <summary>
		/// クエスト全クリアテキスト。
		/// </summary>
		[SerializeField] UILabel _questClearAllText;

		/// <summary>
		/// ログイン中フラグ。
		/// </summary>
		bool isLogin = false;

		/// <summary>
		/// みたま一覧用みたま。
		/// </summary>
		UserMitama[] getUserMitamas;

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start()
		{
			// The token sprite and all seven feature buttons start hidden, whatever their state in
			// the scene.
			NGUITools.SetActive(_userToken.gameObject, false);
			NGUITools.SetActive(_partybutton.gameObject, false);
			NGUITools.SetActive(_questButton.gameObject, false);
			NGUITools.SetActive(_friendButton.gameObject, false);
			NGUITools.SetActive(_bookButton.gameObject, false);
			NGUITools.SetActive(_mitamaButton.gameObject, false);
			NGUITools.SetActive(_mailButton.gameObject, false);
			NGUITools.SetActive(_debugButton.gameObject, false);

			// isReady is set only after every listed object has been hidden.
			isReady = true;
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update()
		{
		}

		/// <summary>
		/// クエストボタンを押したとき。
		/// </summary>
		public void OnQuestButton()
		{
			// Each button handler only starts a coroutine and returns at once, so pressing a
			// button twice runs two request chains side by side.
			StartCoroutine(QuestConnection());
		}

		/// <summary>
		/// パーティー一覧
		/// </summary>
		public void OnPartyButton()
		{
			StartCoroutine(PartyConnection());
		}
		
		/// <summary>
		/// フレンドボタンを押したとき。
		/// </summary>
		public void OnFriendButton()
		{
			StartCoroutine(FriendConnection());
		}
		
		/// <summary>
		/// 図鑑ボタンを押したとき。
		/// </summary>
		public void OnBookButton()
		{
			StartCoroutine(BookConnection());
		}
		
		/// <summary>
		/// みたまボタンを押したとき。
		/// </summary>
		public void OnMitamaButton()
		{
			StartCoroutine(MitamaConnection());
		}
		
		/// <summary>
		/// 郵便物ボタンを押したとき。
		/// </summary>
		public void OnMailButton()
		{
			StartCoroutine(MailConnection());
		}
		
		/// <summary>
		/// デバッグボタンを押したとき。
		/// </summary>
		public void OnDebugButton()
		{
			StartCoroutine(DebugConnection());
		}

		/// <summary>
		/// 端末内のログインデータのみでログインを押したとき。
		/// </summary>
		public void OnLocalDataLogin()
		{
			StartCoroutine(LonginOnlyConnection());
		}

		/// <summary>
		/// アカウント連携画面に戻る、もしくはログアウトを押したとき。
		/// </summary>
		public void OnLogoutAndBackButton()
		{
			// isLogin becomes true only in the local-data login callback. After a login the server
			// session is closed first, and the scene change happens in that logout callback.
			// Without a login the scene changes at once.
			if (isLogin)
			{
				StartCoroutine(LogoutOnlyConnection());
			}
			else
			{
				SceneLoader.Instance.loadScene("DownloadScene", SceneLoader.TransitType.BlackSlide);
			}
		}

		/// <summary>
		/// みたまランダム取得。
		/// </summary>
		public void OnRandomMitamaAdd()
		{
			// The debug handlers from here on send their requests with whatever session state the
			// singleton holds at that moment.
			StartCoroutine(DebugAddRandomMitama());
		}

		/// <summary>
		/// 合体素材を付与。
		/// </summary>
		public void OnUnionAdd()
		{
			StartCoroutine(DebugAddUnion());
		}

		/// <summary>
		/// 進化素材を付与。
		/// </summary>
		public void OnEvolutionAdd()
		{
			StartCoroutine(DebugAddEvolution());
		}

		/// <summary>
		/// データ引き継ぎメールを送信。
		/// </summary>
		public void OnTransferEmail()
		{
			StartCoroutine(DebugTransferEmail());
		}

		/// <summary>
		/// クエストを全クリア。
		/// </summary>
		public void OnQuestClearAll()
		{
			StartCoroutine(DebugQuestClearAll());
		}





		/// <summary>
		/// 開始時API通信。
		/// </summary>
		IEnumerator StartConnection()
		{
			// 登録
			RegistService service = new RegistService();
			// Register, login, home, continue and logout run in this order. Each step reads values
			// that the callback of the step before it stored in the singleton.
			service.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("登録APIのコールバック");
					RegistService result = e.result as RegistService;
					// Registration writes the new user_id and user_token into the singleton. The
					// login request just below copies user_id from there, so this callback must
					// have run before that line.
					ServerConnectionManager.Instance.user_id = result.response.regist.data.user_id;
					ServerConnectionManager.Instance.user_token = result.response.regist.data.user_token;
				};
			// Yielding on the request return value keeps the coroutine waiting before it builds
			// the next service. The following steps depend on the callback having run by the time
			// it resumes.
			yield return ServerConnectionManager.Instance.Request<Regist>(service);


			// ログイン
			LoginService inService = new LoginService();
			inService.request.user_id = ServerConnectionManager.Instance.user_id;
			inService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("ログインAPIのコールバック");
					LoginService result = e.result as LoginService;
					ServerConnectionManager.Instance.access_token = result.response.login.data.access_token;
					// The expiry string is turned into a DateTime with System.DateTime.Parse,
					// which throws FormatException if the text cannot be parsed.
					ServerConnectionManager.Instance.expired_at = System.DateTime.Parse(result.response.login.data.expired_at);
				};
			yield return ServerConnectionManager.Instance.Request<Login>(inService);
			
			// ホーム画面
			HomeService homeService = new HomeService();
			homeService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("ホーム画面APIのコールバック");
					HomeService result = e.result as HomeService;
					// Only the user name from the home response is shown on screen. The rest of
					// the response is not used here.
					_responseText.text = result.response.home.data.user.name;
				};
			yield return ServerConnectionManager.Instance.Request<Home>(homeService);
			
			
			// セッション継続
			ContinueService continueService = new ContinueService();
			continueService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("継続APIのコールバック");
					ContinueService result = e.result as ContinueService;
					// The continue response replaces both the access token and its expiry, so any
					// request after this uses the refreshed token.
					ServerConnectionManager.Instance.access_token = result.response._continue.data.access_token;
					ServerConnectionManager.Instance.expired_at = System.DateTime.Parse(result.response._continue.data.expired_at);
				};
			yield return ServerConnectionManager.Instance.Request<Continue>(continueService);
			
			
			// ログアウト
			LogoutService outService = new LogoutService();
			outService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("ログアウトAPIのコールバック");
				};
			yield return ServerConnectionManager.Instance.Request<int>(outService);
		}

		/// <summary>
		/// クエスト用API通信。
		/// </summary>
		IEnumerator QuestConnection()
		{
			// エリア取得
			QuestAreaService service = new QuestAreaService();
			// Logs the id and name of every area in the area list. The areas are only logged; none
			// of them is kept.
			service.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("クエストエリア一覧APIのコールバック");
					QuestAreaService result = e.result as QuestAreaService;
					
					foreach (QuestArea area in result.response.questAreas.data.areas)
					{
						NotEditor.Debug.Log("area id => " + area.id);
						NotEditor.Debug.Log("area name => " + area.name);
					}
				};
			yield return ServerConnectionManager.Instance.Request<QuestAreas>(service);
			
			// ステージ一覧
			QuestStageService stageService = new QuestStageService();
			// The stage list is always requested for area 1, not for an area taken from the list
			// above.
			stageService.request.area_id = 1;
			// Two handlers are attached to one event. A multicast delegate invokes them in the
			// order they were added, so QuestStageServiceComplete logs the stages before this
			// lambda's line.
			stageService.ServiceCallBack += QuestStageServiceComplete;
			stageService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("クエストステージ一覧APIのコールバック");
				};
			yield return ServerConnectionManager.Instance.Request<QuestStages>(stageService);
			
			// 助っ人一覧
			QuestHelperService helperService = new QuestHelperService();
			helperService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("助っ人一覧APIのコールバック");
				};
			yield return ServerConnectionManager.Instance.Request<QuestHelpers>(helperService);
			
			// クエスト開始
			string quest_token = string.Empty;
			QuestStartService startService = new QuestStartService();
			startService.request.party_num = 1;
			startService.request.helper_id = 2;
			startService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("クエスト開始APIのコールバック");
					QuestStartService result = e.result as QuestStartService;
					quest_token = result.response.questStart.data.quest_token;
				};
			yield return ServerConnectionManager.Instance.Request<QuestStart>(startService);

			// クエストリタイア
			QuestRetireService retireService = new QuestRetireService();
			retireService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("クエストリタイアAPIのコールバック");
				};
			// Retiring ends the first quest, and a second start follows to get a fresh
			// quest_token.
			yield return ServerConnectionManager.Instance.Request<int>(retireService);

			// クエスト開始
			startService = new QuestStartService();
			startService.request.party_num = 1;
			startService.request.helper_id = 2;
			startService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("クエスト開始API(2回目)のコールバック");
					QuestStartService result = e.result as QuestStartService;
					quest_token = result.response.questStart.data.quest_token;
				};
			yield return ServerConnectionManager.Instance.Request<QuestStart>(startService);

			// コンティニュー
			QuestContinueService continueService = new QuestContinueService();
			continueService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("クエストコンティニューAPIのコールバック");
				};
			yield return ServerConnectionManager.Instance.Request<QuestContinue>(continueService);

			// クエスト再開
			QuestResumeService resumeService = new QuestResumeService();
			int stage_id = 1;
			int party_num = 1;
			int helper_id = 2;
			int difficulty = 1;
			int round = 1;
			// The key string lists the resume parameters in a fixed order. With the values below
			// it reads
			// "quest_token=<token>&stage_id=1&party_num=1&helper_id=2&difficulty=1&round=1".
			// Changing any of these locals or their order changes the hash.
			string key_string = "quest_token=" + quest_token
				+ "&stage_id=" + stage_id
					+ "&party_num=" + party_num
					+ "&helper_id=" + helper_id
					+ "&difficulty=" + difficulty
					+ "&round=" + round;
			// The key string is hashed together with the current access_token. The hash therefore
			// changes whenever the login or continue step issues a new token.
			string hash = AuthUtility.createAuthKey(key_string, ServerConnectionManager.Instance.access_token);
			NotEditor.Debug.Log("クエスト再開用ハッシュキー：" + key_string);
			resumeService.request.hash = hash;
			resumeService.request.round = 1;
			resumeService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("クエスト再開APIのコールバック");
					QuestResumeService result = e.result as QuestResumeService;
					// The resume response gives a new quest_token, which replaces the one from the
					// second start.
					quest_token = result.response.questResume.data.quest_token;

				};
			yield return ServerConnectionManager.Instance.Request<QuestStart>(resumeService);
			
			// クエスト終了
			QuestEndService endService = new QuestEndService();
			endService.request.result = 1;
			// The down list is sent empty, while actions carries three sample entries.
			endService.request.down = new int[] { };
			QuestEndService.QuestAction[] actions = new QuestEndService.QuestAction[]
				{
					new QuestEndService.QuestAction{
						time = 111,
						type = 1,
						param = "test1",
					},
					new QuestEndService.QuestAction{
						time = 222,
						type = 2,
						param = "test2",
					},
					new QuestEndService.QuestAction{
						time = 333,
						type = 3,
						param = "test3",
					},
				};
			endService.request.actions = actions;
			int idx1 = 0;
			// Random.Range with int arguments leaves out the upper bound. With three actions
			// Range(2, 3) can only return 2. Halving and doubling then rounds down to an even
			// index, so idx2 stays 2. With five actions, results 2, 3 and 4 would become 2, 2 and
			// 4.
			int idx2 = UnityEngine.Random.Range(2, actions.Length);
			idx2 = (idx2 / 2) * 2;
			// Only two actions go into the key, the first one and the one at idx2. With the three
			// samples it reads
			// "quest_token=<token>&time=111&type=1&param=test1&time=333&type=3&param=test3" before
			// it is hashed with the access token.
			key_string = "quest_token=" + quest_token
				+ "&time=" + actions[idx1].time
					+ "&type=" + actions[idx1].type
					+ "&param=" + actions[idx1].param
					+ "&time=" + actions[idx2].time
					+ "&type=" + actions[idx2].type
					+ "&param=" + actions[idx2].param;
			hash = AuthUtility.createAuthKey(key_string, ServerConnectionManager.Instance.access_token);
			NotEditor.Debug.Log("クエスト終了用ハッシュキー：" + key_string);
			endService.request.hash = hash;

			endService.ServiceCallBack += (sender, e) =>
				{
					NotEditor.Debug.Log("クエスト終了APIのコールバック");
				};
			yield return ServerConnectionManager.Instance.Request<QuestEnd>(endService);
		}

		/// <summary>
		/// パーティ用API通信。
		/// </summary>
		IEnumerator PartyConnection()
		{
			// パーティ一覧
			PartyListService listService = new PartyListService();
			// Builds a single log entry that lists every party id on its own line, rather than
			// logging each party separately.
			listService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "パーティ一覧取得APIのコールバック\n";
					PartyListService result = e.result as PartyListService;
					foreach (Party data in result.response.partyList.data.parties)
					{
						callBackText += "party id => " + data.id + "\n";
					}
					
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<PartyList>(listService);
		}


		/// <summary>
		/// フレンド用API通信。
		/// </summary>
		IEnumerator FriendConnection()
		{
			// フレンド一覧
			FriendListService listService = new FriendListService();
			// The friend steps run in a fixed order: list, request, request list, response, break
			// and search. The request, response and break steps all target friend id 1.
			listService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "フレンド一覧取得APIのコールバック\n";
					FriendListService result = e.result as FriendListService;
					foreach (Garberex.Connection.Model.Common.Friend data in result.response.temp.data.friends)
					{
						callBackText += "friend id => " + data.id + "\n";
					}
					
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<FriendList>(listService);
			
			// フレンド申請
			FriendRequestService requestService = new FriendRequestService();
			requestService.request.friend_id = 1;
			requestService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "フレンド申請APIのコールバック\n";
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<int>(requestService);
			
			// フレンド申請一覧
			FriendRequestListService requestListService = new FriendRequestListService();
			requestListService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "フレンド申請一覧取得APIのコールバック\n";
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<FriendRequestList>(requestListService);
			
			// フレンド返答
			FriendResponseService responseService = new FriendResponseService();
			responseService.request.friend_id = 1;
			// The response step also sends a fixed response value of 1 for friend 1.
			responseService.request.response = 1;
			responseService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "フレンド返答APIのコールバック\n";
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<int>(responseService);
			
			// フレンド解除
			FriendBreakService breakService = new FriendBreakService();
			breakService.request.friend_id = 1;
			breakService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "フレンド解除APIのコールバック\n";
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<int>(breakService);
			
			// フレンド検索
			FriendSearchService searchService = new FriendSearchService();
			searchService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "フレンド一覧取得APIのコールバック\n";
					FriendSearchService result = e.result as FriendSearchService;
					// The user id is read only when the search response is present and its status
					// is 0. Otherwise just the header line is logged.
					if (result.response.temp != null && result.response.temp.status == 0)
					{
						callBackText += "user id => " + result.response.temp.data.user.id;
					}
					
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<FriendSearch>(searchService);
		}


		/// <summary>
		/// 図鑑用API通信。
		/// </summary>
		IEnumerator BookConnection()
		{
			// 図鑑一覧
			BookListService listService = new BookListService();
			listService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "図鑑一覧取得APIのコールバック\n";
					BookListService result = e.result as BookListService;
					// Logs book_id and acquired_at for each book in the list response.
					foreach (MitamaBook data in result.response.temp.data.books)
					{
						callBackText += "book book_id => " + data.book_id + "\n";
						callBackText += "book acquired_at => " + data.acquired_at + "\n";
					}
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<BookList>(listService);
			
			// 図鑑詳細
			BookDetailService detailService = new BookDetailService();
			// The detail request is sent without setting any request field, and its callback logs
			// the returned book_id and acquired_at.
			detailService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "図鑑詳細APIのコールバック\n";
					BookDetailService result = e.result as BookDetailService;
					callBackText += "book book_id => " + result.response.temp.data.book_id + "\n";
					callBackText += "book acquired_at => " + result.response.temp.data.acquired_at + "\n";
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<MitamaBook>(detailService);
		}

		/// <summary>
		/// みたま用API通信。
		/// </summary>
		IEnumerator MitamaConnection()
		{
			// sell_ID has room for sellCount (2) ids. The list callback fills it with the first
			// two mitama ids in response order. If fewer than two mitamas come back, the unused
			// slots keep the int default 0.
			int[] sell_ID = new int[2];
			int sellCount = 2;
			int addSell = 0;
			// みたま一覧
			MitamaListService listService = new MitamaListService();
			listService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "みたま一覧取得APIのコールバック\n";
					MitamaListService result = e.result as MitamaListService;
					// The mitama list is stored in the getUserMitamas field, and the detail and
					// favorite steps below read element 0 of it. They need the list call to have
					// returned at least one mitama.
					getUserMitamas = result.response.mitamaList.data.user_mitamas;
					foreach (UserMitama data in getUserMitamas)
					{
						callBackText += "mitama id => " + data.id + "\n";
						callBackText += "book mitama.created_at => " + data.created_at + "\n";
						// addSell counts the filled slots. Once it reaches sellCount, further
						// mitamas are still logged but no longer stored for sale. For example,
						// with ids 7, 9 and 11 in the list, sell_ID becomes {7, 9}.
						if(sellCount > addSell){
							sell_ID[addSell] = data.id;
							addSell++;
						}
					}
					
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<MitamaList>(listService);
			
			// みたま詳細
			MitamaDetailService detailService = new MitamaDetailService();
			detailService.request.user_mitama_id = getUserMitamas[0].id;
			detailService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "みたま詳細APIのコールバック\n";
					MitamaDetailService result = e.result as MitamaDetailService;
					callBackText += "mitama id => " + result.response.mitamaDetail.data.user_mitama.id + "\n";
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<MitamaDetail>(detailService);
			
			// みたまお気に入り設定
			MitamaFavoliteSetService favService = new MitamaFavoliteSetService();
			// The favorite set and favorite break steps both target the same first mitama. They
			// set and then clear its favorite flag, and each logs the result field of its
			// response.
			favService.request.user_mitama_id = getUserMitamas[0].id;
			favService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "みたまお気に入り設定APIのコールバック\n";
					MitamaFavoliteSetService result = e.result as MitamaFavoliteSetService;
					callBackText += "result=" + result.response.favoriteSet.result;
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<int>(favService);
			
			// みたまお気に入り解除
			MitamaFavoliteBreakService breakService = new MitamaFavoliteBreakService();
			breakService.request.user_mitama_id = getUserMitamas[0].id;
			breakService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "みたまお気に入り解除APIのコールバック\n";
					MitamaFavoliteBreakService result = e.result as MitamaFavoliteBreakService;
					callBackText += "result=" + result.response.favoriteBreak.result;
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<int>(breakService);
			
			// みたま売却確認
			MitamaSellExecService sellService = new MitamaSellExecService();
			// The whole sell_ID array is sent as the ids for the sell step, including any 0
			// entries left unfilled.
			sellService.request.user_mitama_ids = sell_ID;
			sellService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "みたま売却確認APIのコールバック\n";
					MitamaSellExecService result = e.result as MitamaSellExecService;
					callBackText += "mitama sell price => " + result.response.sellExec.data.price;
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<MitamaSellExec>(sellService);
		}


		/// <summary>
		/// 郵便物用API通信。
		/// </summary>
		IEnumerator MailConnection()
		{
			// 郵便物一覧
			MailListService listService = new MailListService();
			listService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "郵便一覧取得APIのコールバック\n";
					MailListService result = e.result as MailListService;
					// Logs the id of every mail in the list response.
					foreach (Mail data in result.response.temp.data.mails)
					{
						callBackText += "mail id => " + data.id + "\n";
					}
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<BookList>(listService);
			
			// 郵便物受け取り
			MailReceiveService receiveService = new MailReceiveService();
			// The receive request is sent with no request field set, and its callback only logs a
			// header line.
			receiveService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "郵便物受け取りAPIのコールバック\n";
					MailReceiveService result = e.result as MailReceiveService;
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<BookList>(receiveService);
			
			// 郵便物一括受け取り
			MailReceiveAllService receiveAllService = new MailReceiveAllService();
			receiveAllService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "郵便一括受け取りAPIのコールバック\n";
					MailReceiveAllService result = e.result as MailReceiveAllService;
					// The receive-all response reports totals for magatama, coin, mitama and item,
					// and all four are logged together.
					Garberex.Connection.Model.MailReceiveAll data = result.response.mailReceiveAll.data;
					callBackText += "magatama => " + data.magatama + "\n";
					callBackText += "coin => " + data.coin + "\n";
					callBackText += "mitama => " + data.mitama + "\n";
					callBackText += "item => " + data.item;
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<BookList>(receiveAllService);
		}


		/// <summary>
		/// デバッグ用API通信。
		/// </summary>
		IEnumerator DebugConnection()
		{
			// 課金通貨加算
			DebugAcquireMagatamaService acquireMagatamaService = new DebugAcquireMagatamaService();
			// Each debug grant adds a num of 1 to its currency.
			acquireMagatamaService.request.num = 1;
			acquireMagatamaService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "デバッグ・課金通貨加算APIのコールバック\n";
					DebugAcquireMagatamaService result = e.result as DebugAcquireMagatamaService;
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<int>(acquireMagatamaService);
			
			// 非課金通貨加算
			DebugAcquireCoinService acquireCoinService = new DebugAcquireCoinService();
			acquireCoinService.request.num = 1;
			acquireCoinService.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "デバッグ・非課金通貨加算APIのコールバック\n";
					DebugAcquireCoinService result = e.result as DebugAcquireCoinService;
					NotEditor.Debug.Log(callBackText);
				};
			yield return ServerConnectionManager.Instance.Request<int>(acquireCoinService);
		}


		public void QuestAreaServiceComplete(System.Object sender, ServiceCallBackEvent e)
		{
		}

		public void QuestStageServiceComplete(System.Object sender, ServiceCallBackEvent e)
		{
			// The handler is subscribed to the stage list request in QuestConnection and logs the
			// id and name of every stage in the response.
			NotEditor.Debug.Log("クエスト／ステージ一覧APIのコールバック");
			QuestStageService result = e.result as QuestStageService;
			
			foreach (QuestStage stage in result.response.questStages.data.stages)
			{
				NotEditor.Debug.Log("stage id => " + stage.id);
				NotEditor.Debug.Log("stage name => " + stage.name);
			}
		}



		//######################################################################
		// APIテスト以下より。

		/// <summary>
		/// 端末内ログインデータのみでログイン。
		/// </summary>
		IEnumerator LonginOnlyConnection()
		{
			// Login data comes only from the saved UserData file. When it cannot be loaded, a new
			// UserData with default values is used, and the login request goes out with whatever
			// id that object holds.
			UserData user_data = PersistentData.Load<UserData>(UserData.SAVE_FILENAME);
			if (user_data == null)
			{
				// ユーザーデータが無いときはダミーの情報を入れる
				user_data = new UserData();
			}

			// ユーザーIDをSingletonに適用
			ServerConnectionManager.Instance.user_id = user_data.id;
			// ユーザートークンをSingletonに適用
			ServerConnectionManager.Instance.user_token = user_data.token;

			// ログイン
			LoginService inService = new LoginService();
			inService.request.user_id = ServerConnectionManager.Instance.user_id;
			inService.ServiceCallBack += (sender, e) =>
			{
				NotEditor.Debug.Log("ログインAPIのコールバック");
				LoginService result = e.result as LoginService;
				ServerConnectionManager.Instance.access_token = result.response.login.data.access_token;
				ServerConnectionManager.Instance.expired_at = System.DateTime.Parse(result.response.login.data.expired_at);

				// ユーザーIDを表示
				_loginText.text = "ユーザーID：" + user_data.id;

				// isLogin is set only inside the login callback. Until a login response has been
				// handled, the logout button keeps loading the scene directly.
				isLogin = true;
			};
			yield return ServerConnectionManager.Instance.Request<Login>(inService);
		}

		/// <summary>
		/// ログアウトのみのテストAPI通信。
		/// </summary>
		IEnumerator LogoutOnlyConnection()
		{
			// ログアウト
			LogoutService outService = new LogoutService();
			outService.ServiceCallBack += (sender, e) =>
			{
				NotEditor.Debug.Log("ログアウトAPIのコールバック");
				LogoutService result = e.result as LogoutService;
				// The scene change is made inside the logout callback, so it happens only after a
				// logout response has been handled.
				SceneLoader.Instance.loadScene("DownloadScene", SceneLoader.TransitType.BlackSlide);
			};
			yield return ServerConnectionManager.Instance.Request<int>(outService);
		}

		/// <summary>
		/// みたまランダム排出テストAPI通信。
		/// </summary>
		IEnumerator DebugAddRandomMitama()
		{
			// みたまランダム取得
			DebugAcquireRandomMitamaService service = new DebugAcquireRandomMitamaService();
			// Asks the server for five random mitamas in a single request.
			service.request.num = 5;	// 引きたい個数
			service.ServiceCallBack += (sender, e) =>
			{
				string callBackText = "デバッグ・みたまランダム取得\n";
				DebugAcquireRandomMitamaService result = e.result as DebugAcquireRandomMitamaService;

				NotEditor.Debug.Log(callBackText);
				// Only on result 0 are the granted ids shown, joined with commas. For example ids
				// {12, 15} become "12,15". On any other result the label keeps its previous text.
				if (result.response.temp.result == 0)
				{
					string[] data = System.Array.ConvertAll(result.response.temp.data.user_mitama_ids, value => value.ToString());

					_mitamaText.text = string.Join(",", data);
				}
			};
			yield return ServerConnectionManager.Instance.Request<DebugAcquireRandomMitamaService.DebugAddMitama>(service);
		}

		/// <summary>
		/// 合体素材付与。
		/// </summary>
		IEnumerator DebugAddUnion()
		{
			// Thirteen item ids are granted one request at a time. Each loop pass yields until its
			// request returns, so the grants never overlap.
			int[] itemIDs = new int[]
				{
					3001, 3002, 3003, 3004, 3005, 3011, 3012, 3021, 3025, 3401, 3421, 3480, 3500,
				};
			for (int i = 0; i < itemIDs.Length; i++)
			{
				// A new service and callback are created on each pass, so each request has its own
				// handler and its own item_id.
				DebugAcquireItemService service = new DebugAcquireItemService();
				service.request.item_id = itemIDs[i];
				service.request.num = 2;	// 付与する個数
				service.ServiceCallBack += (sender, e) =>
					{
						string callBackText = "デバッグ・アイテム取得\n";
						DebugAcquireItemService result = e.result as DebugAcquireItemService;
						
						NotEditor.Debug.Log(callBackText);
						if (result.response.temp.result == 0)
						{
						}
					};
				yield return ServerConnectionManager.Instance.Request<int>(service);
			}
			// The label is set after the loop finishes, whatever result the individual grants
			// returned.
			_unionText.text = "付与しました";
		}

		/// <summary>
		/// 進化素材付与。
		/// </summary>
		IEnumerator DebugAddEvolution()
		{
			// Same sequential grant as DebugAddUnion, with a different list of thirteen item ids,
			// two of each.
			int[] itemIDs = new int[]
				{
					4001, 4002, 4003, 4004, 4005, 4011, 4012, 4021, 4025, 4026, 4031, 5005, 5504
				};
			for (int i = 0; i < itemIDs.Length; i++)
			{
				DebugAcquireItemService service = new DebugAcquireItemService();
				service.request.item_id = itemIDs[i];
				service.request.num = 2;	// 付与する個数
				service.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "デバッグ・アイテム取得\n";
					DebugAcquireItemService result = e.result as DebugAcquireItemService;
					
					NotEditor.Debug.Log(callBackText);
					if (result.response.temp.result == 0)
					{
					}
				};
				yield return ServerConnectionManager.Instance.Request<int>(service);
			}
			// As with the union grant, this text appears once all requests have returned,
			// regardless of their results.
			_evolutionText.text = "付与しました";
		}

		/// <summary>
		/// データ引き継ぎメールを送信。
		/// </summary>
		IEnumerator DebugTransferEmail()
		{
			// データ引き継ぎメール送信
			DebugTransferEmailService service = new DebugTransferEmailService();
			service.ServiceCallBack += (sender, e) =>
			{
				string callBackText = "デバッグ・みたまランダム取得\n";
				DebugTransferEmailService result = e.result as DebugTransferEmailService;
				
				NotEditor.Debug.Log(callBackText);
				// The url from the email response is logged only when its result is 0.
				if (result.response.debugEmail.result == 0)
				{
					NotEditor.Debug.Log("transfer_email_confirmation_url => " + result.response.debugEmail.data.url);
				}
			};
			yield return ServerConnectionManager.Instance.Request<DebugTransferEmailService.DebugEmail>(service);
		}

		/// <summary>
		/// クエストを全クリア。
		/// </summary>
		IEnumerator DebugQuestClearAll()
		{
			DebugQuestAllClearService service = new DebugQuestAllClearService();
			service.ServiceCallBack += (sender, e) =>
				{
					string callBackText = "デバッグ・クエスト全クリア\n";
					DebugQuestAllClearService result = e.result as DebugQuestAllClearService;
					
					NotEditor.Debug.Log(callBackText);
					// A result of 0 shows the success text, and any other result shows the error
					// text, so the label always shows the outcome of the last request.
					if (result.response.debugQuestAllClear.result == 0)
					{
						_questClearAllText.text = "クエスト全クリアしました";
					}
					else
					{
						_questClearAllText.text = "API エラー";
					}
				};
			yield return ServerConnectionManager.Instance.Request<DebugQuestAllClear>(service);
		}
	}
}
