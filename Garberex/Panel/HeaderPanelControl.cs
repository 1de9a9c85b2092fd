/*
 * Shows the player's header bar: main-party character icon, title badge and name, user name, and
 * magatama and koban counts. OnEnable must run first, because it looks up the child widgets by
 * object name and caches them in the private fields that the display methods later write into.
 * SetUserParameters then copies values from a User record into the backing fields, waiting for the
 * icon to load before it does so. It then calls UpdateUserDisplay, which pushes those fields into
 * the labels. The magatama add button is enabled only when the user's released_feature is at least
 * 1, and its click opens the shop scene.
 */
using Garberex.Connection.Model.Common;
using System.Collections;
using System.Collections.Generic;
using Garberex.Utility;
using Garberex.Scene;

using UnityEngine;

namespace Garberex.Panel
{
	/// <summary>
	/// The public properties only read and write their backing fields; a changed value appears on
	/// screen only after UpdateUserDisplay is called.
	/// </summary>
	public class HeaderPanelControl : MonoBehaviour
	{
		/// <summary>
		/// ユーザーキャラID
		/// </summary>
		private int _userCharaID = 1;

		private Achievement _achievement;
		/// <summary>
		/// 称号情報
		/// </summary>
		public Achievement achievement {
			get { return _achievement; }
			set { _achievement = value; }
		}

		/// <summary>
		/// ユーザーキャラID
		/// </summary>
		public int userCharaID {
			get { return _userCharaID; }
			set { _userCharaID = value; }
		}

		private string _userName;
		/// <summary>
		/// ユーザー名
		/// </summary>
		public string userName {
			get { return _userName; }
			set { _userName = value; }
		}

		private int _magatama;
		/// <summary>
		/// マガタマ数
		/// </summary>
		public int magatama {
			get { return _magatama; }
			set { _magatama = value; }
		}

		private int _koban;
		/// <summary>
		/// 小判数
		/// </summary>
		public int koban {
			get { return _koban; }
			set { _koban = value; }
		}

		private int _recoverTime;
		/// <summary>
		/// スタミナ回復残り時間
		/// </summary>
		public int recoverTime {
			get { return _recoverTime; } 
			set { _recoverTime = value; }
		}

		private int _energy;
		/// <summary>
		/// 現在のエネルギー
		/// </summary>
		public int energy {
			get { return _energy; }
			set { _energy = value; }
		}

		/// <summary>
		/// MAXエネルギー
		/// </summary>
		private int _maxEnergy;
		public int maxEnergy {
			get { return _maxEnergy; }
			set { _maxEnergy = value; }
		}

		private UITexture charaImage;			//!< キャラアイコン
		private UISprite badgeImage;			//!< バッジアイコン
		private UILabel achievement_Label;		//!< タイトルラベル
		private UILabel userName_Label;			//!< ユーザーネームラベル
		private UILabel magatama_Label;			//!< マガタマラベル
		private UILabel koban_label;			//!< コバンラベル

		private int currentEnergy;					//!< 現在の回復済みスタミナ
		private int currentRecoverTime;				//!< 現在の回復残り時間

		private float updateTimer = 0.0f;			//!< タイマー更新

		private void OnEnable()
		{
			// Passing true includes inactive children, so labels under hidden objects are still
			// found. The texture and sprite searches below omit it and see only active children.
			UILabel[] labelList = gameObject.GetComponentsInChildren<UILabel>(true);
			foreach (UILabel label in labelList)
			{
				// If several children share a name, the last one found is kept; a missing name
				// leaves its field null.
				switch (label.gameObject.name)
				{
				case "Achievement":		achievement_Label = label;	break;
				case "UserName":		userName_Label = label;		break;
				case "Magatama":		magatama_Label = label;		break;
				case "Koban":			koban_label = label;		break;
				}
			}

			UITexture[] textureList = gameObject.GetComponentsInChildren<UITexture>();
			foreach (UITexture texture in textureList)
			{
				if (texture.gameObject.name == "CharaImage")
				{
					charaImage = texture;
				}
			}

			UISprite[] spriteList = gameObject.GetComponentsInChildren<UISprite>();
			foreach(UISprite sprite in spriteList)
			{
				if (sprite.gameObject.name == "BadgeIcon")
				{
					badgeImage = sprite;
				}
			}

			User user = GameDataManager.Instance.User;
			UIButton[] objButton = gameObject.GetComponentsInChildren<UIButton>();
			foreach (UIButton btn in objButton)
			{
				if (btn.name == "MagatamaAddButton")
				{
					// A released_feature of 0 disables the button and shows its disabled state,
					// while 1 or more makes it clickable.
					btn.enabled = (user.released_feature >= 1);
					btn.state = (user.released_feature >= 1) 
						? UIButtonColor.State.Normal 
						: UIButtonColor.State.Disabled;
				}
			}
		}

		private void Start()
		{
		}

		private void Update()
		{
		}

		/// <summary>
		/// ユーザーパラメータを更新する
		/// </summary>
		public void SetUserParameters()
		{
			// Starts the coroutine with the user currently held by GameDataManager.
			StartCoroutine(SetUserParameters(GameDataManager.Instance.User));
		}

