/*
 * Home screen snapshot: user, parties, counters and flags for expenditions, mail, poser,
 * achievements and friends, external page urls, login bonus, admob data and item boosts.
 * Everything is a plain public field except the nested Urls type.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class Home
    {
        public User          user;
        public Party[]       parties;
        public int           expendition_ended_count;
        public bool          new_ended_expendition;
        public int           mail_count;
        public bool          played_today_poser;
        public bool          new_achievement;
        public int           new_friend;
        public int           new_friend_request;
        public Urls          urls;
        public LoginBonus    login_bonus;
        public AdMob         admob;
        /// <summary>
        /// The spaced brackets still declare an ItemBoost array.
        /// </summary>
        public ItemBoost     []boosts;

        /// <summary>
        /// Every url is a plain string; this class neither validates nor builds them.
        /// </summary>
        public class Urls
        {
            /// <summary>
            /// 初心者のためのゲームの用語解説
            /// </summary>
            public string beginner;

            /// <summary>
            /// ヘルプ
            /// </summary>
            public string help;

            /// <summary>
            /// 利用規約
            /// </summary>
            public string terms;

            /// <summary>
            /// 特定商取引法に基づく表記
            /// </summary>
            public string legal_info;

            /// <summary>
            /// クレジット
            /// </summary>
            public string credit;

            /// <summary>
            /// お問い合わせ
            /// </summary>
            public string contact;

            /// <summary>
            /// 運営からのお知らせ
            /// </summary>
            public string info;
        }    }
}
