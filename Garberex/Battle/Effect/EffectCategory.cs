namespace Garberex.Battle.Effect
{
	/// <summary>
	/// エフェクトの種類
	/// </summary>
	public enum EffectCategory
	{
		Normal,
		ItemDrop,
		MitamaDrop,
	}
}
