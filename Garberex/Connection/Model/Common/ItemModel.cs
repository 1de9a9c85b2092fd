/*
 * Serializable item record that may carry mitama, character or union data. Two helpers produce
 * sort keys: one from the union's skill id, and one from the attribute relative to a chosen
 * attribute.
 */
using System;
using Garberex.Const;
using UnityEngine;

namespace Garberex.Connection.Model.Common {
	
    // ------------------------------------------------------------
    [Serializable]
	public class Item {

        public int				id;					// アイテムID
        public string			name;				// アイテム名
        public string			description;		// アイテム説明
		public int				type;				// アイテム種別
        public int				rank;				// レアリティ
		public ConstCommon.AttrType	attr;				// 属性

        public int				book_number;		// 図鑑番号
        public int				num;				// アイテム個数

        public string			asset_id;			// アセットID

        public Mitama			mitama;				// みたまデータ
        public Character		character;			// キャラクターデータ
        public Union			union;				// みたまユニオンデータ

        int _skillId;
        public int SortSkillId () {
            // union must be set. An item whose union has no skill gets 9999, so it sorts after any
            // skill id below that.
            if (union.mitama_skill != null) {
                _skillId = union.mitama_skill.id;
            }
            else {
                _skillId = 9999;
            }
            return _skillId;
        }

        int _attrId = -1;
        public int SortAttr (ConstCommon.AttrType attrType) {
            // Returns -1 when the item's attr equals attrType, otherwise a fixed rank: None 0, Sin
            // 1, Gi 2, Tai 3, All 4. A Gi item gives -1 for attrType Gi and 2 for Sin, so in
            // ascending order items of the chosen attribute come first.
            switch(this.attr) {
                case ConstCommon.AttrType.None:
                    if (this.attr == attrType) {
                        _attrId = -1;
                    }
                    else {
                        _attrId = 0;
                    }
                    break;
                case ConstCommon.AttrType.Sin:
                    if (this.attr == attrType) {
                        _attrId = -1;
                    }
                    else {
                        _attrId = 1;
                    }
                    break;
                case ConstCommon.AttrType.Gi:
                    if (this.attr == attrType) {
                        _attrId = -1;
                    }
                    else {
                        _attrId = 2;
                    }
                    break;
                case ConstCommon.AttrType.Tai:
                    if (this.attr == attrType) {
                        _attrId = -1;
                    }
                    else {
                        _attrId = 3;
                    }
                    break;
                case ConstCommon.AttrType.All:
                    if (this.attr == attrType) {
                        _attrId = -1;
                    }
                    else {
                        _attrId = 4;
                    }
                    break;
            }
            // An attr outside the five cases leaves _attrId as last set, which is -1 on the first
            // call.
            return _attrId;

        }
	}


    /// <summary>
    /// Boost entry holding the Item, an effect type and amount, a time limit and an end_at string.
    /// </summary>
    [Serializable]
    public class ItemBoost {

        public Item				item;
        public int				type; // 効果種別
        public float			effect; // 効果
        public int				time; // 使用期限
        public string			end_at;

    }
    // ------------------------------------------------------------
	/***************************************************************/
}
