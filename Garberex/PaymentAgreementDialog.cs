/*
 * Runs a payment agreement dialog. Open wires each of the three buttons that is set to the
 * callbacks and plays the opening tween. Close plays the closing tween that also destroys the
 * dialog.
 */
using UnityEngine;

namespace Garberex
{
	using Tween;
	
	/// <summary>
	/// 課金の同意を取るためのダイアログ
	/// </summary>
	[RequireComponent(typeof(DialogAction))]
	public class PaymentAgreementDialog : MonoBehaviour
	{
		[SerializeField]
		private	UIButton	_RegulationButton;
		[SerializeField]
		private	UIButton	_SubmitButton;
		[SerializeField]
		private	UIButton	_CancelButton;

		/// 利用規約を開いた際のコールバック
		public	System.Action	OnOpenRegulation = () => {};
		/// 選択した際のコールバック。trueの場合は同意を選んだ、falseの場合同意しないを選んだ
		public	System.Action<bool>	OnSelect = ( a ) => {};

		/// ダイアログの開閉を行うtweenのキャッシュ
		private	DialogAction	_cache_dialog_action;
		/// <summary>
		/// Looked up on first use and cached; RequireComponent keeps a DialogAction on the same
		/// object.
		/// </summary>
		public	DialogAction	CacheDialogAction{ get { return	_cache_dialog_action ?? ( _cache_dialog_action = GetComponent<DialogAction>() ); } }

		public	void	Open()
		{
			if( _RegulationButton )
			{
				EventDelegate.Add( _RegulationButton.onClick, () => OnOpenRegulation() );
			}
			if( _SubmitButton )
			{
				// Submit passes true and cancel passes false; the dialog doesn't close itself, so
				// the caller calls Close.
				EventDelegate.Add( _SubmitButton.onClick, () => OnSelect( true ) );
			}
			if( _CancelButton )
			{
				EventDelegate.Add( _CancelButton.onClick, () => OnSelect( false ) );
			}

			if( CacheDialogAction )
			{
				CacheDialogAction.OpenTween();
			}
		}

		public	void	Close()
		{
			if( CacheDialogAction )
			{
				CacheDialogAction.CloseTweenWithDestroy();
			}
		}
	}
}
