using UnityEngine;
using Garberex.Connection.Model.Common;
using Garberex.Scene.Expendition.Common;
using Garberex.Utility;
using Garberex.Tween;
using Garberex.Connection.Model;
using Garberex.Const;

namespace Garberex.Scene.Expendition.Dialog
{
	/// <summary>
	/// Reports that a patrol was finished early; the OK button always reports true and closing is
	/// left to the caller.
	/// </summary>
	[RequireComponent( typeof( DialogAction ) )]
	/// <summary>
	/// パトロール詳細ダイアログ.
	/// </summary>
	public class PatrolCompImmedDoneDialog : MonoBehaviour
	{
		[SerializeField]
		UIButton _OkButton;

		private DialogAction _cache_dialog_action;
		public DialogAction CacheDialogAction
		{
			get
			{
				return this._cache_dialog_action
					?? ( this._cache_dialog_action = GetComponent<DialogAction>() );
			}
		}

		public System.Action<bool> OnSelect = ( bool a ) => {};

		// Use this for initialization
		void Start()
		{
			if ( this._OkButton )
			{
				EventDelegate.Add( this._OkButton.onClick, () => {
					this.OnSelect.Invoke( true );
				} );
			}
		}

		/// <summary>
		/// Open the specified parent and expenditionData.
		/// </summary>
		public void Open( BasePanel parent )
		{
			if ( this.CacheDialogAction )
			{
				this.CacheDialogAction.OpenTween();
			}
		}

		/// <summary>
		/// Close this instance.
		/// </summary>
		public void Close()
		{
			if ( this.CacheDialogAction )
			{
				this.CacheDialogAction.CloseTweenWithDestroy();
			}
		}

		// Update is called once per frame
		void Update()
		{

		}
	}
}
