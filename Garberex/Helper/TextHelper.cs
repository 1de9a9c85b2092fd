/*
 * Static text helpers for the UI. They build level labels from an int, turn the gap between two
 * DateTimes into a coarse elapsed-time label, and map a side-skill id to its display text. Each
 * method stands alone and keeps no state beyond the readonly tables and constants.
 */
using Garberex.Connection.Model;
///  ヘルパーまとめ
///  Text
///  時間

using UnityEngine;
using System;
using System.Collections.Generic;


namespace Garberex.Helper
{
	public static class TextHelper
	{
		static string[] digit = {
			string.Empty,
			"一",
			"二",
			"三",
			"四",
			"五",
			"六",
			"七",
			"八",
			"九"};
		static string[] subUnit = {
			string.Empty,
			"十",
			"百",
			"千",
		};


        /// <summary>
        /// time span
        /// 表示文言
        /// </summary>
        const string TIMESPAN_FOR_1HOUR = "1時間以内";
        /// <summary>
        /// time span
        /// 表示文言
        /// </summary>
        const string TIMESPAN_FOR_1DAY = "1日以内";
        /// <summary>
        /// time span
        /// 表示文言
        /// </summary>
        const string TIMESPAN_FOR_2DAY = "2日以内";
        /// <summary>
        /// time span
        /// 表示文言
        /// </summary>
        const string TIMESPAN_FOR_1WEEK = "1週間以内";
        /// <summary>
        /// time span
        /// 表示文言
        /// </summary>
        const string TIMESPAN_FOR_OVER = "1週間以上";



		static readonly Dictionary<int, string> SideSkillAvailableTabl = new Dictionary<int, string>
		{
			{0, string.Empty},
			{1, "歩"},
			{2, "香"},
			{3, "桂"},
			{4, "歩／香"},
			{5, "歩／桂"},
			{6, "香／桂"},
			{7, "金／銀"},
			{8, "金／銀"},
			{9, "金"},
			{10, "銀"},
			{11, "金,銀"},
			{12, "飛"},
			{13, "角"},
			{14, "飛"},
			{15, "角"}
		};

			
		//Lv.xx を作成
		public static string createMitamaLevelString (int value)
		{
			// String concatenation writes the int in decimal, so 5 gives "Lv.5" and a negative
			// value keeps its sign.
			return "Lv." + value;
		}

		/// <summary>
		/// Extension form of createMitamaLevelString, so callers can write
		/// value.toMitamaLevelString().
		/// </summary>
		public static string toMitamaLevelString (this int value)
		{
			return createMitamaLevelString (value);
		}
        
		public static string toMitamaDetailLevelString(int value)
		{
			return value + " Lv";
		}

		/// <summary>
        /// エンカウントが発生した時のtime span算出処理
        /// 引数にサーバから受け取った時間と端末の時間を渡します。
		/// </summary>
        /// <returns></returns>
		public static string toTimeSpan(DateTime srcTime,DateTime dstTime)
		{
			 // The checks run in rising order and the first match wins, so a negative span
			 // (dstTime later than srcTime) gets the one-hour label. Example: 30 hours is
			 // TotalDays 1.25, which returns TIMESPAN_FOR_2DAY.
			 var timespan = srcTime - dstTime;

			if (timespan.TotalHours < 1)
			{
				return TIMESPAN_FOR_1HOUR;
			}

			if (timespan.TotalDays < 1)
			{
				return TIMESPAN_FOR_1DAY;
			}

			if (timespan.TotalDays < 2)
			{
				return TIMESPAN_FOR_2DAY;
			}

			if (timespan.TotalDays < 7)
			{
				return TIMESPAN_FOR_1WEEK;
			}

			return TIMESPAN_FOR_OVER;

		}


		public static string GetSideSkillAvailableString(int side_skill_id)
		{
            string returnText = string.Empty;

			// Ids outside 0 to 15 log a warning and return an empty string, so callers never get
			// null.
			if (!SideSkillAvailableTabl.TryGetValue(side_skill_id,out returnText))
			{
                Debug.LogWarning(string.Format("データにないウラ技IDです => {0}", side_skill_id));
               returnText = string.Empty;
			}

			return returnText;

		}


	}
}
