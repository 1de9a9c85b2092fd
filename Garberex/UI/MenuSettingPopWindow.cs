/*
 * Shows the settings menu: currency counts, BGM, SE and push toggles, and buttons that open the
 * hero and piece customisation windows as children. Audio toggles flip the mute flags on
 * AudioManager and then refresh the on/off indicators, while the push toggle only flips a flag
 * kept in this window.
 */
using UnityEngine;
using System.Collections;
using Garberex.Audio;
using Garberex.Utility;

namespace Garberex.UI
{
	public class MenuSettingPopWindow : CommonPopWindowBase {
		[SerializeField]
		private GameObject bgmOn;
		
		[SerializeField]
		private GameObject bgmOff;
		
		[SerializeField]
		private GameObject seOn;
		
		[SerializeField]
		private GameObject seOff;
		
		[SerializeField]
		private GameObject pushOn;
		
		[SerializeField]
		private GameObject pushOff;
		
		[SerializeField]
		private UILabel freeMagatamaLbl;
		
		[SerializeField]
		private UILabel paidMagatamaLbl;
		
		[SerializeField]
		private GameObject komaCustomizePrefab;
		
		[SerializeField]
		private GameObject HeroSettingPrefab;
		
		/// <summary>
		/// Tracked only in this window and starts false, so the indicator opens in the on state.
		/// </summary>
		private bool isPushOff = false; //プッシュ通知設定状態
		
		// Use this for initialization
		void Start () {
			// Formatted with group separators, e.g. 1234567 as 1,234,567 under a culture that
			// groups with commas.
			this.freeMagatamaLbl.text = string.Format("{0:#,0}",GameDataManager.Instance.User.free_magatama);
			this.paidMagatamaLbl.text = string.Format("{0:#,0}",GameDataManager.Instance.User.paid_magatama);
			
			this.updateBgmSetting();
			this.updateSeSetting();
			this.updatePushSetting();
		}
		
		public void OnClickBGM()
		{
			AudioManager.Instance.playSE("se01_ok");
			AudioManager.Instance.isBgmMute = !AudioManager.Instance.isBgmMute;
			this.updateBgmSetting();
		}
		
		public void OnClickSE()
		{
			// No sound plays here; updateSeSetting plays the confirm sound only when SE ends up
			// unmuted, which also happens once in Start.
			AudioManager.Instance.isSeMute = !AudioManager.Instance.isSeMute;
			this.updateSeSetting();
		}
		
		//プッシュ通知設定
		public void OnClickPush()
		{
			this.isPushOff = !this.isPushOff;
			
			this.updatePushSetting();
		}
		
		//主人公設定
		public void OnClickHeroSetting()
		{
			StartCoroutine(CoOpenHeroSetting());
		}
		
		IEnumerator CoOpenHeroSetting()
		{
			// The window is instantiated as a child of this menu and shown, and the coroutine then
			// waits each frame until it reports isClosed.
			var go = Instantiate(HeroSettingPrefab) as GameObject;
			go.transform.parent = transform;
			var HeroViewPop = go.GetComponent<HeroSettingPopWindow>();
			HeroViewPop.onShow();
			
			while(!HeroViewPop.isClosed)
			{
				yield return null;
			}
		}

		//コマカスタマイズ設定
		public void OnClickKomaCustomize()
		{
			StartCoroutine(CoOpenKomaCustomize());
		}
		
		IEnumerator CoOpenKomaCustomize()
		{
			var go = Instantiate(komaCustomizePrefab) as GameObject;
			go.transform.parent = transform;
			var KomaViewPop = go.GetComponent<KomaCustomizePopWindow>();
			KomaViewPop.onShow();
			
			while(!KomaViewPop.isClosed){
				yield return null;
			}
		}
		
		
		private void updateBgmSetting()
		{
			if(AudioManager.Instance.isBgmMute)
			{
				this.bgmOn.SetActive(false);
				this.bgmOff.SetActive(true);
			}
			else
			{
				this.bgmOn.SetActive(true);
				this.bgmOff.SetActive(false);
			}
		}
		
		private void updateSeSetting()
		{
			// The indicators follow AudioManager's flag rather than a local copy, so they stay
			// correct if another screen changed it.
			if(AudioManager.Instance.isSeMute)
			{
				this.seOn.SetActive(false);
				this.seOff.SetActive(true);
			}
			else
			{
				AudioManager.Instance.playSE("se01_ok");
				this.seOn.SetActive(true);
				this.seOff.SetActive(false);
			}
		}
		
		private void updatePushSetting()
		{
			if(this.isPushOff)
			{
				this.pushOn.SetActive(false);
				this.pushOff.SetActive(true);
			}
			else
			{
				this.pushOn.SetActive(true);
				this.pushOff.SetActive(false);
			}
		}
		
		public void OnClickCloseButton()
		{
			this.onClose();
		}
	}
}
