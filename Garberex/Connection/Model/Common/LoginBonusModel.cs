/*
 * Serializable login bonus response split into basic bonuses and consecutive-day bonuses. Each
 * group has a title, today's content and the full list of contents.
 */
using System;
using Garberex.Const;

namespace Garberex.Connection.Model.Common {
	/***************************************************************/
	
    // ------------------------------------------------------------
    [Serializable]
    public class LoginBonus {


        public LoginBonusBasic[]				basic;


        [Serializable]
        public class LoginBonusBasic {
            public string								title;
            public LoginBonusBasicContent				today;
            public LoginBonusBasicContent[]				list;
        }


        public LoginBonusConsectiveDays[]				consective_days;

        [Serializable]
        public class LoginBonusConsectiveDays {
            public string										title;
            public LoginBonusConsectiveDaysContent				today;
            public LoginBonusConsectiveDaysContent[]			list;
        }

    }

    // ------------------------------------------------------------
    [Serializable]
    public class LoginBonusBasicContent {
        /// <summary>
        /// One day of a basic bonus: date and message strings, the Items given and an asset id.
        /// </summary>
        public string							date;
        public string							message;
        public Item[]							items;
        public string							asset_id;
    }

    // ------------------------------------------------------------
	/***************************************************************/
}
