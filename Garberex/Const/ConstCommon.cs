using System.Collections.Generic;

namespace Garberex.Const
{
	/// <summary>
	/// 共通の定数
	/// </summary>
	public static class ConstCommon
	{
		/// <summary>
		/// 属性。サーバーの数値がそのまま入る（無 0、心 1、技 2、体 3、全 4）
		/// Sin beats Gi, Gi beats Tai and Tai beats Sin (AttackManager's matrix).
		/// </summary>
		public enum AttrType
		{
			None = 0,
			Sin = 1,
			Gi = 2,
			Tai = 3,
			All = 4,
			/// <summary>攻撃者が無属性（None と同じ値）</summary>
			NONE = 0,
			/// <summary>属性の指定なし。相性計算では範囲外として倍率 1 になる</summary>
			ん = -1,
		}

		/// <summary>
		/// 能力変動の種類（スキルの数値）
		/// </summary>
		public enum EffectBuffLevelType
		{
			Attack = 1,
			Defence,
			Critical,
			Evasion,
			Speed,
		}

		/// <summary>
		/// 性別（1:男 2:女）
		/// </summary>
		public enum SexType
		{
			None = 0,
			Male = 1,
			Female = 2,
		}

		/// <summary>
		/// キーの属性に強い属性
		/// </summary>
		public static readonly Dictionary<AttrType, AttrType> StrongAttrType = new Dictionary<AttrType, AttrType>
		{
			{ AttrType.Sin, AttrType.Tai },
			{ AttrType.Gi,  AttrType.Sin },
			{ AttrType.Tai, AttrType.Gi },
		};

		/// <summary>
		/// キーの属性に弱い属性
		/// </summary>
		public static readonly Dictionary<AttrType, AttrType> WeakAttrType = new Dictionary<AttrType, AttrType>
		{
			{ AttrType.Sin, AttrType.Gi },
			{ AttrType.Gi,  AttrType.Tai },
			{ AttrType.Tai, AttrType.Sin },
		};
	}
}
