/*
 * Runs a guild chat screen. Start marks the scene ready, shows the top panel, picks a random
 * "player" name and connects a ChatManager with "MyGuild" and that name; Update pumps the manager
 * each frame and OnDestroy disconnects it. AddNewLine lays chat lines out top to bottom in the
 * scroll view, adding a name header whenever the speaker changes and a balloon sized to the
 * measured text, with the player's lines on the right and everyone else's on the left. The other
 * handlers open named panels through togglePanels or step back through the scene history.
 */
using System;
using System.Collections.Generic;
using Garberex.Audio;
using Garberex.Connection;
using Garberex.UI;
using Garberex.Utility;
using UnityEngine;

namespace Garberex.Scene
{
	public class GuildScene : SceneRoot<GuildScene>
	{
		[SerializeField]
		private UIScrollView scrollView;

		[SerializeField]
		private GameObject guildTopPanel;

		[SerializeField]
		private GameObject prefabPlayerFukidasi;

		[SerializeField]
		private GameObject prefabGuestFukidasi;

		[SerializeField]
		private GameObject prefabPlayerInfo;

		[SerializeField]
		private GameObject prefabGuestInfo;

		[SerializeField]
		private GuildTitleConfigPanel titleConfigPanel;

		public List<string> DefaultTitleList = new List<string>()
		{
			"Unity",
			"aaa",
			"bbb"
		};

		/// <summary>
		/// Speaker of the previous line; a header is added only when the next speaker differs, so
		/// consecutive lines from one user share one header.
		/// </summary>
		private string currentUser = string.Empty;

		/// <summary>
		/// Vertical position of the next element in scroll-view space; it starts at 0 and only
		/// decreases as lines are added.
		/// </summary>
		private int linePos;

		private string userName;

		private ChatManager chatManager;

		private int currentTitleType;

		private const int textarea_margin = 20;

		private const int textarea_margin_x = 30;

		private const int daytime_margin = 24;

		private const int line_margin = 10;

		private const int player_margin = 20;

		public int CurrentTitleType
		{
			get
			{
				return this.currentTitleType;
			}
			set
			{
				this.currentTitleType = value;
			}
		}

		public GuildScene()
		{
		}

		public void AddNewLine(string user, string text)
		{
			if (text == string.Empty)
			{
				return;
			}
			// A line counts as the player's only when its user equals the random name made in
			// Start.
			bool isPlayer = user.Equals(this.userName);
			if (user != this.currentUser)
			{
				this.currentUser = user;
				GameObject infoObject = null;
				if (isPlayer)
				{
					infoObject = UnityEngine.Object.Instantiate(this.prefabPlayerInfo) as GameObject;
				}
				else
				{
					infoObject = UnityEngine.Object.Instantiate(this.prefabGuestInfo) as GameObject;
				}
				if (infoObject != null)
				{
					// The gap between speakers is added only once something has been placed, so
					// the very first header sits at 0.
					if (this.linePos < 0)
					{
						this.linePos = this.linePos - player_margin;
					}
					Vector3 infoPosition = (!isPlayer ? new Vector3(-205f, this.linePos, 0f) : new Vector3(125f, this.linePos, 0f));
					infoObject.transform.parent = this.scrollView.transform;
					infoObject.transform.localPosition = infoPosition;
					infoObject.transform.localScale = new Vector3(1f, 1f, 1f);
					var infoLabels = infoObject.GetComponentsInChildren<UILabel>();
					foreach (var infoLabel in infoLabels)
					{
						if (infoLabel.name == "PlayerName")
						{
							infoLabel.text = user;
						}
					}
					// Header height: the first player line puts its header at (125, 0) and moves
					// linePos to -42.
					this.linePos = this.linePos - 42;
				}
			}
			GameObject balloon = null;
			if (isPlayer)
			{
				balloon = UnityEngine.Object.Instantiate(this.prefabPlayerFukidasi) as GameObject;
			}
			else
			{
				balloon = UnityEngine.Object.Instantiate(this.prefabGuestFukidasi) as GameObject;
			}
			if (balloon != null)
			{
				balloon.transform.parent = this.scrollView.transform;
				balloon.transform.localScale = new Vector3(1f, 1f, 1f);
				DateTime now = DateTime.Now;
				UILabel[] balloonLabels = balloon.GetComponentsInChildren<UILabel>();
				UILabel textLabel = null;
				for (int j = 0; j < balloonLabels.Length; j++)
				{
					UILabel balloonLabel = balloonLabels[j];
					if (balloonLabel.name == "Text")
					{
						balloonLabel.text = text;
						textLabel = balloonLabel;
					}
					else if (balloonLabel.name == "DateTime")
					{
						// Stamps the time of display with a four-digit year and zero-padded
						// two-digit month, day, hour, minute and second.
						balloonLabel.text = string.Format("{0,4:0000}/{1,2:00}/{2,2:00} {3,2:00}:{4,2:00}:{5,2:00}", new object[] { now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second });
					}
				}
				UISprite balloonSprite = balloon.GetComponent<UISprite>();
				// Loads this label's font settings into NGUIText so CalculatePrintedSize measures
				// the text as the label will print it; the balloon prefab needs a child label
				// named "Text" for this.
				textLabel.UpdateNGUIText();
				var printedSize = NGUIText.CalculatePrintedSize(text);
				// Example: a printed size of 200 by 30 gives a 230 by 50 balloon; a player balloon
				// is centred at x 425 - 115 = 310 so its right edge stays at 425, while a guest
				// balloon's left edge stays at -455.
				float width = printedSize.x + textarea_margin_x;
				balloonSprite.SetRect(0f, 0f, width, printedSize.y + textarea_margin);
				Vector3 balloonPosition = (!isPlayer ? new Vector3(-455f + width / 2f, this.linePos, 0f) : new Vector3(425f - width / 2f, this.linePos, 0f));
				balloon.transform.localPosition = balloonPosition;
				this.scrollView.ResetPosition();
				// Moves down by text height plus balloon, time and line margins: 30 + 20 + 24 + 10
				// = 84, so -42 becomes -126; a following guest header first subtracts 20 more and
				// sits at -146.
				this.linePos = this.linePos - ((int)printedSize.y + textarea_margin + daytime_margin + line_margin);
			}
		}

