/*
 * Shows a shop item's name, description, price, icon and currency sprite in a popup, then plays
 * the open tween of the DialogAction on the same object. The buy and close buttons report the
 * choice through OnSelect, and Close plays the closing tween that destroys the popup. Any
 * unassigned widget is skipped.
 */
#undef UNITY_ANDROID
#undef UNITY_IPHONE


using UnityEngine;
using System;

using Garberex.Tween;
using Garberex.Connection;
using Garberex.Connection.Model;


namespace Garberex.Scene {
	[RequireComponent(typeof(DialogAction))]
	public class ShopItemDetailPop : MonoBehaviour {

		//-------------

		[SerializeField]
		UILabel _NameLabel;

		[SerializeField]
		UILabel _DetaiLabel;

		[SerializeField]
		UILabel _PriceLabel;

		[SerializeField]
		UITexture _ItemIcon;

		[SerializeField]
		UISprite _KobanIcon;

		[SerializeField]
		UIButton _BuyButton;

		[SerializeField]
		UIButton _CloseButton;

		//-------------
		public Action<Boolean> OnSelect = (select) => {};

		//-----------
		DialogAction _cache_dialog_action;
		public DialogAction CacheDialogAction {
			get {
				return _cache_dialog_action ?? (_cache_dialog_action = GetComponent<DialogAction> ());
			}
		}

		void Start()
		{
			// Buy reports true and close reports false; OnSelect starts as a no-op, so clicks do
			// nothing until a caller subscribes.
			if(_BuyButton)
			{
				EventDelegate.Add(_BuyButton.onClick, () =>{
					OnSelect(true);
				});
			}

			if(_CloseButton)
			{
				EventDelegate.Add(_CloseButton.onClick, () =>{
					OnSelect(false);
				});
			}
		}
		public void Open(ShopCommonCommodity _item)
		{
			if (_NameLabel) {
				_NameLabel.text = _item.name;
			}
			
			if (_DetaiLabel) {
				_DetaiLabel.text = _item.description;
			}
			
			if (_PriceLabel) {
				// A positive coin price wins; otherwise the magatama price is shown. The label's
				// current text is the format pattern, so "{0}" with price_coin 50 becomes "50".
				if( _item.price_coin > 0){
					_PriceLabel.text = string.Format(_PriceLabel.text, _item.price_coin);
				}else{
					_PriceLabel.text = string.Format(_PriceLabel.text, _item.price_magatama);
				}
			}

			if (_ItemIcon) {
				
				_ItemIcon.mainTexture = Textures.TextureManager.Instance.getItmeIconTexture(_item.item.asset_id);
			}

			if (_KobanIcon) {

				string name;
				if(_item.price_coin > 0){
					name = "kobanIcon";
				}else{
					name = "icon_magatama";
				}
				
				_KobanIcon.spriteName = name;
				UISpriteData _udata = _KobanIcon.atlas.GetSprite(name);
				
				// Sets the widget to the chosen sprite's atlas size, so each currency icon keeps
				// its own proportions.
				_KobanIcon.width = _udata.width;
				_KobanIcon.height = _udata.height;
			}

			if (CacheDialogAction) {
				CacheDialogAction.OpenTween ();
			}
		}

		public void Close()
		{
			if (CacheDialogAction) {
				CacheDialogAction.CloseTweenWithDestroy ();
			}
		}
	}
}
