/*
 * Option button for the sort dialog that stands for either a sort key or an order, both set in the
 * inspector. It shows its selected state by revealing a mask sprite and disabling its UIButton.
 */
using UnityEngine;

namespace Garberex.Scene.MitamaLab.Sort
{
	public class SortDialogButton : MonoBehaviour
	{
		private enum FunctionType
		{
			Sort,
			OrderBy
		}
		
		#region inspector
		
		[SerializeField]
		private FunctionType _btnType;
		public NewMitamaItemGridSort.OrderBy _orderByType;
		public NewMitamaItemGridSort.SortType _sortType;
		[SerializeField]
		private UIButton _sortButton;
		[SerializeField]
		private UISprite _selectMask;
		#endregion

		public void SetSortButtonState( bool isSelect=false )
		{
			_selectMask.gameObject.SetActive(isSelect);
			_sortButton.isEnabled = !isSelect;
		}
		

	}
}
