/*
 * Sort picker popup that shows one of four option groups for the item category being viewed. When
 * an option button is pressed, it turns the button's name into a MitamaItemGridSort.SortType,
 * looks up the matching sprite name and passes both to OnSelect.
 */
using UnityEngine;

namespace Garberex.Scene.MitamaLab.Sort
{
	/// <summary>
	/// ソート選択ダイアログ.
	/// </summary>
	public class MitamaItemSotrSelectDialog : UI.CommonPopWindowBase
	{
		/// <summary>
		/// Defaults to an empty lambda, so it can be invoked without a null check.
		/// </summary>
		public System.Action<MitamaItemGridSort.SortType,string> OnSelect = (a,b)=>{};

		/// <summary>
		/// 表示アイテム種別
		/// </summary>
		public enum ItemSortType
		{
			NONE,
			UNION,
			EVOL,
			BOOK_UNION,
			BOOK_EVOL
		}
		
		#region inspector
		
		[SerializeField]
		private GameObject _unionSort;
		[SerializeField]
		private GameObject _evolSort;
		[SerializeField]
		private GameObject _bookUnionSort;
		[SerializeField]
		private GameObject _bookEvolSort;
		
		#endregion

		#region privates

		// 連打防止用のフラグ
		private bool	isClicked;
		
		#endregion
		
		#region public methods
		
		//アイテム項目ごとに選択項目を変えるために使用
		public void OpenItemDialogType(MitamaItemSotrSelectDialog.ItemSortType type = MitamaItemSotrSelectDialog.ItemSortType.NONE)
		{
			// Only switches on the matching group; NONE leaves every group as it is, and nothing
			// here hides a group that is already shown.
			switch(type)
			{
			case MitamaItemSotrSelectDialog.ItemSortType.NONE:
				break;
			case MitamaItemSotrSelectDialog.ItemSortType.UNION:
				NGUITools.SetActive(_unionSort, true);
				break;
			case MitamaItemSotrSelectDialog.ItemSortType.EVOL:
				NGUITools.SetActive(_evolSort, true);
				break;
			case MitamaItemSotrSelectDialog.ItemSortType.BOOK_UNION:
				NGUITools.SetActive(_bookUnionSort, true);
				break;
			case MitamaItemSotrSelectDialog.ItemSortType.BOOK_EVOL:
				NGUITools.SetActive(_bookEvolSort, true);
				break;
			}
		}
		
		public void OnSelectSort(UnityEngine.Object target)
		{
			if(target == null)
			{
				return;
			}
			
			if(isClicked)
			{
				return;
			}
			
			// Set before the name check, so after the first press every later press is ignored,
			// even if that first press returned early.
			isClicked = true;
			// A button named "Button-Level" yields "Level"; the remainder must exactly match a
			// SortType member, otherwise Enum.Parse throws.
			string txt = target.name.Replace("Button-",string.Empty);
			
			if(string.IsNullOrEmpty(txt))
			{
				return;
			}
			
			var enumType = (MitamaItemGridSort.SortType)System.Enum.Parse(typeof(MitamaItemGridSort.SortType),txt);
			var spriteName = MitamaItemGridSort.GetSortTypeToSpriteName( enumType );
			
			Utility.NotEditor.Debug.Log(spriteName);
			
			this.OnSelect(enumType,spriteName);
		}

		public void OnDialogClose()
		{
			onClose();
		}
		
		#endregion
	}
}
