/*
 * Book entries: BookMitama for mitama cards and BookItem for other items. Time fields arrive as
 * strings and are parsed on first read by the DiscoveredAt and AcquiredAt properties, which cache
 * the result in a nullable field.
 */
using System;
using Garberex.Connection;
using UnityEngine;

namespace Garberex.Connection.Model.Common {
	
	/***************************************************************/
	
    // ------------------------------------------------------------
	// 図鑑のみたま
    [Serializable]
    public class BookMitama {
        public int						book_number;		// 図鑑番号
        public Mitama					mitama;				// みたまカード情報
        public int						status;				// 状態 (未所持: 0, 所持中: 1)
        public string					discovered_at;		// 発見時刻
        public string					acquired_at;		// 入手時刻

        /// <summary>
        /// Stays null until a parse succeeds.
        /// </summary>
        private DateTime?		_discovered_at = null;
		public  DateTime		DiscoveredAt {
			get {
				if (_discovered_at == null) {
					try {
						// DateTime.Parse uses the current culture. Null or an unreadable string
						// throws; the exception is logged and the cache stays null, so the next
						// read tries again.
						_discovered_at = DateTime.Parse(discovered_at);
					}
					catch(Exception e) {
						Debug.LogException(e);
					}
				}
				// The fallback is the time of the call, so a broken timestamp reads as now and
				// moves forward with each read.
				return _discovered_at != null ? _discovered_at.Value : DateTime.Now;
			}
		}

		// ------------------------------------------------------------

        private DateTime?		_acquired_at = null;
		public  DateTime		AcquiredAt {
			get {
				if (_acquired_at == null) {
					try {
						_acquired_at = DateTime.Parse(acquired_at);
					}
					catch(Exception e) {
						Debug.LogException(e);
					}
				}
				return _acquired_at != null ? _acquired_at.Value : DateTime.Now;
			}
		}

		// ------------------------------------------------------------
    }

    /** ユニオン(みたま以外) */
    [Serializable]
    public class BookItem {
        public int						book_id;		// 図鑑番号
        public Item						item;			// アイテム情報.
        public int						status;			// 状態 (未所持: 0, 所持中: 1)
        public string					acquired_at;		// 入手時刻

        private DateTime?		_acquired_at = null;
		/// <summary>
		/// Same lazy parse, retry and now-fallback as BookMitama.AcquiredAt.
		/// </summary>
		public  DateTime		AcquiredAt {
			get {
				if (_acquired_at == null) {
					try {
						_acquired_at = DateTime.Parse(acquired_at);
					}
					catch(Exception e) {
						Debug.LogException(e);
					}
				}
				return _acquired_at != null ? _acquired_at.Value : DateTime.Now;
			}
		}
    }

	// ------------------------------------------------------------

	/***************************************************************/
}