		public override void didAppear()
		{
		}

		public void OnApplicationQuit()
		{
		}

		public void OnButtonDown()
		{
			// Sends the text of the first UIInput under the "InputControl" object, then clears the
			// field and selects it again so typing can continue.
			UIInput component = GameObject.Find("InputControl").GetComponentInChildren<UIInput>();
			if (component != null && this.chatManager != null)
			{
				this.chatManager.SendMessage(component.value);
			}
			component.value = string.Empty;
			component.isSelected = true;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			if (this.chatManager != null)
			{
				this.chatManager.Disconnect();
				this.chatManager = null;
			}
		}

		public void onClickCloseButton()
		{
			this.historyBack();
		}

		public void onClickTitleButton(int type)
		{
			this.currentTitleType = type;
			// Logs the chosen label, then closes the title panel by stepping back in the history.
			Debug.Log("curr Type:" + this.titleConfigPanel.buttonLabel[type]);
			this.onClickCloseButton();
		}

		public void onLongPressFriendSelectPanel()
		{
			string str = "QuestFriendDetailPanel";
			this.togglePanels(str, false);
		}

		public void onLongPressPartySelectPanel()
		{
			string str = "QuestPartyDetailPanel";
			this.togglePanels(str, false);
		}

		public void OnDecideDismissButton()
		{
			this.historyPop();
			string str = "NotifyDismissPanel";
			this.togglePanels(str, false);
		}

		public void OnDismissButton()
		{
			string str = "ConfirmDismissPanel";
			this.togglePanels(str, false);
		}

		public void OnExitButton()
		{
			// On the top panel, exit clears the history and leaves for QuestTopScene; on any other
			// panel it steps back one entry.
			if (this.guildTopPanel.activeSelf)
			{
				this.clearHistory();
				if (SingletonMonoBehaviour<SceneLoader>.Instance)
				{
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("QuestTopScene", SceneLoader.TransitType.BlackSlide);
				}
			}
			else
			{
				this.historyBack();
			}
		}

		public void OnFreeTalkAttentionButton()
		{
			string str = "FreeTalkAttentionPanel";
			this.togglePanels(str, false);
		}

		public void OnFreeTalkButton()
		{
			string str = "FreeTalkPanel";
			this.togglePanels(str, false);
		}

		private void OnGUI()
		{
		}

		public void OnMemberListButton()
		{
			string str = "MemberListPanel";
			this.togglePanels(str, false);
		}

		public void OnTitleConfigButton()
		{
			string str = "TitleConfigPanel";
			this.togglePanels(str, false);
		}

		private void Start()
		{
			isReady = true;
			string str = "GuildTopPanel";
			this.togglePanels(str, false);
			this.scrollView.ResetPosition();
			// The integer overload of Random.Range excludes its upper bound, so names run from
			// "player0" to "player2147483646".
			this.userName = string.Concat("player", UnityEngine.Random.Range(0, int.MaxValue));
			this.chatManager = new ChatManager();
			this.chatManager.Connect("MyGuild", this.userName);
		}

		private void Update()
		{
			if (this.chatManager != null)
			{
				this.chatManager.Update();
			}
		}

		public override void willAppear()
		{
			// Starts this scene's background track each time the scene is about to appear.
			SingletonMonoBehaviour<AudioManager>.Instance.playBGM("bgm11_area1_battle1");
		}
	}
}
