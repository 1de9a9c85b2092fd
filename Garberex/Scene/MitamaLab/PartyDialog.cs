/*
 * Confirmation pop-up that shows one of three detail widgets and closes through the base window's
 * onClose.
 */
using UnityEngine;
using Garberex.Connection.Model.Common;
using Garberex.UI;
using Garberex.Utility;

namespace Garberex.Scene.MitamaLab
{
	public class PartyDialog : CommonPopWindowBase
	{
		[SerializeField] private UIWidget _detailType_1;
		[SerializeField] private UIWidget _detailType_2;
		[SerializeField] private UIWidget _detailType_3;
		public UIButton _yesButton;
		public UIButton _noButton;

		/// <summary>
		/// Values other than 1 to 3 show nothing, and widgets shown by an earlier call are not
		/// hidden again.
		/// </summary>
		public void SetPartyDialog(int typeNo)
		{
			switch(typeNo)
			{
			case 1: 
				NGUITools.SetActive(_detailType_1.gameObject, true);
				break;
			case 2: 
				NGUITools.SetActive(_detailType_2.gameObject, true);
				break;
			case 3: 
				NGUITools.SetActive(_detailType_3.gameObject, true);
				break;
			}
		}

		public void OnClickCloseButton()
		{
			onClose();
		}
	}
}
