/*
 * Popup that shows the outcome of a union as before-and-after values for one mitama. The caller
 * sets successType, then calls SetUnionResult with the mitama before and after. That call fills
 * the image, name, success sprite, level, the four stats, experience, the second skill and
 * proficiency. The OK button closes the popup through the base popup's onClose.
 */
using DG.Tweening;
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Helper;
using Garberex.UI;
using Garberex.Utility;
using UnityEngine;

namespace Garberex.Scene.MitamaLab
{
	/// <summary>
	/// 成否結果ダイアログ.
	/// </summary>
	public class UnionResultDialog : UI.CommonPopWindowBase
	{
		#region inspector
		
		/// <summary>
		/// ミタマの顔画像
		/// </summary>
		[SerializeField]
		private UITexture	_mitamaImage;
		/// <summary>
		/// ミタマの名前
		/// </summary>
		[SerializeField]
		private UILabel		_mitamaName;
		/// <summary>
		/// 成否
		/// </summary>
		[SerializeField]
		private UISprite	_success;
		/// <summary>
		/// 進化前のLv
		/// </summary>
		[SerializeField]
		private UILabel		_beforeLv;
		/// <summary>
		/// 進化後のLv
		/// </summary>
		[SerializeField]
		private UILabel		_afterLv;
		/// <summary>
		/// 進化前のHP
		/// </summary>
		[SerializeField]
		private UILabel		_beforeHp;
		/// <summary>
		/// 進化後のHP
		/// </summary>
		[SerializeField]
		private UILabel		_afterHp;
		/// <summary>
		/// 進化前のATK
		/// </summary>
		[SerializeField]
		private UILabel		_beforeAtk;
		/// <summary>
		/// 進化後のATK
		/// </summary>
		[SerializeField]
		private UILabel		_afterAtk;
		/// <summary>
		/// 進化前のDEF
		/// </summary>
		[SerializeField]
		private UILabel		_beforeDef;
		/// <summary>
		/// 進化後のDEF
		/// </summary>
		[SerializeField]
		private UILabel		_afterDef;
		/// <summary>
		/// 進化前のSPD
		/// </summary>
		[SerializeField]
		private UILabel		_beforeSpd;
		/// <summary>
		/// 進化後のSPD
		/// </summary>
		[SerializeField]
		private UILabel		_afterSpd;
		/// <summary>
		/// 次のレベルまでの経験値
		/// </summary>
		[SerializeField]
		private UILabel		_nextExp;
		/// <summary>
		/// 次のレベルまでの経験値(ゲージ)
		/// </summary>
		[SerializeField]
		private UIProgressBar _nextExpBar;
		/// <summary>
		/// 進化前のスキル
		/// </summary>
		[SerializeField]
		private UILabel		_beforeSkill;
		/// <summary>
		/// 進化後のスキル
		/// </summary>
		[SerializeField]
		private UILabel		_afterSkill;
		/// <summary>
		/// ミタマのスキル熟練度
		/// </summary>
		[SerializeField]
		private UIProgressBar	_proficiency;
		/// <summary>
		/// OKボタン
		/// </summary>
		public UIButton		_buttonYes;
		
		#endregion
		
		/// <summary>
		/// Its enum member name is used directly as the sprite name, so each member needs a sprite
		/// with exactly that name.
		/// </summary>
		public ConstMitamaLab.UnionSuccess	successType;
		/// <summary>
		/// リザルトのセット
		/// </summary>
		public void SetUnionResult( UserMitama before, UserMitama after )
		{
			if (SingletonMonoBehaviour<Textures.TextureManager>.Instance)
			{
				// The icon and name come only from after; before supplies just the compared level,
				// stats and skill.
				this._mitamaImage.mainTexture = SingletonMonoBehaviour<Textures.TextureManager>.Instance.getItmeIconTexture(after.mitama.asset_id);
			}
			this._mitamaName.text = after.mitama.name;
			// Read at call time, so successType must be assigned before SetUnionResult is called.
			this._success.spriteName = this.successType.ToString();
			
			this._beforeLv.text  = TextHelper.createMitamaLevelString(before.level);
			this._afterLv.text  = TextHelper.createMitamaLevelString(after.level);
			
			this._beforeHp.text  = before.status.hp.ToString();
			this._afterHp.text   = after.status.hp.ToString();
			
			this._beforeAtk.text = before.status.attack.ToString();
			this._afterAtk.text  = after.status.attack.ToString();
			
			this._beforeDef.text = before.status.defense.ToString();
			this._afterDef.text  = after.status.defense.ToString();
			
			this._beforeSpd.text = before.status.speed.ToString();
			this._afterSpd.text  = after.status.speed.ToString();
			
			// Shows after.exp with thousands separators, so 12345 becomes "12,345"; the trailing 0
			// in the pattern makes a value of zero show as "0" rather than an empty string.
			this._nextExp.text = string.Format("{0:#,0}",after.exp);
			// Scales the percent field to the 0–1 range the progress bar expects; for example, 45
			// becomes 0.45.
			this._nextExpBar.value = after.next_level_exp_percent/100f;

            // A missing second skill is shown as "-" instead of a name, for both before and after.
            if (before.skill2 != null)
            {
				this._beforeSkill.text = before.skill2.name;
            }
            else
            {
				this._beforeSkill.text = "-";
            }

            if (after.skill2 != null)
            {
				this._afterSkill.text  = after.skill2.name;
            }
            else
            {
				this._afterSkill.text = "-";
            }
			
			// Uses the same scaling from 0–100 to 0–1 as the experience bar.
			this._proficiency.value = after.proficiency_percent/100f;
		}
		
		/// <summary>
		/// OKボタンクリック時に実行されるメソッド
		/// </summary>
		public void OnClickCloseButton()
		{
			onClose();
		}
	}
}
