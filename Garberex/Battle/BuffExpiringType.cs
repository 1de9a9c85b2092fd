namespace Garberex.Battle
{
	/// <summary>
	/// バフの効き目が切れる条件
	/// </summary>
	public enum BuffExpiringType
	{
		/// <summary>コンボが続く間</summary>
		DuringCombo,
		/// <summary>指定ターン数</summary>
		TurnNum,
		/// <summary>バトル中ずっと</summary>
		Persistent,
		/// <summary>特技：ずっと</summary>
		TokugiPermanent,
		/// <summary>特技：ターン数（回復する）</summary>
		TokugiTurn,
	}
}
