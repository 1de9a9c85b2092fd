/*
 * Expedition data. Expendition describes a place, its enemy stats, base drop count, required time
 * and main drops. ExpenditionStatus tracks one mitama's run there: it parses the start and end
 * strings on first read and reports whether the run is finished.
 */
using System;
using Garberex.Connection.Model.Common;
using UnityEngine;

namespace Garberex.Connection.Model.Common {
	/***************************************************************/
	
    // ------------------------------------------------------------
    [Serializable]
    public class Expendition {

        public int				id;
        public string			name;
        public string			place_name;
        public string			enemy_name;

        public int				icon_id;

        public int				strength;
        public int				speed;
        public int				attr;
        public int				exp;
        public int				proficiency;

        public int				base_drop_num;		// 基本ドロップ数

        public int				base_required_time; // 所要時間

        public Drop[]			main_drops;			// 取得アイテム情報.

        /// <summary>
        /// Each main drop pairs an Item with a flag for whether it has been acquired.
        /// </summary>
        public class Drop {
            public bool			acquired;
            public Item			item;
        }

    }

	public class ExpenditionStatus {
		public int					id;					// ステータスID
		public UserMitama			mitama;				// 探索状態のみたま
		public Expendition			expendition;		// 探索地
		public int					drop_num;			// ドロップ数
		public string				started_at;			// 探索開始時間
		public string				ended_at;			// 探索終了時刻

		private DateTime?	_started_at = null;
		/// <summary>
		/// A failed parse is logged and returns DateTime.Now, and the parse is retried on each
		/// read; EndedAt behaves the same way.
		/// </summary>
		public DateTime		StartedAt {
			get {
				if (_started_at == null) {
					try {
						_started_at = DateTime.Parse(started_at);
					}
					catch(Exception e) {
						Debug.LogException(e);
					}
				}
				return _started_at != null ? _started_at.Value : DateTime.Now;
			}
		}

		private DateTime?	_ended_at = null;
		public DateTime		EndedAt {
			get {
				if (_ended_at == null) {
					try {
						_ended_at = DateTime.Parse(ended_at);
					}
					catch(Exception e) {
						Debug.LogException(e);
					}
				}
				return _ended_at != null ? _ended_at.Value : DateTime.Now;
			}
		}

		public int					required_time;		// 消費秒数
		public int					remaining_time;		// 残り秒数

		public bool					is_ended;			// 終了しました.

		public int					magatama_to_complete_immediately;	// すぐに完了するためのまがたま個数.

		/// <summary>
		/// True when the server flag is set or the end time has passed. An unparsable ended_at
		/// makes EndedAt the current time, which reads as finished.
		/// </summary>
		public bool				isComplate							{ get {return is_ended || EndedAt <= DateTime.Now;} }
	}
	
    // ------------------------------------------------------------
	/***************************************************************/
}
