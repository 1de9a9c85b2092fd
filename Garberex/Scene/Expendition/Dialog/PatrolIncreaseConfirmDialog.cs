/*
 * Asks whether to pay magatama for the increase described by an ExpenditionIncreaseMaxInfo. Open
 * keeps that info and shows the current magatama against the amount left after magatama_price,
 * then calls OpenTween. No and Yes, wired in Start, report false or true through OnSelect. Close
 * calls CloseTweenWithDestroy on the DialogAction.
 */
using UnityEngine;
using Garberex.Connection.Model.Common;
using Garberex.Scene.Expendition.Common;
using Garberex.Utility;
using Garberex.Tween;
using Garberex.Connection.Model;
using Garberex.Const;

namespace Garberex.Scene.Expendition.Dialog
{
	[RequireComponent( typeof( DialogAction ) )]
	/// <summary>
	/// パトロール詳細ダイアログ.
	/// </summary>
	public class PatrolIncreaseConfirmDialog : MonoBehaviour
	{
		[SerializeField]
		UIButton _NoButton;
		[SerializeField]
		UIButton _YesButton;
		[SerializeField]
		UILabel _MagatamaNumLabel;

		private DialogAction _cache_dialog_action;
		public DialogAction CacheDialogAction
		{
			get
			{
				return this._cache_dialog_action
					?? ( this._cache_dialog_action = GetComponent<DialogAction>() );
			}
		}
		Connection.Model.ExpenditionIncreaseMaxInfo _expendition_data;
		public Connection.Model.ExpenditionIncreaseMaxInfo ExpenditionData{ get{ return this._expendition_data; } }

		/// <summary>
		/// The default empty handler lets the buttons call Invoke before a listener is set.
		/// </summary>
		public System.Action<bool> OnSelect = ( bool a ) => {};

		// Use this for initialization
		void Start()
		{
			if ( this._NoButton )
			{
				EventDelegate.Add( this._NoButton.onClick, () => {
					this.OnSelect.Invoke( false );
				} );
			}
			if ( this._YesButton )
			{
				EventDelegate.Add( this._YesButton.onClick, () => {
					this.OnSelect.Invoke( true );
				} );
			}
		}

		/// <summary>
		/// Open the specified parent and expenditionData.
		/// </summary>
		public void Open( BasePanel parent, Connection.Model.ExpenditionIncreaseMaxInfo expenditionIncreaseData )
		{
			this._expendition_data = expenditionIncreaseData;

			if ( this._MagatamaNumLabel )
			{
				// The balance comes from the GameDataManager singleton and is read once for each
				// call to Open.
				int owned_num = SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama;
				int remain_num = owned_num - this.ExpenditionData.magatama_price;
				// D prints plain integers without separators: owning 1500 with a price of 300
				// shows 1500個 → 1200個.
				this._MagatamaNumLabel.text = string.Format( "{0:D}個 → {1:D}個", owned_num, remain_num );
			}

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
