/*
 * Holds the player's home, user and party data as a singleton that persists across scenes. refresh
 * fills it from a HomeService response, and the Update and set methods patch it afterwards. It
 * also caches the info used for the box-capacity check, and saves and loads the koma_style setting
 * to a local file through PersistentData. Readers such as getMainPartyCharacterID rely on refresh
 * or UpdateParties having run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;


namespace Garberex.Utility
{
	//GameDataManagerUtility
	public class GameDataManager : SingletonMonoBehaviourAuto<GameDataManager>
	{
		
		// コールバック関数のdelegate宣言
		public delegate void onComplete (Home _response);
		
		//ホーム情報
		Home home = new Home();
		
		//ユーザー情報
		User user = new User();
		
		//パーティ情報
		Party[] parties;

		MitamaIncreaseMaxInfo _mitamaIncreaseMaxInfo;

		private const string KOMA_STYLE_SAVE_FILE_NAME = "komaStyle.dat";

		//Getter
		public Home Home {
			get {
				return this.home;
			}
		}

		public User User {
			get {
				return this.user;
			}
		}

		public Party[] Parties {
			get {
				return this.parties;
			}
		}

		public UserSetting UserSetting{ get; set; }


		public MitamaIncreaseMaxInfo mitamaIncreaseMaxInfo {
			get {
				return this._mitamaIncreaseMaxInfo;
			}
		}
		
		public override void Awake ()
		{
			base.Awake ();
			DontDestroyOnLoad (gameObject);
		}

		
		//ホーム情報取得
		public IEnumerator refresh (onComplete _callback)
		{
		
			HomeService service = new HomeService ();
		
			// The handler runs once the request completes. If the sender is not a HomeService it
			// returns without storing data or calling _callback.
			service.ServiceCallBack += delegate(object _sender, ServiceCallBackEvent e) {
				
				HomeService serverFail = _sender as HomeService;
				
				if (serverFail == null) {
					return;
				}
				
				this.home = serverFail.response.home.data;
				this.user = serverFail.response.home.data.user;
				this.parties = serverFail.response.home.data.parties;
		
				if (_callback != null) {
					_callback (this.home);
				}
		
			};
		
			// Without a connection manager instance the coroutine ends with no request, so
			// _callback is never called.
			if (ServerConnectionManager.Instance) {
				yield return ServerConnectionManager.Instance.Request<Home> (service);
			}
		}
		
		public void UpdateUser (User updateUser)
		{
			this.user = updateUser;
		}
		
		public void UpdateParties (Party[] updatePartys)
		{
			this.parties = null;
			this.parties = updatePartys;
		}
		
		public void setMagatama (int free_num/*無料勾玉の数*/, int paid_num/*有料勾玉の数*/)
		{
			this.user.free_magatama =  free_num;
			this.user.paid_magatama = paid_num;
		}

		public void setCoin(int coin_num)
		{
			this.user.coin = coin_num;
		}


		/// <summary>
		/// メインパーティのキャラIDを取得
		/// </summary>
		/// <returns>メインパーティのキャラID</returns>
		public int getMainPartyCharacterID ()
		{
			// Falls back to the first party when none is flagged is_main. Throws if Parties is
			// null or empty, and it is null before any refresh or UpdateParties.
			int mainCharacterID = SingletonMonoBehaviourAuto<GameDataManager>.Instance.Parties [0].character.character_id;
			foreach (Party tempParty in SingletonMonoBehaviourAuto<GameDataManager>.Instance.Parties) {
				if (tempParty.is_main) {
					mainCharacterID = tempParty.character.character_id;
					break;
				}
			}
			return mainCharacterID;
		}


		#region 3rd.

		/// <summary>
		/// 所持上限の判定に必要な情報を更新
		/// </summary>
		/// <param name="updateInfo"></param>
		public void UpdateMitamaIncreaseMaxInfo (MitamaIncreaseMaxInfo updateInfo)
		{
			_mitamaIncreaseMaxInfo = null;
			_mitamaIncreaseMaxInfo = updateInfo;
		}

		/// <summary>
		/// 所持数が上限に達しているか
		/// </summary>
		/// <returns></returns>
		public bool CheckNeedIncreaseMax ()
		{
			if (_mitamaIncreaseMaxInfo != null && user != null) {
				Debug.Log ("現在所持数 => " + _mitamaIncreaseMaxInfo.current_mitama_count);
				Debug.Log ("所持上限 => " + user.max_mitama_box);

				// Reaching the limit counts as full: holding 200 with max_mitama_box 200 returns
				// true. Without cached info or a user the answer is false.
				if (_mitamaIncreaseMaxInfo.current_mitama_count >= user.max_mitama_box) {
					return true;
				}
			}

			return false;
		}

		#endregion




		#region 6.1th

		public void saveKomaStyle ()
		{
			// Writes the whole UserSetting object, not only koma_style.
			PersistentData.Save<UserSetting> (UserSetting, KOMA_STYLE_SAVE_FILE_NAME);
		}

		public void loadKomaStyle ()
		{
			// UserSetting is never assigned in this class, so it must be set before this call. A
			// null load result resets koma_style to 2.
			UserSetting us = PersistentData.Load<UserSetting> (KOMA_STYLE_SAVE_FILE_NAME);
			if (us == null) {
				UserSetting.koma_style = 2;
			} else {
				UserSetting.koma_style = us.koma_style;
			}

		}

		#endregion
	};
}
