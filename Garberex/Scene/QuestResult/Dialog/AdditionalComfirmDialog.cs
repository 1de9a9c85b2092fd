/*
 * Confirmation dialog for spending a cost paid in Magatama. Open fills the title with the cost and
 * the info with the user's current Magatama, enables Submit only when the user can afford the
 * cost, and plays the DialogAction open tween. Either button reports the choice through OnSelect
 * (true for submit, false for cancel), and Close hands the closing to DialogAction.
 */
using UnityEngine;
using DG.Tweening;
using Garberex.Utility;
using Garberex.Tween;

namespace Garberex.Scene.QuestResult.Dialog
{
	[RequireComponent( typeof( Garberex.Tween.DialogAction ) )]
	public class AdditionalComfirmDialog : UnityEngine.MonoBehaviour
	{
		#region Fileds(UnityEditor)

		[SerializeField] UILabel _TitleLabel;
		[SerializeField] UILabel _InfoLabel;
		[SerializeField] UIButton _SubmitButton;
		[SerializeField] UIButton _CancelButton;
		#endregion

		/// <summary>
		/// Starts as an empty delegate, so the button handlers can invoke it before anyone
		/// subscribes.
		/// </summary>
		public System.Action<bool> OnSelect = ( a )=>{ };

		private Garberex.Tween.DialogAction _cache_dialog_action;
		public Garberex.Tween.DialogAction CacheDialogAction { get { return this._cache_dialog_action ?? ( this._cache_dialog_action = this.GetComponent<Garberex.Tween.DialogAction>() ); } }

		private void Start()
		{
			if( _SubmitButton ) {
				EventDelegate.Add( _SubmitButton.onClick, () =>
				{
					OnSelect( true );
				} );
			}
			if( _CancelButton ) {
				EventDelegate.Add( _CancelButton.onClick, () =>
				{
					OnSelect( false );
				} );
			}
		}

		public void Open( int cost )
		{
			if( _TitleLabel ) {
				// The label's own text is the format template; with cost 5, a {0} in it becomes 5.
				_TitleLabel.text = string.Format( _TitleLabel.text, cost );
			}
			if( _InfoLabel ) {
				_InfoLabel.text = string.Format( _InfoLabel.text, SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama );
			}
			if( _SubmitButton ) {
				// Example: cost 5 with 3 Magatama disables Submit; with 5 or more it is enabled.
				_SubmitButton.isEnabled = cost <= SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama;
			}
			if( this.CacheDialogAction ) {
				this.CacheDialogAction.OpenTween();
			}
		}

		public void Close()
		{
			if( this.CacheDialogAction ) {
				this.CacheDialogAction.CloseTweenWithDestroy();
			}
		}
	}
}