		/// <summary>
		/// ユーザーパラメータを更新する
		/// </summary>
		/// <param name="userData">ユーザーデータ</param>
		public IEnumerator SetUserParameters(User userData)
		{
			// Expects at least one party; the first party's character is the fallback when no
			// party is flagged as main.
			_userCharaID = GameDataManager.Instance.Parties[0].character.character_id;
			foreach (Party party in GameDataManager.Instance.Parties)
			{
				if (party.is_main)
				{
					Debug.Log(string.Format("メインパーティ：キャラ => {0}",party.character.character_id));

					// Only the first main party counts, because the loop breaks here.
					_userCharaID = party.character.character_id;

					break;
				}
			}

			// キャラクターアイコン取得
			if(charaImage)
			{
				// The ID is padded to two digits after a "10" prefix, so character 5 gives "1005"
				// and character 12 gives "1012".
				string charaID = string.Format("10{0:D2}", _userCharaID);

				AssetBundleLoadAssetOperation charaIconRequest = AssetBundleManager.LoadAssetAsync("charactor/icon.unity3d", charaID, typeof(Texture2D));

				// A null request leaves the icon unchanged, but the parameters below are still
				// applied.
				if (charaIconRequest != null)
				{
					// The coroutine waits here until the asset has loaded, so the labels are
					// refreshed only after the icon is ready.
					yield return StartCoroutine(charaIconRequest);

					Texture2D charaIconTexture = charaIconRequest.GetAsset<Texture2D>();

					charaImage.mainTexture = charaIconTexture;

					charaImage.width = 144;
					charaImage.height = 144;
				}
			}

			// ユーザーパラメータ設定
			this._achievement = userData.achievement;
			// Energy and recover time are copied into both the public backing fields and the
			// current fields.
			this._userName = userData.name;
			this._magatama = userData.Magatama;
			this._koban = userData.coin;
			this._recoverTime = userData.recover_time;
			this.currentRecoverTime = userData.recover_time;
			this._energy = userData.energy;
			this.currentEnergy = userData.energy;
			this._maxEnergy = userData.max_energy;

			// ラベルの表示内容を更新する
			this.UpdateUserDisplay();

			// 魔玉ボタン表示設定
			UIButton[] objButton = gameObject.GetComponentsInChildren<UIButton>();
			foreach (UIButton button in objButton)
			{
				if (button.name == "MagatamaAddButton")
				{
					button.enabled = (userData.released_feature >= 1);
					button.state = (userData.released_feature >= 1) 
						? UIButtonColor.State.Normal 
						: UIButtonColor.State.Disabled;
				}
			}
		}

		/// <summary>
		/// ユーザー情報を表示する
		/// </summary>
		public void UpdateUserDisplay()
		{
			/// 称号
			if (_achievement != null)
			{
				// A null achievement leaves the title label and badge as they were.
				this.setAchievement();
			}

			// ユーザーネーム
			userName_Label.text = _userName;

			// マガタマ
			magatama_Label.text = string.Format("{0:#,0}",_magatama);

			// コバン
			koban_label.text = string.Format("{0:#,0}",_koban);
		}

		/// <summary>
		/// 称号を設定
		/// </summary>
		private void setAchievement()
		{
			string badgeName = string.Empty;
			string displayName = string.Empty;

			// Rarities 1 to 5 each select a badge sprite and wrap the name in an NGUI color tag
			// ended by "[-]". Rarities 4 and 5 share the same color.
			switch (achievement.rarity)
			{
			case 1:
				{
					badgeName = "badge_blue";
					displayName = string.Format("[49B3FFFF]{0}[-]", achievement.name);
				}
				break;

			case 2:
				{
					badgeName = "badge_bronze";
					displayName = string.Format("[F1E6B4FF]{0}[-]", achievement.name);
				}
				break;

			case 3:
				{
					badgeName = "badge_silver";
					displayName = string.Format("[8770FFFF]{0}[-]", achievement.name);
				}
				break;

			case 4:
				{
					badgeName = "badge_gold";
					displayName = string.Format("[FFE410FF]{0}[-]", achievement.name);
				}
				break;

			case 5:
				{
					badgeName = "badge_rainbow";
					displayName = string.Format("[FFE410FF]{0}[-]", achievement.name);
				}
				break;
			default:
				// Any other rarity returns before touching the label or badge, so they keep their
				// earlier content.
				return;
			}

			if (achievement_Label)
			{
				achievement_Label.text = displayName;
			}

			if (badgeImage)
			{
				badgeImage.spriteName = badgeName;
				// MakePixelPerfect resizes the sprite to its native size, and the scale then
				// halves it.
				badgeImage.MakePixelPerfect();
				badgeImage.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			}
		}

		/// <summary>
		/// 魔玉購入ボタンがクリックされた時
		/// </summary>
		public void OnClickMagatamaAddButton()
		{
			// Does nothing when no SceneLoader instance exists.
			if (SceneLoader.Instance)
			{
				ShopScene.SceneParam sceneParam = new ShopScene.SceneParam();
				sceneParam.openMitamaShop = true;
				SceneLoader.Instance.loadScene("ShopScene", sceneParam, SceneLoader.TransitType.BlackFade);
			}
		}
	}
}
