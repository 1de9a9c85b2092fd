/*
 * Sort picker with one SortDialogButton per sort key plus an ascending and a descending button. A
 * press is identified by the button object's name. Order buttons update their highlight and raise
 * OnOrderBy. Key buttons are parsed into a NewMitamaItemGridSort.SortType, highlighted, and passed
 * to OnSelect with the key's sprite name. SettingSort and SettingOrderBy can also be called
 * directly to show a state without raising either event.
 */
using UnityEngine;

namespace Garberex.Scene.MitamaLab.Sort
{
	/// <summary>
	/// ソート選択ダイアログ.
	/// </summary>
	public class NewMitamaItemSotrSelectDialog : UI.CommonPopWindowBase
	{
		/// <summary>
		/// Both callbacks default to empty lambdas, so they can be invoked without null checks.
		/// </summary>
		public System.Action<NewMitamaItemGridSort.SortType,string> OnSelect = (a,b)=>{};
		public System.Action<NewMitamaItemGridSort.OrderBy> OnOrderBy = (a)=>{};

		#region inspector
		
		[SerializeField]
		private SortDialogButton _atkButton;
		[SerializeField]
		private SortDialogButton _agiButton;
		[SerializeField]
		private SortDialogButton _defButton;
		[SerializeField]
		private SortDialogButton _hpButton;
		[SerializeField]
		private SortDialogButton _rankButton;
		[SerializeField]
		private SortDialogButton _sinButton;
		[SerializeField]
		private SortDialogButton _taiButton;
		[SerializeField]
		private SortDialogButton _giButton;
		[SerializeField]
		private SortDialogButton _levelButton;
		[SerializeField]
		private SortDialogButton _acquireButton;
		[SerializeField]
		private SortDialogButton _proficiencyButton;
		[SerializeField]
		private SortDialogButton _bookButton;
		
		[SerializeField]
		private SortDialogButton _upperButton;
		[SerializeField]
		private SortDialogButton _lowerButton;
		
		#endregion
		
		#region public methods
		
		public void SettingOrderBy( NewMitamaItemGridSort.OrderBy order )
		{
			// Each button is marked selected only if its inspector-set _orderByType equals order,
			// and is restored otherwise.
			_upperButton.SetSortButtonState( _upperButton._orderByType==order  ? true : false );
			_lowerButton.SetSortButtonState( _lowerButton._orderByType==order  ? true : false );
		}
		
		public void SettingSort( NewMitamaItemGridSort.SortType sort )
		{
			// Each key button is compared against its own inspector-set _sortType; a key that no
			// button carries leaves all twelve unselected.
			_atkButton.SetSortButtonState( _atkButton._sortType==sort  ? true : false );
			_agiButton.SetSortButtonState( _agiButton._sortType==sort  ? true : false );
			_defButton.SetSortButtonState( _defButton._sortType==sort  ? true : false );
			_hpButton.SetSortButtonState( _hpButton._sortType==sort  ? true : false );
			_rankButton.SetSortButtonState( _rankButton._sortType==sort  ? true : false );
			_sinButton.SetSortButtonState( _sinButton._sortType==sort  ? true : false );
			_taiButton.SetSortButtonState( _taiButton._sortType==sort  ? true : false );
			_giButton.SetSortButtonState( _giButton._sortType==sort  ? true : false );
			_levelButton.SetSortButtonState( _levelButton._sortType==sort  ? true : false );
			_acquireButton.SetSortButtonState( _acquireButton._sortType==sort  ? true : false );
			_proficiencyButton.SetSortButtonState( _proficiencyButton._sortType==sort  ? true : false );
			_bookButton.SetSortButtonState( _bookButton._sortType==sort  ? true : false );
		}
		
		public void OnSelectSort(UnityEngine.Object target)
		{
			if(target == null)
			{
				return;
			}
			
			// "Button-Upper" gives "Upper". The two order names are checked before parsing because
			// they are not SortType members.
			string txt = target.name.Replace("Button-",string.Empty);
			
			if(string.IsNullOrEmpty(txt))
			{
				return;
			}
			
			if(txt=="Upper")
			{
				SettingOrderBy(NewMitamaItemGridSort.OrderBy.Upper );
				this.OnOrderBy( NewMitamaItemGridSort.OrderBy.Upper );
			}
			else if(txt=="Lower")
			{
				SettingOrderBy(NewMitamaItemGridSort.OrderBy.Lower );
				this.OnOrderBy( NewMitamaItemGridSort.OrderBy.Lower );
			}
			else
			{
				// Any other name must equal a SortType member, otherwise Enum.Parse throws.
				// SettingSort then disables the pressed button, so it cannot be pressed again
				// until another key is chosen.
				var enumType = (NewMitamaItemGridSort.SortType)System.Enum.Parse(typeof(NewMitamaItemGridSort.SortType),txt);
				SettingSort( enumType );
				var spriteName = NewMitamaItemGridSort.GetSortTypeToSpriteName( enumType );
				
				Utility.NotEditor.Debug.Log(spriteName);
				
				this.OnSelect(enumType,spriteName);
			}
		}
		
		public void OnDialogClose()
		{
			onClose();
		}
		
		#endregion
	}
}
