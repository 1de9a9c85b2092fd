/*
 * Plays battle background music through the audio manager and shows the chosen name on a debug
 * label. Debug buttons step through a fixed list of tracks in either direction, wrapping at both
 * ends.
 */
using Garberex.Audio;
using Garberex.Utility;
using Garberex.Utility.NotEditor;
using UnityEngine;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle
{
	public class BattleBgmManager : SingletonMonoBehaviour<BattleBgmManager>
	{
		#region デバッグ用
		[SerializeField]
		private UIPanel debugBgmPanel;
		[SerializeField]
		private UILabel debugBgmLabel;
		private int debugBgmIndex;

		private string[] debugBgmList = new string[]
		{
			"bgm11_area1_battle1",
			"bgm12_area1_battle2",
			"bgm13_area2_battle1",
			"bgm14_area2_battle2",
			"bgm15_area3_battle1",
			"bgm17_area4_battle1",
			"bgm18_area4_battle2",
			"bgm19_area5_battle1",
			"bgm20_area5_battle2",
			"bgm21_area6_battle1",
			"bgm22_area6_battle2",
			"bgm23_boss_normal1",
			"bgm24_boss_special1",
		};
		#endregion

		public void play(string bgmFilename)
		{
			AudioManager audioManager = SingletonMonoBehaviour<AudioManager>.Instance;
			audioManager.playBGM(bgmFilename);
			// The label is written on every play, so it has to be assigned even outside debug use.
			debugBgmLabel.text = bgmFilename;
		}

		public void onBgmClick()
		{
			string buttonName = UIButton.current.name;

			Debug.Log(buttonName);

			if (buttonName == "ButtonForward")
			{
				debugBgmIndex += 1;
			}
			else
			{
				debugBgmIndex -= 1;
				// Adding the length before the modulo keeps the index non-negative: stepping back
				// from 0 with 13 entries gives -1 + 13 = 12, the last track.
				debugBgmIndex += debugBgmList.Length;
			}

			debugBgmIndex %= debugBgmList.Length;

			play(debugBgmList[debugBgmIndex]);
		}
	}

}
