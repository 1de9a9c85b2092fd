/*
 * Asks whether a koma should be promoted. The dialog shows the piece's current and promoted sprite
 * and name, and reports the player's choice to a callback. The dialog does not hide itself after
 * the choice; the callback's owner must handle that. isDestroyOnPopEnabled is turned off so that
 * the same instance survives a pop and can be set up again.
 */
using UnityEngine;
using Garberex.Battle.Onboard;
using Garberex.Const;
using Garberex.Audio;
using Garberex.Battle;
using Garberex.Battle.UI;
using Garberex.Utility;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Battle.UI {
	public class NariConfirmDialog : BattleDialogBase {
		
		public enum NariOption { 
			Yes,
			No,
			Cancel
		}
		
		public delegate void NariConfirmDelegate(NariOption response);

		[SerializeField] private UISprite orgKomaSprite;
		[SerializeField] private UILabel orgKomaLabel;
		[SerializeField] private UISprite nariKomaSprite;
		[SerializeField] private UILabel nariKomaLabel;

		[SerializeField] private GameObject cancelButtonObject;
		
		private NariConfirmDelegate nariConfirmCallback;

		/// <summary>
		/// Refuses to set up again while the dialog is shown. The cancel button appears only when
		/// asked for.
		/// </summary>
		public void init(Koma koma, NariConfirmDelegate callback, bool isCancelButtonEnabled = false) {
			if (isActive) {
				NotEditor.Debug.LogError("成り確認ダイアログは既に開いています");
				return;
			}
			
			cancelButtonObject.SetActive(isCancelButtonEnabled);
			
			isDestroyOnPopEnabled = false;
			
			this.nariConfirmCallback = callback;
			updateKoma(koma);
		}

		/// <summary>
		/// Both sprites take the piece's atlas. If no promoted type exists, the method logs and
		/// returns after the original side, so the promoted sprite and label keep what they showed
		/// before.
		/// </summary>
		private void updateKoma(Koma koma) { 
			KomaType org = koma.info.koma_type;
			if (orgKomaSprite.atlas != koma.komaSprite.atlas) { 
				orgKomaSprite.atlas = koma.komaSprite.atlas;
			}
			if (nariKomaSprite.atlas != koma.komaSprite.atlas) { 
				nariKomaSprite.atlas = koma.komaSprite.atlas;
			}
			orgKomaSprite.spriteName = BattleUtil.MakeKomaImageName(org, true);
			orgKomaLabel.text = ConstKoma.KomaType2KanjiNameDic[org];
			
			KomaType nari;
			if (!ConstKoma.KomaNariDic.TryGetValue(org, out nari)) { 
				NotEditor.Debug.LogError("成れないようです: " + org);
				return;
			}
			nariKomaSprite.spriteName = BattleUtil.MakeKomaImageName(nari, true);
			nariKomaLabel.text = ConstKoma.KomaType2KanjiNameDic[nari];
			
		}
		
		/// <summary>
		/// The button is identified by its GameObject name. Any name other than YesButton or
		/// CancelButton counts as No.
		/// </summary>
		public void onClikcHandler() {
			string name = UIButton.current.name;
			
			NotEditor.Debug.Log("ボタン名: " + name);
			
			AudioManager.Instance.playSE("se02_ok2", 0f);
			
			NariOption res = NariOption.No;
			
			if (name == "YesButton") { 
				res = NariOption.Yes;
				NotEditor.Debug.Log("成り選択");
			} else if (name == "CancelButton") { 
				res = NariOption.Cancel;
				NotEditor.Debug.Log("成りキャンセル");
			} else { 
				NotEditor.Debug.Log("成らず選択");
			}
			
			if (nariConfirmCallback != null) {
				nariConfirmCallback(res);
			}
		}
	}
	
}
