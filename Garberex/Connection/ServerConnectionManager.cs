/*
 * Sends server API calls described by ServiceBase objects and handles their replies, and stays
 * alive across scene loads. Request starts CoRequest, which signs the call through
 * CreateAuthHeaders and then sends either a GET query built from the request object's public int
 * and string fields or a JSON POST body, and waits for the reply. When a parsed reply's result
 * code passes, the reply is stored on the service and its callback runs. Parse failures, other
 * codes and transport errors open a dialog that ends in a retry or a return to TitleScene.
 * showConnection and hideConnection keep a counted loading mask up while any masked request is
 * open.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Text;
using System.Reflection;

using Garberex.Utility;
using Garberex.UI;
using Garberex.Scene;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Connection{
	public class ServerConnectionManager : Garberex.Utility.SingletonMonoBehaviourAuto<ServerConnectionManager>
	{
		/// <summary>
		/// Rebuilt by CreateAuthHeaders at the start of every CoRequest and shared by all requests.
		/// CoRequest copies it into its own header dictionary before its first yield, so a request
		/// started later cannot change headers that are already built.
		/// </summary>
		private Dictionary<string, string> authHeaders = new Dictionary<string, string>();
		
		[SerializeField]
		private GameObject _LoadingMaskPrefab;

		[SerializeField]
		private GameObject _connectionDialogPrefab;


		/// <summary>
		/// user_id and user_token go into the signed string for LOGIN and USER calls, and user_id
		/// is also sent as the User-id header.
		/// </summary>
		public int user_id = 0;
		public string user_token;
		/// <summary>
		/// For USER calls access_token is both part of the signed string and the secret passed to
		/// createAuthKey.
		/// </summary>
		public string access_token;
		public DateTime expired_at = new DateTime();

		/// <summary>
		/// Count of masked requests in flight. The mask is shown when the count leaves zero and is
		/// hidden after it returns to zero.
		/// </summary>
		private int _connection_number = 0;
		private GameObject _connection_mask = null;
		/// <summary>
		/// Pending stopConnectionMask coroutine, kept so that a showConnection in the same frame
		/// can cancel the hide.
		/// </summary>
		private Coroutine _connection_mask_hide = null;
		
		/// <summary>
		/// Tracks the one dialog CoRequest may have open. While it is set, any other failing
		/// request skips both its dialog and its callback and just ends.
		/// </summary>
		private GameObject _connectionDialog = null;

		public override void Awake()
		{
			base.Awake();
			// Keeps the manager, and the dialogs parented to it, alive when a dialog handler loads
			// TitleScene, so the coroutine waiting on that dialog can run to its end.
			DontDestroyOnLoad(this.gameObject);
		}

		/// <summary>
		/// Returns the running coroutine so a caller can yield on it; it finishes after the
		/// callback or after the error handling, including any retry. T must be the payload type
		/// that the service's responseData setter casts to, because a mismatch leaves that field
		/// null.
		/// </summary>
		public UnityEngine.Coroutine Request<T>(ServiceBase service)
		{
			return StartCoroutine(CoRequest<T>(service));
		}

		IEnumerator CoRequest<T>(ServiceBase service) 
		{
			//リクエスト 発射 ---------------------------------------------------
			string requestUrl = Const.ConstConfig.API_SERVER_BASE_URL + service.url;
			
			// Must run before either header dictionary is built, because both copy the authHeaders
			// it fills. The timestamp it signs is taken now, not when the reply arrives.
			CreateAuthHeaders(service.authType);
			
			WWW www = null;
			if (ServiceType.GET == service.type)
			{
				if (service.requestData != null)
				{
					string delimiter = "?";
					// Adds each public int or string field as name=value, starting with ? and
					// joining with &. For example, a BookDetailService request with book_id 5
					// yields /api/book/detail?book_id=5. Properties and fields of other types are
					// skipped, and reflection does not promise field order.
					foreach (MemberInfo member in service.requestData.GetType().GetMembers())
					{
						if (member.MemberType == MemberTypes.Field )
						{
							FieldInfo fieldInfo = service.requestData.GetType().GetField(member.Name);
							if( fieldInfo.FieldType == typeof(int) || fieldInfo.FieldType == typeof(string)) 
								
							{
								object val = fieldInfo.GetValue(service.requestData);
								// Convert.ToString turns a null string field into an empty value,
								// so the field is still sent as name=.
								requestUrl += delimiter + member.Name + "=" + Convert.ToString(val);
								delimiter = "&";
							}
						}
					}
				}
				NotEditor.Debug.Log("URL : (GET) => " + requestUrl);

				Dictionary<string, string> headers = new Dictionary<string, string>();
				headers["Cookie"] = "session_id=";
				if(authHeaders != null)
				{
					foreach (KeyValuePair<string, string> pair in authHeaders)
					{
						// Auth headers are written after Cookie and replace any entry that has the
						// same key.
						headers[Convert.ToString(pair.Key)] =  Convert.ToString(pair.Value);
					}
				}

				string debugHeaderNames = "headers =>\n";
				foreach (KeyValuePair<string, string> pair in headers)
				{
					// Values of keys ending in -auth (App-auth, Login-auth and User-auth) are
					// logged as ***; the other headers are logged as sent.
					debugHeaderNames += "[" +pair.Key.ToString() + "]" + (pair.Key.EndsWith("-auth") ? "***" : pair.Value.ToString()) + "\n";
				}
				NotEditor.Debug.Log(debugHeaderNames);
				www = new WWW(requestUrl, null, headers);

			}
			else
			{
				NotEditor.Debug.Log("URL : (POST) => " + requestUrl);
				
				string postJson = string.Empty;
				
				if(service.requestData != null)
				{
					
					// Null fields are left out of the body, while 0 and empty strings are kept;
					// for example, a DebugAcquireCoinService request gives {"num":0}.
					postJson = JsonConvert.SerializeObject(service.requestData, 
														   Formatting.None,
														   new JsonSerializerSettings { 
															NullValueHandling = NullValueHandling.Ignore
														});
				}
				// Encoded as UTF-8, so non-ASCII characters in the JSON are kept intact.
				var postData = System.Text.Encoding.UTF8.GetBytes(postJson.ToCharArray());
				NotEditor.Debug.Log("Request => " + postJson);
				
				Dictionary<string, string> headers = new Dictionary<string, string>();
				headers["Cookie"] = "session_id=";
				headers["Content-Type"] = "application/x-www-form-urlencoded";
				if(authHeaders != null)
				{
					foreach (KeyValuePair<string, string> pair in authHeaders)
					{
						headers[Convert.ToString(pair.Key)] =  Convert.ToString(pair.Value);
					}
				}

				string debugHeaderNames = "headers =>\n";
				foreach (KeyValuePair<string, string> pair in headers)
				{
					debugHeaderNames += "[" +pair.Key.ToString() + "]" + (pair.Key.EndsWith("-auth") ? "***" : pair.Value.ToString()) + "\n";
				}
				NotEditor.Debug.Log(debugHeaderNames);
				
				www = new WWW(requestUrl, postData, headers);
			}
			
			// The mask goes up only after the WWW exists, and the matching hideConnection at the
			// end runs after each branch, including after a retry or a TitleScene load.
			if (service != null && service.isShowMask) { showConnection (); }
			
			yield return www;
			
			//レスポンス取得 ---------------------------------------------------
			if (string.IsNullOrEmpty(www.error))
			{
				NotEditor.Debug.Log("respons => " + www.text);
				
				// Kept as the fallback when parsing throws, so the 1001 branch has an object to
				// fill.
				ResponseCommon<T> respons = new ResponseCommon<T>();
				try
				{
					respons = JsonConvert.DeserializeObject<ResponseCommon<T>>(www.text, new JsonSerializerSettings { 
						NullValueHandling = NullValueHandling.Ignore
					});
				}
				catch(Exception e)
				{
					NotEditor.Debug.LogWarning("Json Ecxeption : " + e.Message);
					NotEditor.Debug.LogWarning("Json Data => " + www.text);
					respons.result = 1001; //Jsonパースエラー
					respons.message = e.Message;
				}
				
				NotEditor.Debug.Log("respons stat => " + respons.status);
				
				//正常時はコールバックを実行
				if (respons.result <= 79 ||
					respons.result == 98 ||
					respons.result == 99) 
				{
					// Reached when result is at most 79, or exactly 98 or 99: 0 and 98 come here,
					// while 80 goes to the alert dialog. responseData is set before the callback
					// so that handlers can read it from the service.
					service.responseData = respons;
					service.OnServiceCallBack(new ServiceCallBackEvent(service));
				}
				else if (respons.result == 1001)
				{
					// On a parse failure the raw reply text is first sent to the client log
					// endpoint, and a dialog with a fixed error code is shown afterwards.
					var service_log = new DebugClientLogService();
					service_log.request.tag = "api.response.json_parse_error";
					service_log.request.body = www.text;
					service_log.ServiceCallBack += (object sender, ServiceCallBackEvent e) => {
						var service1 = e.result as DebugClientLogService;
					};
					// Waits for the log request to finish, including its own error handling,
					// before the dialog below can open.
					yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<DebugClientLogService.DebugClientLog>(service_log);

					if (null == _connectionDialog)
					{
						// ダイアログを表示
						_connectionDialog = Instantiate(_connectionDialogPrefab) as GameObject;
						_connectionDialog.transform.parent = this.transform;
						ConnectionCommonDialog connectionDialog = _connectionDialog.GetComponent<ConnectionCommonDialog>();

						//memo: jsonが取得できなかった時の特殊処理
						string erroMsg = string.Format("エラーコード：{0}\n{1}", "100-107", "データ取得に失敗しました");

						// ダイアログにも設定
						connectionDialog.SetConnectionDialog(ConnectionCommonDialog.ButtonType.OK, erroMsg, 0);
						// ダイアログ表示
						connectionDialog.onShow();
						// OKボタンクリック
						EventDelegate.Add(connectionDialog.okButton.onClick, () => {
							connectionDialog.onClose();
							// OK closes the dialog and loads TitleScene; the wait loop below then
							// sees isClosed and ends.
							Garberex.Utility.SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("TitleScene", SceneLoader.TransitType.BlackSlide);
						});
						// ダイアログが閉じるのを待つ
						while (!connectionDialog.isClosed)
						{
							yield return null;
						}
						// ダイアログ消去
						_connectionDialog = null;
					}
				}
				else
				{
					if (null == _connectionDialog)
					{
						// ダイアログを表示
						_connectionDialog = Instantiate(_connectionDialogPrefab) as GameObject;
						_connectionDialog.transform.parent = this.transform;
						ConnectionCommonDialog connectionDialog = _connectionDialog.GetComponent<ConnectionCommonDialog>();

						// Unlike the parse-failure case, the code and message come from the
						// server's alert, and result is also passed to the dialog.
						string erroMsg = string.Format("エラーコード：{0}\n{1}", respons.alert.code, respons.alert.message);

						// ダイアログにも設定
						connectionDialog.SetConnectionDialog(ConnectionCommonDialog.ButtonType.OK, erroMsg, respons.result);
						// ダイアログ表示
						connectionDialog.onShow();
						// OKボタンクリック
						EventDelegate.Add(connectionDialog.okButton.onClick, () => {
							connectionDialog.onClose();
							Garberex.Utility.SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("TitleScene", SceneLoader.TransitType.BlackSlide);
						});
						// ダイアログが閉じるのを待つ
						while (!connectionDialog.isClosed)
						{
							yield return null;
						}
						// ダイアログ消去
						_connectionDialog = null;

						yield return new WaitForSeconds(0.5f);
					}
				}
			}
			else
			{
				NotEditor.Debug.LogWarning(www.error);
				if (null == _connectionDialog)
				{
					// ダイアログを表示
					_connectionDialog = Instantiate(_connectionDialogPrefab) as GameObject;
					_connectionDialog.transform.parent = this.transform;
					ConnectionCommonDialog connectionDialog = _connectionDialog.GetComponent<ConnectionCommonDialog>();
					// ダイアログにも設定
					connectionDialog.SetConnectionDialog(ConnectionCommonDialog.ButtonType.YESNO, string.Empty, 0);
					// ダイアログ表示
					connectionDialog.onShow();
					// はい／いいえボタンクリック
					bool isRetry = false;
					
					// Only Yes sets isRetry; No just closes the dialog, which leads to the
					// TitleScene load below.
					EventDelegate.Add(connectionDialog.yesButton.onClick, () => {
						isRetry = true;
						connectionDialog.yesButton.enabled = false;
						connectionDialog.onClose();
					});
					EventDelegate.Add(connectionDialog.noButton.onClick, () => {
						connectionDialog.noButton.enabled = false;
						connectionDialog.onClose();
					});
					// ダイアログが閉じるのを待つ
					while (!connectionDialog.isClosed)
					{
						yield return null;
					}

					// ダイアログ消去
					_connectionDialog = null;
					// Waits half a second after the dialog closes, before the retry or the scene
					// load.
					yield return new WaitForSeconds(0.5f);

					// タイトルでは強制的にfalseにする
					if (SceneLoader.Instance.currentSceneName == "TitleScene")
					{
						isRetry = false;
					}

					if (isRetry)
					{
						// Runs the whole request again with the same service, so the headers are
						// re-signed with a new timestamp. The outer mask count stays raised until
						// this call returns.
						yield return StartCoroutine(CoRequest<T>(service));
					}
					else 
					{ 
						Garberex.Utility.SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("TitleScene", SceneLoader.TransitType.BlackSlide); 
						yield return new WaitForSeconds(0.5f);
					}
				}
			}
			
			
			if (service != null && service.isShowMask) { hideConnection (); }
		}

		/// <summary>
		/// Shows a server alert for a response the caller already holds, then returns to TitleScene
		/// on OK. It neither checks nor sets _connectionDialog, so it can open on top of another
		/// dialog.
		/// </summary>
		public IEnumerator showErrorDialog<T>(ResponseCommon<T> respons)
		{
			if (null == respons || null == respons.alert)
			{
				NotEditor.Debug.LogWarning("respons.alert が null です");
				yield break;
			}

			GameObject connectionDialogObject = Instantiate(_connectionDialogPrefab) as GameObject;
			connectionDialogObject.transform.parent = this.transform;
			ConnectionCommonDialog connectionDialog = connectionDialogObject.GetComponent<ConnectionCommonDialog>();

			string erroMsg = string.Format("エラーコード：{0}\n{1}", respons.alert.code, respons.alert.message);
			
			// ダイアログにも設定
			connectionDialog.SetConnectionDialog(ConnectionCommonDialog.ButtonType.OK, erroMsg, respons.result);
			// ダイアログ表示
			connectionDialog.onShow();
			// OKボタンクリック
			EventDelegate.Add(connectionDialog.okButton.onClick, () => { 
				connectionDialog.onClose(); 
				Garberex.Utility.SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("TitleScene", SceneLoader.TransitType.BlackSlide);
			});
			// ダイアログが閉じるのを待つ
			while (!connectionDialog.isClosed)
			{
				yield return null;
			}

			connectionDialogObject = null;
			yield return new WaitForSeconds(0.5f);

		}

		/// <summary>
		/// Auth-Header生成
		/// </summary>
		void CreateAuthHeaders(AuthType type)
		{
			// １）必須情報を取得する
			var nowTimeStamp = DateTime.Now;
			// Fourteen digits from year to second, in local time. The same string is signed and
			// sent as the timestamp header, so the two always agree.
			string nowTimeStampString	= nowTimeStamp.ToString("yyyyMMddHHmmss");
			string authString = string.Empty;
			string appAuthToken = string.Empty;
			// Each type picks what is signed and with which secret. APP signs the app token and
			// timestamp with app_secret. LOGIN puts user_id and user_token in front. USER also
			// adds access_token and signs with access_token instead of app_secret.
			if (AuthType.APP == type) // APIアクセス用認証ヘッダ
			{
				authString += AuthUtility.appAuthToken();
				authString += "&timestamp=" + nowTimeStampString;
				appAuthToken = AuthUtility.app_secret;
			}
			else if (AuthType.LOGIN == type) // ログイン認証用認証ヘッダ
			{
				authString += "user_id=" + SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_id;
				authString += "&user_token=" + SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token;
				authString += "&" + AuthUtility.appAuthToken();
				authString += "&timestamp=" + nowTimeStampString;
				appAuthToken = AuthUtility.app_secret;
			}
			else if (AuthType.USER == type) // ユーザー認証用認証ヘッダ
			{
				authString += "user_id=" + SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_id;
				authString += "&user_token=" + SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token;
				authString += "&access_token=" + SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.access_token;
				authString += "&" + AuthUtility.appAuthToken();
				authString += "&timestamp=" + nowTimeStampString;
				appAuthToken = SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.access_token;
			}
			
			// 3)authキー文字列を生成
			string authKey = AuthUtility.createAuthKey(authString, appAuthToken);
			

			// Clearing first drops the previous call's headers. A type matching none of the three
			// branches leaves authHeaders empty, so the request carries only Cookie, plus
			// Content-Type for POST.
			authHeaders.Clear();
			if( AuthType.APP == type) { // APIアクセス用認証ヘッダ
				authHeaders.Add("App-auth", authKey);
				authHeaders.Add("timestamp", nowTimeStampString);
			}else if (AuthType.LOGIN == type) { // ログイン認証用認証ヘッダ
				authHeaders.Add("User-id", SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_id.ToString());
				authHeaders.Add("Login-auth", authKey);
				authHeaders.Add("App-version", NativeEnvironment.GetVersionName());
				authHeaders.Add("timestamp", nowTimeStampString);
			}else if (AuthType.USER == type) { // ユーザー認証用認証ヘッダ
				authHeaders.Add("User-id", SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_id.ToString());
				authHeaders.Add("User-auth", authKey);
				authHeaders.Add("timestamp", nowTimeStampString);
			}else {}
		}

		/// <summary>
		/// 通信ブロッカー表示
		/// </summary>
		public void showConnection()
		{
			// Only the first of overlapping requests touches the mask. The mask object is created
			// once and reused, and Unity's == treats a destroyed mask as null, so a destroyed mask
			// is rebuilt.
			if (_connection_number == 0){
				if (null == _connection_mask) {
					_connection_mask = Instantiate(_LoadingMaskPrefab) as GameObject;
				}

				// During a scene load the mask is kept hidden. It stays hidden for later requests
				// that overlap this one, since only the count leaving zero sets its state.
				if(SingletonMonoBehaviour<SceneLoader>.Instance != null && SingletonMonoBehaviour<SceneLoader>.Instance.isLoading)
				{
					NotEditor.Debug.Log("シーンロード中なのでコネクションマスクは表示しません");
					_connection_mask.SetActive(false);
				}
				else
				{
					_connection_mask.SetActive(true);
				}
			}

			// Cancels a hide that was scheduled when the count last reached zero; for example, a
			// hide followed by a show in the same frame keeps the mask visible.
			if (_connection_mask_hide != null){
				StopCoroutine(_connection_mask_hide);
				this._connection_mask_hide = null;
			}

			this._connection_number++;
			NotEditor.Debug.Assert(0 <= _connection_number);
		}

		/// <summary>
		/// 通信ブロッカー非表示
		/// </summary>
		public void hideConnection()
		{
			// Each call must pair with an earlier showConnection; an extra call drives the count
			// below zero and trips the assert.
			this._connection_number--;
			NotEditor.Debug.Assert(0 <= _connection_number);

			if (_connection_number == 0){
				// The mask is turned off at the end of the frame rather than now, which gives a
				// following showConnection the chance to cancel the hide.
				this._connection_mask_hide = StartCoroutine(stopConnectionMask());
			}

		}

		private IEnumerator stopConnectionMask(){
			yield return new WaitForEndOfFrame();

			// The Unity object check also skips a mask that has already been destroyed.
			if( _connection_mask) { _connection_mask.SetActive(false); }

			this._connection_mask_hide = null;
		}
	}
}
