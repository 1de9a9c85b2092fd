/*
 * Shows one evolution material slot: from an Item, an owned count and an enough flag, it sets the
 * item's icon, the owned count and the required count (Item.num). A null item clears the icon and
 * shows 0 for both counts.
 */
using UnityEngine;
using Garberex;
using Garberex.Const;
using Garberex.Textures;
using Garberex.Connection.Model.Common;
using Garberex.Utility;


namespace Garberex.Scene.MitamaLab {
    public class EvolutionItemMaterial : MonoBehaviour {
        [SerializeField]
        UITexture _itemImage;

        [SerializeField]
        UILabel _itemNum;
        [SerializeField]
        UILabel _itemNeedNum;

        private int itemHave = 0;
        /// <summary>
        /// Updated only when a non-null item is given; with a null item it keeps its previous
        /// value, true from the start.
        /// </summary>
        private bool isEnough = true;

        //アイテム素材情報組み込み処理
        public void SetItemMaterial(Item item, bool enough, int have) {
            itemMaterial = item;
            itemHave = have;
            //アイテム素材情報が存在していたら
            if (itemMaterial != null) {
                //みたしはここに入る
                isEnough = enough;
                // Without a TextureManager the icon is left unchanged while both counts are still
                // written.
                if (SingletonMonoBehaviour<TextureManager>.Instance) {
                    _itemImage.mainTexture = SingletonMonoBehaviour<TextureManager>.Instance.getItmeIconTexture(itemMaterial.asset_id.ToString());
                }
                _itemNum.text = itemHave.ToString();
                _itemNeedNum.text = itemMaterial.num.ToString();
            }
            //素材がない時（アイテムは必ずあるはず）
            else {
                _itemImage.mainTexture = null;
                _itemNum.text = "0";
                _itemNeedNum.text = "0";
            }
        }
        /// <summary>
        /// Set first in SetItemMaterial, so it reflects the last item given, null included.
        /// </summary>
        public Item itemMaterial {
            get;
            set;
        }
    }
}
