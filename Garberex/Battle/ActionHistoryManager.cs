/*
 * Records battle actions as entries in a caller-supplied list and turns that list into a keyed
 * digest. The three add methods each stamp an entry with the whole seconds of Time.time, a type
 * code (1 for drops, 2 for specials) and a parameter string, then append it to the shared list.
 * makeHash reads that same list later, so entries must be added before it is called. It samples
 * the actions into a query-style string, URL-escapes it, signs it with HMAC-SHA256 keyed by the
 * connection's access token, and returns the hex digest encoded as Base64.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Garberex.Battle.Onboard;
using static Garberex.Connection.Service.QuestEndService;
using System;
using Garberex.Connection;
using Garberex.Utility.NotEditor;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle
{
	public class ActionHistoryManager
	{

		/// <summary>
		/// Owned by the caller and appended to in place, so the caller sees every recorded action
		/// without a copy.
		/// </summary>
		private List<QuestAction> questActionList;

		public ActionHistoryManager(List<QuestAction> questActionList)
		{
			this.questActionList = questActionList;
		}

		/// <summary>
		/// 応手のドロップのアクションを保持する。
		/// </summary>
		public void addOuteDropAction(Koma koma, int damage, int combo, int answer_result, int answer_time)
		{

			QuestAction qa = new QuestAction();
			qa.time = Mathf.FloorToInt(Time.time);
			qa.type = 1;
			if (koma == null)
			{
				qa.param = "debug-attack";
			}
			else
			{
				// Encodes the piece as "id-x-y", so piece 12 at (3,4) gives "12-3-4".
				qa.param = string.Format("{0}-{1}-{2}", koma.info.koma_id, koma.info.position.x, koma.info.position.y);
			}
			qa.damage = damage;
			qa.combo = combo;
			qa.answer_result = answer_result;
			qa.answer_time = answer_time;

			questActionList.Add(qa);
		}


		/// <summary>
		/// 応手の移動失敗(マスを超えた移動)のアクションを保持する。
		/// </summary>
		public void addMissDropAction(Koma koma, int combo, int answer_time)
		{
			QuestAction qa = new QuestAction();
			qa.time = Mathf.FloorToInt(Time.time);
			qa.type = 1;
			if (koma == null)
			{
				qa.param = "null-koma";
			}
			else
			{
				qa.param = string.Format("{0}-{1}-{2}", koma.info.koma_id, koma.info.position.x, koma.info.position.y);
			}
			qa.damage = 0;
			qa.combo = combo;
			// A failed move is stored as a drop with answer_result 3 and zero damage.
			qa.answer_result = 3;
			qa.answer_time = answer_time;

			questActionList.Add(qa);
		}


		public void addSpecialAction(int mitamaId, int damage, int combo)
		{
			QuestAction qa = new QuestAction();
			qa.time = Mathf.FloorToInt(Time.time);
			qa.type = 2;
			qa.param = mitamaId.ToString();
			qa.damage = damage;
			qa.combo = combo;
			qa.answer_result = 0;
			qa.answer_time = 0;
			questActionList.Add(qa);
		}

		public string makeHash(string questToken)
		{
			List<string> paramList = new List<string>(16);
			// Only even-indexed actions (0, 2, 4, ...) enter the key string, so five actions
			// contribute indices 0, 2 and 4.
			for (int i = 0, n = questActionList.Count; i < n; i += 2)
			{
				QuestAction action = questActionList[i];
				string param = string.Format("&time={0}&type={1}&param={2}", action.time, action.type, Uri.EscapeDataString(action.param));
				paramList.Add(param);
			}
			// The key string is built as "quest_token=" followed by one
			// "&time=..&type=..&param=.." block per sampled action, with param already URL-escaped
			// once.
			string paramStr = "quest_token=" + questToken + string.Join(string.Empty, paramList.ToArray());

			Debug.Log(string.Format("keyString ({0})\n{1}", paramStr.Length, paramStr));

			// The whole string is escaped a second time, so param characters are escaped twice; a
			// "%" produced by the first pass becomes "%25".
			string encodedText = Uri.EscapeDataString(paramStr);

			Debug.Log(string.Format("urlEncoded ({0})\n{1}", encodedText.Length, encodedText));
			string accessToken = ServerConnectionManager.Instance.access_token;

			string digest = sha256(encodedText, accessToken);

			Debug.Log("digest\n" + digest);
			// The Base64 is taken over the UTF-8 bytes of the 64-character hex text, not over the
			// raw 32 hash bytes.
			byte[] b = System.Text.Encoding.UTF8.GetBytes(digest);
			string h = Convert.ToBase64String(b);

			Debug.Log("encodedText\n" + h);

			return h;
		}

		private string sha256(string planeStr, string key)
		{
			UTF8Encoding encoding = new UTF8Encoding();
			byte[] textBytes = encoding.GetBytes(planeStr);
			byte[] keyBytes = encoding.GetBytes(key);


			HMACSHA256 hmac256 = new HMACSHA256(keyBytes);
			byte[] hashBytes = hmac256.ComputeHash(textBytes);
			var result = string.Empty;
			foreach (byte h in hashBytes)
			{
				// Each byte becomes two lowercase hex digits, so 0x0A is written as "0a".
				result += string.Format("{0,0:x2}", h);
			}
			return result;

		}
	}
}
