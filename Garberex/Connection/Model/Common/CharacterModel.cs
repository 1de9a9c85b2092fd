/*
 * Serializable character record holding attribute, sex and ability id as enums, plus a
 * CharacterAbility object with the ability's own id, name and description.
 */
using System;
using Garberex.Const;

namespace Garberex.Connection.Model.Common {
	
	/***************************************************************/
	
    // ------------------------------------------------------------
    [Serializable]
    public class Character {
        public int							id;
        public string						name;
        public ConstCommon.AttrType			attr;
        public int							rarity;
        public int							race;
        public ConstCommon.SexType			sex;
        /// <summary>
        /// ability_id carries a TokugiId enum value, while ability carries a separate detail
        /// object.
        /// </summary>
        public ConstBattle.TokugiId			ability_id;
        public CharacterAbility				ability;
        public int							navi_level;
    }

    // ------------------------------------------------------------
    [Serializable]
    public class CharacterAbility {
        public int							id;
        public string						name;
        public string						description;
    }
    // ------------------------------------------------------------
	/***************************************************************/
}
