using System;
using System.Collections.Generic;

namespace Master.Serialize
{
	/// <summary>
	/// キャラクターのマスターデータ (特技)
	/// </summary>
	[Serializable]
	public class CharactersTable
	{
		/// <summary>
		/// 特技 (サーバーの CharacterAbility と同じ内容)
		/// </summary>
		[Serializable]
		public class CharacterAbility : Garberex.Connection.Model.Common.CharacterAbility
		{
		}

		public List<CharacterAbility> abilities = new List<CharacterAbility>();

		/// <summary>
		/// 特技を id で探します。無ければ null
		/// </summary>
		public CharacterAbility FindAbility(int id)
		{
			return abilities.Find(ability => ability.id == id);
		}

		public static implicit operator bool(CharactersTable table)
		{
			return !ReferenceEquals(table, null);
		}
	}
}
